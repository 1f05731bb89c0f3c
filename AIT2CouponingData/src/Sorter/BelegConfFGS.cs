using System.Collections.Generic;
using DAL;

namespace AIT2CouponingData.Sorter
{
    /// <summary>
    /// Filter/Gruppierer/Sortierer der BelegConf-Listen.
    /// </summary>
    public class BelegConfFGS : FilterGroupSortBase<BelegConf>
    {
        /// <summary>
        /// The view supplies the sort and group descriptions used below.
        /// </summary>
        public BelegConfFGS(TCollectionView view) : base(view) { }

        public override bool FilterItem(BelegConf item)
        {
            // ConfStatusSet counts only when it is a string; otherwise that field is null. Dates
            // are searched in the dd.MM.yyyy form.
            return FGSHelper.FilterItem(this,
                item.BelegText, item.CustomerId, item.DeliveryNumber, item.WarehouseJobNumber, item.ConfStatusSet as string,
                FGSHelper.Datum(item.BuchungsDatum), FGSHelper.Datum(item.ConfDatum));
        }

        public override int CompareItem(BelegConf x, BelegConf y)
        {
            return FGSHelper.CompareItem(View, x, y);
        }

        public override Queue<ObjectGroupHolder> GroupItem(BelegConf item)
        {
            return FGSHelper.GroupItem(View, item);
        }
    }
}
