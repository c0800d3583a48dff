/*
 * Wraps a CFD simulation as a serializable, property-grid-facing analysis object. It exposes its
 * settings, mesh sizing, archive location and run state as attributed properties, and forwards
 * every change through the abstract NotifyChanged. The visibility setters for the domain, mesh and
 * guide check the simulation's readiness first and may generate, add, remove or refresh viewport
 * entities. The state, visible, octreeVisible and OctreeEntities values are shared between these
 * setters and the Visible getter. Subclasses supply the settings, mesh settings, domain angle,
 * owning container and naming behaviour.
 */
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Insight.Maths;
using Insight.UserInterface.Custom_Editors;
using Insight.Common;
using Insight.Common.Units;
using Insight.ViewModels;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Insight.Common.Interfaces;
using System.Runtime.Serialization;
using Insight.CFD.PostProcessing;
using Insight.Octrees;

namespace Insight.CFD
{
    /// <summary>
    /// This class encapsulates a <see cref="CFDSimulation">Simulation</see> so we can properly serialize the project for use and storage after the program is terminated.
    /// </summary>
    [Serializable]
    public abstract partial class CFDSimulationWrapper : IAnalysisObject, IUpToDate, ISerializable
    {
        #region Fields
        internal List<MonitorPointData> recordedMonitorPointData;
        internal List<MonitorLineData> recordedMonitorLineData;
        internal List<MonitorRegionData> recordedMonitorRegionData;

        private bool recovering; //set true when a wake event is being executed.
        private Exception SolveException; //stores any exception thrown by the "simulation" startup
        private bool inDeepRecovery; //Set to TRUE when a recovery file is found.
        private List<Entity> octreeEntities; //the entities used in showing the mesh
        private List<Geometry.Geometry> includedGeometry; //the included geometry
        private List<PorousRegion> includedPorousRegions; //the inlcuded porous regions
        private bool octreeVisible; //the visibility of the mesh
        private int octreeNumNodes; //the number of nodes in the mesh
        private bool meshGuideVisible; //the visiblity of the guide
        internal CFDSimulation simulation; //the simulation (<see cref="CFDSimulation">Simulation</see>)
        /// <summary>
        /// Backing value for DomainFrozen, which subclasses may override.
        /// </summary>
        private bool domainFrozen;
        private double progress; //the progress of the simulation
        private VolumeFraction expansionConcentration; //the concentration that causes the domain to expand
        private Fluid expansionFluid; //the fluid that causes the domain to expand
        /// <summary>
        /// Backing value for ArchiveException; the ArchivePathFound setter sets or clears it.
        /// </summary>
        private Exception archiveException;
        /// <summary>
        /// Backing value for PreInitialized, which gates turning on the mesh and the guide.
        /// </summary>
        private bool preInitialized;
        private DateTime? timeStarted;
        private DateTime? timeFinished;
        #endregion

        #region Properties
        #region Public Facing
        /// <summary>
        /// Reads the same state value as State, but writes go through SetState with its extra
        /// arguments instead of assigning the field directly.
        /// </summary>
        [DisplayName("Public State")]
        [Category("Information")]
        [Browsable(false)]
        public SimulationState PublicState
        {
            get => state;
            set
            {
                SetState(value, false, true);
                NotifyChanged(nameof(PublicState));
            }
        }
        /// <summary>
        /// The private setter assigns the field with no transition logic. It notifies State,
        /// PublicState and IsAwake because all three are read from this one value.
        /// </summary>
        [Browsable(false)]
        [Category("Information")]
        public SimulationState State
        {
            get => state;
            private set
            {
                state = value;
                NotifyChanged(nameof(State));
                NotifyChanged(nameof(PublicState));
                NotifyChanged(nameof(IsAwake));
            }
        }
        /// <summary>
        /// Both awake states count, so a simulation awake only for post-processing is still awake.
        /// </summary>
        [Browsable(false)]
        public bool IsAwake => State == SimulationState.AwakeForPost || State == SimulationState.AwakeForSolution;
        /// <summary>
        /// Holds the same condition as IsAwake, for internal callers that ask whether results can
        /// be shown.
        /// </summary>
        internal bool CanShowResults => State == SimulationState.AwakeForPost || State == SimulationState.AwakeForSolution;
        [DisplayName("Name")]
        [Category("Information")]
        [PropertyOrder(1)]
        [Description("A descriptive name of the simulation.")]
        public string SimulationName
        {
            get => simulationName;
            set
            {
                simulationName = value;
                NotifyChanged(nameof(SimulationName));
                // nameof on the interface member yields "Name", so bindings to the interface name
                // refresh along with SimulationName.
                NotifyChanged(nameof(IAnalysisObject.Name));
            }
        }
        [Browsable(false)]
        internal Guid ID => id;
        [Category("Appearance")]
        [Description("The visibility of the simulation, and connected components, in the main window.")]
        public bool? Visible
        {
            // Three-valued result: while the mesh is shown, it returns true only if visible is
            // true and otherwise null. For example, octreeVisible true with visible false reads as
            // null; with the mesh hidden the stored value is returned as is.
            get => octreeVisible ? (visible == true ? true : null) : visible;
            set
            {
                // Only turning visibility on needs a computed domain. A null domain or a
                // zero-length size aborts with a message and leaves every flag unchanged.
                if (value == true)
                {
                    if (Domain == null || Domain.Size.Length == 0)
                    {
                        InsightApp.IssueInfo("The simulation domain has not yet been calculated, so it cannot be visualized.", "Domain Visualization");
                        return;
                    }
                }
                visible = value;
                // Only true shows the entities; both false and null hide them.
                ShowEntities(value == true);
                // The mesh flag is cleared through the field, so the OctreeVisible setter's checks
                // and its entity removal do not run on this path; only the notification is raised.
                if (OctreeVisible)
                {
                    octreeVisible = false;
                    NotifyChanged(nameof(OctreeVisible));
                }
                NotifyChanged(nameof(Visible));
            }
        }
        [Browsable(false)]
        public bool IsUpToDate
        {
            get => isUpToDate;
            set { isUpToDate = value; NotifyChanged(nameof(IsUpToDate)); }
        }
        /// <summary>
        /// Null means mesh entities have not been generated; OctreeColor and CanShowOctree test for
        /// this.
        /// </summary>
        [Browsable(false)]
        internal List<Entity> OctreeEntities { get => octreeEntities; set { octreeEntities = value; } }
        [DisplayName("Inflows")]
        [Category("Information")]
        [PropertyOrder(7)]
        [Description("The inflows used in this simulation.")]
        [Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
        [ReadOnly(true)]
        public virtual List<Inflow> Inflows
        {
            get { return inflows; }
            set { inflows = value; }
        }
        [DisplayName("Geometry")]
        [Category("Information")]
        [PropertyOrder(6)]
        [Description("The geometry used in this simulation.")]
        [Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
        [ReadOnly(true)]
        public List<Geometry.Geometry> IncludedGeometry
        {
            get
            {
                // Seeded on first read from the current project's enabled geometry. Every read
                // returns a new list filtered again by Enabled, so editing the returned list does
                // not change the stored one, and disabled items in a list that was set are hidden.
                if (includedGeometry == null) includedGeometry = Project.Current.Geometry.Where((g => g.Enabled)).ToList();
                return includedGeometry.Where(g => g.Enabled).ToList();
            }
            set
            {
                includedGeometry = value;
            }
        }
        [DisplayName("Porous Regions")]
        [Category("Information")]
        [PropertyOrder(6)]
        [Description("The porous regions used in this simulation.")]
        [Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
        [ReadOnly(true)]
        public List<PorousRegion> IncludedPorousRegions
        {
            get
            {
                // Unlike IncludedGeometry, null is not cached: each read falls back to all porous
                // regions of the current CFD project, with no Enabled filter. A list that was set
                // is returned itself.
                if (includedPorousRegions != null) return includedPorousRegions;
                else return CFDProject.CurrentCFDProject.PorousRegions.ToList();
            }
            set
            {
                includedPorousRegions = value;
            }
        }
        [Browsable(false)]
        public StickyNoteCollection StickyNotes
        {
            get { return stickyNotes; }
            set
            {
                stickyNotes = value;
                NotifyChanged(nameof(StickyNotes));
            }
        }
        [DisplayName("Mesh Color")]
        [Category("Mesh")]
        [PropertyOrder(2)]
        [Description("The color of the mesh in the main window.")]
        public System.Drawing.Color OctreeColor { get => octreeColor;
            set
            {
                octreeColor = value;
                NotifyChanged(nameof(OctreeColor));
                // Existing mesh entities are recoloured and the viewport redrawn only if they have
                // been generated; otherwise the colour is only stored.
                if (OctreeEntities != null)
                {
                    OctreeEntities.ForEach(e => e.Color = octreeColor);
                    AppViewModel.InvalidateViewport();
                }
            }
        }
        [Category("Mesh")]
        [DisplayName("Mesh Visible")]
        [PropertyOrder(1)]
        [Description("The visibility of the mesh in the main window.")]
        public bool OctreeVisible
        {
            get => octreeVisible;
            set
            {
                // Turning the mesh on needs both PreInitialized and the Initialized status flag.
                // Turning it off is always allowed.
                if (value && (!PreInitialized || !Simulation.Status.HasFlag(SimulationStatus.Initialized)))
                {
                    InsightApp.IssueInfo("The mesh has not yet been calculated, so it cannot be visualized.", "Mesh Visualization");
                    return;
                }
                octreeVisible = value;
                // Hiding the mesh turns an indeterminate (null) visibility into false, so Visible
                // then reads false rather than null.
                if (!octreeVisible && !visible.HasValue) visible = false;
                NotifyChanged(nameof(OctreeVisible));
                NotifyChanged(nameof(Visible));
                if (octreeVisible)
                {
                    // Three paths. If entities exist and the simulation is ready, they are added.
                    // If the simulation is awake with no entities, they are generated, then added.
                    // If it is not awake and not crashed, AwakeForPost is requested and nothing is
                    // added in this call.
                    if (CanShowOctree)
                    {
                        AddOctreeEntities();
                        return;
                    }
                    else if (!IsCrashed)
                    {
                        // When awake with entities that CanShowOctree rejects, for example during
                        // adaption, or when crashed, the flag stays on but nothing is added here.
                        if (IsAwake)
                        {
                            if (OctreeEntities == null)
                            {
                                GenerateOctreeEntities();
                                AddOctreeEntities();
                                return;
                            }
                        }
                        else SetState(SimulationState.AwakeForPost);
                    }
                }
                else
                {
                    RemoveOctreeEntities(true, false);
                }
            }
        }
        [Category("Mesh")]
        [DisplayName("Number of Nodes")]
        [PropertyOrder(3)]
        [Description("The number of computational nodes in the mesh.")]
        [ReadOnly(true)]
        public int OctreeNumNodes
        {
            get { return octreeNumNodes; }
            set { octreeNumNodes = value; NotifyChanged(nameof(OctreeNumNodes)); }
        }
        [DisplayName("Smallest cell")]
        [Category("Mesh Sizing")]
        [PropertyOrder(3)]
        [Description("The size of the smallest cells in the mesh.")]
        [ReadOnly(true)]
        public LengthPoint CellSizeSmallest
        {
            // Returns null without mesh settings. At 0.1 or above the value uses the default unit;
            // below it, the same number is tagged as millimetres. Example: 0.25 gives new
            // LengthPoint(0.25), while 0.05 gives new LengthPoint(0.05, LengthUnit.mm).
            get
            {
                if (OctreeSettings == null) return null;
                if (OctreeSettings.MinimumEdgeLength >= 0.1) return new LengthPoint(OctreeSettings.MinimumEdgeLength);
                return new LengthPoint(OctreeSettings.MinimumEdgeLength, LengthUnit.mm);
            }
        }
        /// <summary>
        /// This and the following sizing properties return null without mesh settings and build a
        /// new LengthPoint on each read.
        /// </summary>
        [DisplayName("Smallest cell (initial)")]
        [Category("Mesh Sizing")]
        [PropertyOrder(4)]
        [Description("The size of the smallest cells in the initial mesh.")]
        [ReadOnly(true)]
        public LengthPoint CellSizeSmallestInitial => (OctreeSettings != null) ? new LengthPoint(OctreeSettings.MinimumInitialEdgeLength) : null;
        [DisplayName("Boundary Layer")]
        [Category("Mesh Sizing")]
        [PropertyOrder(5)]
        [Description("The distance from the bottom of the domain to the top of the first cell.")]
        [ReadOnly(true)]
        public LengthPoint CellSizeBoundaryLayer => (OctreeSettings != null) ? new LengthPoint(OctreeSettings.BoundaryLayerInitialSize) : null;
        [DisplayName("Largest cell")]
        [Category("Mesh Sizing")]
        [PropertyOrder(5)]
        [Description("The size of the largest cell in the mesh.")]
        [ReadOnly(true)]
        public LengthPoint CellSizeLargest => (OctreeSettings != null) ? new LengthPoint(OctreeSettings.VoxelMaxSize) : null;
        [DisplayName("Guide Visible")]
        [Category("Information")]
        [PropertyOrder(4)]
        [Description("The visibility of the coordinate guide in the main window.")]
        public bool MeshGuideVisible
        {
            get => meshGuideVisible;
            set
            {
                // The guide needs only PreInitialized, a weaker condition than the mesh, which
                // also requires the Initialized flag.
                if (value && !PreInitialized)
                {
                    InsightApp.IssueInfo("The domain has not yet been calculated, so the guide cannot be visualized.", "Mesh Guide Visualization");
                    return;
                }
                meshGuideVisible = value;
                NotifyChanged(nameof(MeshGuideVisible));
                // Entities are refreshed only when Visible is exactly true; the null state shown
                // while the mesh is visible skips the refresh.
                if (Visible == true) { RefreshEntities(false); }
            }
        }
        [Browsable(false)]
        public CFDSimulation Simulation
        {
            get => simulation;
            set
            {
                simulation = value;
                NotifyChanged(nameof(Simulation));
                // Events are hooked on every non-null assignment; assigning null only stores and
                // notifies.
                if (simulation != null) HookUpEvents();
            }
        }
        [Browsable(false)]
        internal virtual bool DomainFrozen { get => domainFrozen; set { domainFrozen = value; } }
        [Category("Information")]
        [PropertyOrder(2)]
        [Description("The bounding box showing the domain of the simulation.")]
        [Editor(typeof(BoundingBoxEditor), typeof(BoundingBoxEditor))]
        public BoundingBox Domain
        {
            get => domain;
            // Storing the domain and raising notifications are left to HandleUpdateToDomain.
            set => HandleUpdateToDomain(value);
        }
        [Browsable(false)]
        internal LengthPoint3D InternalPoint { get; set; }
        [DisplayName("Domain Size")]
        [Category("Information")]
        [PropertyOrder(3)]
        [Description("The size of the domain of the simulation.")]
        public LengthPoint3D DomainSize
        {
            get
            {
                // The domain size is reported in meters; with no domain the property is null.
                if (domain != null) return new LengthPoint3D(domain.Size.X, domain.Size.Y, domain.Size.Z, LengthUnit.meters);
                return null;
            }
        }
        [Category("Models")]
        [DisplayName("Turbulence")]
        [PropertyOrder(9)]
        [Description("The turbulence model used in the simulation.")]
        public string TurbulenceModelString
        {
            get
            {
                // LRRIP and LRRIPOmega share one label, and any model not listed reads as "None".
                switch (Settings.TurbulenceModel)
                {
                    case TurbulenceModels.Laminar: return "Laminar";
                    case TurbulenceModels.StandardKEpsilon: return "k-ε, 2-Eqn EVM";
                    case TurbulenceModels.SST: return "SST, 2-Eqn EVM";
                    case TurbulenceModels.LRRIP: return "LRR-IP, 7-Eqn RSM";
                    case TurbulenceModels.LRRIPOmega: return "LRR-IP, 7-Eqn RSM";
                    case TurbulenceModels.LRRQI: return "LRR-QI, 7-Eqn RSM";
                    case TurbulenceModels.SSG: return "SSG, 7-Eqn RSM";
                    case TurbulenceModels.BSL: return "BSL, 7-Eqn RSM";
                    default: return "None";
                }
            }
        }
        /// <summary>
        /// Subclasses supply the settings objects; the turbulence label and the mesh sizing
        /// properties read them.
        /// </summary>
        public abstract CFDSettings Settings { get; set; }
        public abstract Octrees.CFDOctreeSettings OctreeSettings { get; set; }
        [Browsable(false)]
        internal abstract double DomainAngleFromX { get; }
        [Category("Wind Conditions")]
        [DisplayName("Air Temperature")]
        [ReadOnly(true)]
        [Description("The ambient temperature of the air.")]
        public virtual Temperature AmbientTemperature { get => ambientTemperature; set { ambientTemperature = value; NotifyChanged(nameof(AmbientTemperature)); } }
        /// <summary>
        /// Rotates about Z by the domain angle converted from degrees, for example 90 to π/2. A new
        /// Rotation is built on each read.
        /// </summary>
        [Browsable(false)]
        internal Rotation RotationToGlobal => new(Utilities.deg2rad(DomainAngleFromX), Vector3D.AxisZ);
        [Browsable(false)]
        internal abstract IEnumerable<CFDSimulationWrapper> Container { get; }
        /// <summary>
        /// All conditions must hold: entities generated, mesh flag on, simulation present, not
        /// adapting, and Initialized set.
        /// </summary>
        [Browsable(false)]
        public bool CanShowOctree => OctreeEntities != null && OctreeVisible && Simulation != null && !Simulation.InAdaptionProcess && Simulation.Status.HasFlag(SimulationStatus.Initialized);
        /// <summary>
        /// Every simulation draws into the viewport's shared simulations layer.
        /// </summary>
        [Browsable(false)]
        internal devDept.Eyeshot.Layer Layer => AppViewModel.Viewport.SimulationsLayer;
        [Browsable(false)]
        internal List<Entity> Entities { get; set; }
        [Browsable(false)]
        public double Progress { get => progress; set { progress = value; NotifyChanged(nameof(Progress)); } }
        [Browsable(false)]
        public string Message
        {
            get => message;
            set { message = value; NotifyChanged(nameof(Message)); }
        }
        [Browsable(false)]
        public ObservableCollection<PostVariable> ObservableVariables { get; set; }
        [Browsable(false)]
        public ObservableCollection<PostVariable> TransientObservableVariables { get; set; }
        [Browsable(false)]
        internal Dictionary<MonitorPoint, MonitorPointData> MonitorPointDataDict { get; set; }
        [Browsable(false)]
        internal Dictionary<float, List<MonitorPointData>> TransientMonitorPointData { get; set; }
        [Browsable(false)]
        internal Dictionary<MonitorLine, MonitorLineData> MonitorLineDataDict { get; set; }
        [Browsable(false)]
        internal Dictionary<MonitorRegion, MonitorRegionData> MonitorRegionDataDict { get; set; }
        [Browsable(false)]
        internal Dictionary<float, List<MonitorLineData>> TransientMonitorLineData { get; set; }
        [Browsable(false)]
        internal Dictionary<float, List<MonitorRegionData>> TransientMonitorRegionData { get; set; }
        [DisplayName("Expansion Concentration")]
        [Category("Mesh")]
        [PropertyOrder(6)]
        [Description("The concentration that causes the domain to expand.")]
        [ReadOnly(true)]
        public virtual VolumeFraction ExpansionConcentration { get => expansionConcentration; set { expansionConcentration = value; NotifyChanged(nameof(ExpansionConcentration)); } }
        [Category("Mesh")]
        [DisplayName("Expansion Fluid")]
        [PropertyOrder(5)]
        [Description("The fluid component that causes the domain to expand.")]
        [ReadOnly(true)]
        public virtual Fluid ExpansionFluid { get => expansionFluid; set { expansionFluid = value; NotifyChanged(nameof(ExpansionFluid)); } }
        /// <summary>
        /// Each command getter builds a new DelegateCommand on every read. ResumeSimulationCommand
        /// calls Start, the same as StartSimulationCommand.
        /// </summary>
        [Browsable(false)]
        public ICommand ViewInControllerCommand => new DelegateCommand((o => ViewInController(o)));
        [Browsable(false)]
        public ICommand StartSimulationCommand => new DelegateCommand((o => Start(o)));
        [Browsable(false)]
        public ICommand StopSimulationCommand => new DelegateCommand((o => Stop(o)));
        [Browsable(false)]
        public ICommand PauseSimulationCommand => new DelegateCommand((o => Pause(o)));
        [Browsable(false)]
        public ICommand ResumeSimulationCommand => new DelegateCommand((o => Start(o)));
        [Browsable(false)]
        public ICommand ResetSimulationCommand => new DelegateCommand((o => Reset(o)));
        [Browsable(false)]
        public ICommand ToggleGridCommand => new DelegateCommand((o => ToggleGrid(o)));
        [Browsable(false)]
        public ICommand CopyImbalanceDataToClipboardCommand => new DelegateCommand((o => CopyImbalanceDataToClipboard(o)));
        [Browsable(false)]
        public ICommand ShowIncludedGeometryCommand => new DelegateCommand((o => ShowIncludedGeometry(o)));
        [Browsable(false)]
        public ICommand ShowIncludedInflowsCommand => new DelegateCommand((o => ShowIncludedInflows(o)));
        [Browsable(false)]
        public ICommand CopyCrashDataCommand => new DelegateCommand((o => CopyCrashData(o)));
        [Browsable(false)]
        public ICommand RemoveCommand => new DelegateCommand((o => Remove(o)));
        /// <summary>
        /// Membership is tested against the container that the subclass supplies.
        /// </summary>
        [Browsable(false)]
        internal virtual bool InProject => Container.Contains(this);
        [Browsable(false)]
        internal bool IsCrashed => Simulation != null && Simulation.Status.HasFlag(SimulationStatus.Crashed);
        /// <summary>
        /// The transport equation keys with d and P appended. Duplicates are possible here;
        /// MinimumScalarPostVariables removes them.
        /// </summary>
        [Browsable(false)]
        internal virtual List<Scalar> MinimumScalarInfo => Simulation.TransportEquations.Keys.Concat(new List<Scalar>(2) { Scalar.d, Scalar.P }).ToList();
        [Browsable(false)]
        internal virtual List<Scalar> MinimumScalarPostVariables
        {
            get
            {
                // Joins the minimum scalars, the base scalars of the observable variables and any
                // multi-component assignments. Distinct keeps the first occurrence, so the minimum
                // scalars stay at the front.
                List<Scalar> retList = new();
                retList.AddRange(MinimumScalarInfo);
                if (ObservableVariables != null)
                {
                    retList.AddRange(ObservableVariables.Select(pvar => pvar.BaseScalar));
                }
                if (Simulation.MultiComponentScalarAssignments != null && Simulation.MultiComponentScalarAssignments.Count > 0)
                {
                    retList.AddRange(Simulation.MultiComponentScalarAssignments.Values);
                }
                return retList.Distinct().ToList();
            }
        }
        [Browsable(false)]
        internal DispatcherTimer StateTimer { get; set; }
        [Browsable(false)]
        internal DateTime LastActive { get; set; }
        [Browsable(false)]
        internal bool LockState { get; set; }
        [Browsable(false)]
        internal bool KeepAwake { get; set; }
        /// <summary>
        /// A state change needs an unlocked, initialized simulation that is not running. An
        /// Initializing simulation is not blocked here, although IsRunning counts it as running.
        /// </summary>
        [Browsable(false)]
        internal bool CanSetState => !LockState && Simulation != null && Simulation.Status.HasFlag(SimulationStatus.Initialized) && !Simulation.Status.HasFlag(SimulationStatus.Running);
        /// <summary>
        /// Archiving needs a project path that is set and a file that exists on disk.
        /// </summary>
        [Browsable(false)]
        internal bool CanArchive => !string.IsNullOrEmpty(Project.Current.ProjectPath) && File.Exists(Project.Current.ProjectPath);
        [Browsable(false)]
        internal bool ArchiveDataCurrent { get; set; }
        [Browsable(false)]
        public string ArchivePath { get; set; }
        [Browsable(false)]
        public bool ArchivePathFound
        {
            // A complete simulation also needs a non-empty ArchivePath. The setter reads back
            // through this getter, so setting true on a complete simulation with an empty path
            // still reads false and records the "Data Not Found" exception.
            get => IsComplete ? archivePathFound && !string.IsNullOrEmpty(ArchivePath) : archivePathFound;
            set
            {
                archivePathFound = value;
                NotifyChanged(nameof(ArchivePathFound));
                if (!ArchivePathFound)
                {
                    ArchiveException = new Exception($"Data Not Found. Expected File Location: {ArchivePath}");
                }
                else if (ArchiveException != null) ArchiveException = null;
            }
        }
        [Browsable(false)]
        public Exception ArchiveException { get => archiveException; set { archiveException = value; NotifyChanged(nameof(ArchiveException)); } }
        [DisplayName("Data Location")]
        [Category("Information")]
        [PropertyOrder(5)]
        [Description("The location of the simulation data")]
        public string DataLocation => Path.GetFileName(ArchivePath);
        /// <summary>
        /// Data is reachable when the current project is not a solver file, when the archive path
        /// equals the project path, or when the scheduler has this simulation queued.
        /// </summary>
        [Browsable(false)]
        public bool AccessibleToProject => !CFDProject.CurrentCFDProject.IsSolverFile || ArchivePath == CFDProject.CurrentCFDProject.ProjectPath || CFDProject.CurrentCFDProject.Scheduler.IsInQueue(this);
        /// <summary>
        /// An archive error blocks data access only while the simulation is asleep.
        /// </summary>
        [Browsable(false)]
        public bool CanAccessData => AccessibleToProject && IsComplete && (IsAwake || ArchiveException == null);
        /// <summary>
        /// A simulation with no dependency counts as accessible.
        /// </summary>
        [Browsable(false)]
        public bool DependencyAccessibleToProject => Dependency == null || Dependency.AccessibleToProject;
        [Browsable(false)]
        internal bool InStateTransition { get; set; }
        [Browsable(false)]
        internal bool PreInitialized { get => preInitialized; set { preInitialized = value; NotifyChanged(nameof(PreInitialized)); } }
        internal bool IsComplete => Simulation != null && Simulation.Status.HasFlag(SimulationStatus.Complete);
        internal bool HasStarted => Simulation != null && Simulation.Status.HasFlag(SimulationStatus.Started);
        /// <summary>
        /// Initializing counts as running as well as Running.
        /// </summary>
        internal bool IsRunning => Simulation != null && (Simulation.Status.HasFlag(SimulationStatus.Running) || Simulation.Status.HasFlag(SimulationStatus.Initializing));
        [DisplayName("Created")]
        [Category("Time Stamps")]
        [Description("The UTC time that the simulation was created.")]
        [ReadOnly(true)]
        public DateTime TimeCreated { get => timeCreated; set { timeCreated = value; NotifyChanged(nameof(TimeCreated)); } }
        #endregion
        #endregion

        #region Initialize & Setup & Clone

        /// <summary>
        /// Changes the name of the simulation
        /// </summary>
        /// <param name="prefix">The title that replaces "Copy of ..."</param>
        internal abstract void SetDefaultName(string prefix = "", string suffix = "");
        /// <summary>
        /// Sets the initial conditions of the simulation
        /// </summary>
        internal abstract void SetInitialConditions();
        #endregion

        #region UI Notifiers
        /// <summary>
        /// Every setter in this class routes its change notifications through this; subclasses
        /// decide how they are raised.
        /// </summary>
        internal abstract void NotifyChanged(string propertyName);
        #endregion


        #region Simulation Data Accessors
        /// <summary>
        /// Subclasses supply the steady and transient post-processing variables.
        /// </summary>
        internal abstract List<PostVariable> GetSteadyVariables();
        internal abstract List<PostVariable> GetTransientVariables();
        #endregion

        #region Tool Tip
        /// <summary>
        /// Subclasses build the summary text.
        /// </summary>
        public abstract string ToolTipSummary { get; }
        #endregion
    }
}
