using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight.Maths;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using Insight;
using Insight.UserInterface.Custom_Editors;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.ViewModels;
using Insight.UserInterface;
using Insight.Common.Units;

namespace Detect3D
{
    /// <summary>
    /// NullZones are sub-regions of zones where mitigation technologies do not exist. Equipment (process pipes, process vessels) can exist in these regions but
    /// the equipment will not project fire & gas detection technologies. Thus, the actual coverage is limited whereever there is not going to be any process equipment.
    /// </summary>
    [Serializable]
    public class NullZone : INotifyPropertyChanged, IDeserializationCallback, IHighlight, IAnalysisObject, IUpToDate, IViewModel, IDataErrorInfo, ITranslate, ICopy
    {
		#region Fields & Constructors

		private LengthPoint3D p1 = new LengthPoint3D(0, 0, 0);
		private LengthPoint3D p2 = new LengthPoint3D(1, 1, 1);
        private int ni = 1;
        private int nj = 1;
        private int nk = 1;
        private double volume = 1.0;
        private string name;
        private Color entityColor;
        private Color nullZoneColor = Color.Gray;
        private bool isUpToDate = true;
        private bool visible;
        private bool labelVisible;
        internal bool enabledPositivelySet;
        internal Vector3D extents;
        private LengthPoint3D origin = new LengthPoint3D(0, 0, 0);
        private bool highlighted;
        private int opacity = 80;
        private bool enabled = true;
        /// <summary>
        /// Point cloud, its visibility and entities are not saved. They are rebuilt from the points
        /// after loading.
        /// </summary>
        [NonSerialized]
        private PointCloud containedPoints;
        [NonSerialized]
        private bool pointsVisible;
        [NonSerialized]
        private List<Entity> entities; //The Nullzone solid and, when it extends beyond the parent zone, a second box for the outside region
        private Zone zone;
        private bool isvalid;

        /// <summary>
        /// Constructor for the NullZone class. Don't use this
        /// </summary>
        internal NullZone() : this(null, new LengthPoint3D(0, 0, 0), new LengthPoint3D(0.5, 0.5, 0.5), Project.Current.RiskGrades[0], "Null-Zone 01")
        {
        }

        /// <summary>
        /// Constructor for the NullZone class
        /// </summary>
        internal NullZone(Zone zone, LengthPoint3D point1, LengthPoint3D point2, RiskGrade grade, string name = null)
        {
			// Zone must be set before Name, because the default name counts the parent's existing
			// null-zones, e.g. 3 existing gives "Null-Zone 04". With a null zone a name must be
			// passed. The Zone setter also writes default points, which the two lines below
			// overwrite.
			this.Zone = zone;
            this.Name = name == null ? "Null-Zone " + (Zone.Nullzones.Count + 1).ToString("00") : name;
            this.Point1 = new LengthPoint3D(point1);
            this.Point2 = new LengthPoint3D(point2);
            // Entities are built before EntityColor is set, since that setter only colours
            // entities when the list exists. The black is replaced at once.
            this.Entities = GenerateEntities(Color.Black);
            this.EntityColor = Color.FromArgb(this.opacity, nullZoneColor);
            this.ZoneLabel = ProjectOptions.DefaultLabel(MidPoint, Name, true, false);
            this.PreviewLabel = ProjectOptions.DefaultLabel(MidPoint, "Preview: Null-Zone", true, false);
            Validation.Validate(this);
        }

		#endregion Fields & Constructors

        /// <summary>
        /// Sets the indices which correspond to the points contained in the null zone
        /// </summary>
        internal void SetIndices()
        {
            #region Calc Indices
            if (!OutOfBounds)
            {
                // IsolatePoints returns start and end pairs in i, j, k order. Math.Max keeps each
                // end at or above its start before the range is clamped to the parent's in-zone
                // indices.
                int[] indices = Utilities.IsolatePoints(Zone, Origin, Origin + Extents);
                istart = indices[0];
                iend = Math.Max(istart, indices[1]);
                jstart = indices[2];
                jend = Math.Max(jstart, indices[3]);
                kstart = indices[4];
                kend = Math.Max(kstart, indices[5]);
                
                if (istart < Zone.MinInZonei) istart = Zone.MinInZonei;
                if (jstart < Zone.MinInZonej) jstart = Zone.MinInZonej;
                if (kstart < Zone.MinInZonek) kstart = Zone.MinInZonek;
                if (iend > Zone.MaxInZonei) iend = Zone.MaxInZonei;
                if (jend > Zone.MaxInZonej) jend = Zone.MaxInZonej;
                if (kend > Zone.MaxInZonek) kend = Zone.MaxInZonek;
            }
            else
            {
                // An out-of-bounds null-zone gets empty ranges. End -1 minus start 0 plus 1 gives
                // 0 points per axis, and the point loops never run.
                jstart = kstart = istart = 0;
                jend = kend = iend = -1;
            }

            // For example, istart 2 and iend 5 give ni = 4.
            ni = iend - istart + 1;
            nj = jend - jstart + 1;
            nk = kend - kstart + 1;
            #endregion
            // Grid position of the first contained point, e.g. MinPoint.X 10, Dx 0.5, istart 4
            // gives X = 12.
            FirstPoint = new Point3D(Zone.MinPoint.X + istart * Zone.Dx, Zone.MinPoint.Y + jstart * Zone.Dy, Zone.MinPoint.Z + kstart * Zone.Dz);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "numPoints");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayNumPoints");
        }

        /// <summary>
        /// Previews this null zone
        /// </summary>
        public void Preview()
        {
            devDept.Eyeshot.Layer prevlayer = AppViewModel.Viewport.PreviewLayer;
            // Fresh entities go onto the preview layer at alpha 80. The Entities list is left
            // untouched.
            AppViewModel.Viewport.Entities.AddRange(GenerateEntities(Color.FromArgb(80, nullZoneColor)), prevlayer.Name);
            if (PreviewLabel != null) //Preview the label
            {
                PreviewLabel.AnchorPoint = MidPoint;
                PreviewLabel.Visible = true;
            }
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Calculates the volume of the Nullzone solid
        /// </summary>
        internal void CalcVolume()
        {
            // Uses the full box, not the part clipped to the parent, e.g. 2 x 3 x 4 gives 24.
            volume = Extents.X * Extents.Y * Extents.Z;
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Volume");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayVolume");
        }

        /// <summary>
        /// Tests whether this Nullzone is within the parent zone's min and max points
        /// </summary>
        internal bool IsWithinZone()
        {
            // Without a parent there is nothing to lie outside of.
            if (Zone == null)
                return true;

            LengthPoint3D minp = Insight.Common.Utilities.GetMinPoint(Point1, Point2);
            Point3D maxp = Insight.Common.Utilities.GetMaxPoint(Point1, Point2);
            Vector3D v1 = Vector3D.Subtract(minp, Zone.MinPoint);
            Vector3D v2 = Vector3D.Subtract(Zone.MaxPoint, maxp);
            // Comparisons are inclusive, so a null-zone sharing a face with the parent still
            // counts as within it.
            bool condition1 = (v1.X >= 0 && v1.Y >= 0 && v1.Z >= 0);
            bool condition2 = (v2.X >= 0 && v2.Y >= 0 && v2.Z >= 0);
            return condition1 && condition2;
        }

        /// <summary>
        /// Generates the list of 3D entities necessary to visually represent this Nullzone in the Eyeshot ViewportLayout.
        /// </summary>
        internal List<Entity> GenerateEntities(Color color)
        {
            List<Entity> ent = new List<Entity>();
			Solid mainBox = Insight.Common.Utilities.SharpBox(Origin, Extents);
			try
			{
				if (Zone != null)
				{
					Solid zoneBox = Insight.Common.Utilities.SharpBox(Zone.Origin, Zone.Extents);
					// Subtracting the parent box leaves only the part outside the zone;
					// subtracting that part from the null-zone box then leaves the part inside it.
					// If either difference returns null, the box so far is kept.
					var diff = Solid.Difference(mainBox, zoneBox);
					if (diff != null)
					{
						var nz = diff[0];
						diff = Solid.Difference(mainBox, nz);
						if (diff != null)
							mainBox = diff[0];
					}
				}
			}
			catch
			{
			}
            if (!OutOfBounds)
                if (mainBox != null)
				{
					ent.Add(mainBox);
				}
            foreach (Entity e in ent)
            {
                e.Color = color;
                e.ColorMethod = colorMethodType.byEntity;
            }
            // The outside box is added after the colouring loop so it keeps its own alpha of 0.
            // EntityColor and Opacity later recolour every entity in the list, including this one.
            if (!IsWithinZone()) //If this Nullzone is outside the parent zone's extents draw the Nullzone in the forbidden region
            {
                Solid box = Insight.Common.Utilities.SharpBox(Origin, Extents);
				box.Color = Color.FromArgb(0, color);
                box.ColorMethod = colorMethodType.byEntity;
                ent.Add(box);
            }
            return ent;
        }

        /// <summary>
        /// Generates a point cloud of the parent zone's points contained in this null-zone
        /// </summary>
        /// <param name="color">The color of the points</param>
        internal PointCloud GeneratePointEntities(Color color)
        {
            // Points are listed with i varying fastest, then j, then k.
            List<Point3D> pts = new List<Point3D>(numPoints);
			for (int k = kstart; k <= kend; k++) 
				for (int j = jstart; j <= jend; j++) 
					for (int i = istart; i <= iend; i++)
                    {
                        pts.Add(Zone.MinPoint + new Vector3D(i * Zone.Dx, j * Zone.Dy, k * zone.Dz));
                    }
            return new PointCloud(pts)
            {
                ColorMethod = colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = 5f
            };
        }

        /// <summary>
        /// Applies the given transformation to this nullzone's entities
        /// </summary>
        internal void Transform(Transformation xform)
        {
            // Points are moved in place without their setters, so Origin, Extents, indices and
            // label are not refreshed here.
            Point1.TransformBy(xform);
            Point2.TransformBy(xform);
            foreach (Entity e in Entities)
                e.TransformBy(xform);
        }

        /// <summary>
        /// Sets the parent zone
        /// </summary>
        internal void AffirmZone(Zone z)
        {
            // The field is set directly, skipping the Zone setter, so cloned points are not reset
            // to the default box.
            zone = z;
        }

        /// <summary>
        /// Performs a deep copy and adds the new clone to the Project's list of Nullzones
        /// </summary>
        public object AddDeepCloneToProject()
        {
            NullZone nz = Insight.Common.Utilities.DeepClone(this);
            // The name is made unique before the clone joins the list, so it is not compared with
            // itself.
            nz.Name = Insight.Common.Utilities.MakeNameUnique(nz.Name, Zone.Nullzones.Select(q => q.Name).ToList());
            nz.AffirmZone(Zone);
            nz.AddEntitiesAfterDeserialization();
            Zone.Nullzones.Add(nz);
            // Regen rebuilds entities, volume and indices against the assigned parent.
            nz.Regen(true);
            Zone.RegenCompositeCollection();
            return nz;
        }

        #region Properties

        /// <summary>
        /// The user-defined name of the null-zone. This can be any identifier to differentiate one null-zone from another.
        /// Must not be empty. Must not duplicate any other null-zone's name.
        /// </summary>
        [Category("Information"), Description("The name of the null-zone.")]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Name");
                // The label does not exist yet while the constructor sets Name.
                if (ZoneLabel != null)
                {
                    ZoneLabel.Text = Name;
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "LocationLabel");
                }
                AppViewModel.InvalidateViewport();
            }
        }

        /// <summary>
        /// Detects if this NullZone has changed in such a way that it needs to be recreated
        /// </summary>
        [Browsable(false)]
        public bool IsUpToDate
        {
            get { return isUpToDate; }
            set
            {
                isUpToDate = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
            }
        }

        /// <summary>
        /// The point which defines the minimum extent of the null-zone in 3D (read-only) 
        /// </summary>
        [Browsable(false), Category("Placement and Size"), Description("The origin of the null-zone (read-only).")]
        internal LengthPoint3D Origin { get { return origin; } }

        /// <summary>
        /// The total (x,y,z) extents of the null-zone (read-only) 
        /// </summary>
        [Browsable(false), Category("Placement and Size"), Description("The extents of the null-zone (dx, dy, dz) (read-only).")]
        internal Vector3D Extents
        {
			get { return extents; }
			private set
            {
                extents = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Extents");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayVolume");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayExternalVolume");
            }
        }

        /// <summary>
        /// Determines if this Nullzone extends beyond the coverage of the parent zone
        /// </summary>
        [Browsable(false)]
        internal bool OutOfBounds
        {
            get 
            {
                if (Zone == null)
                    return false;
                // True only when the boxes are fully apart on some axis. Strict comparisons mean a
                // null-zone touching a zone face is still in bounds, and a partial overlap is
                // neither out of bounds nor within the zone.
                return MinPoint.X > Zone.MaxPoint.X || MaxPoint.X < Zone.MinPoint.X ||
                        MinPoint.Y > Zone.MaxPoint.Y || MaxPoint.Y < Zone.MinPoint.Y ||
                        MinPoint.Z > Zone.MaxPoint.Z || MaxPoint.Z < Zone.MinPoint.Z;
            }
        }

        /// <summary>
        /// The minimum point defined by this Nullzone's Point1 and Point2
        /// </summary>
        [Browsable(false)]
        internal LengthPoint3D MinPoint { get { return Insight.Common.Utilities.GetMinPoint(Point1, Point2); } }

        /// <summary>
        /// The maximum point defined by this Nullzone's Point1 and Point2
        /// </summary>
        [Browsable(false)]
        internal LengthPoint3D MaxPoint { get { return Insight.Common.Utilities.GetMaxPoint(Point1, Point2); } }

        /// <summary>
        /// The midpoint of this Nullzone
        /// </summary>
        [Browsable(false)]
        internal LengthPoint3D MidPoint
        {
            get
            {
                LengthPoint3D p1 = Insight.Common.Utilities.GetMinPoint(Point1, Point2);
                LengthPoint3D p2 = Insight.Common.Utilities.GetMaxPoint(Point1, Point2);
                // The box is clipped to its overlap with the parent so the label sits on the drawn
                // inner part. For example, a null-zone spanning x 8 to 14 in a zone spanning 10 to
                // 20 gives overlap 10 to 14 and midpoint x 12.
                if (Zone != null && !OutOfBounds)
                {
                    p1 = Insight.Common.Utilities.GetMaxPoint(p1, Insight.Common.Utilities.GetMinPoint(Zone.Point1, Zone.Point2));
                    p2 = Insight.Common.Utilities.GetMinPoint(p2, Insight.Common.Utilities.GetMaxPoint(Zone.Point1, Zone.Point2));
                }
                return Insight.Common.Utilities.GetMidPoint(p1, p2);
            }
        }

        /// <summary>
        /// The point of the lower-lower-lower index of contained points in the parent zone's coordinate system
        /// </summary>
        [Browsable(false)]
        internal Point3D FirstPoint { get; set; }

        /// <summary>
        /// The volume of this Nullzone
        /// </summary>
        [Browsable(false)]
        internal double Volume { get { return volume; } }

        [Browsable(false)]
        internal int istart { get; private set; }

        [Browsable(false)]
        internal int jstart { get; private set; }

        [Browsable(false)]
        internal int kstart { get; private set; }

        [Browsable(false)]
        internal int iend { get; private set; }
	   
        [Browsable(false)]
		internal int jend { get; private set; }
	   
        [Browsable(false)]
		internal int kend { get; private set; }

		/// <summary>
		/// The number of cells in the i (x) direction
		/// </summary>
		[Browsable(false)]
        internal int Ni { get { return ni; } }

        /// <summary>
        /// The number of cells in the j (y) direction
        /// </summary>
        [Browsable(false)]
        internal int Nj { get { return nj; } }

        /// <summary>
        /// The number of cells in the k (z) direction
        /// </summary>
        [Browsable(false)]
        internal int Nk { get { return nk; } }

        /// <summary>
        /// The total calculated volume of the null-zone (specifically its Origin and Extents property values) (read-only)
        /// </summary>
        [Category("Placement and Size"), DisplayName("Volume"), Description("The total volume of the null-zone."), ReadOnly(true)]
        public Volume DisplayVolume { get { return new Volume(Volume); } }

        /// <summary>
        /// Detects if this nullzone exists in the project's collection
        /// </summary>
        [Browsable(false)]
        public bool InProject { get { return Project.Current.AllZones.Any(z => z.Nullzones.Contains(this)); } }

        /// <summary>
		/// First defining coordinates of the null-zone
		/// </summary>
		[Category("Placement and Size"), DisplayName("Defining Point 1"), Description("The first point of the null-zone defined by the user."), Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point1
        {
            get { return p1; }
            set 
            {
                // In zone-licensing mode the points of a null-zone already in a project cannot be
                // changed. The assignment is silently ignored.
                if (InProject && Insight.InsightAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
                    return;
                p1 = value;
                NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Point1");
                HandlePointChanged();
            }
        }

        /// <summary>
        /// Second defining coordinates of the null-zone
        /// </summary>
        [Category("Placement and Size"), DisplayName("Defining Point 2"), Description("The second point of the null-zone defined by the user (read-only)."), Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point2
        {
            get { return p2; }
            set
            {
                if (InProject && Insight.InsightAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
                    return;
                p2 = value;
                NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Point2");
                HandlePointChanged();
            }
        }

        /// <summary>
        /// The 3D entity layer to which this Nullzone's entities belong
        /// </summary>
        [Browsable(false)]
        internal devDept.Eyeshot.Layer Layer { get { return Detect3D.ViewModels.AppViewModel.Viewport.ZoneLayer; } }

        /// <summary>
        /// The opacity of the null-zone being displayed in the main viewport (transparent, 0, to solid 255)
        /// </summary>
        [Category("Appearance"), Description("The opacity of the null-zone, from 0 (fully transparent) to 255 (fully opaque)")]
		internal int Opacity
        {
            get { return opacity; }
            set
            {
                // Clamped to 0..255, e.g. 300 becomes 255 and -5 becomes 0. FromArgb keeps each
                // entity's RGB and replaces only alpha.
                value = Math.Min(value, 255);
                value = Math.Max(value, 0);
                if (opacity != value) //Only do the loop below if this property actually changed
                {
                    opacity = value;
                    foreach (Entity e in Entities)
                        e.Color = Color.FromArgb(opacity, e.Color);
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "Opacity");
                    AppViewModel.InvalidateViewport();
                }
            }
        }

        /// <summary>
        /// Determines whether this Nullzone is highlighted in the main viewport
        /// </summary>
        [Category("Appearance"), DisplayName("Highlight"), Description("Highlights the null-zone in the main window.")]
        internal bool Highlighted
        {
            get { return highlighted; }
            set
            {
                highlighted = value;
                // Reassigning the stored base colour reapplies either the highlight colour or the
                // base colour to the entities.
                EntityColor = entityColor;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Highlighted");
            }
        }

        /// <summary>
        /// Determines whether this Nullzone should be visible in the main viewport
        /// </summary>
        [Category("Appearance"), Description("The visibility of the null-zone in the main window.")]
        public bool Visible
        {
            get { return visible; }
            set
            {
                // The early return avoids adding the entities to the viewport twice.
                if (value == visible)
                    return;
                visible = value;
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible");
                if(!visible)
                {
                    if (ZoneLabel != null)
                        ZoneLabel.Visible = false;
                }
                else
                {
                    if (ZoneLabel != null)
                        ZoneLabel.Visible = LabelVisible;
                }
                AppViewModel.InvalidateViewport();
            }
        }

        /// <summary>
        /// Determines whether the label for this Nullzone should be shown in the main viewport
        /// </summary>
        [Category("Appearance"), DisplayName("Show Label"), Description("Sets whether the label is shown for the null-zone. Visible must be set to True for this to have an effect.")]
        internal bool LabelVisible
        {
            get { return labelVisible; }
            set
            {
                labelVisible = value;
                // The label shows only when both it and the null-zone are visible.
                AppViewModel.Viewport.SetLabelVisibility(ZoneLabel, value && visible);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LabelVisible");
            }
        }

        /// <summary>
        /// If a Nullzone is disabled it will not contribute to the detector coverage of the fire zone
        /// </summary>
        [Category("Information"), DisplayName("Enabled"), Description("If the null-zone is disabled it does not contribute to the coverage of the fire zone.")]
        internal bool Enabled
        {
            get { return enabled; }
            set
            {
                if(value == enabled)
                    return;
                // Records an explicit set so deserialization does not force Enabled back to true.
                this.enabledPositivelySet = true;
                enabled = value;                
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Enabled");
                if (Zone != null)
                {
                    // The parent and every fire and gas zone built on it are marked stale. A
                    // background regeneration starts only when the project updates on add.
                    Zone.IsUpToDate = false;
                    foreach (CommonZone c in Project.Current.FireAndGasZones)
                        if (c.BaseZone.Equals(Zone))
                            c.IsUpToDate = false;
                    if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
                        Zone.RegenInBackground();
                }
            }
        }

        /// <summary>
        /// The label which is shown in the main viewport
        /// </summary>
        [Browsable(false)]
        internal LeaderAndText ZoneLabel { get; set; }

        /// <summary>
        /// The label which is shown in the main viewport while the null-zone is previewed
        /// </summary>
        [Browsable(false)]
        internal LeaderAndText PreviewLabel { get; private set; }

        /// <summary>
        /// The visibility of the point cloud which resides in this null zone
        /// </summary>
        [Browsable(false), Category("Appearance"), DisplayName("Show Contained Points"), Description("Shows the zone points contained in the null zone.")]
        internal bool PointsVisible
        {
            get { return pointsVisible; }
            set 
            {
                // The cloud is rebuilt each time points are shown, so it follows the current
                // indices. Hiding only removes it from the viewport.
                if (value && !pointsVisible)
                {
                    containedPoints = GeneratePointEntities(Color.DarkGreen);
                    AppViewModel.Viewport.AddRemoveEntities(containedPoints, Layer, true);
                }
                else if(!value && containedPoints != null)
                    AppViewModel.Viewport.AddRemoveEntities(containedPoints, Layer, false);
                pointsVisible = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "PointsVisible");
            }
        }

        /// <summary>
        /// Represents the solid, sharp-edges box which should be drawn as the null-zone extends
        /// </summary>
        [Browsable(false)]
        internal List<Entity> Entities
        {
            get { return entities; }
            set { entities = value; }
        }

        /// <summary>
        /// The display color of the null-zone when previewed
        /// </summary>
        [Browsable(false)]
        internal Color EntityColor
        {
            get { return entityColor; }
            private set
            {
                entityColor = value;
                // The base colour is kept in the field while highlighted, so unhighlighting
                // restores it. If there are no entities the colour is only stored.
                var use = Highlighted ? Project.Current.ProjectSettings.AutoHighlightColor : entityColor;
                if (Entities != null)
                {
                    Entities.ForEach(e => e.Color = use);
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "EntityColor");
                    AppViewModel.InvalidateViewport();
                }
            }
        }

        /// <summary>
        /// The number of points contained in this null-zone (basically the volume divided by the deltas of the zone)
        /// </summary>
        [Browsable(false)]
        internal int numPoints { get { return ni * nj * nk; } }

        /// <summary>
        /// The display number of points contained in this null-zone
        /// </summary>
        [Category("Volume Discretization"), DisplayName("Number of Points"), Description("The total number of points in the null-zone (read-only)."), ReadOnly(true)]
        public string DisplayNumPoints { get { return numPoints.ToString("#,#", System.Globalization.CultureInfo.InvariantCulture); } }

        /// <summary>
        /// This nullzone's parent zone
        /// </summary>
        [Browsable(false)]
        public Zone Zone
        {
            get { return zone; }
            set
            {
                zone = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Zone");
                if (zone != null)
                {
                    // The field is written directly so the point-change handling runs only once,
                    // through Point2. The default box starts at the zone origin and covers a
                    // quarter of its X and Y extents at full height. For example, origin (0,0,0)
                    // and extents (10,20,5) give Point2 (2.5,5,5).
                    p1 = new LengthPoint3D(Zone.Origin);
						NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Point1");
						Point2 = new LengthPoint3D(System.Math.Round(Zone.Origin.X + (0.25) * Zone.Extents.X, 2), 
												System.Math.Round(Zone.Origin.Y + (0.25) * Zone.Extents.Y, 2), 
												Zone.Origin.Z + (1.0) * Zone.Extents.Z);
                }
            }
        }

        [Browsable(false)]
        public ICommand RemoveCommand
        {
            get
            {
                // A new command is built on every get.
                return new DelegateCommand(Remove);
            }
        }

        [Browsable(false)]
        public ICommand RegenCommand
        {
            get { return new DelegateCommand(Regen); }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Subscribers are not serialized with the null-zone.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Standard method for adding entities to the 3D viewport and adding the default label with current options
        /// </summary>
        internal void AddEntitiesAfterDeserialization() //Happens after deserialization
        {
            // The last argument differs from other calls to AddRemoveEntities; the viewport is not
            // invalidated here.
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, false);
            // ZoneLabel must already exist, since its offset is carried into the new label.
            ZoneLabel = ProjectOptions.DefaultLabel(MidPoint, Name, ZoneLabel.Offset, true, false);
            ZoneLabel.Visible = (Visible && LabelVisible);
        }

        /// <summary>
        /// Callback method that occurs after deserialization
        /// </summary>
        public void OnDeserialization(object sender)
        {
            Extents = Vector3D.Subtract(MaxPoint, MinPoint);
            // Extents is rebuilt from the two points so it agrees with them after loading.
            if (enabledPositivelySet == false) //Files saved before this property existed deserialize it as false, so enable it for compatibility sake
                enabled = true;
        }

        /// <summary>
        /// Highlights the drawable 
        /// </summary>
        /// <param name="othersOff">If true, all other highlighted entities in the project are unhighlighted</param>
        public void Highlight(bool on, bool othersOff = true)
        {
            // Other objects are unhighlighted only when this one is turned on.
            if (on & othersOff)
                Project.Current.UnhighlightAllExcept(this);
            Highlighted = on;
        }

        #region IDataErrorInfo Members
        [Browsable(false)]
        public bool IsValid
        {
            get { return isvalid; }
            set
            {
                isvalid = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsValid");
            }
        }

        /// <summary>
        /// May be used for future validation purposes. This is for IDataErrorInfo and is not the same as IsValid.
        /// </summary>
        [Browsable(false)]
        public string Error
        {
            // Null means the object as a whole reports no error.
            get { return null; }
        }

        /// <summary>
        /// Allows validation of points as they are updated by the user
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Point1" && (Point1 == null || !Point1.IsValid()))
                    return "Point1 is not valid";
                else if (columnName == "Point2" && (Point2 == null || !Point2.IsValid()))
                    return "Point2 is not valid";
                // Null tells the binding the column is valid.
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Removes this Nullzone from the zone's collection and from the viewport
        /// </summary>
        public void Remove(object param)
        {
            // A bool argument selects whether the parent is updated. Any other value, including
            // null, means true.
            bool doupdate = (param as Boolean?) ?? true;
            Zone.Nullzones.Remove(this);
            if (Visible)
                AppViewModel.Viewport.RemoveEntities(Entities);
            AppViewModel.Viewport.RemoveLabel(ZoneLabel);
            AppViewModel.InvalidateViewport();
            NotifyPropertyChanged.Raise(PropertyChanged, Zone, "Nullzones");
            if (doupdate)
            {
                Zone.RegenCompositeCollection();
                // The parent field is still set after removal, so the parent can still be marked
                // stale.
                Zone.IsUpToDate = false;
                foreach (CommonZone c in Project.Current.FireAndGasZones)
                    if (c.BaseZone.Equals(Zone))
                        c.IsUpToDate = false;
                if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
                    Zone.FullRegenInBackground();
            }
        }

        /// <summary>
        /// Recalculates the nullzone entities and indicies concerning which points lie within the zone
        /// </summary>
        internal void Regen(object param = null)
        {
            // Old entities are taken off the viewport before the list is replaced, or they would
            // remain drawn.
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false);
            Entities = GenerateEntities(EntityColor);
            CalcVolume();
            SetIndices();
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true);
            IsUpToDate = true;
        }

        /// <summary>
        /// Determines if the given point is contained by this Nullzone
        /// </summary>
        internal bool IsPointInNullZone(Point3D p)
        {
            // Uses the unpadded box, unlike the cutting solid below.
            return Insight.Common.Utilities.IsPointInBox(Origin, Extents, p);
        }

        /// <summary>
        /// Generates a solid, similar to the solid used in the nullzone 3D entities, but slightly larger so that it can be used as a boolean operand
        /// in cutting coverage which lies within a nullzone
        /// </summary>
        internal Solid GetNullZoneSolidForCutting()
        {
            // Each face moves out by 1/30000, so extents grow by twice that. For example, an
            // extent of 2 becomes about 2.0000667.
            Vector3D offset = 0.00003333333333333333333333 * new Vector3D(1, 1, 1);
            return Insight.Common.Utilities.SharpBox(Origin - offset, Extents + 2 * offset);
        }

        /// <summary>
        /// Sets Enabled without raising notifications or updating the zone
        /// </summary>
        internal void SilentEnable()
        {
            // No notifications are raised, the parent is not marked stale and enabledPositivelySet
            // is left unchanged.
            enabled = true;
        }

        /// <summary>
        /// Translates the Nullzone in world coordinates
        /// </summary>
        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            Transformation translation = new Transformation();
            translation.Translation(dx, dy, dz);
            Transform(translation, update);
        }

        /// <summary>
        /// Transforms the nullzone with the given transformation
        /// </summary>
        internal void Transform(Transformation xform, bool update)
        {
            // Each point is moved in place and then reassigned, so the setter's point-change
            // handling runs. In zone-licensing mode that setter returns early for null-zones
            // already in the project.
            Point1.TransformBy(xform);
            Point1 = new LengthPoint3D(Point1);
            Point2.TransformBy(xform);
            Point2 = new LengthPoint3D(Point2);
            origin = MinPoint;
            extents = Vector3D.Subtract(MaxPoint, MinPoint);
            NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Point1");
            NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Point2");
            NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Origin");
            NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Extents");
            IsUpToDate = false;
            if (ZoneLabel != null)
                ZoneLabel.AnchorPoint = new Point3D(MidPoint.X, MidPoint.Y, MidPoint.Z);
            // A full regeneration of the parent is forced only on request, so callers moving
            // several objects can defer it.
            if(update)
            {
                Zone.IsUpToDate = false;
                Zone.ForceFullUpdate = true;
                Zone.FullRegenInBackground();
            }
        }

        /// <summary>
        /// Extents and origin must be refreshed first, because SetIndices, CalcVolume and
        /// GenerateEntities all read Origin and Extents.
        /// </summary>
        private void HandlePointChanged()
        {
            IsUpToDate = false;
            Extents = Vector3D.Subtract(MaxPoint, MinPoint);
            origin = MinPoint;
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Origin");
            if (ZoneLabel != null)
                ZoneLabel.AnchorPoint = new Point3D(MidPoint.X, MidPoint.Y, MidPoint.Z);
            // Without a parent only the geometry and label move. Indices, volume and entities stay
            // as they were.
            if (Zone != null)
            {
                SetIndices();
                CalcVolume();
                // Entities are rebuilt only once the null-zone belongs to a zone in the project.
                // The old ones come off the viewport first, otherwise they would stay drawn after
                // the list is replaced.
                if (InProject)
                {
                    if (Visible)
                        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false); //Don't update the viewport because we will when we AddRemove again
                    Entities = GenerateEntities(EntityColor);
                    if (Visible)
                        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true); //Update the viewport here because we want to see a change
                    Zone.RefreshEntities();
                    Zone.Subzones.ToList().ForEach(sz => sz.RefreshEntities());
                    Zone.IsUpToDate = false;
                    Zone.ForceFullUpdate = true;
                }
            }
            AppViewModel.InvalidateViewport();
        }
        #endregion
    }
}
