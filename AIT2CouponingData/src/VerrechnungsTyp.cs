namespace AIT2CouponingData
{
    /// <summary>
    /// Verrechnungsart (Werte von Unternehmen/Beleg.VerrechnungTyp; 0 = Spaltenvorgabe)
    /// </summary>
    public enum VerrechnungsTyp
    {
        None = 0,
        Keine = None,
        Mail = 1,
        Papier = 2,
        GS = Papier,
        Webservice = 5
    }
}
