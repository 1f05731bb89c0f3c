/*
 * Implements part of the main window's behaviour: it keeps the document preview in step with the
 * assigned-document and queue lists, routes keyboard shortcuts from several tabs, runs the
 * master-data export, and handles bulk deletion of master and settlement data. It also starts the
 * external help program. After the export dialog, the code either turns reported errors into a
 * printable report in the preview tab, or it works with before and after snapshots. In that second
 * case it loads all Aktion, Coupon and Unternehmen rows, marks them exported through SPAccess,
 * loads them again from a fresh context and logs every ExportStatus that changed. Export, import
 * and master-data deletion end by reloading master data through mcb, so the views show the new
 * database state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using RalleLio;

using SelviLia;
using AIT2CouponingData;

using BLL;

using DAL;

using Ribbon.Ribbon;

using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Documents.Serialization;


namespace WelneVio
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        /// <summary>
        /// Brings the selections in Dokumente (assigned) and DokumenteQueue (queue) into line with
        /// the viewer's current document. When both lists have a selection, a selection for which
        /// IstO1UngleichNullUndO1ungleichO2 holds against the shown document is cleared. If neither
        /// list then has a selection, or both are empty, the viewer is emptied. Finally, a list
        /// that still selects the shown document sets the label in docBelegViewer and re-marks its
        /// item container. The clearing runs first so that a stale selection cannot keep an
        /// outdated document on screen.
        /// </summary>
        private void CheckifSelectedDocumentExists(Buchungsstatus currState, PreviewListBox pvLB, TDocumentViewer dv)
        {
            // Comparison happens only when both lists have a selection; with one selection or
            // none, this block is skipped and nothing is cleared here.
            if (pvLB.Dokumente.SelectedItem != null && pvLB.DokumenteQueue.SelectedItem != null)
            {
                if (IstO1UngleichNullUndO1ungleichO2(pvLB.Dokumente.SelectedItem, dv.CurrentDocument))
                {
                    pvLB.Dokumente.SelectedItem = null;
                }
                if (IstO1UngleichNullUndO1ungleichO2(pvLB.DokumenteQueue.SelectedItem, dv.CurrentDocument))
                {
                    pvLB.DokumenteQueue.SelectedItem = null;
                }
            }

            // The nested checks reset the viewer only when neither list offers a selected item. A
            // selection in just one of the lists is enough to keep the current document.
            if (pvLB.Dokumente.Items.Count == 0 || pvLB.Dokumente.SelectedItem == null)
            {
                if (pvLB.DokumenteQueue.Items.Count == 0 || pvLB.DokumenteQueue.SelectedItem == null)
                {
                    // Setting CurrentDocument to null also stops the two blocks below from
                    // matching, because each needs a non-null selection equal to it.
                    dv.CurrentDocument = null;
                    dv.SetDocument(null, null, false);
                    dv.ClearZugeordnet();
                }
            }

            if (pvLB.Dokumente.SelectedItem != null && pvLB.Dokumente.SelectedItem == dv.CurrentDocument)
            {
                // The second argument is false for the assigned list and true for the queue. The
                // third is true only when a DBDokument exists and is flagged IstGeloescht, so a
                // document without a database record counts as not deleted.
                currState.docBelegViewer.SetSource("zum Beleg zugeordnet", false, dv.CurrentDocument.DBDokument != null && dv.CurrentDocument.DBDokument.IstGeloescht, currState.StateIsViewing);

                // ContainerFromItem returns null when no container has been generated for the
                // item, for example in a virtualized list. The type test keeps the cast from
                // producing a null reference.
                if (pvLB.Dokumente.ItemContainerGenerator.ContainerFromItem(pvLB.Dokumente.SelectedItem) is ListBoxItem)
                {
                    (pvLB.Dokumente.ItemContainerGenerator.ContainerFromItem(pvLB.Dokumente.SelectedItem) as ListBoxItem).IsSelected = true;
                }
            }

            if (pvLB.DokumenteQueue.SelectedItem != null && pvLB.DokumenteQueue.SelectedItem == dv.CurrentDocument)
            {
                currState.docBelegViewer.SetSource("in der Warteschlange", true, dv.CurrentDocument.DBDokument != null && dv.CurrentDocument.DBDokument.IstGeloescht, currState.StateIsViewing);

                if (pvLB.DokumenteQueue.ItemContainerGenerator.ContainerFromItem(pvLB.DokumenteQueue.SelectedItem) is ListBoxItem)
                {
                    (pvLB.DokumenteQueue.ItemContainerGenerator.ContainerFromItem(pvLB.DokumenteQueue.SelectedItem) as ListBoxItem).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Repeats the label step from the end of CheckifSelectedDocumentExists without touching
        /// the selections or the viewer's document. It refreshes only the source text and the
        /// deleted flag for whichever list selects the shown document.
        /// </summary>
        private void CheckGeloeschtMarkierung(Buchungsstatus currState, PreviewListBox pvLB, TDocumentViewer dv)
        {
            if (pvLB.Dokumente.SelectedItem != null && pvLB.Dokumente.SelectedItem == dv.CurrentDocument)
            {
                currState.docBelegViewer.SetSource("zum Beleg zugeordnet", false, dv.CurrentDocument.DBDokument != null && dv.CurrentDocument.DBDokument.IstGeloescht, currState.StateIsViewing);
            }

            if (pvLB.DokumenteQueue.SelectedItem != null && pvLB.DokumenteQueue.SelectedItem == dv.CurrentDocument)
            {
                currState.docBelegViewer.SetSource("in der Warteschlange", true, dv.CurrentDocument.DBDokument != null && dv.CurrentDocument.DBDokument.IstGeloescht, currState.StateIsViewing);
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true; //  Do not use Application.Current.MainWindow.IsActive because this blocks the menus when a window is opened (modal)
        }

        /// <summary>
        /// Ctrl+N and Ctrl+E/Ctrl+B on the Aktion tab are handled by the shared checker.
        /// </summary>
        private void tiAktion_KeyDown(object sender, KeyEventArgs e)
        {
            this.CheckNewGeschaeftsPartnerKeydown(e);
        }

        private void tiCoupon_KeyDown(object sender, KeyEventArgs e)
        {
            this.CheckNewGeschaeftsPartnerKeydown(e);
        }

        /// <summary>
        /// Shared by the KeyDown handlers of the Aktion, Coupon, Kunden, Unternehmen and Benutzer
        /// tabs. Ctrl+N calls NewGeschaeftspartner with null, null and 0; Ctrl+E and Ctrl+B both
        /// open master-data editing. The modifiers must be exactly Control, so Ctrl+Shift+N or
        /// Alt+Ctrl+E are ignored.
        /// </summary>
        private void CheckNewGeschaeftsPartnerKeydown(KeyEventArgs e)
        {
            if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Marking the event handled stops it from bubbling on to parent elements and being
                // processed a second time.
                e.Handled = true;
                NewGeschaeftspartner(null, null, 0);
            }
            else if (e.Key == Key.E || e.Key == Key.B)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    e.Handled = true;
                    DoEditStammdaten();
                }
            }
        }

        private void tcSonderbuchungenMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delegates to tcSubTabControl_SelectionChanged with the same sender and arguments.
            this.tcSubTabControl_SelectionChanged(sender, e);
        }

        private void GotFocus_SelectAll(object sender, RoutedEventArgs e)
        {
            // Handles both TextBox and PasswordBox, so the same handler can be attached to either
            // kind of field. Any other sender is ignored.
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
            }
            if (sender is PasswordBox)
            {
                (sender as PasswordBox).SelectAll();
            }
        }

        private void tiJournal_Selected(object sender, RoutedEventArgs e)
        {
            // Loads the journal list (with false) first, and only then schedules the delayed
            // focus, so the list already holds its items when it receives focus.
            this.LoadJournalListView(false);
            this.SelectJournalDelayed();
        }

        private void SelectJournalDelayed()
        {
            // A background thread waits 500 ms and then sets focus to lvJournal. Dispatcher.Invoke
            // is needed because WPF controls may only be accessed from the thread that owns them.
            new Thread(() =>
            {
                Thread.Sleep(500);
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => { lvJournal.Focus(); }));
            }).Start2("SelectJournalDelayed");
        }

        /// <summary>
        /// Export flow: fill the data-service ids, run the dialog in export mode, then act on
        /// dlg.Result. A null result skips all result handling and only reloads master data. On an
        /// exception, a non-empty error list becomes a printable report; without such a list, the
        /// raw exception is shown. On success, the rows are compared before and after they are
        /// marked as exported.
        /// </summary>
        private void rbDaDiExportieren_Click(object sender, RoutedEventArgs e)
        {
            SPAccess.FillDatendienstId();
            SPAccess.FillDatendienstIdUnternehmen();

            // true selects export mode; the import handler opens the same dialog with false.
            // ShowDialog blocks until the dialog closes, so dlg.Result is final when it is read
            // below.
            Dialoge.DatendienstUpdateInfoDialog dlg = new Dialoge.DatendienstUpdateInfoDialog(true) { Owner = this };
            dlg.ShowDialog();

            if (dlg.Result != null)
            {
                if (dlg.Result.ExceptionOccured)
                {
                    if (dlg.Result.Fehler != null && dlg.Result.Fehler.Count > 0)
                    {
                        ListenBO lbo = new ListenBO(Dispatcher);
                        lbo.AktuelleListe = ListenArt.ExportFehler;
                        lbo.PrintTicketName = "Export-Fehlerbericht";
                        // The ListenBO is set to the ExportFehler list kind and given a print
                        // ticket name before it builds the report from the error list.
                        lbo.CreateFehlerbericht(dlg.Result.Fehler);

                        XpsDocument xpsd = lbo.GetXpsDocument();

                        // The viewer receives the fixed document sequence for display, the job
                        // name, the XPS document and its bytes.
                        docViewer.Document = xpsd.GetFixedDocumentSequence();
                        docViewer.JobName = lbo.GetPrintTicketName();
                        docViewer.XpsDocument = lbo.GetXpsDocument();
                        docViewer.XPSBytes = lbo.GetDocumentBytes(); ;

                        // Shows the preview tab and selects it, so the error report appears at
                        // once.
                        tabDruckvorschau.Visibility = PermissionManagerUI.GetVB(true);
                        tabDruckvorschau.IsSelected = true;
                    }
                    else
                    {
                        ExceptionManager.ShowErrorWithOK("Fehler beim Exportieren der Stammdaten!\r\n\r\n" + dlg.Result.Exception);
                    }
                }
                else
                {
                    // ORANGE MARKIEREN

                    List<DAL.Aktion> aktVorher;
                    List<DAL.Coupon> cpVorher;
                    List<DAL.Unternehmen> untVorher;

                    // The before snapshot: every Aktion, Coupon and Unternehmen row is loaded into
                    // memory from a new context before anything is marked.
                    using (var norm = DT.GetNewNormEntities())
                    {
                        aktVorher = norm.Aktion.ToList();
                        cpVorher = norm.Coupon.ToList();
                        untVorher = norm.Unternehmen.ToList();


                        // Passes the context's SQL connection, null and seven ExportStatus values
                        // (Neu, Online, Geaendert, Abgelaufen, AbgelaufenG, Deaktiviert,
                        // ZuDeaktivieren). The update happens in the database, not in the lists
                        // loaded above.
                        SPAccess.MarkAllStammdatenAsExported(DT.GetENSqlConnection(norm), null,
                            (int)ExportStatus.Neu, (int)ExportStatus.Online, (int)ExportStatus.Geaendert, (int)ExportStatus.Abgelaufen, (int)ExportStatus.AbgelaufenG, (int)ExportStatus.Deaktiviert, (int)ExportStatus.ZuDeaktivieren);
                    }

                    // NACH DEM EXPORT

                    List<DAL.Aktion> aktNachher;
                    List<DAL.Coupon> cpNachher;
                    List<DAL.Unternehmen> untNachher;

                    // A second new context is used so the after snapshot reads current database
                    // values. The first context's cached entities would keep the old statuses.
                    using (var norm = DT.GetNewNormEntities())
                    {
                        aktNachher = norm.Aktion.ToList();
                        cpNachher = norm.Coupon.ToList();
                        untNachher = norm.Unternehmen.ToList();
                    }


                    // NUN SCHREIBEN WIR EIN LOG, WELCHE STAMMDATEN ALLES ERFOLGREICH ODER NICHT ERFOLGREICH IN DEN STATUSZUGEÄNDERT WURDEN.

                    foreach (var un in (from v in untVorher
                                        join n in untNachher
                                            on v.UnternehmenNr equals n.UnternehmenNr
                                        select new { vorher = v, nachher = n } into p
                                        where p.vorher.UnternehmenNr == p.nachher.UnternehmenNr && p.vorher.ExportStatus != p.nachher.ExportStatus
                                        select p).ToList())
                    {
                        // Companies are paired by UnternehmenNr, and only pairs whose ExportStatus
                        // changed are kept; rows present in just one snapshot drop out of the
                        // inner join. Only ExportOK and Exportfehler are logged, and other new
                        // statuses leave no entry. Example: a row going from Neu to ExportOK with
                        // a counter going 0 -> 1 is logged under StammdatenOrange with both status
                        // texts and "Export-Zähler: 0 -> 1".
                        if (un.nachher.ExportStatus == (int)ExportStatus.ExportOK)
                        {
                            Utils.LogWithNewEntities("Unternehmen " + this.OutputBezBem(un.vorher.Bezeichnung, un.vorher.Bemerkung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)un.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)un.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(un.vorher.ExportZaehler, un.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenOrange);
                        }
                        else if (un.nachher.ExportStatus == (int)ExportStatus.Exportfehler)
                        {
                            Utils.LogWithNewEntities("Unternehmen " + this.OutputBezBem(un.vorher.Bezeichnung, un.vorher.Bemerkung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)un.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)un.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(un.vorher.ExportZaehler, un.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenOrangeFehler);
                        }
                    }

                    // Actions are paired by AktionNr in the same way, but every change is
                    // reported. ExportOK, Exportfehler and PruefungNOK each have their own log
                    // event. Any other new status shows a message box and is logged under
                    // StammdatenAktionOrangeAbgelehnt.
                    foreach (var ak in (from v in aktVorher
                                        join n in aktNachher
                                            on v.AktionNr equals n.AktionNr
                                        select new { vorher = v, nachher = n } into p
                                        where p.vorher.AktionNr == p.nachher.AktionNr && p.vorher.ExportStatus != p.nachher.ExportStatus
                                        select p).ToList())
                    {
                        if (ak.nachher.ExportStatus == (int)ExportStatus.ExportOK)
                        {
                            Utils.LogWithNewEntities("Aktion " + this.OutputBezBem(ak.vorher.Bezeichnung, ak.vorher.Beschreibung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)ak.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)ak.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(ak.vorher.ExportZaehler, ak.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenAktionOrange);
                        }
                        else if (ak.nachher.ExportStatus == (int)ExportStatus.Exportfehler)
                        {
                            Utils.LogWithNewEntities("Aktion " + this.OutputBezBem(ak.vorher.Bezeichnung, ak.vorher.Beschreibung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)ak.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)ak.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(ak.vorher.ExportZaehler, ak.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenAktionOrangeFehler);
                        }
                        else if (ak.nachher.ExportStatus == (int)ExportStatus.PruefungNOK)
                        {
                            Utils.LogWithNewEntities("Aktion " + this.OutputBezBem(ak.vorher.Bezeichnung, ak.vorher.Beschreibung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)ak.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)ak.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(ak.vorher.ExportZaehler, ak.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenAktionOrangeAbgelehnt);
                        }
                        else
                        {
                            // bei den anderen gibt es nichts grundsätzliches zu schreiben, aber trotzdem...
                            TMessageBox.Show("Die Aktion " + this.OutputBezBem(ak.vorher.Bezeichnung, ak.vorher.Beschreibung)
                                + " ging von Exportstatus: " + ExportStatusManager.GetText((ExportStatus)ak.vorher.ExportStatus, "")
                                + " auf Exportstatus " + ExportStatusManager.GetText((ExportStatus)ak.nachher.ExportStatus, "")
                                + " über, wurde aber nie exportiert!");

                            // The message box above is modal, so each such action needs its own
                            // confirmation before the loop goes on and the summary appears.
                            Utils.LogWithNewEntities("Aktion " + this.OutputBezBem(ak.vorher.Bezeichnung, ak.vorher.Beschreibung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)ak.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)ak.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(ak.vorher.ExportZaehler, ak.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenAktionOrangeAbgelehnt);
                        }
                    }

                    foreach (var cp in (from v in cpVorher
                                        join n in cpNachher
                                            on v.CouponNr equals n.CouponNr
                                        select new { vorher = v, nachher = n } into p
                                        where p.vorher.CouponNr == p.nachher.CouponNr && p.vorher.ExportStatus != p.nachher.ExportStatus
                                        select p).ToList())
                    {
                        // Coupons follow the same rules as actions, including the message box for
                        // other statuses, and reuse the action log event IDs. Coupon and action
                        // entries therefore share event IDs in the log.
                        if (cp.nachher.ExportStatus == (int)ExportStatus.ExportOK)
                        {
                            Utils.LogWithNewEntities("Coupon " + this.OutputBezBem(cp.vorher.Bezeichnung, cp.vorher.Bemerkung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)cp.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)cp.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(cp.vorher.ExportZaehler, cp.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenAktionOrange);
                        }
                        else if (cp.nachher.ExportStatus == (int)ExportStatus.Exportfehler)
                        {
                            Utils.LogWithNewEntities("Coupon " + this.OutputBezBem(cp.vorher.Bezeichnung, cp.vorher.Bemerkung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)cp.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)cp.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(cp.vorher.ExportZaehler, cp.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenAktionOrangeFehler);
                        }
                        else if (cp.nachher.ExportStatus == (int)ExportStatus.PruefungNOK)
                        {
                            Utils.LogWithNewEntities("Coupon " + this.OutputBezBem(cp.vorher.Bezeichnung, cp.vorher.Bemerkung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)cp.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)cp.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(cp.vorher.ExportZaehler, cp.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenAktionOrangeAbgelehnt);
                        }
                        else
                        {
                            // bei den anderen gibt es nichts grundsätzliches zu schreiben, aber trotzdem...
                            TMessageBox.Show("Der Coupon " + this.OutputBezBem(cp.vorher.Bezeichnung, cp.vorher.Bemerkung)
                                + " ging von Exportstatus: " + ExportStatusManager.GetText((ExportStatus)cp.vorher.ExportStatus, "")
                                + " auf Exportstatus " + ExportStatusManager.GetText((ExportStatus)cp.nachher.ExportStatus, "")
                                + " über, wurde aber nie exportiert!");

                            Utils.LogWithNewEntities("Coupon " + this.OutputBezBem(cp.vorher.Bezeichnung, cp.vorher.Bemerkung)
                                + "Exportstatus: " + ExportStatusManager.GetText((ExportStatus)cp.vorher.ExportStatus, "")
                                + " -> " + ExportStatusManager.GetText((ExportStatus)cp.nachher.ExportStatus, "")
                                + this.OutputExportZaehler(cp.vorher.ExportZaehler, cp.nachher.ExportZaehler),
                                (int)VALog.LogEventID.StammdatenAktionOrangeAbgelehnt);
                        }
                    }


                    // The dialog's result text is shown only after every change entry has been
                    // written.
                    ExceptionManager.ShowInfoWithOK(dlg.Result.Result);
                }
            }

            // The reload runs in every case, including a null result or a failed export.
            mcb.ReloadStammdaten();

            // Only a successful export switches to the System tab and then to its Protokoll
            // sub-tab.
            if (dlg.Result != null && !dlg.Result.ExceptionOccured)
            {
                tiSystem.IsSelected = true;
                tiProtokoll.IsSelected = true;
            }
        }

        /// <summary>
        /// Builds the counter suffix for log texts. Equal values give "Export-Zähler:
        /// (unverändert)"; otherwise, for example, old 2 and new 3 give "Export-Zähler: 2 -&gt; 3".
        /// Either way the suffix starts on a new line.
        /// </summary>
        private string OutputExportZaehler(int old, int neu)
        {
            if (old == neu)
            {
                return "\r\nExport-Zähler:  (unverändert)";
            }

            return "\r\nExport-Zähler: " + old.ToString() + " -> " + neu.ToString();
        }

        /// <summary>
        /// Builds the heading of a log or message text. When Bem is null, empty or whitespace, the
        /// result is Bez plus ":". Otherwise Bez and Bem go on separate lines, with ":" after Bem.
        /// Example: Bez "Sommer" and Bem "" give "Sommer:\r\n"; with Bem "Rabatt" the result is
        /// "Sommer\r\nRabatt:\r\n".
        /// </summary>
        private string OutputBezBem(string Bez, string Bem)
        {
            if (string.IsNullOrWhiteSpace(Bem))
            {
                return Bez + ":\r\n";
            }

            return Bez + "\r\n" + Bem + ":\r\n";
        }

        /// <summary>
        /// Opens the same update dialog in import mode (false), ignores its result and reloads
        /// master data afterwards.
        /// </summary>
        private void rbSuchtmittelImportieren_Click(object sender, RoutedEventArgs e)
        {
            Dialoge.DatendienstUpdateInfoDialog dlg = new Dialoge.DatendienstUpdateInfoDialog(false) { Owner = this };
            dlg.ShowDialog();

            mcb.ReloadStammdaten();
        }

        /// <summary>
        /// Bulk deletion of coupons and companies is refused when SPAccess reports that it cannot
        /// be done; otherwise the user must confirm. The using block gives the cursor back to cm on
        /// every way out, including the early return.
        /// </summary>
        private void rbDaDiAlleLoeschen_Click(object sender, RoutedEventArgs e)
        {
            using (CursorManager cm = new CursorManager(this, true))
            {
                if (!SPAccess.CanDeleteAllCouponAndUnternehmen())
                {
                    // The cursor is reset before each message box, so no wait cursor shows while
                    // the dialog waits for input.
                    cm.ShowDefault();
                    ExceptionManager.ShowErrorWithOK("Der Coupon- / Unternehmensstamm kann nicht gesamthaft gelöscht werden, da bereits Buchungen vorgenommen wurden.");
                    return;
                }

                var res = TMessageBox.Show("Möchten Sie wirklich ALLE Coupons und ALLE Unternehmen löschen?", "Gutschein Clearing",
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Exclamation);

                if (res == MessageBoxResult.Yes)
                {
                    try
                    {
                        cm.ShowWait();
                        SPAccess.DeleteAllCouponAndUnternehmen();
                        Utils.LogWithNewEntities("Coupons- / Unternehmensstamm erfolgreich gelöscht!", (int)VALog.LogEventID.StammdatenDaDiAlleGeloescht);
                        // Master data is reloaded only after a successful deletion and its log
                        // entry.
                        mcb.ReloadStammdaten();
                    }
                    catch (Exception ex)
                    {
                        // On failure, pending changes in the coupbo context are rejected, and its
                        // Coupon and CouponInhalt sets are re-read with StoreWins. Cached entities
                        // then match the database again.
                        DT.RejectChanges(coupbo.en);
                        coupbo.en.Refresh(RefreshMode.StoreWins, coupbo.en.Coupon);
                        coupbo.en.Refresh(RefreshMode.StoreWins, coupbo.en.CouponInhalt);

                        cm.ShowDefault();
                        TMessageBox.ShowError("Fehler beim Löschen des Datenstamms.\r\n\r\n" + ex.ToString(), "Gutschein Clearing");
                    }
                }
            }
        }

        private void tiKunden_KeyDown(object sender, KeyEventArgs e)
        {
            this.CheckNewGeschaeftsPartnerKeydown(e);
        }

        private void tiUnternehmen_KeyDown(object sender, KeyEventArgs e)
        {
            this.CheckNewGeschaeftsPartnerKeydown(e);
        }

        private void tiBenutzer_KeyDown(object sender, KeyEventArgs e)
        {
            this.CheckNewGeschaeftsPartnerKeydown(e);
        }

        /// <summary>
        /// Returns the single docViewer whatever list kind is passed.
        /// </summary>
        private TDocumentViewer GetDocumentViewer(ListenArt listenArt)
        {
            return this.docViewer;
        }

        private void btnPrintDefaultPrinter_Click(object sender, RoutedEventArgs e)
        {
            // Prints the viewer's current document on the default printer.
            this.docViewer.PrintOnDefaultPrinter();
        }

        /// <summary>
        /// Walks from the clicked element up the visual tree until it reaches a ListViewItem, or
        /// until GetParent returns null at the top of the tree.
        /// </summary>
        private void lvJournal_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Get the clicked ListViewItem
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            while ((originalSource != null) && !(originalSource is ListViewItem))
                originalSource = VisualTreeHelper.GetParent(originalSource);
        }

        /// <summary>
        /// Updates the permission-dependent master-data state before _BuchungsstatusInfo selects
        /// the Benutzer tab.
        /// </summary>
        private void tiStammdaten_Selected(object sender, RoutedEventArgs e)
        {
            PermissionManagerUI.SubUpdateStammdaten();

            _BuchungsstatusInfo.Select(this.tiBenutzer);
        }

        /// <summary>
        /// Settlement data is deleted only after three checks pass. The button must be enabled, the
        /// InputBox must be confirmed, and the typed text must be exactly "alle löschen", with case
        /// and spacing as given. The duration is measured with a Stopwatch and written to the log,
        /// and then LoadDatenbestand refreshes the data view.
        /// </summary>
        private void btnDatenLoeschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (CursorManager cm = new CursorManager(this, true))
                {
                    // Returning inside the using block still disposes cm, so the cursor does not
                    // stay in its wait state.
                    if (!btnDatenLoeschen.IsEnabled) { return; }

                    Dialoge.InputBox ibox = new Dialoge.InputBox("Abrechnungsdaten komplett löschen",
                        "Achtung, Sie sind im Begriff, sämtliche Abrechnungsdaten zu löschen. Bitte führen Sie diese Aktion nur durch, wenn Sie dies mit allen Abwicklern abgesprochen haben, oder noch keine Daten übermittelt haben." +
                        "\r\n\r\nGeben Sie als Bestätigung \"alle löschen\" ein, wenn Sie diese Operation durchführen möchten!", Dialoge.ValueType.String, "", "imgLoeschen", "Bestätigung:") { Owner = this, Width = 470, WindowStartupLocation = WindowStartupLocation.CenterOwner };

                    // The normal cursor is restored while the user types the confirmation; the
                    // wait cursor comes back only after the dialog is accepted.
                    cm.ShowDefault();

                    if (ibox.ShowDialog().Value)
                    {
                        cm.ShowWait();

                        if (ibox.Result == "alle löschen")
                        {
                            Stopwatch stw = new Stopwatch();
                            stw.Start();
                            SPAccess.DeleteNewData();
                            stw.Stop();

                            Utils.LogWithNewEntities("Abrechnungsdaten komplett gelöscht, Dauer: " + stw.ElapsedMilliseconds.ToString() + " ms.", (int)VALog.LogEventID.AbrechnungsdatenKomplettGeloescht);
                            cm.ShowDefault();
                            TMessageBox.Show("Abrechnungsdaten erfolgreich gelöscht!");

                            LoadDatenbestand();
                        }
                        else
                        {
                            TMessageBox.Show("Die Löschung wurde wegen einer ungültigen Bestätigung nicht durchgeführt!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch covers creating the dialog as well as the deletion, and shows the full
                // exception text.
                TMessageBox.ShowError("Fehler beim Löschen der Abrechnungsdaten!\r\n\r\nAusführliche Fehlermeldung:\r\n" + ex.ToString(), "Gutschein Clearing");
            }
        }

        /// <summary>
        /// Throws away cached Dokument and DokumentZuordnung values in the shared ASEntities
        /// context by re-reading them from the database.
        /// </summary>
        private static void ReloadAll()
        {
            BLL.DT.ASEntities.Refresh(RefreshMode.StoreWins, BLL.DT.ASEntities.Dokument);
            BLL.DT.ASEntities.Refresh(RefreshMode.StoreWins, BLL.DT.ASEntities.DokumentZuordnung);
        }

        private void ambHilfe_Click(object sender, RoutedEventArgs e)
        {
            StartHilfe();
        }

        private static void StartHilfe()
        {
            // The parameterless overload passes an empty URL suffix.
            StartHilfe("");
        }

        /// <summary>
        /// Starts QuasaLix.exe from the assembly folder with no window and with redirected streams.
        /// Its arguments are the help zip in that folder, the URL suffix and a log path under
        /// Logging.GLOBAL_Pfad. The full command line is logged first, so a failed start can be
        /// traced.
        /// </summary>
        private static void StartHilfe(string URLSuffix)
        {
            Process process = null;
            try
            {
                string LogPfad = Path.Combine(Logging.GLOBAL_Pfad, "AIT2COUPHilfe");

                process = new Process();

                process.StartInfo = new ProcessStartInfo();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.FileName = RalleLio.App.GetAssemblyPath() + "\\QuasaLix.exe";
                process.StartInfo.Arguments = " /zip=\"" + RalleLio.App.GetAssemblyPath() + "\\" + Fixwerte.HILFEZIP + "\"  /url=\"" + URLSuffix + "\" /log=\"" + LogPfad + "\"";

                Logging.WriteMessage("QuasaLix", "Aufruf QuasaLix: \"" + process.StartInfo.FileName + "\" " + process.StartInfo.Arguments);

                ControlHelper.AllowSetForegroundWindow(-1);

                // Process.Start returns false when no new process was started. That case goes to
                // the catch block below like any exception.
                if (!process.Start())
                {
                    throw new Exception("Hilfe-Prozess unerwartet beendet {ExitCode: " + process.ExitCode + "}!");
                }

                // Runs only after a successful start, with the global log folder, the help log
                // name and the ".log" extension.
                Logging.LoescheLogs(Logging.GLOBAL_Pfad, "AIT2COUPHilfe", ".log");
            }
            catch (Exception ex)
            {
                string errString = "Die Hilfe steht nicht zur Verfügung. Bitte wenden Sie sich an den Kundendienst!\r\n\r\n (Code: ";

                // Reading ExitCode throws when the process has not exited or never started. The
                // read is therefore wrapped, and "?" is used instead, as it is when process was
                // never created.
                if (process != null)
                {
                    try
                    {
                        errString += process.ExitCode.ToString();

                    }
                    catch
                    {
                        errString += "?";
                    }
                }
                else
                {
                    errString += "?";
                }

                errString += ")";

                SelviLia.TMessageBox.ShowError(errString, ex, "Gutschein Clearing");
            }
        }

        private void LoadRueckBestaetitung()
        {
        }

        /// <summary>
        /// Always enables the Escape command and marks the query handled, so it does not travel
        /// further.
        /// </summary>
        private void EscapePressedCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Escape closes the print preview.
        /// </summary>
        private void EscapePressedExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            this.CloseDruckvorschau();
        }

        /// <summary>
        /// Enter in the user-name field moves focus to the password box only when that box is still
        /// empty. Otherwise the key is left unhandled and goes on to other handlers.
        /// </summary>
        private void txtBenutzer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (String.IsNullOrWhiteSpace(this.txtPasswort.Password))
                {
                    this.txtPasswort.Focus();
                    e.Handled = true;
                }
            }
        }
    }    
}
