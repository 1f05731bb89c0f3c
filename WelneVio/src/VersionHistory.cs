using System;
using System.Collections.Generic;
using System.Linq;

namespace WelneVio
{
    public static class VersionHistory
    {
        private static List<VersionHistoryEntry> lstVersionHistory;

        static VersionHistory()
        {
            lstVersionHistory = new List<VersionHistoryEntry>();
            lstVersionHistory.Add(new VersionHistoryEntry());
            lstVersionHistory[lstVersionHistory.Count-1].URL = "index.html#version1_0_7_0gutschriftsanforderungsenden";
            lstVersionHistory[lstVersionHistory.Count - 1].Versionsnummer = new Version(1, 0, 7, 1);
            lstVersionHistory[lstVersionHistory.Count - 1].VersionsnummerShow = new Version(1, 0, 7, 0);
            lstVersionHistory[lstVersionHistory.Count - 1].bUseVersionsnummerShow = true;
        }

        /// <summary>
        /// Gibt den letzten Eintrag mit der Versionsnummer vCurrent zurück, sofern diese größer als vLastLogin ist, sortiert nach Versionnummer
        /// </summary>
        /// <param name="vLastLogin">Version des letzten Logins</param>
        /// <param name="vCurrent">Version der aktuell laufenden Software</param>
        public static VersionHistoryEntry GetLastEntryWithCurrentVersion(Version vLastLogin, Version vCurrent)
        {
            return lstVersionHistory.Where(n => n.Versionsnummer == vCurrent && n.Versionsnummer > vLastLogin).OrderByDescending(n=>n.Versionsnummer).FirstOrDefault();
        }

        /// <summary>
        /// Prüft, ob Einträge mit Versionsnummer zwischen vLastLogin und vCurrent existieren
        /// </summary>
        /// <param name="vLastLogin">Version des letzten Logins</param>
        /// <param name="vCurrent">Version der aktuell laufenden Software</param>
        public static bool ExistsEntryBetweenVersions(Version vLastLogin, Version vCurrent)
        {
          return lstVersionHistory.Where(n => n.Versionsnummer <= vCurrent && n.Versionsnummer > vLastLogin).Any();
        }
    }
}
