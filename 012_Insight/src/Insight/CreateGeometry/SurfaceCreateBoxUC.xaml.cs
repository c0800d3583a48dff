/*
 * Builds a preview solid from two opposite corners given in active-canvas coordinates. Setting
 * Point1 or Point2 raises change notification and calls RedrawPreview, which is how GenerateEntity
 * gets reached. GenerateEntity takes the absolute per-axis extents between the corners. With three
 * nonzero extents it builds a box, with exactly two a flat quad, and otherwise it returns null.
 * The shape is built at the origin, moved to the minimum corner, then mapped from canvas to global
 * space. ResetPoints and a change of active canvas both rebuild or rebind the corners.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace Insight.CreateGeometry
{
    public partial class SurfaceCreateBoxUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        protected override AddSurfaceViewModel.SurfaceType Type => AddSurfaceViewModel.SurfaceType.Box;

        public CanvasPoint3D point1;
        public CanvasPoint3D point2;

        public event PropertyChangedEventHandler PropertyChanged;

        public override SystemType SelectedSystemType
        {
            get { return selectedSystemType; }
            set
            {
                selectedSystemType = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            }
        }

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

        public SurfaceCreateBoxUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            Surface = new CGSurface(Type);
        }

        protected override InsightMesh GenerateEntity()
        {
            InsightMesh e = new InsightMesh(meshNatureType.RichSmooth);

            if (Point1 == null || Point2 == null) return null;
            if (!Point1.IsValid() || !Point2.IsValid()) return null;

            // Extents along canvas X, Y, Z; e.g. corners (0,0,0) and (2,3,0) give {2,3,0}.
            double[] parts = new double[3];
            parts[0] = Math.Abs(Point1.CanvasX - Point2.CanvasX);
            parts[1] = Math.Abs(Point1.CanvasY - Point2.CanvasY);
            parts[2] = Math.Abs(Point1.CanvasZ - Point2.CanvasZ);

            // Coincident corners (sum 0) or corners differing on only one axis (a line) give no
            // surface.
            if (parts.Sum() == 0 || (parts.Count(d => d > 0) == 1)) return null;

            if (parts.Count(d => d > 0) == 2)
            {
                #region // Make the quad manually, because mesh.CreateBox() doesn't work for only two vertices
                Quad shape = null;

                // Exactly two extents are nonzero here, so exactly one of these three branches
                // matches; for {2,3,0} this one builds the quad (0,0,0),(2,0,0),(2,3,0),(0,3,0).
                if (parts[2] == 0)
                {
                    shape = new Quad(0, 0, 0, parts[0], 0, 0, parts[0], parts[1], parts[2], 0, parts[1], parts[2]);
                }
                if (parts[1] == 0)
                {
                    shape = new Quad(0, 0, 0, parts[0], 0, 0, parts[0], parts[1], parts[2], 0, parts[1], parts[2]);
                }
                if (parts[0] == 0)
                {
                    shape = new Quad(0, 0, 0, 0, parts[1], 0, parts[0], parts[1], parts[2], parts[0], 0, parts[2]);
                }

                e.Vertices = shape.Vertices;
                e.Triangles = shape.Triangles;
                e.Regen(1);
                #endregion
            }
            else
            {
                // Any exception from CreateBox turns into a null preview rather than propagating.
                try
                {
                    Mesh shape = Mesh.CreateBox(parts[0], parts[1], parts[2], meshNatureType.RichSmooth);
                    e.Vertices = shape.Vertices;
                    e.Triangles = shape.Triangles;
                    e.Regen(1);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // The shape spans 0..extent on each axis, so shifting by the per-axis minimum puts it
            // between the corners in either order; e.g. corners (5,1,0) and (2,4,3) give extents
            // {3,3,3} and a shift of (2,1,0).
            e.Translate(Math.Min(Point1.CanvasX, Point2.CanvasX), Math.Min(Point1.CanvasY, Point2.CanvasY), Math.Min(Point1.CanvasZ, Point2.CanvasZ));
            // Canvas coordinates were used up to here; this maps the result into global space.
            e.TransformBy(ActiveCanvas.FromCanvasToGlobal);
            e.Color = System.Drawing.Color.FromArgb(180, System.Drawing.Color.Red);
            e.ColorMethod = colorMethodType.byLayer;

            return e;
        }

        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            // Falls back to meters when no project settings exist; corners (0,0,0) and (1,1,1)
            // give a unit-cube preview.
            Point1 = new CanvasPoint3D(new Point3D(0, 0, 0), Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            Point2 = new CanvasPoint3D(new Point3D(1, 1, 1), Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
        }

        /// <summary>
        /// The existing corner objects are rebound to the new canvas and updated in place through
        /// SetGlobalPoints, so the setters are bypassed and notification and redraw are triggered
        /// by hand below.
        /// </summary>
        protected override void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            Point1.Canvas = ActiveCanvas;
            Point2.Canvas = ActiveCanvas;
            Point1.SetGlobalPoints();
            Point2.SetGlobalPoints();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
            RedrawPreview();
        }
    }
}
