/*
 * Runs a database backup through the external SelsaVio.exe in the install directory. It first
 * calls the program with /start and waits for it, pausing two seconds if the exit code says the
 * service was started. It then calls it with /forcebackup and maps that exit code to a message
 * box. Both runs block the calling thread until the process ends, and only the success code
 * returns true.
 */
using System.Diagnostics;
using System.Threading;
using System.Windows;
using SelviLia;
using AIT2CouponingData;
using System;

namespace WelneVio
{
    public static class SQLHelper
    {
        public static bool DoBackup(Window currentWindow)
        {
            // The CursorManager stays in place for the whole run and is disposed on every return
            // and after any exception.
            using (new CursorManager(currentWindow, true))
            {
                try
                {
                    var fileName = Fixwerte.GetInstallDirectory() + "\\SelsaVio.exe";

                    var startProcess = new Process() { StartInfo = { FileName = fileName, Arguments = "/start", CreateNoWindow = true, UseShellExecute= false } };
                    startProcess.Start();
                    startProcess.WaitForExit();

                    // Any other exit code from /start skips the pause and still goes on to the
                    // backup, so a failed start shows only through the backup's exit code.
                    if (startProcess.ExitCode == DAL.Consts.EXITCODE_SERVICE_STARTED)
                    { 
                        System.Threading.Thread.Sleep(2000);
                    }

                    var backupProcess = new Process() { StartInfo = { FileName = fileName, Arguments = "/forcebackup", CreateNoWindow = true, UseShellExecute= false } };
                    backupProcess.Start();
                    backupProcess.WaitForExit();

                    var processExitCode = backupProcess.ExitCode;
                    

                    if (processExitCode == DAL.Consts.EXITCODE_DBBACKUP_SUCCESS)
                    {                        
                        TMessageBox.Show("Die Sicherung wurde erfolgreich abgeschlossen!", "Gutschein Clearing");
                        return true;
                    }
                    else if (processExitCode == DAL.Consts.EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE)
                    {
                        TMessageBox.ShowError("Fehler beim Kontaktieren des Dienstes. Bitte wenden Sie sich an den Kundendienst!", "Gutschein Clearing");
                        return false;
                    }
                    else if (processExitCode == DAL.Consts.EXITCODE_DBBACKUP_ERROR_BACKUP)
                    {
                        TMessageBox.ShowError("Fehler beim Erstellen des Backups. Bitte wenden Sie sich an den Kundendienst!", "Gutschein Clearing");
                        return false;
                    }
                    else
                    {
                        // Exit codes that match none of the three known constants land here and
                        // also return false.
                        TMessageBox.ShowError("Unbekannter Fehler beim Backup. Bitte wenden Sie sich an den Kundendienst!", "Gutschein Clearing");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Failures to start a process, such as a missing executable, end here; the
                    // exception goes into the message box and false is returned.
                    TMessageBox.ShowError("Fehler beim Starten der Sicherung. Bitte wenden Sie sich an den Kundendienst.\r\n", e, "Gutschein Clearing");
                    return false;
                }
            }
        }
    }
}
