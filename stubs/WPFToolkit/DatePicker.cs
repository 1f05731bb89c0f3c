// Stand-in for Microsoft.Windows.Controls.DatePicker of the customised WPF Toolkit (WPFToolkit.dll),
// which no package serves. Built on the framework's DatePicker; only the members the code calls:
// IsWaterMarkTextEnabled, IsNotEnabled, SetFocus() (SelectedDate is inherited).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls
{
    public class DatePicker : System.Windows.Controls.DatePicker
    {
        private bool _IsWaterMarkTextEnabled = true;

        /// <summary>false blendet den Wasserzeichen-Text des leeren Datumsfelds aus.</summary>
        public bool IsWaterMarkTextEnabled
        {
            get { return _IsWaterMarkTextEnabled; }
            set
            {
                _IsWaterMarkTextEnabled = value;
                ApplyWatermark();
            }
        }

        /// <summary>Kehrwert von IsEnabled (gesperrt = true).</summary>
        public bool IsNotEnabled
        {
            get { return !IsEnabled; }
            set { IsEnabled = !value; }
        }

        /// <summary>Setzt den Fokus in das Textfeld des Datumsfelds.</summary>
        public void SetFocus()
        {
            ApplyTemplate();
            TextBox tb = GetTemplateChild("PART_TextBox") as TextBox;
            if (tb != null)
                tb.Focus();
            else
                Focus();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ApplyWatermark();
        }

        private void ApplyWatermark()
        {
            DatePickerTextBox tb = GetTemplateChild("PART_TextBox") as DatePickerTextBox;
            if (tb == null) return;
            tb.ApplyTemplate();
            FrameworkElement wm = tb.Template.FindName("PART_Watermark", tb) as FrameworkElement;
            if (wm != null)
                wm.Visibility = _IsWaterMarkTextEnabled ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
