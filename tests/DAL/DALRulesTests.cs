using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Services.Protocols;
using DAL;
using Xunit;

namespace Tests.DAL
{
    public class DALRulesTests
    {
        [Fact]
        public void FilterCouponsForSyncDropsExpiredAndExcludedStatesSortedByName()
        {
            DateTime heute = DateTime.Now.Date;
            var lst = new List<Coupon>
            {
                new Coupon { Bezeichnung = "C", Bis = heute, ExportStatus = 0 },
                new Coupon { Bezeichnung = "A", Bis = heute.AddDays(-1), BisKulanz = heute.AddDays(3), ExportStatus = 1 },
                new Coupon { Bezeichnung = "B", Bis = heute.AddDays(-1), ExportStatus = 0 },
                new Coupon { Bezeichnung = "D", Bis = heute.AddDays(9), ExportStatus = 17 },
            };
            // The arguments are the excluded export states, so D (17) is dropped even though it is
            // still valid. C ends today and counts as valid. A is past Bis but within BisKulanz. B
            // is past Bis with no grace date. The result is sorted by Bezeichnung.
            var res = AnyConnectionHelper.FilterCouponsForSync(lst, 15, 16, 17, 18);
            Assert.Equal(new[] { "A", "C" }, res.Select(n => n.Bezeichnung));
        }

        [Theory]
        [InlineData("12345", "0012345")]
        [InlineData("0001234567", "1234567")]
        [InlineData("12345678", "12345678")]
        [InlineData(null, "")]
        public void PadPZN(string pzn, string erwartet)
        {
            Assert.Equal(erwartet, Coupon.PadPZN(pzn));
        }

        [Theory]
        [InlineData("12345", "0012345", true)]
        [InlineData("01234567", "1234567", true)]
        [InlineData("1234567", "1234568", false)]
        public void ComparePZN(string a, string b, bool gleich)
        {
            Assert.Equal(gleich, Coupon.ComparePZN(a, b));
        }

        [Theory]
        [InlineData("Kennwort 123!")]
        [InlineData("äöü")]
        public void MiniCryptRoundTrip(string text)
        {
            string enc = MiniCrypt.EncodeString(text);
            // Each input character becomes two output characters, so "äöü" encodes to 6.
            Assert.Equal(2 * text.Length, enc.Length);
            Assert.NotEqual(text, enc);
            Assert.Equal(text, MiniCrypt.DecodeString(enc));
        }

        [Fact]
        public void MiniCryptRejectsUnicode()
        {
            // The euro sign is outside what EncodeString accepts. Assert.Throws requires exactly
            // System.Exception, not a subclass.
            Assert.Throws<Exception>(() => MiniCrypt.EncodeString("5 €"));
        }

        [Fact]
        public void CodeToUpperOfCouponCodeWithoutCodeIsNull()
        {
            Assert.Null(new CouponCode().CodeToUpper());
        }

        [Fact]
        public void ExceptionTextOfSoapFaultWithoutDetail()
        {
            // A SOAP fault with no Detail element must still yield its message text.
            Assert.Contains("Anforderung abgelehnt", Logging.GetExceptionText(new SoapException("Anforderung abgelehnt", SoapException.ServerFaultCode)));
        }

        /// <summary>
        /// Bindings hören über INotifyPropertyChanged; die generierten Setter melden über EntityObject.
        /// </summary>
        [Fact]
        public void BelegUndPositionMeldenGeaenderteSpaltenAnBindungen()
        {
            var beleg = new Beleg();
            var namen = new List<string>();
            ((INotifyPropertyChanged)beleg).PropertyChanged += (s, e) => namen.Add(e.PropertyName);
            beleg.Summe = 12.5m;
            Assert.Contains("Summe", namen);

            var pos = new Position { Verrechnungspreis = 5m };
            // Clearing drops the Beleg notifications, so only Position changes are checked next.
            namen.Clear();
            ((INotifyPropertyChanged)pos).PropertyChanged += (s, e) => namen.Add(e.PropertyName);
            pos.PZN = "1234567";
            pos.Menge2 = 2m;
            Assert.Contains("PZN", namen);
            Assert.Contains("Menge2", namen);
        }
    }
}
