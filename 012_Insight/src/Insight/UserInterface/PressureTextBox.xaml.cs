/*
 * A composite control that edits a Pressure as a number in a NumericTextBoxFloat plus a pressure
 * unit selector. A Pressure set from outside is pushed into both children by OnPressureChanged.
 * Edits to either child build a new Pressure from the shown number, converted to the standard
 * unit, together with the selected unit, and assign it back to the property.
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
    /// Interaction logic for PressureTextBox.xaml
    /// </summary>
    public partial class PressureTextBox : UserControl
    {
        /// <summary>
        /// The handlers below assign a new instance rather than only changing the old one, and that
        /// assignment is what fires OnPressureChanged.
        /// </summary>
        public static readonly DependencyProperty PressureProperty =
            DependencyProperty.Register("Pressure", typeof(Pressure), typeof(PressureTextBox),
            new PropertyMetadata(OnPressureChanged));
        public Pressure Pressure
        {
            get { return (Pressure)GetValue(PressureProperty); }
            set { SetValue(PressureProperty, value); }
        }

        public static readonly DependencyProperty NumericTextBoxStyleProperty =
            DependencyProperty.Register("NumericTextBoxStyle", typeof(Style), typeof(PressureTextBox),
            new PropertyMetadata(NumericTextBox.DefaultStyle));
        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        internal PressureTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null values are ignored and leave the children unchanged; otherwise the number shown is
        /// DisplayValue, the value in the Pressure's own unit.
        /// </summary>
        private static void OnPressureChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PressureTextBox tb = sender as PressureTextBox;
            Pressure p = e.NewValue as Pressure;
            if (p != null)
            {
                tb.nTextBoxXCoord.Value = p.DisplayValue;
                tb.unitSelector.SelectedPressureUnit = p.Unit;
            }
        }

        /// <summary>
        /// If no Pressure exists yet, one is created from the current number and unit first,
        /// because renewSelectedPressure reads Pressure.Unit.
        /// </summary>
        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Pressure == null)
                Pressure = new Pressure(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, unitSelector.SelectedPressureUnit), unitSelector.SelectedPressureUnit, 2);
            renewSelectedPressure();
        }

        /// <summary>
        /// The shown number is kept and read in the newly selected unit: a box showing 2 now means
        /// 2 of the new unit, converted to standard for storage.
        /// </summary>
        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {

            if (Pressure == null)
                Pressure = new Pressure(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, unitSelector.SelectedPressureUnit), unitSelector.SelectedPressureUnit, 2);
            Pressure.Unit = unitSelector.SelectedPressureUnit;
            renewSelectedPressure();
        }

        /// <summary>
        /// Converts the shown number from Pressure.Unit to the standard unit and stores it as a
        /// fresh Pressure in that unit.
        /// </summary>
        private void renewSelectedPressure()
        {
            Pressure = new Pressure(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, Pressure.Unit), Pressure.Unit, 2);
        }
    }
}
