using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace BLL.BOs
{
    /// <summary>
    /// Texte für die Druckausgabe (ListenBO). Rechtsbündige Texte enden am angegebenen x-Punkt.
    /// </summary>
    public static class R
    {
        /// <summary>
        /// All print texts use de-DE, whatever the culture of the machine.
        /// </summary>
        public static readonly CultureInfo Ci = new CultureInfo("de-DE");

        private static readonly FontFamily Schrift = new FontFamily("Tahoma");

        public static FormattedText GetText(string text, bool bold, bool rightAligned, double size = 10, Brush brush = null, bool italic = false, bool underline = false)
        {
            Typeface tf = new Typeface(Schrift, italic ? FontStyles.Italic : FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            // A null text prints as empty, and a null brush falls back to black.
            FormattedText ft = new FormattedText(text ?? "", Ci, FlowDirection.LeftToRight, tf, size, brush ?? Brushes.Black);
            if (rightAligned)
                ft.TextAlignment = TextAlignment.Right;
            if (underline)
                ft.SetTextDecorations(TextDecorations.Underline);
            return ft;
        }

        /// <summary>
        /// Beschriftungs-Varianten: 1 = fett, sonst normal.
        /// </summary>
        public static FormattedText GetText2(string text, int variante, bool rightAligned, double size)
        {
            // Every variante other than 1 gives normal weight. The colour is always black and the
            // text never italic or underlined.
            return GetText(text, variante == 1, rightAligned, size);
        }
    }
}
