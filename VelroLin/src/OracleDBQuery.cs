using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using DAL;

namespace VelroLin
{
    /// <summary>
    /// Oracle access of the helper: one OLE DB connection per call to the TNS alias given on the
    /// command line, logged in with the Windows account (OS authentication), values bound as
    /// positional "?" parameters.
    /// </summary>
    internal static class OracleDB
    {
        /// <summary>
        /// The caller disposes the returned connection. Open throws when the alias cannot be
        /// reached. Only Text and GetBestMandant catch that.
        /// </summary>
        internal static OleDbConnection Open(string tns)
        {
            var conn = new OleDbConnection("Provider=OraOLEDB.Oracle;Data Source=" + tns + ";OSAuthent=1;");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// OLE DB binds "?" by position, not by name, so values must follow the order of the
        /// placeholders in sql. A null value is sent as DBNull.
        /// </summary>
        internal static OleDbCommand Command(OleDbConnection conn, string sql, IEnumerable<object> values)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var value in values)
                cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Diagnostics for the log: the rows of a query as a text table, or the error text.
        /// </summary>
        internal static string Text(string tns, string title, string sql, string[] columns, params object[] values)
        {
            // Every failure, including connecting, is returned as text rather than thrown, so
            // diagnostic calls never abort the caller.
            try
            {
                using (var conn = Open(tns))
                using (var cmd = Command(conn, sql, values))
                using (var rdr = cmd.ExecuteReader())
                    return title + " [" + tns + "]\r\n" + QueryFormatter.FormatQuery(rdr, columns, columns);
            }
            catch (Exception ex)
            {
                return title + " [" + tns + "]: " + ex.Message;
            }
        }

        /// <summary>
        /// "?, ?, ?" for an IN list of the given length (at least one placeholder).
        /// </summary>
        internal static string Placeholders(int count)
        {
            // Math.Max avoids emitting "IN ()", which Oracle rejects. For example, 3 gives "?, ?,
            // ?". The query methods return before binding an empty list.
            return string.Join(", ", Enumerable.Repeat("?", Math.Max(count, 1)));
        }

        /// <summary>
        /// Coupon, bonus and give-away PZN together with the product PZNs, padded as the coupons
        /// store them.
        /// </summary>
        internal static List<string> AllPZN(string coupon, string bonus, string beigabe, List<string> produkte)
        {
            // Blank entries are dropped. Duplicates are removed after padding, so two spellings
            // that pad to the same PZN are bound once. The count sets the number of placeholders.
            return new[] { coupon, bonus, beigabe }.Concat(produkte ?? new List<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => Coupon.PadPZN(p)).Distinct().ToList();
        }

        /// <summary>
        /// A NULL column yields default(T): 0 for decimal, null for string, DateTime.MinValue for
        /// DateTime. Convert.ChangeType throws on values it cannot convert.
        /// </summary>
        internal static T Get<T>(IDataRecord rdr, string column)
        {
            object value = rdr[column];
            if (value == null || value is DBNull)
                return default(T);
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }

    /// <summary>
    /// Queries against the AVS Oracle schema (receipt heads AVS_BEL_K, receipt lines AVS_BEL_P,
    /// products AVS_PROD), one client (Mandant) per pharmacy.
    /// </summary>
    public static class AVSDBQuery
    {
        /// <summary>
        /// The client with the most receipts; -1 when none can be read.
        /// </summary>
        public static int GetBestMandant(string tns)
        {
            try
            {
                // ROWNUM applies after the inner ORDER BY, so the client with the highest count is
                // returned. On a tie any one of them may come back.
                using (var conn = OracleDB.Open(tns))
                using (var cmd = OracleDB.Command(conn, "SELECT MANDANT_ID FROM (SELECT MANDANT_ID, COUNT(*) ANZAHL FROM AVS_BEL_K GROUP BY MANDANT_ID ORDER BY ANZAHL DESC) WHERE ROWNUM = 1", new object[0]))
                {
                    object result = cmd.ExecuteScalar();
                    // An empty table gives the same -1 as an error.
                    return result == null || result is DBNull ? -1 : Convert.ToInt32(result);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteMessage("AVSDBQuery.GetBestMandant", ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Receipt lines of the client in the date range whose product is one of the coupon's PZNs.
        /// OUT_Data is always set.
        /// </summary>
        public static void GetRezeptPositionen(AVSDBParamData data)
        {
            // Set before the early return, so callers always get a list.
            data.OUT_Data = new List<AVSDBLineData>();
            var pzns = OracleDB.AllPZN(data.IN_PZN_Coupon, data.IN_PZN_Bonus, data.IN_PZN_Beigabe, data.IN_PZN_Produkte);
            // Without a PZN there is nothing to match, and no query is sent.
            if (pzns.Count == 0)
                return;
            string sql = @"SELECT K.BEL_ID, K.BEL_NR, K.BEL_DATUM, P.POS_NR, P.MENGE, PR.PZN, PR.PACKUNGSMENGE
                             FROM AVS_BEL_K K
                             INNER JOIN AVS_BEL_P P ON P.BEL_ID = K.BEL_ID
                             INNER JOIN AVS_PROD PR ON PR.PROD_ID = P.PROD_ID
                            WHERE K.MANDANT_ID = ? AND K.BEL_DATUM BETWEEN ? AND ?
                              AND PR.PZN IN (" + OracleDB.Placeholders(pzns.Count) + ")";
            // Must follow the placeholder order: client, from, to, then the PZNs.
            var values = new List<object> { data.IN_Mandant_ID, data.IN_DateVon, data.IN_DateBis };
            values.AddRange(pzns);
            using (var conn = OracleDB.Open(data.IN_TNS))
            using (var cmd = OracleDB.Command(conn, sql, values))
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    // Errors here are not caught and reach the caller, unlike in the diagnostic
                    // queries.
                    decimal menge = OracleDB.Get<decimal>(rdr, "MENGE");
                    // A NULL or zero pack size reads as 0, which keeps MengeStueck equal to Menge.
                    decimal packung = OracleDB.Get<decimal>(rdr, "PACKUNGSMENGE");
                    data.OUT_Data.Add(new AVSDBLineData
                    {
                        Datum = OracleDB.Get<DateTime>(rdr, "BEL_DATUM"),
                        PZN = OracleDB.Get<string>(rdr, "PZN"),
                        Menge = menge,
                        MengeStueck = packung > 0 ? menge * packung : menge,
                        VorgangNr = OracleDB.Get<string>(rdr, "BEL_ID"),
                        VorgangNrPrintable = OracleDB.Get<string>(rdr, "BEL_NR"),
                        VorgangPosNr = OracleDB.Get<string>(rdr, "POS_NR")
                    });
                }
            }
        }

        public static string GetTableColumnDetails(string tns, string table)
        {
            return OracleDB.Text(tns, "Spalten " + table, "SELECT OWNER, COLUMN_NAME, DATA_TYPE, DATA_LENGTH, NULLABLE FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = ? ORDER BY OWNER, COLUMN_ID",
                new[] { "OWNER", "COLUMN_NAME", "DATA_TYPE", "DATA_LENGTH", "NULLABLE" }, table);
        }

        public static string GetMandantInformationen(string tns)
        {
            return OracleDB.Text(tns, "Mandanten", "SELECT MANDANT_ID, MIN(BEL_DATUM) ERSTER_BELEG, MAX(BEL_DATUM) LETZTER_BELEG FROM AVS_BEL_K GROUP BY MANDANT_ID ORDER BY MANDANT_ID",
                new[] { "MANDANT_ID", "ERSTER_BELEG", "LETZTER_BELEG" });
        }

        public static string GetMandantUsage(string tns)
        {
            // The one-year window is computed from local time at the moment of the call.
            return OracleDB.Text(tns, "Mandantennutzung (letztes Jahr)", "SELECT MANDANT_ID, COUNT(*) ANZAHL FROM AVS_BEL_K WHERE BEL_DATUM >= ? GROUP BY MANDANT_ID ORDER BY ANZAHL DESC",
                new[] { "MANDANT_ID", "ANZAHL" }, DateTime.Now.AddYears(-1));
        }

        public static string GetSchemaOverview(string tns)
        {
            return OracleDB.Text(tns, "Schema", "SELECT OWNER, TABLE_NAME, NUM_ROWS FROM ALL_TABLES WHERE TABLE_NAME LIKE 'AVS%' ORDER BY OWNER, TABLE_NAME",
                new[] { "OWNER", "TABLE_NAME", "NUM_ROWS" });
        }

        public static string GetOracleInfos(string tns)
        {
            return OracleDB.Text(tns, "Oracle", "SELECT BANNER FROM V$VERSION", new[] { "BANNER" });
        }
    }

    /// <summary>
    /// Queries against the AIT.1 Oracle schema: sales lines (Geschäftsfälle GF_KOPF/GF_POS),
    /// the wholesaler's order login (LIEFERANT) and the cash-register drivers (IODRIVERS).
    /// </summary>
    public static class DALTATRO1DBQuery
    {
        /// <summary>
        /// The LEFT OUTER JOIN keeps drivers without CONNECTEDTO, and their CONNECTEDTO_ columns
        /// read as null. The pattern is bound, so one SQL text serves GetIODrivers and the debug
        /// output.
        /// </summary>
        const string IODRIVERS_SQL = @"SELECT D.DRIVER, D.CLID, D.SPEED, D.DATABITS, D.PARITY, D.STOPBITS, D.HANDSHAKE,
                                              C.NODE CONNECTEDTO_NODE, C.DRIVER CONNECTEDTO_DRIVER, C.CLID CONNECTEDTO_CLID
                                         FROM IODRIVERS D LEFT OUTER JOIN IODRIVERS C ON C.CLID = D.CONNECTEDTO
                                        WHERE UPPER(D.DRIVER) LIKE ?";
        /// <summary>
        /// Upper case, because the query compares against UPPER(D.DRIVER).
        /// </summary>
        const string SCANNER = "%SCANNER%";

        public static DALTATRO1DBStammData GetStammdaten(string tns)
        {
            // Only the first matching supplier row is used. Returns null when none matches.
            using (var conn = OracleDB.Open(tns))
            using (var cmd = OracleDB.Command(conn, "SELECT IDF, BESTELLUSER, BESTELLKENNWORT FROM LIEFERANT WHERE UPPER(NAME) LIKE ?", new object[] { "HERBA%" }))
            using (var rdr = cmd.ExecuteReader())
            {
                if (!rdr.Read())
                    return null;
                return new DALTATRO1DBStammData
                {
                    IDF = OracleDB.Get<string>(rdr, "IDF"),
                    User = OracleDB.Get<string>(rdr, "BESTELLUSER"),
                    Password = OracleDB.Get<string>(rdr, "BESTELLKENNWORT")
                };
            }
        }

        public static string GetIODrivers_Debug(string tns)
        {
            return OracleDB.Text(tns, "IODRIVERS", IODRIVERS_SQL,
                new[] { "DRIVER", "CLID", "SPEED", "DATABITS", "PARITY", "STOPBITS", "HANDSHAKE", "CONNECTEDTO_NODE", "CONNECTEDTO_DRIVER", "CONNECTEDTO_CLID" }, SCANNER);
        }

        public static DALTATRO1DBIODrivers GetIODrivers(string tns)
        {
            using (var conn = OracleDB.Open(tns))
            using (var cmd = OracleDB.Command(conn, IODRIVERS_SQL, new object[] { SCANNER }))
            using (var rdr = cmd.ExecuteReader())
            {
                // Only the first scanner row is returned, in whatever order Oracle delivers.
                // Returns null when none matches.
                if (!rdr.Read())
                    return null;
                // ConnectedTo_CLID is read as text although CLID is a number. Convert.ChangeType
                // turns the number into its string form.
                return new DALTATRO1DBIODrivers
                {
                    Driver = OracleDB.Get<string>(rdr, "DRIVER"),
                    CLID = OracleDB.Get<decimal>(rdr, "CLID"),
                    Speed = OracleDB.Get<decimal>(rdr, "SPEED"),
                    Databits = OracleDB.Get<decimal>(rdr, "DATABITS"),
                    Parity = OracleDB.Get<decimal>(rdr, "PARITY"),
                    Stopbits = OracleDB.Get<decimal>(rdr, "STOPBITS"),
                    Handshake = OracleDB.Get<decimal>(rdr, "HANDSHAKE"),
                    ConnectedTo_Node = OracleDB.Get<string>(rdr, "CONNECTEDTO_NODE"),
                    ConnectedTo_Driver = OracleDB.Get<string>(rdr, "CONNECTEDTO_DRIVER"),
                    ConnectedTo_CLID = OracleDB.Get<string>(rdr, "CONNECTEDTO_CLID")
                };
            }
        }

        /// <summary>
        /// Sales lines in the date range whose article is one of the coupon's PZNs. OUT_Data is
        /// always set.
        /// </summary>
        public static void GetWawiPositionen(DALTATRO1DBParamData data)
        {
            // Set before the early return, so callers always get a list.
            data.OUT_Data = new List<DALTATRO1DBLineData>();
            var pzns = OracleDB.AllPZN(data.IN_PZN_Coupon, data.IN_PZN_Bonus, data.IN_PZN_Beigabe, data.IN_PZN_Produkte);
            if (pzns.Count == 0)
                return;
            // The join matches on NODE as well as GFNR, because a GFNR alone is read together with
            // its node.
            string sql = @"SELECT K.GFART, K.NODE, K.GFNR, K.DATUM, P.POSNR, P.PZN, P.MENGE, P.MENGE_STUECK
                             FROM GF_KOPF K INNER JOIN GF_POS P ON P.GFNR = K.GFNR AND P.NODE = K.NODE
                            WHERE K.DATUM BETWEEN ? AND ?
                              AND P.PZN IN (" + OracleDB.Placeholders(pzns.Count) + ")";
            var values = new List<object> { data.IN_DateVon, data.IN_DateBis };
            values.AddRange(pzns);
            using (var conn = OracleDB.Open(data.IN_TNS))
            using (var cmd = OracleDB.Command(conn, sql, values))
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    var line = new DALTATRO1DBLineData
                    {
                        GFArt = OracleDB.Get<string>(rdr, "GFART"),
                        Node = OracleDB.Get<string>(rdr, "NODE"),
                        GFNr = OracleDB.Get<string>(rdr, "GFNR"),
                        Datum = OracleDB.Get<DateTime>(rdr, "DATUM"),
                        PZN = OracleDB.Get<string>(rdr, "PZN"),
                        Menge = OracleDB.Get<decimal>(rdr, "MENGE"),
                        MengeStueck = OracleDB.Get<decimal>(rdr, "MENGE_STUECK"),
                        VorgangPosNr = OracleDB.Get<string>(rdr, "POSNR")
                    };
                    // Node and GFNr together identify the sale, e.g. node "2" and number "1234"
                    // give "2-1234".
                    line.VorgangNr = line.Node + "-" + line.GFNr;
                    line.VorgangNrPrintable = line.GFArt + " " + line.GFNr;
                    data.OUT_Data.Add(line);
                }
            }
        }

        /// <summary>
        /// Writes the coupons into the Coup_ tables of the AIT.1 database.
        /// </summary>
        public static bool SyncWawi(string tns, List<Coupon> coupons, bool couponingAktiv, bool produktausloesungAktiv)
        {
            // The connection is disposed after the export, whatever InsertUpdateCoupons returns or
            // throws.
            using (var conn = OracleDB.Open(tns))
                return WawiCouponExport.InsertUpdateCoupons(coupons, conn, WawiCouponExport.WAWI_DALTATRO1, couponingAktiv, produktausloesungAktiv);
        }
    }
}
