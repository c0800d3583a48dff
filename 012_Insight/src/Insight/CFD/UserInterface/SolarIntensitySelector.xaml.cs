/*
 * Lets the user set the project's solar radiation intensity by typing a value, choosing a preset
 * from a combo box, or keeping the current value. SolarIntensity is taken from the project before
 * InitializeComponent runs. Confirming writes the choice to the site conditions and raises
 * PropertyChanged for CurrentString.
 */
namespace Insight.CFD.UserInterface
{
	using System.Linq;
	using System.Windows.Controls;
	using System.ComponentModel;
	using System.Windows;

	public partial class SolarIntensitySelector : Window, INotifyPropertyChanged
	{
		public double SolarIntensity { get; set; }

		public string CurrentString
		{
			get
			{
				// Built from the live project value, but bound views refresh only when
				// confirmButton_Click raises the change.
				return CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity + " W/m², current project value";
			}
		}

		public SolarIntensitySelector() : base()
		{
			Owner = Application.Current.MainWindow;
			SolarIntensity = CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity;
			InitializeComponent();
		}

		private void confirmButton_Click(object sender, RoutedEventArgs e)
		{
			if (cboxItemUserDefined.IsSelected) //free enter
			{
				// The range is inclusive: 1380 is accepted, while 1381 or a negative value shows
				// an error and writes nothing.
				if (SolarIntensity < 0 || SolarIntensity > 1380)
				{
					InsightApp.IssueError("The value of solar radiation intensity must be in the range 0-1380 W/m²", "Solar Radiaiton Intensity", true);
					return;
				}
				else
				{
					CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity = SolarIntensity;
				}
			}
			else if (!currentValue.IsSelected) //came from combobox
			{
				// The preset value comes from the selected item's Tag text, parsed with
				// double.Parse.
				CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity = double.Parse((cboxSolarValues.SelectedItem as ComboBoxItem).Tag.ToString());
			}
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentString");
			InsightApp.NewPunchyNotificationWindow("Solar Radiation Intensity Confirmation", "Solar Radiation Intensity set to " + CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity + " W/m²");
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Application.Current.MainWindow.Activate();
			Application.Current.MainWindow.Focus();
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
