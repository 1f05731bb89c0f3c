using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SelsaVio
{
    /// <summary>
    /// Arbeitet bis Dispose unter einem anderen Benutzer (Domäne "." = lokal), z.B. für die
    /// Sicherungsstrecke.
    /// </summary>
    public class Impersonator : IDisposable
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private WindowsImpersonationContext _context;

        /// <summary>
        /// Logs on with an interactive logon and impersonates at once. A failed logon throws
        /// Win32Exception with the Windows error code and leaves nothing to undo.
        /// </summary>
        public Impersonator(string sUser, string sDomain, string sPassword)
        {
            IntPtr hToken;
            if (!LogonUser(sUser, sDomain, sPassword, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out hToken))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                _context = new WindowsIdentity(hToken).Impersonate();
            }
            finally
            {
                // WindowsIdentity works on its own duplicate of the token, so the logon handle is
                // closed here whether or not Impersonate succeeded.
                CloseHandle(hToken);
            }
        }

        /// <summary>
        /// Undo returns the thread to its own identity. Clearing the field makes a second Dispose
        /// do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_context != null)
            {
                _context.Undo();
                _context = null;
            }
        }
    }
}
