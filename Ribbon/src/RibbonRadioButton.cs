using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ribbon
{
    /// <summary>
    /// Umschalter einer Ribbon-Gruppe (z.B. Aktionen/Coupons/Unternehmen/Benutzer): Bild über Beschriftung.
    /// </summary>
    public class RibbonRadioButton : RadioButton
    {
        /// <summary>
        /// AddOwner shares the RibbonButton properties, so both types use one identity, default and
        /// metadata for Label and Image.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = RibbonButton.LabelProperty.AddOwner(typeof(RibbonRadioButton));
        public static readonly DependencyProperty ImageProperty = RibbonButton.ImageProperty.AddOwner(typeof(RibbonRadioButton));

        static RibbonRadioButton()
        {
            // Needs its own theme style keyed by RibbonRadioButton; the RibbonButton style does
            // not apply.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonRadioButton), new FrameworkPropertyMetadata(typeof(RibbonRadioButton)));
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Brush Image
        {
            get { return GetValue(ImageProperty) as Brush; }
            set { SetValue(ImageProperty, value); }
        }
    }
}
