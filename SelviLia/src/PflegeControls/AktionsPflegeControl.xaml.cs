/*
 * Code-behind for a maintenance control that sets up its date fields, labels and enabled state.
 * The Abwickler box and four date inputs are disabled in step with the inherited IsReadOnly flag.
 * That flag is reapplied both when their tab is selected and whenever it changes. Edits in three
 * text boxes set OriginChanged, several text boxes swallow Return, and two buttons fill the date
 * fields with a preset season relative to today.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelviLia.PflegeControls
{
    /// <summary>
    /// Interaktionslogik für AktionsPflegeControl.xaml
    /// </summary>
    public partial class AktionsPflegeControl : PflegeControl
    {
        public AktionsPflegeControl()
        {
            InitializeComponent();

            // Watermarks are switched off only after InitializeComponent, since the named date
            // fields exist from then on.
            txtValideAb.IsWaterMarkTextEnabled = false;
            txtValideBis.IsWaterMarkTextEnabled = false;
            txtKulanzBis.IsWaterMarkTextEnabled = false;
            txtVerrechnungBis.IsWaterMarkTextEnabled = false;
        }

        public void SetLoginMode(bool bBridalinSuperUser)
        {
            // Either branch overwrites the labels set in XAML; the super-user wording adds that
            // the setting is only the suggested value for new coupons.
            if (bBridalinSuperUser)
            {
                chkProduktausloesung.Content = "Produktauslösung (Initiator-Vorgabe) - Vorschlagswert für neue Coupons";
                chkProduktausloesungApo.Content = "Produktauslösung (Apothekeneinstellung) - Vorschlagswert für neue Coupons";
            }
            else
            {
                chkProduktausloesung.Content = "Produktauslösung (Initiator-Vorgabe)";
                chkProduktausloesungApo.Content = "Produktauslösung (Apothekeneinstellung)";
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == PflegeControl.IsReadOnlyProperty)
            {
                // The tab handler ignores its arguments, so calling it with nulls reapplies
                // IsReadOnly to the Abwicklung inputs at once, even when that tab is not selected.
                tabAbwicklung_Selected(null, null);                
            }
        }

        public void HideButtons()
        {
           // Collapsed rather than Hidden, so the two preset buttons also give up their layout
           // space.
           cmdDatum1_9bis31_3.Visibility = System.Windows.Visibility.Collapsed;
           cmdDatum1_4bis31_8.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void txtPZN_TextChanged(object sender, TextChangedEventArgs e)
        {
            OriginChanged = true;
        }

        private void txtEinheitStaerke_TextChanged(object sender, TextChangedEventArgs e)
        {
            OriginChanged = true;
        }

        private void txtEinheit_TextChanged(object sender, TextChangedEventArgs e)
        {
            OriginChanged = true;
        }

        public bool ShouldUpdateRelatives { get; set; }

        /// <summary>
        /// Set by the three TextChanged handlers above; nothing in this class resets it.
        /// </summary>
        public bool OriginChanged { get; set; }

        public void ValidateAndFormatAll()
        {
        }

        #region PZN Protuktliste Eingabe

        /// <summary>
        /// On Tab or Return this moves focus between rows of lstSource and then marks the key
        /// handled. With Shift it goes to the TextBox tagged "Last" in the previous row; otherwise
        /// it goes to the last CheckBox in the sender's own row. The row is found through the
        /// sender's DataContext, so the sender must sit inside an item container of lstSource.
        /// Shift is tested by equality, so Ctrl+Shift+Tab takes the forward path.
        /// </summary>
        private static void MoveFocusToLastOrLastCheckBox(object sender, KeyEventArgs e, TListView lstSource)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                // Rückwärts?
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    int index = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));

                    // On the first row the method returns before setting Handled, so Shift+Tab
                    // falls back to normal WPF focus movement.
                    if (index - 1 < 0)
                    {
                        return;
                    }

                    Helper.FindVisualChildren<TextBox>(lstSource.ItemContainerGenerator.ContainerFromIndex(index - 1)).Where(n => (string)n.Tag == "Last").FirstOrDefault().Focus();
                }
                else
                {
                    Helper.FindVisualChildren<CheckBox>(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext)).LastOrDefault().Focus();
                }

                e.Handled = true;
            }
        }

        #endregion

        #region Event Handler

        private void tabAbwicklung_Selected(object sender, RoutedEventArgs e)
        {
            // Each input is disabled exactly while the control is read-only and enabled again as
            // soon as the flag is cleared.
            acbAbwickler.IsNotEnabled = this.IsReadOnly;
            txtValideAb.IsNotEnabled = this.IsReadOnly;
            txtValideBis.IsNotEnabled = this.IsReadOnly;
            txtVerrechnungBis.IsNotEnabled = this.IsReadOnly;
            txtKulanzBis.IsNotEnabled = this.IsReadOnly;
        }

        private void tabCoupondaten_Selected(object sender, RoutedEventArgs e)
        {
            
        }


        private void txtStrichcode_Code_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Return handled in the preview phase stops it before the text box and the
            // bubbling KeyDown see it; the two handlers below do the same.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        private void txtStrichcode_Bemerkung_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        private void txtProduktliste_PZNEingabe_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        private void cmdDatum1_4bis31_8_Click(object sender, RoutedEventArgs e)
        {
            // The cut-off is midnight at the start of 30 September, so from that day on the season
            // moves to next year. Example: in October of year Y this gives 1 April to 31 August of
            // Y+1, settlement by 30 September of Y+1 and no Kulanz date, while in May of Y it
            // stays in Y.
            int year = DateTime.Now.Year;

            if (DateTime.Now > new DateTime(year, 9, 30))
            {
                year++;
            }

            txtValideAb.SelectedDate = new DateTime(year, 4, 1);
            txtValideBis.SelectedDate = new DateTime(year, 8, 31);
            txtKulanzBis.SelectedDate = null;
            txtVerrechnungBis.SelectedDate = new DateTime(year, 9, 30);
        }

        private void cmdDatum1_9bis31_3_Click(object sender, RoutedEventArgs e)
        {
            // The cut-off is midnight at the start of 31 March. Example: in February of Y this
            // gives 1 September of Y-1 to 31 March of Y with settlement by 30 April of Y, while in
            // June of Y it gives 1 September of Y to 31 March of Y+1.
            int year = DateTime.Now.Year;

            if (DateTime.Now > new DateTime(year, 3, 31))
            {
                year++;
            }

            txtValideAb.SelectedDate = new DateTime(year - 1, 9, 1);
            txtValideBis.SelectedDate = new DateTime(year, 3, 31);
            txtKulanzBis.SelectedDate = null;
            txtVerrechnungBis.SelectedDate = new DateTime(year, 4, 30);
        }
        #endregion

    }
}
