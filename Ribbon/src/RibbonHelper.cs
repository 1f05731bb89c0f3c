/*
 * Provides one static visual-tree search: FindInParents returns the first ancestor of type T above
 * the given element, or null at the root, typed as object.
 */
using System.Windows;
using System.Windows.Media;

namespace Ribbon.Ribbon
{
    public static class RibbonHelper
    {
        public static object FindInParents<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if ((parentObject is T) || parentObject == null)
            {
                return parentObject;
            }
            else
            {
                return FindInParents<T>(parentObject);
            }
        }
    }
}
