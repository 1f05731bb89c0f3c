using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;

namespace Ribbon.Ribbon
{
    /// <summary>
    /// Represents a Microsoft Office 2007 style status bar.
    /// </summary>
    /// <remarks>
    /// The <see cref="RibbonStatusBar"/> control inherits from <see cref="StatusBar"/> and represents an informational status line typically placed at the bottom of a window.
    /// It inherits the items layout logic provided by its base class, <see cref="StatusBar"/>. By using a <see cref="DockPanel"/> and <see cref="Grid"/> with ColumnDefinition,
    /// it is possible to create a status bar with items that occupy multiple locations on a single StatusBar.
    /// </remarks>
    public class RibbonStatusBar : StatusBar
    {
        /// <summary>
        /// Uses its own default style in place of StatusBar's.
        /// </summary>
        static RibbonStatusBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonStatusBar), new FrameworkPropertyMetadata(typeof(RibbonStatusBar)));
        }

        public RibbonStatusBar()
            : base()
        {

        }
    }
}
