using System.Collections.Generic;
using DAL;

namespace AIT2CouponingData.Sorter
{
    /// <summary>
    /// Filter/Gruppierer/Sortierer der Protokoll-Listen.
    /// </summary>
    public class ProtokollFGS : FilterGroupSortBase<Protokoll>
    {
        /// <summary>
        /// The view supplies the sort and group descriptions used below.
        /// </summary>
        public ProtokollFGS(TCollectionView view) : base(view) { }

        public override bool FilterItem(Protokoll item)
        {
            // ProtokollNr and Zeitpunkt are searched as text. A missing Benutzer gives a null
            // field.
            return FGSHelper.FilterItem(this,
                item.ProtokollNr.ToString(), FGSHelper.Datum(item.Zeitpunkt), item.Detailtext, item.Node, item.TypUI,
                item.MaxGANrUI, item.MaxPosNrUI, item.Benutzer?.BenutzerName);
        }

        public override int CompareItem(Protokoll x, Protokoll y)
        {
            return FGSHelper.CompareItem(View, x, y);
        }

        public override Queue<ObjectGroupHolder> GroupItem(Protokoll item)
        {
            return FGSHelper.GroupItem(View, item);
        }
    }
}
