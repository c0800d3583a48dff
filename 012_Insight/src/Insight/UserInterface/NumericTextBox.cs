/*
 * A TextBox that holds a double in its Value dependency property and filters what the user can
 * type or paste. Keystrokes and pastes are checked character by character against digits, the
 * current culture's decimal separator and signs, and an exponent letter. Each text change is
 * parsed into Value, and each Value change writes text back only when the text no longer matches,
 * so partial input such as a lone minus sign survives. Up and Down with Shift or Control step the
 * value, and focus changes swap the background and apply StringFormat.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Insight.UserInterface
{
    /// <summary>
    /// Text box that only accepts numeric input
    /// </summary>
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Returns a new Style on each call. It is based on the application's implicit TextBox
        /// style when one exists and fixes the width at 50.
        /// </summary>
        public static Style DefaultStyle
        {
            get 
            { 
                return new Style(typeof(NumericTextBox), Application.Current.TryFindResource(typeof(TextBox)) as Style)
                {
                    Setters = { new Setter (WidthProperty, 50d)}
                }; 
            }
        }

        internal event DependencyPropertyChangedEventHandler ValueChanged;

        /// <summary>
        /// Only the first character of each current-culture symbol is kept, read once when the type
        /// is initialized.
        /// </summary>
        private static char decimalChar = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.ToCharArray()[0];
        private static char negativeChar = NumberFormatInfo.CurrentInfo.NegativeSign.ToCharArray()[0];
        private static char positiveChar = NumberFormatInfo.CurrentInfo.PositiveSign.ToCharArray()[0];

        internal static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(NumericTextBox), 
            new PropertyMetadata(new PropertyChangedCallback(OnValueChanged)));

        internal static readonly DependencyProperty ActiveIncrementProperty =
            DependencyProperty.Register("ActiveIncrement", typeof(bool), typeof(NumericTextBox));

        internal static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string), typeof(NumericTextBox));

        /// <summary>
        /// Get and set the double value of the text
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Get and set whether this user can increment in value
        /// </summary>
        internal bool ActiveIncrement
        {
            get { return (bool)GetValue(ActiveIncrementProperty); }
            set { SetValue(ActiveIncrementProperty, value); }
        }

        /// <summary>
        /// Get and set a string format that each refresh of the value will output
        /// </summary>
        internal string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        /// <summary>
        /// Constructor call
        /// </summary>
        public NumericTextBox()
        {
            // This is set before the control is loaded, so OnTextChanged does not parse it and
            // Value keeps its default of 0.
            Text = "0";
            VerticalContentAlignment = VerticalAlignment.Center;
            DataObject.AddPastingHandler(this, TextBoxPasting);
            MouseDoubleClick += SelectAllOnMouseDoubleClick;
            MouseRightButtonUp += SelectAllOnMouseDoubleClick;
            KeyUp += NumericTextBox_KeyUp;
            ActiveIncrement = true;
            LostFocus += NumericTextBox_LostFocus;
            GotFocus += NumericTextBox_GotFocus;
        }

        private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text leaves Value at NaN, so leaving the box turns it back into 0.
            if (Double.IsNaN(Value))
            {
                Value = 0;
            }

            // This stays null until the first GotFocus, so until then the background is left as it
            // is.
            if (unfocusedBackgroundColor != null)
            {
                Background = unfocusedBackgroundColor;
            }

            if (!string.IsNullOrEmpty(StringFormat))
            {
                Text = Value.ToString(StringFormat);
            }
        }

        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The saved brush is put back in NumericTextBox_LostFocus.
            unfocusedBackgroundColor = Background;
            Background = new SolidColorBrush( Colors.White );
        }

        internal void NumericTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (!ActiveIncrement)
            {
                return;
            }
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                double not = e.Key == Key.Up ? 1 : -1;
                double inc = 0;
                // The Shift and Control pair must be tested first, because HasModifier only checks
                // that the listed keys are held, so the single-key tests would also match it. For
                // example, Control+Down steps by -0.1, Shift+Control+Up steps by 0.01, and a plain
                // arrow changes nothing.
                if (HasModifier(ModifierKeys.Shift, ModifierKeys.Control))
                {
                    inc = 0.01;
                }
                else if (HasModifier(ModifierKeys.Control))
                {
                    inc = 0.1;
                }
                else if (HasModifier(ModifierKeys.Shift))
                {
                    inc = 1;

                }
                if (inc > 0)
                {
                    IncrementValue(not * inc);
                }
            }
        }

        /// <summary>
        /// True when every listed modifier is held; any other held modifiers do not matter.
        /// </summary>
        internal static bool HasModifier(params ModifierKeys[] keys)
        {
            return keys.All(k => Keyboard.Modifiers.HasFlag(k));
        }

        private void IncrementValue(double incr)
        {
            Value += incr;
        }

        private void SelectAllOnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Pasted text is checked against the box's current text, and data that is not a string is
        /// refused.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!AreAllValidNumericChars(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            double newValue = (double)e.NewValue;
            double oldValue = (double)e.OldValue;
            NumericTextBox sendNumTextBox = sender as NumericTextBox;
            // Text is rewritten only for a real change to a number the text does not already show.
            // Typing 1 and then the decimal separator parses to 1, which equals the text, so the
            // separator stays. While the user types, the plain ToString form is used so
            // StringFormat does not reshape input mid-edit, and the flag is cleared after every
            // callback.
            if (oldValue != newValue && !double.IsNaN(newValue))
            {
                if (StringEqualsValue(sendNumTextBox.Text, newValue) != true)
                {
                    sendNumTextBox.Text = sendNumTextBox.userChangingText || String.IsNullOrEmpty(sendNumTextBox.StringFormat) ?
                        newValue.ToString() : newValue.ToString(sendNumTextBox.StringFormat);
                }
            }
            sendNumTextBox.userChangingText = false;
            // NaN values, which come from empty text, are not passed on.
            if (sendNumTextBox.ValueChanged != null && !double.IsNaN(newValue))
            {
                sendNumTextBox.ValueChanged(sendNumTextBox, new DependencyPropertyChangedEventArgs());
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            //spaces are not accepted
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // When everything is selected, or the box is empty, the typed text replaces the whole
            // text. In that case the rules that look at existing separators and signs are skipped.
            bool considerExistingText = SelectedText != Text;
            e.Handled = !AreAllValidNumericChars(e.Text, considerExistingText);
            if (!e.Handled)
            {
                // Tells OnValueChanged that the coming change comes from typing.
                userChangingText = true;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Before the control is loaded, text changes are not turned into a value.
            if (IsLoaded) {
                if (string.IsNullOrEmpty(Text)) {
                    Value = double.NaN;
                } else {
                    Value = NewParse(Text);
                }
            }

            base.OnTextChanged(e);
        }

        private static double NewParse(string s) {
            double d;
            // Partial entries that cannot parse yet (a lone minus sign, a lone decimal separator,
            // or the two together) count as 0.
            if (s == negativeChar.ToString() || s == decimalChar.ToString() || s == ($"{negativeChar}{decimalChar}")) {
                d = 0;
            } else {
                string v2 = s;
                int length = v2.Length;
                // An exponent left open is closed with a zero: 2e becomes 2e0 and 2e- becomes
                // 2e-0, both giving 2. Text that still fails to parse yields 0, since TryParse
                // sets d to 0 on failure.
                if (length >= 2 && (v2.Last() == 'E' || v2.Last() == 'e')) {
                    v2 += "0";
                } else if (length >= 3 && (v2.Last() == positiveChar || v2.Last() == negativeChar) && (v2[length - 2] == 'E' || v2[length - 2] == 'e')) {
                    v2 += "0";
                }
                double.TryParse(v2, out d);
            }

            return d;
        }

        private static bool? StringEqualsValue(string s, double value)
        {
            // Returns null when s does not parse, which the caller treats like a mismatch.
            if (s == negativeChar.ToString() && value == 0.0) {
                return true;
            } else if (s == decimalChar.ToString() && value == 0.0) {
                return true;
            } else if (Double.TryParse(s, out double myValue)) {
                return myValue == value;
            }

            return null;
        }

        private bool AreAllValidNumericChars(String str, bool considerExistingText = true) {
            foreach (char c in str) {
                // Each character is tested against the existing Text, not against earlier
                // characters of str. A digit always passes; a decimal separator only if Text has
                // none; a minus sign only at caret position 0 when Text has none; an e or E only
                // if Text has no exponent; and a plus or minus sign right after an exponent letter
                // at the caret. With considerExistingText false, all of these pass.
                bool isValid = (c >= '0' && c <= '9') ||
                               (c == decimalChar && (!considerExistingText || !Text.Contains(decimalChar))) ||
                               (c == negativeChar && (!considerExistingText || (CaretIndex == 0 && !Text.Contains(negativeChar)))) ||
                               ((c == 'e' || c == 'E') && (!considerExistingText || (!Text.Contains('e') && !Text.Contains('E')))) ||
                               ((c == positiveChar || c == negativeChar) && (!considerExistingText || (CaretIndex > 0 && (Text[CaretIndex - 1] == 'e' || Text[CaretIndex - 1] == 'E'))));

                if (!isValid) {
                    return false;
                }
            }

            return true;
        }

        private Brush unfocusedBackgroundColor;
        public bool userChangingText = false;
    }
}
