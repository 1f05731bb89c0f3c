/*
 * Lets the user set, for each promotion (Aktion) found on recently billed coupons, an initial date
 * (`Ab`) and a start receipt number. On load it pairs each promotion that has a data-service GUID
 * with its stored `CouponInitial` record, or with a new unsaved one, and binds that list to
 * `lvAktionen`. Date buttons fill `Ab` from an input box for all rows or for checked rows, and
 * only write dates that are valid for each promotion. A third button opens a separate dialog for
 * one highlighted row. OK checks every date and the start number, adds new records, saves them,
 * logs each changed date and then stores the start number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SelviLia;
using AIT2CouponingData;
using WelneVio;
using BLL;
using DAL;
using Microsoft.Win32;
using Ribbon;

namespace WelneVio.Dialoge
{
    /// <summary>
    /// Interaktionslogik für AktionInitialdatumPflege.xaml
    /// </summary>
    public partial class AktionInitialdatumPflege : TDialogWindow
    {
        /// <summary>
        /// Its entity context owns the `CouponInitial` records: new rows are added to it and all
        /// changes are saved through it in `btnOK_Click`.
        /// </summary>
        private readonly CouponBO coupbo;
        private readonly BelegBO belegbo;

        /// <summary>
        /// Holds one entry per promotion shown and is bound as the list's `ItemsSource`; every
        /// button and handler reads or changes these same objects.
        /// </summary>
        private TList<CouponInitial> lstCouponInitialList;

        /// <summary>
        /// Must be set before the window loads, because `Loaded` copies it to every row and to the
        /// edit controls; when it is true, OK closes without saving.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Mouse position recorded when the check column header is pressed; on release it separates
        /// a click from a drag.
        /// </summary>
        private System.Windows.Point pos = new System.Windows.Point(0, 0);
        public AktionInitialdatumPflege()
        {
            InitializeComponent();
            coupbo = BusinessObjectFactory.CreateCouponBO(DT.GetNewEntities());
            belegbo = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "AktionInitialdatumPflege");
            this.Closed += new EventHandler(AktionInitialdatumPflege_Closed);
        }

        private void AktionInitialdatumPflege_Closed(object sender, EventArgs e)
        {
            coupbo.CloseConnection();
            belegbo.CloseConnection();
        }

        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts at today plus the day offset minus one: with an offset of 0 the query
                // starts yesterday. It loads each coupon's promotion reference, projects to the
                // promotion and drops duplicate `Aktion` instances.
                List<Aktion> aktionen = coupbo.GetCouponsAbrechnung(DateTime.Today.AddDays(BelegBO.GetTageOffset(PermissionManager.GetPermissionBridalinSuperuser()) - 1), false).ToList().Select(n => { n.AktionReference.EnsureLoad(); return n; }).Select(n => n.Aktion).Distinct().ToList();
                // Coupons without a promotion produce null entries here.
                aktionen.RemoveAll(n => n == null);
                List<CouponInitial> lstCI = coupbo.GetCouponInitial();
                // Only promotions with a GUID can be matched to `CouponInitial` records, which are
                // keyed by `Coupon_DatendienstGuid`.
                aktionen = aktionen.Where(n => n.DatendienstGuid.HasValue).ToList();

                lstCI.ForEach(n => n.Aktion = aktionen.FirstOrDefault(f => f.DatendienstGuid == n.Coupon_DatendienstGuid));
                // Snapshot of the stored date, so OK logs only dates the user actually changed.
                lstCI.ForEach(n => n.Prev_Ab = n.Ab);
                // Keeps the order of `aktionen`. If promotion A has a stored record and B has
                // none, the list holds A's record plus a new detached record for B, which OK later
                // adds to the context.
                lstCouponInitialList = new TList<CouponInitial>(aktionen.Select(s => new KeyValuePair<Aktion, CouponInitial>(s, lstCI.FirstOrDefault(n => n.Coupon_DatendienstGuid == s.DatendienstGuid))).Select(n =>
                    {
                        if (n.Value != null)
                            return n.Value;
                        else
                        {
                            var o = new CouponInitial();
                            o.Coupon_DatendienstGuid = n.Key.DatendienstGuid.Value;
                            o.Aktion = n.Key;
                            return o;
                        }
                    }).ToList());
                lstCouponInitialList.ForEach(n => n.IsReadOnly = IsReadOnly);
                lvAktionen.ItemsSource = lstCouponInitialList;
                // Pressing and releasing the mouse at the same spot on the check column header
                // inverts the checks of all rows.
                tgvCheckColumn.ColumnHeader.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ColumnHeader_PreviewMouseLeftButtonDown);
                tgvCheckColumn.ColumnHeader.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ColumnHeader_PreviewMouseLeftButtonUp);
                btnOK.IsEnabled = !IsReadOnly;
                btnDatumMarkierteUebernehmen.IsEnabled = !IsReadOnly;
                btnDatumUebernehmen.IsEnabled = !IsReadOnly;
                txtStartBelegNr.IsReadOnly = IsReadOnly;
                txtStartBelegNr.Text = Fixwerte.Parameter.StartBelegNr.ToString();
                lvAktionen.Focus();
            }
            catch (Exception ex)
            {
                // Any failure while loading shows the full exception text and closes the dialog.
                TMessageBox.Show("Bei der Abfrage der Aktionen ist ein Fehler aufgetreten.\r\nDetails: \r\n" + ex.ToString(), "Fehler bei der Abfrage der Aktionen", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.Close();
            }

            // Also runs after the failure branch has closed the window.
            gridRoot.LayoutTransform = this.LayoutTransform;
            ResizeMode = System.Windows.ResizeMode.CanResize;
        }

        private void ColumnHeader_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var aktpos = e.GetPosition(this);
            if (aktpos == pos)
            {
                // Inverts each row rather than checking all of them: with two of five rows
                // checked, three are checked afterwards.
                lstCouponInitialList.ForEach(n => n.IsSelected = !n.IsSelected);
                lvAktionen.Items.Refresh();
                SetOKButtonEnabled();
            }
        }

        private void lvAktionen_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space toggles the check of highlighted rows, except while typing in the list's
            // search box or in a text box.
            if (e.Key == Key.Space && !lvAktionen.IsSearchTextBoxFocused() && !(e.KeyboardDevice.FocusedElement is TTextBox))
            {
                lvAktionen.SelectedItems.OfType<CouponInitial>().ToList().ForEach(n => n.IsSelected = !n.IsSelected);
                // Remembered in a field so that the delayed delegate below can reach it.
                _focusedElement = lvAktionen.FocusedItem;
                SetOKButtonEnabled();
                // Waits 100 ms on a worker thread and then refocuses the remembered row.
                // `Dispatcher.Invoke` is needed because only the UI thread may touch controls.
                Thread th = new Thread(delegate(object a)
                    {
                        Thread.Sleep(100);
                        base.Dispatcher.Invoke((Action)delegate()
                            {

                                TListViewItem itm = _focusedElement as TListViewItem;
                                // The remembered element may be the data item rather than its
                                // container, so the container is looked up from it.
                                if (itm == null && lvAktionen.SelectedItem != null)
                                    itm = lvAktionen.ItemContainerGenerator.ContainerFromItem(_focusedElement) as TListViewItem;
                                if (itm != null)
                                    itm.Focus();
                            });
                    });
                th.Start();
                e.Handled = true;
            }
        }
        private object _focusedElement;
        private void ColumnHeader_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pos = e.GetPosition(this);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetOKButtonEnabled();
        }

        /// <summary>
        /// Unconditionally enables OK after any change to a check.
        /// </summary>
        private void SetOKButtonEnabled()
        {
            btnOK.IsEnabled = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // In read-only mode OK saves nothing and closes with a false result.
            if (IsReadOnly)
            {
                this.DialogResult = false;
                this.Close();
                return;
            }
            // Any row whose date lies outside its promotion's validity period blocks saving and
            // has its date shown in red.
            List<CouponInitial> lstCI = lstCouponInitialList.Where(n => n.Ab.HasValue && !n.Aktion.DatumGueltig(n.Ab.Value)).ToList();
            if (lstCI.Any())
            {
                lstCI.ForEach(n => n.AbForeground = Brushes.Black);
                lstCI.ForEach(n => n.AbForeground = Brushes.Red);
                TMessageBox.Show("Das Datum befindet sich bei mindestens einer Aktion nicht innerhalb des Gültigkeitszeitraums!", MessageBoxImage.Error);
                lvAktionen.Focus();
                return;
            }
            int belegNr;
            // The start number must parse as an int, so for example "12a" is rejected and focus
            // moves back to the field.
            if (!int.TryParse(this.txtStartBelegNr.Text, out belegNr))
            {
                TMessageBox.Show("Die Startbelegnummer ist ungültig!", MessageBoxImage.Error);
                txtStartBelegNr.Focus();
                return;
            }
            try
            {
                using (CursorManager cur = new CursorManager(this, true))
                {
                    // Only detached rows, which were created during load, must be added. Stored
                    // rows are already tracked, so one `SaveChanges` writes both new and edited
                    // records.
                    lstCouponInitialList.Where(n => n.EntityState == EntityState.Detached).ToList().ForEach(n => coupbo.en.AddToCouponInitial(n));
                    coupbo.en.SaveChanges();
                    foreach (var item in lstCouponInitialList)
                    {
                        if (item.Aktion != null)
                        {
                            // Compares against the snapshot taken on load. A cleared date is
                            // logged as "[leer]".
                            if (item.Prev_Ab != item.Ab)
                            {
                                Utils.LogWithNewEntities("Initialdatum für Aktion \"" + item.Aktion.Bezeichnung + "\" gesetzt: " + (item.Ab.HasValue ? item.Ab.Value.ToString("dd.MM.yyyy HH:mm:ss") : "[leer]"), 72, -1, -1);
                            }
                        }
                    }
                }
                // Written only after the coupon save succeeds. If that save throws, the number
                // stays unsaved and the dialog stays open.
                Fixwerte.Parameter.StartBelegNr = belegNr;
                Fixwerte.ParameterEntities.SaveChanges();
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

        private void btnDatumUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            // Null means the input box was cancelled, so nothing is changed.
            string strDatum = GetDate();
            if (strDatum != null)
            {
                DateTime tmp;
                // Empty or unparseable text gives null, which passes the filter below and clears
                // the date on every row.
                DateTime? dtDatum = DateTime.TryParse(strDatum, out tmp) ? (DateTime?)tmp : null;
                List<CouponInitial> ciAll = lstCouponInitialList.ToList();
                // Applies to all rows, not only the checked ones. Rows where the date falls
                // outside the promotion's validity period keep their old value.
                List<CouponInitial> lstCI = ciAll.Where(n => !dtDatum.HasValue || n.Aktion.DatumGueltig(dtDatum.Value)).ToList();
                lstCI.ForEach(n => n.Ab = dtDatum);
                if (ciAll.Count != lstCI.Count)
                {
                    TMessageBox.Show("Das Datum wurde nicht für alle selektierten Aktionen übernommen. Es muss innerhalb des Gültigkeitszeitraums der jeweiligen Aktion liegen.", MessageBoxImage.Warning);
                }
            }
            lvAktionen.Items.Refresh();
            lvAktionen.Focus();
        }

        private string GetDate()
        {
            // Prefilled with today's date in day.month.year form.
            InputBox ib = new InputBox("Datum eingeben", "Bitte geben Sie ein Datum ein", ValueType.DateNullable, DateTime.Now.ToString("dd.MM.yyyy"), "imgKalender", "Beginndatum der Abrechnung:");
            ib.Owner = this;
            ib.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? result = ib.ShowDialog();
            // Confirming with no value returns "" rather than null, so callers can tell "clear the
            // date" from "cancelled".
            if (result == true)
                return ib.Result ?? "";
            else
                return null;
        }

        private void btnDatumMarkierteUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            // At least one row must be checked, by checkbox, Space or double click.
            if (lstCouponInitialList.Count(n => n.IsSelected) < 1)
            {
                TMessageBox.Show("Bitte wählen Sie zuerst Aktionen via Checkbox oder Leertaste aus!");
                lvAktionen.Focus();
                return;
            }
            string strDatum = GetDate();
            if (strDatum != null)
            {
                DateTime tmp;
                DateTime? dtDatum = DateTime.TryParse(strDatum, out tmp) ? (DateTime?)tmp : null;
                // Same steps as the all-rows button, limited to checked rows.
                List<CouponInitial> ciAll = lstCouponInitialList.Where(n => n.IsSelected).ToList();
                List<CouponInitial> lstCI = ciAll.Where(n => !dtDatum.HasValue || n.Aktion.DatumGueltig(dtDatum.Value)).ToList();
                lstCI.ForEach(n => n.Ab = dtDatum);
                if (ciAll.Count != lstCI.Count)
                {
                    TMessageBox.Show("Das Datum wurde nicht für alle markierten Aktionen übernommen. Es muss innerhalb des Gültigkeitszeitraums der Aktion liegen.", MessageBoxImage.Warning);
                }
            }
            lvAktionen.Items.Refresh();
            lvAktionen.Focus();
        }

        private void btnDatumIndividuellUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            var ci = lvAktionen.SelectedItems.OfType<CouponInitial>().FirstOrDefault();
            // Exactly one row must be highlighted.
            if (lvAktionen.SelectedItems.Count != 1 || ci == null)
            {
                TMessageBox.Show("Bitte markieren Sie nur eine einzelne Aktion!");
                lvAktionen.Focus();
                return;
            }
            // Passes the promotion number and the current date of the first row with that number.
            // The list is refreshed afterwards so that edits made there show up.
            var dlg = new CouponInitialdatumPflege(ci.Aktion.AktionNr, lstCouponInitialList.FirstOrDefault(n => n.Aktion.AktionNr == ci.Aktion.AktionNr).Ab)
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                IsReadOnly = IsReadOnly
            };
            dlg.ShowDialog();
            lvAktionen.Items.Refresh();
            lvAktionen.Focus();
        }

        private void TTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // After any navigation, recolours the date: black when empty or valid for the
            // promotion, red otherwise.
            MoveFocusGeneral(sender, e, lvAktionen);
            var ci = (sender as FrameworkElement).DataContext as CouponInitial;
            if (ci != null)
            {
                if (!ci.Ab.HasValue || ci.Aktion.DatumGueltig(ci.Ab.Value))
                    ci.AbForeground = Brushes.Black;
                else
                    ci.AbForeground = Brushes.Red;
            }
        }

        private void MoveFocusGeneral(object sender, KeyEventArgs e, TListView lstSource)
        {
            if ((e.Key == Key.Tab) || (e.Key == Key.Return) || (e.Key == Key.Return))
            {
                // Collects the enabled elements in the sender's row that carry a `Tag`, ordered by
                // the tag as an integer, so every tag there must be a numeric string. With tags
                // "1", "2" and "3", Tab from "2" goes to "3".
                var l = lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext).FindVisualChildren<FrameworkElement>().Where(n => n.Tag != null && n.IsEnabled).OrderBy(n => int.Parse((string)n.Tag)).ToList();
                int pos = l.IndexOf(sender as FrameworkElement);
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    --pos;
                else
                    ++pos;
                // Moving before the first field jumps to the last text box or checkbox of the
                // previous row; from the first row, focus goes to the cancel button.
                if (pos < 0)
                {
                    pos = 0;
                    int containerPos = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));
                    if (containerPos - 1 < 0)
                    {
                        e.Handled = true;
                        btnAbbrechen.Focus();
                        return;
                    }
                    var prevRow = lstSource.ItemContainerGenerator.ContainerFromIndex(containerPos - 1);
                    // The row container is null when it has not been generated, and then no field
                    // is found.
                    var lst = prevRow == null ? new List<FrameworkElement>() : prevRow.FindVisualChildren<FrameworkElement>().Where(n => n.Tag != null && n.IsEnabled && (n is TextBox || n is CheckBox)).OrderBy(n => int.Parse((string)n.Tag)).ToList();
                    if (lst.Any())
                    {
                        lst.LastOrDefault().Focus();
                        e.Handled = true;
                        return;
                    }
                }
                else if (pos >= l.Count)
                {
                    pos = 0;
                    int containerPos = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));
                    if (containerPos + 1 >= lstSource.Items.Count)
                        return;
                    var nextRow = lstSource.ItemContainerGenerator.ContainerFromIndex(containerPos + 1);
                    var lst = nextRow == null ? new List<FrameworkElement>() : nextRow.FindVisualChildren<FrameworkElement>().Where(n => n.Tag != null && n.IsEnabled && (n is TextBox || n is CheckBox)).OrderBy(n => int.Parse((string)n.Tag)).ToList();
                    if (lst.Any())
                    {
                        lst.FirstOrDefault().Focus();
                        e.Handled = true;
                        return;
                    }
                }
                // Also reached when the neighbouring row offers no field: `pos` was reset to 0, so
                // the first field of the current row gets focus.
                l[pos].Focus();
                e.Handled = true;
            }
        }

        private void lvAktionen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to its row; a double click outside
            // any row changes nothing.
            DependencyObject o = (DependencyObject)e.OriginalSource;
            while (o != null && !(o is ListViewItem))
            {
                o = VisualTreeHelper.GetParent(o);
            }
            ListViewItem lvi = o is ListViewItem ? (ListViewItem)o : null;
            if (lvi != null)
            {
                var ci = lvi.Content as CouponInitial;
                if (ci != null)
                {
                    ci.IsSelected = !ci.IsSelected;
                    SetOKButtonEnabled();
                }
            }
        }
    }

}
