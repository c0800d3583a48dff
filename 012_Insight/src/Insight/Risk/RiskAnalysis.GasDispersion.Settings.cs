/*
 * Holds the editable settings for optimizing gas detector placement in a risk analysis: candidate
 * point and open-path locations, included monitor groups, coverage targets, detection thresholds,
 * voting and initial layout options. The analysis constructor seeds the candidates from the
 * current CFD project, and the copy constructor takes them from another settings object. Both
 * constructors pick detection thresholds from the detected gas's LFL: percent LEL for a flammable
 * gas, ppm when the LFL is zero. Each property setter raises PropertyChanged so a bound property
 * grid stays in step. AddToMonitorSets and RemoveFromMonitorSets resync the selected lists after
 * project monitors change, and OnDeserialization fills in high thresholds that are missing from
 * loaded data.
 */
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common.Units;
using Insight.Risk.Optimization;
using Insight.UserInterface.Custom_Editors;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Detect3D.UserInterface.Optimization;
using Insight.CFD.UserInterface;

namespace Insight.Risk
{
    /// <summary>
    /// Marked serializable so the settings can be saved with the analysis. The PropertyChanged
    /// event is excluded from serialization further down, and IDeserializationCallback lets the
    /// object repair older data once loading has finished.
    /// </summary>
    [Serializable]
    public class GasDetectorOptimizationSettings : INotifyPropertyChanged, IDeserializationCallback
    {

        private List<MonitorPoint> detectorLocations = new List<MonitorPoint>();
        private List<MonitorLine> openPathDetectors = new List<MonitorLine>();

        private List<MonitorGroup> monitorGroups = new List<MonitorGroup>();

        private OptimizationAlgorithm algorithm;

        private RiskDataType type;
        /// <summary>
        /// Backing value for CoverageTargetAlarm, edited with a PercentEditor. It starts at 90,
        /// while the control target starts at 0.
        /// </summary>
        private double coverageTarget1ooN = 90;
        private double coverageTarget2ooN;

        private Fluid detectedGas;

        /// <summary>
        /// These four threshold defaults (20 and 60 percent LEL for point detectors, 1 and 5 for
        /// open-path line integrals) are kept for flammable gases. The constructors replace them
        /// with ppm values when the detected gas has an LFL of zero.
        /// </summary>
        private Common.Units.GasConcentration detectionLevel = new GasConcentration(20, GasConcentrationUnit.percentLEL);
        private Common.Units.GasConcentration detectionLevelHi = new GasConcentration(60, GasConcentrationUnit.percentLEL);
        private AlarmVoting alarmVoting;
        private ControlVoting controlVoting;

        private Common.Units.GasConcentrationLineIntegral openPathDetectionLevel = new GasConcentrationLineIntegral(1, GasConcentrationUnit.percentLEL);
        private Common.Units.GasConcentrationLineIntegral openPathDetectionLevelHi = new GasConcentrationLineIntegral(5, GasConcentrationUnit.percentLEL);

        private bool isValid;

        private InitialLayoutOptions initialLayoutOption;
        private DetectorSet initialLayout;
        private bool automateDetectorCount = true; // default = true.
        /// <summary>
        /// The field defaults to 1, and the MaxDetectorsPerLocation accessors also clamp it to at
        /// least 1.
        /// </summary>
        private int maxDetectorsPerLocation = 1;

        private int initialDetectorCount = 5; // Total number of detectors to start the initial layout with.

        /// <summary>
        /// Sets nothing beyond the field initializers, so AllPossibleDetectorLocations and
        /// DetectedGas stay null until assigned.
        /// </summary>
        internal GasDetectorOptimizationSettings() 
        {
            
        }

        internal GasDetectorOptimizationSettings(RiskAnalysis analysis)
        {
            // Starts with every monitor point, monitor line and group in the current CFD project
            // selected. Each ToList call makes a separate list, so later edits here leave the
            // project's collections alone.
            PointDetectorLocations = CFDProject.CurrentCFDProject.MonitorPoints.ToList();
            OpenPathDetectorLocations = CFDProject.CurrentCFDProject.MonitorLines.ToList();
            MonitorGroups = CFDProject.CurrentCFDProject.MonitorGroups.ToList();
            // AllPossibleDetectorLocations wraps every candidate once, point detectors first and
            // open-path detectors after them. For example, 12 points and 3 lines give 15 wrappers.
            AllPossibleDetectorLocations = new DetectorSet(analysis);
            foreach(var point in PointDetectorLocations)
            {
                AllPossibleDetectorLocations.Add(new Optimization.PointDetectorWrapper(point));
            }
            foreach(var openPath in OpenPathDetectorLocations)
            {
                AllPossibleDetectorLocations.Add(new Optimization.OpenPathDetectorWrapper(openPath));
            }
            // The gas comes from the analysis variable. A volume-fraction variable supplies its
            // fluid directly, and a flammable-gas variable supplies its average flammable mixture.
            // The LFL test below reads detectedGas, so one of these branches has to assign it.
            if (analysis.Variable is VolumeFractionPostVariable)
            {
                detectedGas = (analysis.Variable as VolumeFractionPostVariable).Fluid;
            }
            else if (analysis.Variable is FlammableGasPostVariable)
            {
                detectedGas = (analysis.Variable as FlammableGasPostVariable).GetAverageFlammableMixture();
            }
            // If not flammable gas, default concentration detection limits set to 100 ppm and 300 ppm.
            if(detectedGas.LFL.Value == 0)
            {
                DetectionLevelLo = new GasConcentration(100, GasConcentrationUnit.ppm);
                DetectionLevelHi = new GasConcentration(300, GasConcentrationUnit.ppm);
                OpenPathDetectionLevelLo = new GasConcentrationLineIntegral(10000, GasConcentrationUnit.ppm);
                OpenPathDetectionLevelHi = new GasConcentrationLineIntegral(50000, GasConcentrationUnit.ppm);
            }

            // The initial count equals the number of candidate locations, e.g. 12 points plus 3
            // lines gives 15.
            InitialDetectorCount = (PointDetectorLocations.Count + OpenPathDetectorLocations.Count);
        }

        /// <summary>
        /// Copies the settings of another instance for a new analysis. The location and group lists
        /// are new List objects holding the same elements, so adding or removing items in one
        /// instance leaves the other alone. The detected gas is read again from the new analysis,
        /// because the copied thresholds are only valid if their units suit that gas.
        /// </summary>
        internal GasDetectorOptimizationSettings(GasDetectorOptimizationSettings another, RiskAnalysis analysis)
        {
            Algorithm = another.Algorithm;
            CoverageTargetAlarm = another.CoverageTargetAlarm;
            CoverageTargetControl = another.CoverageTargetControl; 
            Type = another.Type;
            InitialLayoutOption = another.InitialLayoutOption;
            AutomateDetectorCount = another.AutomateDetectorCount;
            PointDetectorLocations = new List<MonitorPoint>(another.PointDetectorLocations);
            OpenPathDetectorLocations = new List<MonitorLine>(another.OpenPathDetectorLocations); 
            MonitorGroups = new List<MonitorGroup>(another.MonitorGroups);
            AllPossibleDetectorLocations = new DetectorSet(another.AllPossibleDetectorLocations);
            InitialDetectorCount = another.InitialDetectorCount;
            MaxDetectorsPerLocation = another.MaxDetectorsPerLocation;

            if (analysis.Variable is VolumeFractionPostVariable)
            {
                detectedGas = (analysis.Variable as VolumeFractionPostVariable).Fluid;
            }
            else if (analysis.Variable is FlammableGasPostVariable)
            {
                detectedGas = (analysis.Variable as FlammableGasPostVariable).GetAverageFlammableMixture();
            }

            // The source thresholds are kept only when their unit matches the new gas: percent LEL
            // for LFL > 0, or ppm for LFL == 0. Only DetectionLevelLo's unit is tested, and the
            // other three follow it. If the source used percent LEL but the new gas has LFL 0, the
            // next branch sets 100/300 ppm. If the source used ppm and the new gas is flammable,
            // the last branch sets 20/60 percent LEL.
            if ((detectedGas.LFL.Value > 0 && another.DetectionLevelLo.Unit == GasConcentrationUnit.percentLEL) || (detectedGas.LFL.Value == 0 && another.DetectionLevelLo.Unit == GasConcentrationUnit.ppm))
            {
                // Each kept threshold is built with new, so the two settings objects do not share
                // the same threshold instances.
                DetectionLevelLo = new GasConcentration(another.DetectionLevelLo);
                DetectionLevelHi = new GasConcentration(another.DetectionLevelHi);
                OpenPathDetectionLevelLo = new GasConcentrationLineIntegral(another.OpenPathDetectionLevelLo);
                OpenPathDetectionLevelHi = new GasConcentrationLineIntegral(another.OpenPathDetectionLevelHi);
            }
            else if(detectedGas.LFL.Value == 0) // If not flammable gas, default concentration detection limits set to 100 ppm and 300 ppm.
            {
                DetectionLevelLo = new GasConcentration(100, GasConcentrationUnit.ppm);
                DetectionLevelHi = new GasConcentration(300, GasConcentrationUnit.ppm);
                OpenPathDetectionLevelLo = new GasConcentrationLineIntegral(10000, GasConcentrationUnit.ppm);
                OpenPathDetectionLevelHi = new GasConcentrationLineIntegral(50000, GasConcentrationUnit.ppm);
            }
            else // If flammable gas, default concentration detection limits set a 20% LFL and 60% LFL.
            {
                DetectionLevelLo = new GasConcentration(20, GasConcentrationUnit.percentLEL);
                DetectionLevelHi = new GasConcentration(60, GasConcentrationUnit.percentLEL);
                OpenPathDetectionLevelLo = new GasConcentrationLineIntegral(1, GasConcentrationUnit.percentLEL);
                OpenPathDetectionLevelHi = new GasConcentrationLineIntegral(5, GasConcentrationUnit.percentLEL);
            }            
        }

        [Category("Algorithm")]
        [DisplayName("Optimization Algorithm")]
        [Description("Sets the algorithm to use.")]
        public OptimizationAlgorithm Algorithm
        {
            get { return algorithm; }
            // Setters like this one raise PropertyChanged after every assignment, even when the
            // value is unchanged, because the old value is never compared.
            set { algorithm = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Algorithm"); }
        }

        /// <summary>
        /// PropertyOrder sets the row order inside each property grid category: Alarm Target 1,
        /// Control Target 2, Target Basis 3.
        /// </summary>
        [Category("Required Coverage")]
        [DisplayName("Target Basis")]
        [Description("Sets the basis for the coverage target.")]
        [PropertyOrder(3)]
        public RiskDataType Type
        {
            get { return type; }
            set { type = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Type"); }
        }

        [Category("Detector Setup")]
        [DisplayName("Point Detector Locations")]
        [Description("The possible locations for point gas detectors.")]
        [PropertyOrder(1)]
        [Editor(typeof(MonitorPointListEditor), typeof(MonitorPointListEditor))]
        public List<MonitorPoint> PointDetectorLocations
        {
            // The getter returns the live list. Changing its items in place raises no
            // notification, but assigning a new list through the setter does.
            get { return detectorLocations; }
            set  {detectorLocations = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "PointDetectorLocations"); }
        }

        [Category("Detector Setup")]
        [DisplayName("Open-Path Detector Locations")]
        [Description("The possible locations for open-path detectors.")]
        [PropertyOrder(2)]
        [Editor(typeof(MonitorLineListEditor), typeof(MonitorLineListEditor))]
        public List<MonitorLine> OpenPathDetectorLocations
        {
            get { return openPathDetectors; }
            set { openPathDetectors = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "OpenPathDetectorLocations"); }
        }

        [Category("Detector Setup")]
        [DisplayName("Included Groups")]
        [Description("The monitor groups included in the optimization.")]
        [PropertyOrder(3)]
        [Editor(typeof(MonitorGroupListEditor), typeof(MonitorGroupListEditor))]
        public List<MonitorGroup> MonitorGroups
        {
            get { return monitorGroups;  }
            set { monitorGroups = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "MonitorGroups"); }
        }

        [Category("Required Coverage")]
        [DisplayName("Alarm Target")]
        [Description("The performance target of the detector layout for alarm action")]
        [PropertyOrder(1)]
        [Editor(typeof(PercentEditor), typeof(PercentEditor))]
        public double CoverageTargetAlarm
        {
            get { return coverageTarget1ooN; }
            set { coverageTarget1ooN = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "CoverageTargetAlarm"); }
        }

        [Category("Required Coverage")]
        [DisplayName("Control Target")]
        [Description("The performance target of the detector layout for control action")]
        [PropertyOrder(2)]
        [Editor(typeof(PercentEditor), typeof(PercentEditor))]
        public double CoverageTargetControl
        {
            get { return coverageTarget2ooN; }
            set { coverageTarget2ooN = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "CoverageTargetControl"); }
        }

        /// <summary>
        /// Read-only, since it is set only by the constructors from the analysis variable. It is
        /// shown in the grid for information only.
        /// </summary>
        [Category("Detector Setup")]
        [DisplayName("Detected Gas")]
        [Description("The gas detected by the detectors.")]
        [PropertyOrder(4)]
        public Fluid DetectedGas { get { return detectedGas; } }

        [Category("Detector Setup")]
        [DisplayName("Point Alarm (Lo)")]
        [Description("The detection level (low) of the point gas detectors.")]
        [PropertyOrder(5)]
        [Editor(typeof(ConcentrationEditor), typeof(ConcentrationEditor))]
        public Common.Units.GasConcentration DetectionLevelLo
        {
            get { return detectionLevel; }
            set { detectionLevel = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "DetectionLevelLo"); }
        }

        [Category("Detector Setup")]
        [DisplayName("Point Alarm (Hi)")]
        [Description("The detection level (high) of the point gas detectors.")]
        [PropertyOrder(6)]
        [Editor(typeof(ConcentrationEditor), typeof(ConcentrationEditor))]
        public Common.Units.GasConcentration DetectionLevelHi
        {
            get { return detectionLevelHi; }
            set { detectionLevelHi = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "DetectionLevelHi"); }
        }

        [Category("Detector Setup")]
        [DisplayName("Open-Path Alarm (Lo)")]
        [Description("The detection level (low) of the open-path gas detectors.")]
        [PropertyOrder(7)]
        [Editor(typeof(ConcentrationLengthEditor), typeof(ConcentrationLengthEditor))]
        public Common.Units.GasConcentrationLineIntegral OpenPathDetectionLevelLo
        {
            get { return openPathDetectionLevel; }
            set { openPathDetectionLevel = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "OpenPathDetectionLevelLo"); }
        }

        [Category("Detector Setup")]
        [DisplayName("Open-Path Alarm (Hi)")]
        [Description("The detection level (high) of the open-path gas detectors.")]
        [PropertyOrder(8)]
        [Editor(typeof(ConcentrationLengthEditor), typeof(ConcentrationLengthEditor))]
        public Common.Units.GasConcentrationLineIntegral OpenPathDetectionLevelHi
        {
            get { return openPathDetectionLevelHi; }
            set { openPathDetectionLevelHi = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "OpenPathDetectionLevelHi"); }
        }

        [Category("Detector Setup")]
        [DisplayName("Alarm Voting")]
        [Description("The response required from the detectors to trigger an alarm action.")]
        [PropertyOrder(9)]
        public AlarmVoting AlarmVoting
        {
            get { return alarmVoting; }
            set { alarmVoting = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "AlarmVoting"); }
        }


        [Category("Detector Setup")]
        [DisplayName("Control Voting")]
        [Description("The response required from the detectors to trigger an alarm action.")]
        [PropertyOrder(10)]
        public ControlVoting ControlVoting
        {
            get { return controlVoting; }
            set { controlVoting = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ControlVoting"); }
        }


        /// <summary>
        /// Browsable(false) keeps this and the other marked properties out of the property grid,
        /// though code can still set them.
        /// </summary>
        [Browsable(false)]
        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "IsValid"); }
        }

        [Category("Setup")]
        [DisplayName("Initial Layout Options")]
        [Description("Sets the actions to take with the initial layout.")]
        [Browsable(false)]
        internal InitialLayoutOptions InitialLayoutOption
        {
            get { return initialLayoutOption; }
            set { initialLayoutOption = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "IntialLayoutOption"); }
        }

        [Category("Setup")]
        [DisplayName("Initial Layout")]
        [Description("The initial detector layout.")]
        [Editor(typeof(DetectorListEditor), typeof(DetectorListEditor))]
        [Browsable(false)]
        internal DetectorSet InitialLayout
        {
            get { return initialLayout; }
            set  {  initialLayout = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "InitialLayout"); }
        }

        [Category("Setup")]
        [DisplayName("Automate Detector Count")]
        [Description("Sets whether the optimization can add or remove detectors, in order to find the minimum detector count to comply with the target coverage.")]
        internal bool AutomateDetectorCount
        {
            get { return automateDetectorCount; }
            set { automateDetectorCount = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "AutomateDetectorCount"); }
        }

        [Category("Restrictions")]
        [DisplayName("Max. Detectors per Location")]
        [Description("The maximum number of detectors that are allowed at each location, where possible. Set this to 1 to avoid 'doubling-up' of detectors.")]
        internal int MaxDetectorsPerLocation
        {
            // Clamped on read as well as write, so a stored value below 1 still reads as 1.
            // Setting -3 or 0 stores 1.
            get { return Math.Max(maxDetectorsPerLocation, 1); }
            set { maxDetectorsPerLocation = Math.Max(value, 1); NotifyPropertyChanged.Raise(PropertyChanged, this, "MaxDetectorsPerLocation"); }
        }

        [Category("Setup")]
        [DisplayName("Initial Detector Count")]
        [Description("The number of detectors added to each initial layout. This must be greater than, or equal to, the number of detectors specified in the initial layout.")]
        [Browsable(false)]

        internal int InitialDetectorCount
        {
            get { return initialDetectorCount; }
            set { initialDetectorCount = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "InitialDetectorCount"); }
        }

        /// <summary>
        /// The private setter means only the constructors fill this set. It covers every candidate
        /// location, whatever the group filter.
        /// </summary>
        [Browsable(false)]
        public DetectorSet AllPossibleDetectorLocations { get; private set; }
       

#region Extended
        /// <summary>
        /// Returns only the point locations whose Group is in MonitorGroups, compared with the
        /// group type's default equality. Grouping changes the order: groups appear in the order of
        /// their first member, with original order kept inside a group. For example, A(g1), B(g2),
        /// C(g1) with both groups selected gives A, C, B. Points with a null Group are kept only if
        /// MonitorGroups contains null.
        /// </summary>
        public List<MonitorPoint> GroupFilteredPointDetectorLocations()
        {
            var groups = PointDetectorLocations.GroupBy(d => d.Group).ToList();
            List<MonitorPoint> filteredPointDetectors = new List<MonitorPoint>();

            foreach(var group in groups)
            {
                if(MonitorGroups.Contains(group.Key))
                {
                    filteredPointDetectors.AddRange(group.ToList());
                }
            }          
            return filteredPointDetectors;
        }

        /// <summary>
        /// Works like GroupFilteredPointDetectorLocations, applied to open-path lines, and has the
        /// same effect on order.
        /// </summary>
        public List<MonitorLine> GroupFilteredOpenPathDetectorLocations()
        {
            var groups = OpenPathDetectorLocations.GroupBy(d => d.Group).ToList();
            List<MonitorLine> filteredOpenPathDetectors = new List<MonitorLine>();

            foreach (var group in groups)
            {
                if (MonitorGroups.Contains(group.Key))
                {
                    filteredOpenPathDetectors.AddRange(group.ToList());
                }
            }
            return filteredOpenPathDetectors;
        }


        /// <summary>
        /// Called when monitors or a group have been added to the project. The type filters split
        /// the supplied monitors into points and lines, and a null list skips both.
        /// </summary>
        internal void AddToMonitorSets(List<Monitor> monitors = null, MonitorGroup group = null)
        {
            var points = monitors != null ? monitors.Where(m => m is MonitorPoint).Select(m => m as MonitorPoint).ToList() : null;
            var openPaths = monitors != null ? monitors.Where(m => m is MonitorLine).Select(m => m as MonitorLine).ToList() : null;
            
            // The project's count already includes the new monitors. If the selection plus the new
            // points equals it, every other point was already selected, so the list becomes the
            // full project list again. For example, 8 selected + 2 new == 10 in the project. A
            // partial selection is left as it was, and the new points are not added to it.
            if(points != null && PointDetectorLocations.Count + points.Count == CFDProject.CurrentCFDProject.MonitorPoints.Count)
            {
                PointDetectorLocations = CFDProject.CurrentCFDProject.MonitorPoints.ToList();
            }
            // This notification is raised whether or not the list was replaced, so bound editors
            // re-read the selection either way.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PointDetectorLocations");
            
            if(openPaths != null && OpenPathDetectorLocations.Count + openPaths.Count == CFDProject.CurrentCFDProject.MonitorLines.Count)
            {
                OpenPathDetectorLocations = CFDProject.CurrentCFDProject.MonitorLines.ToList();
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "OpenPathDetectorLocations");

            // The same rule for groups, for one added group. If all other groups were selected,
            // the new group is selected too. Otherwise the selection stays the same.
            if(group != null && MonitorGroups.Count + 1 == CFDProject.CurrentCFDProject.MonitorGroups.Count)
            {
                MonitorGroups = CFDProject.CurrentCFDProject.MonitorGroups.ToList();
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MonitorGroups");
        }

        /// <summary>
        /// Called when monitors or a group have been removed from the project, with the project's
        /// counts already reduced. Except drops the removed items and also removes duplicates from
        /// what remains.
        /// </summary>
        internal void RemoveFromMonitorSets(List<Monitor> monitors = null, MonitorGroup group = null)
        {
            var points = monitors != null ? monitors.Where(m => m is MonitorPoint).Select(m => m as MonitorPoint).ToList() : null;
            var openPaths = monitors != null ? monitors.Where(m => m is MonitorLine).Select(m => m as MonitorLine).ToList() : null;

            // The removed points are filtered out only when the selection holds exactly the
            // project's remaining points plus the removed ones. For example, 10 selected == 8
            // remaining + 2 removed. With any other count, the list is left as it is.
            if (points != null && PointDetectorLocations.Count == CFDProject.CurrentCFDProject.MonitorPoints.Count + points.Count)
            {
                PointDetectorLocations = PointDetectorLocations.Except(points).ToList();
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PointDetectorLocations");

            if (openPaths != null && OpenPathDetectorLocations.Count == CFDProject.CurrentCFDProject.MonitorLines.Count + openPaths.Count)
            {
                OpenPathDetectorLocations = OpenPathDetectorLocations.Except(openPaths).ToList();
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "OpenPathDetectorLocations");

            // The same count check for a single removed group. It is excluded only when the
            // selection held one more group than the project now has.
            if(group != null && MonitorGroups.Count == CFDProject.CurrentCFDProject.MonitorGroups.Count + 1)
            {
                MonitorGroups = MonitorGroups.Except(new List<MonitorGroup>() { group }).ToList();
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MonitorGroups");
        }
#endregion  

        #region ISerialisable
        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated delegate field. This
        /// keeps subscribers such as UI objects out of the serialized graph, and it leaves the
        /// event null after loading until handlers subscribe again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        //Upgrading to new release where open-path specific Hi thresholds were not specified.
        public void OnDeserialization(object sender)
        {
            // A null high threshold means the saved data predates the high thresholds, and this is
            // the only case handled. The new values follow the unit of the loaded
            // DetectionLevelLo: percent LEL gives 60 and 5, and anything else gives the ppm values
            // 300 and 50000.
            if (DetectionLevelHi == null) 
            {
                if (DetectionLevelLo.Unit == GasConcentrationUnit.percentLEL)
                {
                    DetectionLevelHi = new Common.Units.GasConcentration(60, GasConcentrationUnit.percentLEL);
                    OpenPathDetectionLevelHi = new GasConcentrationLineIntegral(5, GasConcentrationUnit.percentLEL);
                }
                else
                {
                    DetectionLevelHi = new Common.Units.GasConcentration(300, GasConcentrationUnit.ppm);
                    OpenPathDetectionLevelHi = new GasConcentrationLineIntegral(50000, GasConcentrationUnit.ppm);
                }

                // Data that gets the high-threshold defaults also gets Lo alarm voting and LoLo
                // control voting. Data that already had a high threshold keeps its loaded voting
                // values.
                this.AlarmVoting = AlarmVoting.Lo;
                this.ControlVoting = ControlVoting.LoLo;
            }
        }
        #endregion
    }
}
