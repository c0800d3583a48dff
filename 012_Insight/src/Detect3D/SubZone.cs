/*
 * Models one risk-graded sub-zone: either an axis-aligned box (spatial) or a padded equipment hull
 * (equipment) lying over the regular point grid of its parent Zone. Any change to the defining
 * points, hull, offset or fillets flows through HandlePointChanged or Regen, which run SetIndices
 * to map the bounds onto grid index ranges, GenerateBoundingMesh to build the display mesh,
 * CalculatePoints to flag excluded grid points and derive volumes, and then rebuild the Eyeshot
 * entities. CalculateCoverage turns a per-point visibility array into cumulative coverage
 * percentages per level. Staleness spreads outward through IsUpToDate and TransmitOutOfDate to the
 * fire and gas zones, contours, isovolumes and flame detector layouts built on the same base zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Drawing;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using Insight;
using Insight.Common;
using Insight.Common.Units;
using Insight.Common.Interfaces;
using Insight.Octrees;
using Insight.Maths;
using Insight.ViewModels;
using Detect3D.Optimization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D
{
    /// <summary>
    /// A class containing the information about a sub-zone - a risk control grade and an area in space associated with it.
    /// </summary>
    [Serializable]
    public class SubZone : INotifyPropertyChanged, IDeserializationCallback, IHighlight, IAnalysisObject, IUpToDate, IViewModel, IDataErrorInfo, ITranslate, ICopy, IRotate
    {
        #region Fields and Properties

        #region General properties

        /// <summary>
        /// The name of the sub-zone. Default = "Sub-Zone 0" + 1.
        /// </summary>
        [Category("Information")]
        [Description("The name of the sub-zone.")]
        public string Name
        {
            get { return name; }
            set
            {
                // Stores the name first so the label text below picks up the new value.
                name = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Name");
                // The constructor sets Name before it creates ZoneLabel, so this guard skips the
                // label update and its LocationLabel notification during construction.
                if (ZoneLabel != null)
                {
                    ZoneLabel.Text = Name;
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "LocationLabel");
                }
                AppViewModel.InvalidateViewport();
            }
        }
        string name;

        /// <summary>
        /// The risk grade of the sub-zone. Default = CG1.0.
        /// </summary>
        [Category("Information")]
        [Description("The risk grade of the sub-zone.")]
        [DisplayName("Risk Grade")]
        [System.ComponentModel.Editor(typeof(UserInterface.Custom_Editors.RiskGradeEditor), typeof(UserInterface.Custom_Editors.RiskGradeEditor))]
        public RiskGrade RiskGrade
        {
            get { return riskGrade; }
            set
            {
                // A null grade is discarded and the previous grade stays in place, so the rest of
                // the setter can dereference RiskGrade without a check.
                if (value == null)
                    return;
                riskGrade = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RiskGrade");
                // Keeps the current alpha, which carries the opacity, and takes only the RGB of
                // the grade's colour. For example, alpha 80 with a red grade gives
                // semi-transparent red. Entities are recoloured only once they exist.
                if (riskGrade != null)
                    EntityColor = Color.FromArgb(entityColor.A, riskGrade.Color);
                // Only a sub-zone registered in its zone affects statistics. For each fire or gas
                // zone on the same base zone, if no visibility data exists yet for this grade's
                // coverage reference, the zone is marked stale. Otherwise its statistics are
                // regenerated from the visibility it already has.
                if (Zone != null && Zone.Subzones.Contains(this))
                {
                    foreach (CommonZone czone in Project.Current.FireAndGasZones)
                    {
                        if (czone.BaseZone.Equals(Zone))
                        {
                            if (!czone.PointVisibility.ContainsKey(RiskGrade.GetReference(czone.IsFireZone)))
                            {
                                czone.IsUpToDate = false;
                            }
                            else
                            {
                                czone.GenerateStatistics();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True if calculations are up-to-date.
        /// </summary>
        [Browsable(false)]
        public bool IsUpToDate
        {
            get { return isUpToDate; }
            set
            {
                // Contours and isovolumes tied to this sub-zone are marked stale on every
                // assignment, including one that sets true. The optimization status changes only
                // when the value is false and the sub-zone is registered in its zone.
                isUpToDate = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");

                if (!isUpToDate && Zone != null && Zone.Subzones != null && Zone.Subzones.Contains(this))
                {
                    SetOptimizationUpToDateStatus(false);
                }
                // ToList takes a snapshot before ForEach. Setting IsUpToDate on a contour
                // therefore cannot disturb the enumeration of the project collection.
                Project.Current.AllContours.Where(c => c.Subzone == this).ToList().ForEach(c => c.IsUpToDate = false);
                Project.Current.AllIsovolumes.Where(c => c.Subzone == this).ToList().ForEach(c => c.IsUpToDate = false);
            }
        }

        /// <summary>
        /// The origin of the sub-zone (read-only).
        /// </summary>
        [Category("Placement and Size")]
        [Description("The origin of the sub-zone (read-only).")]
        [Browsable(false)]
        public LengthPoint3D Origin
        {
            get { return origin; }
        }

        /// <summary>
        /// The extents of the sub-zone (dx, dy, dz) (read-only).
        /// </summary>
        [Category("Placement and Size")]
        [Description("The extents of the sub-zone (dx, dy, dz) (read-only).")]
        [Browsable(false)]
        public Vector3D Extents
        {
            get { return extents; }
            private set
            {
                // Volume and external volume come from extents and point counts, so their display
                // wrappers are notified together with Extents.
                extents = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Extents");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayVolume");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayExternalVolume");
            }
        }

        /// <summary>
        /// True when the sub-zone is bounded outside the current zone.
        /// </summary>
        [Browsable(false)]
        internal bool OutOfBounds
        {
            get
            {
                // Reports true only when the two boxes are disjoint on at least one axis. Boxes
                // that share just a face still count as overlapping. With a null Zone it is false.
                // Example: a sub-zone spanning X 5..8 in a zone spanning X 0..4 gives MinPoint.X 5
                // > 4, so it is out of bounds.
                return (Zone != null && (
                    MinPoint.X > Zone.MaxPoint.X ||
                    MaxPoint.X < Zone.MinPoint.X ||
                    MinPoint.Y > Zone.MaxPoint.Y ||
                    MaxPoint.Y < Zone.MinPoint.Y ||
                    MinPoint.Z > Zone.MaxPoint.Z ||
                    MaxPoint.Z < Zone.MinPoint.Z));
            }
        }

        /// <summary>
        /// The "null" points for the sub-zone.
        /// </summary>
        [Browsable(false)]
        internal bool[] NullPoints
        {
            // Holds one flag per grid point of the sub-zone in local order, i fastest, then j,
            // then k, with length numPoints. CalculatePoints rebuilds it, and every consumer
            // indexes it with the local formula i - istart + (j - jstart) * ni + (k - kstart) * ni
            // * nj.
            get { return nullPoints; }
            set { nullPoints = value; }
        }
        bool[] nullPoints;

        /// <summary>
        /// The minimum point of the sub-zone (rationalized).
        /// </summary>
        [Browsable(false)]
        internal LengthPoint3D MinPoint
        {
            // Takes the component-wise minimum of both defining points, so Point1 and Point2 may
            // be given in either order. MaxPoint does the same with the maximum.
            get { return Insight.Common.Utilities.GetMinPoint(Point1, Point2); }
        }

        /// <summary>
        /// The maximum point of the sub-zone (rationalized).
        /// </summary>
        [Browsable(false)]
        internal LengthPoint3D MaxPoint
        {
            get { return Insight.Common.Utilities.GetMaxPoint(Point1, Point2); }
        }

        /// <summary>
        /// The midpoint of the sub-zone (rationalized).
        /// </summary>
        [Browsable(false)]
        internal LengthPoint3D MidPoint
        {
            get
            {
                // The midpoint is taken over the part of the sub-zone that overlaps the zone,
                // which keeps labels inside the zone. Example: a sub-zone X 2..10 in a zone X 0..6
                // gives m1 = 2 and m2 = 6, so the midpoint X is 4 rather than 6. Out-of-bounds
                // sub-zones use their own unclipped box.
                LengthPoint3D m1 = Insight.Common.Utilities.GetMinPoint(Point1, Point2);
                LengthPoint3D m2 = Insight.Common.Utilities.GetMaxPoint(Point1, Point2);
                if (Zone != null && !OutOfBounds)
                {
                    m1 = Insight.Common.Utilities.GetMaxPoint(m1, Insight.Common.Utilities.GetMinPoint(Zone.Point1, Zone.Point2));
                    m2 = Insight.Common.Utilities.GetMinPoint(m2, Insight.Common.Utilities.GetMaxPoint(Zone.Point1, Zone.Point2));
                }
                return Insight.Common.Utilities.GetMidPoint(m1, m2);
            }
        }

        /// <summary>
        /// Holds the world position of grid point (istart, jstart, kstart), written by SetIndices.
        /// CalculatePoints adds local index multiples of the zone spacing to it when it tests
        /// fillet distances.
        /// </summary>
        [Browsable(false)]
        internal Point3D FirstPoint { get; set; }

        /// <summary>
        /// The calculated volume of the sub-zone.
        /// </summary>
        [Browsable(false)]
        internal double Volume
        {
            // The backing field is written only by CalculatePoints, as the count of non-null
            // points times the volume per point.
            get { return volume; }
        }

        /// <summary>
        /// The calculated external volume of the sub-zone.
        /// </summary>
        [Browsable(false)]
        internal double ExternalVolume
        {
            get { return externalVolume; }
            private set
            {
                externalVolume = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ExternalVolume");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayExternalVolume");
            }
        }

        /// <summary>
        /// The total volume of the sub-zone.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Volume")]
        [Description("The total volume of the sub-zone.")]
        [PropertyOrder(3)]
        public Volume DisplayVolume
        {
            // Each read wraps the raw double in a fresh unit-aware Volume for the property grid.
            get { return new Volume(Volume); }
        }

        /// <summary>
        /// The total external volume of the sub-zone.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("External Volume")]
        [Description("The total external volume of the sub-zone.")]
        [PropertyOrder(4)]
        public Volume DisplayExternalVolume
        {
            // Uses the same wrapping as DisplayVolume, applied to the externally exposed volume
            // computed in CalculatePoints.
            get { return new Volume(ExternalVolume); }
        }

        /// <summary>
        /// Shows whether the Subzone is in the current project.
        /// </summary>
        [Browsable(false)]
        public bool InProject
        {
            // Scans every zone in the current project on each read, so the cost grows with the
            // number of zones and sub-zones.
            get { return Project.Current.AllZones.Any(z => z.Subzones.Contains(this)); }
        }

        #endregion

        #region Placement and size properties

        /// <summary>
        /// The first point of the sub-zone. Default = (0, 0, 0).
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Defining Point 1")]
        [Description("The first point of the sub-zone.")]
        [PropertyOrder(1)]
        [System.ComponentModel.Editor(typeof(Insight.UserInterface.Custom_Editors.LengthPoint3DEditor), typeof(Insight.UserInterface.Custom_Editors.LengthPoint3DEditor))]
        public LengthPoint3D Point1
        {
            get { return p1; }
            set
            {
                // Edits are dropped in zone-licensing mode and for equipment sub-zones already
                // registered in a zone, because their points derive from the hull plus offset.
                // UpdateBoundingPoints and the Zone setter write p1 and p2 directly and are not
                // affected by this guard.
                if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing ||
                    Type == SubzoneType.Equipment && Zone != null && Zone.Subzones.Contains(this))
                    return;
                p1 = value;
                // Validation runs before HandlePointChanged, which rebuilds indices, null points
                // and entities from the new point.
                NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Point1");
                HandlePointChanged();
            }
        }
        LengthPoint3D p1 = new LengthPoint3D(0, 0, 0);

        /// <summary>
        /// The second point of the sub-zone. Default = (0.5,  0.5, 0.5).
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Defining Point 2")]
        [Description("The second point of the sub-zone.")]
        [PropertyOrder(2)]
        [System.ComponentModel.Editor(typeof(Insight.UserInterface.Custom_Editors.LengthPoint3DEditor), typeof(Insight.UserInterface.Custom_Editors.LengthPoint3DEditor))]
        public LengthPoint3D Point2
        {
            get { return p2; }
            set
            {
                // Applies the same guard as Point1: licensing mode and registered equipment
                // sub-zones ignore edits from the property grid.
                if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing ||
                    Type == SubzoneType.Equipment && Zone != null && Zone.Subzones.Contains(this))
                    return;
                p2 = value;
                NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Point2");
                HandlePointChanged();
            }
        }
        LengthPoint3D p2 = new LengthPoint3D(1, 1, 1);

        /// <summary>
        /// The type of sub-zone.
        /// </summary>
        [Browsable(false)]
        public SubzoneType Type { get; set; }

        /// <summary>
        /// The sub-zone's triangular mesh enclosing equipment.
        /// </summary>
        [Browsable(false)]
        internal InsightMesh BaseConvexHull
        {
            get { return baseConvexHull; }
            set
            {
                // For an equipment sub-zone the hull drives everything. UpdateBoundingPoints
                // recomputes p1 and p2 from the hull bounds before HandlePointChanged rebuilds
                // from them. Both labels are then re-anchored at the hull centroid, which
                // overrides the midpoint anchor that HandlePointChanged set.
                baseConvexHull = value;
                if (Type == SubzoneType.Equipment)
                {
                    UpdateBoundingPoints();
                    HandlePointChanged();
                    if (BaseConvexHull != null)
                    {
                        Point3D c = BaseConvexHull.GetCentroid();
                        if (PreviewLabel != null)
                            PreviewLabel.AnchorPoint = new Point3D(c.X, c.Y, c.Z);
                        if (ZoneLabel != null)
                            ZoneLabel.AnchorPoint = new Point3D(c.X, c.Y, c.Z);
                    }
                }
            }
        }
        /// <summary>
        /// An empty mesh by default, so spatial sub-zones have a non-null hull.
        /// GenerateBoundingMesh still falls back to the box whenever the vertices or triangles are
        /// null.
        /// </summary>
        internal InsightMesh baseConvexHull = new InsightMesh();

        /// <summary>
        /// The offset radius for subzones. Default = 1 meter.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Offset Radius")]
        [Description("The radius of the sub-zone from the initial selection.")]
        [PropertyOrder(7)]
        [System.ComponentModel.Editor(typeof(Insight.UserInterface.Custom_Editors.LengthPointEditor), typeof(Insight.UserInterface.Custom_Editors.LengthPointEditor))]
        public LengthPoint OffsetRadius
        {
            get { return offsetRadius; }
            set
            {
                // A negative radius is stored as its magnitude: -2 becomes 2. The offset only
                // changes geometry for equipment sub-zones, where it pads the hull on every side,
                // so only those rebuild here.
                offsetRadius = value;
                if (offsetRadius.Value < 0)
                    offsetRadius.Value = Math.Abs(offsetRadius.Value);
                if (Type == SubzoneType.Equipment)
                {
                    IsUpToDate = false;
                    UpdateBoundingPoints();
                    HandlePointChanged();
                }
                NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "OffsetRadius");
            }
        }
        /// <summary>
        /// One unit of length in the project's default unit, or meters when project settings are
        /// not yet loaded.
        /// </summary>
        LengthPoint offsetRadius = new LengthPoint(1, Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit);

        /// <summary>
        /// The fillet radius for subzone edges. Default = 0.1 meters.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Fillet Radius, m")] 
        [Description("The fillet radius in meters.")]
        [PropertyOrder(6)]
        public double FilletRadius
        {
            // Reads pass through GetValidFilletRadius while the raw value is stored, so the radius
            // can grow back if the extents later allow it. Example: stored 3 with extents (4, 4,
            // 10) under the default rule reads as min(3, 2) = 2.
            get { return GetValidFilletRadius(filletRadius); }
            set
            {
                filletRadius = value;
                // Fillets change which grid points count, so the sub-zone and every fire or gas
                // zone sharing its base zone are marked stale.
                IsUpToDate = false;
                NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "FilletRadius");
                TransmitOutOfDate();
            }
        }
        double filletRadius = 0.1;

        /// <summary>
        /// The settings for which subzone edges to fillet. Default = all sides and top filleted.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Fillet Edges")]
        [Description("The sub-zone edges that are filleted. Only relevant for spatial (cuboid) subzones.")]
        [PropertyOrder(5)]
        public ZoneFilletingType FilletType
        {
            get { return filletType; }
            set
            {
                // Acts only on a real change. The per-edge flags are rebuilt from the new type,
                // and FilletRadius is re-raised because its clamp in GetValidFilletRadius depends
                // on the type.
                if (filletType != value)
                {
                    filletType = value;
                    EdgeFilleting = Zone.FilletEdgesBasedOnType(filletType);
                    IsUpToDate = false;
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "FilletType");
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "FilletRadius");
                    TransmitOutOfDate();
                }
            }
        }
        ZoneFilletingType filletType;

        /// <summary>
        /// The settings for which subzone edges to fillet. Default = all sides and top filleted.
        /// </summary>
        [Browsable(false)]
        internal bool[] EdgeFilleting
        {
            get { return edgeFilleting; }
            set
            {
                // Writing the flags marks the sub-zone stale and notifies FilletingUsed, which is
                // derived from this array.
                edgeFilleting = value;
                IsUpToDate = false;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "FilletingUsed");
            }
        }
        /// <summary>
        /// CalculatePoints indexes these flags per corner through RoundedCorner and per edge, and
        /// the setter of FilletType replaces the array with the result of FilletEdgesBasedOnType.
        /// </summary>
        bool[] edgeFilleting = new bool[8];

        /// <summary>
        /// Shows whether filleting is used at all in the sub-zone.
        /// </summary>
        [Category("Placement and Size")]
        [DisplayName("Fillet Used")]
        [Description("Shows whether filleting is used on the sub-zone.")]
        [Browsable(false)]
        public bool FilletingUsed
        {
            get
            {
                // Equipment sub-zones never use fillets. A null array, which can occur after
                // loading, is recreated as all false before the check. The result is true when any
                // flag is set.
                if (Type != SubzoneType.Spatial)
                    return false;
                if (edgeFilleting == null)
                    edgeFilleting = new bool[8];
                return edgeFilleting.Any(e => e);
            }
        }
        #endregion

        #region Display properties

        /// <summary>
        /// Shows whether the contained zone points are displayed on the main graphics screen. Default = false (not visible).
        /// </summary>
        [Browsable(false)]
        [Category("Appearance")]
        [DisplayName("Show Contained Points")]
        [Description("Shows the zone points contained in the sub-zone.")]
        public bool PointsVisible
        {
            get { return pointsVisible; }
            set
            {
                // Work happens only on a false-to-true transition: convex bounds are refreshed and
                // a pink point cloud of the included grid points is added. Turning the points off
                // removes the cached cloud but keeps the object. Both fields are non-serialized,
                // so the points start hidden after loading.
                if (value && !pointsVisible)
                {
                    GenerateConvexBounds();
                    containedPoints = GeneratePointEntities(System.Drawing.Color.Pink);
                    AppViewModel.Viewport.AddRemoveEntities(containedPoints, Layer, true);
                }
                else if (!value && containedPoints != null)
                {
                    AppViewModel.Viewport.AddRemoveEntities(containedPoints, Layer, false);
                }
                pointsVisible = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "PointsVisible");
            }
        }
        [NonSerialized]
        bool pointsVisible = false;
        [NonSerialized]
        PointCloud containedPoints;

        /// <summary>
        /// The layer on which the sub-zone is drawn.
        /// </summary>
        [Browsable(false)]
        internal devDept.Eyeshot.Layer Layer { get { return ViewModels.AppViewModel.Viewport.ZoneLayer; } }

        /// <summary>
        /// The opacity of the sub-zone.
        /// </summary>
        [Category("Appearance")]
        [Description("The opacity of the sub-zone, from 0 (fully transparent) to 255 (fully opaque)")]
        public int Opacity
        {
            get { return opacity; }
            set
            {
                // Clamps into 0..255, so 300 becomes 255 and -5 becomes 0. The alpha is then
                // written into the stored colour and into every entity's current colour, which
                // also holds the highlight colour while highlighted.
                value = Math.Min(value, 255);
                value = Math.Max(value, 0);
                if (opacity != value)
                {
                    opacity = value;
                    entityColor = System.Drawing.Color.FromArgb(opacity, entityColor);
                    foreach (Entity e in Entities)
                    {
                        e.Color = System.Drawing.Color.FromArgb(opacity, e.Color);
                    }
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "Opacity");
                    AppViewModel.InvalidateViewport();
                }
            }
        }
        /// <summary>
        /// Starting opacity. The main constructor builds the initial entity colour from it.
        /// </summary>
        int opacity = 80;

        bool highlighted;
        /// <summary>
        /// Shows whether the sub-zone is highlighted.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Highlight")]
        [Description("Highlights the sub-zone in the main window.")]
        public bool Highlighted
        {
            get { return highlighted; }
            set
            {
                highlighted = value;
                // Reassigning the stored colour makes the EntityColor setter redraw entities in
                // the highlight colour when on, or in the stored colour when off.
                EntityColor = entityColor; // set color property
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Highlighted");
            }
        }

        [NonSerialized]
        List<Entity> entities;
        /// <summary>
        /// Shows whether the sub-zone is visible.
        /// </summary>
        [Category("Appearance")]
        [Description("The visibility of the sub-zone in the main window.")]
        public bool Visible
        {
            get { return visible; }
            set
            {
                // The early return prevents adding the same entities to the viewport twice or
                // removing them twice.
                if (value == visible)
                    return;
                visible = value;
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible");
                // The label is shown only when the sub-zone is visible and LabelVisible is set.
                // Hiding the sub-zone hides the label but keeps the LabelVisible flag.
                if (!visible)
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
        bool visible;

        /// <summary>
        /// Shows whether the label is visible for the sub-zone.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Label")]
        [Description("Sets whether the label is shown for the sub-zone. Visible must be set to True for this to have an effect.")]
        public bool LabelVisible
        {
            get { return labelVisible; }
            set
            {
                labelVisible = value;
                // The label appears only when the sub-zone is also visible. Since visible starts
                // false, a new sub-zone shows no label until Visible is set.
                AppViewModel.Viewport.SetLabelVisibility(ZoneLabel, value && visible);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LabelVisible");
            }
        }
        bool labelVisible;

        /// <summary>
        /// The displayed name of the sub-zone.
        /// </summary>
        [Browsable(false)]
        internal LeaderAndText ZoneLabel { get; set; }

        /// <summary>
        /// The displayed name of the sub-zone when in preview.
        /// </summary>
        [Browsable(false)]
        internal LeaderAndText PreviewLabel { get; private set; }

        /// <summary>
        /// The entities that represent the sub-zone in the main window.
        /// </summary>
        [Browsable(false)]
        internal List<Entity> Entities { get { return entities; } set { entities = value; } }

        /// <summary>
        /// The color of the sub-zone in the main window.
        /// </summary>
        [Browsable(false)]
        public System.Drawing.Color EntityColor
        {
            get { return entityColor; }
            set
            {
                entityColor = value;
                // The stored colour is always kept. The highlight colour replaces it only while
                // the entities are drawn highlighted. When Entities is still null, as in the
                // constructor before entities are generated, nothing is drawn or notified.
                System.Drawing.Color drawColor = (Highlighted ? Project.Current.ProjectSettings.AutoHighlightColor : entityColor);
                if (Entities != null)
                {
                    Entities.ForEach(e => e.Color = drawColor);
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "EntityColor");
                    AppViewModel.InvalidateViewport();
                }
            }
        }
        System.Drawing.Color entityColor;
        #endregion

        #region Calculation Properties

        /// <summary>
        /// The i-index of the sub-zone's start.
        /// </summary>
        [Browsable(false)]
        internal int istart { get; private set; }

        /// <summary>
        /// The j-start for the sub-zone.
        /// </summary>
        [Browsable(false)]
        internal int jstart { get; private set; }

        /// <summary>
        /// The k-start for the sub-zone.
        /// </summary>
        [Browsable(false)]
        internal int kstart { get; private set; }

        /// <summary>
        /// The i-index for the sub-zone's end.
        /// </summary>
        [Browsable(false)]
        internal int iend { get; private set; }

        /// <summary>
        /// The j-end for the sub-zone.
        /// </summary>
        [Browsable(false)]
        internal int jend { get; private set; }

        /// <summary>
        /// The k-end for the sub-zone.
        /// </summary>
        [Browsable(false)]
        internal int kend { get; private set; }

        /// <summary>
        /// Number of points in i- direction.
        /// </summary>
        [Browsable(false)]
        internal int Ni { get { return ni; } }
        /// <summary>
        /// Holds iend - istart + 1, set by SetIndices. It starts at 1 so numPoints is 1 before the
        /// first SetIndices. It drops to 0 for an out-of-bounds sub-zone.
        /// </summary>
        int ni = 1;

        /// <summary>
        /// Number of points in j- direction.
        /// </summary>
        [Browsable(false)]
        internal int Nj { get { return nj; } }
        int nj = 1;

        /// <summary>
        /// Number of points in k- direction.
        /// </summary> 
        [Browsable(false)]
        internal int Nk { get { return nk; } }
        int nk = 1;

        /// <summary>
        /// The total number of points in the zone.
        /// </summary>
        [Browsable(false)]
        internal int numPoints { get { return ni * nj * nk; } }

        /// <summary>
        /// The total number of external points in the zone.
        /// </summary>
        [Browsable(false)]
        internal int numPointsExternal { get; set; }

        /// <summary>
        /// The total number of "null" points in the zone.
        /// </summary>
        [Browsable(false)]
        internal int numPointsNull { get; set; }

        /// <summary>
        /// The total number of points in the zone, not counting "null" points.
        /// </summary>
        [Browsable(false)]
        internal int numPointsNotNull { get { return numPoints - numPointsNull; } }

        /// <summary>
        /// The total number of external points in the zone, not counting "null" points.
        /// </summary>
        [Browsable(false)]
        internal int numPointsExternalNotNull { get; set; }

        /// <summary>
        /// The formatted number of points in the zone.
        /// </summary>
        [Category("Volume Discretization")]
        [DisplayName("Number of Points")]
        [Description("The total number of points in the sub-zone (read-only).")]
        [ReadOnly(true)]
        public string DisplayNumPoints
        {
            // Counts exclude null points and are formatted with invariant grouping, so 12345 shows
            // as 12,345. The custom "#,#" format renders zero as an empty string.
            get { return numPointsNotNull.ToString("#,#", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Holds the per-level percentages that CalculateCoverage copies in for fire zones.
        /// GasMappingCoverage plays the same role for gas zones.
        /// </summary>
        [Browsable(false)]
        internal CoverageResults FireMappingCoverage { get; set; }

        [Browsable(false)]
        internal CoverageResults GasMappingCoverage { get; set; }

        #endregion

        #region Helper properties

        /// <summary>
        /// The zone to which this sub-zone is attached (null if independent).
        /// </summary>
        [Browsable(false)]
        public Zone Zone
        {
            get { return zone; }
            set
            {
                // Attaching a zone resets the defining points: p1 is written directly to the zone
                // origin, then Point2 goes through its setter to origin plus half the extents,
                // rounded to 2 places. This triggers HandlePointChanged once. Example: origin (0,
                // 0, 0) with extents (10, 6, 4) gives Point2 (5, 3, 2).
                zone = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Zone");
                if (zone != null)
                {
                    p1 = new LengthPoint3D(Zone.Origin);
                    NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "Point1");
                    Point2 = new LengthPoint3D(Insight.Common.Utilities.Rounded(Zone.Origin + 0.5 * Zone.Extents, 2));
                }
            }
        }
        Zone zone;

        /// <summary>
        /// A wrapper on the Remove method.
        /// </summary>
        [Browsable(false)]
        public ICommand RemoveCommand
        {
            get
            {
                // Each read creates a new DelegateCommand bound to Remove.
                return new DelegateCommand(Remove);
            }
        }

        /// <summary>
        /// A wrapper on the Regen method.
        /// </summary>
        [Browsable(false)]
        public ICommand RegenCommand
        {
            get
            {
                // The command passes its parameter to Regen. A null parameter is not an explicit
                // false, so the regeneration is full.
                return new DelegateCommand(Regen);
            }
        }

        /// <summary>
        /// Implements the INotifyPropertyChanged interface.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Delegates with a fixed name so the main constructor never needs Zone.Subzones to build a
        /// default name.
        /// </summary>
        internal SubZone()
            : this("Sub-Zone 01")
        { }

        /// <summary>
        /// Passes a null zone, a half-unit default box and the project's first risk grade. No zone
        /// means no indices or points are computed until a zone is assigned.
        /// </summary>
        internal SubZone(string name)
            : this(null, new LengthPoint3D(0.0, 0.0, 0.0), new LengthPoint3D(0.5, 0.5, 0.5), Project.Current.RiskGrades[0], name)
        { }

        /// <summary>
        /// The constructor for the Sub-Zone class.
        /// </summary>
        /// <param name="zone">The zone the sub-zone should be attached to.</param>
        /// <param name="grade">The risk grade of the sub-zone.</param>
        /// <param name="name">The name of the sub-zone.</param>
        internal SubZone(Zone zone, RiskGrade grade, string name = null)
            : this(zone, zone.Origin, new LengthPoint3D(zone.Origin + zone.Extents, zone.Origin.Unit), grade, name)
        {
        }

        /// <summary>
        /// The constructor for the Sub-Zone class.
        /// </summary>
        /// <param name="zone">The zone the sub-zone should be attached to.</param>
        /// <param name="point1">The first point of the sub-zone, relative to the zone's origin.</param>
        /// <param name="point2">The second point of the sub-zone, relative to the zone's origin.</param>
        /// <param name="grade">The risk grade of the sub-zone.</param>
        /// <param name="name">The name of the sub-zone.</param>
        internal SubZone(Zone zone, LengthPoint3D point1, LengthPoint3D point2, RiskGrade grade, string name = null)
        {
            // The order matters. Zone first resets the points. RiskGrade sets the colour while
            // Entities is still null. The name default counts the existing sub-zones, so two
            // existing ones give "Sub-Zone 03" and a null zone fails here. The explicit points
            // then override the zone defaults, and only afterwards are entities, colour and labels
            // built, all at MidPoint.
            Zone = zone;
            RiskGrade = grade;
            Name = name == null ? "Sub-Zone " + (Zone.Subzones.Count + 1).ToString("00") : name;
            FireMappingCoverage = new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade);
            GasMappingCoverage = new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade);
            FireMappingCoverage.Type = CoverageResultsType.Subzone;
            GasMappingCoverage.Type = CoverageResultsType.Subzone;
            Type = SubzoneType.Spatial;
            Point1 = new LengthPoint3D(point1);
            Point2 = new LengthPoint3D(point2);
            // Entities are generated in black and immediately recoloured on the next line. That
            // recolour uses the EntityColor setter, so it also honours highlighting.
            Entities = GenerateEntities(System.Drawing.Color.Black);
            EntityColor = System.Drawing.Color.FromArgb(opacity, RiskGrade.Color); // set color property
            ZoneLabel = ProjectOptions.DefaultLabel(MidPoint, Name, true);
            PreviewLabel = ProjectOptions.DefaultLabel(MidPoint, "Preview: Sub-Zone", true);

            // CalculatePoints returns early while IsValid is false, so the validity state after
            // this call decides whether later point calculations run.
            Insight.Validation.Validate(this);
        }

        /// <summary>
        /// Updates the equipment bounding points.
        /// </summary>
        private void UpdateBoundingPoints()
        {
            // Writes p1 and p2 directly. For a registered equipment sub-zone the Point1 and Point2
            // setters would discard the values, and using them would also re-enter
            // HandlePointChanged. Callers run HandlePointChanged themselves afterwards.
            LengthPoint3D min, max;
            if (GetBoundingPoints(out min, out max))
            {
                // Do not raise or validate them here or we'll have a reference null exception
                p1 = min;
                p2 = max;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point1");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point2");
            }
        }

        /// <summary>
        /// Gets the bounding points for the convex hull.
        /// </summary>
        /// <param name="minPoint">The minimum point of the subzone.</param>
        /// <param name="maxPoint">The maximum point of the subzone.</param>
        /// <returns>True if point generation was successful.</returns>
        private bool GetBoundingPoints(out LengthPoint3D minPoint, out LengthPoint3D maxPoint)
        {
            // The out parameters get default points first so they are assigned even when there is
            // no hull and false is returned.
            minPoint = new LengthPoint3D();
            maxPoint = new LengthPoint3D();
            if (BaseConvexHull == null)
            {
                return false;
            }
            Point3D cHMin, cHMax;
            Insight.Common.Utilities.GetBoundingPoints(BaseConvexHull.Vertices, out cHMin, out cHMax);
            // The axis-aligned bounds of the hull vertices are padded by the offset radius on
            // every side. Example: hull X 1..3 with an offset of 0.5 gives X 0.5..3.5. The
            // resulting points are tagged as meters.
            minPoint = new LengthPoint3D(
                cHMin.X - OffsetRadius.Value,
                cHMin.Y - OffsetRadius.Value,
                cHMin.Z - OffsetRadius.Value,
                LengthUnit.meters, 2);
            maxPoint = new LengthPoint3D(
                cHMax.X + OffsetRadius.Value,
                cHMax.Y + OffsetRadius.Value,
                cHMax.Z + OffsetRadius.Value,
                LengthUnit.meters, 2);
            return true;
        }

        /// <summary>
        /// Sets the indexes associated with the Subzone.
        /// </summary>
        internal void SetIndices()
        {
            // Requires a non-null Zone, since FirstPoint below reads its grid. IsolatePoints
            // returns six grid indices, read here as i start and end, j start and end, k start and
            // end. Each end is raised to at least its start, so a flat box still covers one plane
            // of points.
            if (!OutOfBounds)
            {
                // Isolate indices
                int[] idx = Utilities.IsolatePoints(Zone, Origin, Origin + Extents);
                istart = idx[0];
                jstart = idx[2];
                kstart = idx[4];
                iend = Math.Max(istart, idx[1]);
                jend = Math.Max(jstart, idx[3]);
                kend = Math.Max(kstart, idx[5]);
            }
            else
            {
                // An out-of-bounds sub-zone gets end = start - 1, which makes ni, nj and nk zero
                // and numPoints zero. CalculatePoints and the coverage loops then do nothing.
                istart = jstart = kstart = 0;
                iend = jend = kend = -1;
            }

            // Reset point data based on new indexes
            ni = iend - istart + 1;
            nj = jend - jstart + 1;
            nk = kend - kstart + 1;
            FirstPoint = new Point3D(
                Zone.MinPoint.X + istart * Zone.Dx,
                Zone.MinPoint.Y + jstart * Zone.Dy,
                Zone.MinPoint.Z + kstart * Zone.Dz);

            // The convex bounds are stored per (j, k) row of the new index range, so they must be
            // rebuilt whenever the range changes.
            if (Type == SubzoneType.Equipment)
            {
                GenerateConvexBounds();
            }

            NotifyPropertyChanged.Raise(PropertyChanged, this, "numPoints");
        }

        /// <summary>
        /// Holds one [minX, maxX] interval per grid row of an equipment sub-zone, indexed (j -
        /// jstart) + (k - kstart) * nj. It is null when there is no usable hull, and
        /// CalculatePoints then skips the hull test.
        /// </summary>
        double[][] convexBound;

        private void GenerateConvexBounds()
        {
            // Without hull vertices or triangles there is nothing to bound, so the intervals are
            // cleared.
            if (BaseConvexHull == null ||
                BaseConvexHull.Vertices == null || BaseConvexHull.Triangles == null)
            {
                convexBound = null;
                return;
            }
            GeometryOctree bm = null;
            // The bounding mesh is built lazily here. It is non-serialized, so it is absent after
            // loading.
            if (boundingMesh == null)
            {
                GenerateBoundingMesh();
            }
            if (boundingMesh != null)
            {
                bm = new GeometryOctree(boundingMesh, 5, 10);
                convexBound = new double[nj * nk][];
                int index;

                double dx = Zone.Dx;
                // Extents are refreshed from the current points before they size the rays.
                Extents = Vector3D.Subtract(MaxPoint, MinPoint);
                // Each row's ray starts one grid step before the origin in X and spans the extents
                // plus two steps. The ray therefore begins and ends outside the mesh, and its
                // first and last hits are the entry and exit points.
                Point3D startPoint = new Point3D(Origin.X - dx, Origin.Y, Origin.Z);
                Vector3D dirVec = new Vector3D(Extents.X + 2 * dx, 0.0, 0.0);
                List<double> tList = new List<double>();
                for (int k = kstart; k <= kend; k++)
                {
                    startPoint.Z = Zone.MinPoint.Z + k * Zone.Dz;
                    for (int j = jstart; j <= jend; j++)
                    {
                        startPoint.Y = Zone.MinPoint.Y + j * Zone.Dy;
                        index = (j - jstart) + (k - kstart) * nj;
                        convexBound[index] = new double[2];
                        // The returned values are ray parameters, so X = start + t * length.
                        // Example: start -1, length 12, hits at 0.25 and 0.75 give the interval
                        // 2..8. A row with no hits gets a zero-width interval at the ray start,
                        // which excludes every row point at any other X.
                        tList = bm.getTList(startPoint, dirVec, false);
                        if (tList.Count == 0)
                        {
                            convexBound[index][0] = startPoint.X;
                            convexBound[index][1] = startPoint.X;
                        }
                        else
                        {
                            convexBound[index][0] = startPoint.X + tList[0] * dirVec.X;
                            convexBound[index][1] = startPoint.X + tList[tList.Count - 1] * dirVec.X;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders a preview of the subzone when editing information.
        /// </summary>
        public void Preview()
        {
            // Preview entities are built in translucent red on the preview layer and are not
            // stored in Entities. The preview label is moved to the current midpoint before it is
            // shown.
            AppViewModel.Viewport.AddRemoveEntities(GenerateEntities(Color.FromArgb(80, Color.Red), true), AppViewModel.Viewport.PreviewLayer, true);
            if (PreviewLabel != null)
            {
                PreviewLabel.AnchorPoint = MidPoint;
                PreviewLabel.Visible = true;
            }
            AppViewModel.InvalidateViewport();
        }

        internal bool IsWithinZone()
        {
            // A sub-zone without a zone is treated as contained.
            if (Zone == null)
            {
                return true; // zone isn't assigned so it should be fine otherwise
            }

            LengthPoint3D minPoint = Insight.Common.Utilities.GetMinPoint(Point1, Point2);
            Point3D maxPoint = Insight.Common.Utilities.GetMaxPoint(Point1, Point2);

            // Containment is inclusive: both difference vectors must be non-negative on every
            // axis. Example: a zone X 0..10 with a sub-zone X 2..10 gives a high difference of 0,
            // so the sub-zone is inside.
            Vector3D lowVec = Vector3D.Subtract(minPoint, Zone.MinPoint);
            Vector3D highVec = Vector3D.Subtract(Zone.MaxPoint, maxPoint);

            bool lowPos = lowVec.X >= 0.0 && lowVec.Y >= 0.0 && lowVec.Z >= 0.0;
            bool highPos = highVec.X >= 0.0 && highVec.Y >= 0.0 && highVec.Z >= 0.0;

            return lowPos && highPos;
        }

        /// <summary>
        /// Regenerates entities for the sub-zone.
        /// </summary>
        internal void RefreshEntities()
        {
            // Rebuilds only the graphics from the current state. Indices, null points and volumes
            // are left as they are, unlike Regen.
            RemoveEntities(false);
            GenerateBoundingMesh();
            Entities = GenerateEntities(EntityColor); // don't do preview because then it becomes not deletable
            AddEntities();
        }

        /// <summary>
        /// Generates entities for the outline of the sub-zone.
        /// </summary>
        /// <param name="color">The color of the outline.</param>
        /// <returns>An array of entities representing the outline.</returns>
        internal List<Entity> GenerateEntities(System.Drawing.Color color, bool forPreview = false)
        {
            List<Entity> returnEntities = new List<Entity>();
            // A sub-zone overlapping the zone is drawn with its bounding mesh. The list holds the
            // shared boundingMesh instance itself, so later colour changes apply to it directly.
            bool outOfBounds = OutOfBounds;
            if (!outOfBounds)
            {
                GenerateBoundingMesh();
                if (boundingMesh != null)
                {
                    returnEntities.Add(boundingMesh);
                }
            }
            foreach (Entity e in returnEntities)
            {
                e.Color = outOfBounds ? Color.FromArgb(0, color) : color;
                e.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            }
            // A spatial sub-zone that pokes out of the zone also gets a full rounded box with
            // alpha 0. This box is invisible, but it is part of the entity set that is added and
            // removed.
            if (!IsWithinZone() && Type == SubzoneType.Spatial)
            {
                Solid box = Insight.Common.Utilities.RoundedBox(Origin, Extents, EdgeFilleting, FilletRadius);
                box.Color = Color.FromArgb(0, color);
                box.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                returnEntities.Add(box);
            }
            return returnEntities;
        }

        /// <summary>
        /// Generates the bounding mesh for visual display.
        /// </summary>
        internal void GenerateBoundingMesh()
        {
            // Spatial sub-zones, and equipment sub-zones without a usable hull, get a rounded box
            // from origin, extents and fillet settings. Equipment sub-zones otherwise get their
            // hull expanded by the offset radius within the zone.
            if (Type == SubzoneType.Spatial ||
                BaseConvexHull == null || BaseConvexHull.Vertices == null || BaseConvexHull.Triangles == null)
            {
                boundingMesh = new InsightMesh(Insight.Common.Utilities.RoundedBox(Origin, Extents, EdgeFilleting, FilletRadius), true);
                return;
            }
            boundingMesh = Utilities.ExpandConvexHull(BaseConvexHull, OffsetRadius.Value, 0.0, Zone);
        }
        /// <summary>
        /// The mesh is non-serialized, and GenerateConvexBounds and GenerateEntities rebuild it
        /// when needed.
        /// </summary>
        [NonSerialized]
        internal InsightMesh boundingMesh;


        /// <summary>
        /// Generates points for the sub-zone.
        /// </summary>
        /// <param name="color">The color of the sub-zone's point cloud.</param>
        /// <returns>The PointCloud object representing the points in the sub-zone.</returns>
        internal PointCloud GeneratePointEntities(System.Drawing.Color color)
        {
            // Walks the sub-zone's index range. The global index is i + j * Zone.ni + k * Zone.ni
            // * Zone.nj, so with Zone.ni 10 and Zone.nj 5 the point (3, 2, 1) maps to 73. The
            // local index selects the sub-zone flag. A point is kept only if neither flag marks it
            // null, and NullPoints must already match the current range.
            List<Point3D> pts = new List<Point3D>(numPoints);
            int indext;
            int iadj, jadj, kadj, iall;
            double x, y, z;
            for (int k = kstart; k <= kend; k++)
            {
                iadj = k * Zone.ni * Zone.nj;
                for (int j = jstart; j <= jend; j++)
                {
                    jadj = j * Zone.ni;
                    for (int i = istart; i <= iend; i++)
                    {
                        iall = i + jadj + iadj;
                        indext = i - istart + (j - jstart) * ni + (k - kstart) * ni * nj;
                        if ((!Zone.NullPoints[iall]) && (!NullPoints[indext]))
                        {
                            x = Zone.MinPoint.X + i * Zone.Dx;
                            y = Zone.MinPoint.Y + j * Zone.Dy;
                            z = Zone.MinPoint.Z + k * Zone.Dz;
                            pts.Add(new Point3D(x, y, z));
                        }
                    }
                }
            }
            return new PointCloud(pts)
            {
                ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity,
                LineWeight = 5
            };

        }

        /// <summary>
        /// Translates the sub-zone by a given x,y,z. Does not update aspects of the zone.
        /// </summary>
        /// <param name="dx">The translation in the x-direction.</param>
        /// <param name="dy">The translation in the y-direction.</param>
        /// <param name="dz">The translation in the z-direction.</param>
        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            // Translation is a thin wrapper that sends a translation matrix through the shared
            // Transform path.
            Transformation xform = new Transformation();
            xform.Translation(dx, dy, dz);
            Transform(xform, update);
        }

        /// <summary>
        /// Rotates the sub-zone about a given axis from a given point, and converts it to an equipment layout if it's Spatial.
        /// </summary>
        /// <param name="angle">The angle of rotation.</param>
        /// <param name="axis">The axis of rotation.</param>
        /// <param name="center">The center point of rotation</param>
        public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
        {
            Rotation xform = new Rotation(angle, axis, center);
            // An axis-aligned box cannot hold a rotated shape, so a spatial sub-zone becomes an
            // equipment hull first. Transform then rotates the hull mesh itself.
            if (Type == SubzoneType.Spatial)
            {
                ConvertFromSpatialToEquipment();
            }
            Transform(xform, update);
        }

        /// <summary>
        /// Performs the conversion of a spatial sub-zone to an equipment layout.
        /// </summary>
        internal void ConvertFromSpatialToEquipment()
        {
            if (Type == SubzoneType.Spatial)
            {
                // The box mesh is built first and becomes the hull. The type is switched before
                // the hull is assigned, so the BaseConvexHull setter takes its equipment path. The
                // offset is set through the field to a tiny padding, which keeps the OffsetRadius
                // setter from rebuilding early.
                GenerateBoundingMesh();
                Type = SubzoneType.Equipment;
                offsetRadius = new LengthPoint(0.001, Project.Current.ProjectSettings.DefaultLengthUnit);
                NotifyPropertyChanged.RaiseAndValidateFromUI(PropertyChanged, this, "OffsetRadius");
                BaseConvexHull = Insight.Common.Utilities.DeepClone<InsightMesh>(boundingMesh);
            }
        }

        /// <summary>
        /// Transforms the zone by a given transformation.
        /// </summary>
        /// <param name="xform">The transformation.</param>
        /// <param name="update">Whether to regenerate the sub-zone immediately.</param>
        public void Transform(Transformation xform, bool update)
        {
            // TransformBy changes each point object in place. Reassigning a copy then routes it
            // through the setter, which rebuilds a spatial sub-zone. The origin and extents fields
            // are then set directly from the transformed points.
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

            // Equipment sub-zones transform the hull itself and derive new points from it. This
            // matters because the Point setters ignore edits on a registered equipment sub-zone.
            if (Type == SubzoneType.Equipment)
            {
                BaseConvexHull.TransformBy(xform);
                UpdateBoundingPoints();
                HandlePointChanged();
            }

            // Equipment labels follow the hull centroid. Box labels follow the clipped midpoint.
            if (ZoneLabel != null)
            {
                if (Type == SubzoneType.Equipment)
                {
                    Point3D c = BaseConvexHull.GetCentroid();
                    ZoneLabel.AnchorPoint = new Point3D(c.X, c.Y, c.Z);
                }
                else
                {
                    ZoneLabel.AnchorPoint = new Point3D(MidPoint.X, MidPoint.Y, MidPoint.Z);
                }
            }

            // Without an immediate update the sub-zone and the fire or gas zones on its base zone
            // are only marked stale.
            if (update)
            {
                Regen(true);
            }
            else
            {
                IsUpToDate = false;
                TransmitOutOfDate();
            }
        }
        
        /// <summary>
        /// Repositions the sub-zone to the given defining points and regenerates it.
        /// </summary>
        /// <param name="p1">The first defining point.</param>
        /// <param name="p2">The second defining point.</param>
        /// <param name="update">Whether to update the sub-zone.</param>
        internal bool Reposition(LengthPoint3D p1, LengthPoint3D p2, bool update)
        {
            // Both points go through their setters, then a full Regen with recalculation follows.
            // The result is always true.
            Point1 = new LengthPoint3D(p1);
            Point2 = new LengthPoint3D(p2);
            Regen(true);
            return true;
        }

        /// <summary>
        /// Removes the sub-zone from the project/zone.
        /// </summary>
        public void Remove(object param)
        {
            // Requires an assigned zone. Entities are removed only when visible, since hidden ones
            // are not in the viewport. The label is removed in both cases.
            Zone.Subzones.Remove(this);
            if (Visible)
            {
                AppViewModel.Viewport.RemoveEntities(Entities, true);
            }
            AppViewModel.Viewport.RemoveLabel(ZoneLabel, false);
            AppViewModel.InvalidateViewport();
            NotifyPropertyChanged.Raise(PropertyChanged, Zone, "Subzones");
            // Each fire or gas zone on this base zone regenerates its statistics without this
            // sub-zone. Fire zones with an optimization also drop it as a target and from the best
            // coverage, the recorded coverages, the best individual's coverage set and each saved
            // individual's coverage set.
            foreach (CommonZone czone in Project.Current.FireAndGasZones)
            {
                if (czone.BaseZone == Zone)
                {
                    czone.GenerateStatistics();
                    if (czone.IsFireZone && czone.Optimization != null)
                    {
                        FlameDetectorLayout layout = czone.Optimization.ProblemDefinition as FlameDetectorLayout;
                        layout.Settings.RemoveTarget(this);
                        if (layout.BestCoverage != null)
                        {
                            layout.BestCoverage.RemoveAll(cv => cv.AssociatedZone == this);
                        }
                        layout.BestCoverageRecord.ForEach(c => c.RemoveAll(cv => cv.AssociatedZone == this));
                        if (layout.BestCoverageIndividual != null)
                        {
                            (layout.BestCoverageIndividual.Tag as CoverageSet).RemoveAll(cv => cv.AssociatedZone == this);
                        }
                        if (layout.SavedIndividuals != null && layout.SavedIndividuals.Count > 0)
                        {                            
                            foreach(Insight.Optimization.Individual indv in layout.SavedIndividuals)
                            {
                                (indv.Tag as CoverageSet).RemoveAll(cv => cv.AssociatedZone == this);
                            }
                        }
                        SetOptimizationUpToDateStatus(false);
                    }
                }
            }
            // Contours and isovolumes that referenced this sub-zone are detached, and with
            // auto-update they regenerate in the background without it.
            Project.Current.AllContours.Where(c => c.Subzone == this).ToList().ForEach(c => { c.Subzone = null; if (Project.Current.ProjectSettings.AutoUpdate) { c.RegenInBackground(null); } });
            Project.Current.AllIsovolumes.Where(c => c.Subzone == this).ToList().ForEach(c => { c.Subzone = null; if (Project.Current.ProjectSettings.AutoUpdate) { c.RegenInBackground(null); } });
            Zone.RegenCompositeCollection();
            NotifyPropertyChanged.Raise(PropertyChanged, Project.Current, "SubZones");
        }

        void HandlePointChanged()
        {   
            // This is the shared rebuild after any point change. Marking the sub-zone stale comes
            // first, then extents, origin and the label anchor. Grid-dependent work needs a zone.
            // Entities are swapped only for a registered sub-zone, removing the old set before
            // adding the new one when visible.
            IsUpToDate = false;
            Extents = Vector3D.Subtract(MaxPoint, MinPoint);
            origin = Insight.Common.Utilities.GetMinPoint(Point1, Point2);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Origin");
            if (ZoneLabel != null)
            {
                ZoneLabel.AnchorPoint = new Point3D(MidPoint.X, MidPoint.Y, MidPoint.Z);
            }
            if (Zone != null)
            {
                // SetIndices must precede CalculatePoints, because the null-point array is sized
                // from the new index counts.
                SetIndices();
                GenerateBoundingMesh();
                CalculatePoints(true);

                if (Zone.Subzones.Contains(this))
                {
                    if (Visible)
                        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false);
                    Entities = GenerateEntities(EntityColor);
                    if (Visible) { AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true); }
                }
            }
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Adds entities of the sub-zone to the graphics object window.
        /// </summary>
        internal void AddEntities(bool autoInvalidate = true)
        {
            // Adds entities only when visible. Reassigning LabelVisible re-applies the label state
            // against the current visibility.
            if (Visible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, autoInvalidate);
            }
            LabelVisible = labelVisible;
        }

        /// <summary>
        /// Remove entities of the sub-zone from the graphics object window.
        /// </summary>
        internal void RemoveEntities(bool autoInvalidate = true)
        {
            if (Visible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, autoInvalidate);
            }
            // Hides the label without touching the labelVisible flag, so AddEntities can restore
            // it.
            AppViewModel.Viewport.SetLabelVisibility(ZoneLabel, false);
        }

        /// <summary>
        /// Regenerates the entities list and isolates the indices for a sub-zone.
        /// </summary>
        internal void Regen(object param)
        {
            // Only an explicit false turns off full recalculation. Null and any non-boolean
            // parameter, such as a command's null, count as true.
            bool recalcAll = (param as Nullable<bool>) != false;
            RemoveEntities(false);
            GenerateBoundingMesh();
            if (Type == SubzoneType.Equipment)
            {
                UpdateBoundingPoints();
            }
            SetIndices();
            // False is passed because SetIndices has just rebuilt the convex bounds for equipment
            // sub-zones.
            CalculatePoints(false);
            Entities = GenerateEntities(EntityColor); // don't do preview because then it becomes not deletable
            AddEntities();
            // Each fire or gas zone on the same base zone either recalculates grade and sub-zone
            // statistics, or is marked stale when only a light regeneration was requested.
            foreach (CommonZone czone in Project.Current.FireAndGasZones)
            {
                if (czone.BaseZone.Equals(Zone))
                {
                    if (recalcAll)
                        czone.CalcRiskGradeAndSubzoneStatistics();
                    else if (czone.IsUpToDate)
                        czone.IsUpToDate = false;
                }
            }
            // Set last, after all rebuilding. The setter still marks attached contours and
            // isovolumes stale.
            IsUpToDate = true;
        }

        internal void Recalculate(object param = null)
        {
            // Does the same calculation as Regen without touching entities. The convex bounds are
            // rebuilt again inside CalculatePoints.
            bool recalcAll = (param as Nullable<bool>) != false;
            SetIndices();
            CalculatePoints(true);
            foreach (CommonZone czone in Project.Current.FireAndGasZones)
            {
                if (czone.BaseZone.Equals(Zone))
                {
                    if (recalcAll)
                        czone.CalcRiskGradeAndSubzoneStatistics();
                    else if (czone.IsUpToDate)
                        czone.IsUpToDate = false;
                }
            }
            IsUpToDate = true;
        }

        void TransmitOutOfDate()
        {
            // Only a sub-zone registered in its zone affects fire and gas zones. Zones already
            // stale are left alone to avoid redundant notifications.
            if (Zone != null)
            {
                if (Zone.Subzones.Contains(this))
                {
                    foreach (CommonZone czone in Project.Current.FireAndGasZones)
                    {
                        if (czone.BaseZone.Equals(Zone) && czone.IsUpToDate)
                        {
                            czone.IsUpToDate = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Field initialisers read the current project, so the project must have at least one risk
        /// grade when a sub-zone is created.
        /// </summary>
        RiskGrade riskGrade = Project.Current.RiskGrades[0];

        /// <summary>
        /// Sets the zone the sub-zone belongs to without registering any changes to anything.
        /// </summary>
        /// <param name="z">The zone the sub-zone belongs to.</param>
        internal void AffirmZone(Zone z)
        {
            // Unlike the Zone setter, this keeps the existing points and raises nothing.
            // AddDeepCloneToProject relies on this to keep a clone's geometry.
            zone = z;
        }

        /// <summary>
        /// Sets the grade the sub-zone belongs to without registering any changes to anything.
        /// </summary>
        /// <param name="g">The grade the sub-zone is defined by</param>
        internal void AffirmGrade(RiskGrade g)
        {
            // Sets the grade without recolouring or regenerating statistics.
            riskGrade = g;
        }

        /// <summary>
        /// Volumes start at 1 until CalculatePoints computes them. Extents are internal so other
        /// code can read the raw vector.
        /// </summary>
        bool isUpToDate = true;
        LengthPoint3D origin = new LengthPoint3D(0.0, 0.0, 0.0);
        internal Vector3D extents = new Vector3D(0.0, 0.0, 0.0);
        internal double externalVolume = 1.0;

        /// <summary>
        /// Calculates the coverage levels for the sub-zone.
        /// </summary>
        /// <param name="dp">The number of decimal places for rounding coverage calculations.</param>
        internal void CalculateCoverage(CommonZone commonZone, int dp = 1)
        {
            // Visibility holds one level per zone grid point for this grade's fire or gas
            // reference. A zero zone volume leaves the stored coverage unchanged.
            CoverageReference cref = RiskGrade.GetReference(commonZone.IsFireZone);
            sbyte[] visibility = commonZone.PointVisibility[cref];
            CoverageResults c = new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade);
            if (Zone.Volume == 0)
                return;

            // Find volumes for coverage levels.
            int idx = 0, idx2;
            // A point is counted when internal calculations are ignored or the point is external,
            // and neither the zone nor the sub-zone marks it null. The index variable is reused to
            // hold the point's level.
            if (Zone.ExternalVolume > 0)
            {
                for (int k = kstart; k <= kend; k++)
                {
                    for (int j = jstart; j <= jend; j++)
                    {
                        for (int i = istart; i <= iend; i++)
                        {
                            idx = i + j * Zone.ni + k * Zone.ni * Zone.nj;
                            idx2 = i - istart + (j - jstart) * ni + (k - kstart) * ni * nj;
                            if ((Zone.IgnoreInternalCalcs || (Zone.External != null && Zone.External[idx])) &&
                                (Zone.NullPoints != null && !Zone.NullPoints[idx] && !NullPoints[idx2]))
                            {
                                // A level at or above Levels is counted as MaxLevel, so the top
                                // bucket collects every higher value.
                                idx = visibility[idx] < CoverageResults.Levels ? visibility[idx] : CoverageResults.MaxLevel;
                                c.Counter[idx]++;
                            }
                        }
                    }
                }
            }
            
            // Find the percentage of points covered to an acceptable level.
            for (int ctr = 1; ctr < CoverageResults.Levels; ctr++)
            {
                // Counts become cumulative, so each level counts points covered at that level or
                // higher. Example: counts 5, 3 and 2 at levels 1, 2 and 3, with 3 the top level,
                // become 10, 5 and 2.
                if (ctr < CoverageResults.MaxLevel)
                {
                    for (int ctr2 = ctr + 1; ctr2 < CoverageResults.Levels; ctr2++)
                    {
                        c.Counter[ctr] += c.Counter[ctr2];
                    }
                }
                // Percentages are taken over non-null points, or over external non-null points
                // when internal calculations apply. Example: 10 of 40 gives 25.0. A sub-zone with
                // no points sets level 0 to 100.
                if (numPoints > 0)
                {
                    if (Zone.IgnoreInternalCalcs)
                        c[ctr] = 100.0 * c.Counter[ctr] / numPointsNotNull;
                    else
                        c[ctr] = 100.0 * c.Counter[ctr] / numPointsExternalNotNull;
                }
                else
                    c[0] = 100.0;
            }
            c.Round(dp);
            c.Type = CoverageResultsType.Subzone;
            // Only levels 1 and up are copied into the stored fire or gas result. The local result
            // object itself is discarded.
            if (commonZone.IsFireZone)
            {
                for (int ctr = 1; ctr < CoverageResults.Levels; ctr++)
                    FireMappingCoverage[ctr] = c[ctr];
            }
            else
            {
                for (int ctr = 1; ctr < CoverageResults.Levels; ctr++)
                    GasMappingCoverage[ctr] = c[ctr];
            }
        }

        /// <summary>
        /// Calculates the coverage levels for the sub-zone and returns a coverage vector.
        /// </summary>
        /// <param name="visibility">The visibility vector from which to calculate coverage.</param>
        /// <param name="dp">The number of decimal places for rounding coverage calculations.</param>
        /// <returns>The coverage results for the sub-zone.</returns>
        internal CoverageResults CalculateCoverage(sbyte[] visibility, int dp = 1)
        {
            // Uses the same counting and cumulation as the other overload, but with a
            // caller-supplied visibility array. It returns a fresh result and leaves the stored
            // fire and gas results unchanged. A zero zone volume returns an empty result.
            CoverageResults c = new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade);
            if (Zone.Volume == 0)
                return c;

            // Find volumes for coverage levels.
            int idx = 0, idx2;
            if (Zone.ExternalVolume > 0)
            {
                for (int k = kstart; k <= kend; k++)
                {
                    for (int j = jstart; j <= jend; j++)
                    {
                        for (int i = istart; i <= iend; i++)
                        {
                            idx = i + j * Zone.ni + k * Zone.ni * Zone.nj;
                            idx2 = i - istart + (j - jstart) * ni + (k - kstart) * ni * nj;
                            if ((Zone.IgnoreInternalCalcs || (Zone.External != null && Zone.External[idx])) &&
                                (Zone.NullPoints != null && !Zone.NullPoints[idx] && !NullPoints[idx2]))
                            {
                                idx = visibility[idx] < CoverageResults.Levels ? visibility[idx] : CoverageResults.MaxLevel;
                                c.Counter[idx]++;
                            }
                        }
                    }
                }
            }

            // Find the percentage of points covered to an acceptable level.
            for (int ctr = 1; ctr < CoverageResults.Levels; ctr++)
            {
                if (ctr < CoverageResults.MaxLevel)
                {
                    for (int ctr2 = ctr + 1; ctr2 < CoverageResults.Levels; ctr2++)
                    {
                        c.Counter[ctr] += c.Counter[ctr2];
                    }
                }
                if (Zone.IgnoreInternalCalcs)
                    c[ctr] = 100.0 * c.Counter[ctr] / numPointsNotNull;
                else
                    c[ctr] = 100.0 * c.Counter[ctr] / numPointsExternalNotNull;
            }
            c.Round(dp);
            c.Type = CoverageResultsType.Subzone;
            return c;
        }

        /// <summary>
        /// Sets the optimization for the zone to which the subzone belongs to out of date.
        /// </summary>
        private void SetOptimizationUpToDateStatus(bool isUpToDate)
        {
            // Marks the flame detector layout stale in each fire zone on this sub-zone's base zone
            // that has an optimization.
            foreach (CommonZone czone in Project.Current.FireAndGasZones)
            {
                if (czone.BaseZone == Zone && czone.IsFireZone && czone.Optimization != null)
                {
                    (czone.Optimization.ProblemDefinition as FlameDetectorLayout).IsUpToDate = false;
                }
            }
        }

        double volume = 1.0;

        /// <summary>
        /// Calculates the null points and, where possible, the external/internal points.
        /// </summary>
        internal void CalculatePoints(bool updateConvexBounds = true)
        {
            // Every run starts from a fresh all-false array sized to the current index range. With
            // no zone, an invalid state or no points it returns early, and the volumes keep their
            // previous values.
            NullPoints = new bool[numPoints];
            numPointsNull = 0;
            if (Zone == null || !IsValid || numPoints == 0)
            {
                return;
            }

            int j, i, jAdj, iAdj, iall, iRel;

            if (Type == SubzoneType.Spatial)
            {
                // Spatial boxes exclude the grid points that fall outside the rounded corners and
                // edges. The squared radius gets a small tolerance so points exactly on the fillet
                // surface are kept.
                if (FilletingUsed)
                {
                    double minus = 0.0000000001; // For some reason minus = 1E-12 isn't as accurate as we'd like
                    double r2 = FilletRadius.IntegerPower(2) + minus;
                    int[] idx = new int[6];

                    List<Point3D> corners = Insight.Common.Utilities.InitializePoints(Origin, Extents);
                    List<Insight.Common.Edge> edges = Insight.Common.Utilities.InitializeEdges();
                    Vector3D xyz_spcg = new Vector3D(Zone.Dx, Zone.Dy, Zone.Dz);
                    // Turn off extra points from corners
                    for (int n = 0; n < 8; n++)
                    {
                        // For each rounded corner the fillet centre sits at the corner offset
                        // inward by the radius, using that corner's row of FlushCornerOffset.
                        // Points between the corner and the centre that lie farther than the
                        // radius from the centre are nulled. Example: radius 1 and centre (1, 1,
                        // 1) with the corner at the origin give a squared distance of 3 > 1, so
                        // the point is nulled.
                        if (Insight.Common.Utilities.RoundedCorner(EdgeFilleting, n))
                        {
                            Vector3D offset = new Vector3D(
                            Insight.Common.Utilities.FlushCornerOffset[n, 0] * FilletRadius,
                            Insight.Common.Utilities.FlushCornerOffset[n, 1] * FilletRadius,
                            Insight.Common.Utilities.FlushCornerOffset[n, 2] * FilletRadius);

                            Point3D cornerCenter = corners[n] + offset;

                            // Indices here are local to the sub-zone, so the flat index uses ni
                            // and nj and positions are built from FirstPoint.
                            idx = Insight.Common.Utilities.IsolatePoints(Origin, corners[n], cornerCenter, ni, nj, nk, xyz_spcg);
                            for (int k = idx[4]; k < idx[5] + 1; k++)
                            {
                                iAdj = k * ni * nj;
                                for (j = idx[2]; j < idx[3] + 1; j++)
                                {
                                    jAdj = j * ni;
                                    for (i = idx[0]; i < idx[1] + 1; i++)
                                    {
                                        iall = i + jAdj + iAdj;
                                        if ((!NullPoints[iall]) &&
                                            ((FirstPoint.X + i * Zone.Dx - cornerCenter.X).IntegerPower(2) +
                                            (FirstPoint.Y + j * Zone.Dy - cornerCenter.Y).IntegerPower(2) +
                                            (FirstPoint.Z + k * Zone.Dz - cornerCenter.Z).IntegerPower(2) > r2))
                                        {
                                            NullPoints[iall] = true;
                                            numPointsNull++;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Turn off extra points from edges
                    for (int n = 0; n < 12; n++)
                    {
                        // For each filleted edge the edge is shifted inward by the radius along
                        // FlushEdgeOffset, which gives the fillet axis. Points in the box from the
                        // edge start corner to the shifted end that lie farther than the radius
                        // from that axis are nulled. Points already nulled at a corner are skipped
                        // so they are not counted twice.
                        if (EdgeFilleting[n])
                        {
                            Insight.Common.Edge edge = edges[n];
                            Vector3D offset = new Vector3D(
                            Insight.Common.Utilities.FlushEdgeOffset[n, 0] * FilletRadius,
                            Insight.Common.Utilities.FlushEdgeOffset[n, 1] * FilletRadius,
                            Insight.Common.Utilities.FlushEdgeOffset[n, 2] * FilletRadius);

                            Point3D start = corners[edge.V0] + offset;
                            Point3D end = corners[edge.V1] + offset;

                            Segment3D seg = new Segment3D(start, end);

                            idx = Insight.Common.Utilities.IsolatePoints(Origin, corners[edge.V0], end, ni, nj, nk, xyz_spcg);
                            for (int k = idx[4]; k < idx[5] + 1; k++)
                            {
                                iAdj = k * ni * nj;
                                for (j = idx[2]; j < idx[3] + 1; j++)
                                {
                                    jAdj = j * ni;
                                    for (i = idx[0]; i < idx[1] + 1; i++)
                                    {
                                        iall = i + jAdj + iAdj;
                                        Point3D p = new Point3D(FirstPoint.X + i * Zone.Dx, FirstPoint.Y + j * Zone.Dy, FirstPoint.Z + k * Zone.Dz);
                                        if ((!NullPoints[iall]) &&
                                            (p.DistanceTo(seg) > FilletRadius + minus))
                                        {
                                            NullPoints[iall] = true;
                                            numPointsNull++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Equipment sub-zones null each grid point whose X lies outside its row's
                // entry-exit interval. Example: interval 2..8 and X = 9 means null. Zone null
                // points are skipped here and merged below.
                if (updateConvexBounds)
                {
                    GenerateConvexBounds();
                }
                if (convexBound != null)
                {
                    int indexc;
                    double tempX;
                    for (int k = kstart; k <= kend; k++)
                    {
                        iAdj = k * Zone.ni * Zone.nj;
                        for (j = jstart; j <= jend; j++)
                        {
                            jAdj = j * Zone.ni;
                            for (i = istart; i <= iend; i++)
                            {
                                iall = i + jAdj + iAdj;
                                if (!Zone.NullPoints[iall])
                                {
                                    tempX = Zone.MinPoint.X + i * Zone.Dx;
                                    indexc = (j - jstart) + (k - kstart) * nj;
                                    if ((tempX < convexBound[indexc][0]) || (tempX > convexBound[indexc][1]))
                                    {
                                        iRel = i - istart + (j - jstart) * ni + (k - kstart) * ni * nj;
                                        NullPoints[iRel] = true;
                                        numPointsNull++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Volume per point is the mesh volume spread over the points not yet nulled. Example:
            // 100 cubic units over 50 points gives 2 per point. If 5 more points become null from
            // the zone below, the volume becomes 90.
            int totalPointsNotNull = numPoints - numPointsNull;
            double volumePerPoint = totalPointsNotNull > 0 ? (boundingMesh != null ? boundingMesh.CalcVolume() : 0) / totalPointsNotNull : 0.0;

            // Set external NullPoints if they exist and are already calculated (Larger PointZones may have calculations in progress at this time.
            if (Zone.NullPoints != null && !Zone.Locked && Zone.NullPoints.Length == Zone.numPoints)
            {
                // Find the number of external & internal points, and zone points that fall in sub-zone locations that are external/internal.
                numPointsExternal = 0;
                // The merge runs only when the zone's null flags are complete and the zone is
                // unlocked. Zone null points become sub-zone null points. External points are
                // counted whether null or not, and the non-null external count feeds coverage
                // percentages and the external volume.
                numPointsExternalNotNull = 0;
                for (int k = kstart; k <= kend; k++)
                {
                    iAdj = k * Zone.ni * Zone.nj;
                    for (j = jstart; j <= jend; j++)
                    {
                        jAdj = j * Zone.ni;
                        for (i = istart; i <= iend; i++)
                        {
                            iall = i + jAdj + iAdj;
                            iRel = i - istart + (j - jstart) * ni + (k - kstart) * ni * nj;
                            if (Zone.NullPoints[iall] && !NullPoints[iRel])
                            {
                                NullPoints[iRel] = true;
                                numPointsNull++;
                            }
                            if (Zone.External[iall])
                            {
                                numPointsExternal++;
                                if (!NullPoints[iRel])
                                    numPointsExternalNotNull++;
                            }
                        }
                    }
                }
            }

            // Find volume of sub-zone
            volume = (numPoints - numPointsNull) * volumePerPoint;
            // The external volume goes through its setter so the display wrapper is notified. The
            // total volume field is written directly.
            ExternalVolume = numPointsExternalNotNull * volumePerPoint;

            // Notify properies affected
            NotifyPropertyChanged.Raise(PropertyChanged, this, "numPointsNull");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "numPointsNotNull");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayNumPoints");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayExternalVolume");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayVolume");
        }

        /// <summary>
        /// Determines the valid/feasible fillet radius.
        /// </summary>
        /// <param name="value">The base value of the fillet radius.</param>
        /// <returns>The minimum of value and what the maximum allowable value is.</returns>
        internal double GetValidFilletRadius(double value)
        {
            // Negative radii become 0. The cap depends on which edges are rounded: half the
            // smallest extent by default, half of X and Y for sides only, additionally the full
            // height for top and sides, and the full height alone for top only. Example: extents
            // (4, 6, 1) with top and sides give min(2, 3, 1) = 1.
            if (value < 0)
                return 0;

            if (Extents != null)
            {
                double max = Insight.Common.Utilities.Min3(0.5 * Extents.X, 0.5 * Extents.Y, 0.5 * Extents.Z);

                if (FilletType == ZoneFilletingType.SidesOnly)
                    max = Math.Min(0.5 * Extents.X, 0.5 * Extents.Y);
                else if (FilletType == ZoneFilletingType.TopAndSides)
                    max = Insight.Common.Utilities.Min3(0.5 * Extents.X, 0.5 * Extents.Y, Extents.Z);
                else if (FilletType == ZoneFilletingType.TopOnly)
                    max = Extents.Z;

                return Math.Min(value, max);
            }
            return value;
        }

        #endregion

        #region Interface Implementations

        #region IDeserializationCallback

        /// <summary>
        /// Adds a SubZone's entities back into the Eyeshot user control after deserialization.
        /// </summary>
        internal void AddEntitiesAfterDeserialization()
        {
            // Coverage missing after loading is recreated and computed against the first fire zone
            // on this base zone, unless the zone is gas-only. The same applies to gas below. First
            // throws if no such zone exists.
            if (FireMappingCoverage == null)
            {
                FireMappingCoverage = new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade);
                if (Zone.Type != ZoneType.Gas)
                    CalculateCoverage(Project.Current.FireProject.AllFireZones.First(cz => cz.BaseZone == Zone));
            }
            if (GasMappingCoverage == null)
            {
                GasMappingCoverage = new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade);
                if (Zone.Type != ZoneType.Fire)
                    CalculateCoverage(Project.Current.GasProject.AllGasZones.First(cz => cz.BaseZone == Zone));
            }
            // Entities are added without invalidating the viewport. The label is rebuilt at the
            // midpoint with the loaded label's offset, so ZoneLabel must already exist.
            if (Visible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, false);
            }
            ZoneLabel = ProjectOptions.DefaultLabel(MidPoint, Name, ZoneLabel.Offset, true);
            ZoneLabel.Visible = Visible && LabelVisible;
        }

        /// <summary>
        /// Deserializes the class.
        /// </summary>
        /// <param name="sender">A SubZone.</param>
        public void OnDeserialization(object sender)
        {
            // Extents are restored from the defining points, and the loaded coverage objects are
            // re-linked to this sub-zone. Fillet flags missing from older data are derived from
            // the fillet type.
            Extents = Vector3D.Subtract(MaxPoint, MinPoint);
            if (FireMappingCoverage != null)
            {
                FireMappingCoverage.AssociatedZone = this;
                FireMappingCoverage.Type = CoverageResultsType.Subzone;
            }
            if (GasMappingCoverage != null)
            {
                GasMappingCoverage.AssociatedZone = this;
                GasMappingCoverage.Type = CoverageResultsType.Subzone;
            }
            if (edgeFilleting == null)
            {
                edgeFilleting = Zone.FilletEdgesBasedOnType(FilletType);
            }
        }

        #endregion

        #region IHighlight methods

        /// <summary>
        /// Allows auto-highlighting (or not) when a property is selected.
        /// </summary>
        /// <param name="on">Whether to turn highlighting on or off.</param>
        /// <param name="othersOff">Whether to turn the highlighting of other objects off in the project.</param>
        public void Highlight(bool on, bool othersOff = true)
        {
            // With othersOff, every other project object is unhighlighted before this one turns
            // on.
            if (on && othersOff)
            {
                Project.Current.UnhighlightAllExcept(this);
            }
            Highlighted = on;
        }
        #endregion

        #region ToString()
        public override string ToString()
        {
            return Name;
        }
        #endregion
        
        #region IDataErrorInfo implementation

        internal void AffirmRiskGrade()
        {
            // Swaps the grade for the project's instance with the same name. First throws if no
            // grade with that name exists.
            riskGrade = Project.Current.RiskGrades.First(rg => rg.Name == RiskGrade.Name);
        }

        [Browsable(false)]
        public bool IsValid
        {
            // CalculatePoints reads this flag and skips all point work while it is false.
            get { return isvalid; }
            set
            {
                isvalid = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsValid");
            }
        }
        /// <summary>
        /// False until something sets it, so a fresh instance counts as invalid.
        /// </summary>
        bool isvalid;

        [Browsable(false)]
        public string Error
        {
            // Returns no object-level error, so only the per-property messages below are reported.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // Gives a message for an invalid Point1, Point2 or fillet radius and null for
                // every other property. The radius check reads the clamped getter.
                switch (columnName)
                {
                    case "Point1":
                        if (Point1 == null || !Point1.IsValid())
                            return "Point1 is not valid";
                        break;
                    case "Point2":
                        if (Point2 == null || !Point2.IsValid())
                            return "Point2 is not valid";
                        break;
                    case "FilletRadius":
                        {
                            if (double.IsNaN(FilletRadius) || FilletRadius < 0)
                                return "Fillet radius is not valid";
                        }
                        break;
                }
                return null;
            }
        }
        #endregion

        #endregion

        internal void AddSubzoneToOptimization()
        {
            // Every fire zone with an optimization gets a target for this sub-zone set to the
            // performance standard. Empty placeholder coverages are added to the best, recorded,
            // best-individual and saved-individual coverage sets, and the layout is marked stale.
            foreach (CommonZone czone in Project.Current.FireAndGasZones)
            {
                if (czone.Optimization != null && czone.IsFireZone)
                {
                    CoverageResults coverage = new CoverageResults(this, CoverageResultsType.Subzone);
                    coverage.SetCoverageToPerformanceStandard();
                    
                    FlameDetectorLayout layout = czone.Optimization.ProblemDefinition as FlameDetectorLayout;
                    layout.Settings.AddTarget(coverage);
                    if (layout.BestCoverage != null)
                    {
                        layout.BestCoverage.Add(new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade));
                    }
                    layout.BestCoverageRecord.ForEach(r => r.Add(new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade)));
                    if (layout.BestCoverageIndividual != null)
                    {
                        (layout.BestCoverageIndividual.Tag as CoverageSet).Add(new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade));
                    }
                    if (layout.SavedIndividuals != null && layout.SavedIndividuals.Count > 0)
                    {
                        foreach (Insight.Optimization.Individual indv in layout.SavedIndividuals)
                        {
                            (indv.Tag as CoverageSet).Add(new CoverageResults(this, CoverageResultsType.Subzone, RiskGrade));
                        }
                    }
                    layout.IsUpToDate = false;
                }
            }
        }

        public object AddDeepCloneToProject()
        {
            // The clone gets a name unique among its siblings. Zone and grade are attached through
            // the Affirm methods, so the Zone setter cannot reset the cloned points. Entities and
            // labels are restored before the clone is registered, added to the optimization and
            // regenerated in full.
            SubZone sz = Insight.Common.Utilities.DeepClone<SubZone>(this);
            sz.Name = Insight.Common.Utilities.MakeNameUnique(sz.Name, Zone.Subzones.Select(subzone => subzone.Name).ToList(), true);
            sz.AffirmZone(Zone);
            sz.AffirmGrade(RiskGrade);
            sz.AddEntitiesAfterDeserialization();
            Zone.Subzones.Add(sz);
            sz.AddSubzoneToOptimization();
            sz.Regen(true);
            Zone.RegenCompositeCollection();
            return sz;
        }
    }
}
