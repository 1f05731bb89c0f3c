using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SelviLia.PflegeControls
{
    /// <summary>
    /// Auswahlfeld mit Suche über PflegeListBoxItems (gleiche Trefferregeln wie die PflegeListBox):
    /// Tippen filtert die Liste im Popup, Enter oder Klick übernimmt; "Neu anlegen..." ruft CreateNewElement.
    /// </summary>
    public class TExtendedAutoCompleteBox : UserControl
    {
        public delegate object CreateNewEventHandler(object sender, string searchText);
        public event CreateNewEventHandler CreateNewElement;

        public class AcbSelectionChangedEventArgs : EventArgs
        {
        }

        private readonly TextBox _Text = new TextBox();
        private readonly ListBox _List = new ListBox { DisplayMemberPath = "DisplayMember", MaxHeight = 250 };
        private readonly Popup _Popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };
        private IEnumerable _ItemsSource;
        private PflegeListBoxItem _SelectedItem;
        /// <summary>
        /// Select sets this flag while it writes the text, so Text_TextChanged ignores its own
        /// write and does not reopen the popup.
        /// </summary>
        private bool _InSetText;

        public TExtendedAutoCompleteBox()
        {
            _Popup.PlacementTarget = _Text;
            _Popup.Child = _List;
            var grid = new Grid();
            grid.Children.Add(_Text);
            grid.Children.Add(_Popup);
            Content = grid;
            _Text.TextChanged += Text_TextChanged;
            _Text.PreviewKeyDown += Text_PreviewKeyDown;
            // A click takes whatever entry the list holds as selected at mouse-up. Choose ignores
            // null.
            _List.PreviewMouseLeftButtonUp += (s, e) => Choose(_List.SelectedItem as PflegeListBoxItem);
        }

        public IEnumerable ItemsSource
        {
            get { return _ItemsSource; }
            set
            {
                _ItemsSource = value;
                // The earlier choice is looked up again by its Content in the new source. If no
                // entry matches, SetSelectedItem clears the selection and the text.
                if (_SelectedItem != null)
                    SetSelectedItem(_SelectedItem.Content);
            }
        }

        public PflegeListBoxItem SelectedItem
        {
            get { return _SelectedItem; }
        }

        public bool IsNotEnabled
        {
            get { return !IsEnabled; }
            set { IsEnabled = !value; }
        }

        private IEnumerable<PflegeListBoxItem> Items
        {
            // Source entries that are not PflegeListBoxItem are skipped, so a mixed source shows
            // only those entries.
            get { return _ItemsSource == null ? Enumerable.Empty<PflegeListBoxItem>() : _ItemsSource.OfType<PflegeListBoxItem>(); }
        }

        /// <summary>Wählt den Eintrag mit diesem Inhalt (oder dieses PflegeListBoxItem); null leert die Auswahl.</summary>
        public void SetSelectedItem(object item)
        {
            // A PflegeListBoxItem argument is taken as it is, even if it is not in ItemsSource.
            // Any other value is matched by Content.Equals, and the first match wins; no match
            // clears the selection.
            var pi = item as PflegeListBoxItem ?? Items.FirstOrDefault(n => n.Content != null && n.Content.Equals(item));
            Select(pi);
        }

        public void SetSelectedItemContentByKey<T, TKey>(Func<T, TKey> key, TKey value)
        {
            // The static Equals also accepts null on either side, so a null key value matches
            // records whose key is null.
            Select(Items.FirstOrDefault(n => n.Content is T && Equals(key((T)n.Content), value)));
        }

        public void SetFocus()
        {
            _Text.Focus();
            _Text.SelectAll();
        }

        public void ClosePopup()
        {
            _Popup.IsOpen = false;
        }

        private void Select(PflegeListBoxItem item)
        {
            _SelectedItem = item;
            _InSetText = true;
            _Text.Text = item == null ? "" : item.DisplayMember;
            _InSetText = false;
            ClosePopup();
        }

        private void Choose(PflegeListBoxItem item)
        {
            // The typed text is read before ClosePopup. If the handler returns null, the text goes
            // back to the committed selection. A non-null result leaves both text and selection as
            // they are.
            if (item is TheCreateElement)
            {
                string search = _Text.Text;
                ClosePopup();
                if (CreateNewElement != null && CreateNewElement(this, search) == null)
                    Select(_SelectedItem);
                return;
            }
            if (item != null)
                Select(item);
        }

        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typing while the box has focus filters. Text set in code or through Select is
            // ignored.
            if (_InSetText || !_Text.IsKeyboardFocusWithin)
                return;
            string search = _Text.Text;
            // Special entries are left out. Empty text keeps every record with score 0. Sorting is
            // descending, so start hits (40000) come before exact hits (20000), and those come
            // before plain hits (0). The stable sort keeps source order among equal scores.
            var hits = Items.Where(n => !(n is TheBaseSpecialElement))
                .Select(n => new { Item = n, Score = search == "" ? PflegeListBoxItem.MATCH_RANGESTART : n.Filter(search) })
                .Where(n => n.Score != PflegeListBoxItem.NO_MATCH)
                .OrderByDescending(n => n.Score)
                .Select(n => n.Item).ToList();
            if (CreateNewElement != null)
                hits.Add(new TheCreateElement());
            _List.ItemsSource = hits;
            _List.SelectedIndex = hits.Count > 0 ? 0 : -1;
            _Popup.IsOpen = hits.Count > 0;
        }

        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While the popup is closed, the keys reach the TextBox untouched.
            if (!_Popup.IsOpen)
                return;
            if (e.Key == Key.Down && _List.SelectedIndex < _List.Items.Count - 1)
            {
                _List.SelectedIndex++;
                e.Handled = true;
            }
            else if (e.Key == Key.Up && _List.SelectedIndex > 0)
            {
                _List.SelectedIndex--;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                Choose(_List.SelectedItem as PflegeListBoxItem);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape drops the typed text, restores the text of the committed entry and closes
                // the popup.
                Select(_SelectedItem);
                e.Handled = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Leaving the control without choosing also reverts to the committed entry, so typed
            // text is never kept as a value.
            if (!IsKeyboardFocusWithin && !_Popup.IsKeyboardFocusWithin)
                Select(_SelectedItem);
        }

        /// <summary>Ohne Auswahl steht das Feld auf seiner Vorgabe.</summary>
        public bool IsValue_DefaultValue()
        {
            return _SelectedItem == null;
        }
    }
}
