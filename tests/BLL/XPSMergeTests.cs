using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BLL.XPSOpt;
using Xunit;
using ZipInManager = global::SelsaVio.ZipInManager;
using ZipManager = global::SelsaVio.ZipManager;

namespace Tests.BLL
{
    /// <summary>
    /// Zusammenführen von XPS-Teilen (reine Zip/XML-Arbeit, wie ListenBO.MergePages es aufruft).
    /// </summary>
    public class XPSMergeTests
    {
        const string NS = "http://schemas.microsoft.com/xps/2005/06";

        /// <summary>
        /// Builds a one-document XPS package with the given number of pages. Every page carries the
        /// two placeholder Glyphs that MergeXPS replaces, and all pages share one font resource.
        /// </summary>
        static byte[] Teil(int seiten)
        {
            using (var ms = new MemoryStream())
            {
                var zip = new ZipManager(ms);
                // Folders are given with backslashes and the root as "", the same form
                // GetFilesFromFolder is queried with below.
                Add(zip, "", "FixedDocumentSequence.fdseq", "<FixedDocumentSequence xmlns=\"" + NS + "\"><DocumentReference Source=\"/Documents/1/FixedDocument.fdoc\" /></FixedDocumentSequence>");
                Add(zip, "Documents\\1", "FixedDocument.fdoc", "<FixedDocument xmlns=\"" + NS + "\">" +
                    string.Concat(Enumerable.Range(1, seiten).Select(n => "<PageContent Source=\"Pages/" + n + ".fpage\" />")) + "</FixedDocument>");
                for (int n = 1; n <= seiten; n++)
                    Add(zip, "Documents\\1\\Pages", n + ".fpage", "<FixedPage xmlns=\"" + NS + "\" Width=\"816\" Height=\"1056\">" +
                        "<Glyphs FontUri=\"/Resources/0B1C2D3E-0000-0000-0000-000000000001.odttf\" UnicodeString=\"Seite 12345 von 67890\" Indices=\"1;2;3\" />" +
                        "<Glyphs FontUri=\"/Resources/0B1C2D3E-0000-0000-0000-000000000001.odttf\" UnicodeString=\"Druck vom 12.34.5678, 90:12:34 - aus X\" /></FixedPage>");
                Add(zip, "Resources", "0B1C2D3E-0000-0000-0000-000000000001.odttf", "FONT");
                zip.Close();
                return ms.ToArray();
            }
        }

        static void Add(ZipManager zip, string ordner, string datei, string text)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                zip.AddFileFromStream(datei, ordner, ms);
        }

        [Fact]
        public void SeitenFortlaufendMitErsetztenPlatzhaltern()
        {
            byte[] ergebnis;
            using (var msOut = new MemoryStream())
            {
                var zipOut = new ZipManager(msOut);
                // Both values are carried across the MergeXPS calls by ref. After parts of 2 and 1
                // pages, pageCount is 4, one past the last page number, and first is false.
                int pageCount = 1;
                bool first = true;
                foreach (var teil in new[] { Teil(2), Teil(1) })
                    XPSOptimization.MergeXPS(msOut, new ZipInManager(teil), zipOut, ref pageCount, ref first, " von 3", "01.02.2026, 10:11:12", false, true);
                Assert.Equal(4, pageCount);
                Assert.False(first);
                zipOut.Close();
                ergebnis = msOut.ToArray();
            }

            var zin = new ZipInManager(ergebnis);
            // Pages from all parts are renumbered into one folder: 1 and 2 come from the first
            // part, 3 from the second.
            Assert.Equal(new[] { "1.fpage", "2.fpage", "3.fpage" }, zin.GetFilesFromFolder("Documents\\1\\Pages").Select(n => n.FileName).OrderBy(n => n));
            // The package-level entries appear once, even though two parts were merged.
            Assert.Single(zin.GetFilesFromFolder(""), n => n.FileName == "[Content_Types].xml");
            Assert.Single(zin.GetFilesFromFolder("_rels"));

            // Page 3 is the second part's only page, so its text shows that numbering continues
            // across parts.
            XDocument seite3 = XDocument.Load(new MemoryStream(zin.GetFilesFromFolder("Documents\\1\\Pages").Single(n => n.FileName == "3.fpage").Content));
            var glyphs = seite3.Descendants(XName.Get("Glyphs", NS)).ToList();
            Assert.Equal("Seite 3 von 3", (string)glyphs[0].Attribute("UnicodeString"));
            // The original Indices belonged to the old text, so they are dropped rather than kept
            // against the replaced string.
            Assert.Null(glyphs[0].Attribute("Indices"));
            Assert.Equal("Druck vom 01.02.2026, 10:11:12 - aus X", (string)glyphs[1].Attribute("UnicodeString"));

            // Schrift je Teil in eigenem Ordner, Dateiname (Schlüssel der Verschleierung) bleibt
            string font = (string)glyphs[0].Attribute("FontUri");
            Assert.EndsWith("/0B1C2D3E-0000-0000-0000-000000000001.odttf", font);
            // The first two path segments form the folder the font was copied into for this part.
            string[] teile = font.TrimStart('/').Split('/');
            Assert.Equal("FONT", Encoding.UTF8.GetString(zin.GetFilesFromFolder(teile[0] + "\\" + teile[1]).Single().Content));
        }
    }
}
