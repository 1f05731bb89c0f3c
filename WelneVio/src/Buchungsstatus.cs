/*
 * Holds the state of one document on the screen: references to its WPF controls, the lifecycle
 * status (CREATING, EDITING, VIEWING) and a three-step Escape sequence. The focus manager feeds
 * events in: a pseudo-focus on another element resets the Escape count, and a possible change
 * re-runs StateChanged, which shows or hides the editing and documentation markers. Whether the
 * input controls are empty decides if a CREATING document counts as empty or in progress, and a
 * non-empty result is cached until ResetIsUIEmtpy is called. Actions that affect the wider screen,
 * such as cancelling, clearing a position or the GoTo transitions, go through callbacks that the
 * owner assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Linq.Expressions;
using System.IO.Compression;

using Ribbon;
using SelviLia;
using SelviLia.PflegeControls;
using AIT2CouponingData;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input.StylusPlugIns;
using System.Resources;
using System.IO.Packaging;


namespace WelneVio
{
    public class Buchungsstatus
    {

        /// <summary>
        /// Callback that cancels the whole document. Escape_EscapePressed calls it without a null
        /// check, so it must be assigned before Escape handling runs. ClearPosition reuses this
        /// delegate type.
        /// </summary>
        public delegate void dlgCancelBeleg(Buchungsstatus currState);
        public dlgCancelBeleg CancelBeleg { get; set; }

        public delegate void dlgClearBeleg(Buchungsstatus currState);
        public dlgClearBeleg ClearBeleg { get; set; }

        /// <summary>
        /// Invoked by GoToErsterfassung while InDoGoToErsterfassung is set, and must be assigned
        /// before that call.
        /// </summary>
        public delegate void dlgClearBelegClearBelegGoToErsterfassung(Buchungsstatus currState);
        public dlgClearBelegClearBelegGoToErsterfassung ClearBelegGoToErsterfassung { get; set; }
        /// <summary>
        /// Invoked by GoToAltdatenUebernahme while InDoGoToAltdatenUebernahme is set, and must be
        /// assigned before that call.
        /// </summary>
        public delegate void dlgClearBelegGoToAltdatenUebernahme(Buchungsstatus currState);
        public dlgClearBelegGoToAltdatenUebernahme ClearBelegGoToAltdatenUebernahme { get; set; }

        public delegate bool? dlgDoCheckAltdatenuebernahmeEmpfohlen(DateTime? dtBelegDatum, Buchungsstatus currState);
        public dlgDoCheckAltdatenuebernahmeEmpfohlen DoCheckAltdatenuebernahmeEmpfohlen { get; set; }

        public delegate bool dlgDoCheckLeeresJahrKorrekt(Buchungsstatus currState);
        public dlgDoCheckLeeresJahrKorrekt DoCheckLeeresJahrKorrekt { get; set; }

        public dlgCancelBeleg ClearPosition { get; set; }

        /// <summary>
        /// A field of this enum defaults to 0, which is CREATING. A fresh instance therefore starts
        /// in CREATING until SetBelegStatusEditing or SetBelegStatusViewing is called.
        /// </summary>
        public enum BelegStatus : int
        {
            CREATING = 0,
            EDITING = 1,
            VIEWING = 2,
        }

        public bool? DeaktivierteAnzeigen;

        public string Name { get; set; }
        public Ribbon.Ribbon.RibbonTab RibbonTab { get; set; }
        public RibbonRadioButton RibbonRadioButton { get; set; }
        public TTabItem TTabItem { get; set; }
        public Grid Grid { get; set; }
        public TTabItem TabItemMain { get; set; }

        public Action<Buchungsstatus> SelectFirstField { get; set; }

        public PreviewListBox lstDokumente { get; set; }

        public int BelegNummer { get; set; }

        public TextBlock txtBelegText { get; set; }

        public TextBlock txtEditing { get; set; }
        public UIElement txtDokuBeleg { get; set; }

        public TTextBox txtBelegDatum { get; set; }
        public TExtendedAutoCompleteBox cboLBBelegUnternehmen { get; set; }

        public TextBox txtLBBelegNummer { get; set; }
        private string _LagerAuftragsNummer;
        private string _MatchingBelegNummer;
        /// <summary>
        /// Ties the stored order number to the text txtLBBelegNummer held when the number was set.
        /// Once that text differs, the getter discards both fields and returns an empty string.
        /// Example: the number is set to X while the box reads 17, and the getter returns X. After
        /// the box changes to 18 it returns "", and it keeps returning "" even if 17 is typed back.
        /// txtLBBelegNummer must be assigned before either accessor runs.
        /// </summary>
        public string LagerAuftragsNummer
        {
            get
            {
                if (_MatchingBelegNummer == txtLBBelegNummer.Text)
                    return _LagerAuftragsNummer;
                _LagerAuftragsNummer = "";
                _MatchingBelegNummer = "";
                return "";
            }
            set
            {
                _LagerAuftragsNummer = value;
                _MatchingBelegNummer = txtLBBelegNummer.Text;
            }
        }

        public TExtendedAutoCompleteBox cboKBBelegKunde { get; set; }
        public TextBox txtKBRezeptnummer { get; set; }
        public TextBox txtKBSGVignettenummer { get; set; }

        public Grid gridPositionsbearbeitung { get; set; }
        public TTextBox txtBelegMenge { get; set; }
        public TTextBox txtTablettenZahl { get; set; }
        public Grid panStueckAngabe { get; set; }
        public ColumnDefinition colAnbruchSpace { get; set; }
        public ColumnDefinition colAnbruch { get; set; }
        public Button cmdPositionOK { get; set; }
        public Button cmdBelegOK { get; set; }
        public Button cmdBelegAbbrechen { get; set; }
        public Button cmdSignaturTemporaerAufheben { get; set; }

        public TextBox txtBelegBemerkung { get; set; }

        public TListView lvBelegPositionenOhneRef { get; set; }

        private TListView _lvBelegPositionen;
        public TListView lvBelegPositionen
        {
            get
            {
                return _lvBelegPositionen;
            }
            set
            {
                _lvBelegPositionen = value;
            }
        }

        public bool BelegReferenzGesetzt { get; set; }
        public bool SkipSearchERP { get; set; }

        public TListView lvBelegPositionenOriginalBeleg { get; set; }

        public TListView lvBelegPositionenResultierenderBeleg { get; set; }

        public TListView lvBelegPositionenLagerstandVorher { get; set; }
        public TListView lvBelegPositionenLagerstandNachher { get; set; }

        public SelviLia.Throbber.CircularProgressBar throbberLagerstandInfo { get; set; }
        public SelviLia.Throbber.CircularProgressBar throbberLagerstandInfoVorher { get; set; }
        public StackPanel stpLVInfoLagerstand { get; set; }

        public bool? LagerstandNegativ { get; set; }
        public DateTime? LagerstandNegativPer { get; set; }

        public TDocumentViewer docBelegViewer { get; set; }

        public DateTime? VorbelegDatum { get; set; }


        private QUAVABEXFocusManager _Focusmanager;
        /// <summary>
        /// Detaches this state's three handlers from the previous manager before attaching them to
        /// the new one, so the old manager no longer raises events into this state and no handler
        /// is subscribed twice. The new value must not be null. UndoHandledOtherwise is switched on
        /// for every manager assigned here; the first Escape in Escape_EscapePressed runs the undo
        /// itself.
        /// </summary>
        public QUAVABEXFocusManager Focusmanager
        {
            get
            {
                return _Focusmanager;
            }
            set
            {
                if (_Focusmanager != null)
                {
                    _Focusmanager.Element_GotFocusPseudoFocus -= new QUAVABEXFocusManager.dlgElementGotFocus(_Focusmanager_Element_GotPseudoFocus);
                    _Focusmanager.Element_MayBeChanged -= new QUAVABEXFocusManager.dlgElementMayBeChanged(_Focusmanager_Element_MayBeChanged);
                    _Focusmanager.ElementGotFocus -= new QUAVABEXFocusManager.dlgLostFocus(_Focusmanager_GotLostFocus);
                }

                _Focusmanager = value;

                _Focusmanager.Element_GotFocusPseudoFocus += new QUAVABEXFocusManager.dlgElementGotFocus(_Focusmanager_Element_GotPseudoFocus);
                _Focusmanager.Element_MayBeChanged += new QUAVABEXFocusManager.dlgElementMayBeChanged(_Focusmanager_Element_MayBeChanged);
                _Focusmanager.ElementGotFocus += new QUAVABEXFocusManager.dlgLostFocus(_Focusmanager_GotLostFocus);

                _Focusmanager.UndoHandledOtherwise = true;
            }
        }

        public List<CheckBox> CheckBoxList = new List<CheckBox>();

        public List<FrameworkElement> GotFocusSelectAllList = new List<FrameworkElement>();

        private bool _bInDoGoToErsterfassung;
        /// <summary>
        /// True only while GoToErsterfassung runs. The focus handler returns early while it is set.
        /// </summary>
        public bool InDoGoToErsterfassung
        {
            get
            {
                return _bInDoGoToErsterfassung;
            }
            set
            {
                _bInDoGoToErsterfassung = value;
            }
        }

        private bool _bInDoGoToAltdatenUebernahme;
        public bool InDoGoToAltdatenUebernahme
        {
            get
            {
                return _bInDoGoToAltdatenUebernahme;
            }
            set
            {
                _bInDoGoToAltdatenUebernahme = value;
            }
        }

        private bool _NoCheckErsterfassung;
        public bool NoCheckErsterfassung
        {
            get
            {
                return _NoCheckErsterfassung;
            }
            set
            {
                _NoCheckErsterfassung = value;
            }
        }

        public int CheckedBuchungsdatum { get; set; }


        /// <summary>
        /// These are counters rather than flags, so nested entries can be tracked.
        /// _Focusmanager_GotLostFocus ignores focus changes while IsInCleanUpBeleg is above zero.
        /// </summary>
        public int IsInCleanUpBeleg { get; set; }
        public int IsInDoCheck { get; set; }

        /// <summary>
        /// Never marks the event as handled. It returns early while a GoTo transition or a clean-up
        /// is in progress, or while a check is already running.
        /// </summary>
        void _Focusmanager_GotLostFocus(object sender, object newFocusedElement, out bool bHandled)
        {
            bHandled = false;

            if (_bInDoGoToErsterfassung || _bInDoGoToAltdatenUebernahme || IsInCleanUpBeleg > 0)
                return;

            if (IsInDoCheck > 0)
                return;
            
            try
            {
                IsInDoCheck++;
            }
            finally
            {
                IsInDoCheck--;
            }
        }

        /// <summary>
        /// True only when a non-empty document is being created and no Escape sequence is pending.
        /// After one Escape press the message stays suppressed until other input resets the count
        /// to 0.
        /// </summary>
        public bool CanShowCheckMeldung()
        {
            return StateIsCreating && !IsUIEmptyCheck() && Escape_EscapeCount == 0;
        }

        /// <summary>
        /// Sets the guard flag, moves focus to the cancel button and then lets the callback clear
        /// the document. The finally block clears the flag even if the callback throws. The method
        /// returns true whenever the callback completes, whatever value was passed in.
        /// </summary>
        bool GoToErsterfassung(bool bHandled)
        {
            try
            {
                InDoGoToErsterfassung = true;
                bHandled = true;
                cmdBelegAbbrechen.Focus();

                ClearBelegGoToErsterfassung(this);
            }
            finally
            {
                InDoGoToErsterfassung = false;
            }

            return bHandled;
        }

        /// <summary>
        /// Runs the same sequence as GoToErsterfassung, guarded by InDoGoToAltdatenUebernahme and
        /// ending in ClearBelegGoToAltdatenUebernahme.
        /// </summary>
        bool GoToAltdatenUebernahme(bool bHandled)
        {
            try
            {
                InDoGoToAltdatenUebernahme = true;
                bHandled = true;
                cmdBelegAbbrechen.Focus();

                ClearBelegGoToAltdatenUebernahme(this);
            }
            finally
            {
                InDoGoToAltdatenUebernahme = false;
            }

            return bHandled;
        }

        /// <summary>
        /// Any element that may have changed makes this state re-evaluate its markers.
        /// </summary>
        void _Focusmanager_Element_MayBeChanged(object sender)
        {
            StateChanged();
        }

        public bool InEscapePressing { get; set; }

        /// <summary>
        /// Input elsewhere ends a pending Escape sequence. The reset is skipped while
        /// InEscapePressing is set, so the count survives focus moves made during that time.
        /// </summary>
        void _Focusmanager_Element_GotPseudoFocus(object sender)
        {
            if (!InEscapePressing)
                Escape_OtherInput(sender);
        }

        public DateTime? LastInventurMeldung { get; set; }

        #region Status
        BelegStatus _Status { get; set; }
        public bool IstDokuBeleg { get; private set; }
        /// <summary>
        /// The parameter defaults to true. StateChanged then shows or hides txtDokuBeleg to match.
        /// </summary>
        public void SetIstDokuBeleg(bool bIstDokuBeleg = true)
        {
            IstDokuBeleg = bIstDokuBeleg;
            StateChanged();
        }
        /// <summary>
        /// Every unassigned control counts as empty. The quantity counts as empty when it is blank,
        /// "0", or any text that parses to zero under the current culture, for example "0.00" where
        /// the period is the decimal separator. The document list counts as empty only when it has
        /// no items and its ItemsSource holds no ScanDataAttached entries.
        /// </summary>
        private bool IsUIEmpty()
        {
            if (
                    (txtBelegDatum == null || txtBelegDatum.GetFormattedDefaultValueWithoutExtension() == txtBelegDatum.GetFormattedTextWithoutExtension()) &&
                    (cboLBBelegUnternehmen == null || cboLBBelegUnternehmen.IsValue_DefaultValue()) &&
                    (cboKBBelegKunde == null || cboKBBelegKunde.IsValue_DefaultValue()) &&
                    (txtLBBelegNummer == null || string.IsNullOrWhiteSpace(txtLBBelegNummer.Text)) &&
                    (txtKBRezeptnummer == null || string.IsNullOrWhiteSpace(txtKBRezeptnummer.Text)) &&
                    (txtKBSGVignettenummer == null || string.IsNullOrWhiteSpace(txtKBSGVignettenummer.Text)) &&
                    (txtBelegMenge == null || txtBelegMenge.Text == null || txtBelegMenge.Text == "" || txtBelegMenge.Text == "0" ||
                        (
                            decimal.TryParse(txtBelegMenge.Text, out decimal menge) &&
                            menge == 0
                        )
                    ) &&
                    (
                        lstDokumente == null ||
                        ((
                            lstDokumente.Dokumente.Items.Count == 0 &&
                            (
                                lstDokumente.Dokumente.ItemsSource == null ||
                                lstDokumente.Dokumente.ItemsSource.OfType<ScanDataAttached>().Count() == 0
                            )
                        ))
                    )
             )
                return true;
            return false;
        }
        /// <summary>
        /// Each Visibility is assigned only when it differs from the current value. txtEditing
        /// stays visible while editing, while creating a non-empty document, or while an Escape
        /// sequence is pending.
        /// </summary>
        public void StateChanged()
        {
            if (txtEditing != null)
            {
                bool bVisible = StateIsEditing || StateIsCreating || Escape_EscapeCount>0;

                if (txtEditing.Visibility != PermissionManagerUI.GetVB(bVisible))
                        txtEditing.Visibility = PermissionManagerUI.GetVB(bVisible);
            }
            if (txtDokuBeleg != null)
            {
                bool bVisible = IstDokuBeleg;
                if (txtDokuBeleg.Visibility != PermissionManagerUI.GetVB(bVisible))
                    txtDokuBeleg.Visibility = PermissionManagerUI.GetVB(bVisible);
            }
        }

        /// <summary>
        /// Serves as a selection-changed handler. It always returns false after refreshing the
        /// markers.
        /// </summary>
        public bool SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            StateChanged();
            return false;
        }

        /// <summary>
        /// Both this property and StateIsCreating require CREATING. IsUIEmptyCheck splits that
        /// status into empty and in progress.
        /// </summary>
        public bool StateIsEmpty
        {
            get
            {
                if (this._Status == BelegStatus.CREATING && IsUIEmptyCheck())
                        return true;
                return false;
            }
        }
        public bool StateIsCreating
        {
            get
            {
                return this._Status == BelegStatus.CREATING && !IsUIEmptyCheck();
            }
        }
        private bool _IsUIEmptyStore = true;
        /// <summary>
        /// Caches only a false result. While the cache holds true, IsUIEmpty is recomputed on every
        /// call. Once any input has made it false, it stays false until ResetIsUIEmtpy is called,
        /// so clearing the fields by hand does not make StateIsEmpty true again without that reset.
        /// </summary>
        public bool IsUIEmptyCheck()
        {
            if (!_IsUIEmptyStore)
                return _IsUIEmptyStore;
            _IsUIEmptyStore = IsUIEmpty();
            return _IsUIEmptyStore;
        }
        public void ResetIsUIEmtpy()
        {
            _IsUIEmptyStore = true;
        }

        public bool StateIsEditing
        {
            get
            {
                return this._Status == BelegStatus.EDITING;
            }
        }
        public bool StateIsViewing
        {
            get
            {
                return this._Status == BelegStatus.VIEWING;
            }
        }

        /// <summary>
        /// Each status setter refreshes the markers immediately, so txtEditing reflects the new
        /// status.
        /// </summary>
        public void SetBelegStatusEditing()
        {
            this._Status = BelegStatus.EDITING;
            StateChanged();
        }
        public void SetBelegStatusViewing()
        {
            this._Status = BelegStatus.VIEWING;
            StateChanged();
        }

        #endregion

        public Button cmdPositionLeft { get; set; }
        public Button cmdPositionUp { get; set; }
        public Button cmdPositionDown { get; set; }
        public Button cmdPositionDel { get; set; }

        public Grid gridPositionsbearbeitung2 { get; set; }

        public Button cmdPositionLeft2 { get; set; }
        public Button cmdPositionUp2 { get; set; }
        public Button cmdPositionDown2 { get; set; }
        public Button cmdPositionDel2 { get; set; }

        public Label lblZaehlMenge { get; set; }
        public TTextBox txtZaehlMengeSG2 { get; set; }

        public Label lblStaerke { get; set; }

        #region Escape_Handling:
        /// <summary>
        /// Step of the Escape sequence. 0 means idle, 1 follows the first press (an undo or the
        /// first step), and 2 follows clearing of the current position. The next press cancels the
        /// document.
        /// </summary>
        private int _Escape_EscapeCount = 0;
        public int Escape_EscapeCount
        {
            get
            {
                return _Escape_EscapeCount;
            }
        }

        /// <summary>
        /// Called for any other input. It restarts the Escape sequence from the beginning.
        /// </summary>
        internal void Escape_OtherInput(object Source)
        {
            this._Escape_EscapeCount = 0;
            StateChanged();
        }

        /// <summary>
        /// Worked trace with no undo available: the first press moves the count from 0 to 1. The
        /// second press reformats a valid date, calls ClearPosition if it is set, and moves 1 to 2.
        /// The third press calls CancelBeleg and returns to 0. An empty creating document or a
        /// viewed one is cancelled on the first press instead. The empty check is skipped at counts
        /// 1 and 2, so a sequence already under way finishes its steps.
        /// </summary>
        internal void Escape_EscapePressed(object Source)
        {
            if (this.StateIsEmpty && this._Escape_EscapeCount != 1 && _Escape_EscapeCount != 2)
            {
                CancelBeleg(this);
                StateChanged();
                return;
            }
            if (this.StateIsViewing)
            {
                CancelBeleg(this);
                StateChanged();
                return;
            }

            bool bUndone = false;
            // A successful undo uses up the press: the count moves to 1 and the method returns
            // without calling StateChanged.
            if (_Escape_EscapeCount == 0)
            {
                // ist der ActiveControl IUndoable?
                if (Source is IUndoable)
                    bUndone = (Source as IUndoable).DoUndo();
                else
                    if (Source is TextBox)
                        bUndone = (Source as TextBox).Undo();
                
                if (bUndone)
                {
                    _Escape_EscapeCount = 1;
                    return;
                }
            }
            if (_Escape_EscapeCount == 0)
            {
                _Escape_EscapeCount = 1;
            }
            else
                if (_Escape_EscapeCount == 1)
                {
                    // The date is reformatted only when it holds a valid value.
                    if (txtBelegDatum != null && txtBelegDatum.IsValid)
                            txtBelegDatum.ValidateAndFormat();
                    if (ClearPosition != null)
                    {
                        ClearPosition(this);
                    }
                    _Escape_EscapeCount++;
                }
                else
                    if (_Escape_EscapeCount == 2)
                    {
                        CancelBeleg(this);
                        _Escape_EscapeCount = 0;
                    }
                    else
                    {
                        // Any count outside 0 to 2 is reset to 0.
                        _Escape_EscapeCount = 0;
                    }

            StateChanged();
        }
        #endregion

        /// <summary>
        /// Opens the drop-down through its UI Automation expand/collapse pattern, but only when the
        /// box has items and nothing is selected yet.
        /// </summary>
        private void AutoExpandComboBoxOnGotFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
                if (cb.Items.Count > 0)
                    if (cb.SelectedItem == null)
                    {
                        object obj = new ComboBoxAutomationPeer(cb).GetPattern(PatternInterface.ExpandCollapse);
                        IExpandCollapseProvider iprov = obj as IExpandCollapseProvider;
                        iprov.Expand();
                    }
        }

        public bool KorrekturMitKontextMenue { get; set; }

        public RadioButton radLagerstandBuchungsdatum { get; set; }

        public RadioButton radLagerstandHeute { get; set; }

        public RadioButton radLagerstandBuchungsdatumNach { get; set; }

        public RadioButton radLagerstandHeuteNach { get; set; }

        public TextBlock lblBedeutung { get; set; }
        public TextBlock lblFarberklaerungGrau1 { get; set; }
        public TextBlock lblFarberklaerungGrau2 { get; set; }

        public StackPanel lblFarberklaerung { get; set; }

        public string TempSMChangeset = "";
        public string TempBBOId = "";

        public ColumnDefinition gridKorrBDokuBelegColumn1 { get; set; }

        public Canvas cnvKorrBTitle { get; set; }
    }
}
