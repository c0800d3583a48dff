/*
 * Edits a Power as a number plus a unit: when Power is set from outside, its display value and
 * unit are pushed into the numeric box and the unit picker, and when the user changes either of
 * those, a new Power is built from the box's number converted to standard units in the picker's
 * unit and written back to Power.
 */
using Insight.Common.Units;
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for PowerTextBox.xaml
    /// </summary>
    public partial class PowerTextBox : UserControl
    {
        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty PowerProperty =
            DependencyProperty.Register("Power", typeof(Power), typeof(PowerTextBox), new PropertyMetadata(new PropertyChangedCallback(OnPowerChanged)));

        public Power Power
        {
            get { return (Power)GetValue(PowerProperty); }
            set { SetValue(PowerProperty, value); }
        }

        public static readonly DependencyProperty NumericTextBoxStyleProperty =
            DependencyProperty.Register("NumericTextBoxStyle", typeof(Style), typeof(PowerTextBox), new PropertyMetadata(NumericTextBox.DefaultStyle));

        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        internal PowerTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null new value leaves the box and the picker unchanged.
        /// </summary>
        private static void OnPowerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PowerTextBox ptb = sender as PowerTextBox;
            Power power = e.NewValue as Power;

            if (power != null)
            {
                ptb.nTextBoxXCoord.Value = power.DisplayValue;
                ptb.unitSelector.SelectedPowerUnit = power.Unit;
            }
        }

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null Power is replaced with one built from the box and the picker so that
            // renewSelectedPower can read its Unit.
            if (Power == null)
            { Power = new Power(Insight.Common.Units.Units.ConvertToStandard(this.nTextBoxXCoord.Value, this.unitSelector.SelectedPowerUnit), this.unitSelector.SelectedPowerUnit, 3); }
            renewSelectedPower();
        }

        private void unitSelector_UnitChanged(object sender, System.EventArgs e)
        {
            if (Power == null)
            { Power = new Power(Insight.Common.Units.Units.ConvertToStandard(this.nTextBoxXCoord.Value, this.unitSelector.SelectedPowerUnit), this.unitSelector.SelectedPowerUnit, 3); }
            // The current Power's Unit is changed first so renewSelectedPower reads the box's
            // number in the new unit: a box showing 5 with kW switched to W yields a Power of 5 W,
            // not the same power rescaled.
            this.Power.Unit = this.unitSelector.SelectedPowerUnit;
            renewSelectedPower();
        }

        /// <summary>
        /// Always assigns a new Power instance and needs Power to be non-null, which both handlers
        /// ensure before calling.
        /// </summary>
        private void renewSelectedPower()
        {
            this.Power = new Power(Insight.Common.Units.Units.ConvertToStandard(this.nTextBoxXCoord.Value, this.Power.Unit), this.Power.Unit, 3);
        }
    }
}
