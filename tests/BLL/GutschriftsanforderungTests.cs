using System;
using System.Text;
using BLL.WebBO;
using DAL;
using Tests.WebDAL;
using Xunit;

namespace Tests.BLL
{
    /// <summary>
    /// Übertragung per Web: GutschriftsanforderungBO über den WebDAL-Client gegen einen Dienst auf localhost.
    /// </summary>
    [Collection("Fixwerte.Parameter")]
    public class GutschriftsanforderungTests
    {
        const string FAULT = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>Anforderung abgelehnt</faultstring></soap:Fault></soap:Body></soap:Envelope>";
        const string OK = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body /></soap:Envelope>";

        /// <summary>
        /// auth receives the Authorization header and anfrage the request body seen by the local
        /// service.
        /// </summary>
        static bool Sende(int status, string antwort, out string meldung, out string auth, out string anfrage)
        {
            var beleg = new Beleg { BelegNummer = 105, Flag = 2, Datum = new DateTime(2026, 11, 30), Summe = 12.5m, VerrechnungTyp = 5,
                Abwickler = new Unternehmen { UnternehmenNr = 1, Grosshandelskennung = "GH42" } };
            beleg.Position.Add(new Position { PositionsNummer = 1, PZN = "1111111", Menge = 2, Verrechnungswert = 10m, Coupon = new Coupon { CouponNr = 7 } });
            beleg.Position.Add(new Position { PositionsNummer = 2, PZN = "3333333", Menge = 1, Verrechnungswert = 2.5m });

            // Out parameters cannot be used inside the lambda, so the message goes through this
            // local.
            string m = null;
            bool erfolg = LoopbackService.Call("/upload/coupon/", status, antwort, url =>
            {
                // The parameters are set inside the callback because the URL exists only once the
                // local service is running.
                global::AIT2CouponingData.Fixwerte.Parameter = new Parameter { WebserviceURL = url, WebserviceIDF = "1234567", WebserviceUser = "apo", WebservicePassword = "geheim" };
                return GutschriftsanforderungBO.Uebertrage(beleg, out m);
            }, out auth, out anfrage);
            meldung = m;
            return erfolg;
        }

        [Fact]
        public void Uebertrage_SendetAnforderungMitPositionenUndBasicAnmeldung()
        {
            Assert.True(Sende(200, OK, out string meldung, out string auth, out string anfrage), meldung);
            // Basic authentication: Base64 of "user:password" in UTF-8.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("apo:geheim")), auth);
            Assert.Contains("<CouponCreditRequest", anfrage);
            Assert.Contains("<CustomerId>1234567</CustomerId>", anfrage);
            // The request number is "K" followed by the receipt number 105.
            Assert.Contains("<CreditRequestNumber>K105</CreditRequestNumber>", anfrage);
            Assert.Contains("<WholesalerId>GH42</WholesalerId>", anfrage);
            Assert.Contains("<CouponNumber>7</CouponNumber><PZN>1111111</PZN><Quantity>2</Quantity><Value>10</Value>", anfrage);
            // Decimals are written with a period, as in 2.5.
            Assert.Contains("<PZN>3333333</PZN><Quantity>1</Quantity><Value>2.5</Value>", anfrage);
        }

        [Theory]
        [InlineData(500, FAULT, "Anforderung abgelehnt")]
        [InlineData(500, "Interner Fehler", "")]
        public void Uebertrage_FehlerDesDienstesGibtFalseMitText(int status, string antwort, string text)
        {
            Assert.False(Sende(status, antwort, out string meldung, out _, out _));
            // A SOAP fault passes its faultstring into the message. A body that is not SOAP still
            // yields a non-empty message.
            Assert.Contains(text, meldung);
            Assert.NotEqual("", meldung);
        }
    }
}
