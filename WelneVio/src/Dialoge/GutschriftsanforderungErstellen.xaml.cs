/*
 * A WPF dialog lets the user pick a campaign (Aktion) whose coupons are due for settlement up to a
 * cutoff date, lists that campaign's coupons and then creates a credit request document (Beleg)
 * from them. LoadAktionenIntoList queries the due coupons and collects their distinct campaigns.
 * LoadCouponsIntoList queries again and keeps only the selected campaign's coupons, skipping the
 * query when neither the campaign nor the date has changed. Both loaders colour each row by
 * validity and grace-period state, then call SetOKButtonEnabled. OK either opens an editing dialog
 * and creates documents from its result, or, when Automatik is set, creates the document on a
 * worker thread inside a database transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AIT2CouponingData;
using SelviLia;
using DAL;
using BLL;
using Ribbon;

namespace WelneVio.Dialoge
{
    public partial class GutschriftsanforderungErstellen : TDialogWindow
    {
        private AIT2COUPEntities en = null;

        private readonly CouponBO coupbo;
        private readonly BelegBO belegbo;

        /// <summary>
        /// Bound as lvCoupons.ItemsSource once in the constructor and afterwards only cleared and
        /// refilled, so the binding stays valid; lvCoupons.Items.Refresh is therefore called after
        /// each change.
        /// </summary>
        private TList<DAL.CouponWrapper> couponList = new TList<DAL.CouponWrapper>();
        /// <summary>
        /// Unlike couponList, this list is replaced on every campaign load and assigned to
        /// lvAktionen.ItemsSource again.
        /// </summary>
        private TList<DAL.AktionWrapper> aktionList = new TList<DAL.AktionWrapper>();


        /// <summary>
        /// Campaign number and cutoff date of the last successful coupon load; -1 and MinValue mean
        /// nothing is loaded, and a match lets LoadCouponsIntoList skip the query.
        /// </summary>
        private int _AktionNr = -1;
        private DateTime _LastDate = DateTime.MinValue;


        public GutschriftsanforderungErstellen()
        {
            InitializeComponent();
            lvAktionen.ChildTemplate = (ControlTemplate) TryFindResource("ListViewGSAnfTemplate");
            lvCoupons.ChildTemplate = (ControlTemplate)TryFindResource("ListViewGSAnfTemplate");

            // One entity context is shared by both business objects, so coupon queries and
            // document creation work on the same context.
            en = DT.GetNewEntities();
            coupbo = BusinessObjectFactory.CreateCouponBO(en);
            belegbo = BusinessObjectFactory.CreateBelegBO(en, "GutschriftsanforderungErstellen");


            // OK stays disabled until SetOKButtonEnabled finds coupons of exactly one handler.
            btnOK.IsEnabled = false;
            Closing += new System.ComponentModel.CancelEventHandler(GutschriftsanforderungErstellen_Closing);
            lvCoupons.ItemsSource = couponList;
        }

        void GutschriftsanforderungErstellen_Closing(object sender, CancelEventArgs e)
        {
            // Cancel is disabled only while OK is processing, so closing is refused then;
            // otherwise the coupon business object's connection is closed before the window goes.
            if (btnAbbrechen.IsEnabled == false)
            {
                e.Cancel = true;
                return;
            }
            coupbo.CloseConnection();

            
        }

        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            txtLegendCouponGueltigkeitAbgelaufen.Background = UIConsts.BrushDD ;
            txtLegendCouponKulanzAbgelaufen.Background = UIConsts.BrushDDDunkler;
            txtLegendCouponGueltig.Background = UIConsts.BrushLokal;

            // The default cutoff is today plus the day offset for the superuser permission, e.g.
            // offset 3 gives three days after today; the date box and the take-over button are
            // shown per that same permission.
            txtDatumBis.Text = (DateTime.Today.AddDays(BelegBO.GetTageOffset(PermissionManager.GetPermissionBridalinSuperuser()))).ToString("dd.MM.yyyy");
            txtDatumBis.Visibility = PermissionManagerUI.GetVB(PermissionManager.GetPermissionBridalinSuperuser());
            cmdAbrechnungsdatumUebernehmen.Visibility = PermissionManagerUI.GetVB(PermissionManager.GetPermissionBridalinSuperuser());
            // Campaigns must load first, because the coupon load reads lvAktionen.SelectedItem.
            LoadAktionenIntoList();
            LoadCouponsIntoList();

            gridRoot.LayoutTransform = this.LayoutTransform;
            ResizeMode = System.Windows.ResizeMode.CanResize;



            lvAktionen.Focus();

        }


        /// <summary>
        /// Parses the cutoff text and rejects it with a message when it is unparsable or later than
        /// today plus the permission offset; on success the box is rewritten as dd.MM.yyyy, so
        /// short input gets two-digit day and month.
        /// </summary>
        private bool CheckDates(out DateTime dt)
        {
            if (!DateTime.TryParse(txtDatumBis.Text, out dt))
            {
                TMessageBox.Show("Fehler beim Abfragen der Coupons bis zum Stichtag. Bitte geben Sie ein gültiges Datum an!");
                return false;
            }

            int i = BelegBO.GetTageOffset(PermissionManager.GetPermissionBridalinSuperuser());
            if (dt > DateTime.Today.AddDays(i))
            {
                TMessageBox.Show("Die Coupons können nicht bis zu diesem Stichtag abgerechnet werden. Bitte geben Sie einen Stichtag <= " + DateTime.Today.AddDays(i).ToString("dd.MM.yyyy") + " an");
                return false;
            }

            txtDatumBis.Text = dt.ToString("dd.MM.yyyy");
            return true;
        }

        private void LoadAktionenIntoList()
        {

            try
            {
                DateTime dt;
                if (CheckDates(out dt) == false) return;


                // EnsureLoad fills each coupon's campaign reference so the filter and Distinct
                // below can read it; Distinct yields one wrapper per campaign object.
                List<DAL.Coupon> couponsList = coupbo.GetCouponsAbrechnung(dt, true).ToList();
                couponsList.ForEach(n => n.AktionReference.EnsureLoad());

                aktionList = new TList<AktionWrapper>(couponsList
                        .Where(n => n.Aktion != null)
                        .Select(n => n.Aktion)
                        .Distinct()
                        .Select(s => new AktionWrapper()
                        {
                            Aktion = s,
                            IsSelected = false,
                            Stichtag = dt
                        }).ToList());


               

                foreach (AktionWrapper item in aktionList)
                {
                    // Each campaign's current settlement period is copied from the first of its
                    // coupons with a set start (and end) date; if no such coupon exists, First
                    // throws and the catch below reports it and closes the dialog.
                    item.Aktion.VonAbrechnungAktuell = couponsList.Where(n => n.Aktion.AktionNr == item.Aktion.AktionNr).Where(n => n.VonAbrechnungAktuell != DateTime.MinValue).First().VonAbrechnungAktuell;
                    item.Aktion.BisAbrechnungAktuell = couponsList.Where(n => n.Aktion.AktionNr == item.Aktion.AktionNr).Where(n => n.BisAbrechnungAktuell != DateTime.MinValue).First().BisAbrechnungAktuell;
                    // Dark brush when validity and grace period are both over, the lighter one
                    // when only validity is over, the local brush otherwise; these match the
                    // legend set in Loaded.
                    if (item.GueltigkeitUndKulanzAbgelaufen)
                    {
                        item.Background = UIConsts.BrushDDDunkler;
                    }
                    else if (item.GueltigkeitAbgelaufen)
                    {
                        item.Background = UIConsts.BrushDD;
                    }
                    else
                    {
                        item.Background = UIConsts.BrushLokal;
                    }
                }

                lvAktionen.ItemsSource = aktionList;
                // The campaign "no data" panel appears only when no campaign was found.
                panNoDataAvailableInformationAktion.Visibility = PermissionManagerUI.GetVB(aktionList.Count == 0);
            }
            catch (Exception exc)
            {
                // Any load failure shows the full exception text and closes the dialog.
                TMessageBox.Show("Bei der Abfrage der Aktionen ist ein Fehler aufgetreten.\r\nDetails: \r\n" + exc.ToString(), "Fehler bei der Abfrage der Aktionen", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
                this.Close();
            }
            // Runs after the try block too, so the OK state is updated even after an early return
            // or an error.
            this.SetOKButtonEnabled();
        }


        private void LoadCouponsIntoList()
        {
            try
            {

                DateTime dt;

                Aktion aktion = null;
                AktionWrapper cw = lvAktionen.SelectedItem as AktionWrapper;
                if (cw != null)
                {
                    aktion = cw.Aktion;
                }

                // With no campaign selected, the coupon list is emptied and the cache reset, so
                // the next selection always queries.
                if (aktion == null)
                {
                    couponList.Clear();
                    lvCoupons.Items.Refresh();
                    _AktionNr = -1;
                    _LastDate = DateTime.MinValue;
                    return;
                }


                if (CheckDates(out dt) == false) return;

                // Same campaign and same cutoff as the last load: the current list is kept.
                if (aktion != null && _AktionNr == aktion.AktionNr && _LastDate == dt) return;

                // All due coupons up to the cutoff are fetched and then filtered in memory by
                // campaign number.
                List<DAL.Coupon> l = coupbo.GetCouponsAbrechnung(dt, true).ToList();

                List<DAL.Coupon> l2 = new List<Coupon>();
                foreach (var j in l)
                {
                    j.AktionReference.EnsureLoad();
                    if (j.Aktion != null && j.Aktion.AktionNr == aktion.AktionNr)
                    {
                        l2.Add(j);
                    }
                }
                l = l2;

                couponList.Clear();
                couponList.AddRange(l.Select(s => new DAL.CouponWrapper()
                {
                    Coupon = s,
                    IsSelected = false,
                    Stichtag = dt
                }).ToList());

                foreach (var item in couponList)
                {
                    if (item.GueltigkeitUndKulanzAbgelaufen)
                    {
                        item.Background = UIConsts.BrushDDDunkler;
                    }
                    else if (item.GueltigkeitAbgelaufen)
                    {
                        item.Background = UIConsts.BrushDD;
                    }
                    else
                    {
                        item.Background = UIConsts.BrushLokal;
                    }
                }

                lvCoupons.Items.Refresh();
                // The coupon "no data" panel shows only when campaigns exist but the selected one
                // yields no coupons, so it never appears alongside the campaign panel.
                panNoDataAvailableInformationCoupon.Visibility = PermissionManagerUI.GetVB(couponList.Count == 0 && aktionList.Count > 0);

                // The cache is updated only after a successful load, so a failed load is retried
                // next time.
                _AktionNr = aktion.AktionNr;
                _LastDate = dt;
            }
            catch (Exception exc)
            {
                TMessageBox.Show("Bei der Abfrage der Coupons ist ein Fehler aufgetreten.\r\nDetails: \r\n" + exc.ToString(), "Fehler bei der Abfrage der Coupons", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
                this.Close();
            }
            this.SetOKButtonEnabled();
        }

        private void SetOKButtonEnabled()
        {
            // Counts distinct handler companies among all listed coupons; e.g. handlers 5, 5, 7
            // give 2, which disables OK and shows the hint, while an empty list gives 0 and
            // disables OK without a hint.
            int count = couponList.Select(n => n.Coupon).ToList().DistinctBy(c => c.Abwickler.UnternehmenNr).Count();
            btnOK.IsEnabled = count == 1;
            if (count > 1)
            {
                txtStatus.Text = "Bitte wählen Sie nur Coupons des gleichen Abwicklers!";
                txtStatus.Visibility = Visibility.Visible;
                return;
            }
            // Only the text is cleared; the status line's visibility is left as it is.
            txtStatus.Text = "";
        }



        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Manual path: the editing dialog gets the campaign number, all listed coupons, the
            // period start and both business objects, and on confirmation CreateDokumente builds
            // documents from its BelegBearbeitung with progress reported through
            // belegbo_StatusReport.
            if (Fixwerte.Parameter.Automatik == false)
            {
                // With Cancel disabled, the Closing handler refuses to close the window until
                // processing ends.
                btnAbbrechen.IsEnabled = false;
                btnOK.IsEnabled = false;

                pbFortschritt.Visibility = PermissionManagerUI.GetVB(true);
                txtStatus.Visibility = PermissionManagerUI.GetVB(true);
                lvCoupons.IsEnabled = false;

                pbFortschritt.Value = 0;
                pbFortschritt.Maximum = 100;
                txtStatus.Text = "";


                var s = lvAktionen.SelectedItem as AktionWrapper;
                if (s == null)
                {
                    TMessageBox.ShowError("Bitte wählen Sie eine Aktion aus der oberen Liste.", "Gutschein Clearing");
                }
                var aktion = s.Aktion;
                if (aktion == null)
                {
                    TMessageBox.ShowError("Bitte wählen Sie eine Aktion aus der oberen Liste.", "Gutschein Clearing");
                }
                var couponsSelected = couponList.Select(c => c.Coupon).ToList();
                GutschriftsanforderungBearbeiten gsaBearbeiten = new GutschriftsanforderungBearbeiten(aktion.AktionNr, couponsSelected, aktion.VonAbrechnungAktuell, this.coupbo, this.belegbo);
                gsaBearbeiten.Owner = this;
                gsaBearbeiten.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                var r = gsaBearbeiten.ShowDialog();
                if (r == true)
                {
                    using (new CursorManager(this, true))
                    {
                        try
                        {
                            this.belegbo.CreateDokumente(gsaBearbeiten.BelegBearbeitung, this.Dispatcher, belegbo_StatusReport);
                        }
                        catch (Exception exc)
                        {
                            TMessageBox.Show("Fehler: \r\n" + exc.ToString());
                            pbFortschritt.Visibility = PermissionManagerUI.GetVB(false);
                            txtStatus.Visibility = PermissionManagerUI.GetVB(false);
                            btnAbbrechen.IsEnabled = true;
                            return;
                        }


                        btnAbbrechen.IsEnabled = true;
                        btnOK.IsEnabled = true;
                        // Setting DialogResult to true ends the modal dialog.
                        this.DialogResult = true;
                    }
                    return;
                }

                //Reset 
                pbFortschritt.Visibility = PermissionManagerUI.GetVB(false);
                txtStatus.Visibility = PermissionManagerUI.GetVB(false);
                btnAbbrechen.IsEnabled = true;
                btnOK.IsEnabled = true;
                return;
            }
            else
            {
                // Automatic path: no editing dialog; the document is created directly and saved in
                // one transaction.
                bool bSuccess = false;
                try
                {
                    pbFortschritt.Visibility = PermissionManagerUI.GetVB(true);
                    txtStatus.Visibility = PermissionManagerUI.GetVB(true);
                    lvCoupons.IsEnabled = false;

                    pbFortschritt.Value = 0;
                    pbFortschritt.Maximum = 100;
                    txtStatus.Text = "";
                    using (new CursorManager(this, true))
                    {
                        btnOK.IsEnabled = false;
                        btnAbbrechen.IsEnabled = false;
                        cmdAbrechnungsdatumUebernehmen.IsEnabled = false;

                        // The transaction is opened on belegbo's context and committed only after
                        // CreateDokumente and SaveChanges succeed; leaving the using block without
                        // Commit disposes it uncommitted.
                        using (System.Data.Common.DbTransaction tran = DT.BeginTransaction(this.belegbo.en as AIT2COUPEntities))
                        {
                            var couponsSelected = couponList.Select(c => c.Coupon).ToList();

                            Beleg beleg = null;

                            //Thread
                            Thread th = new Thread(delegate(object a)
                            {
                                try
                                {
                                    belegbo.StatusReport += new BelegBO.dlgStatusReport(belegbo_StatusReport);
                                    beleg = belegbo.CreateBeleg(DateTime.Now, couponsSelected);

                                    // Builds the log text with one line per listed coupon (period,
                                    // name, PZN) joined by CRLF; Aggregate needs at least one
                                    // coupon.
                                    string s =  couponList.Select(c => c.Coupon.VonAbrechnungAktuell.ToDateString() + " - " + c.Coupon.BisAbrechnungAktuell.ToDateString() + ":  " + c.Coupon.Bezeichnung + " (PZN " + c.Coupon.PZN + ")").Aggregate((i, j) => i + "\r\n" + j);

                                    Utils.LogWithEntities("Folgende Coupons wurden mit der Gutschriftsanforderung Nr. " + beleg.BelegNummerWithFlag + " bis " + couponList.First().Stichtag.ToDateString() + " abgerechnet:\r\n" + s, 71, -1, -1, en, false);

                                    bSuccess = true;
                                }
                                catch (Exception exc)
                                {
                                    // Worker errors are logged and shown on the UI thread;
                                    // bSuccess stays false, so nothing is committed.
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        DAL.Logging.TryWriteError(exc);
                                        TMessageBox.ShowError("Fehler: " + exc.Message, "Gutschein Clearing");
                                    }));

                                }
                            });
                            th.Start();
                            while (th.IsAlive)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                Thread.Sleep(20);
                            }


                            // Runs only if the worker succeeded; an exception from it goes to the
                            // outer catch without Commit.
                            if (bSuccess)
                            {
                                this.belegbo.CreateDokumente(beleg, this.Dispatcher, null);

                                //Save
                                belegbo.en.SaveChanges();
                                tran.Commit();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    TMessageBox.Show("Fehler: \r\n" + exc.ToString());
                }
                // Cleanup runs whether or not creation worked, and the dialog closes only on
                // success.
                this.SetOKButtonEnabled();
                btnAbbrechen.IsEnabled = true;

                pbFortschritt.Visibility = PermissionManagerUI.GetVB(false);
                txtStatus.Visibility = PermissionManagerUI.GetVB(false);
                lvCoupons.IsEnabled = true;

                cmdAbrechnungsdatumUebernehmen.IsEnabled = true;

                if (bSuccess) this.Close();
            }
        }

        /// <summary>
        /// Can be called from the worker thread or from CreateDokumente, so it marshals to the UI
        /// thread; e.g. value 30 of 120 fills a quarter of the bar.
        /// </summary>
        void belegbo_StatusReport(double value, double of, string text)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                pbFortschritt.Maximum = of;
                pbFortschritt.Value = value;
                txtStatus.Text = text;
            }));
        }


        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Queries campaigns and then coupons again for the date currently in the box.
        /// </summary>
        private void cmdAbrechnungsdatumUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            LoadAktionenIntoList();
            LoadCouponsIntoList();
        }

        private void txtDatumBis_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the date box reloads the same way as the button; Handled stops further
            // handling of the key.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                LoadAktionenIntoList();
                LoadCouponsIntoList();
            }
        }



        private void lvAktionen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new campaign selection reloads its coupons; the cache skips the query if nothing
            // changed.
            LoadCouponsIntoList();
            SetOKButtonEnabled();
        }
    }
}
