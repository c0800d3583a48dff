/*
 * Completes a CFD project after its saved object graph has been read, and supplies the viewport,
 * visual, scheduler and lookup helpers that the project's commands use. DeserializationProcessing
 * runs the load steps in a fixed order. It holds viewport redraws, rebuilds octrees and completes
 * the simulation wrappers, then links simulations to their ventilation simulation by ID. Next it
 * prepares the monitor database and checks that each simulation's archive still holds its data. It
 * then gives every collection left null an empty one, lets each item finish loading, and finally
 * takes a memory snapshot and offers recovery of leftover data. The Set*ToSimulation methods take
 * a command parameter that is either a wrapper or a KeyValuePair keyed by a SimulationRecord, and
 * point visuals at the matching simulation. The ID lookups search fixed lists in turn and return
 * null when nothing matches.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Export;
using Insight.Geometry;
using Insight.PostProcessing;
using Insight.Risk;
using Insight.Risk.PostProcessing;
using Insight.ViewModels;
using Ionic.Zip;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace Insight.CFD
{
    public abstract partial class CFDProject : Project, IDeserializationCallback
    {
        #region Deserialization

        /// <summary>
        /// Order matters here: wrappers must complete before the ventilation links are resolved,
        /// archive paths must be settled before visuals re-add their entities, and viewport
        /// invalidation stays held until every collection has finished, so the view is redrawn once
        /// at the end.
        /// </summary>
        internal override void DeserializationProcessing()
        {
            // Do not let the viewport invalidate; it will be updated at the end of this method
            AppViewModel.HoldViewportInvalidate = true;
            InsightApp.Current.NotificationWindow.UpdateText("Processing geometry...");

            // Update the octree and distance query for all relevant entities
            Insight.Geometry.Geometry.UpdateAllOctree();

            InsightApp.Current.NotificationWindow.UpdateText("Creating simulations...");

            // Must run before the wrapper loop and the fire association loop, since both enumerate
            // this collection and would throw if deserialization left it null.
            if (FireSimulations == null)
                FireSimulations = new System.Collections.ObjectModel.ObservableCollection<FireSimulation>();

            // Complete the simulation wrappers
            foreach (CFDSimulationWrapper wrapper in AllSimulations.ToList())
                wrapper.CompleteDeserialization();

            // Get the associated ventilation simulation
            foreach (InflowSimulation simulation in InflowSimulations)
                simulation.AssociatedVentilationSimulation = VentilationSimulations.SingleOrDefault(w => (w.ID == simulation.VentilationSimulationID));

            // Get the associated ventilation simulation
            foreach (FireSimulation simulation in FireSimulations)
                simulation.AssociatedVentilationSimulation = VentilationSimulations.SingleOrDefault(w => (w.ID == simulation.VentilationSimulationID));

            // Create a new monitor database if it doesn't exist
            if (!ProjectFileContainsMonitorDb())
            {
                InsightApp.Current.NotificationWindow.UpdateText("Converting monitor data...");

                // A project archive with no monitor database gets a new one built before
                // extraction, so the extract and check steps below always have a database to work
                // on.
                CreateNewMonitorDb(true);
            }
            else if (SavedMonitorDbVersion == 0)
            {
                // Fix the database if necessary
                InsightApp.Current.NotificationWindow.UpdateText("Compacting monitor data...");

                // Compaction runs only when a database exists and its saved version is 0; newer
                // databases skip straight to extraction.
                CompactMonitorDb();
            }

            // Extract the monitor database
            InsightApp.Current.NotificationWindow.UpdateText("Extracting monitor data...");

            // Extraction and the check run on every load, whichever branch above was taken.
            ExtractMonitorDb();
            CheckMonitorDb();

            InsightApp.Current.NotificationWindow.UpdateText("Finalizing...");

            // Set the archive path to be found as default
            AllSimulations.ForEach(w => w.ArchivePathFound = true);

            // Find which simulations are out of their archive from a previous project, but in another project archive in the same directory
            foreach (var group in AllSimulations.Where(w => w.IsComplete).ToList().GroupBy(w => w.ArchivePath).ToList().Where(s => !string.IsNullOrEmpty(s.Key)))
            {
                // A local copy, so the path can be redirected to a DataFile without changing the
                // group key that the later zip check depends on.
                string archivePath = group.Key;

                // This is so users can switch between projects versions (e.g., a .icfd and .rcfd), but the simulation data will be found
                if (!File.Exists(group.Key))
                {
                    // Matching is by file name only, so a stored path whose file name is
                    // "proj.icfd" matches any DataFile named "proj.icfd", whatever its folder; the
                    // first match wins.
                    DataFile dataFile = DataFiles.FirstOrDefault(f => f.FileName == System.IO.Path.GetFileName(archivePath));
                    if (dataFile != null)
                    {
                        archivePath = dataFile.Path;
                        // Rewrites the archive path on every wrapper in the group, so later reads
                        // use the DataFile location.
                        group.ForEach(w => w.ArchivePath = archivePath);
                    }
                    else
                    {
                        // With no file and no matching DataFile, the whole group is marked not
                        // found and the zip check is skipped.
                        group.ForEach(w => w.ArchivePathFound = false);
                        continue;
                    }
                }

                // Get the names of all the root level folders in the project file
                if (archivePath.IsZipFile())
                {
                    // Root folders of entries whose names contain DataName are taken as simulation
                    // IDs, matching the ID strings compared on the next line.
                    List<string> entryRootFolders = archivePath.GetAllEntryNames().Where(s => s.Contains(DataName)).Select(s => s.GetRootFolder()).Distinct().ToList();
                    // IDs in the group that have no root folder are the missing ones; e.g. group
                    // {A, B} against folders {A} leaves {B}, which is flagged. Archives that are
                    // not zip files skip this check and stay marked found.
                    List<string> simulationIDs = group.Select(w => w.ID.ToString()).Except(entryRootFolders).ToList();

                    // If the root level folder is not in the zip file, then the project has been moved
                    GetSimulationsFromIDs(simulationIDs).ForEach(w => w.ArchivePathFound = false);
                }
            }

            // Rebuild octree
            foreach (CFDContour contour in Contours)
                contour.AddEntitiesAfterDeserialization();
            foreach (CFDVector vector in Vectors)
                vector.AddEntitiesAfterDeserialization();
            foreach (CFDIsosurface isosurface in Isosurfaces)
                isosurface.AddEntitiesAfterDeserialization();
            foreach (CFDStreamlines streamline in Streamlines)
                streamline.AddEntitiesAfterDeserialization();

            // Each null collection is replaced with an empty one before its loop, so the loop, and
            // any later code that enumerates the collection, never meets null.
            if (RiskContours == null)
                RiskContours = new System.Collections.ObjectModel.ObservableCollection<RiskContour>();
            foreach (RiskContour riskContour in RiskContours)
                riskContour.AddEntitiesAfterDeserialization();

            if (RiskIsosurfaces == null)
                RiskIsosurfaces = new System.Collections.ObjectModel.ObservableCollection<RiskIsosurface>();
            foreach (RiskIsosurface riskIsosurface in RiskIsosurfaces)
                riskIsosurface.AddEntitiesAfterDeserialization();

            if (RiskAnalyses == null)
                RiskAnalyses = new System.Collections.ObjectModel.ObservableCollection<RiskAnalysis>();
            foreach (RiskAnalysis riskAnalysis in RiskAnalyses)
                riskAnalysis.CompleteDeserialization();

            if (SavedGasDetectorLayouts == null)
                SavedGasDetectorLayouts = new System.Collections.ObjectModel.ObservableCollection<DetectorSet>();

            foreach (DetectorSet detset in SavedGasDetectorLayouts)
                detset.CompleteDeserialization();

            foreach (Inflow inflow in Inflows)
                inflow.AddEntitiesAfterDeserialization();

            if (HVAC == null)
                HVAC = new System.Collections.ObjectModel.ObservableCollection<Inflow>();

            foreach (Inflow hvac in HVAC)
                hvac.AddEntitiesAfterDeserialization();

            foreach (MonitorPoint monitor in MonitorPoints)
                monitor.CompleteDeserialization();

            if (MonitorLines == null)
                MonitorLines = new System.Collections.ObjectModel.ObservableCollection<MonitorLine>();

            foreach (MonitorLine monitor in MonitorLines)
                monitor.CompleteDeserialization();

            if (MonitorRegions == null)
                MonitorRegions = new System.Collections.ObjectModel.ObservableCollection<MonitorRegion>();

            foreach (MonitorRegion monitor in MonitorRegions)
                monitor.CompleteDeserialization();

            if (MonitorSurfaces == null)
                MonitorSurfaces = new System.Collections.ObjectModel.ObservableCollection<MonitorSurface>();

            foreach (MonitorSurface monitor in MonitorSurfaces)
                monitor.CompleteDeserialization();

            // Add a new collection (this was added in version 1.4 of .icfd and .rcfd)
            if (CustomGasClouds == null)
                CustomGasClouds = new System.Collections.ObjectModel.ObservableCollection<CustomGasCloud>();

            if (PorousRegions == null)
                PorousRegions = new System.Collections.ObjectModel.ObservableCollection<PorousRegion>();

            foreach (PorousRegion porousRegion in PorousRegions)
                porousRegion.CompleteDeserialization();

            if (HotSurfaces == null)
                HotSurfaces = new System.Collections.ObjectModel.ObservableCollection<HotSurface>();

            foreach (HotSurface hotSurface in HotSurfaces)
                hotSurface.CompleteDeserialization();

            if (DataFiles == null)
                DataFiles = new System.Collections.ObjectModel.ObservableCollection<DataFile>();

            foreach (DataFile df in DataFiles)
                df.CompleteDeserialization();
            
            // ------------- Previous version support --------------- //

            // Data global to the project
            if (this.WindRose == null)
            {
                // This is for backwards compatibility
                this.WindRose = new WindRose();
            }

            if (this.Legend == null)
            {
                // This is for backwards compatibility
                this.Legend = new CFDLegend();
            }

            // Runs after the legend is guaranteed non-null by the block above.
            this.HookUpLegendToDefaultColorMap();

            // Finished loading
            AppViewModel.HoldViewportInvalidate = false;
            // Releases the hold set at the start and redraws once now that all entities have been
            // added.
            AppViewModel.InvalidateViewport(false);

            // Taken after everything is loaded, so this snapshot is the baseline for the project
            // as opened.
            BaseMemorySnapshot = MemorySnapshot.Take(true);

            this.HandleLocalUTCTime();

            Scheduler.CompleteDeserialization();

            // Runs last because it may hide the notification window and ask the user questions.
            CheckRecoveryData(ProjectPath);
        }

        /// <summary>
        /// Calls SetSolverNotes on each completed simulation, then raises a change on
        /// AllSimulations so bound views re-read the list; a null list of completed simulations is
        /// skipped.
        /// </summary>
        internal void HandleLocalUTCTime()
        {
            List<CFDSimulationWrapper> completedSimulations = CFDSimulationWrapper.GetCompletedSimulations(AllSimulations);

            if (completedSimulations != null)
                completedSimulations.ForEach(w => w.SetSolverNotes());

            this.NotifyPropertyChanged("AllSimulations");
        }

        /// <summary>
        /// Offers to restore or delete summary data that the archive holds for simulations the
        /// project records as neither started nor crashed; the archive lock is held for the whole
        /// check, including the dialogs.
        /// </summary>
        private void CheckRecoveryData(string path)
        {
            lock (Utilities.ArchiveLock)
            {

                if (path.IsZipFile())
                {
                    // Check for simulations that are missing Summary.json entries, recover the data
                    List<string> missingSummaries = AllSimulations.Where(w => !w.HasStarted && !w.IsCrashed).Select(w => w.ID.ToString()).ToList();

                    // Root folders of entries whose names contain SummaryName, i.e. the simulation
                    // IDs that have summary data in the archive.
                    List<string> rootFolders = path.GetAllEntryNames().Where(s => s.Contains(SummaryName)).Select(s => s.GetRootFolder()).Distinct().ToList();

                    // e.g. simulations A and B are not started and C is, and the archive has
                    // summaries under A and C: recovery is {A}. Empty folder names are dropped.
                    List<string> recovery = rootFolders.Intersect(missingSummaries).Where(f => !string.IsNullOrEmpty(f)).ToList();

                    if (recovery.Count > 0)
                    {
                        // These defaults mean that nothing is recovered or deleted unless the
                        // dialogs set Yes.
                        MessageBoxResult result = MessageBoxResult.Cancel;
                        MessageBoxResult deleteRecovery = MessageBoxResult.No;

                        // Runs on the UI thread while this thread waits, so result and
                        // deleteRecovery are set before they are read below.
                        InsightApp.PauseThreadAndPerformUIAction(() =>
                        {
                            // The notification window is hidden so the question is visible, and it
                            // is reopened with "Finalizing..." once the answers are in.
                            InsightApp.Current.NotificationWindow.HideWindowNow();
                            result = InsightApp.IssueYesNoQuestion("Recovery data for " + recovery.Count + " simulation" +
                                (recovery.Count > 1 ? "s" : "") + " has been found in this file.\n\n" + "Do you want to recover the data?", "Data Recovery");

                            // The delete question is asked only when recovery is declined.
                            if (result == MessageBoxResult.No)
                                deleteRecovery = InsightApp.IssueYesNoQuestion("Permanently delete recovery data?", "Data Recovery");

                            InsightApp.Current.NewNotificationWindow("Loading Project", "Finalizing...");
                        });

                        if (result == MessageBoxResult.Yes)
                        {
                            // Move ventilation simulations to the front of the list
                            List<string> ventSimulations = recovery.Where(r => VentilationSimulations.Any(w => w.ID.ToString() == r)).ToList();
                            // Except is set-based, so this also drops repeated IDs; the
                            // ventilation IDs come first and the rest keep their order.
                            List<string> antiVentSimulations = recovery.Except(ventSimulations).ToList();
                            recovery = ventSimulations.Concat(antiVentSimulations).ToList();

                            foreach (string id in recovery)
                                WrapperSummaryData.RecoverData(id, path);
                        }
                        else if (deleteRecovery == MessageBoxResult.Yes)
                        {
                            // Removes the listed simulation folders from the archive; this happens
                            // only if both questions were answered so that recovery is refused and
                            // deletion confirmed.
                            Utilities.RemoveEntryFolders(path, recovery);
                        }
                    }
                }
            }
        }

        #endregion // Deserialization

        #region Import/Export

        internal void ExportFluidDatabase(FluidDatabase fd)
        {
            
            Export.Export.XmlSerialize(fd, false);
        }

        internal void ImportFluidDatabase(object param)
        {
            // A null result (nothing read) leaves the project unchanged.
            FluidDatabase fd = Export.Export.XMLDeserialize<FluidDatabase>(false);
            if (fd != null)
            {
                // Each fluid's OnDeserialization callback is invoked by hand before the database
                // joins the project.
                fd.Fluids.ForEach(f => f.OnDeserialization(null));
                this.FluidDatabase.Add(fd);
                // Raises the change so bindings on the fluid database list refresh.
                this.NotifyPropertyChanged(nameof(this.FluidDatabase));
            }
        }

        #endregion // Import/Export

        #region Viewport

        /// <summary>
        /// Gathers snap points from the base project plus the visible inflows, HVAC items, risk
        /// analysis domains and porous regions; monitor points come from Monitor.GetAllPickPoints
        /// without a visibility filter here.
        /// </summary>
        internal override List<Point3D> GetPickPoints()
        {
            List<Point3D> picks = new List<Point3D>();

            picks.AddRange(base.GetPickPoints());

            foreach (Inflow inflow in Inflows.Where(n => n.Visible))
            {
                // A high-pressure leak contributes its hole surface rather than its flow surface.
                if (inflow is HighPressureLeak)
                    picks.AddRange(((HighPressureLeak)inflow).HoleSurface.GetPickPoints());
                else
                    picks.AddRange(inflow.FlowSurface.GetPickPoints());
            }

            foreach (HVAC hvac in HVAC.Where(n => n.Visible))
                picks.AddRange(hvac.FlowSurface.GetPickPoints());

            picks.AddRange(Monitor.GetAllPickPoints());

            // A risk analysis contributes the nodes of its domain.
            foreach (RiskAnalysis analysis in RiskAnalyses.Where(n => n.Visible))
                picks.AddRange(analysis.Domain.GetNodes());

            foreach (PorousRegion porousRegion in PorousRegions.Where(n => n.Visible))
                picks.AddRange(porousRegion.GetPickPoints());

            return picks;
        }

        /// <summary>
        /// Clears Highlighted on every CFD item except obj, compared with Equals, after the base
        /// class has done the same for its own items.
        /// </summary>
        internal override void UnhighlightAllExcept(object obj)
        {
            base.UnhighlightAllExcept(obj);

            foreach (Inflow n in this.Inflows)
                if (n.Highlighted && !n.Equals(obj))
                    n.Highlighted = false;

            foreach (Inflow v in this.HVAC)
                if (v.Highlighted && !v.Equals(obj))
                    v.Highlighted = false;

            foreach (MonitorPoint monitor in this.MonitorPoints)
                if (monitor.Highlighted && !monitor.Equals(obj))
                    monitor.Highlighted = false;

            foreach (MonitorLine monitor in this.MonitorLines)
                if (monitor.Highlighted && !monitor.Equals(obj))
                    monitor.Highlighted = false;

            foreach (MonitorRegion monitor in this.MonitorRegions)
                if (monitor.Highlighted && !monitor.Equals(obj))
                    monitor.Highlighted = false;

            foreach (MonitorSurface monitor in this.MonitorSurfaces)
                if (monitor.Highlighted && !monitor.Equals(obj))
                    monitor.Highlighted = false;

            foreach (PorousRegion porousRegion in this.PorousRegions)
                if (porousRegion.Highlighted && !porousRegion.Equals(obj))
                    porousRegion.Highlighted = false;
        }

        #endregion // Viewport

        #region Visuals

        /// <summary>
        /// Nothing happens for a null wrapper or a non-CFD visual; a wrapper whose data can't be
        /// accessed reports an error and changes nothing.
        /// </summary>
        private void SetVisualsToSimulation(List<InsightVisual> visuals, CFDSimulationWrapper wrapper, SimulationRecord record = null)
        {
            if (wrapper != null && !wrapper.CanAccessData)
            {
                InsightApp.IssueError("The simulation could not be retrieved from the data archive.", "Data Retrieval");
                return;
            }

            if (wrapper != null)
            {
                for (int i = 0; i < visuals.Count; i++)
                {
                    if (visuals[i] is CFDVisual)
                    {
                        CFDVisual v = (CFDVisual)visuals[i];

                        // With a record, and a variable valid at that record's time, the time step
                        // is set first; a visual already on this wrapper then reloads through
                        // HandleWrapperChanged. Otherwise only the wrapper is assigned.
                        if (record != null && v.Variable.IsValid(wrapper, record.Time))
                        {
                            v.SetTimeStepSilently(record);

                            if (v.SimulationWrapper == wrapper)
                                v.HandleWrapperChanged();
                            else
                                v.SimulationWrapper = wrapper;
                        }
                        else
                            v.SimulationWrapper = wrapper;
                    }
                }
            }
        }

        private void SetAllVisualsToSimulation(object obj)
        {
            // A parameter that is not a wrapper becomes null, so no visual changes.
            this.SetVisualsToSimulation(this.AllVisuals.ToList(), obj as CFDSimulationWrapper, null);
        }

        /// <summary>
        /// obj is either a CFDSimulationWrapper or a KeyValuePair whose key is a SimulationRecord;
        /// the cast below throws for anything else, and that exception is swallowed so timeRecord
        /// stays null.
        /// </summary>
        private void SetAllContoursToSimulation(object obj)
        {
            SimulationRecord timeRecord = null;
            CFDSimulationWrapper wrapper;
            try
            {
                // Note that the specialized constructor fails
                KeyValuePair<SimulationRecord, string> pair = (KeyValuePair<SimulationRecord, string>)obj;
                timeRecord = pair.Key;
            }
            catch (Exception) { }

            // Null when obj is the pair, so in that case the wrapper comes only from the time
            // record below.
            wrapper = obj as CFDSimulationWrapper;

            // A time record overrides any wrapper: the first completed simulation whose saved time
            // data contains it is used, and if none does, the wrapper is null and nothing changes.
            if (timeRecord != null)
                wrapper = AllCompletedSimulations.FirstOrDefault(w => (w.Simulation.HasSavedTimeData && w.Simulation.SavedTimeData.ContainsKey(timeRecord)));

            this.SetVisualsToSimulation(this.Contours.ToList<InsightVisual>(), wrapper, timeRecord);
        }

        private void SetAllVectorsToSimulation(object obj)
        {
            this.SetVisualsToSimulation(this.Vectors.ToList<InsightVisual>(), obj as CFDSimulationWrapper, null);
        }

        private void SetAllStreamlinesToSimulation(object obj)
        {
            this.SetVisualsToSimulation(this.Streamlines.ToList<InsightVisual>(), obj as CFDSimulationWrapper, null);
        }

        /// <summary>
        /// Takes the same wrapper-or-pair parameter as SetAllContoursToSimulation and resolves it
        /// the same way, for isosurfaces.
        /// </summary>
        private void SetAllIsosurfacesToSimulation(object obj)
        {
            SimulationRecord timeRecord = null;
            CFDSimulationWrapper wrapper;
            try
            {
                // Note that the specialized constructor fails
                KeyValuePair<SimulationRecord, string> pair = (KeyValuePair<SimulationRecord, string>)obj;
                timeRecord = pair.Key;
            }
            catch (Exception) { }

            wrapper = obj as CFDSimulationWrapper;

            if (timeRecord != null)
                wrapper = AllCompletedSimulations.FirstOrDefault(w => (w.Simulation.HasSavedTimeData && w.Simulation.SavedTimeData.ContainsKey(timeRecord)));

            SetVisualsToSimulation(this.Isosurfaces.ToList<InsightVisual>(), wrapper, timeRecord);
        }

        #endregion // Visuals

        internal void StopSimulations()
        {
            // Stops only a run in progress; StartSimulations below starts one only when none is
            // running.
            if (Scheduler.InProgress)
                Scheduler.ForceStop();
        }

        internal void StartSimulations()
        {
            if (!Scheduler.InProgress)
                Scheduler.ForceRun();
        }

        /// <summary>
        /// Searches points, lines, regions, then surfaces; Single throws if an ID repeats within
        /// one list, and a monitor found but not of type T gives null.
        /// </summary>
        internal T GetMonitorFromID<T>(Guid id) where T : Monitor
        {
            if (MonitorPoints.Any(m => m.ID == id))
                return MonitorPoints.Single(m => m.ID == id) as T;
            else if (MonitorLines.Any(m => m.ID == id))
                return MonitorLines.Single(m => m.ID == id) as T;
            else if (MonitorRegions.Any(m => m.ID == id))
                return MonitorRegions.Single(m => m.ID == id) as T;
            else if (MonitorSurfaces.Any(m => m.ID == id))
                return MonitorSurfaces.Single(m => m.ID == id) as T;

            return null;
        }

        /// <summary>
        /// Null IDs give null; each unmatched ID gives a null entry, so the list keeps one entry
        /// per input ID.
        /// </summary>
        internal List<T> GetMonitorsFromIDs<T>(IEnumerable<Guid> ids) where T : Monitor
        {
            if (ids != null)
                return ids.Select(id => GetMonitorFromID<T>(id)).ToList();

            return null;
        }

        /// <summary>
        /// A string that does not parse as a Guid gives null.
        /// </summary>
        internal CFDSimulationWrapper GetSimulationFromID(string idString)
        {
            Guid guid;
            if (Guid.TryParse(idString, out guid))
                return GetSimulationFromID(guid);

            return null;
        }

        /// <summary>
        /// Searches ventilation, inflow, then fire simulations; Single throws if an ID repeats
        /// within one list.
        /// </summary>
        internal CFDSimulationWrapper GetSimulationFromID(Guid id)
        {
            if (VentilationSimulations.Any(w => w.ID == id))
                return VentilationSimulations.Single(w => w.ID == id);

            if (InflowSimulations.Any(w => w.ID == id))
                return InflowSimulations.Single(w => w.ID == id);

            if (FireSimulations.Any(w => w.ID == id))
                return FireSimulations.Single(w => w.ID == id);

            return null;
        }
    }
}
