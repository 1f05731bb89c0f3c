using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SelsaVio
{
    /// <summary>
    /// Verbindung zu einer Freigabe (UNC) ohne Laufwerksbuchstaben über mpr.dll; wirft bei Fehlern.
    /// </summary>
    public class NetworkDrive
    {
        /// <summary>
        /// Sequential layout with Unicode strings, to match the Win32 NETRESOURCE structure; the
        /// field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NETRESOURCE
        {
            public int dwScope, dwType, dwDisplayType, dwUsage;
            public string lpLocalName, lpRemoteName, lpComment, lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string lpName, int dwFlags, bool fForce);

        private const int RESOURCETYPE_DISK = 1;
        private const int CONNECT_INTERACTIVE = 0x08;
        private const int CONNECT_PROMPT = 0x10;

        public string ShareName { get; set; }
        public bool PromptForCredentials { get; set; }
        public bool Force { get; set; }

        public void MapDrive(string sUser, string sPassword)
        {
            // No local name is set, so the share is connected without a drive letter. All other
            // fields stay zero.
            NETRESOURCE nr = new NETRESOURCE() { dwType = RESOURCETYPE_DISK, lpRemoteName = ShareName };
            // An empty user or password becomes null, which makes Windows use the current
            // credentials.
            int iRes = WNetAddConnection2(ref nr, String.IsNullOrEmpty(sPassword) ? null : sPassword,
                String.IsNullOrEmpty(sUser) ? null : sUser, PromptForCredentials ? CONNECT_INTERACTIVE | CONNECT_PROMPT : 0);
            // A nonzero return is a Win32 error code, for example for a wrong password or an
            // unknown share.
            if (iRes != 0)
                throw new Win32Exception(iRes);
        }

        public void UnMapDrive()
        {
            // With Force set, the connection is closed even while files on it are still open.
            int iRes = WNetCancelConnection2(ShareName, 0, Force);
            if (iRes != 0)
                throw new Win32Exception(iRes);
        }
    }
}
