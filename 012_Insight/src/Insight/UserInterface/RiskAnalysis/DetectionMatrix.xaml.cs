/*
 * Shows a grid of a detector layout's included simulations against the detectors picked in a list
 * box, in a window owned by the main window. Each row is an object array: five fixed cells, then
 * one cell per picked detector. Changes to the detector selection, the filter combo box, the
 * project or a moved monitor point all go through UpdateDataGrid. That method first replaces the
 * detector columns and then refills the rows, so columns and row cells stay in step. Handlers
 * hooked to project and monitor events in the constructor are removed when the window closes.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Insight.CFD;
using Insight.Risk;
using InFlux.ViewModels;
using Insight.Risk.Optimization;

namespace Insight.UserInterface.RiskAnalysis
{
	/// <summary>
	/// Interaction logic for DetectionMatrix.xaml
	/// </summary>
	public partial class DetectionMatrix : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DetectorSet Layout { get; set; }
        public GasDetectorOptimizationSettings OptmizationSettings { get; set; }

        /// <summary>
        /// Setting true clears and reselects every list item, which raises the list's
        /// SelectionChanged and so rebuilds the grid once the window is loaded; setting false keeps
        /// the current selection as it is.
        /// </summary>
        public bool SelectAllPoints
        {
            get
            {
                return selectAllPoints;
            }
            set
            {
                selectAllPoints = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectAllPoints");
                UpdateMonitorPointString();

                if (selectAllPoints)
                {
                    listBoxMonitorPoints.UnselectAll();
                    listBoxMonitorPoints.SelectAll();
                }
            }
        }
        private bool selectAllPoints = true;

        public bool AutoHide 
        {
            get { return autoHide; }
            set
            {
                autoHide = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoHide");
                UpdateDataGrid();
            }
        }
        private bool autoHide = true;

        /// <summary>
        /// Built fresh on each read from the list box's current selection, and items that are not
        /// DetectorWrapper come through as null. Position j in this list is grid column j + 5 and
        /// row cell j + 5.
        /// </summary>
        public List<DetectorWrapper> SelectedDetectors
        {
            get
            {
                List<DetectorWrapper> monitors = new List<DetectorWrapper>();
                for (int i = 0; i < listBoxMonitorPoints.SelectedItems.Count; ++i)
                {
                    monitors.Add(listBoxMonitorPoints.SelectedItems[i] as DetectorWrapper);
                }
                return monitors;
            }
        }

        /// <summary>
        /// Set only by UpdateMonitorPointString, which raises the change notice itself because this
        /// auto-property does not.
        /// </summary>
        public string MonitorPointString { get; set; }

        /// <summary>
		/// Initializes a new instance of the <see cref="DetectionMatrix"/> class.
		/// </summary>
        public DetectionMatrix(DetectorSet layout, GasDetectorOptimizationSettings settings)
		{
            Layout = layout;
            OptmizationSettings = settings;
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this window's properties from the start.
            this.DataContext = this;
			
			this.InitializeComponent();

            Owner = Application.Current.MainWindow;
			Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            // The window is not loaded yet, so the SelectionChanged raised here skips the grid;
            // the grid and label are built explicitly next.
            SelectAllPoints = true;
            UpdateDataGrid();
            UpdateMonitorPointString();

            // PointMoved is a static event, so it keeps a reference to this window until
            // DetectionMatrix_Closing detaches both handlers.
            AppViewModel.Current.ProjectChanged += Current_ProjectChanged;
            Insight.CFD.PostProcessing.MonitorPoint.PointMoved += MonitorPoint_PointMoved;            
		}

		/// <summary>
		/// Clears and repopulates the data grid
		/// </summary>
		private void UpdateDataGrid()
        {
            // While simulation post-processing data is being updated, the rebuild is skipped and
            // the grid keeps its old content until the next trigger.
            if (Insight.CFD.CFDSimulationWrapper.UpdatingPostData)
            {
                return;
            }

            GenerateColumns();
			GenerateData();
		}        

        // Get a list of indices of the simulations that will be reported in the datagrid for which the boolean value determines what is reported in the detection matrix
        private List<int> GetReportingSimulationsMap()
        {
            // Returns indices into IncludedSimulations, chosen by whichever combo box item is
            // selected; if none of the known items is selected, every index is returned.
            List<CFDSimulationWrapper> simulations = Layout.AssociatedRiskAnalysis.IncludedSimulations;
            List<int> map = Enumerable.ToList(Enumerable.Range(0, simulations.Count));
            List<DetectorWrapper> Detectors = SelectedDetectors;

            if (cboxItemShowAll.IsSelected)
            {
                return map;
            }
            else if (cboxItemShowAllDetected.IsSelected || cboxItemShowAllUndetected.IsSelected)
            {
                // show[i] becomes true when any selected detector detects simulation i at either
                // level. With no detectors selected all stay false, so the detected filter yields
                // no rows and the undetected filter yields every simulation.
                bool[] show = new bool[simulations.Count];
                foreach (DetectorWrapper monitor in Detectors)
                {
                    for (int i = 0; i < simulations.Count; ++i)
                    {
                        if (show[i])
                            continue;

                        if (monitor.DetectionArrayHi[i] || monitor.DetectionArrayLo[i])
                        {
                            show[i] = true;
                        }
                    }
                }

                if (cboxItemShowAllDetected.IsSelected)
                {
                    return map.Where(i => show[i]).ToList();
                }
                else
                {
                    return map.Where(i => !show[i]).ToList();
                }
            }
            else if (cboxItemContributingDetectionsOnlyAlarm.IsSelected || cboxItemContributingDetectionsOnlyControl.IsSelected || cboxItemContributingDetectionsOnlyBoth.IsSelected)
            {
                //map the indices of the detector layout to the equivalent indices in the simulation list
                List<int> layoutIndices = Insight.Common.Utilities.GetMap(Layout, Detectors, true);
                //map the indices of the simulations that are included in the detection matrix
                List<CFDSimulationWrapper> contributingSimulations = new List<CFDSimulationWrapper>();
                // Each selected detector is judged only against the detectors before it in layout
                // order. For a selected detector at layout index 2, withoutDetector holds
                // detectors 0 and 1 and withDetector holds 0 to 2; a simulation detected by the
                // second set and not the first counts as contributed. A simulation already
                // detected by earlier detectors is not credited to a later one.
                for (int i = 0; i < layoutIndices.Count; ++i)
                //iterate over all the detector layouts by adding one detector at a time and comparing which simulations get detected.  Include the difference in the map if alarm or control changed when adding a detector
                {
                    // Both trial sets copy the layout's alarm and control voting, so detection is
                    // decided under the same rules as the full layout.
                    DetectorSet withoutDetector = new DetectorSet(Layout.AssociatedRiskAnalysis, OptmizationSettings) { AlarmVoting = Layout.AlarmVoting, ControlVoting = Layout.ControlVoting };
                    withoutDetector.AddRange(Layout.GetRange(0, layoutIndices[i]));
                    withoutDetector.SetDetectedAlarmAndControl();

                    DetectorSet withDetector = new DetectorSet(Layout.AssociatedRiskAnalysis, OptmizationSettings) { AlarmVoting = Layout.AlarmVoting, ControlVoting = Layout.ControlVoting };
                    withDetector.AddRange(Layout.GetRange(0, layoutIndices[i] + 1));
                    withDetector.SetDetectedAlarmAndControl();
                    if (cboxItemContributingDetectionsOnlyAlarm.IsSelected)
                    {
                        contributingSimulations.AddRange(Enumerable.Except(withDetector.DetectedAlarm, withoutDetector.DetectedAlarm));
                    }
                    else if (cboxItemContributingDetectionsOnlyControl.IsSelected)
                    {
                        contributingSimulations.AddRange(Enumerable.Except(withDetector.DetectedControl, withoutDetector.DetectedControl));
                    }
                    else
                    {
                        contributingSimulations.AddRange(Enumerable.Concat(Enumerable.Except(withDetector.DetectedAlarm, withoutDetector.DetectedAlarm), Enumerable.Except(withDetector.DetectedControl, withoutDetector.DetectedControl)));
                    }
                    // Duplicates are dropped on every pass, since one simulation can be
                    // contributed by several detectors, or by both alarm and control in the
                    // combined mode.
                    contributingSimulations = contributingSimulations.Distinct().ToList();

                }
                // Converts the contributing simulations back to their positions in
                // IncludedSimulations, the same indexing used by the detection arrays in
                // GenerateData.
                return Insight.Common.Utilities.GetMap(Layout.AssociatedRiskAnalysis.IncludedSimulations, contributingSimulations, true);
            }
            else
            {
                return map;
            }
        }
        
		/// <summary>
		/// Removes all the columns that were generated and then creates the columns needed based on the selected monitors.
		/// </summary>
		private void GenerateColumns()
        {
            // The first five columns pair with row cells 0 to 4 filled in GenerateData. Any column
            // after them is a detector column from an earlier call.
            while (dataGrid.Columns.Count > 5)
            {
                dataGrid.Columns.Remove(dataGrid.Columns.Last());
            }

            List<DetectorWrapper> monitors = SelectedDetectors;
            for (int i = 0; i < monitors.Count; ++i)
            {
                // The binding path "[5]", "[6]" and so on indexes into each row's object array, so
                // the first selected detector reads cell 5.
                AddTextColumn(monitors[i].ReferenceMonitor.Name, "[" + (i + 5).ToString() + "]");
            }
        }

		/// <summary>
		/// Clears the data grid, then adds each dataset one by one, including only the number of monitors needed.
		/// </summary>
		private void GenerateData()
        {
            List<CFDSimulationWrapper> simulations = Layout.AssociatedRiskAnalysis.IncludedSimulations;
            List<int> rmap = GetReportingSimulationsMap();
            List<object[]> data = new List<object[]>(simulations.Count);
            object[] tempData;
            List<DetectorWrapper> monitors = SelectedDetectors;
            // Five fixed cells plus one per selected detector; for example, three detectors give
            // eight cells per row.
            int boundCount = monitors.Count + 5;
            // Recomputes the layout's alarm and control detection lists before they are read for
            // the YES/NO cells.
            Layout.SetDetectedAlarmAndControl();

            foreach (int i in rmap)
            {
                tempData = new object[boundCount];
                // Simulations that are not InflowSimulation produce no row.
                InflowSimulation sim = simulations[i] as InflowSimulation;
                if (sim != null)
                {
                    tempData[0] = sim;
                    tempData[1] = sim.ScenarioFrequency;
                    tempData[2] = sim.Risk;
                    tempData[3] = Layout.DetectedAlarm.Contains(sim) ? "YES" : "NO";
                    tempData[4] = Layout.DetectedControl.Contains(sim) ? "YES" : "NO";

                    for (int j = 0; j < monitors.Count; ++j)
                    {
                        // A high-level detection is shown in preference to a low-level one. The
                        // arrays are indexed by the simulation's position in IncludedSimulations,
                        // not by the row number, so filtered-out simulations leave no gaps.
                        if (monitors[j].DetectionArrayHi[i])
                        {
                            tempData[j + 5] = "⨂";
                        }
                        else if (monitors[j].DetectionArrayLo[i])
                        {
                            tempData[j + 5] = "o";
                        }
                        else
                        {
                            tempData[j + 5] = "";
                        }
                    }
                    data.Add(tempData);
                }
            }
            // A new list is assigned on each rebuild, so the grid rebinds to it and does not track
            // later changes.
            dataGrid.ItemsSource = data;
        }

		/// <summary>
		/// Adds a column with the given header and with binding to the specified member.
		/// </summary>
		/// <param name="header">String to be used as the column header</param>
		/// <param name="binding">Path of the property to bind</param>
		/// <param name="sortable">Should this column allow sorting?</param>
		private void AddTextColumn(string header, string binding = null, bool sortable = false)
        {
            DataGridTextColumn dgcol = new DataGridTextColumn()
            {
                Header = header,
            };
            // Without a binding path the column has no binding and shows no data.
            if (!string.IsNullOrEmpty(binding))
            {
                dgcol.Binding = new Binding(binding);
            }
            dgcol.CanUserSort = sortable;
            dataGrid.Columns.Add(dgcol);
        }

        /// <summary>
		/// Iterates through the monitor point list and creates a string containing each.
		/// </summary>
		private void UpdateMonitorPointString()
        {
            // Before the list box exists the count is 0. In a five-detector layout, five selected
            // gives "All Detectors", one gives "1 detector selected" and three give "3 detectors
            // selected".
            int count = listBoxMonitorPoints == null ? 0 : SelectedDetectors.Count;
            MonitorPointString = count == Layout.Count ? "All Detectors" : count.ToString() + (count == 1 ? " detector" : " detectors") + " selected";
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MonitorPointString");
        }
        
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            // The export is made by the layout itself and receives none of this window's filter or
            // detector selection.
            Layout.ExportDetectionMatrix();
        }		

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void menuItemUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateDataGrid();
        }

        private void Current_ProjectChanged(object sender, EventArgs e)
        {
            UpdateDataGrid();
        }

        private void MonitorPoint_PointMoved(object sender, EventArgs e)
        {
            UpdateDataGrid();
        }

		private void DetectionMatrix_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaching here lets the closed window be released; focus then returns to the main
            // window.
            AppViewModel.Current.ProjectChanged -= Current_ProjectChanged;
            Insight.CFD.PostProcessing.MonitorPoint.PointMoved -= MonitorPoint_PointMoved;
            Application.Current.MainWindow.Activate();
			Application.Current.MainWindow.Focus();
		}

        #region popup
        private void popup_Click(object sender, RoutedEventArgs e)
        {
            // Closes whichever popup raised the click.
            Popup p = sender as Popup;
            if (p != null)
                p.IsOpen = false;
        }

        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

        }

        #endregion

        #region database

        private void buttonMonitorPoints_Click(object sender, RoutedEventArgs e)
        {
            popupMonitorPoints.IsOpen = true;
            // When the popup closes, the button is unchecked so its state matches the popup.
            popupMonitorPoints.Closed += (senderClosed, eClosed) =>
            {
                buttonMonitorPoints.IsChecked = false;
            };
        }
        #endregion

        #region event handlers

        private void listBoxMonitorPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMonitorPointString();
            // During construction the rebuild is skipped, because the constructor builds the grid
            // itself afterwards.
            if (IsLoaded)
            {
                UpdateDataGrid();
            }
        }
        private void cboxShowType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A filter change only alters which rows appear, but the whole grid, columns included,
            // is rebuilt.
            if (IsLoaded)
            {
                UpdateDataGrid();
            }
        }

        #endregion
    }
}
