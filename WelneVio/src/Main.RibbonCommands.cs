/*
 * Ribbon and menu handlers of the main window that act on journal entries (Beleg), the data
 * service, the sync with the merchandise system (Warenwirtschaft) and the print preview. Journal
 * handlers take the Beleg items selected in lvJournal. They change or delete them through the
 * entities' own context, through jbo or through a separate BelegBO, then call
 * LoadJournalListView(false) so the list shows the new state. The data-service handlers run the
 * helper executable in the install directory, first with "/start" and then with a task switch, and
 * ProcessExitCode turns its exit code into a message. Long operations run inside a CursorManager,
 * which is switched back to the default cursor before any message box is shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using SelviLia;
using AIT2CouponingData;
using WelneVio.Dialoge;
using BLL;
using DAL;
using Microsoft.Win32;
using PdfSharp.Xps;
using Expression = System.Linq.Expressions.Expression;
using System.Diagnostics;
using Ribbon;
using TaskDialogInterop;

namespace WelneVio
{
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        /// <summary>
        /// Copies the fixed document sequence of an XPS document into a new XPS package held in
        /// memory, or returns null when the source has no sequence. A second XpsDocument is opened
        /// over a Package created on the stream and written with an XpsDocumentWriter. Both are
        /// closed before return so that the package parts are written out, while the MemoryStream
        /// itself stays open for the caller.
        /// </summary>
        static System.IO.MemoryStream XPSToMemoryStream(System.Windows.Xps.Packaging.XpsDocument docSource)
        {
            System.Windows.Documents.FixedDocumentSequence fds = docSource.GetFixedDocumentSequence();
            if (fds == null)
                return null;
            MemoryStream streamXps = new MemoryStream();
            Package package = Package.Open(streamXps, FileMode.Create);
            XpsDocument xpsDocumentCopy = new XpsDocument(package);
            XpsDocument.CreateXpsDocumentWriter(xpsDocumentCopy).Write(fds);
            xpsDocumentCopy.Close();
            package.Close();
            return streamXps;
        }

        /// <summary>
        /// Deletes the selected journal entries in two passes over the same Beleg objects: the
        /// first pass flags and saves, the second deletes.
        /// </summary>
        private void ribJournalDelete_Click(object sender, RoutedEventArgs e)
        {
            // OfType skips selected items that are not a Beleg. Each EnsureLoad pulls the related
            // collection before it is walked. ReorgFlag is set on single positions, positions,
            // documents and the Beleg, and SaveChanges runs once per Beleg, so the flags reach the
            // store before any row is removed.
            foreach (Beleg beleg in lvJournal.SelectedItems.OfType<Beleg>().ToList())
            {
                beleg.Position.EnsureLoad();
                foreach (Position pos in beleg.Position.ToList())
                {
                    pos.EinzelPosition.EnsureLoad();
                    foreach (EinzelPosition ep in pos.EinzelPosition.ToList())
                    {
                        ep.ReorgFlag = true;
                    }
                    // Debug rows are loaded here but get no ReorgFlag; only single positions,
                    // positions, documents and the Beleg are flagged.
                    pos.PositionDebug.EnsureLoad();
                    pos.ReorgFlag = true;
                }
                beleg.DokumentZuordnung.EnsureLoad();
                foreach (DokumentZuordnung docu in beleg.DokumentZuordnung.ToList())
                {
                    docu.Dokument.EnsureLoad();
                    foreach (Dokument doc in docu.Dokument.ToList())
                    {
                        doc.ReorgFlag = true;
                        /*Bestzandteil wird nicht gelöscht, da es in einem anderen Journaleintrag benutzt werden kann
                       * ausserdem würden die verlinkten Belege verwaisen
                        */
                    }
                }
                beleg.ReorgFlag = true;
                beleg.GetContext().SaveChanges();
            }
            // The second pass deletes children before their parents: single positions and debug
            // rows, then the position, then each document before its link row, and the Beleg last.
            // SaveChanges runs once per Beleg. Every collection is copied with ToList first,
            // because DeleteObject also removes the entity from the navigation collection that the
            // loop walks.
            foreach (Beleg beleg in lvJournal.SelectedItems.OfType<Beleg>().ToList())
            {
                beleg.Position.EnsureLoad();
                foreach (Position pos in beleg.Position.ToList())
                {
                    // No EnsureLoad here; the pass relies on the single positions loaded in the
                    // first pass, because these are the same Beleg instances and contexts.
                    foreach (EinzelPosition ep in pos.EinzelPosition.ToList())
                    {
                        ep.GetContext().DeleteObject(ep);
                    }
                    pos.PositionDebug.EnsureLoad();
                    foreach (PositionDebug dp in pos.PositionDebug.ToList())
                    {
                        dp.GetContext().DeleteObject(dp);
                    }
                    pos.GetContext().DeleteObject(pos);
                }
                foreach (DokumentZuordnung docu in beleg.DokumentZuordnung.ToList())
                {
                    foreach (Dokument doc in docu.Dokument.ToList())
                    {
                        doc.GetContext().DeleteObject(doc);
                        /*Bestzandteil wird nicht gelöscht, da es in einem anderen Journaleintrag benutzt werden kann
                         * ausserdem würden die verlinkten Belege verwaisen*/
                    }
                    docu.GetContext().DeleteObject(docu);
                }
                beleg.GetContext().DeleteObject(beleg);
                beleg.GetContext().SaveChanges();
            }
            // Reloads the journal so the deleted entries disappear from the list.
            LoadJournalListView(false);
        }

        /// <summary>
        /// After a Yes answer, empties the PV master data through a stored-procedure call and logs
        /// the success. On failure, pending changes in the shared context coupbo.en are rejected
        /// and Coupon and CouponInhalt are refreshed with StoreWins. This makes that context match
        /// the database again before the full exception text is shown.
        /// </summary>
        private void rbDaDiPVLoeschen_Click(object sender, RoutedEventArgs e)
        {
            using (CursorManager cursorManager = new CursorManager(this, true))
            {
                if (TMessageBox.Show("Möchten Sie den PV-Stamm leeren?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The wait cursor is switched on only after the confirmation, so the
                        // question itself appears with the normal cursor.
                        cursorManager.ShowWait();
                        DAL.SPAccess.DeleteAllPV();
                        Utils.LogWithNewEntities("PV-Stamm erfolgreich gelöscht!", 10007);
                    }
                    catch (Exception x)
                    {
                        DT.RejectChanges(coupbo.en);
                        coupbo.en.Refresh(System.Data.Objects.RefreshMode.StoreWins, coupbo.en.Coupon);
                        coupbo.en.Refresh(System.Data.Objects.RefreshMode.StoreWins, coupbo.en.CouponInhalt);
                        cursorManager.ShowDefault();
                        TMessageBox.ShowError("Fehler beim Löschen des Datenstamms.\r\n\r\n" + x.ToString(), "Gutschein Clearing");
                    }
                }
            }
        }

        /// <summary>
        /// Fetches coupons and companies from the data service through the helper executable and
        /// then reloads the master data.
        /// </summary>
        private void rbDaDiAbrufen_Click(object sender, RoutedEventArgs e)
        {
            // The overwrite warning is shown only when ZentraleInstanzUndSSU returns true; for any
            // other result the download starts without asking. Only an answer other than Yes
            // returns early.
            if (PermissionManagerUI.ZentraleInstanzUndSSU() == true)
                if (TMessageBox.Show("Wollen Sie die Coupons und Unternehmen wirklich vom Datendienst abfragen?\r\n\r\nDies überschreibt möglicherweise lokal vorgenommene Änderungen!",
                    "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Warning, true) != MessageBoxResult.Yes)
                    return;
            using (CursorManager cursorManager = new CursorManager(this, true))
            {
                try
                {
                    // A missing helper executable is reported as a damaged installation, and no
                    // process is started.
                    string sPath = Fixwerte.GetInstallDirectory() + "\\SelsaVio.exe";
                    if (File.Exists(sPath))
                    {
                        // The "/start" run is waited for without a timeout. The "/forcedadi" run
                        // is waited for up to 120000 ms, two minutes, before its exit code is
                        // evaluated.
                        using (System.Diagnostics.Process proc = DAL.Consts.PrepareProcess(sPath, "/start"))
                        {
                            proc.WaitForExit();
                        }
                        using (System.Diagnostics.Process proc = DAL.Consts.PrepareProcess(sPath, "/forcedadi"))
                        {
                            proc.WaitForExit(120000);
                            ProcessExitCode(cursorManager, proc);                            
                        }
                        // The master data is reloaded after every exit code, since ProcessExitCode
                        // only reports the result and throws nothing.
                        mcb.ReloadStammdaten();
                    }
                    else
                    {
                        TMessageBox.Show("Fehler - Die Installation ist beschädigt!");
                    }
                }
                catch (Exception x)
                {
                    cursorManager.ShowDefault();
                    TMessageBox.Show("Fehler beim Durchführen der Operation:\r\n" + x.ToString());
                }
            }
        }

        /// <summary>
        /// Maps the helper's exit code to a message: 11 means full success, 10 a successful
        /// download with a failed import, 1 a failed download with the cached version imported, and
        /// 0 a failed download and import. Any other code gives an unknown-error message. Every
        /// branch resets the cursor first.
        /// </summary>
        private static void ProcessExitCode(CursorManager cm, Process proc)
        {
            if (proc.ExitCode == 11)
            {
                cm.ShowDefault();
                TMessageBox.Show("Alles OK!");
            }
            else if (proc.ExitCode == 10)
            {
                cm.ShowDefault();
                TMessageBox.ShowError("Herunterladen OK, aber Fehler beim Einspielen!", "Gutschein Clearing");
            }
            else if (proc.ExitCode == 1)
            {
                cm.ShowDefault();
                TMessageBox.ShowError("Herunterladen fehlgeschlagen, aber zwischengespeicherte Version erfolgreich eingespielt!", "Gutschein Clearing");
            }
            else if (proc.ExitCode == 0)
            {
                cm.ShowDefault();
                TMessageBox.ShowError("Herunterladen/Einspielen fehlgeschlagen!", "Gutschein Clearing");
            }
            else
            {
                cm.ShowDefault();
                TMessageBox.Show("Unbekannter Fehler beim Durchführen der Operation!");
            }
        }

        /// <summary>
        /// Runs the same two-step helper call as the data-service download, but with "/forcepv" for
        /// the PV data. The second wait has no timeout and no master data reload follows. The
        /// warning about the long run time is shown before any cursor change, and a No answer does
        /// nothing.
        /// </summary>
        private void rbDaDiPVAbrufen_Click(object sender, RoutedEventArgs e)
        {
            if (TMessageBox.Show("Der Abruf der PV könnte je nach Aktualität einige Zeit benötigen - bitte beenden Sie das Programm nicht. \r\nMöchten Sie fortfahren?", "Gutschein Clearing", MessageBoxButton.YesNo)
                == MessageBoxResult.Yes)
                using (CursorManager cursorManager = new CursorManager(this, true))
                {
                    try
                    {
                        string sPath = Fixwerte.GetInstallDirectory() + "\\SelsaVio.exe";
                        if (File.Exists(sPath))
                        {
                            using (System.Diagnostics.Process proc = DAL.Consts.PrepareProcess(sPath, "/start"))
                            {
                                proc.WaitForExit();
                            }
                            using (System.Diagnostics.Process proc = DAL.Consts.PrepareProcess(sPath, "/forcepv"))
                            {
                                proc.WaitForExit();
                                ProcessExitCode(cursorManager, proc);
                            }
                        }
                        else
                        {
                            TMessageBox.Show("Fehler - Die Installation ist beschädigt!");
                        }
                    }
                    catch (Exception x)
                    {
                        cursorManager.ShowDefault();
                        TMessageBox.Show("Fehler beim Durchführen der Operation:\r\n" + x.ToString());
                    }
                }
        }


        /// <summary>
        /// The user picks a target file, starting from the configured PDF directory and the
        /// viewer's job name. The viewer's XPS document is converted to that file, which is then
        /// opened with the shell's default handler. Errors show only the exception message, not the
        /// stack trace.
        /// </summary>
        private void btnPrintPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                SaveFileDialog dlgSaveFile = new SaveFileDialog();
                dlgSaveFile.InitialDirectory = Fixwerte.Parameter.PDFDirectory;
                dlgSaveFile.FileName = this.docViewer.JobName;
                dlgSaveFile.Filter = "PDF-Datei (*.pdf)|*.pdf";
                if (dlgSaveFile.ShowDialog() == true)
                {
                    using (new CursorManager(this, true))
                    {
                        XpsToPDF(this.docViewer.XpsDocument, dlgSaveFile.FileName);
                        System.Diagnostics.Process.Start(@dlgSaveFile.FileName);
                    }
                }
            }
            catch (Exception x)
            {
                TMessageBox.Show("Fehler beim Speichern des PDFs\r\n\r\n" + x.Message);
            }
        }


        /// <summary>
        /// Wandelt das XPS-Dokument (erstes Dokument der Sequenz) in eine PDF-Datei um.
        /// </summary>
        private void XpsToPDF(XpsDocument xps, string file)
        {
            XpsConverter.Convert(xps, file, 0);
        }

        /// <summary>
        /// Cancels the selected entries that are not yet cancelled, but only when no later
        /// settlement of any of their coupons is left out of the selection. The check runs
        /// completely before anything is changed, so one failing coupon stops the whole
        /// cancellation.
        /// </summary>
        private void ribAbrechnungStornieren_Click(object sender, RoutedEventArgs e)
        {
            List<DAL.SPAccess.DLetzteAbrechnungProCoupon> letzteAbrechnungen = DAL.SPAccess.GetLetzteAbrechnungProCoupon();
            List<DAL.SPAccess.DCouponAbrechnungen> couponAbrechnungen = DAL.SPAccess.GetCouponAbrechnungen();
            List<Beleg> lstSelected = lvJournal.SelectedItems.OfType<Beleg>().ToList();
            lstSelected = lstSelected.Where(n => n.Storniert == false).ToList();
            var ok = true;
            StringBuilder errorText = new StringBuilder();
            // couponwithError keeps the message to one line per coupon even when several selected
            // entries fail on the same coupon; ok is set to false on every failure.
            List<int> couponwithError = new List<int>();
            foreach (var beleg in lstSelected)
            {

                foreach (var coup in beleg.Position.Select(n => n.Coupon).ToList())
                {
                    // last is the coupon's most recent settlement. abrechnungen holds its
                    // settlements from this Beleg onward, with BelegNr order taken as settlement
                    // order. For example, if coupon 5 was last settled in Beleg 30 and only Beleg
                    // 20 is selected, last.BelegNr is 30, not 20. Beleg 30 is then in abrechnungen
                    // but not in lstSelected, so an error is recorded. Selecting 20 and 30
                    // together passes.
                    var last = letzteAbrechnungen.FirstOrDefault(n => n.CouponNr == coup.CouponNr);
                    var abrechnungen = couponAbrechnungen.Where(n => n.CouponNr == coup.CouponNr).ToList();
                    abrechnungen = abrechnungen.Where(n => n.BelegNr >= beleg.BelegNr).ToList();
                    // When this Beleg is the coupon's latest settlement, nothing later exists and
                    // the check is skipped.
                    if (last.BelegNr != beleg.BelegNr)
                    {
                        if (!abrechnungen.All(n => lstSelected.Any(m => m.BelegNr == n.BelegNr)))
                        {
                            if (!couponwithError.Contains(coup.CouponNr))
                            {
                                errorText.AppendLine("Der Coupon \"" + coup.Bezeichnung + "\" wurde in einem späteren Beleg abgerechnet.");
                                couponwithError.Add(coup.CouponNr);
                            }
                            ok = false;
                        }
                    }
                }
            }

            if (!ok)
            {
                TMessageBox.Show(errorText.ToString() +
                    "\r\n\r\nEs müssen immer auch alle nachfolgenden Abrechnungen eines Coupons storniert werden, damit die Abrechnung lückenlos bleibt.",
                    MessageBoxImage.Error);
                return;
            }
            var count = 0;
            using (new CursorManager(this, true))
                foreach (Beleg beleg in lstSelected)
                {
                    // count counts cancelled entries that had already been printed, mailed or sent
                    // by web service. One such entry gives the singular warning to send it to the
                    // processor (Abwickler), and more than one gives the plural.
                    if (beleg.AusdruckAnzahl > 0 || beleg.UebertragungenMail > 0 || beleg.UebertragungenWebservice > 0)
                        count++;
                    // Storniere with true cancels; ribJournalUnStornieren calls it with false to
                    // reverse this.
                    jbo.Storniere(beleg.BelegNr, true);
                }
            if (count == 1)
                TMessageBox.Show("Bitte übermitteln Sie den soeben stornierten Beleg umgehend an den Abwickler!", MessageBoxImage.Warning);
            else if (count > 1)
                TMessageBox.Show("Bitte übermitteln Sie die soeben stornierten Belege umgehend an den Abwickler!", MessageBoxImage.Warning);
            LoadJournalListView(false);
        }

        /// <summary>
        /// Reverses the cancellation of the selected cancelled entries, with no check of later
        /// settlements.
        /// </summary>
        private void ribJournalUnStornieren_Click(object sender, RoutedEventArgs e)
        {
            List<Beleg> lstSelected = lvJournal.SelectedItems.OfType<Beleg>().ToList();
            lstSelected = lstSelected.Where(n => n.Storniert == true).ToList();
            using (new CursorManager(this, true))
                foreach (Beleg beleg in lstSelected)
                {
                    jbo.Storniere(beleg.BelegNr, false);
                }
            LoadJournalListView(false);
        }

        private void btnDatenInitial_Click(object sender, RoutedEventArgs e)
        {
            ShowCouponInitial(true);
        }

        /// <summary>
        /// bGSACount is true when no credit requests (Gutschriftsanforderung) exist yet. When
        /// bCheck is true and requests exist, a warning is shown and the dialog opens read-only.
        /// When bCheck is false there is no warning and IsReadOnly is not set here.
        /// </summary>
        private void ShowCouponInitial(Boolean bCheck)
        {
            Boolean bGSACount = DAL.ViewAccess.GetGutschriftsanforderungCount() == 0;
            if (bCheck && !bGSACount)
                TMessageBox.Show("Die Initialdaten können nur gesetzt werden, sofern noch keine Buchungen durchgeführt wurden. Der Dialog wird im Lesemodus geöffnet.", MessageBoxImage.Warning);

            AktionInitialdatumPflege dlgInitialdatum = new AktionInitialdatumPflege();
            dlgInitialdatum.Owner = this;
            dlgInitialdatum.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (bCheck)
                dlgInitialdatum.IsReadOnly = !bGSACount;
            dlgInitialdatum.ShowDialog();
        }

        private void rbDruckVorschau_PDFOrdnerOeffnen_Click(object sender, RoutedEventArgs e)
        {
            OpenPDFFolder();
        }

        /// <summary>
        /// Opens the configured PDF directory in Explorer; the "/e," switch is followed by the path
        /// in quotes, so paths with spaces work. A missing directory gives an error message
        /// instead.
        /// </summary>
        private static void OpenPDFFolder()
        {
            if (System.IO.Directory.Exists(Fixwerte.Parameter.PDFDirectory))
                System.Diagnostics.Process.Start("explorer.exe", "/e,\"" + Fixwerte.Parameter.PDFDirectory + "\"");
            else
                TMessageBox.Show("Der in den Parametern konfigurierte Pfad existiert nicht!", MessageBoxImage.Error);
        }

        /// <summary>
        /// The colour legend methods pass the call straight on to mcb.
        /// </summary>
        internal void ColorLegendAktion()
        {
            mcb.ColorLegendAktion();
        }

        internal void ColorLegendCoupon()
        {
            mcb.ColorLegendCoupon();
        }
        internal void ColorLegendUnternehmen()
        {
            mcb.ColorLegendUnternehmen();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Any key other than plus, minus, Up, Down, numpad Add or Subtract, Shift, Ctrl, Ctrl+C or
        /// Ctrl+A moves the focus to lvJournal. e.Handled stays false, so the key goes on routing
        /// to the new target. The Ctrl checks compare the modifiers exactly, so Ctrl+Shift+C also
        /// moves the focus.
        /// </summary>
        private void lvPositionen_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.OemPlus && e.Key != Key.OemMinus && e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Add && e.Key != Key.Subtract &&
                e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && 
                ((e.Key != Key.C || Keyboard.Modifiers != ModifierKeys.Control)) && ((e.Key != Key.A || Keyboard.Modifiers != ModifierKeys.Control)))
            {
                lvJournal.Focus();
                e.Handled = false;
            }
        }

        private void tiAktion_Selected(object sender, RoutedEventArgs e)
        {
        }

        private void tiCoupon_Selected(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Syncs the coupons with the merchandise system in a separate entities instance and
        /// transaction. The connection is initialised, given the coupon list, four export status
        /// codes and two parameter flags, and then deinitialised. Only a successful sync runs
        /// spWawiSynced, but the transaction is committed either way before the result is reported.
        /// </summary>
        private void rbDaDiWawi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (CursorManager cursorManager = new CursorManager(this, true))
                {
                    // Sonder-UOW, weil wir nicht zu allen Entitäten einen BO haben
                    using (AIT2COUPEntities en = DT.GetNewEntities())
                    {
                        using (IDbTransaction transaction = DT.BeginTransaction(en))
                        {
                            CouponBO cbo = new CouponBO(en);
                            IAnyConnection conn = WaWiConnectionManager.GetCurrentWaWiConnection(true);
                            // Without a connection the method returns early; the using blocks then
                            // dispose the transaction and entities without a commit.
                            if (conn == null)
                            {
                                TMessageBox.ShowError("Fehler beim Abgleich, da das Warenwirtschaftsprogramm nicht ermittelt werden konnte!", "Gutschein Clearing");
                                return;
                            }
                            // Log lines from the connection are written to the exception log under
                            // the "SyncWawi" key.
                            conn.SetSchreibeLog(sMessage => ExceptionLog.SchreibeMessage("SyncWawi", sMessage));
                            List<Coupon> coupons = cbo.GetCoupon();
                            conn.Init();
                            bool ok = conn.SyncWawi(coupons, (int)ExportStatus.Abgelaufen, (int)ExportStatus.AbgelaufenG, (int)ExportStatus.Deaktiviert, (int)ExportStatus.ZuDeaktivieren, Fixwerte.Parameter.CouponingAktiv, Fixwerte.Parameter.ProduktausloesungAktiv);
                            conn.DeInit();
                            if (ok)
                                en.ExecuteStoreCommand("exec spWawiSynced");
                            transaction.Commit();
                            cursorManager.ShowDefault();

                            if (ok)
                                TMessageBox.Show("Aktion erfolgreich abgeschlossen!");
                            else
                                TMessageBox.ShowError("Fehler beim Abgleich mit der Warenwirtschaft!", "Gutschein Clearing");
                        }
                    }
                }
            }
            catch (Exception x)
            {
                TMessageBox.Show("Fehler beim Abgleich der Coupondaten!\r\n\r\n" + x.ToString(), "Gutschein Clearing");
            }
        }

        private void tcContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ChangeGlassFrameHeight();
        }

        /// <summary>
        /// Refreshes the selected Beleg and its positions from the store first, so the transfer and
        /// cancellation checks see current values. Entries already sent by mail or web service, or
        /// already cancelled, are refused.
        /// </summary>
        private void rbGSAnforderungManuelleKorrektur_Click(object sender, RoutedEventArgs e)
        {
            var selectedBeleg = lvJournal.SelectedItem as Beleg;
            if (selectedBeleg != null)
            {
                selectedBeleg.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, selectedBeleg);
                selectedBeleg.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, selectedBeleg.Position);
                if (selectedBeleg.UebertragungenMail > 0 || selectedBeleg.UebertragungenWebservice > 0)
                {
                    TMessageBox.ShowError("Die Korrektur von bereits übertragenen Gutschriftsanforderungen ist unzulässig.", "Gutschein Clearing");
                    return;
                }
                if (selectedBeleg.Storniert == true)
                {
                    TMessageBox.ShowError("Die Korrektur von bereits stornierten Gutschriftsanforderungen ist unzulässig.", "Gutschein Clearing");
                    return;
                }
                try
                {
                    // The edit works on a second copy of the Beleg, loaded into a new BelegBO
                    // context inside a transaction. The references the dialog needs are loaded
                    // before it opens. If the dialog is not confirmed, the transaction is disposed
                    // without a commit.
                    BelegBO belegbo = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "BelegBearbeitung");
                    using (var transaction = DT.BeginTransaction(belegbo.en as AIT2COUPEntities))
                    {
                        Beleg beleg = belegbo.en.Beleg.FirstOrDefault(n => n.BelegNr == selectedBeleg.BelegNr);
                        beleg.AbwicklerReference.EnsureLoad();
                        beleg.AktionReference.EnsureLoad();
                        beleg.DokumentZuordnung.EnsureLoad();
                        beleg.ErfasserReference.EnsureLoad();
                        beleg.Position.EnsureLoad();
                        beleg.Aktion.AbwicklerReference.EnsureLoad();
                        Window dlgNeu = new GutschriftsanforderungBearbeiten(beleg);
                        dlgNeu.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dlgNeu.Owner = this;
                        if (dlgNeu.ShowDialog() == true)
                        {
                            using (new CursorManager(this, true))
                            {
                                belegbo.CreateDokumente(beleg, Dispatcher, null);
                                // Pairs the old positions of selectedBeleg, still holding store
                                // values in the journal context, with the edited copies by
                                // PositionNr. Only positions whose quantity changed are logged.
                                // For example, a quantity change from 2 to 3 with a settlement
                                // value from 10 to 15 gives "2x -> 3x => +5€".
                                var joined = selectedBeleg.Position.Join(beleg.Position, bel => bel.PositionNr, clone => clone.PositionNr, (bel, clo) => new { Bel = bel, Clo = clo });
                                joined = joined.Where(n => n.Bel.Menge != n.Clo.Menge).ToList();
                                Utils.LogWithEntities("Beleg " + selectedBeleg.BelegNummerWithFlag + " (ID: " + selectedBeleg.BelegNr.ToString() + ") wurde korrigiert:\r\n" +
                                    string.Join("\r\n", (from a in joined select a.Bel.PZN + " " + a.Bel.Bezeichnung + ": " + a.Bel.Menge.ToString("0.###") + "x -> " + a.Clo.Menge.ToString("0.###") + "x => " +
                                    (a.Clo.Verrechnungswert - a.Bel.Verrechnungswert).ToString("+0.###;-0.###") + "€").ToArray()) +
                                    "\r\nSumme: " + selectedBeleg.Summe.ToString("0.###") + " € -> " + beleg.Summe.ToString("0.###") + " €",
                                    11, -1, -1, (AIT2COUPEntities)belegbo.en, true);
                                // The commit comes after the documents are rebuilt and the log
                                // entry is written, since both go through the same belegbo.en
                                // context.
                                transaction.Commit();
                            }
                        }
                    }
                    belegbo.CloseConnection();
                }
                catch (Exception x)
                {
                    TMessageBox.ShowError("Fehler bei der Korrektur des Belegs.", x, "Gutschein Clearing");
                }
                // Refreshes the Beleg and then each position with StoreWins, also after an error,
                // so that the journal shows what the other context wrote.
                selectedBeleg.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, selectedBeleg);
                foreach (var pos in selectedBeleg.Position)
                    selectedBeleg.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, pos);
                LoadJournalListView(false);
            }
        }

        /// <summary>
        /// Opens the CSV coupon import modally, then reloads the coupon and action lists whatever
        /// the dialog's result.
        /// </summary>
        private void rbCSVImportieren_Click(object sender, RoutedEventArgs e)
        {
            Window dlgNeu = new CouponImportDialog();
            dlgNeu.Owner = this;
            dlgNeu.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlgNeu.ShowDialog();
            mcb.Stammdaten_LoadCouponListe();
            mcb.Stammdaten_LoadAktionsListe();
        }
    }
}
