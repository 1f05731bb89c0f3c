using System.Collections.Generic;
using DAL;

namespace AIT2CouponingData.Sorter
{
    /// <summary>
    /// Filter/Gruppierer/Sortierer der AktionWrapper-Listen.
    /// </summary>
    public class AktionWrapperFGS : FilterGroupSortBase<AktionWrapper>
    {
        /// <summary>
        /// The view supplies the sort and group descriptions used below.
        /// </summary>
        public AktionWrapperFGS(TCollectionView view) : base(view) { }

        public override bool FilterItem(AktionWrapper item)
        {
            // A missing Aktion or Abwickler gives a null field here instead of throwing.
            return FGSHelper.FilterItem(this,
                item.Aktion?.AktionNr.ToString(), item.Aktion?.Bezeichnung, item.Aktion?.Beschreibung, item.Aktion?.Abwickler?.Bezeichnung);
        }

        public override int CompareItem(AktionWrapper x, AktionWrapper y)
        {
            return FGSHelper.CompareItem(View, x, y);
        }

        public override Queue<ObjectGroupHolder> GroupItem(AktionWrapper item)
        {
            return FGSHelper.GroupItem(View, item);
        }
    }
}
