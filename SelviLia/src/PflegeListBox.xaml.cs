/*
 * A WPF user control that wraps a list of PflegeListBoxItem entries with a search text box, up to
 * three optional filter check boxes and an item count label. Typing in the search box refreshes
 * the default ListCollectionView of the list's DataContext. The filter callback FilterItem applies
 * the check-box conditions and the item's own Filter score, and remembers the highest-scoring item
 * in each of three score ranges; the key-up handler then selects one of those items. Arrow,
 * paging, Return and Escape keys in the search box drive the list selection, and Return or a
 * double click raises EditElement. Selection changes in the inner list are copied into the
 * SelectedItem dependency property before SelectedItemChanged fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SelviLia
{
	public partial class PflegeListBox : UserControl, INotifyPropertyChanged
	{
		public delegate void EditEventHandler(object sender, RoutedEventArgs e);
		/// <summary>
		/// Raised by DoEdit with the item to edit passed as sender, after a double click or Return
		/// in the search box.
		/// </summary>
		public event EditEventHandler EditElement;

		public delegate bool PreSearchEventHandler();
		/// <summary>
		/// Invoked before each key is handled in the search box; its return value is ignored.
		/// </summary>
		public event PreSearchEventHandler PreSearchEvent;

		public delegate void SelectedItemChangedEventHandler(object sender, SelectionChangedEventArgs e);
		public event SelectedItemChangedEventHandler SelectedItemChanged;

		private object LastSelectedItem_BeforeDataContextChanged;

		public PflegeListBox()
		{
			// Handlers are attached after InitializeComponent because the named parts do not exist
			// before it. The initial check-box layout is computed from the current texts.
			InitializeComponent();

			listBoxSubstanzen.SelectionChanged += ListBox_SelectionChanged;
			listBoxSubstanzen.DataContextChanged += listBoxSubstanzen_DataContextChanged;
			SetCheckboxPlacements();
		}

		private void listBoxSubstanzen_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Records the selection as it was just before the data context is replaced, then
			// recomputes the check-box layout.
			LastSelectedItem_BeforeDataContextChanged = listBoxSubstanzen.SelectedItem;
			SetCheckboxPlacements();
		}

		public string DisplayMemberPath
		{
			get
			{
				return (string)GetValue(DisplayMemberPathProperty);
			}
			set
			{
				SetValue(DisplayMemberPathProperty, value);
			}
		}

		public static readonly DependencyProperty DisplayMemberPathProperty =
			DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(PflegeListBox), new PropertyMetadata(null));

		public static readonly DependencyProperty ListBoxProperty =
			DependencyProperty.Register("ListBox", typeof(ListBox), typeof(PflegeListBox), new PropertyMetadata(ListBoxChanged));

		public static void ListBoxChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var me = o as PflegeListBox;
			// Attaches ListBox_SelectionChanged to the inner list each time the ListBox property
			// value changes.
			me.listBoxSubstanzen.SelectionChanged += me.ListBox_SelectionChanged;
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The dependency property is updated before listeners are notified, so
			// SelectedItemChanged handlers can already read the new SelectedItem.
			SelectedItem = listBoxSubstanzen.SelectedItem;
			if (SelectedItemChanged != null) SelectedItemChanged(this, e);
			LastSelectedItem = listBoxSubstanzen.SelectedItem;
		}

		/// <summary>
		/// Works only when ItemsSource is a List&lt;PflegeListBoxItem&gt;. A PflegeListBoxItem or a
		/// string is matched against each entry's EntityKey, while an EntityKey is matched against
		/// the key of an entry whose Content is an EntityObject. If nothing matches, the selection
		/// ends up null.
		/// </summary>
		public void TrySelect(object item)
		{
			if (listBoxSubstanzen.ItemsSource is List<PflegeListBoxItem>)
			{
				if (item is PflegeListBoxItem)
				{
					var list = listBoxSubstanzen.ItemsSource as List<PflegeListBoxItem>;
					var key = (item as PflegeListBoxItem).EntityKey;
					// Clearing first means a selection change is raised even when the found entry
					// was already selected.
					listBoxSubstanzen.SelectedItem = null;
					listBoxSubstanzen.SelectedItem = list.FirstOrDefault(n => n.EntityKey == key);
				}
				else
					if (item is string)
					{
						var list = listBoxSubstanzen.ItemsSource as List<PflegeListBoxItem>;
						var key = item as string;
						listBoxSubstanzen.SelectedItem = null;
						listBoxSubstanzen.SelectedItem = list.FirstOrDefault(n => n.EntityKey == key);
					}
					else
						if (item is EntityKey)
						{
							var list = listBoxSubstanzen.ItemsSource as List<PflegeListBoxItem>;
							var key = item as EntityKey;
							listBoxSubstanzen.SelectedItem = null;
							listBoxSubstanzen.SelectedItem = list.FirstOrDefault(n => n.Content is EntityObject && ((n.Content as EntityObject).EntityKey == key));
						}
			}
		}

		/// <summary>
		/// Searches the control's own DataContext rather than the list's ItemsSource; f extracts a
		/// key from each non-null Content cast to T. An int key of 0 selects the first entry
		/// instead of searching, for example Key = 0 gives the first item even if no content maps
		/// to 0.
		/// </summary>
		public void SetSelectedItemContentByKey<T, T1>(Func<T, T1> f, T1 Key)
		{
			if (DataContext is List<PflegeListBoxItem>)
			{
				listBoxSubstanzen.SelectedItem = null;
				if (Key is int && Key.Equals(default(T1)))
					listBoxSubstanzen.SelectedItem = (DataContext as List<PflegeListBoxItem>).FirstOrDefault();
				else
					listBoxSubstanzen.SelectedItem = (DataContext as List<PflegeListBoxItem>).FirstOrDefault(n => n.Content != null && f((T)n.Content).Equals(Key));
			}
		}

		private object LastSelectedItem { get; set; }

		public object SelectedItem
		{
			get
			{
				return GetValue(SelectedItemProperty);
			}
			set
			{
				SetValue(SelectedItemProperty, value);
			}
		}

		public static readonly DependencyProperty SelectedItemProperty =
			DependencyProperty.Register("SelectedItem", typeof(object), typeof(PflegeListBox));

		public ListBox ListBox
		{
			get
			{
				return listBoxSubstanzen;
			}
		}

		public static readonly DependencyProperty CheckBox1TextProperty =
		  DependencyProperty.Register("CheckBox1Text", typeof(string), typeof(PflegeListBox), new FrameworkPropertyMetadata(null));
		/// <summary>
		/// The CLR setter raises change notifications for the derived Visibility and Height
		/// properties, because those are computed from the text. A value set directly through the
		/// dependency property does not go through this setter.
		/// </summary>
		public string CheckBox1Text
		{
			get
			{
				return (string)GetValue(CheckBox1TextProperty);
			}
			set
			{
				SetValue(CheckBox1TextProperty, value);
				RaisePropertyChanged("CheckBox1Visibility");
				RaisePropertyChanged("CheckBox1Height");
			}
		}


		public static readonly DependencyProperty CheckBox2TextProperty =
		  DependencyProperty.Register("CheckBox2Text", typeof(string), typeof(PflegeListBox), new FrameworkPropertyMetadata(null));
		public string CheckBox2Text
		{
			get
			{
				return (string)GetValue(CheckBox2TextProperty);
			}
			set
			{
				SetValue(CheckBox2TextProperty, value);
				RaisePropertyChanged("CheckBox2Visibility");
				RaisePropertyChanged("CheckBox2Height");
				
			}
		}

		public static readonly DependencyProperty CheckBox3TextProperty =
		  DependencyProperty.Register("CheckBox3Text", typeof(string), typeof(PflegeListBox), new FrameworkPropertyMetadata(null));
		public string CheckBox3Text
		{
			get
			{
				return (string)GetValue(CheckBox3TextProperty);
			}
			set
			{
				SetValue(CheckBox3TextProperty, value);
				RaisePropertyChanged("CheckBox3Visibility");
				RaisePropertyChanged("CheckBox3Height");
				// Only the third text triggers a re-layout here; the constructor and the
				// DataContextChanged handler also call SetCheckboxPlacements.
				SetCheckboxPlacements();
			}
		}
		/// <summary>
		/// Places checkBox2 beside checkBox1 (row 3, column 2) when only the first two are shown,
		/// in row 3 column 0 when it is the only one shown, and in row 4 column 0 otherwise. The
		/// argument is not read, and the method always returns true.
		/// </summary>
		public bool SetCheckboxPlacements(object value = null)
		{
			if (CheckBox1Visibility == Visibility.Visible && CheckBox2Visibility == Visibility.Visible && CheckBox3Visibility == System.Windows.Visibility.Collapsed)
			{
				Grid.SetRow(checkBox2, 3);
				Grid.SetColumn(checkBox2, 2);
			}
			else
				if (CheckBox1Visibility == System.Windows.Visibility.Collapsed && CheckBox2Visibility == Visibility.Visible && CheckBox3Visibility == System.Windows.Visibility.Collapsed)
				{
					Grid.SetRow(checkBox2, 3);
					Grid.SetColumn(checkBox2, 0);
				}
				else
				{
					Grid.SetRow(checkBox2, 4);
					Grid.SetColumn(checkBox2, 0);
				}
			return true;
		}
		public Visibility CheckBox1Visibility
		{
			get
			{
				// A check box is hidden only when its text is null; an empty string still shows
				// it.
				if (CheckBox1Text == null) { return Visibility.Collapsed; }
				else { return Visibility.Visible; }

			}
		}
		public Visibility CheckBox2Visibility
		{
			get
			{
				if (CheckBox2Text == null) { return Visibility.Collapsed; }
				else { return Visibility.Visible; }
			}
		}
		public Visibility CheckBox3Visibility
		{
			get
			{
				if (CheckBox3Text == null) { return Visibility.Collapsed; }
				else { return Visibility.Visible; }
			}
		}

		public double CheckBox1Height
		{
			get
			{
				// The first row keeps its height even when checkBox1 is hidden, while rows 2 and 3
				// collapse to 0.
				return CHECKBOXHEIGHT;
			}
		}
		public double CheckBox2Height
		{
			get
			{
				if (CheckBox2Text == null) { return 0; }
				return CHECKBOXHEIGHT;
			}
		}
		public double CheckBox3Height
		{
			get
			{
				if (CheckBox3Text == null) { return 0; }
				return CHECKBOXHEIGHT;
			}
		}
		public void ResetAllCheckBoxes()
		{
			ResetCheckBox1();
			ResetCheckBox2();
			ResetCheckBox3();
		}
		public void ResetCheckBox1()
		{
			checkBox1.IsChecked = false;
		}
		public void ResetCheckBox2()
		{
			checkBox2.IsChecked = false;
		}
		public void ResetCheckBox3()
		{
			checkBox3.IsChecked = false;
		}

		#region"zeugs"
		/// <summary>
		/// Moves focus from the list to the sibling search box, found by name in the list's parent
		/// Grid.
		/// </summary>
		private void PflegeListBox_GotFocus(object sender, EventArgs e)
		{
			var grid = (sender as ListBox).Parent as Grid;
			if (grid != null)
			{
				var txtBox = grid.FindName("textBoxSuche") as TextBox;
				if (txtBox != null) txtBox.Focus();
			}
		}

		private void PflegeListBox_PreviewMouseDown(object sender, MouseEventArgs e)
		{
			(e.Source as ListBox).SelectedItem = ((FrameworkElement)e.OriginalSource).DataContext;
			PflegeListBox_GotFocus(sender, null);
		}
		/// <summary>
		/// Dragging with the left button held selects each item the pointer passes over; any
		/// failure while reading the element under the pointer is caught and ignored.
		/// </summary>
		private void PflegeListBox_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				var lbox = e.Source as ListBox;
				try
				{
					lbox.SelectedItem = ((FrameworkElement)e.OriginalSource).DataContext;
				}
				catch { }
				PflegeListBox_GotFocus(sender, null);
			}

		}

		private void PflegeListBox_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Walks up the visual tree from the clicked ListBoxItem until the owning ListBox is
			// reached; a click outside an item finds no ListBox and does nothing.
			DependencyObject src = e.Source as ListBoxItem;
			while (src != null)
			{
				if (src is ListBox)
				{
					break;
				}
				src = VisualTreeHelper.GetParent(src);
			}
			if (src is ListBox)
			{
				var list = src as ListBox;
				if (list.SelectedItem != null)
					DoEdit(list.SelectedItem);
			}
		}

		private void PflegeSucheTextBox_Icon_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				TextBox box = sender as TextBox;
				// The styled search box contains an inner TextBox named PART_TextBox_Suche in its
				// template. Escape empties that inner box and is consumed only when it held text.
				box = box.Template.FindName("PART_TextBox_Suche", box) as TextBox;
				if (box != null)
				{
					if (box.Text != "")
					{
						box.Text = "";
						box.Focus();
						e.Handled = true;
					}
				}

			}

		}

		private void PflegeSucheTextBox_GotFocus(object sender, EventArgs e)
		{
			TextBox box = sender as TextBox;
			box = box.Template.FindName("PART_TextBox_Suche", box) as TextBox;
			if (box != null)
			{
				box.Focus();
			}
		}
		private void PflegeSucheTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				TextBox box = sender as TextBox;
				// The search box's DataContext is expected to be the list it navigates; with any
				// other DataContext no key is handled. With Shift held the keys are left to the
				// text box.
				var sl = box.DataContext as ListBox;
				if (PreSearchEvent != null)
				{
					PreSearchEvent();
				}
				if (sl != null && Keyboard.PrimaryDevice.Modifiers != ModifierKeys.Shift)
				{
					switch (e.Key)
					{
						case Key.Up:
							{
								// Up and Down stop at the first and last index instead of
								// wrapping, and the search text stays selected so the next
								// keystroke replaces it.
								if (sl.SelectedIndex > 0)
								{
									sl.SelectedIndex--;
								}
								sl.ScrollIntoView(sl.SelectedItem);
								(box.Template.FindName("PART_TextBox_Suche", box) as TextBox).SelectAll();
								e.Handled = true;
								break;
							}
						case Key.Down:
							{
								if (sl.SelectedIndex < sl.Items.Count - 1)
								{
									sl.SelectedIndex++;
								}
								sl.ScrollIntoView(sl.SelectedItem);
								(box.Template.FindName("PART_TextBox_Suche", box) as TextBox).SelectAll();
								e.Handled = true;
								break;
							}
						case Key.Prior:
						case Key.Next:
						case Key.Home:
						case Key.End:
							{
								// Page and Home/End keys are forwarded to the list as synthetic
								// KeyDown/KeyUp events, so the list performs its own paging.
								RaiseKeyDownUpEvents(sl, e.Key);
								(box.Template.FindName("PART_TextBox_Suche", box) as TextBox).SelectAll();
								e.Handled = true;
								break;
							}
						case Key.Return:
							{
								if (sl.SelectedItem != null)
								{
									// Return is not marked handled, so the key still reaches the
									// text box after the edit is raised.
									DoEdit();
								}
								(box.Template.FindName("PART_TextBox_Suche", box) as TextBox).SelectAll();
								break;
							}
						case Key.Escape:
							{
								if (box.Text != "")
								{
									box.Text = "";
									e.Handled = true;
								}
								break;
							}
						case Key.Tab:
							{
								// Tab is consumed, so focus does not leave the search box through
								// it.
								e.Handled = true;
								break;
							}
					}
				}
			}
			catch { };
		}

		public void PflegeSucheTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			Control c = sender as Control;
			TextBox box = c.Template.FindName("PART_TextBox_Suche", c) as TextBox;
			if (box != null)
			{
				box.Focus();
			}
		}

		/// <summary>
		/// Called before each filter pass; -1 makes any score in range beat the previous one.
		/// </summary>
		private void ResetFilter()
		{
			firstMatch = null;
			bestMatch = null;
			startMatch = null;

			ifirstMatch = -1;
			ibestMatch = -1;
			istartMatch = -1;
		}
		/// <summary>
		/// Winners of the last filter pass: firstMatch, startMatch and bestMatch hold the
		/// highest-scoring item in the general, start and exact ranges, and the i-fields hold their
		/// scores.
		/// </summary>
		private PflegeListBoxItem firstMatch = null;
		private PflegeListBoxItem bestMatch = null;
		private PflegeListBoxItem startMatch = null;

		private int ifirstMatch = -1;
		private int ibestMatch = -1;
		private int istartMatch = -1;

		private bool FilterItem(
			PflegeListBoxItem pi,
			string searchText,
			Tuple<bool, bool?>[] CheckBoxes)
		{
			var accepted = true;
			// For each check box that has text, an item passes if the box is checked, or if the
			// box's state equals the item's function result. For example, an unchecked box (false)
			// keeps only items whose function returns false.
			if (CheckBoxes[0].Item1)
				accepted = CheckBoxes[0].Item2 == true ||
					CheckBoxes[0].Item2 == pi.CheckBox1Func(pi.Content);
			if (!accepted) return false;
			if (CheckBoxes[1].Item1)
				accepted = CheckBoxes[1].Item2 == true ||
					CheckBoxes[1].Item2 == pi.CheckBox2Func(pi.Content);
			if (!accepted) return false;
			if (CheckBoxes[2].Item1)
				accepted = CheckBoxes[2].Item2 == true ||
					CheckBoxes[2].Item2 == pi.CheckBox3Func(pi.Content);
			if (!accepted) return false;

			int n = pi.Filter(searchText);
			if (n.Between(PflegeListBoxItem.MATCH_RANGESTART, PflegeListBoxItem.MATCH_RANGEEND))
			{
				// Items in the general range are recorded only for a non-empty search, so an empty
				// search leaves firstMatch null.
				if (firstMatch == null || ifirstMatch < n)
				{
					if (searchText != "")
					{
						ifirstMatch = n;
						firstMatch = pi;
					}
				}
				return true;
			}
			if (n.Between(PflegeListBoxItem.START_MATCH_RANGESTART, PflegeListBoxItem.START_MATCH_RANGEEND))
			{
				if (startMatch == null || istartMatch < n)
				{
					startMatch = pi;
					istartMatch = n;
				}
				return true;
			}
			if (n.Between(PflegeListBoxItem.EXACT_MATCH_RANGESTART, PflegeListBoxItem.EXACT_MATCH_RANGEEND))
			{
				if (bestMatch == null || ibestMatch < n)
				{
					bestMatch = pi;
					ibestMatch = n;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Text of the last filter pass; KeyUp refreshes only when the text differs from it, so
		/// navigation keys do not re-filter.
		/// </summary>
		private string search = "";

		public void ClearSearchBox()
		{
			textBoxSuche.Clear();
		}
		public void SetFilter()
		{
			ListCollectionView CollectionView =
			CollectionViewSource.GetDefaultView(listBoxSubstanzen.DataContext) as ListCollectionView;
			if (CollectionView != null)
			{
				ResetFilter();
				var Checkboxes =
				new Tuple<bool, bool?>[3];
				// The check-box states are captured now, so changes to them need another SetFilter
				// call, which checkBox_Checked makes. The search text, however, is read at each
				// filter pass.
				Checkboxes[0] = new Tuple<bool, bool?>(!string.IsNullOrEmpty(CheckBox1Text), checkBox1.IsChecked);
				Checkboxes[1] = new Tuple<bool, bool?>(!string.IsNullOrEmpty(CheckBox2Text), checkBox2.IsChecked);
				Checkboxes[2] = new Tuple<bool, bool?>(!string.IsNullOrEmpty(CheckBox3Text), checkBox3.IsChecked);
				CollectionView.Filter = (n) => FilterItem((PflegeListBoxItem)n, textBoxSuche.Text, Checkboxes);
				SetItemCount(CollectionView);
			}
		}

		private double _itemPos;
		/// <summary>
		/// Stores the list's vertical scroll offset, or 0 when no visual children exist yet.
		/// </summary>
		public void SavePosition()
		{
			if (VisualTreeHelper.GetChildrenCount(listBoxSubstanzen) == 0)
			{
				_itemPos = 0;
				return;
			}
			var scrollViewer = Helper.FindVisualChild<ScrollViewer>(listBoxSubstanzen);
			if (scrollViewer != null)
			{
				_itemPos = scrollViewer.VerticalOffset;
			}
		}
		public void SetPosition()
		{
			var scrollViewer = Helper.FindVisualChild<ScrollViewer>(listBoxSubstanzen);
			if (scrollViewer == null)
			{
				// Without a ScrollViewer the restore is postponed until the item containers are
				// generated.
				listBoxSubstanzen.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
				return;
			}
			scrollViewer.ScrollToVerticalOffset(_itemPos);
		}

		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			var generator = sender as ItemContainerGenerator;
			if (generator.Status == GeneratorStatus.ContainersGenerated)
			{
				// The handler unsubscribes before retrying, so each postponed restore runs at most
				// once.
				generator.StatusChanged -= ItemContainerGenerator_StatusChanged;
				SetPosition();
			}
		}
		#endregion
		public void SetFocusToTextBox()
		{
			// Focus is set after a 500 ms delay on a background thread and marshalled back through
			// the Dispatcher, because the text box may only be touched on the UI thread.
			new Thread(() =>
				{
					Thread.Sleep(500);
					this.Dispatcher.Invoke(new Action(() => textBoxSuche.Focus()), new object[0]);
				}).Start2("SetFocusToTextBox");
		}
		#region"private methoden"
		private void DoEdit(object p = null)
		{
			// Without an argument the list's current selection is edited.
			if (p == null)
				p = listBoxSubstanzen.SelectedItem;
			if (EditElement != null)
				EditElement(p, new RoutedEventArgs());
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// The button sits inside the search box template, so its TemplatedParent is the search
			// TextBox that gets cleared and refocused.
			TextBox box = (e.OriginalSource as Button).TemplatedParent as TextBox;
			box.Text = "";
			Keyboard.Focus(box);
			box.Focus();
			SetFilter();
		}
		private void RaiseKeyDownUpEvents(Control lst, Key key)
		{
			var d = new KeyEventArgs(
					InputManager.Current.PrimaryKeyboardDevice,
					Keyboard.PrimaryDevice.ActiveSource,
					Environment.ProcessorCount,
					key);
			// The same event args object is raised first as KeyDown and then as KeyUp on the
			// target control.
			d.RoutedEvent = KeyDownEvent;
			lst.RaiseEvent(d);
			d.RoutedEvent = KeyUpEvent;
			lst.RaiseEvent(d);
		}
		private void textBoxSuche_SelectionChanged(object sender, RoutedEventArgs e)
		{

		}

		private void listBoxSubstanzen_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void textBoxSuche_KeyUp(object sender, KeyEventArgs e)
		{
			if (search != textBoxSuche.Text)
			{
				ListCollectionView CollectionView =
				CollectionViewSource.GetDefaultView(listBoxSubstanzen.DataContext) as ListCollectionView;
				search = textBoxSuche.Text;
				if (CollectionView == null) return;
				ResetFilter();
				// Refresh re-runs FilterItem over every item, which refills the match fields
				// cleared just before it. The selection then prefers the exact, then the start,
				// then the general match, and otherwise falls back to index 0.
				CollectionView.Refresh();
				if ((bestMatch ?? startMatch ?? firstMatch) != null)
				{
					listBoxSubstanzen.SelectedItem = (bestMatch ?? startMatch ?? firstMatch);
				}
				else
				{
					listBoxSubstanzen.SelectedIndex = 0;
				}
				SetItemCount(CollectionView);
			}
		}

		private void SetItemCount(ListCollectionView view)
		{
			// Shows the visible count against all PflegeListBoxItem entries in the source, for
			// example "3 / 40 Elementen".
			txtCount.Text = view.Count.ToString() + " / " + view.SourceCollection.OfType<PflegeListBoxItem>().Count().ToString() + " Elementen";
		}

		#endregion

		private void checkBox_Checked(object sender, RoutedEventArgs e)
		{
			SetFilter();
		}

		#region "INotifyPropertyChanged Members"
		protected void RaisePropertyChanged(string propertyName)
		{
			// Copying the delegate to a local first avoids a null call if the last handler is
			// removed between the check and the call.
			PropertyChangedEventHandler tmp = PropertyChanged;
			if (tmp != null)
			{
				tmp.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		/// <summary>
		/// Row height used for each shown check box.
		/// </summary>
		public const double CHECKBOXHEIGHT = 25;
	}
}
