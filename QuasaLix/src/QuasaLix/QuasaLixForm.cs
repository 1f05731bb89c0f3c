using System;
using System.Windows.Forms;

namespace QuasaLix
{
    /// <summary>
    /// Das Hilfe-Fenster: zeigt die Seite des Servers im WebBrowser.
    /// </summary>
    public class QuasaLixForm : Form
    {
        public QuasaLixApp QuasaLixApp { get; set; }

        WebBrowser _Browser = new WebBrowser();

        public QuasaLixForm()
        {
            Text = "JALVORA Couponing Handbuch";
            Width = 1024;
            Height = 768;
            _Browser.Dock = DockStyle.Fill;
            Controls.Add(_Browser);
        }

        public void ShowURL(string url)
        {
            _Browser.Navigate(url);
        }

        /// <summary>
        /// Kommt vom Timer-Thread des Servers (Leerlauf-Ende); darf mehrfach und nach dem
        /// Schließen durch den Benutzer kommen.
        /// </summary>
        public void InvokeClose()
        {
            if (IsDisposed || Disposing)
                return;
            if (InvokeRequired)
                BeginInvoke(new Action(InvokeClose));
            else
                Close();
        }
    }
}
