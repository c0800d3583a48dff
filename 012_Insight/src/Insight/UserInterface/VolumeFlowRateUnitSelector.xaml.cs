/*
 * Lets the user pick a volume flow rate unit and keeps it in a dependency property for WPF
 * binding. The constructor starts the selection at cubic metres per second. Each combo box
 * selection change raises UnitChanged without details, and listeners read
 * SelectedVolumeFlowRateUnit to get the current unit.
 */
using Insight.Common.Units;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for VolumeFlowRateUnitSelector.xaml
    /// </summary>
    public partial class VolumeFlowRateUnitSelector : UserControl
    {
        public static readonly DependencyProperty SelectedVolumeFractionUnitProperty =
            DependencyProperty.Register("SelectedVolumeFlowRateUnit", typeof(VolumeFlowRateUnit), typeof(VolumeFlowRateUnitSelector), new PropertyMetadata());

        public VolumeFlowRateUnitSelector()
        {
            InitializeComponent();

            // Replaces the enum's zero value, which the empty PropertyMetadata would otherwise
            // leave as the default.
            SelectedVolumeFlowRateUnit = VolumeFlowRateUnit.m3s;
        }


        public VolumeFlowRateUnit SelectedVolumeFlowRateUnit
        {
            get { return (VolumeFlowRateUnit)GetValue(SelectedVolumeFractionUnitProperty); }
            set { SetValue(SelectedVolumeFractionUnitProperty, value); }
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Raised for every selection change. Handlers get no unit in the arguments and must
            // read the property.
            UnitChanged?.Invoke(this, new EventArgs());
        }
        internal event EventHandler UnitChanged;
    }


}
