/*
 * Tooltip that scales itself each time it opens, using the static ZoomFactor shared by all
 * instances, so every such tooltip follows one zoom setting.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace SelviLia
{
    public class TToolTip : ToolTip
    {
        public static double ZoomFactor { get; set; }

        public override void OnApplyTemplate()
        {
            Opened += new RoutedEventHandler(TToolTip_Opened);
            base.OnApplyTemplate();
        }

        void TToolTip_Opened(object sender, RoutedEventArgs e)
        {
            LayoutTransform = new ScaleTransform(ZoomFactor, ZoomFactor);
        }
    }
}
