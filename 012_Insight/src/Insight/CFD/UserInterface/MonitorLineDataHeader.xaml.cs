using Insight.CFD.PostProcessing;
using Insight.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for MonitorLineDataHeader.xaml.
    /// </summary>
    public partial class MonitorLineDataHeader : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Defaults to true and drives the Plot button's visibility.
        /// </summary>
        public bool ShowPlotButton
        {
            get { return (bool)GetValue(ShowPlotButtonProperty); }
            set { SetValue(ShowPlotButtonProperty, value); }
        }
        internal static readonly DependencyProperty ShowPlotButtonProperty = DependencyProperty.Register(
            "ShowPlotButton",
            typeof(bool),
            typeof(MonitorLineDataHeader),
            new PropertyMetadata(true));

        public bool ShowAutoHide
        {
            get { return (bool)GetValue(ShowAutoHideProperty); }
            set { SetValue(ShowAutoHideProperty, value); }
        }
        internal static readonly DependencyProperty ShowAutoHideProperty = DependencyProperty.Register(
            "ShowAutoHide",
            typeof(bool),
            typeof(MonitorLineDataHeader),
            new PropertyMetadata(false));

        /// <summary>
        /// Stores the current data pulled
        /// </summary>
        public float?[,] Data { get; set; }

        /// <summary>
        /// The string used to show the current selection
        /// </summary>
        public string MonitorLineString { get; set; }

        #region SelectAllLines Property
        /// <summary>
        /// Bool to tell if the SelectAllLines input is selected
        /// </summary>
        private bool selectAllLines = true;
        /// <summary>
        /// The bool that will be true if all of the monitor lines are checked
        /// </summary>
        public bool SelectAllLines
        {
            get { return selectAllLines; }
            set
            {
                // The line string is updated before the list box changes. Setting false leaves the
                // current line selection as it is.
                selectAllLines = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectAllLines");
                UpdateMonitorLineString();
                //If the bool is set to true, select all of the monitor lines
                if (selectAllLines)
                {
                    // Unselecting first makes SelectAll raise SelectionChanged even when every
                    // line was already selected, so the string and data are refreshed.
                    listBoxMonitorLines.UnselectAll();
                    listBoxMonitorLines.SelectAll();
                }
            }
        }
        #endregion

        #region AutoHide Property
        /// <summary>
        /// Stores the AutoHide property
        /// </summary>
        private bool autoHide;
        /// <summary>
        /// Stores the bool for showing hidden variables
        /// </summary>
        public bool AutoHide
        {
            get { return autoHide; }
            set
            {
                // AutoHide changes which simulations are reported, so the data is regenerated.
                autoHide = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoHide");
                GenerateData();
            }
        }
        #endregion

        #region Transient
        /// <summary>
        /// Gets whether to display timing controls
        /// </summary>
        public bool TransientVisible
        {
            get
            {
                // True only when some completed simulation is transient and the selected variable
                // is valid for it at time 0.
                return SelectedVariable != null && CFDProject.CurrentCFDProject.AllCompletedSimulations.Any(w => w.Simulation.IsTransient && SelectedVariable.IsValid(w, 0f));
            }
        }

        /// <summary>
        /// Time selected from dropdown
        /// </summary>
        private double selectedTime;
        /// <summary>
        /// Get or set the time that is selected
        /// </summary>
        public double SelectedTime
        {
            get { return selectedTime; }
            set
            {
                selectedTime = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedTime");
                // Other modes ignore SelectedTime, so only "At time" regenerates. Nothing is
                // regenerated while post data is updating.
                if (comboboxitemAtTime.IsSelected && !CFDSimulationWrapper.UpdatingPostData)
                    GenerateData();
            }
        }

        /// <summary>
        /// Start gives 0 and "At time" clamps at zero, so -5 becomes 0. Every other choice gives
        /// float.MaxValue, which GenerateData also uses for final values.
        /// </summary>
        internal float RequestedTime => comboboxitemStart.IsSelected ? 0f : (comboboxitemAtTime.IsSelected ? (float)Math.Max(SelectedTime, 0) : float.MaxValue);

        /// <summary>
        /// When the timing controls are hidden, final data is always requested, whatever the combo
        /// box shows.
        /// </summary>
        internal bool RequestFinalData => !TransientVisible || comboboxitemFinal.IsSelected;
        #endregion //Transient

        /// <summary>
        /// The list of unique variables
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PostVariable> UniqueVariables { get; set; }

        #region SelectedVariable
        /// <summary>
        /// Stores the seleted variable
        /// </summary>
        private PostVariable selectedVariable;
        /// <summary>
        /// The public getter and setter
        /// </summary>
        public PostVariable SelectedVariable
        {
            get { return selectedVariable; }
            set
            {
                selectedVariable = value;
                if (value != null)
                {
                    // The hash is stored so the next header built restores the same variable.
                    InFlux.CFDAppSetup.Singleton.MonitorLineWindowSelectedVariableHashCode = value.GetHashCode();
                }
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedVariable");
                // TransientVisible depends on SelectedVariable, so it is raised as well.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TransientVisible");
                GenerateData();
            }
        }
        #endregion

        #region SelectedMonitorLines Property
        /// <summary>
        /// The list of selected data collection monitor lines
        /// </summary>
        public List<MonitorLine> SelectedMonitorLines
        {
            get
            {
                List<MonitorLine> lines = new List<MonitorLine>();
                // Only lines with the DataCollection purpose are kept, so the count can be lower
                // than the list box selection.
                for (int i = 0; i < listBoxMonitorLines.SelectedItems.Count; i++)
                    lines.Add(listBoxMonitorLines.SelectedItems[i] as MonitorLine);
                return lines.Where(m => m.Purpose == MonitorPurpose.DataCollection).ToList();
            }
        }

        /// <summary>
        /// The list of simulations to report on
        /// </summary>
        public List<CFDSimulationWrapper> ReportingSimulations
        {
            get
            {
                // This builds a new list on each call. With AutoHide, simulations with no
                // non-hidden data for the selected variable are dropped.
                List<CFDSimulationWrapper> lines = CFDProject.CurrentCFDProject.AllCompletedSimulations.ToList();
                if (AutoHide)
                {
                    lines = lines.Where(s => s.HasDataFor(SelectedVariable)).ToList();
                }
                return lines;
            }
        }
        #endregion

        /// <summary>
        /// Get the index of selected datatype
        /// </summary>
        public int SelectedDataTypeIndex
        {
            get { return comboboxDataType.SelectedIndex; }
        }

        /// <summary>
        /// Transient entry equaling peak
        /// </summary>
        public bool PeakTransientSelected => comboboxitemPeakValue.IsSelected;

        /// <summary>
        /// Returns true if the data is not empty or null
        /// </summary>
        public bool HasData
        {
            get { return Data != null && Data.Length > 0; }
        }

        /// <summary>
        /// Flag to tell if we've found sims to report on
        /// </summary>
        public bool HasReportingSimulations
        {
            get { return ReportingSimulations != null && ReportingSimulations.Count > 0; }
        }
        #endregion //Properties

        #region Constructors and Destructor
        /// <summary>
        /// The constructor.
        /// </summary>
        public MonitorLineDataHeader()
        {
            //Get the unique variables to initialize selected variables
            {
                // The stored hash is read first, because GetUniquePostVariables may set
                // SelectedVariable, and its setter overwrites the stored hash.
                int hash = InFlux.CFDAppSetup.Singleton.MonitorLineWindowSelectedVariableHashCode;
                GetUniquePostVariables();
                // This is set before InitializeComponent so the XAML bindings resolve against this
                // control. GenerateData does nothing until the control is loaded, so setting the
                // variable before the named elements exist never touches them.
                DataContext = this;
                InitializeComponent();
                // If no stored hash matches, the first unique variable is used. This requires at
                // least one variable from a completed simulation.
                SelectedVariable = UniqueVariables.FirstOrDefault(pv => pv.GetHashCode() == hash);
            }
            if (SelectedVariable == null)
                SelectedVariable = UniqueVariables[0];
            SelectAllLines = true;

            // Subscribe relevant events by directly incorpating them into code behind
            InFlux.ViewModels.AppViewModel.Current.ProjectChanged += Current_ProjectChanged;
            // LineMoved is static and keeps this control referenced until UnsubscribeEvents
            // removes the handler.
            MonitorLine.LineMoved += MonitorLine_LineMoved;
            subscribedProject = CFDProject.CurrentCFDProject;
            subscribedProject.SiteConditions.SolarRadiationChanged += SiteConditions_SolarRadiationChanged;
        }
        /// <summary>
        /// While true, GenerateData returns without doing anything.
        /// </summary>
        private bool Hold = false; // Use to suppress data generation when complex states are updating
        private CFDProject subscribedProject;

        /// <summary>
        /// This function goes through all of the monitor lines in the input file and picks out the types
        /// </summary>
        private void GetUniquePostVariables()
        {
            //Get the post variables
            UniqueVariables = new System.Collections.ObjectModel.ObservableCollection<PostVariable>();
            foreach (CFDSimulationWrapper wrapper in CFDProject.CurrentCFDProject.AllCompletedSimulations)
            {
                for (int i = 0; i < wrapper.ObservableVariables.Count; i++)
                {
                    // A variable is added only if none already present has equal value functions
                    // or the same full name. The first simulation to supply it wins.
                    if (!UniqueVariables.Any(pv => wrapper.ObservableVariables[i].EqualValueFuncs(pv)) && 
                        !UniqueVariables.Any(pv => wrapper.ObservableVariables[i].FullName == pv.FullName))
                        UniqueVariables.Add(wrapper.ObservableVariables[i]);
                }
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "UniqueVariables");
            // The current variable is kept if an equal one is still available.
            if (SelectedVariable == null || !UniqueVariables.Any(pv => SelectedVariable.EqualValueFuncs(pv)))
                SelectedVariable = UniqueVariables[0];
        }
        #endregion

        #region Methods
        /// <summary>
        /// Generate the data based on selections.
        /// </summary>
        internal void GenerateData()
        {
            // No data is pulled while held, before the control is loaded, or while post data is
            // updating.
            if (!Hold && IsLoaded && !CFDSimulationWrapper.UpdatingPostData)
            {
                // Peak takes the maximum over time. Otherwise values come at the requested time,
                // with float.MaxValue meaning final.
                Data = comboboxitemPeakValue.IsSelected ?
                    CFDSimulationWrapper.GetMonitorDataMax(ReportingSimulations, SelectedMonitorLines.ToList<Monitor>(), SelectedVariable, GetSelectedDbColumn()) :
                    CFDSimulationWrapper.GetMonitorData(ReportingSimulations, SelectedMonitorLines.ToList<Monitor>(), SelectedVariable, GetSelectedDbColumn(), RequestFinalData ? float.MaxValue : RequestedTime);
                DataChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Get the chose DB column
        /// </summary>
        internal string GetSelectedDbColumn()
        {
            return MonitorLine.GetTypeDbColumn(SelectedDataTypeIndex);
        }

        /// <summary>
        /// Sets the monitor line selected string based on the quantity of selected objects.
        /// </summary>
        private void UpdateMonitorLineString()
        {
            //Get the count
            int count = listBoxMonitorLines == null ? 0 : SelectedMonitorLines.Count;
            //Set the string
            MonitorLineString = count.ToString() + (count == 1 ? " line" : " lines") + " selected";
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MonitorLineString");
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Open or close the entry for selecting lines when the button is clicked.
        /// </summary>
        private void buttonMonitorLines_Click(object sender, RoutedEventArgs e)
        {
            popupMonitorLines.IsOpen = true;
            // Closing the popup, including by clicking outside it, unchecks the toggle button.
            popupMonitorLines.Closed += (object senderClosed, EventArgs eClosed) => buttonMonitorLines.IsChecked = false;
        }

        private void comboboxDataType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            GenerateData();
        }

        private void comboboxTransient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenerateData();
        }

        private void listBoxMonitorLines_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateMonitorLineString();
            GenerateData();
        }

        /// <summary>
        /// Fires when the current project changes.
        /// </summary>
        private void Current_ProjectChanged(object sender, EventArgs e)
        {
            if (subscribedProject != null)
            {
                subscribedProject.SiteConditions.SolarRadiationChanged -= SiteConditions_SolarRadiationChanged;
            }
            subscribedProject = CFDProject.CurrentCFDProject;
            subscribedProject.SiteConditions.SolarRadiationChanged += SiteConditions_SolarRadiationChanged;
            if (SelectAllLines)
                listBoxMonitorLines.SelectAll();
            GenerateData();
        }

        /// <summary>
        /// Fires on monitor line moving, world location, or name change.
        /// </summary>
        private void MonitorLine_LineMoved(object sender, EventArgs e)
        {
            GenerateData();
        }

        /// <summary>
        /// Event fired for popup
        /// </summary>
        private void popup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is Popup)
                (sender as Popup).IsOpen = false;
        }

        /// <summary>
        /// Method fired when the user control is loaded.
        /// </summary>
        private void MonitorSurfacesDataHeader_Loaded(object sender, RoutedEventArgs e)
        {
            GenerateData();
            this.Loaded -= MonitorSurfacesDataHeader_Loaded;
        }

        /// <summary>
        /// The public event for the plot button
        /// </summary>
        public event EventHandler PlotClicked;

        /// <summary>
        /// Event fired for plotting
        /// </summary>
        private void buttonPlot_Click(object sender, RoutedEventArgs e)
        {
            PlotClicked?.Invoke(this, null);
        }

        internal void SetFrom(MonitorLineDataHeader another)
        {
            // Hold keeps the property setters below from regenerating data while the state is
            // copied.
            Hold = true;
            // Have to do these items first but in such a way-
            SelectedVariable = UniqueVariables.First(pv => pv.EqualHashCodes(another.SelectedVariable));

            List<MonitorLine> oldML = another.SelectedMonitorLines;
            // This compares counts only: the other header's data-collection lines against every
            // item in this list box.
            if (oldML.Count == listBoxMonitorLines.Items.Count)
            {
                // ... to not trigger a data update
                SelectAllLines = true;
            }
            else
            {
                SelectAllLines = false;
                listBoxMonitorLines.SelectedItems.Clear();
                foreach (MonitorLine line in oldML)
                    listBoxMonitorLines.SelectedItems.Add(line);
                UpdateMonitorLineString();
            }
            // ...before these items in such a way that no data update is triggered.
            Data = Common.Utilities.DeepClone(another.Data);
            comboboxDataType.SelectedIndex = another.SelectedDataTypeIndex;

            // Timing choices are copied only when the source shows them. Otherwise the current
            // timing choice is kept.
            if (another.TransientVisible)
            {// We don't want to trigger a data generation until the point at which we're done
                // The time is copied before the mode is chosen, so an "At time" choice uses the
                // copied value.
                SelectedTime = another.SelectedTime;
                // The checks run in this order: peak, then final, then a requested time of 0 for
                // Start, and anything else for "At time".
                if (another.PeakTransientSelected)
                    comboboxitemPeakValue.IsSelected = true;
                else if (another.RequestFinalData)
                    comboboxitemFinal.IsSelected = true;
                else if (another.RequestedTime == 0f)
                    comboboxitemStart.IsSelected = true;
                else
                    comboboxitemAtTime.IsSelected = true;
            }

            Hold = false;
            // The copied Data is announced without pulling it again.
            DataChanged?.Invoke(this, null); // Actually trigger a data update just once
        }

        /// <summary>
        /// Event that fires when the solar radiation amount has changed
        /// </summary>
        private void SiteConditions_SolarRadiationChanged(object sender, EventArgs e)
        {
            if (SelectedVariable.BaseScalar == Scalar.G)
                GenerateData();
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Call this when the header is discarded, so the static and project events stop holding
        /// it.
        /// </summary>
        internal void UnsubscribeEvents()
        {
            MonitorLine.LineMoved -= MonitorLine_LineMoved;
            if (subscribedProject != null)
            {
                subscribedProject.SiteConditions.SolarRadiationChanged -= SiteConditions_SolarRadiationChanged;
            }
            InFlux.ViewModels.AppViewModel.Current.ProjectChanged -= Current_ProjectChanged;
        }
        #endregion

        /// <summary>
        /// Event to be triggered when the data changes.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// Events fired for various event handling
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
