using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace SelsaVio.DAL
{
    /// <summary>
    /// SQL-Zugriffe des Dienstes: gespeicherte Prozeduren der Programmdatenbank (DBVersion005.Procs)
    /// und die Verwaltung der Datenbanken über master. Werte gehen immer als Parameter mit.
    /// </summary>
    public static class DB
    {
        #region Datenklassen
        /// <summary>
        /// Eine Benutzerdatenbank mit logischem Namen und Pfad von Daten- und Logdatei.
        /// </summary>
        public class DSQLDatabase
        {
            public string Name { get; set; }
            public string MdfName { get; set; }
            public string MdfPath { get; set; }
            /// <summary>
            /// LdfName and LdfPath are null when the database has no log file with file_id 2,
            /// because that join is a LEFT JOIN.
            /// </summary>
            public string LdfName { get; set; }
            public string LdfPath { get; set; }
        }

        /// <summary>
        /// Eine Zeile der Tabelle DownloadInfo; ResultText ist "Downloaded" oder "Processed".
        /// </summary>
        public class DDownloadInfo
        {
            public int DownloadInfoId { get; set; }
            public char Typ { get; set; }
            public long FileSize { get; set; }
            public string FileName { get; set; }
            public DateTime LastModifiedDate { get; set; }
            public DateTime CheckedTime { get; set; }
            public string ResultText { get; set; }
        }

        /// <summary>
        /// Sicherungseinstellungen aus Parameter; das Kennwort ist bereits entschlüsselt.
        /// </summary>
        public class BackupSettings
        {
            public string Path { get; set; }
            /// <summary>
            /// Null when BackupTime is NULL in Parameter.
            /// </summary>
            public DateTime? Time { get; set; }
            /// <summary>
            /// Zero when BackupGenerations is NULL.
            /// </summary>
            public int Generations { get; set; }
            public bool SicherungsstreckeAktiv { get; set; }
            public string SicherungsstreckePfad { get; set; }
            public string SicherungsstreckeBenutzer { get; set; }
            public string SicherungsstreckeKennwort { get; set; }
        }

        /// <summary>
        /// Sicherungsstand einer Datenbank (spBackup_GetBackupHistory) oder eine noch offene
        /// Kopie der Sicherungsstrecke (spGetSicherungsstreckeToDo).
        /// </summary>
        public class DBBackupStatus
        {
            public string DBName { get; set; }
            public DateTime? LastBackup { get; set; }
            public int SicherungsstreckeHistoryNr { get; set; }
            public string FromPath { get; set; }
            public string ToPath { get; set; }
        }

        /// <summary>
        /// Eine Sicherungsdatei "&lt;DB&gt;&lt;Trenner&gt;&lt;Zeitstempel&gt;.bak".
        /// </summary>
        public class DSQLBackupFile
        {
            public string Name { get; set; }
            public string DBName { get; set; }
            public DateTime DateTime_DateTime { get; set; }
            public bool Parsed { get; set; }

            /// <summary>
            /// Zerlegt Name am letzten Trenner in Datenbankname und Zeitstempel (Format fmt);
            /// false, wenn der Name nicht so aufgebaut ist.
            /// </summary>
            public bool Parse(string sep, string fmt)
            {
                if (Name == null || !Name.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
                    return false;
                int iPos = Name.LastIndexOf(sep);
                // Rejects names without a separator and names that start with it, which would
                // leave an empty database name.
                if (iPos <= 0)
                    return false;
                DateTime dt;
                // The last separator is used, so the database name may contain the separator
                // itself. With sep "_", "Abc_x_0123456789.bak" has length 20 and iPos 5. The
                // timestamp is then read from index 6 with length 20 - 5 - 1 - 4 = 10, giving
                // "0123456789", and DBName is "Abc_x".
                if (!DateTime.TryParseExact(Name.Substring(iPos + sep.Length, Name.Length - iPos - sep.Length - 4), fmt, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    return false;
                DBName = Name.Substring(0, iPos);
                DateTime_DateTime = dt;
                return true;
            }
        }
        #endregion

        #region Hilfsfunktionen
        private static string ConnNorm(bool bAdmin = false)
        {
            return Fixwerte.GetConnString(Fixwerte.NORM, bAdmin);
        }

        private static string ConnMaster()
        {
            return Fixwerte.GetConnString(Fixwerte.MASTER, true);
        }

        /// <summary>
        /// nameValue holds pairs of parameter name and value; an odd count throws on the last name.
        /// A null value is sent as DBNull. AddWithValue takes the SQL type from the .NET type, so
        /// strings go out as nvarchar. The 900-second timeout leaves room for long backup and
        /// restore commands.
        /// </summary>
        private static SqlCommand Cmd(SqlConnection cn, string sql, params object[] nameValue)
        {
            SqlCommand cm = new SqlCommand(sql, cn) { CommandTimeout = 900 };
            for (int i = 0; i < nameValue.Length; i += 2)
                cm.Parameters.AddWithValue((string)nameValue[i], nameValue[i + 1] ?? DBNull.Value);
            return cm;
        }

        /// <summary>
        /// ExecuteScalar gives null when there is no row and DBNull when the value is NULL.
        /// </summary>
        private static object Scalar(string conn, string sql, params object[] nameValue)
        {
            using (SqlConnection cn = new SqlConnection(conn))
            {
                cn.Open();
                using (SqlCommand cm = Cmd(cn, sql, nameValue))
                    return cm.ExecuteScalar();
            }
        }

        private static int NonQuery(string conn, string sql, params object[] nameValue)
        {
            using (SqlConnection cn = new SqlConnection(conn))
            {
                cn.Open();
                using (SqlCommand cm = Cmd(cn, sql, nameValue))
                    return cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// All rows are read into the list before the connection is closed, so map must not keep
        /// the reader.
        /// </summary>
        private static List<T> Read<T>(string conn, Func<SqlDataReader, T> map, string sql, params object[] nameValue)
        {
            List<T> lst = new List<T>();
            using (SqlConnection cn = new SqlConnection(conn))
            {
                cn.Open();
                using (SqlCommand cm = Cmd(cn, sql, nameValue))
                using (SqlDataReader dr = cm.ExecuteReader())
                    while (dr.Read())
                        lst.Add(map(dr));
            }
            return lst;
        }
        #endregion

        #region Server und Datenbanken
        public static string GetSQLHostName()
        {
            return Scalar(ConnNorm(), "SELECT SERVERPROPERTY('MachineName')").ToString();
        }

        public static bool IsProgramRunningOnServer()
        {
            // The host names are compared case-insensitively.
            return String.Compare(GetSQLHostName(), Environment.MachineName, true) == 0;
        }

        /// <summary>
        /// Alle Benutzerdatenbanken der Instanz mit ihrer Daten- und Logdatei.
        /// </summary>
        public static List<DSQLDatabase> GetSQLDatabases()
        {
            // database_id > 4 leaves out the system databases master, tempdb, model and msdb.
            // file_id 1 is the primary data file.
            return Read(ConnMaster(), dr => new DSQLDatabase()
            {
                Name = DALH.GetValue<string>(dr, "Name"),
                MdfName = DALH.GetValue<string>(dr, "MdfName"),
                MdfPath = DALH.GetValue<string>(dr, "MdfPath"),
                LdfName = DALH.GetValue<string>(dr, "LdfName"),
                LdfPath = DALH.GetValue<string>(dr, "LdfPath")
            },
            "SELECT d.name AS Name, m.name AS MdfName, m.physical_name AS MdfPath, l.name AS LdfName, l.physical_name AS LdfPath\r\n" +
            "  FROM sys.databases d\r\n" +
            "  INNER JOIN sys.master_files m ON m.database_id = d.database_id AND m.type = 0 AND m.file_id = 1\r\n" +
            "  LEFT JOIN sys.master_files l ON l.database_id = d.database_id AND l.type = 1 AND l.file_id = 2\r\n" +
            "  WHERE d.database_id > 4 ORDER BY d.name");
        }

        public static void DetachDB(string sDB)
        {
            // Database names cannot be parameters in DDL, so the statement is built with
            // QUOTENAME. ROLLBACK IMMEDIATE ends other sessions and rolls back their open
            // transactions so that the detach does not fail on open connections.
            NonQuery(ConnMaster(),
                "DECLARE @s nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@DB) + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE'\r\n" +
                "EXEC(@s)\r\n" +
                "EXEC master.dbo.sp_detach_db @dbname = @DB", "@DB", sDB);
        }

        public static void AttachDB(string sDB, string sMdf, string sLdf)
        {
            // Single quotes in the paths are doubled because the paths are embedded as string
            // literals in the dynamic statement.
            NonQuery(ConnMaster(),
                "DECLARE @s nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@DB) + N' ON (FILENAME = N''' + REPLACE(@Mdf, N'''', N'''''') + N'''), (FILENAME = N''' + REPLACE(@Ldf, N'''', N'''''') + N''') FOR ATTACH'\r\n" +
                "EXEC(@s)", "@DB", sDB, "@Mdf", sMdf, "@Ldf", sLdf);
        }

        /// <summary>
        /// Stellt die Sicherung als sDB wieder her; Daten- und Logdatei kommen als &lt;DB&gt;.mdf und
        /// &lt;DB&gt;_log.ldf nach sDataPath. Gibt das Ergebnis als Text zurück.
        /// </summary>
        public static string RestoreDB(string sDB, string sBackupFile, string sDataPath)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(ConnMaster()))
                {
                    cn.Open();
                    string sMdfLogical = null, sLdfLogical = null;
                    // Only the first data file and the first log file of the backup are recorded.
                    // Any further files are not moved and keep the paths stored in the backup.
                    using (SqlCommand cm = Cmd(cn, "RESTORE FILELISTONLY FROM DISK = @Bak", "@Bak", sBackupFile))
                    using (SqlDataReader dr = cm.ExecuteReader())
                        while (dr.Read())
                        {
                            if ((string)dr["Type"] == "D" && sMdfLogical == null)
                                sMdfLogical = (string)dr["LogicalName"];
                            else if ((string)dr["Type"] == "L" && sLdfLogical == null)
                                sLdfLogical = (string)dr["LogicalName"];
                        }

                    // WITH REPLACE overwrites an existing database of the same name. The new files
                    // are always named after sDB, whatever the backup called them.
                    using (SqlCommand cm = Cmd(cn, "RESTORE DATABASE @DB FROM DISK = @Bak WITH REPLACE, MOVE @MdfLogical TO @Mdf, MOVE @LdfLogical TO @Ldf",
                        "@DB", sDB, "@Bak", sBackupFile, "@MdfLogical", sMdfLogical, "@Mdf", sDataPath + @"\" + sDB + ".mdf",
                        "@LdfLogical", sLdfLogical, "@Ldf", sDataPath + @"\" + sDB + "_log.ldf"))
                        cm.ExecuteNonQuery();
                }
                return "Datenbank " + sDB + " erfolgreich wiederhergestellt.";
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as text, not thrown.
                Logging.TryWriteError(ex);
                return "Fehler beim Wiederherstellen von " + sDB + ":\r\n" + ex.Message;
            }
        }

        /// <summary>
        /// Verbindet die Datenbankbenutzer ProgC und ProgAdminC nach Restore oder Attach wieder mit
        /// ihren Logins (oder legt sie mit den Rollen der Schema-Skripte an).
        /// </summary>
        public static void RepairUserPermissions(string sDB)
        {
            // The admin login connects directly to the restored database, because users and role
            // members are per database.
            SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder(ConnMaster()) { InitialCatalog = sDB };
            string sSQL = "";
            foreach (string sUser in new[] { Fixwerte.PROG, Fixwerte.PROGADMIN })
            {
                sSQL += "IF EXISTS(SELECT * FROM sys.database_principals WHERE name = '" + sUser + "')\r\n";
                // ALTER USER WITH LOGIN maps a user carried over by restore or attach back to the
                // server login of the same name.
                sSQL += "  ALTER USER [" + sUser + "] WITH LOGIN = [" + sUser + "]\r\n";
                sSQL += "ELSE\r\n";
                sSQL += "  CREATE USER [" + sUser + "] FOR LOGIN [" + sUser + "]\r\n";
            }
            // The roles are assigned on every call, both for users that already existed and for
            // new ones.
            sSQL += "EXEC sp_addrolemember @rolename = N'db_datareader', @membername = N'" + Fixwerte.PROG + "'\r\n";
            sSQL += "EXEC sp_addrolemember @rolename = N'db_datawriter', @membername = N'" + Fixwerte.PROG + "'\r\n";
            sSQL += "EXEC sp_addrolemember @rolename = N'db_owner', @membername = N'" + Fixwerte.PROGADMIN + "'\r\n";
            NonQuery(cb.ToString(), sSQL);
        }

        public static void DeleteDB(string sDB)
        {
            NonQuery(ConnMaster(), "DECLARE @s nvarchar(max) = N'DROP DATABASE ' + QUOTENAME(@DB)\r\nEXEC(@s)", "@DB", sDB);
        }
        #endregion

        #region Update-Sperre (ClientAliveSystem)
        /// <summary>
        /// Entfernt die Update-Sperren dieses Rechners (Knoten "&lt;Rechner&gt;_UPD_"), mit dem
        /// normalen (false) bzw. dem Admin-Login (true).
        /// </summary>
        public static void ClearOwnUpdateTransaction(bool bAdmin)
        {
            // bAdmin selects the login. The node name is always this computer's name.
            NonQuery(ConnNorm(bAdmin), "exec spClientAliveSystem_DeleteDBUpdLock @Node", "@Node", Environment.MachineName);
        }

        /// <summary>
        /// Entfernt alle Update-Sperren; gibt die Anzahl der entfernten Zeilen zurück.
        /// </summary>
        public static int ClearAllUpdTransactions()
        {
            // In LIKE, _ stands for any single character. The pattern therefore matches every Node
            // with "UPD" that has at least one character before and after it, which includes every
            // "<Rechner>_UPD_" entry.
            return NonQuery(ConnNorm(true), "DELETE FROM ClientAliveSystem WHERE Node LIKE '%_UPD_%'");
        }

        /// <summary>
        /// true, wenn ein Programm an der Datenbank angemeldet ist. Ist keines aktiv und
        /// bSetUpdLock gesetzt, wird die Update-Sperre dieses Rechners eingetragen, die das
        /// Hauptprogramm beim Start prüft (bis der neue Dienst sie wieder entfernt).
        /// </summary>
        public static bool IsUserInDBActive(bool bSetUpdLock)
        {
            using (SqlConnection cn = new SqlConnection(ConnNorm()))
            {
                cn.Open();
                // The cleanup runs on the same connection before the count, so the count sees the
                // table as the procedure leaves it.
                using (SqlCommand cm = Cmd(cn, "exec spClientAliveSystem_CleanupThreads 0"))
                    cm.ExecuteNonQuery();
                // Update-lock entries are left out of the count, so a lock left over from this
                // service does not count as an active program.
                using (SqlCommand cm = Cmd(cn, "SELECT COUNT(*) FROM ClientAliveSystem WHERE Node NOT LIKE '%_UPD_%'"))
                    if ((int)cm.ExecuteScalar() > 0)
                        return true;
                if (bSetUpdLock)
                    using (SqlCommand cm = Cmd(cn, "exec spClientAliveSystem_GetId @ClientName, @Node, 0, 1",
                        "@ClientName", Consts.SERVICE_NAME, "@Node", Environment.MachineName + "_UPD_"))
                        cm.ExecuteNonQuery();
                return false;
            }
        }
        #endregion

        #region Parameter
        /// <summary>
        /// Kurzbezeichnung der Apotheke (Name und Ort) aus Parameter.
        /// </summary>
        public static string GetApoSummary()
        {
            // Returns null when Parameter is empty or when Name or Ort is NULL, since "as" does
            // not throw.
            return Scalar(ConnNorm(), "SELECT TOP 1 Name + ' ' + Ort FROM Parameter") as string;
        }

        /// <summary>
        /// StammURL (false) oder PVStammURL (true) aus Parameter.
        /// </summary>
        public static string GetDownloadURL(bool bPV)
        {
            // All rows are read, but only the first one is used.
            List<string> lst = Read(ConnNorm(), dr => DALH.GetValue<string>(dr, bPV ? "PVStammURL" : "StammURL"), "exec spSettings_GetURL");
            return lst.Count > 0 ? lst[0] : null;
        }
        #endregion

        #region DownloadInfo
        public static DDownloadInfo GetLastDownloadInfo(char cTyp)
        {
            // Typ keeps only the first character of the column. SetLastDownloadInfo writes it back
            // as a one-character string.
            List<DDownloadInfo> lst = Read(ConnNorm(), dr => new DDownloadInfo()
            {
                DownloadInfoId = DALH.GetValue<int>(dr, "DownloadInfoId"),
                Typ = DALH.GetValue<string>(dr, "Typ")[0],
                FileSize = DALH.GetValue<long>(dr, "FileSize"),
                FileName = DALH.GetValue<string>(dr, "FileName"),
                LastModifiedDate = DALH.GetValue<DateTime>(dr, "LastModifiedDate"),
                CheckedTime = DALH.GetValue<DateTime>(dr, "CheckedTime"),
                ResultText = DALH.GetValue<string>(dr, "ResultText")
            }, "exec spGetLastDownloadInfo @Typ", "@Typ", cTyp.ToString());
            return lst.Count > 0 ? lst[0] : null;
        }

        public static void SetLastDownloadInfo(DDownloadInfo di)
        {
            NonQuery(ConnNorm(), "exec spSetLastDownloadInfo @Typ, @FileSize, @FileName, @LastModifiedDate, @CheckedTime, @ResultText",
                "@Typ", di.Typ.ToString(), "@FileSize", di.FileSize, "@FileName", di.FileName, "@LastModifiedDate", di.LastModifiedDate,
                "@CheckedTime", di.CheckedTime, "@ResultText", di.ResultText);
        }

        public static void DeleteDownloadInfo(int iDownloadInfoId)
        {
            NonQuery(ConnNorm(), "exec spDeleteDownloadInfo @DownloadInfoId", "@DownloadInfoId", iDownloadInfoId);
        }
        #endregion

        #region Sicherung
        /// <summary>
        /// Sicherungseinstellungen; null, wenn Parameter leer ist. Das Kennwort der
        /// Sicherungsstrecke wird so entschlüsselt, wie die Parameterpflege es verschlüsselt.
        /// </summary>
        public static BackupSettings GetBackupSettings()
        {
            // All backup reads use the admin login.
            List<BackupSettings> lst = Read(ConnNorm(true), dr => new BackupSettings()
            {
                Path = DALH.GetValue<string>(dr, "BackupPath"),
                Time = DALH.GetValue<DateTime?>(dr, "BackupTime"),
                Generations = DALH.GetValue<int?>(dr, "BackupGenerations") ?? 0,
                SicherungsstreckeAktiv = DALH.GetValue<bool>(dr, "SicherungsstreckeAktiv"),
                SicherungsstreckePfad = DALH.GetValueLeerstring<string>(dr, "SicherungsstreckePfad"),
                SicherungsstreckeBenutzer = DALH.GetValueLeerstring<string>(dr, "SicherungsstreckeBenutzer"),
                SicherungsstreckeKennwort = DALH.GetValueLeerstring<string>(dr, "SicherungsstreckeKennwort")
            }, "exec spBackup_GetSettings");
            if (lst.Count == 0)
                return null;
            // An empty value means there is no password and is left as it is; only a non-empty
            // value is decrypted.
            if (lst[0].SicherungsstreckeKennwort != "")
                using (var rijndael = new global::BLL.RijndaelHelper(new byte[32], new byte[16]))
                    lst[0].SicherungsstreckeKennwort = rijndael.Decrypt(lst[0].SicherungsstreckeKennwort);
            return lst[0];
        }

        public static List<DBBackupStatus> GetBackupHistory()
        {
            return Read(ConnNorm(true), dr => new DBBackupStatus()
            {
                DBName = DALH.GetValueLeerstring<string>(dr, "DBName"),
                LastBackup = DALH.GetValue<DateTime?>(dr, "LastBackup")
            }, "exec spBackup_GetBackupHistory");
        }

        public static List<DBBackupStatus> GetSicherungsstreckeToDo()
        {
            return Read(ConnNorm(true), dr => new DBBackupStatus()
            {
                SicherungsstreckeHistoryNr = DALH.GetValue<int>(dr, "SicherungsstreckeHistoryNr"),
                DBName = DALH.GetValue<string>(dr, "DBName"),
                FromPath = DALH.GetValue<string>(dr, "FromPath"),
                ToPath = DALH.GetValue<string>(dr, "ToPath")
            }, "exec spGetSicherungsstreckeToDo");
        }

        /// <summary>
        /// Uses the caller's open connection and neither opens nor closes it, so several history
        /// calls can share one connection.
        /// </summary>
        public static void FinishSicherungsstreckeHistory(SqlConnection cn, int iNr, DateTime dtWhen, int iStatus)
        {
            using (SqlCommand cm = Cmd(cn, "exec spFinishSicherungsstreckeToDo @SicherungsstreckeHistoryNr, @CopyStatus, @CopyWhen",
                "@SicherungsstreckeHistoryNr", iNr, "@CopyStatus", iStatus, "@CopyWhen", dtWhen))
                cm.ExecuteNonQuery();
        }

        /// <summary>
        /// iStatus: 2 = Kopie ausständig, 1 = OK, 0 = fehlgeschlagen.
        /// </summary>
        public static void InsSicherungsstreckeHistory(SqlConnection cn, string sDB, string sFrom, string sTo, DateTime dtWhen, int iStatus)
        {
            using (SqlCommand cm = Cmd(cn, "exec spInsSicherungsstreckeHistory @DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus",
                "@DBName", sDB, "@FromPath", sFrom, "@ToPath", sTo, "@CopyWhen", dtWhen, "@CopyStatus", iStatus))
                cm.ExecuteNonQuery();
        }

        public static List<DSQLBackupFile> GetBackupFiles(string sPath)
        {
            // Only Name is filled here. DBName and the timestamp stay unset until the caller runs
            // Parse.
            return Read(ConnNorm(true), dr => new DSQLBackupFile() { Name = DALH.GetValue<string>(dr, "Name") }, "exec spBackup_GetBackupFiles @Path", "@Path", sPath);
        }

        public static void DeleteFile(string sPath)
        {
            NonQuery(ConnNorm(true), "exec spBackup_DeleteBackupFile @Path", "@Path", sPath);
        }

        public static bool CreateSubFolder(string sPath)
        {
            // xp_create_subdir runs on the SQL Server machine under the server's service account,
            // so sPath is resolved there, not on this computer.
            NonQuery(ConnNorm(true), "exec master.dbo.xp_create_subdir @Path", "@Path", sPath);
            // Never returns false; a failure arrives as a SqlException from NonQuery.
            return true;
        }
        #endregion
    }
}
