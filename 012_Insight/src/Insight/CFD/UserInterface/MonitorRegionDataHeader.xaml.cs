/*
 * A WPF header control that lets the user choose one monitor region or several, a gas-cloud
 * quantity and a time mode (start, at a time, final or peak), then fetches the matching dispersion
 * data for every completed simulation. GenerateData is the single path to new data. The
 * constructor, the selection handlers, the property setters and project changes all call it. It
 * does nothing while Hold is set or before the control has loaded, and each time it does fetch
 * data it raises DataChanged. The single-region mode fills AnalysisData and CustomData, and the
 * multi-select mode fills Data. SetFrom copies another header's state under Hold, so listeners get
 * one DataChanged instead of one per setter.
 */
using Insight.CFD.PostProcessing;
using Insight.Common;
using InFlux.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Insight.CFD.UserInterface
{
    public partial class MonitorRegionDataHeader : UserControl, INotifyPropertyChanged
    {
        #region [fields and properties]
        /// <summary>
        /// Defaults to true, so the plot button is shown unless a consumer sets this to false.
        /// </summary>
        internal static readonly DependencyProperty ShowPlotButtonProperty = DependencyProperty.Register("ShowPlotButton", typeof(bool), typeof(MonitorRegionDataHeader), new PropertyMetadata(true));
        public bool ShowPlotButton
        {
            get { return (bool)GetValue(ShowPlotButtonProperty); }
            set { SetValue(ShowPlotButtonProperty, value); }
        }
        /// <summary>
        /// Defaults to true, so the volume selector is shown unless turned off.
        /// </summary>
        internal static readonly DependencyProperty ShowVolumesComboboxProperty = DependencyProperty.Register("ShowVolumesCombobox", typeof(bool), typeof(MonitorRegionDataHeader), new PropertyMetadata(true));
        public bool ShowVolumesCombobox
        {
            get { return (bool)GetValue(ShowVolumesComboboxProperty); }
            set { SetValue(ShowVolumesComboboxProperty, value); }
        }
        /// <summary>
        /// Defaults to false. This switches GenerateData and HasData between the single-region
        /// fields and the Data matrix.
        /// </summary>
        internal static readonly DependencyProperty MultiSelectRegionsProperty = DependencyProperty.Register("MultiSelectRegions", typeof(bool), typeof(MonitorRegionDataHeader), new PropertyMetadata(false));
        /// <summary>
        /// A region can still be MultiSelectRegions even if there's only one Monitor.
        /// </summary>
        public bool MultiSelectRegions
        {
            get { return (bool)GetValue(MultiSelectRegionsProperty); }
            set { SetValue(MultiSelectRegionsProperty, value); }
        }

        public ObservableCollection<CloudAnalysis> AnalysisData { get; set; }

        private MonitorRegion selectedRegion;
        /// <summary>
        /// Each assignment refreshes the data through GenerateData. During construction that call
        /// returns early because the control is not yet loaded.
        /// </summary>
        public MonitorRegion SelectedRegion
        {
            get { return selectedRegion; }
            set
            {
                selectedRegion = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(SelectedRegion));
                GenerateData();
            }
        }

        /// <summary>Convert the selected items back to a list of Monitors.</summary>
        public List<MonitorRegion> SelectedMonitorRegions
        {
            // In single-region mode the list always holds exactly one entry, and that entry is
            // null when the project has no regions.
            get
            {
                // for consumers who want multi-select, always assume some Monitor Regions were selected
                if (MultiSelectRegions)
                {
                    var selected = new List<MonitorRegion>();
                    for (int i = 0; i < listBoxMonitorRegions.SelectedItems.Count; i++)
                        selected.Add(listBoxMonitorRegions.SelectedItems[i] as MonitorRegion);
                    // Selected items that are not for data collection are dropped, so the count
                    // can be lower than the list box selection.
                    return selected.Where(mp => mp.Purpose == MonitorPurpose.DataCollection).ToList();
                }

                // for consumers who won't support multi-select, send back what we have
                else
                    return new List<MonitorRegion>() { SelectedRegion };
            }
        }

        public float?[,] CustomData { get; set; }

        public float?[,] Data { get; set; }

        public string MonitorRegionString { get; set; }

        private bool selectAllRegions = true;
        /// <summary>
        /// Setting this to true clears and then reselects every list item, which fires the list box
        /// selection handler. Setting it to false leaves the current selection unchanged but still
        /// refreshes the summary text.
        /// </summary>
        public bool SelectAllRegions
        {
            get
            {
                return selectAllRegions;
            }
            set
            {
                selectAllRegions = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectAllRegions));

                if (selectAllRegions)
                {
                    listBoxMonitorRegions.UnselectAll();
                    listBoxMonitorRegions.SelectAll();
                }

                UpdateMonitorRegionString();
            }
        }

        /// <summary>
        /// Runs a new query on every access, keeping only completed simulations of the current
        /// project.
        /// </summary>
        public List<InflowSimulation> ReportingSimulations
        {
            get
            {
                return CFDProject.CurrentCFDProject.InflowSimulations.Where(w => w.IsComplete).ToList();
            }
        }

        /// <summary>
        /// Transient options matter only if at least one completed simulation is transient.
        /// </summary>
        public bool TransientVisible { get { return ReportingSimulations.Any(w => w.Simulation.IsTransient); } }

        private double selectedTime;
        public double SelectedTime
        {
            get { return selectedTime; }
            set
            {
                // The value is compared before it is stored, so assigning the same time raises the
                // notification but triggers no refetch.
                var changed = selectedTime != value;
                selectedTime = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedTime));

                // A new time changes the results only in the "at time" mode.
                if (comboboxitemAtTime.IsSelected && changed)
                    GenerateData();
            }
        }

        /// <summary>
        /// Maps the time mode to a query time. Start gives 0, "at time" gives SelectedTime clamped
        /// to zero or more (for example -3 gives 0), and any other mode gives float.MaxValue.
        /// </summary>
        internal float RequestedTime
        {
            get
            {
                if (comboboxitemStart.IsSelected)
                    return 0;
                if (comboboxitemAtTime.IsSelected)
                    return (float)Math.Max(SelectedTime, 0);
                return float.MaxValue;
            }
        }

        internal bool RequestFinalData
        {
            // True whenever there are no transient simulations, whatever the combo box shows.
            // Callers then pass float.MaxValue instead of RequestedTime.
            get { return !this.TransientVisible || comboboxitemFinal.IsSelected; }
        }

        public event EventHandler DataChanged;
        public event EventHandler PlotClicked;
        private bool autohide = true;
        /// <summary>
        /// Changing this value refreshes the data at once.
        /// </summary>
        public bool AutoHide { get { return autohide; } set { autohide = value; GenerateData(); } }
        public bool PeakTransientSelected { get { return comboboxitemPeakValue.IsSelected; } }

        /// <summary>
        /// Checks whichever result fits the current mode: the Data matrix for multi-select, and the
        /// AnalysisData rows otherwise.
        /// </summary>
        public bool HasData
        {
            get
            {
                if (MultiSelectRegions)
                    return Data != null && Data.Length > 0;
                return AnalysisData != null && AnalysisData.Count > 0;
            }
        }

        public bool HasReportingSimulations
        {
            get { return ReportingSimulations != null && ReportingSimulations.Count > 0; }
        }
        #endregion

        public MonitorRegionDataHeader()
        {
            // This runs before InitializeComponent, so the named controls are still null.
            // GenerateData returns early here because IsLoaded is false.
            SelectedRegion = CFDProject.CurrentCFDProject.MonitorRegions.Count > 0 ? CFDProject.CurrentCFDProject.MonitorRegions[0] : null;
            DataContext = this;

            InitializeComponent();

            // Starts on the first standard cloud quantity.
            cboxVolumes.SelectedIndex = 0;
            // Selects every region, so the multi-select list begins fully selected.
            SelectAllRegions = true;

            // The app-wide view model holds this handler until UnsubscribeEvents removes it.
            AppViewModel.Current.ProjectChanged += Current_ProjectChanged;
            this.Loaded += MonitorRegionDataHeader_Loaded;
        }

        private void MonitorRegionDataHeader_Loaded(object sender, RoutedEventArgs e)
        {
            // cause it to calculate the nice inital display text for the number of monitors selected
            UpdateMonitorRegionString();
            // Detaches itself so the text is only computed on the first load.
            this.Loaded -= MonitorRegionDataHeader_Loaded;
        }

        private void Current_ProjectChanged(object sender, EventArgs e)
        {
            GenerateData();
        }

        internal void GenerateData()
        {
            // Every guard must pass. Hold is set during SetFrom, and fetching is skipped while the
            // wrapper updates post data, before load and when there is no region.
            if (!Hold && !CFDSimulationWrapper.UpdatingPostData && this.IsLoaded && SelectedRegion != null)
            {
                // The completed simulations are viewed through their base wrapper type, as the
                // static query helpers expect.
                var simulations = ReportingSimulations.ToList<CFDSimulationWrapper>();

                if (!MultiSelectRegions)
                {
                    AnalysisData = new ObservableCollection<CloudAnalysis>();
                    // The peak mode asks for maxima over time. Every other mode asks for values at
                    // one time, and final results use float.MaxValue.
                    var all = comboboxitemPeakValue.IsSelected ? CFDSimulationWrapper.GetAllDispersionDataMax(simulations, SelectedRegion) :
                        CFDSimulationWrapper.GetAllDispersionData(simulations, SelectedRegion, RequestFinalData ? float.MaxValue : RequestedTime);

                    // Row i of the result holds seven columns for simulation i. They are copied
                    // into this buffer before the row is built.
                    float?[] current = new float?[7];
                    for (int i = 0; i < simulations.Count; i++)
                    {
                        for (int j = 0; j < 7; j++)
                            current[j] = all[i, j];
                        AnalysisData.Add(new CloudAnalysis(simulations[i], current));
                    }

                    // ReportingSimulations is queried again here, so it uses the same
                    // completed-simulation filter as the rows above.
                    CustomData = comboboxitemPeakValue.IsSelected ? CFDSimulationWrapper.GetAllCustomDataMax(ReportingSimulations.ToList<CFDSimulationWrapper>(), SelectedRegion) :
                        CFDSimulationWrapper.GetAllCustomData(ReportingSimulations.ToList<CFDSimulationWrapper>(), SelectedRegion, RequestFinalData ? float.MaxValue : RequestedTime);
                }
                else
                {
                    // Only regions selected for data collection are queried.
                    var monitors = SelectedMonitorRegions.ToList<Monitor>();

                    string colDbName;
                    int[] newIndexMap = { 0, 1, 2, 3, 6, 4, 5 }; // delayedCombobox index to normal index
                    // Indices up to 6 are standard clouds, and higher indices count into the
                    // custom clouds. For example, index 4 maps to column 6, 5 to 4, and 8 to
                    // CustomGasClouds[1].
                    if (SelectedVolumeIndex <= 6)
                        colDbName = CloudAnalysis.VariableDbColumn(newIndexMap[SelectedVolumeIndex]);
                    else
                        colDbName = CFDProject.CurrentCFDProject.CustomGasClouds[SelectedVolumeIndex - 7].DbColumnName();

                    Data = comboboxitemPeakValue.IsSelected ? CFDSimulationWrapper.GetMonitorDataMax(simulations, monitors, null, colDbName) :
                        CFDSimulationWrapper.GetMonitorData(simulations, monitors, null, colDbName, RequestFinalData ? float.MaxValue : RequestedTime);
                }

                // Listeners are told after either branch has stored its result.
                DataChanged?.Invoke(this, null);
            }
        }

        private void comboboxTransient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenerateData();
        }

        private void UpdateMonitorRegionString()
        {
            // Before the list box exists the count is 0. In single-region mode it is always 1,
            // giving "1 Region selected"; three regions give "3 Regions selected".
            int count = listBoxMonitorRegions == null ? 0 : SelectedMonitorRegions.Count;
            MonitorRegionString = count.ToString() + (count == 1 ? " Region" : " Regions") + " selected";
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MonitorRegionString");
        }

        /// <summary>Clicks of items in the Monitor Region popup will close the popup</summary>
        private void popup_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Popup popup)
                popup.IsOpen = false;
        }

        /// <summary>Clicking the button will open the Monitor Region popup</summary>
        private void buttonMonitorRegions_Click(object sender, RoutedEventArgs e)
        {
            popupMonitorRegions.IsOpen = true;

            // A handler is added on every click. Each one unchecks the toggle button once the
            // popup closes.
            popupMonitorRegions.Closed += (senderClosed, eClosed) =>
                {
                    buttonMonitorRegions.IsChecked = false;
                };
        }

        private void buttonPlot_Click(object sender, RoutedEventArgs e)
        {
            PlotClicked?.Invoke(this, null);
        }

        /// <summary>
        /// Seven fixed labels whose positions match the standard indices in SelectedVolumeIndex.
        /// Custom clouds follow after them.
        /// </summary>
        public static ObservableCollection<string> StandardClouds { get { return standardClouds; } }
        private static ObservableCollection<string> standardClouds = new ObservableCollection<string>()
        {
            "Volume LFL-100%, m³",
            "Volume LFL-UFL, m³",
            "ESV LFL-100%, m³",
            "ESV LFL-UFL, m³",
            "Q9 Volume, m³",
            "Mass LFL-100%, kg",
            "Mass LFL-UFL, kg"
        };

        public int SelectedVolumeIndex
        {
            get
            {
                // Before InitializeComponent the combo box is null, so index 0 is reported.
                if (cboxVolumes == null) return 0;

                // An empty selection (-1) is reported as 0, so lookups never use a negative index.
                return Math.Max(cboxVolumes.SelectedIndex, 0);
            }
            set
            {
                if (cboxVolumes != null)
                    cboxVolumes.SelectedIndex = Math.Max(value, 0);
            }
        }

        public string SelectedVolumeString
        {
            get
            {
                // Indices 0 to 6 are standard labels. Index 9, for example, becomes custom cloud 2
                // with a cubic-metre unit added.
                if (SelectedVolumeIndex <= StandardClouds.Count - 1)
                    return StandardClouds[SelectedVolumeIndex];

                int customCloudIndex = SelectedVolumeIndex - StandardClouds.Count;
                return CFDProject.CurrentCFDProject.CustomGasClouds[customCloudIndex].ToString() + ", m³";
            }
        }

        private void cboxVolumes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the selection change caused by setting the index in the constructor.
            if (this.IsLoaded)
                GenerateData();
        }

        private void listBoxMonitorRegions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // During SetFrom, selection changes neither update the text nor refetch.
            if (!Hold)
            {
                UpdateMonitorRegionString();
                GenerateData();
            }
        }

        #region [INotifyPropertyChanged]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Copies the selection, the cloned results and the time mode from another header without
        /// refetching. Hold blocks the GenerateData calls that the setters would trigger.
        /// </summary>
        internal void SetFrom(MonitorRegionDataHeader another)
        {
            Hold = true;

            SelectedVolumeIndex = another.SelectedVolumeIndex;
            SelectedRegion = another.SelectedRegion;
            AnalysisData = another.AnalysisData.DeepClone();
            CustomData = another.CustomData.DeepClone();
            Data = another.Data.DeepClone();

            // The time mode is copied only when the source had transient simulations. The checks
            // run in order of priority: peak, then final, then start at time 0, then at time.
            if (another.TransientVisible)
            {
                SelectedTime = another.SelectedTime;
                if (another.PeakTransientSelected) comboboxitemPeakValue.IsSelected = true;
                else if (another.RequestFinalData) comboboxitemFinal.IsSelected = true;
                else if (another.RequestedTime == 0) comboboxitemStart.IsSelected = true;
                else comboboxitemAtTime.IsSelected = true;
            }

            Hold = false;

            // One notification replaces the ones Hold suppressed.
            DataChanged?.Invoke(this, null);
        }

        private bool Hold;

        /// <summary>
        /// Removes the project-change subscription so the view model stops calling GenerateData on
        /// this control.
        /// </summary>
        internal void UnsubscribeEvents()
        {
            AppViewModel.Current.ProjectChanged -= Current_ProjectChanged;
        }
    }
}
