/*
 * Builds credit requests (Beleg) for a single coupon campaign and produces their print documents.
 * CreateBeleg(date, coupons) checks the coupons, works out a billing period per coupon, fetches
 * the sales lines for that period through the connection factory, and evaluates them receipt by
 * receipt into EinzelPositions. The receipt totals are then summed into Coupon, Beigabe and Bonus
 * Positions, numbered and saved through the shared entity context en. While it evaluates, log text
 * gathers in lstSBDebug and is moved into PositionDebug rows of each coupon position.
 * CreateDokumente then renders three XPS documents one after another, and _state counts the
 * completion events it waits for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL;
using BLL.Events;
using System.Windows.Threading;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Threading;
using System.Drawing;
using System.Data.Objects;
using System.Data.SqlClient;
using System.Net.Mail;
using System.IO;
using DAL.WaWi;

namespace BLL
{
	public class BelegBO
	{
        /// <summary>
        /// Supplies the next BelegNummer and JournalNummer. The three-argument constructor wires
        /// these to stored procedures, and both CreateBeleg overloads and AddBelegTest call them
        /// without a null check.
        /// </summary>
        private Func<int> nextBelegNummerFun;
        private Func<int> nextPositionNummerFun;
        /// <summary>
        /// Creates the merchandise-system connection that GetVerkaufsdaten opens and disposes for
        /// each coupon.
        /// </summary>
        private Func<IAnyConnection> anyConnectionFactory;

        /// <summary>
        /// Zählt die Tage (ulong) für den Beleg, bei nextday server-übergang, wegen Zeitdifferenzen
        /// </summary>
        private const int TAGEOFFSET = -1;

        private const int TAGEOFFSET_SUPERUSER = -1;

        /// <summary>
        /// Print colours passed as Color to WriteLine; they end up as PositionDebug.Flag when the
        /// log is flushed.
        /// </summary>
        public const int DRUCK_FARBE_SCHWARZ = 0;
        public const int DRUCK_FARBE_GRAU = 1;
        public const int DRUCK_FARBE_ROT = 2;
        public const int DRUCK_FARBE_GRAU_INHALT = 3;

        /// <summary>
        /// Each document event handler increments this value and WaitForFinish polls it. It is
        /// volatile so the polling loop reads a fresh value on every pass.
        /// </summary>
        private volatile int _state;

        /// <summary>
        /// Chains to the full constructor with null number delegates and then replaces them. The
        /// lambdas read en when they run, so they use whichever context the chained constructor
        /// picked.
        /// </summary>
        public BelegBO(IAIT2COUPEntities pEN, string source, Func<IAnyConnection> anyConnectionFactory)
            : this(pEN, source, anyConnectionFactory, null, null)
        {
            nextBelegNummerFun = delegate
                {
                    return SPAccess.GetNext_Beleg_BelegNummer(DT.GetENSqlConnection(en));
                };
            nextPositionNummerFun = delegate
                {
                    return SPAccess.GetNext_Position_JournalNummer(DT.GetENSqlConnection(en));
                };
        }

		/// <summary>
		/// UniqueId is source plus a new GUID. A null pEN falls back to the shared DT.ASEntities
		/// and overwrites its UniqueId with a fixed label; any other context takes this instance's
		/// UniqueId.
		/// </summary>
		public BelegBO(IAIT2COUPEntities pEN, string source, Func<IAnyConnection> anyConnectionFactory, Func<int> nextBelegNummerFun, Func<int> nextPositionNummerFun)
		{
			UniqueId = source + "_" + System.Guid.NewGuid().ToString();

			if (pEN == null)
			{
				en = DT.ASEntities;
				en.UniqueId = "DT.ASEntities";
			}
			else
			{
				en = pEN;
				en.UniqueId = UniqueId;
			}

            this.anyConnectionFactory = anyConnectionFactory;
            this.nextBelegNummerFun = nextBelegNummerFun;
            this.nextPositionNummerFun = nextPositionNummerFun;
        }

        /// <summary>
        /// Log buffer for the current coupon. Consecutive writes with the same colour and Vorgang
        /// share one builder, and CreateBeleg empties the list after each coupon.
        /// </summary>
        List<ColorStringBuilder> lstSBDebug = new List<ColorStringBuilder>();

		/// <summary>
		/// One run of log text with a single print colour and Vorgang key.
		/// </summary>
		public class ColorStringBuilder
		{
			public StringBuilder SB { get; set; }
			public int Color { get; set; }
			public string Vorgang { get; set; }
		}

		/// <summary>
		/// Closes and disposes only a context that is not the shared DT.ASEntities and is a
		/// concrete AIT2COUPEntities. ObjectDisposedException is swallowed, so a repeated call does
		/// nothing.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		[System.Diagnostics.DebuggerHidden]
		public void CloseConnection()
		{
			try
			{
				if (en != DT.ASEntities)
				{
					if (en is AIT2COUPEntities)
					{
						(en as AIT2COUPEntities).Connection.Close();
						(en as AIT2COUPEntities).Dispose();
					}
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		public string UniqueId { get; set; }

		public IAIT2COUPEntities en { get; set; }

		public List<DAL.Unternehmen> GetUnternehmen()
		{
			List<DAL.Unternehmen> list = null;

			// Locks the context so concurrent callers on the same en do not query and refresh it
			// at the same time.
			lock (en)
			{
				// The second OrderBy sets the primary key, so active entries (istDeaktiviert
				// false) come first. After them come names with the fixed prefix, and then names
				// alphabetically.
				list = en.Unternehmen.AsQueryable().OrderBy(l => l.Bezeichnung).OrderBy(n => n.istDeaktiviert).ThenByDescending(n => n.Bezeichnung.StartsWith("Herba")).ThenBy(n => n.Bezeichnung).ToList();
				// StoreWins overwrites the cached entity values with the current database values.
				en.Refresh(RefreshMode.StoreWins, list);
			}

			return list;
		}

        /// <summary>
        /// Returns the entity with the same UnternehmenNr from this context, refreshed from the
        /// store, so callers get an instance bound to en rather than to another context. A null
        /// argument returns null.
        /// </summary>
        public DAL.Unternehmen GetUnternehmen(DAL.Unternehmen lOther)
        {
            if (lOther == null)
            {
                return null;
            }

            DAL.Unternehmen other = en.Unternehmen.FirstOrDefault(n => n.UnternehmenNr == lOther.UnternehmenNr);

            en.Refresh(RefreshMode.StoreWins, other);

            return other;
        }

        /// <summary>
        /// Same re-fetch as GetUnternehmen(other), keyed on BenutzerNr.
        /// </summary>
        public DAL.Benutzer GetBenutzer(DAL.Benutzer lOther)
        {
            if (lOther == null)
            {
                return null;
            }

            DAL.Benutzer other = en.Benutzer.FirstOrDefault(n => n.BenutzerNr == lOther.BenutzerNr);

            en.Refresh(RefreshMode.StoreWins, other);

            return other;
        }

		public int GetRuecktransferCount()
		{
			// Counts BelegConf rows whose ConfStatus is Requested or Sent.
			return en.BelegConf.Where(n => n.ConfStatus == (int)BelegConfStatus.BelegStatusConfirmation_Requested
				|| n.ConfStatus == (int)BelegConfStatus.BelegStatusConfirmation_Sent).Count();
		}

		/// <summary>
		/// Erzeugt einer neuen Beleg mit Positionen und speichert ihn in der Datenbank - zu Testzwecken (da dieser Beleg bei der Gutschriftenanalyse nocht nicht zu finden ist!)
		/// </summary>
		public void AddBelegTest(DAL.Beleg b)
		{
			// One timestamp is used for Datum, Jahr and both signature dates.
			var d = System.DateTime.Now;

			b.AusdruckAnzahl = 0;
			b.BelegNummer = nextBelegNummerFun();
			b.Datum = d;
			b.Erfasser = en.Benutzer.FirstOrDefault(n => n.BenutzerNr == PermissionManager.CurrentUser.BenutzerNr);
			b.Jahr = d.Year;
			b.Sig_Erfasser_Datum = d;
			b.UebertragungenMail = 0;
			b.UebertragungenWebservice = 0;
			b.AusdruckAnzahl = 0;

			// Numbers positions in collection order. With base 500 and three positions,
			// JournalNummer is 500, 501, 502 and PositionsNummer is 1, 2, 3.
			var nOffsetPOS = 0;
			var nTemp = nextPositionNummerFun();

			foreach (var p in b.Position)
			{
				p.Sig_Erfasser_Datum = d;
				p.JournalNummer = nTemp + nOffsetPOS;
				p.PositionsNummer = ++nOffsetPOS;
			}

			en.SaveChanges();
		}

		/// <summary>
		/// Gibt nurmehr -1 zurück - historische Version
		/// </summary>
		public static int GetTageOffset(bool bIsBridalinSuperuser)
		{
			return TAGEOFFSET; // alles andere ist falsch, da -0 bzw. -1 benötigt wird (bei Analysen - siehe RestlaufzeitDisplay.cs)
		}


		public void WriteLine(int Flag, EinzelPosition ep, string message)
		{
			// Uses the EinzelPosition's comparable receipt and position strings as the log key.
			WriteLine(Flag, ep.Wawi_BelegNummer_Cmp, ep.Wawi_PositionsNummer_Cmp, message);
		}

		public void WriteLine(int Color, string Vorgang, string VorgangPos, string message)
		{
			// A blank position gives "Vorgang: message"; otherwise the result is "Vorgang Pos:
			// message".
			if (string.IsNullOrWhiteSpace(VorgangPos))
				GetCSB(Color, Vorgang).SB.AppendLine(Vorgang + ": " + message);
			else
				GetCSB(Color, Vorgang).SB.AppendLine(Vorgang + " " + VorgangPos + ": " + message);
		}

		/// <summary>
		/// Reuses the last builder only if both colour and Vorgang match, so the log stays in order
		/// while runs are grouped. Writes of (grey,"A"), (grey,"A"), (red,"A") give two entries.
		/// </summary>
		private ColorStringBuilder GetCSB(int Color, string Vorgang)
		{
			var sb = lstSBDebug.LastOrDefault();
			if (sb == null || sb.Color != Color || sb.Vorgang != Vorgang)
			{
				sb = new ColorStringBuilder();
				sb.SB = new StringBuilder();
				sb.Color = Color;
				sb.Vorgang = Vorgang;
				lstSBDebug.Add(sb);
			}

			return sb;
		}

		public void WriteLineOPos(int Color, string Vorgang, string message)
		{
			// Appends "Vorgang message" with no colon, under the same grouping rule.
			GetCSB(Color, Vorgang).SB.AppendLine(Vorgang + " " + message);
		}

		public delegate void dlgStatusReport(double value, double of, string text);

		/// <summary>
		/// Progress callback taking the current step, the total steps and the text.
		/// </summary>
		public event dlgStatusReport StatusReport;

		/// <summary>
		/// Liefert einen bzw mehrere Coupons zurück [bei mehreren von der selben Kategory sind Coupon-Menge und Einzelwert -update: entfällt-]
		/// </summary>
		public Beleg CreateBeleg(DateTime date, List<Coupon> lstCoupons)
		{
			// Evaluation proceeds in a fixed order: checks, billing periods, a sales fetch for
			// every coupon, then one Beleg holding Positions for each coupon. Nothing is saved
			// until the end, so any exception thrown before SaveChanges leaves no Beleg stored.
			DAL.Aktion aktion = null;
			var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

			// An empty list is rejected before any lookups.
			if (lstCoupons.Count == 0)
			{
				throw new ArgumentException("Zumindest ein Coupon muss zur Gutschriftsanforderung übergeben werden.");
			}

			// Loads each Aktion reference so that the Distinct and null checks below see real
			// values.
			lstCoupons.ForEach(n => n.AktionReference.EnsureLoad());

			// A null Aktion also counts as a distinct value. One null among coupons of one Aktion
			// gives 2 and is rejected here, while all-null gives 1 and fails the next check.
			var anzahlAktionen = lstCoupons.Select(n => n.Aktion).Distinct().Count();

			if (anzahlAktionen != 1)
			{
				throw new System.ArgumentException("Fehler: Es kann immer nur eine einzige Aktion abgerechnet werden.");
			}

			if (lstCoupons.Any(n => (n.Aktion == null)))
			{
				throw new System.ArgumentException("Fehler: Mindestens ein Coupon ist keiner Aktion zugeordnet.");
			}

			aktion = lstCoupons.FirstOrDefault().Aktion;

			//SORTIERUNG
			lstCoupons = lstCoupons.OrderBy(n => n.Abwickler.Bezeichnung).ThenBy(n => n.Bezeichnung).ToList();

			//aktion.
			var abwickler = lstCoupons.First().Abwickler;

			// Progress counter shared by the fetch phase and the evaluation phase.
			int n1stepOffset = 0;

			// Two steps per coupon. With 3 coupons the total is 6: steps 1–3 fetch and steps 4–6
			// evaluate.
			int nTotalSteps = lstCoupons.Count * 2; // Wawi-Daten + Erzeugung/Addition C/B/BA

			//Abrechnungszeiträume sind bei Abwickler da, da sie Vergangenheit -> Zukunft-sortiert sind!
			Dictionary<Coupon, Tuple<DateTime, DateTime>> dicAbrechnungsZeitraeume = CalcAbrechnungszeitraeume(date, lstCoupons, abwickler);

			// Sales lines per coupon, all collected before the Beleg is created.
			Dictionary<Coupon, List<Wawi_Zeile>> dicWawiZeilen = new Dictionary<Coupon, List<Wawi_Zeile>>();

			foreach (var kvp in dicAbrechnungsZeitraeume)
			{
				if (StatusReport != null)
				{
					n1stepOffset++;
					StatusReport(n1stepOffset, nTotalSteps, "Schritt " + n1stepOffset.ToString() + " von " + nTotalSteps.ToString() + ": Datenermittlung aus Warenwirtschaft...");
				}

				var coupon = kvp.Key;
				var dtVon = kvp.Value.Item1;
				var dtBis = kvp.Value.Item2;

				//GET VERKAUFSDATEN AUS WAWI
				var wawi_Zeilen = GetVerkaufsdaten(coupon, dtVon, dtBis);
				// Null means the connection reported failure. The throw happens before any Beleg
				// or number is created.
				if (wawi_Zeilen == null)
				{
					throw new Exception("Fehler beim Datenabruf zum Coupon " + coupon.Bezeichnung);
				}

				dicWawiZeilen.Add(coupon, wawi_Zeilen);
			}

			if (StatusReport != null)
			{
				// Sets the counter to the coupon count, so the evaluation steps continue from
				// there.
				n1stepOffset = dicAbrechnungsZeitraeume.Count;
				StatusReport(n1stepOffset, nTotalSteps, "Schritt " + n1stepOffset.ToString() + " von " + nTotalSteps.ToString() + ": Datenermittlung aus Warenwirtschaft...");
			}

			// Master data is fetched from the read-only sets of this context so the Beleg
			// references entities of en.
			var beleg = this.en.NewBeleg();

			beleg.Abwickler = this.en.UnternehmenReadOnly.First(u => u.UnternehmenNr == abwickler.UnternehmenNr);
			beleg.Aktion = this.en.AktionenReadOnly.First(a => a.AktionNr == aktion.AktionNr);
			beleg.VerrechnungTyp = beleg.Abwickler.VerrechnungTyp;
			beleg.AusdruckAnzahl = 0;
			beleg.BelegNummer = nextBelegNummerFun();
			beleg.Datum = date;
			beleg.Erfasser = this.en.BenutzerReadOnly.FirstOrDefault(n => n.BenutzerNr == PermissionManager.CurrentUser.BenutzerNr);
			beleg.Jahr = date.Year;
			beleg.Sig_Erfasser_Datum = date;
			beleg.UebertragungenMail = 0;
			beleg.UebertragungenWebservice = 0;
			beleg.Summe = 0;

			// Collects positions per coupon so that zero-quantity groups can be ordered after the
			// others.
			PositionsStore store = new PositionsStore(this.en);

			int nOffsetPOS = 0;
			// Reserves the base journal number once. Numbers are assigned only after all positions
			// exist.
			int nTemp = this.nextPositionNummerFun();

			foreach (var kvp in dicWawiZeilen)
			{
				// Every coupon's log starts with the program title and assembly version.
				WriteLineOPos(DRUCK_FARBE_GRAU, "", DAL.Consts.PROGTITLE + " " + version + " vom 05.04.2022 08:43:20");

				if (StatusReport != null)
				{
					n1stepOffset++;
					StatusReport(n1stepOffset, nTotalSteps, "Schritt " + n1stepOffset.ToString() + " von " + nTotalSteps.ToString() + ": Abrechnung ...");
				}


				Coupon coupon = kvp.Key;
				var wawi_Zeilen = kvp.Value;

				var datenVon = dicAbrechnungsZeitraeume[coupon].Item1;
				var datenBis = dicAbrechnungsZeitraeume[coupon].Item2;

				//COUPON-PROTOKOLL
				WriteLineOPos(DRUCK_FARBE_GRAU, "  ", "Werte Coupon aus: " + coupon.PZN + " --- " + coupon.Bezeichnung);
				// The coupon position starts at Menge 0. Its quantity and value are set after all
				// receipts have been evaluated.
				Position p_Coupon = CreateNewPosition(PositionTyp.Coupon, coupon);

				p_Coupon.DatumVon = datenVon;
				p_Coupon.DatumBis = datenBis;

				p_Coupon.Sig_Erfasser_Datum = date;
				p_Coupon.Erfasser = beleg.Erfasser;

				p_Coupon.PZN = coupon.PZN;

				// Uses the article name when present, otherwise the coupon's own name.
				if (string.IsNullOrWhiteSpace(coupon.ArtikelBezeichnung))
				{
					p_Coupon.Bezeichnung = coupon.Bezeichnung;
				}
				else
				{
					p_Coupon.Bezeichnung = coupon.ArtikelBezeichnung;
				}

				//unpersistet
				p_Coupon.MwSt = coupon.MWSt;
				// Also registers the position in the context's NewPositions list.
				store.Add(p_Coupon);

				// Builds a newline-separated list of coupon names on the Beleg.
				if (string.IsNullOrWhiteSpace(beleg.CouponsNewLine))
				{
					beleg.CouponsNewLine = coupon.Bezeichnung;
				}
				else
				{
					beleg.CouponsNewLine = beleg.CouponsNewLine + "\r\n" + coupon.Bezeichnung;
				}

				//PzNTyp
				PZNTyp clientModeCurrent = PZNTyp.Unbekannt;

				// Only the four known connection types map to a PZNTyp. Any other type stays
				// Unbekannt, for which ComparePZN matches nothing.
				switch (WaWiConnectionManager.GetMode(true, false))
				{
					case WaWiConnectionType.AIT2Connection:
						clientModeCurrent = PZNTyp.AIT2;
						break;
					case WaWiConnectionType.TestConnection:
						clientModeCurrent = PZNTyp.Test;
						break;
					case WaWiConnectionType.AITConnection:
						clientModeCurrent = PZNTyp.AIT1;
						break;
					case WaWiConnectionType.AVSConnection:
						clientModeCurrent = PZNTyp.AVS;
						break;
				}


				//EINZELZEILEN-VERKAUFS-ZUORDNUNGEN
				p_Coupon.Menge = 0;

				// Campaign totals for this coupon over all receipts, fed only by receipts that
				// contain coupons and at least one product, bonus or beigabe.
				decimal nGefundeneBeigaben = 0, nGefundeneBoni = 0, nGefundeneCoupons = 0;

				decimal nGefProdukte;
				decimal nGefBeigaben;
				decimal nGefBoni;
				decimal nGefCoupons;

				// Every EinzelPosition created for this coupon, used later to link each one to its
				// sub-position.
				var lstAlle_EinzelPosZeilen = new List<EinzelPosition>();

				// One group per receipt (VorgangNr). Numeric receipts sort by number; non-numeric
				// ones carry BelegNr -1, so they come first and are ordered by their string.
				foreach (var LBonzeilengroup in wawi_Zeilen.GroupBy(n => n.VorgangNr).Select(n => new { LBongroup = n, BelegNr = new DBelegnummer(n.Key, "", "") }).OrderBy(n => n.BelegNr.BelegNr).ThenBy(n => n.BelegNr.SBelegNr).ToList())
				{
					decimal nBonCoupons = 0, nBonBoni = 0, nBonBeigaben = 0, nBonProdukte = 0;

					// Lines classified as coupon, bonus, beigabe and product. VerbraucheMenge
					// later spreads accepted quantities across them.
					var verkauf_zeilen_gecheckt = new List<Wawi_Zeile>();
					var verkauf_zeilen_gecheckt_bon = new List<Wawi_Zeile>();
					var verkauf_zeilen_gecheckt_beigaben = new List<Wawi_Zeile>();
					var verkauf_zeilen_gecheckt_produkt = new List<Wawi_Zeile>();

					var lstEinzelPosZeilenBon = new List<EinzelPosition>();

					// The first pass only logs the receipt content. For AIT2 and Test, coupon
					// lines are printed sign-flipped, the same way they are counted below.
					foreach (var verkaufZeile in LBonzeilengroup.LBongroup)
					{
						if (ComparePZN(verkaufZeile.PZN, coupon.PZN, clientModeCurrent))
						{
							if (clientModeCurrent == PZNTyp.AIT2 || clientModeCurrent == PZNTyp.Test)
							{
								Write(DRUCK_FARBE_GRAU_INHALT, verkaufZeile.VorgangNrPrintable + " " + verkaufZeile.VorgangPosNr, verkaufZeile.Datum + "   -   Bon-Inhalt: " + ListenBOHelper.ToStringTrim(-1 * verkaufZeile.Menge) + " x " + verkaufZeile.PZN);
							}
							else
							{
								Write(DRUCK_FARBE_GRAU_INHALT, verkaufZeile.VorgangNrPrintable + " " + verkaufZeile.VorgangPosNr, verkaufZeile.Datum + "   -   Bon-Inhalt: " + ListenBOHelper.ToStringTrim(verkaufZeile.Menge) + " x " + verkaufZeile.PZN);
							}
						}
						else
						{
							Write(DRUCK_FARBE_GRAU_INHALT, verkaufZeile.VorgangNrPrintable + " " + verkaufZeile.VorgangPosNr, verkaufZeile.Datum + "   -   Bon-Inhalt: " + ListenBOHelper.ToStringTrim(verkaufZeile.Menge) + " x " + verkaufZeile.PZN);
						}
					}

					string BonPrintable = "[???]";

					foreach (var verkaufZeile in LBonzeilengroup.LBongroup)
					{
						// Counts for the current line only. CreateNewEinzelPosition may reduce
						// them before they are added to the receipt totals.
						nGefCoupons = 0;
						nGefBeigaben = 0;
						nGefBoni = 0;
						nGefProdukte = 0;

						// in loop, da in loop assigned wird
						BonPrintable = verkaufZeile.VorgangNrPrintable;
						// Product matching takes priority: a line whose PZN is in CouponInhalt is
						// never checked against the coupon, bonus or beigabe PZN.
						bool bFoundSonstiges = false;

						foreach (var sk in coupon.CouponInhalt.Select(n => n.PZN).ToList())
						{
							if (ComparePZN(verkaufZeile.PZN, sk, clientModeCurrent))
							{
								nGefProdukte += verkaufZeile.Menge;
								verkauf_zeilen_gecheckt_produkt.Add(verkaufZeile);
								bFoundSonstiges = true;
								break;
							}
						}

						if (!bFoundSonstiges)
						{
							// For AIT2 and Test the coupon quantity is negated, so a Menge of -2
							// counts as 2 coupons. The other modes take it unchanged.
							if (ComparePZN(verkaufZeile.PZN, coupon.PZN, clientModeCurrent))
							{
								if (clientModeCurrent == PZNTyp.AIT2 || clientModeCurrent == PZNTyp.Test)
								{
									nGefCoupons += -1 * verkaufZeile.Menge;
								}
								else if (clientModeCurrent == PZNTyp.AIT1)
								{
									nGefCoupons += verkaufZeile.Menge;
								}
								else if (clientModeCurrent == PZNTyp.AVS)
								{
									nGefCoupons += verkaufZeile.Menge;
								}
								else
								{
									nGefCoupons += verkaufZeile.Menge;
								}

								verkauf_zeilen_gecheckt.Add(verkaufZeile);
							}
							else if (ComparePZN(verkaufZeile.PZN, coupon.BonusPZN, clientModeCurrent))
							{
								nGefBoni += verkaufZeile.Menge;
								verkauf_zeilen_gecheckt_bon.Add(verkaufZeile);
							}
							else if (ComparePZN(verkaufZeile.PZN, coupon.BeigabePZN, clientModeCurrent))
							{
								nGefBeigaben += verkaufZeile.Menge;
								verkauf_zeilen_gecheckt_beigaben.Add(verkaufZeile);
							}
						}

						#region Erzeugung EinzelPositions

						// Can replace the line's count with a leftover MengeUebrig from earlier
						// billings of the same sales line, which is why the receipt totals are
						// summed only after this call.
						var EinzelPosRelation = CreateNewEinzelPosition(p_Coupon, verkaufZeile, ref nGefCoupons, ref nGefBoni, ref nGefBeigaben, ref nGefProdukte);
						// Links the EinzelPosition back to the line so VerbraucheMenge can adjust
						// its Menge.
						verkaufZeile.EP = EinzelPosRelation;

						lstAlle_EinzelPosZeilen.Add(EinzelPosRelation);
						lstEinzelPosZeilenBon.Add(EinzelPosRelation);

						#endregion

						// At most one of the four counts is non-zero per line, because the
						// classification above picks a single category.
						nBonCoupons += nGefCoupons;
						nBonBoni += nGefBoni;
						nBonBeigaben += nGefBeigaben;
						nBonProdukte += nGefProdukte;
					}

					// wird alles nur auf Bon-Ebene durchgeführt!
					#region Prüfung Bon-Level

					#region Prüfung

					if (nBonCoupons != 0)
					{
						// Coupons with no product, bonus or beigabe are only logged in red. Their
						// counts are not added to the totals.
						if (nBonProdukte == 0 && nBonBoni == 0 && nBonBeigaben == 0)
						{
							if (coupon.BeigabePZNIsSet && coupon.BonusPZNIsSet)
							{
								Write(DRUCK_FARBE_ROT, BonPrintable, "Keine gültigen Produkte, keine Bonusartikel und keine Beigabeartikel gefunden – keine Coupon-Zählung!");
							}
							else if (coupon.BeigabePZNIsSet)
							{
								Write(DRUCK_FARBE_ROT, BonPrintable, "Keine gültigen Produkte und keine Beigabeartikel gefunden – keine Coupon-Zählung!");
							}
							else if (coupon.BonusPZNIsSet)
							{
								Write(DRUCK_FARBE_ROT, BonPrintable, "Keine gültigen Produkte und keine Bonusartikel gefunden – keine Coupon-Zählung!");
							}
							else
							{
								Write(DRUCK_FARBE_ROT, BonPrintable, "Keine gültigen Produkte gefunden – keine Coupon-Zählung!");
							}
						}
						else
						{
							// A negative coupon total marks a return, and every following check
							// mirrors its comparisons. The order is: natural-rebate
							// redistribution, minimum quantity, beigabe cap, bonus cap, bonus
							// delivery, then the beigabe and bonus caps again with OK messages
							// suppressed.
							bool bPositiv = (nBonCoupons < 0) ? false : true;

							//ZULÄSSIGES UMRECHNEN
							CheckUmverteilungNaturalRabatte(bPositiv, coupon, BonPrintable, LBonzeilengroup.LBongroup, ref nBonCoupons, ref nBonBoni, ref nBonProdukte, ref nBonBeigaben);

							//ZULÄSSIGES PRÜFEN
							nBonCoupons = CheckMindestabgabeMenge(bPositiv, coupon, BonPrintable, LBonzeilengroup.LBongroup, nBonCoupons, nBonBoni, nBonProdukte, nBonBeigaben);

							//BEIGABEN ÜBEN
							CheckBeigabeAnzahl(bPositiv, coupon, BonPrintable, LBonzeilengroup.LBongroup, ref nBonCoupons, ref nBonBeigaben, ref nBonBoni);

							//BONI ÜBEN
							nBonBoni = CheckBonusAnzahl(bPositiv, BonPrintable, LBonzeilengroup.LBongroup, nBonCoupons, nBonBoni);

							//BONUS-ABGABE PRÜFEN
							nBonCoupons = CheckBonusAbgabe(bPositiv, coupon, BonPrintable, LBonzeilengroup.LBongroup, nBonCoupons, nBonBoni, true);

							// Worked example with Mindestabgabe 2, no Preisvorteil, and 3 coupons,
							// 4 products and 1 bonus. The minimum check gives 6 > 5, so coupons
							// become (int)(5/2) = 2. The bonus cap gives min(1, 2) = 1. The bonus
							// delivery check gives 1 < 2, so coupons become 1, and the repeated
							// caps leave bonus 1.
							CheckBeigabeAnzahl(bPositiv, coupon, BonPrintable, LBonzeilengroup.LBongroup, ref nBonCoupons, ref nBonBeigaben, ref nBonBoni, true);

							nBonBoni = CheckBonusAnzahl(bPositiv, BonPrintable, LBonzeilengroup.LBongroup, nBonCoupons, nBonBoni, true);

							// Campaign totals receive the receipt values only after all checks.
							nGefundeneBeigaben += nBonBeigaben;
							nGefundeneBoni += nBonBoni;
							nGefundeneCoupons += nBonCoupons;

							// Accepted quantities are consumed from the classified lines in order.
							// For products the amount is Mindestabgabe × coupons − bonus, which in
							// the example above is 2 × 1 − 1 = 1.
							VerbraucheMenge(bPositiv, BonPrintable, "Bonus", nBonBoni, verkauf_zeilen_gecheckt_bon);
							VerbraucheMenge(bPositiv, BonPrintable, "Coupon", nBonCoupons, verkauf_zeilen_gecheckt);
							VerbraucheMenge(bPositiv, BonPrintable, "Produkt", coupon.Mindestabgabe * nBonCoupons - nBonBoni, verkauf_zeilen_gecheckt_produkt);

							// For a natural rebate, the beigabe quantity is taken out of the
							// product lines as extra EinzelPositions (EP_Nat). These are added to
							// both lists so they are printed and linked like the others.
							if (coupon.IsNaturalRabatt)
							{
								VerbraucheMenge(bPositiv, BonPrintable, "Beigabe (Naturalrabatt)", nBonBeigaben, verkauf_zeilen_gecheckt_produkt, true);

								foreach (var zeileNat in verkauf_zeilen_gecheckt_produkt)
								{
									if (zeileNat.EP_Nat != null)
									{
										lstEinzelPosZeilenBon.Add(zeileNat.EP_Nat);
										lstAlle_EinzelPosZeilen.Add(zeileNat.EP_Nat);
									}
								}
							}
							else
							{
								VerbraucheMenge(bPositiv, BonPrintable, "Beigabe", nBonBeigaben, verkauf_zeilen_gecheckt_beigaben);
							}

							// Only EinzelPositions left with a non-zero Menge after consumption
							// are marked for printing.
							foreach (var epBon in lstEinzelPosZeilenBon)
							{
								if (epBon.Menge != 0)
								{
									epBon.Andrucken = true;
								}
							}
						}
					}
					else
					{
						// A receipt without coupons prints none of its lines, even when products
						// or bonus articles were found.
						lstEinzelPosZeilenBon.ForEach(n => n.Andrucken = false);
						Write(DRUCK_FARBE_GRAU, BonPrintable, "Kein Coupon gefunden - Produkt-Anzahl: " + ListenBOHelper.ToStringTrim(nBonProdukte) + ", Beigabe-Anzahl: " + ListenBOHelper.ToStringTrim(nBonBeigaben) + ", Bonus-Anzahl: " + ListenBOHelper.ToStringTrim(nBonBoni));
					}

					#endregion

					WriteLineOPos(DRUCK_FARBE_GRAU, BonPrintable, "---------------------------------");

					#endregion
				}

				#region Beigaben/Boni/Coupon

				//POSITION (Beigabe)
				if (coupon.BeigabePZNIsSet)
				{
					// The Beigabe position exists only when a Beigabe PZN is set. Its value is
					// price × total, so 1.50 × 3 gives 4.50.
					Position p_Beigabe = CreateNewPosition(PositionTyp.Beigabe, coupon);

					p_Beigabe.DatumVon = datenVon;
					p_Beigabe.DatumBis = datenBis;

					p_Beigabe.Sig_Erfasser_Datum = date;
					p_Beigabe.Erfasser = beleg.Erfasser;
					p_Beigabe.PZN = coupon.BeigabePZN;
					p_Beigabe.Bezeichnung = coupon.BeigabeBezeichnung;
					// A missing Beigabe VAT rate becomes 0.
					p_Beigabe.MwSt = coupon.BeigabeMwSt ?? default(decimal);
					p_Beigabe.Menge = nGefundeneBeigaben;
					p_Beigabe.Verrechnungspreis = coupon.GetBeigabeWert();
					p_Beigabe.Verrechnungswert = p_Beigabe.Verrechnungspreis * p_Beigabe.Menge;

					store.Add(p_Beigabe);

					// Only EinzelPositions with a positive BeigabeCount are linked to this
					// sub-position.
					foreach (var ep_Beigabe in lstAlle_EinzelPosZeilen.Where(n => n.BeigabeCount > 0).ToList())
					{
						ep_Beigabe.PositionSub = p_Beigabe;
					}
				}

				//POSITION (Boni-Artikel)
				if (coupon.BonusPZNIsSet)
				{
					// The Bonus position uses the coupon's VAT rate and the accumulated bonus
					// total.
					Position p_BoniArt = CreateNewPosition(PositionTyp.BonusArtikel, coupon);

					p_BoniArt.DatumVon = datenVon;
					p_BoniArt.DatumBis = datenBis;

					p_BoniArt.Sig_Erfasser_Datum = date;
					p_BoniArt.Erfasser = beleg.Erfasser;
					p_BoniArt.PZN = coupon.BonusPZN;
					p_BoniArt.Bezeichnung = coupon.BonusBezeichnung;
					p_BoniArt.Menge = nGefundeneBoni;
					p_BoniArt.Verrechnungspreis = coupon.GetBonusWert();
					p_BoniArt.MwSt = coupon.MWSt;
					p_BoniArt.Verrechnungswert = p_BoniArt.Verrechnungspreis * p_BoniArt.Menge;

					store.Add(p_BoniArt);

					foreach (var ep_Boni in lstAlle_EinzelPosZeilen.Where(n => n.BonusCount > 0).ToList())
					{
						ep_Boni.PositionSub = p_BoniArt;
					}
				}

				//POSITION (Coupon)
				p_Coupon.MwSt = coupon.MWSt;
				// The coupon position receives the accumulated total, and its value is price ×
				// quantity.
				p_Coupon.Menge = nGefundeneCoupons;
				p_Coupon.Verrechnungspreis = coupon.GetCouponWert();
				p_Coupon.Verrechnungswert = p_Coupon.Verrechnungspreis * p_Coupon.Menge;

				foreach (var ep_Coupon in lstAlle_EinzelPosZeilen.Where(n => n.CouponCount > 0).ToList())
				{
					ep_Coupon.PositionSub = p_Coupon;
				}

				// Each log run becomes one PositionDebug row of the coupon position. Clearing
				// afterwards gives the next coupon a fresh log.
				foreach (var sb in lstSBDebug)
				{
					p_Coupon.PositionDebug.Add(new PositionDebug() { TextInfo = sb.SB.ToString(), Flag = sb.Color, Vorgang = sb.Vorgang });

					sb.SB.Clear();
				}

				lstSBDebug.Clear();

				// Groups whose positions all have Menge 0 become Nullen. Positive groups are added
				// to the Beleg first, Nullen after them.
				store.Finish();

				foreach (var p in store.Positive)
				{
					beleg.Position.Add(p);
				}

				foreach (var p in store.Nullen)
				{
					beleg.Position.Add(p);
				}

				// Clears only the per-coupon list. The persistent list keeps every group for the
				// final numbering.
				store.Clear();

				#endregion
			}

			// Numbering over all coupons: positive groups first, then the zero groups. With base
			// 1000, two positive positions and one zero position give JournalNummer 1000, 1001,
			// 1002 and PositionsNummer 1, 2, 3.
			store.FinishPersistent();

			//Richte Journalnummer und Positionsnummer erst zuletzt ein, da sonst Lücken entstehen wenn es Zeilen gibt die noch gelöscht werden
			foreach (var p in store.PositivePersistent)
			{
				p.JournalNummer = nTemp + nOffsetPOS;
				p.PositionsNummer = ++nOffsetPOS;
			}

			foreach (var p in store.NullenPersistent)
			{
				p.JournalNummer = nTemp + nOffsetPOS;
				p.PositionsNummer = ++nOffsetPOS;
			}
			
			store.Clear();

			// Summe was set to 0 above, and CalcSumme derives the total from the positions.
			beleg.CalcSumme();

			en.SaveChanges();

			return beleg;
		}

		/// <summary>
		/// Validates each coupon and returns its billing period. The first failure throws, so a
		/// single bad coupon aborts the whole Beleg.
		/// </summary>
		private Dictionary<Coupon, Tuple<DateTime, DateTime>> CalcAbrechnungszeitraeume(DateTime date, List<Coupon> lstCoupons, Unternehmen abwickler)
		{
			var result = new Dictionary<Coupon, Tuple<DateTime, DateTime>>();

			foreach (var coupon in lstCoupons)
			{
				// A coupon passed twice is rejected. Without this check, Add below would throw
				// instead.
				if (result.ContainsKey(coupon))
				{
					throw new ArgumentException("Der Coupon " + coupon.Bezeichnung + " wurde doppelt übergeben!");
				}

				if (!coupon.IstAktivApo)
				{
					throw new ArgumentException("Der Coupon " + coupon.Bezeichnung + " ist nicht aktiv und kann nicht abgerechnet werden!");
				}

				if (coupon.IstDeaktiviertDD)
				{
					throw new ArgumentException("Der Coupon " + coupon.Bezeichnung + " ist deaktiviert und kann nicht abgerechnet werden!");
				}

				// The coupon must have started strictly before the billing day and must still be
				// billable on that day.
				if (coupon.Von.Date >= date.Date)
				{
					throw new ArgumentException("Der Coupon " + coupon.Bezeichnung + " kann noch nicht abgerechnet werden!");
				}

				if (coupon.BisAbrechnung.Date < date.Date)
				{
					throw new ArgumentException("Der Coupon " + coupon.Bezeichnung + " kann nicht mehr abgerechnet werden!");
				}

				// All coupons must share the Abwickler of the first coupon in the sorted list.
				if (coupon.Abwickler.UnternehmenNr != abwickler.UnternehmenNr)
				{
					throw new ArgumentException("Es wurden Coupons mehrerer Abwickler übergeben: " + abwickler.Bezeichnung + ", " + coupon.Abwickler.Bezeichnung);
				}

				// The latest non-cancelled position for this coupon decides where the next period
				// starts.
				var pos = en.PositionReadOnly.Where(p => (p.Coupon.CouponNr == coupon.CouponNr) && p.Storniert == false).OrderByDescending(p => p.DatumBis).ToList().FirstOrDefault();

				DateTime Von;

				if (pos != null)
				{
					// Resuming after a DatumBis on day D at 14:00 gives Von = day D+1 at midnight.
					Von = pos.DatumBis.Date;
					Von = Von.AddDays(1.0d);
				}
				else
				{
					Von = coupon.VonAbrechnungAktuell;
				}

				var Bis = coupon.BisAbrechnungAktuell;

				// A start after BisAbrechnungAktuell means nothing is left to bill.
				if (Von > Bis)
				{
					throw new ArgumentException("Der Coupon " + coupon.Bezeichnung + " wurde zum aktuellen Zeitpunkt bereits vollständig abgerechnet!");
				}

				result.Add(coupon, new Tuple<DateTime, DateTime>(Von, Bis));
			}

			return result;
		}

		/// <summary>
		/// Builds a Beleg from positions the caller has already prepared, such as those from
		/// GetPositionenFromCoupon. No sales data is fetched, and Verrechnungswert is recomputed
		/// from Menge.
		/// </summary>
		public Beleg CreateBeleg(List<Position> lstPositionen, int AktionNr, DateTime date)
		{
			var beleg = this.en.NewBeleg();

			beleg.Aktion = this.en.AktionenReadOnly.First(a => a.AktionNr == AktionNr);
			beleg.Aktion.AbwicklerReference.Load();

			// The Abwickler comes from the Aktion, so the coupon check below compares every coupon
			// against it.
			beleg.Abwickler = this.en.UnternehmenReadOnly.First(u => u.UnternehmenNr == beleg.Aktion.Abwickler.UnternehmenNr);
			beleg.VerrechnungTyp = beleg.Abwickler.VerrechnungTyp;
			beleg.AusdruckAnzahl = 0;
			beleg.BelegNummer = nextBelegNummerFun();
			beleg.Datum = date;
			beleg.Erfasser = this.en.BenutzerReadOnly.FirstOrDefault(n => n.BenutzerNr == PermissionManager.CurrentUser.BenutzerNr);
			beleg.Jahr = date.Year;
			beleg.Sig_Erfasser_Datum = date;
			beleg.UebertragungenMail = 0;
			beleg.UebertragungenWebservice = 0;
			beleg.Summe = 0;

			PositionsStore store = new PositionsStore(this.en);

			int nOffsetPOS = 0;
			int nTemp = nextPositionNummerFun();

			// Two positions for the same coupon make CalcAbrechnungszeitraeume throw as a
			// duplicate.
			var lstCoupons = lstPositionen.Select(n => n.Coupon).ToList();
			var dicAbrechnungsZeitraeume = CalcAbrechnungszeitraeume(date, lstCoupons, beleg.Abwickler);

			lstPositionen = lstPositionen.OrderBy(n => n.Bezeichnung).ToList();

			foreach (var pos in lstPositionen)
			{
				WriteLineOPos(DRUCK_FARBE_GRAU, "  ", "Speichere Coupon: " + pos.PZN + " --- " + pos.Bezeichnung);

				if (dicAbrechnungsZeitraeume.ContainsKey(pos.Coupon))
				{
					pos.DatumVon = dicAbrechnungsZeitraeume[pos.Coupon].Item1;
					pos.DatumBis = dicAbrechnungsZeitraeume[pos.Coupon].Item2;
				}

				pos.Sig_Erfasser_Datum = date;
				pos.Erfasser = beleg.Erfasser;

				store.Add(pos);

				if (string.IsNullOrWhiteSpace(beleg.CouponsNewLine))
				{
					beleg.CouponsNewLine = pos.Bezeichnung;
				}
				else
				{
					beleg.CouponsNewLine = beleg.CouponsNewLine + "\r\n" + pos.Bezeichnung;
				}

				// Value is price × quantity for each supplied position.
				pos.Verrechnungswert = pos.Verrechnungspreis * pos.Menge;
				// Each position is finished and added to the Beleg on its own, while numbering
				// still runs once over all of them afterwards.
				store.Finish();

				foreach (var p in store.Positive)
				{
					beleg.Position.Add(p);
				}

				foreach (var p in store.Nullen)
				{
					beleg.Position.Add(p);
				}

				store.Clear();
			}

			store.FinishPersistent();

			foreach (var p in store.PositivePersistent)
			{
				p.JournalNummer = nTemp + nOffsetPOS;
				p.PositionsNummer = ++nOffsetPOS;
			}

			foreach (var p in store.NullenPersistent)
			{
				p.JournalNummer = nTemp + nOffsetPOS;
				p.PositionsNummer = ++nOffsetPOS;
			}

			store.Clear();

			// Summe starts at 0 and takes the Verrechnungswert of every position now in the Beleg.
			beleg.Summe = beleg.Summe + beleg.Position.Sum(n => n.Verrechnungswert);

			en.SaveChanges();

			return beleg;
		}

		/// <summary>
		/// Groups positions by their Coupon. innerList serves the per-coupon Finish/Clear cycle,
		/// while innerListPersistent keeps all groups for the final numbering.
		/// </summary>
		class PositionsStore
		{
			private IAIT2COUPEntities Entities { get; set; }

			List<PositionGroup> innerList = new List<PositionGroup>();
			List<PositionGroup> innerListPersistent = new List<PositionGroup>();

			public PositionsStore(IAIT2COUPEntities en)
			{
				Entities = en;

				// Makes sure the context has a NewPositions list before Add appends to it.
				if (Entities.NewPositions == null)
				{
					Entities.NewPositions = new List<Position>();
				}
			}

			public void Add(Position p)
			{
				// Matches a group with == on the Coupon reference, so positions of one coupon
				// collect in one group.
				var item = innerList.FirstOrDefault(n => n.RefCoupon == p.Coupon);

				if (item == null)
				{
					item = new PositionGroup();
					item.RefCoupon = p.Coupon;
					innerList.Add(item);
					innerListPersistent.Add(item);
				}

				item.Positionen.Add(p);

				if (Entities != null && Entities.NewPositions != null)
				{
					Entities.NewPositions.Add(p);
				}
			}

			public List<Position> Positive { get; private set; }

			public List<Position> Nullen { get; private set; }

			public List<Position> PositivePersistent { get; private set; }

			public List<Position> NullenPersistent { get; private set; }

			/// <summary>
			/// Recomputes Nullmeldung for each current group and rebuilds Positive and Nullen in
			/// group order.
			/// </summary>
			public void Finish()
			{
				innerList.ForEach(n => n.Finish());

				Positive = new List<Position>();
				Nullen = new List<Position>();

				innerList.Where(n => n.Nullmeldung == false).Select(n => n.Positionen).ToList().ForEach(n => Positive.AddRange(n));
				innerList.Where(n => n.Nullmeldung == true).Select(n => n.Positionen).ToList().ForEach(n => Nullen.AddRange(n));
			}

			/// <summary>
			/// Same split as Finish, but across every group added since construction.
			/// </summary>
			public void FinishPersistent()
			{
				innerListPersistent.ForEach(n => n.Finish());

				PositivePersistent = new List<Position>();
				NullenPersistent = new List<Position>();

				innerListPersistent.Where(n => n.Nullmeldung == false).Select(n => n.Positionen).ToList().ForEach(n => PositivePersistent.AddRange(n));
				innerListPersistent.Where(n => n.Nullmeldung == true).Select(n => n.Positionen).ToList().ForEach(n => NullenPersistent.AddRange(n));
			}

			/// <summary>
			/// Resets the per-coupon state. The persistent list and its result lists remain.
			/// </summary>
			public void Clear()
			{
				innerList.Clear();

				Positive = null;
				Nullen = null;
			}
		}

		/// <summary>
		/// A group of positions for one coupon.
		/// </summary>
		class PositionGroup
		{
			public PositionGroup()
			{
				Positionen = new List<Position>();
			}

			public void Finish()
			{
				// True when every position has Menge 0. An empty list also gives true.
				Nullmeldung = Positionen != null && Positionen.All(n => n.Menge == 0);
			}

			public bool Nullmeldung { get; set; }

			public List<Position> Positionen { get; set; }

			public Coupon RefCoupon { get; set; }
		}

		/// <summary>
		/// Splits WaWi receipt and position numbers into an int form or a string form. "1234" gives
		/// BelegNr 1234, while "A-17" gives BelegNr -1 with SBelegNr "A-17".
		/// </summary>
		public class DBelegnummer
		{
			public const int UNPARSEABLE = -1;

			public DBelegnummer(string sBelegNr, string sBelegNrPrintable, string sPositionNr)
			{
				int i0;
				if (int.TryParse(sBelegNr, out i0))
				{
					BelegNr = i0;
				}
				else
				{
					SBelegNr = sBelegNr;
					BelegNr = UNPARSEABLE;
				}

				int i1;
				if (int.TryParse(sPositionNr, out i1))
				{
					PositionNr = i1;
				}
				else
				{
					SPositionNr = sPositionNr;
					PositionNr = UNPARSEABLE;
				}

				SBelegNrPrintable = sBelegNrPrintable;
			}

			/// <summary>
			/// IF -1 => SBelegNr IS set!
			/// </summary>
			public int BelegNr { get; set; }

			/// <summary>
			/// IF -1 => SPositionNr IS set!
			/// </summary>
			public int PositionNr { get; set; }

			/// <summary>
			/// IF BelegNr IS set => "IsNullOrWhiteSpace"
			/// </summary>
			public string SBelegNr { get; set; }

			public string SBelegNrPrintable { get; set; }

			/// <summary>
			/// IF PositionNr IS set => "IsNullOrWhiteSpace"
			/// </summary>
			public string SPositionNr { get; set; }

			/// <summary>
			/// Copies the int or string form into the EinzelPosition and sets the NumTyp flags that
			/// GetVerfuegbareMenge_ReturnUebrigFound uses to compare.
			/// </summary>
			public void FillEinzelPosition(EinzelPosition ep)
			{
				if (BelegNr != UNPARSEABLE)
				{
					ep.Wawi_BelegNummer_int = BelegNr;
					ep.Wawi_Beleg_NumTyp = true;
				}
				else
				{
					ep.Wawi_BelegNummer_char = SBelegNr;
					ep.Wawi_Beleg_NumTyp = false;
				}

				if (PositionNr != UNPARSEABLE)
				{
					ep.Wawi_PositionsNummer_int = PositionNr;
					ep.Wawi_Pos_NumTyp = true;
				}
				else
				{
					ep.Wawi_PositionsNummer_char = SPositionNr;
					ep.Wawi_Pos_NumTyp = false;
				}

				ep.Wawi_BelegNummerPrintable_char = SBelegNrPrintable;
			}
		}

		/// <summary>
		/// Verwendete ab SQLite-Cache
		/// </summary>
		private class Wawi_Zeile
		{
			/// <summary>
			/// Built as "VorgangNr/VorgangPosNr" in GetVerkaufsdaten.
			/// </summary>
			public string BelegNr { get; set; }

			public DateTime Datum { get; set; }

			public string PZN { get; set; }

			/// <summary>
			/// Signed quantity; a negative value marks a return.
			/// </summary>
			public decimal Menge { get; set; }

			public decimal Einzelwert { get; set; }

			public string VorgangNr { get; set; }

			public string VorgangNrPrintable { get; set; }

			public string VorgangPosNr { get; set; }

			/// <summary>
			/// EinzelPosition created for this line during evaluation.
			/// </summary>
			public EinzelPosition EP { get; set; }
			/// <summary>
			/// Extra natural-rebate EinzelPosition split off this product line by VerbraucheMenge.
			/// </summary>
			public EinzelPosition EP_Nat { get; set; }
		}

		#region Impl Finish

		public delegate void dlgbelegbo_StatusReport(double value, double of, string text);

		/// <summary>
		/// Creates the credit request, the itemised proof and the evaluation protocol in sequence.
		/// Each step waits until its event handler has raised _state to 1, 2 and 3, so the method
		/// expects _state to be 0 on entry. A null Beleg returns at once.
		/// </summary>
		public void CreateDokumente(Beleg beleg, Dispatcher disp, dlgbelegbo_StatusReport belegbo_StatusReport)
		{
			if (beleg == null)
				return;

			// Loads the Beleg's positions before the lists are rendered.
			JournalBO.GetPositionen(beleg);

			//GSAnf XPS erzeugen
			//XPS-Dokument 1 - generate GSAnf
			if (belegbo_StatusReport != null)
			{
				belegbo_StatusReport(1, 3, "Erzeuge Gutschriftsanforderungs-Dokument...");
			}

			ListenBO lbo = new ListenBO(disp);
			lbo.AktuelleListe = ListenArt.GutschriftsanforderungDruck;
			lbo.Anforderung = beleg;
			lbo.DocumentEvent += lbo_DocumentEvent_GSAnf;
			lbo.Anforderung_Einzeln = false;
			lbo.CreateAnforderung();

			// Blocks, while pumping messages, until the GSAnf handler has stored its document.
			WaitForFinish(1);

			// Saves the stored document before the next one is built.
			en.SaveChanges();

			// Extra message pumping between documents.
			for (int i = 0; i < 5; i++)
			{
				System.Windows.Forms.Application.DoEvents();
			}

			//ENW XPS erzeugen
			//XPS-Dokument 2 - generate ENW
			if (belegbo_StatusReport != null)
			{
				belegbo_StatusReport(2, 3, "Erzeuge Einzelnachweis-Dokument...");
			}

			ListenBO lbo2 = new ListenBO(disp);
			lbo2.AktuelleListe = ListenArt.EinzelnachweisDruck;
			lbo2.Anforderungen = new List<Beleg>() { beleg };
			lbo2.DocumentEvent += lbo_DocumentEvent_ENW;
			lbo2.Einzelnachweis_Einzeln = false;
			lbo2.CreateEinzelnachweise();

			WaitForFinish(2);

			en.SaveChanges();

			for (int i = 0; i < 5; i++)
			{
				System.Windows.Forms.Application.DoEvents();
			}

			//Protokoll XPS erzeugen
			//XPS-Dokument 3 - generate protokoll
			if (belegbo_StatusReport != null)
			{
				belegbo_StatusReport(3, 3, "Erzeuge Protokoll-Dokument...");
			}

			ListenBO lbo3 = new ListenBO(disp);
			lbo3.Anforderungen = new List<Beleg>() { beleg };
			lbo3.AktuelleListe = ListenArt.AuswertungsProtokollDruck;
			lbo3.Anforderung = beleg;
			lbo3.DocumentEvent += lbo_DocumentEvent_AuswertProt;
			// The protocol list gets both the single Beleg and the list form.
			lbo3.CreateAuswertungsProtokoll();
			WaitForFinish(3);

			en.SaveChanges();

		}

		void lbo_DocumentEvent_GSAnf(object o, ListenEventArgs le)
		{
			// Stores the rendered XPS bytes with their page count. The cast requires en to be a
			// concrete AIT2COUPEntities.
			var docu = DocumentManager.AddDocumentWithNewZuordnung((AIT2COUPEntities)en, le.ListenBO.GetDocumentBytes(), "XPS", le.ListenBO.PageCount, 0);

			// Links the document to Anforderung, or to the first element of Anforderungen when
			// that is null.
			docu.Beleg = le.ListenBO.Anforderung ?? le.ListenBO.Anforderungen.FirstOrDefault();

			docu.What = DocumentManager.WHAT_GUTSCHRIFTSANFORDERUNG;

			// Signals WaitForFinish that this document is done.
			_state++;
		}

		void lbo_DocumentEvent_ENW(object o, ListenEventArgs le)
		{
			var docu = DocumentManager.AddDocumentWithNewZuordnung((AIT2COUPEntities)en, le.ListenBO.GetDocumentBytes(), "XPS", le.ListenBO.PageCount, 0);

			docu.Beleg = le.ListenBO.Anforderung ?? le.ListenBO.Anforderungen.FirstOrDefault();

			docu.What = DocumentManager.WHAT_EINZELNACHWEIS;

			_state++;
		}

		void lbo_DocumentEvent_AuswertProt(object o, ListenEventArgs le)
		{
			var docu = DocumentManager.AddDocumentWithNewZuordnung((AIT2COUPEntities)en, le.ListenBO.GetDocumentBytes(), "XPS", le.ListenBO.PageCount, 0);

			docu.Beleg = le.ListenBO.Anforderung ?? le.ListenBO.Anforderungen.FirstOrDefault();

			docu.What = DocumentManager.WHAT_AUSWERTUNGSPROTOKOLL;

			_state++;
		}

		private void WaitForFinish(int state)
		{
			// Pumps messages every 20 ms with no timeout, so it returns only once the matching
			// event has fired.
			while (_state != state)
			{
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}


		/// <param name="what">Produkte bzw Bonus</param>
		private void VerbraucheMenge(bool bPositiv, string Bon, string what, decimal nFound, List<Wawi_Zeile> lstFound, bool bNaturalRabattFischen = false)
		{
			// Spreads the accepted quantity nFound across the matched lines in list order. Each
			// line keeps what it can take and passes the rest to the next.
			WriteLineOPos(DRUCK_FARBE_GRAU, Bon, "anerkannte Menge: " + what + " " + ListenBOHelper.ToStringTrim(nFound));

			decimal dTemp = nFound;

			foreach (var of in lstFound)
			{
				// Natural-rebate mode: for each product line, a new EinzelPosition of Beigabe type
				// is split off, capped by the line's leftover and by nFound (Max for returns).
				if (bNaturalRabattFischen)
				{
                    // The same zero variable fills the coupon, bonus and product slots, so only
                    // the beigabe count is set.
                    decimal nTempZero = 0;
					decimal curNaturalwert = 0;

					if (bPositiv)
					{
						curNaturalwert = Math.Min(of.EP.MengeUebrig ?? of.EP.Menge, nFound);
					}
					else
					{
						curNaturalwert = Math.Max(of.EP.MengeUebrig ?? of.EP.Menge, nFound);
					}

					if (curNaturalwert != 0m)
					{
						of.EP_Nat = CreateNewEinzelPosition(of.EP.Position, of, ref nTempZero, ref nTempZero, ref curNaturalwert, ref nTempZero);
						dTemp = VerbraucheMenge_Impl(bPositiv, dTemp, of.EP_Nat);
					}
				}
				else
				{
					dTemp = VerbraucheMenge_Impl(bPositiv, dTemp, of.EP);
				}
			}
		}

		/// <summary>
		/// Returns the quantity still to place. Positive case: with 3 to place over lines of 2 and
		/// 2, the first gets Menge 2 (leftover 0), the second Menge 1 (leftover 1), and any later
		/// line Menge 0.
		/// </summary>
		private static decimal VerbraucheMenge_Impl(bool bPositiv, decimal dTemp, EinzelPosition EP)
		{
			decimal dVorhanden;
			decimal dVerbrauchen;

			if (bPositiv)
			{
				if (dTemp > 0)
				{
					// A leftover from an earlier consumption takes priority over the original
					// Menge.
					dVorhanden = EP.MengeUebrig ?? EP.Menge;
					dVerbrauchen = Math.Min(dTemp, dVorhanden);

					// dVorhanden - dVerbrauchen
					EP.MengeUebrig = dVorhanden - dVerbrauchen;
					EP.Menge = dVerbrauchen;

					dTemp -= dVerbrauchen;
				}
				else
				{
					// Nothing left to place: the line's full Menge moves to MengeUebrig and it is
					// not counted.
					EP.MengeUebrig = EP.Menge;
					EP.Menge = 0;
				}
			}
			else
			{
				if (dTemp < 0)
				{
					dVorhanden = EP.MengeUebrig ?? EP.Menge;
					// Mirror for returns. With dTemp -3 and a line of -2, Max gives -2, which is
					// consumed, and -1 remains.
					dVerbrauchen = Math.Max(dTemp, dVorhanden);

					// dVorhanden - dVerbrauchen
					EP.MengeUebrig = dVorhanden - dVerbrauchen;
					EP.Menge = dVerbrauchen;

					dTemp -= dVerbrauchen;
				}
				else
				{
					EP.MengeUebrig = EP.Menge;
					EP.Menge = 0;
				}
			}

			return dTemp;
		}

		#region COUPON-LOGIK [legacy]

		/// <summary>
		/// Returns newValue and ignores oldValue.
		/// </summary>
		private decimal AssertWhenChanged(decimal oldValue, decimal newValue)
		{
			return newValue;
		}

		/// <summary>
		/// Applies only when a bonus PZN is set. Too few bonus articles reduce the coupon count to
		/// the bonus count (no bonus at all sets it to 0) unless Preisvorteil is set, in which case
		/// it only logs.
		/// </summary>
		private decimal CheckBonusAbgabe(bool bPositiv, Coupon coupon, string VorgangNrPrintable, IGrouping<string, Wawi_Zeile> Bon, decimal nCouponFound, decimal nBonusFound, bool bSecondCheck = false)
		{
			if (nBonusFound == 0 && coupon.BonusPZNIsSet == true)
			{
				if (coupon.PreisvorteilAuchOhneBonusOrBeigabe_Abgabe)
				{
					Write(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, " Bonusmenge = 0, keine Bonus-Refundierung; Coupon wird trotzdem gezählt, da Preisvorteil für Kunde vorhanden ist!");
				}
				else
				{
					Write(DRUCK_FARBE_ROT, VorgangNrPrintable, " Bonusmenge = 0, keine Coupon-Zählung da Bonus-Artikel nicht abgegeben wurde & kein Preisvorteil für Kunde vorhanden ist!");
					nCouponFound = 0;
				}
			}
			else if (bPositiv && nBonusFound < nCouponFound && coupon.BonusPZNIsSet == true)
			{
				if (coupon.PreisvorteilAuchOhneBonusOrBeigabe_Abgabe)
				{
					Write(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, " Bonusmenge = " + ListenBOHelper.ToStringTrim(nBonusFound) + ", Bonus-Abgabe nicht vollständig ausgeschöpft, aber volle Coupon-Refundierung wegen Kundenvorteil!");
				}
				else
				{
					LogAndSetMengenVeraend(DRUCK_FARBE_ROT, VorgangNrPrintable, " Bonusmenge = " + ListenBOHelper.ToStringTrim(nBonusFound) + ", Bonus-Abgabe nicht vollständig ausgeschöpft; Coupon-Zählung herabgesetzt: ", ref nCouponFound, nBonusFound);
				}
			}
			else if (bPositiv == false && nBonusFound > nCouponFound && coupon.BonusPZNIsSet == true)
			{
				if (coupon.PreisvorteilAuchOhneBonusOrBeigabe_Abgabe)
				{
					Write(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, " Bonusmenge = " + ListenBOHelper.ToStringTrim(nBonusFound) + ", Bonus-Abgabe nicht vollständig ausgeschöpft, aber volle Coupon-Refundierung wegen Kundenvorteil!");
				}
				else
				{
					LogAndSetMengenVeraend(DRUCK_FARBE_ROT, VorgangNrPrintable, " Bonusmenge = " + ListenBOHelper.ToStringTrim(nBonusFound) + ", Bonus-Abgabe nicht vollständig ausgeschöpft; Coupon-Zählung herabgesetzt: ", ref nCouponFound, nBonusFound);
				}
			}

			return nCouponFound;
		}

		/// <summary>
		/// Caps the bonus count at the coupon count, using Min for sales and Max for returns. Bonus
		/// 3 with 2 coupons becomes 2; bonus -3 with -2 coupons becomes -2.
		/// </summary>
		private decimal CheckBonusAnzahl(bool bPositiv, string VorgangNrPrintable, IGrouping<string, Wawi_Zeile> Bon, decimal nCouponFound, decimal nBonusFound, bool bSecondCheck = false)
		{
			if (nBonusFound != 0)
			{
				decimal result;

				if (bPositiv)
				{
					result = Math.Min(nBonusFound, nCouponFound);
				}
				else
				{
					result = Math.Max(nBonusFound, nCouponFound);
				}

				// The OK message appears only when nothing changed. LogAndSetMengenVeraend logs
				// only on a change.
				if (result == nBonusFound)
				{
					Write(DRUCK_FARBE_GRAU, VorgangNrPrintable, " Bonusmenge OK, Bonusanzahl: " + result.ToString(), bSecondCheck);
				}

				LogAndSetMengenVeraend(DRUCK_FARBE_ROT, VorgangNrPrintable, " Bonusmenge wird auf Couponanzahl herabgesetzt: ", ref nBonusFound, result);
			}

			return nBonusFound;
		}

		/// <summary>
		/// Caps Beigabe at the coupon count (for returns, where both are negative, with Max). Without
		/// any Beigabe, the coupon count becomes 0 unless Preisvorteil is set or a bonus was found.
		/// </summary>
		private void CheckBeigabeAnzahl(bool bPositiv, Coupon coupon, string VorgangNrPrintable, IGrouping<string, Wawi_Zeile> Bon, ref decimal nCouponFound, ref decimal nBeigabeFound, ref decimal nBonusFound, bool bSecondCheck = false)
		{
			if (nBeigabeFound != 0)
			{
				// Beigabe 3 with 2 coupons becomes 2; beigabe -1 with -2 coupons stays -1.
				decimal nBeigabe = bPositiv ? Math.Min(nBeigabeFound, nCouponFound) : Math.Max(nBeigabeFound, nCouponFound);
				if (nBeigabe != nBeigabeFound)
				{
					LogAndSetMengenVeraend(DRUCK_FARBE_ROT, VorgangNrPrintable, " Beigabemenge wird auf Couponmenge herabgesetzt: ", ref nBeigabeFound, nBeigabe);
				}
				else
				{
					Write(DRUCK_FARBE_GRAU, VorgangNrPrintable, " Beigabemenge OK, anerkannte Beigaben: " + nBeigabe.ToString(), bSecondCheck);
				}
			}
			else
			{
				//Couponauszahlung ohne Beigabe
				if (coupon.BeigabePZNIsSet)
				{
					if (coupon.PreisvorteilAuchOhneBonusOrBeigabe_Abgabe)
					{
						Write(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, " Beigabemenge = 0, keine Beigabe-Refundierung; Coupon wird trotzdem gezählt, da Preisvorteil für Kunde vorhanden ist!", bSecondCheck);
					}
					else if (nBonusFound != 0)
					{
						Write(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, " Beigabemenge = 0, Coupon-Zählung bleibt aufrecht, da Bonus-Artikel > 0", bSecondCheck);
					}
					else
					{
						// The red message is skipped when the count is already 0, but the count is
						// set to 0 either way.
						if (nCouponFound != 0)
						{
							Write(DRUCK_FARBE_ROT, VorgangNrPrintable, " Beigabemenge = 0, keine Coupon-Zählung da Beigabe-Artikel nicht abgegeben wurde & kein Preisvorteil für Kunde vorhanden ist!", bSecondCheck);
						}

						nCouponFound = 0;
					}
				}
			}
		}

		/// <summary>
		/// WICHTIG A2 Benutzer-Dokumentation: "7.4 Rückgaben und Naturalrabatte" IMPLEM., Ber. 03.2015 sieht Umrechnung von Europunkten zu Werten totalem schwachsinn
		/// 08.09.2020: Hier rechnen wir die Couponanzahl um, zugunsten der abgegebenen Produktanzahl-Menge
		/// </summary>
		private decimal CheckUmverteilungNaturalRabatte(bool bPositiv, Coupon coupon, string VorgangNrPrintable, IGrouping<string, Wawi_Zeile> Bon, ref decimal nCouponFound, ref decimal nBonusFound, ref decimal nProduktFound, ref decimal nBeigabeFound)
		{
			if (coupon.IsNaturalRabatt)
			{
				// Applies only to natural-rebate coupons; other coupons pass through unchanged.
				Write(DRUCK_FARBE_GRAU, VorgangNrPrintable, " Prüfe Naturalrabatt... Preisvorteil: " + DatendienstManager.ToJaNein(coupon.PreisvorteilAuchOhneBonusOrBeigabe_Abgabe));

				//Jaja die Strukturierung ist absurd, aber eig Rechnung a la: (MB + [P or P] + [B or B]) / (CN + BN)

				decimal preisvorteilshack = coupon.PreisvorteilAuchOhneBonusOrBeigabe_Abgabe ? 0 : 1;

				// Without Preisvorteil each coupon needs Mindestabgabe + 1 articles. With
				// Mindestabgabe 2 and 2 coupons that is 3 × 2 = 6, compared against products plus
				// beigaben.
				decimal nWert = (coupon.Mindestabgabe + preisvorteilshack) * nCouponFound;

				if ((bPositiv && (nWert > (nProduktFound + nBeigabeFound))) || (!bPositiv && (nWert < (nProduktFound + nBeigabeFound))))
				{
					// Truncates toward zero. Five articles at 3 per coupon give 1 coupon, and for
					// returns -5 gives -1.
					int nAbzug = (int)((nProduktFound + nBeigabeFound) / (coupon.Mindestabgabe + preisvorteilshack));

					LogAndSetMengenVeraend(DRUCK_FARBE_ROT, VorgangNrPrintable, "  Zu wenig Produkte abgegeben, anerkannte Couponmenge wird herabgesetzt: ", ref nCouponFound, nAbzug);
				}
				else
				{
					Write(DRUCK_FARBE_GRAU, VorgangNrPrintable, "  Produktmenge bleibt unverändert, anerkannte Coupons: " + ListenBOHelper.ToStringTrim(nCouponFound));

					// With 2 coupons and 7 products, products become 2 × 2 = 4, and the remaining
					// 3 articles are available as beigaben.
					decimal nMenge = nProduktFound + nBeigabeFound;

					LogAndSetMengenVeraend(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, "  Setze Produktmenge neu (wg. Naturalrabatt): ", ref nProduktFound, coupon.Mindestabgabe * nCouponFound);

					nMenge -= nProduktFound;

					// One beigabe per coupon. In the example, 3 ≥ 2 sets the beigabe count to 2.
					decimal nBeigabewert = (1 * nCouponFound);

					if (bPositiv)
					{
						if (nMenge >= nBeigabewert)
						{
							LogAndSetMengenVeraend(DRUCK_FARBE_GRAU, VorgangNrPrintable, "  Setze Beigabemenge neu (Naturalrabatt): ", ref nBeigabeFound, nBeigabewert);
						}
						else if (nMenge > 0)
						{
							LogAndSetMengenVeraend(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, "  Setze Beigabemenge neu (Naturalrabatt, jedoch verminderte Abgabe): ", ref nBeigabeFound, nMenge);
						}
						else
						{
							LogAndSetMengenVeraend(DRUCK_FARBE_ROT, VorgangNrPrintable, "  Setze Beigabemenge (Naturalrabatt, jedoch keine Abgabe): ", ref nBeigabeFound, nMenge);
						}
					}
					else
					{
						// Mirror for returns, where the amounts are negative.
						if (nMenge <= nBeigabewert)
						{
							LogAndSetMengenVeraend(DRUCK_FARBE_GRAU, VorgangNrPrintable, "  Setze Beigabemenge neu (Naturalrabatt): ", ref nBeigabeFound, nBeigabewert);
						}
						else if (nMenge < 0)
						{
							LogAndSetMengenVeraend(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, "  Setze Beigabemenge neu (Naturalrabatt, jedoch verminderte Abgabe): ", ref nBeigabeFound, nMenge);
						}
						else
						{
							LogAndSetMengenVeraend(DRUCK_FARBE_ROT, VorgangNrPrintable, "  Setze Beigabemenge (Naturalrabatt, jedoch keine Abgabe): ", ref nBeigabeFound, nMenge);
						}
					}
				}
			}

			return nCouponFound;
		}

		/// <summary>
		/// Logs "old -&gt; new" and assigns only when the values differ.
		/// </summary>
		private void LogAndSetMengenVeraend(int Color, string Key, string Text, ref decimal nAlt, decimal nNeu)
		{
			if (nAlt != nNeu)
			{
				Write(Color, Key, Text + ListenBOHelper.ToStringTrim(nAlt) + " -> " + ListenBOHelper.ToStringTrim(nNeu));
				nAlt = nNeu;
			}
		}

		/// <summary>
		/// Coupons need Mindestabgabe products or bonus articles each. Otherwise the count is cut
		/// to (int)((products + bonus) / Mindestabgabe); with Mindestabgabe 2, 3 coupons and 5
		/// articles, it becomes 2.
		/// </summary>
		private decimal CheckMindestabgabeMenge(bool bPositiv, Coupon coupon, string VorgangNrPrintable, IGrouping<string, Wawi_Zeile> Bon, decimal nCouponFound, decimal nBonusFound, decimal nProduktFound, decimal nBeigabeFound)
		{
			decimal nAbzuglich = coupon.Mindestabgabe * nCouponFound;

			if ((bPositiv && (nAbzuglich > (nProduktFound + nBonusFound))) || (!bPositiv && (nAbzuglich < (nProduktFound + nBonusFound))))
			{
				decimal nAbzug = (nProduktFound + nBonusFound) / coupon.Mindestabgabe;

				LogAndSetMengenVeraend(DRUCK_FARBE_ROT,
					VorgangNrPrintable,
					" Zu wenig Produkte abgegeben, anerkannte Couponmenge wird herabgesetzt: ", ref nCouponFound, (int)nAbzug);
			}
			else
			{
				Write(DRUCK_FARBE_SCHWARZ, VorgangNrPrintable, " Mindestabgabemenge OK, anerkannte Coupons: " + ListenBOHelper.ToStringTrim(nCouponFound));
			}

			return nCouponFound;
		}

		#endregion Coupon-Logik

		private void Write(int Flag, string VorgangNr, string line, bool bSecondCheck = false)
		{
			// Second-check calls write nothing, which removes duplicate OK lines from the repeated
			// checks.
			if (!bSecondCheck)
			{
				WriteLine(Flag, VorgangNr, "", line);
			}
		}

		private bool ComparePZN(string wawi_PZN, string Stamm_PZN, PZNTyp typ)
		{
			// Test mode compares strings exactly. The three real modes use Coupon.ComparePZN, and
			// any other mode matches nothing.
			switch (typ)
			{
				case PZNTyp.AIT2:
					return DAL.Coupon.ComparePZN(wawi_PZN, Stamm_PZN);

				case PZNTyp.AIT1:
					return DAL.Coupon.ComparePZN(wawi_PZN, Stamm_PZN);

				case PZNTyp.AVS:
					return DAL.Coupon.ComparePZN(wawi_PZN, Stamm_PZN);

				case PZNTyp.Test:
					return wawi_PZN == Stamm_PZN;
			}

			return false;
		}

		/// <summary>
		/// Creates the EinzelPosition for one sales line. MengeDB keeps the raw quantity, and the
		/// PZN is stored as an int when it parses, otherwise as a string.
		/// </summary>
		private EinzelPosition CreateNewEinzelPosition(Position p, Wawi_Zeile verkaufZeile, ref decimal nCoupon, ref decimal nBonus, ref decimal nBeigabe, ref decimal nProdukt)
		{
			var EP = EinzelPosition.Create();

			EP.Position = p;

			EP.MengeDB = verkaufZeile.Menge;

			int t;
			if (int.TryParse(verkaufZeile.PZN, out t))
			{
				EP.PZN_int = t;
			}
			else
			{
				EP.PZN_char = verkaufZeile.PZN;
			}

			new DBelegnummer(verkaufZeile.VorgangNr, verkaufZeile.VorgangNrPrintable, verkaufZeile.VorgangPosNr).FillEinzelPosition(EP);

			// If an earlier billing left a remainder on the same WaWi line, Menge becomes that
			// remainder. The first non-zero count, in the order coupon, beigabe, bonus, product,
			// is set to it.
			if (this.GetVerfuegbareMenge_ReturnUebrigFound(EP))
			{
				if (nCoupon != 0.0m)
					LogAndSetMengenVeraend(DRUCK_FARBE_SCHWARZ, verkaufZeile.VorgangNrPrintable, "Positionszeile - Couponmenge wg. anderer Verwendung reduziert: von ", ref nCoupon, EP.Menge);
				else if (nBeigabe != 0.0m)
					LogAndSetMengenVeraend(DRUCK_FARBE_SCHWARZ, verkaufZeile.VorgangNrPrintable, "Positionszeile - Beigabemenge wg. anderer Verwendung reduziert: von ", ref nBeigabe, EP.Menge);
				else if (nBonus != 0.0m)
					LogAndSetMengenVeraend(DRUCK_FARBE_SCHWARZ, verkaufZeile.VorgangNrPrintable, "Positionszeile - Bonusmenge wg. anderer Verwendung reduziert: von ", ref nBonus, EP.Menge);
				else if (nProdukt != 0.0m)
					LogAndSetMengenVeraend(DRUCK_FARBE_SCHWARZ, verkaufZeile.VorgangNrPrintable, "Positionszeile - Produktmenge wg. anderer Verwendung reduziert: von ", ref nProdukt, EP.Menge);
			}
			else
			{
				// No remainder: Menge is the line's count in its single category, or 0 when
				// nothing matched.
				EP.Menge = nCoupon + nBonus + nBeigabe + nProdukt;
				WriteLine(DRUCK_FARBE_GRAU, EP, " Verwende volle Positions-Menge: " + ListenBOHelper.ToStringTrim(EP.Menge));
			}

			EP.Datum = verkaufZeile.Datum;

			// Einzelwert sums the values of every category with a non-zero count. Typ ends as the
			// last matching one, in the order coupon, bonus, beigabe, product.
			EP.Einzelwert = 0m;

			if (nCoupon != 0m)
			{
				EP.Einzelwert += p.Coupon.GetCouponWert();
				EP.Typ = (int)PositionTyp.Coupon;
			}
			if (nBonus != 0m)
			{
				EP.Einzelwert += p.Coupon.GetBonusWert();
				EP.Typ = (int)PositionTyp.BonusArtikel;
			}
			if (nBeigabe != 0m)
			{
				EP.Einzelwert += p.Coupon.GetBeigabeWert();
				EP.Typ = (int)PositionTyp.Beigabe;
			}
			if (nProdukt != 0m)
			{
				EP.Typ = (int)PositionTyp.Produktverkauf;
			}

			EP.CouponCount = nCoupon;
			EP.BonusCount = nBonus;
			EP.BeigabeCount = nBeigabe;
			EP.ProduktCount = nProdukt;

			return EP;
		}

		/// <summary>
		/// Looks for non-cancelled EinzelPositions with the same WaWi receipt and position numbers,
		/// in the store and in the context's added set. Returns true and sets ep.Menge when the
		/// most recent one (highest PK_Or_ErsatzPK) with a MengeUebrig exists.
		/// </summary>
		private bool GetVerfuegbareMenge_ReturnUebrigFound(EinzelPosition ep)
		{
			var as1 = new List<EinzelPosition>();
			as1 = en.EinzelPositionReadOnly
				.Where(n => n.Storniert == false)
				.Where(n => // nur die betroffendene Belegzeile
					(ep.Wawi_Beleg_NumTyp == true && ep.Wawi_Beleg_NumTyp == n.Wawi_Beleg_NumTyp && (ep.Wawi_BelegNummer_int == n.Wawi_BelegNummer_int))
						|| (ep.Wawi_Beleg_NumTyp == false && ep.Wawi_Beleg_NumTyp == n.Wawi_Beleg_NumTyp && (ep.Wawi_BelegNummer_char == n.Wawi_BelegNummer_char)))
				.Where(n => // nur die betroffendene Positionzeile
					(ep.Wawi_Pos_NumTyp == true && ep.Wawi_Pos_NumTyp == n.Wawi_Pos_NumTyp && (ep.Wawi_PositionsNummer_int == n.Wawi_PositionsNummer_int))
						|| (ep.Wawi_Pos_NumTyp == false && ep.Wawi_Pos_NumTyp == n.Wawi_Pos_NumTyp && (ep.Wawi_PositionsNummer_char == n.Wawi_PositionsNummer_char)))
				.ToList();

			as1 = as1
				.Union(en.EinzelPositionReadOnlyAdd
					.Where(n => // nur die betroffendene Belegzeile
						(ep.Wawi_Beleg_NumTyp == true && (ep.Wawi_BelegNummer_int == n.Wawi_BelegNummer_int))
						|| (ep.Wawi_Beleg_NumTyp == false && (ep.Wawi_BelegNummer_char == n.Wawi_BelegNummer_char)))
					.Where(n => n.Storniert == false)
					.Where(n => // nur die betroffendene Positionzeile
						(ep.Wawi_Pos_NumTyp == true && (ep.Wawi_PositionsNummer_int == n.Wawi_PositionsNummer_int))
						|| (ep.Wawi_Pos_NumTyp == false && (ep.Wawi_PositionsNummer_char == n.Wawi_PositionsNummer_char)))
					.ToList())
				.ToList();

			as1 = (as1.OrderByDescending(n => n.PK_Or_ErsatzPK)).ToList();

			// Removes ep itself, which may already be in the added set, so it does not count as an
			// earlier use.
			as1.Remove(ep);

			if (as1.Count > 0)
			{
				var epRest = as1.FirstOrDefault(n => n.MengeUebrig != null);
				if (epRest == null)
				{
					epRest = as1.First();
				}

				if (epRest.MengeUebrig != null)
				{
					var decTempNOP = ep.Menge;

					LogAndSetMengenVeraend(DRUCK_FARBE_SCHWARZ, ep.Wawi_BelegNummer_Cmp, " Übrige Positions-Menge gefunden: ", ref decTempNOP, (decimal)epRest.MengeUebrig);

					ep.Menge = (decimal)epRest.MengeUebrig;

					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Loads the coupon and initiator from this context's read-only sets, so the position does
		/// not reference the caller's entity instances.
		/// </summary>
		private Position CreateNewPosition(PositionTyp typ, Coupon coupon)
		{
			var p = new Position();

			p.PositionTyp = (int)typ;
			p.Coupon = en.CouponReadOnly.First(c => c.CouponNr == coupon.CouponNr);
			p.Initiator = en.UnternehmenReadOnly.First(u => u.UnternehmenNr == coupon.Initiator.UnternehmenNr);

			return p;
		}

		/// <summary>
		/// Builds one coupon position per coupon with Menge 0 and value 0, ready for
		/// CreateBeleg(List&lt;Position&gt;, ...).
		/// </summary>
		public List<Position> GetPositionenFromCoupon(List<Coupon> lstCoupons)
		{
			var result = new List<Position>();

			foreach (var c in lstCoupons)
			{
				Position p_Coupon = CreateNewPosition(PositionTyp.Coupon, c);

				p_Coupon.PZN = c.PZN;

				if (string.IsNullOrWhiteSpace(c.ArtikelBezeichnung))
				{
					p_Coupon.Bezeichnung = c.Bezeichnung;
				}
				else
				{
					p_Coupon.Bezeichnung = c.ArtikelBezeichnung;
				}

				p_Coupon.MwSt = c.MWSt;

				p_Coupon.Menge = 0;
				p_Coupon.Verrechnungspreis = c.GetCouponWert();
				p_Coupon.Verrechnungswert = p_Coupon.Verrechnungspreis * p_Coupon.Menge;

				result.Add(p_Coupon);
			}

			return result;
		}

		/// <summary>
		/// Opens a fresh connection, disposed by the using block, and asks it for sales lines in
		/// the period. Returns null when the query reports failure and an empty list when it
		/// returns no data.
		/// </summary>
		private List<Wawi_Zeile> GetVerkaufsdaten(Coupon coupon, DateTime datumVon, DateTime datumBis)
		{
			var list = new List<Wawi_Zeile>();

			using (var ac = anyConnectionFactory())
			{
				ac.Init();

				AnyParamData paramCache = new AnyParamData();

				// Coupon, bonus and beigabe PZNs are sent padded through Coupon.PadPZN.
				paramCache.IN_Date_Von = datumVon;
				paramCache.IN_Date_Bis = datumBis;
				paramCache.IN_PZN_Beigabe = Coupon.PadPZN(coupon.BeigabePZN);
				paramCache.IN_PZN_Bonus = Coupon.PadPZN(coupon.BonusPZN);
				paramCache.IN_PZN_Coupon = Coupon.PadPZN(coupon.PZN);

				if (ac is AIT1Connection)
				{
					paramCache.IN_TNS = "ait";
				}

				// AVS connections also receive the TNS and MandantId from the fixed parameters,
				// and padded content PZNs below.
				if (ac is AVSConnection)
				{
					paramCache.IN_PZN_Beigabe = Coupon.PadPZN(coupon.BeigabePZN);
					paramCache.IN_PZN_Bonus = Coupon.PadPZN(coupon.BonusPZN);
					paramCache.IN_PZN_Coupon = Coupon.PadPZN(coupon.PZN);
					paramCache.IN_TNS = AIT2CouponingData.Fixwerte.Parameter.AVSTNS;
					paramCache.IN_MandantID = AIT2CouponingData.Fixwerte.Parameter.AVSMandantId;
				}

				// Loads the coupon contents before they are read into the parameter list.
				coupon.CouponInhalt.EnsureLoad();

				if (ac is AVSConnection)
				{
					paramCache.IN_PZN_Inhalte = coupon.CouponInhalt.Select(n => Coupon.PadPZN(n.PZN)).ToList();
				}
				else
				{
					paramCache.IN_PZN_Inhalte = coupon.CouponInhalt.Select(n => n.PZN).ToList();
				}

				if (ac.GetPositionData(paramCache))
				{
					if (paramCache.OUT_Data != null)
					{
						foreach (var item in paramCache.OUT_Data)
						{
							var zeile = new Wawi_Zeile();

							zeile.BelegNr = item.VorgangNr.ToString() + "/" + item.VorgangPosNr.ToString();
							// Combines the date and time parts into one timestamp.
							zeile.Datum = item.Datum.Add(item.Zeit);
							zeile.PZN = item.PZN;
							zeile.Menge = item.Menge;
							zeile.Einzelwert = item.PosPreis;

							zeile.VorgangNrPrintable = item.VorgangNrPrintable;
							zeile.VorgangNr = item.VorgangNr;
							zeile.VorgangPosNr = item.VorgangPosNr;

							list.Add(zeile);
						}
					}
				}
				else
				{
					return null;
				}
			}

			return list;
		}

		#endregion Impl Finish
	}
}
