/*
 * Represents a point-shaped monitor in the CFD project. It keeps a validated 3D location, draws it
 * as a small three-line cross, and keeps up to three labels (name, preview and info) anchored to
 * that location. Every route that moves the point (the Point setter, HandleChangeToPoint and
 * Transform) re-anchors whichever labels exist. The setter route also raises the shared PointMoved
 * event once the point belongs to the current project. The info label is not serialized, so
 * CompleteDeserialization, AddAllEntitiesAfterDeserialization and deep cloning rebuild it, along
 * with the drawing entities. Project membership means being in
 * CFDProject.CurrentCFDProject.MonitorPoints and having a database record, which are added and
 * removed in separate steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Insight.Common.Interfaces;
using System.Runtime.Serialization;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using devDept.Eyeshot.Entities;
using InFlux.ViewModels;
using Insight.ViewModels;
using Insight.UserInterface.Custom_Editors;
using Insight.UserInterface;
using devDept.Geometry;
using devDept.Eyeshot.Labels;
using Insight.Risk;

namespace Insight.CFD.PostProcessing
{
    [Serializable]
    [DisplayName("Monitor Point")]
    public class MonitorPoint : Monitor, INotifyPropertyChanged, IAnalysisObject, IUpToDate, IDeserializationCallback, ITranslate, IRotate, ICopy, IHighlight, IInfoLabel
    {
        /// <summary>
        /// Setting the name also pushes it into the name label text and into the info label text.
        /// If the info label doesn't exist yet, it is created here, which is what happens on the
        /// first assignment in the constructor.
        /// </summary>
        [Category("Information"),
        Description("The name of the monitor.")]
        public override string Name
        {
            get { return name; }
            set {
                this.name = value;
                NotifyChanged("Name");
                if (MonitorLabel != null)
                {
                    MonitorLabel.Text = this.Name;
                    Insight.ViewModels.AppViewModel.InvalidateViewport(false);
                }
                UpdateInfoText();
            }
        }

        /// <summary>
        /// Values failing IsValid are dropped without notice, leaving the previous location and
        /// raising no change event. Accepted values go through HandleChangeToPoint so the labels
        /// follow and PointMoved can fire.
        /// </summary>
        [Category("Placement and Size"),
        DisplayName("Location"),
        Description("The location of the monitor point."),
        Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point
        {
            get { return point; }
            set
            {
                if (value.IsValid())
                {
                    this.point = value;
                    NotifyChanged("Point");
                    HandleChangeToPoint();
                }
            }
        }
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static, so one subscriber hears about every monitor point. It is raised only from
        /// HandleChangeToPoint, and only for points already in the current project.
        /// </summary>
        [field: NonSerialized]
        public static event EventHandler PointMoved;
        [NonSerialized]
        internal bool infoLabelVisible;
        /// <summary>
        /// The label is shown only when both this flag and the point's Visible are true. If no
        /// viewport exists yet, the flag is stored but nothing is shown or hidden.
        /// </summary>
        [Browsable(false)]
        public bool InfoLabelVisible
        {
            get { return infoLabelVisible; }
            set {
                infoLabelVisible = value;
                if (InFlux.ViewModels.AppViewModel.Viewport != null)
                {
                    InFlux.ViewModels.AppViewModel.Viewport.SetLabelVisibility(InfoLabel, value && this.Visible, true);
                }
            }
        }

        [NonSerialized]
        private LeaderAndText infoLabel;
        [Browsable(false)]
        public LeaderAndText InfoLabel
        {
            get { return infoLabel; }
            set { infoLabel = value; }
        }

        /// <summary>
        /// Builds a new one-element list on each read, so callers can change it without touching
        /// the point's own data.
        /// </summary>
        [Browsable(false)]
        public List<LengthPoint3D> HoverPoints
        {
            get { return new List<LengthPoint3D>(1) { Point }; }
        }

        /// <summary>
        /// Returns false rather than throwing when the current project has no monitor point list
        /// yet.
        /// </summary>
        [Browsable(false)]
        internal override bool InProject
        {
            get
            {
                return CFDProject.CurrentCFDProject.MonitorPoints != null ? CFDProject.CurrentCFDProject.MonitorPoints.Contains(this) : false;
            }
        }
        Color color = Color.Chartreuse;
        LengthPoint3D point = new LengthPoint3D(0, 0, 0);

        internal MonitorPoint()
        { }

        internal MonitorPoint(LengthPoint3D p, string name = null, MonitorGroup group = null) : this(p.X, p.Y, p.Z, name, group)
        { }

        internal MonitorPoint(MonitorPoint another) : this(another.point, another.Name, another.Group)
        { }

        internal MonitorPoint(double x, double y, double z, string name) : this(x, y, z, name, null)
        { }

        /// <summary>
        /// Order matters here. The name setter runs before the point is set, so the info label it
        /// creates starts at the default origin, and InstantiateLabels also anchors the name label
        /// there; the later Point assignment moves them. The default name numbers from the current
        /// list count, so with four points already in the project it becomes "Monitor Point 05".
        /// The point is created hidden. CreateInfoLabel at the end replaces the info label made by
        /// the name setter with one at the final location and text.
        /// </summary>
        internal MonitorPoint(double x, double y, double z, string name = null, MonitorGroup group = null)
        {
            this.Color = color;
            this.Name = name == null ? "Monitor Point " + (CFDProject.CurrentCFDProject.MonitorPoints.Count + 1).ToString("00") : name;
            this.InstantiateLabels();
            this.HandleChangeToPoint();
            this.Point = new LengthPoint3D(x, y, z, LengthUnit.meters, 2);
            this.Group = group;
            this.Entities = GenerateEntities(this.EntityColor);
            this.Visible = false;
            this.IsUpToDate = true;

            this.CreateInfoLabel();

            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Adds to the project list and writes a database record. RemoveFromContainer undoes only
        /// the list part, so Remove deletes the database record separately.
        /// </summary>
        internal override void AddToContainer()
        {
            // No need for the casing because monitor point lists dont need to be rebuilt
            CFDProject.CurrentCFDProject.MonitorPoints.Add(this);
            this.AddToDb();
        }

        internal override void RemoveFromContainer()
        {
            // No need for the casing because monitor point lists dont need to be rebuilt
            CFDProject.CurrentCFDProject.MonitorPoints.Remove(this);
        }

        /// <summary>
        /// Instantiates and stores the monitor points' labels
        /// </summary>
        internal override void InstantiateLabels()
        {
            this.MonitorLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(Point), this.Name, true, false);
        }

        internal override void CreatePreviewLabel()
        {
            this.PreviewLabel = ProjectOptions.DefaultLabel(this.Point, "Preview: Monitor Point", true, false);
        }

        /// <summary>
        /// Preview the monitor point, including its name and all its named locations in the viewport
        /// </summary>
        public void Preview()
        {
            // Preview geometry is drawn in half-transparent red (alpha 128) on the viewport's
            // preview layer, apart from the point's own entities.
            var entities = GenerateEntities(Color.FromArgb(128, Color.Red));

            // Adds the entities and calls Regen
            InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(entities, InFlux.ViewModels.AppViewModel.Viewport.PreviewLayer, true, false);

            if (this.PreviewLabel != null)
            {
                this.PreviewLabel.AnchorPoint = this.Point;
                this.PreviewLabel.Visible = true;
            }

            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Does nothing for a point that is not in the current project. Otherwise it removes the
        /// point from the list, the database, every saved gas detector layout, the viewport
        /// entities and the name label. It then refreshes groups, active windows and the display.
        /// </summary>
        public override void Remove(object param)
        {
            // If it's not in the project, don't bother with deletion code
            if (this.InProject)
            {
                // Remove it from its container
                this.RemoveFromContainer();
                this.DeleteFromDb();

                if (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts != null)
                {
                    // Make sure no layouts have a reference to it
                    CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.ToList().ForEach(d => d.Remove(this));
                }

                // Remove the entities from the viewport
                this.RemoveEntities(false);
                MonitorGroup.NotifyGroupChanged(); // We have to do this because the count on MonitorGroupsCVS is different

                InFlux.ViewModels.AppViewModel.Viewport.RemoveLabel(this.MonitorLabel, autoInvalidateViewport: false);
                Monitor.UpdateActiveWindows(this, false);
                Insight.ViewModels.AppViewModel.InvalidateViewport(false);
                Project.Current.NotifyDisplayObjectsChanged(true);
            }
        }

        #region Overrides

        internal override List<Point3D> GetPickPoints()
        {
            return new List<Point3D>(1) { Point };
        }

        /// <summary>
        /// Builds three axis-aligned lines, each 2 × radius = 1 long, crossing at the point. For a
        /// point at (2, 3, 4), the X line runs from (1.5, 3, 4) to (2.5, 3, 4). Each line gets the
        /// passed colour, so the same geometry serves normal display and the red preview.
        /// </summary>
        internal override List<Entity> GenerateEntities(Color color)
        {
            List<Entity> list = new List<Entity>();
            double radius = 0.5;

            // draw 3 lines through the middle of the point
            list.Add(new Line(Point.X - radius, Point.Y, Point.Z, (Point.X + radius), Point.Y, Point.Z));
            list.Add(new Line(Point.X, Point.Y + radius, Point.Z, Point.X, Point.Y - radius, Point.Z));
            list.Add(new Line(Point.X, Point.Y, Point.Z + radius, Point.X, Point.Y, Point.Z - radius));

            for (int i = 0; i < list.Count; i++)
            {
                list[i].ColorMethod = colorMethodType.byLayer;
                list[i].Color = color;
            }

            return list;
        }

        /// <summary>
        /// Runs the base handling first, then re-anchors each label that exists. The info label
        /// also gets its text refreshed so the coordinates it shows match the new location.
        /// PointMoved is raised only for points in the current project.
        /// </summary>
        public override void HandleChangeToPoint()
        {
            base.HandleChangeToPoint();

            if (this.MonitorLabel != null)
            {
                this.MonitorLabel.AnchorPoint = this.Point;
            }

            if (this.PreviewLabel != null)
            {
                this.PreviewLabel.AnchorPoint = this.Point;
            }

            if (this.InfoLabel != null)
            {
                this.InfoLabel.AnchorPoint = this.Point;
                this.UpdateInfoText();
            }
            
            if (InProject)
            {
                PointMoved?.Invoke(this, null);
            }
        }

        #endregion Overrides

        internal void CreateInfoLabel()
        {
            // The label is anchored on a fresh Point3D built from the coordinates, with offset
            // (-30, 0), bold white text on a half-transparent black background, and it cannot be
            // selected. Calling this again replaces the previous info label.
            this.InfoLabel = ProjectOptions.DefaultLabel(new Point3D(this.Point.X, this.Point.Y, this.Point.Z),
                                GetInfoString(), new Vector2D(-30, 0), System.Drawing.Color.White, System.Drawing.Color.FromArgb(150, System.Drawing.Color.Black), System.Drawing.FontStyle.Bold, true, false);
            this.InfoLabel.Alignment = System.Drawing.ContentAlignment.TopRight;
            this.InfoLabel.Selectable = false;
        }

        /// <summary>
        /// Creates the label when missing; otherwise it only replaces the text and keeps the
        /// existing anchor.
        /// </summary>
        internal void UpdateInfoText()
        {
            if (this.InfoLabel == null)
            {
                this.CreateInfoLabel();
            }
            else
            {
                this.InfoLabel.Text = GetInfoString();
            }
        }

        /// <summary>
        /// Changes only the backing field: there is no change notification and no label text
        /// update, unlike the Name setter.
        /// </summary>
        internal void SetName(string newName)
        {
            this.name = newName;
        }

        internal string GetInfoString()
        {
            // Puts the name on the first line and the point's text form on the second.
            return this.Name + "\n" + this.Point.ToString();
        }

        /// <summary>
        /// Regenerates the entities and adds them to the viewport. It then makes sure a name label
        /// exists before reading its text and offset, because the last step builds a fresh name
        /// label at the current point from them. That label is visible only when both Visible and
        /// LabelVisible hold.
        /// </summary>
        internal override void CompleteDeserialization()
        {
            Entities = GenerateEntities(EntityColor);
            AddEntities(true);

            // Note that for old files MonitorLabel is already instantiated, otherwise this code will create it
            if (MonitorLabel == null)
            {
                this.InstantiateLabels();
            }

            this.CreateInfoLabel();
            this.MonitorLabel = ProjectOptions.DefaultLabel(
                this.Point, this.MonitorLabel.Text, this.MonitorLabel.Offset,
                true, this.Visible && this.LabelVisible);
        }

        /// <summary>
        /// Batch form of CompleteDeserialization for a whole list. Entities of visible points only
        /// are collected and added to the monitors layer in one call, and all name labels are
        /// appended to the viewport at once. Info labels are created here but not added to the
        /// viewport.
        /// </summary>
        internal static void AddAllEntitiesAfterDeserialization(List<MonitorPoint> monitorPoints)
        {
            List<Entity> entities = new List<Entity>();
            List<Label> labels = new List<Label>();

            foreach (MonitorPoint monPoint in monitorPoints)
            {
                monPoint.Entities = monPoint.GenerateEntities(monPoint.EntityColor);
                if (monPoint.Visible)
                {
                    entities.AddRange(monPoint.Entities);
                }

                // Note that for old files MonitorLabel is already instantiated, otherwise this code will create it
                if (monPoint.MonitorLabel == null)
                {
                    monPoint.InstantiateLabels();
                }

                monPoint.MonitorLabel = ProjectOptions.DefaultLabel(
                    monPoint.Point, monPoint.MonitorLabel.Text, monPoint.MonitorLabel.Offset,
                    true, monPoint.Visible && monPoint.LabelVisible);

                monPoint.CreateInfoLabel();

                labels.Add(monPoint.MonitorLabel);
            }

            InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(entities, InFlux.ViewModels.AppViewModel.Viewport.MonitorsLayer, true, true);
            InFlux.ViewModels.AppViewModel.Viewport.Labels.AddRange(labels);
        }

        internal bool IsCloseTo(MonitorPoint another, double eps = 0.001)
        {
            return this.IsCloseTo(another.Point, eps);
        }

        /// <summary>
        /// Uses a strict comparison. With the default eps of 0.001, a point 0.0005 away counts as
        /// close, but one exactly 0.001 away does not.
        /// </summary>
        internal bool IsCloseTo(LengthPoint3D point, double eps = 0.001)
        {
            return point.DistanceTo(this.Point) < eps;
        }

        public override void ToggleLabel(object obj)
        {
            LabelVisible = !LabelVisible;
        }

        /// <summary>
        /// Convenience transition function - calls the other overload with a new Translation
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="dz"></param>
        /// <param name="update"></param>
        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            Transform(new Translation(dx, dy, dz), update);
        }

        /// <summary>
        /// Convenience transition function - calls the other overload with a new Rotation
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="axis"></param>
        /// <param name="center"></param>
        /// <param name="update"></param>
        public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
        {
            Transform(new Rotation(angle, axis, center), update);
        }

        /// <summary>
        /// Creates a copy of the object with a new ID and a unique name and adds it to the project
        /// </summary>
        /// <returns></returns>
        public object AddDeepCloneToProject()
        {
            // The clone gets a new ID and a name made unique against the current monitor point
            // names. CompleteDeserialization rebuilds its entities and labels before it is added
            // to the list and database, and the change event is raised with the project as sender.
            MonitorPoint clone = Utilities.DeepClone(this);
            clone.id = Guid.NewGuid(); // Give it a new ID to differentiate it from its original
            clone.Name = Utilities.MakeNameUnique(clone.Name, CFDProject.CurrentCFDProject.MonitorPoints.Select(mp => mp.Name).ToList(), true);
            clone.CompleteDeserialization();

            CFDProject.CurrentCFDProject.MonitorPoints.Add(clone);
            clone.AddToDb();
            NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "MonitorPoints");

            return clone;
        }

        /// <summary>
        /// Moves the object according to the specified transformation
        /// </summary>
        /// <param name="xform"></param>
        internal void Transform(Transformation xform, bool fullUpdate = false)
        {
            // Translate the monitor point
            this.Point.TransformBy(xform);
            // The point is transformed in place rather than through the setter, so there is no
            // IsValid check, no HandleChangeToPoint and no PointMoved; the labels are re-anchored
            // here by hand instead.
            if (MonitorLabel != null)
            {
                this.MonitorLabel.AnchorPoint = this.Point;
            }
            if (this.PreviewLabel != null)
            {
                this.PreviewLabel.AnchorPoint = this.Point;
            }
            // The info label anchor gets the same transformation separately. Any exception there
            // is ignored so the notifications and regen below still run.
            try { this.InfoLabel.AnchorPoint.TransformBy(xform); } catch (Exception) { }

            NotifyPropertyChanged.Raise(PropertyChanged, this, "Point");
            RenderingViewModel.Current.ReassertItemInPropertyGrid(this);

            // Only a full update marks the results out of date; the regen always runs.
            if (fullUpdate)
            {
                this.SetDataOutOfDate();
            }
            this.Regen(null);
        }

        /// <summary>
        /// Highlights the object if the parameter specifies a request to highlight, otherwise removes highlight.  Takes into account whether unhighlighting all is requested.
        /// </summary>
        /// <param name="on"></param>
        /// <param name="othersOff"></param>
        public void Highlight(bool on, bool othersOff = true)
        {
            // Other objects are unhighlighted only when turning this one on with othersOff set;
            // turning a highlight off never affects other objects.
            if (on && othersOff)
            {
                CFDProject.CurrentCFDProject.UnhighlightAllExcept(this);
            }

            this.Highlighted = on;
        }

        public override void LookAt(object obj)
        {
            // The new camera targets the point and copies the current viewport camera's rotation,
            // projection mode, focal length and zoom factor.
            ViewCamera c = new ViewCamera(
                this.Name + " cam",
                false,
                Point,
                10,
                InFlux.ViewModels.AppViewModel.Viewport.Camera.Rotation,
                InFlux.ViewModels.AppViewModel.Viewport.Camera.ProjectionMode,
                InFlux.ViewModels.AppViewModel.Viewport.Camera.FocalLength,
                InFlux.ViewModels.AppViewModel.Viewport.Camera.ZoomFactor,
                true);

            Project.Current.SelectedCamera = c;
        }

        public override string ToString()
        {
            return this.Name;
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        #region Read-Only Properties

        internal static List<Monitor> AllInProject()
        {
            // Copies the list into a new one typed as the base Monitor.
            return CFDProject.CurrentCFDProject.MonitorPoints.ToList<Monitor>();
        }

        internal static List<Point3D> GetAllPickPoints()
        {
            // Only visible points contribute pick points.
            return CFDProject.CurrentCFDProject.MonitorPoints.Where(p => p.Visible).Select(n => n.Point).ToList<Point3D>();
        }
        internal static List<CFDSimulationWrapper> GetAllRequiringPointUpdates()
        {
            // Applies Monitor's shared update filter to every monitor point in the project.
            return MonitorPoint.GetAllRequiringUpdates(MonitorPoint.AllInProject()).ToList();
        }
        #endregion Read-Only Properties
    }
}
