/*
 * Models one cuboid analysis zone defined by two corners and discretised into an ni×nj×nk point
 * grid indexed n = i + j*ni + k*ni*nj. Octree ray casts, region flood-filling and throat splitting
 * sort points into external (the largest space bounded by enabled geometry) and internal, and
 * enabled null zones mark null points. Edits to the corners, resolution, coverage settings or
 * octree parameters recompute the grid bounds at once and mark the zone and its fire/gas wrappers
 * stale. RegenInBackground or UpdateAllAction later recompute the point data, subzones and
 * internal isovolume before meshes and volumes are rebuilt. Locking takes the zone out of the
 * active project lists, unlocking puts it back, and license validation drives both.
 */
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Detect3D.UserInterface;
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Licensing;
using Insight.Maths;
using Insight.Octrees;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading.Tasks;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;
using Label = devDept.Eyeshot.Labels.Label;
using TextOnly = devDept.Eyeshot.Labels.TextOnly;
using devDept.Eyeshot.Labels;
using LogicNP.CryptoLicensing;
using System.Windows;
namespace Detect3D
{
    /// <summary>
    /// Class representing a fire and gas zone.
    /// </summary>
    [Serializable()]
    public class Zone : IViewModel, INotifyPropertyChanged, IDataErrorInfo, IDeserializationCallback, IHighlight, IAnalysisObject, IUpToDate, ICopy, ITranslate
    {
        /// <summary>
        /// The two user-defined corners may be given in any order. Min, max, mid, origin and
        /// extents are all derived from them in HandleChangeToPoint, so change them through
        /// Point1/Point2 rather than through these fields.
        /// </summary>
        private LengthPoint3D p1 = new LengthPoint3D(0, 0, 0);
        private LengthPoint3D p2 = new LengthPoint3D(1, 1, 1);
        private string name;
        private Color entityColor;
        private bool visible;
        private bool labelVisible;
        /// <summary>
        /// Volume of the user box after enabled null zones are cut out, as measured by CalcVolume;
        /// the initial 1.0 only lasts until the first CalcVolume call.
        /// </summary>
        private double volume = 1.0;
        private double resolution;
        /// <summary>
        /// Public field behind ExternalVolume. CalcExternalVolume sets it by scaling Volume by the
        /// share of non-null in-zone points that are external.
        /// </summary>
        public double externalVolume = 1.0;
        /// <summary>
        /// Read only in AddEntitiesAfterDeserialization, where a false value replaces the risk
        /// grade with the last grade in the project list.
        /// </summary>
        private bool useRiskGrades = true;
        private string createdWithAppVersion = Detect3DAppSetup.Singleton.CurrentVersion.ToString();
        /// <summary>
        /// Field initialisers read Project.Current, so a project must exist before any Zone is
        /// constructed; the main constructor then replaces this grade with RiskGrade.Default.
        /// </summary>
        private RiskGrade riskGrade = Project.Current.RiskGrades[0];
        private bool isUpToDate = true;
        /// <summary>
        /// Point counts along x, y and z for the whole shifted grid. The ni/nj/nk setters clamp
        /// them to at least 1, and CalculatePointDiscretization raises them to at least 2.
        /// </summary>
        private int _ni;
        private int _nj;
        private int _nk;
        /// <summary>
        /// currentProgress holds the percentage last sent by CalculateExternalPoints.
        /// isReportingProgress is true only during DoFullWork and gates both that reporting and
        /// ReportProgress.
        /// </summary>
        private double currentProgress;
        private bool isReportingProgress;
        /// <summary>
        /// Set when geometry-dependent data (external points, internal isovolume) must be
        /// recomputed. RegenInBackground then queues DoFullWork instead of DoWork, and setting it
        /// true marks every CommonZone wrapping this zone as stale.
        /// </summary>
        private bool forceFullUpdate;
        /// <summary>
        /// Unshifted minimum corner of the user box. Extents is measured from here, while MinPoint
        /// may lie inside or outside it depending on pointShift.
        /// </summary>
        private LengthPoint3D origin = new LengthPoint3D(0, 0, 0);
        /// <summary>
        /// edgeMap[n, axis] indexes into edgeIntersections for the grid edge that starts at point n
        /// and runs one step along axis 0=x, 1=y or 2=z; it is -1 when no geometry crossing lies on
        /// that edge. The list entry is the crossing position as a fraction of the edge, 0 at n and
        /// 1 at the next point.
        /// </summary>
        private int[,] edgeMap;
        private List<double> edgeIntersections;
        /// <summary>
        /// Same layout as edgeMap/edgeIntersections, but the fractions mark where null-zone faces
        /// cross grid edges. CalculateNullPoints fills them, and ExternalIntersection reads them
        /// when forNullEdges is true.
        /// </summary>
        private int[,] nullMap;
        private List<double> nullIntersections;
        /// <summary>
        /// Allocated by InitializeWithAddProject with one entry per grid point.
        /// </summary>
        private int[] Uncertainty;
        /// <summary>
        /// Offset added to the lower corner and subtracted from the upper corner to obtain MinPoint
        /// and MaxPoint. SetShift makes it slightly positive for point coverage and negative for
        /// box coverage, which grows the grid outward.
        /// </summary>
        private Vector3D pointShift;
        /// <summary>
        /// Not serialized; CalculateExternalPoints builds a fresh octree over the enabled project
        /// geometry on every call.
        /// </summary>
        [NonSerialized]
        private GeometryOctree octree;
        private FireCoverageMethod fireCoverageMethod;
        private FireCoverageSettings fireCoverageSettings;
        /// <summary>
        /// Pending-change flag. DoFullWork reads it, calls HandleUpdateToCoverageSettings when it
        /// is set, and that method clears it.
        /// </summary>
        private bool updateCoverageSettings;
        /// <summary>
        /// Mesh or point cloud showing the coverage shape at the zone centre;
        /// GenerateCoverageEntity rebuilds it and ShowCoverageEntity controls whether it is drawn.
        /// </summary>
        private Entity coverageEntity;
        private bool showCoverageEntity;
        private StickyNoteCollection stickyNotes = new StickyNoteCollection();
        private ZoneType type;
        /// <summary>
        /// Public field behind Extents: the absolute difference of the two defining points, so
        /// every component is non-negative.
        /// </summary>
        public Vector3D extents;
        private bool highlighted;
        /// <summary>
        /// Both arrays hold one flag per point of the full grid, indexed n = i + j*ni + k*ni*nj.
        /// External marks points in the largest connected free region; NullPoints marks points
        /// inside any enabled null zone.
        /// </summary>
        private bool[] external;
        private bool[] nullPoints;
        /// <summary>
        /// minPoint and maxPoint bound the analysis grid after pointShift is applied, so they
        /// differ from the user box. midPoint is the centre of the unshifted box and anchors the
        /// labels and the coverage entity.
        /// </summary>
        private LengthPoint3D minPoint;
        private LengthPoint3D maxPoint;
        private LengthPoint3D midPoint;
        private bool ignoreInternalCalcs;
        /// <summary>
        /// Becomes true the first time RecordOriginalPosition runs, and nothing in this class sets
        /// it back to false. Once it is set, repositioning in zone-licensing mode is limited to
        /// bands around the recorded corners.
        /// </summary>
        private bool setPointsLock;
        /// <summary>
        /// Viewport meshes are not serialized; OnDeserialization regenerates them from the bounding
        /// solid.
        /// </summary>
        [NonSerialized]
        private List<InsightMesh> entities;
        [NonSerialized]
        private InsightMesh boundingMesh;
        [NonSerialized]
        private Solid boundingSolid;
        private bool showInternal;
        private bool externalIsReversed;
        private double fireZoneSimulationTime;
        private double gasZoneSimulationTime;
        private double internalExternalSimulationTime;
        /// <summary>
        /// Point clouds built on demand by PointsVisible and InternalPointsVisible. Neither the
        /// clouds nor their flags are serialized, so both displays start hidden after loading.
        /// </summary>
        [NonSerialized]
        private PointCloud containedPoints;
        [NonSerialized]
        private bool pointsVisible;
        [NonSerialized]
        private PointCloud internalPoints;
        [NonSerialized]
        private bool internalPointsVisible;
        private bool isvalid;
        private LicenseKey license;
        /// <summary>
        /// Identifier sent to the license service together with the serial. GenerateGUID replaces
        /// it on construction and when the zone is cloned.
        /// </summary>
        private Guid id;
        /// <summary>
        /// Corners captured by RecordOriginalPosition. Until then they describe a unit cube and are
        /// not consulted, because SetPointsLock is false.
        /// </summary>
        private Point3D recordedMinPoint = new Point3D();
        private Point3D recordedMaxPoint = new Point3D(1, 1, 1);
        [NonSerialized]
        public List<InsightMesh> internalIsovolume = new List<InsightMesh>();
        private ObservableCollection<SubZone> subzones = new ObservableCollection<SubZone>();
        private ObservableCollection<NullZone> nullzones = new ObservableCollection<NullZone>();
        /// <summary>
        /// Flat list of subzones followed by null zones, used for binding. It is not serialized and
        /// RegenCompositeCollection rebuilds it.
        /// </summary>
        [NonSerialized]
        public CompositeCollection subNullCompositeCollection = new CompositeCollection();
        /// <summary>
        /// Octree build parameters passed to GeometryOctree; OnDeserialization restores these
        /// defaults when a loaded value is 0.
        /// </summary>
        private int octreeNumTriangles = 8;
        private int octreeNumLevels = 6;
        [NonSerialized]
        private CryptoLicense lic = new CryptoLicense("YOUR_CRYPTOLICENSING_VALIDATION_KEY");
        /// <summary>
        /// Every ZoneType value, for binding a selector.
        /// </summary>
        public static Array ZoneTypeValues { get { return Enum.GetValues(typeof(ZoneType)); } }

        /// <summary>
        /// The method used to calculate coverage in the zone.
        /// </summary>
        [Browsable(true)]
        [Category("Coverage Calculation"), DisplayName("Method"), Description("The method used to calculate coverage in the zone.")]
        [Editor(typeof(CoverageMethodCombobox), typeof(CoverageMethodCombobox))]
        public FireCoverageMethod FireCoverageMethod
        {
            get
            {
                return fireCoverageMethod;
            }
            set
            {
                // Any assignment, even of the current method, replaces the settings with a fresh
                // default object of the matching type, so previously entered box sizes are
                // discarded. The settings setter then flags a full update.
                fireCoverageMethod = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "FireCoverageMethod");
                if (FireCoverageMethod == FireCoverageMethod.Box)
                {
                    FireCoverageSettings = new BoxCoverageSettings();
                }
                else if (FireCoverageMethod == FireCoverageMethod.VariableBox)
                {
                    FireCoverageSettings = new VariableBoxCoverageSettings();
                }
                else
                {
                    FireCoverageSettings = new FireCoverageSettings();
                }
            }
        }

        /// <summary>
        /// The settings for the chosen coverage method.
        /// </summary>
        [ExpandableObject]
        [Category("Coverage Calculation"), DisplayName("Settings"), Description("The settings for the chosen coverage method.")]
        public FireCoverageSettings FireCoverageSettings
        {
            get { return fireCoverageSettings; }
            set
            {
                // Setting UpdateCoverageSettings also sets ForceFullUpdate, so the next
                // regeneration takes the full path. On that path HandleUpdateToCoverageSettings
                // recomputes the grid shift for the new settings.
                fireCoverageSettings = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "FireCoverageSettings");
                UpdateCoverageSettings = true;
                AppViewModel.CurrentBase.AssertObject(this);
            }
        }

        [Browsable(false)]
        public bool UpdateCoverageSettings
        {
            get
            {
                return updateCoverageSettings;
            }
            set
            {
                updateCoverageSettings = value;
                // Only a true value propagates; clearing the flag leaves ForceFullUpdate as it is.
                if(updateCoverageSettings)
                {
                    ForceFullUpdate = true;
                }
            }
        }

        /// <summary>
        /// Shows the entity used for the coverage calculation.
        /// </summary>
        [Category("Coverage Calculation"), DisplayName("Show Coverage Entity"), Description("Shows the entity used for the coverage calculation.")]
        public bool ShowCoverageEntity
        {
            get
            {
                return showCoverageEntity;
            }
            set
            {
                showCoverageEntity = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ShowCoverageEntity");
                // The coverage entity is regenerated on every change, and RefreshCoverageEntity
                // adds it to the viewport only while this flag is true.
                RefreshCoverageEntity();
            }
        }

        /// <summary>
        /// The name of the zone.
        /// </summary>
        [Category("Information"), Description("The name of the zone.")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Name");
                // Fire and gas wrappers display this zone's name, so each wrapper whose BaseZone
                // is this zone raises Name and FullName to refresh any lists bound to it.
                if (Project.Current.FireAndGasZones != null)
                {
                    foreach (CommonZone fgz in Project.Current.FireAndGasZones)
                    {
                        if (fgz.BaseZone.Equals(this))
                            fgz.NotifyPropertyChanged("Name");
                        if (fgz.BaseZone.Equals(this))
                            fgz.NotifyPropertyChanged("FullName");
                    }
                }
                if (ZoneLabel != null)
                {
                    ZoneLabel.Text = Name;
                    NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "LocationLabel");
                }
                AppViewModel.InvalidateViewport(false);
            }
        }

        /// <summary>
        /// The type of the zone.
        /// </summary>
        [Category("Information"), Description("The type of the zone.")]
        public ZoneType Type
        {
            get
            {
                return type;
            }
            set
            {
                // Wrapper bookkeeping applies only to zones already in the project. The new type
                // decides which wrapper is removed and the old type decides which is created.
                // Fire→FireAndGas removes nothing and adds a GasZone; Gas→Fire removes the GasZone
                // and adds a FireZone; FireAndGas→Gas removes the FireZone and adds nothing.
                bool changedSuccessfully = true;
                if (type == value)
                    return;
                if (Project.Current.AllZones.Contains(this))
                {
                    if (value == ZoneType.Gas)
                    {
                        // Single requires exactly one matching wrapper and throws otherwise. When
                        // the wrapper declines removal, Type is re-raised with the old value still
                        // stored, so a bound editor reads the old type again.
                        changedSuccessfully = Project.Current.FireProject.AllFireZones.Where(z => z.BaseZone.Equals(this)).Single().Remove(false);
                        if (!changedSuccessfully)
                        {
                            NotifyPropertyChanged.Raise(PropertyChanged, this, "Type");
                            return;
                        }
                        NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.FireProject, "FireZones");
                        NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.FireProject, "AllFireZones");
                    }
                    else if (value == ZoneType.Fire)
                    {
                        changedSuccessfully = Project.Current.GasProject.AllGasZones.Where(z => z.BaseZone.Equals(this)).Single().Remove(false);
                        if (!changedSuccessfully)
                        {
                            NotifyPropertyChanged.Raise(PropertyChanged, this, "Type");
                            return;
                        }
                        NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GasProject, "GasZones");
                        NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GasProject, "AllGasZones");
                    }
                    // These branches test the old type, which is still in the field because the
                    // field is assigned only at the end.
                    if (type == ZoneType.Gas)
                    {
                        FireZone fz = new FireZone(this);
                        Project.Current.FireProject.AllFireZones.Add(fz);
                        Project.Current.FireProject.FireZones.Add(fz);
                        NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.FireProject, "FireZones");
                        NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.FireProject, "AllFireZones");
                    }
                    else if (type == ZoneType.Fire)
                    {
                        GasZone gz = new GasZone(this);
                        Project.Current.GasProject.AllGasZones.Add(gz);
                        Project.Current.GasProject.GasZones.Add(gz);
                        NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GasProject, "GasZones");
                        NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GasProject, "AllGasZones");
                    }
                    Project.Current.NotifyDisplayObjectsChanged(true);
                }
                if (changedSuccessfully)
                    type = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Type");
            }
        }

        /// <summary>
        /// The risk grade of the zone.
        /// </summary>
        [Category("Information"), DisplayName("Risk Grade"), Description("The risk grade of the zone.")]
        [Editor(typeof(UserInterface.Custom_Editors.RiskGradeEditor), typeof(UserInterface.Custom_Editors.RiskGradeEditor))]
        public RiskGrade RiskGrade
        {
            get { return riskGrade; }
            set
            {
                riskGrade = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RiskGrade");
                // Statistics are regenerated only for zones in the project whose results are
                // current; stale zones recompute them on their next update.
                if (Project.Current != null && Project.Current.AllZones.Contains(this) && IsUpToDate)
                {
                    foreach (CommonZone fgz in Project.Current.FireAndGasZones)
                    {
                        if(fgz.BaseZone.Equals(this))
                            fgz.GenerateStatistics();
                    }
                }
                // Keeps the current alpha and takes only the grade's RGB, so transparency set
                // elsewhere survives a grade change.
                if (riskGrade != null)
                    EntityColor = Color.FromArgb(entityColor.A, riskGrade.Color);
            }
        }

        [Browsable(false)]
        public bool IsUpToDate
        {
            get
            {
                return isUpToDate;
            }
            set
            {
                isUpToDate = value;
                // Staleness cascades to every subzone and null zone, so they regenerate together
                // with the parent.
                foreach (SubZone sz in Subzones)
                {
                    sz.IsUpToDate = value;
                }
                foreach (NullZone nz in Nullzones)
                {
                    nz.IsUpToDate = value;
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
                // Only the false transition redraws, and only for zones in the project; marking
                // the zone current does not rebuild meshes here.
                if (!IsUpToDate && Project.Current != null && Project.Current.AllZones.Contains(this))
                {
                    RefreshEntities();
                }
            }
        }

        /// <summary>
        /// The resolution of the spatial discretization of the zone in meters. This can affect the accuracy of the analysis, but also affects performance.
        /// </summary>
        [Category("Volume Discretization"), DisplayName("Resolution (meters)"), Description("The resolution of the spatial discretization of the zone in meters. This can affect the accuracy of the analysis, but also affects performance.")]
        public double Resolution
        {
            get { return resolution; }
            set
            {
                // An unchanged value is ignored only while the zone is current, so re-assigning
                // the same resolution on a stale zone still recomputes the grid;
                // HandleChangeToPoint depends on this. Zero and negative values are ignored
                // without notice.
                if (resolution == value && IsUpToDate)
                    return;
                if (value <= 0)
                    return;
                resolution = value;
                CalculateDiscretization();
                IsUpToDate = false;
                foreach (CommonZone fgz in Project.Current.FireAndGasZones)
                {
                    if (fgz.BaseZone.Equals(this))
                        fgz.IsUpToDate = false;
                }
                ForceFullUpdate = true;
            }
        }

        /// <summary>
        /// The origin of the zone (read-only).
        /// </summary>
        [Category("Placement and Size"), Description("The origin of the zone (read-only)."), ReadOnly(true), Browsable(false)]
        public LengthPoint3D Origin { get { return origin; } }

        /// <summary>
        /// The extents of the zone (dx, dy, dz) (read-only).
        /// </summary>
        [Category("Placement and Size"), Description("The extents of the zone (dx, dy, dz) (read-only)."), Browsable(false)]
        public Vector3D Extents
        {
            get { return extents; }
            // The volume displays depend on the extents, so they are re-raised together with them.
            private set { extents = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Extents"); NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayVolume"); NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayExternalVolume"); }
        }

        /// <summary>
        /// Highlights the zone in the main window.
        /// </summary>
        [Category("Appearance"), DisplayName("Highlight"), Description("Highlights the zone in the main window.")]
        public bool Highlighted
        {
            get
            {
                return highlighted;
            }
            set
            {
                highlighted = value;
                // Re-assigning the stored colour makes the EntityColor setter recolour the meshes
                // with either the highlight colour or the stored colour.
                EntityColor = entityColor;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Highlighted");
            }
        }

        [Browsable(false)]
        public StickyNoteCollection StickyNotes
        {
            get
            {
                return stickyNotes;
            }
            set
            {
                stickyNotes = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "StickyNotes");
            }
        }

        [Browsable(false)]
        public bool[] External
        {
            get
            {
                // The array is stored as given. CalcExternalVolume checks that its length equals
                // numPoints before reading it.
                return external;
            }
            set
            {
                external = value;
            }
        }

        [Browsable(false)]
        public bool[] NullPoints
        {
            get
            {
                return nullPoints;
            }
            set
            {
                nullPoints = value;
            }
        }

        #region Calculated

        [Browsable(false)]
        public LengthPoint3D MinPoint { get { return minPoint; } }

        [Browsable(false)]
        public LengthPoint3D MaxPoint { get { return maxPoint; } }

        [Browsable(false)]
        public LengthPoint3D MidPoint { get { return midPoint; } }

        [Browsable(false)]
        public double Volume { get { return volume; } }

        [Browsable(false)]
        public double ExternalVolume
        {
            get
            {
                return externalVolume;
            }
            private set
            {
                externalVolume = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ExternalVolume");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayExternalVolume");
            }
        }

        [Browsable(false)]
        public double NullVolume { get { return OriginalVolume - Volume; } }

        [Browsable(false)]
        public double OriginalVolume { get { return Extents.X * Extents.Y * Extents.Z; } }

        [Category("Placement and Size"), DisplayName("Volume"), Description("The total volume of the zone."), PropertyOrder(3)]
        public Volume DisplayVolume { get { return new Volume(Volume); } }

        [Category("Placement and Size"), DisplayName("External Volume"), Description("The total external volume of the zone."), PropertyOrder(4)]
        public Volume DisplayExternalVolume { get { return new Volume(ExternalVolume); } }

        [Category("Placement and Size"), DisplayName("Ignore External Volume Calculations"), Description("Selecting this option includes the entire volume of the zone, rather than just the external volume, in the coverage calculations. Coverage will typically be reduced if this is set to true, as equipment volume will be counted against the detectors."), PropertyOrder(5)]
        public bool IgnoreInternalCalcs
        {
            get
            {
                return ignoreInternalCalcs;
            }
            set
            {
                if (ignoreInternalCalcs == value)
                    return;
                ignoreInternalCalcs = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IgnoreInternalCalcs");
                // Contours and isovolumes built on this zone's wrappers are marked stale, and
                // statistics are regenerated at once so the results reflect the new setting.
                foreach (Contour C in Project.Current.AllContours)
                {
                    if (C.CommonZone.BaseZone.Equals(this))
                        C.IsUpToDate = false;
                }
                foreach (Isovolume I in Project.Current.AllIsovolumes)
                {
                    if (I.CommonZone.BaseZone.Equals(this))
                        I.IsUpToDate = false;
                }
                foreach (CommonZone fgz in Project.Current.FireAndGasZones)
                {
                    if (fgz.BaseZone.Equals(this))
                        fgz.GenerateStatistics();
                }
            }
        }

        #endregion

        #region User-defined

        [Category("Placement and Size"), DisplayName("Defining Point 1"), Description("The first point of the zone defined by the user."), Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor)), PropertyOrder(1)]
        public LengthPoint3D Point1
        {
            get
            {
                return p1;
            }
            set
            {
                if (!value.IsValid())
                {
                    return;
                }
                else
                {
                    // In zone-licensing mode, a zone already in the project may move its corners
                    // only within the bands checked by IsRepositionValid. A rejected value is
                    // dropped without any notification.
                    if (Project.Current.Zones.Contains(this) && Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing && !IsRepositionValid(value, Point2))
                    {
                        return;
                    }
                    p1 = value;
                    NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Point1");
                    HandleChangeToPoint();
                }
            }
        }

        /// <summary>
        /// Recomputes all derived placement after a corner changes, and the order matters. SetShift
        /// needs Dx, so it discretises with the previous bounds. IsUpToDate is set false before
        /// Resolution = resolution so that the Resolution setter does not return early and instead
        /// discretises again with the new Origin and Extents.
        /// </summary>
        public void HandleChangeToPoint()
        {
            SetShift();
            // Example for box coverage with BoxWidth 2, BoxHeight 1 and Dx = Dy = Dz = 0.25:
            // pointShift is (-0.995, -0.995, -0.995), so the grid reaches 0.995 beyond the box on
            // every side.
            LengthPoint3D minPointTemp = Utilities.GetMinPoint(p1, p2) + pointShift;
            LengthPoint3D maxPointTemp = Utilities.GetMaxPoint(p1, p2) - pointShift;
            // Re-sorting covers a positive shift larger than half the box. For example, a box
            // 0.006 thick with point coverage would otherwise get its MinPoint above its MaxPoint.
            minPoint = Utilities.GetMinPoint(minPointTemp, maxPointTemp);
            maxPoint = Utilities.GetMaxPoint(minPointTemp, maxPointTemp);
            midPoint = Utilities.GetMidPoint(p1, p2);
            CalculateDiscretization();
            // Origin and Extents are updated only after CalculateDiscretization has run, which is
            // why the later Resolution assignment discretises a second time.
            origin = Utilities.GetMinPoint(Point1, Point2);
            NotifyPropertyChanged.Raise(PropertyChanged,this,"Origin");
            Extents = Utilities.AbsVector(p1 - p2);
            IsUpToDate = false;
            Resolution = resolution;
            CalcVolume();
            if (ZoneLabel != null)
            {
                ZoneLabel.AnchorPoint = new Point3D(MidPoint.X, MidPoint.Y, MidPoint.Z);
                
            }
            AppViewModel.InvalidateViewport(false);
            if (Project.Current.Zones.Contains(this))
                ForceFullUpdate = true;
        }

        [Category("Placement and Size"), DisplayName("Defining Point 2"), Description("The second point of the zone defined by the user."), Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor)), PropertyOrder(2)]
        public LengthPoint3D Point2
        {
            get
            {
                return p2;
            }
            set
            {
                if (!value.IsValid())
                {
                    return;
                }
                else
                {
                    if (Project.Current.Zones.Contains(this) && Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing && !IsRepositionValid(Point1, value))
                    {
                        return;
                    }
                    else
                    {
                        p2 = value;
                        NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Point2");
                    }
                }
                HandleChangeToPoint();
            }
        }

        #endregion

        #region UI + Entity

        [Browsable(false)]
        public bool SetPointsLock
        {
            get
            {
                return setPointsLock;
            }
        }

        [Browsable(false)]
        public double AllowableChange
        {
            get
            {
                // ZoneEditPercent is a percentage, so 5 gives 0.05.
                return 0.01 * License.ZoneEditPercent;
            }
        }

        [Browsable(false)]
        public Point3D RecordedMinPoint
        {
            get
            {
                return recordedMinPoint;
            }
        }

        [Browsable(false)]
        public Point3D RecordedMaxPoint
        {
            get
            {
                return recordedMaxPoint;
            }
        }

        [Browsable(false)]
        public Vector3D AllowableDelta
        {
            get
            {
                // Per-axis tolerance: the recorded box diagonal scaled by AllowableChange.
                // Recorded corners (0,0,0) and (10,20,4) with 5 % give (0.5, 1, 0.2).
                return AllowableChange * (RecordedMaxPoint - RecordedMinPoint);
            }
        }

        [Browsable(false)]
        public Point3D InsideBoxMinPoint
        {
            get
            {
                // InsideBox corners are the recorded corners moved inward by the tolerance, and
                // OutsideBox corners are moved outward. IsCoordinateValid uses them as the ends of
                // two bands per axis.
                return RecordedMinPoint + AllowableDelta;
            }
        }

        [Browsable(false)]
        public Point3D InsideBoxMaxPoint
        {
            get
            {
                return RecordedMaxPoint - AllowableDelta;
            }
        }

        [Browsable(false)]
        public Point3D OutsideBoxMinPoint
        {
            get
            {
                return RecordedMinPoint - AllowableDelta;
            }
        }

        [Browsable(false)]
        public Point3D OutsideBoxMaxPoint
        {
            get
            {
                return RecordedMaxPoint + AllowableDelta;
            }
        }

        [Browsable(false)]
        public devDept.Eyeshot.Layer Layer { get { return ViewModels.AppViewModel.Viewport.ZoneLayer; } }
        
        /// <summary>
        /// The visibility of the zone in the main window.
        /// </summary>
        [Category("Appearance"), Description("The visibility of the zone in the main window.")]
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (value == visible)
                    return;
                visible = value;
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible, false);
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
                // Hiding cascades to subzones and null zones, but showing does not restore them,
                // so they keep whatever visibility they had.
                if (!visible)
                {
                    foreach (SubZone sz in Subzones)
                    {
                        sz.Visible = false;
                    }
                    foreach (NullZone nz in Nullzones)
                    {
                        nz.Visible = false;
                    }
                }
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Visible");
                AppViewModel.InvalidateViewport(false);
            }
        }

        /// <summary>
        /// Sets whether the label is shown for the zone. Visible must be set to True for this to have an effect.
        /// </summary>
        [Category("Appearance"), DisplayName("Show Label"), Description("Sets whether the label is shown for the zone. Visible must be set to True for this to have an effect.")]
        public bool LabelVisible
        {
            get { return labelVisible; }
            // The label shows only when both this flag and Visible are true; the Visible setter
            // re-applies this flag when the zone reappears.
            set { labelVisible = value; AppViewModel.Viewport.SetLabelVisibility(ZoneLabel, value && visible); NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "LabelVisible"); }
        }

        [Browsable(false)]
        public LeaderAndText ZoneLabel { get; set; }

        [Browsable(false)]
        public LeaderAndText PreviewLabel { get; private set; }

        [Browsable(false)]
        public List<InsightMesh> Entities { get { return entities; } set { entities = value; } }
        [Browsable(false)]
        public InsightMesh BoundingMesh { get { return boundingMesh; } set { boundingMesh = value; } }
        [Browsable(false)]
        public Solid BoundingSolid { get { return boundingSolid; } set { boundingSolid = value; } }

        /// <summary>
        /// The color of the zone in the main window.
        /// </summary>
        [Category("Appearance"), DisplayName("Color"), Description("The color of the zone in the main window.")]
        public Color EntityColor
        {
            get
            {
                return entityColor;
            }
            set
            {
                entityColor = value;
                Color c = Highlighted ? Project.Current.ProjectSettings.AutoHighlightColor : entityColor;
                // Before GenerateEntities has run in the constructor, Entities is null, so only
                // the field is stored and no notification is raised.
                if (Entities != null)
                {
                    Entities.ForEach(e => e.Color = c);
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "EntityColor");
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        /// <summary>
        /// Shows the public volume, which is the volume excluded from the analysis.
        /// </summary>
        [Category("Appearance"), DisplayName("Show Internal Volume"), Description("Shows the public volume, which is the volume excluded from the analysis.")]
        public bool ShowInternal
        {
            get
            {
                return showInternal;
            }
            set
            {
                // A locked zone cannot show its internal volume: the flag is forced to false, and
                // the change is still notified.
                if (!Locked)
                {
                    showInternal = value;
                    // After deserialisation this non-serialized list is null, because field
                    // initialisers do not run then, so the isovolume is built the first time it is
                    // shown.
                    if (InternalIsovolume == null)
                    {
                        GenerateInternalIsovolume();
                    }
                    // Other enabled geometry is faded while the internal volume is shown and
                    // restored when it is hidden.
                    AppViewModel.Viewport.AddRemoveEntities(InternalIsovolume, Layer, showInternal);
                    // fade other geometry
                    foreach (Geometry g in Project.Current.Geometry.Where(g => g.Enabled))
                        g.Faded = showInternal;
                }
                else
                {
                    showInternal = false;
                }
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ShowInternal");
            }
        }

        [Browsable(false)]
        public List<InsightMesh> InternalIsovolume
        {
            get
            {
                return internalIsovolume;
            }
            set
            {
                internalIsovolume = value;
            }
        }
        #endregion

        [Browsable(false)]
        public int numPoints { get { return ni * nj * nk; } }

        [Browsable(false)]
        public int numPointsInZone { get { return InZoneNi * InZoneNj * InZoneNk; } }

        /// <summary>
        /// Count of external points within the in-zone index window, set by CalculateExternalPoints
        /// and InitializeWithAddProject.
        /// </summary>
        [Browsable(false)]
        public int numPointsExternal { get; set; }

        [Browsable(false)]
        public int numPointsNull { get; set; }

        /// <summary>
        /// Example: 41×41×41 in-zone points with 512 null points gives 68409.
        /// </summary>
        [Browsable(false)]
        public int numPointsNotNull { get { return numPointsInZone - numPointsNull; } }

        [Browsable(false)]
        public int numPointsExternalNotNull { get; set; }

        [Browsable(false)]
        public double MaxNullVolume
        {
            get
            {
                // NullMaxPercent is a percentage. AcceptNewNullZone and AcceptZoneTransformation
                // compare the cut-away fraction of the box against this value.
                return License.NullMaxPercent * 0.01;
            }
        }

        /// <summary>
        /// Check this if the external volume is shown within geometry objects.
        /// </summary>
        [Category("Appearance"), DisplayName("Reverse External Volume"), Description("Check this if the external volume is shown within geometry objects.")]
        public bool ExternalIsReversed
        {
            get
            {
                return externalIsReversed;
            }
            set
            {
                // Only a real change starts the background flip, because each run inverts External
                // again.
                if (value != externalIsReversed)
                {
                    externalIsReversed = value;
                    ReverseExternalInBackground(null);
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "ExternalIsReversed");
                }
            }
        }

        [Browsable(false)]
        public int ni
        {
            get
            {
                return _ni;
            }
            set
            {
                // The clamp keeps products such as numPoints non-zero even before discretisation
                // has run.
                _ni = Math.Max(value, 1);
            }
        }

        [Browsable(false)]
        public int nj
        {
            get
            {
                return _nj;
            }
            set
            {
                _nj = Math.Max(value, 1);
            }
        }

        [Browsable(false)]
        public int nk
        {
            get
            {
                return _nk;
            }
            set
            {
                _nk = Math.Max(value, 1);
            }
        }

        [Category("Volume Discretization"), Description("The number of points in the x-direction (read-only)."), DisplayName("ni")]
        public int InZoneNi { get { return MaxInZonei - MinInZonei + 1; } }
        [Category("Volume Discretization"), Description("The number of points in the y-direction (read-only)."), DisplayName("nj")]
        public int InZoneNj { get { return MaxInZonej - MinInZonej + 1; } }
        [Category("Volume Discretization"), Description("The number of points in the z-direction (read-only)."), DisplayName("nk")]
        public int InZoneNk { get { return MaxInZonek - MinInZonek + 1; } }
        [Browsable(false)]
        public int MinInZonei { get; set; }
        [Browsable(false)]
        public int MinInZonej { get; set; }
        [Browsable(false)]
        public int MinInZonek { get; set; }
        [Browsable(false)]
        public int MaxInZonei { get; set; }
        [Browsable(false)]
        public int MaxInZonej { get; set; }
        [Browsable(false)]
        public int MaxInZonek { get; set; }
        /// <summary>
        /// Actual grid spacing, span/(ni-1), which can differ slightly from Resolution.
        /// </summary>
        [Browsable(false)]
        public double Dx { get; set; }
        [Browsable(false)]
        public double Dy { get; set; }
        [Browsable(false)]
        public double Dz { get; set; }
        [Browsable(false)]
        public List<double> EdgeIntersections { get { return edgeIntersections; } }
        [Browsable(false)]
        public int[,] EdgeMap { get { return edgeMap; } }
        [Browsable(false)]
        public List<double> NullIntersections { get { return nullIntersections; } }
        [Browsable(false)]
        public int[,] NullMap { get { return nullMap; } }
        [DisplayName("Number of Points"), Category("Volume Discretization"), Description("The total number of points in the zone (read-only)."), ReadOnly(true)]
        public string DisplayNumPoints { get { return numPointsNotNull.ToString("#,#", CultureInfo.InvariantCulture); } }

        /// <summary>
        /// The wall-clock time taken to perform the coverage analysis in milliseconds (read-only).
        /// </summary>
        [Category("Analysis"), DisplayName("Fire Zone Simulation time (ms)"), Description("The wall-clock time taken to perform the coverage analysis in milliseconds (read-only)."), ReadOnly(true)]
        public double FireZoneSimulationTime
        {
            get
            {
                return fireZoneSimulationTime;
            }
            set
            {
                fireZoneSimulationTime = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "FireZoneSimulationTime");
            }
        }

        /// <summary>
        /// The wall-clock time taken to perform the coverage analysis in milliseconds (read-only).
        /// </summary>
        [Category("Analysis"), DisplayName("Gas Zone Simulation time (ms)"), Description("The wall-clock time taken to perform the coverage analysis in milliseconds (read-only)."), ReadOnly(true)]
        public double GasZoneSimulationTime
        {
            get
            {
                return gasZoneSimulationTime;
            }
            set
            {
                gasZoneSimulationTime = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "GasZoneSimulationTime");
            }
        }

        /// <summary>
        /// The wall-clock time taken to perform the public / external point analysis in milliseconds (read-only).
        /// </summary>
        [Category("Analysis"), DisplayName("Internal / External Simulation time (ms)"), Description("The wall-clock time taken to perform the public / external point analysis in milliseconds (read-only)."), ReadOnly(true)]
        public double InternalExternalSimulationTime
        {
            get
            {
                return internalExternalSimulationTime;
            }
            set
            {
                internalExternalSimulationTime = value;
                NotifyPropertyChanged.Raise(PropertyChanged,this,"InternalExternalSimulationTime");
            }
        }

        [Browsable(false)]
        public bool ForceFullUpdate
        {
            get
            {
                return forceFullUpdate;
            }
            set
            {
                forceFullUpdate = value;
                // Only a true value marks the wrappers stale; false, as WorkCompleted sets it,
                // leaves them untouched.
                if (forceFullUpdate)
                {
                    foreach (CommonZone fz in Project.Current.FireAndGasZones)
                    {
                        if (fz.BaseZone.Equals(this))
                            fz.IsUpToDate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the points contained in the zone.
        /// </summary>
        [Browsable(false), Category("Appearance"), DisplayName("Show Contained Points"), Description("Shows the points contained in the zone.")]
        public bool PointsVisible
        {
            get
            {
                return pointsVisible;
            }
            set
            {
                if (value && !pointsVisible)
                {
                    // A new cloud is generated from the current grid each time the display is
                    // switched on.
                    containedPoints = GeneratePointEntities(Color.DarkBlue);
                    AppViewModel.Viewport.AddRemoveEntities(containedPoints, Layer, true);
                }
                else if (containedPoints != null)
                {
                    AppViewModel.Viewport.AddRemoveEntities(containedPoints, Layer, false);
                }
                pointsVisible = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "PointsVisible");
            }
        }

        /// <summary>
        /// Shows the public points in the zone.
        /// </summary>
        [Browsable(false), Category("Appearance"), DisplayName("Show Internal Points"), Description("Shows the public points in the zone.")]
        public bool InternalPointsVisible
        {
            get
            {
                return internalPointsVisible;
            }
            set
            {
                if (value && !internalPointsVisible)
                {
                    // When the zone is current, internalOnly keeps only points that are neither
                    // external nor null.
                    internalPoints = GeneratePointEntities(Color.DarkBlue, true);
                    AppViewModel.Viewport.AddRemoveEntities(internalPoints, Layer, true);
                }
                else if (internalPoints != null)
                {
                    AppViewModel.Viewport.AddRemoveEntities(internalPoints, Layer, false);
                }
                internalPointsVisible = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "InternalPointsVisible");
            }
        }

        [Browsable(false)]
        public ObservableCollection<SubZone> Subzones
        {
            get
            {
                return subzones;
            }
            set
            {
                subzones = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Subzones");
            }
        }

        [Browsable(false)]
        public ObservableCollection<NullZone> Nullzones
        {
            get
            {
                return nullzones;
            }
            set
            {
                nullzones = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Nullzones");
            }
        }

        [Browsable(false)]
        public CompositeCollection SubNullCompositeCollection
        {
            get
            {
                return subNullCompositeCollection;
            }
            set
            {
                subNullCompositeCollection = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SubNullCompositeCollection");
            }
        }

        [Browsable(false)]
        public ICommand RemoveCommand
        {
            get
            {
                // A new command object is created on every read.
                return new DelegateCommand(Remove);
            }
        }

        [Browsable(false)]
        public ICommand RegenCommand
        {
            get
            {
                return new DelegateCommand(RegenInBackground);
            }
        }

        [Browsable(false)]
        internal int OctreeNumTriangles
        {
            get
            { 
                return octreeNumTriangles;
            }
            set
            {
                // Octree parameters affect the external-point classification, so a change forces
                // the full regeneration path.
                octreeNumTriangles = value;
                IsUpToDate = false;
                ForceFullUpdate = true;
            }
        }

        [Browsable(false)]
        internal int OctreeNumLevels
        {
            get
            {
                return octreeNumLevels;
            }
            set
            {
                octreeNumLevels = value;
                IsUpToDate = false;
                ForceFullUpdate = true;
            }
        }

        /// <summary>
        /// Default constructor for Zone. Parameters are required for proper initialization of public properties.
        /// </summary>
        internal Zone() : this(new LengthPoint3D(0, 0, 0), new LengthPoint3D(10, 10, 10), 0.25) { }
        /// <summary>
        /// The parameterless constructor builds a box from (0,0,0) to (10,10,10) with resolution
        /// 0.25.
        /// </summary>
        internal Zone(Location loc1, Location loc2, double resolution, string name) : this(loc1.LocationPoint, loc2.LocationPoint, resolution, name) { }
        /// <summary>
        /// Overload constructor.
        /// </summary>
        internal Zone(Zone another) : this(another.Point1, another.Point2, another.resolution, another.name) { }

        /// <summary>
        /// Overload constructor.
        /// </summary>
        internal Zone(LengthPoint3D point1, LengthPoint3D point2, double resolution, string name = null)
        {
            // Order of construction: Name is set before the labels exist, so its setter skips the
            // label. The corner setters run HandleChangeToPoint, discretising and measuring volume
            // before Entities exist. The colour gets alpha 128, and the labels are created last at
            // MidPoint.
            GenerateGUID();
            License = new LicenseKey();
            // The default name numbers zones from the current count, e.g. with two zones already
            // in AllZones it becomes "Zone 03".
            Name = name == null ? "Zone " + (Project.Current.AllZones.Count + 1).ToString("00") : name;
            Point1 = new LengthPoint3D(point1);
            Point2 = new LengthPoint3D(point2);
            Entities = GenerateEntities(Color.Black);
            RiskGrade = RiskGrade.Default;
            EntityColor = Color.FromArgb(128, riskGrade.Color);
            Resolution = resolution;
            numPointsNull = 0;
            ZoneLabel = ProjectOptions.DefaultLabel(MidPoint, Name);
            PreviewLabel = ProjectOptions.DefaultLabel(MidPoint, "Preview: Zone");
            Validation.Validate(this);
        }



        #region Entity and mapping functions
        /// <summary>
        /// Adds only what is currently switched on. Re-assigning LabelVisible pushes the stored
        /// label visibility to the viewport.
        /// </summary>
        internal void AddEntities(bool autoInvalidate = true)
        {
            if (Visible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, autoInvalidate);
            }
            if (ShowInternal)
            {
                AppViewModel.Viewport.AddRemoveEntities(InternalIsovolume, Layer, true, autoInvalidate);
            }
            LabelVisible = labelVisible;
        }

        /// <summary>
        /// Mirror of AddEntities. The label is hidden whatever LabelVisible says, and that stored
        /// flag is kept for the next AddEntities.
        /// </summary>
        internal void RemoveEntities(bool autoInvalidate = true)
        {
            if (Visible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, autoInvalidate);
            }
            if (ShowInternal)
            {
                AppViewModel.Viewport.AddRemoveEntities(InternalIsovolume, Layer, false, autoInvalidate);
            }
            AppViewModel.Viewport.SetLabelVisibility(ZoneLabel, false);
        }

        /// <summary>
        /// Removes without invalidating and lets the final add invalidate, so the viewport redraws
        /// once.
        /// </summary>
        internal void RefreshEntities()
        {
            RemoveEntities(false);
            Entities = GenerateEntities(EntityColor);
            AddEntities(true);
        }

        /// <summary>
        /// Draws into the preview layer in semi-transparent red and leaves Entities untouched.
        /// </summary>
        public void Preview()
        {
            AppViewModel.Viewport.AddRemoveEntities(GenerateEntities(Color.FromArgb(128, Color.Red)), AppViewModel.Viewport.PreviewLayer, true);
            if (PreviewLabel != null)
            {
                PreviewLabel.AnchorPoint = MidPoint;
                PreviewLabel.Visible = true;
            }
            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Volume comes from a mesh of the null-zone-cut solid, and ExternalVolume is then rescaled
        /// from it, so CalcExternalVolume must follow the volume update.
        /// </summary>
        internal void CalcVolume()
        {
            BoundingMesh = new InsightMesh(GenerateBoundingSolid(), true);
            volume = BoundingMesh.CalcVolume();
            CalcExternalVolume();
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Volume");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayVolume");
        }

        /// <summary>
        /// Computes the index window of grid points inside the user box: MinInZone = ceil((Origin −
        /// MinPoint)/Dx) and MaxInZone = floor((Origin + Extents − MinPoint)/Dx), both clamped at
        /// 0. Example: box x from 0 to 10, box shift 0.995, resolution 0.25 gives ni 49, Dx ≈
        /// 0.2498 and window 4..44.
        /// </summary>
        private void CalculateDiscretization()
        {
            CalculatePointDiscretization();
            MinInZonei = (int)Math.Ceiling(Math.Max(Origin.X - MinPoint.X, 0) / Dx);
            MinInZonej = (int)Math.Ceiling(Math.Max(Origin.Y - MinPoint.Y, 0) / Dy);
            MinInZonek = (int)Math.Ceiling(Math.Max(Origin.Z - MinPoint.Z, 0) / Dz);
            // Extents is still null on the first call from the constructor, so the window then
            // covers the whole grid.
            if (Extents != null)
            {
                MaxInZonei = (int)Math.Floor(Math.Max(Origin.X + Extents.X - MinPoint.X, 0) / Dx);
                MaxInZonej = (int)Math.Floor(Math.Max(Origin.Y + Extents.Y - MinPoint.Y, 0) / Dy);
                MaxInZonek = (int)Math.Floor(Math.Max(Origin.Z + Extents.Z - MinPoint.Z, 0) / Dz);
                // The clamp keeps at least one point per axis when rounding would invert the
                // window.
                if (MaxInZonei < MinInZonei)
                    MaxInZonei = MinInZonei;
                if (MaxInZonej < MinInZonej)
                    MaxInZonej = MinInZonej;
                if (MaxInZonek < MinInZonek)
                    MaxInZonek = MinInZonek;
            }
            else
            {
                MaxInZonei = ni - 1;
                MaxInZonej = nj - 1;
                MaxInZonek = nk - 1;
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Resolution");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "InZoneNi");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "InZoneNj");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "InZoneNk");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "numPointsInZone");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayNumPoints");
        }

        /// <summary>
        /// ni = round(span/resolution) + 1, forced to at least 2. The spacing is then recomputed as
        /// span/(ni−1) so that the first and last points sit exactly on MinPoint and MaxPoint.
        /// Example: span 9.99 with resolution 0.25 gives ni 41 and Dx 0.24975.
        /// </summary>
        private void CalculatePointDiscretization()
        {
            ni = (int)Math.Round((MaxPoint.X - MinPoint.X) / resolution) + 1;
            nj = (int)Math.Round((MaxPoint.Y - MinPoint.Y) / resolution) + 1;
            nk = (int)Math.Round((MaxPoint.Z - MinPoint.Z) / resolution) + 1;
            ni = Math.Max(ni, 2);
            nj = Math.Max(nj, 2);
            nk = Math.Max(nk, 2);
            Dx = (MaxPoint.X - MinPoint.X) / (ni - 1);
            Dy = (MaxPoint.Y - MinPoint.Y) / (nj - 1);
            Dz = (MaxPoint.Z - MinPoint.Z) / (nk - 1);
        }

        /// <summary>
        /// Starts from a sharp box over the user extents and subtracts each enabled null zone in
        /// turn. A difference that returns null or throws leaves the solid as it was, and when a
        /// cut yields several pieces only the first is kept. Passing a list lets callers test a
        /// hypothetical set of null zones.
        /// </summary>
        private Solid GenerateBoundingSolid(List<NullZone> nullzones = null)
        {
            Solid boundingSolid = Utilities.SharpBox(Origin, Extents);

            if (nullzones == null)
            {
                nullzones = Nullzones.ToList();
            }

            foreach (NullZone nz in nullzones)
            {
                if (nz.Enabled)
                {
                    try
                    {
                        Solid[] temp = Solid.Difference(boundingSolid, nz.GetNullZoneSolidForCutting());
                        if (temp != null)
                            boundingSolid = temp[0];
                    }
                    catch (Exception e)
                    {

                    }
                }
            }

            return boundingSolid;
        }

        /// <summary>
        /// Side effect: also refreshes BoundingSolid and BoundingMesh, which
        /// VolumeWithAddedNullZone and NullZoneSplitsZone use as their default solid. The returned
        /// list holds one mesh built from the same solid.
        /// </summary>
        internal List<InsightMesh> GenerateEntities(Color color)
        {
            List<InsightMesh> ents = new List<InsightMesh>();
            BoundingSolid = GenerateBoundingSolid();
            BoundingMesh = new InsightMesh(BoundingSolid, true);
            ents.Add(new InsightMesh(boundingSolid, true));
            foreach (InsightMesh e in ents)
            {
                Entity ePtr = e;
                ePtr.Color = color;
                ePtr.ColorMethod = colorMethodType.byEntity;
            }
            return ents;
        }

        /// <summary>
        /// For a stale zone every grid point is emitted, since NullPoints and External may not
        /// match the current grid. For a current zone null points are skipped, and internalOnly
        /// also drops external points.
        /// </summary>
        internal PointCloud GeneratePointEntities(Color color, bool internalOnly = false)
        {
            List<Point3D> pts = new List<Point3D>(numPoints);
            int kn, jn, n;
            for (int k = 0; k < nk; k++)
            {
                kn = k * (ni * nj);
                for (int j = 0; j < nj; j++)
                {
                    jn = j * ni;
                    for (int i = 0; i < ni; i++)
                    {
                        n = i + jn + kn;
                        if (!isUpToDate)
                        {
                            pts.Add(MinPoint + new Vector3D(i * Dx, j * Dy, k * Dz));
                        }
                        else if (!NullPoints[n])
                        {
                            if (!internalOnly || (internalOnly && !External[n]))
                                pts.Add(MinPoint + new Vector3D(i * Dx, j * Dy, k * Dz));
                        }
                    }
                }
            }
            PointCloud details = new PointCloud(pts)
            {
                ColorMethod = colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = 5,
            };
            return details;
        }

        /// <summary>
        /// Applies the transformation to the defining points, the meshes, the subzones and the null
        /// zones, then marks the zone stale. With update set, the project is told about the change.
        /// </summary>
        private void Transform(Transformation xform, bool update)
        {
            Point1.TransformBy(xform);
            Point2.TransformBy(xform);
            
            foreach (InsightMesh ent in Entities)
            {
                ent.TransformBy(xform);
            }
            foreach (SubZone sz in Subzones)
            {
                sz.Transform(xform, update);
            }
            foreach (NullZone nz in Nullzones)
            {
                nz.Transform(xform);
            }
            IsUpToDate = false;
            if (update)
            {
                Project.Current.NotifyZoneChanged(this);
            }
        }

        #endregion

        #region Calculation
        /// <summary>
        /// Checks run in this order: a licensing warning for unlocked zones in zone-licensing mode;
        /// a refusal while any fire/gas zone in the project is reporting progress, whichever zone
        /// it belongs to; then removal of this zone's wrappers, stopping if one declines.
        /// </summary>
        public void Remove(object param)
        {
            if (!Locked && !WasOfflineUnlocked && Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
            {
                if (InsightApp.IssueWarning("Removing an unlocked zone does not release the license associated with this zone.\n\nAre you sure you want to remove this zone?", "Zone Removal") != MessageBoxResult.OK)
                {
                    return;
                }
            }
            foreach(CommonZone cz in Project.Current.FireAndGasZones)
            {
                if(cz.IsReportingProgress)
                {
                    InsightApp.IssueInfo("This item cannot be removed as and associated fire/gas zone is currently updating. Please wait until the update is complete, and then remove the item.", "Remove Info");
                    return;
                }
            }
            foreach (CommonZone cz in Project.Current.FireAndGasZones)
            {
                if (cz.BaseZone.Equals(this))
                {
                    if (!cz.Remove(false))
                        return;
                }
            }
            // Children are removed from the end backwards because each Remove takes the item out
            // of the collection being indexed.
            for (int i = Subzones.Count - 1; i > -1; i--)
                Subzones[i].Remove(null);
            for (int i = Nullzones.Count - 1; i > -1; i--)
                Nullzones[i].Remove(false);
            Project.Current.AllZones.Remove(this);
            if (Project.Current.Zones.Contains(this))
                Project.Current.Zones.Remove(this);
            AppViewModel.Viewport.RemoveEntities(Entities, false);
            // For an unlocked zone, switching ShowInternal off through its setter removes the
            // internal meshes and restores geometry fading.
            ShowInternal = false;
            AppViewModel.Viewport.RemoveLabel(ZoneLabel, false);
            if(ShowCoverageEntity)
            {
                AppViewModel.Viewport.RemoveEntity(coverageEntity);
            }
            if (PointsVisible)
                PointsVisible = false;
            if (InternalPointsVisible)
                InternalPointsVisible = false;
            AppViewModel.InvalidateViewport(false);
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        #region Background Methods
        /// <summary>
        /// Partial work (DoWork) refreshes only null points and subzones. ForceFullUpdate routes to
        /// the full path, which also recomputes external points and the internal isovolume. Nothing
        /// is queued for a zone that is already current.
        /// </summary>
        internal void RegenInBackground(object param = null)
        {
            if (!IsUpToDate)
            {
                if (!ForceFullUpdate)
                {
                    InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating Zone '" + Name + "'");
                }
                else
                {
                    FullRegenInBackground(param);
                }
            }
        }

        internal void FullRegenInBackground(object param = null)
        {
            if (!IsUpToDate)
            {
                InsightApp.Current.AddWorkUnit(DoFullWork, WorkCompleted, "Calculating Internal Points for '" + Name + "'");
            }
        }
        #endregion

        #region Reversal
        /// <summary>
        /// The internal isovolume is removed from the viewport before the work unit replaces it,
        /// and ReversingWorkCompleted adds it back.
        /// </summary>
        internal void ReverseExternalInBackground(object param)
        {
            if (showInternal)
                AppViewModel.Viewport.AddRemoveEntities(InternalIsovolume, Layer, false);
            InsightApp.Current.AddWorkUnit(DoReversingWork, ReversingWorkCompleted, "Reversing Zone '" + Name + "'");
        }

        #region Reversal Work
        /// <summary>
        /// The isovolume is regenerated because it is derived from External, which has just been
        /// inverted.
        /// </summary>
        private void DoReversingWork()
        {
            ReverseExternal();
            GenerateInternalIsovolume();
        }
        #endregion

        #region Reversal Completed
        private void ReversingWorkCompleted()
        {
            if (showInternal)
                AppViewModel.Viewport.AddRemoveEntities(InternalIsovolume, Layer, true);
            // Inverting External changes the results, so every wrapper of this zone is marked
            // stale; with automatic updates the project is notified so it recomputes.
            foreach (CommonZone fz in Project.Current.FireAndGasZones)
            {
                if (fz.BaseZone.Equals(this))
                    fz.IsUpToDate = false;
            }
            if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
            {
                Project.Current.NotifyZoneChanged(this);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Partial regeneration: External, the edge data and the isovolume from the last full run
        /// are kept. Entities are removed here and rebuilt in WorkCompleted.
        /// </summary>
        private void DoWork()
        {
            currentProgress = 0;
            isReportingProgress = false;
            RemoveEntities(false);
            foreach (NullZone nz in Nullzones)
            {
                if (!nz.IsUpToDate)
                    nz.Regen();
            }
            CalculateNullPoints();
            foreach (SubZone sz in Subzones)
            {
                if (!sz.IsUpToDate)
                    sz.Regen(false);
            }
        }


        /// <summary>
        /// Coverage settings are applied first because HandleUpdateToCoverageSettings calls
        /// HandleChangeToPoint, which can change the grid size. Null and external points are then
        /// computed for the final grid, and the isovolume comes last because it depends on
        /// External. Only the field is set here; WorkCompleted later sets the property, which
        /// cascades to subzones and null zones.
        /// </summary>
        private void DoFullWork()
        {
            currentProgress = 0;
            isReportingProgress = true;
            RemoveEntities(false);
            if (!isUpToDate)
            {
                if(UpdateCoverageSettings)
                {
                    HandleUpdateToCoverageSettings();                  
                }
                foreach (NullZone nz in Nullzones)
                {
                    if (!nz.IsUpToDate)
                        nz.Regen();
                }
                CalculateNullPoints();
                CalculateExternalPoints();
                foreach (SubZone sz in Subzones)
                {
                    if (!sz.IsUpToDate)
                        sz.Regen(false);
                }
                GenerateInternalIsovolume();
                isUpToDate = true;
            }
        }

        /// <summary>
        /// On completion, rebuilds meshes and volumes, marks the zone current (which cascades to
        /// its children), notifies the project, and only then clears ForceFullUpdate.
        /// </summary>
        private void WorkCompleted()
        {
            RemoveEntities(false);
            Entities = GenerateEntities(EntityColor);
            CalcVolume();
            CalcExternalVolume();
            AddEntities(true);
            InsightApp.Current.ResetProgress();
            isReportingProgress = false;
            IsUpToDate = true;
            Project.Current.NotifyZoneChanged(this);
            ForceFullUpdate = false;
        }

        /// <summary>
        /// Forwarded only while full work is running.
        /// </summary>
        internal void ReportProgress(int percentComplete)
        {
            if (isReportingProgress)
                InsightApp.Current.ReportProgress(percentComplete);
        }

        /// <summary>
        /// The zone counts as current only when every wrapper of it is current; a zone with no
        /// wrappers becomes current. The property is written only on a change, since a false
        /// assignment redraws the entities.
        /// </summary>
        internal void CheckUpToDate()
        {
            if (Project.Current.FireAndGasZones != null)
            {
                bool upToDate = true;
                foreach (CommonZone fgz in Project.Current.FireAndGasZones)
                {
                    if (fgz.BaseZone.Equals(this))
                        upToDate = upToDate && fgz.IsUpToDate;
                }
                if (upToDate != IsUpToDate)
                    IsUpToDate = upToDate;
            }
        }
        #endregion

        /// <summary>
        /// Gathers cuboid points of the zone when visible (including the half points from
        /// Utilities), of visible subzones, and of every null zone regardless of visibility.
        /// GetAllVertices concatenates these over all active zones.
        /// </summary>
        internal List<Point3D> GetPointList()
        {
            List<Point3D> returnPoints = new List<Point3D>();
            if (Visible)
                returnPoints.AddRange(Utilities.CuboidPointsIncludingHalfPoints(Origin, Extents));
            foreach (SubZone sz in Subzones)
            {
                if(sz.Visible)
                    returnPoints.AddRange(Utilities.CuboidPoints(sz.Origin, sz.Extents));
            }
            foreach (NullZone nz in Nullzones)
            {
                returnPoints.AddRange(Utilities.CuboidPoints(nz.Origin, nz.Extents));
            }
            return returnPoints;
        }

        /// <summary>
        /// Rebuilds the binding list with subzones first and null zones after them, then notifies
        /// both this zone and the project.
        /// </summary>
        internal void RegenCompositeCollection()
        {
            subNullCompositeCollection = new CompositeCollection();
            foreach (SubZone sz in Subzones)
            {
                subNullCompositeCollection.Add(sz);
            }
            foreach (NullZone nz in Nullzones)
            {
                subNullCompositeCollection.Add(nz);
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SubNullCompositeCollection");
            NotifyPropertyChanged.Raise(PropertyChanged, Project.Current, "SubZones");
            NotifyPropertyChanged.Raise(PropertyChanged, Project.Current, "NullZones");
        }

        /// <summary>
        /// A point counts only if it lies in the user box and in no enabled null zone; disabled
        /// null zones are ignored.
        /// </summary>
        internal bool IsPointInZone(Point3D p)
        {
            if (!Utilities.IsPointInBox(Origin, Extents, p))
            {
                return false;
            }
            foreach (NullZone nz in Nullzones)
            {
                if (nz.Enabled && nz.IsPointInNullZone(p))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the child collections with new empty ones. AddDeepCloneToProject uses this so
        /// the clone starts without subzones or null zones.
        /// </summary>
        internal void Clear()
        {
            Subzones = new ObservableCollection<SubZone>();
            Nullzones = new ObservableCollection<NullZone>();
            SubNullCompositeCollection = new CompositeCollection();
        }

        /// <summary>
        /// Rebinds to the project's risk-grade instance that has the same name; First throws when
        /// no grade matches.
        /// </summary>
        internal void AffirmRiskGrade()
        {
            this.riskGrade = Project.Current.RiskGrades.First(rg => rg.Name == this.RiskGrade.Name);
        }

        /// <summary>
        /// Moves the geometry by a set distance.
        /// </summary>
        /// <param name="dx">The distance to translate in the x-direction.</param>
        /// <param name="dy">The distance to translate in the y-direction.</param>
        /// <param name="dz">The distance to translate in the z-direction.</param>
        /// <param name="update">Whether to update the coverage calculations.</param>
        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            // Both new points take Point1's unit. The move goes through Reposition, so the
            // licensing limits apply and a rejected move leaves the zone unchanged.
            LengthPoint3D p1 = new LengthPoint3D(Point1.X + dx, Point1.Y + dy, Point1.Z + dz, Point1.Unit, 2);
            LengthPoint3D p2 = new LengthPoint3D(Point2.X + dx, Point2.Y + dy, Point2.Z + dz, Point1.Unit, 2);
            Reposition(p1, p2, update);
        }

        /// <summary>
        /// Deep clones the Zone object.
        /// </summary>
        public object AddDeepCloneToProject()
        {
            // Clone steps: copy, make the name unique among all zones, give it a new identity,
            // drop the child zones, recreate viewport objects, mark it stale, then register it in
            // AllZones and in the active lists.
            Zone clone = Utilities.DeepClone(this);
            clone.Name = Utilities.MakeNameUnique(clone.Name, Project.Current.AllZones.Select(z => z.Name).ToList());
            clone.GenerateGUID();
            clone.Clear();
            clone.AddEntitiesAfterDeserialization();
            clone.IsUpToDate = false;
            Project.Current.AllZones.Add(clone);
            clone.AddToProject();
            return clone;
        }

        private void RefreshCoverageEntity()
        {
            // All viewport work runs on the UI thread. The old entity is removed before it is
            // replaced, so no earlier copy stays in the layer.
            InsightApp.InUIThread(() =>
            {
                if(coverageEntity != null)
                {
                    AppViewModel.Viewport.AddRemoveEntitiesSync(coverageEntity, Layer, false, false);
                }
                GenerateCoverageEntity();
                if (coverageEntity != null && ShowCoverageEntity)
                {
                    AppViewModel.Viewport.AddRemoveEntitiesSync(coverageEntity, Layer, true, false);
                }
                AppViewModel.InvalidateViewport(false);
            });
        }

        /// <summary>
        /// Box and variable-box methods show a width×width×height mesh moved by MidPoint; any other
        /// method shows a single point at MidPoint. A settings object of the wrong type, or an
        /// exception, leaves coverageEntity null, and then nothing is drawn.
        /// </summary>
        private void GenerateCoverageEntity()
        {
            coverageEntity = null;
            Color entityColor = Color.FromArgb(150, Color.Blue);
            if (FireCoverageMethod == FireCoverageMethod.Box)
            {
                BoxCoverageSettings sett = FireCoverageSettings as BoxCoverageSettings;
                if (sett != null)
                {
                    try
                    {
                        coverageEntity = Mesh.CreateBox(sett.BoxWidth.Value, sett.BoxWidth.Value, sett.BoxHeight.Value);
                        coverageEntity.Translate(MidPoint.X, MidPoint.Y, MidPoint.Z);
                    }
                    catch (Exception ex) { }
                }
            }
            else if (FireCoverageMethod == FireCoverageMethod.VariableBox)
            {
                VariableBoxCoverageSettings sett = FireCoverageSettings as VariableBoxCoverageSettings;
                if (sett != null)
                {
                    try
                    {
                        coverageEntity = Mesh.CreateBox(sett.BoxWidth.Value, sett.BoxWidth.Value, sett.BoxHeight.Value);
                        coverageEntity.Translate(MidPoint.X, MidPoint.Y, MidPoint.Z);
                    }
                    catch (Exception ex) { }
                }
            }
            else
            {
                try
                {
                    coverageEntity = new PointCloud(new List<Point3D> { new Point3D(MidPoint.X, MidPoint.Y, MidPoint.Z) }) { LineWeightMethod = colorMethodType.byEntity, LineWeight = 2 };
                }
                catch (Exception ex) { }
            }
            if (coverageEntity != null)
            {
                coverageEntity.ColorMethod = colorMethodType.byEntity;
                coverageEntity.Color = entityColor;
            }
        }

        /// <summary>
        /// Marks the fire wrappers stale, then on the UI thread re-asserts the object and
        /// subscribes to the settings' PropertyChanged so that later edits set
        /// UpdateCoverageSettings again. HandleChangeToPoint rebuilds the grid for the new shift,
        /// and the flag is cleared last.
        /// </summary>
        private void HandleUpdateToCoverageSettings()
        {
            Project.Current.FireProject.FireZones.Where(fz => fz.BaseZone == this).ToList().ForEach(fz => fz.IsUpToDate = false);
            InsightApp.InUIThread(() =>
            {
                AppViewModel.CurrentBase.AssertObject(this);
                FireCoverageSettings.PropertyChanged += new PropertyChangedEventHandler(FireCoverageSettings_PropertyChanged);
            });
            SetShift();
            HandleChangeToPoint();
            RefreshCoverageEntity();
            UpdateCoverageSettings = false;
        }

        /// <summary>
        /// Point coverage pulls both grid corners 0.005 inward. Box methods push them outward by
        /// half the box width in x and y and by the full box height in z, each rounded up to whole
        /// grid steps, less 0.005. Example: BoxWidth 1.1 with Dx 0.25 gives xdim = ceil(2.2)·0.25 =
        /// 0.75 and a shift of −0.745.
        /// </summary>
        private void SetShift()
        {
            double epsPoint = 0.005;
            if (FireCoverageMethod == FireCoverageMethod.Point)
            {
                pointShift = new Vector3D(epsPoint, epsPoint, epsPoint);
                return;
            }
            double xdim = 0, ydim = 0, zdim = 0;
            // The spacing used here comes from the current MinPoint and MaxPoint, that is, before
            // this shift is applied.
            CalculatePointDiscretization();
            if (FireCoverageMethod == FireCoverageMethod.Box)
            {
                BoxCoverageSettings sett = FireCoverageSettings as BoxCoverageSettings;
                xdim = Math.Ceiling(sett.BoxWidth.Value * 0.5 / Dx) * Dx;
                ydim = Math.Ceiling(sett.BoxWidth.Value * 0.5 / Dy) * Dy;
                zdim = Math.Ceiling(sett.BoxHeight.Value / Dz) * Dz;
            }
            else if(FireCoverageMethod == FireCoverageMethod.VariableBox)
            {
                VariableBoxCoverageSettings sett = FireCoverageSettings as VariableBoxCoverageSettings;
                xdim = Math.Ceiling(sett.BoxWidth.Value * 0.5 / Dx) * Dx;
                ydim = Math.Ceiling(sett.BoxWidth.Value * 0.5 / Dy) * Dy;
                zdim = Math.Ceiling(sett.BoxHeight.Value / Dz) * Dz;
            }
            pointShift = new Vector3D(epsPoint - xdim, epsPoint - ydim, epsPoint - zdim);
        }

        #region External Calcs

        #region Region growth
        /// <summary>
        /// Breadth-first flood fill in which the list serves as both queue and result and grows
        /// while it is scanned. For each queued point, straight runs in the six axis directions are
        /// claimed until they reach the grid boundary, an assigned point or a geometry crossing.
        /// Returns the number of points claimed.
        /// </summary>
        private int GetRegion(int currentPoint, int currentRegion, int[] regions, bool[] iRayIntersection, bool[] jRayIntersection, bool[] kRayIntersection, int totalPointsCurrentlyAssignedToRegions)
        {
            int ci, cj, ck;
            List<int> pointsInRegion = new List<int>(this.numPoints - totalPointsCurrentlyAssignedToRegions);
            pointsInRegion.Add(currentPoint);
            regions[currentPoint] = currentRegion;
            int[] allDims = { this.ni, this.nj, this.nk };
            for (int i = 0; i == 0 || i < pointsInRegion.Count; i++)
            {
                currentPoint = pointsInRegion[i];
                Utilities.ind2sub(allDims, currentPoint, out ci, out cj, out ck);
                AddPointsToRegionI(ci, cj, ck, 1, regions, currentRegion, iRayIntersection, ref pointsInRegion);
                AddPointsToRegionI(ci, cj, ck, -1, regions, currentRegion, iRayIntersection, ref pointsInRegion);
                AddPointsToRegionJ(ci, cj, ck, 1, regions, currentRegion, jRayIntersection, ref pointsInRegion);
                AddPointsToRegionJ(ci, cj, ck, -1, regions, currentRegion, jRayIntersection, ref pointsInRegion);
                AddPointsToRegionK(ci, cj, ck, 1, regions, currentRegion, kRayIntersection, ref pointsInRegion);
                AddPointsToRegionK(ci, cj, ck, -1, regions, currentRegion, kRayIntersection, ref pointsInRegion);
            }
            return pointsInRegion.Count;
        }

        /// <summary>
        /// Crossing flags sit on the lower end of each edge. A step in +i therefore tests the edge
        /// starting at the previous point (currPoint − 1), and a step in −i tests the edge starting
        /// at the new point. Example with ni 5 and a crossing flagged at i 2: a run from 0 claims 1
        /// and 2 and stops at 3; a run from 4 claims 3 and stops at 2.
        /// </summary>
        private void AddPointsToRegionI(int i, int j, int k, int incr, int[] regions, int currentRegion, bool[] rayIntersection, ref List<int> pointsInRegion)
        {
            i += incr;
            int currPoint = i + j * this.ni + k * this.ni * this.nj;
            int rayStep = incr < 0 ? 0 : 1;
            if (i < 0 || i >= this.ni)
                return;
            while (regions[currPoint] == 0 && !rayIntersection[currPoint - rayStep])
            {
                pointsInRegion.Add(currPoint);
                regions[currPoint] = currentRegion;
                i += incr;
                if (i < 0 || i >= this.ni)
                    break;
                currPoint = i + j * this.ni + k * this.ni * this.nj;
            }
        }

        /// <summary>
        /// Same walk as AddPointsToRegionI but along j, where the lower end of an edge is ni
        /// indices back.
        /// </summary>
        private void AddPointsToRegionJ(int i, int j, int k, int incr, int[] regions, int currentRegion, bool[] rayIntersection, ref List<int> pointsInRegion)
        {
            j += incr;
            int currPoint = i + j * this.ni + k * this.ni * this.nj;
            int rayStep = incr < 0 ? 0 : this.ni;
            if (j < 0 || j >= this.nj)
                return;
            while (regions[currPoint] == 0 && !rayIntersection[currPoint - rayStep])
            {
                pointsInRegion.Add(currPoint);
                regions[currPoint] = currentRegion;
                j += incr;
                if (j < 0 || j >= this.nj)
                    break;
                currPoint = i + j * this.ni + k * this.ni * this.nj;
            }
        }

        /// <summary>
        /// Same walk along k, where the lower end of an edge is ni*nj indices back.
        /// </summary>
        private void AddPointsToRegionK(int i, int j, int k, int incr, int[] regions, int currentRegion, bool[] rayIntersection, ref List<int> pointsInRegion)
        {
            k += incr;
            int currPoint = i + j * this.ni + k * this.ni * this.nj;
            int rayStep = incr < 0 ? 0 : (this.ni * this.nj);
            if (k < 0 || k >= this.nk)
                return;
            while (regions[currPoint] == 0 && !rayIntersection[currPoint - rayStep])
            {
                pointsInRegion.Add(currPoint);
                regions[currPoint] = currentRegion;
                k += incr;
                if (k < 0 || k >= this.nk)
                    break;
                currPoint = i + j * this.ni + k * this.ni * this.nj;
            }
        }
        #endregion

        /// <summary>
        /// Converts a flat grid index to coordinates through Utilities.ind2sub and
        /// GetPoint3DFromSubs.
        /// </summary>
        private Point3D GetPoint3DFromIndex(int n)
        {
            int i, j, k;
            int[] dims = { this.ni, this.nj, this.nk };
            Utilities.ind2sub(dims, n, out i, out j, out k);
            return GetPoint3DFromSubs(i, j, k);
        }

        /// <summary>
        /// Grid coordinates are MinPoint plus whole steps of Dx, Dy and Dz, matching
        /// GeneratePointEntities.
        /// </summary>
        private Point3D GetPoint3DFromSubs(int i, int j, int k)
        {
            return new Point3D(this.MinPoint.X + i * this.Dx, this.MinPoint.Y + j * this.Dy, this.MinPoint.Z + k * this.Dz);
        }

        #region internal quality control

        /// <summary>
        /// Finds narrow throats in the given region and leaves only those throat points labelled,
        /// freeing the rest for reassignment. On each axis line, counting starts at the first point
        /// of the region, and a run that ends on a crossing within maxStep steps is flagged for
        /// that axis. maxStep = ceil(throat width / Resolution): 0.5 with resolution 0.25 gives 2,
        /// so runs of up to three points are flagged.
        /// </summary>
        private void SplitRegionAtNeckPoints(int[] regions, int regionToSplit, bool[] iRayIntersection, bool[] jRayIntersection, bool[] kRayIntersection)
        {
            int maxStep = (int)Math.Ceiling(Project.Current.ProjectSettings.InternalVolumeThroatWidth.Value / Resolution);
            int step = 0;
            int i, j, k, stepOffset, stepAdjustment, currentPoint;
            bool[] neckPointX = new bool[numPoints];
            bool[] neckPointY = new bool[numPoints];
            bool[] neckPointZ = new bool[numPoints];

            int jkStep = ni * nj;
            for (k = 0; k < nk; k++)
            {
                stepAdjustment = k * jkStep;
                for (j = 0; j < nj; j++)
                {
                    stepOffset = j * ni;
                    step = -1;
                    for (i = 0; i < ni; i++)
                    {
                        currentPoint = i + stepOffset + stepAdjustment;
                        // Once counting has started it continues through points of other regions
                        // until a crossing resets it.
                        if (step == -1 && regions[currentPoint] == regionToSplit)
                            step = 0;
                        if (step >= 0)
                        {
                            if (iRayIntersection[currentPoint])
                            {
                                if (step <= maxStep)
                                {
                                    for (int l = 0; l <= step; l++)
                                    {
                                        neckPointX[currentPoint - l] = true;
                                    }
                                }
                                step = -1;
                            }
                            else
                            {
                                step++;
                            }
                        }
                    }
                }
            }
            for (k = 0; k < nk; k++)
            {
                stepAdjustment = k * jkStep;
                for (i = 0; i < ni; i++)
                {
                    stepOffset = i;
                    step = -1;
                    for (j = 0; j < nj; j++)
                    {
                        currentPoint = stepOffset + j * ni + stepAdjustment;
                        if (step == -1 && regions[currentPoint] == regionToSplit)
                            step = 0;
                        if (step >= 0)
                        {
                            if (jRayIntersection[currentPoint])
                            {
                                if (step <= maxStep)
                                {
                                    for (int l = 0; l <= step; l++)
                                    {
                                        neckPointY[currentPoint - l * ni] = true;
                                    }
                                }
                                step = -1;
                            }
                            else
                            {
                                step++;
                            }
                        }
                    }
                }
            }
            for (j = 0; j < nj; j++)
            {
                stepAdjustment = j * ni;
                for (i = 0; i < ni; i++)
                {
                    stepOffset = i;
                    step = -1;
                    for (k = 0; k < nk; k++)
                    {
                        currentPoint = stepOffset + stepAdjustment + k * jkStep;
                        if (step == -1 && regions[currentPoint] == regionToSplit)
                            step = 0;
                        if (step >= 0)
                        {
                            if (kRayIntersection[currentPoint])
                            {
                                if (step <= maxStep)
                                {
                                    for (int l = 0; l <= step; l++)
                                    {
                                        neckPointZ[currentPoint - l * jkStep] = true;
                                    }
                                }
                                step = -1;
                            }
                            else
                            {
                                step++;
                            }
                        }
                    }
                }
            }
            currentPoint = 0;
            int np = numPoints;
            List<int> neckPoints = new List<int>();
            // A neck point is flagged on exactly two axes and has points of the region on both
            // sides along the third axis; points flagged on all three axes are dropped. For
            // example, a point flagged in x and y is tested at n ± ni*nj, along z.
            for (currentPoint = 0; currentPoint < np; currentPoint++)
            {
                if (neckPointX[currentPoint])
                {
                    if (neckPointY[currentPoint])
                    {
                        if (!neckPointZ[currentPoint])
                        {
                            if (TestPointNeighborsInRegion(regions, regionToSplit, currentPoint, jkStep))
                                neckPoints.Add(currentPoint);
                        }
                    }
                    else if (neckPointZ[currentPoint])
                    {
                        if (TestPointNeighborsInRegion(regions, regionToSplit, currentPoint, ni))
                            neckPoints.Add(currentPoint);
                    }
                }
                else if (neckPointY[currentPoint])
                {
                    if (neckPointZ[currentPoint])
                    {
                        if (TestPointNeighborsInRegion(regions, regionToSplit, currentPoint, 1))
                            neckPoints.Add(currentPoint);
                    }
                }
            }

            // Every other point of the region returns to 0, so a later AssignRegions floods those
            // points afresh with the neck points acting as walls.
            for (currentPoint = 0; currentPoint < np; currentPoint++)
            {
                if (regions[currentPoint] == regionToSplit)
                    regions[currentPoint] = 0;
            }
            for (currentPoint = 0; currentPoint < neckPoints.Count; currentPoint++)
            {
                regions[neckPoints[currentPoint]] = regionToSplit;
            }
        }

        /// <summary>
        /// Checks n − incr and n + incr against the array bounds only, not against row ends.
        /// </summary>
        private bool TestPointNeighborsInRegion(int[] regions, int region, int n, int incr)
        {
            int nBefore = n - incr;
            int nAfter = n + incr;
            return ((nBefore >= 0) && regions[nBefore] == region) &&
                    ((nAfter <= (regions.Length - 1)) && regions[nAfter] == region);
        }
        #endregion


        /// <summary>
        /// Classifies grid points in three stages. Rays cast along x, y and z from the grid's
        /// minimum faces record where enabled geometry crosses each edge. Points are then
        /// flood-filled into regions that cannot pass those crossings. Finally the largest region,
        /// after being split at narrow throats, becomes External. The elapsed time is published as
        /// InternalExternalSimulationTime.
        /// </summary>
        internal void CalculateExternalPoints()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Vector3D diff = MaxPoint - MinPoint;
            Point3D boundMin = MinPoint - 0.01 * new Vector3D(1, 1, 1);
            Vector3D boundVec = diff + 0.02 * new Vector3D(1, 1, 1); // buffer the zone to ensure no edge issues occur.
            // The octree is rebuilt on every call over enabled geometry only, so disabled geometry
            // is ignored by the ray casts.
            octree = new GeometryOctree(Project.Current.Geometry.Where(g => g.Enabled).ToList(), OctreeNumLevels, OctreeNumTriangles, int.MaxValue, 0, boundMin, boundMin + boundVec);
            double diy = 1.0 / (nj - 1);
            double diz = 1.0 / (nk - 1);
            // Each of the three sweeps accounts for one third of the progress; for example,
            // halfway through the y sweep reports (1 + 0.5)/3, i.e. 50 %.
            double eachstep = 1.0 / 3.0;
            int i, j, k, n;

            Point3D start = new Point3D();
            List<double> intersectionValues = new List<double>();

            Vector3D amx = new Vector3D(diff.X, 0, 0);
            Vector3D amy = new Vector3D(0, diff.Y, 0);
            Vector3D amz = new Vector3D(0, 0, diff.Z);

            int vssize = numPoints;
            edgeIntersections = new List<double>();
            edgeMap = new int[vssize, 3];
            for (i = 0; i < vssize; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    edgeMap[i, j] = -1;
                }
            }

            bool[] imap = new bool[vssize];
            bool[] jmap = new bool[vssize];
            bool[] kmap = new bool[vssize];

            start.X = MinPoint.X;
            for (k = 0; k < nk; k++)
            {
                if (isReportingProgress)
                {
                    currentProgress = k * diz * eachstep * 100;
                    InsightApp.Current.ReportProgress(currentProgress);
                }
                start.Z = k * Dz + MinPoint.Z;
                for (j = 0; j < nj; j++)
                {
                    n = j + k * nj;
                    start.Y = j * Dy + MinPoint.Y;
                    // Each returned value is treated as a fraction of the full span. The edge
                    // index is floor(t·(ni−1)), capped at ni−1, and the remainder is stored as the
                    // position within that edge. With ni 41 and t 0.5125, t·(ni−1) is 20.5, so
                    // edge 20 gets 0.5. A second crossing on the same edge overwrites the map
                    // entry with its own list index.
                    intersectionValues = octree.getTList(start, amx, true, false);

                    if (intersectionValues.Count > 0)
                    {
                        for (int tn = 0; tn < intersectionValues.Count; tn++)
                        {
                            i = (int)Math.Min(Math.Floor(intersectionValues[tn] * (ni - 1)), ni - 1);
                            int num = i + j * ni + k * ni * nj;
                            imap[num] = true;
                            edgeMap[num, 0] = edgeIntersections.Count;
                            edgeIntersections.Add(intersectionValues[tn] * (ni - 1) - i);
                        }
                    }
                }
            }
            start.Y = MinPoint.Y;
            for (k = 0; k < nk; k++)
            {
                start.Z = k * Dz + MinPoint.Z;
                if (isReportingProgress)
                {
                    currentProgress = (1 + k * diz) * eachstep * 100;
                    InsightApp.Current.ReportProgress(currentProgress);
                }

                for (i = 0; i < ni; i++)
                {
                    n = i + k * ni;
                    start.X = i * Dx + MinPoint.X;
                    intersectionValues = octree.getTList(start, amy, true, false);
                    if (intersectionValues.Count > 0)
                    {
                        for (int tn = 0; tn < intersectionValues.Count; tn++)
                        {
                            j = (int)Math.Min(Math.Floor(intersectionValues[tn] * (nj - 1)), nj - 1);
                            int num = i + j * ni + k * ni * nj;
                            jmap[num] = true;
                            edgeMap[num, 1] = edgeIntersections.Count;
                            edgeIntersections.Add(intersectionValues[tn] * (nj - 1) - j);
                        }
                    }
                }
            }
            start.Z = MinPoint.Z;
            for (j = 0; j < nj; j++)
            {
                start.Y = j * Dy + MinPoint.Y;
                if (isReportingProgress)
                {
                    currentProgress = (2 + j * diy) * eachstep * 100;
                    InsightApp.Current.ReportProgress(currentProgress);
                }

                for (i = 0; i < ni; i++)
                {
                    n = i + j * ni;
                    start.X = i * Dx + MinPoint.X;
                    intersectionValues = octree.getTList(start, amz, true, false);
                    if (intersectionValues.Count > 0)
                    {
                        for (int tn = 0; tn < intersectionValues.Count; tn++)
                        {
                            k = (int)Math.Min(Math.Floor(intersectionValues[tn] * (nk - 1)), nk - 1);
                            int num = i + j * ni + k * ni * nj;
                            kmap[num] = true;
                            edgeMap[num, 2] = edgeIntersections.Count;
                            edgeIntersections.Add(intersectionValues[tn] * (nk - 1) - k);
                        }
                    }
                }
            }
            // Regions are numbered from 1, and 0 means unassigned. After the first AssignRegions
            // every point belongs to a region.
            int[] regions = new int[vssize];
            int maxRnidx;
            int totNum = 0;
            int numRegions = AssignRegions(regions, imap, jmap, kmap);
            maxRnidx = GetBiggestRegion(regions, numRegions);
            SplitRegionAtNeckPoints(regions, maxRnidx, imap, jmap, kmap);
            // Is there now possibly a new biggest region? Let's recalculate.
            maxRnidx = GetBiggestRegion(regions, numRegions);
            // Now let's see if any points were assigned to regions. If not...
            totNum = 0;
            for (i = 0; i < vssize; i++)
            {
                if (regions[i] > 0)
                    totNum++;
            }
            // Only SplitRegionAtNeckPoints can leave points at 0 here. Refilling continues
            // numbering after the last id in use, and the new numRegions again sizes the counting
            // array.
            if (totNum < vssize) // reassign all free points
            {
                numRegions = AssignRegions(regions, imap, jmap, kmap, numRegions - 1, totNum);
                maxRnidx = GetBiggestRegion(regions, numRegions);
            }

            // External is replaced in full; points of every other region, and any point still
            // unassigned, count as internal.
            External = new bool[vssize];
            numPointsExternal = 0;
            for (i = 0; i < vssize; i++)
            {
                if (regions[i] == maxRnidx)
                {
                    External[i] = true;
                }
            }
            // The external count covers only the in-zone index window, matching numPointsInZone.
            for (k = MinInZonek; k <= MaxInZonek; k++)
            {
                for (j = MinInZonej; j <= MaxInZonej; j++)
                {
                    for (i = MinInZonei; i <= MaxInZonei; i++)
                    {
                        n = k * ni * nj + j * ni + i;
                        if (External[n])
                            numPointsExternal++;
                    }
                }
            }
            CalcExternalVolume();
            // External points are considered to be the actual collected (or would be collected, in future analysis contexts) valid points in the analysis.
            // Internal points represent the equipment sitting inside the zone.
            sw.Stop();
            InternalExternalSimulationTime = sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// Seeds a new region at each unassigned point in index order and floods it. Returns the
        /// last id used plus one; three regions give 4, which GetBiggestRegion uses as the size of
        /// its count array so that ids 0..3 fit.
        /// </summary>
        private int AssignRegions(int[] regions, bool[] iRayIntersection, bool[] jRayIntersection, bool[] kRayIntersection, int currentRegion = 0,
                                    int numAssignedToRegions = 0)
        {
            int vssize = this.numPoints;

            for (int j = 0; j < vssize; j++)
            {
                if (regions[j] == 0)
                {
                    currentRegion++;
                    numAssignedToRegions += GetRegion(j, currentRegion, regions, iRayIntersection, jRayIntersection, kRayIntersection, numAssignedToRegions);
                }
            }

            return currentRegion + 1;
        }

        /// <summary>
        /// Counts points per id, ignores id 0, and returns the id with the most points. Ties keep
        /// the lower id, and 0 is returned when no region has any points.
        /// </summary>
        private int GetBiggestRegion(int[] regions, int numRegions)
        {
            int vssize = this.numPoints;
            int[] count = new int[numRegions];
            int j;
            for (j = 0; j < vssize; j++)
            {
                count[regions[j]]++;
            }
            int ind = 0, maxRn = 0;
            for (j = 1; j < numRegions; j++)
            {
                if (count[j] > maxRn)
                {
                    maxRn = count[j];
                    ind = j;
                }
            }
            return ind;
        }

        /// <summary>
        /// Inverts the flag on every grid point, so the former internal points become the external
        /// set.
        /// </summary>
        private void ReverseExternal()
        {
            for (int i = 0; i < numPoints; i++)
            {
                External[i] = !External[i];
            }
            numPointsExternal = numPoints - numPointsExternal;
            CalcExternalVolume();
        }

        /// <summary>
        /// Builds the internal volume surface through an Isovolume over a GhostZone view of this
        /// zone and keeps only its meshes.
        /// </summary>
        internal void GenerateInternalIsovolume()
        {
            Isovolume iv = new Isovolume(new GhostZone(this), -1, false);
            InternalIsovolume = iv.Entities;
        }

        /// <summary>
        /// ExternalVolume = Volume × (external non-null in-zone points ÷ non-null in-zone points).
        /// Example: Volume 992 with 51307 of 68409 non-null points external gives about 744. When
        /// either array is missing or sized for another grid, the count falls back to
        /// numPointsExternal and ExternalVolume to the full Volume.
        /// </summary>
        internal void CalcExternalVolume()
        {
            bool function_check = NullPoints != null && External != null && NullPoints.Length == numPoints && External.Length == numPoints;
            numPointsExternalNotNull = 0;

            if (function_check)
            {
                int i, j, k, n;
                for (k = MinInZonek; k <= MaxInZonek; k++)
                {
                    for (j = MinInZonej; j <= MaxInZonej; j++)
                    {
                        for (i = MinInZonei; i <= MaxInZonei; i++)
                        {
                            n = k * ni * nj + j * ni + i;
                            if (External[n] && !NullPoints[n])
                                numPointsExternalNotNull++;
                        }
                    }
                }
            }
            else
            {
                numPointsExternalNotNull = numPointsExternal;
            }
            if (function_check && numPointsNotNull != 0)
            {
                ExternalVolume = (((double)numPointsExternalNotNull) / numPointsNotNull) * Volume;
            }
            else
                ExternalVolume = Volume;
        }

        /// <summary>
        /// Returns where a geometry or null-zone crossing lies on the segment p0–p1 between
        /// neighbouring grid points n0 and n1, and the index difference picks the case. With ni 10
        /// and nj 10, steps 1, 10 and 100 are x, y and z edges with stored fractions, while 9/11,
        /// 99/101 and 90/110 are face diagonals interpolated by calcT. Any other pair, or an edge
        /// with no stored crossing, gives null.
        /// </summary>
        internal Point3D ExternalIntersection(int n0, int n1, Point3DLite p0, Point3DLite p1, bool forNullEdges = false)
        {
            Point3D result = new Point3D();
            double t = 0;
            bool swapped = n0 > n1;
            int start = swapped ? n1 : n0;
            int step = Math.Abs(swapped ? n0 - n1 : n1 - n0);
            int[,] mapPtr = forNullEdges ? NullMap : EdgeMap;
            List<double> idxPtr = forNullEdges ? NullIntersections : EdgeIntersections;
            if (step == 1)                  // x direction, just return the stored value
            {
                if (mapPtr[start, 0] == -1)
                    return null;
                t = idxPtr[mapPtr[start, 0]];
            }
            else if (step == ni)            // y direction, same
            {
                if (mapPtr[start, 1] == -1)
                    return null;
                t = idxPtr[mapPtr[start, 1]];
            }
            else if (step == ni * nj)       // z direction, same
            {
                if (mapPtr[start, 2] == -1)
                    return null;
                t = idxPtr[mapPtr[start, 2]];
            }
            else if (Math.Abs(step - ni) == 1)
            {
                t = calcT(start, 1, ni, 0, 1, forNullEdges);
            }
            else if (Math.Abs(step - ni * nj) == 1)
            {
                t = calcT(start, 1, ni * nj, 0, 2, forNullEdges);
            }
            else if (Math.Abs(step - ni * nj) == ni)
            {
                t = calcT(start, ni, ni * nj, 1, 2, forNullEdges);
            }
            else return null;

            // In both branches the point moves 0.015 of an edge toward the internal end: an
            // internal start lowers t toward itself, and an external start raises t toward the
            // other end. Null-zone edges are not shifted.
            if (!forNullEdges)
            {
                double tshift = -0.015;  // Zero shift (0.00 or 1.00) takes the analysis to the actual defined boundary. Negative shift retreats to interior of the zone, and positive to the exterior of the zone.
                if (!External[start])
                {
                    t += tshift;
                }
                else
                {
                    t -= tshift;
                }
            }
            // Stored fractions are measured from the lower index, so when n0 is the higher index t
            // is mirrored to measure from p0.
            if (swapped)
                t = 1 - t;
            result.X = (1 - t) * p0.X + t * p1.X;
            result.Y = (1 - t) * p0.Y + t * p1.Y;
            result.Z = (1 - t) * p0.Z + t * p1.Z;

            return result;
        }

        /// <summary>
        /// Collects the four edge fractions of one face cell: the edges along idim at n0 and at
        /// n0+jstep, and the edges along jdim at n0 and at n0+istep. A missing entry becomes −1.
        /// </summary>
        private double calcT(int n0, int istep, int jstep, int idim, int jdim, bool forNullEdges = false)
        {
            int[,] mapPtr = forNullEdges ? NullMap : EdgeMap;
            List<double> idxPtr = forNullEdges ? NullIntersections : EdgeIntersections;
            double t0 = mapPtr[n0, idim] > 0 ? idxPtr[mapPtr[n0, idim]] : -1;
            double t1 = mapPtr[n0 + istep, jdim] > 0 ? idxPtr[mapPtr[n0 + istep, jdim]] : -1;
            double t2 = mapPtr[n0 + jstep, idim] > 0 ? idxPtr[mapPtr[n0 + jstep, idim]] : -1;
            double t3 = mapPtr[n0, jdim] > 0 ? idxPtr[mapPtr[n0, jdim]] : -1;
            return calcT(t0, t1, t2, t3);
        }

        /// <summary>
        /// A present t1 forces t0 to 1 and a present t2 forces t3 to 1; negatives are then clamped
        /// to 0. The result is (t0·t3 − t1·t2)/(t0 − t1 − t2 + t3), or −1 when the denominator is
        /// zero. Example: t0 0.5 and t3 0.5 with the others absent give 0.25/1.0 = 0.25; t1 0.4
        /// with t3 0.6 gives 0.6/(1 − 0.4 + 0.6) = 0.5.
        /// </summary>
        private double calcT(double t0, double t1, double t2, double t3)
        {
            if (t1 >= 0) t0 = 1;
            if (t2 >= 0) t3 = 1;
            t0 = Math.Max(t0, 0);
            t1 = Math.Max(t1, 0);
            t2 = Math.Max(t2, 0);
            t3 = Math.Max(t3, 0);
            if (t0 - t1 - t2 + t3 == 0)
                return -1;
            return (t0 * t3 - t1 * t2) / (t0 - t1 - t2 + t3);
        }

        /// <summary>
        /// No restriction applies until the original position has been recorded, or outside
        /// zone-licensing mode; otherwise both corners must lie within the limits.
        /// </summary>
        internal bool IsRepositionValid(LengthPoint3D p1, LengthPoint3D p2)
        {
            if (!SetPointsLock || Detect3DAppSetup.Singleton.AppMode != AppMode.ZoneLicensing)
            {
                return true;
            }
            return IsPointInLimits(p1) && IsPointInLimits(p2);
        }

        private bool IsPointInLimits(LengthPoint3D p)
        {
            return IsCoordinateValid(p, 0) && IsCoordinateValid(p, 1) && IsCoordinateValid(p, 2);
        }

        /// <summary>
        /// Each coordinate must lie in a band around the recorded minimum or around the recorded
        /// maximum. With recorded x from 0 to 10 and 5 % allowed, valid x values are −0.5..0.5 or
        /// 9.5..10.5, so a corner may nudge a face but cannot move across the box.
        /// </summary>
        private bool IsCoordinateValid(LengthPoint3D p, int c)
        {
            return (p[c] >= OutsideBoxMinPoint[c] && p[c] <= InsideBoxMinPoint[c]) || (p[c] <= OutsideBoxMaxPoint[c] && p[c] >= InsideBoxMaxPoint[c]);
        }

        /// <summary>
        /// Refuses moves outside the licensing limits, returning false with nothing changed. After
        /// setting both corners it marks the wrappers stale and redraws, then either queues a full
        /// regeneration or leaves ForceFullUpdate set for a later update.
        /// </summary>
        internal bool Reposition(LengthPoint3D p1, LengthPoint3D p2, bool update)
        {
            if (!IsRepositionValid(p1, p2))
                return false;
            this.Point1 = new LengthPoint3D(p1);
            this.Point2 = new LengthPoint3D(p2);
            CalculateDiscretization();
            foreach (CommonZone fz in Project.Current.FireAndGasZones)
            {
                if (fz.BaseZone.Equals(this))
                    fz.IsUpToDate = false;
            }
            RemoveEntities(true);
            Entities = GenerateEntities(EntityColor);
            AddEntities(true);
            if (update)
                FullRegenInBackground(null);
            else
                ForceFullUpdate = true;
            return true;
        }

        /// <summary>
        /// Only the first call records a position; later calls are ignored because setPointsLock
        /// stays true.
        /// </summary>
        internal void RecordOriginalPosition()
        {
            if (!setPointsLock)
            {
                recordedMinPoint = Utilities.GetMinPoint(p1, p2);
                recordedMaxPoint = Utilities.GetMaxPoint(p1, p2);
                setPointsLock = true;
            }
        }

        /// <summary>
        /// Rebuilds the null flags and null-face fractions for the current grid. Each enabled null
        /// zone contributes its index box from SetIndices, and a point covered by overlapping zones
        /// is counted once. At each face the distance to the face is stored in cell units; e.g.
        /// MinPoint.X 0, Dx 0.25, a face at x 2.1 and first inside index 9 store 0.4 on the edge
        /// starting at index 8.
        /// </summary>
        internal void CalculateNullPoints()
        {
            NullPoints = new bool[numPoints];
            numPointsNull = 0;
            nullIntersections = new List<double>();
            nullMap = new int[numPoints, 3];
            int i, j, k, idx;
            

            int np = numPoints;
            for (idx = 0; idx < np; idx++)
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    nullMap[idx, axis] = -1;
                }
            }
            int jrng, krng, n;
            double distinNull;
            foreach (NullZone nz in Nullzones.Where(nzi => nzi.Enabled))
            {
                nz.SetIndices();
                for (k = nz.kstart; k <= nz.kend; k++)
                {
                    krng = k * ni * nj;
                    for (j = nz.jstart; j <= nz.jend; j++)
                    {
                        jrng = j * ni;
                        for (i = nz.istart; i <= nz.iend; i++)
                        {
                            n = i + jrng + krng;
                            if (!NullPoints[n])
                            {
                                NullPoints[n] = true;
                                numPointsNull++;
                            }
                            // A lower face is recorded on the edge of the outside neighbour, only
                            // when that neighbour is not already null and the face is more than
                            // one index from the grid start.
                            if (i == nz.istart && nz.istart > 1)
                            {
                                idx = n - 1;
                                if (!NullPoints[idx])
                                {
                                    distinNull = (nz.Origin.X - (MinPoint.X + (i - 1) * Dx)) / Dx;
                                    nullMap[idx, 0] = nullIntersections.Count;
                                    nullIntersections.Add(distinNull);
                                }
                            }
                            // An upper face is recorded on the edge leaving the last null point,
                            // and is skipped within two points of the grid end.
                            if (i == nz.iend && nz.iend < ni - 2)
                            {
                                distinNull = (nz.Origin.X + nz.Extents.X - (MinPoint.X + i * Dx)) / Dx;
                                nullMap[n, 0] = nullIntersections.Count;
                                nullIntersections.Add(distinNull);
                            }
                            if (j == nz.jstart && nz.jstart > 1)
                            {
                                idx = n - ni;
                                if (!NullPoints[idx])
                                {
                                    distinNull = (nz.Origin.Y - (MinPoint.Y + (j - 1) * Dy)) / Dy;
                                    nullMap[idx, 1] = nullIntersections.Count;
                                    nullIntersections.Add(distinNull);
                                }
                            }
                            if (j == nz.jend && nz.jend < nj - 2)
                            {
                                distinNull = (nz.Origin.Y + nz.Extents.Y - (MinPoint.Y + j * Dy)) / Dy;
                                nullMap[n, 1] = nullIntersections.Count;
                                nullIntersections.Add(distinNull);
                            }
                            if (k == nz.kstart && nz.kstart > 1)
                            {
                                idx = n - ni * nj;
                                if (!NullPoints[idx])
                                {
                                    distinNull = (nz.Origin.Z - (MinPoint.Z + (k - 1) * Dz)) / Dz;
                                    nullMap[idx, 2] = nullIntersections.Count;
                                    nullIntersections.Add(distinNull);
                                }
                            }
                            if (k == nz.kend && nz.kend < nk - 2)
                            {
                                distinNull = (nz.Origin.Z + nz.Extents.Z - (MinPoint.Z + k * Dz)) / Dz;
                                nullMap[n, 2] = nullIntersections.Count;
                                nullIntersections.Add(distinNull);
                            }
                        }
                    }
                }
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "numPointsNull");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "numPointsNotNull");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayNumPoints");
        }

        /// <summary>
        /// Outside zone-licensing mode any null zone is accepted. Otherwise the fraction of the
        /// original box removed must not exceed MaxNullVolume: OriginalVolume 1000 with a cut
        /// result of 940 gives 0.06, which is rejected when NullMaxPercent is 5.
        /// </summary>
        internal bool AcceptNewNullZone(NullZone nz)
        {
            if (Detect3DAppSetup.Singleton.AppMode != AppMode.ZoneLicensing)
            {
                return true;
            }
            return (OriginalVolume - VolumeWithAddedNullZone(nz)) / OriginalVolume <= MaxNullVolume;
        }

        internal bool AcceptZoneTransformation(NullZone original, NullZone transformed)
        {
            if (Detect3DAppSetup.Singleton.AppMode != AppMode.ZoneLicensing)
            {
                return true;
            }
            else
            {
                if (!Nullzones.Contains(original))
                {
                    return false;
                }

                // The moved null zone is judged against a solid built without the old position. A
                // move that would split the zone into pieces is refused before the volume limit is
                // checked.
                List<NullZone> nullzonesWithoutOriginal = Nullzones.ToList();
                nullzonesWithoutOriginal.Remove(original);
                Solid boundingSolidWithoutOriginal = GenerateBoundingSolid(nullzonesWithoutOriginal);

                if (NullZoneSplitsZone(transformed, boundingSolidWithoutOriginal)) // Cuts off a piece of the zone so it can't be removed
                {
                    return false;
                }

                return (OriginalVolume - VolumeWithAddedNullZone(transformed, boundingSolidWithoutOriginal)) / OriginalVolume <= MaxNullVolume;
            }
        }

        /// <summary>
        /// Falls back to the current Volume when the difference yields no solid.
        /// </summary>
        internal double VolumeWithAddedNullZone(NullZone nz, Solid s = null)
        {
            if (s == null)
            {
                s = BoundingSolid;
            }
            Solid[] newSolid = Solid.Difference(s, nz.GetNullZoneSolidForCutting());
            double tempVol = 0;
            if (newSolid == null || newSolid[0] == null)
            {
                tempVol = Volume;
            }
            else
            {
                InsightMesh tempMesh = new InsightMesh(newSolid[0], true);
                tempVol = tempMesh?.CalcVolume() ?? 0;
            }
            return tempVol;
        }

        /// <summary>
        /// More than one resulting solid means the cut would separate the zone into pieces.
        /// </summary>
        internal bool NullZoneSplitsZone(NullZone nz, Solid s = null)
        {
            if (s == null)
            {
                s = BoundingSolid;
            }
            Solid[] newSolid = Solid.Difference(s, nz.GetNullZoneSolidForCutting());
            return newSolid != null && newSolid.Length > 1;
        }

        /// <summary>
        /// Runs after loading, once the project lists exist. Wrappers of this zone that lack a
        /// risk-grade association get the zone's grade for overall coverage and the first three
        /// project grades for the three per-grade coverages. Missing coverage settings default to
        /// point coverage. The label is recreated at MidPoint with its saved offset, and children
        /// then perform the same step.
        /// </summary>
        internal void AddEntitiesAfterDeserialization()
        {
            if (!useRiskGrades)
            {
                RiskGrade = Project.Current.RiskGrades.Last();
            }
            foreach (CommonZone fgz in Project.Current.FireAndGasZones)
            {
                if (fgz.BaseZone == this && fgz.Coverage.AssociatedRiskGrade == null)
                {
                    fgz.Coverage.AssociatedRiskGrade = riskGrade;
                    // Both RiskGradeCoverage and the project's RiskGrades must have at least three
                    // entries here.
                    for (int i = 0; i < 3; i++)
                    {
                        fgz.RiskGradeCoverage[i].AssociatedRiskGrade = Project.Current.RiskGrades[i];
                    }
                }
            }
            if(FireCoverageSettings == null)
            {
                fireCoverageMethod = FireCoverageMethod.Point;
                fireCoverageSettings = new FireCoverageSettings();
            }
            if (Visible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, false);
            }
            ZoneLabel = ProjectOptions.DefaultLabel(MidPoint, Name, ZoneLabel.Offset);
            ZoneLabel.Visible = Visible && LabelVisible;
            foreach (SubZone sz in Subzones)
            {
                sz.AddEntitiesAfterDeserialization();
            }
            foreach (NullZone nz in Nullzones)
            {
                nz.AddEntitiesAfterDeserialization();
            }
        }
        /// <summary>
        /// Reached through the settings' PropertyChanged. It sets the update flag on this zone when
        /// one of its fire wrappers is in the active fire list, which in turn forces a full update.
        /// </summary>
        private void FireCoverageSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Project.Current.FireProject.FireZones.Where(fz => fz.BaseZone == this).ToList().ForEach(fz => fz.BaseZone.UpdateCoverageSettings = true);
        }

        /// <summary>
        /// Restores derived and non-serialized state after loading: grid bounds, discretisation,
        /// null data, volume, meshes for this zone and its children, the composite list, octree
        /// defaults, identity and license for zones saved without an id, the license helper and the
        /// settings subscription. Inserting objects into the viewport is left to
        /// AddEntitiesAfterDeserialization.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            // pointShift is null when none was saved, and SetShift then derives it from the
            // current coverage settings.
            if (pointShift == null)
            {
                SetShift();
            }
            minPoint = Utilities.GetMinPoint(Point1, Point2) + pointShift;
            maxPoint = Utilities.GetMaxPoint(Point1, Point2) - pointShift;
            midPoint = Utilities.GetMidPoint(Point1, Point2);
            Extents = Utilities.AbsVector(Point1 - Point2);
            CalculateDiscretization();
            if (nullzones == null)
            {
                // A loaded graph without a null-zone collection gets an empty one before it is
                // iterated.
                nullzones = new ObservableCollection<NullZone>();
            }
            foreach (NullZone nz in nullzones)
            {
                // Null zones that were never positively enabled are enabled silently and flagged,
                // so this happens once per null zone.
                if (!nz.enabledPositivelySet)
                {
                    nz.SilentEnable();
                    nz.enabledPositivelySet = true;
                }
            }
            // Null data is recomputed only when it is absent from the saved data.
            if (nullPoints == null || nullMap == null)
            {
                CalculateNullPoints();
            }
            CalcVolume();
            Entities = GenerateEntities(EntityColor);
            foreach (SubZone sz in Subzones)
            {
                sz.Entities = sz.GenerateEntities(sz.EntityColor, false);
                if (sz.NullPoints == null)
                {
                    sz.CalculatePoints();
                }
            }
            foreach (NullZone nz in Nullzones)
            {
                nz.Entities = nz.GenerateEntities(nz.EntityColor);
                nz.CalcVolume();
            }
            RegenCompositeCollection();
            if (OctreeNumLevels == 0)
                octreeNumLevels = 6;
            if (OctreeNumTriangles == 0)
                octreeNumTriangles = 8;
            // A zone saved without an id gets a new one. It is treated as offline-unlocked when
            // the application license exists with a blank serial, and it starts with an empty
            // license key.
            if (ID == Guid.Empty)
            {
                GenerateGUID();
                WasOfflineUnlocked = Detect3DAppSetup.Singleton.ApplicationLicense != null && string.IsNullOrWhiteSpace(Detect3DAppSetup.Singleton.ApplicationLicense.Serial);
                License = new LicenseKey();
            }
            // The internal-volume display is reset to hidden, since its meshes are not serialized.
            showInternal = false;
            lic = new CryptoLicense("YOUR_CRYPTOLICENSING_VALIDATION_KEY");
            if(StickyNotes == null)
            {
                StickyNotes = new StickyNoteCollection();
            }
            if(FireCoverageSettings == null)
            {
                fireCoverageSettings = new FireCoverageSettings();
            }
            FireCoverageSettings.PropertyChanged += new PropertyChangedEventHandler(FireCoverageSettings_PropertyChanged);
        }
        #endregion

        #region Static
        /// <summary>
        /// Regenerates every active zone in parallel over index ranges [Item1, Item2) from the
        /// partitioner. Stale zones take the partial or full path according to ForceFullUpdate,
        /// rebuild meshes and volumes, are marked current, and have their entities added on the UI
        /// thread. Current zones only refresh their stale null zones and subzones.
        /// </summary>
        internal static void UpdateAllAction()
        {
            if (Project.Current.Zones == null || Project.Current.Zones.Count == 0)
                return;
            InsightApp.Current.MakeProgressIndeterminate("Updating Zones");
            Partitioner<Tuple<int, int>> partitioner = Utilities.CreatePartitioner(Project.Current.Zones.Count);
            Parallel.ForEach(partitioner, (range) =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    Zone z = Project.Current.Zones[i];
                    if (!z.isUpToDate)
                    {
                        z.RemoveEntities(true);
                        z.isReportingProgress = false;
                        foreach (NullZone nz in z.Nullzones)
                        {
                            if (!nz.IsUpToDate)
                                nz.Regen();
                        }
                        z.CalculateNullPoints();
                        if (z.ForceFullUpdate)
                            z.CalculateExternalPoints();

                        foreach (SubZone sz in z.Subzones)
                        {
                            if (!sz.IsUpToDate)
                                sz.Regen(false);
                        }
                        if (z.ForceFullUpdate)
                            z.GenerateInternalIsovolume();
                        z.Entities = z.GenerateEntities(z.EntityColor);
                        z.CalcVolume();
                        z.CalcExternalVolume();
                        z.ForceFullUpdate = false;
                        z.isReportingProgress = false;
                        z.IsUpToDate = true;

                        // Viewport insertion is marshalled to the UI thread because this body runs
                        // inside Parallel.ForEach.
                        InsightApp.InUIThread(() => z.AddEntities(true));
                    }
                    else
                    {
                        z.isReportingProgress = false;
                        foreach (NullZone nz in z.Nullzones)
                        {
                            if (!nz.IsUpToDate)
                                nz.Regen();
                        }
                        foreach (SubZone sz in z.Subzones)
                        {
                            if (!sz.IsUpToDate)
                                sz.Regen(false);
                        }
                    }
                   
                }

            });
            InsightApp.Current.ResetProgress();
        }
        /// <summary>
        /// Marks every active zone stale with a full update, then runs UpdateAllAction
        /// synchronously.
        /// </summary>
        internal static void ForceFullUpdateForAll()
        {
            if (Project.Current.Zones == null)
                return;
            InsightApp.Current.MakeProgressIndeterminate("Updating Zones");
            foreach (Zone z in Project.Current.Zones)
            {
                z.IsUpToDate = false;
                z.ForceFullUpdate = true;
            }
            UpdateAllAction();
            InsightApp.Current.ResetProgress();
        }
        internal static List<Point3D> GetAllVertices()
        {
            List<Point3D> pts = new List<Point3D>();
            foreach (Zone z in Project.Current.Zones)
            {
                pts.AddRange(z.GetPointList());
            }
            return pts;
        }

        /// <summary>
        /// Returns 12 flags, one per box edge, with the listed indices set. None and unrecognised
        /// values leave all flags false; TopAndSides is the union of TopOnly and SidesOnly, 8 edges
        /// in all.
        /// </summary>
        internal static bool[] FilletEdgesBasedOnType(ZoneFilletingType type)
        {
            bool[] filletedEdges = new bool[12];
            int[] int_list = null;

            switch(type)
            {
                case ZoneFilletingType.All:
                    int_list = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
                    break;
                case ZoneFilletingType.TopOnly:
                    int_list = new int[] { 2, 3, 6, 7 };
                    break;
                case ZoneFilletingType.SidesOnly:
                    int_list = new int[] { 8, 9, 10, 11 };
                    break;
                case ZoneFilletingType.TopAndSides:
                    int_list = new int[] { 2, 3, 6, 7, 8, 9, 10, 11 };
                    break;
                case ZoneFilletingType.XSidesOnly:
                    int_list = new int[] { 0, 1, 2, 3 };
                    break;
                case ZoneFilletingType.YSidesOnly:
                    int_list = new int[] { 4, 5, 6, 7 };
                    break;
                case ZoneFilletingType.None:
                default:
                    break;
            }

            if(int_list != null)
            {
                for (int i = 0; i < int_list.Length; i++)
                {
                    filletedEdges[int_list[i]] = true;
                }
            }

            return filletedEdges;
        }

        internal static void RemoveAll()
        {
            // Iterates backwards because each Remove takes the zone out of Zones.
            for (int i = Project.Current.Zones.Count - 1; i >= 0; i--)
                Project.Current.Zones[i].Remove(null);
        }
        #endregion

        #region IDataErrorInfo
        [Browsable(false)]
        public bool IsValid
        {
            get
            {
                return isvalid;
            }
            set
            {
                isvalid = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsValid");
            }
        }

        [Browsable(false)]
        public string Error
        {
            get { return null; }
        }
        public string this[string columnName]
        {
            get
            {
                // Only Point1 and Point2 are validated; any other name reports no error.
                string error = null;
                switch (columnName)
                {
                    case "Point1":
                        error = Point1 == null || !Point1.IsValid() ? "Point1 is not valid" : null;
                        break;
                    case "Point2":
                        error = Point2 == null || !Point2.IsValid() ? "Point2 is not valid" : null;
                        break;
                    default:
                        break;
                }
                return error;
            }
        }
        #endregion

        #region IHighlight
        public void Highlight(bool on, bool othersOff = true)
        {
            // Turning the highlight on with othersOff first clears the highlights on the rest of
            // the project.
            if (on && othersOff)
                Project.Current.UnhighlightAllExcept(this);
            Highlighted = on;
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region Events
        /// <summary>
        /// The event's backing field is not serialized, so listeners are not saved with the zone.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Licensing
        [Browsable(false)]
        internal LicenseKey License
        {
            get { return license; }
            set { license = value; }
        }

        /// <summary>
        /// Displays whether the zone is locked (read-only).
        /// </summary>
        [Category("Licensing"), Description("Displays whether the zone is locked (read-only)."), ReadOnly(true), Browsable(false)]
        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                // The lock state is mirrored onto isovolumes and contours built on this zone's
                // wrappers, and visible ones are hidden when locking.
                locked = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Locked");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LockVisibility");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "UnlockVisibility");
                SyncLocking();
            }
        }

        [Browsable(false)]
        public Visibility LockVisibility
        {
            get
            {
                if (Locked)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        [Browsable(false)]
        public Visibility UnlockVisibility
        {
            get
            {
                // Collapsed in every state.
                return Visibility.Collapsed;
            }
        }

        [Browsable(false)]
        public ICommand AttemptUnlockCommand { get { return new DelegateCommand(AttemptUnlock); } }
        [Browsable(false)]
        public ICommand LockCommand { get { return new DelegateCommand(Lock); } }

        /// <summary>
        /// The unique ID of the zone (read-only).
        /// </summary>
        [Category("Licensing"), Description("The unique ID of the zone (read-only)."), Browsable(false)]
        internal Guid ID { get { return id; } }

        [Browsable(false)]
        internal bool WasOfflineUnlocked { get; set; }

        /// <summary>
        /// Acts only on a locked zone. With automatic updates a full regeneration runs before the
        /// zone joins the project; otherwise InitializeWithAddProject adds it at once with empty
        /// analysis arrays.
        /// </summary>
        internal void Unlock()
        {
            if (!Locked)
            {
                return;
            }
            Locked = false;
            IsUpToDate = false;
            if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
            {
                FullRegenInBackgroundWithAddProject(null);
            }
            else
            {
                InitializeWithAddProject();
            }
        }

        internal void FullRegenInBackgroundWithAddProject(object param)
        {
            if (!IsUpToDate)
            {
                InsightApp.Current.AddWorkUnit(DoFullWork, WorkCompletedAddToProject, "Calculating Internal Points for '" + Name + "'");
            }
        }

        /// <summary>
        /// Allocates every per-point array for the current grid, with no null points and counts
        /// that treat every point as external, then completes the add as if work had finished.
        /// </summary>
        internal void InitializeWithAddProject()
        {
            RemoveEntities(false);
            NullPoints = new bool[numPoints];
            numPointsNull = 0;
            numPointsExternal = numPoints;
            numPointsExternalNotNull = numPoints;
            nullIntersections = new List<double>();
            nullMap = new int[numPoints, 3];
            edgeIntersections = new List<double>();
            edgeMap = new int[numPoints, 3];
            Uncertainty = new int[numPoints];
            External = new bool[numPoints];
            InternalIsovolume = new List<InsightMesh>();
            WorkCompletedAddToProject();
        }

        /// <summary>
        /// Joins the project, then records the original position so the licensing limits are
        /// anchored at unlock time. For online unlocks the validation time is refreshed, the grace
        /// counter reset and the parameters fetched. ForceFullUpdate is cleared only when the
        /// regeneration left the zone current.
        /// </summary>
        private void WorkCompletedAddToProject()
        {
            RemoveEntities(true);
            Entities = GenerateEntities(EntityColor);
            AddEntities(true);
            InsightApp.Current.ResetProgress();
            isReportingProgress = false;
            AddToProject();
            RecordOriginalPosition();
            foreach (CommonZone fz in Project.Current.FireAndGasZones)
            {
                if (fz.BaseZone.Equals(this))
                    fz.IsUpToDate = false;
            }
            
            // The user license list is re-raised so views of it pick up this zone's serial.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, LicenseSerialsDatabase.UserLicenses, "Licenses");
            // If zone was un/re-locked offline only, no need for updated parameters.
            if (!WasOfflineUnlocked)
            {
                License.LastValidationDate = DateTime.UtcNow;
                License.GracePeriodAttempts = 0;
                UpdateLicenseParameters();
            }
            Project.Current.NotifyZoneChanged(this);
            if (IsUpToDate)
            {
                ForceFullUpdate = false;
            }
        }

        /// <summary>
        /// Leaves the zone in AllZones but takes it and its wrappers out of the active lists, then
        /// hides it.
        /// </summary>
        private void Lock(object obj)
        {
            if (Locked)
            {
                return;
            }
            Locked = true;
            RemoveFromProject();
            if (Visible)
            {
                Visible = false;
            }
        }

        private void AttemptUnlock(object obj)
        {
            if(Detect3DAppSetup.Singleton.AppMode == AppMode.Demo)
            {
                InsightApp.IssueInfo("The license manager cannot be accessed in demo mode.", "License Manager");
                return;
            }
        }

        private void SyncLocking()
        {
            foreach (Isovolume iso in Project.Current.AllIsovolumes)
            {
                if (iso.CommonZone.BaseZone.Equals(this))
                {
                    iso.Locked = Locked;
                    if (Locked && iso.Visible)
                    {
                        iso.Visible = false;
                    }
                }
            }
            foreach (Contour c in Project.Current.AllContours)
            {
                if (c.CommonZone.BaseZone.Equals(this))
                {
                    c.Locked = Locked;
                    if (Locked && c.Visible)
                    {
                        c.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses wrappers already in AllFireZones/AllGasZones and re-lists them as active,
        /// creating new ones only for types that need them. The license serial is added to the user
        /// license database once, and the database is saved.
        /// </summary>
        internal void AddToProject()
        {
            if (!Project.Current.Zones.Contains(this))
            {
                Project.Current.Zones.Add(this);
                FireZone fz = null;
                GasZone gz = null;
                if (Project.Current.FireProject.AllFireZones.Any(z => z.BaseZone.Equals(this)))
                {
                    fz = Project.Current.FireProject.AllFireZones.First(z => z.BaseZone.Equals(this));
                    if (!Project.Current.FireProject.FireZones.Contains(fz))
                        Project.Current.FireProject.FireZones.Add(fz);
                }
                else if (Type == ZoneType.FireAndGas || Type == ZoneType.Fire)
                {
                    fz = new FireZone(this);
                    Project.Current.FireProject.AllFireZones.Add(fz);
                    Project.Current.FireProject.FireZones.Add(fz);
                }
                if (Project.Current.GasProject.AllGasZones.Any(z => z.BaseZone.Equals(this)))
                {
                    gz = Project.Current.GasProject.AllGasZones.First(z => z.BaseZone.Equals(this));
                    if (!Project.Current.GasProject.GasZones.Contains(gz))
                        Project.Current.GasProject.GasZones.Add(gz);
                }
                else if (Type == ZoneType.FireAndGas || Type == ZoneType.Gas)
                {
                    gz = new GasZone(this);
                    Project.Current.GasProject.AllGasZones.Add(gz);
                    Project.Current.GasProject.GasZones.Add(gz);
                }
                if (!LicenseSerialsDatabase.UserLicenses.LicenseSerials.Contains(License.Serial))
                {                    
                    LicenseSerialsDatabase.UserLicenses.LicenseSerials.Add(License.Serial);
                    LicenseSerialsDatabase.UserLicenses.Serialize(Insight.InsightAppSetup.UserLicenseKeyDatabasePath);
                }
                Project.Current.NotifyDisplayObjectsChanged(true);
            }
        }

        /// <summary>
        /// Wrappers stay in the All lists, so a later AddToProject can reuse them.
        /// </summary>
        private void RemoveFromProject()
        {
            if (Project.Current.Zones.Contains(this))
            {
                Project.Current.Zones.Remove(this);
                if (Project.Current.FireProject.AllFireZones.Any(z => z.BaseZone.Equals(this)))
                {
                    FireZone fz = Project.Current.FireProject.AllFireZones.First(z => z.BaseZone.Equals(this));
                    if (Project.Current.FireProject.FireZones.Contains(fz))
                        Project.Current.FireProject.FireZones.Remove(fz);
                }
                if (Project.Current.GasProject.AllGasZones.Any(z => z.BaseZone.Equals(this)))
                {
                    GasZone gz = Project.Current.GasProject.AllGasZones.First(z => z.BaseZone.Equals(this));
                    if (Project.Current.GasProject.GasZones.Contains(gz))
                        Project.Current.GasProject.GasZones.Remove(gz);
                }
                Project.Current.NotifyDisplayObjectsChanged(true);
            }
        }

        /// <summary>
        /// New zones start locked.
        /// </summary>
        private bool locked = true;
        
        /// <summary>
        /// Sends the encrypted serial and zone id to the license service. A decrypted "Success"
        /// reply binds a new license key and unlocks the zone; any other reply is shown as the
        /// error text, and an exception reports a connection problem.
        /// </summary>
        internal void AddZoneToLicense(CryptoLicense lic, string serial)
        {
            try
            {
                string returnString = lic.QueryWebService("AddFireZoneToLicense", new string[] {"serialEncrypted", "zoneGUIDEncrypted"}, new string[] {this.Encrypt(serial), this.Encrypt(this.ID.ToString())});
                returnString = this.Decrypt(returnString);
                if (returnString == "Success")
                {
                    // Caution - until next license checkin, the timespan parameters will NOT be correct. Need to live with that.
                    this.License = new LicenseKey(serial);
                    this.Unlock();
                    InsightApp.NewPunchyNotificationWindow("License Success", "License checkout successful - fire zone is now unlocked.", 2);
                }
                else
                {
                    InsightApp.IssueError(returnString, "License Error", false);
                }
            }
            catch (Exception ex)
            {
                InsightApp.IssueError("There was a problem establishing a connection to the license server.", "License checkout failed", true);
            }
        }

        /// <summary>
        /// Binds the license from the supplied license code without a server call and marks the
        /// zone offline-unlocked, so later validations pass without asking the server.
        /// </summary>
        internal void AddZoneToLicenseOffline(CryptoLicense lic)
        {
            this.License = new LicenseKey(lic.LicenseCode);
            this.WasOfflineUnlocked = true;
            this.Unlock();
            InsightApp.NewPunchyNotificationWindow("License Success", "License checkout successful - fire zone is now unlocked.", 2);
        }

        /// <summary>
        /// Returns true on success, false on any other reply, and null when the call throws.
        /// </summary>
        internal static bool? CanLicenseAcceptNewFirezone(CryptoLicense lic, string serial)
        {
            try
            {
                string returnString = lic.QueryWebService("CanAcceptNewFirezone", new string[] { "serialEncrypted" }, new string[] { lic.EncryptString(serial) });
                return lic.DecryptString(returnString) == "Success";
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Offline-unlocked zones pass and empty licenses fail without contacting the server.
        /// Without askServer the result is null, meaning undecided, and ValidateAllZones uses that
        /// first pass to pick zones for its batch query. An exception also gives null.
        /// </summary>
        internal bool? ValidateLicense(bool askServer = true)
        {
            if (WasOfflineUnlocked)
            {
                return true;
            }
            if (License == null || License.IsEmpty)
                return false;
            bool? returnValue;
            if (askServer)
            {
                try
                {
                    lic.LicenseServiceURL = InsightLicense.licenseServiceURL;
                    returnValue = lic.DecryptString(lic.QueryWebService("CheckFireZoneLicensing", new string[] { "serialEncrypted", "zoneGUIDEncrypted" }, new string[] { Encrypt(License.Serial), Encrypt(ID.ToString()) })) == "Success";

                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            return returnValue;
        }


        /// <summary>
        /// Any failure, or a "Failed" reply, leaves the current parameters unchanged.
        /// </summary>
        internal void UpdateLicenseParameters()
        {
            try
            {
                CryptoLicense lic = new CryptoLicense("YOUR_CRYPTOLICENSING_VALIDATION_KEY");
                lic.LicenseServiceURL = InsightLicense.licenseServiceURL;
                string zoneParams = lic.DecryptString(lic.QueryWebService("GetZoneParams", new string[] { "serialEncrypted" }, new string[] { lic.EncryptString(this.License.Serial) }));
                if (zoneParams != "Failed")
                {
                    License.UpdateParameters(zoneParams);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// true refreshes the last validation time without ever moving it backwards, resets the
        /// grace counter and unlocks; false locks an unlocked zone. null on an unlocked zone starts
        /// or continues a grace period: the first miss records the time, and later misses lock when
        /// the clock is behind the last validation, too many days have passed, or the attempts
        /// exceed the maximum. With MaxGracePeriodAttempts 3, the fourth consecutive miss locks.
        /// </summary>
        internal void HandleValidationResult(bool? result)
        {
            if (result != null)
            {
                if (result == true)
                {
                    License.LastValidationDate = DateTime.UtcNow > License.LastValidationDate ? DateTime.UtcNow : License.LastValidationDate;
                    License.GracePeriodAttempts = 0;
                    if (Locked)
                    {
                        Unlock();
                    }
                }
                else if (!Locked)
                {
                    Lock(null);
                }
            }
            else if (!Locked)
            {
                if (License.GracePeriodAttempts == 0) // give it one extra chance
                {
                    License.LastValidationDate = DateTime.UtcNow > License.LastValidationDate ? DateTime.UtcNow : License.LastValidationDate;
                    License.GracePeriodAttempts++;
                }
                else
                {
                    TimeSpan stuckTime = DateTime.UtcNow - License.LastValidationDate;
                    // A current time earlier than the last validation counts as a clock reset and
                    // locks at once.
                    bool clocksReset = DateTime.UtcNow < License.LastValidationDate;
                    License.GracePeriodAttempts++;
                    if (clocksReset || stuckTime.TotalDays > License.GracePeriodDays || License.GracePeriodAttempts > License.MaxGracePeriodAttempts)
                    {
                        HandleValidationResult(false);
                    }
                }
            }
        }

        internal string Encrypt(string str)
        {
            return lic.EncryptString(str);
        }

        internal string Decrypt(string str)
        {
            return lic.DecryptString(str);
        }

        internal void GenerateGUID()
        {
            id = Guid.NewGuid();
            NotifyPropertyChanged.Raise(PropertyChanged, this, "ID");
        }

        internal void SetGUID(Guid guid)
        {
            id = guid;
            NotifyPropertyChanged.Raise(PropertyChanged, this, "ID");
        }

        /// <summary>
        /// A null ping result is taken to mean the service is reachable. Zones left undecided
        /// locally are checked in one batch call; if that call fails, each is checked individually.
        /// Results are applied, and unlocked zones refresh their parameters, only when some zone
        /// was undecided. goodNews records a zone going from unlocked to locked and badNews the
        /// reverse, and either one shows a notice.
        /// </summary>
        internal static void ValidateAllZones()
        {
            if (Project.Current.AllZones.Count == 0)
                return;
            bool oldLocked, newLocked;
            bool goodNews = false;
            bool badNews = false;
            CryptoLicense tempLic = new CryptoLicense("YOUR_CRYPTOLICENSING_VALIDATION_KEY");
            tempLic.LicenseServiceURL = InsightLicense.licenseServiceURL;
            
            bool haveLicenseParameters = tempLic.PingLicenseService() == null;
            bool?[] results = new bool?[Project.Current.AllZones.Count];
            // Do a quick check to ensure we have server access, and then set licensing states appropriately. Do not do a full license validation in this step.
            for (int i = 0; i < Project.Current.AllZones.Count; i++)
            {
                results[i] = Project.Current.AllZones[i].ValidateLicense(false);
            }

            if(haveLicenseParameters)
            {
                if (results.Any(r => r == null))
                {
                    // do a batch check  and validation attempt in this case, as some zones are licensed
                    List<string> tempSerials = new List<string>();
                    List<string> tempGuids = new List<string>();
                    for (int i = 0; i < Project.Current.AllZones.Count; i++)
                    {
                        if (results[i] == null)
                        {
                            tempSerials.Add(Project.Current.AllZones[i].License.Serial);
                            tempGuids.Add(Project.Current.AllZones[i].ID.ToString());
                        }
                    }
                    string serials = string.Join(",", tempSerials);
                    string zoneGuids = string.Join(",", tempGuids);
                    try
                    {
                        try
                        {
                            string returnString = tempLic.QueryWebService("BatchCheckFireZoneLicensing", new string[] { "serialsEncrypted", "zoneGUIDsEncrypted" }, new string[] { tempLic.EncryptString(serials), tempLic.EncryptString(zoneGuids) });
                            returnString = tempLic.DecryptString(returnString);
                            // Replies are matched by position to the zones that were undecided, so
                            // the list must hold one entry per serial sent.
                            string[] returnList = returnString.Split(',');
                            int j = 0;
                            for (int i = 0; i < Project.Current.AllZones.Count; i++)
                            {
                                if (results[i] == null)
                                {
                                    results[i] = returnList[j] == "Success";
                                    j++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            for (int i = 0; i < Project.Current.AllZones.Count; i++)
                            {
                                if (results[i] == null)
                                {
                                    results[i] = Project.Current.AllZones[i].ValidateLicense(true);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }


                    for (int i = 0; i < Project.Current.AllZones.Count; i++)
                    {
                        Zone z = Project.Current.AllZones[i];
                        oldLocked = z.Locked;
                        z.HandleValidationResult(results[i]);
                        // The field is read after handling, so it reflects any lock or unlock that
                        // HandleValidationResult just applied.
                        newLocked = z.locked;
                        if (!goodNews && !oldLocked && newLocked)
                        {
                            goodNews = true;
                        }
                        if (!badNews && oldLocked && !newLocked)
                        {
                            badNews = true;
                        }
                    }

                    // Passed BatchCheckFireZoneLicensing, so presumably we are okay for these parameters too. Don't regenerate if work is done.
                    foreach (Zone z in Project.Current.AllZones)
                    {
                        if (!z.Locked)
                        {
                            z.UpdateLicenseParameters();
                        }
                    }
                }
            }

            string result = "";
            string goodNewsString = "Some zones were locked by the license server.\n\nThis could be caused by an internet connection error exceeding the 3-day grace period, an explicit lock command from the server, or a time limited license being exceeded.";
            string badNewsString = "Some zones were unlocked by the license server.";
            
            if (goodNews || badNews)
            {
                if (goodNews && !badNews)
                {
                    result = goodNewsString;
                }
                else if (badNews && !goodNews)
                {
                    result = badNewsString;
                }
                else if (goodNews && badNews)
                {
                    result = goodNewsString + "\n\n" + badNewsString;
                }
                result += "\n\nIf this message is unexpected, please contact support@vendor.example for assistance.";
                InsightApp.IssueInfo(result, "License Validation Notice");
            }
        }
        #endregion

        /// <summary>
        /// Display text for each zone type.
        /// </summary>
        public static Dictionary<ZoneType, string> ZoneTypeNames = new Dictionary<ZoneType, string>()
        {
            { ZoneType.FireAndGas, "Fire and Gas Mapping" },
            { ZoneType.Fire, "Fire Mapping Only" },
            { ZoneType.Gas, "Gas Mapping Only" }
        };
    }
}
