using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using DAL;

namespace BLL
{
    /// <summary>
    /// Coupons, Aktionen und Initialdaten; Auswahl der abrechenbaren Coupons zu einem Stichtag.
    /// </summary>
    public class CouponBO
    {
        public CouponBO(AIT2COUPEntities pEN)
        {
            en = pEN ?? DT.GetNewEntities();
        }

        public AIT2COUPEntities en { get; set; }

        public List<Coupon> GetCoupon()
        {
            var list = en.Coupon.ToList();
            en.Refresh(RefreshMode.StoreWins, list);
            return list;
        }

        public List<Aktion> GetAktionen()
        {
            var list = en.Aktion.ToList();
            en.Refresh(RefreshMode.StoreWins, list);
            return list;
        }

        public List<CouponInitial> GetCouponInitial()
        {
            return en.CouponInitial.ToList();
        }

        /// <summary>
        /// Aktive Coupons, die zum Stichtag abgerechnet werden können, mit gesetztem VonAbrechnungAktuell/BisAbrechnungAktuell.
        /// bNurOffene: Coupons ohne noch offenen Zeitraum (bereits bis zum Ende abgerechnet) weglassen.
        /// </summary>
        public IEnumerable<Coupon> GetCouponsAbrechnung(DateTime date, bool bNurOffene)
        {
            var coupons = en.Coupon.Include("Aktion").ToList();
            var initial = en.CouponInitial.ToList();
            Dictionary<int, DateTime> abgerechnetBis = null;
            if (bNurOffene)
            {
                abgerechnetBis = new Dictionary<int, DateTime>();
                foreach (var l in SPAccess.GetLetzteAbrechnungProCoupon())
                    abgerechnetBis[l.CouponNr] = l.AbgerechnetBis;
            }
            return SelectAbrechnung(coupons, initial, abgerechnetBis, date);
        }

        /// <summary>
        /// Regeln wie BelegBO.CalcAbrechnungszeitraeume: aktiv, nicht deaktiviert, Beginn vor dem Stichtag,
        /// Abrechnungsende nicht vor dem Stichtag. Der Zeitraum beginnt am Initialdatum (Coupon vor Aktion, sonst Von)
        /// bzw. am Tag nach dem zuletzt abgerechneten, und endet am Stichtag, höchstens am Gültigkeits-/Kulanzende.
        /// </summary>
        internal static List<Coupon> SelectAbrechnung(List<Coupon> coupons, List<CouponInitial> initial, Dictionary<int, DateTime> abgerechnetBis, DateTime date)
        {
            var result = new List<Coupon>();
            foreach (var c in coupons)
            {
                if (!c.IstAktivApo || c.IstDeaktiviertDD || c.Von.Date >= date.Date || c.BisAbrechnung.Date < date.Date)
                    continue;

                DateTime? ab = GetInitialdatum(initial, c.DatendienstGuid);
                if (!ab.HasValue && c.Aktion != null)
                    ab = GetInitialdatum(initial, c.Aktion.DatendienstGuid);
                c.VonAbrechnungAktuell = ab.HasValue && ab.Value > c.Von ? ab.Value.Date : c.Von.Date;

                DateTime bis = date.Date.AddDays(1).AddSeconds(-1);
                c.BisAbrechnungAktuell = c.BisKulanzOrBis < bis ? c.BisKulanzOrBis : bis;

                DateTime letzte;
                if (abgerechnetBis != null)
                {
                    DateTime von = abgerechnetBis.TryGetValue(c.CouponNr, out letzte) ? letzte.Date.AddDays(1) : c.VonAbrechnungAktuell;
                    if (von > c.BisAbrechnungAktuell)
                        continue;
                }
                result.Add(c);
            }
            return result;
        }

        private static DateTime? GetInitialdatum(List<CouponInitial> initial, Guid? guid)
        {
            if (!guid.HasValue) return null;
            var ci = initial.FirstOrDefault(n => n.Coupon_DatendienstGuid == guid.Value);
            return ci == null ? null : ci.Ab;
        }

        /// <summary>
        /// Gibt es einen Coupon mit offenem Zeitraum, dessen Gültigkeit und Kulanz vor dem Stichtag enden?
        /// </summary>
        public bool HasCouponsFinalAbrechnung(DateTime date)
        {
            return GetCouponsAbrechnung(date, true).Any(n => n.BisKulanzOrBis < date.Date);
        }

        public void InsertAktion(Aktion a, string changes)
        {
            a.ExportStatus = (int)ExportStatus.Neu;
            if (!a.DatendienstGuid.HasValue)
                a.DatendienstGuid = Guid.NewGuid();
            en.AddToAktion(a);
            en.SaveChanges();
            SPAccess.AfterAktionChange(DT.GetENSqlConnection(en), a.AktionNr);
        }

        public void UpdateAktion(Aktion a)
        {
            UpdateAktion(a, "", false);
        }

        /// <summary>
        /// bStammdaten: die Aktionsdaten selbst wurden geändert (Exportstatus fortschreiben, Coupondaten angleichen).
        /// </summary>
        public void UpdateAktion(Aktion a, string changes, bool bStammdaten)
        {
            if (bStammdaten && !string.IsNullOrEmpty(changes))
                a.ExportStatus = ExportStatusManager.Update(a.ExportStatus);
            en.SaveChanges();
            if (bStammdaten)
            {
                SPAccess.AfterAktionChange(DT.GetENSqlConnection(en), a.AktionNr);
                en.Refresh(RefreshMode.StoreWins, en.Coupon);
            }
        }

        public void UpdateCoupon(Coupon c)
        {
            en.SaveChanges();
        }

        public void CloseConnection()
        {
            try
            {
                en.Connection.Close();
                en.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
