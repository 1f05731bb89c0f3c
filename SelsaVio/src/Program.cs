/*
 * Entry point and command-line front end for a program that runs as a Windows service. Started
 * without arguments by the service control manager, it hosts ServiceMain; started interactively
 * with one or two switches, it installs or controls that service, relays commands to the running
 * instance over IPC, or runs database maintenance directly. The maintenance commands stop and
 * start the update service and the SQL Server instance service in a fixed order and move database
 * files in the SQL data folder. Results reach the caller through console or log output and through
 * the process exit code set by QuitProgram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using SelsaVio.DAL;
using Microsoft.Win32;

namespace SelsaVio
{
    /// <summary>
    /// Holds only static state, so the helpers share the base directory, version and reentrancy
    /// flag that Main and StartUpdateService set; nearly every output goes through WriteLine and
    /// therefore through Logging rather than straight to the console.
    /// </summary>
    static class Program 
    {
        /// <summary>
        /// Filled once in Main from the entry assembly's location; BaseDir returns null if read
        /// before that assignment, which DoInstall, DoUnInstall and the version lookup rely on not
        /// happening.
        /// </summary>
        private static string _baseDir2;
        public static string BaseDir
        {
            get { return _baseDir2; }
        }
        /// <summary>
        /// File version of the executable in BaseDir; it is logged at startup and printed in the
        /// banner for every single-switch command.
        /// </summary>
        private static string _version;
        /// <summary>
        /// Reentrancy guard for StartUpdateService; set for the duration of one start so that a
        /// second call made meanwhile, for example through CtrlCHandler's QuitProgram(…, true),
        /// returns null instead of issuing another start.
        /// </summary>
        static bool bIsInStartUpdateService;

        #region ExitCodes

        /// <summary>
        /// Exit codes for the /uploadddupdate switch, in the 7000 range; /uploadprogupdate also
        /// reuses the invalid-file-path code 7010 when its file is missing.
        /// </summary>
        public const int EXITCODE_UPLOAD_DD_UPDATE_INVALIDPARAMCOUNT = 7000;
        public const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_1 = 7001;
        public const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_2 = 7002;
        public const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_3 = 7003;
        public const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_4 = 7004;
        public const int EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH = 7010;

        /// <summary>
        /// Exit codes for the /uploadpvupdate switch, mirroring the 70xx set one hundred higher so
        /// a caller can tell which upload failed from the number alone.
        /// </summary>
        public const int EXITCODE_UPLOAD_PV_DD_UPDATE_INVALIDPARAMCOUNT = 7100;
        public const int EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_1 = 7101;
        public const int EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_2 = 7102;
        public const int EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_3 = 7103;
        public const int EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_4 = 7104;
        public const int EXITCODE_UPLOAD_PV_DD_UPDATE_INVALIDFILEPATH = 7110;

        #endregion

        /// <summary>
        /// Central exit path: with bStartServices set it brings the SQL instance service up before
        /// the update service, the reverse of the stop order used elsewhere, then closes the log so
        /// buffered output is not lost, and ends the process with nExitCode; nothing after a call
        /// to this method runs.
        /// </summary>
        public static void QuitProgram(int nExitCode, bool bStartServices = false)
        {
            // The services are started before Logging.TryClose so that their progress messages
            // still reach the log.
            if (bStartServices)
            {
                StartSQLService();
                StartUpdateService();
            }

            Logging.TryClose();
            // Environment.Exit ends the process from any thread, which is why callers deep inside
            // helpers such as GetSQLService can use this to abort a whole command.
            Environment.Exit(nExitCode);
        }

        /// <summary>
        /// Hauptmethode des Programms...
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // Registered before anything else so that even a failure while starting the log or
            // reading the version reaches HandleException and the event log.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            
            // A failure to start the log file is reported to the event log and the program carries
            // on, since later output goes through Logging's Try methods.
            try
            {
                Logging.Start();
            }
            catch (Exception ex)
            {
                QUAVABEXEventlog.WriteError(QUAVABEXEventlog.EVTL_ERROR_INIT_LOGGING, "Fehler beim Initialisieren des Logfiles:\r\n" + ex.ToString());
            }
            
            // Records the raw switches first, so every run leaves a trace of what it was asked to
            // do even if it exits early.
            Logging.WriteMessage("Parameter", string.Join(" ", args));
            
            // The base directory comes from the entry assembly's path rather than the current
            // directory, because a service is started with a working directory that is not the
            // install folder.
            _baseDir2 = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            _version = FileVersionInfo.GetVersionInfo(BaseDir + @"\SelsaVio.exe").FileVersion;
            Logging.WriteMessage("Version", _version);

            // Dispatch is by argument count: zero means service mode, one means a single switch,
            // two means a switch plus a value in args[1]; any other count falls through to closing
            // the log and exits with code 0.
            if (args.Length == 0)
            {
                // Environment.UserInteractive is false when the service control manager launches
                // the process, which is how a service start is told apart from a user running the
                // file without switches.
                if (Environment.UserInteractive)
                {
                    //kann nur als Dienst gestartet werden...
                    Logging.TryWriteMessage("Programmstart", "Dieses Programm kann ohne Parameter nur als Dienst gestartet werden!");
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    //als ::Dienst starten...
                    ServiceBase[] ServicesToRun = new ServiceBase[] { new ServiceMain() };
                    // ServiceBase.Run blocks until the service stops; only then is the service's
                    // init thread joined so the process does not end while it is still running.
                    ServiceBase.Run(ServicesToRun);
                    if (ServicesToRun[0] is global::SelsaVio.ServiceMain)
                        (ServicesToRun[0] as ServiceMain).JoinInitThread();
                }
            }
            else if (args.Length == 1)
            {
                //ausgeben welche Version...
                WriteLineAligned("AIT2COUPService Version " + _version);
                // Every switch is matched case-insensitively and exactly, so "/start" and
                // "/starts" do not collide; the first matching branch wins and the rest are
                // skipped.
                if (args.Any(n => n.ToLower() == "/install"))
                {
                    //installieren...
                    DoInstall(args);
                    // The startup type and dependencies are applied right after install;
                    // SetServiceMode checks on its own whether the service is now listed.
                    SetServiceMode();
                }
                else if (args.Any(n => n.ToLower() == "/uninstall"))
                {
                    //deinstallieren...
                    DoUnInstall();
                }
                else if (args.Any(n => n.ToLower() == "/start"))
                {
                    //starten...
                    if (DoStart())
                        QuitProgram(1);
                    else
                        QuitProgram(0);
                }
                else if (args.Any(n => n.ToLower() == "/starts"))
                {
                    //starten (ohne piep)...
                    DoStartS();
                }
                else if (args.Any(n => n.ToLower() == "/stop"))
                {
                    //stoppen...
                    DoStop();
                }
                else if (args.Any(n => n.ToLower() == "/restart"))
                {
                    //neustarten...
                    DoRestart();
                }
                else if (args.Any(n => n.ToLower() == "/restarts"))
                {
                    //neustarten...
                    DoStop();
                    // Same as /restart but stops with DoStop and starts with DoStartS, so the
                    // start is retried and polled instead of waiting once.
                    DoStartS();
                }
                else if (args.Any(n => n.ToLower() == "/status"))
                {
                    //status abfragen...
                    Status();
                }
                else if (args.Any(n => n.ToLower() == "/testsicherungsstrecke"))
                {
                    //TESTEN DER SICHERUNGSMÖGLICHKEITEN...
                    TestSicherungsstrecke();
                }
                else if (args.Any(n => n.ToLower() == "/forcepv"))
                {
                    //im Hintergrundmodus den Dienst PV erzwingen...
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        // The service's two-character answer is passed on as the exit code: "11"
                        // gives 11, "01" gives 1, "10" gives 10, and any other answer gives 0; if
                        // the service does not answer the probe, no exit code is set here and Main
                        // ends normally with 0.
                        string sAnswer = IPC.IPC.SendIn("ForcePV", 60000);
                        if (sAnswer == "11")
                            QuitProgram(11);
                        else if (sAnswer == "01")
                            QuitProgram(1);
                        else if (sAnswer == "10")
                            QuitProgram(10);
                        else
                            QuitProgram(0);
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forcedadi"))
                {
                    //im Hintergrundmodus den Dienst DADI erzwingen...
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        // Same answer-to-exit-code mapping as /forcepv, for the ForceDaDi command.
                        string sAnswer = IPC.IPC.SendIn("ForceDaDi", 60000);
                        if (sAnswer == "11")
                            QuitProgram(11);
                        else if (sAnswer == "01")
                            QuitProgram(1);
                        else if (sAnswer == "10")
                            QuitProgram(10);
                        else
                            QuitProgram(0);
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forceupdate"))
                {
                    //software-update...
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        // The command carries this process's session id; the answer
                        // "NoUpdateAvailable" is the only one treated as failure, shown in a
                        // message box and returned as exit code 50.
                        if (IPC.IPC.SendIn("ForceUpdate " + Process.GetCurrentProcess().SessionId.ToString(), 60000) == "NoUpdateAvailable")
                        {
                            MessageBox.Show("Fehler beim Update: Es ist keine aktuellere Version verfügbar! Bitte wenden Sie sich an den Kundendienst!",
                                "JALVORA Couponing Updateservice", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            QuitProgram(50);
                        }
                        else
                            QuitProgram(0);
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forcegetupdate"))
                {
                    //Paralleles Datenupdate holen...
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    // The probe-then-send pattern used by most relay switches: one SendAreYouHere
                    // call, and only on success the command is sent through SendIn with 60000
                    // passed along.
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        // The service's answer is printed as is, and the run exits with 0 whatever
                        // the answer says.
                        WriteLine(IPC.IPC.SendIn("ForceGetUpdate", 60000));
                        QuitProgram(0);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forcebackup"))
                {
                    //sicherung ausführen...
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    // Exit code 0 needs the exact answer "OK"; any other answer maps to the
                    // backup-error code and no answer to the probe maps to the
                    // service-not-reachable code, so a scheduler can tell the two apart.
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        if (IPC.IPC.SendIn("ForceBackup " + Process.GetCurrentProcess().SessionId.ToString(), 60000) == "OK")
                            QuitProgram(0);
                        else
                            QuitProgram(Consts.EXITCODE_DBBACKUP_ERROR_BACKUP);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                        QuitProgram(Consts.EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE);
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forcebackuptest"))
                {
                    //nur Sicherung testen (es wird nix geschickt)...
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    // Identical flow to /forcebackup but sends ForceBackupTest; exit codes are
                    // mapped the same way.
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        if (IPC.IPC.SendIn("ForceBackupTest " + Process.GetCurrentProcess().SessionId.ToString(), 60000) == "OK")
                            QuitProgram(0);
                        else
                            QuitProgram(Consts.EXITCODE_DBBACKUP_ERROR_BACKUP);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                        QuitProgram(Consts.EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE);
                    }
                }
                else if (args.Any(n => n.ToLower() == "/showupdateui"))
                {
                    //Softwareupdate UI anzeigen...
                    Updatestatus frmUps = new Updatestatus();
                    // The update status window is shown modally and the process exits with 0 once
                    // it is closed.
                    frmUps.ShowDialog();
                    QuitProgram(0);
                }
                else if (args.Any(n => n.ToLower() == "/detectsql"))
                {
                    //SQL suchen...
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    // The answers to FindSQL, ListSQL and DoWork are discarded; these switches
                    // only trigger the work in the service and always end with exit code 0.
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        IPC.IPC.SendIn("FindSQL", 60000);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/listsql"))
                {
                    //Datenbankverbindungen auflisten...
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        IPC.IPC.SendIn("ListSQL", 60000);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/dowork"))
                {
                    //hg-work ausführen...
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    // DoWork uses a single probe, while the force variants below use
                    // CheckIfServiceIsAvailable, which keeps probing for about a minute before
                    // giving up.
                    if (IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        IPC.IPC.SendIn("DoWork", 60000);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forcedowork"))
                {
                    //hg-work ausführen...
                    if (CheckIfServiceIsAvailable())
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        IPC.IPC.SendIn("ForceDoWork", 60000);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forcedowork10"))
                {
                    //hg-work ausführen...
                    for (int i = 0; i < 10; i++)
                    {
                        if (CheckIfServiceIsAvailable())
                        {
                            Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                            IPC.IPC.SendIn("ForceDoWork", 60000);
                        }
                        else
                        {
                            Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                        }
                    }
                }
                else if (args.Any(n => n.ToLower() == "/resetupdflag"))
                {
                    //upd-flag zurücksetzen...
                    if (CheckIfServiceIsAvailable())
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        // Sends ResetUpdFlag only after the retrying probe succeeds; the answer is
                        // not evaluated.
                        IPC.IPC.SendIn("ResetUpdFlag", 60000);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/createdb"))
                {
                    //DBs erstellen...
                    ConfigMgmt.FindDBAndSetConnStrFromFile();
                    // Runs locally without the service: the connection settings are loaded from
                    // file first, because Fixwerte's connection strings are only valid after
                    // FindDBAndSetConnStrFromFile has run, then both databases are created from
                    // their first schema versions.
                    DBUpgradeMgmt.CreateDB(new DBVersion001(), Fixwerte.GetConnString(Fixwerte.NORM, true), Fixwerte.GetDBName(Fixwerte.NORM));
                    DBUpgradeMgmt.CreateDB(new UPDDBVersion001(), Fixwerte.GetConnString(Fixwerte.UPD, true), Fixwerte.GetDBName(Fixwerte.UPD));
                }
                else if (args.Any(n => n.ToLower() == "/upgradedb"))
                {
                    //DBs upgraden...
                    if (CheckIfServiceIsAvailable())
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        // Remote variant: the running service performs the upgrade; /upgradedbloc
                        // below does the same work in this process.
                        IPC.IPC.SendIn("UpgradeDB", 60000);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/upgradedbloc"))
                {
                    //DBs upgraden...
                    ConfigMgmt.FindDBAndSetConnStrFromFile();
                    // Each CheckDBAndUpgrade result is logged as text; the NORM database is
                    // handled before the UPD one.
                    Logging.TryWriteMessage("Console", DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.NORM, true), Fixwerte.NORM).ToString());
                    Logging.TryWriteMessage("Console", DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.UPD, true), Fixwerte.UPD).ToString());
                }
                else if (args.Any(n => n.ToLower() == "/detachdb"))
                {
                    // The connection settings must be loaded before DB.GetSQLHostName in the guard
                    // below can report the configured host.
                    ConfigMgmt.FindDBAndSetConnStrFromFile();
                    //Datenbank(en) trennen...
                    CheckIsElevated();
                    // The lookup ignores a missing service so that the guard can print one
                    // combined message instead of GetSQLService exiting with code 2.
                    ServiceController objService = GetSQLService(true);
                    // Three conditions must all hold: the instance service exists, it is running,
                    // and the configured SQL host equals this machine's name, compared
                    // case-insensitively; otherwise the run ends with 89000.
                    if (objService == null || objService.Status != ServiceControllerStatus.Running || String.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
                    {
                        WriteLine("Das Trennen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$AIT2COUP muss gestartet sein!");
                        QuitProgram(89000);
                    }
                    //Abfrage...
                    WriteLine("");
                    WriteLine("Sind Sie sicher, dass Sie alle Datenbanken TRENNEN möchten? (j/n)");
                    // Only "j" or "J" confirms; any other input, or end of input where ReadLine
                    // returns null, ends the run with 89001 before anything is detached.
                    if((Console.ReadLine() ?? "").ToLower() != "j")
                        QuitProgram(89001);

                    // The update service is stopped before detaching so it cannot use the
                    // databases while they disappear; the SQL instance keeps running, as DetachDB
                    // needs it.
                    StopUpdateService();
                    // true also detaches the update database, unlike the restore flow, which keeps
                    // it attached.
                    DetachAllDBs(true);

                    WriteLine("!!!!!!Achtung!!!!!!");
                    WriteLine("Entfernen Sie jetzt bitte sämtliche nicht mehr benötigte Datenbankdateien aus dem Datenbankverzeichnis, ");
                    WriteLine("da ansonsten möglicherweise die zukünftige Anlage von Dokumentendatenbanken nicht automatisch funktioniert.");
                    WriteLine("Damit \"" + Consts.PROGTITLE +"\" anschließend wieder funktioniert, müssen zumindest die Datenbanken:");
                    WriteLine("AIT2COUP");
                    WriteLine("AIT2COUP_Upd");
                    WriteLine("sowie allfällig zugehörige Dokumentendatenbanken wieder ins Verzeichnis kopiert werden,");
                    WriteLine("und mittels /attachdb angehängt werden!");
                    WriteLine("--");
                    WriteLine("Alle Operationen erfolgreich abgeschlossen! Beende Programm...", ConsoleColor.DarkGreen);
                    WriteLine("--");
                }
                else if (args.Any(n => n.ToLower() == "/?"))
                {
                    //Kurzdokumentation SQL....
                    System.Console.WriteLine("");
                    // Help text covering only the database migration switches; it prints straight
                    // to the console, not through Logging.
                    System.Console.WriteLine("");
                    System.Console.WriteLine("Kurzdokumentation für die Datenbankverwaltung:");

                    System.Console.WriteLine("/detachdb ... Entfernt alle Datenbanken aus dem SQL-Server.");
                    System.Console.WriteLine("                Einsatzbeispiel: Migration von einem alten Server.");
                    System.Console.WriteLine("                Ausführung auf ALTEM Server.");

                    System.Console.WriteLine("/attachdb ... Hängt alle nicht vorhandenen Datenbanken im SQL-Server ein.");
                    System.Console.WriteLine("                Einsatzbeispiel: Migration von einem alten Server.");
                    System.Console.WriteLine("                Ausführung auf NEUEM Server.");

                    System.Console.WriteLine("/restoredb ... Hängt alle Datenbanken ab, verschiebt die Dateien und");
                    System.Console.WriteLine("                stellt Sicherungsdateien wieder her.");
                    System.Console.WriteLine("                Einsatzbeispiel: Restore aus einer Backupdatei.");
                }
                else if (args.Any(n => n.ToLower() == "/stopall"))
                {
                    //nux DBVerwaltung für Umzug...
                    CheckIsElevated();
                    //Alle Dienste stoppen...
                    StopUpdateService();
                    // Stop order is update service first, then the SQL instance, so the update
                    // service never runs without its database; /startall reverses it through
                    // QuitProgram.
                    StopSQLService();
                    QuitProgram(0);
                }
                else if (args.Any(n => n.ToLower() == "/startall"))
                {
                    //nux DBVerwaltung für Umzug...
                    CheckIsElevated();
                    //Alle Dienste starten...
                    QuitProgram(0, true);
                }
                else if (args.Any(n => n.ToLower() == "/listdbs"))
                {
                    //alle DBs listen...
                    ConfigMgmt.FindDBAndSetConnStrFromFile();

                    //DB-Dienste starten...
                    StartSQLAndListDBs();
                    // StartSQLAndListDBs keeps retrying until the listing succeeds, so this switch
                    // does not return while the SQL instance cannot be queried.
                    QuitProgram(0);
                }
                else if (args.Any(n => n.ToLower() == "/restoredb"))
                {
                    // Restore sequence: check preconditions, stop the update service, detach all
                    // but the update database, stop SQL, move the existing data and log files
                    // aside, wait for backups to be copied in, restart SQL, restore each backup,
                    // repair permissions, restart the update service.
                    ConfigMgmt.FindDBAndSetConnStrFromFile();
                    //Datenbank(en) wiederherstellen...
                    WriteLine("\r\n");
                    WriteLine("Willkommen bei der Datenbankrücksicherung von \"" + Consts.PROGTITLE + "\"!");
                    CheckIsElevated();

                    // Same server-only guard as /detachdb, ending with 88000 when the instance is
                    // missing, stopped or configured on another host.
                    ServiceController scSQL = GetSQLService(true);
                    if (scSQL == null || scSQL.Status != ServiceControllerStatus.Running || String.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
                    {
                        WriteLine("Das Wiederherstellen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$AIT2COUP muss gestartet sein!");
                        QuitProgram(88000);
                    }

                    //SQL-Pfad holen...
                    string sPath = GetSQLServerPath();
                    StopUpdateService();

                    WriteLine("");
                    WriteLine("Bitte bestätigen Sie, jetzt mittels ENTER, dass");
                    WriteLine("alle Datenbanken ABGEHÄNGT werden sollen!");
                    WriteLine("");
                    WriteLine("Warte auf (Enter) ...", ConsoleColor.Yellow);
                    // The Ctrl+C handler is attached only from here on; pressing it later restarts
                    // both services through QuitProgram(88007, true) before exiting.
                    Console.CancelKeyPress += new ConsoleCancelEventHandler(CtrlCHandler);
                    // A null from ReadLine means the input stream has ended; the run then waits
                    // 200 seconds and returns without detaching anything.
                    if (Console.ReadLine() == null)
                    {
                        System.Threading.Thread.Sleep(200000);
                        return;
                    }

                    // One timestamp names both folders, so a backup_ folder and its matching
                    // restore_ folder share the same suffix down to the second.
                    DateTime dtNow = DateTime.Now;
                    string sRetPath = "restore_" + dtNow.ToString("yyyyMMdd_HHmmss");
                    string sBackupPath = "backup_" + dtNow.ToString("yyyyMMdd_HHmmss");

                    Directory.CreateDirectory(sPath + @"\" + sBackupPath);
                    Directory.CreateDirectory(sPath + @"\" + sRetPath);

                    //alle Datenbanken trennen...
                    DetachAllDBs(false);
                    // The SQL instance is stopped after detaching so the data and log files are no
                    // longer locked and File.Move below can move them.
                    scSQL = StopSQLService();
                    
                    //Ausgabe kurz wegschreiben...
                    WriteLine("Warte 5 Sekunden...");
                    // A fixed five-second pause before touching the files.
                    System.Threading.Thread.Sleep(5000);

                    //ÄNDERUNG AM 8.5.2014: AB jetzt dürfen im Ordner SQL keine anderen Programm-DBs liegen, wie Sicherungsdatenbanken!
                    //ALLE AIT2COUP*.ldf VERSCHIEBEN...
                    DirectoryInfo di1 = new DirectoryInfo(sPath);
                    // Every log file with the program's database prefix is moved into the backup_
                    // folder except those of the update database, which stays attached and keeps
                    // its files in place.
                    foreach (FileInfo fi in di1.GetFiles("AIT2COUP*.ldf"))
                    {
                        string sFileOld = fi.FullName;
                        string sFileNew = Path.GetDirectoryName(sFileOld) + @"\" + sBackupPath + @"\" + fi.Name;
                        if (!fi.Name.StartsWith("AIT2COUP_Upd"))
                        {
                            WriteLine("Verschiebe ... " + sFileOld);
                            WriteLine(" nach: " + sFileNew);
                            // File.Move throws if the target already exists, but the target folder
                            // was created fresh with this run's timestamp.
                            System.IO.File.Move(sFileOld, sFileNew);
                        }
                    }

                    //ALLE AIT2COUP*.mdf VERSCHIEBEN...
                    DirectoryInfo di2 = new DirectoryInfo(sPath);
                    // Same move for the data files, with the same exception for the update
                    // database.
                    foreach (FileInfo fi in di2.GetFiles("AIT2COUP*.mdf"))
                    {
                        string sFileOld = fi.FullName;
                        string sFileNew = Path.GetDirectoryName(sFileOld) + @"\" + sBackupPath + @"\" + fi.Name;
                        if (!fi.Name.StartsWith("AIT2COUP_Upd"))
                        {
                            WriteLine("Verschiebe ... " + sFileOld);
                            WriteLine(" nach: " + sFileNew);
                            System.IO.File.Move(sFileOld, sFileNew);
                        }
                    }

                    WriteLine("");
                    WriteLine("Bitte kopieren Sie jetzt ALLE rückzusichernden Datenbanksicherungen nach:\r\n", ConsoleColor.Yellow);
                    WriteLine("\"" + sPath + @"\" + sRetPath + "\"", ConsoleColor.Yellow);
                    WriteLine("");
                    WriteLine("Und bestätigen Sie danach mittels Enter!");
                    WriteLine("");
                    WriteLine("Warte auf (Enter) ...", ConsoleColor.Yellow);

                    try
                    {
                        // Opens the restore_ folder in Explorer as a convenience; failure to
                        // launch it is ignored because the path is also printed above.
                        Process.Start("explorer.exe", @"/e,""" + sPath + @"\" + sRetPath + @"""");
                    }
                    catch
                    {
                        //ign
                    }

                    if (Console.ReadLine() == null)
                    {
                        System.Threading.Thread.Sleep(200000);
                        return;
                    }

                    //Prüfung, ob sich mehrere Sicherungen für die gleiche DB im Ordner befinden...
                    while (true)
                    {
                        // The check repeats until the folder holds at most one backup per
                        // database; a database name is the part of the file name before "_at_", so
                        // "Name_at_1.bak" and "Name_at_2.bak" both count as "Name" and force
                        // another prompt.
                        List<string> lstDatabaseNames = new List<string>();
                        DirectoryInfo di = new DirectoryInfo(sPath + @"\" + sRetPath);
                        foreach (FileInfo fi in di.GetFiles("AIT2COUP*.bak"))
                        {
                            // Backup files without "_at_" are left out of the duplicate check; the
                            // restore loop below reports them as an unknown format.
                            if (fi.Name.Contains("_at_"))
                            {
                                string sDB = fi.Name.Split(new string[] { "_at_" }, StringSplitOptions.None)[0];
                                lstDatabaseNames.Add(sDB);
                            }
                        }
                        // Example: names "A", "A", "B" give Count 3 against Distinct 2, so the
                        // user is asked again; "A", "B" give 2 against 2 and the loop ends.
                        if (lstDatabaseNames.Count > lstDatabaseNames.Distinct().Count())
                        {
                            WriteLine("FEHLER: Bitte kopieren Sie in den Ordner nur eine Sicherungsdatei pro Datenbank,", ConsoleColor.Red);
                            WriteLine("da sonst ein inkonsistenter Zustand entstehen könnte.", ConsoleColor.Red);
                            WriteLine("");
                            WriteLine("Und bestätigen Sie danach mittels Enter!");
                            WriteLine("");
                            WriteLine("Warte auf (Enter) ...", ConsoleColor.Yellow);
                            if (Console.ReadLine() == null)
                            {
                                System.Threading.Thread.Sleep(200000);
                                return;
                            }
                        }
                        else
                            break;
                    }

                    //Dienste starten...
                    StartSQLAndListDBs();

                    //Alle DBs wieder herstellen...
                    DirectoryInfo di3 = new DirectoryInfo(sPath + @"\" + sRetPath);
                    foreach (FileInfo fi in di3.GetFiles("AIT2COUP*.bak"))
                    {
                        if (fi.Name.Contains("_at_"))
                        {
                            // The same split as in the check: the text before the first "_at_" is
                            // taken as the target database name for DB.RestoreDB.
                            string sDB = fi.Name.Split(new string[] {"_at_"}, StringSplitOptions.None)[0];

                            WriteLine("Stelle Datei wieder her:\r\n");
                            WriteLine(sDB + ": \"" + fi.FullName + "\"");
                            WriteLine("");
                            // DB.RestoreDB gets the SQL data folder as its third argument and
                            // returns text, which is printed unchanged.
                            WriteLine(DB.RestoreDB(sDB, fi.FullName, sPath));
                            WriteLine("");
                        }
                        else
                        {
                            WriteLine("Unbekanntes Dateiformat: \"" + fi.FullName + "\"", ConsoleColor.Red);
                        }
                    }

                    WriteLine("--");

                    //REPAIR USERS
                    foreach (DB.DSQLDatabase db in DB.GetSQLDatabases())
                    {
                        WriteLine("Prüfe Berechtigungen für DB: " + db.Name);
                        DB.RepairUserPermissions(db.Name);
                    }

                    WriteLine("--");
                    WriteLine("Alle Operationen erfolgreich abgeschlossen! Beende Programm...", ConsoleColor.DarkGreen);
                    WriteLine("--");
                    // The update service is started only after the restores and permission
                    // repairs, so it never sees a half-restored state.
                    StartUpdateService();
                    QuitProgram(0);
                }
                else if (args.Any(n => n.ToLower() == "/attachdb"))
                {
                    // Attach sequence: check preconditions, stop both services, let the user copy
                    // files into the data folder, restart SQL, attach every data file not yet
                    // known to the server, repair permissions, restart the update service.
                    ConfigMgmt.FindDBAndSetConnStrFromFile();

                    //Datenbank(en) anhängen...
                    WriteLine("\r\n");
                    WriteLine("Willkommen bei der Datenbankmigration von \"" + Consts.PROGTITLE + "\"!");

                    CheckIsElevated();
                    ServiceController objService = GetSQLService(true);
                    // The same server-only guard as in the other database switches; failure exits
                    // with 88000.
                    if (objService == null || objService.Status != ServiceControllerStatus.Running || String.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
                    {
                        WriteLine("Das Anfügen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$AIT2COUP muss gestartet sein!", ConsoleColor.Red);
                        QuitProgram(88000);
                    }

                    //SQL-Pfad holen...
                    string sPath = GetSQLServerPath();
                    StopUpdateService();
                    // Both services are stopped so that the user can copy files into the data
                    // folder without conflicting with the SQL instance.
                    objService = StopSQLService();

                    WriteLine("");
                    WriteLine("Bitte kopieren Sie die zu übernehmenden Datenbanken jetzt nach");
                    WriteLine("\"" + sPath + "\"");
                    WriteLine("und bestätigen Sie den Abschluss mittels Enter!");
                    WriteLine("");
                    WriteLine("Warte auf (Enter) ...", ConsoleColor.Yellow);
                    Console.CancelKeyPress += new ConsoleCancelEventHandler(CtrlCHandler);
                    if (Console.ReadLine() == null)
                    {
                        System.Threading.Thread.Sleep(200000);
                        return;
                    }


                    //Dienste starten und DBs auflisten...
                    List<DB.DSQLDatabase> lstDatabases = StartSQLAndListDBs();

                    DirectoryInfo di = new DirectoryInfo(sPath);
                    //alle .mdfs durchgehen
                    List<FileInfo> fiDBs = di.GetFiles("AIT2COUP*.mdf").ToList().Where(n => lstDatabases.Any(m => m.Name == Helper.TrimEnd(n.Name, ".mdf")) == false).ToList();
                    if (fiDBs.Count > 0)
                    {
                        WriteLine("Liste der anzuhängenden Datebanken:");
                        WriteLine("--");
                        foreach (FileInfo fi in fiDBs)
                        {
                            WriteLine(Helper.TrimEnd(fi.Name, ".mdf") + " --> " + fi.FullName);
                        }
                        WriteLine("--");
                        foreach (FileInfo fi in fiDBs)
                        {
                            string dbName = Helper.TrimEnd(fi.Name, ".mdf");
                            // Database names containing a space are skipped and reported; others
                            // are attached.
                            if (dbName.Contains(" "))
                            {
                                //ungültiger DB-Name was getestet wird...
                                WriteLine("Datenbank '" + dbName + "' wird übersprungen, da ein Leerzeichen im Datenbank-Namen enthalten ist.", ConsoleColor.Red);
                            }
                            else
                            {
                                WriteLine("Hänge Datenbank an: " + dbName);
                                string s1 = fi.FullName;
                                // The log file path is derived from the data file path: "Foo.mdf"
                                // becomes "Foo_log.ldf" in the same folder.
                                string s2 = fi.FullName.Replace(".mdf", "_log.ldf");

                                WriteLine("DBPath: " + s1);
                                WriteLine("LogPath: " + s2);

                                //atachen...
                                DB.AttachDB(dbName, s1, s2);

                                WriteLine(Helper.TrimEnd(fi.Name, ".mdf") + " --> " + fi.FullName);
                            }
                        }
                    }

                    WriteLine("--");

                    // The list is reloaded so that the permission repair below also covers the
                    // databases just attached.
                    lstDatabases = DB.GetSQLDatabases();

                    //REPAIR USERS
                    foreach (DB.DSQLDatabase db in lstDatabases)
                    {
                        WriteLine("Prüfe Berechtigungen für DB: " + db.Name);
                        DB.RepairUserPermissions(db.Name);
                    }

                    WriteLine("--");
                    WriteLine("Alle Operationen erfolgreich abgeschlossen! Beende Programm...", ConsoleColor.DarkGreen);
                    WriteLine("--");
                    StartUpdateService();
                    QuitProgram(0);
                }
                else if (args.Any(n => n.ToLower() == "/notasservice"))
                {
                    // Runs the service logic on a separate thread and joins it; RunWithConsole
                    // sleeps forever, so this keeps the process alive until it is ended from
                    // outside.
                    Thread oThr = new Thread(RunWithConsole);
                    oThr.Start();
                    oThr.Join();
                }
                else
                    Logging.TryWriteMessage("Console", "Unbekannte Argumente angegeben!");
            }
            else if (args.Length == 2)
            {
                // Two-argument switches take a file path or name in args[1]; an unmatched
                // two-argument switch does nothing and exits with 0.
                if (args.Any(n => n.ToLower() == "/uploadprogupdate"))
                {
                    QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.EVTL_UPLOADPROGUPDATE_1, "Verarbeite Programmupdate ... {" + args[1] + "}");
                    //Wenn Clientrechner schnell, ist TMP möglicherweise noch nicht auf den Server kopiert worden...
                    //Deshalb einfach mal 10 Sekunden warten....
                    Logging.TryWriteMessage("Console", "Warte 10 Sekunden...");
                    // The ten-second wait runs before the existence check below, so the file has
                    // time to arrive before it is checked.
                    System.Threading.Thread.Sleep(10000);
                    Logging.TryWriteMessage("Console", "Fertig gewartet...");

                    // A missing file ends the run with the invalid-file-path code 7010.
                    if (!File.Exists(args[1]))
                    {
                        Logging.TryWriteMessage("Console", "Programmupdate nicht gefunden! {" + args[1] + "}");
                        QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.EVTL_UPLOADPROGUPDATE_2, "Programmupdate nicht gefunden!");
                        QuitProgram(Program.EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH);
                        return;
                    }

                    if (CheckIfServiceIsAvailable())
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        // The path is sent to the service in double quotes, so paths containing
                        // spaces stay one argument; the service's answer is only logged.
                        Logging.TryWriteMessage("Console", IPC.IPC.SendIn("ImportUpdateZIP \"" + args[1] + "\"", 60000));
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/uploadddupdate"))
                {
                    try
                    {
                        // Runs locally: the file must exist (7010), be readable (7001) and contain
                        // an .xml entry in the archive's top folder (7002); any other exception
                        // ends with 7004.
                        if (!File.Exists(args[1]))
                        {
                            QuitProgram(Program.EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH);
                            return;
                        }

                        //DB-Verbindung holen!
                        ConfigMgmt.FindDBAndSetConnStrFromFile();

                        // The whole archive is read into memory once and the same bytes serve both
                        // ZipInManager and the processing call.
                        byte[] arrDD = null;
                        try
                        {
                            arrDD = File.ReadAllBytes(args[1]);
                        }
                        catch
                        {
                            QuitProgram(Program.EXITCODE_UPLOAD_DD_UPDATE_ERROR_1);
                            return;
                        }

                        FileInfo fi = new FileInfo(args[1]);
                        ZipInManager zip = new ZipInManager(arrDD, null);
                        // The first entry ending in ".xml" in the folder "" of the archive is
                        // taken; if there are several, only that first one is used.
                        var itemXML = zip.GetFilesFromFolder("").FirstOrDefault(n => n.FileName.EndsWith(".xml"));
                        if (itemXML == null)
                        {
                            QuitProgram(Program.EXITCODE_UPLOAD_DD_UPDATE_ERROR_2);
                            return;
                        }

                        // The file's last write time, size and name go along with the bytes and
                        // the xml entry, so the processing can tell one upload from another.
                        var sRes = Aufgaben.VerarbeiteDatendienstUpdateZIP(fi.LastWriteTime, fi.Length, arrDD, 
                            itemXML, Path.GetFileName(args[1]));
                        if (sRes == null)
                            Logging.TryWriteMessage("Console", "sRes war Null");
                        else
                            Logging.TryWriteMessage("Console", "sRes:" + sRes.Status);

                        // Older update versions are cleaned up after processing, whether the
                        // result was null or not.
                        Aufgaben.CleanupOldUpdateVersion();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // Logging and event log writes are wrapped so that a failure in them
                            // cannot stop the run from exiting with 7004.
                            Logging.TryWriteMessage("Console", "Fehler beim Hochladen des Datendienst-ZIPs:\r\n" + ex.Message.ToString());
                            QUAVABEXEventlog.WriteError(QUAVABEXEventlog.WARNING_UPLOAD_DD_UPDATE, "Fehler beim Hochladen des Datendienst-ZIPs:\r\n" + ex.Message.ToString());
                        }
                        catch
                        {
                            //lädt einfach weiter...
                        }
                        QuitProgram(Program.EXITCODE_UPLOAD_DD_UPDATE_ERROR_4);
                    }
                }
                else if (args.Any(n => n.ToLower() == "/uploadpvupdate"))
                {
                    try
                    {
                        // args[1] is the path; the file name taken from it decides the prefix and
                        // the month.
                        string sPath = args[1];
                        string sFName = new FileInfo(sPath).Name;
                        //Dateiname ist entweder PVDaten_200912.zip oder PV_200912.zip...
                        //hier aus dem Dateinamen das Datum extrahieren...
                        
                        if (!File.Exists(sPath))
                        {
                            QuitProgram(Program.EXITCODE_UPLOAD_PV_DD_UPDATE_INVALIDFILEPATH);
                            return;
                        }

                        // Starts as true; a name with neither prefix keeps true together with the
                        // default month 1900-01-01 and goes on to processing.
                        bool bPV = true; //wenn 1 Pfad, dann PV-Kommt aber vom DD2-Update...
                        CultureInfo ci = new CultureInfo("de-DE");
                        DateTime dtMonth = new DateTime(1900, 01, 01);
                        // The prefix Consts.PVPraefix_Daten is tested before Consts.PVPraefix_PV;
                        // the rest of the name, without ".zip" and the prefix, must be exactly six
                        // digits in year-then-month form, or the run ends with 7101.
                        if (sFName.StartsWith(Consts.PVPraefix_Daten))
                        {
                            bPV = true;
                            if (DateTime.TryParseExact(
                                sFName.Replace(".zip", "").Replace(Consts.PVPraefix_Daten, ""), 
                                "yyyyMM",
                                ci, DateTimeStyles.None, out dtMonth) == false)
                            {
                                QuitProgram(Program.EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_1);
                                return;
                            }
                                
                        }
                        else if (sFName.StartsWith(Consts.PVPraefix_PV))
                        {
                            // The second prefix clears bPV; an unparsable month here ends with
                            // 7102.
                            bPV = false;
                            if (DateTime.TryParseExact(
                                sFName.Replace(".zip", "").Replace(Consts.PVPraefix_PV, ""),
                                "yyyyMM",
                                ci, DateTimeStyles.None, out dtMonth) == false)
                            {
                                QuitProgram(Program.EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_2);
                                return;
                            }
                        }

                        //DB-Verbindung holen!
                        ConfigMgmt.FindDBAndSetConnStrFromFile();

                        byte[] arrPV = null;
                        try
                        {
                            // A read failure ends with 7103; the file was already checked to exist
                            // above with 7110 for a missing path.
                            arrPV = File.ReadAllBytes(args[1]);
                        }
                        catch
                        {
                            QuitProgram(Program.EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_3);
                            return;
                        }

                        // The parsed month is passed as both the first and fourth argument,
                        // alongside the byte count, the bytes and the bPV flag.
                        var sRes = Aufgaben.VerarbeitePVUpdateZIP(dtMonth, arrPV.Length, arrPV, dtMonth, bPV);
                        if (sRes == null)
                            Logging.TryWriteMessage("Console", "sRes war Null");
                        else
                            Logging.TryWriteMessage("Console", "sRes:" + sRes.Status);

                        // As with the other upload, cleanup of older versions follows every
                        // processed upload.
                        Aufgaben.CleanupOldUpdateVersion();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Logging.TryWriteMessage("Console", "Fehler beim Hochladen des PV-Datendienst-ZIPs:\r\n" + ex.Message.ToString());
                            QUAVABEXEventlog.WriteError(QUAVABEXEventlog.WARNING_UPLOAD_PV_DD_UPDATE, "Fehler beim Hochladen des PV-Datendienst-ZIPs:\r\n" + ex.Message.ToString());
                        }
                        catch
                        {
                            //lädt einfach weiter...
                        }
                        // Any exception in this branch ends the run with 7104 after a best-effort
                        // log and event log entry.
                        QuitProgram(Program.EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_4);
                    }
                }
                else if (args.Any(n => n.ToLower() == "/deletedb"))
                {
                    // Connection settings are loaded first, then the database named in args[1] is
                    // passed to DB.DeleteDB; the run exits with 0 after the call returns.
                    ConfigMgmt.FindDBAndSetConnStrFromFile();
                    
                    string sDB = args[1];
                    DB.DeleteDB(sDB);
                    QuitProgram(0);
                }
                else if (args.Any(n => n.ToLower() == "/setsqlpath"))
                {
                    // Writes the folder in args[1] as both the default data and the default log
                    // folder of the SQL instance in the registry, printing the values before and
                    // after.
                    RegistryKey regKey = null;
                    // On 64-bit Windows, including a 32-bit process under WOW64, the 64-bit
                    // registry view is opened explicitly so the lookup is not redirected to the
                    // 32-bit branch.
                    if (Helper.PlatFormDetect.PlatformType == global::SelsaVio.Helper.PlatFormDetect.EPlatformType.Native64Bit ||
                        Helper.PlatFormDetect.PlatformType == global::SelsaVio.Helper.PlatFormDetect.EPlatformType.WOW64)
                    {
                        regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                            Microsoft.Win32.RegistryView.Registry64);
                    }
                    else
                    {
                        regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                            Microsoft.Win32.RegistryView.Registry32);
                    }

                    if (regKey == null)
                    {
                        WriteLine("Fehler beim Auslesen des SQL-Server-Pfades!");
                        QuitProgram(88001);
                    }
                    // Two instance key names are tried in turn and opened with write access; if
                    // neither exists the run ends with 88002.
                    RegistryKey rsub = regKey.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL10_50.AIT2COUP\MSSQLServer", true);
                    if (rsub == null)
                    {
                        rsub = regKey.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL12.AIT2COUP\MSSQLServer", true);
                        if (rsub == null)
                        {
                            WriteLine("Fehler 2 beim Auslesen des SQL-Server-Pfades!");
                            QuitProgram(88002);
                        }
                    }

                    string sPath = rsub.GetValue("DefaultData", "").ToString();
                    string sPath2 = rsub.GetValue("DefaultLog", "").ToString();

                    WriteLine("Datenpfad:");
                    WriteLine(sPath);
                    WriteLine("Logpfad:");
                    WriteLine(sPath2);

                    // Data and log folders are set to the same value, which GetSQLServerPath
                    // requires later: it refuses to work when they differ.
                    rsub.SetValue("DefaultData", args[1]);
                    rsub.SetValue("DefaultLog", args[1]);

                    WriteLine("Pfad gesetzt - neue Werte:");

                    sPath = rsub.GetValue("DefaultData", "").ToString();
                    sPath2 = rsub.GetValue("DefaultLog", "").ToString();

                    WriteLine("Datenpfad:");
                    WriteLine(sPath);
                    WriteLine("Logpfad:");
                    WriteLine(sPath2);
                }
            }

            // Reached by branches that do not exit themselves; closing the log here flushes their
            // output before Main returns with exit code 0.
            Logging.TryClose();
        }

        /// <summary>
        /// Starts the SQL instance service and then retries the database listing every ten seconds,
        /// without limit, until it succeeds, because the instance may accept connections only some
        /// time after reporting Running.
        /// </summary>
        static List<DB.DSQLDatabase> StartSQLAndListDBs()
        {
            //DB-Dienste starten...
            StartSQLService();

            List<DB.DSQLDatabase> lstDatabases = null;
            while (lstDatabases == null)
            {
                try
                {
                    lstDatabases = ShowCurrentDatabases();
                }
                catch (Exception ex)
                {
                    // Reset so the loop condition keeps retrying; the exception text is printed in
                    // full on each try.
                    lstDatabases = null;
                    WriteLine("Ausnahme beim Abfragen der Datenbanken ... vermutlich ist der SQL-Server noch nicht bereit.");
                    WriteLine("Detaillierte Fehlermeldung:");
                    WriteLine("");
                    WriteLine(ex.ToString());
                    WriteLine("");
                    WriteLine("");
                    WriteLine("Warte 10 Sekunden, bis SQL-Server bereit ist ...");
                    System.Threading.Thread.Sleep(10000);
                }
            }
            return lstDatabases;
        }

        /// <summary>
        /// Detaches every database the server lists, except those whose name begins with the update
        /// database prefix unless bUpdateDB is set; the returned list is the one read before
        /// detaching and still contains the detached entries.
        /// </summary>
        static List<DB.DSQLDatabase> DetachAllDBs(bool bUpdateDB)
        {
            //nur Datenbanken abhängen, keine Abfragen mehr möglich...
            List<DB.DSQLDatabase> lstDatabases = ShowCurrentDatabases();

            WriteLine("Trenne Datebanken...");
            WriteLine("--");

            foreach (DB.DSQLDatabase db in lstDatabases)
            {
                if (db.Name.StartsWith("AIT2COUP_Upd") == false || bUpdateDB)
                {
                    WriteLine("Trenne Datenbank: " + db.Name);
                    DB.DetachDB(db.Name);
                }
            }

            WriteLine("--");

            return lstDatabases;
        }

        /// <summary>
        /// Reads the SQL instance's default data and log folders from the registry and returns the
        /// data folder; it ends the process instead of returning when the base key (88001) or
        /// instance key (88002) is missing, a value is empty (88003, 88004) or the two folders
        /// differ (88005).
        /// </summary>
        static string GetSQLServerPath()
        {
            RegistryKey regKey = null;
            if (Helper.PlatFormDetect.PlatformType == global::SelsaVio.Helper.PlatFormDetect.EPlatformType.Native64Bit ||
                Helper.PlatFormDetect.PlatformType == global::SelsaVio.Helper.PlatFormDetect.EPlatformType.WOW64)
            {
                regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry64);
            }
            else
            {
                regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry32);
            }

            if (regKey == null)
            {
                WriteLine("Fehler beim Auslesen des SQL-Server-Pfades!");
                QuitProgram(88001);
            }
            // Opened read-only here, unlike /setsqlpath, because this method only reads.
            RegistryKey rsub = regKey.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL10_50.AIT2COUP\MSSQLServer");
            if (rsub == null)
            {
                rsub = regKey.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL12.AIT2COUP\MSSQLServer");
                if (rsub == null)
                {
                    WriteLine("Fehler 2 beim Auslesen des SQL-Server-Pfades!");
                    QuitProgram(88002);
                }
            }

            // GetValue falls back to "" when a value is missing, which the emptiness checks below
            // then catch.
            string sPath = rsub.GetValue("DefaultData", "").ToString();
            string sPath2 = rsub.GetValue("DefaultLog", "").ToString();

            if (String.IsNullOrEmpty(sPath))
            {
                WriteLine("Fehler 3 beim Auslesen des SQL-Server-Pfades!");
                QuitProgram(88003);
            }

            if (String.IsNullOrEmpty(sPath2))
            {
                WriteLine("Fehler 4 beim Auslesen des SQL-Server-Pfades!");
                QuitProgram(88004);
            }

            WriteLine("");
            WriteLine("SQL-Server-Daten-Pfad ermittelt: ");
            WriteLine(sPath);
            // Data and log folders must be the same text; the restore and attach flows look for
            // both file types in one folder and derive log paths from data paths.
            if (sPath != sPath2)
            {
                WriteLine("Abweichenden SQL-Server-Log-Pfad ermittelt: ");
                WriteLine(sPath2);
                WriteLine("Fehler 5 beim Auslesen des SQL-Server-Pfades!");
                QuitProgram(88005);
            }

            return sPath;
        }

        /// <summary>
        /// Warns when the process lacks administrator rights and lets the user go on with "j" or
        /// "J"; any other answer, or end of input, ends the run with exit code 5.
        /// </summary>
        static void CheckIsElevated()
        {
            if (!Helper.IsElevated)
            {
                WriteLine("Achtung! Zur Ausführung des Programms werden Administrator-Rechte benötigt,\r\n welche Sie derzeit nicht besitzen. Möchten Sie trotzdem fortfahren? (j/n)", 
                    ConsoleColor.Yellow);
                if ((Console.ReadLine() ?? "").ToLower() != "j")
                    QuitProgram(5);
            }
        }

        /// <summary>
        /// Console Ctrl+C handler used by the restore and attach flows: it restarts the SQL
        /// instance and the update service through QuitProgram so an aborted run does not leave
        /// them stopped, and exits with 88007.
        /// </summary>
        static void CtrlCHandler(object sender, ConsoleCancelEventArgs args)
        {
            WriteLine("Strg+C erhalten ... Programm wird beendet!");
            QuitProgram(88007, true);
        }

        /// <summary>
        /// Prints each database with its data and log file names and paths, separated by blank
        /// lines, and returns the list; exceptions from DB.GetSQLDatabases reach the caller, which
        /// StartSQLAndListDBs uses to detect that SQL is not ready.
        /// </summary>
        static List<DB.DSQLDatabase> ShowCurrentDatabases()
        {
            //DB-Liste ausgeben...
            WriteLine("Liste der bestehenden Datenbanken:");
            WriteLine("--");
            List<DB.DSQLDatabase> lstDatabases = DB.GetSQLDatabases();
            bool bFirst = true;
            foreach (DB.DSQLDatabase db in lstDatabases)
            {
                if(!bFirst)
                    WriteLine("");
                WriteLine("DB: " + db.Name);
                WriteLine(" " + db.MdfName + " ... ");
                WriteLine("  " + db.MdfPath);
                WriteLine(" " + db.LdfName + " ... ");
                WriteLine("  " + db.LdfPath);
                bFirst = false;
            }
            WriteLine("--");

            return lstDatabases;
        }

        /// <summary>
        /// Starts the SQL instance service only if it is not already Running and waits without a
        /// time limit until it is; a missing service ends the process with code 2 through
        /// GetSQLService.
        /// </summary>
        static ServiceController StartSQLService()
        {
            ServiceController objService = GetSQLService();
            if (objService.Status != ServiceControllerStatus.Running)
            {
                WriteLine("Starte Datenbank-Dienst...");
                objService.Start();
                objService.WaitForStatus(ServiceControllerStatus.Running);
                WriteLine("Datenbank-Dienst läuft.");
            }
            return objService;
        }

        /// <summary>
        /// Starts the update service if it is not Running and waits until it is; the flag is
        /// cleared in finally so that an exception during start does not block later calls.
        /// </summary>
        static ServiceController StartUpdateService()
        {
            if (bIsInStartUpdateService)
                return null;
            
            try
            {
                bIsInStartUpdateService = true;

                ServiceController objService = GetUpdateService();
                if (objService.Status != ServiceControllerStatus.Running)
                {
                    WriteLine("Starte Update-Dienst ...");
                    objService.Start();
                    objService.WaitForStatus(ServiceControllerStatus.Running);
                    WriteLine("Update-Dienst läuft.");
                }
                return objService;
            }
            finally
            {
                bIsInStartUpdateService = false;
            }
        }

        /// <summary>
        /// Stops the update service and waits until it reports Stopped; any status other than
        /// Running, including pending states, is reported as already stopped and gets no stop call.
        /// </summary>
        static ServiceController StopUpdateService()
        {
            ServiceController objService = GetUpdateService();
            if (objService.Status == ServiceControllerStatus.Running)
            {
                WriteLine("Beende Update-Dienst ...");
                objService.Stop();
                objService.WaitForStatus(ServiceControllerStatus.Stopped);
                WriteLine("Update-Dienst beendet.");
            }
            else
            {
                WriteLine("Update-Dienst bereits beendet!");
            }
            return objService;
        }

        /// <summary>
        /// Finds the update service by its exact service name; when it is missing, the process ends
        /// with exit code 2 rather than returning null.
        /// </summary>
        static ServiceController GetUpdateService()
        {
            ServiceController objService = (from ServiceController n in ServiceController.GetServices()
                                            where n.ServiceName == "AIT2COUPService"
                                            select n).FirstOrDefault();
            if (objService == null)
            {
                WriteLine("Fehler: Update-Dienst nicht gefunden! Ist \"" + Consts.PROGTITLE + "\" korrekt installiert?" );
                QuitProgram(2);
            }
            return objService;
        }

        /// <summary>
        /// Counterpart of StartSQLService for stopping; like StopUpdateService, only a Running
        /// service gets a stop call.
        /// </summary>
        static ServiceController StopSQLService()
        {
            ServiceController objService = GetSQLService();
            if (objService.Status == ServiceControllerStatus.Running)
            {
                WriteLine("Beende Datenbank-Dienst...");
                objService.Stop();
                objService.WaitForStatus(ServiceControllerStatus.Stopped);
                WriteLine("Datenbank-Dienst beendet.");
            }
            else
            {
                WriteLine("Datenbank-Dienst bereits beendet!");
            }
            return objService;
        }

        /// <summary>
        /// Finds the SQL instance service by exact name; with bIgnoreError it returns null when
        /// missing, otherwise it ends the process with exit code 2.
        /// </summary>
        static ServiceController GetSQLService(bool bIgnoreError = false)
        {
            ServiceController objService = (from ServiceController n in ServiceController.GetServices()
            where n.ServiceName == "MSSQL$AIT2COUP"
            select n).FirstOrDefault();
            if (objService == null)
            {
                if (bIgnoreError)
                    return objService;

                WriteLine("Fehler: Datenbank-Dienst nicht gefunden! Ist \"" + Consts.PROGTITLE + "\" korrekt als Server- oder Einzelplatzversion installiert?");
                QuitProgram(2);
            }
            return objService;
        }

        /// <summary>
        /// Probes the service up to eleven times: one probe, then while it fails and the counter is
        /// at most 10, a six-second pause and another probe, so the counter runs from 1 to 11 and
        /// the waits add up to 60 seconds. Returns the last probe's result.
        /// </summary>
        static bool CheckIfServiceIsAvailable()
        {
            Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
            int nCount = 1;
            bool bAreYouHere = false;
            while ((bAreYouHere = IPC.IPC.SendAreYouHere(2000)) == false && nCount <= 10)
            {
                System.Threading.Thread.Sleep(6000);
                nCount++;

                Logging.TryWriteMessage("Console", nCount.ToString() + ". Versuch für kontaktiere Dienst...");
            }
            
            return bAreYouHere;
        }

        /// <summary>
        /// Only exception objects are handled; a non-Exception object thrown from other code is
        /// ignored here, and the runtime still terminates the process after this handler.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if(e.ExceptionObject is Exception)
                HandleException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Writes the exception to the event log and closes the log file; each step has its own
        /// catch so a failing event log write does not keep the log from being closed.
        /// </summary>
        static void HandleException(Exception e)
        {
            try
            {
                QUAVABEXEventlog.WriteError(QUAVABEXEventlog.ERROR_UNHANDLED_EXCEPTION, "Unbehandelte Ausnahme: " + e.Message + "\r\n" + e.ToString());
            }
            catch
            {
            }

            try
            {
                Logging.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Console-mode host: starts ServiceMain outside the service control manager, polls every
        /// 400 ms until it reports Initialized, then routes its output to WriteLine_Simple and
        /// parks this thread for good.
        /// </summary>
        private static void RunWithConsole()
        {
            //Hauptthread wird gestartet, und einmal beim Starten geprüft ob als DB-OR oder UPD-OR läuft...
            //Auch die Fixwerte werden ausgelesen...
            ServiceMain oServiceMain = new ServiceMain();
            oServiceMain.OnStartNotAService();
            while (!oServiceMain.Initialized)
                System.Threading.Thread.Sleep(400);

            // The output delegate is set only after initialization, so anything ServiceMain writes
            // before that goes elsewhere.
            oServiceMain.DoOutput = new ServiceMain.dlgOutput(WriteLine_Simple);

            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Installs the service through ManagedInstallerClass.InstallHelper with an empty /LogFile=
        /// value; with three or more arguments, args[1] and args[2] become the user name and
        /// password, otherwise /LOCAL=TRUE is passed. Errors are printed, not rethrown.
        /// </summary>
        private static void DoInstall(string[] args)
        {
            try
            {
                string[] args2 = null;
                if (args.Length >= 3)
                {
                    args2 = new string[] { "/LogFile=", "/username=" + args[1], 
                            "/password=" + args[2], BaseDir + @"\SelsaVio.exe" };
                }
                else
                {
                    args2 = new string[] { "/LogFile=", "/LOCAL=TRUE", 
                            BaseDir + @"\SelsaVio.exe" };
                }

                // The installer is run only when the service is not already listed, so a repeated
                // /install changes nothing.
                if((from ServiceController n in ServiceController.GetServices()
                where n.ServiceName == "AIT2COUPService"
                select n).FirstOrDefault() == null)
                {
                    WriteLineAligned("Ausgabe der Installation:");
                    ManagedInstallerClass.InstallHelper(args2);
                    WriteLineAligned("Ende der Ausgabe der Installation");
                }
                else
                    WriteLine("Dienst ist bereits im Dienstmanager gelistet und wird daher nicht erneut installiert!");
            }
            catch (Exception ex)
            {
                WriteException("Fehler beim Installieren des Dienstes", ex);
            }
        }

        /// <summary>
        /// Uninstalls through InstallHelper with /u, only when the service is listed; errors are
        /// printed, not rethrown.
        /// </summary>
        private static void DoUnInstall()
        {
            try
            {
                if ((from ServiceController n in ServiceController.GetServices()
                where n.ServiceName == "AIT2COUPService"
                select n).FirstOrDefault() != null) 
                {
                    string[] args = new string[] { "/LogFile=", "/u" ,
                        BaseDir + @"\SelsaVio.exe" };

                    WriteLineAligned("Ausgabe der Deinstallation");
                    ManagedInstallerClass.InstallHelper(args);
                    WriteLineAligned("Ende der Ausgabe der Deinstallation");
                }
                else
                    WriteLine("Der Dienst ist nicht mehr im Dienstmanager gelistet und kann daher nicht deinstalliert werden!");
            }
            catch (Exception ex)
            {
                WriteException("Fehler beim Deinstallieren des Dienstes", ex);
            }
        }

        /// <summary>
        /// Applies SVCInstaller.SetStartupTypeAndDependencies when the service exists; Main calls
        /// this after DoInstall even when that install failed, so this check decides whether
        /// anything is changed.
        /// </summary>
        private static void SetServiceMode()
        {
            if ((from ServiceController n in ServiceController.GetServices()
                where n.ServiceName == "AIT2COUPService"
                select n).FirstOrDefault() != null)
            {
                try
                {
                    SVCInstaller.SetStartupTypeAndDependencies();
                    WriteLine("ServiceMode gesetzt!");
                }
                catch (Exception ex)
                {
                    WriteException("Fehler beim Ändern des Startmodus", ex);
                }
            }
            else
                WriteLine("Der Dienst ist nicht im Dienstmanager gelistet und kann daher nicht geändert werden!");
        }

        /// <summary>
        /// Starts the service only from the Stopped state and waits until it runs; returns true
        /// only when this call started it, and false when it was missing, in any other state, or
        /// threw.
        /// </summary>
        private static bool DoStart()
        {
            try 
            {
                ServiceController objService = (from ServiceController n in ServiceController.GetServices()
                where n.ServiceName == "AIT2COUPService"
                select n).FirstOrDefault(); 
                if(objService != null) 
                {
                    if(objService.Status == ServiceControllerStatus.Stopped) 
                    {
                        Logging.TryWriteMessage("Console", "Dienst wird gestartet...");
                        objService.Start();
                        Logging.TryWriteMessage("Console", "Startbefehl gesetzt...");
                        objService.WaitForStatus(ServiceControllerStatus.Running);
                        Logging.TryWriteMessage("Console", "Dienst wurde gestartet!");
                        return true; 
                    } 
                    else 
                    { 
                        Logging.TryWriteMessage("Console", "Dienst kann nicht gestartet werden. Der Status lautet: " + objService.Status.ToString());
                        return false;
                    } 
                } 
                else 
                { 
                    Logging.TryWriteMessage("Console", "Dienst wurde nicht gefunden!");
                    return false;
                } 
            } 
            catch (Exception ex) 
            {
                WriteException("Fehler beim Starten des Dienstes", ex);
                return false;
            }
        }

        /// <summary>
        /// Start with polling: up to 50 attempts, each issuing Start and then checking once a
        /// second for up to 45 seconds, refreshing the cached status each time. A trace of "." per
        /// second still not running and "!" when running goes to the event log with the number of
        /// attempts left.
        /// </summary>
        private static void DoStartS()
        {
            try
            {
                ServiceController objService = (from ServiceController n in ServiceController.GetServices()
                                                where n.ServiceName == "AIT2COUPService"
                                                select n).FirstOrDefault();
                if (objService != null)
                {
                    if (objService.Status == ServiceControllerStatus.Stopped)
                    {
                        int nMaxTries = 50;
                        // nMaxTries is decremented in the test, so the first attempt logs 49;
                        // example: a service running on the third poll of the first attempt logs
                        // "Dienststart: 49" with the trace "..!".
                        while (nMaxTries-- > 0)
                        {
                            WriteLine("Dienst wird gestartet...");
                            objService.Start();
                            WriteLine("Startbefehl gesetzt...");
                            WriteLine(objService.Status.ToString());
                            string sEvent = "";
                            for (int i = 0; i < 45; i++)
                            {
                                System.Threading.Thread.Sleep(1000);
                                // Refresh is needed because ServiceController caches Status;
                                // without it the loop would keep seeing the state read before
                                // Start.
                                objService.Refresh();
                                WriteLine("Dienstart: ");
                                if (objService.Status == ServiceControllerStatus.Running)
                                {
                                    WriteLine("!");
                                    sEvent += "!";
                                    break;
                                }
                                else
                                {
                                    WriteLine(".");
                                    sEvent += ".";
                                }
                            }
                            WriteLine("");
                            if (objService.Status == ServiceControllerStatus.Running)
                            {
                                objService.Refresh();
                                WriteLine("Dienst läuft...");
                                QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.INFO_SERVICE_STARTS, "Dienststart: " + nMaxTries.ToString() + "\r\n" + sEvent);
                                break;
                            }
                        }
                    }
                    else
                    {
                        WriteLine("Dienst kann nicht gestartet werden. Der Status lautet: " + objService.Status.ToString());
                    }
                }
                else
                {
                    WriteLine("Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex)
            {
                WriteException("Fehler beim Starten des Dienstes (/starts)", ex);
            }
        }

        /// <summary>
        /// Stops the service when ServiceController reports CanStop and waits for Stopped;
        /// otherwise it only prints the current status.
        /// </summary>
        static void DoStop()
        {
            try
            {
                ServiceController objService = (from ServiceController n in ServiceController.GetServices()
                                                where n.ServiceName == "AIT2COUPService"
                                                select n).FirstOrDefault();
                if (objService != null)
                {
                    if (objService.CanStop)
                    {
                        WriteLine("Dienst wird beendet...");
                        objService.Stop();
                        WriteLine("Stopbefehl gesetzt...");
                        
                        objService.WaitForStatus(ServiceControllerStatus.Stopped);

                        WriteLine("Dienst wurde beendet!");
                    }
                    else
                    {
                        WriteLine("Dienst kann nicht beendet werden. Status lautet: " + objService.Status.ToString());
                    }
                }
                else
                {
                    WriteLine("Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex)
            {
                WriteException("Fehler beim Beenden des Dienstes", ex);
            }
        }

        /// <summary>
        /// Stops the service if CanStop allows it, then always issues Start and waits for Running;
        /// exceptions are printed as raw text instead of through WriteException.
        /// </summary>
        static void DoRestart()
        {
            try
            {
                ServiceController objService = (from ServiceController n in ServiceController.GetServices()
                                                where n.ServiceName == "AIT2COUPService"
                                                select n).FirstOrDefault();
                if (objService != null)
                {
                    if (objService.CanStop)
                    {
                        Logging.TryWriteMessage("Console", "Dienst läuft, Stopbefehl wird gesetzt...");
                        objService.Stop();
                        Logging.TryWriteMessage("Console", "Stopbefehl gesetzt...");
                        objService.WaitForStatus(ServiceControllerStatus.Stopped);
                        Logging.TryWriteMessage("Console", "Dienst wurde beendet!");
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Dienst läuft nicht.");
                    }
                    Logging.TryWriteMessage("Console", "Dienst wird gestartet...");
                    objService.Start();
                    Logging.TryWriteMessage("Console", "Startbefehl gesetzt...");
                    objService.WaitForStatus(ServiceControllerStatus.Running);
                    Logging.TryWriteMessage("Console", "Dienst wurde gestartet!");
                }
                else
                {
                    Logging.TryWriteMessage("Console", "Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex)
            {
                WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Logs the update service's current status, or that it was not found.
        /// </summary>
        static void Status()
        {
            try
            {
                ServiceController objService = (from ServiceController n in ServiceController.GetServices()
                                                where n.ServiceName == "AIT2COUPService"
                                                select n).FirstOrDefault();
                if (objService != null)
                {
                    Logging.TryWriteMessage("Console", "Status des Dienstes AIT2COUPService: " + objService.Status.ToString());
                }
                else
                {
                    Logging.TryWriteMessage("Console", "Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex)
            {
                WriteException("Fehler beim Abfragen des Dienststatus", ex);
            }
        }

        /// <summary>
        /// Asks the service to test the backup path: an answer starting with "OK" gives exit code
        /// 0; otherwise "Fehler\r\n" is removed and the rest is parsed as a number added to
        /// EXITCODE_SICHERUNGSSTRECKETEST_ERROR2, so "Fehler\r\n3" gives that base plus 3. No
        /// answer to the probe gives EXITCODE_SICHERUNGSSTRECKETEST_ERROR.
        /// </summary>
        private static void TestSicherungsstrecke()
        {
            Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
            if (SelsaVio.IPC.IPC.SendAreYouHere(2000))
            {
                Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                string sRes = SelsaVio.IPC.IPC.SendIn("TestSicherungsstrecke", 60000);
                if (sRes.StartsWith("OK"))
                    QuitProgram(0);
                else
                {
                    sRes = sRes.Replace("Fehler\r\n", "");
                    QuitProgram(Consts.EXITCODE_SICHERUNGSSTRECKETEST_ERROR2 + int.Parse(sRes));
                }
            }
            else
            {
                Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                QuitProgram(Consts.EXITCODE_SICHERUNGSSTRECKETEST_ERROR);
            }            
        }

        static void Register()
        {
            try
            {
                if(SVCInstaller.RegisterEventlogSource())
                {
                    WriteLine("Ereignislog-Quelle wurde erfolgreich angelegt!");
                }
                else
                {
                    WriteLine("Ereignislog-Quelle existiert bereits!");
                }
            }
            catch (Exception ex)
            {
                WriteException("Fehler beim Registrieren der Ereignislog-Quelle", ex);
            }
        }

        /// <summary>
        /// Prints a framed error block: two blank lines, a centered header, the description, the
        /// full exception text and a centered closing line.
        /// </summary>
        private static void WriteException(string Beschreibung, Exception ex)
        {
            WriteLine("");
            WriteLine("");
            WriteLineAligned("Fehler aufgetreten:");
            WriteLine(Beschreibung + " ... " + "\r\n");
            WriteLine(ex.ToString());
            WriteLineAligned("Ende der Ausgabe");
        }

        /// <summary>
        /// Centers text between dash runs: with a 20-character text the gap is 54, split 27 and 27;
        /// with 21 characters it is 53, split 26 left and 27 right, the odd dash going right. Text
        /// of 74 characters or more is printed as is.
        /// </summary>
        private static void WriteLineAligned(string text)
        {
            //74 Zeichen breit
            int nValue = 74 - text.Length;
            if (nValue <= 0)
            {
                WriteLine(text);
                return;
            }

            int n1 = nValue / 2;
            int n2 = nValue / 2 + nValue % 2;
            WriteLine(("").PadLeft(n1, '-') + " " + text + " " + ("").PadLeft(n2, '-'));
        }

        /// <summary>
        /// Schreibt eine Zeile ohne Zeitstempel...
        /// </summary>
        /// <param name="text"></param>
        static void WriteLine_Simple(string text)
        {
            Logging.TryWriteMessage("Out", text);
        }

        /// <summary>
        /// Every console message goes through Logging under the "Out" category, with an optional
        /// color; so the output depends on Logging having started.
        /// </summary>
        private static void WriteLine(string text, ConsoleColor? color = null)
        {
            Logging.TryWriteMessage("Out", text, color);
        }

        private static void WriteLineClean(string text)
        {
            Logging.TryWriteMessage("", text);
        }
    }
}
