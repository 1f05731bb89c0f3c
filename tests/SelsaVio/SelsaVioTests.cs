extern alias SelsaVioExe;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;
using SV = SelsaVioExe::SelsaVio;
using SVDAL = SelsaVioExe::SelsaVio.DAL;

namespace Tests.SelsaVio
{
    public class SelsaVioTests
    {
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SelsaVioTests" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Each entry path is split into folder and file name. Root entries get an empty folder.
        /// </summary>
        static byte[] Zip(params (string name, string text)[] files)
        {
            var ms = new MemoryStream();
            var zm = new SV.ZipManager(ms);
            foreach (var (name, text) in files)
                zm.AddFileFromStream(Path.GetFileName(name), Path.GetDirectoryName(name), new MemoryStream(Encoding.UTF8.GetBytes(text)));
            zm.Close();
            return ms.ToArray();
        }

        // Runs the DBVersion's Init methods as DBUpgradeMgmt does before CreateDB (false) or an upgrade step (true).
        static SVDAL.DBVersionBase Init(SVDAL.DBVersionBase v, bool bUpgrade)
        {
            // InitDBVersion is private static and reached by name, so renaming it breaks this only
            // when the test runs.
            typeof(SVDAL.DBUpgradeMgmt).GetMethod("InitDBVersion", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { v, bUpgrade });
            return v;
        }

        /// <summary>
        /// All command slots are joined so the regexes see every statement, whichever slot it sits
        /// in.
        /// </summary>
        static string Sql(SVDAL.DBDefinition d) => d.CommandDrop + d.CommandCreate + d.CommandAlter + d.CommandIndex + d.CommandUpdate;

        static IEnumerable<string> Tables(IEnumerable<SVDAL.DBDefinition> defs)
        {
            return defs.SelectMany(d => Regex.Matches(Sql(d), @"CREATE TABLE (\w+)").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void VersionChain_CreateThenUpgradesReachTheLatestSchema(bool bUpd)
        {
            // The main database and the UPD database each have their own chain, starting from
            // their own version 001.
            List<SVDAL.DBUpgradeInfo> chain = bUpd ? SVDAL.DBUpgradeMgmt.UpgradeInfosUPD : SVDAL.DBUpgradeMgmt.UpgradeInfos;
            SVDAL.DBVersionBase create = Init(bUpd ? (SVDAL.DBVersionBase)new SVDAL.UPDDBVersion001() : new SVDAL.DBVersion001(), false);

            // CreateDB writes version 1, each step starts where the one before ended and writes its own number
            Assert.Contains(create.lstCreates, d => Regex.IsMatch(Sql(d), @"INSERT INTO DBVersion\(VersionsNummer\) VALUES ?\(1\)"));
            // With 3 steps, FromVersion must be 1, 2, 3 and ToVersion 2, 3, 4. A gap, duplicate or
            // reordering fails here.
            Assert.Equal(Enumerable.Range(1, chain.Count).Select(i => i.ToString()), chain.Select(n => n.FromVersion));
            Assert.Equal(Enumerable.Range(2, chain.Count).Select(i => i.ToString()), chain.Select(n => n.ToVersion));
            var tables = new HashSet<string>(Tables(create.lstCreates), StringComparer.OrdinalIgnoreCase);
            foreach (var step in chain)
            {
                var v = Init(step.Upgradeskript, true);
                // The version update may sit in either list. \b keeps version 1 from matching 10.
                Assert.Contains(v.lstPostUpgrade.Concat(v.lstUpgrade), d => Regex.IsMatch(Sql(d), @"UPDATE DBVersion SET Versionsnummer = " + step.ToVersion + @"\b"));
                // Tables created inside an upgrade step count as well as those in its create list.
                tables.UnionWith(Tables(v.lstUpgrade.Concat(v.lstCreates)));
            }

            // the tables of version 1 plus all upgrades are those of the latest snapshot
            var latest = chain.Last().Upgradeskript;
            ((SVDAL.IDBVersionInit)latest).InitTables();
            Assert.Equal(Tables(latest.lstCreates).OrderBy(n => n, StringComparer.OrdinalIgnoreCase), tables.OrderBy(n => n, StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
        }

        [Theory]
        [InlineData("AIT2COUP_at_20240105123000.bak", "AIT2COUP", "2024-01-05T12:30:00")]
        [InlineData("AIT2COUP_Upd_at_20231231235959.bak", "AIT2COUP_Upd", "2023-12-31T23:59:59")]
        [InlineData("AIT2COUP_at_202401051230.bak", null, null)]
        [InlineData("AIT2COUP_at_20240105123000.baktest", null, null)]
        [InlineData("_at_20240105123000.bak", null, null)]
        [InlineData("AIT2COUP.bak", null, null)]
        public void BackupFileName_Parse(string name, string db, string when)
        {
            var f = new SVDAL.DB.DSQLBackupFile() { Name = name };
            Assert.Equal(db != null, f.Parse(SV.Aufgaben.SEPERATOR, "yyyyMMddHHmmss"));
            if (db != null)
            {
                Assert.Equal(db, f.DBName);
                Assert.Equal(DateTime.Parse(when), f.DateTime_DateTime);
            }
        }

        [Fact]
        public void BackupShareCopy_KeepsTheNewestGenerationsOfThatDB()
        {
            string local = Directory.CreateDirectory(Path.Combine(Dir, "lokal")).FullName;
            string share = Directory.CreateDirectory(Path.Combine(Dir, "share")).FullName;
            // The share holds three AIT2COUP backups and an older one of AIT2COUP_Upd. With 2
            // generations, copying 0104 leaves 0103 and 0104. The _Upd file stays because it
            // belongs to another database.
            foreach (var n in new[] { "AIT2COUP_at_20240101000000.bak", "AIT2COUP_at_20240102000000.bak", "AIT2COUP_at_20240103000000.bak", "AIT2COUP_Upd_at_20230101000000.bak" })
                File.WriteAllText(Path.Combine(share, n), "");
            File.WriteAllText(Path.Combine(local, "AIT2COUP_at_20240104000000.bak"), "neu");
            var settings = new SVDAL.DB.BackupSettings() { Generations = 2, SicherungsstreckePfad = share };

            bool ok = (bool)typeof(SV.Aufgaben).GetMethod("CopyAndDeleteOldFiles", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null,
                new object[] { settings, "AIT2COUP", SV.Aufgaben.SEPERATOR, Path.Combine(local, "AIT2COUP_at_20240104000000.bak"), Path.Combine(share, "AIT2COUP_at_20240104000000.bak") });

            Assert.True(ok);
            // Ordinal order sorts "AIT2COUP_Upd" first because 'U' sorts before 'a'.
            Assert.Equal(new[] { "AIT2COUP_Upd_at_20230101000000.bak", "AIT2COUP_at_20240103000000.bak", "AIT2COUP_at_20240104000000.bak" },
                Directory.GetFiles(share).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void ZipRoundTrip_FoldersAndContentFilter()
        {
            // The second argument is the content filter. Only Info.txt is loaded with content, and
            // other entries have null Content.
            var zip = new SV.ZipInManager(Zip(("Info.txt", "1.2.3"), ("a/b/c.xml", "<x/>")), "Info.txt");

            var root = zip.GetFilesFromFolder("");
            Assert.Equal("Info.txt", Assert.Single(root).FileName);
            Assert.Equal("1.2.3", Encoding.UTF8.GetString(root[0].Content));
            var sub = Assert.Single(zip.GetFilesFromFolder("a\\b"));
            Assert.Equal("c.xml", sub.FileName);
            Assert.Null(sub.Content);
        }

        [Theory]
        [InlineData("Anderes.txt", "1.2.3\r\nBRIDALIN", "ZIP-File enthielt keine Info-Datei")]
        [InlineData("Info.txt", "1.2.3", "Unbekannter Info-Dateiaufbau")]
        [InlineData("Info.txt", "1.2.3\r\nANDERER", "Falscher Buildtyp")]
        public void ProgramUpdateZip_RefusedBeforeTheStore(string file, string info, string status)
        {
            // Each case fails on the info file before anything reaches the database: no info file,
            // a single line, or a wrong build type on the second line.
            var res = SV.Aufgaben.VerarbeiteProgZip(DateTime.Now, 1, Zip((file, info)), "AIT2COUPUpdate.zip");
            Assert.False(res.ActionResult);
            Assert.Equal(status, res.Status);
        }

        [Fact]
        public void UpdateSignature_ForeignOrMissingSignaturesRefused()
        {
            // Each call signs with a fresh random key, so these signatures never verify against
            // the expected key.
            string Sig(string s) { using (var rsa = new RSACryptoServiceProvider(2048)) return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(s), CryptoConfig.MapNameToOID("SHA1"))); }
            string Check(byte[] zip) => SV.ImportUpdate.CheckZipFileSignature(new MemoryStream(zip));

            // The checks run in this order: hash file present, two hash lines, both CAB and MSI
            // present, then the signatures. Only the last case gets as far as signature
            // verification.
            Assert.Equal("Kein Hashfile gefunden!", Check(Zip(("AIT2Couponing.msi", "m"), ("COUP1.cab", "c"))));
            Assert.Equal("Falsches Hashfile gefunden!", Check(Zip(("Hashes.txt", Sig("m")), ("AIT2Couponing.msi", "m"))));
            Assert.Equal("CAB/MSI fehlt!", Check(Zip(("Hashes.txt", Sig("m") + "\r\n" + Sig("c")), ("AIT2Couponing.msi", "m"))));
            Assert.Equal("MSI-File beschädigt!", Check(Zip(("Hashes.txt", Sig("m") + "\r\n" + Sig("c")), ("AIT2Couponing.msi", "m"), ("COUP1.cab", "c"))));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DatendienstZip_HashCheck(bool bTampered)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Couponing Datum=\"05.01.2024 10:00:00\"><Coupon Nr=\"1\" /></Couponing>");
            // The hash covers the XML text before the Hash attribute is added, with the Datum
            // value as second input. Changing Nr afterwards must break it.
            string hash = SV.DALH.GenerateHash(SV.DALH.GetXmlText(doc), "05.01.2024 10:00:00");
            doc.DocumentElement.SetAttribute("Hash", hash);
            string xml = doc.OuterXml.Replace("Nr=\"1\"", bTampered ? "Nr=\"2\"" : "Nr=\"1\"");
            var zi = new SV.ZipInManager(Zip(("Coupons_1.xml", xml))).GetFilesFromFolder("").Single();

            if (bTampered)
                Assert.Contains("ungültiger Hash", SV.Aufgaben.VerarbeiteDatendienstUpdateZIP(DateTime.Now, 1, new byte[0], zi, "Coupons_1.zip").Status);
            else // the hash fits: it goes on to the store, which needs SQL Server
                Assert.ThrowsAny<Exception>(() => SV.Aufgaben.VerarbeiteDatendienstUpdateZIP(DateTime.Now, 1, new byte[0], zi, "Coupons_1.zip"));
        }

        [Fact]
        public void DisabledUpdate_DoesNotBlockTheLaterTasks()
        {
            // the value as setup writes it under the vendor key (Mono keeps its own registry)
            Microsoft.Win32.Registry.SetValue(SV.Consts.REGPATH_BASE + SV.Consts.REGPATH, SV.Consts.REG_VALUE_DISABLEDOUPDATE, "1");
            try
            {
                // The second call must still report the disabled update and must not turn silent,
                // so the first call leaves nothing behind that hides later results.
                var first = SV.Aufgaben.DoCheckForUpdate_InLocalDB(false);
                var second = SV.Aufgaben.DoCheckForUpdate_InLocalDB(false);
                Assert.Equal("Update ist deaktiviert", first.Status);
                Assert.Equal("Update ist deaktiviert", second.Status);
                Assert.False(second.BeSilent);
            }
            finally
            {
                // The value is removed in finally so other tests never see a disabled update.
                // DeleteValue with false ignores a value that is already gone.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SV.Consts.REGPATH, true))
                    key?.DeleteValue(SV.Consts.REG_VALUE_DISABLEDOUPDATE, false);
            }
        }

        // Every answer on the command pipe ends with "bye"; the client reads until then.
        [Fact]
        public void ForceUpdate_NonNumericArgument_AnswerEndsWithBye()
        {
            var doCommand = typeof(SV.IPC.IPC).GetMethod("DoCommand", BindingFlags.NonPublic | BindingFlags.Static);
            // A non-numeric argument gets an error line, still followed by bye.
            Assert.Equal("Invalid Argument!\r\nbye", doCommand.Invoke(null, new object[] { "ForceUpdate abc", null }));
        }

        // The upload switches as the main program and the setup start them; exit codes as the OS passes them on (low byte on Linux).
        [Theory]
        [InlineData("/uploadddupdate", "fehlt.zip", 7010)]
        [InlineData("/uploadddupdate", "OhneXml.zip", 7002)]
        [InlineData("/uploadpvupdate", "fehlt.zip", 7110)]
        [InlineData("/uploadpvupdate", "Daten2024xx.zip", 7101)]
        [InlineData("/uploadpvupdate", "PV202413.zip", 7102)]
        [InlineData("/uploadddupdate", "LeeresXml.zip", 7004, "Leer.xml")]
        [InlineData("/uploadpvupdate", "Daten202401.zip", 7104)]
        public void UploadSwitches_ExitCodes(string sw, string file, int code, string entry = "Liesmich.txt")
        {
            string path = Path.Combine(Dir, file);
            // fehlt.zip is never written, so it yields the missing-file code. The other files hold
            // one empty entry.
            if (file != "fehlt.zip")
                File.WriteAllBytes(path, Zip((entry, "")));
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelsaVio.exe");
            // Under Mono the exe is started through mono; elsewhere it runs directly.
            var psi = new ProcessStartInfo(Type.GetType("Mono.Runtime") != null ? "mono" : exe, (Type.GetType("Mono.Runtime") != null ? "\"" + exe + "\" " : "") + sw + " \"" + path + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // MONO_IOMAP=all lets Mono resolve paths case-insensitively and with backslashes.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // The output is collected so a wrong exit code shows what the program printed.
                string sOut = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                // Only the low byte survives as a Linux exit code. For example, 7010 & 0xFF = 98
                // and 7110 & 0xFF = 198, and all the codes used here stay distinct.
                Assert.True((code & 0xFF) == (p.ExitCode & 0xFF), sOut);
            }
        }
    }
}
