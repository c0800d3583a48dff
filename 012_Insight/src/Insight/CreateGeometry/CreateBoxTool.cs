/*
 * Drives an interactive three-step box placement in the viewport. Mouse moves project the cursor
 * onto the active canvas plane and update FirstPoint and SecondPoint. Left-button releases advance
 * Mode from FirstPoint to SecondPoint to Height and then deactivate the tool. Each stage advances
 * only if the latest move projected successfully, as recorded in the confirmed flags. The
 * SecondPoint stage fixes basisPoint and a vertical upPlane, which the Height stage uses to turn
 * cursor motion into a distance along the canvas normal. The points, unit and coordinate system
 * are dependency properties so they can be bound and shown in the chosen unit and system.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common.Units;
using Insight.Maths;
using Insight.UserInterface;
using Insight.ViewModels;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using WpfControl = System.Windows.Controls;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Tool to create a prism.
    /// </summary>
    class CreateBoxTool : CreateSolidTool
    {
        /// <summary>
        /// Registered as dependency properties so the point, unit and coordinate-system values can
        /// be bound; the CLR properties below only wrap GetValue and SetValue.
        /// </summary>
        internal static readonly DependencyProperty FirstPointProperty = DependencyProperty.Register("FirstPoint", typeof(CanvasPoint3D), typeof(CreateBoxTool));
        internal static readonly DependencyProperty SecondPointProperty = DependencyProperty.Register("SecondPoint", typeof(CanvasPoint3D), typeof(CreateBoxTool));
        internal static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(LengthUnit), typeof(CreateBoxTool));
        internal static readonly DependencyProperty DisplaySystemProperty = DependencyProperty.Register("DisplaySystem", typeof(SystemType), typeof(CreateBoxTool));

        public CreateBoxMode Mode { get; set; }
        public override UserInterface.CreateSolidMode MainWindowSolidMode => CreateSolidMode.Box;
        /// <summary>
        /// The setter discards any value, so the text is fixed.
        /// </summary>
        public override string Instructions { get => "Use the tool to create the box."; set { } }

        public CanvasPoint3D FirstPoint { get => (CanvasPoint3D)GetValue(FirstPointProperty); set { SetValue(FirstPointProperty, value); } }
        public CanvasPoint3D SecondPoint { get => (CanvasPoint3D)GetValue(SecondPointProperty); set { SetValue(SecondPointProperty, value); } }
        public LengthUnit Unit { get => (LengthUnit)GetValue(UnitProperty); set { SetValue(UnitProperty, value); } }
        public SystemType DisplaySystem { get => (SystemType)GetValue(DisplaySystemProperty); set { SetValue(DisplaySystemProperty, value); } }

        /// <summary>
        /// Plane through basisPoint, FirstPoint and basisPoint plus the canvas normal; set in the
        /// SecondPoint stage and used in the Height stage as the target for ScreenToWorld.
        /// </summary>
        devDept.Geometry.Plane upPlane;
        /// <summary>
        /// Base corner chosen in the SecondPoint stage; the height is measured from it along the
        /// canvas normal.
        /// </summary>
        CanvasPoint3D basisPoint = new CanvasPoint3D();
        /// <summary>
        /// Each flag holds the result of the last projection in its stage, and a mouse-up advances
        /// only when the current stage's flag is true.
        /// </summary>
        bool firstPointConfirmed;
        bool secondPointConfirmed;
        bool heightConfirmed;

        internal CreateBoxTool()
        {
        }

        /// <summary>
        /// Defaults make sure FirstPoint and SecondPoint exist before the first mouse move
        /// subtracts them, and that the height is positive; Mode is reset so every activation
        /// restarts at the first corner before the base activation runs.
        /// </summary>
        protected override void Activate()
        {
            if (FirstPoint == null)
                FirstPoint = new CanvasPoint3D();
            if (SecondPoint == null)
                SecondPoint = new CanvasPoint3D(1, 1, 1);
            if (Height <= 0.0)
                Height = 1.0;
            Mode = CreateBoxMode.FirstPoint;
            base.Activate();
        }

        /// <summary>
        /// A left-button release with picking not suspended moves the tool one stage on; a release
        /// where the cursor did not project onto the plane does nothing, so the user can click
        /// again.
        /// </summary>
        protected override void createSolidMouseUp( object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var location = e.Location;

            if (!this.pickSuspended && e.Button ==  System.Windows.Forms.MouseButtons.Left)
            {
                if (this.Mode == CreateBoxMode.FirstPoint && this.firstPointConfirmed)
                {
                    this.Mode = CreateBoxMode.SecondPoint;
                }
                else
                {
                    if (this.Mode == CreateBoxMode.SecondPoint && this.secondPointConfirmed)
                    {
                        this.Mode = CreateBoxMode.Height;
                    }
                    else if (this.Mode == CreateBoxMode.Height && this.heightConfirmed)
                    {
                        // The final confirmed click ends the tool through Deactivate with true.
                        this.Deactivate(true);
                    }
                }
            }
        }

        protected override void createSolidMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Drawing.Point pt = e.Location;

            if (!this.pickSuspended)
            {
                if (this.Mode == CreateBoxMode.FirstPoint)
                {
                    this.firstPointConfirmed = AppViewModel.Viewport.ScreenToWorld(pt, activeCanvas.Plane, out canvasPoint);

                    if (!this.firstPointConfirmed)
                        return;

                    if (this.SnapToGrid)
                        this.canvasPoint = this.SnapPointToGrid(this.canvasPoint);

                    this.HighlightPreviewPoint(canvasPoint, Unit, DisplaySystem == SystemType.Global);

                    // The offset is taken before FirstPoint is overwritten so the preview keeps
                    // its size while following the cursor, e.g. First (0,0,0), Second (1,1,1),
                    // cursor at (5,2,0) gives First (5,2,0) and Second (6,3,1).
                    Vector3D delta = Vector3D.Subtract(SecondPoint, FirstPoint);
                    this.FirstPoint = new CanvasPoint3D(canvasPoint, Unit, true, DisplaySystem == SystemType.Global);
                    this.SecondPoint = new CanvasPoint3D(canvasPoint + delta, Unit, true, DisplaySystem == SystemType.Global);
                    return;
                }
                else if (this.Mode == CreateBoxMode.SecondPoint)
                {
                    this.secondPointConfirmed = AppViewModel.Viewport.ScreenToWorld(pt, activeCanvas.Plane, out canvasPoint);

                    if (!this.secondPointConfirmed)
                        return;
                    this.canvasPoint = this.SnapPointToGrid(this.canvasPoint);
                    this.HighlightPreviewPoint(canvasPoint, Unit, DisplaySystem == SystemType.Global);
                    AppViewModel.Viewport.ScreenToWorld(pt, activeCanvas.Plane, out this.canvasPoint);

                    if (SnapToGrid)
                        this.canvasPoint = this.SnapPointToGrid(this.canvasPoint);

                    // A second corner equal to the first would give no box and no plane, so the
                    // flag is cleared below and the next click does not advance.
                    if (FirstPoint.DistanceTo(this.canvasPoint) > 0.0)
                    {
                        this.SecondPoint = new CanvasPoint3D(this.canvasPoint, Unit, true, DisplaySystem == SystemType.Global);
                        this.basisPoint = new CanvasPoint3D(this.canvasPoint, Unit, true, DisplaySystem == SystemType.Global);
                        // Vertical plane containing the base diagonal, used to read the height
                        // from the cursor.
                        this.upPlane = new devDept.Geometry.Plane(this.basisPoint, FirstPoint, this.basisPoint + activeCanvas.Plane.AxisZ);
                        return;
                    }
                    this.secondPointConfirmed = false;
                }
                else if (this.Mode == CreateBoxMode.Height)
                {
                    // Screen positions of the base corner and of a point one unit along the canvas
                    // normal; their Y values are mirrored against the viewport height before being
                    // combined with e.Location.
                    devDept.Geometry.Point3D vp1 = AppViewModel.Viewport.Viewports[0].WorldToScreen(this.basisPoint);
                    devDept.Geometry.Point3D vp2 = AppViewModel.Viewport.Viewports[0].WorldToScreen(this.basisPoint + activeCanvas.Plane.AxisZ);
                    vp1.Y = AppViewModel.Viewport.Height - vp1.Y;
                    vp2.Y = AppViewModel.Viewport.Height - vp2.Y;
                    // vv1 is the on-screen unit direction of the normal, n the scalar projection
                    // of the cursor offset onto it, and vp the cursor moved onto that screen line.
                    // Example: vp1 (100,200), vv1 (0,-1), cursor (130,150) gives vv2 (30,-50), n
                    // 50, vp (100,150).
                    Vector2D vv1 = new Vector2D(vp2.X - vp1.X, vp2.Y - vp1.Y);
                    vv1.Normalize();
                    Vector2D vv2 = new Vector2D(e.Location.X - vp1.X, e.Location.Y - vp1.Y);
                    double n = (vv1.X * vv2.X + vv1.Y * vv2.Y);
                    System.Drawing.Point vp = new System.Drawing.Point((int)Math.Round(vp1.X + vv1.X * n), (int)Math.Round(vp1.Y + vv1.Y * n));
                    // Projecting the adjusted screen point onto upPlane turns the cursor position
                    // into a world point above or below the base corner.
                    this.heightConfirmed = AppViewModel.Viewport.ScreenToWorld(vp, this.upPlane, out this.canvasPoint);

                    if (!this.heightConfirmed)
                        return;

                    if (canvasPoint != null)
                    {
                        Vector3D v = Vector3D.Subtract(canvasPoint, basisPoint);

                        if (this.SnapToGrid)
                            v.Length = Math.Round(v.Length / activeGrid.MinorGridSpacing.Value) * activeGrid.MinorGridSpacing.Value;

                        // Only the component along the canvas normal is kept, so the height point
                        // lies directly over basisPoint; it is stored in SecondPoint while
                        // FirstPoint stays the other base corner.
                        canvasPoint = this.basisPoint + activeCanvas.Plane.AxisZ * Vector3D.Dot(v, activeCanvas.Plane.AxisZ);
                        this.HighlightPreviewPoint(canvasPoint, Unit, DisplaySystem == SystemType.Global);
                        this.SecondPoint = new CanvasPoint3D(canvasPoint, Unit, true, DisplaySystem == SystemType.Global);
                        return;
                    }
                }
            }
        }
    }
}
