using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using WebDAL.PV;
using Xunit;

namespace Tests.WebDAL
{
    public class DatendienstTests
    {
        // F records of the ART file: name, PK, nullable, F/V, length, format
        const string Felder = "PZN 1 0 F 7 PZN|Bezeichnung1 0 0 V 28 AN3|Bezeichnung2 0 1 V 28 AN3|Menge 0 1 V 16 MPG|Einheit 0 1 V 2 AN3|Darreichungsform 0 1 V 3 AN3|Veraenderungsdatum 0 1 F 8 DT8|AusserVerkehr 0 0 F 1 FLA|AEP 0 0 V 9 NU1|KKP 0 0 V 9 NU1|SGAnhang3Kennz 0 0 F 1 FLA|MwSt 0 0 V 3 NU1|AVP 0 0 V 9 NU1";
        const string Werte = "1234567|Aspirin|Tabletten|20|St|TAB|20231215|0|399|450|0|20|649";

        static string PVDatei(string kennung)
        {
            string[] f = Felder.Split('|');
            // K field 08 holds the F record count, 13 here; a test replaces "0813" to provoke a
            // count mismatch.
            string text = "00K\n01ART\n02" + kennung + "\n0320240101\n0420231201\n05TESTSENDER\n06ARTIKEL\n075001\n08" + f.Length + "\n";
            for (int i = 0; i < f.Length; i++)
            {
                string[] s = f[i].Split(' ');
                // F fields 01 to 07 are position, name, PK flag, nullable flag, F/V, length and
                // format, in that order.
                text += "00F\n01" + (i + 1) + "\n02" + s[0] + "\n03" + s[1] + "\n04" + s[2] + "\n05" + s[3] + "\n06" + s[4] + "\n07" + s[5] + "\n";
            }
            text += "00I\n" + String.Concat(Werte.Split('|').Select((w, i) => (i + 1).ToString("00") + w + "\n"));
            if (kennung == "GES")
                text += "00U\n011234567\n13659\n";
            // E field 04 is the total line count, including the five E lines. The last line has no
            // trailing newline, so the newlines so far plus 5 give the right number.
            int zeilen = text.Count(c => c == '\n') + 5;
            // E field 03 is 1 only for GES, matching the single U record added above.
            return text + "00E\n010\n021\n03" + (kennung == "GES" ? 1 : 0) + "\n04" + zeilen;
        }

        static string Zip(string eintrag, string inhalt)
        {
            // A unique temp name keeps parallel runs apart; Einspielen deletes the file
            // afterwards.
            string datei = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            using (ZipArchive zip = ZipFile.Open(datei, ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(eintrag).Open()))
                w.Write(inhalt);
            return datei;
        }

        static Exception Einspielen(string eintrag, string inhalt, bool voll)
        {
            string datei = Zip(eintrag, inhalt);
            try
            {
                // Record.Exception returns the thrown exception, or null, instead of failing the
                // test, so each test checks the type and message itself.
                return Record.Exception(() => new Datendienst().StarteDatendienst(null, null, datei, voll, new DateTime(2024, 1, 1)));
            }
            finally { File.Delete(datei); }
        }

        [Theory]
        [InlineData("ART.GES", true)]
        [InlineData("ART.UPD", false)]
        public void GueltigeDatei_WirdBisZumSqlServerGelesen(string eintrag, bool voll)
        {
            // K, F (and the empty D phase) pass; the first statement of the I phase needs SQL Server.
            Exception ex = Einspielen(eintrag, PVDatei(voll ? "GES" : "UPD"), voll);
            Assert.IsType<InvalidOperationException>(ex);
            // The stack trace ties the error to LeseISaetze, so an InvalidOperationException
            // thrown during an earlier phase does not pass.
            Assert.Contains("LeseISaetze", ex.StackTrace);
        }

        /// <summary>
        /// Each case changes a valid UPD file with a plain Replace. alt must occur in the generated
        /// text, otherwise the file stays valid and no PVException is thrown.
        /// </summary>
        [Theory]
        [InlineData("00K\n01ART", "01ART", "muss mit einem K-Satz beginnen")]
        [InlineData("0320240101\n", "", "Im K-Satz fehlen folgende Felder: Gueltigkeitsdatum")]
        [InlineData("02UPD", "02GES", "Dateiendung")]
        [InlineData("075001", "075002", "Dateityp")]
        [InlineData("0813", "0814", "angegeben: 14, gefunden: 13")]
        [InlineData("0813\n00F", "081\n00I\n00F", "Es wurden keine F-Sätze gefunden")]
        [InlineData("031\n040\n05F\n067\n07PZN", "030\n040\n05F\n067\n07PZN", "ohne Primary Key")]
        [InlineData("02Bezeichnung2", "02Bezeichnung3", "Die Spalte Bezeichnung2 wurde im Datendienst in den F-Sätzen nicht gefunden")]
        [InlineData("02AEP\n030\n040\n05V\n069\n07NU1", "02AEP\n030\n040\n05V\n069\n07AN3", "Die Spalte AEP ist im Datendienst vom Typ: AN3, erwartet wird: NU1")]
        [InlineData("02MwSt\n030\n040\n05V\n063", "02MwSt\n030\n040\n05V\n064", "Die Spalte MwSt hat im Datendienst die (maximale) Länge von 4")]
        [InlineData("02Menge\n030\n041", "02Menge\n030\n040", "Die Spalte Menge ist im Datendienst als nicht nullable")]
        public void FehlerhafteDatei_WirdAbgewiesen(string alt, string neu, string meldung)
        {
            Exception ex = Einspielen("ART.UPD", PVDatei("UPD").Replace(alt, neu), false);
            Assert.IsType<PVException>(ex);
            Assert.Contains(meldung, ex.Message);
        }

        [Fact]
        public void ZipOhneArtEintrag_WirdAbgewiesen()
        {
            // The entry is named ART.UPD but voll is true, so the full load looks for ART.GES and
            // rejects the archive.
            Exception ex = Einspielen("ART.UPD", PVDatei("UPD"), true);
            Assert.IsType<PVException>(ex);
            Assert.Contains("ART.GES", ex.Message);
        }

        [Theory]
        [InlineData(DatenSatz.ISatz, "INSERT INTO [dbo].ART (PZN, Bezeichnung1, Bezeichnung2, Menge, Einheit, Darreichungsform, Veraenderungsdatum, AusserVerkehr, AEP, KKP, SGAnhang3Kennz, MwSt, AVP) VALUES (@PZN, @Bezeichnung1, @Bezeichnung2, @Menge, @Einheit, @Darreichungsform, @Veraenderungsdatum, @AusserVerkehr, @AEP, @KKP, @SGAnhang3Kennz, @MwSt, @AVP)",
            "PZN:Int Bezeichnung1:VarChar Bezeichnung2:VarChar Menge:Decimal Einheit:VarChar Darreichungsform:VarChar Veraenderungsdatum:Date AusserVerkehr:Bit AEP:Int KKP:Int SGAnhang3Kennz:Bit MwSt:Int AVP:Int")]
        [InlineData(DatenSatz.USatz, "WHERE PZN = @PZN", "")]
        [InlineData(DatenSatz.DSatz, "UPDATE [dbo].ART SET GeloeschtAm = @GeloeschtAm WHERE PZN = @PZN", "PZN:Int")]
        public void Kommando_JeSatzart(DatenSatz satz, string sql, string parameter)
        {
            // No connection is involved; only the command text and the parameter names and types
            // are compared.
            SqlCommand cmd = Datendienst.GetCommand(satz, DateiTyp.ART);
            Assert.Equal(sql, cmd.CommandText);
            Assert.Equal(parameter, String.Join(" ", cmd.Parameters.Cast<SqlParameter>().Select(p => p.ParameterName + ":" + p.SqlDbType)));
        }
    }
}
