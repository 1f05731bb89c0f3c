/*
 * Shows a Parameter entity and a few local settings in a WPF dialog, lets the user edit them, and
 * writes them back. The constructor reloads the entity from the store, and DisplayData copies its
 * fields into the controls while keeping snapshots of the backup-route values and the mail
 * password. btnOK_Click runs Validate, creates the backup folder, copies the controls back through
 * UpdateParameter, which also builds a change log, then saves ConfigStore and passes the entity to
 * ParameterBO.SetParameter. Validate can write the backup-route inputs to the database for a
 * moment, run an external executable to test them, and then write the snapshots back. The license
 * check and the backup-history load run on worker threads and return their results through the
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SelviLia;
using AIT2CouponingData;
using BLL;
using DAL;
using DAL.WaWi;
using Application = System.Windows.Forms.Application;
using Binding = System.Windows.Data.Binding;
using Clipboard = System.Windows.Clipboard;
using DragEventArgs = System.Windows.DragEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using Path = System.IO.Path;
using UserControl = System.Windows.Controls.UserControl;
using ExchangeMode = WebDAL.EWSManager.ExchangeMode;
using WebDAL;
using System.Drawing.Printing;

namespace WelneVio.Dialoge
{
	/// <summary>
	/// Interaction logic for ParameterPflege.xaml
	/// </summary>
	public partial class ParameterPflege
	{
        /// <summary>
        /// Pairs 1 with the "activated" caption and 0 with the "deactivated" caption, both built
        /// from Consts.PROGTITLE.
        /// </summary>
        private static List<SimpleKeyValuePair> _AktivAuswahl = new List<SimpleKeyValuePair> { new SimpleKeyValuePair(1, Consts.PROGTITLE + " aktiviert"), new SimpleKeyValuePair(0, Consts.PROGTITLE + " deaktiviert") };
        /// <summary>
        /// The entity being edited. It is assigned only after DoInit has run, so nothing called
        /// from DoInit may read it.
        /// </summary>
        private Parameter _Parameter;
        /// <summary>
        /// Provides the entity context used to refresh the parameter and, on OK, receives the
        /// edited entity through SetParameter.
        /// </summary>
        private ParameterBO _pbo;
        /// <summary>
        /// Values as loaded in DisplayData. Validate compares the inputs with them to decide
        /// whether the backup route must be tested again, and writes them back to the database
        /// after that test.
        /// </summary>
        private string strOldSicherungsstreckePfad, strOldSicherungsstreckeBenutzer, strOldSicherungsstreckePasswort, strOldBackupPfad;

        /// <summary>
        /// Mail password as stored, which is the encrypted form when not empty. If the password box
        /// still holds exactly this text, the password counts as unchanged: SetMailData leaves it
        /// alone and cmdMailTesten_Click decrypts it before use.
        /// </summary>
        private string strOldMailPasswort;

        /// <summary>
        /// IsDialogReadOnly only disables the Apotheke, System and Datensicherung panels. Controls
        /// outside those panels stay editable, and OK still saves.
        /// </summary>
        public ParameterPflege(Parameter parameter, bool IsDialogReadOnly, ParameterBO pbo)
		{
            // Must run first, because DoInit and DisplayData work directly on the named controls.
            InitializeComponent();
            _pbo = pbo;
            DoInit();
            _Parameter = parameter;
            try
            {
                // RefreshMode.StoreWins replaces the entity's in-memory values with the database
                // values, so unsaved edits made elsewhere on this instance are lost. A failure is
                // only logged, and the dialog then shows whatever values the entity already holds.
                _pbo.GetEntities().Refresh(RefreshMode.StoreWins, parameter);
            }
            catch (Exception ex)
            {
                ExceptionLog.SchreibeFehler("Parameteraktualisierung", ex);
            }
            // Needs _Parameter, so it has to follow the assignment above.
            DisplayData();
            stkApotheke.IsEnabled = !IsDialogReadOnly;
            stkSystem.IsEnabled = !IsDialogReadOnly;
            stkDatensicherung.IsEnabled = !IsDialogReadOnly;
            stackPanelDatendienstPV.Visibility = PermissionManagerUI.GetVB(parameter.ZentraleInstanz); 
            stackPanelWawi.Visibility = PermissionManagerUI.GetVB(PermissionManager.GetPermissionBridalinSuperuser()); 
            // The call in DoInit happened while the name and license boxes were still empty, so it
            // only hid the license images. This second call runs against the loaded values.
            ValidateLicense();
            // Focus can only be set once the window has loaded, so it is deferred to this handler.
            Loaded += ParameterPflege_Loaded;
        }

        void ParameterPflege_Loaded(object sender, RoutedEventArgs e)
        {
            txtName.Focus();
            // Places the caret after the last character instead of selecting the whole name.
            txtName.Select(txtName.Text.Length, 0);
        }

        private void DoInit()
        {
            // Gives the root grid the dialog's own LayoutTransform, so any scaling set on the
            // window also applies to its content.
            gridRoot.LayoutTransform = LayoutTransform;
            ValidateLicense();
            // Starts loading the backup history in the background; the list fills in later.
            CheckDBBackup();
        }

        private void DisplayData()
        {
            txtName.Text = _Parameter.Name;
            txtStrasse.Text = _Parameter.Strasse;
            txtOrt.Text = _Parameter.Ort;
            // Every slider in this dialog uses 0 for active and 1 for inactive. The handler is
            // called directly so the status text matches even when setting Value caused no change
            // event. The handler ignores its arguments, so nulls are fine.
            sliderCouponingAktiv.Value = _Parameter.CouponingAktiv ? 0 : 1;
            sliderCouponingAktiv_ValueChanged(null, null);


            // Only superusers can change ZentraleInstanz. UpdateParameter checks the same
            // permission before it writes the value back.
            if (PermissionManager.GetPermissionBridalinSuperuser()) // Nur Superuser dürfen bestimmen
            {
                sliderZentraleInstanzAktiv.IsEnabled = true;
            }
            else
            {
                // Without the superuser permission the slider is disabled, so the stored value can
                // be seen but not changed here.
                gridZentraleInstanz.Visibility = PermissionManagerUI.GetVB(true); 
                sliderZentraleInstanzAktiv.IsEnabled = false;
            }
            // Runs after the couponing handler above, because that handler enables or disables
            // this slider based on the couponing state.
            sliderProduktausloesungAktiv.Value = _Parameter.ProduktausloesungAktiv ? 0 : 1;
            sliderProduktausloesungAktiv_ValueChanged(null, null);
            sliderZentraleInstanzAktiv.Value = _Parameter.ZentraleInstanz ? 0 : 1;
            sliderZentraleInstanzAktiv_ValueChanged(null, null);

            txtLizenzschluessel.Text = _Parameter.Lizenz;
            // The default printer lives in the local ConfigStore, not in the Parameter entity. OK
            // writes it back and then calls ConfigStore.Save.
            txtStandarddrucker.Text = ConfigStore.DefaultPrinter;
            txtCouponstammURL.Text = _Parameter.StammURL;
            txtPVStammURL.Text = _Parameter.PVStammURL;
            txtWebserviceURL.Text = _Parameter.WebserviceURL;
            txtWebserviceIDF.Text = _Parameter.WebserviceIDF;
            txtWebserviceUsername.Text = _Parameter.WebserviceUser;
            txtWebservicePasswort.Password = _Parameter.WebservicePassword;
            // At most one radio button matches WawiTyp. If it matches none of the four types, no
            // button is checked, and UpdateParameter will then store Fremdsoftware.
            radWawiJALVORA.IsChecked = _Parameter.WawiTyp == (int)WaWiConnectionType.AIT2Connection;
            radWawiAIT.IsChecked  = _Parameter.WawiTyp == (int)WaWiConnectionType.AITConnection;
            radWawiAVS.IsChecked  = _Parameter.WawiTyp == (int)WaWiConnectionType.AVSConnection;
            radWawiFremdsoftware.IsChecked = _Parameter.WawiTyp == (int)WaWiConnectionType.Fremdsoftware;
            // The Automatik box is checked only for the type that is selected. The boxes of the
            // other types start unchecked.
            chkWawiAIT2Automatik.IsChecked = _Parameter.WawiTyp == (int)WaWiConnectionType.AIT2Connection && _Parameter.Automatik;
            chkWawiAITAutomatik.IsChecked  = _Parameter.WawiTyp == (int)WaWiConnectionType.AITConnection && _Parameter.Automatik;
            chkWawiAVSAutomatik.IsChecked  = _Parameter.WawiTyp == (int)WaWiConnectionType.AVSConnection && _Parameter.Automatik;
            txtBackupPfad.Text = _Parameter.BackupPath;
            // A null BackupTime or BackupGenerations shows the default from Fixwerte. The time is
            // shown as HH:mm, which is the format Validate expects and UpdateParameter parses.
            txtBackupZeit.Text = (_Parameter.BackupTime ?? Fixwerte.DEFAULT_BACKUPTIME).ToString("HH:mm");
            txtBackupGenerationen.Text = (_Parameter.BackupGenerations ?? Fixwerte.DEFAULT_BACKUPGENERATIONS).ToString();
            chkSicherungsstreckeAktiv.IsChecked = _Parameter.SicherungsstreckeAktiv;
            txtSicherungsstreckePfad.Text = _Parameter.SicherungsstreckePfad;
            txtSicherungsstreckeBenutzer.Text = _Parameter.SicherungsstreckeBenutzer;
            txtSicherungsstreckePasswort.Password = _Parameter.SicherungsstreckeKennwort;
            // These snapshots hold the values as loaded. They must not be updated while the dialog
            // is open, because Validate restores the database from them.
            strOldSicherungsstreckeBenutzer = _Parameter.SicherungsstreckeBenutzer;
            strOldSicherungsstreckePasswort = _Parameter.SicherungsstreckeKennwort;
            strOldSicherungsstreckePfad = _Parameter.SicherungsstreckePfad;
            strOldBackupPfad = _Parameter.BackupPath;
            
            txtMailAdresse.Text = _Parameter.MailAdresse;
            txtMailKennwort.Password = _Parameter.MailKennwort;
            txtMailBenutzername.Text = _Parameter.MailUser;
            txtMailURL.Text = _Parameter.MailURL;
            txtPdfOrdner.Text = _Parameter.PDFDirectory;

            // If Mailtyp matches none of the modes, no checkbox is checked and GetMode falls back
            // to Auto.
            chkMail_Auto.IsChecked = _Parameter.Mailtyp == (int)ExchangeMode.Auto;
            chkMail_Outlook.IsChecked = _Parameter.Mailtyp == (int)ExchangeMode.Outlook;
            chkMail_OWA.IsChecked = _Parameter.Mailtyp == (int)ExchangeMode.OWA;
            chkMail_Thunderbird.IsChecked = _Parameter.Mailtyp == (int)ExchangeMode.Thunderbird;
            strOldMailPasswort = _Parameter.MailKennwort;

            // The backup route can only be switched on when the program runs on the SQL host. On
            // any other machine the info label is shown and the checkbox is disabled.
            lblSicherungsstreckeInfo.Visibility = PermissionManagerUI.GetVB(!IsProgramRunningOnServer()); 
            chkSicherungsstreckeAktiv.IsEnabled = IsProgramRunningOnServer();
            // Brings the enabled state of the route's input fields into line with the checkbox
            // just set.
            EnableDisableSicherungsstrecke();
        }

        /// <summary>
        /// Compares the SQL host name with this machine's name, ignoring case, so "Server1" and
        /// "SERVER1" count as the same machine.
        /// </summary>
        private static bool IsProgramRunningOnServer()
        {
            return string.Compare(SPAccess.GetSQLHostName(), Environment.MachineName, true) == 0;
        }
		
		/// <summary>
		/// Moving focus to the button first makes the text box that had focus raise LostFocus,
		/// which also queues a license check, before the values are read.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
		    btnOK.Focus();
            if (Validate())
            {
                using (new CursorManager(this))
                {
                    try
                    {
                        // Runs before anything is saved. If the folder cannot be created, the
                        // message is shown and the method returns, leaving the dialog open with
                        // the entity and ConfigStore unchanged.
                        SPAccess.CreateSubFolder(txtBackupPfad.Text);
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog.SchreibeFehler(ex);
                        TMessageBox.Show("Fehler beim Anlegen des Backupverzeichnisses. Stellen Sie sicher, dass Sie ausreichende Berechtigungen zum Zugriff auf den angegeben Ordner besitzen und dass das Laufwerk vorhanden ist!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // Copies the controls into _Parameter and ConfigStore. The two saves below
                    // depend on this having happened first.
                    UpdateParameter();
                    ConfigStore.Save();

                    _pbo.SetParameter(_Parameter);
                }
                // Setting DialogResult to true tells the caller that the values were saved.
                DialogResult = true;
				Close();
			}
		}
		
		/// <summary>
		/// Each Utils.GetChanges call gets a label, the new value and the old value, returns the
		/// value to store, and can append a note to strChangelog through ref. The collected text is
		/// logged once at the end, and only if it is not empty.
		/// </summary>
		private void UpdateParameter()
		{
		    string strChangelog = "";
			_Parameter.Name = Utils.GetChanges("Name", txtName.Text, _Parameter.Name, ref strChangelog);
			_Parameter.Strasse = Utils.GetChanges("Straße", txtStrasse.Text, _Parameter.Strasse, ref strChangelog);
			_Parameter.Ort = Utils.GetChanges("Ort", txtOrt.Text, _Parameter.Ort, ref strChangelog);
			// Slider value 0 means active, so this becomes true when the slider is on 0.
			_Parameter.CouponingAktiv = Utils.GetChanges(Consts.PROGTITLE + " aktiv", sliderCouponingAktiv.Value == 0, _Parameter.CouponingAktiv, ref strChangelog);
			_Parameter.ProduktausloesungAktiv = Utils.GetChanges("Produktauslösung aktiv", sliderProduktausloesungAktiv.Value == 0, _Parameter.ProduktausloesungAktiv, ref strChangelog);
			// Without the permission, ZentraleInstanz keeps its stored value whatever the slider
			// shows.
			if (PermissionManager.GetPermissionBridalinSuperuser()) // Nur Superuser dürfen bestimmen
			{
                _Parameter.ZentraleInstanz = Utils.GetChanges("Zentrale Instanz", sliderZentraleInstanzAktiv.Value == 0 , _Parameter.ZentraleInstanz, ref strChangelog);
            }
			_Parameter.Lizenz = Utils.GetChanges("Lizenz", txtLizenzschluessel.Text, _Parameter.Lizenz, ref strChangelog);
			_Parameter.StammURL = Utils.GetChanges("Stamm-URL", txtCouponstammURL.Text, _Parameter.StammURL, ref strChangelog);
			_Parameter.PVStammURL = Utils.GetChanges("PV-Stamm-URL", txtPVStammURL.Text, _Parameter.PVStammURL, ref strChangelog);
            _Parameter.WebserviceURL = Utils.GetChanges("Herbapoint-URL", txtWebserviceURL.Text, _Parameter.WebserviceURL, ref strChangelog);
            _Parameter.WebserviceIDF = Utils.GetChanges("Herbapoint-IDF", txtWebserviceIDF.Text, _Parameter.WebserviceIDF, ref strChangelog);
            _Parameter.WebserviceUser = Utils.GetChanges("Herbapoint-Benutzername", txtWebserviceUsername.Text, _Parameter.WebserviceUser, ref strChangelog);
            // Only strings of asterisks are compared, each as long as the password, so the log
            // never holds the password itself. Example: "abc" against a stored "abcd" compares
            // "***" with "****" and logs a change. Changing "abc" to "xyz" compares "***" with
            // "***" and logs nothing.
            _Parameter.WebservicePassword = Utils.GetChanges("Herbapoint-Passwort", "".PadLeft((txtWebservicePasswort.Password ?? "").Length, '*'), "".PadLeft((_Parameter.WebservicePassword ?? "").Length, '*'), ref strChangelog);
            // Replaces the masked result from the line above with the actual password text.
            _Parameter.WebservicePassword = txtWebservicePasswort.Password;
            // WawiTyp:  5=kein WaWi 10=AIT2CWaWi  20=AVS  30=AIT
            if (radWawiJALVORA.IsChecked == true)
            {
                // Each Wawi type takes Automatik only from its own checkbox. The Fremdsoftware
                // case always stores false.
                _Parameter.WawiTyp = (int)WaWiConnectionType.AIT2Connection;
                _Parameter.Automatik = chkWawiAIT2Automatik.IsChecked == true;
            }
            else if (radWawiAIT.IsChecked == true)
            {
                _Parameter.WawiTyp = (int)WaWiConnectionType.AITConnection;
                _Parameter.Automatik = chkWawiAITAutomatik.IsChecked == true;
            }
            else if (radWawiAVS.IsChecked == true)
            {
                _Parameter.WawiTyp = (int)WaWiConnectionType.AVSConnection;
                _Parameter.Automatik = chkWawiAVSAutomatik.IsChecked == true;
            }
            else
            {
                _Parameter.WawiTyp = (int)WaWiConnectionType.Fremdsoftware;
                _Parameter.Automatik = false;
            }
            _Parameter.BackupPath = Utils.GetChanges("Backuppfad", txtBackupPfad.Text, _Parameter.BackupPath, ref strChangelog);
            // Only the time of day matters. The fixed date prefix is the same one Validate used
            // with TryParseExact, so the text is already known to be a valid time.
            _Parameter.BackupTime = Utils.GetChanges("Backupzeit", DateTime.Parse("01.01.2012 " + txtBackupZeit.Text), _Parameter.BackupTime ?? Fixwerte.DEFAULT_BACKUPTIME, ref strChangelog);
            // int.Parse cannot fail here, because Validate has already accepted the text as an
            // integer.
            _Parameter.BackupGenerations = Utils.GetChanges("Backupgenerationen", int.Parse(txtBackupGenerationen.Text), _Parameter.BackupGenerations ?? Fixwerte.DEFAULT_BACKUPGENERATIONS, ref strChangelog);
            // These results are discarded: the calls only add log entries.
            // SetSicherungsstreckeData then does the actual assignment, and it writes BackupPath
            // again as well.
            Utils.GetChanges("Sicherungsstrecke Aktiv", chkSicherungsstreckeAktiv.IsChecked == true, _Parameter.SicherungsstreckeAktiv, ref strChangelog);
            Utils.GetChanges("Sicherungsstrecke Pfad", txtSicherungsstreckePfad.Text, _Parameter.SicherungsstreckePfad, ref strChangelog);
            Utils.GetChanges("Sicherungsstrecke Benutzer", txtSicherungsstreckeBenutzer.Text, _Parameter.SicherungsstreckeBenutzer, ref strChangelog);
            // A password change is logged only as a fixed note, never with the value.
            if (SetSicherungsstreckeData(_Parameter))
            {
                if (strChangelog != "")
                    strChangelog += "\r\n";
                strChangelog += "Sicherungsstrecke - Kennwort geändert";
            }

            _Parameter.MailAdresse = Utils.GetChanges("Mail-Adresse", txtMailAdresse.Text, _Parameter.MailAdresse, ref strChangelog);
            _Parameter.Mailtyp = Utils.GetChanges("Mail-Typ", (int)GetMode(), _Parameter.Mailtyp, ref strChangelog);
            _Parameter.MailUser = Utils.GetChanges("Mail-Benutzername", txtMailBenutzername.Text, _Parameter.MailUser, ref strChangelog);
            // Like the backup route, a mail password change adds only a fixed note to the log.
            if (SetMailData(_Parameter))
            {
                if (strChangelog != "")
                    strChangelog += "\r\n";
                strChangelog += "Mail - Kennwort geändert";
            }
            _Parameter.MailURL = Utils.GetChanges("Mail-URL", txtMailURL.Text, _Parameter.MailURL, ref strChangelog);
            _Parameter.PDFDirectory = Utils.GetChanges("PDF-Ordner", txtPdfOrdner.Text, _Parameter.PDFDirectory, ref strChangelog);

            // The printer change goes into the same log, but the value is written to ConfigStore,
            // which btnOK_Click saves.
            ConfigStore.DefaultPrinter = Utils.GetChanges("Standarddrucker", txtStandarddrucker.Text, ConfigStore.DefaultPrinter, ref strChangelog);

            if (strChangelog != "")
            {
                Utils.LogWithNewEntities("Parameteränderung: " + strChangelog, 30, -1, -1);
            }
		}
        /// <summary>
        /// Paths starting with two backslashes are reported as Network without asking the system.
        /// Otherwise the first drive whose root, such as "H:\", starts the path is used, ignoring
        /// case. For example "h:\scan\dir" takes the type of drive H:. A relative path or an
        /// unregistered letter gives Unknown, and a null path throws on StartsWith.
        /// </summary>
        public static DriveType GetPathDriveType(string path)
        {
            // Abkürzung, ein UNC-Pfad por Definition nur für Netzlaufwerke verwendet werden
            if (path.StartsWith(@"\\"))
                return DriveType.Network;

            // Das nächstkürzere Laufwerk (z.B. auf dem Netzlaufwerk h:\scancoupons\verzeichnis wird der h: laufwerkspfad gefunden und dann h: abgefragt
            DriveInfo drive = DriveInfo.GetDrives().Where(i => path.StartsWith(i.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (drive == null)
                return DriveType.Unknown; // kann z.B. für usb-Laufwerke mit Laufwerksbuchstaben vorkommen, die im System (noch) nicht registriert sind
            else
                return drive.DriveType;  // z.B. DriveType.Network, DriveType.Removable, DriveType.Fixed
        }
        /// <summary>
        /// Writes the backup-route inputs into the given entity, which is either _Parameter or the
        /// separate entity used in Validate. The Aktiv flag is always written. Path, user and
        /// BackupPath are written only while the user field is enabled, which
        /// EnableDisableSicherungsstrecke ties to the checkbox. Returns true only when the password
        /// box differs from the snapshot, so the result is the same each time it is called in one
        /// session.
        /// </summary>
        private bool SetSicherungsstreckeData(Parameter par)
        {
            par.SicherungsstreckeAktiv = chkSicherungsstreckeAktiv.IsChecked == true;
            if (txtSicherungsstreckeBenutzer.IsEnabled)
            {
                par.SicherungsstreckePfad = txtSicherungsstreckePfad.Text;
                par.SicherungsstreckeBenutzer = txtSicherungsstreckeBenutzer.Text;
                par.BackupPath = txtBackupPfad.Text;
                // Wird das Passwort geändert, dieses speichern
                if (strOldSicherungsstreckePasswort != txtSicherungsstreckePasswort.Password)
                {
                    // An empty password box clears the stored password instead of encrypting an
                    // empty string.
                    if (txtSicherungsstreckePasswort.Password == "")
                        par.SicherungsstreckeKennwort = "";
                    else
                    {
                        // Uses the same key and IV setup as SetMailData and DecryptMailPwd.
                        var Key = new byte[32];
                        var IV = new byte[16];
                        using (var rijndael = new RijndaelHelper(Key, IV))
                        {
                            string encrypted = rijndael.Encrypt(txtSicherungsstreckePasswort.Password);
                            // Checks that the encrypted text decrypts back to the input. If it
                            // does not, only a message is shown, and the encrypted value is still
                            // stored.
                            if (rijndael.Decrypt(encrypted) != txtSicherungsstreckePasswort.Password)
                                TMessageBox.Show("Fehler beim Speichern des Passworts der Sicherungsstrecke!", MessageBoxImage.Hand);
                            par.SicherungsstreckeKennwort = encrypted;
                        }
                        
                    }
                    // Returns true for both a cleared and a newly encrypted password, so the
                    // caller logs the change in either case.
                    return true;
                }                
            }
            return false;
        }

        /// <summary>
        /// Same pattern as the backup-route password, but with no check on whether the field is
        /// enabled. It returns true only when the password box differs from the password as loaded.
        /// </summary>
        private bool SetMailData(Parameter par)
        {
            if (strOldMailPasswort != txtMailKennwort.Password)
            {
                if (txtMailKennwort.Password == "")
                    par.MailKennwort = "";
                else
                {
                    var Key = new byte[32];
                    var IV = new byte[16];
                    using (var rijndael = new RijndaelHelper(Key, IV))
                    {
                        string encrypted = rijndael.Encrypt(txtMailKennwort.Password);
                        if (rijndael.Decrypt(encrypted) != txtMailKennwort.Password)
                            TMessageBox.Show("Fehler beim Speichern des Passworts beim Mail-Versand!", MessageBoxImage.Hand);
                        par.MailKennwort = encrypted;
                    }

                }
                return true;
           }
            return false;
        }

        /// <summary>
        /// Runs every check instead of stopping at the first failure, so all messages are shown
        /// together. Each check uses "firstProblemField ??", so the first failing control is the
        /// one kept. When the backup-route inputs have changed, this method also writes to the
        /// database and runs an external program, so it has side effects even when it fails.
        /// </summary>
        private bool Validate()
		{
			var lstErrorMessages = new List<string>();
            var validateOkay = true;
            UIElement firstProblemField = null;
			using (new CursorManager(this))
			{
				// IsNullOrEmpty lets a name made only of spaces pass.
				if (string.IsNullOrEmpty(txtName.Text))
				{
					validateOkay = false;
                    lstErrorMessages.Add("Das Feld \"Apothekenname\" darf nicht leer sein!");
                    firstProblemField = firstProblemField ?? txtName;
				}
				if (string.IsNullOrEmpty(txtStrasse.Text))
				{
					validateOkay = false;
                    lstErrorMessages.Add("Das Feld \"Straße\" darf nicht leer sein!");
                    firstProblemField = firstProblemField ?? txtStrasse;
				}
				if (string.IsNullOrEmpty(txtOrt.Text))
				{
					validateOkay = false;
                    lstErrorMessages.Add("Das Feld \"Ort\" darf nicht leer sein!");
                    firstProblemField = firstProblemField ?? txtOrt;
				}

                // The printer field may be empty. Otherwise its text must equal an installed
                // printer name exactly, including case, because == is used.
                if (!string.IsNullOrWhiteSpace(txtStandarddrucker.Text))
                {
                    bool found = false;
                    foreach (string printer in PrinterSettings.InstalledPrinters)
                    {
                        if (printer == txtStandarddrucker.Text)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        lstErrorMessages.Add("Bitte geben Sie einen gültigen Drucker an.");
                        validateOkay = false;
                        firstProblemField = firstProblemField ?? txtStandarddrucker;
                    }
				} 
                // The PDF folder is optional, but when given it must already exist; it is not
                // created here.
                if (!string.IsNullOrWhiteSpace(txtPdfOrdner.Text))
                {
                    if (!Directory.Exists(txtPdfOrdner.Text))
                    {
                        lstErrorMessages.Add("Bitte geben Sie einen gültigen Ordner für PDF-Dokumente an.");
                        validateOkay = false;
                        firstProblemField = firstProblemField ?? txtPdfOrdner;
                    }
                }
                int intBackupgenerationen = 0;
                // Rejects text that is not an integer, negative numbers and numbers above 500.
                if (!int.TryParse(txtBackupGenerationen.Text, out intBackupgenerationen) || intBackupgenerationen < 0 || intBackupgenerationen > 500)
                {
                    lstErrorMessages.Add("Die Anzahl der Sicherungs-Generationen muss zwischen 1 und 500 liegen!");
                    validateOkay = false;
                    firstProblemField = firstProblemField ?? txtBackupGenerationen;
                }
                if (string.IsNullOrEmpty(txtBackupPfad.Text))
                {
                    lstErrorMessages.Add("Bitte geben Sie einen gültigen Pfad für die Datensicherung an!");
                    validateOkay = false;
                    firstProblemField = firstProblemField ?? txtBackupPfad;
                }
                DateTime dtBackupUhrzeit;
                // The time must match HH:mm after the fixed date. For example "07:30" passes,
                // while "7.30" or "25:00" fail.
                var culture = new System.Globalization.CultureInfo("de-DE");
                if (!DateTime.TryParseExact("01.01.2012 " + txtBackupZeit.Text, "dd.MM.yyyy HH:mm", culture, System.Globalization.DateTimeStyles.None, out dtBackupUhrzeit))
                {
                    lstErrorMessages.Add("Bitte geben Sie eine gültige Uhrzeit für den Start der Datensicherung an!");
                    validateOkay = false;
                    firstProblemField = firstProblemField ?? txtBackupZeit;
                }
                // The route is checked only when its checkbox is both enabled, which requires
                // running on the SQL host, and checked.
                if (chkSicherungsstreckeAktiv.IsEnabled && chkSicherungsstreckeAktiv.IsChecked == true)
                {
                    if (string.IsNullOrWhiteSpace(txtSicherungsstreckeBenutzer.Text) && !string.IsNullOrWhiteSpace(txtSicherungsstreckePasswort.Password))
                        txtSicherungsstreckeBenutzer.Text = WindowsIdentity.GetCurrent().Name;

                    // The external test is skipped unless the user, password, route path or backup
                    // path differs from the loaded snapshot.
                    if (strOldSicherungsstreckeBenutzer != txtSicherungsstreckeBenutzer.Text || strOldSicherungsstreckePasswort != txtSicherungsstreckePasswort.Password || strOldSicherungsstreckePfad != txtSicherungsstreckePfad.Text || strOldBackupPfad != txtBackupPfad.Text)
                    {
                        // A mapped drive letter that reports DriveType.Network is rejected, while
                        // a UNC path passes. For example "h:\backup" on a mapped share fails, but
                        // "\\server\share\backup" is accepted.
                        if (GetPathDriveType(txtSicherungsstreckePfad.Text) == DriveType.Network && !txtSicherungsstreckePfad.Text.StartsWith(@"\\"))
                        {
                            lstErrorMessages.Add("Verbundene Netzlaufwerke können für die Sicherungsstrecke nicht verwendet werden! Bitte geben Sie einen lokalen Pfad, oder einen UNC-Pfad an.");
                            validateOkay = false;
                            firstProblemField = firstProblemField ?? txtSicherungsstreckePfad;
                        }
                        // The test runs only when every earlier check, including the general
                        // fields, has passed.
                        if (validateOkay)
                        {
                            // Uses a second context, so the inputs are saved here without
                            // affecting the entity the dialog edits.
                            using (var ent = DT.GetNewEntities())
                            {
                                var par = ent.Parameter.FirstOrDefault();
                                if (par != null)
                                {
                                    // Saves the current inputs, because the external program reads
                                    // the route data from the database. An unchanged password
                                    // keeps its stored encrypted value.
                                    SetSicherungsstreckeData(par); // Eingegebene Daten temporär im Service speichern
                                    // Dies ist notwendig, da diese Daten sonst nicht im Service verfügbar sind!
                                    ent.SaveChanges();
                                    try
                                    {
                                        string serviceProgPath = Fixwerte.GetInstallDirectory() + @"\SelsaVio.exe";
                                        if (serviceProgPath.StartsWith(@"\"))
                                            serviceProgPath = serviceProgPath.TrimStart('\\');
                                        // Runs the program with /start and waits for it to exit. A
                                        // 2-second pause follows only when the exit code reports
                                        // that the service has just been started.
                                        var processStart = new Process { StartInfo = { FileName = serviceProgPath, Arguments = "/start", CreateNoWindow = true, UseShellExecute = false } };
                                        // Sicherstellen, dass der Service iwie am Laufen ist
                                        processStart.Start();
                                        processStart.WaitForExit();
                                        if (processStart.ExitCode == Consts.EXITCODE_SERVICE_STARTED)
                                            Thread.Sleep(2000);
                                        // jetzt die Sicherungsstrecke überprüfen
                                        var process = new Process { StartInfo = { FileName = serviceProgPath, Arguments = "/testsicherungsstrecke", CreateNoWindow = true, UseShellExecute = false } };
                                        // Runs the route test and waits for it. The exit code
                                        // either signals success, a general error, or a value of
                                        // at least EXITCODE_SICHERUNGSSTRECKETEST_ERROR2 that
                                        // carries the step which failed.
                                        process.Start();
                                        process.WaitForExit();
                                        int exitCode = process.ExitCode;
                                        if (exitCode != Consts.EXITCODE_SICHERUNGSSTRECKETEST_OK)
                                        {
                                            if (exitCode == Consts.EXITCODE_SICHERUNGSSTRECKETEST_ERROR)
                                            {
                                                lstErrorMessages.Add("Fehler 1 bei der Prüfung der Sicherungsstrecke!");
                                                validateOkay = false;
                                                firstProblemField = firstProblemField ?? txtSicherungsstreckePasswort;
                                            }
                                            else if (exitCode >= Consts.EXITCODE_SICHERUNGSSTRECKETEST_ERROR2)
                                            {
                                                // Subtracting the base value leaves the step code.
                                                // For example, an exit code of ERROR2 +
                                                // STATE_COPY_TARGET becomes STATE_COPY_TARGET and
                                                // selects the message about copying to the target.
                                                exitCode -= Consts.EXITCODE_SICHERUNGSSTRECKETEST_ERROR2;
                                                if (exitCode == Consts.STATE_CONNECT_TARGET)
                                                    lstErrorMessages.Add("Fehler bei der Prüfung der Sicherungsstrecke: Verbindung zum Ziel fehlgeschlagen!");
                                                else if (exitCode == Consts.STATE_COPY_TARGET)
                                                    lstErrorMessages.Add("Fehler bei der Prüfung der Sicherungsstrecke: Kopie zum Ziel fehlgeschlagen!");
                                                else if (exitCode == Consts.STATE_CREATE_SOURCE)
                                                    lstErrorMessages.Add("Fehler bei der Prüfung der Sicherungsstrecke: Erstellen der Testdatei im Quellverzeichnis fehlgeschlagen!");
                                                else if (exitCode == Consts.STATE_DELETE_SOURCE)
                                                    lstErrorMessages.Add("Fehler bei der Prüfung der Sicherungsstrecke: Löschen der Testdatei im Quellverzeichnis fehlgeschlagen!");
                                                else if (exitCode == Consts.STATE_DELETE_TARGET)
                                                    lstErrorMessages.Add("Fehler bei der Prüfung der Sicherungsstrecke: Löschen der Testdatei im Zielverzeichnis fehlgeschlagen!");
                                                else
                                                    lstErrorMessages.Add("Fehler bei der Prüfung der Sicherungsstrecke: Unbekannter Fehler!");
                                                validateOkay = false;
                                                firstProblemField = firstProblemField ?? txtSicherungsstreckePasswort;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any exception while starting or waiting for the program,
                                        // such as a missing executable, ends up here.
                                        lstErrorMessages.Add("Fehler 3 bei der Prüfung der Sicherungsstrecke!");
                                        validateOkay = false;
                                        firstProblemField = firstProblemField ?? txtSicherungsstreckePasswort;
                                    }
                                }
                                // Writes the loaded values back to the database, so the tested
                                // inputs are stored for real only through SetParameter when OK
                                // finishes.
                                par.SicherungsstreckeBenutzer = strOldSicherungsstreckeBenutzer;
                                par.SicherungsstreckeKennwort = strOldSicherungsstreckePasswort;
                                par.SicherungsstreckePfad = strOldSicherungsstreckePfad;
                                par.BackupPath = strOldBackupPfad;
                                ent.SaveChanges();
                            }
                        }
                    }
                }
            }
            if (!validateOkay)
            {
                // Shows every collected message in one modal box owned by this dialog before
                // moving focus.
                var emb = new ErrorMessageBox();
                lstErrorMessages.ForEach(n => emb.AddErrorMessage(n));
                emb.EndAddingErrorMessage();
                emb.Owner = this;
                emb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                emb.ShowDialog();

                // Jetzt zum ersten Problem springen
                if (firstProblemField != null)
                {
                    // Nachsehen, in welchem Tabcontrol sich die gelbe Stelle befindet
                    if (Helper.FindAllVisualChildren(stkApotheke).Contains(firstProblemField))
                    {
                        // The tab holding the first failing control is selected first, so that
                        // control is on the visible page before it gets focus.
                        tabApotheke.IsSelected = true;
                    }
                    else if (Helper.FindAllVisualChildren(stkSystem).Contains(firstProblemField))
                    {
                        tabSystem.IsSelected = true;
                    }
                    else if (Helper.FindAllVisualChildren(stkScannenDrucken).Contains(firstProblemField))
                    {
                        tabScannenDrucken.IsSelected = true;
                    }
                    else if (Helper.FindAllVisualChildren(stkDatensicherung).Contains(firstProblemField))
                    {
                        tabDatensicherung.IsSelected = true;
                    }
                    // Fenster aktualisieren, sonst funktioniert set focus nicht richtig. ok!!
                    Application.DoEvents(); 
                    Application.DoEvents();
                    Application.DoEvents(); 
                    Application.DoEvents(); 
                    Application.DoEvents();
                    // Moves the cursor to the first failing field after the tab switch has been
                    // processed.
                    firstProblemField.Focus();
                }
			}

		    return validateOkay;
		}

        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            // The license check uses both the name and the key, so leaving either field starts it
            // again.
            QueueLicenseCheck();
        }

        private void txtLizenzschluessel_LostFocus(object sender, RoutedEventArgs e)
        {
            QueueLicenseCheck();
        }

        /// <summary>
        /// Created on first use and reused for every later queued check.
        /// </summary>
        private System.Windows.Forms.Timer _timerUpdate;

        /// <summary>
        /// Stopping and then starting the timer restarts its 150 ms interval, so focus changes that
        /// follow quickly on each other lead to a single ValidateLicense call.
        /// </summary>
        private void QueueLicenseCheck()
        {
            if (_timerUpdate == null)
            {
                _timerUpdate = new System.Windows.Forms.Timer();
                _timerUpdate.Interval = 150;
                _timerUpdate.Tick += _timerUpdate_Tick;
            }
            _timerUpdate.Stop();
            _timerUpdate.Start();
        }

        private void _timerUpdate_Tick(object sender, EventArgs e)
        {
            // Stopped before the check, so each queued request runs only once.
            _timerUpdate.Stop();
            ValidateLicense();
        }

        /// <summary>
        /// Returns without checking, and without queuing again, while either throbber is visible.
        /// With an empty name or key the license images are hidden at once. The texts are read into
        /// locals on the UI thread because the worker thread cannot read WPF controls.
        /// Dispatcher.Invoke then shows or hides both images on the UI thread.
        /// </summary>
        private void ValidateLicense()
        {
            if (throbber.Visibility == Visibility.Visible)
                return;
            if (throbber1.Visibility == Visibility.Visible)
                return;
            if (txtLizenzschluessel.Text == "" || txtName.Text == "")
            {
                imgLizenz1.Visibility = Visibility.Hidden;
                imgLizenz2.Visibility = Visibility.Hidden;
                return;
            }

            var Apothekenname = txtName.Text;
            var Lizenz = txtLizenzschluessel.Text;

            // Fixwerte.CheckLic runs on its own thread, started through Start2 with a name, so the
            // dialog stays responsive while it runs.
            new Thread(() =>
                           {
                               if (Fixwerte.CheckLic(Apothekenname, Lizenz))
                               {
                                   Dispatcher.Invoke(new Action(() =>
                                                                    {
                                                                        imgLizenz1.Visibility = Visibility.Visible;
                                                                        imgLizenz2.Visibility = Visibility.Visible;
                                                                    }));
                               }
                               else
                               {
                                   Dispatcher.Invoke(new Action(() =>
                                                                    {
                                                                        imgLizenz1.Visibility = Visibility.Hidden;
                                                                        imgLizenz2.Visibility = Visibility.Hidden;
                                                                    }));
                               }
                           }).Start2("ValidateLicense");
        }

        /// <summary>
        /// Returns the chosen folder, or the unchanged dir if the dialog is cancelled. An empty dir
        /// leaves the browser's default start folder.
        /// </summary>
        static string SelectFolder(string dir)
        {
            var folder = new System.Windows.Forms.FolderBrowserDialog();
            if (!string.IsNullOrEmpty(dir))
                folder.SelectedPath = dir;
	        if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                return folder.SelectedPath;
	    	return dir;
        }

        private void cmdStandarddrucker_Click(object sender, RoutedEventArgs e)
        {
            // The picker starts on the current printer text, and the field changes only when the
            // picker returns true.
            var dlg = new DruckerAuswahl();
            dlg.Owner = this;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.SetPrinter(txtStandarddrucker.Text);
            if (dlg.ShowDialog() == true)
                txtStandarddrucker.Text = dlg.Printer;
        }

        private void cmdPdfOrdner_Click(object sender, RoutedEventArgs e)
        {
            txtPdfOrdner.Text = SelectFolder(txtPdfOrdner.Text);
        }

        /// <summary>
        /// Reads IDF, user and password from the current Wawi connection, but only when the mode is
        /// JALVORA or AIT. In any other mode it does nothing. It only fills the fields; nothing is
        /// saved until OK.
        /// </summary>
        private void cmdAIT2Fragen_Click(object sender, RoutedEventArgs e)
        {
            using (var cursorManager = new CursorManager(this))
            {
                try
                {
                    var type = WaWiConnectionManager.GetMode(true, false);
                    if (type == WaWiConnectionType.JALVORA || type == WaWiConnectionType.AIT)
                    {
                        using (var conn = WaWiConnectionManager.GetCurrentWaWiConnection(true))
                        {
                            // Init and DeInit wrap the GetStammdaten call. If an exception occurs,
                            // DeInit is skipped, but the using block still disposes the
                            // connection.
                            conn.Init();
                            AnyStammData openItems = conn.GetStammdaten();
                            txtWebserviceIDF.Text = openItems.IDF;
                            txtWebserviceUsername.Text = openItems.User;
                            txtWebservicePasswort.Password = openItems.Password;
                            conn.DeInit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    var mes = "Fehler bei der Datenabfrage aus JALVORA.\r\n\r\nDetaillierte Fehlermeldung:\r\n" + ex.ToString();

                    // Resets the busy cursor before the modal error box appears.
                    cursorManager.ShowDefault();
                    TMessageBox.Show(mes, MessageBoxImage.Hand);
                    return;
                }
            }
        }

        
        private void TDialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the dialog with DialogResult false and saves nothing.
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            ConfigStore.Save();
        }

        /// <summary>
        /// Tests the values currently in the fields, which need not be saved. Test returns a pair:
        /// Item1 tells whether it worked, and Item2 holds the error text.
        /// </summary>
        private void cmdWebserviceTesten_Click(object sender, RoutedEventArgs e)
        {
            using (var cursorManager = new CursorManager(this))
            {
                try
                {
                    using (var conn = new SAPConnection())
                    {
                        conn.Init(txtWebserviceIDF.Text, txtWebserviceUsername.Text, txtWebservicePasswort.Password, txtWebserviceURL.Text);
                        var test = conn.Test();
                        cursorManager.ShowDefault();
                        if (test.Item1)
                            TMessageBox.Show("Die angegebene Herba URL ist erreichbar.", MessageBoxImage.Asterisk);
                        else
                            TMessageBox.ShowError("Fehler beim Testen der Herba URL!\r\n" + test.Item2, "Gutschein Clearing");
                    }
                }
                catch
                {
                    cursorManager.ShowDefault();
                    TMessageBox.ShowError("Achtung! Die angegebene Herba URL kann zur Zeit nicht erreicht werden! (Grund = 1) ...", "Gutschein Clearing");
                }
            }
        }

        /// <summary>
        /// Any exception besides WebException, for example from an invalid URL, is caught here and
        /// gives the same "cannot be reached" message as a failed request.
        /// </summary>
        private void cmdCouponstammURLTesten_Click(object sender, RoutedEventArgs e)
        {
            using (var cursorManager = new CursorManager(this))
            {
                try
                {
                    var Result = URLExists(txtCouponstammURL.Text);
                    
                    cursorManager.ShowDefault();
                    
                    if (Result)
                        TMessageBox.Show("Die für den Couponstamm angegebene URL ist erreichbar.", MessageBoxImage.Asterisk);
                    else
                        TMessageBox.Show("Achtung! Die für den Couponstamm angegebene URL kann zur Zeit nicht erreicht werden.", MessageBoxImage.Hand);
                }
                catch
                {
                    cursorManager.ShowDefault();
                    TMessageBox.Show("Achtung! Die für den Couponstamm angegebene URL kann zur Zeit nicht erreicht werden.", MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Works like the coupon URL test, but on the PV-Stamm field.
        /// </summary>
        private void cmdPVStammURLTesten_Click(object sender, RoutedEventArgs e)
        {
            using (var cursorManager = new CursorManager(this))
            {
                try
                {
                    var Result = URLExists(txtPVStammURL.Text);

                    cursorManager.ShowDefault();

                    if (Result)
                        TMessageBox.Show("Die für den PV-Stamm angegebene URL ist erreichbar.", MessageBoxImage.Asterisk);
                    else
                        TMessageBox.Show("Achtung! Die für den PV-Stamm angegebene URL kann zur Zeit nicht erreicht werden.", MessageBoxImage.Hand);
                }
                catch
                {
                    cursorManager.ShowDefault();
                    TMessageBox.Show("Achtung! Die für den PV-Stamm angegebene URL kann zur Zeit nicht erreicht werden.", MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Sends a HEAD request with a 2.5-second timeout and ignores the response body. A
        /// WebException, which includes timeouts, name lookup failures and HTTP error statuses,
        /// gives false. Other exceptions, such as a malformed URL, reach the caller.
        /// </summary>
        public static bool URLExists(string url)
        {
            bool result = true;

            var webRequest = System.Net.WebRequest.Create(url);
            webRequest.Timeout = 2500; // miliseconds
            webRequest.Method = "HEAD";

            try
            {
                using (webRequest.GetResponse())
                {
                }
            }
            catch (System.Net.WebException)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Clears the list first, loads the backup history on a worker thread, and assigns it on
        /// the UI thread. An exception in GetBackupHistory is not caught here.
        /// </summary>
        private void CheckDBBackup()
        {
            lvSicherungDatenbanken.ItemsSource = null;
            new Thread(() =>
                           {
                               var lstDBs = SPAccess.GetBackupHistory();

                               Dispatcher.Invoke(new Action(() => lvSicherungDatenbanken.ItemsSource = lstDBs));
                           }).Start2("CheckDBBackup");
        }

        private void cmdBackupPfadAuswahl_Click(object sender, RoutedEventArgs e)
        {
            // The path box is filled before the dialog opens, and its value is taken back only
            // when the dialog returns true.
            var frmDialog = new SQLFileBrowserDialog();
            frmDialog.Owner = this;
            frmDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frmDialog.txtPath.Text = txtBackupPfad.Text;
            if (frmDialog.ShowDialog() == true)
                txtBackupPfad.Text = frmDialog.txtPath.Text;
        }

        private void lvSicherungDatenbanken_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab without Ctrl leaves the list instead of moving through its items. Shift+Tab goes
            // to the tab header and plain Tab to the backup path. Because Shift is compared with
            // ==, Shift combined with another modifier moves forward.
            if (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                    tabDatensicherung.Focus();
                else
                    txtBackupPfad.Focus();
                e.Handled = true;
            }
        }

        private void chkSicherungsstreckeAktiv_Checked(object sender, RoutedEventArgs e)
        {
            // Brings the route's input fields into line with the new checkbox state.
            EnableDisableSicherungsstrecke();
        }

        private void EnableDisableSicherungsstrecke()
        {
            // The fields are enabled only when the checkbox is both checked and enabled. Because
            // the checkbox is enabled only on the SQL host, on other machines these fields stay
            // disabled and SetSicherungsstreckeData leaves path, user and password alone.
            txtSicherungsstreckePfad.IsEnabled = chkSicherungsstreckeAktiv.IsChecked == true && chkSicherungsstreckeAktiv.IsEnabled;
            txtSicherungsstreckeBenutzer.IsEnabled = chkSicherungsstreckeAktiv.IsChecked == true && chkSicherungsstreckeAktiv.IsEnabled;
            txtSicherungsstreckePasswort.IsEnabled = chkSicherungsstreckeAktiv.IsChecked == true && chkSicherungsstreckeAktiv.IsEnabled;
            cmdSicherungsstreckePfadAuswahl.IsEnabled = chkSicherungsstreckeAktiv.IsChecked == true && chkSicherungsstreckeAktiv.IsEnabled;
        }

        private void cmdSicherungsstreckePfadAuswahl_Click(object sender, RoutedEventArgs e)
        {
            // The browser starts on the current path, and the field changes only when the user
            // confirms.
            var folder = new System.Windows.Forms.FolderBrowserDialog();
            folder.SelectedPath = txtSicherungsstreckePfad.Text;
            if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                txtSicherungsstreckePfad.Text = folder.SelectedPath;
        }

        private void txtSicherungsstreckePasswort_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selects the whole masked password so that typing replaces it.
            txtSicherungsstreckePasswort.SelectAll();
        }

        private void sliderCouponingAktiv_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Switching couponing off disables the product-release slider and shows the overlay
            // grid. The slider keeps its value, and UpdateParameter still saves it.
            if (sliderCouponingAktiv.Value == 0)
            {
                txtStatus.Text = Consts.PROGTITLE + " aktiviert";
                txtStatus.Foreground = Brushes.Green;
                sliderProduktausloesungAktiv.IsEnabled = true; 
                gridProduktausloesungDeaktiviert.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtStatus.Text = Consts.PROGTITLE + " deaktiviert";
                txtStatus.Foreground = Brushes.Red;
                sliderProduktausloesungAktiv.IsEnabled = false; 
                gridProduktausloesungDeaktiviert.Visibility = Visibility.Visible;
            }
        }

        private void sliderProduktausloesungAktiv_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only updates the status caption and color; the value is read in UpdateParameter.
            if (sliderProduktausloesungAktiv.Value == 0)
            {
                txtStatusProduktausloesung.Text = "Produktauslösung\r\naktiviert";
                txtStatusProduktausloesung.Foreground = Brushes.Green;
            }
            else
            {
                txtStatusProduktausloesung.Text = "Produktauslösung\r\ndeaktiviert";
                txtStatusProduktausloesung.Foreground = Brushes.Red;
            }
        }
        
        private void sliderZentraleInstanzAktiv_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only updates the caption and color; UpdateParameter decides whether the value is
            // saved.
            if (sliderZentraleInstanzAktiv.Value == 0)
            {
                txtStatusZentraleInstanz.Text = "Zentrale Instanz\r\naktiviert";
                txtStatusZentraleInstanz.Foreground = Brushes.Green;
            }
            else
            {
                txtStatusZentraleInstanz.Text = "Zentrale Instanz\r\ndeaktiviert";
                txtStatusZentraleInstanz.Foreground = Brushes.Red;
            }
        }

        private ExchangeMode GetMode()
        {
            // Checks the boxes in a fixed order, so the first checked one wins. If none is
            // checked, the result is Auto.
            if (chkMail_Auto.IsChecked == true)
                return ExchangeMode.Auto;
            else if (chkMail_Outlook.IsChecked == true)
                return ExchangeMode.Outlook;
            else if (chkMail_OWA.IsChecked == true)
                return ExchangeMode.OWA;
            else if (chkMail_Thunderbird.IsChecked == true)
                return ExchangeMode.Thunderbird;
            else
                return ExchangeMode.Auto;
        }

        private void cmdMailTesten_Click(object sender, RoutedEventArgs e)
        {
            using (new CursorManager(this))
            {
                // Outlook and Thunderbird are checked for locally before any connection is tried,
                // and the method returns early if one is missing.
                if (GetMode() == ExchangeMode.Outlook && !EWSManager.IsOutlookInstalled())
                {
                    TMessageBox.Show("Microsoft Outlook konnte nicht gefunden werden. Bitte verwenden Sie stattdessen Outlook Web Access (OWA), sofern dies von Ihrem Postfach unterstützt wird.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand, true);
                    return;
                }

                if (GetMode() == ExchangeMode.Thunderbird && EWSManager.GetThunderbirdPath() == null)
                {
                    TMessageBox.Show("Thunderbird konnte nicht gefunden werden.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand, true);
                    return;
                }

                EWSManager ewsm = null;
                try
                {
                    // If the password is unchanged, the box holds the stored encrypted text, so it
                    // is decrypted first. A newly typed password is used as entered.
                    if (txtMailKennwort.Password == strOldMailPasswort)
                        ewsm = EWSManager.GetManager(txtMailURL.Text, txtMailAdresse.Text, txtMailBenutzername.Text, DecryptMailPwd(strOldMailPasswort), GetMode());
                    else
                        ewsm = EWSManager.GetManager(txtMailURL.Text, txtMailAdresse.Text, txtMailBenutzername.Text, txtMailKennwort.Password, GetMode());
                   
                    // Replaces the URL field with the portal URL the manager reports, which
                    // changes a value that OK will then save.
                    txtMailURL.Text = ewsm.GetPortalURL();
                }
                catch (Exception ex)
                {
                    TMessageBox.Show("Es konnte keine Verbindung zum Mailserver hergestellt werden, bitte prüfen Sie Ihre Eingaben. \r\n\r\nDetaillierte Fehlermeldung:\r\n" + ex.ToString(), "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand, true);
                    return;
                }

                if (ewsm != null)
                {
                    // A test message addressed to the mail address itself is created only if the
                    // user answers Yes.
                    if (TMessageBox.Show("Mail-Adresse und Kennwort sind korrekt!\r\n\r\nWollen Sie eine Test-Mail erstellen und öffnen?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, true) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            ewsm.CreateMessage(txtMailAdresse.Text, "Gutschein Clearing: Test des Mail-Versands", "Die Mail wurde erfolgreich erstellt und geöffnet!<br /><br />Sie können diese Mail absenden, um den Versand zu prüfen.", false);
                            ewsm.SaveCurrentMessage();
                            ewsm.OpenMail();
                            // In OWA mode the message is shown in an OWABrowser dialog that is
                            // given the same manager.
                            if (ewsm.Mode == ExchangeMode.OWA)
                            {
                                var browser = new OWABrowser();
                                browser.EWSManagerInstance = ewsm;
                                browser.ShowDialog();
                            }

                        }
                        catch (Exception ex)
                        {
                            TMessageBox.Show("Fehler beim Erstellen bzw. Öffnen der Mail, bitte prüfen Sie Ihre Eingaben.\r\n\r\n" + ex.Message + "\r\n\r\n" + ex.ToString(), "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand, true);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Empty or whitespace input returns "" without decrypting. Otherwise it decrypts with the
        /// same key and IV setup used when the password was stored.
        /// </summary>
        public static string DecryptMailPwd(string pwd)
        {
            if (string.IsNullOrWhiteSpace(pwd))
                return "";
            var Key = new byte[32];
            var IV = new byte[16];
            using (var rijndael = new RijndaelHelper(Key, IV))
            {
                return rijndael.Decrypt(pwd);
            }
        }

        private void chkMail_Un_And_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks are there because the handler can run while InitializeComponent is
            // still creating controls. Thunderbird disables the address field, and Thunderbird or
            // Outlook disables user, password and URL.
            if (txtMailAdresse != null)
                txtMailAdresse.IsEnabled = chkMail_Thunderbird.IsChecked == false;
            if (txtMailBenutzername != null)
                txtMailBenutzername.IsEnabled = chkMail_Thunderbird.IsChecked == false && chkMail_Outlook.IsChecked == false;
            if (txtMailKennwort != null)
                txtMailKennwort.IsEnabled = chkMail_Thunderbird.IsChecked == false && chkMail_Outlook.IsChecked == false;
            if (txtMailURL != null)
                txtMailURL.IsEnabled = chkMail_Thunderbird.IsChecked == false && chkMail_Outlook.IsChecked == false;
        }
        private void radWawi_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clears the Automatik box of every type that is not selected, so only the chosen type
            // can keep it.
            if (radWawiAIT.IsChecked == false)
                chkWawiAITAutomatik.IsChecked = false;
            if (radWawiJALVORA.IsChecked == false)
                chkWawiAIT2Automatik.IsChecked = false;
            if (radWawiAVS.IsChecked == false)
                chkWawiAVSAutomatik.IsChecked = false;
        }

	}
}
