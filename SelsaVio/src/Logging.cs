// MiniCrypt and StartProcAsUser are DAL's classes, compiled into this exe (see SelsaVio.csproj).
global using DAL;
using System;

namespace SelsaVio
{
    /// <summary>
    /// The service's log: DAL's log file, compiled in. TryWriteMessage also writes the line to the
    /// console (in the given colour) and to a client attached over IPC, since the admin tool's
    /// output goes through it.
    /// </summary>
    public static class Logging
    {
        public static string GLOBAL_Pfad
        {
            get { return global::DAL.Logging.GLOBAL_Pfad; }
        }

        public static bool Start() { return global::DAL.Logging.Start(); }
        public static void Close() { global::DAL.Logging.Close(); }
        public static void TryClose() { global::DAL.Logging.TryClose(); }
        public static void WriteMessage(string typ, string text) { global::DAL.Logging.WriteMessage(typ, text); }
        public static void WriteError(string text) { global::DAL.Logging.WriteError(text); }
        public static void WriteError(Exception e) { global::DAL.Logging.WriteError(e); }
        public static void TryWriteError(string text) { global::DAL.Logging.TryWriteError(text); }
        public static void TryWriteError(Exception e) { global::DAL.Logging.TryWriteError(e); }

        public static void TryWriteMessage(string typ, string text, ConsoleColor? color = null)
        {
            global::DAL.Logging.TryWriteMessage(typ, text);
            IPC.IPC.WriteToIPC(text);
            try
            {
                if (color.HasValue)
                    Console.ForegroundColor = color.Value;
                Console.WriteLine(text);
                if (color.HasValue)
                    Console.ResetColor();
            }
            catch { }
        }
    }
}
