using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace SelsaVio
{
    /// <summary>
    /// Einstellungen des installierten Dienstes und seine Ereignisquelle.
    /// </summary>
    public static class SVCInstaller
    {
        /// <summary>
        /// Startart Automatisch; hängt vom SQL-Server-Dienst ab, wenn es ihn auf diesem Rechner gibt.
        /// </summary>
        public static void SetStartupTypeAndDependencies()
        {
            bool bSQL = ServiceController.GetServices().Any(n => n.ServiceName == Consts.SQLSERVER_SERVICE_NAME);
            using (Process proc = new Process())
            {
                proc.StartInfo.FileName = "sc.exe";
                proc.StartInfo.Arguments = "config " + Consts.SERVICE_NAME + " start= auto" + (bSQL ? " depend= " + Consts.SQLSERVER_SERVICE_NAME : "");
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.Start();
                proc.WaitForExit();
                if (proc.ExitCode != 0)
                    throw new Exception("sc " + proc.StartInfo.Arguments + " endete mit " + proc.ExitCode);
            }
        }

        /// <summary>
        /// true, wenn die Ereignisquelle neu angelegt wurde; false, wenn es sie schon gab.
        /// </summary>
        public static bool RegisterEventlogSource()
        {
            if (EventLog.SourceExists(Consts.EventLogSourceOwn))
                return false;
            EventLog.CreateEventSource(Consts.EventLogSourceOwn, "Application");
            return true;
        }
    }

    /// <summary>
    /// Installer für /install und /uninstall (ManagedInstallerClass): Konto LocalSystem bei
    /// /LOCAL=TRUE, sonst der Benutzer aus /username und /password.
    /// </summary>
    [RunInstaller(true)]
    public class SVCProjectInstaller : Installer
    {
        private ServiceProcessInstaller _processInstaller = new ServiceProcessInstaller();

        public SVCProjectInstaller()
        {
            Installers.Add(_processInstaller);
            Installers.Add(new ServiceInstaller()
            {
                ServiceName = Consts.SERVICE_NAME,
                DisplayName = Consts.DISPLAYNAME,
                Description = Consts.SERVICEDESCRIPTION,
                StartType = ServiceStartMode.Automatic
            });
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            if (String.Equals(Context.Parameters["LOCAL"], "TRUE", StringComparison.OrdinalIgnoreCase))
                _processInstaller.Account = ServiceAccount.LocalSystem;
            else
            {
                _processInstaller.Account = ServiceAccount.User;
                _processInstaller.Username = Context.Parameters["username"];
                _processInstaller.Password = Context.Parameters["password"];
            }
            base.OnBeforeInstall(savedState);
        }
    }
}
