/*
 * A Separator subclass styled by a default style keyed to its own type.
 */
using System.Windows.Controls;
using System.Windows;

namespace Ribbon.Ribbon
{
    public class RibbonSeparator : Separator
    {
        static RibbonSeparator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonSeparator), new FrameworkPropertyMetadata(typeof(RibbonSeparator)));
        }

        /// <summary>
        /// Only calls the base; no template parts are looked up.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
