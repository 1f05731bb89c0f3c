using System.Linq;
using DAL;
using WebDAL.SAPCoupon;

namespace WebDAL.Translator
{
    /// <summary>
    /// Übersetzt eine Gutschriftsanforderung (Beleg) in die Anfrage des Coupon-Abrechnungsdienstes.
    /// </summary>
    public static class BelegTranslator
    {
        /// <summary>
        /// Positions are sent sorted by position number. Without a coupon the coupon number is 0,
        /// and without an Abwickler no wholesaler id is sent. Aktionsname must not be null, because
        /// it is trimmed.
        /// </summary>
        public static CouponCreditRequest ToCreditRequest(Beleg beleg, string idf)
        {
            return new CouponCreditRequest()
            {
                CustomerId = idf,
                CreditRequestNumber = beleg.BelegNummerWithFlag,
                Date = beleg.Datum,
                Sum = beleg.Summe,
                WholesalerId = beleg.Abwickler != null ? beleg.Abwickler.Grosshandelskennung : null,
                Campaign = beleg.Aktionsname.Trim(),
                Positions = beleg.Position.OrderBy(p => p.PositionsNummer).Select(p => new CouponCreditRequestPosition()
                {
                    PositionNumber = p.PositionsNummer,
                    CouponNumber = p.Coupon != null ? p.Coupon.CouponNr : 0,
                    PZN = p.PZN,
                    Quantity = p.Menge,
                    Value = p.Verrechnungswert
                }).ToArray()
            };
        }
    }
}
