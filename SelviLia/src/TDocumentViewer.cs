using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.Xml.Serialization;
using AIT2CouponingData;

namespace SelviLia
{
    /// <summary>
    /// Dokumentanzeige für XPS-Listen und gescannte Belegbilder; zeigt über dem Dokument die Herkunft
    /// (SetSource), druckt auf den Standarddrucker und kennt die Zoom-Kürzel Strg+1..4, Strg+Plus/Minus.
    /// </summary>
    public class TDocumentViewer : DocumentViewer
    {
        private SourceAdorner _Source;

        static TDocumentViewer()
        {
            // Makes this subclass use DocumentViewer's theme style as its default style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TDocumentViewer), new FrameworkPropertyMetadata(typeof(DocumentViewer)));
        }

        public XpsDocument XpsDocument { get; set; }
        public byte[] XPSBytes { get; set; }
        public KeyValuePair<XpsDocument, Uri>? KVP { get; set; }
        public string JobName { get; set; }
        public Func<string> GetDefaultPrinterName { get; set; }
        /// <summary>Drehung in Grad für Bilddokumente; 0 nimmt die Drehung des aktuellen Dokuments.</summary>
        public int RotateOverride { get; set; }
        public ScanDataAttached CurrentDocument { get; set; }

        public int CurrentPageNumber
        {
            get { return MasterPageNumber; }
        }

        /// <summary>
        /// Zeigt ein Belegbild (hochaufgelöst, sonst das normale) als einseitiges Dokument; resize bringt es auf A4-Breite.
        /// null leert die Anzeige.
        /// </summary>
        public void SetDocument(byte[] highRes, byte[] image, bool resize)
        {
            // The high-resolution image wins. When both are null the viewer is emptied.
            byte[] data = highRes ?? image;
            if (data == null)
            {
                Document = null;
                return;
            }
            var bmp = new BitmapImage();
            using (var ms = new MemoryStream(data))
            {
                bmp.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the MemoryStream may be
                // disposed when the using block ends.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
            }
            // A RotateOverride of 0 falls back to the document's rotation, so 0 cannot override a
            // rotated document.
            int rotation = RotateOverride != 0 ? RotateOverride : (CurrentDocument != null ? CurrentDocument.Rotation : 0);
            // At 90 or 270 degrees (also -90) the page takes the image's swapped dimensions.
            bool turned = rotation % 180 != 0;
            double w = turned ? bmp.PixelHeight : bmp.PixelWidth;
            double h = turned ? bmp.PixelWidth : bmp.PixelHeight;
            if (resize && w > 0)
            {
                // 793.7 units are 210 mm at 96 units per inch. Example: 2480x3508 px becomes w
                // 793.7 and h = 3508*793.7/2480 ≈ 1122.7.
                h = h * 793.7 / w;
                w = 793.7;
            }
            // The Image gets the unrotated size. The LayoutTransform turns it so that its layout
            // box fills the w x h holder.
            var img = new Image { Source = bmp, Stretch = Stretch.Fill, Width = turned ? h : w, Height = turned ? w : h };
            var page = new FixedPage { Width = w, Height = h };
            var holder = new Grid { Width = w, Height = h };
            img.LayoutTransform = new RotateTransform(rotation);
            holder.Children.Add(img);
            page.Children.Add(holder);
            var content = new PageContent();
            ((System.Windows.Markup.IAddChild)content).AddChild(page);
            var doc = new FixedDocument();
            doc.Pages.Add(content);
            Document = doc;
        }

        /// <summary>Beschriftung über dem Dokument (z.B. "in der Warteschlange"); gelöschte Dokumente rot.</summary>
        public void SetSource(string text, bool inQueue, bool deleted, bool viewing)
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            // Without an adorner layer, for example before the viewer is in a window, the label is
            // not shown.
            if (layer == null)
                return;
            // A single adorner is created and reused. Later calls only change its text and brush.
            if (_Source == null)
            {
                _Source = new SourceAdorner(this);
                layer.Add(_Source);
            }
            _Source.Text = deleted ? text + " (gelöscht)" : text;
            // Red for deleted takes precedence over orange for queued documents.
            _Source.Brush = deleted ? Brushes.Red : (inQueue ? Brushes.DarkOrange : Brushes.DarkGreen);
            // Text and Brush are plain properties, so a redraw has to be requested.
            _Source.InvalidateVisual();
        }

        public void ClearZugeordnet()
        {
            if (_Source != null)
            {
                // The adorner stays attached. OnRender draws nothing for an empty text.
                _Source.Text = null;
                _Source.InvalidateVisual();
            }
        }

        public void Clear()
        {
            Document = null;
            XpsDocument = null;
            XPSBytes = null;
            KVP = null;
            CurrentDocument = null;
            ClearZugeordnet();
        }

        public void ScrollToTop()
        {
            VerticalOffset = 0;
        }

        public void StartBlinking()
        {
            // Fades from 1.0 to 0.3 in 500 ms and back, one second per blink, until StopBlinking.
            var anim = new DoubleAnimation(1.0, 0.3, TimeSpan.FromMilliseconds(500)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
            BeginAnimation(OpacityProperty, anim);
        }

        public void StopBlinking()
        {
            // A null animation removes the running one, and the opacity falls back to its base
            // value.
            BeginAnimation(OpacityProperty, null);
        }

        /// <summary>Druckt ohne Dialog auf den Standarddrucker (GetDefaultPrinterName, sonst den des Systems).</summary>
        public void PrintOnDefaultPrinter()
        {
            if (Document == null)
                return;
            string name = GetDefaultPrinterName == null ? null : GetDefaultPrinterName();
            var server = new LocalPrintServer();
            // A null or empty name prints to the system default queue. PrintDialog is only used to
            // print here and is never shown.
            var dlg = new PrintDialog { PrintQueue = string.IsNullOrEmpty(name) ? server.DefaultPrintQueue : new PrintQueue(server, name) };
            dlg.PrintDocument(Document.DocumentPaginator, JobName ?? "");
        }

        public void Ctrl1() { Zoom = 100; }
        public void Ctrl2() { FitToWidth(); }
        public void Ctrl3() { FitToMaxPagesAcross(1); }
        public void Ctrl4() { FitToMaxPagesAcross(2); }
        public void CtrlPlus() { IncreaseZoom(); }
        public void CtrlMinus() { DecreaseZoom(); }

        public static bool IsSubWindowOpenSameProcess()
        {
            // Only windows of the current Application, that is of this process, are found.
            return Application.Current != null && Application.Current.Windows.OfType<TDocumentViewerWindow>().Any();
        }

        public static bool IsSubWindowOpen()
        {
            return IsSubWindowOpenSameProcess();
        }

        public static void CloseSubWindows()
        {
            if (Application.Current == null)
                return;
            // ToList copies the windows first, because closing one removes it from
            // Application.Windows during the loop.
            foreach (var w in Application.Current.Windows.OfType<TDocumentViewerWindow>().ToList())
                w.Close();
        }

        private class SourceAdorner : Adorner
        {
            public SourceAdorner(UIElement adorned) : base(adorned)
            {
                // Not hit-testable, so mouse input goes through the label to the document.
                IsHitTestVisible = false;
            }

            public string Text { get; set; }
            public Brush Brush { get; set; }

            protected override void OnRender(DrawingContext dc)
            {
                if (string.IsNullOrEmpty(Text))
                    return;
                var ft = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 16, Brush ?? Brushes.Black);
                // Half-transparent white box 4 units from the corner, leaving 4 units of padding
                // left and 2 above the text.
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)), null, new Rect(4, 4, ft.Width + 8, ft.Height + 4));
                dc.DrawText(ft, new Point(8, 6));
            }
        }
    }

    /// <summary>
    /// Eigenes Fenster mit einem TDocumentViewer (Start mit /doc); gibt beim Schließen Stream und Paket frei.
    /// </summary>
    public class TDocumentViewerWindow : Window
    {
        public TDocumentViewer docViewer = new TDocumentViewer();

        public TDocumentViewerWindow()
        {
            Title = ControlHelper.AppTitle ?? "";
            Width = 900;
            Height = 1000;
            Content = docViewer;
            Closed += (s, e) =>
            {
                // The package registered under DocumentUri is removed before the stream it reads
                // is disposed.
                if (DocumentUri != null)
                    PackageStore.RemovePackage(DocumentUri);
                if (MemoryStream != null)
                    MemoryStream.Dispose();
            };
        }

        public MemoryStream MemoryStream { get; set; }
        public Uri DocumentUri { get; set; }

        public void SetDocument(byte[] highRes, byte[] image, bool resize, double zoom)
        {
            docViewer.SetDocument(highRes, image, resize);
            docViewer.Zoom = zoom;
        }

        public void SetDocument(FixedDocumentSequence doc, double zoom)
        {
            docViewer.Document = doc;
            docViewer.Zoom = zoom;
        }

        /// <summary>Stellt Zoom, Seitenanzahl und die relative Bildlaufposition des aufrufenden Viewers ein.</summary>
        public void JumpToPosition(double horizontalOffset, double verticalOffset, double scrollableHeight, double scrollableWidth, double zoom, double actualHeight, double actualWidth, int maxPagesAcross)
        {
            // The explicit zoom is set afterwards and replaces the zoom chosen by
            // FitToMaxPagesAcross.
            if (maxPagesAcross > 0)
                docViewer.FitToMaxPagesAcross(maxPagesAcross);
            docViewer.Zoom = zoom;
            // Runs at Loaded priority so that extent and viewport already reflect the new zoom.
            // Example: offset 300 of scrollable 600 becomes 0.5 * (ExtentHeight - ViewportHeight).
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (scrollableWidth > 0)
                    docViewer.HorizontalOffset = horizontalOffset / scrollableWidth * (docViewer.ExtentWidth - docViewer.ViewportWidth);
                if (scrollableHeight > 0)
                    docViewer.VerticalOffset = verticalOffset / scrollableHeight * (docViewer.ExtentHeight - docViewer.ViewportHeight);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }

    /// <summary>
    /// Übergabedatei an den Dokumentbetrachter-Prozess (/doc): Mode 1 = Bild (Data1 hochaufgelöst, Data2 Bild), sonst XPS in Data1.
    /// </summary>
    public class DocumentShare
    {
        /// <summary>
        /// Public fields, because XmlSerializer only writes public members.
        /// </summary>
        public int Mode;
        public byte[] Data1;
        public byte[] Data2;
        public string JobName;
        public int Rotation;
        public double Zoom;
        public double HorizontalOffset;
        public double VerticalOffset;
        public double ScrollableHeight;
        public double ScrollableWidth;
        public double ActualHeight;
        public double ActualWidth;
        public int MaxPagesAcross;
    }

    public static class DocumentShareMgr
    {
        public static DocumentShare Load(string file)
        {
            using (var fs = File.OpenRead(file))
                return (DocumentShare)new XmlSerializer(typeof(DocumentShare)).Deserialize(fs);
        }
    }

    /// <summary>
    /// Vorschaulisten der Belegdokumente: zugeordnet, Warteschlange und deren Papierkörbe.
    /// </summary>
    public class PreviewListBox : UserControl
    {
        public TListBox Dokumente { get; private set; }
        public TListBox DokumenteQueue { get; private set; }
        public TListBox DokumenteTrash { get; private set; }
        public TListBox DokumenteQueueTrash { get; private set; }

        public bool IsDragDropActive { get; set; }
        public bool IsContextMenuOpen { get; set; }
        public bool IsContextMenuQueueOpen { get; set; }

        public PreviewListBox()
        {
            var panel = new StackPanel();
            Dokumente = AddList(panel, "zum Beleg zugeordnet");
            DokumenteQueue = AddList(panel, "Warteschlange");
            DokumenteTrash = AddList(panel, "gelöscht (zugeordnet)");
            DokumenteQueueTrash = AddList(panel, "gelöscht (Warteschlange)");
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private TListBox AddList(Panel panel, string header)
        {
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("BitmapLowRes"));
            image.SetValue(Image.WidthProperty, 90.0);
            // Each list shows its items as images 90 wide bound to BitmapLowRes. plbParent lets
            // the list find this control.
            var list = new TListBox { plbParent = this, ItemTemplate = new DataTemplate { VisualTree = image } };
            panel.Children.Add(new TextBlock { Text = header, FontWeight = FontWeights.Bold, Margin = new Thickness(2, 6, 2, 2) });
            panel.Children.Add(list);
            return list;
        }
    }
}
