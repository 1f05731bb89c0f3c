using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SelsaVio;

namespace BLL.XPSOpt
{
    /// <summary>
    /// Fügt die Seiten eines XPS-Teildokuments (zipIn) fortlaufend als Documents/1/Pages/{n}.fpage in zipOut ein.
    /// Ressourcen (Schriften, Bilder) kommen je Teil nach Resources/{Teil}/ (Dateiname bleibt, die Schriftverschleierung
    /// hängt an ihm). Die Platzhalter aus ListenBO.CreatePartPackage werden ersetzt. Das FixedDocument schreibt
    /// ListenBO.CreateMasterDocument.
    /// </summary>
    public static class XPSOptimization
    {
        /// <summary>
        /// These must match exactly the text ListenBO.CreatePartPackage puts on the part pages,
        /// because replacement is a plain string match inside each UnicodeString.
        /// </summary>
        public const string PLATZHALTER_DATUM = "12.34.5678, 90:12:34";
        public const string PLATZHALTER_SEITE = "Seite 12345 von 67890";

        private static readonly XNamespace XPS = "http://schemas.microsoft.com/xps/2005/06";

        public static void MergeXPS(MemoryStream msOut, ZipInManager zipIn, ZipManager zipOut, ref int pageCount, ref bool firstPage, string seitenBis, string druckdatum, bool istDemo, bool bPlatzhalterErsetzen)
        {
            // The package-level parts are written only with the first part. firstPage is passed by
            // ref, so later calls on the same zipOut skip them.
            if (firstPage)
            {
                WriteText(zipOut, "", "[Content_Types].xml",
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"fdseq\" ContentType=\"application/vnd.ms-package.xps-fixeddocumentsequence+xml\" />" +
                    "<Default Extension=\"fdoc\" ContentType=\"application/vnd.ms-package.xps-fixeddocument+xml\" />" +
                    "<Default Extension=\"fpage\" ContentType=\"application/vnd.ms-package.xps-fixedpage+xml\" />" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\" />" +
                    "<Default Extension=\"odttf\" ContentType=\"application/vnd.ms-package.obfuscated-opentype\" />" +
                    "<Default Extension=\"ttf\" ContentType=\"application/vnd.ms-opentype\" />" +
                    "<Default Extension=\"png\" ContentType=\"image/png\" />" +
                    "<Default Extension=\"jpg\" ContentType=\"image/jpeg\" />" +
                    "<Default Extension=\"tif\" ContentType=\"image/tiff\" />" +
                    "<Default Extension=\"wdp\" ContentType=\"image/vnd.ms-photo\" />" +
                    "<Default Extension=\"icc\" ContentType=\"application/vnd.ms-color.iccprofile\" />" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\" /></Types>");
                WriteText(zipOut, "_rels", ".rels",
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Type=\"http://schemas.microsoft.com/xps/2005/06/fixedrepresentation\" Target=\"/FixedDocumentSequence.fdseq\" Id=\"R0\" /></Relationships>");
                WriteText(zipOut, "", "FixedDocumentSequence.fdseq",
                    "<FixedDocumentSequence xmlns=\"http://schemas.microsoft.com/xps/2005/06\"><DocumentReference Source=\"/Documents/1/FixedDocument.fdoc\" /></FixedDocumentSequence>");
                firstPage = false;
            }

            // A new folder per part keeps resources with the same file name from different parts
            // apart.
            string teil = Guid.NewGuid().ToString("N");
            // Maps an original resource path to its new path, so a resource used several times in
            // this part is copied only once.
            Dictionary<string, string> kopiert = new Dictionary<string, string>();

            foreach (string seite in GetSeiten(zipIn))
            {
                ZipFileInfo zfi = Find(zipIn, seite);
                if (zfi == null || zfi.Content == null)
                    continue;

                XDocument page = XDocument.Load(new MemoryStream(zfi.Content));
                // ToList takes a snapshot because Indices attributes are removed while looping.
                foreach (XAttribute a in page.Descendants().Attributes().ToList())
                {
                    if (a.Name == "UnicodeString" && bPlatzhalterErsetzen)
                    {
                        string neu = a.Value;
                        if (druckdatum != null)
                            neu = neu.Replace(PLATZHALTER_DATUM, druckdatum);
                        // The number is the running pageCount, so numbering continues across
                        // parts. seitenBis is appended unchanged. Example: pageCount 5 and
                        // seitenBis " von 12" give "Seite 5 von 12".
                        neu = neu.Replace(PLATZHALTER_SEITE, "Seite " + pageCount.ToString() + (seitenBis ?? ""));
                        if (neu != a.Value)
                        {
                            a.Value = neu;
                            // die Glyphen-Indizes gehören zum Platzhalter
                            XAttribute idx = a.Parent.Attribute("Indices");
                            if (idx != null) idx.Remove();
                        }
                    }
                    else if (a.Value.StartsWith("/") && !a.Value.StartsWith("//"))
                    {
                        string ziel;
                        if (!kopiert.TryGetValue(a.Value, out ziel))
                        {
                            ZipFileInfo res = Find(zipIn, a.Value);
                            // A resource that cannot be found keeps its original path on the page.
                            if (res == null || res.Content == null)
                                continue;
                            ziel = "/Resources/" + teil + "/" + res.FileName;
                            WriteBytes(zipOut, "Resources\\" + teil, res.FileName, res.Content);
                            kopiert.Add(a.Value, ziel);
                        }
                        a.Value = ziel;
                    }
                }

                using (MemoryStream ms = new MemoryStream())
                {
                    // Saved without formatting so whitespace in the page XML stays as it was.
                    page.Save(ms, SaveOptions.DisableFormatting);
                    WriteBytes(zipOut, "Documents\\1\\Pages", pageCount.ToString() + ".fpage", ms.ToArray());
                }
                // pageCount is passed by ref, so the next part continues with the next page file
                // name.
                pageCount++;
            }
        }

        /// <summary>
        /// Seiten in Dokumentreihenfolge: FixedDocumentSequence -> FixedDocument(e) -> PageContent.
        /// </summary>
        internal static List<string> GetSeiten(ZipInManager zipIn)
        {
            List<string> seiten = new List<string>();
            // Only the package root is searched, and the first .fdseq found is used. Without one,
            // this part adds no pages.
            ZipFileInfo seq = zipIn.GetFilesFromFolder("").FirstOrDefault(n => n.FileName.EndsWith(".fdseq", StringComparison.OrdinalIgnoreCase));
            if (seq == null || seq.Content == null)
                return seiten;

            foreach (XElement dr in XDocument.Load(new MemoryStream(seq.Content)).Descendants(XPS + "DocumentReference"))
            {
                string fdoc = Resolve("/", (string)dr.Attribute("Source"));
                ZipFileInfo doc = Find(zipIn, fdoc);
                if (doc == null || doc.Content == null)
                    continue;
                foreach (XElement pc in XDocument.Load(new MemoryStream(doc.Content)).Descendants(XPS + "PageContent"))
                    seiten.Add(Resolve(fdoc.Substring(0, fdoc.LastIndexOf('/') + 1), (string)pc.Attribute("Source")));
            }
            return seiten;
        }

        private static string Resolve(string basis, string pfad)
        {
            if (string.IsNullOrEmpty(pfad)) return basis;
            if (pfad.StartsWith("/")) return pfad;
            // The http host only lets Uri resolve relative paths. AbsolutePath keeps the result
            // percent-escaped, and Find unescapes it.
            return new Uri(new Uri("http://x" + basis), pfad).AbsolutePath;
        }

        /// <summary>
        /// Teil über den absoluten Paketnamen ("/Ordner/Datei") suchen.
        /// </summary>
        private static ZipFileInfo Find(ZipInManager zipIn, string pfad)
        {
            // Package names use '/', but the zip managers take '\' folders. Example:
            // "/Documents/1/Pages/1.fpage" looks in "Documents\1\Pages" for "1.fpage", ignoring
            // case.
            string[] teile = Uri.UnescapeDataString(pfad).TrimStart('/').Split('/');
            string ordner = string.Join("\\", teile.Take(teile.Length - 1));
            string datei = teile.Last();
            return zipIn.GetFilesFromFolder(ordner).FirstOrDefault(n => string.Equals(n.FileName, datei, StringComparison.OrdinalIgnoreCase));
        }

        private static void WriteText(ZipManager zipOut, string ordner, string datei, string text)
        {
            // UTF-8 without a byte-order mark.
            WriteBytes(zipOut, ordner, datei, new UTF8Encoding(false).GetBytes(text));
        }

        private static void WriteBytes(ZipManager zipOut, string ordner, string datei, byte[] inhalt)
        {
            using (MemoryStream ms = new MemoryStream(inhalt))
            {
                zipOut.AddFileFromStream(datei, ordner, ms);
            }
        }
    }
}
