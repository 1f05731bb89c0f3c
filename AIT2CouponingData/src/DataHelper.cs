using System;
using System.Linq;

namespace AIT2CouponingData
{
    public static class DataHelper
    {
        /// <summary>
        /// Joins every digit found anywhere in the text, so "A1-2b3" gives 123 and "-5" gives 5.
        /// Returns -1 for null or empty text, for text without digits, and for too many digits to
        /// fit an int. Char.IsNumber also accepts non-ASCII numerals, which make TryParse fail and
        /// so return -1.
        /// </summary>
        public static int ExtractNumber(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return -1;
            int result = -1;
            string f = "";
            foreach(char c in text)
            {
                if (Char.IsNumber(c))
                    f = f + c;
            }
            if (Int32.TryParse(f, out result))
                return result;
            else
                return -1;
        }

        /// <summary>
        /// Matches[a][b] says whether field a contains search term b. A term prefixed with "!" must
        /// appear in no field, and every other term must appear in at least one field. Each
        /// Matches[a] may not be longer than the term count. With no fields and at least one term,
        /// the result is false.
        /// </summary>
        public static bool ContainsAll(string SearchString, params bool[][] Matches)
        {
            System.Text.RegularExpressions.MatchCollection ms = SplitSearchString(SearchString);
            if (ms.Count == 0)
                return true;

            bool[] isMandatory = new bool[ms.Count];
            for (int a = 0; a < isMandatory.Length; a++)
            {
                isMandatory[a] = ms[a].Groups[1].Value == "!";
            }

            //init
            short[,] table = new short[Matches.Length, isMandatory.Length];
            for (int a = 0; a < Matches.Length; a++)
            {
                for (int b = 0; b < Matches[a].Length; b++)
                {
                    table[a, b] = 0;
                    if (Matches[a][b])
                    {
                        if (isMandatory[b])
                        {
                            //contains && mandatory-> sure fail
                            table[a, b] = -1;
                            // Once a field contains an excluded term, the result is already false,
                            // so the rest of this row can stay 0.
                            break;
                        }
                        //contains && optional -> sure true
                        table[a, b] = 1;
                    }
                    else if (isMandatory[b])
                    {
                        //contains not && mandatory-> sure true
                        table[a, b] = 1;
                    }
                }
            }

            short[] minResult = new short[isMandatory.Length];
            short[] maxResult = new short[isMandatory.Length];
            for (int b = 0; b < isMandatory.Length; b++)
            {
                minResult[b] = 5;
                maxResult[b] = -5;
                for (int a = 0; a < Matches.Length; a++)
                {
                    minResult[b] = Math.Min(minResult[b], table[a, b]);
                    maxResult[b] = Math.Max(maxResult[b], table[a, b]);
                }
            }

            // A -1 in any column means some field contains an excluded term.
            if (minResult.Count(n => n == -1) > 0)
                return false;

            // The sum reaches the term count only when every column has a 1, i.e. each wanted term
            // was found and each excluded term was missing.
            if (maxResult.Sum<short>(n => n) == isMandatory.Length)
                return true;

            return false;
        }

        /// <summary>
        /// Kombiniert zwei array und sind sie jeweils beide true -> true. Alle übrigen Fälle -> false
        /// </summary>
        public static bool[] AndArray(bool[] array1, bool[] array2)
        {
            if (array1.Length != array2.Length)
                throw new ArgumentException("Beide Arrays müssen gleich lang sein.");
            bool[] ret = new bool[array1.Length];
            for (int a = 0; a < ret.Length; a++)
            {
                ret[a] = array1[a] && array2[a];
            }
            return ret;
        }

        public static bool[] OrArray(bool[] array1, bool[] array2)
        {
            if (array1.Length != array2.Length)
                throw new ArgumentException("Beide Arrays müssen gleich lang sein.");
            bool[] ret = new bool[array1.Length];
            for (int a = 0; a < ret.Length; a++)
            {
                ret[a] = array1[a] || array2[a];
            }
            return ret;
        }

        public static System.Text.RegularExpressions.MatchCollection SplitSearchString(string SearchString)
        {
            // A term is either a run of characters with no quote and no space, or a quoted string,
            // optionally led by "!" in group 1, and always followed by exactly one space. Group 2
            // keeps the quotes, so !"a b" c yields "a b" (excluded) and c.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"(!)?([^\" + "\"" + @"\ ]*|" + "\"" + @"[^\" + "\"" + @"]*" +"\"" + @")(\ ){1}", System.Text.RegularExpressions.RegexOptions.Singleline);
            // The appended space lets the last term match. Consecutive spaces yield empty terms,
            // and so does an empty search string.
            return r.Matches(SearchString + " ");
        }

        public static int CompareDecimalStrings(string s1, string s2)
        {
            decimal v;
            decimal w;

            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return 0;

            // Parsing uses the current culture. If either side cannot be parsed, the values count
            // as equal (0).
            if (decimal.TryParse(s1, out v) && decimal.TryParse(s2, out w))
                return v.CompareTo(w);

            return 0;
        }

        public static int CompareDateTimeStrings(string s1, string s2)
        {
            DateTime v;
            DateTime w;

            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return 0;

            // Parsing uses the current culture. If either side cannot be parsed, the values count
            // as equal (0).
            if (DateTime.TryParse(s1, out v) && DateTime.TryParse(s2, out w))
                return v.CompareTo(w);

            return 0;
        }

        public static int CompareDateTimeNullAble(DateTime? dt1, DateTime? dt2)
        {
            //wenn beide null, = gleich
            if (!dt1.HasValue && !dt2.HasValue)
                return 0;

            //wenn 1 null, aber anderer nicht, dann hat der andere, der werte hat, den höheren wert
            if (!dt1.HasValue)
                return -1;
            if (!dt2.HasValue)
                return 1;

            //ansonsten so vergleichen wie es ist
            return dt1.Value.CompareTo(dt2.Value);
        }

        public static int CompareInt64Strings(string s1, string s2)
        {
            long v;
            long w;

            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return 0;

            // Unlike the decimal and date variants, this returns -1 when either side is unparsable
            // or only one side is empty, whichever argument that is.
            if (long.TryParse(s1, out v) && long.TryParse(s2, out w))
                return v.CompareTo(w);

            return -1;
        }

        public static int IPCompare(string x, string y)
        {
            if (string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y))
                return 0;

            int res = 0;
            string[] xs = (x ?? "").Split('.');
            string[] ys = (y ?? "").Split('.');
            if (xs.Length == 4 && ys.Length == 4)
            {
                bool allEqual = true;
                for (int a = 0; a < 4; a++)
                {
                    // The first differing part decides. An unparsable part yields -1 through
                    // CompareInt64Strings.
                    int r = DataHelper.CompareInt64Strings(xs[a], ys[a]);
                    if (r != 0)
                    {
                        res = r;
                        allEqual = false;
                        break;
                    }
                }
                if (allEqual)
                    res = 0;
            }
            return res;
        }

        public static bool[] ContainsI(this string source, string[] contains)
        {
            if (contains == null || contains.Length == 0)
            {
                // With no terms the result is a single true, not one entry per term.
                return new bool[] { true };
            }
            else
            {
                bool[] results = new bool[contains.Length];
                // A null source leaves every entry false.
                if (source != null)
                {
                    for (int a = 0; a < contains.Length; a++)
                    {
                        // Ordinal, case-insensitive substring test. A null term makes IndexOf
                        // throw.
                        results[a] = source.IndexOf(contains[a], StringComparison.OrdinalIgnoreCase) != -1;
                    }
                }
                return results;
            }
        }

        public static bool[] EqualsInvariantI(this string source, string[] contains)
        {
            if (contains == null || contains.Length == 0)
            {
                return new bool[] { true };
            }
            else
            {
                bool[] results = new bool[contains.Length];
                if (source != null)
                    for (int a = 0; a < contains.Length; a++)
                    {
                        // Whole-value comparison that ignores case under the current culture. It
                        // is not a substring test.
                        results[a] = string.Compare(contains[a], source, true) == 0;
                    }

                return results;
            }
        }

        public static bool[] ContainsI_MinLength(this string source, string[] contains, bool[] minLengthOK)
        {
            if (contains == null || contains.Length == 0)
            {
                return new bool[] { true };
            }
            else
            {
                bool[] results = new bool[contains.Length];
                if (source != null)
                {
                    for (int a = 0; a < contains.Length; a++)
                    {
                        // minLengthOK must have at least as many entries as contains. A false
                        // entry forces false for that term whatever the source holds.
                        results[a] = minLengthOK[a] && source.IndexOf(contains[a], StringComparison.OrdinalIgnoreCase) != -1;
                    }
                }
                return results;
            }
        }
    }
}
