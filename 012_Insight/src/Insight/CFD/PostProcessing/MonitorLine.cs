/*
 * Models a straight monitor segment between two points in the current CFD project: it draws as one
 * Eyeshot Line entity with a label at its midpoint, and it is kept in
 * CFDProject.CurrentCFDProject.MonitorLines. Setting an endpoint through a property runs
 * HandleChangeToPoint, which moves the labels, raises Length, and raises the static LineMoved
 * event, but only if the line is already in the project. Translate and Rotate move both endpoints
 * in place through Transform. MonitorLineData can still read monitor results saved in either of
 * two serialized layouts, and the two items sources give the property grid display names for
 * monitor enum values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Maths;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;
using InFlux;
using InFlux.ViewModels;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// A line in 3D space that can monitor the values of field elements along its length.
    /// </summary>
    [Serializable]
    [DisplayName("Monitor Line")]
    public class MonitorLine : Monitor, INotifyPropertyChanged, IAnalysisObject, IUpToDate, IDeserializationCallback,
                               ITranslate, IRotate, ICopy, IHighlight
    {
        #region Fields

        // Visual
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Default colour, copied into the base Color by the constructor before anything is drawn.
        /// </summary>
        System.Drawing.Color color = System.Drawing.Color.Chartreuse;

        LengthPoint3D point1 = new LengthPoint3D(0, 0, 0);
        LengthPoint3D point2 = new LengthPoint3D(10, 0, 0);

        // Events
        [field: NonSerialized]
        public static event EventHandler LineMoved;

        #endregion // Fields

        #region Properties

        #region Placement And Size

        /// <summary>
        /// Gets or sets the start position of the line.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Start Point")]
        [Description("The location of the first point on the line.")]
        [PropertyOrder(1)]
        [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point1
        {
            get { return point1; }
            set
            {
                // An invalid point is silently dropped, so the old point stays and no change is
                // raised.
                if (value.IsValid())
                {
                    point1 = value;
                    NotifyChanged("Point1");
                    // Runs after the Point1 notification, so handlers of LineMoved and of the
                    // Length change see the new point.
                    HandleChangeToPoint();
                }
            }
        }

        /// <summary>
        /// Gets or sets the end position of the line.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("End Point")]
        [Description("The location of the second point on the line.")]
        [PropertyOrder(2)]
        [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                if (value.IsValid())
                {
                    point2 = value;
                    NotifyChanged("Point2");
                    HandleChangeToPoint();
                }
            }
        }

        /// <summary>
        /// Gets the midpoint of the line.
        /// </summary>
        [Browsable(false)]
        internal LengthPoint3D MidPoint
        {
            get
            {
                // Averages each component separately; for example, (0,0,0) and (10,4,0) give
                // (5,2,0).
                return new LengthPoint3D((Point1.X + Point2.X) / 2, (Point1.Y + Point2.Y) / 2, (Point1.Z + Point2.Z) / 2);
            }
        }

        /// <summary>
        /// Gets the length of the line.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Length")]
        [Description("The length of the line.")]
        [PropertyOrder(3)]
        public LengthPoint Length
        {
            get
            {
                // The distance is reported in Point1's unit; for example, (0,0,0) to (3,4,0) gives
                // 5.
                return new LengthPoint(Point1.DistanceTo(Point2), Point1.Unit);
            }
        }

        #endregion // Placement And Size

        /// <summary>
        /// Gets whether the line belongs to the current project.
        /// </summary>
        [Browsable(false)]
        internal override bool InProject
        {
            get
            {
                // Contains uses the list's equality test, so a clone that has not been added yet
                // is not counted, even if it has the same points.
                return CFDProject.CurrentCFDProject.MonitorLines != null && CFDProject.CurrentCFDProject.MonitorLines.Contains(this);
            }
        }

        #endregion // Properties

        #region Construction

        /// <summary>
        /// Labels are made only after Name is set, because the label text is the name;
        /// HandleChangeToPoint then anchors them at the starting midpoint.
        /// </summary>
        internal MonitorLine(string name = null) : base()
        {
            Color = color;
            Name = name == null ? "Monitor Line " + (CFDProject.CurrentCFDProject.MonitorLines.Count + 1).ToString("00") : name;
            InstantiateLabels();
            HandleChangeToPoint();
        }

        /// <summary>
        /// Only the raw coordinates are passed on, and the chained constructor treats them as
        /// metres whatever units p1 and p2 carried.
        /// </summary>
        internal MonitorLine(LengthPoint3D p1, LengthPoint3D p2, string name = null) : this(p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z, name)
        {
        }

        /// <summary>
        /// The copy reuses the other line's name and endpoints, but it is not added to the project
        /// by this constructor.
        /// </summary>
        internal MonitorLine(MonitorLine another) : this(another.Point1, another.Point2, another.Name)
        {
        }

        /// <summary>
        /// Each endpoint assignment below goes through the validating setters, so
        /// HandleChangeToPoint runs twice; entities are built only after both points are final.
        /// </summary>
        internal MonitorLine(double x1, double y1, double z1, double x2, double y2, double z2, string name = null) : this(name)
        {
            Point1 = new LengthPoint3D(x1, y1, z1, LengthUnit.meters);
            Point2 = new LengthPoint3D(x2, y2, z2, LengthUnit.meters);
            Entities = GenerateEntities(EntityColor);
            // A new line starts hidden and marked up to date.
            Visible = false;
            IsUpToDate = true;

            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }
        #endregion // Construction

        #region Methods

        /// <summary>
        /// Adds the line to the project list first, which makes InProject true before AddToDb runs.
        /// </summary>
        internal override void AddToContainer()
        {
            CFDProject.CurrentCFDProject.MonitorLines.Add(this);
            AddToDb();
        }

        /// <summary>
        /// Only takes the line out of the project list; the database is not touched here.
        /// </summary>
        internal override void RemoveFromContainer()
        {
            CFDProject.CurrentCFDProject.MonitorLines.Remove(this);
        }

        internal override void InstantiateLabels()
        {
            MonitorLabel = ProjectOptions.DefaultLabel(MidPoint, Name, true);
        }

        internal override void CreatePreviewLabel()
        {
            PreviewLabel = ProjectOptions.DefaultLabel(MidPoint, "Preview: Monitor Line", true);
        }

        /// <summary>
        /// Returns the two endpoints, which are the only snap or pick targets of a line.
        /// </summary>
        internal override List<Point3D> GetPickPoints()
        {
            return new List<Point3D>(2)
            {
                Point1,
                Point2
            };
        }

        public void Preview()
        {
            // Preview geometry uses semi-transparent red (alpha 128) so it stands apart from
            // committed lines, and it goes onto the viewport's preview layer.
            List<Entity> previewEntities = GenerateEntities(System.Drawing.Color.FromArgb(128, System.Drawing.Color.Red));
            AppViewModel.Viewport.AddRemoveEntities(previewEntities, AppViewModel.Viewport.PreviewLayer, true);

            // The preview label is created lazily on the first preview and re-anchored on later
            // ones.
            if (PreviewLabel == null)
                CreatePreviewLabel();

            // This is checked again because the label is used exactly as DefaultLabel returns it.
            if (PreviewLabel != null)
            {
                PreviewLabel.AnchorPoint = MidPoint;
                PreviewLabel.Visible = true;
            }

            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Builds a fresh entity list on each call; callers use it for both the saved Entities and
        /// the throwaway preview.
        /// </summary>
        internal override List<Entity> GenerateEntities(System.Drawing.Color color)
        {
            // generate entities
            List<Entity> entities = new List<Entity>()  {   new Line(Point1.X, Point1.Y, Point1.Z, Point2.X, Point2.Y, Point2.Z)      };

            // apply color/weight
            for (int a = 0; a < entities.Count; a++)
            {
                // By-entity colour and weight make this line ignore its layer's settings, so
                // preview and normal lines can share layers and still differ.
                entities[a].ColorMethod = colorMethodType.byEntity;
                entities[a].Color = color;
                entities[a].LineWeightMethod = colorMethodType.byEntity;
                entities[a].LineWeight = 2;
            }

            return entities;
        }

        /// <summary>
        /// Shared by both setters and the constructor; it keeps both labels at the midpoint and
        /// tells listeners about the new derived Length.
        /// </summary>
        public override void HandleChangeToPoint()
        {
            base.HandleChangeToPoint();

            if (MonitorLabel != null)
                MonitorLabel.AnchorPoint = MidPoint;
            if (PreviewLabel != null)
                PreviewLabel.AnchorPoint = MidPoint;

            // Length has no setter, so this is the only place its change is announced.
            NotifyChanged("Length");

            // notify change
            if (InProject)
            {
                // point updated
                LineMoved?.Invoke(this, null);
            }
        }

        #region Serialization & Deserialization

        /// <summary>
        /// Rebuilds the drawable entity from the stored points and adds it to the viewport, then
        /// rebuilds the label at the current midpoint.
        /// </summary>
        internal override void CompleteDeserialization()
        {
            Entities = GenerateEntities(EntityColor);
            AddEntities(true);

            // Ensures MonitorLabel is non-null so that its Text and Offset can be read on the next
            // line.
            if (MonitorLabel == null)
                InstantiateLabels();

            // The old text and offset are kept, and the label is shown only when both the line and
            // its label are visible.
            MonitorLabel = ProjectOptions.DefaultLabel(MidPoint, MonitorLabel.Text, MonitorLabel.Offset, true, (Visible && LabelVisible));
        }
        #endregion // Serialization & Deserialization
        #endregion // Methods

        #region Interface Implementations

        public override void ToggleLabel(object obj)
        {
            LabelVisible = !LabelVisible;
        }
        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            Translation xform = new Translation(dx, dy, dz);
            Transform(xform, update);
        }

        public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
        {
            Rotation xform = new Rotation(angle, axis, center);
            Transform(xform, update);
        }

        /// <summary>
        /// The clone gets a new id and a name made unique against the existing lines before it is
        /// added, so its own name is not among those it is checked against.
        /// </summary>
        public object AddDeepCloneToProject()
        {
            MonitorLine copy = Insight.Common.Utilities.DeepClone(this);
            copy.id = Guid.NewGuid();
            copy.Name = Insight.Common.Utilities.MakeNameUnique(copy.Name, CFDProject.CurrentCFDProject.MonitorLines.Select(mp => mp.Name).ToList(), true);
            // Rebuilds the clone's entities and label, in the same way as after loading from a
            // file.
            copy.CompleteDeserialization();
            CFDProject.CurrentCFDProject.MonitorLines.Add(copy);
            copy.AddToDb();

            //Change tree view by firing the PropertyChanged event
            NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "MonitorLines");
            return copy;
        }

        /// <summary>
        /// Changes the endpoint objects in place rather than through the Point1 and Point2 setters,
        /// so no IsValid check, HandleChangeToPoint or LineMoved happens on this path; the labels
        /// and point notifications are therefore handled here by hand.
        /// </summary>
        internal void Transform(Transformation xform, bool fullUpdate = false)
        {
            Point1.TransformBy(xform);
            Point2.TransformBy(xform);

            if (MonitorLabel != null)
                MonitorLabel.AnchorPoint = MidPoint;

            if (PreviewLabel != null)
                PreviewLabel.AnchorPoint = MidPoint;
            
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Point1");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Point2");

            // Re-asserts the line in the property grid so that it shows the moved coordinates.
            Insight.ViewModels.RenderingViewModel.Current.ReassertItemInPropertyGrid(this);

            // Only a full update marks the monitor's stored data as out of date; otherwise
            // existing results are kept.
            if (fullUpdate)
                SetDataOutOfDate();

            // Regen runs last so that the redraw uses the moved points.
            Regen(null);
        }

        /// <summary>
        /// When turning on with othersOff, every other project item is unhighlighted first, so only
        /// this one stays highlighted; turning off leaves the others alone.
        /// </summary>
        public void Highlight(bool on, bool othersOff = true)
        {
            // Turn others off if needed
            if (on && othersOff)
                CFDProject.CurrentCFDProject.UnhighlightAllExcept(this);

            Highlighted = on;
        }

        #endregion // Interface Implementations

        #region Overrides

        public override void LookAt(object obj)
        {
            // Aims a temporary camera at the midpoint from a distance of 10, copying the viewport
            // camera's rotation, projection, focal length and zoom, so only the target changes.
            ViewCamera cam = new ViewCamera(Name + " cam", false, MidPoint, 10, AppViewModel.Viewport.Camera.Rotation,
                AppViewModel.Viewport.Camera.ProjectionMode, AppViewModel.Viewport.Camera.FocalLength, AppViewModel.Viewport.Camera.ZoomFactor, true);
            Project.Current.SelectedCamera = cam;
        }

        #endregion // Overrides

        #region Object Overrides

        public override string ToString()
        {
            return Name;
        }

        #endregion // Object Overrides

        #region Notify Property Changed

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #endregion // Notify Property Changed

        #region Static

        /// <summary>
        /// Upcasts each line to Monitor so that the shared base helpers can work on them.
        /// </summary>
        internal static List<Monitor> AllInProject()
        {
            return CFDProject.CurrentCFDProject.MonitorLines.ToList<Monitor>();
        }

        internal static List<CFDSimulationWrapper> GetAllRequiringLineUpdates()
        {
            return GetAllRequiringUpdates(AllInProject()).ToList();
        }

        /// <summary>
        /// Maps a statistic index to its database column, using the same order as GetTypeName; any
        /// index outside 0 to 3 gives null.
        /// </summary>
        internal static string GetTypeDbColumn(int index)
        {
            switch (index)
            {
                case 0:
                    return "average";
                case 1:
                    return "min";
                case 2:
                    return "max";
                case 3:
                    return "integrated";
                default:
                    return null;
            }
        }
        /// <summary>
        /// Display names for the same indices as GetTypeDbColumn; the two switches must be kept in
        /// the same order.
        /// </summary>
        internal static string GetTypeName(int index)
        {
            switch (index)
            {
                case 0:
                    return "Average";
                case 1:
                    return "Min";
                case 2:
                    return "Max";
                case 3:
                    return "Integrated";
                default:
                    return null;
            }
        }
        #endregion // Static
    }

    #region Old Serialization
    /// <summary>
    /// DEPRECATED. SAVED FOR UPGRADING TO NEW FILE TYPE. USE THE MONITORS DB NOW.
    /// Represents a set of results for a particular "layout" of monitors in the animation controller.
    /// </summary>
    /// <remarks>
    /// This specific version is used for easy serialization/deserialization to/from files, see GetObjectData for the meat of the class.
    /// </remarks>
    [Serializable]
    [Obsolete("MonitorLineData is used only for converting old files that used it. The monitor SQL db has replaced it.")]
    internal class MonitorLineData : MonitorData, ISerializable
    {
        #region Properties

        /// <summary>
        /// Only the line's ID is written out; the line object itself is not restored by the
        /// deserializer.
        /// </summary>
        internal MonitorLine MonitorLine { get; set; }

        /// <summary>
        /// One array per statistic, in the same order as the indices used by GetTypeDbColumn.
        /// </summary>
        internal double[] Averages { get; set; }

        internal double[] MinValues { get; set; }

        internal double[] MaxValues { get; set; }

        internal double[] IntegratedValues { get; set; }

        #endregion // Properties

        #region Construction

        /// <summary>
        /// Serialization constructor: it tells the two saved layouts apart and reads the matching
        /// one.
        /// </summary>
        internal MonitorLineData(SerializationInfo info, StreamingContext context)
        {
            // Checks to see if the old serialization was used to save the file. This is determined by the
            // absence of the bool field "usesOldSerialization" in the SerializationInfo object.
            bool oldFormat = false;
            try
            {
                // GetValue throws if the marker entry is absent, and that is how files without the
                // marker are recognised as the old layout.
                oldFormat = (bool)info.GetValue("usesOldSerialization", typeof(bool));
            }
            catch (Exception)
            {
                // Any failure to read the marker, including a missing entry, selects the
                // field-by-field reflection path.
                oldFormat = true;
            }

            // Handle the two formatted differently
            if (oldFormat)
                DeserializeOldFormat(info);
            else
                DeserializeNewFormat(info);
        }
        #endregion // Construction

        #region Methods

        /// <summary>
        /// Always writes the new layout, setting usesOldSerialization to false so that loading
        /// takes the new-format path.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // New format
            info.AddValue("IsUpToDate", IsUpToDate);
            // This will throw if MonitorLine is null, since only its ID is saved.
            info.AddValue("MonitorLineID", MonitorLine.ID);
            info.AddValue("IsTransient", IsTransient);
            info.AddValue("usesOldSerialization", false);
            info.AddValue("Averages", Averages);
            info.AddValue("MinValues", MinValues);
            info.AddValue("MaxValues", MaxValues);
            info.AddValue("IntegratedValues", IntegratedValues);
        }

        private void DeserializeNewFormat(SerializationInfo info)
        {
            IsUpToDate = info.GetBoolean("IsUpToDate");
            // The line is kept only as an ID here; matching it back to a MonitorLine object is
            // left to whatever reads storedID.
            storedID = (Guid)info.GetValue("MonitorLineID", typeof(Guid));
            IsTransient = info.GetBoolean("IsTransient");

            Averages = (double[])info.GetValue("Averages", typeof(double[]));
            MinValues = (double[])info.GetValue("MinValues", typeof(double[]));
            MaxValues = (double[])info.GetValue("MaxValues", typeof(double[]));
            IntegratedValues = (double[])info.GetValue("IntegratedValues", typeof(double[]));
        }

        /// <summary>
        /// Sets fields by reflection from whatever entries the old file holds; entries that match
        /// no field are ignored.
        /// </summary>
        private void DeserializeOldFormat(SerializationInfo info)
        {
            // Get a type object and reflection flags
            Type type = GetType();
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy;

            // Variables needed in the loop below
            System.Reflection.FieldInfo field;
            int index;
            string fieldName;

            // This loop auto deserializes everything except the MonitorLabel & MonitorLine object fields (these are references to objects)
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;

                // Names that contain '+' belong to a base class; they are looked up one level up
                // on BaseType, and other names are looked up on this type.
                fieldName = entry.Name;

                // Strip the '+' notation if present (necessary for fields in base classes)
                bool inBase = fieldName.Contains("+");
                if (inBase)
                {
                    index = fieldName.IndexOf("+");
                    // Keeps the text after the first '+'; for "MonitorData+isUpToDate", index is
                    // 11 and the result is "isUpToDate".
                    fieldName = fieldName.Substring(index + 1, fieldName.Length - 1 - index);
                }

                // Get the field
                field = inBase ? type.BaseType.GetField(fieldName, flags) : type.GetField(fieldName, flags);

                // Set the field value to its serialized value
                if (field != null)
                    field.SetValue(this, entry.Value);
            }
        }
        #endregion // Methods
    }
    #endregion // Old Serialization

    #region ItemsSources

    /// <summary>
    /// Gives the property grid its choices for MonitorColorSystem as label pairs.
    /// </summary>
    public class MonitorColorSystemItemsSource : IItemsSource
    {
        #region IItemsSource Members

        public ItemCollection GetValues()
        {
            return new ItemCollection
                {
                    {MonitorColorSystem.Default, "Default"},
                    {MonitorColorSystem.Group, "By Group"},
                };
        }

        #endregion // IItemsSource
    }

    /// <summary>
    /// Gives the property grid its choices for MonitorPurpose as label pairs.
    /// </summary>
    public class MonitorPurposeItemsSource : IItemsSource
    {
        #region IItemsSource Members

        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
            return new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection
                {
                    {MonitorPurpose.DataCollection, "Data Collection"},
                    {MonitorPurpose.DetectorOptimization, "Detector Optimization"},
                };
        }
        #endregion // IItemsSource
    }
    #endregion // ItemsSources

}
