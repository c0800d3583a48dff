/*
 * Brings a deserialized simulation wrapper back to a working state and turns solver events into
 * progress, messages and property-change notifications. CompleteDeserialization drives the restore
 * in a fixed order. It migrates older adaption settings, reattaches the solver to this wrapper and
 * its domain, and rebuilds entities. It then subscribes to solver events, reconciles monitor data
 * and included geometry against the current project, and may wake the octree for post-processing.
 * Monitor data is reattached by matching stored IDs against the current project's monitors, and
 * entries that find no match are discarded. The remaining handlers toggle the visibility of
 * geometry and inflows and copy diagnostics to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using Insight.CFD.PostProcessing;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;

namespace Insight.CFD
{
    public abstract partial class CFDSimulationWrapper : IAnalysisObject, IUpToDate, ISerializable
    {

        #region Adaption
        /// <summary>
        /// Replaces the criteria list with a new one built from the older per-field settings.
        /// Scalars from adaptionScalars use the main divide, merge and length factors, custom
        /// scalars use the custom factors, and value scalars use a divide factor and level. Each
        /// source list is nulled once converted, so a repeated call adds nothing from it. When
        /// OctreeSettings is null, the criteria list ends up empty and adaptionScalars is left
        /// untouched.
        /// </summary>
        internal void ConvertToAdaptionCriteria()
        {
            Settings.AdaptionCriteria = new List<AdaptionCriterion>();
            if (OctreeSettings != null)
            {
                Settings.DivideFactor = OctreeSettings.divideFactor;
                Settings.MergeFactor = OctreeSettings.mergeFactor;
                Settings.LengthNormalizationFactor = OctreeSettings.lengthNormalizationFactor;
                if (Settings.adaptionScalars != null)
                {
                    // The order of the AddRange calls fixes the order of the criteria: general
                    // gradient criteria first, then custom gradient criteria, then value criteria.
                    Settings.AdaptionCriteria.AddRange(Settings.adaptionScalars.Select(s => new GradientAdaptionCriterion(s, OctreeSettings.divideFactor, OctreeSettings.mergeFactor, OctreeSettings.lengthNormalizationFactor)));
                    Settings.adaptionScalars = null;
                }
                if (OctreeSettings.customDivideScalars != null)
                {
                    Settings.AdaptionCriteria.AddRange(OctreeSettings.customDivideScalars.Select(s => new GradientAdaptionCriterion(s, OctreeSettings.customDivideFactor, OctreeSettings.customMergeFactor, OctreeSettings.customLengthNormalizationFactor)));
                    OctreeSettings.customDivideScalars = null;
                }
                if (OctreeSettings.adaptionValueScalars != null)
                {
                    Settings.AdaptionCriteria.AddRange(OctreeSettings.adaptionValueScalars.Select(s => new ValueAdaptionCriterion(s, OctreeSettings.adaptionValueDivideFactor, OctreeSettings.adaptionValueDivideLevel)));
                    OctreeSettings.adaptionValueScalars = null;
                }
            }
        }
        #endregion

        #region Deserialization and Preview
        /// <summary>
        /// Conversion runs only when no criteria exist yet and older scalars are present, so
        /// criteria that were already saved are not overwritten.
        /// </summary>
        internal virtual void CompleteSimulationSerialization()
        {
            if (Settings.AdaptionCriteria == null && Settings.adaptionScalars != null)
                ConvertToAdaptionCriteria();
            Simulation.SetUpSimluation(this);
            Simulation.Domain = Domain;
            // Only an already initialized solver gets its adaption transport scalars and its
            // boundary and initial conditions reapplied.
            if (Simulation.Status.HasFlag(SimulationStatus.Initialized))
            {
                Simulation.SetAdaptionTransportScalars(false);
                SetBoundaryConditions();
                SetInitialConditions();
            }
            if (Simulation.IsSteady)
            {
                // Moves a resumed steady run past work already done. For example, with 120
                // completed iterations, OuterIteration at 120 and a started run, OuterIteration
                // becomes 121. A counter that already equals MaxOuterIterations is left as it is.
                if (Simulation.OuterIteration != Settings.MaxOuterIterations && Simulation.OuterIteration <= Simulation.CompletedOuterIterations && HasStarted)
                    Simulation.OuterIteration = Simulation.CompletedOuterIterations + 1;
            }
            else if (Simulation.IsTransient)
            {
                // This is the transient counterpart. It applies only while ElapsedTime has not
                // passed MaxTime, and it moves TimeStep to one past CompletedTimeSteps.
                if (Simulation.ElapsedTime <= Settings.MaxTime && Simulation.TimeStep <= Simulation.CompletedTimeSteps && HasStarted)
                    Simulation.TimeStep = Simulation.CompletedTimeSteps + 1;
            }
            SetObservableVariables();
        }

        /// <summary>
        /// Drops included geometry and porous regions that the current project no longer holds. A
        /// null list defaults to everything the project has. Both change notifications are raised
        /// on every call, whether or not anything changed.
        /// </summary>
        internal void CheckGeometryAndPorousRegions()
        {
            if (includedGeometry != null)
            {
                // The Any test lets RemoveAll run only when at least one stale item exists.
                if (includedGeometry.Any(g => !Project.Current.Geometry.Contains(g)))
                    includedGeometry.RemoveAll(g => !Project.Current.Geometry.Contains(g));
            }
            if (includedPorousRegions != null)
            {
                if (includedPorousRegions.Any(p => !CFDProject.CurrentCFDProject.PorousRegions.Contains(p)))
                    includedPorousRegions.RemoveAll(p => !CFDProject.CurrentCFDProject.PorousRegions.Contains(p));
            }
            if (includedGeometry == null)
                includedGeometry = CFDProject.CurrentCFDProject.Geometry.ToList();
            if (includedPorousRegions == null)
                includedPorousRegions = CFDProject.CurrentCFDProject.PorousRegions.ToList();
            NotifyChanged("IncludedGeometry");
            NotifyChanged("IncludedPorousRegions");
        }

        /// <summary>
        /// The order matters here. CheckMonitors runs before RecoverMonitorData so that
        /// unresolvable entries are pruned first, and the geometry check runs before the optional
        /// wake so that the wake sees reconciled lists.
        /// </summary>
        internal virtual void CompleteDeserialization()
        {
            CompleteSimulationSerialization();
            State = SimulationState.Sleep;
            // The wrapper stays in Sleep while a compressed octree stream exists; without one, it
            // starts in AwakeForPost.
            if (Simulation != null && Simulation.SerializedOctreeCompressedStream == null)
                State = SimulationState.AwakeForPost;
            ArchiveDataCurrent = true;
            ArchiveException = null;
            GenerateEntities(true);
            AddAllEntities(true);
            HookUpEvents();
            AdjustOctreeSettings();
            ResetStateTimer(false);
            // The event is created signaled, so any wait on it returns at once until something
            // resets it.
            StateTransitionSignal = new ManualResetEvent(true);
            if (PreInitialized)
                SetObservableVariables();
            CheckMonitors();
            RecoverMonitorData();
            CheckGeometryAndPorousRegions();
            if (OctreeVisible)
                SetState(SimulationState.AwakeForPost, true, true);
        }

        /// <summary>
        /// Removes monitor data entries that have neither a monitor reference nor a stored ID,
        /// because RecoverMonitorData has nothing to resolve them by. An entry with either one is
        /// kept.
        /// </summary>
        internal void CheckMonitors()
        {
            if (recordedMonitorPointData != null)
                recordedMonitorPointData.RemoveAll(d => d.MonitorPoint == null && d.storedID == Guid.Empty);
            if (recordedMonitorLineData != null)
                recordedMonitorLineData.RemoveAll(d => d.MonitorLine == null && d.storedID == Guid.Empty);
            if (recordedMonitorRegionData != null)
                recordedMonitorRegionData.RemoveAll(d => d.MonitorRegion == null && d.storedID == Guid.Empty);

            if (TransientMonitorPointData != null)
            {
                foreach (var kvp in TransientMonitorPointData)
                    kvp.Value.RemoveAll(d => d.MonitorPoint == null && d.storedID == Guid.Empty);
            }
            if (TransientMonitorLineData != null)
            {
                foreach (var kvp in TransientMonitorLineData)
                    kvp.Value.RemoveAll(d => d.MonitorLine == null && d.storedID == Guid.Empty);
            }
            if (TransientMonitorRegionData != null)
            {
                foreach (var kvp in TransientMonitorRegionData)
                    kvp.Value.RemoveAll(d => d.MonitorRegion == null && d.storedID == Guid.Empty);
            }
        }

        /// <summary>
        /// The dictionaries are created if missing. Each recorded list is then resolved by stored
        /// ID, cleared of unresolved entries, moved into its dictionary keyed by monitor, and
        /// nulled so a later call does not add it again. Dictionary.Add requires that no two
        /// entries resolve to the same monitor. Transient lists stay in their own dictionaries and
        /// are only resolved and pruned in place.
        /// </summary>
        internal void RecoverMonitorData()
        {
            //Monitors are missing and we have recorded data containers, find the monitors by ID
            if (MonitorPointDataDict == null)
                MonitorPointDataDict = new Dictionary<MonitorPoint, MonitorPointData>();
            if (MonitorLineDataDict == null)
                MonitorLineDataDict = new Dictionary<MonitorLine, MonitorLineData>();
            if (MonitorRegionDataDict == null)
                MonitorRegionDataDict = new Dictionary<MonitorRegion, MonitorRegionData>();
            if (recordedMonitorPointData != null)
            {
                recordedMonitorPointData.Where(d => d.MonitorPoint == null).ToList().ForEach(d => d.MonitorPoint = CFDProject.CurrentCFDProject.MonitorPoints.FirstOrDefault(mp => mp.ID == d.storedID));
                recordedMonitorPointData.RemoveAll(d => d.MonitorPoint == null);
                foreach (MonitorPointData d in recordedMonitorPointData)
                    MonitorPointDataDict.Add(d.MonitorPoint, d);
                recordedMonitorPointData = null;
                // Point values are restored against a snapshot of the observable variables, and
                // only for entries that are up to date and hold stored values.
                List<PostVariable> standardVariables = ObservableVariables.ToList();
                MonitorPointDataDict.Values.Where(mp => mp.IsUpToDate && mp.storedValues != null).ToList().ForEach(m => m.RestoreValues(standardVariables));
            }
            if (TransientMonitorPointData != null && TransientMonitorPointData.Count > 0)
            {
                foreach (var data in TransientMonitorPointData)
                {
                    data.Value.Where(d => d.MonitorPoint == null).ToList().ForEach(d => d.MonitorPoint = CFDProject.CurrentCFDProject.MonitorPoints.FirstOrDefault(mp => mp.ID == d.storedID));
                    data.Value.RemoveAll(d => d.MonitorPoint == null);
                    // Transient point entries restore against the transient variable set instead,
                    // with the same up-to-date and stored-values filter.
                    List<PostVariable> transientVariables = TransientObservableVariables.ToList();
                    data.Value.Where(mp => mp.IsUpToDate && mp.storedValues != null).ToList().ForEach(m => m.RestoreValues(transientVariables));
                }
            }
            // Line data is resolved and moved like point data, but no stored values are restored
            // for it.
            if (recordedMonitorLineData != null)
            {
                recordedMonitorLineData.Where(d => d.MonitorLine == null).ToList().ForEach(d => d.MonitorLine = CFDProject.CurrentCFDProject.MonitorLines.FirstOrDefault(mp => mp.ID == d.storedID));
                recordedMonitorLineData.RemoveAll(d => d.MonitorLine == null);
                foreach (MonitorLineData d in recordedMonitorLineData)
                    MonitorLineDataDict.Add(d.MonitorLine, d);
                recordedMonitorLineData = null;
            }
            if (TransientMonitorLineData != null && TransientMonitorLineData.Count > 0)
            {
                foreach (var data in TransientMonitorLineData)
                {
                    data.Value.Where(d => d.MonitorLine == null).ToList().ForEach(d => d.MonitorLine = CFDProject.CurrentCFDProject.MonitorLines.FirstOrDefault(mp => mp.ID == d.storedID));
                    data.Value.RemoveAll(d => d.MonitorLine == null);
                }
            }
            if (recordedMonitorRegionData != null)
            {
                recordedMonitorRegionData.Where(d => d.MonitorRegion == null).ToList().ForEach(d => d.MonitorRegion = CFDProject.CurrentCFDProject.MonitorRegions.FirstOrDefault(mp => mp.ID == d.storedID));
                recordedMonitorRegionData.RemoveAll(d => d.MonitorRegion == null);
                foreach (MonitorRegionData d in recordedMonitorRegionData)
                    MonitorRegionDataDict.Add(d.MonitorRegion, d);
                recordedMonitorRegionData = null;
                // Region data restores every entry by passing in this wrapper, with no up-to-date
                // filter.
                MonitorRegionDataDict.Values.ToList().ForEach(m => m.RestoreValues(this));
            }
            if (TransientMonitorRegionData != null && TransientMonitorRegionData.Count > 0)
            {
                foreach (var data in TransientMonitorRegionData)
                {
                    data.Value.Where(d => d.MonitorRegion == null).ToList().ForEach(d => d.MonitorRegion = CFDProject.CurrentCFDProject.MonitorRegions.FirstOrDefault(mp => mp.ID == d.storedID));
                    data.Value.RemoveAll(d => d.MonitorRegion == null);
                    data.Value.ToList().ForEach(m => m.RestoreValues(this));
                }
            }
        }

        internal void AdjustOctreeSettings()
        {
            AdjustOctreeSettings(OctreeSettings);
        }

        /// <summary>
        /// Copies the wrapper's expansion fluid, expansion concentration and expanded inflow list
        /// into the given octree settings. A null settings object is ignored.
        /// </summary>
        internal virtual void AdjustOctreeSettings(CFDOctreeSettings octreeSettings)
        {
            if (octreeSettings != null)
            {
                octreeSettings.ExpandFluid = ExpansionFluid;
                octreeSettings.ExpandConcentration = ExpansionConcentration;
                octreeSettings.Inflows = Inflow.ExpandList(Inflows);
            }
        }

        /// <summary>
        /// Subscribes the wrapper's handlers to the solver events. Each call adds another
        /// subscription. OctreeUpdated is subscribed only when the solver is initialized.
        /// SaveTransientAction is assigned rather than added, so it replaces any earlier action.
        /// </summary>
        protected void HookUpEvents()
        {
            if (Simulation != null)
            {
                Simulation.OuterIterationComplete += Simulation_OuterIterationComplete;
                Simulation.TimeStepComplete += Simulation_TimeStepComplete;
                Simulation.ImbalanceIterationComplete += Simulation_ImbalanceIterationComplete;
                Simulation.SimulationComplete += Simulation_SimulationComplete;
                Simulation.ExpansionComplete += Simulation_ExpansionComplete;
                Simulation.AdaptionStarted += Simulation_AdaptionStarted;
                Simulation.AdaptionComplete += Simulation_AdaptionComplete;
                Simulation.StatusChanged += Simulation_StatusChanged;
                if (simulation.Status.HasFlag(SimulationStatus.Initialized))
                    Simulation.OctreeUpdated += Simulation_OctreeUpdated;
                Simulation.SaveTransientAction = () => SaveMonitorData();
            }
        }

        /// <summary>
        /// Detaches the solver event handlers listed below, behind the same null check as
        /// HookUpEvents.
        /// </summary>
        protected virtual void UnhookEvents()
        {
            if (Simulation != null)
            {
                Simulation.OuterIterationComplete -= Simulation_OuterIterationComplete;
                Simulation.TimeStepComplete -= Simulation_TimeStepComplete;
                Simulation.SimulationComplete -= Simulation_SimulationComplete;
                Simulation.ExpansionComplete -= Simulation_ExpansionComplete;
                Simulation.AdaptionStarted -= Simulation_AdaptionStarted;
                Simulation.AdaptionComplete -= Simulation_AdaptionComplete;
                Simulation.StatusChanged -= Simulation_StatusChanged;
                if (simulation.Status.HasFlag(SimulationStatus.Initialized))
                    Simulation.OctreeUpdated -= Simulation_OctreeUpdated;
            }
        }

        /// <summary>
        /// After the domain expands, the new octree bounds are copied into the domain. Each point
        /// keeps its existing unit, and the size is then recalculated before notifications and an
        /// entity refresh.
        /// </summary>
        private void Simulation_ExpansionComplete(object sender, EventArgs e)
        {
            Domain.MinPoint = new LengthPoint3D(Simulation.Octree.Settings.MinPoint, Domain.MinPoint.Unit);
            Domain.MaxPoint = new LengthPoint3D(Simulation.Octree.Settings.MaxPoint, Domain.MaxPoint.Unit);
            Domain.CalcSize();
            NotifyOctreeChanges();
            RefreshEntities(false);
        }

        private void Simulation_StatusChanged(object sender, EventArgs e)
        {
            SetSolverNotes();
        }

        protected void Simulation_OctreeUpdated(object sender, EventArgs e)
        {
            // The node count falls back to zero when the solver has no octree.
            OctreeNumNodes = Simulation.Octree != null ? Simulation.Octree.AllNodes.Count : 0;
            NotifyOctreeChanges();
        }

        private void Simulation_AdaptionStarted(object sender, EventArgs e)
        {
        }

        private void Simulation_AdaptionComplete(object sender, EventArgs e)
        {
            RefreshOctreeEntities();
            NotifyOctreeChanges();
        }

        /// <summary>
        /// Raises change notifications for the cell-size and domain properties, whose values can
        /// change when the octree changes.
        /// </summary>
        protected void NotifyOctreeChanges()
        {
            NotifyChanged("CellSizeLargest");
            NotifyChanged("CellSizeBoundaryLayer");
            NotifyChanged("CellSizeSmallest");
            NotifyChanged("CellSizeSmallestInitial");
            NotifyChanged("Domain");
            NotifyChanged("DomainSize");
        }

        /// <summary>
        /// Records the finish time in UTC and sets IsUpToDate from IsComplete. Visuals tied to this
        /// wrapper are told about the change before post data is updated, and post data is updated
        /// only for a complete run.
        /// </summary>
        protected void Simulation_SimulationComplete(object sender, EventArgs e)
        {
            TimeFinished = DateTime.UtcNow;
            SetSolverNotes();
            IsUpToDate = IsComplete;
            if (IsComplete)
            {
                Progress = 100;
                Message = "Complete";
            }
            CFDProject.CurrentCFDProject.AllCFDVisuals.Where(v => v.SimulationWrapper == this).ToList().ForEach(v => v.HandleWrapperChanged());
            if (IsComplete)
                UpdatePostData(null, true);
            ResetStateTimer(true);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
        }

        protected void Simulation_TimeStepComplete(object sender, EventArgs e)
        {
            if (Simulation.IsTransient)
            {
                // Transient progress is the share of expected time points already passed. For
                // example, if 50 of 200 expected times are below ElapsedTime, progress is 25.0.
                var timeProgression = Simulation.ExpectedTimeProgression(Simulation.InitialTimeStep);
                double progress = 100.0 * timeProgression.Count(t => t < Simulation.ElapsedTime) / timeProgression.Count;
                // Progress is updated only when the new value exceeds the truncated current value
                // by more than 0.1. With Progress at 25.4 and a new value of 25.05, the difference
                // from 25 is 0.05, so Progress stays unchanged.
                if (progress - (int)Progress > 0.1)
                {
                    Progress = progress;
                    Message = Convert.ToInt32(Progress) + " %";
                }
                SetSolverNotes();
            }
        }

        /// <summary>
        /// Maps the log10 of the imbalance linearly onto 0 to 100 between 10^0 and 10^-3. An
        /// imbalance of 0.01 gives log -2, and 100 × (-2) / (-3) ≈ 66.7. Imbalances above 1 give
        /// negative values, and those below 0.001 give values over 100. A zero imbalance is
        /// skipped, since its logarithm is undefined.
        /// </summary>
        protected virtual void Simulation_ImbalanceIterationComplete(object sender, EventArgs e)
        {
            if (Simulation.CurrentImbalance != 0)
            {
                double imbalanceMax = 0; //% of Target
                double imbalanceMin = -3; //% of Target
                double imbalanceLog = Math.Log10(simulation.CurrentImbalance);
                double progress = 100 * (imbalanceLog - imbalanceMax) / (imbalanceMin - imbalanceMax);
                if (Math.Abs(progress - (int)Progress) > 0.1)
                {
                    this.Progress = progress;
                }
                // Message is assigned only when it differs from "Finalizing...".
                if (Message != "Finalizing...")
                    Message = "Finalizing...";
            }
        }

        /// <summary>
        /// Records transient monitor data at the current elapsed time. The solver invokes this
        /// through SaveTransientAction. Any exception is discarded, so a failure here does not
        /// reach the solver.
        /// </summary>
        protected virtual void SaveMonitorData()
        {
            try
            {
                UpdateTransientMonitorData(Simulation.ElapsedTime, true);
            }
            catch (Exception)
            { }
        }

        protected void Simulation_OuterIterationComplete(object sender, EventArgs e)
        {
            if (Simulation.Settings.TemporalDiscretization == TemporalDiscretization.Steady)
            {
                // Steady progress is the completed share of MaxOuterIterations. With a maximum of
                // 300 and iteration 150, progress is 50.0, and it is applied when its integer part
                // is above that of the current Progress.
                double progress = 100.0 * Simulation.OuterIteration / Simulation.Settings.MaxOuterIterations;
                if ((int)progress - (int)Progress > 0)
                {
                    // Progress is capped at 100. Once the raw value passes 99, Message switches to
                    // "Finalizing..." whether or not Progress was updated.
                    Progress = Math.Min(progress, 100);
                    Message = Convert.ToInt32(Progress) + " %";
                }
                if (progress > 99)
                    Message = "Finalizing...";
                SetSolverNotes();
            }
        }

        private void ToggleGrid(object obj)
        {
            OctreeVisible = !OctreeVisible;
        }

        private void CopyImbalanceDataToClipboard(object obj)
        {
            if (Simulation != null)
                Simulation.OutputImbalanceData();
        }

        /// <summary>
        /// Makes exactly the included geometry visible and hides all other project geometry.
        /// Visible is assigned only when it actually changes.
        /// </summary>
        private void ShowIncludedGeometry(object obj)
        {
            var included = IncludedGeometry;
            Project.Current.Geometry.ToList().ForEach(g =>
            {
                if (included.Contains(g))
                {
                    if (g.Visible == false)
                        g.Visible = true;
                }
                else
                {
                    if (g.Visible == true)
                        g.Visible = false;
                }
            });
        }

        /// <summary>
        /// Shows only the inflows listed directly in Inflows and hides all others. The expanded
        /// inflow list is not consulted here.
        /// </summary>
        private void ShowIncludedInflows(object obj)
        {
            CFDProject.CurrentCFDProject.AllInflows.ToList().ForEach(inf =>
            {
                if (Inflows.Contains(inf))
                {
                    if (!inf.Visible)
                        inf.Visible = true;
                }
                else
                {
                    if (inf.Visible)
                        inf.Visible = false;
                }
            });
        }

        internal bool ContainsInflow(Inflow inf)
        {
            // A null Inflows list gives false. Otherwise an inflow counts if it is listed directly
            // or appears in the expanded list.
            return Inflows != null && (Inflows.Contains(inf) || Inflow.ExpandList(Inflows).Contains(inf));
        }
        internal bool ContainsPorousRegion(PorousRegion p)
        {
            return IncludedPorousRegions != null && IncludedPorousRegions.Contains(p);
        }

        /// <summary>
        /// Copies the recorded solver exception's full text to the clipboard and confirms with a
        /// short notification. If no exception was recorded, an error is shown instead.
        /// </summary>
        private void CopyCrashData(object obj)
        {
            if (SolveException != null)
            {
                Clipboard.SetText(SolveException.ToString());
                InsightApp.NewPunchyNotificationWindow("Copy to Clipboard", "The error message has been copied to the clipboard.", 2, null, false);
            }
            else
                InsightApp.IssueError("A solver exception was not recorded.", "Copy to Clipboard", false);
        }
        #endregion
    }
}
