/*
 * Implements a two-point measuring tool: clicking toggles it, and activating it resets other pick
 * tools, clears old points and starts in OnStartPoint mode. Each unsuspended left mouse-down moves
 * Mode from OnStartPoint to OnEndPoint to Holding, and from Holding clears the points and returns
 * to OnEndPoint.
 */
using Insight.ViewModels;
using System;
using System.Linq;
using System.Windows.Forms;
using devDept.Geometry;

namespace Insight.UserInterface
{
    /// <summary>
    /// MeasurePickTool class.
    /// </summary>
    public class MeasurePickTool : PickTool
    {
        internal MeasurePickToolMode Mode;

        internal Point3D FirstPoint
        {
            get
            {
                // Returns null in OnStartPoint mode even if Points still has entries, so no first
                // point shows before the first click.
                if (Mode == MeasurePickToolMode.OnStartPoint || Points == null || Points.Count <= 0)
                    return null;

                return Points[0];
            }
        }

        internal Point3D SecondPoint
        {
            get
            {
                // Needs at least two points and, unlike FirstPoint, ignores Mode.
                if (Points == null || Points.Count <= 1)
                    return null;

                return Points[1];
            }
        }

        /// <summary>
        /// MeasurePickTool constructor.
        /// </summary>
        public MeasurePickTool()
        {
            ShowDelta = true;
            SnapToAxis = false;
        }

        protected override void OnClick()
        {
            // A checked tool is deactivated and an unchecked one activated before the base click
            // handling runs.
            if (IsChecked == true)
                Deactivate(false);
            else
                Activate();
            BaseOnClick();
        }

        internal void ClickPick()
        {
            OnClick();
        }

        internal override void Activate()
        {
            // Other pick tools are reset before this one registers itself as the viewport's
            // MeasurePickTool.
            AppViewModel.Viewport.ResetAllPickTools();
            Unit = Project.Current.ProjectSettings.DefaultLengthUnit;
            if (Points != null && Points.Count > 0)
            {
                Points.Clear();
            }
            Mode = MeasurePickToolMode.OnStartPoint;
            base.Activate();

            AppViewModel.Viewport.MeasurePickTool = this;
        }

        internal override void pickToolMouseDown(object sender, MouseEventArgs e)
        {
            if (!pickSuspended && e.Button == MouseButtons.Left)
            {
                // Mode changes before base.pickToolMouseDown runs, so the base handler sees the
                // new mode.
                if (Mode == MeasurePickToolMode.OnStartPoint)
                    Mode = MeasurePickToolMode.OnEndPoint;
                else if (Mode == MeasurePickToolMode.OnEndPoint)
                    Mode = MeasurePickToolMode.Holding;
                else if (Mode == MeasurePickToolMode.Holding)
                {
                    Points.Clear();
                    Mode = MeasurePickToolMode.OnEndPoint;
                }
            }
            base.pickToolMouseDown(sender, e);
        }
    }
}
