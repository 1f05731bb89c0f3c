using System.Windows.Threading;
using DAL;

namespace BLL
{
    /// <summary>
    /// Erzeugt die Business-Objekte mit den Standard-Abhängigkeiten des Programms.
    /// </summary>
    public static class BusinessObjectFactory
    {
        public static BelegBO CreateBelegBO(AIT2COUPEntities en, string source)
        {
            // The lambda fetches the WaWi connection each time BelegBO invokes it, not once when
            // the object is created.
            return new BelegBO(en, source, () => WaWiConnectionManager.GetCurrentWaWiConnection());
        }

        public static CouponBO CreateCouponBO(AIT2COUPEntities en)
        {
            return new CouponBO(en);
        }

        public static GeschaeftspartnerBO CreateGeschaeftsPartnerBO(AIT2COUPEntities en)
        {
            return new GeschaeftspartnerBO(en);
        }

        /// <summary>
        /// JournalBO, SystemBO, ListenBO and ParameterBO receive no context from here.
        /// </summary>
        public static JournalBO CreateJournalBO()
        {
            return new JournalBO();
        }

        /// <summary>
        /// If en is null, BenutzerBO creates its own context through DT.GetNewEntities.
        /// </summary>
        public static BenutzerBO CreateBenutzerBO(AIT2COUPEntities en)
        {
            return new BenutzerBO(en);
        }

        public static SystemBO CreateSystemBO()
        {
            return new SystemBO();
        }

        public static ListenBO CreateListenBO(Dispatcher disp)
        {
            return new ListenBO(disp);
        }

        public static ParameterBO CreateParameterBO()
        {
            return new ParameterBO();
        }
    }
}
