namespace AIT2CouponingData
{
    /// <summary>
    /// Entscheidet, ob ein Eintrag in der Sicht bleibt.
    /// </summary>
    public interface IFilter
    {
        bool FilterItem(object item);
    }
}
