/*
 * Connects over OLE DB to a database with the PROKAS schema and serves three jobs behind
 * IAnyConnection: reading master data (an IDF number plus a user and password kept as partner
 * fields), reading sale positions for a set of PZNs and a date range, and passing coupons to
 * WawiCouponExport for syncing. Init must run first, because it opens the connection that
 * GetOleDbCommand binds each command to and that SyncWawi passes on. DeInit or Dispose closes that
 * connection and sets it to null. TestAIT2 opens and closes a throwaway instance and keeps its
 * outcome in static fields shared by all instances, and optional log text goes through the
 * SchreibeLog delegate.
 */
using DAL.WaWi;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.OleDb;

namespace DAL
{
    /// <summary>
    /// Owns one OleDbConnection per instance; every query and the coupon export run on it, so an
    /// instance is usable only between Init and DeInit.
    /// </summary>
    public class AIT2Connection : IAnyConnection, IDisposable
    {
        #region TEST

        /// <summary>
        /// Returns the cached outcome once a test has been recorded. Otherwise it opens and closes
        /// a fresh connection: success is cached as true, but a failure is cached as false only
        /// when the exception is an InvalidOperationException. Any other exception returns false
        /// without caching, so the next call tries again.
        /// </summary>
        public static bool TestAIT2()
        {
            if (Tested)
                return TestResult;

            // A separate instance is used so the test never touches the connection of an instance
            // in use elsewhere.
            AIT2Connection conn = new AIT2Connection();
            try
            {
                conn.Init();
                conn.DeInit();
                Tested = true;
                TestResult = true;
                return true;
            }
            catch(Exception ex)
            {
                // The full exception text, stack trace included, goes to the log before the
                // cleanup, so it is kept even if disposing throws.
                Logging.WriteMessage(
                    "AIT2Connection.TestAIT2",
                    "Fehler beim Testen der AIT2-Verbindung.\r\n" + ex.ToString());
                // Dispose runs DeInit, which closes the connection Init may already have replaced
                // and opened; any error from that is swallowed so the original failure decides the
                // result.
                try
                {
                    conn.Dispose();
                }
                catch { }
                // Only this exception type marks the test as finished; other errors leave Tested
                // false.
                if (ex is InvalidOperationException)
                {
                    TestResult = false;
                    Tested = true;
                }
                return false;
            }
        }

        public static object AIT2_lck = new object();
        /// <summary>
        /// Static, so one test result covers every instance for the life of the process.
        /// </summary>
        private static bool Tested = false;
        private static bool TestResult = false;

        #endregion TEST

        #region Connection-lifecycle

        /// <summary>
        /// Starts as an unconfigured connection; Init replaces it with a configured one, and DeInit
        /// leaves it null.
        /// </summary>
        private OleDbConnection _conn = new OleDbConnection();
		
        public AIT2Connection()
        {
        }

        /// <summary>
        /// Builds the connection string for the OLE DB provider, with DB2CODEPAGE=437 for character
        /// conversion, and opens it at once. Any open failure propagates to the caller, which is
        /// what TestAIT2 relies on.
        /// </summary>
        public void Init()
        {
            string sPasswd = "password";
            string sDBName = "<DB_CREDENTIAL>";
            string sUser = "user";
            _conn = new OleDbConnection("Provider=IBMDADB2;Data Source=PROKAS2;" + sUser + " ID=" + sDBName + ";" + sPasswd + "=" + sDBName + ";DB2CODEPAGE=437");

            _conn.Open();
        }

		#endregion Connection-lifecycle

        #region Delegates

        /// <summary>
        /// Receives log lines from GetPositionData; while it is null, nothing is logged.
        /// </summary>
        public AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }
        public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            this.SchreibeLog = dlg;
        }

		#endregion Delegates

        #region Stammdaten

        /// <summary>
        /// Reads fields 127 and 128 for business partners that have a field 127 ending in APPUSER
        /// and a supplier record whose name matches the query's prefix pattern. Each row also
        /// carries the single master value stored under DAFU_NR. The first partner with both fields
        /// supplies User (field 127) and Password (field 128). If no partner has both, those two
        /// stay as the new AIT2StammData left them.
        /// </summary>
        public DAL.WaWi.AnyStammData GetStammdaten()
        {
            AIT2StammData Data = new AIT2StammData();
            string sql = @"
                        SELECT GP_Nr, GP_Feld_Nr, GP_Feld_Wert, (SELECT Stamm_Wert FROM PROKAS.E_Stamm WHERE Stamm_Kurz = 'DAFU_NR') IDF
                                FROM PROKAS.B_GP_Feld F
                                WHERE GP_Feld_Nr IN (127, 128)
		                          AND EXISTS (SELECT * 
                                                 FROM PROKAS.B_GP_Feld F2
                                                WHERE F2.GP_Feld_Nr = 127 
                                                  AND UPPER(F2.GP_Feld_Wert) LIKE '%APPUSER'
                                                  AND F2.GP_Nr = F.GP_Nr) 
                                  AND EXISTS (SELECT * 
                                                FROM PROKAS.E_GP GP 
                                                    INNER JOIN PROKAS.E_GP_Lft_Spez GP_Spez ON GP.GP_Nr = GP_Spez.GP_Nr
                                               WHERE UPPER(GP_Name) LIKE 'HERBA%'
                                                 AND GP.GP_Nr = F.GP_Nr)
                                ORDER BY GP_Nr, GP_Feld_Nr
                      ";

            // Collects (GP_Nr, field number, field value) as strings so the partner can be chosen
            // after the reader is closed.
            List<Tuple<string, string, string>> lstData = new List<Tuple<string, string, string>>();
            using (OleDbCommand cmd = GetOleDbCommand(sql))
            {
                cmd.CommandType = CommandType.Text;
                using (OleDbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {

                        lstData.Add(new Tuple<string,string,string>(rdr["GP_Nr"].ToString(), rdr["GP_Feld_Nr"].ToString(), rdr["GP_Feld_Wert"].ToString()));
                        string sIDF = rdr["IDF"].ToString();
                        // The IDF is taken from the first row that yields a non-blank value. Only
                        // its leading digits are kept: " 123AB " is trimmed to "123AB", and the
                        // loop stops at 'A', giving "123". A value that starts with a non-digit
                        // leaves IDF as "", so the next row tries again.
                        if (String.IsNullOrWhiteSpace(Data.IDF))
                        {
                            sIDF = sIDF.Trim();
                            Data.IDF = "";
                            foreach (char c in sIDF.ToCharArray())
                            {
                                if (!char.IsNumber(c))
                                    break;
                                Data.IDF += c.ToString();
                            }
                        }
                    }
                }
            }

            // Takes the GP_Nr of the first row, in the query's GP_Nr order, whose partner has both
            // a 127 and a 128 row.
            string sGPNr = lstData.Select(n => n.Item1).FirstOrDefault(
                // Filiale aktiv mit Rollen
                n => lstData.Any(m => m.Item1 == n && m.Item2 == "127")
                    && lstData.Any(m => m.Item1 == n && m.Item2 == "128"));

            if (sGPNr != null)
            {
                // FirstOrDefault cannot return null here, because sGPNr was chosen only if both
                // field rows exist for it.
                Data.User = lstData.FirstOrDefault(n => n.Item1 == sGPNr && n.Item2 == "127").Item3;
                Data.Password = lstData.FirstOrDefault(n => n.Item1 == sGPNr && n.Item2 == "128").Item3;
            }
            return Data;
        }
        #endregion Stammdaten

        #region Poslist

        /// <summary>
        /// Same as the two-argument overload, passing null for the status callback.
        /// </summary>
        public bool GetPositionData(DAL.WaWi.AnyParamData data)
        {
            return GetPositionData(data, null);
        }

        /// <summary>
        /// Runs the position query for the PZNs in data and the range IN_Date_Von..IN_Date_Bis. It
        /// stores the rows as AIT2LineData in data.OUT_Data, sorted by transaction and position
        /// number. It returns true on every path that finishes; database errors propagate as
        /// exceptions.
        /// </summary>
        public bool GetPositionData(DAL.WaWi.AnyParamData data, dlgUpdateStatus dlgUpdStatus)
        {
            // Nested derived tables build the classification step by step. VP3 derives
            // KZ_Sonderartikel from the article type, the position text and the MwSt flag, plus
            // KZ_Unter_VGW from a position field. VP2 maps Kass_Status to KZ_UmsatzArt. The outer
            // select adds the expected codes, KZ_Neutral, package counts and AnalyseCode. Only
            // completed transactions of type A6 are joined, and partners with a stock-change
            // reason not in status 3 are excluded, as are positions with a return. The positional
            // ? markers are filled in order: first every PZN, then the two dates.
            string sql = @"    
      SELECT V.GP_VORG_BEARB_DAT,
             V.GP_VORG_BEARB_ZEIT,
             FP.PZ_NR,
             VP.*,
              CASE 
                  WHEN SUBSTR(VP.Bstd_Wert_Buch, 2, 1) = 'W' AND VP.KZ_UmsatzArt = 'SELBST' THEN 'K'
                  ELSE NULL
              END KZ_Erwartet_CaseE,
              CASE 
                  WHEN SUBSTR(VP.Bstd_Wert_Buch, 2, 1) = 'W' AND VP.KZ_UmsatzArt <> 'SELBST' THEN 'P' 
                  WHEN SUBSTR(VP.Bstd_Wert_Buch, 2, 1) = 'W' AND VP.KZ_UmsatzArt = 'SELBST' THEN 'G'
                  ELSE NULL
              END KZ_Erwartet_CaseF,
              CASE 
                  WHEN SUBSTR(VP.Bstd_Wert_Buch, 2, 1) = 'W' AND VP.KZ_UmsatzArt <> 'SELBST' THEN 'P' 
                  ELSE NULL
              END KZ_Erwartet_CaseG,
              CASE 
                  WHEN KZ_Sonderartikel IS NOT NULL THEN NULL
                  ELSE CASE VP.AbVk_Pos_AMO_Flg
                      WHEN '1' THEN 'A'
                      WHEN '2' THEN 'S'
                      WHEN '3' THEN CASE VP.Vorg_Pos_Dummy_Flg WHEN 'J' THEN 'B' ELSE 'D' END
                      ELSE NULL
                  END 
              END KZ_Neutral,
              CASE WHEN LEFT(VP.Bstd_Wert_Buch, 1) = 'B' THEN VP.Art_Mng * -1 ELSE 0 END Pkg_Lager, --Achtung:Bei Änderung aufpassen, wird auch in Fall O verwendet
              CASE WHEN SUBSTR(VP.Bstd_Wert_Buch, 2, 1) = 'W' AND VP.KZ_UmsatzArt <> 'SELBST' THEN VP.Art_Mng ELSE NULL END Pkg_Absatz,

              CASE 
                  WHEN AV.Ext_Vorg_Nr <> 0 AND AV.AbVk_Zng_Kennz IN (0, 3, 4, 5, 31, 32, 33, 34, 35) THEN 'E'
                  WHEN AV.Ext_Vorg_Nr <> 0 AND AV.AbVk_Zng_Kennz NOT IN (0, 3, 4, 5, 31, 32, 33, 34, 35) THEN 'F'
                  WHEN AV.Ext_Vorg_Nr = 0 THEN 'G'
                  ELSE NULL -- dürfte es eigentlich nicht geben
              END AnalyseCode

      FROM (SELECT VP2.*,
                  CASE 
                      WHEN LEFT(KZ_Sonderartikel, 6) IN ('OffBet', 'AOfBet') THEN 'SOND'
                      ELSE
                          CASE VP2.Kass_Status 
                              WHEN '1 ' THEN
                                  CASE WHEN KZ_Unter_VGW = 'J'
                                      THEN 'PAT_KASREZ' 
                                      ELSE 'SELBST' 
                                  END
                              WHEN '2 ' THEN 'SELBST' 
                              WHEN '21' THEN 'SELBST'
                              WHEN '3 ' THEN 'PAT_PRIVREZ'
                              WHEN '34' THEN 'PAT_KUFREZ'
                              WHEN '4 ' THEN 'PRIV'
                              WHEN '32' THEN 'PRIV'
                              WHEN '33' THEN 'PRIV'
                              WHEN '51' THEN 'PRIV' /* CASE VP2.GP_Vorg_Pos_Txt WHEN 'Auflösung Off. Betr.' THEN 'SOND' ELSE 'PRIV' END ... Sonderartikel von 51 wurden oben ausgefiltert */
                              WHEN '52' THEN 'SOND' --> dürfte nicht mehr vorkommen, aber zur Sicherheit
                              WHEN '53' THEN 'PRIV'
                              ELSE NULL
                          END 
                      END KZ_UmsatzArt
            FROM (SELECT VP3.*,
                      CASE VP3.Art_Typ_Nr
                          WHEN 1 THEN
                              CASE 
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Offener Betrag'       AND VP3.MwSt_Kennz = '2' THEN 'OffBet 0' -- Offener Betrag 0%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Offener Betrag'       AND VP3.MwSt_Kennz = '1' THEN 'OffBet10' -- Offener Betrag 10%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Offener Betrag'       AND VP3.MwSt_Kennz = '0' THEN 'OffBet20' -- Offener Betrag 20%
                                  WHEN LEFT(VP3.GP_Vorg_Pos_Txt, 4) = 'Aufl' AND RIGHT(VP3.GP_Vorg_Pos_Txt, 15) = 'sung Off. Betr.' AND VP3.MwSt_Kennz = '2' THEN 'AOfBet 0' -- Bezahlung offener Betrag 0%
                                  WHEN LEFT(VP3.GP_Vorg_Pos_Txt, 4) = 'Aufl' AND RIGHT(VP3.GP_Vorg_Pos_Txt, 15) = 'sung Off. Betr.' AND VP3.MwSt_Kennz = '1' THEN 'AOfBet10' -- Bezahlung offener Betrag 10%
                                  WHEN LEFT(VP3.GP_Vorg_Pos_Txt, 4) = 'Aufl' AND RIGHT(VP3.GP_Vorg_Pos_Txt, 15) = 'sung Off. Betr.' AND VP3.MwSt_Kennz = '0' THEN 'AOfBet20' -- Bezahlung offener Betrag 20%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Magist. Reservierung' AND VP3.MwSt_Kennz = '2' THEN 'MagRes 0' -- Magistrale Reservierung 0%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Magist. Reservierung' AND VP3.MwSt_Kennz = '1' THEN 'MagRes10' -- Magistrale Reservierung 10%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Magist. Reservierung' AND VP3.MwSt_Kennz = '0' THEN 'MagRes20' -- Magistrale Reservierung 20%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Abzueglich'           AND VP3.MwSt_Kennz = '2' THEN 'Rabatt 0' -- Vorgangsrabatt 0%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Abzueglich'           AND VP3.MwSt_Kennz = '1' THEN 'Rabatt10' -- Vorgangsrabatt 10%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Abzueglich'           AND VP3.MwSt_Kennz = '0' THEN 'Rabatt20' -- Vorgangsrabatt 20%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Privat Betrag'        AND VP3.MwSt_Kennz = '2' THEN 'PriBet 0' -- Privatbetrag 0%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Privat Betrag'        AND VP3.MwSt_Kennz = '1' THEN 'PriBet10' -- Privatbetrag 10%
                                  WHEN VP3.GP_Vorg_Pos_Txt = 'Privat Betrag'        AND VP3.MwSt_Kennz = '0' THEN 'PriBet20' -- Privatbetrag 20%
                                  ELSE 
                                      CASE 
                                          WHEN VP3.MwSt_Kennz = '2' THEN 'Pseudo 0' -- Pseudoartikel 0%
                                          WHEN VP3.MwSt_Kennz = '1' THEN 'Pseudo10' -- Pseudoartikel 10%
                                          WHEN VP3.MwSt_Kennz = '0' THEN 'Pseudo20' -- Pseudoartikel 20%
                                      END
                              END 
                          WHEN 899992 THEN 'Bonus  0' -- Bonusschein 0%
                          WHEN 899993 THEN 'Bonus 10' -- Bonusschein 10%
                          WHEN 899994 THEN 'Bonus 20' -- Bonusschein 20%
                          WHEN 899967 THEN 'MagRes 0' -- Magistrale Reservierung 0%  -- Für die Datenübernahme AIT ab September 2010
                          WHEN 899966 THEN 'MagRes10' -- Magistrale Reservierung 10%
                          WHEN 899965 THEN 'MagRes20' -- Magistrale Reservierung 20%
                          ELSE NULL
                      END KZ_Sonderartikel, -- Achtung: Bei Erweiterungen die Check-Klauses CK_KZ_Sonderartikel für MCP.Veraenderungen.KZ_Sonderartikel anpassen
                      CASE WHEN EXISTS (SELECT * FROM PROKAS.B_KDV_Pos_Feld WHERE KDV_Pos_Feld_Wert = '1' AND KDV_Pos_Feld_Nr = 105 AND GP_Vorg_Nr = VP3.GP_Vorg_Nr AND GP_Vorg_Pos_Nr = VP3.GP_Vorg_Pos_Nr)
                          THEN 'J'
                          ELSE NULL
                      END KZ_Unter_VGW
              FROM PROKAS.E_Kd_Vorg_Pos VP3) VP2) VP INNER JOIN PROKAS.E_Kd_Vorg V ON V.GP_Vorg_Nr = VP.GP_Vorg_Nr
                          AND V.GP_Vorg_Typ_Typ = 'A6' 
                          AND V.Status = 3 
                          AND VP.Kass_Status NOT IN ('6 ', '8 ', '9 ', '71', '72', '73', '74')
                          AND VP.Bstd_Wert_Buch <> '  ' --todo:Testen siehe Beschreibung KZ_Erwartet
                      INNER JOIN PROKAS.E_Kd_AbVk AV ON AV.GP_Vorg_Nr = V.GP_Vorg_Nr
                      INNER JOIN PROKAS.e_fampak FP ON VP.Art_Typ_Nr = FP.ART_TYP_NR 

              WHERE (FP.PZ_NR = ? --OR INHALTE) 
                AND V.GP_VORG_BEARB_DAT BETWEEN ? AND ?

                AND NOT EXISTS (SELECT * FROM PROKAS.E_BstdAe_Grund Grund WHERE Grund.GP_Nr = V.GP_Nr AND Grund.BAeGrd_Status <> 3)
                AND NOT EXISTS (SELECT * FROM PROKAS.E_Lft_Retoure WHERE Ret_GP_Vorg_Nr = V.GP_Vorg_Nr AND Ret_GP_Vorg_Pos_Nr = VP.GP_Vorg_Pos_Nr AND Ret_GP_Vorg_Typ = 'A')
  ";

            using (OleDbCommand cmd = GetOleDbCommand(sql))
            {
                cmd.CommandType = CommandType.Text;

                // These extra PZNs are appended to the caller's IN_PZN_Inhalte list itself, so the
                // list keeps them after the call, and a second call with the same object appends
                // them again.
                if (!String.IsNullOrWhiteSpace(data.IN_PZN_Coupon))
                    data.IN_PZN_Inhalte.Add(data.IN_PZN_Coupon);
                if (!String.IsNullOrWhiteSpace(data.IN_PZN_Bonus))
                    data.IN_PZN_Inhalte.Add(data.IN_PZN_Bonus);
                if (!String.IsNullOrWhiteSpace(data.IN_PZN_Beigabe))
                    data.IN_PZN_Inhalte.Add(data.IN_PZN_Beigabe);

                // The SQL already holds one PZN placeholder, so only Count-1 extra OR terms are
                // added. With three PZNs this gives "FP.PZ_NR = ? OR FP.PZ_NR = ? OR FP.PZ_NR =
                // ?", and parameters are added for three PZNs and then two dates. The query
                // therefore expects at least one PZN in the list.
                string sInhalte = "";
                for (int i = 1; i < data.IN_PZN_Inhalte.Count; i++)
                    sInhalte += " OR FP.PZ_NR = ?";
                // The replace must run even when sInhalte is empty. Otherwise the SQL line comment
                // marker would stay and swallow the closing parenthesis that follows it on the
                // same line.
                cmd.CommandText = cmd.CommandText.Replace("--OR INHALTE", sInhalte);

                for (int i = 0; i < data.IN_PZN_Inhalte.Count; i++)
                {
                    // The padded PZN is written back into the list and bound in the same order as
                    // the placeholders; each value is also logged.
                    data.IN_PZN_Inhalte[i] = Coupon.PadPZN(data.IN_PZN_Inhalte[i]);
                    cmd.Parameters.AddWithValue("?", data.IN_PZN_Inhalte[i]);
                    Logging.WriteMessage("AIT2Connection.Param", data.IN_PZN_Inhalte[i]);
                }
                // The date parameters come after all PZN parameters, because OLE DB binds ?
                // markers by position and the BETWEEN follows the PZN condition.
                cmd.Parameters.Add("?", OleDbType.Date).Value= data.IN_Date_Von;
                cmd.Parameters.Add("?", OleDbType.Date).Value = data.IN_Date_Bis;

                // The logged text uses the original sql, so it still shows the marker instead of
                // the expanded OR terms. Null coupon, bonus or gift PZNs are shown as bracketed
                // placeholders.
                string current = "AIT2: " + sql + " " + data.IN_Date_Von.ToString() + ", " + data.IN_Date_Bis.ToString() + ", " +
                        (data.IN_PZN_Coupon ?? "[noCoupon]") + ", " + (data.IN_PZN_Bonus ?? "[noBonus]") + ", " + (data.IN_PZN_Beigabe ?? "[noBeigabe]") + ", ";

                if (SchreibeLog != null)
                    SchreibeLog(current);

                // One log line per row is written only for runs that are not a control list and
                // only when a log delegate is set.
                bool doInfolog = !data.IsKontrollListe && SchreibeLog != null;
                var result = new List<DAL.WaWi.AnyLineData>();
                using (OleDbDataReader rdr = cmd.ExecuteReader())
                {
                    // Column ordinals are looked up once by case-insensitive name, before the
                    // loop, rather than for each row. Most of these columns come from VP.*.
                    int i_GP_VORG_BEARB_DAT = GetColumnID(rdr, "GP_VORG_BEARB_DAT");
                    int i_GP_VORG_BEARB_ZEIT = GetColumnID(rdr, "GP_VORG_BEARB_ZEIT");
                    int i_GP_VORG_NR = GetColumnID(rdr, "GP_VORG_NR");
                    int i_GP_VORG_POS_NR = GetColumnID(rdr, "GP_VORG_POS_NR");
                    int i_PZ_NR = GetColumnID(rdr, "PZ_NR");
                    int i_ART_MNG = GetColumnID(rdr, "ART_MNG");
                    int i_GP_VORG_POS_PREIS = GetColumnID(rdr, "GP_VORG_POS_PREIS");
                    int i_MWST_Kennz = GetColumnID(rdr, "MWST_Kennz");

                    while (rdr.Read())
                    {
                        // The types read follow the database columns: the transaction number as
                        // int, the position number as Int16, both then turned into strings, and
                        // the price read as double and cast to decimal.
                        AIT2LineData lineData = new AIT2LineData()
                        {
                            Datum = DALH.GetValue<DateTime>(rdr, i_GP_VORG_BEARB_DAT),
                            Zeit = DALH.GetValue<TimeSpan>(rdr, i_GP_VORG_BEARB_ZEIT),
                            VorgangNr = DALH.GetValue<int>(rdr, i_GP_VORG_NR).ToString(),
                            VorgangPosNr = DALH.GetValue<Int16>(rdr, i_GP_VORG_POS_NR).ToString(),
                            PosPreis = (decimal)DALH.GetValue<double>(rdr, i_GP_VORG_POS_PREIS),
                            MWStKennz = DALH.GetValue<string>(rdr, i_MWST_Kennz)
                        };

                        lineData.VorgangNrPrintable = lineData.VorgangNr;
                        
                        // PZ_NR is turned into text and padded the same way as the input PZNs, so
                        // the two can be compared.
                        lineData.PZN = Coupon.PadPZN(rdr[i_PZ_NR].ToString());
                        lineData.Menge = (decimal)DALH.GetValue<Int32>(rdr, i_ART_MNG);

                        if (doInfolog)
                            SchreibeLog("AIT2: Pos " + lineData.PZN + " " + lineData.VorgangNr + " " + lineData.VorgangPosNr + " " + lineData.Datum.ToString() + " " + lineData.Menge.ToString());

                        result.Add(lineData);
                    }
                }
                // The sort runs on the string forms, so for example transaction "10" comes before
                // "9". The sorted list replaces whatever OUT_Data held before.
                result = result.OrderBy(n => n.VorgangNr).ThenBy(n => n.VorgangPosNr).ToList();
                data.OUT_Data = result;
            }
            return true;
        }

        #endregion Poslist

        #region internal-functions
        /// <summary>
        /// Every command is bound to the current _conn with a 600-second timeout, so Init must have
        /// run and DeInit must not have.
        /// </summary>
        private OleDbCommand GetOleDbCommand(string query)
        {
            return new OleDbCommand(query, _conn) { CommandTimeout = 600 };
        }

        /// <summary>
        /// Same case-insensitive name search as GetColumnID, but it only reports whether the column
        /// exists.
        /// </summary>
        private static bool HasColumn(OleDbDataReader dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the ordinal of the first column whose name matches without regard to case, or -1
        /// when none does.
        /// </summary>
        private static Int32 GetColumnID(OleDbDataReader dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return i;
            }
            return -1;
        }

        #endregion internal-functions

        #region Shutdown/close

        /// <summary>
        /// The null check makes a second DeInit or a Dispose after DeInit do nothing. Setting the
        /// field to null means any later command is created without a connection.
        /// </summary>
        public void DeInit()
        {
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }

        public void Dispose()
        {
            DeInit();
        }

        #endregion Shutdown/close

        #region Logging

        /// <summary>
        /// Short source name for log messages; GetShortNameDoublePoint is the same name followed by
        /// ": ", the prefix used in the log lines above.
        /// </summary>
        public string GetShortName()
        {
            return "AIT2";
        }

        public string GetShortNameDoublePoint()
        {
            return "AIT2: ";
        }

		#endregion Logging

        #region WAWI_CouponExport

        /// <summary>
        /// Callback type for status text, taken by the two-argument GetPositionData.
        /// </summary>
        public delegate void dlgUpdateStatus(string sOut);
        /// <summary>
        /// Filters the coupons using the four counters through AnyConnectionHelper and routes
        /// export log messages to Logging under "Export.AIT2". It then lets WawiCouponExport insert
        /// or update them over this instance's open connection, using the target constant
        /// WAWI_DALTATRO2 and the two feature flags. The logger is set on the WawiCouponExport
        /// class itself, not on an instance.
        /// </summary>
        public bool SyncWawi(List<Coupon> lst2Sync, int iAbgelaufen, int iAbgelaufenG, int iDeaktiviert, int iZuDeaktivieren, bool bParameterCouponingAktiv, bool bParameterProduktausloesungAktiv)
        {
            lst2Sync = AnyConnectionHelper.FilterCouponsForSync(lst2Sync, iAbgelaufen, iAbgelaufenG, iDeaktiviert, iZuDeaktivieren);
            
            WawiCouponExport.SetSchreibeLog(new AnyConnectionHelper.dlgSchreibeLog((string sMessage) =>
            {
                Logging.TryWriteMessage("Export.AIT2", sMessage);
            }));

            return WawiCouponExport.InsertUpdateCoupons(lst2Sync, _conn, WawiCouponExport.WAWI_DALTATRO2, bParameterCouponingAktiv, bParameterProduktausloesungAktiv);
        }

		#endregion WAWI_CouponExport
    }
}
