/*
 * Removes CFD simulations from the current project, either one at a time with confirmation prompts
 * or as a batch. It also writes the status text shown for a simulation, and rebuilds a wrapper's
 * state after loading: Recover uses stored summary data, while DeepRecover works from the archive
 * and sets inDeepRecovery so that HandleDeepRecovery can finish once the octree exists. The
 * time-comparison helpers decide which of two equivalent wrappers holds newer data. SizeDomain
 * builds the solver box around the included geometry, reusing a matching ventilation domain when
 * one exists. Both removal paths take LockState and wait on StateTransitionSignal before touching
 * solver state.
 */
using System;
using System.Windows;
using System.Linq;
using devDept.Geometry;
using System.Collections.Generic;
using Insight.Maths;
using System.Collections.ObjectModel;
using Insight.Common;
using Insight.Geometry;
using Insight.CFD.PostProcessing;
using System.Runtime.Serialization;
using Insight.Octrees;
using Insight.ViewModels;
using System.IO;
using Insight.Risk;

namespace Insight.CFD
{
    public abstract partial class CFDSimulationWrapper : Common.Interfaces.IAnalysisObject, Common.Interfaces.IUpToDate, ISerializable
    {
        /// <summary>
        /// Single-object removal. A bool false argument skips both confirmation dialogs, and any
        /// other argument leaves them on. Dependent inflow and fire simulations are removed first
        /// through the batch Remove. The rest runs on the UI thread and only acts while the wrapper
        /// is still InProject.
        /// </summary>
        public virtual void Remove(object param)
        {
            bool donotask = true;
            LockState = true;
            if(param is bool)
            {
                if(!((bool)param))
                    donotask = false;
            }

            // Collects the inflow and fire simulations whose AssociatedVentilationSimulation is
            // this one. These are the dependents named in the second prompt.
            var dependencies = CFDProject.CurrentCFDProject.InflowSimulations.Concat(
                    CFDProject.CurrentCFDProject.FireSimulations).Where(s => s.AssociatedVentilationSimulation == this)
                    .ToList<CFDSimulationWrapper>();

            if (donotask)
            {   
                MessageBoxResult result = InsightApp.IssueYesNoWarning("You are about to remove " + SimulationName + " from the project." + "\n\n" + "Continue?", "Simulation Remove Confirmation");
                // The dependency prompt appears only after a Yes to the first prompt. Its answer
                // replaces result, so a No at either step cancels the removal.
                if (result == MessageBoxResult.Yes && dependencies.Count > 0)
                {
                    if (dependencies.Count == 1)
                        result = InsightApp.IssueYesNoWarning("There is 1 simulation that is dependent on this simulation." + "\n\n" + "If you remove this simulation, the dependent simulation will also be removed." + "\n\n" + "Continue?", "Dependency Remove Confirmation");
                    else
                        result = InsightApp.IssueYesNoWarning("There are " + dependencies.Count + " simulations that are dependent on this simulation." + "\n\n" + "If you remove this simulation, the dependent simulations will also be removed." + "\n\n" + "Continue?", "Dependency Remove Confirmation");
                }

                // On cancel, LockState is released here because nothing else will clear it.
                if (result != MessageBoxResult.Yes)
                {
                    LockState = false;
                    return;
                }
            }

            // Dependents go before this wrapper. The batch call can still hold back a wrapper if
            // other simulations outside the list depend on it.
            Remove(dependencies);

            InsightApp.InUIThread(() =>
            {
                if (InProject)
                {
                    // Blocks until any state transition in progress finishes, so the status flags
                    // read next are stable.
                    StateTransitionSignal.WaitOne();
                    if (PreInitialized)
                    {
                        // An initializing or running solver is asked to stop. A running one is
                        // waited on below, while an initializing one defers the whole removal.
                        if (Simulation.Status.HasFlag(SimulationStatus.Initializing) || Simulation.Status.HasFlag(SimulationStatus.Running))
                        {
                            Simulation.Controller.StopSimulation = true;
                            if (Simulation.Status.HasFlag(SimulationStatus.Initializing))
                            {
                                // Removal resumes when initialization completes, through
                                // Simulation_IsInitialized_Remove, which calls Remove(false) so
                                // the user is not asked again.
                                InitializationComplete += Simulation_IsInitialized_Remove;
                                InsightApp.IssueInfo("The simulation will be removed once initialization is complete.", "Remove Simulation");
                                return;
                            }
                        }
                    }

                    // Waits for the solver loop to signal after the stop request before the queue
                    // entry and entities are torn down.
                    if (PreInitialized)
                        Simulation.Controller.RunningSignal.WaitOne();
                    CFDProject.CurrentCFDProject.Scheduler.RemoveFromQueue(this);

                    RemoveAllEntities(true);
                    RemoveFromAllVisuals();
                    ResetStateTimer(false);
                    if (PreInitialized && Simulation != null && Simulation.Octree != null) Simulation.Octree.Clear();

                    // The wrapper is taken out of the first project collection that holds it,
                    // checked in the order ventilation, inflow, fire.
                    if (CFDProject.CurrentCFDProject.VentilationSimulations.Contains(this))
                        CFDProject.CurrentCFDProject.VentilationSimulations.Remove(this);
                    else if (CFDProject.CurrentCFDProject.InflowSimulations.Contains(this))
                        CFDProject.CurrentCFDProject.InflowSimulations.Remove(this as InflowSimulation);
                    else if (CFDProject.CurrentCFDProject.FireSimulations.Contains(this))
                        CFDProject.CurrentCFDProject.FireSimulations.Remove(this as FireSimulation);

                    // Risk analyses drop their references by ID before the database record is
                    // deleted.
                    foreach (RiskAnalysis ra in CFDProject.CurrentCFDProject.RiskAnalyses)
                        ra.RemoveSimulation(ID);

                    DeleteFromDb();

                    // Remaining inflow and fire simulations that still point at this wrapper have
                    // the link cleared. ToList is taken before ForEach so the source is not
                    // enumerated while it is changed.
                    CFDProject.CurrentCFDProject.InflowSimulations.Where(s => s.AssociatedVentilationSimulation == this).ToList().ForEach(s => s.AssociatedVentilationSimulation = null);
                    CFDProject.CurrentCFDProject.FireSimulations.Where(s => s.AssociatedVentilationSimulation == this).ToList().ForEach(s => s.AssociatedVentilationSimulation = null);

                    AppViewModel.InvalidateViewport(false);
                    CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
                }
            });

        }

        /// <summary>
        /// Unsubscribes first so the handler runs only once. Passing false skips the confirmation
        /// dialogs.
        /// </summary>
        private void Simulation_IsInitialized_Remove(object sender, EventArgs e)
        {
            InitializationComplete -= Simulation_IsInitialized_Remove;
            Remove(false);
        }

        /// <summary>
        /// Sets SolverNotes from the first matching state, checked in this order: Initializing,
        /// last flag Initialized, Running, Scheduled, Crashed, then IsComplete. A wrapper with no
        /// Simulation reports its creation time instead.
        /// </summary>
        internal void SetSolverNotes()
        {
            if (Simulation != null)
            {
                if (Simulation.Status.HasFlag(SimulationStatus.Initializing))
                    SolverNotes = "Setting up simulation...";
                else if (Simulation.LastStatusFlag() == SimulationStatus.Initialized)
                    SolverNotes = "Initialized, ready for solution.";
                else if (Simulation.Status.HasFlag(SimulationStatus.Running))
                    SolverNotes = "Running on " + Environment.MachineName;
                else if (Simulation.Status.HasFlag(SimulationStatus.Scheduled))
                    SolverNotes = "Scheduled to run on " + Environment.MachineName;
                else if (Simulation.Status.HasFlag(SimulationStatus.Crashed))
                    SolverNotes = "Crashed after " + Simulation.CompletedOuterIterations.ToString() + " iterations.";
                else if(IsComplete)
                {
                    // TimeFinished is nullable. When it is missing, the current UTC time stands in
                    // for the completion time.
                    var timeFinished = TimeFinished != null ? TimeFinished.Value : DateTime.UtcNow;
                    if(InsightAppSetup.Singleton.TimePreference == TimePreference.Local)
                        timeFinished = timeFinished.ToLocalTime();
                    SolverNotes = "Completed on " + timeFinished.ToString();
                }
                else
                    SolverNotes = "No Status";
            }
            else
            {
                SolverNotes = "Created on " + TimeCreated.ToString();
            }
        }

        internal static void Remove(List<CFDSimulationWrapper> wrappers)
        {
            if (wrappers == null || wrappers.Count == 0) return;

            List<InflowSimulation> requestedWrappersThatAreInflows = wrappers.Where(w => w is InflowSimulation)
                .Select(w => w as InflowSimulation).ToList();

            List<FireSimulation> requestedWrappersThatAreFires = wrappers.Where(w => w is FireSimulation)
                .Select(w => w as FireSimulation).ToList();

            // Only inflow wrappers are subtracted here, so fire wrappers stay in this list.
            List<CFDSimulationWrapper> allOtherWrappers = wrappers.Except(requestedWrappersThatAreInflows).ToList();

            // These are the ventilation simulations still needed by inflow and fire simulations
            // that survive this removal. Distinct collapses shared parents.
            List<CFDSimulationWrapper> allInvalidVentilationWrappers = CFDProject.CurrentCFDProject.InflowSimulations.Concat(
                CFDProject.CurrentCFDProject.FireSimulations).Except(requestedWrappersThatAreInflows)
                .Except(requestedWrappersThatAreFires).Select(w => w.AssociatedVentilationSimulation).Distinct().ToList();

            List<CFDSimulationWrapper> removeingInvalidVentilationWrappers = allOtherWrappers.Intersect(allInvalidVentilationWrappers)
                .ToList();

            bool usedIgnoreInvalid = removeingInvalidVentilationWrappers.Count > 0;
            if (usedIgnoreInvalid)
                wrappers = wrappers.Except(removeingInvalidVentilationWrappers).ToList();

            if (wrappers.Count > 0)
            {                
                // Every wrapper is locked before any wait begins. Each StateTransitionSignal is
                // then awaited in list order.
                wrappers.ForEach(w => w.LockState = true);
                wrappers.ForEach(w => w.StateTransitionSignal.WaitOne());

                // Only the first wrapper found Running is stopped and awaited.
                CFDSimulationWrapper running = wrappers.FirstOrDefault(w => w.Simulation != null && w.Simulation.Status.HasFlag(SimulationStatus.Running));
                if (running != null)
                {
                    running.Simulation.Controller.StopSimulation = true;
                    running.Simulation.Controller.RunningSignal.WaitOne();
                }
                CFDProject.CurrentCFDProject.Scheduler.RemoveFromQueue(wrappers.ToList());


                // Per-wrapper teardown of entities, visuals, the state timer and octree storage,
                // matching the single-object path.
                foreach (var w in wrappers)
                {
                    w.RemoveAllEntities(true);
                    w.RemoveFromAllVisuals();
                    w.ResetStateTimer(false);
                    if (w.Simulation != null && w.Simulation.Octree != null) w.Simulation.Octree.Clear();
                }

                // The project collections are replaced with new ObservableCollections rather than
                // edited in place. Because Enumerable.Except returns distinct elements, duplicate
                // entries are also dropped.
                CFDProject.CurrentCFDProject.VentilationSimulations = new ObservableCollection<CFDSimulationWrapper>(CFDProject.CurrentCFDProject.VentilationSimulations
                        .Except(wrappers));
                CFDProject.CurrentCFDProject.InflowSimulations = new ObservableCollection<InflowSimulation>(CFDProject.CurrentCFDProject.InflowSimulations.Except(
                    wrappers.Where(w => w is InflowSimulation).Select(w => w as InflowSimulation)));
                CFDProject.CurrentCFDProject.FireSimulations = new ObservableCollection<FireSimulation>(CFDProject.CurrentCFDProject.FireSimulations.Except(
                    wrappers.Where(w => w is FireSimulation).Select(w => w as FireSimulation)));
                foreach (RiskAnalysis ra in CFDProject.CurrentCFDProject.RiskAnalyses)
                    ra.RemoveSimulations(wrappers);

                DeleteFromDb(wrappers);
                AppViewModel.InvalidateViewport(false);
                CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            }

            // Reported after the removable part is done, so the user learns that some requested
            // wrappers were kept.
            if (usedIgnoreInvalid)
            {
                InsightApp.IssueInfo("Some simulations could not be removed, as other simulations depend on them.", "Remove");
            }
        }

        /// <summary>
        /// Rebuilds a wrapper without summary data. It sizes the domain again with SizeDomain,
        /// stamps all three times as now, and marks the status Initialized, Started and Complete.
        /// Saved time steps are read from the archive's "&lt;ID&gt;/Transient Data" folder. The
        /// 100000 node count holds until HandleDeepRecovery replaces it with the real count.
        /// </summary>
        internal virtual void DeepRecover()
        {
            recovering = true;
            OctreeNumNodes = 100000;
            OctreeSettings.AngleFromX = DomainAngleFromX;
            SizeDomain();
            OctreeSettings.MinPoint = Utilities.GetMinPoint(Domain.MinPoint, Domain.MaxPoint);
            OctreeSettings.MaxPoint = Utilities.GetMaxPoint(Domain.MinPoint, Domain.MaxPoint);
            // AdjustToNmin(20) refits the octree settings to the newly sized domain.
            OctreeSettings.AdjustToNmin(20);
            TimeCreated = DateTime.UtcNow;
            TimeStarted = DateTime.UtcNow;
            TimeFinished = DateTime.UtcNow;

            Simulation.ResetTimers();
            Simulation.Status = SimulationStatus.Initialized | SimulationStatus.Started | SimulationStatus.Complete;

            CFDProject.CurrentCFDProject.Scheduler.RemoveFromQueue(this);
            PreInitialized = true;
            SetBoundaryConditions();
            SetInitialConditions();
            IsUpToDate = true;

            // Monitor results are not recovered here. The dictionaries start empty.
            MonitorPointDataDict = new Dictionary<MonitorPoint, MonitorPointData>();
            MonitorLineDataDict = new Dictionary<MonitorLine, MonitorLineData>();
            MonitorRegionDataDict = new Dictionary<MonitorRegion, MonitorRegionData>();

            string transientFolder = Path.Combine(ID.ToString(), "Transient Data");
            if (Utilities.ContainsFolder(ArchivePath, transientFolder))
            {
                var savedTimeFiles = Utilities.GetAllEntryNamesInFolder(ArchivePath, transientFolder).Select(s => Path.GetFileName(s)).ToList();
                Simulation.SavedTimeData = new Dictionary<SimulationRecord, string>();
                foreach (string f in savedTimeFiles)
                {
                    // Archive entries whose name does not parse as a transient record are skipped.
                    SimulationRecord record = CFDSimulation.ParseTransientFilename(f);
                    if (record != null)
                    {
                        Simulation.SavedTimeData.Add(record, f);
                    }
                }

                if (Inflows.Count > 0)
                {
                    // The smallest Courant-based time step across all inflows sets the expected
                    // output schedule.
                    Simulation.InitialTimeStep = Inflows.Min(inf => inf.GetTimestepFromCourantNumber());
                    var expTimes = Simulation.ExpectedTimeProgression(Simulation.InitialTimeStep);
                    int expTimeIndex = 0;
                    // Saved entries are snapped to expected times in enumeration order until the
                    // first mismatch. For example, with expected times 1.0, 2.0, 3.0 and saved
                    // times 1.02, 2.05, 3.5, the first two become 1.0 and 2.0, and the third stops
                    // the loop. The loop also stops once every expected time has been used.
                    foreach (var dataPair in Simulation.SavedTimeData)
                    {
                        if (Math.Abs(dataPair.Key.Time - expTimes[expTimeIndex]) < 0.1)
                        {
                            dataPair.Key.Time = expTimes[expTimeIndex];
                            expTimeIndex++;
                            if (expTimeIndex == expTimes.Count)
                                break;
                        }
                        else
                            break;
                    }
                }
            }

            CompleteDeserialization();
            recovering = false;
            // Marks that HandleDeepRecovery still has to run once the octree has been built.
            inDeepRecovery = true;
        }

        /// <summary>
        /// Finishes a deep recovery. It replaces the estimated node count with the octree's actual
        /// count and refreshes statistics for each minimum scalar post variable, whose field is
        /// looked up in AllScalarFields.
        /// </summary>
        internal virtual void HandleDeepRecovery()
        {
            OctreeNumNodes = Simulation.Octree.AllNodes.Count;
            MinimumScalarPostVariables.ForEach(s => Simulation.AllScalarFields.First(f => f.ThisScalar == s).RefreshStats(false, false));

            inDeepRecovery = false;
        }

        /// <summary>
        /// Restores a wrapper from stored summary data. Octree settings, the domain box, the times,
        /// the run time and the status come from the record, unlike DeepRecover, which recomputes
        /// them. inDeepRecovery is left unchanged.
        /// </summary>
        internal virtual void Recover(WrapperSummaryData recoveryData)
        {
            recovering = true;
            OctreeNumNodes = recoveryData.OctreeNumNodes;
            OctreeSettings.BoundaryLayerInitialSize = recoveryData.CellSizeBoundaryLayer;
            OctreeSettings.XYGrading = recoveryData.XYGrading;
            OctreeSettings.VoxelMaxSize = (float)recoveryData.CellSizeLargest;
            OctreeSettings.MinimumEdgeLength = (float)recoveryData.CellSizeSmallest;
            OctreeSettings.MinimumInitialEdgeLength = (float)recoveryData.CellSizeSmallestInitial;
            OctreeSettings.AngleFromX = DomainAngleFromX;
            Domain = new BoundingBox(recoveryData.DomainPoint1x, recoveryData.DomainPoint1y, recoveryData.DomainPoint1z,
                recoveryData.DomainPoint2x, recoveryData.DomainPoint2y, recoveryData.DomainPoint2z);
            // Min and max points are taken through GetMinPoint and GetMaxPoint over both stored
            // corners.
            OctreeSettings.MinPoint = Utilities.GetMinPoint(Domain.MinPoint, Domain.MaxPoint);
            OctreeSettings.MaxPoint = Utilities.GetMaxPoint(Domain.MinPoint, Domain.MaxPoint);
            TimeCreated = recoveryData.TimeCreated;
            TimeStarted = recoveryData.TimeStarted;
            TimeFinished = recoveryData.TimeFinished;

            Simulation.SolutionTime = recoveryData.RunTime;
            Simulation.Status = recoveryData.Status;
            CFDProject.CurrentCFDProject.Scheduler.RemoveFromQueue(this);
            PreInitialized = true;

            // Each transport equation is matched to stored data by the index of its scalar in
            // EquationScalars. Scalars absent from the record keep their current values.
            foreach (KeyValuePair<Scalar, TransportEquation> pair in Simulation.TransportEquations)
            {
                int equationIndex = recoveryData.EquationScalars.IndexOf(pair.Key);
                if (equationIndex >= 0)
                {
                    pair.Value.Simulation = Simulation;
                    pair.Value.MinValue = recoveryData.Equations[equationIndex].MinValue;
                    pair.Value.MaxValue = recoveryData.Equations[equationIndex].MaxValue;
                    pair.Value.PreSolutionResidual = recoveryData.Equations[equationIndex].PreSolutionResidual;
                    pair.Value.PostSolutionResidual = recoveryData.Equations[equationIndex].PostSolutionResidual;
                    pair.Value.Residual = recoveryData.Equations[equationIndex].Residual;
                }
            }

            // Non-transport field ranges are restored only when the record carries them, matched
            // by scalar index in the same way.
            if (recoveryData.NonTransportFields != null)
            {
                foreach (ScalarField field in Simulation.NonTransportScalarFields)
                {
                    int nonTransportIndex = recoveryData.NonTransportScalars.IndexOf(field.ThisScalar);
                    if (nonTransportIndex >= 0)
                    {
                        field.Simulation = Simulation;
                        field.MinValue = recoveryData.NonTransportFields[nonTransportIndex].MinValue;
                        field.MaxValue = recoveryData.NonTransportFields[nonTransportIndex].MaxValue;
                    }
                }
            }


            // SavedTimes and SavedLocations are paired by index. Each rebuilt record carries only
            // its Time.
            if (recoveryData.SavedTimes != null && recoveryData.SavedTimes.Count > 0)
            {
                Simulation.SavedTimeData = new Dictionary<SimulationRecord, string>();
                for (int i = 0; i < recoveryData.SavedTimes.Count; i++)
                    Simulation.SavedTimeData.Add(new SimulationRecord() { Time = recoveryData.SavedTimes[i]}, recoveryData.SavedLocations[i]);
            }

            SetBoundaryConditions();
            SetInitialConditions();
            IsUpToDate = true;

            CompleteDeserialization();
            recovering = false;
        }

        /// <summary>
        /// A null equivalent counts as older. Equal creation times return false.
        /// </summary>
        internal bool CreatedAfter(CFDSimulationWrapper equivalent)
        {
            if (equivalent == null)
                return true;

            return TimeCreated > equivalent.TimeCreated;
        }

        /// <summary>
        /// Compares finish times when this wrapper has one. If only this wrapper has finished, it
        /// wins. If this wrapper has not finished, the creation times decide.
        /// </summary>
        internal bool FinishedAfter(CFDSimulationWrapper equivalent)
        {
            if (equivalent == null)
                return true;

            if (TimeFinished != null)
            {
                if (equivalent.TimeFinished != null)
                    return TimeFinished > equivalent.TimeFinished;
                else
                    return true;
            }
            else
            {
                return CreatedAfter(equivalent);
            }
        }

        /// <summary>
        /// Data counts as newer only when both wrappers share the same TimeCreated. A different
        /// creation time always returns false. With includeSameFinishTime, a tie counts as newer:
        /// both unfinished returns true, this unfinished but the other finished returns false,
        /// otherwise the finish times must be equal.
        /// </summary>
        internal bool HasNewerDataThan(CFDSimulationWrapper equivalent, bool includeSameFinishTime = false)
        {
            if (equivalent == null)
                return true;

            if (TimeCreated == equivalent.TimeCreated)
            {
                if (!FinishedAfter(equivalent))
                {
                    if (includeSameFinishTime)
                    {
                        if (TimeFinished == null && equivalent.TimeFinished == null) return true;
                        if (TimeFinished == null && equivalent.TimeFinished != null) return false;
                        return (TimeFinished == equivalent.TimeFinished);
                    }
                    else
                        return false;
                }
                else
                    return true;
            }
            else
            {
                return false;
            }
        }

        internal bool HasDataFor(PostVariable variable, bool fromTransient = false)
        {
            return GetEquivalentVariable(variable, fromTransient) != null;
        }

        /// <summary>
        /// Looks in the transient or steady observable variables. It returns null when that list is
        /// null or the variable is null. Otherwise it returns the first entry that EqualValueFuncs
        /// accepts or whose FullName matches.
        /// </summary>
        internal PostVariable GetEquivalentVariable(PostVariable variable, bool fromTransient = false)
        {
            var obVars = fromTransient ? TransientObservableVariables : ObservableVariables;
            if (obVars == null)
                return null;
            return obVars.FirstOrDefault(v => variable != null &&
                (variable.EqualValueFuncs(v) || v.FullName == variable.FullName));
        }

        public void Preview()
        {

        }

        internal virtual void UpdateRisk() { }

        /// <summary>
        /// Returns null for null input. Otherwise it returns a new list holding only the complete
        /// simulations.
        /// </summary>
        internal static List<T> GetCompletedSimulations<T>(IEnumerable<T> simulations) where T : CFDSimulationWrapper
        {
            return simulations == null ? null : new List<T>(simulations.Where(s => s.IsComplete));
        }

        /// <summary>
        /// Sets Domain and clears RequiresResizing. Reuse is tried first, and failing that the box
        /// is grown outward from a tight geometry box scaled by the metric below.
        /// </summary>
        internal virtual void SizeDomain()
        {
            // The domain is reused from a ventilation simulation at the same angle whose included
            // geometry contains all of this one's. The domain is copied into a new box, not
            // shared.
            CFDSimulationWrapper wrapperWithSameDomain = CFDProject.CurrentCFDProject.VentilationSimulations.FirstOrDefault(
                w => w.PreInitialized && !w.RequiresResizing && w.DomainAngleFromX == DomainAngleFromX && IncludedGeometry.Except(w.IncludedGeometry).Count() == 0);

            if (wrapperWithSameDomain != null)
            {
                Domain = new BoundingBox(wrapperWithSameDomain.Domain);
            }
            else
            {
                // The tight box comes from area coverage, and the plume box is found by ray
                // casting from it with 0.05 and 1000.
                BoundingBox tightDomain = SetInnerDomain();
                BoundingBox plumeHighCoverageDomain = GetBoundingBoxFromRayCasting(tightDomain, 0.05, 1000);
                Domain = new BoundingBox();

                // Blends a factor from the plume box's Y/Z ratio. At 3 or below it is 0.707, at 5
                // or above it is 0.5, and between them a cosine ease applies, so a ratio of 4
                // gives the mean 0.6035.
                double groundyz = plumeHighCoverageDomain.Size.Y / plumeHighCoverageDomain.Size.Z;
                double grndszMin = 3;
                double grndszMax = 5;
                double minG = 0.707;
                double maxG = 0.5;
                double groundSizeMeteric;
                if (groundyz <= grndszMin)
                    groundSizeMeteric = minG;
                else if (groundyz >= grndszMax)
                    groundSizeMeteric = maxG;
                else
                    groundSizeMeteric = Math.Cos(Math.PI * (groundyz - grndszMin) / (grndszMax - grndszMin)) * 0.5 * (maxG - minG) + (0.5 * (minG + maxG));
                // With Y=60 and Z=20 the ratio is 3, so the metric is 0.707 × 80 = 56.56. The
                // metric is capped at 100.
                double meshMetric = groundSizeMeteric * (plumeHighCoverageDomain.Size.Y + plumeHighCoverageDomain.Size.Z);
                double Limit = 100;
                meshMetric = meshMetric > Limit ? Limit : meshMetric;
                double xBehindFactor = 1.6;
                double xInfrontFactor = xBehindFactor;
                double yFactor = 2 * xBehindFactor;
                double zFactor = 2 * xBehindFactor;
                // For a metric of 56.56, min X moves out by 90.5 and min Y by 90.5. Max X grows by
                // 181.0, max Y by 90.5, and max Z by 3.2 times the plume box height. The bottom is
                // then reset to ground level.
                var subtractFromSize = new LengthVector3D(-xInfrontFactor * meshMetric, -xBehindFactor * meshMetric, 0);
                var addToSize = new LengthVector3D(yFactor * meshMetric, xBehindFactor * meshMetric, zFactor * plumeHighCoverageDomain.Size.Z);
                Domain.MinPoint = tightDomain.MinPoint + subtractFromSize;
                Domain.MaxPoint = tightDomain.MaxPoint + addToSize;

                // A zero-size box falls back to a 10 × 10 × 10 box at the origin.
                if (Domain.Size.Length == 0)
                {
                    Domain.MinPoint = new LengthPoint3D(0, 0, 0);
                    Domain.MaxPoint = new LengthPoint3D(10, 10, 10);
                }
                else
                {
                    Domain.MinPoint.Z = CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value;
                    // The height must be at least a quarter of the smaller horizontal span, capped
                    // at 100. For spans of 400 and 300 this is 75, so a shorter box is raised to
                    // 75.
                    double minZSize = 0.25 * Math.Min(Domain.MaxPoint.X - Domain.MinPoint.X, Domain.MaxPoint.Y - Domain.MinPoint.Y);
                    minZSize = minZSize > Limit ? Limit : minZSize;
                    if (Domain.MaxPoint.Z - Domain.MinPoint.Z < minZSize)
                        Domain.MaxPoint.Z = Domain.MinPoint.Z + minZSize;
                }
            }

            // Size is recomputed after the corner points were edited directly.
            Domain.CalcSize();
            RequiresResizing = false;
        }

        /// <summary>
        /// Builds a coarse temporary octree, with one level and voxels starting at 16, over the
        /// included geometry's box at the domain angle. The box is clamped to ground level and
        /// lifted by 0.001. The box returned is the one that covers the geometry area at a 0.01
        /// threshold.
        /// </summary>
        private BoundingBox SetInnerDomain()
        {
            CFDOctreeSettings settings = new CFDOctreeSettings();
            //First determine the bounding box of all included geometry
            Point3D p1, p2;
            Geometry.Geometry.AllGeometryBoundingBox(out p1, out p2, DomainAngleFromX, IncludedGeometry);
            //Ensure min z coord is above ground
            if (p1.Z < CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value)
                p1.Z = CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value;
            //Then determine the bounding dds of this geometry
            settings.AngleFromX = DomainAngleFromX;
            settings.MinPoint = p1;
            settings.MaxPoint = p2;
            settings.MinPoint.Z += 0.001;
            settings.MaxLevel = 1;

            settings.VoxelMaxSize = 16;
            settings.AutoAdjustVoxelMaxSize = true;
            settings.AutoAdjustVoxelMinSize = true;
            settings.MinimumInitialEdgeLength = 2;

            // No porous regions take part. Only IncludedGeometry shapes this temporary mesh.
            CFDOctree tmpOct = new CFDOctree(settings, IncludedGeometry, new List<PorousRegion>(), null);

            BoundingBox bb = GetBoundingBoxFromAreaCoverage(tmpOct, 0.01);

            // Only the box is kept, so the temporary octree is cleared and dropped right away.
            tmpOct.Clear();
            tmpOct = null;

            return bb;
        }
    }

}
