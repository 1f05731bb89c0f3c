using System.Windows;
using AIT2CouponingData;
using BLL;

namespace WelneVio
{
    /// <summary>
    /// Setzt die Berechtigungen des angemeldeten Benutzers (BLL.PermissionManager) auf die
    /// Oberfläche des Hauptfensters um: Anmeldemaske, Ribbon-Schaltflächen und die Nur-Lesen-
    /// Zustände der Stammdatenseiten. Stammdaten (Aktionen, Coupons, Unternehmen) kommen in der
    /// Apotheke über den Datendienst; bearbeitet werden sie nur in der Zentrale vom Superuser.
    /// </summary>
    public static class PermissionManagerUI
    {
        /// <summary>
        /// Must hold the Main instance before any other member here is used. While it is null or
        /// holds another Window type, every method returns without changing anything.
        /// </summary>
        public static Window MainWindow { get; set; }

        private static Main M { get { return MainWindow as Main; } }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden element also gives up its space in the layout.
        /// </summary>
        public static Visibility GetVB(bool bVisible)
        {
            return bVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// This is false as long as Fixwerte.Parameter is not loaded, so master data cannot be
        /// edited before the parameters exist.
        /// </summary>
        public static bool ZentraleInstanzUndSSU()
        {
            return Fixwerte.Parameter != null && Fixwerte.Parameter.ZentraleInstanz && PermissionManager.GetPermissionBridalinSuperuser();
        }

        public static bool GetPermissionAktionenEdit()
        {
            return ZentraleInstanzUndSSU();
        }

        public static bool GetPermissionCouponEdit()
        {
            return ZentraleInstanzUndSSU();
        }

        public static bool GetPermissionGeschaeftspartnerEdit()
        {
            return ZentraleInstanzUndSSU();
        }

        /// <summary>Anmeldemaske zeigen: nur der Startreiter bleibt sichtbar.</summary>
        public static void ShowLogin()
        {
            Main m = M;
            if (m == null)
                return;
            m.gridLogin.Visibility = Visibility.Visible;
            // The work tabs are collapsed before the start tab is selected, so the selection does
            // not stay on a tab that is no longer visible.
            SetArbeitsreiterVisibility(m, Visibility.Collapsed);
            m.rtStart.IsSelected = true;
            // The password box is emptied on every call, so an earlier entry does not remain in
            // the mask.
            m.txtPasswort.Password = "";
            if (Fixwerte.Parameter != null)
                m.tbLoginApothekenName.Text = Fixwerte.Parameter.Name;
            m.txtBenutzer.Focus();
        }

        /// <summary>Anmeldemaske schließen und mit dem Journal beginnen.</summary>
        public static void HideLogin()
        {
            Main m = M;
            if (m == null)
                return;
            m.gridLogin.Visibility = Visibility.Collapsed;
            SetArbeitsreiterVisibility(m, Visibility.Visible);
            m.rtJournal.IsSelected = true;
        }

        private static void SetArbeitsreiterVisibility(Main m, Visibility v)
        {
            m.rtJournal.Visibility = v;
            m.rtStammdaten.Visibility = v;
            m.rtSystem.Visibility = v;
        }

        public static void UpdateAllPermissions()
        {
            Main m = M;
            if (m == null)
                return;
            bool bAngemeldet = PermissionManager.CurrentUser != null;
            // The short-circuit means GetPermissionSuperuser is only asked when a user is logged
            // in. Without a user, everything gated on bSuperuser is treated as non-superuser.
            bool bSuperuser = bAngemeldet && PermissionManager.GetPermissionSuperuser();

            m.ambParameter.IsDialogReadOnly = !bSuperuser;
            m.rrbBenutzer.Visibility = GetVB(bSuperuser);
            m.btnBenutzerKennwortRuecksetzen.Visibility = GetVB(bSuperuser);
            m.rbAktionDeaktivieren.IsEnabled = PermissionManager.GetPermissionAktionDeaktivieren();
            m.rbAktionReaktivieren.IsEnabled = PermissionManager.GetPermissionAktionReaktivieren();
            m.rbCouponDeaktivieren.IsEnabled = PermissionManager.GetPermissionCouponDeaktivieren();
            m.rbCouponReaktivieren.IsEnabled = PermissionManager.GetPermissionCouponReaktivieren();
            m.btnDatenLoeschen.Visibility = GetVB(bAngemeldet && PermissionManager.GetPermissionBridalinSuperuser());

            // This runs last, so the Stammdaten buttons and read-only states follow the
            // permissions set above.
            SubUpdateStammdaten();
        }

        /// <summary>Neu/Ändern/Löschen gelten für die gerade gewählte Stammdatenseite.</summary>
        public static void SubUpdateStammdaten()
        {
            Main m = M;
            if (m == null)
                return;
            bool bEdit;
            // IsChecked is a nullable bool, and == true treats null as unchecked. The first
            // checked page in this order decides. Any other page falls back to the logged-in
            // superuser rule.
            if (m.rrbAktionen.IsChecked == true)
                bEdit = GetPermissionAktionenEdit();
            else if (m.rrbCoupons.IsChecked == true)
                bEdit = GetPermissionCouponEdit();
            else if (m.rrbUnternehmen.IsChecked == true)
                bEdit = GetPermissionGeschaeftspartnerEdit();
            else
                bEdit = PermissionManager.CurrentUser != null && PermissionManager.GetPermissionSuperuser();

            m.rbGeschaeftsPartnerNeu.IsEnabled = bEdit;
            m.rbGeschaeftsPartnerLoeschen.IsEnabled = bEdit;
            // Ändern follows the view permission rather than bEdit, so it can be enabled while Neu
            // and Löschen are not.
            m.rbGeschaeftsPartnerAendern.IsEnabled = PermissionManager.GetPermissionGeschaeftspartnerView();
            m.rbGeschaeftsPartnerDeAktivieren.IsEnabled = bEdit;
            m.rbGeschaeftsPartnerReAktivieren.IsEnabled = bEdit;

            SubUpdateAllStammdatenReadOnly();
        }

        public static void SubUpdateAllStammdatenReadOnly()
        {
            SubUpdateAktionReadOnly();
            SubUpdateCouponReadOnly();
            SubUpdateUnternehmenReadOnly();
            SubUpdateBenutzerReadOnly();
        }

        // Die Detailansichten im Hauptfenster zeigen nur an; bearbeitet wird im Dialog.
        public static void SubUpdateAktionReadOnly()
        {
            Main m = M;
            if (m == null)
                return;
            m.tiAktion.IsReadOnly = !GetPermissionAktionenEdit();
            m.detailsAktion.IsReadOnly = true;
        }

        public static void SubUpdateCouponReadOnly()
        {
            Main m = M;
            if (m == null)
                return;
            m.tiCoupon.IsReadOnly = !GetPermissionCouponEdit();
            m.detailsCoupon.IsReadOnly = true;
        }

        public static void SubUpdateUnternehmenReadOnly()
        {
            Main m = M;
            if (m == null)
                return;
            m.tiUnternehmen.IsReadOnly = !GetPermissionGeschaeftspartnerEdit();
            m.detailsUnternehmen.IsReadOnly = true;
        }

        public static void SubUpdateBenutzerReadOnly()
        {
            Main m = M;
            if (m == null)
                return;
            // Same rule as bSuperuser in UpdateAllPermissions.
            m.tiBenutzer.IsReadOnly = !(PermissionManager.CurrentUser != null && PermissionManager.GetPermissionSuperuser());
            m.detailsBenutzer.IsReadOnly = true;
        }
    }
}
