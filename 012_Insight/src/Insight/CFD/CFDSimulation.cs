/*
 * Holds the state of one CFD simulation and assembles its set of equations and fields. The
 * settings-based constructor records the domain, runs SetUpSimluation to register momentum,
 * pressure-correction, turbulence, species, energy, output and optional physics-model fields, then
 * builds the octree. Transport equations are kept in a dictionary keyed by scalar and
 * non-transport fields in a list; both Add methods hand back an existing entry rather than adding
 * a duplicate. SetStatus moves a flag-based status through scheduling, running and end states
 * while starting and stopping a stopwatch. SmoothInitialField blends a smoothed starting field
 * back toward the raw one according to wall distance.
 */
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization;
using Insight.Common;
using Ionic.Zlib;
using Ionic.Zip;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Insight.CFD
{
    using DXD = devDept;
    using System.Collections;
    using System.Collections.Concurrent;

    /// <summary>
    /// Settings particular to a singular CFD simulations. Assigned when the 
    /// CFD simulation is created.
    /// </summary>
    [Serializable]
    public partial class CFDSimulation : INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// Backing field for Octree; assign through the property so the octree gets its
        /// back-reference to this simulation.
        /// </summary>
        private Octrees.CFDOctree octree;

        internal const float EnthalpyTemperatureReference = 273.15f;
        internal const float EnthalpyTemperatureIncrement = 100;

        /// <summary>
        /// Field initializers run in every constructor, including the serialization one, so each
        /// instance starts with a newly generated identifier.
        /// </summary>
        private Guid id = Guid.NewGuid();

        internal byte[] SerializedOctreeCompressedStream { get; set; }

        [Browsable(false)]
        internal Guid ID { get { return id; } }

        [Browsable(false)]
        public Octrees.CFDOctree Octree
        {
            get { return octree; }
            // Sets the back-reference only for a non-null octree and raises the change
            // notification on every assignment, even if the value is unchanged.
            set
            {
                octree = value;
                if (octree != null)
                {
                    octree.AssociatedSimulation = this;
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Octree");
            }
        }
        private SimulationStatus status;
        [Browsable(false)]
        public SimulationStatus Status
        {
            get { return status; }
            // Every assignment raises PropertyChanged, so each compound flag operation in
            // SetStatus produces its own notification.
            set
            {
                status = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Status");
            }
        }

        /// <summary>
        /// Read through AssociatedWrapper on each access, so IsTransient, IsSteady and the model
        /// setup all throw if no wrapper has been assigned yet.
        /// </summary>
        [Browsable(false)]
        public CFDSettings Settings { get { return AssociatedWrapper.Settings; } }

        private List<BoundaryCondition> boundaryConditions = new List<BoundaryCondition>();
        [Browsable(false)]
        public List<BoundaryCondition> BoundaryConditions { get { return boundaryConditions; } set { boundaryConditions = value; } }
        
        internal Dictionary<Scalar, InitialCondition> initialConditions = new Dictionary<Scalar, InitialCondition>();
        [Browsable(false)]
        internal Dictionary<Scalar, InitialCondition> InitialConditions { get { return initialConditions; } set { initialConditions = value; } }

        internal Dictionary<Scalar, TransportEquation> transportEquations = new Dictionary<Scalar, TransportEquation>();
        [Browsable(false)]
        public Dictionary<Scalar, TransportEquation> TransportEquations
        {
            get { return transportEquations; }
            set { transportEquations = value; }
        }
        /// <summary>
        /// Each of these derived lists is rebuilt on every call, so changes made to a returned list
        /// do not reach the simulation.
        /// </summary>
        [Browsable(false)]
        public List<Scalar> TransportScalars { get { return TransportEquations.Keys.ToList(); } }
        /// <summary>
        /// Throws if NonTransportScalarFields is still null, which holds until AddNonTransportField
        /// first creates the list.
        /// </summary>
        [Browsable(false)]
        public List<Scalar> NonTransportScalars { get { return NonTransportScalarFields.Select(f => f.ThisScalar).ToList(); } }
        [Browsable(false)]
        public List<Scalar> AllScalars { get { return TransportScalars.Concat(NonTransportScalars).ToList(); } }
        /// <summary>
        /// Lists transport equations first and non-transport fields after them; this compiles
        /// because a TransportEquation is a ScalarField.
        /// </summary>
        [Browsable(false)]
        public List<ScalarField> AllScalarFields { get { return TransportEquations.Values.ToList().Concat(NonTransportScalarFields).ToList(); } }

        [Browsable(false)]
        internal TurbulenceModel TurbulenceModel { get; set; }
        [Browsable(false)]
        internal CombustionModel CombustionModel { get; set; }
        [Browsable(false)]
        internal SootModel SootModel { get; set; }
        [Browsable(false)]
        internal RadiationModel RadiationModel { get; set; }
        [Browsable(false)]
        internal SpectralModel SpectralModel { get; set; }

        /// <summary>
        /// Created lazily by AddNonTransportField; there is no initializer here.
        /// </summary>
        public List<ScalarField> NonTransportScalarFields { get; set; }
        [Browsable(false)]
        internal IterativeSolver Solver { get; set; }
        [Browsable(false)]
        internal IterativeSolver SIPSolver { get; set; }

        private int outerIteration;

        [Browsable(false)]
        public int OuterIteration
        {
            get { return outerIteration; }
            set
            {
                outerIteration = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "OuterIteration");
            }
        }

        internal int PressureCorrectionLoop { get; set; }

        [Browsable(false)]
        internal int CompletedOuterIterations { get; set; }

        private int timeStep;
        [Browsable(false)]
        public int TimeStep
        {
            get { return timeStep; }
            set { timeStep = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "TimeStep"); }
        }

        [Browsable(false)]
        internal int CompletedTimeSteps { get; set; }

        [Browsable(false)]
        internal float InitialTimeStep { get; set; }

        /// <summary>
        /// For a steady simulation the getter creates an empty dictionary on first read; for a
        /// transient one it stays null until something assigns it.
        /// </summary>
        private Dictionary<SimulationRecord, string> savedTimeData;
        [Browsable(false)]
        public Dictionary<SimulationRecord, string> SavedTimeData
        {
            get
            {
                if (savedTimeData == null && IsSteady) savedTimeData = new Dictionary<SimulationRecord, string>();
                return savedTimeData;
            }
            set { savedTimeData = value; }
        }

        /// <summary>
        /// Unlike HasSavedTimeData, this does not check the temporal mode, so a steady simulation
        /// with stored records also reports true.
        /// </summary>
        [Browsable(false)]
        public bool HasTransientData { get { return SavedTimeData != null && SavedTimeData.Count > 0; } }

        [Browsable(false)]
        internal Dictionary<SimulationRecord, byte[]> UnsavedTransientData { get; set; }
        [Browsable(false)]
        internal Action SaveTransientAction { get; set; }

        public bool HasSavedTimeData { get { return IsTransient && SavedTimeData != null && SavedTimeData.Count > 0; } }

        private float elapsedTime;

        [Browsable(false)]
        public float ElapsedTime
        {
            get { return elapsedTime; }
            set
            {
                elapsedTime = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ElapsedTime");
            }
        }

        private bool abruptChange;
        [Browsable(false)]
        internal bool AbruptChange
        {
            get { return abruptChange; }
            set { abruptChange = value; }
        }

        private float currentTimeIncrement;
        [Browsable(false)]
        public float CurrentTimeIncrement
        {
            get { return currentTimeIncrement; }
            set { currentTimeIncrement = value; }
        }

        private float oldTimeIncrement;
        [Browsable(false)]
        public float OldTimeIncrement
        {
            get { return oldTimeIncrement; }
            set { oldTimeIncrement = value; }
        }

        [Browsable(false)]
        public bool IsSteady { get { return !IsTransient; } }
        [Browsable(false)]
        public bool IsTransient { get { return Settings.TemporalDiscretization != TemporalDiscretization.Steady; } }
        /// <summary>
        /// The energy equation is keyed by Scalar.h, so this is true only once SetUpSimluation or
        /// another caller has added that equation.
        /// </summary>
        internal bool HasEnergyEquation { get { return TransportEquations.ContainsKey(Scalar.h); } }
        /// <summary>
        /// Depends only on whether a combustion model is selected in the settings, not on whether
        /// CombustionModel has been constructed.
        /// </summary>
        internal bool HasTemperatureDependentCp { get { return Settings.CombustionModel != CombustionModels.None; } }

        [Browsable(false)]
        public bool IsInitialized { get { return Status.HasFlag(SimulationStatus.Initialized); } }

        /// <summary>
        /// Returns one more than the number of transport equations plus non-transport fields, and
        /// throws if NonTransportScalarFields is null.
        /// </summary>
        [Browsable(false)]
        internal int NumScalars { get { return TransportEquations.Count + NonTransportScalarFields.Count + 1; } }

        [Browsable(false)]
        internal CFDSimulationWrapper AssociatedWrapper { get; set; }

        internal float AmbientPressure { get { return Fluid.NormalPressure; } }
        internal float AmbientTemperature { get { return (float)AssociatedWrapper.AmbientTemperature.Value; } }

        #region Timing

        /// <summary>
        /// Starts unsignaled; it is excluded from default serialization.
        /// </summary>
        [NonSerialized]
        internal AutoResetEvent AutoResetEvent = new AutoResetEvent(false);

        [Browsable(false)]
        internal CFDFlowController Controller = new CFDFlowController();

        /// <summary>
        /// The setter also calls NotifyTimingsChanged, so every timing percentage that divides by
        /// solutionTime is re-announced.
        /// </summary>
        private TimeSpan solutionTime;
        public TimeSpan SolutionTime
        {
            get { return solutionTime; }
            set { solutionTime = value; NotifyTimingsChanged(); }
        }
        /// <summary>
        /// InitializationTime is added on top of SolutionTime, so initialization is not counted as
        /// part of solving.
        /// </summary>
        public TimeSpan TotalSolutionTime { get { return SolutionTime + InitializationTime; } }
        /// <summary>
        /// Adds up the Ticks of every equation's span, so the total can exceed wall-clock time if
        /// equations were set up in parallel.
        /// </summary>
        public TimeSpan TransportEquationSetupTime { get { return new TimeSpan(TransportEquations.Values.Sum(e => e.SetupTimeSpan.Ticks)); } }
        public TimeSpan TransportEquationSolveTime { get { return new TimeSpan(TransportEquations.Values.Sum(e => e.SolverTimeSpan.Ticks)); } }
        public TimeSpan MeshAdaptionTime { get; set; }

        /// <summary>
        /// Rolling window holding the most recent iteration durations, at most five of them.
        /// </summary>
        private Queue<TimeSpan> recordedIterationTimes { get; set; }

        private TimeSpan iterationTime = TimeSpan.Zero;
        public TimeSpan IterationTime
        {
            get { return iterationTime; }
            // Each assignment appends to the window and drops the oldest entry once there are six.
            // For example, after 1, 2, 3, 4, 5 s and then 6 s, the window holds 2 through 6 s and
            // SmoothedIterationTime is 4.
            set
            {
                iterationTime = value;
                if (recordedIterationTimes == null) recordedIterationTimes = new Queue<TimeSpan>(5);
                recordedIterationTimes.Enqueue(iterationTime);
                if (recordedIterationTimes.Count > 5) recordedIterationTimes.Dequeue();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IterationTime");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SmoothedIterationTime");
            }
        }

        /// <summary>
        /// Returns 0 before the first IterationTime assignment; once the queue exists it always
        /// holds at least one entry, so Average never sees an empty sequence.
        /// </summary>
        public double SmoothedIterationTime { get { return recordedIterationTimes == null ? 0 : recordedIterationTimes.Average(ts => ts.TotalSeconds); } }

        public TimeSpan IterationStart { get; set; }

        /// <summary>
        /// Started when the status becomes Running and stopped on Paused, Complete, Incomplete or
        /// Crashed; it is never reset here, so it keeps accumulating across runs.
        /// </summary>
        private Stopwatch watch = new Stopwatch();

        public TimeSpan InitializationTime { get; set; }

        /// <summary>
        /// Each share is measured against solutionTime alone; with zero ticks it returns 0 rather
        /// than dividing. For example, 50 setup ticks out of 200 solution ticks gives 25.
        /// </summary>
        public double TransportEquationSetupPercentage { get { return solutionTime.Ticks == 0 ? 0 : (100 * TransportEquationSetupTime.Ticks) / (double)solutionTime.Ticks; } }
        public double TransportEquationSolvePercentage { get { return solutionTime.Ticks == 0 ? 0 : (100 * TransportEquationSolveTime.Ticks) / (double)solutionTime.Ticks; } }
        public double MeshAdaptionPercentage { get { return solutionTime.Ticks == 0 ? 0 : (100 * MeshAdaptionTime.Ticks) / (double)solutionTime.Ticks; } }
        /// <summary>
        /// The remainder after the three measured shares, so it is 100 when solutionTime is zero.
        /// </summary>
        public double OtherTimePercentage { get { return 100 - TransportEquationSetupPercentage - TransportEquationSolvePercentage - MeshAdaptionPercentage; } }
        #endregion

        internal bool IsMultiComponent { get { return Settings.Fluid is VariableCompositionFluidMixture; } }

        internal Dictionary<Fluid, Scalar> MultiComponentScalarAssignments { get; set; }
        internal Dictionary<Scalar, List<Inflow>> AdaptionTransportScalars { get; set; }

        internal BoundingBox Domain { get; set; }

        /// <summary>
        /// Expands the octree settings' inflow list first, so HVAC entries inside composite inflows
        /// are also found; it is false while there is no octree or no octree settings.
        /// </summary>
        internal bool HasHVAC
        {
            get
            {
                if (Octree != null && Octree.Settings != null)
                    return Inflow.ExpandList(Octree.Settings.Inflows).Any(inf => inf is HVAC);
                else
                    return false;
            }
        }

        private bool inAdaptionProcess;
        public bool InAdaptionProcess { get { return inAdaptionProcess; } set { inAdaptionProcess = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "InAdaptionProcess"); } }
        internal List<ImbalanceData> ImbalanceData { get; set; }
        internal float CurrentImbalance { get; set; }

        #region Constructors
        private CFDSimulation() { }

        internal CFDSimulation(CFDSimulationWrapper wrapper)
        {
            AssociatedWrapper = wrapper;
        }

        /// <summary>
        /// The order matters: the domain comes from the same min and max points given to the
        /// octree, the equations are registered before the octree is built, and passing
        /// createOctree false leaves Octree null.
        /// </summary>
        internal CFDSimulation(Insight.Octrees.CFDOctreeSettings octreeSettings, CFDSimulationWrapper wrapper, bool createOctree = true) : this(wrapper)
        {
            Domain = new BoundingBox(octreeSettings.MinPoint, octreeSettings.MaxPoint);
            SetUpSimluation(wrapper);

            if (createOctree) CreateOctree(octreeSettings, wrapper.IncludedGeometry, wrapper.IncludedPorousRegions);
        }

        /// <summary>
        /// Restores state through DeserializeSimulation instead of chaining to the wrapper
        /// constructor, so AssociatedWrapper is not assigned here.
        /// </summary>
        internal CFDSimulation(SerializationInfo info, StreamingContext context)
        {
            DeserializeSimulation(info);
        }
        #endregion

        /// <summary>
        /// Combines status flags instead of replacing them, so a simulation can be, for example,
        /// Initialized, Started and Running together. With Scheduled|Initialized, calling with
        /// Running clears Scheduled, Complete, Incomplete and Crashed and adds Started and Running,
        /// giving Initialized|Started|Running.
        /// </summary>
        internal void SetStatus(SimulationStatus newStatus, bool fireEvent = true)
        {
            switch (newStatus)
            {
                // None is the only case that replaces the whole status, clearing every flag.
                case SimulationStatus.None:
                    Status = newStatus;
                    break;

                case SimulationStatus.Scheduled:
                    Status |= newStatus;
                    break;

                // The AND keeps only the Scheduled bit, so every other flag, including Complete or
                // Crashed from an earlier run, is cleared before Initializing is set.
                case SimulationStatus.Initializing:
                    Status &= SimulationStatus.Scheduled;
                    Status |= newStatus;
                    break;

                // Both flags only clear Initializing and add themselves; any other flags already
                // set are kept.
                case SimulationStatus.Initialized:
                case SimulationStatus.Started:
                    //remove the initializing flag if it was there
                    Status &= ~SimulationStatus.Initializing;
                    Status |= newStatus;
                    break;

                case SimulationStatus.Running:
                    //remove the scheduled flag
                    Status &= ~SimulationStatus.Scheduled;
                    //remove the complete, incomplete and crashed flags
                    Status &= ~SimulationStatus.Complete;
                    Status &= ~SimulationStatus.Incomplete;
                    Status &= ~SimulationStatus.Crashed;
                    //make sure we have the started flag
                    Status |= SimulationStatus.Started;
                    //start the simulation stopwatch
                    if (!watch.IsRunning) watch.Start();

                    Status |= newStatus;

                    break;

                // Pausing marks the run as Incomplete, while Complete clears Incomplete; both also
                // refresh the derived non-transport fields so they match the last solved values.
                case SimulationStatus.Paused:
                case SimulationStatus.Complete:
                case SimulationStatus.Incomplete:

                    //Remove the running flag
                    Status &= ~SimulationStatus.Running;
                    // Stop the simulation stopwatch
                    if (watch.IsRunning) watch.Stop();
                    // Called with false before the new flag is added; it runs on every pause or
                    // end of a run.
                    RefreshAllNonTransportScalars(false);
                    if (newStatus == SimulationStatus.Paused) Status |= SimulationStatus.Incomplete;
                    if (newStatus == SimulationStatus.Complete) Status &= ~SimulationStatus.Incomplete;
                    Status |= newStatus;
                    break;

                // A crash clears Running and Incomplete but does not refresh the non-transport
                // fields, unlike the Paused, Complete and Incomplete branch.
                case SimulationStatus.Crashed:
                    //Remove the running flag
                    Status &= ~SimulationStatus.Running;
                    Status &= ~SimulationStatus.Incomplete;
                    // Stop the simulation stopwatch
                    if (watch.IsRunning) watch.Stop();
                    Status |= newStatus;
                    break;

                default:
                    Status |= newStatus;
                    break;
            }

            // StatusChanged fires once after all flag changes, separately from the PropertyChanged
            // notifications raised by each Status assignment.
            if (fireEvent) FireEvent(StatusChanged);
        }

        /// <summary>
        /// Clears only the Scheduled flag and always fires StatusChanged, even if the flag was not
        /// set.
        /// </summary>
        internal void RemoveFromSchedule()
        {
            Status &= ~SimulationStatus.Scheduled;
            FireEvent(StatusChanged);
        }

        /// <summary>
        /// Turns the highest set bit of the status into a single flag, so the result is the
        /// highest-valued flag currently present.
        /// </summary>
        internal SimulationStatus LastStatusFlag()
        {
            return (SimulationStatus)Utilities.HighestBit((uint)Status);
        }

        /// <summary>
        /// Order matters here: the turbulence model must exist before its scalars are added,
        /// because AddTransportEquation identifies turbulence scalars by asking TurbulenceModel.
        /// Running this twice adds no duplicate equations or fields but builds a new model object
        /// each time.
        /// </summary>
        internal void SetUpSimluation(CFDSimulationWrapper wrapper)
        {
            AssociatedWrapper = wrapper;
            // Momentum components and pressure correction are always present, whatever the
            // settings.
            AddTransportEquations(Scalar.U, Scalar.V, Scalar.W);
            //start off with a default pressure-only Poisson equation (PISO)
            AddTransportEquation(Scalar.PP);
            //add turbulence model if needed, default is standard k-epsilon model (potentially change this within the Settings)
            AddTurbulenceModel(this);
            //add any scalars that need to be transported to be used to solve multicomponent fluids
            MultiComponentScalarAssignments = IsMultiComponent ? (Settings.Fluid as VariableCompositionFluidMixture).GetScalarAssignments(Scalar.Y0) : new Dictionary<Fluid, Scalar>();
            // In the multicomponent scalar assignments, the fluid mapped to Y0 gets only a
            // non-transport field and every other fluid gets a species transport equation. In both
            // cases the field is named "Mass Fraction: " followed by the fluid name.
            foreach (var assignment in MultiComponentScalarAssignments)
            {
                ScalarField scalar = assignment.Value != Scalar.Y0 ? AddTransportEquation(assignment.Value) : AddNonTransportField(assignment.Value);
                scalar.Name = GetMassFractionFieldName(assignment.Key);
            }
            //add energy equation
            if (EnergyEquationIsRequired(wrapper))
            {
                // Adding the energy equation also overwrites the shared settings, switching
                // buoyancy to Full and ProductionOnly even if the user chose otherwise.
                AddTransportEquation(Scalar.h);
                //Ensure that buoyancy is switched on.
                Settings.BuoyancyModel = BuoyancyModel.Full;
                Settings.BuoyancyOption = BuoyancyTurbulence.ProductionOnly;
            }

            //Add common output fields
            AddNonTransportFields(Scalar.P, Scalar.T, Scalar.rho);
            AddNonTransportFields(Scalar.MI);
            AddNonTransportFields(Scalar.UMag);
            AddNonTransportFields(Scalar.d);
            AddNonTransportFields(Scalar.Gamma);
            // AgeOfAir is the only output field in this group that depends on a setting; the
            // others are always added.
            if (Settings.CalcAgeOfAir) AddNonTransportFields(Scalar.AgeOfAir);
            AddNonTransportFields(Scalar.Debug);

            //Add skeletal chemistry solver
            AddCombustionModel();
            //AddSoot and radiation model is required
            AddSootModel();
            AddRadiationModel();
            AddSpectralModel();

            // Added last, after all model fields, and only when PassiveScalarIsRequired returns
            // true for the wrapper.
            if (PassiveScalarIsRequired(wrapper))
            {
                AddTransportEquation(Scalar.Passive);
            }
        }

        /// <summary>
        /// A setting that matches none of these cases leaves TurbulenceModel unchanged; on a new
        /// simulation it is still null and the lines below throw NullReferenceException.
        /// </summary>
        private void AddTurbulenceModel(CFDSimulation simulation)
        {
            switch (Settings.TurbulenceModel)
            {
                case TurbulenceModels.StandardKEpsilon:
                    TurbulenceModel = new StandardKEpsilonModel(simulation);
                    break;
                case TurbulenceModels.SST:
                    TurbulenceModel = new SST(simulation);
                    break;
                case TurbulenceModels.LRRIP:
                    TurbulenceModel = new LRRIP(simulation);
                    break;
                case TurbulenceModels.LRRIPOmega:
                    TurbulenceModel = new LRRIPOmega(simulation);
                    break;
                case TurbulenceModels.LRRQI:
                    TurbulenceModel = new LRRQI(simulation);
                    break;
                case TurbulenceModels.SSG:
                    TurbulenceModel = new SSG(simulation);
                    break;
                case TurbulenceModels.BSL:
                    TurbulenceModel = new BSL(simulation);
                    break;
            }
            // Each transport scalar reaches AddTransportEquation's turbulence branch unless an
            // earlier branch there claims it first.
            AddTransportEquations(TurbulenceModel.TurbulenceTransportScalars.ToArray());
            AddNonTransportFields(TurbulenceModel.TurbulenceNonTransportScalars.ToArray());
        }

        /// <summary>
        /// With no combustion model selected, the switch assigns nothing, CombustionModel stays
        /// null and no fields are added.
        /// </summary>
        private void AddCombustionModel()
        {
            switch (Settings.CombustionModel)
            {
                case CombustionModels.EddyDissipationModel:
                    CombustionModel = new EddyDissipationModel(this);
                    break;
                case CombustionModels.EddyDissipationConcept:
                    CombustionModel = new EddyDissipationConcept(this);
                    break;
            }

            if (CombustionModel != null)
            {
                AddTransportEquations(CombustionModel.TransportScalars.ToArray());
                AddNonTransportFields(CombustionModel.NonTransportScalars.ToArray());
            }
        }

        /// <summary>
        /// The same pattern applies here: an unmatched setting leaves RadiationModel null, and only
        /// a constructed model contributes its transport and non-transport scalars.
        /// </summary>
        private void AddRadiationModel()
        {
            switch (Settings.RadiationModel)
            {
                case RadiationModels.P1:
                    RadiationModel = new P1(this);
                    break;
                case RadiationModels.DTM:
                    RadiationModel = new DiscreteTransferModel(this);
                    break;
                case RadiationModels.DOM:
                    RadiationModel = new DiscreteOrdinates(this);
                    break;
                case RadiationModels.RadiativeFraction:
                    RadiationModel = new RadiativeFraction(this);
                    break;
                case RadiationModels.HybridP1DTM:
                    RadiationModel = new HybridP1DTM(this);
                    break;
            }

            if (RadiationModel != null)
            {
                AddTransportEquations(RadiationModel.TransportScalars.ToArray());
                AddNonTransportFields(RadiationModel.NonTransportScalars.ToArray());
            }
        }

        /// <summary>
        /// Spectral models add only non-transport fields; none of them registers a transport
        /// equation.
        /// </summary>
        private void AddSpectralModel()
        {
            switch (Settings.SpectralModel)
            {
                case SpectralModels.WSGGM1:
                    SpectralModel = new Hottel(this);
                    break;
                case SpectralModels.WSGGM2:
                    SpectralModel = new Johansson(this);
                    break;
                case SpectralModels.TNF:
                    SpectralModel = new TNF(this);
                    break;
                case SpectralModels.Dravaza:
                    SpectralModel = new Dravaza(this);
                    break;
            }

            if (SpectralModel != null)
            {
                AddNonTransportFields(SpectralModel.NonTransportScalars.ToArray());
            }
        }

        /// <summary>
        /// Only Magnussen and FOX create a soot model; any other setting adds no soot or nuclei
        /// fields.
        /// </summary>
        private void AddSootModel()
        {
            switch (Settings.SootModel)
            {
                case SootModels.Magnussen:
                    {
                        SootModel = new Magnussen(this);
                    }
                    break;
                case SootModels.FOX:
                    {
                        SootModel = new FOX(this);
                    }
                    break;
            }

            if (SootModel != null)
            {
                AddTransportEquations(SootModel.TransportScalars.ToArray());
                AddNonTransportFields(SootModel.NonTransportScalars.ToArray());
            }
        }

        /// <summary>
        /// The field's display name comes from the fluid's Name, so two fluids with the same name
        /// get the same label.
        /// </summary>
        private string GetMassFractionFieldName(Fluid fluid)
        {
            return "Mass Fraction: " + fluid.Name;
        }

        internal void AddTransportEquations(params Scalar[] scalars)
        {
            foreach (Scalar s in scalars) AddTransportEquation(s);
        }

        /// <summary>
        /// Idempotent: if the scalar is already registered, the existing equation is returned and
        /// nothing new is created.
        /// </summary>
        internal TransportEquation AddTransportEquation(Scalar scalar)
        {
            // Restores the dictionary if a caller has set TransportEquations to null.
            if (TransportEquations == null) TransportEquations = new Dictionary<Scalar, TransportEquation>();
            TransportEquation eqn = null;
            if (!TransportEquations.ContainsKey(scalar))
            {
                // The branches run in order and the turbulence check comes last, so a scalar that
                // also appears in the turbulence model's list gets the specific type from an
                // earlier branch. Y0 to Y5 become species equations, while A0 to A5 get the
                // generic TransportEquation.
                if (scalar == Scalar.U || scalar == Scalar.V || scalar == Scalar.W)
                    eqn = new Momentum(this, scalar);
                else if (scalar == Scalar.PP)
                    eqn = new PressureCorrection(this);
                else if (scalar == Scalar.h)
                    eqn = new Energy(this);
                else if (scalar == Scalar.Soot)
                    eqn = new Soot(this);
                else if (scalar == Scalar.Sn)
                    eqn = new RadicalNuclei(this);
                else if (scalar == Scalar.G)
                    eqn = new IncidentRadiation(this);
                else if (scalar == Scalar.I)
                    eqn = new Intensity(this);
                else if (scalar == Scalar.Y0 || scalar == Scalar.Y1 || scalar == Scalar.Y2 || scalar == Scalar.Y3 || scalar == Scalar.Y4 || scalar == Scalar.Y5)
                    eqn = new Species(this, scalar);
                else if (scalar == Scalar.A0 || scalar == Scalar.A1 || scalar == Scalar.A2 || scalar == Scalar.A3 || scalar == Scalar.A4 || scalar == Scalar.A5)
                    eqn = new Insight.CFD.TransportEquation(this, scalar);
                else if (scalar == Scalar.Passive)
                    eqn = new Passive(this);
                else if (TurbulenceModel != null && TurbulenceModel.TurbulenceTransportScalars.Contains(scalar))
                    eqn = new Turbulence(this, scalar);

                // Any scalar not matched above, including turbulence scalars added before
                // TurbulenceModel exists, throws here and nothing is added to the dictionary.
                if (eqn == null) throw new Exception("Transport equation not added");
                TransportEquations.Add(scalar, eqn);
            }
            else
            {
                eqn = TransportEquations[scalar];
            }

            return eqn;
        }

        internal void AddNonTransportFields(params Scalar[] scalars)
        {
            foreach (Scalar s in scalars) AddNonTransportField(s);
        }

        /// <summary>
        /// Returns the existing field when the scalar is already in the list; it does not look in
        /// TransportEquations, so it will not stop a scalar from being both a transport equation
        /// and a non-transport field.
        /// </summary>
        internal ScalarField AddNonTransportField(Scalar scalar)
        {
            if (NonTransportScalarFields == null) NonTransportScalarFields = new List<ScalarField>();
            if (NonTransportScalarFields.Any(s => s.ThisScalar == scalar)) return NonTransportScalarFields.FirstOrDefault(s => s.ThisScalar == scalar);
            ScalarField field = new ScalarField(this, scalar);
            NonTransportScalarFields.Add(field);
            return field;
        }

        /// <summary>
        /// Maps the enum to a solver bound to this simulation; any value other than the three
        /// listed throws.
        /// </summary>
        private IterativeSolver GetNewSolver(LinearSolver solver)
        {
            switch (solver)
            {
                case LinearSolver.GaussSeidel:
                    return new GaussSeidel(this);
                case LinearSolver.SOR:
                    return new SOR(this);
                case LinearSolver.SIP:
                    return new SIP(this);
                default:
                    throw new Exception("Solver not set correctly");
            }
        }

        /// <summary>
        /// Smooths the starting transport fields and then restores the raw values far from walls.
        /// Every transport scalar is copied into its old value, the fields are smoothed, and each
        /// node is blended by wall distance: below 30% of the maximum it keeps the smoothed value,
        /// at 60% or more it gets the copy back, and in between a cosine blend is used. The wall
        /// distances are recalculated for the blend and then put back to their earlier values.
        /// </summary>
        internal void SmoothInitialField()
        {
            List<Scalar> scalars = TransportEquations.Keys.ToList();

            // For Reynolds-stress models, wall shear stress on every wall boundary node is set to
            // zero before SetTurbulence, so the turbulence set-up does not use stale shear values.
            if (TurbulenceModel is ReynoldsStressModel)
            {
                foreach (Wall w in BoundaryConditions.Where(bc => bc is Wall))
                {
                    w.BoundaryNodes.ForEach(bn => bn.WallShearStress = 0);
                }
                TurbulenceModel.SetTurbulence();
            }

            // Saves each scalar's current value as its old value; the blend below reads this copy
            // as the unsmoothed reference.
            foreach (Scalar scalar in scalars)
            {
                var getValue = GetScalarValue[scalar];
                var setOldValue = SetScalarOldValue[scalar];

                ForAllExternal(node => setOldValue(node, getValue(node)), true);
            }

            // Smoothing is applied to every transport scalar at once, after all of the old values
            // have been saved.
            SmoothValues(scalars, null, false, false);

            // Holds each solver node's wall distance, by node index, so it can be written back
            // after CalcWallDistance changes the stencils.
            float[] wallDistance = new float[Octree.SolverNodes.Count];
            Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    wallDistance[i] = Octree.SolverNodes[i].Stencil.WallDistance;
                }
            });
            // Max below throws if there are no solver nodes. If every distance is zero, all nodes
            // satisfy the ">= maxLength" test and get their old values back.
            CalcWallDistance(false);
            float maxWallLength = Octree.SolverNodes.Max(n => n.Stencil.WallDistance);

            // The band runs from 0.3 to 0.6 of the largest wall distance. Dividing by lengthDiff
            // over pi maps the band onto cosine arguments from 0 to pi, so the blend weight falls
            // from 1 to 0.
            float minLength = 0.3f * maxWallLength;
            float maxLength = 0.6f * maxWallLength;
            float lengthDiff = maxLength - minLength;
            var lengthDiffPi = lengthDiff / (float)Math.PI;

            foreach (var scalar in scalars)
            {
                var getValue = GetScalarValue[scalar];
                var getOldValue = GetScalarOldValue[scalar];
                var setValue = SetScalarValue[scalar];

                ForAllExternal(node =>
                {
                    if (node.Stencil.WallDistance >= maxLength)
                        setValue(node, getOldValue(node));
                    else if (node.Stencil.WallDistance > minLength)
                    {
                        // For example, with a largest distance of 10, the band runs from 3 to 6. A
                        // node at 4.5 gives an argument of pi/2, a cosine of 0 and a weight of
                        // 0.5, so it ends up with an equal mix of its current and old values.
                        var lerpVal = 0.5f * ((float)Math.Cos((node.Stencil.WallDistance - minLength) / lengthDiffPi) + 1);
                        setValue(node, lerpVal * getValue(node) + (1 - lerpVal) * getOldValue(node));
                    }
                }, true);
            }

            // Puts back the saved distances so the ones computed by CalcWallDistance(false) affect
            // only this blend.
            Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    Octree.SolverNodes[i].Stencil.WallDistance = wallDistance[i];
                }
            });
        }
    }
}
