using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace BLL
{
    /// <summary>
    /// XPS-Dokumente aus Bytes im PackageStore öffnen/freigeben und Vorschaubilder der ersten Seite.
    /// </summary>
    public static class XPSHelper
    {
        private const double THUMB_BREITE = 150;

        /// <summary>
        /// Öffnet die Bytes als XpsDocument unter einer eigenen pack-URI; die URI ist mit ReleaseUri freizugeben.
        /// </summary>
        public static KeyValuePair<XpsDocument, Uri> GetXpsFromByteArray(byte[] data)
        {
            // A new GUID per call gives each document its own key in the process-wide
            // PackageStore, so two open documents never collide.
            Uri uri = new Uri("pack://" + Guid.NewGuid().ToString("N") + ".xps");
            // The package keeps reading from this stream until ReleaseUri closes it. Without
            // ReleaseUri it stays registered for the rest of the process.
            Package package = Package.Open(new MemoryStream(data), FileMode.Open, FileAccess.Read);
            PackageStore.AddPackage(uri, package);
            return new KeyValuePair<XpsDocument, Uri>(new XpsDocument(package, CompressionOption.NotCompressed, uri.AbsoluteUri), uri);
        }

        public static void ReleaseUri(Uri uri)
        {
            if (uri == null) return;
            // GetPackage gives null for an unknown URI, so releasing twice only removes and closes
            // once.
            Package package = PackageStore.GetPackage(uri);
            PackageStore.RemovePackage(uri);
            if (package != null)
                package.Close();
        }

        /// <summary>
        /// PNG der ersten Seite, THUMB_BREITE Punkte breit; null ohne Seite.
        /// </summary>
        public static byte[] GetDocumentBitmapThumbFromXPS(XpsDocument doc)
        {
            if (doc == null) return null;
            FixedDocumentSequence seq = doc.GetFixedDocumentSequence();
            if (seq == null || seq.DocumentPaginator.PageCount == 0) return null;

            DocumentPage page = seq.DocumentPaginator.GetPage(0);
            // The scale fits the page width to THUMB_BREITE. Example: a page 794 wide and 1123
            // high gives a scale of about 0.189 and a height of about 212.15.
            double scale = THUMB_BREITE / page.Size.Width;
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // The white background is drawn before the transform, in thumbnail units, so
                // transparent page areas come out white in the PNG.
                dc.DrawRectangle(Brushes.White, null, new System.Windows.Rect(0, 0, THUMB_BREITE, page.Size.Height * scale));
                dc.PushTransform(new ScaleTransform(scale, scale));
                dc.DrawRectangle(new VisualBrush(page.Visual), null, new System.Windows.Rect(page.Size));
                dc.Pop();
            }

            // At 96 DPI one pixel equals one device-independent unit. The height is rounded up, so
            // 212.15 becomes 213 pixels and nothing is cut off.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)THUMB_BREITE, (int)Math.Ceiling(page.Size.Height * scale), 96, 96, PixelFormats.Pbgra32);
            bmp.Render(dv);
            PngBitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bmp));
            using (MemoryStream ms = new MemoryStream())
            {
                enc.Save(ms);
                return ms.ToArray();
            }
        }
    }
}
