/*
 * Shows a list of delivery confirmations (BelegConf) with their attached documents, and lets the
 * user upload confirmations or mark them as manually reported. Init wires the event handlers,
 * creates the shared entity context en and starts a background thread that polls for changed
 * confirmations and inserts new ones at the top of the list. Every access to en from any thread
 * happens under lock(en), and each status change made through a short-lived context is followed by
 * a StoreWins refresh of the displayed object plus a ConfStatusChanged call. Selecting a delivery
 * restarts a 500 ms timer, so detail loading runs once after the selection settles.
 */
namespace WelneVio
{
    using SelviLia;
    using AIT2CouponingData;
    using AIT2CouponingData.ScanDAL;
    using BLL;
    using DAL;
    using System;
    using System.Collections.Generic;
    using System.Data.Objects;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class ConfUpload : UserControl
    {
        /// <summary>
        /// Change marker passed to BelegConfGetChanged; starts at -1 and afterwards holds the
        /// largest Item2 returned by the last non-empty poll.
        /// </summary>
        private long currentCS = -1L;
        /// <summary>
        /// BelegConfNr values captured in Loaded so the selection can be restored once list
        /// containers exist; null when no restore is pending.
        /// </summary>
        private HashSet<int> lastSelectedBelegConf;
        private TObservableCollection<BelegConf> lstCurrent = new TObservableCollection<BelegConf>();
        /// <summary>
        /// Created lazily on the first selection change and reused afterwards.
        /// </summary>
        private DispatcherTimer dtLoadDetails;
        /// <summary>
        /// Long-lived context shared by the UI thread and the worker threads; always lock it before
        /// querying or refreshing through it.
        /// </summary>
        private AIT2COUPEntities en;
        /// <summary>
        /// Milliseconds the poll loop sleeps each round; cmdBestaetigen_Click drops it to 200
        /// during an upload and sets it back to 2000 afterwards.
        /// </summary>
        private int sleepDuration = 2000;

        public ConfUpload()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must run after the constructor, because conf is used, and before the control loads,
        /// because ConfUpload_Loaded needs en and is subscribed here.
        /// </summary>
        public void Init()
        {
            this.conf.txtButtonImage.Background = Application.Current.Resources["imgUebertragen"] as Brush;
            this.conf.txtButtonImageManuell.Background = Application.Current.Resources["imgFax"] as Brush;
            this.en = DT.GetNewEntities();
            this.Loaded += new RoutedEventHandler(this.ConfUpload_Loaded);
            this.conf.lvLieferungen.SelectionChanged += new SelectionChangedEventHandler(this.lvLieferungen_SelectionChanged);
            this.conf.cmdBestaetigen.Click += new RoutedEventHandler(this.cmdBestaetigen_Click);
            this.conf.cmdManuell.Click += new RoutedEventHandler(this.cmdManuell_Click);
            this.conf.pvLB.Dokumente.SelectionChanged += new SelectionChangedEventHandler(this.Dokumente_SelectionChanged);
            // The poll loop runs until Fixwerte.ShouldShutdown is set, independently of whether
            // the control is visible.
            Thread thread = new Thread(GetUpdates);
            thread.Start();
        }

        private void cmdManuell_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than OK leaves everything unchanged.
            if (MessageBoxResult.OK != TMessageBox.Show("Achtung! Kennzeichen Sie bitte eine Lieferung nur dann als \"manuell gemeldet\", wenn die erfolgreiche elektronische Rückbestätigung der Lieferung geklärt oder die Rückbestätigung anderweitig (Fax, Fahrer) übermittelt wurde.\r\n\r\nBereits erfolgreich gemeldete Lieferungen bleiben unverändert.", "Gutschein Clearing", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
            {
                return;
            }
            this.conf.cmdManuell.IsEnabled = false;
            this.conf.cmdBestaetigen.IsEnabled = false;
            new Thread(() =>
            {
                bool bCancel = false;
                List<BelegConf> lstLieferungen = null;
                // SelectedItems belongs to the UI thread, so it is read through Dispatcher.Invoke;
                // bCancel carries the empty-selection result back to this worker thread.
                base.Dispatcher.Invoke((Action)(() =>
                {
                    lstLieferungen = (from n in this.conf.lvLieferungen.SelectedItems.OfType<BelegConf>()
                                      select n).ToList<BelegConf>();
                    if (lstLieferungen.Count == 0)
                    {
                        bCancel = true;
                        this.conf.cmdManuell.IsEnabled = true;
                        this.conf.cmdBestaetigen.IsEnabled = true;
                        TMessageBox.ShowError("Bitte wählen Sie mindestens eine Lieferung aus!", "Gutschein Clearing");
                    }
                }));
                if (bCancel)
                {
                    return;
                }
                try
                {
                foreach (BelegConf beleg in lstLieferungen)
                {
                    // A fresh context per delivery keeps the write apart from the shared en; the
                    // row is looked up again by BelegConfNr and silently skipped if it no longer
                    // exists.
                    using (AIT2COUPEntities entities = DT.GetNewEntities())
                    {
                        BelegConf byNr = (from n in entities.BelegConf
                                          where n.BelegConfNr == beleg.BelegConfNr
                                          select n).FirstOrDefault<BelegConf>();
                        if (byNr == null)
                        {
                            continue;
                        }
                        new UploadManager().SetSingleState(byNr, BelegConf.MANUAL);
                        // Refreshing with StoreWins overwrites the displayed object with the
                        // stored values, so the list shows the new state without reloading.
                        lock (this.en)
                        {
                            this.en.Refresh(RefreshMode.StoreWins, beleg);
                        }
                        beleg.ConfStatusChanged();
                    }
                }
                }
                catch (Exception exception)
                {
                    // An exception stops the loop at the failing delivery, so later selected
                    // deliveries are not marked; the buttons are re-enabled below in both cases.
                    base.Dispatcher.Invoke((Action)(() =>
                    {
                        TMessageBox.ShowError("Fehler beim Kennzeichnen der Lieferungen als manuell gemeldet.", exception, "Gutschein Clearing");
                    }));
                }
                base.Dispatcher.Invoke((Action)(() =>
                {
                    this.conf.cmdManuell.IsEnabled = true;
                    this.conf.cmdBestaetigen.IsEnabled = true;
                }));
            }).Start2("cmdManuell_Click");
        }

        private void GetUpdates()
        {
            while (!Fixwerte.ShouldShutdown)
            {
                Thread.Sleep(this.sleepDuration);
                try
                {
                // Each tuple is (BelegConfNr, change value); only Item2 feeds currentCS.
                List<Tuple<int, long>> list = SPAccess.BelegConfGetChanged(this.currentCS);
                if (list.Count > 0)
                {
                    List<BelegConf> source = new List<BelegConf>();
                    for (int f = 0; f < list.Count; f++)
                    {
                        BelegConf beleg;
                        // Copied into a local so the lambdas below capture this iteration's key.
                        int iKey = list[f].Item1;
                        lock (this.en)
                        {
                            beleg = (from n in this.en.BelegConf
                                     where n.BelegConfNr == iKey
                                     select n).FirstOrDefault<BelegConf>();
                            if (beleg != null)
                            {
                                this.en.Refresh(RefreshMode.StoreWins, beleg);
                            }
                        }
                        if (beleg != null)
                        {
                            beleg.ConfStatusChanged();
                            source.Add(beleg);
                        }
                        // Only keys not yet in lstCurrent cause insertion. Once Loaded has set
                        // ItemsSource to lstCurrent, the collection fetched below is that same
                        // object, so inserted rows also satisfy this check on later polls.
                        if (!this.lstCurrent.Any<BelegConf>(n => (n.BelegConfNr == iKey)))
                        {
                            TObservableCollection<BelegConf> collection = new TObservableCollection<BelegConf>();
                            // DoNotScrollIntoView is set for the whole insertion block so
                            // inserting at index 0 does not move the view.
                            lock (this.conf.lvLieferungen)
                            {
                                base.Dispatcher.Invoke((Action)(() =>
                                {
                                    this.conf.lvLieferungen.DoNotScrollIntoView = true;
                                }));
                                base.Dispatcher.Invoke((Action)(() =>
                                {
                                    // Without an ItemsSource yet, the new empty collection becomes
                                    // the source.
                                    if (this.conf.lvLieferungen.ItemsSource != null)
                                    {
                                        collection = this.conf.lvLieferungen.ItemsSource as TObservableCollection<BelegConf>;
                                    }
                                    else
                                    {
                                        this.conf.lvLieferungen.ItemsSource = collection;
                                    }
                                }));
                                // source holds every delivery found so far in this poll, so
                                // earlier keys are checked again; the BelegConfNr comparison
                                // prevents duplicate rows.
                                foreach (BelegConf meld in source)
                                {
                                    if (collection.Where(m => (m.BelegConfNr == meld.BelegConfNr)).FirstOrDefault<BelegConf>() == null)
                                    {
                                        base.Dispatcher.Invoke((Action)(() =>
                                        {
                                            collection.Insert(0, meld);
                                        }));
                                    }
                                }
                                base.Dispatcher.Invoke((Action)(() =>
                                {
                                    this.conf.lvLieferungen.DoNotScrollIntoView = false;
                                }));
                            }
                        }
                    }
                    // Example: returned tuples (5, 100) and (7, 103) set currentCS to 103 for the
                    // next call.
                    this.currentCS = (from n in list select n.Item2).Max();
                }
                else
                {
                    // An empty poll adds a further fixed pause on top of sleepDuration.
                    Thread.Sleep(0x7d0);
                }
                }
                catch (Exception)
                {
                    // A failed poll is tried again after the next pause.
                }
            }
        }

        private void ConfUpload_Loaded(object sender, RoutedEventArgs e)
        {
            lock (this.en)
            {
                // The list shows every confirmation with its Beleg included, newest BuchungsDatum
                // first.
                this.lstCurrent = new TObservableCollection<BelegConf>((from n in this.en.BelegConf.Include("Beleg")
                                                                        orderby n.BuchungsDatum descending
                                                                        select n).ToList<BelegConf>());
            }
            // The selection is read before ItemsSource is replaced; the new list holds different
            // objects, so only the numbers are kept.
            List<BelegConf> list = (from n in this.conf.lvLieferungen.SelectedItems.OfType<BelegConf>()
                                    select n).ToList<BelegConf>();
            this.lastSelectedBelegConf = new HashSet<int>((from n in list.Select<BelegConf, int>(n => n.BelegConfNr).ToList<int>()
                                                           select n));
            // Selection can be restored only after containers are generated, so the restore runs
            // in the StatusChanged handler.
            this.conf.lvLieferungen.ItemContainerGenerator.StatusChanged += new EventHandler(this.lvLieferungen_ItemContainerGenerator_StatusChanged);
            this.conf.lvLieferungen.ItemsSource = this.lstCurrent;
            // Runs off the UI thread; the snapshot of entries with no AllPositionsOk value is
            // taken under the lock on en.
            TThreadManager.Current.StartThread(() =>
            {
                TObservableCollection<BelegConf> listToWaitFor;
                lock (this.en)
                {
                    listToWaitFor = new TObservableCollection<BelegConf>((from n in this.lstCurrent
                                                                          where !n.AllPositionsOk.HasValue
                                                                          select n).ToList<BelegConf>());
                }
                foreach (BelegConf beleg in listToWaitFor.ToList<BelegConf>())
                {
                }
                // Iterates a copy, so inserts from the poll thread during the loop do not break
                // the enumeration.
                foreach (BelegConf beleg2 in this.lstCurrent.ToList<BelegConf>())
                {
                    beleg2.AllPositionsOkChanged();
                }
            }, TThreadOperation.DataINput, false);
        }

        private void lvLieferungen_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            if ((generator != null) && (generator.Status == GeneratorStatus.ContainersGenerated))
            {
                // The handler unsubscribes itself at the first ContainersGenerated, so the restore
                // runs once per Loaded.
                generator.StatusChanged -= new EventHandler(this.lvLieferungen_ItemContainerGenerator_StatusChanged);
                if (this.lastSelectedBelegConf != null)
                {
                    // Matching by BelegConfNr finds the new objects that correspond to the
                    // remembered selection; numbers that no longer appear are dropped.
                    List<BelegConf> list = (from n in this.conf.lvLieferungen.ItemsSource.OfType<BelegConf>().ToList<BelegConf>()
                                                                                       where this.lastSelectedBelegConf.Contains(n.BelegConfNr)
                                            select n).ToList<BelegConf>();
                    this.conf.lvLieferungen.SelectedItems.Clear();
                    foreach (BelegConf beleg in list)
                    {
                        this.conf.lvLieferungen.SelectedItems.Add(beleg);
                    }
                    this.lastSelectedBelegConf = null;
                }
                // If nothing could be restored, the first row (the newest booking) is selected so
                // the detail area has content.
                if ((this.conf.lvLieferungen.SelectedItems.Count == 0) && (this.conf.lvLieferungen.Items.Count > 0))
                {
                    this.conf.lvLieferungen.SelectedItems.Add(this.conf.lvLieferungen.Items[0]);
                }
            }
        }

        /// <summary>
        /// Anything selected that is not a ScanDataAttached is treated as no document.
        /// </summary>
        private void Dokumente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object selectedItem = null;
            if (sender is ListBox)
            {
                selectedItem = (sender as ListBox).SelectedItem;
            }
            ScanDataAttached o = null;
            if (selectedItem is ScanDataAttached)
            {
                o = selectedItem as ScanDataAttached;
            }
            // The reference check avoids reloading the viewer when the same document is selected
            // again.
            if (!object.ReferenceEquals(this.conf.docViewer.CurrentDocument, o))
            {
                this.conf.docViewer.CurrentDocument = o;
                if (o == null)
                {
                    this.conf.docViewer.SetDocument((byte[])null, (byte[])null, true);
                }
                else
                {
                    this.conf.docViewer.SetDocument(o.BitmapHighRes, o.ImageBytes, DocumentManager.IsResizeType(o.Typ));
                }
                this.conf.docViewer.FitToMaxPagesAcross(1);
            }
        }

        private void cmdBestaetigen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The shorter pause makes the poll loop pick up status changes from the upload
                // sooner.
                this.sleepDuration = 200;
                this.conf.cmdBestaetigen.IsEnabled = false;
                this.conf.cmdManuell.IsEnabled = false;
                List<BelegConf> lstLieferungen = null;
                lstLieferungen = (from n in this.conf.lvLieferungen.SelectedItems.OfType<BelegConf>().ToList<BelegConf>()
                                  select n).ToList<BelegConf>();
                if (lstLieferungen.Count == 0)
                {
                    this.conf.cmdManuell.IsEnabled = true;
                    this.conf.cmdBestaetigen.IsEnabled = true;
                    TMessageBox.ShowError("Bitte wählen Sie mindestens eine Lieferung aus!", "Gutschein Clearing");
                }
                // Each selected delivery is set to ONLYADDED and saved on its own, on the UI
                // thread, before the upload thread starts; deliveries missing in the store are
                // skipped.
                using (AIT2COUPEntities entities = DT.GetNewEntities())
                {
                    foreach (BelegConf beleg in lstLieferungen)
                    {
                        BelegConf byNr = (from n in entities.BelegConf
                         where n.BelegConfNr == beleg.BelegConfNr
                         select n).FirstOrDefault<BelegConf>();
                        if (byNr == null)
                        {
                            continue;
                        }
                        byNr.ConfStatus = BelegConf.ONLYADDED;
                        entities.SaveChanges();
                    }
                }
                // Uploads run one by one on a worker thread, each in its own context, followed by
                // a refresh of the displayed object.
                new Thread(delegate()
                {
                    try
                    {
                        foreach (BelegConf beleg2 in lstLieferungen)
                        {
                            using (AIT2COUPEntities entities2 = DT.GetNewEntities())
                            {
                                BelegConf confImport = (from n in entities2.BelegConf
                                                        where n.BelegConfNr == beleg2.BelegConfNr
                                                        select n).FirstOrDefault<BelegConf>();
                                if (confImport == null)
                                {
                                    continue;
                                }
                                new UploadManager().UploadSingle(confImport);
                                lock (this.en)
                                {
                                    this.en.Refresh(RefreshMode.StoreWins, beleg2);
                                }
                                beleg2.ConfStatusChanged();
                            }
                        }
                        // On success and on failure the buttons are re-enabled and sleepDuration
                        // goes back to 2000 on the UI thread.
                        base.Dispatcher.Invoke((Action)(() =>
                        {
                            this.conf.cmdManuell.IsEnabled = true;
                            this.conf.cmdBestaetigen.IsEnabled = true;
                            this.sleepDuration = 2000;
                        }));
                    }
                    catch (Exception exception)
                    {
                        base.Dispatcher.Invoke((Action)(() =>
                        {
                            this.sleepDuration = 2000;
                            TMessageBox.ShowError("Fehler 1 beim Hochladen der Rückbestätigungen.", exception, "Gutschein Clearing");
                            this.conf.cmdManuell.IsEnabled = true;
                            this.conf.cmdBestaetigen.IsEnabled = true;
                        }));
                    }
                }).Start2("cmdBestaetigen_Click");
            }
            catch (Exception exception)
            {
                this.sleepDuration = 2000;
                TMessageBox.ShowError("Fehler 2 beim Hochladen der Rückbestätigungen.", exception, "Gutschein Clearing");
                this.conf.cmdManuell.IsEnabled = true;
                this.conf.cmdBestaetigen.IsEnabled = true;
            }
        }

        private static void UploadLieferung(BelegConf beleg)
        {
            SAPBO.BestaetigeLieferung(beleg);
        }

        /// <summary>
        /// Clears the details at once and shows the busy indicator, then debounces: each change
        /// stops and restarts the timer. Example: changes at 0, 200 and 400 ms give one
        /// LoadLieferungenDetails call at about 900 ms.
        /// </summary>
        private void lvLieferungen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetState(true);
            if (this.dtLoadDetails == null)
            {
                // Background priority lets the tick wait until higher-priority dispatcher work is
                // done.
                this.dtLoadDetails = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 500), DispatcherPriority.Background, new EventHandler(this.LoadLieferungenDetails), base.Dispatcher);
            }
            this.dtLoadDetails.Stop();
            this.conf.lvPositionenGeliefert.ItemsSource = null;
            this.conf.lvPositionenGebucht.ItemsSource = null;
            this.conf.pvLB.Dokumente.Items.Clear();
            this.dtLoadDetails.Start();
        }

        private void LoadLieferungenDetails(object sender, EventArgs args)
        {
            // Stopping first makes this a one-shot call per restart of the timer.
            this.dtLoadDetails.Stop();
            if (this.conf.lvLieferungen.SelectedItem is BelegConf)
            {
                lock (this.en)
                {
                }
                this.conf.lvPositionenGeliefert.ItemsSource = null;
                this.conf.lvPositionenGebucht.ItemsSource = null;
                this.SetState(false);
            }
            else
            {
                this.conf.lvPositionenGeliefert.ItemsSource = null;
                this.conf.lvPositionenGebucht.ItemsSource = null;
                this.conf.pvLB.Dokumente.Items.Clear();
                this.SetState(false);
                this.conf.lvLieferungen.Focus();
            }
        }

        /// <summary>
        /// true shows and starts the indicator over the document viewer, false stops it; the
        /// visibility itself comes from PermissionManagerUI.GetVB.
        /// </summary>
        private void SetState(bool bIsEnabled)
        {
            this.conf.throbberDocViewer.Visibility = PermissionManagerUI.GetVB(bIsEnabled);
            if (bIsEnabled)
            {
                this.conf.throbberDocViewer.Start();
            }
            else
            {
                this.conf.throbberDocViewer.Stop();
            }
        }
    }
}
