/*
 * Handles the main ribbon window's user input: window dragging and restoring, gating of keyboard
 * shortcuts, zoom scaling of the content tab control, login and logout, journal document actions,
 * and routing of ribbon buttons to the handler of whichever master-data tab is active. Login
 * places a lock for the user through BLLDaDiI, and both logout and window closing must release
 * that lock before they go on. The mouse handlers share mouseIsDown and resizing. The zoom
 * handlers size tcContent from endResizingHorizontal and endResizingVertical, which the maximize
 * handler sets. Most ribbon handlers ask GetActivePflegeTab for the current tab and forward to a
 * context-menu handler with null arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Ribbon;
using SelviLia;
using SelviLia.PflegeControls;
using SelviLia.Throbber;
using AIT2CouponingBLL;
using AIT2CouponingBLL.Helper;
using AIT2CouponingData;
using System.Windows.Data;
using AIT2CaConfUpload;
using AIT2AdoBase;
using System.Windows.Media;
using AIT2CouponingDruck;
using System.Windows.Threading;
using AIT2CouponingBLL.RabattMischSuchtmittelEditier;
using System.ComponentModel;
using AIT2AdoBase.TBinding;

namespace WelneVio
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        #region Ribbon-Events
        /// <summary>
        /// Clears the shortcut flag whenever a keystroke produces text. The next PreviewKeyDown
        /// turns it back on, so the flag is false only between a text input and the following key
        /// press.
        /// </summary>
        private void RibbonWindow_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            enableShortCutKeys = false;
        }
        private void RibbonWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // When text input has cleared the flag, this key press only re-arms it and returns. A
            // key press with the flag already set leaves it unchanged.
            if (!enableShortCutKeys)
            {
                enableShortCutKeys = true;
                return;
            }
        }
        /// <summary>
        /// Releases the user lock placed at login. If the release fails, the close is cancelled
        /// through e.Cancel so the window stays open, and the message, including sErr from the
        /// business layer, is shown. The MouseMove handler is detached only when the release
        /// succeeds.
        /// </summary>
        private void themainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            BLLHelper.BLLDaDiI exRef = new BLLHelper.BLLDaDiI();
            string sErr = String.Empty;
            if (exRef.LoeschenVerriegelungBenutzer(Global.BenutzerDaten.ID, ref sErr) == false)
            {
                TaskDialog.ShowMessage(App.Current.Resources["MsgBit_LoeschenBenutzerVerriegelung"].ToString() + "\n" + sErr, this.Title);
                e.Cancel = true;
            }
            else
            {
                // the MouseMove event slows down the shutdown process.
                winMain.MouseMove -= new MouseEventHandler(winMain_MouseMove);
            }
        }
        /// <summary>
        /// Re-checks the master-data edit tabs, then adjusts the border for the new state.
        /// Maximizing also fixes endResizingVertical and endResizingHorizontal, which the zoom
        /// handlers use to size tcContent. Normal and Minimized leave those two values as they
        /// were.
        /// </summary>
        void winMain_StateChanged(object sender, EventArgs e)
        {
            CheckEditPflegeTabs();
            switch (this.WindowState)
            {
                case System.Windows.WindowState.Normal:
                    this.BorderThickness = new Thickness(1, 1, 1, 1);
                    break;
                case System.Windows.WindowState.Minimized:
                    break;
                case System.Windows.WindowState.Maximized:
                    // System.Windows.Standard Size - 1600 x 900

                    endResizingVertical = 900;
                    endResizingHorizontal = 1600;

                    this.BorderThickness = new Thickness(0.5, 0.5, 0.5, 0.5);
                    break;
            }
        }
        void winMain_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // winMain_MouseMove reads mouseIsDown to start a drag. The flag is cleared on mouse up
            // and also when moving restores a maximized window.
            mouseIsDown = true;

            if (tiStammdaten.IsSelected)
            {
                PflegeTabs activeTab = GetActivePflegeTab();
                switch (activeTab)
                {
                    case PflegeTabs.TabProduktausloesung:
                        break;
                    case PflegeTabs.UNDEFINED:
                    case PflegeTabs.TabAktionen:
                    case PflegeTabs.TabCoupons:
                    case PflegeTabs.TabBenutzer:
                        
                        break;
                }
            }
        }
        void winMain_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseIsDown = false;
            // Releasing the button ends the drag cycle, so the next press with movement can start
            // a new DragMove.
            if (resizing == true)
            {
                resizing = false;
            }

            if (tiStammdaten.IsSelected)
            {
                PflegeTabs activeTab = GetActivePflegeTab();
                switch (activeTab)
                {
                    case PflegeTabs.UNDEFINED:
                    case PflegeTabs.TabAktionen:
                    case PflegeTabs.TabCoupons:
                    case PflegeTabs.TabUnternehmen:
                    case PflegeTabs.TabBenutzer:
                        break;
                    case PflegeTabs.TabProduktausloesung:
                        break;
                }
            }
        }
        void winMain_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving the cursor within 5 pixels of the top edge of a maximized window restores it
            // to Normal and clears mouseIsDown. That keeps the same move from turning the press
            // into a DragMove.
            if ((winMain.WindowState == WindowState.Maximized) &&
                (e.GetPosition(winMain).Y < 5))
            {
                winMain.WindowState = WindowState.Normal;
                mouseIsDown = false;
            }
            // Starts at most one window drag per press. resizing is set before DragMove, which
            // runs until the button is released, and it stays set until PreviewMouseUp. WPF's
            // DragMove requires the left mouse button to be pressed and throws
            // InvalidOperationException otherwise.
            if ((mouseIsDown) && (resizing == false) && (winMain.WindowState != WindowState.Maximized))
            {
                resizing = true;
                winMain.DragMove();
            }
        }        
        #endregion

        #region Journal Ribbon
        /// <summary>
        /// Cancels the selected journal document after a Yes answer; the dialog returns the button
        /// text, which is compared with "Ja". The header status is set to Storniert, the related
        /// Suchtmittel request status is updated by header ID, and both the journal list and the
        /// details are reloaded.
        /// </summary>
        private void ribAbrechnungStornieren_Click(object sender, RoutedEventArgs e)
        {
            // With no document selected nothing happens and no dialog is shown.
            if (lvJournal.SelectedItem == null)
            {
                return;
            }

            if (TaskDialog.ShowMessage((string)Application.Current.Resources["MsgBit_Abrechnung_Warnung_Stornierung"],
                (string)Application.Current.Properties["TitelMeldung"],
                TaskDialog.TaskDialogButtons.JaNein, TaskDialog.TaskDialogIcons.Frage) == "Ja")
            {
                Kopf kopf = (Kopf)lvJournal.SelectedItem;
                
                Kopf.SetStatus(kopf.ID, Kopf.K_Belegstatus.Storniert);

                BLLSuchtmittelausgang.updateSuchtmittelAnforderungStatus(kopf.ID);

                TaskDialog.ShowMessage("Stornierung wurde erfolgreich durchgeführt!",
                (string)Application.Current.Properties["TitelMeldung"],
                TaskDialog.TaskDialogButtons.OK, TaskDialog.TaskDialogIcons.Information);

                ReloadJournalDetails(true, true);
            }

        }
        /// <summary>
        /// Reverses a cancellation by setting the document status back to Gespeichert. Unlike the
        /// cancel path, it makes no Suchtmittel status update.
        /// </summary>
        private void ribJournalUnStornieren_Click(object sender, RoutedEventArgs e)
        {
            if (lvJournal.SelectedItem == null)
            {
                return;
            }

            if (TaskDialog.ShowMessage((string)Application.Current.Resources["MsgBit_JournalBelegUnStornieren"],
                (string)Application.Current.Properties["TitelMeldung"],
                TaskDialog.TaskDialogButtons.JaNein, TaskDialog.TaskDialogIcons.Frage) == "Ja")
            {
                Kopf kopf = (Kopf)lvJournal.SelectedItem;

                Kopf.SetStatus(kopf.ID, Kopf.K_Belegstatus.Gespeichert);

                ReloadJournalDetails(true, true);
            }
        }
        /// <summary>
        /// Builds a display of ledger-account proof lines for the document with the fixed ID below.
        /// For each returned header, the label and value lists are refilled by
        /// GetBelegNachweisSachkonto and copied into sachk.Properties under the keys "0", "1" and
        /// so on. They are then shown through a generated cell template on the first journal column
        /// and through a ListBoxItem added to lvJournal.
        /// </summary>
        void ribJournalCreateTest_Click(object sender, RoutedEventArgs e)
        {
            SachkontenBuchung sachk = new SachkontenBuchung();
            TList<string> labels = new TList<string>();
            TList<string> values = new TList<string>();

            App.BllDok.lastError = String.Empty;
            List<Kopf> exBelegInfo = App.BllDok.GetBeleginfo("66529296EB7646F185B81E715F5F2CAE");
            
            foreach (Kopf kopf in exBelegInfo)
            { 
                // The lists are passed by ref and reused for every header, so they must be emptied
                // before each fill.
                labels.Clear(); 
                values.Clear();
                BLLHelper.GetBelegNachweisSachkonto(kopf, ref labels, ref values);
                TGenericGridViewColumn tcol = (TGenericGridViewColumn)gvJournal.Columns[0];

                for (int i = 0; i < labels.Count; i++)
                {
                    // Each index i is both the key and the link between labels[i] and values[i].
                    // The loop runs over the labels count, so values must have at least as many
                    // entries.
                    sachk.Properties.Add(i.ToString(), new sp_Beleg_NachweisSachkontoResult());
                    sachk.Properties[i.ToString()].label = labels[i].ToString();
                    sachk.Properties[i.ToString()].value = values[i].ToString();

                }
                
                // The template is built in code with FrameworkElementFactory: a horizontal green
                // StackPanel hosting one Nachweis control, whose two properties are bound to label
                // and value with sachk as the explicit source.
                DataTemplate template = new DataTemplate();

                //Create the StackPanel to host controls
                FrameworkElementFactory spFac = new FrameworkElementFactory(typeof(StackPanel));
                spFac.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                spFac.SetValue(StackPanel.BackgroundProperty, new SolidColorBrush(Colors.Green));
                
                FrameworkElementFactory nachweisFactory = new FrameworkElementFactory(typeof(Nachweis), "DetailLabel");

                nachweisFactory.SetValue(Label.DataContextProperty, sachk);

                nachweisFactory.SetBinding(Nachweis.ModelItemSachKontoProperty, new Binding("label") { Source = sachk });
                nachweisFactory.SetBinding(Nachweis.ModelItemSachKontoWertProperty, new Binding("value") { Source = sachk, Mode = BindingMode.OneWay });


                spFac.AppendChild(nachweisFactory);

                template.VisualTree = spFac;
                ListBoxItem lvItem = new ListBoxItem();
                
                // Replacing CellTemplate affects every row of the first column, not only the item
                // added below.
                tcol.CellTemplate = template;
                
                lvItem.Content = new Nachweis() { ModelItemSachKonto = "Gugus", ModelItemSachKontoWert = null };
                lvItem.DataContext = sachk;
                lvItem.Background = System.Windows.Media.Brushes.LightGray;
                lvJournal.Items.Add(lvItem);

                gvJournal.UpdateLayout();

                cpbJournal.BeginProgress();
            }
        }
        /// <summary>
        /// Loads the headers for a fixed document ID and fills each header's description list. The
        /// resulting list is bound to lvJournal through DataContext rather than ItemsSource.
        /// </summary>
        private void ribJournalCreateTest_Click_1(object sender, RoutedEventArgs e)
        {
            List<Kopf> lbd = new List<Kopf>();
            App.BllDok.lastError = "";
            List<Kopf> exBelegInfo = App.BllDok.GetBeleginfo("219F552A264A432CA4EE96F3D34C642E");

            foreach (Kopf kopf in exBelegInfo)
            {
                List<string> list = new List<string>();
                BLLHelper.GetBelegBeschreibung(kopf, ref list);
                // Null or empty description entries become "-", so the text handling that follows
                // never gets an empty value.
                for (int i = 0; i < list.Count; i++)
                {
                    var e1 = list[i];
                    if (String.IsNullOrEmpty(e1) == true) list[i] = "-";
                }
                // Uses the third description entry, so GetBelegBeschreibung must return at least
                // three entries or list[2] throws ArgumentOutOfRangeException. DeleteFromString
                // receives the TxtBuchVerwendung resource text, and the result is stored in
                // ExText4.
                kopf.ExText4 = BLLHelper.DeleteFromString(list[2], App.Current.Resources["TxtBuchVerwendung"].ToString());
                lbd.Add(kopf);
                
            }

            
            lvJournal.DataContext = lbd;
            lvJournal.UpdateLayout();

            cpbJournal.BeginProgress();
        }

        /// <summary>
        /// Deletes the selected document after confirmation. On success only the journal details
        /// are reloaded. On failure App.BllDok.lastError is converted by Fehler2String and shown as
        /// an error.
        /// </summary>
        private void ribJournalDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lvJournal.SelectedItem == null)
            {
                return;
            }

            if (TaskDialog.ShowMessage((string)Global.ResourceManager.GetObject("MsgBit_DeleteSelectedData"),
                    (string)Application.Current.Properties["TitelMeldung"],
                    TaskDialog.TaskDialogButtons.JaNein, TaskDialog.TaskDialogIcons.Frage) == "Ja")
            {
                Kopf kopf = (Kopf)lvJournal.SelectedItem;

                if (App.BllDok.DeleteBeleg(kopf.ID) == true)
                    ReloadJournalDetails(true);
                else
                    TaskDialog.ShowMessage(Fehler2String(App.BllDok.lastError),
                        (string)Global.ResourceManager.GetObject("TitelFehler"),
                        TaskDialog.TaskDialogButtons.OK,
                        TaskDialog.TaskDialogIcons.Fehler);
            }
        }
        /// <summary>
        /// Starts creating a Gutschrift request through ErstelleBelegwegweiser.
        /// lvJournal_MouseDoubleClick also calls this for administrators.
        /// </summary>
        void ribJournalErstelleGutschriftsanforderung_Click(object sender, RoutedEventArgs e)
        {
            if (!ErstelleBelegwegweiser(BelegtypenBusinessLogic.BELEG_TYP.GUTSCHRIFT_ANFRAGE))
                return;
        }
        #endregion

        #region ZoomBar Ribbon
        /// <summary>
        /// Steps the zoom up by 5 and applies it. Below 100 the value is snapped down to a multiple
        /// of 5; for example 87 becomes 92 and then 90. The scale is max(zoom, 100) / 100, so every
        /// zoom under 100 renders at scale 1, and 120 gives 1.2.
        /// </summary>
        private void btnIncreaseZoom_Click(object sender, RoutedEventArgs e)
        {
            Global.Zoom += 5;
            if (Global.Zoom < 100) Global.Zoom = (int)(Math.Floor(Global.Zoom / 5) * 5);
            cboZoom.SelectedValue = Global.Zoom;
            this.zoombar.ScaleX = Math.Max((float)Global.Zoom, 100) / 100;
            scaleZoombar.ScaleX = (Math.Max((float)Global.Zoom, 100)) / 100;
            scaleZoombar.ScaleY = (Math.Max((float)Global.Zoom, 100)) / 100;
            // tcContent is sized inversely to the scale so it still fits after scaling. Maximized
            // at 1600 x 900 with zoom 120, the width is (1600 - 25) / 1.2 = 1312.5 and the height
            // is (900 - 107) / 1.2 ≈ 660.8.
            this.tcContent.Width = (endResizingHorizontal - 25) / scaleZoombar.ScaleX;
            this.tcContent.Height = (endResizingVertical - (91 + 16)) / scaleZoombar.ScaleY;
        }
        /// <summary>
        /// Mirrors btnIncreaseZoom_Click with a step of -5. For example, 100 becomes 95, which the
        /// snap leaves at 95, and the scale stays 1 because the maximum with 100 is taken.
        /// </summary>
        private void btnDecreaseZoom_Click(object sender, RoutedEventArgs e)
        {
            Global.Zoom -= 5;
            if (Global.Zoom < 100) Global.Zoom = (int)(Math.Floor(Global.Zoom / 5) * 5);
            cboZoom.SelectedValue = Global.Zoom;
            this.zoombar.ScaleX = Math.Max((float)Global.Zoom, 100) / 100;
            scaleZoombar.ScaleX = (Math.Max((float)Global.Zoom, 100)) / 100;
            scaleZoombar.ScaleY = (Math.Max((float)Global.Zoom, 100)) / 100;

            this.tcContent.Width = (endResizingHorizontal - 25) / scaleZoombar.ScaleX;
            this.tcContent.Height = (endResizingVertical - (91 + 16)) / scaleZoombar.ScaleY;
        }

        /// <summary>
        /// The command is enabled once the btnDecreaseZoom field is set, which for a named XAML
        /// element happens when InitializeComponent connects it.
        /// </summary>
        void HandleDecreaseZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (btnDecreaseZoom != null)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Routes the keyboard command to the click handler. The null arguments do no harm because
        /// the handler never reads sender or e.
        /// </summary>
        void HandleDecreaseZoomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            btnDecreaseZoom_Click(null, null);
        }

        /// <summary>
        /// Applies the same rule as HandleDecreaseZoomCanExecute, for btnIncreaseZoom.
        /// </summary>
        void HandleIncreaseZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (btnIncreaseZoom != null)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Runs the same code as a click on btnIncreaseZoom.
        /// </summary>
        void HandleIncreaseZoomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            btnIncreaseZoom_Click(null, null);
        }


        /// <summary>
        /// Applies a zoom chosen in the combo box without the 5-step snap that the buttons use. A
        /// null selection is ignored. int.Parse throws FormatException if the selected value's text
        /// is not a whole number.
        /// </summary>
        private void cboZoom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboZoom.SelectedValue == null)
                return;
            Global.Zoom = int.Parse(cboZoom.SelectedValue.ToString());
            this.zoombar.ScaleX = Math.Max((float)Global.Zoom, 100) / 100;
            scaleZoombar.ScaleX = (Math.Max((float)Global.Zoom, 100)) / 100;
            scaleZoombar.ScaleY = (Math.Max((float)Global.Zoom, 100)) / 100;

            this.tcContent.Width = (endResizingHorizontal - 25) / scaleZoombar.ScaleX;
            this.tcContent.Height = (endResizingVertical - (91 + 16)) / scaleZoombar.ScaleY;
        }

        /// <summary>
        /// Enter reapplies the current SelectedValue through the selection handler, which reads the
        /// combo box itself and so needs no event arguments.
        /// </summary>
        private void cboZoom_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                cboZoom_SelectionChanged(null, null);
            }
        }

        private void tcContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        #endregion

        #region Mandant und Benutzer

        /// <summary>
        /// Return in the user name box submits the login the same way as the login button.
        /// </summary>
        private void txtBenutzer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                btnAnmelden_Click(null, null);
        }

        /// <summary>
        /// Lets the logged-in user edit their own record. User ID 0 and the administrator ID are
        /// turned away with a notice. A user for whom Check_ReferenzKopf_Datum fails is also turned
        /// away before the dialog opens.
        /// </summary>
        private void ambKennwortAendern_Click(object sender, RoutedEventArgs e)
        {
            if ((Global.BenutzerDaten.ID == 0) || (Global.BenutzerDaten.ID == Global.AdminBenutzerID))
            {
                TaskDialog.ShowMessage((string)Application.Current.Resources["MsgBit_KennwortNichtAendern_Info"],
                    (string)Application.Current.Properties["TitelMeldung"],
                    TaskDialog.TaskDialogButtons.OK, TaskDialog.TaskDialogIcons.Information);    
                return;
            }

            BLLReorgLock exRef = new BLLReorgLock();
            if (!exRef.Check_ReferenzKopf_Datum(Global.BenutzerDaten.ID))
            {
                TaskDialog.ShowMessage((string)Application.Current.Resources["MsgBit_BenutzerNichtLoeschbar"], 
                    (string)Application.Current.Properties["TitelMeldung"],
                    TaskDialog.TaskDialogButtons.OK, TaskDialog.TaskDialogIcons.Information);    
                return;
            }

            // bTemp keeps a reference to the edit object taken before the dialog. On Cancel it is
            // passed to RestoreBenutzerDaten, which copies its name, first name and permission
            // into Global.BenutzerDaten.
            frmBenutzerpflege exUserEdit = new frmBenutzerpflege(Global.BenutzerDaten.ID);
            Ifassowebierassodie ifasso = new Ifassowebierassodie(exUserEdit);
            Benutzer bTemp = (Benutzer)exUserEdit.PflegeDaten;
            // ShowDialog returns an int that is compared with MsgBoxResult.Cancel. Any other
            // result is treated as confirmation and saved.
            int iErg = exUserEdit.ShowDialog(this, Mandant.SelectedItem, (Benutzer)exUserEdit.PflegeDaten, true);

            if (iErg == (int)MsgBoxResult.Cancel)
            {
                RestoreBenutzerDaten(bTemp);
                tslStatusLabel.Content = (string)Application.Current.Resources["StatusbarLabel_Bereit"];
            }
            else
            {
                Benutzer benTemp = (Benutzer)exUserEdit.PflegeDaten;
                {
                    // After a successful save, the user list is rebuilt only if the user tab is
                    // showing. The search text and details are cleared, ItemsSource is dropped,
                    // and LoadBenutzerList is called with the edited user's ID.
                    if (App.BllBasis.BenutzerAendern(benTemp) == true)
                    {
                        if (tiBenutzer.IsSelected == true)
                        {
                            listBoxBenutzer.SearchText = null;
                            listBoxBenutzer.DetailItems.Clear();
                            lvPflegeListe.ItemsSource = null;
                            LoadBenutzerList(benTemp.ID, takeAllDataRows);
                        }
                    }
                    else
                    {
                        // On failure App.BllBasis.LastError is appended to the message.
                        TaskDialog.ShowMessage((string)Application.Current.Resources["MsgBit_BenutzerAendernFehler"] + App.BllBasis.LastError,
                           (string)Application.Current.Properties["TitelMeldung"],
                           TaskDialog.TaskDialogButtons.OK, TaskDialog.TaskDialogIcons.Information);    
                    }
                }
            }
            // wichtig den UserSelector zurücksetzen
            ifasso.Dispose();
        }
        /// <summary>
        /// Copies only Name, Vorname and Berechtigung. ID and all other fields of
        /// Global.BenutzerDaten are left as they are.
        /// </summary>
        private void RestoreBenutzerDaten(Benutzer exTemp)
        {
            Global.BenutzerDaten.Name = exTemp.Name;
            Global.BenutzerDaten.Vorname = exTemp.Vorname;
            Global.BenutzerDaten.Berechtigung = exTemp.Berechtigung;
        }

        /// <summary>
        /// Logs in against the selected client. The client's ID and name are stored in
        /// Global.Apotheke before any check, so they are set even when the login fails. A BLLDaDiI
        /// version check must pass, and for normal users a password check and a per-user lock as
        /// well, before Global.Init and init run.
        /// </summary>
        void btnAnmelden_Click(object sender, RoutedEventArgs e)
        {
            if (Mandant.SelectedItem == null)
                return;
            Global.Apotheke.ID = Mandant.SelectedItem.ID;
            Global.Apotheke.ExText1 = Mandant.SelectedItem.Name;

            Benutzer benEingabe = new Benutzer();
            benEingabe.Name = txtBenutzer.Text;
            benEingabe.Passwort = txtPasswort.Password;

            BLLHelper.BLLDaDiI exRef = new BLLHelper.BLLDaDiI();
            // A Version below 2000 shows a message and ends the process with Environment.Exit(0),
            // so no code after it runs.
            short shVersion = exRef.Version;
            if (shVersion < 2000)
            {
                TaskDialog.ShowMessage("Bitte starten Sie zuerst AIT² Dispanser, erst dann startet AIT² Couponing!");
                Environment.Exit(0);
            }

            // The entered name is upper-cased before it is compared with Global.ADMINISTRATOR.
            // This path sets the fixed admin ID, permission 3 and AdminBenutzer, and skips
            // BenutzerLogin and the user lock. It calls init() here and again after Global.Init()
            // below.
            if (benEingabe.Name.ToUpper() == Global.ADMINISTRATOR)
            {
                Global.BenutzerDaten.ID = Global.AdminBenutzerID;
                Global.BenutzerDaten.Berechtigung = 3;
                Global.AdminBenutzer = true;
                init();
            }
            else if ((App.BllBasis.BenutzerLogin(ref benEingabe) == false) || 
                      (benEingabe.Passwort != txtPasswort.Password))
            {
                // Errorhandling
                TaskDialog.ShowMessage(
                    (string)Application.Current.Resources["MsgBit_LoginInvalid"],
                    (string)Application.Current.Properties["TitelMeldung"],
                    TaskDialog.TaskDialogButtons.OK,
                    TaskDialog.TaskDialogIcons.Warnung);
                // Reached when BenutzerLogin fails, or when the password it leaves in benEingabe
                // differs from the typed one in an exact, case-sensitive string compare. Focus
                // returns to the user name box and nothing is initialised.
                txtBenutzer.Focus();
                return;
            }
            else  // Login wurde korrekt ausgeführt
            {
                // The name comes from the text box, while the ID and permission come from the
                // record filled by BenutzerLogin.
                Global.BenutzerDaten.ID = benEingabe.ID;
                Global.BenutzerDaten.Name = txtBenutzer.Text;
                Global.BenutzerDaten.Berechtigung = benEingabe.Berechtigung;

                // Verriegelung_Benutzer places the lock that closing and logout release. If it
                // fails, login stops before Global.Init with an already-logged-in warning,
                // although Global.BenutzerDaten has already been overwritten by then.
                if (exRef.Verriegelung_Benutzer(Global.BenutzerDaten.ID, Global.BenutzerDaten.Name) == false)
                {
                    TaskDialog.ShowMessage((string)Application.Current.Resources["MsgBit_BenutzerIstBereitsAngemeldet"] +
                            (string)Global.ResourceManager.GetObject("MsgBit_BitteErneutAnmelden"),
                            (string)Application.Current.Properties["TitelMeldung"],
                            TaskDialog.TaskDialogButtons.OK,
                            TaskDialog.TaskDialogIcons.Warnung);
                    txtBenutzer.Focus();
                    return;
                }                
            }
            // Both successful paths end here; a failed login returns before this point.
            Global.Init();
            init();
        }

        /// <summary>
        /// Logs out: releases the locks, notifies the other process over the communication pipe,
        /// reloads the client list, and returns the tabs, lists and labels to their pre-login
        /// state.
        /// </summary>
        void ambAbmelden_Click(object sender, RoutedEventArgs e)
        {
            // Vor Abmeldung muss folgendes ausgeführt werden:
            // Buchungssätze entsperren / Reorganisationsperre überprüfen (durch Benutzer freigeben)
            BLLHelper.BLLDaDiI exRef = new BLLHelper.BLLDaDiI();
            string sErr = String.Empty;
            // If the user lock cannot be released, logout stops before anything is reset and the
            // document lock is left untouched.
            if (exRef.LoeschenVerriegelungBenutzer(Global.BenutzerDaten.ID, ref sErr) == false)
            {
                TaskDialog.ShowMessage(App.Current.Resources["MsgBit_LoeschenBenutzerVerriegelung"].ToString() + "\n" + sErr, this.Title);
                return;
            }
            // The document lock is released for the current client, using the Global.Apotheke.ID
            // set at login. A failure here also stops the logout before the notification and the
            // reset.
            if (exRef.LoeschenVerriegelungDokument(Global.Apotheke.ID) == false)
            {
                TaskDialog.ShowMessage(App.Current.Resources["MsgBit_LoeschenDokumentVerriegelung"].ToString() + "\n" + sErr, this.Title);
                return;
            }
            // The LOGOUT command goes to Global.CommunicationPipeOther with this process's
            // Global.MyCommunicationPipeID as its ID.
            CommunicationPipe.Notification notify = new CommunicationPipe.Notification();
            notify.ID = Global.MyCommunicationPipeID;
            notify.Command = (int)CommunicationPipe.Command.LOGOUT;
            Global.CommunicationPipeOther.Notify(notify);
            
            // Mandantentabelle aktualisieren
            CouponingData.ApothekeDataTable tableApotheke = App.BllApo.LadeApotheken();
            // The client table is reloaded for the next login. ItemsSource is assigned and then
            // replaced by a one-way binding to the same table.
            Ifassowebierassodie ifasso = new Ifassowebierassodie(Mandant);
            Mandant.ItemsSource = tableApotheke;
            var binding = new Binding() { Source = tableApotheke, Path = new PropertyPath("ID"), Mode = BindingMode.OneWay };
            Mandant.SetBinding(ComboBox.ItemsSourceProperty, binding);

            // resetting stuff
            // content tab boxes
            if (tcContent.Items.Count > 1)
            {
                // With more than one tab present, the first tab and tiStart are selected, so the
                // next user starts on the start page.
                tcContent.SelectedIndex = 0;
                tiStart.IsSelected = true;
            }

            //tab start
            txtBenutzer.Text = String.Empty;
            txtPasswort.Password = String.Empty;
            // Print settings return to their defaults, so one user's choices are not kept for the
            // next user.
            Global.ResetPrintDefaults();

            cboReorganisation.SelectedIndex = -1;
            txtReorgStatus.Text = String.Empty;
            txtReorgEmpfehlung.Text = String.Empty;

            // Listboxanzeigen
            lvJournal.ItemsSource = null;
            lvPositionen.ItemsSource = null;

            // The Aktion, Coupon and Benutzer list boxes are cleared along with the journal lists
            // above.
            listBoxAktionen.Clear();
            listBoxCoupon.Clear();
            listBoxBenutzer.Clear();

            // Tabstamm
            controlStackPanelStammdaten.Visibility = Visibility.Collapsed;
            // The deactivate and reactivate ribbon labels get their resource texts again.
            rbAktionZentralDeaktivieren.Label = (string)Application.Current.Resources["MenueRibbon_Stamm_Aktionspflege_Deaktivieren"];
            rbAktionZentralReaktivieren.Label = (string)Application.Current.Resources["MenueRibbon_Stamm_Aktionspflege_Reaktivieren"];
            rbCouponAusloesungDeaktivieren.Label = (string)Application.Current.Resources["MenueRibbon_Stamm_Produktpflege_Deaktivieren"];
            rbCouponAusloesungReaktivieren.Label = (string)Application.Current.Resources["MenueRibbon_Stamm_Produktpflege_Reaktivieren"];

            rrbAktionen.IsChecked = true;

            detailsAktion.Visibility = Visibility.Hidden;
            detailsCoupon.Visibility = Visibility.Hidden;
            detailsBenutzer.Visibility = Visibility.Hidden;
            // UserLastLogon is cleared so the previous user's last logon is no longer shown.
            detailsBenutzer.UserLastLogon = null;
            detailsUnternehmen.Visibility = Visibility.Hidden;
            
            tslStatusLabel.Content = (string)Application.Current.Resources["StatusbarLabel_Bereit"];
            // tab system
            txtDatenbestandStatus.Visibility = Visibility.Collapsed;
            txtDatenbestandStatus2.Visibility = Visibility.Collapsed;
            txtDatenbestandStatus3.Visibility = Visibility.Collapsed;
            txtDatenbestandStatus4.Visibility = Visibility.Collapsed;
            // The System tab's data-state texts are collapsed, the initial-data button is hidden
            // and the delete button is shown again.
            btnDatenInitial.Visibility = Visibility.Collapsed;
            btnDatenLoeschen.Visibility = Visibility.Visible;            
        }
        #endregion

        #region Journal
        private void tiJournal_Selected(object sender, RoutedEventArgs e)
        {
            lock(this)
            {
                // ReloadJournalData returns early when the journal tab is not selected or an
                // operation is busy. In that case only the ReloadJournalDetails call below
                // refreshes the view.
                ReloadJournalData(true);
                ReloadJournalDetails(true);
            }
        }
        /// <summary>
        /// Rebinds lvJournal to journalList and then reloads the details with the same flag.
        /// Nothing happens unless the journal tab is selected and Operation.Instance is idle. The
        /// working-indicator text resource is first set to the journal loading message.
        /// </summary>
        private void ReloadJournalData(bool wiAndNavigate)
        {
            if (tiJournal.IsSelected != true)
                return;
            if (Operation.Instance.Busy == true) return;
            ribJournalSearchPlaceHolder.Visibility = System.Windows.Visibility.Visible;
            Application.Current.Resources["WorkingIndicatorStatusText"] = Application.Current.Resources["MsgBit_JournalLoadData"];
            bool blnTempForWiAndNavigate = wiAndNavigate;
            
            // Setting ItemsSource to null before reassigning journalList forces the ListView to
            // rebuild. Assigning the same instance again would not count as a property change.
            lvJournal.ItemsSource = null;
            lvJournal.ItemsSource = journalList;
            lvJournal.UpdateLayout();

            if (blnTempForWiAndNavigate)
            {
                ReloadJournalDetails(true);
            }
            else
            {
                ReloadJournalDetails(false);
            }
        }
        /// <summary>
        /// Only administrators start the credit-request flow by double-clicking a journal row.
        /// </summary>
        void lvJournal_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Global.AdminBenutzer)
                ribJournalErstelleGutschriftsanforderung_Click(null, null);
        }
        #endregion

        #region Tanstamm

        /// <summary>
        /// Refreshes the status label and the edit controls each time the master-data tab is
        /// selected.
        /// </summary>
        private void tiStammdaten_Selected(object sender, RoutedEventArgs e)
        {
            RefreshStammdatenView();
        }
        private void tiStammdaten_Unselected(object sender, RoutedEventArgs e)
        {
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                case PflegeTabs.TabAktionen:
                case PflegeTabs.TabCoupons:
                case PflegeTabs.TabUnternehmen:
                case PflegeTabs.TabBenutzer:
                    break;
                case PflegeTabs.TabProduktausloesung:                    
                    break;                
            }
        }
        
        /// <summary>
        /// Sets the status label to the maintenance text of the active master-data tab; UNDEFINED
        /// and TabProduktausloesung keep the current text. Every control in the EditControlList
        /// resource is then enabled.
        /// </summary>
        private void RefreshStammdatenView()
        {
            if (tiStammdaten.IsSelected == false)
                return;

            PflegeTabs activeTab = GetActivePflegeTab();   

            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:                    
                        tslStatusLabel.Content = (string)Global.ResourceManager.GetObject("StatusbarLabel_Aktionspflege");
                    break;
                case PflegeTabs.TabCoupons:                    
                        tslStatusLabel.Content = (string)Global.ResourceManager.GetObject("StatusbarLabel_Produktpflege");
                    break;
                case PflegeTabs.TabUnternehmen:                    
                        tslStatusLabel.Content = (string)Global.ResourceManager.GetObject("StatusbarLabel_Herstellerpflege");
                    break;
                case PflegeTabs.TabBenutzer:                    
                        tslStatusLabel.Content = (string)Global.ResourceManager.GetObject("StatusbarLabel_Benutzerpflege");
                    break;
                case PflegeTabs.TabProduktausloesung:                    
                    break;                
            }

            // The resource must hold a List<Control>. A missing or differently typed entry makes
            // the cast or the loop throw.
            List<Control> lControl = (List<Control>)Application.Current.Resources["EditControlList"];
            foreach (Control cLoop in lControl)
                cLoop.IsEnabled = true;           
        }
        #endregion

        #region System
        /// <summary>
        /// Shows the client maintenance container only when it is Hidden, and only then collapses
        /// the journal legend. A Collapsed or Visible container is left alone.
        /// </summary>
        private void tiSystem_Selected(object sender, RoutedEventArgs e)
        {
            if (controlContainerApothekenPflege.Visibility == Visibility.Hidden)
            {
                controlContainerApothekenPflege.Visibility = Visibility.Visible;
                txtLegendeJournalErledigt.Visibility = Visibility.Collapsed;                
            }
        }        
        #endregion
        #region Stamm Ribbonevents
        private void rrbAktionen_Checked(object sender, RoutedEventArgs e)
        {
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    break;
                case PflegeTabs.TabCoupons:
                    break;
                case PflegeTabs.TabUnternehmen:
                    break;
                case PflegeTabs.TabBenutzer:
                    break;
            }
            // The Aktion form is created on first use: if tiAktion.Child is not a
            // frmAktionspflege, AddAktionenTab builds it. The tab is then selected and the zoom
            // controls are shown.
            frmAktionspflege test = tiAktion.Child as frmAktionspflege;
            if (test == null)
                AddAktionenTab();
            SelectAktionTab();

            btnIncreaseZoom.Visibility = Visibility.Visible;
            btnDecreaseZoom.Visibility = Visibility.Visible;
            cboZoom.Visibility = Visibility.Visible;
        }
        void rrbCoupon_Checked(object sender, RoutedEventArgs e)
        {
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    break;
                case PflegeTabs.TabCoupons:
                    break;
                case PflegeTabs.TabUnternehmen:
                    break;
                case PflegeTabs.TabBenutzer:
                    break;
            }

            // Creates the coupon form the same way on first use, then selects its tab. Zoom stays
            // available.
            frmCouponpflege test = tiCoupon.Child as frmCouponpflege;
            if (test == null)
                AddCouponTab();
            SelectCouponTab();

            btnIncreaseZoom.Visibility = Visibility.Visible;
            btnDecreaseZoom.Visibility = Visibility.Visible;
            cboZoom.Visibility = Visibility.Visible;
        }
        void rrbUnternehmens_Checked(object sender, RoutedEventArgs e)
        {
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    break;
                case PflegeTabs.TabCoupons:
                    break;
                case PflegeTabs.TabUnternehmen:
                    break;
                case PflegeTabs.TabBenutzer:
                    break;
            }

            // Creates the company form the same way on first use. Zoom stays available.
            frmUnternehmenspflege test = tiUnternehmen.Child as frmUnternehmenspflege;
            if (test == null)
                AddUnternehmenTab();
            SelectUnternehmenTab();

            cboZoom.Visibility = Visibility.Visible;
            btnIncreaseZoom.Visibility = Visibility.Visible;
            btnDecreaseZoom.Visibility = Visibility.Visible;
        }
        void rrbBenutzer_Checked(object sender, RoutedEventArgs e)
        {
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    break;
                case PflegeTabs.TabCoupons:
                    break;
                case PflegeTabs.TabUnternehmen:
                    break;
                case PflegeTabs.TabBenutzer:
                    break;
            }


            // Creates the user form the same way on first use, but the zoom controls are hidden
            // for this tab.
            frmBenutzerpflege test = tiBenutzer.Child as frmBenutzerpflege;
            if (test == null)
                AddBenutzerTab();
            SelectBenutzerTab();

            btnIncreaseZoom.Visibility = Visibility.Hidden;
            btnDecreaseZoom.Visibility = Visibility.Hidden;
            cboZoom.Visibility = Visibility.Hidden;
        }
        private void rbGeschaeftsPartnerNeu_Click(object sender, RoutedEventArgs e)
        {
            // Routes the ribbon New button to the New handler of the active tab. UNDEFINED and any
            // tab without a case, such as TabProduktausloesung, do nothing. The Aendern and
            // Loeschen handlers below follow the same pattern.
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    cmiAktionNeu_Click(null, null);
                    break;
                case PflegeTabs.TabCoupons:
                    cmiCouponNeu_Click(null, null);
                    break;
                case PflegeTabs.TabUnternehmen:
                    cmiUnternehmenNeu_Click(null, null);
                    break;
                case PflegeTabs.TabBenutzer:
                    cmiBenutzerNeu_Click(null, null);
                    break;
            }
        }
        private void rbGeschaeftsPartnerAendern_Click(object sender, RoutedEventArgs e)
        {
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    cmiAktionBearbeiten_Click(null, null);
                    break;
                case PflegeTabs.TabCoupons:
                    cmiCouponBearbeiten_Click(null, null);
                    break;
                case PflegeTabs.TabUnternehmen:
                    cmiUnternehmenBearbeiten_Click(null, null);
                    break;
                case PflegeTabs.TabBenutzer:
                    cmiBenutzerBearbeiten_Click(null, null);
                    break;
            }
        }
        private void rbGeschaeftsPartnerLoeschen_Click(object sender, RoutedEventArgs e)
        {
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    cmiAktionLoeschen_Click(null, null);
                    break;
                case PflegeTabs.TabCoupons:
                    cmiCouponLoeschen_Click(null, null);
                    break;
                case PflegeTabs.TabUnternehmen:
                    cmiUnternehmenLoeschen_Click(null, null);
                    break;
                case PflegeTabs.TabBenutzer:
                    cmiBenutzerLoeschen_Click(null, null);
                    break;
            }
        }
        private void rbGeschaeftsPartnerDeAktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Deactivation is routed the same way. Only the Aktion branch passes this as sender;
            // the others pass null.
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    cmiAktionZentralDeaktivieren_Click(this, null);
                    break;
                case PflegeTabs.TabCoupons:
                    cmiCouponZentralDeaktivieren_Click(null, null);
                    break;
                case PflegeTabs.TabBenutzer:
                    cmiBenutzerDeaktivieren_Click(null, null);
                    break;
                case PflegeTabs.TabUnternehmen:                    
                    cmiUnternehmenDeaktivieren_Click(null, null);
                    break;                
            }
        }
        private void rbGeschaeftsPartnerReAktivieren_Click(object sender, RoutedEventArgs e)
        {
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    cmiAktionZentralReaktivieren_Click(null, null);
                    break;
                case PflegeTabs.TabCoupons:
                    cmiCouponZentralReaktivieren_Click(null, null);
                    break;
                case PflegeTabs.TabBenutzer:
                    cmiBenutzerReaktivieren_Click(null, null);
                    break;
                case PflegeTabs.TabUnternehmen:
                    cmiUnternehmenReaktivieren_Click(null, null);
                    break;
            }
        }
        /// <summary>
        /// These four buttons act on the Apotheke-level Aktion and Coupon state. They call their
        /// context-menu handlers directly, without checking the active tab.
        /// </summary>
        private void rbAktionDeaktivieren_Click(object sender, RoutedEventArgs e)
        {             
            cmiAktionApothekeDeaktivieren_Click(null, null);
        }
        private void rbAktionReaktivieren_Click(object sender, RoutedEventArgs e)
        {
            cmiAktionApothekeReaktivieren_Click(null, null);
        }
        private void rbCouponDeaktivieren_Click(object sender, RoutedEventArgs e)
        {
            cmiCouponApothekeDeaktivieren_Click(null, null);
        }
        private void rbCouponReaktivieren_Click(object sender, RoutedEventArgs e)
        {
            cmiCouponApothekeReaktivieren_Click(null, null);
        }
        private void rbProduktausloesungDeAktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Product-trigger deactivation exists only for the Aktion and Coupon tabs; every other
            // tab does nothing.
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    cmiAktionProduktausloesungDeaktivieren_Click(null, null);                    
                    break;
                case PflegeTabs.TabCoupons:
                    cmiProduktausloesungDeaktivieren_Click(null, null);
                    break;
                case PflegeTabs.TabBenutzer:
                    break;
                case PflegeTabs.TabUnternehmen:
                    break;
                case PflegeTabs.TabProduktausloesung:
                    break;
            }            
        }
        private void rbProduktausloesungReAktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Reactivation is routed the same way as the deactivation above.
            PflegeTabs activeTab = GetActivePflegeTab();
            switch (activeTab)
            {
                case PflegeTabs.UNDEFINED:
                    break;
                case PflegeTabs.TabAktionen:
                    cmiAktionProduktausloesungReaktivieren_Click(null, null);                    
                    break;
                case PflegeTabs.TabCoupons:
                    cmiProduktausloesungReaktivieren_Click(null, null);
                    break;
                case PflegeTabs.TabBenutzer:
                    break;
                case PflegeTabs.TabUnternehmen:
                    break;
                case PflegeTabs.TabProduktausloesung:
                    break;
            }            
        }
        /// <summary>
        /// Forwards to the context-menu handler that resets the password.
        /// </summary>
        private void btnBenutzerKennwortRuecksetzen_Click(object sender, RoutedEventArgs e)
        {
            cmiBenutzerKennwortRuecksetzen_Click(null, null);
        }
        #endregion

        #region DaDi - Schnittstelle
        /// <summary>
        /// Enables or disables one group of interface ribbon buttons: the three Pharmavista buttons
        /// when Pharmavista is true, otherwise the eight DaDi buttons. bRueckmeldung must not be
        /// null, because casting a null bool? to bool throws InvalidOperationException.
        /// </summary>
        private void SetSchnittstelleStatus(bool? bRueckmeldung, bool Pharmavista)
        {
            if (Pharmavista)
            {
                rbDaDiPVAbrufen.IsEnabled = (bool)bRueckmeldung;
                rbDaDiPVImportieren.IsEnabled = (bool)bRueckmeldung;
                rbDaDiPVLoeschen.IsEnabled = (bool)bRueckmeldung;
            }
            else
            { 
                rbDaDiAbrufen.IsEnabled = (bool)bRueckmeldung;
                rbDaDiAbrufenKlein.IsEnabled = (bool)bRueckmeldung;
                rbDaDiExportieren.IsEnabled = (bool)bRueckmeldung;
                rbDaDiExportierenKlein.IsEnabled = (bool)bRueckmeldung;
                rbDaDiWawi.IsEnabled = (bool)bRueckmeldung;
                rbCouponImportieren_DD.IsEnabled = (bool)bRueckmeldung;
                rbDaDiAlleLoeschen.IsEnabled = (bool)bRueckmeldung;
                rbCSVImportieren.IsEnabled = (bool)bRueckmeldung;
            }
        }

        /// <summary>
        /// Builds the export status text from resource pieces around the record count. The last
        /// piece depends on the count: 0 or 1 records use
        /// StatusbarLabel_HintergrundNachweisSingular, and 2 or more use
        /// StatusbarLabel_ExportAnzahl.
        /// </summary>
        private void DaDi_ExportierenStatus(int iAnzahlSaetze)
        {
            tslStatusLabel.Content = String.Concat((string)Global.ResourceManager.GetObject("StatusbarLabel_Export"), 
                                        iAnzahlSaetze.ToString(), (string)Global.ResourceManager.GetObject("StatusbarLabel_ExportAnzahlFehler"), 

                                       (iAnzahlSaetze < 2) ? (string)Global.ResourceManager.GetObject("StatusbarLabel_HintergrundNachweisSingular") : 
                                                                  (string)Global.ResourceManager.GetObject("StatusbarLabel_ExportAnzahl"));
        }
        /// <summary>
        /// Shows import progress as the prefix, current record, ImportVon text, total, ImportQuelle
        /// text, error count and closing text. For 3, 10 and 1, the numbers appear in that order
        /// between the resource texts.
        /// </summary>
        private void DaDi_ImportierenStatus(int iAktuell, int iAnzahlSaetze, int iAnzahlFehler)
        {
            tslStatusLabel.Content = String.Concat((string)Global.ResourceManager.GetObject("StatusbarLabel_Import"),
                                        iAktuell.ToString(), (string)Global.ResourceManager.GetObject("StatusbarLabel_ImportVon"),
                                        iAnzahlSaetze.ToString(), (string)Global.ResourceManager.GetObject("StatusbarLabel_ImportQuelle"),
                                        iAnzahlFehler.ToString(), (string)Global.ResourceManager.GetObject("StatusbarLabel_ExportAnzahlFehler"));
        }

        /// <summary>
        /// Uses the same layout as the DaDi import status, with StatusbarLabel_PVImport as the
        /// prefix.
        /// </summary>
        private void DaDiPVManager_PharmavistaStatus(int iAktuell, int iAnzahlSaetze, int iAnzahlFehler)
        {
            tslStatusLabel.Content = String.Concat((string)Global.ResourceManager.GetObject("StatusbarLabel_PVImport"),
                                        iAktuell.ToString(), (string)Global.ResourceManager.GetObject("StatusbarLabel_ImportVon"),
                                        iAnzahlSaetze.ToString(), (string)Global.ResourceManager.GetObject("StatusbarLabel_ImportQuelle"),
                                        iAnzahlFehler.ToString(), (string)Global.ResourceManager.GetObject("StatusbarLabel_ExportAnzahlFehler"));
        }
        #endregion

        #region System

        #region Logtabelle
        private void ListViewProtokoll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection leaves the previous detail text in place. The selected item must
            // be a sp_Protokoll_selectResult, or the cast throws.
            if (lvProtokoll.SelectedItem == null) return;

            // The detail text is passed to TFunctions.StringHelper.FormatLines with 80 as its
            // second argument before it is shown.
            tbProtokollDetails.Text = TFunctions.StringHelper.FormatLines(((sp_Protokoll_selectResult)lvProtokoll.SelectedItem).detail, 80);
        }
        private void cmdProtokollAktualisieren_Click(object sender, RoutedEventArgs e)
        {
            ReloadProtokollDaten();
        }
        TList<sp_Protokoll_selectResult> protokollData;

        /// <summary>
        /// Detaches SCM_ChangedSelection from scm first. Then, when the selected item is one of the
        /// two ribbon radio buttons, it runs that button's Checked handler to switch to the
        /// matching page.
        /// </summary>
        void tcSystemMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (scm != null)
                scm.ChangedSelection -= SCM_ChangedSelection;
            if (tcSystemMain.SelectedItem == rrbDatenbestand)
            {
                rrbDatenbestand_Checked(null, null);
            }
            else if (tcSystemMain.SelectedItem == rrbProtokoll)
            {
                rrbProtokoll_Checked(null, null);
            }
        }

        #endregion
        #region System Ribbon Events
        /// <summary>
        /// Switches the system tab control to tiDatenbestand only when the button is actually
        /// checked. IsChecked is a nullable bool, so null counts as unchecked.
        /// </summary>
        private void rrbDatenbestand_Checked(object sender, RoutedEventArgs e)
        {
            if (rrbDatenbestand.IsChecked == true)
            {
                tcSystemMain.SelectedItem = tiDatenbestand;
            }
        }
        /// <summary>
        /// Applies the same rule to the protocol page, tiProtokoll.
        /// </summary>
        private void rrbProtokoll_Checked(object sender, RoutedEventArgs e)
        {
            if (rrbProtokoll.IsChecked == true)
            {
                tcSystemMain.SelectedItem = tiProtokoll;
            }
        }
        private void rrbProtokoll_Unchecked(object sender, RoutedEventArgs e)
        {

        }
        #endregion
        #endregion
    }
}
