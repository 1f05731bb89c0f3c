using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AIT2CouponingData
{
    /// <summary>
    /// Liste, deren Standardsicht (CollectionViewSource.GetDefaultView) eine TCollectionView mit dem Filter/Gruppierer/Sortierer des Typs T ist.
    /// </summary>
    public class TList<T> : List<T>, ICollectionViewFactory
    {
        public TList() : base() { }
        public TList(IEnumerable<T> collection) : base(collection) { }

        public ICollectionView CreateView()
        {
            return TCollectionView.Create<T>(this);
        }
    }

    /// <summary>
    /// Wie TList, meldet aber Änderungen; die Sicht baut sich dann neu auf.
    /// </summary>
    public class TObservableCollection<T> : ObservableCollection<T>, ICollectionViewFactory
    {
        public TObservableCollection() : base() { }
        public TObservableCollection(IEnumerable<T> collection) : base(collection) { }

        public ICollectionView CreateView()
        {
            return TCollectionView.Create<T>(this);
        }
    }
}
