/*
 * A Button subclass with no behaviour of its own, whose look comes from a default style keyed to
 * its type.
 */
using System.Windows.Controls;
using System.Windows;

namespace Ribbon.Ribbon
{
    public class RibbonStatusBarNavButton : Button
    {
        static RibbonStatusBarNavButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonStatusBarNavButton), new FrameworkPropertyMetadata(typeof(RibbonStatusBarNavButton)));
        }

        public RibbonStatusBarNavButton()
            : base()
        {

        }
    }
}
