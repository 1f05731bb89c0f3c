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
            Parameter p = AIT2CouponingData.Fixwerte.Parameter;
            meldung = "";
            try
            {
                using (SAPConnection conn = new SAPConnection())
                {
                    conn.Init(p.WebserviceIDF, p.WebserviceUser, p.WebservicePassword, p.WebserviceURL);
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
