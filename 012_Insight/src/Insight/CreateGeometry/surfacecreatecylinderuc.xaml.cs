/*
 * Builds a cone or cylinder surface preview from two axis end points and two radii entered in this
 * control. The control is its own binding source, and each setter that changes geometry raises
 * PropertyChanged and then calls RedrawPreview from the base class. GenerateEntity turns the
 * current points and radii into a 40-slice mesh, or returns null when input is missing, invalid or
 * the mesh cannot be built. ResetPoints restores the defaults, the active-canvas handler moves
 * both points onto the new canvas, and two pick tools set each radius from a measured distance.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Insight.Maths;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.ComponentModel;
using Insight.Common.Units;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for SurfaceCreateCylinderUC.xaml
    /// </summary>
    public partial class SurfaceCreateCylinderUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        /// <summary>
        /// Passed to the CGSurface created in the constructor, so it must return a value before
        /// Surface is first set.
        /// </summary>
        protected override AddSurfaceViewModel.SurfaceType Type
        {
            get { return AddSurfaceViewModel.SurfaceType.Cylinder; }
        }

        public SurfaceCreateCylinderUC()
        {
            InitializeComponent();
            // Binding paths in the XAML resolve against this control's own properties, which is
            // why it raises PropertyChanged itself.
            LayoutRoot.DataContext = this;
            Surface = new CGSurface(Type);
        }

        #region Edit Properties

        #region Properties

        #region Polymorphic Redefinitions

        /// <summary>
        /// Unlike the geometry setters this does not redraw; ResetPoints reads the value when it
        /// builds new points.
        /// </summary>
        public override SystemType SelectedSystemType
        {
            get { return selectedSystemType; }
            set
            {
                selectedSystemType = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            }
        }              

        #endregion

        /// <summary>
        /// Returns the first point of the cylinder
        /// </summary>
        public CanvasPoint3D Point1
        {
            get { return point1; }
            set
            {
                point1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns the second point of the cylinder
        /// </summary>
        public CanvasPoint3D Point2
        {
            get { return point2; }
            set
            {
                point2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns the radius 1 length unit
        /// </summary>
        public LengthUnit Radius1Unit
        {
            get { return radius1Unit; }
            set
            {
                radius1Unit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius1Unit");
                // While EqualRadii is on, the unit is written straight into the radius 2 backing
                // field, so the Radius2Unit setter and its extra redraw are skipped and only the
                // redraw below runs.
                if (EqualRadii)
                {
                    radius2Unit = value;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius2Unit");
                }
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns the radius 2 length unit
        /// </summary>
        public LengthUnit Radius2Unit
        {
            get { return radius2Unit; }
            set
            {
                radius2Unit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius2Unit");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns radius 1 length
        /// </summary>
        public double Radius1
        {
            get { return radius1; }
            set
            {
                // Zero and negative radii are dropped silently: setting -2 leaves radius1
                // unchanged and raises no event or redraw.
                if (value <= 0) return;
                radius1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius1");
                if (EqualRadii)
                {
                    radius2 = value;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius2");
                }
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns radius 2 length
        /// </summary>
        public double Radius2
        {
            get { return radius2; }
            set
            {
                if (value <= 0) return;
                radius2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius2");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns a boolean if the two radii lengths are equal
        /// </summary>
        public bool EqualRadii
        {
            get { return equalRadii; }
            set
            {
                equalRadii = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "EqualRadii");
                // Turning equality on copies radius 1 and its unit onto radius 2; turning it off
                // keeps radius 2 at its current value.
                if (equalRadii)
                {
                    radius2 = radius1;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius2");
                    radius2Unit = radius1Unit;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius2Unit");
                }
                RedrawPreview();
                // DifferentRadii has no setter of its own, so its change must be announced here
                // whenever EqualRadii changes.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "EqualRadii");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DifferentRadii");
            }
        }
        public bool DifferentRadii
        {
            get { return !EqualRadii; }
        }

        /// <summary>
        /// Returns the new surface
        /// </summary>
        public override CGSurface Surface
        {
            get { return surface; }
            set
            {
                surface = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Surface");
                NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Surfaces");
            }
        }

        #endregion

        /// <summary>
        /// These initialisers read the project settings once, when the control is constructed,
        /// falling back to metres when no settings exist.
        /// </summary>
        private LengthUnit radius1Unit = (Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit);
        private LengthUnit radius2Unit = (Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit);
        private CanvasPoint3D point1;
        private CanvasPoint3D point2;
        /// <summary>
        /// Both radii start at 1 so a preview can be built before the user enters any value.
        /// </summary>
        private double radius1 = 1;
        private double radius2 = 1;
        private bool equalRadii = true;

        #region Methods

        /// <summary>
        /// Probes the graphic data of the cylinder into a surface
        /// </summary>
        /// <returns>Returns a surface version of the cylinder</returns>
        protected override InsightMesh GenerateEntity()
        {
            InsightMesh globalCreatedEntity = new InsightMesh(meshNatureType.Plain);

            // Points stay null until ResetPoints runs, so no preview is produced before then.
            if (Point1 == null || Point2 == null) return null;
            if (!Point1.IsValid() || !Point2.IsValid()) return null;

            try
            {
                // Each radius is converted to standard units first because the two can carry
                // different units; equal radii give a cylinder, different ones a truncated cone,
                // and the last argument is the slice count around the axis.
                Mesh temp = Mesh.CreateCone(Units.ConvertToStandard(Radius1, Radius1Unit), Units.ConvertToStandard(Radius2, Radius2Unit), Point1, Point2, 40);
                globalCreatedEntity.Vertices = temp.Vertices;
                globalCreatedEntity.Triangles = temp.Triangles;
                globalCreatedEntity.Regen(1);
                globalCreatedEntity.Color = Color.FromArgb(180, Color.Red);
                globalCreatedEntity.ColorMethod = colorMethodType.byEntity;
            }
            catch (Exception)
            {
                return null;
            }

            return globalCreatedEntity;
        }

        /// <summary>
        /// Resets the points to have initial values
        /// </summary>
        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            // The default axis runs one unit along Z from the origin on the active canvas, in the
            // project's default length unit or metres when no settings exist.
            Point1 = new CanvasPoint3D(new Point3D(0, 0, 0), Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            Point2 = new CanvasPoint3D(new Point3D(0, 0, 1), Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            // The Radius1 setter redraws on its own; EqualRadii then copies this value and radius
            // 1's unit onto radius 2 even if equality was off before.
            Radius1 = 1;
            EqualRadii = true;
        }

        protected override void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            // Point1 and Point2 must already exist here, so ResetPoints has to have run before a
            // canvas change arrives; SetGlobalPoints then recomputes each point's global
            // coordinates for the new canvas.
            Point1.Canvas = ActiveCanvas;
            Point2.Canvas = ActiveCanvas;
            Point1.SetGlobalPoints();
            Point2.SetGlobalPoints();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
            RedrawPreview();
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        void pickRadius1Tool_Started(object sender, EventArgs e)
        {
            // Seeds the measuring tool with the first axis point, so the distance it reports
            // starts at Point1.
            pickRadius1Tool.AddPoint(Point1);
        }

        void pickRadius1Tool_Completed(object sender, EventArgs e)
        {
            // The measured distance comes in standard units and is converted back to radius 1's
            // current unit, then rounded to two decimals, so a converted 0.12345 becomes 0.12; a
            // result that rounds to 0 is rejected by the Radius1 setter.
            Radius1 = Math.Round(Units.ConvertFromStandard(pickRadius1Tool.StartEndDistance, Radius1Unit), 2);
        }

        void pickRadius2Tool_Started(object sender, EventArgs e)
        {
            pickRadius2Tool.AddPoint(Point2);
        }

        void pickRadius2Tool_Completed(object sender, EventArgs e)
        {
            // Same as radius 1 but measured from Point2; this setter never pushes the value back
            // to radius 1, even while EqualRadii is on.
            Radius2 = Math.Round(Units.ConvertFromStandard(pickRadius2Tool.StartEndDistance, Radius2Unit), 2);
        }

        #endregion

        #endregion
    }
}
