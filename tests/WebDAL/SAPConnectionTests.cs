using System;
using System.Text;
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
            // Both statuses get the same SOAP body, so only the status code decides Item1.
            Tuple<bool, string> test = LoopbackService.Call("/query/deliverylist/", status,
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><DeliveryOverviewResponse xmlns=\"urn:sap:deliveryoverview\" /></soap:Body></soap:Envelope>",
                url =>
                {
                    using (SAPConnection conn = new SAPConnection())
                    {
                        conn.Init("1234567", "apo", "geheim", url);
                        return conn.Test();
                    }
                }, out string auth, out string anfrage);
            Assert.Equal(erreichbar, test.Item1);
            // The listener answers only one request, so the header must be sent on the first
            // request, before any 401 challenge.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("apo:geheim")), auth);
            Assert.Contains("<CustomerId>1234567</CustomerId>", anfrage);
        }
    }
}
