/*
 * Routes Ctrl keyboard shortcuts to the document viewer that GetListenViewer returns, and drives
 * the right-click context menus of the Aktionen, Coupon, Unternehmen and Benutzer list boxes. Each
 * list box's PreviewMouseRightButtonDown handler walks up the visual tree from the clicked element
 * to the enclosing ListBoxItem and stores it, or null, in a dep… field. The menu's Opened handler
 * reads that field later to enable or disable the items that need a hit row. Each menu item copies
 * its enabled state and visibility from a matching ribbon button, so menu and ribbon stay in step.
 * For Aktionen and Coupon, ContextMenuOpening stops the dtAktionenStamm or dtCouponStamm object
 * and the Opened handler starts it again.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using AIT2CouponingData;
using System.Windows.Threading;
using Microsoft.Win32;
using SelviLia;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using Ribbon;
using BLL;
using System.Linq.Expressions;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Documents.Serialization;

namespace WelneVio
{
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {

        /// <summary>
        /// Konzentrierte Prüfung auf alle benutzerdefinierten Funktionstasten
        /// </summary>
        /// <param name="e"></param>
        private void CheckDocViewerShortcuts(KeyEventArgs e)
        {

            // The equality test matches only when Ctrl is the sole modifier. For Ctrl+Shift+F the
            // modifiers are Control|Shift, which is not Control, so no shortcut is handled.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {

                // Each branch returns as soon as its key is handled, so one key press reaches at
                // most one viewer action. Each branch asks GetListenViewer for the viewer again.
                if (e.Key == Key.F)
                {
                    CheckDocViewerCtrlF(e, GetListenViewer());
                    return;
                }

                if (e.Key == Key.P)
                {
                    CheckDocViewerCtrlP(e, GetListenViewer());
                    return;
                }

                // Key.D1 to Key.D4 are the digit keys in the top row. The numeric keypad digits
                // have other Key values and do not reach these branches.
                if (e.Key == Key.D1)
                {
                    CheckDocViewerCtrl1(e, GetListenViewer());
                    return;
                }

                if (e.Key == Key.D2)
                {
                    CheckDocViewerCtrl2(e, GetListenViewer());
                    return;
                }

                if (e.Key == Key.D3)
                {
                    CheckDocViewerCtrl3(e, GetListenViewer());
                    return;
                }

                if (e.Key == Key.D4)
                {
                    CheckDocViewerCtrl4(e, GetListenViewer());
                    return;
                }

                // Key.Subtract and Key.Add are the minus and plus keys of the numeric keypad. The
                // main-keyboard minus and plus have other Key values and are not matched here.
                if (e.Key == Key.Subtract)
                {
                    CheckDocViewerCtrlMinus(e, GetListenViewer());
                    return;
                }

                if (e.Key == Key.Add)
                {
                    CheckDocViewerCtrlPlus(e, GetListenViewer());
                    return;
                }

            }

        }

        /// <summary>
        /// Strg+F: setzt den Fokus auf das Suchfeld des Dokumentbetrachters
        /// </summary>
        /// <param name="e"></param>
        /// <param name="dv"></param>
        private void CheckDocViewerCtrlF(KeyEventArgs e, TDocumentViewer dv)
        {

            // GetListenViewer may return null, for example when no viewer is present. In that case
            // the key is left unhandled and routing continues.
            if (dv == null) return;

            // The shortcut fires only when the viewer is visible and does not itself have keyboard
            // focus. When the viewer has focus, the event is left for the viewer's own key
            // handling.
            if (dv.IsVisible && !dv.IsFocused)
            {

                // Marking the event handled stops it from routing on to other handlers, so Ctrl+F
                // is not processed a second time elsewhere.
                e.Handled = true;
                // Focus is first moved to the viewer within this window's focus scope. If no
                // search box is found below, focus still ends up on the viewer.
                FocusManager.SetFocusedElement(this, dv);
                // Searches the viewer's visual descendants for the first TextBox named
                // "FindTextBox". The result depends on the viewer's template being applied.
                TextBox FindTextBox = dv.FindVisualChildren<TextBox>().FirstOrDefault(n => n.Name == "FindTextBox");

                if (FindTextBox != null) FindTextBox.Focus();

            }

        }

        /// <summary>
        /// Strg+P: druckt das Dokument
        /// </summary>
        /// <param name="e"></param>
        /// <param name="dv"></param>
        private void CheckDocViewerCtrlP(KeyEventArgs e, TDocumentViewer dv)
        {

            if (dv == null) return;

            if (dv.IsVisible && !dv.IsFocused)
            {

                // The event is handled before printing, so Ctrl+P does not also reach other
                // handlers while the print step runs.
                e.Handled = true;
                dv.Print();
                
            }

        }

        /// <summary>
        /// Ctrl+1 to Ctrl+4, keypad minus and keypad plus all use the same guard as Ctrl+P. The
        /// guard returns on a null viewer and acts only when the viewer is visible and unfocused;
        /// the call then passes to the viewer method of the same name.
        /// </summary>
        private void CheckDocViewerCtrl1(KeyEventArgs e, TDocumentViewer dv)
        {

            if (dv == null) return;

            // Same guard as in CheckDocViewerCtrlP: nothing happens while the viewer itself has
            // focus.
            if (dv.IsVisible && !dv.IsFocused)
            {
                e.Handled = true;
                dv.Ctrl1();
            }

        }

        /// <summary>
        /// Ctrl+2 handler; follows the same pattern as Ctrl+1 and calls dv.Ctrl2.
        /// </summary>
        private void CheckDocViewerCtrl2(KeyEventArgs e, TDocumentViewer dv)
        {

            if (dv == null) return;

            if (dv.IsVisible && !dv.IsFocused)
            {
                e.Handled = true;
                dv.Ctrl2();
            }

        }

        /// <summary>
        /// Ctrl+3 handler; follows the same pattern and calls dv.Ctrl3.
        /// </summary>
        private void CheckDocViewerCtrl3(KeyEventArgs e, TDocumentViewer dv)
        {

            if (dv == null) return;

            if (dv.IsVisible && !dv.IsFocused)
            {
                e.Handled = true;
                dv.Ctrl3();
            }

        }

        /// <summary>
        /// Ctrl+4 handler; follows the same pattern and calls dv.Ctrl4.
        /// </summary>
        private void CheckDocViewerCtrl4(KeyEventArgs e, TDocumentViewer dv)
        {

            if (dv == null) return;

            if (dv.IsVisible && !dv.IsFocused)
            {
                e.Handled = true;
                dv.Ctrl4();
            }

        }

        /// <summary>
        /// Ctrl+keypad-minus handler; calls dv.CtrlMinus under the same guard.
        /// </summary>
        private void CheckDocViewerCtrlMinus(KeyEventArgs e, TDocumentViewer dv)
        {

            if (dv == null) return;

            if (dv.IsVisible && !dv.IsFocused)
            {
                e.Handled = true;
                dv.CtrlMinus();
            }

        }

        /// <summary>
        /// Ctrl+keypad-plus handler; calls dv.CtrlPlus under the same guard.
        /// </summary>
        private void CheckDocViewerCtrlPlus(KeyEventArgs e, TDocumentViewer dv)
        {

            if (dv == null) return;

            if (dv.IsVisible && !dv.IsFocused)
            {
                e.Handled = true;
                dv.CtrlPlus();
            }

        }

        /// <summary>
        /// Änderung der ComboBox Selektion während der Reorganisation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cboReorganisation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // A SelectedIndex of -1 means no entry is selected, which disables the OK button. Any
            // index of 0 or higher enables it.
            btnReorganisationOK.IsEnabled = !(cboReorganisation.SelectedIndex == -1);

        }

        void listBoxAktionen_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            // OriginalSource is the innermost element hit by the click, such as a TextBlock inside
            // an item template, not the ListBox itself.
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // Climbs parent by parent until a ListBoxItem is reached. A right-click on empty space
            // below the last row climbs past the root, and GetParent then returns null.
            while ((dep != null) && !(dep is ListBoxItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // Stores the hit row, or null, for cmiAktionspflege_Opened. The preview event is
            // raised before the context menu opens, so the field is current when the menu reads
            // it.
            deplistBoxAktionen = dep;

        }

        void listBoxCoupon_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Same tree walk as for the Aktionen list. The result feeds cmiCouponpflege_Opened
            // through deplistBoxCoupon.
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is ListBoxItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            deplistBoxCoupon = dep;

        }

        void cmiAktionspflege_Opened(object sender, RoutedEventArgs e)
        {

            // Reads the row stored by listBoxAktionen_PreviewMouseRightButtonDown. A null value
            // means the click missed every row.
            DependencyObject dep = deplistBoxAktionen;
            ContextMenu cmi = sender as ContextMenu;

            if (cmi != null)
            {

                // Menu items are found by their string Tag, not by name. A renamed Tag in the
                // markup yields null for that variable.
                MenuItem mi = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minAktionNeu");
                MenuItem mi2 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minAktionBearbeiten");
                MenuItem mi3 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minAktionLoeschen");
                MenuItem mi4 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minAktionZentralDeaktivieren");
                MenuItem mi5 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minAktionZentralReaktivieren");

                // "New" needs no row, so it only mirrors the ribbon button. The other entries also
                // need dep != null: a right-click on empty space disables them even when the
                // ribbon button is enabled.
                mi.IsEnabled = rbGeschaeftsPartnerNeu.IsEnabled;
                mi2.IsEnabled = dep != null && rbGeschaeftsPartnerAendern.IsEnabled;
                mi3.IsEnabled = dep != null && rbGeschaeftsPartnerLoeschen.IsEnabled;
                mi4.IsEnabled = dep != null && rbGeschaeftsPartnerDeAktivieren.IsEnabled;
                mi5.IsEnabled = dep != null && rbGeschaeftsPartnerReAktivieren.IsEnabled;

                // Visibility is copied from the ribbon buttons, so permissions that hide a ribbon
                // button hide the matching menu entry too.
                mi.Visibility = rbGeschaeftsPartnerNeu.Visibility;
                mi2.Visibility = rbGeschaeftsPartnerAendern.Visibility;
                mi3.Visibility = rbGeschaeftsPartnerLoeschen.Visibility;
                mi4.Visibility = rbGeschaeftsPartnerDeAktivieren.Visibility;
                mi5.Visibility = rbGeschaeftsPartnerReAktivieren.Visibility;

                MenuItem cmiAktionApothekeDeaktivieren = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minAktionApothekeDeaktivieren");
                MenuItem cmiAktionApothekeReaktivieren = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minAktionApothekeReaktivieren");
                MenuItem cmiAktionProduktausloesungDeaktivieren = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minProduktausloesungAktionDeaktivieren");
                MenuItem cmiAktionProduktausloesungReaktivieren = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minProduktausloesungAktionReaktivieren");

                // The pharmacy and product-trigger entries follow their own ribbon buttons,
                // rbAktion… and rbProduktausloesung…. They still need a hit row.
                cmiAktionApothekeDeaktivieren.IsEnabled = dep != null && rbAktionDeaktivieren.IsEnabled;
                cmiAktionApothekeReaktivieren.IsEnabled = dep != null && rbAktionReaktivieren.IsEnabled;
                cmiAktionProduktausloesungDeaktivieren.IsEnabled = dep != null && rbProduktausloesungDeAktivieren.IsEnabled;
                cmiAktionProduktausloesungReaktivieren.IsEnabled = dep != null && rbProduktausloesungReAktivieren.IsEnabled;

                // When ZentraleInstanzUndSSU is true, these four entries take their visibility
                // from PermissionManagerUI.GetVB(false), whatever the state of the ribbon buttons.
                if (PermissionManagerUI.ZentraleInstanzUndSSU())
                {

                    cmiAktionApothekeDeaktivieren.Visibility = PermissionManagerUI.GetVB(false);
                    cmiAktionApothekeReaktivieren.Visibility = PermissionManagerUI.GetVB(false);
                    cmiAktionProduktausloesungDeaktivieren.Visibility = PermissionManagerUI.GetVB(false);
                    cmiAktionProduktausloesungReaktivieren.Visibility = PermissionManagerUI.GetVB(false);

                } else
                {

                    // Otherwise visibility mirrors the matching ribbon buttons, as for the first
                    // five entries.
                    cmiAktionApothekeDeaktivieren.Visibility = rbAktionDeaktivieren.Visibility;
                    cmiAktionApothekeReaktivieren.Visibility = rbAktionReaktivieren.Visibility;
                    cmiAktionProduktausloesungDeaktivieren.Visibility = rbProduktausloesungDeAktivieren.Visibility;
                    cmiAktionProduktausloesungReaktivieren.Visibility = rbProduktausloesungReAktivieren.Visibility;

                }

            }

            // Starts dtAktionenStamm again; listBoxAktionen_ContextMenuOpening stopped it just
            // before the menu opened. This runs even when sender is not a ContextMenu.
            dtAktionenStamm.Start();

        }

        void cmiCouponpflege_Opened(object sender, RoutedEventArgs e)
        {

            // Same scheme as cmiAktionspflege_Opened, using the row stored by
            // listBoxCoupon_PreviewMouseRightButtonDown.
            DependencyObject dep = deplistBoxCoupon;
            ContextMenu cmi = sender as ContextMenu;

            if (cmi != null)
            {

                MenuItem mi = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minCouponNeu");
                MenuItem mi2 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minCouponBearbeiten");
                MenuItem mi3 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minCouponLoeschen");
                MenuItem mi4 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minCouponZentralDeaktivieren");
                MenuItem mi5 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minCouponZentralReaktivieren");

                // The first five coupon entries mirror the rbGeschaeftsPartner… ribbon buttons,
                // the same buttons the Aktionen menu uses.
                mi.IsEnabled = rbGeschaeftsPartnerNeu.IsEnabled;
                mi2.IsEnabled = dep != null && rbGeschaeftsPartnerAendern.IsEnabled;
                mi3.IsEnabled = dep != null && rbGeschaeftsPartnerLoeschen.IsEnabled;
                mi4.IsEnabled = dep != null && rbGeschaeftsPartnerDeAktivieren.IsEnabled;
                mi5.IsEnabled = dep != null && rbGeschaeftsPartnerReAktivieren.IsEnabled;

                mi.Visibility = rbGeschaeftsPartnerNeu.Visibility;
                mi2.Visibility = rbGeschaeftsPartnerAendern.Visibility;
                mi3.Visibility = rbGeschaeftsPartnerLoeschen.Visibility;
                mi4.Visibility = rbGeschaeftsPartnerDeAktivieren.Visibility;
                mi5.Visibility = rbGeschaeftsPartnerReAktivieren.Visibility;

                MenuItem cmiCouponApothekeDeaktivieren = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minCouponApothekeDeaktivieren");
                MenuItem cmiCouponApothekeReaktivieren = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minCouponApothekeReaktivieren");
                MenuItem cmiCouponProduktausloesungDeaktivieren = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minProduktausloesungDeaktivieren");
                MenuItem cmiCouponProduktausloesungReeaktivieren = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minProduktausloesungCouponReaktivieren");

                // The pharmacy entries follow rbCouponDeaktivieren and rbCouponReaktivieren. The
                // product-trigger entries share the rbProduktausloesung… buttons with the Aktionen
                // menu.
                cmiCouponApothekeDeaktivieren.IsEnabled = dep != null && rbCouponDeaktivieren.IsEnabled;
                cmiCouponApothekeReaktivieren.IsEnabled = dep != null && rbCouponReaktivieren.IsEnabled;
                cmiCouponProduktausloesungDeaktivieren.IsEnabled = dep != null && rbProduktausloesungDeAktivieren.IsEnabled;
                cmiCouponProduktausloesungReeaktivieren.IsEnabled = dep != null && rbProduktausloesungReAktivieren.IsEnabled;

                // Same rule as in the Aktionen menu: under ZentraleInstanzUndSSU the four entries
                // take the visibility from GetVB(false).
                if (PermissionManagerUI.ZentraleInstanzUndSSU())
                {

                    cmiCouponApothekeDeaktivieren.Visibility = PermissionManagerUI.GetVB(false);
                    cmiCouponApothekeReaktivieren.Visibility = PermissionManagerUI.GetVB(false);
                    cmiCouponProduktausloesungDeaktivieren.Visibility = PermissionManagerUI.GetVB(false);
                    cmiCouponProduktausloesungReeaktivieren.Visibility = PermissionManagerUI.GetVB(false);

                }
                else
                {

                    cmiCouponApothekeDeaktivieren.Visibility = rbCouponDeaktivieren.Visibility;
                    cmiCouponApothekeReaktivieren.Visibility = rbCouponReaktivieren.Visibility;
                    cmiCouponProduktausloesungDeaktivieren.Visibility = rbProduktausloesungDeAktivieren.Visibility;
                    cmiCouponProduktausloesungReeaktivieren.Visibility = rbProduktausloesungReAktivieren.Visibility;

                }

            }

            // Starts dtCouponStamm again after listBoxCoupon_ContextMenuOpening stopped it.
            dtCouponStamm.Start();

        }

        void cmiAktionNeu_Click(object sender, RoutedEventArgs e)
        {

            // The New entries of the Aktionen, Coupon and Unternehmen menus all make this same
            // call with null, null and 0.
            NewGeschaeftspartner(null, null, 0);

        }

        void cmiAktionBearbeiten_Click(object sender, RoutedEventArgs e)
        {

            EditAktion();

        }

        void cmiAktionLoeschen_Click(object sender, RoutedEventArgs e)
        {

            DeleteAktion();

        }

        void cmiAktionProduktausloesungDeaktivieren_Click(object sender, RoutedEventArgs e)
        {

            // Deactivate and reactivate share one method; true deactivates and false reactivates,
            // for this entry and for each pair below.
            Deaktiviere_Aktion_ProduktausloesungApotheke(true);

        }

        void cmiAktionProduktausloesungReaktivieren_Click(object sender, RoutedEventArgs e)
        {

            Deaktiviere_Aktion_ProduktausloesungApotheke(false);

        }

        void cmiAktionZentralDeaktivieren_Click(object sender, RoutedEventArgs e)
        {

            DeaktiviereAktionZentral(true);

        }

        void cmiAktionZentralReaktivieren_Click(object sender, RoutedEventArgs e)
        {

            DeaktiviereAktionZentral(false);

        }

        /// <summary>
        /// ContextMenuOpening fires before Opened, so dtAktionenStamm is stopped while the menu is
        /// being set up.
        /// </summary>
        void listBoxAktionen_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            dtAktionenStamm.Stop();

        }

        void cmiCouponNeu_Click(object sender, RoutedEventArgs e)
        {

            NewGeschaeftspartner(null, null, 0);

        }

        void cmiCouponBearbeiten_Click(object sender, RoutedEventArgs e)
        {

            // Edit and delete act through EditCoupon and DeleteCoupon. These menu handlers pass no
            // row; the deplistBoxCoupon field is used only to enable the entries.
            EditCoupon();

        }

        void cmiCouponLoeschen_Click(object sender, RoutedEventArgs e)
        {

            DeleteCoupon();

        }

        void cmiProduktausloesungDeaktivieren_Click(object sender, RoutedEventArgs e)
        {

            Deaktiviere_Coupon_ProduktausloesungApotheke(true);

        }

        void cmiProduktausloesungReaktivieren_Click(object sender, RoutedEventArgs e)
        {

            Deaktiviere_Coupon_ProduktausloesungApotheke(false);

        }

        void cmiCouponZentralDeaktivieren_Click(object sender, RoutedEventArgs e)
        {

            DeaktiviereCouponZentral(true);

        }

        void cmiCouponZentralReaktivieren_Click(object sender, RoutedEventArgs e)
        {

            DeaktiviereCouponZentral(false);

        }

        /// <summary>
        /// Counterpart of listBoxAktionen_ContextMenuOpening for the coupon list; it stops
        /// dtCouponStamm.
        /// </summary>
        void listBoxCoupon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            dtCouponStamm.Stop();

        }

        /// <summary>
        /// Same tree walk as the other lists. The stored row enables the entries in
        /// cmiUnternehmenspflege_Opened.
        /// </summary>
        void listBoxUnternehmen_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is ListBoxItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            deplistBoxUnternehmen = dep;

        }

        void cmiUnternehmenspflege_Opened(object sender, RoutedEventArgs e)
        {

            // The Unternehmen menu has only the five base entries. No timer is stopped or started,
            // and no entries depend on ZentraleInstanzUndSSU.
            DependencyObject dep = deplistBoxUnternehmen;
            ContextMenu cmi = sender as ContextMenu;

            if (cmi != null)
            {

                MenuItem mi = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minUnternehmenNeu");
                MenuItem mi2 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minUnternehmenBearbeiten");
                MenuItem mi3 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minUnternehmenLoeschen");
                MenuItem mi4 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minUnternehmenDeaktivieren");
                MenuItem mi5 = cmi.Items.OfType<MenuItem>().FirstOrDefault(n => (string)n.Tag == "minUnternehmenReaktivieren");

                // Same rule as the other menus: "New" mirrors its ribbon button alone, and the
                // row-bound entries also need a hit row.
                mi.IsEnabled = rbGeschaeftsPartnerNeu.IsEnabled;
                mi2.IsEnabled = dep != null && rbGeschaeftsPartnerAendern.IsEnabled;
                mi3.IsEnabled = dep != null && rbGeschaeftsPartnerLoeschen.IsEnabled;
                mi4.IsEnabled = dep != null && rbGeschaeftsPartnerDeAktivieren.IsEnabled;
                mi5.IsEnabled = dep != null && rbGeschaeftsPartnerReAktivieren.IsEnabled;

                mi.Visibility = rbGeschaeftsPartnerNeu.Visibility;
                mi2.Visibility = rbGeschaeftsPartnerAendern.Visibility;
                mi3.Visibility = rbGeschaeftsPartnerLoeschen.Visibility;
                mi4.Visibility = rbGeschaeftsPartnerDeAktivieren.Visibility;
                mi5.Visibility = rbGeschaeftsPartnerReAktivieren.Visibility;

            }

        }

        /// <summary>
        /// Like the Aktionen and Coupon menus, "New" here calls NewGeschaeftspartner with null,
        /// null and 0.
        /// </summary>
        void cmiUnternehmenNeu_Click(object sender, RoutedEventArgs e)
        {

            NewGeschaeftspartner(null, null, 0);

        }

        void cmiUnternehmenBearbeiten_Click(object sender, RoutedEventArgs e)
        {

            EditUnternehmen();

        }

        void cmiUnternehmenLoeschen_Click(object sender, RoutedEventArgs e)
        {

            DeleteUnternehmen();

        }

        void cmiUnternehmenDeaktivieren_Click(object sender, RoutedEventArgs e)
        {

            // true deactivates the company and false (next handler) reactivates it, through the
            // same DeaktiviereUnternehmen method.
            DeaktiviereUnternehmen(true);

        }

        void cmiUnternehmenReaktivieren_Click(object sender, RoutedEventArgs e)
        {

            DeaktiviereUnternehmen(false);

        }

        /// <summary>
        /// Same tree walk for the user list; it stores the hit row, or null for a click on empty
        /// space, in deplistBoxBenutzer.
        /// </summary>
        void listBoxBenutzer_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is ListBoxItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            deplistBoxBenutzer = dep;

        }

    }
}
