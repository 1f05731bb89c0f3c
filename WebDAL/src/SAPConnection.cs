using System;
using System.Net;
using System.Web.Services.Protocols;
using WebDAL.GET;
using WebDAL.SAPCoupon;
using WebDAL.SAPDeliveryOverview;
using WebDAL.Translator;

namespace WebDAL
{
    /// <summary>
    /// Verbindung zu den SAP-Webservices (Lieferübersicht, Lieferbestätigung, Gutschriftsanforderung) für eine Apotheke (IDF).
    /// </summary>
    public class SAPConnection : IDisposable
    {
        private string _IDF;
        private ESAPDeliveryOverview _DeliveryOverview;
        private ESAPCoupon _Coupon;

        /// <summary>
        /// Ohne URL gelten die URLs aus den Settings, sonst die angegebene für beide Dienste.
        /// </summary>
        public void Init(string idf, string user, string password, string url)
        {
            _IDF = idf;
            NetworkCredential credential = new NetworkCredential(user, password);
            _DeliveryOverview = new ESAPDeliveryOverview() { Credentials = credential, PreAuthenticate = true };
            _Coupon = new ESAPCoupon() { Credentials = credential, PreAuthenticate = true };
            if (!String.IsNullOrWhiteSpace(url))
            {
                _DeliveryOverview.Url = url;
                _Coupon.Url = url;
            }
        }

        /// <summary>
        /// Fragt die Lieferübersicht des heutigen Tages ab: erreichbar, sonst der Fehlertext.
        /// </summary>
        public Tuple<bool, string> Test()
        {
            try
            {
                _DeliveryOverview.DeliveryOverview_O(new DeliveryOverviewRequest() { CustomerId = _IDF, DateFrom = DateTime.Today, DateTo = DateTime.Today });
                return new Tuple<bool, string>(true, "");
            }
            catch (WebException ex)
            {
                return new Tuple<bool, string>(false, ex.Message);
            }
            catch (SoapException ex)
            {
                return new Tuple<bool, string>(false, ex.Message);
            }
        }

        /// <summary>
        /// Meldet die Lieferbestätigung einer Lieferung an SAP.
        /// </summary>
        public void BestaetigeLieferung(string deliveryNumber, string warehouseJobNumber, bool allPositionsOk, DateTime confDatum)
        {
            _Coupon.CouponSettlement_O(new CouponSettlementRequest()
            {
                CustomerId = _IDF,
                DeliveryNumber = deliveryNumber,
                WarehouseJobNumber = warehouseJobNumber,
                AllPositionsOk = allPositionsOk,
                ConfirmationDate = confDatum
            });
        }

        /// <summary>
        /// Sendet eine Gutschriftsanforderung an den Coupon-Abrechnungsdienst.
        /// </summary>
        public void SendeGutschriftsanforderung(DAL.Beleg beleg)
        {
            _Coupon.CouponCreditRequest_O(BelegTranslator.ToCreditRequest(beleg, _IDF));
        }

        public void Dispose()
        {
            if (_DeliveryOverview != null)
                _DeliveryOverview.Dispose();
            if (_Coupon != null)
                _Coupon.Dispose();
        }
    }
}
