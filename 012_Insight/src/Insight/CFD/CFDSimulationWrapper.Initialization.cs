/*
 * Wraps a CFD simulation object and drives its lifecycle. Initialize builds a fresh Simulation
 * through PreInitialize, sizes the domain, builds the octree and sets boundary and initial
 * conditions, either inline or as a queued work unit. Solve runs the solver, initializing
 * synchronously first when needed, and sends any exception to HandleCrashedSimulation.
 * Uninitialize puts the wrapper back in a pre-mesh state. Around these steps, the viewport
 * entities for the domain box, guide grid, wind arrow and octree are regenerated, added and
 * removed, and events such as InitializationComplete, StateChanged and AdaptionComplete let
 * callers resume work once an asynchronous step has finished.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CreateGeometry;
using Insight.Geometry;
using Insight.ViewModels;
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization;
using System.ComponentModel;
using Insight.CFD.UserInterface;
using Insight.Common.Interfaces;

namespace Insight.CFD
{
    /// <summary>
    /// The CFDSimulationWrapper class acts as a framework for setting up a CFD simulation object.
    /// 
    /// Any object that wraps a simulation must override all methods tagged as abstract.
    /// 
    /// The basic run outline of the simulation goes as follows.
    /// 
    /// 1.) SetBoundaryConditions
    /// 2.) SetInitialConditions
    /// 3.) Simulation.Solve()
    /// 
    /// </summary>
    public abstract partial class CFDSimulationWrapper : ISerializable, IAnalysisObject, IUpToDate
    {
        #region Fields and Properties

        #region Simulation

        /// <summary>
        /// Set to the current UTC time by Solve when a run starts from scratch, or when a run
        /// resumes with no start time recorded. Cleared to null by Uninitialize, so null means the
        /// simulation has not started since its last reset.
        /// </summary>
        [Category("Time Stamps")]
        [DisplayName("Started")]
        [Description("The UTC time that the simulation was started.")]
        [ReadOnly(true)]
        public DateTime? TimeStarted
        {
            get { return timeStarted; }
            set
            {
                timeStarted = value;
                NotifyChanged("TimeStarted");
            }
        }

        /// <summary>
        /// Setting this also raises RunTime, because RunTime has no setter and relies on this
        /// notification to refresh bound views.
        /// </summary>
        [Category("Time Stamps")]
        [DisplayName("Finished")]
        [Description("The UTC time that the simulation was finished.")]
        [ReadOnly(true)]
        public DateTime? TimeFinished
        {
            get { return timeFinished; }
            set
            {
                timeFinished = value;
                NotifyChanged("TimeFinished");
                NotifyChanged("RunTime");
            }
        }

        /// <summary>
        /// Read live from Simulation.TotalSolutionTime rather than computed from TimeStarted and
        /// TimeFinished; null while no Simulation object exists.
        /// </summary>
        [Category("Time Stamps")]
        [DisplayName("Run Time")]
        [Description("The duration of the simulation solver.")]
        [ReadOnly(true)]
        public TimeSpan? RunTime
        {
            get
            {
                if (Simulation != null)
                {
                    return Simulation.TotalSolutionTime;
                }
                return null;
            }
        }

        /// <summary>
        /// Read from Simulation.InitializationTime, which Initialize_DoWork fills from a stopwatch.
        /// That stopwatch covers domain sizing, pre-initialization, octree creation and condition
        /// setup, not only meshing.
        /// </summary>
        [Category("Time Stamps")]
        [DisplayName("Meshing Time")]
        [Description("The duration of the meshing.")]
        [ReadOnly(true)]
        public TimeSpan? MeshTime
        {
            get
            {
                if (Simulation != null)
                {
                    return Simulation.InitializationTime;
                }
                return null;
            }
        }

        /// <summary>
        /// The setter also raises ToolTipSummary, so any summary text built from these notes
        /// refreshes when they change.
        /// </summary>
        [Browsable(false)]
        public string SolverNotes
        {
            get { return solverNotes; }
            set
            {
                solverNotes = value;
                NotifyChanged("SolverNotes");
                NotifyChanged("ToolTipSummary");
            }
        }

        /// <summary>
        /// Set true by ResetDomain. Initialize_DoWork reads it as one of the conditions for calling
        /// SizeDomain.
        /// </summary>
        [Browsable(false)]
        internal bool RequiresResizing
        {
            get
            {
                return requiresResizing;
            }
            set
            {
                requiresResizing = value;
            }
        }

        #endregion

        #region IAnalysisObject

        /// <summary>
        /// Maps the interface name onto SimulationName; assignments through the interface are
        /// discarded.
        /// </summary>
        [Browsable(false)]
        string IAnalysisObject.Name { get => SimulationName; set { } }

        /// <summary>
        /// Exposes the value of Visible through the interface; assignments through the interface
        /// are discarded.
        /// </summary>
        [Browsable(false)]
        bool IAnalysisObject.Visible { get => Visible.Value; set { } }

        #endregion

        #region Hierarchy

        /// <summary>
        /// The base wrapper has no dependency; only a derived type that overrides this can make
        /// HasDependency true.
        /// </summary>
        internal virtual CFDSimulationWrapper Dependency { get { return null; } }

        internal bool HasDependency { get { return Dependency != null; } }

        #endregion

        #endregion

        /// <summary>
        /// With a debugger attached, this opens the controller window, but only once the simulation
        /// is initialized and in the AwakeForPost or None state. Otherwise it starts the missing
        /// step and subscribes a one-shot handler that calls back here when the step ends. Without
        /// a debugger it opens the monitor window on the UI thread. The argument is not read.
        /// </summary>
        internal void ViewInController(object obj)
        {
            if (Debugger.IsAttached)
            {
                if(!Simulation.Status.HasFlag(SimulationStatus.Initialized))
                {
                    // Queues background initialization. The handler subscribed next calls this
                    // method again once InitializationComplete fires, and by then the Initialized
                    // flag should be set.
                    Initialize(true);
                    InitializationComplete += ViewInControllerWhen_InitializationComplete;
                    return;
                }
                else if (State == SimulationState.AwakeForPost || State == SimulationState.None)
                {
                    InsightApp.InUIThread(() =>
                    {
                        CFDController c = new CFDController(this);
                        c.Show();
                    });
                }
                else
                {
                    // Waits for a state in which the controller can be shown. A transition to
                    // AwakeForPost is requested only when none is already running; a transition
                    // already under way is left to finish and raise StateChanged.
                    StateChanged += CFDSimulationWrapper_StateChanged;
                    if (!InStateTransition)
                    {
                        SetState(SimulationState.AwakeForPost, false, true);
                    }
                }
            }
            else
            {
                InsightApp.InUIThread(() =>
                {
                    CFDSimulationMonitor m = new CFDSimulationMonitor(this);
                    m.Show();
                });
            }
        }

        /// <summary>
        /// Unsubscribes before re-entering, so a later initialization does not reopen the
        /// controller.
        /// </summary>
        private void ViewInControllerWhen_InitializationComplete(object sender, EventArgs e)
        {
            InitializationComplete -= ViewInControllerWhen_InitializationComplete;
            ViewInController(null);
        }

        /// <summary>
        /// Intermediate states are ignored and the handler stays subscribed; it detaches and
        /// re-enters only at AwakeForPost or None.
        /// </summary>
        private void CFDSimulationWrapper_StateChanged(object sender, EventArgs e)
        {
            if(State == SimulationState.AwakeForPost || State == SimulationState.None)
            {
                StateChanged -= CFDSimulationWrapper_StateChanged;
                ViewInController(null);
            }
        }

        #region Methods For All CFD Simulation Wrappers

        /// <summary>
        /// PreInitialize performs initialization on the thread it is called on, so generally only call this on a background thread, unless you are running a very small simulation
        /// or are debugging. Invokes the PreInitializationComplete event when done.
        /// </summary>
        internal virtual void PreInitialize()
        {
            // Without Settings nothing is built and an exception is thrown instead.
            if (Settings != null)
            {
                IsUpToDate = false;

                // Removes the current domain and octree entities from the viewport before
                // Simulation is replaced, since the old octree's entities would otherwise stay on
                // screen.
                RemoveAllEntities(true);

                if (Domain != null)
                {
                    // The octree bounds follow the domain. When Domain is null, whatever bounds
                    // OctreeSettings already holds are kept.
                    OctreeSettings.MinPoint = Domain.MinPoint;
                    OctreeSettings.MaxPoint = Domain.MaxPoint;
                }

                OctreeSettings.AngleFromX = DomainAngleFromX;

                if (Simulation != null)
                {
                    // Only an existing Simulation has events to detach; on first use this is
                    // skipped.
                    UnhookEvents();
                }

                // Every pre-initialization starts from a new Simulation built from the current
                // OctreeSettings.
                Simulation = new CFDSimulation(OctreeSettings, this, false);

                // If the simulation is in the scheduler queue, the status must be set to scheduled again because
                // whatever is set above will have cleared it
                if (CFDProject.CurrentCFDProject.Scheduler.IsInQueue(this))
                {
                    Simulation.SetStatus(SimulationStatus.Scheduled, true);
                }

                // Octree entities are excluded because the new Simulation has no octree yet; only
                // the domain box, guide grid and wind arrow are rebuilt.
                GenerateEntities(false);
                AddAllEntities(true);

                PreInitialized = true;
                PreInitializationComplete?.Invoke(this, null);
            }
            else
            {
                throw new Exception("Settings have not been set.");
            }
        }

        /// <summary>
        /// Sizes the domain, creates the octree, and sets the simulation's boundary conditions and initial conditions.
        /// Invokes the InitializationComplete event after the initialization is complete.
        /// </summary>
        internal virtual void Initialize(bool asBackgroundTask = true)
        {
            if (Settings != null)
            {
                IsUpToDate = false;

                RemoveAllEntities(true);

                // In background mode, both steps run later through the application's work queue
                // and this call returns at once. Inline mode runs them on the caller's thread, so
                // InitializationComplete has fired before this returns; Solve relies on that.
                if (asBackgroundTask)
                {
                    InsightApp.Current.AddWorkUnit(Initialize_DoWork, Initialize_WorkCompleted, "Initializing..." + this.ToString());
                }
                else
                {
                    Initialize_DoWork();
                    Initialize_WorkCompleted();
                }
            }
            else
            {
                throw new Exception("Settings have not been set.");
            }
        }

        /// <summary>
        /// Performs the important work of initializing a CFDSimulationWrapper on this thread. Should be run on a background thread.
        /// </summary>
        internal virtual void Initialize_DoWork()
        {
            // PreInitialize below replaces Simulation with a new object, so this status lands on
            // the old one, if any, and is set again afterwards.
            Simulation?.SetStatus(SimulationStatus.Initializing, true);

            // The elapsed time becomes Simulation.InitializationTime, shown as MeshTime.
            Stopwatch interval = new Stopwatch();
            interval.Start();

            // Sizes the domain if there is none, or only if...
            // The simulation has not been frozen from external sources
            // The simulation has not been updated since creation
            // And if the simulation requires resizing

            if (Domain == null || (!DomainFrozen && !IsUpToDate && RequiresResizing))
            {
                // For example, after Uninitialize on an unfrozen domain, ResetDomain sets
                // RequiresResizing and IsUpToDate is false, so the next run resizes the domain.
                SizeDomain();

            }

            // From here on, Simulation refers to the object PreInitialize just created, so the
            // status and event subscription below attach to it.
            PreInitialize();
            Simulation.SetStatus(SimulationStatus.Initializing, true);
            // Subscribed before CreateOctree, so octree updates raised while the octree is built
            // reach this wrapper.
            Simulation.OctreeUpdated += Simulation_OctreeUpdated;
            CreateOctree();
            // The octree must exist before the conditions are set, because inflow boundary
            // conditions are built against Simulation. Simulation.Initialize comes last, after all
            // conditions are in place.
            RefreshOctreeEntities();
            Simulation.SetAdaptionTransportScalars(true);
            SetBoundaryConditions();
            SetInitialConditions();
            Simulation.Initialize();

            interval.Stop();
            Simulation.InitializationTime = interval.Elapsed;
            Simulation.NotifyTimingsChanged();
        }

        /// <summary>
        /// Without inflows, the octree is built once with its normal adaption. With inflows, it is
        /// first built with an empty inflow list; the inflows are then restored and the refinement
        /// limits tightened before a dedicated adaption pass runs.
        /// </summary>
        internal virtual void CreateOctree()
        {
            if (Inflows == null || Inflows.Count == 0)
            {
                Simulation.CreateOctree(OctreeSettings, IncludedGeometry, IncludedPorousRegions, null);
            }
            else // Don't force adaption now if this is an inflow simulation, adaption cannot occur for inflow simulations until all scalars on the octree are initialized
            {
                OctreeSettings.Inflows = new List<Inflow>();
                Simulation.CreateOctree(OctreeSettings, IncludedGeometry, IncludedPorousRegions, null);
                OctreeSettings.Inflows = Inflows; //Where the adaption now occurs
                // MaxLevel can only rise here. It becomes the largest level any inflow asks for,
                // if that is above the current setting.
                OctreeSettings.MaxLevel = Math.Max(OctreeSettings.MaxLevel, Inflows.Max(inf => inf.GetMaxLevel(OctreeSettings, true)));
                // The minimum edge length can only shrink. For example, a current 0.5 with an
                // inflow characteristic length of 4 gives 4 / 20 = 0.2, so 0.2 is used. Inflows is
                // non-empty in this branch, so Min and Max have elements.
                OctreeSettings.MinimumEdgeLength = Math.Min(OctreeSettings.MinimumEdgeLength, (float)Inflows.Min(inf => inf.CharacteristicLength / 20)); //Added to improve quality of grid
                Simulation.Octree.AdaptForInflowSimulation(Simulation.IsTransient);
                // The node count falls back to 0 if adaption left no octree.
                OctreeNumNodes = (Simulation.Octree != null ? Simulation.Octree.AllNodes.Count : 0);
                NotifyOctreeChanges();
            }
        }

        /// <summary>
        /// Runs after Initialize_DoWork, inline or as the work unit's completion step. It publishes
        /// the post-processing variables, marks the simulation ready to solve and then tells
        /// subscribers.
        /// </summary>
        internal virtual void Initialize_WorkCompleted()
        {
            SetObservableVariables();
            State = SimulationState.AwakeForSolution;
            InitializationComplete?.Invoke(this, null);
        }

        /// <summary>
        /// Removes the octree nodes within the simulation's domain from the entities of the domain and the boundaries.
        /// Also clears the octree and its associated boundary conditions, and removes the serialized octree data loaded
        /// into memory.
        /// </summary>
        internal virtual void Uninitialize()
        {
            // The octree entities are removed from the viewport but not deleted, and the viewport
            // is not redrawn at this point.
            RemoveOctreeEntities(true, false);

            if(Simulation.Octree != null)
            {
                Simulation.Octree.Clear();
            }

            Simulation.Octree = null;

            Simulation.SerializedOctreeCompressedStream = null;
            // Assigned directly rather than through SetStatus, so the whole flag set is replaced
            // with None.
            Simulation.Status = SimulationStatus.None;

            State = SimulationState.None;
            ResetStateTimer(false);

            // Called by hand so that listeners see the octree is now gone, although no octree
            // event was raised.
            Simulation_OctreeUpdated(null, null);

            // Reset the simulation solving parameters
            Simulation.Reset();
            Simulation.AllScalarFields.ForEach(f => f.Reset());

            // Remove the octree from data file
            this.RemoveFromDb();

            // Reset the monitor data
            MonitorLineDataDict = null;
            // The monitor data is dropped, and the transient dictionaries are recreated empty so
            // later runs can add to them without null checks.
            MonitorRegionDataDict = null;
            TransientMonitorLineData = new Dictionary<float, List<CFD.PostProcessing.MonitorLineData>>();
            TransientMonitorRegionData = new Dictionary<float, List<PostProcessing.MonitorRegionData>>();

            // Both the unsaved and the saved transient records are discarded, so no time data from
            // the previous run remains.
            Simulation.UnsavedTransientData = new Dictionary<SimulationRecord, byte[]>();
            Simulation.SavedTimeData = new Dictionary<SimulationRecord, string>();

            Progress = 0;

            ArchiveDataCurrent = false;
            ArchivePath = "";
            ArchiveException = null;

            NotifyChanged("ArchiveDataCurrent");
            NotifyChanged("ArchivePath");
            NotifyChanged("DataLocation");

            // The reset simulation is treated as newly created: a new creation time, and no start
            // or finish time.
            TimeCreated = DateTime.UtcNow;
            TimeStarted = null;
            TimeFinished = null;

            Simulation.ResetTimers();
            SetSolverNotes();

            // Every visual built from this wrapper's results is marked stale, because those
            // results are gone.
            CFDProject.CurrentCFDProject.AllCFDVisuals.Where(v => v.SimulationWrapper == this).ToList().ForEach(v => v.IsUpToDate = false);

            // Each risk analysis drops any results it took from this simulation, matched by ID.
            foreach(Risk.RiskAnalysis r in CFDProject.CurrentCFDProject.RiskAnalyses)
            {
                r.RemoveSimulation(ID);
            }

            // A reset simulation also leaves the scheduler queue, and the scheduler's observed
            // list is refreshed to match.
            CFDProject.CurrentCFDProject.Scheduler.RemoveFromQueue(this);
            CFDProject.CurrentCFDProject.Scheduler.RefreshObserved();

            // A frozen domain keeps its size. Otherwise the domain is cleared and flagged for
            // resizing on the next initialization.
            if (!DomainFrozen)
            {
                ResetDomain();
            }

            // Set last, so the next Initialize_DoWork will not skip domain resizing on account of
            // an up-to-date flag.
            IsUpToDate = false;
        }

        /// <summary>
        /// Runs the simulation on the same thread it is called on.
        /// </summary>
        internal void Solve()
        {
            //Check that the number of simulations solved in demo mode stays below the limit of 10
            if (AppViewModel.CurrentBase.InDemoMode)
            {
                // In demo mode, the run is refused when either this session's run count or the
                // project's completed simulation count has reached 10. The session counter rises
                // only for runs that pass this check.
                int simsInDemo = CFDProject.CurrentCFDProject.AllCompletedSimulations.Count;
                if (InFlux.ViewModels.AppViewModel.Current.RunsThisSession >= 10 || simsInDemo >= 10)
                {
                    //Stop simulations
                    CFDProject.CurrentCFDProject.StopSimulations();

                    //Issue Message                      
                    InsightApp.IssueInfo("The simulation limit for the Demo license has been reached.", "Demo Feature Limitation");
                    return;
                }
                InFlux.ViewModels.AppViewModel.Current.RunsThisSession++;
            }

            try
            {
                // Results archived before this run no longer match, so they are marked stale and
                // any earlier archive error is cleared.
                ArchiveDataCurrent = false;
                ArchiveException = null;

                // An uninitialized simulation is initialized inline, so Simulation exists and is
                // meshed before Solve runs. If Settings is null, Initialize throws and the catch
                // block below treats it as a crash.
                if (Simulation == null || !Simulation.Status.HasFlag(SimulationStatus.Initialized))
                {
                    // Members must be in this order
                    TimeStarted = DateTime.UtcNow;
                    IsUpToDate = false;
                    RemoveAllEntities(true);
                    Initialize(false);
                }
                else if (State != SimulationState.None)
                {
                    if (!TimeStarted.HasValue)
                    {
                        TimeStarted = DateTime.UtcNow;
                    }
                    SetState(SimulationState.AwakeForSolution, false, false);
                }
                // Progress is rounded to the nearest whole number for display; for example, 42.7
                // becomes "43 %".
                Message = Convert.ToInt32(Progress).ToString() + " %";

                Simulation.Solve();
                // Reached only when Solve returns without throwing; the simulation is then woken
                // for post-processing.
                SetState(SimulationState.AwakeForPost, false, true);
            }
            catch (Exception exc)
            {
                // The exception is kept for display and not rethrown, so Solve always returns
                // normally to its caller.
                SolveException = exc;
                HandleCrashedSimulation();
            }
        }



        /// <summary>
        /// Releases the solver's links to the octree: the octree, its settings, the reference
        /// pressure node, the node orderings of both solvers and each boundary condition's node
        /// list. It then marks the simulation Crashed, refreshes the notes, and removes and deletes
        /// the octree entities.
        /// </summary>
        private void HandleCrashedSimulation()
        {
            ResetStateTimer(false);

            // Stencils are uninitialized before the octree is dropped, while the octree object is
            // still reachable.
            if (Simulation.Octree != null)
            {
                Simulation.Octree.UninitializeStencils();
                Simulation.Octree.Settings = null;
                Simulation.Octree = null;
            }
            Simulation.Settings.ReferencePressureNode = null;

            if (Simulation.Solver != null)
            {
                Simulation.Solver.OrderedNodes = null;
            }

            if (Simulation.SIPSolver != null)
            {
                Simulation.SIPSolver.OrderedNodes = null;
            }

            if (Simulation.BoundaryConditions != null)
            {
                Simulation.BoundaryConditions.ForEach((bc) => { bc.BoundaryNodes = null; });
            }

            Simulation.SerializedOctreeCompressedStream = null;
            State = SimulationState.None;

            // The Crashed status is set after State becomes None.
            Simulation.SetStatus(SimulationStatus.Crashed, true);
            SetSolverNotes();

            ArchiveOctreeData();
            RemoveOctreeEntities(true, true);
        }

        #endregion


        #region Methods For Domain, Created When First Initialized

        /// <summary>
        /// The domain becomes an empty bounding box rather than null, and RequiresResizing makes
        /// the next Initialize_DoWork size it again.
        /// </summary>
        private void ResetDomain()
        {
            RequiresResizing = true;
            domain = new Insight.Maths.BoundingBox();

            // Viewport entities are rebuilt only for a wrapper in the project; others just raise
            // property changes.
            if (InProject)
            {
                RefreshEntities(true);
            }

            NotifyChanged("Domain");
            NotifyChanged("DomainSize");
        }

        /// <summary>
        /// While recovering, the value is stored with no checks or side effects. Otherwise, a
        /// wrapper in the project rejects edits to inflow simulations and to started simulations.
        /// If a mesh exists, it asks before discarding it through Uninitialize, and returns
        /// unchanged if the answer is no.
        /// </summary>
        private void HandleUpdateToDomain(Insight.Maths.BoundingBox value)
        {
            if (recovering)
            {
                domain = value;
                NotifyChanged("Domain");
                NotifyChanged("DomainSize");
            }
            else
            {
                if(InProject)
                {
                    // A null value is let through for inflow simulations, so the domain can still
                    // be cleared.
                    if (this is InflowSimulation && value != null)
                    {
                        InsightApp.IssueInfo("The domain size for inflow simulations cannot be edited.", "Domain Resize");
                        return;
                    }

                    if (HasStarted)
                    {
                        InsightApp.IssueInfo("The domain cannot be edited as the simulation has already started.\n\n" + "To edit the domain, stop the simulation if it is running and reset it.", "Domain Resize");
                        return;
                    }

                    if (Simulation != null && simulation.Status.HasFlag(SimulationStatus.Initialized))
                    {
                        if (InsightApp.IssueYesNoQuestion("The mesh has already been generated for this simulation. Resizing the domain will cause the current mesh to be removed.\n\n" + "Continue?", "Domain Resize") == MessageBoxResult.Yes)
                        {
                            Uninitialize();
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // Wrappers outside the project skip all the checks above and reach this point
                // directly.
                domain = value;

                NotifyChanged("Domain");
                NotifyChanged("DomainSize");

                IsUpToDate = false;

                if (InProject)
                {
                    RefreshEntities(true);
                }

                // The solver is reset so no solving state from the old domain remains.
                if (Simulation != null)
                {
                    simulation.Reset();
                }
            }
        }

        #endregion


        #region Methods For Solid Entity Creation And Viewport Management

        /// <summary>
        /// Adds nothing while hidden or before a viewport exists. Visible is compared with true, so
        /// a null value counts as hidden.
        /// </summary>
        protected virtual void AddEntities(bool invalidate = true)
        {
            if (Visible == true && AppViewModel.Viewport != null)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, invalidate);
            }
        }

        /// <summary>
        /// Both add calls skip their own redraw, so at most one viewport redraw happens, at the
        /// end.
        /// </summary>
        protected virtual void AddAllEntities(bool invalidate = true)
        {
            if (Visible == true)
            {
                AddEntities(false);
            }

            if (OctreeVisible)
            {
                AddOctreeEntities(false);
            }

            if (invalidate)
            {
                AppViewModel.InvalidateViewport(false);
            }
        }

        /// <summary>
        /// Only the assignment is guarded by octreeEntityLock; nothing is generated when there is
        /// no Simulation or octree.
        /// </summary>
        internal void GenerateOctreeEntities()
        {
            if (Simulation != null && Simulation.Octree != null)
            {
                lock (octreeEntityLock)
                {
                    OctreeEntities = Simulation.Octree.GetEntities(OctreeColor);
                }
            }
        }

        /// <summary>
        /// Rebuilds the Entities list from scratch: a translucent domain box, an optional guide
        /// grid with coordinate labels, and a wind arrow for wind-driven cases. All of them are
        /// then transformed to the global system. The octree entities are rebuilt only when
        /// requested and are kept in OctreeEntities, not in Entities.
        /// </summary>
        internal virtual void GenerateEntities(bool includeOctree = true)
        {
            if (includeOctree)
            {
                GenerateOctreeEntities(); // Octree
            }

            Entities = new List<Entity>();

            Entity domainMesh = Domain == null ? null : Domain.GetEntity(Color.FromArgb(100, Color.LightBlue));

            if (domainMesh != null)
            {
                Entities.Add(domainMesh);
            }

            if (MeshGuideVisible && Domain != null)
            {
                // The grid origin sits at the domain's minimum X and Z and its middle Y. For a
                // domain from (0,-50,0) to (200,50,60), the origin is (0,0,0) and the grid spans
                // 0..200 in x, -50..50 in y and 0..60 in z.
                Point3D gridCenter = new Point3D(Domain.MinPoint.X, 0.5 * (Domain.MinPoint.Y + Domain.MaxPoint.Y), Domain.MinPoint.Z);

                Plane planeXY = new Plane(gridCenter, new Vector3D(0, 0, 1));
                Plane planeZY = new Plane(gridCenter, new Vector3D(1, 0, 0));

                // The value named mainLineDistance gives the 2 m fine lines with width 1, and
                // subLineDistance gives the 10 m coarse lines with width 2; both line sets are
                // drawn on each plane.
                float mainLineDistance = 2f;
                float subLineDistance = 10f; //Coarse grid is empirical adjusted based on ouput quality (don't mess with these settings unless placed under close scrutiny)
                Point3D minAxis = new Point3D(0, -0.5 * Domain.Size.Y, 0);
                Point3D maxAxis = new Point3D(Domain.Size.X, 0.5 * Domain.Size.Y, Domain.Size.Z);

                float mainlineWidth = 2f;
                float sublineWidth = 1f;

                //xy-plane
                Entities.AddRange(Grid.GridLineEntities(minAxis.X, maxAxis.X, minAxis.Y, maxAxis.Y, subLineDistance, Color.FromArgb(20, Color.LightBlue), mainlineWidth, planeXY)); //coarse model
                Entities.AddRange(Grid.GridLineEntities(minAxis.X, maxAxis.X, minAxis.Y, maxAxis.Y, mainLineDistance, Color.FromArgb(20, Color.LightBlue), sublineWidth, planeXY)); //fine model

                //zy-plane
                Entities.AddRange(Grid.GridLineEntities(minAxis.Y, maxAxis.Y, minAxis.Z, maxAxis.Z, subLineDistance, Color.FromArgb(20, Color.LightBlue), mainlineWidth, planeZY)); //corase model
                Entities.AddRange(Grid.GridLineEntities(minAxis.Y, maxAxis.Y, minAxis.Z, maxAxis.Z, mainLineDistance, Color.FromArgb(20, Color.LightBlue), sublineWidth, planeZY)); //fine model

                // Get text 
                double epsilon = 0.001; //move entitys away from geometry entities to prevent overlapping
                // The label plane is shifted half a fine spacing along x and by epsilon along the
                // plane normal.
                Plane textPlaneXY = new Plane(gridCenter, new Vector3D(0, 0, 1));
                textPlaneXY.Translate(0.5 * mainLineDistance, 0, epsilon);

                // One x label per coarse line, starting at 0 and stopping before the far edge. For
                // Size.X = 45 the labels are 0, 10, 20, 30 and 40 m, each with text height 0.5 * 2
                // = 1 m.
                for (double xval = 0; xval < maxAxis.X; xval += subLineDistance)
                {
                    Text text = new Text(textPlaneXY, new Point2D(xval, 0), "x = " + Math.Round(xval, 0).ToString() + " m", 0.5 * mainLineDistance, textAlignment.CenterBaseline);
                    text.Color = Color.FromArgb(200, Color.LightBlue);
                    text.ColorMethod = colorMethodType.byEntity;
                    Entities.Add(text);
                }
                Entities.AddRange(GetGridCoordinateText(textPlaneXY, minAxis.Y, maxAxis.Y, mainLineDistance, subLineDistance, Color.FromArgb(200, Color.LightBlue), "y"));


                Plane textPlaneZY = new Plane(gridCenter, new Vector3D(1, 0, 0));
                textPlaneZY.Translate(epsilon, 0.5 * mainLineDistance, 0);
                Entities.AddRange(GetGridCoordinateText(textPlaneZY, minAxis.Z, maxAxis.Z, mainLineDistance, subLineDistance, Color.FromArgb(200, Color.LightBlue), "z"));
            }


            // The arrow is drawn for wind simulations and for inflow simulations whose ventilation
            // simulation is a wind simulation. It is left out when the octree settings are 2D.
            if (this is WindSimulation //then this is a wind simulation
                || (this is InflowSimulation && (this as InflowSimulation).AssociatedVentilationSimulation is WindSimulation))
            {
                if (OctreeSettings == null || !OctreeSettings.Is2D)
                {
                    Entity windArrow = GetWindArrow(Color.Red);

                    if (windArrow != null)
                    {
                        Entities.Add(windArrow);
                    }
                }
            }


            //call this right before returning the list of entities to convert from Insight CS to Eyeshot CS
            this.TransformEntitiesToGlobalSystem(Entities);
        }

        /// <summary>
        /// Adds the text entities labelling the grid coordinates along one axis to the entities.
        /// </summary>
        private List<Entity> GetGridCoordinateText(Plane textPlane, double min, double max, double deltaMin, double deltaMax, Color color, string coordinateString)
        {
            //move the min value to the first grid coordinate that is greater than it, this way we only have to march up from there.
            double iCoord = Math.Ceiling(min / deltaMax) * deltaMax;

            // The start is rounded up to a multiple of deltaMax. For min = -47 and deltaMax = 10,
            // Ceiling(-4.7) = -4, so labels run -40, -30, ... up to but excluding max, each raised
            // 0.1 * deltaMin above its coordinate.
            for (; iCoord < max; iCoord += deltaMax)
            {
                Text text = new Text(textPlane, new Point2D(0, iCoord + 0.1 * deltaMin), coordinateString + " = " + Math.Round(iCoord, 0).ToString() + " m", 0.5 * deltaMin, textAlignment.TopLeft);
                text.Color = color;
                text.ColorMethod = colorMethodType.byEntity;
                Entities.Add(text);
            }
            return new List<Entity>();
        }

        /// <summary>
        /// Null when there is no domain or its X size is zero, since the arrow is scaled from that
        /// size.
        /// </summary>
        private Entity GetWindArrow(Color color)
        {
            if (Domain == null)
            {
                return null;
            }

            // For example, Size.X = 200 gives an arrow 20 long: shaft diameter 0.4, head diameter
            // 1.2, shaft length 16 and head length 4.
            double windArrowLength = 0.10 * Domain.Size.X;

            if (windArrowLength == 0)
            {
                return null;
            }

            // Set local variables for clutering costs
            double shaftDiameter = 0.02 * windArrowLength;
            double shaftLengthProportion = 0.80;
            double headDiameter = 3 * shaftDiameter; // don't change this scalar!
            double windArrowShaftLength = shaftLengthProportion * windArrowLength;
            double windArrowHeadLength = (1 - shaftLengthProportion) * windArrowLength;

            // The arrow starts at the domain's upstream midpoint and points along +X, built from
            // 20 slices.
            Entity entity = Mesh.CreateArrow(Domain.GetUpstreamMidPoint(), Vector3D.AxisX, shaftDiameter, windArrowShaftLength,
                headDiameter, windArrowHeadLength, 20, meshNatureType.Smooth, meshEdgeStyleType.NoEdges);
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;

            return entity;
        }

        /// <summary>
        /// Removes, regenerates and adds the entities back. Also includes the octree entities if 'all' is set to true.
        /// </summary>
        internal virtual void RefreshEntities(bool all = true)
        {
            // With all set, the octree entities are removed, regenerated and added as well;
            // otherwise only the domain-level entities are refreshed.
            if (all)
            {
                RemoveAllEntities(false);
            }
            else
            {
                RemoveEntities(false);
            }

            GenerateEntities(all);

            if (all)
            {
                AddAllEntities();
            }
            else
            {
                AddEntities();
            }
        }

        protected virtual void RemoveEntities(bool invalidate = true)
        {
            if (Entities != null && AppViewModel.Viewport != null)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, invalidate);
            }

            // Not supposed to delete, because when the shape is added to the viewport again, we want the entities back
        }

        /// <summary>
        /// Both removals skip their own redraw, so at most one viewport redraw happens, at the end.
        /// </summary>
        internal virtual void RemoveAllEntities(bool invalidate = true)
        {
            RemoveEntities(false);
            RemoveOctreeEntities(false);

            if (invalidate)
            {
                AppViewModel.InvalidateViewport(false);
            }
        }

        internal void RemoveFromAllVisuals()
        {
            // Iterates over a copy of the visuals and detaches this wrapper from each visual that
            // references it.
            CFDProject.CurrentCFDProject.AllCFDVisuals.ToList().ForEach(v => { if (v.SimulationWrapper == this) { v.SimulationWrapper = null; } });
        }

        /// <summary>
        /// Removes the octree entities from the viewport on the UI thread, and clears them if 'delete' is set to true.
        /// </summary>
        protected virtual void RemoveOctreeEntities(bool invalidate = true, bool delete = false)
        {
            // Removal runs on the UI thread. When delete is set, the list is nulled inside the
            // same callback, after the viewport has used it for removal.
            if (OctreeEntities != null)
            {
                InsightApp.InUIThread(() =>
                {
                    if (AppViewModel.Viewport != null)
                    {
                        AppViewModel.Viewport.AddRemoveEntitiesSync(OctreeEntities, false, invalidate);
                    }

                    if (delete)
                    {
                        OctreeEntities = null;
                    }
                });
            }
        }

        /// <summary>
        /// While the octree is adapting, adding is deferred to a one-shot AdaptionComplete handler
        /// that retries with a redraw.
        /// </summary>
        protected virtual void AddOctreeEntities(bool invalidate = true)
        {
            if (CanShowOctree)
            {
                if (Simulation.InAdaptionProcess)
                {
                    Simulation.AdaptionComplete += Simulation_AdaptionCompleteAddOctreeEntities;
                }
                else
                {
                    if (AppViewModel.Viewport != null)
                    {
                        AppViewModel.Viewport.AddRemoveEntities(OctreeEntities, Layer, true, invalidate);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes first, so each deferred add runs once for the adaption it waited on.
        /// </summary>
        private void Simulation_AdaptionCompleteAddOctreeEntities(object sender, EventArgs e)
        {
            Simulation.AdaptionComplete -= Simulation_AdaptionCompleteAddOctreeEntities;

            AddOctreeEntities(true);
        }

        /// <summary>
        /// Old octree entities leave the viewport first. New ones are generated and added only if
        /// an octree exists; otherwise OctreeEntities keeps the old list.
        /// </summary>
        internal void RefreshOctreeEntities()
        {
            RemoveOctreeEntities(false);

            if (Simulation.Octree != null)
            {
                OctreeEntities = Simulation.Octree.GetEntities(OctreeColor);
                AddOctreeEntities(true);
            }
        }

        /// <summary>
        /// Turning entities on regenerates everything except the octree entities, which are added
        /// from their existing list if they can be shown.
        /// </summary>
        internal void ShowEntities(bool on)
        {
            if (!on)
            {
                RemoveAllEntities(true);
            }
            else
            {
                GenerateEntities(false);
                AddAllEntities(true);
            }
        }

        #endregion

        #region Methods For Setting Simulation Conditions (Sets All Conditions)

        /// <summary>
        /// Nested inflows are flattened and duplicates removed before their conditions are appended
        /// to Simulation.BoundaryConditions. Subscribers to BoundaryConditionsSet are then
        /// notified.
        /// </summary>
        internal virtual void SetBoundaryConditions()
        {
            List<Inflow> allInflows = Inflow.ExpandList(Inflows).Distinct().ToList();

            Simulation.BoundaryConditions.AddRange(GetInflowBoundaryConditions(allInflows));
            FireBoundaryConditionsSet();
        }

        internal void FireBoundaryConditionsSet()
        {
            BoundaryConditionsSet?.Invoke(this, null);
        }

        /// <summary>
        /// Get a list of boundary conditions from a list of inflows
        /// </summary>
        internal List<BoundaryCondition> GetInflowBoundaryConditions(List<Inflow> inflows)
        {
            // One inflow can contribute several conditions. Order follows the input list, and an
            // empty list gives an empty result.
            List<BoundaryCondition> bcs = new List<BoundaryCondition>();
            foreach (Inflow inflow in inflows)
            {
                bcs.AddRange(inflow.CreateBoundaryConditions(Simulation));
            }
            return bcs;
        }

        /// <summary>
        /// Raised with null event arguments, and only when there are subscribers.
        /// </summary>
        internal void FireInitialConditionsSet()
        {
            InitialConditionsSet?.Invoke(this, null);
        }

        #endregion

        #region Result Methods

        /// <summary>
        /// Both collections are replaced with new ones built from the steady and transient variable
        /// lists, not updated in place.
        /// </summary>
        internal void SetObservableVariables()
        {
            ObservableVariables = new ObservableCollection<PostVariable>(GetSteadyVariables());
            TransientObservableVariables = new ObservableCollection<PostVariable>(GetTransientVariables());
        }

        /// <summary>
        /// Changes CSs for an entity to global values which takes care of all computations wild generating the object. We must reverse this when adding to the viewport.
        /// </summary>
        internal void TransformEntitiesToGlobalSystem(Entity entity)
        {
            // A single entity is wrapped in a list and goes through the list overload.
            this.TransformEntitiesToGlobalSystem(new List<Entity>() { entity });
        }

        /// <summary>
        /// Changes CSs for a list of entities to global values which takes care of all computations wild generating the object. We must reverse this when adding to the viewport.
        /// </summary>
        /// <typeparam name="T">Derived from Eyeshot.entities</typeparam>
        internal void TransformEntitiesToGlobalSystem<T>(List<T> entities) where T : Entity
        {
            // Before a viewport exists, the entities are left untransformed. Otherwise the
            // viewport rotates them by DomainAngleFromX.
            if (AppViewModel.Viewport != null)
            {
                AppViewModel.Viewport.TransformEntitiesToGlobalSystem(entities, this.DomainAngleFromX);
            }
        }

        #endregion
    }
}
