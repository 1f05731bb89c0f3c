/*
 * A non-focusable Button subclass styled by a default style keyed to its own type, with an
 * ImageFill brush dependency property and a plain IsDialogReadOnly flag.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace Ribbon.Ribbon
{
    public class ApplicationMenuButton : Button
    {
        public static readonly DependencyProperty ImageFillProperty = DependencyProperty.Register("ImageFill", typeof(Brush), typeof(ApplicationMenuButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public ApplicationMenuButton()
            : base()
        {
            // Stays out of keyboard focus when clicked or tabbed past.
            this.Focusable = false;
        }
        /// <summary>
        /// Gets or sets the image fill.
        /// </summary>
        /// <value>The image fill.</value>
        public Brush ImageFill
        {
            get { return this.GetValue(ImageFillProperty) as Brush; }
            set { this.SetValue(ImageFillProperty, value); }
        }
        
        static ApplicationMenuButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationMenuButton), new FrameworkPropertyMetadata(typeof(ApplicationMenuButton)));
        }

        /// <summary>
        /// A plain auto-property, not a dependency property, so it cannot be the target of a
        /// binding, style setter or trigger.
        /// </summary>
        public bool IsDialogReadOnly { get; set; }
    }
}
