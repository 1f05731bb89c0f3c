using System.Windows.Forms;

namespace WebDAL
{
    /// <summary>
    /// WebBrowser, der meldet, wenn die Seite per JavaScript window.close() aufruft oder die linke Maustaste gedrückt wird.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        private const int WM_PARENTNOTIFY = 0x0210;
        private const int WM_DESTROY = 0x0002;
        private const int WM_LBUTTONDOWN = 0x0201;

        public delegate void WindowCloseJSEvent();
        public event WindowCloseJSEvent WindowCloseJS;

        public delegate void LeftButtonDownEvent();
        public event LeftButtonDownEvent LeftButtonDown;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PARENTNOTIFY && !DesignMode)
            {
                // Das niederwertige Wort von wParam nennt die Nachricht des Kindfensters.
                int msg = (int)((long)m.WParam & 0xFFFF);
                if (msg == WM_DESTROY && WindowCloseJS != null)
                {
                    WindowCloseJS();
                }
                else if (msg == WM_LBUTTONDOWN && LeftButtonDown != null)
                {
                    LeftButtonDown();
                }
            }
            base.WndProc(ref m);
        }
    }
}
