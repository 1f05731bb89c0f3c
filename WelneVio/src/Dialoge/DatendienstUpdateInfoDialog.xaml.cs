/*
 * A WPF dialog that either exports master data to a Coupons_*.zip file or imports one, with the
 * mode fixed by the constructor flag. In import mode, every path change goes through SetStatus,
 * which calls CheckFile once per distinct existing path. CheckFile parses the file with
 * DatendienstManager.Import and rejects it if a successful DatendienstInfo entry of the Pharma,
 * Coupon or Aktionen type is dated on or after the file's date. Otherwise it compares the contents
 * with the database and counts new and changed items. The import result and the compared lists are
 * kept in fields so that OK can apply them through three update methods, each of which records its
 * own DatendienstInfo row. In export mode, OK marks the master data as exported and runs the
 * export inside a transaction that is then rolled back.
 */
using SelviLia;
using DAL;
using Ribbon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BLL;
using System.Data;

namespace WelneVio.Dialoge
{
    /// <summary>
    /// Interaction logic for DatendienstUpdateInfoDialog.xaml
    /// </summary>
    public partial class DatendienstUpdateInfoDialog : TDialogWindow
    {
        #region private fields

        /// <summary>
        /// Set once in the constructor; every handler branches on it, and SetStatus does nothing in
        /// export mode.
        /// </summary>
        private bool isExport;

        /// <summary>
        /// Filled by CheckFile only when a file parses and is newer than the database, and reset to
        /// null at the start of every check; the Do*Updates methods read these lists when OK is
        /// pressed.
        /// </summary>
        private List<DDAktion> _lstAktionenCompared;
        private List<DDCoupon> _lstCouponCompared;
        private List<DDUnternehmen> _lstUnternehmenCompared;

        /// <summary>
        /// True when OK should close without applying anything: the version is already imported,
        /// the file failed to parse, or the comparison found no new or changed items.
        /// </summary>
        private bool _bNoChanges;

        /// <summary>
        /// Last import result, kept even when parsing failed; its DateiVersion and DateiDatum_Date
        /// are written into each DatendienstInfo row, and it is compared again after the coupon
        /// updates.
        /// </summary>
        private DatendienstManager.DatendienstImportResult _dir;

        /// <summary>
        /// Starts at MODE_NIX (the int default) and becomes MODE_SM after the first file that
        /// parses; only MODE_SM makes OK run the updates.
        /// </summary>
        private int mode;

        /// <summary>
        /// The path that was checked last, so that key-ups and focus changes on the same path do
        /// not parse the file again.
        /// </summary>
        private string sPath = "";

        private const int MODE_NIX = 0;
        private const int MODE_SM = 1;

        #endregion private fields

        public DatendienstUpdateInfoDialog(bool isExport)
        {
            InitializeComponent();

            this.isExport = isExport;

            if (isExport)
            {
                // The export layout uses a shorter window than the import layout.
                this.Height = 190;
                topImage.Fill = (System.Windows.Media.Brush)FindResource("imgExport");
                this.Title = "Datendienst exportieren";
                topDescription.Text = "Mit Hilfe dieses Dialoges können Sie Stammdaten für den Datendienst exportieren!";
            }
            else
            {
                topImage.Fill = (System.Windows.Media.Brush)FindResource("imgImport");
                this.Title = "Datendienst importieren";
                topDescription.Text = "Mit Hilfe dieses Dialoges können Sie einen manuellen Datenimport durchführen. Diese Funktion ist nur für Sonderfälle gedacht, üblicherweise wird der Couponstamm automatisch via Internet aktualisiert.";
            }

            // In import mode this shows the prompt for an empty path and fills in the newest
            // database entry before a file is chosen.
            SetStatus();
            txtDateiPfad.Focus();

            DoInit();
        }

        private void DoInit()
        {
            gridRoot.LayoutTransform = this.LayoutTransform;
        }

        public string FilePath
        {
            // Strips only leading and trailing double quotes, so a pasted "C:\Daten\Coupons_x.zip"
            // with its quotes becomes a usable path; quotes inside the path stay.
            get { return txtDateiPfad.Text.Trim('"'); }
        }

        public void SetStatus()
        {
            if (!isExport)
            {
                // An empty or missing path disables OK but leaves sPath alone, so typing the
                // previous path again does not repeat the check.
                if (FilePath == "")
                {
                    txtStatus.Text = "Bitte wählen Sie die Datei für den Datendienst aus!";
                    txtStatus.Foreground = Brushes.Green;
                    btnOK.IsEnabled = false;
                }
                else if (!File.Exists(FilePath))
                {
                    txtStatus.Text = "Die gewählte Datei existiert nicht!";
                    txtStatus.Foreground = Brushes.Red;
                    btnOK.IsEnabled = false;
                }
                else if (sPath != FilePath)
                {
                    txtStatus.Foreground = Brushes.Black;
                    txtStatus.Text = "";
                    CheckFile();
                }

                // Whatever the file check found, the newest DatendienstInfo entry of the three
                // relevant types (by Datum, successful or not) is shown as the database's current
                // state.
                using (var DALTATRO = DT.GetNewEntities())
                {
                    DatendienstInfo dii = null;

                    if (mode == MODE_NIX || mode == MODE_SM)
                        dii = DALTATRO.DatendienstInfo.Where(n => n.Typ == (int)AIT2CouponingData.DDInfoTyp.Pharma || n.Typ == (int)AIT2CouponingData.DDInfoTyp.Coupon || n.Typ == (int)AIT2CouponingData.DDInfoTyp.Aktionen).OrderByDescending(n => n.Datum).FirstOrDefault();

                    if (dii != null)
                    {
                        txtDBDateiDatum.Text = dii.Datum.ToDateTimeString();
                        txtDBVersion.Text = dii.Dateiversion + " (Dateiformat)";
                    }
                    else
                    {
                        txtDBDateiDatum.Text = "(keine)";
                        txtDBVersion.Text = "(keine)";
                    }
                }
            }
            return;
        }

        private void CheckFile()
        {
            // SetStatus already guards this, but the check keeps repeated calls on the same path
            // from re-parsing the file.
            if (sPath == FilePath)
                return;

            // sPath is stored before parsing, so a file that fails is not parsed again until the
            // path text changes.
            sPath = FilePath;

            using (new CursorManager(this, true))
            {
                // OK stays disabled through the checks and returns; only the full success path at
                // the end re-enables it.
                btnOK.IsEnabled = false;

                // Clearing the lists means a rejected or failed file cannot leave an earlier
                // file's comparison behind for OK to apply.
                _lstAktionenCompared = null;
                _lstCouponCompared = null;
                _lstUnternehmenCompared = null;

                var res = DatendienstManager.Import(FilePath);

                _dir = res;

                if (res.Result == "OK")
                {
                    mode = MODE_SM;
                    txtDateiDatum.Text = res.DateiDatum;
                    txtDateiVersion.Text = res.DateiVersion + " (Dateiformat)";

                    #region prüfen ob bereits in DB

                    using (AIT2COUPEntities DALTATRO = BLL.DT.GetNewEntities())
                    {
                        // A successful entry dated after the file's date means the database
                        // already holds a newer import, so this file is refused and nothing is
                        // compared.
                        if (DALTATRO.DatendienstInfo.Any(n => n.Datum > res.DateiDatum_Date && n.Success == true && (n.Typ == (int)AIT2CouponingData.DDInfoTyp.Pharma || n.Typ == (int)AIT2CouponingData.DDInfoTyp.Coupon || n.Typ == (int)AIT2CouponingData.DDInfoTyp.Aktionen)))
                        {
                            txtStatus.Text = "Neuere Version bereits eingespielt!";
                            txtStatus.Foreground = Brushes.Red;
                            _bNoChanges = true;
                            btnOK.IsEnabled = false;
                            return;
                        }

                        // An equal date with a successful entry counts as the same version. A
                        // failed entry with that date does not block a retry, because Success must
                        // be true.
                        if (DALTATRO.DatendienstInfo.Any(n => n.Datum == res.DateiDatum_Date && n.Success == true && (n.Typ == (int)AIT2CouponingData.DDInfoTyp.Pharma || n.Typ == (int)AIT2CouponingData.DDInfoTyp.Coupon || n.Typ == (int)AIT2CouponingData.DDInfoTyp.Aktionen)))
                        {
                            txtStatus.Text = "Version bereits eingespielt!";
                            txtStatus.Foreground = Brushes.Green;
                            _bNoChanges = true;
                            btnOK.IsEnabled = false;
                            return;
                        }
                    }

                    #endregion prüfen ob bereits in DB

                    #region Dateiinhalt

                    // These are raw counts from the file before any comparison; the content and
                    // barcode counts add up the child lists of every coupon.
                    txtDateiinhalt.Text =
                            "Coupons: " + res.lstCoupons.Count +
                            "\r\n  Couponinhalte: " + res.lstCoupons.Sum(n => n.CouponInhalt_Liste.Count) +
                            "\r\n  Coupon-Barcodes: " + res.lstCoupons.Sum(n => n.Couponcode_Liste.Count) +
                            "\r\nAktionen: " + res.lstAktionen.Count +
                            "\r\nUnternehmen: " + res.lstLieferanten.Count;

                    #endregion Dateiinhalt

                    // Each compared item carries a SyncStatus against the database (Identical, NEW
                    // or Updated), and the counts below are read from it.
                    var lstAktionen = DatendienstManager.GetComparedAktionenList(res);
                    var lstCoupons = DatendienstManager.GetComparedCouponList(res);
                    var lstUnternehmen = DatendienstManager.GetComparedUnternehmenList(res);

                    #region Zusammenfassung

                    var couponsIdent = lstCoupons.Count(n => n.SyncStatus == BLL.SyncState.Identical);
                    var couponsNeu = lstCoupons.Count(n => n.SyncStatus == BLL.SyncState.NEW);
                    var couponsAktualisiert = lstCoupons.Count(n => n.SyncStatus == BLL.SyncState.Updated);

                    // Child items are counted across all coupons whatever the parent's status, so
                    // an identical coupon with one new barcode adds 1 to couponCodesNeu.
                    var couponInhalteIdent = lstCoupons.Sum(n => n.CouponInhalt_Liste.Count(sl => sl.SyncStatus == BLL.SyncState.Identical));
                    var couponInhalteNeu = lstCoupons.Sum(n => n.CouponInhalt_Liste.Count(sl => sl.SyncStatus == BLL.SyncState.NEW));
                    var couponInhalteAktualisiert = lstCoupons.Sum(n => n.CouponInhalt_Liste.Count(sl => sl.SyncStatus == BLL.SyncState.Updated));

                    var couponCodesIdent = lstCoupons.Sum(n => n.Couponcode_Liste.Count(sl => sl.SyncStatus == BLL.SyncState.Identical));
                    var couponCodesNeu = lstCoupons.Sum(n => n.Couponcode_Liste.Count(sl => sl.SyncStatus == BLL.SyncState.NEW));
                    var couponCodesAktualisiert = lstCoupons.Sum(n => n.Couponcode_Liste.Count(sl => sl.SyncStatus == BLL.SyncState.Updated));

                    var aktionIdent = lstAktionen.Count(n => n.SyncStatus == BLL.SyncState.Identical);
                    var aktionNeu = lstAktionen.Count(n => n.SyncStatus == BLL.SyncState.NEW);
                    var aktionAktualisiert = lstAktionen.Count(n => n.SyncStatus == BLL.SyncState.Updated);

                    var unternehmenIdent = lstUnternehmen.Count(n => n.SyncStatus == BLL.SyncState.Identical);
                    var unternehmenNeu = lstUnternehmen.Count(n => n.SyncStatus == BLL.SyncState.NEW);
                    var unternehmenAktualisiert = lstUnternehmen.Count(n => n.SyncStatus == BLL.SyncState.Updated);

                    var AnsprechpartnerIdent = lstUnternehmen.Sum(n => n.UnternehmenAP_Liste.Count(s1 => s1.SyncStatus == BLL.SyncState.Identical));
                    var AnsprechpartnerNeu = lstUnternehmen.Sum(n => n.UnternehmenAP_Liste.Count(s1 => s1.SyncStatus == BLL.SyncState.NEW));
                    var AnsprechpartnerAktualisiert = lstUnternehmen.Sum(n => n.UnternehmenAP_Liste.Count(s1 => s1.SyncStatus == BLL.SyncState.Updated));

                    txtZusammenfassung.Text =
                            "Coupons - ident: " + couponsIdent + ", neu: " + couponsNeu + ", geändert: " + couponsAktualisiert +
                            "\r\n  Couponinhalte - ident: " + couponInhalteIdent + ", neu: " + couponInhalteNeu + ", geändert: " + couponInhalteAktualisiert +
                            "\r\n  Coupon-Codes - ident: " + couponCodesIdent + ", neu: " + couponCodesNeu + ", geändert: " + couponCodesAktualisiert +
                            "\r\nAktionen - ident: " + aktionIdent + ", neu: " + aktionNeu + ", geändert: " + aktionAktualisiert +
                            "\r\nUnternehmen - ident: " + unternehmenIdent + ", neu: " + unternehmenNeu + ", geändert: " + unternehmenAktualisiert +
                            "\r\n  Ansprechpartner - ident: " + AnsprechpartnerIdent + ", neu: " + AnsprechpartnerNeu + ", geändert: " + AnsprechpartnerAktualisiert;

                    #endregion Zusammenfassung

                    _lstAktionenCompared = lstAktionen;
                    _lstCouponCompared = lstCoupons;
                    _lstUnternehmenCompared = lstUnternehmen;

                    // Only NEW and Updated items count toward possible updates, summed over all
                    // six categories. For example, 2 new coupons plus 1 changed contact gives 3,
                    // shown as "3 Aktualisierungen möglich!", while exactly 1 uses the singular.
                    var totalUpdated = couponsNeu + couponInhalteNeu + couponCodesNeu + couponsAktualisiert + couponInhalteAktualisiert + couponCodesAktualisiert + aktionNeu + aktionAktualisiert + unternehmenNeu + unternehmenAktualisiert + AnsprechpartnerNeu + AnsprechpartnerAktualisiert;
                    if (totalUpdated == 0)
                    {
                        txtStatus.Text = "Die Daten sind bereits auf aktuellem Stand!";
                        txtStatus.Foreground = Brushes.Green;
                        _bNoChanges = true;
                    }
                    else
                    {
                        txtStatus.Text = totalUpdated + " Aktualisierung" + (totalUpdated > 1 ? "en" : "") + " möglich!";
                        txtStatus.Foreground = Brushes.Orange;
                        _bNoChanges = false;
                    }

                    // OK is enabled even when totalUpdated is 0; pressing it then just closes,
                    // because _bNoChanges is true.
                    btnOK.IsEnabled = true;
                }
                else
                {
                    // A failed import shows the exception text from the result and clears the
                    // summary; the file-content text is left as it was.
                    txtStatus.Text = _dir.Exception;
                    txtStatus.Foreground = Brushes.Red;
                    txtZusammenfassung.Text = "";
                    _bNoChanges = true;
                    btnOK.IsEnabled = false;
                }
            }
        }

        private void btnDateiWaehlen_Click(object sender, RoutedEventArgs e)
        {
            // Uses WinForms file dialogs: an open dialog that requires an existing file for
            // import, or a save dialog for export.
            System.Windows.Forms.FileDialog fd = null;
            if (!isExport)
            {
                fd = new System.Windows.Forms.OpenFileDialog();
                fd.CheckFileExists = true;
                fd.CheckPathExists = true;
            }
            else
            {
                fd = new System.Windows.Forms.SaveFileDialog();
                // The proposed export name carries a yyyyMMddHHmmss timestamp after the Coupons_
                // prefix, so it matches the Coupons_*.zip filter.
                fd.FileName = "Coupons_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            fd.Filter = "Coupon XML-Datei (Coupons_*.zip)|Coupons_*.zip";

            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtDateiPfad.Text = fd.FileName;
            }

            // Runs even when the dialog is cancelled; with an unchanged path it does no new check.
            SetStatus();
        }

        /// <summary>
        /// Set only by the export branch of OK; import leaves it null.
        /// </summary>
        public DatendienstManager.DatendienstResult Result { get; private set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Import needs an existing file at OK time, because the file may have been removed
                // after CheckFile ran.
                if (!isExport && !File.Exists(FilePath))
                {
                    TMessageBox.Show("Am angegebenen Pfad wurde keine gültige Datei gefunden!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
                    return;
                }

                // This check also applies to export, so the chosen save name must end in .zip in
                // either letter case. An empty path makes FileInfo throw, and the catch below
                // reports that.
                if (new FileInfo(FilePath).Extension.ToLower() != ".zip")
                {
                    TMessageBox.Show("Die angegebene Datei ist keine gültige Coupon-Importdatei!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
                    return;
                }

                using (SelviLia.CursorManager cm = new SelviLia.CursorManager(this, true))
                {
                    if (isExport)
                    {
                        using (AIT2COUPEntities DALTATRO = DT.GetNewEntities())
                        {
                            using (IDbTransaction tr = DT.BeginTransaction(DALTATRO))
                            {
                                // The marking runs on the same connection and transaction that
                                // Export then uses, so Export sees the master data already marked
                                // with these export states.
                                DAL.SPAccess.MarkAllStammdatenAsExported(DT.GetENSqlConnection(DALTATRO), DT.GetENSqlTransaction(tr),
                                    (int)ExportStatus.Neu, (int)ExportStatus.Online, (int)ExportStatus.Geaendert, (int)ExportStatus.Abgelaufen, (int)ExportStatus.AbgelaufenG, (int)ExportStatus.Deaktiviert, (int)ExportStatus.ZuDeaktivieren);

                                this.Result = DatendienstManager.Export(DALTATRO, DT.GetENSqlConnection(DALTATRO), DT.GetENSqlTransaction(tr), FilePath);

                                // The rollback undoes the marking and every other database write
                                // made on this transaction, so exporting does not change the
                                // stored export states.
                                tr.Rollback();
                            }
                        }

                        cm.ShowDefault();
                    }
                    else
                    {
                        //Daten ohne Änderungen
                        if (_bNoChanges)
                        {
                            this.Close();
                            return;
                        }
                        else //mit Änderungen
                        {
                            if (mode == MODE_SM) //Suchtmittel-Datendienst
                            {
                                // Each update method records its own DatendienstInfo row and only
                                // when it has items, so a file with only coupon changes leaves
                                // just a Coupon entry.
                                DoUnternehmenUpdates();
                                DoAktionenUpdates();
                                DoCouponUpdates();

                                // Compares the stored import result again, this time against the
                                // database after the updates.
                                _lstCouponCompared = DatendienstManager.GetComparedCouponList(_dir);
                            }
                        }
                    }

                    // Reached after an export and after an import with changes; an exception skips
                    // it, and the catch leaves the dialog open.
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown by export, by the update dialogs or by saving the
                // DatendienstInfo rows.
                TMessageBox.ShowError(ex, "Gutschein Clearing");
            }
        }

        private void DoUnternehmenUpdates()
        {
            // A company is included when its own data or any of its contacts differs, so an
            // identical company with one changed contact is still applied.
            List<DDUnternehmen> lst = _lstUnternehmenCompared.Where(n => n.SyncStatus != SyncState.Identical || n.SyncStatusUnternehmenAP != SyncState.Identical).ToList();
            if (lst.Count > 0)
            {
                // The modal CouponUpdateStatus dialog gets the relevant list, and its
                // AllSuccessfulZusammenfuehrung and Status results are recorded once it closes.
                var dlg = new CouponUpdateStatus();
                dlg.Owner = this;
                dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                dlg.SetRelevantList(lst);
                dlg.ShowDialog();

                #region DatendienstInfo Eintrag - Unternehmen

                // This row carries the file's date and the Pharma type. When Success is true,
                // CheckFile later treats this file version as already imported.
                using (DAL.AIT2COUPEntities DALTATRO = BLL.DT.GetNewEntities())
                {
                    //Info
                    var di = new DatendienstInfo();
                    di.Dateiversion = _dir.DateiVersion;
                    di.Datum = _dir.DateiDatum_Date;
                    di.Einspieldatum = DateTime.Now;
                    di.Quelle = (int)AIT2CouponingData.DDInfoQuelle.XML;
                    di.Typ = (int)AIT2CouponingData.DDInfoTyp.Pharma;
                    di.Success = dlg.AllSuccessfulZusammenfuehrung;
                    di.Status = dlg.Status;

                    DALTATRO.AddToDatendienstInfo(di);
                    DALTATRO.SaveChanges();
                }

                #endregion DatendienstInfo Eintrag - Unternehmen
            }
        }

        private void DoAktionenUpdates()
        {
            // Actions have no child lists here, so only the action's own SyncStatus decides
            // whether it is included.
            List<DDAktion> lst = _lstAktionenCompared.Where(n => n.SyncStatus != SyncState.Identical).ToList();
            if (lst.Count > 0)
            {
                var dlg = new CouponUpdateStatus();
                dlg.Owner = this;
                dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                dlg.SetRelevantList(lst);
                dlg.ShowDialog();

                #region DatendienstInfo Eintrag - Aktionen

                using (DAL.AIT2COUPEntities DALTATRO = BLL.DT.GetNewEntities())
                {
                    //Info
                    var di = new DatendienstInfo();
                    di.Dateiversion = _dir.DateiVersion;
                    di.Datum = _dir.DateiDatum_Date;
                    di.Einspieldatum = DateTime.Now;
                    di.Quelle = (int)AIT2CouponingData.DDInfoQuelle.XML;
                    di.Typ = (int)AIT2CouponingData.DDInfoTyp.Aktionen;
                    di.Success = dlg.AllSuccessfulZusammenfuehrung;
                    di.Status = dlg.Status;

                    DALTATRO.AddToDatendienstInfo(di);
                    DALTATRO.SaveChanges();
                }

                #endregion DatendienstInfo Eintrag - Aktionen
            }
        }

        private void DoCouponUpdates()
        {
            // A coupon is included when the coupon itself, its contents or its codes differ from
            // the database.
            List<DDCoupon> lst = _lstCouponCompared.Where(n => n.SyncStatus != SyncState.Identical || n.SyncStatusCouponInhalt != SyncState.Identical || n.SyncStatusCouponCode != SyncState.Identical).ToList();
            if (lst.Count > 0)
            {
                var dlg = new CouponUpdateStatus();
                dlg.Owner = this;
                dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                dlg.SetRelevantList(lst);
                dlg.ShowDialog();

                #region DatendienstInfo Eintrag - Coupons

                // Records the Coupon-type entry with the file's date, in the same way as the
                // company and action entries.
                using (DAL.AIT2COUPEntities DALTATRO = BLL.DT.GetNewEntities())
                {
                    //Info
                    var di = new DatendienstInfo();
                    di.Dateiversion = _dir.DateiVersion;
                    di.Datum = _dir.DateiDatum_Date;
                    di.Einspieldatum = DateTime.Now;
                    di.Quelle = (int)AIT2CouponingData.DDInfoQuelle.XML;
                    di.Typ = (int)AIT2CouponingData.DDInfoTyp.Coupon;
                    di.Success = dlg.AllSuccessfulZusammenfuehrung;
                    di.Status = dlg.Status;

                    DALTATRO.AddToDatendienstInfo(di);
                    DALTATRO.SaveChanges();
                }

                #endregion DatendienstInfo Eintrag - Coupons
            }
        }

        /// <summary>
        /// Runs on every key-up; CheckFile does real work only when the text names an existing file
        /// that differs from the last checked path.
        /// </summary>
        private void txtDateiPfad_KeyUp(object sender, KeyEventArgs e)
        {
            SetStatus();
        }

        private void txtDateiPfad_LostFocus(object sender, RoutedEventArgs e)
        {
            SetStatus();
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets only the text; the status updates on the next key-up or focus loss in the text box,
        /// or when the caller calls SetStatus.
        /// </summary>
        internal void SetPath(string p)
        {
            txtDateiPfad.Text = p;
        }
    }
}
