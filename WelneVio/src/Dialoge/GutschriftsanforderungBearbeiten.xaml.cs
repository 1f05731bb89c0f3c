/*
 * Shows a dialog for creating or editing a credit request (Beleg) whose rows are positions, each
 * tied to a coupon. There are two entry points: one builds the positions from a coupon list, the
 * other takes an existing Beleg, and both run GeneralInit to hook window events and keep the total
 * current. On load a barcode scanner is attached according to the connection mode. Scans arriving
 * in TWndProc and keys typed into txtBarcode both reach DoProcess, which restarts a timer whose
 * handler finds the matching position and moves focus to its row. OK saves through the entity
 * context, cancel asks first and rejects pending changes in add mode, and _bEnded keeps either
 * from running twice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using AIT2CouponingData;
using System.Windows.Input;
using System.Windows.Interop;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using BLL;
using DAL;
using System.Linq;
using SelviLia;
using Ribbon;
using System.Data.Objects.DataClasses;


namespace WelneVio.Dialoge
{
    public partial class GutschriftsanforderungBearbeiten : TDialogWindow
    {
        /// <summary>
        /// Compared with wparam in TWndProc: values 3 and 17 are processed as scans, while 4 is not
        /// checked there.
        /// </summary>
        static public readonly int COMSVR_SCANRECEIVED_NOTIFICATION = 3;
        static public readonly int COMSVR_KEYBOARDSCANNER_STATUSUPDATE_NOTIFICATION = 4;
        static public readonly int COMSVR_USBSCANRECEIVED_NOTIFICATION = 17;

        /// <summary>
        /// Handles and the BarcodeComm instance are static and shared by every instance of the
        /// dialog; for JALVORA/Standalone _comm is created once and reused, while the LANBETO
        /// branch replaces it on each load.
        /// </summary>
        static public IntPtr _pUSBScannerHandle = IntPtr.Zero;
        static public IntPtr _pScannerKeyboardHandle = IntPtr.Zero;
        static public IntPtr _pScannerCOMHandle = IntPtr.Zero;
        static public BarcodeComm _comm = null;

        /// <summary>
        /// Delegates handed to BarcodeComm so its messages and errors are written through
        /// ExceptionLog.
        /// </summary>
        static public BarcodeComm.dlgSchreibeFehler _dlgSchreibeFehler = new BarcodeComm.dlgSchreibeFehler(ExceptionLog.SchreibeFehler);
        static public BarcodeComm.dlgSchreibeFehlerEx _dlgSchreibeFehlerEx = new BarcodeComm.dlgSchreibeFehlerEx(ExceptionLog.SchreibeFehler);
        static public BarcodeComm.dlgSchreibeMessage _dlgSchreibeMessage = new BarcodeComm.dlgSchreibeMessage(ExceptionLog.SchreibeMessage);

        private readonly CouponBO coupbo;
        private readonly BelegBO belegbo;
        /// <summary>
        /// Stays -1 unless the add-mode constructor sets it; read only when btnOK_Click creates the
        /// new Beleg.
        /// </summary>
        private int _AktionNr = -1;
        private DateTime? _AktionAb = null;
        /// <summary>
        /// Decides whether OK creates a new Beleg or saves the existing one, and whether a
        /// confirmed cancel rejects the context's changes.
        /// </summary>
        private bool _IsAddNewMode = false;
        /// <summary>
        /// Rows bound to lvCoupons; the total and the barcode lookup both run over this list.
        /// </summary>
        private TList<Position> lstPositionen = new TList<Position>();
        private Beleg _belegBearbeitung;
        /// <summary>
        /// Set by OK or a confirmed cancel, so the Closing event that follows allows the close
        /// without asking again and a second OK returns at once.
        /// </summary>
        private bool _bEnded = false;
        /// <summary>
        /// Captured on Loaded for attaching the AIT2 scanner and reset to zero after detaching, so
        /// Closed detaches only once.
        /// </summary>
        private IntPtr _hWindow = IntPtr.Zero;

        /// <summary>
        /// Add mode: the header comes from the Aktion of the first coupon, so lstCoupons needs at
        /// least one entry, and the positions are produced by belegbo from the coupons.
        /// </summary>
        public GutschriftsanforderungBearbeiten(int AktionNr, List<Coupon> lstCoupons, DateTime? AktionAb, CouponBO coupbo, BelegBO belegbo)
        {
            InitializeComponent();

            _IsAddNewMode = true;
            _AktionNr = AktionNr;
            _AktionAb = AktionAb;

            Aktion a = lstCoupons.FirstOrDefault().Aktion;
            topAbrechnungszeitraum.Text = a.Bezeichnung + ", Abrechnungszeitraum vom "
                + a.VonAbrechnungAktuell.ToDateString() + " bis " + a.BisAbrechnungAktuell.ToDateString();
            topAbwickler.Text = "Abwickler: " + a.Abwickler.Bezeichnung;

            this.coupbo = coupbo;
            this.belegbo = belegbo;
            lstPositionen = new TList<Position>(belegbo.GetPositionenFromCoupon(lstCoupons));
            GeneralInit(belegbo);
        } 

        /// <summary>
        /// Shared setup for both constructors: loads references of positions already known to the
        /// context, hooks window events, subscribes each position to the total and shows the
        /// initial sum.
        /// </summary>
        private void GeneralInit(BelegBO belegbo)
        {
            foreach (Position p in lstPositionen)
            {
                // Only Modified or Unchanged entities get their coupon, coupon codes and initiator
                // loaded; positions in any other state are left as they are.
                if (p.EntityState == System.Data.EntityState.Modified ||
                    p.EntityState == System.Data.EntityState.Unchanged)
                {
                    p.CouponReference.EnsureLoad();
                    p.Coupon.CouponCode.EnsureLoad();
                    p.InitiatorReference.EnsureLoad();
                }
            }

            Closed += new EventHandler(CouponInitialdatumPflege_Closed);
            PreviewKeyDown += new KeyEventHandler(Dialog_PreviewKeyDown);
            Closing += new System.ComponentModel.CancelEventHandler(Dialog_Closing);

            // Subscribes only the positions in the list at this point; DoSum then reacts to their
            // Verrechnungswert changes.
            lstPositionen.ForEach(n => n.PropertyChanged += new PropertyChangedEventHandler(DoSum));

            // Container regeneration can leave focus on the list itself; both handlers then move
            // it back into the selected row's text box.
            lvCoupons.ItemContainerGenerator.ItemsChanged += new System.Windows.Controls.Primitives.ItemsChangedEventHandler(ItemContainerGenerator_ItemsChanged);
            lvCoupons.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);

            DoSumImpl();
        }
        
        /// <summary>
        /// Closing from the title bar runs the same confirmation as the cancel button, and the
        /// close goes ahead only if AbbrechenImpl returns true; with cancel disabled, closing is
        /// always refused.
        /// </summary>
        void Dialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (btnAbbrechen.IsEnabled)
                e.Cancel = !AbbrechenImpl();
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Escape acts as cancel when that button is enabled and is marked handled either way.
        /// </summary>
        void Dialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (btnAbbrechen.IsEnabled)
                    btnAbbrechen_Click(null, null);
                e.Handled = true;
            }
        }

        public Beleg BelegBearbeitung
        {
            get { return _belegBearbeitung; }
            set { _belegBearbeitung = value; }
        }

        /// <summary>
        /// Edit mode: the period shown is the DatumVon/DatumBis of the Beleg's first position
        /// rather than the Aktion's current billing period.
        /// </summary>
        public GutschriftsanforderungBearbeiten(Beleg b)
        {
            InitializeComponent();

            _IsAddNewMode = false;
            this.BelegBearbeitung = b;

            Aktion a = b.Aktion;
            topAbrechnungszeitraum.Text = a.Bezeichnung + ", Abrechnungszeitraum vom "
                + b.Position.First().DatumVon.ToDateString() + " bis " + b.Position.First().DatumBis.ToDateString();
            topAbwickler.Text = "Abwickler: " + a.Abwickler.Bezeichnung;
            b.Position.EnsureLoad();
            // The rows are a new list over the Beleg's Position collection.
            lstPositionen = new TList<Position>(b.Position);

            GeneralInit(belegbo);
        }

        /// <summary>
        /// Only changes to Verrechnungswert recompute the total; other property changes are
        /// ignored.
        /// </summary>
        private void DoSum(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Verrechnungswert")
            {
                DoSumImpl();
            }
        }

        /// <summary>
        /// Sums Verrechnungswert over all positions with two decimals, e.g. 12.5 and 3 give
        /// "15.50", using the current culture's decimal separator.
        /// </summary>
        private void DoSumImpl()
        {
            txtSumme.Text = "Summe der Gutschriftsanforderung: " + 
                lstPositionen.Sum(n => n.Verrechnungswert).ToString("0.00") + " €";
        }

        #region Allgemeines

        private void CouponInitialdatumPflege_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Registers the window as barcode receiver, binds the rows, takes the window handle and
        /// then attaches a scanner according to WaWiConnectionManager's mode.
        /// </summary>
        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TDialogWindow.AddBarcodeReceiver(this);
            lvCoupons.ChildTemplate = (ControlTemplate)TryFindResource("ListViewGSAnfTemplate");
            lvCoupons.ItemsSource = lstPositionen;

            WindowInteropHelper helper = new WindowInteropHelper(this);
            _hWindow = helper.Handle;

            // JALVORA and Standalone use the AIT2 scanner via the USB handle; if initialising it
            // fails, the status line shows a keyboard fallback in grey.
            if (WaWiConnectionManager.GetMode(true, true) == WaWiConnectionType.JALVORA ||
                WaWiConnectionManager.GetMode(true, true) == WaWiConnectionType.Standalone)
            {
                if (_comm == null)
                {
                    _comm = new BarcodeComm();
                    _comm.Init(_dlgSchreibeMessage, _dlgSchreibeFehler, _dlgSchreibeFehlerEx, false);
                }
                // Needs _hWindow, which exists only once the window is loaded, which is why this
                // runs here and not in a constructor.
                if (!_comm.InitAIT2BarcodeScanner(_dlgSchreibeMessage, _dlgSchreibeFehler, ref _pUSBScannerHandle, _hWindow, Dispatcher, txtStatusBarcodeScanner))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (WaWiConnectionManager.GetMode(true, true) == WaWiConnectionType.JALVORA)
                            txtStatusBarcodeScanner.Text = "Barcodescanner: JALVORA, Tastatur-Fallback";
                        else
                            txtStatusBarcodeScanner.Text = "Barcodescanner: Tastatur";
                        txtStatusBarcodeScanner.Foreground = Brushes.Gray;
                    }));
                }
            }
            else if (WaWiConnectionManager.GetMode(true, true) == WaWiConnectionType.LANBETO)
            {
                // LANBETO builds a fresh BarcodeComm and attaches the AIT1 scanner over a
                // connection that is disposed when the using block ends.
                using (AIT1Connection connection = new AIT1Connection())
                {
                    _comm = new BarcodeComm();
                    _comm.Init(_dlgSchreibeMessage, _dlgSchreibeFehler, _dlgSchreibeFehlerEx, true);
                    _comm.InitAIT1BarcodeScanner(connection, _dlgSchreibeMessage, _dlgSchreibeFehler, _dlgSchreibeFehlerEx, ref _pScannerKeyboardHandle, ref _pScannerCOMHandle, Dispatcher, txtStatusBarcodeScanner);
                }
            }
            else
            {
                // Any other mode attaches no scanner and only updates the status line.
                Dispatcher.Invoke(new Action(() =>
                {
                    txtStatusBarcodeScanner.Text = "Barcodescanner: LANBETO, Tastatur";
                    txtStatusBarcodeScanner.Foreground = Brushes.Gray;
                }));
            }

            // Focus moves to txtBarcode 250 ms later from a background thread, marshalled back
            // through Dispatcher.Invoke because UI elements may only be touched on the dispatcher
            // thread.
            Thread focusThread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(250);
                Dispatcher.Invoke(new Action(() =>
                {
                    txtBarcode.Focus();
                }));
            }));
            focusThread.Start();

            // Applies the window's LayoutTransform to the root grid and lets the user resize.
            gridRoot.LayoutTransform = LayoutTransform;
            ResizeMode = ResizeMode.CanResize;
        }

        /// <summary>
        /// Only JALVORA/Standalone detach a scanner here; handles from the LANBETO branch are not
        /// touched.
        /// </summary>
        private void TDialogWindow_Closed(object sender, EventArgs e)
        {
            if (WaWiConnectionManager.GetMode(true, true) == WaWiConnectionType.JALVORA ||
                WaWiConnectionManager.GetMode(true, true) == WaWiConnectionType.Standalone)
            {
                if (_hWindow != IntPtr.Zero)
                {
                    _comm.DetachAIT2BarcodeScanner(_dlgSchreibeMessage, _dlgSchreibeFehler, ref _pUSBScannerHandle, _hWindow);
                    _hWindow = IntPtr.Zero;
                }
            }
        }
        #endregion

        #region Barcode-Scanner
        /// <summary>
        /// Window message hook: only message 0x1788 with wparam 3 or 17 is processed as a scan;
        /// every path returns zero and leaves handled unchanged.
        /// </summary>
        public override IntPtr TWndProc(System.IntPtr hWnd, int msg, System.IntPtr wparam, System.IntPtr lparam, ref bool handled)
        {
            IntPtr intPtr = IntPtr.Zero;

            if (msg == 0x1788)   // COMSVR_ scan received notification
            {
                if ((int)wparam == COMSVR_SCANRECEIVED_NOTIFICATION || (int)wparam == COMSVR_USBSCANRECEIVED_NOTIFICATION)     // scan received
                {
                    if (lparam != IntPtr.Zero && SelviLia.ControlHelper.IsApplicationActive()) // wenn Pointer übergeben und die App aktiv ist
                    {
                        string barcodeResult = "";

                        // wparam 3 marshals lparam as NotificationData, 17 as
                        // USBScanNotificationData; both supply the scanned text in pData.
                        if ((int)wparam == COMSVR_SCANRECEIVED_NOTIFICATION)
                        {
                            BarcodeComm.NotificationData notificationData = (BarcodeComm.NotificationData)Marshal.PtrToStructure(lparam, typeof(BarcodeComm.NotificationData));
                            barcodeResult = notificationData.pData;
                        }
                        else
                        {
                            BarcodeComm.USBScanNotificationData notificationData = (BarcodeComm.USBScanNotificationData)Marshal.PtrToStructure(lparam, typeof(BarcodeComm.USBScanNotificationData));
                            barcodeResult = notificationData.pData;
                        }
                        ExceptionLog.SchreibeMessage("SGVigCheck.ComSvrReceived", barcodeResult);

                        // Removes surrounding whitespace and line breaks and uppercases, e.g. "
                        // ab12\r\n" becomes "AB12".
                        barcodeResult = barcodeResult.Trim().Trim(new char[] { '\r', '\n' });
                        barcodeResult = barcodeResult.ToUpper();
                        // Writing the scan into txtBarcode and calling DoProcess sends scans
                        // through the same delayed lookup as typed input.
                        txtBarcode.Text = barcodeResult;
                        txtBarcode.SelectionStart = txtBarcode.Text.Length;
                        txtBarcode.SelectionLength = 0;
                        DoProcess();
                    }
                }
                return intPtr;
            }
            else
            {
                return intPtr;
            }
        }

        #endregion

        #region Dialog
        private void SetOKButtonEnabled()
        {
            btnOK.IsEnabled = true;
        }

        /// <summary>
        /// Add mode creates the Beleg from the positions, the Aktion number and the current time,
        /// sets bit 1 of Flag and saves; edit mode saves the existing Beleg as below.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (_bEnded)
                return;

            if (_IsAddNewMode)
            {
                _belegBearbeitung = belegbo.CreateBeleg(lstPositionen, _AktionNr, DateTime.Now);
                _belegBearbeitung.Flag |= 1;
                _belegBearbeitung.GetContext().SaveChanges();
            }
            else
            {
                // ReorgFlag is saved as true before CalcSumme and reset afterwards, each step with
                // its own SaveChanges, with bit 2 of Flag set in between.
                BelegBearbeitung.ReorgFlag = true;
                BelegBearbeitung.GetContext().SaveChanges();
                BelegBearbeitung.CalcSumme();
                _belegBearbeitung.Flag |= 2;
                BelegBearbeitung.GetContext().SaveChanges();
                BelegBearbeitung.ReorgFlag = false;
                BelegBearbeitung.GetContext().SaveChanges();
            }

            // _bEnded is set before DialogResult because assigning DialogResult closes the window,
            // and the resulting Closing must pass through AbbrechenImpl without a prompt.
            _bEnded = true;
            DialogResult = true;
        }

        /// <summary>
        /// The return value is not needed here because AbbrechenImpl closes the window itself.
        /// </summary>
        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            AbbrechenImpl();
        }

        /// <summary>
        /// returns true if close can be executed
        /// </summary>
        private bool AbbrechenImpl()
        {
            // After OK or an earlier confirmed cancel, closing is allowed with no prompt.
            if (_bEnded)
                return true;

            // No is the default answer; choosing it keeps the dialog open and returns false so
            // Closing is cancelled.
            if (TMessageBox.ShowWarning("ACHTUNG: Möchten Sie den Dialog schließen und die Änderungen verwerfen?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxResult.No) ==
                MessageBoxResult.No)
                return false;

            _bEnded = true;

            // gets here when cancel is clicked
            if (_IsAddNewMode)
            {
                // Only add mode rejects the pending changes of belegbo's context; edit mode
                // rejects nothing here.
                BLL.DT.RejectChanges((AIT2COUPEntities)belegbo.en);
            }

            DialogResult = false;
            TryClose();

            return true;
        }
        #endregion

        #region Focus und tab-Handling für TextBox und DataGrid
        /// <summary>
        /// Filters input in the row text boxes; if a one-character scanner prefix has been learned
        /// and exactly that text arrives, focus jumps to txtBarcode and the filter is skipped.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (_prefix.Length > 0 && _prefix == e.Text)
            {
                txtBarcode.Focus();
                return;
            }

            TextBox tb = sender as TextBox;
            // Builds the text as it would read after the input: the selection is removed and the
            // new text inserted at the caret, e.g. "123" with "2" selected plus "9" gives "193".
            string stEnteredText = tb.Text;
            if (tb.SelectionLength > 0)
                stEnteredText = tb.Text.Substring(0, tb.SelectionStart) + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);
            string newControlText = "";

            newControlText = stEnteredText.Insert(tb.SelectionStart, e.Text);

            // Accepts only digits plus one leading minus: "-12" passes, "1-2", "--1" and "1.5" are
            // blocked by marking the event handled.
            if (!newControlText.ToCharArray().All(c =>
            {
                if (!Char.IsNumber(c))
                {
                    if (c == '-' && newControlText.ToCharArray().Count(n => n == '-') == 1 && newControlText.StartsWith("-"))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return true;
            }))
            {
                e.Handled = true;
            }
        }

        private void TTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveFocusGeneral(sender, e, lvCoupons);
        }

        /// <summary>
        /// Handles Tab, Return, PageUp (Prior) and PageDown (Next) in row controls; other keys pass
        /// through unchanged.
        /// </summary>
        private void MoveFocusGeneral(object sender, KeyEventArgs e, TListView lstSource)
        {
            Key key = e.Key;
            if (e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Prior || e.Key == Key.Next)
            {
                // Right after a barcode hit the first navigation key returns to txtBarcode with
                // its text selected.
                if (bFocusFromBarcode)
                {
                    bFocusFromBarcode = false;
                    txtBarcode.SelectAll();
                    txtBarcode.Focus();
                    return;
                }

                // Page size defaults to 3 and is replaced by the scroll viewer's viewport height,
                // truncated to an int.
                int lstBoxSize = 3;
                ScrollViewer scvFindcoupon = Helper.FindVisualChild<ScrollViewer>(lstSource);
                if (scvFindcoupon != null)
                    lstBoxSize = (int)scvFindcoupon.ViewportHeight;

                // Enabled controls of the current row that carry a Tag, ordered by Tag parsed as
                // an integer, so every such Tag must be an integer string.
                List<FrameworkElement> lstSorted = Helper.FindVisualChildren<FrameworkElement>(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext))
                    .Where(n => n.Tag != null && n.IsEnabled).OrderBy(n => Int32.Parse((string)n.Tag)).ToList();

                int curItem = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));
                int fromCurItem = curItem;
                // PageUp shifts curItem one page plus one row back, then one row forward, so the
                // previous-row step below lands a page away: row 7 with page 5 gives 7-6+1=2 and
                // then row 1; row 0 returns without handling the key.
                if (e.Key == Key.Prior)
                {
                    curItem -= lstBoxSize + 1;
                    if (curItem < 0 && fromCurItem > 0)
                        curItem = 0;
                    else if (fromCurItem == 0)
                        return;
                    curItem++;
                    key = Key.Up;
                    scvFindcoupon.ScrollToVerticalOffset(scvFindcoupon.VerticalOffset - lstBoxSize);
                }
                else if (e.Key == Key.Next)
                {
                    // PageDown shifts curItem a page forward and one row back so the next-row step
                    // lands a page away: row 2, page 5 gives 6 and then row 7; from row 8 of 10 it
                    // clamps to 9, then 8, then row 9; the last row returns.
                    curItem += lstBoxSize;
                    if (curItem >= lstSource.Items.Count && fromCurItem + 1 < lstSource.Items.Count)
                        curItem = lstSource.Items.Count - 1;
                    else if (fromCurItem == lstSource.Items.Count - 1)
                        return;
                    curItem--;
                    key = Key.Down;
                    scvFindcoupon.ScrollToVerticalOffset(scvFindcoupon.VerticalOffset + lstBoxSize);
                }

                int iCurrentIndex = lstSorted.IndexOf(sender as FrameworkElement);

                // Shift+Tab, Shift+Return and Up (set for PageUp) step backwards through the row's
                // controls; everything else steps forwards.
                if ((key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.Shift) ||
                    key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Shift ||
                    key == Key.Up || e.Key == Key.Prior)
                {
                    iCurrentIndex--;
                }
                else
                    iCurrentIndex++;
                // Stepping before the first control goes to the previous row, or to txtBarcode
                // when there is none; if that row yields an empty control list, focus falls back
                // to the first control of this row.
                if (iCurrentIndex < 0)
                {
                    iCurrentIndex = 0;
                    int i = curItem;
                    if (i - 1 < 0)
                    {
                        e.Handled = true;
                        txtBarcode.Focus();
                        return;
                    }
                    if (SelectInRow(e, FindElementsOfRow(lstSource, i - 1)))
                        return;
                }
                else if (iCurrentIndex >= lstSorted.Count)
                {
                    iCurrentIndex = 0;
                    int i = curItem;
                    if (i + 1 >= lstSource.Items.Count)
                    {
                        txtBarcode.Focus();
                        return;
                    }
                    if (SelectInRow(e, FindElementsOfRow(lstSource, i + 1)))
                        return;
                }

                // Focuses the chosen control, selects its text and keeps the list's selected item
                // on that row.
                lstSorted[iCurrentIndex].Focus();

                TextBox tb = lstSorted[iCurrentIndex] as TextBox;
                if (tb != null)
                    tb.SelectAll();

                if (lvCoupons.SelectedItem != lstSorted[iCurrentIndex].DataContext)
                {
                    lvCoupons.SelectedItem = lstSorted[iCurrentIndex].DataContext;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns true when the row container is not generated (null), without moving focus; false
        /// for a row without matching controls so the caller falls back; otherwise focuses the
        /// row's last control and selects its item.
        /// </summary>
        private bool SelectInRow(KeyEventArgs e, List<FrameworkElement> lstFE)
        {
            if (lstFE == null)
                return true;

            if (!lstFE.Any())
                return false;

            lstFE.LastOrDefault().Focus();
            TextBox tb = lstFE.LastOrDefault() as TextBox;
            if (tb != null)
                tb.SelectAll();
            e.Handled = true;

            if (lvCoupons.SelectedItem != lstFE.LastOrDefault().DataContext)
            {
                lvCoupons.SelectedItem = lstFE.LastOrDefault().DataContext;
            }

            return true;
        }

        /// <summary>
        /// UpdateLayout runs first so containers for rows just scrolled into view exist; the result
        /// holds enabled TextBox and CheckBox elements with an integer Tag, ordered by it, or null
        /// if the row has no container.
        /// </summary>
        private static List<FrameworkElement> FindElementsOfRow(TListView lstSource, int idx)
        {
            lstSource.UpdateLayout();
            DependencyObject dp = lstSource.ItemContainerGenerator.ContainerFromIndex(idx);
            if (dp != null)
            {
                return Helper.FindVisualChildren<FrameworkElement>(dp).Where(n => n.Tag != null && n.IsEnabled && (n is TextBox || n is CheckBox)).OrderBy(n => Int32.Parse((string)n.Tag)).ToList();
            }
            else
                return null;
        }

        /// <summary>
        /// Return and Tab are swallowed in the barcode box, so they neither move focus nor change
        /// its text.
        /// </summary>
        private void txtBarcode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each key release resets the background to the neutral colour and restarts the delayed
        /// lookup.
        /// </summary>
        private void txtBarcode_KeyUp(object sender, KeyEventArgs e)
        {
            txtBarcode.Background = new SolidColorBrush(Color.FromRgb(0xfe, 0xfd, 0xd1));

            DoProcess();
        }


        /// <summary>
        /// Stop then Start restarts the 500 ms interval, so the lookup runs once, 500 ms after the
        /// last key or scan.
        /// </summary>
        private void DoProcess()
        {
            InitTimer();

            dtCheckVig.Stop();
            dtCheckVig.Start();
        }


        /// <summary>
        /// Creates the three timers on first use, bound to this window's Dispatcher: 500 ms lookup,
        /// 3000 ms select-all after a miss, 250 ms deferred focus; each handler stops its own
        /// timer, so each fires once per start.
        /// </summary>
        private void InitTimer()
        {
            if (dtCheckVig == null)
                dtCheckVig = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 500), DispatcherPriority.Background, new EventHandler(CheckVigTimer_Impl), this.Dispatcher);
            if (dtSelectAll == null)
                dtSelectAll = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 3000), DispatcherPriority.Background, new EventHandler(SelectAllTimer_Impl), this.Dispatcher);
            if (dtSelectTextBox == null)
                dtSelectTextBox = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250), DispatcherPriority.Background, new EventHandler(SelectTextBoxTimer_Impl), this.Dispatcher);
        }

        private DispatcherTimer dtCheckVig;
        private DispatcherTimer dtSelectAll;
        private DispatcherTimer dtSelectTextBox;

        /// <summary>
        /// Matches the uppercased input exactly against each coupon code's CodeToUpper; the first
        /// position in list order wins.
        /// </summary>
        private void CheckVigTimer_Impl(object sender, EventArgs args)
        {
            dtCheckVig.Stop();

            string searchfor = txtBarcode.Text;
            searchfor = searchfor.ToUpper();
            Position pos = null;
            pos = lstPositionen.FirstOrDefault(n => n.Coupon.CouponCode.Any(a => searchfor == a.CodeToUpper()));
            // Without an exact match, input longer than 10 characters is searched for a contained
            // code; e.g. "XABCDEFGHIJK" containing code "ABCDEFGHIJK" splits to "X", which is
            // stored as prefix because only one-character prefixes are kept.
            if (pos == null && searchfor.Length > 10)
            { // prefix überlegen
                pos = lstPositionen.FirstOrDefault(n => n.Coupon.CouponCode.Any(a => a.CodeToUpper() != null && searchfor.Contains(a.CodeToUpper())));
                if (pos != null)
                {
                    string stCode = pos.Coupon.CouponCode.First(a => a.CodeToUpper() != null && searchfor.Contains(a.CodeToUpper())).Code;
                    string stPrefix = searchfor.Split(new string[] { stCode }, StringSplitOptions.RemoveEmptyEntries)[0];
                    if (stPrefix.Length > 0 && stPrefix.Length < 2)
                        _prefix = stPrefix;

                    // The original status text is remembered once, so repeated hits replace the
                    // prefix suffix instead of appending it again.
                    if (_statusBarcodeScanner == "")
                        _statusBarcodeScanner = txtStatusBarcodeScanner.Text;

                    txtStatusBarcodeScanner.Text = _statusBarcodeScanner + ", Prefix: " + _prefix;
                }
            }
            // No match: empty input gets the neutral background; anything else gets the miss
            // background, and its text is selected 3 s later so the next input replaces it.
            if (pos == null)
            {
                if (txtBarcode.Text == "")
                {
                    txtBarcode.Background = new SolidColorBrush(Color.FromRgb(0xfe, 0xfd, 0xd1));
                }
                else
                {
                    txtBarcode.Background = new SolidColorBrush(Color.FromRgb(0xff, 0xd1, 0xd1));

                    InitTimer();
                    dtSelectAll.Start();
                }
            }
            else
            {
                // Hit: clears the box, flags bFocusFromBarcode, scrolls to and selects the
                // position, then focuses its text box through the 250 ms timer.
                txtBarcode.Background = new SolidColorBrush(Color.FromRgb(0xd4, 0xff, 0xd1));

                txtBarcode.SelectAll();

                lvCoupons.Focus();
                txtBarcode.Clear();
                bFocusFromBarcode = true;
                lvCoupons.ScrollIntoView(pos);
                lvCoupons.SelectedItem = pos;
                SetFocusToTextBox();
            }
        }

        /// <summary>
        /// Selects the barcode text only if the box still has focus when the timer fires.
        /// </summary>
        private void SelectAllTimer_Impl(object sender, EventArgs args)
        {
            dtSelectAll.Stop();

            if (txtBarcode.IsFocused)
                txtBarcode.SelectAll();
        }

        /// <summary>
        /// Both generator events re-focus the selected row's text box, but only while the list
        /// itself holds focus.
        /// </summary>
        void ItemContainerGenerator_ItemsChanged(object sender, System.Windows.Controls.Primitives.ItemsChangedEventArgs e)
        {
            if (lvCoupons.IsFocused)
            {
                SetFocusToTextBox();
            }
        }
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (lvCoupons.IsFocused)
            {
                SetFocusToTextBox();
            }
        }

        /// <summary>
        /// Any selection change moves focus into the selected row's text box.
        /// </summary>
        private void lvCoupons_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetFocusToTextBox();
        }

        /// <summary>
        /// Nothing happens without a selection or a generated container; otherwise the first
        /// TextBox in the row's visual tree is focused through dtSelectTextBox, 250 ms later,
        /// unless it already has focus.
        /// </summary>
        private void SetFocusToTextBox()
        {
            if (lvCoupons.SelectedIndex == -1)
                return;
            object obj = lvCoupons.ItemContainerGenerator.ContainerFromIndex(lvCoupons.SelectedIndex);
            if (obj != null)
            {
                TListViewItem tLVI = obj as TListViewItem;
                if (tLVI != null)
                {
                    TextBox tb = Helper.FindVisualChild<TextBox>(tLVI);
                    if (!tb.IsFocused)
                    {
                        _tbToFocus = tb;
                        InitTimer();
                        dtSelectTextBox.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Hands the text box from SetFocusToTextBox to the timer callback that focuses it.
        /// </summary>
        private TextBox _tbToFocus = null;
        /// <summary>
        /// Set by a barcode hit and cleared by the first navigation key in MoveFocusGeneral.
        /// </summary>
        private bool bFocusFromBarcode = false;
        /// <summary>
        /// One-character scanner prefix learned in CheckVigTimer_Impl; while empty, the prefix
        /// check in TextBox_PreviewTextInput never matches.
        /// </summary>
        private string _prefix = "";
        /// <summary>
        /// Status text before a prefix is appended; empty until the first prefix is learned.
        /// </summary>
        private string _statusBarcodeScanner = "";

        private void SelectTextBoxTimer_Impl(object sender, EventArgs args)
        {
            dtSelectTextBox.Stop();
            if (_tbToFocus != null)
            {
                _tbToFocus.Focus();
                _tbToFocus.SelectAll();
            }
        }

        private void txtBarcode_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focusing a control in a row makes that row the list's selected item.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (lvCoupons.SelectedItem != (sender as FrameworkElement).DataContext)
            {
                lvCoupons.SelectedItem = (sender as FrameworkElement).DataContext;
            }
        }

        /// <summary>
        /// A box left empty gets "0" when it loses keyboard focus.
        /// </summary>
        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.Text == "")
                tb.Text = "0";
        }
        /// <summary>
        /// Copy, cut and paste are suppressed here and reported as not executable below, so text
        /// enters the boxes only by typing, which passes the input filter above.
        /// </summary>
        private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void TextBox_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.CanExecute = false;
            }
        }
        #endregion
    }
}
