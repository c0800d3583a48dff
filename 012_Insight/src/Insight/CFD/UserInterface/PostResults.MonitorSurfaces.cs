/*
 * Lets the user pick a heating or temperature variable, a set of data-collection monitor surfaces
 * and a time option, then fills Data with values from the project's completed fire simulations and
 * raises DataChanged. Changes to the variable, time option, surface list, selected time, solar
 * radiation or current project all lead into GenerateData. GenerateData reads through
 * CFDSimulationWrapper and then adds the per-surface offset from GetAddValueFunc to each value.
 * SetFrom copies another header's state while Hold blocks regeneration. The constructor subscribes
 * to project and solar events, which UnsubscribeEvents detaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Insight.CFD.PostProcessing;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for MonitorSurfaceDataHeader.xaml
    /// </summary>
    public partial class MonitorSurfaceDataHeader : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registers ShowPlotButton with a default of true.
        /// </summary>
        internal static readonly DependencyProperty ShowPlotButtonProperty
           = DependencyProperty.Register("ShowPlotButton", typeof(bool),
           typeof(MonitorSurfaceDataHeader), new PropertyMetadata(true));

        /// <summary>
        /// Registers ShowAutoHide with a default of false.
        /// </summary>
        internal static readonly DependencyProperty ShowAutoHideProperty
            = DependencyProperty.Register("ShowAutoHide", typeof(bool),
            typeof(MonitorSurfaceDataHeader), new PropertyMetadata(false));

        public bool ShowPlotButton
        {
            get { return (bool)GetValue(ShowPlotButtonProperty); }
            set { SetValue(ShowPlotButtonProperty, value); }
        }

        public bool ShowAutoHide
        {
            get { return (bool)GetValue(ShowAutoHideProperty); }
            set { SetValue(ShowAutoHideProperty, value); }
        }

        /// <summary>
        /// Set by GenerateData or deep-copied in SetFrom; null cells are skipped by the
        /// post-processing, so a null stays null.
        /// </summary>
        public float?[,] Data { get; set; }

        /// <summary>
        /// Displays the number of surfaces selected.
        /// </summary>
        public string MonitorSurfaceString { get; set; }

        /// <summary>
        /// The constructor also assigns true through the setter, so every list item is selected at
        /// startup.
        /// </summary>
        private bool selectAllSurfaces = true;
        /// <summary>
        /// True to select all surfaces no matter how many list is updated, false to keep current selection.
        /// </summary>
        public bool SelectAllSurfaces
        {
            get { return selectAllSurfaces; }
            set
            {
                selectAllSurfaces = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectAllSurfaces));
                UpdateMonitorSurfaceString();
                // Setting false keeps the current selection; setting true reselects every item,
                // and the list box SelectionChanged handler then refreshes the count string and
                // regenerates data.
                if (selectAllSurfaces)
                {
                    listBoxMonitorSurfaces.UnselectAll();
                    listBoxMonitorSurfaces.SelectAll();
                }
            }
        }

        /// <summary>
        /// True if at least one simulation is transient
        /// </summary>
        public bool TransientVisible => ReportingSimulations.Any(w => w.Simulation.IsTransient);

        public event EventHandler DataChanged;
        public event EventHandler PlotClicked;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// While true, GenerateData does nothing; SetFrom sets it around its batch of control
        /// changes so they don't each regenerate data.
        /// </summary>
        private bool Hold;
        private CFDProject subscribedProject;
        public MonitorSurfaceDataHeader()
        {
            // A saved hash code of the last chosen combo item; it is matched against each item's
            // GetHashCode below, with the first item as the fallback.
            int selected = InFlux.CFDAppSetup.Singleton.MonitorSurfaceWindowSelectedVariableHashCode;
            // Starts at the largest MaxTime among completed simulations, rounded up: 119.2 and
            // 300.5 give 301. It is written to the field, so no GenerateData runs here.
            selectedTime = Math.Ceiling(CFDProject.CurrentCFDProject.AllCompletedSimulations.Max(s => s.Settings.MaxTime));
            // DataContext is set before InitializeComponent so XAML bindings resolve against this
            // control from the start.
            DataContext = this;
            InitializeComponent();

            //Set the selected variable if the setting was saved
            object selectedItem = null;
            foreach (object item in comboboxSelectedVariable.Items)
            {
                if (item.GetHashCode() == selected)
                {
                    selectedItem = item;
                    break;
                }
            }
            if(selectedItem != null)
            {
                comboboxSelectedVariable.SelectedItem = selectedItem;
            }
            else
            {
                comboboxSelectedVariable.SelectedIndex = 0;
            }

            SelectAllSurfaces = true;

            // Both subscriptions are released only by UnsubscribeEvents; Current_ProjectChanged
            // moves the solar subscription to each new project.
            InFlux.ViewModels.AppViewModel.Current.ProjectChanged += Current_ProjectChanged;
            subscribedProject = CFDProject.CurrentCFDProject;
            subscribedProject.SiteConditions.SolarRadiationChanged += SiteConditions_SolarRadiationChanged;
        }

        /// <summary>
        /// Used to get the full name of the selected variable, including its unit.
        /// </summary>
        /// <returns>Full name of the selected variable in label text</returns>
        internal string GetSelectedVariableFullName()
        {
            // Index 3, for example, yields "Average Heat Flux, kW/m²".
            return GetSelectedVariableName() + ", " + GetSelectedVariableUnit();
        }

        /// <summary>
        /// Used to select the unit-free variable name of the selected variable.
        /// </summary>
        /// <returns>The label name of the selected variable</returns>
        internal string GetSelectedVariableName()
        {
            // These index checks must stay in step with GetSelectedVariableUnit,
            // GetSelectedDataColumn and GetAddValueFunc. Any index above 5, and -1, falls through
            // to "Max Temperature".
            if (comboboxSelectedVariable.SelectedIndex == 0) return "Total Heating";
            else if (comboboxSelectedVariable.SelectedIndex == 1) return "Radiative Heating";
            else if (comboboxSelectedVariable.SelectedIndex == 2) return "Convective Heating";
            else if (comboboxSelectedVariable.SelectedIndex == 3) return "Average Heat Flux";
            else if (comboboxSelectedVariable.SelectedIndex == 4) return "Maximum Heat Flux";
            else if (comboboxSelectedVariable.SelectedIndex == 5) return "Max Temperature";
            return "Max Temperature";
        }

        /// <summary>
        /// Used to select the unit of the selected variable.
        /// </summary>
        /// <returns>The unit of the selected variable's label name.</returns>
        internal string GetSelectedVariableUnit()
        {
            // Index 5 gives K, while any other index outside 0–4 gives °C. GetAddValueFunc
            // subtracts 273.15 only for index 6, which matches that °C label.
            if (comboboxSelectedVariable.SelectedIndex == 0) return "kW";
            else if (comboboxSelectedVariable.SelectedIndex == 1) return "kW";
            else if (comboboxSelectedVariable.SelectedIndex == 2) return "kW";
            else if (comboboxSelectedVariable.SelectedIndex == 3) return "kW/m²";
            else if (comboboxSelectedVariable.SelectedIndex == 4) return "kW/m²";
            else if (comboboxSelectedVariable.SelectedIndex == 5) return "K";
            return "°C";
        }

        /// <summary>
        /// Returns the internal text needed to pull the corrrect data from the monitor's directory
        /// </summary>
        /// <returns>Actual internal column variables used for data retrevial</returns>
        internal string GetSelectedDataColumn()
        {
            // The column key passed to the wrapper's data getters; every index from 5 up reads
            // maxTemperature, so the Kelvin and Celsius entries share one column.
            if (comboboxSelectedVariable.SelectedIndex == 0) return "totalHeating";
            else if (comboboxSelectedVariable.SelectedIndex == 1) return "radiativeHeating";
            else if (comboboxSelectedVariable.SelectedIndex == 2) return "convectiveHeating";
            else if (comboboxSelectedVariable.SelectedIndex == 3) return "heatFluxAve";
            else if (comboboxSelectedVariable.SelectedIndex == 4) return "heatFluxMax";
            else if (comboboxSelectedVariable.SelectedIndex == 5) return "maxTemperature";
            return "maxTemperature";
        }

        internal void GenerateData()
        {
            // Skipped while Hold is set, while the wrapper is updating post data, or before the
            // control is loaded; DataChanged is not raised in those cases.
            if (!Hold && !CFDSimulationWrapper.UpdatingPostData && IsLoaded)
            {
                // Peak value takes the maximum over time. Otherwise float.MaxValue is passed when
                // final data is requested, else RequestedTime.
                Data = comboboxitemPeakValue.IsSelected
                    ? CFDSimulationWrapper.GetMonitorDataMax(ReportingSimulations, SelectedMonitorSurfaces.ToList<Monitor>(), PostVariable.NullVariable, GetSelectedDataColumn())
                    : CFDSimulationWrapper.GetMonitorData(ReportingSimulations, SelectedMonitorSurfaces.ToList<Monitor>(), PostVariable.NullVariable, GetSelectedDataColumn(), RequestFinalData ? float.MaxValue : RequestedTime);

                //Postprocess for emissivity and solar radiation values
                if (Data != null && Data.Length > 0)
                {
                    //For each column
                    Func<MonitorSurface, float> addValue = GetAddValueFunc();
                    // Column j is matched to the j-th selected surface, so the second dimension
                    // must not exceed the selected surface count. For index 6, 300 K becomes
                    // 26.85.
                    for(int i=0; i < Data.GetLength(0); i++)
                    {
                        for(int j = 0; j < Data.GetLength(1); j++)
                        {
                            if(Data[i, j].HasValue)
                            {
                                Data[i, j] = Data[i, j] + addValue(SelectedMonitorSurfaces[j]);
                            }
                        }
                    }
                }

                // Raised even when Data is null or empty, so listeners can show a no-data state.
                DataChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Returns a per-surface offset that is added to raw values, both here and in the transient
        /// plot window. Indices 2 and 5, and any index not listed, add 0.
        /// </summary>
        internal Func<MonitorSurface,float> GetAddValueFunc()
        {
            if (comboboxSelectedVariable.SelectedIndex == 0 || comboboxSelectedVariable.SelectedIndex == 1)
            {
                //Add the solar heating for total and radiative heating
                return ms => (float)ms.SolarTotalHeatFlux();
            }
            else if (comboboxSelectedVariable.SelectedIndex == 3)
            {
                //Add the solar heat flux for Heat Flux Ave
                return ms => (float)(ms.SolarAverageHeatFlux());
            }
            else if (comboboxSelectedVariable.SelectedIndex == 4)
            {
                //Add emissivity * 0.001 * rad_intensity for Heat Flux Max
                return ms => (float)(ms.Emissivity * 0.001 * CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity);
            }
            else if (comboboxSelectedVariable.SelectedIndex == 6)
            {
                //Subtract 273.15 for max temp - view results in C instead of K
                return ms => -273.15f;
            }

            // With emissivity 0.9 and an intensity of 1000, the heat flux max branch adds 0.9 *
            // 0.001 * 1000 = 0.9.
            return ms => 0f;
        }

        private void UpdateMonitorSurfaceString()
        {
            // Counts 0 if the list box does not exist yet. For example, 1 gives "1 Surface
            // selected" and 3 gives "3 Surfaces selected".
            int selected = listBoxMonitorSurfaces == null ? 0 : SelectedMonitorSurfaces.Count;
            MonitorSurfaceString = selected.ToString() + (selected == 1 ? " Surface" : " Surfaces") + " selected";
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(MonitorSurfaceString));
        }

        private void buttonMonitorSurfaces_Click(object sender, RoutedEventArgs e)
        {
            popupMonitorSurfaces.IsOpen = true;
            // Unchecks the toggle button whenever the popup closes, however it was closed.
            popupMonitorSurfaces.Closed += delegate(object senderClosed, EventArgs eClosed)
            {
                buttonMonitorSurfaces.IsChecked = false;
            };
        }

        private void listBoxMonitorSurfaces_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The count string is updated before data generation, because GenerateData may return
            // early without changing anything.
            UpdateMonitorSurfaceString();
            GenerateData();
        }

        /// <summary>
        /// Returns the selected monitor surfaces used for data collection
        /// </summary>
        public List<MonitorSurface> SelectedMonitorSurfaces
        {
            get
            {
                // Items are cast with "as", and only surfaces whose purpose is DataCollection are
                // kept, so the count can be lower than the list box's selected item count.
                List<MonitorSurface> surfaces = new List<MonitorSurface>();
                for(int i=0; i < listBoxMonitorSurfaces.SelectedItems.Count; i++)
                {
                    surfaces.Add(listBoxMonitorSurfaces.SelectedItems[i] as MonitorSurface);
                }
                return surfaces.Where(mp => mp.Purpose == MonitorPurpose.DataCollection).ToList();
            }
        }

        /// <summary>
        /// Returns the completed fire simulations of the current project
        /// </summary>
        public List<CFDSimulationWrapper> ReportingSimulations =>
            CFDProject.CurrentCFDProject.AllCompletedSimulations.Where(w => w is FireSimulation).ToList();

        private void comboboxSelectedVariable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenerateData();
        }

        private void Current_ProjectChanged(object sender, EventArgs e)
        {
            // Moves the solar radiation subscription from the old project to the new one. It then
            // reselects all items if that mode is on, and regenerates data.
            if (subscribedProject != null)
            {
                subscribedProject.SiteConditions.SolarRadiationChanged -= SiteConditions_SolarRadiationChanged;
            }
            subscribedProject = CFDProject.CurrentCFDProject;
            subscribedProject.SiteConditions.SolarRadiationChanged += SiteConditions_SolarRadiationChanged;
            if (SelectAllSurfaces)
            {
                listBoxMonitorSurfaces.SelectAll();
            }
            GenerateData();
        }

        /// <summary>
        /// Returns the index of the selected variable in comboboxSelectedVariable
        /// </summary>
        public int SelectedVariable => comboboxSelectedVariable.SelectedIndex;

        private void comboboxTransient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenerateData();
        }

        internal float RequestedTime
        {
            get
            {
                // Start gives 0, a chosen time gives SelectedTime clamped to at least 0, and any
                // other choice gives float.MaxValue.
                if (comboboxitemStart.IsSelected)
                    return 0;
                else if (comboboxitemAtTime.IsSelected)
                    return (float) Math.Max(SelectedTime, 0);
                else
                    return float.MaxValue;
            }
        }

        /// <summary>
        /// When no reporting simulation is transient, final data is always requested, whatever the
        /// combo shows.
        /// </summary>
        internal bool RequestFinalData => !TransientVisible || comboboxitemFinal.IsSelected;

        public bool PeakTransientSelected => comboboxitemPeakValue.IsSelected;

        public bool HasData => Data != null && Data.Length > 0;

        public bool HasReportingSimulations => ReportingSimulations != null && ReportingSimulations.Count > 0;

        private double selectedTime;
        public double SelectedTime
        {
            get => selectedTime;
            set
            {
                // A property change is raised on every set, but data is regenerated only when the
                // value differs and the at-time option is selected.
                bool changed = selectedTime != value;
                selectedTime = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedTime));
                if (comboboxitemAtTime.IsSelected && changed)
                {
                    GenerateData();
                }
            }
        }

        private void buttonPlot_Click(object sender, RoutedEventArgs e)
        {
            PlotClicked?.Invoke(this, null);
        }

        private void popup_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Popup popup) popup.IsOpen = false;
        }
        
        /// <summary>
        /// Sets the fields of this monitor surface data header to match another. Used when toggling between monitor views.
        /// </summary>
        /// <param name="another">Another monitor surface data header</param>
        internal void SetFrom(MonitorSurfaceDataHeader another)
        {
            // Hold suppresses GenerateData for every control change below, so Data is copied
            // rather than regenerated, and DataChanged fires once at the end.
            Hold = true;

            comboboxSelectedVariable.SelectedIndex = another.SelectedVariable;

            List<MonitorSurface> selectedSurfaces = another.SelectedMonitorSurfaces;
            // Equal counts switch to select-all mode; otherwise the other header's surfaces are
            // selected one by one, and the string is refreshed.
            if(selectedSurfaces.Count == listBoxMonitorSurfaces.Items.Count)
            {
                SelectAllSurfaces = true;
            }
            else
            {
                SelectAllSurfaces = false;
                listBoxMonitorSurfaces.SelectedItems.Clear();
                foreach(MonitorSurface surface in selectedSurfaces)
                    listBoxMonitorSurfaces.SelectedItems.Add(surface);
                UpdateMonitorSurfaceString();
            }

            // Deep-cloned so the post-processing in either header cannot change the other's array.
            Data = Common.Utilities.DeepClone(another.Data);
            if(another.TransientVisible)
            {
                // Time options are copied only when the other header has a transient simulation.
                // The checks run in order: peak, final, start (time 0), then at-time.
                SelectedTime = another.SelectedTime;
                if(another.PeakTransientSelected)
                {
                    comboboxitemPeakValue.IsSelected = true;
                }
                else if(another.RequestFinalData)
                {
                    comboboxitemFinal.IsSelected = true;
                }
                else if(another.RequestedTime == 0)
                {
                    comboboxitemStart.IsSelected = true;
                }
                else
                {
                    comboboxitemAtTime.IsSelected = true;
                }
            }

            Hold = false;

            // Listeners are told once, after all copied state is in place.
            DataChanged?.Invoke(this, null);
        }

        private void SiteConditions_SolarRadiationChanged(object sender, EventArgs e)
        {
            // Solar offsets from GetAddValueFunc depend on the project's solar radiation, so
            // values are rebuilt when it changes.
            GenerateData();
        }

        /// <summary>
        /// Detaches both the solar radiation and project-changed handlers that the constructor or
        /// Current_ProjectChanged attached.
        /// </summary>
        internal void UnsubscribeEvents()
        {
            if (subscribedProject != null)
            {
                subscribedProject.SiteConditions.SolarRadiationChanged -= SiteConditions_SolarRadiationChanged;
            }
            InFlux.ViewModels.AppViewModel.Current.ProjectChanged -= Current_ProjectChanged;
        }
    }
}
