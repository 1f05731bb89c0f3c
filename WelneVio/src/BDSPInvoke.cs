using System;
using System.Runtime.InteropServices;

namespace WelneVio
{
    /// <summary>user32-Aufrufe zum Verschieben des Hauptfensters über den eigenen Titelbereich.</summary>
    public static class BDSPInvoke
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
    }
}
