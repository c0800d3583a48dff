/*
 * Finishes a project load, repairs data saved by older versions, refreshes risk outputs, prunes
 * unused entries from a zip project archive, marks the open project path with a named mutex, and
 * merges another in:Flux or Detect3D file into this project. Loading and merging both report
 * failure through the shared error field: a background step stores an exception there, and the
 * matching completion handler shows it, then clears it. Merging is queued as one work unit:
 * ImportProject_DoWork reads the file into MergeProject, and the completion handler then applies
 * the chosen merge options. Archive access goes through Utilities.ArchiveLock, and the path mutex
 * is held in the static archiveMutex.
 */
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.ViewModels;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using MonitorGroup = Insight.CFD.PostProcessing.MonitorGroup;
using Monitor = Insight.CFD.PostProcessing.Monitor;

namespace Insight.CFD
{
    /// <summary>
    /// This is the base class for the ventilation simulation inflow and fire simulation projects, or any projects
    /// which need fire or ventilation simulation objects in them.
    /// </summary>
    public abstract partial class CFDProject : Project, IDeserializationCallback
    {
        #region Public Methods

        /// <summary>
        /// Runs after deserialization ends; the error field picks the success or failure branch,
        /// and both branches then clear IsLoading, redraw the viewport and raise the project-loaded
        /// event.
        /// </summary>
        internal override void DeserializeWorkCompleteActions()
        {
            if (error == null)
            {
                AddAllEntitiesAfterDeserialization();

                // Update risk in case inflow measurements changed since last save
                UpdateAllRisk(false);

                if (ProjectPath != null)
                {
                    // The title is set only when ProjectPath is non-null, but the recent-files
                    // queue call below runs either way.
                    System.Windows.Application.Current.MainWindow.Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " : " + Path.GetFileName(ProjectPath);
                }
                InsightAppSetup.Singleton.AddToRecentFilesQueue(ProjectPath);

                // Reset after the load steps above, so change flags raised while adding entities
                // or updating risk do not leave a freshly opened project marked as unsaved.
                ChangeSinceSaved = false;

                // Try to locate transient data in expected location.
                TryLocateTransientDataFolder();

                InsightApp.Current.NotificationWindow.HideWindow("Project loaded successfully.", true, 1);
            }
            else
            {
                InsightApp.Current.NotificationWindow.HideWindowNow();
                Insight.UserInterface.ExceptionWindow ew = new Insight.UserInterface.ExceptionWindow(error, false, "Project loading failed");
                ew.ShowDialog();
                // Cleared so the next work unit starts without the old exception; the failed path
                // is also dropped from recent files.
                error = null;
                InsightAppSetup.Singleton.RemoveFromRecentFilesQueue(openPath);
            }
            IsLoading = false;
            AppViewModel.InvalidateViewport(false);
            AppViewModel.CurrentBase.FireProjectLoaded(null, null);
        }
        #endregion

        #region Legacy Project File Support

        internal override void ResolveLegacyIssues()
        {
            // A risk analysis with no simulation ID list gets the ID of every inflow simulation,
            // all marked as included, before the IDs are resolved to simulation objects.
            foreach(var riskanalysis in RiskAnalyses)
                if (riskanalysis.AllSimulationIDs == null)
                {
                    riskanalysis.AllSimulationIDs = InflowSimulations.Select(w => w.ID).ToList();
                    riskanalysis.IncludedSimulationIDs = new List<Guid>(riskanalysis.AllSimulationIDs);
                    riskanalysis.GetSimulationsFromIDs();
                }
            if (DataFiles is null)
                dataFiles = new ObservableCollection<DataFile>();

            if (MonitorGroups is null)
                monitorGroups = new ObservableCollection<MonitorGroup>();
            // Rebuilds the groups with the shared MonitorGroup.NullGroup first and every other
            // group flagged IsNullGroup removed, e.g. [A, n, B] with n a null group becomes
            // [NullGroup, A, B].
            var nullGroups = monitorGroups.Where(g => g.IsNullGroup).ToList();
            IEnumerable<MonitorGroup> nullGroup = new List<MonitorGroup>(1){MonitorGroup.NullGroup };
            monitorGroups = new ObservableCollection<MonitorGroup>(nullGroup.Concat(monitorGroups.Except(nullGroups)));

            // Leak groups held in the leakGroups field are moved into the observable collection,
            // and the field is nulled so they are not moved twice.
            if (leakGroups != null)
            {
                leakGroupsObservable = new ObservableCollection<LeakGroup>(leakGroups);
                leakGroups = null;
            }
            if (LeakGroups is null)
                leakGroupsObservable = new ObservableCollection<LeakGroup>();
            // Same null-group rebuild as for monitor groups, applied to leak groups.
            var nullLeakGroups = leakGroupsObservable.Where(g => g.IsNullGroup).ToList();
            IEnumerable<LeakGroup> nullLeakGroup = new List<LeakGroup>(1) { LeakGroup.NullGroup };
            leakGroupsObservable = new ObservableCollection<LeakGroup>(nullLeakGroup.Concat(leakGroupsObservable.Except(nullLeakGroups)));

            // Among monitors sharing an ID, the first keeps it and each later one (Slice from
            // index 1, Count-1 items) gets a new Guid and is added to the database again; three
            // monitors with ID X leave one X and two fresh IDs.
            AllMonitors.GroupBy(m => m.ID).
                Where(g => g.Count() > 1).
                SelectMany(g => g.Slice(1, g.Count() - 1)).
                ToList().
                ForEach(m =>
                {
                    m.SetNewGuid();
                    m.AddToDb();
                });

            // Only a parsable save version below 1.44, such as 1.43.2, gives every simulation all
            // porous regions; an unparsable version string skips this step.
            if ((Version.TryParse(AppVersionWhenSaved, out var version) && version < new Version(1, 44)))
                AllSimulations.ForEach(w => w.IncludedPorousRegions = new List<PorousRegion>(PorousRegions));

            base.ResolveLegacyIssues();
        }
        #endregion

        #region Risk Analysis Support
        /// <summary>
        /// Scans through all ventilation/inflow and fire sims and refreshes thier risk outputs. Used after loading a project.
        /// </summary>
        internal void UpdateAllRisk(bool notifyProject = true)
        {
            // Each collection is copied with ToList before iterating.
            VentilationSimulations.ToList().ForEach(w => w.UpdateRisk());

            InflowSimulations.ToList().ForEach(w => w.UpdateRisk());

            FireSimulations.ToList().ForEach(w => w.UpdateRisk());

            // Passing false, as the load path does, refreshes the simulations without calling
            // HandleRiskChanged.
            if (notifyProject)
                HandleRiskChanged();
        }
        #endregion

        #region File Cleanup

        /// <summary>
        /// Lightweight method to remove unused data from the archive to free space.
        /// </summary>
        internal void CleanArchive(string path = "")
        {
            // An empty or null path falls back to the open project's own archive.
            if (string.IsNullOrEmpty(path))
                path = ProjectPath;

            // Holding ArchiveLock keeps this cleanup from running at the same time as other code
            // that takes the same lock.
            lock (Utilities.ArchiveLock)
            {
                if (Utilities.IsZipFile(path))
                {
                    // Folders kept are the IDs of simulations stored in this archive, plus every
                    // risk analysis ID unless a data file for this path exists and is up to date.
                    var idsToKeep = AllSimulations.Where(w => w.ArchivePath == path).Select(w => w.ID.ToString()).ToList();
                    var dataToClean = DataFiles.FirstOrDefault(d => d.Path == path);
                    if (dataToClean == null || !dataToClean.IsUpToDate)
                        idsToKeep.AddRange(RiskAnalyses.Select(r => r.ID.ToString()));
                    var allFiles = Utilities.GetAllEntryNames(path);

                    var allFolders = Utilities.GetAllFolders(path);
                    // Any top-level folder not in the keep list is removed; with folders S1, S2
                    // and R1, only S1 stored here and an up-to-date data file, S2 and R1 are
                    // removed.
                    var foldersToRemove = allFolders.Except(idsToKeep).ToList();
                    var filesToClean = new List<string>();
                    foreach (var sim in AllSimulations.Where(w => w.ArchivePath == path && w.Simulation != null))
                    {
                        // A transient entry is removed when its file name is not among the
                        // SavedTimeData values; a null SavedTimeData marks every transient entry
                        // for removal.
                        var allTransientFiles = Utilities.GetAllEntryNamesInFolder(path, sim.Simulation.GetTransientFolderName());
                        var savedTransientData = sim.Simulation.SavedTimeData != null ? sim.Simulation.SavedTimeData.Values.ToList() : new List<string>();
                        var toClean = allTransientFiles.Where(f => !savedTransientData.Contains(Path.GetFileName(f))).ToList();
                        if (toClean.Count > 0)
                            filesToClean.AddRange(toClean);
                    }
                    // With an up-to-date data file, the metadata entry and the monitor database
                    // are removed as well.
                    if (dataToClean != null && dataToClean.IsUpToDate)
                    {
                        filesToClean.Add(MetaDataName);
                        DeleteMonitorDb(path);
                    }
                    if (foldersToRemove.Count > 0)
                        Utilities.RemoveEntryFolders(path, foldersToRemove);
                    if (filesToClean.Count > 0)
                        Utilities.RemoveEntries(path, filesToClean);

                    // Solver files also lose the scheduler entry at the archive root.
                    if (IsSolverFile)
                        Utilities.RemoveEntry(path, "", SchedulerName);
                }
            }
        }

        /// <summary>
        /// Release and dispose run on the UI thread, because a mutex can only be released by the
        /// thread that owns it and LockProjectPath acquires it there.
        /// </summary>
        internal static void ReleaseArchiveLock()
        {
            if (archiveMutex != null)
            {
                InsightApp.InUIThreadInline(() =>
                {
                    archiveMutex.ReleaseMutex();
                    archiveMutex.Dispose();
                    archiveMutex = null;
                });
            }
        }
        #endregion

        #region Project Path Locking and File Locking
        /// <summary>
        /// Locks the project path from opening in another instance. Releases previous lock if switiching to another project.
        /// </summary>
        internal void LockProjectPath()
        {
            // Runs on the UI thread so the mutex is owned by the same thread that later releases
            // it.
            InsightApp.InUIThreadInline(() => 
            {
                ReleaseArchiveLock();
                // Path separators become underscores because a backslash in a named mutex is read
                // as a namespace separator, e.g. C:\p\a.ifx becomes C:_p_a.ifx.
                var mutexName = ProjectPath.Replace('\\', '_').Replace('/', '_');
                // If another process already holds this name, no mutex is created and archiveMutex
                // stays null after the release above.
                if (!DoesMutexExist(MutexPrefix, mutexName, false))
                {
                    archiveMutex = new Mutex(true, MutexPrefix + mutexName);
                }
            }
            );
        }

        /// <summary>
        /// The raw path is passed, and DoesMutexExist converts its separators.
        /// </summary>
        internal bool PathLocked(string path)
        {
            return DoesMutexExist(MutexPrefix, path);
        }
        /// <summary>
        /// Opens any existing mutex only to test for it, disposes the handle at once, and returns
        /// whether one was found.
        /// </summary>
        internal bool DoesMutexExist(string prefix, string name, bool autoAdjustName = true)
        {
            if (autoAdjustName)
                name = name.Replace('\\', '_').Replace('/', '_');

            var mutexName = prefix + name;
            // A prefix and name that are both empty or whitespace give false without any lookup.
            if (!string.IsNullOrWhiteSpace(mutexName))
            {
                Mutex.TryOpenExisting(mutexName, out Mutex mutex);
                mutex?.Dispose();
                return mutex != null;
            }
            return false;
        }
        #endregion

        #region Merge

        /// <summary>
        /// The extension picks the completion handler: .ifx or .ifxs uses the in:Flux handler, .d3d
        /// uses the Detect3D handler, and any other extension queues no work.
        /// </summary>
        internal void MergeWith(MergeOptions options)
        {
            ImportOptions = options;
            if (options.Path.EndsWith(".ifx") || options.Path.EndsWith(".ifxs"))
            {
                InsightApp.Current.AddWorkUnit(ImportProject_DoWork, ImportinFlux_WorkCompleted, "Merging in:Flux file");
            }
            if (options.Path.EndsWith(".d3d"))
            {
                InsightApp.Current.AddWorkUnit(ImportProject_DoWork, ImportDetect3D_WorkCompleted, "Importing Detect3D file");
            }
        }
                
        private void ImportProject_DoWork()
        {
            error = null;
            // Invoke blocks until the notification window exists on the UI thread, so the text
            // updates below have a window to target.
            Application.Current.Dispatcher.Invoke(() =>
            {
                InsightApp.Current.NewNotificationWindow("Importing " + 
                    (ImportOptions.Path.EndsWith(".ifx") || 
                        ImportOptions.Path.EndsWith(".ifxs") ? "in:Flux" : 
                        "Detect3D") +
                    " Project", "Reading file...", null, false, true);
            });
            // A read failure comes back through the out parameter and is stored in error for the
            // completion handler, rather than being thrown.
            MergeProject = DeserializeFromFile(ImportOptions.Path, out var exception, false);
            if (exception == null)
            {
                if (ImportOptions.MergeGeometry)
                {
                    InsightApp.InUIThread(() => 
                    {
                        InsightApp.Current.NotificationWindow.UpdateText("Processing geometry...");
                        // The merged geometry is added to InFlux.Project.Current on the UI thread,
                        // and the geometry-changed event is raised there.
                        InFlux.Project.Current.Geometry.AddRange(MergeProject.Geometry);
                        AppViewModel.CurrentBase.FireGeometryChanged(null, null);
                    });
                    // The octree update is called with the merged project and runs on this worker
                    // thread.
                    Insight.Geometry.Geometry.UpdateAllOctree(MergeProject);
                }
                InsightApp.InUIThread(() =>
                {
                    InsightApp.Current.NotificationWindow.UpdateText("Finalizing...");
                });
            }
            else
            {
                error = exception;
            }
        }
        /// <summary>
        /// A successful merge closes the notification, then adds each selected kind of Detect3D
        /// detector as a monitor of this project; a failure shows the stored exception and clears
        /// it.
        /// </summary>
        private void ImportDetect3D_WorkCompleted()
        {
            if (error == null)
            {
                InsightApp.Current.NotificationWindow.HideWindow("Merge Complete", true, 1);

                // The as cast yields null for a file that is not a Detect3D.Project.
                Detect3D.Project detect3Dproject = MergeProject as Detect3D.Project;

                if (ImportOptions.MergeGeometry)
                {
                    MergeGeometry();
                }
                if (ImportOptions.MergePointGasDetectors)
                {
                    if (detect3Dproject.GasProject.PointGasDetectors.Count == 0)
                        InsightApp.IssueInfo("'Point Gas Detectors' was selected to be merged into the current project, but there are no point gas detectors in the selected .d3d project file.", "Merge Information");
                    else
                    {
                        // Names are made unique first among the incoming detectors and then
                        // against the existing monitor points, so each new monitor point gets a
                        // name not already in use.
                        detect3Dproject.GasProject.PointGasDetectors.ToList().
                            ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, detect3Dproject.GasProject.PointGasDetectors.Where(gd => gd != d).Select(dd => dd.Name).ToList(), true));
                        detect3Dproject.GasProject.PointGasDetectors.ToList().
                            ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, MonitorPoints.Select(dd => dd.Name).ToList(), true));
                        InsightApp.Current.NotificationWindow.UpdateText("Adding Monitor Points...");
                        var newMonitorPoints = new List<MonitorPoint>();
                        foreach (var detector in detect3Dproject.GasProject.PointGasDetectors)
                        {
                            // Each point detector becomes a monitor point at its origin, carrying
                            // its adjusted name.
                            newMonitorPoints.Add(new MonitorPoint(detector.Origin.X, detector.Origin.Y, detector.Origin.Z, detector.Name));
                        }
                        // The new points are added to the collection, passed to the active windows
                        // and saved to the database, and only then made visible with labels shown.
                        MonitorPoints.AddRange(newMonitorPoints);
                        Monitor.UpdateActiveWindows(newMonitorPoints.ToList<Monitor>(), true);
                        Monitor.AddToDb(newMonitorPoints);
                        newMonitorPoints.ForEach(m => m.Visible = true);
                        newMonitorPoints.ForEach(m => m.LabelVisible = true);
                    }
                }
                if (ImportOptions.MergeOpenPathGasDetectors)
                {
                    if (detect3Dproject.GasProject.LineGasDetectors.Count == 0)
                        InsightApp.IssueInfo("'Open-Path Gas Detectors' was selected to be merged into the current project, but there are no open-path gas detectors in the selected .d3d project file.", "Merge Information");
                    else
                    {
                        // Same two renaming passes, checked against the existing monitor lines.
                        detect3Dproject.GasProject.LineGasDetectors.ToList().
                            ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, detect3Dproject.GasProject.LineGasDetectors.Where(gd => gd != d).Select(dd => dd.Name).ToList(), true));
                        detect3Dproject.GasProject.LineGasDetectors.ToList().
                            ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, MonitorLines.Select(dd => dd.Name).ToList(), true));
                        InsightApp.Current.NotificationWindow.UpdateText("Adding Monitor Lines...");
                        var newMonitorLines = new List<MonitorLine>();
                        foreach (var detector in detect3Dproject.GasProject.LineGasDetectors)
                        {
                            // Each open-path detector becomes a monitor line between its two end
                            // points.
                            newMonitorLines.Add(new MonitorLine(detector.Point1.X, detector.Point1.Y, detector.Point1.Z, detector.Point2.X, detector.Point2.Y, detector.Point2.Z, detector.Name));
                        }
                        MonitorLines.AddRange(newMonitorLines);
                        Monitor.UpdateActiveWindows(newMonitorLines.ToList<Monitor>(), true);
                        Monitor.AddToDb(newMonitorLines);
                        newMonitorLines.ForEach(m => m.Visible = true);
                        newMonitorLines.ForEach(m => m.LabelVisible = true);
                    }
                }
            }
            else
            {
                InsightApp.Current.NotificationWindow.HideWindowNow();
                Insight.UserInterface.ExceptionWindow ew = new Insight.UserInterface.ExceptionWindow(error, false, "Project loading failed");
                ew.ShowDialog();
                error = null;
            }
            // Called on both the success and the failure branch.
            FinalizeWorkCompleted();
        }
        #endregion
    }
}
