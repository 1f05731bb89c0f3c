/*
 * Serves the files of one zip archive over HTTP on localhost so a hosting form can show them, and
 * stops itself after five minutes without requests. InitServer must run first: it binds an
 * HttpListener to a random port, opens the archive with ZipInManager, and starts a 30-second
 * timer. Each request arrives asynchronously in ListenerCallback, which queues the next accept,
 * maps the URL path to a zip entry and writes its bytes back. _lastActivity is shared by the
 * callback and the timer; when the timer finds it stale, it closes the listener and sets IsRunning
 * false, which signals HasEndedEvent and asks the form to close.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Timers;

namespace QuasaLix
{
    public class Server
    {
        ZipInManager _ZipManager;
        public System.Timers.Timer _inActivityTimer;
        QuasaLixForm _mainForm = null;
        string _strZIPFilename = null;
        HttpListener _Listener = null;

        /// <summary>
        /// Created unset in the constructor and set when IsRunning becomes false, so another thread
        /// can wait for the server to stop.
        /// </summary>
        public ManualResetEvent HasEndedEvent { get; private set; }

        /// <summary>
        /// Of the two values, the request handler reads only _BaseDirectory, and only to build the
        /// path it writes to the log; response bytes come from the zip.
        /// </summary>
        public void SetHtml(string html, string baseDirectory)
        {
            _Html = html;
            _BaseDirectory = baseDirectory;
        }

        string _Html = String.Empty;
        string _BaseDirectory = String.Empty;

        /// <summary>
        /// Refreshed by every request callback and compared by the idle timer; it starts at
        /// construction time, so the idle window counts from then until the first request.
        /// </summary>
        DateTime _lastActivity = DateTime.Now;
        /// <summary>
        /// Stays -1 until InitServer binds a port, and IsRunning reports false while it is -1.
        /// </summary>
        int _Port = -1;
        /// <summary>
        /// InitServer sets 14 when the listener cannot start and 13 when the archive cannot be
        /// opened; otherwise it stays -1.
        /// </summary>
        public int ExitCode = -1;

        /// <summary>
        /// The timer thread writes this flag while other threads read it; volatile makes each read
        /// see the latest write.
        /// </summary>
        volatile bool _isRunning = true;

        public Server(QuasaLixForm mainForm, string strZIPFilename)
        {
            _mainForm = mainForm;
            _strZIPFilename = strZIPFilename;

            HasEndedEvent = new ManualResetEvent(false);
        }

        public string GetURL(string suffix = null, int port = -1)
        {
            // -1 means the bound port, which is itself -1 before InitServer succeeds.
            if (port == -1)
                port = _Port;

            string result = $"http://localhost:{port}/";
            if (!String.IsNullOrEmpty(suffix))
            {
                if (suffix.StartsWith("/"))
                    result += suffix.Substring(1);
                else
                    result += suffix;
            }

            return result;
        }

        /// <summary>
        /// Binds the listener, opens the zip and starts the idle timer, in that order. A failure in
        /// either of the first two steps sets ExitCode and rethrows the error wrapped in
        /// ApplicationException.
        /// </summary>
        public void InitServer()
        {
            try
            {
                Random rdm = new Random();
                //testing, try different port-numbers and check, if they are available
                var triedPorts = new List<int>();
                HttpListener newListener;
                int port = -1;
                // A repeated random port is skipped without being counted, so the loop ends after
                // ten distinct ports. If all ten fail with error 32, the loop falls through with
                // _Port still -1 and no exception.
                while (triedPorts.Count < 10)// 49152–65535	Dynamic, private or ephemeral ports
                {
                    newListener = new HttpListener();

                    // Random.Next excludes the upper bound, so candidates lie in 49252..65434,
                    // inside the dynamic range noted above.
                    port = rdm.Next(49252, 65435);

                    if (!triedPorts.Contains(port))
                    {
                        triedPorts.Add(port);
                        newListener.Prefixes.Add(this.GetURL(null, port));
                        try
                        {
                            newListener.Start();
                        }
                        catch (HttpListenerException e)
                        {
                            // Only this error code moves on to the next port; any other listener
                            // error leaves the search and reaches the outer catch.
                            if (e.ErrorCode == 32)
                            { // Error Code 32: Port in der Zugriffsliste nicht vorhanden
                                continue;
                            } // Ansonsten müssen wir den Fehler weitergeben
                            throw;
                        }

                        // The first accept is queued only after Start succeeds, and the port and
                        // listener fields are set only for that started listener.
                        newListener.BeginGetContext(new AsyncCallback(ListenerCallback), null);
                        this._Port = port;
                        this._Listener = newListener;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                this.ExitCode = 14;
                if (_Listener != null)
                    _Listener.Close();
                throw new ApplicationException("Failed to start HttpListener", e);
            }

            try
            {
                _ZipManager = new QuasaLix.ZipInManager(_strZIPFilename, "[NOCONTENTS]");
            }
            catch (Exception e)
            {
                this.ExitCode = 13;
                _Listener.Close();
                throw new ApplicationException("Failed to open Zip", e);
            }

            // The timer checks for idleness every 30 s, so the server stops between 5 and 5.5
            // minutes after the last request.
            _inActivityTimer = new System.Timers.Timer(30000);
            _inActivityTimer.Elapsed += _inActivityTimer_Elapsed;
            _inActivityTimer.AutoReset = true; // wiederholen
            _inActivityTimer.Start();
        }

        public bool IsRunning
        {
            // Returns false until a port is bound, even though _isRunning starts true.
            get
            {
                // WICHTIG: wenn der Port -1 ist, muss auch IsRuning false sein, /n#tzt nix!

                return (this._isRunning == true && this._Port != -1);

            }
            set
            {
                // Setting false signals HasEndedEvent and asks the form to close; setting true
                // changes only the flag.
                this._isRunning = value;
                if (this._isRunning == false)
                {
                    this.HasEndedEvent.Set();
                    if (this._mainForm != null)
                        this._mainForm.InvokeClose();
                }
            }
        }

        /// <summary>
        /// Example: with the last request at 10:00:00, a tick at 10:04:50 does nothing; the first
        /// tick after 10:05:00 closes the listener, stops the timer and sets IsRunning false.
        /// </summary>
        private void _inActivityTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this._lastActivity < DateTime.Now.AddMinutes(-5))
            {
                this._Listener.Close();
                _inActivityTimer.Stop();
                this.IsRunning = false;

            }
        }


        /// <summary>
        /// Handles one request per call. It queues the next BeginGetContext before calling
        /// EndGetContext, so another request can be accepted while this one is served. Once the
        /// listener is closed, it returns without queueing another accept, which ends the accept
        /// chain.
        /// </summary>
        public void ListenerCallback(IAsyncResult ar)
        {
            this._lastActivity = DateTime.Now;
            if (!this._Listener.IsListening)
                return;
            this._Listener.BeginGetContext(new AsyncCallback(ListenerCallback), null);

            var context = this._Listener.EndGetContext(ar);
            var request = context.Request;
            var response = context.Response;

            if (this._mainForm != null && this._mainForm.QuasaLixApp != null)
                this._mainForm.QuasaLixApp.LogInformation($"SERVER: {_BaseDirectory} " + request.Url);

            // Paßt für IE im WebBrowser-Control; cache für alle anderen
            response.AddHeader("Cache-Control", "no-cache");
            response.AddHeader("x-frame-options", "SAMEORIGIN");

            try
            {
                string strRequestLocalPath = request.Url.LocalPath;
                // A bare "/" is served as index.html.
                if (strRequestLocalPath == "/")
                {
                    strRequestLocalPath = "/index.html";
                }

                // This keep-alive endpoint is answered without touching the zip, and its optional
                // "content" query value is stored as LastContentURL. Like every request, it has
                // already refreshed _lastActivity, which keeps the idle timer from firing.
                if (strRequestLocalPath == "/clientisalive.html")
                {
                    string contentParam = request.QueryString["content"];
                    if (null != contentParam && this._mainForm != null && this._mainForm.QuasaLixApp != null)
                    {
                        this._mainForm.QuasaLixApp.LastContentURL = contentParam;
                    }
                    ReturnString(response, "200 OK", System.Net.HttpStatusCode.OK, "OK");
                    return;
                }

                // strFullpath is used only in log messages; the response body is looked up in the
                // zip below.
                string strFullpath = System.IO.Path.Combine(this._BaseDirectory, strRequestLocalPath.Substring(1));

                if (this._mainForm != null && this._mainForm.QuasaLixApp != null)
                    this._mainForm.QuasaLixApp.LogInformation($"--FILE: {strFullpath}");

                // Entries are matched case-insensitively by lowering the path and trimming leading
                // slashes; for example, "/CSS/Site.css" becomes "css/site.css" and matches an
                // entry named "css/Site.css".
                var strPath = strRequestLocalPath.ToLower(). TrimStart(new char[] { '/' });

                // A linear search over all entries on each request; if two names differ only in
                // case, the first one wins.
                var fileInfo = this._ZipManager.ContainingFiles.FirstOrDefault(n => n.FullnameLowercase == strPath);

                if (null == fileInfo)
                {
                    ReturnString(response, "404 Not Found", System.Net.HttpStatusCode.NotFound, "Not found!");
                    return;
                }

                byte[] bContent = null;
                try
                {
                    // The constructor preloads Content only for names ending in "[NOCONTENTS]", so
                    // the bytes are read from the archive here.
                    bContent = this._ZipManager.GetFileContent(fileInfo);
                }
                catch (Exception e)
                {
                    if (this._mainForm != null && this._mainForm.QuasaLixApp != null)
                        this._mainForm.QuasaLixApp.LogException("Server: Error reading file '" + strFullpath + "'", e);

                    // A read failure is answered with a 500 here and the method returns, so the
                    // outer catches are not reached.
                    response.StatusCode = 500;
                    response.StatusDescription = "" + response.StatusCode + " Internal Server Error";
                    response.ContentType = "text/html";
                    response.ContentEncoding = System.Text.Encoding.UTF8;
                    byte[] bBody = System.Text.Encoding.UTF8.GetBytes("<html><body>500 Internal Server Error</body></html>");

                    response.Close(bBody, true);

                    return;
                }

                // The MIME type comes from the lowercased extension of the request path; an
                // extension not listed gets application/octet-stream.
                switch (Path.GetExtension(strRequestLocalPath).ToLowerInvariant())
                {
                    case ".gif":
                        response.ContentType = "image/gif";
                        break;
                    case ".jpg":
                    case ".jpeg":
                        response.ContentType = "image/jpeg";
                        break;
                    case ".tiff":
                        response.ContentType = "image/tiff";
                        break;
                    case ".png":
                        response.ContentType = "image/png";
                        break;
                    case ".svg":
                        response.ContentType = "image/svg+xml";
                        break;
                    case ".pdf":
                        response.ContentType = "application/pdf";
                        break;
                    case ".zip":
                        response.ContentType = "application/zip";
                        break;
                    case ".htm":
                    case ".html":
                        response.ContentType = "text/html";
                        break;
                    case ".txt":
                        response.ContentType = "text/plain";
                        break;
                    case ".xml":
                        response.ContentType = "text/xml";
                        break;
                    case ".css":
                        response.ContentType = "text/css";
                        break;
                    default:
                        response.ContentType = "application/octet-stream";
                        break;
                }

                const int chunkSize = 64 * 1024;
                // Bodies over 64 KiB are sent chunked, gzip-compressed when the client accepts it,
                // and written in 64 KiB slices; smaller bodies are sent uncompressed in one Close
                // call. For example, an uncompressed 150000-byte body is written as 65536, 65536
                // and 18928 bytes.
                if (bContent.Length > chunkSize)
                {
                    response.SendChunked = true;

                    var acceptEncoding = request.Headers["Accept-Encoding"];
                    if (acceptEncoding != null && acceptEncoding.Contains("gzip"))
                    {
                        using (var compressed = new System.IO.MemoryStream())
                        {
                            // With leaveOpen true, disposing the GZipStream flushes the compressed
                            // data without closing the MemoryStream, which ToArray then reads.
                            using (var gz = new System.IO.Compression.GZipStream(compressed, System.IO.Compression.CompressionMode.Compress, true))
                            {
                                gz.Write(bContent, 0, bContent.Length);
                            }

                            bContent = compressed.ToArray();
                        }

                        // The header is added only when the body was actually replaced by its
                        // compressed form.
                        response.AddHeader("Content-Encoding", "gzip");
                    }

                    response.ContentLength64 = bContent.Length;
                    for (int offset = 0; offset < bContent.Length; offset += chunkSize)
                    {
                        response.OutputStream.Write(bContent, offset, Math.Min(bContent.Length - offset, chunkSize));
                    }

                    response.Close();
                }
                else
                {
                    response.Close(bContent, true);
                }
            }
            catch (ObjectDisposedException)
            {
                //shit happens
            }
            catch (InvalidOperationException)
            {
                //shit happens
            }
            catch (Exception e)
            {
                // ObjectDisposedException and InvalidOperationException above end the request
                // silently, without Abort. Here a client reset, identified by native code 1229, is
                // ignored as well, and any other error is logged and the connection aborted.
                bool connReset = false;
                if (e is System.Net.HttpListenerException)
                {
                    // connection reset by client
                    // Occurs on IE6 (though not IE8).
                    connReset = (e as System.Net.HttpListenerException).NativeErrorCode == 1229;
                }
                if (!connReset)
                {
                    if (this._mainForm != null && this._mainForm.QuasaLixApp != null)
                        this._mainForm.QuasaLixApp.LogException("Server: Unexpected exception. Aborting", e);

                    response.Abort();
                }
            }
        }

        /// <summary>
        /// Sends a small HTML page and closes the response. The status text joins the enum name and
        /// the description; for example, HttpStatusCode.NotFound with "Not found!" gives "NotFound
        /// Not found!", and responseText "404 Not Found" gives the body
        /// "&lt;html&gt;&lt;body&gt;404 Not Found&lt;/body&gt;&lt;/html&gt;".
        /// </summary>
        static void ReturnString(HttpListenerResponse response, string responseText, HttpStatusCode statusCode, string statusDescription)
        {
            response.StatusCode = (int)statusCode;
            response.StatusDescription = "" + statusCode + " " + statusDescription;
            response.ContentType = "text/html";
            response.ContentEncoding = System.Text.Encoding.UTF8;

            var bBody = System.Text.Encoding.UTF8.GetBytes("<html><body>" + responseText + "</body></html>");

            response.Close(bBody, true);
        }
    }
}
