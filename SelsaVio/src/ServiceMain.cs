/*
 * Runs as a Windows service, or as a plain process, that starts an IPC listener and then does all
 * setup on a background thread. That thread checks prerequisites, resolves the connection
 * configuration and creates or upgrades two databases; while the main database reports a too-high
 * version, it keeps trying to install a newer program. When setup succeeds, a timer with a random
 * interval runs DoWork, which walks a fixed list of ServiceAction entries and runs each one whose
 * interval has passed. Public force methods run single tasks at once or make every action due. The
 * volatile shutdown flag and ShutdownEvent are shared between OnStop and the init thread, which
 * checks the flag between steps and waits on the event instead of sleeping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using SelsaVio.DAL;
using System.Net;

namespace SelsaVio
{
    /// <summary>
    /// Service host; the init thread started from OnStart or OnStartNotAService must finish before
    /// any scheduled work exists.
    /// </summary>
    public class ServiceMain : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// One scheduled task: a label, an interval in minutes and a delegate; DoWork decides from
        /// LastExec and WaitMinutes whether it is due.
        /// </summary>
        public class ServiceAction
        {
            public delegate ServiceMain.ServiceActionResult dlgDoExec();

            #region Constructor

            public ServiceAction(string bez, int waitMinutes, dlgDoExec DoAction)
            {
                Bezeichnung = bez;
                WaitMinutes = waitMinutes;
                Do = DoAction;
                // Starting 200 days in the past makes the action due on its first DoWork pass for
                // any interval below 288000 minutes.
                LastExec = DateTime.Now.AddDays(-200);
            }

            #endregion Constructor

            #region Properties

            public string Bezeichnung
            {
                get;
                set;
            }

            public int WaitMinutes
            {
                get;
                set;
            }

            public dlgDoExec Do
            {
                get;
                set;
            }

            public DateTime LastExec
            {
                get;
                set;
            }

            /// <summary>
            /// Due when LastExec plus WaitMinutes is strictly earlier than now, e.g. LastExec 10:00
            /// and WaitMinutes 15 gives true only after 10:15; DoWork makes its own inclusive
            /// comparison instead of calling this.
            /// </summary>
            public bool ShouldExec()
            {
                return (this.LastExec.AddMinutes((double)this.WaitMinutes) < DateTime.Now);
            }

            #endregion Properties
        }

        /// <summary>
        /// Result of one task: MarkAsCompleted decides whether DoWork restarts the interval,
        /// BeSilent ends the current pass, ActionResult is what the force methods report and loop
        /// on, and Status is only logged.
        /// </summary>
        public class ServiceActionResult
        {
            #region Public

            public bool MarkAsCompleted
            {
                get;
                set;
            }

            public bool ActionResult
            {
                get;
                set;
            }

            public bool BeSilent
            {
                get;
                set;
            }

            public string Status
            {
                get;
                set;
            }

            #endregion Public
        }

        /// <summary>
        /// Created only at the end of successful initialization, so it stays null until then and
        /// OnStop checks for that.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Volatile because OnStop writes it on the service control thread while the init thread
        /// and DoWork read it.
        /// </summary>
        private volatile bool _bShutdown = false;
        private volatile bool _bInitialized = false;

        /// <summary>
        /// Lets OnStop call IPC.Shutdown only when InitIPC has run.
        /// </summary>
        private bool _bIPCInitialized = false;
        
        /// <summary>
        /// These names become the Bezeichnung of each ServiceAction and appear only in log output.
        /// </summary>
        private const string SERVICEACTION_CHECKNEW_VERSION_HTTPS = "CheckNewVersionHTTPs";
        private const string SERVICEACTION_CHECKNEW_DATENDIENSTVERSION_HTTPS = "CheckNewDatendienstVersionHTTPs";
        private const string SERVICEACTION_CHECKNEW_PV_VERSION_HTTPS = "CheckNewPVVersionHTTPs";
        private const string SERVICEACTION_CHECKFORUPDATE_IN_LOCALDB = "CheckForUpdateInLocalDBServer";
        private const string SERVICEACTION_CHECKFORUPDATE_DATENDIENST_INLOCALDB = "CheckForUpdateInLocalDBDatendienst";
        private const string SERVICEACTION_SYNCWAWI = "CheckSyncWawi";
        private const string SERVICEACTION_CHECK_FOR_BACKUP = "CheckForBackup";
        private const string SERVICEACTION_CHECKFORUPDATE_PV_FULL_INLOCALDB = "CheckForUpdateInLocalDBPVFull";
        private const string SERVICEACTION_CHECKFORUPDATE_PV_INCR_INLOCALDB = "CheckForUpdateInLocalDBPVIncr";

        /// <summary>
        /// The flag is set before the event so a thread woken by WaitOne already sees _bShutdown as
        /// true.
        /// </summary>
        private void SetShutdown()
        {
            _bShutdown = true;
            ShutdownEvent.Set();
        }

        public bool Initialized
        {
            get { return _bInitialized; }
        }

        public bool InShutdown
        {
            get { return _bShutdown; }
        }

        public delegate void dlgOutput(string output);

        public dlgOutput DoOutput { get; set; }

        /// <summary>
        /// Passes the text to the optional DoOutput callback and also writes it to the log every
        /// time.
        /// </summary>
        private void Output(string output)
        {
            if (DoOutput != null)
                DoOutput(output);

            Logging.WriteMessage("DoOutput", output);
        }

        private Thread tInitThread;
        /// <summary>
        /// Manual-reset, so once set it stays signalled and every later WaitOne returns true at
        /// once, which ends all waits in the init thread.
        /// </summary>
        private ManualResetEvent ShutdownEvent = new ManualResetEvent(false);

        /// <summary>
        /// DoWork locks on this list, so a timer pass and a forced pass never run together; it is
        /// replaced by InitServiceActions.
        /// </summary>
        private List<ServiceAction> _lstWork = new List<ServiceAction>();

        public ServiceMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates the main database schema when no DBVersion table exists, then runs the upgrade
        /// check and returns its result; the init loop treats TooHighVersion as a signal to try a
        /// program update.
        /// </summary>
        private static SelsaVio.DAL.DBUpgradeMgmt.DBUpgradeResult CheckDBExists_CreateDBUpgradeDB(bool bUebungsmodus)
        {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            {
                connection.Open();

                using (System.Data.SqlClient.SqlTransaction trans = connection.BeginTransaction())
                {
                    using (System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM sys.tables where name = 'DBVersion'"))
                    {
                        com.Connection = connection;
                        com.Transaction = trans;
                        // The transaction is committed only when the schema was created; otherwise
                        // it is disposed uncommitted, having written nothing.
                        if ((int)com.ExecuteScalar() == 0)
                        {
                            // Schema creation runs inside the same transaction as the existence
                            // check, so a failure before Commit leaves no partial schema from this
                            // step.
                            SelsaVio.DAL.DBUpgradeMgmt.CreateDB(new SelsaVio.DAL.DBVersion001(), connection, trans, Fixwerte.GetDBName(Fixwerte.NORM));

                            trans.Commit();
                        }
                    }
                }
            }

            // The upgrade check opens its own connection from the connection string, after the
            // creating connection has been disposed.
            return SelsaVio.DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.NORM, true), Fixwerte.NORM);
        }

        /// <summary>
        /// Same create-then-upgrade sequence for the UPD database, but here the transaction is
        /// committed whether or not the schema was created.
        /// </summary>
        private static SelsaVio.DAL.DBUpgradeMgmt.DBUpgradeResult CheckDBExists_CreateDBUpgradeDBUpd()
        {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(Fixwerte.GetConnString(Fixwerte.UPD, true)))
            {
                connection.Open();

                using (System.Data.SqlClient.SqlTransaction trans = connection.BeginTransaction())
                {
                    using (System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM sys.tables where name = 'DBVersion'"))
                    {
                        com.Connection = connection;
                        com.Transaction = trans;
                        if ((int)com.ExecuteScalar() == 0)
                            SelsaVio.DAL.DBUpgradeMgmt.CreateDB(new SelsaVio.DAL.UPDDBVersion001(), connection, trans, Fixwerte.GetDBName(Fixwerte.UPD));
                    }

                    trans.Commit();
                }
            }

            return SelsaVio.DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.UPD, true), Fixwerte.UPD);
        }

        /// <summary>
        /// The flag is set before the calls, so OnStop shuts IPC down even if starting the listener
        /// throws.
        /// </summary>
        private void InitIPC()
        {
            _bIPCInitialized = true;

            SelsaVio.IPC.IPC.SetService(this);
            SelsaVio.IPC.IPC.StartListenAsync();
        }

        /// <summary>
        /// DoWork runs actions in this list order, and a BeSilent result ends the pass, so later
        /// entries wait for the next tick. With ticks every 5 to 8 minutes, a 15-minute action runs
        /// about every second or third tick and a 60-minute one about every eighth to twelfth.
        /// </summary>
        private void InitServiceActions()
        {
            _lstWork = new List<ServiceAction>();

            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKNEW_VERSION_HTTPS, 60, new ServiceAction.dlgDoExec(this.DoCheckNewVersionHTTPs)));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKNEW_DATENDIENSTVERSION_HTTPS, 60, new ServiceAction.dlgDoExec(this.DoCheckNewDatendienstVersionHTTPs)));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKNEW_PV_VERSION_HTTPS, 60, new ServiceAction.dlgDoExec(this.DoCheckNewPVVersionHTTPs)));

            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKFORUPDATE_IN_LOCALDB, 15, new ServiceAction.dlgDoExec(this.DoCheckForUpdate_InLocalDB)));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKFORUPDATE_DATENDIENST_INLOCALDB, 15, new ServiceAction.dlgDoExec(this.DoCheckForDatendienst_InLocalDB)));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKFORUPDATE_PV_FULL_INLOCALDB, 15, new ServiceAction.dlgDoExec(this.DoCheckForPV_Full_InLocalDB)));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKFORUPDATE_PV_INCR_INLOCALDB, 15, new ServiceAction.dlgDoExec(this.DoCheckForPV_Incr_InLocalDB)));

            _lstWork.Add(new ServiceAction(SERVICEACTION_SYNCWAWI, 60, new ServiceAction.dlgDoExec(this.DoCheckSyncWawi)));

            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECK_FOR_BACKUP, 15, new ServiceAction.dlgDoExec(this.DoCheckForBackup)));
        }


        /// <summary>
        /// Moving every LastExec back one year makes all actions due; a pass can still end early on
        /// BeSilent or shutdown, leaving later actions for the next tick.
        /// </summary>
        public void DoWorkForce()
        {
            if (_lstWork != null)
            {
                _lstWork.ForEach(f => f.LastExec = DateTime.Now.AddYears(-1));
            }

            Output("DoWorkForce");
            DoWork();
        }

        public bool DoWorkForceUpdate()
        {
            Output("DoWorkForceUpdate");

            // A null result counts as failure, as in the other force methods.
            var res = DoCheckForUpdate_InLocalDB(true);
            return (res != null) && res.ActionResult;
        }

        public bool DoForceGetUpdate()
        {
            Output("DoForceGetUpdate");

            var res = DoCheckNewVersionHTTPs(true);
            return (res != null) && res.ActionResult;
        }

        public bool DoWorkForceBackup()
        {
            Output("DoWorkForceBackup");

            var res = DoCheckForBackup(true);
            return (res != null) && res.ActionResult;
        }

        /// <summary>
        /// Runs the PV version check, then the full import, then the incremental import. Each step
        /// is repeated until a call returns ActionResult false. Item1 tells whether the version
        /// check was marked completed; Item2 is true only if both imports were.
        /// </summary>
        public Tuple<bool, bool> DoWorkForcePV()
        {
            Output("DoWorkForcePV");

            ServiceActionResult ACT_CheckNewVersionHTTPsPV = null;
            // Starting from null makes the body run at least once; it keeps repeating while the
            // last result had ActionResult true.
            while (ACT_CheckNewVersionHTTPsPV == null || ACT_CheckNewVersionHTTPsPV.ActionResult)
            {
                ACT_CheckNewVersionHTTPsPV = DoCheckForPVVersionHTTPs();
            }

            ServiceActionResult ACT_CheckNewDatendienstVersionHTTPsDaDi = null;
            while (ACT_CheckNewDatendienstVersionHTTPsDaDi == null || ACT_CheckNewDatendienstVersionHTTPsDaDi.ActionResult)
            {
                ACT_CheckNewDatendienstVersionHTTPsDaDi = DoCheckForPV_Full_InLocalDB();
            }

            ServiceActionResult ACT_CheckForUpdateINLocalDBDaDi = null;
            while (ACT_CheckForUpdateINLocalDBDaDi == null || ACT_CheckForUpdateINLocalDBDaDi.ActionResult)
            {
                ACT_CheckForUpdateINLocalDBDaDi = DoCheckForPV_Incr_InLocalDB();
            }

            // Only the last result of each loop is used for the returned flags.
            var res = new Tuple<bool, bool>(ACT_CheckNewVersionHTTPsPV.MarkAsCompleted, ACT_CheckNewDatendienstVersionHTTPsDaDi.MarkAsCompleted && ACT_CheckForUpdateINLocalDBDaDi.MarkAsCompleted);
            return res;
        }

        /// <summary>
        /// Same repeat-until-false scheme for the Datendienst version download and the local
        /// database step; each tuple item reports whether that step's last result was marked
        /// completed.
        /// </summary>
        public Tuple<bool, bool> DoWorkForceDaDi()
        {
            Output("DoWorkForceDaDi");

            ServiceActionResult ACT_CheckNewDatendienstVersionHTTPsDaDi = null;
            while (ACT_CheckNewDatendienstVersionHTTPsDaDi == null || ACT_CheckNewDatendienstVersionHTTPsDaDi.ActionResult)
            {
                ACT_CheckNewDatendienstVersionHTTPsDaDi = DoCheckNewDatendienstVersionHTTPs(true);
            }

            ServiceActionResult ACT_CheckForUpdateINLocalDBDaDi = null;
            while (ACT_CheckForUpdateINLocalDBDaDi == null || ACT_CheckForUpdateINLocalDBDaDi.ActionResult)
            {
                ACT_CheckForUpdateINLocalDBDaDi = DoCheckForDatendienst_InLocalDB();
            }

            var res = new Tuple<bool, bool>(ACT_CheckNewDatendienstVersionHTTPsDaDi.MarkAsCompleted, ACT_CheckForUpdateINLocalDBDaDi.MarkAsCompleted);
            return res;
        }

        public void DoWorkRegular()
        {
            Output("DoWorkRegular");
            DoWork();
        }

        /// <summary>
        /// The timer is stopped during the pass so elapsed events cannot pile up while DoWork runs,
        /// and it gets a new interval of 300000 to under 480000 ms (5 to 8 minutes) before
        /// restarting.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            _timer.Interval = GetRandomCollectWait(300000, 180000);

            Output("_timer_Elapsed");
            DoWork();

            _timer.Start();
        }

        /// <summary>
        /// Thin wrappers around Aufgaben: the parameterless overloads match dlgDoExec for the
        /// action list, and the bool overloads are used by the force methods and the init loop.
        /// </summary>
        private ServiceMain.ServiceActionResult DoCheckNewVersionHTTPs(bool bForce)
        {
            return Aufgaben.DoCheckNewVersionHTTPs(bForce);
        }

        private ServiceMain.ServiceActionResult DoCheckNewVersionHTTPs()
        {
            return Aufgaben.DoCheckNewVersionHTTPs(false);
        }

        private ServiceMain.ServiceActionResult DoCheckNewDatendienstVersionHTTPs()
        {
            return Aufgaben.DoCheckNewDatendienstVersionHTTPs(false);
        }

        private ServiceMain.ServiceActionResult DoCheckNewDatendienstVersionHTTPs(bool bForce)
        {
            return Aufgaben.DoCheckNewDatendienstVersionHTTPs(bForce);
        }

        private ServiceMain.ServiceActionResult DoCheckNewPVVersionHTTPs()
        {
            return Aufgaben.DoCheckNewPVVersionHTTPs();
        }

        private ServiceMain.ServiceActionResult DoCheckForUpdate_InLocalDB()
        {
            return Aufgaben.DoCheckForUpdate_InLocalDB(false);
        }

        private ServiceMain.ServiceActionResult DoCheckForUpdate_InLocalDB(bool bForce)
        {
            return Aufgaben.DoCheckForUpdate_InLocalDB(bForce);
        }

        private ServiceMain.ServiceActionResult DoCheckSyncWawi(bool bForce)
        {
            return Aufgaben.DoCheckSyncWawi(bForce);
        }

        private ServiceMain.ServiceActionResult DoCheckSyncWawi()
        {
            return Aufgaben.DoCheckSyncWawi(false);
        }

        private ServiceMain.ServiceActionResult DoCheckForDatendienst_InLocalDB()
        {
            return Aufgaben.DoCheckForDatendienst_InLocalDB();
        }

        /// <summary>
        /// Calls the same task as DoCheckNewPVVersionHTTPs; DoWorkForcePV uses this one.
        /// </summary>
        private ServiceMain.ServiceActionResult DoCheckForPVVersionHTTPs()
        {
            return Aufgaben.DoCheckNewPVVersionHTTPs();
        }

        /// <summary>
        /// True selects the full import; the incremental wrapper below passes false.
        /// </summary>
        private ServiceMain.ServiceActionResult DoCheckForPV_Full_InLocalDB()
        {
            return Aufgaben.DoCheckForPV_InLocalDB(true);
        }

        private ServiceMain.ServiceActionResult DoCheckForPV_Incr_InLocalDB()
        {
            return Aufgaben.DoCheckForPV_InLocalDB(false);
        }

        private ServiceActionResult DoCheckForBackup()
        {
            return DoCheckForBackup(false);
        }

        private ServiceActionResult DoCheckForBackup(bool bForce)
        {
            return Aufgaben.DoCheckForBackup(bForce);
        }

        /// <summary>
        /// One pass over the action list under its lock. Each due action runs in list order. An
        /// exception or null result leaves LastExec unchanged, so the action is retried on the next
        /// pass. The pass ends early on BeSilent or on shutdown.
        /// </summary>
        private void DoWork()
        {
            Output("DoWork");
            lock (_lstWork)
            {
                Output(" DoWork.lock.Begin {Workcount: " + _lstWork.Count.ToString() + "}");

                foreach (ServiceAction action in _lstWork)
                {
                    // Inclusive threshold: with WaitMinutes 15 and now 10:20 the threshold is
                    // 10:05, so LastExec 10:05 runs and 10:06 is skipped.
                    DateTime dtshouldexec = DateTime.Now.AddMinutes(-action.WaitMinutes);
                    if (action.LastExec <= dtshouldexec)
                    {
                        if (action.Do == null)
                            continue;


                        Output(" DoWork.lock.Do(" + action.Bezeichnung + ")");
                        ServiceMain.ServiceActionResult res = null;

                        try
                        {
                            // Exceptions are caught per action, so one failing task does not stop
                            // the rest of the pass.
                            res = action.Do();
                        }
                        catch (Exception ex)
                        {
                            this.Output(" Fehler beim Ausführen der Aufgabe \"" + action.Bezeichnung + "\": " + ex.ToString());
                        }

                        if (res == null)
                            continue;

                        this.Output("");
                        this.Output("  -> Status:  " + res.Status);
                        this.Output("");


                        Output(" DoWork.lock.EndDo (res.MarkAsCompleted = " + res.MarkAsCompleted.ToString() + ", res.ActionResult = " + res.ActionResult.ToString() + ")");
                        // Only a completed result restarts the interval; an incomplete one stays
                        // due on the next tick.
                        if (res.MarkAsCompleted)
                        {
                            action.LastExec = DateTime.Now;
                        }

                        // BeSilent ends the pass at once, so actions later in the list are
                        // deferred to the next tick.
                        if (res.BeSilent == true)
                            break;

                        // Checked after each executed action so a stop request ends the pass
                        // without starting further tasks.
                        if (_bShutdown == true)
                            break;
                    }
                    else Output(" DoWork.lock.Skip(" + action.Bezeichnung + ") {" + action.LastExec.ToString() + " > " + dtshouldexec.ToString() + "}");
                }
            }
            Output(" DoWork.lock.End");
        }

        /// <summary>
        /// Returns Min plus a random share of MaxAdd in [0, MaxAdd); for 300000 and 180000 that is
        /// 300000 up to 479999 ms.
        /// </summary>
        private Int32 GetRandomCollectWait(Int32 Min, Int32 MaxAdd)
        {
            // A new clock-seeded Random is created on each call; calls are minutes apart here.
            Random rndGenerator = new Random();
            Int32 RestWaitMsRandom = Min + (Int32)((Double)MaxAdd * rndGenerator.NextDouble());

            return RestWaitMsRandom;
        }

        /// <summary>
        /// IPC starts on the service control thread, while the slower setup runs on a separate
        /// thread so OnStart returns quickly; true tells the thread to stop via Stop on fatal
        /// errors.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Output("Service wird gestartet");

            base.OnStart(args);

            InitIPC();

            tInitThread = new Thread(StartServiceInitThread);
            tInitThread.Start(true);
        }

        /// <summary>
        /// Same startup without the service control manager; false makes fatal init errors call
        /// Program.QuitProgram instead of Stop.
        /// </summary>
        public void OnStartNotAService()
        {
            InitIPC();

            tInitThread = new Thread(StartServiceInitThread);
            tInitThread.Start(false);
        }

        public void CallOnStop()
        {
            OnStop();
        }

        /// <summary>
        /// Stops the timer first so no new pass starts, then signals shutdown to the init thread
        /// and DoWork, then closes IPC if it was started.
        /// </summary>
        protected override void OnStop()
        {
            Output("Service wird beendet");

            if (_timer != null)
            {
                _timer.Stop();
            }

            SetShutdown();

            if(_bIPCInitialized)
                SelsaVio.IPC.IPC.Shutdown();

            base.OnStop();
        }

        /// <summary>
        /// Waits at most 15 seconds for initialization to end and does not abort it if it is still
        /// running.
        /// </summary>
        public void JoinInitThread()
        {
            if (tInitThread != null)
                tInitThread.Join(15000);
        }

        /// <summary>
        /// Runs the whole initialization. Every fatal path either stops the service or quits the
        /// process and then returns. Steps are skipped once shutdown is requested. Any unexpected
        /// exception quits the process with EXITCODE_UNKNOWNINITERROR.
        /// </summary>
        private void StartServiceInitThread(object obRunAsService)
        {
            try
            {
                bool bRunAsService = (bool)obRunAsService;

                // On these installation types a specific SQL Server instance service must be
                // registered; without it the service ends.
                if (Fixwerte.IsServerInstallation() || Fixwerte.IsEPInstallation())
                {
                    var ctrServices = ServiceController.GetServices();
                    if (ctrServices.Where(n => n.ServiceName == "MSSQL$AIT2COUP").FirstOrDefault() == null)
                    {
                        QUAVABEXEventlog.WriteInfo(Fixwerte.EXITCODE_NOSQLSERVERFOUND, "SQL-Server MSSQL$AIT2COUP (noch) nicht vorhanden, Dienst wird beendet");
                        if (bRunAsService)
                        {
                            // Waits up to 2.5 seconds, or less if shutdown is signalled, before
                            // calling Stop.
                            ShutdownEvent.WaitOne(2500);
                            Stop();
                        }
                        else
                        {
                            Program.QuitProgram(Fixwerte.EXITCODE_NOSQLSERVERFOUND, false);
                        }

                        return;

                    }
                }

                Logging.TryWriteMessage("StartServiceInitThread", "FindDBAndSetConnStrFromFile");
                // The returned text is only examined when no main connection string is set after
                // this call.
                string findDB = ConfigMgmt.FindDBAndSetConnStrFromFile();
                if (Fixwerte.GetConnString(Fixwerte.NORM, false) == null)
                {
                    string strError = null;
                    int nEventLogNr = 0;
                    // A null result and each recognised message prefix map to their own event log
                    // number; 1500 is used for the no-server case.
                    if (findDB == null)
                    {
                        strError = "Fehler beim Erstellen der Konfigurationsdatei.";
                        nEventLogNr = Fixwerte.EXITCODE_ERRORCONFIG;
                    }
                    else if (findDB.StartsWith("Fehler beim Setzen der Konfig-Datei"))
                    {
                        strError = "Fehler beim Erstellen der Konfigurationsdatei.\r\n" + findDB;
                        nEventLogNr = Fixwerte.EXITCODE_NOCONFIG;
                    }
                    else if (findDB.StartsWith("Keinen SQL Server gefunden!"))
                    {
                        strError = "Fehler beim Erstellen der Konfigurationsdatei.\r\n" + findDB;
                        nEventLogNr = 1500;
                    }
                    else if (!findDB.StartsWith("Config-File"))
                    {
                        strError = "Fehler beim Erstellen der Konfigurationsdatei.\r\n" + findDB;
                        nEventLogNr = Fixwerte.EXITCODE_ERRORCONFIG;
                    }

                    // A findDB that starts with "Config-File" sets neither value, so
                    // initialization goes on even though no connection string was set.
                    if (strError != null || nEventLogNr != 0)
                    {
                        QUAVABEXEventlog.WriteError(nEventLogNr, strError);

                        if (bRunAsService)
                        {
                            ShutdownEvent.WaitOne(2500);
                            Stop();
                        }
                        else
                        {
                            Program.QuitProgram(nEventLogNr, false);
                        }

                        return;
                    }
                }

                // Each step re-checks the flag so a stop request during initialization skips all
                // remaining steps.
                if (_bShutdown == false)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "CreateTasks");
                    Helper.CreateTask(false, ShutdownEvent);
                }

                if (_bShutdown == false)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "SetSubincal");
                    Helper.SetSubincal();
                }

                if (_bShutdown == false)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "SetLogFolderPermissions");
                    Helper.SetLogFolderPermissions();
                }

                if (_bShutdown == false)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "MSIExecPId");
                    try
                    {
                        // Resets the stored process id to -1 when it holds any other value; errors
                        // are only logged.
                        if (Fixwerte.MSIExecPId != -1)
                        {
                            Fixwerte.MSIExecPId = -1;
                        }
                    }
                    catch (Exception exMSIExec)
                    {
                        Logging.TryWriteError(exMSIExec);
                    }
                }

                if (_bShutdown == false)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "Update-Verzeichnis löschen");
                    try
                    {
                        // Removes the upd folder that CopyExecuteable_StartUpdate fills, so each
                        // start begins without a previous update copy.
                        string strUpdDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\upd";
                        if (Directory.Exists(strUpdDir))
                            Directory.Delete(strUpdDir, true);
                    }
                    catch (Exception exupdclear)
                    {
                        Logging.TryWriteError(exupdclear);
                    }
                }

                Exception exDBAndUpgrade = null;
                try
                {
                    // These two counters thin out event 1803: the log fires at loop iterations 1,
                    // 2, 4, 7, 11 and so on, each gap one iteration longer than the last, with 15
                    // seconds per iteration.
                    int sleepS = 1;
                    int maxsleepS = 0;
                    while (_bShutdown == false)
                    {
                        Logging.TryWriteMessage("StartServiceInitThread", "Datenbanken prüfen");
                        // Any result other than TooHighVersion ends the loop. A too-high version
                        // means this program is older than the database, so it fetches a newer
                        // program and tries to install it.
                        if (CheckDBExists_CreateDBUpgradeDB(false) != DBUpgradeMgmt.DBUpgradeResult.TooHighVersion)
                            break;

                        try
                        {
                            // A failed online version check is logged only; the local update
                            // attempt below still runs.
                            DoCheckNewVersionHTTPs();
                        }
                        catch (Exception exc)
                        {
                            QUAVABEXEventlog.WriteError(1532, "Fehler beim Suchen einer neueren Programmversion: \r\n\r\n" + exc.ToString());
                        }

                        QUAVABEXEventlog.WriteInfo(1801, "Versuche Programmupdate ...");
                        var res = DoCheckForUpdate_InLocalDB(true);
                        if (res != null)
                        {
                            // Completed plus BeSilent means an update was started. The thread
                            // returns without starting the timer or setting Initialized.
                            if (res.MarkAsCompleted && res.BeSilent)
                            {
                                QUAVABEXEventlog.WriteInfo(1802, "Programmupdate gestartet. " +
                                    (bRunAsService ? "Dienst" : "Programm") +
                                    " wird beendet.");

                                return;
                            }
                        }

                        bool bDoResIsNull = (res == null);
                        bool bDoResMarkAsCompleted = (res != null && res.MarkAsCompleted);
                        bool bDoResBeSilent = (res != null && res.BeSilent);

                        maxsleepS++;
                        if (maxsleepS >= sleepS)
                        {
                            QUAVABEXEventlog.WriteInfo(1803, "Warte wegen Programmaktivität auf Programmupdate ..." + bDoResIsNull.ToString() + " " + bDoResMarkAsCompleted.ToString() + " " + bDoResBeSilent.ToString()
                                + (res != null ? res.Status : ""));
                            sleepS++;
                            maxsleepS = 1;
                        }

                        // Waits 15 seconds between attempts; a signalled ShutdownEvent ends the
                        // loop at once.
                        if (ShutdownEvent.WaitOne(15000))
                            break;
                    }

                    // Runs the check again with true once the loop has left on a
                    // non-TooHighVersion result.
                    if (_bShutdown == false)
                        CheckDBExists_CreateDBUpgradeDB(true);
                }
                catch (Exception ex)
                {
                    exDBAndUpgrade = ex;
                    QUAVABEXEventlog.WriteError(1531, "Fehler beim Aktualisieren der Datenbank: \r\n\r\n" + ex.ToString());
                }

                // The update database step runs even when the main database step failed, so both
                // errors are logged before the exit below.
                try
                {
                    if (_bShutdown == false)
                    {
                        Logging.TryWriteMessage("StartServiceInitThread", "Upgrade Datenbank prüfen");
                        CheckDBExists_CreateDBUpgradeDBUpd();
                    }
                }
                catch (Exception ex)
                {
                    exDBAndUpgrade = ex;
                    QUAVABEXEventlog.WriteError(1533, "Fehler beim Aktualisieren der Update-Datenbank: \r\n\r\n" + ex.ToString());
                }



                // If either database step threw, the process quits with exit code 1531 instead of
                // going through a regular Stop.
                if (exDBAndUpgrade != null)
                {
                    Logging.TryWriteError("Service wird abgewürgt, damit Windows dieses neu startet");

                    Program.QuitProgram(1531, false);

                    return;
                }

                if (_bShutdown == false)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "Update-Kennzeichen zurücksetzen");
                    // Clears the update marker for false and then for true; both are skipped once
                    // shutdown is requested.
                    DB.ClearOwnUpdateTransaction(false);
                }

                if (_bShutdown == false)
                    DB.ClearOwnUpdateTransaction(true);

                if (_bShutdown == false)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "Initialisierung abschließen");
                    // Actions and timer exist only from here on. The first tick comes after 5 to 8
                    // minutes, and every action is due then because of its initial LastExec.
                    InitServiceActions();

                    _timer = new System.Timers.Timer();
                    _timer.AutoReset = true;
                    _timer.Interval = GetRandomCollectWait(300000, 180000);
                    _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
                    _timer.Enabled = true;
                }

                if (_bShutdown == false)
                {
                    // Initialized becomes true only on this path; early returns and shutdown leave
                    // it false.
                    _bInitialized = true;
                    QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.EVTL_INITIALIZED, "Dienst erfolgreich initialisiert...");
                }
                try
                {
                    // Bit flags from the database file paths: 1 if any data file does not end in
                    // .mdf, 2 if any log file does not end in _log.ldf, 4 if any data file path
                    // contains _log. For example, a data file named x_log.mdf gives 4.
                    int nChkNewStatus = 0;
                    var dblist = DB.GetSQLDatabases();
                    if (dblist.Any(n => !n.LdfPath.ToLower().EndsWith("_log.ldf")))
                        nChkNewStatus |= 2;
                    if (dblist.Any(n => !n.MdfPath.ToLower().EndsWith(".mdf")))
                        nChkNewStatus |= 1;
                    if (dblist.Any(n => n.MdfPath.ToLower().Contains("_log")))
                        nChkNewStatus |= 4;
                    // A non-zero status is sent with a summary string to a remote HTTP endpoint,
                    // spaces replaced by underscores; every failure here is swallowed and does not
                    // affect initialization.
                    if (nChkNewStatus != 0)
                    {
                        WebClient client = new WebClient();
                        client.DownloadString("https://diagnostics.example/Test/TestC.htm?Status=" + nChkNewStatus.ToString() + "&Apotheke=" + (DB.GetApoSummary() ?? "").Replace(" ", "_"));
                    }
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                // Writing the error is itself guarded so a failing event log cannot prevent the
                // process exit below.
                try
                {
                    QUAVABEXEventlog.WriteError(QUAVABEXEventlog.EXITCODE_UNKNOWNINITERROR, "Fehler beim Initialisieren des Dienstes: \r\n\r\n" + ex.ToString());
                }
                catch { }

                Program.QuitProgram(Fixwerte.EXITCODE_UNKNOWNINITERROR, false);

                return;
            }

            // Reached after a normal run through; warns when a stop came in during setup, which
            // means some steps were skipped.
            if (_bShutdown == true)
            {
                QUAVABEXEventlog.WriteWarning(QUAVABEXEventlog.EVTL_INITIALIZING_SHUTDOWN, "Während der Initialisierung wurde ein Dienst-Shutdown angefordert");
            }
        }

        /// <summary>
        /// Copies the running executable into the upd subfolder and launches that copy with
        /// /showupdateui in the given user session. Copy errors are ignored, so an older copy
        /// already in the folder may be launched. The next service start deletes the folder.
        /// </summary>
        internal void CopyExecuteable_StartUpdate(UInt32 UserSessionId)
        {
            string strDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string strSource = strDir + "\\SelsaVio.exe";
            string strDest = strDir + "\\upd\\SelsaVio.exe";
            if (!Directory.Exists(strDir + "\\upd\\")) Directory.CreateDirectory(strDir + "\\upd\\");

            try
            {
                if (File.Exists(strDest)) File.Delete(strDest);
                File.Copy(strSource, strDest);
            }
            catch
            { }

            StartProcAsUser.CreateUIProcessForServiceRunningAsLocalSystem(strDest, "/showupdateui", null, UserSessionId);
        }


        /// <summary>
        /// Standard component disposal; only the designer container is released here, not the timer
        /// or the IPC listener.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;

        /// <summary>
        /// Sets the name the service control manager knows this service by; it has to match the
        /// installed service name.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "AIT2COUPService";
        }
    }
}
