/*
 * Shows installation notes for one detector and preselects the first flame detector of the current
 * project when there is one. The selection is exposed to bindings through SelectedDetector.
 */
using System.Windows;
using System.ComponentModel;
using Insight;

namespace Detect3D.UserInterface
{
    public partial class InstallationNotesWindow : Window, INotifyPropertyChanged
    {
        private Detector selectedDetector;
        public Detector SelectedDetector
        {
            get => selectedDetector;
            set
            {
                selectedDetector = value;
                // Assigning null stores it without raising PropertyChanged, so bindings keep
                // showing the previous detector.
                if (selectedDetector != null)
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedDetector");
            }
        }

        internal InstallationNotesWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // With no flame detectors in the project, SelectedDetector stays null.
            if (Project.Current.FireProject.FlameDetectors.Count > 0)
                SelectedDetector = Project.Current.FireProject.FlameDetectors[0];
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new System.Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void closeButton_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}
