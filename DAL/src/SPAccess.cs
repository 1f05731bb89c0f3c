/*
 * Wraps SQL Server stored procedures, plus a few inline statements, behind static methods that
 * return plain values, lists, tuples or small nested data classes. Most methods open their own
 * connection from ViewAccess.GetConn(), or from ViewAccess.GetConnProgAdmin() for server-level
 * work such as index rebuilds, drive and folder access, backup history and the documentation
 * database. They run one command and release everything through using blocks, so calls share no
 * state beyond the TYP_PROG constant. A second group takes an open connection and a transaction
 * from the caller, or gets the transaction through DALFixwerte.FetchTransaction, so that several
 * calls can run in one unit of work; there the caller owns opening, committing and disposing. Only
 * ReOrderQueue retries, and only after deadlock errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace DAL
{
    /// <summary>
    /// DAL class for calls to stored procedures
    /// </summary>
    public static class SPAccess
    {
        public const Char TYP_PROG = 'X';

        /// <summary>
        /// Get Update info for client
        /// </summary>
        public static string GetLastProgUpdateInfoFromStore()
        {
            // No explicit transaction, so the procedure runs in autocommit mode on its own
            // connection.
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand())
                {
                    sqlCmd.Connection = sqlConn;
                    sqlCmd.CommandText = "spUpdate_GetLastUpdate @Typ";
                    sqlCmd.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = TYP_PROG;
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        // Only the first row is used; any further rows are discarded when the
                        // reader is disposed.
                        if (sqlReader.Read())
                        {
                            // The "as" cast turns DBNull, or any non-string column type, into null
                            // instead of throwing, so callers get null both for "no row" and for
                            // "no value".
                            return sqlReader["FileInfoVersion"] as string;
                        }
                    }
                }
            }
            // Reached only when the procedure returned no row.
            return null;
        }

        /// <summary>
        /// Gets DB nodes that are alive
        /// </summary>
        public static string GetActiveDBNodes()
        {
            // Starts empty so the method returns "" rather than null when no node rows exist.
            String sNodes = "";
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                // The cleanup and the select share one transaction, so the select sees the
                // cleanup's changes. If either statement throws, the uncommitted transaction is
                // rolled back when it is disposed.
                using (SqlTransaction sqlTransaction = sqlConn.BeginTransaction())
                {
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        sqlCmd.Connection = sqlConn;
                        sqlCmd.Transaction = sqlTransaction;
                        // Runs the thread cleanup with a literal argument of 0 before reading, so
                        // the list reflects the state after cleanup.
                        sqlCmd.CommandText = "exec spClientAliveSystem_CleanupThreads 0";
                        sqlCmd.ExecuteNonQuery(); //Cleanup

                        // In SQL Server LIKE, '_' matches any single character. The pattern
                        // therefore drops every node whose name contains "UPD" with at least one
                        // character on each side, not only names containing a literal "_UPD_".
                        sqlCmd.CommandText = "SELECT Node FROM ClientAliveSystem WHERE Node NOT LIKE '%_UPD_%'";
                        using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                        {
                            List<String> lNodes = new List<String>();
                            while (sqlReader.Read())
                            {
                                String sNode = sqlReader["Node"] as String;
                                int iPos = -1;
                                // Cuts the name at its last underscore. The position must be above
                                // 0, so a name that starts with its only underscore is kept whole.
                                // Example: "SRV01_3" becomes "SRV01", "A_B_7" becomes "A_B", and
                                // "_7" stays "_7".
                                if ((iPos = sNode.LastIndexOf('_')) > 0)
                                {
                                    sNode = sNode.Substring(0, iPos);
                                }
                                // Removes duplicates, so several suffixed entries for one base
                                // name appear once, in the order first seen.
                                if (!lNodes.Contains(sNode))
                                {
                                    lNodes.Add(sNode);
                                }
                            }
                            // Example: base names SRV01 and SRV02 give "SRV01, SRV02".
                            sNodes = String.Join(", ", lNodes);
                        }
                    }
                    // The commit comes after the reader's using block has closed the reader; a
                    // connection cannot commit while a reader is still open on it.
                    sqlTransaction.Commit();
                }
            }
            return sNodes;
        }

        /// <summary>
        /// Reordering the DB backup queue
        /// </summary>
        public static bool ReOrderQueue()
        {
            // Makes at most 10 attempts, each on a fresh connection and with no pause between
            // them.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
                    {
                        sqlConn.Open();
                        using (SqlCommand sqlCmd = new SqlCommand("exec spReOrderQueue", sqlConn))
                        {
                            sqlCmd.ExecuteNonQuery();
                            // The first attempt that succeeds ends the loop with true.
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Detects a deadlock only by looking for "deadlock" in the exception message,
                    // ignoring case. Any other error, including a failure to open the connection,
                    // ends the method at once with false.
                    if (ex.Message.ToLower().Contains("deadlock"))
                    {
                        // don't do anything with the exception ... do this again until out of range
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // Reached only when all 10 attempts failed with a deadlock.
            return false;
        }

        /// <summary>
        /// Rebuilds all DB indices
        /// </summary>
        public static void RebuildIndizes()
        {
            // Uses the admin connection string, because rebuilding indexes needs more rights than
            // the normal connection.
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
            {
                sqlConn.Open();
                // sp_MSforeachtable replaces each '?' with a table name, prints that name, then
                // runs DBCC DBREINDEX. The index name ' ' selects every index of the table, and 80
                // is the fill factor in percent.
                using (SqlCommand sqlCmd = new SqlCommand("exec sp_MSforeachtable @command1=\"print '?' DBCC DBREINDEX ('?', ' ', 80)\"", sqlConn))
                {
                    // A rebuild over all tables can take much longer than the 30-second default
                    // command timeout.
                    sqlCmd.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Corrects the "StaerkeNr" mess with "Stärke1234" and "Staerke1234"
        /// </summary>
        public static void KorrigiereStaerkeNr()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                // A single call without parameters or a transaction; all correction logic lives in
                // spKorrigiereStaerkeNr, and errors propagate to the caller.
                using (SqlCommand sqlCmd = new SqlCommand("exec spKorrigiereStaerkeNr", sqlConn))
                {
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates the "Dokumentation.mdf"
        /// </summary>
        public static void CreateDokumentDB()
        {
            // Uses the admin connection, since creating a database is a server-level operation.
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spCreateDokDB", sqlConn))
                {
                    // 150 seconds, which is five times the 30-second default.
                    sqlCmd.CommandTimeout = 150;
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs spFillDatendienstId once on its own connection, without parameters or an explicit
        /// transaction; exceptions reach the caller.
        /// </summary>
        public static void FillDatendienstId()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spFillDatendienstId", sqlConn))
                {
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same pattern as FillDatendienstId, but runs spFillDatendienstIdUnternehmen.
        /// </summary>
        public static void FillDatendienstIdUnternehmen()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spFillDatendienstIdUnternehmen", sqlConn))
                {
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Upgrades the "Dokumentation.mdf"
        /// </summary>
        /// <param name="Version"></param>
        public static void UpdateDokumentDB(int Version)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spUpdateDokDB @Version", sqlConn))
                {
                    // The version number is passed through unchanged; which upgrade steps run is
                    // decided inside spUpdateDokDB.
                    sqlCmd.Parameters.Add("@Version", SqlDbType.Int).Value = Version;
                    sqlCmd.CommandTimeout = 150;
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        #region Multiuser

        /// <summary>
        /// Exportstatus for all couponaction and couponitems
        /// </summary>
        /// <param name="iNeu"></param>
        /// <param name="iOnline"></param>
        /// <param name="iGeaendert"></param>
        /// <param name="iAbgelaufen"></param>
        /// <param name="iAbgelaufenG"></param>
        /// <param name="iDeaktiviert"></param>
        /// <param name="iZuDeaktivieren"></param>
        public static void MarkAllStammdatenAsExported(SqlConnection sqlConn, SqlTransaction st, int iNeu, int iOnline, int iGeaendert, int iAbgelaufen, int iAbgelaufenG, int iDeaktiviert, int iZuDeaktivieren)
        {
            // The caller must pass an open connection and a transaction that belongs to it; this
            // method neither commits nor disposes them. The exec text passes its arguments by
            // position, so the order of the seven placeholders must match the parameter order of
            // the procedure.
            using (SqlCommand sqlCmd = new SqlCommand("exec spMarkAllStammdatenAsExported @ExportStatus_Neu, @ExportStatus_Online, @ExportStatus_Geaendert, " +
                                                                                                "@ExportStatus_Abgelaufen, @ExportStatus_AbgelaufenG, @ExportStatus_Deaktiviert, @ExportStatus_ZuDeaktivieren", sqlConn))
            {
                // SqlClient throws InvalidOperationException when a command runs on a connection
                // with a pending local transaction but has no Transaction set.
                sqlCmd.Transaction = st;
                sqlCmd.Parameters.Add("@ExportStatus_Neu", SqlDbType.Int).Value = iNeu;
                sqlCmd.Parameters.Add("@ExportStatus_Online", SqlDbType.Int).Value = iOnline;
                sqlCmd.Parameters.Add("@ExportStatus_Geaendert", SqlDbType.Int).Value = iGeaendert;
                sqlCmd.Parameters.Add("@ExportStatus_Abgelaufen", SqlDbType.Int).Value = iAbgelaufen;
                sqlCmd.Parameters.Add("@ExportStatus_AbgelaufenG", SqlDbType.Int).Value = iAbgelaufenG;
                sqlCmd.Parameters.Add("@ExportStatus_Deaktiviert", SqlDbType.Int).Value = iDeaktiviert;
                sqlCmd.Parameters.Add("@ExportStatus_ZuDeaktivieren", SqlDbType.Int).Value = iZuDeaktivieren;
                sqlCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For tomorrow, somone concerned to "wait for export"-couponitems in the master DB
        /// Set CouponItems for todey into "Abgelaufen" status 
        /// </summary>
        /// <param name="iOnline"></param>
        /// <param name="iAbgelaufen"></param>
        public static void MarkStammdatenAsAbgelaufen(int iOnline, int iAbgelaufen)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlTransaction sqlTransaction = sqlConn.BeginTransaction())
                {
                    using (SqlCommand sqlCmd = new SqlCommand("exec spMarkStammdatenAsAbgelaufen @ExportStatus_Online, @ExportStatus_Abgelaufen", sqlConn))
                    {
                        sqlCmd.Transaction = sqlTransaction;
                        sqlCmd.Parameters.Add("@ExportStatus_Online", SqlDbType.Int).Value = iOnline;
                        sqlCmd.Parameters.Add("@ExportStatus_Abgelaufen", SqlDbType.Int).Value = iAbgelaufen;
                        sqlCmd.ExecuteNonQuery();
                        // Commits only if ExecuteNonQuery did not throw; otherwise disposing the
                        // transaction rolls back the status change.
                        sqlTransaction.Commit();
                    }
                }
            }
        }

        #endregion

        #region Backup

        /// <summary>
        /// Deletes all tables
        /// Databaseupgrade-mode
        /// </summary>
        public static void DeleteNewData()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlTransaction sqlTransaction = sqlConn.BeginTransaction())
                {
                    using (SqlCommand sqlCmd = new SqlCommand("exec spDeleteNewData @ALTDATEN", sqlConn))
                    {
                        sqlCmd.Transaction = sqlTransaction;
                        // @ALTDATEN is fixed at 0 here, while DeleteOldData takes the value from
                        // its caller.
                        sqlCmd.Parameters.Add("@ALTDATEN", SqlDbType.Int).Value = 0;
                        // Deleting whole tables can take far longer than the default timeout.
                        sqlCmd.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;
                        sqlCmd.ExecuteNonQuery();
                        sqlTransaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all tables, but bd keeps all already computed tables
        /// 
        /// Used by ReStore-Mode
        /// 
        /// </summary>
        /// <param name="iAltdatenConst"></param>
        public static void DeleteOldData(int iAltdatenConst)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlTransaction sqlTransaction = sqlConn.BeginTransaction())
                {
                    using (SqlCommand sqlCmd = new SqlCommand("exec spDeleteOldData @ALTDATEN", sqlConn))
                    {
                        sqlCmd.Transaction = sqlTransaction;
                        // The caller's constant goes straight to spDeleteOldData, which decides
                        // what to keep; the only difference from DeleteNewData is that this value
                        // is not fixed.
                        sqlCmd.Parameters.Add("@ALTDATEN", SqlDbType.Int).Value = iAltdatenConst;
                        sqlCmd.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;
                        sqlCmd.ExecuteNonQuery();
                        sqlTransaction.Commit();
                    }
                }
            }
        }

        #endregion

        #region Scanning

        /// <summary>
        /// Clears all PZN - EAN pairs
        /// </summary>
        /// <param name="sqlConn">Open SQL connection</param>
        /// <param name="st">Transaction</param>
        /// <returns></returns>
        public static void ClearPZNStrichcode(SqlConnection sqlConn, SqlTransaction st)
        {
            using (SqlCommand sqlCmd = new SqlCommand("exec spClearPZNStrichcode", sqlConn))
            {
                sqlCmd.Connection = sqlConn;
                // Joins the caller's transaction, so the clearing and later InsertPZNStrichcode
                // calls on the same transaction commit or roll back together.
                sqlCmd.Transaction = st;
                sqlCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one PZN - EAN pair
        /// </summary>
        /// <param name="sqlConn">Open SQL connection</param>
        /// <param name="st">Transaction</param>
        /// <param name="PZN"></param>
        /// <param name="EAN"></param>
        /// <returns></returns>
        public static void InsertPZNStrichcode(SqlConnection sqlConn, SqlTransaction st, string PZN, string EAN)
        {
            using (SqlCommand sqlCmd = new SqlCommand("exec spInsertPZNStrichcode @PZN, @EAN", sqlConn))
            {
                sqlCmd.Connection = sqlConn;
                sqlCmd.Transaction = st;
                // With Size set, SqlClient cuts longer strings to 7 characters for PZN and 13 for
                // EAN. A null string leaves the parameter without a value, and the call fails.
                sqlCmd.Parameters.Add("@PZN", SqlDbType.NVarChar, 7).Value = PZN;
                sqlCmd.Parameters.Add("@EAN", SqlDbType.NVarChar, 13).Value = EAN;
                sqlCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Get EAN - PZN CheckSum
        /// </summary>
        /// <returns>CheckSum</returns>
        public static string GetPZNEANCS()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spGetEANPZNCS", sqlConn))
                {
                    sqlCmd.Connection = sqlConn;
                    // ExecuteScalar returns null when there is no row, and the cast then yields
                    // null. A database NULL makes the cast throw InvalidCastException.
                    return (string)sqlCmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Get PZN - EAN pairs
        /// </summary>
        /// <returns></returns>
        public static List<DPZNEAN> GetPZNEAN()
        {
            List<DPZNEAN> lPZNEAN = new List<DPZNEAN>();
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spGetEANPZN", sqlConn))
                {
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            // PZN is read through ToString, so any column type works, and then
                            // goes through Coupon.PadPZN. EAN is cast directly, so a NULL EAN
                            // throws InvalidCastException.
                            lPZNEAN.Add(new DPZNEAN(Coupon.PadPZN(sqlReader["PZN"].ToString()), (String) sqlReader["EAN"]));
                        }
                    }
                }
            }
            return lPZNEAN;
        }

        #endregion

        #region Server Alive

        /// <summary>
        /// Used to fix "last changed" fields
        /// </summary>
        /// <returns></returns>
        public static List<Tuple<int, long>> BelegConfGetChanged(long currentLastChanged)
        {
            List<Tuple<int, long>> ret = new List<Tuple<int, long>>();
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spBelegConfGetChanged @currentLastChanged", sqlConn))
                {
                    // The procedure receives this bigint as its threshold; which rows count as
                    // changed is decided on the server.
                    sqlCmd.Parameters.Add("@currentLastChanged", SqlDbType.BigInt).Value = currentLastChanged;
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            // Each row becomes (BelegConfNr, LastChanged). The direct casts
                            // require non-null int and bigint columns, or they throw
                            // InvalidCastException.
                            ret.Add(new Tuple<int, long>((int)sqlReader["BelegConfNr"], (long)sqlReader["LastChanged"]));
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Server Alive System. Getting changes.
        /// </summary>
        /// <returns></returns>
        public static List<Tuple<int, int, long>> BelegConfGetStatusUpdates(long currentLastChanged)
        {
            List<Tuple<int, int, long>> ret = new List<Tuple<int, int, long>>();
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spBelegConfGetStatusUpdates @currentLastChanged", sqlConn))
                {
                    sqlCmd.Parameters.Add("@currentLastChanged", SqlDbType.BigInt).Value = currentLastChanged;
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            // Each row becomes (BelegConfNr, ConfStatus, LastChanged), with the
                            // same non-null int, int and bigint requirement as
                            // BelegConfGetChanged.
                            ret.Add(new Tuple<int, int, long>((int)sqlReader["BelegConfNr"], (int)sqlReader["ConfStatus"], (long)sqlReader["LastChanged"]));
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Raises "BelegConf.ConfStatus"
        /// Thread-safe
        /// </summary>
        public static void BelegConfSetBelegStatus(int BelegConfNr, int ConfStatus)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                // The call runs spUploadSystemSetBelegStatus in autocommit mode; any ordering or
                // guarding of status values happens inside that procedure.
                using (SqlCommand sqlCmd = new SqlCommand("exec spUploadSystemSetBelegStatus @BelegConfNr, @ConfStatus", sqlConn))
                {
                    sqlCmd.Parameters.Add("@BelegConfNr", SqlDbType.Int).Value = BelegConfNr;
                    sqlCmd.Parameters.Add("@ConfStatus", SqlDbType.Int).Value = ConfStatus;
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gets all unfinished receipts
        /// </summary>
        /// <returns></returns>
        public static int BelegConfGetUeberfaellige()
        {
            int count = 0;
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spBelegConfGetUeberfaellige", sqlConn))
                {
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            // Only the rows are counted and their columns are ignored; an empty
                            // result gives 0.
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Tells us if everything can be deleted in the master db
        /// </summary>
        /// <returns></returns>
        public static bool CanDeleteAllCouponAndUnternehmen()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spCanDeleteAllCouponAndUnternehmen", sqlConn))
                {
                    // Unboxing requires the first column of the first row to be a bit. No row
                    // gives null, which throws NullReferenceException, and a database NULL throws
                    // InvalidCastException.
                    return (bool) sqlCmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Mode for complete master DB data delete
        /// </summary>
        public static void DeleteAllCouponAndUnternehmen()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlTransaction sqlTransaction = sqlConn.BeginTransaction())
                {
                    using (SqlCommand sqlCmd = new SqlCommand("exec spDeleteAllCouponAndUnternehmen @Yes", sqlConn))
                    {
                        sqlCmd.Transaction = sqlTransaction;
                        // Passes the fixed bit value true as @Yes; the procedure receives it on
                        // every call from this method.
                        sqlCmd.Parameters.Add("@Yes", SqlDbType.Bit).Value = true;
                        // A 150-second timeout, and the work runs in a transaction, so a timeout
                        // or error rolls back the whole delete.
                        sqlCmd.CommandTimeout = 150;
                        sqlCmd.ExecuteNonQuery();
                        sqlTransaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Master DB: deletes "State_PC", "Person" and "ConfWebService" tables
        /// </summary>
        public static void DeleteAllPV()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlTransaction sqlTransaction = sqlConn.BeginTransaction())
                {
                    using (SqlCommand sqlCmd = new SqlCommand("exec spDeleteAllPV @Yes", sqlConn))
                    {
                        sqlCmd.Transaction = sqlTransaction;
                        // Same confirmation flag, timeout and commit-or-rollback pattern as
                        // DeleteAllCouponAndUnternehmen, but runs spDeleteAllPV.
                        sqlCmd.Parameters.Add("@Yes", SqlDbType.Bit).Value = true;
                        sqlCmd.CommandTimeout = 150;
                        sqlCmd.ExecuteNonQuery();
                        sqlTransaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Tell me somebody is using this coupon
        /// </summary>
        /// <param name="CouponNr"></param>
        /// <returns></returns>
        public static bool CanDeleteCoupon(int CouponNr)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spCanDeleteCoupon @CouponNr", sqlConn))
                {
                    sqlCmd.Parameters.Add("@CouponNr", SqlDbType.Int).Value = CouponNr;
                    // Same unboxing rule as CanDeleteAllCouponAndUnternehmen; what true means is
                    // decided by spCanDeleteCoupon.
                    return (bool) sqlCmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Tells me somebody is using this aktion
        /// </summary>
        /// <param name="AktionNr"></param>
        /// <returns></returns>
        public static bool CanDeleteAktion(int AktionNr)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spCanDeleteAktion @AktionNr", sqlConn))
                {
                    sqlCmd.Parameters.Add("@AktionNr", SqlDbType.Int).Value = AktionNr;
                    // Same bit-result unboxing as CanDeleteCoupon, keyed by the action number.
                    return (bool) sqlCmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Tells me somebody is using this company
        /// </summary>
        /// <param name="UnternehmenNr"></param>
        /// <returns></returns>
        public static bool CanDeleteUnternehmen(int UnternehmenNr)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spCanDeleteUnternehmen @UnternehmenNr", sqlConn))
                {
                    sqlCmd.Parameters.Add("@UnternehmenNr", SqlDbType.Int).Value = UnternehmenNr;
                    // Same bit-result unboxing as CanDeleteCoupon, keyed by the company number.
                    return (bool) sqlCmd.ExecuteScalar();
                }
            }
        }


        /// <summary>
        /// Looks up if somebody is using this user
        /// </summary>
        /// <param name="BenutzerNr"></param>
        /// <returns></returns>
        public static bool CanDeleteBenutzer(int BenutzerNr)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spCanDeleteBenutzer @BenutzerNr", sqlConn))
                {
                    sqlCmd.Parameters.Add("@BenutzerNr", SqlDbType.Int).Value = BenutzerNr;
                    // Same bit-result unboxing as CanDeleteCoupon, keyed by the user number.
                    return (bool) sqlCmd.ExecuteScalar();
                }
            }
        }

        #endregion

        /// <summary>
        /// Move one single scan into one other queue (exception-queue)
        /// </summary>
        /// <param name="iTemporaryScanId"></param>
        /// <param name="iQueueId"></param>
        public static void MoveSingleTemporaryScanToOtherQueue(int iTemporaryScanId, int iQueueId)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spMoveSingleTemporaryScanToOtherQueue @TemporaryScanId, @QueueId", sqlConn))
                {
                    sqlCmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = iTemporaryScanId;
                    sqlCmd.Parameters.Add("@QueueId", SqlDbType.Int).Value = iQueueId;
                    // The scan id and the target queue id go by position; the procedure performs
                    // the move in autocommit mode.
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        #region File Browser

        /// <summary>
        /// Datamodell for the new client-based file browser
        /// </summary>
        public class DSQLFolder
        {
            /// <summary>
            /// The display name as the browser shows it: "C:" for drives and the bare folder name
            /// for subfolders.
            /// </summary>
            public string Name { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// Neither GetFixedDrives nor GetSubFolders sets this flag, so it stays false on their
            /// results.
            /// </summary>
            public bool IsClient { get; set; }
            public bool IsHDD { get; set; }
            public bool IsFolder { get; set; }
            /// <summary>
            /// Always ends with a backslash in both builders, so it can be passed back to
            /// GetSubFolders as a base path.
            /// </summary>
            public string Fullpath { get; set; }
            /// <summary>
            /// Precomputed lowercase copy of Name, so lookups can compare without repeated ToLower
            /// calls.
            /// </summary>
            public string Name_Lower { get; set; }
        }

        /// <summary>
        /// Gets hard disks - with FreeSpace
        /// </summary>
        /// <returns></returns>
        public static List<DSQLFolder> GetFixedDrives()
        {
            List<DSQLFolder> ldsfReturn = new List<DSQLFolder>();
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spBackup_ListDrives", sqlConn))
                {
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            DSQLFolder new_dsqlf = new DSQLFolder();
                            // Adds a colon to the drive letter, so "C" becomes the name "C:" and
                            // the Fullpath "C:\".
                            new_dsqlf.Name = DALH.GetValueLeerstring<String>(sqlReader, "drive") + ":";
                            new_dsqlf.Name_Lower = new_dsqlf.Name.ToLower();
                            new_dsqlf.Fullpath = new_dsqlf.Name + "\\";
                            new_dsqlf.Description = DALH.GetValueLeerstring<String>(sqlReader, "Typ");
                            new_dsqlf.IsHDD = true;
                            // The "0,0" format inserts the current culture's group separator and
                            // always shows at least two digits. Example: 12345 becomes "12,345"
                            // under en-US or "12.345" under de-DE, and 5 becomes "05". The result
                            // is a description such as "<Typ> (12.345 MB frei)".
                            new_dsqlf.Description += " (" + String.Format("{0:0,0}", DALH.GetValueLeerstring<int>(sqlReader, "MBFree")) + " MB frei)";
                            ldsfReturn.Add(new_dsqlf);
                        }
                    }
                }
            }
            return ldsfReturn;
        }

        /// <summary>
        /// Like C:\Programme
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns>List of DSQLFolder</returns>
        public static List<DSQLFolder> GetSubFolders(String sPath)
        {
            List<DSQLFolder> ldsfReturn = new List<DSQLFolder>();
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
            {
                sqlConn.Open();
                // xp_dirtree with depth 1 and no file flag lists only the immediate subdirectories
                // of the path, one row each, in a "subdirectory" column.
                using (SqlCommand sqlCmd = new SqlCommand("exec master.dbo.xp_dirtree @Path, @Level", sqlConn))
                {
                    // Longer paths are cut to 255 characters by the parameter size.
                    sqlCmd.Parameters.Add("@Path",  SqlDbType.NVarChar, 255).Value = sPath;
                    sqlCmd.Parameters.Add("@Level", SqlDbType.Int).Value = 1;
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            DSQLFolder new_dsqlf = new DSQLFolder();
                            new_dsqlf.Name = DALH.GetValueLeerstring<String>(sqlReader, "subdirectory");
                            new_dsqlf.Name_Lower = new_dsqlf.Name.ToLower();
                            // The path is concatenated as given, so sPath must already end with a
                            // backslash. Example: "C:\" plus "Programme" gives "C:\Programme\".
                            new_dsqlf.Fullpath = sPath + new_dsqlf.Name + "\\";
                            new_dsqlf.IsFolder = true;
                            ldsfReturn.Add(new_dsqlf);
                        }
                    }
                }
            }
            return ldsfReturn;
        }

        /// <summary>
        /// Creates subfolder
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static bool CreateSubFolder(String sPath)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec master.dbo.xp_create_subdir @Path", sqlConn))
                {
                    sqlCmd.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    sqlCmd.ExecuteNonQuery();
                    // Returns true whenever the call does not throw; a failure shows up as an
                    // exception, never as false.
                    return true;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// List of backup attempt
        /// </summary>
        /// <returns></returns>
        public static List<DBBackupStatus> GetBackupHistory()
        {
            List<DBBackupStatus> lReturn = new List<DBBackupStatus>();
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConnProgAdmin()))
            {
                sqlConn.Open();
                // Uses the admin connection because the procedure reads backup information for the
                // server.
                using (SqlCommand sqlCmd = new SqlCommand("exec spBackup_GetBackupHistory ", sqlConn))
                {
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            DBBackupStatus new_dbb = new DBBackupStatus();
                            new_dbb.DBName = DALH.GetValueLeerstring<String>(sqlReader, "DBName");
                            // The three dates and CopyStatus are read as nullable types, so a
                            // database NULL becomes null and the UI properties can show their
                            // fallback text.
                            new_dbb.LastBackup = DALH.GetValue<DateTime?>(sqlReader, "LastBackup");
                            new_dbb.DBCreateDate = DALH.GetValue<DateTime?>(sqlReader, "DBCreateDate");
                            new_dbb.CopyWhen = DALH.GetValue<DateTime?>(sqlReader, "CopyWhen");
                            new_dbb.CopyStatus = DALH.GetValue<int?>(sqlReader, "CopyStatus");
                            lReturn.Add(new_dbb);
                        }
                    }
                }
            }
            return lReturn;
        }
        public class DBBackupStatus
        {
            public String DBName { get; set; }
            public DateTime? LastBackup { get; set; }
            public DateTime? DBCreateDate { get; set; }
            public String LastBackupUI
            {
                get
                {
                    // Formats as day.month.year and 24-hour time; a missing backup shows the fixed
                    // text "nie gesichert!".
                    return LastBackup.HasValue ? LastBackup.Value.ToString("dd.MM.yyyy HH:mm:ss") : "nie gesichert!";
                }
            }
            public int? CopyStatus { get; set; }
            public DateTime? CopyWhen { get; set; }
            public String CopyWhenUI
            {
                get
                {
                    // Same pattern for the copy time, falling back to "nie kopiert!".
                    return CopyWhen.HasValue ? CopyWhen.Value.ToString("dd.MM.yyyy HH:mm:ss") : "nie kopiert!";
                }
            }
        }

        /// <summary>
        /// Temporary hostname
        /// </summary>
        /// <returns></returns>
        public static String GetSQLHostName()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                // SERVERPROPERTY('MachineName') returns the Windows computer name of the server
                // instance; on a failover cluster it returns the virtual server name.
                using (SqlCommand sqlCmd = new SqlCommand("SELECT SERVERPROPERTY('MachineName')", sqlConn))
                {
                    return sqlCmd.ExecuteScalar().ToString();
                }
            }
        }

        /// <summary>
        /// For the backup history ...
        /// </summary>
        /// <param name="UserId"></param>
        public static void SetLastLogin(int UserId)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spBackup_SetLastLogin @UserId", sqlConn))
                {
                    sqlCmd.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Summary info ...
        /// </summary>
        /// <returns></returns>
        public static DateTime? GetLastLogin()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spBackup_GetLastLogin", sqlConn))
                {
                    // ExecuteScalar's null (no row) becomes a null DateTime?. A database NULL is a
                    // DBNull object and makes this cast throw InvalidCastException.
                    return (DateTime?)sqlCmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Gets the next "tagesNummer" (daynumber) for quasi-serial journal entries
        /// ... it's not thread-safe!
        /// </summary>
        /// <param name="cn"></param>
        /// <returns></returns>
        public static int GetNext_Position_JournalNummer(SqlConnection cn)
        {
            using (SqlCommand sqlCmd = new SqlCommand("exec spGetNext_Position_JournalNummer", cn))
            {
                // There is no own transaction here: the command takes whatever transaction
                // DALFixwerte.FetchTransaction returns for this connection, so it runs inside the
                // caller's unit of work.
                sqlCmd.Transaction = DALFixwerte.FetchTransaction(cn);
                object oVal = sqlCmd.ExecuteScalar();
                // A database NULL is reported as -1, so callers must treat -1 as "no number". A
                // result with no row makes the int cast throw.
                if (oVal == DBNull.Value)
                {
                    return -1;
                }
                else
                {
                    return (int)oVal;
                }
            }
        }

        /// <summary>
        /// Gets the next "serial" for receipts
        /// ... is not thread-safe
        /// </summary>
        public static int GetNext_Beleg_BelegNummer(SqlConnection cn)
        {
            using (SqlCommand sqlCmd = new SqlCommand("exec spGetNext_Beleg_BelegNummer", cn))
            {
                // Same transaction lookup and -1 result for NULL as
                // GetNext_Position_JournalNummer, but for receipt numbers.
                sqlCmd.Transaction = DALFixwerte.FetchTransaction(cn);
                object oVal = sqlCmd.ExecuteScalar();
                if (oVal == DBNull.Value)
                {
                    return -1;
                }
                else
                {
                    return (int)oVal;
                }

            }
        }

        /// <summary>
        /// Runs spAfterAktionChange for one action inside the transaction that
        /// DALFixwerte.FetchTransaction returns for the given connection; the caller owns the
        /// connection and the commit.
        /// </summary>
        public static void AfterAktionChange(SqlConnection cn, int AktionNr)
        {
            using (SqlCommand sqlCmd = new SqlCommand("exec spAfterAktionChange @AktionNr", cn))
            {
                sqlCmd.Parameters.Add("@AktionNr", SqlDbType.Int).Value = AktionNr;
                sqlCmd.Transaction = DALFixwerte.FetchTransaction(cn);
                sqlCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs spDoExportChecksAktion in the caller's transaction with the action number and the
        /// two deactivation status codes. Each result row is turned into one string by
        /// DALH.GetValue&lt;String&gt;(sqlReader) and added in row order.
        /// </summary>
        public static List<String> DoExportChecksAktion(SqlConnection sqlConn, SqlTransaction st, int AktionNr, int ExportStatus_ZuDeaktivieren, int ExportStatus_Deaktiviert, int VerrechnungTyp_Mail, int VerrechnungTyp_Webservice, int VerrechnungTyp_Papier, int VerrechnungTyp_Keine)
        {
            List<String> lsReturn = new List<String>();
            QUAVABEXStopwatch quavabexStopwatch = new QUAVABEXStopwatch();
            quavabexStopwatch.StartMethod();
            using (SqlCommand sqlCmd = new SqlCommand("" +
                                                      "exec spDoExportChecksAktion " +
                                                      "@AktionNr, @ExportStatus_ZuDeaktivieren, @ExportStatus_Deaktiviert",
                                                      sqlConn))
            {
                sqlCmd.Transaction = st;
                sqlCmd.Parameters.Add("@AktionNr", SqlDbType.Int).Value = AktionNr;
                sqlCmd.Parameters.Add("@ExportStatus_ZuDeaktivieren", SqlDbType.Int).Value = ExportStatus_ZuDeaktivieren;
                sqlCmd.Parameters.Add("@ExportStatus_Deaktiviert", SqlDbType.Int).Value = ExportStatus_Deaktiviert;
                using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        lsReturn.Add(DALH.GetValue<String>(sqlReader));
                    }
                }
            }
            return lsReturn;
        }

        /// <summary>
        /// Starts a migration to the server.
        /// Retuns a list of changed coupons ...
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="st"></param>
        /// <param name="CouponNr"></param>
        /// <param name="ExportStatus_ZuDeaktivieren"></param>
        /// <param name="ExportStatus_Deaktiviert"></param>
        /// <param name="VerrechnungTyp_Mail"></param>
        /// <param name="VerrechnungTyp_Webservice"></param>
        /// <param name="VerrechnungTyp_Papier"></param>
        /// <param name="VerrechnungTyp_Keine"></param>
        /// <returns></returns>
        public static List<String> DoExportChecks(SqlConnection sqlConn, SqlTransaction st, int CouponNr, int ExportStatus_ZuDeaktivieren, int ExportStatus_Deaktiviert,
                                                  int VerrechnungTyp_Mail, int VerrechnungTyp_Webservice, int VerrechnungTyp_Papier, int VerrechnungTyp_Keine)
        {
            List<String> lsReturn = new List<string>();
            QUAVABEXStopwatch quavabexStopwatch = new QUAVABEXStopwatch();
            quavabexStopwatch.StartMethod();
            // All seven arguments go by position, so the placeholder order must match
            // spDoExportChecks. The command joins the caller's transaction, and its messages are
            // returned in row order.
            using (SqlCommand sqlCmd = new SqlCommand("" +
                                                      "exec spDoExportChecks " +
                                                      "@CouponNr, @ExportStatus_ZuDeaktivieren, @ExportStatus_Deaktiviert, @VerrechnungTyp_Mail, "+
                                                      "@VerrechnungTyp_Webservice, @VerrechnungTyp_Papier, @VerrechnungTyp_Keine", 
                                                      sqlConn))
            {
                sqlCmd.Transaction = st;
                sqlCmd.Parameters.Add("@CouponNr", SqlDbType.Int).Value = CouponNr;
                sqlCmd.Parameters.Add("@ExportStatus_ZuDeaktivieren", SqlDbType.Int).Value = ExportStatus_ZuDeaktivieren;
                sqlCmd.Parameters.Add("@ExportStatus_Deaktiviert", SqlDbType.Int).Value = ExportStatus_Deaktiviert;
                sqlCmd.Parameters.Add("@VerrechnungTyp_Mail", SqlDbType.Int).Value = VerrechnungTyp_Mail;
                sqlCmd.Parameters.Add("@VerrechnungTyp_Webservice", SqlDbType.Int).Value = VerrechnungTyp_Webservice;
                sqlCmd.Parameters.Add("@VerrechnungTyp_Papier", SqlDbType.Int).Value = VerrechnungTyp_Papier;
                sqlCmd.Parameters.Add("@VerrechnungTyp_Keine", SqlDbType.Int).Value = VerrechnungTyp_Keine;
                using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        // One string per result row, read by DALH.GetValue<String> without a
                        // column name.
                        lsReturn.Add(DALH.GetValue<String>(sqlReader));
                    }
                }
            }
            return lsReturn;
        }

        #region Abrechnung

        /// <summary>
        /// Holds one row of spGetLetzteAbrechnungProCoupon; BelegNr and BelegNummer are filled from
        /// two different columns.
        /// </summary>
        public class DLetzteAbrechnungProCoupon
        {
            public int CouponNr { get; set; }
            public String Bezeichnung { get; set; }
            public int BelegNr { get; set; }
            public int BelegNummer { get; set; }
            public DateTime AbgerechnetBis { get; set; }
        }
        /// <summary>
        /// Builds one DLetzteAbrechnungProCoupon per row, reading each column by name through
        /// DALH.GetValue; an empty result gives an empty list.
        /// </summary>
        public static List<DLetzteAbrechnungProCoupon> GetLetzteAbrechnungProCoupon()
        {
            List<DLetzteAbrechnungProCoupon> ldlapc = new List<DLetzteAbrechnungProCoupon>();
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spGetLetzteAbrechnungProCoupon", sqlConn))
                {
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            DLetzteAbrechnungProCoupon dlapc = new DLetzteAbrechnungProCoupon();
                            dlapc.CouponNr = DALH.GetValue<int>(sqlReader, "CouponNr");
                            dlapc.BelegNr = DALH.GetValue<int>(sqlReader, "BelegNr");
                            dlapc.BelegNummer = DALH.GetValue<int>(sqlReader, "BelegNummer");
                            dlapc.Bezeichnung = DALH.GetValue<String>(sqlReader, "Bezeichnung");
                            // AbgerechnetBis is read as a non-nullable DateTime, so any handling
                            // of NULL is left to DALH.GetValue.
                            dlapc.AbgerechnetBis = DALH.GetValue<DateTime>(sqlReader, "AbgerechnetBis");
                            ldlapc.Add(dlapc);
                        }
                    }
                }
            }
            return ldlapc;
        }

        /// <summary>
        /// Pairs a coupon number with a receipt number from spGetCouponAbrechnungen.
        /// </summary>
        public class DCouponAbrechnungen
        {
            public int CouponNr { get; set; }
            public int BelegNr { get; set; }
        }
        /// <summary>
        /// Companies cannot be deleted.
        /// But coupons ...
        /// </summary>
        /// <returns></returns>
        public static List<DCouponAbrechnungen> GetCouponAbrechnungen()
        {
            // One DCouponAbrechnungen per row, in the order the procedure returns them; an empty
            // result gives an empty list.
            List<DCouponAbrechnungen> ldca = new List<DCouponAbrechnungen>();
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("exec spGetCouponAbrechnungen", sqlConn))
                {
                    using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            DCouponAbrechnungen dca = new DCouponAbrechnungen();
                            dca.CouponNr = DALH.GetValue<int>(sqlReader, "CouponNr");
                            dca.BelegNr = DALH.GetValue<int>(sqlReader, "BelegNr");
                            ldca.Add(dca);
                        }
                    }
                }
            }
            return ldca;
        }

        #endregion
    }
}
