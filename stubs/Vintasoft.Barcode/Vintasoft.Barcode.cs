// Stand-in for the VintaSoft Barcode .NET SDK (Vintasoft.Barcode.dll), which no package serves here.
// It holds only the members BLL's ListenBO calls (BarcodeGlobalSettings.RegisterBarcodeWriter,
// BarcodeWriter with Settings.Barcode/OptionalCheckSum/ValueVisible/MinWidth/Height/Value and
// GetBarcodeAsBitmap). The encoding is done by ZXing.Net. The licence registration is accepted
// and not evaluated.
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace Vintasoft.Barcode
{
    public enum BarcodeType
    {
        DataMatrix
    }

    public static class BarcodeGlobalSettings
    {
        public static void RegisterBarcodeWriter(string user, string email, string registrationCode)
        {
        }
    }

    public class WriterSettings
    {
        public BarcodeType Barcode { get; set; }
        public bool OptionalCheckSum { get; set; }
        public bool ValueVisible { get; set; }
        /// <summary>Breite eines Moduls in Pixeln.</summary>
        public int MinWidth { get; set; } = 1;
        /// <summary>Höhe des Symbols in Pixeln.</summary>
        public int Height { get; set; }
        public string Value { get; set; }
    }

    public class BarcodeWriter
    {
        private const int TEXT_HOEHE = 14;

        public WriterSettings Settings { get; } = new WriterSettings();

        /// <summary>
        /// DataMatrix-Symbol in Settings.Height (mindestens Modulgröße × Module), darunter der Wert, wenn ValueVisible.
        /// </summary>
        public Bitmap GetBarcodeAsBitmap()
        {
            BitMatrix m = new MultiFormatWriter().encode(Settings.Value ?? "", BarcodeFormat.DATA_MATRIX, 0, 0);
            int modul = System.Math.Max(Settings.MinWidth, Settings.Height / System.Math.Max(m.Height, 1));
            modul = System.Math.Max(modul, 1);
            int breite = m.Width * modul, hoehe = m.Height * modul;
            int text = Settings.ValueVisible ? TEXT_HOEHE : 0;

            Bitmap bmp = new Bitmap(breite, hoehe + text);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                for (int y = 0; y < m.Height; y++)
                    for (int x = 0; x < m.Width; x++)
                        if (m[x, y])
                            g.FillRectangle(Brushes.Black, x * modul, y * modul, modul, modul);
                if (text > 0)
                {
                    using (Font f = new Font(FontFamily.GenericSansSerif, TEXT_HOEHE - 4, GraphicsUnit.Pixel))
                    using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center })
                        g.DrawString(Settings.Value ?? "", f, Brushes.Black, new RectangleF(0, hoehe, breite, text), sf);
                }
            }
            return bmp;
        }
    }
}
