/*
 * Links one external solver data file, an archive at Path, to the current CFD project, and pulls
 * simulation settings, transient save data, monitor results and risk data from it into that
 * project. Refresh reads the archive's embedded project once through GetProject and hands it to
 * each merge method, then stamps LastRefresh. The file counts as stale whenever its last write
 * time is later than that stamp. A dispatcher timer re-checks every five seconds whether the file
 * exists and is current, and syncs each simulation's ArchivePathFound flag. Most members go
 * through the static CFDProject.CurrentCFDProject, so a current project must be loaded before any
 * of them is used.
 */
using Insight.Common;
using Insight.CFD.PostProcessing;
using Insight.Risk;
using Insight.UserInterface.Custom_Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Data;
using Microsoft.Win32;

namespace Insight.CFD
{
    /// <summary>
    /// Fields marked NonSerialized come back at their defaults after deserialization, so the timer
    /// is null and recordedRiskAnalyses is null until StartTimer and ClearRecordedAnalyses run;
    /// CompleteDeserialization restarts the timer.
    /// </summary>
    [Serializable]
    public class DataFile : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribers such as UI
        /// bindings are not written out with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set just before CleanArchive runs. If the file was current then, LastRefresh is
        /// restamped afterwards, so a write-time change caused by cleaning does not leave the file
        /// showing as out of date.
        /// </summary>
        [NonSerialized]
        private bool wasUpToDate;
        /// <summary>
        /// Filled only by Refresh when mergeRiskData is false: each risk analysis read from the
        /// file maps to the IDs its current counterpart would merge. GetEquivalentRecordedAnalysis
        /// reads it back.
        /// </summary>
        [NonSerialized]
        private Dictionary<RiskAnalysis, List<Guid>> recordedRiskAnalyses;

        private string path;

        /// <summary>
        /// True when the file's directory text contains the project directory; RelativeFileName
        /// uses it to choose between a bare name and a ".."-prefixed path.
        /// </summary>
        private bool relativePath;
        /// <summary>
        /// Starts at DateTime.MinValue, so an existing file reads as out of date until Refresh,
        /// Save or the resetRefresh constructor flag stamps it.
        /// </summary>
        private DateTime lastRefresh = DateTime.MinValue;

        /// <summary>
        /// Created lazily on the UI thread by StartTimer, because a DispatcherTimer ticks on the
        /// dispatcher of the thread that creates it.
        /// </summary>
        [NonSerialized]
        private DispatcherTimer timer;

        [Category("Information")]
        [DisplayName("File Name")]
        [PropertyOrder(1)]
        public string FileName
        {
            get
            {
                return System.IO.Path.GetFileName(Path);
            }
        }

        [Browsable(false)]
        public string RelativeFileName
        {
            get
            {
                // A file outside the project directory is shown by name alone.
                if (!RelativePath)
                {
                    return FileName;
                }
                else
                {
                    // For a missing file this yields "..\" plus the file name, for example
                    // "..\a.ifxs". For an existing file, every occurrence of the project directory
                    // text is removed from the full path before combining.
                    return System.IO.Path.Combine("..",
                                                  Exists ? Path.Replace(System.IO.Path.GetDirectoryName(CFDProject.CurrentCFDProject.ProjectPath),
                                                                        "") : FileName);
                }
            }
        }

        [Category("Information")]
        [DisplayName("Contained Simulations")]
        [Description("The simulation data contained in the file.")]
        [Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
        [PropertyOrder(4)]
        public List<CFDSimulationWrapper> Simulations
        {
            get
            {
                // Recomputed on every read by scanning the archive's entry names. Because
                // ContainedSimulationIDs defaults to confirmed, every ID matches a current
                // wrapper's Guid string, so Guid.Parse below does not meet a non-Guid folder name.
                List<string> ids = ContainedSimulationIDs();
                return CFDProject.CurrentCFDProject.GetSimulationsFromIDs(ids.Select(s => Guid.Parse(s)));
            }
        }

        [Category("Information")]
        [DisplayName("File Size (Mb)")]
        [PropertyOrder(3)]
        public long Size
        {
            get
            {
                if (Exists)
                {
                    FileInfo info = new FileInfo(Path);
                    // Bytes are divided by 1,000,000 and truncated, so 2,500,000 bytes shows as 2
                    // and any file under a megabyte shows as 0.
                    return (long)(((double)info.Length) / 1000000);
                }
                return 0;
            }
        }

        [Category("Information")]
        [DisplayName("Path")]
        [PropertyOrder(2)]
        [Editor(typeof(TextEditor), typeof(TextEditor))]
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                // Every property derived from the path is re-raised, along with the project-level
                // aggregate flags, so bindings re-read them.
                path = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Path");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "FileName");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RelativeFileName");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Exists");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
                // The check is a substring test on directory text. With the project in C:\Work, a
                // data file in C:\Work\runs gives true.
                RelativePath = System.IO.Path.GetDirectoryName(path).Contains(System.IO.Path.GetDirectoryName(Project.Current.ProjectPath));
                CFDProject.CurrentCFDProject.NotifyPropertyChanged("DataFilesUpToDate");
                CFDProject.CurrentCFDProject.NotifyPropertyChanged("DataFilesAllExist");
            }
        }

        internal bool IsLocked
        {
            get
            {
                // Regen refuses to queue a refresh while the project reports this path as locked.
                return CFDProject.CurrentCFDProject.PathLocked(Path);
            }
        }

        [Browsable(false)]
        public DateTime LastRefresh
        {
            get
            {
                return lastRefresh;
            }
            set
            {
                lastRefresh = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LastRefresh");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
            }
        }

        [Browsable(false)]
        public bool IsUpToDate
        {
            get
            {
                // A missing file does not throw: File.GetLastWriteTimeUtc returns a fixed early
                // placeholder time for it. A missing file therefore counts as up to date once any
                // refresh has been stamped, and as out of date before then.
                return File.GetLastWriteTimeUtc(Path) <= LastRefresh;
            }
        }

        [Browsable(false)]
        public bool Exists
        {
            get
            {
                return File.Exists(Path);
            }
        }

        internal bool InProject
        {
            get
            {
                // Checks membership in the project's DataFiles collection. CheckSimulations treats
                // a file taken out of the project as not found, even while it still exists on
                // disk.
                return CFDProject.CurrentCFDProject.DataFiles.Contains(this);
            }
        }

        [Browsable(false)]
        public bool RelativePath
        {
            get
            {
                return relativePath;
            }
            set
            {
                relativePath = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RelativePath");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RelativeFileName");
            }
        }

        [Browsable(false)]
        internal DispatcherTimer Timer
        {
            get
            {
                return timer;
            }

            set
            {
                timer = value;
            }
        }

        /// <summary>
        /// Each command getter builds a new DelegateCommand on every read. A bool command parameter
        /// changes confirmation: true skips it for Clean and suppresses the progress window in
        /// CopyProjectData, and false skips it for Remove.
        /// </summary>
        [Browsable(false)]
        public ICommand RemoveCommand
        {
            get
            {
                return new DelegateCommand(Remove);
            }
        }

        [Browsable(false)]
        public ICommand CleanCommand
        {
            get
            {
                return new DelegateCommand(Clean);
            }
        }

        [Browsable(false)]
        public ICommand TouchCommand
        {
            get
            {
                return new DelegateCommand(Touch);
            }
        }

        [Browsable(false)]
        public ICommand CopyProjectDataCommand
        {
            get
            {
                return new DelegateCommand(CopyProjectData);
            }
        }

        [Browsable(false)]
        public ICommand RegenCommand
        {
            get
            {
                return new DelegateCommand(Regen);
            }
        }

        [Browsable(false)]
        public ICommand SetPathCommand
        {
            get
            {
                return new DelegateCommand(SetPath);
            }
        }

        #region Methods

        /// <summary>
        /// Leaves the path null and starts no timer.
        /// </summary>
        internal DataFile() { }

        /// <summary>
        /// Setting Path first computes RelativePath and notifies the current project. resetRefresh
        /// marks the file as already current, and startTimer begins the five-second polling.
        /// </summary>
        internal DataFile(string path, bool resetRefresh = false, bool startTimer = true)
        {
            Path = path;
            if (resetRefresh)
            {
                LastRefresh = DateTime.UtcNow;
            }
            if (startTimer)
            {
                StartTimer();
            }
        }

        /// <summary>
        /// Order matters: recorded analyses are cleared, the archive is merged, LastRefresh is
        /// stamped, summary data is recovered, then monitor and risk statuses are re-evaluated
        /// against the merged data.
        /// </summary>
        internal void Refresh(bool mergeProjectData = true, bool mergeRiskData = true, bool evaluateMonitorStatus = true)
        {
            ClearRecordedAnalyses();
            // The archive is opened only when at least one current simulation has no archive path
            // or points at this file; otherwise the method goes straight to stamping and status
            // work.
            if (CFDProject.CurrentCFDProject.AllSimulations.Any(w => string.IsNullOrEmpty(w.ArchivePath) || w.ArchivePath == Path))
            {
                // Read once here and passed to every merge step, so the archive is not
                // deserialized again for each one.
                CFDProject proj = GetProject();
                if (proj != null)
                {
                    if (mergeProjectData)
                    {
                        CopySimulationSettings(proj);
                        GetTransientSaveData(proj);
                        GetMonitorData(proj);
                    }
                    if (mergeRiskData)
                    {
                        GetRiskData(proj);
                    }
                    else
                    {
                        // With risk merging off, each analysis is only recorded, keeping the
                        // file's copy and the IDs GetIDsToMerge returns for later lookup. Analyses
                        // with no current counterpart are skipped.
                        foreach (RiskAnalysis analysis in proj.RiskAnalyses)
                        {
                            RiskAnalysis current = CFDProject.CurrentCFDProject.RiskAnalyses.FirstOrDefault(r => r.ID == analysis.ID);
                            if (current != null)
                            {
                                this.recordedRiskAnalyses.Add(analysis, current.GetIDsToMerge(analysis, proj, this));
                            }
                        }
                    }
                }
            }

            // Stamped even when GetProject returned null. From now on, any write to the file makes
            // IsUpToDate false.
            LastRefresh = DateTime.UtcNow;
            SetStatus();

            if (evaluateMonitorStatus)
            {
                Monitor.EvaluateAllStatus();
            }
            if (mergeRiskData)
            {
                // ToList takes a snapshot, so the loop walks a fixed copy of the analyses
                // collection.
                CFDProject.CurrentCFDProject.RiskAnalyses.ToList().ForEach(r => r.EvaluateStatus());
            }

            CFDProject.CurrentCFDProject.NotifyPropertyChanged("DataFilesUpToDate");
            CFDProject.CurrentCFDProject.NotifyPropertyChanged("DataFilesAllExist");
        }

        internal void ClearRecordedAnalyses()
        {
            recordedRiskAnalyses = new Dictionary<RiskAnalysis, List<Guid>>();
        }

        /// <summary>
        /// Matches on ID rather than reference, because the recorded keys were deserialized from
        /// the file and are different objects from the caller's analysis. Returns (null, null) when
        /// nothing is recorded, including before the dictionary has been created.
        /// </summary>
        internal (RiskAnalysis equivalentAnalysis, List<Guid> mergedIDs) GetEquivalentRecordedAnalysis(RiskAnalysis analysis)
        {
            RiskAnalysis retrievedAnalysis = recordedRiskAnalyses != null ? recordedRiskAnalyses.Keys.FirstOrDefault(k => k.ID == analysis.ID) : null;
            if (retrievedAnalysis == null)
            {
                return (null, null);
            }

            return (retrievedAnalysis, recordedRiskAnalyses[retrievedAnalysis]);
        }

        /// <summary>
        /// Recovers summary data from this file for every summary entry whose simulation is
        /// unarchived, archived here or not yet complete. A missing file is skipped.
        /// </summary>
        internal void SetStatus()
        {
            if (!Exists)
            {
                return;
            }

            List<string> ids = FilterByArchiveLocation(SummarySimulationIDs());
            foreach(string id in ids)
            {
                WrapperSummaryData.RecoverData(id, Path);
            }
        }

        /// <summary>
        /// Deserializes the project metadata entry from the archive through a BinaryFormatter with
        /// SavedFileBinder as its binder. It then points the project and its risk analyses at this
        /// data file rather than the path they were saved under, and re-links each simulation to
        /// its wrapper. Returns null if the entry cannot be read.
        /// </summary>
        internal CFDProject GetProject()
        {
            BinaryFormatter formatter = new BinaryFormatter { Binder = new SavedFileBinder() };
            CFDProject proj = Utilities.GetEntry<CFDProject>(Path, string.Empty, CFDProject.MetaDataName, formatter);
            if (proj != null)
            {
                proj.ProjectPath = Path;
                proj.RiskAnalyses.ToList().ForEach(r => r.Path = Path);
                proj.AllSimulations.Where(w => w.Simulation != null).ToList().ForEach(w => w.Simulation.AssociatedWrapper = w);
            }
            return proj;
        }

        /// <summary>
        /// Only transient simulations that hold transient data are considered. Settings are copied
        /// only when the file's wrapper has newer data than the current one, and they are
        /// deep-cloned, so the current project shares no objects with the loaded one.
        /// </summary>
        internal void CopySimulationSettings(CFDProject proj = null)
        {
            if (proj == null)
            {
                proj = GetProject();
            }
            List<CFDSimulationWrapper> containedSimulations = GetContainedSimulations(proj);
            foreach (CFDSimulationWrapper wrapper in containedSimulations.Where(w => w.Simulation.IsTransient && w.Simulation.HasTransientData))
            {
                CFDSimulationWrapper current = CFDProject.CurrentCFDProject.AllSimulations.FirstOrDefault(w => w.ID == wrapper.ID);
                if (current != null && wrapper.HasNewerDataThan(current))
                {
                    current.Settings = Utilities.DeepClone(wrapper.Settings);
                }
            }
        }

        /// <summary>
        /// Uses the same transient filter and newer-data test as CopySimulationSettings. The file's
        /// saved time records are appended to the current simulation, creating the dictionary first
        /// if it is null; each key is rebuilt through SimulationRecord's copy constructor.
        /// </summary>
        internal void GetTransientSaveData(CFDProject proj = null)
        {
            if (proj == null)
            {
                proj = GetProject();
            }
            List<CFDSimulationWrapper> containedSimulations = GetContainedSimulations(proj);
            foreach (CFDSimulationWrapper wrapper in containedSimulations.Where(w => w.Simulation.IsTransient && w.Simulation.HasTransientData))
            {
                CFDSimulationWrapper current = CFDProject.CurrentCFDProject.AllSimulations.FirstOrDefault(w => w.ID == wrapper.ID);
                if (current != null && wrapper.HasNewerDataThan(current))
                {
                    if (current.Simulation.SavedTimeData == null)
                    {
                        current.Simulation.SavedTimeData = new Dictionary<SimulationRecord, string>();
                    }
                    foreach (KeyValuePair<SimulationRecord, string> pair in wrapper.Simulation.SavedTimeData)
                    {
                        current.Simulation.SavedTimeData.Add(new SimulationRecord(pair.Key), pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Copies monitor results for simulations whose file copy has newer monitor data into the
        /// current project's SQLite monitor database. The file's database is attached under the
        /// alias datafileDb, and rows are copied table by table with INSERT OR REPLACE.
        /// </summary>
        internal void GetMonitorData(CFDProject proj = null)
        {
            if (proj == null)
            {
                proj = GetProject();
            }

            List<CFDSimulationWrapper> wrappers = GetContainedSimulations(proj);
            // Holds the wrappers read from the file, not the current ones; the file-side
            // simulation database IDs are looked up from them.
            List<CFDSimulationWrapper> currentWrappers = new List<CFDSimulationWrapper>(wrappers.Count);
            bool projDbExists = proj.ProjectFileContainsMonitorDb();
            List<CFDSimulationWrapper> simulationsWithData = new List<CFDSimulationWrapper>();
            foreach (CFDSimulationWrapper wrapper in wrappers)
            {
                CFDSimulationWrapper current = CFDProject.CurrentCFDProject.AllSimulations.FirstOrDefault(w => w.ID == wrapper.ID);
                if (current != null && wrapper.HasNewerDataThan(current, true))
                {
                    simulationsWithData.Add(current);
                    currentWrappers.Add(wrapper);

                    // When the file carries no monitor database, each qualifying wrapper rebuilds
                    // its monitor data from the file's own contents. CreateNewMonitorDb then
                    // builds a database for the file's project before the copy.
                    if (!projDbExists)
                    {
                        if (wrapper.PreInitialized)
                        {
                            wrapper.SetObservableVariables();
                        }
                        wrapper.CheckMonitors();
                        wrapper.RecoverMonitorData();
                    }
                }
            }
            if (currentWrappers.Count > 0)
            {
                if (!projDbExists)
                {
                    proj.CreateNewMonitorDb(true);
                }
                // The true argument is passed through to the current project's connection factory.
                // Nothing is copied unless at least one simulation qualified.
                using (System.Data.SQLite.SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
                {
                    conn.Open();
                    using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn))
                    {
                        // The file's database is extracted locally first if needed, so ATTACH has
                        // a real path to open; DeleteLocalDbFile removes it afterwards.
                        if (!proj.LocalMonitorDbExists())
                        {
                            proj.ExtractMonitorDb();
                        }
                        // The path is bound as a parameter. Parameters are cleared afterwards so
                        // the later INSERT commands, which build their ID lists into the SQL text,
                        // carry no stale parameter.
                        cmd.CommandText = "ATTACH @dbPath AS datafileDb";
                        cmd.Parameters.AddWithValue("@dbPath", proj.GetMonitorDbPath());
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        List<int> projSimulationIDs = CFDSimulationWrapper.GetMonitorDbIDs(currentWrappers, proj, true);

                        // Only monitor points that exist in both projects, matched by ID, are
                        // copied. The same pattern repeats for lines and regions.
                        List<MonitorPoint> mons = CFDProject.CurrentCFDProject.GetMonitorsFromIDs<MonitorPoint>(CFDProject.CurrentCFDProject.MonitorPoints.Select(m => m.ID).Intersect(proj.MonitorPoints.Select(p => p.ID)));
                        if (mons.Count > 0)
                        {
                            List<int> monitorIDs = Monitor.GetMonitorDbIDs(mons, "MonitorPoints", proj, true);
                            string cols = "monitor, simulation, variable, transient, time, value";
                            // Rows are limited to the file's simulation and monitor database IDs.
                            // A row that clashes with an existing row on a unique or primary key
                            // replaces it.
                            cmd.CommandText = "INSERT OR REPLACE INTO MonitorPointData (" + cols + ") SELECT " + cols + " FROM datafileDb.MonitorPointData WHERE datafileDb.MonitorPointData.simulation IN(" + string.Join(", ", projSimulationIDs) + ") AND datafileDb.MonitorPointData.monitor IN(" + string.Join(", ", monitorIDs) + ")";
                            cmd.ExecuteNonQuery();
                        }
                        List<MonitorLine> lins = CFDProject.CurrentCFDProject.GetMonitorsFromIDs<MonitorLine>(CFDProject.CurrentCFDProject.MonitorLines.Select(m => m.ID).Intersect(proj.MonitorLines.Select(p => p.ID)));
                        if (lins.Count > 0)
                        {
                            List<int> monitorIDs = Monitor.GetMonitorDbIDs(lins, "MonitorLines", proj, true);
                            string cols = "monitor, simulation, variable, transient, time, min, max, average, integrated";
                            cmd.CommandText = "INSERT OR REPLACE INTO MonitorLineData (" + cols + ") SELECT " + cols + " FROM datafileDb.MonitorLineData WHERE datafileDb.MonitorLineData.simulation IN(" + string.Join(", ", projSimulationIDs) + ") AND datafileDb.MonitorLineData.monitor IN(" + string.Join(", ", monitorIDs) + ")";
                            cmd.ExecuteNonQuery();
                        }
                        // The region column list ends with one column per custom gas cloud of the
                        // current project. AddColumnsIfNotExistInDb is called on the file's
                        // project before the copy names those columns.
                        List<string> gasColumns = CFDProject.CurrentCFDProject.CustomGasClouds.Select(c => c.DbColumnName()).ToList();
                        List<MonitorRegion> mrs = CFDProject.CurrentCFDProject.GetMonitorsFromIDs<MonitorRegion>(CFDProject.CurrentCFDProject.MonitorRegions.Select(m => m.ID).Intersect(proj.MonitorRegions.Select(p => p.ID)));
                        if (mrs.Count > 0)
                        {
                            List<int> monitorIDs = Monitor.GetMonitorDbIDs(mrs, "MonitorRegions", proj, true);
                            CustomGasCloud.AddColumnsIfNotExistInDb(proj);
                            // With one gas column named g, the list ends in "..., massLFLUFL, Q9,
                            // g".
                            string cols = "monitor, simulation, transient, time, airchanges, averageVelocity, minWindChill, aveWindChill, volumeLFL100, volumeLFLUFL, ESVLFL100, ESVLFLUFL, massLFL100, massLFLUFL, Q9" + (gasColumns.Count > 0 ? (", " + string.Join(", ", gasColumns)) : string.Empty);
                            // The MonitorRegions tables have different structure (id vs monitor), all other aspects are the same
                            cmd.CommandText = "INSERT OR REPLACE INTO MonitorRegionData (" + cols + ") " +
                                              "SELECT " + cols.Replace("monitor, ", "MR.id, ") + " " +
                                              "FROM datafileDb.MonitorRegionData dfMRD " +
                                              "LEFT JOIN dataFileDb.MonitorRegions dfMR " +
                                              "ON dfMRD.monitor = dfMR.id " +
                                              "INNER JOIN MonitorRegions MR " +
                                              "ON MR.guid = dfMR.guid " +
                                              "WHERE dfMRD.simulation IN(" + string.Join(", ", projSimulationIDs) + ") " + 
                                              "AND dfMRD.monitor IN(" + string.Join(", ", monitorIDs) + ")";
                            // Replacing "monitor, " swaps only the first select column for MR.id.
                            // The file's region ID is then translated through both MonitorRegions
                            // tables by guid, and the inner join drops rows whose region guid has
                            // no match in the current project.
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                // Runs after the connection is disposed, and only when some simulation qualified
                // for the copy.
                proj.DeleteLocalDbFile();
            }
        }

        /// <summary>
        /// Each risk analysis in the file is merged into the current analysis with the same ID;
        /// analyses the current project lacks are ignored. Passing this gives MergeData the source
        /// data file.
        /// </summary>
        internal void GetRiskData(CFDProject proj = null)
        {
            if (proj == null)
            {
                proj = GetProject();
            }

            foreach (RiskAnalysis risk in proj.RiskAnalyses)
            {
                RiskAnalysis current = CFDProject.CurrentCFDProject.RiskAnalyses.FirstOrDefault(r => r.ID == risk.ID);
                if (current != null)
                {
                    current.MergeData(risk, proj, this);
                }
            }
        }

        /// <summary>
        /// A missing file prompts the user to locate it, and declining or cancelling stops here. A
        /// locked file is refused. Otherwise a full Refresh is queued as a background work unit
        /// behind an indeterminate progress window.
        /// </summary>
        internal void Regen(object param)
        {
            if (!Exists)
            {
                if (InsightApp.IssueYesNoQuestion("The data file location is unknown.\n\nSet this now?", "Data File Location") == MessageBoxResult.Yes)
                {
                    if (!SetPath())
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            if (IsLocked)
            {
                InsightApp.IssueInfo("The data file is already in use on this machine, and cannot be accessed.", "Load File");
                return;
            }
            InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating from '" + FileName + "'");
            InsightApp.Current.NewNotificationWindow("Data Files", "Updating data from " + FileName, null, false, true);
            InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
        }

        /// <summary>
        /// Runs Refresh with every merge and status step enabled.
        /// </summary>
        protected void DoWork()
        {
            Refresh();
        }

        /// <summary>
        /// Closes the progress window and re-raises the project's simulation list properties, so
        /// views pick up the merged data.
        /// </summary>
        protected void WorkCompleted()
        {
            InsightApp.Current.NotificationWindow.HideWindowNow();
            CFDProject.CurrentCFDProject.NotifyPropertyChanged("AllSimulations");
            CFDProject.CurrentCFDProject.NotifyPropertyChanged("AllCompletedSimulations");
            CFDProject.CurrentCFDProject.NotifyPropertyChanged("VentilationSimulations");
            CFDProject.CurrentCFDProject.NotifyPropertyChanged("InflowSimulations");
            CFDProject.CurrentCFDProject.NotifyPropertyChanged("FireSimulations");
        }

        /// <summary>
        /// Cleaning is refused while the file is out of date, and nothing happens for a missing
        /// file. A true parameter skips both the warning and the progress window; CleanArchive then
        /// runs on a BackgroundWorker.
        /// </summary>
        internal void Clean(object param)
        {
            bool overrideConfirm = param is bool && (bool)param;
            if (Exists)
            {
                if (!IsUpToDate)
                {
                    InsightApp.IssueInfo("Data files cannot be cleaned if they are not up-to-date.", "Clean Data File");
                    return;
                }
                if (!overrideConfirm)
                {
                    if (InsightApp.IssueYesNoWarning("Cleaning data files removes duplicated and unnecessary data from the files, reducing file size.\n\n" +
                                                     "However, the files will no longer be able to run with ifx:Solve, or loaded into other projects.\n\n" +
                                                     "Continue?", "Clean Data File") != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    InsightApp.Current.NewNotificationWindow("Data Files", "Cleaning " + FileName, null, false, true);
                    InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                }
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += CleaningWorker_DoWork;
                worker.RunWorkerCompleted += CleaningWorker_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the starting thread's context when that thread has one, which is the usual
        /// BackgroundWorker behaviour. Size is re-raised because cleaning changes the file's
        /// length.
        /// </summary>
        void CleaningWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (wasUpToDate)
            {
                LastRefresh = DateTime.UtcNow;
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Size");
            InsightApp.Current.NotificationWindow.HideWindow("Cleaning complete.", true);
        }

        /// <summary>
        /// Captures wasUpToDate before cleaning so the completion handler can decide whether to
        /// restamp LastRefresh.
        /// </summary>
        void CleaningWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            wasUpToDate = IsUpToDate;
            CFDProject.CurrentCFDProject.CleanArchive(Path);
        }

        /// <summary>
        /// A true parameter suppresses only the progress window; the out-of-date warning is still
        /// shown, and proceeding needs a Yes answer. The copy itself is delegated to the project
        /// with a one-element list.
        /// </summary>
        internal void CopyProjectData(object param)
        {
            bool overrideConfirm = param is bool && (bool)param;
            if (Exists)
            {
                if (!IsUpToDate && InsightApp.IssueWarning("Data files that are not up-to-date can have data overwritten when the project data is copied to them.\n\n" +
                                                           "Proceed anyway?", "Data Copy Confirmation") != MessageBoxResult.Yes)
                {
                    return;
                }
                if (!overrideConfirm)
                {
                    InsightApp.Current.NewNotificationWindow("Data Files", "Copying project data to " + FileName, null, false, true);
                    InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                }
                CFDProject.CurrentCFDProject.CopyProjectDataToDataFiles(new List<DataFile>() { this });
            }
        }

        /// <summary>
        /// Does the same work as the worker pair, but on the caller's thread, with no up-to-date
        /// check, confirmation or progress window.
        /// </summary>
        internal void CleanSync()
        {
            wasUpToDate = IsUpToDate;
            CFDProject.CurrentCFDProject.CleanArchive(Path);
            if (wasUpToDate)
            {
                LastRefresh = DateTime.UtcNow;
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Size");
        }

        /// <summary>
        /// Confirmation is skipped only when the parameter is exactly false. The timer is stopped
        /// through the UI thread. CheckSimulations runs after removal, so InProject is false and
        /// every wrapper pointing here is marked not found before those wrappers are reset.
        /// </summary>
        internal void Remove(object param)
        {
            bool confirm = true;
            if (param is bool && ((bool)param) == false)
            {
                confirm = false;
            }
            if (confirm && InsightApp.IssueYesNoWarning("You are about to remove " + FileName + " from the project.\n\n" +
                                                        "The data for the contained simulations will no longer be available.\n\n" +
                                                        "Continue?", "Data File Remove Confirmation") != MessageBoxResult.Yes)
            {
                return;
            }

            InsightApp.InUIThread(() =>
            {
                if (Timer != null)
                {
                    Timer.Stop();
                    Timer.Tick -= Timer_Tick;
                }
            });

            CFDProject.CurrentCFDProject.DataFiles.Remove(this);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            CheckSimulations();
            CFDSimulationWrapper.Reset(CFDProject.CurrentCFDProject.AllSimulations.Where(w => w.ArchivePath == Path).ToList());
        }

        /// <summary>
        /// Records that the file's data has been taken into the project up to now.
        /// </summary>
        internal void Save()
        {
            // A missing file keeps its previous stamp.
            if (Exists) LastRefresh = DateTime.UtcNow;
        }

        /// <summary>
        /// Moving the write time to now puts it after LastRefresh, so the file shows as out of date
        /// and the next refresh treats it as changed. IsUpToDate is re-raised even when the file is
        /// missing.
        /// </summary>
        internal void Touch(object obj = null)
        {
            if (Exists)
            {
                File.SetLastWriteTimeUtc(Path, DateTime.UtcNow);
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
        }

        /// <summary>
        /// Batch removal with no confirmation. Affected simulations include those archived in any
        /// removed file and those whose dependency is archived there. Display objects are refreshed
        /// and wrappers reset once, after every file is gone.
        /// </summary>
        internal static void Remove(List<DataFile> datafiles)
        {
            List<CFDSimulationWrapper> affectedSimulations = new List<CFDSimulationWrapper>();
            datafiles.ForEach(f => 
            {
                if (f.Timer != null)
                {
                    f.Timer.Stop();
                    f.Timer.Tick -= f.Timer_Tick;
                }
                affectedSimulations.AddRange(CFDProject.CurrentCFDProject.AllSimulations.Where(w => w.ArchivePath == f.Path || (w.HasDependency && w.Dependency.ArchivePath == f.Path)));
                CFDProject.CurrentCFDProject.DataFiles.Remove(f);
                f.CheckSimulations();
            });
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            CFDSimulationWrapper.Reset(affectedSimulations);
        }

        /// <summary>
        /// Returns true only when the chosen file exists after the update. A different file name
        /// needs an OK on the warning. When other missing data files have a same-named file in the
        /// new directory, the user can relocate them too; the two lists share indexes, so
        /// nonExistent[i] goes to candidatePaths[i].
        /// </summary>
        bool SetPath()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".ifxs";
            openFileDialog.Filter = "ifx:Solve File (*.ifxs)|*.ifxs";
            openFileDialog.Title = "Set File Location";
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.Multiselect = false;
            bool? success = openFileDialog.ShowDialog();
            if (!success.HasValue || !success.Value)
            {
                return false;
            }
            else if (System.IO.Path.GetFileName(openFileDialog.FileName) != FileName && InsightApp.IssueWarning("The selected file does not have the same name as the file in the project.\n\nConfirm file name change?", "File name change") != MessageBoxResult.OK)
            {
                return false;
            }
            else
            {
                HandlePathUpdate(openFileDialog.FileName);
                bool result = File.Exists(Path);
                if (result)
                {
                    List<DataFile> nonExistent = CFDProject.CurrentCFDProject.DataFiles.Where(f => f != this && !f.Exists).ToList();
                    // Moving this file to D:\New\a.ifxs makes D:\New\b.ifxs the candidate for a
                    // missing b.ifxs.
                    List<string> candidatePaths = nonExistent.Select(f => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.Path), f.FileName)).ToList();
                    if (candidatePaths.Any(p => File.Exists(p)) && InsightApp.IssueYesNoQuestion("Other data files were found in the same directory.\n\nAlso set the locations of these data files?",
                                                                                                 "Data Files Found") == MessageBoxResult.Yes)
                    {
                        for (int i = 0; i < nonExistent.Count; i++)
                        {
                            if (File.Exists(candidatePaths[i]))
                            {
                                nonExistent[i].HandlePathUpdate(candidatePaths[i]);
                            }
                        }
                    }
                }
                return result;
            }
        }

        internal void HandlePathUpdate(string newPath)
        {
            // Collected before Path changes, because the old-path comparison fails afterwards. Any
            // wrapper with an archive exception is included too, even one that points at a
            // different file.
            List<CFDSimulationWrapper> wrappersWithMissingFile = CFDProject.CurrentCFDProject.AllSimulations.Where(w => w.ArchivePath == Path || w.ArchiveException != null).ToList();
            Path = newPath;
            List<string> idsInFile = ContainedSimulationIDs();
            // Every collected wrapper is re-pointed at the new path, and it is marked found only
            // if its ID is among the simulation folders of the new file.
            wrappersWithMissingFile.ForEach(w => { w.ArchivePath = Path; w.ArchivePathFound = idsInFile.Contains(w.ID.ToString()); });
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Simulations");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Size");
        }

        /// <summary>
        /// Command handler; it shows a brief confirmation only when a path was actually set.
        /// </summary>
        void SetPath(object obj)
        {
            if (SetPath())
            {
                InsightApp.NewPunchyNotificationWindow("Data File Location", "File Location Set Successfully");
            }
        }

        /// <summary>
        /// Reuses an existing timer, removing the handler first so it is never attached twice, then
        /// polls every five seconds.
        /// </summary>
        internal void StartTimer()
        {
            InsightApp.InUIThread(() =>
            {
                if (Timer == null)
                {
                    Timer = new DispatcherTimer();
                }
                else
                {
                    Timer.Stop();
                    Timer.Tick -= Timer_Tick;
                }
                Timer.Interval = new TimeSpan(0, 0, 5);
                Timer.Tick += Timer_Tick;
                Timer.Start();
            });
        }

        /// <summary>
        /// Detaches and stops the timer but keeps it, so StartTimer can reuse it.
        /// </summary>
        internal void StopTimer()
        {
            InsightApp.InUIThreadInline(() =>
            {
                if (Timer != null)
                {
                    Timer.Tick -= Timer_Tick;
                    Timer.Stop();
                }
            });
        }

        /// <summary>
        /// checkPath is passed as ContainedSimulationIDs' exceptParent argument. False therefore
        /// keeps parent simulations and skips archive filtering. The IDs are resolved against the
        /// file's project, not the current one.
        /// </summary>
        internal List<CFDSimulationWrapper> GetContainedSimulations(CFDProject proj = null, bool checkPath = true)
        {
            if (proj == null)
            {
                proj = GetProject();
            }
            List<string> ids = ContainedSimulationIDs(checkPath);
            if (checkPath)
            {
                ids = FilterByArchiveLocation(ids);
            }
            return proj.GetSimulationsFromIDs(ids);
        }

        internal List<Guid> FilterByArchiveLocation(List<Guid> ids)
        {
            // Keeps only simulations that are unarchived or archived at this path.
            return CFDProject.CurrentCFDProject.GetSimulationsFromIDs(ids).Where(w => string.IsNullOrEmpty(w.ArchivePath) || w.ArchivePath == Path).Select(w => w.ID).ToList();
        }

        internal List<string> FilterByArchiveLocation(List<string> ids)
        {
            // Also keeps incomplete simulations, unlike the Guid overload.
            return CFDProject.CurrentCFDProject.GetSimulationsFromIDs(ids).Where(w => string.IsNullOrEmpty(w.ArchivePath) || w.ArchivePath == Path || !w.IsComplete).Select(w => w.ID.ToString()).ToList();
        }

        /// <summary>
        /// A simulation ID is a root folder in the archive that holds both a summary entry and a
        /// data entry. If folder A has both and folder B has only a summary, only A is returned.
        /// Parents archived in the project file itself are dropped when exceptParent is set, and
        /// confirmed keeps only IDs of current simulations. A missing file gives an empty list.
        /// </summary>
        internal List<string> ContainedSimulationIDs(bool exceptParent = true, bool confirmed = true)
        {
            List<string> ids = new List<string>();
            if (Exists)
            {
                List<string> currentIDs = CFDProject.CurrentCFDProject.AllSimulations.Select(w => w.ID.ToString()).ToList();
                List<string> parents = CFDProject.CurrentCFDProject.AllCompletedSimulations.Where(p => p.ArchiveException == null && p.ArchivePath == CFDProject.CurrentCFDProject.ProjectPath).Select(w => w.ID.ToString()).ToList();
                List<string> entries = Utilities.GetAllEntryNames(Path);
                List<string> folders = entries.Where(e => e.EndsWith(CFDProject.SummaryName)).Select(s => Utilities.GetRootFolder(s)).ToList();
                ids = entries.Where(e => e.EndsWith(CFDProject.DataName)).Select(s => Utilities.GetRootFolder(s)).ToList().Intersect(folders).ToList();
                if (exceptParent)
                {
                    ids = ids.Except(parents).ToList();
                }
                if (confirmed)
                {
                    ids = ids.Intersect(currentIDs).ToList();
                }
            }
            return ids;
        }

        /// <summary>
        /// Same filters as ContainedSimulationIDs, but any folder with a summary entry counts, with
        /// or without a data entry.
        /// </summary>
        internal List<string> SummarySimulationIDs(bool exceptParent = true, bool confirmed = true)
        {
            List<string> ids = new List<string>();
            if (Exists)
            {
                List<string> currentIDs = CFDProject.CurrentCFDProject.AllSimulations.Select(w => w.ID.ToString()).ToList();
                List<string> parents = CFDProject.CurrentCFDProject.AllCompletedSimulations.Where(p => p.ArchiveException == null && p.ArchivePath == CFDProject.CurrentCFDProject.ProjectPath).Select(w => w.ID.ToString()).ToList();
                ids = Utilities.GetAllEntryNames(Path).Where(e => e.EndsWith(CFDProject.SummaryName)).Select(s => Utilities.GetRootFolder(s)).ToList();
                if (exceptParent)
                {
                    ids = ids.Except(parents).ToList();
                }
                if (confirmed)
                {
                    ids = ids.Intersect(currentIDs).ToList();
                }
            }
            return ids;
        }

        /// <summary>
        /// Re-raises the two disk-dependent properties so bindings re-query the file system, then
        /// re-syncs simulation flags.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Exists");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
            CheckSimulations();
        }

        /// <summary>
        /// A file counts as found only when it exists and is still in the project. Only wrappers
        /// whose flag differs are written.
        /// </summary>
        void CheckSimulations()
        {
            bool exists = Exists && InProject;
            CFDProject.CurrentCFDProject.AllSimulations.Where(w => w.ArchivePath == Path && w.ArchivePathFound != exists).ToList().ForEach(w => w.ArchivePathFound = exists);
            CFDProject.CurrentCFDProject.NotifyPropertyChanged("DataFilesUpToDate");
            CFDProject.CurrentCFDProject.NotifyPropertyChanged("DataFilesAllExist");
        }

        /// <summary>
        /// Simulations contained in the file that have no archive path are pointed at it. The timer
        /// is restarted, since it is not serialized.
        /// </summary>
        internal void CompleteDeserialization()
        {
            if (Exists && InProject)
            {
                Simulations.Where(w => w.ArchivePath == null).ToList().ForEach(w => w.ArchivePath = Path);
            }
            CheckSimulations();
            StartTimer();
        }

        internal void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }

        public override string ToString()
        {
            return FileName;
        }
        #endregion
    }
}
