/*
 * WPF editor control for coupon records, built on PflegeControl. The constructor sets up the input
 * fields: currency fields get a € suffix and right alignment, the VAT field gets a % suffix, and
 * the two date preset buttons start hidden. It then applies the Abwicklung tab's enable state. Tab
 * handlers switch buttons on or off from IsReadOnly, key handlers move focus with Enter,
 * text-change handlers set OriginChanged, and the preset buttons fill in the validity and
 * settlement dates from the current date.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DAL;
using Ribbon;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Baml2006;
using System.Xaml;
using System.Windows.Markup;
using System.Data;
using System.Data.SqlClient;

namespace SelviLia.PflegeControls
{
    /// <summary>
    /// Interaction logic for CouponPflegeControl.xaml
    /// </summary>
    public partial class CouponPflegeControl : PflegeControl
    {
        /// <summary>
        /// Filled in the constructor and reused by ValidateAndFormatAll, so a currency field added
        /// here gets the € suffix, right alignment and validation all at once.
        /// </summary>
        private TTextBox[] EuroTextboxen;

        #region Initialize
        public CouponPflegeControl()
        {
            // Must run first, because the named controls used below are only created by
            // InitializeComponent.
            InitializeComponent();

            txtValideAb.IsWaterMarkTextEnabled = false;
            txtValideBis.IsWaterMarkTextEnabled = false;
            txtKulanzBis.IsWaterMarkTextEnabled = false;
            txtVerrechnungBis.IsWaterMarkTextEnabled = false;

            EuroTextboxen = new TTextBox[]
            {
                txtPreisreduktion,
                txtCouponRefund,
                    
                txtBeigabeWert,
                txtBeigabeRefund,

                txtBonusPreis,
                txtBonusWert,
                txtBonusRefund
            };
            
            foreach (var tb in EuroTextboxen)
            {
                tb.TextAlignment = TextAlignment.Right;
                tb.CustomExtension = "€";
            }

            // These fields are only right-aligned, without the euro suffix; txtMwSt gets its %
            // suffix and its validation separately.
            TTextBox[] RightAlign = new TTextBox[]
            {
                txtMindestabgabemenge,
                txtMwSt,
            };
            foreach (var tb in RightAlign)
            {
                tb.TextAlignment = TextAlignment.Right;
            }
            txtMwSt.CustomExtension = "%";

            cmdDatum1_9bis31_3.Visibility = System.Windows.Visibility.Hidden;
            cmdDatum1_4bis31_8.Visibility = System.Windows.Visibility.Hidden;

            // Applies the initial enable state through the tab handler, which ignores its
            // arguments, so passing nulls is harmless. IsReadOnly is read as it stands at
            // construction time.
            tabAbwicklung_Selected(null, null);
        }

        /// <summary>
        /// Collapsing btnAddStrichcode frees its layout space, while the other buttons stay Hidden
        /// and keep theirs; the code list then spans six columns to use the room.
        /// </summary>
        public void HideButtons()
        {
            btnDelProdukt.Visibility = System.Windows.Visibility.Hidden;
            btnAddStrichcode.Visibility = System.Windows.Visibility.Collapsed;
            btnDelStrichcode.Visibility = System.Windows.Visibility.Hidden;
            cmdBeschreibungAktualisieren.Visibility = System.Windows.Visibility.Hidden;
            cmdDatum1_9bis31_3.Visibility = System.Windows.Visibility.Hidden;
            cmdDatum1_4bis31_8.Visibility = System.Windows.Visibility.Hidden;

            Grid.SetColumnSpan(lstCodeliste, 6);
        }
        #endregion

        #region IPflegeControl Member
        public bool ShouldUpdateRelatives { get; set; }

        public bool OriginChanged { get; set; }

        /// <summary>
        /// Formats the currency fields and then the VAT field, the only % field.
        /// </summary>
        public void ValidateAndFormatAll()
        {
            EuroTextboxen.ToList().ForEach(n => n.ValidateAndFormat());
            txtMwSt.ValidateAndFormat();
        }
        #endregion

        /// <summary>
        /// This handler and the next two set OriginChanged when PZN, Einheit or EinheitStaerke
        /// changes; nothing here resets it.
        /// </summary>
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
        /// <summary>
        /// On Tab or Enter, Shift moves focus to the TextBox tagged "Last" in the previous row, for
        /// example from row 3 to row 2. Without Shift it moves to the last CheckBox in the current
        /// row. In row 0 with Shift the method returns without setting Handled, so default
        /// navigation applies. Only a modifier of exactly Shift counts, so Ctrl+Shift takes the
        /// non-Shift branch.
        /// </summary>
        private static void MoveFocusToLastOrLastCheckBox(object sender, KeyEventArgs e, TListView lstSource)
        {
            if (e.Key == Key.Tab || e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    int IndexOfContainer = lstSource.ItemContainerGenerator.IndexFromContainer(
                        lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));

                    if (IndexOfContainer - 1 < 0)
                        return;

                    Helper.FindVisualChildren<TextBox>(lstSource.ItemContainerGenerator.ContainerFromIndex(IndexOfContainer - 1))
                        .Where(n => (string)n.Tag == "Last").FirstOrDefault().Focus();
                }
                else
                {
                    Helper.FindVisualChildren<CheckBox>(lstSource
                        .ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext))
                        .LastOrDefault().Focus();
                }

                e.Handled = true;
            }
        }

        #region Events
        /// <summary>
        /// Abwickler and the four date fields get IsNotEnabled set to true whatever IsReadOnly is;
        /// Aktion, Initiator and the barcode buttons follow IsReadOnly.
        /// </summary>
        private void tabAbwicklung_Selected(object sender, RoutedEventArgs e)
        {
            acbAktion.IsNotEnabled = IsReadOnly;
            acbAbwickler.IsNotEnabled = true;
            acbInitiator.IsNotEnabled = IsReadOnly;
            txtValideAb.IsNotEnabled = true;
            txtValideBis.IsNotEnabled = true;
            txtVerrechnungBis.IsNotEnabled = true;
            txtKulanzBis.IsNotEnabled = true;

            btnAddStrichcode.IsEnabled = !IsReadOnly;
            btnDelStrichcode.IsEnabled = !IsReadOnly;
        }

        private void tabCoupondaten_Selected(object sender, RoutedEventArgs e)
        {
            btnAddProdukt.IsEnabled = !IsReadOnly;
            btnDelProdukt.IsEnabled = !IsReadOnly;
        }

        /// <summary>
        /// Enter moves focus along code, then remark, then the add button; setting Handled keeps
        /// Enter from being processed further.
        /// </summary>
        private void txtStrichcode_Code_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                txtStrichcode_Bemerkung.Focus();
                e.Handled = true;
            }
        }

        private void txtStrichcode_Bemerkung_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                btnAddStrichcode.Focus();
                e.Handled = true;
            }
        }

        private void txtProduktliste_PZNEingabe_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                btnAddProdukt.Focus();
                e.Handled = true;
            }
        }
        /// <summary>
        /// The year moves forward once Now passes midnight at the start of 30 September, so on 30
        /// September itself the next year is already used. On 15 October of year Y this gives 1
        /// April to 31 August of Y+1, with settlement on 30 September of Y+1.
        /// </summary>
        private void cmdDatum1_4bis31_8_Click(object sender, RoutedEventArgs e)
        {
            int year = DateTime.Now.Year;
            if (DateTime.Now > new DateTime(year, 9, 30))
                year++;

            txtValideAb.SelectedDate = new DateTime(year, 4, 1);
            txtValideBis.SelectedDate = new DateTime(year, 8, 31);
            txtKulanzBis.SelectedDate = null;
            txtVerrechnungBis.SelectedDate = new DateTime(year, 9, 30);
        }

        /// <summary>
        /// On 10 May of year Y, year becomes Y+1, giving 1 September Y to 31 March Y+1 with
        /// settlement on 30 April Y+1. On 1 February of Y it gives 1 September Y-1 to 31 March Y.
        /// </summary>
        private void cmdDatum1_9bis31_3_Click(object sender, RoutedEventArgs e)
        {
            int year = DateTime.Now.Year;
            if (DateTime.Now > new DateTime(year, 3, 31))
                year++;

            txtValideAb.SelectedDate = new DateTime(year - 1, 9, 1);
            txtValideBis.SelectedDate = new DateTime(year, 3, 31);
            txtKulanzBis.SelectedDate = null;
            txtVerrechnungBis.SelectedDate = new DateTime(year, 4, 30);
        }
        #endregion
    }
}
