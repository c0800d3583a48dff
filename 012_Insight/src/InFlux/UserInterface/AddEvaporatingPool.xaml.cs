/*
 * Lets the user set up an evaporating pool inflow before it is added, holding the pool being
 * edited in Release and an optional ReleaseTemplate it can be rebuilt from. CreateNewDataContext
 * builds each new Release, either from scratch with default shapes or as a copy of the template,
 * and then refreshes the flow rate, mass flux and regression rate shown. The combo box picks the
 * source geometry: index 0 uses the circle shape and index 1 uses the plane surface.
 * AssignFlowSurface copies the chosen shape onto Release.FlowSurface whenever the selection or a
 * shape changes, and shape edits also refresh the preview when AutoUpdatePreview is set.
 */
namespace InFlux.UserInterface
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Insight;
    using Insight.CFD;
    using Insight.CFD.UserInterface;
    using Insight.Common;
    using Insight.Common.Units;
    using Insight.UserInterface;
    using Insight.Maths;
    using Insight.ViewModels;
    using static InFlux.UserInterface.InfluxUI;

    // Interaction logic for AddEvaporatingPool.xaml
    public partial class AddEvaporatingPool : BaseAddInflowUC, INotifyPropertyChanged
    {
        #region private properties

        /// <summary>
        /// Pool under construction, also exposed to the base class through Inflow.
        /// </summary>
        private EvaporatingPool release;
        /// <summary>
        /// When non-null, new releases are copied from it and its display units are reused.
        /// </summary>
        private EvaporatingPool releaseTemplate;
        /// <summary>
        /// Working geometry for the plane and circle modes; AssignFlowSurface copies one of them
        /// into Release.FlowSurface.
        /// </summary>
        private SurfaceInflow surfaceShape = new SurfaceInflow();
        private CircularInflow circleShape = new CircularInflow();
        /// <summary>
        /// Display quantities; CreateNewDataContext replaces them from the release's computed
        /// values.
        /// </summary>
        private MassFlowRate flowRate = new MassFlowRate(1.0);
        private MassFlux massFlux = new MassFlux(0.001);
        private Speed regressionRate = new Speed(0.0001, VelocityUnit.millimetersPerSecond, 2);

        #endregion

        #region public properties

        /// <summary>
        /// Sets and returns the Release
        /// </summary>
        public EvaporatingPool Release
        {
            get { return release; }
            set
            {
                release = value;
                this.NotifyChanged("Release");
                // Inflow is read straight from Release, so bindings to it must refresh too.
                this.NotifyChanged("Inflow");
            }
        }

        public SurfaceInflow SurfaceShape
        {
            get { return surfaceShape; }
            set
            {
                surfaceShape = value;
                this.NotifyChanged("SurfaceShape");
            }
        }

        public CircularInflow CircleShape
        {
            get { return circleShape; }
            set
            {
                circleShape = value;
                this.NotifyChanged("CircleShape");
            }
        }

        /// <summary>
        /// Sets and returns the release template
        /// </summary>
        public EvaporatingPool ReleaseTemplate
        {
            get { return releaseTemplate; }
            set
            {
                releaseTemplate = value;
                this.NotifyChanged("ReleaseTemplate");

                // Clearing the template does not rebuild the release here; Reset calls
                // CreateNewDataContext itself after clearing.
                if (ReleaseTemplate != null)
                {
                    this.CreateNewDataContext();
                }
            }
        }

        override public Inflow Inflow
        {
            get { return Release; }
        }

        public Visibility CircleVisibility
        {
            get
            {
                // Index 0 is circle mode; any other index, including -1 when nothing is selected,
                // hides it.
                if (comboboxSelectionMethod.SelectedIndex != 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility PlaneVisibility
        {
            get
            {
                // Only index 1 shows the plane, so with no selection both views are collapsed and
                // AssignFlowSurface changes nothing.
                if (comboboxSelectionMethod.SelectedIndex != 1)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public MassFlowRate FlowRate
        {
            get { return flowRate; }
            set
            {
                flowRate = value;
                this.NotifyChanged("FlowRate");
            }
        }

        public MassFlux MassFlux
        {
            get { return massFlux; }
            set 
            {
                massFlux = value;
                this.NotifyChanged("MassFlux");
            }
        }

        public Speed RegressionRate
        {
            get { return regressionRate; }
            set
            {
                regressionRate = value;
                this.NotifyChanged("RegressionRate");
            }
        }

        /// <summary>
        /// Used to determine if automatic mode is selected
        /// </summary>
        public bool AutoOptionSelected
        {
            // The three specific option flags below are all false while auto is selected, so at
            // most one mode reads as active.
            get { return autoOption.IsSelected; }
        }

        public bool FlowRateOptionSelected
        {
            get { return (!AutoOptionSelected && massFlowRateOption.IsSelected); }
        }

        public bool MassFluxOptionSelected
        {
            get { return (!AutoOptionSelected && massFluxOption.IsSelected); }
        }

        public bool RegressionRateOptionSelected
        {
            get { return (!AutoOptionSelected && regressionRateOption.IsSelected); }
        }

        #endregion

        #region public methods

        public AddEvaporatingPool()
        {
            // Bindings created by InitializeComponent resolve against this control's own
            // properties.
            this.DataContext = this;
            this.AutoUpdatePreview = true;

            this.InitializeComponent();

            // Both shape editors nudge in steps of 0.01.
            this.circleUC.AutoNudge = true;
            this.circleUC.NudgeIncrement = new LengthPoint(0.01);

            this.planeUC.AutoNudge = true;
            this.planeUC.NudgeIncrement = new LengthPoint(0.01);
        }

        internal void Reset()
        {
            // With Release already null, CreateNewDataContext removes no labels and carries no old
            // name, so naming falls back to the project count.
            this.Release = null;
            this.ReleaseTemplate = null;
            this.CreateNewDataContext();
        }

        override public void CreateNewDataContext()
        {
            // grab the old values to carry forward
            string oldname = "";
            // Labels of the discarded release are taken off the viewport before it is replaced.
            if (this.Release != null)
            {
                AppViewModel.Viewport.RemoveLabel(this.Release.Label, false);
                AppViewModel.Viewport.RemoveLabel(this.Release.PreviewLabel, false);
                oldname = this.Release.Name;
            }

            // create a new release if none given as a template
            // - when given a template release you build a new release to not force users to supply things we don't allow to be the same
            // - name is the exception to this since were just changing setup parameters
            if (this.ReleaseTemplate == null)
            {
                // Named from the count of existing pools plus one, e.g. two pools gives "Pool 03";
                // First throws if the standard fluids lack an entry named "HEPTANE".
                this.Release = new EvaporatingPool() { Name = "Pool " + (CFDProject.CurrentCFDProject.Inflows.Count(x => x is EvaporatingPool) + 1).ToString("00"), Fluid = FluidDatabase.StandardFluids.Fluids.First(f => f.Name == "HEPTANE") };
                this.SurfaceShape = new SurfaceInflow();
                this.CircleShape = new CircularInflow();
                // Applies whichever freshly reset shape the combo box currently selects.
                this.AssignFlowSurface();
                
                // If the previous name ends in digits and AutoIncrementNumberedString returns
                // something different, that replaces the count-based name.
                if (Utilities.StringHasNumbersAtEnd(oldname))
                {
                    var incrementString = Utilities.AutoIncrementNumberedString(oldname);
                    if (incrementString != oldname)
                    {
                        this.Release.Name = incrementString;
                    }
                }

                // Seeds the derived properties from a regression rate of 0.0001.
                this.Release.CalcPropertiesFromRegressionRate(new Speed(0.0001));
            }
            else
            {
                // Template copies use the "Release " prefix, overridden below when the template
                // name ends in digits.
                this.Release = new EvaporatingPool("Release " + (CFDProject.CurrentCFDProject.Inflows.Count(x => x is EvaporatingPool) + 1).ToString("00"), this.ReleaseTemplate);
                // Loads the copied surface back into the shape editors and switches the combo box
                // to match its type.
                this.AlignFlowSurfaceUI();

                if (Utilities.StringHasNumbersAtEnd(this.ReleaseTemplate.Name))
                {
                    var incrementString = Utilities.AutoIncrementNumberedString(this.ReleaseTemplate.Name);
                    if (incrementString != this.ReleaseTemplate.Name)
                    {
                        this.Release.Name = incrementString;
                    }
                }
            }

            // Properties are only recomputed from a valid surface; otherwise the earlier values
            // stand.
            if (this.Release.FlowSurface.IsValid())
            {
                this.Release.CalcProperties();
            }

            // Units follow the template when one is set, otherwise AutoUnit picks one from the
            // value; regression rate defaults to millimetres per second with 2 digits.
            this.flowRate = new MassFlowRate(this.Release.MassFlowRate.Value
                                            , ReleaseTemplate != null ? ReleaseTemplate.MassFlowRate.Unit : MassFlowRate.AutoUnit(this.Release.MassFlowRate.Value)
                                            , 3);
            this.massFlux = new MassFlux(this.Release.MassFlux.Value
                                            , ReleaseTemplate != null ? ReleaseTemplate.MassFlux.Unit : MassFlux.AutoUnit(this.Release.MassFlux.Value)
                                            , 3);
            this.regressionRate = new Speed(this.Release.RegressionRate.Value
                                            , ReleaseTemplate != null ? ReleaseTemplate.RegressionRate.Unit : VelocityUnit.millimetersPerSecond
                                            , 2);

            // The backing fields were written directly, so the bindings are told here.
            this.NotifyChanged("FlowRate");
            this.NotifyChanged("MassFlux");
            this.NotifyChanged("RegressionRate");
        }

        public override void SetTemplate(Inflow inflow)
        {
            // Inflows of other types are ignored and the template stays as it was.
            if (inflow is EvaporatingPool)
            {
                this.ReleaseTemplate = inflow as EvaporatingPool;
            }            
        }

        private void btnResetTemplate_Click(object sender, RoutedEventArgs e)
        {
            this.ReleaseTemplate = null;
        }

        private void shapeChanged(object sender, EventArgs e)
        {
            // The release must hold the edited shape before the preview is redrawn from it.
            this.AssignFlowSurface();
            if (this.AutoUpdatePreview)
            {
                InFluxUserInterface.UpdatePreview();
            }
        }

        /// <summary>
        /// Creates flow surface depending on what surface type selected
        /// </summary>
        /// <remarks>
        /// flow normals don't need to have any special orientation here as they do when handled in the cfdproject, so I am getting first normal from surface handler since it shouldn't matter and ignore everything else here
        /// </remarks>
        private void AssignFlowSurface()
        {
            if (this.Release != null)
            {
                if (PlaneVisibility == Visibility.Visible)
                {
                    // Only the first surface normal is used, and the center becomes the surface
                    // centroid in the unit of the center already set.
                    this.Release.FlowSurface = new SurfaceInflow(this.SurfaceShape.Surface) { Normal = this.SurfaceShape.Surface.GetFirstNormal(true) };
                    this.Release.FlowSurface.Center = new LengthPoint3D(this.SurfaceShape.Surface.GetCentroid(), this.Release.FlowSurface.Center.Unit);
                }
                else if (CircleVisibility == Visibility.Visible)
                {
                    // A fresh CircularInflow is built from the editor's center, normal and
                    // diameter, so the release and the editor do not share an instance.
                    this.Release.FlowSurface = new CircularInflow(this.CircleShape.Center, this.CircleShape.Normal, this.CircleShape.Diameter);
                }
            }
        }

        /// <summary>
        /// Align the UI with the release
        /// </summary>
        private void AlignFlowSurfaceUI()
        {
            if (this.Release.FlowSurface is CircularInflow)
            {
                // Copies the release's circle so edits in the editor do not alter the release
                // until reassigned.
                this.CircleShape = new CircularInflow(this.Release.FlowSurface as CircularInflow);
                this.circleUC.CalcAnglesFromReleaseDirection(this.CircleShape.Normal, false); // preventing releaseDirectionChanged from triggering
                // Selects circle mode so CircleVisibility and AssignFlowSurface treat the release
                // as circular.
                this.comboboxSelectionMethod.SelectedIndex = 0;
            }
            else if (this.Release.FlowSurface is SurfaceInflow)
            {
                this.SurfaceShape = new SurfaceInflow(this.Release.FlowSurface as SurfaceInflow);
                this.comboboxSelectionMethod.SelectedIndex = 1;
            }
        }

        #region overrides

        internal override void NotifyChanged(string propertyName)
        {
            // Every notification from this control is routed through
            // NotifyPropertyChanged.RaiseFromUI.
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, propertyName);
        }

        #endregion

        #endregion

        #region eventhandling

        /// <summary>
        /// property changed handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void comboboxSelectionMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both visibilities are computed from the combo index, so both are refreshed before
            // the surface is rebuilt for the new mode.
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "CircleVisibility");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "PlaneVisibility");

            this.AssignFlowSurface();
        }
    }
}
