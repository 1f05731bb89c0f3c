using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using AIT2CouponingData;

namespace SelviLia
{
    public delegate void TGridViewSortingEventHandler(object sender, TGridViewSortingEventArgs e);

    /// <summary>
    /// Voreinstellungen für neue TListViews.
    /// </summary>
    public static class TListViewOptions
    {
        /// <summary>
        /// Read only once, when TListView registers its dependency properties. Changing it after
        /// TListView has first been used does not change the default.
        /// </summary>
        public static bool AutoWidthDefault = false;
        /// <summary>
        /// Like AutoWidthDefault, this is read once as the default of DisableMeasureOptimize when
        /// TListView registers its properties.
        /// </summary>
        public static bool DisableMeasureOptimizeDefault = false;
    }

    /// <summary>
    /// Wer über eine Eigenschaftsänderung der TListView benachrichtigt wird.
    /// </summary>
    [Flags]
    public enum NotificationTarget
    {
        None = 0,
        GridView = 1,
        Column = 2,
        ColumnHeader = 4,
        CellPresenter = 8,
        Item = 16,
        Cells = 32
    }

    /// <summary>
    /// Each test checks one flag. A target that combines several flags passes each matching test.
    /// </summary>
    public static class TListViewHelper
    {
        public static bool ShouldNotifyGridView(NotificationTarget target) { return (target & NotificationTarget.GridView) != 0; }
        public static bool ShouldNotifyColumn(NotificationTarget target) { return (target & NotificationTarget.Column) != 0; }
        public static bool ShouldNotifyColumnHeader(NotificationTarget target) { return (target & NotificationTarget.ColumnHeader) != 0; }
        public static bool ShouldNotifyCellPresenter(NotificationTarget target) { return (target & NotificationTarget.CellPresenter) != 0; }
        public static bool ShouldNotifyItem(NotificationTarget target) { return (target & NotificationTarget.Item) != 0; }
        public static bool ShouldNotifyCells(NotificationTarget target) { return (target & NotificationTarget.Cells) != 0; }
    }

    /// <summary>
    /// Einfach verkettete Liste der erzeugten Container (WPFs gleichnamige Klasse ist internal).
    /// </summary>
    public class ContainerTracking<T>
    {
        public ContainerTracking(T container)
        {
            Container = container;
        }

        public T Container { get; private set; }
        public ContainerTracking<T> Next { get; private set; }
        public ContainerTracking<T> Previous { get; private set; }

        /// <summary>
        /// Pushes this node onto the head of the list and updates root through the ref. The node
        /// must not already be in a list. With root == this it would point to itself, and walks
        /// over Next would never end.
        /// </summary>
        public void StartTracking(ref ContainerTracking<T> root)
        {
            if (root != null)
                root.Previous = this;
            Next = root;
            root = this;
        }

        /// <summary>
        /// Unlinks the node from its neighbours, and moves root on only if this node was the head.
        /// Previous and Next are cleared, so a stopped node can be tracked again.
        /// </summary>
        public void StopTracking(ref ContainerTracking<T> root)
        {
            if (Previous != null)
                Previous.Next = Next;
            if (Next != null)
                Next.Previous = Previous;
            if (ReferenceEquals(root, this))
                root = Next;
            Previous = null;
            Next = null;
        }
    }

    /// <summary>
    /// Panel der TListView; der Versatz zählt Einträge (Item-Scrolling).
    /// </summary>
    public class TVirtualizingStackPanel : VirtualizingStackPanel
    {
    }

    /// <summary>
    /// GridView der TListView: Sortieren per Klick auf den Spaltenkopf (Umschalt = weitere Sortierung),
    /// Gruppieren und Sortieren nach Spalte über die TCollectionView der Liste.
    /// </summary>
    public class TGridView : GridView
    {
        private TListView _ParentListView;

        public event TGridViewSortingEventHandler Sorting;

        public TGridView()
        {
            // Columns added later get ParentGridView through this handler, and the list hears
            // about every column change.
            Columns.CollectionChanged += Columns_CollectionChanged;
        }

        protected override object DefaultStyleKey
        {
            get { return new ComponentResourceKey(typeof(TGridView), "TListViewStyle"); }
        }

        protected override object ItemContainerDefaultStyleKey
        {
            get { return new ComponentResourceKey(typeof(TGridView), "TListViewItemStyle"); }
        }

        public TListView ParentListView
        {
            get { return _ParentListView; }
            // The click handler is removed from the old list before it is added to the new one, so
            // one list never holds it twice. A new delegate instance can remove it because
            // delegates compare equal by target and method.
            set
            {
                if (_ParentListView != null)
                    _ParentListView.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Header_Click));
                _ParentListView = value;
                if (_ParentListView != null)
                    _ParentListView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Header_Click));
                // Columns are pointed at this view even when value is null.
                foreach (var col in Columns.OfType<TGridViewColumn>())
                    col.ParentGridView = this;
            }
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var col in e.NewItems.OfType<TGridViewColumn>())
                    col.ParentGridView = this;
            if (ParentListView != null)
                ParentListView.OnColumnsChanged(Columns, e);
        }

        /// <summary>
        /// The handler sits on the list view, so it sees every bubbling Click inside it. Only
        /// clicks whose OriginalSource is a column header act. Padding headers, columns that are
        /// not a TGridViewColumn, and columns without SortProperty are ignored.
        /// </summary>
        private void Header_Click(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            var col = header == null ? null : header.Column as TGridViewColumn;
            if (col == null || header.Role == GridViewColumnHeaderRole.Padding || String.IsNullOrEmpty(col.SortProperty))
                return;

            var args = new TGridViewSortingEventArgs(col);
            args.Shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            // Handlers get the same args object. Setting Handled stops the sort below, and the
            // list's own Sorting handlers pass the args along unchanged.
            if (Sorting != null)
                Sorting(this, args);
            if (!args.Handled)
                DoSortForColumn(col, col.SortDirection != ListSortDirection.Ascending, !args.Shift);
        }

        /// <summary>
        /// Null until a list is attached and its ItemsSource has a TCollectionView. The Do* methods
        /// below then do nothing.
        /// </summary>
        private TCollectionView GetView()
        {
            return ParentListView == null ? null : ParentListView.GetTCollectionView();
        }

        public void DoNoGroup()
        {
            var view = GetView();
            if (view != null)
                view.GroupDescriptions.Clear();
        }

        public void DoNoSort()
        {
            var view = GetView();
            if (view != null)
                view.TSortDescriptions.Clear();
            // Sort arrows are cleared on every column even when there is no view.
            foreach (var col in Columns.OfType<TGridViewColumn>())
                col.SortDirection = null;
        }

        /// <summary>
        /// Gruppiert nach der Spalte; mit bReplace ersetzt eine neue Gruppierung eine vorhandene derselben Spalte.
        /// </summary>
        public void DoGroupForColumn(TGridViewColumn column, bool ascending, bool bReplace)
        {
            var view = GetView();
            if (view == null || column == null || String.IsNullOrEmpty(column.SortProperty))
                return;
            var direction = ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            var existing = view.GroupDescriptions.OfType<TGroupDescription>().FirstOrDefault(n => n.PropertyName == column.SortProperty);
            if (existing != null)
            {
                // Without bReplace an existing grouping keeps its position and direction.
                if (!bReplace)
                    return;
                // Removing and adding again moves the grouping to the last level. Example: groups
                // A, B, C with A replaced become B, C, A.
                view.GroupDescriptions.Remove(existing);
            }
            view.GroupDescriptions.Add(new TGroupDescription(column.SortProperty, column.GetHeaderText(), direction));
        }

        /// <summary>
        /// Sortiert nach der Spalte; mit bClearOthers ersetzt sie alle bisherigen Sortierungen, sonst kommt sie hinzu.
        /// </summary>
        public void DoSortForColumn(TGridViewColumn column, bool ascending, bool bClearOthers)
        {
            var view = GetView();
            if (view == null || column == null || String.IsNullOrEmpty(column.SortProperty))
                return;
            var direction = ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            // All changes in the block reach the view as one refresh when the block ends, not one
            // per change.
            using (view.DeferRefresh())
            {
                if (bClearOthers)
                {
                    view.TSortDescriptions.Clear();
                    foreach (var col in Columns.OfType<TGridViewColumn>())
                        col.SortDirection = null;
                }
                // A column is in the list only once. Sorting it again puts it last, so it has the
                // lowest priority. SortIndex is the count after removal, so with two other sorts
                // it gets 2.
                var existing = view.TSortDescriptions.FirstOrDefault(n => n.PropertyName == column.SortProperty);
                if (existing != null)
                    view.TSortDescriptions.Remove(existing);
                view.TSortDescriptions.Add(new TSortDescription(column.SortProperty, column.GetHeaderText(), direction, view.TSortDescriptions.Count));
            }
            // Set after the deferred block. Without bClearOthers the other columns keep their
            // arrows.
            column.SortDirection = direction;
        }

        /// <summary>
        /// Spalten und Kopfzeilen lesen die geänderten Werte über Bindungen; die Breitenänderung reicht an die Liste.
        /// </summary>
        internal void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, NotificationTarget target)
        {
            // Of the flags, only ColumnHeader causes work here: every existing column header is
            // measured again.
            if (TListViewHelper.ShouldNotifyColumnHeader(target))
                foreach (var col in Columns.OfType<TGridViewColumn>())
                    if (col.ColumnHeader != null)
                        col.ColumnHeader.InvalidateMeasure();
        }
    }

    /// <summary>
    /// Spalte der TGridView mit Sortier-/Kopiereigenschaften, proportionaler Breite (RelativeResize)
    /// und Ausblenden über NewVisibility bzw. MaxWidth 0.
    /// </summary>
    public class TGridViewColumn : GridViewColumn
    {
        /// <summary>
        /// Mirrors ActualWidth as a dependency property, so a width change runs
        /// OnNotifyingPropertyChanged. The value is written in OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.Register("TActualWidth", typeof(double), typeof(TGridViewColumn), new PropertyMetadata(0.0, OnNotifyingPropertyChanged));
        /// <summary>
        /// Infinity means no limit. Every change coerces Width again.
        /// </summary>
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(TGridViewColumn), new PropertyMetadata(Double.PositiveInfinity, OnMaxWidthChanged));
        public static readonly DependencyProperty NewVisibilityProperty = DependencyProperty.Register("NewVisibility", typeof(Visibility), typeof(TGridViewColumn), new PropertyMetadata(Visibility.Visible, OnNewVisibilityChanged));

        private string _SortProperty;
        private ListSortDirection? _SortDirection;

        static TGridViewColumn()
        {
            // Width defaults to NaN (automatic) and is always coerced against MaxWidth.
            WidthProperty.OverrideMetadata(typeof(TGridViewColumn), new FrameworkPropertyMetadata(Double.NaN, null, CoerceWidth));
        }

        public TGridViewColumn()
        {
            RelativeResize = false;
            DefaultSortDirection = ListSortDirection.Ascending;
            // The header content is wrapped in a TGridViewColumnHeader. Its Content binds to the
            // template's DataContext, which is Header. Its Column binds to the enclosing
            // GridViewColumnHeader, and that registers it as ColumnHeader. A HeaderTemplate set
            // later replaces this, and ColumnHeader then stays null.
            var header = new FrameworkElementFactory(typeof(TGridViewColumnHeader));
            header.SetBinding(ContentControl.ContentProperty, new Binding());
            header.SetBinding(TGridViewColumnHeader.ColumnProperty, new Binding("Column") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(GridViewColumnHeader), 1) });
            HeaderTemplate = new DataTemplate { VisualTree = header };
        }

        internal TGridView ParentGridView { get; set; }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName == "ActualWidth")
                SetValue(ActualWidthProperty, ActualWidth);
        }

        private static void OnNotifyingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var col = (TGridViewColumn)d;
            // Changes made before the column is attached to a view in a list are not passed on.
            if (col.ParentGridView != null && col.ParentGridView.ParentListView != null)
                col.ParentGridView.ParentListView.NotifyPropertyChanged(d, e, NotificationTarget.Column);
        }

        private static object CoerceWidth(DependencyObject d, object value)
        {
            // MaxWidth 0 forces width 0 even for automatic width, and that hides the column.
            // Otherwise NaN stays automatic and other widths are capped. With MaxWidth 150, a
            // Width of 200 gives 150.
            double max = ((TGridViewColumn)d).MaxWidth;
            double w = (double)value;
            if (max == 0)
                return 0.0;
            return Double.IsNaN(w) ? w : Math.Min(w, max);
        }

        private static void OnMaxWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Coercion works on the stored base value. Raising MaxWidth again restores the Width
            // set before, whether NaN or a number.
            d.CoerceValue(WidthProperty);
        }

        private static void OnNewVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var col = (TGridViewColumn)d;
            if (!col.RelativeResize)
                col.MaxWidth = (Visibility)e.NewValue == Visibility.Visible ? Double.PositiveInfinity : 0;
            if (col.ParentGridView != null && col.ParentGridView.ParentListView != null)
                col.ParentGridView.ParentListView.RecalcColumnSize();
        }

        /// <summary>Spalte teilt sich die freie Breite mit den anderen RelativeResize-Spalten im Verhältnis ihrer Breiten.</summary>
        public bool RelativeResize { get; set; }

        public Visibility NewVisibility
        {
            get { return (Visibility)GetValue(NewVisibilityProperty); }
            set { SetValue(NewVisibilityProperty, value); }
        }

        /// <summary>0 blendet die Spalte aus.</summary>
        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        /// <summary>Eigenschaft, nach der sortiert/gruppiert wird; ohne Angabe der Pfad der DisplayMemberBinding.</summary>
        public string SortProperty
        {
            get
            {
                // Only null falls back to the binding path. An empty string set explicitly is
                // returned as it is, which turns sorting and grouping off for the column.
                if (_SortProperty == null && DisplayMemberBinding is Binding)
                    return (DisplayMemberBinding as Binding).Path.Path;
                return _SortProperty;
            }
            set { _SortProperty = value; }
        }

        public ListSortDirection? SortDirection
        {
            get { return _SortDirection; }
            set
            {
                // PropertyChanged is raised even when the value is unchanged. Null means the
                // column is not sorted.
                _SortDirection = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SortDirection"));
            }
        }

        public ListSortDirection DefaultSortDirection { get; set; }
        public bool IsDefaultSortColumn { get; set; }
        /// <summary>
        /// Orders the default sorts in SetDefaultSort and is stored in their TSortDescription.
        /// </summary>
        public int SortIndex { get; set; }

        /// <summary>Beim Kopieren ausgegebene Eigenschaftspfade (durch ' ' oder ';' getrennt).</summary>
        public string CopyProperty { get; set; }

        /// <summary>
        /// Null until the header template has been realised.
        /// </summary>
        public TGridViewColumnHeader ColumnHeader { get; internal set; }

        public string GetHeaderText()
        {
            // A null Header gives "". Headers other than text blocks give whatever their ToString
            // returns. This text names groups and sorts, and saved layouts match columns by it.
            var tb = Header as TextBlock;
            return tb != null ? tb.Text : Convert.ToString(Header);
        }
    }

    /// <summary>
    /// Inhalt des Spaltenkopfs einer TGridViewColumn (über deren HeaderTemplate erzeugt); meldet sich bei der Spalte an.
    /// </summary>
    public class TGridViewColumnHeader : ContentControl
    {
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register("Column", typeof(GridViewColumn), typeof(TGridViewColumnHeader), new PropertyMetadata(null, OnColumnChanged));

        private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The old column is not cleared. When the header is created again, the newest one
            // becomes ColumnHeader.
            var col = e.NewValue as TGridViewColumn;
            if (col != null)
                col.ColumnHeader = (TGridViewColumnHeader)d;
        }

        public GridViewColumn Column
        {
            get { return (GridViewColumn)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        /// <summary>
        /// Anzahl der Einträge, an deren breitestem Text sich die Spalte ausrichten soll: die Spalte wird neu vermessen.
        /// </summary>
        public int ShouldFitToLargestText
        {
            get { return _ShouldFitToLargestText; }
            set
            {
                _ShouldFitToLargestText = value;
                var col = Column;
                // Only a positive count on an automatic-width column acts. Writing ActualWidth and
                // then NaN makes the column measure itself again. Zero or a negative value is only
                // stored.
                if (value > 0 && col != null && Double.IsNaN(col.Width))
                {
                    col.Width = col.ActualWidth;
                    col.Width = Double.NaN;
                }
            }
        }
        private int _ShouldFitToLargestText;
    }
}
