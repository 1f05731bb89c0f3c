using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Objects;
using System.Linq;
using BLL;
using DAL;
using DAL.WaWi;
using Xunit;

namespace Tests.BLL
{
    /// <summary>
    /// BelegBO.CreateBeleg über eine Warenwirtschaft (AIT2-Modus) und einen Kontext im Speicher.
    /// </summary>
    [Collection("Fixwerte.Parameter")]
    public class BelegBOTests
    {
        /// <summary>
        /// In-memory context. The ObjectSet members return null, so this test holds only while
        /// CreateBeleg reads through the ReadOnly queryables. Saved counts SaveChanges calls.
        /// </summary>
        class FakeEntities : IAIT2COUPEntities
        {
            public List<Unternehmen> Unt = new List<Unternehmen>();
            public List<Aktion> Akt = new List<Aktion>();
            public List<Benutzer> Ben = new List<Benutzer>();
            public List<Coupon> Cp = new List<Coupon>();
            public List<EinzelPosition> EPs = new List<EinzelPosition>();
            public int Saved;

            public string UniqueId { get; set; }
            public DbConnection Connection { get { return null; } }
            public void Refresh(RefreshMode refreshMode, object entity) { }
            public int SaveChanges() { return ++Saved; }
            public Beleg NewBeleg() { return new Beleg(); }
            public ObjectSet<Unternehmen> Unternehmen { get { return null; } }
            public ObjectSet<Benutzer> Benutzer { get { return null; } }
            public ObjectSet<BelegConf> BelegConf { get { return null; } }
            public ObjectSet<Beleg> Beleg { get { return null; } }
            public ObjectSet<Position> Position { get { return null; } }
            public ObjectSet<EinzelPosition> EinzelPosition { get { return null; } }
            public ObjectSet<Coupon> Coupon { get { return null; } }
            public IQueryable<Position> PositionReadOnly { get { return new List<Position>().AsQueryable(); } }
            public IQueryable<EinzelPosition> EinzelPositionReadOnly { get { return EPs.AsQueryable(); } }
            /// <summary>
            /// New single positions are taken from NewPositions, so lines booked in the same run
            /// are seen.
            /// </summary>
            public List<EinzelPosition> EinzelPositionReadOnlyAdd { get { return NewPositions == null ? new List<EinzelPosition>() : NewPositions.SelectMany(p => p.EinzelPosition).ToList(); } }
            public IQueryable<Unternehmen> UnternehmenReadOnly { get { return Unt.AsQueryable(); } }
            public IQueryable<Aktion> AktionenReadOnly { get { return Akt.AsQueryable(); } }
            public IQueryable<Benutzer> BenutzerReadOnly { get { return Ben.AsQueryable(); } }
            public IQueryable<Coupon> CouponReadOnly { get { return Cp.AsQueryable(); } }
            public List<Position> NewPositions { get; set; }
        }

        class FakeWaWi : IAnyConnection
        {
            public List<AnyLineData> Zeilen = new List<AnyLineData>();
            public void Init() { }
            public AnyStammData GetStammdaten() { return null; }
            /// <summary>
            /// Every call returns all lines, whatever the parameters ask for.
            /// </summary>
            public bool GetPositionData(AnyParamData data) { data.OUT_Data = Zeilen; return true; }
            public void DeInit() { }
            public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg) { }
            public bool SyncWawi(List<Coupon> lst2Sync, int a, int b, int c, int d, bool e, bool f) { return true; }
            public string GetShortName() { return "Test"; }
            public string GetShortNameDoublePoint() { return "Test:"; }
            public void Dispose() { }
        }

        const string PZN_COUPON = "1111111", PZN_PRODUKT = "5555555", PZN_BONUS = "2222222", PZN_BEIGABE = "3333333";

        static void Zeile(FakeWaWi w, int bon, int pos, string pzn, decimal menge)
        {
            w.Zeilen.Add(new AnyLineData { Datum = DateTime.Today.AddDays(-3), Zeit = TimeSpan.FromHours(10), PZN = pzn, Menge = menge,
                VorgangNr = bon.ToString(), VorgangNrPrintable = bon.ToString(), VorgangPosNr = pos.ToString() });
        }

        [Fact]
        public void CreateBelegAppliesCouponRulesPerReceipt()
        {
            // Fixwerte.Parameter is static. The shared collection attribute keeps tests that set
            // it from running in parallel.
            global::AIT2CouponingData.Fixwerte.Parameter = new Parameter { WawiTyp = (int)WaWiConnectionType.AIT2Connection };
            PermissionManager.CurrentUser = new Benutzer { BenutzerNr = 1, BenutzerName = "test" };

            var en = new FakeEntities();
            en.Ben.Add(PermissionManager.CurrentUser);
            var abw = new Unternehmen { UnternehmenNr = 1, Bezeichnung = "Abwickler" };
            var akt = new Aktion { AktionNr = 1, Bezeichnung = "Aktion" };
            en.Unt.Add(abw);
            en.Akt.Add(akt);
            var c = new Coupon { CouponNr = 1, Bezeichnung = "Coupon", PZN = PZN_COUPON, BonusPZN = PZN_BONUS, BeigabePZN = PZN_BEIGABE,
                Mindestabgabe = 2, Preisreduktion = 1m, CouponRefund = 3m, BonusRefund = 2m, BeigabeRefund = 1m, MWSt = 19, IstAktivApo = true,
                Von = DateTime.Today.AddDays(-30), Bis = DateTime.Today.AddDays(30), BisAbrechnung = DateTime.Today.AddDays(60),
                VonAbrechnungAktuell = DateTime.Today.AddDays(-30), BisAbrechnungAktuell = DateTime.Today };
            c.Abwickler = abw;
            c.Initiator = abw;
            c.Aktion = akt;
            c.CouponInhalt.Add(new CouponInhalt { PZN = PZN_PRODUKT });
            en.Cp.Add(c);

            // AIT2 bucht Coupons mit umgekehrtem Vorzeichen
            var w = new FakeWaWi();
            Zeile(w, 1, 1, PZN_COUPON, -1); Zeile(w, 1, 2, PZN_PRODUKT, 2); Zeile(w, 1, 3, PZN_BEIGABE, 3);   // 3 Beigaben -> 1
            Zeile(w, 2, 1, PZN_COUPON, -2); Zeile(w, 2, 2, PZN_PRODUKT, 2); Zeile(w, 2, 3, PZN_BEIGABE, 1);   // Mindestabgabe: 2 Coupons -> 1
            Zeile(w, 3, 1, PZN_COUPON, 1); Zeile(w, 3, 2, PZN_PRODUKT, -2); Zeile(w, 3, 3, PZN_BEIGABE, -3);  // Retoure: Beigabe -3 -> -1
            Zeile(w, 4, 1, PZN_COUPON, -1); Zeile(w, 4, 2, PZN_PRODUKT, 1); Zeile(w, 4, 3, PZN_BONUS, 1);     // Bonus zählt zur Mindestabgabe
            Zeile(w, 5, 1, PZN_COUPON, -1); Zeile(w, 5, 2, PZN_PRODUKT, 2); Zeile(w, 5, 3, PZN_BEIGABE, 1);   // Coupon-Zeile schon verbraucht

            var rest = EinzelPosition.Create();
            new BelegBO.DBelegnummer("5", "5", "1").FillEinzelPosition(rest);
            rest.MengeUebrig = 0;
            en.EPs.Add(rest);

            int nr = 100;
            // The second delegate supplies the receipt number asserted as 7.
            var bo = new BelegBO(en, "Test", () => w, () => 7, () => nr++);
            Beleg beleg = bo.CreateBeleg(DateTime.Today, new List<Coupon> { c });

            var pos = beleg.Position.ToList();
            Position pc = pos.Single(p => p.PositionTyp == (int)PositionTyp.Coupon);
            Position pb = pos.Single(p => p.PositionTyp == (int)PositionTyp.Beigabe);
            Position pbo = pos.Single(p => p.PositionTyp == (int)PositionTyp.BonusArtikel);
            // Coupons: receipts 1 + 2 - 3 + 4 = 1 + 1 - 1 + 1 = 2.
            Assert.Equal(2m, pc.Menge);
            // 8 = 2 × (CouponRefund 3 + Preisreduktion 1).
            Assert.Equal(8m, pc.Verrechnungswert);
            // Add-ons: 1 + 1 - 1 from receipts 1, 2 and 3.
            Assert.Equal(1m, pb.Menge);
            Assert.Equal(1m, pbo.Menge);
            Assert.Equal(7, beleg.BelegNummer);
            // Position numbers start at 1 for each receipt.
            Assert.Equal(new[] { 1, 2, 3 }, pos.Select(p => p.PositionsNummer).OrderBy(n => n));
            // The whole receipt is saved with one SaveChanges.
            Assert.Equal(1, en.Saved);
        }
    }
}
