/*
 * Event handlers of the main window for the user context menu, the data-service import, the system
 * and reorganisation tabs, keyboard navigation, test data generation, and creating, printing,
 * saving or mailing credit requests from the journal. Most handlers hand off to other methods of
 * the window. Long work such as the package import runs on a background thread and reaches the UI
 * through Dispatcher.Invoke, re-enabling its ribbon button there. Documents built by ListenBO
 * arrive through its DocumentEvent, and the handler attached there decides whether each one is
 * previewed, stored as PDF, mailed or attached to a test Beleg. The test generator shares one
 * entity context with its document handlers through _TempEntities_CreateTest_en, so that field
 * must be set before any list is created.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.Xsl;
using SelviLia;
using AIT2CouponingData;
using BLL;
using BLL.Events;
using DAL;
using DAL.WaWi;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Xps.Serialization;
using TaskDialogInterop;
using ThreadExtensions = SelviLia.ThreadExtensions;
using WelneVio.Dialoge;

namespace WelneVio
{
	/// <summary>
	/// Interaction logic for Main.xaml
	/// </summary>
	public partial class Main : Ribbon.Ribbon.RibbonWindow
	{
		/// <summary>
		/// Each time the user context menu opens, it mirrors the ribbon's business-partner buttons
		/// onto it. Items are found by their Tag string. The edit-type items also require
		/// deplistBoxBenutzer to be non-null, while "new" follows its ribbon button alone.
		/// </summary>
		private void cmiBenutzerpflege_Opened(object sender, RoutedEventArgs e)
		{
			var owner = this.deplistBoxBenutzer;
			var ctm = sender as ContextMenu;
			if (ctm != null)
			{
				var mNeu = ctm.Items.OfType<MenuItem>().FirstOrDefault(n => ((string) n.Tag) == "minBenutzerNeu");
				var mÄndern = ctm.Items.OfType<MenuItem>().FirstOrDefault(n => ((string) n.Tag) == "minBenutzerBearbeiten");
				var mLöschen = ctm.Items.OfType<MenuItem>().FirstOrDefault(n => ((string) n.Tag) == "minBenutzerLoeschen");
				var mDeAktivieren = ctm.Items.OfType<MenuItem>().FirstOrDefault(n => ((string) n.Tag) == "minBenutzerDeaktivieren");
				var mReAktivieren = ctm.Items.OfType<MenuItem>().FirstOrDefault(n => ((string) n.Tag) == "minBenutzerReaktivieren");
				var mKennwortRücksetzen = ctm.Items.OfType<MenuItem>().FirstOrDefault(n => ((string) n.Tag) == "minBenutzerKennwortRuecksetzen");

				mNeu.IsEnabled = this.rbGeschaeftsPartnerNeu.IsEnabled;
				mÄndern.IsEnabled = owner != null && this.rbGeschaeftsPartnerAendern.IsEnabled;
				mLöschen.IsEnabled = owner != null && this.rbGeschaeftsPartnerLoeschen.IsEnabled;
				mDeAktivieren.IsEnabled = owner != null && this.rbGeschaeftsPartnerDeAktivieren.IsEnabled;
				mReAktivieren.IsEnabled = owner != null && this.rbGeschaeftsPartnerReAktivieren.IsEnabled;
				mKennwortRücksetzen.IsEnabled = owner != null && this.btnBenutzerKennwortRuecksetzen.IsEnabled;

				// Visibility is copied with no condition, so a hidden ribbon button hides its menu
				// item even when that item is enabled.
				mNeu.Visibility = this.rbGeschaeftsPartnerNeu.Visibility;
				mÄndern.Visibility = this.rbGeschaeftsPartnerAendern.Visibility;
				mLöschen.Visibility = this.rbGeschaeftsPartnerLoeschen.Visibility;
				mDeAktivieren.Visibility = this.rbGeschaeftsPartnerDeAktivieren.Visibility;
				mReAktivieren.Visibility = this.rbGeschaeftsPartnerReAktivieren.Visibility;
				mKennwortRücksetzen.Visibility = this.btnBenutzerKennwortRuecksetzen.Visibility;
			}
		}

		private void cmiBenutzerNeu_Click(object sender, RoutedEventArgs e)
		{
			this.NewGeschaeftspartner();
		}

		private void cmiBenutzerBearbeiten_Click(object sender, RoutedEventArgs e)
		{
			this.EditBenutzer();
		}

		private void cmiBenutzerLoeschen_Click(object sender, RoutedEventArgs e)
		{
			this.TryDeleteUser();
		}

		private void cmiBenutzerReaktivieren_Click(object sender, RoutedEventArgs e)
		{
			this.DeaktiviereBenutzer(false);
		}

		private void cmiBenutzerDeaktivieren_Click(object sender, RoutedEventArgs e)
		{
			this.DeaktiviereBenutzer(true);
		}

		private void cmiBenutzerKennwortRuecksetzen_Click(object sender, RoutedEventArgs e)
		{
			this.KennwortZuruecksetzen();
		}

		/// <summary>
		/// Asks whether to import a full or an incremental data-service package, lets the user pick
		/// a matching zip file, and imports it on a background thread while the ribbon button stays
		/// disabled.
		/// </summary>
		private void rbDaDiPVImportieren_Click(object sender, RoutedEventArgs e)
		{
			bool bIncremental = false;

			var td = TaskDialog.Show(new TaskDialogOptions()
			                         	{
			                         		Owner = this,
			                         		Title = "Gutschein Clearing",
			                         		MainInstruction = "Datendienst importieren",
			                         		Content = "Möchten Sie einen vollständigen Datendienst (TAXVDA) oder nur einen inkrementellen Datendienst importieren?",
			                         		CommandButtons = new[] { "&Vollständigen Datendienst importieren", "&Inkrementellen Datendienst importieren" },
			                         		MainIcon = VistaTaskDialogIcon.Information,
			                         		VerificationText = null,
			                         		CommonButtons = TaskDialogCommonButtons.Cancel,
			                         	});

			// Cancelling the dialog, or closing it without a command button, imports nothing.
			if (td.Result == TaskDialogSimpleResult.Cancel || !td.CommandButtonResult.HasValue)
				return;

			// Index 0 is the first command button, the full import; any other index, here only 1,
			// selects incremental.
			if (td.CommandButtonResult.Value == 0)
			{
				bIncremental = false;
			}
			else
			{
				bIncremental = true;
			}

			try
			{
				var dlg = new Microsoft.Win32.OpenFileDialog();
				dlg.DefaultExt = ".zip";
				// The filter narrows the picker by file name prefix: incremental packages start
				// with PV, full ones with Daten.
				if (bIncremental)
				{
					dlg.Filter = "PV-Datei (PV*.zip)|PV*.zip";
				}
				else
				{
					dlg.Filter = "PV-Datei (Daten*.zip)|Daten*.zip";
				}

				Nullable<bool> result = dlg.ShowDialog();

				if (result == true)
				{
					// The button is disabled before the thread starts so a second import can't be
					// launched; the success and failure branches below set it back to true on the
					// UI thread.
					this.rbDaDiPVImportieren.IsEnabled = false;
					var deDE = new CultureInfo("de-DE");
					// The import runs off the UI thread, and all control access inside it goes
					// through this.Dispatcher.Invoke, which blocks the worker until the UI thread
					// has run the delegate.
					new Thread(() =>
					           	{
					           		string sFullname = dlg.FileName;
					           		if (File.Exists(sFullname))
					           		{
					           			try
					           			{
					           				jbo.ImportPVPackage(sFullname, bIncremental);
					           				// A package id in ImportData decides whether the
					           				// protocol list is reloaded after switching to the
					           				// journal tab; otherwise only the tab changes.
					           				if (jbo.ImportData != null && jbo.ImportData.EpPacketid != null)
					           				{
					           					this.Dispatcher.Invoke((Action) (() =>
					           					                                 	{
					           					                                 		tcContent.SelectedItem = tiJournal;
					           					                                 		// This already runs on the UI thread, so the inner
					           					                                 		// Dispatcher.Invoke executes LoadProtokollListe at
					           					                                 		// once instead of queueing it.
					           					                                 		tcContent.Dispatcher.Invoke((Action) (() => LoadProtokollListe(true)));
					           					                                 		this.rbDaDiPVImportieren.IsEnabled = true;
					           					                                 	}));
					           				}
					           				else
					           				{
					           					this.Dispatcher.Invoke((Action) (() => { tcContent.SelectedItem = tiJournal; this.rbDaDiPVImportieren.IsEnabled = true; }));
					           				}
					           			}
					           			catch(Exception ex)
					           			{
					           				this.Dispatcher.Invoke((Action) (() =>
					           				{
					           					// GetBaseException unwraps nested exceptions so the
					           					// innermost message is shown.
					           					TMessageBox.Show("Import fehlgeschlagen!\r\nWenn der Import des Datendienstes nicht gelingt, wenden Sie sich bitte an den Kundendienst:\r\n" + ex.GetBaseException().Message);
					           					this.rbDaDiPVImportieren.IsEnabled = true;
					           				}));
					           			}	
					           			finally
					           			{
					           				// Runs after success and failure alike, so the journal
					           				// list reflects whatever the import wrote.
					           				this.Dispatcher.Invoke((Action) (() => LoadJournalListView()));
					           			}
					           		}
					           	}).Start2("rbDaDiPVImportieren_Click");
				}
			}
			catch (Exception ex)
			{
				// Catches failures while setting up or showing the file dialog; exceptions inside
				// the thread never reach this frame and are handled there.
				TMessageBox.ShowError(ex, "Gutschein Clearing");
			}
		}

		private void btnReorganisationAbbrechen_Click(object sender, RoutedEventArgs e)
		{
			this.CancelReorg();
		}

		/// <summary>
		/// Leaves the reorganisation view by switching to the journal tab, clearing the chosen
		/// reorganisation entry and resetting _ReorganisationEscapeCount to zero.
		/// </summary>
		private void CancelReorg()
		{
			this.tiJournal.IsSelected = true;
			this.cboReorganisation.SelectedIndex = -1;
			this._ReorganisationEscapeCount = 0;
		}

		private void tiSystem_Selected(object sender, RoutedEventArgs e)
		{
			if (this.tiReorganisation.IsSelected)
			{
				this.ReorgSelectLast();
			}
			else if (this.tiDatenbestand.IsSelected)
			{
				// The data delete button is shown or hidden by the superuser permission, which is
				// checked again each time this tab is selected.
				this.btnDatenLoeschen.Visibility = PermissionManagerUI.GetVB(BLL.PermissionManager.GetPermissionBridalinSuperuser());
			}
		}

		/// <summary>
		/// Waits 200 ms on a worker thread so the UI thread is not blocked. It then, on the UI
		/// thread, restores the last focused reorganisation entry or, if that fails, selects the
		/// first one.
		/// </summary>
		private void ReorgSelectLast()
		{
			new Thread(() =>
			           	{
			           		Thread.Sleep(200);
			           		this.Dispatcher.Invoke((Action) (() =>
			           		                                	{
			           		                                		if (!this.mcb._fmReorganisation.TrySelectLastFocused())
			           		                                		{
			           		                                			this.mcb._fmReorganisation.SelectFirst();
			           		                                		}
			           		                                	}));
			           	}).Start2("ReorgSelectLast");
		}

		private void tiReorganisation_Selected(object sender, RoutedEventArgs e)
		{
			this.ReorgSelectLast();
		}

		private void cmdProtokollAktualisieren_Click(object sender, RoutedEventArgs e)
		{
			this.LoadProtokollListe(true);
		}

		/// <summary>
		/// Starts the remote-maintenance tool from the Tools folder beside the assembly; any
		/// failure, such as a missing file, ends in the same message without the exception details.
		/// </summary>
		private void ambFernwartung_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start(DocumentManager.GetAssemblyPath() + @"\Tools\Bridalin_Fernwartung.exe");
			}
			catch (Exception)
			{
				TMessageBox.ShowError("Fehler beim Starten der Fernwartung! Bitte wenden Sie sich an den Kundendienst.", "Gutschein Clearing");	
			}
		}

		/// <summary>
		/// Swallows Return and Tab so these keys have no effect in this box.
		/// </summary>
		private void DummyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Return || e.Key == Key.Tab)
				e.Handled = true;
		}

		/// <summary>
		/// With the list closed, Tab and Return are swallowed; with it open, Tab on an item selects
		/// that item and closes the list.
		/// </summary>
		private void cboZoom_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (!this.cboZoom.IsDropDownOpen)
			{
				if (e.Key == Key.Tab || e.Key == Key.Return)
					e.Handled = true;
			}
			else
			{
				// Liste ist offen
				if (e.Key == Key.Tab && e.OriginalSource is ComboBoxItem)
				{
					// Here the container itself becomes the selection, while cboReorganisation
					// below assigns the container's Content; each must match how that combo's
					// items are supplied.
					this.cboZoom.SelectedItem = e.OriginalSource;
					this.cboZoom.IsDropDownOpen = false;
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// On the closed list, Tab or Return moves focus to the next element. On the open list they
		/// pick the item under focus, close the list and then move focus on.
		/// </summary>
		private void cboReorganisation_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (!this.cboReorganisation.IsDropDownOpen) // Liste ist geschlossen
			{
				if (e.Key == Key.Tab || e.Key == Key.Return)
				{
					e.Handled = true;

					// Beim Drücken von TAB soll das nächste Element im Fokus landen
					QUAVABEXFocusManager.MoveFocusNextForElement(this.cboReorganisation);
				}
			}
			else
			{
				// Liste ist offen
				if (e.Key == Key.Tab || e.Key == Key.Return)
				{
					if (e.OriginalSource is ComboBoxItem)
					{
						this.cboReorganisation.SelectedItem = (e.OriginalSource as ComboBoxItem).Content;
						this.cboReorganisation.IsDropDownOpen = false;
						e.Handled = true;

						// Unlike the closed-list branch, the focus move here goes through the
						// dispatcher with a delay.
						QUAVABEXFocusManager.MoveFocusNextForElementWithDelay(this.cboReorganisation, this.Dispatcher);
					}
				}
			}
		}

		/// <summary>
		/// The Up arrow on the OK button sends focus back to the reorganisation combo.
		/// </summary>
		private void btnReorganisationOK_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up)
			{
				e.Handled = true;
				this.cboReorganisation.Focus();
			}
		}

		/// <summary>
		/// Return reloads the protocol list and selects its first entry after a delay. Ctrl+F or F3
		/// focuses the list and leaves the key unhandled so later handlers on the route still see
		/// it.
		/// </summary>
		private void TextBlock_Protokoll_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				this.LoadProtokollListe(true);
				this.mcb._fmProtokoll2.TrySelectFirstWithDelay(this.Dispatcher);
				e.Handled = true;
			}
			else if ((e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control) || e.Key == Key.F3)
			{
				this.lvProtokoll.Focus();
				e.Handled = false;
			}
		}

		private void tiBenutzer_Unselected(object sender, RoutedEventArgs e)
		{

		}

		private void tiStammdaten_Unselected(object sender, RoutedEventArgs e)
		{
			
		}

		private bool listBoxBenutzer_PreSearchEvent()
		{
			return false;
		}

		/// <summary>
		/// Test generator: builds one Beleg with random positions inside a transaction and stores
		/// it. It then creates the credit request, the single proof and the evaluation protocol for
		/// it, and each document is attached through a DocumentEvent handler.
		/// </summary>
		private void ribJournalCreateTest_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				using (var en = DT.GetNewEntities())
				{
					using (var trans = DT.BeginTransaction(en))
					{
						// The three DocumentEvent handlers below read this field, so it must point
						// to the context of the open transaction before any ListenBO is created.
						_TempEntities_CreateTest_en = en;

						var b = new Beleg();
						// FirstOrDefault takes whichever action and company come first; with none
						// in the database these stay null.
						b.Aktion = en.Aktion.FirstOrDefault();
						b.Abwickler = en.Unternehmen.FirstOrDefault();
						b.VerrechnungTyp = (int) VerrechnungsTyp.GS;
						// Passing i % 4 to AddPos makes positions 0, 4, 8 and so on plain coupon
						// positions.
						for (int i = 0; i < new Random().Next(1, 120); i++)
						{
							// With no coupons at all, Random.Next(0, -1) throws
							// ArgumentOutOfRangeException, and the catch below shows it.
							var p = AddPos(en, new Random().Next(0, en.Coupon.Count() - 1),i % 4);
							{
								b.Position.Add(p);
							}
						}

						// Each distinct coupon name appears once, one per line.
						b.CouponsNewLine = string.Join("\r\n", b.Position.Select(n => n.Coupon.Bezeichnung).Distinct().ToArray());
						// Example: two positions of 3 and 2 units at 10.99 give 32.97 + 21.98 =
						// 54.95.
						b.Summe = b.Position.Sum(n => n.Verrechnungswert);
						new BelegBO(en, "Test", () => WaWiConnectionManager.GetCurrentWaWiConnection(true)).AddBelegTest(b);
						var ba = b;
						JournalBO.GetPositionen(ba);
						// Each ListenBO raises DocumentEvent with the finished document, and the
						// attached handler stores its bytes as XPS in the shared context.
						var lbo = new ListenBO(this.Dispatcher) {AktuelleListe = ListenArt.GutschriftsAnforderung, Anforderung = ba};
						lbo.DocumentEvent += lbo_DocumentEvent_GSAnf;
						lbo.Anforderung_Einzeln = false;
						lbo.CreateAnforderung();
						for (int i = 0; i < 5; i++)
						{
							System.Windows.Forms.Application.DoEvents();
						}
						// lbo2 has only Anforderungen set, so its handler falls back to the first
						// entry of that list for the Beleg.
						var lbo2 = new ListenBO(this.Dispatcher) {AktuelleListe = ListenArt.Einzelnachweis};
						lbo2.Anforderungen = new List<Beleg>() {ba};
						lbo2.DocumentEvent += lbo_DocumentEvent_ENW;
						lbo2.Einzelnachweis_Einzeln = false;
						lbo2.CreateEinzelnachweise();
						for (int i = 0; i < 5; i++)
						{
							System.Windows.Forms.Application.DoEvents();
						}
						var lbo3 = new ListenBO(this.Dispatcher) {Anforderungen = new List<Beleg>() { ba }, AktuelleListe = ListenArt.Auswertung, Anforderung = ba};
						lbo3.DocumentEvent += lbo_DocumentEvent_AuswertProt;
						lbo3.CreateAuswertungsProtokoll();
						// Saves the positions, single positions and handler-added documents, then
						// commits. An exception anywhere before Commit skips it and shows the full
						// exception text.
						en.SaveChanges();

						trans.Commit();
					}
				}
				this.LoadJournalListView();
			}
			catch(Exception ex)
			{
				TMessageBox.Show("Fehler: \r\n" + ex.ToString());
			}
		}

		/// <summary>
		/// Stores the generated request as XPS under a new assignment linked to the request Beleg;
		/// the two handlers below differ only in the What value.
		/// </summary>
		void lbo_DocumentEvent_GSAnf(object o, ListenEventArgs le)
		{
			var dz = DocumentManager.AddDocumentWithNewZuordnung(_TempEntities_CreateTest_en, le.ListenBO.GetDocumentBytes(), DocumentManager.DocTypes.XPS, le.ListenBO.PageCount);
			dz.Beleg = le.ListenBO.Anforderung ?? le.ListenBO.Anforderungen.FirstOrDefault();
			dz.What = DokumentZuordnung.WhatDokWerte.AnforderungZeitraum;
		}
		void lbo_DocumentEvent_ENW(object o, ListenEventArgs le)
		{
			var dz = DocumentManager.AddDocumentWithNewZuordnung(_TempEntities_CreateTest_en, le.ListenBO.GetDocumentBytes(), DocumentManager.DocTypes.XPS, le.ListenBO.PageCount);
			dz.Beleg = le.ListenBO.Anforderung ?? le.ListenBO.Anforderungen.FirstOrDefault();
			dz.What = DokumentZuordnung.WhatDokWerte.EinzelnachweisZeitraum;
		}
		void lbo_DocumentEvent_AuswertProt(object o, ListenEventArgs le)
		{
			var dz = DocumentManager.AddDocumentWithNewZuordnung(_TempEntities_CreateTest_en, le.ListenBO.GetDocumentBytes(), DocumentManager.DocTypes.XPS, le.ListenBO.PageCount);
			dz.Beleg = le.ListenBO.Anforderung ?? le.ListenBO.Anforderungen.FirstOrDefault();
			dz.What = DokumentZuordnung.WhatDokWerte.Auswertungsprotokoll;
		}

		/// <summary>
		/// Builds one random test position for a coupon taken from the list ordered by initiator
		/// number. An iCount of 0 forces a coupon position; other values pick a random type.
		/// </summary>
		private static Position AddPos(AIT2COUPEntities en, int iRand, int iCount)
		{
			decimal iAnzahl = new Random().Next(1, 20);
			var p = new Position();
			// Example: 10 coupons and iRand 3 give index 10 % 4 = 2; Math.Min keeps the index
			// inside the list.
			var cou = en.Coupon.Count();
			var i = cou % (iRand + 1);
			i = Math.Min(i, cou-1);
			p.Coupon = en.Coupon.OrderBy(n => n.Initiator.UnternehmenNr).ToList()[i];
			p.DatumVon = new DateTime(2015, 10, 10);
			p.DatumBis = new DateTime(2015, 12, 10);
			// The entry clerk is the current user's Benutzer row, or null if that user has no row
			// in this context.
			p.Erfasser = en.Benutzer.FirstOrDefault(n => n.BenutzerNr == PermissionManager.CurrentUser.BenutzerNr);
			p.Coupon.InitiatorReference.EnsureLoad();
			p.Initiator = p.Coupon.Initiator;
			p.Menge = iAnzahl;
			p.MwSt = 20;
			if (iCount == 0)
			{
				p.PositionTyp = (int)PositionTyp.Coupon;
				p.PZN = p.Coupon.PZN;
			}
			else
			{
				// Random.Next(1, 4) returns 1, 2 or 3.
				var next = new Random().Next(1, 4);
				switch (next)
				{
					case 1:
						p.PositionTyp = (int)PositionTyp.Coupon;
						p.PZN = p.Coupon.PZN;
						p.Bezeichnung = p.Coupon.Bezeichnung;
						break;
					case 2:
						// Without a bonus PZN the position becomes a product sale, taking the PZN
						// of a random content entry but the name of the first entry.
						if (p.Coupon.BonusPZNIsSet)
						{
							p.PositionTyp = (int)PositionTyp.BonusArtikel;
							p.PZN = p.Coupon.BonusPZN;
							p.Bezeichnung = p.Coupon.BonusBezeichnung;
						}
						else
						{
							p.PositionTyp = (int)PositionTyp.Produktverkauf;
							p.Coupon.CouponInhalt.EnsureLoad();
							p.PZN = p.Coupon.CouponInhalt.ToList()[new Random().Next(0, p.Coupon.CouponInhalt.Count()-1)].PZN;
							p.Bezeichnung = p.Coupon.CouponInhalt.ToList()[0].Bezeichnung;
						}
						break;
					case 3:
						if (p.Coupon.BeigabePZNIsSet)
						{
							p.PositionTyp = (int)PositionTyp.Beigabe;
							p.Coupon.CouponInhalt.EnsureLoad();
							p.PZN = p.Coupon.BeigabePZN;
							p.Bezeichnung = p.Coupon.BeigabeBezeichnung;
						}
						else
						{
							p.PositionTyp = (int)PositionTyp.Produktverkauf;
							p.Coupon.CouponInhalt.EnsureLoad();
							p.PZN = p.Coupon.CouponInhalt.ToList()[0].PZN;
							p.Bezeichnung = p.Coupon.CouponInhalt.ToList()[0].Bezeichnung;
						}
						break;
					case 4:
						p.PositionTyp = (int)PositionTyp.Produktverkauf;
						p.Coupon.CouponInhalt.EnsureLoad();
						p.PZN = p.Coupon.CouponInhalt.ToList()[0].PZN;
						p.Bezeichnung = p.Coupon.CouponInhalt.ToList()[0].Bezeichnung;
						break;
				}
			}
			p.Verrechnungspreis = 10.99m;
			// Example: 5 units give 5 * 10.99 = 54.95.
			p.Verrechnungswert = iAnzahl * p.Verrechnungspreis;

			p.PositionTyp = (int)PositionTyp.Coupon;

			var random = new Random();

			// Adds a random number of groups of three single positions; each group shares one WaWi
			// document number and one date.
			for (int k = 0; k < new Random().Next(1,80); k++)
			{
				int iBegID = random.Next(10000, 999999);
				var strBegID = iBegID.ToString();
				var now = new DateTime(2015, 8, 1).AddDays(random.Next(1, 25));
				for (int j = 0; j < 3; j++)
				{
					var posEs = new EinzelPosition()
						        	{
						        		Wawi_BelegNummer_char = strBegID,
						        		Wawi_Beleg_NumTyp = false,
						        		Wawi_PositionsNummer_char = random.Next(10000, 999999).ToString(),
						        		Wawi_Pos_NumTyp = false,
						        		Menge = random.Next(1, 10),
						        		BeigabeCount = decimal.Zero,
						        		BonusCount = decimal.Zero,
						        		ProduktCount = decimal.Zero,
						        		CouponCount = decimal.Zero
						        	};
					// The first line of each group is always a coupon line carrying the coupon's
					// own PZN.
					if (j == 0)
					{
						posEs.CouponCount = new Random().Next(1, 10);
						posEs.PZN_char = p.Coupon.PZN;
					}
					else
					{
						// A type the coupon lacks falls through to the next: 1 without a gift PZN
						// becomes 2, and 2 without a bonus PZN becomes 3. A coupon with neither
						// turns 1 into 3.
						var art = new Random().Next(1, 4);
						if (art == 1 && !p.Coupon.BeigabePZNIsSet)
							art = 2;
						if (art == 2 && !p.Coupon.BonusPZNIsSet)
							art = 3;
						switch (art)
						{
							case 1:
								posEs.PZN_char = p.Coupon.BeigabePZN;
								posEs.BeigabeCount = random.Next(1, 10);
								break;
							case 2:
								posEs.PZN_char = p.Coupon.BonusPZN;
								posEs.BonusCount = random.Next(1, 10);
								break;
							case 3:
								p.Coupon.CouponInhalt.EnsureLoad();
								posEs.PZN_char = p.Coupon.CouponInhalt.ToList()[0].PZN;
								posEs.ProduktCount = random.Next(1, 10);
								break;
							case 4:
								posEs.PZN_char = p.Coupon.PZN;
								posEs.CouponCount = random.Next(1, 10);
								break;
						}
					}

					posEs.Datum = now;
					posEs.Andrucken = true;
					// The single positions are reachable only through these two references to p,
					// which the caller adds to the Beleg.
					posEs.Position = p;
					posEs.PositionSub = p;
				}
			}

			return p;
		}

		/// <summary>
		/// Queries position data for a fixed period and three fixed PZNs through a new
		/// AIT2Connection, which must be initialised before the query; the rows land in
		/// pd.OUT_Data.
		/// </summary>
		private void ribJournalCreateTest_Click_1(object sender, RoutedEventArgs e)
		{
			using (AIT2Connection c = new AIT2Connection())
			{
				c.Init();

				AnyParamData pd = new AnyParamData();
				pd.IN_Date_Von = new DateTime(2015, 1, 1);
				pd.IN_Date_Bis = new DateTime(2015, 6, 1);
				pd.IN_PZN_Beigabe = "242881";
				pd.IN_PZN_Bonus = "344015";
				pd.IN_PZN_Coupon = "419899";
				c.GetPositionData(pd);
				foreach (AnyLineData line in pd.OUT_Data)
				{

				}
			}
		}

		/// <summary>
		/// Checks, in order, that couponing is enabled, that a WaWi system is found and that a
		/// licence or free mode allows another request. It then opens the creation dialog modally
		/// and reloads the journal once the dialog closes.
		/// </summary>
		private void ribJournalErstelleGutschriftsanforderung_Click(object sender, RoutedEventArgs e)
		{
			if (!Fixwerte.Parameter.CouponingAktiv)
			{
				TMessageBox.Show(DAL.Consts.PROGTITLE + " ist in den Parametern deaktiviert. Es können keine Gutschriftsanforderungen erstellt werden!", MessageBoxImage.Error);
				return;
			}
			else if (WaWiConnectionManager.GetMode(true, false) == WaWiConnectionType.NONE)
			{
				TMessageBox.Show("Es könnte kein Warenwirtschaftssystem ermittelt werden. Bitte wenden Sie sich an den Kundendienst!", MessageBoxImage.Error);
				return;
			}

			// With no requests and no initial data yet, the user is first asked for the date
			// couponing starts; the method carries on afterwards whatever that dialog returned.
			if (ViewAccess.GetGutschriftsanforderungCount() == 0 && this.jbo.GetInitialdatenCount() == 0)
			{
				TMessageBox.Show("Es wurden bis jetzt noch keine Initialdaten zu den Coupons erfasst. Bitte geben Sie im folgenden Dialog ein, ab welchem Datum die Couponabrechnung erfolgen kann.");
				this.ShowCouponInitial(false);
			}

			if(!AIT2CouponingData.Fixwerte.IsRegistered() && !AIT2CouponingData.Fixwerte.FreeModeAllowed())
			{
				TMessageBox.ShowError("Das Programm wurde noch nicht lizenziert und lässt im Testbetrieb nur 5 Gutschriftsanforderungen zu. Die aktuelle Gutschriftsanforderung kann ohne Lizenz nicht mehr durchgeführt werden.\r\nBitte rufen Sie +43 (1) 55501-0000, um das Programm zu lizenzieren.", "Gutschein Clearing");
				return;
			}

			Window w = new GutschriftsanforderungErstellen();
			w.Owner = this;
			w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			w.ShowDialog();
			this.LoadJournalListView(true);
		}

		/// <summary>
		/// The three ribbon buttons share MaileoderDrucke and differ only in which flag is set:
		/// print, PDF or mail.
		/// </summary>
		private void rbGSAnforderungDrucken_Click(object sender, RoutedEventArgs e)
		{
			this.MaileoderDrucke(MaileoderDruckeArt.GSAnforderung, false, false, true);
		}

		private void rbGSAnforderungPDF_Click(object sender, RoutedEventArgs e)
		{
			this.MaileoderDrucke(MaileoderDruckeArt.GSAnforderung, true, false, false);
		}

		private void rbGSAnforderungMailen_Click(object sender, RoutedEventArgs e)
		{
			this.MaileoderDrucke(MaileoderDruckeArt.GSAnforderung, false, true, false);
		}
	

		/// <summary>
		/// Erstellt für jede markierte Gutschriftsanforderung das Dokument der gewählten Art
		/// (Anforderung, Einzelnachweis, Auswertungsprotokoll). print zeigt es in der Druckvorschau
		/// und zählt AusdruckAnzahl hoch; pdf speichert es im PDF-Ordner; mail speichert es ebenso
		/// und erstellt eine Mail an den Abwickler (zählt UebertragungenMail hoch).
		/// </summary>
		internal void MaileoderDrucke(MaileoderDruckeArt art, bool pdf, bool mail, bool print)
		{
			// Selected Belege are processed in ascending document number order; without a
			// selection nothing happens.
			List<Beleg> belege = lvJournal.SelectedItems.OfType<Beleg>().OrderBy(n => n.BelegNummer).ToList();
			if (belege.Count == 0)
				return;

			// The folder is needed only for PDF and mail, so printing still works when it is
			// missing.
			if ((pdf || mail) && !Directory.Exists(Fixwerte.Parameter.PDFDirectory))
			{
				TMessageBox.Show("Der PDF-Ordner \"" + Fixwerte.Parameter.PDFDirectory + "\" existiert nicht. Bitte prüfen Sie die Parameter.", MessageBoxImage.Error);
				return;
			}

			try
			{
				using (new CursorManager(this, true))
				{
					foreach (Beleg beleg in belege)
					{
						// Each Beleg gets a fresh ListenBO, so each document event belongs to
						// exactly one Beleg.
						ListenBO l = new ListenBO(this.Dispatcher);
						l.AktuelleListe = art == MaileoderDruckeArt.GSAnforderung ? ListenArt.Anforderung
							: art == MaileoderDruckeArt.Einzelnachweis ? ListenArt.Einzelnachweise : ListenArt.Auswertungsprotokoll;
						l.Anforderung = beleg;
						l.Anforderungen = new List<Beleg>() { beleg };
						l.StatusChanged += UpdateStatus;
						// Printing sends the document to the preview handler; PDF and mail send it
						// to SpeichereOderMaile with the Beleg of this iteration.
						if (print)
							l.DocumentEvent += StopCursor_PreviewCreatedDocument;
						else
							l.DocumentEvent += (o, le) => SpeichereOderMaile(le, beleg, mail);

						CreateCurrentList(l, true, true, true, pdf || mail);

						if (print)
							Anforderung_AusdruckAnzahlPlus1(beleg);
					}
				}
			}
			catch (Exception ex)
			{
				// An exception ends the loop, so Belege after the failing one are not processed,
				// while those before it keep their documents and counters.
				TMessageBox.ShowError("Fehler beim Erstellen des Dokuments:\r\n\r\n" + ex.Message);
			}
			// Runs after success and failure so the journal shows the updated counters.
			this.LoadJournalListView(true);
		}

		/// <summary>
		/// Speichert das erstellte Dokument als PDF im PDF-Ordner; mit mail wird danach eine Mail an
		/// den Abwickler erstellt und geöffnet (Mail-Parameter, wie beim Test in den Parametern).
		/// </summary>
		private void SpeichereOderMaile(ListenEventArgs le, Beleg beleg, bool mail)
		{
			// Example: a print ticket name X and the number 17 give "X 17.pdf" in the PDF folder.
			string datei = Path.Combine(Fixwerte.Parameter.PDFDirectory, le.ListenBO.GetPrintTicketName() + " " + beleg.BelegNummerWithFlag + ".pdf");
			XpsToPDF(le.Document, datei);
			if (!mail)
				return;

			Parameter p = Fixwerte.Parameter;
			// Mail settings come from the parameters, and the stored password is decrypted just
			// for this connection.
			var ewsm = WebDAL.EWSManager.GetManager(p.MailURL, p.MailAdresse, p.MailUser, ParameterPflege.DecryptMailPwd(p.MailKennwort), (WebDAL.EWSManager.ExchangeMode)p.Mailtyp);
			// Without an Abwickler the message gets an empty recipient; the HTML body names the
			// PDF path.
			ewsm.CreateMessage(beleg.Abwickler != null ? beleg.Abwickler.Mail : "", "Gutschriftsanforderung " + beleg.BelegNummerWithFlag,
				"Gutschriftsanforderung " + beleg.BelegNummerWithFlag + " (" + beleg.Aktionsname + ")<br /><br />PDF: " + datei, false);
			ewsm.SaveCurrentMessage();
			ewsm.OpenMail();
			// In OWA mode the saved message is shown in a modal browser window.
			if (ewsm.Mode == WebDAL.EWSManager.ExchangeMode.OWA)
				new WebDAL.OWABrowser() { EWSManagerInstance = ewsm }.ShowDialog();

			// Reloads the Beleg from the store before incrementing, so the counter builds on the
			// stored value; StoreWins also discards unsaved local edits to this Beleg.
			var objCtx = beleg.GetContext();
			objCtx.Refresh(System.Data.Objects.RefreshMode.StoreWins, beleg);
			beleg.UebertragungenMail++;
			objCtx.SaveChanges();
		}
	}
}
