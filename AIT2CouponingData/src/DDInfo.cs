namespace AIT2CouponingData
{
    /// <summary>
    /// Art der Datendienst-Datei (Werte von DatendienstInfo.Typ; 3/4/5 XML Unternehmen/Coupons/Aktionen, 6/7 PV inkrementell/voll wie DatendienstManager.TYP_PV_INKRE/TYP_PV_VOLL)
    /// </summary>
    public enum DDInfoTyp
    {
        Pharma = 3,
        Coupon = 4,
        Aktionen = 5,
        PV_Incr = 6,
        PV_Full = 7
    }

    /// <summary>
    /// Herkunft der Datendienst-Datei (Werte von DatendienstInfo.Quelle)
    /// </summary>
    public enum DDInfoQuelle
    {
        XML = 1
    }
}
