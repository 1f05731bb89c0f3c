using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using AIT2CouponingData;
using Xunit;

namespace Tests.AIT2CouponingData
{
    public class DocumentScanTests
    {
        /// <summary>
        /// TIFF 2400x600: Anzeigebild 200x50, optimiertes Bild 2000x500, beide PNG. (libgdiplus liest die dpi eines TIFF
        /// als 0, die Angleichung von Faxauflösungen ist hier nicht prüfbar.)
        /// </summary>
        [Fact]
        public void ScaleLiefertAnzeigeUndOptimiertesBild()
        {
            byte[] tiff;
            using (var bmp = new Bitmap(2400, 600))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Tiff);
                tiff = ms.ToArray();
            }

            byte[] anzeige, optimiert;
            DocumentScan.Scale(tiff, out anzeige, out optimiert);

            using (var a = Image.FromStream(new MemoryStream(anzeige)))
            using (var o = Image.FromStream(new MemoryStream(optimiert)))
            {
                Assert.Equal(new Size(200, 50), a.Size);
                Assert.Equal(new Size(2000, 500), o.Size);
                Assert.Equal(ImageFormat.Png, a.RawFormat);
            }
        }
    }
}
