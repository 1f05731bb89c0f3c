using System.Linq;
using System.Windows.Controls;

namespace SelviLia
{
    /// <summary>
    /// Eingabefeld für eine PZN (Artikelnummer); SAP-Artikelnummern werden auf ihre Ziffern gebracht.
    /// </summary>
    public class ArtikelPZNEingabe : UserControl
    {
        private readonly TTextBox _Text = new TTextBox();

        public ArtikelPZNEingabe()
        {
            Content = _Text;
        }

        public string PZN
        {
            get { return ReplaceSAPPZN(_Text.Text); }
            set { _Text.Text = value; }
        }

        /// <summary>
        /// Eine SAP-Artikelnummer trägt Füll- und Trennzeichen um die PZN; übrig bleiben die Ziffern
        /// (führende Nullen gleicht Coupon.PadPZN beim Vergleich aus). null bleibt null.
        /// </summary>
        public static string ReplaceSAPPZN(string sapPZN)
        {
            if (sapPZN == null)
                return null;
            return new string(sapPZN.Where(char.IsDigit).ToArray());
        }
    }
}
