/*
 * A composite control that edits a Temperature as a number in a NumericTextBoxFloat plus a
 * temperature unit selector. Setting Temperature from outside copies its display value and unit
 * into the children. Changing either child builds a new Temperature from the shown number
 * converted to the standard unit, and assigns it back, so the property always holds a fresh
 * instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Insight.Common;
using Insight.Common.Units;
using devDept.Geometry;
using devDept.Eyeshot;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for TemperatureTextBox.xaml
    /// </summary>
    public partial class TemperatureTextBox : UserControl
    {
        /// <summary>
        /// Only replacing the instance fires OnTemperatureChanged; the handlers below always assign
        /// a new one.
        /// </summary>
        public static readonly DependencyProperty TemperatureProperty =
            DependencyProperty.Register("Temperature", typeof(Temperature), typeof(TemperatureTextBox),
            new PropertyMetadata(OnTemperatureChanged));
        public Temperature Temperature
        {
            get { return (Temperature)GetValue(TemperatureProperty); }
            set { SetValue(TemperatureProperty, value); }
        }

        public static readonly DependencyProperty NumericTextBoxStyleProperty =
            DependencyProperty.Register("NumericTextBoxStyle", typeof(Style), typeof(TemperatureTextBox),
            new PropertyMetadata(NumericTextBox.DefaultStyle));
        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        internal TemperatureTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null value leaves the children untouched; otherwise the box shows DisplayValue, the
        /// value in the Temperature's own unit.
        /// </summary>
        private static void OnTemperatureChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TemperatureTextBox tb = sender as TemperatureTextBox;
            Temperature t = e.NewValue as Temperature;
            if (t != null)
            {
                tb.nTextBoxXCoord.Value = t.DisplayValue;
                tb.unitSelector.SelectedTemperatureUnit = t.Unit;
            }
        }

        /// <summary>
        /// A missing Temperature is created from the current number and unit first, because
        /// renewSelectedTemperature reads Temperature.Unit.
        /// </summary>
        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Temperature == null)
                Temperature = new Temperature(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, unitSelector.SelectedTemperatureUnit), unitSelector.SelectedTemperatureUnit, 2);
            renewSelectedTemperature();
        }

        /// <summary>
        /// The number stays as typed and is read in the new unit, so a box showing 20 becomes 20 of
        /// the newly selected unit, converted to standard for storage.
        /// </summary>
        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {

            if (Temperature == null)
                Temperature = new Temperature(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, unitSelector.SelectedTemperatureUnit), unitSelector.SelectedTemperatureUnit, 2);
            Temperature.Unit = unitSelector.SelectedTemperatureUnit;
            renewSelectedTemperature();
        }

        /// <summary>
        /// Builds the stored value by converting the shown number from Temperature.Unit to the
        /// standard unit.
        /// </summary>
        private void renewSelectedTemperature()
        {
            Temperature = new Temperature(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, Temperature.Unit), Temperature.Unit, 2);
        }
    }
}
