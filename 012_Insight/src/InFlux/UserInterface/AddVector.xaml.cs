/*
 * Backs a WPF panel that configures a vector plot on a plane for a completed CFD simulation. The
 * CFDVector being edited is the DataContext of LayoutRoot, and Vector reads it back from there, so
 * replacing that context replaces the plot. CreateNewDataContext either copies display options
 * from the previous vector or builds a default one on the first plane option, with its entity type
 * taken from the combobox, then attaches the selected simulation. Plane choice, entity type and
 * simulation reach the current vector through their setters and selection handlers.
 */
using Insight;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.CFD.UserInterface;
using Insight.PostProcessing;
using Insight.ViewModels;
using Insight.Maths;
using Insight.UserInterface;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using devDept.Geometry;
using ColorMap = Insight.CFD.UserInterface.ColorMap;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddVector.xaml
    /// </summary>
    public partial class AddVector : UserControl, INotifyPropertyChanged
    {
        public CFDVector Vector
        {
            // Null whenever LayoutRoot's context is cleared or holds something other than a
            // CFDVector.
            get { return LayoutRoot.DataContext as CFDVector; }
        }

        private CFDSimulationWrapper selectedSimulation = null;
        public CFDSimulationWrapper SelectedSimulation
        {
            get { return selectedSimulation; }
            set
            {
                selectedSimulation = value;
                if (Vector != null)
                    Vector.SimulationWrapper = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedSimulation");
                // Also raises SelectableVariables, so anything bound to that name re-reads it for
                // the new simulation.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
            }
        }

        /// <summary>
        /// The options available to the UI for the user to select for plane creation axis.
        /// </summary>
        public ObservableCollection<UserPlane> PlaneOptions { get; set; }

        private UserPlane selectedUserPlane;
        /// <summary>
        /// Defines the plane that the new CFDVector will be generated along.
        /// </summary>
        public UserPlane SelectedUserPlane
        {
            get { return selectedUserPlane; }
            set
            {
                selectedUserPlane = value;
                // Needs a current Vector. The option's plane takes the vector's current offset D,
                // then the vector gets a new plane built from that option's Z axis.
                selectedUserPlane.Plane.Equation.D = Vector.Plane.Equation.D;
                Vector.Plane = new SimplePlane(selectedUserPlane.Plane.AxisZ);
                CurrentCoordinateString = selectedUserPlane.CoordinateString;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedUserPlane");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentCoordinateString");
            }
        }

        private string currentCoordinateString;
        public string CurrentCoordinateString
        {
            get { return currentCoordinateString; }
            set
            {
                currentCoordinateString = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentCoordinateString");
            }
        }

        public Dictionary<OffsetSystem, string> OffsetSystemDescription { get { return offsetSystemDescription; } }
        /// <summary>
        /// Display text for the two offset systems, looked up by key.
        /// </summary>
        Dictionary<OffsetSystem, string> offsetSystemDescription = new Dictionary<OffsetSystem, string> { { OffsetSystem.Global, "Global" }, { OffsetSystem.Domain, "Domain" } };

        public AddVector()
        {
            // Filled before InitializeComponent so the plane list exists when the bindings first
            // read it.
            PlaneOptions = new ObservableCollection<UserPlane>
            {
                new UserPlane(Plane.XY,	"XY Plane",	"Z"),
                new UserPlane(Plane.YZ,	"YZ Plane",	"X"),
                new UserPlane(Plane.ZX,	"ZX Plane",	"Y"),
            };

            InitializeComponent();
            // Skipped in the designer, where building a vector would reach Project.Current and the
            // viewport.
            if (!DesignerProperties.GetIsInDesignMode(this))
                this.CreateNewDataContext();
        }

        internal void Reset()
        {
            // Clearing the vector first leaves CreateNewDataContext nothing to copy, so it
            // rebuilds from defaults.
            LayoutRoot.DataContext = null;
            SelectedSimulation = null;
            this.CreateNewDataContext();
        }

        /// <summary>
        /// Generate a new data context, saving component options from previous component if it exists.
        /// </summary>
        public void CreateNewDataContext()
        {
            CFDVector old = Vector;
            LayoutRoot.DataContext = null;
            // Only a vector that had a simulation is copied, and this path leaves
            // SelectedUserPlane as it was.
            if (old != null && old.SimulationWrapper != null)
            {
                AppViewModel.Viewport.RemoveLabel(old.PreviewLabel, false);
                LayoutRoot.DataContext = new CFDVector(old);
                // The deep clone keeps the new vector from sharing the old color map.
                Vector.Map = Insight.Common.Utilities.DeepClone<ColorMap>(old.Map);
                Vector.ColorMethod = old.ColorMethod;
                Vector.Color = old.Color;
                Vector.Normalized = old.Normalized;
                Vector.Flatten = old.Flatten;
                Vector.Factor = old.Factor;
            }
            else
            {
                LayoutRoot.DataContext = new CFDVector();
                // The vector must already exist here, because SetEntityType and the
                // SelectedUserPlane setter both write to it.
                SetEntityType();
                SelectedUserPlane = PlaneOptions[0];
                Vector.PlaneOffset = new LengthPoint(1);
            }
            // Falls back to the first completed simulation when none is chosen; with none
            // completed the vector gets a null simulation.
            if (SelectedSimulation == null && Project.Current.AllCompletedSimulations.Count > 0)
                SelectedSimulation = Project.Current.AllCompletedSimulations[0];
            Vector.SimulationWrapper = SelectedSimulation;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void VectorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds only while no simulation is selected, on showing and hiding alike.
            if (SelectedSimulation == null)
                CreateNewDataContext();
        }

        private void typeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetEntityType();
        }

        private void SetEntityType()
        {
            // There is nothing to read while the combobox field is still null.
            if (entityTypeCombobox == null) return;
            int ind = entityTypeCombobox.SelectedIndex;
            // Index 1 gives Cone and 2 gives Triangle; 0 or any other index, including -1, gives
            // Arrow.
            VectorEntityType type = VectorEntityType.Arrow;
            if (ind == 1)
                type = VectorEntityType.Cone;
            else if (ind == 2)
                type = VectorEntityType.Triangle;

            // Writes only when the type differs from the vector's current one.
            if (Vector != null && Vector.EntityType != type)
                Vector.EntityType = type;

        }
    }
}
