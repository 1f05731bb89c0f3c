using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using AIT2CouponingData;
using DAL;
using SelviLia;
using BLL;
using Ribbon;

namespace WelneVio
{  
    /// <summary>
    /// Interaktionslogik für Bridalin_Info.xaml
    /// </summary>
    public partial class Bridalin_Info : TDialogWindow
    {
        public Bridalin_Info()
        {
            InitializeComponent();

            // Zeigt die Versionsnummer der Anwendung und die Datenbankversion
            txtVersion.Text = txtVersion.Text.Replace("0.0.0.0", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            txtVersion.Text = txtVersion.Text.Replace("xx.xx.xxxx", "05.04.2022 08:43:20");
            txtVersion.Text = txtVersion.Text.Replace("dbvxxxx", ViewAccess.GetDBVersion());

            try
            {
                // Split keeps the text before the first space, or the whole string if there is
                // none. Substring then keeps its last four characters. A date part shorter than
                // four characters would throw; the catch logs that and the dialog still opens.
                string cLLDatum = "05.04.2022 08:43:20".Split(' ')[0];
                // Only the Runs are changed: setting TextBlock.Text would drop the Hyperlinks.
                foreach (Run r in txtAITCopyright.Inlines.Concat(txtQUAVABEXCopyright.Inlines).OfType<Run>())
                    r.Text = r.Text.Replace("BISDAT", cLLDatum.Substring(cLLDatum.Length - 4));
            }
            catch (Exception err)
            {
                Logging.TryWriteError(err);
            }

            // When no Parameter is loaded, the WaWi placeholder shows three question marks instead
            // of a name.
            if (AIT2CouponingData.Fixwerte.Parameter != null)
            {
                txtVersion.Text = txtVersion.Text.Replace("xxxxx", WaWiConnectionManager.GetWawiTextFromId(AIT2CouponingData.Fixwerte.Parameter.WawiTyp));
            }
            else
            {
                txtVersion.Text = txtVersion.Text.Replace("xxxxx", "???");
            }

            DoInit();
            cmdOK.Focus();
        }

        /// <summary>
        /// Controls an ScaleTransform binden
        /// </summary>
        private void DoInit()
        {
            // Assigns the window's current transform object to the root grid once. A later
            // replacement of the window's LayoutTransform is not followed, but changes made to
            // that same transform object are.
            gridRoot.LayoutTransform = this.LayoutTransform;
        }

        /// <summary>
        /// öffnen Hyperlink
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start((sender as Hyperlink).NavigateUri.ToString());
        }

        /// <summary>
        /// öffnen Logfile oder Ordner
        /// </summary>
        private void cmdOK_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Keyboard.Modifiers must match exactly. Ctrl+Shift opens the log folder in Explorer,
            // and Ctrl+Shift+Alt opens each matching log file written today in its own Notepad.
            // Any other combination does nothing.
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.Control | ModifierKeys.Shift:
                    Process.Start("explorer.exe", "/e,\"" + Logging.GLOBAL_Pfad + "\"");
                    break;
                case ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt:
                    DirectoryInfo dirInfo = new DirectoryInfo(Logging.GLOBAL_Pfad);
                    foreach (FileInfo fileInfo in dirInfo.GetFiles(Logging.GLOBAL_DateiPrefix + "*" + Logging.GLOBAL_DateiEndung))
                    {
                        if (fileInfo.LastWriteTime.Date == DateTime.Now.Date)
                        {
                            Process.Start("notepad.exe", fileInfo.FullName);
                        }
                    }
                    break;
            }

            // Leaving the event unhandled lets the press continue to the button, so the normal OK
            // click still happens after a log shortcut.
            e.Handled = false;
        }
    }
}
