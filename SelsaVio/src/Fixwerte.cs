using System;
using System.IO;
using System.Reflection;
using SelsaVio.DAL;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System.ServiceProcess;

namespace SelsaVio
{
    /// <summary>
    /// Shared fixed values and helpers. Connection strings can only be built after SetConnStr has
    /// supplied a base string.
    /// </summary>
    public static class Fixwerte
    {
        /// <summary>
        /// This is the base connection string for every database selector. While it is null,
        /// GetConnString returns null.
        /// </summary>
        private static string _connStr = null;

        /// <summary>
        /// This is the EntityClient connection string frame. The provider connection string goes
        /// between this prefix and CONNSTRMETADATA_SUFFIX, which closes the quote.
        /// </summary>
        public const string CONNSTRMETADATA_PREFIX = "metadata=res://*/AIT2Couponing.csdl|res://*/AIT2Couponing.ssdl|res://*/AIT2Couponing.msl;provider=System.Data.SqlClient;provider connection string=\"";
        public const string CONNSTRMETADATA_SUFFIX = "\"";

        #region Konstanten und Variable
        /// <summary>
        /// These are the database selectors for GetConnString and GetDBName. Any other value keeps
        /// the base catalog in GetConnString, and GetDBName calls it unknown.
        /// </summary>
        public const int NORM = 1;      //Lesezugriffe
        public const int UPD = 3;       //DBUpdate
        public const int MASTER = 4;    //Master-Datenbank - IsInstalled Prüfung

        /// <summary>
        /// The same selectors under the names the IPC commands use. Inside Fixwerte this class
        /// hides SelsaVio.DAL.DB, so GetDownloadURL is passed on to it.
        /// </summary>
        public static class DB
        {
            public const int SQL = NORM;
            public const int SERVICE = UPD;

            public static string GetDownloadURL(bool bPV)
            {
                return SelsaVio.DAL.DB.GetDownloadURL(bPV);
            }
        }

        public const int WEB_TIMEOUT = 20000;

        public readonly static string PROGTITLE = "Gutschein Clearing";

        public static string UPD_FILENAME = "AIT2COUPUpdate.zip";

        public static string MAIN = "AIT2 Couponing";
        public static string MAIN_32 = "AIT2 Couponing32";

        public static string QUASALIX = "QuasaLix";

        public static string CONNECT = "VelroLin";

        /// <summary>
        /// Derived names are built once, when the type is initialised. Changing MAIN later leaves
        /// MAIN_EXE as it was.
        /// </summary>
        public static string MAIN_EXE = MAIN + ".exe";
        public static string MAIN_EXE_32 = MAIN_32 + ".exe";
        
        public static string QUASALIX_EXE = QUASALIX + ".exe";

        public static string CONNECT_EXE = CONNECT + ".exe";

        public static string SETUP = "AIT2CouponingSetup";
        public static string SETUP_EXE = SETUP + ".exe";        //Das von der NSIS-Installation erwartete Setup-File
        public static string SETUP_MSI = "AIT2Couponing.msi";   //Das MSI-Setup
        public static string SETUP_CAB = "COUP1.cab";         //Das Update

        public static string DATENDIENST_XML = "Couponing.xml";
        public static string DATENDIENST_ZIP_PRAEFIX = "Coupons_"; //Prefix des GZip-Files für den Updateservice
        public static string DATENDIENST_ZIP_LATEST = "list.php?t=latest";
        public static string DATENDIENST_ZIP_LIST = "list.php?t=list";

        public static string PV_FULL_ZIP = "PV_FULL.zip";
        public static string PV_INCR_ZIP = "PV_INCR.zip";

        #region SQL
        public static string SQL_INSTANCE = "AIT2COUP"; //Die SQL-Instanz, die wir erwarten
        /// <summary>
        /// Appended to the base catalog for UPD. For example, catalog "Coup" becomes "Coup_Upd".
        /// </summary>
        public static string UPD_SUFFIX = "_Upd";       //Das Suffix für die Update-Datenbank

        public const string PROG = "ProgC";
        public const string PROGPWD = "<PROG_PASSWORD_ENCODED>";
        public const string PROGADMIN = "ProgAdminC";
        public const string PROGADMINPWD = "<PROGADMIN_PASSWORD_ENCODED>";
        #endregion

        #endregion
        #region Gemeinsame Directories von Client und Service
        //Die Verzeichnisse, die serverseitig geprüft werden sollen
        //Das Updatedir liegt in einer Etage unterhalb vom Programmverzeichnis
        public static string UPDATE_DIR = "upd";
        #endregion
        #region Exit-Codes und Event-IDs
        public const int EXITCODE_NOSQLSERVERFOUND = 1400;			    //Kein (passender) SQL-Server gefunden
        public const int EXITCODE_NODBFOUND = 1500;                    //Die V.57-Datenbank wurde nicht gefunden
        public const int EXITCODE_NOCONFIG = 1501;                     //Erstellen der Config-File ist fehlgeschlagen
        public const int EXITCODE_ERRORCONFIG = 1502;                  //Configfile : Lesen von Week- und Downloadorder aus Alt-Datenbank oder von File ist fehlgeschlagen

        public const int EXITCODE_ERRORDBUPGRADE1 = 1531;               //Kein gültiger Backupordner gefunden
        public const int EXITCODE_ERRORDBUPGRADE2 = 1532;               //Fehler in sqlLoad (DB wurde wiederhergestellt)
        public const int EXITCODE_ERRORDBUPGRADE_UPD1 = 1533;           //Fehler in Updateservice

        public const int EXITCODE_UNKNOWNINITERROR = 1550;             //Fehler bei der Initialisierung

        public const int EXITCODE_ERRORDB = 1450;                  //Probleme mit der DB
        #region Event-IDs 18xx : Datenbank-Upgrade
        public const int EVTL_UPGRADE1 = 1801;     //Neue SMART-Datenbank wurde erstellt
        public const int EVTL_UPGRADE2 = 1802;     //Sicherheitskopie ist auch nicht möglich
        public const int EVTL_UPGRADE3 = 1803;     //Überspielen der Altdaten fehlgeschlagen
        #endregion
        #region Event-IDs 182x: Updateservice
        public const int EVTL_START_UPDATE = 1820;     //Erzeugen der Startmarker zum (Auto)Update
        #endregion
        #region Event-IDs 19xx : Config-File
        public const int EVTL_CONFIG1 = 1901;              //Kein Hardkey-Code gefunden
        public const int EVTL_CONFIG_SQL_BROWSER_1 = 1902;
        #endregion
        #region Event-IDs 20xx : Datenbank
        public const int EVTL_DB_UPDATE_1 = 2001;  //Fehler bei der Aktualisierung der Datenbank von <a> von auf <ig>
        public const int EVTL_DB_UPDATE_2 = 2002;  //Fehler bei der Aktualisierung der Datenbank von <a> von auf <ig> (<s>)
        public const int EVTL_DB_CREATE_1 = 2101;  //Eine nicht-prozedurale Datenbank-Operation ist fehlgeschlagen: CreateUpdateDatabase
        public const int EVTL_DB_CREATE_2 = 2102;  //Eine nicht-prozedurale Datenbank-Operation ist fehlgeschlagen: CreateUpdateDatabase

        #endregion
        #endregion
        #region BRIDALIN-Update Servererkennung
        public const string ERROR_NOSQLSERVERFOUND = "Keinen SQL Server gefunden!";
        public const string ERROR_NOCONFIGFILEFOUND = "Fehler beim Setzen der Konfig-Datei";

        public const string CONFIGFILE = "Config-File";

        public const string BUILDTYPE = "BRIDALIN";
        #endregion

        public static void SetConnStr(string connStr)
        {
            _connStr = connStr;
        }

        /// <summary>
        /// Display name of a database selector for messages. Unknown selectors get a fallback text
        /// and never throw.
        /// </summary>
        public static string GetDBName(int iDB)
        {
            if (iDB == Fixwerte.NORM)
                return "Programmdatenbank";
            if (iDB == Fixwerte.UPD)
                return "Updatedatenbank";
            if (iDB == Fixwerte.MASTER)
                return "Master-Datenbank";

            return "Unbekannte Datenbank";
        }

        /// <summary>
        /// Builds a SQL-login connection string for the selected database from the base string.
        /// Returns null until SetConnStr has been called.
        /// </summary>
        public static string GetConnString(int iDB, bool bAdmin)
        {
            if (_connStr == null)
                return null;

            var connSb = new SqlConnectionStringBuilder(_connStr);

            switch (iDB)
            {
                case NORM:
                    {
                        //Lesen - keine Änderung!
                        break;
                    }
                case UPD:
                    {
                        // Example: a base catalog of "Coup" becomes "Coup_Upd".
                        connSb.InitialCatalog = connSb.InitialCatalog + Fixwerte.UPD_SUFFIX;
                        break;
                    }
                case MASTER:
                    {
                        connSb.InitialCatalog = "master";
                        break;
                    }
            }

            // The admin and normal logins use separate stored, encoded passwords. They are decoded
            // on every call.
            if (bAdmin)
            {
                connSb.UserID = PROGADMIN;
                connSb.Password = MiniCrypt.DecodeString(PROGADMINPWD);
            }
            else
            {
                connSb.UserID = PROG;
                connSb.Password = MiniCrypt.DecodeString(PROGPWD);
            }

            // Forced off so the SQL login set above is used, even if the base string asks for
            // Windows authentication.
            connSb.IntegratedSecurity = false;

            return connSb.ToString();
        }

        /// <summary>
        /// Update package address. This is the configured base URL plus UPD_FILENAME, with a single
        /// slash between them if the base has at most one trailing slash. An empty configured URL
        /// or any exception falls back to the built-in server address.
        /// </summary>
        public static string GetDownloadURL()
        {
            try
            {
                string sDownloadURL = DB.GetDownloadURL(false);
                if (string.IsNullOrEmpty(sDownloadURL))
                    throw new Exception("NoURL");

                if (sDownloadURL.EndsWith("/"))
                    return sDownloadURL + UPD_FILENAME;

                return sDownloadURL + "/" + UPD_FILENAME;
            }
            catch
            {
                return "http://service.bridalin.at/ait2coup/" + UPD_FILENAME;
            }
        }

        /// <summary>
        /// Address of the "latest" listing below "stamm/", built the same way as GetDownloadURL,
        /// with the same fallback.
        /// </summary>
        public static string GetDownloadURLXMLLatest()
        {

            try
            {
                string sDownloadURL = DB.GetDownloadURL(false);
                if (string.IsNullOrEmpty(sDownloadURL))
                    throw new Exception("NoURL");

                if (sDownloadURL.EndsWith("/"))
                    return sDownloadURL + "stamm/" + Fixwerte.DATENDIENST_ZIP_LATEST;

                return sDownloadURL + "/stamm/" + Fixwerte.DATENDIENST_ZIP_LATEST;
            }
            catch
            {
                return "http://service.bridalin.at/ait2coup/stamm/" + Fixwerte.DATENDIENST_ZIP_LATEST;
            }

        }

        /// <summary>
        /// Address of the full listing below "stamm/", built the same way as GetDownloadURL, with
        /// the same fallback.
        /// </summary>
        public static string GetDownloadURLXMLList()
        {
            try
            {
                string sDownloadURL = DB.GetDownloadURL(false);
                if (string.IsNullOrEmpty(sDownloadURL))
                    throw new Exception("NoURL");

                if (sDownloadURL.EndsWith("/"))
                    return sDownloadURL + "stamm/" + Fixwerte.DATENDIENST_ZIP_LIST;

                return sDownloadURL + "/stamm/" + Fixwerte.DATENDIENST_ZIP_LIST;
            }
            catch
            {
                return "http://service.bridalin.at/ait2coup/stamm/" + Fixwerte.DATENDIENST_ZIP_LIST;
            }
        }

        /// <summary>
        /// The file name is appended unchecked. A null name yields just the "stamm/" folder
        /// address.
        /// </summary>
        public static string GetDownloadURLXML(string latest)
        {
            try
            {
                string sDownloadURL = DB.GetDownloadURL(false);
                if (string.IsNullOrEmpty(sDownloadURL))
                    throw new Exception("NoURL");

                if (sDownloadURL.EndsWith("/"))
                    return sDownloadURL + "stamm/" + latest;

                return sDownloadURL + "/stamm/" + latest;
            }
            catch
            {
                return "http://service.bridalin.at/ait2coup/stamm/" + latest;
            }
        }

        /// <summary>
        /// Uses the second configured URL (true). The result always ends with a slash, so a file
        /// name such as PV_FULL_ZIP can be appended directly.
        /// </summary>
        public static string GetDownloadURLPV()
        {
            try
            {
                string sDownloadURL = DB.GetDownloadURL(true);
                if (string.IsNullOrEmpty(sDownloadURL))
                    throw new Exception("NoURL");

                if (sDownloadURL.EndsWith("/"))
                    return sDownloadURL;

                return sDownloadURL + "/";
            }
            catch
            {
                return "http://service.bridalin.at/ait2pv/";
            }
        }

        /// <summary>
        /// Directory of the entry executable, not of this library.
        /// </summary>
        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        #region Registry
        /// <summary>
        /// Process id kept in the registry. Reads -1 if the key or value is missing or the value
        /// does not parse as an integer.
        /// </summary>
        public static int MSIExecPId
        {
            get
            {
                int iWert = -1;

                object value = Registry.GetValue(Consts.REGPATH_BASE + Consts.REGPATH, "MSIExecPId", "-1");

                if (value == null)
                    return -1;

                if (int.TryParse(value.ToString(), out iWert))
                    return iWert;
                else
                    return -1;
            }
            set
            {
                // An int value is written as a DWORD.
                Registry.SetValue(Consts.REGPATH_BASE + Consts.REGPATH, "MSIExecPId", value);
            }
        }

        /// <summary>
        /// Only the exact text "1" disables fetching updates. A missing key or value, or any other
        /// content, leaves it enabled.
        /// </summary>
        public static bool DisableGetUpdate
        {
            get
            {
                object value = Registry.GetValue(Consts.REGPATH_BASE + Consts.REGPATH, Consts.REG_VALUE_DISABLEGETUPDATE, "0");

                if (value != null)
                    return ("1" == value.ToString());
                else
                    return false;
            }
        }

        /// <summary>
        /// Only the exact text "1" disables applying updates. A missing key or value, or any other
        /// content, leaves it enabled.
        /// </summary>
        public static bool DisableDoUpdate
        {
            get
            {
                object value = Registry.GetValue(Consts.REGPATH_BASE + Consts.REGPATH, Consts.REG_VALUE_DISABLEDOUPDATE, "0");

                if (value != null)
                    return ("1" == value.ToString());
                else
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Reads the 32-bit registry view, so a 64-bit process sees the same key as a 32-bit one. A
        /// missing key, a missing value or anything other than "1" gives false.
        /// </summary>
        public static bool IsEPInstallation()
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            key = key?.OpenSubKey(Consts.REGPATH);
            object value = key?.GetValue("SetupTypeSingle", "0");
            return value != null && value.ToString() == "1";
        }
        
        /// <summary>
        /// Same rules as IsEPInstallation, using the SetupTypeServer value.
        /// </summary>
        public static bool IsServerInstallation()
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            key = key?.OpenSubKey(Consts.REGPATH);
            object value = key?.GetValue("SetupTypeServer", "0");
            return value != null && value.ToString() == "1";
        }

        /// <summary>
        /// Same rules as IsEPInstallation, using the SetupTypeClient value.
        /// </summary>
        public static bool IsClientInstallation()
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            key = key?.OpenSubKey(Consts.REGPATH);
            object value = key?.GetValue("SetupTypeClient", "0");
            return value != null && value.ToString() == "1";
        }
    }
}
