/*
 * Lets the user view and set a start date (Ab) for each coupon of one Aktion, then stores those
 * dates as CouponInitial entities. On load, coupons from the coupon business object are filtered
 * to the given Aktion number and to those with a DatendienstGuid. Each coupon is paired with its
 * stored CouponInitial by that Guid, or with a new one. The rows are shown in lvCoupons, where
 * dates can be set per row, for all rows or for checked rows, and each date is checked with the
 * coupon's DatumGueltig. OK adds new entries to the coupon context, saves, and logs every changed
 * date; closing the window closes both business objects' connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using DAL;
using BLL;
using SelviLia;
using AIT2CouponingData;
using Ribbon;
using System.Printing;
using System.Windows.Xps;

namespace WelneVio.Dialoge
{
    public partial class CouponInitialdatumPflege : TDialogWindow
    {
        /// <summary>
        /// Its context (en) is the one that new CouponInitial entries are added to and saved
        /// through in btnOK_Click.
        /// </summary>
        private readonly CouponBO coupbo;
        private readonly BelegBO belegbo;
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// Rows bound to lvCoupons; they are built only in TDialogWindow_Loaded, so the button and
        /// key handlers rely on Loaded having run.
        /// </summary>
        private TList<CouponInitial> lstCouponList;
        private int _AktionNr;
        private DateTime? _AktionAb;
        /// <summary>
        /// Carries the focused list item from the Space handler to its delayed refocus callback.
        /// </summary>
        private object _focusedElement;

        public CouponInitialdatumPflege(int AktionNr, DateTime? AktionAb)
        {
            InitializeComponent();

            _AktionNr = AktionNr;
            _AktionAb = AktionAb;

            // Each business object gets its own new entity context from DT.GetNewEntities.
            coupbo = BusinessObjectFactory.CreateCouponBO(DT.GetNewEntities());
            belegbo = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "CouponInitialdatumPflege");

            this.Closed += new EventHandler(CouponInitialdatumPflege_Closed);
        }

        void CouponInitialdatumPflege_Closed(object sender, EventArgs e)
        {
            coupbo.CloseConnection();
            belegbo.CloseConnection();
        }


        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cutoff is today plus the offset minus one day: an offset of 0 gives
                // yesterday, an offset of 3 gives today plus two days.
                List<Coupon> coupons = coupbo.GetCouponsAbrechnung(DateTime.Today.AddDays(BelegBO.GetTageOffset(PermissionManager.GetPermissionBridalinSuperuser()) - 1), false).ToList();

                // Loads each coupon's Aktion reference so that the filter on the next line can
                // read n.Aktion.
                coupons.ForEach(n => n.AktionReference.EnsureLoad());
                coupons = coupons.Where(n => n.Aktion != null && n.Aktion.AktionNr == _AktionNr).ToList();

                List<CouponInitial> lstCI = coupbo.GetCouponInitial();

                // Coupons without a Guid are dropped, because matching and creating new rows both
                // use DatendienstGuid.Value.
                coupons = coupons.Where(n => n.DatendienstGuid != null).ToList();
                lstCI.ForEach(n => n.Coupon = coupons.FirstOrDefault(f => f.DatendienstGuid == n.Coupon_DatendienstGuid));
                // Prev_Ab keeps the stored date so that btnOK_Click logs only the dates that
                // changed.
                lstCI.ForEach(n => n.Prev_Ab = n.Ab);

                // Builds one row per remaining coupon; for example, 3 coupons of which 1 has a
                // stored entry give 1 existing entry and 2 new ones.
                lstCouponList = new TList<CouponInitial>(coupons.Select(s =>
                {
                    CouponInitial ci = lstCI.FirstOrDefault(n => n.Coupon_DatendienstGuid == s.DatendienstGuid);
                    if (ci == null)
                    {
                        // New entries stay detached until btnOK_Click adds them to the context.
                        ci = new CouponInitial();
                        ci.Coupon_DatendienstGuid = s.DatendienstGuid.Value;
                        ci.Coupon = s;
                    }

                    return ci;
                }).ToList());

                // IsReadOnly is copied into the rows only here, so it must be set before the
                // window loads.
                lstCouponList.ForEach(n => n.IsReadOnly = IsReadOnly);

                lstCouponList.ForEach(n => n.AktionAb = _AktionAb);

                lvCoupons.ItemsSource = lstCouponList;

                // Header press and release are paired: the rows toggle only when the mouse is
                // released at the exact point where it was pressed.
                this.tgvCheckColumn.ColumnHeader.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ColumnHeader_PreviewMouseLeftButtonDown);
                this.tgvCheckColumn.ColumnHeader.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ColumnHeader_PreviewMouseLeftButtonUp);

                btnOK.IsEnabled = !IsReadOnly;
                btnDatumMarkierteUebernehmen.IsEnabled = !IsReadOnly;
                btnDatumUebernehmen.IsEnabled = !IsReadOnly;

                lvCoupons.Focus();
            }
            catch (Exception ex)
            {
                // On any load error the full exception text is shown and the dialog closes.
                TMessageBox.Show("Bei der Abfrage der Coupons ist ein Fehler aufgetreten.\r\nDetails: \r\n" + ex.ToString(),
                    "Fehler bei der Abfrage der Coupons", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
            }

            // Runs on both the success and the error path.
            this.gridRoot.LayoutTransform = this.LayoutTransform;
            this.ResizeMode = ResizeMode.CanResize;
        }

        private void ColumnHeader_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.GetPosition(this) == pos)
            {
                // Inverts each row's check on its own rather than setting all of them; for
                // example, 2 checked rows out of 5 become 3 checked.
                lstCouponList.ForEach(n => n.IsSelected = !n.IsSelected);
                lvCoupons.Items.Refresh();
                SetOKButtonEnabled();
            }
        }

        private void lvCoupons_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space toggles the check of every selected row, except while typing in the search box
            // or a TTextBox, where a space is text.
            if (e.Key == Key.Space && !lvCoupons.IsSearchTextBoxFocused() && !(e.KeyboardDevice.FocusedElement is TTextBox))
            {
                lvCoupons.SelectedItems.OfType<CouponInitial>().ToList().ForEach(n => n.IsSelected = !n.IsSelected);
                _focusedElement = lvCoupons.FocusedItem;
                SetOKButtonEnabled();
                // Focus is restored on a background thread that waits 100 ms and then hands the
                // work to the UI thread through Dispatcher.Invoke, because UI elements may only be
                // touched on that thread.
                Thread t = new Thread(delegate(object a)
                {
                    Thread.Sleep(100);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        TListViewItem lviFoc = _focusedElement as TListViewItem;
                        // If FocusedItem is not a row container, it is treated as a data item and
                        // its container is looked up.
                        if (lviFoc == null && lvCoupons.SelectedItem != null)
                            lviFoc = lvCoupons.ItemContainerGenerator.ContainerFromItem(_focusedElement) as TListViewItem;

                        if (lviFoc != null)
                            lviFoc.Focus();
                    }));
                });

                t.Start();

                // Marking the key as handled keeps Space from also reaching the list's own key
                // handling.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Press position for the header click test in ColumnHeader_PreviewMouseLeftButtonUp.
        /// </summary>
        Point pos = new Point(0.0, 0.0);

        private void ColumnHeader_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pos = e.GetPosition(this);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetOKButtonEnabled();
        }

        private void SetOKButtonEnabled()
        {
            btnOK.IsEnabled = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // In read-only mode OK only closes the dialog with DialogResult false and saves
            // nothing.
            if (IsReadOnly)
            {
                this.DialogResult = false;
                this.Close();
                return;
            }
            // Collects rows whose date lies outside the coupon's validity; a null date is allowed
            // and means the date was cleared.
            List<CouponInitial> ciInvalid = lstCouponList.Where(n => n.Ab != null && !n.Coupon.DatumGueltig(n.Ab.Value)).ToList();
            if (ciInvalid.Any())
            {
                ciInvalid.ForEach(n => n.AbForeground = Brushes.Black);
                ciInvalid.ForEach(n => n.AbForeground = Brushes.Red);

                TMessageBox.Show("Das Datum befindet sich bei mindestens einem Coupon nicht innerhalb des Gültigkeitszeitraums!", MessageBoxImage.Error);
                lvCoupons.Focus();
                // Returns without saving, so the dialog stays open for correction.
                return;
            }

            try
            {
                // Shows the busy cursor while saving and logging.
                using (new CursorManager(this, true))
                {
                    // Only detached entries, which are the ones created in Loaded, are added
                    // before the save.
                    lstCouponList.Where(n => n.EntityState == System.Data.EntityState.Detached).ToList().ForEach(n => coupbo.en.AddToCouponInitial(n));
                    coupbo.en.SaveChanges();

                    // Logs only rows whose date differs from Prev_Ab; for example, Prev_Ab null
                    // and Ab 01.03. logs the full timestamp, while a cleared date logs "[leer]".
                    foreach (CouponInitial ci in lstCouponList)
                    {
                        if (ci.Coupon != null && ci.Prev_Ab != ci.Ab)
                        {
                            if (ci.Ab != null)
                                BLL.Utils.LogWithNewEntities("Initialdatum für Coupon \"" + ci.Coupon.Bezeichnung + "\" gesetzt: " +
                                    ci.Ab.Value.ToString("dd.MM.yyyy HH:mm:ss"), 72);
                            else
                                BLL.Utils.LogWithNewEntities("Initialdatum für Coupon \"" + ci.Coupon.Bezeichnung + "\" gesetzt: [leer]", 72);
                        }
                    }
                }

                // Reached only after saving and logging succeed; on an exception the message is
                // shown and the dialog stays open.
                this.Close();
            }
            catch (Exception ex)
            {
                TMessageBox.Show("Fehler: \r\n" + ex.ToString());
            }
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Applies the entered date to every row, whatever its check state.
        /// </summary>
        private void btnDatumUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            // Null means the input box was cancelled; nothing changes, but the list is still
            // refreshed and focused.
            string strDatum = GetDate();
            if (strDatum != null)
            {
                DateTime? dtDatum;
                DateTime dt;
                // An empty or unparseable entry becomes null, which clears Ab on every row without
                // a validity check.
                if (DateTime.TryParse(strDatum, out dt))
                    dtDatum = dt;
                else
                    dtDatum = null;

                List<CouponInitial> lstSelected = lstCouponList.ToList();
                // Rows whose coupon rejects the date through DatumGueltig keep their old Ab.
                List<CouponInitial> lstFiltered = lstSelected.Where(n => dtDatum == null || n.Coupon.DatumGueltig(dtDatum.Value)).ToList();
                
                lstFiltered.ForEach(n => n.Ab = dtDatum);

                // For example, with 5 rows of which 4 accept the date, those 4 are updated and the
                // warning is shown.
                if (lstSelected.Count != lstFiltered.Count)
                    TMessageBox.Show("Das Datum wurde nicht für alle selektierten Coupons übernommen. Es muss innerhalb des Gültigkeitszeitraums des jeweiligen Coupons liegen.", MessageBoxImage.Warning);
            }

            lvCoupons.Items.Refresh();
            lvCoupons.Focus();
        }

        private string GetDate()
        {
            // The input is prefilled with today's date in dd.MM.yyyy form.
            InputBox ib = new InputBox("Datum eingeben", "Bitte geben Sie ein Datum ein", ValueType.DateNullable, DateTime.Now.ToString("dd.MM.yyyy"),
                "imgKalender", "Beginndatum der Abrechnung:");

            ib.Owner = this;
            ib.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            if (ib.ShowDialog() == true)
            {
                // A confirmed box with no result yields "", which TryParse rejects, so callers
                // clear the date; null is kept for a cancelled box.
                return ib.Result ?? "";
            }

            return null;
        }

        /// <summary>
        /// Works like btnDatumUebernehmen_Click, but only on checked rows, and it needs at least
        /// one of them.
        /// </summary>
        private void btnDatumMarkierteUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            //Markierte Coupons prüfen
            if (lstCouponList.Count(n => n.IsSelected) == 0)
            {
                TMessageBox.Show("Bitte wählen Sie mindestens einen Coupon via Checkbox oder Leertaste aus!");
                lvCoupons.Focus();
                return;
            }

            string strDatum = GetDate();

            if (strDatum != null)
            {
                DateTime? dtDatum;
                DateTime dt;
                if (DateTime.TryParse(strDatum, out dt))
                    dtDatum = dt;
                else
                    dtDatum = null;

                // IsSelected is the row's check flag, not the ListView selection.
                List<CouponInitial> lstSelected = lstCouponList.Where(n => n.IsSelected).ToList();
                List<CouponInitial> lstFiltered = lstSelected.Where(n => dtDatum == null || n.Coupon.DatumGueltig(dtDatum.Value)).ToList();
                
                lstFiltered.ForEach(n => n.Ab = dtDatum);

                if (lstSelected.Count != lstFiltered.Count)
                    TMessageBox.Show("Das Datum wurde nicht für alle selektierten Coupons übernommen. Es muss innerhalb des Gültigkeitszeitraums der Coupons liegen.", MessageBoxImage.Warning);
            }

            lvCoupons.Items.Refresh();
            lvCoupons.Focus();
        }

        private void TTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Focus navigation runs first; then the date colour is reset from the row's current Ab
            // on each key press.
            MoveFocusGeneral(sender, e, lvCoupons);
            CouponInitial ci = (sender as FrameworkElement).DataContext as CouponInitial;
            if (ci != null)
            {
                // An empty date counts as valid and is shown in black.
                if (ci.Ab == null || ci.Coupon.DatumGueltig(ci.Ab.Value))
                    ci.AbForeground = Brushes.Black;
                else
                    ci.AbForeground = Brushes.Red;
            }
        }

        /// <summary>
        /// Tab and Enter move focus through a row's controls in the order of their numeric Tag, and
        /// across rows at either end; Shift reverses the direction.
        /// </summary>
        private void MoveFocusGeneral(object sender, KeyEventArgs e, TListView lstSource)
        {
            if (e.Key == Key.Tab || e.Key == Key.Enter || e.Key==Key.Return)
            {
                // Controls that are disabled or have no Tag are skipped; a Tag must be a string
                // holding an integer, or int.Parse throws.
                List<FrameworkElement> lstControls =
                    (from n in Helper.FindVisualChildren<FrameworkElement>(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext)) where n.Tag != null && n.IsEnabled orderby int.Parse((string)n.Tag) select n).ToList();

                // For example, with controls tagged 1, 2 and 3 and the sender tagged 2, the index
                // 1 becomes 0 with Shift and 2 without it.
                int newIndex = lstControls.IndexOf(sender as FrameworkElement);
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift) //Rückwärts
                    newIndex--;
                else
                    newIndex++;

                // Moving back past the first control goes to the last control of the previous row;
                // in the first row focus moves to btnAbbrechen.
                if (newIndex < 0)
                {
                    //Element in der vorherigen Zeile

                    newIndex = 0;

                    int iIndex = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));
                    if (iIndex - 1 >= 0)
                    {
                        DependencyObject prevRow = lstSource.ItemContainerGenerator.ContainerFromIndex(iIndex - 1);
                        // ContainerFromIndex returns null for a row that has no generated
                        // container, and that gives an empty list.
                        List<FrameworkElement> lstPrevControls = prevRow == null ? new List<FrameworkElement>() :
                        (from n in Helper.FindVisualChildren<FrameworkElement>(prevRow) where n.Tag != null && n.IsEnabled && (n is TextBox || n is CheckBox) orderby int.Parse((string)n.Tag) select n).ToList();

                        if (lstPrevControls.Any())
                        {
                            lstPrevControls.LastOrDefault().Focus();
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        e.Handled = true;
                        btnAbbrechen.Focus();
                        return;
                    }
                }

                else if (newIndex >= lstControls.Count)
                {
                    //Element in der nächsten Zeile

                    newIndex = 0;

                    int iIndex = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));
                    // In the last row the method returns without setting Handled, so the key keeps
                    // its default behaviour.
                    if (iIndex + 1 < lstSource.Items.Count)
                    {
                        DependencyObject nextRow = lstSource.ItemContainerGenerator.ContainerFromIndex(iIndex + 1);
                        List<FrameworkElement> lstNextControls = nextRow == null ? new List<FrameworkElement>() :
                        (from n in Helper.FindVisualChildren<FrameworkElement>(nextRow) where n.Tag != null && n.IsEnabled && (n is TextBox || n is CheckBox) orderby int.Parse((string)n.Tag) select n).ToList();

                        if (lstNextControls.Any())
                        {
                            lstNextControls.FirstOrDefault().Focus();
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                }

                // Reached also when the neighbouring row has no container or no focusable control,
                // after newIndex has been reset to 0.
                lstControls[newIndex].Focus();
                e.Handled = true;
            }
        }

        private void lvCoupons_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to its ListViewItem; clicks
            // outside any row find none and do nothing.
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while (dep != null && !(dep is ListViewItem))
                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);

            ListViewItem lvPapContainer = dep as ListViewItem;

            // A double-click on a row toggles that row's check.
            if (lvPapContainer != null && lvPapContainer.Content is CouponInitial)
            {
                (lvPapContainer.Content as CouponInitial).IsSelected = !(lvPapContainer.Content as CouponInitial).IsSelected;
                SetOKButtonEnabled();
            }
        }
    }
}
