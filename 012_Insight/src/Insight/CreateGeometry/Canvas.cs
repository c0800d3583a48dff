/*
 * Models a rectangular drawing canvas on a 3D plane and keeps its outline and axis entities in
 * sync with the viewport. The plane is derived from Origin, PointX, PointY and Offset through
 * DefinePlane, and the Plane setter rebuilds the two change-of-basis transformations. Size is held
 * as minimums and extents in standard length units, with XMax and YMax recomputed whenever either
 * changes. Most geometry setters end in Regen, which swaps the old entities out of the shared
 * utility layer for freshly generated ones while the canvas is visible. Custom serialization
 * stores the defining values; OnDeserialization rebuilds the transformations and entities
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Input;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Insight.ViewModels;

namespace Insight.CreateGeometry
{
    [Serializable]
    public class Canvas : INotifyPropertyChanged, ISerializable, IDeserializationCallback
    {
        #region initialize
        /// <summary>
        /// Default canvas is the global XY plane spanning 0 to 10 on both axes, read in the
        /// project's default length unit, or meters when there are no project settings yet.
        /// </summary>
        public Canvas() : this(
            new Plane(Point3D.Origin, Vector3D.AxisZ), 0, 10, 0, 10,
            Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit) { }

        /// <summary>
        /// Bounds may be given in either order and in any length unit. For example, xMin 2 and xMax
        /// -3 meters give XMin -3, XExtent 5 and XMax 2. XMin is assigned before XExtent, so its
        /// setter briefly computes XMax from the previous extent; the XExtent setter then
        /// recomputes it. With an active grid of major spacing 10, the extent is raised to 10 and
        /// XMax becomes 7.
        /// </summary>
        public Canvas(Plane p, double xMin, double xMax, double yMin, double yMax, LengthUnit dUnit, string name = null, bool deleteable = true)
        {
            // define from info
            Name = name == null ? "Canvas " + (Project.Current.GeometryProject.Canvases.Count+1).ToString("00") : name;
            // Each of these three setters calls DefinePlane. Until PointX and PointY are assigned,
            // the plane is built from their field defaults of (10,0,0) and (0,10,0).
            Origin = new LengthPoint3D(p.Origin);
            PointX = new LengthPoint3D(p.Origin + p.AxisX);
            PointY = new LengthPoint3D(p.Origin + p.AxisY);
            // x dimensions
            XMin = Units.ConvertToStandard(Math.Min(xMin, xMax), dUnit);
            XExtent = Units.ConvertToStandard(Math.Max(xMin, xMax), dUnit) - XMin;
            // y dimensions
            YMin = Units.ConvertToStandard(Math.Min(yMin, yMax), dUnit);
            YExtent = Units.ConvertToStandard(Math.Max(yMin, yMax), dUnit) - YMin;
            // Entities are generated only after the plane and bounds are final, because the corner
            // points read all of them.
            Entities = GenerateEntities(EntityColor);
            canDelete = deleteable;
        }

        /// <summary>
        /// The outline quad is pushed this far below the canvas plane and the axis lines the same
        /// distance above it, so the axes sit 0.0002 above the quad.
        /// </summary>
        private double smallDisplayOffset = 0.0001;

        private Plane plane = new Plane();
        private LengthPoint3D origin = new LengthPoint3D();
        private LengthPoint offset = new LengthPoint();
        private LengthPoint3D pointx = new LengthPoint3D(10, 0, 0);
        private LengthPoint3D pointy = new LengthPoint3D(0, 10, 0);
        private bool canDelete = true;

        private List<Entity> entities = new List<Entity>();
        private Color entityColor = Color.FromArgb(100, Color.White);
        #endregion

        #region properties
        private string name;
        /// <summary>
        /// Name of canvas
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Name");
            }
        }

        /// <summary>
        /// plane geometry
        /// </summary>
        public Plane Plane
        {
            get { return plane; }
            set
            {
                plane = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Plane");
                // Both transformations are replaced on every assignment. A null plane leaves them
                // as new, unchanged Transformation objects.
                FromGlobalToCanvas = new Transformation();
                FromCanvasToGlobal = new Transformation();
                if (plane != null)
                {
                    FromGlobalToCanvas.ChangeBasis(Plane.XY, Plane);
                    FromCanvasToGlobal.ChangeBasis(Plane, Plane.XY);
                }
            }
        }

        /// <summary>
        /// Origin
        /// </summary>
        public LengthPoint3D Origin
        {
            get { return origin; }
            set
            {
                origin = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Origin");
                // Moving the origin redefines the plane but does not regenerate the entities.
                DefinePlane();
            }
        }
        public LengthPoint Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                // The display accuracy is forced onto the assigned LengthPoint object itself.
                if (offset != null) { offset.DisplayAccuracy = 3; };
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Offset");
                // The offset shifts the plane along its normal, so the entities are regenerated,
                // but only while the canvas is shown.
                DefinePlane();
                if (Visible)
                    Regen();
            }
        }

        /// <summary>
        /// point along x axis of plane
        /// </summary>
        [Browsable(false)]
        public LengthPoint3D PointX
        {
            get { return pointx; }
            set
            {
                pointx = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "PointX");
                DefinePlane();
            }
        }

        /// <summary>
        /// point along Y axis of plane
        /// </summary>
        [Browsable(false)]
        public LengthPoint3D PointY
        {
            get { return pointy; }
            set
            {
                pointy = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "PointY");
                DefinePlane();
            }
        }

        private double xMin;
        /// <summary>
        /// minimum value in x cartesian direction
        /// </summary>
        [DisplayName("X Minimum, meters")]
        public double XMin
        {
            get { return xMin; }
            set
            {
                xMin = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "XMin");
                // The extent is kept, so changing the minimum moves the whole range instead of
                // resizing it.
                XMax = xMin + xExtent;
                Regen();
            }
        }

        private double yMin;
        /// <summary>
        /// minimum value in y cartesian direction
        /// </summary>
        [DisplayName("Y Minimum, meters")]
        public double YMin
        {
            get { return yMin; }
            set
            {
                yMin = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "YMin");
                YMax = yMin + yExtent;
                Regen();
            }
        }

        private double xExtent;
        /// <summary>
        /// extent in x cartesian direction
        /// </summary>
        [DisplayName("X Extents, meters")]
        public double XExtent
        {
            get { return xExtent; }
            set
            {
                if (Project.Current.GeometryProject.ActiveGrid != null)
                {
                    // With an active grid, the extent can never be smaller than one major grid
                    // spacing; smaller or negative values are raised to it.
                    xExtent = Math.Max(Project.Current.GeometryProject.ActiveGrid.MajorGridSpacing.Value, value);
                }
                else
                {
                    xExtent = value;
                }
                // In this setter the notification is raised after Regen, while YExtent raises it
                // before.
                XMax = xMin + xExtent;
                Regen();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "XExtent");
            }
        }

        private double yExtent;
        /// <summary>
        /// extent in y cartesian direction
        /// </summary>
        [DisplayName("Y Extents, meters")]
        public double YExtent
        {
            get { return yExtent; }
            set
            {
                if (Project.Current.GeometryProject.ActiveGrid != null)
                {
                    yExtent = Math.Max(Project.Current.GeometryProject.ActiveGrid.MajorGridSpacing.Value, value);
                }
                else
                {
                    yExtent = value;
                }
                YMax = yMin + yExtent;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "YExtent");
                Regen();
            }
        }
        /// <summary>
        /// maximum value in x cartesian direction
        /// </summary>
        [Browsable(false)]
        public double XMax { get; set; }

        /// <summary>
        /// maximum value in y cartesian direction
        /// </summary>
        [Browsable(false)]
        public double YMax { get; set; }

        /// <summary>
        /// 1st corner point with altitude
        /// </summary>
        [Browsable(false)]
        public Point3D p0 { get { return Origin + XMin * Plane.AxisX + YMin * Plane.AxisY + Offset.Value * Plane.AxisZ - smallDisplayOffset * Plane.AxisZ; } }

        /// <summary>
        /// 2nd corner point with altitude
        /// </summary>
        [Browsable(false)]
        public Point3D p1 { get { return Origin + XMax * Plane.AxisX + YMin * Plane.AxisY + Offset.Value * Plane.AxisZ - smallDisplayOffset * Plane.AxisZ; } }

        /// <summary>
        /// 3rd corner point with altitude
        /// </summary>
        [Browsable(false)]
        public Point3D p2 { get { return Origin + XMax * Plane.AxisX + YMax * Plane.AxisY + Offset.Value * Plane.AxisZ - smallDisplayOffset * Plane.AxisZ; } }

        /// <summary>
        /// 4th corner point with altitude
        /// </summary>
        [Browsable(false)]
        public Point3D p3 { get { return Origin + XMin * Plane.AxisX + YMax * Plane.AxisY + Offset.Value * Plane.AxisZ - smallDisplayOffset * Plane.AxisZ; } }

        [Browsable(false)]
        public Point3D XAxisMin { get { return Origin + XMin * Plane.AxisX; } }

        [Browsable(false)]
        public Point3D XAxisMax { get { return Origin + XMax * Plane.AxisX; } }

        [Browsable(false)]
        public Point3D YAxisMin { get { return Origin + YMin * Plane.AxisY; } }

        [Browsable(false)]
        public Point3D YAxisMax { get { return Origin + YMax * Plane.AxisY; } }

        [Browsable(false)]
        public bool CanDelete
        {
            get { return canDelete; }
            set { canDelete = value; }
        }

        [Browsable(false)]
        public List<Entity> Entities { get { return entities; } set { entities = value; } }

        [Browsable(false)]
        public Color EntityColor
        {
            get { return entityColor; }
            set { entityColor = value; }
        }

        private bool visible;
        /// <summary>
        /// visibility of plane
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    // Entities are added to or removed from the utility layer only on an actual
                    // change, so repeated assignments of the same value do not add duplicates; the
                    // change notification is raised either way.
                    if (Entities != null) AppViewModel.Viewport.AddRemoveEntities<Entity>(Entities, Project.Current.GeometryProject.UtilityLayer, visible, autoInvalidateViewport: true);
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible");
            }
        }

        /// <summary>
        /// meta data
        /// </summary>
        [Browsable(false)]
        public bool goodDeserialization { get; set; }
        #endregion

        #region delegates
        /// <summary>
        ///  an event that clients can use to be notified whenever the
        /// elements of the canvas change.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Regenerate geometry and add to viewport
        /// </summary>
        internal void Regen()
        {
            // The old entities must be removed before the list is replaced, otherwise the previous
            // instances would stay in the layer with no reference left to remove them.
            if (Visible) AppViewModel.Viewport.AddRemoveEntities<Entity>(Entities, Project.Current.GeometryProject.UtilityLayer, add: false, autoInvalidateViewport: true);
            Entities = GenerateEntities(EntityColor);
            if (Visible) AppViewModel.Viewport.AddRemoveEntities<Entity>(Entities, Project.Current.GeometryProject.UtilityLayer, add: true, autoInvalidateViewport: true);
            // The active grid is regenerated as well, even when the canvas is hidden.
            if(Project.Current.GeometryProject.ActiveGrid != null)
            Project.Current.GeometryProject.ActiveGrid.Regen();
            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Cartesian transformation from global to local plane coordinate system
        /// </summary>
        [Browsable(false)]
        public Transformation FromGlobalToCanvas { get; set; }

        /// <summary>
        /// Cartesian transformation from local plane to global coordinate system
        /// </summary>
        [Browsable(false)]
        public Transformation FromCanvasToGlobal { get; set; }

        /// <summary>
        /// remove canvas from project geometry
        /// </summary>
        [Browsable(false)]
        public ICommand RemoveCommand
        {
            get
            {
                // A new command object wrapping Remove is created on every read of this property.
                return new DelegateCommand(Remove);
            }
        }

        internal List<Entity> GenerateEntities(Color c)
        {
            List<Entity> ents = new List<Entity>();
            // Corners run p0 (min,min), p1 (max,min), p2 (max,max), p3 (min,max), which traces the
            // rectangle in order around its edge.
            Quad q = new Quad(p0, p1, p2, p3)
            {
                ColorMethod = colorMethodType.byEntity,
                Color = c,
                LineWeight = 2,
                LineWeightMethod = colorMethodType.byEntity
            };
            ents.Add(q);
            // Without an active grid, each axis line runs from 1 unit behind the origin to 5 units
            // ahead of it. With a grid, it runs from one minor spacing behind to one major spacing
            // ahead. Both axes use the same pair of lengths.
            double startCoordX = Project.Current.GeometryProject.ActiveGrid == null ? 1 : Project.Current.GeometryProject.ActiveGrid.MinorGridSpacing.Value;
            double startCoordY = Project.Current.GeometryProject.ActiveGrid == null ? 5 : Project.Current.GeometryProject.ActiveGrid.MajorGridSpacing.Value;
            // Axis lines start from Origin and add Offset along the plane normal, the same
            // displacement that DefinePlane applies to the plane.
            Line xAxis = new Line(Origin - startCoordX * Plane.AxisX + smallDisplayOffset * Plane.AxisZ + Offset.Value * Plane.AxisZ, Origin + startCoordY * Plane.AxisX + smallDisplayOffset * Plane.AxisZ + Offset.Value * Plane.AxisZ);
            Line yAxis = new Line(Origin - startCoordX * Plane.AxisY + smallDisplayOffset * Plane.AxisZ + Offset.Value * Plane.AxisZ, Origin + startCoordY * Plane.AxisY + smallDisplayOffset * Plane.AxisZ + Offset.Value * Plane.AxisZ);
            xAxis.ColorMethod = yAxis.ColorMethod = colorMethodType.byEntity;
            xAxis.Color = yAxis.Color = Color.Yellow;
            xAxis.LineWeight = yAxis.LineWeight = 2;
            xAxis.LineWeightMethod = yAxis.LineWeightMethod = colorMethodType.byEntity;
            ents.Add(xAxis);
            ents.Add(yAxis);
            return ents;
        }

        internal void Remove(object obj)
        {
            // Preset canvases built with deleteable false are never removed; the user is told
            // instead.
            if (!CanDelete)
            {
                InsightApp.IssueInfo("This canvas is a preset cannot be deleted.", "Canvas Delete Message");
                return;
            }
            // Hiding first takes the entities out of the viewport while this canvas still holds
            // the list.
            if (Visible) Visible = false;
            if (Project.Current.GeometryProject.ActiveCanvas.Equals(this))
            {
                // A replacement active canvas is chosen before removal. If this canvas is first in
                // the list and others exist, the second becomes active; otherwise the first does.
                Project.Current.GeometryProject.ActiveCanvas = Project.Current.GeometryProject.Canvases[0].Equals(this) && Project.Current.GeometryProject.Canvases.Count > 1
                    ? Project.Current.GeometryProject.Canvases[1]
                    : Project.Current.GeometryProject.Canvases[0];
            }
            Project.Current.GeometryProject.Canvases.Remove(this);
            Project.Current.GeometryProject.NotifyChanged();
        }

        /// <summary>
        /// Define plane in global coordinates from given point geometry
        /// </summary>
        internal void DefinePlane()
        {
            // Normal is the cross product of the two in-plane directions. For example, Origin
            // (0,0,0), PointX (1,0,0) and PointY (0,1,0) give (0,0,1). Points given clockwise
            // would flip it, and the offset with it.
            Vector3D normal = Vector3D.Cross(Vector3D.Subtract(PointX, Origin), Vector3D.Subtract(PointY, Origin));
            normal.Normalize();
            // Assigning Plane goes through its setter, so the transformations are rebuilt here.
            // With the points above and Offset 2, the plane passes through (0,0,2), (1,0,2) and
            // (0,1,2).
            Plane = new Plane(Origin + normal * Offset.Value, PointX + normal * Offset.Value, PointY + normal * Offset.Value);
            if (Project.Current.GeometryProject.ActiveGrid != null)
            {
                Project.Current.GeometryProject.ActiveGrid.Regen();
            }
        }

        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region static methods
        /// <summary>
        /// show a canvas and hide all others
        /// </summary>
        public static void ShowOnly(Canvas canvas)
        {
            // The requested canvas is shown before the others are hidden, so at least one canvas
            // stays visible throughout.
            if(!canvas.Visible) canvas.Visible = true;
            foreach (var c in Project.Current.GeometryProject.Canvases)
            {
                if (!c.Equals(canvas) && c.Visible)
                    c.Visible = false;
            }
        }

        /// <summary>
        /// translate point to local DCS
        /// </summary>
        /// <param name="point">point in global CS</param>
        /// <param name="plane">the plane geometry</param>
        public static Point3D ChangeBasisToCanvas(Point3D point, Plane plane)
        {
            // Builds the same basis change as FromGlobalToCanvas, but for any plane rather than a
            // stored one.
            Transformation tf = new Transformation();
            tf.ChangeBasis(Plane.XY, plane);
            // The transformation is applied to the DeepClone result, not to the argument.
            Point3D trans = point.DeepClone();
            trans.TransformBy(tf);
            return trans;
        }

        public static Point3D ChangeBasisToGlobal(Point2D point, Plane plane)
        {
            // A 2D point is taken as lying in the plane itself, at local z = 0.
            return ChangeBasisToGlobal(new Point3D(point.X, point.Y, 0), plane);
        }
        public static Point3D ChangeBasisToGlobal(Point3D point, Plane plane)
        {
            Transformation tf = new Transformation();
            tf.ChangeBasis(plane, Plane.XY);
            Point3D trans = point.DeepClone();
            trans.TransformBy(tf);
            return trans;
        }
        #endregion

        #region serialization
        /// <summary>
        /// serialization constructor
        /// </summary>
        /// <param name="info">serialized data</param>
        /// <param name="context">stream context</param>
        public Canvas(SerializationInfo info, StreamingContext context)
        {
            try
            {
                // Any failed read lands in the catch, leaving goodDeserialization false and the
                // fields read before the failure in place.
                name = info.GetString("Name");
                plane = (Plane)info.GetValue("Plane", typeof(Plane));
                origin = (LengthPoint3D)info.GetValue("Origin", typeof(LengthPoint3D));
                offset = (LengthPoint)info.GetValue("Offset", typeof(LengthPoint));
                pointx = (LengthPoint3D)info.GetValue("PointX", typeof(LengthPoint3D));
                pointy = (LengthPoint3D)info.GetValue("PointY", typeof(LengthPoint3D));
                xExtent = info.GetDouble("XExtent");
                yExtent = info.GetDouble("YExtent");
                XMax = info.GetDouble("XMax");
                YMax = info.GetDouble("YMax");
                // The minimums follow from the stored maximums and extents.
                xMin = XMax - xExtent;
                yMin = YMax - yExtent;
                CanDelete = info.GetBoolean("CanDelete");
                entityColor = (Color)info.GetValue("EntityColor", typeof(Color));
                visible = info.GetBoolean("Visible");
                // The stored visibility is read but overridden, so a loaded canvas starts hidden.
                // A later assignment of true is then a real change and adds the regenerated
                // entities to the viewport.
                visible = false;
                goodDeserialization = true;
            }
            catch (Exception)
            {
                goodDeserialization = false;
            }
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("Plane", Plane);
            info.AddValue("Origin", Origin);
            info.AddValue("Offset", Offset);
            info.AddValue("PointX", PointX);
            info.AddValue("PointY", PointY);
            // Both extents and maximums are written so that the constructor can rebuild the
            // minimums from them.
            info.AddValue("XExtent", XExtent);
            info.AddValue("YExtent", YExtent);
            info.AddValue("XMax", XMax);
            info.AddValue("YMax", YMax);
            info.AddValue("CanDelete", CanDelete);
            info.AddValue("EntityColor", EntityColor);
            info.AddValue("Visible", Visible);
        }
        public void OnDeserialization(Object sender)
        {
            // Transformations are not part of the stored data and are rebuilt from the restored
            // plane here.
            FromGlobalToCanvas = new Transformation();
            FromCanvasToGlobal = new Transformation();
            if (plane != null)
            {
                FromGlobalToCanvas.ChangeBasis(Plane.XY, Plane);
                FromCanvasToGlobal.ChangeBasis(Plane, Plane.XY);
            }
            // recreate the entities
            Entities = GenerateEntities(EntityColor);
        }
        #endregion
    }
}
