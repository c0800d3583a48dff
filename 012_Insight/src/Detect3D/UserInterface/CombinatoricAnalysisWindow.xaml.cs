/*
 * Lets the user choose a fire or gas zone, a set of its detectors and a number of levels, shows
 * how many scenarios that makes, and exports combinatoric data to CSV. Choosing a zone swaps the
 * detector list between the flame and gas detector collections. Changing the level count, the
 * all-selected flag or the list selection recounts the scenarios from the list. Export gathers the
 * detectors, asks for a path, starts a CombinatoricDataGenerator in the background and closes the
 * window while it runs.
 */
using Insight;
using Insight.Common;
using Insight.Export;
using Insight.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for CombinatoricAnalysisWindow.xaml
    /// </summary>
    public partial class CombinatoricAnalysisWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These bindings are created in the constructor before any zone is selected, because the
        /// SelectedZone setter applies one of them to the detector list.
        /// </summary>
        Binding flameDetectorBinding;
        Binding gasDetectorBinding;

        private CommonZone selectedZone;
        public CommonZone SelectedZone
        {
            get { return selectedZone; }
            set
            {
                selectedZone = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedZone");
                // The new value is read at once, so the setter expects a non-null zone. Fire zones
                // list the flame detectors, and every other zone lists all gas detectors.
                if (SelectedZone.IsFireZone)
                {
                    listviewDetectors.SetBinding(ItemsControl.ItemsSourceProperty, flameDetectorBinding);
                }
                else
                {
                    listviewDetectors.SetBinding(ItemsControl.ItemsSourceProperty, gasDetectorBinding);
                }
            }
        }

        int numLevels = 0;
        public int NumLevels
        {
            get { return numLevels; }
            set
            {
                numLevels = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumLevels");
                // This recounts the scenarios, so the first assignment in the constructor also
                // fills in the scenario text.
                updateScenarioNumber();
            }
        }

        private bool includeRiskGrades;
        public bool IncludeRiskGrades
        {
            get { return includeRiskGrades; }
            set
            {
                includeRiskGrades = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IncludeRiskGrades");
            }
        }

        /// <summary>
        /// It starts as true, so every listed detector counts by default. Only a value of exactly
        /// true means all; null and false both fall back to the list selection.
        /// </summary>
        Nullable<bool> allSelected = true;
        public Nullable<bool> AllSelected
        {
            get { return allSelected; }
            set
            {
                allSelected = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AllSelected");
                updateScenarioNumber();
            }
        }

        public CombinatoricAnalysisWindow()
        {
            InitializeComponent();

            // Both bindings resolve their paths against StaticBindingsContainer.Instance.
            flameDetectorBinding = new Binding("Project.FireProject.FlameDetectors");
            flameDetectorBinding.Source = StaticBindingsContainer.Instance;

            gasDetectorBinding = new Binding("Project.GasProject.AllGasDetectors");
            gasDetectorBinding.Source = StaticBindingsContainer.Instance;

            // When the project has no zones, no zone is chosen and the list gets no source, so the
            // scenario count below starts from zero detectors.
            if (SelectedZone == null && Project.Current.FireAndGasZones.Count > 0)
            {
                SelectedZone = Project.Current.FireAndGasZones.First();
            }

            Owner = Application.Current.MainWindow;
            // This is set after the list binding, so the first scenario count is taken from the
            // bound detectors.
            NumLevels = 2;

            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            List<Detector> detectors;
            if (AllSelected == true)
            {
                // With everything selected, the detectors come from the project rather than from
                // the list, matching the collection the setter bound for that zone type. No zone
                // gives an empty list.
                detectors = SelectedZone == null ? new List<Detector>() : SelectedZone.IsFireZone ? Project.Current.FireProject.FlameDetectors.ToList<Detector>() : Project.Current.GasProject.AllGasDetectors.ToList<Detector>();
            }
            else
            {
                //Build detectors list
                detectors = new List<Detector>();
                foreach (object o in listviewDetectors.SelectedItems)
                {
                    detectors.Add(o as Detector);
                }
            }
            // An empty detector set stops here with a message, before any file dialog is shown.
            if (detectors.Count == 0)
            {
                InsightApp.IssueInfo("The are no detectors selected for the data analysis.\n\nPlease select detectors from the list before exporting data.", "Data Export Info");
                return;
            }
            //Cycle through scenarios and save to file.
            string path = Export.ExportDialog(ExportFileTypes.CSV);
            // A null path from the dialog skips generation and leaves the window open.
            if (path != null)
            {
                // The level count is capped at the number of detectors. For example, 2 levels with
                // one detector becomes 1.
                CombinatoricDataGenerator analysis = new CombinatoricDataGenerator(SelectedZone, detectors, IncludeRiskGrades, false, Math.Min(NumLevels, detectors.Count))
                {
                    OutputPath = path,
                };

                analysis.CompleteAnalysisInBackground("Generating Combinatoric Data", "Generating baseline data...");

                // The window closes right after the background run is started, without waiting for
                // it to finish.
                Close();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Activate();
        }
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void updateScenarioNumber()
        {
            // The count is Utilities.SumOfBinomialCoefficients of the selected detector count and
            // the level count. Only a count of exactly 1 uses the singular word.
            int numSenarios = Utilities.SumOfBinomialCoefficients(numberOfSelectedDetectors(), NumLevels);
            if (numSenarios == 1)
            {
                textBlockScenarioNumber.Text = numSenarios.ToString() + " scenario";
            }
            else
            {
                textBlockScenarioNumber.Text = numSenarios.ToString() + " scenarios";
            }
        }

        public int numberOfSelectedDetectors()
        {
            // In all-selected mode every item in the list counts; otherwise only the highlighted
            // items count.
            if (AllSelected == true)
            {
                return listviewDetectors.Items.Count;
            }
            else
            {
                return listviewDetectors.SelectedItems.Count;
            }
        }

        private void listviewDetectors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateScenarioNumber();
        }
    }
}
