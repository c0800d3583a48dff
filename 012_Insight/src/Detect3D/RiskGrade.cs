using System;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Insight;
using Insight.Common.Units;
using Insight.Common;
using Insight.Maths;
using Insight.UserInterface.Custom_Editors;
using Detect3D.ViewModels;

namespace Detect3D
{
    /// <summary>
    /// Changes to a grade re-key the per-zone results tables by CoverageReference and flag zones,
    /// subzones and detectors for recalculation. When there is no main window, only the fields
    /// change.
    /// </summary>
    [Serializable] public class RiskGrade : INotifyPropertyChanged, IDeserializationCallback
    {
        #region Fields

        private string name;
        private string description = "None";
        private Color color;
        private double fovMultiplier = 1;

        private LengthPoint gasCloudDiameterLengthPoint = new LengthPoint(5, LengthUnit.meters);
        private LengthPoint gasCloudDiameterHiAlarm = new LengthPoint(5, LengthUnit.meters);
        private GasConcentration gasCloudConcentration = new GasConcentration(100, GasConcentrationUnit.percentLEL);

        /// <summary>
        /// Read only in OnDeserialization, as a fallback when the LengthPoint field is absent.
        /// </summary>
        private double gasCloudDiameter;
        private GasType gasType;
        private VotingLogic voting;

        private LengthPoint defaultExpansionRadiusLengthPoint = new LengthPoint(1);
        /// <summary>
        /// Read only in OnDeserialization, as a fallback when the LengthPoint field is absent.
        /// </summary>
        private double defaultExpansionRadius;

        private bool isDefault;
        private bool isHidden;

        /// <summary>
        /// A new grade starts with a 90 % target for one or more detectors and 0 % for two or more.
        /// </summary>
        private double oneOrMore = 90;
        private double twoOrMore;

        #endregion
        #region Events

        /// <summary>
        /// Keeps subscribers, such as UI bindings, out of the serialized stream. The event is null
        /// after a grade is loaded.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Properties

        [Category("Information")]
        [Description("The name of the risk grade.")]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Name");

                // Stop coverage result calculations from happening on program startup
                if (Application.Current.MainWindow != null && AppViewModel.Current != null) AppViewModel.Current.FireCoverageObjectsChanged(null, null);
            }
        }

        [Category("Information")]
        [Description("A description of the risk grade.")]
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Description");
            }
        }

        [Browsable(false)]
        public string GasDescription
        {
            // Describes only the low-alarm size.
            get { return GasCloudDiameterLoAlarm.ToNeatString() + ", " + GasCloudConcentration.ToNeatString() + " " + (GasType == GasType.Combustible ? "combustible" : "toxic") + " gas cloud"; }
        }

        [Browsable(false)]
        public string FireDescription
        {
            // Keeps at least one decimal, e.g. 1 → "1.0", 1.25 → "1.25", 0.5 → ".5".
            get { return FOVMultiplier.ToString(".0######") + " FOV range multiplier"; }
        }

        [Category("Information")]
        [Description("The color associated with the risk grade.")]
        [XmlIgnore]
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Color");

                // Update the Color and A value of any entities that use the new risk grade
                if (Project.Current != null)
                {
                    foreach (Zone zone in Project.Current.AllZones)
                    {
                        // Each entity keeps its own alpha and takes only the RGB part of the new
                        // color.
                        if (zone.RiskGrade == this) zone.EntityColor = System.Drawing.Color.FromArgb(zone.EntityColor.A, color);

                        foreach (SubZone sub in zone.Subzones)
                            if (sub.RiskGrade == this) sub.EntityColor = System.Drawing.Color.FromArgb(sub.EntityColor.A, color);
                    }
                }
            }
        }

        [Browsable(false)]
        public string ColorHtml
        {
            get { return ColorTranslator.ToHtml(Color); }
            // Color is excluded from XML, so this string form is the one XML serialization
            // carries.
            set { Color = System.Drawing.ColorTranslator.FromHtml(value); }
        }

        [Category("Performance Requirements - Fire")]
        [DisplayName("FOV Multiplier")]
        [Description("The FOV max range multiplier associated with this risk grade. A value of 1 indicates no change to the selected model's FOV. Applies to fire mapping only.")]
        public double FOVMultiplier
        {
            get { return fovMultiplier; }
            set
            {
                // Setting an equal value, or one below 0.01, does nothing.
                if (fovMultiplier == value || value < 0.01) return;
                HandleChangeToFOVMultiplier(value);
            }
        }

        [Category("Performance Requirements - Gas")]
        [DisplayName("Gas Cloud Size (Low Alarm)")]
        [Description("The gas cloud size associated with this risk grade for low alarm.")]
        [PropertyOrder(1)]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint GasCloudDiameterLoAlarm
        {
            get { return gasCloudDiameterLengthPoint; }
            set
            {
                // Sizes below 0.01 are ignored without any notification.
                if (value.Value < 0.01) return;
                // A grade outside the project keeps both alarm sizes equal whenever the low alarm
                // is set.
                if (!InProject) gasCloudDiameterHiAlarm = new LengthPoint(value);
                HandleChangeToGasCloudDiameter(value, GasCloudDiameterHiAlarm);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasDescription");
            }
        }

        [Category("Performance Requirements - Gas")]
        [DisplayName("Gas Cloud Size (High Alarm)")]
        [Description("The gas cloud size associated with this risk grade for high alarm. This is usually smaller than the low alarm gas cloud size.")]
        [PropertyOrder(2)]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint GasCloudDiameterHiAlarm
        {
            get { return gasCloudDiameterHiAlarm; }
            set
            {
                if (value.Value < 0.01) return;
                HandleChangeToGasCloudDiameter(GasCloudDiameterLoAlarm, value);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasDescription");
            }
        }

        [Category("Performance Requirements - Gas")]
        [DisplayName("Gas Cloud Concentration")]
        [Description("The gas cloud concentration. For combustible gas mapping, this should typically be 100 %LEL.")]
        [PropertyOrder(5)]
        [Editor(typeof(ConcentrationEditorFixedUnit), typeof(ConcentrationEditorFixedUnit))]
        public GasConcentration GasCloudConcentration
        {
            get { return gasCloudConcentration; }
            set
            {
                // The comparison is taken before the field is overwritten. Only a different value
                // triggers recalculation, but the type and the change notifications are always
                // raised.
                bool sameConc = gasCloudConcentration.Equals(value);
                CoverageReference oldRef = GetReference(false);
                gasCloudConcentration = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasCloudConcentration");

                // Set the gas type to the type associated with these units
                gasType = value.Type;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasType");

                // Handle the change
                if (!sameConc) { RekeyGasResults(oldRef); HandleChangeToGasCloudConcentration(); }

                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasDescription");
            }
        }

        [Category("Performance Requirements - Gas")]
        [DisplayName("Gas Type")]
        [Description("The type of gas (toxic or combustible). Changing this value also changes the unit of the gas cloud concentration.")]
        [PropertyOrder(4)]
        public GasType GasType
        {
            get { return gasType; }
            set { HandleChangeToGasCloudType(value); }
        }

        [Category("Performance Requirements - Gas")]
        [DisplayName("Voting Logic")]
        [Description("The voting logic overage evaluation.")]
        [PropertyOrder(3)]
        public VotingLogic Voting
        {
            get { return voting; }
            set
            {
                voting = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Voting");

                // This includes a handle coverage change to account for the effect on the coverage region
                HandleChangeToGasCloudDiameter(GasCloudDiameterLoAlarm, GasCloudDiameterHiAlarm);
            }
        }

        [Category("Performance Requirements")]
        [DisplayName("Default Expansion Radius")]
        [Description("The default expansion radius for subzones of this risk grade.")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint DefaultExpansionRadius
        {
            get { return defaultExpansionRadiusLengthPoint; }
            set
            {
                if (value == null || value.Value <= 0) return;
                defaultExpansionRadiusLengthPoint = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "DefaultExpansionRadius");
            }
        }

        [Category("Information")]
        [DisplayName("Is Visible")]
        [ReadOnly(true)]
        [Description("Shows whether the risk grade is the visible risk grade. Results in the main 3D window are shown for the visible risk grade (if there are FOV multipliers, etc.). To make a risk grade visible, right-click on the grade and select 'Make Visible'.")]
        public bool IsDefault
        {
            get { return isDefault; }
            set
            {
                // A grade outside the project only stores the flag. It touches no detectors and
                // leaves Default unchanged.
                if (!InProject) { this.isDefault = value; return; }

                if (Application.Current.MainWindow != null)
                {
                    if (value && Project.Current != null && Default != null)
                    {
                        // FOV mappings are up-to-date if the FOV multiplier isn't different
                        if (FOVMultiplier != Default.FOVMultiplier)
                            foreach (Detect3D.FireMapping.FlameDetector detector in Project.Current.FireProject.FlameDetectors) detector.IsUpToDate = false;

                        // Gas mappings are up-to-date if the gas cloud diameter and concentration aren't different
                        if (GasCloudDiameterLoAlarm != Default.GasCloudDiameterLoAlarm || GasType != Default.GasType || GasCloudConcentration != Default.GasCloudConcentration)
                            foreach (Detector detector in Project.Current.GasProject.PointAndOpenPathDetectors) detector.IsUpToDate = false;
                    }
                }

                // Set the internal flag and raise the notify property changed event
                this.isDefault = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "IsDefault");

                // We actually need to make sure that the current main window exists.
                // Without it, strange things happen to the SubZone constructor for some reason which prevents other risk grades and the SubZone class from being serialized from binary files.
                // Consequently, opening a project crashes in the user interface deserialization.
                if (Application.Current.MainWindow != null && isDefault)
                {
                    // Set this to the default risk grade
                    Default = this;

                    if (Project.Current != null && Project.Current.RiskGrades != null)
                    {
                        // Change all other risk grades to non-default
                        foreach (RiskGrade grade in Project.Current.RiskGrades)
                            if (grade.IsDefault && grade != this) grade.IsDefault = false;

                        // Update the project
                        if (Project.Current.ProjectSettings.AutoUpdate) Project.Current.UpdateAll(null);

                        // Notify the user interface that the predominant mapping model has changed
                        foreach (Detect3D.FireMapping.FlameDetector detector in Project.Current.FireProject.FlameDetectors) Insight.NotifyPropertyChanged.Raise(PropertyChanged, detector, "DisplayMultiplier");
                    }
                }
            }
        }

        internal bool InProject
        {
            // RiskGrade does not override Equals, so this is a membership test by reference.
            get { return Project.Current.RiskGrades.Contains(this); }
        }

        [Category("Information")]
        [DisplayName("Hidden")]
        [Description("Shows whether the risk grade is hidden in the coverage results table.")]
        public bool IsHidden
        {
            get { return isHidden; }
            set
            {
                isHidden = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "IsHidden");

                // Stop coverage result calculations from happening on program startup
                if (Application.Current.MainWindow != null && AppViewModel.Current != null) AppViewModel.Current.FireCoverageObjectsChanged(null, null);
            }
        }

        [Category("Performance Requirements")]
        [DisplayName("1ooN Coverage")]
        [Description("The ≥1ooN coverage target for this risk grade.")]
        public double OneOrMore
        {
            get { return oneOrMore; }
            set
            {
                oneOrMore = value.Limit(0, 100);
                // Marks the target as explicitly set so deserialization will not overwrite it.
                CoverageTargetSet = true;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "OneOrMore");
            }
        }

        [Category("Performance Requirements")]
        [DisplayName("2ooN Coverage")]
        [Description("The ≥2ooN coverage target for this risk grade.")]
        public double TwoOrMore
        {
            get { return twoOrMore; }
            set
            {
                twoOrMore = value.Limit(0, 100);
                CoverageTargetSet = true;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "TwoOrMore");
            }
        }

        [Browsable(false)]
        internal bool CoverageTargetSet { get; set; }

        [Browsable(false)]
        public ICommand RemoveCommand { get { return new DelegateCommand(Remove); } }

        [Browsable(false)]
        public ICommand MakeDefaultCommand { get { return new DelegateCommand(MakeDefault); } }

        #endregion
        #region Static Properties

        /// <summary>
        /// This is static, so it is shared by all instances and is not written with any grade.
        /// Nothing here clears it when a project closes.
        /// </summary>
        public static RiskGrade Default { get; set; }

        #endregion
        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        internal RiskGrade() : this("New Grade", Utilities.GetRandomColor(ColorScheme.Bright, 128)) { }

        /// <summary>
        /// Internal constructor for risk grades.
        /// </summary>
        /// <param name="name">The name of the risk grade.</param>
        /// <param name="color">The color associated with the risk grade.</param>
        /// <param name="gradeFOVMultiplier">The FOV range multiplier associated with the risk grade.</param>
        /// <param name="gradeCloudDiameter">The diameter of the gas cloud associated with the risk grade.</param>
        /// <param name="expansionRadius">The default expansion radius associated with the risk grade.</param>
        /// <param name="makedefault">Whether this is the default risk grade.</param>
        /// <param name="hidden">Whether this is a hidden risk grade.</param>
        internal RiskGrade(string name, Color color, double gradeFOVMultiplier = 1.0, double gradeCloudDiameter = 5.0, double expansionRadius = 1.0, bool makedefault = false, bool hidden = false)
        {
            this.Name = name;
            // The Color setter walks the current project's zones, and the Name setter fires a
            // coverage change. Both run during construction.
            this.Color = color;

            // This sets the flag and Default directly, without clearing other grades or
            // invalidating detectors.
            if (makedefault)
            {
                this.isDefault = true;
                Default = this;
            }

            // The fields are set directly, so no handler re-keys results during construction.
            this.fovMultiplier = gradeFOVMultiplier;

            // Only the low-alarm size takes this argument. The high alarm keeps its 5 m initial
            // value.
            this.gasCloudDiameterLengthPoint = new LengthPoint(gradeCloudDiameter);

            this.defaultExpansionRadiusLengthPoint = new LengthPoint(expansionRadius);

            // The setter runs only for hidden grades, so a visible grade raises no extra coverage
            // change here.
            if (hidden) this.IsHidden = true;

            // Stop coverage result calculations from happening on program startup
            if (Application.Current.MainWindow != null && AppViewModel.Current != null) AppViewModel.Current.FireCoverageObjectsChanged(null, null);
        }

        #endregion
        #region IDeserializationCallback Implementation

        public void OnDeserialization(object sender)
        {
            // Binary deserialization runs no constructor or field initializer. Missing LengthPoint
            // fields are rebuilt here in meters from the plain double fields.
            if (gasCloudDiameterLengthPoint == null) gasCloudDiameterLengthPoint = new LengthPoint(gasCloudDiameter, LengthUnit.meters);

            if (defaultExpansionRadiusLengthPoint == null) defaultExpansionRadiusLengthPoint = new LengthPoint(defaultExpansionRadius, LengthUnit.meters);

            // This is the same default as the field initializer, 100 %LEL.
            if (GasCloudConcentration == null) gasCloudConcentration = new GasConcentration(100, GasConcentrationUnit.percentLEL);

            // Backward compatibility; the OneOrMore and TwoOrMore variables were added much later, by which time many models had been constructed
            if (!CoverageTargetSet) { OneOrMore = 90; TwoOrMore = 0; }

            // This must run after the low-alarm size is repaired above, because it copies that
            // value.
            if (GasCloudDiameterHiAlarm == null) gasCloudDiameterHiAlarm = new LengthPoint(GasCloudDiameterLoAlarm);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Remove this risk grade from the project.
        /// </summary>
        internal void Remove(object obj = null)
        {
            // Do not proceed if in zone locking mode
            if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
            {
                InsightApp.IssueInfo("Risk grades can only be added or removed when using a network license.", "Licensing Restriction");
                return;
            }

            // We must have at least one risk grade defined (it needs to be set to the default risk grade)
            if (Project.Current.RiskGrades.Count == 1)
            {
                InsightApp.IssueInfo("There must be at least one risk grade in the project.", "Risk Grade");
                return;
            }

            // If this is the default risk grade, issue a warning
            if (IsDefault && InsightApp.IssueWarning("The risk grade to be removed is the current default risk grade.\n\nIf you proceed with the removal, the first risk grade defined in the project will be set to the default (this can be changed later).\n\nContinue anyway?", "Risk Grade Removal Warming") != System.Windows.MessageBoxResult.OK) return;

            // If the risk grade is in use, issue a warning
            if (Project.Current.AllZones.Any(z => z.RiskGrade == this) || Project.Current.SubZones.Any(sz => sz.RiskGrade == this))
            {
                if (InsightApp.IssueWarning("There are zones and / or subzones that use this risk grade.\n\nIf you proceed, these zones and / or subzones will be changed to use the default risk grade.\n\nContinue anyway?", "Risk Grade Removal Warming") != System.Windows.MessageBoxResult.OK) return;
            }
            else if (InsightApp.IssueYesNoWarning("Are you sure you want to remove this risk grade?", "Risk Grade Removal Warming") != System.Windows.MessageBoxResult.Yes) return;

            // If this is the default risk grade, set the first risk grade to the default
            if (IsDefault) Project.Current.RiskGrades.First(rg => rg != this).IsDefault = true;

            // Switch any zones / subzones using this risk grade over to the default risk grade
            foreach (Zone z in Project.Current.AllZones) if (z.RiskGrade == this) z.RiskGrade = Default;
            // Zones and subzones are switched before the grade leaves the list, so none is left
            // pointing at a removed grade.
            foreach (SubZone sz in Project.Current.SubZones) if (sz.RiskGrade == this) sz.RiskGrade = Default;

            // This is required because some coverage results for this risk grade might not be set to zero
            foreach (CommonZone z in Project.Current.FireAndGasZones)
                if (z.RiskGradeCoverage.Any(cv => cv.AssociatedRiskGrade == this)) z.RiskGradeCoverage.RemoveAll(cv => cv.AssociatedRiskGrade == this);

            // Remove the risk grade from the project
            Project.Current.RiskGrades.Remove(this);

            // Notify the interface
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Make this the default risk grade.
        /// </summary>
        internal void MakeDefault(object obj)
        {
            IsDefault = true;
        }

        /// <summary>
        /// Use this when a risk grade property is changed.
        /// </summary>
        internal void SetDefaultValue(bool value)
        {
            // Raises no notification and leaves other grades' flags unchanged.
            this.isDefault = value;

            if (isDefault) Default = this;
        }

        /// <summary>
        /// Use this when a risk grade property is changed.
        /// </summary>
        internal void SetCloudDiameter(LengthPoint diameter)
        {
            // Bypasses re-keying, recalculation and notification.
            this.gasCloudDiameterLengthPoint = diameter;
        }

        /// <summary>
        /// Use this when a risk grade property is changed.
        /// </summary>
        internal void SetFOVMultiplier(double multiplier)
        {
            // Bypasses re-keying, recalculation and notification.
            this.fovMultiplier = multiplier;
        }

        /// <summary>
        /// Handle a change to the FOV multiplier.
        /// </summary>
        internal void HandleChangeToFOVMultiplier(double newMultiplier, bool inProjectOnly = true)
        {
            // If we're in DetectUtility, simply make the change
            if (Application.Current.MainWindow == null) { fovMultiplier = newMultiplier; return; }

            // Stealth update if only updating objects in the project and this risk grade isn't in the project
            if (inProjectOnly && !Project.Current.RiskGrades.Contains(this)) { fovMultiplier = newMultiplier; Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FOVMultiplier"); return; }

            // Find the highest multiplier among the risk grades in the project
            double highest = 0.0;
            // The maximum is taken before this grade changes, so it includes this grade's old
            // value. Flame detectors are invalidated only when the new value exceeds every grade.
            // With grades at 1.0 and 1.5, moving one to 1.2 leaves them current, while 2.0
            // invalidates them.
            if (Project.Current != null) highest = Project.Current.RiskGrades.Select(rg => rg.FOVMultiplier).Max();

            // Set the FOV mapping instance to be not up-to-date if the multiplier was increased
            if (newMultiplier > highest) foreach (Detect3D.FireMapping.FlameDetector detector in Project.Current.FireProject.FlameDetectors) detector.IsUpToDate = false;

            // Copy the old reference
            CoverageReference oldRef = GetReference(true);

            // Change the FOV multiplier
            fovMultiplier = newMultiplier;
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FOVMultiplier");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FireDescription");

            // Get the new reference
            CoverageReference newRef = GetReference(true);

            // Some dictionary key handling for FireZones only
            if (Project.Current.RiskGrades.Contains(this))
            {
                // Update non-default zones
                foreach (CommonZone mapping in Project.Current.FireProject.FireZones)
                {
                    // Determine whether another risk grade has the same coverage reference
                    // If so, do not remove the dictionary entry, leave that for the other risk grade's change handling event
                    Boolean otherRG = Project.Current.RiskGrades.Any(rg => rg != this && rg.GetReference(true).Equals(oldRef));

                    // Mark mapping model for updating
                    if (IsDefault) mapping.IsUpToDate = false; else mapping.SetUpToDateStealth(false);

                    // Remove the old coverage results entry from the mapping for this risk grade
                    // Check first to see if it's still there (it is removed in subzone RemoveEvaluationPoints() method)
                    if (!otherRG && mapping.PointVisibility.ContainsKey(oldRef)) mapping.PointVisibility.Remove(oldRef);

                    // Initialize coverage results tables for the new risk grade
                    if (!mapping.PointVisibility.ContainsKey(newRef)) mapping.PointVisibility.Add(newRef, new sbyte[mapping.BaseZone.numPoints]);

                    // Mark subzones for this risk grade for updating
                    mapping.BaseZone.Subzones.Where(sz => sz.RiskGrade == this).ToList().ForEach(sz => sz.IsUpToDate = false);
                }
            }

            // Update the main 3D viewport if necessary
            if (IsDefault) { foreach (Detect3D.FireMapping.FlameDetector detector in Project.Current.FireProject.FlameDetectors) detector.RefreshEntities(); }
        }

        /// <summary>
        /// Handle a change to the gas cloud diameter.
        /// </summary>
        internal void HandleChangeToGasCloudDiameter(LengthPoint newGasCloudLo, LengthPoint newGasCloudHi, bool inProjectOnly = true)
        {
            // If we're in DetectUtility, simply make the change
            if (Application.Current.MainWindow == null)
            {
                // With no main window, both sizes are stored, and nothing is notified
                // or recalculated.
                gasCloudDiameterLengthPoint = newGasCloudLo; 
                gasCloudDiameterHiAlarm = newGasCloudHi;
                return;
            }

            // Stealth update and simple if only updating objects in the project and this risk grade isn't in the project
            if (inProjectOnly && !Project.Current.RiskGrades.Contains(this))
            {
                // A grade outside the project stores both sizes and notifies, but touches no zone
                // or detector.
                gasCloudDiameterLengthPoint = newGasCloudLo;
                gasCloudDiameterHiAlarm = newGasCloudHi;
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "GasCloudDiameterLoAlarm");
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "GasCloudDiameterHiAlarm");
                return;
            }

            // Find detectors and results that depend on this cloud diameter
            List<Detector> relv = GasType == GasType.Combustible ? Project.Current.GasProject.CombustiblePointAndOpenPathDetectors : Project.Current.GasProject.ToxicPointAndOpenPathDetectors;

            // Copy the old reference
            CoverageReference oldRef = GetReference(false);

            // Change the cloud diameters
            gasCloudDiameterLengthPoint = newGasCloudLo;
            gasCloudDiameterHiAlarm = newGasCloudHi;

            // Get the new reference
            CoverageReference newRef = GetReference(false);

            // Update the interface
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasCloudDiameterLoAlarm");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasCloudDiameterHiAlarm");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasDescription");

            // Some dictionary key handling for GasZones only
            if (Project.Current.RiskGrades.Contains(this))
            {
                // Determine whether another risk grade has the same coverage reference
                // If so, do not remove the dictionary entry, leave that for the other risk grade's change handling event
                Boolean otherRG = Project.Current.RiskGrades.Any(rg => rg != this && rg.GetReference(false).Equals(oldRef));

                // Update non-default zones
                foreach (CommonZone mapping in Project.Current.GasProject.GasZones)
                {
                    // Mark mapping model for updating
                    if (IsDefault) mapping.IsUpToDate = false; else mapping.SetUpToDateStealth(false);

                    // Remove the old coverage results entry from the mapping for this risk grade
                    // Check first to see if it's still there (it is removed in subzone RemoveEvaluationPoints() method)
                    if (!otherRG && mapping.PointVisibility.ContainsKey(oldRef)) mapping.PointVisibility.Remove(oldRef);

                    // Initialize coverage results tables for the new risk grade
                    if (!mapping.PointVisibility.ContainsKey(newRef)) mapping.PointVisibility.Add(newRef, new sbyte[mapping.BaseZone.numPoints]);

                    // Mark subzones for this risk grade for updating
                    mapping.BaseZone.Subzones.Where(sz => sz.RiskGrade == this).ToList().ForEach(sz => sz.IsUpToDate = false);
                }
            }

            // If this risk grade is the default, update the view port
            if (IsDefault)
            {
                foreach (Detector detector in relv)
                {
                    // A line detector's effective radius depends on the grade, so it is recomputed
                    // before the detector is redrawn.
                    if (detector is Detect3D.GasMapping.LineGasDetector) (detector as Detect3D.GasMapping.LineGasDetector).SetEffectiveRadius();
                    detector.RefreshEntities();
                }
            }
        }

        /// <summary>
        /// Handle a change to the gas cloud type (toxic or combustible).
        /// </summary>
        internal void HandleChangeToGasCloudType(GasType newType, bool inProjectOnly = true)
        {
            // If we're in DetectUtility, simply make the change
            if (Application.Current.MainWindow == null) { gasType = newType; return; }

            // Copy the old reference
            CoverageReference oldRef = GetReference(false);

            // Change the gas type
            gasType = newType;

            // Get the new reference
            CoverageReference newRef = GetReference(false);

            // Update the interface
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasType");

            // The numeric value is carried over under the new type. For example, 100 stays 100
            // when the unit changes with the type.
            gasCloudConcentration = new GasConcentration(GasCloudConcentration.Value, gasType);

            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasCloudConcentration");

            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasDescription");

            // Stealth update if only updating objects in the project and this risk grade isn't in the project
            if (inProjectOnly && !Project.Current.RiskGrades.Contains(this)) return;

            // Some dictionary key handling for GasZones only
            if (Project.Current.RiskGrades.Contains(this))
            {
                // Determine whether another risk grade has the same coverage reference
                // If so, do not remove the dictionary entry, leave that for the other risk grade's change handling event
                Boolean otherRG = Project.Current.RiskGrades.Any(rg => rg != this && rg.GetReference(false).Equals(oldRef));

                // Update non-default zones
                foreach (CommonZone mapping in Project.Current.GasProject.GasZones)
                {
                    // Mark mapping model for updating
                    if (IsDefault) mapping.IsUpToDate = false; else mapping.SetUpToDateStealth(false);

                    // Remove the old coverage results entry from the mapping for this risk grade
                    // Check first to see if it's still there (it is removed in subzone RemoveEvaluationPoints() method)
                    if (!otherRG && mapping.PointVisibility.ContainsKey(oldRef)) mapping.PointVisibility.Remove(oldRef);

                    // Initialize coverage results tables for the new risk grade
                    if (!mapping.PointVisibility.ContainsKey(newRef)) mapping.PointVisibility.Add(newRef, new sbyte[mapping.BaseZone.numPoints]);

                    // Mark subzones for this risk grade for updating
                    mapping.BaseZone.Subzones.Where(sz => sz.RiskGrade == this).ToList().ForEach(sz => sz.IsUpToDate = false);
                }
            }

            // If this risk grade is the default, update the view port
            if (IsDefault)
            {
                foreach (Detector detector in Project.Current.GasProject.PointAndOpenPathDetectors)
                {
                    if (detector is Detect3D.GasMapping.LineGasDetector) (detector as Detect3D.GasMapping.LineGasDetector).SetEffectiveRadius();
                    detector.RefreshEntities();
                }
            }
        }

        /// <summary>
        /// Handle a change to the gas cloud concentration.
        /// </summary>
        internal void HandleChangeToGasCloudConcentration(bool inProjectOnly = true)
        {
            // If we're in DetectUtility, simply make the change
            if (Application.Current.MainWindow == null)
            {
                // The setter has already stored the value, so there is nothing more to do without
                // a main window.
                return;
            }

            // Stealth update if only updating objects in the project and this risk grade isn't in the project
            if (inProjectOnly && !Project.Current.RiskGrades.Contains(this)) return;

            // Update non-default GasZones (dictionary keys are moved by the concentration setter)
            if (Project.Current.RiskGrades.Contains(this))
            {
                foreach (CommonZone mapping in Project.Current.GasProject.GasZones)
                {
                    // Mark mapping model for updating
                    if (IsDefault) mapping.IsUpToDate = false; else mapping.SetUpToDateStealth(false);

                    // Mark subzones for this risk grade for updating
                    mapping.BaseZone.Subzones.Where(sz => sz.RiskGrade == this).ToList().ForEach(sz => sz.IsUpToDate = false);
                }
            }

            // If this risk grade is the default, update the view port
            if (IsDefault)
            {
                foreach (Detector detector in Project.Current.GasProject.PointAndOpenPathDetectors)
                {
                    if (detector is Detect3D.GasMapping.LineGasDetector) (detector as Detect3D.GasMapping.LineGasDetector).SetEffectiveRadius();
                    detector.RefreshEntities();
                }
            }

            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "GasDescription");
        }

        /// <summary>
        /// Moves the gas coverage results tables from the old reference to the current one.
        /// </summary>
        private void RekeyGasResults(CoverageReference oldRef)
        {
            if (Application.Current.MainWindow == null || !Project.Current.RiskGrades.Contains(this)) return;

            CoverageReference newRef = GetReference(false);
            Boolean otherRG = Project.Current.RiskGrades.Any(rg => rg != this && rg.GetReference(false).Equals(oldRef));

            foreach (CommonZone mapping in Project.Current.GasProject.GasZones)
            {
                if (!otherRG && mapping.PointVisibility.ContainsKey(oldRef)) mapping.PointVisibility.Remove(oldRef);
                if (!mapping.PointVisibility.ContainsKey(newRef)) mapping.PointVisibility.Add(newRef, new sbyte[mapping.BaseZone.numPoints]);
            }
        }
        #endregion
        #region Other Functions

        public override string ToString()
        {
            return Name;
        }

        internal CoverageReference GetReference(bool forFire)
        {
            // The fire key depends only on the multiplier, so two grades with the same multiplier
            // share fire results.
            if (forFire) return new CoverageReference(CoverageType.Fire, FOVMultiplier, 0, 0);

            // The gas key packs type, two diameters and concentration, chosen by voting. With low
            // 5 m, high 3 m and 100: HiHi gives (3, 100, 3), LoLo gives (5, 100, 5), any
            // other voting gives (5, 100, 3). Grades with equal values share one key, and so share
            // one results table.
            return new CoverageReference((GasType == GasType.Combustible) ? CoverageType.CombustibleGas : CoverageType.ToxicGas,
                Voting == VotingLogic.HiHi ? GasCloudDiameterHiAlarm.Value : GasCloudDiameterLoAlarm.Value, GasCloudConcentration.Value,
                Voting == VotingLogic.LoLo ? GasCloudDiameterLoAlarm.Value : GasCloudDiameterHiAlarm.Value);
        }

        /// <summary>
        /// Gets the distinct list of risk grade coverage results.
        /// </summary>
        internal static List<CoverageReference> DistinctReferences(bool forFire)
        {
            // Grades that produce equal references collapse to one entry here, so shared results
            // are listed once.
            return Project.Current.RiskGrades.ToList().Select(r => r.GetReference(forFire)).Distinct().ToList();
        }
        #endregion
    }
}
