/*
 * Precomputes, for each simulation in a RiskAnalysis, whether a monitor's reading reaches a low
 * and a high gas alarm threshold, and keeps the results as two bool arrays. Each subclass fills
 * both arrays in CreateDetectionArray: the point detector reads one interpolated octree value, and
 * the open-path detector samples along a segment and scales the average by the segment length.
 * Both first turn the %LEL or ppm thresholds into the analysis variable's scale through its
 * multiplier. The base class then answers queries by mapping each true entry back, by index, to
 * analysis.IncludedSimulations. Until the arrays are filled, the query methods report no
 * detections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CFD.PostProcessing;

namespace Insight.Risk.Optimization
{
    /// <summary>
    /// Decorates a <see cref="Monitor"/>. Has two detection arrays, one for high, one for low detectors.
    /// </summary>
    [Serializable()]
    public abstract class DetectorWrapper
    {
        #region Constructors
        public DetectorWrapper()
        {
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Both implementations here size each array to analysis.IncludedSimulationIDs.Count, so
        /// entry j always refers to the j-th included simulation.
        /// </summary>
        internal abstract void CreateDetectionArray(RiskAnalysis analysis, Common.Units.GasConcentration loAlarm, Common.Units.GasConcentration hiAlarm);

        /// <summary>
        /// True as soon as any entry is true; a null array gives false rather than throwing.
        /// </summary>
        internal bool DetectsSomeSimulationsLo(RiskAnalysis analysis)
        {
            if (this.DetectionArrayLo != null)
                return this.DetectionArrayLo.Any(d => d);
            return false;
        }

        internal bool DetectsSomeSimulationsHi(RiskAnalysis analysis)
        {
            if (this.DetectionArrayHi != null)
                return this.DetectionArrayHi.Any(d => d);
            return false;
        }

        /// <summary>
        /// Returns the included simulations whose low entry is true, in index order. An index past
        /// IncludedSimulations.Count adds null instead of throwing, so the list can hold nulls. It
        /// is empty when the array is null or all false.
        /// </summary>
        internal List<Insight.CFD.CFDSimulationWrapper> GetDetectedSimulationsLo(RiskAnalysis analysis)
        {
            if (this.DetectsSomeSimulationsLo(analysis))
            {
                var detected = new List<Insight.CFD.CFDSimulationWrapper>(analysis.IncludedSimulations.Count);
                for (int j = 0; j < this.DetectionArrayLo.Length; j++)
                {
                    if (this.DetectionArrayLo[j])
                        detected.Add(j < analysis.IncludedSimulations.Count ? analysis.IncludedSimulations[j] : null);
                }
                return detected;
            }
            return new List<Insight.CFD.CFDSimulationWrapper>();
        }

        /// <summary>
        /// Same mapping as GetDetectedSimulationsLo, driven by the high-alarm array.
        /// </summary>
        internal List<Insight.CFD.CFDSimulationWrapper> GetDetectedSimulationsHi(RiskAnalysis analysis)
        {
            if (this.DetectsSomeSimulationsHi(analysis))
            {
                var detected = new List<Insight.CFD.CFDSimulationWrapper>(analysis.IncludedSimulations.Count);
                for (int j = 0; j < this.DetectionArrayHi.Length; j++)
                {
                    if (this.DetectionArrayHi[j])
                        detected.Add(j < analysis.IncludedSimulations.Count ? analysis.IncludedSimulations[j] : null);
                }
                return detected;
            }
            return new List<Insight.CFD.CFDSimulationWrapper>();
        }

        public override string ToString()
        {
            // The wrapper's text is its monitor's text, so ReferenceMonitor has to be set for this
            // to work.
            return this.ReferenceMonitor.ToString();
        }

        public abstract void NotifyChanged(string propertyName);
        #endregion

        #region Properties
        /// <summary>
        /// The underlying <see cref="Monitor"/>.
        /// </summary>
        public Monitor ReferenceMonitor
        {
            get;
            set;
        }
        /// <summary>
        /// Detection array for low alarm.
        /// </summary>
        public bool[] DetectionArrayLo
        {
            get { return this.detectionArray; }
            set { this.detectionArray = value; }
        }

        private bool[] detectionArray;

        /// <summary>
        /// Detection array for high alarm.
        /// </summary>
        public bool[] DetectionArrayHi
        {
            get { return this.detectionArrayHi; }
            set { this.detectionArrayHi = value; }
        }

        private bool[] detectionArrayHi;
        #endregion
    }

    /// <summary>
    /// Decorates a <see cref="MonitorLine"/>.
    /// </summary>
    [Serializable()]
    public class OpenPathDetectorWrapper : DetectorWrapper, System.ComponentModel.INotifyPropertyChanged
    {
        public OpenPathDetectorWrapper() : base()
        {
        }

        public OpenPathDetectorWrapper(MonitorLine line) : base()
        {
            this.ReferenceMonitor = line;
        }

        #region Methods
        internal override void CreateDetectionArray(RiskAnalysis analysis, Common.Units.GasConcentration lo, Common.Units.GasConcentration hi)
        {
            // ReferenceMonitor is read as a MonitorLine; the path runs from Point1 to Point2.
            Maths.LengthPoint3D point = (this.ReferenceMonitor as MonitorLine).Point1;
            Maths.LengthPoint3D other = (this.ReferenceMonitor as MonitorLine).Point2;

            this.DetectionArrayLo = new bool[analysis.IncludedSimulationIDs.Count];
            this.DetectionArrayHi = new bool[analysis.IncludedSimulationIDs.Count];

            var variable = analysis.Variable;
            float loConc = 0.0f;
            float hiConc = 0.0f;
            float multiplier = analysis.Variable.Multiplier;

            // use a different multiplier for flammable gas
            if (lo.Unit == Common.Units.GasConcentrationUnit.percentLEL)
            {
                // The LFL stays 0.05 unless the variable supplies one: a volume-fraction variable
                // uses its fluid's LFL, and a flammable-gas variable uses the average mixture's
                // LFL.
                float lfl = 0.05f;
                if (analysis.Variable is CFD.VolumeFractionPostVariable)
                    lfl = (analysis.Variable as CFD.VolumeFractionPostVariable).Fluid.LFL.Value;
                else if (analysis.Variable is CFD.FlammableGasPostVariable)
                {
                    lfl = (analysis.Variable as CFD.FlammableGasPostVariable).GetAverageFlammableMixture().LFL.Value;
                    // Dividing the multiplier by the LFL cancels the later multiplication by the
                    // LFL. With Multiplier 1, LFL 0.04 and lo 20, the multiplier is 25, loConc is
                    // 0.8 and valueLo is 20, which is Multiplier × lo.Value.
                    multiplier = (float)(analysis.Variable.Multiplier / ((lfl > 0) ? lfl : 0.05));
                }
                // A zero LFL would make both thresholds 0, so every non-negative reading would
                // count as detected.
                if (lfl == 0.0)
                    lfl = 0.05f;
               
                // On this path, lo.Value is multiplied by the LFL with no 1e-2 factor: 20 with LFL
                // 0.05 gives 1.0.
                loConc = (float)lo.Value * lfl;
                hiConc = (float)hi.Value * lfl;
            }
            else if (lo.Unit == Common.Units.GasConcentrationUnit.ppm)
            {
                // ppm becomes a fraction, for example 100 ppm → 1e-4.
                loConc = (float)lo.Value * 1e-6f;
                hiConc = (float)hi.Value * 1e-6f;
            }

            // For any unit other than %LEL or ppm, both concentrations stay 0, so both thresholds
            // are 0.
            float valueLo = multiplier * loConc;
            float valueHi = multiplier * hiConc;

            // The sample count along the path is the number of voxels the octree reports the
            // segment crossing.
            int nSteps = 0;
            try
            {
                // Any exception here is swallowed and leaves nSteps at 0.
                nSteps = analysis.Octree.GetTraversedVoxels(point, new Vector3D(point, other), 1000, false, 1000).Count;
            }
            catch (Exception) { }

            // With no steps, both arrays keep their default all-false entries.
            if (nSteps > 0)
            {
                for (int j = 0; j < analysis.IncludedSimulationIDs.Count; j++)
                {
                    double[] values = new double[nSteps];

                    // This maps the included simulation to its slot in the octree data; an ID
                    // missing from OctreeSimulationIDs yields -1.
                    int octreeIndex = analysis.OctreeSimulationIDs.IndexOf(analysis.IncludedSimulationIDs[j]);

                    for (int k = 0; k < nSteps; k++)
                    {
                        // t runs over [0, 1) in equal steps, so Point2 itself is never sampled:
                        // nSteps 4 samples t = 0, 0.25, 0.5 and 0.75.
                        double t = (double)k / nSteps;
                        var p = point * (1 - t) + other * t;
                        values[k] += analysis.Octree.InterpolateAtLocation((Maths.Point3F)p, octreeIndex);
                    }

                    // Mean sample times segment length. For example, an average of 0.02 over a
                    // 10-unit path gives 0.2.
                    double valueToCompare = values.Average() * Point3D.Distance(point, other);

                    // The comparison is >=, so a reading exactly at the threshold counts as
                    // detected.
                    this.DetectionArrayLo[j] = (valueToCompare >= valueLo);
                    this.DetectionArrayHi[j] = (valueToCompare >= valueHi);
                }
            }
        }

        public override void NotifyChanged(string propertyName)
        {
            // This lets the base class raise PropertyChanged on behalf of the subclass.
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #endregion

        /// <summary>
        /// The attribute keeps the event's backing delegate, and so any subscribers, out of
        /// serialization.
        /// </summary>
        [field:NonSerialized()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Decorates a <see cref="MonitorPoint"/>.
    /// </summary>
    [Serializable()]
    public class PointDetectorWrapper : DetectorWrapper, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// X,Y, and Z components of the location of the detector in the optimizer model (grid not considered).
        /// </summary>
        internal Maths.Point3F Location
        {
            get;
            set;
        }

        #region Constructors
        public PointDetectorWrapper()
        {
        }

        public PointDetectorWrapper(MonitorPoint p)
        {
            this.ReferenceMonitor = p;
        }

        public PointDetectorWrapper(Maths.Point3F location)
        {
            // Stores a new Point3F built from the argument rather than the caller's instance, and
            // leaves ReferenceMonitor unset.
            this.Location = new Maths.Point3F(location);
        }
        #endregion

        #region Methods
        internal override void CreateDetectionArray(RiskAnalysis analysis, Common.Units.GasConcentration lo, Common.Units.GasConcentration hi)
        {
            this.DetectionArrayLo = new bool[analysis.IncludedSimulationIDs.Count];
            this.DetectionArrayHi = new bool[analysis.IncludedSimulationIDs.Count];

            var variable = analysis.Variable;
            float loConc = 0.0f;
            float hiConc = 0.0f;
            float multiplier = analysis.Variable.Multiplier;

            // use a different multiplier for flammable gas
            if (lo.Unit == Common.Units.GasConcentrationUnit.percentLEL)
            {
                float lfl = 0.05f;
                if(analysis.Variable is CFD.VolumeFractionPostVariable)
                    lfl = (analysis.Variable as CFD.VolumeFractionPostVariable).Fluid.LFL.Value;
                else if (analysis.Variable is CFD.FlammableGasPostVariable)
                {
                    lfl = (analysis.Variable as CFD.FlammableGasPostVariable).GetAverageFlammableMixture().LFL.Value;
                    multiplier = (float)(analysis.Variable.Multiplier / ((lfl > 0) ? lfl : 0.05));
                }
                if (lfl == 0.0)
                    lfl = 0.05f;

                // Percent LEL becomes a fraction: 20 %LEL with LFL 0.05 gives 20 × 0.05 × 0.01 =
                // 0.01.
                loConc = (float)lo.Value * lfl * 1e-2f;
                hiConc = (float)hi.Value * lfl * 1e-2f;
            }
            else if (lo.Unit == Common.Units.GasConcentrationUnit.ppm)
            {
                loConc = (float)lo.Value * 1e-6f;
                hiConc = (float)hi.Value * 1e-6f;
            }

            float valueLo = multiplier * loConc;
            float valueHi = multiplier * hiConc;

            // An explicit Location takes precedence; otherwise the point comes from the wrapped
            // MonitorPoint.
            Maths.Point3F point = this.Location ?? (Maths.Point3F)(this.ReferenceMonitor as MonitorPoint).Point;

            for (int j = 0; j < analysis.IncludedSimulationIDs.Count; j++)
            {
                // This converts the included simulation ID to its octree slot; it is -1 if the ID
                // is absent.
                int octreeIndex = analysis.OctreeSimulationIDs.IndexOf(analysis.IncludedSimulationIDs[j]);
                // A single interpolated value at the detector point, with no length factor, is
                // compared with both thresholds using >=.
                float valueToCompare = analysis.Octree.InterpolateAtLocation(point, octreeIndex);
                this.DetectionArrayLo[j] = (valueToCompare >= valueLo);
                this.DetectionArrayHi[j] = (valueToCompare >= valueHi);
            }
        }

        public override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #endregion

        [field:NonSerialized()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
