/*
 * Drives the main window's master-data screens for campaigns (Aktion), coupons, companies
 * (Unternehmen) and users (Benutzer): it reloads each list, colours its items, wires up search,
 * and restores the selection and scroll position afterwards. Each list reload follows the same
 * path. On the calling thread it records what to reselect, then it builds the item list on a
 * background thread. WPF control access is marshalled back through the window's Dispatcher.
 * Volatile flags stop a second reload of the same list from starting while one is still running.
 * Smaller helpers cover the colour legends, document and print hooks, focus managers and resetting
 * the UI after login.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using SelviLia;
using AIT2CouponingData;
using BLL;
using DAL;

namespace WelneVio
{
    /// <summary>
    /// Works only through the Main window passed to the constructor; every method reads or writes
    /// that window's controls and business objects, so an instance is useless without it.
    /// </summary>
    public class MainCodeBehind
    {
        /// <summary>
        /// The owning window; its Dispatcher is the one all background reloads marshal back to, and
        /// its coupbo, gpbo and bzbo objects supply the list data.
        /// </summary>
        private Main _m;

        /// <summary>
        /// Short aliases for the three Visibility values.
        /// </summary>
        private const Visibility HIDDEN = Visibility.Hidden;
        private const Visibility VISIBLE = Visibility.Visible;
        private const Visibility COLLAPSED = Visibility.Collapsed;

        #region CTOR
        /// <summary>
        /// Keeps the window reference for every later call; nothing is loaded here, so the Init and
        /// Load methods must be called separately.
        /// </summary>
        public MainCodeBehind(Main m)
        {
            _m = m;
        }
        #endregion

        #region Stammdaten
        /// <summary>
        /// When another part of the window sets one of these to a just-created entity, the next
        /// reload of the matching list selects that entity and scrolls it into view, then sets the
        /// field back to null.
        /// </summary>
        internal Unternehmen Stammdaten_Unternehmen_Created;
        internal Benutzer Stammdaten_Benutzer_Created;
        internal Coupon Stammdaten_Coupon_Created;
        internal Aktion Stammdaten_Aktion_Created;

        /// <summary>
        /// Starts the campaign, coupon and company reloads one after another, but each runs on its
        /// own thread, so they proceed concurrently and this returns before any of them finishes;
        /// the user list is not reloaded here.
        /// </summary>
        public void ReloadStammdaten()
        {
            Stammdaten_LoadAktionsListe();
            Stammdaten_LoadCouponListe();
            Stammdaten_LoadUnternehmensListe();
        }

        /// <summary>
        /// Set before the worker thread starts and cleared only at the end of the final UI step, so
        /// overlapping calls are dropped, not queued.
        /// </summary>
        private volatile bool _bCouponListeRefreshing = false;
        /// <summary>
        /// Reloads the coupon list off the UI thread, recolours it by mode, and reselects the
        /// previous or newly created coupon by CouponNr, falling back to a neighbouring coupon.
        /// </summary>
        public void Stammdaten_LoadCouponListe()
        {
            // Runs before the re-entry guard, so the redemption-disabled notice is refreshed on
            // every call, even one that is then skipped.
            _m.txtCouponAusloesungDeaktiviert.Visibility = PermissionManagerUI.GetVB(!Fixwerte.Parameter.ProduktausloesungAktiv);

            // A call arriving while a reload is in progress returns here; changes made in the
            // meantime only show up on a later call.
            if (_bCouponListeRefreshing)
                return;
            _bCouponListeRefreshing = true;
            PermissionManagerUI.SubUpdateCouponReadOnly();

            // A freshly created coupon is scrolled into view; otherwise the saved scroll offset is
            // restored later.
            bool bScrollIntoView = Stammdaten_Coupon_Created != null;
            // The selection target is captured now on the UI thread, before the list is replaced,
            // because the worker thread may not read the control.
            object sel = Stammdaten_Coupon_Created ?? _m.listBoxCoupon.SelectedItem;
            Stammdaten_Coupon_Created = null;
            var currentLB = _m.listBoxCoupon;
            // Picks the item after the current selection, or the one before it if the selection is
            // last. Example: items A, B, C with B selected gives C; with C selected gives B; a
            // single item gives null.
            object selNextOrPrev = null;
            if (Stammdaten_Coupon_Created == null && currentLB.SelectedItem != null)
            {
                int index = currentLB.ListBox.Items.IndexOf(currentLB.SelectedItem);
                if (index != -1)
                {
                    if (index < currentLB.ListBox.Items.Count - 1)
                        selNextOrPrev = currentLB.ListBox.Items[index + 1];
                    else
                    {
                        if (index > 0)
                            selNextOrPrev = currentLB.ListBox.Items[index - 1];
                    }
                }
            }
            // The data query and list building run on this thread; each control access goes
            // through Dispatcher.Invoke because WPF controls belong to the UI thread.
            new System.Threading.Thread((ThreadStart)delegate()
            {
                // The scroll offset is saved and the list disabled before loading, so SetPosition
                // can restore it and the user cannot act on stale items meanwhile.
                _m.Dispatcher.Invoke((Action)(() =>
                {
                    currentLB.SavePosition();
                    currentLB.IsEnabled = false;
                }));

                List<Coupon> CouponFiltered;
                // In central mode every coupon is listed, including deactivated ones; otherwise
                // only coupons with IstDeaktiviertDD false. Both are sorted by campaign name, with
                // an empty string for coupons without a campaign, then by coupon name.
                if (PermissionManagerUI.ZentraleInstanzUndSSU())
                    CouponFiltered = _m.coupbo.GetCoupon().OrderBy(n => n.Aktion != null ? n.Aktion.Bezeichnung : "").ThenBy(n => n.Bezeichnung).ToList();
                else
                    CouponFiltered = _m.coupbo.GetCoupon().Where(n => n.IstDeaktiviertDD == false)
                        .OrderBy(n => n.Aktion != null ? n.Aktion.Bezeichnung : "").ThenBy(n => n.Bezeichnung).ToList(); // Verteilerzentrale muss auch Dinge sehen die für die Apotheken gerade ausgelöst sind
                List<PflegeListBoxItem> lst =
                     ControlHelper.ToPflegeList(CouponFiltered,
                                                  "Aktionsname_Bezeichnung"
                                                , ""
                                                , n => ((Coupon)n).IstDeaktiviertDD
                                                , null
                                                , n => (PermissionManagerUI.ZentraleInstanzUndSSU() ? ((Coupon)n).ExportStatus == (short)ExportStatus.Deaktiviert : !((Coupon)n).IstAktivApo)
                                                , n => ((Coupon)n).ExportStatus == (short)ExportStatus.Abgelaufen || ((Coupon)n).ExportStatus == (short)ExportStatus.AbgelaufenG
                                                );
                // Every item uses SearchCoupon, so typing in the search box also matches PZN,
                // codes and content lines, not only the displayed text.
                lst.ForEach(n => n.SearchFunctionOverride = SearchCoupon);

                // Brushes are assigned on the UI thread because the items become visual content of
                // the list.
                _m.Dispatcher.Invoke((Action)(() =>
                {

                    foreach (PflegeListBoxItem plbi in lst)
                    {
                        Coupon c = plbi.Content as Coupon;
                        // Central mode colours by ExportStatus; otherwise the coupon's own grey
                        // and green checks are tried in that order, and anything else gets the
                        // local brush.
                        if (PermissionManagerUI.ZentraleInstanzUndSSU())
                        {
                            plbi.Background = UIConsts.GetExportStatusBrush(c.ExportStatus);
                        }
                        else
                        {
                            if (c.ShowAsGrau_ApoMode())
                                plbi.Background = UIConsts.BrushGrau;
                            else if (c.ShowAsGruen_ApoMode())
                                plbi.Background = UIConsts.BrushDD;
                            else
                                plbi.Background = UIConsts.BrushLokal;
                        }
                    }

                    // The new list is bound first and the search filter reapplied, and only then
                    // is the selection restored, because SetSelectedItemContentByKey searches the
                    // bound items.
                    currentLB.DataContext = lst;
                    currentLB.SetFilter();
                    currentLB.IsEnabled = true;

                    // The previous selection can be a list item wrapper or a raw Coupon from
                    // Stammdaten_Coupon_Created; both are reduced to CouponNr. A key of 0 means
                    // nothing is reselected.
                    int nr = 0;
                    if (sel is PflegeListBoxItem)
                        nr = (sel as PflegeListBoxItem).GetObject<Coupon>().CouponNr;
                    else if (sel is Coupon)
                        nr = (sel as Coupon).CouponNr;

                    if (nr != 0)
                    {
                        currentLB.SetSelectedItemContentByKey<Coupon, int>(n => n.CouponNr, nr);
                        // If the old coupon is no longer present, for example because it is now
                        // filtered out, the neighbour captured before the reload is tried by its
                        // key instead.
                        if (currentLB.SelectedItem == null)
                        {
                            if (selNextOrPrev is PflegeListBoxItem)
                                nr = (selNextOrPrev as PflegeListBoxItem).GetObject<Coupon>().CouponNr;
                            else if (selNextOrPrev is Coupon)
                                nr = (selNextOrPrev as Coupon).CouponNr;
                            currentLB.SetSelectedItemContentByKey<Coupon, int>(n => n.CouponNr, nr);
                        }
                    }

                    currentLB.SetFocusToTextBox();
                    // UpdateLayout is run before ScrollIntoView so the new items are measured and
                    // the created entry can be located.
                    if (bScrollIntoView)
                    {
                        currentLB.UpdateLayout();
                        currentLB.ListBox.ScrollIntoView(currentLB.SelectedItem);
                    }
                    else
                        currentLB.SetPosition();
                    currentLB.SetFocusToTextBox();
                    PermissionManagerUI.SubUpdateCouponReadOnly();
                    // Cleared last, inside the UI step, so a new reload can start only after the
                    // list has been fully rebuilt and reselected.
                    _bCouponListeRefreshing = false;
                }));
            }).Start2("Stammdaten_LoadCouponListe");
        }

        private volatile bool _bAktionsListeRefreshing = false;
        /// <summary>
        /// Same reload, colouring and reselection flow as the coupon list, keyed by AktionNr and
        /// sorted by Bezeichnung only.
        /// </summary>
        public void Stammdaten_LoadAktionsListe()
        {
            if (_bAktionsListeRefreshing)
                return;
            _bAktionsListeRefreshing = true;
            PermissionManagerUI.SubUpdateAktionReadOnly();

            // A newly created campaign wins over the current selection and triggers
            // scroll-into-view instead of restoring the saved offset.
            bool bScrollIntoView = Stammdaten_Aktion_Created != null;
            object sel = Stammdaten_Aktion_Created ?? _m.listBoxAktionen.SelectedItem;
            Stammdaten_Aktion_Created = null;
            var currentLB = _m.listBoxAktionen;
            object selNextOrPrev = null;
            if (Stammdaten_Aktion_Created == null && currentLB.SelectedItem != null)
            {
                int index = currentLB.ListBox.Items.IndexOf(currentLB.SelectedItem);
                if (index != -1)
                {
                    if (index < currentLB.ListBox.Items.Count - 1)
                        selNextOrPrev = currentLB.ListBox.Items[index + 1];
                    else
                    {
                        if (index > 0)
                            selNextOrPrev = currentLB.ListBox.Items[index - 1];
                    }
                }
            }

            new System.Threading.Thread((ThreadStart)delegate()
            {
                _m.Dispatcher.Invoke((Action)(() =>
                {
                    currentLB.SavePosition();
                    currentLB.IsEnabled = false;
                }));

                List<Aktion> AktionFiltered;
                if (PermissionManagerUI.ZentraleInstanzUndSSU())
                    AktionFiltered = _m.coupbo.GetAktionen().OrderBy(n => n.Bezeichnung).ToList();
                else
                    AktionFiltered = _m.coupbo.GetAktionen().Where(n => n.IstDeaktiviertDD == false)
                        .OrderBy(n => n.Bezeichnung).ToList(); // Verteilerzentrale muss auch Dinge sehen die für die Apotheken gerade ausgelöst sind

                List<PflegeListBoxItem> lst =
                     ControlHelper.ToPflegeList(AktionFiltered
                                                , "Bezeichnung"
                                                , ""
                                                , n => ((Aktion)n).IstDeaktiviertDD
                                                , null
                                                , n => (PermissionManagerUI.ZentraleInstanzUndSSU() ? ((Aktion)n).ExportStatus == (short)ExportStatus.Deaktiviert : !((Aktion)n).IstAktivApo)
                                                , n => ((Aktion)n).ExportStatus == (short)ExportStatus.Abgelaufen || ((Aktion)n).ExportStatus == (short)ExportStatus.AbgelaufenG
                                                );
                lst.ForEach(n => n.SearchFunctionOverride = SearchAktion);

                // Central mode colours by ExportStatus; the pharmacy mode uses the campaign's grey
                // and green checks, else the local brush.
                _m.Dispatcher.Invoke((Action)(() =>
                {

                    foreach (PflegeListBoxItem plbi in lst)
                    {
                        Aktion c = plbi.Content as Aktion;
                        if (PermissionManagerUI.ZentraleInstanzUndSSU())
                        {
                            plbi.Background = UIConsts.GetExportStatusBrush(c.ExportStatus);
                        }
                        else
                        {
                            if (c.ShowAsGrau_ApoMode())
                                plbi.Background = UIConsts.BrushGrau;
                            else if (c.ShowAsGruen_ApoMode())
                                plbi.Background = UIConsts.BrushDD;
                            else
                                plbi.Background = UIConsts.BrushLokal;
                        }
                    }

                    currentLB.DataContext = lst;
                    currentLB.SetFilter();
                    currentLB.IsEnabled = true;

                    // Reselects by AktionNr; if that campaign is gone, falls back to the neighbour
                    // captured before the reload.
                    int nr = 0;
                    if (sel is PflegeListBoxItem)
                        nr = (sel as PflegeListBoxItem).GetObject<Aktion>().AktionNr;
                    else if (sel is Aktion)
                        nr = (sel as Aktion).AktionNr;

                    if (nr != 0)
                    {
                        currentLB.SetSelectedItemContentByKey<Aktion, int>(n => n.AktionNr, nr);
                        if (currentLB.SelectedItem == null)
                        {
                            if (selNextOrPrev is PflegeListBoxItem)
                                nr = (selNextOrPrev as PflegeListBoxItem).GetObject<Aktion>().AktionNr;
                            else if (selNextOrPrev is Aktion)
                                nr = (selNextOrPrev as Aktion).AktionNr;
                            currentLB.SetSelectedItemContentByKey<Aktion, int>(n => n.AktionNr, nr);
                        }
                    }

                    currentLB.SetFocusToTextBox();
                    if (bScrollIntoView)
                    {
                        currentLB.UpdateLayout();
                        currentLB.ListBox.ScrollIntoView(currentLB.SelectedItem);
                    }
                    else
                        currentLB.SetPosition();
                    currentLB.SetFocusToTextBox();
                    PermissionManagerUI.SubUpdateAktionReadOnly();
                    _bAktionsListeRefreshing = false;
                }));
            }).Start2("Stammdaten_LoadAktionsListe");
        }
        /// <summary>
        /// The legend swatches use the same brushes as the list items, so each label matches the
        /// colour it explains.
        /// </summary>
        public void ColorLegendJournal()
        {
            _m.txtLegendeJournalInBearbeitung.Background = UIConsts.BrushLokal;
            _m.txtLegendeJournalErledigt.Background = UIConsts.BrushDD;
        }
        /// <summary>
        /// Fills both campaign legends, then shows the central legend or the pharmacy legend
        /// according to the mode flag and its negation.
        /// </summary>
        public void ColorLegendAktion()
        {
            _m.txtLegendAktionProduktausloesungaktiv.Background = UIConsts.BrushDD;
            _m.txtLegendAktionDeaktiviert.Background = UIConsts.BrushGrau;
            _m.txtLegendAktionProduktausloesungInaktiv.Background = UIConsts.BrushLokal;
            _m.txtLegendAktionGeaendert.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Geaendert);
            _m.txtLegendAktionOnline.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Online);
            _m.txtLegendAktionAbgelaufen.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Abgelaufen);
            _m.txtLegendAktionDeaktiviert2.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Deaktiviert);
            
            // Only one of the two legend grids is visible at a time; each is passed one side of
            // the same mode check.
            _m.gridAktionLegendeZentral.Visibility = PermissionManagerUI.GetVB(PermissionManagerUI.ZentraleInstanzUndSSU());
            _m.gridAktionLegendeApotheke.Visibility = PermissionManagerUI.GetVB(!PermissionManagerUI.ZentraleInstanzUndSSU());
        }
        public void ColorLegendCoupon()
        {
            _m.txtLegendCouponProduktausloesungaktiv.Background = UIConsts.BrushDD;
            _m.txtLegendCouponDeaktiviert.Background = UIConsts.BrushGrau;
            _m.txtLegendCouponProduktausloesungInaktiv.Background = UIConsts.BrushLokal;
            _m.txtLegendCouponGeaendert.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Geaendert);
            _m.txtLegendCouponOnline.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Online);
            _m.txtLegendCouponAbgelaufen.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Abgelaufen);
            _m.txtLegendCouponDeaktiviert2.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Deaktiviert);

            _m.gridCouponLegendeZentral.Visibility = PermissionManagerUI.GetVB(PermissionManagerUI.ZentraleInstanzUndSSU());
            _m.gridCouponLegendeApotheke.Visibility = PermissionManagerUI.GetVB(!PermissionManagerUI.ZentraleInstanzUndSSU());
        }

        /// <summary>
        /// Re-entry guard for the company list, cleared at the end of its final UI step.
        /// </summary>
        private volatile bool _bUnternehmensListeRefreshing = false;
        /// <summary>
        /// Reloads the company list; unlike the coupon and campaign lists, it reselects through
        /// TrySelect with an EntityKey or list item, not through a numeric key.
        /// </summary>
        public void Stammdaten_LoadUnternehmensListe()
        {
            if (_bUnternehmensListeRefreshing)
                return;
            _bUnternehmensListeRefreshing = true;

            bool bScrollIntoView = Stammdaten_Unternehmen_Created != null;

            // A saved company contributes its EntityKey; a company without a key falls back to the
            // current selection.
            object sel = IfEntityKeyNotNullOrElse(Stammdaten_Unternehmen_Created, _m.listBoxUnternehmen.SelectedItem);
            Stammdaten_Unternehmen_Created = null;
            var currentLB = _m.listBoxUnternehmen;
            object selNextOrPrev = null;
            if (Stammdaten_Unternehmen_Created == null && currentLB.SelectedItem != null)
            {
                int index = currentLB.ListBox.Items.IndexOf(currentLB.SelectedItem);
                if (index != -1)
                {
                    if (index < currentLB.ListBox.Items.Count - 1)
                        selNextOrPrev = currentLB.ListBox.Items[index + 1];
                    else
                    {
                        if (index > 0)
                            selNextOrPrev = currentLB.ListBox.Items[index - 1];
                    }
                }
            }

            new System.Threading.Thread((ThreadStart)delegate()
            {
                _m.Dispatcher.Invoke((Action)(() =>
                {
                    currentLB.SavePosition();
                    currentLB.IsEnabled = false;

                    // Only central mode shows the checkbox text for including deactivated
                    // companies; the pharmacy mode clears it.
                    if (PermissionManagerUI.ZentraleInstanzUndSSU())
                        currentLB.CheckBox1Text = "deaktivierte anzeigen";
                    else
                        currentLB.CheckBox1Text = null;
                }));

                List<PflegeListBoxItem> lst = null;

                // Central mode lists every company with deactivation predicates; the pharmacy mode
                // first drops deactivated companies and passes no predicates.
                if (PermissionManagerUI.ZentraleInstanzUndSSU())
                    lst = ControlHelper.ToPflegeList(_m.gpbo.UnternehmenNormalSortiert
                                                , "Bezeichnung"
                                                , null
                                                , n => ((Unternehmen)n).istDeaktiviert
                                                , null
                                                , n => ((Unternehmen)n).istDeaktiviert
                                                );
                else
                    lst = ControlHelper.ToPflegeList(
                        _m.gpbo.UnternehmenNormalSortiert.Where(n => n.istDeaktiviert == false).ToList()
                                                , "Bezeichnung"
                                                , null
                                                , null
                                                , null
                                                , null
                                                );

                // Search uses SearchUnternehmen, which also matches the wholesale identifier and
                // remark.
                lst.ForEach(n => n.SearchFunctionOverride = SearchUnternehmen);

                _m.Dispatcher.Invoke((Action)(() =>
                {
                    foreach (PflegeListBoxItem plbi in lst)
                    {
                        Unternehmen c = plbi.Content as Unternehmen;
                        // Companies are always coloured by ExportStatus, whatever the mode.
                        plbi.Background = UIConsts.GetExportStatusBrush(c.ExportStatus);
                    }

                    currentLB.DataContext = lst;
                    currentLB.SetFilter();
                    currentLB.IsEnabled = true;

                    // Tries the old or created entry first, then the neighbour if nothing ended up
                    // selected.
                    currentLB.TrySelect(sel);

                    if (currentLB.SelectedItem == null)
                        currentLB.TrySelect(selNextOrPrev);

                    currentLB.SetFocusToTextBox();
                    if (bScrollIntoView)
                    {
                        currentLB.UpdateLayout();
                        currentLB.ListBox.ScrollIntoView(currentLB.SelectedItem);
                    }
                    else
                        currentLB.SetPosition();
                    currentLB.SetFocusToTextBox();
                    PermissionManagerUI.SubUpdateUnternehmenReadOnly();
                    _bUnternehmensListeRefreshing = false;
                }));
            }).Start2("Stammdaten_LoadUnternehmensListe");
        }
        /// <summary>
        /// Both the online and active swatches use the Online status brush.
        /// </summary>
        public void ColorLegendUnternehmen()
        {
            _m.txtLegendUnternehmenOnline.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Online);
            _m.txtLegendUnternehmenGeaendert.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Geaendert);
            _m.txtLegendUnternehmenDeaktiviert.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Deaktiviert);
            _m.txtLegendUnternehmenAktiv.Background = UIConsts.GetExportStatusBrush((short)ExportStatus.Online);

            _m.gridUnternehmenLegendeZentral.Visibility = PermissionManagerUI.GetVB(PermissionManagerUI.ZentraleInstanzUndSSU());
            _m.gridUnternehmenLegendeApotheke.Visibility = PermissionManagerUI.GetVB(!PermissionManagerUI.ZentraleInstanzUndSSU());
        }
        /// <summary>
        /// Matches the grey and green brushes used for deactivated and active users in the user
        /// list.
        /// </summary>
        public void ColorLegendBenutzer()
        {
            _m.txtLegendBenutzerAktiv.Background = UIConsts.BrushDD;
            _m.txtLegendBenutzerDeaktiviert.Background = UIConsts.BrushGrau;
        }
        /// <summary>
        /// Search callback for campaign items. It returns EXACT_MATCH_RANGESTART when the displayed
        /// text starts with the search, 0 when it merely contains it, 10000 when the word-by-word
        /// check passes, else NO_MATCH.
        /// </summary>
        public int SearchAktion(object obj, string DisplayMember, string search)
        {
            Aktion a = obj as Aktion;
            if (a == null)
                return PflegeListBoxItem.NO_MATCH;

            // Lower-cases the search once so every later comparison against lower-cased text
            // ignores case.
            search = search.ToLower();

            // Prefix matches are checked before substring matches, so a prefix hit always gets the
            // higher tier.
            if (DisplayMember.ToLower().StartsWith(search))
                return PflegeListBoxItem.EXACT_MATCH_RANGESTART;
            if (DisplayMember.ToLower() == search)
                return PflegeListBoxItem.EXACT_MATCH_RANGESTART;
            if (DisplayMember.ToLower().Contains(search))
                return 0;

            // Splits on spaces and drops empty parts. Example: "vit  c" gives ["vit", "c"], whose
            // parts may each be found in a different field.
            var searchParts = search.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            // Each field is checked against every search part and ContainsAll decides from these
            // results; this lets a query match across name, description and handler together.
            if (DataHelper.ContainsAll(search.Trim(),
                DataHelper.ContainsI(a.Bezeichnung, searchParts),
                DataHelper.ContainsI(a.Beschreibung, searchParts),
                DataHelper.ContainsI(a.Abwickler.Bezeichnung, searchParts),
                DataHelper.ContainsI(DisplayMember.ToLower(), searchParts)
            ))
            {
                // Word-by-word matches share a single fixed value, so they are not ranked against
                // each other.
                return 10000;
            }

            return PflegeListBoxItem.NO_MATCH;
        }
        /// <summary>
        /// Search callback for coupon items, with the same tiers as SearchAktion plus a PZN match
        /// and many more fields in the word-by-word check.
        /// </summary>
        public int SearchCoupon(object obj, string DisplayMember, string search)
        {
            Coupon c = obj as Coupon;
            if (c == null)
                return PflegeListBoxItem.NO_MATCH;

            search = search.ToLower();

            if (DisplayMember.ToLower().StartsWith(search))
                return PflegeListBoxItem.EXACT_MATCH_RANGESTART;
            if (DisplayMember.ToLower() == search)
                return PflegeListBoxItem.EXACT_MATCH_RANGESTART;
            if (DisplayMember.ToLower().Contains(search))
                return 0;
            // PZN is compared with the already lower-cased search text, exactly and after the
            // display-text checks.
            if (c.PZN == search)
                return PflegeListBoxItem.EXACT_MATCH_RANGESTART;

            var searchParts = search.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (DataHelper.ContainsAll(search.Trim(),
                DataHelper.ContainsI(c.Bezeichnung, searchParts),
                DataHelper.ContainsI(c.Bewerben, searchParts),
                DataHelper.ContainsI(c.Bemerkung, searchParts),
                DataHelper.ContainsI(c.Initiator.Bezeichnung, searchParts),
                DataHelper.ContainsI(c.Abwickler.Bezeichnung, searchParts),
                c.CouponInhalt.Select(i => DataHelper.ContainsI(i.Bezeichnung, searchParts)).Aggregate(new bool[searchParts.Length], DataHelper.OrArray),
                c.CouponCode.Select(i => DataHelper.EqualsInvariantI(i.Code, searchParts)).Aggregate(new bool[searchParts.Length], DataHelper.OrArray),
                DataHelper.ContainsI(c.BonusBezeichnung, searchParts),
                DataHelper.ContainsI(c.BeigabeBezeichnung, searchParts),
                DataHelper.ContainsI(DisplayMember.ToLower(), searchParts)
            ))
            {
                return 10000;
            }

            return PflegeListBoxItem.NO_MATCH;
        }
        /// <summary>
        /// Search callback for users; there is no prefix tier, only equality, substring, then
        /// word-by-word over the name fields.
        /// </summary>
        public int SearchBenutzer(object obj, string DisplayMember, string search)
        {
            Benutzer b = obj as Benutzer;
            if (b == null)
                return PflegeListBoxItem.NO_MATCH;

            search = search.ToLower();

            // An exact match of the displayed text gets the top tier; a substring match gets 0.
            if (DisplayMember.ToLower() == search)
                return PflegeListBoxItem.EXACT_MATCH_RANGESTART;
            if (DisplayMember.ToLower().Contains(search))
                return 0;

            var searchParts = search.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (DataHelper.ContainsAll(search.Trim(),
                DataHelper.ContainsI(DisplayMember.ToLower(), searchParts),
                DataHelper.ContainsI(b.BenutzerName, searchParts),
                DataHelper.ContainsI(b.Titel, searchParts),
                DataHelper.ContainsI(b.Vorname, searchParts),
                DataHelper.ContainsI(b.Nachname, searchParts)
            ))
            {
                return 10000;
            }

            return PflegeListBoxItem.NO_MATCH;

        }
        /// <summary>
        /// Search callback for companies; same tiers as SearchBenutzer. A null remark is replaced
        /// by an empty string before checking.
        /// </summary>
        public int SearchUnternehmen(object obj, string DisplayMember, string search)
        {
            Unternehmen u = obj as Unternehmen;
            if (u == null)
                return PflegeListBoxItem.NO_MATCH;

            search = search.ToLower();

            if (DisplayMember.ToLower() == search)
                return PflegeListBoxItem.EXACT_MATCH_RANGESTART;
            if (DisplayMember.ToLower().Contains(search))
                return 0;

            var searchParts = search.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (DataHelper.ContainsAll(search.Trim(),
                DataHelper.ContainsI(DisplayMember.ToLower(), searchParts),
                DataHelper.ContainsI(u.Bezeichnung, searchParts),
                DataHelper.ContainsI(u.Grosshandelskennung, searchParts),
                DataHelper.ContainsI(u.Bemerkung ?? "", searchParts)
            ))
            {
                return 10000;
            }

            return PflegeListBoxItem.NO_MATCH;
        }

        /// <summary>
        /// Re-entry guard for the user list, cleared at the end of its last UI step.
        /// </summary>
        private volatile bool _bBenutzerListeRefreshing = false;
        /// <summary>
        /// Reloads the user list, hiding any user named "superuser" in any letter case, colours
        /// deactivated users grey and others green, then reselects.
        /// </summary>
        public void Stammdaten_LoadBenutzerListe()
        {
            if (_bBenutzerListeRefreshing)
                return;
            _bBenutzerListeRefreshing = true;

            // Unlike the other lists, the created-user field is cleared only after the neighbour
            // is computed, just before the thread starts.
            bool bScrollIntoView = Stammdaten_Benutzer_Created != null;

            object sel = IfEntityKeyNotNullOrElse(Stammdaten_Benutzer_Created, _m.listBoxBenutzer.SelectedItem);
            var currentLB = _m.listBoxBenutzer;
            object selNextOrPrev = null;
            if (Stammdaten_Benutzer_Created == null && currentLB.SelectedItem != null)
            {
                int index = currentLB.ListBox.Items.IndexOf(currentLB.SelectedItem);
                if (index != -1)
                {
                    if (index < currentLB.ListBox.Items.Count - 1)
                        selNextOrPrev = currentLB.ListBox.Items[index + 1];
                    else
                    {
                        if (index > 0)
                            selNextOrPrev = currentLB.ListBox.Items[index - 1];
                    }
                }
            }
            Stammdaten_Benutzer_Created = null;
            new System.Threading.Thread((ThreadStart)delegate()
            {
                _m.Dispatcher.Invoke((Action)(() =>
                {
                    // The offset is saved only if the list is still enabled, so a list that is
                    // already disabled keeps its earlier saved position.
                    if (currentLB.IsEnabled)
                    {
                        currentLB.SavePosition();
                        currentLB.IsEnabled = false;
                    }
                }));

                // Users are shown as "Titel Nachname BenutzerName"; the superuser filter uses
                // ToLower, so any letter case is excluded.
                List<PflegeListBoxItem> lst = ControlHelper.ToPflegeList(_m.bzbo.BenutzerAlphabetischEinsortiert.Where(n => n.BenutzerName.ToLower() != "superuser").ToList()
                                                , "Titel Nachname BenutzerName"
                                                , null
                                                , n => ((Benutzer)n).istDeaktiviert
                                                , null
                                                , n => ((Benutzer)n).istDeaktiviert
                                                );

                lst.ForEach(n => n.SearchFunctionOverride = SearchBenutzer);

                // Colouring and binding run in two separate Dispatcher calls; the items are
                // coloured before they are bound.
                _m.Dispatcher.Invoke((Action)(() =>
                {
                    foreach (PflegeListBoxItem plbi in lst)
                    {
                        if ((plbi.Content as Benutzer).istDeaktiviert)
                            plbi.Background = UIConsts.BrushGrau;
                        else
                            plbi.Background = UIConsts.BrushDD;
                    }
                }));

                // Binds, refilters, reselects the previous or neighbouring user, then restores
                // focus and scroll.
                _m.Dispatcher.Invoke((Action)(() =>
                {
                    currentLB.DataContext = lst;
                    currentLB.SetFilter();
                    currentLB.IsEnabled = true;

                    currentLB.TrySelect(sel);

                    if (currentLB.SelectedItem == null)
                        currentLB.TrySelect(selNextOrPrev);

                    currentLB.SetFocusToTextBox();
                    if (bScrollIntoView)
                    {
                        currentLB.UpdateLayout();
                        currentLB.ListBox.ScrollIntoView(currentLB.SelectedItem);
                    }
                    else
                        currentLB.SetPosition();
                    currentLB.SetFocusToTextBox();
                    PermissionManagerUI.SubUpdateBenutzerReadOnly();
                    _bBenutzerListeRefreshing = false;
                }));
            }).Start2("Stammdaten_LoadBenutzerListe");
        }
        /// <summary>
        /// Reduces an entity to its EntityKey so TrySelect can find the matching item in a reloaded
        /// list where the object instances differ.
        /// </summary>
        private object IfEntityKeyNotNullOrElse(EntityObject entity, object oElse)
        {
            // A null entity, or one without a key yet, returns the fallback, usually the current
            // selection.
            if (entity != null && entity.EntityKey != null)
                return entity.EntityKey;
            return oElse;
        }
        #endregion

        #region Dokumente
        /// <summary>
        /// A document can be marked valid again only if it is attached scan data whose database
        /// document is flagged deleted; any other object or a missing DBDokument gives false.
        /// </summary>
        private bool GetCanMakeGueltig(object o)
        {
            AIT2CouponingData.ScanDataAttached sda = o as AIT2CouponingData.ScanDataAttached;
            if (sda != null)
            {
                if (sda.DBDokument == null)
                    return false;
                return sda.DBDokument.IstGeloescht == true;
            }
            return false;
        }
        /// <summary>
        /// The reverse check: only a scan whose database document is not flagged deleted can be
        /// marked invalid.
        /// </summary>
        private bool GetCanMakeUngueltig(object o)
        {
            AIT2CouponingData.ScanDataAttached sda = o as AIT2CouponingData.ScanDataAttached;
            if (sda != null)
            {
                if (sda.DBDokument == null)
                    return false;
                return sda.DBDokument.IstGeloescht == false;
            }
            return false;
        }

        /// <summary>
        /// Any attached scan except type "XPS" can be rotated; non-scan objects cannot.
        /// </summary>
        private bool GetCanRotate(object o)
        {
            AIT2CouponingData.ScanDataAttached sda = o as AIT2CouponingData.ScanDataAttached;
            if (sda != null)
                return sda.Typ != "XPS";
            return false;
        }

        /// <summary>
        /// Hooks the document viewer's printer lookup to GetDefaultPrinterName, so printing from
        /// the viewer uses the configured printer when one is set.
        /// </summary>
        public void DokumentQueues_Init()
        {
            _m.docViewer.GetDefaultPrinterName = GetDefaultPrinterName;
        }
        #region Drucken
        /// <summary>
        /// Shows the printing status window non-modally, centred on the given owner, so the caller
        /// continues while it is open.
        /// </summary>
        private void ShowWirdGedruckt(Window owner)
        {
            Window wGedruckt = new WelneVio.Dialoge.StatusWirdGedruckt();
            wGedruckt.Owner = owner;
            wGedruckt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wGedruckt.Show();
        }
        /// <summary>
        /// The configured default printer wins; if it is null or empty, the system choice from
        /// DruckerAuswahl is used.
        /// </summary>
        public static string GetDefaultPrinterName()
        {
            if (!string.IsNullOrEmpty(ConfigStore.DefaultPrinter))
                return ConfigStore.DefaultPrinter;
            return DruckerAuswahl.GetDefaultPrinter();
        }
        #endregion
        #endregion

        #region Style
        /// <summary>
        /// Hides the field descriptions in the user and company detail panels.
        /// </summary>
        internal void InitStyle()
        {
            _m.detailsBenutzer.HideDescriptions();
            _m.detailsUnternehmen.HideDescriptions();
        }
        #endregion

        #region Init Bereich
        public void Init()
        {
        }
        /// <summary>
        /// Replaces the window's booking status info with a fresh instance, so any earlier state
        /// held there is dropped.
        /// </summary>
        internal void InitBuchungsstatussystem()
        {
            _m._BuchungsstatusInfo = new BuchungsstatusInfo();
        }
        #endregion

        #region Focus Bereich
        /// <summary>
        /// Select-all-on-focus handler; the sender must be a TextBox, since the cast result is used
        /// without a null check.
        /// </summary>
        private void n_GotFocusSelectAll(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Restores focus inside a booking status area; nothing happens if the status or its focus
        /// manager is null.
        /// </summary>
        private void SelectFirst(Buchungsstatus bs)
        {
            if (bs != null && bs.Focusmanager != null)
            {
                new System.Threading.Thread((ThreadStart)delegate()
                {
                    // The pause runs on a worker thread, so the UI thread is not blocked while
                    // waiting.
                    System.Threading.Thread.Sleep(250);

                    _m.Dispatcher.Invoke((Action)(() =>
                    {
                        // Returns to the last focused control if possible, else moves to the first
                        // control of that focus group.
                        if (!bs.Focusmanager.TrySelectLastFocused())
                            bs.Focusmanager.SelectFirst();
                    }));
                }).Start2("SelectFirst");
            }
        }
        #endregion



        /// <summary>
        /// Clears per-user view state after a login: protocol and journal views, journal load
        /// markers, list checkboxes, search boxes and filters, then the selected tabs.
        /// </summary>
        internal void ResetUIAfterLogin()
        {
            _m.SetJournalRibbonIsEnabledStates();

            // ItemsSource is detached before grouping, filters and columns are reset, so the reset
            // does not work on stale data; the same order is used for the journal below.
            _m.lvProtokoll.ItemsSource = null;
            _m.lvProtokoll.ClearGroup();
            _m.lvProtokoll.SetFilterString("");
            _m.lvProtokoll.ClearFilterString();
            _m.lvProtokoll.ResetColumnsToDefaults();

            _m.lvJournal.ItemsSource = null;
            _m.lvJournal.ClearGroup();
            _m.lvJournal.SetFilterString("");
            _m.lvJournal.ClearFilterString();
            _m.lvJournal.ResetColumnsToDefaults();

            // The journal year and status markers are reset before LoadJournalListView, so the
            // reload starts from an empty state.
            _m._JournalJahrCS = "";
            _m._JournalStatusUpdateCS = 0;
            _m._JournalJahr = 0;
            _m.LoadJournalListView(false);

            // Checkboxes and search text are cleared before SetFilter, so the filter is rebuilt
            // from the cleared inputs.
            _m.listBoxCoupon.ResetAllCheckBoxes();
            _m.listBoxUnternehmen.ResetAllCheckBoxes();
            _m.listBoxBenutzer.ResetAllCheckBoxes();

            _m.listBoxCoupon.ClearSearchBox();
            _m.listBoxUnternehmen.ClearSearchBox();
            _m.listBoxBenutzer.ClearSearchBox();

            _m.listBoxCoupon.SetFilter();
            _m.listBoxUnternehmen.SetFilter();
            _m.listBoxBenutzer.SetFilter();

            // Superusers additionally get the data-stock tab and ribbon button; the journal tab
            // item is set selected last.
            _m.tiAktion.IsSelected = true;
            _m.rrbAktionen.IsChecked = true;
            if (PermissionManager.GetPermissionSuperuser())
            {
                _m.tiDatenbestand.IsSelected = true;
                _m.rrbDatenbestand.IsChecked = true;
            }
            _m.tiJournal.IsSelected = true;
        }


        #region Focushandling über ESC
        /// <summary>
        /// Builds the focus groups used for keyboard focus handling: login, reorganisation,
        /// journal, the two protocol groups and data stock; each gets the main window and its
        /// controls in focus order.
        /// </summary>
        internal void InitFocusSystem()
        {
            // The login group is held only in this local variable, unlike the others, which are
            // stored in fields.
            QUAVABEXFocusManager fm = QUAVABEXFocusManager.CreateManager(true);
            fm.MainWindow = _m;
            fm.Add(_m.txtBenutzer);
            fm.Add(_m.txtPasswort);
            fm.Add(_m.btnAnmelden);

            // The order of the Add calls sets the focus order within the group.
            _fmReorganisation = QUAVABEXFocusManager.CreateManager(true);
            _fmReorganisation.MainWindow = _m;
            _fmReorganisation.Add(_m.txtReorganisatonsDatum);
            _fmReorganisation.Add(_m.cboReorganisation);
            _fmReorganisation.Add(_m.txtReorgEmpfehlung);
            _fmReorganisation.Add(_m.txtReorgStatus);
            _fmReorganisation.Add(_m.txtReorganisatonsDatum);
            _fmReorganisation.Add(_m.btnReorganisationOK);
            _fmReorganisation.Add(_m.btnReorganisationAbbrechen);

            // Single-control groups put focus straight into the journal or protocol list view.
            _fmJournal = QUAVABEXFocusManager.CreateManager(true);
            _fmJournal.MainWindow = _m;
            _fmJournal.Add(_m.lvJournal);

            _fmProtokoll = QUAVABEXFocusManager.CreateManager(true);
            _fmProtokoll.MainWindow = _m;
            _fmProtokoll.Add(_m.txtProtokollAnzahl);
            _fmProtokoll.Add(_m.txtProtokollAb);
            _fmProtokoll.Add(_m.cmdProtokollAktualisieren);

            _fmProtokoll2 = QUAVABEXFocusManager.CreateManager(true);
            _fmProtokoll2.MainWindow = _m;
            _fmProtokoll2.Add(_m.lvProtokoll);

            _fmDatenbestand = QUAVABEXFocusManager.CreateManager(true);
            _fmDatenbestand.MainWindow = _m;
            _fmDatenbestand.Add(_m.btnDatenLoeschen);

            // Links the data-stock and log tabs to their focus groups (their entries were made
            // before the managers existed). FirstOrDefault returns null if the tab has no entry in
            // the list, and setting FM on null throws.
            _m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == _m.tiDatenbestand).FM = _fmDatenbestand;
            _m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == _m.tiProtokoll).FM = _fmProtokoll;
        }

        /// <summary>
        /// Focus groups shared with the rest of the window; each is null until InitFocusSystem
        /// assigns it.
        /// </summary>
        internal QUAVABEXFocusManager _fmListen = null;
        internal QUAVABEXFocusManager _fmReorganisation = null;
        internal QUAVABEXFocusManager _fmJournal = null;
        internal QUAVABEXFocusManager _fmProtokoll = null;
        internal QUAVABEXFocusManager _fmProtokoll2 = null;
        internal QUAVABEXFocusManager _fmAbschlussverwaltung = null;
        internal QUAVABEXFocusManager _fmDatenbestand = null;
        #endregion


        /// <summary>
        /// List of focus managers kept on this instance, empty when created.
        /// </summary>
        internal List<QUAVABEXFocusManager> lstFocusManager = new List<QUAVABEXFocusManager>();


        #region ListBoxItem4BrushStyle
        /// <summary>
        /// Public background brushes, one set created per instance.
        /// </summary>
        public Brush SM_BG_GRUEN = new SolidColorBrush(Color.FromRgb(0xd7, 0xff, 0xc5));
        public Brush SM_BG_WEISS = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
        public Brush SM_BG_GRAU = new SolidColorBrush(Color.FromRgb(0xef, 0xef, 0xef));
        public Brush SM_BG_ROT = new SolidColorBrush(Color.FromRgb(0xfe, 0xe2, 0xe2));
        public Brush SM_BG_KEINE = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
        /// <summary>
        /// Lock object, held as a field on this instance.
        /// </summary>
        private object lck_FLSuchtmittelListeFirst = new object();
        
        #endregion


    }
} 
