using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ribbon
{
    /// <summary>
    /// Schaltfläche im Ribbon: Bild über Beschriftung.
    /// </summary>
    public class RibbonButton : Button
    {
        /// <summary>
        /// No default metadata, so an unset Label is null.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(RibbonButton));
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(Brush), typeof(RibbonButton));

        static RibbonButton()
        {
            // Looks up a theme style keyed by RibbonButton instead of using the Button style, so
            // such a style must exist for the control to be drawn.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonButton), new FrameworkPropertyMetadata(typeof(RibbonButton)));
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Brush Image
        {
            // An unset Image reads as null.
            get { return GetValue(ImageProperty) as Brush; }
            set { SetValue(ImageProperty, value); }
        }
    }
}
