/*
 * Provides a WPF dialog that creates a new Aktion or edits or reactivates an existing one, using a
 * single entity context shared by both business objects. Each constructor creates the context,
 * builds the fields through DoInit and the static InitializeFields, then wires the Abwickler box
 * and schedules a delayed focus. On OK or Ctrl+S, ValidateAktions checks the pickers and the
 * Abwickler box. UpdateAktionFromFields then copies them into the entity and builds a change text,
 * which is passed to CouponBO for insert or update and written to the log. InitializeFields and
 * UpdateAktionFromFields are public and static, so they read and write a given
 * AktionsPflegeControl without needing this window.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ribbon;
using SelviLia;
using BLL;
using DAL;
using SelviLia.PflegeControls;
#endregion


namespace WelneVio.Dialoge
{
    /// <summary>
    /// Interaction logic for AktionsPflege.xaml
    /// </summary>
    public partial class AktionsPflege : Ribbon.TDialogWindow
    {
        /// <summary>
        /// Both business objects get the same context en, so whatever they load or attach is
        /// tracked together and is disposed together with en.
        /// </summary>
        private CouponBO coupbo;
        private GeschaeftspartnerBO gpbo;

        /// <summary>
        /// Context owned by this dialog; it is disposed after a successful save or on Abbrechen.
        /// </summary>
        private AIT2COUPEntities en;
        /// <summary>
        /// The entity being edited, loaded through en; null means a new Aktion that is not created
        /// until OK passes validation.
        /// </summary>
        private Aktion _l;
        /// <summary>
        /// The instance the caller passed in, kept apart from the copy loaded through en.
        /// </summary>
        private Aktion _lOrig;

        /// <summary>
        /// Selects title texts, the OK caption and the verb in the past-date error; the constructor
        /// for a new Aktion keeps this default.
        /// </summary>
        private CouponPflege.Status status = CouponPflege.Status.Bearbeiten;

        /// <summary>
        /// Constructor for a new Aktion; _l stays null, so InitializeFields hides the export status
        /// and btnOK_Click takes the insert path.
        /// </summary>
        public AktionsPflege(string SearchText = "")
        {
            en = BLL.DT.GetNewEntities();
            this.coupbo = new CouponBO(en);
            this.gpbo = new GeschaeftspartnerBO(en);

            InitializeComponent();

            // DoInit writes the edit titles for the default status, so the "Neue Aktion" texts and
            // the imgNeu image must be set after it to overwrite them.
            DoInit();
            InitializeFields(_l, p, gpbo, PermissionManager.GetPermissionBridalinSuperuser());
            
            this.topTitle.Text = "Neue Aktion";
            this.topDescription.Text = "Hier können Sie einen neue Aktion anlegen.";
            this.topImage.Fill = (Brush)this.FindResource("imgAktion");
            this.topImagePflegeMode.Fill = (Brush)this.FindResource("imgNeu");

            SetEvents();
            SetDDColor(null, p);

            SetFocusDelayed();
        }

        /// <summary>
        /// Focus must be set on the UI thread after the window has shown, so a background thread
        /// waits 250 ms and then marshals the Focus call through the Dispatcher.
        /// </summary>
        private void SetFocusDelayed()
        {
            Thread thr = new Thread(() =>
            {
                Thread.Sleep(250);
                Dispatcher.Invoke(new Action(() => { p.txtBezeichnung.Focus(); }));
            });
            thr.Start();
        }

        //Edit
        public AktionsPflege(Aktion l)
            : this(l, CouponPflege.Status.Bearbeiten)
        {
        }

        //Edit
        public AktionsPflege(Aktion l, CouponPflege.Status status)
        {
            // The record is looked up again by AktionNr in this dialog's own context, so changes
            // are tracked by en and not by the caller's context.
            _lOrig = l;

            en = BLL.DT.GetNewEntities();
            this.coupbo = new CouponBO(en);
            this.gpbo = new GeschaeftspartnerBO(en);
            this.status = status;
            _l = en.Aktion.FirstOrDefault(n => n.AktionNr == l.AktionNr);
            // References are loaded before InitializeFields reads navigation properties such as
            // Abwickler.
            _l.LoadReferences();

            InitializeComponent();

            DoInit();
            InitializeFields(_l, p, gpbo, PermissionManager.GetPermissionBridalinSuperuser());            
            
            SetEvents();            

            SetFocusDelayed();
        }

        ///<summary>
        ///Skalierung des Dialogfensters an den von den Anwender eingestellten DPI
        ///</summary>
        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Width is pinned to 550 units scaled by the DPI ZoomFactor, so only the height can
            // change; for example, a ZoomFactor of 1.25 gives 687.5 for both MinWidth and
            // MaxWidth.
            gridRoot.LayoutTransform = LayoutTransform;
            ResizeMode = System.Windows.ResizeMode.CanResize;
            MinWidth = 550 * ZoomFactor;
            MaxWidth = 550 * ZoomFactor;
            // Every later resize reapplies the same width limits.
            this.SizeChanged += new SizeChangedEventHandler(CouponPflege_SizeChanged);
        }

        private void CouponPflege_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputed on each resize so the width limits follow the current ZoomFactor.
            MinWidth = 550 * ZoomFactor;
            MaxWidth = 550 * ZoomFactor;
        }

        #region Events

        private void SetEvents()
        {
            // Lets the user create a missing company directly from the Abwickler box.
            p.acbAbwickler.CreateNewElement += new TExtendedAutoCompleteBox.CreateNewEventHandler(acb_CreateNewElement);            
        }

        /// <summary>
        /// Opens UnternehmensPflege modally with the typed search text. On OK it reloads the
        /// company list and selects the new entry, then returns the created object to the box. It
        /// returns null on cancel.
        /// </summary>
        private object acb_CreateNewElement(object sender, string SearchText)
        {
            UnternehmensPflege up = new UnternehmensPflege(SearchText);
            up.Owner = this;
            up.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            if (up.ShowDialog() == true)
            {
                // The list is refreshed first so that the new company is present in ItemsSource
                // before it is selected by key.
                SetUnternehmen(p, gpbo);

                int? UnternehmenNr = ControlHelper.TryGetInt((up.NewCreated as Unternehmen), n => n.UnternehmenNr);
                // When no UnternehmenNr can be read from the new object, the selection is cleared
                // instead.
                if (UnternehmenNr == null)
                {
                    (sender as TExtendedAutoCompleteBox).SetSelectedItem(null);
                }
                else
                {
                    (sender as TExtendedAutoCompleteBox).SetSelectedItemContentByKey((Unternehmen n) => n.UnternehmenNr, UnternehmenNr.Value);
                }

                return up.NewCreated;
            }
            else
            {
                return null;
            }
        }

        #endregion


        #region Initialisierung

        /// <summary>
        /// Fills the control from an Aktion, or leaves it empty and hides the export status when
        /// the Aktion is null. It ends with a full validation and formatting pass.
        /// </summary>
        public static void InitializeFields(Aktion l, AktionsPflegeControl p, GeschaeftspartnerBO gpbo, bool bBridalinSuperuser)
        {
            p.SetLoginMode(bBridalinSuperuser);

            // Loads the company list before the Abwickler is selected, because selection by key
            // only finds items that are already in ItemsSource.
            SetUnternehmen(p, gpbo);

            if (l != null)
            {
                p.txtBezeichnung.Text = l.Bezeichnung;
                p.txtBeschreibung.Text = l.Beschreibung ?? "";

                int? AbwicklerNr = ControlHelper.TryGetInt(l.Abwickler, n => n.UnternehmenNr);
                if (AbwicklerNr == null)
                {
                    p.acbAbwickler.SetSelectedItem(null);
                }
                else
                {
                    p.acbAbwickler.SetSelectedItemContentByKey((Unternehmen n) => n.UnternehmenNr, AbwicklerNr.Value);
                }

                // DateTime.MinValue is treated as "no date" and shown as an empty picker; the same
                // rule applies to the other dates.
                if (l.Von == DateTime.MinValue)
                    p.txtValideAb.SelectedDate = null;
                else
                    p.txtValideAb.SelectedDate = l.Von;

                if (l.Bis == DateTime.MinValue)
                    p.txtValideBis.SelectedDate = null;
                else
                    p.txtValideBis.SelectedDate = l.Bis;

                // BisKulanz is the one nullable date, so both null and MinValue leave the picker
                // empty.
                if (l.BisKulanz == null || l.BisKulanz == DateTime.MinValue)
                    p.txtKulanzBis.SelectedDate = null;
                else
                    p.txtKulanzBis.SelectedDate = l.BisKulanz;

                if (l.BisAbrechnung == DateTime.MinValue)
                    p.txtVerrechnungBis.SelectedDate = null;
                else
                    p.txtVerrechnungBis.SelectedDate = l.BisAbrechnung;

                p.chkProduktausloesung.IsChecked = l.Produktausloesung;
                p.chkProduktausloesungApo.IsChecked = l.ProduktausloesungApo;

                // Reset after all fields are filled, so the assignments above do not leave the
                // flag set.
                p.OriginChanged = false;

                // The export status is shown only for a non-empty Aktion; otherwise the block
                // below hides it and clears its text.
                if (!l.IsEmpty)
                {
                    p.txtExportStatusBorder.Visibility = Visibility.Visible;
                    p.txtExportStatusColor.Visibility = Visibility.Visible;

                    if (PermissionManagerUI.ZentraleInstanzUndSSU())
                    {
                        p.txtExportStatusColor.Background = UIConsts.GetExportStatusBrush(l.ExportStatus);
                        // In the central instance the text includes the export counter; for
                        // example, a counter of 3 appends " (V3)".
                        p.txtExportStatus.Text = ExportStatusManager.GetText(l.ExportStatus) + " (V" + l.ExportZaehler.ToString() + ")";
                    }
                    else
                    {
                        // The colour and the text below are chosen by separate checks. For the
                        // colour, grey wins over green, and green over the local brush.
                        if (l.ShowAsGrau_ApoMode())
                            p.txtExportStatusColor.Background = UIConsts.BrushGrau;
                        else if (l.ShowAsGruen_ApoMode())
                            p.txtExportStatusColor.Background = UIConsts.BrushDD;
                        else
                            p.txtExportStatusColor.Background = UIConsts.BrushLokal;

                        // The checks run in this order: expiry first, then deactivation, then
                        // active or inactive product release.
                        if (l.ShowAsGrau_ApoMode_Abgelaufen())
                            p.txtExportStatus.Text = "Aktion abgelaufen";
                        else if (l.ShowAsGrau_ApoMode_Deaktiviert())                        
                            p.txtExportStatus.Text = "Aktion deaktiviert";
                        else
                            p.txtExportStatus.Text = "Produktauslösung " + (l.ShowAsGruen_ApoMode() ? "aktiv" : "inaktiv");
                    }
                }
                else
                {
                    p.txtExportStatusColor.Visibility = Visibility.Hidden;
                    p.txtExportStatusBorder.Visibility = Visibility.Hidden;
                    p.txtExportStatus.Text = "";
                }
            }
            else
            {
                p.txtExportStatusColor.Visibility = Visibility.Hidden;
                p.txtExportStatusBorder.Visibility = Visibility.Hidden;
                p.txtExportStatus.Text = "";
            }

            p.ValidateAndFormatAll();
        }
        
        /// <summary>
        /// Replacing ItemsSource drops the current selection, so the selected UnternehmenNr is read
        /// first and selected again by key afterwards. Nothing is selected if the box was empty.
        /// </summary>
        private static void SetUnternehmen(AktionsPflegeControl p, GeschaeftspartnerBO gpbo)
        {
            int? AbwicklerNr = ControlHelper.TryGetInt(ControlHelper.GetObject<Unternehmen>(p.acbAbwickler.SelectedItem), n => n.UnternehmenNr);
            // Each company is listed with the text "Bezeichnung Grosshandelskennung", and a
            // predicate reading istDeaktiviert is passed for each item.
            p.acbAbwickler.ItemsSource = ControlHelper.ToPflegeList(gpbo.GetUnternehmen(), "Bezeichnung Grosshandelskennung", null, n => ((Unternehmen)n).istDeaktiviert);                        
            if (AbwicklerNr != null)
            {
                p.acbAbwickler.SetSelectedItemContentByKey((Unternehmen n) => n.UnternehmenNr, AbwicklerNr.Value);
            }
        }

        /// <summary>
        /// Checkbox handler that forwards the current Aktion and the control to SetDDColor.
        /// </summary>
        private void chk_Checked(object sender, RoutedEventArgs e)
        {
            SetDDColor(_l, p);
        }
        private static void SetDDColor(Aktion _l, AktionsPflegeControl p)
        {
        }

        #endregion
        #region Logik

        /// <summary>
        /// Applies the DPI transform and sets the header texts and the OK caption for the current
        /// status. Statuses other than Bearbeiten and Reaktivieren keep the texts from the XAML. It
        /// also registers the Ctrl+S shortcut.
        /// </summary>
        private void DoInit()
        {
            this.gridRoot.LayoutTransform = LayoutTransform;

            switch (this.status)
            {
                case CouponPflege.Status.Bearbeiten:
                    this.topTitle.Text = "Aktion bearbeiten";
                    this.topDescription.Text = "Hier können Sie den ausgewählte Aktion bearbeiten.";
                    break;

                case CouponPflege.Status.Reaktivieren:
                    this.btnOK.Content = "Reaktivieren";
                    this.topTitle.Text = "Aktion reaktivieren";
                    this.topDescription.Text = "Prüfen Sie hier noch einmal die Daten, bevor Sie die Aktion reaktivieren.";
                    break;
            }

            this.topImage.Fill = (Brush)this.FindResource("imgAktion");
            this.topImagePflegeMode.Fill = (Brush)this.FindResource("imgBearbeiten");

            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(CouponPflege_PreviewKeyDown);
        }

        private void CouponPflege_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Ctrl+S with no other modifier triggers a save; Ctrl+Shift+S does not, because
            // Modifiers must equal Control exactly.
            if (e.Key == System.Windows.Input.Key.S)
            {
                if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                {
                    this.btnOK_Click(null, null);
                }
            }
        }

        #endregion
        #region OK und Abbrechen Buttons

        /// <summary>
        /// Saves the dialog: it inserts when _l is null and updates otherwise. Only a valid save
        /// disposes the context and closes the window; on an error the dialog stays open.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {            
            // Moving focus to the OK button makes the control being edited lose focus before its
            // value is read.
            this.btnOK.Focus();
            
            if(_l == null)
            {
                _l = new Aktion();
                // A newly created Aktion starts with IstAktivApo set.
                _l.IstAktivApo = true;

                try
                {
                    //Inhalte validieren
                    bool ActionValidationOK = ValidateAktions();

                    if (ActionValidationOK)
                    {
                        // Copies the fields into the new entity and returns the change text that
                        // is passed to InsertAktion and written to the log.
                        string Changes = UpdateAktionFromFields(_l, p);
                        coupbo.InsertAktion(_l, Changes);
                        NewCreated = _l;

                        // A log entry is written only when at least one field produced change
                        // text.
                        if (Changes != "")
                            BLL.Utils.LogWithNewEntities("Aktionsanlage: " + _l.Bezeichnung + "\r\n" + Changes, 35, -1, -1);

                        DialogResult = true;
                        en.Dispose();
                        this.Close();
                    }
                    else //FALSCH
                    {
                        // Reset to null so the next OK click takes the insert path again instead
                        // of updating an entity that was never saved.
                        _l = null;

                        //GESPEICHERTE ÄNDERUNGEN MÜSSEN RÜCKGÄNGIG GEMACHT WERDEN!
                        DT.RejectChanges<Coupon>(en);
                    }
                }
                catch (Exception ex)
                {
                    // Same reset after an exception, so a retry creates a fresh Aktion.
                    _l = null;

                    //GESPEICHERTE ÄNDERUNGEN MÜSSEN RÜCKGÄNGIG GEMACHT WERDEN!
                    DT.RejectChanges<Coupon>(en);

                    TMessageBox.ShowError(ex, "Gutschein Clearing");
                }
            }
            else
            {
                // Update path for an Aktion loaded through en; if validation fails, nothing is
                // saved and the dialog stays open.
                try
                {
                    //Inhalte validieren 
                    bool ValidationOK = ValidateAktions();

                    if (ValidationOK)
                    {
                        string Changes = UpdateAktionFromFields(_l, p);
                        // Passes the change text from UpdateAktionFromFields to UpdateAktion.
                        coupbo.UpdateAktion(_l, Changes, true);
                        
                        if (Changes != "")
                            BLL.Utils.LogWithNewEntities("Aktionsänderung: " + _l.Bezeichnung + "\r\n" + Changes, 36, -1, -1);

                        DialogResult = true;
                        en.Dispose();
                        this.Close();
                    }
                }
                catch (System.Data.SqlClient.SqlException sqlex)
                {
                    // For SQL errors only the message text is shown; other exceptions go to the
                    // general ShowError overload below.
                    DT.RejectChanges<Coupon>(en);
                    TMessageBox.ShowError(sqlex.Message, "Gutschein Clearing");
                }
                catch (Exception ex)
                {
                    DT.RejectChanges<Coupon>(en);
                    TMessageBox.ShowError(ex, "Gutschein Clearing");
                }
            }
        }
        
        #endregion

        #region Validierung
        /// <summary>
        /// Runs every check and collects all error texts, so the user sees them together. The `??`
        /// assignments keep the first failing field in check order as the focus target. Warnings
        /// are checked only when there are no errors, and a warning needs a Yes to pass.
        /// </summary>
        private bool ValidateAktions()
        {
            bool bValid = true;
            bool bValidMitWarnung = false;
            var firstFocusElement = (FrameworkElement)null;
            var values = new List<string>();

            if (string.IsNullOrWhiteSpace(p.txtBezeichnung.Text))
            {
                values.Add("Sie müssen eine Bezeichnung angeben.");
                bValid = false;
                // Only the first failing field is remembered; later failures do not replace it.
                firstFocusElement = firstFocusElement ?? p.txtBezeichnung;
            }

            if (ControlHelper.GetObject<Unternehmen>(p.acbAbwickler.SelectedItem) == null)
            {
                values.Add("Sie müssen einen Abwickler angeben.");
                bValid = false;
                firstFocusElement = firstFocusElement ?? p.acbAbwickler;
            }

            if (p.txtValideAb.SelectedDate == null)
            {
                values.Add("Sie müssen ein Datum für \"Valide ab\" angeben.");
                bValid = false;
                firstFocusElement = firstFocusElement ?? p.txtValideAb;
            }

            if (p.txtValideBis.SelectedDate == null)
            {
                values.Add("Sie müssen ein Datum für \"Valide bis\" angeben.");
                bValid = false;
                firstFocusElement = firstFocusElement ?? p.txtValideBis;
            }
            else if (p.txtValideAb.SelectedDate != null && p.txtValideBis.SelectedDate != null)
            {
                if (p.txtValideAb.SelectedDate.Value > p.txtValideBis.SelectedDate.Value)
                {
                    values.Add("Das Datum für \"Valide bis\" darf nicht vor dem Datum für \"Valide ab\" liegen.");
                    bValid = false;
                    firstFocusElement = firstFocusElement ?? p.txtValideBis;
                }
            }

            if (p.txtVerrechnungBis.SelectedDate == null)
            {
                values.Add("Sie müssen ein Datum für \"Verrechnung bis\" angeben.");
                bValid = false;
                firstFocusElement = firstFocusElement ?? p.txtVerrechnungBis;
            }
            else // kein else if!
            {
                // Kulanz may not end before Bis. For example, Bis 20.05 and Kulanz 15.05 fails;
                // Kulanz may be empty.
                if (p.txtValideBis.SelectedDate != null && p.txtKulanzBis.SelectedDate != null && p.txtValideBis.SelectedDate.Value > p.txtKulanzBis.SelectedDate.Value)
                {
                    values.Add("Das Datum für \"Kulanz bis\" darf nicht vor dem Datum für \"Valide bis\" liegen.");
                    bValid = false;
                    firstFocusElement = firstFocusElement ?? p.txtKulanzBis;
                }

                // One message is chosen by which dates Verrechnung precedes. For example, Bis
                // 20.05, Kulanz 25.05 and Verrechnung 12.05 gives the combined message. Bis 10.05,
                // Kulanz 15.05 and Verrechnung 12.05 gives the Kulanz message.
                if (p.txtValideBis.SelectedDate != null && p.txtValideBis.SelectedDate.Value > p.txtVerrechnungBis.SelectedDate.Value)
                {
                    if (p.txtKulanzBis.SelectedDate != null && p.txtKulanzBis.SelectedDate.Value > p.txtVerrechnungBis.SelectedDate.Value)
                    {
                        values.Add("Das Datum für \"Verrechnung bis\" darf weder vor dem Datum für \"Valide bis\" noch vor dem Datum \"Kulanz bis\" liegen.");
                        bValid = false;
                        firstFocusElement = firstFocusElement ?? p.txtVerrechnungBis;
                    }
                    else
                    {
                        values.Add("Das Datum für \"Verrechnung bis\" darf nicht vor dem Datum für \"Valide bis\" liegen.");
                        bValid = false;
                        firstFocusElement = firstFocusElement ?? p.txtVerrechnungBis;
                    }
                }
                else
                {
                    if (p.txtKulanzBis.SelectedDate != null && p.txtKulanzBis.SelectedDate.Value > p.txtVerrechnungBis.SelectedDate.Value)
                    {
                        values.Add("Das Datum für \"Verrechnung bis\" darf nicht vor dem Datum für \"Kulanz bis\" liegen.");
                        bValid = false;
                        firstFocusElement = firstFocusElement ?? p.txtVerrechnungBis;
                    }
                }

                // A Verrechnung date before today is an error whatever the other dates are; the
                // verb in the message follows the dialog status.
                if (p.txtVerrechnungBis.SelectedDate.Value < System.DateTime.Today)
                {
                    string doWhat;
                    switch (this.status)
                    {
                        case CouponPflege.Status.Bearbeiten:
                            doWhat = "geändert";
                            break;

                        case CouponPflege.Status.Reaktivieren:
                            doWhat = "aktiviert";
                            break;

                        default:
                            doWhat = "gespeichert";
                            break;
                    }
                    values.Add("Das Datum für \"Verrechnung bis\" muss in der Zukunft liegen oder heute sein. Vergangene oder abgelaufene Aktionen können nicht mehr " + doWhat + " werden.");
                    bValid = false;
                    firstFocusElement = firstFocusElement ?? p.txtVerrechnungBis;
                }
            }

            // Reached only when every check passed, so the Valide bis picker is known to have a
            // value here.
            if (bValid)
            {
                string warning = "";

                // The two warnings exclude each other: the first needs Kulanz empty, the second
                // needs Kulanz set. So only one warning text can be shown.
                if (p.txtValideBis.SelectedDate.Value < System.DateTime.Today)
                {
                    if (p.txtKulanzBis.SelectedDate == null)
                    {
                        warning = "Das Datum für \"Valide bis\" liegt in der Vergangenheit und es wurde kein Kulanzdatum angegeben.";
                        bValidMitWarnung = true;
                        firstFocusElement = p.txtValideBis;
                    }
                }

                if (p.txtKulanzBis.SelectedDate != null)
                {
                    if (p.txtKulanzBis.SelectedDate.Value < System.DateTime.Today)
                    {
                        warning = "Das Datum für \"Kulanz bis\" liegt in der Vergangenheit.";
                        bValidMitWarnung = true;
                        firstFocusElement = p.txtKulanzBis;
                    }
                }

                if (bValidMitWarnung)
                {
                    // Answering No makes the result invalid. No error box follows, only the focus
                    // move below.
                    bValid = TMessageBox.Show(warning + "\r\n\r\nWollen Sie die Aktion trotzdem speichern?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
                }
            }
            
            if(!bValid)
            {
                // The error list is shown only for real errors, not for a declined warning.
                if(!bValidMitWarnung)
                {
                    ErrorMessageBox emb = new ErrorMessageBox();
                    values.ForEach(n => emb.AddErrorMessage(n));
                    emb.EndAddingErrorMessage();
                    emb.Owner = this;
                    emb.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    emb.ShowDialog();
                }

                if(firstFocusElement != null)
                {
                    // Pending messages are processed before focus is moved back to the failing
                    // field.
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Application.DoEvents();

                    // Date pickers and autocomplete boxes are focused through their own SetFocus;
                    // any other element uses Focus.
                    if (firstFocusElement is Microsoft.Windows.Controls.DatePicker)
                      (firstFocusElement as Microsoft.Windows.Controls.DatePicker).SetFocus();
                    else if (firstFocusElement is SelviLia.PflegeControls.TExtendedAutoCompleteBox)
                      (firstFocusElement as SelviLia.PflegeControls.TExtendedAutoCompleteBox).SetFocus();
                    else
                      firstFocusElement.Focus();
                }
            }

            return bValid;
        }
        #endregion

        /// <summary>
        /// Copies the control values into l and returns the collected change text; it returns an
        /// empty string when l is null. Call it only after ValidateAktions has passed, because it
        /// reads SelectedDate.Value and SelectedItem without checking for null.
        /// </summary>
        public static string UpdateAktionFromFields(DAL.Aktion l, AktionsPflegeControl p)
        {
            string Changes = "";

            if (l != null)
            {
                // Each GetChanges call gets a label, the new value and the old value. Its return
                // value is assigned to the property, and it can add text to Changes through the
                // ref parameter.
                l.Bezeichnung = Utils.GetChanges("Titel", p.txtBezeichnung.Text.Trim(), l.Bezeichnung, ref Changes);
                l.Beschreibung = Utils.GetChanges("Beschreibung", p.txtBeschreibung.Text.Trim(), l.Beschreibung, ref Changes);

                // The Abwickler change is recorded by its display text; the Unternehmen object
                // itself is assigned on the next line.
                Utils.GetChanges("Abwickler", p.acbAbwickler.SelectedItem.DisplayMember, ControlHelper.TryGetString(l.Abwickler, n => n.Bezeichnung), ref Changes);
                l.Abwickler = p.acbAbwickler.SelectedItem.Content as Unternehmen;

                l.Von = Utils.GetChanges("ValideAb", p.txtValideAb.SelectedDate.Value, l.Von, ref Changes);
                // The end dates go through the SetEndOfDay variant, while Von uses plain
                // GetChanges.
                l.Bis = Utils.GetChanges_SetEndOfDay("ValideBis", p.txtValideBis.SelectedDate.Value, l.Bis, ref Changes);
                // KulanzBis passes the nullable SelectedDate, so an empty picker passes null.
                l.BisKulanz = Utils.GetChanges_SetEndOfDay("KulanzBis", p.txtKulanzBis.SelectedDate, l.BisKulanz, ref Changes);
                l.BisAbrechnung = Utils.GetChanges_SetEndOfDay("VerrechnungBis", p.txtVerrechnungBis.SelectedDate.Value, l.BisAbrechnung, ref Changes);
                // `IsChecked == true` turns an indeterminate (null) checkbox state into false.
                l.Produktausloesung = Utils.GetChanges("Produktausloesung (Initiator-Vorgabe)", p.chkProduktausloesung.IsChecked == true, l.Produktausloesung, ref Changes);
                l.ProduktausloesungApo = Utils.GetChanges("Produktausloesung (Apothekenwert)", p.chkProduktausloesungApo.IsChecked == true, l.ProduktausloesungApo, ref Changes);
            }

            return Changes;
        }

        /// <summary>
        /// Cancel only disposes the context; no change is saved.
        /// </summary>
        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            en.Dispose();
        }
    }
}
