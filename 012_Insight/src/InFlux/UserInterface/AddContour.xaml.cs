/*
 * A WPF user control that builds a CFDContour and keeps it as the DataContext of LayoutRoot. It
 * lets the user pick a completed simulation, a time record, a post-processing variable and a
 * plane. Setting SelectedSimulation triggers a chain of updates: it attaches the wrapper to the
 * contour, picks a default variable and, for transient simulations, moves TimeRecord to the last
 * saved time, which refilters SelectableVariables. CreateNewDataContext either copies the previous
 * contour or starts a fresh one, then reapplies simulation, variable and time before enabling
 * AutoRegen.
 */
using Insight;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Maths;
using Insight.PostProcessing;
using Insight.UserInterface;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace InFlux.UserInterface
{
    public partial class AddContour : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads LayoutRoot.DataContext, so it is null while Reset or CreateNewDataContext has
        /// cleared the context and not yet assigned a new one.
        /// </summary>
        public CFDContour Contour
        {
            get
            {
                return LayoutRoot.DataContext as CFDContour;
            }
        }

        private CFDSimulationWrapper selectedSimulation;
        public CFDSimulationWrapper SelectedSimulation
        {
            get
            {
                return selectedSimulation;
            }
            set
            {
                selectedSimulation = value;
                // Unlike the TimeRecord and SelectedVariable setters, this writes to Contour
                // without a null check, so it may only be set while LayoutRoot holds a CFDContour.
                Contour.SimulationWrapper = value;
                // SelectableVariables is evaluated here with the new simulation but the old
                // TimeRecord, so the default comes from variables valid at the previous time.
                if (SelectableVariables == null || SelectableVariables.Count == 0)
                    SelectedVariable = null;
                else
                    SelectedVariable = DefaultVariable();
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedSimulation");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedVariable");
                // For transient simulations TimeRecord becomes the key of the last SavedTimeData
                // entry, or null if there is no transient data; a steady simulation leaves
                // TimeRecord as it was.
                if (SelectedSimulation != null && SelectedSimulation.Simulation.IsTransient)
                    TimeRecord = SelectedSimulation.Simulation.HasTransientData ? SelectedSimulation.Simulation.SavedTimeData.Last().Key : null;
            }
        }

        private SimulationRecord timeRecord;
        public SimulationRecord TimeRecord
        {
            get
            {
                return timeRecord;
            }
            set
            {
                timeRecord = value;
                if (Contour != null)
                    Contour.TimeRecord = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TimeRecord");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
                // Before the control is loaded no default is chosen here; CreateNewDataContext and
                // ContourUC_IsVisibleChanged fill the variable later.
                if (SelectedVariable == null && IsLoaded)
                    SelectedVariable = DefaultVariable();
            }
        }

        /// <summary>
        /// With a time record, each read builds a new collection holding only the variables valid
        /// at TimeRecord.Time, e.g. 10 variables with 3 invalid yields 7. Without a time record it
        /// returns the simulation's own collection, and with no simulation it returns an empty one.
        /// </summary>
        public ObservableCollection<PostVariable> SelectableVariables
        {
            get
            {
                if (SelectedSimulation == null)
                    return new ObservableCollection<PostVariable>();
                if (TimeRecord != null)
                    return new ObservableCollection<PostVariable>(SelectedSimulation.ObservableVariables.Where((pv) => pv.IsValid(SelectedSimulation, TimeRecord.Time)));
                return SelectedSimulation.ObservableVariables;
            }
        }

        private PostVariable selectedVariable;
        public PostVariable SelectedVariable
        {
            get
            {
                return selectedVariable;
            }
            set
            {
                selectedVariable = value;
                if (Contour != null)
                    Contour.Variable = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedVariable");
            }
        }

        public ObservableCollection<UserPlane> PlaneOptions
        {
            get;
            set;
        }

        private UserPlane selectedUserPlane;
        public UserPlane SelectedUserPlane
        {
            get
            {
                return selectedUserPlane;
            }
            set
            {
                selectedUserPlane = value;
                // Only the plane's AxisZ, its normal, is passed on, so picking the XY plane gives
                // a Z normal, matching its "Z" coordinate string; the position comes from
                // PlaneOffset.
                Contour.Plane = new SimplePlane(selectedUserPlane.Plane.AxisZ);
                CurrentCoordinateString = selectedUserPlane.CoordinateString;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedUserPlane");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentCoordinateString");
            }
        }

        private string currentCoordinateString;
        public string CurrentCoordinateString
        {
            get
            {
                return currentCoordinateString;
            }
            set
            {
                currentCoordinateString = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentCoordinateString");
            }
        }

        /// <summary>
        /// Display text for each OffsetSystem value, exposed read-only for binding.
        /// </summary>
        Dictionary<OffsetSystem, string> offsetSystemDescription = new Dictionary<OffsetSystem, string>() { { OffsetSystem.Global, "Global" }, { OffsetSystem.Domain, "Domain" } };
        public Dictionary<OffsetSystem, string> OffsetSystemDescription
        {
            get
            {
                return offsetSystemDescription;
            }
        }
        
        public AddContour()
        {
            // Must be filled before CreateNewDataContext runs, because a fresh contour selects
            // PlaneOptions[0].
            PlaneOptions = new ObservableCollection<UserPlane>()
            {
                new UserPlane(devDept.Geometry.Plane.XY, "XY Plane", "Z"),
                new UserPlane(devDept.Geometry.Plane.YZ, "YZ Plane", "X"),
                new UserPlane(devDept.Geometry.Plane.ZX, "ZX Plane", "Y")             
            };
            InitializeComponent();
            // In design mode no contour is created, so Contour stays null.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                CreateNewDataContext();
        }

        internal void Reset()
        {
            // Clearing the context first makes Contour null, so the null-guarded setters below
            // skip the contour and CreateNewDataContext takes the fresh-contour branch;
            // SelectedSimulation is kept.
            LayoutRoot.DataContext = null;
            TimeRecord = null;
            SelectedVariable = null;
            
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            // The old contour must be captured before the context is cleared, since Contour reads
            // the DataContext.
            var contour = Contour;
            LayoutRoot.DataContext = null;
            if (contour != null && contour.SimulationWrapper != null)
                {
                    // The old preview label leaves the viewport before the copy is built, and the
                    // copy gets a deep-cloned Map so later edits do not reach the old contour's
                    // map.
                    AppViewModel.Viewport.RemoveLabel(contour.PreviewLabel, false);
                    LayoutRoot.DataContext = new CFDContour(contour);
                    Contour.Map = contour.Map.DeepClone();
                    Contour.ColorMethod = contour.ColorMethod;
                    Contour.Color = contour.Color;
                }
            else
                {
                    LayoutRoot.DataContext = new CFDContour();
                    SelectedUserPlane = PlaneOptions[0];
                    Contour.PlaneOffset = new LengthPoint(1.0);
                }
            // Runs only when no simulation is selected: the first completed InflowSimulation is
            // preferred, otherwise the first completed simulation.
            if (SelectedSimulation == null && Project.Current.AllCompletedSimulations.Count > 0)
                if (Project.Current.AllCompletedSimulations.Any((w) => w is InflowSimulation))
                    SelectedSimulation = Project.Current.AllCompletedSimulations.First((w) => w is InflowSimulation);
                else
                    SelectedSimulation = Project.Current.AllCompletedSimulations[0];
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
            if (SelectedSimulation != null && SelectedSimulation.ObservableVariables != null && SelectedSimulation.ObservableVariables.Count > 0)
                SelectedVariable = DefaultVariable();
            // Assigned again because the SelectedSimulation setter did not run if the selection
            // was already set, and the new contour still needs the wrapper.
            Contour.SimulationWrapper = SelectedSimulation;
            // The earlier time carries over only when the simulation has data for it, using the
            // nearest record, and it is written straight to Contour without going through the
            // TimeRecord setter.
            if (TimeRecord != null && Contour.SimulationWrapper != null && Contour.SimulationWrapper.Simulation.HasTimeDataFor(TimeRecord.Time))
                Contour.TimeRecord = Contour.SimulationWrapper.Simulation.GetNearestTimeRecord(TimeRecord.Time);

            // AutoRegen is switched on last, after plane, simulation, variable and time are all in
            // place.
            Contour.AutoRegen = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When the control is shown with no simulation, for example because none had completed at
        /// construction, it retries setup. It then refreshes the variable list and fills in a
        /// missing variable.
        /// </summary>
        private void ContourUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SelectedSimulation == null)
            {
                CreateNewDataContext();
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
            if (SelectedVariable == null && SelectedSimulation != null && SelectedSimulation.ObservableVariables != null && SelectedSimulation.ObservableVariables.Count > 0)
                SelectedVariable = DefaultVariable();
        }

        /// <summary>
        /// With no prior selection, the preference order is a flammable gas variable, then a volume
        /// fraction variable for a fluid other than Air, then the first selectable variable,
        /// otherwise null. With a prior selection, it searches the full ObservableVariables by
        /// FullName, then EqualValueFuncs, then BaseScalar.
        /// </summary>
        private PostVariable DefaultVariable()
        {           
            var oldPostVar = SelectedVariable;
            if (oldPostVar == null)
                if (SelectableVariables.Any((pv) => pv is FlammableGasPostVariable))
                    return SelectableVariables.First((pv) => pv is FlammableGasPostVariable);
                else if (this.SelectableVariables.Any((pv) => pv is VolumeFractionPostVariable && !(pv as VolumeFractionPostVariable).Fluid.Equals(Fluid.Air)))
                    return SelectableVariables.First((pv) => pv is VolumeFractionPostVariable && !(pv as VolumeFractionPostVariable).Fluid.Equals(Fluid.Air));
                else if (SelectableVariables.Count > 0)
                    return SelectableVariables[0];
                else
                    return null;
            var variable = SelectedSimulation.ObservableVariables.FirstOrDefault((v) => v.FullName == oldPostVar.FullName);
            if (variable == null)
                variable = SelectedSimulation.ObservableVariables.FirstOrDefault((v) => v.EqualValueFuncs(oldPostVar));
            if (variable == null)
                variable = SelectedSimulation.ObservableVariables.FirstOrDefault((v) => v.BaseScalar == oldPostVar.BaseScalar);
            if (variable != null)
                return variable;
            // When no match is found it falls back to the first entry; callers check that
            // ObservableVariables is non-empty before calling.
            return SelectedSimulation.ObservableVariables[0];
        }
    }
}
