using System.ComponentModel;
using System.Globalization;

namespace AIT2CouponingData
{
    /// <summary>
    /// Gruppierung nach einer Spalte: PropertyName (auch Pfad wie "Aktion.Bezeichnung") liefert den Gruppenwert.
    /// </summary>
    public class TGroupDescription : GroupDescription
    {
        public TGroupDescription(string propertyName, string columnHeader, ListSortDirection direction)
        {
            PropertyName = propertyName;
            ColumnHeader = columnHeader;
            Direction = direction;
        }

        public string PropertyName { get; set; }
        public string ColumnHeader { get; set; }
        public ListSortDirection Direction { get; set; }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            // The group name is the value at PropertyName, which may be a dotted path. Level and
            // culture are not used.
            return Sorter.FGSHelper.Wert(item, PropertyName);
        }

        /// <summary>
        /// A new instance with the same three values, so changing the copy leaves the original as
        /// it is.
        /// </summary>
        public object Clone()
        {
            return new TGroupDescription(PropertyName, ColumnHeader, Direction);
        }
    }
}
