using System;
using System.Collections.Generic;
using System.Linq;
using BLL;
using DAL;
using Xunit;

namespace Tests.BLL
{
    public class RegelnTests
    {
        [Theory]
        [InlineData(ExportStatus.Online, ExportStatus.Geaendert, ExportStatus.ZuDeaktivieren, ExportStatus.Geaendert)]
        [InlineData(ExportStatus.Neu, ExportStatus.Neu, ExportStatus.Deaktiviert, ExportStatus.Neu)]
        [InlineData(ExportStatus.Deaktiviert, ExportStatus.ZuDeaktivieren, ExportStatus.Deaktiviert, ExportStatus.Geaendert)]
        [InlineData(ExportStatus.AbgelaufenG, ExportStatus.Geaendert, ExportStatus.ZuDeaktivieren, ExportStatus.Geaendert)]
        public void ExportStatusUebergaenge(ExportStatus vorher, ExportStatus update, ExportStatus deaktivieren, ExportStatus aktivieren)
        {
            Assert.Equal(update, ExportStatusManager.Update(vorher));
            Assert.Equal(deaktivieren, ExportStatusManager.Deaktivieren(vorher));
            Assert.Equal(aktivieren, ExportStatusManager.Aktivieren(vorher));
            // Neu always yields Neu, whatever the status before.
            Assert.Equal((int)ExportStatus.Neu, ExportStatusManager.Neu((int)vorher));
        }

        [Fact]
        public void ExportStatusTextUnbekannt()
        {
            Assert.Equal("Exportstatus: zu Deaktivieren", ExportStatusManager.GetText(20));
            // Codes without a text give "Unbekannt" instead of throwing.
            Assert.Equal("Exportstatus: Unbekannt", ExportStatusManager.GetText(99));
        }

        [Theory]
        [InlineData("Herbapoint-Kennwort")]
        [InlineData("äöü €")]
        public void RijndaelBeideRichtungen(string text)
        {
            // A 32-byte key and a 16-byte IV, fixed only for this test.
            byte[] key = Enumerable.Range(1, 32).Select(n => (byte)n).ToArray();
            byte[] iv = Enumerable.Range(1, 16).Select(n => (byte)(n * 3)).ToArray();
            using (var r = new RijndaelHelper(key, iv))
            {
                string enc = r.Encrypt(text);
                // Umlauts and € survive the round trip, so non-ASCII text is preserved.
                Assert.NotEqual(text, enc);
                Assert.Equal(text, r.Decrypt(enc));
            }
        }

        [Fact]
        public void KennwortHashUndPruefung()
        {
            var b = new Benutzer { BenutzerName = "meier" };
            PermissionManager.ChangePassword(b, "geheim");
            Assert.NotEqual("geheim", b.Passwort);
            // The stored password is the hash of the password salted with the user's own Salt.
            Assert.Equal(PermissionManager.GeneratePasswordHash("geheim", b.Salt), b.Passwort);

            bool ok, deaktiviert;
            PermissionManager.CheckLogin(b, "geheim", out ok, out deaktiviert);
            Assert.True(ok && !deaktiviert);
            // Passwords are case-sensitive.
            PermissionManager.CheckLogin(b, "Geheim", out ok, out deaktiviert);
            Assert.False(ok);
            b.istDeaktiviert = true;
            PermissionManager.CheckLogin(b, "geheim", out ok, out deaktiviert);
            // A deactivated user still passes the password check. Deactivation is reported
            // separately.
            Assert.True(ok && deaktiviert);
            PermissionManager.CheckLogin(null, "", out ok, out deaktiviert);
            Assert.False(ok);
            // An empty stored password never lets a login pass, even with an empty input.
            PermissionManager.CheckLogin(new Benutzer { BenutzerName = "leer", Passwort = "" }, "", out ok, out deaktiviert);
            Assert.False(ok);
        }

        [Theory]
        [InlineData(" Meier ", true)]
        [InlineData("MÜLLER", true)]
        [InlineData("Meierhofer", false)]
        public void BenutzerDuplikat(string name, bool doppelt)
        {
            // Names are trimmed and compared without case, umlauts included. Null entries are
            // skipped, and a longer name containing one is no duplicate.
            Assert.Equal(doppelt, BenutzerBO.IsDuplicate(new[] { "meier", "müller", null }, name));
        }

        [Fact]
        public void ReorganisationNurJahreAelterAlsDreiJahre()
        {
            // Reference year 2026 keeps the years up to 2022, and 2023 is dropped. The duplicate
            // 2021 appears once, newest first, each as its 31 December.
            var lst = SystemBO.GetReorganisationsDaten(new[] { 2019, 2021, 2022, 2023, 2021 }, new DateTime(2026, 1, 15));
            Assert.Equal(new[] { new DateTime(2022, 12, 31).ToShortDateString(), new DateTime(2021, 12, 31).ToShortDateString(), new DateTime(2019, 12, 31).ToShortDateString() }, lst);
            Assert.Equal(new DateTime(2022, 12, 31), DateTime.Parse(lst.First()));
            // The cut-off depends on the year alone: on 30 December 2026, 2023 is still too
            // recent.
            Assert.Empty(SystemBO.GetReorganisationsDaten(new[] { 2023 }, new DateTime(2026, 12, 30)));
        }

        [Fact]
        public void AbrechnungsAuswahl()
        {
            DateTime stichtag = new DateTime(2026, 6, 15);
            Func<int, Coupon> neu = nr => new Coupon { CouponNr = nr, IstAktivApo = true, Von = new DateTime(2026, 1, 1),
                Bis = new DateTime(2026, 12, 31, 23, 59, 59), BisAbrechnung = new DateTime(2027, 3, 31), DatendienstGuid = Guid.NewGuid() };
            var offen = neu(1);
            var inaktiv = neu(2); inaktiv.IstAktivApo = false;
            var zukunft = neu(3); zukunft.Von = stichtag;
            var vorbei = neu(4); vorbei.BisAbrechnung = stichtag.AddDays(-1);
            var abgelaufen = neu(5); abgelaufen.Bis = new DateTime(2026, 5, 31, 23, 59, 59);
            var initial = neu(6);
            var fertig = neu(7); fertig.Bis = abgelaufen.Bis;

            var ci = new List<CouponInitial> { new CouponInitial { Coupon_DatendienstGuid = initial.DatendienstGuid.Value, Ab = new DateTime(2026, 3, 1) } };
            var abgerechnet = new Dictionary<int, DateTime> { { 1, new DateTime(2026, 4, 30) }, { 7, new DateTime(2026, 5, 31) } };

            // Excluded: 2 is inactive, 3 starts on the cut-off day, 4's billing period ended
            // before it, and 7 is billed up to its end.
            var res = CouponBO.SelectAbrechnung(new List<Coupon> { offen, inaktiv, zukunft, vorbei, abgelaufen, initial, fertig }, ci, abgerechnet, stichtag);

            Assert.Equal(new[] { 1, 5, 6 }, res.Select(n => n.CouponNr));
            Assert.Equal(new DateTime(2026, 1, 1), offen.VonAbrechnungAktuell);
            // Billing runs to the last second of the cut-off day.
            Assert.Equal(stichtag.AddDays(1).AddSeconds(-1), offen.BisAbrechnungAktuell);
            // An expired coupon is billed up to its own end.
            Assert.Equal(abgelaufen.Bis, abgelaufen.BisAbrechnungAktuell);
            // A coupon in CouponInitial starts billing at its Ab date.
            Assert.Equal(new DateTime(2026, 3, 1), initial.VonAbrechnungAktuell);
            // Without the billed-dates map, 7 is selected as well.
            Assert.Equal(4, CouponBO.SelectAbrechnung(new List<Coupon> { offen, abgelaufen, initial, fertig }, ci, null, stichtag).Count);
        }
    }
}
