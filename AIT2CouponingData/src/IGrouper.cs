using System.Collections.Generic;

namespace AIT2CouponingData
{
    /// <summary>
    /// Liefert für einen Eintrag je Gruppierungsebene einen Gruppenschlüssel.
    /// </summary>
    public interface IGrouper
    {
        Queue<ObjectGroupHolder> GroupItem(object item);
    }
}
