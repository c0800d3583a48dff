/*
 * Panel for entering a circle's center and radius. Changes to these properties redraw a preview
 * circle in the viewport's preview layer, and the add button turns the current values into a
 * circle CGLine handed to the geometry project. Each change of visibility resets the inputs and
 * starts a new CGLine. Hiding also removes the preview and drops the subscription to active-canvas
 * changes, while showing adds it back. A pick tool can measure the radius from the center point,
 * and radii stay in RadiusUnit until entities are built.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common.Units;
using Insight.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using WpfControl = System.Windows.Controls;

namespace Insight.CreateGeometry
{
    public partial class CreateCircleUC : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public CreateCircleUC()
        {
            InitializeComponent();
            // Bindings in the layout resolve against this control's own properties.
            LayoutRoot.DataContext = this;
            Line = new CGLine(Type);
        }

        public Canvas ActiveCanvas { get { return Project.Current.GeometryProject.ActiveCanvas; } }
        /// <summary>
        /// Overridable so a derived control can create a different line type through the same code.
        /// </summary>
        protected virtual AddLineViewModel.LineType Type { get { return AddLineViewModel.LineType.Circle; } }

        private void visibility_Changed(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            Line = new CGLine(Type);
            ResetPoints();
            // The handler is removed on hide and added on show, keeping one subscription per
            // visible period.
            if (!((Boolean)e.NewValue))
            {
                RemoveEntities();
                Insight.ViewModels.AppViewModel.CurrentBase.ActiveCanvasChanged -= GeometryProject_ActiveCanvasChanged;
            }
            else
            {
                Insight.ViewModels.AppViewModel.CurrentBase.ActiveCanvasChanged += GeometryProject_ActiveCanvasChanged;
            }
        }

        private void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            // Rebinding the center to the new canvas and recomputing its global coordinates keeps
            // the preview on the active canvas plane.
            CenterPoint.Canvas = ActiveCanvas;
            CenterPoint.SetGlobalPoints();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CenterPoint");
            RedrawPreview();
        }

        #region CircleProperties
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private CanvasPoint3D centerPoint;
        private SystemType selectedSystemType = SystemType.Global;
        /// <summary>
        /// Falls back to meters when no project settings are loaded.
        /// </summary>
        private Insight.Common.Units.LengthUnit radiusUnit = Project.Current.ProjectSettings == null ? Insight.Common.Units.LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit;
        private double radius = 1.0;
        public SystemType SelectedSystemType
        {
            get => selectedSystemType;
            set
            {
                selectedSystemType = value;
                // UseGlobal is switched before the copy is made, and assigning the copy through
                // CenterPoint raises its change notification and redraws the preview.
                CenterPoint.UseGlobal = selectedSystemType == SystemType.Global;
                CenterPoint = new CanvasPoint3D(CenterPoint,true);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            }
        }
        public CanvasPoint3D CenterPoint
        {
            get => centerPoint;
            set
            {
                centerPoint = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CenterPoint");
                RedrawPreview();
            }
        }
        public LengthUnit RadiusUnit
        {
            get => radiusUnit;
            set
            {
                radiusUnit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RadiusUnit");
                RedrawPreview();
            }
        }
        public double Radius { get => radius;
            set
            {
                // Zero or negative values are ignored without notification or redraw, so the
                // previous radius stays.
                if (value <= 0)
                    return;
                radius = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Radius");
                RedrawPreview();
            }
        }
        private List<Entity> PreviewEntites { get; set; }
        /// <summary>
        /// Runs only while the control is visible; old preview entities are removed before new ones
        /// are generated so previews do not pile up, then the viewport is invalidated.
        /// </summary>
        private void RedrawPreview()
        {
            if (Visibility != System.Windows.Visibility.Visible)
                return;

            if (PreviewEntites != null)
            {
                RemoveEntities();
                AddEntities();
            }
            else
                AddEntities();
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }

        private List<Entity> GenerateEntities()
        {
            List<Entity> entities = new List<Entity>();
            // Returns null for an invalid center, which AddEntities and RemoveEntities treat as no
            // preview.
            if (!CenterPoint.IsValid() || CenterPoint == null)
                return null;
            // The radius is converted from RadiusUnit to standard units and the circle lies in the
            // active canvas plane.
            entities.Add(new Circle(ActiveCanvas.Plane, new Point3D(CenterPoint.X, CenterPoint.Y, CenterPoint.Z), Insight.Common.Units.Units.ConvertToStandard(Radius, RadiusUnit)));
            foreach (Entity entity in entities)
            {
                entity.Color = System.Drawing.Color.Red;
                entity.ColorMethod = colorMethodType.byLayer;
                entity.LineWeight = 3;
                entity.LineWeightMethod = colorMethodType.byLayer;
            }
            return entities;
        }
        private void AddEntities()
        {
            // A null result is stored as well, which makes a later RemoveEntities a no-op.
            PreviewEntites = GenerateEntities();
            if (PreviewEntites != null)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(PreviewEntites, Insight.ViewModels.AppViewModel.Viewport.PreviewLayer, true, true);
        }
        private void RemoveEntities()
        {
            if (PreviewEntites != null)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(PreviewEntites, Insight.ViewModels.AppViewModel.Viewport.PreviewLayer, false, true);
        }

        private void ResetPoints()
        {
            // Raising the system-type change lets bound controls re-read it; the center returns to
            // the origin in the default unit on the active canvas and the radius to 1, each
            // through its setter so the preview is redrawn.
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            CenterPoint = new CanvasPoint3D(Point3D.Origin, Project.Current.ProjectSettings == null ? Insight.Common.Units.LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            this.Radius = 1;
        }
        #endregion

        #region AddLine
        public event System.EventHandler<LineEventArgs> LineAdded;
        private CGLine line { get; set; }
        public CGLine Line { get => line; set { line = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Line"); } }

        private void addCircle_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An invalid center adds nothing and leaves the inputs as they are.
            if (!CenterPoint.IsValid() || CenterPoint == null)
                return;
            // Visible is cleared while the curve and entities are replaced and set again
            // afterward.
            Line.Visible = false;
            Line.Line = new devDept.Eyeshot.Entities.Circle(ActiveCanvas.Plane, CenterPoint, Insight.Common.Units.Units.ConvertToStandard(Radius, RadiusUnit));
            Line.Entities = GenerateEntities();
            Line.Visible = true;
            // The committed entities carry the red preview style from GenerateEntities, with
            // EntityColor set to green.
            Line.EntityColor = System.Drawing.Color.Green;
            // First needs the active layer to be among LayerViewModels, otherwise it throws.
            Line.GeomLayer = Project.Current.GeometryProject.Geometry.LayerViewModels.First(lvm => lvm == Project.Current.GeometryProject.ActiveLayer);
            Project.Current.GeometryProject.Geometry.HandleNewCGLine(Line);

            // Listeners get the committed line before the inputs reset and a fresh CGLine replaces
            // it, so the handed-over object is not reused.
            LineAdded?.Invoke(this, new LineEventArgs(Line));
            ResetPoints();
            Line = null;
            Line = new CGLine(Type);
            // The notification is raised with the geometry project as sender so views bound to its
            // Lines refresh.
            NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Lines");
        }
        #endregion

        #region PickRadiusTool
        private void pickRadiusTool_Completed(object sender, EventArgs e)
        {
            // The measured distance is converted from standard units into RadiusUnit and rounded
            // to two decimals, e.g. 1.23456 becomes 1.23; a result that rounds to 0 is ignored by
            // the Radius setter.
            Radius = Math.Round(Insight.Common.Units.Units.ConvertFromStandard(pickRadiusTool.StartEndDistance, RadiusUnit), 2);
        }

        private void pickRadiusTool_Started(object sender, EventArgs e)
        {
            // Seeding the tool with the center makes the measured distance run from the center.
            pickRadiusTool.AddPoint(CenterPoint);
        }
        #endregion
    }
}
