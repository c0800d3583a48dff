/*
 * A WPF text box that accepts only characters that can form a floating-point number in the current
 * culture, and keeps a float Value dependency property in step with its Text. Typed and pasted
 * input are screened by AreAllValidNumericChars. Each text change is parsed by NewParse into
 * Value. OnValueChanged rewrites Text only when the text no longer parses to the new value, then
 * raises ValueChanged. The userChangingText flag, set while typing, keeps StringFormat off text
 * the user is still editing; arrow keys with modifiers step Value, and losing focus turns an empty
 * (NaN) value into 0.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Globalization;
using System.Linq;

namespace Insight.UserInterface
{
    public class NumericTextBoxFloat : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// Raised at the end of every OnValueChanged call with empty event arguments, so listeners
        /// read Value from the control itself.
        /// </summary>
        internal event DependencyPropertyChangedEventHandler ValueChanged;
        public float Value
        {
            get { return (float)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// No default is given, so the property starts at the float default of 0; every change goes
        /// through OnValueChanged.
        /// </summary>
        internal static readonly DependencyProperty ValueProperty =
           DependencyProperty.Register("Value", typeof(float), typeof(NumericTextBoxFloat),
           new PropertyMetadata(OnValueChanged));

        /// <summary>
        /// When false, KeyUp ignores the arrow keys; the constructor sets it to true.
        /// </summary>
        internal bool ActiveIncrement
        {
            get { return (bool)GetValue(ActiveIncrementProperty); }
            set { SetValue(ActiveIncrementProperty, value); }
        }
        internal static readonly DependencyProperty ActiveIncrementProperty = DependencyProperty.Register("ActiveIncrement", typeof(bool), typeof(NumericTextBoxFloat));
        /// <summary>
        /// The culture's separators are read once, when the type is first used, and only the first
        /// character of each is kept, so a later culture change is not seen.
        /// </summary>
        private static char decimalChar = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.ToCharArray()[0];
        private static char negativeChar = NumberFormatInfo.CurrentInfo.NegativeSign.ToCharArray()[0];
        private static char positiveChar = NumberFormatInfo.CurrentInfo.PositiveSign.ToCharArray()[0];

        /// <summary>
        /// Format passed to float.ToString when Value is written into Text by code rather than by
        /// typing; null or empty means the default format.
        /// </summary>
        internal string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }
        internal static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(NumericTextBoxFloat));
        /// <summary>
        /// Set in OnPreviewTextInput when a keystroke is accepted and cleared at the end of
        /// OnValueChanged, so only the change caused by that keystroke skips StringFormat.
        /// </summary>
        public bool userChangingText = false;


        public NumericTextBoxFloat()
        {
            Text = "0";
            VerticalContentAlignment = VerticalAlignment.Center;
            // Both a double-click and a right mouse button release select the whole text.
            DataObject.AddPastingHandler(this, TextBoxPasting);
            this.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(SelectAllOnMouseDoubleClick);
            this.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(SelectAllOnMouseDoubleClick);
            this.KeyUp += NumericTextBoxFloat_KeyUp;
            this.ActiveIncrement = true;
            this.LostFocus += NumericTextBox_LostFocus;
        }

        /// <summary>
        /// Empty text maps Value to NaN in OnTextChanged; leaving the box replaces that with 0,
        /// which OnValueChanged then writes back as text.
        /// </summary>
        private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (float.IsNaN(Value))
                Value = 0;
        }

        /// <summary>
        /// The step comes from the modifiers held: Shift+Control gives 0.01, Control alone 0.1,
        /// Shift alone 1. With no modifier the interval stays 0 and nothing changes. For example,
        /// Control+Up on 2.5 adds 0.1.
        /// </summary>
        internal void NumericTextBoxFloat_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!this.ActiveIncrement)
                return;

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                float dir = e.Key == Key.Up ? 1 : -1;
                float interval = 0;
                if (NumericTextBox.HasModifier(ModifierKeys.Shift, ModifierKeys.Control))
                    interval = 0.01f;
                else if (NumericTextBox.HasModifier(ModifierKeys.Control))
                    interval = 0.1f;
                else if (NumericTextBox.HasModifier(ModifierKeys.Shift))
                    interval = 1f;

                if (interval > 0)
                {
                    IncrementValue(dir * interval);
                }
            }

        }

        /// <summary>
        /// Writing Value runs OnValueChanged, which updates Text and raises ValueChanged.
        /// </summary>
        private void IncrementValue(float incr)
        {
            this.Value += incr;
        }


        private void SelectAllOnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox).SelectAll();
        }

        /// <summary>
        /// The paste is cancelled outright if the data is not a string, or if the string has any
        /// character that AreAllValidNumericChars rejects against the current text.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(System.String)))
            {
                string clipboard = (string)e.DataObject.GetData(typeof(System.String));
                if (!AreAllValidNumericChars(clipboard))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Text is rewritten only when the value really changed, is not NaN, and the text does not
        /// already parse to it. StringEqualsValue returns null for unparsable text, and that also
        /// counts as different. So while typing "1.50", Value becomes 1.5, the text already equals
        /// it, and the trailing zero is kept.
        /// </summary>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var NewValue = (float)e.NewValue;
            var OldValue = (float)e.OldValue;

            var numericTextBoxFloat = sender as NumericTextBoxFloat;

            if (OldValue != NewValue && !float.IsNaN(NewValue))
            {
                var sameValue = StringEqualsValue(numericTextBoxFloat.Text, NewValue);

                if (sameValue != true)
                {
                    numericTextBoxFloat.Text = !numericTextBoxFloat.userChangingText && !string.IsNullOrEmpty(numericTextBoxFloat.StringFormat)
                        ? NewValue.ToString(numericTextBoxFloat.StringFormat)
                        : NewValue.ToString();
                }
            }
            // Cleared on every call, even when the text was left alone, so the next change made by
            // code is formatted again.
            numericTextBoxFloat.userChangingText = false;

            //fire event
            numericTextBoxFloat.ValueChanged?.Invoke(numericTextBoxFloat, new DependencyPropertyChangedEventArgs());
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Space is swallowed at key level so it can never be inserted.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // When the whole text is selected, the typed characters replace it, so they are
            // checked without regard to the existing text. Otherwise they must fit the separator,
            // sign and exponent rules against it.
            bool selectedTextIsExistingText = SelectedText == Text;

            e.Handled = !AreAllValidNumericChars(e.Text, !selectedTextIsExistingText);

            if (!e.Handled)
                userChangingText = true;

            base.OnPreviewTextInput(e);
        }


        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Every text change, typed or set by code, is parsed into Value; empty text becomes
            // NaN so an empty box differs from 0 until focus is lost.
            if (string.IsNullOrEmpty(Text))
            {
                Value = float.NaN;
            }
            else
            {
                Value = NewParse(Text);
            }
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Parses text that may be half typed. A lone minus, a lone decimal separator, or a minus
        /// followed by the separator give 0. A trailing exponent letter gets a 0 appended, so
        /// "1.5e" parses as 1.5e0 = 1.5, and "2e-" becomes "2e-0" = 2. Text that still fails to
        /// parse gives 0, because TryParse leaves val at 0 on failure.
        /// </summary>
        private static float NewParse(string s)
        {
            if (s == negativeChar.ToString() ||
               s == decimalChar.ToString() ||
               s == (negativeChar.ToString() + decimalChar.ToString()))
            {
                return 0;
            }
            else
            {
                string potentialNumber = s;
                var len = potentialNumber.Length;
                if (len >= 2 &&
                    (potentialNumber.Last() == 'E' ||
                     potentialNumber.Last() == 'e'))
                {
                    potentialNumber += "0";
                }
                else if (len >= 3 &&
                    (potentialNumber.Last() == positiveChar ||
                    potentialNumber.Last() == negativeChar))
                {
                    if (potentialNumber[len - 2] == 'E' || potentialNumber[len - 2] == 'e')
                        potentialNumber += "0";
                }

                float.TryParse(potentialNumber, out float val);
                return val;
            }
        }

        /// <summary>
        /// Three-way comparison: true when the text already stands for value (a lone minus or
        /// separator counts as 0), false when it parses to another number, and null when it does
        /// not parse.
        /// </summary>
        private static bool? StringEqualsValue(string s, float value)
        {
            if (s == negativeChar.ToString() && value == 0)
            {
                return true;
            }
            else if (s == decimalChar.ToString() && value == 0)
            {
                return true;
            }
            else
            {
                if (float.TryParse(s, out float val))
                {
                    return val == value;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Digits always pass. The decimal separator passes only if the text has none yet, and a
        /// minus only at caret 0 with no minus yet. An exponent letter passes only if the text has
        /// none, and a sign only right after an exponent letter before the caret. With
        /// considerExistingText false, all of these characters pass in any position or number. Any
        /// other character rejects the whole string.
        /// </summary>
        private bool AreAllValidNumericChars(string str, bool considerExistingText = true)
        {
            foreach (char c in str)
            {
                if (c >= '0' && c <= '9') continue;
                if (c == decimalChar && (!considerExistingText || !Text.Contains(decimalChar))) continue;
                if (c == negativeChar && (!considerExistingText || (CaretIndex == 0 && !Text.Contains(negativeChar)))) continue;
                if ((c == 'e' || c == 'E') && (!considerExistingText || (!Text.Contains('e') && !Text.Contains('E')))) continue;
                if ((c == positiveChar || c == negativeChar) && (!considerExistingText || (CaretIndex > 0 && (Text[CaretIndex - 1] == 'e' || Text[CaretIndex - 1] == 'E')))) continue;
                return false;

            }
            return true;
        }
    }
}
