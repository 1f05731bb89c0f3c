using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WebDAL;
using Xunit;

namespace Tests.WebDAL
{
    public class SAPConnectionTests
    {
        [Theory]
        [InlineData(200, true)]
        [InlineData(401, false)]
        public void Test_FragtLieferuebersichtMitBasicAnmeldung(int status, bool erreichbar)
        {
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            string url = "http://localhost:" + ((IPEndPoint)frei.LocalEndpoint).Port + "/query/deliverylist/";
            frei.Stop();
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                string auth = null, anfrage = null;
                Task t = Task.Run(() =>
                {
                    HttpListenerContext ctx = server.GetContext();
                    auth = ctx.Request.Headers["Authorization"];
                    anfrage = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/xml";
                    byte[] b = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><DeliveryOverviewResponse xmlns=\"urn:sap:deliveryoverview\" /></soap:Body></soap:Envelope>");
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                });
                using (SAPConnection conn = new SAPConnection())
                {
                    conn.Init("1234567", "apo", "geheim", url);
                    Tuple<bool, string> test = conn.Test();
                    t.Wait(5000);
                    Assert.Equal(erreichbar, test.Item1);
                }
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("apo:geheim")), auth);
                Assert.Contains("<CustomerId>1234567</CustomerId>", anfrage);
            }
        }
    }
}
