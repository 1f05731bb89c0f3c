/*
 * Brings a SQL Server database up to the newest schema by walking a chain of step scripts, and can
 * also run one script to create a database from scratch. CheckDBAndUpgrade picks one of two step
 * chains by the database kind and reads the stored version under a table lock. It then repeatedly
 * finds the step whose FromVersion matches, prepares it through InitDBVersion, runs it and commits
 * after each step. Both CreateDB overloads use the same preparation and script execution. The step
 * registries are static and filled once by the static constructor, so their script instances are
 * reused on every call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace SelsaVio.DAL
{
    public static class DBUpgradeMgmt
    {
        /// <summary>
        /// Result of CheckDBAndUpgrade, which returns DBEmpty, UpdateSuccessful, UpdateFailed and
        /// TooHighVersion; a database already at the newest version also yields UpdateSuccessful.
        /// </summary>
        public enum DBUpgradeResult
        {
            DBEmpty = 10,
            VersionCurrent = 20,
            UpdateSuccessful = 30,
            UpdateFailed = 40,
            TooHighVersion = 50
        }

        /// <summary>
        /// Step chain for the main database, where each entry moves exactly one version forward.
        /// Lookup is by FromVersion with FirstOrDefault, so a second entry with the same
        /// FromVersion would never be reached.
        /// </summary>
        public static List<DBUpgradeInfo> UpgradeInfos = new List<DBUpgradeInfo>();

        /// <summary>
        /// Target for UpgradeInfos, compared as a string with the value read from the DBVersion
        /// table, so it must match that column's text exactly. The chain must lead from every older
        /// version to this one, or the loop ends in TooHighVersion.
        /// </summary>
        private const string LATESTDBVERSION = "5";

        /// <summary>
        /// Step chain used when the caller passes Fixwerte.UPD; it holds one step, from "1" to "2",
        /// which matches LATESTDBVERSIONUPD.
        /// </summary>
        public static List<DBUpgradeInfo> UpgradeInfosUPD = new List<DBUpgradeInfo>();

        private const string LATESTDBVERSIONUPD = "2";

        /// <summary>
        /// Registers the steps in order. Each script object is created once here and shared by all
        /// later calls, which is why InitDBVersion clears its lists before every use.
        /// </summary>
        static DBUpgradeMgmt()
        {
            UpgradeInfos.Add(new DBUpgradeInfo("1", "2", new DBVersion002()));
            UpgradeInfos.Add(new DBUpgradeInfo("2", "3", new DBVersion003()));
            UpgradeInfos.Add(new DBUpgradeInfo("3", "4", new DBVersion004()));
            UpgradeInfos.Add(new DBUpgradeInfo("4", "5", new DBVersion005()));

            UpgradeInfosUPD.Add(new DBUpgradeInfo("1", "2", new UPDDBVersion002()));
        }

        /// <summary>
        /// Returns DBEmpty when reading the version throws, UpdateFailed when the value is not a
        /// usable string or a step reports failure, and TooHighVersion when no step starts at the
        /// current version. It returns UpdateSuccessful once the version equals the target.
        /// Example: with "3" stored and target "5", step 3→4 runs and is committed, the local
        /// version becomes "4", then step 4→5 runs and is committed, and the loop stops at "5".
        /// </summary>
        public static DBUpgradeResult CheckDBAndUpgrade(string connectionstring, int iDB)
        {
            SqlConnectionStringBuilder cb = PrepareConnectionstring(connectionstring);

            List<DBUpgradeInfo> lstUI = UpgradeInfos;
            string sLatest = LATESTDBVERSION;
            // The UPD kind swaps both the chain and its target; any other iDB value uses the main
            // chain.
            if (iDB == Fixwerte.UPD)
            {
                lstUI = UpgradeInfosUPD;
                sLatest = LATESTDBVERSIONUPD;
            }

            using (SqlConnection cn = new SqlConnection(cb.ToString()))
            {
                // Datenbank vorhanden?
                cn.Open();
                SqlTransaction st = null;
                try
                {
                    // Datenbankversion ermitteln
                    st = cn.BeginTransaction();
                    // tablockx with holdlock takes an exclusive table lock that is kept until this
                    // first transaction ends, so a second caller checking the version at the same
                    // time waits instead of reading in parallel.
                    using (SqlCommand cm = new SqlCommand("SELECT Versionsnummer FROM DBVersion with(tablockx, holdlock)"))
                    {
                        cm.Connection = cn;
                        cm.Transaction = st;
                        bool bException = false;
                        string DbVersion = null;
                        try
                        {
                            // "as string" yields null for a NULL column, an empty table or a
                            // non-string column type, and each of these ends in UpdateFailed
                            // below. An exception, by contrast, is treated as an empty database.
                            DbVersion = cm.ExecuteScalar() as string;
                        }
                        catch
                        {
                            bException = true;
                        }

                        if (bException)
                        {
                            // This return leaves the transaction uncommitted; the finally block
                            // disposes it, which rolls it back.
                            return DBUpgradeResult.DBEmpty;
                        }

                        if (DbVersion != null)
                        {
                            // The version advances from each step's ToVersion in memory; the table
                            // is not read again.
                            while (DbVersion != sLatest)
                            {
                                // No matching step means the stored version is not in the chain,
                                // for example "6" against target "5", or text that differs only in
                                // form, such as "05". That case returns TooHighVersion.
                                DBUpgradeInfo dbInfo = lstUI.FirstOrDefault(n => n.FromVersion == DbVersion);

                                if (dbInfo != null)
                                {
                                    QUAVABEXEventlog.WriteInfo(2001, "Starte Datenbankupdate {" + Fixwerte.GetDBName(iDB) + ", " + dbInfo.Upgradeskript.GetType() + "} ...");
                                    // true selects InitUpgrade instead of InitTables, so the
                                    // script fills its upgrade list rather than its create list.
                                    InitDBVersion(dbInfo.Upgradeskript, true);
                                    if (UpgradeDBImpl(dbInfo.Upgradeskript, cn, st))
                                    {
                                        DbVersion = dbInfo.ToVersion;

                                        // nach jedem Teil-Upgrade das bisher gelaufene committen
                                        st.Commit();
                                        st.Dispose();
                                        st = cn.BeginTransaction();
                                        QUAVABEXEventlog.WriteInfo(2002, "Datenbankupdate beendet {" + Fixwerte.GetDBName(iDB) + ", " + dbInfo.Upgradeskript.GetType() + "}");

                                        continue;
                                    }
                                    return DBUpgradeResult.UpdateFailed;
                                }
                                else
                                {
                                    return DBUpgradeResult.TooHighVersion;
                                }
                            }
                        }
                        else
                        {
                            return DBUpgradeResult.UpdateFailed;
                        }
                    }
                    // Commits the last, possibly empty, transaction; this point is reached only
                    // when the loop has arrived at the target version.
                    st.Commit();
                }
                finally
                {
                    // st is null only if BeginTransaction threw. Otherwise, disposing a
                    // transaction that was not committed rolls back any partial step, including
                    // when an exception escapes a script.
                    if (st != null)
                    {
                        st.Dispose();
                    }
                }
                return DBUpgradeResult.UpdateSuccessful;
            }
        }

        /// <summary>
        /// Creates a database by running one script prepared with InitTables, on its own connection
        /// and in its own transaction. If UpgradeDB throws, disposing the transaction rolls
        /// everything back and the end message is not written.
        /// </summary>
        public static void CreateDB(DBVersionBase dbversion, string connectionstring, string Datenbankname)
        {
            QUAVABEXEventlog.WriteInfo(2001, "Starte Datenbankupdate {" + Datenbankname + ", " + dbversion.GetType() + "} ...");
            InitDBVersion(dbversion, false);

            using (SqlConnection cn = new SqlConnection(PrepareConnectionstring(connectionstring).ToString()))
            {
                cn.Open();
                using (SqlTransaction st = cn.BeginTransaction())
                {
                    dbversion.UpgradeDB(cn, st);
                    st.Commit();
                }
            }
            QUAVABEXEventlog.WriteInfo(2002, "Datenbankupdate beendet {" + Datenbankname + ", " + dbversion.GetType() + "}");
        }

        /// <summary>
        /// Same preparation as the other overload, but it runs inside the caller's connection and
        /// transaction and does not commit, so the caller decides whether the work is kept.
        /// </summary>
        public static void CreateDB(DBVersionBase dbversion, SqlConnection cn, SqlTransaction st, string Datenbankname)
        {
            QUAVABEXEventlog.WriteInfo(2101, "Starte Datenbankanlage {" + Datenbankname + ", " + dbversion.GetType() + "} ...");
            InitDBVersion(dbversion, false);

            dbversion.UpgradeDB(cn, st);
            QUAVABEXEventlog.WriteInfo(2102, "Datenbankanlage beendet {" + Datenbankname + ", " + dbversion.GetType() + "}");
        }

        /// <summary>
        /// Clears the lists first so that definitions from an earlier run of the same shared
        /// instance are not run twice. It then fills either the upgrade list or the table list,
        /// followed by triggers, views and procedures. The object must also implement
        /// IDBVersionInit, or the cast throws InvalidCastException.
        /// </summary>
        private static void InitDBVersion(DBVersionBase dbversion, bool bUpgrade)
        {
            dbversion.ClearLists();
            if (bUpgrade)
            {
                ((IDBVersionInit)dbversion).InitUpgrade();
            }
            else
            {
                ((IDBVersionInit)dbversion).InitTables();
            }

            ((IDBVersionInit)dbversion).InitTriggers();
            ((IDBVersionInit)dbversion).InitViews();
            ((IDBVersionInit)dbversion).InitProcs();
        }
        private static bool UpgradeDBImpl(DBVersionBase dbversion, SqlConnection cn, SqlTransaction st)
        {
            return dbversion.UpgradeDB(cn, st);
        }

        /// <summary>
        /// Keeps every setting of the given connection string except the login. That is replaced by
        /// a fixed user and a password decoded at run time, so all schema work runs under that
        /// account whatever credentials the caller supplied.
        /// </summary>
        private static SqlConnectionStringBuilder PrepareConnectionstring(string connectionstring)
        {
            SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder(connectionstring);
            cb.UserID = "ProgAdminC";
            cb.Password = MiniCrypt.DecodeString("<ENCODED_DB_PASSWORD>");

            return cb;
        }
    }

    /// <summary>
    /// Speichert die benötigten Übergagsinformationen zum Update der Datenbank auf eine neuere Version ab
    /// </summary>
    public class DBUpgradeInfo
    {
        /// <summary>
        /// Initialisiert eine neue Instanz des DBUpgradeInfo-Schemas
        /// </summary>
        /// <param name="fromVersion">Ab-Datenbankversion</param>
        /// <param name="toVersion">Ziel-Datenbankversion</param>
        /// <param name="upgradeSkript">Upgrade-Skript</param>
        public DBUpgradeInfo(string fromVersion, string toVersion, DBVersionBase upgradeSkript)
        {
            FromVersion = fromVersion;
            ToVersion = toVersion;
            Upgradeskript = upgradeSkript;
        }

        /// <summary>
        /// Ab-Datenbankversion
        /// </summary>
        public string FromVersion { get; set; }

        /// <summary>
        /// Ziel-Datenbankversion
        /// </summary>
        public string ToVersion { get; set; }

        /// <summary>
        /// Upgrade-Skript
        /// </summary>
        public DBVersionBase Upgradeskript { get; set; }
    }
}
