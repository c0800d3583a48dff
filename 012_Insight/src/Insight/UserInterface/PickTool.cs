/*
 * Turns a WPF toggle button into a point-picking mode for the Eyeshot viewport. A click calls
 * Activate, which attaches mouse, key, focus and project-close handlers, saves the viewport's
 * action mode and registers the tool as the viewport's pick tool. Deactivate undoes all of that.
 * Mouse moves hand a PickMouseEventArgs to an EyeshotPickWorker for previews, and left clicks call
 * GetPickPoint directly. GetPickPoint casts a ray from the near to the far plane and tries, in a
 * fixed priority order, project pick points, mesh vertices, axis snap, edges, surfaces and the
 * ground plane. The ray fields and filtered triangle lists are shared by all of those stages, so
 * SetViewingPointsAndVectors and SetSelectableTriangles must run first on every pick. Accepted
 * points are rounded and appended to Points, and StartPoint, EndPoint and StartEndDistance are
 * updated from them.
 */
namespace Insight.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using DPoint = devDept.Geometry.Point3D;
    using DVector = devDept.Geometry.Vector3D;
    using DPlane = devDept.Geometry.Plane;
    using DGeometry = devDept.Geometry;
    using LPoint = Maths.LengthPoint3D;
    using LVector = Maths.LengthVector3D;
    using DEntity = devDept.Eyeshot.Entities;
    using System.Windows.Forms.Integration;
    using Insight.Common;
    using ViewModels;
    using Geometry;
    using Maths;

    public class PickTool : ToggleButton, IPickTool
    {
        #region Events

        /// <summary>
        /// Raised by AddPoint after a point is appended, before PointsChanged.
        /// </summary>
        public event EventHandler PointAdded;
        /// <summary>
        /// Raised by RemoveLastPoint after the undo, even when the collection was already empty.
        /// </summary>
        public event EventHandler PointRemoved;
        /// <summary>
        /// Raised after every add or remove, so one handler can follow both.
        /// </summary>
        public event EventHandler PointsChanged;

        /// <summary>
        /// Raised at the end of Activate, once handlers are attached and the action mode is
        /// switched off.
        /// </summary>
        public event EventHandler PickStarted;
        /// <summary>
        /// Raised by every call to Deactivate, whatever ended the pick: limit reached, key, focus
        /// loss or project close.
        /// </summary>
        public event EventHandler PickCompleted;

        /// <summary>
        /// Carries previewPoint, which may be null when nothing under the cursor could be picked.
        /// </summary>
        public event EventHandler<PointEventArgs> PickPreview;
        #endregion

        #region Fields
        /// <summary>
        /// While true, mouse moves and clicks are ignored. Activate writes the field directly, so
        /// the setter's action-mode change does not run during setup.
        /// </summary>
        protected bool pickSuspended;

        /// <summary>
        /// Pick radius in pixels, squared: 100 means a screen point counts only within 10 pixels of
        /// the cursor.
        /// </summary>
        private double rangeSquared = 100.0;

        private EyeshotPickWorker eyeshotWorker = new EyeshotPickWorker();

        /// <summary>
        /// Result of the latest left click. Its coordinates are rounded in place before being
        /// stored as a LengthPoint3D.
        /// </summary>
        private devDept.Geometry.Point3D currentPoint;

        /// <summary>
        /// Latest preview result. UpdatePreviewPointActions and HighlightPreviewPoint read it.
        /// </summary>
        internal devDept.Geometry.Point3D previewPoint;

        /// <summary>
        /// Last non-null preview. A click whose own pick finds nothing falls back to it, and it is
        /// cleared after every click.
        /// </summary>
        private devDept.Geometry.Point3D lastGoodPoint;

        /// <summary>
        /// Project-level pick points fetched once per activation. GetPickPoint checks them before
        /// any geometry, so they win over vertices, edges and surfaces.
        /// </summary>
        private List<devDept.Geometry.Point3D> preCheckPoints;

        /// <summary>
        /// Viewport action mode captured by Activate. Deactivate restores it, and so does
        /// suspending the pick, which lets the user navigate the view.
        /// </summary>
        protected devDept.Eyeshot.actionType prePickActionType;

        /// <summary>
        /// Filtered from the same ray traversal as the list below. This copy can also drop
        /// transparent meshes, so clicks go through them to surfaces behind.
        /// </summary>
        protected List<Insight.Maths.InsightTriangle> selectableTrianglesSurfaces;
        /// <summary>
        /// Keeps transparent meshes, so their vertices and edges stay snappable. Only hidden meshes
        /// and layers are removed from this list.
        /// </summary>
        protected List<Insight.Maths.InsightTriangle> selectableTrianglesPointsAndEdges;

        /// <summary>
        /// Set on each GetPickPoint call. Only the mouse-down path passes true, so previews never
        /// overwrite PickedEntity.
        /// </summary>
        protected bool recordPickedEntity;

        /// <summary>
        /// Ray start at screen depth 0. It is mutated in place on each pick, but replaced when a
        /// clip plane cuts the ray.
        /// </summary>
        protected DPoint pointOnNearPlane = new DPoint();

        /// <summary>
        /// Ray end at screen depth 1.
        /// </summary>
        protected DPoint pointOnFarPlane = new DPoint();

        /// <summary>
        /// Far point minus near point, not normalised. A ray parameter of 0 is the near plane and 1
        /// is the far plane.
        /// </summary>
        protected DVector forwardViewingVector = new DVector();

        /// <summary>
        /// Copy of InfiniteXYPlaneHeight taken on each mouse move. The parameterless XY-plane
        /// intersection reads this copy.
        /// </summary>
        private double infiniteXYPlaneHeight;

        /// <summary>
        /// Backing field. The property setter also pushes the value to the viewport.
        /// </summary>
        private bool isSnappedToPoint;

        private bool pickOverride;

        /// <summary>
        /// Backing field mirrored to the viewport's SnappedToAxis by the property setter.
        /// </summary>
        private bool isSnappedToAxis;

        #region Multiple PickTools

        #region Events
        #endregion

        #region Dependency Properties

        internal static readonly DependencyProperty PointLimitProperty = DependencyProperty.Register("PointLimit", typeof(int), typeof(PickTool));
        internal static readonly DependencyProperty IsLimitedProperty = DependencyProperty.Register("IsLimited", typeof(bool), typeof(PickTool));
        internal static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(LPoint), typeof(PickTool));
        internal static readonly DependencyProperty EndPointProperty = DependencyProperty.Register("EndPoint", typeof(LPoint), typeof(PickTool));
        /// <summary>
        /// The change callback moves the collection-changed handler whenever a new collection is
        /// assigned, as Activate does on every start.
        /// </summary>
        internal static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(ObservableCollection<LPoint>), typeof(PickTool), new FrameworkPropertyMetadata(null, OnPointsChanged));
        internal static readonly DependencyProperty StartEndDistanceProperty = DependencyProperty.Register("StartEndDistance", typeof(double), typeof(PickTool));
        internal static readonly DependencyProperty ShowDeltaProperty = DependencyProperty.Register("ShowDelta", typeof(bool), typeof(PickTool));
        internal static readonly DependencyProperty SnapToGridProperty = DependencyProperty.Register("SnapToGrid", typeof(bool), typeof(PickTool));
        /// <summary>
        /// Axis snapping is on unless it is turned off, for example with the A key.
        /// </summary>
        internal static readonly DependencyProperty SnapToAxisProperty = DependencyProperty.Register("SnapToAxis", typeof(bool), typeof(PickTool), new PropertyMetadata(true));
        /// <summary>
        /// Display unit used for rounding clicks and for the LengthPoint3D values. Activate
        /// overwrites it with the project's default length unit.
        /// </summary>
        internal static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(Common.Units.LengthUnit), typeof(PickTool), new PropertyMetadata(Common.Units.LengthUnit.meters));
        internal static readonly DependencyProperty InstructionsProperty = DependencyProperty.Register("Instructions", typeof(string), typeof(PickTool));
        internal static readonly DependencyProperty CanLoopProperty = DependencyProperty.Register("CanLoop", typeof(bool), typeof(PickTool));
        internal static readonly DependencyProperty InfiniteXYPlaneHeightProperty = DependencyProperty.Register("InfiniteXYPlaneHeight", typeof(double), typeof(PickTool));
        internal static readonly DependencyProperty DrawConnectorLinesProperty = DependencyProperty.Register("DrawConnectorLines", typeof(bool), typeof(PickTool));
        internal static readonly DependencyProperty LineWidthProperty = DependencyProperty.Register("LineWidth", typeof(float), typeof(PickTool), new PropertyMetadata(1f));
        /// <summary>
        /// This default brush instance is shared by every PickTool that does not set its own
        /// colour.
        /// </summary>
        internal static readonly DependencyProperty LineColorProperty = DependencyProperty.Register("LineColor", typeof(SolidColorBrush), typeof(PickTool), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        #endregion

        private static void PointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var _ = e.Action;
        }

        #region Properties

        /// <summary>
        /// The setter does more than store the flag. Suspending restores the pre-pick action mode
        /// so the mouse drives the view again, and resuming sets the mode to None so clicks reach
        /// the picker. Ctrl toggles this.
        /// </summary>
        public bool PickSuspended
        {
            get
            {
                return pickSuspended;
            }
            set
            {
                this.pickSuspended = value;
                AppViewModel.Viewport.ActionMode = pickSuspended ? prePickActionType : devDept.Eyeshot.actionType.None;
                AppViewModel.InvalidateViewport();
            }
        }

        public int PointLimit
        {
            get { return (int)GetValue(PointLimitProperty); }
            set { SetValue(PointLimitProperty, value); }
        }

        public bool DrawConnectorLines
        {
            get { return (bool)GetValue(DrawConnectorLinesProperty); }
            set { SetValue(DrawConnectorLinesProperty, value); }
        }

        public bool IsLimited
        {
            get { return (bool)GetValue(IsLimitedProperty); }
            set { SetValue(IsLimitedProperty, value); }
        }

        public LPoint StartPoint
        {
            get { return (LPoint)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        public LPoint EndPoint
        {
            get { return (LPoint)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        public double StartEndDistance
        {
            get { return (double)GetValue(StartEndDistanceProperty); }
            set { SetValue(StartEndDistanceProperty, value); }
        }

        /// <summary>
        /// True once at least one point has been collected. It is false when Points is null.
        /// </summary>
        public bool StartPointConfirmed
        {
            get { return Points != null && Points.Count > 0; }
        }

        public ObservableCollection<LPoint> Points
        {
            get { return (ObservableCollection<LPoint>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        /// <summary>
        /// Detaches the handler from the old collection and attaches it to the new one, so a
        /// replaced collection keeps no handler from this tool.
        /// </summary>
        private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                ((ObservableCollection<LPoint>)e.OldValue).CollectionChanged -= PointsCollectionChanged;
            }
            if (e.NewValue != null)
            {
                ((ObservableCollection<LPoint>)e.NewValue).CollectionChanged += PointsCollectionChanged;
            }
        }

        public float LineWidth
        {
            get { return (float)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        public SolidColorBrush LineColor
        {
            get { return (SolidColorBrush)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        public bool SnapToGrid
        {
            get { return (bool)GetValue(SnapToGridProperty); }
            set { SetValue(SnapToGridProperty, value); }
        }

        public bool SnapToAxis
        {
            get { return (bool)GetValue(SnapToAxisProperty); }
            set { SetValue(SnapToAxisProperty, value); }
        }

        public bool ShowDelta
        {
            get { return (bool)GetValue(ShowDeltaProperty); }
            set { SetValue(ShowDeltaProperty, value); }
        }

        public Common.Units.LengthUnit Unit
        {
            get { return (Common.Units.LengthUnit)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public string Instructions
        {
            get { return (string)GetValue(InstructionsProperty); }
            set { SetValue(InstructionsProperty, value); }
        }

        /// <summary>
        /// Always false for this class.
        /// </summary>
        public bool IsSnappable
        {
            get { return false; }
        }

        public bool CanLoop
        {
            get { return (bool)GetValue(CanLoopProperty); }
            set { SetValue(CanLoopProperty, value); }
        }

        public double InfiniteXYPlaneHeight
        {
            get { return (double)GetValue(InfiniteXYPlaneHeightProperty); }
            set { SetValue(InfiniteXYPlaneHeightProperty, value); }
        }

        /// <summary>
        /// Setting this also updates the viewport's SnappedToPoint, which keeps the viewport's snap
        /// display in step with the last pick.
        /// </summary>
        internal bool IsSnappedToPoint
        {
            get { return isSnappedToPoint; }
            set
            {
                isSnappedToPoint = value;
                AppViewModel.Viewport.SnappedToPoint = value;
            }
        }

        internal bool IsSnappedToAxis
        {
            get { return isSnappedToAxis; }
            set
            {
                isSnappedToAxis = value;
                AppViewModel.Viewport.SnappedToAxis = value;
            }
        }

        #endregion Properties

        #endregion

        #region Constructors

        /// <summary>
        /// The worker keeps a reference back to this tool so its background pick can call into it.
        /// </summary>
        public PickTool()
        {
            eyeshotWorker.PickTool = this;
        }

        #endregion
        #endregion
        #region Private Methods

        /// <summary>
        /// Activation runs before the base class toggles IsChecked.
        /// </summary>
        protected override void OnClick()
        {
            this.Activate();
            base.OnClick();
        }

        /// <summary>
        /// Lets derived tools toggle the button without going through Activate.
        /// </summary>
        protected void BaseOnClick()
        {
            base.OnClick();
        }

        /// <summary>
        /// Starts a pick session. Order matters: other pick tools are reset before this one
        /// registers on the viewport, and handlers are attached before the action mode is saved and
        /// set to None. The saved mode is what Deactivate and suspension restore. Each call builds
        /// a new Points collection, so earlier results are not kept.
        /// </summary>
        internal virtual void Activate()
        {
            PickedEntity = null;
            // Fetched once, so pick points added to the project during a session are not seen
            // until the next activation.
            preCheckPoints = Project.Current.GetPickPoints();

            Points = new ObservableCollection<Insight.Maths.LengthPoint3D>();
            StartPoint = new Maths.LengthPoint3D();
            EndPoint = new Maths.LengthPoint3D();
            currentPoint = new Maths.LengthPoint3D();

            AppViewModel.Viewport.SetPickHighlight(false, false);
            AppViewModel.Viewport.ResetAllPickTools();

            Unit = Project.Current.ProjectSettings.DefaultLengthUnit;
            AppViewModel.Viewport.PickTool = this;
            // Held true while handlers are attached and cleared at the end of setup.
            pickSuspended = true;

            AppViewModel.Viewport.SetPickHighlight(true, false);

            AppViewModel.Viewport.MouseDown += pickToolMouseDown;
            Application.Current.MainWindow.KeyUp += multiPickKeyDown;
            AppViewModel.Viewport.MouseMove += pickToolMouseMove;
            AppViewModel.Viewport.LostFocus += EyeshotWindow_LostFocus;

            prePickActionType = AppViewModel.Viewport.ActionMode;
            AppViewModel.Viewport.ActionMode = devDept.Eyeshot.actionType.None;
            pickSuspended = false;

            AppViewModel.CurrentBase.ProjectClosed += Current_ProjectClosed;

            PickStarted?.Invoke(this, new EventArgs());
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// A closing project ends the pick. UnsubscribeAll inside Deactivate already removes this
        /// handler, and the second removal here does nothing.
        /// </summary>
        private void Current_ProjectClosed(object sender, EventArgs e)
        {
            PickedEntity = null;
            Deactivate();
            AppViewModel.CurrentBase.ProjectClosed -= new EventHandler(Current_ProjectClosed);
        }

        /// <summary>
        /// Losing viewport focus ends the session completely and unchecks the button.
        /// </summary>
        private void EyeshotWindow_LostFocus(object sender, EventArgs e)
        {
            Deactivate();
        }

        /// <summary>
        /// Pass false to end the pick while leaving the button checked. Handlers are removed first,
        /// so no further event reaches the tool while the viewport is being restored.
        /// </summary>
        public virtual void Deactivate(bool unCheck = true)
        {
            UnsubscribeAll();
            AppViewModel.Viewport.ActionMode = prePickActionType;
            AppViewModel.Viewport.SnappedToPoint = false;
            AppViewModel.Viewport.SnappedToAxis = false;
            AppViewModel.Viewport.PickTool = null;
            PickCompleted?.Invoke(this, new EventArgs());

            if (unCheck)
            {
                IsChecked = false;
            }

            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Starts a background pick only when the worker is idle. Moves that arrive while it is
        /// busy are dropped rather than queued. SnapAnchor is captured at the moment of the move.
        /// </summary>
        private void pickToolMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!pickSuspended)
            {
                // Copied here, on the event's thread, before the worker starts.
                infiniteXYPlaneHeight = InfiniteXYPlaneHeight;

                if (!eyeshotWorker.IsBusy)
                    eyeshotWorker.RunWorkerAsync(new PickMouseEventArgs(e, this.SnapAnchor));
            }
        }

        /// <summary>
        /// Picks synchronously with recording on, so PickedEntity reflects what was clicked. If the
        /// pick finds nothing, the last preview is used instead.
        /// </summary>
        internal virtual void pickToolMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!PickSuspended && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                currentPoint = GetPickPoint(new PickMouseEventArgs(e, this.SnapAnchor), true);
                if (currentPoint == null && lastGoodPoint != null)
                    currentPoint = lastGoodPoint;
                lastGoodPoint = null; //can't rely on it next click
                if (currentPoint != null)
                {
                    //round to 2 decimal places
                    var roundToDecimals = 2;
                    // Rounds in the display unit, not the stored one. A coordinate that shows as
                    // 12.3456 is stored as the standard value of 12.35, so saved points match what
                    // the user sees.
                    currentPoint.X = Common.Units.Units.ConvertToStandard(Math.Round(Common.Units.Units.ConvertFromStandard(currentPoint.X, Unit), roundToDecimals), Unit);
                    currentPoint.Y = Common.Units.Units.ConvertToStandard(Math.Round(Common.Units.Units.ConvertFromStandard(currentPoint.Y, Unit), roundToDecimals), Unit);
                    currentPoint.Z = Common.Units.Units.ConvertToStandard(Math.Round(Common.Units.Units.ConvertFromStandard(currentPoint.Z, Unit), roundToDecimals), Unit);
                    AddPoint(currentPoint);
                }
            }
        }

        /// <summary>
        /// Unprojects the cursor at depth 0, the near plane. Y is flipped with Height minus Y
        /// because mouse coordinates start at the top edge.
        /// </summary>
        internal devDept.Geometry.Point3D ProjectMouseIntoModel(System.Windows.Forms.MouseEventArgs e)
        {
            double x, y, z;
            AppViewModel.Viewport.Viewports[0].UnProject(AppViewModel.Viewport.Height, e.Location.X, AppViewModel.Viewport.Height - e.Location.Y, 0, out x, out y, out z);
            return new devDept.Geometry.Point3D(x, y, z);
        }

        /// <summary>
        /// Returns the vector from the viewing point to the world point under the cursor. If
        /// ScreenToWorld gives null, a point at depth 10 is unprojected and mirrored through the
        /// viewing point, so the result becomes the viewing point minus that depth-10 point.
        /// </summary>
        internal devDept.Geometry.Vector3D GetMouseToPoint3DVector(System.Windows.Forms.MouseEventArgs e, devDept.Geometry.Point3D viewingPoint = null)
        {
            if (viewingPoint == null)
                viewingPoint = this.ProjectMouseIntoModel(e);

            double x, y, z;
            DPoint backPoint = AppViewModel.Viewport.Viewports[0].ScreenToWorld(e.Location);
            if (backPoint == null)
            {
                AppViewModel.Viewport.Viewports[0].UnProject(AppViewModel.Viewport.Height, e.Location.X, AppViewModel.Viewport.Height - e.Location.Y, 10, out x, out y, out z);
                backPoint = new devDept.Geometry.Point3D(x, y, z);
                backPoint = viewingPoint - DVector.Subtract(backPoint, viewingPoint);
            }
            if (backPoint == null || viewingPoint == null) return null;
            return DVector.Subtract(backPoint, viewingPoint);
        }

        /// <summary>
        /// Tries each source in priority order and returns the first hit: project pick points, mesh
        /// vertices, axis snap, edges, surfaces or meshes, then the XY ground plane. It returns
        /// null if all fail. When PickOverride is set, the tool's own CanPick flags replace the
        /// viewport's toggles for the vertex, edge and surface stages.
        /// </summary>
        internal virtual DGeometry.Point3D GetPickPoint(PickMouseEventArgs e, bool recordPicked = false)
        {
            recordPickedEntity = recordPicked;
            // Must run first, because every later stage reads the ray and the triangle lists built
            // here.
            SetViewingPointsAndVectors(e.MouseArgs);
            SetSelectableTriangles();

            IsSnappedToPoint = false;
            DGeometry.Point3D nearestPoint;

            GetNearestPointToMouse(preCheckPoints, e.MouseArgs, out nearestPoint);
            if (nearestPoint != null)
            {
                if (recordPickedEntity)
                    PickedEntity = nearestPoint;
                IsSnappedToPoint = true;
                return nearestPoint;
            }

            if (PickOverride ? CanPickPoints : (AppViewModel.Viewport.PickToolSelectPoints))
            {
                nearestPoint = GetNearestPoint(e.MouseArgs);
                if (nearestPoint != null)
                {
                    return nearestPoint;
                }
            }

            IsSnappedToAxis = false;

            // Axis snap needs an anchor, the last collected point. Each candidate intersects the
            // ray with a plane through the anchor, then moves the hit onto an axis line through
            // the anchor. It snaps if that move is under 15 screen pixels.
            if (e.SnapAnchor != null && SnapToAxis)
            {
                DGeometry.Point3D projectedPoint = GetNearestPointOnInfiniteXYPlane(e.SnapAnchor.Z);
                double snapOffset = 15.0;
                if (projectedPoint != null)
                {
                    // X-axis candidate: keeps the hit's X and takes Y and Z from the anchor. For
                    // an anchor at (1,2,0) and a hit at (3.04,2.1,0) the candidate is (3.04,2,0).
                    DGeometry.Point3D snapPoint = new DGeometry.Point3D(projectedPoint.X, e.SnapAnchor.Y, e.SnapAnchor.Z);
                    if (this.OnScreenEdgeLengthSquared(projectedPoint, snapPoint) < snapOffset * snapOffset)
                    {
                        IsSnappedToAxis = true;
                        return GridSnappedPoint(e.SnapAnchor, snapPoint);
                    }
                }
                projectedPoint = GetNearestPointOnInfiniteXYPlane(e.SnapAnchor.Z);
                if (projectedPoint != null)
                {
                    // Y-axis candidate, taken from the same XY plane at the anchor's height.
                    DGeometry.Point3D snapPoint = new DGeometry.Point3D(e.SnapAnchor.X, projectedPoint.Y, e.SnapAnchor.Z);
                    if (this.OnScreenEdgeLengthSquared(projectedPoint, snapPoint) < snapOffset * snapOffset)
                    {
                        IsSnappedToAxis = true;
                        return GridSnappedPoint(e.SnapAnchor, snapPoint);
                    }
                }
                // Z-axis candidate, from the vertical YZ plane at the anchor's X, keeping the
                // hit's Z.
                projectedPoint = GetNearestPointOnInfiniteYZPlane(e.SnapAnchor.X);
                if (projectedPoint != null)
                {
                    DGeometry.Point3D snapPoint = new DGeometry.Point3D(e.SnapAnchor.X, e.SnapAnchor.Y, projectedPoint.Z);
                    if (this.OnScreenEdgeLengthSquared(projectedPoint, snapPoint) < snapOffset * snapOffset)
                    {
                        IsSnappedToAxis = true;
                        return GridSnappedPoint(e.SnapAnchor, snapPoint);
                    }
                }
            }

            if (PickOverride ? CanPickEdges : (AppViewModel.Viewport.PickToolSelectEdges))
            {
                var nearestEdge = GetNearestEdgePoint(e.MouseArgs);
                if (nearestEdge != null)
                {
                    return nearestEdge;
                }
            }

            if ((PickOverride ? CanPickSurfaces : AppViewModel.Viewport.PickToolSelectSurfaces) || AppViewModel.Viewport.PickToolSelectMeshes)
            {
                var nearestSurface = GetNearestSurfacePoint(e.MouseArgs);
                if (nearestSurface != null)
                {
                    return nearestSurface;
                }
            }

            // Final fallback: the cursor's point on the world XY plane, with Z forced to exactly
            // 0.
            if (CanPickBasePlane)
            {
                DGeometry.Point3D point;
                AppViewModel.Viewport.ScreenToWorld(e.MouseArgs.Location, devDept.Geometry.Plane.XY, out point);
                if (point != null)
                {
                    point.Z = 0;
                    return point;
                }
            }

            return null;
        }

        /// <summary>
        /// Rounds the offset from the anchor to multiples of r in the displayed unit, so the picked
        /// point lies a round distance from the anchor. Where displayed and stored values are
        /// equal, an offset of (2.04,0,0) with r 0.1 becomes (2.0,0,0), and the result is anchor
        /// plus 2.0 in X.
        /// </summary>
        private DGeometry.Point3D GridSnappedPoint(DGeometry.Point3D anchor, DGeometry.Point3D p, double r = 0.1)
        {
            var snapPoint = LVector.Subtract(new LPoint(p), new LPoint(anchor));
            snapPoint.DisplayX = Math.Round((double)snapPoint.DisplayX / r) * r;
            snapPoint.DisplayY = Math.Round((double)snapPoint.DisplayY / r) * r;
            snapPoint.DisplayZ = Math.Round((double)snapPoint.DisplayZ / r) * r;
            return anchor + snapPoint;
        }

        /// <summary>
        /// Builds the pick ray from the cursor unprojected at depths 0 and 1. When clipping plane 1
        /// is active, a clipped end is replaced. If the ray runs against the plane normal, the near
        /// point is moved when it is invisible; otherwise the far point is replaced when it is
        /// invisible. The vector is then rebuilt from the two ends.
        /// </summary>
        protected virtual void SetViewingPointsAndVectors(System.Windows.Forms.MouseEventArgs e)
        {
            double x, y, z;
            AppViewModel.Viewport.Viewports[0].UnProject(AppViewModel.Viewport.Height, e.Location.X, AppViewModel.Viewport.Height - e.Location.Y, 0, out x, out y, out z);

            double x1, y1, z1;
            AppViewModel.Viewport.Viewports[0].UnProject(AppViewModel.Viewport.Height, e.Location.X, AppViewModel.Viewport.Height - e.Location.Y, 1, out x1, out y1, out z1);

            pointOnNearPlane.X = x;
            pointOnNearPlane.Y = y;
            pointOnNearPlane.Z = z;

            pointOnFarPlane.X = x1;
            pointOnFarPlane.Y = y1;
            pointOnFarPlane.Z = z1;

            forwardViewingVector.X = x1 - x;
            forwardViewingVector.Y = y1 - y;
            forwardViewingVector.Z = z1 - z;

            if (AppViewModel.Viewport.ClippingPlane1.Active)
            {
                if (DVector.Dot(AppViewModel.Viewport.ClippingPlane1.Normal, forwardViewingVector) < 0)
                {
                    if (AppViewModel.Viewport.IsPointInvisibleDueToClipPlane(this.pointOnNearPlane))
                    {
                        this.pointOnNearPlane = AppViewModel.Viewport.ProjectPointToClipPlane(this.pointOnNearPlane, this.forwardViewingVector);
                    }
                }
                else if (AppViewModel.Viewport.IsPointInvisibleDueToClipPlane(this.pointOnFarPlane))
                {
                    this.pointOnFarPlane = AppViewModel.Viewport.ProjectPointToClipPlane(this.pointOnNearPlane, this.forwardViewingVector);
                }
                // Rebuilt because either end may have moved, so later ray parameters still run
                // from 0 at the near end to 1 at the far end.
                forwardViewingVector = DVector.Subtract(pointOnFarPlane, this.pointOnNearPlane);
            }
        }

        /// <summary>
        /// Traverses the octree once along the ray and derives both filtered lists from that one
        /// result.
        /// </summary>
        protected virtual void SetSelectableTriangles()
        {
            List<Insight.Maths.InsightTriangle> selectableTriangles = Insight.Octrees.GeometryOctree.RayUniqueTraversedTrianglesAll(pointOnNearPlane, forwardViewingVector);
            selectableTrianglesPointsAndEdges = FilterSelectableTriangles(selectableTriangles, false);
            selectableTrianglesSurfaces = FilterSelectableTriangles(selectableTriangles);
        }

        /// <summary>
        /// Works on a copy, so the caller's list is left unchanged. Null or empty input gives a new
        /// empty list. Triangles on hidden meshes or hidden layers are always removed.
        /// </summary>
        protected virtual List<Insight.Maths.InsightTriangle> FilterSelectableTriangles(List<Insight.Maths.InsightTriangle> triangles, bool considerTransparent = true)
        {
            List<Insight.Maths.InsightTriangle> selectableTriangles = new List<Insight.Maths.InsightTriangle>();
            if (triangles != null && triangles.Count > 0)
            {
                selectableTriangles = new List<Insight.Maths.InsightTriangle>(triangles);
                selectableTriangles.RemoveAll(t => !t.Mesh.Visible || !AppViewModel.Viewport.Layers[t.Mesh.LayerIndex].Visible);
                // With see-through picking on, triangles whose effective colour is not fully
                // opaque are removed. The layer's colour counts for byLayer meshes and the
                // entity's colour for byEntity meshes. Other colour methods are kept.
                if (considerTransparent && AppViewModel.Viewport.PickToolSeeThroughTransparency)
                {
                    selectableTriangles.RemoveAll(t => t.Mesh.ColorMethod == devDept.Eyeshot.Entities.colorMethodType.byLayer && AppViewModel.Viewport.Layers[t.Mesh.LayerIndex].Color.A != 255 ||
                                               t.Mesh.ColorMethod == devDept.Eyeshot.Entities.colorMethodType.byEntity && t.Mesh.Color.A != 255);
                }
            }
            return selectableTriangles;
        }

        /// <summary>
        /// Hook for derived tools to add surface triangles. GetNearestSurfacePoint uses it only
        /// when mesh picking is on, and null means nothing to add.
        /// </summary>
        protected virtual List<Insight.Maths.InsightTriangle> SetAdditionalSurfaceTriangles()
        {
            return null; //base behavior
        }

        /// <summary>
        /// Collects all three corners of every pickable triangle, drops points cut away by the clip
        /// plane and snaps to the closest one near the cursor. Vertices shared by several triangles
        /// appear more than once. Any exception returns null, so GetPickPoint moves on to the next
        /// stage.
        /// </summary>
        private DGeometry.Point3D GetNearestPoint(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                List<DPoint> surfacePoints = new List<DPoint>(selectableTrianglesPointsAndEdges.Count * 3);
                DGeometry.Point3D p0, p1, p2;
                foreach (var selectableTriangle in selectableTrianglesPointsAndEdges)
                {
                    (p0, p1, p2) = selectableTriangle.GetPoints();
                    surfacePoints.Add(p0);
                    surfacePoints.Add(p1);
                    surfacePoints.Add(p2);
                }

                if (AppViewModel.Viewport.ClippingPlane1.Active)
                {
                    surfacePoints.RemoveAll(dp => AppViewModel.Viewport.IsPointInvisibleDueToClipPlane(dp));
                }

                GetNearestPointToMouse(surfacePoints, e, out DPoint nearestPoint);
                if (nearestPoint != null)
                {
                    if (recordPickedEntity)
                        PickedEntity = nearestPoint;
                    IsSnappedToPoint = true;
                }
                return nearestPoint;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds snap candidates from the graphic edges of the triangles under the ray, plus
        /// points of enabled 2D curves. An edge counts only when it is longer than 10 pixels on
        /// screen. Its midpoint is added only past 20 pixels: a 15-pixel edge (225 squared) adds
        /// its ends, and a 25-pixel edge (625) also adds the midpoint.
        /// </summary>
        private DGeometry.Point3D GetNearestEdgePoint(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                List<DPoint> edgePoints = new List<DPoint>();
                Insight.Maths.InsightMesh mesh;
                int edgeID;
                DPoint pA, pB;
                List<int> connection;
                int minLength2 = 100; //10 pixels squared
                int midPointLength2 = 400; //20 pixels squared - midpoint will not be added if not longer than this

                double length2;
                for (int t = 0; t < selectableTrianglesPointsAndEdges.Count; t++)
                {
                    mesh = selectableTrianglesPointsAndEdges[t].Mesh;
                    // The triangle's Index selects its list of graphic edge ids in the mesh.
                    connection = mesh.TriangleToGraphicEdgeConnections[selectableTrianglesPointsAndEdges[t].Index];
                    for (int e_ = 0; e_ < connection.Count; e_++)
                    {
                        edgeID = connection[e_];
                        pA = mesh.Vertices[mesh.Edges[edgeID].V1];
                        pB = mesh.Vertices[mesh.Edges[edgeID].V2];
                        length2 = OnScreenEdgeLengthSquared(pA, pB);

                        if (length2 > minLength2)
                        {
                            edgePoints.Add(pA);
                            edgePoints.Add(pB);
                            if (length2 > midPointLength2)
                            {
                                edgePoints.Add(0.5 * (pA + pB));
                            }
                        }
                    }
                }

                edgePoints.AddRange(this.GetPointsFrom2DEntities());

                if (AppViewModel.Viewport.ClippingPlane1.Active)
                {
                    edgePoints.RemoveAll(ep => AppViewModel.Viewport.IsPointInvisibleDueToClipPlane(ep));
                }

                GetNearestPointToMouse(edgePoints, e, out DPoint nearestPoint);
                if (nearestPoint != null)
                {
                    if (recordPickedEntity)
                        PickedEntity = nearestPoint;
                    IsSnappedToPoint = true;
                }
                return nearestPoint;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Ray-casts against the surface triangles, plus derived tools' extra triangles when mesh
        /// picking is on, and returns the exact hit point. PickedEntity becomes the triangle, not a
        /// point, and the point-snap flag is cleared.
        /// </summary>
        private DGeometry.Point3D GetNearestSurfacePoint(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                List<Maths.InsightTriangle> allSelectableTriangles = new List<Maths.InsightTriangle>();

                if (PickOverride ? CanPickSurfaces : AppViewModel.Viewport.PickToolSelectSurfaces)
                {
                    allSelectableTriangles = Enumerable.ToList(Enumerable.Concat(allSelectableTriangles, selectableTrianglesSurfaces));
                }

                if (AppViewModel.Viewport.PickToolSelectMeshes)
                {
                    List<Maths.InsightTriangle> additionalTriangles = SetAdditionalSurfaceTriangles();
                    if (additionalTriangles != null && additionalTriangles.Count > 0)
                    {
                        allSelectableTriangles = Enumerable.ToList(Enumerable.Concat(allSelectableTriangles, additionalTriangles));
                    }
                }

                Maths.InsightTriangle firstTriangle;
                double t;
                firstTriangle = Insight.Maths.InsightTriangle.FirstIntersectedTriangle(pointOnNearPlane, forwardViewingVector, allSelectableTriangles, out t);
                if (firstTriangle != null)
                {
                    if (recordPickedEntity)
                        PickedEntity = firstTriangle;
                    IsSnappedToPoint = false;
                    // t is measured along the unnormalised near-to-far vector, so t of 0.5 lies
                    // halfway between the near and far planes.
                    return this.pointOnNearPlane + t * forwardViewingVector;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Intersects the ray with the horizontal plane at infiniteXYPlaneHeight. A ray parallel to
        /// the plane, or a plane behind the near point (negative t), gives null.
        /// </summary>
        private DGeometry.Point3D GetNearestPointOnInfiniteXYPlane()
        {
            try
            {
                if (this.forwardViewingVector.Z != 0)
                {
                    var t = (this.infiniteXYPlaneHeight - this.pointOnNearPlane.Z) / this.forwardViewingVector.Z;
                    if (t < 0)
                        return null;
                    return this.pointOnNearPlane + t * this.forwardViewingVector;
                }

                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private DGeometry.Point3D GetNearestPointOnInfiniteYZPlane(double planeX = 0)
        {
            return this.GetNearestPointOnInfinitePlane(0, planeX);
        }

        private DGeometry.Point3D GetNearestPointOnInfiniteZXPlane(double planeY = 0)
        {
            return this.GetNearestPointOnInfinitePlane(1, planeY);
        }

        private DGeometry.Point3D GetNearestPointOnInfiniteXYPlane(double planeZ = 0)
        {
            return this.GetNearestPointOnInfinitePlane(2, planeZ);
        }

        /// <summary>
        /// c selects the coordinate: 0 for X, 1 for Y, 2 for Z. It solves near[c] + t * forward[c]
        /// = planeOffset. With near Z at 10, forward Z at -20 and offset 0, t is 0.5. There is no
        /// upper bound on t, so hits beyond the far plane are returned.
        /// </summary>
        private DGeometry.Point3D GetNearestPointOnInfinitePlane(int c, double planeOffset)
        {
            try
            {
                if (this.forwardViewingVector[c] != 0)
                {
                    var t = (planeOffset - this.pointOnNearPlane[c]) / this.forwardViewingVector[c];
                    if (t < 0)
                        return null;
                    return this.pointOnNearPlane + t * this.forwardViewingVector;
                }

                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Squared pixel distance between two world points on screen. Y is not flipped here, which
        /// makes no difference because only the difference between the two points is used.
        /// </summary>
        internal double OnScreenEdgeLengthSquared(DGeometry.Point3D p0, DGeometry.Point3D p1)
        {
            var screenPoint00 = AppViewModel.Viewport.Viewports[0].WorldToScreen(p0);
            var screenPoint11 = AppViewModel.Viewport.Viewports[0].WorldToScreen(p1);
            return Common.Utilities.Squared(screenPoint00.X - screenPoint11.X) + Common.Utilities.Squared(screenPoint00.Y - screenPoint11.Y);
        }

        /// <summary>
        /// Gathers every vertex of ICurve entities in enabled geometry, plus the midpoint of each
        /// Line. Geometry with no curve entities is skipped entirely.
        /// </summary>
        private List<DGeometry.Point3D> GetPointsFrom2DEntities()
        {
            List<DGeometry.Point3D> points = new List<DGeometry.Point3D>();
            foreach (var geom in Project.Current.Geometry.Where(g => g.Enabled))
            {
                if (geom.Entities.Any(ent => ent is DEntity.ICurve))
                {
                    foreach (DEntity.Entity ent in geom.Entities.Where(e => e is DEntity.ICurve).ToList())
                    {
                        points.AddRange(ent.Vertices);
                    }
                    points.AddRange(geom.Entities.Where(e => e is DEntity.Line).Select(e => (e as DEntity.Line).MidPoint));
                }
            }

            return points;
        }

        /// <summary>
        /// Finds the point whose screen projection is nearest the cursor within the 10-pixel radius
        /// and is visible past the surface triangles. If none qualifies, the result is null. Each
        /// axis is checked first so distant points are rejected cheaply. At dx 6 and dy -8 the
        /// squared length is exactly 100 and is accepted; dx 11 gives 121 and is rejected.
        /// </summary>
        internal void GetNearestPointToMouse(List<DPoint> points, System.Windows.Forms.MouseEventArgs e, out DPoint nearestPoint)
        {
            nearestPoint = null;
            double dPixelsX, dPixelsY, lenSquaredPixels;
            DPoint p;
            OnScreenVector vect;
            Dictionary<OnScreenVector, DPoint> sortedByLength = new Dictionary<OnScreenVector, DPoint>(points.Count);
            foreach (var point in points)
            {
                p = AppViewModel.Viewport.Viewports[0].WorldToScreen(point);

                dPixelsX = p.X - e.X;
                if (dPixelsX * dPixelsX > this.rangeSquared)
                {
                    continue;
                }
                // The projected Y is flipped with Height minus Y to match the mouse's top-left
                // origin before it is compared.
                dPixelsY = AppViewModel.Viewport.Height - p.Y - e.Y;
                if (dPixelsY * dPixelsY > this.rangeSquared)
                {
                    continue;
                }
                lenSquaredPixels = dPixelsX * dPixelsX + dPixelsY * dPixelsY;
                if (lenSquaredPixels <= this.rangeSquared)
                {
                    // Offsets and length are truncated to integers, so points whose offsets
                    // truncate to the same values can share a key. For keys the dictionary treats
                    // as equal, only one point is kept.
                    vect = new OnScreenVector((int)dPixelsX, (int)dPixelsY, p.Z, (int)lenSquaredPixels); //vertical distance is Z: https://forum.devdept.com/threads/how-to-calculate-raypick-direction-depending-in-2d-click.3291/
                    if (!sortedByLength.ContainsKey(vect))
                    {
                        sortedByLength.Add(vect, point);
                        continue;
                    }
                    if (vect.Z < sortedByLength[vect].Z)
                        sortedByLength[vect] = point;
                }
            }
            // Ascending squared length: the first visible entry is the closest acceptable point.
            sortedByLength = sortedByLength.OrderBy(pair => pair.Key.LengthSquared).
                ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            foreach (var kvp in sortedByLength)
            {
                if (AppViewModel.Viewport.IsPointVisible(kvp.Value, this.selectableTrianglesSurfaces))
                {
                    nearestPoint = kvp.Value;
                    break;
                }
            }

            if (nearestPoint != null)
            {
                // Returns a copy. The mouse-down path rounds the result in place, and this keeps
                // that rounding from changing the source geometry's points.
                nearestPoint = new DPoint(nearestPoint.X, nearestPoint.Y, nearestPoint.Z);
            }
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Stores the point as a LengthPoint3D in the current unit with dp decimals.
        /// StartEndDistance is the straight-line distance from the first point to the latest one,
        /// not the path length. With IsLimited and a PointLimit of 2, the second point ends the
        /// pick.
        /// </summary>
        protected void AddPoint(DPoint p, int dp = 2)
        {
            LPoint np = new LPoint(p, Unit, dp);

            if (Points.Count == 0)
                StartPoint = np;

            EndPoint = np;
            Points.Add(np);
            StartEndDistance = DGeometry.Point3D.Distance(StartPoint, EndPoint);
            PointAdded?.Invoke(this, new EventArgs());
            PointsChanged?.Invoke(this, new EventArgs());

            //Cancel the picking if we have collected all of the points.
            if (IsLimited && Points.Count >= PointLimit)
            {
                Deactivate();
            }
        }

        /// <summary>
        /// Undoes the latest point. With points left, EndPoint becomes the new last point and
        /// StartPoint is unchanged. When none remain, both are reset, and the events are raised
        /// either way.
        /// </summary>
        private void RemoveLastPoint()
        {
            if (Points != null && Points.Count > 0)
                Points.RemoveAt(Points.Count - 1);

            if (Points.Count == 0)
            {
                StartPoint = new LPoint();
                EndPoint = new LPoint();
            }
            else
            {
                EndPoint = Points.Last();
            }
            StartEndDistance = DGeometry.Point3D.Distance(StartPoint, EndPoint);
            PointRemoved?.Invoke(this, new EventArgs());
            PointsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Closes the outline by appending a copy of the first point, but only when there are at
        /// least two points and the last one differs from the first in some coordinate. The session
        /// then ends.
        /// </summary>
        private void ClosePoints()
        {
            if (Points != null && Points.Count > 1)
            {
                int last = Points.Count - 1;
                if (Points[last].X != Points[0].X || Points[last].Y != Points[0].Y || Points[last].Z != Points[0].Z)
                    AddPoint(new LPoint(Points[0]));
            }
            Deactivate();
        }

        /// <summary>
        /// Keeps the latest non-null preview as the click fallback, then raises PickPreview with
        /// the preview as it is, null included.
        /// </summary>
        internal virtual void UpdatePreviewPointActions()
        {
            if (previewPoint != null)
                lastGoodPoint = previewPoint;
            PickPreview?.Invoke(this, new PointEventArgs(previewPoint));
        }

        /// <summary>
        /// Creates the viewport highlight on the first preview and moves the existing one after
        /// that. A null preview leaves it as it is.
        /// </summary>
        internal virtual void HighlightPreviewPoint()
        {
            if (previewPoint == null) return;

            if (AppViewModel.Viewport.HighlightPoint == null)
            {
                AppViewModel.Viewport.ShowPickHighlightFirst(new CreateGeometry.CanvasPoint3D(previewPoint, Unit));
            }
            else
            {
                AppViewModel.Viewport.UpdatePickHighlight(previewPoint);
            }
        }

        /// <summary>
        /// Runs on the main window's KeyUp. Escape or Return ends the pick, Ctrl suspends or
        /// resumes it, C closes the loop and ends it, U removes the last point, and G and A toggle
        /// grid and axis snapping.
        /// </summary>
        private void multiPickKeyDown(object sender, KeyEventArgs e)
        {
            // End multipick
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                Deactivate();
            }
            else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                PickSuspended = !PickSuspended;
            }

            else if (e.Key == Key.C)
            {
                ClosePoints();
                Deactivate();
            }
            else if (e.Key == Key.U)
            {
                RemoveLastPoint();
            }
            else if (e.Key == Key.G)
            {
                this.SnapToGrid = !this.SnapToGrid;
            }
            else if (e.Key == Key.A)
            {
                this.SnapToAxis = !this.SnapToAxis;
            }
        }

        /// <summary>
        /// Removes the pick highlight and drawn vertices and detaches every handler Activate
        /// attached, plus the project-closed handler.
        /// </summary>
        private void UnsubscribeAll()
        {
            AppViewModel.Viewport.SetPickHighlight(false, true);
            AppViewModel.Viewport.ClearAllVertices();
            AppViewModel.Viewport.MouseDown -= pickToolMouseDown;
            Application.Current.MainWindow.KeyUp -= multiPickKeyDown;
            AppViewModel.Viewport.MouseMove -= pickToolMouseMove;
            AppViewModel.CurrentBase.ProjectClosed -= Current_ProjectClosed;
            AppViewModel.Viewport.LostFocus -= EyeshotWindow_LostFocus;

            AppViewModel.InvalidateViewport();
        }
        #endregion
        #region Helper Functions

        /// <summary>
        /// Snaps each coordinate relative to the plane's origin; only the origin is used, not the
        /// plane's axes. A null point is returned as null, and a null plane means XY. With origin 0
        /// and spacing 0.1, (1.234,-0.06,0) becomes (1.2,-0.1,0).
        /// </summary>
        protected DGeometry.Point3D SnapPointToGrid(DGeometry.Point3D p, DGeometry.Plane plane = null, double gridSpacing = 0.1)
        {
            if (p == null)
                return p;

            if (plane == null)
                plane = DGeometry.Plane.XY;

            return new DGeometry.Point3D(
                    plane.Origin.X + this.Snap(p.X - plane.Origin.X, gridSpacing),
                    plane.Origin.Y + this.Snap(p.Y - plane.Origin.Y, gridSpacing),
                    plane.Origin.Z + this.Snap(p.Z - plane.Origin.Z, gridSpacing));
        }

        /// <summary>
        /// Rounds to the nearest multiple of gridSpacing. Exact halves go to the even multiple,
        /// which is Math.Round's default.
        /// </summary>
        protected double Snap(double value, double gridSpacing)
        {
            return Math.Round(value / gridSpacing) * gridSpacing;
        }
        #endregion

        /// <summary>
        /// When set, GetPickPoint uses the CanPick flags below instead of the viewport's toggles.
        /// Clearing it copies the viewport's current toggles into those flags, so they start from
        /// the viewport's state again.
        /// </summary>
        public bool PickOverride
        {
            get { return pickOverride; }
            set
            {
                if (!value)
                {
                    CanPickPoints = AppViewModel.Viewport.PickToolSelectPoints;
                    CanPickEdges = AppViewModel.Viewport.PickToolSelectEdges;
                    CanPickSurfaces = AppViewModel.Viewport.PickToolSelectSurfaces;
                }
                pickOverride = value;
            }
        }

        public bool CanPickPoints { get; set; }
        public bool CanPickEdges { get; set; }
        public bool CanPickSurfaces { get; set; }
        /// <summary>
        /// The ground-plane fallback is on unless a caller turns it off.
        /// </summary>
        public bool CanPickBasePlane { get; set; } = true;

        /// <summary>
        /// The last collected point, used as the axis-snap origin. It is null when axis snapping is
        /// off or no point exists yet, and then GetPickPoint skips axis snapping.
        /// </summary>
        public devDept.Geometry.Point3D SnapAnchor
        {
            get
            {
                if (!this.SnapToAxis || this.Points == null || this.Points.Count <= 0)
                    return null;

                return this.Points.Last();
            }
        }

        /// <summary>
        /// What the last recorded click hit: a copied point from a nearest-point search, or an
        /// InsightTriangle from a surface hit. It is cleared on activation and when the project
        /// closes.
        /// </summary>
        public object PickedEntity { get; set; }
    }
}
