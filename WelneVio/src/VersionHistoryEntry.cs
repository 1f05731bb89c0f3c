/*
 * Mutable data record for one VersionHistory entry; unset properties stay null or false.
 */
using System;

namespace WelneVio
{
    public class VersionHistoryEntry
    {
        public Version Versionsnummer { get; set; }
        public Version VersionsnummerShow { get; set; }
        public string URL { get; set; }
        public bool bUseVersionsnummerShow { get; set; }
    }
}
