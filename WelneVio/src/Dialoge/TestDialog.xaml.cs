/*
 * Plain WPF window whose code only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using SelviLia;

namespace WelneVio.Dialoge
{
    public partial class TestDialog : Window
    {

        public TestDialog()
        {
            InitializeComponent();
        }
    }
}
