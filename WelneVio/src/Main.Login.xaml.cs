/*
 * Runs the login and what follows it for the main ribbon window, and tracks window states so a
 * maximized window can be dragged down from its top strip into normal size and later restored to
 * the right place. A successful login in btnAnmelden_Click unlocks the UI and then runs, in order,
 * the backup check, the new-version help prompt, the coupon expiry and the settlement hint. The
 * window handlers share the _LocationStore*, _MouseDownPoint, Moved and last-state fields, so
 * mouse-down, move, size-move end and state change must see each other's writes.
 * LoadJournalListView reloads the journal only when its checksum string changes, and lets a
 * one-shot container-generator handler restore the row selection afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using BLL;
using DAL;
using SelviLia;
using WelneVio.Dialoge;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using TaskDialogInterop;
using Ribbon;
using Ribbon.Ribbon;
using System.Threading;
using AIT2CouponingData;
using System.IO.Compression;
using System.Xml.Linq;
using System.Data.Objects;

namespace WelneVio
{
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        //-------------------------------------------------
        #region CheckSicherung
        private void CheckSicherung()
        {
            // Backup warnings are skipped entirely for EP installations.
            if (!Fixwerte.IsEPInstallation())
            {
                // Each entry carries a database's last backup time, its creation date and a copy
                // status.
                List<SPAccess.DBBackupStatus> lstBackupHistory = SPAccess.GetBackupHistory();
                // This is midnight at the start of yesterday, so a backup taken at any time
                // yesterday still counts as current. For example, if today is the 10th, a backup
                // on the 9th at 08:00 passes, while one on the 8th at 23:00 is flagged.
                DateTime dtYesterday = DateTime.Today.AddDays(-1);
                // A database is flagged when it has neither a backup nor a creation date, when it
                // was never backed up and was created before yesterday, or when its last backup is
                // older than yesterday. A database created today or yesterday without a backup is
                // not flagged yet.
                if (lstBackupHistory.Any(n => (n.LastBackup ?? n.DBCreateDate) == null || (n.LastBackup == null && n.DBCreateDate < dtYesterday) || (n.LastBackup != null && n.LastBackup < dtYesterday)))
                {
                    // Without a backup path the user only gets a notice and no backup is offered.
                    if (String.IsNullOrWhiteSpace(Fixwerte.Parameter.BackupPath))
                    {
                        TMessageBox.Show("Es ist kein Sicherungsverzeichnis eingerichtet. Bitte richten Sie dieses in den Programmparametern ein!", MessageBoxImage.Information);
                    }
                    else if (System.Windows.MessageBoxResult.Yes == TMessageBox.Show("Mindestens eine Datenbank wurde gestern nicht gesichert.\r\n\r\nMöchten Sie die Sicherung jetzt starten?",
                                                                                              "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                    {
                        // The backup is started only after the user answers Yes.
                        SQLHelper.DoBackup(this);
                    }
                }
                else if (Fixwerte.Parameter.SicherungsstreckeAktiv)
                {
                    // This check runs only when no database is overdue. The message treats a copy
                    // status of 0 as a failed copy.
                    if (lstBackupHistory.Any(n => n.CopyStatus == 0))
                    {
                        TMessageBox.Show("Die Sicherungsstrecke ist aktiv, jedoch gab es bei mindestens einer Datenbank Probleme bei der Kopie." +
                                         "\r\n\r\nBitte prüfen Sie die Parameter oder wenden Sie sich an den Kundendienst.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }
        #endregion CheckSicherung
        //-------------------------------------------------
        #region CheckFirstLoginWithNewVersion
        /// <summary>
        /// Beim Login wird überprüft, ob der Benutzer schon einmal eingeloggt war.
        /// Ist der Benutzer nicht als 'SuperUser' hinterlegt und hat sich mit einer 'unbekannten' Version eingeloggt, 
        /// dann soll er gefragt werden, ob er die aktuellen Änderungen in der Hilfe lesen will.
        /// </summary>
        /// <param name="BenutzerNr">BenutzerNr</param>
        private void CheckFirstLoginWithNewVersion(int BenutzerNr)
        {
            // The running assembly's version is compared with the version stored on the user
            // record.
            string sAktuelleVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The context is disposed at the end of the block. Both version updates are saved
            // through it before any dialog opens.
            using (AIT2COUPEntities uow = DT.GetNewNormEntities())
            {
                // If the user number is not found, the method does nothing.
                Benutzer user = uow.Benutzer.FirstOrDefault(n => n.BenutzerNr == BenutzerNr);
                if (user != null)
                {
                    // On the very first login the current version is stored and no prompt is
                    // shown.
                    if (String.IsNullOrWhiteSpace(user.LastLoginWithVersion))
                    {
                        // Das programm ist zum ersten Mal gestartet worden. -> In den Benutzer die ERSTE Version schreiben.
                        user.LastLoginWithVersion = sAktuelleVersion;
                        uow.SaveChanges();
                    }
                    else
                    {
                        // Superusers return before their stored version is updated, so they are
                        // never prompted.
                        if (user.IsHardcodedSuperUser)
                        {
                            return; // User ist Superuser, also immer OK
                        }
                        // The new version is parsed strictly. The stored one uses TryParse, so an
                        // unreadable stored value skips the prompt without throwing.
                        Version newVersion = new Version(sAktuelleVersion);
                        Version oldVersion;
                        if (Version.TryParse(user.LastLoginWithVersion, out oldVersion) && oldVersion < newVersion)
                        {
                            // Looks up a version-history entry for the range from the old to the
                            // new version. The entry found decides the version text shown and the
                            // help URL.
                            VersionHistoryEntry EntryFound = VersionHistory.GetLastEntryWithCurrentVersion(oldVersion, newVersion);
                            // Version beim Benutzer aktualisieren.
                            user.LastLoginWithVersion = sAktuelleVersion;
                            // The new version is saved before the dialog appears, so the prompt
                            // shows once per upgrade, even if the user cancels or chooses No.
                            uow.SaveChanges();

                            if (EntryFound != null && !user.IsHardcodedSuperUser)
							{
                                TaskDialogInterop.TaskDialogOptions options = new TaskDialogOptions();
                                options.Owner = this;
                                options.Title = "Gutschein Clearing";
                                // The entry may carry its own display version number, which is
                                // then used instead of the assembly version.
                                if (EntryFound.bUseVersionsnummerShow)
                                {
                                    options.MainInstruction = "Sie verwenden zum ersten Mal Gutschein Clearing in der Version " + EntryFound.VersionsnummerShow?.ToString() + ".";
                                }
                                else
                                {
                                    options.MainInstruction = "Sie verwenden zum ersten Mal Gutschein Clearing in der Version " + sAktuelleVersion + ".";
                                }
                                options.Content = "Möchten Sie jetzt in der Hilfe das Kapitel mit der Änderungsdokumentation öffnen?";

                                // The order of these texts matters: CommandButtonResult is the
                                // zero-based index, so 0 means the first ("Ja") button.
                                options.CommandButtons = new string[] { "&Ja, Hilfe-Kapitel jetzt öffnen.", "&Nein, gleich mit dem Programm weiterarbeiten." };
                                options.MainIcon = VistaTaskDialogIcon.Information;
                                options.VerificationText = null;
                                options.CommonButtons = TaskDialogCommonButtons.None;
                                TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(options);
                                // Closing the dialog, or getting no button index, ends the method
                                // without opening help.
                                if (result.Result == TaskDialogSimpleResult.Cancel || result.CommandButtonResult == null) return;
                                // Only the first button opens the help page named by the entry's
                                // URL.
                                if (result.CommandButtonResult.Value == 0) // Yes pressed
                                {
                                    StartHilfe(EntryFound.URL);
                                }
                            }
                            else if (EntryFound == null)
                            {
                                // Prüfen ob ein Eintrag zwischen der aktuellen version und der alten kein Eintrag ist.
                                if (VersionHistory.ExistsEntryBetweenVersions(oldVersion, newVersion))
                                {
                                    // When no matching entry was found but some entry lies between
                                    // the two versions, a generic prompt is shown instead. It
                                    // opens the general change-documentation page.
                                    TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new
                                        TaskDialogOptions
                                    {
                                        Owner = this,
                                        Title = "Gutschein Clearing",
                                        MainInstruction = "Sie verwenden zum ersten Mal Gutschein Clearing in einer neuen Version.",
                                        Content = "Möchten Sie jetzt in der Hilfe das Kapitel mit der Änderungsdokumentation zum Nachlesen der Neuerungen öffnen?",
                                        CommandButtons =
                                            new string[] { "&Ja, Hilfe-Kapitel jetzt öffnen.", "&Nein, gleich mit dem Programm weiterarbeiten." },
                                        MainIcon = VistaTaskDialogIcon.Information,
                                        VerificationText = null,
                                        CommonButtons = TaskDialogCommonButtons.None
                                    });
                                    // Cancelling, or getting no button index, leaves help closed,
                                    // as in the branch above.
                                    if (result.Result == TaskDialogSimpleResult.Cancel || result.CommandButtonResult == null)
                                        return
                                                ;
                                    if (result.CommandButtonResult.Value == 0) // Yes pressed
                                    {
                                        // This is the fixed help page used when no specific entry
                                        // is available.
                                        StartHilfe("index.html?aenderungsdokumentation.htm");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion CheckFirstLoginWithNewVersion
        #region CheckAbgelaufeneCoupons
        /// <summary>
        /// Markiert Standardcoupons als abgelaufen, deren Gültigkeits- und Kulanzzeitpunkt sowie Wartezeit verstrichen ist
        /// </summary>
        internal void CheckAbgelaufeneCoupons()
        {
            // Passes the integer values of the Online and Abgelaufen export states to the
            // stored-procedure wrapper, which does the marking.
            SPAccess.MarkStammdatenAsAbgelaufen((int)ExportStatus.Online, (int)ExportStatus.Abgelaufen);
        }

        #endregion CheckAbgelaufeneCoupons
        #region ShowHinweisAbzurechnendeCoupons
        /// <summary>
        /// Shows an informational hint only when a merchandise-system connection is configured and
        /// at least one coupon can be fully settled as of today.
        /// </summary>
        internal void ShowHinweisAbzurechnendeCoupons()
        {
            // Both a mode of Ungueltig and a mode of Keine suppress the hint, so without a valid
            // connection the coupon query is never run.
            WaWiConnectionType WaWiMode = BLL.WaWiConnectionManager.GetMode(true, true);
            if (WaWiMode != WaWiConnectionType.Ungueltig && WaWiMode != WaWiConnectionType.Keine &&
                this.coupbo.HasCouponsFinalAbrechnung(DateTime.Today))
                TMessageBox.Show("Mindestens ein Coupon kann jetzt vollständig abgerechnet werden, weil sowohl Gültigkeits-, als auch Kulanzzeitraum abgelaufen sind.\r\n\r\n" +
                                 "Klicken Sie auf \"Anforderung erstellen\" um den Coupon abzurechnen.",
                                  "Gutschein Clearing - Es liegen abzurechnende Coupons vor",
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Information,
                                  true);
        }
        #endregion ShowHinweisAbzurechnendeCoupons
        #region Fenster verschieben.
        /// <summary>
        /// Runs when a move or resize ends, and records the window's screen bounds as the restore
        /// position used by winMain_StateChanged.
        /// </summary>
        private void Main_ExitSizeMoveEvent(object sender)
        {
            // Clearing the point ends any pending drag-from-maximized sequence.
            _MouseDownPoint = new System.Drawing.Point(0, 0);
            // Bounds are stored only in the Normal state, so the full-screen rectangle of a
            // maximized window never overwrites the restore position.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                Win32.RECT rect = new Win32.RECT();
                Win32.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect);
                _LocationStoreHeight = rect.Height;
                _LocationStoreWidth = rect.Width;
                _LocationStoreTop = rect.Top;
                _LocationStoreLeft = rect.Left;
            }
        }
        /// <summary>
        /// Prepares a possible drag-down from the maximized state and snapshots the normal-state
        /// bounds at the moment of the click.
        /// </summary>
        private void winMain_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Moved is reset on each press and set again by winMain_MouseMove while the left
            // button is held.
            Moved = false;
            // The press is armed only when the last state change went from Normal to Maximized,
            // which the two history fields record.
            if (this.WindowState == System.Windows.WindowState.Maximized && _lastWindowState == System.Windows.WindowState.Maximized && _lastlastWindowState == System.Windows.WindowState.Normal)
            {
                // Only presses within the top 21 screen pixels (the caption strip) arm the drag.
                // Other presses leave the previous point in place.
                if (System.Windows.Forms.Cursor.Position.Y <= 21)
                {
                    _MouseDownPoint = System.Windows.Forms.Cursor.Position;
                }
            }
            else
            {
                _MouseDownPoint = new System.Drawing.Point(0, 0);
            }
            // These mouse-down bounds become the restore position when the window is next
            // maximized from Normal.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                Win32.RECT rect = new Win32.RECT();
                Win32.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect);
                _LocationStoreMouseDownHeight = rect.Height;
                _LocationStoreMouseDownWidth = rect.Width;
                _LocationStoreMouseDownTop = rect.Top;
                _LocationStoreMouseDownLeft = rect.Left;
            }
        }
        /// <summary>
        /// Releasing the button disarms the drag-from-maximized sequence.
        /// </summary>
        private void winMain_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _MouseDownPoint = new System.Drawing.Point(0, 0);
        }
        /// <summary>
        /// Turns a downward drag that started on the maximized caption into a normal-size window
        /// under the cursor, then hands the move to Windows.
        /// </summary>
        private void winMain_MouseMove(object sender, MouseEventArgs e)
        {
            // Moved records whether a drag is in progress. winMain_StateChanged reads it to decide
            // where to place the restored window.
            Moved = (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed);
            // Nothing happens unless a caption press was armed in winMain_PreviewMouseDown.
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && !_MouseDownPoint.IsEmpty)
            {
                // The switch happens only once the cursor has moved below the point where it was
                // pressed.
                if (_MouseDownPoint.Y < System.Windows.Forms.Cursor.Position.Y)
                {
                    // The maximized left edge and width are kept because the horizontal placement
                    // below is measured from them.
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                    {
                        //Windows des Formulars merken für das Maximized Verhalten nachher.
                        Win32.RECT rect = new Win32.RECT();
                        Win32.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect);
                        _MaximizedWidth = rect.Width;
                        _MaximizedLeft = rect.Left;
                    }
                    //Fenster in den Normalen Modus bringen.
                    this.WindowState = System.Windows.WindowState.Normal;

                    // The rectangle is read after the switch to Normal, so it holds the restored
                    // width and height.
                    Win32.RECT rect2 = new Win32.RECT();
                    Win32.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect2);

                    // Half the stored normal width sets the zones. The window keeps its left edge
                    // when the cursor is within that distance of the maximized left edge, keeps
                    // its right edge when the cursor is within it of the right edge, and is
                    // centred on the cursor otherwise.
                    int middlewindow = _LocationStoreWidth / 2;
                    // Worked example: maximized left 0 and width 1920, with a stored width of
                    // 1000. A cursor at 300 gives left 16, a cursor at 1700 gives left 904, and a
                    // cursor at 960 gives left 460.
                    int maximized_width_from_cursor = (_MaximizedLeft + _MaximizedWidth) - System.Windows.Forms.Cursor.Position.X;
                    int x = System.Windows.Forms.Cursor.Position.X - _MaximizedLeft;

                    // In the first case, Cursor.X - x equals _MaximizedLeft, so the window sits 16
                    // pixels right of the maximized left edge. The top is always -10.
                    if (x < middlewindow)
                        Win32.SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle, System.IntPtr.Zero, System.Windows.Forms.Cursor.Position.X - x + 16, -10, rect2.Width, rect2.Height, 4);
                    else if (maximized_width_from_cursor < middlewindow)
                        Win32.SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle, System.IntPtr.Zero, System.Windows.Forms.Cursor.Position.X - _LocationStoreWidth + maximized_width_from_cursor - 16, -10, rect2.Width, rect2.Height, 4);
                    else
                        Win32.SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle, System.IntPtr.Zero, System.Windows.Forms.Cursor.Position.X - (_LocationStoreWidth / 2), -10, rect2.Width, rect2.Height, 4);

                    //Nun Fenster verschieben
                    BDSPInvoke.SendMessage(new System.Windows.Interop.WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                    // The capture is released and the point cleared, so this sequence runs at most
                    // once per press.
                    BDSPInvoke.ReleaseCapture();
                    _MouseDownPoint = System.Drawing.Point.Empty;
                }
            }
        }
        /// <summary>
        /// Repositions the window after maximize, restore and un-minimize, and keeps a two-step
        /// history of window states that winMain_PreviewMouseDown relies on.
        /// </summary>
        private void winMain_StateChanged(object sender, EventArgs e)
        {
            // On maximizing from Normal, the bounds snapshotted at mouse-down become the restore
            // bounds. Only the left edge is taken from the current rectangle, offset by 50.
            if (_lastWindowState == System.Windows.WindowState.Normal && this.WindowState == System.Windows.WindowState.Maximized)
            {
                Win32.RECT rect = new Win32.RECT();
                Win32.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect);
                //Die alten POsitionen reinschreiben fürs maximieren. 
                _LocationStoreHeight = _LocationStoreMouseDownHeight;
                _LocationStoreWidth = _LocationStoreMouseDownWidth;
                _LocationStoreTop = _LocationStoreMouseDownTop;
                // The capture is released and the drag disarmed, so a maximize does not start a
                // drag-down.
                _LocationStoreLeft = rect.Left + 50;
                BDSPInvoke.ReleaseCapture();
                _MouseDownPoint = System.Drawing.Point.Empty;
            }
            else if (_lastWindowState == System.Windows.WindowState.Maximized && this.WindowState == System.Windows.WindowState.Normal)
            {
                // Restoring from Maximized keeps the current width and height and moves only the
                // top-left corner.
                Win32.RECT rect = new Win32.RECT();
                Win32.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect);
                // After a drag-restore, the stored left is used with the current top. A negative
                // top is moved down by the border height so the caption stays on screen.
                if (Moved)
                {
                    var top = rect.Top;
                    var borderTop = (int)this.GetBorderTop();
                    if (top < 0)
                    {
                        top += borderTop;
                    }
                    Win32.SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle, System.IntPtr.Zero, _LocationStoreLeft, top, rect.Width, rect.Height, 4);
                }
                else
                {
                    // A restore without a drag (button or double-click) returns the window to the
                    // stored top-left corner.
                    Win32.SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle, System.IntPtr.Zero, _LocationStoreLeft, _LocationStoreTop, rect.Width, rect.Height, 4);
                    _MouseDownPoint = System.Drawing.Point.Empty;
                }
            }
            else if (_lastWindowState == System.Windows.WindowState.Minimized && this.WindowState == System.Windows.WindowState.Normal)
            {
                // Coming back from Minimized also returns the window to the stored top-left corner
                // and disarms the drag.
                Win32.RECT rect = new Win32.RECT();
                Win32.GetWindowRect(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref rect);
                Win32.SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle, System.IntPtr.Zero, _LocationStoreLeft, _LocationStoreTop, rect.Width, rect.Height, 4);
                _MouseDownPoint = System.Drawing.Point.Empty;
            }
            // The history is shifted only after the branches above have compared against the
            // previous state.
            _lastlastWindowState = _lastWindowState;
            _lastWindowState = this.WindowState;
            Moved = false;

            // The glass frame is recalculated on every state change, whichever branch ran.
            ChangeGlassFrameHeight();
        }

        #endregion Fenster verschieben.
        #region Selection Changed.
        /// <summary>
        /// Reacts when a ribbon tab is selected. The Start tab shows the name, the Stammdaten-type
        /// tabs load and focus their current subpage, and the Journal tab runs its selection
        /// handler.
        /// </summary>
        private void rbnMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts. A selection change with no added tab, or a
            // non-RibbonTab item, is ignored.
            RibbonTab rt = e.AddedItems.Count > 0 ? e.AddedItems[0] as RibbonTab : null;
            if (rt != null)
            {
                // The name is rewritten on every switch to the Start tab, so changes made in the
                // parameters appear here.
                if (rt == rtStart)
                {
                    // Bei jedem Klick auf den Startreiter den Namen des Benutzers auf dem Stamdatenreiter rausschreiben.
                    tbLoginApothekenName.Text = Fixwerte.Parameter.Name;
                }
                else if (lstRibbonRadioButtonTabItemZuordnung.Any(n => n.RT == rt)) // Sonderfall Tab Stammdaten behandeln.
                {
                    // Each mapping entry ties a ribbon tab (RT) to a ribbon radio button (RRB) and
                    // a tab item (TI).
                    List<TabZuordnung> filtered = lstRibbonRadioButtonTabItemZuordnung.Where(n => n.RT == rt).ToList();
                    if (filtered.Count > 0)
                    {
                        // A radio button is chosen only when none of this tab's buttons is checked
                        // yet, so an existing choice is kept.
                        if (filtered.All(n => n.RRB.IsChecked == false))
                        {
                            foreach (var zuordnung in filtered)
                            {
                                if (zuordnung.TI.IsSelected && zuordnung.TI.Visibility == System.Windows.Visibility.Visible)
                                {
                                    zuordnung.RRB.IsChecked = true;
                                    break;
                                }
                            }
                            //Wenn noch nichts ausgewählt wurde, den ersten sichtbaren Eintrag auswählen.
                            if (filtered.All(n => n.RRB.IsChecked == false))
                            {
                                // If no visible tab item was selected, the first visible radio
                                // button is checked. When none is visible, nothing is checked.
                                TabZuordnung zuordnung = filtered.FirstOrDefault(n => n.RRB.Visibility == Visibility.Visible);
                                if (zuordnung != null)
                                {
                                    zuordnung.RRB.IsChecked = true;
                                }
                            }
                        }
                    }
                    // Sorting descending by IsSelected puts the entry whose tab item is selected
                    // first, and otherwise takes the first entry for this tab.
                    TabZuordnung z = lstRibbonRadioButtonTabItemZuordnung.Where(n => n.RT == rt).OrderByDescending(n => n.TI.IsSelected).FirstOrDefault();
                    DoOnlyLoadData(z.RRB);
                    if (z != null)
                    {
                        // Bei jedem Klick auf den Stammdaten-Reiter wird der Focus einmalig auf die gerade innehabende Unterseite gesetzt.
                        FocusTabZuordnung(z);
                    }
                }
                else if (rt == rtJournal)
                {
                    // Passes null sender and args, so tiJournal_Selected must not depend on
                    // either.
                    tiJournal_Selected(null, null);
                }
            }
        }
        #endregion Selection Changed.
        /// <summary>
        /// Opens the parameter dialog modally and then refreshes everything that parameters can
        /// affect, whatever the dialog result.
        /// </summary>
        private void ambParameter_Click(object sender, RoutedEventArgs e)
        {
            // The shared parameter object and _pbo are handed to the dialog, so it works on the
            // same instance that Fixwerte.Parameter holds.
            Window dlg = new ParameterPflege(Fixwerte.Parameter, ambParameter.IsDialogReadOnly,_pbo);
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.Owner = this;
            dlg.ShowDialog();
            // The cursor manager is disposed after the reloads, so the UI shows its busy state
            // only during this block.
            using (new CursorManager(this))
            {
                // Clearing the checksum must come before LoadJournalListView, because otherwise
                // that method returns early when the journal data is unchanged.
                _JournalJahrCS = ""; //Journal neu laden beim nächsten Reintab, falls Parameterflags verändert wurden
                LoadJournalListView();
                mcb.ReloadStammdaten();
                Fixwerte.InitLicense();
                PermissionManagerUI.UpdateAllPermissions();
                SetTitle();
            }
            
            
        }
        /// <summary>
        /// Shows the password dialog for the logged-in user. Its result does not trigger any
        /// further action here.
        /// </summary>
        private void ambKennwortAendern_Click(object sender, RoutedEventArgs e)
        {
            Window dlg = new KennwortAendern(PermissionManager.CurrentUser);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
            }
        }
        private void ambBeenden_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Creates the parameter business object, loads the parameters into Fixwerte, and then
        /// initialises the license.
        /// </summary>
        private void LoadParameter()
        {
            //--- Parameter festlegen ---
            _pbo = BusinessObjectFactory.CreateParameterBO();
            // Messages reported while loading are written to the exception log under
            // "LoadParameter" instead of being shown.
            Fixwerte.Parameter = _pbo.GetParameter(sMessage =>
                                                   {
                                                       ExceptionLog.SchreibeMessage("LoadParameter", sMessage);
                                                   });
            // InitLicense runs only after both the parameters and the entities are assigned.
            Fixwerte.ParameterEntities = _pbo.GetEntities();
            Fixwerte.InitLicense();
        }

        /// <summary>
        /// Checks the entered credentials, performs the login, and unlocks the UI. The post-login
        /// checks run afterwards, outside the try block.
        /// </summary>
        private void btnAnmelden_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (CursorManager cursorManager = new CursorManager(this))
                {
                    Benutzer CurrentUser;
                    bool Anmeldung;
                    bool Deleted;
                    // TryLogin only checks the credentials. The real login follows further down,
                    // through PermissionManager.Login.
                    PermissionManager.TryLogin(txtBenutzer.Text, txtPasswort.Password, out CurrentUser, out Anmeldung, out Deleted);
                    // A deactivated user gets its own message, which takes precedence over the
                    // wrong-credentials message.
                    if (Deleted)
                    {
                        // Die Anmeldung ist wegen der langen Ausführungszeit auf einigen Rechnernetworks über 20s singlethreaded blockiert, daher diese Pause
                        // komischerweise bringt ein Thread.Yield oder 200ms Pause keinerlei Verbesserung.
                        System.Threading.Thread.Sleep(600);
                        cursorManager.ShowDefault();
                        ExceptionManager.ShowErrorWithOK("Der Benutzer ist deaktiviert!");
                    }
                    else if (!Anmeldung)
                    {
                        // Siehe oben
                        System.Threading.Thread.Sleep(600);
                        cursorManager.ShowDefault();
                        ExceptionManager.ShowErrorWithOK("Der Benutzername und/oder das Kennwort ist falsch!");
                    }
                    // On any failed check, focus goes to the user name box if it is empty and to
                    // the password box otherwise. The text is selected so the user can type over
                    // it.
                    if (!Anmeldung)
                    {
                        //Der Text wird wieder selected, damit man nicht den angezeigten Windows Usernamen löschen muss, falls man es falsch eigibt.
                        if (String.IsNullOrEmpty(txtBenutzer.Text))
                        {
                            txtBenutzer.Focus();
                            txtBenutzer.SelectAll();
                        }
                        else
                        {
                            txtPasswort.Focus();
                            txtPasswort.SelectAll();
                        }
                        return;
                    }
                    // If Item1 is false or Item2 is true, the method returns silently, and the
                    // login UI and later checks are skipped.
                    Tuple<bool, bool> loginResult = PermissionManager.Login(txtBenutzer.Text, txtPasswort.Password);
                    // This return also skips CheckSicherung and the other checks below, because it
                    // leaves before the end of the method.
                    if (!loginResult.Item1 || loginResult.Item2)
                    {
                        return;
                    }
                    // The login panel is hidden before permissions are applied and the UI is reset
                    // for the new user.
                    PermissionManagerUI.HideLogin();
                    PermissionManagerUI.UpdateAllPermissions();
                    mcb.ResetUIAfterLogin();
                    SetTitle();
                    // The login time is recorded for the current user's number.
                    SPAccess.SetLastLogin(PermissionManager.CurrentUser.BenutzerNr);
                    // The upload thread starts unless the NoSAPConfUpload flag is set.
                    if (!Fixwerte.NoSAPConfUpload)
                        UploadManager.StartThread();
                }
            }
            catch (Exception ex)
            {
                // Any exception during login is shown and ends the method, so the post-login
                // checks do not run.
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Login!");
                return;
            }
            // These checks run after the cursor manager is disposed, so their dialogs appear with
            // the normal cursor. They run in a fixed order: backup, version prompt, coupon expiry,
            // settlement hint.
            CheckSicherung();
            CheckFirstLoginWithNewVersion(PermissionManager.CurrentUser.BenutzerNr);
            CheckAbgelaufeneCoupons();
            // The hint about coupons ready for settlement is not shown to users with the Bridalin
            // superuser permission.
            if (!PermissionManager.GetPermissionBridalinSuperuser())
            {
                ShowHinweisAbzurechnendeCoupons();
            }
        }

        #region Journal
        private bool IsJournalLoaded { get; set; }
        /// <summary>
        /// Reloads the journal only when its checksum string has changed. Data work runs on the
        /// calling thread, while every UI change is marshalled through Dispatcher.Invoke.
        /// </summary>
        internal void LoadJournalListView(bool bSelectFirstOrKeepSelection = false)
        {
            // The checksum is compared as a string with the value from the last successful load.
            // An equal value means the method does nothing.
            string sNewCS = ViewAccess.GetJournalSMStammCS();
            // Setting _JournalJahrCS to "" elsewhere makes this comparison fail and forces the
            // reload.
            if (sNewCS == _JournalJahrCS)
            {
                return;
            }
            //--- LastUpdateCSAfter beim Laden des Journals sofort zurücksetzen, um Hinweis ansData.ShowJournalZeilenAndereBearbeiter() zu vermeiden. ---
            _JournalStatusUpdateCS = 0;
            // The throbber is started and the info panels hidden, unless the checksum begins with
            // "0 ".
            if (!sNewCS.StartsWith("0 "))
            {
                // Invoke waits for the UI thread, so the throbber is visible before the data load
                // below begins.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        StartJournalThrobber();
                        SetNoJournalzeilenInfoVisibilityHidden();
                    }));
            }
            // Each Beleg's TypUI label is set from its VerrechnungTyp. Values other than the four
            // listed leave TypUI unchanged.
            TList<Beleg> posList = jbo.GetBelege();
            for (int i = 0; i < posList.Count; i++)
            {
                Beleg s = posList[i];
                if (s.VerrechnungTyp == (byte)VerrechnungsTyp.Keine)
                {
                    s.TypUI = "Kein";
                }
                else if (s.VerrechnungTyp == (byte)VerrechnungsTyp.Mail)
                {
                    s.TypUI = "Mail";
                }
                else if (s.VerrechnungTyp == (byte)VerrechnungsTyp.Webservice)
                {
                    s.TypUI = "Webservice";
                }
                else if (s.VerrechnungTyp == (byte)VerrechnungsTyp.Papier)
                {
                    s.TypUI = "Papier";
                }
            }
            
            //--- BackgroundFarbe ist als Binding im Model-Objekt nicht vorhanden und muss daher hier gesetzt werden ---
            Dispatcher.Invoke(new Action(() =>
            {
                // Completed documents get BrushDD and all others BrushLokal. The foreground is
                // always black.
                for (int i = 0; i < posList.Count; i++)
                {
                    Beleg s = posList[i];
                    s.ForegroundBrush = Brushes.Black;
                    if (s.Erledigt)
                    {
                        s.Background = UIConsts.BrushDD;
                    }
                    else
                    {
                        s.Background = UIConsts.BrushLokal;
                    }
                }
            }));
            Dispatcher.Invoke(new Action(() =>
            {
                // The selection is read from the old ItemsSource before it is replaced. Passing
                // bSelectFirstOrKeepSelection as true discards it, so the handler falls back to
                // the first row.
                List<Beleg> lastSelected = lvJournal.SelectedItems.OfType<Beleg>().ToList();
                if (bSelectFirstOrKeepSelection)
                {
                    lastSelected = new List<Beleg>();
                }
                // The handler is attached before the ItemsSource changes, so it catches the
                // container generation caused by this load. It then detaches itself.
                lvJournal.ItemContainerGenerator.StatusChanged += new EventHandler(lvJournal_ItemContainerGenerator_StatusChanged);
                // This sets the selection on the outgoing list. The reselection that lasts happens
                // in the status handler, which matches rows by BelegNummer.
                if (lastSelected.Count > 0)
                {
                    lvJournal.SelectedItem = posList.FirstOrDefault(n => n.BelegNummer == lastSelected.FirstOrDefault().BelegNummer);
                }
                // Only document numbers are kept, because the reloaded list holds new Beleg
                // objects that must be matched by number.
                lstSelectedJournal = new HashSet<int>(lastSelected.Select(n => n.BelegNummer).ToList());
                lvJournal.AutoSelectFirstItem = false;
                // Setting the source to null first forces the view to rebind even when the list
                // holds the same content. A new TList wraps a copy of the loaded items.
                lvJournal.ItemsSource = null;
                lvJournal.ItemsSource = new TList<Beleg>(posList);
                lvJournal.Items.Refresh();
                lvJournal.AutoSelectFirstItem = false;

                SetNoJournalzeilenInfoVisibility();
                SetJournalRibbonIsEnabledStates();
                StopJournalThrobber();
                lvJournal.Focus();
                // The checksum is stored last, so a load that fails before this point is retried
                // on the next call.
                _JournalJahrCS = sNewCS;
            }));
        }
        /// <summary>
        /// Diese Methode setzt die in der Listview ausgewählten Zeilen nach dem aktualisieren der Liste wieder aus. Und setzt auch den erneuten Cursor wieder in die Listview
        /// wieder hinein.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvJournal_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            //--- Nach Aktualisierung der Liste die zuvor ausgewählten Zeilen erneut auswählen ---
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            // The handler acts only once containers exist, because selecting earlier would find no
            // rows.
            if (generator != null && generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                //--- Überschreiben des Selectchanged-Ereignisses für die Statusleiste kurz abschalten auf einen Selected Count. Damit nebenbei
                //    können die gemerkten Zeilen ausgewählt werden. ---
                generator.StatusChanged -= lvJournal_ItemContainerGenerator_StatusChanged;
                // lstSelectedJournal is cleared after use, so the remembered selection is applied
                // at most once per load.
                if (lstSelectedJournal != null)
                {
                    List<Beleg> lstAll = lvJournal.ItemsSource.OfType<Beleg>().ToList();
                    List<Beleg> lstFiltered = lstAll.Where(beleg => lstSelectedJournal.Contains(beleg.BelegNummer)).ToList();
                    // The counter is raised by one less than the number of rows to reselect and
                    // lowered once per add. With three rows, for example, it goes up by 2 and then
                    // down by 1 three times.
                    _IsInSelectionChanged = _IsInSelectionChanged + (lstFiltered.Count - 1);
                    foreach (Beleg beleg in lstFiltered)
                    {
                        lvJournal.SelectedItems.Add(beleg);
                        _IsInSelectionChanged = _IsInSelectionChanged - 1;
                    }
                    lstSelectedJournal = null;
                }
                // If no remembered row survived the reload, the first row is selected, provided
                // the list is not empty.
                if (lvJournal.SelectedItems.Count == 0 && lvJournal.Items.Count > 0)
                {
                    lvJournal.SelectedItems.Add(lvJournal.Items[0]);
                }
                //--- Hinweis-Panels setzen. ---
                SetNoJournalzeilenInfoVisibility();
            }
        }
        /// <summary>
        /// Hides both journal info panels. Hidden keeps their layout space, unlike Collapsed.
        /// </summary>
        private void SetNoJournalzeilenInfoVisibilityHidden()
        {
            panJournalNoFilterResultInformation.Visibility = Visibility.Hidden;
            panJournalNoDataAvailableInformation.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Shows at most one journal info panel: the no-data panel when the list is empty overall,
        /// or the no-filter-result panel when only the filtered view is empty. It then updates the
        /// position panels.
        /// </summary>
        private void SetNoJournalzeilenInfoVisibility()
        {
            panJournalNoFilterResultInformation.Visibility = Visibility.Hidden;
            panJournalNoDataAvailableInformation.Visibility = Visibility.Hidden;
            // Both panels stay hidden while any row is selected, even if the counts are zero.
            if (lvJournal.GetAllItemCount() == 0 && lvJournal.SelectedItems.Count == 0)
            {
                panJournalNoDataAvailableInformation.Visibility = Visibility.Visible;
            }
            else if (lvJournal.GetCurrentItemCount() == 0 && lvJournal.SelectedItems.Count == 0)
            {
                panJournalNoFilterResultInformation.Visibility = Visibility.Visible;
            }
            SetNoPositionszeilenInfoVisibility();
        }
        /// <summary>
        /// Hides all three position info panels, keeping their layout space.
        /// </summary>
        private void SetNoPositionszeilenInfoVisibilityHidden()
        {
            panPositionNoFilterResultInformation.Visibility = Visibility.Hidden;
            panPositionNoDataAvailableInformation.Visibility = Visibility.Hidden;
            panPositionTooMuchDataAvailableInformation.Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
