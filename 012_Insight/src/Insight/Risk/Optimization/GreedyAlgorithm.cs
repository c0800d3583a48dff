/*
 * Chooses a set of gas detector positions that reaches alarm and control coverage targets, adding
 * one detector at a time. Run scores candidates from the point and open-path detector locations in
 * the settings. Each candidate is scored by its distance from the target coverages, and the voting
 * rules decide when a simulation counts as detected. OptimalRun scores every octree node as a
 * point detector directly from per-simulation values. It uses a fixed single-detection alarm rule
 * and a two-detection control rule. Both stop at 100 detectors, when no candidate improves the
 * score, or when both targets are met, and they return a DetectorSet with alarm and control
 * detections set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Common.Units;
using Insight.Octrees;

namespace Insight.Risk.Optimization
{
    public class GreedyAlgorithm
    {
        #region Properties
        /// <summary>
        /// Source of the simulations, octree and post-processing variable; both runs need it set
        /// first.
        /// </summary>
        internal RiskAnalysis Analysis { get; set; }
        #endregion Properties

        #region Constructors
        public GreedyAlgorithm()
        {
            
        }

        public GreedyAlgorithm(RiskAnalysis analysis)
            : this()
        {
            this.Analysis = analysis;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Greedy loop: each round evaluates every unused candidate against the detectors already
        /// chosen and keeps the one whose alarm and control effectiveness lies closest to the
        /// targets.
        /// </summary>
        internal DetectorSet Run(GasDetectorOptimizationSettings settings)
        {
            DetectorSet detectorSet = new DetectorSet(Analysis, settings);

            #region Generate full detector set including open path detectors and exclusion areas
            // A second set holds every candidate location; detectorSet gets only the chosen ones.
            DetectorSet fullDetectorSet = new DetectorSet(Analysis, settings);

            fullDetectorSet.AddRange(settings.GroupFilteredPointDetectorLocations().Select(mp => new PointDetectorWrapper(mp)));
            fullDetectorSet.AddRange(settings.GroupFilteredOpenPathDetectorLocations().Select(mp => new OpenPathDetectorWrapper(mp)));

            fullDetectorSet.FullRegen();
            #endregion Generate full detector set including open path detectors and exclusion areas

            #region Apply greedy algorithm
            List<DetectorWrapper> unusedDetectors = new List<DetectorWrapper>(fullDetectorSet);
            Effectiveness maxEffectiveness = new Effectiveness(Analysis, Analysis.AllSimulations);
            // Targets are percentages of the value reached by all simulations, e.g.
            // CoverageTargetAlarm 90 with a maximum of 200 gives 180.
            double targetAlarmCoverage = 0.01 * settings.CoverageTargetAlarm * maxEffectiveness.GetValue(settings.Type);
            double targetControlCoverage = 0.01 * settings.CoverageTargetControl * maxEffectiveness.GetValue(settings.Type);
            // Distance of zero coverage from the targets; a candidate must beat it to be picked.
            double maxEffectivenessDistance = Effectiveness.DistanceTo(targetAlarmCoverage, targetControlCoverage, 0, 0);
            double alarmEffectiveness;
            double controlEffectiveness;
            double costIndex;
            double currentCoverageAlarm = 0;
            double currentCoverageControl = 0;
            double previousCoverageAlarm = 0;
            double previousCoverageControl = 0;

            // Candidates that detect no simulation at the low level are dropped before scoring.
            unusedDetectors = unusedDetectors.Except(unusedDetectors.Where(d => !d.DetectsSomeSimulationsLo(Analysis))).ToList();

            List<CFDSimulationWrapper> narrowDetections = new List<CFDSimulationWrapper>();
            List<CFDSimulationWrapper> wideDetections = new List<CFDSimulationWrapper>();

            // Each candidate's low and high detections are looked up once here, so the loop below
            // only reads dictionaries.
            Dictionary<DetectorWrapper, List<CFDSimulationWrapper>> lowResDetections =
                new Dictionary<DetectorWrapper, List<CFDSimulationWrapper>>(unusedDetectors.Count);


            Dictionary<DetectorWrapper, List<CFDSimulationWrapper>> highResDetections =
                new Dictionary<DetectorWrapper, List<CFDSimulationWrapper>>(unusedDetectors.Count);

            foreach (DetectorWrapper d in unusedDetectors)
            {
                lowResDetections.Add(d, d.GetDetectedSimulationsLo(Analysis));
                highResDetections.Add(d, d.GetDetectedSimulationsHi(Analysis));
            }

            Dictionary<CFDSimulationWrapper, List<DetectorWrapper>> wrapperDetectionLo;
            Dictionary<CFDSimulationWrapper, List<DetectorWrapper>> wrapperDetectionHi;

            List<CFDSimulationWrapper> wrappers = Analysis.AllSimulations;

            // Per simulation, the chosen detectors that see it at each level; both lists start
            // empty and grow only when a detector is picked.
            wrapperDetectionLo = new Dictionary<CFDSimulationWrapper, List<DetectorWrapper>>(wrappers.Count);
            wrapperDetectionHi = new Dictionary<CFDSimulationWrapper, List<DetectorWrapper>>(wrappers.Count);

            foreach (CFDSimulationWrapper w in wrappers)
            {
                wrapperDetectionLo.Add(w, new List<DetectorWrapper>());
                wrapperDetectionHi.Add(w, new List<DetectorWrapper>());
            }

            new Effectiveness();

            // The loop ends when candidates run out or 100 detectors are chosen; the breaks below
            // end it earlier.
            while (unusedDetectors.Count > 0 && detectorSet.Count < 100)
            {
                DetectorWrapper mostEffective = null;

                // The best candidate of this round, with its coverage stored in
                // currentCoverageAlarm and currentCoverageControl.
                double bestEffectivenessDistance = double.MaxValue;

                currentCoverageAlarm = 0;
                currentCoverageControl = 0;

                // Read at the start of each round, after the previous pick was added to
                // detectorSet.
                List<CFDSimulationWrapper> detectedSimulationsAlarmCandidateLo = detectorSet.DetectedSimulationsLo;
                List<CFDSimulationWrapper> detectedSimulationsAlarmCandidateHi = detectorSet.DetectedSimulationsHi;

                for (int idx = 0; idx < unusedDetectors.Count; idx++)
                {
                    List<CFDSimulationWrapper> detectionLo = lowResDetections[unusedDetectors[idx]];
                    List<CFDSimulationWrapper> detectionHi = highResDetections[unusedDetectors[idx]];

                    // Candidates with no low-level detection are skipped and keep the round's best
                    // unchanged.
                    if (detectionLo.Count > 0)
                    {
                        // Alarm coverage: a simulation counts if the chosen detectors or this
                        // candidate detect it at the selected level.
                        if (settings.AlarmVoting == AlarmVoting.Lo)
                            narrowDetections = detectedSimulationsAlarmCandidateLo.Union(detectionLo).ToList();
                        else if (settings.AlarmVoting == AlarmVoting.Hi)
                            narrowDetections = detectedSimulationsAlarmCandidateHi.Union(detectionHi).ToList();

                        // Control rules: Hi needs one high detection. HiHi counts a simulation
                        // already seen by two chosen detectors at high level, or by one chosen
                        // detector plus this candidate.
                        if (settings.ControlVoting == ControlVoting.Hi)
                            wideDetections = detectedSimulationsAlarmCandidateHi.Union(detectionHi).ToList();
                        else if (settings.ControlVoting == ControlVoting.HiHi)
                        {
                            // union of two detections
                            wideDetections = wrapperDetectionHi.Where(kvp => kvp.Value.Count >= 2).Select(kvp => kvp.Key).Union(
                            // looking for pockets of single detection then add in the new detector
                                                    wrapperDetectionHi.Where(kvp => kvp.Value.Count == 1).Select(kvp => kvp.Key).Intersect(detectionHi)).ToList();
                        }
                        else if (settings.ControlVoting == ControlVoting.LoLo)
                        {
                            // LoLo is the same two-detection rule at the low level.
                            wideDetections = wrapperDetectionLo.Where(kvp => kvp.Value.Count >= 2).Select(kvp => kvp.Key).Union(
                            wrapperDetectionLo.Where(kvp => kvp.Value.Count == 1).Select(kvp => kvp.Key).Intersect(detectionLo)).ToList();
                        }
                        else if (settings.ControlVoting == ControlVoting.HiLo)
                        {
                            wideDetections = new List<CFDSimulationWrapper>();

                            // HiLo counts a simulation when one detector sees it at high level and
                            // a different detector sees it at low level; the candidate is added to
                            // copies of the lists, so the shared maps stay unchanged while
                            // scoring.
                            foreach (CFDSimulationWrapper w in wrappers)
                            {
                                List<DetectorWrapper> lowDetections = new List<DetectorWrapper>(wrapperDetectionLo[w]);
                                List<DetectorWrapper> highDetections = new List<DetectorWrapper>(wrapperDetectionHi[w]);

                                if (detectionLo.Contains(w))
                                    lowDetections.Add(unusedDetectors[idx]);

                                if (detectionHi.Contains(w))
                                    highDetections.Add(unusedDetectors[idx]);

                                // A single detector in both lists does not count, but detector A
                                // at high level with detector B at low level does.
                                if (highDetections.Any(h => lowDetections.Any(l => !Equals(l, h))))
                                    wideDetections.Add(w);
                            }
                        }
                        else if (settings.ControlVoting == ControlVoting.HiLoLo)
                        {
                            // HiLoLo counts a simulation that meets the LoLo rule or has a single
                            // high-level detection.
                            wideDetections = wrapperDetectionLo.Where(kvp => kvp.Value.Count >= 2).Select(kvp => kvp.Key).Union(
                                wrapperDetectionLo.Where(kvp => kvp.Value.Count == 1).Select(kvp => kvp.Key).Intersect(detectionLo)).
                                Union(
                                    detectedSimulationsAlarmCandidateHi.Union(detectionHi)).ToList();
                        }

                        alarmEffectiveness = Effectiveness.GetEffectiveness(narrowDetections, settings.Type);
                        controlEffectiveness = Effectiveness.GetEffectiveness(wideDetections, settings.Type);

                        // Lower cost is better; it measures how far the candidate's coverage pair
                        // lies from the target pair.
                        costIndex = Effectiveness.DistanceTo(targetAlarmCoverage, targetControlCoverage, alarmEffectiveness, controlEffectiveness);

                        // Strict comparisons keep the first candidate among equal costs.
                        if (costIndex < bestEffectivenessDistance &&
                            costIndex < maxEffectivenessDistance)
                        {
                            bestEffectivenessDistance = costIndex;
                            mostEffective = unusedDetectors[idx];

                            currentCoverageAlarm = alarmEffectiveness;
                            currentCoverageControl = controlEffectiveness;
                        }
                    }


                }

                // Stops when the round's best coverage equals the previous round's, so a pick that
                // adds nothing ends the search.
                if (currentCoverageAlarm == previousCoverageAlarm && currentCoverageControl == previousCoverageControl)
                    break;

                detectorSet.Add(mostEffective);

                // Only the chosen detector leaves the pool; the others are scored again next
                // round.
                unusedDetectors.Remove(mostEffective);

                previousCoverageAlarm = currentCoverageAlarm;
                previousCoverageControl = currentCoverageControl;

                List<CFDSimulationWrapper> addedDetectionLo = lowResDetections[mostEffective];
                List<CFDSimulationWrapper> addedDetectionHi = highResDetections[mostEffective];

                // The per-simulation maps are updated only after a pick, so the two-detection
                // rules in later rounds count this detector.
                addedDetectionLo.ForEach(w => wrapperDetectionLo[w].Add(mostEffective));
                addedDetectionHi.ForEach(w => wrapperDetectionHi[w].Add(mostEffective));

                // Stops once both targets are reached, even when candidates remain.
                if (currentCoverageAlarm >= targetAlarmCoverage && currentCoverageControl >= targetControlCoverage)
                    break;
            }
            #endregion Apply greedy algorithm

            // Works out the final alarm and control detections of the chosen set before it is
            // returned.
            detectorSet.SetDetectedAlarmAndControl();
            return detectorSet;

        }

        /// <summary>
        /// Greedy search over every octree node as a point detector, done in parallel. Alarm means
        /// one node's value reaches the alarm threshold. Control means a second node does.
        /// </summary>
        internal DetectorSet OptimalRun(GasDetectorOptimizationSettings settings)
        {
            int maxDetectors = 100;
            List<RiskNode> selectedNodes = new List<RiskNode>();
            float alarmInVariableUnits = GetAlarmInVariableUnits(settings);
            // Each octree node is a candidate location, and its SimulationValues give the
            // concentration for each octree simulation.
            List<RiskNode> unusedNodes = new List<RiskNode>(Analysis.Octree.AllNodes);
            Effectiveness maxEffectiveness = new Effectiveness(Analysis, Analysis.AllSimulations);
            double targetAlarmCoverage = 0.01 * settings.CoverageTargetAlarm * maxEffectiveness.GetValue(settings.Type);
            double targetControlCoverage = 0.01 * settings.CoverageTargetControl * maxEffectiveness.GetValue(settings.Type);
            object lockObj = new object();

            // Only inflow simulations are scored; map[j] gives the position of inflow simulation j
            // in OctreeSimulations, which is the index used in SimulationValues.
            List<InflowSimulation> inflowSimulations = Analysis.OctreeSimulations
                .Where(w => w is InflowSimulation)
                .Select(w => w as InflowSimulation)
                .ToList();

            int[] map = new int[inflowSimulations.Count];

            for (int j = 0; j < inflowSimulations.Count; j++)
                map[j] = Analysis.OctreeSimulations.IndexOf(inflowSimulations[j]);

            // Per inflow simulation: detectedAlarm is set by the first chosen node that reaches
            // the threshold, and detectedControl by a later one.
            bool[] detectedAlarm = new bool[inflowSimulations.Count];
            bool[] detectedControl = new bool[inflowSimulations.Count];

            // Each simulation adds 1 for Scenario, its scenario frequency for Frequency, or its
            // risk for Risk.
            Func<InflowSimulation, double> getValue = null;

            if (settings.Type == RiskDataType.Scenario)
                getValue = w => 1d;
            else if (settings.Type == RiskDataType.Frequency)
                getValue = w => w.ScenarioFrequency.Value;
            else if (settings.Type == RiskDataType.Risk)
                getValue = w => w.Risk.Value;

            double currentAlarm = 0;
            double currentControl = 0;
            double bestAlarm = 0;
            double bestControl = 0;
            double bestDistance = double.MaxValue;

            while (unusedNodes.Count > 0 && selectedNodes.Count < maxDetectors)
            {
                RiskNode bestNode = null;
                // Candidates are scored as gains on top of the coverage from the nodes already
                // chosen.
                currentAlarm = bestAlarm;
                currentControl = bestControl;

                // The remaining nodes are split into index ranges, and each range is scanned in
                // parallel, with Item1 inclusive and Item2 exclusive.
                OrderablePartitioner<Tuple<int, int>> partitioner = Utilities.CreatePartitioner(unusedNodes, -1, 100);
                List<(RiskNode Node, double Distance, double Alarm, double Control)> bestInPart =
                    new List<(RiskNode Node, double Distance, double Alarm, double Control)>();

                // Workers only read the shared arrays and lists; the single shared write is to
                // bestInPart, and it is done under lockObj.
                Parallel.ForEach(partitioner, part =>
                {
                    RiskNode partBestNode = null;
                    double partBestAlarm = 0;
                    double partBestControl = 0;
                    double partBestDistance = double.MaxValue;

                    for (int n = part.Item1; n < part.Item2; n++)
                    {
                        RiskNode node = unusedNodes[n];
                        double addedAlarm = 0;
                        double addedControl = 0;

                        // A node adds alarm value for simulations not yet alarmed, and control
                        // value for simulations already alarmed but not yet controlled; it never
                        // adds both for one simulation.
                        for (int s = 0; s < inflowSimulations.Count; s++)
                        {
                            int simulationIndex = map[s];

                            if (!detectedAlarm[s] && node.SimulationValues[simulationIndex] >= alarmInVariableUnits)
                                addedAlarm += getValue(inflowSimulations[s]);

                            if (detectedAlarm[s] && !detectedControl[s] && node.SimulationValues[simulationIndex] >= alarmInVariableUnits)
                                addedControl += getValue(inflowSimulations[s]);
                        }

                        double alarm = currentAlarm + addedAlarm;
                        double control = currentControl + addedControl;
                        // Shortfalls are clamped at zero so overshooting one target cannot make up
                        // for missing the other.
                        double alarmShortfall = targetAlarmCoverage - alarm;
                        double controlShortfall = targetControlCoverage - control;

                        if (alarmShortfall < 0)
                            alarmShortfall = 0;

                        if (controlShortfall < 0)
                            controlShortfall = 0;

                        // Squared distance to the targets, e.g. targets 10 and 8 with alarm 7 and
                        // control 9 give shortfalls 3 and 0, so distance 9.
                        double distance = alarmShortfall * alarmShortfall + controlShortfall * controlShortfall;

                        if (distance < partBestDistance)
                        {
                            partBestDistance = distance;
                            partBestNode = node;
                            partBestAlarm = alarm;
                            partBestControl = control;
                        }
                    }

                    if (partBestNode != null)
                    {
                        lock (lockObj)
                        {
                            bestInPart.Add((partBestNode, partBestDistance, partBestAlarm, partBestControl));
                        }
                    }
                });

                // No range produced a candidate, so nothing is left to add.
                if (bestInPart.Count <= 0)
                    break;

                double minDistanceOverall = bestInPart.Min(p => p.Distance);
                // On ties, the entry added to bestInPart first wins, and that order depends on
                // which range finished first.
                var best = bestInPart.First(p => p.Distance == minDistanceOverall);

                // Stops when the best node does not strictly lower the distance reached so far.
                if (!(best.Distance < bestDistance))
                    break;

                bestDistance = best.Distance;
                bestNode = best.Node;
                bestAlarm = best.Alarm;
                bestControl = best.Control;

                selectedNodes.Add(bestNode);
                unusedNodes.Remove(bestNode);

                // Control is checked before alarm, so a simulation first alarmed by this node does
                // not also count as controlled in the same step, as in the scoring above.
                for (int k = 0; k < inflowSimulations.Count; k++)
                {
                    if (detectedAlarm[k] && !detectedControl[k] && bestNode.SimulationValues[map[k]] >= alarmInVariableUnits)
                        detectedControl[k] = true;

                    if (!detectedAlarm[k] && bestNode.SimulationValues[map[k]] >= alarmInVariableUnits)
                        detectedAlarm[k] = true;
                }

                // Both targets reached: the search ends with the nodes chosen so far.
                if (bestAlarm >= targetAlarmCoverage && bestControl >= targetControlCoverage)
                    break;
            }

            // The voting modes match the scoring above: one low-level detection for alarm and two
            // for control.
            DetectorSet detectorSet = new DetectorSet(Analysis)
            {
                AlarmVoting = AlarmVoting.Lo,
                ControlVoting = ControlVoting.LoLo,
                PrimaryAnalysisType = settings.Type
            };

            List<PointDetectorWrapper> pointDetectors = new List<PointDetectorWrapper>(selectedNodes.Select(n => new PointDetectorWrapper(n.Position)));
            // Each detector works out its own detections from the low and high levels, which
            // SetDetectedAlarmAndControl then uses.
            pointDetectors.ForEach(d => d.CreateDetectionArray(Analysis, settings.DetectionLevelLo, settings.DetectionLevelHi));

            detectorSet.PrimaryAnalysisType = settings.Type;
            detectorSet.AddRange(pointDetectors);
            detectorSet.SetDetectedAlarmAndControl();
            return detectorSet;
        }

        /// <summary>
        /// Converts DetectionLevelLo into the units of the analysis variable so it can be compared
        /// with node SimulationValues; units other than percentLEL and ppm give 0.
        /// </summary>
        internal float GetAlarmInVariableUnits(GasDetectorOptimizationSettings settings)
        {
            float alarm = 0f;
            float multiplier = Analysis.Variable.Multiplier;

            if (settings.DetectionLevelLo.Unit == GasConcentrationUnit.percentLEL)
            {
                // Default lower flammable limit, used when the variable carries no fluid or its
                // LFL is zero.
                float lfl = 0.05f;

                if (Analysis.Variable is VolumeFractionPostVariable)
                    lfl = (Analysis.Variable as VolumeFractionPostVariable).Fluid.LFL.Value;
                else if (Analysis.Variable is FlammableGasPostVariable)
                {
                    lfl = (Analysis.Variable as FlammableGasPostVariable).GetAverageFlammableMixture().LFL.Value;
                    // For flammable-gas variables, the multiplier is divided by the mixture LFL,
                    // or by 0.05 when the LFL is not positive.
                    multiplier = (float)(Analysis.Variable.Multiplier / (lfl > 0f ? lfl : 0.05));
                }

                if (lfl == 0f)
                    lfl = 0.05f;

                // Percent of LEL becomes a volume fraction, e.g. 20 %LEL with LFL 0.05 gives 20 ×
                // 0.05 × 0.01 = 0.01.
                alarm = (float)settings.DetectionLevelLo.Value * lfl * 0.01f;
            }
            else if (settings.DetectionLevelLo.Unit == GasConcentrationUnit.ppm)
            {
                // ppm becomes a volume fraction, e.g. 500 ppm gives 0.0005.
                alarm = (float)settings.DetectionLevelLo.Value * 1e-06f;
            }

            // With the flammable-gas multiplier m/0.05, the 0.01 from the example above becomes
            // 0.2·m.
            return multiplier * alarm;
        }
        #endregion Methods
    }

    /// <summary>
    /// Pairs a generation number with a value; nothing in this class reads them.
    /// </summary>
    public class GreedyDataBit
    {
        #region Properties
        internal int Generation { get; set; }
        internal double Value { get; set; }
        #endregion Properties

        #region Constructors
        internal GreedyDataBit(int generation, double value)
        {
            this.Generation = generation;
            this.Value = value;
        }
        #endregion Constructors
    }

}
