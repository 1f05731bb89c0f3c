using System.Collections.Generic;
using DAL;

namespace AIT2CouponingData.Sorter
{
    /// <summary>
    /// Filter/Gruppierer/Sortierer der CouponInitial-Listen.
    /// </summary>
    public class CouponInitialFGS : FilterGroupSortBase<CouponInitial>
    {
        /// <summary>
        /// The view supplies the sort and group descriptions used below.
        /// </summary>
        public CouponInitialFGS(TCollectionView view) : base(view) { }

        public override bool FilterItem(CouponInitial item)
        {
            // A missing Coupon or Aktion gives null fields. Ab is searched in the dd.MM.yyyy form.
            return FGSHelper.FilterItem(this,
                item.Coupon?.PZN, item.Coupon?.Bezeichnung, item.Aktion?.AktionNr.ToString(), item.Aktion?.Bezeichnung,
                FGSHelper.Datum(item.Ab));
        }

        public override int CompareItem(CouponInitial x, CouponInitial y)
        {
            return FGSHelper.CompareItem(View, x, y);
        }

        public override Queue<ObjectGroupHolder> GroupItem(CouponInitial item)
        {
            return FGSHelper.GroupItem(View, item);
        }
    }
}
