/*
 * Lets the user pick a power unit, held in SelectedPowerUnit and starting at kW, and raises
 * UnitChanged whenever the combo box selection changes.
 */
using Insight.Common.Units;
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
	/// <summary>
	/// Interaction logic for PowerUnitSelector.xaml
	/// </summary>
	public partial class PowerUnitSelector : UserControl
	{
		public static readonly DependencyProperty SelectedMassFractionUnitProperty =
			DependencyProperty.Register("SelectedPowerUnit", typeof(PowerUnit), typeof(PowerUnitSelector));

		public PowerUnit SelectedPowerUnit
		{
			get { return (PowerUnit)GetValue(SelectedMassFractionUnitProperty); }
			set { SetValue(SelectedMassFractionUnitProperty, value); }
		}

		internal event System.EventHandler UnitChanged;

		public PowerUnitSelector()
		{
			InitializeComponent();
			SelectedPowerUnit = PowerUnit.kW;
		}

		private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The event carries no data; listeners read SelectedPowerUnit themselves, as
			// PowerTextBox does.
			UnitChanged?.Invoke(this, new System.EventArgs());
		}
	}
}
