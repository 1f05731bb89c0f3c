using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace AIT2CouponingData
{
    /// <summary>
    /// Sicht auf eine Liste: filtert, sortiert (TSortDescriptions) und gruppiert (GroupDescriptions) über
    /// CustomFilterGroupSort und liefert eine flache Liste aus Gruppenzeilen (TCollectionViewGroup) und Einträgen.
    /// Einträge zugeklappter Gruppen stehen nicht darin.
    /// </summary>
    public class TCollectionView : ICollectionView
    {
        public delegate void dlgTrySetCurrentItem(object item);
        public delegate void dlgSyncViewPos(object item);

        private readonly IEnumerable _source;
        private FilterGroupSortBase _fgs;
        private Predicate<object> _filter;
        /// <summary>
        /// The filter strings are only held here while no CustomFilterGroupSort is set; otherwise
        /// the FGS holds them.
        /// </summary>
        private string _filterString = "";
        private string _invisibleFilterString = "";
        private List<object> _items = new List<object>();
        private List<TCollectionViewGroup> _groups = new List<TCollectionViewGroup>();
        /// <summary>
        /// Innermost group per item, keyed by the item's Equals/GetHashCode. Equal items share one
        /// entry, and the last one written wins.
        /// </summary>
        private Dictionary<object, TCollectionViewGroup> _groupOfItem = new Dictionary<object, TCollectionViewGroup>();
        private ArrayList _flattened = new ArrayList();
        private object _currentItem;
        private int _currentPosition = -1;
        /// <summary>
        /// Number of open DeferRefresh scopes. While it is above zero, Refresh only marks the view
        /// as stale.
        /// </summary>
        private int _deferLevel;
        private object _headerFontWeight;
        private readonly SortDescriptionCollection _sortDescriptions = new SortDescriptionCollection();

        public TCollectionView(IEnumerable source)
        {
            _source = source;
            // Starts stale so the first read builds the list.
            NeedsReferesh = true;
            Culture = CultureInfo.CurrentCulture;
            GroupDescriptions = new ObservableCollection<GroupDescription>();
            TSortDescriptions = new ObservableCollection<TSortDescription>();
            // Any change to grouping, sorting or a notifying source triggers a full Refresh. A
            // source without notifications is only picked up by an explicit Refresh.
            GroupDescriptions.CollectionChanged += OnChanged;
            TSortDescriptions.CollectionChanged += OnChanged;
            var ncc = source as INotifyCollectionChanged;
            if (ncc != null)
                ncc.CollectionChanged += OnChanged;
        }

        /// <summary>
        /// Sicht für TList/TObservableCollection mit dem Filter/Gruppierer/Sortierer des Typs T.
        /// </summary>
        public static TCollectionView Create<T>(IEnumerable source)
        {
            var view = new TCollectionView(source);
            // Assigned after construction because GetFGS needs the view itself.
            view.CustomFilterGroupSort = FilterGroupSortBase.GetFGS<T>(view);
            return view;
        }

        private void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        public ObservableCollection<TSortDescription> TSortDescriptions { get; private set; }

        public FilterGroupSortBase CustomFilterGroupSort
        {
            get { return _fgs; }
            set
            {
                _fgs = value;
                // Only marks the view stale and raises no events. The next read through
                // EnsureBuilt rebuilds it.
                NeedsReferesh = true;
            }
        }

        public bool NeedsReferesh { get; private set; }

        public dlgTrySetCurrentItem TrySetCurrentItem { get; set; }
        public dlgSyncViewPos SyncViewPosition { get; set; }

        public event EventHandler FilterChangedEventHandler;

        // als object gehalten, damit die Klasse ohne PresentationCore geladen werden kann
        public System.Windows.FontWeight HeaderFontWeight
        {
            get { return _headerFontWeight == null ? System.Windows.FontWeights.Normal : (System.Windows.FontWeight)_headerFontWeight; }
            set { _headerFontWeight = value; }
        }

        #region Filter

        public void SetFilter(string filter)
        {
            // null is stored as "". Refresh runs before FilterChangedEventHandler, so handlers see
            // the filtered list unless a refresh is deferred.
            if (_fgs != null)
                _fgs.FilterStringAccess = filter ?? "";
            else
                _filterString = filter ?? "";
            Refresh();
            FilterChangedEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public void SetInvisibleFilter(string filter)
        {
            if (_fgs != null)
                _fgs.InvisibleFilterStringAccess = filter ?? "";
            else
                _invisibleFilterString = filter ?? "";
            Refresh();
            FilterChangedEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public string GetFilterString()
        {
            return _fgs != null ? _fgs.FilterStringAccess : _filterString;
        }

        public string GetInvisibleFilterString()
        {
            return _fgs != null ? _fgs.InvisibleFilterStringAccess : _invisibleFilterString;
        }

        #endregion

        #region Aufbau

        /// <summary>
        /// Filtert, sortiert, gruppiert neu und meldet die Änderung.
        /// </summary>
        public void Refresh()
        {
            if (_deferLevel > 0)
            {
                // Catches up when the outermost DeferRefresh scope is disposed.
                NeedsReferesh = true;
                return;
            }
            Build();
            RaiseRefreshEvents();
        }

        /// <summary>
        /// Baut nur die flache Liste neu (nach Auf-/Zuklappen) und meldet die Änderung.
        /// </summary>
        public void RebuildFlattened()
        {
            // Reuses the existing filter, sort and groups; only the expanded state is reapplied.
            Flatten();
            RaiseRefreshEvents();
        }

        public void RaiseRefreshEvents()
        {
            // bisherigen Eintrag halten; liegt er in einer zugeklappten Gruppe, die sichtbare Gruppe, sonst den ersten
            object item = _currentItem;
            if (item != null && !_flattened.Contains(item))
            {
                var group = FindGroupFromItem(item);
                // Walks up to the nearest ancestor that is still visible. An item that was
                // filtered out has no group and falls back to the first row.
                while (group != null && !_flattened.Contains(group))
                    group = group.GetParent();
                item = group ?? (_flattened.Count > 0 ? _flattened[0] : null);
            }
            bool changed = !ReferenceEquals(item, _currentItem);
            if (changed)
                CurrentChanging?.Invoke(this, new CurrentChangingEventArgs(false));
            _currentItem = item;
            // Recomputed even when the item stays the same, since its index may have moved.
            _currentPosition = item == null ? -1 : _flattened.IndexOf(item);

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            if (changed)
                CurrentChanged?.Invoke(this, EventArgs.Empty);

            // The callbacks run after every refresh, even when the current item did not change.
            item = _currentItem;
            if (item != null)
            {
                TrySetCurrentItem?.Invoke(item);
                SyncViewPosition?.Invoke(item);
            }
        }

        private void EnsureBuilt()
        {
            if (NeedsReferesh && _deferLevel == 0)
                Build();
        }

        private void Build()
        {
            // Cleared first, so a refresh requested while building is not lost.
            NeedsReferesh = false;
            var fgs = _fgs;

            _items = new List<object>();
            foreach (object item in _source)
            {
                // Both the Filter predicate and the FGS filter must accept the item.
                if (_filter != null && !_filter(item))
                    continue;
                if (fgs != null && !fgs.FilterItem(item))
                    continue;
                _items.Add(item);
            }

            if (fgs != null && TSortDescriptions.Count > 0)
                _items = _items.OrderBy(n => n, Comparer<object>.Create(fgs.Compare)).ToList();

            // Auf-/Zuklappzustand der bisherigen Gruppen übernehmen
            var expanded = new Dictionary<string, bool>();
            // Must be read before _groups is replaced. Groups are matched to the new build by Key.
            foreach (var g in GetAllGroups())
                expanded[g.Key] = g.IsExpandedNoEvent;

            _groups = new List<TCollectionViewGroup>();
            _groupOfItem = new Dictionary<object, TCollectionViewGroup>();
            var rootByName = new Dictionary<object, TCollectionViewGroup>();
            if (fgs != null && GroupDescriptions.Count > 0)
            {
                foreach (object item in _items)
                {
                    TCollectionViewGroup parent = null;
                    int level = 0;
                    foreach (ObjectGroupHolder holder in fgs.GroupItem(item))
                    {
                        // Names are looked up only among siblings, so the same name under
                        // different parents forms separate groups. Values with the same text merge
                        // into one group.
                        var siblings = parent == null ? rootByName : parent.SubGroupsByName;
                        TCollectionViewGroup group;
                        if (!siblings.TryGetValue(holder.Name, out group))
                        {
                            group = new TCollectionViewGroup(this, parent, level, holder);
                            bool isExpanded;
                            if (expanded.TryGetValue(group.Key, out isExpanded))
                                group.IsExpandedNoEvent = isExpanded;
                            siblings.Add(holder.Name, group);
                            if (parent == null)
                                _groups.Add(group);
                            else
                                parent.SubGroups.Add(group);
                        }
                        parent = group;
                        level++;
                    }
                    // An item for which GroupItem returned nothing stays ungrouped; Flatten places
                    // it at the end.
                    if (parent != null)
                    {
                        parent.Items.Add(item);
                        _groupOfItem[item] = parent;
                    }
                }
                _groups = SortGroups(_groups);
            }
            Flatten();
        }

        private List<TCollectionViewGroup> SortGroups(List<TCollectionViewGroup> groups)
        {
            foreach (var g in groups)
            {
                // Children are sorted before their siblings. Clear and AddRange keep the same
                // SubGroups list instance.
                var sorted = SortGroups(g.SubGroups);
                g.SubGroups.Clear();
                g.SubGroups.AddRange(sorted);
            }
            return groups.OrderBy(n => n, Comparer<TCollectionViewGroup>.Create(_fgs.Compare)).ToList();
        }

        private void Flatten()
        {
            _flattened = new ArrayList();
            if (_groups.Count == 0)
            {
                // Without groups, the flat list is exactly the filtered and sorted items.
                _flattened.AddRange(_items);
                return;
            }
            foreach (var g in _groups)
                AddFlattened(g);
            // Einträge ohne Gruppe (GroupItem lieferte nichts) stehen am Ende
            foreach (var item in _items)
                if (!_groupOfItem.ContainsKey(item))
                    _flattened.Add(item);
        }

        private void AddFlattened(TCollectionViewGroup group)
        {
            // A collapsed group keeps its own row but hides its contents. Subgroups are listed
            // before the group's own items.
            _flattened.Add(group);
            if (!group.IsExpandedNoEvent)
                return;
            foreach (var sub in group.SubGroups)
                AddFlattened(sub);
            _flattened.AddRange(group.Items);
        }

        #endregion

        #region Abfragen

        /// <summary>
        /// Anzahl der Einträge nach dem Filter (ohne Gruppenzeilen).
        /// </summary>
        public int ItemCount
        {
            // Counts items inside collapsed groups too, and never counts group rows.
            get { EnsureBuilt(); return _items.Count; }
        }

        public int AllItemCount
        {
            get
            {
                var coll = _source as ICollection;
                // Unfiltered count. Sources that are not an ICollection are enumerated in full on
                // every call.
                return coll != null ? coll.Count : _source.Cast<object>().Count();
            }
        }

        public ArrayList FlattenedList
        {
            get { EnsureBuilt(); return _flattened; }
        }

        public IEnumerable<TCollectionViewGroup> GetAllGroups()
        {
            // Depth-first, parents before children, in display order; pushing in reverse keeps
            // that order. Reflects the last build, because it does not call EnsureBuilt.
            var stack = new Stack<TCollectionViewGroup>(Enumerable.Reverse(_groups));
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                yield return g;
                for (int i = g.SubGroups.Count - 1; i >= 0; i--)
                    stack.Push(g.SubGroups[i]);
            }
        }

        public IEnumerable<TCollectionViewGroup> GetNotExpandedGroups()
        {
            return GetAllGroups().Where(n => !n.IsExpandedNoEvent).ToList();
        }

        public IEnumerable<TCollectionViewGroup> GetExpandedGroups()
        {
            return GetAllGroups().Where(n => n.IsExpandedNoEvent).ToList();
        }

        public IEnumerable<TCollectionViewGroup.LevelGroup> GetAllGroupsLeaves()
        {
            return GetAllGroups().Where(n => n.SubGroups.Count == 0).Select(n => new TCollectionViewGroup.LevelGroup { Group = n }).ToList();
        }

        public int GetMaxGroupLevel()
        {
            EnsureBuilt();
            // 0 when nothing is grouped, otherwise the number of grouping levels.
            return _groups.Count == 0 ? 0 : GroupDescriptions.Count;
        }

        /// <summary>
        /// Gruppe, die den Eintrag enthält (bei einer Gruppenzeile deren übergeordnete Gruppe).
        /// </summary>
        public TCollectionViewGroup FindGroupFromItem(object item)
        {
            // For a group row this returns its parent, which is null for a top-level group.
            var group = item as TCollectionViewGroup;
            if (group != null)
                return group.GetParent();
            if (item != null && _groupOfItem.TryGetValue(item, out group))
                return group;
            return null;
        }

        #endregion

        #region ICollectionView

        public CultureInfo Culture { get; set; }
        public IEnumerable SourceCollection { get { return _source; } }

        public Predicate<object> Filter
        {
            get { return _filter; }
            set { _filter = value; Refresh(); }
        }

        public bool CanFilter { get { return true; } }
        public SortDescriptionCollection SortDescriptions { get { return _sortDescriptions; } }
        /// <summary>
        /// Sorting runs only through TSortDescriptions.
        /// </summary>
        public bool CanSort { get { return false; } }
        public bool CanGroup { get { return true; } }
        public ObservableCollection<GroupDescription> GroupDescriptions { get; private set; }
        // Gruppen stehen als Zeilen in der flachen Liste
        public ReadOnlyObservableCollection<object> Groups { get { return null; } }
        public bool IsEmpty { get { return FlattenedList.Count == 0; } }

        public bool Contains(object item)
        {
            return FlattenedList.Contains(item);
        }

        public IEnumerator GetEnumerator()
        {
            return FlattenedList.GetEnumerator();
        }

        public IDisposable DeferRefresh()
        {
            // Scopes nest; only the outermost Dispose can refresh.
            _deferLevel++;
            return new DeferHelper(this);
        }

        private class DeferHelper : IDisposable
        {
            private TCollectionView _view;
            public DeferHelper(TCollectionView view) { _view = view; }
            public void Dispose()
            {
                if (_view == null)
                    return;
                _view._deferLevel--;
                // Refreshes only if something was requested while deferred.
                if (_view._deferLevel == 0 && _view.NeedsReferesh)
                    _view.Refresh();
                // Makes a second Dispose a no-op, so the count is not decremented twice.
                _view = null;
            }
        }

        public object CurrentItem { get { return _currentItem; } }
        public int CurrentPosition { get { return _currentPosition; } }
        public bool IsCurrentAfterLast { get { return _currentPosition >= _flattened.Count; } }
        public bool IsCurrentBeforeFirst { get { return _currentPosition < 0; } }

        public bool MoveCurrentTo(object item)
        {
            return SetCurrent(item == null ? -1 : FlattenedList.IndexOf(item));
        }

        public bool MoveCurrentToFirst() { return SetCurrent(0); }
        public bool MoveCurrentToLast() { return SetCurrent(FlattenedList.Count - 1); }
        /// <summary>
        /// May step onto Count, past the last row, which leaves the current item null and returns
        /// false.
        /// </summary>
        public bool MoveCurrentToNext() { return _currentPosition < FlattenedList.Count && SetCurrent(_currentPosition + 1); }
        public bool MoveCurrentToPrevious() { return _currentPosition >= 0 && SetCurrent(_currentPosition - 1); }

        public bool MoveCurrentToPosition(int position)
        {
            // -1 (before first) and Count (after last) are both accepted.
            if (position < -1 || position > FlattenedList.Count)
                throw new ArgumentOutOfRangeException("position");
            return SetCurrent(position);
        }

        private bool SetCurrent(int position)
        {
            // Clamped to -1..Count. Positions outside the rows give a null current item.
            position = Math.Max(-1, Math.Min(position, _flattened.Count));
            object item = position >= 0 && position < _flattened.Count ? _flattened[position] : null;
            if (position != _currentPosition || !ReferenceEquals(item, _currentItem))
            {
                var args = new CurrentChangingEventArgs();
                CurrentChanging?.Invoke(this, args);
                // On cancel, position and item stay as they were.
                if (args.Cancel)
                    return _currentItem != null;
                _currentPosition = position;
                _currentItem = item;
                CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
            return _currentItem != null;
        }

        public event CurrentChangingEventHandler CurrentChanging;
        public event EventHandler CurrentChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion
    }
}
