/*
 * Dialog that changes the password of the user passed in. OK first checks the old password through
 * PermissionManager. It then rejects an empty or unconfirmed new password, a mismatch, and a new
 * password equal to the old one, each with its own message and focus. Only after all checks pass
 * is the user reloaded in a fresh context, the password changed and saved, the caller's instance
 * refreshed from the database, and the change logged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ribbon;
using BLL;
using DAL;

using AIT2CouponingData;
using DAL.Util;
using SelviLia;
namespace WelneVio.Dialoge
{
    /// <summary>
    /// Interaktionslogik für KennwortAendern.xaml
    /// </summary>
    public partial class KennwortAendern : TDialogWindow
    {
        private Benutzer _User;

        public KennwortAendern(Benutzer user)
        {
            InitializeComponent();
            // Applies the window's LayoutTransform to the root grid so window scaling also scales
            // the content.
            DoInit();

            _User = user;

            if (user != null)
            {
                txtBenutzer.Text = user.BenutzerName;
            }

            pwbAltesKennwort.Focus();
        }

        private void DoInit()
        {
            gridRoot.LayoutTransform = LayoutTransform;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Altes Kennwort überprüfen
            if (PermissionManager.CheckPassword(_User.BenutzerName, pwbAltesKennwort.Password) == false)
            {
                TMessageBox.Show("Ungültiges altes Kennwort angegeben.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.None, true);
                pwbAltesKennwort.Clear();
                pwbAltesKennwort.Focus();
                return;
            }

            // Checked before the general case, so a filled new password with an empty confirmation
            // gets the more specific hint and focus.
            if (!String.IsNullOrEmpty(pwbNeuesKennwort.Password) && String.IsNullOrEmpty(pwbBestaetigung.Password))
            {
                TMessageBox.Show("Bitte bestätigen Sie das neue Kennwort noch, indem Sie es ein zweites Mal angeben!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.None, true);
                pwbBestaetigung.Focus();
                return;
            }

            // Catches the remaining case of an empty new password; focus goes to whichever box is
            // empty, the new-password box first.
            if (String.IsNullOrEmpty(pwbNeuesKennwort.Password) || String.IsNullOrEmpty(pwbBestaetigung.Password))
            {
                TMessageBox.Show("Bitte geben Sie ein neues Kennwort ein und bestätigen Sie dieses!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.None, true);
                if (String.IsNullOrEmpty(pwbNeuesKennwort.Password))
                    pwbNeuesKennwort.Focus();
                else
                    pwbBestaetigung.Focus();
                return;
            }

            if (pwbNeuesKennwort.Password != pwbBestaetigung.Password)
            {
                TMessageBox.Show("Das neue Kennwort und die Bestätigung stimmen nicht überein.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.None, true);
                if (pwbBestaetigung.Password.Length == 0)
                {
                    pwbBestaetigung.Focus();
                    return;
                }

                // On a mismatch both boxes are cleared, so the new password has to be entered
                // twice again.
                pwbBestaetigung.Clear();
                pwbNeuesKennwort.Clear();
                pwbNeuesKennwort.Focus();
                return;
            }

            // Compares the plain texts typed in the boxes; the old one was already verified at the
            // start.
            if (pwbAltesKennwort.Password == pwbNeuesKennwort.Password)
            {
                TMessageBox.Show("Bitte geben Sie in den Feldern \"Neues Kennwort\" und \"Bestätigung\" Ihr neues Kennwort und nicht nochmals das alte Kennwort an.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.None, true);
                pwbNeuesKennwort.Focus();
                return;
                
            }

            // Neues Kennwort eintragen
            try
            {
                // A separate short-lived context loads the user by BenutzerNr, so SaveChanges
                // saves only the password change, and the context is disposed right after.
                using (AIT2COUPEntities en = DT.GetNewEntities())
                {
                    PermissionManager.ChangePassword(en.Benutzer.FirstOrDefault(n => n.BenutzerNr == _User.BenutzerNr), pwbNeuesKennwort.Password);
                    en.SaveChanges();
                }
                // StoreWins overwrites the in-memory values of _User with the stored row, so the
                // caller's instance shows the saved data.
                _User.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, _User); // Just to be sure
                Utils.LogWithNewEntities("Das Kennwort des Benutzers '" + _User.BenutzerName + "' wurde geändert.", (int)LogStatements.BenutzerKennwortAenderung);
                TMessageBox.Show("Ihre Anmeldedaten wurden geändert!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.None, true);
                // DialogResult is set to true only on this success path.
                DialogResult = true;
                this.Close();
            }
            catch (Exception exSave)
            {
                // On error the full exception text is shown and the dialog stays open.
                TMessageBox.ShowError("Fehler beim Ändern des Kennworts: \r\n" + exSave.ToString(), "Gutschein Clearing");
            }
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
