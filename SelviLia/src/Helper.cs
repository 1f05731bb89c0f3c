/*
 * Static WPF helpers for upper-casing text without losing the caret, spotting design time, joining
 * strings with a separator, and walking the logical, templated-parent, visual and window-owner
 * trees. Most tree searches are extension methods that climb parent links in a loop or recurse
 * depth-first through VisualTreeHelper children. Below the helpers sit a template selector base
 * class and two event-argument classes, each carrying the grid column a sort or group request
 * concerns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace SelviLia {
    public static class Helper {
        /// <summary>
        /// Assigning Text resets the caret, so the old SelectionStart index is saved first and put
        /// back after the replacement.
        /// </summary>
        public static void SetTextBoxToUpper(TextBox tb) {
            var pos = tb.SelectionStart;
            tb.Text = tb.Text.ToUpper();
            tb.SelectionStart = pos;
        }

        public static bool IsInDesignMode() {
            // True when the licensing mode reports the designer or when the current process is
            // named DEVENV, compared upper-cased so any letter case matches.
            return (LicenseManager.UsageMode == LicenseUsageMode.Designtime || Process.GetCurrentProcess().ProcessName.ToUpper().Equals("DEVENV"));
        }

        /// <summary>
        /// The joined text is written back through result and also returned. Example: result "a",
        /// add "b", seper ", " gives "a, b"; a null or empty result becomes add, or "" when add is
        /// null. A null add on a non-empty result still appends seper, giving "a, ".
        /// </summary>
        public static string AddSeper(ref string result, string add, string seper) {
            if (result == null) { result = ""; }
            if (result.Length > 0) {
                result = result + seper + add;
            } else {
                result = (add ?? "");
            }
            return result;
        }

        /// <summary>
        /// Same as AddSeper except that a null or empty add leaves a non-empty result as it is, so
        /// "a" with "" stays "a" rather than "a, ".
        /// </summary>
        public static string AddSeperCheckWhitespace(ref string result, string add, string seper) {
            result = result ?? "";

            if (result.Length > 0) {
                if (!string.IsNullOrEmpty(add)){
                    result = result + seper + add;
                }
            }
            else {
                result = (add ?? "");
            }
            return result;
        }

        /// <summary>
        /// Starts at the element's logical parent, so the element itself is never returned even if
        /// it is a T; null once the root is passed.
        /// </summary>
        public static T FindLogicalParent<T>(this DependencyObject element) where T : DependencyObject {
            for (var parent = LogicalTreeHelper.GetParent(element); parent != null; parent = LogicalTreeHelper.GetParent(parent)) {
                var t = parent as T;
                if (t != null) { return t; }
            }

            return null;
        }

        /// <summary>
        /// Follows TemplatedParent links rather than visual parents, finding the control whose
        /// template built this element; the walk stops at the first link that is null or not a
        /// FrameworkElement.
        /// </summary>
        public static T FindParent<T>(this FrameworkElement element) where T : FrameworkElement {
            for (var parent = element.TemplatedParent as FrameworkElement; parent != null; parent = parent.TemplatedParent as FrameworkElement) {
                var t = parent as T;
                if (t != null) { return t; }
            }

            return null;
        }

        /// <summary>
        /// Pre-order depth-first: a child is tested before its own subtree and before later
        /// siblings, so the first match in that order wins; null when nothing matches.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject sender) where T : class {
            int childcount = VisualTreeHelper.GetChildrenCount(sender);
            for (int i = 0; i < childcount; i++) {

                DependencyObject child = VisualTreeHelper.GetChild(sender, i);

                if (child is T) {
                    return child as T;
                } else {
                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null)
                        return childItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Lazy pre-order walk that yields a match and then keeps descending into it, so matches
        /// nested inside matches are returned too.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject sender) where T : class {
            int childcount = VisualTreeHelper.GetChildrenCount(sender);
            for (int i = 0; i < childcount; i++) {

                DependencyObject child = VisualTreeHelper.GetChild(sender, i);

                if (child is T) {
                    yield return child as T;
                }
                foreach (var childOfChild in child.FindVisualChildren<T>()) {
                    yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Yields every visual descendant in the same pre-order, without filtering by type.
        /// </summary>
        public static IEnumerable<object> FindAllVisualChildren(this DependencyObject sender) {
            int childcount = VisualTreeHelper.GetChildrenCount(sender);
            for (int i = 0; i < childcount; i++) {

                DependencyObject child = VisualTreeHelper.GetChild(sender, i);

                yield return child;
                foreach (var childOfChild in child.FindAllVisualChildren()) {
                    yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Eager list version; every visual child is cast to UIElement, so a child of another
        /// Visual type throws InvalidCastException.
        /// </summary>
        public static List<T> GetDescendants<T>(this DependencyObject parent) where T : UIElement {
            List<T> output = new List<T>();
            int numberOfChildren = VisualTreeHelper.GetChildrenCount(parent);

            if (numberOfChildren > 0) {

                for (int i = 0; i < numberOfChildren; i++) {
                    UIElement child = (UIElement)VisualTreeHelper.GetChild(parent, i);

                    if (child is T) { output.Add((T)child); }
                    output.AddRange(GetDescendants<T>(child));
                }
                return output;
            }
            return new List<T>();
        }

        /// <summary>
        /// A Hyperlink is a content element, not a Visual, and VisualTreeHelper.GetParent throws
        /// for it, so null is returned first.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject sender) where T : class {
            if (sender is Hyperlink)
                return null;
            DependencyObject parent = VisualTreeHelper.GetParent(sender);
            if (parent is T) {
                return parent as T;
            } else if (parent != null) {
                return FindVisualParent<T>(parent);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Ancestors come nearest first and exclude sender; a root gives an empty list, a Hyperlink
        /// gives null.
        /// </summary>
        public static List<DependencyObject> FindAllVisualParent(DependencyObject sender) {
            if (sender is Hyperlink)
                return null;
            var output = new List<DependencyObject>();
            DependencyObject current = sender;

            while (current != null) {
                current = VisualTreeHelper.GetParent(current);
                if (current != null) {
                    output.Add(current);
                }
            }
            return output;
        }

        /// <summary>
        /// Collects the Owner chain nearest first, excluding sender; an unowned window gives an
        /// empty list.
        /// </summary>
        public static List<Window> FindAllOwners(Window sender) {
            var output = new List<Window>();
            Window current = sender;

            while (current != null) {
                current = current.Owner;

                if (current != null) {
                    output.Add(current);
                }
            }
            return output;
        }

        /// <summary>
        /// Climbs from the event source to the enclosing ListViewItem; true only when the click
        /// fell inside a row and the list also has a selected item.
        /// </summary>
        public static bool ItemClicked(SelviLia.TListView lv, object OriginalSource) {
            DependencyObject item = (DependencyObject)OriginalSource;
            while ((item != null) && !(item is ListViewItem)) item = VisualTreeHelper.GetParent(item);
            return (item != null && lv.SelectedItem != null);
        }
    }

    /// <summary>
    /// The base choice is no template; subclasses override SelectTemplate to pick one per item.
    /// </summary>
    public class TControlTemplateSelector {
        public virtual ControlTemplate SelectTemplate(object item) {
            return null;
        }
    }

    public class TGridViewSortingEventArgs : EventArgs {
        /// <summary>
        /// SortColumn is fixed here; Handled and Shift stay false until set by whoever raises or
        /// handles the event.
        /// </summary>
        public TGridViewSortingEventArgs(TGridViewColumn sort) {
            SortColumn = sort;
        }

        public bool Handled { get; set; }
        public bool Shift { get; set; }
        public TGridViewColumn SortColumn { get; private set; }
    }

    public class TGridViewGroupingEventArgs : EventArgs {
        public TGridViewGroupingEventArgs(TGridViewColumn group) {
            GroupColumn = group;
            IsManualGroup = false;
        }

        public bool Handled { get; set; }
        public bool IsManualGroup { get; set; }
        public TGridViewColumn GroupColumn { get; private set; }
    }
}
