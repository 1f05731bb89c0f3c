/*
 * Handles several jobs for the main window: progress display while lists are generated, zoom,
 * keyboard shortcuts, loading stored documents into the receipt viewer, busy indicators and coupon
 * or action master data. Progress events from ListenBO objects reach InitStatus, AddStatus and
 * UpdateStatus, which share _statusMax, _statusValue, _statusCounter and _statusText and marshal
 * UI writes through Dispatcher.Invoke. Zoom changes flow from cboZoom, mouse wheel or commands
 * into cboZoom_SelectionChanged, which recomputes layout and pushes the factor to dialogs,
 * tooltips and context menus. Selecting a coupon or action updates ribbon buttons at once but
 * defers loading details to a 250 ms DispatcherTimer created in InitStammdaten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using SelviLia;
using AIT2CouponingData;
using BLL;
using BLL.Events;
using DAL;
using Ribbon;
using WelneVio.Dialoge;

namespace WelneVio
{
    public partial class Main
    {
        #region Druckvorschau

        /// <summary>
        /// Builds a ListenBO for the print log list that holds only the coupon selected in
        /// listBoxCoupon, wires its events to this window and passes it to CreateCurrentList.
        /// listBoxCoupon.SelectedItem must be a PflegeListBoxItem whose Content is a Coupon, or the
        /// cast throws. The CursorManager is disposed when the block ends, whether it returns or
        /// throws.
        /// </summary>
        void DruckeCoupon()
        {
            using (var cursor = new CursorManager(this, true))
            {
                var  laufendeListe = ListenArt.DruckLog;
                ListenBO lboLocal = null;

                lboLocal = new ListenBO(this.Dispatcher);
                lboLocal.AktuelleListe = laufendeListe; 

                //Sortierung ...
                lboLocal.Sortierung = 2;
                // A one-element list, so the printout covers exactly the selected coupon.
                lboLocal.CouponPositionen = new List<Coupon> { (Coupon)((PflegeListBoxItem)listBoxCoupon.SelectedItem).Content };
                
                // The handlers are attached before CreateCurrentList so that progress and document
                // events raised while the list is built reach this window.
                lboLocal.StatusChanged += UpdateStatus;
                lboLocal.StatusAdd += AddStatus;
                lboLocal.StatusInit += InitStatus;
                lboLocal.DocumentEvent += StopCursor_PreviewCreatedDocument;
                lboLocal.PrintTicketName = "Coupondruck";
                // Resets the status display with empty text at 0 percent. If lbo.AktuelleListe is
                // the print log, the stored text and value are reset. Otherwise the empty text
                // clears tbStatusListen. Nothing happens when the stored text is already empty and
                // the value already 0.
                UpdateStatus(new Object(), new StatusChangedEventArgs("", 0, laufendeListe));

                CreateCurrentList(lboLocal, false, true, true, false);
            }
        }

        /// <summary>
        /// Starts a counted progress run. It sets the maximum that AddStatus divides by and zeroes
        /// both counters. The label is written through Dispatcher.Invoke so the event may come from
        /// a worker thread.
        /// </summary>
        private void InitStatus(object sender, StatusChangedEventArgs e)
        {
            _statusMax = e.Maximum;
            _statusValue = 0;
            _statusCounter = 0;
            Dispatcher.Invoke(new Action(() =>
            {
                tbStatusListen.Text = e.Text;
            }));
        }

        private void AddStatus(object sender, StatusChangedEventArgs e)
        {
            // The counter is incremented atomically because AddStatus may be raised from more than
            // one thread.
            Interlocked.Increment(ref _statusCounter);

            // Integer percentage, e.g. _statusMax 200 and counter 3 give 300 / 200 = 1. The UI is
            // touched only when this whole number changes, so 200 items cause about 100 updates,
            // not 200.
            var tempPercent = 100 * _statusCounter / _statusMax;
            if (tempPercent == _statusValue)
                return;

            _statusValue = tempPercent;
            Dispatcher.Invoke(new Action(() =>
            {
                pbStatusListen.Value = tempPercent;
            }));
            // Once every counted item is in, the label changes to a data-preparation text for the
            // phase after counting.
            if (tempPercent == 100)
            {

                Dispatcher.Invoke(new Action(() =>
                {
                    tbStatusListen.Text = "Datenaufbereitung...";
                }));
            }

        }

        /// <summary>
        /// Returns early when text and percent match the last stored values, which avoids needless
        /// Dispatcher calls. _statusValue is shared with AddStatus, so either path can suppress the
        /// other's repeat.
        /// </summary>
        private void UpdateStatus(object sender, StatusChangedEventArgs e)
        {
            if (_statusText == e.Text && _statusValue == (int)e.Percent)
                return;

            // Only events for the list held in the lbo field, or for the article list, update the
            // stored state. Of those, only article list events write to the journal status
            // controls.
            if (lbo.AktuelleListe == e.GenerierteListe || e.GenerierteListe == ListenArt.Artikelliste)
            {
                _statusText = e.Text;
                _statusValue = (int)e.Percent;
                Dispatcher.Invoke(new Action(() =>
                {
                    if (e.GenerierteListe == ListenArt.Artikelliste)
                    {
                        // At exactly 100 percent the journal label is blanked while the bar is
                        // still set to 100.
                        if (e.Percent == 100)
                        {
                            tbStatusJournal.Text = "";
                        }
                        else
                        {
                            tbStatusJournal.Text = e.Text;
                        }

                        pbStatusJournal.Value = e.Percent;
                    }
                }));
            }
            else
                if (e.Text == "")
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        tbStatusListen.Text = "";
                    }));
                }
        }


        #endregion

        #region Zoom

        /// <summary>
        /// Applies a zoom index coming from elsewhere. The index is used only when it lies between
        /// 0 and Count - 1, so -1 keeps the current selection, but dialog sizes are still
        /// recalculated and the change is still raised.
        /// </summary>
        private void SyncZoom(int idx, Window current)
        {
            if (idx != -1 && idx >= 0 && idx < cboZoom.Items.Count)
                cboZoom.SelectedIndex = idx;

            // needed to resize dialogs to current zoom
            TDialogWindow.RecalcAllSizes();
            RaiseZoomChanged();
        }

        private void HandleIncreaseZoomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteIncreaseZoom();
        }

        /// <summary>
        /// Steps one zoom level up. Both the command and the mouse wheel check
        /// CanExecuteIncreaseZoom first, which keeps SelectedIndex inside the item range. The new
        /// index fires cboZoom_SelectionChanged, which applies the zoom before RaiseZoomChanged
        /// runs.
        /// </summary>
        private void ExecuteIncreaseZoom()
        {
            cboZoom.SelectedIndex++;
            RaiseZoomChanged();
        }

        private void HandleIncreaseZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteIncreaseZoom();
        }

        private bool CanExecuteIncreaseZoom()
        {
            // With 8 items this is true for indices 0 to 6, so the top level cannot be passed.
            return cboZoom.SelectedIndex < cboZoom.Items.Count - 1;
        }

        private void HandleDecreaseZoomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteDecreaseZoom();
        }

        private void ExecuteDecreaseZoom()
        {
            cboZoom.SelectedIndex--;
            RaiseZoomChanged();
        }

        private void HandleDecreaseZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteDecreaseZoom();
        }

        private bool CanExecuteDecreaseZoom()
        {
            // True from index 1 upward, so index 0 is the smallest zoom reachable.
            return cboZoom.SelectedIndex > 0;
        }

        /// <summary>
        /// Refreshes the Zoom field, extends the glass frame, then resizes the ribbon status bar to
        /// the space left on screen and scales the zoom bar inversely to the zoom. The status bar
        /// part runs only when a Ribbon.WindowBorder is found in the visual tree.
        /// </summary>
        private void ChangeGlassFrameHeight()
        {
            Zoom = GetZoomPercentage();
            Ribbon.Ribbon.WindowBorder border = SelviLia.Helper.FindVisualChild<Ribbon.Ribbon.WindowBorder>(this);
            ExtendGlass();
            if (border != null)
            {
                // Working area of the monitor that holds this window, i.e. its bounds without the
                // taskbar.
                var workingArea = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle).WorkingArea;
                double tempSpace = this.tcContent.ActualHeight + this.rbnMenu.ActualHeight;
                double tempNTo = System.Windows.Forms.SystemInformation.CaptionHeight;

                // Space left under the content, e.g. working area 1040, content 900, ribbon 120
                // and caption 23 give -3. That is below 49, so the taller 65-pixel bar is chosen.
                double tempTo = (workingArea.Height - tempSpace - tempNTo);

                // && binds tighter than ||, so a maximized window always takes this branch. A
                // non-maximized one needs both full working-area height and a top or bottom
                // taskbar.
                if (WindowState == WindowState.Maximized || (this.ActualHeight >= workingArea.Height) && GetTaskBarLocation() == TaskBarLocation.TOP_OR_BOTTOM)
                {
                    // Shows the computed leftover height as text in txtDatenbestandStatus.
                    this.txtDatenbestandStatus.Text = tempTo.ToString();

                    // iStopper1 and iStopper2 act as countdowns. Entering one branch rearms the
                    // other to 5, and each branch resizes only while its own counter is positive,
                    // so after five calls in the same state the layout is left alone until the
                    // state flips.
                    iStopper2 = 5;
                    if (iStopper1 > 0)
                    {
                        iStopper1--;
                        if (tempTo >= 49)
                        {
                            rbStB.Height = 39;
                            gridstatusbarBottom.Margin = new Thickness(0, 0, 3, 0);
                        }
                        else
                        {
                            rbStB.Height = 65;
                            gridstatusbarBottom.Margin = new Thickness(0, 0, 3, 24);
                        }
                    }
                }
                else
                {
                    iStopper1 = 5;
                    // The condition stores in bHalfMaximized whether the window is at least as
                    // tall as the working area. When it is, iStopper2 is rearmed so the
                    // full-height layout is applied again.
                    if (bHalfMaximized = this.ActualHeight >= workingArea.Height)
                    {
                        bHalfMaximized = this.ActualHeight >= workingArea.Height;
                        iStopper2 = 5;
                    }
                    if (iStopper2 > 0)
                    {
                        iStopper2--;
                        if (this.ActualHeight >= workingArea.Height)
                        {
                            rbStB.Height = 45;
                            gridstatusbarBottom.Margin = new Thickness(0, 0, 3, 8);
                        }
                        else
                        {
                            rbStB.Height = 65;
                            gridstatusbarBottom.Margin = new Thickness(0, 0, 3, 24);
                        }
                    }
                }
            }

            // Scaling by 1 / Zoom keeps the zoom bar at its normal on-screen size, e.g. Zoom 1.25
            // gives scale 0.8.
            scaleZoombar.ScaleX = 1 / Zoom;
            scaleZoombar.ScaleY = 1 / Zoom;
            TextOptions.SetTextFormattingMode(this, GetTextFormattingMode());
        }

        /// <summary>
        /// Returns the taskbar side for the first screen whose working area differs from its
        /// bounds, checking height before width. It scans every screen, not only the one holding
        /// this window, and returns UNKNOWN when no working area differs.
        /// </summary>
        private TaskBarLocation GetTaskBarLocation()
        {
            TaskBarLocation res = TaskBarLocation.UNKNOWN;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                bool heightDiffers = screen.WorkingArea.Height != screen.Bounds.Height;
                bool widthDiffers = screen.WorkingArea.Width != screen.Bounds.Width;
                if (heightDiffers)
                {
                    res = TaskBarLocation.TOP_OR_BOTTOM;
                }
                else if (widthDiffers)
                {
                    res = TaskBarLocation.LEFT_OR_RIGHT;
                }
                if (res != TaskBarLocation.UNKNOWN)
                    return res;
            }
            return res;
        }

        /// <summary>
        /// Display formatting is used only at exact zoom values 0.7, 0.8 and 1.0. Every other zoom
        /// level uses Ideal.
        /// </summary>
        private TextFormattingMode GetTextFormattingMode()
        {
            if (Zoom == 0.7 || Zoom == 0.8 || Zoom == 1.0)
                return TextFormattingMode.Display;
            return TextFormattingMode.Ideal;
        }

        /// <summary>
        /// ChangeGlassFrameHeight must run first because it sets the Zoom field that
        /// GetTextFormattingMode reads. The factor and mode are then stored on the static members
        /// of TDialogWindow, TToolTip and TContextMenu.
        /// </summary>
        private void cboZoom_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ChangeGlassFrameHeight();
            TDialogWindow.ZoomFactor = GetZoomPercentage();
            TToolTip.ZoomFactor = GetZoomPercentage();
            TContextMenu.ZoomFactor = GetZoomPercentage();
            TDialogWindow.TextFormattingMode = GetTextFormattingMode();
            TDialogWindow.Main = this;
            // Persists the level by index, so UIConsts.ZoomLevels must have an entry for each
            // cboZoom item, in the same order.
            ConfigStore.Zoom = UIConsts.ZoomLevels[cboZoom.SelectedIndex];
        }

        /// <summary>
        /// Turns an item label such as "125%" into a factor. It removes the first '%', parses 125
        /// with the current culture and divides by 100 to get 1.25. Without a selected ComboBoxItem
        /// it falls back to 1.0.
        /// </summary>
        private double GetZoomPercentage()
        {
            var tempZoom = cboZoom.SelectedItem as ComboBoxItem;
            if (tempZoom == null) return 1.0;
            return double.Parse(tempZoom.Content.ToString().Remove(tempZoom.Content.ToString().IndexOf('%'), 1)) / 100;
        }

        #endregion
        #region Keyboard
        /// <summary>
        /// Ctrl with no other modifier plus the wheel changes zoom, one level per event. Scrolling
        /// inside a TDocumentViewer is left to the viewer.
        /// </summary>
        private void RibbonWindow_PreviewMouseWheelScroll(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                UIElement orig = e.OriginalSource as UIElement;
                if (orig == null || Ribbon.Ribbon.Ribbon.FindVisualParent<SelviLia.TDocumentViewer>(orig) == null)
                {
                    // A positive Delta means the wheel moved away from the user, which zooms in.
                    // Each step is taken only when its CanExecute check allows it, so the ends of
                    // the range are never passed.
                    if (e.Delta > 0)
                    {
                        if (CanExecuteIncreaseZoom()) ExecuteIncreaseZoom();
                    }
                    else
                    {
                        if (CanExecuteDecreaseZoom()) ExecuteDecreaseZoom();
                    }

                    // Marking the event handled stops the Ctrl+wheel gesture from also scrolling
                    // the element under the mouse.
                    e.Handled = true;
                }
            }
        }

        private void RibbonWindow_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Checks conditions in order. Escape closes the app button popup first. Tab on a ribbon
        /// tab moves focus into that tab's content. Then come F1, F4, Escape counting in
        /// reorganisation and Escape in print preview. Only the popup and Tab branches return
        /// early; every other key reaches CheckDocViewerShortcuts at the end.
        /// </summary>
        private void RibbonWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (appButton.AppButtonPopup.IsOpen && e.Key == Key.Escape)
            {
                appButton.ClosePopup();
                e.Handled = true;
                return;
            }

            if (e.OriginalSource is Ribbon.Ribbon.RibbonTab && e.Key == Key.Tab)
            {
                TabZuordnung zuordnung;
                // Looks at the mappings whose ribbon radio button is checked. The first one whose
                // tab item is selected and has an FM gets focus through SelectFirst.
                foreach (TabZuordnung item in lstRibbonRadioButtonTabItemZuordnung.Where(_ => _.RRB.IsChecked == true).ToList())
                {
                    zuordnung = item;
                    if (zuordnung.TI.IsSelected && zuordnung != null && zuordnung.FM != null)
                    {
                        zuordnung.FM.SelectFirst();
                        e.Handled = true;
                        return;
                    }
                }

                // When no mapping matched, focus moves according to which ribbon tab raised the
                // Tab key.
                if (e.OriginalSource == rtJournal)
                {
                    lvJournal.Focus();
                    e.Handled = true;
                    return;
                }
                if (e.OriginalSource == rtStammdaten)
                {
                    if (tiAktion.IsSelected)
                    {
                        listBoxAktionen.SetFocusToTextBox();
                    }
                    else if (tiCoupon.IsSelected)
                    {
                        listBoxCoupon.SetFocusToTextBox();
                    }
                    else if (tiUnternehmen.IsSelected)
                    {
                        listBoxUnternehmen.SetFocusToTextBox();
                    }
                    else if (tiBenutzer.IsSelected)
                    {
                        listBoxBenutzer.SetFocusToTextBox();
                    }
                    // The Tab is consumed for the master-data ribbon even when none of the four
                    // tabs is selected.
                    e.Handled = true;
                    return;
                }
                if (e.OriginalSource == rtSystem)
                {
                    if (tiProtokoll.IsSelected)
                        lvProtokoll.Focus();
                    else if (tiReorganisation.IsSelected)
                        mcb._fmReorganisation.SelectFirst();
                    e.Handled = true;
                    return;
                }
            }

            if (e.Key == Key.F1)
            {
                StartHilfe();
                e.Handled = true;
            }
            else if (e.Key == Key.F4 && rtSystem.IsSelected && tiProtokoll.IsSelected && Keyboard.Modifiers == 0)
            {
                txtProtokollAnzahl.SelectAll();
                txtProtokollAnzahl.Focus();

                e.Handled = true;
            }
            else if (tiSystem.IsSelected && tiReorganisation.IsSelected)
            {
                if (e.Key == Key.Escape)
                {
                    ++_ReorganisationEscapeCount;
                    e.Handled = true;
                }
                else
                {
                    _ReorganisationEscapeCount = 0;
                }

                if (_ReorganisationEscapeCount == 1)
                {
                    LoadReorganisation();
                }
                else if (_ReorganisationEscapeCount == 2)
                {
                    CancelReorg();
                    _ReorganisationEscapeCount = 0;
                }
            }
            else if (!tiSystem.IsSelected && tabDruckvorschau.IsSelected)
            {
                if (e.Key == Key.Escape)
                {
                    // Coupon Druck abschließen
                    e.Handled = true;
                    CloseDruckvorschau();
                }
            }

            // Runs for every key that did not return earlier, even one already marked handled.
            CheckDocViewerShortcuts(e);
        }
        #endregion

        #region Journal gemeinschaftscoupons

        /// <summary>
        /// Builds a new entry from pLbo's current document and ignores the sd passed in. The
        /// thumbnail becomes the low-resolution image, and the full document bytes become both the
        /// high-resolution image and ImageBytes. The entry is appended to lst when lst is not null,
        /// and is returned either way.
        /// </summary>
        private static ScanDataAttached AddXPS(TObservableCollection<ScanDataAttached> lst, ScanDataAttached sd, ListenBO pLbo)
        {
            sd = new ScanDataAttached() { Typ = "XPS", BitmapLowRes = pLbo.GetDocumentBitmapThumb(), BitmapHighRes = pLbo.GetDocumentBytes() };
            sd.ImageBytes = sd.BitmapHighRes;
            sd.Pages = pLbo.PageCount;
            if (lst != null)
                lst.Add(sd);
            return sd;

        }

        /// <summary>
        /// Loads the documents of zuordnung in SortIndex order, builds display images for each,
        /// appends them to lst and shows the first entry of lst in the receipt viewer. A document
        /// that cannot be fetched produces an error box and is skipped while the rest still load,
        /// and the result becomes false. A null zuordnung returns true with nothing changed;
        /// otherwise lst must not be null.
        /// </summary>
        bool EnsureLoadDocumentsFromBeleg(Buchungsstatus currState,
            DokumentZuordnung zuordnung,
            TObservableCollection<ScanDataAttached> lst)
        {
            bool result = true;

            if (zuordnung != null)
            {
                zuordnung.Dokument.EnsureLoad();
                foreach (var item in zuordnung.Dokument.OrderBy(n => n.SortIndex).ToList())
                {
                    item.DokumentDBInfoReference.EnsureLoad();
                    var sd = new ScanDataAttached();
                    sd.DBDokument = item;
                    sd.DBDokumentZuordnung = zuordnung;

                    // The message is built before the fetch so the error box can name the
                    // database, document name and data id of the failed document.
                    var message = "Dokument nicht gefunden! {" + item.DokumentDBInfo.DBGuid.ToString() + ": " + item.DokumentDBInfo.Name + ", " + item.DokumentdatenId.ToString() + "}";
                    try
                    {
                        sd.ImageBytes = DocumentManager.GetDocument(item.DokumentDBInfo, item.DokumentdatenId);
                        // Missing bytes are routed through the same catch as a failed fetch, so
                        // they get the same message and skip.
                        if (sd.ImageBytes == null)
                        {
                            throw new Exception("...");
                        }
                    }
                    catch (Exception msg)
                    {
                        result = false;
                        SelviLia.TMessageBox.ShowError(message + "\r\nBitte wenden Sie sich an den Kundendienst!" + "\r\n\r\n" + msg.ToString(), "Gutschein Clearing");
                        continue;
                    }

                    sd.Typ = item.Typ;
                    sd.Pages = item.Seiten;
                    // Types that need resizing are scaled into a display image and an optimised
                    // image. All other types go through the XPS path, where the thumbnail serves
                    // as both the low- and high-resolution image.
                    if (DocumentManager.IsResizeType(sd.Typ))
                    {
                        byte[] bAnzeige;
                        byte[] bOptimiert;
                        DocumentScan.Scale(sd.ImageBytes, out bAnzeige, out bOptimiert);
                        sd.BitmapLowRes = bAnzeige;
                        sd.BitmapHighRes = bOptimiert;
                    }
                    else
                    {
                        sd.BitmapLowRes = sd.ImageBytes;
                        var xpsUri = XPSHelper.GetXpsFromByteArray(sd.ImageBytes);
                        sd.BitmapLowRes = XPSHelper.GetDocumentBitmapThumbFromXPS(xpsUri.Key);
                        sd.BitmapHighRes = sd.BitmapLowRes;

                        // The temporary XPS resource is released once its thumbnail has been
                        // taken.
                        XPSHelper.ReleaseUri(xpsUri.Value);
                    }

                    sd.Rotation = item.Rotation;
                    lst.Add(sd);
                }

                // The first entry of lst is shown, which may be an entry that was already there
                // before this call.
                if (lst.Any())
                {
                    ScanDataAttached currDoc = lst.First();
                    currState.lstDokumente.Dokumente.SelectedItem = currDoc;
                    currState.docBelegViewer.CurrentDocument = currDoc;
                    currState.docBelegViewer.SetDocument(currDoc.BitmapHighRes, currDoc.ImageBytes, DocumentManager.IsResizeType(currDoc.Typ));
                    currState.docBelegViewer.SetSource("", false, currDoc.DBDokument.IstGeloescht, currState.StateIsViewing);
                }
            }

            return result;
        }

        #endregion
        #region Journalsperre bei Abfrage
        /// <summary>
        /// Dims and disables the journal list and its ribbon buttons while a query runs.
        /// StopJournalThrobber reverses this.
        /// </summary>
        public void StartJournalThrobber()
        {
            cpbJournal.Start();
            this.lvJournal.Opacity = 0.2;
            this.lvJournal.IsEnabled = false;
            SetJournalButtons(false);
        }

        public void StopJournalThrobber()
        {
            cpbJournal.Stop();
            this.lvJournal.Opacity = 1;
            this.lvJournal.IsEnabled = true;
            SetJournalButtons(true);
        }


        /// <summary>
        /// Returns early if the indicator is already running, so a repeated call does not restart
        /// it. StopPositionsThrobber has no such check.
        /// </summary>
        public void StartPositionsThrobber()
        {
            if (cpbPositionen.IsStarted)
                return;
            cpbPositionen.Start();
            this.lvPositionen.Opacity = 0.2;
            this.lvPositionen.IsEnabled = false;
        }

        public void StopPositionsThrobber()
        {
            cpbPositionen.Stop();
            this.lvPositionen.Opacity = 1;
            this.lvPositionen.IsEnabled = true;
        }

        /// <summary>
        /// Disabling sets the three request buttons to false. Enabling sets them to true and then
        /// lets SetJournalRibbonIsEnabledStates recompute their real state, so they are not all
        /// left enabled.
        /// </summary>
        private void SetJournalButtons(bool bIsEnabled)
        {
            this.rbAnforderungDruckvorschau.IsEnabled = bIsEnabled;
            this.rbAnforderungMailen.IsEnabled = bIsEnabled;
            this.rbAnforderungWebservice.IsEnabled = bIsEnabled;
            if (bIsEnabled)
            {
                SetJournalRibbonIsEnabledStates();
            }
        }
        #endregion
        #region coupon
        private void rrbCoupon_Checked(object sender, RoutedEventArgs e)
        {
            SelectTabAndLoadData(rrbCoupons);
        }

        private void rrbAktionen_Checked(object sender, RoutedEventArgs e)
        {
            SelectTabAndLoadData(rrbAktionen);
        }

        private void listBoxCoupon_EditElement(object sender, RoutedEventArgs e)
        {
            // Editing is allowed only when PermissionManagerUI.ZentraleInstanzUndSSU() holds and
            // the coupon tab is not read-only.
            if (PermissionManagerUI.ZentraleInstanzUndSSU() && tiCoupon.IsNotReadOnly)
                EditCoupon();
        }

        private void listBoxAktionen_EditElement(object sender, RoutedEventArgs e)
        {
            if (PermissionManagerUI.ZentraleInstanzUndSSU() && tiAktion.IsNotReadOnly)
                EditAktion();
        }

        /// <summary>
        /// Stops the details timer, updates the ribbon buttons for the new selection and starts the
        /// timer again. Details load only after 250 ms without another selection change, e.g. when
        /// arrowing quickly through the list. With no selection, a Coupon flagged IsEmpty stands
        /// in.
        /// </summary>
        private void listBoxCoupon_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            dtCouponStamm.Stop();
            var pg = ControlHelper.GetObject<Coupon>(listBoxCoupon.SelectedItem) ?? new Coupon() { IsEmpty = true };
            _currentCoupon = pg;

            // Each activate/deactivate pair is mutually exclusive by the coupon's state and is
            // also gated by permission. Coupon buttons are shown only when enabled. The action
            // buttons are hidden because both tabs use the same ribbon.
            rbGeschaeftsPartnerDeAktivieren.IsEnabled = !pg.IstDeaktiviertDD &&
                                                         PermissionManager.GetPermissionCouponDeaktivieren();
            rbGeschaeftsPartnerReAktivieren.IsEnabled = pg.IstDeaktiviertDD &&
                                                         PermissionManager.GetPermissionCouponReaktivieren();

            rbCouponDeaktivieren.IsEnabled = pg.IstAktivApo &&
                                             PermissionManager.GetPermissionCouponDeaktivieren();
            rbCouponReaktivieren.IsEnabled = !pg.IstAktivApo &&
                                             PermissionManager.GetPermissionCouponReaktivieren();

            rbCouponDeaktivieren.Visibility = PermissionManagerUI.GetVB(rbCouponDeaktivieren.IsEnabled);
            rbCouponReaktivieren.Visibility = PermissionManagerUI.GetVB(rbCouponReaktivieren.IsEnabled);
            rbAktionDeaktivieren.Visibility = PermissionManagerUI.GetVB(false);
            rbAktionReaktivieren.Visibility = PermissionManagerUI.GetVB(false);

            // Enabling uses ProduktausloesungApo. On the central instance visibility follows
            // Produktausloesung instead, so a button can be shown by one flag while the other
            // keeps it disabled.
            rbProduktausloesungDeAktivieren.IsEnabled = pg.IstAktivApo && pg.ProduktausloesungApo && PermissionManager.GetPermissionCouponDeaktivieren();
            rbProduktausloesungReAktivieren.IsEnabled = pg.IstAktivApo && !pg.ProduktausloesungApo && PermissionManager.GetPermissionCouponReaktivieren();

            if (PermissionManagerUI.ZentraleInstanzUndSSU())
            {
                rbProduktausloesungDeAktivieren.Visibility = PermissionManagerUI.GetVB(pg.Produktausloesung);
                rbProduktausloesungReAktivieren.Visibility = PermissionManagerUI.GetVB(!pg.Produktausloesung);
            }
            else
            {
                rbProduktausloesungDeAktivieren.Visibility = PermissionManagerUI.GetVB(pg.ProduktausloesungApo);
                rbProduktausloesungReAktivieren.Visibility = PermissionManagerUI.GetVB(!pg.ProduktausloesungApo);
            }
            dtCouponStamm.Start();
        }

        /// <summary>
        /// Mirrors listBoxCoupon_SelectedItemChanged for actions: it uses the action permissions,
        /// shows the action buttons and hides the coupon buttons, and defers details to
        /// dtAktionenStamm.
        /// </summary>
        private void listBoxAktionen_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            dtAktionenStamm.Stop();
            var pg = ControlHelper.GetObject<Aktion>(listBoxAktionen.SelectedItem) ?? new Aktion() { IsEmpty = true };
                _currentAktion = pg;
 
                rbGeschaeftsPartnerDeAktivieren.IsEnabled = !pg.IstDeaktiviertDD && 
                                                             PermissionManager.GetPermissionAktionDeaktivieren();
                rbGeschaeftsPartnerReAktivieren.IsEnabled = pg.IstDeaktiviertDD && 
                                                             PermissionManager.GetPermissionAktionReaktivieren();

                rbAktionDeaktivieren.IsEnabled = pg.IstAktivApo && PermissionManager.GetPermissionAktionDeaktivieren();
                rbAktionReaktivieren.IsEnabled = !pg.IstAktivApo && PermissionManager.GetPermissionAktionReaktivieren();

                rbAktionDeaktivieren.Visibility = PermissionManagerUI.GetVB(rbAktionDeaktivieren.IsEnabled);
                rbAktionReaktivieren.Visibility = PermissionManagerUI.GetVB(rbAktionReaktivieren.IsEnabled);
                rbCouponDeaktivieren.Visibility = PermissionManagerUI.GetVB(false);
                rbCouponReaktivieren.Visibility = PermissionManagerUI.GetVB(false);

                rbProduktausloesungDeAktivieren.IsEnabled = pg.IstAktivApo && pg.ProduktausloesungApo && PermissionManager.GetPermissionAktionDeaktivieren();
                rbProduktausloesungReAktivieren.IsEnabled = pg.IstAktivApo && !pg.ProduktausloesungApo && PermissionManager.GetPermissionAktionReaktivieren();

                if (PermissionManagerUI.ZentraleInstanzUndSSU())
                {
                    rbProduktausloesungDeAktivieren.Visibility = PermissionManagerUI.GetVB(pg.Produktausloesung);
                    rbProduktausloesungReAktivieren.Visibility = PermissionManagerUI.GetVB(!pg.Produktausloesung);
                }
                else
                {
                    rbProduktausloesungDeAktivieren.Visibility = PermissionManagerUI.GetVB(pg.ProduktausloesungApo);
                    rbProduktausloesungReAktivieren.Visibility = PermissionManagerUI.GetVB(!pg.ProduktausloesungApo);
                }
            dtAktionenStamm.Start();
        }

        /// <summary>
        /// Creates the three 250 ms timers at Background priority. They must exist before any
        /// selection handler runs, because those handlers call Stop and Start on them.
        /// </summary>
        private void InitStammdaten()
        {
            dtAktionenStamm = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250),
                                                      DispatcherPriority.Background,
                                                      LoadAktiondetails, Dispatcher);
            dtCouponStamm = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250),
                                                      DispatcherPriority.Background,
                                                      LoadCoupondetails, Dispatcher);
            dtUnternehmenStamm = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250),
                                                      DispatcherPriority.Background,
                                                      LoadUnternehmensdetails, Dispatcher);
        }
        
        /// <summary>
        /// Each tick first stops its timer, so it loads details once per burst of selection
        /// changes. It uses _currentAktion as it is when the tick fires. Only coupons whose Aktion
        /// has the same AktionNr are listed, and coupons without an Aktion are left out.
        /// </summary>
        private void LoadAktiondetails(object sender, EventArgs args)
        {
            dtAktionenStamm.Stop();
            Aktion pg = _currentAktion;
            AktionsPflege.InitializeFields(pg, detailsAktion, gpbo, PermissionManager.GetPermissionBridalinSuperuser());
            lvCouponSummary.ItemsSource = coupbo.GetCoupon().Where(n => n.Aktion != null && n.Aktion.AktionNr == pg.AktionNr).ToList();
            // The details panel is used for display only here, so it is made read-only and its
            // buttons are hidden after the fields are filled.
            detailsAktion.IsReadOnly = true;
            detailsAktion.HideButtons();
        }

        /// <summary>
        /// Loads the details for the coupon in _currentCoupon once per burst of selection changes,
        /// then hides the panel's buttons.
        /// </summary>
        private void LoadCoupondetails(object sender, EventArgs args)
        {
            dtCouponStamm.Stop();
            CouponPflege.InitializeFields(_currentCoupon, detailsCoupon, gpbo, coupbo);
            detailsCoupon.HideButtons();
        }

        /// <summary>
        /// Loads the details for _currentUnternehmen once per burst of selection changes. Here the
        /// descriptions are hidden rather than the buttons.
        /// </summary>
        private void LoadUnternehmensdetails(object sender, EventArgs args)
        {
            dtUnternehmenStamm.Stop();
            UnternehmensPflege.InitializeFields(_currentUnternehmen, detailsUnternehmen);
            detailsUnternehmen.HideDescriptions();
        }
        
        /// <summary>
        /// Unlike coupons and actions, editing a user requires only that the tab is not read-only.
        /// </summary>
        private void listBoxBenutzer_EditElement(object sender, RoutedEventArgs e)
        {
            if (tiBenutzer.IsNotReadOnly)
                EditBenutzer();
        }

        #endregion
    }
}
