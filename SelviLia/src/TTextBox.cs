/*
 * A WPF text box that keeps two texts: the raw value, held in _InternalText and exposed through
 * the new Text property, and the displayed base text, which may carry a trailing unit or, when
 * unfocused, a long date form. SetBaseText writes the display while raising a flag so
 * OnTextChanged does not copy it back, whereas user typing updates the raw value and marks
 * validity as unknown. ValidateAndFormat runs on focus loss, clear, paste and undo: it strips the
 * unit, parses by FormatType, substitutes DefaultValue for empty input, rewrites the display and
 * shows a red border for invalid input. When focus arrives from another element, the raw value is
 * shown and selected for editing; the undo and default-value members serve the IUndoable and
 * IDefaultable interfaces.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace SelviLia
{
    public class TTextBox : TextBox, IUndoable, IDefaultable
    {

        public TTextBox()
            : base()
        {
            // Pasting is routed through OnPaste so pasted text goes into the raw value rather than
            // straight into the display.
            DataObject.AddPastingHandler(this, OnPaste);
            PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TTextBox_PreviewMouseLeftButtonDown);

        }

        /// <summary>
        /// A click on an unfocused box is swallowed and turned into a focus change, so the click
        /// does not place the caret and undo the select-all done in OnGotKeyboardFocus.
        /// </summary>
        void TTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
            {
                e.Handled = true;
                Focus();
            }
        }

        public void RemovePastingHandler()
        {
            DataObject.RemovePastingHandler(this, OnPaste);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {

            // Without a text format the handler returns unhandled, and the normal paste runs.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                return;
            }

            string text = e.SourceDataObject.GetData(DataFormats.Text) as string;

            bool currentAcceptsReturn = AcceptsReturn;

            // 1) Combine original desired text.
            text = text ?? "";

            // Line breaks are removed in all three forms, so a multi-line clipboard text pastes as
            // one line.
            text = text.Replace("\r\n", "");
            text = text.Replace("\n", "");
            text = text.Replace("\r", "");

            int currentSelectionStart = SelectionStart;

            string newText = "";

            // The selection indexes refer to the display, which can be longer than the raw value.
            // For example, with display "10 kg" fully selected (start 0, length 5) and raw "10"
            // (length 2), the check fails, so the pasted text replaces everything from index 0.
            if (_InternalText != null && _InternalText.Length >= currentSelectionStart + SelectionLength)
            {
                // Cuts the selected range out of the raw value; the pasted text is then inserted
                // at its start.
                newText = _InternalText.Remove(currentSelectionStart, SelectionLength);
            }
            else
            {
                newText = "";
                currentSelectionStart = 0;
            }

            // Example: raw "12", caret at 1 with no selection, paste "3" gives "132" and later
            // puts the caret at 2.
            newText = newText.Insert(currentSelectionStart, text);

            // Truncated at MaxLength.
            if (MaxLength != 0 && newText.Length > MaxLength)
            {
                // MaxLength 0 means no limit on a TextBox, so truncation applies only when a limit
                // is set.
                newText = newText.Substring(0, MaxLength);
            }

            // The display is written with the raw-value update in OnTextChanged suppressed; the
            // ValidateAndFormat call below then parses the new display.
            SetBaseText(newText);

            // Set caret right after pasted text.
            SelectionStart = currentSelectionStart + text.Length;

            // after pasting there should be no selection
            SelectionLength = 0;

            // Sometimes, pasting a string with \n sets the caret to the end of text making it impossible
            // to continue editing - therefore restore that property after pasting.
            AcceptsReturn = currentAcceptsReturn;

            // Format according to FormatType.
            ValidateAndFormat();

            e.Handled = true;
            // Cancelling the paste command keeps the default paste from inserting the text a
            // second time.
            e.CancelCommand();
        }




        /// <summary>
        /// Does a valid entry require at least one character? Or is empty entry also valid?
        /// </summary>
        public bool IsInputRequired
        {
            get;
            set;
        }

        /// <summary>
        /// The type this TextBox represents. This affects which content the user can enter and how it is
        /// formatted if focus leaves.
        /// </summary>
        public TextBoxFormatType FormatType
        {
            get;
            set;
        }

        /// <summary>
        /// The unit or whatever else to add when the TextBox is not focused.
        /// </summary>
        private string _CustomExtension;


        /// <summary>
        /// Changing the unit rewrites the display at once: the old unit is stripped and the new one
        /// appended, so "10,9 %" with a new unit "kg" becomes "10,9 kg".
        /// </summary>
        public string CustomExtension
        {
            get
            {
                return _CustomExtension;
            }
            set
            {
                if (_CustomExtension == value)
                    return;

                // This runs before the field changes, so RemoveCustomExtension still matches the
                // old unit.
                SetBaseText(RemoveCustomExtension(base.Text));

                _CustomExtension = value;
                // An empty display gets no unit, so an empty box never shows a bare unit.
                if (IsCustomExtensionUsed && !string.IsNullOrEmpty(base.Text))
                    SetBaseText(base.Text + " " + _CustomExtension);

            }
        }

        private bool IsCustomExtensionUsed
        {
            get
            {
                return !string.IsNullOrEmpty(CustomExtension);
            }
        }

        private bool EndsWithCustomExtension(string sTemp)
        {
            // The match ignores case and trailing spaces; it is false for null text or an empty
            // unit, which ends the loop in RemoveCustomExtension.
            return sTemp != null && !string.IsNullOrEmpty(CustomExtension) && sTemp.ToLower().TrimEnd(' ').EndsWith(CustomExtension.ToLower());
        }

        private string RemoveCustomExtension(string sTemp)
        {
            // Repeated units are all removed: with unit "kg", "5 kg kg" becomes "5 kg" and then
            // "5".
            while (EndsWithCustomExtension(sTemp))
            {
                sTemp = sTemp.TrimEnd(' ');
                sTemp = sTemp.Substring(0, sTemp.Length - CustomExtension.Length).TrimEnd(' ');
            }

            return sTemp;
        }

        /// <summary>
        /// The text will be set to this value (and appropiately formatted) if the textbox isn't empty and 
        /// the user enters an empty text or removes the text completely.
        /// </summary>
        private string _DefaultValue;

        /// <summary>
        /// If the raw value still equals the old default (case-insensitive), it is dropped so the
        /// box takes the new default. For example, with default "0" and raw "0", setting the
        /// default to "1" nulls the raw value, and Clear then shows "1" formatted.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                return _DefaultValue;
            }

            set
            {
                if (_DefaultValue == value)
                    return;

                if (!string.IsNullOrEmpty(_InternalText)
                    && !string.IsNullOrEmpty(_DefaultValue)
                    && string.Compare(_InternalText, _DefaultValue, true) == 0
                    )
                    _InternalText = null;

                _DefaultValue = value;

                if (string.IsNullOrEmpty(_InternalText))
                    Clear();

            }
        }

        // This is the base text. E.g. "10,9" or "01.01.2010".
        // The informall formatted text e.g. "10,9 %" or "Friday, 01.01.2010" is the actual Text.

        private string _InternalText;

        /// <summary>
        /// Declared with new, so code that reaches this control through a TextBox reference reads
        /// and writes the base display text instead.
        /// </summary>
        public new string Text
        {
            get
            {
                return _InternalText ?? "";
            }
            set
            {
                // The setter does not format; the raw value is shown as given until the next
                // ValidateAndFormat.
                _InternalText = value;
                SetBaseText(value);
            }
        }


        /// <summary>
        /// While true, OnTextChanged leaves _InternalText alone, because the change comes from code
        /// and not from the user.
        /// </summary>
        bool _IsInSetBaseText = false;

        // Don't forget to set and restore selection if the text changes.
        private void SetBaseText(string text)
        {
            // Unchanged text returns early, so no TextChanged is raised and the flag is not
            // touched.
            if (base.Text == text)
                return;

            _IsInSetBaseText = true;

            // Assigning base.Text drops the selection, so a select-all state is recorded here and
            // re-applied afterwards.
            bool bAllSelected = AllSelected();

            base.Text = text;

            if (bAllSelected) SelectAll();

            _IsInSetBaseText = false;
        }


        /// <summary>
        /// Clears the box unless its raw value parses as zero: "0" is kept, while "5" or "abc" is
        /// cleared.
        /// </summary>
        public void ClearNumberField()
        {
            decimal res;
            res = new decimal();

            if (!Decimal.TryParse(this.Text, out res) || res != 0)
            {
                this.Clear();
            }
        }

        /// <summary>
        /// Completly clears the Text (including the unit).
        /// </summary>
        public void Clear()
        {
            // After the raw value and display are nulled, ValidateAndFormat fills in the formatted
            // default when one is set.
            _InternalText = null;
            SetBaseText(null);
            ValidateAndFormat();
        }

        private bool? _IsValid;

        /// <summary>
        /// Validity is computed lazily: OnTextChanged resets it to null after user input, and the
        /// first read runs ValidateAndFormat.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!_IsValid.HasValue)
                    ValidateAndFormat();

                return _IsValid.Value;
            }

            private set
            {
                _IsValid = value;
            }
        }






        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Only real focus moves from another element qualify; focus returning from a context
            // menu or menu item leaves the text and selection as they were.
            if (e.OldFocus != null && !(e.OldFocus is System.Windows.Controls.ContextMenu) && !(e.OldFocus is MenuItem))
            {
                // An empty raw value with a default shows the formatted default with its unit;
                // otherwise the raw value is shown without the long date form.
                if (string.IsNullOrEmpty(_InternalText) && !string.IsNullOrEmpty(DefaultValue))
                    SetBaseText(GetFormattedDefaultValueWithExtension());
                else
                    SetBaseText(_InternalText);

                ValidateAndFormat();

                SelectAll();
            }
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);

        }

        /// <summary>
        /// User edits copy the display into the raw value and mark validity unknown.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The new base text is set by user input. Set internal Text.
            if (!_IsInSetBaseText)
            {
                _InternalText = base.Text;
                _IsValid = null;
            }

            base.OnTextChanged(e);
        }

        /// <summary>
        /// Validation on focus loss also produces the long date form, since FormatDateValue depends
        /// on focus.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ValidateAndFormat();
        }


        #region IUndoable Members

        public bool CanUndo
        {
            get { return _UndoValueSet; }
        }

        /// <summary>
        /// Restores only the display; ValidateAndFormat then derives the raw value from it, and the
        /// saved value is discarded. DoUndo, by contrast, keeps it.
        /// </summary>
        public bool Undo()
        {
            if (!_UndoValueSet) return false;

            SetBaseText((string)UndoValue);
            ValidateAndFormat();
            ResetUndo();

            return true;
        }

        #endregion

        private string GetFormattedDefaultValueWithExtension()
        {
            return GetFormattedDefaultValueWithoutExtension() + (IsCustomExtensionUsed ? " " + CustomExtension : "");
        }

        /// <summary>
        /// Null when DefaultValue is null or does not parse for the FormatType.
        /// </summary>
        public string GetFormattedDefaultValueWithoutExtension()
        {
            string result = null;

            if (DefaultValue != null)
            {
                result = GetFormattedValueWithoutExtension(DefaultValue);
            }

            return result;
        }

        /// <summary>
        /// Returns null when the input does not parse for the format type; types with no
        /// formatting return the input as is.
        /// </summary>
        private string GetFormattedValueWithoutExtension(string input)
        {
            string result = null;

            switch (FormatType)
            {
                case TextBoxFormatType.Date:
                    DateTime date;

                    if (DateTime.TryParse(input, out date))
                        result = FormatDateValue(date);

                    break;

                case TextBoxFormatType.Integer:
                    {
                        decimal dInt;
                        if (Decimal.TryParse(input, out dInt))
                        {
                            // The "0" format rounds away any fraction, so an input that parses as
                            // 2.5 gives "3".
                            result = string.Format("{0:0}", Decimal.Parse(input));
                        }
                        break;
                    }

                case TextBoxFormatType.Decimal:
                    decimal dDecimal;

                    if (Decimal.TryParse(input, out dDecimal))
                    {
                        // Three decimal places with group separators, for example 1234.5 as
                        // "1,234.500", with the separators taken from the current culture.
                        result = dDecimal.ToString("#,##0.000");
                    }
                    break;

                case TextBoxFormatType.Money:
                    decimal dDecimal2;

                    if (Decimal.TryParse(input, out dDecimal2))
                    {
                        // Same as Decimal but with two decimal places.
                        result = dDecimal2.ToString("#,##0.00");
                    }
                    break;

                default:
                    result = input;
                    break;
            }

            return result;
        }

        public string GetFormattedTextWithoutExtension()
        {
            return GetFormattedValueWithoutExtension(Text);
        }


        /// <summary>
        /// Parses the display with its unit stripped, sets the raw value and validity, and for
        /// dates, or when a unit is set, rewrites the display.
        /// </summary>
        public void ValidateAndFormat()
        {
            // Set for the whole pass, so display rewrites here never feed back into _InternalText
            // through OnTextChanged.
            _IsInSetBaseText = true;
            bool bValid = false;

            bool bAllSelected = AllSelected();

            string sTemp = RemoveCustomExtension(base.Text);

            if (string.IsNullOrEmpty(sTemp))
            {
                // Empty input is valid unless input is required; a default makes it valid in any
                // case.
                bValid = !IsInputRequired;

                if (!string.IsNullOrEmpty(DefaultValue))
                {
                    bValid = true;
                    SetBaseText(GetFormattedDefaultValueWithExtension());
                    // The raw value becomes the unformatted default, while the display shows its
                    // formatted form.
                    _InternalText = DefaultValue;
                }
            }
            else
            {
                bool bDefaultFormat = false;

                switch (FormatType)
                {
                    case TextBoxFormatType.Date:
                        DateTime date;
                        // Trailing dots are removed before parsing; the display gets the short or
                        // long form depending on focus, and the raw value is always the short
                        // form.
                        if (!string.IsNullOrEmpty(sTemp) && DateTime.TryParse(sTemp.TrimEnd('.'), out date))
                        {
                            SetBaseText(FormatDateValue(date));
                            _InternalText = date.ToShortDateString();
                            bDefaultFormat = true;

                            bValid = true;

                        }
                        break;

                    case TextBoxFormatType.Integer:
                        {
                            int intValue;
                            if (Int32.TryParse(sTemp, out intValue))
                            {
                                _InternalText = String.Format("{0}", intValue);
                                bDefaultFormat = true;

                                bValid = true;
                            }
                            else
                            {
                                double doubleValue;
                                // Fallback for whole numbers written with a decimal part, for
                                // example 7.0, which is stored as "7"; 7.5 fails the remainder
                                // test and stays invalid.
                                if (double.TryParse(sTemp, out doubleValue) && doubleValue % (int)doubleValue == 0)
                                {
                                    _InternalText = String.Format("{0}", ((int)doubleValue));
                                    bDefaultFormat = true;

                                    bValid = true;
                                }
                            }

                            break;
                        }

                    case TextBoxFormatType.Decimal:
                        {
                            decimal value;
                            if (Decimal.TryParse(sTemp, out value))
                            {
                                // For number types only the raw value is reformatted here; the
                                // display changes only in the unit step below.
                                _InternalText = value.ToString("#,##0.000");
                                bDefaultFormat = true;

                                bValid = true;
                            }
                            break;
                        }

                    case TextBoxFormatType.Money:
                        {
                            decimal value;
                            if (Decimal.TryParse(sTemp, out value))
                            {
                                _InternalText = value.ToString("#,##0.00");
                                bDefaultFormat = true;

                                bValid = true;
                            }
                            break;
                        }

                    default:
                        // No text validation
                        bValid = true;

                        // Types without their own case accept any text.
                        _InternalText = sTemp;
                        bDefaultFormat = true;
                        break;
                }
                if (IsCustomExtensionUsed)
                {
                    // On a parse failure the stripped text becomes the raw value, so the unit is
                    // not appended twice.
                    if (!bDefaultFormat)
                        _InternalText = sTemp;

                    SetBaseText(_InternalText + " " + CustomExtension);
                }

                if (bAllSelected) SelectAll();
            }

            IsValid = bValid;

            // A disabled box keeps its border as it is.
            if (IsEnabled)
            {
                if (bValid)
                    DisableRedBorder();
                else
                    InternalEnableRedBorder();
            }

            _IsInSetBaseText = false;
        }

        private bool AllSelected()
        {
            // Compares against the raw value's length, so an empty box with no selection counts as
            // all selected.
            return SelectionLength == (Text != null ? Text.Length : 0);
        }

        private string FormatDateValue(DateTime dt)
        {
            // While focused, the plain short date is shown for editing; otherwise the weekday form
            // is shown.
            if (IsKeyboardFocused)
                return dt.ToShortDateString();
            else
                return dt.ToString("dddd, dd.MM.yyyy");
        }


        /// <summary>
        /// Lets a red border set by EnableRedBorder(true) outlast the next DisableRedBorder call.
        /// </summary>
        bool _ForceRedBorder = false;

        public void EnableRedBorder(bool SurviveLostFocus = false)
        {
            InternalEnableRedBorder();
            // Set after the call because InternalEnableRedBorder clears the flag.
            _ForceRedBorder = SurviveLostFocus;
        }

        private void InternalEnableRedBorder()
        {
            _ForceRedBorder = false;

            // The original brush and focus visual are captured only once, so a second enable does
            // not save the red state as the default.
            if (_DefaultBrush == null)
                _DefaultBrush = BorderBrush;
            if (_DefaultStyle == null)
                _DefaultStyle = FocusVisualStyle;

            BorderBrush = Brushes.Red;
            FocusVisualStyle = null;
        }

        public void DisableRedBorder(bool bForce = false)
        {
            // A forced border survives one DisableRedBorder call, such as the one from validation
            // on focus loss; that call consumes the flag, and bForce removes the border at once.
            if (_ForceRedBorder)
            {
                _ForceRedBorder = false;
                if (!bForce)
                    return;
            }

            if (_DefaultBrush != null && BorderBrush != _DefaultBrush)
            {
                BorderBrush = _DefaultBrush;
            }

            if (_DefaultStyle != null && FocusVisualStyle != _DefaultStyle)
            {
                FocusVisualStyle = _DefaultStyle;
            }
        }

        Brush _DefaultBrush;
        Style _DefaultStyle;

        public string AutomaticallySet { get; set; }


        /// <summary>
        /// The flag is separate from the value because a saved value can be null.
        /// </summary>
        bool _UndoValueSet = false;
        object _UndoValue = null;

        public void SaveUndo()
        {
            UndoValue = _InternalText;
        }

        /// <summary>
        /// Restores the raw value and display, selects all and keeps the saved value; returns
        /// whether the raw value actually changed.
        /// </summary>
        public bool DoUndo()
        {
            if (!_UndoValueSet)
                return false;

            bool bRet = _InternalText != (string)UndoValue;
            _InternalText = (string)UndoValue;

            SetBaseText((string)UndoValue);

            ValidateAndFormat();
            SelectAll();

            return bRet;
        }

        public void ResetUndo()
        {
            _UndoValue = null;
            _UndoValueSet = false;
        }

        /// <summary>
        /// True after any SaveUndo since the last ResetUndo, whether or not the text changed.
        /// </summary>
        public bool ChangedSinceLastReset()
        {
            return _UndoValueSet;
        }

        public object UndoValue
        {
            get
            {
                return _UndoValue;
            }

            set
            {
                // Any assignment, even null, marks a saved value as present.
                _UndoValue = value;
                _UndoValueSet = true;
            }
        }


        /// <summary>
        /// The current value is formatted as the default is, so the two can be compared; it is null
        /// when the text does not parse.
        /// </summary>
        public object GetCurrentValue()
        {
            return GetFormattedTextWithoutExtension();
        }

        public object GetDefault()
        {
            return GetFormattedDefaultValueWithoutExtension();
        }

        public void ResetValue_ToDefaultValue()
        {
            Clear();
        }

        public bool IsValue_DefaultValue()
        {
            // During a default-value change the box always reports that it holds the default.
            if (_InDefaultValueChange)
                return true;

            return GetFormattedDefaultValueWithoutExtension() == GetFormattedTextWithoutExtension();
        }

        bool _InDefaultValueChange = false;

        public void BeginDefaultValueChange()
        {
            _InDefaultValueChange = true;
        }

        public void EndDefaultValueChange()
        {
            _InDefaultValueChange = false;
        }
    }
}
