using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;

namespace AIT2CouponingData
{
    /// <summary>
    /// Turns the untyped IComparer, IGrouper and IFilter calls into typed calls for T. Other
    /// objects pass through with neutral answers.
    /// </summary>
    public abstract class FilterGroupSortBase<T> : FilterGroupSortBase
    {
        public abstract bool FilterItem(T item);
        public abstract int CompareItem(T x, T y);
        public abstract Queue<ObjectGroupHolder> GroupItem(T item);

        public FilterGroupSortBase(TCollectionView view) : base (view) { }

        public sealed override bool FilterItem(object item)
        {
            if (item is T)
            {
                // The typed filter only runs once a visible or invisible filter text is set. Until
                // then, and for non-T objects, everything is kept.
                if (!string.IsNullOrEmpty(FilterStringAccess) || !string.IsNullOrEmpty(InvisibleFilterStringAccess))
                    return FilterItem((T)item);
            }
            return true;
        }

        /// <summary>
        /// Two items use CompareItem and two groups use CompareGroup. Mixed pairs and foreign
        /// objects compare equal.
        /// </summary>
        public sealed override int Compare(object x, object y)
        {
            if (x is T && y is T)
            {
                return CompareItem((T)x, (T)y);
            }
            else if (x is TCollectionViewGroup && y is TCollectionViewGroup)
            {
                return CompareGroup((TCollectionViewGroup)x, (TCollectionViewGroup)y);
            }
            else
                return 0;
        }

        public sealed override Queue<ObjectGroupHolder> GroupItem(object item)
        {
            if (item is T)
                return GroupItem((T)item);
            else
                return new Queue<ObjectGroupHolder>();
        }

        /// <summary>
        /// Wenn die Compare-Function der einzelnen level Übergeen werden, verwende diese, wenn keine korrekten Lambda-Expressions vorhanden sind, grillt er die normale IComparer-Schiene
        /// </summary>
        public virtual int CompareGroup(TCollectionViewGroup x, TCollectionViewGroup y)
        {
            // x.Level must index a TGroupDescription in View.GroupDescriptions, otherwise desc is
            // null and reading Direction throws. A descending direction negates the result.
            TGroupDescription desc = View.GroupDescriptions[x.Level] as TGroupDescription;
            if (x.CompareFkt != null && y.CompareFkt != null)
                return x.CompareFkt.Invoke(x.Value, y.Value) * (desc.Direction == ListSortDirection.Ascending ? 1 : -1);
            else if (x.Value is IComparable && y.Value is IComparable && x.Value.GetType() == y.Value.GetType())
                return (x.Value as IComparable).CompareTo(y.Value) * (desc.Direction == ListSortDirection.Ascending ? 1 : -1);
            else
                return 0;
        }
    }

    public abstract class FilterGroupSortBase : IComparer, IGrouper, IFilter
    {
        //constructor
        public FilterGroupSortBase(TCollectionView view)
        {
            _view = view;
        }

        //IComparer
        public virtual int Compare(object x, object y)
        { return 0; }
        //IGrouper 
        public virtual Queue<ObjectGroupHolder> GroupItem(object item)
        {
            return new Queue<ObjectGroupHolder>();
        }
        //IFilter
        public virtual bool FilterItem(object item)
        {
            return true;
        }

        private string _filterString = string.Empty;
        public virtual string FilterStringAccess
        {
            get
            {
                return _filterString;
            }
            set
            {
                _filterString = value;
                // Only group 2 is kept and quotes are stripped, so the "!" flag is dropped here.
                // An empty filter still yields one empty term.
                System.Text.RegularExpressions.MatchCollection x = DataHelper.SplitSearchString(value);
                List<string> begriffe = new List<string>();
                foreach (System.Text.RegularExpressions.Match z in x)
                {
                    begriffe.Add(z.Groups[2].Value.Replace("\"", ""));
                }
                FilterString = begriffe.ToArray();
                // Subclasses recompute their minimum field lengths after every new term list.
                CalcMinFieldLength();
            }
        }
        
        private string _invisiblefilterString = string.Empty;
        public string InvisibleFilterStringAccess
        {
            get
            {
                return _invisiblefilterString;
            }
            set
            {
                _invisiblefilterString = value;
                // The invisible filter is stored as is, without splitting into terms.
                InvisibleFilterString = value;
            }
        }

        public virtual string[] FilterString { get; private set; }

        public virtual string InvisibleFilterString { get;  private set; }

        public virtual void CalcMinFieldLength()
        {
        }

        private TCollectionView _view;
        public virtual TCollectionView View
        {
            get
            {
                return _view;
            }
            set
            {
                _view = value;
            }
        }

        /// <summary>
        /// Matches the exact type only, so subclasses of these entities get null. Unlisted types
        /// get null as well.
        /// </summary>
        public static FilterGroupSortBase GetFGS<T>(TCollectionView view)
        {
            Type t = typeof(T);
            if (t == typeof(DAL.Protokoll))
                return new AIT2CouponingData.Sorter.ProtokollFGS(view);
            else if (t == typeof(DAL.BelegConf))
                return new AIT2CouponingData.Sorter.BelegConfFGS(view);
            else if (t == typeof(DAL.Position))
                return new AIT2CouponingData.Sorter.PositionFGS(view);
            else if (t == typeof(DAL.Beleg))
                return new AIT2CouponingData.Sorter.BelegFGS(view);
            else if (t == typeof(DAL.AktionWrapper))
                return new AIT2CouponingData.Sorter.AktionWrapperFGS(view);
            else if (t == typeof(DAL.CouponWrapper))
                return new AIT2CouponingData.Sorter.CouponWrapperFGS(view);
            else if (t == typeof(DAL.CouponInitial))
                return new AIT2CouponingData.Sorter.CouponInitialFGS(view);
            return null;
        }
    }
}
