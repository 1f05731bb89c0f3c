using System.Collections.Generic;
using DAL;

namespace AIT2CouponingData.Sorter
{
    /// <summary>
    /// Filter/Gruppierer/Sortierer der Position-Listen.
    /// </summary>
    public class PositionFGS : FilterGroupSortBase<Position>
    {
        public PositionFGS(TCollectionView view) : base(view) { }

        public override bool FilterItem(Position item)
        {
            // PositionsNummer and both dates are searched as text, the dates in dd.MM.yyyy form.
            return FGSHelper.FilterItem(this,
                item.PositionsNummer.ToString(), item.PZN, item.Bezeichnung, item.Coupon?.Bezeichnung, item.Initiator?.Bezeichnung,
                item.PositionTypUI, item.Gruppe, FGSHelper.Datum(item.DatumVon), FGSHelper.Datum(item.DatumBis));
        }

        public override int CompareItem(Position x, Position y)
        {
            return FGSHelper.CompareItem(View, x, y);
        }

        public override Queue<ObjectGroupHolder> GroupItem(Position item)
        {
            return FGSHelper.GroupItem(View, item);
        }
    }
}
