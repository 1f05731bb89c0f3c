using System;
using System.Windows.Media;

namespace DAL
{
    /// <summary>
    /// Zeile der Aktionsliste beim Erstellen einer Gutschriftsanforderung.
    /// </summary>
    public class AktionWrapper
    {
        public Aktion Aktion { get; set; }
        public bool IsSelected { get; set; }
        public DateTime Stichtag { get; set; }
        public Brush Background { get { return (Brush)_Background; } set { _Background = value; } }
        private object _Background;

        /// <summary>Gültigkeit (Bis) liegt vor dem Stichtag.</summary>
        public bool GueltigkeitAbgelaufen { get { return Aktion.Bis.Date < Stichtag.Date; } }

        /// <summary>Auch die Kulanz (BisKulanz, sonst Bis) liegt vor dem Stichtag.</summary>
        public bool GueltigkeitUndKulanzAbgelaufen { get { return Aktion.BisKulanzOrBis.Date < Stichtag.Date; } }
    }

    /// <summary>
    /// Zeile der Couponliste beim Erstellen einer Gutschriftsanforderung.
    /// </summary>
    public class CouponWrapper
    {
        public Coupon Coupon { get; set; }
        public bool IsSelected { get; set; }
        public DateTime Stichtag { get; set; }
        public Brush Background { get { return (Brush)_Background; } set { _Background = value; } }
        private object _Background;

        /// <summary>Gültigkeit (Bis) liegt vor dem Stichtag.</summary>
        public bool GueltigkeitAbgelaufen { get { return Coupon.Bis.Date < Stichtag.Date; } }

        /// <summary>Auch die Kulanz (BisKulanz, sonst Bis) liegt vor dem Stichtag.</summary>
        public bool GueltigkeitUndKulanzAbgelaufen { get { return Coupon.BisKulanzOrBis.Date < Stichtag.Date; } }
    }
}
