/*
 * Element that hosts arbitrary Visual objects as its visual children, for drawing without a layout
 * panel; visuals are rendered in the order they were added.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace SelviLia
{
    public class VisualHost : FrameworkElement
    {
        VisualCollection _visuals;

        public VisualHost()
        {
            // Created with this element as parent, so each added visual becomes a visual child.
            _visuals = new VisualCollection(this);
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return _visuals.Count;
            }
        }

        public void AddVisual(Visual visual)
        {
            _visuals.Add(visual);
        }

        public void RemoveVisual(Visual visual)
        {
            _visuals.Remove(visual);
        }

        public void Clear()
        {
            // Remove all visuals
            _visuals.Clear();
        }

    }
}
