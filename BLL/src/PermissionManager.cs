using System;
using System.Linq;
using System.Security.Cryptography;
using DAL;

namespace BLL
{
    /// <summary>
    /// Anmeldung gegen die Tabelle Benutzer (Passwort = Hash aus Kennwort und Salt) und Rechte des angemeldeten Benutzers.
    /// </summary>
    public static class PermissionManager
    {
        public const string SUPERUSER = "superuser";

        public static Benutzer CurrentUser { get; set; }

        /// <summary>
        /// Kontext, an dem CurrentUser hängt (bis Logout).
        /// </summary>
        private static AIT2COUPEntities _en;

        /// <summary>
        /// Gesalzener Hash (SelsaVio.DALH.GenerateHash, mit dem auch der Dienst die Datendienst-Dateien prüft).
        /// </summary>
        public static string GeneratePasswordHash(string text, string salt)
        {
            return SelsaVio.DALH.GenerateHash(text, salt);
        }

        /// <summary>
        /// Prüft das Kennwort gegen den gespeicherten Hash; ein leeres Passwort-Feld passt zu keinem Kennwort.
        /// </summary>
        public static bool IsPasswordValid(Benutzer b, string password)
        {
            return b != null && !string.IsNullOrEmpty(b.Passwort) && GeneratePasswordHash(password, b.Salt) == b.Passwort;
        }

        /// <summary>
        /// Legt den Benutzer "superuser" an, wenn es ihn nicht gibt. Er erhält das Standardkennwort wie ein neuer
        /// oder zurückgesetzter Benutzer und ändert es nach der ersten Anmeldung unter "Kennwort ändern".
        /// </summary>
        public static void CheckCreateSuperuser()
        {
            using (AIT2COUPEntities en = DT.GetNewEntities())
            {
                if (en.Benutzer.Any(n => n.BenutzerName == SUPERUSER))
                    return;

                Benutzer b = new Benutzer();
                b.BenutzerName = SUPERUSER;
                b.IstSuperUser = true;
                ChangePassword(b, BenutzerBO.STANDARDKENNWORT);
                b.AngelegtAm = DateTime.Now;
                en.AddToBenutzer(b);
                en.SaveChanges();
            }
        }

        /// <summary>
        /// bAnmeldung: Name und Kennwort stimmen; bDeaktiviert: der Benutzer ist deaktiviert.
        /// </summary>
        public static void TryLogin(string user, string password, out Benutzer benutzer, out bool bAnmeldung, out bool bDeaktiviert)
        {
            using (AIT2COUPEntities en = DT.GetNewEntities())
            {
                benutzer = Find(en, user);
                CheckLogin(benutzer, password, out bAnmeldung, out bDeaktiviert);
            }
        }

        private static Benutzer Find(AIT2COUPEntities en, string user)
        {
            return en.Benutzer.ToList().FirstOrDefault(n => string.Equals(n.BenutzerName, user, StringComparison.OrdinalIgnoreCase));
        }

        internal static void CheckLogin(Benutzer benutzer, string password, out bool bAnmeldung, out bool bDeaktiviert)
        {
            bAnmeldung = IsPasswordValid(benutzer, password);
            bDeaktiviert = bAnmeldung && benutzer.istDeaktiviert;
        }

        /// <summary>
        /// Item1: angemeldet, Item2: Benutzer deaktiviert. Nur bei (true, false) ist CurrentUser gesetzt.
        /// </summary>
        public static Tuple<bool, bool> Login(string user, string password)
        {
            Logout();
            bool bAnmeldung, bDeaktiviert;
            AIT2COUPEntities en = DT.GetNewEntities();
            Benutzer b = Find(en, user);
            CheckLogin(b, password, out bAnmeldung, out bDeaktiviert);
            if (bAnmeldung && !bDeaktiviert)
            {
                _en = en;
                CurrentUser = b;
            }
            else
                en.Dispose();
            return new Tuple<bool, bool>(bAnmeldung, bDeaktiviert);
        }

        public static void Logout()
        {
            CurrentUser = null;
            if (_en != null)
            {
                _en.Dispose();
                _en = null;
            }
        }

        public static bool CheckPassword(string user, string password)
        {
            Benutzer b;
            bool bAnmeldung, bDeaktiviert;
            TryLogin(user, password, out b, out bAnmeldung, out bDeaktiviert);
            return bAnmeldung;
        }

        /// <summary>
        /// Neues Salt und neuer Hash; speichern muss der Aufrufer (Kontext des Benutzers).
        /// </summary>
        public static void ChangePassword(Benutzer b, string password)
        {
            byte[] saltBytes = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(saltBytes);
            b.Salt = GeneratePasswordHash((BitConverter.ToInt32(saltBytes, 0) & int.MaxValue).ToString(), "");
            b.Passwort = GeneratePasswordHash(password, b.Salt);
        }

        public static string GetCurrentUsername()
        {
            return CurrentUser == null ? "" : CurrentUser.BenutzerName;
        }

        public static string GetCurrentUsernameForTitle()
        {
            if (CurrentUser == null) return "";
            string name = ((CurrentUser.Titel ?? "") + " " + (CurrentUser.Vorname ?? "") + " " + (CurrentUser.Nachname ?? "")).Trim();
            return name.Length == 0 ? CurrentUser.BenutzerName : name + " (" + CurrentUser.BenutzerName + ")";
        }

        public static bool GetPermissionBridalinSuperuser()
        {
            return CurrentUser != null && CurrentUser.IsHardcodedSuperUser;
        }

        public static bool GetPermissionSuperuser()
        {
            return CurrentUser != null && (CurrentUser.IstSuperUser || CurrentUser.IsHardcodedSuperUser);
        }

        public static bool GetPermissionGeschaeftspartnerView() { return CurrentUser != null; }
        public static bool GetPermissionAktionDeaktivieren() { return CurrentUser != null; }
        public static bool GetPermissionAktionReaktivieren() { return CurrentUser != null; }
        public static bool GetPermissionCouponDeaktivieren() { return CurrentUser != null; }
        public static bool GetPermissionCouponReaktivieren() { return CurrentUser != null; }
        public static bool GetPermissionBenutzerDeaktivieren() { return GetPermissionSuperuser(); }
        public static bool GetPermissionBenutzerReaktivieren() { return GetPermissionSuperuser(); }
    }
}
