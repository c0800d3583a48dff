/*
 * A WPF control for editing one CanvasPoint3D through X, Y and Z number boxes, a unit selector and
 * a pick tool, shown in either global or canvas-local coordinates. Each edit made by the user
 * replaces SelectedPoint with a new point built from the boxes. The property-changed callbacks
 * write the point back into the boxes under the holdPointUpdate flag, so those writes do not start
 * another rebuild.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using devDept.Geometry;

using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Insight.UserInterface;

namespace Insight.CreateGeometry
{
    public partial class CanvasInputGroup : UserControl
    {
        /// <summary>
        /// Only SelectedPoint and DisplaySystemType have change callbacks. IncludeGeometryPoints is
        /// stored without one.
        /// </summary>
        public static readonly DependencyProperty SelectedPointProperty = DependencyProperty.Register("SelectedPoint", typeof(CanvasPoint3D), typeof(CanvasInputGroup), new PropertyMetadata(OnSelectedPointChanged));
        public static readonly DependencyProperty IncludeGeometryPointsProperty = DependencyProperty.Register("IncludeGeometryPoints", typeof(bool), typeof(CanvasInputGroup));
        public static readonly DependencyProperty DisplaySystemTypeProperty = DependencyProperty.Register("DisplaySystemType", typeof(SystemType), typeof(CanvasInputGroup), new PropertyMetadata(SystemType.Global, OnDisplaySystemTypeChanged));

        /// <summary>
        /// point in current selection
        /// </summary>
        public CanvasPoint3D SelectedPoint
        {
            get { return (CanvasPoint3D)GetValue(SelectedPointProperty); }
            set { SetValue(SelectedPointProperty, value); }
        }

        public bool IncludeGeometryPoints
        {
            get { return (bool)GetValue(IncludeGeometryPointsProperty); }
            set { SetValue(IncludeGeometryPointsProperty, value); }
        }

        /// <summary>
        /// display output based on local canvas or global cs
        /// </summary>
        public SystemType DisplaySystemType
        {
            get { return (SystemType)GetValue(DisplaySystemTypeProperty); }
            set { SetValue(DisplaySystemTypeProperty, value); }
        }

        public CanvasInputGroup()
        {
            InitializeComponent();
            // Skipped in the designer, where there is no project to supply an active canvas. The
            // data context points the layout's bindings at this control.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                SelectedPoint = new CanvasPoint3D();
                LayoutRoot.DataContext = this;
            }
        }

        private static void OnDisplaySystemTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CanvasInputGroup group = sender as CanvasInputGroup;
            SystemType type = (SystemType)e.NewValue;
            if (group.SelectedPoint != null)
            {
                // Switching the system changes only how the existing point is displayed. The boxes
                // are refreshed from its display values under the hold flag, so their ValueChanged
                // handlers do not rebuild the point.
                group.SelectedPoint.UseGlobal = type == SystemType.Global;
                group.holdPointUpdate = true;
                group.nTextBoxXCoord.Value = group.SelectedPoint.DisplayValueX;
                group.nTextBoxYCoord.Value = group.SelectedPoint.DisplayValueY;
                group.nTextBoxZCoord.Value = group.SelectedPoint.DisplayValueZ;
                group.holdPointUpdate = false;
            }
        }

        private static void OnSelectedPointChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CanvasInputGroup group = sender as CanvasInputGroup;
            CanvasPoint3D point = e.NewValue as CanvasPoint3D;
            if (point != null)
            {
                group.holdPointUpdate = true;
                group.nTextBoxXCoord.Value = point.DisplayValueX;
                group.nTextBoxYCoord.Value = point.DisplayValueY;
                group.nTextBoxZCoord.Value = point.DisplayValueZ;
                group.holdPointUpdate = false;
                // The unit selector is set after the hold flag is cleared.
                group.unitSelector.SelectedUnit = point.Unit;
            }
        }

        private bool holdPointUpdate = false;

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!holdPointUpdate)
            {
                // A missing point is created first because renewSelectedPoint reads
                // SelectedPoint.Unit.
                if (SelectedPoint == null)
                {
                    SelectedPoint = new CanvasPoint3D();
                }
                renewSelectedPoint();
            }
        }

        private void nTextBoxYCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!holdPointUpdate)
            {
                if (SelectedPoint == null)
                {
                    SelectedPoint = new CanvasPoint3D();
                }
                renewSelectedPoint();
            }
        }

        private void nTextBoxZCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!holdPointUpdate)
            {
                if (SelectedPoint == null)
                {
                    SelectedPoint = new CanvasPoint3D();
                }
                renewSelectedPoint();
            }
        }

        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (!holdPointUpdate)
            {
                if (SelectedPoint == null)
                {
                    SelectedPoint = new CanvasPoint3D();
                }
                SelectedPoint.Unit = unitSelector.SelectedUnit;
                // The pick tool is kept in the same unit as the point.
                pickTool.Unit = unitSelector.SelectedUnit;
                renewSelectedPoint();
            }
        }

        private void renewSelectedPoint()
        {
            // Box values are taken to be in the point's current unit and converted to standard
            // units. For example, 250 with a unit of centimeters becomes 2.5 meters. The new point
            // is tied to the active canvas. Assigning it fires OnSelectedPointChanged, which
            // rewrites the boxes under the hold flag.
            SelectedPoint = new CanvasPoint3D(
                Units.ConvertToStandard(nTextBoxXCoord.Value, SelectedPoint.Unit),
                Units.ConvertToStandard(nTextBoxYCoord.Value, SelectedPoint.Unit),
                Units.ConvertToStandard(nTextBoxZCoord.Value, SelectedPoint.Unit),
                    SelectedPoint.Unit, Project.Current.GeometryProject.ActiveCanvas, DisplaySystemType == SystemType.Global, DisplaySystemType == SystemType.Global);
        }

        private void pickTool_Completed(object sender, EventArgs e)
        {
            // A cancelled or empty pick leaves the current point untouched.
            if (pickTool.StartPoint != null && !pickTool.Cancelled)
            {
                // Picked coordinates are passed in as they are, with no unit conversion, and the
                // third flag is always true, unlike in renewSelectedPoint.
                SelectedPoint = new CanvasPoint3D(pickTool.StartPoint.X, pickTool.StartPoint.Y, pickTool.StartPoint.Z, SelectedPoint.Unit, Project.Current.GeometryProject.ActiveCanvas, true, DisplaySystemType == SystemType.Global);
            }
        }
    }
}
