/*
 * Edits a VolumeFlowRate as a number in nTextBoxXCoord and a unit in unitSelector. Writing the
 * property from outside fills both children. Editing either child builds a new VolumeFlowRate from
 * the box's number, converted to standard in the current unit, and assigns it. That assignment
 * runs OnVolumeFlowRateChanged, which writes DisplayValue and Unit back.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    public partial class VolumeFlowRateTextBox : UserControl
    {
        // Dependency properties
        public static readonly DependencyProperty VolumeFlowRateProperty = DependencyProperty.Register(
           "VolumeFlowRate",
           typeof(VolumeFlowRate),
           typeof(VolumeFlowRateTextBox),
           new PropertyMetadata(OnVolumeFlowRateChanged));

        // Properties
        public VolumeFlowRate VolumeFlowRate
        {
            get { return (VolumeFlowRate)GetValue(VolumeFlowRateProperty); }
            set { SetValue(VolumeFlowRateProperty, value); }
        }

        // Constructors
        internal VolumeFlowRateTextBox()
        {
            InitializeComponent();
        }

        // Event handlers
        private static void OnVolumeFlowRateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VolumeFlowRateTextBox uc = sender as VolumeFlowRateTextBox;
            VolumeFlowRate volumeFlowRate = e.NewValue as VolumeFlowRate;
            // A null value is ignored, so the box keeps showing the previous number.
            if (volumeFlowRate != null)
            {
                uc.nTextBoxXCoord.Value = volumeFlowRate.DisplayValue;
                uc.unitSelector.SelectedVolumeFlowRateUnit = volumeFlowRate.Unit;
            }
        }

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The rebuild reads VolumeFlowRate.Unit, so a missing value is first created in the
            // selector's unit. The rebuild then runs as well.
            if (this.VolumeFlowRate == null)
            {
                this.VolumeFlowRate = new VolumeFlowRate(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedVolumeFlowRateUnit), this.unitSelector.SelectedVolumeFlowRateUnit, 3);
            }
            this.renewSelectedVolumeFlowRate();
        }

        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (this.VolumeFlowRate == null)
            {
                this.VolumeFlowRate = new VolumeFlowRate(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedVolumeFlowRateUnit), this.unitSelector.SelectedVolumeFlowRateUnit, 3);
            }
            // The number in the box is kept and read in the new unit, so 2 under one unit becomes
            // 2 of the newly selected unit.
            this.VolumeFlowRate.Unit = this.unitSelector.SelectedVolumeFlowRateUnit;
            this.renewSelectedVolumeFlowRate();
        }

        // Methods
        private void renewSelectedVolumeFlowRate()
        {
            // Callers make sure VolumeFlowRate is non-null before this runs, since its Unit is
            // read twice here.
            this.VolumeFlowRate = new VolumeFlowRate(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.VolumeFlowRate.Unit), this.VolumeFlowRate.Unit, 3);
        }
    }
}
