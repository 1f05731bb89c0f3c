using System.ComponentModel;
using System.Linq;
using AIT2CouponingData;
using DAL;
using Xunit;

namespace Tests.AIT2CouponingData
{
    /// <summary>
    /// Eine Positionsliste wie lvPositionen: TList -> TCollectionView (über ICollectionViewFactory) -> PositionFGS,
    /// gruppiert nach "Gruppe" (InitLayout("Ga Gruppe")), sortiert und gefiltert.
    /// </summary>
    public class ListViewTests
    {
        private static Position Pos(int nr, string bezeichnung, decimal wert)
        {
            return new Position { PositionsNummer = nr, Bezeichnung = bezeichnung, Verrechnungswert = wert };
        }

        /// <summary>
        /// Five positions across two groups. Per the expected rows, the two positions with value 0
        /// form "ohne Menge" and the rest form "mit Menge".
        /// </summary>
        private static TCollectionView Sicht()
        {
            var liste = new TList<Position>(new[]
            {
                Pos(1, "Vitamin C", 0m), Pos(6, "Zink 10", 3m), Pos(3, "Zink 9", 2m), Pos(4, "Magnesium", 5m), Pos(10, "Vitamin D", 0m),
            });
            var view = (TCollectionView)((ICollectionViewFactory)liste).CreateView();
            Assert.IsType<global::AIT2CouponingData.Sorter.PositionFGS>(view.CustomFilterGroupSort);
            view.GroupDescriptions.Add(new TGroupDescription("Gruppe", "Gruppe", ListSortDirection.Ascending));
            view.TSortDescriptions.Add(new TSortDescription("Bezeichnung", "Bezeichnung", ListSortDirection.Ascending, 0));
            return view;
        }

        private static string[] Zeilen(TCollectionView view)
        {
            return view.Cast<object>().Select(n => n is TCollectionViewGroup ? "[" + ((TCollectionViewGroup)n).Name + "]" : ((Position)n).Bezeichnung).ToArray();
        }

        /// <summary>
        /// DynamicAccessor must read a property whose setter is private.
        /// </summary>
        public class MitPrivatemSetter { public string Name { get; private set; } = "A"; }

        [Fact]
        public void AccessorLiestEigenschaftMitPrivatemSetter()
        {
            var accessor = new DynamicAccessor(typeof(MitPrivatemSetter).GetProperty("Name"));
            Assert.Equal("A", accessor.Get(new MitPrivatemSetter()));
        }

        [Fact]
        public void GruppiertSortiertUndFlach()
        {
            var view = Sicht();
            // "Zink 9" sorts before "Zink 10", so names compare numbers by value. ItemCount counts
            // the five positions, not the two group header rows.
            Assert.Equal(new[] { "[mit Menge]", "Magnesium", "Zink 9", "Zink 10", "[ohne Menge]", "Vitamin C", "Vitamin D" }, Zeilen(view));
            Assert.Equal(5, view.ItemCount);
            Assert.Equal(1, view.GetMaxGroupLevel());

            view.TSortDescriptions[0] = new TSortDescription("PositionsNummer", "Nr.", ListSortDirection.Descending, 0);
            // Replacing the sort reorders only within groups (6, 4, 3 and 10, 1). The groups keep
            // their ascending order.
            Assert.Equal(new[] { "[mit Menge]", "Zink 10", "Magnesium", "Zink 9", "[ohne Menge]", "Vitamin D", "Vitamin C" }, Zeilen(view));

            // The filter ignores case.
            view.SetFilter("zink");                        // leere Gruppen entfallen
            Assert.Equal(new[] { "[mit Menge]", "Zink 10", "Zink 9" }, Zeilen(view));
            Assert.Equal(2, view.ItemCount);
        }

        [Fact]
        public void ZugeklappteGruppeBlendetEintraegeAus()
        {
            var view = Sicht();
            var ohne = view.GetAllGroups().Single(n => (string)n.Name == "ohne Menge");
            // Select an item inside the group before collapsing it, so the test covers the
            // selection moving.
            view.MoveCurrentTo(view.OfType<Position>().First(n => n.Bezeichnung == "Vitamin C"));

            ohne.IsExpanded = false;
            Assert.Equal(new[] { "[mit Menge]", "Magnesium", "Zink 9", "Zink 10", "[ohne Menge]" }, Zeilen(view));
            Assert.Same(ohne, view.CurrentItem);          // die Auswahl geht auf die sichtbare Gruppe
            // An item hidden in a collapsed group still resolves to that group.
            Assert.Same(ohne, view.FindGroupFromItem(ohne.GetItemsRecursive().Cast<object>().First()));

            // Refresh rebuilds the group objects, so "ohne" must be looked up again after it.
            view.Refresh();                                // der Zustand bleibt beim Neuaufbau
            Assert.Single(view.GetNotExpandedGroups());
            ohne = view.GetAllGroups().Single(n => (string)n.Name == "ohne Menge");
            ohne.SetIsExpandedProgrammatically(true);
            // 7 = 2 group rows + 5 positions, once every group is expanded.
            Assert.Equal(7, view.FlattenedList.Count);
        }

        private static BelegConf Conf(string beleg, string lieferung, int status)
        {
            return new BelegConf { BelegText = beleg, DeliveryNumber = lieferung, ConfStatus = status };
        }

        /// <summary>
        /// Lieferliste wie CONFUPLOAD (TObservableCollection&lt;BelegConf&gt;): Suchtext über Beleg, Lieferung und Status.
        /// </summary>
        [Theory]
        [InlineData("gemeldet", new[] { "L-502", "L-500" })]
        [InlineData("gemeldet !abweichend", new[] { "L-500" })]
        [InlineData("\"bei Meldung\"", new[] { "L-501" })]
        [InlineData("L-502 101", new string[0])]
        [InlineData("", new[] { "L-502", "L-501", "L-500" })]
        public void FilterUeberDieSicht(string filter, string[] erwartet)
        {
            // "gemeldet" matches the text of statuses UPLOAD_OK and UPLOAD_DIFFERENT.
            // "!abweichend" drops UPLOAD_DIFFERENT, and the quoted phrase matches ERROR_UPLOAD.
            // "L-502 101" fails because both terms must hit the same entry.
            var liste = new TObservableCollection<BelegConf>(new[]
            {
                Conf("Beleg 101", "L-500", BelegConf.UPLOAD_OK), Conf("Beleg 102", "L-501", BelegConf.ERROR_UPLOAD), Conf("Beleg 103", "L-502", BelegConf.UPLOAD_DIFFERENT),
            });
            var view = (TCollectionView)((ICollectionViewFactory)liste).CreateView();
            view.TSortDescriptions.Add(new TSortDescription("DeliveryNumber", "Lieferung", ListSortDirection.Descending, 0));
            int gemeldet = 0;
            // SetFilter must raise FilterChanged exactly once.
            view.FilterChangedEventHandler += (s, e) => gemeldet++;

            view.SetFilter(filter);
            Assert.Equal(erwartet, view.Cast<BelegConf>().Select(n => n.DeliveryNumber));
            Assert.Equal(filter, view.GetFilterString());
            Assert.Equal(1, gemeldet);
            Assert.Equal(erwartet.Length, view.ItemCount);

            liste.Add(Conf("Beleg 104", "L-503", BelegConf.UPLOAD_OK));   // neue Einträge erscheinen, wenn sie passen
            // AllItemCount counts every entry regardless of the filter.
            Assert.Equal(4, view.AllItemCount);
            // L-503 is UPLOAD_OK, so it shows only under the "gemeldet" filters and the empty
            // filter.
            Assert.Equal(filter.StartsWith("gemeldet") || filter == "", view.Cast<BelegConf>().Any(n => n.DeliveryNumber == "L-503"));
        }
    }
}
