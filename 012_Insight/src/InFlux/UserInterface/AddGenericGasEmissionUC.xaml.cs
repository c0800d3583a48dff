/*
 * A WPF user control that builds a GenericEmission release for the current CFD project from either
 * a circular or a surface-shaped flow area, chosen by comboboxSelectionMethod (index 0 for the
 * circle, index 1 for the plane). CreateNewDataContext creates a fresh Release, either from
 * defaults or copied from ReleaseTemplate, and then refreshes the FlowRate and Power values the
 * bindings show. Edits to a shape and changes to the combobox both go through AssignFlowSurface,
 * which rewrites Release.FlowSurface from whichever shape is visible. The control is its own
 * DataContext, and every property setter raises PropertyChanged through RaiseFromUI.
 */
using Insight.CFD;
using Insight;
using Insight.Maths;
using System;
using System.Linq;
using System.Windows;
using Insight.CFD.UserInterface;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Common.Units;
using Insight.ViewModels;
using Microsoft.VisualBasic;
using System.Windows.Media.Media3D;
using System.ComponentModel;
using System.Windows.Controls;

namespace InFlux.UserInterface
{
    public partial class AddGenericGasEmission : BaseAddInflowUC, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// The emission being edited; it stays null until CreateNewDataContext assigns it.
        /// </summary>
        private GenericEmission release = null;
        public GenericEmission Release
        {
            get
            {
                return release;
            }
            set
            {
                release = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Release");
                // The base-class Inflow property returns Release, so anything bound to Inflow is
                // told to refresh as well.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Inflow");
            }
        }

        /// <summary>
        /// Working copy of the plane shape edited in the UI; AssignFlowSurface copies it into
        /// Release.FlowSurface only while the plane option is selected.
        /// </summary>
        private SurfaceInflow surfaceShape = new SurfaceInflow();
        public SurfaceInflow SurfaceShape
        {
            get
            {
                return surfaceShape;
            }
            set
            {
                surfaceShape = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SurfaceShape");
            }
        }

        /// <summary>
        /// Working copy of the circle shape; it is copied into Release only while the circle option
        /// is selected.
        /// </summary>
        private CircularInflow circleShape = new CircularInflow();
        public CircularInflow CircleShape
        {
            get
            {
                return circleShape;
            }
            set
            {
                circleShape = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CircleShape");
            }
        }

        /// <summary>
        /// When this is set, new releases are copied from it instead of being built from defaults.
        /// </summary>
        private GenericEmission releaseTemplate = null;
        public GenericEmission ReleaseTemplate
        {
            get
            {
                return releaseTemplate;
            }
            set
            {
                releaseTemplate = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ReleaseTemplate");
                // A non-null template rebuilds Release at once, but clearing it does not, so Reset
                // calls CreateNewDataContext itself afterwards.
                if (ReleaseTemplate != null)
                {
                    CreateNewDataContext();
                }
            }
        }

        public override Inflow Inflow
        {
            get
            {
                return Release;
            }
        }

        /// <summary>
        /// This is read from the combobox on every get and has no backing field, so
        /// comboboxSelectionMethod_SelectionChanged has to raise its change notification.
        /// </summary>
        public Visibility CircleVisibility
        {
            get
            {
                if (comboboxSelectionMethod.SelectedIndex == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility PlaneVisibility
        {
            get
            {
                if (comboboxSelectionMethod.SelectedIndex == 1)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// These are display copies of the release's mass flow and total power;
        /// CreateNewDataContext writes the fields directly and then raises the notifications
        /// itself.
        /// </summary>
        private MassFlowRate flowRate = new MassFlowRate(1);
        public MassFlowRate FlowRate
        {
            get
            {
                return flowRate;
            }
            set
            {
                flowRate = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlowRate");
            }
        }

        private Power power = new Power(10000, PowerUnit.kW, 3);
        public Power Power
        {
            get
            {
                return power;
            }
            set
            {
                power = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Power");
            }
        }

        public bool FlowRateOptionSelected { get { return massFlowRateOption.IsSelected; } }

        public bool PowerOptionSelected { get { return powerOption.IsSelected; } }

        #endregion

        #region Constructors

        /// <summary>
        /// The control binds to itself, and AutoUpdatePreview lets shapeChanged refresh the preview
        /// after each edit.
        /// </summary>
        public AddGenericGasEmission()
        {
            this.DataContext = this;
            AutoUpdatePreview = true;
            InitializeComponent();
            // Turns on auto-nudge for the shape editors and gives circleUC a LengthPoint(0.01)
            // nudge step.
            circleUC.AutoNudge = true;
            circleUC.NudgeIncrement = new LengthPoint(0.01);
            planeUC.AutoNudge = true;
            circleUC.NudgeIncrement = new LengthPoint(0.01);
        }

        /// <summary>
        /// Clears both the release and the template before rebuilding, so the next release starts
        /// from defaults rather than from the last template.
        /// </summary>
        internal void Reset()
        {
            Release = null;
            ReleaseTemplate = null;
            CreateNewDataContext();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Replaces Release with a new emission; the old release's viewport labels are removed
        /// first, and its name is kept so that the numbering can continue.
        /// </summary>
        public override void CreateNewDataContext()
        {
            string oldName = "";
            if (Release != null)
            {
                // Remove labels
                AppViewModel.Viewport.RemoveLabel(Release.Label, false);
                AppViewModel.Viewport.RemoveLabel(Release.PreviewLabel, false);

                oldName = Release.Name;
            }
            // Without a template, the name is the count of existing GenericEmission inflows plus
            // one, written with two digits (3 existing gives "Release 04"), and the fluid is the
            // standard fluid named "METHANE".
            if (ReleaseTemplate == null)
            {
                Release = new GenericEmission()
                {
                    Name = "Release " + (CFDProject.CurrentCFDProject.Inflows.Count(inf => inf is GenericEmission) + 1).ToString("00"),
                    Fluid = FluidDatabase.StandardFluids.Fluids.First(f => f.Name == "METHANE")
                };
                // Fresh shapes are assigned before AssignFlowSurface so that the new release gets
                // default geometry instead of the previous release's geometry.
                SurfaceShape = new SurfaceInflow();
                CircleShape = new CircularInflow();
                AssignFlowSurface();
                
                // If the previous name ends in digits, its incremented form replaces the
                // count-based name, so a numbered sequence continues from the last release.
                if (Utilities.StringHasNumbersAtEnd(oldName))
                {
                    string name = Utilities.AutoIncrementNumberedString(oldName);
                    if (name != oldName)
                    {
                        Release.Name = name;
                    }
                }
            }
            else
            {
                // With a template, the release is copied from it, and the UI shapes and combobox
                // are then matched to the copied FlowSurface; a numbered template name is
                // incremented in preference to the count-based name.
                Release = new GenericEmission("Release " + (CFDProject.CurrentCFDProject.Inflows.Count(inf => inf is GenericEmission) + 1).ToString("00"), ReleaseTemplate);
                AlignFlowSurfaceUI();
                if (Utilities.StringHasNumbersAtEnd(ReleaseTemplate.Name))
                {
                    string name = Utilities.AutoIncrementNumberedString(ReleaseTemplate.Name);
                    if (name != ReleaseTemplate.Name)
                    {
                        Release.Name = name;
                    }
                }
            }
            // Properties are calculated only for a valid surface, but FlowRate and Power below
            // read Release.MassFlowRate and TotalPower in either case.
            if (Release.FlowSurface.IsValid())
            {
                Release.CalcProperties();
            }
            // The displayed unit follows the template's unit when there is a template; otherwise
            // MassFlowRate.AutoUnit picks a unit from the value.
            flowRate = new MassFlowRate(Release.MassFlowRate.Value, ReleaseTemplate != null ? ReleaseTemplate.MassFlowRate.Unit : MassFlowRate.AutoUnit(Release.MassFlowRate.Value), 3);
            power = new Power(Release.TotalPower.Value);
            // The backing fields were written directly, so the notifications are raised here.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlowRate");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Power");
        }

        /// <summary>
        /// Inflows that are not GenericEmission are ignored, and the current template stays
        /// unchanged.
        /// </summary>
        public override void SetTemplate(Inflow inflow)
        {
            if (inflow is GenericEmission)
            {
                this.ReleaseTemplate = inflow as GenericEmission;
            }
        }

        /// <summary>
        /// Clearing the template does not rebuild Release, so the current release keeps the values
        /// it copied from the template.
        /// </summary>
        private void btnResetTemplate_Click(object sender, RoutedEventArgs e)
        {
            ReleaseTemplate = null;
        }

        /// <summary>
        /// The shape editors raise this: it pushes the edited shape into Release and then refreshes
        /// the preview when auto-update is on.
        /// </summary>
        private void shapeChanged(object sender, EventArgs e)
        {
            AssignFlowSurface();
            if (AutoUpdatePreview)
            {
                InfluxUI.InFluxUserInterface.UpdatePreview();
            }
        }

        /// <summary>
        /// Builds a new FlowSurface on Release from the visible shape; it does nothing when Release
        /// is null or the combobox index is neither 0 nor 1.
        /// </summary>
        private void AssignFlowSurface()
        {
            if (Release != null)
            {
                if (PlaneVisibility == Visibility.Visible)
                {
                    // The plane surface takes the first normal of its geometry and is centred on
                    // its centroid, using the unit of the new surface's default Center.
                    Release.FlowSurface = new SurfaceInflow(SurfaceShape.Surface) { Normal = SurfaceShape.Surface.GetFirstNormal(true) };
                    Release.FlowSurface.Center = new LengthPoint3D(SurfaceShape.Surface.GetCentroid(), Release.FlowSurface.Center.Unit);
                }
                else if (CircleVisibility == Visibility.Visible)
                {
                    Release.FlowSurface = new CircularInflow(CircleShape.Center, CircleShape.Normal, CircleShape.Diameter);
                }
            }
        }

        /// <summary>
        /// The inverse of AssignFlowSurface: copies Release.FlowSurface into the editable shape and
        /// selects the matching combobox entry, which raises SelectionChanged when the index
        /// changes and so reassigns FlowSurface from that copy.
        /// </summary>
        private void AlignFlowSurfaceUI()
        {
            if (Release.FlowSurface is CircularInflow)
            {
                CircleShape = new CircularInflow(Release.FlowSurface as CircularInflow);
                // The circle editor's angles are recalculated from the copied normal so that the
                // editor shows the template's direction.
                circleUC.CalcAnglesFromReleaseDirection(CircleShape.Normal, false);
                comboboxSelectionMethod.SelectedIndex = 0;
            }
            else if (Release.FlowSurface is SurfaceInflow)
            {
                SurfaceShape = new SurfaceInflow(Release.FlowSurface as SurfaceInflow);
                comboboxSelectionMethod.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Lets the base class raise PropertyChanged through this control's event.
        /// </summary>
        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, propertyName);
        }
        #endregion

        #region UI Methods

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The visibility properties have no setters, so a change of shape method must notify them
        /// explicitly before the flow surface is rebuilt.
        /// </summary>
        private void comboboxSelectionMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CircleVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PlaneVisibility");
            AssignFlowSurface();
        }
        #endregion
    }
}
