/*
 * Runs the framework's ngen.exe once per listed file to install or uninstall native images for
 * assemblies next to the entry executable. In sync mode each run is awaited and its exit code is
 * collected for an optional message box. Otherwise each process is only started.
 */
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;

namespace BLL
{
    public static class NGenHelper
    {
        /// <summary>
        /// Each file name is joined to the entry assembly's directory and quoted, so a path with
        /// spaces passes as one argument. Example: two synchronous runs that both exit with 0
        /// produce the text "0 0 ".
        /// </summary>
        public static void DoNGen(List<string> lstFiles, bool install, bool sync, bool withMessageBox)
        {
            string ngen = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            StringBuilder sbOut = new StringBuilder();
            string sCumulatedResults = "";
            foreach (string f in lstFiles)
            {
                using (Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = ngen;
                    p.StartInfo.Arguments = (install ? "install" : "uninstall") + " \"" + Path.Combine(dir, f) + "\"";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    if (sync)
                    {
                        p.StartInfo.RedirectStandardOutput = true;
                        p.Start();
                        // Reading stdout to its end keeps the child from blocking on a full pipe
                        // while the exit is awaited afterwards.
                        while (!p.StandardOutput.EndOfStream)
                        {
                            sbOut.AppendLine(p.StandardOutput.ReadLine());
                        }
                        p.WaitForExit();
                        sCumulatedResults = sCumulatedResults + p.ExitCode.ToString() + " ";
                    }
                    else
                    {
                        // Leaving the using block disposes only the Process object; the started
                        // ngen keeps running and is not awaited.
                        p.Start();
                    }
                }
            }
            if (withMessageBox) MessageBox.Show(sCumulatedResults);
        }
    }
}
