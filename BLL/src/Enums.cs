namespace BLL
{
    /// <summary>
    /// Vergleichsstatus eines Datendienst-Objekts gegen die lokalen Daten. 0 = noch nicht verglichen.
    /// Die englischen Namen (WelneVio) sind dieselben Werte.
    /// </summary>
    public enum SyncState
    {
        None = 0,
        Neu = 1,
        Ident = 2,
        Geandert = 3,
        NEW = Neu,
        Identical = Ident,
        Updated = Geandert
    }

    /// <summary>
    /// Exportstatus von Aktion/Coupon/Unternehmen (Werte wie in spDoExportChecks/spMarkAllStammdatenAsExported).
    /// </summary>
    public enum ExportStatus
    {
        Neu = 0,
        Online = 5,
        Geaendert = 10,
        Abgelaufen = 15,
        AbgelaufenG = 16,
        ZuDeaktivieren = 20,
        Deaktiviert = 25,
        ExportOK = Online,
        Exportfehler = 30,
        PruefungNOK = 35
    }

    /// <summary>
    /// Art der Liste/des Drucks; Namen aus BLL und WelneVio für dieselbe Liste haben denselben Wert.
    /// </summary>
    public enum ListenArt
    {
        Protokoll,
        Coupon,
        Anforderung,
        Einzelnachweise,
        Auswertungsprotokoll,
        Artikelliste,
        ExportFehler,
        CouponDruck = Coupon,
        DruckLog = Coupon,
        GutschriftsanforderungDruck = Anforderung,
        GutschriftsAnforderung = Anforderung,
        EinzelnachweisDruck = Einzelnachweise,
        Einzelnachweis = Einzelnachweise,
        AuswertungsProtokollDruck = Auswertungsprotokoll,
        Auswertung = Auswertungsprotokoll
    }

    public enum PZNTyp
    {
        Unbekannt,
        AIT2,
        AIT1,
        AVS,
        Test
    }

    /// <summary>
    /// Position.PositionTyp / EinzelPosition.Typ; gleich DAL.Position.PositionsTyp_*.
    /// </summary>
    public enum PositionTyp
    {
        Coupon = DAL.Position.PositionsTyp_CouponEintrag,
        Beigabe = DAL.Position.PositionsTyp_CouponBeigabe,
        BonusArtikel = DAL.Position.PositionsTyp_CouponBonus,
        Produktverkauf = 15
    }

    public enum LoginFailure
    {
        Unbekannt,
        BenutzerOderKennwortFalsch,
        BenutzerDeaktiviert
    }

    /// <summary>
    /// Parameter.WawiTyp: 0 unbekannt, 5 keine WaWi, 10 AIT2, 20 AVS, 30 AIT, 40 Apo.
    /// </summary>
    public enum WaWiConnectionType
    {
        Unbekannt = 0,
        Fremdsoftware = 5,
        AIT2Connection = 10,
        AVSConnection = 20,
        AITConnection = 30,
        ApoConnection = 40,
        TestConnection = 99,
        Ungueltig = Unbekannt,
        NONE = Unbekannt,
        Keine = Fremdsoftware,
        Standalone = Fremdsoftware,
        JALVORA = AIT2Connection,
        AIT = AITConnection,
        LANBETO = AITConnection
    }

    /// <summary>
    /// BelegConf.ConfStatus der noch offenen Rücktransfers.
    /// </summary>
    public enum BelegConfStatus
    {
        BelegStatusConfirmation_Requested = DAL.BelegConf.ONLYADDED,
        BelegStatusConfirmation_Sent = DAL.BelegConf.UPLOADING
    }

    /// <summary>
    /// Protokoll.Typ
    /// </summary>
    public static class Logtype
    {
        public const int Info = 1;
        public const int Warning = 2;
        public const int Error = 3;
        public const int Delete = 4;
    }
}
