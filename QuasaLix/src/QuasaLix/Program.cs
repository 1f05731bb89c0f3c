using System;
using System.Windows.Forms;
using Mono.Options;

namespace QuasaLix
{
    static class Program
    {
        /// <summary>
        /// Aufruf: QuasaLix.exe /zip="&lt;Handbuch&gt;.zip" /url="&lt;Seite&gt;" /log="&lt;Pfad&gt;\AIT2COUPHilfe".
        /// Exitcodes: 0 Fenster geschlossen, 13 ZIP nicht lesbar, 14 kein Port/Listener.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            var app = new QuasaLixApp();
            var rest = new OptionSet {
                { "zip=", v => app.Zip = v },
                { "url=", v => app.Url = v },
                { "log=", v => app.Log = v },
            }.Parse(args);

            app.LogInformation("Start: zip=" + app.Zip + " url=" + app.Url);
            if (rest.Count > 0)
                app.LogInformation("Unbekannte Argumente: " + String.Join(" ", rest));

            Application.EnableVisualStyles();
            var form = new QuasaLixForm { QuasaLixApp = app };
            var server = new Server(form, app.Zip);

            try
            {
                server.InitServer();
            }
            catch (Exception e)
            {
                app.LogException("Server nicht gestartet, Exitcode " + server.ExitCode, e);
                return server.ExitCode;
            }

            // Nehmen alle zehn Ports den Listener nicht an, wirft InitServer nicht, der Port bleibt -1.
            if (!server.IsRunning)
            {
                app.LogInformation("Kein freier Port, Exitcode 14");
                return 14;
            }

            app.LogInformation("Server: " + server.GetURL());
            form.ShowURL(server.GetURL(app.Url));
            Application.Run(form);
            app.LogInformation("Ende");
            return 0;
        }
    }
}
