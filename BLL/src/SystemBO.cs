using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DAL;

namespace BLL
{
    /// <summary>
    /// Reorganisation: Gutschriftsanforderungen, die älter als 3 Jahre sind, jahresweise löschen (spDoReorganisation).
    /// </summary>
    public class SystemBO
    {
        public const int AUFBEWAHRUNG_JAHRE = 3;

        /// <summary>
        /// Mögliche Grenzen (31.12. eines Jahres, als Datumstext der aktuellen Kultur), die jüngste zuerst.
        /// </summary>
        public List<string> GetReorganisationsDaten()
        {
            List<int> jahre;
            using (AIT2COUPEntities en = DT.GetNewEntities())
            {
                jahre = en.Beleg.Select(n => n.Jahr).Distinct().ToList();
            }
            return GetReorganisationsDaten(jahre, DateTime.Today);
        }

        internal static List<string> GetReorganisationsDaten(IEnumerable<int> jahre, DateTime heute)
        {
            // With today in year Y the limit lies in year Y-3, and 31.12. of Y-3 is never strictly
            // before it, so Y-4 is the newest year offered.
            DateTime grenze = heute.Date.AddYears(-AUFBEWAHRUNG_JAHRE);
            return jahre.Distinct().Where(j => new DateTime(j, 12, 31) < grenze).OrderByDescending(j => j)
                .Select(j => new DateTime(j, 12, 31).ToShortDateString()).ToList();
        }

        /// <summary>
        /// Löscht alle Jahre bis einschließlich bis.Year, das älteste zuerst.
        /// </summary>
        public void Reorganisiere(DateTime bis)
        {
            List<int> jahre;
            using (AIT2COUPEntities en = DT.GetNewEntities())
            {
                // Takes every year up to and including bis.Year, not only the years offered by
                // GetReorganisationsDaten.
                jahre = en.Beleg.Where(n => n.Jahr <= bis.Year).Select(n => n.Jahr).Distinct().OrderBy(n => n).ToList();
            }

            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                // One call per year, oldest first; if a call fails, the years before it stay
                // deleted and the later ones are untouched.
                foreach (int jahr in jahre)
                {
                    using (SqlCommand cmd = new SqlCommand("exec spDoReorganisation @Jahr", sqlConn))
                    {
                        // No timeout, because deleting a whole year may run long.
                        cmd.CommandTimeout = 0;
                        cmd.Parameters.AddWithValue("@Jahr", jahr);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            // Logged only after all years are done; an exception skips the entry.
            Utils.LogWithNewEntities("Reorganisation bis " + bis.ToString("dd.MM.yyyy") + " durchgeführt.", Logtype.Delete);
        }
    }
}
