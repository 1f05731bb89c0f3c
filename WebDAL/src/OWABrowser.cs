/*
 * Hosts an embedded browser that opens the URL taken from EWSManagerInstance, fills a login form
 * with its username and password, and presses the sign-in control. Load wires the handlers and
 * starts a polling thread that clicks the Yes button of any window captioned "Webbrowser" until
 * FormClosed clears _formOpen. DocumentCompleted drives the login: it attaches the page Unload
 * handler once, skips prefetch.aspx pages, fills credentials on the first page with a known form,
 * and 2.5 seconds later finds and clicks an "Anmelden" element on the UI thread. Unload closes the
 * form after a mouse click unless F5 began the reload. EWSManagerInstance must be set before Load
 * runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WebDAL
{
    public partial class OWABrowser : Form
    {
        private const uint WM_ACTIVATE = 0x0006;
        private const uint BM_CLICK = 0x00F5;
        /// <summary>
        /// Set to 1 by the browser's LeftButtonDown event and never reset, so after the first click
        /// every unload not caused by F5 closes the form.
        /// </summary>
        private int _leftButtonDown = 0;
        private IntPtr WA_ACTIVE = new IntPtr(1);

        private const int WM_PARENTNOTIFY = 0x0210;
        private const int WM_DESTROY = 0x0002;
        /// <summary>
        /// Holds 1 while an F5 press is pending; Window_Unload reads and then clears it so a
        /// refresh does not close the form.
        /// </summary>
        private int _F5 = 0;
        /// <summary>
        /// Each counter is compared to zero before it is incremented, so the guarded block runs at
        /// most once per form.
        /// </summary>
        private int nDone_SetUserAndPwd=0;
        private int nDone_DocumentCompleted=0;
        /// <summary>
        /// Keeps the Unload handler from being attached more than once; only the first completed
        /// document's window receives it.
        /// </summary>
        private bool bSetEvent = false;

        private int lgnCount = 0;
        private int lgnCount2 = 0;

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string lclassName, string windowTitle);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public EWSManager EWSManagerInstance
        {
            get;
            set;
        }

        public OWABrowser()
        {
            InitializeComponent();
            Load += new EventHandler(OWABrowser_Load);
        }

        /// <summary>
        /// Read by the polling thread without locking and cleared by FormClosed, which ends that
        /// thread's loop.
        /// </summary>
        bool _formOpen = true;
        private void OWABrowser_Load(object sender, EventArgs e)
        {
            PreviewKeyDown += new PreviewKeyDownEventHandler(OWABrowser_PreviewKeyDown);
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);

            webBrowser.Navigate(EWSManagerInstance.PreparedURL,false);

            webBrowser.WindowCloseJS += new ExtendedWebBrowser.WindowCloseJSEvent(webBrowser_WindowCloseJS);
            webBrowser.LeftButtonDown += new ExtendedWebBrowser.LeftButtonDownEvent(webBrowser_LeftButtonDown);

            // IsBackground is not set, so this foreground thread keeps the process alive until the
            // form closes and the loop sees _formOpen as false.
            System.Threading.Thread messageBoxThread = new System.Threading.Thread(CheckMessageBox);
            messageBoxThread.Start();

            this.FormClosed += new FormClosedEventHandler(OWABrowser_FormClosed);
        }

        void OWABrowser_FormClosed(object sender, FormClosedEventArgs e)
        {
            _formOpen = false;
        }
        private void CheckMessageBox()
        {
            while (_formOpen)
            {
                IntPtr w = FindWindowByCaption(new IntPtr(0x8002), "Webbrowser");

                if (w != IntPtr.Zero)
                {
                    // The lookups try German and English Yes captions with and without the
                    // ampersand mnemonic; the first match wins and later lookups are skipped.
                    IntPtr b = IntPtr.Zero;
                    if (b == IntPtr.Zero)
                    {
                        b = FindWindowEx(w, IntPtr.Zero, "Button", "&Ja");
                    }

                    if (b == IntPtr.Zero)
                    {
                        b = FindWindowEx(w, IntPtr.Zero, "Button", "Ja");
                    }
                    if (b == IntPtr.Zero)
                    {
                        b = FindWindowEx(w, IntPtr.Zero, "Button", "&Yes");
                    }

                    if (b == IntPtr.Zero)
                    {
                        b = FindWindowEx(w, IntPtr.Zero, "Button", "Yes");
                    }

                    if (b != IntPtr.Zero)
                    {
                        // The button is activated first and then sent a click message.
                        SendMessage(b, WM_ACTIVATE, WA_ACTIVE, IntPtr.Zero);
                        SendMessage(b, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                    }
                }
                // Polls about 20 times a second.
                System.Threading.Thread.Sleep(50);
            }
        }

        private void webBrowser_LeftButtonDown()
        {
            _leftButtonDown = 1;
        }

        private void webBrowser_WindowCloseJS()
        {
            Close();
        }

        private void Window_Unload(object sender, HtmlElementEventArgs e)
        {
            // Example: after F5, _F5 is 1, so the form stays open and the reset below re-arms the
            // check for the next unload.
            if (_F5 == 0 && _leftButtonDown == 1)
            {
                Close();
            }
            _F5 = 0;
        }

        private void OWABrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                _F5 = 1;
            }
        }

        /// <summary>
        /// Returns true only on the first call that finds a known form; the counter grows only when
        /// a form is found. The login/passwd layout focuses each field before setting its
        /// InnerText.
        /// </summary>
        private bool setUserAndPwd()
        {
            if (webBrowser.Document.GetElementById("username") != null && webBrowser.Document.GetElementById("password") != null)
            {
                if (nDone_SetUserAndPwd++ == 0)
                {
                    webBrowser.Document.GetElementById("username").InnerText = EWSManagerInstance.GetUsername();

                    webBrowser.Document.GetElementById("password").InnerText = EWSManagerInstance.GetPassword();
                    return true;
                }
            }
            else if (webBrowser.Document.GetElementById("login") != null && webBrowser.Document.GetElementById("passwd") != null)
            {
                if (nDone_SetUserAndPwd++ == 0)
                {
                    webBrowser.Document.GetElementById("login").Focus();
                    webBrowser.Document.GetElementById("login").InnerText = EWSManagerInstance.GetUsername();
                    webBrowser.Document.GetElementById("passwd").Focus();
                    webBrowser.Document.GetElementById("passwd").InnerText = EWSManagerInstance.GetPassword();

                    return true;
                }
            }
            return false;
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (!bSetEvent)
            {
                webBrowser.Document.Window.Unload += new HtmlElementEventHandler(Window_Unload);
                bSetEvent = true;
            }

            // Prefetch pages neither fill nor click, but they can still be the document that
            // receives the Unload handler above.
            if (e.Url.ToString().EndsWith("prefetch.aspx"))
            {
                return;
            }

            // When no known form is present, the method returns and the next DocumentCompleted
            // tries again, because setUserAndPwd has not yet consumed its single run.
            if (nDone_DocumentCompleted==0)
            {
                if (setUserAndPwd())
                {
                    nDone_DocumentCompleted++;
                }
                else
                {
                    return;
                }
                // The wait runs off the UI thread so the page can keep loading, and Invoke brings
                // the DOM access back to the UI thread that owns the browser control.
                new System.Threading.Thread(delegate()
                {
                    System.Threading.Thread.Sleep(2500);
                    Invoke(new Action(() =>
                    {
                        HtmlElementCollection elems = webBrowser.Document.GetElementsByTagName("input");

                        HtmlElement enabledButton = null;

                        // The first input whose value is "Anmelden" is taken; only if none exists
                        // are span elements with that text searched.
                        foreach (HtmlElement elem in elems)
                        {
                            string sVal = elem.GetAttribute("value");
                            if (sVal == "Anmelden")
                            {
                                enabledButton = elem;
                                break;
                            }
                        }

                        if (enabledButton == null)
                        {
                            HtmlElementCollection spans = webBrowser.Document.GetElementsByTagName("span");
                            foreach (HtmlElement elem in spans)
                            {
                                string sVal = elem.InnerText;
                                if (sVal == "Anmelden")
                                {
                                    enabledButton = elem;
                                    break;
                                }
                            }
                        }

                        if (enabledButton != null)
                        {
                            buttonAutoClick(enabledButton);
                        }
                    }));
                }).Start();
            }
        }

        /// <summary>
        /// lgnCount allows one click for the life of the form, even if this method is reached
        /// again.
        /// </summary>
        private void buttonAutoClick(HtmlElement wanted)
        {
            if (lgnCount++ == 0)
            {
                wanted.Focus();
                wanted.InvokeMember("Click");
            }
        }

        private void buttonAutoClick2(HtmlElement wanted)
        {
            if (lgnCount2++ == 0)
            {
                wanted.Focus();
                wanted.InvokeMember("Click");
            }
        }
    }
}
