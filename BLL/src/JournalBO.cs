/*
 * Reads receipts (Beleg) and their positions, cancels receipts and imports PV packages. Instance
 * methods use the context created in the constructor. Storniere opens its own context and
 * transaction, and the static GetPositionen works only on the receipt passed in. ImportPVPackage
 * checks the file name and the DatendienstInfo history, hands the file to
 * DatendienstManager.PVMgmt.InsertPV, and then stores the matching history row in ImportData.
 */
using System;
using System.Linq;
using System.Data.Objects;
using DAL;
using Vintasoft.Barcode;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using BLL.OCR;
using System.Data.EntityClient;
using System.Data.SqlClient;
using AIT2CouponingData;
using System.Transactions;
using System.Data.Common;


namespace BLL
{
	public class JournalBO
	{
		public JournalBO()
		{
			en = DT.GetNewEntities();
		}

        public AIT2COUPEntities en { get; set; }

		public TList<Beleg> GetBelege()
		{
            // Refreshes the tracked receipts and runs the query with Abwickler, Aktion and
            // Erfasser included, highest BelegNummer first. Each result is then refreshed again
            // with StoreWins.
            en.Refresh(RefreshMode.StoreWins, en.Beleg);
			var res = new TList<Beleg>(en.Beleg.Include("Abwickler").Include("Aktion").Include("Erfasser").OrderByDescending(n => n.BelegNummer).ToList());
            foreach (var item in res)
            {
                en.Refresh(RefreshMode.StoreWins, item);
            }
            return res;
		}

		public ObjectSet<DAL.Beleg> GetBelegeMinimal()
		{
			// Returns the set without running a query, so callers can build their own query on it.
			return en.Beleg;
		}

        public static TList<DAL.Position> GetPositionen(DAL.Beleg bel)
        {
            // A null receipt gives null. Position types other than the three coupon kinds keep
            // their PositionTypUI.
            if (bel == null)
                return null;
            bel.Position.EnsureLoad();
            foreach (var item in bel.Position)
            {
                switch (item.PositionTyp)
                {
                    case Position.PositionsTyp_CouponBeigabe:
                        item.PositionTypUI = "Beigabe";
                        break;
                    case Position.PositionsTyp_CouponBonus:
                        item.PositionTypUI = "Bonus";
                        break;
                    case Position.PositionsTyp_CouponEintrag:
                        item.PositionTypUI = "Coupon";
                        break;
                }
                // Loads the coupon and initiator references of each position.
                item.CouponReference.EnsureLoad();
                item.InitiatorReference.EnsureLoad();
            }
            return new TList<Position>(bel.Position.OrderBy(n => n.PositionsNummer).ToList());
        }

        /// <summary>
        /// Sets Storniert on the receipt, on every position and on every single position, and
        /// resets Erledigt. Passing false clears the cancel flags the same way. The log entry is
        /// written through a separate context.
        /// </summary>
        public void Storniere(int belegNr, bool bStorniert = true)
        {
            using (var en = DT.GetNewEntities())
            {
                using (var trans = en.BeginTransaction())
                {
                    var beleg = en.Beleg.Where(n => n.BelegNr == belegNr).FirstOrDefault();
                    beleg.Erledigt = false;
                    beleg.Storniert = bStorniert;
                    beleg.Position.EnsureLoad();
                    foreach (var pos in beleg.Position)
                    {
                        pos.Storniert = bStorniert;
                        pos.EinzelPosition.EnsureLoad();
                        foreach (var ep in pos.EinzelPosition)
                        {
                            ep.Storniert = bStorniert;
                        }
                    }

                    Utils.LogWithNewEntities("Beleg " + beleg.BelegNummerWithFlag + " (ID: " + beleg.BelegNr.ToString() + ") wurde als storniert markiert", Logtype.Warning);

                    trans.Commit();
                    en.SaveChanges();
                }
            }
        }

        public int GetInitialdatenCount()
        {
            // Refreshes the tracked rows. Count itself runs a count query in the store.
            en.Refresh(RefreshMode.StoreWins, en.CouponInitial);
            return en.CouponInitial.Count();
        }

        /// <summary>
        /// Kopf des zuletzt eingespielten PV-Pakets; null vor dem Einspielen und nach einem Fehler.
        /// </summary>
        public class PVImportData
        {
            public int? EpPacketid { get; set; }
            public DateTime Monat { get; set; }
            public int Typ { get; set; }
        }

        public PVImportData ImportData { get; private set; }

        /// <summary>
        /// Spielt ein PV-Paket ein (Dateiname Daten+yyyyMM bzw. PV+yyyyMM), mit denselben Prüfungen wie /ddpvfull und /ddpvincr.
        /// </summary>
        public void ImportPVPackage(string zipFile, bool incremental)
        {
            // ImportData is cleared first, so it stays null when a check or the import throws.
            ImportData = null;
            int typ = incremental ? DatendienstManager.TYP_PV_INKRE : DatendienstManager.TYP_PV_VOLL;
            // Removes ".zip" and the type's prefix (Consts.PVPraefix_PV for incremental,
            // Consts.PVPraefix_Daten for full). What remains must be exactly the year and month in
            // yyyyMM form.
            string name = new System.IO.FileInfo(zipFile).Name.Replace(".zip", "").Replace(incremental ? Consts.PVPraefix_PV : Consts.PVPraefix_Daten, "");
            DateTime monat;
            if (!DateTime.TryParseExact(name, "yyyyMM", new System.Globalization.CultureInfo("de-DE"), System.Globalization.DateTimeStyles.None, out monat))
                throw new ArgumentException("Der Dateiname " + zipFile + " enthält keinen Monat (yyyyMM).");

            // A successful package of the same type with a later month blocks the import.
            if (en.DatendienstInfo.Any(n => n.Datum > monat && n.Success && n.Typ == typ))
                throw new InvalidOperationException("Es wurde bereits ein neueres Paket eingespielt.");
            DateTime vormonat = monat.AddMonths(-1);
            // An incremental package needs a successful full or incremental package for the month
            // before.
            if (incremental && !en.DatendienstInfo.Any(n => n.Datum == vormonat && n.Success && (n.Typ == DatendienstManager.TYP_PV_INKRE || n.Typ == DatendienstManager.TYP_PV_VOLL)))
                throw new InvalidOperationException("Das Paket des Vormonats wurde noch nicht eingespielt.");

            DatendienstManager.PVMgmt.InsertPV(zipFile, s => Logging.WriteMessage("ImportPVPackage", s), null, typ, monat);

            // Takes the newest successful history row for this type and month. If there is none,
            // EpPacketid is null, but Monat and Typ are still set.
            var info = en.DatendienstInfo.Where(n => n.Typ == typ && n.Datum == monat && n.Success).OrderByDescending(n => n.Einspieldatum).FirstOrDefault();
            ImportData = new PVImportData { EpPacketid = info == null ? (int?)null : info.DatendienstInfoId, Monat = monat, Typ = typ };
        }
		
	}
}
