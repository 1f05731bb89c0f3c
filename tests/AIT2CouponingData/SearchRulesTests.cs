using System;
using System.Linq;
using System.Text.RegularExpressions;
using AIT2CouponingData;
using Xunit;

namespace Tests.AIT2CouponingData
{
    public class SearchRulesTests
    {
        // Felder einer Aktion: Bezeichnung, Beschreibung, Abwickler; Begriffe ohne "!" wie FilterGroupSortBase.FilterStringAccess
        private static bool Suche(string such)
        {
            // Groups[2] is the term without its "!" marker. Quotes are stripped so a quoted phrase
            // is searched as one substring.
            var teile = DataHelper.SplitSearchString(such).Cast<Match>().Select(n => n.Groups[2].Value.Replace("\"", "")).ToArray();
            return DataHelper.ContainsAll(such.Trim(),
                "Vitamin Kur".ContainsI(teile),
                "Herbstaktion 2024".ContainsI(teile),
                "Pharma Nord".ContainsI(teile));
        }

        [Theory]
        [InlineData("vitamin", true)]             // ein Begriff, Groß/Klein egal
        [InlineData("kur herbst nord", true)]     // jeder Begriff in irgendeinem Feld
        [InlineData("vitamin sued", false)]       // ein Begriff fehlt
        [InlineData("vitamin !herbst", false)]    // ausgeschlossener Begriff kommt vor
        [InlineData("vitamin !winter", true)]     // ausgeschlossener Begriff kommt nicht vor
        [InlineData("", true)]
        public void ContainsAllMitAusschluss(string such, bool erwartet)
        {
            Assert.Equal(erwartet, Suche(such));
        }

        [Fact]
        public void SplitSearchStringHaeltAnfuehrungszeichenZusammen()
        {
            var ms = DataHelper.SplitSearchString("!\"Pharma Nord\" kur");
            // Groups[1] holds the "!" exclusion marker. Groups[2] keeps the quotes and the space
            // inside them.
            Assert.Equal("!", ms[0].Groups[1].Value);
            Assert.Equal("\"Pharma Nord\"", ms[0].Groups[2].Value);
            Assert.Equal("kur", ms[1].Groups[2].Value);
        }

        [Theory]
        [InlineData("PZN 12-34", 1234)]
        [InlineData("Beleg", -1)]
        [InlineData("", -1)]
        [InlineData(null, -1)]
        public void ExtractNumber(string text, int erwartet)
        {
            // Digits are joined across separators, so "PZN 12-34" gives 1234. No digits, empty or
            // null give -1.
            Assert.Equal(erwartet, text.ExtractNumber());
        }

        [Theory]
        [InlineData("10.0.0.2", "10.0.0.10", -1)]
        [InlineData("192.168.1.1", "10.0.0.1", 1)]
        [InlineData("10.0.0.1", "10.0.0.1", 0)]
        [InlineData("10.0.1", "10.0.0.1", 0)]    // keine vier Teile: gleich
        [InlineData(null, "10.0.0.1", 0)]        // eine Adresse fehlt
        public void IPCompare(string x, string y, int erwartet)
        {
            Assert.Equal(erwartet, Math.Sign(DataHelper.IPCompare(x, y)));
        }

        [Theory]
        [InlineData("9", "10", -1)]
        [InlineData("", "", 0)]
        [InlineData("x", "1", -1)]               // nicht lesbar: immer kleiner
        public void CompareInt64Strings(string x, string y, int erwartet)
        {
            // An unreadable value sorts below a number.
            Assert.Equal(erwartet, Math.Sign(DataHelper.CompareInt64Strings(x, y)));
        }

        [Fact]
        public void CompareDecimalUndDatumStrings()
        {
            Assert.Equal(-1, Math.Sign(DataHelper.CompareDecimalStrings("9", "10")));
            // Unlike the Int64 comparison, an unreadable decimal compares equal.
            Assert.Equal(0, DataHelper.CompareDecimalStrings("x", "10"));
            Assert.Equal(1, Math.Sign(DataHelper.CompareDateTimeStrings("2024-02-01", "2024-01-31")));
            // A null date sorts before any date.
            Assert.Equal(-1, DataHelper.CompareDateTimeNullAble(null, DateTime.Today));
            Assert.Equal(1, DataHelper.CompareDateTimeNullAble(DateTime.Today, null));
        }

        [Theory]
        [InlineData("Beleg 2", "Beleg 10", -1)]
        [InlineData("A10b", "A10a", 1)]
        [InlineData("abc", "abcd", -1)]
        [InlineData(null, "a", -1)]
        public void NaturalCompare(string x, string y, int erwartet)
        {
            // Null sorts before a string, and a prefix sorts before its longer string.
            Assert.Equal(erwartet, Math.Sign(NaturalComparer.Compare(x, y)));
        }
    }
}
