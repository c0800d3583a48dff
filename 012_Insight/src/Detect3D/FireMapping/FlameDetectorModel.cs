/*
 * Holds one flame detector model: its identity, manufacturer metadata, range and field-of-view
 * geometry, and favorite status. Setters raise change notifications, and the string indexer
 * supplies per-property validation messages. The FOV methods turn the stored angles into a
 * detection range for any direction. For rotated fields they use an elliptical boundary between
 * full-range and edge-range angles, then blend across that band. MaxRange is kept in standard
 * units alongside DisplayMaxRange and DisplayUnit, and LimiterRayAzimuth is a cached value that
 * must be recomputed whenever the limiter angles change. Other members tie the model to the
 * manufacturer database and the current project: favorites, preview windows, replacing all
 * detectors' models, and resolving a model to its combined-database instance.
 */
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Export;
using Insight.Maths;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Detect3D.UserInterface;
using Geom = devDept.Geometry;
using Eye = devDept.Eyeshot.Entities;
using System.Runtime.Serialization;

namespace Detect3D.FireMapping
{
    /// <summary>
    /// Binary-serializable, but the PropertyChanged event and isvalid are excluded, so
    /// OnDeserialization has to rebuild the derived state.
    /// </summary>
    [Serializable]
    public class FlameDetectorModel : IViewModel, INotifyPropertyChanged, IDataErrorInfo, IDeserializationCallback
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, and none of the copying constructors copy ID, so a
        /// copy never matches its source by ID.
        /// </summary>
        Guid id = Guid.NewGuid();

        public Guid ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Manufacturer
        {
            get { return manufacturer; }
            set
            {
                manufacturer = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Manufacturer");
            }
        } string manufacturer;
        public string Model
        {
            get { return model; }
            set
            {
                model = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Model");
            }
        } string model;
        public string FireSize { get; set; }
        public string FuelType { get; set; }
        /// <summary>
        /// Simple concatenation, so missing parts yield strings such as " " or "Large ".
        /// </summary>
        public string Fire { get { return FireSize + " " + FuelType; } }
        public string Type { get; set; }
        public string Sensitvity { get; set; }

        /// <summary>
        /// Any assignment marks the favorite status as confirmed. The combined database is
        /// refreshed only when the model becomes a favorite outside startup mode with a loaded fire
        /// project. Favorites are saved only when the manufacturer database's Models contains this
        /// instance.
        /// </summary>
        public bool IsFavorite
        {
            get { return isFavorite; }
            set
            {
                isFavorite = value;
                FavortiteStatusConfirmed = true;

                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsFavorite");
                if (!Detect3DAppSetup.Singleton.InStartupMode && IsFavorite && Detect3D.Project.Current != null && Detect3D.Project.Current.FireProject != null)
                {
                    Detect3D.Project.Current.FireProject.RefreshCombinedModelDatabase();
                }
                if (Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.Contains(this))
                {
                    FlameDetectorModelDatabase.SaveManufacturerFavorites();
                }
            }
        } bool isFavorite;

        [Browsable(false), XmlIgnore]
        internal bool IsSelectedInSession
        {
            get { return isSelectedInSession;  }
            set
            {
                isSelectedInSession = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsSelectedInSession");
            }
        } bool isSelectedInSession;

        /// <summary>
        /// Set to true by every IsFavorite assignment; SetFavoriteWithoutConfirmation is the only
        /// shown way to change the favorite flag without touching it.
        /// </summary>
        public bool FavortiteStatusConfirmed { get; set; }

        private void ToggleFavoriteStatus(object obj)
        {
            IsFavorite = !IsFavorite;
        }

        /// <summary>
        /// Writes the backing field directly. It raises no notification, leaves
        /// FavortiteStatusConfirmed unchanged, and neither refreshes nor saves the databases.
        /// </summary>
        internal void SetFavoriteWithoutConfirmation(bool status = true)
        {
            isFavorite = status;
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Description");
            }
        } string description;
        public string Name { get { return Manufacturer + ", " + Model; } }
        public int Version { get; set; }
        /// <summary>
        /// Both lists match properties by their string names, so renaming a listed property also
        /// requires changing the string here.
        /// </summary>
        List<string> alwaysExcluded = new List<string>() { "Item", "Error", "IsValid", "FullSerialization", "Name", "MaxRange", "DisplayMaxRangeWithUnit", "MaxElevationAngle", "MinElevationAngle", "UpAngleInDegrees", "DownAngleInDegrees", "HorizAngleInDegrees", "UpFullAngleInDegrees", "DownFullAngleInDegrees", "HorizFullAngleInDegrees", "LimiterElevationAngleInDegrees", "LimiterAzimuthAngleInDegrees", "LimiterRayAzimuth" };
        List<string> excludedIfNotFull = new List<string>() { "FireSize", "FuelType", "Status", "Type", "Sensitvity", "ManufacturerNotes", "InsightNotes", "ApprovalNotes", "ApprovalAgency" };

        /// <summary>
        /// Range in the standard length unit, which every FOV calculation reads. It is hidden from
        /// the property grid and XML; the public pair DisplayMaxRange and DisplayUnit carries the
        /// value there.
        /// </summary>
        [Browsable(false), XmlIgnore]
        internal double MaxRange
        {
            get { return maxRange; }
            set
            {
                maxRange = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "MaxRange");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DisplayMaxRange");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DisplayMaxRangeWithUnit");
            }
        } double maxRange;
        /// <summary>
        /// Setting this converts the entered number from DisplayUnit into standard units and stores
        /// it in maxRange.
        /// </summary>
        public double DisplayMaxRange
        {
            get { return displayMaxRange; }
            set
            {
                displayMaxRange = value;
                maxRange = Units.ConvertToStandard(value, DisplayUnit);
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DisplayMaxRange");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DisplayMaxRangeWithUnit");
            }
        }
        double displayMaxRange;
        /// <summary>
        /// Formats the display value with the label that Units.UnitTypes holds for the current
        /// unit, e.g. "30 [label]".
        /// </summary>
        public string DisplayMaxRangeWithUnit { get { return DisplayMaxRange.ToString() + " [" + Units.UnitTypes[DisplayUnit] + "]"; } }
        /// <summary>
        /// Changing the unit keeps the displayed number and reinterprets it. For example, 30 shown
        /// in metres becomes 30 in feet, and maxRange is recomputed from that. Because both setters
        /// derive maxRange from the pair, the order in which they are assigned does not affect the
        /// final maxRange.
        /// </summary>
        [DisplayName("Unit")]
        public LengthUnit DisplayUnit
        {
            get { return displayUnit; }
            set
            {
                displayUnit = value;
                maxRange = Units.ConvertToStandard(DisplayMaxRange, value);
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DisplayUnit");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DisplayMaxRangeWithUnit");
            }
        } LengthUnit displayUnit;
        /// <summary>
        /// A fraction between 0 and 1 giving the share of MaxRange that remains at and beyond the
        /// zero-percent (outer) angle.
        /// </summary>
        public double EdgeEfficiency
        {
            get { return edgeEfficiency; }
            set
            {
                edgeEfficiency = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "EdgeEfficiency");
            }
        }
        double edgeEfficiency;
        /// <summary>
        /// All angles are in radians even though the validation messages speak of degrees.
        /// Up/Down/Horiz are the outer (zero-percent) limits, and the ...Full angles bound the
        /// region where the full MaxRange applies.
        /// </summary>
        public double UpAngle
        {
            get { return upAngle; }
            set
            {
                upAngle = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "UpAngle");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "UpAngleInDegrees");
            }
        } double upAngle;
        public double DownAngle
        {
            get { return downAngle; }
            set
            {
                downAngle = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DownAngle");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DownAngleInDegrees");
            }
        } double downAngle;
        public double HorizAngle
        {
            get { return horizAngle; }
            set
            {
                horizAngle = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "HorizAngle");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "HorizAngleInDegrees");
            }
        } double horizAngle;
        public double UpFullAngle
        {
            get { return upFullAngle; }
            set
            {
                upFullAngle = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "UpFullAngle");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "UpFullAngleInDegrees");
            }
        } double upFullAngle;
        public double DownFullAngle
        {
            get { return downFullAngle; }
            set
            {
                downFullAngle = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DownFullAngle");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "DownFullAngleInDegrees");
            }
        } double downFullAngle;
        public double HorizFullAngle
        {
            get { return horizFullAngle; }
            set
            {
                horizFullAngle = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "HorizFullAngle");
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "HorizFullAngleInDegrees");
            }
        } double horizFullAngle;

        /// <summary>
        /// Largest and smallest of the three outer angles.
        /// </summary>
        internal double MaxElevationAngle { get { return Utilities.Max3(UpAngle, DownAngle, HorizAngle); } }
        internal double MinElevationAngle { get { return Utilities.Min3(UpAngle, DownAngle, HorizAngle); } }

        /// <summary>
        /// Reports false for a swept FOV whatever was stored. A true flag set on a swept model
        /// therefore takes effect again once HorizAngle makes the FOV rotated.
        /// </summary>
        public bool UsesLimiter
        {
            get { return FOVType == FOVType.Rotated && usesLimiter; }
            set
            {
                usesLimiter = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "UsesLimiter");
            }
        } bool usesLimiter;
        /// <summary>
        /// Both limiter angle setters recompute the cached LimiterRayAzimuth before notifying, so
        /// anything bound to it sees the new value.
        /// </summary>
        public double LimiterElevationAngle
        {
            get { return limiterElevationAngle; }
            set
            {
                limiterElevationAngle = value;
                CalcLimiterRayAzimuth();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LimiterElevationAngle");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LimiterRayAzimuth");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LimiterElevationAngleInDegrees");
            }
        }
        double limiterElevationAngle;
        public double LimiterAzimuthAngle
        {
            get { return limiterAzimuthAngle; }
            set
            {
                limiterAzimuthAngle = value;
                CalcLimiterRayAzimuth();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LimiterAzimuthAngle");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LimiterRayAzimuth");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LimiterAzimuthAngleInDegrees");
            }
        }
        double limiterAzimuthAngle;
        /// <summary>
        /// Azimuth half-width of the limiter, computed as atan2(tan(azimuth), sin(elevation)). For
        /// example, azimuth 45° and elevation 45° give atan2(1, 0.707) ≈ 54.7°. An elevation of 0
        /// gives π/2, and an azimuth of 0 gives 0.
        /// </summary>
        internal void CalcLimiterRayAzimuth()
        {
            limiterRayAzimuth = Math.Atan2(Math.Tan(LimiterAzimuthAngle), Math.Sin(LimiterElevationAngle));
        }
        internal double LimiterRayAzimuth { get { return limiterRayAzimuth; } }
        double limiterRayAzimuth;
        /// <summary>
        /// Selects the interpolation CalcFOVRadius uses between the full and zero-percent angles:
        /// Bezier, Blend, or the straight-chord formula for any other value.
        /// </summary>
        public EdgeBlendingType EdgeBlending
        {
            get { return edgeBlending; }
            set
            {
                edgeBlending = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "EdgeBlending");
            }
        } EdgeBlendingType edgeBlending;

        public string ManufacturerNotes { get; set; }
        public string InsightNotes { get; set; }
        public string ApprovalNotes { get; set; }
        public string ApprovalAgency { get; set; }

        /// <summary>
        /// Only FuelType is checked; FireSize may still be empty.
        /// </summary>
        public bool HasFireData
        {
            get { return !string.IsNullOrWhiteSpace(FuelType); }
        }

        /// <summary>
        /// Truncates HorizAngle in degrees to an int, so 180.9° counts as Swept while 179.99°
        /// counts as Rotated. Any other horizontal angle counts as Rotated.
        /// </summary>
        public FOVType FOVType
        {
            get
            {
                if ((int)Utilities.rad2deg(HorizAngle) != 180) return FOVType.Rotated; else return FOVType.Swept;
            }
        }

        /// <summary>
        /// Matches by ID only, so copies made with the copying constructors are never reported as
        /// in the database.
        /// </summary>
        public bool IsInManufacturersDatabase
        {
            get
            {
                var database = Detect3DAppSetup.Singleton.ManufacturerDatabase;
                return database != null && database.Models != null && database.Models.Count > 0 && database.Models.Any(m => m.ID == ID);
            }
        }

        /// <summary>
        /// Leaves every value at its default and does not run Validation.Validate.
        /// </summary>
        public FlameDetectorModel() { }
        /// <summary>
        /// Copies the geometry, unit, blending, limiter settings and version. It does not copy ID,
        /// favorite status, fire data, Type, Sensitvity or any notes.
        /// </summary>
        internal FlameDetectorModel(string manufacturer, string model, string description, FlameDetectorModel another) :
            this(manufacturer, model, description, another.MaxRange, another.EdgeEfficiency, another.UpAngle, another.DownAngle,
                 another.HorizAngle, another.UpFullAngle, another.DownFullAngle, another.HorizFullAngle, another.Version,
                 another.DisplayUnit, another.EdgeBlending, another.UsesLimiter, another.LimiterAzimuthAngle, another.LimiterElevationAngle)
        { }
        internal FlameDetectorModel(FlameDetectorModel another) :
            this(another.Manufacturer, another.Model, another.Description, another)
        { }
        /// <summary>
        /// DisplayUnit is set before DisplayMaxRange so that the standard-unit maxRange argument
        /// converts to the display value and back with the same unit. Validation runs last because
        /// several rules compare one angle with another.
        /// </summary>
        internal FlameDetectorModel(string manufacturer, string model, string description, double maxRange, double edgeEfficiency,
            double upAngle, double downAngle, double horizAngle, double upFullAngle, double downFullAngle, double horizFullAngle,
            int version, LengthUnit displayUnitIn, EdgeBlendingType blendingType, bool usesLimiter, double limiterAz, double limiterEl)
        {
            Manufacturer = manufacturer;
            Model = model;
            Description = description;
            DisplayUnit = displayUnitIn;
            DisplayMaxRange = Units.ConvertFromStandard(maxRange, DisplayUnit);
            EdgeEfficiency = edgeEfficiency;
            UpAngle = upAngle;
            DownAngle = downAngle;
            HorizAngle = horizAngle;
            UpFullAngle = upFullAngle;
            DownFullAngle = downFullAngle;
            HorizFullAngle = horizFullAngle;
            Version = version;
            EdgeBlending = blendingType;
            UsesLimiter = usesLimiter;
            LimiterAzimuthAngle = limiterAz;
            LimiterElevationAngle = limiterEl;
            Validation.Validate(this);
        }
        /// <summary>
        /// The fire and type fields are assigned after Validation.Validate has already run; the
        /// indexer has no rules for them.
        /// </summary>
        internal FlameDetectorModel(string manufacturer, string model, string description, double maxRange, double edgeEfficiency,
        double upAngle, double downAngle, double horizAngle, double upFullAngle, double downFullAngle, double horizFullAngle,
        int version, LengthUnit displayUnitIn, EdgeBlendingType blendingType, bool usesLimiter, double limiterAz, double limiterEl,
        string type, string fireSize, string fuelType, string sensitivity) :
                        this(manufacturer, model, description, maxRange, edgeEfficiency, upAngle, downAngle, horizAngle, upFullAngle,
                        downFullAngle, horizFullAngle, version, displayUnitIn, blendingType, usesLimiter, limiterAz, limiterEl)
        {
            Type = type;
            FireSize = fireSize;
            FuelType = fuelType;
            Sensitvity = sensitivity;
        }

        #region Validation

        /// <summary>
        /// Always null; all messages come from the per-property indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }
        /// <summary>
        /// Returns a message for an invalid property, or null for a valid or unlisted name. The
        /// angle checks compare radians against π/2 or π. The full angles must lie between 0 and
        /// their matching outer angle. The limiter rules apply only while UsesLimiter is true,
        /// which already requires a rotated FOV.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "MaxRange":
                        if (MaxRange <= 0) return "Max. Range must be greater than 0.";
                        break;
                    case "EdgeEfficiency":
                        if (EdgeEfficiency < 0 || EdgeEfficiency > 1)
                            return "Edge efficiency must be between 0% and 100%";
                        break;
                    case "UpAngle":
                        if (double.IsNaN(UpAngle) || UpAngle < 0 || UpAngle > Math.PI / 2) return "Up Angle must be between 0 and 90";
                        break;
                    case "DownAngle":
                        if (DownAngle < 0 || DownAngle > Math.PI / 2) return "Down Angle must be between 0 and 90";
                        break;
                    case "HorizAngle":
                        // The allowed range depends on FOVType, which itself comes from
                        // HorizAngle. A value of 120° counts as Rotated and is rejected (limit
                        // 90°), while 180° counts as Swept and passes (limit 180°).
                        if (FOVType == FOVType.Rotated)
                        {
                            if (HorizAngle < 0 || HorizAngle > Math.PI / 2) return "Horiz Angle must be between 0 and 90";
                        }
                        else
                        {
                            if (HorizAngle < 0 || HorizAngle > Math.PI) return "Horiz Angle must be between 0 and 180";
                        }
                        break;
                    case "UpFullAngle":
                        if (UpFullAngle < 0 || UpFullAngle > UpAngle) return "Up Full Angle must be greater than 0 and not exceed the Up Angle";
                        break;
                    case "DownFullAngle":
                        if (DownFullAngle < 0 || DownFullAngle > DownAngle) return "Down Full Angle must be greater than 0 and not exceed the Down Angle";
                        break;
                    case "HorizFullAngle":
                        if (HorizFullAngle < 0 || HorizFullAngle > HorizAngle) return "Horiz Full Angle must be greater than 0 and not exceed the Horiz Angle";
                        break;
                    case "LimiterElevationAngle":
                        if (UsesLimiter)
                        {
                            // The check against UpAngle comes first, so its message takes priority
                            // over the general 0–90 range message.
                            if (LimiterElevationAngle > UpAngle) return "Limiter elevation angle must be less than the Up Angle";
                            if (LimiterElevationAngle < 0 || LimiterElevationAngle > Math.PI / 2) return "Limiter elevation angle Angle must be between 0 and 90";
                        }
                        break;
                    case "LimiterAzimuthAngle":
                        if (UsesLimiter)
                        {
                            if (LimiterAzimuthAngle > HorizAngle) return "Limiter azimuth angle must be less than the Horiz Angle";
                            if (LimiterAzimuthAngle < 0 || LimiterAzimuthAngle > Math.PI / 2) return "Limiter azimuth angle Angle must be between 0 and 90";
                        }
                        break;
                }
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Refuses to preview an invalid model. It then looks among the main window's owned windows
        /// for a 2D viewer whose Model equals this one, refreshes that viewer, and stops at the
        /// first match; only when none is found does it construct a new viewer for this model.
        /// </summary>
        internal void Preview()
        {
            if (!IsValid) 
            { 
                InsightApp.IssueError("The flame detector model is not valid.\n\nPlease correct the errors to preview the model.", "Model Invalid");
                return;
            }
            bool foundExisting = false;
            foreach (Window win in Application.Current.MainWindow.OwnedWindows)
            {
                if (win is FlameDetectorModelViewer2D && (win as FlameDetectorModelViewer2D).Model.Equals(this))
                {
                    (win as FlameDetectorModelViewer2D).RefreshAll();
                    foundExisting = true;
                    break;
                }
            }
            if (!foundExisting)
            {
                FlameDetectorModelViewer2D modelViewer = new FlameDetectorModelViewer2D(this);
            }
        }

        /// <summary>
        /// The unused parameter lets the method serve as a DelegateCommand action.
        /// </summary>
        internal void SerializeXML(object obj = null)
        {
            Export.XmlSerialize(this);
        }

        #region Event Handlers

        /// <summary>
        /// The event's backing field is excluded from serialization so that subscribers are not
        /// serialized with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        /// <summary>
        /// isvalid is NonSerialized and comes back false after binary deserialization;
        /// OnDeserialization calls Validation.Validate again.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public bool IsValid
        {
            get { return isvalid; }
            set { 
                isvalid = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsValid");
            }
        } [NonSerialized]
        bool isvalid;

        #region Commands

        /// <summary>
        /// Each read creates a new DelegateCommand instance.
        /// </summary>
        [Browsable(false)]
        public ICommand ExportCommand
        {
            get { return new DelegateCommand(SerializeXML); }
        }

        [Browsable(false)]
        public ICommand ChangeAllModelsCommand
        {
            get { return new DelegateCommand(ChangeAllModelsToThis); }
        }

        [Browsable(false)]
        public ICommand ToggleFavoriteCommand
        {
            get
            {
                return new DelegateCommand(ToggleFavoriteStatus);
            }
        }
        #endregion

        /// <summary>
        /// Runs only when some detector's model differs (by !=) from this one. Detectors whose
        /// model is null are never reassigned. ToList provides List.ForEach. The full project
        /// update happens only when AutoUpdate is enabled.
        /// </summary>
        private void ChangeAllModelsToThis(object obj)
        {
            if (Detect3D.Project.Current.FireProject.FlameDetectors.Any(d => d.Model != this))
            {
                Detect3D.Project.Current.FireProject.FlameDetectors.Where(d => d.Model != null).ToList().ForEach(d => d.Model = this);
                if (Detect3D.Project.Current.ProjectSettings.AutoUpdate)
                {
                    Detect3D.Project.Current.FireProject.UpdateAll(null);
                }
            };
        }

        #region FOV Calculations
        /// <summary>
        /// Calculates the first angle (angle between ray and center of detection - zero percent FOV line) -
        /// gives the curve for the detector ray
        /// </summary>
        /// <param name="az">Target azimuth angle</param>
        /// <returns>The first angle (theta0)</returns>
        public double CalcTheta0(double az)
        {
            // Azimuths in [0, π] use the upper (Up) limits and all others use the Down limits. For
            // a rotated FOV, the outer boundary is an ellipse with semi-axes R·sin(HorizAngle) at
            // az 0 and R·sin(zeroPercentEl) at az π/2, converted back to an angle with Asin. For
            // example, Horiz 45° and Up 30° give 30° at az 90° and 45° at az 0. For positive
            // MaxRange the range cancels out.
            double zeroPercentEl = (az <= Math.PI && az >= 0) ? UpAngle : DownAngle; //the angle that gives 0% FOV return
            if (FOVType == FOVType.Rotated)
            {
                double rangeCorrected = MaxRange;
                double secondRadius = rangeCorrected * Math.Sin(HorizAngle);
                double firstRadius = rangeCorrected * Math.Sin(zeroPercentEl);

                double radius = CalcEllipseRadius(secondRadius, firstRadius, az);
                return Math.Asin(radius / rangeCorrected);
            }
            else return zeroPercentEl;
        }

        /// <summary>
        /// Same elliptical construction as CalcTheta0, using the full-range angles.
        /// </summary>
        private double CalcTheta2(double az)
        {
            double hundredPercentEl = (az <= Math.PI && az >= 0) ? UpFullAngle : DownFullAngle;
            // With a zero full angle the ellipse has a zero semi-axis, and at az 0 or π
            // CalcEllipseRadius would compute 0/0. Returning 0 here keeps the result defined.
            if (hundredPercentEl == 0) return 0;
            if (FOVType == FOVType.Rotated)
            {
                double secondRadius = MaxRange * Math.Sin(HorizFullAngle);
                double firstRadius = MaxRange * Math.Sin(hundredPercentEl);

                double radius = CalcEllipseRadius(secondRadius, firstRadius, az);
                return Math.Asin(radius / MaxRange);
            }
            else return hundredPercentEl;
        }

        /// <summary>
        /// Polar radius of an ellipse with semi-axis a along angle 0 and b along π/2: r = ab /
        /// √((b·cos)² + (a·sin)²). With a = 2 and b = 1, angle 0 gives 2, π/2 gives 1, and 45°
        /// gives 2/1.581 ≈ 1.265.
        /// </summary>
        internal static double CalcEllipseRadius(double a, double b, double angle)
        {
            double dividend = a * b;
            double divisor = Math.Sqrt(Utilities.Squared(b * Math.Cos(angle)) + Utilities.Squared(a * Math.Sin(angle)));
            return dividend / divisor;
        }

        /// <summary>
        /// Returns the detection range in direction (az, el). The result is 0 if the limiter blocks
        /// that direction. It is MaxRange within the full-range angle, and EdgeEfficiency·MaxRange
        /// at or beyond the zero-percent angle; beyond that angle the edge value is still returned,
        /// not zero. Between the two it is interpolated. A swept FOV picks its limits from the sign
        /// of el rather than from az.
        /// </summary>
        public double CalcFOVRadius(double az, double el, bool ignoreLimiter = false)
        {
            if (!ignoreLimiter && ObstructedByLimiter(az, el)) return 0;
            double hundredPercentEl, zeroPercentEl;
            if (FOVType == FOVType.Rotated)
            {
                zeroPercentEl = CalcTheta0(az);
                hundredPercentEl = CalcTheta2(az);
            }
            else
            {
                zeroPercentEl = el >= 0 ? UpAngle : DownAngle; //the angle that gives 0% FOV return
                hundredPercentEl = el >= 0 ? UpFullAngle : DownFullAngle;
            }
            // Elevation is taken by magnitude, so symmetric angles above and below the axis share
            // the same comparisons.
            double elAngle = el >= 0 ? el : -el;

            // When the full and zero-percent angles are equal, these two tests cover every case,
            // so the interpolation branches never divide by zero.
            if (elAngle <= hundredPercentEl)
            {
                return MaxRange;
            }
            else if (elAngle >= zeroPercentEl)
            {
                return EdgeEfficiency * MaxRange;
            }
            else
            {
                double h;
                if (EdgeBlending == EdgeBlendingType.Bezier)
                {
                    // Quadratic that runs from 1 at the full angle (h = 1) to EdgeEfficiency at
                    // the zero-percent angle (h = 0). For example, full 20°, zero 40°, el 30°,
                    // efficiency 0.5 and R 10 give h = √0.5 ≈ 0.707 and a range of about 9.57.
                    h = Math.Sqrt((elAngle - zeroPercentEl) / (hundredPercentEl - zeroPercentEl));
                    return MaxRange * ((EdgeEfficiency - 1) * Utilities.Squared(h) + 2 * (1 - EdgeEfficiency) * h + EdgeEfficiency);
                }
                else if (EdgeBlending == EdgeBlendingType.Blend)
                {
                    // Linear in angle. With full 20°, zero 40°, el 30°, efficiency 0.5 and R 10, k
                    // = 0.5, giving 5 + 2.5 = 7.5.
                    double k = (elAngle - hundredPercentEl) / (zeroPercentEl - hundredPercentEl);
                    return (1 - k) * MaxRange + k * MaxRange * EdgeEfficiency;
                }
                else
                {
                    // Intersects the ray at elAngle with the straight segment joining the
                    // full-range point (R at hundredPercentEl) and the edge point (e·R at
                    // zeroPercentEl). Substituting either end angle returns R or e·R exactly.
                    double p = Math.Sin(hundredPercentEl) - EdgeEfficiency * Math.Sin(zeroPercentEl);
                    double q = Math.Cos(hundredPercentEl) - EdgeEfficiency * Math.Cos(zeroPercentEl);
                    double dividend = Math.Cos(zeroPercentEl) * p - Math.Sin(zeroPercentEl) * q;
                    double divisor = Math.Cos(elAngle) * p - Math.Sin(elAngle) * q;
                    return EdgeEfficiency * MaxRange * dividend / divisor;
                }
            }
        }

        /// <summary>
        /// A point counts as blocked only while the limiter is active, inside the limiter's azimuth
        /// span, and more than 1e-9 above the limiter elevation. Points lying on the limiter
        /// surface therefore stay unblocked.
        /// </summary>
        internal bool ObstructedByLimiter(double az, double el)
        {
            return UsesLimiter && FOVLimiterWithinAzimuth(az) && (el - FOVLimiterElevation(az)) > 1e-9;
        }

        /// <summary>
        /// Limiter elevation at az, centred on az = π/2. For example, a limiter elevation of 30° at
        /// 60° off centre gives atan2(tan 30°, cos 60°) = atan(1.155) ≈ 49.1°, so the allowed
        /// elevation rises away from the centre.
        /// </summary>
        internal double FOVLimiterElevation(double az)
        { 
            return Math.Atan2(Math.Tan(LimiterElevationAngle), Math.Cos(Math.Abs(az - Math.PI / 2)));
        }

        /// <summary>
        /// Reads the cached LimiterRayAzimuth, so it is correct only after CalcLimiterRayAzimuth
        /// has run for the current limiter angles.
        /// </summary>
        internal bool FOVLimiterWithinAzimuth(double az)
        {
            return Math.Abs(az - Math.PI / 2) <= LimiterRayAzimuth;
        }

        #endregion
        /// <summary>
        /// Builds a ray mesh of this model, scales each ray's R by multiplier and recomputes its
        /// Cartesian coordinates when multiplier is not 1, and returns the mesh rotated to (az,
        /// el).
        /// </summary>
        internal InsightMesh GetFOVMesh(double az = 0, double el = 0, double multiplier = 1)
        {
            var mesh = new RayMesh(this, 100, 30);
            if (multiplier != 1)
                mesh.Rays.ForEach(r => { r.R *= multiplier; r.CalcCartesianCoordinates(); });
            var io = new InsightMesh(Eye.meshNatureType.RichSmooth);

            return mesh.Rotated(az, el);
        }

        /// <summary>
        /// Detector body at the origin with no rotation.
        /// </summary>
        internal List<devDept.Eyeshot.Entities.Entity> ModelEntities()
        {
            return ModelEntities(new Geom.Point3D(0, 0, 0), 0, 0);
        }

        /// <summary>
        /// Builds the detector body from two coaxial cylinders lying on the negative X axis, a red
        /// front one and a slightly wider black back one ending at the origin. Both are rotated
        /// about the origin first and then translated to origin, so the rotation does not move
        /// their position.
        /// </summary>
        internal List<devDept.Eyeshot.Entities.Entity> ModelEntities(devDept.Geometry.Point3D origin, double az, double el)
        {
            Eye.Entity forwardCylinder, backCylinder;
            const double INCHES16 = 0.254;
            const double INCHES4 = 0.07619999999999999;
            List<Eye.Entity> myFDModel = new List<Eye.Entity>(2);

            forwardCylinder = Eye.Mesh.CreateCylinder(INCHES4, new Geom.Point3D(-INCHES16, 0, 0), new Geom.Point3D(-.1 * INCHES16, 0, 0), 20, Eye.meshNatureType.RichSmooth);
            backCylinder = Eye.Mesh.CreateCylinder(1.1 * INCHES4, new Geom.Point3D(-.2 * INCHES16, 0, 0), new Geom.Point3D(0, 0, 0), 20, Eye.meshNatureType.RichSmooth);
            // colors 
            ((Eye.Mesh)forwardCylinder).Color = Color.Red;
            ((Eye.Mesh)backCylinder).Color = Color.Black;


            // color method
            ((Eye.Mesh)forwardCylinder).ColorMethod = Eye.colorMethodType.byEntity;
            ((Eye.Mesh)backCylinder).ColorMethod = Eye.colorMethodType.byEntity;

            Utilities.RotateEntity(az, el, ref forwardCylinder);
            Utilities.RotateEntity(az, el, ref backCylinder);

            forwardCylinder.Translate(origin.X - 0 , origin.Y - 0, origin.Z - 0);
            backCylinder.Translate(origin.X - 0, origin.Y - 0, origin.Z - 0);

            myFDModel.Add(forwardCylinder);
            myFDModel.Add(backCylinder);

            return myFDModel;
        }

        #region Voodoo
        /// <summary>
        /// Runs after binary deserialization, when the event and isvalid have not been restored. It
        /// recomputes the limiter cache first because the limiter validation rules depend on
        /// UsesLimiter and the angles.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            CalcLimiterRayAzimuth();
            Validation.Validate(this);
        }

        /// <summary>
        /// Returns the first model in the current project's combined database that
        /// ModelEqualityComparer considers equal, or the argument itself when none matches. It
        /// requires a current project with a fire project.
        /// </summary>
        internal static FlameDetectorModel AffirmModel(FlameDetectorModel model)
        {
            FlameDetectorModel result = null;
            ModelEqualityComparer comp = new ModelEqualityComparer();
            if (Detect3D.Project.Current.FireProject.CombinedDatabase.Models.Contains(model, comp))
                result = Detect3D.Project.Current.FireProject.CombinedDatabase.Models.First(m => comp.Equals(m, model));

            if (result != null) return result;
            return model;
        }

        public bool FullSerialization { get; set; }

        #endregion

        /// <summary>
        /// A null Description is treated as empty. Descriptions longer than 15 characters are cut
        /// to 15 and followed by "...", so a 20-character description shows its first 15 characters
        /// and "...".
        /// </summary>
        public override string ToString()
        {
            string desc = Description ?? "";
            return Manufacturer + ", " + Model + ", " + desc.Substring(0, Math.Min(desc.Length, 15)) + (desc.Length > 15 ? "..." : "");
        }

    }
}
