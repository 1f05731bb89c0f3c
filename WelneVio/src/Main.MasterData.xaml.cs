/*
 * Runs the master-data and system pages of the main ribbon window. A list of TabZuordnung entries
 * links each ribbon radio button to its ribbon tab, sub TabControl, tab item, an optional loader
 * and a focus target. The tab-switching methods look entries up in that list, select the pages,
 * run the loader and restore focus. The create, edit, delete and (de)activate commands branch on
 * which of the four master-data radio buttons is checked, check a permission, open a modal
 * maintenance dialog owned by this window and then reload the matching list. Report lists are
 * rebuilt by picking a ListenBO creation method by list kind and running it on a managed thread or
 * synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xaml;
using SelviLia;
using SelviLia.PflegeControls;
using SelviLia.Throbber;
using AIT2CouponingData;
using WelneVio.Dialoge;
using BLL;
using DAL;
using Ribbon;

using RibbonTab = Ribbon.Ribbon.RibbonTab;

namespace WelneVio
{
	public partial class Main : Ribbon.Ribbon.RibbonWindow
	{
		/// <summary>
		/// All three position panels are collapsed first, so at most one of them ends up visible.
		/// If more than one journal row is selected, the "too much data" panel wins. Both
		/// empty-list cases are skipped while a journal panel already reports no data or no filter
		/// result, so only the journal-level message is shown.
		/// </summary>
		void SetNoPositionszeilenInfoVisibility()
		{
			this.panPositionNoFilterResultInformation.Visibility = Visibility.Collapsed;

			this.panPositionNoDataAvailableInformation.Visibility = Visibility.Collapsed;

			this.panPositionTooMuchDataAvailableInformation.Visibility = Visibility.Collapsed;

			if (this.lvJournal.SelectedItems.Count > 1)
			{
				this.panPositionTooMuchDataAvailableInformation.Visibility = Visibility.Visible;
			}
			else
			{
				// A total item count of zero means no data. The else-if branch tests the current
				// item count instead, so it only applies when items exist but the current count is
				// zero.
				if (lvPositionen.GetAllItemCount() == 0 &&
					(this.panJournalNoFilterResultInformation.Visibility == Visibility.Visible || this.panJournalNoDataAvailableInformation.Visibility == Visibility.Visible) == false)
				{
					this.panPositionNoDataAvailableInformation.Visibility = Visibility.Visible;
				}
				else if ((lvPositionen.GetCurrentItemCount() == 0) &&
				(this.panJournalNoFilterResultInformation.Visibility == Visibility.Visible || this.panJournalNoDataAvailableInformation.Visibility == Visibility.Visible) == false)
				{
					this.panPositionNoFilterResultInformation.Visibility = Visibility.Visible;
				}
			}
		}

		public void StartCouponThrobber()
		{
			this.cpbCoupon.Start();
		}
		public void StopCouponThrobber()
		{
			this.cpbCoupon.Stop();
		}
		/////journal///

		void ScrollSelectedListViewItemIntoView(object focusedElement, TListView sourceView)
		{
			// Every path through this method stops both the coupon and the journal throbber, so
			// callers can start them before calling it. A null element only stops the throbbers.
			if (focusedElement != null)
			{
				if (sourceView.Items.Contains(focusedElement))
				{
                    // The selection and scrolling run on a background thread that waits 50 ms and
                    // then marshals the work to the dispatcher. The thread's name is passed to
                    // Start2.
                    new Thread(() =>
                    {
                        Thread.Sleep(50);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            sourceView.SelectedItem = focusedElement;

                            // Reads the non-public _itemsHost field of ItemsControl through
                            // reflection to reach the panel that hosts the rows. The cast requires
                            // that panel to be a VirtualizingStackPanel.
                            VirtualizingStackPanel itemsHost = (VirtualizingStackPanel)typeof(ItemsControl).InvokeMember("_itemsHost", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, sourceView, null);

                            double itemHeight = 18.96d; // hardcoded to 18.96 because otherwise if no items where visible then this would cause the viewport scroll to hang

                            // Whole rows per page. For example, a host 190 px high gives 190 /
                            // 18.96 ≈ 10.02, which rounds to 10.
                            int itemsPerPage = Convert.ToInt32(itemsHost.ActualHeight / itemHeight);

                            // Subtracts half a page so the selected row lands mid-page. With index
                            // 40 and 10 rows per page the first visible index is 35. It is clamped
                            // to 0 at the top and to Count - itemsPerPage at the bottom, so with
                            // 42 rows and index 40 it becomes 32.
                            int firstVisibleIndex = sourceView.Items.IndexOf(sourceView.SelectedItem) - itemsPerPage / 2;;
                            if (firstVisibleIndex < 0) firstVisibleIndex = 0;
                            if (firstVisibleIndex > sourceView.Items.Count - itemsPerPage) firstVisibleIndex = sourceView.Items.Count - itemsPerPage;

                            double scrollableHeight = itemsHost.ScrollOwner.ScrollableHeight;

                            // The offset is given as a row index rather than in pixels, which
                            // matches item-based scrolling in the virtualizing panel.
                            itemsHost.SetVerticalOffset(firstVisibleIndex);

                            sourceView.SelectedItem = focusedElement;

                            StopCouponThrobber();
                            StopJournalThrobber();
                        }));
                    }) { IsBackground = true }.Start2("ScrollSelectedListViewItemIntoView");
				}
				else
				{
					// The element is no longer in the list, so selection falls back to the first
					// row when there is one.
					if (sourceView.Items.Count > 0)
					{
						sourceView.SelectedIndex = 0;
					}
					StopCouponThrobber();
					StopJournalThrobber();
				}
			}
			else
			{
				StopJournalThrobber();
				StopCouponThrobber();
			}
		}

		/// <summary>
		/// Rebuilds the report list of l, or of lbo when l is null. A given l with an unchanged
		/// filter is skipped when IsUpToDate accepts the value from GetJournalSMStammCS, unless
		/// force is set. List kinds missing from the switch leave c null, and nothing is started.
		/// </summary>
		void CreateCurrentList(BLL.ListenBO l, bool force, bool bSync = false, bool bNoThrobber = false, bool bPdf = false)
		{
            if (l != null && !force && l.CurrentFilterIsSame())
            {
                string lat = string.Empty;
                lat = DAL.ViewAccess.GetJournalSMStammCS();

                if (l.IsUpToDate(l.AktuelleListe, lat))
                    return;
            }

			int PageNumber = 1;

			// Dispatcher.Invoke is synchronous, so PageNumber is already updated when it is read
			// below. With a null l, the viewer of lbo's current list is cleared. With a given l,
			// its current page number is kept so the rebuilt document can open on it. Exceptions
			// inside are swallowed.
			Dispatcher.Invoke(DispatcherPriority.Background,
			  new Action(delegate()
			  {
				  try
				  {
					  //  wenn l != null dann ist es der Fall, dass eine Liste aus dem Vordergrund aufgerufen wurde, diese existiert schon
					  //  deswegen muss das löschen/vermischen mit den anderen unterbunde

					  if (l == null)
					  {
						  TDocumentViewer lvc = GetDocumentViewer(lbo.AktuelleListe);
						  CleanupDocumentViewer(lvc);
						  lvc.Document = null;
						  lvc.XpsDocument = null;
					  }
					  else
					  {
						  TDocumentViewer lvc = GetDocumentViewer(l.AktuelleListe);

						  PageNumber = lvc.CurrentPageNumber;
					  }
				  }
				  catch
				  {
				  }
			  }
			  )
			);

			BLL.ListenBO b = null;
			if (l != null)
				b = l;
			else
				b = lbo;

			lbo.CurrentPageNumber = PageNumber;

			ThreadStart c = null;

			switch (b.AktuelleListe)
			{
				case ListenArt.Protokoll:
					c = new ThreadStart(b.CreateProtokollSelektiv);
					break;
				case ListenArt.Coupon:
					c = new ThreadStart(b.CreateCouponSelektiv);
					break;
				case ListenArt.Anforderung:
					c = new ThreadStart(b.CreateAnforderung);
					break;
				case ListenArt.Einzelnachweise:
					c = new ThreadStart(b.CreateEinzelnachweise);
					break;
				case ListenArt.Auswertungsprotokoll:
					c = new ThreadStart(b.CreateAuswertungsProtokoll);
					break;
			}

			if (c != null)
			{
				// By default the creation method runs through TThreadManager, which receives
				// bNoThrobber. With bSync it runs directly on the calling thread, which blocks the
				// caller until the list is built.
				if (bSync == false)
				{
                    TThreadManager.Current.StartThread(c, TThreadOperation.CreateJournalList, bNoThrobber);
                }
				else
				{
					c();
				}
			}
		}

		/// <summary>
		/// Adds every message in order, closes the adding phase with EndAddingErrorMessage, and
		/// only then shows the box modally over this window.
		/// </summary>
		void ShowErrorMessageBox(List<string> messages)
		{
			ErrorMessageBox emb = new ErrorMessageBox();
			emb.Owner = this;
			messages.ForEach(s => emb.AddErrorMessage(s));
			emb.EndAddingErrorMessage();
			emb.ShowDialog();
		}

		/// <summary>
		/// A null throbber is ignored. Otherwise the throbber is made visible before it starts.
		/// </summary>
		void StartThrobber(CircularProgressBar thr)
		{
			if (thr == null)
				return;

			thr.Visibility = Visibility.Visible;
			thr.Start();
		}

		/// <summary>
		/// Stops the throbber and then collapses it, mirroring StartThrobber. A null throbber is
		/// ignored.
		/// </summary>
		void StopThrobber(CircularProgressBar thr)
		{
			if (thr == null)
				return;

			thr.Stop();
			thr.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Returns 0 when no booking status entry is selected. Otherwise it counts the document
		/// list's ItemsSource, which must be a TObservableCollection&lt;ScanDataAttached&gt;.
		/// </summary>
		public int GetDocumentCount()
		{
			if (_BuchungsstatusInfo.Selected == null)
				return (0);

			return (_BuchungsstatusInfo.Selected.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>).Count;
		}

		private void rbCouponLoeschen_Click(object sender, RoutedEventArgs e)
		{
			DeleteCoupon();
		}

		private void OnListViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.Handled) return;

			// Walks up the visual tree from the clicked element to the enclosing ListViewItem, so
			// that row gets focus before the right click goes on. Handled events and clicks
			// outside any row are ignored.
			DependencyObject source = (DependencyObject)e.OriginalSource;
			while (source != null && source is ListViewItem == false)
				source = VisualTreeHelper.GetParent(source);

			ListViewItem listViewItem = source is ListViewItem ? (ListViewItem)source : null;
			if (listViewItem == null)
				return;

			if (listViewItem.Focusable && listViewItem.IsFocused == false)
				listViewItem.Focus();
		}



		private void rrbUnternehmens_Checked(object sender, RoutedEventArgs e)
		{
			SelectTabAndLoadData(rrbUnternehmen);
		}

		private void lvUnternehmen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The selected item is cast straight to Unternehmen, and the list is reloaded after
			// the dialog closes whatever its result.
			Window w = new UnternehmensPflege((Unternehmen)this.listBoxUnternehmen.SelectedItem);
			w.Owner = this;
			w.ShowDialog();

			mcb.Stammdaten_LoadUnternehmensListe();
		}

		void InitRibbonRadioButtonTabItemZuordnung()
		{
			// Registers one entry per ribbon radio button: four master-data entries under
			// rtStammdaten and three system entries under rtSystem. The selection methods below
			// find nothing until this has run.
			List<TabZuordnung> lstRibbonRadioButtonTabItemZuordnung = this.lstRibbonRadioButtonTabItemZuordnung;

			#region Stammdaten

			lstRibbonRadioButtonTabItemZuordnung.Add(new TabZuordnung(rrbAktionen, rtStammdaten, tcStammDatenMain, tiAktion, mcb.Stammdaten_LoadAktionsListe));
			lstRibbonRadioButtonTabItemZuordnung.Add(new TabZuordnung(rrbCoupons, rtStammdaten, tcStammDatenMain, tiCoupon, mcb.Stammdaten_LoadCouponListe));
			lstRibbonRadioButtonTabItemZuordnung.Add(new TabZuordnung(rrbUnternehmen, rtStammdaten, tcStammDatenMain, tiUnternehmen, mcb.Stammdaten_LoadUnternehmensListe));
			lstRibbonRadioButtonTabItemZuordnung.Add(new TabZuordnung(rrbBenutzer, rtStammdaten, tcStammDatenMain, tiBenutzer, mcb.Stammdaten_LoadBenutzerListe));

			#endregion Stammdaten

			#region System

			// The system entries pass a focus-memory object as focusedElement, which
			// FocusTabZuordnung uses to restore the last focused element.
			lstRibbonRadioButtonTabItemZuordnung.Add(new TabZuordnung(rrbDatenbestand, rtSystem, tcSystemMain, tiDatenbestand, LoadDatenbestand, focusedElement: mcb._fmDatenbestand));
			lstRibbonRadioButtonTabItemZuordnung.Add(new TabZuordnung(rrbProtokoll, rtSystem, tcSystemMain, tiProtokoll, (Action)LoadProtokollListe, focusedElement: mcb._fmProtokoll));
			// With a null loader, selecting the delivery confirmations only switches pages and
			// focus.
			lstRibbonRadioButtonTabItemZuordnung.Add(new TabZuordnung(rrbLieferbestaetigungen, rtSystem, tcSystemMain, tiLieferbestaetigungen, null));

			#endregion System
		}

		void Dummy()
		{

		}

		void LoadDatenbestand()
		{
			// Four status lines, each from a separate GetBelegeMinimal call. A count of exactly 1
			// takes the singular ending, and any other count takes "en"; for example, 3 gives "3
			// Gutschriftsanforderungen offen".
			int count = jbo.GetBelegeMinimal().Count();
			this.txtDatenbestandStatus.Text = count.ToString() + " Gutschriftsanforderung" + (count == 1 ? "" : "en") + " erstellt";

			count = jbo.GetBelegeMinimal().Count(n => n.Erledigt == false);
			this.txtDatenbestandStatus2.Text = count.ToString() + " Gutschriftsanforderung" + (count == 1 ? "" : "en") + " offen";

			count = jbo.GetBelegeMinimal().Count(n => n.Erledigt == true);
			this.txtDatenbestandStatus3.Text = count.ToString() + " Gutschriftsanforderung" + (count == 1 ? "" : "en") + " abgeschlossen";

			count = jbo.GetBelegeMinimal().Count(n => n.Storniert == true);
			// Unlike the three lines above, the cancelled line stays empty when the count is zero.
			this.txtDatenbestandStatus4.Text = count == 0 ? "" : count.ToString() + " Gutschriftsanforderung" + (count == 1 ? "" : "en") + " storniert";
		}

		void SelectTabAndLoadData(RibbonRadioButton rrb)
		{
			// Only the first entry for the button is used, and an unregistered button does
			// nothing.
			TabZuordnung tup = lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.RRB == rrb);

			if (tup != null)
			{
				tup.TC.SelectedItem = tup.TI;
				// Selects the tab item inside its sub TabControl, then the content page that holds
				// that control, then the ribbon tab.
				tcContent.SelectedItem = tup.TC.Parent; // the page (TabItem) holding the sub-TabControl
				rbnMenu.SelectedItem = tup.RT;

				LoadDataAndFocusTabZuordnung(tup);
			}
		}

		void DoOnlyLoadData(RibbonRadioButton rrb)
		{
			// Same lookup as SelectTabAndLoadData, but it leaves the selected pages unchanged and
			// only loads and focuses.
			TabZuordnung tup = lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.RRB == rrb);

			if (tup != null)
			{
				LoadDataAndFocusTabZuordnung(tup);
			}
		}

		void SelectSubTabAndLoadData(TabItem ti)
		{
			// Handles every entry of the given ribbon tab whose radio button is checked. ToList
			// takes a snapshot, so the loop is unaffected if the list changes while loaders run.
			foreach (TabZuordnung tup in lstRibbonRadioButtonTabItemZuordnung.Where(n => n.RT == ti).ToList())
			{
				if (tup.RRB.IsChecked == true)
				{
					tup.TC.SelectedItem = tup.TI;
					tcContent.SelectedItem = tup.TC.Parent;

					if (tup.LoadData != null)
					{
						tup.LoadData.DynamicInvoke();
					}
					LoadDataAndFocusTabZuordnung(tup);
				}
			}
		}

		void LoadDataAndFocusTabZuordnung(TabZuordnung tup)
		{
			// The loader is called through DynamicInvoke with no arguments, so it must take none.
			if (tup.LoadData != null)
				tup.LoadData.DynamicInvoke();

			FocusTabZuordnung(tup);
		}

		void FocusTabZuordnung(TabZuordnung tup)
		{
			// A first-field selector, called with the entry's Buchungsstatus, takes priority over
			// the remembered-focus object. With neither set, focus is left unchanged.
			if (tup.SelectFirstField != null)
			{
				tup.SelectFirstField(tup.Buchungsstatus);
			}
			else if (tup.FM != null)
			{
				tup.FM.TrySelectLastFocusedWithDelay(this.Dispatcher);
			}
		}

		private void rbGeschaeftsPartnerNeu_Click(object sender, RoutedEventArgs e)
		{
			NewGeschaeftspartner();
		}

		object NewGeschaeftspartner(string SearchText = null, string param2 = null, int which = 0)
		{
			TDialogWindow pw = null;

			// A nonzero which picks the record type directly: 2 company, 3 coupon, 4 user, 5
			// action. With 0 the checked radio button decides. Missing permission returns null
			// before any dialog opens.
			if (which == 2 || (which == 0 && rrbUnternehmen.IsChecked.Value))
			{
				if (PermissionManagerUI.GetPermissionGeschaeftspartnerEdit() == false)
					return null;
				pw = new UnternehmensPflege(SearchText);
			}
			else if (which == 5 || (which == 0 && rrbAktionen.IsChecked.Value))
			{
				if (PermissionManagerUI.GetPermissionAktionenEdit() == false)
					return null;
				pw = new AktionsPflege("");
			}
			else if (which == 3 || (which == 0 && rrbCoupons.IsChecked.Value))
			{
				if (PermissionManagerUI.GetPermissionCouponEdit() == false)
					return null;
				pw = new CouponPflege("");
			}
			else if (which == 4 || (which == 0 && rrbBenutzer.IsChecked.Value))
			{
				// Creating users needs the superuser permission from PermissionManager instead of
				// an edit permission.
				if (PermissionManager.GetPermissionSuperuser() == false)
					return null;
				pw = new BenutzerPflege();
			}
			else
			{
				pw = new TDialogWindow();
			}

			pw.Owner = this;
			pw.ShowDialog();

			// The same conditions are tested again after the dialog to store NewCreated as the
			// typed Created property and reload that list. The as cast yields null if nothing of
			// that type was created. Any case without a match ends in the exception.
			if (which == 2 || (which == 0 && rrbUnternehmen.IsChecked == true))
			{
				mcb.Stammdaten_Unternehmen_Created = pw.NewCreated as Unternehmen;
				mcb.Stammdaten_LoadUnternehmensListe();
			}

			else if (which == 3 || (which == 0 && rrbCoupons.IsChecked.Value))
			{
				mcb.Stammdaten_Coupon_Created = pw.NewCreated as Coupon;
				mcb.Stammdaten_LoadCouponListe();
			}
			else if (which == 4 || (which == 0 && rrbBenutzer.IsChecked.Value))
			{
				mcb.Stammdaten_Benutzer_Created = pw.NewCreated as Benutzer;
				mcb.Stammdaten_LoadBenutzerListe();
			}
			else if (which == 5 || (which == 0 && rrbAktionen.IsChecked.Value))
			{
				mcb.Stammdaten_Aktion_Created = pw.NewCreated as Aktion;
				mcb.Stammdaten_LoadAktionsListe();
			}

			else
				throw new NotImplementedException("rbGeschaeftsPartnerNeu_Click");

			// Returns the object the dialog created, or null if none was created.
			return pw.NewCreated;

		}

		private void rbGeschaeftsPartnerAendern_Click(object sender, RoutedEventArgs e)
		{
			DoEditStammdaten();
		}

		void DoEditStammdaten()
		{
			// Only the checked radio button's kind is edited, after its permission check. If none
			// is checked, nothing happens.
			if (rrbAktionen.IsChecked.Value)
			{
				if (PermissionManagerUI.GetPermissionAktionenEdit() == false)
					return;
				EditAktion();
			}
			else if (rrbUnternehmen.IsChecked.Value)
			{
				if (PermissionManagerUI.GetPermissionGeschaeftspartnerEdit() == false)
					return;
				EditUnternehmen();
			}
			else if (rrbBenutzer.IsChecked.Value)
			{
				if (PermissionManager.GetPermissionSuperuser() == false)
					return;
				EditBenutzer();
			}
			else if (rrbCoupons.IsChecked.Value)
			{
				if (PermissionManagerUI.GetPermissionCouponEdit() == false)
					return;
				EditCoupon();
			}
		}


		void EditUnternehmen()
		{
			// GetObject<Unternehmen> on the selection returning null means there is nothing to
			// edit.
			if (this.listBoxUnternehmen.SelectedItem.GetObject<Unternehmen>() == null)
				return;

			Window w = new UnternehmensPflege(this.listBoxUnternehmen.SelectedItem.GetObject<Unternehmen>());
			w.Owner = this;
			w.ShowDialog();

			mcb.Stammdaten_LoadUnternehmensListe();
		}

		void EditBenutzer()
		{
			Benutzer b = this.listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
			if (b == null)
				return;

			// Deactivated users are refused with an error message and no dialog opens.
			if (b.istDeaktiviert == true)
			{
				TMessageBox.ShowError("Der Benutzer '" +  b.BenutzerName + "' wurde deaktiviert. Die Daten dieses Benutzers können nicht mehr geändert werden.", "Gutschein Clearing");
				return;
			}

			Window w = new BenutzerPflege(this.listBoxBenutzer.SelectedItem.GetObject<Benutzer>());
			w.Owner = this;
			w.ShowDialog();

			mcb.Stammdaten_LoadBenutzerListe();
			// After the user dialog the list is reloaded and all permissions are recomputed.
			PermissionManagerUI.UpdateAllPermissions();
		}

		void EditAktion()
		{
			ShowSelectedAktion(CouponPflege.Status.Bearbeiten);
			mcb.Stammdaten_LoadAktionsListe();
		}

		bool? ShowSelectedAktion(CouponPflege.Status status = CouponPflege.Status.Bearbeiten)
		{
			// Returns null when no action is selected, otherwise the dialog result. The status
			// picks the dialog mode, and reactivation passes Reaktivieren.
			Aktion b = this.listBoxAktionen.SelectedItem.GetObject<Aktion>();
			if (b == null)
				return null;

			Window w = new AktionsPflege(b, status);
			w.Owner = this;
			return w.ShowDialog();

		}

		void EditCoupon()
		{
			ShowSelectedCoupon(CouponPflege.Status.Bearbeiten);
			mcb.Stammdaten_LoadCouponListe();
		}

		bool? ShowSelectedCoupon(CouponPflege.Status status = CouponPflege.Status.Bearbeiten)
		{
			Coupon b = this.listBoxCoupon.SelectedItem.GetObject<Coupon>();
			if (b == null)
				return null;

			// The last argument is 0 when the coupon-data tab of the detail view is selected and 1
			// otherwise.
			Window w = new CouponPflege(b, status, detailsCoupon.tabCoupondaten.IsSelected ? 0 : 1);
			w.Owner = this;
			return w.ShowDialog();
		}

		private void rbGeschaeftsPartnerLoeschen_Click(object sender, RoutedEventArgs e)
		{
			// Dispatches deletion by the checked radio button and throws when none of the four is
			// checked.
			if (rrbAktionen.IsChecked.Value)
			{
				DeleteAktion();
			}
			else if (rrbCoupons.IsChecked.Value)
			{
				DeleteCoupon();
			}
			else if (rrbUnternehmen.IsChecked.Value)
			{
				DeleteUnternehmen();
			}
			else if (rrbBenutzer.IsChecked.Value)
			{
				TryDeleteUser();
			}
			else
			{
				throw new NotImplementedException("rbGeschaeftsPartnerLoeschen_Click");
			}
		}

		private void rbGeschaeftsPartnerDeAktivieren_Click(object sender, RoutedEventArgs e)
		{
			Stamm_AktivierenDeaktivieren(true, "rbGeschaeftsPartnerDeAktivieren_Click");
		}

		void Stamm_AktivierenDeaktivieren(bool bDeaktivieren, string method)
		{
			// bDeaktivieren true deactivates and false reactivates. The method name is only used
			// in the exception text when no radio button is checked.
			if (rrbAktionen.IsChecked.Value)
			{
				DeaktiviereAktionZentral(bDeaktivieren);
			}
			else if (rrbCoupons.IsChecked.Value)
			{
				DeaktiviereCouponZentral(bDeaktivieren);
			}
			else if (rrbUnternehmen.IsChecked.Value)
			{
				DeaktiviereUnternehmen(bDeaktivieren);
			}
			else if (rrbBenutzer.IsChecked.Value)
			{
				DeaktiviereBenutzer(bDeaktivieren);
			}
			else
			{
				throw new NotImplementedException(method);
			}
		}

		private void rbGeschaeftsPartnerReAktivieren_Click(object sender, RoutedEventArgs e)
		{
			Stamm_AktivierenDeaktivieren(false, "rbGeschaeftsPartnerReAktivieren_Click");
		}

		void DeaktiviereAktionZentral(bool bDeaktivieren)
		{
			using (CursorManager cm = new CursorManager(this))
			{
				// The CursorManager scope covers the whole operation. The method returns early
				// when nothing is selected or the action already has the requested state.
				Aktion b = this.listBoxAktionen.SelectedItem.GetObject<Aktion>();
				if (b == null)
					return;

				// Schon geändert!?
				if (b.IstDeaktiviertDD == bDeaktivieren)
					return;

				// Normal cursor while the question or dialog is open. ShowWait is set only once
				// the user has confirmed, just before the writes.
				cm.ShowDefault();

				// After the early return, the current flag always differs from the request, so
				// testing the flag picks the same branch as bDeaktivieren would.
				if (b.IstDeaktiviertDD == false)
				{

					if (TMessageBox.Show("Wollen Sie die Aktion '" + b.Bezeichnung + "' inaktiv setzen?" + "\r\n" + "\r\n" + "ACHTUNG: Der Status der Coupons wird hierdurch ebenfalls beeinflusst!", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						cm.ShowWait();

						b.IstDeaktiviertDD = true;

						// Für ZENTRAL-Bearbeitungsstatus die Weitergabe anpassen
						b.ExportStatus = ExportStatusManager.Deaktivieren(b.ExportStatus);

						// The action is saved first. Its coupons are then loaded with EnsureLoad,
						// and each gets the same flag and ExportStatus change and is saved one by
						// one.
						coupbo.UpdateAktion(b);

						b.Coupon.EnsureLoad();
						foreach (Coupon c in b.Coupon)
						{
							c.IstDeaktiviertDD = true;
							// Für ZENTRAL-Bearbeitungsstatus die Weitergabe anpassen
							c.ExportStatus = ExportStatusManager.Deaktivieren(c.ExportStatus);
							coupbo.UpdateCoupon(c);
						}

						// Neuladen der Liste...
						this.mcb.Stammdaten_LoadAktionsListe();
					}

				}
				else
				{
					// Reactivation needs no yes/no question. It goes ahead only when the action
					// dialog in Reaktivieren mode returns true; cancelling or closing the dialog
					// leaves everything unchanged.
					if (ShowSelectedAktion(CouponPflege.Status.Reaktivieren) == true)
					{
						cm.ShowWait();

						b.IstDeaktiviertDD = false;

						// Für ZENTRAL-Bearbeitungsstatus die Weitergabe anpassen
						b.ExportStatus = ExportStatusManager.Aktivieren(b.ExportStatus);

						coupbo.UpdateAktion(b);

						b.Coupon.EnsureLoad();
						foreach (Coupon c in b.Coupon)
						{
							c.IstDeaktiviertDD = false;
							// Für ZENTRAL-Bearbeitungsstatus die Weitergabe anpassen
							c.ExportStatus = ExportStatusManager.Aktivieren(c.ExportStatus);

							coupbo.UpdateCoupon(c);
						}

						// Neuladen der Liste...
						this.mcb.Stammdaten_LoadAktionsListe();
					}
				}
			}
		}

		void DeaktiviereCouponZentral(bool bDeaktivieren)
		{
			using (CursorManager cm = new CursorManager(this))
			{
				// Same flow as DeaktiviereAktionZentral, but only the coupon itself is updated.
				// Nothing is changed when nothing is selected or the coupon already has the
				// requested state.
				Coupon b = this.listBoxCoupon.SelectedItem.GetObject<Coupon>();
				if (b == null)
					return;

				// Schon geändert!?
				if (b.IstDeaktiviertDD == bDeaktivieren)
					return;

				cm.ShowDefault();

				if (b.IstDeaktiviertDD == false)
				{
					if (TMessageBox.Show("Wollen Sie den Coupon '" + b.Bezeichnung + "' inaktiv setzen?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						cm.ShowWait();

						b.IstDeaktiviertDD = true;

						// Für ZENTRAL-Bearbeitungsstatus die Weitergabe anpassen
						b.ExportStatus = ExportStatusManager.Deaktivieren(b.ExportStatus);

						coupbo.UpdateCoupon(b);

						// Neuladen der Liste...
						this.mcb.Stammdaten_LoadCouponListe();
					}

				}
				else
				{

					// Reactivation depends on the coupon dialog in Reaktivieren mode returning
					// true, and only then is the flag cleared and the coupon saved.
					if (ShowSelectedCoupon(CouponPflege.Status.Reaktivieren) == true)
					{
						cm.ShowWait();

						b.IstDeaktiviertDD = false;

						// Für ZENTRAL-Bearbeitungsstatus die Weitergabe anpassen
						b.ExportStatus = ExportStatusManager.Aktivieren(b.ExportStatus);

						coupbo.UpdateCoupon(b);

						// Neuladen der Liste...
						this.mcb.Stammdaten_LoadCouponListe();
					}
				}
			}
		}
	}

}
