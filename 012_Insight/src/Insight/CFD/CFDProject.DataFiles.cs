/*
 * Keeps a CFD project in step with its external data files, which are zip archives, and with its
 * SQLite monitor database. Refresh, clean and copy each filter the caller's list, open the shared
 * notification window and hand the work to a worker. When started on the UI thread that worker
 * runs on a BackgroundWorker, and a completion handler counts the results and closes the window.
 * Cancellation is read from the notification window's CancelFlag after each file. The monitor
 * database helpers find the ".ifx.db" entry inside an archive, give it a new prefixed random name,
 * and build SQLite connection strings to a local copy, extracting that copy first when it is
 * missing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.ComponentModel;
using System.Windows;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Entity = devDept.Eyeshot.Entities.Entity;

using Ookii.Dialogs.Wpf;

using Insight.Common;
using Insight.CFD.PostProcessing;
using Insight.Risk;
using Insight.Risk.PostProcessing;

using Newtonsoft.Json.Linq;
using DataFileList = System.Collections.Generic.List<Insight.CFD.DataFile>;
using System.Data.SQLite;

namespace Insight.CFD
{
    #region Main Class - CFDProject
    public abstract partial class CFDProject: Project, IDeserializationCallback
    {
        /// <summary>
        /// Runs after binary deserialization and recreates any collection or object that an older
        /// saved file lacked, so later code can enumerate them without null checks. new
        /// Version(AppVersionWhenSaved) throws if the saved string is null or not a version.
        /// Version compares field by field, so "1.9" gives 1.9 &lt;= 1.10 and the per-simulation
        /// monitor region dictionaries are replaced with empty ones, while "1.11" leaves them
        /// untouched.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (MonitorLines == null) MonitorLines = new ObservableCollection<MonitorLine>();
            if (HVAC == null) HVAC = new ObservableCollection<Inflow>();
            if (MonitorLines == null) MonitorLines = new ObservableCollection<MonitorLine>();
            if (MonitorRegions == null) MonitorRegions = new ObservableCollection<MonitorRegion>();
            if (MonitorSurfaces == null) MonitorSurfaces = new ObservableCollection<MonitorSurface>();
            if (CustomGasClouds == null) CustomGasClouds = new ObservableCollection<CustomGasCloud>();
            if (PorousRegions == null) PorousRegions = new ObservableCollection<PorousRegion>();
            if (HotSurfaces == null) HotSurfaces = new ObservableCollection<HotSurface>();
            if (RiskContours == null) RiskContours = new ObservableCollection<RiskContour>();
            if (RiskIsosurfaces == null) RiskIsosurfaces = new ObservableCollection<RiskIsosurface>();
            if (RiskAnalyses == null) RiskAnalyses = new ObservableCollection<RiskAnalysis>();
            if (WindRose == null) WindRose = new WindRose();
            if (Legend == null) Legend = new CFDLegend();
            if (FireSimulations == null) FireSimulations = new ObservableCollection<FireSimulation>();
            if (DataFiles == null) DataFiles = new ObservableCollection<DataFile>();
            var version = new Version(AppVersionWhenSaved);
            var prevVersion = new Version(1, 10);
            // Fluid properties are recalculated for every fluid on each load, whatever the saved
            // version.
            FluidDatabase.Fluids.ToList().ForEach(f => { f.CalcProperties(); });
            if (version != null && version <= prevVersion)
            {
                AllSimulations.Where(w => w.MonitorRegionDataDict != null).ToList().ForEach(w =>
                {
                    w.MonitorRegionDataDict = new Dictionary<MonitorRegion, MonitorRegionData>();
                });
            }
        }
        /// <summary>
        /// Prepares the project to run as a solver file. The scheduler gets the queue and
        /// auto-continue, minus any completed simulation whose DataLocation is this file's name.
        /// For example, with schedule {A,B,C} and A completed into "run1.zip", opening
        /// ".../run1.zip" leaves {B,C}. DataFiles is then emptied, and scheduled simulations whose
        /// data lives in some other file are reset.
        /// </summary>
        internal void HandleSolverProject(List<Guid> schedule, string path)
        {
            IsSolverFile = true;
            Scheduler.queuedSimulationIDs = schedule;
            Scheduler.autoContinue = true;
            Scheduler.queuedSimulationIDs = Scheduler.queuedSimulationIDs.Except(AllCompletedSimulations.Where(w => w.DataLocation == Path.GetFileName(path)).Select(w => w.ID)).ToList();
            DataFiles = new ObservableCollection<DataFile>();
            // GetSimulationsFromIDs can yield nulls for unknown IDs, so those are skipped.
            foreach (var sim in GetSimulationsFromIDs(schedule).Where(w => w != null))
            {
                if (!string.IsNullOrEmpty(sim.DataLocation) && sim.DataLocation != Path.GetFileName(path))
                {
                    sim.Reset(true); // no use in keeping these references, since they don't have all the info
                } 
            }
        }
        internal void RefreshDataFiles()
        {
            RefreshDataFiles(DataFiles.ToList());
        }
        /// <summary>
        /// Only files that exist and are out of date are considered, and an empty result does
        /// nothing. If every candidate is locked, the user is told and nothing runs. If only some
        /// are locked, the user must answer Yes, and the locked ones are then dropped. The method
        /// returns as soon as the worker starts.
        /// </summary>
        internal void RefreshDataFiles(DataFileList files)
        {
            var valid = files.Where(f => f.Exists && !f.IsUpToDate).ToList();
            if (valid.Count > 0)
            {
                var numLocks = valid.Count(f => f.IsLocked);
                if (numLocks == valid.Count)
                {
                    InsightApp.IssueInfo("All data files are currently in use on this machine, and cannot be updated.", "Data Update");
                    return;
                }
                else if (numLocks > 0)
                {
                    if (InsightApp.IssueYesNoQuestion("Some data files are currently in use on this machine, and cannot be updated.\n\nContinue anyway?", "Data Update") != MessageBoxResult.Yes) return;
                    valid = valid.Where(f => !f.IsLocked).ToList();
                }
                InsightApp.Current.NewNotificationWindow("Data Files", "Refreshing Data...", null, true, false);
                InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += DataFileWorker_DoWork;
                worker.RunWorkerCompleted += DataFileWorker_RunWorkerCompleted;
                worker.RunWorkerAsync(valid);
            }
        }

        /// <summary>
        /// Worker body that refreshes each file in turn. Progress is 100*(i+1)/count, so 4 files
        /// report 25, 50, 75 and 100 with labels "1/4" to "4/4". A file is added to completedFiles
        /// before the cancel check, so the file being processed when Cancel is pressed still counts
        /// as completed.
        /// </summary>
        private void DataFileWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<DataFile> valid = e.Argument as List<DataFile>;double increment = 1.0 / valid.Count;
            var completedFiles = new List<DataFile>();
            for(int i = 0; i < valid.Count; i++)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Updating from " + valid[i].FileName);
                InsightApp.Current.NotificationWindow.SetProgressBar(100 * (i + 1) * increment, (i + 1).ToString() + "/" + valid.Count.ToString());
                valid[i].Refresh(true);
                // Raised after each file so the simulation lists pick up what that refresh brought
                // in.
                NotifyPropertyChanged("VentilationSimulations");
                NotifyPropertyChanged("InflowSimulations");
                NotifyPropertyChanged("FireSimulations");
                completedFiles.Add(valid[i]);
                if (InsightApp.Current.NotificationWindow.CancelFlag) break;
            }
            if (!InsightApp.Current.NotificationWindow.CancelFlag)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Updating monitor status...");
                InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
            }
            // Monitor status is evaluated even after a cancel; the text and progress updates are
            // skipped only to keep the window from changing once cancelled.
            PostProcessing.Monitor.EvaluateAllStatus();
            if(completedFiles.Count > 0)
            {
                // Each out-of-date risk analysis is woken if asleep, merged with every file in the
                // list the worker was given, then put back to sleep. A full garbage collection
                // runs before the next analysis.
                foreach (var r in RiskAnalyses.Where(r => !r.IsUpToDate).ToList())
                {
                    if (!InsightApp.Current.NotificationWindow.CancelFlag)
                    {
                        InsightApp.Current.NotificationWindow.UpdateText("Updating " + r.Name + "...");
                        InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                    }
                    if(!r.IsAwake)
                    {
                        r.Wake(r.AllSimulationIDs.Count, true, false);
                    }
                    for (int i = 0; i < valid.Count; i++)
                    {
                        if (!InsightApp.Current.NotificationWindow.CancelFlag)
                        {
                            InsightApp.Current.NotificationWindow.UpdateText("Updating " + r.Name + " from " + valid[i].FileName);
                            InsightApp.Current.NotificationWindow.SetProgressBar(100 * (i + 1) * increment, (i + 1).ToString() + "/" + valid.Count.ToString());
                        }
                        r.MergeData(valid[i]);
                    }
                    if (!InsightApp.Current.NotificationWindow.CancelFlag)
                    {
                        InsightApp.Current.NotificationWindow.UpdateText("Finalizing " + r.Name + "...");
                        InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                    }
                    r.Sleep();
                    GC.Collect();
                }
            }
            // Only the processed files are saved, and the same list becomes the result read by the
            // completion handler.
            completedFiles.ForEach(f => f.Save());
            e.Result = completedFiles;
        }

        /// <summary>
        /// Raises change notifications for the derived simulation and data-file properties. It then
        /// counts how many returned files are now up to date. On cancel, on a missing result or
        /// with zero updated, the window closes at once. Otherwise it shows a summary such as "Data
        /// updated from 1 file" or "... from 3 files".
        /// </summary>
        private void DataFileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            NotifyPropertyChanged("AllSimulations");
            NotifyPropertyChanged("AllCompletedSimulations");
            NotifyPropertyChanged("VentilationSimulations");
            NotifyPropertyChanged("InflowSimulations");
            NotifyPropertyChanged("DataFilesUpToDate");
            NotifyPropertyChanged("DataFilesAllExist");
            var completed = e.Result as List<DataFile>;
            var updated = completed != null ? completed.Count(f => f.IsUpToDate) : 0;
            if (InsightApp.Current.NotificationWindow.CancelFlag || e.Cancelled || completed == null || updated == 0) InsightApp.Current.NotificationWindow.HideWindowNow();
            else InsightApp.Current.NotificationWindow.HideWindow("Data updated from " + updated.ToString() + (updated > 1 ? " files" : " file"), true);
        }

        internal void CleanDataFiles()
        {
            CleanDataFiles(DataFiles.ToList());
        }
        /// <summary>
        /// Cleaning is only attempted on files that exist and are already up to date. An empty
        /// selection does nothing.
        /// </summary>
        internal void CleanDataFiles(DataFileList files)
        {
            var valid = files.Where(f => f.Exists && f.IsUpToDate).ToList();
            if (valid.Count > 0)
            {
                InsightApp.Current.NewNotificationWindow("Data Files", "Cleaning Data...", null, true, true);
                InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += DataFileCleaner_DoWork;
                worker.RunWorkerCompleted += DataFileCleaner_RunWorkerCompleted;
                worker.RunWorkerAsync(valid);
            }
        }
        /// <summary>
        /// Calls CleanSync on each file and checks for cancel after each one. The whole input list
        /// is returned even if the loop stopped early.
        /// </summary>
        private void DataFileCleaner_DoWork(object sender, DoWorkEventArgs e)
        {
            List<DataFile> valid = e.Argument as List<DataFile>;
            double increment = 1.0 / valid.Count;
            for (int i = 0; i < valid.Count; i++)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Cleaning " + valid[i].FileName);
                InsightApp.Current.NotificationWindow.SetProgressBar(100 * (i + 1) * increment, (i + 1).ToString() + "/" + valid.Count.ToString());
                valid[i].CleanSync();
                if (InsightApp.Current.NotificationWindow.CancelFlag) break;
            }
            e.Result = valid;
        }
        /// <summary>
        /// Success is judged by how many returned files are still up to date; zero, a cancel or a
        /// missing result closes the window without a message.
        /// </summary>
        private void DataFileCleaner_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var completed = e.Result as List<DataFile>;
            var cleaned = completed != null ? completed.Count(f => f.IsUpToDate) : 0;
            if (InsightApp.Current.NotificationWindow.CancelFlag || e.Cancelled || completed == null || cleaned == 0) InsightApp.Current.NotificationWindow.HideWindowNow();
            else InsightApp.Current.NotificationWindow.HideWindow("Data cleaned successfully.", true);
        }

        internal void CopyProjectDataToDataFiles()
        {
            CopyProjectDataToDataFiles(DataFiles.ToList());
        }
        /// <summary>
        /// Works on every existing file, up to date or not. silent skips creating the notification
        /// window. On the UI thread the copy runs on a BackgroundWorker. From any other thread both
        /// handlers are called directly, so the caller blocks until the copy ends, and the
        /// completion handler always receives the input list.
        /// </summary>
        internal void CopyProjectDataToDataFiles(DataFileList files, bool silent = false)
        {
            var valid = files.Where(f => f.Exists).ToList();
            if (valid.Count > 0)
            {
                if(!silent)
                {
                    InsightApp.Current.NewNotificationWindow("Data Files", "Copying Project Data...", null, true, true);
                    InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                }
                var args = new object[] { valid, silent };
                if (InsightApp.ThisIsUIThread())
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += DataFileCopyProjectData_DoWork;
                    worker.RunWorkerCompleted += DataFileCopyProjectData_RunWorkerCompleted;
                    worker.RunWorkerAsync(args);
                }
                else
                {
                    DataFileCopyProjectData_DoWork(null, new DoWorkEventArgs(args));
                    DataFileCopyProjectData_RunWorkerCompleted(null, new RunWorkerCompletedEventArgs(valid, null, false));
                }
            }
        }
        /// <summary>
        /// Arguments arrive as [List&lt;DataFile&gt;, bool silent].
        /// </summary>
        private void DataFileCopyProjectData_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] argSet = e.Argument as object[];
            List<DataFile> valid = argSet[0] as List<DataFile>;
            bool silent = (bool)argSet[1];
            double increment = 1.0 / valid.Count;

            // Unsaved changes are saved first. A non-null return from SerializeToFile means the
            // save failed; it becomes the result, is not a list, and so makes the completion
            // handler close the window without a success message.
            if(ChangeSinceSaved)
            {
                if(!silent)
                {
                    InsightApp.Current.NotificationWindow.UpdateText("Saving project");
                    InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                }
                e.Result = SerializeToFile(true); // projectpath will be set if this project was never saved
                if (e.Result != null) return; // return if save failed
            }
            if(!silent)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Preparing Data...");
                InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
            }
            // For each out-of-date risk analysis, the octree IDs, included IDs and node count are
            // stashed and blanked while the project is written into the archives. They are put
            // back after the loop even when copying throws, because the exception is caught, held
            // in exOut and rethrown only after the restore.
            var octreeStore = new Dictionary<RiskAnalysis, (List<Guid>, List<Guid>, int)>();
            foreach (var r in RiskAnalyses.Where(r => !r.IsUpToDate))
            {
                octreeStore.Add(r, (r.OctreeSimulationIDs, r.IncludedSimulationIDs, r.NumNodes));
                r.OctreeSimulationIDs = new List<Guid>(); // write out octrees properly
                r.IncludedSimulationIDs = new List<Guid>();
                r.NumNodes = 0;
            }
            var monitorFileName = GetMonitorDbPath();

            // IsSolverFile stays true while the project is written into each archive and is set
            // back to false afterwards, on success or failure.
            IsSolverFile = true;
            Exception exOut = null;
            try
            {
                for (int i = 0; i < valid.Count; i++)
                {
                    if (!silent)
                    {
                        InsightApp.Current.NotificationWindow.UpdateText("Copying project data to " + valid[i].FileName);
                        InsightApp.Current.NotificationWindow.SetProgressBar(100 * (i + 1) * increment, (i + 1).ToString() + "/" + valid.Count.ToString());
                    }
                    // Read before the archive is touched; only when the project was up to date
                    // does the file get its LastRefresh stamped with the current UTC time.
                    var upToDate = IsUpToDate;
                    // In each archive, old ".ifx.db" entries are removed, the local monitor
                    // database is added and given a fresh name based on ProjectTitle, and the
                    // scheduler entry is dropped.
                    using (ZipArchive archive = ZipFile.Open(valid[i].Path, ZipArchiveMode.Update))
                    {
                        // delete existing database 
                        var entries = archive.Entries.Where(z => z.Name.EndsWith(".ifx.db")).ToList();
                        if (entries.Count > 0) Utilities.RemoveEntries(archive, entries);

                        // add new database and rename it to be project-specific
                        // I write it out without compression since that's generally faster with small dbs/data that has high entropy
                        Utilities.AddFileToArchive(archive, monitorFileName, CompressionLevel.NoCompression);
                        Utilities.RenameEntry(archive, "", Path.GetFileName(monitorFileName), GetNewMonitorDbName(ProjectTitle));

                        // re-write meta-data
                        var exOuter = Utilities.WriteData(archive, "", MetaDataName + ".tmp", this, CompressionLevel.NoCompression);
                        if (exOuter != null) throw exOuter;
                        Utilities.RenameEntry(archive, "", MetaDataName + ".tmp", MetaDataName);

                        Utilities.RemoveEntry(archive, "", SchedulerName);
                    }
                    if (upToDate) valid[i].LastRefresh = DateTime.UtcNow;
                    valid[i].NotifyChanged("Size"); // Ideally would notify change of (CompressedBytes + LocalBytes), but easier this way.
                    // Cancel is checked only after a file's archive is fully rewritten and closed.
                    if (InsightApp.Current.NotificationWindow.CancelFlag) break;
                }
            }
            catch(Exception exd)
            {
                exOut = exd;
            }
            foreach(var kvp in octreeStore)
            {
                kvp.Key.OctreeSimulationIDs = kvp.Value.Item1;
                kvp.Key.IncludedSimulationIDs = kvp.Value.Item2;
                kvp.Key.NumNodes = kvp.Value.Item3;
            }
            IsSolverFile = false;
            if (exOut != null)
            {
                throw exOut;
            }
            e.Result = valid;
        }

        /// <summary>
        /// Closes the window without a message on cancel, on a non-list result such as a failed
        /// save, or on an empty list.
        /// </summary>
        private void DataFileCopyProjectData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var completed = e.Result as List<DataFile>;
            if (InsightApp.Current.NotificationWindow.CancelFlag || e.Cancelled || completed == null || completed.Count == 0) InsightApp.Current.NotificationWindow.HideWindowNow();
            else InsightApp.Current.NotificationWindow.HideWindow("Data copied successfully.", true);
        }

        #region Monitor point database
        /// <summary>
        /// Returns the first archive entry ending in ".ifx.db". Failing that, it rebuilds a name
        /// from a ".ifx.db.part" entry by cutting that suffix plus the three characters before it.
        /// For example, "X_monitors_abcde001.ifx.db.part" gives "X_monitors_abcde.ifx.db". If
        /// neither kind of entry exists, the result is null.
        /// </summary>
        internal static string GetMonitorDbName(string path)
        {
            var dbEntry = Utilities.GetAllEntryNames(path).FirstOrDefault(e => e.EndsWith(".ifx.db"));
            if(string.IsNullOrEmpty(dbEntry))
            {
                dbEntry = Utilities.GetAllEntryNames(path).FirstOrDefault(e => e.EndsWith(".ifx.db.part")); // if not saved properly, this goes wrong
                if(!string.IsNullOrEmpty(dbEntry))
                {
                    int trimIndex = dbEntry.IndexOf(".ifx.db.part");
                    dbEntry = dbEntry.Substring(0, trimIndex - 3) + ".ifx.db";
                }
            }
            return dbEntry; // can be null, use FileContainsMonitorDb() to check
        }
        internal static bool FileContainsMonitorDb(string path)
        {
            return !string.IsNullOrEmpty(GetMonitorDbName(path));
        }
        /// <summary>
        /// Renames the database and every entry whose name contains the old name's stem, using
        /// substring replacement. With old "A_monitors_1a2b3.ifx.db" and new stem
        /// "B_monitors_9f8e7", the entry "A_monitors_1a2b3.ifx.db.part" becomes
        /// "B_monitors_9f8e7.ifx.db.part". If there is no database entry, nothing changes.
        /// </summary>
        internal static void RenameMonitorDb(string path, string prefix) // must rename all FKs...
        {                                                                // this is safer than issuing a vacuum
            var oldName = GetMonitorDbName(path);
            if (!string.IsNullOrEmpty(oldName))
            {
                var newName = GetNewMonitorDbName(prefix);
            
                oldName = oldName.Replace(".ifx.db", "");
                newName = newName.Replace(".ifx.db", "");
            
                var needRename = Utilities.GetAllEntryNames(path).Where(e => e.Contains(oldName)).ToList();
                var renameTo = needRename.Select(f => f.Replace(oldName, newName)).ToList();
                for (int i = 0; i < needRename.Count; i++)
                {
                    Utilities.RenameEntry(path, "", needRename[i], renameTo[i]);
                }
            }
        }
        /// <summary>
        /// Builds the name from the prefix, "_monitors_", the first five hex characters of a new
        /// GUID, and ".ifx.db", e.g. "Site_monitors_3f2a9.ifx.db". Each call gives a different
        /// name.
        /// </summary>
        internal static string GetNewMonitorDbName(string prefix)
        {
            return prefix + "_monitors_" + Guid.NewGuid().ToString().Substring(0, 5) + ".ifx.db";
        }
        internal string GetMonitorDbName()
        {
            // Chosen when the project file is not on disk but a temporary database path has been
            // set.
            if(!ProjectFileExists && !string.IsNullOrEmpty(tempDbPath))
            {
                // We need to handle this because accessing "GetMonitorDbPath()" in this circumstance will break since the tempDbPath hasn't been renamed yet,
                // and this method tries to check if it exists, then extract it from a zip archive - not what we want here.
                // So we handle this case specially here.
                return Path.GetFileName(tempDbPath);
            }
            return GetMonitorDbName(ProjectPath);
        }
        internal bool ProjectFileContainsMonitorDb()
        {
            return FileContainsMonitorDb(ProjectPath);
        }
        /// <summary>
        /// Joins the local folder with the database name. If either one is empty, it falls back to
        /// tempDbPath, or to an empty string when that is unset.
        /// </summary>
        internal string GetMonitorDbPath()
        {
            var folder = GetLocalDbFolder();
            var file = GetMonitorDbName();
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(file))
            {
                if (string.IsNullOrEmpty(tempDbPath)) return "";
                return tempDbPath;
            }
            return Path.Combine(folder, file);
        }
        /// <summary>
        /// The project's own folder is used only when a debugger is attached and the project file
        /// exists; in every other case the application directory is used.
        /// </summary>
        internal string GetLocalDbFolder()
        {
            // on the off chance the project hasn't been saved and the InsightApp isn't connected (DirPath is null), use AppDirectory
            if (!Debugger.IsAttached || !ProjectFileExists) return InsightAppSetup.AppDirectory;
            return Path.GetDirectoryName(ProjectPath);
        }
        /// <summary>
        /// Marks the local database as changed; nothing here ever clears the flag.
        /// </summary>
        internal void RecordLocalDbWriteOperation()
        {
            localDbDifferent = true;
        }
        #region Connection Methods
        /// <summary>
        /// With checkExists set, a missing local copy is extracted first and the path is looked up
        /// again. Foreign keys are switched on in the connection string, so deletes and updates
        /// obey the schema's key constraints.
        /// </summary>
        private string GetMonitorDbConnectionString(bool checkExists = true)
        {
            var localPath = GetMonitorDbPath();
            if (checkExists && !File.Exists(localPath))
            {
                ExtractMonitorDb();
            }
            return "URI=file:" + GetMonitorDbPath() + ";foreign keys=true;";
        }
        /// <summary>
        /// Requesting a write connection sets the changed flag. The connection is returned
        /// unopened, and the caller must open and dispose it.
        /// </summary>
        internal System.Data.SQLite.SQLiteConnection GetMonitorDbConnection(bool writeOperation)
        {
            if (writeOperation && !localDbDifferent) RecordLocalDbWriteOperation();
            return new SQLiteConnection(GetMonitorDbConnectionString(true));
        }
        #endregion
        #endregion

        #region Delete/Create Monitor Db Faster
        // These methods can be used to speed up some operations.
        // Deleting existing simulations deletes them all in one transaction, which is much faster than repeatedly writing out to both the solver and analyzer, which use separate db files.
        // Adding new simulations by copying and clearing an existing database is faster because it's much quicker than going through one at a time to create simulation peripherals (e.g. tables)
        internal void CopyMonitorDbWithoutData(string path)
        {
            // Makes sure a local copy exists, extracting it if needed, then copies it to path. The
            // two-argument File.Copy throws if path already exists. The copy keeps its schema, but
            // all rows are deleted from the four monitor data tables.
            var monitorDbPath = GetMonitorDbPath();
            if (!File.Exists(monitorDbPath))
            {
                ExtractMonitorDb();
            }
            if (File.Exists(monitorDbPath))
            {
                File.Copy(monitorDbPath, path);

                // clear all the data
                using (var connection = new SQLiteConnection("URI=file:" + path + ";foreign keys=true;"))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.CommandText = "DELETE FROM MonitorPointData;";
                        command.ExecuteNonQuery();

                        command.CommandText = "DELETE FROM MonitorLineData;";
                        command.ExecuteNonQuery();

                        command.CommandText = "DELETE FROM MonitorRegionData;";
                        command.ExecuteNonQuery();

                        command.CommandText = "DELETE FROM MonitorSurfaceData;";
                        command.ExecuteNonQuery();

                        // VACUUM rebuilds the file so the pages freed by the deletes are released
                        // and the copy shrinks.
                        command.CommandText = "VACUUM;";
                        command.ExecuteNonQuery();
                    }
                }
            }
            else if(!File.Exists(path))
            {
                // With no source database at all, an empty file is left at path, unless a file is
                // already there.
                File.Create(path).Close();
            }
        }
        #endregion
        /// <summary>
        /// This means the database is empty, i.e. no simulation to date has produced, basic monitor data.
        /// </summary>
        internal bool MonitorDbIsBlank()
        {
            // Opens the project archive read-only and looks up the monitor database entry. The
            // result is true only when that entry exists and has zero length; a missing entry
            // gives false.
            using (ZipArchive archive = ZipFile.Open(ProjectPath, ZipArchiveMode.Read))
            {
                var entry = Utilities.GetArchiveEntry(archive, "", GetMonitorDbName(), CompressionLevel.Fastest, false);
                return entry != null && entry.Length == 0;
            }
        }
    }
    #endregion
}
