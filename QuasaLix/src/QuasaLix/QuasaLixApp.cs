using System;
using System.IO;

namespace QuasaLix
{
    /// <summary>
    /// Die Optionen des Aufrufs und das Log des Hilfe-Servers; die Logdatei heißt
    /// &lt;log&gt;yyyyMMdd.log, damit das Hauptprogramm alte Logs mit dem Präfix aufräumt.
    /// </summary>
    public class QuasaLixApp
    {
        public string Zip;
        public string Url;
        public string Log;

        /// <summary>
        /// Die zuletzt im Browser angezeigte Seite, gemeldet über clientisalive.html?content=.
        /// </summary>
        public string LastContentURL { get; set; }

        object _lck = new object();

        string LogDatei
        {
            get { return Log + DateTime.Now.ToString("yyyyMMdd") + ".log"; }
        }

        public void LogInformation(string text)
        {
            Schreibe("Info", text);
        }

        public void LogException(string text, Exception e)
        {
            Schreibe("Fehler", text + Environment.NewLine + e);
        }

        /// <summary>
        /// Die Serveraufrufe kommen aus mehreren Threads, ein zweiter Hilfe-Prozess kann dieselbe
        /// Datei schreiben; wie beim Logging im DAL bricht ein Schreibfehler nichts ab.
        /// </summary>
        void Schreibe(string typ, string text)
        {
            lock (_lck)
            {
                try
                {
                    using (var sw = new StreamWriter(new FileStream(LogDatei, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                        sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + typ + ": " + text);
                }
                catch { }
            }
        }
    }
}
