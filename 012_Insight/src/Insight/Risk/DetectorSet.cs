/*
 * Holds one gas detector layout as a list of detector wrappers tied to a risk analysis, and keeps
 * the derived detection results in step with it. Every add or remove goes through Regen. Regen
 * takes the union of the simulations each detector sees at the Lo and Hi levels, then applies the
 * alarm and control voting rules. From those lists it builds the Alarm and Control effectiveness
 * values and raises change events. The set can also reorder its detectors greedily against
 * coverage targets and export the layout to files. For binary serialization, detected simulations
 * are stored as IDs and only turned back into objects by CompleteDeserialization.
 */
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Common.Units;
using Insight.Export;
using Insight.Maths;
using Insight.Risk.Optimization;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Insight.Risk
{
    #region DetectorSet

    [Serializable]
    public class DetectorSet : List<DetectorWrapper>, ISerializable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Simulation IDs read by the deserialization constructor; they stay unresolved until
        /// CompleteDeserialization looks them up in the current CFD project.
        /// </summary>
        List<Guid> detectedSimulationsLoIDs;
        List<Guid> detectedSimulationsHiIDs;

        #region Properties

        RiskAnalysis associatedRiskAnalysis;
        internal RiskAnalysis AssociatedRiskAnalysis
        {
            get { return associatedRiskAnalysis; }
            set
            {
                associatedRiskAnalysis = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AssociatedRiskAnalysis");
            }
        }

        Effectiveness alarm = new Effectiveness();
        public Effectiveness Alarm
        {
            get { return alarm; }
            set
            {
                alarm = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Alarm");
            }
        }

        Effectiveness control= new Effectiveness();
        public Effectiveness Control
        {
            get { return control; }
            set
            {
                control = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Control");
            }
        }
        /// <summary>
        /// Percentage of the whole analysis that the alarm result covers, measured with
        /// PrimaryAnalysisType. For example, if all simulations give a total of 40 and Alarm gives
        /// 30, the result is 75. It returns 0 when there is no analysis, no Alarm, or the total is
        /// not positive.
        /// </summary>
        public double CoverageAlarm
        {
            get
            {
                if (AssociatedRiskAnalysis!=null && Alarm != null)
                {
                    var e = new Effectiveness(AssociatedRiskAnalysis, AssociatedRiskAnalysis.AllSimulations);
                    var total = e.GetValue(PrimaryAnalysisType);
                    if (total > 0)
                    {
                        return 100 * Alarm.GetValue(PrimaryAnalysisType) / total;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Same calculation as CoverageAlarm, but uses the Control effectiveness as the numerator.
        /// </summary>
        public double CoverageControl
        {
            get
            {
                if (AssociatedRiskAnalysis != null && Control != null)
                {
                    var e = new Effectiveness(AssociatedRiskAnalysis, AssociatedRiskAnalysis.AllSimulations);
                    var total = e.GetValue(PrimaryAnalysisType);
                    if (total > 0)
                    {
                        return 100 * Control.GetValue(PrimaryAnalysisType) / total;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        List<CFDSimulationWrapper> detectedSimulationsLo = new List<CFDSimulationWrapper>();
        public List<CFDSimulationWrapper> DetectedSimulationsLo
        {
            get { return detectedSimulationsLo; }
            // Also raises UndetectedSimulations, because that list is computed from
            // DetectedSimulationsLo.
            set
            {
                detectedSimulationsLo = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DetectedSimulationsLo");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "UndetectedSimulations");
            }
        }

        List<CFDSimulationWrapper> detectedSimulationsHi = new List<CFDSimulationWrapper>();
        public List<CFDSimulationWrapper> DetectedSimulationsHi
        {
            get { return detectedSimulationsHi; }
            set
            {
                detectedSimulationsHi = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DetectedSimulationsHi");
            }
        }

        /// <summary>
        /// Included simulations that no detector sees even at the Lo level. This is a fresh list on
        /// each read, and it is empty when there is no analysis.
        /// </summary>
        public List<CFDSimulationWrapper> UndetectedSimulations
        {
            get
            {
                if (AssociatedRiskAnalysis != null)
                {
                    return AssociatedRiskAnalysis.IncludedSimulations.Except(DetectedSimulationsLo).ToList();
                }
                else
                {
                    return new List<CFDSimulationWrapper>();
                }
            }
        }

        /// <summary>
        /// Written by SetDetectedAlarmAndControl; its setter raises no change event, so listeners
        /// should watch CoverageAlarm or DetectionUpdated instead.
        /// </summary>
        List<CFDSimulationWrapper> detectedAlarm = new List<CFDSimulationWrapper>();
        public List<CFDSimulationWrapper> DetectedAlarm
        {
            get { return detectedAlarm; }
            set { detectedAlarm = value; }
        }

        List<CFDSimulationWrapper> detectedControl = new List<CFDSimulationWrapper>();
        public List<CFDSimulationWrapper> DetectedControl
        {
            get { return detectedControl; }
            set { detectedControl = value; }
        }

        public GasConcentration PointAlarmSettingLo { get; set; }
        public GasConcentration PointAlarmSettingHi { get; set; }
        public GasConcentrationLineIntegral OpenPathAlarmSettingLo { get; set; }
        public GasConcentrationLineIntegral OpenPathAlarmSettingHi { get; set; }
        public AlarmVoting AlarmVoting { get; set; }
        public ControlVoting ControlVoting { get; set; }

        string name = "Detector Layout";
        public string Name
        {
            get => name;
            set
            {
                name = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Name");
            }
        }

        RiskDataType primaryAnalysisType;
        public RiskDataType PrimaryAnalysisType
        {
            get => primaryAnalysisType;
            set
            {
                primaryAnalysisType = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PrimaryAnalysisType");
            }
        }


        OptimizationAlgorithm optimizationAlgorithmUsed;
        public OptimizationAlgorithm OptimizationAlgorithmUsed
        {
            get => optimizationAlgorithmUsed;
            set
            {
                optimizationAlgorithmUsed = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "OptimizationAlgorithmUsed");
            }
        }

        string notes = "";
        public string Notes
        {
            get => notes;
            set
            {
                notes = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Notes");
            }
        }
        #endregion

        #region Constructors

        internal DetectorSet(RiskAnalysis associatedAnalysis)
        {
            AssociatedRiskAnalysis = associatedAnalysis;
        }

        /// <summary>
        /// Copies the thresholds and voting from the settings, but does not rebuild detection
        /// arrays or regenerate.
        /// </summary>
        internal DetectorSet(RiskAnalysis associatedAnalysis, GasDetectorOptimizationSettings settings)
        {
            AssociatedRiskAnalysis = associatedAnalysis;
            SetTo(settings);
        }

        /// <summary>
        /// The List copy constructor copies the wrapper references, so both sets share the same
        /// DetectorWrapper objects; Regen then rebuilds this set's own results.
        /// </summary>
        internal DetectorSet(DetectorSet another)
            : base(another)
        {
            AssociatedRiskAnalysis = another.AssociatedRiskAnalysis;
            Regen();
        }

        #endregion

        #region Methods

        /// <summary>
        /// These hide the List methods with new, so each change triggers Regen. Calls made through
        /// a List&lt;DetectorWrapper&gt; reference reach the base methods and skip Regen.
        /// </summary>
        internal new void Add(DetectorWrapper detector)
        {
            base.Add(detector);
            Regen();
        }

        internal new void AddRange(IEnumerable<DetectorWrapper> detectors)
        {
            base.AddRange(detectors);
            Regen();
        }

        internal new void Remove(DetectorWrapper detector)
        {
            base.Remove(detector);
            Regen();
        }

        /// <summary>
        /// Finds the first wrapper whose ReferenceMonitor is this monitor; if none matches, nothing
        /// changes.
        /// </summary>
        internal void Remove(Monitor detector)
        {
            var wrapper = this.FirstOrDefault(d => d.ReferenceMonitor == detector);
            if (wrapper != null) { Remove(wrapper); }
        }

        /// <summary>
        /// Passes each detector's Lo and Hi detection arrays through Utilities.ReMap with the same
        /// map and leaves null arrays alone. Callers that remap several things in a row can pass
        /// regen false and regenerate once at the end.
        /// </summary>
        internal void ReMap(List<int> map, bool regen = true)
        {
            foreach(var d in this)
            {
                if (d.DetectionArrayLo != null) { d.DetectionArrayLo = Utilities.ReMap(d.DetectionArrayLo, map); }
                if (d.DetectionArrayHi != null) { d.DetectionArrayHi = Utilities.ReMap(d.DetectionArrayHi, map); }
            }
            if (regen){ Regen(); }
        }

        /// <summary>
        /// Copies the optimisation settings into this set. New concentration objects are built from
        /// the settings values, and no regeneration happens here.
        /// </summary>
        internal void SetTo(GasDetectorOptimizationSettings settings)
        {
            PrimaryAnalysisType = settings.Type;
            AlarmVoting = settings.AlarmVoting;
            ControlVoting = settings.ControlVoting;

            PointAlarmSettingLo = new GasConcentration(settings.DetectionLevelLo);
            PointAlarmSettingHi = new GasConcentration(settings.DetectionLevelHi);
            OpenPathAlarmSettingLo = new GasConcentrationLineIntegral(settings.OpenPathDetectionLevelLo);
            OpenPathAlarmSettingHi = new GasConcentrationLineIntegral(settings.OpenPathDetectionLevelHi);
        }

        /// <summary>
        /// Point monitors get the point thresholds and line monitors get the open-path thresholds.
        /// When the analysis is not awake nothing is rebuilt and the existing arrays stay as they
        /// are.
        /// </summary>
        internal void CreateDetectionArrays()
        {
            if (AssociatedRiskAnalysis.IsAwake)
            {
                this.Where(d => d.ReferenceMonitor is MonitorPoint).ToList().ForEach(d => d.CreateDetectionArray(AssociatedRiskAnalysis, PointAlarmSettingLo, PointAlarmSettingHi));
                this.Where(d => d.ReferenceMonitor is MonitorLine).ToList().ForEach(d => d.CreateDetectionArray(AssociatedRiskAnalysis, OpenPathAlarmSettingLo, OpenPathAlarmSettingHi));
            }
        }

        /// <summary>
        /// The arrays are rebuilt before Regen collects each detector's detected simulations.
        /// </summary>
        internal void FullRegen()
        {
            CreateDetectionArrays();
            Regen();
        }

        /// <summary>
        /// Passing false refreshes only the Lo and Hi union lists and leaves Alarm, Control and the
        /// events untouched. Without an associated analysis, the unions keep their previous values.
        /// </summary>
        internal void Regen(bool recalculateAlarmAndControl = true)
        {
            if (AssociatedRiskAnalysis != null)
            {
                // Distinct removes a simulation seen by several detectors, so each one appears
                // once in the union.
                DetectedSimulationsLo = this.SelectMany(d => d.GetDetectedSimulationsLo(AssociatedRiskAnalysis)).Distinct().ToList();
                DetectedSimulationsHi = this.SelectMany(d => d.GetDetectedSimulationsHi(AssociatedRiskAnalysis)).Distinct().ToList();
            }
            if (recalculateAlarmAndControl)
            {
                SetDetectedAlarmAndControl();
            }
        }

        /// <summary>
        /// Works out which simulations trigger alarm and control under the current voting, then
        /// rebuilds Alarm and Control and notifies listeners. When AlarmVoting is neither Hi nor
        /// Lo, DetectedAlarm keeps its previous list.
        /// </summary>
        internal void SetDetectedAlarmAndControl()
        {
            if (AlarmVoting == AlarmVoting.Hi)
            {
                DetectedAlarm = new List<CFDSimulationWrapper>(DetectedSimulationsHi);
            }
            else if (AlarmVoting == AlarmVoting.Lo)
            {
                DetectedAlarm = new List<CFDSimulationWrapper>(DetectedSimulationsLo);
            }

            if (ControlVoting == ControlVoting.Hi)
            {
                DetectedControl = new List<CFDSimulationWrapper>(DetectedSimulationsHi);
            }
            else
            {
                // Voting that needs two detections has to know which detectors saw each
                // simulation. So every simulation in AllSimulations gets its own detector list at
                // each level. Every simulation a detector reports must be one of those keys, or
                // the dictionary indexer throws.
                var simulations = AssociatedRiskAnalysis.AllSimulations;
                var wrapperDetectionLo = new Dictionary<CFDSimulationWrapper, List<DetectorWrapper>>(simulations.Count);
                var wrapperDetectionHi = new Dictionary<CFDSimulationWrapper, List<DetectorWrapper>>(simulations.Count);
                foreach (var sim in simulations)
                { 
                    wrapperDetectionLo.Add(sim, new List<DetectorWrapper>());
                    wrapperDetectionHi.Add(sim, new List<DetectorWrapper>());
                }
                foreach (var detector in this)
                {
                    List<CFDSimulationWrapper> detectionListHi = detector.GetDetectedSimulationsHi(AssociatedRiskAnalysis);
                    var detectionListLo = detector.GetDetectedSimulationsLo(AssociatedRiskAnalysis);
                    foreach(var sim in detectionListHi) { wrapperDetectionHi[sim].Add(detector); }
                    foreach (var sim in detectionListLo) { wrapperDetectionLo[sim].Add(detector); }
                }

                // LoLo needs two or more distinct detectors at the Lo level. For example, A and B
                // both at Lo counts, while A alone does not.
                if (ControlVoting == ControlVoting.LoLo)
                {
                    DetectedControl = wrapperDetectionLo.Where(kvp => kvp.Value.Count >= 2).Select(kvp => kvp.Key).ToList();
                }
                else if (ControlVoting == ControlVoting.HiHi)
                {
                    DetectedControl = wrapperDetectionHi.Where(kvp => kvp.Value.Count >= 2).Select(kvp => kvp.Key).ToList();
                }
                else if (ControlVoting == ControlVoting.HiLo)
                {
                    // At least one detector must reach Hi, plus a Lo detection from a different
                    // detector. For example, A at Hi and B at Lo only counts, as do A and B both at
                    // Hi, while A alone at both levels does not.
                    DetectedControl = simulations.Where(w => wrapperDetectionHi[w].Any(h => wrapperDetectionLo[w].Any(l => !Equals(l, h)))).ToList();
                }
                else if (ControlVoting == ControlVoting.HiLoLo)
                {
                    // One detector at Hi is enough; otherwise two detectors at Lo are needed.
                    // Unlike HiLo, a single detector that reaches Hi counts on its own.
                    DetectedControl = simulations.Where(w => wrapperDetectionHi[w].Count >= 1 || wrapperDetectionLo[w].Count >= 2).ToList();
                }

            }
            

            // Alarm and Control are rebuilt every time, so any Effectiveness read earlier goes
            // stale after this call.
            Alarm = new Effectiveness(AssociatedRiskAnalysis, DetectedAlarm);
            Control = new Effectiveness(AssociatedRiskAnalysis, DetectedControl);

            NotifyPropertyChanged.Raise(PropertyChanged, this, "CoverageAlarm");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CoverageControl");
            // DetectionUpdated is raised with null event args.
            DetectionUpdated?.Invoke(this, null);
        }

        /// <summary>
        /// from empty, add detectors one by one in order and report effectiveness at each step
        /// </summary>
        internal void GetCoverageHistories(RiskDataType type, out List<double> coverageAlarm, out List<double> coverageControl)
        {
            // The denominator is the effectiveness of all simulations for the requested type, not
            // PrimaryAnalysisType.
            var effectivenessTotal = new Effectiveness(AssociatedRiskAnalysis, AssociatedRiskAnalysis.AllSimulations);
            var total = effectivenessTotal.GetValue(type);
            coverageAlarm = new List<double> (this.Count);
            coverageControl = new List<double> (this.Count);
            // The scratch set copies only the analysis and the voting rules and shares the
            // detector wrappers. Entry i therefore holds the coverage of the first i + 1 detectors
            // in list order. With detectors A, B and C, the lists hold the results for A, then
            // A+B, then A+B+C.
            var tempSet = new DetectorSet(AssociatedRiskAnalysis) { AlarmVoting = AlarmVoting, ControlVoting = ControlVoting };
            for (var i = 0; i < Count; i++)
            {
                tempSet.Add(this[i]);
                tempSet.SetDetectedAlarmAndControl();
                coverageAlarm.Add(100 * tempSet.Alarm.GetValue(type) / total);
                coverageControl.Add(100 * tempSet.Control.GetValue(type) / total);
            }
        }

        /// <summary>
        /// Greedy reordering. On each pass every detector not yet placed is added on trial, its
        /// distance to the targets is measured, and it is removed again. The detector with the
        /// smallest distance is then added for good. On a tie the lower index wins, because only a
        /// strictly smaller distance replaces the candidate. Each trial add and remove runs a full
        /// Regen, so the cost grows with the square of Count.
        /// </summary>
        internal DetectorSet ReorderByDistance(GasDetectorOptimizationSettings settings)
        {
            var shrunk = new DetectorSet(AssociatedRiskAnalysis, settings);

            var totalEffectiveness = new Effectiveness(AssociatedRiskAnalysis, AssociatedRiskAnalysis.AllSimulations);
            // Targets turn percentages into absolute effectiveness. For example, a 90 percent
            // alarm target with a total of 200 gives 180.
            var targetLast = 0.01 * settings.CoverageTargetAlarm * totalEffectiveness.GetValue(settings.Type);
            var targetBlow = 0.01 * settings.CoverageTargetControl * totalEffectiveness.GetValue(settings.Type);
            double coverage, distance;
            DetectorWrapper candidate = null, detector;

            for (var j = 0; j < Count; j++)
            {
                // Despite its name, coverage holds the smallest distance found in this pass.
                coverage = double.MaxValue;
                for (var k = 0; k < Count; k++)
                {
                    detector = this[k];
                    if (!shrunk.ContainsDetector(detector))
                    {
                        shrunk.Add(detector);
                        distance = Effectiveness.DistanceTo(targetLast, targetBlow, shrunk.Alarm.GetValue(settings.Type), shrunk.Control.GetValue(settings.Type));
                        if (distance < coverage)
                        {
                            candidate = detector;
                            coverage = distance;
                        }
                        shrunk.Remove(detector);
                    }
                }
                // Every pass places one new detector, so after Count passes the new set holds the
                // same detectors in the greedy order.
                shrunk.Add(candidate);
            }
            return shrunk;
        }
        /// <summary>
        /// Compares by ReferenceMonitor, so two different wrappers around the same monitor count as
        /// the same detector.
        /// </summary>
        internal bool ContainsDetector(DetectorWrapper detector)
        {
            return this.Any(d => d.ReferenceMonitor == detector.ReferenceMonitor);
        }

        /// <summary>
        /// Builds a separate export project from the layout, and a null filename from the dialog
        /// means nothing is exported. The file type is picked by matching the extension against
        /// Excel, d3d and DWG, in that order.
        /// </summary>
        internal void Export()
        {
            if (Count == 0)
            {
                InsightApp.IssueInfo("There are currently no gas detectors in this layout", "Export Information");
            }
            else
            {
                string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes> { ExportFileTypes.Excel, ExportFileTypes.d3d, ExportFileTypes.DWG });
                if (filename != null)
                {
                    Detect3D.Project project = new Detect3D.Project(true) { ProjectTitle = "Layout Export from in:Flux", ProjectTeam = Project.Current.ProjectTeam };

                    bool excel = ExportFileInfo.CompareExtension(filename, ExportFileTypes.Excel);
                    Transformation transformation = null;
                    // Only the Excel export moves points down by the site ground level. Positions
                    // in the d3d and DWG outputs are left unshifted.
                    if (excel)
                    {
                        transformation = new Translation(0,0,-CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value);
                    }

                    foreach (DetectorWrapper detector in this)
                    {
                        if (detector.ReferenceMonitor is MonitorPoint)
                        {
                            var mon = detector.ReferenceMonitor as MonitorPoint;
                            var point = new LengthPoint3D(mon.Point);
                            if(transformation!=null) { point.TransformBy(transformation); }
                            // Each point detector's gas type comes from PointAlarmSettingLo, and
                            // the monitor name carries across.
                            project.GasProject.PointGasDetectors.Add(new Detect3D.GasMapping.PointGasDetector(point, PointAlarmSettingLo.Type, mon.Name));
                        }
                        else if (detector.ReferenceMonitor is MonitorLine)
                        {
                            var mon = detector.ReferenceMonitor as MonitorLine;
                            var point1 = new LengthPoint3D(mon.Point1);
                            var point2 = new LengthPoint3D(mon.Point2);
                            if (transformation != null) { point1.TransformBy(transformation); point2.TransformBy(transformation); }
                            project.GasProject.LineGasDetectors.Add(new Detect3D.GasMapping.LineGasDetector(point1, point2, OpenPathAlarmSettingLo.Type, null, null, mon.Name));
                        }
                    }

                    // Low and high alarm levels are assigned after creation, so every exported
                    // point or line detector gets this set's thresholds.
                    foreach (var det in project.GasProject.PointGasDetectors.ToList())
                    {
                        det.LowAlarm = PointAlarmSettingLo;
                        det.HighAlarm = PointAlarmSettingHi;
                    }
                    foreach (var det in project.GasProject.LineGasDetectors.ToList())
                    {
                        det.LowAlarm = OpenPathAlarmSettingLo;
                        det.HighAlarm = OpenPathAlarmSettingHi;
                    }
                    if (ExportFileInfo.CompareExtension(filename, ExportFileTypes.d3d))
                    {
                        project.Serialize(filename);
                    }
                    else if (excel)
                    {
                        Detect3D.Export.ExportDetectorLayoutExcel(filename, false, project);
                    }
                    else if (ExportFileInfo.CompareExtension(filename, ExportFileTypes.DWG))
                    {
                        Detect3D.Export.ExportToDWG(filename, project.GasProject.PointAndOpenPathDetectors, true, false, true, true);
                    }

                }
            }
        }
        /// <summary>
        /// Shows the same empty-layout message as Export, then passes the whole set to the Excel
        /// detection matrix writer.
        /// </summary>
        internal void ExportDetectionMatrix()
        {
            if (Count == 0)
            {
                InsightApp.IssueInfo("There are currently no gas detectors in this layout", "Export Information");
            }
            else
            {
                string filename = Insight.Export.Export.ExportDialog(new ExportFileTypes[] { ExportFileTypes.Excel });
                if (filename != null)
                {
                    CFDExport.ExportDetectionMatrix(filename, this);
                }
            }
        }
        /// <summary>
        /// Same guard and file dialog as ExportDetectionMatrix, but writes the coverage data
        /// instead.
        /// </summary>
        internal void ExportCoverageData()
        {
            if (Count == 0)
            {
                InsightApp.IssueInfo("There are currently no gas detectors in this layout", "Export Information");
            }
            else
            {
                string filename = Insight.Export.Export.ExportDialog(new ExportFileTypes[] { ExportFileTypes.Excel });
                if (filename != null)
                {
                    CFDExport.ExportCoverageData(filename, this);
                }
            }
        }

        #region Miscellaneous Methods

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #endregion

        #region Serialization code

        /// <summary>
        /// Event handlers are marked NonSerialized so subscribers are not written to the stream,
        /// and a deserialized set starts with no listeners.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        public event EventHandler DetectionUpdated;

        /// <summary>
        /// The keys read here must match the ones written in GetObjectData. OneOrMore and TwoOrMore
        /// hold Alarm and Control, and the 1ooN and 2ooN ID keys hold the Lo and Hi detected lists.
        /// </summary>
        internal DetectorSet(SerializationInfo info, StreamingContext context)
        {
            associatedRiskAnalysis = (RiskAnalysis)info.GetValue("AssociatedRiskAnalysis", typeof(RiskAnalysis));
            alarm = (Effectiveness)info.GetValue("OneOrMore", typeof(Effectiveness));
            control = (Effectiveness)info.GetValue("TwoOrMore", typeof(Effectiveness));

            detectedSimulationsLoIDs = (List<Guid>)info.GetValue("detectedSimulations1ooNIDs", typeof(List<Guid>));
            detectedSimulationsHiIDs = (List<Guid>)info.GetValue("detectedSimulations2ooNIDs", typeof(List<Guid>));
            PointAlarmSettingLo = (GasConcentration)info.GetValue("PointAlarmSetting", typeof(GasConcentration));
            OpenPathAlarmSettingLo = (GasConcentrationLineIntegral)info.GetValue("OpenPathAlarmSetting", typeof(GasConcentrationLineIntegral));
            // If any of these four entries is missing from the stream, GetValue throws. All four
            // then fall back together: the Hi thresholds copy the Lo ones, with Lo alarm and LoLo
            // control voting.
            try
            {
                PointAlarmSettingHi = (GasConcentration)info.GetValue("PointAlarmSettingHi", typeof(GasConcentration));
                OpenPathAlarmSettingHi = (GasConcentrationLineIntegral)info.GetValue("OpenPathAlarmSettingHi", typeof(GasConcentrationLineIntegral));
                AlarmVoting = (AlarmVoting)info.GetValue("AlarmVoting", typeof(AlarmVoting));
                ControlVoting = (ControlVoting)info.GetValue("ControlVoting", typeof(ControlVoting));
            }
            catch (Exception)
            {
                PointAlarmSettingHi = new GasConcentration(PointAlarmSettingLo);
                OpenPathAlarmSettingHi = new GasConcentrationLineIntegral(OpenPathAlarmSettingLo);
                AlarmVoting = AlarmVoting.Lo;
                ControlVoting = ControlVoting.LoLo;
            }

            name = info.GetString("Name");
            primaryAnalysisType = (RiskDataType)info.GetValue("PrimaryAnalysisType", typeof(RiskDataType));
            notes = info.GetString("Notes");

            var detectorList = (List<DetectorWrapper>)info.GetValue("Detectors", typeof(List<DetectorWrapper>));
            // base.AddRange skips Regen, so nothing is recalculated while the object graph is
            // still being read; the detected lists come from the stored IDs instead.
            base.AddRange(detectorList);
        }
        /// <summary>
        /// Must run once the current CFD project can resolve simulation IDs. Until then, the
        /// detected Lo and Hi lists stay empty.
        /// </summary>
        internal void CompleteDeserialization()
        {
            if (detectedSimulationsLoIDs != null) detectedSimulationsLo = CFDProject.CurrentCFDProject.GetSimulationsFromIDs(detectedSimulationsLoIDs);
            if (detectedSimulationsHiIDs != null) detectedSimulationsHi = CFDProject.CurrentCFDProject.GetSimulationsFromIDs(detectedSimulationsHiIDs);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("AssociatedRiskAnalysis", AssociatedRiskAnalysis);
            info.AddValue("OneOrMore", Alarm);
            info.AddValue("TwoOrMore", Control);

            // Simulations are saved by ID rather than as objects, and CompleteDeserialization
            // turns them back into objects.
            info.AddValue("detectedSimulations1ooNIDs", detectedSimulationsLo.Select(w => w.ID).ToList());
            info.AddValue("detectedSimulations2ooNIDs", detectedSimulationsHi.Select(w => w.ID).ToList());
            info.AddValue("PointAlarmSetting", PointAlarmSettingLo);
            info.AddValue("PointAlarmSettingHi", PointAlarmSettingHi);
            info.AddValue("OpenPathAlarmSetting", OpenPathAlarmSettingLo);
            info.AddValue("OpenPathAlarmSettingHi", OpenPathAlarmSettingHi);
            info.AddValue("AlarmVoting", AlarmVoting);
            info.AddValue("ControlVoting", ControlVoting);

            info.AddValue("Name", Name);
            info.AddValue("PrimaryAnalysisType", PrimaryAnalysisType);
            info.AddValue("Notes", Notes);
            // The detectors are saved as a plain List copy, which the deserialization constructor
            // reads back under the same key.
            info.AddValue("Detectors", this.ToList());
        }

        #endregion
    }
    #endregion
}
