/*
 * Maps export status codes to display text and computes the next status when a record is created,
 * updated, deactivated or activated. Each operation has an int overload that casts to the
 * ExportStatus enum and back, so stored integer values pass straight through. An int matching no
 * listed case falls to the default branch of the switch.
 */
using DAL;

namespace BLL
{
    public static class ExportStatusManager
    {
        #region Texts
        public static string GetText(int status)
        {
            return GetText((ExportStatus)status);
        }
        public static string GetText(ExportStatus status)
        {
            return GetText(status, "Exportstatus: ");
        }
        /// <summary>
        /// p is the prefix placed before each label. The shorter overloads use "Exportstatus: ", so
        /// Geaendert renders as "Exportstatus: Geändert", and an unlisted value renders as
        /// "Exportstatus: Unbekannt".
        /// </summary>
        public static string GetText(ExportStatus status, string p)
        {
            switch (status)
            {
                case ExportStatus.Neu: return p + "Neu";
                case ExportStatus.Online: return p + "Online";
                case ExportStatus.Geaendert: return p + "Geändert";
                case ExportStatus.Abgelaufen: return p + "Abgelaufen";
                case ExportStatus.AbgelaufenG: return p + "Abgelaufen/Geändert";
                case ExportStatus.ZuDeaktivieren: return p + "zu Deaktivieren";
                case ExportStatus.Deaktiviert: return p + "Deaktiviert";
                default: return p + "Unbekannt";
            }
        }
        #endregion
        #region Actions
        public static int Neu(int vorher)
        {
            return (int)Neu((ExportStatus)vorher);
        }

        /// <summary>
        /// Every branch returns Neu, so creating a record sets the status to Neu whatever it was
        /// before.
        /// </summary>
        public static ExportStatus Neu(ExportStatus vorher)
        {
            switch (vorher)
            {
                case ExportStatus.Neu:
                    return ExportStatus.Neu;
                case ExportStatus.Online:
                case ExportStatus.Geaendert:
                case ExportStatus.Abgelaufen:
                case ExportStatus.ZuDeaktivieren:
                case ExportStatus.Deaktiviert:
                    return ExportStatus.Neu;
                default:
                    return ExportStatus.Neu;
            }
        }


        public static int Update(int vorher)
        {
            return (int)Update((ExportStatus)vorher);
        }
        /// <summary>
        /// Neu stays Neu, while Online, Geaendert and Abgelaufen become Geaendert. ZuDeaktivieren
        /// and Deaktiviert both become ZuDeaktivieren. AbgelaufenG has no case of its own and
        /// reaches the default, Geaendert.
        /// </summary>
        public static ExportStatus Update(ExportStatus vorher)
        {
            switch (vorher)
            {
                case ExportStatus.Neu:
                    return ExportStatus.Neu;
                case ExportStatus.Online:
                    return ExportStatus.Geaendert;
                case ExportStatus.Geaendert:
                    return ExportStatus.Geaendert;
                case ExportStatus.Abgelaufen:
                    return ExportStatus.Geaendert;
                case ExportStatus.ZuDeaktivieren:
                    return ExportStatus.ZuDeaktivieren;
                case ExportStatus.Deaktiviert:
                    return ExportStatus.ZuDeaktivieren;
                default:
                    return ExportStatus.Geaendert;
            }
        }



        public static int Deaktivieren(int vorher)
        {
            return (int)Deaktivieren((ExportStatus)vorher);
        }

        /// <summary>
        /// Neu goes straight to Deaktiviert, and Deaktiviert stays Deaktiviert. Online, Geaendert,
        /// Abgelaufen, AbgelaufenG and ZuDeaktivieren all become ZuDeaktivieren.
        /// </summary>
        public static ExportStatus Deaktivieren(ExportStatus vorher)
        {
            switch (vorher)
            {
                case ExportStatus.Neu:
                    return ExportStatus.Deaktiviert;
                case ExportStatus.Online:
                    return ExportStatus.ZuDeaktivieren;
                case ExportStatus.Geaendert:
                    return ExportStatus.ZuDeaktivieren;
                case ExportStatus.Abgelaufen:
                    return ExportStatus.ZuDeaktivieren;
                case ExportStatus.ZuDeaktivieren:
                    return ExportStatus.ZuDeaktivieren;
                case ExportStatus.Deaktiviert:
                    return ExportStatus.Deaktiviert;
                case ExportStatus.AbgelaufenG:
                    return ExportStatus.ZuDeaktivieren;
                default:
                    // Unlisted values fall back to Geaendert, not to a
                    // deactivation state.
                    return ExportStatus.Geaendert;
            }
        }


        public static int Aktivieren(int vorher)
        {
            return (int)Aktivieren((ExportStatus)vorher);
        }

        /// <summary>
        /// Neu stays Neu. Everything else becomes Geaendert, including Deaktiviert, and both
        /// Abgelaufen and AbgelaufenG reach that result through the default branch.
        /// </summary>
        public static ExportStatus Aktivieren(ExportStatus vorher)
        {
            switch (vorher)
            {
                case ExportStatus.Neu:
                    return ExportStatus.Neu;
                case ExportStatus.Online:
                    return ExportStatus.Geaendert;
                case ExportStatus.Geaendert:
                    return ExportStatus.Geaendert;
                case ExportStatus.ZuDeaktivieren:
                    return ExportStatus.Geaendert;
                case ExportStatus.Deaktiviert:
                    return ExportStatus.Geaendert;
                default:
                    return ExportStatus.Geaendert;
            }
        }
        #endregion
    }//EOC
}//EON
