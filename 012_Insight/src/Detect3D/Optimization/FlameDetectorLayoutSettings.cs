/*
 * Holds the user-editable settings for a flame detector layout optimisation, shown in a property
 * grid through the category, editor and order attributes. Every property setter stores its value
 * and raises PropertyChanged. The setters that affect candidate positions (InitialLayoutOption,
 * LocationValues and InitialLayout) also rebuild AllLocationValues: the user locations plus,
 * unless the option is Ignore, the initial detectors' origins. The zone constructor seeds defaults
 * from the current project, the copy constructor duplicates another instance, and Validate checks
 * the combination before use. Several numeric setters clamp their input rather than reject it.
 */
using Detect3D.FireMapping;
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Optimization;
using Insight.UserInterface.Custom_Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D.Optimization
{
    [Serializable]
    public class FlameDetectorLayoutSettings : INotifyPropertyChanged, IDeserializationCallback
    {
        #region Properties
        [Category("Required Coverage"), DisplayName("Coverage"), Description("The target coverage for the algorithm to achieve.")]
        [Editor(typeof(UserInterface.Optimization.CoverageListEditor), typeof(UserInterface.Optimization.CoverageListEditor))]
        public CoverageSet CoverageTarget
        {
            get { return coverageTarget; }
            // Replacing the set raises the event here; in-place changes go through AddTarget and
            // RemoveTarget, which raise the same notification.
            set { coverageTarget = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "CoverageTarget"); }
        }
        private CoverageSet coverageTarget = new CoverageSet();

        [Category("Setup"), DisplayName("Initial Layout Options"), Description("Sets the actions to take with the initial layout.")]
        public InitialLayoutOptions InitialLayoutOption
        {
            get { return initialLayoutOption; }
            // The option decides whether initial layout detectors count as locations, so
            // AllLocationValues is rebuilt.
            set { initialLayoutOption = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "InitialLayoutOption"); UpdateAllLocationValues(); }
        }
        private InitialLayoutOptions initialLayoutOption;

        [Category("Setup"), DisplayName("Automate Detector Count"), Description("Sets whether the optimization can add or remove detectors, in order to find the minimum detector count to comply with the target coverage.")]
        public bool AutomateDetectorCount
        {
            get { return automateDetectorCount; }
            set { automateDetectorCount = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "AutomateDetectorCount"); }
        }
        private bool automateDetectorCount = true;

        [Category("Restrictions"), DisplayName("Locations"), Description("The locations where the algorithm can position detectors.")]
        [Editor(typeof(UserInterface.Optimization.LocationListEditor), typeof(UserInterface.Optimization.LocationListEditor))]
        [PropertyOrder(0)]
        public LocationSet LocationValues
        {
            get { return locationValues; }
            // AllLocationValues takes the entries of this set at rebuild time, so it is rebuilt
            // whenever the set is replaced.
            set { locationValues = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "LocationValues"); UpdateAllLocationValues(); }
        }
        private LocationSet locationValues = new LocationSet();

        /// <summary>
        /// This is a derived list: only UpdateAllLocationValues assigns it, and it is hidden from
        /// the grid.
        /// </summary>
        [Browsable(false)]
        public LocationSet AllLocationValues { get; private set; }

        [Category("Restrictions"), DisplayName("Azimuth"), Description("The allowable azimuth angles.")]
        [Editor(typeof(UserInterface.Optimization.DoubleListEditor), typeof(UserInterface.Optimization.DoubleListEditor))]
        [PropertyOrder(1)]
        public DoubleSet AzimuthValues
        {
            get { return azimuthValues; }
            set { azimuthValues = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "AzimuthValues"); }
        }
        private DoubleSet azimuthValues = new DoubleSet();

        [Category("Restrictions"), DisplayName("Declination"), Description("The allowable declination angles.")]
        [Editor(typeof(UserInterface.Optimization.DoubleListEditor), typeof(UserInterface.Optimization.DoubleListEditor))]
        [PropertyOrder(2)]
        public DoubleSet DeclinationValues
        {
            get { return declinationValues; }
            set { declinationValues = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "DeclinationValues"); }
        }
        private DoubleSet declinationValues = new DoubleSet();

        [Category("Restrictions"), DisplayName("Max. Detectors per Location"), Description("The maximum number of detectors that are allowed at each location, where possible. Set this to 1 to avoid 'doubling-up' of detectors.")]
        [PropertyOrder(3)]
        public int MaxDetectorsPerLocation
        {
            // The getter clamps as well, so a field value below 1 still reads as 1.
            get { return Math.Max(maxDetectorsPerLocation, 1); }
            // Values below 1 become 1, so 0 or -3 are stored as 1.
            set { maxDetectorsPerLocation = Math.Max(value, 1); NotifyPropertyChanged.Raise(PropertyChanged, this, "MaxDetectorsPerLocation"); }
        }
        private int maxDetectorsPerLocation = 1;

        [Category("Restrictions"), DisplayName("Max. Detectors per xy-Location"), Description("The maximum number of detectors that are allowed to have the same x-y coordinate. Set this to 1 to avoid having detectors at the same location but at different heights. This only affects projects where there are multiple locations stacked at the same x-y location.")]
        [PropertyOrder(4)]
        public int MaxDetectorsPerXY
        {
            // Uses the same clamping as MaxDetectorsPerLocation; the default allows 10 detectors
            // per x-y position.
            get { return Math.Max(maxDetectorsPerXY, 1); }
            set { maxDetectorsPerXY = Math.Max(value, 1); NotifyPropertyChanged.Raise(PropertyChanged, this, "MaxDetectorsPerXY"); }
        }
        private int maxDetectorsPerXY = 10;

        [Category("Restrictions"), DisplayName("xy-Tolerance"), Description("The tolerance for the maximum xy-Location restriction.")]
        [PropertyOrder(5), Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint XYTolerance
        {
            get { return xyTolerance; }
            // The given object itself is changed: a DisplayValue of -0.2 is set to 0 before the
            // event fires. The value must not be null, since DisplayValue is read.
            set { xyTolerance = value; if (xyTolerance.DisplayValue < 0) { xyTolerance.DisplayValue = 0; } NotifyPropertyChanged.Raise(PropertyChanged, this, "XYTolerance"); }
        }
        private LengthPoint xyTolerance = new LengthPoint(0.1);

        [Category("Setup"), DisplayName("Initial Detector Count"), Description("The number of detectors added to each initial layout. This must be greater than, or equal to, the number of detectors specified in the initial layout.")]
        public int InitialDetectorCount
        {
            get { return initialDetectorCount; }
            // This value is not checked against InitialLayout here; Validate compares the two.
            set { initialDetectorCount = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "InitialDetectorCount"); }
        }
        private int initialDetectorCount = 5;

        [Category("Setup"), DisplayName("Initial Layout"), Description("The initial detector layout. If no initial layout is set, the optimization will start with detectors positioned randomly.")]
        [Editor(typeof(UserInterface.Optimization.DetectorListEditor), typeof(UserInterface.Optimization.DetectorListEditor))]
        public FlameDetectorSet InitialLayout
        {
            get { return initialLayout; }
            // Rebuilds AllLocationValues, because the layout's detector origins feed into it.
            set { initialLayout = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "InitialLayout"); UpdateAllLocationValues(); }
        }
        private FlameDetectorSet initialLayout = new FlameDetectorSet();

        [Category("Setup"), DisplayName("Saved Layouts"), Description("The number of above-target layouts to keep.")]
        public int NumSavedLayouts
        {
            // Always reads as at least 1.
            get { return Math.Max(numSavedLayouts, 1); }
            // Values below 1 are ignored and the old value is kept, yet the event is still raised:
            // setting 0 leaves 20.
            set { if (value >= 1) { numSavedLayouts = value; } NotifyPropertyChanged.Raise(PropertyChanged, this, "NumSavedLayouts"); }
        }
        private int numSavedLayouts = 20;

        [Category("Detector Setup"), DisplayName("Adaptive Refinements"), Description("The number of adaptive refinements used to calculate the detectors (limited to the range 0-4 inclusive).")]
        public int NumRefinements
        {
            get { return numRefinements; }
            // Clamped to 0..4, so 7 becomes 4 and -1 becomes 0.
            set { numRefinements = Math.Min(Math.Max(value, 0), 4); NotifyPropertyChanged.Raise(PropertyChanged, this, "NumRefinements"); }
        }
        private int numRefinements = 2;

        [Category("Detector Setup"), DisplayName("Angular Resolution"), Description("The resolution of the rays cast from the detectors in degrees.")]
        public double Resolution
        {
            get { return resolution; }
            // Negative input is stored as 0; there is no upper limit.
            set { resolution = Math.Max(value, 0); NotifyPropertyChanged.Raise(PropertyChanged, this, "Resolution"); }
        }
        private double resolution = 1;

        [Category("Detector Setup"), DisplayName("Model for New"), Description("The flame detector model to use for new detectors.")]
        public FlameDetectorModel ModelForNew
        {
            get { return modelForNew; }
            set { modelForNew = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ModelForNew"); }
        }
        /// <summary>
        /// Field initializers run on construction, so Project.Current and its settings must exist
        /// when either constructor runs.
        /// </summary>
        private FlameDetectorModel modelForNew = Project.Current.ProjectSettings.DefaultFlameDetectorModel;


        /// <summary>
        /// Set by Validate and hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "IsValid"); }
        }
        private bool isValid;
        #endregion

        #region Constructors
        /// <summary>
        /// Seeds a new settings object for the given zone from the current project.
        /// </summary>
        internal FlameDetectorLayoutSettings(CommonZone zone)
        {
            // set up initial values
            CoverageTarget.Add(new CoverageResults(zone, CoverageResultsType.Overall));
            // These values go through the setters, so project values are clamped just like user
            // input.
            Resolution = Project.Current.ProjectSettings.ResolutionInDegrees;
            NumRefinements = Project.Current.ProjectSettings.NumRefinements;
            // Adds one subzone target per subzone of the base zone, after the overall zone target.
            CoverageTarget.AddRange(zone.BaseZone.Subzones.Select(sz => new CoverageResults(sz, CoverageResultsType.Subzone)));
            // Runs after both target additions, so every target, overall and subzone, gets the
            // performance standard.
            SetTargetstoUsePerformanceStandard();

            // Filling the backing fields directly skips the setters, so no events fire, and
            // AllLocationValues has to be rebuilt explicitly afterwards.
            locationValues.AddRange(Project.Current.Locations);
            initialLayout.AddRange(Project.Current.FireProject.FlameDetectors);
            UpdateAllLocationValues();
            // With no project detectors, the count stays at its default of 5.
            if (initialLayout.Count > 0) { InitialDetectorCount = initialLayout.Count; }
            // The property setters replace the default empty angle sets with generated spaced
            // values.
            AzimuthValues = new DoubleSet(Utilities.SpacedValues(0, 360, 5));
            DeclinationValues = new DoubleSet(Utilities.SpacedValues(5, 45, 5));
        }

        /// <summary>
        /// Copies another settings object, giving each set-valued property a new container built
        /// from the other's.
        /// </summary>
        internal FlameDetectorLayoutSettings(FlameDetectorLayoutSettings another)
        {
            CoverageTarget = new CoverageSet(another.CoverageTarget);
            // Setting the option rebuilds AllLocationValues from the still-empty default sets. The
            // later LocationValues and InitialLayout setters rebuild it again, so the final list
            // reflects the copied values.
            InitialLayoutOption = another.InitialLayoutOption;
            AutomateDetectorCount = another.AutomateDetectorCount;
            LocationValues = new LocationSet(another.LocationValues);
            AzimuthValues = new DoubleSet(another.AzimuthValues);
            DeclinationValues = new DoubleSet(another.DeclinationValues);
            InitialDetectorCount = another.InitialDetectorCount;
            InitialLayout = new FlameDetectorSet(another.InitialLayout);
            NumRefinements = another.NumRefinements;
            Resolution = another.Resolution;
            ModelForNew = another.ModelForNew;
            NumSavedLayouts = another.NumSavedLayouts;
            MaxDetectorsPerLocation = another.MaxDetectorsPerLocation;
            MaxDetectorsPerXY = another.MaxDetectorsPerXY;
            XYTolerance = new LengthPoint(another.XYTolerance);
        }
        #endregion

        #region Methods
        /// <summary>
        /// NonSerialized keeps subscribers out of serialized data, so a deserialized instance
        /// starts with no handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Rebuilds AllLocationValues from scratch. User locations come first; then, unless the
        /// option is Ignore, one Location per initial detector is added at its origin, named after
        /// the detector, with AutoNudge set to 0. Null sets are skipped and nothing is
        /// de-duplicated, so a detector standing on a listed location appears twice.
        /// </summary>
        internal void UpdateAllLocationValues()
        {
            AllLocationValues = new LocationSet();
            if (LocationValues != null) { AllLocationValues.AddRange(LocationValues); }
            if (InitialLayout != null && InitialLayoutOption != InitialLayoutOptions.Ignore)
            {
                var initialLayoutAsLocations = InitialLayout.Select(d => new Location(d.Origin, d.Name)).ToList();
                initialLayoutAsLocations.ForEach(loc => { loc.AutoNudge = 0; });
                AllLocationValues.AddRange(initialLayoutAsLocations);
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "AllLocationValues");
        }

        /// <summary>
        /// Resets every current target to the performance standard; the zone constructor calls this
        /// once all targets exist.
        /// </summary>
        private void SetTargetstoUsePerformanceStandard()
        {
            CoverageTarget.ForEach(c => { c.SetCoverageToPerformanceStandard(); });
        }

        /// <summary>
        /// A variant for callers that need only the result; the message is discarded.
        /// </summary>
        internal bool Validate()
        {
            string message = "";
            return Validate(out message);
        }

        /// <summary>
        /// The checks run in order, and the first failure sets the message, marks IsValid false and
        /// returns false.
        /// </summary>
        internal bool Validate(out string message)
        {
            message = "";
            // Fails when there are no user locations and the initial layout is ignored, or when
            // there are neither locations nor initial detectors. With FreezeLocations, no
            // locations and 3 initial detectors, it passes.
            if ((InitialLayoutOption == InitialLayoutOptions.Ignore && LocationValues.Count == 0) || LocationValues.Count + InitialLayout.Count == 0)
            {
                message = "Please set some locations in order to allow the algorithm to add detectors. The locations should be good positions for detectors to be placed (for installation, maintenance etc.).";
                IsValid = false;
                return false;
            }
            if (AzimuthValues.Count == 0 || DeclinationValues.Count == 0)
            {
                message = "Please set some azimuth and/or declination values in order to allow the algorithm to adjust the angles of the detectors.";
                IsValid = false;
                return false;
            }
            // Unless the layout is ignored, the initial count may not fall below the layout size,
            // so a count of 2 with a 3-detector layout fails.
            if (InitialLayoutOption != InitialLayoutOptions.Ignore && InitialDetectorCount < InitialLayout.Count)
            {
                message = "The initial detector count must be greater than, or equal to, the number of detectors in the initial layout.";
                IsValid = false;
                return false;
            }
            // With angles and locations frozen, a count equal to the layout size means every
            // detector comes from the frozen layout, so this combination is rejected.
            if(InitialLayoutOption == InitialLayoutOptions.FreezeAnglesAndLocations && InitialDetectorCount == InitialLayout.Count)
            {
                message = "The initial detector count is equal to the number of detectors in the initial layout, and the layout option is set to freeze both location and angles. Either increase the initial detector count, or change the initial layout option.";
                IsValid = false;
                return false;
            }
            IsValid = true;
            return IsValid;
        }

        /// <summary>
        /// Changes the target list in place, so the notification is raised by hand.
        /// </summary>
        internal void AddTarget(CoverageResults newTarget)
        {
            CoverageTarget.Add(newTarget);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CoverageTarget");
        }

        internal void RemoveTarget(CoverageResults target)
        {
            CoverageTarget.Remove(target);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CoverageTarget");
        }

        /// <summary>
        /// Drops every target whose associated zone is the given one.
        /// </summary>
        internal void RemoveTarget(IUpToDate targetZone)
        {
            CoverageTarget.RemoveAll(cr => cr.AssociatedZone == targetZone);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CoverageTarget");
        }

        /// <summary>
        /// Removes initial layout detectors that are no longer in the project's flame detector
        /// list, then notifies and rebuilds AllLocationValues. The loop runs backwards so RemoveAt
        /// does not shift entries that are still to be checked.
        /// </summary>
        internal void CheckLayoutDetectorsExists()
        {
            if (InitialLayout != null)
            {
                for (int i = InitialLayout.Count - 1; i >= 0; i--)
                {
                    if (!Project.Current.FireProject.FlameDetectors.Contains(InitialLayout[i]))
                    {
                        InitialLayout.RemoveAt(i);
                    }
                }
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "InitialLayout");
            UpdateAllLocationValues();
        }

        /// <summary>
        /// Only raises the notification; AllLocationValues is not rebuilt here.
        /// </summary>
        internal void NotifyInitialLayoutChanged()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "InitialLayout");
        }

        /// <summary>
        /// Runs after deserialization and replaces a null tolerance with the 0.1 default, matching
        /// the field initializer.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (xyTolerance == null) { xyTolerance = new LengthPoint(0.1); }
        }
        #endregion
    }
}
