/*
 * Holds the project-wide settings for fire and gas detector mapping, shown in an Xceed property
 * grid through category, display-name and editor attributes and persisted by both binary and XML
 * serialization. Each setter stores its value and raises PropertyChanged. When the options are
 * active, a setter may also mark zones, detectors or whole fire/gas projects out of date, or
 * refresh the viewport. OnDeserialization fills fields that may be absent in older saved data,
 * while RevertToDefaults and ApplySettings assign through the property setters so the same checks
 * and side effects run. Coverage colors live both in per-level fields and in the CoverageColors
 * list at indexes 0 to 4, and every color change recolors contours, isovolumes and internal
 * volumes.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Drawing;
using Detect3D.ViewModels;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Collections.ObjectModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Insight.Maths;
using Insight.Common;
using Insight.Common.Units;
using Insight;
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Insight.UserInterface.Custom_Editors;

namespace Detect3D
{
    /// <summary>
    /// Supplies the value/label pairs for the AzimuthSystem dropdown in the property grid.
    /// </summary>
    public class AzimuthSystemItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            // A new collection is built on every call; each entry pairs the enum value stored on
            // the property with the text the user sees.
            return new ItemCollection() {
                { AzimuthSystem.CounterClockwiseFromX, "Counter-Clockwise from X" },
                { AzimuthSystem.ClockwiseFromY, "Clockwise from Y" }
            };
        }
    }

    /// <summary>
    /// Supplies the value/label pairs for both group coverage limit dropdowns, fire and gas.
    /// </summary>
    public class GroupCoverageLimitItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            // These three values are the cases GetGroupLimit maps to numbers: NoLimit to
            // int.MaxValue, One to 1 and Two to 2.
            return new ItemCollection() {
                { GroupCoverageLimit.NoLimit, "No Limit" },
                { GroupCoverageLimit.One,     "Limited to 1ooN" },
                { GroupCoverageLimit.Two,     "Limited to 2ooN" }
            };
        }
    }

    /// <summary>
    /// The NonSerialized field attribute on PropertyChanged keeps subscribed handlers out of the
    /// serialized data, so listeners must re-subscribe after a load. IDeserializationCallback makes
    /// the runtime call OnDeserialization once the whole object graph is read.
    /// </summary>
    [Serializable]
    [DisplayName("Project Options")]
    public class ProjectOptions : Insight.ProjectOptions, INotifyPropertyChanged, IDeserializationCallback
    {
        // Analysis Settings Fields
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Default watertight tolerance of 0.25 m; the getter and OnDeserialization both put this
        /// value back when the field is null.
        /// </summary>
        private LengthPoint internalVolumeThroatWidth = new LengthPoint(0.25, LengthUnit.meters);
        /// <summary>
        /// OnDeserialization treats 0 as a missing value and resets it to 1.0.
        /// </summary>
        private double exportMultiplier = 1.0;

        // Fire Settings Fields
        private FlameDetectorModel defaultFlameDetectorModel = Detect3DAppSetup.Singleton.DefaultModelDatabase.Models[0];
        /// <summary>
        /// Backing field for NumRefinements, whose setter clamps to the range 0 to 4.
        /// </summary>
        private int numRefinments = 2;
        /// <summary>
        /// Stored in degrees; Resolution converts it to radians, and the setter keeps it at 0.1 or
        /// more.
        /// </summary>
        private double resolutionInDegrees = 1.0;
        /// <summary>
        /// Mapped to a numeric cap by GetGroupLimit.
        /// </summary>
        private GroupCoverageLimit flameGroupCoverageLimit = GroupCoverageLimit.NoLimit;

        // Common fire/gas settings fields
        private AzimuthSystem azimuthSystem = AzimuthSystem.CounterClockwiseFromX;
        /// <summary>
        /// The legend shows legendMaxVisibility + 1 entries (coverage levels 0 through the
        /// maximum); the setter keeps it between 0 and 5.
        /// </summary>
        protected int legendMaxVisibility = 3;
        /// <summary>
        /// Applied to the viewport's ShowColorLegend only when the options are active.
        /// </summary>
        private bool legendVisible = false;

        /// <summary>
        /// Static defaults shared by the field initializers, GetColorDefaults and RevertToDefaults,
        /// so all three start from the same colors.
        /// </summary>
        private static Color defaultZeroVisibilityColor = Color.Black;
        private static Color defaultOneVisibilityColor = Color.Blue;
        private static Color defaultTwoVisibilityColor = Color.Red;
        private static Color defaultThreeVisibilityColor = Color.Green;
        private static Color defaultFourVisibilityColor = Color.Yellow;
        private static Color defaultUndefVisibilityColor = Color.Gray;

        // Gas settings fields
        private double cloudDiameter;
        /// <summary>
        /// Mapped to a numeric cap by GetGroupLimit for gas detector groups.
        /// </summary>
        private GroupCoverageLimit gasGroupCoverageLimit = GroupCoverageLimit.NoLimit;
        /// <summary>
        /// Backing field for CloudDiameter; the 5 m default matches the initial
        /// cloudDiameterSquared of 25, and the setter keeps the two in step.
        /// </summary>
        private LengthPoint cloudDiameterLengthPoint = new LengthPoint(5.0, LengthUnit.meters);
        /// <summary>
        /// A clearance of zero means no extra distance is required around the beam.
        /// </summary>
        private LengthPoint openPathBeamClearance = new LengthPoint(0, LengthUnit.meters);
        // speedy z fields:
        private double cloudDiameterSquared = 25.0;

        // coverage colors fields:
        private ObservableCollection<Color> coverageColors = GetColorDefaults();
        /// <summary>
        /// These per-level fields mirror CoverageColors[0] to [4]; the undefined color has no slot
        /// in that list.
        /// </summary>
        private Color zeroVisibilityColor = defaultZeroVisibilityColor;
        private Color oneVisibilityColor = defaultOneVisibilityColor;
        private Color twoVisibilityColor = defaultTwoVisibilityColor;
        private Color threeVisibilityColor = defaultThreeVisibilityColor;
        private Color fourVisibilityColor = defaultFourVisibilityColor;
        private Color undefVisibilityColor = defaultUndefVisibilityColor;

        /// <summary>
        /// Plain flag with no side effects; when OnDeserialization finds it false, it overwrites
        /// InternalColor with the default.
        /// </summary>
        private bool internalColorConfirmed = true;
        /// <summary>
        /// MediumPurple at alpha 128, half transparent; RevertToDefaults and OnDeserialization use
        /// the same value.
        /// </summary>
        private Color internalColor = Color.FromArgb(128, Color.MediumPurple);

        /// <summary>
        /// Only code inside this assembly can create instances; the field initializers supply every
        /// default, including the first model of the default model database.
        /// </summary>
        internal ProjectOptions()
        {
        }

        /// <summary>
        /// Gives the fixed text "Project" wherever the object is shown as a string.
        /// </summary>
        public override string ToString()
        {
            return "Project";
        }

        /// <summary>
        /// Runs after the object graph is read. It first syncs the legend, then lets the base class
        /// finish, then repairs fields that may be missing or zero. Repairs go through the setters
        /// where the property is used, so notifications fire.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            // The legend is synced only when this instance is the current project's settings, so
            // loading some other options object leaves the viewport alone.
            if (Project.Current != null)
            {
                if (this == Project.Current.ProjectSettings)
                {
                    // Uses the raw field rather than the setter, so no clamping or notification
                    // happens here; for example, a stored 3 gives 4 legend items.
                    Detect3D.ViewModels.AppViewModel.Viewport.NumLegendItems = legendMaxVisibility + 1;
                }
            }
            base.OnDeserialization(sender);
            // Both values are reset together because a zero resolution marks data saved before
            // these fields existed; the setters clamp and notify as usual.
            if (ResolutionInDegrees == 0)  // back-compatibility for old missing field.  No way this should be zero normally
            {
                NumRefinements = 2;
                ResolutionInDegrees = 1.0;
            }

            // Rebuilds the length from the older plain double field, read as meters.
            if (cloudDiameterLengthPoint == null)   // back-compatibility for old missing field.
            {
                cloudDiameterLengthPoint = new LengthPoint(cloudDiameter, LengthUnit.meters);
            }

            // Assigning through InternalColor also runs NotifyVisibilityColorsChanged, so loaded
            // internal volumes pick up the default color.
            if (!InternalColorConfirmed)    // don't persist this default the first time it is loaded so the compare will still happen.
                InternalColor = Color.FromArgb(128, Color.MediumPurple);

            // Fills the field directly, so no blockage retest or notification happens here.
            if (openPathBeamClearance == null)
            {
                openPathBeamClearance = new LengthPoint(0, LengthUnit.meters);
            }

            if (InternalVolumeThroatWidth == null)
            {
                InternalVolumeThroatWidth = new LengthPoint(0.25, LengthUnit.meters);
            }

            // A multiplier saved as exactly 0 also comes back as 1.0 after loading.
            if (ExportMultiplier == 0)
            {
                ExportMultiplier = 1.0;
            }
        }

        /// <summary>
        /// Restores the defaults after the base class has reset its own settings. Every assignment
        /// goes through a setter, so each color change triggers its own recolor pass, and changed
        /// analysis values mark their projects out of date.
        /// </summary>
        internal override void RevertToDefaults(object param)
        {
            base.RevertToDefaults(param);
            ZeroVisibilityColor = defaultZeroVisibilityColor;
            OneVisibilityColor = defaultOneVisibilityColor;
            TwoVisibilityColor = defaultTwoVisibilityColor;
            ThreeVisibilityColor = defaultThreeVisibilityColor;
            FourVisibilityColor = defaultFourVisibilityColor;
            UndefVisibilityColor = defaultUndefVisibilityColor;
            InternalColor = Color.FromArgb(128, Color.MediumPurple);
            DefaultFlameDetectorModel = Detect3DAppSetup.Singleton.DefaultModelDatabase.Models[0];
            // The CloudDiameter setter ignores a value equal to the current one, so reverting an
            // unchanged diameter leaves detectors and zones up to date.
            CloudDiameter = new LengthPoint(5.0);
            NumRefinements = 2;
            ResolutionInDegrees = 1.0;
            AzimuthSystem = AzimuthSystem.CounterClockwiseFromX;
            OpenPathBeamClearance = new LengthPoint(0, LengthUnit.meters);
            FlameGroupCoverageLimit = GroupCoverageLimit.NoLimit; 
            GasGroupCoverageLimit = GroupCoverageLimit.NoLimit;
            ExportMultiplier = 1.0;
        }

        /// <summary>
        /// Re-selects the first model of the default database and then raises change events for the
        /// listed names, so bound views re-read them. "UpdateSetting" is raised as a name only;
        /// this class declares no such property.
        /// </summary>
        internal override void NotifyChanged()
        {
            base.NotifyChanged();
            DefaultFlameDetectorModel = Detect3DAppSetup.Singleton.DefaultModelDatabase.Models[0];
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "DefaultFlameDetectorModel");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "UpdateSetting");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "CloudDiameter");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "AzimuthSystem");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FlameGroupCoverageLimit");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasGroupCoverageLimit");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "ExportMultiplier");
        }

        /// <summary>
        /// Raises Name and Color for each risk grade, with that grade as the sender, and then
        /// RiskGrades on the current project. It does nothing unless the options are active.
        /// </summary>
        private void NotifyRiskGradesChanged()
        {
            if (IsActive)
            {
                foreach (RiskGrade riskGrade in Project.Current.RiskGrades)
                {
                    Insight.NotifyPropertyChanged.Raise(PropertyChanged, riskGrade, "Name");
                    Insight.NotifyPropertyChanged.Raise(PropertyChanged, riskGrade, "Color");
                }
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, Project.Current, "RiskGrades");
            }
        }

        /// <summary>
        /// Connection width allowed between public volumes that are not watertight; changing it
        /// forces every zone to be fully recomputed.
        /// </summary>
        [Category("Analysis")]
        [DisplayName("Watertight Tolerance")]
        [Description("The width of the allowable connection between non-watertight public volumes.")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint InternalVolumeThroatWidth
        {
            get
            {
                // Lazily restores the 0.25 m default, so callers never receive null.
                if (internalVolumeThroatWidth == null)
                {
                    internalVolumeThroatWidth = new LengthPoint(0.25, LengthUnit.meters);
                }
                return internalVolumeThroatWidth;
            }
            set
            {
                // The value is stored only when the options are active, the current width is set,
                // the new width is not negative and it differs from the current one; otherwise the
                // old width stays.
                if (IsActive && internalVolumeThroatWidth != null && value.Value >= 0 && value.Value != internalVolumeThroatWidth.Value)
                {
                    internalVolumeThroatWidth = value;
                    if (Project.Current != null)
                    {
                        foreach (Zone zone in Project.Current.Zones)
                        {
                            // ForceFullUpdate together with IsUpToDate = false makes each zone
                            // redo its full computation rather than a partial one.
                            zone.ForceFullUpdate = true;
                            zone.IsUpToDate = false;
                        }
                    }
                }
                // Raised whether or not the value was accepted, so bindings re-read whatever width
                // is stored.
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "InternalVolumeThroatWidth");
            }
        }

        /// <summary>
        /// Stored without any range check; any double, including negatives, is accepted.
        /// </summary>
        [Category("Analysis")]
        [DisplayName("CAD Export Multiplier")]
        [Description("A multiplier the applies to the export of detectors to CAD, to help handle problems with units.")]
        public double ExportMultiplier
        {
            get
            {
                return exportMultiplier;
            }
            set
            {
                exportMultiplier = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "ExportMultiplier");
            }
        }

        /// <summary>
        /// Hidden from the grid by Browsable(false); NotifyChanged, RevertToDefaults and
        /// ApplySettings all reset it to the first database model.
        /// </summary>
        [Category("Fire Mapping Analysis")]
        [DisplayName("Default Flame Detector Model")]
        [Description("The flame detector model that is selected by default when adding a new flame detector.")]
        [Browsable(false)]
        public FlameDetectorModel DefaultFlameDetectorModel
        {
            get
            {
                return defaultFlameDetectorModel;
            }
            set
            {
                defaultFlameDetectorModel = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "DefaultFlameDetectorModel");
            }
        }

        /// <summary>
        /// Hidden from the grid; the setter clamps to 0 to 4.
        /// </summary>
        [Category("Fire Mapping Analysis")]
        [DisplayName("Default Refinements")]
        [Description("The default number of refinements for the flame detector ray casting analysis.")]
        [Browsable(false)]
        public int NumRefinements
        {
            get
            {
                return numRefinments;
            }
            set
            {
                // Clamp example: 7 becomes 4, -1 becomes 0, and 2 stays 2.
                numRefinments = Math.Max(Math.Min(value, 4), 0);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "NumRefinements");
            }
        }

        [Category("Fire Mapping Analysis")]
        [DisplayName("Default Resolution, degrees")]
        [Description("The default resolution of the rays for the flame detector ray casting analysis, in degrees.")]
        [Browsable(false)]
        public double ResolutionInDegrees
        {
            get
            {
                return resolutionInDegrees;
            }
            set
            {
                // Floor example: 0 becomes 0.1, so only data that skipped this setter can hold the
                // zero that OnDeserialization checks for.
                resolutionInDegrees = Math.Max(value, .1);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "ResolutionInDegrees");
            }
        }

        /// <summary>
        /// Caps the coverage a flame detector group can reach; a real change invalidates the whole
        /// fire project.
        /// </summary>
        [Category("Fire Mapping Analysis")]
        [DisplayName("Group Coverage Limit")]
        [Description("Limits the coverage that can be achieved by a flame detector group.")]
        public GroupCoverageLimit FlameGroupCoverageLimit
        {
            get 
            { 
                return flameGroupCoverageLimit; 
            }
            set
            {
                // The comparison is made before the assignment because the fire project is marked
                // out of date only when the value actually changed while active; the notification
                // is raised in every case.
                bool limitChanged = value != flameGroupCoverageLimit;
                flameGroupCoverageLimit = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FlameGroupCoverageLimit");
                if (limitChanged && IsActive)
                {
                    Project.Current.FireProject.IsUpToDate = false;
                }
            }
        }

        /// <summary>
        /// Chooses how azimuth angles are measured; a real change while active rebuilds the compass
        /// displays of the detectors.
        /// </summary>
        [Category("Fire Mapping Analysis")]
        [DisplayName("Azimuth System")]
        [Description("The direction and starting point of the azimuth angle coordinate system.")]
        public AzimuthSystem AzimuthSystem 
        {
            get
            {
                return azimuthSystem;
            }
            set
            {
                // Captured before the assignment so HandleChangeToAzimuthSystem runs only on a
                // real change.
                bool changed = value != azimuthSystem;
                azimuthSystem = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "AzimuthSystem");
                if (changed && IsActive)
                {
                    HandleChangeToAzimuthSystem();
                }
            }
        }

        /// <summary>
        /// The ray resolution in radians for use in computation; for example, 1 degree gives about
        /// 0.01745.
        /// </summary>
        [Browsable(false)]
        public double Resolution
        {
            get
            {
                return ResolutionInDegrees.deg2rad();
            }
        }

        /// <summary>
        /// Controls whether the color legend appears; the viewport is updated only when these
        /// options are active.
        /// </summary>
        [Category("Legend")]
        [DisplayName("Visible")]
        [Description("Automatically makes the legend visible whenever contours or isosurface are present.")]
        public bool LegendVisible
        {
            get
            {
                return legendVisible;
            }
            set
            {
                legendVisible = value;
                if (IsActive)
                {
                    // Pushes the flag to the viewport and repaints; when inactive, only the stored
                    // value and the notification change.
                    AppViewModel.Viewport.ShowColorLegend = legendVisible;
                    Insight.ViewModels.AppViewModel.InvalidateViewport();
                }
                NotifyPropertyChanged("LegendVisible");
            }
        }

        /// <summary>
        /// Sets how many coverage levels the legend lists; the stored value is clamped to the range
        /// 0 to 5.
        /// </summary>
        [Category("Legend")]
        [DisplayName("Max Coverage")]
        [Description("Sets the maximum coverage of shown in the legend (capped at 5).")]
        public int LegendMaxVisibility
        {
            get
            {
                return legendMaxVisibility;
            }
            set
            {
                // Clamp example: 8 becomes 5 and -2 becomes 0; a stored 5 gives the viewport 6
                // legend items.
                legendMaxVisibility = Math.Min(value, 5);
                legendMaxVisibility = Math.Max(legendMaxVisibility, 0);
                if (IsActive)
                {
                    AppViewModel.Viewport.NumLegendItems = legendMaxVisibility + 1;
                    Insight.ViewModels.AppViewModel.InvalidateViewport();
                }
                NotifyPropertyChanged("LegendMaxVisibility");
            }
        }

        /// <summary>
        /// Diameter of the gas cloud used by gas mapping; changing it invalidates every point,
        /// open-path and gas-zone result.
        /// </summary>
        [Category("Gas Mapping Analysis")]
        [DisplayName("Cloud Size")]
        [Description("The diameter of the LEL gas cloud.")]
        [Browsable(false)]
        public LengthPoint CloudDiameter
        {
            get
            {
                return cloudDiameterLengthPoint;
            }
            set
            {
                // A negative or unchanged diameter returns at once, with no notification and no
                // invalidation.
                if (value.Value < 0 || value.Value == CloudDiameter.Value)
                    return;

                cloudDiameterLengthPoint = value;
                // Caches the square of the numeric Value for CloudDiameterSquared; for example, 5
                // gives 25.
                cloudDiameterSquared = Utilities.IntegerPower(cloudDiameterLengthPoint.Value, 2);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "CloudDiameter");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "CloudDiameterSquared");
                if (IsActive)
                {
                    // Marks every point and open-path detector and every gas zone as out of date
                    // so they are recomputed with the new cloud size.
                    foreach (Detector detector in Project.Current.GasProject.PointAndOpenPathDetectors)
                        detector.IsUpToDate = false;
                    foreach (GasZone zone in Project.Current.GasProject.GasZones)
                        zone.IsUpToDate = false;
                }
            }
        }

        /// <summary>
        /// Caps the coverage a gas detector group can reach; a real change invalidates the whole
        /// gas project.
        /// </summary>
        [Category("Gas Mapping Analysis")]
        [DisplayName("Group Coverage Limit")]
        [Description("Limits the coverage that can be achieved by a gas detector group.")]
        public GroupCoverageLimit GasGroupCoverageLimit
        {
            get
            {
                return gasGroupCoverageLimit;
            }
            set
            {
                // Captured before the assignment so the gas project is invalidated only on a real
                // change while active.
                bool limitChanged = value != gasGroupCoverageLimit;
                gasGroupCoverageLimit = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasGroupCoverageLimit");
                if (limitChanged && IsActive)
                {
                    Project.Current.GasProject.IsUpToDate = false;
                }
            }
        }

        /// <summary>
        /// Minimum free distance between an open-path beam and the geometry.
        /// </summary>
        [Category("Gas Mapping Analysis")]
        [DisplayName("Open-Path Beam Clearance Radius")]
        [Description("The minimum clear distance between geometry and the beam of an open-path gas detector.")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint OpenPathBeamClearance
        {
            get
            {
                return openPathBeamClearance;
            }
            set
            {
                // A null, negative or unchanged value is ignored completely, with no notification.
                if (value != null && value.Value >= 0 && value.Value != openPathBeamClearance.Value)
                {
                    // Blockages are retested only when the clearance grows: going from 0.2 to 0.5
                    // triggers TestAllBeamBlockages, but going from 0.5 to 0.2 does not.
                    bool increased = value.Value > openPathBeamClearance.Value;
                    openPathBeamClearance = value;
                    Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "OpenPathBeamClearance");
                    if (IsActive && increased && Project.Current != null)
                    {
                        LineGasDetector.TestAllBeamBlockages();
                    }
                }
            }
        }

        /// <summary>
        /// Read-only cached square of the cloud diameter, updated only by the CloudDiameter setter.
        /// </summary>
        [Browsable(false)]
        internal double CloudDiameterSquared
        {
            get { return cloudDiameterSquared; }
        }

        /// <summary>
        /// Excluded from XML; the colors are saved through the per-level properties instead. The
        /// setter copies indexes 0 to 4 into the fields, so the assigned list needs at least five
        /// entries, or the indexing throws ArgumentOutOfRangeException.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public ObservableCollection<Color> CoverageColors
        {
            get
            {
                return coverageColors;
            }
            set
            {
                coverageColors = value;
                zeroVisibilityColor = coverageColors[0];
                oneVisibilityColor = coverageColors[1];
                twoVisibilityColor = coverageColors[2];
                threeVisibilityColor = coverageColors[3];
                fourVisibilityColor = coverageColors[4];
                // "VisibilityColors" is raised as a name only; this class declares no such
                // property.
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "VisibilityColors");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "ZeroVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "OneVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "TwoVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "ThreeVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FourVisibilityColor");
                NotifyVisibilityColorsChanged();
            }
        }

        /// <summary>
        /// Excluded from XML.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool InternalColorConfirmed
        {
            get
            {
                return internalColorConfirmed;
            }
            set
            {
                internalColorConfirmed = value;
            }
        }

        /// <summary>
        /// Color used to paint the internal isovolumes of zones that show their internal volume.
        /// </summary>
        [Category("Coverage Colors")]
        [DisplayName("Internal Volume")]
        [Description("The color denoting equipment / internal volume.")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color InternalColor
        {
            get
            {
                return internalColor;
            }
            set
            {
                internalColor = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "InternalColor");
                NotifyVisibilityColorsChanged();
            }
        }

        /// <summary>
        /// Number of entries in CoverageColors, five by default; the undefined color is not
        /// counted.
        /// </summary>
        [Browsable(false)]
        internal int NumDefinedColors
        {
            get
            {
                return CoverageColors.Count();
            }
        }

        /// <summary>
        /// Each per-level setter updates its field and the matching CoverageColors slot together,
        /// so the two stay consistent, then recolors everything.
        /// </summary>
        [Category("Coverage Colors")]
        [DisplayName("0 Coverage (0ooN)")]
        [Description("The color denoting coverage to zero detectors.")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color ZeroVisibilityColor
        {
            get
            {
                return zeroVisibilityColor;
            }
            set
            {
                zeroVisibilityColor = value;
                // Replacing a slot in the ObservableCollection raises its CollectionChanged event,
                // so anything bound to the list sees the change as well.
                CoverageColors[0] = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "ZeroVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "VisibilityColors");
                NotifyVisibilityColorsChanged();
            }
        }

        /// <summary>
        /// Same pattern as ZeroVisibilityColor, for list slot 1.
        /// </summary>
        [Category("Coverage Colors")]
        [DisplayName("1 Coverage (1ooN)")]
        [Description("The color denoting coverage to one detectors.")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color OneVisibilityColor
        {
            get
            {
                return oneVisibilityColor;
            }
            set
            {
                oneVisibilityColor = value;
                CoverageColors[1] = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "OneVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "VisibilityColors");
                NotifyVisibilityColorsChanged();
            }
        }

        /// <summary>
        /// Same pattern, for list slot 2.
        /// </summary>
        [Category("Coverage Colors")]
        [DisplayName("2 Coverage (2ooN)")]
        [Description("The color denoting coverage to two detectors.")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color TwoVisibilityColor
        {
            get
            {
                return twoVisibilityColor;
            }
            set
            {
                twoVisibilityColor = value;
                CoverageColors[2] = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "TwoVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "VisibilityColors");
                NotifyVisibilityColorsChanged();
            }
        }

        /// <summary>
        /// Same pattern, for list slot 3.
        /// </summary>
        [Category("Coverage Colors")]
        [DisplayName("3 Coverage (3ooN)")]
        [Description("The color denoting coverage to three detectors.")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color ThreeVisibilityColor
        {
            get
            {
                return threeVisibilityColor;
            }
            set
            {
                threeVisibilityColor = value;
                CoverageColors[3] = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "ThreeVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "VisibilityColors");
                NotifyVisibilityColorsChanged();
            }
        }

        /// <summary>
        /// Same pattern, for list slot 4.
        /// </summary>
        [Category("Coverage Colors")]
        [DisplayName("4 Coverage (4ooN)")]
        [Description("The color denoting coverage to four detectors.")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color FourVisibilityColor
        {
            get
            {
                return fourVisibilityColor;
            }
            set
            {
                fourVisibilityColor = value;
                CoverageColors[4] = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FourVisibilityColor");
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "VisibilityColors");
                NotifyVisibilityColorsChanged();
            }
        }

        /// <summary>
        /// Unlike the numbered levels, this color is held only in its field, not in CoverageColors.
        /// </summary>
        [Category("Coverage Colors")]
        [DisplayName("Undefined Coverage")]
        [Description("The color denoting coverage to five or more detectors.")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color UndefVisibilityColor
        {
            get
            {
                return undefVisibilityColor;
            }
            set
            {
                undefVisibilityColor = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "UndefVisibilityColor");
                NotifyVisibilityColorsChanged();
            }
        }

        /// <summary>
        /// Builds a new list on each call, so every instance gets its own CoverageColors; its five
        /// entries correspond to coverage levels 0 to 4.
        /// </summary>
        private static ObservableCollection<Color> GetColorDefaults()
        {
            return new ObservableCollection<Color>()
            {
                defaultZeroVisibilityColor,
                defaultOneVisibilityColor,
                defaultTwoVisibilityColor,
                defaultThreeVisibilityColor,
                defaultFourVisibilityColor
            };
        }

        /// <summary>
        /// Does nothing when no project is open. Otherwise it recolors every contour and isovolume,
        /// repaints the internal isovolumes of zones that show them, and then refreshes the
        /// viewport.
        /// </summary>
        internal void NotifyVisibilityColorsChanged()
        {
            if (Project.Current != null)
            {
                foreach(Contour c in Project.Current.AllContours)
                    c.ReColor();

                foreach(Isovolume i in Project.Current.AllIsovolumes)
                    i.ReColor();

                foreach (Zone zone in Project.Current.AllZones.Where(z => z.ShowInternal))
                {
                    // Zones without an internal isovolume are skipped; every element of the rest
                    // gets the current InternalColor.
                    if (zone.InternalIsovolume != null)
                        for (int ii = 0; ii < zone.InternalIsovolume.Count(); ii++)
                            zone.InternalIsovolume[ii].Color = InternalColor;
                }
                
                // The refresh is routed through InsightApp.InUIThread, so the viewport
                // invalidation runs on the UI thread.
                InsightApp.InUIThread(() => { Insight.ViewModels.AppViewModel.InvalidateViewport(); });
            }
        }

        /// <summary>
        /// Needs Project.Current to be set; the AzimuthSystem setter calls it only on a real change
        /// while active. It resyncs and regenerates the compass entities of every flame and
        /// acoustic leak detector before raising the app-level change event.
        /// </summary>
        internal void HandleChangeToAzimuthSystem()
        {
            foreach (FlameDetector flameDetector in Project.Current.FireProject.FlameDetectors)
            {
                flameDetector.CheckDisplayAzimuthSync();
                flameDetector.RegenAzimuthCompassEntities();
            }
            foreach (AcousticLeakDetector gasDetector in Project.Current.GasProject.AcousticDetectors)
            {
                gasDetector.CheckDisplayAzimuthSync();
                gasDetector.RegenAzimuthCompassEntities();
            }
            // Passes null for both sender and arguments.
            AppViewModel.Current.FireAzimuthSystemChanged(null, null);
        }

        /// <summary>
        /// Turns a limit choice into a maximum count: One gives 1, Two gives 2, and NoLimit or any
        /// other value gives int.MaxValue, so the cap is never reached.
        /// </summary>
        internal int GetGroupLimit(GroupCoverageLimit groupLimitType)
        {
            int groupLimit = int.MaxValue;
            if (groupLimitType == GroupCoverageLimit.One)
            {
                groupLimit = 1;
            }
            else if (groupLimitType == GroupCoverageLimit.Two)
            {
                groupLimit = 2;
            }
            return groupLimit;
        }

        /// <summary>
        /// Copies settings from another options object of this type; the cast throws
        /// InvalidCastException for any other type. All values go through the setters, so their
        /// guards apply: an unchanged cloud diameter or a negative clearance is skipped. The
        /// default flame model comes from the database, not from the source settings.
        /// </summary>
        internal override void ApplySettings(Insight.ProjectOptions settings)
        {
            base.ApplySettings(settings);
            ZeroVisibilityColor = ((ProjectOptions)settings).ZeroVisibilityColor;
            OneVisibilityColor = ((ProjectOptions)settings).OneVisibilityColor;
            TwoVisibilityColor = ((ProjectOptions)settings).TwoVisibilityColor;
            ThreeVisibilityColor = ((ProjectOptions)settings).ThreeVisibilityColor;
            FourVisibilityColor = ((ProjectOptions)settings).FourVisibilityColor;
            UndefVisibilityColor = ((ProjectOptions)settings).UndefVisibilityColor;
            InternalColor = ((ProjectOptions)settings).InternalColor;
            DefaultFlameDetectorModel = Detect3DAppSetup.Singleton.DefaultModelDatabase.Models[0];
            CloudDiameter = ((ProjectOptions)settings).CloudDiameter;
            NumRefinements = ((ProjectOptions)settings).NumRefinements;
            ResolutionInDegrees = ((ProjectOptions)settings).ResolutionInDegrees;
            AzimuthSystem = ((ProjectOptions)settings).AzimuthSystem;
            OpenPathBeamClearance = ((ProjectOptions)settings).OpenPathBeamClearance;
            FlameGroupCoverageLimit = ((ProjectOptions)settings).FlameGroupCoverageLimit;
            GasGroupCoverageLimit = ((ProjectOptions)settings).GasGroupCoverageLimit;
            ExportMultiplier = ((ProjectOptions)settings).ExportMultiplier;

            // One last repaint after all the values are applied.
            Insight.ViewModels.AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Raises the event with this object as sender; the legend setters use it for their
        /// notifications.
        /// </summary>
        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
    }
}
