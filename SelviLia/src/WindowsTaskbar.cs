/*
 * Sets the explicit AppUserModelID of the current process through shell32, which Windows uses to
 * group taskbar buttons; versions below 6.1 (Windows 7) lack the function and are skipped.
 */
using System;
using System.Runtime.InteropServices;


namespace SelviLia
{
    public class WindowsTaskbar
    {
        private const string Shell32 = "shell32.dll";

        [DllImport(Shell32, EntryPoint = "SetCurrentProcessExplicitAppUserModelID")]
        private static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        public static void SetAppUserModelID(string AppID)
        {
            if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 1))
                SetCurrentProcessExplicitAppUserModelID(AppID);
        }
    }
}
