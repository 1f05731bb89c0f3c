using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Threading;

namespace DAL
{
    /// <summary>
    /// Static log facade shared by the whole process; all writes to the one open file are
    /// serialized on o_lck, and every write is silently skipped until Start has opened a file.
    /// </summary>
    public static class Logging
    {
        private static bool _bConsoleAvailable = false;

		#region Variablen

		private const string GLOBAL_dateiPrefix = "DALTATRO2Couponing";
        private const string GLOBAL_ProgrammName = "DALTATRO2 Couponing";
        
        private const bool bSoapExceptionHandling = true;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Logdatei Pfad
        /// </summary>
        private static String GLOBAL_pfad = @"Log";

        /// <summary>
        /// Dateiendung
        /// </summary>
        private const String GLOBAL_dateiEndung = ".log";

        /// <summary>
        /// Nach wieviel tagen darf Datei gelöscht werden
        /// </summary>
        private const Int32 KEEP_LOG_DURATION_DAYS = 30;

        /// <summary>
        /// Logdatei
        /// </summary>
        private static FileStream GLOBAL_logDatei = null;

        /// <summary>
        /// Ressourcenlocker
        /// </summary>
        private static Object o_lck = new Object();

		#endregion

        /// <summary>
        /// Chooses the log folder before any file name is built, since LogName and
        /// GLOBAL_LogNameToday read GLOBAL_pfad at call time.
        /// </summary>
        static Logging()
        {
            if (Directory.Exists(@"C:\DALTATROUpdate\Log"))
            {
                // The trailing backslash matters: ClearOldLogs_Impl strips strPfad.Length
                // characters from each full file name, so the path must end in a separator.
                GLOBAL_pfad = @"C:\DALTATROUpdate\Log\";
            }
            else
            {
                GLOBAL_pfad = GetTempPath();
            }
            // A non-zero console handle means the process has a console window attached.
            // Without kernel32 (Mono on Linux) the call throws; then there is no console window.
            try
            {
                if (GetConsoleWindow() != IntPtr.Zero)
                {
                    _bConsoleAvailable = true;
                }
            }
            catch (Exception) { }
            _bConsoleAvailable = _bConsoleAvailable;
        }

		#region Eigenschaften

        private static String GetTempPath()
        {
            // Ends in a backslash so both Path.Combine and the prefix stripping in
            // ClearOldLogs_Impl treat it as a folder, e.g. "...\Temp\COUP\".
            return Path.Combine(Path.GetTempPath(), @"COUP\");
        }

		/// <summary>
        /// Der Pfad zur logdatei.
        /// </summary>
        public static String GLOBAL_Pfad
        {
            get { return Logging.GLOBAL_pfad; }
        }

        /// <summary>
        /// Dateiname der aktuellen Logdatei.
        /// </summary>
        public static String GLOBAL_LogNameToday
        {
            get { return LogName(DateTime.Today); }
        }

        /// <summary>
        /// Prefix von Logdateinamen.
        /// </summary>
        public static String GLOBAL_DateiPrefix
        {
            get { return GLOBAL_dateiPrefix; }
        }

        /// <summary>
        /// Dateiendung von Logdateinamen.
        /// </summary>
        public static String GLOBAL_DateiEndung
        {
            get { return GLOBAL_dateiEndung; }
        }

		#endregion

		#region Methoden

        /// <summary>
        /// Startet das Log. Ggf. wird das Logfile angelegt. Auch wird ggf. versucht alte Logdateien zu löschen.
        /// </summary>
        /// <returns>Gibt TRUE wenn erfolgreich, sonst gibt FALSE.</returns>
        public static Boolean Start()
        {
            // Logging starten
            Boolean success = OeffneLog();
            if (success == false)
            {
                return false;
            }

            // Alle veralteten Logs löschen
            LoescheLogs();

            // Erfolgreich
            return true;
        }

        /// <summary>
        /// Oeffnet Datei zum Schreiben.
        /// </summary>
        private static Boolean OeffneLog()
        {
            // Ordner anlegen
            try
            {
                if (!Directory.Exists(GLOBAL_pfad))
                {
                    Directory.CreateDirectory(GLOBAL_pfad);
                }
            }
            catch
            {
                // If the folder cannot be created, fall back to the temp folder; it is not created
                // here, so opening there can still fail.
                GLOBAL_pfad = GetTempPath();
            }

            // Datei anlegen ggf. mit Hilfsappendix
            Boolean succ = false;
            Int32 hilfszaehler = 0;
            // Taken after the folder fallback so the name uses the final GLOBAL_pfad.
            String dateiname = GLOBAL_LogNameToday;
            do
            {
                try
                {
                    // Datei anlegen (append, write, deny-write)
                    try
                    {
                        // Append keeps earlier entries of the same day; FileShare.Read lets
                        // viewers read but makes a second writer get a sharing violation.
                        GLOBAL_logDatei = File.Open(dateiname, FileMode.Append, FileAccess.Write, FileShare.Read);
                    }
                    catch (UnauthorizedAccessException uaex)
                    {
                        // Retry once in the temp folder with a fresh name; if access is denied
                        // there too, the rethrow is not an IOException and escapes Start.
                        if (GLOBAL_pfad != GetTempPath())
                        {
                            GLOBAL_pfad = GetTempPath();
                            dateiname = GLOBAL_LogNameToday;
                            hilfszaehler = 0;
                            continue;
                        }
                        throw uaex;
                    }
                    // Erfolgreich
                    succ = true;
                }
                catch (IOException file_ioex)
                {
                    // Only a sharing violation leads to a numbered name, e.g.
                    // DALTATRO2Couponing20240105_1.log, then _2 and so on; any other IO error stops
                    // Start with false.
                    if (Marshal.GetHRForException(file_ioex) == -2147024864)         // ERROR_SHARING_VIOLATION
                    {
                        // Fehler: Logdatei wird von anderem Programm schon verwendet: neuen Dateinamen generieren und erneut versuchen         
                        ++hilfszaehler;
                        dateiname = LogName(DateTime.Today, hilfszaehler);
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            while (succ == false);

            // erste Zeile schreiben
            lock (o_lck)
            {
                // A new StreamWriter wraps the shared FileStream for every write and is flushed
                // but not disposed, because disposing it would close the stream.
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
                {
                    StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                    sw.WriteLine(LogZeile("Meldung", GLOBAL_ProgrammName + " gestartet (PID=" + Process.GetCurrentProcess().Id + ")"));
                    try
                    {
                        // GetEntryAssembly can be null in hosted processes; the catch keeps that
                        // from failing Start.
                        Assembly asm = Assembly.GetEntryAssembly();
                        sw.WriteLine(LogZeile("Version", FileVersionInfo.GetVersionInfo(asm.Location).FileVersion));
                        sw.WriteLine(LogZeile("CommandLine", Environment.CommandLine));
                    }
                    catch { }   // not important
                    sw.Flush();
                }
            }

            return true;
        }

        /// <summary>
        /// Löschen der alten Logdateien.
        /// </summary>
        private static void LoescheLogs()
        {
            LoescheLogs(GLOBAL_pfad, GLOBAL_DateiPrefix, GLOBAL_DateiEndung);
        }

        public static void LoescheLogs(string strPfad, string strDateiPrefix,string strDateiEndung)
        {
            try
            {
                // ggf alte logs löschen
                StringBuilder sb = new StringBuilder();

                // start
                lock (o_lck)
                {
                    if (Logging.GLOBAL_logDatei != null && Logging.GLOBAL_logDatei.CanWrite)
                    {
                        StreamWriter sw = new StreamWriter(Logging.GLOBAL_logDatei);
                        sw.WriteLine(LogZeile("Meldung", "Lösche alte Logfiles..."));
                        sw.Flush();
                    }
                }
                // Deleting files runs outside the lock so other threads can keep logging; the
                // result lines are gathered in sb and written in one block afterwards.
                ClearOldLogs_Impl(sb, strPfad, strDateiPrefix, strDateiEndung);   // läuft potentiell lange, daher OUTSIDE lock!
                lock (o_lck)
                {
                    if (Logging.GLOBAL_logDatei != null && Logging.GLOBAL_logDatei.CanWrite)
                    {
                        StreamWriter sw = new StreamWriter(Logging.GLOBAL_logDatei);
                        sw.Write(sb);
                        sw.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Fehler ignorieren
                Logging.WriteError(ex);
            }
        }

        /// <summary>
        /// Implementierung
        /// </summary>
        public static void ClearOldLogs_Impl(StringBuilder sb, String strPfad, String strDateiPrefix, String strDateiEndung)
        {
            // Precondition: strPfad must end with a separator, otherwise cand keeps a leading
            // backslash and no prefix matches.
            foreach (String dateiname in Directory.GetFiles(strPfad))
            {
                // Datei löschen, wenn veraltet
                String cand = dateiname.Substring(strPfad.Length);      // Pfad subtrahieren
                if (cand.StartsWith(strDateiPrefix) && cand.EndsWith(strDateiEndung))
                {
                    // Datum auslesen
                    String datum = cand.Substring(strDateiPrefix.Length, cand.Length - strDateiPrefix.Length - strDateiEndung.Length);
                    
                    // DIPS
                    Boolean alt_gefunden = (datum.Length == 8);

                    // DIPS2
                    Boolean neu_gefunden = (datum.Length > 8) && datum.Contains("_");

                    // IFW
                    Boolean ifw_gefunden = (datum.Length >= 11) && datum.StartsWith("-");

                    // Three name shapes are recognized after the prefix: exactly 8 characters
                    // yyyyMMdd, yyyyMMdd_n with an instance suffix, and -yyyy-MM-dd.
                    if (alt_gefunden || neu_gefunden || ifw_gefunden)
                    {
                        Boolean gueltig = false;
                        // Placeholder date far in the future; it is only used when parsing
                        // succeeds and overwrites it.
                        DateTime dt = DateTime.MaxValue.AddYears(-1);
                        if (alt_gefunden || neu_gefunden)
                            gueltig = DateTime.TryParse(datum.Substring(6, 2) + "." + datum.Substring(4, 2) + "." + datum.Substring(0, 4), out dt);     // format yyyyMMdd
                        else if (ifw_gefunden)
                            gueltig = DateTime.TryParse(datum.Substring(9, 2) + "." + datum.Substring(6, 2) + "." + datum.Substring(1, 4), out dt);     // format -yyyy-MM-dd
                        if (gueltig)
                        {
                            // A file is deleted once its date plus 30 days lies before today, e.g.
                            // a file dated the 1st of a month is removed from the 1st of the next
                            // month after 30 days have passed.
                            if (dt.AddDays(KEEP_LOG_DURATION_DAYS).CompareTo(DateTime.Today) < 0)
                            {
                                // löschen
                                try
                                {
                                    File.Delete(dateiname);
                                }
                                catch (Exception ex)
                                {
                                    // Fehler ignorieren
                                    Logging.WriteError(ex);
                                }

                                // message
                                lock (o_lck)
                                {
                                    // The success line is added even when File.Delete threw; the
                                    // failure is logged separately by WriteError.
                                    sb.AppendLine(LogZeile("Meldung", String.Format("Veraltete Logdatei '{0}' erfolgreich gelöscht.", dateiname)));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Schreibt eine Zeile in die Logdatei (Meldung).
        /// </summary>
        public static void WriteMessage(String typ, String fehler)
        {
			lock (o_lck)
			{
				if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
				{
					StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
					sw.WriteLine(LogZeile(typ, fehler));
					sw.Flush();
				}
			}
        }

        /// <summary>
        /// Schreibt eine Zeile in die Logdatei.
        /// </summary>
        public static void TryWriteMessage(String typ, String fehler)
        {
            // Try variants swallow every exception so callers in error paths cannot be thrown out
            // of them.
            try
            {
                WriteMessage(typ, fehler);
            }
            catch { }
        }

        /// <summary>
        /// Schreibt eine Zeile in die Logdatei (Fehlermeldung).
        /// </summary>
        public static void WriteError(String fehler)
        {
			lock (o_lck)
			{
				if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
				{
					StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
					sw.WriteLine(LogZeile("Fehlermeldung", fehler));
					sw.Flush();
				}
			}
        }

        /// <summary>
        /// Schreibt eine Zeile in die Logdatei.
        /// </summary>
        public static void TryWriteError(String fehler)
        {
            try
            {
                WriteError(fehler);
            }
            catch { }
        }

        /// <summary>
        /// Schreibt eine Exception in die Logdatei.
        /// </summary>
        public static void WriteError(Exception e)
        {
			lock (o_lck)
			{
				if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
				{
					StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
					sw.Write(GetExceptionText(e));
					sw.Flush();
				}
			}
        }

        /// <summary>
        /// Schreibt eine Exception in die Logdatei.
        /// </summary>
        public static void TryWriteError(Exception e)
        {
            try
            {
                WriteError(e);
            }
            catch { }
        }

        /// <summary>
        /// Exception Text abrufen
        /// </summary>
        public static String GetExceptionText(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(LogZeile("Exception][Message", e.Message));
            // Exact type check: subclasses of SoapException get no detail lines. Detail lines
            // are only written when a detail element is present.
            if (e.GetType() == typeof(SoapException) && ((SoapException)e).Detail != null) // spezielle behandlung
            {
                sb.AppendLine(LogZeile("Exception][Detail][Text", ((SoapException)e).Detail.InnerText));
                sb.AppendLine(LogZeile("Exception][Detail][XML", ((SoapException)e).Detail.InnerXml));
            }
            // The stack trace starts on a new line so its multiline text lines up below the
            // header.
            sb.AppendLine(LogZeile("Exception][StackTrace", "\r\n" + e.StackTrace));

            Exception inner = e.InnerException;
            // Walks the whole InnerException chain, writing message and stack trace for each
            // level.
            while (inner != null)
            {
                sb.AppendLine(LogZeile("Exception][InnerException][Message", inner.Message));
                sb.AppendLine(LogZeile("Exception][InnerException][StackTrace", inner.StackTrace));
                inner = inner.InnerException;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Logging beenden.
        /// </summary>
        public static void Close()
        {
			lock (o_lck)
			{
				if (GLOBAL_logDatei != null)
				{
					// Letzte Zeile schreiben
                    StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                    sw.WriteLine(LogZeile("Meldung", GLOBAL_ProgrammName + " beendet (PID=" + Process.GetCurrentProcess().Id +
                        ", MEM=" + Process.GetCurrentProcess().WorkingSet64 + ")"));

					// Closing the writer closes the underlying stream too; the field is then set
					// to null so later writes are skipped until Start runs again.
					sw.Close();
					GLOBAL_logDatei.Close(); GLOBAL_logDatei = null;
				}
			}
        }

        /// <summary>
        /// Logging beenden.
        /// </summary>
        public static void TryClose()
        {
            try
            {
                Close();
            }
            catch { }
        }

        /// <summary>
        /// Schreibt eine zeitgestempelte mit Thread-Id versehene Logzeile mit den verfügbaren Informationen.
        /// </summary>
		private static String LogZeile(String typ, String text)
        {
            // Zeile aufbauen
            DateTime dt = DateTime.Now;
			// Format example: "[14:03:07.125][12][Meldung]: text"; the date is left out because
			// each file covers one day.
			String line = "[" + dt.ToString("HH:mm:ss.fff") + "][" + Thread.CurrentThread.ManagedThreadId + "][" + typ + "]: " + text;

			// Ergebnis
			return line;
        }

        /// <summary>
        /// Liefert Dateinamen eines log nach bestimmtem Tag
        /// </summary>
        private static String LogName(DateTime tag, Int32 instance = 0)
        {
            // Example: 5 January 2024 with instance 2 gives DALTATRO2Couponing20240105_2.log;
            // instance 0 adds no suffix, matching the 8-character form deleted above.
            return Path.Combine(GLOBAL_pfad, GLOBAL_dateiPrefix + tag.Year + tag.Month.ToString().PadLeft(2, '0') + tag.Day.ToString().PadLeft(2, '0') + (instance > 0 ? "_" + instance : "") + GLOBAL_dateiEndung);
        }
		#endregion
	}
}
