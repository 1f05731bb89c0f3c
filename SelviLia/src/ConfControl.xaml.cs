using System.Windows.Controls;

namespace SelviLia
{
    /// <summary>
    /// Ansicht der Lieferbestätigungen (Lieferungen, gelieferte/gebuchte Positionen, Beleganzeige).
    /// </summary>
    public partial class ConfControl : UserControl
    {
        public ConfControl()
        {
            InitializeComponent();
        }
    }
}
