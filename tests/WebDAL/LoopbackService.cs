using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.WebDAL
{
    /// <summary>
    /// Ein Web-Dienst auf localhost für eine Anfrage: merkt sich Authorization-Header und Inhalt und antwortet mit status/antwort.
    /// </summary>
    static class LoopbackService
    {
        public static T Call<T>(string pfad, int status, string antwort, Func<string, T> aufruf, out string auth, out string anfrage)
        {
            // Port 0 lets the OS pick a free port; the listener is stopped at once so HttpListener
            // can bind that port.
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            string url = "http://localhost:" + ((IPEndPoint)frei.LocalEndpoint).Port + pfad;
            frei.Stop();
            using (HttpListener server = new HttpListener())
            {
                // HttpListener prefixes must end with a slash, so pfad has to end in "/".
                server.Prefixes.Add(url);
                server.Start();
                string a = null, q = null;
                // GetContext blocks, so the single request is served on a task while aufruf runs
                // on the calling thread.
                Task t = Task.Run(() =>
                {
                    HttpListenerContext ctx = server.GetContext();
                    a = ctx.Request.Headers["Authorization"];
                    q = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "text/xml";
                    byte[] b = Encoding.UTF8.GetBytes(antwort);
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                });
                T result = aufruf(url);
                // If no request arrives within 5 s, auth and anfrage stay null.
                t.Wait(5000);
                auth = a;
                anfrage = q;
                return result;
            }
        }
    }
}
