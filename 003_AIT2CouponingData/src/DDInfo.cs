namespace AIT2CouponingData
{
    /// <summary>
    /// Art der Datendienst-Datei (Werte von DatendienstInfo.Typ; 3/4/5 XML Unternehmen/Coupons/Aktionen, 6/7 PV voll/inkrementell)
    /// </summary>
    public enum DDInfoTyp
    {
        Pharma = 3,
        Coupon = 4,
        Aktionen = 5,
        PV_Full = 6,
        PV_Incr = 7
    }

    /// <summary>
    /// Herkunft der Datendienst-Datei (Werte von DatendienstInfo.Quelle)
    /// </summary>
    public enum DDInfoQuelle
    {
        XML = 1
    }
}
