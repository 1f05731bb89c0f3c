/*
 * Numbers this record's four data fields, starting at one.
 */
namespace WebDAL.PV
{
    class ESatz
    {
        public enum DatenFeld { DSaetze = 1, ISaetze, USaetze, ZeilenZahl }
    }
}
