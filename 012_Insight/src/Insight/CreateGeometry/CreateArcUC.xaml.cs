/*
 * A panel for drawing an arc line either from a center, radius and start and end angles, or
 * through three points. Every input setter redraws a red preview arc on the viewport's preview
 * layer, but only while the panel is visible. Showing the panel resets the inputs and starts
 * listening for active-canvas changes, which re-place the points on the new canvas. Hiding it
 * clears the preview and stops listening. The add button builds the arc into the pending CGLine,
 * colours it green, places it on the active layer and passes it to the geometry. It then raises
 * LineAdded and starts a fresh CGLine.
 */
using Insight.Common;
using devDept.Geometry;
using System.Windows.Controls;
using Insight.ViewModels;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using Insight.Common.Units;

namespace Insight.CreateGeometry
{
    public partial class CreateArcUC : UserControl, INotifyPropertyChanged
    {
        public Canvas ActiveCanvas
        {
            get
            {
                    return Project.Current.GeometryProject.ActiveCanvas;
            }
        }

        /// <summary>
        /// Derived panels can override this to create a different line type, and that type feeds
        /// each new CGLine's name.
        /// </summary>
        protected virtual AddLineViewModel.LineType Type
        {
            get
            {
                return AddLineViewModel.LineType.Arc;
            }
        }

        /// <summary>
        /// Starts as an empty point so CenterPoint is never null before ResetPoints runs; Point0 to
        /// Point2 stay null until then.
        /// </summary>
        private CanvasPoint3D centerPoint = new CanvasPoint3D();

        #region Properties


        // Observable Properties
        #region Create Displays
        // List of types.
        public enum createType { centerAndRadius, threePoints};

        private Dictionary<createType, string> createTypes;
        public Dictionary<createType, string> CreateTypes
        {
            get
            {
                return createTypes;
            }
            set
            {
                createTypes = value;
                PropertyChanged.Raise(this, "CreateTypes");
                RedrawPreview();
            }
        }

        private createType selectedCreateType;
        public createType SelectedCreateType
        {
            get
            {
                return selectedCreateType;
            }
            set
            {
                selectedCreateType = value;
                PropertyChanged.Raise(this, "SelectedCreateType");
                NotifyCreateTypeChanged();
                RedrawPreview();
            }
        }

        private SystemType selectedSystemType = SystemType.Global;
        public SystemType SelectedSystemType
        {
            get
            {
                return selectedSystemType;
            }
            set
            {
                selectedSystemType = value;
                // The current point takes the new global flag and is then rebuilt and reassigned
                // through CenterPoint, which raises the notification and redraws the preview.
                CenterPoint.UseGlobal = selectedSystemType == SystemType.Global;
                CenterPoint = new CanvasPoint3D(CenterPoint, true);
                PropertyChanged.Raise(this, "SelectedSystemType");
            }
        }

        private CanvasPoint3D point0;
        public CanvasPoint3D Point0
        {
            get
            {
                return point0;
            }
            set
            {
                point0 = value;
                PropertyChanged.Raise(this, "Point0");
                RedrawPreview();
            }
        }

        private CanvasPoint3D point1;
        public CanvasPoint3D Point1
        {
            get
            {
                return point1;
            }
            set
            {
                point1 = value;
                PropertyChanged.Raise(this, "Point1");
                RedrawPreview();
            }
        }

        private CanvasPoint3D point2;
        public CanvasPoint3D Point2
        {
            get
            {
                return point2;
            }
            set
            {
                point2 = value;
                PropertyChanged.Raise(this, "Point2");
                RedrawPreview();
            }
        }
        #endregion

        #region Center Displays
        public CanvasPoint3D CenterPoint
        {
            get
            {
                return centerPoint;
            }
            set
            {
                centerPoint = value;
                PropertyChanged.RaiseFromUI(this, "CenterPoint");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Read once when the panel is created, and it is meters when no project settings exist.
        /// </summary>
        private Common.Units.LengthUnit radiusUnit = Project.Current.ProjectSettings == null ? Common.Units.LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit;

        public Common.Units.LengthUnit RadiusUnit
        {
            get
            {
                return radiusUnit;
            }
            set
            {
                radiusUnit = value;
                PropertyChanged.RaiseFromUI(this, "RadiusUnit");
                RedrawPreview();
            }
        }

        private double radius = 1.0;
        public double Radius
        {
            get
            {
                return radius;
            }
            set
            {
                // Zero, negative and NaN values fail the test and are dropped without
                // notification, so the radius stays at its previous positive value.
                if (value > 0.0)
                    radius = value;
                else
                    return;
                PropertyChanged.RaiseFromUI(this, "Radius");
                RedrawPreview();
            }
        }

        private double startAngle = 0.0;
        public double StartAngle
        {
            get
            {
                return startAngle;
            }
            set
            {
                startAngle = value;
                PropertyChanged.RaiseFromUI(this, "StartAngle");
                RedrawPreview();
            }
        }

        /// <summary>
        /// With the start at 0, the default arc spans a quarter turn.
        /// </summary>
        private double endAngle = System.Math.PI / 2.0;
        public double EndAngle
        {
            get
            {
                return endAngle;
            }
            set
            {
                endAngle = value;
                PropertyChanged.RaiseFromUI(this, "EndAngle");
                RedrawPreview();
            }
        }
        #endregion

        /// <summary>
        /// Holds the entities currently drawn on the preview layer, so the next redraw can remove
        /// exactly them.
        /// </summary>
        private List<Entity> PreviewEntites { get; set; }

        private CGLine line { get; set; }
        public CGLine Line
        {
            get
            {
                return line;
            }
            set
            {
                line = value;
                PropertyChanged.Raise(this, "Line");
            }
        }

        #region Visibilities


        /// <summary>
        /// These two values collapse the inputs of the mode not selected. NotifyCreateTypeChanged
        /// refreshes both when the mode changes.
        /// </summary>
        public Visibility CreateByCenterAndRadius
        {
            get
            {
                if (SelectedCreateType == createType.centerAndRadius)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility CreateByThreePoints
        {
            get
            {
                if (SelectedCreateType == createType.threePoints)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        #endregion
        #endregion

        public CreateArcUC()
        {
            InitializeComponent();
            // Skipped in the designer because the body reads the current project and creates a
            // CGLine.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                LayoutRoot.DataContext = this;
                CreateTypes = new Dictionary<createType, string> { { createType.centerAndRadius, "Center and Radius" }, { createType.threePoints, "From Three Points" } };
                Line = new CGLine(Type);
            }
        }

        private void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each show or hide starts a new pending line and restores default inputs. When shown,
            // the points exist before the canvas handler can touch them.
            Line = new CGLine(Type);
            ResetPoints();
            if ((bool)e.NewValue)
                AppViewModel.CurrentBase.ActiveCanvasChanged += GeometryProject_ActiveCanvasChanged;
            else
            {
                RemoveEntities();
                AppViewModel.CurrentBase.ActiveCanvasChanged -= GeometryProject_ActiveCanvasChanged;
            }
        }

        private void GeometryProject_ActiveCanvasChanged(object sender, System.EventArgs e)
        {
            // The points are re-bound to the new canvas and their global coordinates recomputed.
            // Then all four are announced and the preview redrawn once.
            CenterPoint.Canvas = ActiveCanvas;
            Point0.Canvas = ActiveCanvas;
            Point1.Canvas = ActiveCanvas;
            Point2.Canvas = ActiveCanvas;
            CenterPoint.SetGlobalPoints();
            Point0.SetGlobalPoints();
            Point1.SetGlobalPoints();
            Point2.SetGlobalPoints();

            PropertyChanged.RaiseFromUI(this, "CenterPoint");
            PropertyChanged.RaiseFromUI(this, "Point0");
            PropertyChanged.RaiseFromUI(this, "Point1");
            PropertyChanged.RaiseFromUI(this, "Point2");
            RedrawPreview();
        }

        private void RedrawPreview()
        {
            // A hidden panel never touches the viewport, which keeps setters run during
            // construction or while hidden from drawing a preview.
            if (Visibility != Visibility.Visible)
                return;
            // The previous preview is removed before the new one is added, so only one preview arc
            // is on screen.
            if (PreviewEntites != null)
            {
                RemoveEntities();
                AddEntities();
            }
            else
                AddEntities();
            AppViewModel.InvalidateViewport(false);
        }

        private Arc GetArc()
        {
            // Center mode needs a valid center, distinct non-NaN angles and an active canvas. The
            // arc lies in that canvas's plane, and the radius is converted from RadiusUnit to the
            // standard unit. Any failed check yields null.
            if (SelectedCreateType == createType.centerAndRadius)
            {
                if (!(CenterPoint == null) && CenterPoint.IsValid())
                {
                    if (StartAngle != EndAngle && !double.IsNaN(Radius) && !double.IsNaN(startAngle) && !double.IsNaN(endAngle))
                    {
                        if (ActiveCanvas != null)
                            return new Arc(ActiveCanvas.Plane, new devDept.Geometry.Point3D(CenterPoint.X, CenterPoint.Y, CenterPoint.Z), Units.ConvertToStandard(System.Math.Abs(Radius), RadiusUnit), StartAngle, EndAngle);
                        else
                            return null;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            else if (SelectedCreateType == createType.threePoints)
            {
                // Three-point mode needs all three points non-null and valid. An exception from
                // the arc constructor is reported as an error dialog and yields null.
                if (!(Point0 == null) && !(Point1 == null) && !(Point2 == null))
                {
                    if (Point0.IsValid() && Point1.IsValid() && Point2.IsValid())
                    {
                        Arc arc;
                        try
                        {
                            arc = new Arc(new devDept.Geometry.Point3D(Point0.X, Point0.Y, Point0.Z), new devDept.Geometry.Point3D(Point1.X, Point1.Y, Point1.Z), new devDept.Geometry.Point3D(Point2.X, Point2.Y, Point2.Z), false);
                        }
                        catch (System.Exception e)
                        {
                            InsightApp.IssueError(e.Message, "Arc Error", false);
                            arc = null;
                        }
                        return arc;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            else // fail-safe
                return null;
        }

        /// <summary>
        /// Returns null, not an empty list, when no arc can be built. Callers test for null before
        /// using the list.
        /// </summary>
        private List<Entity> GenerateEntities()
        {
            List<Entity> entities = new List<Entity>();
            Arc arc = GetArc();
            if (arc == null)
                return null;
            entities.Add(arc);
            foreach (Entity entity in entities)
            {
                // Preview styling is red with weight 3, set per entity so layer settings do not
                // override it.
                entity.Color = System.Drawing.Color.Red;
                entity.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                entity.LineWeight = 3;
                entity.LineWeightMethod = colorMethodType.byEntity;
            }
            return entities;
        }

        private void AddEntities()
        {
            PreviewEntites = GenerateEntities();
            // Add entities to the preview layer
            if (PreviewEntites != null)
                AppViewModel.Viewport.AddRemoveEntities(PreviewEntites, AppViewModel.Viewport.PreviewLayer, true, true);
        }

        private void RemoveEntities()
        {
            // Remove entities from the preview layer
            if (PreviewEntites != null)
                AppViewModel.Viewport.AddRemoveEntities(PreviewEntites, AppViewModel.Viewport.PreviewLayer, false, true);
        }

        private void ResetPoints()
        {
            PropertyChanged.Raise(this, "SelectedSystemType");
            // Defaults are a center at the origin with radius 1, and points at (0,0,0), (1,0,0)
            // and (0,1,0), all in the default length unit on the active canvas. Start and end
            // angles are kept.
            CenterPoint = new CanvasPoint3D(devDept.Geometry.Point3D.Origin, Project.Current.ProjectSettings == null ? Common.Units.LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            Radius = 1.0;
            Point0 = new CanvasPoint3D(new devDept.Geometry.Point3D(0, 0, 0), Project.Current.ProjectSettings == null ? Common.Units.LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            Point1 = new CanvasPoint3D(new devDept.Geometry.Point3D(1.0, 0, 0), Project.Current.ProjectSettings == null ? Common.Units.LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            Point2 = new CanvasPoint3D(new devDept.Geometry.Point3D(0.0, 1.0, 0), Project.Current.ProjectSettings == null ? Common.Units.LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
        }

        private void pickRadiusTool_Completed(object sender, System.EventArgs e)
        {
            // The picked distance is converted from the standard unit into RadiusUnit and rounded
            // to two decimals. For example, 1.2345 in that unit becomes 1.23.
            Radius = System.Math.Round(Common.Units.Units.ConvertFromStandard(pickRadiusTool.StartEndDistance, RadiusUnit),2);
        }

        private void pickRadiusTool_Started(object sender, System.EventArgs e)
        {
            // Seeding the tool with the center makes the measured distance run from the center to
            // the picked point.
            pickRadiusTool.AddPoint(CenterPoint);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyCreateTypeChanged()
        {
            PropertyChanged.Raise(this, "CreateByCenterAndRadius");
            PropertyChanged.Raise(this, "CreateByThreePoints");
        }

        private void addArc_Click(object sender, RoutedEventArgs e)
        {
            // The line is hidden before its entities are replaced, so the Entities setter only
            // stores the new list without touching the viewport. GetArc runs twice here, so
            // Line.Line and the drawn entity are separate Arc objects.
            Line.Visible = false;
            Line.Line = GetArc();
            Line.Entities = GenerateEntities();
            // When either part is null, nothing is added and the inputs stay as entered.
            if (Line.Line != null && Line.Entities != null)
            {
                Line.Visible = true;
                Line.EntityColor = System.Drawing.Color.Green;
                // The layer view model is the one in the geometry's LayerViewModels equal to the
                // project's active layer.
                Line.GeomLayer = Project.Current.GeometryProject.Geometry.LayerViewModels.First(lvm => lvm == Project.Current.GeometryProject.ActiveLayer);
                Project.Current.GeometryProject.Geometry.HandleNewCGLine(Line);
                LineAdded?.Invoke(this, new LineEventArgs(Line));
                ResetPoints();
                // Setting null before the new line makes bindings see two changes.
                Line = null;
                Line = new CGLine(Type);
                // The change is announced through this panel's event with the geometry project as
                // sender.
                PropertyChanged.Raise(Project.Current.GeometryProject, "Lines");
            }
        }
        internal event System.EventHandler<LineEventArgs> LineAdded;
    }
}
