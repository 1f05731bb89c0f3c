/*
 * Provides a dialog that creates a new Unternehmen or edits an existing one through the shared
 * form control p. Three constructors set up three modes: a new record prefilled from search text,
 * a new record prefilled from initiator data that saves itself once the window loads, and an edit
 * of an existing record reloaded into a fresh context. The fields en, gpbo and bDisposeEN tie the
 * dialog to one entity context, and _l being null is what tells btnOK_Click to insert rather than
 * update. On OK the form is validated, copied into the entity by UpdateUnternehmenFromFields
 * (which also builds a change log), then saved through GeschaeftspartnerBO and logged. The context
 * is disposed on OK or Cancel only when the dialog created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SelviLia;
using SelviLia.PflegeControls;
using System.Data.Objects;
using BLL;
using DAL;
using AIT2CouponingData;
using Ribbon;

namespace WelneVio.Dialoge
{
    public partial class UnternehmensPflege : TDialogWindow
    {
        /// <summary>
        /// True when this dialog created en itself and must dispose it on OK or Cancel; false when
        /// the caller passed the context in and keeps ownership of it.
        /// </summary>
        private bool bDisposeEN = false;
        private GeschaeftspartnerBO gpbo;
        private AIT2COUPEntities en;

        /// <summary>
        /// Entity being edited, loaded into this dialog's own context; null means btnOK_Click
        /// creates a new Unternehmen instead of updating.
        /// </summary>
        private Unternehmen _l;
        private Unternehmen _lOrig;

        /// <summary>
        /// Combo items for the billing type, keyed by the enum's int value; InitializeFields binds
        /// Key as SelectedValuePath, so SelectedValue is this int and index 0 is "Keine".
        /// </summary>
        private static List<SimpleKeyValuePair> _VerrechnungsTyp = new List<SimpleKeyValuePair>()
        {
            new SimpleKeyValuePair((int)VerrechnungsTyp.None , "Keine")
            , new SimpleKeyValuePair((int)VerrechnungsTyp.Mail , "Mail")
            , new SimpleKeyValuePair((int)VerrechnungsTyp.Papier , "Papier")
            , new SimpleKeyValuePair((int)VerrechnungsTyp.Webservice , "Webservice")
        };

        public UnternehmensPflege(string SearchText = "")
        {
            InitializeComponent();

            DoInit();
            InitializeFields(null, p);

            this.en = DT.GetNewEntities();
            this.gpbo = new GeschaeftspartnerBO(en);
            this.bDisposeEN = true;

            topTitle.Text = "Neues Unternehmen";
            topDescription.Text = "Hier können Sie ein neues Unternehmen anlegen.";
            topImage.Fill = (System.Windows.Media.Brush)FindResource("imgUnternehmen");
            topImagePflegeMode.Fill = (System.Windows.Media.Brush)FindResource("imgNeu");

            p.txtBezeichnung.Focus();

            // A null argument is treated like an empty string, so the length check below cannot
            // throw.
            SearchText = (SearchText ?? "");
            // Short text is taken as a wholesaler code and upper-cased, e.g. "ab12" becomes
            // "AB12"; longer text such as "Muster GmbH" (11 characters) becomes the name. An empty
            // string also takes the first branch and leaves the code field empty.
            if (SearchText.Length <= 5)
                p.txtGrosshandelskennung.Text = SearchText.ToUpper();
            else
                p.txtBezeichnung.Text = SearchText;
            p.cboVerrechnungsart.SelectedIndex = 0;

            SetEvents();
            SetDDColor(null, p);
        }

        /// <summary>
        /// Uses the caller's context and business object, so bDisposeEN is false and the caller
        /// stays responsible for disposing en.
        /// </summary>
        public UnternehmensPflege(AIT2COUPEntities en, GeschaeftspartnerBO gpbo, string InitiatorCode, string InitiatorBezeichnung, string InitiatorStraße, string InitiatorPLZ, string InitiatorOrt)
        {
            InitializeComponent();

            DoInit();
            InitializeFields(null, p);

            this.en = en;
            this.gpbo = gpbo;
            this.bDisposeEN = false;

            topTitle.Text = "Neues Unternehmen";
            topDescription.Text = "Hier können Sie ein neues Unternehmen anlegen.";
            topImage.Fill = (System.Windows.Media.Brush)FindResource("imgUnternehmen");
            topImagePflegeMode.Fill = (System.Windows.Media.Brush)FindResource("imgNeu");

            p.txtBezeichnung.Focus();

            p.txtGrosshandelskennung.Text = InitiatorCode;
            p.txtBezeichnung.Text = InitiatorBezeichnung;
            p.txtStrasse.Text = InitiatorStraße;
            p.txtPLZ.Text = InitiatorPLZ;
            p.txtOrt.Text = InitiatorOrt;
            p.cboVerrechnungsart.SelectedIndex = 0;

            SetEvents();
            SetDDColor(null, p);

            // Runs the OK logic as soon as the window is shown, so complete initiator data is
            // saved without user input; if validation fails, the error box appears and the dialog
            // stays open for correction.
            Loaded += UnternehmensPflege_Loaded;
        }

        private void UnternehmensPflege_Loaded(object sender, RoutedEventArgs e)
        {
            btnOK_Click(null, null);
        }

        private void SetEvents()
        {
            p.btnAddAP.Click += new RoutedEventHandler(btnAddAP_Click);
            p.btnDelAP.Click += new RoutedEventHandler(btnDelAP_Click);
        }

        private void btnDelAP_Click(object sender, RoutedEventArgs e)
        {
            // Only removes the contact from the list; the entity loses it later, when
            // UpdateUnternehmenFromFields compares the list with UnternehmenAP on OK.
            p.lstAnsprechpartner.RemoveSelectedAndKeepSelection();
        }

        private void btnAddAP_Click(object sender, RoutedEventArgs e)
        {
            // A contact is added when at least one of the three inputs has text; if all are empty,
            // nothing is added and focus just returns to the name input.
            if (!string.IsNullOrEmpty(p.txtAnsprechpartner_Ansprechpartner.Text) || !string.IsNullOrEmpty(p.txtAnsprechpartner_Mail.Text) || !string.IsNullOrEmpty(p.txtAnsprechpartner_Telefon.Text))
            {
                p.lstAnsprechpartner.Items.Add(new UnternehmenAP() { Ansprechpartner = p.txtAnsprechpartner_Ansprechpartner.Text, Mail = p.txtAnsprechpartner_Mail.Text, Telefon = p.txtAnsprechpartner_Telefon.Text });
                // Selects and scrolls to the new entry, then clears the inputs so the next contact
                // can be typed right away.
                p.lstAnsprechpartner.SelectedIndex = p.lstAnsprechpartner.Items.Count - 1;
                p.lstAnsprechpartner.ScrollIntoView(p.lstAnsprechpartner.SelectedItem);
                p.txtAnsprechpartner_Ansprechpartner.Text = "";
                p.txtAnsprechpartner_Mail.Text = "";
                p.txtAnsprechpartner_Telefon.Text = "";
                p.txtAnsprechpartner_Ansprechpartner.Focus();
            }
            else
                p.txtAnsprechpartner_Ansprechpartner.Focus();
        }

        /// <summary>
        /// The passed entity is only kept in _lOrig; the record is looked up again by UnternehmenNr
        /// in a new context, so edits and rollbacks never touch the caller's instance. If no match
        /// is found, _l stays null and OK inserts a new record.
        /// </summary>
        public UnternehmensPflege(Unternehmen l)
        {
            this._lOrig = l;

            en = DT.GetNewEntities();
            gpbo = new GeschaeftspartnerBO(en);
            bDisposeEN = true;

            _l = en.Unternehmen.FirstOrDefault(n => n.UnternehmenNr == l.UnternehmenNr);

            // References are loaded before InitializeFields, which reads l.UnternehmenAP to fill
            // the contact list.
            if (_l != null)
                _l.LoadReferences();

            InitializeComponent();

            DoInit();
            InitializeFields(_l, p);

            topTitle.Text = "Unternehmen bearbeiten";
            topDescription.Text = "Hier können Sie das ausgewählte Unternehmen bearbeiten.";
            topImage.Fill = (System.Windows.Media.Brush)FindResource("imgUnternehmen");
            topImagePflegeMode.Fill = (System.Windows.Media.Brush)FindResource("imgBearbeiten");

            p.txtBezeichnung.Focus();

            SetEvents();
        }

        /// <summary>
        /// Static so other code can fill a UnternehmensPflegeControl the same way; with a null
        /// entity only the combo binding is set and the export status row is hidden.
        /// </summary>
        public static void InitializeFields(Unternehmen l, UnternehmensPflegeControl p)
        {
           
            p.cboVerrechnungsart.ItemsSource = _VerrechnungsTyp;
            p.cboVerrechnungsart.DisplayMemberPath = "Value";
            p.cboVerrechnungsart.SelectedValuePath = "Key";
           
            if (l != null)
            {
                p.txtBezeichnung.Text = (l.Bezeichnung ?? "");
                p.txtBemerkung.Text = (l.Bemerkung ?? "");
                p.txtZuHanden.Text = (l.ZuHanden ?? "");
                p.txtStrasse.Text = (l.Strasse ?? "");
                p.txtPLZ.Text = (l.PLZ ?? "");
                p.txtOrt.Text = (l.Ort ?? "");
                p.txtLand.Text = (l.Land ?? "");
                p.txtGrosshandelskennung.Text = (l.Grosshandelskennung ?? "");
                p.txtMail.Text = (l.Mail ?? "");
                // Matched against the int Key of the combo items, so an unknown value leaves no
                // selection.
                p.cboVerrechnungsart.SelectedValue = l.VerrechnungTyp;

                
                p.lstAnsprechpartner.Items.Clear();
                // Putting the entity's own UnternehmenAP objects into the list is what lets
                // UpdateUnternehmenFromFields tell kept contacts apart from newly added ones.
                l.UnternehmenAP.ToList().ForEach(n => p.lstAnsprechpartner.Items.Add(n));

                SetDDColor(l, p);

                // For a non-empty entity, the export status is shown as text plus counter; e.g.
                // ExportZaehler 3 gives the status text followed by " (V3)".
                if (!l.IsEmpty)
                {
                    p.txtExportStatusColor.Background = UIConsts.GetExportStatusBrush(l.ExportStatus);
                    p.txtExportStatusColor.Visibility = System.Windows.Visibility.Visible;
                    p.txtExportStatusBorder.Visibility = System.Windows.Visibility.Visible;
                    p.txtExportStatus.Text = ExportStatusManager.GetText(l.ExportStatus) + " (V" + l.ExportZaehler.ToString() + ")";
                }
                else
                {
                    p.txtExportStatusColor.Visibility = System.Windows.Visibility.Collapsed;
                    p.txtExportStatusBorder.Visibility = System.Windows.Visibility.Collapsed;
                    p.txtExportStatus.Text = "";
                }
                p.OriginChanged = false;

            }
            else
            {
                p.txtExportStatusColor.Visibility = System.Windows.Visibility.Collapsed;
                p.txtExportStatusBorder.Visibility = System.Windows.Visibility.Collapsed;
                p.txtExportStatus.Text = "";

            }
        }

        private void chk_Checked(object sender, RoutedEventArgs e)
        {
            SetDDColor(_l, p);
        }

        private static void SetDDColor(Unternehmen _l, UnternehmensPflegeControl p)
        {
        }

        private void DoInit()
        {
            // Applies the window's layout transform to the root grid so the content follows the
            // same scaling.
            gridRoot.LayoutTransform = base.LayoutTransform;

            // The search-key part of the form is visible only according to the superuser
            // permission.
            p.SetSearchKeyVisibility(PermissionManagerUI.GetVB(PermissionManager.GetPermissionBridalinSuperuser()));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            btnOK.Focus();
            if (_l == null)
            {
                // The new entity is created before validation; on a failed check or an exception
                // it is set back to null, so the next click again takes the insert path.
                _l = new Unternehmen();
                try
                {
                    if (ValidateUnternehmendaten())
                    {
                        string changes = UpdateUnternehmenFromFields(_l, p);

                        // Base property NewCreated receives the inserted entity, so whoever opened
                        // the dialog can read it back.
                        gpbo.InsertUnternehmen(_l);

                        base.NewCreated = _l;

                        // An empty change text means no field differed, and then no log entry is
                        // written.
                        if (changes != "")
                        {
                            Utils.LogWithNewEntities("Unternehmenanlage: " + _l.Bezeichnung + "\r\n" + changes, 50);
                        }

                        if (this.bDisposeEN == true) this.en.Dispose();

                        base.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        _l = null;
                        // Rejects pending Unternehmen changes in the context so a half-filled
                        // entity is not left behind for a later save.
                        DT.RejectChanges<Unternehmen>(en);
                    }
                }
                catch (Exception ex)
                {
                    _l = null;
                    DT.RejectChanges<Unternehmen>(en);
                    TMessageBox.ShowError(ex, "Gutschein Clearing");
                    return;

                }
            }
            else
            {
                try
                {
                    if (ValidateUnternehmendaten())
                    {
                        string changes = UpdateUnternehmenFromFields(_l, p);

                        // The second argument tells the business object whether any field changed.
                        gpbo.UpdateUnternehmen(_l, changes != "");

                        if (changes != "")
                        {
                            Utils.LogWithNewEntities("Unternehmenänderung: " + _l.Bezeichnung + "\r\n" + changes, 51);
                        }

                        if (this.bDisposeEN == true) this.en.Dispose();
                        base.DialogResult = true;
                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    // In edit mode _l is kept after an error, so the user can correct the form and
                    // press OK again on the same entity.
                    DT.RejectChanges<Unternehmen>(en);
                    TMessageBox.ShowError(ex, "Gutschein Clearing");
                    return;
                }
            }


        }

        /// <summary>
        /// Runs every check, collects all messages into one ErrorMessageBox, and afterwards focuses
        /// the first failing field in check order. Returns false if any check failed.
        /// </summary>
        private bool ValidateUnternehmendaten()
        {
            List<string> Errors = new List<string>();
            bool bRet = true;
            FrameworkElement setFocus = null;

            if(string.IsNullOrWhiteSpace(p.txtBezeichnung.Text))
            {
                Errors.Add("Sie müssen einen Unternehmensnamen angeben.");
                bRet = false;
                // The ?? keeps the first invalid field found, so later checks never move the focus
                // target.
                setFocus = setFocus ?? p.txtBezeichnung;
            }

            // Billing-type rules apply only when an entry is selected; "Keine" adds no extra
            // requirement.
            if(p.cboVerrechnungsart.SelectedValue != null)
            {
                VerrechnungsTyp vt = (VerrechnungsTyp)p.cboVerrechnungsart.SelectedValue;
                switch (vt)
                {
                    case VerrechnungsTyp.None:
                        break;
                    case VerrechnungsTyp.Mail:
                        if (string.IsNullOrWhiteSpace(p.txtMail.Text))
                        {
                            Errors.Add("Bei Verrechung über Mail muss eine E-Mail-Adresse angegeben werden.");
                            bRet = false;
                            setFocus = setFocus ?? p.txtMail;
                        }
                        break;
                    case VerrechnungsTyp.Papier:
                        int emptyCount = 0;
                        var emptyProperties = new List<string>();
                        if (string.IsNullOrWhiteSpace(p.txtStrasse.Text))
                        {
                            ++emptyCount;
                            emptyProperties.Add("die Straße");
                            setFocus = setFocus ?? p.txtStrasse;
                        }
                        if (string.IsNullOrWhiteSpace(p.txtPLZ.Text))
                        {
                            ++emptyCount;
                            emptyProperties.Add("die Postleitzahl");
                            setFocus = setFocus ?? p.txtPLZ;
                        }
                        if (string.IsNullOrWhiteSpace(p.txtOrt.Text))
                        {
                            ++emptyCount;
                            emptyProperties.Add("der Ort");
                            setFocus = setFocus ?? p.txtOrt;
                        }

                        // Message example: with Straße and Ort empty, emptyCount is 2, the loop
                        // appends "die Straße, ", Substring drops the trailing ", ", and the text
                        // ends in "die Straße und der Ort angegeben werden." With all three empty
                        // it lists "die Straße, die Postleitzahl und der Ort".
                        if (emptyCount == 1)
                        {
                            Errors.Add(string.Format("Bei Verrechung über Papier muss {0} angegeben werden.",emptyProperties[0]));
                            bRet = false;
                        }
                        else if (emptyCount > 1)
                        {
                            string sErr = "Bei Verrechung über Papier müssen ";
                            for (int i = 0; i < emptyCount-1; i++)
                            {
                                sErr += emptyProperties[i]+", ";
                            }
                            sErr = sErr.Substring(0, sErr.Length-2)+" und " +emptyProperties[emptyCount-1]+" angegeben werden.";
                            Errors.Add(sErr);
                            bRet = false;
                        }
                        
                        break;
                    case VerrechnungsTyp.Webservice:
                        if (string.IsNullOrWhiteSpace(p.txtGrosshandelskennung.Text))
                        {
                            Errors.Add("Bei Verrechung über Webservice muss die Großhandelskennung angegeben werden.");
                            bRet = false;
                            setFocus = setFocus ?? p.txtGrosshandelskennung;
                        }
                        break;
                }
            }

            if(!bRet)
            {
                ErrorMessageBox emb = new ErrorMessageBox();
                Errors.ForEach(n => emb.AddErrorMessage(n));
                emb.EndAddingErrorMessage();
                emb.Owner = this;
                emb.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                emb.ShowDialog();
            }

            // setFocus is set only in failing branches, so focus moves only after errors were
            // shown.
            if (setFocus != null) setFocus.Focus();
            return bRet;
        }

        /// <summary>
        /// Copies each form field into the entity through Utils.GetChanges, which receives the
        /// field name, the new value, the current value and the running log. It assigns the result
        /// back and appends contact additions and deletions. The returned text is empty when
        /// nothing changed, which btnOK_Click uses to decide on logging.
        /// </summary>
        public static string UpdateUnternehmenFromFields(Unternehmen l, UnternehmensPflegeControl p)
        {
            string resultaltesTag = "";

            if (l != null)
            {
                l.Bezeichnung = Utils.GetChanges("Bezeichnung", p.txtBezeichnung.Text.Trim(), l.Bezeichnung, ref resultaltesTag);
                l.Bemerkung = Utils.GetChanges("Bemerkung", p.txtBemerkung.Text.Trim(), l.Bemerkung, ref resultaltesTag);
                l.ZuHanden = Utils.GetChanges("ZuHanden", p.txtZuHanden.Text.Trim(), l.ZuHanden, ref resultaltesTag);
                l.Strasse = Utils.GetChanges("Strasse", p.txtStrasse.Text.Trim(), l.Strasse, ref resultaltesTag);
                l.PLZ = Utils.GetChanges("PLZ", p.txtPLZ.Text.Trim(), l.PLZ, ref resultaltesTag);
                l.Ort = Utils.GetChanges("Ort", p.txtOrt.Text.Trim(), l.Ort, ref resultaltesTag);
                l.Land = Utils.GetChanges("Land", p.txtLand.Text.Trim(), l.Land, ref resultaltesTag);
                // With no selection the value falls back to VerrechnungsTyp.None as an int.
                l.VerrechnungTyp = Utils.GetChanges("VerrechnungTyp", (int)(p.cboVerrechnungsart.SelectedValue ?? VerrechnungsTyp.None), l.VerrechnungTyp, ref resultaltesTag);
                l.Grosshandelskennung = Utils.GetChanges("Grosshandelskennung", p.txtGrosshandelskennung.Text, l.Grosshandelskennung, ref resultaltesTag);
                l.Mail = Utils.GetChanges("Mail",p.txtMail.Text.Trim(),l.Mail,ref resultaltesTag);



                // New contacts are those in the list but not yet in the entity's collection; each
                // adds a log line such as AP "name phone mail" angelegt, with CRLF between entries
                // only once the log already has text.
                var addAp = p.lstAnsprechpartner.Items.OfType<UnternehmenAP>().Except(l.UnternehmenAP.ToList()).ToList();
                foreach (UnternehmenAP ap in addAp)
                {
                    if (resultaltesTag != "") resultaltesTag += "\r\n";
                    resultaltesTag += "AP \"" + ap.Ansprechpartner + " " + ap.Telefon + " " + ap.Mail + "\" angelegt";
                    l.UnternehmenAP.Add(ap);
                }

                // Contacts in the entity but no longer in the list are removed; ToList is needed
                // because the loop changes l.UnternehmenAP and must not enumerate it at the same
                // time.
                var delAp = l.UnternehmenAP.Where(n => !p.lstAnsprechpartner.Items.OfType<UnternehmenAP>().ToList().Contains(n)).ToList();
                foreach (UnternehmenAP ap in delAp)
                {
                    if (resultaltesTag != "") resultaltesTag += "\r\n";
                    resultaltesTag += "AP \"" + ap.Ansprechpartner + " " + ap.Telefon + " " + ap.Mail + "\" gelöscht";
                    l.UnternehmenAP.Remove(ap);
                    // Removing from the collection alone does not delete the row, so the contact
                    // is also deleted through its context; a contact without a context is only
                    // removed from the collection.
                    var ctx = ap.GetContext() as AIT2COUPEntities;
                    if (ctx != null) ctx.DeleteObject(ap);
                }
            }

            return resultaltesTag;
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            // Disposes the context only if this dialog owns it; setting DialogResult to false
            // closes the dialog without saving.
            if(this.bDisposeEN == true) this.en.Dispose();
            base.DialogResult = false;
        }

    }
}
