/*
 * Lets the user pick a mass flow rate unit and keeps the choice in a dependency property, so it
 * can take part in WPF binding. Each combo box selection change raises UnitChanged with no
 * payload. Listeners then read SelectedMassFlowRateUnit to get the new unit.
 */
using Insight.Common.Units;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for MassFlowRateUnitSelector.xaml
    /// </summary>
    public partial class MassFlowRateUnitSelector : UserControl
    {
        public static readonly DependencyProperty SelectedMassFractionUnitProperty =
    DependencyProperty.Register("SelectedMassFlowRateUnit", typeof(MassFlowRateUnit), typeof(MassFlowRateUnitSelector), new PropertyMetadata());

        public MassFlowRateUnit SelectedMassFlowRateUnit
        {
            get { return (MassFlowRateUnit)GetValue(SelectedMassFractionUnitProperty); }
            set { SetValue(SelectedMassFractionUnitProperty, value); }
        }

        public MassFlowRateUnitSelector()
        {
            InitializeComponent();

            // The registered metadata gives no default, which would leave the enum's zero value,
            // so the constructor sets kgs explicitly.
            SelectedMassFlowRateUnit = MassFlowRateUnit.kgs;
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event carries no unit, so handlers must read SelectedMassFlowRateUnit
            // themselves.
            UnitChanged?.Invoke(this, new EventArgs());
        }
        internal event EventHandler UnitChanged;
    }
}
