/*
 * Extends the WPF ListView with grouping, sorting and filtering on a TCollectionView, item-by-item
 * keyboard and wheel scrolling, and clipboard export of the selected rows. When ItemsSource
 * changes, OnItemsSourceChanged moves the old view's group, sort and filter state onto the new
 * view and hooks the view's callbacks for selection and scroll sync. UpdateColumnsAndSelectFirst
 * then runs once, after the control is visible and has height, to sync column sort arrows, refresh
 * the view and select the first item. Filters set before a view is reachable wait in pending
 * fields until the next visibility change. Item containers are created here and chained into a
 * tracking list, so column and property notifications can be pushed to each live row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AIT2CouponingData;
using System.Text;
using System.Linq;
using System.Windows.Media.Effects;
using System.Runtime.CompilerServices;

namespace SelviLia
{
    public class TListView : ListView
    {

        /// <summary>
        /// Only UpdateMaxGroupLevel writes this key. The stored value is the group depth times 10,
        /// and FreeWidth subtracts it as an indent from the width available to the columns.
        /// </summary>
        private static readonly DependencyPropertyKey MaxGroupLevelPropertyKey = DependencyProperty.RegisterReadOnly("MaxGroupLevel", typeof(int), typeof(TListView), new PropertyMetadata(0));
        public static readonly DependencyProperty AutoResizeColumnsProperty = DependencyProperty.Register("AutoResizeColumns", typeof(bool), typeof(TListView), new PropertyMetadata(true));
        public static readonly DependencyProperty AutoWidthProperty = DependencyProperty.Register("AutoWidth", typeof(bool), typeof(TListView), new PropertyMetadata(TListViewOptions.AutoWidthDefault));
        public static readonly DependencyProperty DisableMeasureOptimizeProperty = DependencyProperty.Register("DisableMeasureOptimize", typeof(bool), typeof(TListView), new PropertyMetadata(TListViewOptions.DisableMeasureOptimizeDefault));
        public static readonly DependencyProperty AutoSelectFirstItemProperty = DependencyProperty.Register("AutoSelectFirstItem", typeof(bool), typeof(TListView), new PropertyMetadata(true));
        public static readonly DependencyProperty CopySingleFieldProperty = DependencyProperty.Register("CopySingleField", typeof(string), typeof(TListView), new PropertyMetadata(null));
        public static readonly DependencyProperty MaxGroupLevelProperty = MaxGroupLevelPropertyKey.DependencyProperty;
        /// <summary>
        /// A change of the selector is pushed to every tracked row container through
        /// NotifyPropertyChanged with the Item target. Containers created later receive the current
        /// selector in GetContainerForItemOverride.
        /// </summary>
        public static readonly DependencyProperty TemplateSelectorProperty = DependencyProperty.Register("TemplateSelector", typeof(TControlTemplateSelector), typeof(TListView), new PropertyMetadata(null, OnTemplateSelectorChanged));
        public static readonly DependencyProperty IsAutoFilterEnabledProperty = DependencyProperty.Register("IsAutoFilterEnabled", typeof(bool), typeof(TListView), new PropertyMetadata(false));
        public static readonly DependencyProperty VerticalCellAlignmentProperty = DependencyProperty.Register("VerticalCellAlignment", typeof(VerticalAlignment), typeof(TListView), new PropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty HeaderFontWeightProperty = DependencyProperty.Register("HeaderFontWeight", typeof(FontWeight), typeof(TListView), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FilterBoxVisibleProperty = DependencyProperty.Register("FilterBoxVisible", typeof(bool), typeof(TListView), new PropertyMetadata(true));
        public static readonly RoutedEvent ItemSourceChangedEvent = EventManager.RegisterRoutedEvent("ItemSourceChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TListView));
        /// <summary>
        /// Direct routing means only handlers on this control see the event. The constructor
        /// attaches OnClearChildrenOverride, which empties the container tracking list when the
        /// event is raised.
        /// </summary>
        public static readonly RoutedEvent OnClearChildrenOverrideEvent = EventManager.RegisterRoutedEvent("OnClearChildrenOverride", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TListView));
        /// <summary>
        /// Head of a linked list of the row containers created by GetContainerForItemOverride.
        /// ItemCount, OnColumnsChanged and NotifyPropertyChanged walk it from here through Next.
        /// </summary>
        private ContainerTracking<TListViewItem> _lviTrackingRoot = null;
        private bool _AllowAutoScrollWhileMouseDown = true;
        /// <summary>
        /// Last index computed by ScrollIntoView that GetLastVisibleIndex could resolve. It is
        /// reused when no last container can be found, which happens while the rows are not
        /// realized.
        /// </summary>
        private int _lastVisibleIndex = -1;
        private bool _doNotScrollIntoView;

        public event GotDataUpdateEvent GotDataUpdate;
        public delegate void GotDataUpdateEvent();

        /// <summary>
        /// Sets the default style key, turns on current-item syncing by default and makes a
        /// vertical TVirtualizingStackPanel the items panel. The index helpers below read
        /// VerticalOffset and ViewportHeight as item counts, and they rely on this panel.
        /// </summary>
        static TListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TListView), new FrameworkPropertyMetadata(typeof(TListView)));
            IsSynchronizedWithCurrentItemProperty.OverrideMetadata(typeof(TListView), new FrameworkPropertyMetadata(true));
            var panelFactory = new FrameworkElementFactory(typeof(TVirtualizingStackPanel));
            panelFactory.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Vertical);
            ItemsPanelProperty.OverrideMetadata(typeof(TListView), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panelFactory)));
        }

        // raise the dataupdated event
        public void OnDataUpdated()
        {
            // The null check keeps the call from failing when no handler is attached.
            if (GotDataUpdate != null)
                // call the event
                GotDataUpdate();
        }
        // property accessor
        public bool AllowAutoScrollWhileMouseDown
        {
            get { return _AllowAutoScrollWhileMouseDown; }
            set { _AllowAutoScrollWhileMouseDown = value; }
        }

        /// <summary>
        /// The ScrollViewer is looked up in the visual tree on every call. It is null until the
        /// template has been applied, and every caller checks for that.
        /// </summary>
        ScrollViewer GetScrollViewer()
        {
            var sv = Helper.FindVisualChild<ScrollViewer>(this);
            return sv;
        }

        /// <summary>
        /// Uses the vertical offset, cut to an integer, as the index of the top row. For example,
        /// an offset of 12.0 asks for the container at index 12. The result is null when that row
        /// has no realized container.
        /// </summary>
        public object GetFirstVisibleItem()
        {
            var viewer = GetScrollViewer();
            if (viewer != null)
            {
                var firstItem = ItemContainerGenerator.ContainerFromIndex((int)viewer.VerticalOffset);
                if (firstItem == null) return null;
                return ItemContainerGenerator.ItemFromContainer(firstItem);
            }
            else
            {
                return null;
            }
        }

        public int GetFirstVisibleIndex()
        {
            var viewer = GetScrollViewer();
            if (viewer != null)
            {
                var firstItem = ItemContainerGenerator.ContainerFromIndex((int)viewer.VerticalOffset);
                if (firstItem == null) return -1;
                return ItemContainerGenerator.IndexFromContainer(firstItem);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// The last row is taken as offset plus viewport height. For example, offset 12 and height
        /// 20 ask for index 32. When no container exists there, as past the end of a short list,
        /// the last item's container is used instead.
        /// </summary>
        public object GetLastVisibleItem()
        {
            var viewer = GetScrollViewer();
            if (viewer != null)
            {
                var lastitem = ItemContainerGenerator.ContainerFromIndex((int)viewer.VerticalOffset + (int)viewer.ViewportHeight);
                if (lastitem == null)
                {
                    lastitem = ItemContainerGenerator.ContainerFromIndex(Items.Count - 1);
                }
                if (lastitem == null)
                {
                    return null;
                }
                return ItemContainerGenerator.ItemFromContainer(lastitem);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Index form of GetLastVisibleItem with the same fallback. It returns -1 when neither
        /// container is realized or no ScrollViewer exists, and ScrollIntoView depends on that -1.
        /// </summary>
        public int GetLastVisibleIndex()
        {
            var viewer = GetScrollViewer();
            if (viewer != null)
            {
                var lastitem = ItemContainerGenerator.ContainerFromIndex((int)viewer.VerticalOffset + (int)viewer.ViewportHeight);
                if (lastitem == null)
                {
                    lastitem = ItemContainerGenerator.ContainerFromIndex(Items.Count - 1);
                }
                if (lastitem == null)
                {
                    return -1;
                }
                return ItemContainerGenerator.IndexFromContainer(lastitem);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Goes from SelectedIndex to the container and back to an index. With virtualization, a
        /// selected row that has scrolled out of view has no container, so the result is then -1
        /// even though something is selected.
        /// </summary>
        public int GetIndexOfSelectedItem()
        {
            if (SelectedItem == null)
            {
                return -1;
            }
            var viewer = GetScrollViewer();
            if (viewer != null)
            {
                var selecteditem = ItemContainerGenerator.ContainerFromIndex(SelectedIndex);
                if (selecteditem == null) return -1;
                return ItemContainerGenerator.IndexFromContainer(selecteditem);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// The item number is passed straight as a vertical offset, so it moves to that row only
        /// under item-based scrolling.
        /// </summary>
        public void ScrollToItem(int ItemNr)
        {
            var viewer = GetScrollViewer();
            if (viewer != null)
            {
                viewer.ScrollToVerticalOffset(ItemNr);
            }
        }

        public void ScrollToTop()
        {
            var viewer = GetScrollViewer();
            if (viewer != null)
            {
                viewer.ScrollToTop();
            }
        }

        public bool DoNotScrollIntoView
        {
            get { return _doNotScrollIntoView; }
            set { _doNotScrollIntoView = value; }
        }

        /// <summary>
        /// Positions the view around the given item, using the visible row count worked out from
        /// the first and last visible indices. Both the collection view's SyncViewPosition callback
        /// and the keyboard moves end up here.
        /// </summary>
        public void ScrollIntoView(object item)
        {
            if (Items.Count > 0 && item != null)
            {
                var firstvisible = GetFirstVisibleIndex();
                var lastvisible = GetLastVisibleIndex() - 1;
                // GetLastVisibleIndex returned -1, which the subtraction turned into -2. The last
                // known good value is used instead. Otherwise the new value is cached for later
                // calls.
                if (lastvisible == -2)
                {
                    lastvisible = _lastVisibleIndex;
                }
                else
                {
                    _lastVisibleIndex = lastvisible;
                }

                // Rows per page, with at least 2. For example, first visible 10 and last visible
                // 25 give lastvisible 24, so diff is 14.
                var diff = Math.Max(2, lastvisible - firstvisible);
                if (ControlHelper.Between(Items.IndexOf(item), firstvisible, lastvisible))
                {
                    //selected is already visible
                    ScrollToItem(0);
                    if (firstvisible != 0)
                    {
                        ScrollToItem(firstvisible);
                    }
                }
                else
                {
                    // Not visible: the view is reset to the top and then placed. With diff 14 and
                    // the item at 40 in 100 items, it scrolls to 40 - 7 = 33, which puts the item
                    // near the middle. With only 50 items, it scrolls to 50 - 14 = 36, which shows
                    // the end of the list.
                    ScrollToItem(0);
                    var lastindex = Items.IndexOf(item);
                    if (Items.Count > (diff + lastindex))
                    {
                        if ((diff + lastindex) > Items.Count)
                        {
                            ScrollToItem(lastvisible - diff);
                        }
                        else
                        {
                            ScrollToItem(Math.Max(0, lastindex - (diff / 2)));
                        }
                    }
                    else
                    {
                        ScrollToItem(Math.Max(0, Items.Count - diff));
                    }
                }
            }
        }

        public void ClearGroup()
        {
            if (this.View is TGridView)
            {
                (this.View as TGridView).DoNoGroup();
            }
        }

        public void ClearSort()
        {
            if (this.View is TGridView)
            {
                (this.View as TGridView).DoNoSort();
            }
        }

        /// <summary>
        /// Each name is matched against the column header's ToString. The grid groups by the
        /// matching columns in the order the list gives them.
        /// </summary>
        public void DoGroupForColumn(List<string> GruppenName)
        {
            if (this.View is TGridView)
            {
                var grid = this.View as TGridView;
                foreach (var group in GruppenName)
                {
                    grid.DoGroupForColumn((TGridViewColumn)grid.Columns.Where(n => n.Header.ToString() == group).FirstOrDefault(), true, true);
                }
            }
        }

        /// <summary>
        /// While no TCollectionView is attached, the filter is held in _pendingFilter and applied
        /// once the control becomes visible.
        /// </summary>
        public void SetFilterString(string Filter)
        {
            _filterString = Filter;
            var source = GetCollectionView();
            if (source != null)
            {
                source.SetFilter(Filter);
                // Clearing the pending state keeps TListView_IsVisibleChanged from later putting
                // back an older deferred filter over the one just set.
                _pendingFilter = "";
                _pendingFilterSet = false;
            }
            else
            {
                _pendingFilter = Filter;
                _pendingFilterSet = true;
            }
        }

        /// <summary>
        /// The property setter merges the new key=value entry into the current invisible filter.
        /// The merged string is then kept as pending in both branches, so the visibility handler
        /// can apply it again.
        /// </summary>
        public void SetInvisibleFilterString(string Filter)
        {
            InvisiblefilterString = Filter;
            var source = GetCollectionView();
            if (source != null)
            {
                _tempInvisible = InvisiblefilterString;
                _tempInvisibleSet = true;
                source.SetInvisibleFilter(InvisiblefilterString);
            }
            else
            {
                _tempInvisible = InvisiblefilterString;
                _tempInvisibleSet = true;
            }
        }

        /// <summary>
        /// Appends a term separated by a space. For example, "abc" followed by "def" gives "abc
        /// def". The live filter is extended when a view exists. Otherwise the pending filter is
        /// extended and applied on the next visibility change.
        /// </summary>
        public void AddFilterString(string Filter)
        {
            var source = GetCollectionView();
            if (source != null)
            {
                if (_filterString == "" || _filterString == null)
                {
                    _filterString = Filter;
                }
                else
                {
                    _filterString = _filterString + " " + Filter;
                }
                _pendingFilter = "";
                _pendingFilterSet = false;
                source.SetFilter(_filterString);
            }
            else
            {
                if (_pendingFilter == "" || _pendingFilter == null)
                {
                    _pendingFilter = Filter;
                }
                else
                {
                    _pendingFilter = _pendingFilter + " " + Filter;
                }
                _pendingFilterSet = true;
            }
        }


        public string GetFilterString()
        {
            return _filterString;
        }

        /// <summary>
        /// Prefers the view's own filter string, which can differ from the locally cached
        /// _filterString. OnItemsSourceChanged sets that cache to null after it hands the filter to
        /// a new view.
        /// </summary>
        public string GetFilterStringView()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                return source.GetFilterString();
            }
            else
            {
                return _filterString;
            }
        }

        public string GetInvisibleFilterStringView()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                return source.GetInvisibleFilterString();
            }
            else
            {
                return _invisiblefilterString;
            }
        }

        public void ClearInvisibleFilterString()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                source.SetInvisibleFilter("");
            }
            _invisiblefilterString = "";
        }

        /// <summary>
        /// Besides clearing the view's filter, this empties the group panel's search box, so the
        /// box text matches the cleared filter.
        /// </summary>
        public void ClearFilterString()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                source.SetFilter("");
            }
            _filterString = "";

            var gp = Helper.FindVisualChild<TGridViewGroupPanel>(this);
            if (gp != null)
            {
                gp.ClearSearchBox();
            }
        }

        public event TGridViewSortingEventHandler Sorting;

        /// <summary>
        /// Column widths are recalculated first. Then each tracked row container gets the change,
        /// so its cells can follow added, removed or moved columns.
        /// </summary>
        internal void OnColumnsChanged(GridViewColumnCollection _columns, NotifyCollectionChangedEventArgs e)
        {
            RecalcColumnSize();
            for (var lvi = _lviTrackingRoot; lvi != null; lvi = lvi.Next)
                lvi.Container.OnColumnsChanged(_columns, e);
        }

        public void DoInit()
        {
            UpdateColumnsAndSelectFirst();
        }

        /// <summary>
        /// Counts tracked row containers, not data items. With virtualization and recycling this is
        /// the number of realized rows, not the length of the list.
        /// </summary>
        public int ItemCount
        {
            get
            {
                int count = 0;
                for (var lvi = _lviTrackingRoot; lvi != null; lvi = lvi.Next)
                    count++;
                return count;
            }
        }

        public void ResetColumnsToDefaults()
        {
            //sets the column width to the defaults of all columns
            //leaves column order as is
            //should only be used, when customization was unsucessfull
            var gp = Helper.FindVisualChild<TGridViewGroupPanel>(this);
            if (gp != null)
            {
                gp.ResetColumnsToDefaults();
            }

            // Forcing replaces whatever sort the view has with the columns' default sort, not only
            // an empty one.
            SetDefaultSort(true);
        }

        /// <summary>
        /// Deferred filter state. The flags record that a value is waiting for a view, because an
        /// empty pending string is also a valid filter.
        /// </summary>
        private bool _pendingFilterSet = false;
        private bool _tempInvisibleSet = false;
        private string _pendingFilter = "";
        private string _tempInvisible = "";
        /// <summary>
        /// Keyboard focus moving onto or off the list updates FocusedItem from the focused element.
        /// </summary>
        void TListView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            SelectionChangedEx();

        }

        void TListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Deferred filters are applied only once a view can be reached. The visible filter is
            // applied a single time, because _pendingFilterSet is reset. The invisible filter is
            // applied again on every visibility change.
            if (!String.IsNullOrEmpty(_pendingFilter) || !String.IsNullOrEmpty(_invisiblefilterString))
            {
                var source = GetCollectionView();
                if (source != null)
                {
                    if (_pendingFilterSet)
                    {
                        source.SetFilter(_pendingFilter);
                        _pendingFilterSet = false;
                    }
                    if (_tempInvisibleSet)
                    {
                        source.SetInvisibleFilter(_tempInvisible);
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #region Properies

        // template selector
        public TControlTemplateSelector TemplateSelector
        {
            get { return GetValue(TemplateSelectorProperty) as TControlTemplateSelector; }
            set { this.SetValue(TemplateSelectorProperty, value); }
        }

        // gridview column enable auto filter
        public bool IsAutoFilterEnabled
        {
            get { return (bool)GetValue(IsAutoFilterEnabledProperty); }
            set { SetValue(IsAutoFilterEnabledProperty, value); }
        }

        /// <summary>
        /// Holds semicolon-separated key=value entries, and setting a value merges by key. With
        /// "A=1;B=2" stored, setting "A=5" drops A=1, keeps B=2 and gives "B=2;A=5". Setting null
        /// or "" clears everything.
        /// </summary>
        public string InvisiblefilterString
        {
            get
            {
                return _invisiblefilterString;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _invisiblefilterString = "";
                }
                else
                {
                    if (string.IsNullOrEmpty(_invisiblefilterString))
                    {
                        _invisiblefilterString = value;
                    }
                    else
                    {
                        var s = "";
                        foreach (var item in _invisiblefilterString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // The key is the text before the first '='. Entries whose key equals
                            // the new value's key are left out of the rebuilt string.
                            if (item.Split(new char[] { '=' })[0] != value.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)[0])
                            {
                                s = s + item + ";";
                            }
                        }
                        s = s + value;
                        _invisiblefilterString = s;
                    }
                }
            }
        }

        // display the searchbox
        public bool FilterBoxVisible
        {
            get { return (bool)GetValue(FilterBoxVisibleProperty); }
            set { SetValue(FilterBoxVisibleProperty, value); }
        }

        // gridview cells alignment
        public VerticalAlignment VerticalCellAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalCellAlignmentProperty); }
            set { SetValue(VerticalCellAlignmentProperty, value); }
        }

        // header text font weight
        public FontWeight HeaderFontWeight
        {
            get { return (FontWeight)GetValue(HeaderFontWeightProperty); }
            set { SetValue(HeaderFontWeightProperty, value); }
        }

        /// <summary>
        /// Replays the source change with null as the old source, so nothing is captured from a
        /// previous view. The current view is hooked up again, the default sort applies when it has
        /// none, and the first-item selection may run again.
        /// </summary>
        public void UpdateSource()
        {
           OnItemsSourceChanged(null, this.ItemsSource);
        }

        // resize
        public bool AutoResizeColumns
        {
            get { return (bool)GetValue(AutoResizeColumnsProperty); }
            set { SetValue(AutoResizeColumnsProperty, value); }
        }

        // apply width
        public bool AutoWidth
        {
            get { return (bool)GetValue(AutoWidthProperty); }
            set { SetValue(AutoWidthProperty, value); }
        }

        // disable resizing
        public bool DisableMeasureOptimize
        {
            get { return (bool)GetValue(DisableMeasureOptimizeProperty); }
            set { SetValue(DisableMeasureOptimizeProperty, value); }
        }

        // cell copy rule {gridviewcolumn.copyproperty.binding.path}
        public string CopySingleField
        {
            get { return (string)GetValue(CopySingleFieldProperty); }
            set { SetValue(CopySingleFieldProperty, value); }
        }

        // set selection to the first item
        public bool AutoSelectFirstItem
        {
            get { return (bool)GetValue(AutoSelectFirstItemProperty); }
            set { SetValue(AutoSelectFirstItemProperty, value); }
        }

        // indicates a change of the datasource
        public event RoutedEventHandler ItemSourceChanged
        {
            add { AddHandler(ItemSourceChangedEvent, value); }
            remove { RemoveHandler(ItemSourceChangedEvent, value); }
        }


        /// <summary>
        /// Passes template selector changes on with the Item target, which NotifyPropertyChanged
        /// routes to the row containers.
        /// </summary>
        private static void OnTemplateSelectorChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            TListView instance = d as TListView;
            if (instance != null)
            {
                instance.NotifyPropertyChanged(d, e, NotificationTarget.Item);
            }
        }

        /// <summary>
        /// Routes a property change to the grid view and/or to every tracked row, depending on the
        /// target flags. The ActualWidth case comes first. When an auto-sized (NaN width) column
        /// that does not share free space changes width, the space left for the relative columns
        /// changes, so the widths are redistributed.
        /// </summary>
        internal void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, NotificationTarget target)
        {
            if (e.Property == TGridViewColumn.ActualWidthProperty)
            {
                if (!((d as TGridViewColumn).RelativeResize))
                {
                    if ((Double.IsNaN((d as TGridViewColumn).Width)))
                    {
                        this.RecalcColumnSize();
                    }
                }
            }

            if (TListViewHelper.ShouldNotifyGridView(target) ||
                TListViewHelper.ShouldNotifyColumn(target) ||
                TListViewHelper.ShouldNotifyColumnHeader(target))
            {
                if (this.View is TGridView)
                    (this.View as TGridView).NotifyPropertyChanged(d, e, target);
            }
            if (TListViewHelper.ShouldNotifyCellPresenter(target) ||
                TListViewHelper.ShouldNotifyItem(target) ||
                TListViewHelper.ShouldNotifyCells(target))
            {
                for (var lvi = _lviTrackingRoot; lvi != null; lvi = lvi.Next)
                    lvi.Container.NotifyPropertyChanged(d, e, target);
            }
        }

        #endregion
            
            /// <summary>
            /// Starts as true so UpdateColumnsAndSelectFirst does nothing until
            /// OnItemsSourceChanged clears it. It is then set back to true on the first run that
            /// finds the control visible with height.
            /// </summary>
            private bool _isInitialized = true;
        /// <summary>
        /// In design mode it returns before any handler is attached, so the designer gets a plain
        /// list. Recycling mode reuses row containers, which is why PrepareContainerForItemOverride
        /// resets their focus flag.
        /// </summary>
        public TListView()
        {
            if (Helper.IsInDesignMode())
            {
                return;
            }

            AddHandler(TListView.OnClearChildrenOverrideEvent, new RoutedEventHandler(OnClearChildrenOverride));
            VirtualizingStackPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(TListView_IsVisibleChanged);
            IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(TListView_IsKeyboardFocusedChanged);
            PreviewKeyDown += new KeyEventHandler(TListView_PreviewKeyDown);
            PreviewMouseWheel += new MouseWheelEventHandler(TListView_PreviewMouseWheel);
        }

        /// <summary>
        /// A standard wheel notch has Delta 120, which gives 1 after dividing by 100, and the sign
        /// sets the direction. One notch moves up to three lines, and only one when the viewport is
        /// 3 or less high. The event is marked handled, so the ScrollViewer's own wheel scrolling
        /// does not also run.
        /// </summary>
        void TListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = GetScrollViewer();

            var numberOfScrolls = e.Delta / 100;

            if (numberOfScrolls < 0)
            {
                scrollViewer.LineDown();

                if (scrollViewer.ViewportHeight > 3)
                    scrollViewer.LineDown();

                if (scrollViewer.ViewportHeight > 3)
                    scrollViewer.LineDown();

            }
            else if (numberOfScrolls > 0)
            {
                scrollViewer.LineUp();

                if (scrollViewer.ViewportHeight > 3)
                    scrollViewer.LineUp();

                if (scrollViewer.ViewportHeight > 3)
                    scrollViewer.LineUp();

            }

            e.Handled = true;
        }

        /// <summary>
        /// With auto filter enabled, keys that are not let through can go to the search box. Shift,
        /// Ctrl, Page Up/Down, Home, End and Ctrl+C are let through unchanged to the normal
        /// handling. Arrow keys move the selection only while the search box is not focused.
        /// </summary>
        void TListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsAutoFilterEnabled)
            {
                if ((e.Key == Key.LeftShift) || (e.Key == Key.RightShift)
              || (e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl)
              || (e.Key == Key.Next) || (e.Key == Key.Prior)
              || (e.Key == Key.Home) || (e.Key == Key.End))
                { return; }
                if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
                { return; }

                var gp = Helper.FindVisualChild<TGridViewGroupPanel>(this);
                var isSearchBoxFocused = gp != null && gp.IsSearchBoxFocused();


                var hasSearchText = gp != null && gp.IsSearchBoxFilled();

                // Ctrl+A in an empty, focused search box selects all rows. Keyboard focus then
                // moves to the first realized container that is not a group header, so later keys
                // act on the list.
                if (isSearchBoxFocused &&
                    !hasSearchText &&
                    e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    SelectAll();

                    if (Items.Count > 0)
                    {
                        for (int i = 0; i < Items.Count; i++)
                        {
                            if (!(Items[i] is TCollectionViewGroup))
                            {
                                var c = ItemContainerGenerator.ContainerFromIndex(i) as TListViewItem;
                                if (c != null)
                                {
                                    c.Focus();
                                    break;
                                }
                            }
                        }
                    }

                    e.Handled = true;
                }
                else if (!isSearchBoxFocused)
                {
                    if (e.Key == Key.Left)
                    {
                        CloseGroup(e);
                    }
                    else if (e.Key == Key.Right)
                    {
                        ExpandGroup(e);
                    }
                    else if (e.Key == Key.Down)
                    {
                        MoveDown();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Up)
                    {
                        MoveUp();
                        e.Handled = true;
                    }
                }

                // Back and Delete clear the search box when it is not focused. The group panel's
                // return value decides whether the key counts as handled.
                if ((e.Key == Key.Back || e.Key == Key.Delete) && gp != null)
                {
                    e.Handled = gp.ClearSearchBoxIfNotFocused();
                }
            }
            else
            {
                // Without auto filter, only Up and Down are taken over, again only while the
                // search box is not focused.
                var gp = Helper.FindVisualChild<TGridViewGroupPanel>(this);
                var isSearchBoxFocused = gp != null && gp.IsSearchBoxFocused();

                if (!isSearchBoxFocused)
                {
                    if (e.Key == Key.Down)
                    {
                        MoveDown();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Up)
                    {
                        MoveUp();
                        e.Handled = true;
                    }
                }
            }
        }

        public event EventHandler FilterChangedEventHandler;

        /// <summary>
        /// Passes the collection view's filter-changed notification on to this control's
        /// subscribers, with the view as sender.
        /// </summary>
        private void view_FilterChangedEventHandler(object sender, EventArgs e)
        {
            if (FilterChangedEventHandler != null)
                FilterChangedEventHandler(sender, e);
        }

        /// <summary>
        /// Moves view state across a source switch. From the old view it unhooks the callbacks and
        /// copies clones of its groupings and sorts plus its filter strings into fields. The new
        /// view is hooked to selection and scroll sync, gets that state once, and then the fields
        /// are cleared.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            var newView = CollectionViewSource.GetDefaultView(newValue) as TCollectionView;
            var oldView = CollectionViewSource.GetDefaultView(oldValue) as TCollectionView;
            if (oldView != null)
            {
                oldView.FilterChangedEventHandler -= view_FilterChangedEventHandler;
                oldView.TrySetCurrentItem = null;
                oldView.SyncViewPosition = null;
            }
            if (newView != null)
            {
                newView.FilterChangedEventHandler += view_FilterChangedEventHandler;
                newView.TrySetCurrentItem = new TCollectionView.dlgTrySetCurrentItem(SetSelectedItem_ex);
                newView.SyncViewPosition = new TCollectionView.dlgSyncViewPos(SyncViewPosition);
                newView.HeaderFontWeight = HeaderFontWeight;
            }
            // Allows UpdateColumnsAndSelectFirst to run again for the new source.
            _isInitialized = false;
            if (oldView != null)
            {
                oldView.CollectionChanged -= OnICollectionViewChanged;
                _groupDescriptions = new List<TGroupDescription>();
                foreach (TGroupDescription item in oldView.GroupDescriptions)
                {
                    _groupDescriptions.Add(item.Clone() as TGroupDescription);
                }
                _sortDescriptions = new List<TSortDescription>();
                foreach (TSortDescription item in oldView.TSortDescriptions)
                {
                    _sortDescriptions.Add(item.Clone() as TSortDescription);
                }
                // Without custom filter data on the old view, only the visible filter is reset.
                // The invisible filter keeps its current value.
                if (oldView.CustomFilterGroupSort == null)
                {
                    _filterString = "";
                }
                else
                {
                    _filterString = oldView.CustomFilterGroupSort.FilterStringAccess ?? "";
                    InvisiblefilterString = oldView.CustomFilterGroupSort.InvisibleFilterStringAccess ?? "";
                }
            }
            if (newView != null)
            {
                newView.CollectionChanged += OnICollectionViewChanged;
                // _sortDescriptions and _groupDescriptions are non-null only right after an old
                // view was captured, so a first source, or a source set while none was there,
                // skips the carry-over.
                if (_filterString != null && _sortDescriptions != null && _groupDescriptions != null)
                {
                    if (newView.CustomFilterGroupSort != null)
                    {
                        // When the new view's filters differ, the captured ones are written into
                        // it and its groupings are cleared. They are rebuilt below from the
                        // captured list.
                        if (newView.CustomFilterGroupSort.FilterStringAccess != _filterString || newView.CustomFilterGroupSort.InvisibleFilterStringAccess != InvisiblefilterString)
                        {
                            newView.CustomFilterGroupSort.FilterStringAccess = _filterString;
                            newView.CustomFilterGroupSort.InvisibleFilterStringAccess = InvisiblefilterString;
                            newView.GroupDescriptions.Clear();
                        }
                    }
                    if (newView.GroupDescriptions.Count != 0 || _groupDescriptions.Count != 0)
                    {
                        newView.GroupDescriptions.Clear();
                        foreach (var item in _groupDescriptions)
                        {
                            newView.GroupDescriptions.Add(item);
                        }
                    }
                    if (newView.TSortDescriptions.Count != 0 || _sortDescriptions.Count != 0)
                    {
                        newView.TSortDescriptions.Clear();
                        foreach (var item in _sortDescriptions)
                        {
                            newView.TSortDescriptions.Add(item);
                        }
                    }
                    // Clearing the captured state makes the carry-over happen once per switch. The
                    // InvisiblefilterString setter turns null into "".
                    _filterString = null;
                    InvisiblefilterString = null;
                    _sortDescriptions = null;
                    _groupDescriptions = null;
                }
                // Adds the columns' default sort only if the new view has no sort after the
                // carry-over.
                SetDefaultSort(false);
            }
            UpdateColumnsAndSelectFirst();
            CheckAutoSize();
        }

        /// <summary>
        /// With AutoWidth on, each realized column header receives the current item count through
        /// ShouldFitToLargestText.
        /// </summary>
        private void CheckAutoSize()
        {
            if (AutoWidth && this.View is TGridView)
            {
                foreach (TGridViewColumn column in (this.View as TGridView).Columns)
                {
                    if (column.ColumnHeader != null)
                    {
                        column.ColumnHeader.ShouldFitToLargestText = this.Items.Count;
                    }
                }
            }
        }

        private void SyncViewPosition(object item)
        {
            ScrollIntoView(item);
        }

        public void Refresh()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                source.Refresh();
            }
        }

        /// <summary>
        /// Runs once per source: it needs a view, visibility and a non-zero height, and
        /// _isInitialized still false. It updates column sort arrows and widths, refreshes the view
        /// or raises its refresh events, and sets up the initial selection. Scrolling is queued at
        /// Loaded priority, so it runs after layout has made the containers.
        /// </summary>
        private void UpdateColumnsAndSelectFirst()
        {
            var source = GetCollectionView();
            if (source != null && this.IsVisible && this.ActualHeight > 0 && !_isInitialized)
            {
                _isInitialized = true;
                if (this.View is TGridView)
                {
                    foreach (TGridViewColumn column in (this.View as TGridView).Columns)
                    {
                        column.SortDirection = null;
                        // The arrow shown on a column is the direction of the sort whose property
                        // matches the column's SortProperty. Columns with no match get null.
                        foreach (TSortDescription sort in source.TSortDescriptions)
                        {
                            if (sort.PropertyName == column.SortProperty)
                            {
                                column.SortDirection = sort.Direction;
                            }
                        }
                        // For auto-sized columns, writing the current ActualWidth and then NaN
                        // back makes the grid measure the column to its content again.
                        if (Double.IsNaN(column.Width))
                        {
                            column.Width = column.ActualWidth;
                            column.Width = Double.NaN;
                        }
                    }
                    RecalcColumnSize();
                }

                if (source.NeedsReferesh)
                {
                    source.Refresh();
                }
                else
                {
                    source.RaiseRefreshEvents();
                }
                var enumer = source.GetEnumerator();
                // If the view has an item and AutoSelectFirstItem is on, the first item is
                // selected only when nothing is selected yet. An empty view, or
                // AutoSelectFirstItem off, clears the selection.
                if (enumer.MoveNext() && AutoSelectFirstItem)
                {
                    if (this.SelectedIndex == -1)
                    {
                        SetSelectedItem_ex(enumer.Current);
                    }
                }
                else
                {
                    SetSelectedItem_ex(null);
                }

                this.Dispatcher.BeginInvoke(new Action(ScrollSelectedItemIntoView), DispatcherPriority.Loaded);
            }
        }

        protected virtual void OnSorting(object sender, TGridViewSortingEventArgs e)
        {
            if (Sorting != null)
                Sorting(this, e);
        }

        public void NoGroup()
        {
            ClearGroup();
        }

        /// <summary>
        /// All groups get the expanded flag without raising events. Then each leaf group is
        /// expanded through the programmatic setter.
        /// </summary>
        public void ExpandAllGroups()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                foreach (TCollectionViewGroup group in source.GetAllGroups())
                {
                    if (!group.IsExpandedNoEvent)
                    {
                        group.IsExpandedNoEvent = true;
                    }
                }
                foreach (TCollectionViewGroup.LevelGroup leaf in source.GetAllGroupsLeaves())
                {
                    leaf.Group.SetIsExpandedProgrammatically(true);
                }
            }
        }

        /// <summary>
        /// Swapping the View moves the parent link and the Sorting subscription to the new grid
        /// view and adds default sorting. Becoming visible retries the initial setup when
        /// AutoSelectFirstItem is on. A width change redistributes the column widths.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ListView.ViewProperty)
            {
                if (e.OldValue is TGridView)
                {
                    var old = e.OldValue as TGridView;
                    old.ParentListView = null;
                    old.Sorting -= this.OnSorting;
                }
                if (e.NewValue is TGridView)
                {
                    var new_ = e.NewValue as TGridView;
                    new_.ParentListView = this;
                    new_.Sorting += this.OnSorting;
                    this.SetDefaultSort();
                }
            }
            else if (e.Property == IsVisibleProperty && this.AutoSelectFirstItem)
            {
                this.UpdateColumnsAndSelectFirst();
            }
            else if (e.Property == ActualWidthProperty)
            {
                this.RecalcColumnSize();
            }
            else if (e.Property == ActualHeightProperty)
            {
                // The first growth from zero height before initialization refreshes the view and
                // sets the first-item selection. It does not set _isInitialized, so the full
                // UpdateColumnsAndSelectFirst can still run afterwards.
                if (!_isInitialized)
                    if ((double)e.OldValue == 0 && (double)e.NewValue > 0)
                    {
                        var source = GetCollectionView();
                        if (source != null)
                        {
                            if (source.NeedsReferesh)
                            {
                                source.Refresh();
                            }
                            else
                            {
                                source.RaiseRefreshEvents();
                            }
                            var enumer = source.GetEnumerator();
                            if (enumer.MoveNext() && AutoSelectFirstItem)
                            {
                                SetSelectedItem_ex(enumer.Current);
                            }
                            else
                            {
                                SetSelectedItem_ex(null);
                            }
                        }
                    }


            }
        }

        /// <summary>
        /// Width available for the columns. The vertical scrollbar found inside the ScrollViewer
        /// counts with 2 extra, or 25 if none is found, and the group indent and 10 more are
        /// subtracted. For example, 800 wide with a 17 scrollbar and MaxGroupLevel 20 gives 800 -
        /// 19 - 20 - 10 = 751.
        /// </summary>
        public double FreeWidth
        {
            get
            {
                var scroll = GetScrollViewer();
                if (scroll != null)
                {
                    var vsc = new List<ScrollBar>(Helper.FindVisualChildren<ScrollBar>(scroll)).Where(n => n.Orientation == Orientation.Vertical && ReferenceEquals(n.TemplatedParent, scroll)).FirstOrDefault();
                    var scrollbarsize = (vsc != null ? Math.Max(vsc.ActualWidth, vsc.Width) + 2 : 25);
                    return scroll.ActualWidth - scrollbarsize - (MaxGroupLevel) - 10;
                }
                return 0;
            }
        }

        /// <summary>
        /// Visible fixed columns take their current width out of the free width. Visible relative
        /// columns share the rest in proportion to their current widths. For example, with 751 free
        /// and a fixed 100, 651 is left; relative columns at 200 and 100 become 434 and 217.
        /// </summary>
        public void RecalcColumnSize()
        {
            var gv = this.View as TGridView;
            if (GetScrollViewer() != null && gv != null && this.ItemsSource != null)
            {
                //get free space
                double w = FreeWidth;

                //get sum of ratios
                double size = 0;
                foreach (TGridViewColumn item in gv.Columns)
                {
                    if (item.NewVisibility == Visibility.Visible)
                    {
                        if (item.RelativeResize)
                        {
                            size += item.ActualWidth;
                        }
                        else
                        {
                            w -= item.ActualWidth;
                        }
                    }
                }

                //resize grid
                foreach (TGridViewColumn item in gv.Columns)
                {
                    if (item.RelativeResize)
                    {
                        // Hidden relative columns also get a width, but MaxWidth 0 keeps them
                        // collapsed. Visible ones get an open MaxWidth again.
                        item.Width = Math.Max(0, (item.ActualWidth / size) * w);
                        if (item.NewVisibility == Visibility.Visible)
                        {
                            item.MaxWidth = Double.MaxValue;
                        }
                        else
                        {
                            item.MaxWidth = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds a sort for each default sort column with a SortProperty, in SortIndex order, and
        /// sets its arrow. It runs only when the view has no sorts, unless forced, in which case
        /// the existing sorts are removed first.
        /// </summary>
        public void SetDefaultSort(bool bForce = false)
        {
            var gv = this.View as TGridView;
            var source = GetCollectionView();
            if (gv != null && source != null && ((source.TSortDescriptions.Count == 0) | bForce))
            {
                if (bForce)
                {
                    source.TSortDescriptions.Clear();
                }
                foreach (TGridViewColumn item in gv.Columns.OrderBy(n => (n as TGridViewColumn).SortIndex))
                {
                    if (item.IsDefaultSortColumn && !String.IsNullOrEmpty(item.SortProperty))
                    {
                        source.TSortDescriptions.Add(new TSortDescription(item.SortProperty, item.GetHeaderText(), item.DefaultSortDirection, item.SortIndex));
                        item.SortDirection = item.DefaultSortDirection;
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 without a view. GetCurrentItemCount below returns 0 in the same case, so
        /// callers can tell "no view" apart only through this method.
        /// </summary>
        public int GetElementsFromCollectionView()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                return source.ItemCount;
            }
            return -1;
        }

        public System.Collections.ArrayList GetFlattenedList()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                return source.FlattenedList;
            }
            return null;
        }

        public int GetAllElementsFromCollectionView()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                return source.AllItemCount;
            }
            return -1;
        }

        public TCollectionView GetTCollectionView()
        {
            return GetCollectionView();
        }

        /// <summary>
        /// Resolves the default view of the current ItemsSource. It is null when the source has
        /// none, or when the default view is not a TCollectionView, and all filter, sort and group
        /// helpers then fall back or do nothing.
        /// </summary>
        private TCollectionView GetCollectionView()
        {
            return CollectionViewSource.GetDefaultView(ItemsSource) as TCollectionView;
        }

        #region MaxGroupLevel

        public int MaxGroupLevel
        {
            get { return (int)GetValue(MaxGroupLevelProperty); }
            private set { SetValue(MaxGroupLevelPropertyKey, value); }
        }

        /// <summary>
        /// Called on every view reset. For example, two nesting levels give MaxGroupLevel 20, which
        /// FreeWidth then subtracts.
        /// </summary>
        private void UpdateMaxGroupLevel()
        {
            int level = 0;
            var source = GetCollectionView();
            if (source != null)
            {
                level = source.GetMaxGroupLevel();
            }
            MaxGroupLevel = level * 10;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

        }

        #endregion

        /// <summary>
        /// When auto scrolling is off, mouse moves with the left button held skip the base ListBox
        /// handling, so dragging does not extend the selection or scroll the list. Moves without
        /// the button still run normally.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_AllowAutoScrollWhileMouseDown ||
                e.LeftButton != MouseButtonState.Pressed)
            {
                base.OnMouseMove(e);
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TListViewItem;
        }

        protected override bool ShouldApplyItemContainerStyle(DependencyObject container, object item)
        {
            // If we don't suppress the ordinary styling mechanism for containers,
            // then our simple TListViewItem derivative will inherit the simple
            // implicit ItemContainerStyle defined for TListView and be degraded
            // back into a simple vanilla ListViewItem.
            return false;
        }

        /// <summary>
        /// With auto scrolling off, the base reaction to mouse capture changes is skipped as well,
        /// in line with OnMouseMove.
        /// </summary>
        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_AllowAutoScrollWhileMouseDown)
            {
                base.OnIsMouseCapturedChanged(e);
            }
        }

        /// <summary>
        /// When set, it replaces the template of each new row container. Otherwise the container
        /// gets ItemContainerStyle directly, because ShouldApplyItemContainerStyle turns off the
        /// normal style mechanism.
        /// </summary>
        public System.Windows.Controls.ControlTemplate ChildTemplate { get; set; }

        /// <summary>
        /// Each new row gets the template selector, its template or style, and a back link to this
        /// list. It is added to the tracking list unless already there, so broadcasts reach it
        /// once.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            TListViewItem item = new TListViewItem();
            item.TemplateSelector = TemplateSelector;
            if (ChildTemplate != null)
            {
                item.Template = ChildTemplate;
            }
            else
            {
                item.Style = this.ItemContainerStyle;
            }
            item.ParentListView = this;
            if (!RootContains(item))
                item.Tracker.StartTracking(ref _lviTrackingRoot);
            return item as DependencyObject;
        }

        // Default responder to clear containers without also clearing the
        // TListViewItem parent pointers of reusable containers.
        private void OnClearChildrenOverride(object sender, RoutedEventArgs e)
        {
            // Next is read before StopTracking unlinks the current node, so the walk can go on
            // after removal.
            ContainerTracking<TListViewItem> next, curr = _lviTrackingRoot;
            while (curr != null) { next = curr.Next; curr.StopTracking(ref _lviTrackingRoot); curr = next; }
        }

        /// <summary>
        /// With recycling a container can still carry the focus flag from its previous item, so the
        /// flag is reset before the base prepares it for the new item.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var it = (TListViewItem)ItemContainerGenerator.ContainerFromItem(item);
            it.IsTFocused = false;
            base.PrepareContainerForItemOverride(element, item);
        }

        // Does an item container exist in our main tree?
        private bool RootContains(DependencyObject element)
        {
            for (ContainerTracking<TListViewItem> lvi = _lviTrackingRoot; lvi != null; lvi = lvi.Next)
                if (ReferenceEquals(lvi.Container, element))
                    return true;
            return false;
        }


        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        public static readonly DependencyProperty FocusedItemProperty =
            DependencyProperty.Register("FocusedItem", typeof(Object), typeof(TListView));

        /// <summary>
        /// Marks the row holding the focused item through IsTFocused. The setter clears the flag on
        /// the old item's container and sets it on the new one. Rows without a realized container
        /// are skipped.
        /// </summary>
        public Object FocusedItem
        {
            get { return GetValue(FocusedItemProperty); }
            private set
            {
                var temp = GetValue(FocusedItemProperty);

                if (temp != null)
                {
                    var it = this.ItemContainerGenerator.ContainerFromItem(temp) as TListViewItem;
                    if (it != null)
                    {
                        it.IsTFocused = false;
                    }
                }
                // Setting null first makes the property raise a change even when the same item is
                // assigned again.
                base.SetValue(FocusedItemProperty, null);
                SetValue(FocusedItemProperty, value);
                if (value != null)
                {
                    var it = this.ItemContainerGenerator.ContainerFromItem(value) as TListViewItem;
                    if (it != null)
                    {
                        it.IsTFocused = true;
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard focus on a row container makes its item the focused item, and focus on a group
        /// clears it. Focus anywhere else leaves FocusedItem unchanged.
        /// </summary>
        void SelectionChangedEx()
        {
            var temp = Keyboard.FocusedElement;

            if (temp is TListViewItem)
            {
                FocusedItem = this.ItemContainerGenerator.ItemFromContainer(temp as TListViewItem);
            }
            else if (temp is TCollectionViewGroup)
            {
                FocusedItem = null;
            }
        }

        /// <summary>
        /// FocusedItem is updated before the base raises SelectionChanged, so handlers see the new
        /// value.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChangedEx();
            base.OnSelectionChanged(e);

        }

        public void SetSelectedItems(IEnumerable items)
        {
            base.SetSelectedItems(items);
        }

        /// <summary>
        /// Clears any multi-selection, then sets the item by way of null so selection change logic
        /// runs even for the same item. FocusedItem is kept in step. The collection view calls this
        /// through its TrySetCurrentItem callback.
        /// </summary>
        public void SetSelectedItem_ex(object selectedItem)
        {
            if ((SelectionMode != SelectionMode.Single))
            {
                SelectedItems.Clear();
            }
            SelectedItem = null;
            SelectedItem = selectedItem;
            FocusedItem = selectedItem;
        }

        /// <summary>
        /// Up and Down skip the base ListBox handling, so only MoveDown and MoveUp move the
        /// selection. The result is negated, so a move that cannot happen, such as Down on the last
        /// row, is marked handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key != Key.Down && e.Key != Key.Up)
            {
                base.OnKeyDown(e);
            }
            switch (e.Key)
            {
                // focus next group
                case Key.Right:
                case Key.Add:
                    ExpandGroup(e);
                    break;

                // focus previous group
                case Key.Left:
                case Key.Subtract:
                    CloseGroup(e);
                    break;

                // copy text to clipboard
                case Key.C:
                    // Ctrl+C copies the selection, and Ctrl+Shift+C copies the single field named
                    // by CopySingleField.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                        CopyClipboard((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
                    break;

                // move selection down
                case Key.Down:
                    e.Handled = !MoveDown();
                    break;

                // move selection up
                case Key.Up:
                    e.Handled = !MoveUp();
                    break;
            }
        }

        /// <summary>
        /// Target is the row after the selection. The view first scrolls if the target is above the
        /// top, otherwise if it is at or below the last visible row. Then selection moves there. It
        /// returns false when the target is outside the list or no ScrollViewer exists.
        /// </summary>
        private bool MoveDown(int? scrollTo = null)
        {
            scrollTo = scrollTo == null ? this.SelectedIndex + 1 : scrollTo + 1;
            if (scrollTo >= 0 && scrollTo < Items.Count)
            {
                var sv = GetScrollViewer();
                if (sv != null)
                {
                    if (!MoveUpImpl(scrollTo, sv))
                    {
                        MoveDownImpl(scrollTo, sv);
                    }
                }
                else
                {
                    return false;
                }

                // Shift with multi-select keeps a copy of the current selection. If the target is
                // already selected, the row just left is removed from the copy, so moving back
                // over a range shrinks it. The copy is added back between the two SelectedIndex
                // assignments.
                if (Keyboard.Modifiers == ModifierKeys.Shift && SelectionMode != SelectionMode.Single)
                {
                    var temp1 = this.SelectedItems.OfType<Object>().ToList<Object>();
                    if (scrollTo.Value - 1 >= 0 && temp1.Contains(Items[scrollTo.Value]))
                    {
                        temp1.Remove(Items[scrollTo.Value - 1]);
                    }
                    SelectedIndex = scrollTo.Value;
                    foreach (var item in temp1)
                    {
                        this.SelectedItems.Add(item);
                    }
                    SelectedIndex = scrollTo.Value;
                }
                else
                {
                    SelectedIndex = scrollTo.Value;
                    FocusedItem = this.SelectedItem;
                    SetSelectedItem_ex(this.SelectedItem);
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// One LineDown is tried first. With the last visible index at 20, a target of 20 needs
        /// only that line. A target of 21 is still at or past the bumped index of 21, so
        /// ScrollIntoView centres it.
        /// </summary>
        private bool MoveDownImpl(int? scrollTo, ScrollViewer sv)
        {
            var lastVisibleIndex = GetLastVisibleIndex();
            if (scrollTo >= lastVisibleIndex)
            {
                sv.LineDown();
                lastVisibleIndex++;
                if (scrollTo >= lastVisibleIndex)
                {
                    ScrollIntoView(Items[scrollTo.Value]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The target is the row before the selection. At the top, with target below 0, nothing
        /// moves and true is returned. Otherwise scrolling and Shift handling match MoveDown,
        /// mirrored upwards.
        /// </summary>
        private bool MoveUp(int? scrollTo = null)
        {
            scrollTo = scrollTo == null ? this.SelectedIndex - 1 : scrollTo + 1;
            if (scrollTo < 0)
            {
                return true;
            }
            else
            {
                var sv = GetScrollViewer();
                if (sv != null)
                {
                    if (!MoveUpImpl(scrollTo, sv))
                    {
                        MoveDownImpl(scrollTo, sv);
                    }

                    if (Keyboard.Modifiers == ModifierKeys.Shift && SelectionMode != SelectionMode.Single)
                    {
                        var temp1 = this.SelectedItems.OfType<Object>().ToList<Object>();
                        if (scrollTo.Value + 1 < Items.Count && temp1.Contains(Items[scrollTo.Value]))
                        {
                            temp1.Remove(Items[scrollTo.Value + 1]);
                        }
                        SelectedIndex = scrollTo.Value;
                        foreach (var item in temp1)
                        {
                            this.SelectedItems.Add(item);
                        }
                        SelectedIndex = scrollTo.Value;
                    }
                    else
                    {
                        SelectedIndex = scrollTo.Value;
                        FocusedItem = this.SelectedItem;
                        SetSelectedItem_ex(this.SelectedItem);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Upward match of MoveDownImpl. With the first visible index at 10, a target of 9 needs
        /// one LineUp, while a target of 5 goes through ScrollIntoView. It returns false when no
        /// scroll was needed, so the caller then tries the downward check.
        /// </summary>
        private bool MoveUpImpl(int? scrollTo, ScrollViewer sv)
        {
            if (scrollTo >= 0 && scrollTo < Items.Count)
            {
                var index = GetFirstVisibleIndex();
                if (scrollTo < index)
                {
                    sv.LineUp();
                    index--;
                    if (scrollTo < index)
                    {
                        ScrollIntoView(Items[scrollTo.Value]);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Expands the selected group, or, for the Add key on a plain item, the group that holds
        /// the item. Right on a plain item does nothing. Ctrl expands every collapsed group on the
        /// same level without events and rebuilds the flattened list once. The group is then
        /// selected and scrolled into view.
        /// </summary>
        private void ExpandGroup(KeyEventArgs e)
        {
            if (this.SelectedItem != null)
            {
                var item = SelectedItem as TCollectionViewGroup;
                var col = GetCollectionView();
                if (item == null)
                {
                    if (e.Key == Key.Right)
                    {
                        return;
                    }
                    item = col.FindGroupFromItem(this.SelectedItem);
                }

                if (item != null)
                {
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        foreach (var it in col.GetNotExpandedGroups())
                        {
                            if (it.Level == item.Level)
                                it.IsExpandedNoEvent = true;
                        }
                        col.RebuildFlattened();
                    }
                    else
                    {
                        item.SetIsExpandedProgrammatically(true);
                    }
                }

                if (item != null)
                {
                    SetSelectedItem_ex(item);
                    ScrollIntoView(item);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Collapses the selected group, or the group of the selected item. A group that is already
        /// collapsed passes on to its parent, so repeated Left climbs the tree. Ctrl collapses all
        /// expanded groups on that level with one rebuild.
        /// </summary>
        private void CloseGroup(KeyEventArgs e)
        {
            if (this.SelectedItem != null)
            {
                var item = SelectedItem as TCollectionViewGroup;
                var col = GetCollectionView();
                if (item == null)
                {
                    item = col.FindGroupFromItem(this.SelectedItem);
                    if (item == null && e.Key == Key.Left)
                    {
                        return;
                    }
                }
                else if (item != null && !item.IsExpanded)
                {
                    item = item.GetParent();
                }

                if ((item != null))
                {
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        foreach (var it in col.GetExpandedGroups())
                        {
                            if (it.Level == item.Level)
                                it.IsExpandedNoEvent = false;
                        }
                        col.RebuildFlattened();
                    }
                    else
                    {
                        item.SetIsExpandedProgrammatically(false);
                    }
                    e.Handled = true;
                }
                // Selection moves to the collapsed group only when it has a parent, so collapsing
                // a top-level group leaves the selection as it is.
                if (item != null && item.GetParent() != null)
                {
                    SetSelectedItem_ex(item);
                }
            }
        }

        /// <summary>
        /// Builds tab-separated text: a header row, then one line per selected item in list order.
        /// Shift with CopySingleField set copies only the matching columns, with no header, no
        /// separating tabs and no line break cleanup. Any exception is shown in a message box and
        /// nothing is copied.
        /// </summary>
        private void CopyClipboard(bool bShiftPressed)
        {
            // Shift counts only when a single field has been configured. Otherwise a full copy is
            // made.
            bShiftPressed &= this.CopySingleField != null;

            try
            {
                StringBuilder sb = new StringBuilder();
                var gv = this.View as TGridView;
                var cc = new ContentControl();
                var singleIDs = new List<int>();

                if (!bShiftPressed)
                {
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        // Only columns with a display binding or a CopyProperty add header text.
                        // Tabs are still placed by column position, so the header row lines up
                        // with the data rows.
                        if (gv.Columns[i].DisplayMemberBinding != null || (gv.Columns[i] as TGridViewColumn).CopyProperty != null)
                        {
                            if (!(gv.Columns[i].Header is TextBlock || gv.Columns[i].Header is StackPanel))
                            {
                                if (gv.Columns[i].Header != null)
                                    sb.Append(gv.Columns[i].Header.ToString());

                                AppendTabIfNotEnd(i, gv.Columns.Count, sb);
                            }
                            else
                            {
                                var hText = gv.Columns[i].Header as TextBlock;
                                var hTextButton = gv.Columns[i].Header as StackPanel;
                                if (hText != null)
                                {
                                    if (hText.ToolTip != null)
                                    {
                                        if (hText.ToolTip is ToolTip)
                                        {
                                            // A header's tooltip text has each ", " turned into a
                                            // tab. A header tooltip that lists several values thus
                                            // fills several columns, which matches CopyProperty
                                            // values separated by semicolons.
                                            var tooltip = ((hText.ToolTip as ToolTip).Content as TextBlock);
                                            if (tooltip != null)
                                                sb.Append(tooltip.Text.Replace(", ", "\t"));
                                            else
                                                sb.Append(hText.ToolTip.ToString().Replace(", ", "\t"));
                                        }
                                        else
                                        {
                                            sb.Append(hText.ToolTip.ToString().Replace(", ", "\t"));
                                        }
                                    }
                                    else
                                        sb.Append(hText.Text.Replace(", ", "\t"));
                                }
                                else if (hTextButton != null)
                                {
                                    if (hTextButton.ToolTip != null)
                                    {
                                        sb.Append(hTextButton.ToolTip.ToString().Replace(", ", "\t"));
                                    }
                                    else
                                    {
                                        sb.Append("?");
                                    }
                                }
                                AppendTabIfNotEnd(i, gv.Columns.Count, sb);
                            }
                        }
                    }
                    sb.AppendLine();
                }
                // Selected groups are replaced by all their items, found recursively. Duplicates
                // from overlapping selections are removed before sorting by position in Items.
                var list1 = new List<object>(this.SelectedItems.OfType<object>().Where<object>(n => !(n is TCollectionViewGroup)));
                foreach (TCollectionViewGroup group in this.SelectedItems.OfType<object>().Where<object>(n => (n is TCollectionViewGroup)))
                {
                    list1.AddRange(group.GetItemsRecursive().OfType<object>());
                }
                list1 = new List<object>(list1.Distinct<object>());
                //only take ordered ones than swap them
                //geht 1000 mal schneller, als einfach this.SelectedItems.OfType<object>().OrderBy(n=>this.Items.IndexOf(n))
                var list2 = new List<KeyValuePair<int, object>>();
                foreach (var item in list1)
                {
                    list2.Add(new KeyValuePair<int, object>(this.Items.IndexOf(item), item));
                }
                list1 = list2.OrderBy(n => n.Key).Select(n => n.Value).ToList();

                // Collects the indexes of the columns whose binding path, or CopyProperty, equals
                // CopySingleField. Only those are written in single-field mode.
                if (bShiftPressed)
                {
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        var b = gv.Columns[i].DisplayMemberBinding as Binding;
                        if (b != null && b.Path != null && b.Path.Path == CopySingleField)
                        {
                            singleIDs.Add(i);
                        }
                        else if (gv.Columns[i] is TGridViewColumn && ((gv.Columns[i] as TGridViewColumn).CopyProperty == CopySingleField))
                        {
                            singleIDs.Add(i);
                        }
                    }
                }
                foreach (object item in list1)
                {
                    // The throwaway ContentControl takes each item as its DataContext, so a
                    // column's DisplayMemberBinding can be set on it to read the cell value.
                    cc.DataContext = item;
                    for (int j = 0; j < gv.Columns.Count; j++)
                    {
                        if (!bShiftPressed || singleIDs.Contains(j))
                        {
                            if (((gv.Columns[j] as TGridViewColumn).CopyProperty != null))
                            {
                                try
                                {
                                    bool multiplespaces = false;
                                    // CopyProperty lists property paths separated by spaces or by
                                    // semicolons, whichever gives more parts. With semicolons, the
                                    // last part is followed by a tab. For example, "A.B;C" gives 2
                                    // parts against 1, so the output is value, space, value, tab.
                                    var temp = (gv.Columns[j] as TGridViewColumn).CopyProperty.Split(new char[] { ' ' });
                                    var temp1 = (gv.Columns[j] as TGridViewColumn).CopyProperty.Split(new char[] { ';' });
                                    if (temp1.Length > temp.Length)
                                    {
                                        multiplespaces = true;
                                        temp = temp1;
                                    }
                                    for (int i = 0; i < temp.Length; i++)
                                    {
                                        var temp2 = temp[i].Split(new char[] { '.' });
                                        var temp3 = item;
                                        for (int p = 0; p < temp2.Length; p++)
                                        {
                                            var tt = temp2[p];
                                            // A part ending in "()" is a conversion. ToJaNein()
                                            // turns a bool into "Ja" or "Nein" and leaves other
                                            // values as they are. Any other name gives null. The
                                            // ToString call below then throws, the inner catch
                                            // swallows it, and the rest of that column is left
                                            // out.
                                            if (tt.EndsWith("()"))
                                            {
                                                switch (tt)
                                                {
                                                    case "ToJaNein()":
                                                        if ((temp3 is bool) && ((bool)temp3))
                                                        {
                                                            temp3 = "Ja";
                                                        }
                                                        else if ((temp3 is bool) && (!(bool)temp3))
                                                        {
                                                            temp3 = "Nein";
                                                        }
                                                        break;
                                                    default:
                                                        temp3 = null;
                                                        break;
                                                }
                                            }
                                            else if (!(temp3 is String && ((string)temp3) == ""))
                                            {
                                                // Each dotted segment is read by reflection from the
                                                // current value, with null turned into "". An empty
                                                // string stops further segments from being read, so
                                                // a null midway yields an empty cell.
                                                temp3 = new DynamicAccessor(temp3.GetType().GetProperty(tt)).Get(temp3) ?? "";
                                            }
                                        }
                                        AppendContent(sb, temp3.ToString(), !bShiftPressed);
                                        if (i == temp.Length - 1)
                                        {
                                            if (multiplespaces)
                                            {
                                                sb.Append("\t");
                                            }
                                            else
                                            {
                                                sb.Append(" ");
                                            }
                                        }
                                        else
                                        {
                                            sb.Append(" ");
                                        }
                                    }
                                }
                                catch
                                {

                                }

                                if (!bShiftPressed && j + 1 < gv.Columns.Count)
                                {
                                    sb.Append("\t");
                                }
                            }
                            else if (gv.Columns[j].DisplayMemberBinding != null)
                            {
                                // Setting the binding on the ContentControl evaluates the column's
                                // binding against the item. A null result writes nothing, but the
                                // tab still keeps the columns aligned.
                                BindingOperations.SetBinding(cc, ContentControl.ContentProperty, gv.Columns[j].DisplayMemberBinding);
                                if (cc.Content != null)
                                {
                                    AppendContent(sb, cc.Content.ToString(), !bShiftPressed);
                                }
                                if (!bShiftPressed && j + 1 < gv.Columns.Count)
                                {
                                    sb.Append("\t");
                                }
                            }
                        }
                    }
                    sb.AppendLine();
                }

                var clipboard = sb.ToString();
                // In single-field mode the trailing line break, and spaces before it, are removed,
                // so pasting one value adds no new line.
                if (bShiftPressed && clipboard.EndsWith("\r\n"))
                {
                    clipboard = clipboard.TrimEnd(new char[] { '\r', '\n', ' ' });
                }
                Clipboard.SetText(clipboard);
            }
            catch (Exception e)
            {
                // The error text is shown through the dispatcher in a modal message box, with the
                // exception message appended.
                this.Dispatcher.Invoke((Action)(() => TMessageBox.Show("Fehler beim Kopieren der Elemente:\r\n" + e.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand, true)), null);
            }
        }

        /// <summary>
        /// For multi-column copies, CR is dropped and LF becomes a space, so "a\r\nb" becomes "a b"
        /// and a cell cannot break the row. Single-field copies keep the text as it is.
        /// </summary>
        private void AppendContent(StringBuilder sb, string content, bool replaceCR)
        {
            if (replaceCR)
            {
                sb.Append(content.Replace("\r", "").Replace('\n', ' '));
            }
            else
            {
                sb.Append(content);
            }
        }

        /// <summary>
        /// Adds a tab after every column but the last one. With 3 columns, tabs follow indexes 0
        /// and 1.
        /// </summary>
        private void AppendTabIfNotEnd(int iCurrent, int iCount, StringBuilder sb)
        {
            if ((iCurrent + 1) < iCount)
                sb.Append("\t");
        }

        private VirtualizingStackPanel Panel
        {
            get
            {
                return Helper.FindVisualChild<VirtualizingStackPanel>(this);
            }
        }

        /// <summary>
        /// Only a Reset, such as a refresh, regrouping or filtering of the view, triggers the width
        /// and indent recalculation. The deferred scroll to the selection is skipped while
        /// DoNotScrollIntoView is set.
        /// </summary>
        private void OnICollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RecalcColumnSize();
                UpdateMaxGroupLevel();
                if (!DoNotScrollIntoView)
                    this.Dispatcher.BeginInvoke(new Action(ScrollSelectedItemIntoView), DispatcherPriority.Normal);
            }
        }

        [DebuggerStepThrough]
        private void ScrollSelectedItemIntoView()
        {
            // UpdateLayout makes the containers exist before ScrollIntoView measures the visible
            // range. Exceptions are swallowed, because the call runs later from the dispatcher,
            // when the list may have changed.
            try
            {
                if (this.SelectedItem != null)
                {
                    this.UpdateLayout();
                    var searchbox = Helper.FindVisualChild<TGridViewGroupPanel>(this);
                    if (searchbox != null && searchbox.PART_SuchboxAccess != null)
                    {
                        var b = searchbox.PART_SuchboxAccess.IsFocused;
                    }
                    ScrollIntoView(this.SelectedItem);
                }
            }
            catch (Exception)
            {

            }
        }

        public int GetCurrentItemCount()
        {
            var cv = GetCollectionView();
            if (cv != null)
            {
                return cv.ItemCount;
            }
            else
            {
                return 0;
            }
        }

        public int GetAllItemCount()
        {
            var cv = GetCollectionView();
            if (cv != null)
            {
                return cv.AllItemCount;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Removes the selected row from Items and then selects the row that took its place. For
        /// example, removing index 2 of 5 selects the new index 2, and removing the last row, index
        /// 4, selects 3. Items.RemoveAt works only when the list is filled directly, not through
        /// ItemsSource.
        /// </summary>
        public bool RemoveSelectedAndKeepSelection()
        {
            bool result = false;
            var index = this.SelectedIndex;
            if (this.SelectedIndex != -1)
            {
                this.Items.RemoveAt(this.SelectedIndex);
                result = true;
            }
            // With no selection, index is -1 and the first branch sets -1 again, so nothing
            // changes and false is returned.
            if (this.Items.Count > index)
            {
                this.SelectedIndex = index;
            }
            else if (this.Items.Count == index && index != 0)
            {
                this.SelectedIndex = index - 1;
            }
            else if (this.Items.Count > 0)
            {
                this.SelectedIndex = 0;
            }
            return result;
        }

        public bool IsSearchTextBoxFocused()
        {
            var gp = Helper.FindVisualChild<TGridViewGroupPanel>(this);
            return gp != null && gp.IsSearchBoxFocused();
        }

        private delegate string GetString();

        /// <summary>
        /// initialisiert den Monitor der auf die Änderungen der Custom Group &amp; CustomFilter reagiert
        /// </summary>
        /// <param name="FGS_InitString"></param>
        public void InitLayout(string FGS_InitString)
        {
            // The generator handler sets the first flag once the containers exist. The next layout
            // pass restores group and sort state from the stored string, and the pass after that
            // selects the first non-group row and scrolls to the top.
            this.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            this.LayoutUpdated += TListView_LayoutUpdated;
            this._FGS_InitString = FGS_InitString;
        }

        /// <summary>
        /// Layout flags for the two-step restore started by InitLayout. The LayoutUpdated handler
        /// stays attached but does nothing while both are false.
        /// </summary>
        private string _FGS_InitString = null;
        private bool bLayoutUpdateActive = false;
        private bool bLayoutUpdateActive2 = false;

        void TListView_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.bLayoutUpdateActive)
            {
                this.bLayoutUpdateActive = false;
                this.LoadGroupSortState(_FGS_InitString);
                this.bLayoutUpdateActive2 = true;
            }
            else if(this.bLayoutUpdateActive2)
            {
                this.bLayoutUpdateActive2 = false;
                for (int i = 0; i < Items.Count; i++)
                {
                    if(!(Items[i] is TCollectionViewGroup))
                    {
                        this.SelectedItem = Items[i];
                        this.ScrollToTop();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes at the first ContainersGenerated status, so the restore is armed only once
        /// per InitLayout call.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            if (generator != null)
            {
                if (generator.Status == GeneratorStatus.ContainersGenerated)
                {
                    generator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                    this.bLayoutUpdateActive = true;
                }
            }
        }

        /// <summary>
        /// Reads lines like "Ga Name": G groups and S sorts, a or d picks ascending or descending,
        /// and after a space comes the column header text. Existing groups and sorts are cleared
        /// first. Lines with an unknown header are skipped.
        /// </summary>
        public void LoadGroupSortState(string strSavedState)
        {
            var source = GetCollectionView();
            if (source != null)
            {
                TGridView grid = this.View as TGridView;
                if (grid != null)
                {
                    ClearGroup();
                    ClearSort();
                    foreach (var item in strSavedState.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (item.StartsWith("G"))
                        {
                            string temp = item;
                            temp = temp.Substring(1);
                            bool dir = temp.StartsWith("a");
                            // Substring(2) drops the direction letter and the space that follows
                            // it, leaving only the header text.
                            temp = temp.Substring(2);
                            var col = grid.Columns.Where(n => ((TGridViewColumn)n).GetHeaderText() == temp).FirstOrDefault() as TGridViewColumn;
                            if (col != null)
                            {
                                grid.DoGroupForColumn(col, dir, false);
                            }
                        }
                        else if (item.StartsWith("S"))
                        {
                            string temp = item;
                            temp = temp.Substring(1);
                            bool dir = temp.StartsWith("a");
                            temp = temp.Substring(2);
                            var col = grid.Columns.Where(n => ((TGridViewColumn)n).GetHeaderText() == temp).FirstOrDefault() as TGridViewColumn;
                            if (col != null)
                            {
                                grid.DoSortForColumn(col, dir, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the format that LoadGroupSortState reads: groups first in view order, then sorts
        /// ordered by SortIndex, one per line. AppendLine ends lines with CRLF on Windows, which
        /// matches the loader's split. Without a view it returns "".
        /// </summary>
        public string SaveGroupSortState()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                var sb = new StringBuilder();
                foreach (var item in source.GroupDescriptions.OfType<TGroupDescription>().Select(n => "G" + (n.Direction == ListSortDirection.Ascending ? "a" : "d") + " " + n.ColumnHeader).ToList<string>())
                {
                    sb.AppendLine(item);
                }
                foreach (var item in source.TSortDescriptions.OrderBy(n => n.SortIndex).Select(n => "S" + (n.Direction == ListSortDirection.Ascending ? "a" : "d") + " " + n.UIName).ToList<string>())
                {
                    sb.AppendLine(item);
                }
                return sb.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Captured clones of the old view's sorts and groups. They are non-null only from a source
        /// switch until the new view gets them.
        /// </summary>
        private List<TSortDescription> _sortDescriptions = null;
        private List<TGroupDescription> _groupDescriptions = null;

        /// <summary>
        /// Group column headers joined with ", ", for example "Name, City". Without a view the
        /// result is "".
        /// </summary>
        public string GetGroupDescriptions()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                return string.Join(", ", source.GroupDescriptions.OfType<TGroupDescription>().Select(n => n.ColumnHeader).ToArray());
            }
            else
            {
                return "";
            }
        }

        public string GetSortDescriptions()
        {
            var source = GetCollectionView();
            if (source != null)
            {
                return string.Join(", ", source.TSortDescriptions.Select(n => n.UIName).ToArray());
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Visible filter cache. OnItemsSourceChanged sets it to null after it hands the filter to
        /// a new view, so GetFilterString can return null.
        /// </summary>
        private string _filterString = null;
        private string _invisiblefilterString = null;
    }
}
