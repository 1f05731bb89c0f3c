using System;
using System.Net;
using System.Web.Services.Protocols;
using DAL;
using WebDAL;

namespace BLL
{
    /// <summary>
    /// Lieferbestätigung an den SAP-Webservice des Großhandels (Zugangsdaten aus den Parametern).
    /// </summary>
    public static class SAPBO
    {
        /// <summary>
        /// Verbindung zu den SAP-Webservices mit IDF, Benutzer, Kennwort und URL aus den Parametern.
        /// </summary>
        internal static SAPConnection Verbinde()
        {
            Parameter p = AIT2CouponingData.Fixwerte.Parameter;
            SAPConnection conn = new SAPConnection();
            conn.Init(p.WebserviceIDF, p.WebserviceUser, p.WebservicePassword, p.WebserviceURL);
            return conn;
        }

        /// <summary>
        /// Setzt ConfStatus: UPLOAD_OK bzw. UPLOAD_DIFFERENT (nicht alle Positionen ok), bei Fehlern des Dienstes ERROR_UPLOAD.
        /// </summary>
        public static void BestaetigeLieferung(BelegConf beleg)
        {
            try
            {
                using (SAPConnection conn = Verbinde())
                {
                    conn.BestaetigeLieferung(beleg.DeliveryNumber, beleg.WarehouseJobNumber, beleg.AllPositionsOk == true, beleg.ConfDatum ?? DateTime.Now);
                }
                beleg.ConfStatus = beleg.AllPositionsOk == true ? BelegConf.UPLOAD_OK : BelegConf.UPLOAD_DIFFERENT;
            }
            catch (WebException ex)
            {
                beleg.ConfStatus = BelegConf.ERROR_UPLOAD;
                Logging.WriteMessage("SAPBO.BestaetigeLieferung", ex.ToString());
            }
            catch (SoapException ex)
            {
                beleg.ConfStatus = BelegConf.ERROR_UPLOAD;
                Logging.WriteMessage("SAPBO.BestaetigeLieferung", ex.ToString());
            }
        }
    }
}
