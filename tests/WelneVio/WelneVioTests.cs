using System;
using Microsoft.Win32;
using WelneVio;
using Xunit;

namespace Tests.WelneVio
{
    /// <summary>
    /// The per-user settings store (HKCU, Mono's registry emulation here) and the version history
    /// that decides whether the "what's new" help chapter is offered after an update.
    /// </summary>
    public class WelneVioTests
    {
        /// <summary>
        /// This must be the key ConfigStore writes under HKCU; the tests read it directly to see
        /// what was stored.
        /// </summary>
        const string REGPATH = @"Software\Obleza Telnovia Apotheker-AG\JALVORA Couponing";

        [Fact]
        public void ConfigStore_schreibt_Aenderungen_sofort_in_die_Registry()
        {
            ConfigStore.Zoom = 125;
            ConfigStore.DefaultPrinter = "Drucker Kasse 2";

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGPATH))
            {
                // Compared via ToString so the check holds whether Zoom is stored as a string or a
                // number.
                Assert.Equal("125", key.GetValue("Zoom").ToString());
                Assert.Equal("Drucker Kasse 2", key.GetValue("DefaultPrinter"));
            }
            Assert.Equal(125, ConfigStore.Zoom);
        }

        [Fact]
        public void ConfigStore_verwirft_Aenderungen_im_ReadOnly_Modus()
        {
            // Set before read-only mode so that a known value is stored first.
            ConfigStore.Width = 1100;
            ConfigStore.BeginReadOnly();
            try
            {
                ConfigStore.Width = 800;
            }
            finally
            {
                // finally ends read-only mode even if the set throws, so later tests can still
                // write.
                ConfigStore.EndReadOnly();
            }

            // Both the property and the registry still hold 1100, so the discarded write changed
            // neither.
            Assert.Equal(1100, ConfigStore.Width);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGPATH))
                Assert.Equal("1100", key.GetValue("Width").ToString());
        }

        [Theory]
        [InlineData("1.0.6.0", "1.0.7.1", true)]
        [InlineData("1.0.7.1", "1.0.7.1", false)]   // schon mit dieser Version angemeldet
        [InlineData("1.0.6.0", "1.0.8.0", false)]   // kein Eintrag genau zur laufenden Version
        public void VersionHistory_Eintrag_nur_zur_laufenden_neueren_Version(string letzterLogin, string aktuell, bool erwartet)
        {
            VersionHistoryEntry e = VersionHistory.GetLastEntryWithCurrentVersion(new Version(letzterLogin), new Version(aktuell));

            Assert.Equal(erwartet, e != null);
            if (erwartet)
                Assert.Equal("index.html#version1_0_7_0gutschriftsanforderungsenden", e.URL);
        }

        [Theory]
        [InlineData("1.0.6.0", "1.0.8.0", true)]
        [InlineData("1.0.7.1", "1.0.8.0", false)]
        [InlineData("1.0.6.0", "1.0.7.0", false)]
        public void VersionHistory_Eintraege_zwischen_letztem_Login_und_laufender_Version(string letzterLogin, string aktuell, bool erwartet)
        {
            Assert.Equal(erwartet, VersionHistory.ExistsEntryBetweenVersions(new Version(letzterLogin), new Version(aktuell)));
        }
    }
}
