/*
 * Holds shared constants: the service executable and its command-line switches, registry
 * locations, exit codes, numbered processing states and date format patterns. It also has one
 * helper that starts a process without a window.
 */
using System;
using System.Diagnostics;

namespace DAL
{
    public static class Consts
    {
        #region Build-Spezifisches
        public const string AUTO_BUILD_DATETIME = "05.04.2022 08:43:20";
        #endregion

        #region Service-relevantes

        public const string SERVICE_EXE = "SelsaVio.exe";

        /// <summary>
        /// Switches passed to SERVICE_EXE on its command line.
        /// </summary>
        public const string SERVICE_ARG_START = "/start";
        public const string SERVICE_ARG_FORCEUPDATE = "/forceupdate";
        public const string SERVICE_ARG_FORCEBACKUP = "/forcebackup";
        public const string SERVICE_ARG_TESTSICHERUNGSSTRECKE = "/testsicherungsstrecke";
        public const string SERVICE_ARG_FORCEPV = "/forcepv";
        public const string SERVICE_ARG_FORCEDADI = "/forcedadi";
        #endregion

        #region VVC-relevant : Vorbereitung
        public static string PVPraefix_Daten = "Daten";
        public static string PVPraefix_PV = "PV";
        #endregion

        #region Registry
        /// <summary>
        /// REGPATH has no hive; REGPATH_BASE is the prefix to put in front of it when a full key
        /// name is needed.
        /// </summary>
        public const string REGPATH_BASE = @"HKEY_LOCAL_MACHINE\";
        public const string REGPATH = @"Software\BralaVik Apotheker-AG\AIT2 Couponing";

        public const string REG_VALUE_INSTALLATIONFOLDER = "InstallationFolder";

        public const string REG_VALUE_SETUPTYPECLIENT = "SetupTypeClient";
        public const string REG_VALUE_SETUPTYPESINGLE = "SetupTypeSingle";
        public const string REG_VALUE_SETUPTYPESERVER = "SetupTypeServer";
        #endregion

        #region ExitCodes for DBBackup/Param

        /// <summary>
        /// Success codes for backup, parameter change and the test all use 0, so an exit code of 0
        /// alone does not show which operation ran.
        /// </summary>
        public const int EXITCODE_DBBACKUP_SUCCESS = 0;
        public const int EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE = 51;
        public const int EXITCODE_DBBACKUP_ERROR_BACKUP = 52;

        public const int EXITCODE_PARAMETER_TABLE_EMPTY = 200;
        public const int EXITCODE_PARAMETER_INVALID_ARGS = 201;

        public const int EXITCODE_PARAMETER_MODIFIED_SUCCESS = 0;

        //für den Fall, dass der Service gestartet wird.
        public const int EXITCODE_SERVICE_STARTED = 1;

        public const int EXITCODE_SICHERUNGSSTRECKETEST_OK = 0;
        public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR = 100;
        public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR2 = 101;
        #endregion

        public const int STATE_CREATE_SOURCE = 1;
        public const int STATE_COPY_TARGET = 2;
        public const int STATE_CONNECT_TARGET = 3;
        public const int STATE_DELETE_SOURCE = 4;
        public const int STATE_DELETE_TARGET = 5;

        /// <summary>
        /// Patterns for formatting and parsing dates. Strings in DATEFORMAT_CMPDATE compare as text
        /// in the same order as the dates they hold, unlike the dd.MM.yyyy forms.
        /// </summary>
        public const string DATEFORMAT_ONLYDATE = "dd.MM.yyyy";
        public const string DATEFORMAT = "dd.MM.yyyy HH:mm:ss";
        public const string DATEFORMAT_SHORTTIME = "dd.MM.yyyy HH:mm";
        public const string DATEFORMAT_CMPDATE = "yyyyMMdd";

        public const string DOKUMENTATIONSBUCHUNG = "(Dokumentationsbuchung)";

        /// <summary>
        /// Starts the process at once, with no window and without the shell, and returns it while
        /// it is running. The caller owns the returned Process, including waiting on it and
        /// disposing it.
        /// </summary>
        public static Process PrepareProcess(string path, string arguments)
        {
            Process p = new Process
                            {
                                StartInfo =
                                    {
                                        FileName = path,
                                        Arguments = arguments,
                                        CreateNoWindow = true,
                                        UseShellExecute = false
                                    }
                            };
            p.Start();
            return p;
        }

        public static readonly String PROGTITLE = "Gutschein Clearing";
    }
}
