/*
 * Mirrors a list of coupons, with their codes and contents, into the coupon tables of an Oracle or
 * DB2 target database inside one transaction, and reports success as a bool. InsertUpdateCoupons
 * builds positional-parameter SQL for Coup_Coupon, Coup_CouponCode and Coup_CouponInhalt from
 * column lists and upgrades the schema. Then, within the transaction, it rewrites the
 * CouponingAktiv flag, deletes rows whose DatendienstGuid no longer appears in the input, inserts
 * new rows, updates existing ones, and finally rebuilds Coup_CouponPZN from Coup_Coupon. QueryKeys
 * and QueryKeys2 read the keys already stored, DeleteMultiple removes stale rows one by one, and
 * the AddParams_ methods append values in exactly the order of those column lists. The static
 * DBMgr.DBTYP chosen from the Wawi argument is shared with AddParams_Coupon, and errors go to the
 * optional SchreibeLog delegate and end in a false result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DAL
{
    public static class WawiCouponExport
    {
        /// <summary>
        /// Wawi value that selects the Oracle target with schema daltatro; WAWI_DALTATRO2 selects
        /// DB2 with schema PROKAS.
        /// </summary>
        public const int WAWI_DALTATRO1 = 1;
        public const int WAWI_DALTATRO2 = 2;

        /// <summary>
        /// Schema name used in the Coup_CouponPZN template SQL; it is replaced by the real target
        /// schema before that statement runs.
        /// </summary>
        public const string PELREZO = "PELREZO";
        public const string PROKAS = "PROKAS";
        public const string DALTATRO = "daltatro";
        public const string DOT_PRAEFIX__ = ".Coup_";


        /// <summary>
        /// Stores the error-log delegate in the static SchreibeLog property, so one setting applies
        /// to every later export through this class.
        /// </summary>
        public static void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            WawiCouponExport.SchreibeLog = dlg;
        }

        /// <summary>
        /// When this is null, export errors are not reported anywhere and only the false result of
        /// InsertUpdateCoupons remains; the catch block checks for null before calling it.
        /// </summary>
        public static AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }

        /// <summary>
        /// lst is treated as the complete desired state: coupons stored in the target but missing
        /// from lst are deleted, so passing a partial list removes the rest. Returns true only
        /// after the transaction committed; any exception is logged and yields false.
        /// </summary>
        public static bool InsertUpdateCoupons(List<Coupon> lst, IDbConnection conn, int Wawi, bool bParameterCouponingAktiv, bool bParameterProduktausloesungAktiv)
        {
            try
            {
                //
                // nicht gepostete Coupons rauslöschen
                //
                lst = lst.Where(n => n.DatendienstGuid.HasValue).ToList();

                // For any Wawi value other than the two constants, schema stays empty, DBMgr.DBTYP
                // keeps its previous value, and no schema upgrade call runs below.
                string schema = "";
                if (Wawi == WAWI_DALTATRO1)
                {
                    schema = DALTATRO;
                    // DBTYP is static DBMgr state that AddParams_Coupon reads to decide on DB2
                    // text handling, so it has to be set before any coupon parameters are added.
                    DBMgr.DBTYP = DBMgr.DBType.Oracle;
                }
                else if (Wawi == WAWI_DALTATRO2)
                {
                    schema = PROKAS;
                    DBMgr.DBTYP = DBMgr.DBType.DB2;
                }
                // This column order is the parameter order: the first '?' gets DatendienstGuid and
                // AddParams_Coupon supplies the other 33 in the same sequence, so a column added
                // here needs its AddParam call at the matching position.
                string strCouponCoupon = "DatendienstGuid, PZN, Bezeichnung, Bemerkung, Beschreibung, Mindestabgabe, Preisreduktion, CouponRefund, ArtikelBezeichnung, ArtikelAVP, BeigabePZN, BeigabeBezeichnung, BeigabeWert, BeigabeRefund, BeigabeAVP, BeigabeMwSt, BonusPZN, BonusBezeichnung, BonusPreis, BonusWert, BonusRefund, BonusAVP, Initiator, Abwickler, Von, Bis, BisKulanz, BisAbrechnung, MWSt, ProduktausloesungApo, IstAktivApo, IstDeaktiviertDD, ExportStatus, ExportZaehler";
                string strCouponCouponCode = "DatendienstGuid, CouponDatendienstGuid, Code, Bemerkung";
                string strCouponCouponInhalt = "DatendienstGuid, CouponDatendienstGuid, PZN, Bezeichnung, AVP";
                string strInsert_Coupon = "";
                string strInsert_Update_Coupon = "";
                string strInsert_Coupons = "";
                string strUpdate_Coupons = "";
                // Split leaves a leading space on every name after the first, which SQL ignores.
                // Each pass appends one column and one '?', so the VALUES list always has as many
                // placeholders as there are columns, 34 here.
                foreach (string strP in strCouponCoupon.Split(','))
                {
                    DALFixwerte.AddSeper(ref strInsert_Coupon, strP, ", ");
                    DALFixwerte.AddSeper(ref strInsert_Update_Coupon, "?", ", ");
                }
                strInsert_Coupons = @"INSERT INTO " + schema +
                    @".Coup_Coupon(" + strInsert_Coupon + ") VALUES (" + strInsert_Update_Coupon + ")";
                // Builds the 'column=?' pairs for the UPDATE SET clause; together with the WHERE
                // key, an update takes 35 parameters: the key, the 33 data values, then the key
                // again.
                foreach (string strP in strCouponCoupon.Split(','))
                {
                    DALFixwerte.AddSeper(ref strUpdate_Coupons, strP + "=?", ", ");
                }
                string strInsert_CouponCoupon = "";
                string strInsert_Update_CouponCoupon = "";
                string strInsert_CouponCouponCode = "";
                // Same scheme for codes: four columns give VALUES (?, ?, ?, ?), filled by the
                // code's own key and then by AddParams_CouponCode.
                foreach (string strP in strCouponCouponCode.Split(','))
                {
                    DALFixwerte.AddSeper(ref strInsert_CouponCoupon, strP, ", ");
                    DALFixwerte.AddSeper(ref strInsert_Update_CouponCoupon, "?", ", ");
                }
                strInsert_CouponCouponCode = @"INSERT INTO " + schema +
                    @".Coup_CouponCode(" + strInsert_CouponCoupon + ") VALUES (" + strInsert_Update_CouponCoupon + ")";

                string strInsert_CouponInhaltCoupon = "";
                string strInsert_Update_CouponInhaltCoupon = "";
                string strInsert_CouponInhaltCouponInhalt = "";
                // Contents use five columns; AddParams_CouponInhalt supplies the four that follow
                // the key.
                foreach (string strP in strCouponCouponInhalt.Split(','))
                {
                    DALFixwerte.AddSeper(ref strInsert_CouponInhaltCoupon, strP, ", ");
                    DALFixwerte.AddSeper(ref strInsert_Update_CouponInhaltCoupon, "?", ", ");
                }
                strInsert_CouponInhaltCouponInhalt = @"INSERT INTO " + schema +
                    @".Coup_CouponInhalt(" + strInsert_CouponInhaltCoupon + ") VALUES (" + strInsert_Update_CouponInhaltCoupon + ")";


                string strUpdate_CouponCouponCode = "";
                string strUpdate_CouponInhaltCouponInhalt = "";

                foreach (string strP in strCouponCouponCode.Split(','))
                {
                    DALFixwerte.AddSeper(ref strUpdate_CouponCouponCode, strP + "=?", ", ");
                }
                foreach (string strP in strCouponCouponInhalt.Split(','))
                {
                    DALFixwerte.AddSeper(ref strUpdate_CouponInhaltCouponInhalt, strP + "=?", ", ");
                }

                // The SET list starts with DatendienstGuid, so each UPDATE rewrites the key with
                // its own value; that is why callers bind the key both first and last.
                string strUpdateCoupon = @"UPDATE " + schema + @".Coup_Coupon SET " + strUpdate_Coupons + @" WHERE DatendienstGuid = ?";
                string strUpdateCouponCode = @"UPDATE " + schema + @".Coup_CouponCode SET " + strUpdate_CouponCouponCode + @" WHERE DatendienstGuid = ?";
                string strUpdateCouponInhalt = @"UPDATE " + schema + @".Coup_CouponInhalt SET " + strUpdate_CouponInhaltCouponInhalt + @" WHERE DatendienstGuid = ?";

                // Each delete removes one row by key; DeleteMultiple runs it once per stale key.
                string strDelete_Coupon = @"DELETE FROM " + schema + @".Coup_Coupon WHERE DatendienstGuid = ?";
                string strDelete_CouponCode = @"DELETE FROM " + schema + @".Coup_CouponCode WHERE DatendienstGuid = ?";
                string strDelete_CouponInhalt = @"DELETE FROM " + schema + @".Coup_CouponInhalt WHERE DatendienstGuid = ?";

                // These read what is already stored, so the input can be split into delete, insert
                // and update sets by comparing keys.
                string strQueryKeys_Coupon = @"SELECT DatendienstGuid FROM " + schema + @".Coup_Coupon";
                string strQueryKeys_CouponCode = @"SELECT DatendienstGuid, CouponDatendienstGuid FROM " + schema + @".Coup_CouponCode";
                string strQueryKeys_CouponInhalt = @"SELECT DatendienstGuid, CouponDatendienstGuid FROM " + schema + @".Coup_CouponInhalt";


                // Coup_CouponPZN is emptied completely and rebuilt from Coup_Coupon: one 'Cou' row
                // per coupon PZN, plus 'Bei' and 'Bon' rows for a non-empty BeigabePZN or
                // BonusPZN, with UNION dropping duplicate rows. Example: a coupon with a PZN and a
                // BonusPZN but an empty BeigabePZN yields two rows.
                string strCouponPZN = @"DELETE FROM " + schema + @".Coup_CouponPZN";


                // Coupon-Nr wird mit autoIncrement belegt
                string strCouponPZNInsert = @"
                                        INSERT INTO PELREZO.Coup_CouponPZN(CouponNr, PZN, Art)
                                        SELECT CouponNr, PZN, 'Cou' FROM PELREZO.Coup_Coupon
                                        UNION
                                        SELECT CouponNr, BeigabePZN, 'Bei' FROM PELREZO.Coup_Coupon WHERE BeigabePZN <> '' AND BeigabePZN IS NOT NULL
                                        UNION
                                        SELECT CouponNr, BonusPZN, 'Bon' FROM PELREZO.Coup_Coupon WHERE BonusPZN <> '' AND BonusPZN IS NOT NULL
                                    ";
                // The template names PELREZO; this switches every table to the target's schema
                // (PROKAS for DB2, where DB2Version001 creates them, daltatro for Oracle).
                strCouponPZNInsert = strCouponPZNInsert.Replace(WawiCouponExport.PELREZO, schema);
                strCouponPZNInsert = strCouponPZNInsert.Replace(WawiCouponExport.DOT_PRAEFIX__, WawiCouponExport.DOT_PRAEFIX__);


                // These lists are reused: QueryKeys and QueryKeys2 clear them before filling, so
                // the second QueryKeys call replaces the first result.
                List<string> lstKeys = new List<string>();
                List<DKeyAndParentKey> lstKeysCouponCode = new List<DKeyAndParentKey>();
                List<DKeyAndParentKey> lstKeysCouponInhalt = new List<DKeyAndParentKey>();

                // The schema creation or upgrade call receives only conn, before BeginTransaction,
                // so it is not part of the export transaction.
                if (Wawi == WAWI_DALTATRO1)
                {
                    DBMgr.CreateDB_UpgradeDB(DBMgr.DBType.Oracle, conn);
                }
                else if (Wawi == WAWI_DALTATRO2)
                {
                    DBMgr.CreateDB_UpgradeDB(DBMgr.DBType.DB2, conn);
                }

                // All following writes share this transaction. Commit is reached only when every
                // step succeeded; otherwise the exception leaves through the catch block and the
                // transaction is disposed without Commit.
                using (IDbTransaction st = conn.BeginTransaction())
                {
                    // CouponingAktiv ins Datenbank schreiben
                    string deleteCouponingAktiv = @"DELETE FROM " + schema + @".Coup_CouponingAktiv";
                    // Deleting first and inserting afterwards leaves exactly one flag row, holding
                    // 'T' or 'F' from bParameterCouponingAktiv.
                    string insertCouponingAktiv = @"INSERT INTO " + schema + @".Coup_CouponingAktiv(CouponingAktiv) VALUES (?)";
                    using (IDbCommand cmddb4 = DBMgr.GetCommand(deleteCouponingAktiv, conn, st))
                    {
                        cmddb4.CommandType = System.Data.CommandType.Text;
                        cmddb4.ExecuteNonQuery();
                    }
                    using (IDbCommand cmddb4 = DBMgr.GetCommand(insertCouponingAktiv, conn, st))
                    {
                        cmddb4.CommandType = System.Data.CommandType.Text;
                        DBMgr.AddParam(cmddb4, "?", System.Data.OleDb.OleDbType.Char, System.Data.Odbc.OdbcType.Char, 1,
                            bParameterCouponingAktiv ? "T" : "F");
                        cmddb4.ExecuteNonQuery();
                    }

                    // Keyliste ermitteln zum Löschen, zum Update, zum Insert
                    QueryKeys(conn, st, strQueryKeys_Coupon, lstKeys);
                    // Keys are compared as ordinal strings against DatendienstGuidString, so the
                    // stored form must match exactly. Example: stored {A, B} and input {B, C}
                    // delete A here, insert C next, and then update both B and C.
                    var lstLoeschen = lstKeys.Where(n => !lst.Any(a => a.DatendienstGuidString == n)).ToList();
                    // Löschen
                    DeleteMultiple(conn, st, strDelete_Coupon, lstLoeschen, "Coupon");

                    // Insert Wawi
                    foreach (var coupon in lst.Where(n => !lstKeys.Any(a => a == n.DatendienstGuidString)).ToList())
                    {
                        // The key is bound first, and AddParams_Coupon then fills the remaining 33
                        // columns in column-list order.
                        using (IDbCommand cmddb2 = DBMgr.GetCommand(strInsert_Coupons, conn, st))
                        {
                            cmddb2.CommandType = System.Data.CommandType.Text;
                            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                System.Data.Odbc.OdbcType.VarChar, 36, coupon.DatendienstGuidString);
                            AddParams_Coupon(coupon, cmddb2, bParameterProduktausloesungAktiv);
                            cmddb2.ExecuteNonQuery();
                        }
                    }

                    // Coupon aktualisieren
                    QueryKeys(conn, st, strQueryKeys_Coupon, lstKeys);
                    // Keys are read again after the inserts, so the update set also contains the
                    // coupons just inserted, which get the same values written a second time.
                    foreach (var coupon in lst.Where(n => lstKeys.Any(a => a == n.DatendienstGuidString)).ToList())
                    {
                        using (IDbCommand cmddb2 = DBMgr.GetCommand(strUpdateCoupon, conn, st))
                        {
                            cmddb2.CommandType = System.Data.CommandType.Text;
                            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                System.Data.Odbc.OdbcType.VarChar, 36, coupon.DatendienstGuidString);
                            AddParams_Coupon(coupon, cmddb2, bParameterProduktausloesungAktiv);
                            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                System.Data.Odbc.OdbcType.VarChar, 36, coupon.DatendienstGuidString);
                            // iC is the affected row count, logged for each update; 0 would mean
                            // that no row carried this key.
                            int iC = cmddb2.ExecuteNonQuery();
                            Logging.WriteMessage("DALTATRO2.InsertCoupons", "Update existing " + coupon.DatendienstGuidString + ", " + iC.ToString());
                        }
                    }

                    {
                        // Keyliste ermitteln zum Löschen, zum Update, zum Insert
                        QueryKeys2(conn, st, strQueryKeys_CouponCode, lstKeysCouponCode);
                        QueryKeys2(conn, st, strQueryKeys_CouponInhalt, lstKeysCouponInhalt);

                        List<CouponCode> lstCouponCodes = new List<CouponCode>();
                        List<CouponInhalt> lstCouponInhalt = new List<CouponInhalt>();
                        // Children come only from coupons still in lst, so the codes and contents
                        // of coupons deleted above are missing here and their rows fall into the
                        // delete set next. Children without DatendienstGuid are skipped and never
                        // written.
                        lst.ForEach(n => lstCouponCodes.AddRange(n.CouponCode.Where(m => m.DatendienstGuid != null).ToList()));
                        lst.ForEach(n => lstCouponInhalt.AddRange(n.CouponInhalt.Where(m => m.DatendienstGuid != null).ToList()));

                        // zu löschende Coupons
                        List<DKeyAndParentKey> lstKeyCouponCodes = lstKeysCouponCode.Where(n => !lstCouponCodes.Any(a => a.DatendienstGuidString == n.DatendienstGuid)).ToList();
                        List<DKeyAndParentKey> lstKeyCouponInhalt = lstKeysCouponInhalt.Where(n => !lstCouponInhalt.Any(a => a.DatendienstGuidString == n.DatendienstGuid)).ToList();
                        DeleteMultiple(conn, st, strDelete_CouponCode, lstKeyCouponCodes.Select(n => n.DatendienstGuid).ToList(), "CouponCode");
                        DeleteMultiple(conn, st, strDelete_CouponInhalt, lstKeyCouponInhalt.Select(n => n.DatendienstGuid).ToList(), "CouponInhalt");

                        // CouponCodes aktualisieren
                        foreach (var couponCode in lstCouponCodes.Where(n => lstKeysCouponCode.Any(a => a.DatendienstGuid == n.DatendienstGuidString)).ToList())
                        {
                            // The binding order is key, parent key, Code, Bemerkung, key, which
                            // matches the four SET columns plus the WHERE placeholder.
                            using (IDbCommand cmddb2 = DBMgr.GetCommand(strUpdateCouponCode, conn, st))
                            {
                                cmddb2.CommandType = System.Data.CommandType.Text;
                                DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                    System.Data.Odbc.OdbcType.VarChar, 36, couponCode.DatendienstGuidString);
                                AddParams_CouponCode(couponCode, cmddb2);
                                DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                    System.Data.Odbc.OdbcType.VarChar, 36, couponCode.DatendienstGuidString);
                                int iC = cmddb2.ExecuteNonQuery();
                                Logging.WriteMessage("DALTATRO2.InsertCoupons.CouponCode", "Update existing " + couponCode.DatendienstGuidString + ", " + iC.ToString());
                            }
                        }
                        // CouponInhalt aktualisieren
                        foreach (var couponInhalt in lstCouponInhalt.Where(n => lstKeysCouponInhalt.Any(a => a.DatendienstGuid == n.DatendienstGuidString)).ToList())
                        {
                            // Contents follow the same order: key, parent key, PZN, Bezeichnung,
                            // AVP, then the key again for WHERE.
                            using (IDbCommand cmddb2 = DBMgr.GetCommand(strUpdateCouponInhalt, conn, st))
                            {
                                cmddb2.CommandType = System.Data.CommandType.Text;
                                DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                    System.Data.Odbc.OdbcType.VarChar, 36, couponInhalt.DatendienstGuidString);
                                AddParams_CouponInhalt(couponInhalt, cmddb2);
                                DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                    System.Data.Odbc.OdbcType.VarChar, 36, couponInhalt.DatendienstGuidString);
                                int iC = cmddb2.ExecuteNonQuery();
                                Logging.WriteMessage("DALTATRO2.InsertCoupons.CouponInhalt", "Update existing " + couponInhalt.DatendienstGuidString + ", " + iC.ToString());
                            }
                        }

                        // New children are those whose key is not stored yet; they are inserted
                        // after the updates, so each of them is written only once.
                        List<CouponCode> lstInsert_CouponCodes = lstCouponCodes.Where(n => !lstKeysCouponCode.Any(a => a.DatendienstGuid == n.DatendienstGuidString)).ToList();
                        List<CouponInhalt> lstInsert_CouponInhalt = lstCouponInhalt.Where(n => !lstKeysCouponInhalt.Any(a => a.DatendienstGuid == n.DatendienstGuidString)).ToList();
                        // neue CouponCodes anhängen
                        foreach (var couponCode in lstInsert_CouponCodes)
                        {
                            using (IDbCommand cmddb2 = DBMgr.GetCommand(strInsert_CouponCouponCode, conn, st))
                            {
                                cmddb2.CommandType = System.Data.CommandType.Text;
                                DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                    System.Data.Odbc.OdbcType.VarChar, 36, couponCode.DatendienstGuidString);
                                AddParams_CouponCode(couponCode, cmddb2);
                                cmddb2.ExecuteNonQuery();
                            }
                        }
                        // neue CouponInhalt anhängen
                        foreach (var couponInhalt in lstInsert_CouponInhalt)
                        {
                            using (IDbCommand cmddb2 = DBMgr.GetCommand(strInsert_CouponInhaltCouponInhalt, conn, st))
                            {
                                cmddb2.CommandType = System.Data.CommandType.Text;
                                DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                                    System.Data.Odbc.OdbcType.VarChar, 36, couponInhalt.DatendienstGuidString);
                                AddParams_CouponInhalt(couponInhalt, cmddb2);
                                cmddb2.ExecuteNonQuery();
                            }
                        }
                    }
                    // Coupon-PZN kopieren
                    using (IDbCommand cmddb2 = DBMgr.GetCommand(strCouponPZN, conn, st))
                    {
                        cmddb2.CommandType = System.Data.CommandType.Text;
                        cmddb2.ExecuteNonQuery();
                    }
                    using (IDbCommand cmddb2 = DBMgr.GetCommand(strCouponPZNInsert, conn, st))
                    {
                        cmddb2.CommandType = System.Data.CommandType.Text;
                        cmddb2.ExecuteNonQuery();
                    }

                    st.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception ends here, whether from building SQL, the schema upgrade or a
                // single statement; ToString passes the full exception text, including the stack
                // trace, to the log.
                if (SchreibeLog != null)
                {
                    SchreibeLog("DALTATRO2.InsertCoupons.Error: " + ex.ToString());
                }
                return false;
            }
        }

        /// <summary>
        /// Issues one DELETE per key within st and logs each as 'Delete' plus art plus the key,
        /// with no separator between them. An empty list runs nothing.
        /// </summary>
        private static void DeleteMultiple(IDbConnection conn, IDbTransaction st, string queryDelete, List<string> lst2Delete, string art)
        {
            foreach (var del in lst2Delete)
            {
                using (IDbCommand cmddb2 = DBMgr.GetCommand(queryDelete, conn, st))
                {
                    cmddb2.Transaction = st;
                    cmddb2.CommandType = System.Data.CommandType.Text;
                    DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar,
                        System.Data.Odbc.OdbcType.VarChar, 36, del);
                    cmddb2.ExecuteNonQuery();
                    Logging.WriteMessage("DALTATRO2.InsertCoupons", "Delete " + art + del);
                }
            }
        }

        /// <summary>
        /// Clears lstKeys first and then fills it with every stored DatendienstGuid, so the list
        /// always reflects only the latest read.
        /// </summary>
        private static void QueryKeys(IDbConnection conn, IDbTransaction st, string queryKeys, List<string> lstKeys)
        {
            lstKeys.Clear();
            using (IDbCommand cmddb2 = DBMgr.GetCommand(queryKeys, conn, st))
            {
                cmddb2.CommandType = System.Data.CommandType.Text;
                using (IDataReader reader = cmddb2.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        lstKeys.Add(reader.GetValue<string>("DatendienstGuid"));
                    }
                }
            }
        }
        /// <summary>
        /// Reads each stored child row's own key and its CouponDatendienstGuid; st is assigned
        /// after creation, so the read runs inside the export transaction and sees its uncommitted
        /// changes.
        /// </summary>
        private static void QueryKeys2(IDbConnection conn, IDbTransaction st, string queryKeys, List<DKeyAndParentKey> lstKeys)
        {
            lstKeys.Clear();
            using (IDbCommand cmddb2 = DBMgr.GetCommand(queryKeys, conn, null))
            {
                cmddb2.Transaction = st;
                cmddb2.CommandType = System.Data.CommandType.Text;
                using (IDataReader reader = cmddb2.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        lstKeys.Add(new DKeyAndParentKey()
                        {
                            DatendienstGuid = reader.GetValue<string>("DatendienstGuid"),
                            ParentDatendienstGuid = reader.GetValue<string>("CouponDatendienstGuid")
                        });
                    }
                }
            }
        }


        /// <summary>
        /// One stored child row: its own key plus the coupon key read from CouponDatendienstGuid;
        /// the matching in InsertUpdateCoupons compares DatendienstGuid.
        /// </summary>
        public class DKeyAndParentKey
        {
            public string DatendienstGuid { get; set; }
            public string ParentDatendienstGuid { get; set; }
        }

        // Coupon-Nr wird mit autoIncrement belegt
        private static void AddParams_Coupon(Coupon coupon, IDbCommand cmddb2, bool bParameterProduktausloesungAktiv)
        {
            // Appends the 33 values that follow the key, in Coupon column-list order; callers bind
            // the key before these and, for updates, once more after them. The three free texts
            // are copied into locals so that they can be adjusted for DB2.
            string sBezeichnung = coupon.Bezeichnung;
            string sBemerkung = coupon.Bemerkung;
            string sBeschreibung = coupon.Beschreibung;

            // On DB2 only, '€' becomes 'EUR', and TopChars is then applied with the parameter
            // sizes 250, 250 and 1000; because the replacement comes first, the longer 'EUR'
            // counts toward the limit. Example: 'Rabatt 2 €' is sent as 'Rabatt 2 EUR'. On Oracle
            // these texts pass unchanged.
            if (DBMgr.DBTYP == DBMgr.DBType.DB2)
            {
                if (sBezeichnung != null)
                {
                    sBezeichnung = sBezeichnung.Replace("€", "EUR");
                    sBezeichnung = sBezeichnung.TopChars(250);
                }
                if (sBemerkung != null)
                {
                    sBemerkung = sBemerkung.Replace("€", "EUR");
                    sBemerkung = sBemerkung.TopChars(250);
                }
                if (sBeschreibung != null)
                {
                    sBeschreibung = sBeschreibung.Replace("€", "EUR");
                    sBeschreibung = sBeschreibung.TopChars(1000);
                }

            }


            // Null references become DBNull.Value, so the column receives SQL NULL; the number
            // passed before the value is the parameter size, for example 8 for PZN fields and 10
            // for decimal amounts.
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                8, coupon.PZN == null ? (object)DBNull.Value : coupon.PZN);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, sBezeichnung == null ? (object)DBNull.Value : sBezeichnung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, sBemerkung == null ? (object)DBNull.Value : sBemerkung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                1000, sBeschreibung == null ? (object)DBNull.Value : sBeschreibung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Integer, System.Data.Odbc.OdbcType.Int,
                coupon.Mindestabgabe);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.Preisreduktion == null ? (object)DBNull.Value : coupon.Preisreduktion);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.CouponRefund == null ? (object)DBNull.Value : coupon.CouponRefund);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, coupon.ArtikelBezeichnung == null ? (object)DBNull.Value : coupon.ArtikelBezeichnung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.ArtikelAVP == null ? (object)DBNull.Value : coupon.ArtikelAVP);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                8, coupon.BeigabePZN == null ? (object)DBNull.Value : coupon.BeigabePZN);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, coupon.BeigabeBezeichnung == null ? (object)DBNull.Value : coupon.BeigabeBezeichnung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.BeigabeWert == null ? (object)DBNull.Value : coupon.BeigabeWert);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.BeigabeRefund == null ? (object)DBNull.Value : coupon.BeigabeRefund);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.BeigabeAVP == null ? (object)DBNull.Value : coupon.BeigabeAVP);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.BeigabeMwSt == null ? (object)DBNull.Value : coupon.BeigabeMwSt);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                8, coupon.BonusPZN == null ? (object)DBNull.Value : coupon.BonusPZN);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, coupon.BonusBezeichnung == null ? (object)DBNull.Value : coupon.BonusBezeichnung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.BonusPreis == null ? (object)DBNull.Value : coupon.BonusPreis);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.BonusWert == null ? (object)DBNull.Value : coupon.BonusWert);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.BonusRefund == null ? (object)DBNull.Value : coupon.BonusRefund);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, coupon.BonusAVP == null ? (object)DBNull.Value : coupon.BonusAVP);
            // Loads the referenced Initiator and Abwickler before their Bezeichnung is read for
            // the next two parameters.
            DALExtension.EnsureLoad(coupon.InitiatorReference);
            DALExtension.EnsureLoad(coupon.AbwicklerReference);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, coupon.Initiator.Bezeichnung == null ? (object)DBNull.Value : coupon.Initiator.Bezeichnung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, coupon.Abwickler.Bezeichnung == null ? (object)DBNull.Value : coupon.Abwickler.Bezeichnung);
            // Von, Bis and BisAbrechnung are passed as they are, while BisKulanz maps null to
            // DBNull.Value.
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Date, System.Data.Odbc.OdbcType.Date,
                coupon.Von);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Date, System.Data.Odbc.OdbcType.Date,
                coupon.Bis);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Date, System.Data.Odbc.OdbcType.Date,
                coupon.BisKulanz == null ? (object)DBNull.Value : coupon.BisKulanz);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Date, System.Data.Odbc.OdbcType.Date,
                coupon.BisAbrechnung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                5, coupon.MWSt);
            // The value is true only when both the coupon's flag and the caller's
            // bParameterProduktausloesungAktiv are true; for example, a coupon flag of true with a
            // parameter of false sends false.
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Char, System.Data.Odbc.OdbcType.Char,
                1, (coupon.ProduktausloesungApo && bParameterProduktausloesungAktiv));
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Char, System.Data.Odbc.OdbcType.Char,
                1, coupon.IstAktivApo);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Char, System.Data.Odbc.OdbcType.Char,
                1, coupon.IstDeaktiviertDD);
            // ExportStatus and ExportZaehler come last, matching the end of the column list.
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Integer, System.Data.Odbc.OdbcType.Int,
                coupon.ExportStatus);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Integer, System.Data.Odbc.OdbcType.Int,
                coupon.ExportZaehler);


        }

        /// <summary>
        /// Binds the three code columns after the key: the parent coupon's key as
        /// CouponDatendienstGuid, then Code with size 1000 and Bemerkung with size 250.
        /// couponcode.Coupon is dereferenced here to read that key.
        /// </summary>
        private static void AddParams_CouponCode(CouponCode couponcode, IDbCommand cmddb2)
        {
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                36, couponcode.Coupon.DatendienstGuidString == null ? (object)DBNull.Value : couponcode.Coupon.DatendienstGuidString);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                1000, couponcode.Code == null ? (object)DBNull.Value : couponcode.Code);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, couponcode.Bemerkung == null ? (object)DBNull.Value : couponcode.Bemerkung);
        }

        /// <summary>
        /// Binds the four content columns after the key: the parent coupon's key, then PZN with
        /// size 8, Bezeichnung with size 250 and AVP as a decimal, with null values sent as
        /// DBNull.Value.
        /// </summary>
        private static void AddParams_CouponInhalt(CouponInhalt couponinhalt, IDbCommand cmddb2)
        {
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                36, couponinhalt.Coupon.DatendienstGuidString == null ? (object)DBNull.Value : couponinhalt.Coupon.DatendienstGuidString);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                8, couponinhalt.PZN == null ? (object)DBNull.Value : couponinhalt.PZN);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.VarChar, System.Data.Odbc.OdbcType.VarChar,
                250, couponinhalt.Bezeichnung == null ? (object)DBNull.Value : couponinhalt.Bezeichnung);
            DBMgr.AddParam(cmddb2, "?", System.Data.OleDb.OleDbType.Decimal, System.Data.Odbc.OdbcType.Decimal,
                10, couponinhalt.AVP == null ? (object)DBNull.Value : couponinhalt.AVP);
        }
    }
}
