/*
 * A WPF user control that prepares a CFDIsosurface for a completed simulation; the isosurface is
 * held as the DataContext of LayoutRoot rather than in a field. Choosing a simulation or a time
 * record writes the choice through to that isosurface, refreshes the list of variables valid at
 * the chosen time, and picks a default variable when needed. CreateNewDataContext builds a new
 * isosurface, copying the previous one if it had a simulation, chooses a simulation with a
 * preference for an InflowSimulation, and carries over the variable, the iso value and the nearest
 * time record where it can. DefaultVariable ranks a flammable-gas variable first, then a volume
 * fraction of a fluid other than air, then the first available variable.
 */
using Insight;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Maths;
using Insight.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddIsosurface.xaml
    /// </summary>
    public partial class AddIsosurface : UserControl, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Derived from LayoutRoot.DataContext, so it is null whenever the context is cleared or
        /// holds another type; the setters below check for that before writing through.
        /// </summary>
        public CFDIsosurface Isosurface
        {
            get
            {
                return LayoutRoot.DataContext as CFDIsosurface;
            }
        }

        private CFDSimulationWrapper selectedSimulation = null;
        public CFDSimulationWrapper SelectedSimulation
        {
            get
            {
                return selectedSimulation;
            }
            set
            {
                selectedSimulation = value;
                if (this.Isosurface != null)
                {
                    this.Isosurface.SimulationWrapper = value;
                }
                // The variable is re-chosen on every change of simulation; DefaultVariable keeps
                // the current variable if the new simulation has a matching one.
                if (SelectableVariables == null || SelectableVariables.Count == 0)
                {
                    SelectedVariable = null;
                }
                else
                {
                    SelectedVariable = DefaultVariable();

                }
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedSimulation");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedVariable");

                // Transient simulations get the key of their last saved time entry, or null if
                // they have no transient data; steady simulations keep the previous TimeRecord.
                if (SelectedSimulation != null && SelectedSimulation.Simulation.IsTransient)
                {
                    TimeRecord = SelectedSimulation.Simulation.HasTransientData ? SelectedSimulation.Simulation.SavedTimeData.Last().Key : null;
                }
            }
        }

        private SimulationRecord timeRecord = null;
        public SimulationRecord TimeRecord
        {
            get
            {
                return timeRecord;
            }
            set
            {
                timeRecord = value;
                if (this.Isosurface != null)
                {
                    this.Isosurface.TimeRecord = value;
                }
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TimeRecord");
                // A change of time changes which variables are valid, so the list is announced
                // again; a default is picked only once the control is loaded.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
                if (this.SelectedVariable == null && this.IsLoaded)
                {
                    this.SelectedVariable = DefaultVariable();
                }
            }
        }

        /// <summary>
        /// When a time is set, every get builds a new collection holding only the variables valid
        /// at that time; without a time, the simulation's own collection is returned, and without a
        /// simulation an empty one.
        /// </summary>
        public ObservableCollection<PostVariable> SelectableVariables
        {
            get
            {
                if (SelectedSimulation == null)
                {
                    return new ObservableCollection<PostVariable>();
                }
                else
                {
                    if (TimeRecord != null)
                    {
                        return new ObservableCollection<PostVariable>(SelectedSimulation.ObservableVariables.Where(pv => pv.IsValid(SelectedSimulation, TimeRecord.Time)));
                    }
                    else
                    {
                        return SelectedSimulation.ObservableVariables;
                    }
                }
            }
        }

        private PostVariable selectedVariable = null;
        public PostVariable SelectedVariable
        {
            get
            {
                return selectedVariable;
            }
            set
            {
                selectedVariable = value;
                if (this.Isosurface != null)
                {
                    this.Isosurface.Variable = value;
                }
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedVariable");
            }
        }

        private Color color = Colors.Blue;
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Color");
            }
        }
        private bool autoColor = false;
        public bool AutoColor
        {
            get
            {
                return autoColor;
            }
            set
            {
                autoColor = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AutoColor");
            }
        }
        #endregion

        /// <summary>
        /// In design mode CreateNewDataContext is skipped, because it reads the current project.
        /// </summary>
        public AddIsosurface()
        {
            this.InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                CreateNewDataContext();
            }
        }

        /// <summary>
        /// Clearing the DataContext first means CreateNewDataContext sees no previous isosurface
        /// and builds a blank one; setting SelectedSimulation to null also clears SelectedVariable,
        /// because the selectable list is then empty.
        /// </summary>
        internal void Reset()
        {
            LayoutRoot.DataContext = null;
            SelectedSimulation = null;
            TimeRecord = null;
            CreateNewDataContext();
        }

        /// <summary>
        /// Keeps the current isosurface before replacing it, so its settings can be carried
        /// forward.
        /// </summary>
        internal void CreateNewDataContext()
        {
            CFDIsosurface h = Isosurface;
            LayoutRoot.DataContext = null;
            // Only an isosurface that had a simulation is copied: its preview label is removed,
            // and its map (deep-cloned), colour method and colour are set on the new isosurface
            // after construction.
            if (h != null && h.SimulationWrapper != null)
            {
                AppViewModel.Viewport.RemoveLabel(h.PreviewLabel, false);

                LayoutRoot.DataContext = new CFDIsosurface(h);
                Isosurface.Map = h.Map.DeepClone();
                Isosurface.ColorMethod = h.ColorMethod;
                Isosurface.Color = h.Color;
            }
            else
            {
                LayoutRoot.DataContext = new CFDIsosurface();
            }

            // A simulation is chosen automatically only when none is selected: the first
            // InflowSimulation, or else the first completed simulation.
            if (SelectedSimulation == null)
            {
                if (Project.Current.AllCompletedSimulations.Count > 0)
                {
                    // If inflows are in the project, default to the first one.
                    if (Project.Current.AllCompletedSimulations.Any(w => w is InflowSimulation))
                    {
                        SelectedSimulation = Project.Current.AllCompletedSimulations.First(w => w is InflowSimulation);
                    }
                    // Otherwise just any.
                    else
                    {
                        SelectedSimulation = Project.Current.AllCompletedSimulations[0];
                    }
                }
            }

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
            if (SelectedSimulation != null)
            {
                // If the selected simulation changes, reset variable.
                if (h == null || SelectedSimulation != h.SimulationWrapper)
                {

                    // The variable is re-chosen only when there was no previous isosurface or its
                    // simulation differs from the one now selected.
                    if (SelectedSimulation.ObservableVariables != null && SelectedSimulation.ObservableVariables.Count > 0)
                    {
                        bool changed = false;
                        SelectedVariable = DefaultVariable(out changed);

                        // Keep the previous IsoValue when the variable has not changed.
                        if (!changed)
                        {
                            // changed is false only when DefaultVariable matched the existing
                            // variable; the previous iso value is then kept, or becomes 0 when
                            // there was no previous isosurface.
                            Isosurface.IsoValue = h == null ? 0 : h.IsoValue;
                        }
                    }
                }
            }
            // Assigned unconditionally, because the SelectedSimulation setter that also writes it
            // may not have run for this new isosurface; the time record is mapped to the nearest
            // saved time only when the simulation has data for that time.
            Isosurface.SimulationWrapper = SelectedSimulation;
            if (TimeRecord != null && Isosurface.SimulationWrapper != null && Isosurface.SimulationWrapper.Simulation.HasTimeDataFor(TimeRecord.Time))
            {
                Isosurface.TimeRecord = Isosurface.SimulationWrapper.Simulation.GetNearestTimeRecord(TimeRecord.Time);
            }
        }

        /// <summary>
        /// Each change of visibility rebuilds the context if no simulation is selected, since
        /// simulations may have appeared after the last load, then announces the variable list
        /// again and picks a default if the variable is still missing.
        /// </summary>
        private void IsosurfaceUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the add item panel is re-loaded, the simulations may not be there so set the data context again.
            if (SelectedSimulation == null)
            {
                CreateNewDataContext();
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
            if (SelectedVariable == null && SelectedSimulation != null && SelectedSimulation.ObservableVariables != null && SelectedSimulation.ObservableVariables.Count > 0)
            {
                SelectedVariable = DefaultVariable();
            }
        }

        #region Non UI Methods

        public event PropertyChangedEventHandler PropertyChanged;

        private PostVariable DefaultVariable()
        {
            bool changed = false;
            return DefaultVariable(out changed);
        }

        /// <summary>
        /// With no current variable, it picks from the time-filtered list in priority order and
        /// reports changed. Otherwise it searches all of the simulation's variables by FullName,
        /// then by EqualValueFuncs, then by BaseScalar.
        /// </summary>
        private PostVariable DefaultVariable(out bool changed)
        {
            PostVariable currentVariable = SelectedVariable;
            if (currentVariable == null)
            {
                changed = true;
                if (SelectableVariables.Any(pv => pv is FlammableGasPostVariable))
                {
                    return SelectableVariables.First(pv => pv is FlammableGasPostVariable);
                }
                else if (SelectableVariables.Any(pv => pv is VolumeFractionPostVariable && !(pv as VolumeFractionPostVariable).Fluid.Equals(Fluid.Air)))
                {
                    return SelectableVariables.First(pv => pv is VolumeFractionPostVariable && !(pv as VolumeFractionPostVariable).Fluid.Equals(Fluid.Air));
                }
                else if (SelectableVariables.Count > 0)
                {
                    return SelectableVariables[0];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                PostVariable pv = SelectedSimulation.ObservableVariables.FirstOrDefault(v => v.FullName == currentVariable.FullName);
                if (pv == null)
                {
                    pv = SelectedSimulation.ObservableVariables.FirstOrDefault(v => v.EqualValueFuncs(currentVariable));
                }
                if (pv == null)
                {
                    pv = SelectedSimulation.ObservableVariables.FirstOrDefault(v => v.BaseScalar == currentVariable.BaseScalar);
                }
                changed = pv == null;
                // With no match it falls back to the first observable variable and reports
                // changed; this needs that list to be non-empty.
                return changed ? SelectedSimulation.ObservableVariables[0] : pv;
            }
        }

        
        #endregion
    }
}
