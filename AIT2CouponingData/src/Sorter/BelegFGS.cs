using System.Collections.Generic;
using DAL;

namespace AIT2CouponingData.Sorter
{
    /// <summary>
    /// Filter/Gruppierer/Sortierer der Beleg-Listen.
    /// </summary>
    public class BelegFGS : FilterGroupSortBase<Beleg>
    {
        /// <summary>
        /// The view supplies the sort and group descriptions used below.
        /// </summary>
        public BelegFGS(TCollectionView view) : base(view) { }

        public override bool FilterItem(Beleg item)
        {
            // Missing related objects give null fields. The date is searched in the dd.MM.yyyy
            // form.
            return FGSHelper.FilterItem(this,
                item.BelegNummerWithFlag, FGSHelper.Datum(item.Datum), item.Aktion?.Bezeichnung, item.Abwickler?.Bezeichnung,
                item.Erfasser?.BenutzerName, item.Coupons, item.TypUI, item.HCStatus);
        }

        public override int CompareItem(Beleg x, Beleg y)
        {
            return FGSHelper.CompareItem(View, x, y);
        }

        public override Queue<ObjectGroupHolder> GroupItem(Beleg item)
        {
            return FGSHelper.GroupItem(View, item);
        }
    }
}
