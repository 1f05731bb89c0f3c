/*
 * A ContentControl subclass with no behaviour of its own, styled through a default style keyed to
 * its type.
 */
using System.Windows.Controls;
using System.Windows;

namespace Ribbon.Ribbon
{
    public class RibbonCaption : ContentControl
    {
        static RibbonCaption()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonCaption), new FrameworkPropertyMetadata(typeof(RibbonCaption)));
        }

        public RibbonCaption()
            : base()
        {

        }
    }
}
