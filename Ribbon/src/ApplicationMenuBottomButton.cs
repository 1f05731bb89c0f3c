/*
 * A Button subclass that takes its look from a default style keyed to its own type and adds an
 * ImageFill brush dependency property.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Ribbon.Ribbon
{
    public class ApplicationMenuBottomButton : Button
    {
        /// <summary>
        /// Defaults to null, and with no metadata options a change does not make layout measure or
        /// arrange again, or render again.
        /// </summary>
        public static readonly DependencyProperty ImageFillProperty = DependencyProperty.Register("ImageFill", typeof(Brush), typeof(ApplicationMenuBottomButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        
        /// <summary>
        /// Gets or sets the image fill.
        /// </summary>
        /// <value>The image fill.</value>
        public Brush ImageFill
        {
            get { return this.GetValue(ImageFillProperty) as Brush; }
            set { this.SetValue(ImageFillProperty, value); }
        }



        static ApplicationMenuBottomButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationMenuBottomButton), new FrameworkPropertyMetadata(typeof(ApplicationMenuBottomButton)));
        }
    }
}
