/*
 * Provides a WPF panel for building a polyline point by point, plus a family of buttons that take
 * over the Eyeshot viewport to pick points for a solid, here a sphere. CreatePolyLineUC keeps an
 * ordered Points collection. Add, insert, replace, move, remove, close and clear actions edit it,
 * or a canvas pick tool fills it, and after each change the panel redraws preview segments on the
 * viewport's preview layer. Add Line turns the points into a LinearPath on a CGLine and hands it
 * to the geometry project. CreateSolidTool, once clicked, routes viewport mouse events and
 * main-window key events to itself, saving the viewport action mode and restoring it on
 * Deactivate. CreateSphereTool goes from choosing a base point to dragging out a radius, with
 * optional snapping to the active canvas grid.
 */
using devDept.Geometry;
using Insight.Geometry;
using Insight.Maths;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Insight.UserInterface;
using System.Drawing;
using devDept.Eyeshot.Entities;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Insight.Common.Units;
using Insight.ViewModels;
using Insight.Common;

namespace Insight.CreateGeometry
{
    public partial class CreatePolyLineUC : UserControl, INotifyPropertyChanged
    {
        private CanvasPoint3D selectedPoint;
        /// <summary>
        /// Setting the system type pushes the global/canvas choice onto every listed point before
        /// bindings are told.
        /// </summary>
        public SystemType SelectedSystemType
        {
            get { return selectedSystemType; }
            set
            {
                selectedSystemType = value;
                NotifySystemChanged();
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedSystemType));
            }
        }
        /// <summary>
        /// Subclasses override this, and its value is passed to every new CGLine this panel
        /// creates.
        /// </summary>
        public virtual AddLineViewModel.LineType Type { get { return AddLineViewModel.LineType.PolyLine; } }
        /// <summary>
        /// Read from the current project on each access, so it always reflects whichever canvas is
        /// active now.
        /// </summary>
        public Canvas ActiveCanvas { get { return Project.Current.GeometryProject.ActiveCanvas; } }
        /// <summary>
        /// ResetPoints replaces this collection with a new instance, so bindings only see the new
        /// one because NotifyChanged raises PropertyChanged for Points.
        /// </summary>
        public ObservableCollection<CanvasPoint3D> Points { get; set; }
        /// <summary>
        /// Filled by the canvas pick tool; PickCanvasTool_PointAdded copies its last entry into
        /// Points.
        /// </summary>
        public ObservableCollection<CanvasPoint3D> PickPoints { get; set; }
        public CanvasPoint3D SelectedPoint
        {
            get { return selectedPoint; }
            set
            {
                selectedPoint = value;

                // Only SelectedPointValid is announced here; SelectedPoint itself raises no change
                // notification.
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedPointValid));
                if (selectedPoint == null)
                {
                    // With no selection, the viewport arrow highlight is turned off.
                    AppViewModel.Viewport.SetArrowHighlight(false);
                }
                else
                {
                    // The viewport highlights a new CanvasPoint3D built from the selection, not
                    // the list item itself.
                    AppViewModel.Viewport.HighlightPoint = new CanvasPoint3D(selectedPoint, true);
                    AppViewModel.Viewport.SetArrowHighlight(true);
                    AppViewModel.InvalidateViewport();
                }
            }
        }

        public CanvasPoint3D PointToAdd
        {
            get { return pointToAdd; }
            set
            {
                pointToAdd = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(PointToAdd));
            }
        }

        /// <summary>
        /// Changing the unit rewrites Unit on every listed point and on PointToAdd, then redraws
        /// the preview and refreshes the list bindings.
        /// </summary>
        public LengthUnit SelectedUnit
        {
            get { return selectedUnit; }
            set
            {
                selectedUnit = value;
                foreach (CanvasPoint3D p in Points)
                {
                    p.Unit = selectedUnit;
                }
                PointToAdd.Unit = selectedUnit;
                RedrawPreview();
                NotifyChanged();
            }
        }
        public bool SelectedPointValid { get { return SelectedPoint != null; } }
        public bool SelectedPointIsSnapped { get { return SelectedPoint != null; } }
        public bool PointListValid { get { return Points != null && Points.Count > 0; } }
        /// <summary>
        /// Compares the first and last points for exact coordinate equality. With a single point,
        /// the point is compared with itself, so the result is true; with none, it is false.
        /// </summary>
        public bool LoopIsClosed
        {
            get
            {
                if (Points != null && Points.Count > 0)
                {
                    int last = Points.Count - 1;
                    return Points[last].X == Points[0].X && Points[last].Y == Points[0].Y && Points[last].Z == Points[0].Z;
                }
                else { return false; }
            }
        }
        public bool LoopIsOpen { get { return !LoopIsClosed; } }
        /// <summary>
        /// The flag is only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool SnapToGrid
        {
            get { return snapToGrid; }
            set
            {
                snapToGrid = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SnapToGrid));
            }
        }
        /// <summary>
        /// Null until the first AddEntities or ResetPoints. While it is null, RedrawPreview does
        /// nothing.
        /// </summary>
        private List<devDept.Eyeshot.Entities.Entity> PreviewEntites { get; set; }
        private SystemType selectedSystemType = SystemType.Global;
        private CanvasPoint3D pointToAdd = new CanvasPoint3D();

        private CGLine line { get; set; }
        public CGLine Line
        {
            get { return line; }
            set
            {
                line = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Line));
            }
        }

        /// <summary>
        /// Starts at the project's default length unit, or meters when the project has no settings
        /// yet.
        /// </summary>
        public LengthUnit selectedUnit = Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit;
        private bool snapToGrid = true;
        /// <summary>
        /// The data context is set on LayoutRoot rather than on the control itself. The collections
        /// and the first CGLine are created after InitializeComponent.
        /// </summary>
        public CreatePolyLineUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            Points = new ObservableCollection<CanvasPoint3D>();
            PickPoints = new ObservableCollection<CanvasPoint3D>();
            Line = new CGLine(Type);
        }
        /// <summary>
        /// Removes the previously added entity objects by reference, then generates and adds a
        /// fresh set from the current Points.
        /// </summary>
        private void RedrawPreview()
        {
            if (PreviewEntites != null)
            {
                RemoveEntities();
                AddEntities();
            }
        }
        /// <summary>
        /// Builds one segment per pair of neighbouring points. For example, points A, B, C give two
        /// lines, A-B and B-C, and fewer than two points give an empty list.
        /// </summary>
        protected virtual List<devDept.Eyeshot.Entities.Entity> GenerateEntities()
        {
            var list = new List<devDept.Eyeshot.Entities.Entity>();
            for (int i = 0; i < Points.Count; i++)
            {
                if (i > 0)
                {
                    list.Add(new devDept.Eyeshot.Entities.Line(Points[i - 1].DeepClone(), Points[i].DeepClone()));
                }
            }
            foreach (var ent in list)
            {
                ent.Color = System.Drawing.Color.Red;
                // With color and line weight methods set to byLayer, the layer's settings govern
                // how these entities are drawn.
                ent.ColorMethod = colorMethodType.byLayer;
                ent.LineWeight = 3;
                ent.LineWeightMethod = colorMethodType.byLayer;
            }
            return list;
        }
        private void AddEntities()
        {
            // The list is kept so RemoveEntities can later take exactly these objects back out of
            // the viewport.
            PreviewEntites = GenerateEntities();
            AppViewModel.Viewport.AddRemoveEntities(PreviewEntites, AppViewModel.Viewport.PreviewLayer, true, true);
        }
        private void RemoveEntities()
        {
            if (PreviewEntites != null)
            {
                AppViewModel.Viewport.AddRemoveEntities(PreviewEntites, AppViewModel.Viewport.PreviewLayer, false, true);
            }
        }
        private void AddPoint(devDept.Geometry.Point3D p)
        {
            Points.Add(new CanvasPoint3D(p, SelectedUnit));
            // The first point yields no segment, but calling AddEntities sets PreviewEntites, so
            // later changes go through RedrawPreview.
            if (Points.Count == 1)
            {
                AddEntities();
            }
            else
            {
                RedrawPreview();
            }
            NotifyChanged();
        }
        private void ReplacePoint(int index, LengthPoint3D p)
        {
            if (index < Points.Count - 1)
            {
                Points[index] = new CanvasPoint3D(p, true, true);
                RedrawPreview();
                NotifyChanged();
            }
        }
        /// <summary>
        /// The Contains check makes removing a point that is no longer in the list a no-op.
        /// </summary>
        private void RemovePoint(CanvasPoint3D p)
        {
            if (Points.Contains(p))
            {
                Points.Remove(p);
                RedrawPreview();
                NotifyChanged();
            }
        }
        /// <summary>
        /// Appends a point built from the first one when there are at least two points and the loop
        /// is open. For example, A, B, C becomes A, B, C, A, and the preview gains the closing
        /// segment C-A.
        /// </summary>
        private void ClosePoints()
        {
            if (Points != null && Points.Count > 1 && LoopIsClosed == false)
            {
                // Going through AddPoint refreshes the preview and raises LoopIsClosed and
                // LoopIsOpen, so the close state updates in the UI.
                AddPoint(new CanvasPoint3D(Points[0], true));
            }
        }
        private void clearAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetPoints();
        }
        /// <summary>
        /// Every show or hide starts a fresh CGLine and clears the points.
        /// </summary>
        private void visibility_Changed(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            Line = new CGLine(Type);
            ResetPoints();
            // When hidden, the preview is removed and the canvas handler is detached, so canvas
            // switches while hidden do not touch the points.
            if ((bool)e.NewValue == false)
            {
                RemoveEntities();
                AppViewModel.CurrentBase.ActiveCanvasChanged -= GeometryProject_ActiveCanvasChanged;
            }
            else
            {
                AppViewModel.CurrentBase.ActiveCanvasChanged += GeometryProject_ActiveCanvasChanged;
            }
        }
        /// <summary>
        /// Rebinds every point and PointToAdd to the newly active canvas and recomputes their
        /// global coordinates. Display strings are re-raised with each point as the sender, and the
        /// preview is redrawn at the new positions.
        /// </summary>
        private void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            foreach (var v in Points)
            {
                v.Canvas = ActiveCanvas;
                v.SetGlobalPoints();
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, v, nameof(v.DisplayString));
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, v, nameof(v.DisplayStringWithUnits));
            }

            PointToAdd.Canvas = ActiveCanvas;
            PointToAdd.SetGlobalPoints();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(PointToAdd));
            RedrawPreview();
        }
        /// <summary>
        /// Clears the panel back to an empty list with PointToAdd at the origin, keeping its unit.
        /// </summary>
        private void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedSystemType));
            Points = new ObservableCollection<CanvasPoint3D>();
            // Both global flags follow the selected system type, so a Global selection gives a
            // point expressed globally.
            PointToAdd = new CanvasPoint3D(devDept.Geometry.Point3D.Origin, PointToAdd.Unit, SelectedSystemType == SystemType.Global, SelectedSystemType == SystemType.Global);
            RemoveEntities();
            // An empty, non-null list keeps RedrawPreview active for the next points.
            PreviewEntites = new List<devDept.Eyeshot.Entities.Entity>();
            NotifyChanged();
        }

        private void removeSelected_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SelectedPoint != null)
            {
                RemovePoint(SelectedPoint);
            }
            NotifyChanged();
        }
        /// <summary>
        /// Raising Points here is what lets bindings switch to a collection that ResetPoints
        /// replaced. The validity and loop flags are recomputed from their getters when read.
        /// </summary>
        private void NotifyChanged()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Points));
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedPointValid));
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(PointListValid));
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(LoopIsClosed));
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(LoopIsOpen));
        }

        /// <summary>
        /// Moves the selection one place earlier and wraps around at the start. With four points,
        /// the point at index 0 moves to index 3.
        /// </summary>
        private void moveSelectedUp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SelectedPoint != null && Points.Count > 1)
            {
                int oldIndex = Points.IndexOf(SelectedPoint);
                int newIndex = oldIndex - 1;
                if (oldIndex == 0)
                {
                    newIndex = Points.Count - 1;
                }
                Points.Move(oldIndex, newIndex);
                NotifyChanged();
                RedrawPreview();
            }
        }

        /// <summary>
        /// Moves the selection one place later and wraps around at the end. With four points, the
        /// point at index 3 moves to index 0.
        /// </summary>
        private void moveSelectedDown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SelectedPoint != null && Points.Count > 1)
            {
                int oldIndex = Points.IndexOf(SelectedPoint);
                int newIndex = oldIndex + 1;
                if (oldIndex == Points.Count - 1)
                {
                    newIndex = 0;
                }
                Points.Move(oldIndex, newIndex);
                NotifyChanged();
                RedrawPreview();
            }
        }

        /// <summary>
        /// Inserts before the selected point, or appends when nothing is selected. If the selection
        /// is at index 2, the new point takes index 2 and the selection shifts to index 3.
        /// </summary>
        private void addPoint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CanvasPoint3D newPoint = new CanvasPoint3D(PointToAdd, true);
            if (SelectedPoint != null)
            {
                Points.Insert(Points.IndexOf(SelectedPoint), newPoint);
            }
            else
            {
                Points.Add(newPoint);
            }
            // After each add, the entry point is reset to the origin, keeping its unit.
            PointToAdd = new CanvasPoint3D(devDept.Geometry.Point3D.Origin, PointToAdd.Unit, SelectedSystemType == SystemType.Global, SelectedSystemType == SystemType.Global);
            NotifyChanged();
            RedrawPreview();
        }

        /// <summary>
        /// Overwrites the selected point in place, or appends when nothing is selected.
        /// </summary>
        private void replacePoint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CanvasPoint3D newPoint = new CanvasPoint3D(PointToAdd, true);
            if (SelectedPoint != null)
            {
                Points[Points.IndexOf(SelectedPoint)] = newPoint;
            }
            else
            {
                Points.Add(newPoint);
            }
            PointToAdd = new CanvasPoint3D(devDept.Geometry.Point3D.Origin, PointToAdd.Unit, SelectedSystemType == SystemType.Global, SelectedSystemType == SystemType.Global);
            NotifyChanged();
            RedrawPreview();
        }
        /// <summary>
        /// Only the listed points are updated; PointToAdd keeps its current setting until it is
        /// next recreated.
        /// </summary>
        private void NotifySystemChanged()
        {
            bool useGlobal = SelectedSystemType == SystemType.Global;
            foreach (var v in Points)
            {
                v.UseGlobal = useGlobal;
            }
        }

        /// <summary>
        /// Commits the line, clears the panel, and starts a new CGLine for the next line.
        /// </summary>
        private void addLine_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddLineToProject();

            ResetPoints();
            // Setting Line to null and then to a new instance makes Line raise two change
            // notifications in a row.
            Line = null;
            Line = new CGLine(Type);

            // This notification is raised with the geometry project as the sender, for the name of
            // its Lines collection.
            NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, nameof(Project.Current.GeometryProject.Geometry.Lines));
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Line));
        }

        /// <summary>
        /// Builds the committed line from the current points. The path is a LinearPath over the
        /// points, and the segment entities come from GenerateEntities.
        /// </summary>
        protected virtual void AddLineToProject()
        {
            Line.Visible = false;
            // ToList<Point3D> treats each CanvasPoint3D as a Point3D for the LinearPath
            // constructor.
            Line.Line = new devDept.Eyeshot.Entities.LinearPath(Points.ToList<devDept.Geometry.Point3D>());
            Line.Entities = GenerateEntities();
            Line.Visible = true;
            Line.EntityColor = System.Drawing.Color.Green;

            // First throws InvalidOperationException if no layer view model equals the active
            // layer.
            Line.GeomLayer = Project.Current.GeometryProject.Geometry.LayerViewModels.First(lvm => lvm == Project.Current.GeometryProject.ActiveLayer);
            Project.Current.GeometryProject.Geometry.HandleNewCGLine(Line);
            // LineAdded fires only after the geometry project has handled the new line.
            LineAdded?.Invoke(this, new LineEventArgs(Line));
        }

        /// <summary>
        /// Copies the most recent pick into Points.
        /// </summary>
        private void PickCanvasTool_PointAdded(object sender, EventArgs e)
        {
            Points.Add(new CanvasPoint3D (PickPoints[PickPoints.Count - 1], true));
            NotifyChanged();
            RedrawPreview();
        }
        private void PickCanvasTool_PointRemoved(object sender, EventArgs e)
        {
            // Drops the last point in the list when the pick tool reports a removal.
            Points.RemoveAt(Points.Count - 1);
            NotifyChanged();
            RedrawPreview();
        }

        private void closePolygon_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClosePoints();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual event EventHandler<LineEventArgs> LineAdded;
    }


    /// <summary>
    /// Abstract button that turns into the active pick tool when clicked. Subclasses supply the
    /// mouse handlers and the solid mode, and this base class handles subscription, Escape, Ctrl
    /// and G keys, grid snapping and the preview highlight.
    /// </summary>
    public abstract class CreateSolidTool : Button, IPickTool
    {
        protected bool pickSuspended;
        protected devDept.Eyeshot.actionType prePickActionType;
        /// <summary>
        /// Scratch point that subclasses fill through ScreenToWorld and share between their mouse
        /// handlers.
        /// </summary>
        protected Point3D canvasPoint;

        public abstract CreateSolidMode MainWindowSolidMode { get; }

        public abstract string Instructions { get; set; }

        protected abstract void createSolidMouseUp(object sender, System.Windows.Forms.MouseEventArgs e);
        protected abstract void createSolidMouseMove(object sender, System.Windows.Forms.MouseEventArgs e);

        protected Canvas activeCanvas { get { return Project.Current.GeometryProject.ActiveCanvas; } }
        protected Grid activeGrid { get { return Project.Current.GeometryProject.ActiveGrid; } }

        bool snapToGrid = true;
        public bool IsSnappable { get { return true; } }
        public bool SnapToGrid
        {
            get { return snapToGrid; }
            set
            {
                snapToGrid = value;
            }
        }
        /// <summary>
        /// While suspended, the viewport's saved action mode is back in effect; when resumed, the
        /// action mode is set to None so mouse input goes to the tool.
        /// </summary>
        public bool PickSuspended
        {
            get { return pickSuspended; }
            set
            {
                pickSuspended = value;

                AppViewModel.Viewport.ActionMode = pickSuspended ? prePickActionType : devDept.Eyeshot.actionType.None;

                AppViewModel.InvalidateViewport();
            }
        }
        /// <summary>
        /// Defaults to 3; nothing in this class reads it.
        /// </summary>
        int pointLimit = 3;
        public int PointLimit
        {
            get { return pointLimit; }
            set
            {
                pointLimit = value;
            }
        }
        /// <summary>
        /// These IPickTool flags are fixed, and their setters ignore any value.
        /// </summary>
        public bool IsLimited { get { return true; } set { } }
        public bool CanLoop { get { return false; } set { } }
        public bool Cancelled { get; set; }
        public bool SnapToAxis { get { return false; } set { } }
        public bool ShowDelta { get { return false; } set { } }

        /// <summary>
        /// An internal constructor means only types in this assembly can derive from this class.
        /// </summary>
        internal CreateSolidTool()
        {
        }

        /// <summary>
        /// Activate runs before base.OnClick, so Click handlers see the tool already active.
        /// </summary>
        protected override void OnClick()
        {
            Activate();
            base.OnClick();
        }

        /// <summary>
        /// Resets other pick tools first, then registers this tool with the viewport and attaches
        /// the mouse, key and focus handlers.
        /// </summary>
        protected virtual void Activate()
        {
            AppViewModel.Viewport.ResetAllPickTools();

            SnapToGrid = true;
            pickSuspended = false;
            AppViewModel.Viewport.SetPickHighlight(false);
            AppViewModel.Viewport.CreateSolidTool = this;
            AppViewModel.Viewport.PickTool = this;
            AppViewModel.Viewport.CreateSolidMode = MainWindowSolidMode;
            AppViewModel.Viewport.MouseMove += createSolidMouseMove;
            AppViewModel.Viewport.MouseUp += createSolidMouseUp;
            Application.Current.MainWindow.KeyUp += createSolidKeyUp;
            AppViewModel.Viewport.LostFocus += EyeshotWindow_LostFocus;
            // The current action mode is saved before being set to None, so Deactivate and
            // PickSuspended can restore it.
            prePickActionType = AppViewModel.Viewport.ActionMode;
            AppViewModel.Viewport.ActionMode = devDept.Eyeshot.actionType.None;
            AppViewModel.Viewport.SetPickHighlight(true);
            PickStarted?.Invoke(this, new EventArgs());
            AppViewModel.InvalidateViewport();
        }

        private void EyeshotWindow_LostFocus(object sender, EventArgs e)
        {
            Deactivate();
        }

        /// <summary>
        /// Escape marks the pick as cancelled and ends it, Ctrl toggles suspension, and G toggles
        /// grid snapping.
        /// </summary>
        protected virtual void createSolidKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Cancelled = true;
                Deactivate();
            }
            else if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                PickSuspended = !PickSuspended;
            }
            else if (e.Key == System.Windows.Input.Key.G)
            {
                SnapToGrid = !SnapToGrid;
            }
        }

        /// <summary>
        /// Detaches the handlers, restores the saved action mode, clears the viewport's pick tool
        /// references and mode, and then raises PickCompleted.
        /// </summary>
        public virtual void Deactivate(bool unCheck = true)
        {
            UnsubscribeAll();

            AppViewModel.Viewport.ActionMode = prePickActionType;
            AppViewModel.Viewport.SetPickHighlight(false);
            AppViewModel.Viewport.CanvasPickTool = null;
            AppViewModel.Viewport.PickTool = null;
            AppViewModel.Viewport.CreateSolidMode = CreateSolidMode.None;
            PickCompleted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Moves the viewport's highlight point to p, creating it only on first use. A null p
        /// leaves the highlight unchanged.
        /// </summary>
        protected virtual void HighlightPreviewPoint(Point3D p, LengthUnit unit, bool useGlobal = true)
        {
            if (p == null)
            {
                return;
            }

            if (AppViewModel.Viewport.HighlightPoint == null)
            {
                AppViewModel.Viewport.HighlightPoint = new CanvasPoint3D(p, unit, true, useGlobal);
            }
            else
            {
                AppViewModel.Viewport.HighlightPoint.X = p.X;
                AppViewModel.Viewport.HighlightPoint.Y = p.Y;
                AppViewModel.Viewport.HighlightPoint.Z = p.Z;
                if (!useGlobal)
                {
                    // In canvas display, the canvas coordinates are recomputed after the global X,
                    // Y and Z change.
                    AppViewModel.Viewport.HighlightPoint.SetCanvasPoints();
                }
            }
            if (AppViewModel.Viewport.HighlightPoint.UseGlobal != useGlobal)
            {
                AppViewModel.Viewport.HighlightPoint.UseGlobal = useGlobal;
            }
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Expresses p in canvas-plane coordinates, rounds X and Y to the nearest multiple of the
        /// minor grid spacing, sets Z to 0, and converts back to global. With a spacing of 0.5,
        /// (1.3, -0.2, 0.4) becomes (1.5, 0, 0). Math.Round rounds ties to even, so 0.25 becomes 0.
        /// </summary>
        protected Point3D SnapPointToGrid(Point3D p, Plane plane = null)
        {
            if (!SnapToGrid || p == null) { return p; }

            var gridSpacing = activeGrid.MinorGridSpacing.Value;
            var pt = plane == null ? Canvas.ChangeBasisToCanvas(p, activeCanvas.Plane) : Canvas.ChangeBasisToCanvas(p, plane);
            var ptNew = new Point3D(Math.Round(pt.X / gridSpacing) * gridSpacing, Math.Round(pt.Y / gridSpacing) * gridSpacing, 0.0);

            return plane == null ? Canvas.ChangeBasisToGlobal(ptNew, activeCanvas.Plane) : Canvas.ChangeBasisToGlobal(ptNew, plane);
        }

        /// <summary>
        /// Removes every handler Activate attached, so calling Deactivate repeatedly leaves nothing
        /// subscribed.
        /// </summary>
        protected virtual void UnsubscribeAll()
        {
            AppViewModel.Viewport.SetPickHighlight(false);
            AppViewModel.Viewport.MouseMove -= createSolidMouseMove;
            AppViewModel.Viewport.MouseUp -= createSolidMouseUp;
            Application.Current.MainWindow.KeyUp -= createSolidKeyUp;
            AppViewModel.Viewport.LostFocus -= EyeshotWindow_LostFocus;
        }

        internal event EventHandler PickStarted;
        internal event EventHandler PickCompleted;

    }

    /// <summary>
    /// Two-stage sphere picker. Mouse moves track a base point on the active canvas until a left
    /// click confirms it; after that, mouse moves set Radius as the distance from the base point,
    /// and a second click ends the tool.
    /// </summary>
    class CreateSphereTool : CreateSolidTool
    {
        bool basePointConfirmed;
        bool radiusConfirmed;
        /// <summary>
        /// Dependency properties let the base point, radius, unit and display system be bound from
        /// XAML.
        /// </summary>
        internal static readonly DependencyProperty BasePointProperty = DependencyProperty.Register("BasePoint", typeof(CanvasPoint3D), typeof(CreateSphereTool));
        internal static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(CreateSphereTool));
        internal static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(LengthUnit), typeof(CreateSphereTool));
        internal static readonly DependencyProperty DisplaySystemProperty = DependencyProperty.Register("DisplaySystem", typeof(SystemType), typeof(CreateSphereTool));

        internal CreateSphereMode Mode { get; set; }

        public override CreateSolidMode MainWindowSolidMode => CreateSolidMode.Sphere;
        public override string Instructions { get { return "Use the tool to create the sphere."; } set { } }
        public CanvasPoint3D BasePoint
        {
            get { return (CanvasPoint3D)GetValue(BasePointProperty); }
            set { SetValue(BasePointProperty, value); }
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

        internal CreateSphereTool()
        {
        }

        /// <summary>
        /// Supplies a base point if none is set and resets a non-positive radius to 1.0, then
        /// starts in base-point mode.
        /// </summary>
        protected override void Activate()
        {
            if (BasePoint == null)
            {
                BasePoint = new CanvasPoint3D();
            }
            if (Radius <= 0.0)
            {
                Radius = 1.0;
            }
            Mode = CreateSphereMode.BasePoint;

            base.Activate();
        }

        protected override void createSolidMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var mouseLoc = e.Location;
            if (!pickSuspended && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // A click advances only if the last mouse move hit the canvas plane; clicks while
                // suspended or with other buttons are ignored.
                if (Mode == CreateSphereMode.BasePoint && basePointConfirmed)
                {
                    Mode = CreateSphereMode.Radius;
                }
                else if (Mode == CreateSphereMode.Radius && Radius > 0.0 && radiusConfirmed)
                {
                    Deactivate();
                }
            }
        }

        protected override void createSolidMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var mouseLoc = e.Location;
            if (!pickSuspended)
            {
                if (Mode == CreateSphereMode.BasePoint)
                {
                    // ScreenToWorld reports whether the cursor ray meets the canvas plane. On a
                    // miss the flag stays false and the base point stays unchanged.
                    basePointConfirmed = AppViewModel.Viewport.ScreenToWorld(mouseLoc, activeCanvas.Plane, out canvasPoint);
                    if (!basePointConfirmed) { return; }

                    if (SnapToGrid)
                    {
                        canvasPoint = SnapPointToGrid(canvasPoint);
                    }

                    HighlightPreviewPoint(canvasPoint, Unit, DisplaySystem == SystemType.Global);

                    // Each move replaces BasePoint with a new object, so bindings to it are
                    // notified.
                    BasePoint = new CanvasPoint3D(canvasPoint, Unit, true, DisplaySystem == SystemType.Global);
                }
                else if (Mode == CreateSphereMode.Radius)
                {
                    // A miss here keeps the previous radius and blocks the finishing click.
                    radiusConfirmed = AppViewModel.Viewport.ScreenToWorld(mouseLoc, activeCanvas.Plane, out canvasPoint);
                    if (!radiusConfirmed) { return; }

                    canvasPoint = SnapPointToGrid(canvasPoint);

                    HighlightPreviewPoint(canvasPoint, Unit, DisplaySystem == SystemType.Global);

                    AppViewModel.Viewport.ScreenToWorld(mouseLoc, activeCanvas.Plane, out canvasPoint);

                    if (SnapToGrid)
                    {
                        canvasPoint = SnapPointToGrid(canvasPoint);
                    }
                    // A cursor exactly on the base point leaves the previous radius in place, so
                    // Radius never becomes zero from this handler.
                    if (Point3D.Distance(canvasPoint, BasePoint) > 0.0)
                    {
                        Radius = Point3D.Distance(canvasPoint, BasePoint);
                    }

                }
            }
        }

    }

}
