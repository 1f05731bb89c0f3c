using System;
using DAL;

namespace WelneVio
{
    /// <summary>
    /// Das Fehler- und Meldungslog des Hauptprogramms; schreibt über DAL.Logging.
    /// Die Überladungen passen zu den Delegaten von BarcodeComm und den LoadParameter-/LoadPV-Rückrufen.
    /// </summary>
    public static class ExceptionLog
    {
        public static bool Start()
        {
            return Logging.Start();
        }

        public static void SchliesseLogNoError()
        {
            Logging.TryClose();
        }

        public static void SchreibeFehler(Exception e)
        {
            Logging.TryWriteError(e);
        }

        public static void SchreibeFehler(string fehler)
        {
            Logging.TryWriteError(fehler);
        }

        public static void SchreibeFehler(string typ, Exception e)
        {
            Logging.TryWriteMessage(typ, Logging.GetExceptionText(e));
        }

        public static void SchreibeFehler(string typ, string fehler, Exception e)
        {
            Logging.TryWriteMessage(typ, fehler);
            Logging.TryWriteError(e);
        }

        public static void SchreibeMessage(string typ, string meldung)
        {
            Logging.TryWriteMessage(typ, meldung);
        }
    }
}
