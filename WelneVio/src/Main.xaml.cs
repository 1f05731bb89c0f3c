/*
 * Builds and wires up the application's main ribbon window. The constructor reads configuration
 * while ConfigStore is read-only, fills the zoom list, opens the database and loads parameters,
 * and creates the business objects, the list object and the MainCodeBehind helper in a fixed
 * order. It then starts a background thread that checks the WaWi connection and, about two minutes
 * after start, the backlog of overdue confirmations. Main_Loaded restores the window bounds and
 * zoom from ConfigStore, hooks WndProc so barcode messages reach TDialogWindow, and runs the
 * helper's initialisation, permissions, status bar bindings and login. Main_Closed releases the
 * scanner handles held in static fields of GutschriftsanforderungBearbeiten.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using Ribbon;
using DAL;
using AIT2CouponingData;
using SelviLia;
using System.Windows.Threading;
using System.Windows.Xps;
using Ribbon.Ribbon;
using BLL;
using System.Windows.Xps.Packaging;
using SelviLia.PflegeControls;
using System.Windows.Interop;
using System.Threading;
using System.Drawing.Printing;
using WelneVio.Dialoge;

namespace WelneVio
{
    /// <summary>
    /// Interaktionslogik für Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        // Entities öffentlich machen
        internal GeschaeftspartnerBO gpbo;
        /// <summary>
        /// Created in the constructor with the "LB" argument; bboAll wraps this one instance, so it
        /// is currently the only element of that array.
        /// </summary>
        internal BelegBO bboLB;
        internal BelegBO[] bboAll;
        internal BenutzerBO bzbo;
        private JournalBO jbo;
        internal CouponBO coupbo;
        private SystemBO sysbo;

        #region Masterliste
        /// <summary>
        /// Assigned in the constructor to the same instance as bestandsliste, so both fields refer
        /// to one ListenBO.
        /// </summary>
        private ListenBO lbo;
        #endregion Masterliste

        #region Bestandsliste
        private ListenBO bestandsliste;
        #endregion Bestandsliste

        #region CodeBehind
        MainCodeBehind mcb;
        #endregion CodeBehind

        #region Buchungsstatus
        internal Buchungsstatus _BuchungsstatusLB;
        internal Buchungsstatus _BuchungsstatusBenutzer;
        /// <summary>
        /// Created at construction, so it is never null, unlike the two Buchungsstatus fields
        /// above.
        /// </summary>
        internal BuchungsstatusInfo _BuchungsstatusInfo = new BuchungsstatusInfo();
        #endregion Buchungsstatus

        private System.Drawing.Point _MouseDownPoint = new System.Drawing.Point(0, 0);

        #region MaximizedLeft
        private int _MaximizedLeft;
        private int _MaximizedWidth = 1024;
        #endregion MaximizedLeft

        #region LastWindowState
        private WindowState _lastlastWindowState;
        private bool Moved;
        private WindowState _lastWindowState;
        #endregion LastWindowState

        #region ParameterBusinessObject
        private ParameterBO _pbo;
        #endregion ParameterBusinessObject

        #region LocationStoreMouseDown
        private int _LocationStoreMouseDownLeft = -1;
        private int _LocationStoreMouseDownTop = -1;
        private int _LocationStoreMouseDownWidth = -1;
        private int _LocationStoreMouseDownHeight = -1;
        /// <summary>
        /// These initializers run before the constructor body, so ConfigStore is read here before
        /// ConfigStore.BeginReadOnly is called.
        /// </summary>
        private int _LocationStoreLeft = ConfigStore.Left;
        private int _LocationStoreTop = ConfigStore.Top;
        private int _LocationStoreWidth = ConfigStore.Width;
        private int _LocationStoreHeight = ConfigStore.Height;
        #endregion LocationStoreMouseDown

        internal long _JournalStatusUpdateCS;
        internal string _JournalJahrCS = "";
        internal int _JournalJahr;

        HashSet<int> lstSelectedJournal;

        #region Scann-Parameter
        public const int SCAN_NORMAL = 0;
        public const int SCAN_DUNKEL = 1;
        public const int SCAN_HELL = 2;
        #endregion Scann-Parameter

        HashSet<int> lstSelectedProtokoll;

        #region Ribbon:Tabs<-->Inhalt
        /// <summary>
        /// Ordnet den RadioButton im Ribbon den TabItems im Innenbereich zu
        /// </summary>
        internal List<TabZuordnung> lstRibbonRadioButtonTabItemZuordnung = new List<TabZuordnung>();
        #endregion Ribbon:Tabs<-->Inhalt

        #region ProtokollCS
        private string _ProtokollCS = "xxx";
        #endregion ProtokollCS

        #region Statusbar Zeug
        private string _statusText = "";
        private int _statusValue;
        private int _statusCounter;
        private int _statusMax;
        #endregion Statusbar Zeug
        #region StopperStuff
        private int iStopper1 = 5;
        private int iStopper2 = 5;
        #endregion StopperStuff

        #region Select Flags
        private bool bHalfMaximized = false;
        #endregion Select Flags

        #region Timer
        private DispatcherTimer dtAktionenStamm;
        private DispatcherTimer dtCouponStamm;
        private DispatcherTimer dtUnternehmenStamm;
        #endregion

        #region Doppelte Aktionen vermeiden
        /// <summary>
        /// Static, so these flags are shared by every Main instance and keep their value for the
        /// whole process rather than per window.
        /// </summary>
        private static bool bSicherung_atProgrammbeendigung_Done = false;
        private static bool bUebertragung_atProgrammbeendigung_Done = false;
        #endregion Doppelte Aktionen vermeiden

        #region Stammdaten
        private DispatcherTimer dtLoadDetails;
        private int _IsInSelectionChanged;
        private TabItem lastSelected;
        private DependencyObject deplistBoxAktionen;
        private DependencyObject deplistBoxCoupon;
        private DependencyObject deplistBoxUnternehmen;
        private DependencyObject deplistBoxBenutzer;
        /// <summary>
        /// The current Coupon, Aktion and Unternehmen start as objects flagged IsEmpty rather than
        /// as null.
        /// </summary>
        private DAL.Coupon _currentCoupon = new DAL.Coupon() { IsEmpty = true };
        private DAL.Aktion _currentAktion = new DAL.Aktion() { IsEmpty = true };
        private DAL.Unternehmen _currentUnternehmen = new DAL.Unternehmen() { IsEmpty = true };
        #endregion Stammdaten

        #region Reorganisation
        private int _ReorganisationEscapeCount;
        #endregion Reorganisation

        #region Testdaten
        private DAL.AIT2COUPEntities _TempEntities_CreateTest_en;
        #endregion Testdaten






        /// <summary>
        /// Order matters: the database must answer LoadParameter before the business objects are
        /// built, and mcb must exist before InitBuchungsstatussystem and InitStammdaten run.
        /// </summary>
        public Main()
        {
            // Configuration is read in read-only mode only while InitializeComponent and the zoom
            // list run; EndReadOnly closes that span further down.
            ConfigStore.BeginReadOnly();
            InitializeComponent();

            #region alle Zoom Faktoren in Liste reinladen

            // Adds one item per zoom factor, labelled with the factor and a percent sign, for
            // example 100 becomes "100%". The thread culture is not switched to de-AT until
            // further down, so fractional factors are formatted with the culture that is active at
            // this point.
            cboZoom.Items.Clear();
            foreach (double f in Fixwerte.ZoomFactors)
            {
                ComboBoxItem cboiZoom = new ComboBoxItem();
                cboiZoom.Content = f.ToString() + "%";
                cboZoom.Items.Add(cboiZoom);
            }
            // The fourth entry is only a starting choice; Main_Loaded replaces it with the saved
            // zoom.
            cboZoom.SelectedIndex = 3;
            #endregion alle Zoom Faktoren in Liste reinladen

            // Static delegates on TDialogWindow point back to this window, so dialogs can sync
            // zoom and open help through it.
            TDialogWindow.SyncZoom = new TDialogWindow.dlgSyncZoom(SyncZoom);
            TDialogWindow.StartHilfe = new TDialogWindow.dlgStartHelp(StartHilfe);
            System.Windows.Forms.Application.EnableVisualStyles();
            ConfigStore.EndReadOnly();

            #region Datenbankverbindung
            // This is the first call that reaches the database. If it throws, the error and the
            // note are shown and the application is told to shut down.
            try
            {
                DT.GetNewEntities();
                LoadParameter();
            }
            catch (Exception ex)
            {
                string Bemerkung = "Fehler beim Verbinden zur Datenbank. Das Programm kann leider nicht gestartet werden.\r\n" +
                               "Entweder passt die Programmversion nicht zur Datenbank, oder die Verbindung zum Server kann nicht hergestellt werden.";
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, Bemerkung);
                Application.Current.Shutdown();
            }
            #endregion Datenbankverbindung

            #region Businessobjekte init
            // DT.GetNewEntities is called once per business object here instead of passing one
            // shared result.
            coupbo = BusinessObjectFactory.CreateCouponBO(DT.GetNewEntities());
            gpbo = BusinessObjectFactory.CreateGeschaeftsPartnerBO(DT.GetNewEntities());
            bboLB = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "LB");
            jbo = BusinessObjectFactory.CreateJournalBO();
            bboAll = new BelegBO[] { bboLB };
            bzbo = BusinessObjectFactory.CreateBenutzerBO(DT.GetNewEntities());
            sysbo = BusinessObjectFactory.CreateSystemBO();
            #endregion Businessobjekte init

            
            #region Masterliste einstellungen
            // Takes the dispatcher of this window, with optimisation and automatic creation
            // switched on before lbo is pointed at it.
            bestandsliste = BusinessObjectFactory.CreateListenBO(this.Dispatcher);
            bestandsliste.InitConsts();
            bestandsliste.EnableOptimization = true;
            bestandsliste.AutoCreate = true;
            lbo = bestandsliste;
            #endregion Masterliste

            #region CodeBehind
            // The helper receives this window and is built only after the business objects and
            // lists above exist.
            mcb = new MainCodeBehind(this);
            #endregion CodeBehind

            #region Buchungsstatus
            mcb.InitBuchungsstatussystem();
            #endregion Buchungsstatus

            #region InIt
            Fixwerte.Init();
            #endregion InIt

            #region WaWi
            // The WaWi view access uses the provider connection string of the entity builder, and
            // the ProgAdmin connection is derived from that same string.
            ViewAccess.ConnectionString = BLL.DT.EntityBuilder.ProviderConnectionString;
            ViewAccess.ConnectionStringProgAdmin = BLL.DT.GetSqlConnectionProgAdmin(ViewAccess.ConnectionString);
            #endregion WaWi

            #region UI-Controls FensterTitel
            ControlHelper.AppTitle = "Gutschein Clearing";
            #endregion UI-Controls FensterTitel

            ExitSizeMoveEvent += new RibbonWindow.ExitSizeMoveEventHandler(Main_ExitSizeMoveEvent);

            #region GlassEffekt
            EnableGlass = true;
            #endregion GlassEffekt

            XpsPrinter.PrintFinishedEvent += PrintFinished;

            #region PreviewMouseWheel-ScrollEvent für das gesamte Programmfenster Sperren
            // um zu verhindern, dass der Mouse-Scroll-Event der ListView einfach das ganze Programmfenster scrollt.
            this.AddHandler(ScrollViewer.PreviewMouseWheelEvent, new MouseWheelEventHandler(this.RibbonWindow_PreviewMouseWheelScroll), true);
            #endregion PreviewMouseWheel-ScrollEvent für das gesamte Programmfenster Sperren

            #region Region Einstellungen
            // Sets de-AT only on the thread running the constructor; it does not change the
            // default culture for threads started later, such as the one below.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-AT");
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-AT");
            #endregion Region Einstellungen

            this.Loaded += new RoutedEventHandler(Main_Loaded);
            this.Closed += new EventHandler(Main_Closed);

            // Maps ribbon radio buttons to their content tab items; it must run before anything
            // switches tabs through that list.
            InitRibbonRadioButtonTabItemZuordnung();

            #region ListView Templates
            // TryFindResource returns null when the key is missing, so a missing template leaves
            // ChildTemplate null instead of throwing.
            lvJournal.ChildTemplate = (ControlTemplate)TryFindResource("ListViewJournalTemplate");
            lvPositionen.ChildTemplate = (ControlTemplate)TryFindResource("ListViewPositionenTemplate");
            lvProtokoll.ChildTemplate = (ControlTemplate)TryFindResource("ListViewProtokollTemplate");
            #endregion ListView Templates

            #region Filter
            // Whenever a filter changes, the "no lines" info for the journal and the positions
            // list is recomputed.
            lvJournal.FilterChangedEventHandler += lvJournal_FilterChangedEventHandler;
            lvPositionen.FilterChangedEventHandler += lvPositionen_FilterChangedEventHandler;
            #endregion Filter

            InitStammdaten();

            // The background thread sleeps in one-second steps and checks Fixwerte.ShouldShutdown
            // after each step, so it gives up within about a second of shutdown. The first wait is
            // 5 seconds, and then the WaWi mode is probed. Any exception from that probe is
            // swallowed.
            SelviLia.ThreadExtensions.Start2(new System.Threading.Thread(new ThreadStart(() =>
            {
                #region WaWiTest
                for (int n = 0; n < 5; n++)
                {
                    Thread.Sleep(1000);
                    if (Fixwerte.ShouldShutdown)
                        return;
                }

                try
                {
                    WaWiConnectionManager.SetSchreibeLog(ExceptionLog.SchreibeFehler);
                    WaWiConnectionManager.GetMode(true, false);
                }
                catch
                {
                }
                #endregion WaWiTest

                #region CheckRueckbestaetigungen
                // A further 115 steps bring the overdue check to roughly 120 seconds after start.
                for (int n = 0; n < 115; n++)
                {
                    Thread.Sleep(1000);
                    if (Fixwerte.ShouldShutdown)
                        return;
                }

                if (!Fixwerte.ShouldShutdown)
                {
                    // As above, a failing database query must not end the program.
                    int iUeberfaellige = 0;
                    try
                    {
                        // If the query throws, iUeberfaellige stays 0 and no message appears.
                        iUeberfaellige = SPAccess.BelegConfGetUeberfaellige();
                    }
                    catch
                    {
                    }
                    if (iUeberfaellige > 0)
                    {
                        // The message box must run on the UI thread. Dispatcher.Invoke blocks this
                        // worker until the user closes it.
                        Dispatcher.Invoke((Action)(() =>
                        {
                            TMessageBox.Show("In der Warteschlange für die Medivent-Rückbestätigungen befinden sich Dokumente, die bereits seit dem Vortag nicht übertragen werden konnten. Bitte wenden Sie sich an den Kundendienst!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }));
                    }
                }
                #endregion CheckRueckbestaetigungen

            })), "Main()");

            // Runs last in the constructor, once everything above is wired up.
            CreateJumpList();

        }

        /// <summary>
        /// Releases the scanner handles kept in static fields. They are passed by ref so
        /// CloseHandles can change them. Setting _comm to null afterwards makes a second call skip
        /// the release.
        /// </summary>
        void Main_Closed(object sender, EventArgs e)
        {
            if (GutschriftsanforderungBearbeiten._comm != null)
            {
                GutschriftsanforderungBearbeiten._comm.CloseHandles(
                    ref GutschriftsanforderungBearbeiten._pScannerKeyboardHandle,
                    ref GutschriftsanforderungBearbeiten._pScannerCOMHandle,
                    ref GutschriftsanforderungBearbeiten._pUSBScannerHandle,
                    GutschriftsanforderungBearbeiten._dlgSchreibeMessage,
                    GutschriftsanforderungBearbeiten._dlgSchreibeFehler,
                    GutschriftsanforderungBearbeiten._dlgSchreibeFehlerEx);
                GutschriftsanforderungBearbeiten._comm = null;
            }
        }

        void CreateJumpList()
        {
            string sPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        }

        #region Properties
        /// <summary>
        /// Read in Main_Loaded: when true the login is hidden, otherwise the login is shown.
        /// </summary>
        public bool LoadedWithCredentials
        {
            get;
            set;
        }
        public bool NoSplash
        {
            get;
            set;
        }
        #endregion Properties

        #region Events
        void lvJournal_FilterChangedEventHandler(object sender, EventArgs e)
        {
            SetNoJournalzeilenInfoVisibility();
        }

        void lvPositionen_FilterChangedEventHandler(object sender, EventArgs e)
        {
            SetNoPositionszeilenInfoVisibility();
        }
        #endregion Events

        #region Eventhandler

        /// <summary>
        /// Always allows the command and marks it handled, so routing stops at this window.
        /// </summary>
        private void GoToBemerkungCommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        #endregion Eventhandler

        #region Misc
        /// <summary>
        /// Returns docViewer only while the print preview tab is selected and null in every other
        /// case, so callers must handle null.
        /// </summary>
        SelviLia.TDocumentViewer GetListenViewer()
        {
            if (tiDruckvorschau.IsSelected)
                return docViewer;

            return null;
        }
        #endregion

        #region Main_Loaded
        /// <summary>
        /// Runs once the window has a native handle, which SetWindowPos and the message hook both
        /// need.
        /// </summary>
        private void Main_Loaded(object o, RoutedEventArgs e)
        {
            WindowInteropHelper wih = new WindowInteropHelper(this);
            // Applies the position and size stored in ConfigStore directly through Win32,
            // bypassing the WPF Left, Top, Width and Height properties.
            Ribbon.Ribbon.Win32.SetWindowPos(wih.Handle, System.IntPtr.Zero, ConfigStore.Left, ConfigStore.Top, ConfigStore.Width, ConfigStore.Height, 4);

            HwndSource oSource;
            oSource = HwndSource.FromHwnd(wih.Handle);

            // Without this hook the barcode message 6024 would never reach WndProc.
            oSource.AddHook(WndProc);

            if (ConfigStore.IsMaximized)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            // IndexOf gives -1 for a saved zoom that is not in the list. For example, a saved 100
            // selects its own entry, while a saved 137 falls back to the entry for 100. If 100
            // were missing too, the index would be -1 and nothing would be selected.
            int iZoom = Fixwerte.ZoomFactors.IndexOf(ConfigStore.Zoom);
            if (iZoom != -1)
                cboZoom.SelectedIndex = iZoom;
            else
                cboZoom.SelectedIndex = Fixwerte.ZoomFactors.IndexOf(100);

            // The title shows a user name only if PermissionManager already has a current user at
            // this point.
            SetTitle();

            // The helper is initialised in this order: general, style, focus, then document
            // queues.
            mcb.Init();

            #region Style
            mcb.InitStyle();
            #endregion

            
            #region StandardFocus
            mcb.InitFocusSystem();
            #endregion StandardFocus

            #region DocQueues
            mcb.DokumentQueues_Init();
            #endregion DocQueues

            #region Lieferbestätigungen
            ucConfUpload.Init();
            #endregion Lieferbestätigungen

            #region Permission & Security
            // A superuser is ensured before permissions are applied to this window and before any
            // login is shown.
            PermissionManager.CheckCreateSuperuser();
            PermissionManagerUI.MainWindow = this;
            PermissionManagerUI.UpdateAllPermissions();
            #endregion Permission & Security

            #region Statusbar Sichtbarkeit Binding
            // BooleanToVisibilityConverter gives Visible for true and Collapsed for false. The
            // journal status parts therefore show only while tiJournal is selected, and the
            // master-data status text only while tiStammdaten is selected.
            Binding bdg = new Binding("IsSelected");
            bdg.Source = this.tiJournal;
            bdg.Converter = new BooleanToVisibilityConverter();
            this.tbStatusJournal.SetBinding(UIElement.VisibilityProperty, bdg);
            this.gridStatusJournal.SetBinding(UIElement.VisibilityProperty, bdg);

            bdg = new Binding("IsSelected");
            bdg.Source = this.tiStammdaten;
            bdg.Converter = new BooleanToVisibilityConverter();
            this.tbStatusStammdaten.SetBinding(UIElement.VisibilityProperty, bdg);
            #endregion Statusbar Sichtbarkeit Binding

            // The login dialog is shown unless LoadedWithCredentials is true, in which case it is
            // hidden.
            if (!this.LoadedWithCredentials)
            {
                PermissionManagerUI.ShowLogin();
            }
            else if (this.LoadedWithCredentials)
            {
                PermissionManagerUI.HideLogin();
            }
            else
            {
                PermissionManagerUI.ShowLogin();
            }

            #region HeartbeatReciever
            DocumentManager.ClientAliveSystem_StartThread();
            #endregion HeartbeatReciever

            // Groups the positions list by the "Ga Gruppe" layout.
            lvPositionen.InitLayout("Ga Gruppe");

            #region Bestandsfarben/Buchungsstatusfarben
            // Builds the colour legends for the journal and for each master-data list.
            mcb.ColorLegendJournal();
            mcb.ColorLegendAktion();
            mcb.ColorLegendCoupon();
            mcb.ColorLegendUnternehmen();
            mcb.ColorLegendBenutzer();
            #endregion Bestandsfarben/Buchungsstatusfarben
        }

        #region WndProc
        /// <summary>
        /// Only message 6024 is handled; it goes to TDialogWindow.HandleBarcode, which may set
        /// handled. Every other message returns zero and leaves handled untouched, so WPF processes
        /// it as usual.
        /// </summary>
        public IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            IntPtr ret = IntPtr.Zero;
            switch (msg)
            {
                case 6024: // Barcode-Eintreffend
                    {
                        return Ribbon.TDialogWindow.HandleBarcode(hWnd, msg, wparam, lparam, ref handled);
                    }
            }
            return ret;
        }
        #endregion
        #endregion Main_Loaded

        /// <summary>
        /// Appends the name from GetCurrentUsernameForTitle when a user is logged in; otherwise
        /// only the application name is shown.
        /// </summary>
        void SetTitle()
        {
            if (PermissionManager.CurrentUser != null)
            {
                this.Title = "Gutschein Clearing - " + PermissionManager.GetCurrentUsernameForTitle();
            }
            else
            {
                this.Title = "Gutschein Clearing";
            }
        }
    }
}
