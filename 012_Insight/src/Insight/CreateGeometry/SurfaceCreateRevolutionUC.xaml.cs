/*
 * A WPF control that builds a surface of revolution by sweeping each picked curve about an axis
 * between a start and an end angle. The resulting meshes are merged, shifted by a translation
 * vector and returned as a translucent preview entity. The axis either comes from a line picked
 * with the axis pick tool (combo index 0) or is typed in through the point and vector inputs. A
 * green axis line on the viewport preview layer is removed and re-added whenever the axis is
 * picked or the active canvas changes. The setters for the axis, point, angles, Closed and
 * translation each call RedrawPreview, so the preview follows every edit.
 */
using Insight.Common;
using Insight.Common.Units;
using Insight.CreateGeometry;
using Insight.Maths;
using Insight.UserInterface;
using Insight.ViewModels;
using devDept.Eyeshot.Entities;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for SurfaceCreateRevolutionUC.xaml
    /// </summary>
    public partial class SurfaceCreateRevolutionUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        protected override AddSurfaceViewModel.SurfaceType Type => AddSurfaceViewModel.SurfaceType.Revolve;
        /// <summary>
        /// Passed unchanged as the boolean argument of Mesh.Revolve.
        /// </summary>
        bool closed = false;
        CanvasVector3D rotationAxis;
        CanvasPoint3D rotationPoint;
        double startAngle;
        double endAngle;
        /// <summary>
        /// Kept after it is added to the preview layer so that RemoveAxisEntity can take this exact
        /// entity out again.
        /// </summary>
        devDept.Eyeshot.Entities.Line AxisLine;
        public bool Closed
        {
            get { return closed; }
            set
            {
                closed = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Closed");
                RedrawPreview();
            }
        }
        /// <summary>
        /// Unlike the geometry setters, this one only notifies and does not redraw the preview.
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
        /// <summary>
        /// Starts at zero, so the revolved mesh is not moved until the user enters a shift.
        /// </summary>
        CanvasVector3D translateVector = new CanvasVector3D(0, 0, 0);
        public CanvasVector3D TranslateVector
        {
            get { return translateVector; }
            set
            {
                translateVector = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "TranslateVector");
                RedrawPreview();
            }
        }

        public override CGSurface Surface
        {
            get => surface;
            set
            {
                surface = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Surface");
                // Also notifies the project's GeometryProject, so anything bound to its Surfaces
                // sees the new surface.
                NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Surfaces");
            }
        }

        public CanvasVector3D RotationAxis
        {
            get { return rotationAxis; }
            set
            {
                rotationAxis = value;
                RedrawPreview();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RotationAxis");
            }
        }
        public CanvasPoint3D RotationPoint
        {
            get { return rotationPoint; }
            set
            {
                rotationPoint = value;
                RedrawPreview();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RotationPoint");
            }
        }

        public double StartAngle
        {
            get { return startAngle; }
            set
            {
                startAngle = value;
                RedrawPreview();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "StartAngle");
            }
        }
        public double EndAngle
        {
            get { return endAngle; }
            set
            {
                endAngle = value;
                RedrawPreview();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "EndAngle");
            }
        }

        /// <summary>
        /// The order matters here. The DataContext and Surface must exist before ResetPoints, whose
        /// property setters raise notifications and redraw the preview.
        /// </summary>
        public SurfaceCreateRevolutionUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            Surface = new CGSurface(Type);
            comboboxAxisPickType.SelectedIndex = 0;
            ResetPoints();
            StartAngle = 0;
            // Angles are in radians, and this default is a full turn. GenerateEntity passes
            // EndAngle - StartAngle as the sweep, so start 0 and end π give a half turn.
            EndAngle = Math.PI * 2;
        }
        protected override Insight.Maths.InsightMesh GenerateEntity()
        {
            // Any missing or invalid input yields null instead of a mesh.
            if (linePickTool.SelectedLines == null)
                return null;
            if (RotationAxis == null || RotationPoint == null)
                return null;
            if (!RotationAxis.IsValid() || !RotationPoint.IsValid())
                return null;
            var mesh = new InsightMesh(devDept.Eyeshot.Entities.meshNatureType.NonSmoothFinned);
            // Each selected entity is treated as a curve and revolved on its own, and the pieces
            // are then joined into one mesh.
            foreach (Entity item in linePickTool.SelectedLines)
            {
                var line = (ICurve)item;
                try
                {
                    devDept.Eyeshot.Entities.Mesh segment = devDept.Eyeshot.Entities.Mesh.Revolve(line, 0.01, StartAngle, EndAngle - StartAngle, RotationAxis, RotationPoint, 60, Closed, devDept.Eyeshot.Entities.meshNatureType.NonSmoothFinned);
                    // Welding merges duplicate vertices inside the segment before it is joined to
                    // the rest.
                    segment.Weld();
                    // The first segment that succeeds seeds the mesh, and later ones are merged
                    // into it.
                    if (mesh.Vertices == null)
                    {
                        mesh.Vertices = segment.Vertices;
                        mesh.Triangles = segment.Triangles;
                    }
                    else
                    {
                        mesh.MergeWith(segment, false);
                    }
                }
                catch (Exception) { }
            }
            // This happens when every curve failed or none were revolved.
            if (mesh.Triangles == null || mesh.Vertices == null)
                return null;
            // The shift is applied after merging, so the whole surface moves as one.
            devDept.Geometry.Translation translation = new devDept.Geometry.Translation(TranslateVector);
            mesh.TransformBy(translation);
            mesh.Regen(1);
            // Alpha 180 makes the red translucent, and byEntity makes the viewport use this color.
            mesh.Color = System.Drawing.Color.FromArgb(180, System.Drawing.Color.Red);
            mesh.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            return mesh;
        }

        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            // The default axis is the X direction through the origin. It uses the project's
            // default length unit, or meters when there are no settings. Assigning through the
            // properties redraws the preview and notifies bindings.
            RotationAxis = new CanvasVector3D(1, 0, 0, Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            RotationPoint = new CanvasPoint3D(new devDept.Geometry.Point3D(0, 0, 0), Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            linePickTool.Deactivate();
            axisPickTool.Deactivate();
            // Both tools are deactivated and cleared, so no earlier pick drives the new surface.
            linePickTool.ClearSelection();
            axisPickTool.ClearSelection();
            RemoveAxisEntity();
        }
        void RemoveAxisEntity()
        {
            // The AxisLine reference is kept after removal. AddAxisEntity replaces it or sets it
            // to null.
            if (AxisLine != null)
            {
                if (ViewModels.AppViewModel.Viewport.Entities.Contains(AxisLine))
                {
                    ViewModels.AppViewModel.Viewport.AddRemoveEntitiesSync(AxisLine, ViewModels.AppViewModel.Viewport.PreviewLayer, false, true);
                }
            }
        }
        void AddAxisEntity()
        {
            if (RotationPoint != null && rotationAxis != null)
            {
                try
                {
                    // The segment runs from the rotation point to that point plus the axis vector.
                    // For example, point (0,0,0) and axis (1,0,0) give a line ending at (1,0,0),
                    // so the drawn length matches the axis length.
                    AxisLine = new devDept.Eyeshot.Entities.Line(RotationPoint, RotationPoint + rotationAxis);
                    AxisLine.Visible = true;
                    AxisLine.Color = System.Drawing.Color.Green;
                    AxisLine.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                    AxisLine.LineWeight = 3;
                    AxisLine.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                    ViewModels.AppViewModel.Viewport.AddRemoveEntitiesSync(AxisLine, ViewModels.AppViewModel.Viewport.PreviewLayer, true, true);
                }
                catch (Exception) { AxisLine = null; }
            }
            else
            {
                AxisLine = null;
            }
        }
        void RefreshAxisEntity()
        {
            // Removing first keeps at most one axis line on the preview layer.
            RemoveAxisEntity();
            AddAxisEntity();
        }
        protected override void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            // Both values are rebound to the new canvas, and their global coordinates are then
            // recomputed from it.
            RotationAxis.Canvas = ActiveCanvas;
            RotationPoint.Canvas = ActiveCanvas;
            RotationAxis.SetGlobalPoints();
            RotationPoint.SetGlobalPoints();
            // Assigning a clone through the setter gives bindings a new instance and also redraws
            // the preview. RotationPoint is only notified, not reassigned.
            RotationAxis = Utilities.DeepClone(RotationAxis);
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RotationAxis");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RotationPoint");
            RefreshAxisEntity();
            RedrawPreview();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Raised before the base handling, so the list of project lines is refreshed whenever
            // visibility changes.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LinesInProject");
            base.visibility_Changed(sender, e);
        }
        void lineSelectionChanged(object sender, EventArgs e)
        {
            RedrawPreview();
        }
        void axisSelectionChanged(object sender, EventArgs e)
        {
            // Only the first picked line is used. With no pick, the current axis is kept, but the
            // axis line and preview are still refreshed.
            if (axisPickTool.SelectedLines.Count > 0)
            {
                // The axis vector runs from the line's start point to its end point, in meters.
                // For example, (1,0,0)→(1,0,2) gives axis (0,0,2). The field is set directly,
                // bypassing its setter.
                rotationAxis = new CanvasVector3D(
                    new LengthVector3D(new devDept.Geometry.Vector3D(((axisPickTool.SelectedLines[0] as devDept.Eyeshot.Entities.ICurve).StartPoint),
                    ((axisPickTool.SelectedLines[0] as devDept.Eyeshot.Entities.ICurve).EndPoint)), LengthUnit.meters), true, true
                    );
                // The rotation point is the line's start point, (1,0,0) in the example above. This
                // setter triggers the redraw, and RotationAxis is notified manually below because
                // its setter was bypassed.
                RotationPoint = new CanvasPoint3D(
                    new LengthPoint3D(((axisPickTool.SelectedLines[0] as devDept.Eyeshot.Entities.ICurve).StartPoint).X, ((axisPickTool.SelectedLines[0] as devDept.Eyeshot.Entities.ICurve).StartPoint).Y, ((axisPickTool.SelectedLines[0] as devDept.Eyeshot.Entities.ICurve).StartPoint).Z, LengthUnit.meters, 2), true, true
                    );
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RotationAxis");
            }
            RefreshAxisEntity();
            RedrawPreview();
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is pick mode: it shows the axis pick controls and hides the typed point and
            // vector inputs. Any other index does the reverse. The null checks let this handler
            // run before all named elements are assigned.
            if ((sender as ComboBox).SelectedIndex == 0)
            {
                if (axisPickTextblock != null)
                {
                    axisPickTextblock.Visibility = Visibility.Visible;
                }
                if (axisPickTool != null)
                {
                    axisPickTool.Visibility = Visibility.Visible;
                }
                if (inputPoint != null)
                {
                    inputPoint.Visibility = Visibility.Collapsed;
                }
                if (inputVector != null)
                {
                    inputVector.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (axisPickTextblock != null)
                {
                    axisPickTextblock.Visibility = Visibility.Collapsed;
                }
                if (axisPickTool != null)
                {
                    axisPickTool.Visibility = Visibility.Collapsed;
                }
                if (inputPoint != null)
                {
                    inputPoint.Visibility = Visibility.Visible;
                }
                if (inputVector != null)
                {
                    inputVector.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
