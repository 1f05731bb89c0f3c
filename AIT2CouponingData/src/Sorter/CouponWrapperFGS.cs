using System.Collections.Generic;
using DAL;

namespace AIT2CouponingData.Sorter
{
    /// <summary>
    /// Filter/Gruppierer/Sortierer der CouponWrapper-Listen.
    /// </summary>
    public class CouponWrapperFGS : FilterGroupSortBase<CouponWrapper>
    {
        /// <summary>
        /// The view supplies the sort and group descriptions used below.
        /// </summary>
        public CouponWrapperFGS(TCollectionView view) : base(view) { }

        public override bool FilterItem(CouponWrapper item)
        {
            // Every field comes through Coupon, so a missing Coupon leaves all fields null rather
            // than throwing.
            return FGSHelper.FilterItem(this,
                item.Coupon?.PZN, item.Coupon?.Bezeichnung, item.Coupon?.Bemerkung, item.Coupon?.Initiator?.Bezeichnung,
                item.Coupon?.Abwickler?.Bezeichnung, item.Coupon?.BonusBezeichnung, item.Coupon?.BeigabeBezeichnung);
        }

        public override int CompareItem(CouponWrapper x, CouponWrapper y)
        {
            return FGSHelper.CompareItem(View, x, y);
        }

        public override Queue<ObjectGroupHolder> GroupItem(CouponWrapper item)
        {
            return FGSHelper.GroupItem(View, item);
        }
    }
}
