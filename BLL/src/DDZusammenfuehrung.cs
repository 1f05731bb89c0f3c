/*
 * Plain data holder with no logic: a From and a To coupon, a list of paired content items, and a
 * separate content list for each side.
 */
using System;
using System.Collections.Generic;

namespace BLL
{
    public class DDZusammenfuehrung
    {
        public DDCoupon From { get; set; }
        public DDCoupon To { get; set; }

        public List<DDCouponInhalt> FromResteListe { get; set; }
        public List<DDCouponInhalt> ToResteListe { get; set; }
        public List<Tuple<DDCouponInhalt, DDCouponInhalt>> FromToList { get; set; }
    }
}
