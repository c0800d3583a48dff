/*
 * Defines a planar surface inflow, either from triangles picked on the model or from a polygon of
 * picked points. Each of the four pick handlers calls UpdateSurfaceFromPickTool, which rebuilds
 * the mesh from scratch. It then takes the centre from the mesh centroid and the normal from its
 * first triangle, flipping the surface to face the camera. Triangle mode requires the selected
 * triangles to share an orientation within a dot-product tolerance. Point mode flattens the points
 * into their plane's local XY and triangulates them by ear clipping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;

using Insight.Maths;
using Insight.Common.Units;

using Insight.UserInterface;
using Insight.Common;
using System.ComponentModel;
using Insight.ViewModels;
using devDept.Eyeshot.Triangulation;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for PlaneShapeUC.xaml
    /// </summary>
    public partial class PlaneShapeUC : BaseShapeUC, INotifyPropertyChanged
    {
        /// <summary>
        /// Exposes the surface as the base class's inflow shape.
        /// </summary>
        public override InflowShape Shape
        {
            get { return Surface; }
        }

        internal static readonly DependencyProperty SurfaceProperty = DependencyProperty.Register("Surface", typeof(SurfaceInflow), typeof(PlaneShapeUC));
        public SurfaceInflow Surface
        {
            get { return (SurfaceInflow)GetValue(SurfaceProperty); }
            set { SetValue(SurfaceProperty, value); }
        }

        internal static readonly DependencyProperty OptionVisibilityProperty = DependencyProperty.Register("OptionVisibility", typeof(Visibility), typeof(PlaneShapeUC), new PropertyMetadata(Visibility.Visible));
        public Visibility OptionVisibility
        {
            get { return (Visibility)GetValue(OptionVisibilityProperty); }
            set { SetValue(OptionVisibilityProperty, value); }
        }

        private bool autoNudge = false;
        public bool AutoNudge
        {
            get { return autoNudge; }
            set { autoNudge = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AutoNudge"); }
        }

        private LengthPoint nudgeIncrement = new LengthPoint(0.1);
        public LengthPoint NudgeIncrement
        {
            get { return nudgeIncrement; }
            set { nudgeIncrement = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "NudgeIncrement"); }
        }

        /// <summary>
        /// Method index 0 builds from triangles and index 1 from points. UpdateSurfaceFromPickTool
        /// uses this to choose how to build the mesh.
        /// </summary>
        public Visibility TrianglesVisibility
        {
            get
            {
                if (comboboxMethod.SelectedIndex != 0) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility PointsVisibility
        {
            get
            {
                if (comboboxMethod.SelectedIndex != 1) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Surface is created before InitializeComponent, so the XAML bindings find it when this
        /// control becomes its own DataContext.
        /// </summary>
        public PlaneShapeUC()
        {
            CreateNewDataContext();
            this.DataContext = this;
            InitializeComponent();
        }

        internal override void CreateNewDataContext()
        {
            Surface = new SurfaceInflow();
        }

        private void buttonStepBack_Click(object sender, RoutedEventArgs e)
        {
            StepInflow(false);
        }

        private void buttonStepForward_Click(object sender, RoutedEventArgs e)
        {
            StepInflow(true);
        }

        /// <summary>
        /// Nudges the surface by NudgeIncrement and reports the change. Does nothing without a
        /// surface.
        /// </summary>
        private void StepInflow(bool forwards)
        {
            if (Surface == null) return;
            else
            {
                Surface.Nudge(forwards, NudgeIncrement.Value);
                ShapeChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Both visibilities are computed from the combobox, so bindings refresh only when they are
        /// re-raised.
        /// </summary>
        private void comboboxMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // update the visibility of the content
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TrianglesVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PointsVisibility");
        }

        /// <summary>
        /// The next rebuild from the pick tools sets the normal afresh, so a manual reversal lasts
        /// only until then.
        /// </summary>
        private void reverseButton_Click(object sender, RoutedEventArgs e)
        {
            Surface.Reverse();
            ShapeChanged?.Invoke(this, null);
        }

        public event EventHandler CenterChanged;
        public event EventHandler ShapeChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// All four pick events funnel into the same full rebuild.
        /// </summary>
        private void MultiPickTool_PointsChanged(object sender, EventArgs e)
        {
            UpdateSurfaceFromPickTool();
        }
        private void MultiPickTool_PickCompleted(object sender, EventArgs e)
        {
            UpdateSurfaceFromPickTool();
        }
        private void SelectTrianglesPick_PickCompleted(object sender, EventArgs e)
        {
            UpdateSurfaceFromPickTool();
        }
        private void EquipmentPickTool_HullUpdated(object sender, EventArgs e)
        {
            UpdateSurfaceFromPickTool();
        }
        private void UpdateSurfaceFromPickTool()
        {
            // always reset the surface if user has picked anything or changed method
            Surface.Surface = new InsightMesh();

            // find patch associated with the picked triangles
            if (TrianglesVisibility == Visibility.Visible)
            {
                // With no selected triangles, the surface stays the empty mesh set above.
                if (pickTool.SelectedTriangles != null && pickTool.SelectedTriangles.Count > 0)
                {
                    // use picked triangles
                    double tol = 0.99; // dot product must be allow for this amount of error
                    // The first triangle's normal is the reference. For unit normals, a dot
                    // product of at least 0.99 allows a difference of about 8.1 degrees.
                    // Opposite-facing normals fail, and only orientation is compared, not the
                    // offset of the plane.
                    Vector3D check = pickTool.SelectedTriangles[0].GetNormal(true);
                    Vector3D normalOther;
                    
                    // check to see if the triangles are in the same plane
                    bool isInSamePlane = true;
                    if(pickTool.SelectedTriangles.Count > 1)
                    {
                        for(int i = 0; i < pickTool.SelectedTriangles.Count; i++)
                        {
                            normalOther = pickTool.SelectedTriangles[i].GetNormal(true);
                            if(Vector3D.Dot(check, normalOther) < tol)
                            {
                                isInSamePlane = false;
                                break;
                            }
                        }
                    }

                    // On a mismatch, the method returns before the centre, normal and ShapeChanged
                    // are updated, leaving the surface as the empty mesh.
                    if (!isInSamePlane)
                    {
                        InsightApp.IssueInfo("The selected triangles must be in the same plane.", "Triangle Selection");
                        return;
                    }
                    
                    // update the surface if the triangles are in the same plane
                    Surface.Surface = new InsightMesh(pickTool.SelectedTriangles);
                }
            }
            // use selected points if points method is used
            else
            {
                // find triangles that are on that plane
                List<InsightTriangle> tempTriangles = new List<InsightTriangle>();

                // Picked points as Eyeshot points. A null point list counts as no points.
                List<Point3D> pickedPoints =
                    (multiPickTool.Points != null ?
                    multiPickTool.Points.Select(p => new Point3D(p.X, p.Y, p.Z)).ToList() :
                    new List<Point3D>());

                if (pickedPoints.Count >= 3)
                {
                    // we need the transform to place points on z = 0 plane for triangulation method
                    Plane trianglePlane = new Plane(pickedPoints[0], pickedPoints[1], pickedPoints[2]);

                    // remove the points that are not on the plane
                    pickedPoints.RemoveAll(pt => Math.Abs(trianglePlane.DistanceTo(pt)) > 0.01);
                    // if valid still (3+ points) then close out if needed and attempt triangulation
                    if (pickedPoints.Count >= 3)
                    {
                        // must have the final point equal to the first point (close out the shape)
                        if (pickedPoints.Last().DistanceTo(pickedPoints.First()) != 0) pickedPoints.Add(pickedPoints[0]);

                        // must be in the xy plane to work
                        try
                        {
                            // ChangeBasis maps the picked plane onto XY, so after the transform
                            // each point's Z can be dropped and the 2D polygon handed to ear
                            // clipping.
                            Transformation tLocalPlaneToXY = new Transformation();
                            tLocalPlaneToXY.ChangeBasis(Plane.XY, trianglePlane);
                            Point3D tempPoint = new Point3D();
                            List<Point2D> tempPoints = new List<Point2D>(pickedPoints.Count);
                            foreach (Point3D p in pickedPoints)
                            {
                                tempPoint = new Point3D(p.X, p.Y, p.Z);
                                tempPoint.TransformBy(tLocalPlaneToXY);
                                tempPoints.Add(new Point2D(tempPoint.X, tempPoint.Y));
                            }

                            // triangulate
                            EarClipping clip = new EarClipping(tempPoints, null, false);
                            Point2D[] localPoints;
                            IndexTriangle[] localTriangles;
                            // The resulting triangles index into the 2D list, which has the same
                            // order as pickedPoints, so they are reused with the original 3D
                            // points when the mesh is built. If triangulation throws,
                            // tempTriangles stays empty and the mesh holds the points alone.
                            clip.Triangulate(out localPoints, out localTriangles);

                            // convert to the insight triangle wrapper
                            tempTriangles = localTriangles.Select(t => new InsightTriangle(t)).ToList();
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                    
                }

                // update the surface with these points/triangles
                Surface.Surface = new InsightMesh(pickedPoints.ToArray(), tempTriangles.ToArray(), null);
            }

            // The centre keeps the unit already on the surface. The normal comes from the mesh's
            // first triangle.
            Surface.Center = new LengthPoint3D(Surface.Surface.GetCentroid(), Surface.Center.Unit);
            Surface.Normal = Surface.Surface.GetFirstNormal(true);

            // If the normal points along the camera's location-to-target vector, the surface is
            // reversed so it faces the viewer.
            Vector3D vector = new Vector3D(AppViewModel.Viewport.Camera.Location, AppViewModel.Viewport.Camera.Target);
            if (Vector3D.Dot(Surface.Normal, vector) > 0) Surface.Reverse();
            ShapeChanged?.Invoke(this, null);
        }

        private void multiPickTool_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void pickTool_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the triangle pick tool, for example by switching to the points method,
            // deactivates it.
            if ((bool)e.NewValue == false) pickTool.Deactivate();
        }

    }
}
