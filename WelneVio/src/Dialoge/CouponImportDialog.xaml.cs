/*
 * Imports coupon master data from a semicolon-separated CSV file into a chosen campaign (Aktion).
 * Whenever the path in the text box changes, SetStatus and CheckFile read the file into lstHeader
 * and lstData and check it, and the OK button is enabled only if the check passes. btnOK_Click
 * then works in two phases, each with its own entity context and transaction. First it creates or
 * fills in the initiating companies, then it creates one coupon per distinct Coupon-PZN through
 * modal maintenance windows. The _Fertig flag decides whether closing the dialog asks for
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SelviLia;
using DAL;
using BLL;
using System.IO;
using static DAL.DatendienstManager;
using Microsoft.Win32;
using SelviLia.PflegeControls;
using System.Data;

namespace WelneVio.Dialoge
{
    /// <summary>
    /// Interaction logic for CouponImportDialog.xaml
    /// </summary>
    public partial class CouponImportDialog : Ribbon.TDialogWindow
    {
        /// <summary>
        /// While false, btnDateiWaehlen_Click builds an open-file dialog that requires the file and
        /// path to exist.
        /// </summary>
        private bool isExport = false;

        /// <summary>
        /// Path of the last file CheckFile read; SetStatus compares it with FilePath so the file is
        /// parsed again only after the path changes or a recheck is forced.
        /// </summary>
        private string sPath = "";

        /// <summary>
        /// Column names from the first CSV line, lowercased and trimmed; positions match the fields
        /// of each row in lstData.
        /// </summary>
        private List<string> lstHeader = new List<string>();
        private List<List<string>> lstData = new List<List<string>>();

        /// <summary>
        /// Required column names. GetIndexOf lowercases them before searching the lowercased
        /// header, so the CSV header is matched case-insensitively.
        /// </summary>
        private const string COUPONPZN = "Coupon-PZN";
        private const string ARTIKELPZN = "Artikel-PZN";
        private const string EANCODE = "EAN-Code";
        private const string DATAMATRIXCODE = "Datamatrix-Code";
        private const string COUPONWERT = "Coupon-Wert";
        private const string MWST = "MWSt";
        private const string INITIATORCODE = "Initiator-Code";
        private const string INITIATORBEZEICHNUNG = "Initiator-Bezeichnung";
        private const string INITIATORSTRASSE = "Initiator-Straße";
        private const string INITIATORPLZ = "Initiator-PLZ";
        private const string INITIATORORT = "Initiator-Ort";
        public CouponImportDialog()
        {
            InitializeComponent();
            txtDateiPfad.Focus();
            DoInit();
            this.Closing += new System.ComponentModel.CancelEventHandler(CouponImportDialog_Closing);
        }

        /// <summary>
        /// Closes without asking only when _Fertig is set, which happens after an import in which
        /// no coupon window was cancelled. In every other case the user must confirm, or the close
        /// is cancelled.
        /// </summary>
        void CouponImportDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_Fertig || MessageBoxResult.Yes == TMessageBox.Show("Möchten Sie den Dialog wirklich schließen?", "Gutschein Clearing", MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning))
                return;
            e.Cancel = true;
        }

        private void DoInit()
        {
            // Applies the window's layout transform to the root grid so its scaling carries over
            // to the dialog content.
            gridRoot.LayoutTransform = LayoutTransform;

            // Reloads the Aktion rows from the database with StoreWins, so the selection list
            // shows current data rather than cached entities.
            DT.ASEntities.Refresh(System.Data.Objects.RefreshMode.StoreWins, DT.ASEntities.Aktion);
            acbAktion.ItemsSource = DT.ASEntities.Aktion.ToList().ToPflegeList("Bezeichnung", null, n => ((Aktion)n).IstDeaktiviertDD);
        }

        public string FilePath
        {
            get
            {
                // Strips surrounding double quotes, so a pasted path such as "x.csv" is checked as
                // x.csv.
                return txtDateiPfad.Text.Trim(new char[] { '"' });
            }
        }

        /// <summary>
        /// Checks run in order: an empty path shows a green prompt, a missing file shows red, and
        /// an existing file is parsed only if it differs from the last parsed path or bForce is
        /// set. With an unchanged path, the previous status text and OK state stay as they were, so
        /// key presses do not reread the file.
        /// </summary>
        public void SetStatus(bool bForce = false)
        {
            if (FilePath == "")
            {
                this.txtStatus.Text = "Bitte wählen Sie die CSV-Datei für den Import aus!";
                txtStatus.Foreground = Brushes.Green;
                btnOK.IsEnabled = false;
                return;
            }

            if (!File.Exists(FilePath))
            {
                this.txtStatus.Text = "Die gewählte Datei existiert nicht!";
                txtStatus.Foreground = Brushes.Red;
                btnOK.IsEnabled = false;
                return;
            }
            if (sPath != FilePath || bForce)
            {
                txtStatus.Foreground = Brushes.Black;
                this.txtStatus.Text = "";

                CheckFile(bForce);
            }
        }

        private bool _Fertig = false;

        /// <summary>
        /// Rebuilds lstHeader and lstData from the file, then validates them. Any error is
        /// collected in txtStatus, and btnOK is enabled only when no check fails.
        /// </summary>
        private void CheckFile(bool bForce = false)
        {
            try
            {
                this.txtStatus.Text = "";
                lstHeader.Clear();
                lstData.Clear();
                this.btnOK.IsEnabled = false;

                if (sPath == FilePath && !bForce)
                    return;

                sPath = FilePath;

                using (new CursorManager(this))
                {
                    // Encoding.Default reads the file with the system's ANSI code page.
                    using (StreamReader sr = new StreamReader(FilePath, Encoding.Default))
                    {
                        int row = 0;
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (row == 0)
                            {
                                // The header is lowercased so that GetIndexOf can match the
                                // required columns regardless of case.
                                line = line.ToLower(); //Kleinschreibung
                                lstHeader.AddRange(line.Split(';').ToArray<string>());
                                lstHeader = lstHeader.Select(n => n.Trim()).ToList();
                            }
                            else
                            {
                                // Fields are split on every ';' with no quote handling. A value
                                // that contains ';' adds a column, and an empty line becomes one
                                // empty field; the column-count check below flags both.
                                lstData.Add(line.Split(';').Select(n => n.Trim()).ToList());
                            }
                            row++;
                        }
                    }

                    bool Verifizierungsfehler = false;

                    //zuerst müssen wir prüfen, ob alle Zeilen die gleiche Anzahl an Spalten wie die Überschriftenzeile haben, da wir sonst die Spalten falsch zuordnen würden
                    for (int i = 0; i < lstData.Count; i++)
                        if (lstData[i].Count != lstHeader.Count)
                        {
                            txtStatus.Text += "Zeile " + (i + 2) + ": Spaltenanzahl (" + lstData[i].Count + ") ungleich jener der Kopfzeile (" + lstHeader.Count + ")\r\n";
                            Verifizierungsfehler = true;
                        }

                    // Required columns are checked only when every row has the header's column
                    // count. Otherwise the column positions could not be trusted.
                    if (!Verifizierungsfehler)
                    {
                        //prüfen ob die gefundenen Spalten der CSV die Muss-Felder enthalten
                        foreach (string sHeader in new string[] { COUPONPZN, ARTIKELPZN, EANCODE, DATAMATRIXCODE, COUPONWERT, MWST, 
                            INITIATORCODE, INITIATORBEZEICHNUNG, INITIATORSTRASSE, INITIATORPLZ, INITIATORORT })
                        {
                            if (GetIndexOf(lstHeader, sHeader) == -1)
                            {
                                txtStatus.Text += "Spalte \"" + sHeader + "\" nicht gefunden!\r\n";
                                Verifizierungsfehler = true;
                            }
                        }
                    }

                    if (Verifizierungsfehler)
                        txtStatus.Foreground = Brushes.Red;
                    else
                    {
                        txtStatus.Text = "Vorverarbeitung OK. " + lstData.Count + " Zeilen verarbeitet.";
                        txtStatus.Foreground = Brushes.DarkGreen;
                    }

                    this.btnOK.IsEnabled = !Verifizierungsfehler;
                }

            }
            catch (Exception ex)
            {
                // Read errors, such as a file locked by another program, are appended to the
                // status and keep OK disabled.
                txtStatus.Text += ex.Message;
                this.btnOK.IsEnabled = false;
            }
        }

        private int GetIndexOf(List<string> lstHeaders, string search)
        {
            return lstHeaders.IndexOf(search.ToLower());
        }

        private void btnDateiWaehlen_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FileDialog fd = null;
            if (!isExport)
            {
                fd = new System.Windows.Forms.OpenFileDialog();
                fd.CheckFileExists = true;
                fd.CheckPathExists = true;
            }
            fd.Filter = "CSV-Dateien (*.csv)|*.csv";

            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtDateiPfad.Text = fd.FileName;
            }
            SetStatus();
        }

        public DatendienstResult Result { get; private set; }

        /// <summary>
        /// btnOK is enabled only after CheckFile has passed, so every required column index found
        /// below is valid for every row.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool Vollstaendig = true;
            try
            {
                this.stpStatus.Children.Clear();

                Aktion Aktion = ControlHelper.GetObject<Aktion>(acbAktion.SelectedItem);

                if (Aktion == null)
                {
                    TMessageBox.ShowError("Bitte wählen Sie eine Aktion!");
                    return;
                }

                //Initiatoren anlegen
                int idxInitiatorCode = GetIndexOf(lstHeader, INITIATORCODE);
                int idxInitiatorBezeichnung = GetIndexOf(lstHeader, INITIATORBEZEICHNUNG);
                int idxInitiatorStrasse = GetIndexOf(lstHeader, INITIATORSTRASSE);
                int idxInitiatorPLZ = GetIndexOf(lstHeader, INITIATORPLZ);
                int idxInitiatorOrt = GetIndexOf(lstHeader, INITIATORORT);

                // Phase one runs in its own context and transaction and is committed before the
                // coupon phase starts. Initiators saved here therefore stay saved even if the
                // coupon phase is later abandoned.
                using (AIT2COUPEntities ENT = DT.GetNewEntities())
                {
                    using (IDbTransaction Trans = DT.BeginTransaction(ENT))
                    {
                        GeschaeftspartnerBO BOInit = new GeschaeftspartnerBO(ENT);
                        foreach (List<string> dataline in lstData)
                        {
                            string InitiatorCode = dataline[idxInitiatorCode];
                            string InitiatorBezeichnung = dataline[idxInitiatorBezeichnung];
                            string InitiatorStrasse = dataline[idxInitiatorStrasse];
                            string InitiatorPLZ = dataline[idxInitiatorPLZ];
                            string InitiatorOrt = dataline[idxInitiatorOrt];

                            // Initiators are matched by the CSV Initiator-Code against
                            // Grosshandelskennung. If the code is unknown, the user creates the
                            // company in UnternehmensPflege, prefilled with the CSV address.
                            Unternehmen unternehmen = ENT.Unternehmen.Where(n => n.Grosshandelskennung == InitiatorCode).FirstOrDefault();

                            if (unternehmen == null)
                            {
                                Window w = new UnternehmensPflege(ENT, BOInit, InitiatorCode, InitiatorBezeichnung, InitiatorStrasse, InitiatorPLZ, InitiatorOrt);
                                w.Owner = this;
                                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                if (false == w.ShowDialog())
                                {
                                    AddRedOutput("Unternehmensanlage abgebrochen: " + InitiatorCode + " " + InitiatorBezeichnung);
                                    // Returning here skips Trans.Commit and the whole coupon
                                    // phase.
                                    return;
                                }
                                AddBlackOutput("Unternehmensanlage: " + InitiatorCode + " " + InitiatorBezeichnung);
                            }
                            else
                            {
                                bool change = false;
                                // Only empty fields of an existing company are filled from the
                                // CSV. Values already stored are never overwritten.
                                if (unternehmen.Bezeichnung.Length == 0)
                                {
                                    unternehmen.Bezeichnung = InitiatorBezeichnung;
                                    change = true;
                                }

                                if (unternehmen.Strasse.Length == 0)
                                {
                                    unternehmen.Strasse = InitiatorStrasse;
                                    change = true;
                                }

                                if (unternehmen.PLZ.Length == 0)
                                {
                                    unternehmen.PLZ = InitiatorPLZ;
                                    change = true;
                                }

                                if (unternehmen.Ort.Length == 0)
                                {
                                    unternehmen.Ort = InitiatorOrt;
                                    change = true;
                                }

                                if (change)
                                    AddBlackOutput("Unternehmensaktualisierung: " + InitiatorCode + " " + InitiatorBezeichnung);
                                
                                // Saved for every existing company within the still-open
                                // transaction, whether or not a field changed.
                                ENT.SaveChanges();
                            }
                        }
                        Trans.Commit();
                    }
                }

                //Coupons Anlegen
                int idxCouponPZN = GetIndexOf(lstHeader, COUPONPZN);
                int idxArtikelPZN = GetIndexOf(lstHeader, ARTIKELPZN);
                int idxEANCode = GetIndexOf(lstHeader, EANCODE);
                int idxDatamatrix = GetIndexOf(lstHeader, DATAMATRIXCODE);
                int idxCouponWert = GetIndexOf(lstHeader, COUPONWERT);
                int idxMWST = GetIndexOf(lstHeader, MWST);

                using (AIT2COUPEntities ENT = DT.GetNewEntities())
                {
                    using (IDbTransaction Trans = DT.BeginTransaction(ENT))
                    {
                        GeschaeftspartnerBO BOGP = new GeschaeftspartnerBO(ENT);
                        CouponBO BOCoupon = new CouponBO(ENT);

                        // Rows are grouped by Coupon-PZN. The first row of each group supplies the
                        // coupon fields and the initiator, and the Artikel-PZN values of all rows
                        // in the group are collected into ArtikelPZNs with ',' as separator.
                        foreach (IGrouping<string, List<string>> grp in lstData.GroupBy(n => n[idxCouponPZN]))
                        {
                            string InitiatorCode = grp.First()[idxInitiatorCode];
                            string CouponPZN = grp.First()[idxCouponPZN];
                            string EANCode = grp.First()[idxEANCode];
                            string Datamatrix = grp.First()[idxDatamatrix];
                            string CouponWert = grp.First()[idxCouponWert];
                            string MWST = grp.First()[idxMWST];
                            string ArtikelPZNs = "";

                            foreach (List<string> tmp in grp)
                            {
                                string ArtikelPZN = tmp[idxArtikelPZN];
                                Helper.AddSeper(ref ArtikelPZNs, ArtikelPZN, ",");
                            }

                            //Coupon anlegen
                            if (ENT.Coupon.ToList().FirstOrDefault((n) => Coupon.ComparePZN(n.PZN, ArtikelPZNEingabe.ReplaceSAPPZN(CouponPZN))) != null)
                            {
                                AddBlackOutput("Coupon existiert bereits: " + InitiatorCode + " " + CouponPZN);
                                continue;
                            }

                            Window w = new CouponPflege(ENT, BOCoupon, BOGP, Aktion, CouponPZN, ArtikelPZNs, EANCode, Datamatrix, CouponWert, MWST, InitiatorCode);
                            w.Owner = this;
                            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            // A cancelled coupon window marks the import as incomplete, so _Fertig
                            // stays false and closing will ask for confirmation.
                            if (false == w.ShowDialog())
                            {
                                Vollstaendig = false;
                                AddRedOutput("Coupon abgebrochen: " + InitiatorCode + " " + CouponPZN);

                                // OK ("Fortfahren") moves on to the next coupon. Any other answer
                                // returns before Trans.Commit, so the coupon changes of this phase
                                // are not committed.
                                if (MessageBoxResult.OK != TMessageBox.Show2CustomButtons("Die Anlage eines Coupons wurde abgebrochen. Möchten Sie mit der Anlage der restlichen Coupons fortfahren oder die Anlage gänzlich abbrechen und alle Coupon-Änderungen verwerfen?", "Gutschein Clearing", "Fortfahren", "Abbrechen und Verwerfen", MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question))
                                    return;

                                continue;
                            }
                        }

                        // The text of every status line is joined with CRLF and logged through the
                        // same context before the commit.
                        Utils.LogWithEntities(string.Join("\r\n", this.stpStatus.Children.OfType<TextBlock>().Select(n => n.Text).ToArray()), 15006, -1, -1, ENT, true); ;

                        Trans.Commit();
                        _Fertig = Vollstaendig;
                        TMessageBox.Show("Import beendet!");
                    }
                }
            }
            catch (Exception ex)
            {
                TMessageBox.ShowError(ex);
            }
        }

        /// <summary>
        /// Adds a status line to the scrolling output and scrolls it to the end. AddRedOutput does
        /// the same with a red line for cancellations.
        /// </summary>
        private void AddBlackOutput(string text)
        {
            TextBlock tb = new TextBlock();
            tb.Text = text;
            tb.Foreground = Brushes.Black;

            stpStatus.Children.Add(tb);
            svStatus.ScrollToEnd();
        }

        private void AddRedOutput(string text)
        {
            TextBlock tb = new TextBlock();
            tb.Text = text;
            tb.Foreground = Brushes.Red;

            stpStatus.Children.Add(tb);
            svStatus.ScrollToEnd();
        }

        /// <summary>
        /// Runs on each key release; SetStatus rereads the file only when the trimmed path differs
        /// from the last one parsed.
        /// </summary>
        private void txtDateiPfad_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            SetStatus();
        }

        private void txtDateiPfad_LostFocus(object sender, RoutedEventArgs e)
        {
            SetStatus();
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the path text only; the status is not updated until SetStatus runs.
        /// </summary>
        internal void SetPath(string p)
        {
            txtDateiPfad.Text = p;
        }

        /// <summary>
        /// Forces a reread and recheck of the same file, for example after it was edited outside
        /// the program.
        /// </summary>
        private void btnStatusAgain_Click(object sender, RoutedEventArgs e)
        {
            SetStatus(true);
        }
    }
}
