/*
 * Sends each message to two places. One is the program log through Logging.TryWriteMessage, tagged
 * with a letter for the level and the event ID. The other is the Windows event log under the
 * source Consts.EventLogSourceOwn. The constants group event IDs by purpose, and callers pass them
 * as iCode.
 */
namespace SelsaVio
{
    public static class QUAVABEXEventlog
    {
        public const int INFO_BACKUP_SUCCESS = 55;
        public const int ERROR_BACKUP_CLEANUP = 56;
        public const int ERROR_BACKUP = 155;
        public const int INFO_BACKUP = 156;
        public const int ERROR_BACKUP_FOLDER = 160;

        //Fatal Event IDS
        public const int ERROR_UNHANDLED_EXCEPTION = 501;

        //Info Event IDS
        public const int EVTL_INITIALIZING_SHUTDOWN = 2999;
        public const int EVTL_INITIALIZED = 3000;

        public const int EVTL_UPLOADPROGUPDATE_1 = 3001;
        public const int EVTL_UPLOADPROGUPDATE_2 = 3002;
        public const int EVTL_UPLOADPROGUPDATE_3 = 3003;
        public const int EVTL_UPLOADPROGUPDATE_4 = 3004;

        public const int INFO_SERVICE_STARTS = 5001;
        public const int EXITCODE_UNKNOWNINITERROR = 1550;

        //Warning IDS
        public const int WARNING_DOWNLOAD_UPDATE = 6000;
        public const int WARNING_DOWNLOAD_DATENDIENST = 6001;
        public const int WARNING_UPLOAD_DD_UPDATE = 6011;
        public const int WARNING_UPLOAD_PV_DD_UPDATE = 6012;

        public const int EVTL_ERROR_INIT_LOGGING = 8000;

        public static void WriteError(int iCode, string sMessage)
        {
            // The tag joins level letter and code, for example "e155" for ERROR_BACKUP.
            Logging.TryWriteMessage("e" + iCode, sMessage);
            InnerWrite(sMessage, System.Diagnostics.EventLogEntryType.Error, iCode);
        }

        public static void WriteWarning(int iCode, string sMessage)
        {
            Logging.TryWriteMessage("w" + iCode, sMessage);
            InnerWrite(sMessage, System.Diagnostics.EventLogEntryType.Warning, iCode);
        }

        public static void WriteInfo(int iCode, string sMessage)
        {
            Logging.TryWriteMessage("i" + iCode, sMessage);
            InnerWrite(sMessage, System.Diagnostics.EventLogEntryType.Information, iCode);
        }

        private static void InnerWrite(string sMessage, System.Diagnostics.EventLogEntryType type, int iCode)
        {
            try
            {
                // A failure to write is swallowed so it never reaches the caller. That includes a
                // source that isn't registered and can't be created without admin rights. The
                // program log entry above has already been written.
                System.Diagnostics.EventLog.WriteEntry(Consts.EventLogSourceOwn, sMessage, type, iCode);
            }
            catch
            {
            }
        }
    }
}
