/*
 * Hosts a WPF window that runs gas detector layout optimizations or evaluations for one risk
 * analysis, lists the saved layouts that belong to that analysis, and plots the alarm and control
 * coverage of the chosen layout. The Run button checks the shared settings, wakes the analysis if
 * its octree is not loaded, then queues Optimization_DoWork and Optimization_WorkComplete as a
 * work unit, with calculatedLayout carrying the result from one to the other. Changing
 * SelectedLayout moves the DetectionUpdated subscription, sets which monitors are temporarily
 * visible and rebuilds the chart. Layouts are kept both in the project's SavedGasDetectorLayouts
 * and in this window's filtered Layouts collection, and adding or removing a layout updates both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Common.Units;
using Insight.Risk;
using Insight.Risk.Optimization;
using Insight.ViewModels;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;

namespace Insight.UserInterface.RiskAnalysis
{
    /// <summary>
    /// Interaction logic for GasDetectorOptimization.xaml
    /// </summary>
    public partial class GasDetectorOptimization : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Insight.Risk.RiskAnalysis Analysis { get; set; }
        /// <summary>
        /// Result slot written by Optimization_DoWork and read by Optimization_WorkComplete; it is
        /// reset to null at the start of each run, so a run that yields nothing is reported as
        /// failed.
        /// </summary>
        DetectorSet calculatedLayout = null;

        /// <summary>
        /// Static, so the settings outlive the window: each new window builds its settings from the
        /// previous ones, re-bound to the new analysis, by the copy constructor.
        /// </summary>
        static internal GasDetectorOptimizationSettings publicSettings;
        public GasDetectorOptimizationSettings PublicSettings
        {
            get => publicSettings;
            set
            {
                publicSettings = value;
                PropertyChanged.RaiseFromUI(this, "PublicSettings");
            }
        }
        bool isDisabled = false;
        public bool IsDisabled
        {
            get => isDisabled;
            set
            {
                isDisabled = value;
                PropertyChanged.RaiseFromUI(this, "IsDisabled");
            }
        }

        DetectorSet selectedLayout = null;
        /// <summary>
        /// The setter unsubscribes from the old layout before subscribing to the new one, so only
        /// the displayed layout can trigger a chart refresh; it then updates monitor visibility and
        /// redraws the coverage graph, and null is accepted to clear both.
        /// </summary>
        public DetectorSet SelectedLayout
        {
            get => selectedLayout;
            set
            {
                if (selectedLayout != null)
                    selectedLayout.DetectionUpdated -= SelectedLayout_DetectionUpdated;

                selectedLayout = value;

                if (selectedLayout != null)
                    selectedLayout.DetectionUpdated += SelectedLayout_DetectionUpdated;

                PropertyChanged.RaiseFromUI(this, "SelectedLayout");
                View();
                RefreshCoverageGraph();
            }
        }

        public SeriesCollection SeriesCollection { get; set; }

        ObservableCollection<DetectorSet> layouts;
        public ObservableCollection<DetectorSet> Layouts => layouts;
        /// <summary>
        /// Builds the filtered collection once: when layouts already exists it is left as is, and
        /// later additions and removals are made to it directly. With no current project the
        /// collection is replaced by an empty one, so Layouts is never null after this call.
        /// </summary>
        void SetLayouts()
        {
            // We need to make a list of layouts for just this analysis. layouts needs 
            // to be a separate variable so that the ListBox doesn't get updated until we are ready
            if (CFDProject.CurrentCFDProject != null)
            {
                if (layouts == null)
                    layouts = new ObservableCollection<DetectorSet>((CFDProject.CurrentCFDProject.SavedGasDetectorLayouts ?? Enumerable.Empty<DetectorSet>()).Where(d => d.AssociatedRiskAnalysis == Analysis));
            }
            else
                layouts = new ObservableCollection<DetectorSet>();

            PropertyChanged.RaiseFromUI(this, "Layouts");
        }

        public GasDetectorOptimization(Insight.Risk.RiskAnalysis analysis)
        {
            Analysis = analysis;

            // A null value means this is the first window opened in the session; otherwise the
            // previous window's settings are carried over to this analysis.
            if (PublicSettings == null)
                PublicSettings = new GasDetectorOptimizationSettings(analysis);
            else
                PublicSettings = new GasDetectorOptimizationSettings(PublicSettings, analysis);

            // In viewing mode the bound controls are disabled through IsDisabled.
            IsDisabled = InsightAppSetup.Singleton.AppMode == AppMode.Viewing;

            InitializeComponent();

            Title = "Gas Detector Optimization (" + Analysis.Name + ")";
            DataContext = this;
            Owner = Application.Current.MainWindow;
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            KeyDown += GasDetectorOptimization_KeyDown;

            // Must come after InitializeComponent, because the SelectedLayout setter reads the
            // chart checkbox and combobox fields that XAML loading creates.
            SetLayouts();
            SelectedLayout = Layouts != null && Layouts.Count > 0 ? Layouts.First() : null;            
        }

        private void GasDetectorOptimization_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the selected layout straight away, with no confirmation.
            if (e.Key == Key.Delete)
            {
                if (SelectedLayout != null)
                    RemoveSelectedLayout();
            }            
        }

        /// <summary>
        /// Acts only when the selected layout is in the project's saved list. It removes the layout
        /// from that list and from Layouts, and for Optimal layouts it also removes the viewport
        /// label and entities of each detector's reference monitor, because those monitors were
        /// created just for that layout. Any DetectionMatrix window showing the deleted layout is
        /// closed.
        /// </summary>
        private void RemoveSelectedLayout()
        {
            if (SelectedLayout != null)
                if (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts != null)
                    if (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Contains(SelectedLayout))
                    {
                        var toDelete = SelectedLayout;
                        CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Remove(toDelete);
                        Layouts.Remove(toDelete);

                        if (toDelete.OptimizationAlgorithmUsed == OptimizationAlgorithm.Optimal)
                        {
                            toDelete.ForEach(w =>
                            {
                                AppViewModel.Viewport.RemoveLabel(w.ReferenceMonitor.MonitorLabel, false);
                                w.ReferenceMonitor.RemoveEntities(true);
                            });
                        }

                        PropertyChanged.Raise(this, "Layouts");

                        foreach (var window in Application.Current.Windows.OfType<DetectionMatrix>())
                            if (window.Layout == toDelete)
                                window.Close();
                    }
        }

        /// <summary>
        /// Hides every project monitor point and line, plus the monitors of all Optimal layouts in
        /// the list, then shows only the selected layout's monitors; with offOnly true, everything
        /// stays hidden.
        /// </summary>
        void View(bool offOnly = false)
        {
            CFDProject.CurrentCFDProject.MonitorPoints.ToList().ForEach(m => m.SetTemporaryVisibility(false));
            CFDProject.CurrentCFDProject.MonitorLines.ToList().ForEach(m => m.SetTemporaryVisibility(false));
            Layouts.Where(l => l.OptimizationAlgorithmUsed == OptimizationAlgorithm.Optimal).ToList().ForEach(l => l.ForEach(w => w.ReferenceMonitor.SetTemporaryVisibility(false)));
            if (SelectedLayout != null && ! offOnly)
                SelectedLayout.ForEach(w => w.ReferenceMonitor.SetTemporaryVisibility(true));
        }

        void SelectedLayout_DetectionUpdated(object sender, EventArgs e)
        {
            RefreshCoverageGraph();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Restores every project monitor's own visibility; the next step hides the Optimal
            // layouts' monitors again after this restore.
            CFDProject.CurrentCFDProject.AllMonitors.ToList().ForEach(m => m.ReturnFromTemporaryVisibility());

            if (Layouts.Any(l => l.OptimizationAlgorithmUsed == OptimizationAlgorithm.Optimal))
                Layouts.Where(l => l.OptimizationAlgorithmUsed == OptimizationAlgorithm.Optimal).ToList().ForEach(l => l.ForEach(w => w.ReferenceMonitor.SetTemporaryVisibility(false)));
            if (SelectedLayout != null)
                SelectedLayout.DetectionUpdated -= SelectedLayout_DetectionUpdated;
            // Closes every open DetectionMatrix window, not only those showing this window's
            // layouts.
            Application.Current.Windows.OfType<DetectionMatrix>().ToList().ForEach(w => w.Close());

            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }

        /// <summary>
        /// Draws the selected layout unless another one is given. With auto basis checked, the
        /// layout's PrimaryAnalysisType is used and the combobox is synced to it; setting the
        /// combobox raises SelectionChanged, but that handler does nothing while auto basis is
        /// checked, so this does not redraw twice.
        /// </summary>
        void RefreshCoverageGraph(DetectorSet layout = null)
        {
            if (layout == null)
                layout = SelectedLayout;

            if (layout != null)
            {
                RiskDataType type;
                if (checkboxAutoBasis.IsChecked == true)
                {
                    type = layout.PrimaryAnalysisType;
                    if (GetTypeFromCombobox() != type)
                        SetTypeInCombobox(type);
                }
                else
                    type = GetTypeFromCombobox();

                // Yields two histories, Lo for alarm and Hi for control, each plotted as its own
                // line in a new SeriesCollection that replaces the bound one.
                layout.GetCoverageHistories(type, out List<double> coverageHistoryLo, out List<double> coverageHistoryHi);

                SeriesCollection = new SeriesCollection();
                AddCoverageData(coverageHistoryLo, "Alarm Coverage", System.Windows.Media.Colors.Blue);
                AddCoverageData(coverageHistoryHi, "Control Coverage", System.Windows.Media.Colors.Red);

                PropertyChanged.RaiseFromUI(this, "SeriesCollection");
            }
        }

        /// <summary>
        /// The combobox index is cast straight to RiskDataType, so the combobox items must be in
        /// the same order as the enum values; before the combobox exists, Scenario is returned.
        /// </summary>
        RiskDataType GetTypeFromCombobox()
        {
            if (typeCombobox == null)
                return RiskDataType.Scenario;
            else
                return (RiskDataType)typeCombobox.SelectedIndex;
        }

        void SetTypeInCombobox(RiskDataType type)
        {
            if (typeCombobox != null)
                typeCombobox.SelectedIndex = (int)type;
        }

        /// <summary>
        /// Starts each line at (0,0), then plots entry i at x = i + 1. For example, a history of
        /// [40, 65, 80] gives points (0,0), (1,40), (2,65), (3,80).
        /// </summary>
        void AddCoverageData(List<double> coverageHistory, string name, System.Windows.Media.Color color)
        {
            var series = new LineSeries
            {
                Title = name,
                Values = new ChartValues<ObservablePoint> { }
            };

            series.Values.Add(new ObservablePoint(0, 0));
            for (int i = 0; i < coverageHistory.Count; i++)
                series.Values.Add(new ObservablePoint(i + 1, coverageHistory[i]));

            // Drawn as a straight, unfilled line with no point markers.
            series.PointGeometry = null;
            series.Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            series.LineSmoothness = 0;
            series.Stroke = new SolidColorBrush(color);

            SeriesCollection.Add(series);
        }
 
        private void menuItem_FitToView_Click(object sender, RoutedEventArgs e)
        {
            numDetectorsPlotter.AxisX[0].MinValue = 0;
            // NaN lets LiveCharts pick the X maximum automatically, while Y is pinned to 0–100.
            numDetectorsPlotter.AxisX[0].MaxValue = double.NaN;

            numDetectorsPlotter.AxisY[0].MinValue = 0;
            numDetectorsPlotter.AxisY[0].MaxValue = 100;

            e.Handled = true;
        }

        private void menuItem_SaveScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Utilities.SaveScreenshotToFile(numDetectorsPlotter, false);
            e.Handled = true;
        }

        private void menuItem_CopyScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Utilities.SaveScreenshotToClipboard(numDetectorsPlotter, false);
            e.Handled = true;
        }

        /// <summary>
        /// Checks are made in this order: at least one point or open-path location is selected,
        /// unless the algorithm is Optimal; the Probability basis is rejected; Optimal needs both
        /// voting values at zero. When evaluating with no algorithm and more than 100 detectors,
        /// any answer other than Yes cancels the run.
        /// </summary>
        private void buttonRun_Click(object sender, RoutedEventArgs e)
        {
            // check for errors
            var numPoint = PublicSettings.GroupFilteredPointDetectorLocations().Count;
            var numLines = PublicSettings.GroupFilteredOpenPathDetectorLocations().Count;
            if (numPoint + numLines == 0 && PublicSettings.Algorithm != OptimizationAlgorithm.Optimal)
            {
                InsightApp.IssueInfo("Please select some point and open-path detector locations to run the optimization.", "Gas Detector Optimization");
                return;
            }

            if (PublicSettings.Type == RiskDataType.Probability)
            {
                InsightApp.IssueInfo("Probability target basis is not defined for gas detector optimization analysis.", "Gas Detector Optimization");
                return;
            }

            if (PublicSettings.Algorithm == OptimizationAlgorithm.Optimal && (PublicSettings.ControlVoting != 0 || PublicSettings.AlarmVoting != 0))
            {
                InsightApp.IssueInfo("The optimal algorithm is currently only implemented for 'Lo' Alarm and 'Lo-Lo' Control Settings.", "Gas Detector Optimization");
                return;
            }

            if (PublicSettings.Algorithm == OptimizationAlgorithm.None && numPoint + numLines > 100)
                if (InsightApp.IssueYesNoCancelWarning((numPoint + numLines).ToString() + " detectors have been selected for layout evaluation.\n\nAre you sure you want to evaluate this layout?", "Evaluate Layout") != MessageBoxResult.Yes)
                    return;

            if (Analysis == null)
                return;

            // With no octree loaded the run is deferred until the asynchronous wake finishes;
            // otherwise it starts at once.
            if (Analysis.Octree == null)
            {
                // If velocity field is not loaded, we have to wake...
                Analysis.WakeComplete += Analysis_WakeComplete_Run;
                Analysis.Wake(false, true);
            }
            else
                RunAnalysis();
        }

        private void Analysis_WakeComplete_Run(object sender, EventArgs e)
        {
            (sender as Insight.Risk.RiskAnalysis).WakeComplete -= Analysis_WakeComplete_Run;
            RunAnalysis();
        }

        private void RunAnalysis()
        {
            // Created here so that Optimization_WorkComplete can always add the result to it.
            if (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts == null)
                CFDProject.CurrentCFDProject.SavedGasDetectorLayouts = new ObservableCollection<DetectorSet>();

            InsightApp.Current.NewNotificationWindow("Gas Detector Optimization", PublicSettings.Algorithm == OptimizationAlgorithm.None ? "Evaluating Layout" : "Calculating optimized layout", null, false, true);
            InsightApp.Current.AddWorkUnit(Optimization_DoWork, Optimization_WorkComplete, PublicSettings.Algorithm == OptimizationAlgorithm.None ? "Evaluating Layout" : "Calculating optimized layout");            
        }

        /// <summary>
        /// Fills calculatedLayout according to the chosen algorithm: Greedy runs the greedy search,
        /// Optimal runs OptimalRun through the greedy algorithm and then builds new monitors, and
        /// None evaluates the selected locations as a fixed layout.
        /// </summary>
        private void Optimization_DoWork()
        {
            calculatedLayout = null;
            if (PublicSettings.Algorithm == OptimizationAlgorithm.Greedy)
            {
                GreedyAlgorithm ga = new GreedyAlgorithm(Analysis);
                calculatedLayout = ga.Run(PublicSettings);
            }
            else if (PublicSettings.Algorithm == OptimizationAlgorithm.Optimal)
            {
                // We test the optimal result on the same greedy algorithm
                GreedyAlgorithm ga = new GreedyAlgorithm(Analysis);
                calculatedLayout = ga.OptimalRun(PublicSettings);

                int index = 1;
                // Each location gets a new light sky blue monitor point named "Optimal Location
                // 1", "Optimal Location 2" and so on; these are the monitors that View shows and
                // hides and that RemoveSelectedLayout deletes.
                foreach(PointDetectorWrapper w in calculatedLayout)
                {
                    w.ReferenceMonitor = new MonitorPoint(w.Location.X, w.Location.Y, w.Location.Z, "Optimal Location " + index.ToString()) {Color = System.Drawing.Color.LightSkyBlue};
                    index++;
                }
            }
            else if (PublicSettings.Algorithm == OptimizationAlgorithm.None)
            {
                // We then "evaluate" the selected layout by treating all detectors as above setpoint for every scenario
                calculatedLayout = new DetectorSet(Analysis);

                // Point detector wrappers come first, followed by open-path wrappers, both from
                // the group-filtered locations.
                var detectors = PublicSettings.GroupFilteredPointDetectorLocations().Select(mp => new PointDetectorWrapper(mp)).ToList<DetectorWrapper>().Concat(
                    PublicSettings.GroupFilteredOpenPathDetectorLocations().Select(mp => new OpenPathDetectorWrapper(mp))).ToList();

                // Point monitors use the point detection levels, and line monitors use the
                // open-path line-integral levels.
                detectors.Where(d => d.ReferenceMonitor is MonitorPoint).ToList().ForEach(d => d.CreateDetectionArray(Analysis, PublicSettings.DetectionLevelLo, PublicSettings.DetectionLevelHi));
                detectors.Where(d => d.ReferenceMonitor is MonitorLine).ToList().ForEach(d => d.CreateDetectionArray(Analysis, PublicSettings.OpenPathDetectionLevelLo, PublicSettings.OpenPathDetectionLevelHi));

                calculatedLayout.AddRange(detectors);
                // Reordering returns a new set, which replaces calculatedLayout before the
                // detected alarm and control results are worked out.
                calculatedLayout = calculatedLayout.ReorderByDistance(PublicSettings);

                calculatedLayout.SetDetectedAlarmAndControl();
            }
        }

        /// <summary>
        /// Stamps the layout with the thresholds, voting, algorithm, notes, name and basis used, so
        /// it can be shown and exported later with no reference to the settings, which may change.
        /// It then saves the layout to both collections.
        /// </summary>
        private void Optimization_WorkComplete()
        {
            if (calculatedLayout != null)
            {
                calculatedLayout.PointAlarmSettingLo = new GasConcentration(PublicSettings.DetectionLevelLo);
                calculatedLayout.PointAlarmSettingHi = new GasConcentration(PublicSettings.DetectionLevelHi);
                calculatedLayout.OpenPathAlarmSettingLo = new GasConcentrationLineIntegral(PublicSettings.OpenPathDetectionLevelLo);
                calculatedLayout.OpenPathAlarmSettingHi = new GasConcentrationLineIntegral(PublicSettings.OpenPathDetectionLevelHi);

                calculatedLayout.AlarmVoting = PublicSettings.AlarmVoting;
                calculatedLayout.ControlVoting = PublicSettings.ControlVoting;

                calculatedLayout.OptimizationAlgorithmUsed = PublicSettings.Algorithm;

                if (PublicSettings.Algorithm == OptimizationAlgorithm.Greedy)            
                    calculatedLayout.Notes = "Greedy Algorithm, generated " + DateTime.Now.ToString();                
                else if (PublicSettings.Algorithm == OptimizationAlgorithm.Genetic)
                    calculatedLayout.Notes = "Genetic Algorithm, generated " + DateTime.Now.ToString();
                else if (PublicSettings.Algorithm == OptimizationAlgorithm.None)
                    calculatedLayout.Notes = "Layout evaluation, " + DateTime.Now.ToString();
                else if (PublicSettings.Algorithm == OptimizationAlgorithm.Optimal)
                    calculatedLayout.Notes = "Optimal Layout, generated, " + DateTime.Now.ToString();              

                // Optimal layouts always get the fixed name "Optimal Layout". Other layouts are
                // numbered from the project count plus one in two digits: with 4 saved, the name
                // is "Gas Detector Layout 05", which MakeNameUnique changes if that name is taken.
                if (PublicSettings.Algorithm == OptimizationAlgorithm.Optimal)
                                calculatedLayout.Name = "Optimal Layout";
                else                
                    calculatedLayout.Name = Utilities.MakeNameUnique("Gas Detector Layout " + (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Count + 1).ToString("00"), CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Select(d => d.Name).ToList(), true);

                calculatedLayout.PrimaryAnalysisType = PublicSettings.Type;

                CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Add(calculatedLayout);
                Layouts.Add(calculatedLayout);
                PropertyChanged.Raise(this, "Layouts");
            }                        

            // This also runs when the result is null, which clears the selection and hides the
            // layout monitors.
            SelectedLayout = calculatedLayout;

            // The message combines the mode and the outcome, for example "Optimization Complete"
            // or "Evaluation Failed".
            InsightApp.Current.NotificationWindow.HideWindow((PublicSettings.Algorithm == OptimizationAlgorithm.None ? "Evaluation " : "Optimization ") + (calculatedLayout != null ? "Complete" : "Failed"), calculatedLayout != null, 1);
        }
               
        private void TypeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The checkbox can still be null if this fires while the XAML is loading. While auto
            // basis is on, the layout's own type drives the chart, so manual changes are ignored.
            if (checkboxAutoBasis != null)
                if (checkboxAutoBasis.IsChecked != true)
                    RefreshCoverageGraph();
        }

        private void CheckboxAutoBasis_Checked(object sender, RoutedEventArgs e)
        {
            RefreshCoverageGraph();
        }

        private void CheckboxAutoBasis_Unchecked(object sender, RoutedEventArgs e)
        {
            RefreshCoverageGraph();
        }

        private void export_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedLayout != null)
                if (SelectedLayout.Count > 0)
                    SelectedLayout.Export();
        }

        private void exportMatrix_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedLayout != null)
            if (SelectedLayout.Count > 0)
                SelectedLayout.ExportDetectionMatrix();
        }

        /// <summary>
        /// Keeps at most one DetectionMatrix window per layout: an existing one is restored and
        /// brought to the front instead of opening another.
        /// </summary>
        private void showMatrix_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedLayout != null)
                if (SelectedLayout.Count > 0)
                {
                    // if window is already open, bring it to the front and return
                    foreach(var window in Application.Current.Windows.OfType<DetectionMatrix>())
                        if (window.Layout == SelectedLayout)
                        {
                            window.WindowState = WindowState.Normal;
                            window.Activate();
                            window.Focus();
                            return;
                        }

                    var w = new DetectionMatrix(SelectedLayout, PublicSettings);
                    w.Show();
                }
        }

        private void exportCoverage_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedLayout != null)
                if (SelectedLayout.Count > 0)
                    SelectedLayout.ExportCoverageData();
        }

        private void removeSelected_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedLayout();
        }

        private void createNewRiskData_Click(object sender, RoutedEventArgs e)
        {
            // The copy keeps only the simulations that are not in the layout's Lo (alarm) detected
            // set, and it is named after the layout.
            if (SelectedLayout != null)
                Analysis.Copy(Analysis.AllSimulations.Except(SelectedLayout.DetectedSimulationsLo).ToList(), Analysis.Name + " (undetected by " + SelectedLayout.Name + ")");
        }

		private void createNewGroup_Click(object sender, RoutedEventArgs e)
		{
			if(SelectedLayout != null)
			{
				List<Monitor> monitors = SelectedLayout.Select(m => m.ReferenceMonitor).ToList();

				// see if there is a group with these exact same monitors already
				if (CFDProject.CurrentCFDProject.MonitorGroups.Any(g => g.Monitors.Count == monitors.Count && monitors.Intersect(g.Monitors).Count() == monitors.Count))
				{
					InsightApp.IssueInfo("There is already a group in the project that contains these monitors", "Duplicate Group");
					return;
				}

				MonitorGroup newGroup = new MonitorGroup(SelectedLayout.Name);
				CFDProject.CurrentCFDProject.MonitorGroups.Add(newGroup);
				// Each monitor's Group is set to the new group, and the notifications that follow
				// refresh the group lists, display objects and viewport.
				monitors.ForEach(m => 
				{
					m.Group = newGroup;
				});
				MonitorGroup.NotifyGroupChanged();
				CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
				AppViewModel.InvalidateViewport(false);
				InsightApp.NewPunchyNotificationWindow("Monitor Group", "Monitor group created.", 2, this, false);
			}
		}
	}
}
