using System;
using System.Net;
using System.Web.Services.Protocols;
using DAL;
using WebDAL;

namespace BLL.WebBO
{
    /// <summary>
    /// Übertragung von Gutschriftsanforderungen an den Coupon-Abrechnungsdienst (Zugangsdaten aus den Parametern).
    /// </summary>
    public static class GutschriftsanforderungBO
    {
        /// <summary>
        /// Sendet eine Gutschriftsanforderung: true, wenn der Dienst sie angenommen hat, sonst false mit dem Fehlertext.
        /// </summary>
        public static bool Uebertrage(Beleg beleg, out string meldung)
        {
            meldung = "";
            try
            {
                using (SAPConnection conn = SAPBO.Verbinde())
                {
                    conn.SendeGutschriftsanforderung(beleg);
                }
                return true;
            }
            catch (Exception ex) when (ex is WebException || ex is SoapException || ex is InvalidOperationException)
            {
                meldung = ex.Message;
                Logging.WriteMessage("GutschriftsanforderungBO.Uebertrage", ex.ToString());
                return false;
            }
        }
    }
}
