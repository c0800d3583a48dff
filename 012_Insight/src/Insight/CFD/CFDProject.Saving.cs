/*
 * Saves the CFD project into its zip archive and splits pending simulations across distributed
 * solver files. When the scheduler is running, Serialize stores its arguments, stops the
 * simulations and calls itself again from the QueueStopped handler, and a one-shot
 * SerializationComplete handler restarts them. SerializeToFile writes stale octree data, risk
 * analyses, the cleaned monitor db and then the metadata entry, all under one archive lock.
 * Serialize_WorkCompleted then swaps a temp file into place when one was used, and reports.
 * CreateSolverFiles hands a BackgroundWorker the simulations, which it balances by dependency
 * group and writes as .ifxs copies, each with its queue stored in a scheduler entry.
 */
using Insight.Common;
using Insight.Risk;
using Insight.ViewModels;
using Insight.CFD.UserInterface;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Dialogs = Ookii.Dialogs.Wpf;


namespace Insight.CFD
{
    public abstract partial class CFDProject : Project, IDeserializationCallback
    {
        #region Methods
        /// <summary>
        /// Maps each guid through GetSimulationFromID without filtering, so the list has the same
        /// length as the input and keeps whatever that call returns for unknown ids. A null input
        /// gives null, not an empty list.
        /// </summary>
        internal List<CFDSimulationWrapper> GetSimulationsFromIDs(IEnumerable<Guid> ids)
        {
            if (ids != null)
            {
                return ids.Select(id => { return GetSimulationFromID(id); }).ToList();
            }

            return null;
        }

        /// <summary>
        /// Unlike the Guid overload, null results are dropped, so the list can be shorter than the
        /// input. A null input still gives null.
        /// </summary>
        internal List<CFDSimulationWrapper> GetSimulationsFromIDs(IEnumerable<string> ids)
        {
            if (ids != null)
            {
                return ids.Select(id => { return GetSimulationFromID(id); }).Where(w => w != null).ToList();
            }

            return null;
        }

        /// <summary>
        /// Only the fire, inflow and ventilation lists are searched, so a simulation counts only if
        /// it sits in one of these three.
        /// </summary>
        internal bool SimulationInProject(Guid id)
        {
            return FireSimulations.Any(w => w.ID == id) || InflowSimulations.Any(w => w.ID == id) || VentilationSimulations.Any(w => w.ID == id);
        }

        #endregion

        #region Saving and Loading

        /// <summary>
        /// Serializes a project.
        /// </summary>
        /// <param name="path">The path to be used.</param>
        /// <param name="asLocked">Specifies whether the serialized project should
        /// be locked at the time of serialization.</param>
        /// <param name="options">The save options specified by the caller.</param>
        internal override void Serialize(string path, bool asLocked = false, SaveOptions options = null, bool useTempFile = true)
        {
            // While the scheduler runs, saving is deferred. The arguments go into fields, the
            // simulations are stopped, and Manager_QueueStopped_Serialize re-enters this method
            // once the queue has stopped.
            if (Scheduler.InProgress)
            {
                if (Scheduler.InProgress)
                {
                    InsightApp.Current.NewNotificationWindow("Saving Project", "Stopping Simulations...");

                    serializePath = path;
                    serializeOptions = options;
                    // Simulations are restarted after the save unless the caller asked for a
                    // project reset. A null options counts as no reset.
                    serializeRestart = (options == null || !options.ResetProject);

                    this.StopSimulations();
                    // The handler removes itself when it runs, so each deferred save re-enters
                    // Serialize once.
                    Scheduler.QueueStopped += Manager_QueueStopped_Serialize;
                }
            }
            else
            {
                // serializeRestart is set only on the deferred path and cleared after each save,
                // so a direct save while idle attaches no restart handler.
                if (serializeRestart)
                {
                    SerializationComplete += SerializationComplete_restart;
                }

                // The temp-file flag passed to the base class is true when ProjectPath is not
                // already a zip archive. The useTempFile parameter is not what gets passed.
                base.Serialize(path, asLocked, options, !Utilities.IsZipFile(ProjectPath));

                serializeRestart = false;
            }
        }

        /// <summary>
        /// Serializes this project to a file.
        /// </summary>
        /// <param name="path">The path of the output file. The containing directory must exist.</param>
        /// <param name="compression">If true, the file is compressed.</param>
        /// <returns></returns>
        protected override Exception SerializeToFile(string path, bool compression = true)
        {
            Exception exception = null;
            try
            {
                // The running executable's short version is stamped on the project before it is
                // written, so it ends up in the saved metadata.
                AppVersionWhenSaved = Assembly.GetEntryAssembly().GetName().Version.ToShortString();

                // Built once here and used below for the metadata entry.
                BinaryFormatter bf = GetBinaryFormatter();

                // Thread synchronization is implemented around the ZipArchive because multiple simulations may share the same archive.
                // Attempts to write simultaneously can lead to exceptions. 
                lock (Utilities.ArchiveLock)
                {
                    // Simulations are grouped by archive path. An empty key means their data lives
                    // in the project file being written, so path is opened instead.
                    foreach (var simArchive in AllSimulations.GroupBy(w => w.ArchivePath).ToList())
                    {
                        string zipPath = String.IsNullOrEmpty(simArchive.Key) ? path : simArchive.Key;

                        // Write simulation data, but only if out of date.
                        if (simArchive.Any(w => !w.ArchiveDataCurrent))
                        {
                            // An archive is opened only when its group has at least one simulation
                            // with stale data, and only those simulations are written.
                            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Update))
                            {
                                simArchive.Where(w => !w.ArchiveDataCurrent).ToList().ForEach(w => w.ArchiveOctreeData(zip, zipPath));
                            }
                        }
                    }

                    // Data files that exist and are up to date get a fresh refresh stamp at save
                    // time.
                    DataFiles.Where(d => d.Exists && d.IsUpToDate).ForEach(d => d.LastRefresh = DateTime.UtcNow);

                    if (RiskAnalyses != null && RiskAnalyses.Count > 0)
                    {
                        using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
                        {
                            RiskAnalyses.ForEach(r => r.Archive(zip));
                        }
                    }

                    // Record state of monitor database. If it hasn't changed since the last save,
                    // it doesn't need to be copied into the project and saved to disk again.
                    CleanMonitorDb();

                    // Copy the database file into the project, excluding old values
                    CopyLocalDbToProjectFile(false);
                    // Set after the db copy whatever CopyLocalDbToProjectFile returned, since its
                    // return value is not checked here.
                    SavedMonitorDbVersion = 1;

                    // LastSaved is set before the metadata is written, so the saved project
                    // carries this time.
                    LastSaved = DateTime.UtcNow;
                    using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
                    {
                        // The metadata goes under a .tmp name and is renamed only when WriteData
                        // returns no error, so a failed write throws before the rename and leaves
                        // the previous metadata entry. Fewer than 10 simulations use Fastest
                        // compression, and 10 or more are stored uncompressed.
                        Exception archivalException = Utilities.WriteData(zip, "", MetaDataName + ".tmp", this, ((AllSimulations.Count < 10) ? (CompressionLevel.Fastest) : (CompressionLevel.NoCompression)), bf);
                        if (archivalException != null)
                            throw archivalException;
                        Utilities.RenameEntry(zip, "", MetaDataName + ".tmp", MetaDataName);
                    }

                    CleanArchive(path);
                }
               
            }
            catch (Exception e)
            {
                // Any failure is both shown to the user below and returned, so callers see the
                // same exception.
                exception = e;
            }

            if (exception != null)
            {
                InsightApp.IssueError(exception, "Project Save");
            }
            
            return exception;
        }

        protected override void Serialize_WorkCompleted()
        {
            // error is the outcome of the background save. When savePath differs from
            // saveTempPath, the data went to a temp file that must now replace the target.
            bool saved = error == null;
            if (!saved)
                InsightApp.Current.NotificationWindow.HideWindowNow();
            else if(savePath != saveTempPath)
            {
                try
                {
                    // File.Replace swaps the temp file into savePath with no backup. Any exception
                    // from here on turns the save into a failure.
                    File.Replace(saveTempPath, savePath, null);
                    try
                    {
                        // A leftover temp file is truncated and then deleted, and errors here are
                        // ignored because the save itself has already succeeded.
                        if(File.Exists(saveTempPath))
                        {
                            File.Create(saveTempPath).Close();
                            File.Delete(saveTempPath);
                        }
                    }
                    catch
                    {
                        // Swallow file close exception.
                    }

                    // savePath is set to empty after save. Revert issue.
                    if (Current.ProjectPath != null)
                    {
                        Application.Current.MainWindow.Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " : " + Path.GetFileName(Current.ProjectPath);
                    }

                    InsightApp.Current.NotificationWindow.HideWindow("Project saved successfully.");
                }
                catch (Exception e)
                {
                    saved = false;
                    InsightApp.Current.NotificationWindow.HideWindowNow();
                    InsightApp.IssueError(e, "Save Project Error");
                }
            }
            else
            {
                // savePath is set to empty after save. Revert issue.
                if (Current.ProjectPath != null)
                {
                    Application.Current.MainWindow.Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " : " + Path.GetFileName(Current.ProjectPath);
                }

                // When saving in place, an archive error on any simulation stored in this file
                // shows a warning instead of the success message.
                if (AllSimulations.Where(w => w.ArchivePath == savePath).Any(w => w.ArchiveException != null))
                {
                    InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();
                    InsightApp.IssueWarning("Some simulation data was not archived.\n\nConsider saving the file again to a different location.", "Archive Warning");
                }
                else
                {
                    InsightApp.Current.NotificationWindow.HideWindow("Project saved successfully.");
                }
            }

            // These steps run on both success and failure, so IsSaving is cleared and
            // OnSerializationComplete is called either way. ChangeSinceSaved is cleared only on
            // success.
            IsSaving = false;
            RecordData("SAVE");
            if (saved)
                ChangeSinceSaved = false;
            OnSerializationComplete(null);
            AppViewModel.CurrentBase.FireProjectSaved(null,null);
        }

        /// <summary>
        /// Detaches itself after restarting, so one restart follows one completed save.
        /// </summary>
        private void SerializationComplete_restart(object sender, EventArgs e)
        {
            StartSimulations();
            SerializationComplete -= SerializationComplete_restart;
        }

        private void Manager_QueueStopped_Serialize(object sender, EventArgs e)
        {
            // Unsubscribes before re-entering Serialize, so the stop event cannot start a second
            // save. The stored path and options are then used.
            Scheduler.QueueStopped -= Manager_QueueStopped_Serialize;
            Serialize(serializePath, false, serializeOptions, true);
        }

        #endregion

        #region Analytics

        /// <summary>
        /// Entries alternate label and value, so each label is followed by its count as a string.
        /// </summary>
        internal override void AddToRecordingData(List<string> data)
        {
            data.Add("NWIND");
            data.Add(VentilationSimulations.Count.ToString());

            data.Add("NDISPERSION");
            data.Add(InflowSimulations.Count.ToString());

            data.Add("NFIRE");
            data.Add(FireSimulations.Count.ToString());

            data.Add("NCRASHED");
            // Only wrappers that have a loaded Simulation are checked for the Crashed flag.
            data.Add(AllSimulations.Count(s => s.Simulation != null && s.Simulation.Status.HasFlag(SimulationStatus.Crashed)).ToString());

            data.Add("NINTERNAL");
            // Counts only ventilation entries whose type is VentilationSimulation.
            data.Add(VentilationSimulations.Count(w => w is VentilationSimulation).ToString());

            data.Add("NINFLOWS");
            data.Add(AllInflows.Count.ToString());

            data.Add("NHVAC");
            data.Add(HVAC.Count.ToString());

            var ventilationSimulations = AllCompletedSimulations.Where(w => w is VentilationSimulation || w is WindSimulation).ToList();
            var dispersionSimulations = AllCompletedSimulations.Where(w => w is InflowSimulation).ToList();

            data.Add("AVRUNTIMEVENT");
            // Average run time in minutes over completed simulations. An empty set reports "0"
            // instead of calling Average, which throws on an empty sequence. RunTime is read
            // through .Value, so every completed simulation needs a run time.
            data.Add(ventilationSimulations.Count > 0 ? ventilationSimulations.Average(w => w.RunTime.Value.TotalMinutes).ToString() : "0");
            data.Add("AVRUNTIMEDISP");
            data.Add(dispersionSimulations.Count > 0 ? dispersionSimulations.Average(w => w.RunTime.Value.TotalMinutes).ToString() : "0");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A surrogate handles ObservableCollection&lt;object&gt; in every streaming context, and
        /// type resolution goes through SavedFileBinder.
        /// </summary>
        internal BinaryFormatter GetBinaryFormatter()
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            SurrogateSelector ss = new SurrogateSelector();
            ss.AddSurrogate(typeof(ObservableCollection<object>), new StreamingContext(StreamingContextStates.All), new ObservableCollectionSerializationSurrogate<object>());
            binaryFormatter.SurrogateSelector = ss;
            binaryFormatter.Binder = new SavedFileBinder();

            return binaryFormatter;
        }

        #endregion

        #region Solver File 

        /// <summary>
        /// The checks run in order: at least one incomplete simulation, no simulation in progress,
        /// then a saved project path. An unsaved project is saved first, and the window opens from
        /// the SerializationComplete handler.
        /// </summary>
        private void ShowSolverFilesOptions(object obj)
        {
            if(AllSimulations.Except(AllCompletedSimulations).Count() == 0)
            {
                InsightApp.IssueInfo("There are not enough incomplete simulations in the project to create distributed solver files.", caption: "Solver Files");
                return;
            }

            if(Scheduler.InProgress)
            {
                InsightApp.IssueInfo("Solver files cannot be created while there are simulations in progress.", caption: "Solver Files");
                return;
            }

            if (string.IsNullOrEmpty(ProjectPath))
            {
                if(InsightApp.IssueYesNoQuestion("The project must be saved before solver files can be created.\n\nSave now?", caption: "Solver Files") == MessageBoxResult.Yes)
                {
                    Current.SerializationComplete += ShowSolverFilesWindow;
                    SaveProject(null);
                }
                return;
            }

            var w = new DistributedSolverFilesWindow();
            w.Show();
        }

        private void ShowSolverFilesWindow(object sender, EventArgs e)
        {
            // Detaches itself so later saves don't open the window again.
            Current.SerializationComplete -= ShowSolverFilesWindow;
            var w = new DistributedSolverFilesWindow();
            w.Show();
        }

        internal void CreateSolverFiles(int numFiles, bool includeThis, bool createDataFiles)
        {
            CreateSolverFiles(AllSimulations.Except(AllCompletedSimulations).ToList(), numFiles, includeThis, createDataFiles);
        }

        internal void CreateSolverFiles(List<CFDSimulationWrapper> simulations, int numFiles, bool includeThis, bool createDataFiles)
        {
            // Solver files default to the project folder. If any existing data file is stored by a
            // relative path with a folder part, the user picks a root folder instead, and
            // cancelling aborts.
            string rootDirectory = Path.GetDirectoryName(ProjectPath);

            if (DataFiles.Where(f => f.Exists && f.RelativePath).Select(f => Path.GetDirectoryName(f.RelativeFileName)).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList().Count > 0)
            {
                var f = new Dialogs.VistaFolderBrowserDialog() { Description = "Select Data File Folder", UseDescriptionForTitle = true, ShowNewFolderButton = true };
                if (f.ShowDialog() == true)
                {
                    rootDirectory = f.SelectedPath;
                }
                else
                {
                    return;
                }
            }

            InsightApp.Current.NewNotificationWindow("Solver Files", "Creating Solver Files...");

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += CreateSolverFilesWorker_DoWork;
            worker.RunWorkerCompleted += CreateSolverFilesWorker_RunWorkerCompleted;
            // The arguments are packed in the fixed order that DoWork unpacks by index.
            worker.RunWorkerAsync(new object[] { simulations, numFiles, includeThis, createDataFiles, rootDirectory });
        }

        private void CreateSolverFilesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = (object[])e.Argument;

            List<CFDSimulationWrapper> simulations = (List<CFDSimulationWrapper>)args[0];
            int numberToCreate = (int)args[1];
            bool includeThis = (bool)args[2];
            bool createDataFiles = (bool)args[3];

            string rootDirectory = (string)args[4];

            // Unsaved changes are written first so the copied metadata matches the project. A
            // non-null result is the save error and ends the work.
            if(ChangeSinceSaved)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Saving project");
                InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                e.Result = SerializeToFile(true);

                if(e.Result != null)
                {
                    return;
                }

                InsightApp.Current.NotificationWindow.UpdateText("Creating Solver Files...");
                InsightApp.Current.NotificationWindow.SetProgressBar(0);
            }

            // Remove completed simulations.
            simulations = simulations.Except(AllCompletedSimulations).ToList();
           
            // Remove simulations that have been started.
            simulations = simulations.Where(w => !w.HasStarted).ToList();

            // Remove simulations with dependencies (do not need to be repeated in every file).
            simulations = simulations.Except(simulations.Where(s => s.HasDependency).Select(s => s.Dependency)).ToList();

            // Get simulations with common dependencies together.
            var dependencyGroups = simulations.GroupBy(w => w.Dependency).OrderByDescending(g => g.Count()).ToList();

            // One share per requested file, plus one share kept by this project when includeThis
            // is set.
            int numSizeEach = numberToCreate + (includeThis ? 1 : 0);
            List<CFDSimulationWrapper>[] simsToSplit = new List<CFDSimulationWrapper>[numSizeEach];

            // Balance the groups. Try to make the number of simulations in each pass equal.
            int numPerSchedule = (int)Math.Ceiling((simulations.Count / (double)numSizeEach));

            // Each share's target is the ceiling of count over shares. For example, 10 simulations
            // over 3 shares gives a target of 4, so the shares can fill as 4, 4 and 2.
            for (int i = 0; i < simsToSplit.Length; i++)
            {
                simsToSplit[i] = new List<CFDSimulationWrapper>(numPerSchedule);
            }

            List<List<CFDSimulationWrapper>> splitToFill = new List<List<CFDSimulationWrapper>>();

            int taskNum, numInDependancy;

            // Groups are taken largest first. For each group, shares are ordered by free room and
            // members go to the roomiest share, spilling into the next. With a target of 4, a
            // group of 5 puts 4 in an empty share and 1 in the next.
            foreach (var dependency in dependencyGroups)
            {
                taskNum = 0;
                splitToFill = simsToSplit.OrderByDescending(s => numPerSchedule - s.Count).ToList();
                numInDependancy = dependency.Count();

                for(int i=0; i<splitToFill.Count; i++)
                {
                    // The smaller of this share's free room and the group's remaining members. A
                    // full share gives 0 and adds nothing.
                    int numToAdd = Math.Min(numPerSchedule - splitToFill[i].Count, numInDependancy - taskNum);
                    splitToFill[i].AddRange(dependency.ToList().GetRange(taskNum, numToAdd));

                    taskNum += numToAdd;

                    if(taskNum >= dependency.Count())
                    {
                        break;
                    }
                }

                // Members still left after every share was visited all go to the share with the
                // fewest members.
                if (taskNum < dependency.Count())
                {
                    simsToSplit.OrderBy(s => s.Count).First().AddRange(dependency.ToList().GetRange(taskNum, numInDependancy - taskNum));
                }
            }

            string baseFileName = Path.GetFileNameWithoutExtension(ProjectPath);
            string name, path,newPath;
            List<CFDSimulationWrapper> scheduleWork, scheduleQueue;
            List<DataFile> newDataFiles = new List<DataFile>();

            // Prepare to check file names.
            List<string> existingNames = DataFiles.Select(s => s.FileName).ToList();

            try
            { 
                // Copy project metadata to user directory.
                string tempPath = Path.Combine(rootDirectory, baseFileName + " -tmp.ifxs");
                // A temporary file holding only the metadata and monitor db entries serves as the
                // template for each solver file.
                Utilities.CopyEntry(tempPath, ProjectPath, "", MetaDataName, "", CompressionLevel.Fastest);
                CopyMonitorDbToFile(tempPath);

                for (int i = 0; i < numSizeEach; i++)
                {
                    // Complete dependencies of this share are copied in as data. Incomplete ones
                    // are queued ahead of the share's own simulations, and Distinct drops repeats.
                    List<CFDSimulationWrapper> dependencies = simsToSplit[i].Where(s => s.HasDependency).Select(s => s.Dependency).Distinct().ToList();
                    scheduleWork = dependencies.Where(w => w.IsComplete).ToList();
                    scheduleQueue = dependencies.Where(w => !w.IsComplete).Concat(simsToSplit[i]).Distinct().ToList();

                    // With includeThis, share 0 stays in this project: its queue replaces the
                    // local scheduler queue and no file is written.
                    if (i == 0 && includeThis)
                    {
                        Scheduler.OverrideQueue(scheduleQueue);
                    }
                    else
                    {
                        // Create solver file for this work.
                        int index = i;

                        // Tries the suffix -NN from the share index upward until neither a file on
                        // disk nor a known data file name uses it. For example, share 2 with
                        // "Plant -02.ifxs" present moves on to "Plant -03.ifxs".
                        while (true)
                        {
                            name = baseFileName + " -" + index.ToString("00") + ".ifxs";
                            path = Path.Combine(rootDirectory, name);
                            if (!File.Exists(path) && !existingNames.Contains(name))
                            {
                                break;
                            }
                            index++;
                        }

                        // Recorded so later shares in this loop skip this name as well.
                        existingNames.Add(name);

                        InsightApp.Current.NotificationWindow.UpdateText("Creating " + name + "...");
                        InsightApp.Current.NotificationWindow.SetProgressBar(100 * i / (double)numSizeEach, (i + 1).ToString() + "/" + numSizeEach.ToString());

                        File.Copy(tempPath, path, true);
                        newPath = path;

                        RenameMonitorDb(newPath, Path.GetFileNameWithoutExtension(name));

                        // The scheduler entry lists the queued IDs in order. Those simulations are
                        // then taken off the local queue and schedule so this project does not run
                        // them.
                        Utilities.WriteJSONData(path, "", SchedulerName, scheduleQueue.Select(w => w.ID));

                        Scheduler.RemoveFromQueue(scheduleQueue);
                        scheduleQueue.ForEach(w => w.Simulation.RemoveFromSchedule());

                        bool currentInDataFiles = false;
                        DataFile matchingDataFile;

                        // Each complete dependency's data entry is copied from its own archive
                        // into the solver file. A matching data file that was up to date before
                        // the copy gets a fresh refresh stamp.
                        foreach (var dependency in scheduleWork)
                        {
                            matchingDataFile = DataFiles.FirstOrDefault(f => f.Path == dependency.ArchivePath);
                            if (matchingDataFile != null)
                            {
                                currentInDataFiles = matchingDataFile.IsUpToDate;
                            }

                            Utilities.CopyEntry(path, dependency.ArchivePath, dependency.ID.ToString(), DataName, "", CompressionLevel.NoCompression);

                            if (matchingDataFile != null && currentInDataFiles)
                            {
                                matchingDataFile.LastRefresh = DateTime.UtcNow;
                            }
                        }

                        if (createDataFiles)
                        {
                            // Each new file is returned as a DataFile for RunWorkerCompleted to
                            // add to DataFiles.
                            newDataFiles.Add(new DataFile(newPath, true, true));
                        }
                    }
                }

                // An exception jumps to the catch before this line, so the template is removed
                // only after all files were written.
                File.Delete(tempPath);

                // If original project as already set up for distributed computing, set up the new copy.
                if (IsSolverFile && !Scheduler.IsEmpty)
                {
                    // When this project is itself a solver file with a non-empty queue, its own
                    // scheduler entry is rewritten to match the reduced queue.
                    Utilities.WriteJSONData(ProjectPath, "", SchedulerName, Scheduler.ObservableSimulationSchedule.Select(w => w.Wrapper.ID));
                }

                Scheduler.RefreshObserved();
                NotifyPropertyChanged("Scheduler");
            }
            catch (Exception ex)
            {
                e.Result = ex;
                return;
            }

            // The result is either the list of new data files or an Exception, and
            // RunWorkerCompleted tells them apart by type.
            e.Result = newDataFiles;
        }

        private void CreateSolverFilesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any List<DataFile> counts as success. When createDataFiles was false the list is
            // empty, and the message reads "0 solver files created."
            if (e.Result is List<DataFile>)
            {
                List<DataFile> newDataFiles = (List<DataFile>)e.Result;

                if (newDataFiles != null)
                {
                    foreach (var file in newDataFiles)
                    {
                        DataFiles.Add(file);
                    }
                    NotifyPropertyChanged("DataFiles");

                    int n = newDataFiles.Count;
                    InsightApp.Current.NotificationWindow.HideWindow(n.ToString() + (n == 1 ? " solver file created." : " solver files created."));
                }
                else
                {
                    InsightApp.Current.NotificationWindow.HideWindow("No solver files created.", false);
                }
               
            }
            else if(e.Result is Exception)
            {
                // Covers both a failed save before the split and an exception while writing the
                // files.
                InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();
                InsightApp.IssueError(e.Result as Exception, "Data File Error");
            }
        }
        #endregion

    }
}
