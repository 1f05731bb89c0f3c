namespace DAL
{
    /// <summary>
    /// Codes für Protokoll.Typ (fern von den im Code direkt verwendeten 11, 30, 35, 36, 50, 51, 71, 72, 10007, 15005, 15006).
    /// </summary>
    public enum ProtokollTyp { Fehler = 3, DeaktiviereAktion = 40, ReAktiviereAktion = 41, DeaktiviereUnternehmen = 42, ReAktiviereUnternehmen = 43, DeleteAktion = 44, DeleteCoupon = 45, DeaktiviereCoupon = 46, ReAktiviereCoupon = 47, AutoExportAnstoss = 60, AutoExportAusfuehrung = 61, AutoExportFehler = 62, AutoExportVerzoegerung = 63 }

    /// <summary>
    /// Priorität eines Protokolleintrags (wie BLL Info/Error).
    /// </summary>
    public enum LogPrio { Normal = 1, ERROR = 3 }

    public static class VALog
    {
        /// <summary>
        /// Keep these numbers apart from ProtokollTyp and from the directly used 10007, 15005 and
        /// 15006, whose ranges they continue.
        /// </summary>
        public enum LogEventID { StammdatenDaDiAlleGeloescht = 10008, AbrechnungsdatenKomplettGeloescht = 10009, StammdatenOrange = 15010, StammdatenOrangeFehler = 15011, StammdatenAktionOrange = 15012, StammdatenAktionOrangeFehler = 15013, StammdatenAktionOrangeAbgelehnt = 15014 }
    }
}

namespace DAL.Util
{
    /// <summary>
    /// The same applies here: 15007 and 15008 follow the directly used 15005 and 15006 and must not
    /// reuse them.
    /// </summary>
    public enum LogStatements { BenutzerAnlage = 20, BenutzerAenderung = 21, BenutzerKennwortAenderung = 22, CouponSapDatendienst = 15007, CouponSapDatendienstProtokoll = 15008 }
}
