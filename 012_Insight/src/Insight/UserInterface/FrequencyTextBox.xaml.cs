/*
 * Edits a Frequency through one numeric text box and keeps the two in step. Setting Frequency
 * copies its Value into nTextBoxXCoord and, when that value is a number, raises ValueChanged.
 * nTextBoxXCoord_ValueChanged and unitSelector_UnitChanged go the other way: each ends by
 * replacing Frequency with a new instance built from the box's current value. The round trip stops
 * because writing an unchanged double back into the box's Value dependency property fires no
 * change callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Insight.Risk;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for FrequencyTextBox.xaml
    /// </summary>
    public partial class FrequencyTextBox : UserControl
    {
        public static readonly DependencyProperty FrequencyProperty = DependencyProperty.Register(
            "Frequency", typeof(Frequency), typeof(FrequencyTextBox),
            new PropertyMetadata(new PropertyChangedCallback(OnFrequencyChanged)));

        /// <summary>
        /// The default is the application's implicit TextBox style, looked up once when the type is
        /// initialized, and it is null if no such resource is found.
        /// </summary>
        public static readonly DependencyProperty NumericTextBoxStyleProperty = DependencyProperty.Register(
            "NumericTextBoxStyle", typeof(Style), typeof(FrequencyTextBox), new PropertyMetadata(
                Application.Current.TryFindResource(typeof(TextBox)) as Style));

        /// <summary>
        /// Get and set the frequency
        /// </summary>
        public Frequency Frequency
        {
            get { return (Frequency)GetValue(FrequencyProperty); }
            set { SetValue(FrequencyProperty, value); }
        }

        /// <summary>
        /// Get and set the style of the numeric text box
        /// </summary>
        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        /// <summary>
        /// Constructor call
        /// </summary>
        internal FrequencyTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null Frequency leaves the box showing its old value. Listeners hear nothing when the
        /// new frequency is null or its Value is NaN, and the event carries empty arguments rather
        /// than the old and new frequencies.
        /// </summary>
        private static void OnFrequencyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FrequencyTextBox sendCoordTextBox = sender as FrequencyTextBox;
            Frequency newFrequency = e.NewValue as Frequency;
            if (newFrequency != null)
            {
                sendCoordTextBox.nTextBoxXCoord.Value = newFrequency.Value;
            }
            if (sendCoordTextBox.ValueChanged != null)
            {
                if (newFrequency != null && !Double.IsNaN(newFrequency.Value))
                {
                    sendCoordTextBox.ValueChanged(sendCoordTextBox, new DependencyPropertyChangedEventArgs());
                }
            }
        }

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Frequency == null)
            {
                Frequency = new Frequency(nTextBoxXCoord.Value);
            }
            renewSelectedFrequency();
        }

        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (Frequency == null)
            {
                Frequency = new Frequency();
            }
            renewSelectedFrequency();
        }

        private void renewSelectedFrequency()
        {
            Frequency = new Frequency(nTextBoxXCoord.Value);
        }

        internal event DependencyPropertyChangedEventHandler ValueChanged;
    }
}
