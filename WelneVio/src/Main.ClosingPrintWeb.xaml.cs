/*
 * Handles the main window's list selections, tab changes, closing, logout, print preview,
 * document-list and web-transfer events for users, companies, journal documents and scanned
 * attachments. Closing runs in stages: it first offers to send pending web credit requests, then
 * saves window placement, may close document subwindows, may force a backup dialog on single-seat
 * installations, and finally shuts down background services. Several fields carry state between
 * handlers: the two closing flags, the journal debounce timer with its re-entry counter,
 * lastSelected for returning from the print preview, and _currentUnternehmen. Long or delayed work
 * runs on other threads and returns to the UI through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using System.IO.Compression;
using System.Windows.Input;
using System.Windows.Xps.Packaging;
using System.Xml.Serialization;
using AIT2CouponingData;
using SelviLia;
using BLL;
using DAL;
using WebDAL;
using BLL.WebBO;
using WebDAL.Translator;
using BLL.Events;
using AIT2CouponingData.ScanDAL;
using SelviLia.PflegeControls;
using WelneVio.Dialoge;
using System.Xaml;
using Ribbon;

namespace WelneVio
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        /// <summary>
        /// Enables the deactivate and reactivate ribbon buttons for the selected user and fills the
        /// detail fields. When nothing is selected, a new Benutzer is used in its place, so the
        /// fields are filled from a fresh object rather than keeping the previous user's values.
        /// </summary>
        private void listBoxBenutzer_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            var bn = ControlHelper.GetObject<Benutzer>(listBoxBenutzer.SelectedItem);

            if (bn == null)
                bn = new Benutzer();

            // The same two ribbon buttons serve users and business partners. Because the two
            // conditions test istDeaktiviert in opposite ways, at most one of the buttons is
            // enabled at a time.
            rbGeschaeftsPartnerDeAktivieren.IsEnabled = !bn.istDeaktiviert && PermissionManager.GetPermissionBenutzerDeaktivieren();
            rbGeschaeftsPartnerReAktivieren.IsEnabled = bn.istDeaktiviert && PermissionManager.GetPermissionBenutzerReaktivieren();

            BenutzerPflege.FillFields(detailsBenutzer, bn);
        }

        private void listBoxUnternehmen_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // References are loaded only for a real selection. The placeholder created below is
            // marked IsEmpty, so the detail form can tell that no company is shown.
            Unternehmen unt = ControlHelper.GetObject<Unternehmen>(listBoxUnternehmen.SelectedItem);

            if (unt != null)
                unt.LoadReferences();

            if (unt == null)
            {
                unt = new Unternehmen();
                unt.IsEmpty = true;
            }

            // Both buttons here depend only on the business-partner view permission. The user
            // handler above uses separate deactivate and reactivate permissions instead.
            rbGeschaeftsPartnerDeAktivieren.IsEnabled = !unt.istDeaktiviert && PermissionManager.GetPermissionGeschaeftspartnerView();
            rbGeschaeftsPartnerReAktivieren.IsEnabled = unt.istDeaktiviert && PermissionManager.GetPermissionGeschaeftspartnerView();

            UnternehmensPflege.InitializeFields(unt , detailsUnternehmen);
            // _currentUnternehmen is never null after this handler runs, because it holds either
            // the selected company or the empty placeholder.
            _currentUnternehmen = unt;
        }


        private void listBoxUnternehmen_EditElement(object sender, RoutedEventArgs e)
        {
            // Editing starts only when the companies tab is not read-only, so a double-click in
            // read-only mode does nothing.
            if(tiUnternehmen.IsNotReadOnly)
                EditUnternehmen();
        }

        private void appButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Closing here goes through themainForm_Closing, so the web-transfer and backup checks
            // there can still cancel it.
            this.Close();

        }

        private void CheckSubItemSelection(TTabItem sel)
        {
            // Every radio-button/tab pairing whose TI is the newly selected tab is handled, so
            // more than one pairing can refer to the same tab. A selected item that is not a
            // TTabItem arrives as null and only matches pairings whose TI is null.
            var tz = lstRibbonRadioButtonTabItemZuordnung.Where(n => n.TI == sel).ToList();
            foreach (var item in tz)
            {
                // The radio button is checked only when it is not already checked. The data is
                // then reloaded in either case.
                if (item.RRB.IsChecked != true)
                {
                    item.RRB.IsChecked = true;
                }
                LoadDataAndFocusTabZuordnung(item);
                _BuchungsstatusInfo.Select(item.TI);
            }
        }
        private void tcSubTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first added item is used. A SelectionChanged with no added items, such
                // as a pure deselection, is ignored.
                CheckSubItemSelection(e.AddedItems[0] as TTabItem);
            }
        }

        private void tcStammDatenMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The main tab controls forward to the shared sub-tab handler. Only the master-data
            // tab also refreshes the read-only state of its subtabs afterwards.
            tcSubTabControl_SelectionChanged(sender, e);
            PermissionManagerUI.SubUpdateAllStammdatenReadOnly();
        }
        private void tcSystemMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tcSubTabControl_SelectionChanged(sender, e);
        }
        private void tcAbschlussMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tcSubTabControl_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Compares date parts only, so any time today counts as valid and anything from tomorrow
        /// onward does not. For example, today 23:59 gives true, while tomorrow 00:01 gives false.
        /// </summary>
        private bool IsDateValid(DateTime dt)
        {
            if (dt.Date > DateTime.Now.Date)
                return false;
            else
                return true;
        }

        #region Window Closing / Store Zoom and Location

        private void themainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Each stage of closing is guarded by its own flag, so it runs at most once even when
            // closing is cancelled and tried again.
            if (!bUebertragung_atProgrammbeendigung_Done)
            {
                // The flag is set before any prompt. A second close attempt after a cancel
                // therefore skips the web-transfer question entirely.
                bUebertragung_atProgrammbeendigung_Done = true;
                if ((lvJournal != null) && (lvJournal.ItemsSource!=null) )
                {
                    List<Beleg> VorhandeneBelege = lvJournal.ItemsSource.OfType<Beleg>().ToList();
                    // Keeps only documents that are not yet exported, not cancelled, not done and
                    // billed through the web service. They are ordered by document number so they
                    // are sent in ascending order.
                    VorhandeneBelege = VorhandeneBelege.OrderBy(n => n.BelegNummer).Where(n=>n.NotExported() && !n.Storniert && !n.Erledigt && n.VerrechnungTyp==(int)VerrechnungsTyp.Webservice).ToList();

                    if (VorhandeneBelege.Count>0)
                    {
                        if (MessageBoxResult.Yes == TMessageBox.Show("Die Übertragung von Gutschriftsanforderungen per Web steht noch aus. \r\nMöchten Sie diese jetzt senden?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))
                        {
                            if (!CheckWebserviceParameter())
                            {
                                // Missing web-service parameters cancel closing. Since the flag is
                                // already set, the next close attempt goes straight to the backup
                                // stage.
                                e.Cancel = true;
                                return;
                            }


                            string meldung;

                            var erfolg = new List<string>();
                            bool? result;

                            // Every pending document is attempted even after a failure. Because
                            // the list only holds web-service documents and einzeln is false,
                            // UebertrageBelegPerWeb can only return true or false here. Each
                            // failure cancels closing and is shown at once.
                            foreach (var beleg in VorhandeneBelege)
                            {
                                result = UebertrageBelegPerWeb(beleg, out meldung,false);
                                if (result == true)
                                {
                                    erfolg.Add(beleg.BelegNummerWithFlag);
                                }

                                else if (result == false)
                                {
                                    e.Cancel = true;
                                    WebStatusAnzeigen(result, beleg.BelegNummerWithFlag, meldung);
                                }
                            }
                            // All successful sends are reported together in one message after the
                            // loop.
                            if (erfolg.Count > 0)
                                WebStatusErfolgeAnzeigen(erfolg);
                        }
                    }
                }
            }

            // This stage is skipped when an earlier step cancelled closing.
            if (!bSicherung_atProgrammbeendigung_Done && !e.Cancel)
            {
                // Window placement is stored before the backup dialog below, which can still
                // cancel closing.
                SaveWindowAndZoom();

                if (TDocumentViewer.IsSubWindowOpen() &&
                    MessageBoxResult.Yes == TMessageBox.Show("Es sind noch Dokumente in Subfenstern geöffnet. Möchten Sie diese ebenfalls schließen?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)
                    )
                {
                    TDocumentViewer.CloseSubWindows();
                }

                List<SPAccess.DBBackupStatus> dbbkps = SPAccess.GetBackupHistory();
                DateTime? dtLastLogin = SPAccess.GetLastLogin();

                if (Fixwerte.IsEPInstallation())
                {
                    // The dialog is forced when there is no backup history, when any entry lacks a
                    // backup time or has a copy status other than 1 while the backup path is
                    // active, or when the last login is newer than the oldest backup. The first
                    // two tests short-circuit, so Min only runs when every entry has a LastBackup
                    // value. For example, backups at 08:00 and 12:00 with a login at 09:00 give
                    // 09:00 > 08:00, so the dialog opens. A null last login makes the lifted
                    // comparison false.
                    if (dbbkps.Count == 0
                        || dbbkps.Count(n => !n.LastBackup.HasValue || (Fixwerte.Parameter.SicherungsstreckeAktiv && n.CopyStatus != 1)) > 0
                        || dtLastLogin > dbbkps.Min(n => n.LastBackup.Value))
                    {
                        if (!bSicherung_atProgrammbeendigung_Done)
                        {
                            Window w = new EinzelplatzSicherungsDialog();

                            w.Owner = this;
                            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            // Any dialog result other than true cancels closing. The flag is set
                            // only on success, so the next close attempt shows the dialog again.
                            bool sbd = w.ShowDialog() == true;
                            if (!sbd)
                                e.Cancel = true;

                            bSicherung_atProgrammbeendigung_Done = sbd;
                        }
                    }
                }

                if (e.Cancel)
                    return;

                // Shutdown happens only once closing is certain. Threads stop first, then the
                // client-alive system, then the global ShouldShutdown flag is raised, and the
                // upload manager is stopped last if one exists.
                TThreadManager.Current.Shutdown();
                DocumentManager.ClientAliveSystem_Shutdown();
                Fixwerte.ShouldShutdown = true;

                if (UploadManager.CurrentManager != null)
                {
                    UploadManager.CurrentManager.Shutdown();
                }
            }
        }

        void SaveWindowAndZoom()
        {
            // Placement is stored only while the window is active. Position and size come from the
            // _LocationStore fields rather than the current bounds, while the maximized state is
            // read from the live WindowState.
            if (this.IsActive)
            {
                ConfigStore.Left = this._LocationStoreLeft;
                ConfigStore.Top = this._LocationStoreTop;
                ConfigStore.Width = this._LocationStoreWidth;
                ConfigStore.Height = this._LocationStoreHeight;
                ConfigStore.IsMaximized = (this.WindowState == WindowState.Maximized);
            }
        }

        #endregion


        private static void ClosePopup(object sender)
        {
            // Senders that are not a TExtendedAutoCompleteBox are ignored without error.
            TExtendedAutoCompleteBox tb = sender as TExtendedAutoCompleteBox;
            if (tb != null)
                tb.ClosePopup();
        }

        private void ambAbmelden_Click(object sender, RoutedEventArgs e)
        {
            DoLogout();
        }

        private void DoLogout()
        {
            // The preview is closed before logging out, so a document opened by the previous user
            // does not stay visible. Permissions are updated before the login panel is shown.
            this.CloseDruckvorschau();
            PermissionManager.Logout();
            PermissionManagerUI.UpdateAllPermissions();
            PermissionManagerUI.ShowLogin();
            SetTitle();

            // A background thread waits 400 ms and then focuses the user-name box through the
            // Dispatcher, because UI elements may only be touched on the UI thread.
            SelviLia.ThreadExtensions.Start2(new Thread(() =>
            {
                Thread.Sleep(400);
                Dispatcher.Invoke(new Action(() => { this.txtBenutzer.Focus(); }));
            }), "DoLogout");
        }

        private void rtJournal_Selected(object sender, RoutedEventArgs e)
        {
            this.LoadJournalListView(false);
        }

        private void ambInfo_Click(object sender, RoutedEventArgs e)
        {
            // The info window is modal and centred on the main window.
            Window w = new Bridalin_Info();
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.Owner = this;
            w.ShowDialog();
        }

        private void btnBenutzerKennwortRuecksetzen_Click(object sender, RoutedEventArgs e)
        {
            KennwortZuruecksetzen();
        }


        /// <summary>
        /// Setzt das Kennwort des ausgewählten Benutzers zurück.
        /// Achtung! Hierdurch wird das Kennwort auf 123 zurückgesetzt!
        /// </summary>
        private void KennwortZuruecksetzen()
        {
            Benutzer b = ControlHelper.GetObject<Benutzer>(listBoxBenutzer.SelectedItem);
            if (b == null)
            {
                return;
            }

            // The logged-in user's own password cannot be reset here and must be changed through
            // the application menu instead.
            if (b.BenutzerName == PermissionManager.GetCurrentUsername())
            {
                TMessageBox.ShowError("Sie versuchen das Kennwort des aktuell angemeldeten Benutzers " +
                    "zurückzusetzen. Dies ist leider nicht möglich. Ändern Sie das Kennwort des aktuell angemeldeten " +
                    "Benutzers über die Funktion \"Kennwort ändern\" im Anwendungsmenü (runder Button links oben)."
                    , "Gutschein Clearing");
                return;
            }
            if (b.istDeaktiviert)
            {
                TMessageBox.ShowError("Das Kennwort für '" + b.BenutzerName + "' kann nicht zurückgesetzt werden, da der Benutzer deaktiviert ist."
                    , "Fehler beim Zurücksetzen des Kennworts");
                return;
            }
            // Only a Yes answer triggers the reset. The dialog's default button is Yes.
            if (MessageBoxResult.Yes == TMessageBox.Show("Achtung! Die Rücksetzung eines Kennworts wird im System protokolliert!\r\n\r\nWollen Sie das Kennwort auf '123' zurücksetzen?", "Kennwort zurücksetzen", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes))
            {
                bzbo.KennwortZuruecksetzen(b);
                TMessageBox.Show("Das Kennwort wurde auf '123' zurückgesetzt!", MessageBoxImage.Asterisk);
            }

            // The user list is reloaded even when the reset was declined.
            mcb.Stammdaten_LoadBenutzerListe();
        }


        /// <summary>
        /// Prüft ob der gewählte Benutzer gelöscht werden kann.
        /// Wenn ja, wird ein Confirmation Dialogfenster angezeigt und bei Bestätigung erfolgt das Löschen.
        /// </summary>
        private void TryDeleteUser()
        {
            Benutzer bn = ControlHelper.GetObject<Benutzer>(listBoxBenutzer.SelectedItem);
            if (bn == null)
            {
                return;
            }

            if (bn.BenutzerName == PermissionManager.GetCurrentUsername())
            {
                TMessageBox.ShowError(
                    "Sie versuchen den aktuell angemeldeten Benutzer zu löschen. Dies ist leider nicht möglich. " +
                    "Melden Sie sich mit einem anderen Benutzer mit Superuser-Berechtigung an, um diese Löschung durchzuführen."
                    , "Fehler beim Löschen");
                return;
            }
            // CursorManager shows a wait cursor while the database check runs. Returning from
            // inside the using block still disposes it.
            using (CursorManager cm = new CursorManager(this, true))
            {
                if (!SPAccess.CanDeleteBenutzer(bn.BenutzerNr))
                {
                    // The default cursor is restored before the error is shown, so the message box
                    // does not appear under a wait cursor.
                    cm.ShowDefault();
                    TMessageBox.ShowError("Der Benutzer konnte nicht gelöscht werden!\r\nSobald auf einen Benutzer in Protokolleinträgen verwiesen wird, ist ein Löschen nicht mehr möglich!", "Gutschein Clearing");
                    return;
                }
            }
            if (MessageBoxResult.Yes == TMessageBox.Show("Achtung! Die Löschung eines Benutzers ist irreversibel!\r\n\r\nWollen Sie den Benutzer '" + bn.BenutzerName + "' löschen?", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes))
            {
                try
                {
                    // A failed delete is caught and reported with the full exception text. In both
                    // cases the list is reloaded afterwards.
                    bzbo.DeleteBenutzer(bn);
                    TMessageBox.Show("Der Benutzer '" + bn.BenutzerName + "' wurde erfolgreich gelöscht!");
                }
                catch (Exception ex)
                {
                    TMessageBox.ShowError("Fehler beim Löschen!\r\n\r\n" + ex.ToString(), "Gutschein Clearing");
                }
                mcb.Stammdaten_LoadBenutzerListe();

            }
        }

        private void BenutzerReaktivieren()
        {
            Benutzer bn = ControlHelper.GetObject<Benutzer>(listBoxBenutzer.SelectedItem);
            if (bn == null)
                return;

            // An already active user is refused with an error rather than silently ignored.
            if (!bn.istDeaktiviert)
            {
                TMessageBox.ShowError("Der Benutzer '" + bn.BenutzerName + "' ist bereits aktiv."
                    , "Fehler beim Aktivieren eines Benutzer ");
                return;
            }

            if (MessageBoxResult.Yes == TMessageBox.Show("Achtung! Die Reaktivierung eines Benutzers wird im System protkolliert. Führen Sie diese Funktion nur mit explizitem Einverständnis des zu reaktivierenden Benutzers durch!\r\n\r\nWollen Sie den Benutzer '" + bn.BenutzerName + "' reaktivieren?", "Benutzer reaktivieren", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes))
            {
                // Unlike the password reset, the user list is reloaded here only after the
                // reactivation was confirmed.
                bzbo.BenutzerReaktivieren(bn);

                TMessageBox.Show("Der Benutzer '" + bn.BenutzerName + "' wurde wieder aktiviert.", MessageBoxImage.Asterisk);

                mcb.Stammdaten_LoadBenutzerListe();
            }
        }

        private void lvJournal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.WriteLine("lvJournal.SelectedItems.Count = " + lvJournal.SelectedItems.Count.ToString());
            // _IsInSelectionChanged blocks re-entry while this handler is still running, for
            // example when clearing lvPositionen triggers further selection events.
            if (_IsInSelectionChanged > 0)
                return;

            _IsInSelectionChanged++;
            StartPositionsThrobber();
            SetJournalRibbonIsEnabledStates();

            // The debounce timer is created once and reused. Its 400 ms interval at background
            // priority means rapid selection changes load positions only once. For example, three
            // changes within 300 ms produce a single Journal_Selectionchanged call 400 ms after
            // the last one.
            if (dtLoadDetails == null)
            {
                dtLoadDetails = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 400), DispatcherPriority.Background, this.Journal_Selectionchanged, this.Dispatcher);
            }
            // Stopping and then restarting the timer resets its countdown on every change.
            dtLoadDetails.Stop();

            // Positions are cleared at once, so positions from the previous document are never
            // shown next to the new selection.
            lvPositionen.ItemsSource = null;

            dtLoadDetails.Start();
            _IsInSelectionChanged--;
        }

        private void Journal_Selectionchanged(object sender, EventArgs args)
        {
            // The timer is stopped first so this tick fires only once per burst of selection
            // changes.
            dtLoadDetails.Stop();

            SetNoPositionszeilenInfoVisibilityHidden();

            // Positions load only when exactly one item is selected and it is a Beleg. Multiple
            // selections or other item types leave the list empty and hide the cancelled overlay.
            if (lvJournal.SelectedItems.Count == 1 && lvJournal.SelectedItems.OfType<Beleg>().Count() == 1)
            {
                Beleg jnl = lvJournal.SelectedItems.OfType<Beleg>().FirstOrDefault();
                lvPositionen.ItemsSource = BLL.JournalBO.GetPositionen(jnl);
                txtPositionenBelegStorniertOverlay.Visibility = PermissionManagerUI.GetVB(jnl.Storniert);
            }
            else
            {
                lvPositionen.ItemsSource = null;
                txtPositionenBelegStorniertOverlay.Visibility = PermissionManagerUI.GetVB(false);
            }
            SetNoPositionszeilenInfoVisibility();
            StopPositionsThrobber();
        }

        internal void SetJournalRibbonIsEnabledStates()
        {
            // Preview, PDF and mail work for any non-empty selection. The web-service transfer is
            // enabled only for exactly one selected document.
            var sel1Item = (lvJournal.SelectedItems.Count == 1);
            var selItems = (lvJournal.SelectedItems.Count > 0);

            rbAnforderungDruckvorschau.IsEnabled = selItems;
            rbAnforderungPDF.IsEnabled = selItems;
            rbAnforderungMailen.IsEnabled = selItems;
            rbAnforderungWebservice.IsEnabled = sel1Item;
        }



        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        private void tabDruckvorschau_Selected(object sender, RoutedEventArgs e)
        {
            // Stores the ribbon's current selection, which CloseDruckvorschau restores when the
            // preview is closed.
            lastSelected = this.rbnMenu.SelectedItem as TabItem;
        }

        private void btnCloseDruckvorschau_Click(object sender, RoutedEventArgs e)
        {
            this.CloseDruckvorschau();
        }

        private void CloseDruckvorschau()
        {
            // The viewer is cleared before the tab is hidden, and the previously remembered ribbon
            // tab is selected again.
            docViewer.Clear();
            tabDruckvorschau.Visibility = PermissionManagerUI.GetVB(false);
            rbnMenu.SelectedItem = lastSelected;
        }

        /// <summary>
        /// Zeigt das erstellte und gerenderte Document an.
        /// </summary>
        /// <param name="o">
        /// Optional ein KeyValuePair aus XpsDocument und Uri, das dem DocumentViewer zugewiesen wird.
        /// </param>
        /// <param name="e">
        /// Ein ListenEventArgs-Objekt, welches das zu verwendende XPSDocument enthält.
        /// </param>
        private void ShowCreatedDocument(object o, ListenEventArgs e)
        {
            XpsDocument xps = e.Document;
            ListenBO currentLBO = e.ListenBO;

            // Nothing happens without a document, and in that case the status line is not reset
            // either.
            if (xps != null)
            {
                // All viewer work runs through Dispatcher.Invoke, so it happens on the UI thread
                // whatever thread raises the event.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        System.Windows.Documents.FixedDocumentSequence docSeq = xps.GetFixedDocumentSequence();

                        var docViewer = GetDocumentViewer(currentLBO.AktuelleListe);
                        // Detaches the previous document and releases its Uri before the new one
                        // is assigned.
                        CleanupDocumentViewer(docViewer);

                        docViewer.Document = docSeq;
                        docViewer.JobName = currentLBO.GetPrintTicketName();
                        docViewer.XpsDocument = xps;
                        docViewer.XPSBytes = currentLBO.GetDocumentBytes();
                        // The KeyValuePair is stored only when o has exactly that type. Otherwise
                        // KVP stays null after the cleanup.
                        if (o is KeyValuePair<XpsDocument, Uri>)
                            docViewer.KVP = (KeyValuePair<XpsDocument, Uri>)o;

                        docViewer.ScrollToTop();
                        // A partial document makes the viewer blink, and a complete one stops the
                        // blinking.
                        if (e.PartOnly)
                        {
                            docViewer.StartBlinking();
                        }
                        else
                        {
                            docViewer.StopBlinking();
                        }

                        tabDruckvorschau.Visibility = PermissionManagerUI.GetVB(true);
                        tabDruckvorschau.IsSelected = true;
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (System.Windows.Markup.XamlParseException)
                    {
                    }
                    catch (System.Xaml.XamlParseException)
                    {
                    }

                    UpdateStatus(this, new StatusChangedEventArgs("", 0, e.ListenArt));
                }));
            }
        }

        private void CleanupDocumentViewer(TDocumentViewer docViewer)
        {
            // The Uri held in KVP is released only after the viewer has dropped the document. KVP
            // is then cleared so the same Uri is not released twice.
            docViewer.Document = null;
            if (docViewer.KVP.HasValue)
            {
                XPSHelper.ReleaseUri(docViewer.KVP.Value.Value);
            }
            docViewer.KVP = null;
        }

        private void PrintCreatedDocument(object o, ListenEventArgs e)
        {
            // o is expected to be the ListenBO whose print dialog and print ticket name are used
            // for printing.
            ListenBO lbo = o as ListenBO;

            XpsDocument xpsDocument = e.Document;
            if (lbo.PrintDialog != null)
            {
                XpsPrinter.PrintDocument(xpsDocument, lbo.PrintDialog, lbo.GetPrintTicketName());
            }
            else
            {
                XpsPrinter.PrintDocument(xpsDocument, lbo.PrintDialog, lbo.GetPrintTicketName());
            }

            // The status line is reset only when event arguments were passed.
            if (e != null)
            {
                UpdateStatus(this, new StatusChangedEventArgs("", 0, e.ListenArt));
            }
        }

        private void StopCursor_PreviewCreatedDocument(object o, ListenEventArgs e)
        {
            // Forwards to ShowCreatedDocument with the same arguments.
            ShowCreatedDocument(o, e);
        }

        /// <summary>
        /// Setzt den Ausdruckszähler des übergebenen Belegs hoch.
        /// </summary>
        /// <param name="beleg">
        /// Derjenige Beleg, dessen Ausdruckszähler hochgesetzt wird.
        /// </param>
        private static void Anforderung_AusdruckAnzahlPlus1(Beleg beleg)
        {
            var objCtx = beleg.GetContext();
            // Reloading with StoreWins first makes the increment apply to the stored count rather
            // than a stale one in memory. For example, stored 2 and memory 1 give a saved value of
            // 3.
            objCtx.Refresh(System.Data.Objects.RefreshMode.StoreWins, beleg);
            beleg.AusdruckAnzahl++;
            objCtx.SaveChanges();
        }


        /// <summary>
        /// Setzt den Mauszeiger zurück.
        /// </summary>
        /// <param name="o">
        /// Wird nicht benutzt.
        /// </param>
        /// <param name="e">
        /// Wird nicht benutzt.
        /// </param>
        private void PrintFinished(object o, EventArgs e)
        {
            // Runs on the UI thread. DoEvents processes pending messages so the arrow cursor
            // appears immediately.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.Cursor = Cursors.Arrow;
                System.Windows.Forms.Application.DoEvents();
            }));
        }

        #region Statusmeldungen
        private void UpdateStatusSync(string status, double percent, ListenArt la)
        {
            // Invoke is synchronous, so the calling thread waits until the status line has been
            // updated.
            this.Dispatcher.Invoke(new Action(() =>
            {
                UpdateStatus(this, new StatusChangedEventArgs(status, percent, la));
            }), new object[0]);
        }

        #endregion

        private void lstDokumente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both selection and mouse-down route here, so clicking an already selected item shows
            // it again.
            SelectDocumentBeleg(sender);
        }

        private void lstDokumente_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectDocumentBeleg(sender);
        }

        private void lstDokumenteQueue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectDocumentQueue(sender);
        }

        private void lstDokumenteQueue_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectDocumentQueue(sender);
        }

        private void SelectDocumentBeleg(object sender)
        {
            // Finds the booking-status entry that owns the sender among its four document lists:
            // assigned, queue, trash and queue trash.
            var currState = this._BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n =>
                n.lstDokumente.Dokumente == sender ||
                n.lstDokumente.DokumenteQueue == sender ||
                n.lstDokumente.DokumenteTrash == sender ||
                n.lstDokumente.DokumenteQueueTrash == sender);

            // The loading runs on a thread managed by TThreadManager under the
            // DMSPreSelectedChanged operation, and the UI work is marshalled back through the
            // Dispatcher.
            TThreadManager.Current.StartThread(new ThreadStart(() =>
            {
                // Verzögerung beim Laden, da sonst bei schnellem Blättern in der Dokumentenliste die Attachments
                // unter Umständen zurückbleiben. 
                Thread.Sleep(300);
                object it = null;
                bool zugeordnet = false;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (sender is System.Windows.Controls.ListBox)
                    {
                        it = (sender as System.Windows.Controls.ListBox).SelectedItem;
                        // zugeordnet is true only when the sender is the Dokumente list of its
                        // parent. It decides whether the document is labelled as assigned to the
                        // document or as waiting in the queue.
                        zugeordnet = ((sender as TListBox).plbParent != null && (sender as TListBox).plbParent.Dokumente == sender);
                    }
                    if (it is ScanDataAttached)
                    {
                        ScanDataAttached sd = it as ScanDataAttached;
                        // The image is reloaded only when a different document is selected. The
                        // source label and deleted state are refreshed every time.
                        if (currState.docBelegViewer.CurrentDocument != sd)
                        {
                            currState.docBelegViewer.CurrentDocument = sd;
                            currState.docBelegViewer.SetDocument(sd.BitmapHighRes, sd.ImageBytes, DocumentManager.IsResizeType(sd.Typ));
                        }
                        if (zugeordnet)
                            currState.docBelegViewer.SetSource("zum Beleg zugeordnet", false, sd.DBDokument != null ? sd.DBDokument.IstGeloescht : false, currState.StateIsViewing);
                        else
                            currState.docBelegViewer.SetSource("in der Warteschlange", true, sd.DBDokument != null ? sd.DBDokument.IstGeloescht : false, currState.StateIsViewing);

                    }
                    // Focus is not moved during drag and drop or while a context menu is open.
                    // Viewing mode restores the last focused element, while other modes select the
                    // first one.
                    if (!currState.lstDokumente.IsDragDropActive && !currState.lstDokumente.IsContextMenuOpen && !currState.lstDokumente.IsContextMenuQueueOpen && currState.Focusmanager != null)
                    {
                        if (currState.StateIsViewing)
                            currState.Focusmanager.TrySelectLastFocused();
                        else
                            currState.Focusmanager.SelectFirst(false);
                    }
                }));
            }), TThreadOperation.DMSPreSelectedChanged, true);
        }

        private void SelectDocumentQueue(object sender)
        {
            // A synchronous counterpart to SelectDocumentBeleg. It only matches the Dokumente and
            // DokumenteQueue lists, always labels the item as queued and always focuses the first
            // element.
            var currState = this._BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n =>
                n.lstDokumente.Dokumente == sender ||
                n.lstDokumente.DokumenteQueue == sender);

            var lstDokumente = currState.lstDokumente;
            var state = currState;
            var Focusmanager = currState.Focusmanager;

            object it = null;
            if (sender is ListBox)
            {
                it = (sender as System.Windows.Controls.ListBox).SelectedItem;
            }
            if (it is ScanDataAttached)
            {
                ScanDataAttached sd = it as ScanDataAttached;
                if (state.docBelegViewer.CurrentDocument != sd)
                {
                    state.docBelegViewer.CurrentDocument = sd;
                    state.docBelegViewer.SetDocument(sd.BitmapHighRes, sd.ImageBytes, DocumentManager.IsResizeType(sd.Typ));
                }
                state.docBelegViewer.SetSource("in der Warteschlange", true, sd.DBDokument != null ? sd.DBDokument.IstGeloescht : false, state.StateIsViewing);
            }
            if (!lstDokumente.IsDragDropActive && !lstDokumente.IsContextMenuOpen && !lstDokumente.IsContextMenuQueueOpen && Focusmanager != null)
            {
                Focusmanager.SelectFirst(false);
            }
        }

        #region Übertragung per Web
        private void rbAnforderungWebservice_Click(object sender, RoutedEventArgs e)
        {
            // Only the first selected Beleg is sent, since the ribbon button is enabled for a
            // single selection only.
            Beleg beleg = lvJournal.SelectedItems.OfType<Beleg>().FirstOrDefault();
            if (beleg == null || !CheckWebserviceParameter())
                return;

            string meldung;
            // einzeln is true, so a document that was already sent asks before resending. The
            // journal is reloaded afterwards to show the new transfer status.
            bool? result = UebertrageBelegPerWeb(beleg, out meldung, true);
            WebStatusAnzeigen(result, beleg.BelegNummerWithFlag, meldung);
            this.LoadJournalListView(true);
        }

        /// <summary>
        /// Prüft, ob URL, IDF, Benutzername und Kennwort für die Übertragung per Web in den
        /// Parametern eingetragen sind; sonst Hinweis und false.
        /// </summary>
        private bool CheckWebserviceParameter()
        {
            Parameter p = Fixwerte.Parameter;
            // Whitespace-only values count as missing. All four values must be present.
            if (String.IsNullOrWhiteSpace(p.WebserviceURL) || String.IsNullOrWhiteSpace(p.WebserviceIDF)
                || String.IsNullOrWhiteSpace(p.WebserviceUser) || String.IsNullOrWhiteSpace(p.WebservicePassword))
            {
                TMessageBox.Show("Für die Übertragung per Web sind in den Parametern URL, IDF, Benutzername und Kennwort einzutragen.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Überträgt eine Gutschriftsanforderung per Web: null = nicht gesendet, false = Fehler,
        /// true = gesendet (UebertragungenWebservice + 1). Jeder Versuch setzt StatusLetzteUebertragung.
        /// Einzeln wird vor einer erneuten Übertragung nachgefragt.
        /// </summary>
        private bool? UebertrageBelegPerWeb(Beleg beleg, out string meldung, bool einzeln)
        {
            meldung = "";
            // Documents not billed through the web service return null with an explanation, so
            // callers treat them as not sent rather than as failed.
            if (beleg.VerrechnungTyp != (int)VerrechnungsTyp.Webservice)
            {
                meldung = "Der Abwickler rechnet nicht per Web ab.";
                return null;
            }
            // A resend is confirmed only for single transfers. The dialog's default button is No,
            // so anything but an explicit Yes returns null without sending.
            if (einzeln && beleg.UebertragungenWebservice > 0
                && MessageBoxResult.Yes != TMessageBox.Show("Die Gutschriftsanforderung " + beleg.BelegNummerWithFlag + " wurde bereits per Web übertragen. Möchten Sie sie erneut senden?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                return null;

            bool erfolg;
            using (new CursorManager(this, true))
                erfolg = GutschriftsanforderungBO.Uebertrage(beleg, out meldung);

            // The document is reloaded with StoreWins before the status is written, so the counter
            // builds on the stored value. For example, a stored count of 1 and a successful send
            // save 2 with status OK. A failure saves the error status and leaves the count
            // unchanged.
            var objCtx = beleg.GetContext();
            objCtx.Refresh(System.Data.Objects.RefreshMode.StoreWins, beleg);
            beleg.StatusLetzteUebertragung = erfolg ? Beleg.HC_STATUS_OK : Beleg.HC_STATUS_FEHLER;
            if (erfolg)
                beleg.UebertragungenWebservice++;
            objCtx.SaveChanges();
            return erfolg;
        }

        private void WebStatusAnzeigen(bool? result, string belegNr, string meldung)
        {
            // true gives an information box. false gives an error box that adds "because of an
            // error". null gives a warning box. The last two both append meldung.
            if (result == true)
                TMessageBox.Show("Die Gutschriftsanforderung " + belegNr + " wurde per Web übertragen.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                TMessageBox.Show("Die Gutschriftsanforderung " + belegNr + " wurde " + (result == false ? "wegen eines Fehlers " : "") + "nicht per Web übertragen.\r\n\r\n" + meldung, "Gutschein Clearing", MessageBoxButton.OK, result == false ? MessageBoxImage.Error : MessageBoxImage.Warning);
        }

        private void WebStatusErfolgeAnzeigen(List<string> belegNummern)
        {
            // Document numbers are joined with ", " in the order they were sent.
            TMessageBox.Show("Per Web übertragen: " + String.Join(", ", belegNummern), "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion

        private bool IstO1UngleichNullUndO1ungleichO2(object o1, object o2)
        {
            // On object operands != compares references. For example, two separately boxed ints
            // both holding 5 count as different, so the result is true.
            return (o1 != null && o2 != o1);
        }

    }

}
