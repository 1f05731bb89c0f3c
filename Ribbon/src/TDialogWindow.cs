using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Ribbon
{
    /// <summary>
    /// Basis aller Dialoge: gemeinsamer Zoom (LayoutTransform, von den Dialogen auf ihr gridRoot gelegt),
    /// Textdarstellung, F1-Hilfe über das Hauptfenster und Weitergabe von Barcode-Nachrichten (6024)
    /// an den angemeldeten Dialog.
    /// </summary>
    public class TDialogWindow : Window
    {
        public delegate void dlgSyncZoom(int idx, Window current);
        public delegate void dlgStartHelp(string urlSuffix);

        public static dlgSyncZoom SyncZoom;
        public static dlgStartHelp StartHilfe;
        public static double ZoomFactor = 1.0;
        public static TextFormattingMode TextFormattingMode = TextFormattingMode.Ideal;
        public static Window Main;

        private static readonly ScaleTransform _Scale = new ScaleTransform(1.0, 1.0);
        private static TDialogWindow _BarcodeReceiver;

        /// <summary>Was der Dialog angelegt hat (z.B. ein neues Unternehmen).</summary>
        public object NewCreated { get; set; }

        public TDialogWindow()
        {
            RecalcAllSizes();
            TextOptions.SetTextFormattingMode(this, TextFormattingMode);
            this.PreviewKeyDown += TDialogWindow_PreviewKeyDown;
        }

        /// <summary>Zoom aller Dialoge; ein geteiltes ScaleTransform, das mit ZoomFactor nachgeführt wird.</summary>
        public new Transform LayoutTransform
        {
            get { return _Scale; }
        }

        /// <summary>Setzt den Zoom aller offenen Dialoge auf den aktuellen ZoomFactor.</summary>
        public static void RecalcAllSizes()
        {
            _Scale.ScaleX = ZoomFactor;
            _Scale.ScaleY = ZoomFactor;
        }

        private void TDialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1 && StartHilfe != null)
            {
                StartHilfe("");
                e.Handled = true;
            }
        }

        /// <summary>Schließt den Dialog; ist er gerade nicht schließbar, bleibt er offen.</summary>
        public void TryClose()
        {
            try
            {
                Close();
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>Meldet den Dialog als Empfänger der Barcode-Nachrichten an, bis er geschlossen wird.</summary>
        public static void AddBarcodeReceiver(TDialogWindow dlg)
        {
            _BarcodeReceiver = dlg;
            dlg.Closed += (s, e) => { if (_BarcodeReceiver == dlg) _BarcodeReceiver = null; };
        }

        /// <summary>Gibt die Barcode-Nachricht an den angemeldeten Dialog weiter.</summary>
        public static IntPtr HandleBarcode(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            if (_BarcodeReceiver == null)
                return IntPtr.Zero;
            return _BarcodeReceiver.TWndProc(hWnd, msg, wparam, lparam, ref handled);
        }

        public virtual IntPtr TWndProc(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            return IntPtr.Zero;
        }
    }
}
