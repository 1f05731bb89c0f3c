/*
 * Code-behind for a WPF control whose UI comes from its XAML; it exposes two caller-set properties
 * and can collapse its description column.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using AIT2CouponingData;
using DAL;
using System.Windows.Markup;

namespace SelviLia.PflegeControls
{
	/// <summary>
	/// Interaction logic for BenutzerPflegeControl.xaml
	/// </summary>
	public partial class BenutzerPflegeControl : PflegeControl
	{
		public BenutzerPflegeControl()
		{
			this.InitializeComponent();
		}

		public string CurrentLoggedInUser { get; set; }

		public bool OriginChanged { get; set; }

		public void HideDescriptions()
		{
			// Zero width collapses the column and its content.
			colDesc.Width = new GridLength(0);
		}
	}
}
