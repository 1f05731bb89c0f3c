// Stand-in for PdfSharp.Xps (XpsConverter of PDFsharp 1.x), which no package serves: only the
// members the code calls. Each page of the XPS document is rendered by WPF to a 150-dpi bitmap
// and placed as an image on a PDF page of the same size (PDFsharp 6.2.4 writes the file), so the
// PDF shows the pages as pictures, without selectable text.
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        private const double DPI = 150;

        public static void Convert(XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            DocumentPaginator paginator = xpsDocument.GetFixedDocumentSequence().DocumentPaginator;
            using (var pdf = new PdfDocument())
            {
                for (int i = 0; i < paginator.PageCount; i++)
                {
                    DocumentPage page = paginator.GetPage(i);
                    Size size = page.Size;
                    var bmp = new RenderTargetBitmap((int)(size.Width * DPI / 96), (int)(size.Height * DPI / 96), DPI, DPI, PixelFormats.Pbgra32);
                    var dv = new DrawingVisual();
                    using (DrawingContext dc = dv.RenderOpen())
                    {
                        dc.DrawRectangle(Brushes.White, null, new Rect(size));
                        dc.DrawRectangle(new VisualBrush(page.Visual), null, new Rect(size));
                    }
                    bmp.Render(dv);
                    var png = new PngBitmapEncoder();
                    png.Frames.Add(BitmapFrame.Create(bmp));
                    var ms = new MemoryStream();
                    png.Save(ms);
                    ms.Position = 0;

                    PdfPage pdfPage = pdf.AddPage();
                    pdfPage.Width = XUnit.FromPoint(size.Width * 72 / 96);
                    pdfPage.Height = XUnit.FromPoint(size.Height * 72 / 96);
                    using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                    using (XImage img = XImage.FromStream(ms))
                        gfx.DrawImage(img, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                }
                pdf.Save(pdfFilename);
            }
        }
    }
}
