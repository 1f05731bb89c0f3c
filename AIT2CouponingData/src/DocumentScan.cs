using AIT2CouponingData;

using System;
using System.IO;
using System.Windows.Controls;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace AIT2CouponingData
{ 
    public class DocumentScan
    {
        public const string DOKUMENTTYP_TIFF = "TIFF";
        public const string DOKUMENTTYP_GIF = "GIF";
        public const string DOKUMENTTYP_XPS = "XPS";

        // längste Kante des Anzeigebilds (Liste) und des optimierten Bilds (Betrachter) in Pixel
        public const int MAX_KANTE_ANZEIGE = 200;
        public const int MAX_KANTE_OPTIMIERT = 2000;

        /// <summary>
        /// Erzeugt aus einem TIFF/GIF (erste Seite) ein kleines Anzeigebild und ein optimiertes großes Bild (PNG, quadratische Pixel).
        /// </summary>
        public static void Scale(byte[] data, out byte[] thumbnailSmall, out byte[] thumbnail2Large)
        { 
            using (var ms = new MemoryStream(data))
            using (var img = System.Drawing.Image.FromStream(ms))
            {
                thumbnailSmall = Verkleinern(img, MAX_KANTE_ANZEIGE);
                thumbnail2Large = Verkleinern(img, MAX_KANTE_OPTIMIERT);
            }
        }

        private static byte[] Verkleinern(System.Drawing.Image img, int maxKante)
        {
            // Faxauflösungen (z.B. 204x98 dpi) auf gleiche Auflösung in beide Richtungen bringen
            double breite = img.Width;
            double hoehe = img.Height;
            if (img.HorizontalResolution > 0 && img.VerticalResolution > 0)
                hoehe = hoehe * img.HorizontalResolution / img.VerticalResolution;
            double faktor = Math.Min(1.0, maxKante / Math.Max(breite, hoehe));
            int w = Math.Max(1, (int)Math.Round(breite * faktor));
            int h = Math.Max(1, (int)Math.Round(hoehe * faktor));

            using (var bmp = new System.Drawing.Bitmap(w, h))
            using (var g = System.Drawing.Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(System.Drawing.Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, 0, 0, w, h);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
