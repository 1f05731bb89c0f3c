using System.ComponentModel;

namespace AIT2CouponingData
{
    /// <summary>
    /// Sortierung einer Spalte: PropertyName wird gelesen, UIName ist der Spaltentitel, SortIndex die Reihenfolge.
    /// </summary>
    public class TSortDescription
    {
        public TSortDescription(string propertyName, string uiName, ListSortDirection direction, int sortIndex)
        {
            PropertyName = propertyName;
            UIName = uiName;
            Direction = direction;
            SortIndex = sortIndex;
        }

        public string PropertyName { get; set; }
        public string UIName { get; set; }
        public ListSortDirection Direction { get; set; }
        /// <summary>
        /// Orders several sort descriptions. Nothing here keeps the values unique.
        /// </summary>
        public int SortIndex { get; set; }

        /// <summary>
        /// A new instance with all four values copied.
        /// </summary>
        public object Clone()
        {
            return new TSortDescription(PropertyName, UIName, Direction, SortIndex);
        }
    }
}
