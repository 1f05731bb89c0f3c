/*
 * Code-behind for a WPF control built from its XAML. Callers can collapse the add row, hide the
 * delete button and disable the cboVerrechnungsart box in one call, or set the search-key label's
 * visibility. Any edit to the name text sets OriginChanged, which this class never clears. Enter
 * or Return moves focus through the three txtAnsprechpartner boxes and then to btnAddAP.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using AIT2CouponingData;
using DAL;
using System.Windows.Markup;

namespace SelviLia.PflegeControls
{
	/// <summary>
	/// Interaction logic for UnternehmenPflegeControl.xaml
	/// </summary>
	public partial class UnternehmensPflegeControl : PflegeControl
	{
		public UnternehmensPflegeControl()
		{
			this.InitializeComponent();
		}

		#region Public Overrides

		public void HideDescriptions()
		{
			rowAddAP.Height = new GridLength(0);
			// Hidden keeps the button's layout space, unlike Collapsed.
			btnDelAP.Visibility = System.Windows.Visibility.Hidden;
			cboVerrechnungsart.IsEnabled = false;
		}

		#endregion

		#region Properties

		public bool ShouldUpdateRelatives { get; set; }

		public bool OriginChanged { get; set; }
		#endregion

		#region Eventhandler
		/// <summary>
		/// This also fires when the text is set in code, so loading data into the box marks the
		/// control as changed.
		/// </summary>
		private void txtName_TextChanged(object sender, TextChangedEventArgs e)
		{
			OriginChanged = true;
		}

		#endregion

		#region Methoden
		public void SetSearchKeyVisibility(Visibility bVisible)
		{
			lblSearchkey.Visibility = bVisible;
		}
		#endregion

		#region Eventhandler

		private void txtAnsprechpartner_Ansprechpartner_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.txtAnsprechpartner_Telefon.Focus();
                // Marking the key handled in this tunneling preview event stops the text box from
                // also processing the Enter key.
                e.Handled = true;
            }
        }

        private void txtAnsprechpartner_Telefon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.txtAnsprechpartner_Mail.Focus();
                e.Handled = true;
            }
        }

        private void txtAnsprechpartner_Mail_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.btnAddAP.Focus();
                e.Handled = true;
            }
        }
        #endregion
    }
}
