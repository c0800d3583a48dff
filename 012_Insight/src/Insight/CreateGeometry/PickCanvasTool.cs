using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Insight.UserInterface;
using Insight.ViewModels;
using WinPoint = System.Drawing.Point;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// This is a button which can be used to pick "canvas points": points in 3D space which are whereever
    /// the user clicks on an invisible canvas or snaps to a geometry point. Useful for new geometry construction.
    /// If "snap to grid" is true, when this tool picks points on the canvas, they will snap to discrete grid intervals.
    /// If "IncludeGeometryPoints" is true, points will also snap to geometry points. This pick tool can be configured to
    /// do something at different stages of the pick operation, such as PickStarted(), PickCompleted(), PickPreview(), PointRemoved(), and PointAdded().
    /// To hook evenst, you use that syntax: "PickStarted += My_PickStarted".
    /// </summary>
    public class PickCanvasTool : Button, IPickTool
    {
        /// <summary>
        /// Only enforced while IsLimited is true. The check is Points.Count &gt;= PointLimit after
        /// each add, so a limit of 2 ends the pick on the second click, and a limit of 0 or less
        /// ends it on the first.
        /// </summary>
        internal static readonly DependencyProperty PointLimitProperty =
            DependencyProperty.Register("PointLimit", typeof(int), typeof(PickCanvasTool));
        public int PointLimit
        {
            get { return (int)GetValue(PointLimitProperty); }
            set { SetValue(PointLimitProperty, value); }
        }
        
        internal static readonly DependencyProperty IsLimitedProperty =
            DependencyProperty.Register("IsLimited", typeof(bool), typeof(PickCanvasTool));
        /// <summary>
        /// If a limit is on, this needs to be set appropriately (true = limit exists).
        /// </summary>
        public bool IsLimited
        {
            get { return (bool)GetValue(IsLimitedProperty); }
            set { SetValue(IsLimitedProperty, value); }
        }

        private bool pickSuspended;
        /// <summary>
        /// While suspended, the viewport gets back the action mode it had before the pick, and
        /// mouse clicks and moves are ignored. Resuming sets the action mode back to None so clicks
        /// place points again.
        /// </summary>
        public bool PickSuspended
        {
            get { return pickSuspended; }
            set
            {
                pickSuspended = value;                
                AppViewModel.Viewport.ActionMode = pickSuspended ? prePickActionType : actionType.None;
                AppViewModel.InvalidateViewport();
            }
        }

        /// <summary>
        /// When picking points, this is will represent the first input. Useful for uniform line segments or vectors.
        /// </summary>
        internal static readonly DependencyProperty StartPointProperty =
            DependencyProperty.Register("StartPoint", typeof(CanvasPoint3D), typeof(PickCanvasTool));
        internal CanvasPoint3D StartPoint
        {
            get { return (CanvasPoint3D)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        /// <summary>
        /// This will usually be set to the immediately preceding picked point.
        /// </summary>
        internal static readonly DependencyProperty EndPointProperty =
            DependencyProperty.Register("EndPoint", typeof(CanvasPoint3D), typeof(PickCanvasTool));
        internal CanvasPoint3D EndPoint
        {
            get { return (CanvasPoint3D)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        /// <summary>
        /// When picking points, this is can be used to help with vectors, to get the distance (in world units) between start and end.
        /// </summary>
        internal static readonly DependencyProperty StartEndDistanceProperty =
            DependencyProperty.Register("StartEndDistance", typeof(double), typeof(PickCanvasTool));
        internal double StartEndDistance
        {
            get { return (double)GetValue(StartEndDistanceProperty); }
            set { SetValue(StartEndDistanceProperty, value); }
        }

        /// <summary>
        /// A collection of points as they are "laid" over top of the UCS plane. Elements are appended to this list one at a time.
        /// </summary>
        internal static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(ObservableCollection<CanvasPoint3D>), typeof(PickCanvasTool), new FrameworkPropertyMetadata(null, OnPointsChanged));
        /// <summary>
        /// A collection of points as they are "laid" over top of the UCS plane. Elements are appended to this list one at a time.
        /// </summary>
        public ObservableCollection<CanvasPoint3D> Points
        {
            get { return (ObservableCollection<CanvasPoint3D>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        internal static readonly DependencyProperty SnapToGridProperty =
            DependencyProperty.Register("SnapToGrid", typeof(bool), typeof(PickCanvasTool));
        /// <summary>
        /// If true, points will snap to the current "grid" as opposed to being placed where the user clicks down.
        /// </summary>
        public bool SnapToGrid
        {
            get { return (bool)GetValue(SnapToGridProperty); }
            set { SetValue(SnapToGridProperty, value); }
        }

        internal static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(LengthUnit), typeof(PickCanvasTool));
        /// <summary>
        /// Used to specify what unit pick points should be recorded in.
        /// </summary>
        internal LengthUnit Unit
        {
            get { return (LengthUnit)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        internal static readonly DependencyProperty InstructionsProperty =
            DependencyProperty.Register("Instructions", typeof(string), typeof(PickCanvasTool));
        /// <summary>
        /// If you don't want to use the default "pick-based" instructions, use this to provide a string describing expected action.
        /// </summary>
        public string Instructions
        {
            get { return (string)GetValue(InstructionsProperty); }
            set { SetValue(InstructionsProperty, value); }
        }

        /// <summary>
        /// This tool always reports itself as snappable.
        /// </summary>
        public bool IsSnappable => true;

        internal static readonly DependencyProperty CanLoopProperty =
            DependencyProperty.Register("CanLoop", typeof(bool), typeof(PickCanvasTool));
        /// <summary>
        /// If there are more than two points, this can close the loop (connect first and last).
        /// </summary>
        public bool CanLoop
        {
            get { return (bool)GetValue(CanLoopProperty); }
            set { SetValue(CanLoopProperty, value); }
        }

        internal static readonly DependencyProperty IncludeGeometryPointsProperty =
            DependencyProperty.Register("IncludeGeometryPoints", typeof(bool), typeof(PickCanvasTool));
        /// <summary>
        /// If "snap to grid" is true, when this tool picks points on the canvas, they will snap to discrete grid intervals.
        /// If "IncludeGeometryPoints" is true, points will also snap to geometry points. Whichever is closer of a grid point or a geometry point is used.
        /// </summary>
        internal bool IncludeGeometryPoints
        {
            get { return (bool)GetValue(IncludeGeometryPointsProperty); }
            set { SetValue(IncludeGeometryPointsProperty, value); }
        }

        internal static readonly DependencyProperty DisplaySystemProperty =
            DependencyProperty.Register("DisplaySystem", typeof(SystemType), typeof(PickCanvasTool));
        internal SystemType DisplaySystem
        {
            get { return (SystemType)GetValue(DisplaySystemProperty); }
            set { SetValue(DisplaySystemProperty, value); }
        }

        /// <summary>
        /// Always false, and assignments are ignored. This tool never snaps to an axis.
        /// </summary>
        public bool SnapToAxis { get { return false; } set { } }

        /// <summary>
        /// Always false, and assignments are ignored. This tool never shows a delta.
        /// </summary>
        public bool ShowDelta { get { return false; } set { } }

        /// <summary>
        /// This is set to true when the multipick process is cancelled (e.g. by pressing ESC).
        /// </summary>
        internal bool Cancelled { get; set; }

        /// <summary>
        /// When a new point is added, this event is raised.
        /// </summary>
        internal event EventHandler PointAdded;
        /// <summary>
        /// When a new point is removed, this event is raised.
        /// </summary>
        internal event EventHandler PointRemoved;
        /// <summary>
        /// When the pick operation starts, this event is raised.
        /// </summary>
        internal event EventHandler PickStarted;
        /// <summary>
        /// If the user completes the pick operation, this event is raised.
        /// </summary>
        internal event EventHandler PickCompleted;
        /// <summary>
        /// When the preview point under the mouse changes, this event is raised.
        /// </summary>
        internal event EventHandler<PointEventArgs> PickPreview;

        private Point3D previewPoint;
        private Point3D currentPoint;
        private actionType prePickActionType;

        private Point3D canvasPoint;
        private Point3D geometryPoint;
        private double canvasDistance;
        private double geometryDistance;

        private Canvas activeCanvas => Project.Current.GeometryProject.ActiveCanvas;
        private Grid activeGrid => Project.Current.GeometryProject.ActiveGrid;
        /// <summary>
        /// Intentionally empty. It only gives OnPointsChanged a handler to move between
        /// collections.
        /// </summary>
        private static void PointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        public PickCanvasTool()
        {
            // The dependency property's default is false, so grid snapping is switched on here
            // instead.
            SnapToGrid = true;
        }

        protected override void OnClick()
        {
            Activate();
            base.OnClick();
        }

        private void Activate()
        {
            // Other pick tools are reset first so only this tool's handlers react to viewport
            // input.
            AppViewModel.Viewport.ResetAllPickTools();
            if (IncludeGeometryPoints)
                Project.Current.ShowVertices();

            // Initialize point collections
            Points = new ObservableCollection<CanvasPoint3D>();
            // An existing StartPoint is kept across activations, while EndPoint is always reset.
            if (StartPoint == null) StartPoint = new CanvasPoint3D();
            EndPoint = new CanvasPoint3D();
            Cancelled = false;
            pickSuspended = false;

            // Set tool references
            AppViewModel.Viewport.SetPickHighlight(false);
            AppViewModel.Viewport.CanvasPickTool = this;
            AppViewModel.Viewport.PickTool = this;
            AppViewModel.Viewport.SetPickHighlight();

            // Subscribe to events
            AppViewModel.Viewport.MouseDown += pickCanvasToolMouseDown;
            // Keys are handled on KeyUp of the main window, so holding a key toggles or rewinds
            // only once, on release.
            System.Windows.Application.Current.MainWindow.KeyUp += multiPickKeyDown;
            AppViewModel.Viewport.MouseMove += pickCanvasToolMouseMove;

            // Disable default action mode behavior
            prePickActionType = AppViewModel.Viewport.ActionMode;
            AppViewModel.Viewport.ActionMode = actionType.None;
            PickStarted?.Invoke(this, EventArgs.Empty);
            AppViewModel.InvalidateViewport();
        }

        public void Deactivate(bool unCheck = true)
        {
            // Handlers are removed before PickCompleted is raised, so completion handlers see no
            // further mouse or key input from this tool.
            UnsubscribeAll();
            AppViewModel.Viewport.ActionMode = prePickActionType;
            AppViewModel.Viewport.CanvasPickTool = null;
            AppViewModel.Viewport.PickTool = null;
            // Raised on cancel as well as on completion. Handlers should check Cancelled to tell
            // them apart.
            PickCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void pickCanvasToolMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!pickSuspended)
            {
                previewPoint = closestOfCanvasAndGeometry(e);
                HighlightPreviewPoint();
                PickPreview?.Invoke(this, new PointEventArgs(previewPoint));
                AppViewModel.InvalidateViewport();
            }
        }

        internal void pickCanvasToolMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!pickSuspended)
            {
                // Only the left button places a point. Other buttons pass through to the viewport.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    currentPoint = closestOfCanvasAndGeometry(e);
                    AddPoint(currentPoint);
                }
            }
        }

        /// <summary>
        /// Returns the raw plane hit when grid snapping is off. Geometry points are considered only
        /// when grid snapping is on. The result is null when the mouse ray misses the canvas plane.
        /// </summary>
        private Point3D closestOfCanvasAndGeometry(System.Windows.Forms.MouseEventArgs e)
        {
            WinPoint mousePoint = e.Location;
            AppViewModel.Viewport.ScreenToWorld(mousePoint, activeCanvas.Plane, out canvasPoint);
            if (SnapToGrid == false || canvasPoint == null)
                return canvasPoint;

            canvasPoint = SnapPointToGrid(canvasPoint);

            if (!IncludeGeometryPoints)
                return canvasPoint;

            Point3D p = AppViewModel.Viewport.WorldToScreen(canvasPoint);
            // The comparison uses squared screen-pixel distances from the mouse, so grid and
            // vertex candidates are judged by how close they look on screen, not by their distance
            // in world space.
            canvasDistance = Utilities.Squared(mousePoint.X - p.X) + Utilities.Squared(mousePoint.Y - p.Y);

            AppViewModel.Viewport.FindClosestVertex(mousePoint, 100, typeof(devDept.Eyeshot.Entities.Point), out geometryPoint);

            if (geometryPoint == null)
                return canvasPoint;

            Point3D p1 = AppViewModel.Viewport.WorldToScreen(geometryPoint);
            geometryDistance = Utilities.Squared(mousePoint.X - p1.X) + Utilities.Squared(mousePoint.Y - p1.Y);

            // On a tie the grid point wins. A vertex is used only when it is strictly closer on
            // screen.
            if (geometryDistance >= canvasDistance)
                return canvasPoint;

            return geometryPoint;
        }

        internal void AddPoint(Point3D p)
        {
            // A null point, such as a miss of the canvas plane, is ignored, so nothing is added
            // and no event is raised.
            if (p == null) return;
            CanvasPoint3D P = new CanvasPoint3D(p, Unit) { UseGlobal = DisplaySystem == SystemType.Global };
            // The first point added becomes StartPoint, so StartEndDistance is 0 until a second
            // point exists.
            if (Points.Count == 0) StartPoint = P;
            EndPoint = P;
            Points.Add(P);
            StartEndDistance = Point3D.Distance(StartPoint, EndPoint);
            // PointAdded fires before the limit check, so handlers see the final point before
            // PickCompleted is raised.
            PointAdded?.Invoke(this, EventArgs.Empty);
            if (IsLimited && Points.Count >= PointLimit)
                Deactivate();
        }

        private void ClosePoints()
        {
            // Closing needs at least two points. A copy of the first point is appended only if the
            // last point differs from it in some coordinate, by exact comparison, so an already
            // closed loop gets no duplicate.
            if (Points != null && Points.Count > 1)
            {
                int last = Points.Count - 1;
                if (Points[last].X != Points[0].X || Points[last].Y != Points[0].Y || Points[last].Z != Points[0].Z)
                {
                    AddPoint(new CanvasPoint3D(Points[0], true));
                    // AddPoint has already ended the pick when the limit is reached.
                    if (IsLimited && Points.Count >= PointLimit) return;
                }
            }
            Deactivate();
        }

        private Point3D SnapPointToGrid(Point3D p)
        {
            // Coordinates are rounded to multiples of the minor spacing in canvas space. With
            // spacing 0.5, canvas X 1.3 becomes 1.5. Math.Round rounds halves to even, so 1.25
            // (2.5 steps) becomes 1.0. The spacing must be non-zero.
            double minor = activeGrid.MinorGridSpacing.Value;
            Point3D p1 = Canvas.ChangeBasisToCanvas(p, activeCanvas.Plane);
            // Only canvas X and Y are carried into the rebuilt point, so the snapped point lies on
            // the canvas plane.
            return Canvas.ChangeBasisToGlobal(new Point3D(Math.Round(p1.X / minor) * minor, Math.Round(p1.Y / minor) * minor), activeCanvas.Plane);
        }

        private void HighlightPreviewPoint()
        {
            if (previewPoint == null) return;
            // The highlight object is created once and then updated in place. SetCanvasPoints runs
            // after X, Y, Z, Unit and Canvas are all set.
            if (AppViewModel.Viewport.HighlightPoint == null)
                AppViewModel.Viewport.HighlightPoint = new CanvasPoint3D(previewPoint, Unit);
            else
            {
                AppViewModel.Viewport.HighlightPoint.X = previewPoint.X;
                AppViewModel.Viewport.HighlightPoint.Y = previewPoint.Y;
                AppViewModel.Viewport.HighlightPoint.Z = previewPoint.Z;
                AppViewModel.Viewport.HighlightPoint.Unit = Unit;
                AppViewModel.Viewport.HighlightPoint.Canvas = activeCanvas;
                AppViewModel.Viewport.HighlightPoint.SetCanvasPoints();
            }
            AppViewModel.Viewport.HighlightPoint.UseGlobal = DisplaySystem == SystemType.Global;
            AppViewModel.InvalidateViewport();
        }
        
        private void multiPickKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Cancelled is set before Deactivate so PickCompleted handlers can see that the
                // pick was aborted.
                Cancelled = true;
                Deactivate();
            }
            else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                PickSuspended = !PickSuspended;
            }
            else if (e.Key == Key.C)
            {
                ClosePoints();
            }
            else if (e.Key == Key.G)
            {
                SnapToGrid = !SnapToGrid;
            }
            else if (e.Key == Key.U)
                RewindOne();

            AppViewModel.InvalidateViewport();
        }

        private void RewindOne()
        {
            // The first point is never removed, so StartPoint stays valid. With one point, undo
            // does nothing.
            if (Points.Count > 1)
            {
                Points.RemoveAt(Points.Count - 1);
                EndPoint = Points[Points.Count - 1];
                StartEndDistance = Point3D.Distance(StartPoint, EndPoint);
                PointRemoved?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UnsubscribeAll()
        {
            if (IncludeGeometryPoints)
                AppViewModel.Viewport.ClearAllVertices();
            AppViewModel.Viewport.SetPickHighlight(false);
            AppViewModel.Viewport.MouseDown -= pickCanvasToolMouseDown;
            System.Windows.Application.Current.MainWindow.KeyUp -= multiPickKeyDown;
            AppViewModel.Viewport.MouseMove -= pickCanvasToolMouseMove;
        }

        private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler is moved from the old collection to the new one, so a replaced
            // collection stays unsubscribed.
            if (e.OldValue != null)
                ((ObservableCollection<CanvasPoint3D>)e.OldValue).CollectionChanged -= PointsCollectionChanged;
            if (e.NewValue != null)
                ((ObservableCollection<CanvasPoint3D>)e.NewValue).CollectionChanged += PointsCollectionChanged;
        }
    }

    internal class PointEventArgs : EventArgs
    {
        internal Point3D Point { get; set; }
        internal PointEventArgs(Point3D p) { Point = p; }
    }
}
