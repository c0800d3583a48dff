/*
 * The partial CFDProject class holds a CFD project's content as observable collections: data
 * files, three kinds of simulation, visuals, monitors, inflows, risk analyses and settings.
 * Composite properties such as AllSimulations, AllVisuals and AllMonitors build a new collection
 * on every read by concatenating their sources, so NotifyDisplayObjectsChanged raises change
 * notices for the names bound views read. Clear replaces every collection with an empty one and
 * re-creates the static "Unassigned" groups. ResetProject stops a running scheduler and deletes
 * local files before the base reset runs. The ProjectSettings setter also copies the options to
 * Project.Current and subscribes to the color map so that the viewport redraws.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using MoreLinq;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using Insight.Common;
using Insight.CFD;
using System.Runtime.CompilerServices;
using Insight.Geometry;
using Insight.ViewModels;
using Insight.UserInterface;
using System.Windows;
using Ookii.Dialogs.Wpf;
using devDept.Eyeshot;
using System.Collections.Generic;
using System.IO.Compression;
using Microsoft.Win32;
using Insight.CFD.PostProcessing;
using Insight.PostProcessing;
using Insight.Risk;
using LiveCharts;
using Insight.Risk.PostProcessing;
using System.Windows.Input;

namespace Insight.CFD
{
    [Serializable]
    public abstract partial class CFDProject : Project, IDeserializationCallback
    {
        #region Main
        /// <summary>
        /// Static, so one mutex is shared by every CFDProject instance in the process.
        /// </summary>
        internal static Mutex archiveMutex;
        /// <summary>
        /// Uses an "as" cast, so it yields null when there is no current project or when the
        /// current project is not a CFDProject.
        /// </summary>
        internal static CFDProject CurrentCFDProject => Current as CFDProject;
        /// <summary>
        /// Every assignment stores the path through the base property first and then calls
        /// LockProjectPath.
        /// </summary>
        internal override string ProjectPath { get => base.ProjectPath; set { base.ProjectPath = value; LockProjectPath(); } }
        #endregion

        #region Data Files

        public ObservableCollection<DataFile> DataFiles { get => dataFiles; set => dataFiles = value; }
        /// <summary>
        /// A null or empty list counts as up to date. All() on an empty list is already true, so
        /// the real guard is the null check.
        /// </summary>
        public bool DataFilesUpToDate => (DataFiles != null && DataFiles.Count > 0) ?
                DataFiles.All(d => d.IsUpToDate) : true;
        /// <summary>
        /// Same rule as DataFilesUpToDate: a null or empty list reports that all files exist.
        /// </summary>
        public bool DataFilesAllExist => (DataFiles != null && DataFiles.Count > 0) ?
                DataFiles.All(d => d.Exists) : true;
        #endregion

        #region Simulations
        /// <summary>
        /// Builds a new collection on each read, in the order ventilation, inflow, fire. Adding to
        /// or removing from the result does not change the three source collections.
        /// </summary>
        public virtual ObservableCollection<CFDSimulationWrapper> AllSimulations =>
                new ObservableCollection<CFDSimulationWrapper>(VentilationSimulations.Concat(InflowSimulations).Concat(FireSimulations));
        /// <summary>
        /// Filters the fresh AllSimulations snapshot through
        /// CFDSimulationWrapper.GetCompletedSimulations, so each read recomputes completion.
        /// </summary>
        public virtual ObservableCollection<CFDSimulationWrapper> AllCompletedSimulations =>
                new ObservableCollection<CFDSimulationWrapper>(CFDSimulationWrapper.GetCompletedSimulations(AllSimulations));

        #endregion

        #region Display Objects

        #region Visuals

        public ObservableCollection<CFDContour> Contours { get => contours; set => contours = value; }
        public ObservableCollection<CFDIsosurface> Isosurfaces { get => isosurfaces; set => isosurfaces = value; }
        public ObservableCollection<CFDStreamlines> Streamlines { get => streamlines; set => streamlines = value; }
        public ObservableCollection<CFDVector> Vectors { get => vectors; set => vectors = value; }
        /// <summary>
        /// Holds only the four CFD visual kinds, while AllVisuals below also appends the risk
        /// contours and isosurfaces. Both are snapshots rebuilt on each read.
        /// </summary>
        public ObservableCollection<CFDVisual> AllCFDVisuals =>
                new ObservableCollection<CFDVisual>(Contours.Concat<CFDVisual>(Isosurfaces).Concat(Streamlines).Concat(Vectors).ToList());
        public ObservableCollection<InsightVisual> AllVisuals =>
                new ObservableCollection<InsightVisual>(Contours.Concat<InsightVisual>(Isosurfaces).Concat(Streamlines).Concat(Vectors).Concat(RiskContours).Concat(RiskIsosurfaces).ToList());
        public ObservableCollection<Insight.Risk.PostProcessing.RiskVisual> AllRiskVisuals =>
                       new ObservableCollection<Insight.Risk.PostProcessing.RiskVisual>(RiskContours.Concat<Insight.Risk.PostProcessing.RiskVisual>(RiskIsosurfaces).ToList());


        /// <summary>
        /// Snapshot in the order points, lines, regions, surfaces. It throws if any of the four
        /// collections is null, which Clear prevents by assigning empty ones.
        /// </summary>
        public ObservableCollection<PostProcessing.Monitor> AllMonitors =>
                        new ObservableCollection<PostProcessing.Monitor>(MonitorPoints.Concat<PostProcessing.Monitor>(MonitorLines).Concat(MonitorRegions).Concat(MonitorSurfaces).ToList());

        /// <summary>
        /// Reads Count on all six visual collections, so each must be non-null, as Clear
        /// guarantees.
        /// </summary>
        public bool HasVisuals => Contours.Count > 0 || Isosurfaces.Count > 0 || Streamlines.Count > 0 || Vectors.Count > 0 ||
                RiskContours.Count > 0 || RiskIsosurfaces.Count > 0;

        #endregion

        #region Legend

        public CFDLegend Legend { get => legend; set => legend = value; }

        #endregion

        #region Monitors

        public ObservableCollection<MonitorPoint> MonitorPoints { get => monitorPoints; set => monitorPoints = value; }
        public ObservableCollection<MonitorSurface> MonitorSurfaces { get => monitorSurfaces; set => monitorSurfaces = value; }
        public ObservableCollection<MonitorLine> MonitorLines { get => monitorLines; set => monitorLines = value; }
        public ObservableCollection<MonitorRegion> MonitorRegions { get => monitorRegions; set => monitorRegions = value; }
        public ObservableCollection<MonitorGroup> MonitorGroups { get => monitorGroups; set => monitorGroups = value; }
        /// <summary>
        /// Drops the "Unassigned" group that Clear seeds. Straight after Clear this therefore
        /// yields an empty collection, and it yields null while MonitorGroups is null.
        /// </summary>
        public ObservableCollection<MonitorGroup> MonitorGroupsExceptNull => MonitorGroups != null ?
                new ObservableCollection<MonitorGroup>(MonitorGroups.Where(g => !g.IsNullGroup)) : null;
        #endregion

        #region Custom Gas Clouds

        public ObservableCollection<CustomGasCloud> CustomGasClouds { get => customGasClouds; set => customGasClouds = value; }

        #endregion

        #region Porous Regions

        public ObservableCollection<PorousRegion> PorousRegions { get => porousRegions; set => porousRegions = value; }

        #endregion Porous Regions

        #region Hot Surfaces

        public ObservableCollection<HotSurface> HotSurfaces { get => hotSurfaces; set => hotSurfaces = value; }

        #endregion Hot Surfaces

        #region Risk Analyses

        ObservableCollection<DetectorSet> savedGasDetectorLayouts;
        public ObservableCollection<RiskAnalysis> RiskAnalyses { get => riskAnalyses; set => riskAnalyses = value; }
        public ObservableCollection<RiskContour> RiskContours { get => riskContours; set => riskContours = value; }
        public ObservableCollection<RiskIsosurface> RiskIsosurfaces { get => riskIsosurfaces; set => riskIsosurfaces = value; }
        /// <summary>
        /// This holds the saved gas detector layouts by the user.
        /// </summary>
        public ObservableCollection<DetectorSet> SavedGasDetectorLayouts { get => savedGasDetectorLayouts; set => savedGasDetectorLayouts = value; }
        #endregion Risk Analyses

        #region Inflows

        public ObservableCollection<Inflow> Inflows { get => inflows; set => inflows = value; }
        public ObservableCollection<Inflow> HVAC { get => hvac; set => hvac = value; }
        /// <summary>
        /// When HVAC is null this returns the Inflows collection itself, not a copy, so changes
        /// made through the result then reach Inflows. Otherwise it returns a new combined
        /// snapshot.
        /// </summary>
        public virtual ObservableCollection<Inflow> AllInflows => HVAC != null ?
                        new ObservableCollection<Inflow>(Inflows.Concat(HVAC)) : Inflows;

        #endregion


        #endregion

        #region Simulation Objects

        public ObservableCollection<InflowSimulation> InflowSimulations { get => inflowSimulations; set => inflowSimulations = value; }
        public ObservableCollection<CFDSimulationWrapper> VentilationSimulations { get => ventilationSimulations; set => ventilationSimulations = value; }
        public ObservableCollection<FireSimulation> FireSimulations { get => fireSimulations; set => fireSimulations = value; }

        /// <summary>
        /// A plain List with inflow simulations first and then fire simulations. Concatenating
        /// FireSimulations here relies on FireSimulation being an InflowSimulation.
        /// </summary>
        internal List<InflowSimulation> FireAndInflowSimulations => InflowSimulations.ToList().Concat(FireSimulations).ToList();


        /// <summary>
        /// Sums the three counts, so it throws if any simulation collection is null.
        /// </summary>
        public bool HasSimulations => VentilationSimulations.Count + InflowSimulations.Count + FireSimulations.Count > 0;

        /// <summary>
        /// This is a saved version of memory information with only the project geometry in it,
        /// but no simulation or computation. It is the base memory state (compared with a memory
        /// usage that has already loaded a post volume file for a particular simulation.)
        /// </summary>
        [NonSerialized]
        MemorySnapshot baseMemorySnapshot;

        /// <summary>
        /// Retaken in NotifyGeometryChanged whenever project geometry changes outside loading.
        /// </summary>
        internal MemorySnapshot BaseMemorySnapshot { get => baseMemorySnapshot; set => baseMemorySnapshot = value; }

        /// <summary>
        /// Raises PropertyChanged only for WindRose, unlike the plain setters above, which raise
        /// nothing.
        /// </summary>
        public WindRose WindRose { get => windRose; set { windRose = value; NotifyPropertyChanged("WindRose"); } }

        # region Filter

        #endregion

        public ObservableCollection<LeakGroup> LeakGroups { get => leakGroupsObservable; set => leakGroupsObservable = value; }
        /// <summary>
        /// Mirrors MonitorGroupsExceptNull: it hides the group flagged IsNullGroup and passes a
        /// null LeakGroups through as null.
        /// </summary>
        public ObservableCollection<LeakGroup> LeakGroupsExceptNull => LeakGroups != null ?
                new ObservableCollection<LeakGroup>(LeakGroups.Where(g => !g.IsNullGroup)) : null;

        List<LeakGroup> leakGroups;
        #endregion

        #region Settings

        /// <summary>
        /// Merge and save state used per operation. [NonSerialized] keeps these fields out of the
        /// saved project, so after deserialization they hold null or false.
        /// </summary>
        [NonSerialized]
        private MergeOptions ImportOptions;
        [NonSerialized]
        private Project MergeProject;
        [NonSerialized]
        private string serializePath;
        [NonSerialized]
        private SaveOptions serializeOptions;
        [NonSerialized]
        private bool serializeRestart;
        [NonSerialized]
        private string tempDbPath;
        [NonSerialized]
        private bool localDbDifferent;

        public SiteConditions SiteConditions { get => siteConditions; set { siteConditions = value; NotifyPropertyChanged("SiteConditions"); } }
        public FluidDatabase FluidDatabase { get => fluidDatabase; set => fluidDatabase = value; }
        public SimulationScheduler Scheduler { get => scheduler; set => scheduler = value; }

        /// <summary>
        /// Each assignment stores the options, copies them to Project.Current and subscribes to the
        /// new DefaultColorMap. A null value makes the hook-up throw.
        /// </summary>
        public CFDProjectOptions ProjectSettings
        {
            get => projectSettings;
            set
            {
                projectSettings = value;
                // Project.Current is whichever project is current, not necessarily this instance,
                // so this writes the same options object onto that project.
                Project.Current.ProjectSettings = ProjectSettings;
                HookUpLegendToDefaultColorMap();
            }
        }


        private void HookUpLegendToDefaultColorMap()
        {
            // Adds a handler on every call. Clear removes it from the old map before assigning new
            // settings; without that step the discarded map would keep this project alive and keep
            // invalidating the viewport.
            ProjectSettings.DefaultColorMap.PropertyChanged += DefaultColorMap_PropertyChanged;
        }

        /// <summary>
        /// When the default color map is changed for a project, we want to make sure we redraw the viewport
        /// so that any changes in the color ramps for the visuals can update.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DefaultColorMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AppViewModel.InvalidateViewport();
        }


        #endregion

        #region Transient Data

        /// <summary>
        /// Set externally to the path for the temp folder that is used to hold transient data items.
        /// </summary>
        internal string TransientDataFolderPath { get => transientDataFolderPath; set { transientDataFolderPath = value; NotifyPropertyChanged("TransientDataFolderPath"); } }
        /// <summary>
        /// Checks the disk on each read, so it turns false once the folder is deleted, even though
        /// the path is still set.
        /// </summary>
        internal bool HasTransientDataFolder => !string.IsNullOrEmpty(TransientDataFolderPath) && Directory.Exists(TransientDataFolderPath);
        /// <summary>
        /// True when any started simulation is transient. It enumerates a fresh AllSimulations
        /// snapshot on every read.
        /// </summary>
        internal bool HasTransientData => AllSimulations.Any(w => w.Simulation != null && w.simulation.IsTransient && w.HasStarted);

        #endregion

        #region Solver Files


        /// <summary>
        /// Plain auto-property; nothing shown here reads or sets it.
        /// </summary>
        public bool IsSolverFile { get; set; }
        #endregion

        #region Commands
        /// <summary>
        /// Each getter returns a new DelegateCommand, so every binding read gets its own command
        /// object wrapping the same method.
        /// </summary>
        public ICommand SetAllVisualsToSimulationCommand
        {
            get { return new DelegateCommand(SetAllVisualsToSimulation); }
        }
        public ICommand SetAllContoursToSimulationCommand
        {
            get { return new DelegateCommand(SetAllContoursToSimulation); }
        }
        public ICommand SetAllVectorsToSimulationCommand
        {
            get { return new DelegateCommand(SetAllVectorsToSimulation); }
        }
        public ICommand SetAllIsosurfacesToSimulationCommand
        {
            get { return new DelegateCommand(SetAllIsosurfacesToSimulation); }
        }
        public ICommand SetAllStreamlinesToSimulationCommand
        {
            get { return new DelegateCommand(SetAllStreamlinesToSimulation); }
        }
        public ICommand ShowSolverFilesOptionsCommand
        {
            get { return new DelegateCommand(ShowSolverFilesOptions); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Stops any running simulations, deletes the local database file and each risk analysis's
        /// serialized octree, and only then calls the base reset.
        /// </summary>
        internal override void ResetProject()
        {
            if (Scheduler.InProgress)
                StopSimulations();

            DeleteLocalDbFile();

            // Delete octree serialization files
            RiskAnalyses.ForEach(r => r.DeleteSerializedOctree());

            base.ResetProject();
        }

        internal void HardResetAllSimulations()
        {
            // ToList takes a snapshot first, so if HardReset changes a collection it does not
            // break the loop. The hard reset covers fire, inflow and ventilation simulations, and
            // then every risk analysis.
            FireSimulations.ToList().ForEach(w => w.HardReset(true));
            InflowSimulations.ToList().ForEach(w => w.HardReset(true));
            VentilationSimulations.ToList().ForEach(w => w.HardReset(true));

            // Reset the risk analyses.
            RiskAnalyses.ToList().ForEach(r => r.Reset(true));

        }

        internal void RunAllSimulations()
        {
            // ToList runs every IsInQueue check before any Start, so a simulation queued by an
            // earlier Start is still started. Completed simulations and ones already queued are
            // skipped. For example, with ventilation runs A (complete), B (queued) and C (idle),
            // only C starts.
            VentilationSimulations.Where(w => !w.IsComplete && !Scheduler.IsInQueue(w)).ToList().ForEach(w => w.Start());
            InflowSimulations.Where(w => !w.IsComplete && !Scheduler.IsInQueue(w)).ToList().ForEach(w => w.Start());
            FireSimulations.Where(w => !w.IsComplete && !Scheduler.IsInQueue(w)).ToList().ForEach(w => w.Start());

        }

        /// <summary>
        /// Passes false to the base so the base does not fire the project-changed event. This
        /// override fires it once at the end, and only when fireEvent is true.
        /// </summary>
        internal override void NotifyDisplayObjectsChanged(bool fireEvent = true)
        {
            base.NotifyDisplayObjectsChanged(false);
            NotifyPropertyChanged("AllSimulations");
            NotifyPropertyChanged("AllCompletedSimulations");
            NotifyPropertyChanged("AllVisuals");
            NotifyPropertyChanged("Contours");
            NotifyPropertyChanged("Isosurfaces");
            NotifyPropertyChanged("Streamlines");
            NotifyPropertyChanged("Vectors");
            NotifyPropertyChanged("Inflows");
            NotifyPropertyChanged("HVAC");
            NotifyPropertyChanged("PorousRegions");
            NotifyPropertyChanged("HotSurfaces");
            NotifyPropertyChanged("AllInflows");
            NotifyPropertyChanged("LeakGroups");
            NotifyPropertyChanged("LeakGroupsExceptNull");
            NotifyPropertyChanged("SiteConditions");
            NotifyPropertyChanged("FluidDatabase");
            NotifyPropertyChanged("InflowSimulations");
            NotifyPropertyChanged("FireSimulations");
            NotifyPropertyChanged("VentilationSimulations");
            NotifyPropertyChanged("MonitorPoints");
            NotifyPropertyChanged("MonitorLines");
            NotifyPropertyChanged("MonitorRegions");
            NotifyPropertyChanged("MonitorSurfaces");
            NotifyPropertyChanged("MonitorGroups");
            NotifyPropertyChanged("MonitorGroupsExceptNull");
            NotifyPropertyChanged("CustomGasClouds");
            NotifyPropertyChanged("DataSets");
            NotifyPropertyChanged("Legend");
            NotifyPropertyChanged("WindRose");
            NotifyPropertyChanged("LeakGroups");
            NotifyPropertyChanged("Scheduler");
            NotifyPropertyChanged("ProjectSettings");
            NotifyPropertyChanged("RiskAnalyses");
            NotifyPropertyChanged("RiskContours");
            NotifyPropertyChanged("RiskIsosurfaces");
            NotifyPropertyChanged("DataFiles");
            NotifyPropertyChanged("DataFilesUpToDate");
            NotifyPropertyChanged("DataFilesAllExist");
            NotifyPropertyChanged("SavedGasDetectorLayouts");
            // Clear calls this with false, so clearing a project does not fire FireProjectChanged.
            if(fireEvent)
                AppViewModel.CurrentBase.FireProjectChanged();
        }



        /// <summary>
        /// The base notification always runs. The memory baseline is retaken only outside loading,
        /// and only when param is null (meaning all geometry) or is one of the project's
        /// geometries.
        /// </summary>
        internal override void NotifyGeometryChanged(object param, bool forceUpdate = false)
        {
            base.NotifyGeometryChanged(param, forceUpdate);

            if (!IsLoading)
            {
                // Check to see if the altered item is a project geometry. If so, then we have to update our memory information and
                // the memory snapshot.
                // If it's null, take that as all geometry fired.
                if (param == null || Geometry.Contains(param))
                    BaseMemorySnapshot = MemorySnapshot.Take(true);
            }
        }

        /// <summary>
        /// The removed geometry g is not consulted. Every simulation rechecks its own visuals and
        /// porous regions against what the project still contains.
        /// </summary>
        internal override void HandleGeometryRemoved(Geometry.Geometry g)
        {
            // Call CheckGeometryAndPorousRegions. This method will remove a visual if its geometry is not contained in the project.
            // It will also remove any porous regions if their volume is not found in the project.
            AllSimulations.ForEach(w => w.CheckGeometryAndPorousRegions());
        }



        /// <summary>
        /// The base clear runs first, and then every CFD collection is replaced with a new empty
        /// one, so views bound to the old instances stop receiving changes.
        /// </summary>
        internal override void Clear()
        {
            base.Clear();
            Contours = new ObservableCollection<CFDContour>();
            Isosurfaces = new ObservableCollection<CFDIsosurface>();
            Streamlines = new ObservableCollection<CFDStreamlines>();
            Vectors = new ObservableCollection<CFDVector>();

            RiskContours = new ObservableCollection<RiskContour>();
            RiskIsosurfaces = new ObservableCollection<RiskIsosurface>();

            Legend = new CFDLegend();


            MonitorPoints = new ObservableCollection<MonitorPoint>();
            MonitorLines = new ObservableCollection<MonitorLine>();
            MonitorRegions = new ObservableCollection<MonitorRegion>();
            MonitorSurfaces = new ObservableCollection<MonitorSurface>();
            // NullGroup is static, so this replaces the shared "Unassigned" group for all code.
            // Anything still holding the previous null group keeps an object that is no longer in
            // MonitorGroups.
            MonitorGroup.NullGroup = new MonitorGroup("Unassigned", System.Drawing.Color.Gray) { IsNullGroup = true };
            MonitorGroups = new ObservableCollection<MonitorGroup>(new List<MonitorGroup>(1) { MonitorGroup.NullGroup });

            CustomGasClouds = new ObservableCollection<CustomGasCloud>();

            PorousRegions = new ObservableCollection<PorousRegion>();
            HotSurfaces = new ObservableCollection<HotSurface>();

            Inflows = new ObservableCollection<Inflow>();
            HVAC = new ObservableCollection<Inflow>();

            LeakGroup.NullGroup = new LeakGroup("Unassigned", System.Drawing.Color.Gray) { IsNullGroup = true };
            // The leak groups are seeded with only the new static null group, just as the monitor
            // groups are above.
            LeakGroups = new ObservableCollection<LeakGroup>(new List<LeakGroup>(1) { LeakGroup.NullGroup });



            // Must run before the simulation collections are replaced below, because
            // AllSimulations reads the old collections. Running it afterwards would find nothing
            // to reset.
            foreach (var v in this.AllSimulations)
                v.ResetStateTimer(false);

            InflowSimulations = new ObservableCollection<InflowSimulation>();
            FireSimulations = new ObservableCollection<FireSimulation>();
            VentilationSimulations = new ObservableCollection<CFDSimulationWrapper>();

            RiskAnalyses = new ObservableCollection<RiskAnalysis>();
            SiteConditions = new SiteConditions();
            FluidDatabase = new FluidDatabase();

            Scheduler = new SimulationScheduler();

            // Unhooks the old color map before the ProjectSettings setter hooks the new one. This
            // depends on ProjectSettings being non-null here.
            ProjectSettings.DefaultColorMap.PropertyChanged -= DefaultColorMap_PropertyChanged;
            ProjectSettings = new CFDProjectOptions();

            WindRose = new WindRose();

            SavedGasDetectorLayouts = new ObservableCollection<DetectorSet>();
            // Clears a static setting, which affects every project in the process, not just this
            // one.
            Insight.UserInterface.RiskAnalysis.GasDetectorOptimization.publicSettings = null;

            // Stops each data file's timer before the list is discarded, because replacing the
            // collection alone leaves those timers running.
            DataFiles.ForEach(d => d.StopTimer());
            DataFiles = new ObservableCollection<DataFile>();

            // Refreshes every binding to the new empty collections without firing the
            // project-changed event.
            NotifyDisplayObjectsChanged(false);
        }

        #endregion





    }
}
