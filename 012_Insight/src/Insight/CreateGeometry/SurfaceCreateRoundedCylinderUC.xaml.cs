/*
 * Builds a translucent preview mesh of a cylinder with rounded ends, running between two picked
 * points, from values the user edits through data-bound properties. SetUnitEntity runs once and
 * revolves a fixed profile about the X axis into a template mesh. GenerateEntity rescales that
 * template's start-cap and end-cap vertices by the current radii and stretches it to the distance
 * between the points. It then rotates and translates the result onto Point1→Point2. Most property
 * setters call RedrawPreview, so every edit rebuilds the preview. The EqualRadii and
 * EqualRoundedRadii flags keep the second radius and its unit in step with the first.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Insight.Common.Units;
using Insight.Common;
using Insight.Maths;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for SurfaceCreateRoundedCylinderUC.xaml
    /// </summary>
    public partial class SurfaceCreateRoundedCylinderUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        /// <summary>
        /// Passed to the CGSurface created in the constructor, which tags the surface as a rounded
        /// cylinder.
        /// </summary>
        protected override AddSurfaceViewModel.SurfaceType Type => AddSurfaceViewModel.SurfaceType.RoundedCylinder;
        #region Canvas definition

        /// <summary>
        /// Number of angular steps in the full revolution about the axis; together with nCuts it
        /// fixes the vertex count and the split index.
        /// </summary>
        private int nSegments = 30;
        /// <summary>
        /// Number of angular steps in each quarter-circle arc of the profile; at 15, each step is 6
        /// degrees.
        /// </summary>
        private int nCuts = 15;

        // Temporary Variables needed
        private Transformation tra = new Transformation();
        private Transformation rot = new Transformation();
        /// <summary>
        /// Template triangles and vertices from SetUnitEntity; each GenerateEntity call reads them
        /// and never changes them.
        /// </summary>
        private IndexTriangle[] unitTriangles;
        /// <summary>
        /// Rebuilt from unitTriangles on every GenerateEntity call.
        /// </summary>
        private InsightTriangle[] newTriangles;
        private Point3D[] unitVertices;
        private Point3D[] newPoints;
        /// <summary>
        /// Highest vertex index that belongs to the start cap; vertices above it are placed as the
        /// end cap.
        /// </summary>
        private int split;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Flag for checking the selected System Type can be set on the UC
        /// </summary>
        public override SystemType SelectedSystemType
        {
            get { return selectedSystemType; }
            set
            {
                selectedSystemType = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedSystemType));
            }
        }

        /// <summary>
        /// Starting point of the Cylinder
        /// </summary>
        private CanvasPoint3D point1;
        public CanvasPoint3D Point1
        {
            get { return point1; }
            set
            {
                point1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Point1));
                // Redraws immediately, so ResetPoints and canvas changes refresh the preview
                // through this setter.
                RedrawPreview();
            }
        }

        /// <summary>
        /// Ending point of the cylinder
        /// </summary>
        private CanvasPoint3D point2;
        public CanvasPoint3D Point2
        {
            get { return point2; }
            set
            {
                point2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Point2));
                RedrawPreview();
            }
        }

        /// <summary>
        /// Units used for the radius 1
        /// </summary>
        private LengthUnit radius1Unit = Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit;
        public LengthUnit Radius1Unit
        {
            get { return radius1Unit; }
            set
            {
                radius1Unit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius1Unit));

                // While the radii are linked, the second unit follows the first without a separate
                // redraw.
                if (EqualRadii)
                {
                    radius2Unit = value;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius2Unit));
                }

                RedrawPreview();
            }
        }

        /// <summary>
        /// Units used for the radius 2
        /// </summary>
        private LengthUnit radius2Unit = Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit;
        public LengthUnit Radius2Unit
        {
            get { return radius2Unit; }
            set
            {
                radius2Unit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius2Unit));

                RedrawPreview();
            }
        }

        /// <summary>
        /// Value for the radius 1
        /// </summary>
        private double radius1 = 1;
        public double Radius1
        {
            get { return radius1; }
            set
            {
                // Zero and negative values are dropped and the previous radius stays. A picked
                // distance that rounds to 0.00 is therefore also ignored.
                if (value <= 0)
                    return;

                radius1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius1));

                if (EqualRadii)
                {
                    radius2 = value;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius2));
                }

                RedrawPreview();
            }
        }

        /// <summary>
        /// Value for the radius 2
        /// </summary>
        private double radius2 = 1;
        public double Radius2
        {
            get { return radius2; }
            set
            {
                if (value <= 0)
                    return;

                radius2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius2));

                RedrawPreview();
            }
        }

        /// <summary>
        /// Flag for equal radius on the cylinder
        /// </summary>
        private bool equalRadii = true;
        public bool EqualRadii
        {
            get { return equalRadii; }
            set
            {
                equalRadii = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(EqualRadii));

                if (equalRadii)
                {
                    // Switching the link on copies radius 1 and its unit into radius 2; switching
                    // it off leaves both values as they are.
                    radius2 = radius1;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius2));
                    radius2Unit = radius1Unit;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius2Unit));
                }

                RedrawPreview();
                // DifferentRadii is computed from EqualRadii and has no setter, so it needs its
                // own notification for bindings to update.
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(EqualRadii));
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(DifferentRadii));
            }
        }

        /// <summary>
        /// Property for checking if the radii are different. Inverse of EqualRadii property.
        /// </summary>
        public bool DifferentRadii => !EqualRadii;

        /// <summary>
        /// Units used for the rounded radius 1
        /// </summary>
        private LengthUnit roundedRadius1Unit = Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit;
        public LengthUnit RoundedRadius1Unit
        {
            get { return roundedRadius1Unit; }
            set
            {
                roundedRadius1Unit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RoundedRadius1Unit));

                if (EqualRoundedRadii)
                {
                    roundedRadius2Unit = value;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RoundedRadius2Unit));
                }

                RedrawPreview();
            }
        }

        /// <summary>
        /// Units used for the rounded radius 2
        /// </summary>
        private LengthUnit roundedRadius2Unit = Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit;
        public LengthUnit RoundedRadius2Unit
        {
            get { return roundedRadius2Unit; }
            set
            {
                roundedRadius2Unit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RoundedRadius2Unit));

                RedrawPreview();
            }
        }

        /// <summary>
        /// Value for the rounded radius 1
        /// </summary>
        private double roundedRadius1 = 0.5;
        public double RoundedRadius1
        {
            get { return roundedRadius1; }
            set
            {
                // Negative values are clamped to 0 rather than rejected; a rounded radius of 0
                // gives a flat end, because every cap X coordinate collapses onto the end plane.
                if (value < 0)
                    value = 0;

                roundedRadius1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RoundedRadius1));

                if (EqualRoundedRadii)
                {
                    roundedRadius2 = value;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RoundedRadius2));
                }

                RedrawPreview();
            }
        }
        /// <summary>
        /// Value for the rounded radius 2
        /// </summary>
        private double roundedRadius2 = 0.5;
        public double RoundedRadius2
        {
            get { return roundedRadius2; }
            set
            {
                if (value < 0)
                    value = 0;

                roundedRadius2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RoundedRadius2));

                RedrawPreview();
            }
        }

        /// <summary>
        /// Flag for equal rounded radii on the cylinder
        /// </summary>
        private bool equalRoundedRadii = true;
        public bool EqualRoundedRadii
        {
            get { return equalRoundedRadii; }
            set
            {
                // Unlike EqualRadii, this setter raises no notification before syncing; both flag
                // notifications come after the redraw.
                equalRoundedRadii = value;

                if (equalRoundedRadii)
                {
                    roundedRadius2 = roundedRadius1;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RoundedRadius2));
                    roundedRadius2Unit = roundedRadius1Unit;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RoundedRadius2Unit));
                }

                RedrawPreview();
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(EqualRoundedRadii));
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(DifferentRoundedRadii));
            }
        }

        /// <summary>
        /// Property for checking if the rounded radii are different. Inverse of EqualRoundedRadii property.
        /// </summary>
        public bool DifferentRoundedRadii => !EqualRoundedRadii;


        public override CGSurface Surface
        {
            get { return surface; }
            set
            {
                surface = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Surface));
                // Also notifies the geometry project that its surface list may have changed.
                NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, nameof(Project.Current.GeometryProject.Geometry.Surfaces));
            }
        }
        #endregion

        public SurfaceCreateRoundedCylinderUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            // SetUnitEntity must run before any preview is generated, because GenerateEntity reads
            // unitVertices.Length and unitTriangles.
            Surface = new CGSurface(Type);
            SetUnitEntity();
        }

        protected override InsightMesh GenerateEntity()
        {
            InsightMesh resultSurface = new InsightMesh(meshNatureType.MulticolorSmooth);
            double distance;

            // A null mesh means there is nothing to draw; coincident points instead give an empty
            // mesh further down.
            if (Point1 == null || Point2 == null)
                return null;

            if (!Point1.IsValid() || !Point2.IsValid())
                return null;

            distance = Point1.DistanceTo(Point2);

            if (distance > 0)
            {
                #region Points

                //loop through unitVertices to use multiple radii
                newPoints = new Point3D[unitVertices.Length];
                // All four lengths are converted to the standard unit, so the radii and their
                // units can be mixed freely.
                double r1 = Units.ConvertToStandard(Radius1, Radius1Unit);
                double r2 = Units.ConvertToStandard(Radius2, Radius2Unit);
                double rr1 = Units.ConvertToStandard(RoundedRadius1, RoundedRadius1Unit);
                double rr2 = Units.ConvertToStandard(RoundedRadius2, RoundedRadius2Unit);
                // Template X runs from -1 to 0 on this cap, so the cap spans -rr1..0; for example,
                // profile point (-1,0) with rr1 = 0.5 becomes (-0.5,0,0), and (0,1) with r1 = 1
                // becomes (0,1,0). X uses the rounded radius and Y/Z the radius, so unequal values
                // give an elliptical end.
                for (var i = 0; i <= split; i++)
                {
                    newPoints[i] = new Point3D(rr1 * unitVertices[i].X, r1 * unitVertices[i].Y, r1 * unitVertices[i].Z);
                }
                for (var i = split + 1; i < unitVertices.Length; i++)
                {
                    // Template X from 1 to 2 is shifted so the cap starts at the distance; with
                    // distance 3 and rr2 = 0.5, (2,0) becomes (3.5,0,0) and (1,1) becomes (3,1,0).
                    // The straight body therefore spans 0..distance, and the caps reach beyond
                    // both points.
                    newPoints[i] = new Point3D(distance + rr2 * (unitVertices[i].X - 1), r2 * unitVertices[i].Y, r2 * unitVertices[i].Z);
                }

                #endregion

                #region Triangles
                //copy unitTriangles into a new array
                newTriangles = new InsightTriangle[unitTriangles.Length];
                for (var i = 0; i < unitTriangles.Length; i++)
                {
                    newTriangles[i] = new InsightTriangle(unitTriangles[i].V1, unitTriangles[i].V2, unitTriangles[i].V3);
                }
                #endregion

                resultSurface.Vertices = newPoints;
                resultSurface.Triangles = newTriangles;

                tra = new Transformation();
                rot = new Transformation();
                // The mesh is built along +X from the origin; rot turns the X axis onto the
                // Point1→Point2 direction and tra moves the origin to Point1. In tra * rot the
                // rotation is applied first.
                rot.Rotation(Vector3D.AxisX, Vector3D.Subtract(Point2, Point1), Point3D.Origin);
                tra.Translation(Vector3D.Subtract(Point1, Point3D.Origin));
                resultSurface.TransformBy(tra * rot);
                // Alpha 180 of 255 makes the red preview partly see-through.
                resultSurface.Color = System.Drawing.Color.FromArgb(180, System.Drawing.Color.Red);
                resultSurface.ColorMethod = colorMethodType.byEntity;
            }
            else
            {
                resultSurface.Vertices = new Point3D[0];
                resultSurface.Triangles = new IndexTriangle[0];
            }

            return resultSurface;
        }
        private void SetUnitEntity()
        {
            List<Point3D> list1 = new List<Point3D>
            {
                new Point3D(-1, 0, 0)
            };
            
            // A quarter turn split into nCuts steps, so 6 degrees each at 15 cuts.
            double step = (Math.PI / 2) / nCuts;

            double angle = 0;
            // First arc, centred on the origin: it rises from (-1,0) towards (0,1) and stops one
            // step short of the top, where the explicit point below finishes it.
            for (var i = 0; i < nCuts - 1; i++)
            {
                angle += step;
                double XVal = Math.Cos(angle);
                double YVal = Math.Sin(angle);
                list1.Add(new Point3D(-XVal, YVal, 0));
            }
            // Together with (1,1) this forms the unit-length straight part; GenerateEntity
            // stretches it into the cylinder body.
            list1.Add(new Point3D(0, 1, 0));
            list1.Add(new Point3D(1, 1, 0));
            // The angle carries on from the first loop at (nCuts-1)*step and falls by one step
            // each pass, so this arc, centred on (1,0), runs down from near (1,1) towards (2,0).
            for (var i = 0; i < nCuts - 1; i++)
            {
                double XVal = Math.Cos(angle);
                double YVal = Math.Sin(angle);
                list1.Add(new Point3D(1 + XVal, YVal, 0));
                angle -= step;
            }
            // The profile now holds 2*nCuts + 2 points, 32 with the defaults.
            list1.Add(new Point3D(2, 0, 0));

            // One full turn about the X axis in nSegments steps; the profile ends on the axis at X
            // = -1 and X = 2, which closes both tips.
            Mesh initSurf = Mesh.Revolve(list1, 0, 2 * Math.PI, Vector3D.AxisX, Point3D.Origin, nSegments, true, meshNatureType.MulticolorSmooth);
            unitTriangles = initSurf.Triangles;
            unitVertices = initSurf.Vertices;
            // 30 * 15 = 450 with the defaults. Vertices 0..450 are treated as the start cap, on
            // the basis of the order in which Mesh.Revolve returns vertices.
            split = nSegments * nCuts;
            // Preallocated here, but GenerateEntity allocates and fills a new array on every call
            // anyway.
            newPoints = new Point3D[unitVertices.Length];
            for (var i = 0; i < unitVertices.Length; i++)
            {
                newPoints[i] = new Point3D();
            }
        }

        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedSystemType));
            // Defaults: a one-unit segment along Z from the origin, in the project's default
            // length unit or meters when no settings exist.
            Point1 = new CanvasPoint3D(new Point3D(0, 0, 0), Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            Point2 = new CanvasPoint3D(new Point3D(0, 0, 1), Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            Radius1 = 1;
            RoundedRadius1 = .5;
            // Set after Radius1 and RoundedRadius1, so turning the links on copies those reset
            // values into the second radii.
            EqualRadii = true;
            EqualRoundedRadii = true;
        }

        protected override void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            // Points keep their values but are rebound to the new canvas, and their global
            // coordinates are recomputed before the preview is redrawn.
            Point1.Canvas = ActiveCanvas;
            Point2.Canvas = ActiveCanvas;
            Point1.SetGlobalPoints();
            Point2.SetGlobalPoints();

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Point1));
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Point2));
            RedrawPreview();
        }

        private void pickRadius1Tool_Started(object sender, EventArgs e)
        {
            // The measurement starts at Point1, so the picked distance is measured from the
            // cylinder's start.
            pickRadius1Tool.AddPoint(Point1);
        }

        private void pickRadius1Tool_Completed(object sender, EventArgs e)
        {
            // The distance comes back in the standard unit, is converted into the current radius
            // unit and is rounded to two decimals; for example, 1.2345 becomes 1.23.
            Radius1 = System.Math.Round(Units.ConvertFromStandard(pickRadius1Tool.StartEndDistance, Radius1Unit), 2);
        }

        private void pickRadius2Tool_Started(object sender, EventArgs e)
        {
            pickRadius2Tool.AddPoint(Point2);
        }

        private void pickRadius2Tool_Completed(object sender, EventArgs e)
        {
            // Same as radius 1, but measured from Point2 and written to Radius2.
            Radius2 = System.Math.Round(Units.ConvertFromStandard(pickRadius2Tool.StartEndDistance, Radius2Unit), 2);
        }
    }
}
