using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Ribbon;
using SelviLia;
using BLL;
using DAL;
using SelviLia.PflegeControls;

namespace WelneVio.Dialoge
{
    /// <summary>
    /// Anlage und Bearbeitung eines Coupons (CouponPflegeControl), wie AktionsPflege für Aktionen.
    /// Abwickler und Gültigkeitsdaten kommen von der gewählten Aktion.
    /// </summary>
    public partial class CouponPflege : Ribbon.TDialogWindow
    {
        /// <summary>
        /// Status only picks the title, description and OK caption in DoInit. Saving works the same
        /// for Bearbeiten and Reaktivieren.
        /// </summary>
        public enum Status { Neu, Bearbeiten, Reaktivieren }

        private readonly AIT2COUPEntities en;
        /// <summary>
        /// True only when the dialog created en itself, and only then is en disposed on OK or
        /// cancel. The import constructor leaves it false, so the import's context stays open for
        /// the caller.
        /// </summary>
        private readonly bool bEigenerKontext;
        private readonly CouponBO coupbo;
        private readonly GeschaeftspartnerBO gpbo;
        private readonly Status status = Status.Neu;
        /// <summary>
        /// Null until a new coupon is saved. btnOK_Click uses it to choose between creating and
        /// updating, and Validate uses it to leave the edited coupon out of the PZN check.
        /// </summary>
        private Coupon _c;
        /// <summary>
        /// Working copies of products and codes. Adds and removals land here and reach the coupon
        /// only in UpdateCouponFromFields, so leaving without OK keeps the coupon's collections as
        /// they were.
        /// </summary>
        private readonly List<CouponInhalt> lstProdukte = new List<CouponInhalt>();
        private readonly List<CouponCode> lstCodes = new List<CouponCode>();

        //Neu
        public CouponPflege(string SearchText = "")
        {
            en = DT.GetNewEntities();
            bEigenerKontext = true;
            coupbo = new CouponBO(en);
            gpbo = new GeschaeftspartnerBO(en);

            InitializeComponent();
            DoInit();
            InitializeFields(null, p, gpbo, coupbo);
            p.txtBezeichnung.Text = SearchText ?? "";
            this.topTitle.Text = "Neuer Coupon";
            this.topDescription.Text = "Hier können Sie einen neuen Coupon anlegen.";
            // DoInit always sets the editing image, so a new coupon's image has to be set after
            // DoInit.
            this.topImagePflegeMode.Fill = (Brush)this.FindResource("imgNeu");
        }

        //Edit
        public CouponPflege(Coupon c, Status status, int tabIndex)
        {
            en = DT.GetNewEntities();
            bEigenerKontext = true;
            coupbo = new CouponBO(en);
            gpbo = new GeschaeftspartnerBO(en);
            // This must be set before DoInit, which reads it for the texts.
            this.status = status;
            // Der Coupon wird im eigenen Kontext neu geladen, damit Änderungen über en gespeichert werden.
            _c = en.Coupon.FirstOrDefault(n => n.CouponNr == c.CouponNr);
            _c.LoadReferences();
            // The lists hold the same objects as the coupon's collections. UpdateCouponFromFields
            // finds removed items by reference, so these must not be copies.
            lstProdukte.AddRange(_c.CouponInhalt);
            lstCodes.AddRange(_c.CouponCode);

            InitializeComponent();
            DoInit();
            InitializeFields(_c, p, gpbo, coupbo);
            // Tab index 0 opens Coupondaten; every other value opens Abwicklung.
            if (tabIndex == 0)
                p.tabCoupondaten.IsSelected = true;
            else
                p.tabAbwicklung.IsSelected = true;
        }

        //Neu aus dem CSV-Import: gespeichert wird im Kontext (und damit in der Transaktion) des Imports
        public CouponPflege(AIT2COUPEntities ENT, CouponBO BOCoupon, GeschaeftspartnerBO BOGP, Aktion aktion, string CouponPZN, string ArtikelPZNs, string EANCode, string Datamatrix, string CouponWert, string MWST, string InitiatorCode)
        {
            en = ENT;
            coupbo = BOCoupon;
            gpbo = BOGP;

            InitializeComponent();
            DoInit();
            InitializeFields(null, p, gpbo, coupbo);
            this.topTitle.Text = "Neuer Coupon";
            this.topDescription.Text = "Prüfen Sie die Daten des importierten Coupons.";
            this.topImagePflegeMode.Fill = (Brush)this.FindResource("imgNeu");

            p.txtPZNEingabe.PZN = SelviLia.ArtikelPZNEingabe.ReplaceSAPPZN(CouponPZN);
            // This is a comma-separated list, trimmed, with blanks dropped: "123, ,456" gives two
            // products, and a null list gives none. Only imported PZNs go through ReplaceSAPPZN;
            // products added by hand are taken as entered.
            foreach (var pzn in (ArtikelPZNs ?? "").Split(',').Select(n => n.Trim()).Where(n => n != ""))
                lstProdukte.Add(new CouponInhalt { PZN = SelviLia.ArtikelPZNEingabe.ReplaceSAPPZN(pzn) });
            if (!string.IsNullOrWhiteSpace(EANCode))
                lstCodes.Add(new CouponCode { Code = EANCode.Trim(), CodeTyp = DALFixwerte.CODETYP_EAN });
            if (!string.IsNullOrWhiteSpace(Datamatrix))
                lstCodes.Add(new CouponCode { Code = Datamatrix.Trim(), CodeTyp = DALFixwerte.CODETYP_DATAMATRIX });
            // The value is taken as raw text. InitializeFields ran ValidateAndFormatAll before
            // these values were set, so the call at the end is needed to format them.
            p.txtPreisreduktion.Text = CouponWert ?? "";
            p.txtMwSt.Text = MWST ?? "";
            if (aktion != null)
                p.acbAktion.SetSelectedItemContentByKey((Aktion n) => n.AktionNr, aktion.AktionNr);
            // The initiator is found by Grosshandelskennung, and the first match wins. Without a
            // match the field stays empty.
            var initiator = en.Unternehmen.FirstOrDefault(n => n.Grosshandelskennung == InitiatorCode);
            if (initiator != null)
                p.acbInitiator.SetSelectedItemContentByKey((Unternehmen n) => n.UnternehmenNr, initiator.UnternehmenNr);
            p.ValidateAndFormatAll();
        }

        private void DoInit()
        {
            switch (this.status)
            {
                case Status.Bearbeiten:
                    this.topTitle.Text = "Coupon bearbeiten";
                    this.topDescription.Text = "Hier können Sie den ausgewählten Coupon bearbeiten.";
                    break;
                case Status.Reaktivieren:
                    this.btnOK.Content = "Reaktivieren";
                    this.topTitle.Text = "Coupon reaktivieren";
                    this.topDescription.Text = "Prüfen Sie hier noch einmal die Daten, bevor Sie den Coupon reaktivieren.";
                    break;
            }
            this.topImage.Fill = (Brush)this.FindResource("imgAktion");
            this.topImagePflegeMode.Fill = (Brush)this.FindResource("imgBearbeiten");

            // New items are created without a Coupon, which is how UpdateCouponFromFields
            // recognises them as added. A code with no chosen type is stored as EAN.
            p.btnAddProdukt.Click += (s, e) => { if (!string.IsNullOrWhiteSpace(p.txtProduktliste_PZNEingabe.PZN)) { lstProdukte.Add(new CouponInhalt { PZN = p.txtProduktliste_PZNEingabe.PZN }); ShowListen(); } };
            // Removal only touches the working list; the stored item is deleted on OK.
            p.btnDelProdukt.Click += (s, e) => { if (p.lstProduktliste.SelectedItem is CouponInhalt ci) { lstProdukte.Remove(ci); ShowListen(); } };
            p.btnAddStrichcode.Click += (s, e) => { if (!string.IsNullOrWhiteSpace(p.txtStrichcode_Code.Text)) { lstCodes.Add(new CouponCode { Code = p.txtStrichcode_Code.Text.Trim(), Bemerkung = p.txtStrichcode_Bemerkung.Text.Trim(), CodeTyp = (p.acbCodeTyp.SelectedItem?.Content as DALFixwerte.CodeTyp)?.Key ?? DALFixwerte.CODETYP_EAN }); ShowListen(); } };
            p.btnDelStrichcode.Click += (s, e) => { if (p.lstCodeliste.SelectedItem is CouponCode cc) { lstCodes.Remove(cc); ShowListen(); } };
            p.acbCodeTyp.ItemsSource = ControlHelper.ToPflegeList(DALFixwerte.GetCodeTypes(), "Bezeichnung", null);

            // Focus is set after 250 ms through the dispatcher; the thread itself only waits.
            Thread thr = new Thread(() =>
            {
                Thread.Sleep(250);
                Dispatcher.Invoke(new Action(() => { p.txtBezeichnung.Focus(); }));
            });
            thr.Start();
        }

        private void ShowListen()
        {
            // Plain lists raise no change events, so a fresh copy is assigned after every change
            // to redraw them.
            p.lstProduktliste.ItemsSource = null;
            p.lstProduktliste.ItemsSource = lstProdukte.ToList();
            p.lstCodeliste.ItemsSource = null;
            p.lstCodeliste.ItemsSource = lstCodes.ToList();
        }

        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            gridRoot.LayoutTransform = LayoutTransform;
            ResizeMode = System.Windows.ResizeMode.CanResize;
            // Minimum and maximum are equal, so only the height can change. With a ZoomFactor of
            // 1.2 the width is fixed at 660.
            MinWidth = 550 * ZoomFactor;
            MaxWidth = 550 * ZoomFactor;
            // This replaces the coupon's own collections, which InitializeFields put in the lists,
            // with the working lists. For an import, this is where the imported products and codes
            // first appear.
            ShowListen();
        }

        /// <summary>
        /// Static, so the main window can fill its coupon details from a Coupon. A null c leaves
        /// the fields empty and hides the export status.
        /// </summary>
        public static void InitializeFields(Coupon c, CouponPflegeControl p, GeschaeftspartnerBO gpbo, CouponBO coupbo)
        {
            p.acbAktion.ItemsSource = ControlHelper.ToPflegeList(coupbo.GetAktionen(), "Bezeichnung", null);
            p.acbInitiator.ItemsSource = ControlHelper.ToPflegeList(gpbo.GetUnternehmen(), "Bezeichnung Grosshandelskennung", null, n => ((Unternehmen)n).istDeaktiviert);
            p.acbAbwickler.ItemsSource = p.acbInitiator.ItemsSource;

            // The export status is hidden and cleared first. A control filled again therefore
            // shows nothing left from an earlier coupon when c is null or empty.
            p.txtExportStatusColor.Visibility = Visibility.Hidden;
            p.txtExportStatusBorder.Visibility = Visibility.Hidden;
            p.txtExportStatus.Text = "";
            if (c == null)
            {
                p.ValidateAndFormatAll();
                return;
            }

            p.txtPZNEingabe.PZN = c.PZN;
            p.txtBezeichnung.Text = c.Bezeichnung ?? "";
            p.txtBemerkung.Text = c.Bemerkung ?? "";
            p.txtBeschreibung.Text = c.Beschreibung ?? "";
            p.txtMindestabgabemenge.Text = c.Mindestabgabe.ToString();
            p.txtPreisreduktion.Text = ToText(c.Preisreduktion);
            p.txtCouponRefund.Text = ToText(c.CouponRefund);
            p.txtBeigabePZNEingabe.PZN = c.BeigabePZN;
            p.txtBeigabeWert.Text = ToText(c.BeigabeWert);
            p.txtBeigabeRefund.Text = ToText(c.BeigabeRefund);
            p.txtBonusPZNEingabe.PZN = c.BonusPZN;
            p.txtBonusPreis.Text = ToText(c.BonusPreis);
            p.txtBonusWert.Text = ToText(c.BonusWert);
            p.txtBonusRefund.Text = ToText(c.BonusRefund);
            p.txtMwSt.Text = c.MWSt.ToString();
            p.lstProduktliste.ItemsSource = c.CouponInhalt.ToList();
            p.lstCodeliste.ItemsSource = c.CouponCode.ToList();

            SelectByKey(p.acbAktion, c.Aktion, (Aktion n) => n.AktionNr);
            SelectByKey(p.acbInitiator, c.Initiator, (Unternehmen n) => n.UnternehmenNr);
            SelectByKey(p.acbAbwickler, c.Abwickler, (Unternehmen n) => n.UnternehmenNr);
            // DateTime.MinValue stands for no date and shows as an empty picker.
            p.txtValideAb.SelectedDate = c.Von == DateTime.MinValue ? (DateTime?)null : c.Von;
            p.txtValideBis.SelectedDate = c.Bis == DateTime.MinValue ? (DateTime?)null : c.Bis;
            p.txtKulanzBis.SelectedDate = c.BisKulanz == DateTime.MinValue ? null : c.BisKulanz;
            p.txtVerrechnungBis.SelectedDate = c.BisAbrechnung == DateTime.MinValue ? (DateTime?)null : c.BisAbrechnung;
            p.chkProduktausloesung.IsChecked = c.Produktausloesung;
            p.chkProduktausloesungApo.IsChecked = c.ProduktausloesungApo;
            p.OriginChanged = false;

            if (!c.IsEmpty)
            {
                p.txtExportStatusBorder.Visibility = Visibility.Visible;
                p.txtExportStatusColor.Visibility = Visibility.Visible;
                // wie bei der Aktion: die Zentrale sieht den Exportstatus, die Apotheke den abgeleiteten Zustand
                if (PermissionManagerUI.ZentraleInstanzUndSSU())
                {
                    p.txtExportStatusColor.Background = UIConsts.GetExportStatusBrush(c.ExportStatus);
                    // With ExportZaehler 3 the text ends in " (V3)".
                    p.txtExportStatus.Text = ExportStatusManager.GetText(c.ExportStatus) + " (V" + c.ExportZaehler.ToString() + ")";
                }
                else
                {
                    // Grey takes precedence over green, and a coupon that is neither shows the
                    // local colour.
                    p.txtExportStatusColor.Background = c.ShowAsGrau_ApoMode() ? UIConsts.BrushGrau : c.ShowAsGruen_ApoMode() ? UIConsts.BrushDD : UIConsts.BrushLokal;
                    if (c.ShowAsGrau_ApoMode_Abgelaufen())
                        p.txtExportStatus.Text = "Coupon abgelaufen";
                    else if (c.ShowAsGrau_ApoMode_Deaktiviert())
                        p.txtExportStatus.Text = "Coupon deaktiviert";
                    else
                        p.txtExportStatus.Text = "Produktauslösung " + (c.ShowAsGruen_ApoMode() ? "aktiv" : "inaktiv");
                }
            }
            p.ValidateAndFormatAll();
        }

        private static string ToText(decimal? d)
        {
            // This uses the current culture, like the parse in ToDecimal, so the shown text reads
            // back as the same value.
            return d.HasValue ? d.Value.ToString() : "";
        }

        private static void SelectByKey<T>(TExtendedAutoCompleteBox acb, T o, Func<T, int> key) where T : class
        {
            if (o == null)
                acb.SetSelectedItem(null);
            else
                acb.SetSelectedItemContentByKey(key, key(o));
        }

        private static decimal? ToDecimal(TTextBox tb)
        {
            decimal d;
            // Empty or unreadable text gives null, which the optional amounts store as no value.
            return decimal.TryParse(tb.GetFormattedTextWithoutExtension(), out d) ? d : (decimal?)null;
        }

        private bool Validate()
        {
            var errors = new List<string>();
            // All problems are collected and shown together in one box before anything is saved.
            if (string.IsNullOrWhiteSpace(p.txtPZNEingabe.PZN))
                errors.Add("Sie müssen eine PZN angeben.");
            if (string.IsNullOrWhiteSpace(p.txtBezeichnung.Text))
                errors.Add("Sie müssen eine Bezeichnung angeben.");
            // UpdateCouponFromFields needs a selected Aktion, an integer Mindestabgabemenge and a
            // MwSt value, and these checks provide them.
            if (ControlHelper.GetObject<Aktion>(p.acbAktion.SelectedItem) == null)
                errors.Add("Sie müssen eine Aktion angeben.");
            int menge;
            if (!int.TryParse(p.txtMindestabgabemenge.Text, out menge) || menge < 1)
                errors.Add("Die Mindestabgabemenge muss eine Zahl größer 0 sein.");
            if (ToDecimal(p.txtMwSt) == null)
                errors.Add("Sie müssen einen MwSt-Satz angeben.");
            string pzn = p.txtPZNEingabe.PZN;
            // ComparePZN is a .NET method, so all coupons are fetched and compared in memory.
            // Excluding _c keeps the edited coupon from matching itself; for a new coupon _c is
            // null and every coupon counts.
            if (!string.IsNullOrWhiteSpace(pzn) && en.Coupon.ToList().Any(n => n != _c && Coupon.ComparePZN(n.PZN, pzn)))
                errors.Add("Ein Coupon mit dieser PZN existiert bereits.");
            if (errors.Count == 0)
                return true;

            ErrorMessageBox emb = new ErrorMessageBox();
            errors.ForEach(n => emb.AddErrorMessage(n));
            emb.EndAddingErrorMessage();
            emb.Owner = this;
            emb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            emb.ShowDialog();
            return false;
        }

        /// <summary>
        /// Copies the fields onto c and returns the readable list of changed fields. Abwickler and
        /// the dates come from the campaign.
        /// </summary>
        private string UpdateCouponFromFields(Coupon c)
        {
            string Changes = "";
            Aktion a = ControlHelper.GetObject<Aktion>(p.acbAktion.SelectedItem);
            c.PZN = Utils.GetChanges("PZN", p.txtPZNEingabe.PZN, c.PZN, ref Changes);
            c.Bezeichnung = Utils.GetChanges("Titel", p.txtBezeichnung.Text.Trim(), c.Bezeichnung, ref Changes);
            c.Bemerkung = Utils.GetChanges("Bemerkung", p.txtBemerkung.Text.Trim(), c.Bemerkung, ref Changes);
            c.Beschreibung = Utils.GetChanges("Beschreibung", p.txtBeschreibung.Text.Trim(), c.Beschreibung, ref Changes);
            c.Mindestabgabe = Utils.GetChanges("Mindestabgabemenge", int.Parse(p.txtMindestabgabemenge.Text), c.Mindestabgabe, ref Changes);
            c.Preisreduktion = Utils.GetChanges("Preisreduktion", ToDecimal(p.txtPreisreduktion), c.Preisreduktion, ref Changes);
            c.CouponRefund = Utils.GetChanges("CouponRefund", ToDecimal(p.txtCouponRefund), c.CouponRefund, ref Changes);
            c.BeigabePZN = Utils.GetChanges("BeigabePZN", p.txtBeigabePZNEingabe.PZN, c.BeigabePZN, ref Changes);
            c.BeigabeWert = Utils.GetChanges("BeigabeWert", ToDecimal(p.txtBeigabeWert), c.BeigabeWert, ref Changes);
            c.BeigabeRefund = Utils.GetChanges("BeigabeRefund", ToDecimal(p.txtBeigabeRefund), c.BeigabeRefund, ref Changes);
            c.BonusPZN = Utils.GetChanges("BonusPZN", p.txtBonusPZNEingabe.PZN, c.BonusPZN, ref Changes);
            c.BonusPreis = Utils.GetChanges("BonusPreis", ToDecimal(p.txtBonusPreis), c.BonusPreis, ref Changes);
            c.BonusWert = Utils.GetChanges("BonusWert", ToDecimal(p.txtBonusWert), c.BonusWert, ref Changes);
            c.BonusRefund = Utils.GetChanges("BonusRefund", ToDecimal(p.txtBonusRefund), c.BonusRefund, ref Changes);
            c.MWSt = Utils.GetChanges("MwSt", ToDecimal(p.txtMwSt).Value, c.MWSt, ref Changes);
            // The Aktion change is only logged by name. The result is discarded because the Aktion
            // object is assigned on the next line.
            Utils.GetChanges("Aktion", a.Bezeichnung, ControlHelper.TryGetString(c.Aktion, n => n.Bezeichnung), ref Changes);
            c.Aktion = a;
            Unternehmen ini = ControlHelper.GetObject<Unternehmen>(p.acbInitiator.SelectedItem);
            Utils.GetChanges("Initiator", ControlHelper.TryGetString(ini, n => n.Bezeichnung), ControlHelper.TryGetString(c.Initiator, n => n.Bezeichnung), ref Changes);
            c.Initiator = ini;
            // Abwickler and the four dates always come from the Aktion and are not logged. The
            // matching fields in the form are not read.
            c.Abwickler = a.Abwickler;
            c.Von = a.Von;
            c.Bis = a.Bis;
            c.BisKulanz = a.BisKulanz;
            c.BisAbrechnung = a.BisAbrechnung;
            c.Produktausloesung = Utils.GetChanges("Produktausloesung (Initiator-Vorgabe)", p.chkProduktausloesung.IsChecked == true, c.Produktausloesung, ref Changes);
            c.ProduktausloesungApo = Utils.GetChanges("Produktausloesung (Apothekenwert)", p.chkProduktausloesungApo.IsChecked == true, c.ProduktausloesungApo, ref Changes);

            // ToList takes a copy first, since DeleteObject removes the item from the collection
            // being walked.
            foreach (var ci in c.CouponInhalt.ToList().Where(n => !lstProdukte.Contains(n)))
            {
                Changes += "Produkt entfernt: " + ci.PZN + "\r\n";
                en.DeleteObject(ci);
            }
            // Only items without a Coupon are new; items already attached to c keep their place.
            foreach (var ci in lstProdukte.Where(n => n.Coupon == null))
            {
                Changes += "Produkt hinzugefügt: " + ci.PZN + "\r\n";
                c.CouponInhalt.Add(ci);
            }
            foreach (var cc in c.CouponCode.ToList().Where(n => !lstCodes.Contains(n)))
            {
                Changes += "Strichcode entfernt: " + cc.Code + "\r\n";
                en.DeleteObject(cc);
            }
            foreach (var cc in lstCodes.Where(n => n.Coupon == null))
            {
                Changes += "Strichcode hinzugefügt: " + cc.Code + "\r\n";
                c.CouponCode.Add(cc);
            }
            return Changes;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.btnOK.Focus();
            p.ValidateAndFormatAll();
            if (!Validate())
                return;
            try
            {
                if (_c == null)
                {
                    var c = new Coupon();
                    c.IstAktivApo = true;
                    c.ExportStatus = (int)ExportStatus.Neu;
                    // CouponInitialdatumPflege skips coupons without a DatendienstGuid, so every
                    // new coupon gets one here.
                    c.DatendienstGuid = Guid.NewGuid();
                    string Changes = UpdateCouponFromFields(c);
                    en.AddToCoupon(c);
                    coupbo.UpdateCoupon(c);
                    _c = c;
                    NewCreated = c;
                    BLL.Utils.LogWithEntities("Couponanlage: " + c.Bezeichnung + "\r\n" + Changes, 37, -1, -1, en, true);
                }
                else
                {
                    string Changes = UpdateCouponFromFields(_c);
                    // Only logged changes advance the export status. A new Abwickler or new dates
                    // taken from the Aktion alone do not.
                    if (Changes != "")
                        _c.ExportStatus = ExportStatusManager.Update(_c.ExportStatus);
                    coupbo.UpdateCoupon(_c);
                    if (Changes != "")
                        BLL.Utils.LogWithEntities("Couponänderung: " + _c.Bezeichnung + "\r\n" + Changes, 38, -1, -1, en, true);
                }
                DialogResult = true;
                // Only a context the dialog created is disposed; the import's context is left to
                // its caller.
                if (bEigenerKontext)
                    en.Dispose();
                Close();
            }
            catch (Exception ex)
            {
                // On error the pending coupon changes are rejected and the dialog stays open.
                DT.RejectChanges<Coupon>(en);
                TMessageBox.ShowError(ex, "Gutschein Clearing");
            }
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            // Same ownership rule as on OK.
            if (bEigenerKontext)
                en.Dispose();
        }
    }
}
