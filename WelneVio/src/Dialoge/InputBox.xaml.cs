/*
 * A modal dialog that asks for a single value. The constructor fills in the captions, the icon and
 * the preselected default. cmdOk_Click checks the input against the requested ValueType and, if it
 * is valid, stores a normalized Result and closes the dialog with DialogResult true. Invalid input
 * shows an error message and leaves the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelneVio.Dialoge
{
    /// <summary>
    /// Interaction logic for InputBox.xaml
    /// </summary>
    public partial class InputBox : Ribbon.TDialogWindow
    {
        public string Result { get; set; }
        /// <summary>
        /// Selects the validation rule cmdOk_Click applies.
        /// </summary>
        private ValueType _type;

        public InputBox(string ueberschrift, string Erklaerung, ValueType Type, string DefaultValue, string imageKey, string PropName)
        {
            this.InitializeComponent();

            // If imageKey names no resource, or a resource that is not a Brush, img.Fill becomes
            // null.
            object res = TryFindResource(imageKey);
            img.Fill = res as Brush;

            txtDesc.Text = PropName;
            txtUeberschrift.Text = ueberschrift;
            txtErklaerung.Text = Erklaerung;
            this.Title = ueberschrift;
            _type = Type;
            txtInput.Text = DefaultValue;
            // The whole default value is selected, so typing replaces it.
            txtInput.SelectionStart = 0;
            txtInput.SelectionLength = txtInput.Text.Length;
            txtInput.Focus();
            DoInit();
        }

        private void DoInit()
        {
            this.gridRoot.LayoutTransform = LayoutTransform;
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            switch (_type)
            {
                case ValueType.IntGroesser1:
                    try
                    {
                        // int.Parse throws on non-numeric or out-of-range text; the catch reports
                        // this with the same message as a value of 0 or below. Valid text is
                        // stored unchanged, so " 5" stays " 5".
                        int i = int.Parse(txtInput.Text);
                        if (i > 0)
                        {
                            Result = txtInput.Text;
                            this.DialogResult = true;
                        }
                        else
                        {
                            SelviLia.TMessageBox.Show("Der Wert muss eine Zahl und größer als 0 sein!",
                                MessageBoxImage.Error);
                        }
                    }
                    catch (Exception)
                    {
                        SelviLia.TMessageBox.Show("Der Wert muss eine Zahl und größer als 0 sein!",
                            MessageBoxImage.Error);
                    }
                    break;
                case ValueType.Date:
                    try
                    {
                        // Parsed with the current culture. Result is rewritten as day.month.year
                        // with hours, minutes and seconds, which are zero when no time was
                        // entered.
                        DateTime dt = DateTime.Parse(txtInput.Text);
                        Result = dt.ToString("dd.MM.yyyy HH:mm:ss");
                        this.DialogResult = true;
                    }
                    catch (Exception)
                    {
                        SelviLia.TMessageBox.Show("Der Wert muss ein Datum im Format TT.MM.JJJJ sein!",
                            MessageBoxImage.Error);
                    }
                    break;
                case ValueType.DateNullable:
                    try
                    {
                        // Only an exactly empty box gives a null Result. Whitespace goes to
                        // DateTime.Parse and fails. The break leaves the switch.
                        if (txtInput.Text == "")
                        {
                            Result = null;
                            this.DialogResult = true;
                            break;
                        }
                        DateTime dt = DateTime.Parse(txtInput.Text);
                        Result = dt.ToString("dd.MM.yyyy HH:mm:ss");
                        this.DialogResult = true;
                    }
                    catch (Exception)
                    {
                        SelviLia.TMessageBox.Show("Der Wert muss ein Datum im Format TT.MM.JJJJ sein!",
                            MessageBoxImage.Error);
                    }
                    break;
                case ValueType.String:
                    Result = txtInput.Text;
                    this.DialogResult = true;
                    break;
                // Any other ValueType throws instead of closing the dialog.
                default:
                    throw new NotImplementedException("Unbekannter Typ; Ok_Click in Input-Box");
            }
        }

        private void cmdAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog and leaves Result unchanged.
            this.DialogResult = false;
        }

        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
