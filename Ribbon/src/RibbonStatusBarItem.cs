using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;

namespace Ribbon.Ribbon
{
    /// <summary>
    /// Represents a selectable item inside a <see cref="StatusBar"/>.
    /// </summary>
    /// <remarks>
    /// Since the RibbonStatusBarItem inherits from <see cref="ContentControl"/>, it can host arbitrary content.
    /// </remarks>
    public class RibbonStatusBarItem : StatusBarItem
    {
        /// <summary>
        /// Uses its own default style key so themes can restyle status bar items apart from plain
        /// StatusBarItem.
        /// </summary>
        static RibbonStatusBarItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonStatusBarItem), new FrameworkPropertyMetadata(typeof(RibbonStatusBarItem)));
        }

        public RibbonStatusBarItem()
            : base()
        {

        }
    }
}
