/*
 * Fixed names and numbers shared by the service. They cover its Windows service identity, registry
 * locations and value names, the SQL Server instance paths, date formats, process exit codes,
 * database names and status strings. Most members are const. MAIN_EXE, the registry value names
 * used for updates and the PV prefixes are plain static fields and can be changed at run time.
 */
using Microsoft.Win32;

namespace SelsaVio
{
    public static class Consts
    {
        //service constants
        public const string SERVICE_EXE = "SelsaVio.exe";
        public const string DISPLAYNAME = "AIT2 Couponing Updateservice";
        public const string SERVICE_NAME = "AIT2COUPService";
        /// <summary>
        /// Follows the Windows naming "MSSQL$" plus instance name for the service of the named SQL
        /// Server instance AIT2COUP.
        /// </summary>
        public const string SQLSERVER_SERVICE_NAME = @"MSSQL$AIT2COUP";
        public const string SERVICEDESCRIPTION = "AIT2 Couponing-Dienst zur Durchfuehrung von Wartungsaufgaben";

        //program constants
        internal static readonly string PROGTITLE = "Gutschein Clearing";
        /// <summary>
        /// Mutable static, not const. The config file path in ConfigMgmt is built from this name
        /// plus ".config" or ".default.config".
        /// </summary>
        public static string MAIN_EXE = "AIT2 Couponing.exe";
        public static string REG_VALUE_DISABLEGETUPDATE = "DisableGetUpdate";
        public static string REG_VALUE_DISABLEDOUPDATE = "DisableDoUpdate";

        /// <summary>
        /// Same text as SERVICE_NAME. QUAVABEXEventlog uses it as the source of every event log
        /// entry.
        /// </summary>
        public const string EventLogSourceOwn = "AIT2COUPService";

        /// <summary>
        /// REGPATH is relative, and REGPATH_BASE is the hive prefix for forms that need the full
        /// key name.
        /// </summary>
        public const string REGPATH_BASE = @"HKEY_LOCAL_MACHINE\";
        public const string REGPATH = @"Software\BralaVik Apotheker-AG\AIT2 Couponing";
        public const string REG_VALUE_INSTALLATIONFOLDER = "InstallationFolder";
        public const string REG_VALUE_FIRSTSTART = "FirstStart";
        public const string REG_VALUE_MSIExecPId = "MSIExecPId";

        /// <summary>
        /// Registry keys of the named instance AIT2COUP under two different instance folder names.
        /// The value names below them give the default data and log folders.
        /// </summary>
        public const string REG_SQL08_PATH = @"Software\Microsoft\Microsoft SQL Server\MSSQL10_50.AIT2COUP\MSSQLServer";
        public const string REG_SQL14_PATH = @"Software\Microsoft\Microsoft SQL Server\MSSQL12.AIT2COUP\MSSQLServer";
        public const string REG_VALUE_DATA_PATH = "DefaultData";
        public const string REG_VALUE_LOG_PATH = "DefaultLog";

        /// <summary>
        /// Patterns for month.year (two-digit month, dot, four-digit year) and for a full
        /// day.month.year timestamp with 24-hour time.
        /// </summary>
        public const string DATEFORMAT_MM_YYYY = "MM.yyyy";
        public const string DATEFORMAT = "dd.MM.yyyy HH:mm:ss";

        //codes
        public const int EXITCODE_DBBACKUP_SUCCESS = 0;
        public const int EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE = 51;
        public const int EXITCODE_DBBACKUP_ERROR_BACKUP = 52;

        public const string REG_VALUE_SETUPTYPECLIENT = "SetupTypeClient";
        public const string REG_VALUE_SETUPTYPESINGLE = "SetupTypeSingle";
        public const string REG_VALUE_SETUPTYPESERVER = "SetupTypeServer";

        /// <summary>
        /// The prefix and the main database name currently have the same text. The update database
        /// adds "_Upd".
        /// </summary>
        public const string DB_NAME_AIT2COUP_Prefix = "AIT2COUP";
        public const string DB_NAME_AIT2COUP = "AIT2COUP";
        public const string DB_NAME_AIT2COUP_Upd = "AIT2COUP_Upd";

        public const int EXITCODE_SICHERUNGSSTRECKETEST_OK = 0;
        public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR = 100;
        public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR2 = 101;

        public const string DOWNLOADED = "Downloaded";
        public const string PROCESSED = "Processed";

        public static string PVPraefix_Daten = "Daten";
        public static string PVPraefix_PV = "PV";

    }
}
