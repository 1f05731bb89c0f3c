using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace AIT2CouponingData.Sorter
{
    /// <summary>
    /// Gemeinsame Teile der Filter/Gruppierer/Sortierer: Werte über Eigenschaftspfade lesen (DynamicAccessor),
    /// Werte vergleichen (NaturalComparer, DataHelper), nach TSortDescriptions sortieren, nach GroupDescriptions gruppieren,
    /// Suchbegriffe über Felder prüfen (DataHelper.ContainsAll).
    /// </summary>
    internal static class FGSHelper
    {
        /// <summary>
        /// Cache per runtime type and property name, guarded by a lock in Accessor. Unknown names
        /// are stored as null, so they are not looked up again.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, DynamicAccessor>> _accessors = new Dictionary<Type, Dictionary<string, DynamicAccessor>>();

        /// <summary>
        /// Liest einen Eigenschaftspfad ("Aktion.Bezeichnung"); null, sobald ein Glied null ist oder fehlt.
        /// </summary>
        public static object Wert(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
                return null;
            foreach (string name in path.Split('.'))
            {
                if (item == null)
                    return null;
                // Each path segment is looked up on the runtime type of the current value, so
                // properties of derived types are found.
                DynamicAccessor acc = Accessor(item.GetType(), name);
                if (acc == null)
                    return null;
                item = acc.Get(item);
            }
            return item;
        }

        private static DynamicAccessor Accessor(Type type, string name)
        {
            lock (_accessors)
            {
                Dictionary<string, DynamicAccessor> perType;
                if (!_accessors.TryGetValue(type, out perType))
                    _accessors[type] = perType = new Dictionary<string, DynamicAccessor>();
                DynamicAccessor acc;
                if (!perType.TryGetValue(name, out acc))
                {
                    // Only public instance properties are found; fields and static members give
                    // null.
                    PropertyInfo pi = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    acc = pi == null ? null : new DynamicAccessor(pi);
                    perType[name] = acc;
                }
                return acc;
            }
        }

        /// <summary>
        /// Vergleicht zwei Werte: null zuerst, Texte natürlich (Zahlen im Text nach Wert), sonst IComparable.
        /// </summary>
        public static int VergleicheWerte(object x, object y)
        {
            // null sorts before any value.
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;
            if (x is DateTime && y is DateTime)
                return DataHelper.CompareDateTimeNullAble((DateTime)x, (DateTime)y);
            // If either side is a string, both are compared as lowercase text in natural order.
            if (x is string || y is string)
                return NaturalComparer.Compare(x.ToString().ToLower(), y.ToString().ToLower());
            // Only same-typed IComparable values are compared directly. An int 5 against a long 10
            // falls through to text: "5" vs "10" gives -1.
            if (x.GetType() == y.GetType() && x is IComparable)
                return ((IComparable)x).CompareTo(y);
            return NaturalComparer.Compare(x.ToString().ToLower(), y.ToString().ToLower());
        }

        /// <summary>
        /// Sortiert nach den TSortDescriptions der Sicht (in SortIndex-Reihenfolge).
        /// </summary>
        public static int CompareItem(TCollectionView view, object x, object y)
        {
            // Lower SortIndex decides first. Direction only flips a non-zero result; ties fall
            // through to the next description.
            foreach (TSortDescription sort in view.TSortDescriptions.OrderBy(n => n.SortIndex))
            {
                int r = VergleicheWerte(Wert(x, sort.PropertyName), Wert(y, sort.PropertyName));
                if (r != 0)
                    return sort.Direction == ListSortDirection.Ascending ? r : -r;
            }
            return 0;
        }

        /// <summary>
        /// Ein Gruppenschlüssel je Gruppierungsebene der Sicht.
        /// </summary>
        public static Queue<ObjectGroupHolder> GroupItem(TCollectionView view, object item)
        {
            var queue = new Queue<ObjectGroupHolder>();
            for (int level = 0; level < view.GroupDescriptions.Count; level++)
            {
                GroupDescription desc = view.GroupDescriptions[level];
                object wert = desc.GroupNameFromItem(item, level, view.Culture);
                // Convert.ToString of null gives an empty name, which ObjectGroupHolder turns into
                // KEINE_ANGABE. VergleicheWerte is used to compare the group values.
                queue.Enqueue(new ObjectGroupHolder(Convert.ToString(wert, view.Culture), wert, desc, VergleicheWerte));
            }
            return queue;
        }

        /// <summary>
        /// true, wenn die Felder den sichtbaren und den unsichtbaren Filter erfüllen.
        /// </summary>
        public static bool FilterItem(FilterGroupSortBase fgs, params string[] felder)
        {
            // Both filters must pass. The visible terms come from fgs.FilterString; the invisible
            // ones are split on every call.
            return Passt(fgs.FilterStringAccess, fgs.FilterString, felder)
                && Passt(fgs.InvisibleFilterString, Begriffe(fgs.InvisibleFilterString), felder);
        }

        private static bool Passt(string suchString, string[] begriffe, string[] felder)
        {
            // An empty search string lets every item through.
            if (string.IsNullOrEmpty(suchString))
                return true;
            return DataHelper.ContainsAll(suchString, felder.Select(n => n.ContainsI(begriffe)).ToArray());
        }

        private static string[] Begriffe(string suchString)
        {
            if (string.IsNullOrEmpty(suchString))
                return new string[0];
            // Quote characters are stripped from each term.
            return DataHelper.SplitSearchString(suchString).Cast<System.Text.RegularExpressions.Match>().Select(n => n.Groups[2].Value.Replace("\"", "")).ToArray();
        }

        public static string Datum(DateTime? datum)
        {
            // Fixed day.month.year format regardless of culture. A missing date gives a null
            // field.
            return datum.HasValue ? datum.Value.ToString("dd.MM.yyyy") : null;
        }
    }
}
