/*
 * Dialog for creating or editing a user record in its own entity context. The parameterless
 * constructor leaves _b null, which btnOK_Click treats as create mode; the other constructor
 * reloads the passed user into the dialog's context and fills the controls of p. On OK the user
 * name is validated, and UpdateBenutzerFromFields copies the control values onto the entity and
 * builds a change text. The entity is then added or updated through BenutzerBO, which shares the
 * dialog's context. The change text is logged through a separate context, and the dialog's context
 * is disposed before a successful close.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ribbon;
using DAL;
using BLL;
using DAL.Util;
using SelviLia;
using SelviLia.PflegeControls;
using AIT2CouponingData;
using System.Drawing;
using System.Data.Objects;

namespace WelneVio.Dialoge
{
    /// <summary>
    /// Interaktionslogik für BenutzerPflege.xaml
    /// </summary>
    public partial class BenutzerPflege : TDialogWindow
    {
        #region Attributes
        /// <summary>
        /// _b is the entity edited in en; null means create mode until OK succeeds. _bOrig keeps
        /// the instance handed in by the caller.
        /// </summary>
        private Benutzer _b;
        private Benutzer _bOrig;
        private BenutzerBO bbo;
        /// <summary>
        /// One context per dialog instance, shared with bbo, so _b, the add or update and
        /// RejectChanges all work on the same tracked objects.
        /// </summary>
        private AIT2COUPEntities en;

        #endregion Attributes

        #region Constructor
        public BenutzerPflege()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(BenutzerPflege_Loaded);
            en = DT.GetNewEntities();
            bbo = new BenutzerBO(en);
            InitializeFields();

            // Topare
            topTitle.Text = "Neuer Benutzer";
            topDescription.Text = "Hier können Sie einen neuen Benutzer anlegen.";
            topImage.Fill = (System.Windows.Media.Brush)FindResource("imgKundeNeu");
            p.txtTitel.Focus();
        }

        public BenutzerPflege(Benutzer b)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(BenutzerPflege_Loaded);

            en = DT.GetNewEntities();
            bbo = new BenutzerBO(en);

            _bOrig = b;
            // Reloading by BenutzerNr attaches the edited entity to this dialog's own context
            // instead of the caller's, so saving through bbo and RejectChanges affect only this
            // copy.
            _b = en.Benutzer.FirstOrDefault(n => n.BenutzerNr == b.BenutzerNr);
            

            FillFields(p,_b);
            InitializeFields();

            // Topare
            topTitle.Text = "Benutzer bearbeiten";
            topDescription.Text = "Hier können Sie den ausgewählten Benutzer bearbeiten.";
            topImage.Fill = (System.Windows.Media.Brush)FindResource("imgKundeAendern");
            p.txtTitel.Focus();
        }

        #endregion Constructor

        #region Methods
   
        private void BenutzerPflege_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the window's LayoutTransform onto the root grid so any scaling set on the
            // window also applies to its content.
            gridRoot.LayoutTransform = LayoutTransform;
        }

        private void InitializeFields()
        {
           

        }

        /// <summary>
        /// Static, so any BenutzerPflegeControl can be filled the same way; null strings become
        /// empty text, and the currently logged-in user name is handed to the control.
        /// </summary>
        public static void FillFields(BenutzerPflegeControl p, Benutzer _b)
        {
            p.txtTitel.Text = _b.Titel ?? "";
            p.txtVorname.Text = _b.Vorname ?? "";
            p.txtNachname.Text = _b.Nachname ?? "";
            p.txtBenutzername.Text = _b.BenutzerName ?? "";
            p.CurrentLoggedInUser = PermissionManager.GetCurrentUsername();
        }

        #endregion Methods

        #region Listeners
        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            btnOK.Focus();

            if (IsValidBenutzername() == false)
            {
                TMessageBox.Show("Der Benutzername ist ungültig. Er muss zumindest aus 3 Zeichen bestehen!", "Benutzer", MessageBoxButton.OK, MessageBoxImage.Warning, true);
                this.p.txtBenutzername.Focus();
                return;
            }

            // NEW
            if (_b == null)
            {
                try
                {
                    _b = new Benutzer();
                    string result = UpdateBenutzerFromFields(p,_b);
                    // Compared in lower case, so 'SuperUser' or 'SUPERUSER' is rejected as well.
                    // _b is reset to null on this path and on the duplicate path, so the next
                    // click still runs in create mode with a fresh entity.
                    if (_b.BenutzerName.ToLower() == "superuser")
                    {
                        TMessageBox.ShowError("Die Anlage eines Benutzers mit dem Benutzernamen '" + _b.BenutzerName + "' ist unzulässig. Bitte wählen Sie einen anderen Benutzernamen.", "Fehler bei der Benutzeranlage");
                        Utils.LogWithNewEntities("Benutzeranlage gescheitert: " + _b.BenutzerName, (int)LogStatements.BenutzerAnlage);
                        p.txtBenutzername.Focus();
                        _b = null;
                        return;
                    }

                    // Checked before AddBenutzer, so a rejected name is never handed to bbo for
                    // saving.
                    if (bbo.CheckBenutzerDuplicate(_b.BenutzerName))
                    {
                        TMessageBox.ShowError("Der Benutzer '" + _b.BenutzerName + "' wurde bereits angelegt. Bitte verwenden Sie einen eindeutigen Benutzernamen.", "Fehler bei der Benutzeranlage");
                        Utils.LogWithNewEntities("Benutzeranlage gescheitert (existiert bereits): " + _b.BenutzerName, (int)LogStatements.BenutzerAnlage);
                        p.txtBenutzername.Focus();
                        _b = null;
                        return;
                    }

                    bbo.AddBenutzer(_b);
                    // An empty change text means no log entry is written.
                    if (result != "")
                    {
                        // Use new context for Logging (otherwise the benutzer will be committed too)
                        Utils.LogWithNewEntities("Benutzeranlage: " + _b.BenutzerName + "\r\n" + result, (int)LogStatements.BenutzerAnlage);
                    }
                    // Hands the created entity to whoever opened the dialog.
                    this.NewCreated = (Object)_b;
                    // The context is disposed only after the add succeeded, right before closing.
                    en.Dispose();
                    this.Close();
                }
                catch (Exception ex)
                {
                    // On failure the context's pending changes are rejected and _b is cleared, so
                    // a retry starts over in create mode.
                    _b = null;
                    DT.RejectChanges<Benutzer>(en);
                    TMessageBox.ShowError(ex, "Gutschein Clearing");
                }
            }
            else
            {   // MODIFY
                try
                {
                    // Edit mode writes onto the entity tracked by en, so UpdateBenutzer works on
                    // the values just copied from the controls.
                    string result = UpdateBenutzerFromFields(p,_b);
                    bbo.UpdateBenutzer(_b);
                    if (result != "")
                    {
                        // Use new context for Logging (otherwise the benutzer will be committed too)
                        Utils.LogWithNewEntities("Benutzeränderung: " + _b.BenutzerName + "\r\n" + result, (int)LogStatements.BenutzerAenderung);
                    }
                    en.Dispose();
                    this.Close();
                }
                catch (Exception ex)
                {
                    // _b stays set here, so after an error the dialog remains in edit mode for
                    // another attempt.
                    DT.RejectChanges<Benutzer>(en);
                    TMessageBox.ShowError(ex, "Gutschein Clearing");
                }
            }
        }
        /// <summary>
        /// Copies control values onto b and returns the text gathered in logging, which is empty
        /// when nothing was added. Each field goes through Utils.GetChanges with its label, the new
        /// value and the current value. logging is passed by reference, so every call extends the
        /// same string. Empty text is stored as null for Titel, Vorname and Nachname, but the user
        /// name is passed as typed.
        /// </summary>
        public static string UpdateBenutzerFromFields(BenutzerPflegeControl p, Benutzer b)
        {
            String logging = "";
           
            b.Titel = Utils.GetChanges("Titel", p.txtTitel.Text == "" ? null : p.txtTitel.Text, b.Titel, ref logging);
            b.Vorname = Utils.GetChanges("Vorname", p.txtVorname.Text == "" ? null : p.txtVorname.Text, b.Vorname, ref logging);
            b.Nachname = Utils.GetChanges("Nachname", p.txtNachname.Text == "" ? null : p.txtNachname.Text, b.Nachname, ref logging);

            b.IstSuperUser = true;

            // Salt and password are generated only when the entity has no password yet, so editing
            // an existing user keeps both.
            if (String.IsNullOrEmpty(b.Passwort))
            {
                // No password set yet
                // Generate random salt for password recognition
                byte[] saltBytes = new byte[4];
                using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                {
                    rng.GetBytes(saltBytes);
                }
                // Masking with int.MaxValue clears the sign bit, so the text is never negative:
                // bytes FF FF FF FF read as -1 and become 2147483647.
                string saltOnly = (BitConverter.ToInt32(saltBytes, 0) & int.MaxValue).ToString();

                // Generate salted password hash
                b.Salt = PermissionManager.GeneratePasswordHash(saltOnly, "");

                // Generate salted password hash with standard password
                b.Passwort = PermissionManager.GeneratePasswordHash("123", b.Salt);

                logging += "\r\nPasswort: Standard gesetzt";
            }
            
            // Assigned last; the caller reads BenutzerName right after this returns, and
            // IsValidBenutzername has already ensured it has at least three characters.
            b.BenutzerName = Utils.GetChanges("Benutzername", p.txtBenutzername.Text, b.BenutzerName, ref logging);

            return logging;
        }

        /// <summary>
        /// True only when the text holds at least three characters: 'ab' fails and 'abc' passes.
        /// Spaces count as characters.
        /// </summary>
        private bool IsValidBenutzername()
        {
            bool result = false;
            if (String.IsNullOrEmpty(this.p.txtBenutzername.Text))
            {
                return false;
            }
            

            if (this.p.txtBenutzername.Text.Length >= 3)
            {
                result = true;
            }

            return result;
        }
        #endregion Listeners
    }
}
