using System;
using System.IO;
using System.Reflection;
using System.Xml;
using BLL;
using DAL;
using Xunit;

namespace Tests.BLL
{
    /// <summary>
    /// Eine Datendienst-Datei, wie Export sie schreibt (SM.xml mit Hash im Zip), von Import gelesen.
    /// </summary>
    public class DatendienstTests
    {
        /// <summary>
        /// manipuliere changes the XML after the hash is computed, so any change it makes must fail
        /// the hash check.
        /// </summary>
        static string SchreibeDatei(Func<string, string> manipuliere)
        {
            var doc = new XmlDocument();
            doc.InsertBefore(doc.CreateXmlDeclaration("1.0", "utf-8", null), doc.DocumentElement);
            XmlElement xe = doc.CreateElement("Stammdaten");
            // The Datum string both goes into the file and salts the hash.
            string datum = new DateTime(2026, 3, 14, 9, 26, 53).ToDateTimeString();
            xe.SetAttribute("Datum", datum);
            xe.SetAttribute("Dateiversion", "1.02");
            doc.AppendChild(xe);
            var akt = new DDAktion { Bezeichnung = "Frühjahr", Beschreibung = "", DatendienstGuid = Guid.NewGuid().ToString("B"),
                Abwickler_GUID = Guid.NewGuid().ToString("B"), Von = new DateTime(2026, 3, 1), Bis = new DateTime(2026, 5, 31),
                BisAbrechnung = new DateTime(2026, 8, 31), ExportStatus = 5, ExportZaehler = 2 };
            xe.AppendChild(akt.ToXML(doc, 102));

            // GetXmlText is private and reached by reflection, so renaming it breaks this test
            // only at run time.
            var getXmlText = typeof(DatendienstManager).GetMethod("GetXmlText", BindingFlags.NonPublic | BindingFlags.Static);
            // The hash is computed before the Hash attribute is set.
            xe.SetAttribute("Hash", PermissionManager.GeneratePasswordHash((string)getXmlText.Invoke(null, new object[] { doc }), datum));

            string pfad = Path.GetTempFileName();
            using (var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(manipuliere(doc.OuterXml))))
            using (var fs = new FileStream(pfad, FileMode.Create))
            {
                var zip = new global::SelsaVio.ZipManager(fs);
                zip.AddFileFromStream(DatendienstManager.DATENDIENST_XML, "", ms);
                zip.Close();
            }
            return pfad;
        }

        [Fact]
        public void ImportLiestExportDatei()
        {
            string pfad = SchreibeDatei(s => s);
            var res = DatendienstManager.Import(pfad);
            File.Delete(pfad);

            Assert.False(res.ExceptionOccured, res.Exception);
            Assert.Equal("OK", res.Result);
            // The file date round-trips to the second.
            Assert.Equal(new DateTime(2026, 3, 14, 9, 26, 53), res.DateiDatum_Date);
            Assert.Equal("Frühjahr", Assert.Single(res.lstAktionen).Bezeichnung);
            Assert.Equal(new DateTime(2026, 8, 31), res.lstAktionen[0].BisAbrechnung);
        }

        [Fact]
        public void ImportVerweigertVeraenderteDatei()
        {
            // Changing one name after hashing must make the import refuse the whole file.
            string pfad = SchreibeDatei(s => s.Replace("Frühjahr", "Sommer"));
            var res = DatendienstManager.Import(pfad);
            File.Delete(pfad);

            Assert.True(res.ExceptionOccured);
            Assert.StartsWith("Die Datei ist beschädigt!", res.Exception);
            Assert.Null(res.lstAktionen);
        }

        [Fact]
        public void AktionOhneAbwicklerLiestSichAusDerEntitaet()
        {
            var dd = new DDAktion();
            dd.FromEntity(new Aktion { Bezeichnung = "Frühjahr" });
            // An Aktion without an Abwickler gives a null GUID, not an exception.
            Assert.Null(dd.Abwickler_GUID);
        }

        /// <summary>
        /// Ansprechpartner, Coupon-Produkte und Coupon-Codes ohne GUID schreibt ToXML mit leerer GUID; so gelesen werden sie ohne GUID gespeichert.
        /// </summary>
        [Fact]
        public void KindelementeOhneGuidUeberstehenXmlUndEntitaet()
        {
            var doc = new XmlDocument();
            var ap = new DDUnternehmenAP { Ansprechpartner = "Frau A", Telefon = "", Mail = "" };
            var apNeu = new DDUnternehmenAP();
            apNeu.FromXML(ap.ToXML(doc), null);
            apNeu.ToEntity(new UnternehmenAP(), new Unternehmen(), false);

            var ci = new DDCouponInhalt { PZN = "1234567", Bezeichnung = "Creme" };
            var ciNeu = new DDCouponInhalt();
            ciNeu.FromXML(ci.ToXML(doc), null);
            ciNeu.ToEntity(new CouponInhalt(), new Coupon(), false);

            var cc = new DDCouponCode { Code = "4711", Bemerkung = "", CodeTyp = "" };
            var ccNeu = new DDCouponCode();
            ccNeu.FromXML(cc.ToXML(doc), null, 102);
            var code = new CouponCode();
            ccNeu.ToEntity(code, new Coupon(), false);
            // The empty GUID written by ToXML comes back as null.
            Assert.Null(code.DatendienstGuid);
        }

        /// <summary>
        /// Die PV-Schalter des Hauptprogramms (/ddpvfull, /ddpvincr) übergeben DDInfoTyp an InsertPV, das mit den Konstanten des DatendienstManagers vergleicht.
        /// </summary>
        [Fact]
        public void PVTypenDesHauptprogrammsPassenZumDatendienstManager()
        {
            Assert.Equal(DatendienstManager.TYP_PV_VOLL, (int)global::AIT2CouponingData.DDInfoTyp.PV_Full);
            Assert.Equal(DatendienstManager.TYP_PV_INKRE, (int)global::AIT2CouponingData.DDInfoTyp.PV_Incr);
        }
    }
}
