/*
 * Numbers this record's eight fields from one, in listed order.
 */
namespace WebDAL.PV
{
    class KSatz
    {
        public enum DatenFeld { DateiName = 1, Kennung, Gueltigkeitsdatum, GueltigkeitsdatumLetzte, Absender, DateiLang, Dateinummer, AnzahlFSaetze }
    }
}
