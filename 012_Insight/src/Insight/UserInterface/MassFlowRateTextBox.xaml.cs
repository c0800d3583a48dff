/*
 * Edits a MassFlowRate as a number in nTextBoxXCoord plus a unit in unitSelector, keeping both in
 * step with the MassFlowRate dependency property. A write to the property from outside is pushed
 * into both children. An edit in either child rebuilds the property from the box's number and the
 * chosen unit. That assignment runs the change callback, which writes DisplayValue and Unit back
 * into the children.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    public partial class MassFlowRateTextBox : UserControl
    {
        // Dependency properties
        public static readonly DependencyProperty MassFlowRateProperty = DependencyProperty.Register(
           "MassFlowRate",
           typeof(MassFlowRate),
           typeof(MassFlowRateTextBox),
           new PropertyMetadata(OnMassFlowRateChanged));

        /// <summary>
        /// The default Style in the metadata is one shared object, so every instance that leaves
        /// this property unset gets the same NumericTextBox.DefaultStyle.
        /// </summary>
        public static readonly DependencyProperty NumericTextBoxStyleProperty = DependencyProperty.Register(
            "NumericTextBoxStyle",
            typeof(Style),
            typeof(MassFlowRateTextBox),
            new PropertyMetadata(NumericTextBox.DefaultStyle));

        // Properties
        public MassFlowRate MassFlowRate
        {
            get { return (MassFlowRate)GetValue(MassFlowRateProperty); }
            set { SetValue(MassFlowRateProperty, value); }
        }

        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        // Constructors
        internal MassFlowRateTextBox()
        {
            InitializeComponent();
        }

        // Event handlers
        private static void OnMassFlowRateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // sender is the control whose property changed. A null new value leaves both children
            // as they were.
            MassFlowRateTextBox uc = sender as MassFlowRateTextBox;
            MassFlowRate massFlowRate = e.NewValue as MassFlowRate;
            if (massFlowRate != null)
            {
                uc.nTextBoxXCoord.Value = massFlowRate.DisplayValue;
                uc.unitSelector.SelectedMassFlowRateUnit = massFlowRate.Unit;
            }
        }

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // renewSelectedMassFlowRate reads the current Unit, so a null property is first filled
            // in using the selector's unit.
            if (this.MassFlowRate == null)
            {
                this.MassFlowRate = new MassFlowRate(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedMassFlowRateUnit), this.unitSelector.SelectedMassFlowRateUnit, 3);
            }
            this.renewSelectedMassFlowRate();
        }

        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (this.MassFlowRate == null)
            {
                this.MassFlowRate = new MassFlowRate(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedMassFlowRateUnit), this.unitSelector.SelectedMassFlowRateUnit, 3);
            }
            // Only the unit changes here. The rebuild below reads the same number from the box and
            // interprets it in the new unit, so 5 shown under one unit becomes 5 of the new unit
            // rather than a converted figure.
            this.MassFlowRate.Unit = this.unitSelector.SelectedMassFlowRateUnit;
            this.renewSelectedMassFlowRate();
        }

        // Methods
        private void renewSelectedMassFlowRate()
        {
            // Needs a non-null MassFlowRate; both callers make sure of that before calling.
            this.MassFlowRate = new MassFlowRate(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.MassFlowRate.Unit), this.MassFlowRate.Unit, 3);
        }
    }
}
