/*
 * Runs as a helper process that the main program starts with command-line switches to reach Oracle
 * databases. One-shot switches run a diagnostic, a query or a coupon sync and report back through
 * the process exit code or a shared-memory record. /starthelper and /debug instead start DoWork on
 * a worker thread. DoWork waits on a shared-memory segment keyed by this process's id for a search
 * request, reads the requested PZNs from a second segment, queries the AVS or DALTATRO1 source
 * chosen by the static _Mode, and writes the result lines back one at a time. Main2 sets the
 * static fields before the worker starts; DoWork and CheckShutdown then read them, and DoWork
 * stops once the process in Main_PId is gone. OracleHelper decides whether the Oracle client is
 * present by trying to start tnsping.exe, and each switch checks this before querying.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using VelroLinInterop;
using AIT2CouponingData;
using DAL;

namespace VelroLin
{
    /// <summary>
    /// Holds every entry point as a static member; the fields below are process-wide state that
    /// Main2 writes and the DoWork thread reads.
    /// </summary>
    public class ConnectProgram
    {
        /// <summary>
        /// The mode numbers are compared with the third /starthelper argument as text, so the
        /// caller passes "20" for AVS and "30" for DALTATRO1; _Mode keeps the chosen one for
        /// DoWork.
        /// </summary>
        const int MODE_AVS = 20;
        const int MODE_DALTATRO1 = 30;
        /// <summary>
        /// Base name of every shared-memory segment: the request segment uses it unchanged, while
        /// the PZN, Stammdaten and IODrivers segments append a suffix.
        /// </summary>
        const string SHAREDMEMORYNAME = "AIT2COUPConnect";
        /// <summary>
        /// DoWork appends an underscore and this process's id to form its segment key, so the
        /// caller must know the helper's process id to open the same segment.
        /// </summary>
        public const string SHAREDMEMORY_GUID_POSITION = "FD08F828-59E6-43BF-B3A8-3FB02DD918C3";
        /// <summary>
        /// Id of the process whose end stops DoWork; with -1, CheckShutdown returns before looking
        /// up any process and never sets _bShutdown.
        /// </summary>
        static int Main_PId = -1;
        /// <summary>
        /// Stays 0 under /debug, so DoWork runs neither query there and answers every search with
        /// the no-data record.
        /// </summary>
        static int _Mode = 0;
        /// <summary>
        /// Set only by CheckShutdown; both loops in DoWork test it.
        /// </summary>
        static bool _bShutdown = false;
        /// <summary>
        /// Call counter for CheckShutdown: starting at 1, the first check of the watched process
        /// happens on the 49th call, and after the reset to 0 every 50th call.
        /// </summary>
        static int _iCnt = 1;
        /// <summary>
        /// The config path is redirected in its own step before Main2, so no setting has been read
        /// yet when Main2 starts.
        /// </summary>
        static void Main(string[] args)
        {
            ConnectProgram.SetConfigFileToExe();
            Main2(args);
        }

        private static void Main2(string[] args)
        {
            // Registered before anything else so that an exception that escapes is still written
            // to the log and the log gets closed.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            #region Startargumentbehandlung
            // Without arguments the helper shows a message pointing to the main executable and
            // kills itself, so nothing below ever runs with an empty array.
            if (args.Length == 0)
            {
                MessageBox.Show("Bitte starten Sie die normale Programmversion mittels \"" + DALFixwerte.MAIN_EXE + "\"", Consts.PROGTITLE);
                Process.GetCurrentProcess().Kill();
            }
            Logging.Start();
            // All arguments are logged once so each log can be matched to the switch that produced
            // it.
            Logging.WriteMessage("Argumente", "Startargumente: " + String.Join(" ", args));
            // /starthelper <pid> <mode>: the switch is compared case-insensitively through
            // ToLower, while the pid must parse as an int and the mode must match the number text
            // exactly.
            if (args.Length == 3 && args[0].ToLower() == "/starthelper" && int.TryParse(args[1], out Main_PId))
            {
                if (args[2] == MODE_AVS.ToString())
                {
                    _Mode = MODE_AVS;
                    // AVS mode logs mandant and table details before serving; with three arguments
                    // those helpers use the default TNS name, because they take args[1] only when
                    // exactly two arguments are given.
                    CheckOracleOrDie(); GetMandantInfos(args); GetTableColumDetails(args);
                    Thread connect = new Thread(new ThreadStart(DoWork));
                    connect.Start();
                    DoOutput("Thread gestartet!");
                    // Join keeps Main2 alive until DoWork leaves its loops, that is after the
                    // watched process has gone or DoWork has caught an exception.
                    connect.Join();
                    return;
                }
                else if (args[2] == MODE_DALTATRO1.ToString())
                {
                    _Mode = MODE_DALTATRO1;
                    // DALTATRO1 mode skips the AVS diagnostics and only requires the Oracle
                    // client.
                    CheckOracleOrDie();
                    Thread connect = new Thread(new ThreadStart(DoWork));
                    connect.Start();
                    DoOutput("Thread gestartet!");
                    connect.Join();
                    return;
                }
                else
                {
                    DoOutput("Unbekannter Helper-Typ: " + args[2]);
                    // Exit code 53 marks an unknown mode value.
                    ExitAndLog(53);
                    return;
                }
            }
            else if (args.Length == 2 && args[0].ToLower() == "/debug" && int.TryParse(args[1], out Main_PId))
            {
                // /debug <pid> only checks Oracle and starts DoWork; it chooses no mode.
                WriteLineAligned("DALTATRO.2 CouponingConnect - Debugmodus");
                CheckOracleOrDie();

                Thread connect = new Thread(new ThreadStart(DoWork));
                connect.Start();
                connect.Join();
                return;
            }
            else if (args.Length == 1 || args.Length == 2)
            {
                // /getavsmandant [tns]: with one argument the diagnostics use the default TNS,
                // with two they use args[1]; exit code 0 means the output went to the log.
                if (args[0].ToLower() == "/getavsmandant")
                {
                    if (OracleHelper.CheckOracleInstalled())
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");
                        GetMandantInfos(args);
                        GetTableColumDetails(args);
                        ExitAndLog(0);
                        return;
                    }
                    else
                        Console.WriteLine("Oracle-Verbindung funktioniert nicht!");
                }
            }
            // This is a new if, not part of the chain above, so a two-argument call not handled
            // above, or whose Oracle check failed there, still reaches these tests.
            // /getavsmandantasreturncode <tns> reports through the exit code.
            if (args.Length == 2 && args[0].ToLower() == "/getavsmandantasreturncode")
            {
                if (OracleHelper.CheckOracleInstalled())
                {
                    DoOutput("Oracle-Verbindung erfolgreich getestet!");
                    // The value from GetBestMandant becomes the exit code, so the caller reads it
                    // from the process result rather than from any output.
                    ExitAndLog(AVSDBQuery.GetBestMandant(args[1]));
                    return;
                }
                else
                    Console.WriteLine("Oracle-Verbindung funktioniert nicht!");
            }
            else if (args.Length == 3 && args[0].ToLower() == "/getait1stammdaten")
            {
                // /getait1stammdaten <guid> <x>: the caller chooses the segment GUID in args[1],
                // and args[2] is handed to the query.
                SharedMemInterop.CInterOpDataStammdaten CInterOpData_Result = new SharedMemInterop.CInterOpDataStammdaten();
                string SharedMemGUID = args[1];
                // Unlike DoWork, the key here comes from the caller's GUID rather than this
                // process's id; the name adds a suffix to the shared base name.
                using (CSharedMem<SharedMemInterop.CInterOpDataStammdaten> SharedMem = new CSharedMem<SharedMemInterop.CInterOpDataStammdaten>(SHAREDMEMORYNAME + "Stammdaten", SharedMemGUID))
                {
                    if (OracleHelper.CheckOracleInstalled())
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");
                        DALTATRO1DBStammData Result = DALTATRO1DBQuery.GetStammdaten(args[2]);
                        // When no row is found, the record keeps its default field values but is
                        // still sent.
                        if (Result != null)
                        {
                            CInterOpData_Result.m_strIDF = Result.IDF;
                            CInterOpData_Result.m_strUsername = Result.User;
                            CInterOpData_Result.m_strKennwort = Result.Password;
                        }
                        // The record is marked non-empty in every path, including a failed Oracle
                        // check, so the waiting caller always receives a record.
                        CInterOpData_Result.m_nIsNotEmpty = 1;
                        // The record is written and the caller must read it before the using block
                        // disposes the segment.
                        SharedMem.WriteAndWaitOnRead(CInterOpData_Result);
                    }
                    else
                    {
                        Console.WriteLine("Oracle-Verbindung funktioniert nicht!");
                        CInterOpData_Result.m_nIsNotEmpty = 1;
                        SharedMem.WriteAndWaitOnRead(CInterOpData_Result);
                    }
                }
            }
            else if (args.Length == 3 && args[0].ToLower() == "/getait1iodrivers")
            {
                // /getait1iodrivers <guid> <x>: same handshake as the Stammdaten switch, with a
                // segment suffixed IODrivers, carrying the driver's connection target and
                // serial-line settings.
                SharedMemInterop.CInterOpDataIODrivers CInterOpData_Result = new SharedMemInterop.CInterOpDataIODrivers();
                string SharedMemGUID = args[1];
                using (CSharedMem<SharedMemInterop.CInterOpDataIODrivers> SharedMem = new CSharedMem<SharedMemInterop.CInterOpDataIODrivers>(SHAREDMEMORYNAME + "IODrivers", SharedMemGUID))
                {
                    if (OracleHelper.CheckOracleInstalled())
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");
                        // The query's debug text is logged before the real query runs.
                        DoOutput(DALTATRO1DBQuery.GetIODrivers_Debug(args[2]));
                        DALTATRO1DBIODrivers Result = DALTATRO1DBQuery.GetIODrivers(args[2]);
                        if (Result != null)
                        {
                            CInterOpData_Result.m_CLID = Result.CLID;
                            CInterOpData_Result.m_ConnectedTo_CLID = Result.ConnectedTo_CLID;
                            CInterOpData_Result.m_ConnectedTo_Driver = Result.ConnectedTo_Driver;
                            CInterOpData_Result.m_ConnectedTo_Node = Result.ConnectedTo_Node;
                            CInterOpData_Result.m_Databits = Result.Databits;
                            CInterOpData_Result.m_Handshake = Result.Handshake;
                            CInterOpData_Result.m_Parity = Result.Parity;
                            CInterOpData_Result.m_Speed = Result.Speed;
                            CInterOpData_Result.m_Stopbits = Result.Stopbits;
                            CInterOpData_Result.m_strDriver = Result.Driver;
                        }
                        // Set even when Result is null, so the caller's wait ends in both cases.
                        CInterOpData_Result.m_nIsNotEmpty = 1;
                        SharedMem.WriteAndWaitOnRead(CInterOpData_Result);
                    }
                    else
                    {
                        Console.WriteLine("Oracle-Verbindung funktioniert nicht!");
                        CInterOpData_Result.m_nIsNotEmpty = 1;
                        SharedMem.WriteAndWaitOnRead(CInterOpData_Result);
                    }
                }
            }
            else if (args.Length == 3 && args[0].ToLower() == "/testavs")
            {
                // /testavs <mandant> <tns>: logs Oracle, mandant and table diagnostics for the
                // TNS, then runs one sample query over the last year; exit 50 on success, 52 on an
                // exception, 51 without Oracle.
                if (OracleHelper.CheckOracleInstalled())
                {
                    try
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");
                        // The diagnostics take the TNS under test (args[2]) as their second argument.
                        string[] tnsArgs = { args[0], args[2] };
                        GetOracleInfos(tnsArgs);
                        GetMandantInfos(tnsArgs); GetTableColumDetails(tnsArgs);
                        // The PZN values are fixed sample strings; the result is not inspected,
                        // only whether the call throws.
                        AVSDBQuery.GetRezeptPositionen(new AVSDBParamData
                        {
                            IN_DateVon = DateTime.Now.AddYears(-1),
                            IN_DateBis = DateTime.Now,
                            IN_Mandant_ID = args[1],
                            IN_TNS = args[2],
                            IN_PZN_Beigabe = "Beig123",
                            IN_PZN_Bonus = "Bon123",
                            IN_PZN_Coupon = "Coup123",
                            IN_PZN_Produkte = { "Prod1", "Prod2", "Prod3", "Prod4", "Prod5" }
                        });
                        ExitAndLog(50);
                    }
                    catch (Exception td_ex)
                    {
                        DoOutput(td_ex.ToString());
                        ExitAndLog(52);
                    }
                }
                else
                {
                    DoOutput("Oracle-Verbindung funktioniert nicht!");
                    ExitAndLog(51);
                    return;
                }
            }
            else if (args.Length == 2 && args[0].ToLower() == "/testait.1")
            {
                // /testait.1 <tns>: runs one DALTATRO1 query with a fixed date range and fixed
                // PZNs; exit 60 on success, 62 on an exception, 61 without Oracle.
                if (OracleHelper.CheckOracleInstalled())
                {
                    try
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");
                        DALTATRO1DBQuery.GetWawiPositionen(new DALTATRO1DBParamData()
                            {
                                IN_DateVon = new DateTime(2010, 1, 1),
                                IN_DateBis = new DateTime(2015, 8, 12),
                                IN_PZN_Beigabe = string.Empty,
                                IN_PZN_Bonus = "622115",
                                IN_PZN_Coupon = "9258272",
                                IN_TNS = args[1]
                            });
                        ExitAndLog(60);
                    }
                    catch (Exception td_ex)
                    {
                        DoOutput(td_ex.ToString());
                        ExitAndLog(62);
                    }
                }
                else
                {
                    DoOutput("Oracle-Verbindung funktioniert nicht!");
                    ExitAndLog(61);
                    return;
                }
            }
            else if (args.Length == 2 && args[0].ToLower() == "/exportait.1")
            {
                // /exportait.1 <tns>: syncs coupons read through the entity model into the
                // DALTATRO1 source. Exit 70 on success, 71 when the sync reports failure, 62 on an
                // exception, 61 without Oracle, 2 when the connection strings cannot be set.
                if (OracleHelper.CheckOracleInstalled())
                {
                    try
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");
                        // Sets the same path Main already set, before the connection strings and
                        // entity context are created.
                        ConnectProgram.SetConfigFileToExe();
                        // Without connection strings the export stops with exit code 2 before any
                        // entity context is opened.
                        if (!InitConnectionStrings())
                        {
                            Environment.Exit(2);
                            return;
                        }

                        bool success = false;
                        using (var entities = BLL.DT.GetNewNormEntities())
                        {
                            // Local changes are committed only when the sync succeeds; on failure
                            // or an exception the transaction is disposed without Commit.
                            using (var transaction = entities.Connection.BeginTransaction())
                            {
                                var coupons = new BLL.CouponBO(entities).GetCoupon().ToList();
                                // Coupons pass through FilterCouponsForSync with the Abgelaufen,
                                // AbgelaufenG, Deaktiviert and ZuDeaktivieren status codes; how
                                // each status is treated is decided there.
                                coupons = AnyConnectionHelper.FilterCouponsForSync(coupons, (int)BLL.ExportStatus.Abgelaufen, (int)BLL.ExportStatus.AbgelaufenG, (int)BLL.ExportStatus.Deaktiviert, (int)BLL.ExportStatus.ZuDeaktivieren);

                                // Einstellungen laden
                                var parameter = entities.Parameter.FirstOrDefault();

                                // Export durchführen (tatsächlich die Datensätze "synchronisieren")
                                success = DALTATRO1DBQuery.SyncWawi(args[1], coupons, parameter == null || parameter.CouponingAktiv, parameter == null || parameter.ProduktausloesungAktiv);
                                // With no Parameter row, both flags were passed to SyncWawi as
                                // true. Only after a successful sync does the stored command run,
                                // and it runs before Commit.
                                if (success)
                                {
                                    entities.ExecuteStoreCommand("exec spWawiSynced");
                                    transaction.Commit();
                                }
                            }
                        }

                        if (success)
                        {
                            ExitAndLog(70);
                        }
                        else
                        {
                            ExitAndLog(71);
                        }
                    }
                    catch (Exception td_ex)
                    {
                        DoOutput(td_ex.ToString());
                        ExitAndLog(62);
                    }
                }
                else
                {
                    DoOutput("Oracle-Verbindung funktioniert nicht!");
                    ExitAndLog(61);
                    return;
                }
            }
            #endregion
        }

        // Sonderfunktion, da die Parameter in der Config-Datei abgelegt sind.
        //      Damit sowohl .exe als auch .vshost.exe-Datei funktionieren, explizit auf Installationsverzeichnis prüfen
        private static void SetConfigFileToExe()
        {
            // Setting APP_CONFIG_FILE affects only settings read afterwards, so this must run
            // before the first configuration access; the new path is the install directory plus
            // MAIN_EXE plus ".config".
            String exe = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE").ToString();
            String exeMain = AIT2CouponingData.Fixwerte.GetInstallDirectory() + "\\" + DAL.DALFixwerte.MAIN_EXE + ".config";
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", exeMain);
        }

        // Datenbankzugriffe mit eigenen Connection-Strings behandeln
        private static bool InitConnectionStrings()
        {
            try
            {
                // Both strings derive from the entity builder's provider string; any exception is
                // logged and turned into false, which the export treats as a fatal setup error.
                ViewAccess.ConnectionString = BLL.DT.EntityBuilder.ProviderConnectionString;
                ViewAccess.ConnectionStringProgAdmin = BLL.DT.GetSqlConnectionProgAdmin(ViewAccess.ConnectionString);
                return true;
            }
            catch (Exception ex)
            {
                Logging.TryWriteError(ex);
                return false;
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Thrown objects that are not Exception instances are not logged.
            if (e.ExceptionObject is Exception)
            {
                HandleException(e.ExceptionObject as Exception);
            }
        }

        private static void HandleException(Exception e)
        {
            try
            {
                // Each step has its own try, so a failing write does not prevent closing the log
                // and neither step can throw out of the handler.
                Logging.WriteError("Unbehandelte Ausnahme: " + e.Message + "\r\n" + e.ToString());
            }
            catch { }
            try
            {
                Logging.Close();
            }
            catch { }
        }

        private static void ExitAndLog(int ReturnCode)
        {
            DoOutput("Exit with Returncode " + ReturnCode.ToString());
            // Environment.Exit ends the process, so ExitAndLog never returns to its caller.
            Environment.Exit(ReturnCode);
        }

        private static void GetTableColumDetails(string[] args)
        {
            // Each diagnostic uses args[1] as the TNS only when exactly two arguments are given,
            // otherwise "avsprod.world"; for example "/getavsmandant mytns" queries mytns, while
            // "/starthelper 1234 20" queries the default.
            DoOutput(AVSDBQuery.GetTableColumnDetails(args.Length == 2 ? args[1] : "avsprod.world", "AVS_BEL_P"));
            DoOutput(AVSDBQuery.GetTableColumnDetails(args.Length == 2 ? args[1] : "avsprod.world", "AVS_BEL_K"));
            DoOutput(AVSDBQuery.GetTableColumnDetails(args.Length == 2 ? args[1] : "avsprod.world", "AVS_PROD"));
        }

        private static void GetMandantInfos(string[] args)
        {
            // Same TNS rule as GetTableColumDetails: args[1] with exactly two arguments, otherwise
            // the default name.
            DoOutput(AVSDBQuery.GetMandantInformationen(args.Length == 2 ? args[1] : "avsprod.world"));
            DoOutput(AVSDBQuery.GetMandantUsage(args.Length == 2 ? args[1] : "avsprod.world"));
            DoOutput(AVSDBQuery.GetSchemaOverview(args.Length == 2 ? args[1] : "avsprod.world"));
        }

        private static void GetOracleInfos(string[] args) 
        {
            // /testavs reaches this with a two-element array whose second entry is the TNS under
            // test.
            DoOutput(AVSDBQuery.GetOracleInfos(args.Length == 2 ? args[1] : "avsprod.world"));
        }

        private static void CheckOracleOrDie()
        {
            // Kill ends the process at once without running further code, so the message is logged
            // and the log closed first.
            if (!OracleHelper.CheckOracleInstalled())
            {
                Logging.WriteMessage("Programmbeendigung", "Ende aufgrund von nicht vorhandenen Oracle-Clientkomponenten!");
                Logging.TryClose();
                Process.GetCurrentProcess().Kill();
            }
        }

        private static void DoOutput(String sOut)
        {
            // Every diagnostic line goes to the log with a local timestamp; none of it goes to the
            // console.
            Logging.WriteMessage("DoOutput", DateTime.Now.ToString() + ": " + sOut);
        }

        public static void DoWork()
        {
            try
            {
                // Key example: with process id 4321 the key is the GUID constant followed by
                // "_4321".
                string SharedMemGUID = SHAREDMEMORY_GUID_POSITION + "_" + Process.GetCurrentProcess().Id.ToString();
                DoOutput("Öffne SharedMemory: " + SHAREDMEMORYNAME + ", " + SharedMemGUID);
                // Both loops end only through _bShutdown; an exception anywhere leaves both loops
                // and ends DoWork after it is logged.
                while (!_bShutdown)
                { //Main-Struktur
                    SharedMemInterop.CInterOpDataRezept CInterOpData;
                    using (CSharedMem<SharedMemInterop.CInterOpDataRezept> SharedMem = new CSharedMem<SharedMemInterop.CInterOpDataRezept>(SHAREDMEMORYNAME, SharedMemGUID))
                    {
                        while (!_bShutdown)
                        { //Read-Struktur
                            // A record counts as a request only if Read succeeds and m_nIsNotEmpty
                            // is non-zero; otherwise the loop sleeps 500 ms.
                            if (SharedMem.Read(out CInterOpData) && CInterOpData.m_nIsNotEmpty != 0)
                            {
                                DoOutput("Read! " + CInterOpData.m_nType);
                                if (CInterOpData.m_nType == (int)SharedMemInterop.CInterOpDataRezept.EnumInterOp.RechnungSuchen)
                                {
                                    // --> boundaries of queried data -> start
                                    List<string> AllPZNforTheQuery = new List<string>();
                                    if (CInterOpData.m_nProdukte > 0)
                                    {
                                        DoOutput("Reading PZNs! " + CInterOpData.m_nProdukte);
                                        //Read PZNs
                                        using (CSharedMem<SharedMemInterop.CInterOpDataPZN> PZN_SM = new CSharedMem<SharedMemInterop.CInterOpDataPZN>(SHAREDMEMORYNAME + "PZN", SharedMemGUID))
                                        {
                                            string sLastGUID = string.Empty;
                                            SharedMemInterop.CInterOpDataPZN PZN;
                                            int iCnt = 0;
                                            // Waits until m_nProdukte PZN records have been
                                            // accepted. A record counts only if its GUID differs
                                            // from the last accepted one, so the writer must give
                                            // each PZN a new GUID, and the same record read twice
                                            // counts once. The loop polls every 150 ms with no
                                            // time limit.
                                            while (iCnt < CInterOpData.m_nProdukte)
                                            {
                                                if (PZN_SM.Read(out PZN) && PZN.m_nIsNotEmpty != 0 && PZN.m_str_GUID != sLastGUID)
                                                {
                                                    ++iCnt;
                                                    sLastGUID = PZN.m_str_GUID;
                                                    AllPZNforTheQuery.Add(PZN.PZN);
                                                    DoOutput("Read PZN " + PZN.m_str_GUID + "  " + iCnt.ToString() + " -> " + PZN.PZN + "!");
                                                }
                                                else
                                                {
                                                    DoOutput("Read nothing!");
                                                    Thread.Sleep(150);
                                                }
                                            }
                                        }
                                    }
                                    else
                                        DoOutput("Skip reading PZNs");
                                    // --> boundaries of queried data -> end

                                    // do query
                                    List<AnyDBLineData> XData = new List<AnyDBLineData>();
                                    // _Mode picks the source: AVS also passes the mandant id
                                    // converted to text, DALTATRO1 has none.
                                    if (_Mode == MODE_AVS)
                                    {
                                        AVSDBParamData ParamData = new AVSDBParamData();
                                        ParamData.IN_DateVon = CInterOpData.m_dtDatumVon;
                                        ParamData.IN_DateBis = CInterOpData.m_dtDatumBis;
                                        ParamData.IN_PZN_Beigabe = CInterOpData.IN_PZN_Beigabe;
                                        ParamData.IN_PZN_Bonus = CInterOpData.IN_PZN_Bonus;
                                        ParamData.IN_PZN_Coupon = CInterOpData.IN_PZN_Coupon;
                                        ParamData.IN_PZN_Produkte = AllPZNforTheQuery;
                                        ParamData.IN_Mandant_ID = CInterOpData.m_nMandantId.ToString();
                                        ParamData.IN_TNS = CInterOpData.m_TNS;
                                        DoOutput("Query with " + CInterOpData.IN_PZN_Beigabe + " " + CInterOpData.IN_PZN_Bonus + " " + CInterOpData.IN_PZN_Coupon + " " + ParamData.IN_DateVon + "-" + ParamData.IN_DateBis);
                                        Stopwatch watch = new Stopwatch();
                                        watch.Start();
                                        // The query fills ParamData.OUT_Data; the lines are cast
                                        // to AnyDBLineData so both sources share the sending code
                                        // below.
                                        AVSDBQuery.GetRezeptPositionen(ParamData);
                                        watch.Stop();
                                        DoOutput("Result: " + ParamData.OUT_Data.Count.ToString() + " lines, " + watch.ElapsedMilliseconds + " ms");
                                        if (ParamData.OUT_Data != null)
                                            XData.AddRange(ParamData.OUT_Data.Select(n => (AnyDBLineData)n).ToList());
                                    }
                                    else if (_Mode == MODE_DALTATRO1)
                                    {
                                        DALTATRO1DBParamData ParamData = new DALTATRO1DBParamData();
                                        ParamData.IN_DateVon = CInterOpData.m_dtDatumVon;
                                        ParamData.IN_DateBis = CInterOpData.m_dtDatumBis;
                                        ParamData.IN_PZN_Beigabe = CInterOpData.IN_PZN_Beigabe;
                                        ParamData.IN_PZN_Bonus = CInterOpData.IN_PZN_Bonus;
                                        ParamData.IN_PZN_Coupon = CInterOpData.IN_PZN_Coupon;
                                        ParamData.IN_PZN_Produkte = AllPZNforTheQuery;
                                        ParamData.IN_TNS = CInterOpData.m_TNS;
                                        DoOutput("Query [" + ParamData.IN_TNS + "] with " + ParamData.IN_PZN_Beigabe + " " + ParamData.IN_PZN_Bonus + " " + ParamData.IN_PZN_Coupon + " " + ParamData.IN_DateVon + "-" + ParamData.IN_DateBis);
                                        Stopwatch watch = new Stopwatch();
                                        watch.Start();
                                        DALTATRO1DBQuery.GetWawiPositionen(ParamData);
                                        watch.Stop();
                                        DoOutput("Result: " + ParamData.OUT_Data.Count.ToString() + " lines, " + watch.ElapsedMilliseconds + " ms");
                                        // Every DALTATRO1 line is logged before anything is sent.
                                        foreach (var line in ParamData.OUT_Data) { DoOutput("Line: " + line.GFArt + " " + line.Node + " " + line.GFNr + " " + line.Menge + "x " + line.PZN); }
                                        if (ParamData.OUT_Data != null)
                                            XData.AddRange(ParamData.OUT_Data.Select(n => (AnyDBLineData)n).ToList());
                                    }

                                    // handle result
                                    if (XData.Count == 0)
                                    {
                                        // No data: one record with this message and the end type
                                        // is sent. The helper then polls up to 60 times at 250 ms,
                                        // about 15 seconds, for the caller to clear the segment
                                        // (m_nIsNotEmpty and m_nType both 0) before taking the
                                        // next request.
                                        CInterOpData.m_strMessage = "Keine Daten gefunden!";
                                        CInterOpData.m_nType = (int)SharedMemInterop.CInterOpDataRezept.EnumInterOp.DataFoundReadEnd;
                                        CInterOpData.m_nIsNotEmpty = 1;
                                        if (SharedMem.WriteAndWaitOnRead(CInterOpData))
                                        {
                                            DoOutput("Success! {no Data Found -> Main}");
                                        }
                                        else
                                            DoOutput("Error while waiting for read! {no Data Found -> Main}");
                                        for (int iCnt = 0; iCnt < 60; iCnt++)
                                        {
                                            if (SharedMem.Read(out CInterOpData) && CInterOpData.m_nIsNotEmpty == 0 && CInterOpData.m_nType == 0)
                                            {
                                                DoOutput("Client Cleanup OK");
                                                break;
                                            }
                                            Thread.Sleep(250);
                                            DoOutput("Sleep 250 (Waiting for Client Cleanup) Content-Type:" + CInterOpData.m_nType);
                                        }
                                    }
                                    else
                                    {
                                        // One record per line: LfdNr is the zero-based index,
                                        // Count the total, and only the last carries
                                        // DataFoundReadEnd. For example, three lines go out as 0
                                        // and 1 with DataFound and 2 with DataFoundReadEnd.
                                        int CurrentIndex = -1;
                                        foreach (AnyDBLineData dbData in XData)
                                        {
                                            ++CurrentIndex;
                                            // Each line gets a new record from CreateCInterOpData
                                            // rather than reusing the request record.
                                            CInterOpData = SharedMemInterop.CreateCInterOpData();
                                            CInterOpData.m_strMessage = "Zeile " + CurrentIndex.ToString();
                                            if (CurrentIndex == XData.Count - 1)
                                                CInterOpData.m_nType = (int)SharedMemInterop.CInterOpDataRezept.EnumInterOp.DataFoundReadEnd;
                                            else
                                                CInterOpData.m_nType = (int)SharedMemInterop.CInterOpDataRezept.EnumInterOp.DataFound;
                                            CInterOpData.Menge = dbData.Menge;
                                            CInterOpData.MengeStueck = dbData.MengeStueck;
                                            CInterOpData.PZN = dbData.PZN;
                                            CInterOpData.m_dtDatum = dbData.Datum;
                                            CInterOpData.VorgangNrPrintable = dbData.VorgangNrPrintable;
                                            CInterOpData.VorgangNr = dbData.VorgangNr;
                                            CInterOpData.VorgangPosNr = dbData.VorgangPosNr;
                                            CInterOpData.m_nIsNotEmpty = 1;
                                            CInterOpData.LfdNr = CurrentIndex;
                                            CInterOpData.Count = XData.Count;

                                            bool Wait = true;
                                            // The write is retried with no limit until the caller
                                            // has read it, so a line is never written before the
                                            // previous one was taken.
                                            while (Wait)
                                            {
                                                Stopwatch watch = Stopwatch.StartNew();
                                                if (SharedMem.WriteAndWaitOnRead(CInterOpData))
                                                {
                                                    DoOutput("Success! {" + CurrentIndex.ToString() + "} " + CInterOpData.m_str_GUID + " " + watch.ElapsedMilliseconds);
                                                    Wait = false;
                                                }
                                                else
                                                    DoOutput("Error while waiting! {" + CurrentIndex.ToString() + "}");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Other record types are not served. An occupied record
                                    // (m_nIsNotEmpty exactly 1) whose timestamp is more than 30
                                    // seconds old is replaced with an empty record through
                                    // Cleanup, so a stale entry cannot hold the segment.
                                    DoOutput("Ignore " + CInterOpData.m_nType);
                                    Thread.Sleep(150);
                                    if (CInterOpData.m_nIsNotEmpty == 1)
                                    {
                                        // Falls alt, dann löschen
                                        if (CInterOpData.m_dt_Timestamp < DateTime.Now.AddSeconds(-30f))
                                        {
                                            VelroLinInterop.SharedMemConnectHelper.Cleanup(SharedMemInterop.CreateCInterOpData(), SharedMem);
                                            DoOutput("SharedMemory Cleaned! " + CInterOpData.m_dt_Timestamp.ToString() + " " + DateTime.Now.AddSeconds(-30f).ToString());
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Thread.Sleep(500);
                            }
                            // Called once per read cycle, so the watched process is checked every
                            // 50 cycles.
                            CheckShutdown();
                        } //Read-Struktur
                    }
                    CheckShutdown();
                } //Main-Struktur
            }
            catch (Exception ex_work)
            {
                DoOutput(ex_work.ToString());
            }
        }

        static void CheckShutdown()
        {
            // When idle, each cycle sleeps 500 ms, so with 50 cycles per check the watched process
            // is looked up roughly every 25 seconds.
            if (++_iCnt % 50 == 0)
            {
                _iCnt = 0;
                try
                {
                    if (Main_PId == -1)
                        return;
                    // GetProcessById throws when no process has that id, and the catch turns that
                    // into shutdown; the returned Process object is only disposed.
                    Process.GetProcessById(Main_PId).Dispose();
                }
                catch
                {
                    // Only the flag is set here; DoWork leaves its loops at its next test, and
                    // Main2 then returns from Join.
                    _bShutdown = true;
                    DoOutput("PId " + Main_PId.ToString() + " nicht mehr gefunden ... Beende Programm!");
                }
            }
        }

        static void WriteException(string Beschreibung, Exception ex)
        {
            WriteLine("");
            WriteLine("");
            WriteLineAligned("Fehler aufgetreten:");
            WriteLine(Beschreibung + " ... \r\n");
            WriteLine(ex.ToString());
            WriteLineAligned("Ende der Ausgabe");
        }
        static void WriteLineAligned(string text)
        {
            // Centres text between dashes on a 74-column base. For example "Ende der Ausgabe" (16
            // characters) leaves 58, giving 29 dashes on each side; an odd remainder puts the
            // extra dash on the right; text of 74 or more characters is written unchanged.
            int len = 74 - text.Length;
            if (len <= 0)
            {
                WriteLine(text);
                return;
            }

            int first = len / 2;
            int second = (len / 2) + (len % 2);
            WriteLine("".PadLeft(first, '-') + " " + text + " " + "".PadLeft(second, '-'));
        }
        static void WriteLine(string text)
        {
        }
    }

    /// <summary>
    /// Only tests whether tnsping.exe can be started and runs to its end; its output and exit code
    /// do not change the result.
    /// </summary>
    public static class OracleHelper
    {
        private const String ORACLE_PING_EXE = "tnsping.exe";

        public static bool CheckOracleInstalled()
        {
            Logging.WriteMessage("CheckOracleInstalled", "Prüfe Oracle Clientkomponenten...");
            try
            {
                string output = string.Empty;
                // tnsping.exe is started without arguments; if it cannot be found or started,
                // Process.Start throws Win32Exception, which the first catch turns into false.
                Process p = Process.Start(new ProcessStartInfo(ORACLE_PING_EXE) { RedirectStandardOutput = true, CreateNoWindow = true, UseShellExecute = false });
                StreamReader so = p.StandardOutput;
                // WaitForExit without a timeout blocks until tnsping ends, so HasExited is true
                // whenever execution gets past this call.
                p.WaitForExit();
                if (p.HasExited)
                {
                    output = so.ReadToEnd().ToLower();
                    Logging.WriteMessage("CheckOracleInstalled", "Oracle Clientkomponenten OK!");
                    return true;
                }
                return false;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Logging.WriteMessage("CheckOracleInstalled", "Win32Exception: " + ex.Message);
                return false;
            }
            catch (Exception ex_oraclepingsearch)
            {
                // Any other failure is logged as an error rather than a message, and also yields
                // false.
                Logging.WriteError("Fehler beim Prüfen auf Oracle Clientkomponenten...\r\n" + ex_oraclepingsearch.ToString());
                return false;
            }
        }
    }
}
