using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace AIT2CouponingData
{
    /// <summary>
    /// Gruppenzeile der flachen Liste einer TCollectionView. Level ist der Index in View.GroupDescriptions.
    /// </summary>
    public class TCollectionViewGroup : INotifyPropertyChanged
    {
        /// <summary>
        /// Gruppe der untersten Ebene (enthält die Einträge).
        /// </summary>
        public class LevelGroup
        {
            public TCollectionViewGroup Group { get; set; }
        }

        private readonly TCollectionView _view;
        private readonly TCollectionViewGroup _parent;
        private bool _isExpanded = true;
        /// <summary>
        /// Child groups of the next level. GetItemsRecursive lists their items before this group's
        /// own Items.
        /// </summary>
        internal readonly List<TCollectionViewGroup> SubGroups = new List<TCollectionViewGroup>();
        internal readonly List<object> Items = new List<object>();
        /// <summary>
        /// Child groups keyed by group name, next to the ordered SubGroups list.
        /// </summary>
        internal readonly Dictionary<object, TCollectionViewGroup> SubGroupsByName = new Dictionary<object, TCollectionViewGroup>();

        internal TCollectionViewGroup(TCollectionView view, TCollectionViewGroup parent, int level, ObjectGroupHolder holder)
        {
            _view = view;
            _parent = parent;
            Level = level;
            Name = holder.Name;
            Value = holder.Value;
            CompareFkt = holder.CompareFunction;
        }

        public int Level { get; private set; }
        public object Name { get; private set; }
        public object Value { get; private set; }
        public ObjectGroupHolder.dlgCompare CompareFkt { get; private set; }

        /// <summary>
        /// Auf-/Zuklappen durch die Oberfläche: baut die flache Liste neu auf.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Setting the current value again does nothing: no event and no rebuild of the
                // flat list.
                if (_isExpanded == value)
                    return;
                SetIsExpandedProgrammatically(value);
            }
        }

        /// <summary>
        /// Setzt den Zustand ohne Neuaufbau (danach View.RebuildFlattened aufrufen).
        /// </summary>
        public bool IsExpandedNoEvent
        {
            get { return _isExpanded; }
            set { _isExpanded = value; }
        }

        /// <summary>
        /// Always raises PropertyChanged and rebuilds the flat list, even when the value has not
        /// changed.
        /// </summary>
        public void SetIsExpandedProgrammatically(bool value)
        {
            _isExpanded = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
            _view.RebuildFlattened();
        }

        public TCollectionViewGroup GetParent()
        {
            return _parent;
        }

        public IEnumerable GetItemsRecursive()
        {
            // Depth first: all items of the child groups come before this group's own items. The
            // sequence is lazy, so the lists are read only while it is enumerated.
            foreach (var sub in SubGroups)
                foreach (var item in sub.GetItemsRecursive())
                    yield return item;
            foreach (var item in Items)
                yield return item;
        }

        internal string Key
        {
            get { return (_parent == null ? "" : _parent.Key + "\u001f") + System.Convert.ToString(Name); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
