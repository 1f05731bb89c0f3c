/*
 * Handles the main window's master-data commands for Unternehmen, Benutzer, Aktion and Coupon
 * records: deactivating, reactivating and deleting them, and switching the pharmacy-side active
 * and Produktauslösung flags. It also runs the Reorganisation and loads and prints the Protokoll
 * list. Most commands follow the same path: take the selected list-box item, return early if it is
 * null or already in the target state, and ask for confirmation with TMessageBox. They then
 * persist through a business object or a fresh entities context, write a Protokoll entry via
 * Utils.LogWithNewEntities and reload the list through mcb. LoadProtokollListe and the
 * ItemContainerGenerator handler share _ProtokollCS and lstSelectedProtokoll, so a reload can
 * restore the previous selection after the list rebuilds its containers.
 */
using Ribbon;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;

using DAL;
using BLL;
using BLL.Events;
using SelviLia;
using WelneVio.Dialoge;
using System.Data.Objects;
using AIT2CouponingData;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Data.Common;
using System.Windows.Interop;
using WebDAL;


namespace WelneVio
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        #region DeaktiviereUnternehmen
        /// <summary>
        /// Sets istDeaktiviert to bDeaktivieren on the selected Unternehmen. The change and its
        /// matching ExportStatus transition are only persisted by gpbo.en.SaveChanges, so the
        /// selected object must be tracked by that context.
        /// </summary>
        void DeaktiviereUnternehmen(bool bDeaktivieren)
        {
            Unternehmen sm = listBoxUnternehmen.SelectedItem.GetObject<Unternehmen>();
            // A request that would not change anything returns at once. For example, bDeaktivieren
            // true on an already deactivated Unternehmen leaves it untouched and shows no dialog.
            if (sm == null || sm.istDeaktiviert == bDeaktivieren) return;
            MessageBoxResult res;
            if (bDeaktivieren)
                res = TMessageBox.Show("Wollen Sie das Unternehmen '" + sm.Bezeichnung + "' deaktivieren?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
            else
                res = TMessageBox.Show("Wollen Sie das Unternehmen '" + sm.Bezeichnung + "' reaktivieren?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
            if (res == MessageBoxResult.Yes)
            {
                sm.istDeaktiviert = bDeaktivieren;
                // ExportStatusManager derives the new export status from the current one, so it is
                // chained on the existing value rather than set to a constant.
                if (bDeaktivieren)
                    sm.ExportStatus = ExportStatusManager.Deaktivieren(sm.ExportStatus);
                else
                    sm.ExportStatus = ExportStatusManager.Aktivieren(sm.ExportStatus);
                // The log entry is written before SaveChanges. If saving then fails, the Protokoll
                // already records the change.
                if (bDeaktivieren)
                    Utils.LogWithNewEntities("Das Unternehmen '" + sm.Bezeichnung + "' wurde deaktiviert.", (int)ProtokollTyp.DeaktiviereUnternehmen);
                else
                    Utils.LogWithNewEntities("Das Unternehmen '" + sm.Bezeichnung + "' wurde reaktiviert.", (int)ProtokollTyp.ReAktiviereUnternehmen);
                gpbo.en.SaveChanges();
            }
            // Runs whether the user answered Yes or No, so the list is refreshed in both cases.
            mcb.Stammdaten_LoadUnternehmensListe();
        }
        #endregion

        #region DeaktiviereBenutzer
        /// <summary>
        /// Deactivation and reactivation both go through bzbo. Only deactivation is confirmed, with
        /// No as the default button, and afterwards a result message and a list reload follow in
        /// both directions.
        /// </summary>
        void DeaktiviereBenutzer(bool bDeaktivieren)
        {
            Benutzer sm = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            if (sm == null || sm.istDeaktiviert == bDeaktivieren) return;
            // Comparing BenutzerName with the logged-in username prevents users from locking
            // themselves out of the running session.
            if (sm.BenutzerName == BLL.PermissionManager.GetCurrentUsername())
            {
                // Der User der sich anmeldet
                TMessageBox.ShowError("Sie versuchen den aktuell angemeldeten Benutzer zu deaktivieren. Dies ist leider nicht möglich. Melden Sie sich mit einem anderen Benutzer mit Superuser-Berechtigung an, um diese Deaktivierung durchzuführen.", "Gutschein Clearing");
                return;
            }

            string cAusgabe = "";
            string cText = "";
            if (bDeaktivieren)
            {
                cAusgabe = "Deaktivierung";
                cText = "deaktiviert";
                // This text is shown in the confirmation below.
                cAusgabe = "Die " + cAusgabe + " eines Benutzers ist irreversibel!";
            }
            else
            {
                cAusgabe = "Reaktivierung";
                cText = "reaktiviert";
            }

            // Deactivation asks for confirmation first; reactivation runs without it.
            if (bDeaktivieren && TMessageBox.Show("Wollen Sie den Benutzer '" + sm.BenutzerName + "' deaktivieren?\r\n\r\n" + cAusgabe, "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            if (bDeaktivieren)
                bzbo.BenutzerDeaktivieren(sm);
            else
                bzbo.BenutzerReaktivieren(sm);

            // cText supplies the past-tense verb, so a single message template serves both
            // directions.
            TMessageBox.Show("Der Benutzer '" + sm.BenutzerName + "' wurde " + cText + ".", MessageBoxImage.Asterisk);
            mcb.Stammdaten_LoadBenutzerListe();
        }
        #endregion

        #region DeleteAktion

        /// <summary>
        /// Deletes the selected Aktion in its own entities context and transaction. A server-side
        /// check runs first, and holding Control plus Shift together skips that check.
        /// </summary>
        void DeleteAktion()
        {
            Aktion sm = listBoxAktionen.SelectedItem.GetObject<Aktion>();
            if (sm == null) return;

            // Prüfen ob löschbar
            using (CursorManager cm = new CursorManager(this, true))
            {
                // The bypass needs exactly Control and Shift. Any other modifier combination, such
                // as Control alone or Control+Shift+Alt, still enforces SPAccess.CanDeleteAktion.
                if (!SPAccess.CanDeleteAktion(sm.AktionNr) && Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
                {
                    // Restores the normal cursor before the error dialog, because the
                    // CursorManager stays active until the using block ends.
                    cm.ShowDefault();
                    TMessageBox.ShowError("Die Aktion konnte nicht gelöscht werden!\r\nSobald für eine Aktion Coupons angelegt wurden, oder diese exportiert wurde, kann sie nur mehr deaktiviert werden!", "Gutschein Clearing");
                    return;
                }
            }

            if (TMessageBox.Show("Wollen Sie die Aktion '" + sm.Bezeichnung + "' löschen?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    using (var en = DT.GetNewEntities())
                    {
                        using (var t = DT.BeginTransaction(en))
                        {
                            // The Aktion is re-read by AktionNr inside the new context, because sm
                            // belongs to the list's context and cannot be deleted through en.
                            var akt = en.Aktion.FirstOrDefault(n => n.AktionNr == sm.AktionNr);
                            // References are loaded before DeleteObject so that the context knows
                            // the related objects when the delete is saved.
                            akt.LoadReferences();

                            en.DeleteObject(akt);
                            en.SaveChanges();
                            // The log is written only after Commit, so a failed delete leaves no
                            // "gelöscht" entry.
                            t.Commit();

                            Utils.LogWithNewEntities("Die Aktion '" + sm.Bezeichnung + "' wurde gelöscht!", (int)ProtokollTyp.DeleteAktion);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception inside the block, including a failed SaveChanges or Commit,
                    // ends up at this single message. The transaction is not committed in that
                    // case.
                    TMessageBox.ShowError("Die Aktion konnte nicht gelöscht werden. Sobald zu einer Aktion Coupons angelegt wurden, kann diese nur mehr deaktiviert werden!", "Fehler");

                }

                // Reloads after both success and failure so the list matches the database.
                mcb.Stammdaten_LoadAktionsListe();
            }
        }
        #endregion

        #region DeleteCoupon
        /// <summary>
        /// Works like DeleteAktion, with the same Control+Shift bypass of SPAccess.CanDeleteCoupon.
        /// In addition, the Coupon's CouponInhalt rows are removed before the Coupon itself.
        /// </summary>
        void DeleteCoupon()
        {
            Coupon sm = listBoxCoupon.SelectedItem.GetObject<Coupon>();
            if (sm == null) return;

            // Prüfen ob löschbar
            using (CursorManager cm = new CursorManager(this, true))
            {
                if (!SPAccess.CanDeleteCoupon(sm.CouponNr) && Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
                {
                    cm.ShowDefault();
                    TMessageBox.ShowError("Der Coupon konnte nicht gelöscht werden!\r\nSobald mit einem Coupon Buchungen durchgeführt wurden, oder dieser exportiert wurde, kann er nur mehr deaktiviert werden!", "Gutschein Clearing");
                    return;
                }
            }

            if (TMessageBox.Show("Wollen Sie den Coupon '" + sm.Bezeichnung + "' löschen?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    using (var en = DT.GetNewEntities())
                    {
                        using (var t = DT.BeginTransaction(en))
                        {
                            var coup = en.Coupon.FirstOrDefault(n => n.CouponNr == sm.CouponNr);
                            // The CouponInhalt collection must be loaded here, otherwise the
                            // following loop would see no children to delete.
                            coup.LoadReferences();
                            // ToList takes a snapshot first, because DeleteObject removes each
                            // entry from the related collection and enumerating that collection
                            // directly would fail while it changes.
                            coup.CouponInhalt.ToList().ForEach(n => en.DeleteObject(n));

                            // The Coupon is deleted after its children, and all of them are saved
                            // in one SaveChanges inside the transaction.
                            en.DeleteObject(coup);
                            en.SaveChanges();
                            t.Commit();

                            Utils.LogWithNewEntities("Der Coupon '" + sm.Bezeichnung + "' wurde gelöscht!", (int)ProtokollTyp.DeleteCoupon);
                        }
                    }
                }
                catch (Exception)
                {
                    TMessageBox.ShowError("Der Coupon konnte nicht gelöscht werden. Sobald mit einem Coupon Buchungen durchgeführt wurden, kann dieser nur mehr deaktiviert werden!", "Fehler");

                }

                mcb.Stammdaten_LoadCouponListe();
            }

        }
        #endregion

        #region DeleteUnternehmen


        /// <summary>
        /// Unlike the Aktion and Coupon deletes, the permission check here runs without a
        /// CursorManager. The delete itself is left to gpbo.DeleteUnternehmen.
        /// </summary>
        void DeleteUnternehmen()
        {
            Unternehmen sm = listBoxUnternehmen.SelectedItem.GetObject<Unternehmen>();
            if (sm == null) return;

            // Prüfen ob löschbar
            if (!SPAccess.CanDeleteUnternehmen(sm.UnternehmenNr) && Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
            {
                // ExportZaehler decides which reason is shown. With 0 the Unternehmen was never
                // exported, so it is blocked by existing Buchungen or Coupons; any other value
                // reports that it was exported.
                if (sm.ExportZaehler == 0)
                    TMessageBox.Show("Das Unternehmen '" + sm.Bezeichnung + "' wurde bereits für Buchungen oder Coupons verwendet und kann nicht mehr gelöscht werden!",
                        "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Error, true);
                else
                    TMessageBox.Show("Das Unternehmen '" + sm.Bezeichnung + "' wurde bereits exportiert und kann nicht mehr gelöscht werden!",
                        "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Error, true);
                return;
            }

            // Nur löschen wenn sicher - da Benutzer übernommmen werden
            if (TMessageBox.Show("Wollen Sie das Unternehmen '" + sm.Bezeichnung + "' löschen?", "Gutschein Clearing",
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                gpbo.DeleteUnternehmen(sm);
            }

            // The list is reloaded even when the user answers No.
            mcb.Stammdaten_LoadUnternehmensListe();
        }

        #endregion


        #region DeaktiviereAktion

        /// <summary>
        /// Eventhandler zum Deaktivieren von Aktionen auf der zentralen Instanz
        /// </summary>
        private void rbAktionDeaktivieren_Click(object sender, RoutedEventArgs e)
        {
            // With a central instance and the SSU permission the Zentral variant is used;
            // otherwise the same button acts on the pharmacy flag through
            // DeaktiviereAktionApotheke.
            if (PermissionManagerUI.ZentraleInstanzUndSSU())
            {
                DeaktiviereAktionZentral(true);
            }
            else DeaktiviereAktionApotheke(true);
        }

        /// <summary>
        /// Eventhandler zum Aktivieren von Aktionen auf der zentralen Instanz
        /// </summary>
        private void rbAktionReaktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Same routing as the deactivate button, with false requesting reactivation.
            if (PermissionManagerUI.ZentraleInstanzUndSSU())
            {
                DeaktiviereAktionZentral(false);
            }
            else DeaktiviereAktionApotheke(false);
        }
        #endregion

        #region DeaktiviereCoupon

        /// <summary>
        /// Eventhandler zum Deaktivieren von Coupons auf der zentralen Instanz
        /// </summary>
        private void rbCouponDeaktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Coupons are routed the same way as Aktionen: the central instance with SSU goes to
            // the Zentral variant, everything else to the pharmacy variant.
            if (PermissionManagerUI.ZentraleInstanzUndSSU())
            {
                DeaktiviereCouponZentral(true);
            }
            else DeaktiviereCouponApotheke(true);
        }

        /// <summary>
        /// Eventhandler zum Aktivieren von Coupons auf der zentralen Instanz
        /// </summary>
        private void rbCouponReaktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Same routing as above, with false requesting reactivation.
            if (PermissionManagerUI.ZentraleInstanzUndSSU())
            {
                DeaktiviereCouponZentral(false);
            }
            else DeaktiviereCouponApotheke(false);
        }

        // Coupon Kontextmenüpunkte

        /// <summary>
        /// Eventhandler zum Deaktivieren von Coupons auf der Apotheke über das Coupon Kontextmenü
        /// </summary>
        private void cmiCouponApothekeDeaktivieren_Click(object sender, RoutedEventArgs e)
        {
            // The context menu always acts on the pharmacy flag, whatever the instance type or
            // permission.
            DeaktiviereCouponApotheke(true);
        }

        /// <summary>
        /// Eventhandler zum Aktivieren von Coupons auf der Apotheke über das Coupon Kontextmenü
        /// </summary>
        private void cmiCouponApothekeReaktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Reactivates the pharmacy flag of the selected Coupon through the shared method.
            DeaktiviereCouponApotheke(false);
        }

        #endregion

        #region DeaktiviereCouponApotheke

        // Aktion Kontextmenüpunkte

        /// <summary>
        /// Eventhandler zum Deaktivieren von Aktionen auf der Apotheke über das Kontextmenü
        /// </summary>
        private void cmiAktionApothekeDeaktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Like the coupon context menu, this always uses the pharmacy variant.
            DeaktiviereAktionApotheke(true);
        }

        /// <summary>
        /// Eventhandler zum Aktivieren von Aktionen auf der Apotheke über das Kontextmenü
        /// </summary>
        private void cmiAktionApothekeReaktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Reactivates the pharmacy flag of the selected Aktion through the shared method.
            DeaktiviereAktionApotheke(false);
        }

        #endregion

        #region Deaktiviere_Produktausloesung

        /// <summary>
        /// Eventhandler zum Deaktivieren der Produktauslösung 
        /// </summary>
        private void rbProduktausloesungDeAktivieren_Click(object sender, RoutedEventArgs e)
        {
            // The target depends on which ribbon radio button is checked. If neither rrbAktionen
            // nor rrbCoupons is checked, the click does nothing.
            if (rrbAktionen.IsChecked == true)
            {
                Deaktiviere_Aktion_ProduktausloesungApotheke(true);
            }
            else if (rrbCoupons.IsChecked == true)
            {
                Deaktiviere_Coupon_ProduktausloesungApotheke(true);
            }
        }

        /// <summary>
        /// Eventhandler zum Reaktivieren der Produktauslösung
        /// </summary>
        private void rbProduktausloesungReAktivieren_Click(object sender, RoutedEventArgs e)
        {
            // Same dispatch as the deactivate handler, passing false to turn Produktauslösung back
            // on.
            if (rrbAktionen.IsChecked == true)
            {
                Deaktiviere_Aktion_ProduktausloesungApotheke(false);
            }
            else if (rrbCoupons.IsChecked == true)
            {
                Deaktiviere_Coupon_ProduktausloesungApotheke(false);
            }
        }

        /// <summary>
        /// Deaktiviert die jeweilige Aktion der Apotheke samt ihren Coupons
        /// </summary>
        /// <param name="bDeaktivieren">Deaktivieren bzw. Reaktivieren</param>
        void DeaktiviereAktionApotheke(bool bDeaktivieren)
        {
            // The CursorManager covers the whole operation. The cursor is switched to default for
            // the dialog and back to wait for the updates.
            using (CursorManager cw = new CursorManager(this, true))
            {
                Aktion sm = listBoxAktionen.SelectedItem.GetObject<Aktion>();
                // IstAktivApo already equal to the target value (!bDeaktivieren) means there is
                // nothing to do. For example, deactivating an Aktion whose IstAktivApo is false
                // returns here.
                if (sm == null || sm.IstAktivApo == !bDeaktivieren) return;
                cw.ShowDefault();
                if (TMessageBox.Show("Wollen Sie die Aktion '" + sm.Bezeichnung + "' " + (bDeaktivieren ? "inaktiv" : "aktiv")
                    + " setzen?\r\n\r\nACHTUNG: Der Status der Coupons wird hierdurch ebenfalls beeinflusst!", "Gutschein Clearing",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    cw.ShowWait();

                    // Aktion
                    sm.IstAktivApo = !bDeaktivieren;
                    // The Aktion is saved first and then each of its Coupons is given the same
                    // IstAktivApo value, so after a Yes the Aktion and all its Coupons agree.
                    coupbo.UpdateAktion(sm);
                    // Coupons der Aktion
                    sm.Coupon.EnsureLoad<Coupon>();
                    // Each Coupon is saved separately through coupbo.UpdateCoupon, so the number
                    // of updates grows with the number of Coupons in the Aktion.
                    foreach (DAL.Coupon cp in sm.Coupon)
                    {
                        cp.IstAktivApo = !bDeaktivieren;
                        coupbo.UpdateCoupon(cp);
                    }

                    if (bDeaktivieren)
                        Utils.LogWithNewEntities("Die Aktion '" + sm.Bezeichnung + "' wurde deaktiviert.", (int)ProtokollTyp.DeaktiviereAktion);
                    else
                        Utils.LogWithNewEntities("Die Aktion '" + sm.Bezeichnung + "' wurde reaktiviert.", (int)ProtokollTyp.ReAktiviereAktion);

                    // Only the Aktion list is reloaded, even though Coupons were changed too.
                    mcb.Stammdaten_LoadAktionsListe();
                }
            }
        }

        /// <summary>
        /// Deaktiviert den jeweiligen Coupon der Apotheke
        /// </summary>
        /// <param name="bDeaktivieren">Deaktivieren bzw. Reaktivieren</param>
        void DeaktiviereCouponApotheke(bool bDeaktivieren)
        {
            // Same pattern as the Aktion variant, but only for the single selected Coupon. The log
            // text includes the PZN.
            using (CursorManager cw = new CursorManager(this, true))
            {
                Coupon sm = listBoxCoupon.SelectedItem.GetObject<Coupon>();
                // Skips the dialog when the Coupon already has the requested IstAktivApo value.
                if (sm == null || sm.IstAktivApo == !bDeaktivieren) return;
                cw.ShowDefault();
                if (TMessageBox.Show("Wollen Sie den Coupon '" + sm.Bezeichnung + "' " + (bDeaktivieren ? "inaktiv" : "aktiv")
                    + " setzen?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    cw.ShowWait();
                    sm.IstAktivApo = !bDeaktivieren;
                    // Saves the flag before logging, so the Protokoll entry follows a completed
                    // update.
                    coupbo.UpdateCoupon(sm);
                    if (bDeaktivieren)
                        Utils.LogWithNewEntities("Der Coupon '" + sm.Bezeichnung + "' (PZN: " + sm.PZN + ") wurde deaktiviert.", (int)ProtokollTyp.DeaktiviereCoupon);
                    else
                        Utils.LogWithNewEntities("Der Coupon '" + sm.Bezeichnung + "' (PZN: " + sm.PZN + ") wurde reaktiviert.", (int)ProtokollTyp.ReAktiviereCoupon);
                    // Reloads the Coupon list so the new state is shown.
                    mcb.Stammdaten_LoadCouponListe();
                }
            }
        }

        #endregion

        #region Deaktiviere_Produktausloesung

        /// <summary>
        /// Deaktiviert die Produktauslösung der jeweiligen Aktion der Apotheke
        /// </summary>
        /// <param name="bDeaktivieren">Deaktivieren bzw. Reaktivieren</param>
        void Deaktiviere_Aktion_ProduktausloesungApotheke(bool bDeaktivieren)
        {
            // Sets ProduktausloesungApo on the Aktion and copies it to every Coupon of the Aktion.
            // Unlike the active-flag variant, no Protokoll entry is written.
            using (CursorManager cw = new CursorManager(this, true))
            {
                Aktion sm = listBoxAktionen.SelectedItem.GetObject<Aktion>();
                // Returns when the Aktion already has the requested ProduktausloesungApo value.
                if (sm == null || sm.ProduktausloesungApo == !bDeaktivieren) return;
                cw.ShowDefault();
                if (TMessageBox.Show("Wollen Sie die Produktauslösung für alle Coupons der Aktion '"
                    + sm.Bezeichnung + "' " + (bDeaktivieren ? "deaktivieren" : "aktivieren") + "?",
                    "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    cw.ShowWait();
                    // Aktion
                    sm.ProduktausloesungApo = !bDeaktivieren;
                    coupbo.UpdateAktion(sm);
                    // Coupons der Aktion
                    sm.Coupon.EnsureLoad<Coupon>();
                    foreach (DAL.Coupon cp in sm.Coupon)
                    {
                        cp.ProduktausloesungApo = !bDeaktivieren;
                        coupbo.UpdateCoupon(cp);
                    }
                    // Reloads the Aktion list after the Aktion and all its Coupons were updated.
                    mcb.Stammdaten_LoadAktionsListe();

                }
            }
        }

        /// <summary>
        /// Deaktiviert die Produktauslösung des jeweiligen Coupons der Apotheke
        /// </summary>
        /// <param name="bDeaktivieren">Deaktivieren bzw. Reaktivieren</param>
        void Deaktiviere_Coupon_ProduktausloesungApotheke(bool bDeaktivieren)
        {
            // Applies the change right away, without a confirmation dialog or a Protokoll entry,
            // unlike the Aktion variant.
            using (CursorManager cw = new CursorManager(this, true))
            {
                Coupon sm = listBoxCoupon.SelectedItem.GetObject<Coupon>();
                // Returns when the Coupon already has the requested ProduktausloesungApo value.
                if (sm == null || sm.ProduktausloesungApo == !bDeaktivieren) return;

                sm.ProduktausloesungApo = !bDeaktivieren;
                coupbo.UpdateCoupon(sm);
                // Reloads the Coupon list so the changed flag is visible.
                mcb.Stammdaten_LoadCouponListe();
            }
        }

        #endregion

        #region Reorganisation

        /// <summary>
        /// Fills the Reorganisation page from sysbo.GetReorganisationsDaten. The first entry
        /// becomes the preselected choice and is named in the recommendation text.
        /// </summary>
        void LoadReorganisation()
        {
            txtReorganisatonsDatum.Text = DateTime.Now.ToString("dddd, dd.MM.yyyy");

            var lst = sysbo.GetReorganisationsDaten();
            // The combo's items are later turned back into dates with DateTime.Parse on their
            // string form, so each entry's ToString must parse as a date.
            cboReorganisation.ItemsSource = lst;
            cboReorganisation.SelectedIndex = 0;
            // With an empty list the combo is disabled, so btnReorganisationOK_Click finds no
            // SelectedItem and does not start a run.
            if (lst.Count > 0)
            {
                cboReorganisation.IsEnabled = true;
                txtReorgEmpfehlung.Text = "Die Gutschriftsanforderungen können bis zum " + lst.First() + " gelöscht werden.";
                txtReorgStatus.Text = "Reorganisation möglich.";
            }
            else
            {
                cboReorganisation.IsEnabled = false;
                txtReorgEmpfehlung.Text = "Es liegen keine Gutschriftsanforderungen vor, die älter als 3 Jahre sind.";
                txtReorgStatus.Text = "Reorganisation nicht möglich.";
            }
        }


        /// <summary>
        /// Runs the Reorganisation up to the date selected in cboReorganisation after an OK/Cancel
        /// confirmation. On success it reloads the page data and switches to the Journal tab.
        /// </summary>
        void btnReorganisationOK_Click(object sender, RoutedEventArgs e)
        {
            using (CursorManager cw = new CursorManager(this, true))
            {
                try
                {
                    // Both a selected date and the OK answer are needed. Cancel or an empty
                    // selection leaves the method without any change.
                    if (cboReorganisation.SelectedItem != null && MessageBoxResult.OK ==
                        TMessageBox.Show("Die Reorganisation wird abhängig von der Geschwindigkeit Ihres Datenbankservers einige Sekunden bis einige Minuten dauern. Klicken Sie OK zum Starten!",
                            "Gutschein Clearing", MessageBoxButton.OKCancel, MessageBoxImage.Information))
                    {
                        cw.ShowWait();
                        sysbo.Reorganisiere(DateTime.Parse(cboReorganisation.SelectedItem.ToString()));

                        // The cursor is switched to default around each message box and back to
                        // wait for the following reload.
                        cw.ShowDefault();
                        TMessageBox.Show("Die Reorganisation wurde erfolgreich abgeschlossen!");
                        cw.ShowWait();
                        // Reloads the available dates, since the entries up to the processed date
                        // may no longer be offered.
                        LoadReorganisation();
                        tiJournal.IsSelected = true; // Zurück zum Journal springen
                        cw.ShowDefault();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a date string that cannot be parsed, is shown with
                    // the full exception text.
                    cw.ShowDefault();
                    TMessageBox.ShowError("Fehler bei der Reorganisation:\r\n\r\n" + ex.ToString(), "Gutschein Clearing");
                }
            }
        }

        private void rrbReorganisation_Checked(object sender, RoutedEventArgs e)
        {
        }

        #endregion


        #region Benutzer verwalten

        private void rrbBenutzer_Checked(object sender, RoutedEventArgs e)
        {
            // Switches to the Benutzer tab and loads its data through the shared
            // SelectTabAndLoadData.
            SelectTabAndLoadData(rrbBenutzer);
        }

        #endregion

        #region Datenbestand

        private void rrbDatenbestand_Checked(object sender, RoutedEventArgs e)
        {
            // Switches to the Datenbestand tab and loads its data through the shared helper.
            SelectTabAndLoadData(rrbDatenbestand);
        }

        private void rrbLieferbestaetigungen_Checked(object sender, RoutedEventArgs e)
        {
            // Switches to the Lieferbestaetigungen tab and loads its data through the shared
            // helper.
            SelectTabAndLoadData(rrbLieferbestaetigungen);
        }

        /// <summary>
        /// Passes the failure report from the data takeover on as a ListenEventArgs, so it is shown
        /// the same way as other created documents.
        /// </summary>
        private void datenUebernahme_FailureReportGenerated(object sender, AltdatenEventArgs e)
        {
            ShowCreatedDocument(sender, new ListenEventArgs(e.Dokument));
        }

        private void ShowFehlerbericht(object sender, AltdatenEventArgs e)
        {
            // The report window gets this window as Owner and is opened with Show, so it is not
            // modal.
            BerichtAnzeiger a = new BerichtAnzeiger(e.Dokument);
            a.Owner = this;
            a.Show();
        }
        #endregion

        #region Protokoll

        private void rrbProtokoll_Checked(object sender, RoutedEventArgs e)
        {
            SelectTabAndLoadData(rrbProtokoll);
            // The Protokoll container is only visible while its radio button is checked and is
            // collapsed again in the Unchecked handler.
            cntProtokoll.Visibility = System.Windows.Visibility.Visible;
        }

        private void rrbProtokoll_Unchecked(object sender, RoutedEventArgs e)
        {
            cntProtokoll.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// A click reloads without forcing, so the list is rebuilt only when the Protokoll
        /// connection string has changed.
        /// </summary>
        private void rrbProtokoll_Click(object sender, RoutedEventArgs e)
        {
            LoadProtokollListe();
        }

        /// <summary>
        /// Non-forced overload: the list is rebuilt only when ViewAccess.GetProtokollCS returns a
        /// different value than the last load.
        /// </summary>
        private void LoadProtokollListe()
        {
            LoadProtokollListe(false);
        }

        /// <summary>
        /// Loads a page of Protokoll entries, newest first, selected by the start and count text
        /// boxes, and colours them by type. It keeps the current selection so the
        /// ItemContainerGenerator handler can restore it after the rebind.
        /// </summary>
        private void LoadProtokollListe(bool bForce)
        {
            tiProtokoll.IsSelected = true;

            string cs = ViewAccess.GetProtokollCS();
            // _ProtokollCS remembers the connection string of the last load. An unchanged source
            // without bForce only reselects and keeps the loaded page.
            if (cs == _ProtokollCS && !bForce)
            {
                // Damit wird der letzte eingestellte geholt, wenn ein anderes Tab angezeigt wird
                mcb._fmProtokoll2.TrySelectFirstWithDelay(Dispatcher);
                return;
            }

            IOrderedQueryable<DAL.Protokoll> lst = DT.ASEntities.Protokoll.Include("Benutzer").OrderByDescending(p => p.Zeitpunkt);

            int protokollVon = 1;
            int protokollAnzahl = 1500;
            // int.TryParse sets its output to 0 when parsing fails, which replaces the initial
            // values. The checks below then restore the defaults; for example, an empty count
            // field gives 0 and then 1500.
            int.TryParse(txtProtokollAb.Text.Trim(), out protokollVon);
            int.TryParse(txtProtokollAnzahl.Text.Trim(), out protokollAnzahl);

            if (protokollVon < 1) protokollVon = 1;
            if (protokollAnzahl < 1) protokollAnzahl = 1500;

            // Writes the corrected values back so the text boxes show what was actually queried.
            txtProtokollAb.Text = protokollVon.ToString();
            txtProtokollAnzahl.Text = protokollAnzahl.ToString();

            // protokollVon is 1-based. With start 101 and count 50, Skip(100).Take(50) returns
            // entries 101 to 150 in descending Zeitpunkt order.
            TList<Protokoll> prot = new TList<Protokoll>(lst.Skip(protokollVon - 1).Take(protokollAnzahl).ToList());

            for (int i = 0; i < prot.Count; i++)
            {
                Protokoll p = prot[i];
                p.TypUI = Utils.GetTypText(p.Typ);

                // Auto-export runs and triggers, auto-export delays, and errors each get their own
                // background brush; other types keep the default.
                if (p.Typ == (int)ProtokollTyp.AutoExportAusfuehrung || p.Typ == (int)ProtokollTyp.AutoExportAnstoss)
                {
                    p.Background = UIConsts.BrushDD;
                }
                else if (p.Typ == (int)ProtokollTyp.AutoExportVerzoegerung)
                {
                    p.Background = UIConsts.BrushGrau;
                }
                else if (p.Typ == (int)ProtokollTyp.AutoExportFehler || p.Typ == (int)ProtokollTyp.Fehler)
                {
                    p.Background = UIConsts.BrushRot;
                }

            }

            List<Protokoll> lastSelected = lvProtokoll.SelectedItems.OfType<Protokoll>().ToList();
            // A forced reload drops the previous selection, so only the first-item fallback in the
            // generator handler applies.
            if (bForce) lastSelected.Clear();
            if (!bForce && lastSelected.Count > 0)
                lvProtokoll.SelectedItem = prot.FirstOrDefault(n => n.ProtokollNr == lastSelected.First().ProtokollNr);
            // Only the ProtokollNr values are kept, because the rebind creates new Protokoll
            // objects and the old instances would not match.
            lstSelectedProtokoll = new HashSet<int>(lastSelected.Select(n => n.ProtokollNr).ToList());
            // Es gibt einen Eventhandler im Treeview, der bei einer Zeile, die nicht Selektiert ist, immer einen Selected-Event 
            // und einen Click-Event auslöst. Deshalb müssen die Selektierten Items gemerkt werden, denn sobald man auf die 
            // neuen Daten klickt, funkt der den ursprünglichen Status wieder.
            // Deshalb: Hier soll neu Selektiert werden:
            lvProtokoll.ItemContainerGenerator.StatusChanged += new EventHandler(lvProtokoll_ItemContainerGenerator_StatusChanged);

            lvProtokoll.AutoSelectFirstItem = false;
            // Setting ItemsSource to null first forces the ListView to drop its old items and
            // containers before the new list is bound.
            lvProtokoll.ItemsSource = null;
            lvProtokoll.ItemsSource = prot;
            lvProtokoll.Items.Refresh();

            // Shows the database name and server of the active SQL connection next to the log.
            txtProtokollLog.Text = DT.GetSqlConnection(null).Database + "@" + DT.GetSqlConnection(null).DataSource;

            mcb._fmProtokoll2.TrySelectFirstWithDelay(Dispatcher);
            // The connection string is stored only after a successful rebuild, so a failure above
            // leads to a reload on the next call.
            _ProtokollCS = cs;
        }

        /// <summary>
        /// Synchronisiert bei der *Neu*Selektion, die im Treeview unsichtbar auf die falschen Date lösung
        /// </summary>
        void lvProtokoll_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Restores the selection saved by LoadProtokollListe once the new rows have
            // containers, and falls back to the first row when nothing matches.
            ItemContainerGenerator cg = sender as ItemContainerGenerator;
            if (cg != null)
            {
                if (cg.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    // Removing a newly created delegate works because delegates with the same
                    // target and method are equal, which detaches the handler added in
                    // LoadProtokollListe.
                    cg.StatusChanged -= new EventHandler(lvProtokoll_ItemContainerGenerator_StatusChanged);
                    if (lstSelectedProtokoll != null)
                    {
                        // Matches the new rows by ProtokollNr against the saved set, so entries no
                        // longer on the current page are simply not selected.
                        var lstSelected = lvProtokoll.ItemsSource.OfType<Protokoll>().ToList().Where(n => lstSelectedProtokoll.Contains(n.ProtokollNr)).ToList();
                        foreach (var cp in lstSelected) lvProtokoll.SelectedItems.Add(cp);
                        // The set is cleared so that a later generator status change cannot apply
                        // an old selection.
                        lstSelectedProtokoll = null;
                    }
                    // Makes sure a non-empty list always ends up with at least one selected row.
                    if (lvProtokoll.SelectedItems.Count == 0 && lvProtokoll.Items.Count > 0)
                        lvProtokoll.SelectedItems.Add(lvProtokoll.Items[0]);
                }
            }
        }

        #endregion


        #region Drucke

        private void rbProtokollDrucken_Click(object sender, RoutedEventArgs e)
        {
            // Prints the rows currently selected in the Protokoll list.
            DruckeProtokoll();
        }

        private void DruckeProtokoll()
        {
            using (new CursorManager(this, true))
            {
                ListenArt art = ListenArt.Protokoll;
                ListenBO liste = null;
                liste = new ListenBO(Dispatcher) { AktuelleListe = art, Sortierung = 2 };
                // Only the selected Protokoll rows are printed, ordered by descending ProtokollNr
                // regardless of the order in which they were selected.
                liste.ProtokollPositionen = lvProtokoll.SelectedItems.OfType<Protokoll>().OrderByDescending(p => p.ProtokollNr).ToList();
                // The status events connect the list generation to the window's status display,
                // and DocumentEvent receives the created document.
                liste.StatusChanged += new EventHandler<StatusChangedEventArgs>(UpdateStatus);
                liste.StatusAdd += new EventHandler<StatusChangedEventArgs>(AddStatus);
                liste.StatusInit += new EventHandler<StatusChangedEventArgs>(InitStatus);
                liste.DocumentEvent += new ListenBO.CreatedDocumentEvent(StopCursor_PreviewCreatedDocument);

                liste.PrintTicketName = "Selektiver_Protokolldruck";
                // Resets the status display before the list is built.
                UpdateStatus(new object(), new StatusChangedEventArgs("", 0, art));

                CreateCurrentList(liste, false, true, true, false);
            }
        }

        #endregion

        private void rbCouponDrucken_Click(object sender, RoutedEventArgs e)
        {
            // Delegates printing of coupons to DruckeCoupon.
            DruckeCoupon();
        }





    }

}
