/*
 * Reads article rows from the Art table, using the connection string from ViewAccess, and maps
 * each row into a PV_Artikel. The string overload parses the PZN and hands it to the int overload.
 * The int overload either looks up rows by PZN or, for -1, picks one random row. Coded MwSt column
 * values are translated by GetMWSt, while GetMWStFromProzent is a separate mapping that the reader
 * does not call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;


namespace DAL
{
    public static class DALTARIX
    {
        /// <summary>
        /// Returns null when the text is not an integer and null when no row matches.
        /// SingleOrDefault throws if more than one row shares the PZN. The text "-1" takes the
        /// random-row path of the int overload.
        /// </summary>
        public static PV_Artikel GetArtikel(string pzn)
        {
            int iPZN;
            if (Int32.TryParse(pzn, out iPZN) == false)
            {
                return null;
            }

            return GetArtikel(iPZN).SingleOrDefault();
        }

        public static List<PV_Artikel> GetArtikel(int pzn)
        {
            List<PV_Artikel> lstArtikel = new List<PV_Artikel>();
            string sql = "";

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();

                // A PZN of -1 selects one arbitrary article, because ordering by newid() shuffles
                // the rows before TOP 1 is taken. Any other value is an exact-match lookup that
                // may return zero or several rows.
                if (pzn == -1)
                    sql = "SELECT TOP 1 * FROM Art with(nolock) ORDER BY newid()";
                else
                    sql = "SELECT * FROM Art with(nolock) WHERE PZN = @PZN";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    // Only the lookup query has a placeholder, so the parameter is bound just in
                    // that case. The random query gets no parameter.
                    if (cmd.CommandText.Contains("@PZN"))
                        cmd.Parameters.Add("@PZN", System.Data.SqlDbType.Int).Value = pzn;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            PV_Artikel item = new PV_Artikel();
                            item.PZN = DALH.GetValue<int>(dr, "PZN");
                            item.Bezeichnung1 = DALH.GetValue<string>(dr, "Bezeichnung1");
                            item.Bezeichnung2 = DALH.GetValue<string>(dr, "Bezeichnung2");
                            item.Menge = DALH.GetValue<decimal>(dr, "Menge");
                            item.Einheit = DALH.GetValue<string>(dr, "Einheit");
                            item.Darreichungsform = DALH.GetValue<string>(dr, "Darreichungsform");
                            item.Veraenderungsdatum = DALH.GetValue<DateTime>(dr, "Veraenderungsdatum");
                            item.AusserVerkehr = DALH.GetValue<bool>(dr, "AusserVerkehr");
                            // AVP and KKP are read as integers and divided by 100 as decimals, so
                            // a stored 1299 becomes 12.99 with no integer truncation.
                            item.AVP = (decimal)DALH.GetValue<int>(dr, "AVP") / 100;
                            item.KKP = (decimal)DALH.GetValue<int>(dr, "KKP") / 100;
                            item.SGAnhang3Kennz = DALH.GetValue<bool>(dr, "SGAnhang3Kennz");
                            item.BezeichnungGesamt = DALH.GetValue<string>(dr, "BezeichnungGesamt");

                            // The column holds a code, not the stored MwSt value itself. For
                            // example, a code of 1 is stored on the item as 20.
                            int iMwstKZ = DALH.GetValue<int>(dr, "MwSt");
                            item.MwSt = GetMWSt(iMwstKZ);
                            lstArtikel.Add(item);
                        }
                    }
                }
            }
            return lstArtikel;
        }

        // Mwst-Kennzeichen aus DBalte Version
        public static int GetMWSt(int mwstKZ)
        {
            // Codes outside 0, 1, 2 and 4 give -1, so callers must treat -1 as unknown rather than
            // as a valid value.
            switch (mwstKZ)
            {
                case 0:
                    return 0;
                case 1:
                    return 20;
                case 2:
                    return 10;
                case 4:
                    return 13;
                default:
                    return -1;
            }
        }


        // DALTARIX-Format
        public static int GetMWStFromProzent(int mwstProzent)
        {
            // Maps 1 to 10 and 2 to 20, the reverse pairing of GetMWSt's codes 1 and 2. Every
            // other input except 0 gives -1.
            switch (mwstProzent)
            {
                case 0:
                    return 0;
                case 1:
                    return 10;
                case 2:
                    return 20;
                default:
                    return -1;
            }
        }
    }

    /// <summary>
    /// Plain data holder filled by GetArtikel. AVP and KKP are already scaled to decimal units, and
    /// MwSt is already translated from its code.
    /// </summary>
    public class PV_Artikel
    {
        public int PZN { get; set; }
        public string Bezeichnung1 { get; set; }
        public string Bezeichnung2 { get; set; }
        public decimal Menge { get; set; }
        public string Einheit { get; set; }
        public string Darreichungsform { get; set; }
        public DateTime Veraenderungsdatum { get; set; }
        public bool AusserVerkehr { get; set; }
        public decimal AVP { get; set; }
        public decimal KKP { get; set; }
        public bool SGAnhang3Kennz { get; set; }
        public string BezeichnungGesamt { get; set; }
        public int MwSt { get; set; }
    }

}
