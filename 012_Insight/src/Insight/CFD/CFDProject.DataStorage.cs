using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;

using Microsoft.Win32;
using Ookii.Dialogs.Wpf;

using Newtonsoft.Json;

using MoreLinq;

using Insight.Risk;
using Insight.Risk.PostProcessing;
using Insight.Common;
using Insight.CFD.UserInterface;
using Insight.UserInterface;
using Insight.ViewModels;

namespace Insight.CFD
{
    /// <summary>
    /// Represents a CFD project - either an in:Flux or ifx:Solve project.
    /// </summary>
    public abstract partial class CFDProject : Project, IDeserializationCallback
    {
        #region Solver Files

        /// <summary>
        /// Consolidates the solver files into no more than the specified number of files.
        /// </summary>
        /// <param name="simulations">List of all solver wrappers to consolidate.</param>
        /// <param name="numFiles">Desired number of solver files.</param>
        internal void ConsolidateSolverFiles(List<CFDSimulationWrapper> simulations, int numFiles)
        {
            // Try to locate the folder +/- create a new one
            var folderPath = this.notes;          // Some default
            // The folder is used without asking only when all existing data files share one
            // folder. With none or several, the user chooses, and cancelling aborts before any
            // notification is shown.
            var uniqueFileFolders = DataFiles.Where(f => f.Exists && !string.IsNullOrEmpty(f.Path)).Select(f => Path.GetDirectoryName(f.Path)).Distinct().ToList();
            if (uniqueFileFolders.Count == 1)
                folderPath = uniqueFileFolders[0];
            else
            {
                // The new-folder button is allowed here, unlike the transient-folder picker.
                var dlg = new VistaFolderBrowserDialog
                { Description = "Select Data File Folder", UseDescriptionForTitle = true, ShowNewFolderButton = true };

                if (dlg.ShowDialog() == true)
                    folderPath = dlg.SelectedPath;
                else return;
            }

            InsightApp.Current.NewNotificationWindow("Solver Files", "Consolidating Solver Files...", null, false, true);

            BackgroundWorker worker = new BackgroundWorker();           // Offload this file operation to another thread
            worker.DoWork += ConsolidateSolverFilesWorker_DoWork;
            worker.RunWorkerCompleted += ConsolidateSolverFilesWorker_RunWorkerCompleted;
            // The argument order here must match the unpacking in DoWork.
            worker.RunWorkerAsync(new object[] { simulations, numFiles, folderPath });
        }

        /// <summary>
        /// Called after ConsolidateSolverFiles completes - updates internal variables on UI thread.
        /// </summary>
        void ConsolidateSolverFilesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is either { fileRedist, newFiles } or an Exception from the worker.
            var result = e.Result as object[];
            if (result != null)
            {
                var fileRedist = (List<CFDSimulationWrapper>[])result[0];
                var newFiles = (List<DataFile>)result[1];
                if (newFiles != null)
                {
                    // Timers stay stopped until the collection is replaced and the simulations are
                    // repointed.
                    DataFiles.ForEach(f => f.StopTimer());                          // Need to freeze the refresh because it will break the collection view
                    newFiles.ForEach(f => f.LastRefresh = DateTime.UtcNow);         // No need for a full refresh

                    DataFiles = new ObservableCollection<DataFile>(newFiles);
                    NotifyPropertyChanged("DataFiles");

                    // This relies on newFiles[i] having been built from fileRedist[i]. The worker
                    // adds them in the same order, so DataFiles[i] is the archive now holding that
                    // list.
                    for (int i = 0; i < fileRedist.Length; ++i)
                        fileRedist[i].ForEach(w => w.ArchivePath = DataFiles[i].Path);

                    DataFiles.ForEach(f => f.StartTimer());                         // Resume normal data file refreshes

                    var numFiles = newFiles.Count;
                    InsightApp.Current.NotificationWindow.HideWindow(numFiles.ToString() + (numFiles == 1 ? " solver file created." : " solver files created."), true, 1);
                }
                else
                    InsightApp.Current.NotificationWindow.HideWindow("No solver files created.", false, 1);
            }
            else if (e.Result is Exception)
            {
                InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();
                InsightApp.IssueError(e.Result as Exception, "Data File Error");
            }
        }

        /// <summary>
        /// Called to copy files from one or more data files into another data file.
        /// </summary>
        void ConsolidateSolverFilesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var arguments = (object[])e.Argument;
            var simulations = (List<CFDSimulationWrapper>)arguments[0];     // Input arguments
            int numFiles = (int)arguments[1];
            var folderPath = (string)arguments[2];

            // Request can't exceed the number of simulations
            if (numFiles > simulations.Count)
                numFiles = simulations.Count;

            // Organize the simulations into calculations and dependencies
            Utilities.CreatePartitioner(simulations, numFiles, 1);
            var groupedSims = simulations.GroupBy(w => w.Dependency).OrderByDescending(g => g.Count()).ToList();
            var dependentGroup = groupedSims.FirstOrDefault(g => g.Key == null);
            if (dependentGroup != null)
            {
                // The dependent group is too big - we need to split it
                groupedSims.Remove(dependentGroup);
                // The members of the null-dependency group that other simulations depend on are
                // dropped here. All remaining members share a null key, so they regroup into one
                // group. The dropped ones are brought back by the dependency union further down,
                // into each file that holds a dependent.
                groupedSims.AddRange(dependentGroup.Except(groupedSims.Where(g => g.Key != null).Select(g => g.Key))
                                             .GroupBy(w => w.Dependency));
                // And then re-arrange the groups
                groupedSims = groupedSims.OrderByDescending(g => g.Count()).ToList();
            }

            // Now allocate the simulations to files
            var fileRedist = new List<CFDSimulationWrapper>[numFiles];      // List of simulations per file
            // This is the capacity per file. For example, 10 simulations into 3 files gives
            // ceil(3.33) = 4 slots each.
            var numPerFile = (int)Math.Ceiling(simulations.Count / (double)numFiles);
            for (int i = 0; i < numFiles; ++i)
                fileRedist[i] = new List<CFDSimulationWrapper>(numPerFile);

            int remainSize;
            List<List<CFDSimulationWrapper>> sortedSims = new List<List<CFDSimulationWrapper>>();
            foreach (var group in groupedSims)              // Iterate over all groups
            {
                int index = 0;
                // Files are ordered by free slots, most first, so each group fills the emptiest
                // files first.
                sortedSims = fileRedist.OrderByDescending(s => numPerFile - s.Count).ToList();
                var groupSize = group.Count();
                for (int i = 0; i < sortedSims.Count; ++i)
                {
                    // A group may be split across files. For example, a group of 5 with capacities
                    // 4,4,4 puts 4 in the first file and 1 in the second. Anything left once every
                    // file is full goes to the file with the fewest simulations, so that file can
                    // exceed numPerFile.
                    remainSize = Math.Min(numPerFile - sortedSims[i].Count, groupSize - index);
                    sortedSims[i].AddRange(group.ToList().GetRange(index, remainSize));
                    index += remainSize;
                    if (index >= group.Count())
                        break;
                }
                // Something may be left over
                if (index < group.Count())
                    sortedSims.OrderBy(s => s.Count).First().AddRange(group.ToList().GetRange(index, groupSize - index));
            }

            // Ensure dependencies are in the same file
            for (int i = 0; i < numFiles; ++i)
            {
                var deps = fileRedist[i].Where(w => w.Dependency != null).Select(w => w.Dependency).Distinct().ToList();
                // Union puts each dependency ahead of its dependents and removes duplicates within
                // the list. A dependency shared by simulations in several files is therefore
                // written into each of those files.
                fileRedist[i] = deps.Union(fileRedist[i]).ToList();
            }

            // Name the text and image / slice files - use the current in:Flux file name as a base
            var newName = Path.GetFileNameWithoutExtension(ProjectPath);

            // Now create the redistributed data files
            var newFiles = new List<DataFile>();
            // New names are appended to this list as they are chosen, so later files in the same
            // run cannot reuse them.
            var fileNames = DataFiles.Select(s => s.FileName).ToList();
            string fileName, filePath;
            try
            {
                for (int i = 0; i < numFiles; ++i)
                {
                    int j = i;
                    while (true)
                    {
                        // Names run "<project> -00.ifxs", "<project> -01.ifxs" and so on. The
                        // counter starts at i and skips any name that exists on disk or is already
                        // used. The format gives at least two digits, so 100 becomes "-100".
                        fileName = newName + " -" + j.ToString("00") + ".ifxs";
                        filePath = Path.Combine(folderPath, fileName);
                        if (!File.Exists(filePath) && !fileNames.Contains(fileName))
                            break;
                        ++j;
                    }
                    fileNames.Add(fileName);

                    InsightApp.Current.NotificationWindow.UpdateText("Creating " + fileName + "...");
                    InsightApp.Current.NotificationWindow.SetProgressBar((100 * i) / (double)numFiles, (i + 1).ToString() + "/" + numFiles.ToString());

                    var dataFile = new DataFile(filePath, false, false);
                    // This creates an empty file and closes it so the handle is released before
                    // the zip archive opens the path for update.
                    File.Create(filePath).Close();

                    // Grouping by source archive means each source is opened once. A source that
                    // no longer exists is skipped without error.
                    var groupedWrappers = fileRedist[i].GroupBy(w => w.ArchivePath).ToList();

                    // And open the file for writing
                    using (ZipArchive dest = ZipFile.Open(filePath, ZipArchiveMode.Update))
                    {
                        // Copy files over
                        foreach (var srcGroup in groupedWrappers)
                        {
                            // foldersToCopy is the list of folder names to copy to the new file
                            if (File.Exists(srcGroup.Key))
                            {
                                // Sources and destinations
                                using (ZipArchive src = ZipFile.Open(srcGroup.Key, ZipArchiveMode.Read))
                                {
                                    var allEntries = src.Entries.Select(ent => ent.FullName).ToList();
                                    var foldersToCopy = srcGroup.Select(w => w.ID.ToString()).ToList();
                                    // This is a substring match on the simulation ID, so any entry
                                    // whose full name contains the ID text is copied. Entries keep
                                    // their original names in the new file.
                                    foreach (var key in allEntries.Where(ent => foldersToCopy.Any(f => ent.Contains(f))).ToList())
                                    {
                                        // Copy from source and to destination
                                        var entrySrc = src.GetEntry(key);
                                        // Entries are stored uncompressed.
                                        var entryDest = dest.CreateEntry(key, CompressionLevel.NoCompression);
                                        if (entrySrc != null && entryDest != null)
                                        using (Stream srcStream = entrySrc.Open(), destStream = entryDest.Open())
                                            srcStream.CopyTo(destStream);
                                    }
                                }
                            }
                        }


                        // Add the new file reference to the collection
                        newFiles.Add(dataFile);
                    }
                }

                // And send the new data files to the output
                e.Result = new object[] { fileRedist, newFiles };
            }
            catch (Exception ex)
            {
                // Any failure becomes the result. The completed handler reports it, and any files
                // already written stay on disk.
                e.Result = ex;
            }
        }

        #endregion Solver Files



        #region Risk Analysis

        /// <summary>
        /// Normalizes wind direction probabilities.
        /// </summary>
        internal void NormalizeWindDirectionProbabilities()
        {
            // First set all negative probabilities to 0
            WindRose.Where(wp => wp < 0).ToList().ForEach(wp => wp.Value = 0);

            // Now if the total is positive - normalize
            var totalValue = WindRose.Sum(wp => wp.Value);
            // Negative values are zeroed first. When the total is zero, the values are left
            // unchanged. For example, 2, 1, 1 becomes 0.5, 0.25, 0.25.
            if (totalValue > 0)
                WindRose.ForEach(wp => wp.Value /= totalValue);
            // IsValid is raised whether or not normalisation happened.
            WindRose.NotifyChanged("IsValid");
        }

        /// <summary>
        /// Handles risk changed.
        /// </summary>
        internal void HandleRiskChanged()
        {
            // Notify the risk contours that they're out of date
            RiskContours.Where(c => c.IsUpToDate).ToList().ForEach(c => c.IsUpToDate = false);
        }

        #endregion Risk Analysis



        #region Data Storage Methods

        /// <summary>
        /// Opens a file picker dialog for a Project.
        /// </summary>
        /// <returns>The path if something is selected; null otherwise.</returns>
        internal override string BrowseToProjectFile()
        {
            string path = "";
            if (InsightAppSetup.ThisProduct == Products.inFlux)
                path = BrowseToProjectFile(new Products[] { Products.inFlux, Products.ifxSolve });
            else if (InsightAppSetup.ThisProduct == Products.ifxSolve) // ifx:Solve
            {
                var dlg = new OpenFileDialog
                {
                    Title = "Open ifx:Solve Data File",
                    Filter = "All Supported Files (*.ifxs, *.ifx)|*.ifxs;*.ifx" +
                             "|ifx:Solve Files (*.ifxs)|*.ifxs|in:Flux Files (*.ifx)|*.ifx",
                    Multiselect = false
                };
                if (dlg.ShowDialog() == true)
                    path = dlg.FileName;
            }
            else
                path = base.BrowseToProjectFile();

            // A blank path from a cancelled dialog skips the lock check and is returned as it is.
            if (!string.IsNullOrWhiteSpace(path) && PathLocked(path))
            {
                InsightApp.IssueInfo("The file is already in use on this machine, and cannot be accessed.", "Load File");
                return null;
            }
            return path;
        }

        /// <summary>
        /// Saves the current project to a new file.
        /// </summary>
        /// <param name="param">Serialization parameters.</param>
        internal override void SaveAsProject(object param)
        {
            // Demo mode blocks the save before any dialog is shown.
            if (AppViewModel.CurrentBase.InDemoMode)                // Demo
            {
                InsightApp.IssueInfo("Projects cannot be saved in demo mode.", "Demo Feature Limitation");
                return;
            }

            // Stop any new tasks from being started
            if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0)
            {
                if (InsightApp.IssueYesNoWarning("Saving a file while there are tasks remaining is highly unstable.\n\n" +
                    "It is highly recommended that you wait for the tasks to complete before saving.\n\n" +
                    "Proceed with save anyway (not recommended)?", "Save File Warning") != MessageBoxResult.Yes)
                    return;
            }

            // File type filter - for the standard destination folder
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save Project As...",
                DefaultExt = InsightProductSettings.ProductFileExtension[InsightAppSetup.ThisProduct],
            };
            saveFileDialog.Filter = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " Project|*" + saveFileDialog.DefaultExt;
            if (ProjectPath != null)
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(ProjectPath);

            // Get the new location
            var res = saveFileDialog.ShowDialog();
            // A null result and a false result both count as cancel.
            if (!res.HasValue || !res.Value)
                return;

            // Move the transient data folder
            TransientDataFolderOptions tdfo = TransientDataFolderOptions.None;
            // The transient option is asked only when the path changes and a transient folder
            // exists. A None result means the window was cancelled, and nothing has been changed
            // yet.
            if (ProjectPath != saveFileDialog.FileName && HasTransientDataFolder)
            {
                TransientSaveOptionWindow window = new TransientSaveOptionWindow(TransientDataFolderOptions.Move);
                window.ShowDialog();
                tdfo = window.TransientOption;
                if (tdfo == TransientDataFolderOptions.None)                // Canceled action
                    return;
            }

            // Update the path
            var oldProjectPath = ProjectPath;
            // ProjectPath must be updated before the folder operations, because the new folder
            // name derives from it. For example, "C:\P\Site2.ifx" gives "C:\P\Site2 - Transient
            // Data".
            ProjectPath = saveFileDialog.FileName;
            var info = new FileInfo(ProjectPath);

            // Need to move the transient data to a new location
            if (tdfo == TransientDataFolderOptions.Copy)                // Copy transient data folder
            {
                var oldTransientFolder = new DirectoryInfo(this.TransientDataFolderPath);
                var newTransientFolder = new DirectoryInfo(Path.Combine(info.Directory.FullName, Path.GetFileNameWithoutExtension(ProjectPath) + " - Transient Data"));
                // A null return means success. On failure the project keeps pointing at the old
                // folder.
                if (Utilities.CopyDirectory(oldTransientFolder, newTransientFolder) == null)
                    TransientDataFolderPath = newTransientFolder.FullName;
            }
            else if (tdfo == TransientDataFolderOptions.Move)           // Move transient data folder
            {
                var oldTransientFolder = new DirectoryInfo(TransientDataFolderPath);
                var newTransientFolder = new DirectoryInfo(Path.Combine(info.Directory.FullName, Path.GetFileNameWithoutExtension(ProjectPath) + " - Transient Data"));
                if (Utilities.MoveDirectory(oldTransientFolder.FullName, newTransientFolder.FullName) == null)
                    TransientDataFolderPath = newTransientFolder.FullName;
            }
            else if (tdfo == TransientDataFolderOptions.Keep)           // Keep transient data folder
            { }                                     
            else if (tdfo == TransientDataFolderOptions.Disassociate)   // Disassociate paths
            {
                // An empty path lets CreateTransientDataFolder derive a default later.
                TransientDataFolderPath = "";
            }

            // Update application version
            AppVersionWhenSaved = Assembly.GetEntryAssembly().GetName().Version.ToShortString();
            OSVersionWhenSaved = "64-bit";

            // Copy the existing data files
            if (oldProjectPath != ProjectPath)
            {
                // The old archive is copied over the new path so stored results exist there before
                // serialization. Simulations with no archive, or with the old one, are repointed
                // to it.
                if (Utilities.IsZipFile(oldProjectPath))
                {
                    File.Copy(oldProjectPath, ProjectPath, true);
                    AllCompletedSimulations.Where(w => w.ArchivePath == oldProjectPath || string.IsNullOrEmpty(w.ArchivePath)).ToList()
                                               .ForEach(w => w.ArchivePath = ProjectPath);
                }
            }
            Serialize(ProjectPath, false, param as SaveOptions, true);
        }

        /// <summary>
        /// Called when the project has been deserialized from disk.
        /// </summary>
        /// <param name="path">Path to the deserialized project file.</param>
        /// <param name="setAsCurrent">Indicates if the project should become the current project or not.</param>
        internal override void PostDeserializationAction(string path, bool setAsCurrent = true)
        {
            projectPath = path;                                     // Optimized for this

            if (setAsCurrent)
            {
                // The old project is cleared before this one becomes current.
                Current.Clear();                                    // Clear any existing project, clearing the database file lock if existing
                Current = this;

                // Paths for the data files that have been saved as relative
                if (Utilities.IsZipFile(path))
                {
                    var folder = Path.GetDirectoryName(path);
                    string newPath;

                    // Locate the data files in their saved locations
                    foreach (var file in DataFiles)
                        if (file.RelativePath || !File.Exists(file.Path))           // In this case, whe should try to relocate autmoatically
                        {
                            // A file that is missing or stored relatively is looked for by name
                            // beside the project file. The path is only changed if that file
                            // exists.
                            newPath = Path.Combine(folder, file.FileName);          // Possible new path
                            if (File.Exists(newPath))                               // New path is valid
                            {
                                // Simulations must be repointed before file.Path changes, because
                                // the lambda matches against the old path.
                                AllSimulations.Where(w => w.ArchivePath == file.Path).ToList().ForEach(w => w.ArchivePath = newPath);
                                file.Path = newPath;
                            }
                        }
                            
                    // Locate the extra data elements (e.g. arrays, solver wrappers, media, etc.) in the new archive
                    var content = Utilities.GetAllEntryNames(path).Where(s => s.Contains(DataName) || s.Contains(SummaryName)).Select(s => Utilities.GetRootFolder(s)).Distinct().ToList();
                    // The root folders of data or summary entries that match simulation IDs show
                    // which simulations are stored in this archive.
                    var allKeys = content.Intersect(AllSimulations.Select(w => w.ID.ToString())).ToList();      // For this archive
                    GetSimulationsFromIDs(allKeys).ForEach(w => w.ArchivePath = path);
                    // Completed simulations with no archive are assumed to live in this file.
                    AllCompletedSimulations.Where(w => string.IsNullOrEmpty(w.ArchivePath)).ToList().ForEach(w => w.ArchivePath = path);
                        
                    // Delete the existing database file if saving to another archive
                    DeleteLocalDbFile();

                    // Also re-create any risk analysis octrees that have been copied over
                    RiskAnalyses.ForEach(r => r.DeleteSerializedOctree());
                }
                // The project path is locked whether or not the file is a zip.
                LockProjectPath();
            }
        }

        #endregion Data Storage Methods



        #region Transient Data Methods

        /// <summary>
        /// Creates the default transient data folder (which doesn't exist).
        /// </summary>
        /// <param name="forceNew">If true, forces the creation of a new path.</param>
        /// <returns>True if the folder is created; false otherwise.</returns>
        internal bool CreateTransientDataFolder(bool forceNew = false)
        {
            // The default is built from Current.ProjectPath. forceNew replaces an existing path.
            if (forceNew || String.IsNullOrEmpty(TransientDataFolderPath))
            {
                TransientDataFolderPath = Path.Combine(Path.GetDirectoryName(Current.ProjectPath),
                                          Path.GetFileNameWithoutExtension(Current.ProjectPath) + " - Transient Data");
            }
            
            // A non-null return signals failure.
            if (Utilities.CreateDirectory(TransientDataFolderPath) != null)
            {
                InsightApp.IssueWarning("The transient data folder could not be created - transient results cannot be saved.", "Transient Folder Error");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Specifies the path for the transient folder.
        /// </summary>
        internal bool SpecifyTransientFolder()
        {
            // The new-folder button is off, so only an existing folder can be chosen.
            var dlg = new VistaFolderBrowserDialog
            { Description = "Select Transient Data Folder", UseDescriptionForTitle = true, ShowNewFolderButton = false };

            if (dlg.ShowDialog() == true)
            {
                // If the dialog is cancelled, the stored path is left unchanged.
                TransientDataFolderPath = dlg.SelectedPath;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to locate the transient data folder; prompts user to specify one if not found.
        /// </summary>
        internal void TryLocateTransientDataFolder()
        {
            // Nothing is needed without a stored path or without a transient simulation.
            if (string.IsNullOrEmpty(TransientDataFolderPath) || !AllSimulations.Any(w => w.Simulation != null && w.Simulation.IsTransient))
                return;

            // Check if the transient data folder is a sub-folder of the selected folder
            var info = new FileInfo(Project.Current.ProjectPath);
            var oldTransientFolder = new DirectoryInfo(TransientDataFolderPath);

            // The transient data folder is already next to the project file
            string proposedTransientFolder = Path.Combine(info.Directory.FullName, oldTransientFolder.Name);
            // The proposed folder is the project folder plus the stored folder's name. If they are
            // equal, the folder was expected beside the project, so only its absence matters.
            if (proposedTransientFolder == TransientDataFolderPath)
            {
                if (Directory.Exists(TransientDataFolderPath))
                    return;

                // Hide the notifications and show the dialog
                InsightApp.Current.NotificationWindow.HideWindowNow();
                InformationWindow info2 = new InformationWindow("The transient data folder could not be found.\n\nPlease specify its location on the next window.",
                    "", "Transient Data Folder Location", Visibility.Collapsed);
                info2.ShowDialog();
                // The result is not checked; a cancel leaves the missing path in place.
                SpecifyTransientFolder();
            }
            else
            {
                // Start searching for the relocated transient data folder
                if (Directory.Exists(proposedTransientFolder))
                {
                    // A same-named folder beside the project wins even if the old location still
                    // exists.
                    TransientDataFolderPath = proposedTransientFolder;
                    return;
                }
                else if (Directory.Exists(TransientDataFolderPath))                 // Existing transient folder is clearly valid
                {
                    if (InsightApp.IssueYesNoWarning("The transient data folder is in a different location to the project file. It is recommended that the " +
                        "data folder is moved into the folder of the project file.\n\nDo you want this folder to be moved now?", "Transient Folder Location") == MessageBoxResult.Yes)
                    {
                        // The folder is moved only on Yes, and the path is updated only when the
                        // move succeeds.
                        if (Utilities.MoveDirectory(oldTransientFolder.FullName, proposedTransientFolder) == null)
                        {
                            TransientDataFolderPath = proposedTransientFolder;
                        }
                    }
                }
                else
                {
                    // Hide the notifications and show the dialog
                    InsightApp.Current.NotificationWindow.HideWindowNow();
                    InformationWindow info3 = new InformationWindow("The transient data folder could not be found.\n\nPlease specify its location on the next window.",
                        "", "Transient Data Folder Location", Visibility.Collapsed);
                    info3.ShowDialog();
                    SpecifyTransientFolder();
                }
            }
        }

        #endregion Transient Data Methods
    }
}
