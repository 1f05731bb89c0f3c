/*
 * A TabControl subclass styled by its own default style key. It changes keyboard and wheel
 * handling: Ctrl+Tab is swallowed, and the mouse wheel steps the selection through visible,
 * enabled tabs, except when the pointer is inside a ComboBoxItem. It also offers helpers that
 * search the visual tree up and down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace Ribbon.Ribbon
{
    public class Ribbon : System.Windows.Controls.TabControl
    {
        static Ribbon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(typeof(Ribbon)));
        }

        public Ribbon()
            : base()
        {
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(Ribbon_PreviewKeyDown);
        }




        private void Ribbon_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking Ctrl+Tab handled in the preview phase stops TabControl's own Ctrl+Tab tab
            // switching.
            if ((e.Key == Key.Tab) && ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lazy, depth-first, pre-order search: a match is yielded before its own descendants, and
        /// the root is not checked.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject sender) where T : class
        {

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(sender); i++)
            {

                DependencyObject child = VisualTreeHelper.GetChild(sender, i);

                if (child is T)
                {

                    yield return child as T;

                }

                foreach (T childOfChild in FindVisualChildren<T>(child))
                {

                    yield return childOfChild;

                }
            }
        }
        /// <summary>
        /// Returns the nearest visual ancestor of type T, starting from the parent, or null once
        /// the root is passed.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject sender) where T : class
        {
            DependencyObject parent = VisualTreeHelper.GetParent(sender);
            
            if (parent is T)
            {
                return parent as T;
            }
            else if (parent != null)
            {
                return FindVisualParent<T>(parent);
            }

            return null;
        }

        /// <summary>
        /// Positions in Items of tabs that are visible and enabled, in item order; every item must
        /// be a TabItem or the foreach cast throws.
        /// </summary>
        private List<int> GetTabIndices()
        {
            List<int> tabIndices = new List<int>();

            foreach (TabItem tab in this.Items)
            {
                if (tab.Visibility == Visibility.Visible && tab.IsEnabled)
                {
                    tabIndices.Add(this.Items.IndexOf(tab));
                }
            }

            return tabIndices;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Inside a ComboBoxItem the wheel is left to the combo box: neither the base handler
            // nor tab switching runs.
            ComboBoxItem cb = FindVisualParent<ComboBoxItem>(e.OriginalSource as UIElement);
            if (cb == null)
            {
                base.OnPreviewMouseWheel(e);

                List<int> tabIndices = GetTabIndices();

                if (e.Delta > 0)
                {
                    // Integer division turns a 120 notch into 1 step; deltas under 100 give 0 and
                    // change nothing. With visible tabs [0, 2, 3] and SelectedIndex 2 (list
                    // position 1), one notch up selects tab 0.
                    int delta = e.Delta / 100;
                    int currentIndex = tabIndices.IndexOf(this.SelectedIndex);
                    currentIndex = currentIndex - delta;
                    // Out-of-range targets leave the selection unchanged, so the wheel stops at
                    // the ends. If the current tab is not in the list (position -1), one notch
                    // down selects the first available tab.
                    if (0 <= currentIndex && currentIndex < tabIndices.Count)
                    {
                        this.SelectedIndex = tabIndices[currentIndex];
                    }
                }
                else if (e.Delta < 0)
                {
                    int delta = Math.Abs(e.Delta) / 100;
                    int currentIndex = tabIndices.IndexOf(this.SelectedIndex);
                    currentIndex = currentIndex + delta;
                    if (0 <= currentIndex && currentIndex < tabIndices.Count)
                    {
                        this.SelectedIndex = tabIndices[currentIndex];
                    }
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Lets code in this assembly run TabControl's own key-down handling directly.
        /// </summary>
        internal void OnKeyDownEx(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }
    }
}
