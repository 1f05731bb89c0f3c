using System;
using System.Collections.Generic;
using System.Linq;
using DAL;

namespace BLL
{
    public class BenutzerBO
    {
        public const string STANDARDKENNWORT = "123";

        public BenutzerBO(AIT2COUPEntities pEN)
        {
            en = pEN ?? DT.GetNewEntities();
        }

        public AIT2COUPEntities en { get; set; }

        public List<Benutzer> BenutzerAlphabetischEinsortiert
        {
            get
            {
                var list = en.Benutzer.ToList();
                // StoreWins overwrites the cached users with database values, so changes made
                // through other contexts show up. Unsaved local edits to these users are
                // discarded.
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, list);
                // Sorting is done in memory with the current culture, ignoring case, so the order
                // follows the UI culture rather than the database collation.
                return list.OrderBy(n => n.BenutzerName, StringComparer.CurrentCultureIgnoreCase).ToList();
            }
        }

        public void AddBenutzer(Benutzer b)
        {
            b.AngelegtAm = DateTime.Now;
            en.AddToBenutzer(b);
            en.SaveChanges();
        }

        /// <summary>
        /// SaveChanges stores every pending change in en, not only b. b must be tracked by this
        /// context for its edits to be saved.
        /// </summary>
        public void UpdateBenutzer(Benutzer b)
        {
            en.SaveChanges();
        }

        /// <summary>
        /// true, wenn es den Benutzernamen (ohne Groß-/Kleinschreibung, ohne Leerzeichen am Rand) schon gibt.
        /// </summary>
        public bool CheckBenutzerDuplicate(string name)
        {
            return IsDuplicate(en.Benutzer.Select(n => n.BenutzerName).ToList(), name);
        }

        /// <summary>
        /// Both sides are trimmed and compared ordinally, ignoring case, and null counts as an
        /// empty name. So " Admin" matches "admin ", and a null name matches a stored blank one.
        /// </summary>
        internal static bool IsDuplicate(IEnumerable<string> vorhandene, string name)
        {
            string neu = (name ?? "").Trim();
            return vorhandene.Any(n => string.Equals((n ?? "").Trim(), neu, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Löscht nur, wenn der Benutzer nirgends verwendet wird (spCanDeleteBenutzer).
        /// </summary>
        public void DeleteBenutzer(Benutzer b)
        {
            // The usage check runs before DeleteObject, so a user still in use is never marked
            // deleted in the shared context.
            if (!SPAccess.CanDeleteBenutzer(b.BenutzerNr))
                throw new InvalidOperationException("Der Benutzer '" + b.BenutzerName + "' wird verwendet und kann nicht gelöscht werden.");
            // The name is read before the delete, so the log text doesn't depend on the entity's
            // state after SaveChanges.
            string name = b.BenutzerName;
            en.DeleteObject(b);
            en.SaveChanges();
            Utils.LogWithNewEntities("Der Benutzer '" + name + "' wurde gelöscht!", Logtype.Delete);
        }

        public void BenutzerDeaktivieren(Benutzer b)
        {
            b.istDeaktiviert = true;
            en.SaveChanges();
            Utils.LogWithNewEntities("Der Benutzer '" + b.BenutzerName + "' wurde deaktiviert.", Logtype.Warning);
        }

        public void BenutzerReaktivieren(Benutzer b)
        {
            b.istDeaktiviert = false;
            en.SaveChanges();
            Utils.LogWithNewEntities("Der Benutzer '" + b.BenutzerName + "' wurde reaktiviert.", Logtype.Warning);
        }

        public void KennwortZuruecksetzen(Benutzer b)
        {
            // ChangePassword only changes b; the following SaveChanges persists it.
            PermissionManager.ChangePassword(b, STANDARDKENNWORT);
            en.SaveChanges();
            Utils.LogWithNewEntities("Das Kennwort des Benutzers '" + b.BenutzerName + "' wurde zurückgesetzt.", Logtype.Warning);
        }
    }
}
