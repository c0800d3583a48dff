/*
 * Backs a WPF panel that sets up streamline previews for a completed CFD simulation, holding one
 * line-seeded and one boundary-seeded streamline object side by side. The control is its own data
 * context, and each property raises PropertyChanged through NotifyPropertyChanged.RaiseFromUI so
 * bindings refresh. CreateNewDataContext builds fresh streamline objects, carrying the line
 * options over from the previous object, then gives both the selected simulation and the stored
 * direction. Direction and SelectedSimulation push their value only into the streamline objects
 * that exist when they are set, so objects created afterwards must be given those values again,
 * which CreateNewDataContext does.
 */
using Insight;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.CFD.UserInterface;
using Insight.ViewModels;
using Insight.Maths;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddStreamlines.xaml
    /// </summary>
    public partial class AddStreamlines : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns only the line-seeded object; the boundary-seeded one is reached through
        /// BoundaryStreamlines.
        /// </summary>
        public CFDStreamlines Streamlines { get { return LineStreamlines; } }

        private CFDLineStreamlines lineStreamlines = null;
        public CFDLineStreamlines LineStreamlines
        {
            get { return lineStreamlines; }
            set
            {
                lineStreamlines = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LineStreamlines");
            }
        }

        private CFDBoundaryStreamlines boundaryStreamlines = null;
        public CFDBoundaryStreamlines BoundaryStreamlines
        {
            get { return boundaryStreamlines; }
            set
            {
                boundaryStreamlines = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "BoundaryStreamlines");
            }
        }

        /// <summary>
        /// Interfaces with the UI to set Direction.
        /// </summary>
        internal StreamlineDirection Direction
        {
            get { return direction; }
            set
            {
                // Forwards the direction to whichever objects exist and keeps it in direction, so
                // that CreateNewDataContext can reapply it to objects it creates later.
                if (LineStreamlines != null)
                    LineStreamlines.Direction = value;
                if (BoundaryStreamlines != null)
                    BoundaryStreamlines.Direction = value;
                direction = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Direction");
            }
        }
        /// <summary>
        /// Used until the combobox chooses otherwise; Reset does not touch it, so the choice
        /// survives a reset.
        /// </summary>
        private StreamlineDirection direction = StreamlineDirection.ForwardAndBack;

        private CFDSimulationWrapper selectedSimulation = null;
        public CFDSimulationWrapper SelectedSimulation
        {
            get { return selectedSimulation; }
            set
            {
                selectedSimulation = value;
                if (LineStreamlines != null)
                    LineStreamlines.SimulationWrapper = value;
                if (BoundaryStreamlines != null)
                    BoundaryStreamlines.SimulationWrapper = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedSimulation");

                // Picks the first Inlet as the boundary seed; FirstOrDefault gives null when the
                // simulation has boundary conditions but none is an Inlet, and with no boundary
                // conditions at all the previous boundary is kept.
                if (selectedSimulation != null && selectedSimulation.Simulation != null && BoundaryStreamlines != null && selectedSimulation.Simulation.BoundaryConditions.Count > 0)
                    BoundaryStreamlines.AssociatedBoundary = selectedSimulation.Simulation.BoundaryConditions.FirstOrDefault(bc => bc is Inlet);
            }
        }


        public AddStreamlines()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties.
            this.DataContext = this;
            InitializeComponent();
        }

        internal void Reset()
        {
            // Clearing the objects and the simulation first leaves CreateNewDataContext nothing to
            // copy, so it starts from defaults and picks the first completed simulation again.
            LineStreamlines = null;
            BoundaryStreamlines = null;
            SelectedSimulation = null;
            this.CreateNewDataContext();
        }

        /// <summary>
        /// Generate a new data context, saving component options from previous component if it exists.
        /// </summary>
        public void CreateNewDataContext()
        {
            CFDLineStreamlines old = LineStreamlines;
            LineStreamlines = null;
            // Line options are carried over only when the previous object had a simulation;
            // otherwise a default object is made.
            if (old != null && old.SimulationWrapper != null)
            {
                // Takes the old preview label out of the viewport before the copy replaces the
                // object.
                AppViewModel.Viewport.RemoveLabel(old.PreviewLabel, false);
                // The color map is deep-cloned so the new and old objects do not share one map
                // instance.
                LineStreamlines = new CFDLineStreamlines(old)
                {
                    AutoSetSeedLine = old.AutoSetSeedLine,
                    AutoSeedOffset = new LengthPoint(old.AutoSeedOffset),
                    Map = Insight.Common.Utilities.DeepClone<ColorMap>(old.Map),
                    ColorMethod = old.ColorMethod,
                    Color = old.Color,
                };
            }
            else
                LineStreamlines = new CFDLineStreamlines();

            // Boundary streamlines are always rebuilt with defaults after their preview label is
            // removed.
            if (BoundaryStreamlines != null)
                AppViewModel.Viewport.RemoveLabel(BoundaryStreamlines.PreviewLabel, false);
            BoundaryStreamlines = null;
            BoundaryStreamlines = new CFDBoundaryStreamlines();

            // Setting a simulation here also gives the new boundary object the first Inlet as its
            // seed, through the SelectedSimulation setter.
            if (SelectedSimulation == null && Project.Current.AllCompletedSimulations.Count > 0)
                SelectedSimulation = Project.Current.AllCompletedSimulations[0];

            // Needed because the setter only reaches objects that existed when it ran, and
            // SelectedSimulation may have been set before these objects were made.
            LineStreamlines.SimulationWrapper = SelectedSimulation;
            BoundaryStreamlines.SimulationWrapper = SelectedSimulation;

            // Assigning the field to itself runs the Direction setter so the new objects receive
            // the stored direction.
            Direction = direction;

            if (LineStreamlines.AutoSetSeedLine == true)
                LineStreamlines.SetAutoSeedPoint();

        }

        /// <summary>
        /// A UI delegate used to interface with UI combobox changes through a direct stream to a public variable.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // Indices 0, 1 and 2 map to ForwardAndBack, Forward and Back; any other index, such as
            // -1 with no selection, leaves Direction unchanged.
            if (cb.SelectedIndex == 0)
                Direction = StreamlineDirection.ForwardAndBack;
            else if (cb.SelectedIndex == 1)
                Direction = StreamlineDirection.Forward;
            else if (cb.SelectedIndex == 2)
                Direction = StreamlineDirection.Back;


        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both showing and hiding, but rebuilds only while no simulation is selected,
            // for instance when none was complete at the last rebuild.
            if (SelectedSimulation == null)
                CreateNewDataContext();
        }

        private void seedCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedIndex == 1)
            {
                // Keeps the chosen boundary if it still belongs to the simulation. Otherwise it
                // takes the first Inlet, or null when the simulation has none. Without a selected
                // simulation the boundary is left as it is.
                if (SelectedSimulation?.Simulation != null && (BoundaryStreamlines.AssociatedBoundary == null || !SelectedSimulation.Simulation.BoundaryConditions.Contains(BoundaryStreamlines.AssociatedBoundary)))
                    BoundaryStreamlines.AssociatedBoundary = selectedSimulation.Simulation.BoundaryConditions.FirstOrDefault(bc => bc is Inlet);
            }
        }
    }
}
