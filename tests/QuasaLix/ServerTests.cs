using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using QuasaLix;
using Xunit;

namespace Tests.QuasaLix
{
    public class ServerTests
    {
        /// <summary>
        /// A separate folder per run, so leftovers from earlier runs cannot interfere.
        /// </summary>
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "QuasaLixTests" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// One server serves every case, started during static initialisation. A failure there
        /// fails all tests of the class.
        /// </summary>
        static readonly Server Hilfe = Starte();

        static Server Starte()
        {
            string zip = Path.Combine(Dir, "Handbuch.zip");
            using (var zs = new ZipOutputStream(File.Create(zip)))
            {
                foreach (var (name, text) in new[] { ("index.html", "Startseite"), ("Kapitel/Seite1.html", "Seite eins") })
                {
                    zs.PutNextEntry(new ZipEntry(name));
                    var b = Encoding.UTF8.GetBytes(text);
                    zs.Write(b, 0, b.Length);
                }
            }
            var server = new Server(null, zip);
            server.InitServer();
            return server;
        }

        [Theory]
        [InlineData("/", 200, "Startseite")]
        [InlineData("/KAPITEL/seite1.HTML", 200, "Seite eins")]
        [InlineData("/kapitel/fehlt.html", 404, "Not Found")]
        [InlineData("/clientisalive.html?content=Kapitel/Seite1.html", 200, "OK")]
        public void LiefertSeitenAusDemZip(string pfad, int status, string text)
        {
            Assert.True(Hilfe.IsRunning);
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)WebRequest.Create(Hilfe.GetURL(pfad)).GetResponse(); }
            catch (WebException e) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var sr = new StreamReader(resp.GetResponseStream()))
            {
                Assert.Equal(status, (int)resp.StatusCode);
                Assert.Contains(text, sr.ReadToEnd());
            }
        }

        // Der Start wie ihn das Hauptprogramm aufruft; WinForms braucht unter Mono ein X-Display.
        [Fact]
        public void StartMitFehlendemZipEndetMit13()
        {
            // xvfb-run -a picks a free display number. The /log value is a prefix that gets
            // today's date appended.
            var psi = new ProcessStartInfo("xvfb-run", $"-a mono \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuasaLix.exe")}\" /zip=\"{Path.Combine(Dir, "fehlt.zip")}\" /url=\"\" /log=\"{Path.Combine(Dir, "AIT2COUPHilfe")}\"") { UseShellExecute = false };
            using (var p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(13, p.ExitCode);
            }
            // The file name is the prefix plus yyyyMMdd plus ".log".
            Assert.Contains("Exitcode 13", File.ReadAllText(Path.Combine(Dir, "AIT2COUPHilfe" + DateTime.Now.ToString("yyyyMMdd") + ".log")));
        }
    }
}
