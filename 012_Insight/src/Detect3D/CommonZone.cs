/*
 * Computes, for a 3D zone grid, how many detectors see each grid point, and turns those counts
 * into percentage coverage statistics for the whole zone, for each project risk grade and for each
 * subzone. Regen, RegenWithoutProjectNotify and the background DoWork/WorkCompleted pair each
 * clear PointVisibility, call the subclass's CalcVisibilityToAll, run GenerateStatistics and then
 * set IsUpToDate. Setting IsUpToDate spreads stale state to the contours, isovolumes and
 * optimization that depend on this zone. Custom serialization reads two stored layouts, and
 * OnDeserialization relinks the restored coverage and layout objects to this instance. Shared
 * project state is reached through Project.Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Geometry;
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Optimization;
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Detect3D.Octrees;
using Detect3D.Optimization;
using Detect3D.ViewModels;
using Ionic.Zip;

namespace Detect3D
{
    /// <summary>
    /// Abstract base for fire and gas coverage zones. Subclasses supply FullName,
    /// NotifyPropertyChanged, the whole-zone visibility pass and the per-point visibility test.
    /// </summary>
    [Serializable]
    public abstract class CommonZone : IDeserializationCallback, IUpToDate, ISerializable
    {
        #region Privates
        /// <summary>
        /// When true, CalcVisibiltyTo reports percentage progress, and the IsUpToDate setter resets
        /// the progress display once the zone becomes up to date.
        /// </summary>
        private bool isReportingProgress;
        /// <summary>
        /// Highest percentage reported so far in the current run. A new value is reported only when
        /// it exceeds this one, so the display never moves backwards or repeats.
        /// </summary>
        private double currentProgress;
        /// <summary>
        /// Backing value for IsUpToDate. SetUpToDateStealth writes it directly to skip the setter's
        /// detector checks and cascades.
        /// </summary>
        protected bool isUpToDate;
        private bool[] considered;
        /// <summary>
        /// Overall results for the zone. Outside the constructors it is changed in place through
        /// Reset and Copy, never replaced, so anything holding the reference sees new values.
        /// </summary>
        private CoverageResults coverage;
        #endregion

        #region Properties - Public
        public abstract string FullName { get; }
        #endregion
        
        #region Properties - Serialized
        /// <summary>
        /// Grid the coverage is computed on. Several CommonZones can share one Zone instance: the
        /// copy constructor reuses it, and WorkCompleted looks for other zones with an equal
        /// BaseZone.
        /// </summary>
        [Browsable(false)]
        public Zone BaseZone { get; set; }

        public string Name { get { return BaseZone.Name; } }

        /// <summary>
        /// Read-only view of the overall results. The instance is only replaced while constructing
        /// or deserializing.
        /// </summary>
        [Browsable(false)]
        public CoverageResults Coverage
        {
            get { return coverage; }
        }

        /// <summary>
        /// One entry per project risk grade, in the same order as Project.Current.RiskGrades.
        /// CalcRiskGradeAndSubzoneStatistics rebuilds the list as a new object. The backward
        /// deserialization path always creates exactly three entries.
        /// </summary>
        internal List<CoverageResults> RiskGradeCoverage { get; set; }

        /// <summary>
        /// Decides whether fire or gas detectors, zones, coverage references and group limits are
        /// used throughout the class.
        /// </summary>
        [Browsable(false)]
        internal bool IsFireZone { get; set; }

        /// <summary>
        /// Maps each coverage reference to a per-grid-point detector count of length
        /// BaseZone.numPoints, indexed as ii + jj*ni + kk*ni*nj. Counts are computed as int and
        /// narrowed to sbyte on storage.
        /// </summary>
        [Browsable(false)]
        internal Dictionary<CoverageReference, sbyte[]> PointVisibility { get; set; }
        #endregion

        #region Properties - NonSerialized
        [Browsable(false)]
        internal bool IsReportingProgress
        {
            get { return isReportingProgress; }
            set { isReportingProgress = value; }
        }

        /// <summary>
        /// Setting this property does more than store a flag: it may lower the requested value and
        /// propagates stale state to dependent objects.
        /// </summary>
        [Browsable(false)]
        public bool IsUpToDate
        {
            get { return isUpToDate; }
            set
            {
                // A request for true becomes false if any detector of the zone's kind is itself
                // out of date. A request for false is never changed.
                if (value)
                {
                    // The zone cannot be up to date while any of its detectors is out of date
                    if (IsFireZone && Project.Current.FireProject.FlameDetectors.Count > 0)
                    {
                        if (Project.Current.FireProject.FlameDetectors.Any(d => !d.IsUpToDate))
                        {
                            value = false;
                        }
                    }
                    if (!IsFireZone && Project.Current.GasProject.AllGasDetectors.Count > 0)
                    {
                        if (Project.Current.GasProject.AllGasDetectors.Any(d => !d.IsUpToDate))
                        {
                            value = false;
                        }
                    }
                }

                // The stored value can differ from the value the caller assigned, because of the
                // detector check above.
                isUpToDate = value;
                NotifyPropertyChanged("IsUpToDate");

                // Clearing the reporting flag here means a later run of CalcVisibiltyTo reports no
                // progress unless a caller sets it again.
                if (isUpToDate && isReportingProgress)
                {
                    InsightApp.Current.ResetProgress();
                    isReportingProgress = false;
                }

                // Set associated contours and isovolumes value
                if (!IsUpToDate)
                {
                    // Every contour and isovolume built on this zone is marked stale, so derived
                    // geometry is regenerated rather than shown from old counts.
                    foreach (var contour in Project.Current.AllContours)
                    {
                        if (contour.CommonZone.Equals(this))
                        {
                            contour.IsUpToDate = false;
                        }
                    }

                    foreach (var isovolume in Project.Current.AllIsovolumes)
                    {
                        if (isovolume.CommonZone.Equals(this))
                        {
                            isovolume.IsUpToDate = false;
                        }
                    }
                }
                
                // The base zone re-evaluates its own status on every assignment, whether true or
                // false.
                BaseZone.CheckUpToDate();

                if (!isUpToDate)
                {
                    // A stale zone also makes the fire detector layout optimization stale.
                    SetOptimizationUpToDateStatus(false);
                }
            }
        }

        [Browsable(false)]
        public ICommand RegenCommand
        {
            get
            {
                // A new DelegateCommand is created on each read. Executing it queues a background
                // regeneration with the command parameter.
                return new DelegateCommand(o => RegenInBackground(o));
            }
        }

        /// <summary>
        /// Created only for fire zones in the main constructor. It is null for gas zones, and null
        /// after deserialization if the stream had no Optimization entry.
        /// </summary>
        [Browsable(false)]
        internal GeneticAlgorithm Optimization { get; set; }
        #endregion

        #region Constructors and deserialization

        /// <summary>
        /// Builds a fresh zone on the same BaseZone instance and fire/gas kind. Counts and
        /// statistics are recomputed from zero; nothing is copied from the other zone.
        /// </summary>
        internal CommonZone(CommonZone another)
            : this(another.BaseZone, another.IsFireZone)
        {}

        /// <summary>
        /// The order of steps matters. IsFireZone must be set before InitializePointVisibility,
        /// which picks references by it. PointVisibility must hold every reference before
        /// GenerateStatistics looks them up. RiskGradeCoverage must exist before the reset inside
        /// GenerateStatistics iterates over it.
        /// </summary>
        internal CommonZone(Zone zone, bool isFireZone)
        {
            BaseZone = new Zone();
            BaseZone = zone;

            IsFireZone = isFireZone;
            // Overall results are created tied to the zone's own risk grade.
            coverage = new CoverageResults(this, CoverageResultsType.Overall, zone.RiskGrade);
            InitializePointVisibility();
            InitializeRiskGradeCoverage();
            // Every count starts at zero, so all points fall into level 0 and every percentage
            // above level 0 comes out as 0.
            GenerateStatistics();
            
            if (isFireZone)
            {
                // Only fire zones get a genetic algorithm, with a flame detector layout problem
                // built around this zone.
                Optimization = new GeneticAlgorithm(new FlameDetectorLayout(this));
            }
        }

        /// <summary>
        /// Reads one of two stored layouts. GetValue throws when an entry name is absent, so each
        /// probe is wrapped in a try block that falls back to the next option.
        /// </summary>
        internal CommonZone(SerializationInfo info, StreamingContext context)
        {
            // switch between forward and backward compatibility
            bool backward = true;
            try
            {
                // The backward layout is recognised by the presence of this backing-field entry.
                // If it is absent, the forward layout is read.
                double[] dummy = (double[])info.GetValue(PropertyNameBackingField("VisibilityStatisticsRiskGrade1"), typeof(double[]));
            }
            catch (Exception)
            {
                backward = false;
            }
            // The up-to-date flag is read first under its plain name, then under the
            // class-prefixed name, and defaults to false if neither exists.
            try
            {
                isUpToDate = info.GetBoolean("isUpToDate");
            }
            catch (Exception)
            {
                try
                {
                    isUpToDate = info.GetBoolean("CommonZone+isUpToDate");
                }
                catch (Exception)
                {
                    isUpToDate = false;
                }
            }

            // load data appropriately
            if (backward)
            {
                // Backward-layout entries are stored under auto-property backing-field names
                // produced by PropertyNameBackingField.
                BaseZone = (Zone)info.GetValue(PropertyNameBackingField("BaseZone"), typeof(Zone));
                IsFireZone = info.GetBoolean(PropertyNameBackingField("IsFireZone"));

                double[] backwardCoverage = (double[])info.GetValue(PropertyNameBackingField("VisibilityStatistics"), typeof(double[]));
                double[] backwardCoverageR1 = (double[])info.GetValue(PropertyNameBackingField("VisibilityStatisticsRiskGrade1"), typeof(double[]));
                double[] backwardCoverageR2 = (double[])info.GetValue(PropertyNameBackingField("VisibilityStatisticsRiskGrade2"), typeof(double[]));
                double[] backwardCoverageR3 = (double[])info.GetValue(PropertyNameBackingField("VisibilityStatisticsRiskGrade3"), typeof(double[]));
                int[] backwardPointVisibility = (int[])info.GetValue(PropertyNameBackingField("PointVisibility"), typeof(int[]));
                
                // These results are created without a risk grade, unlike those from the main
                // constructor.
                coverage = new CoverageResults(this, CoverageResultsType.Overall);
                // The backward layout always holds exactly three risk grade arrays, so three
                // results are created, whatever the current project's risk grade count.
                RiskGradeCoverage = new List<CoverageResults>{ 
                        new CoverageResults(this, CoverageResultsType.RiskGrade),
                        new CoverageResults(this, CoverageResultsType.RiskGrade),
                        new CoverageResults(this, CoverageResultsType.RiskGrade),
                        };

                // Values are copied from index 1 upward. Index 0 keeps whatever the new
                // CoverageResults holds.
                for (int ii = 1; ii < CoverageResults.Levels; ii++)
                {
                    coverage[ii] = backwardCoverage[ii];
                    RiskGradeCoverage[0][ii] = backwardCoverageR1[ii];
                    RiskGradeCoverage[1][ii] = backwardCoverageR2[ii];
                    RiskGradeCoverage[2][ii] = backwardCoverageR3[ii];
                }

                // The backward layout stores one flat int array, holding one count per grid point.
                int numPointsBackward = backwardPointVisibility.Length;

                PointVisibility = new Dictionary<CoverageReference, sbyte[]>();
                // The single stored array becomes one dictionary key built from fixed values
                // chosen by IsFireZone. No other reference has counts until the zone is
                // regenerated.
                var upperReference = new CoverageReference(IsFireZone ? CoverageType.Fire : CoverageType.CombustibleGas, IsFireZone ? 1 : 5, 100.0, IsFireZone ? 0 : 5);

                PointVisibility.Add(upperReference, new sbyte[numPointsBackward]);
                for (int ii = 0; ii < numPointsBackward; ii++)
                {
                    // Each int count is narrowed to sbyte to match the dictionary's value type.
                    PointVisibility[upperReference][ii] = (sbyte)backwardPointVisibility[ii];
                }
            }
            else
            {
                // Forward
                BaseZone = (Zone)info.GetValue("BaseZone", typeof(Zone));
                // Coverage objects are read as whole objects, and their Type is reassigned
                // immediately below.
                coverage = (CoverageResults)info.GetValue("Coverage", typeof(CoverageResults));
                RiskGradeCoverage = (List<CoverageResults>)info.GetValue("RiskGradeCoverage", typeof(List<CoverageResults>));
                // Types are set explicitly so that the overall and per-risk-grade roles always
                // hold after loading.
                coverage.Type = CoverageResultsType.Overall;
                RiskGradeCoverage.ForEach(c => c.Type = CoverageResultsType.RiskGrade);

                IsFireZone = info.GetBoolean("IsFireZone");

                // Keys are read first as CoverageReference objects. If that fails, they are read
                // as plain doubles.
                List<CoverageReference> keyBackup = new List<CoverageReference>();

                try
                {
                    keyBackup = (List<CoverageReference>)info.GetValue("pointVisibilityKeys", typeof(List<CoverageReference>));
                }
                catch (Exception)
                {
                    try
                    {
                        // In the double form, each value becomes a reference with that value as
                        // the second argument and 100.0 as the third. The fourth argument is 0 for
                        // fire zones and the same value again for gas zones. For example, gas key
                        // 10.0 becomes (CombustibleGas, 10.0, 100.0, 10.0).
                        var keyBackupDouble = (List<double>)info.GetValue("pointVisibilityKeys", typeof(List<double>));
                        var type = IsFireZone ? CoverageType.Fire : CoverageType.CombustibleGas;
                        foreach (var value in keyBackupDouble)
                        {
                            keyBackup.Add(new CoverageReference(type, value, 100.0, IsFireZone ? 0 : value));
                        }
                    }
                    catch (Exception ex)
                    {
                        // If neither key form can be read, loading fails with that exception.
                        throw ex;
                    }
                }

                // Values were written as unsigned bytes. Converting back to sbyte reverses the
                // cast in GetObjectData, so a stored 255 becomes -1 again.
                var pointVisBackup = (List<byte[]>)info.GetValue("pointVisibilityValues", typeof(List<byte[]>));

                PointVisibility = new Dictionary<CoverageReference, sbyte[]>();

                // Keys and values are paired by position, so both lists must have the same length
                // and order, as GetObjectData writes them.
                for (int ii = 0; ii < keyBackup.Count; ii++)
                {
                    PointVisibility.Add(keyBackup[ii], pointVisBackup[ii].Select(v => (sbyte)v).ToArray());
                }

                try
                {
                    // Optimization is optional in the stream. If it is missing, the property stays
                    // null.
                    Optimization = (GeneticAlgorithm)info.GetValue("Optimization", typeof(GeneticAlgorithm));
                }
                catch (Exception)
                {
                }
            }

            // Because we're loading from serialization we never want this to be true
            isReportingProgress = false;
        }

        /// <summary>
        /// Runs after the whole object graph has been deserialized. It points the restored coverage
        /// results and the flame detector layout back at this instance.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
            // Only fire zones with a flame detector layout problem have zone references inside the
            // optimization to restore.
            if (IsFireZone && Optimization != null && Optimization.ProblemDefinition is FlameDetectorLayout)
            {
                var layout = Optimization.ProblemDefinition as FlameDetectorLayout;
                layout.FireZone = this;
                layout.Settings.CoverageTarget.AssociatedZone = this;
            }
            this.Coverage.AssociatedZone = this;
            // RiskGradeCoverage is non-null here, because both deserialization paths assign it.
            RiskGradeCoverage.ForEach(c => c.AssociatedZone = this);
        }

        /// <summary>
        /// Builds the entry names of the backward layout. For example, "BaseZone" becomes
        /// "CommonZone+&lt;BaseZone&gt;k__BackingField", the name of the compiler-generated field
        /// for that auto-property, prefixed with the declaring class.
        /// </summary>
        internal string PropertyNameBackingField(string propertyName)
        {
            //Format: <Name>k__BackingField
            return "CommonZone+<" + propertyName + ">k__BackingField";
        }
        #endregion

        #region Class Routines
        /// <summary>
        /// Regen and DoWork clear PointVisibility just before calling this. It must fill in every
        /// reference that GenerateStatistics and CalcRiskGradeAndSubzoneStatistics look up, or
        /// those lookups throw KeyNotFoundException.
        /// </summary>
        internal abstract void CalcVisibilityToAll();

        internal abstract int CalcVisibilityOfPointToAll(ref double X, ref double Y, ref double Z, ref CoverageReference reference);

        /// <summary>
        /// Creates one zero-filled count array per distinct reference for the zone's kind. The
        /// result reads as "no detector sees any point" until visibility is calculated.
        /// </summary>
        internal void InitializePointVisibility()
        {
            PointVisibility = new Dictionary<CoverageReference, sbyte[]>();
            foreach (var reference in RiskGrade.DistinctReferences(IsFireZone))
            {
                PointVisibility.Add(reference, new sbyte[BaseZone.numPoints]);
            }
        }

        /// <summary>
        /// Creates one empty result per current project risk grade, index-aligned with
        /// Project.Current.RiskGrades.
        /// </summary>
        internal void InitializeRiskGradeCoverage()
        {
            RiskGradeCoverage = new List<CoverageResults>(Project.Current.RiskGrades.Count);
            for (int ii = 0; ii < Project.Current.RiskGrades.Count; ii++)
            {
                RiskGradeCoverage.Add(new CoverageResults(this, CoverageResultsType.RiskGrade, Project.Current.RiskGrades[ii]));
            }
        }

        /// <summary>
        /// Removes this zone from the project, together with every contour and isovolume built on
        /// it. It returns false only when the user declines the warning. With hardRemove, the
        /// prompt is skipped and dependents are removed without asking.
        /// </summary>
        internal bool Remove(bool hardRemove = false)
        {
            //Remove Contours
            var countContours = Project.Current.AllContours.Count(c => c.CommonZone.Equals(this));
            var countIsovolumes = Project.Current.AllIsovolumes.Count(c => c.CommonZone.Equals(this));
            var totalNum = countContours + countIsovolumes;

            if (totalNum > 0)
            {
                // Starts as OK, so the hardRemove path proceeds straight to removal.
                MessageBoxResult yesNo = MessageBoxResult.OK;

                if (!hardRemove)
                {
                    string warning = "This action will also remove ";
                    string contourText = countContours == 1 ? "contour" : "contours";
                    string isovolumeText = countIsovolumes == 1 ? "isovolume" : "isovolumes";
                    // The message names only the kinds of item present, with singular or plural
                    // wording. For example, 1 contour and 2 isovolumes gives "This action will
                    // also remove 1 contour and 2 isovolumes. Continue?".
                    if (countContours > 0 && countIsovolumes == 0)
                    {
                        warning += countContours.ToString() + " " + contourText + ". Continue?";
                    }
                    else if (countContours == 0 && countIsovolumes > 0)
                    {
                        warning += countIsovolumes.ToString() + " " + isovolumeText + ". Continue?";
                    }
                    else
                    {
                        warning += countContours.ToString() + " " + contourText + " and "
                            + countIsovolumes.ToString() + " " + isovolumeText + ". Continue?";
                    }
                    yesNo = InsightApp.IssueWarning(warning, "Associated items detected");
                }

                // (Remove associated contours and isovolumes)
                if (yesNo == MessageBoxResult.OK)
                {
                    // The loop walks from the end, which keeps indices valid even if each Remove
                    // call takes the item out of the list.
                    for (int ii = Project.Current.AllContours.Count - 1; ii > -1; ii--)
                    {
                        if (Project.Current.AllContours[ii].CommonZone.Equals(this))
                        {
                            Project.Current.AllContours[ii].Remove(null);
                        }
                    }
                    for (int ii = Project.Current.AllIsovolumes.Count - 1; ii > -1; ii--)
                    {
                        if (Project.Current.AllIsovolumes[ii].CommonZone.Equals(this))
                        {
                            Project.Current.AllIsovolumes[ii].Remove(null);
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            // The zone is removed from the active list if it is there, and always from the full
            // list of that kind.
            if (IsFireZone)
            {
                if (Project.Current.FireProject.FireZones.Contains(this as FireZone))
                {
                    Project.Current.FireProject.FireZones.Remove(this as FireZone);
                }
                Project.Current.FireProject.AllFireZones.Remove(this as FireZone);
            }
            else
            {
                if (Project.Current.GasProject.GasZones.Contains(this as GasZone))
                {
                    Project.Current.GasProject.GasZones.Remove(this as GasZone);
                }
                Project.Current.GasProject.AllGasZones.Remove(this as GasZone);
            }

            return true;
        }

        internal abstract void NotifyPropertyChanged(string propertyName);

        /// <summary>
        /// Finds the point on edge p1–p2 where the detector count crosses isolevel. Detectors that
        /// have the same visibility at both ends do not move the crossing. Their contribution is
        /// subtracted from valp1, valp2 and isolevel, and only the remaining detectors are passed
        /// to Utilities.VertexInterp.
        /// </summary>
        internal virtual Point3D IterateToVertexForAll(double isolevel, Point3DLite p1, Point3DLite p2, int valp1, int valp2)
        {
            var detectors = new List<Detector>();
            // Detectors of the zone's kind are considered whether enabled or not. The disabled
            // check happens only in CalcVisibiltyTo.
            var alarmingDetectors = IsFireZone ? Project.Current.FireProject.FlameDetectors.ToList<Detector>() : Project.Current.GasProject.AllGasDetectors.ToList();

            // Visibility here is tested against the project's default risk grade reference, not
            // the zone's own risk grade.
            CoverageReference reference = RiskGrade.Default.GetReference(IsFireZone);
            // A dual check applies to combustible or toxic gas references whose Value3 differs
            // from Value. In that case no detectors are filtered and all of them go to the
            // interpolation.
            bool isDualCheckNeeded = (reference.Type == CoverageType.CombustibleGas || reference.Type == CoverageType.ToxicGas) && reference.Value3 != reference.Value;

            // Check detectors contribution
            bool bothPointsInVisibleArea;
            bool onePointNotInVisibleArea;
            int groupValp1, groupValp2;
            // Detectors are grouped by Group. The null key collects detectors that belong to no
            // group.
            var groups = alarmingDetectors.GroupBy(dd => dd.Group).ToList();
            int thisGroupLimit = Project.Current.ProjectSettings.GetGroupLimit(IsFireZone ? Project.Current.ProjectSettings.FlameGroupCoverageLimit :
                                                                                             Project.Current.ProjectSettings.GasGroupCoverageLimit);

            if (isDualCheckNeeded)
            {
                detectors.AddRange(alarmingDetectors);
            }
            else
            {
                foreach (var detectorGroup in groups)
                {
                    // Add nongrouped detectors to list
                    if (detectorGroup.Key == null)
                    {
                        foreach (var detector in detectorGroup)
                        {
                            // The first flag is whether the detector sees p1, the second whether
                            // it sees p2. Each counts only when CalcVisibilityOfPoint returns
                            // exactly 1.
                            bothPointsInVisibleArea = detector.CalcVisibilityOfPoint(p1, ref reference) == 1;
                            onePointNotInVisibleArea = detector.CalcVisibilityOfPoint(p2, ref reference) == 1;
                            // A detector seeing both ends adds 1 to each end, so it is removed
                            // from all three values. For example, valp1 3→2, valp2 1→0 and
                            // isolevel 2→1. A detector seeing neither end is dropped with no
                            // change.
                            if (bothPointsInVisibleArea && onePointNotInVisibleArea)
                            {
                                valp1--;
                                valp2--;
                                isolevel--;
                                continue;
                            }
                            else if (bothPointsInVisibleArea || onePointNotInVisibleArea)
                            {
                                // A detector seeing only one end is what makes the count cross
                                // along the edge, so it is kept.
                                detectors.Add(detector);
                            }
                        }
                    }
                    else
                    {
                        // Group counts stop growing once they reach the group limit. For example,
                        // with a limit of 2 and three members seeing p1, groupValp1 goes 1, 2 and
                        // then stays at 2.
                        groupValp1 = 0;
                        groupValp2 = 0;
                        // Add grouped detectors to list
                        foreach (var detector in detectorGroup)
                        {
                            // Update expected group visibility
                            if (groupValp1 < thisGroupLimit)
                            {
                                groupValp1 += detector.CalcVisibilityOfPoint(p1, ref reference);
                            }
                            if (groupValp2 < thisGroupLimit)
                            {
                                groupValp2 += detector.CalcVisibilityOfPoint(p2, ref reference);
                            }
                        }

                        // If both points are within visibility or not, then this group has no contribution
                        if (groupValp1 == groupValp2)
                        {
                            // A group with equal capped counts at both ends is removed as a block.
                            // For example, 2 and 2 subtracts 2 from valp1, valp2 and isolevel.
                            valp1 -= groupValp1;
                            valp2 -= groupValp2;
                            isolevel -= groupValp2;
                            continue;
                        }
                        else
                        {
                            // Otherwise every member of the group is kept, including members that
                            // see neither end.
                            detectors.AddRange(detectorGroup.ToList());
                        }
                    }
                }
            }

            // valp1 and valp2 are passed by reference with their reduced values.
            return Utilities.VertexInterp(this, detectors, isolevel, p1, p2, ref valp1, ref valp2);
        }

        /// <summary>
        /// Counts, for each distinct reference, how many of the given detectors see each grid
        /// point. Each detector's octree splits the grid into voxels. Inside voxels count all their
        /// points without testing. Intersected voxels test each point. Outside voxels are skipped.
        /// Per-detector counts are summed per group up to the group limit, then added to the zone
        /// totals. An empty list yields all-zero arrays.
        /// </summary>
        internal Dictionary<CoverageReference, sbyte[]> CalcVisibiltyTo(List<Detector> detectors)
        {
            var distinctReferences = RiskGrade.DistinctReferences(IsFireZone);
            // Holds the current detector's per-point counts. It is cleared before each detector.
            var outputCounter = new int[BaseZone.numPoints];
            // One flag array per reference marks points already counted for the current detector,
            // so overlapping voxels do not count a point twice. Points that are not External start
            // as considered, so they are never counted. This requires BaseZone.External to be
            // non-null.
            var pointConsidered = new List<bool[]>(distinctReferences.Count);
            var intermCounter = new List<int[]>(distinctReferences.Count);
            // underGroupLimit holds the current group's counts under the main reference.
            // overGroupLimit holds its counts under the second reference during a dual check. Both
            // are cleared after each group.
            var underGroupLimit = new List<int[]>(distinctReferences.Count);
            var overGroupLimit = new List<int[]>(distinctReferences.Count);

            // Initialize count to 0
            foreach (var dummy in distinctReferences)
            {
                intermCounter.Add(new int[BaseZone.numPoints]);
                pointConsidered.Add(new bool[BaseZone.numPoints]);

                underGroupLimit.Add(new int[BaseZone.numPoints]);
                overGroupLimit.Add(new int[BaseZone.numPoints]);
            }

            int counterSize = distinctReferences.Count;
            int[] indicesCollisionArea = new int[6];

            int percent = 0;
            currentProgress = 0;
            // With an empty list this is infinite, but no detector loop runs, so it is never used.
            double percentBase = 1.0 / detectors.Count;
            // Counts every visit to a detector, disabled ones included, across all references and
            // both dual-check passes.
            int detectorCount = 0;
            List<ZoneVoxel> undividedVoxels = new List<ZoneVoxel>();

            var groups = detectors.GroupBy(dd => dd.Group).ToList();
            int thisGroupLimit = Project.Current.ProjectSettings.GetGroupLimit(this is FireZone ? Project.Current.ProjectSettings.FlameGroupCoverageLimit :
                                                                                                 Project.Current.ProjectSettings.GasGroupCoverageLimit);

            
            
            for (int referenceIdx = 0; referenceIdx < counterSize; referenceIdx++)
            {
                // Get relevant references
                var currentReference = distinctReferences[referenceIdx];

                // The same dual-check condition as in IterateToVertexForAll, decided separately
                // for each reference.
                bool isDualCheckNeeded = (currentReference.Type == CoverageType.CombustibleGas || currentReference.Type == CoverageType.ToxicGas) && currentReference.Value3 != currentReference.Value;

                // Do a second check with 0.0 alarm level threshold level in order to detect if any contribute at all
                CoverageReference refGroup = isDualCheckNeeded ? new CoverageReference(currentReference.Type, currentReference.Value3, currentReference.Value2, 0) : currentReference;

                // Iterate over groups of detectors.  First check checks if any detector (not contributing to group) is visible.
                // This way the rest of the group does not need to be checked.  If this first detector is visible then check the
                // rest of the group.  If any status are not shared between all detectors in the group then that group is invalid
                // and considered not visible entirely.
                foreach (var group in groups)
                {
                    // Skip grouping if group is null.  This indicates that is is not associated with a group
                    int groupLimit = group.Key == null ? Int32.MaxValue : thisGroupLimit;

                    // If dual check is needed, iterate through the loop twice, otherwise iterate once
                    int iterations = isDualCheckNeeded ? 2 : 1;
                    // The first pass uses the main reference. During a dual check, the second pass
                    // uses refGroup, and its counts go to overGroupLimit.
                    for (int iteration = 0; iteration < iterations; iteration++)
                    {
                        // Determine which reference to use on this iterations
                        var reference = iteration == 0 ? currentReference : refGroup;

                        foreach (var detector in group)
                        {
                            detectorCount++;

                            // A disabled detector contributes nothing, but it was already counted
                            // for progress above.
                            if (!detector.Enabled)
                            {
                                continue;
                            }

                            // Reset various variables
                            for (int jj = 0; jj < BaseZone.numPoints; jj++)
                            {
                                // Flags are reset for each detector, so different detectors can
                                // count the same point. Only repeats within one detector's voxels
                                // are blocked.
                                pointConsidered[referenceIdx][jj] = !BaseZone.External[jj];
                                outputCounter[jj] = 0;
                            }

                            // A new octree is built for each detector and reference, with 6 passed
                            // as its third argument.
                            var zoneOctree = new ZoneOctree(BaseZone, detector, 6, reference);

                            // This happens when both all points in the grid have been considered because of NULL values
                            if (zoneOctree.Voxel.Count() == 1)
                            {
                                // Index arrays hold inclusive bounds in the order [iMin, iMax,
                                // jMin, jMax, kMin, kMax]. A single-voxel tree is given the whole
                                // grid.
                                zoneOctree.Voxel.ZoneVoxelData.Indices = new int[] { 0, BaseZone.ni - 1, 0, BaseZone.nj - 1, 0, BaseZone.nk - 1 };
                            }

                            undividedVoxels = zoneOctree.GetUndividedVoxels();

                            // Each voxel's share of one detector, used to make progress advance
                            // inside a detector's voxels.
                            double voxRatio = 1.0 / undividedVoxels.Count();

                            int voxelIndex = 0;
                            foreach (var voxel in undividedVoxels)
                            {
                                voxelIndex++;

                                // Report progress
                                if (isReportingProgress)
                                {
                                    // For example, detectorCount 3, voxelIndex 5 of 10 voxels
                                    // (ratio 0.1) and 8 detectors give (3 + 0.5) / 8 * 100 = 43
                                    // after truncation.
                                    percent = (int)(((detectorCount + voxelIndex * voxRatio) * percentBase) * 100);
                                    if (percent > currentProgress)
                                    {
                                        currentProgress = percent;
                                        InsightApp.Current.ReportProgress(currentProgress);
                                    }
                                }

                                var type = voxel.ZoneVoxelData.Type;
                                switch (type)
                                {
                                    // Add counter to grid points
                                    case VoxelType.Inside:
                                        // The whole voxel is known to be visible, so every point
                                        // in its inclusive box not yet considered adds 1 without
                                        // testing.
                                        indicesCollisionArea = voxel.ZoneVoxelData.Indices;

                                        for (int kk = indicesCollisionArea[4]; kk < indicesCollisionArea[5] + 1; kk++)
                                        {
                                            // Flat index of point (ii, jj, kk). For example, with
                                            // ni 10 and nj 5, point (2, 3, 1) gives 2 + 30 + 50 =
                                            // 82.
                                            int kIndex = kk * BaseZone.ni * BaseZone.nj;
                                            for (int jj = indicesCollisionArea[2]; jj < indicesCollisionArea[3] + 1; jj++)
                                            {
                                                int jIndex = jj * BaseZone.ni;
                                                for (int ii = indicesCollisionArea[0]; ii < indicesCollisionArea[1] + 1; ii++)
                                                {
                                                    // now Check for GridPoints in Cone
                                                    int index = ii + jIndex + kIndex;

                                                    if (!pointConsidered[referenceIdx][index])
                                                    {
                                                        outputCounter[index]++;

                                                        pointConsidered[referenceIdx][index] = true;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // Call CalcvisibilityOfPoint manually for all points in an intersected voxel
                                    case VoxelType.Intersected:
                                        // The voxel is only partly visible, so each point's world
                                        // position (MinPoint plus index times spacing) is tested
                                        // individually.
                                        indicesCollisionArea = voxel.ZoneVoxelData.Indices;

                                        for (int kk = indicesCollisionArea[4]; kk < indicesCollisionArea[5] + 1; kk++)
                                        {
                                            double z = kk * BaseZone.Dz + BaseZone.MinPoint.Z;
                                            int kIndex = kk * BaseZone.ni * BaseZone.nj;

                                            for (int jj = indicesCollisionArea[2]; jj < indicesCollisionArea[3] + 1; jj++)
                                            {
                                                double y = jj * BaseZone.Dy + BaseZone.MinPoint.Y;
                                                int jIndex = jj * BaseZone.ni;

                                                for (int ii = indicesCollisionArea[0]; ii < indicesCollisionArea[1] + 1; ii++)
                                                {
                                                    double x = ii * BaseZone.Dx + BaseZone.MinPoint.X;

                                                    // now Check for GridPoints in Cone
                                                    int index = ii + jIndex + kIndex;

                                                    if (!pointConsidered[referenceIdx][index])
                                                    {
                                                        // The value returned by the detector's point test is
                                                        // added, so the count can grow by more than 1.
                                                        outputCounter[index] += detector.CalcVisibilityOfPoint(ref x, ref y, ref z, ref reference);
                                                        pointConsidered[referenceIdx][index] = true;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // Do nothing if outside
                                    case VoxelType.Outside:
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // The subclass hook sees the detector's raw counts before they are
                            // accumulated. The main reference is passed even on the second
                            // dual-check pass.
                            outputCounter = EvaluateCoverageFromPointData(outputCounter, detector, currentReference);

                            // Add values to interm. counters with saturation limits
                            for (int ii = 0; ii < BaseZone.numPoints; ii++)
                            {
                                // During a dual check, second-pass counts go into overGroupLimit,
                                // and first-pass counts into underGroupLimit.
                                if (isDualCheckNeeded && iteration == 1)
                                {
                                    // Adding stops once the running count reaches the limit. A
                                    // single addition larger than 1 can still carry it past the
                                    // limit. For ungrouped detectors the limit is Int32.MaxValue,
                                    // so their counts are effectively uncapped.
                                    if (overGroupLimit[referenceIdx][ii] < groupLimit)
                                    {
                                        overGroupLimit[referenceIdx][ii] += outputCounter[ii];
                                    }
                                }
                                else
                                {
                                    if (underGroupLimit[referenceIdx][ii] < groupLimit)
                                    {
                                        underGroupLimit[referenceIdx][ii] += outputCounter[ii];
                                    }
                                }
                            }
                        }
                    }

                    // This point was detected by at least two detectors
                    if (isDualCheckNeeded)
                    {
                        // Dual-check rule for a point seen by at least two detectors. With over 0
                        // the point drops to 1. With over 1 it becomes 2. With over greater than 1
                        // it takes that count. For example, under 3 and over 3 gives 3, under 2
                        // and over 0 gives 1. Points with under below 2 are left as they are.
                        for (int ii = 0; ii < BaseZone.numPoints; ii++)
                        {
                            if (underGroupLimit[referenceIdx][ii] >= 2)
                            {
                                // At least one pw7 alarmed here
                                if (overGroupLimit[referenceIdx][ii] >= 1)
                                {
                                    // at least 1 pw7 can see it.  If more than 2 dets then mark coverage as 2 for good coverage
                                    underGroupLimit[referenceIdx][ii] = overGroupLimit[referenceIdx][ii] == 1 ? 2 : overGroupLimit[referenceIdx][ii];
                                }
                                // No pw7 alarmed so mark 1 detector for poor coverage
                                else
                                {
                                    underGroupLimit[referenceIdx][ii] = 1;
                                }
                            }
                        }
                    }
                    // The group's counts are added to the zone totals and the accumulators are
                    // cleared for the next group. The arrays of other references are still zero at
                    // this point, so adding them changes nothing.
                    for (int ii = 0; ii < underGroupLimit.Count; ii++)
                    {
                        for (int jj = 0; jj < underGroupLimit[ii].Length; jj++)
                        {
                            intermCounter[ii][jj] += underGroupLimit[ii][jj];
                            underGroupLimit[ii][jj] = 0;
                            overGroupLimit[ii][jj] = 0;
                        }
                    }
                }
            }

            var retval = new Dictionary<CoverageReference, sbyte[]>(counterSize);

            for (int referenceIdx = 0; referenceIdx < counterSize; referenceIdx++)
            {
                // Totals are narrowed from int to sbyte per point.
                retval.Add(distinctReferences[referenceIdx], intermCounter[referenceIdx].Select(v => (sbyte)v).ToArray());
            }
            
            return retval;
        }

        /// <summary>
        /// The default returns the counts unchanged. Subclasses may return a different array, and
        /// callers use whatever array is returned.
        /// </summary>
        internal virtual int[] EvaluateCoverageFromPointData(int[] backingCoverage, Detector detector, CoverageReference reference)
        {
            return backingCoverage;
        }

        /// <summary>
        /// Per-reference visibility of one detector as bit arrays of length numPoints. The voxel
        /// walk is the same as in the list version, without groups or progress. A bit is set only
        /// where the final value is exactly 1. A disabled detector gives all-false bits.
        /// </summary>
        internal Dictionary<CoverageReference, BitArray> CalcVisibiltyTo(Detector detector)
        {
            var distinctReferences = RiskGrade.DistinctReferences(IsFireZone);
            var retval = new List<BitArray>(distinctReferences.Count);
            var pointConsidered = new List<bool[]>(distinctReferences.Count);
            // The per-point values are reused across references and cleared at the start of each
            // reference.
            var intermCounter = new int[BaseZone.numPoints];

            foreach (var reference in distinctReferences)
            {
                retval.Add(new BitArray(BaseZone.numPoints));
                pointConsidered.Add(new bool[BaseZone.numPoints]);
            }

            int counterSize = distinctReferences.Count;
            int[] indicesCollisionArea = new int[6];

            var undividedVoxels = new List<ZoneVoxel>();

            if (detector.Enabled)
            {
                for (int referenceIdx = 0; referenceIdx < counterSize; referenceIdx++)
                {
                    var currentReference = distinctReferences[referenceIdx];

                    // Reset various variables
                    for (int jj = 0; jj < BaseZone.numPoints; jj++)
                    {
                        // Non-External points start as considered, so their bits stay false.
                        pointConsidered[referenceIdx][jj] = !BaseZone.External[jj];
                        intermCounter[jj] = 0;
                    }

                    var zoneOctree = new ZoneOctree(BaseZone, detector, 6, currentReference);

                    // This happens when both all points in the grid have been considered because of NULL values
                    if (zoneOctree.Voxel.Count() == 1)
                    {
                        zoneOctree.Voxel.ZoneVoxelData.Indices = new int[] { 0, BaseZone.ni - 1, 0, BaseZone.nj - 1, 0, BaseZone.nk - 1 };
                    }

                    undividedVoxels = zoneOctree.GetUndividedVoxels();

                    foreach (var voxel in undividedVoxels)
                    {
                        var type = voxel.ZoneVoxelData.Type;
                        switch (type)
                        {
                            // Add counter to grid points
                            case VoxelType.Inside:
                                indicesCollisionArea = voxel.ZoneVoxelData.Indices;

                                for (int kk = indicesCollisionArea[4]; kk < indicesCollisionArea[5] + 1; kk++)
                                {
                                    int kIndex = kk * BaseZone.ni * BaseZone.nj;
                                    for (int jj = indicesCollisionArea[2]; jj < indicesCollisionArea[3] + 1; jj++)
                                    {
                                        int jIndex = jj * BaseZone.ni;
                                        for (int ii = indicesCollisionArea[0]; ii < indicesCollisionArea[1] + 1; ii++)
                                        {
                                            // now Check for GridPoints in Cone
                                            int index = ii + jIndex + kIndex;

                                            if (!pointConsidered[referenceIdx][index])
                                            {
                                                // Points in an Inside voxel are set to 1 directly,
                                                // without a point test.
                                                intermCounter[index] = 1;
                                                pointConsidered[referenceIdx][index] = true;
                                            }
                                        }
                                    }
                                }
                                break;
                            // Call CalcvisibilityOfPoint manually for all points in an intersected voxel
                            case VoxelType.Intersected:
                                indicesCollisionArea = voxel.ZoneVoxelData.Indices;

                                for (int kk = indicesCollisionArea[4]; kk < indicesCollisionArea[5] + 1; kk++)
                                {
                                    double z = kk * BaseZone.Dz + BaseZone.MinPoint.Z;
                                    int kIndex = kk * BaseZone.ni * BaseZone.nj;

                                    for (int jj = indicesCollisionArea[2]; jj < indicesCollisionArea[3] + 1; jj++)
                                    {
                                        double y = jj * BaseZone.Dy + BaseZone.MinPoint.Y;
                                        int jIndex = jj * BaseZone.ni;

                                        for (int ii = indicesCollisionArea[0]; ii < indicesCollisionArea[1] + 1; ii++)
                                        {
                                            double x = ii * BaseZone.Dx + BaseZone.MinPoint.X;

                                            // now Check for GridPoints in Cone
                                            int index = ii + jIndex + kIndex;

                                            if (!pointConsidered[referenceIdx][index])
                                            {
                                                // The point test's return value is stored as-is. Any
                                                // value other than 1 ends up as a false bit.
                                                intermCounter[index] = detector.CalcVisibilityOfPoint(ref x, ref y, ref z, ref currentReference);
                                                pointConsidered[referenceIdx][index] = true;
                                            }
                                        }
                                    }
                                }
                                break;
                            // Do nothing if outside
                            case VoxelType.Outside:
                                break;
                            default:
                                break;
                        }
                    }

                    // The subclass hook may change the values before they are turned into bits.
                    intermCounter = EvaluateCoverageFromPointData(intermCounter, detector, currentReference);

                    // Add values to interm. counters
                    for (int jj = 0; jj < BaseZone.numPoints; jj++)
                    {
                        retval[referenceIdx][jj] = intermCounter[jj] == 1 ? true : false;
                    }
                }
            }

            var result = new Dictionary<CoverageReference, BitArray>();
            for (int ii = 0; ii < counterSize; ii++)
            {
                result.Add(distinctReferences[ii], retval[ii]);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds all statistics from PointVisibility. The reference for the zone's own risk
        /// grade must be present, or the lookup throws. dp is the number of decimal places passed
        /// to rounding.
        /// </summary>
        internal void GenerateStatistics(int dp = 1)
        {
            ResetVisibilityStatistics();

            // Calculate capital region Statistics
            CoverageReference reference = BaseZone.RiskGrade.GetReference(IsFireZone);
            // Overall statistics come first, because CalcGeneralStatisticsAtRiskGrade copies them
            // for the risk grade that matches the zone's own.
            GenerateGeneralStatistics(PointVisibility[reference], Coverage, dp);
            CalcRiskGradeAndSubzoneStatistics(dp);
        }

        /// <summary>
        /// Returns new results and, when resultsToUpdate is given, copies them into it. A
        /// zero-volume zone returns empty results. A zone with no external volume returns rounded
        /// results with untouched counters.
        /// </summary>
        internal CoverageResults GenerateGeneralStatistics(sbyte[] visibility, CoverageResults resultsToUpdate = null, int dp = 1)
        {
            CoverageResults results = new CoverageResults(this, CoverageResultsType.Overall, BaseZone.RiskGrade);
            if (BaseZone.Volume == 0)
            {
                return results;
            }

            int useful_visibility = 0;

            if (BaseZone.ExternalVolume > 0)
            {
                bool isExternal;
                bool isNotNull;

                {
                    for (int kk = BaseZone.MinInZonek; kk <= BaseZone.MaxInZonek; kk++)
                    {
                        int kIndex = kk * BaseZone.ni * BaseZone.nj;
                        for (int jj = BaseZone.MinInZonej; jj <= BaseZone.MaxInZonej; jj++)
                        {
                            int jIndex = jj * BaseZone.ni;
                            for (int ii = BaseZone.MinInZonei; ii <= BaseZone.MaxInZonei; ii++)
                            {
                                int index = ii + jIndex + kIndex;

                                // A point counts if it is external, or if all points count because
                                // IgnoreInternalCalcs is set. It must also be marked not-null. If
                                // NullPoints is null, no point is counted.
                                isExternal = BaseZone.IgnoreInternalCalcs || BaseZone.External != null && BaseZone.External[index];
                                isNotNull = BaseZone.NullPoints != null && !BaseZone.NullPoints[index];
                                if (isExternal && isNotNull)
                                {
                                    // Restrict visibility to a 2 bit data range  
                                    useful_visibility = visibility[index] >= CoverageResults.Levels ? CoverageResults.MaxLevel : visibility[index]; ;
                                    results.Counter[useful_visibility]++;
                                }
                            }
                        }
                    }
                }

                // Counters are made cumulative, so level ii means "seen by at least ii". Going in
                // ascending order means the higher counters are still raw when they are added. For
                // example, with Levels 4, counts [5, 3, 2, 1] become [5, 6, 3, 1]. Level 0 is
                // never turned into a percentage.
                for (int ii = 1; ii < CoverageResults.Levels; ii++)
                {
                    // Accumulate values of fully covered.  If all points are visible from at least 2 it can see from 3 etc as
                    // well.  It is done like this because of grouping.
                    if (ii < CoverageResults.MaxLevel)
                    {
                        for (int jj = ii + 1; jj < CoverageResults.Levels; jj++)
                        {
                            results.Counter[ii] += results.Counter[jj];
                        }
                    }

                    if (BaseZone.IgnoreInternalCalcs)
                    {
                        // The denominator depends on the mode: all non-null points when internals
                        // are ignored, otherwise only external non-null points. For example, 50 of
                        // 200 points gives 25.0.
                        results[ii] = 100.0 * results.Counter[ii] / BaseZone.numPointsNotNull;
                    }
                    else
                    {
                        results[ii] = 100.0 * results.Counter[ii] / BaseZone.numPointsExternalNotNull;
                    }
                }
            }

            results.Round(dp);

            // Update Data
            if (resultsToUpdate != null)
            {
                // Copying into the existing object keeps the instance that bindings and holders
                // already reference.
                resultsToUpdate.Copy(results);
            }

            return results;
        }

        /// <summary>
        /// Builds a new RiskGradeCoverage list, one result per project risk grade. Every grade's
        /// reference must exist in PointVisibility. Each subzone then computes its own coverage,
        /// and the view model is told that fire coverage objects changed.
        /// </summary>
        internal void CalcRiskGradeAndSubzoneStatistics(int dp = 1)
        {
            considered = new bool[BaseZone.numPoints];

            // Calculate capital region risk grade statistics
            RiskGradeCoverage = new List<CoverageResults>();
            for (int ii = 0; ii < Project.Current.RiskGrades.Count; ii++)
            {
                var reference = Project.Current.RiskGrades[ii].GetReference(IsFireZone);
                RiskGradeCoverage.Add(CalcGeneralStatisticsAtRiskGrade(PointVisibility[reference], Project.Current.RiskGrades[ii], false, dp));
            }
            NotifyPropertyChanged("RiskGradeCoverage");

            // Calculate subzone and subzone risk grade statistics
            foreach (var subzone in BaseZone.Subzones)
            {
                subzone.CalculateCoverage(this, dp);
            }

            AppViewModel.Current.FireCoverageObjectsChanged(null, null);
        }

        /// <summary>
        /// Calculates statistics for this zone with respect to a given risk grade
        /// </summary>
        /// <param name="riskGrade">Risk Grade to calculate statistics with</param>
        /// <param name="dp">Number of decimal places to round values to</param>
        internal CoverageResults CalcGeneralStatisticsAtRiskGrade(sbyte[] visibility, RiskGrade riskGrade, bool forceExplicit = false, int dp = 1)
        {
            // Allocate results class
            CoverageResults results = new CoverageResults(this, CoverageResultsType.RiskGrade, riskGrade);

            // Handle as special case overall zone risk grade matches given risk grade
            if (BaseZone.RiskGrade == riskGrade)
            {
                // Without forceExplicit, the matching grade reuses the overall Coverage values, so
                // GenerateGeneralStatistics must have run first.
                if (!forceExplicit)
                {
                    for (int ii = 0; ii < CoverageResults.Levels; ii++)
                    {
                        results[ii] = Coverage[ii];
                    }
                } else
                {
                    // The explicit path recounts from the given visibility array and relabels the
                    // result as a risk grade result.
                    results = GenerateGeneralStatistics(visibility);
                    results.Type = CoverageResultsType.RiskGrade;
                }
            }
            // Handle normally otherwise
            else
            {
                // Ensure that points are not double counted!
                bool[] considered = new bool[BaseZone.numPoints];

                // Initialize variables for calculation
                int useful_visibility = 0;
                bool isExternal, isNotNull, isSubzoneNotNull;
                int counter, index, subIndex;
                // The union of subzones with the matching grade is counted. Overlapping subzones
                // count a shared point once, because of the local considered array.
                foreach (SubZone subZone in BaseZone.Subzones)
                {
                    // Calculate statistics only over matching risk grades
                    if (subZone.RiskGrade == riskGrade)
                    {
                        // Assess subzone statistics
                        for (int kk = subZone.kstart; kk <= subZone.kend; kk++)
                        {
                            for (int jj = subZone.jstart; jj <= subZone.jend; jj++)
                            {
                                for (int ii = subZone.istart; ii <= subZone.iend; ii++)
                                {
                                    // The full-grid index and the subzone-local index address the
                                    // same point. For example, a subzone starting at (2, 0, 0)
                                    // with Ni 4 maps grid point (3, 1, 0) to local index 1 + 4 =
                                    // 5.
                                    index = ii + jj * BaseZone.ni + kk * BaseZone.ni * BaseZone.nj;
                                    subIndex = ii - subZone.istart + (jj - subZone.jstart) * subZone.Ni + (kk - subZone.kstart) * subZone.Ni * subZone.Nj;

                                    isExternal = BaseZone.IgnoreInternalCalcs || BaseZone.External != null && BaseZone.External[index];
                                    isNotNull = BaseZone.NullPoints != null && !BaseZone.NullPoints[index];
                                    isSubzoneNotNull = subZone.NullPoints != null && !subZone.NullPoints[subIndex];
                                    // A point is counted only once, only if it is external, and
                                    // only if it is non-null in both the zone and the subzone.
                                    if (!considered[index] && isExternal && isNotNull && isSubzoneNotNull)
                                    {
                                        
                                        useful_visibility = visibility[index] >= CoverageResults.Levels ? CoverageResults.MaxLevel : visibility[index]; ;

                                        results.Counter[useful_visibility]++;
                                        considered[index] = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Calculate coverage
                counter = System.Linq.Enumerable.Count(considered, b => b);
                // With no counted points, all percentages stay at their initial values, and the
                // results are only rounded.
                if (counter > 0)
                {
                    for (int ii = 1; ii < CoverageResults.Levels; ii++)
                    {
                        // Accumulate values of fully covered.  If all points are visible from at least 2 it can see from 3 etc as
                        // well.  It is done like this because of grouping.
                        if (ii < CoverageResults.MaxLevel)
                        {
                            for (int jj = ii + 1; jj < CoverageResults.Levels; jj++)
                            {
                                results.Counter[ii] += results.Counter[jj];
                            }
                        }
                        // The percentage is taken over the points counted in matching subzones,
                        // not over the whole zone. For example, 30 of 120 points gives 25.0.
                        results[ii] = 100.0 * results.Counter[ii] / counter;
                    }
                }

                results.Round(dp);
            }

            return results;
        }

        /// <summary>
        /// Resets the overall results in place, notifies listeners, then resets the current risk
        /// grade results.
        /// </summary>
        internal void ResetVisibilityStatistics()
        {
            coverage.Reset();
            NotifyPropertyChanged("Coverage");
            ResetRiskGradeStatistics();
        }

        internal void ResetRiskGradeStatistics()
        {
            // Works on the current list. A later CalcRiskGradeAndSubzoneStatistics replaces the
            // list with new objects anyway.
            for (int ii = 0; ii < RiskGradeCoverage.Count; ii++)
            {
                RiskGradeCoverage[ii].Reset();
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Regenerates only when the zone is stale. param must be null or a boolean, or the cast
        /// throws. Passing true turns on progress reporting. The project is notified afterwards
        /// with the same param.
        /// </summary>
        internal void Regen(object param)
        {
            if (!IsUpToDate)
            {
                if (param != null && (Boolean)param)
                {
                    isReportingProgress = true;
                }

                // The counts are cleared before recalculation, so any reference that
                // CalcVisibilityToAll does not fill in will be missing for the statistics.
                PointVisibility = new Dictionary<CoverageReference, sbyte[]>(RiskGrade.DistinctReferences(IsFireZone).Count);

                CalcVisibilityToAll();
                
                GenerateStatistics();
                
                // The setter may still store false if any detector is out of date.
                IsUpToDate = true;

                Project.Current.NotifyCommonZoneChanged(this, param);
            }
        }

        /// <summary>
        /// Same sequence as Regen, but the project is not notified, so callers must handle any
        /// follow-up themselves.
        /// </summary>
        internal void RegenWithoutProjectNotify(object param = null)
        {
            if (!IsUpToDate)
            {
                if (param != null && (Boolean)param)
                {
                    isReportingProgress = true;
                }

                PointVisibility = new Dictionary<CoverageReference, sbyte[]>(RiskGrade.DistinctReferences(IsFireZone).Count);

                CalcVisibilityToAll();

                GenerateStatistics();

                IsUpToDate = true;
            }
        }

        /// <summary>
        /// Queues DoWork with WorkCompleted as its continuation. Nothing is queued if the zone is
        /// already up to date. The label names the zone's kind and name.
        /// </summary>
        internal void RegenInBackground(object param = null)
        {
            if (!IsUpToDate)
            {
                if (IsFireZone)
                {
                    InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating Fire Zone '" + Name + "'");
                }
                else
                {
                    InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating Gas Zone '" + Name + "'");
                }
            }
        }
        #endregion

        #region Commands Execution
        /// <summary>
        /// Background part of a regeneration. It always reports progress, and it times only the
        /// visibility calculation, not the statistics.
        /// </summary>
        private void DoWork()
        {
            currentProgress = 0;
            isReportingProgress = true;

            PointVisibility = new Dictionary<CoverageReference, sbyte[]>(RiskGrade.DistinctReferences(IsFireZone).Count);

            var startTime = DateTime.UtcNow;
            CalcVisibilityToAll();
            var endTime = DateTime.UtcNow;
            
            if (IsFireZone)
            {
                // Elapsed wall-clock time in whole milliseconds, stored in the fire or gas field
                // according to the zone's kind.
                BaseZone.FireZoneSimulationTime = Math.Round((endTime - startTime).TotalMilliseconds);
            }
            else
            {
                BaseZone.GasZoneSimulationTime = Math.Round((endTime - startTime).TotalMilliseconds);
            }

            GenerateStatistics();
        }

        /// <summary>
        /// Runs after DoWork. It marks this zone up to date, and marks the shared base zone up to
        /// date only if every fire or gas zone built on an equal BaseZone is up to date as well.
        /// </summary>
        private void WorkCompleted()
        {
            InsightApp.Current.ResetProgress();
            IsUpToDate = true;

            if (Project.Current.FireAndGasZones != null)
            {
                bool areAllRelativeZoneUpToDate = true;
                foreach (var zone in Project.Current.FireAndGasZones)
                {
                    if (zone.BaseZone.Equals(BaseZone))
                    {
                        areAllRelativeZoneUpToDate = areAllRelativeZoneUpToDate && zone.IsUpToDate;
                    }
                }

                if (areAllRelativeZoneUpToDate)
                {
                    BaseZone.IsUpToDate = true;
                }
            }

            Project.Current.NotifyCommonZoneChanged(this, null);
        }

        /// <summary>
        /// Sets the flag and notifies listeners without the setter's detector checks, cascades,
        /// progress reset or base-zone check.
        /// </summary>
        internal void SetUpToDateStealth(bool value)
        {
            isUpToDate = value;
            NotifyPropertyChanged("IsUpToDate");
        }
        #endregion

        #region ISerializeable Implementation
        /// <summary>
        /// Writes the forward layout read by the deserialization constructor. isReportingProgress
        /// is written but never read back, since loading always sets it to false.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("BaseZone", BaseZone);
            info.AddValue("Coverage", coverage);
            info.AddValue("RiskGradeCoverage", RiskGradeCoverage);
            info.AddValue("IsFireZone", IsFireZone);
            info.AddValue("isReportingProgress", isReportingProgress);
            info.AddValue("isUpToDate", isUpToDate);

            // Keys and values come from enumerating the same dictionary, so the two parallel lists
            // stay aligned by position.
            var keyBackup = new List<CoverageReference>(PointVisibility.Keys);
            // Write Point Visibility into typed bytes
            var pointVisBackup = new List<byte[]>();
            foreach (var key in PointVisibility)
            {
                // Each sbyte count is stored as an unsigned byte. For example, -1 is written as
                // 255 and turned back into -1 on load.
                pointVisBackup.Add(key.Value.Select(v => (byte)v).ToArray());
            }
            info.AddValue("pointVisibilityKeys", keyBackup);
            info.AddValue("pointVisibilityValues", pointVisBackup);

            // Written even when null, as it is for gas zones.
            info.AddValue("Optimization", Optimization);
        }

        #endregion

        /// <summary>
        /// For fire zones that have an optimization, marks the flame detector layout as not up to
        /// date.
        /// </summary>
        private void SetOptimizationUpToDateStatus(bool isUpToDate)
        {
            if (IsFireZone && Optimization != null)
            {
                (Optimization.ProblemDefinition as FlameDetectorLayout).IsUpToDate = false;
            }

        }

        public override string ToString()
        {
            // For example, a gas zone whose base zone is named "Z1" gives "Gas zone for Z1".
            return (IsFireZone ? "Fire" : "Gas") + " zone for " + BaseZone.Name;
        }
    }
}
