/*
 * A focusable TabItem without a focus rectangle that keeps an IsMouseOverTab flag. The flag is
 * true only while mouse moves are reported with the tab itself as the routed Source, and it is
 * cleared when the pointer leaves.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Ribbon.Ribbon
{
    public class RibbonTab : TabItem
    {
        public static readonly DependencyProperty IsMouseOverTabProperty = DependencyProperty.Register("IsMouseOverTab", typeof(bool), typeof(RibbonTab));

        static RibbonTab()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonTab), new FrameworkPropertyMetadata(typeof(RibbonTab)));
        }

        public RibbonTab()
            : base()
        {
            // Removes the dashed focus rectangle while the tab stays focusable for keyboard
            // navigation.
            this.FocusVisualStyle = null;
            this.Focusable = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Unlike IsMouseOver, which is true over any descendant, this is true only when the
            // event's Source is the tab itself.
            if (e.Source == this)
            {
                this.IsMouseOverTab = true;
            }
            else
            {
                this.IsMouseOverTab = false;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving always clears the flag, because no further move may arrive to reset it.
            this.IsMouseOverTab = false;
        }

        public bool IsMouseOverTab
        {
            get { return (bool)this.GetValue(IsMouseOverTabProperty); }
            set { this.SetValue(IsMouseOverTabProperty, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }
    }
}
