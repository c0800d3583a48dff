/*
 * Creates a cylinder in three mouse-driven stages tracked by Mode: base point, then radius, then
 * top point. Mouse moves update BasePoint, Radius and TopPoint live through dependency properties
 * and record whether the pick hit a plane. A left mouse-up advances Mode only when that record is
 * set, and the last stage ends the tool through Deactivate(true). The radius stage also stores
 * upPlane, the plane the top-point stage picks on.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight;
using Insight.ViewModels;
using Insight.Common.Units;
using Insight.Geometry;
using System;
using System.Windows;
using System.Windows.Forms;

namespace Insight.CreateGeometry
{
    public class CreateCylinderTool : CreateSolidTool
    {
        public static readonly DependencyProperty BasePointProperty = DependencyProperty.Register(nameof(BasePoint), typeof(CanvasPoint3D), typeof(CreateCylinderTool));
        public static readonly DependencyProperty TopPointProperty = DependencyProperty.Register(nameof(TopPoint), typeof(CanvasPoint3D), typeof(CreateCylinderTool));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(nameof(Radius), typeof(double), typeof(CreateCylinderTool));
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register(nameof(Unit), typeof(LengthUnit), typeof(CreateCylinderTool));
        public static readonly DependencyProperty DisplaySystemProperty = DependencyProperty.Register(nameof(DisplaySystem), typeof(SystemType), typeof(CreateCylinderTool));

        public CreateCylinderMode Mode { get; set; }

        public override UserInterface.CreateSolidMode MainWindowSolidMode => UserInterface.CreateSolidMode.Cylinder;

        public override string Instructions
        {
            get { return "Use the tool to create the cylinder."; }
            set { }
        }

        public CanvasPoint3D BasePoint
        {
            get { return (CanvasPoint3D)GetValue(BasePointProperty); }
            set { SetValue(BasePointProperty, value); }
        }

        public CanvasPoint3D TopPoint
        {
            get { return (CanvasPoint3D)GetValue(TopPointProperty); }
            set { SetValue(TopPointProperty, value); }
        }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }
        public LengthUnit Unit
        {
            get { return (LengthUnit)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public SystemType DisplaySystem
        {
            get { return (SystemType)GetValue(DisplaySystemProperty); }
            set { SetValue(DisplaySystemProperty, value); }
        }

        public CreateCylinderTool() : base()
        {
        }

        /// <summary>
        /// Defaults are set only for missing or non-positive values: base at the origin, top one
        /// unit above it, radius 1. Values already on the properties are kept.
        /// </summary>
        protected override void Activate()
        {
            if (BasePoint == null)
                BasePoint = new CanvasPoint3D();

            if (TopPoint == null)
                TopPoint = new CanvasPoint3D(0, 0, 1);

            if (Radius <= 0)
                Radius = 1;

            Mode = CreateCylinderMode.BasePoint;
            base.Activate();
        }

        /// <summary>
        /// Each flag is set by the last mouse move in its stage and read on mouse-up, so a click
        /// advances only after a move has produced a valid point.
        /// </summary>
        bool basePointConfirmed;
        bool radiusConfirmed;
        bool endPointConfirmed;
        protected override void createSolidMouseUp(object sender, MouseEventArgs e)
        {
            var pickPoint = e.Location;

            if (pickSuspended || e.Button != MouseButtons.Left)
                return;

            if (Mode == CreateCylinderMode.BasePoint && basePointConfirmed)
                Mode = CreateCylinderMode.Radius;
            else if (Mode == CreateCylinderMode.Radius && radiusConfirmed && Radius > 0)
                Mode = CreateCylinderMode.EndPoint;
            else if (Mode == CreateCylinderMode.EndPoint && endPointConfirmed)
                Deactivate(true);

        }

        /// <summary>
        /// Plane through the base point, the radius pick and a point one canvas-Z unit above the
        /// base. It stands upright on the canvas and contains the radius direction, giving the
        /// top-point stage a plane to pick heights on.
        /// </summary>
        Plane upPlane;
        protected override void createSolidMouseMove(object sender, MouseEventArgs e)
        {
            var pickPoint = e.Location;
            if (pickSuspended) return;

            if (Mode == CreateCylinderMode.BasePoint)
            {
                basePointConfirmed = AppViewModel.Viewport.ScreenToWorld(pickPoint, activeCanvas.Plane, out canvasPoint);
                if (!basePointConfirmed) return;

                if (SnapToGrid)
                    canvasPoint = SnapPointToGrid(canvasPoint);

                HighlightPreviewPoint(canvasPoint, Unit, DisplaySystem == SystemType.Global);
                // The axis vector is taken before BasePoint moves, so the top point follows the
                // base and the cylinder keeps its height and direction.
                var vect = Vector3D.Subtract(TopPoint, BasePoint);

                BasePoint = new CanvasPoint3D(canvasPoint, Unit, true, DisplaySystem == SystemType.Global);
                TopPoint = new CanvasPoint3D((canvasPoint + vect), Unit, true, DisplaySystem == SystemType.Global);
            }
            else if (Mode == CreateCylinderMode.Radius)
            {
                radiusConfirmed = AppViewModel.Viewport.ScreenToWorld(pickPoint, activeCanvas.Plane, out canvasPoint);
                if (!radiusConfirmed) return;

                // The highlighted point is always snapped; the point used for the radius is picked
                // again and snapped only when SnapToGrid is on.
                canvasPoint = SnapPointToGrid(canvasPoint);
                HighlightPreviewPoint(canvasPoint, Unit, DisplaySystem == SystemType.Global);
                AppViewModel.Viewport.ScreenToWorld(pickPoint, activeCanvas.Plane, out canvasPoint);

                if (SnapToGrid)
                    canvasPoint = SnapPointToGrid(canvasPoint);

                // A pick on the base point leaves the previous radius and upPlane unchanged, and
                // is not confirmed, so a click there does not advance to the end point.
                if (Point3D.Distance(canvasPoint, BasePoint) > 0)
                {
                    Radius = Point3D.Distance(canvasPoint, BasePoint);
                    upPlane = new Plane(BasePoint, canvasPoint, BasePoint + activeCanvas.Plane.AxisZ);
                }
                else
                    radiusConfirmed = false;
            }
            else if (Mode == CreateCylinderMode.EndPoint)
            {
                // Projects the base and a point one unit up the canvas Z axis to screen, flipping
                // Y against the viewport height to match e.Location, which gives the on-screen
                // direction of the cylinder axis.
                Point3D base2d = AppViewModel.Viewport.Viewports[0].WorldToScreen(BasePoint);
                Point3D up2d = AppViewModel.Viewport.Viewports[0].WorldToScreen(BasePoint + activeCanvas.Plane.AxisZ);
                base2d.Y = AppViewModel.Viewport.Height - base2d.Y;
                up2d.Y = AppViewModel.Viewport.Height - up2d.Y;
                var up2dVect = new Vector2D(up2d.X - base2d.X, up2d.Y - base2d.Y);
                up2dVect.Normalize();
                var targetVect = new Vector2D(e.Location.X - base2d.X, e.Location.Y - base2d.Y);

                // The dot product projects the mouse offset onto that direction. For example, an
                // axis pointing straight up, (0, -1), and a mouse offset of (30, -50) give
                // magnitude 50 and a screen point 50 pixels above the base, right on the axis.
                var magnitude = up2dVect.X * targetVect.X + up2dVect.Y * targetVect.Y;
                var pt2d = new System.Drawing.Point((int)Math.Round(base2d.X + up2dVect.X * magnitude), (int)Math.Round(base2d.Y + up2dVect.Y * magnitude));
                endPointConfirmed = AppViewModel.Viewport.ScreenToWorld(pt2d, upPlane, out canvasPoint);
                if (!endPointConfirmed) return;

                if (canvasPoint != null)
                {
                    var vect = Vector3D.Subtract(canvasPoint, BasePoint);
                    if (SnapToGrid)
                        vect.Length = Math.Round(vect.Length / activeGrid.MinorGridSpacing.Value) * activeGrid.MinorGridSpacing.Value;
                    // Keeps only the component along canvas Z, so the top point lies straight
                    // above or below the base whatever the pick's sideways offset.
                    canvasPoint = BasePoint + activeCanvas.Plane.AxisZ * Vector3D.Dot(vect, activeCanvas.Plane.AxisZ);
                    HighlightPreviewPoint(canvasPoint, Unit, DisplaySystem == SystemType.Global);
                    TopPoint = new CanvasPoint3D(canvasPoint, Unit, true, DisplaySystem == SystemType.Global);
                }
            }
        }
    }
}
