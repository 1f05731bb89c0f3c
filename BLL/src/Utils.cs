using System;
using System.Collections.Generic;
using System.Linq;
using DAL;

namespace BLL
{
    /// <summary>
    /// Änderungsprotokoll (Feld: alt -> neu) und Schreiben von Protokoll-Einträgen.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Hängt bei einer Abweichung "Feld: alt -> neu\r\n" an s an und gibt den neuen Wert zurück.
        /// </summary>
        public static T GetChanges<T>(string field, T neu, T alt, ref string s)
        {
            if (!EqualityComparer<T>.Default.Equals(neu, alt))
                s += field + ": " + ToText(alt) + " -> " + ToText(neu) + "\r\n";
            return neu;
        }

        /// <summary>
        /// Wie GetChanges, setzt das Datum aber auf das Tagesende (23:59:59).
        /// </summary>
        public static DateTime GetChanges_SetEndOfDay(string field, DateTime neu, DateTime alt, ref string s)
        {
            return GetChanges(field, EndOfDay(neu), alt, ref s);
        }

        public static DateTime? GetChanges_SetEndOfDay(string field, DateTime? neu, DateTime? alt, ref string s)
        {
            return GetChanges(field, neu.HasValue ? EndOfDay(neu.Value) : (DateTime?)null, alt, ref s);
        }

        private static DateTime EndOfDay(DateTime d)
        {
            return d.Date.AddDays(1).AddSeconds(-1);
        }

        private static string ToText(object o)
        {
            if (o == null) return "[leer]";
            if (o is DateTime) return ((DateTime)o).ToString("dd.MM.yyyy HH:mm:ss");
            if (o is bool) return (bool)o ? "Ja" : "Nein";
            return o.ToString();
        }

        public static void LogWithNewEntities(string text, int typ)
        {
            LogWithNewEntities(text, typ, -1, -1);
        }

        /// <summary>
        /// Schreibt den Eintrag über einen eigenen Kontext, damit offene Änderungen des Aufrufers nicht mitgespeichert werden.
        /// </summary>
        public static void LogWithNewEntities(string text, int typ, int maxGANr, int maxPosNr)
        {
            using (AIT2COUPEntities en = DT.GetNewEntities())
            {
                LogWithEntities(text, typ, maxGANr, maxPosNr, en, true);
            }
        }

        /// <summary>
        /// Legt den Protokoll-Eintrag in en an; gespeichert wird nur mit bSave.
        /// MaxGANr/MaxPosNr: -1 = nicht gesetzt.
        /// </summary>
        public static void LogWithEntities(string text, int typ, int maxGANr, int maxPosNr, AIT2COUPEntities en, bool bSave = true)
        {
            Protokoll p = new Protokoll();
            p.Zeitpunkt = DateTime.Now;
            p.Detailtext = text;
            p.Node = Environment.MachineName;
            p.Typ = typ;
            p.MaxGANr = maxGANr >= 0 ? maxGANr : (int?)null;
            p.MaxPosNr = maxPosNr >= 0 ? maxPosNr : (int?)null;
            if (PermissionManager.CurrentUser != null)
            {
                int nr = PermissionManager.CurrentUser.BenutzerNr;
                p.Benutzer = en.Benutzer.FirstOrDefault(n => n.BenutzerNr == nr);
            }
            en.AddToProtokoll(p);
            if (bSave)
                en.SaveChanges();
        }

        public static string GetTypText(int? typ)
        {
            if (!typ.HasValue) return "";
            switch (typ.Value)
            {
                case Logtype.Info: return "Info";
                case Logtype.Warning: return "Warnung";
                case Logtype.Error: return "Fehler";
                case Logtype.Delete: return "Löschung";
                default: return typ.Value.ToString();
            }
        }
    }
}
