/*
 * Runs a dispersion simulation on top of an existing ventilation or wind simulation. It copies
 * that simulation's domain, geometry, porous regions, inflows, boundary conditions and initial
 * conditions, and uses its solved octree values as the starting field for a multicomponent run
 * with extra inflows. Initialize either hands Initialize_DoWork and Initialize_WorkCompleted to a
 * background work unit or calls them one after the other. The work method locks the ventilation
 * simulation's state while reading its octree, builds a new octree, tunes solver and adaption
 * settings, then sets conditions. UpdateRisk derives frequencies and risk from the inflows, the
 * ventilation probability and the consequence weighting, and serialization stores only the
 * ventilation simulation's ID.
 */
using System.Runtime.Serialization;
using Insight.UserInterface.Custom_Editors;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.ComponentModel;
using System.Threading.Tasks;
using Insight.Maths;
using Insight.Octrees;
using Insight.Common;
using Insight.Risk;
using System.Diagnostics;
using Insight.Geometry;
using System.Dynamic;
using System;
using System.Collections.Generic;
using Insight.Common.Units;

namespace Insight.CFD
{
    /// <summary>
    /// After the ISerializable constructor runs DeserializeWrapper, CompleteDeserialization must
    /// still run to reattach the ventilation simulation and rebind the fluid mixture.
    /// </summary>
    [Serializable]
    [DisplayName("Dispersion Simulation")]
    public class InflowSimulation : CFDSimulationWrapper, INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// Set through the property so that VentilationSimulationID stays in step with it.
        /// </summary>
        private CFDSimulationWrapper associatedVentilationSimulation;
        /// <summary>
        /// The associated ventilation simulation.
        /// </summary>
        [Category("Information"), DisplayName("Ventilation Simulation"), Description("The associated ventilation simulation."), Editor(typeof(AnalysisObjectEditor), typeof(AnalysisObjectEditor))]
        [PropertyOrder(8)]
        [ReadOnly(true)]
        public CFDSimulationWrapper AssociatedVentilationSimulation
        {
            get { return associatedVentilationSimulation; }
            set
            {
                // Assigning null clears the reference but keeps the previous
                // VentilationSimulationID, so a later CompleteDeserialization still looks up the
                // old ID.
                associatedVentilationSimulation = value;
                if (value != null)
                    VentilationSimulationID = associatedVentilationSimulation.ID;
            }
        }
        /// <summary>
        /// Serialized in place of the object reference and resolved against the current project in
        /// CompleteDeserialization.
        /// </summary>
        internal Guid VentilationSimulationID;

        internal override bool DomainFrozen
        {
            get
            {
                // Because && binds tighter than ||, the domain is frozen if this wrapper's own
                // flag is set, or if a ventilation simulation is associated and its domain is
                // frozen.
                return base.DomainFrozen || AssociatedVentilationSimulation != null && AssociatedVentilationSimulation.DomainFrozen;
            }
            set
            {
                // Writes only this wrapper's own flag, so a frozen ventilation domain still reads
                // as frozen here whatever is assigned.
                base.DomainFrozen = value;
            }
        }
        /// <summary>
        /// Ambient temperature for the simulation.
        /// </summary>
        [Browsable(false)]
        public override Temperature AmbientTemperature
        {
            set
            {
                // NotifyChanged raises this class's PropertyChanged event.
                ambientTemperature = value;
                NotifyChanged("AmbientTemperature");
            }
            get
            {
                return ambientTemperature;
            }
        }

        /// <summary>
        /// Mirrors ToString, which is SimulationName; the setter discards the value, so the
        /// assignment in Initialize_DoWork leaves the name unchanged.
        /// </summary>
        [Browsable(false)]
        public string Name { get { return this.ToString(); } set { } }

        /// <summary>
        /// Starts from the standard wind settings; the main constructor then overwrites the
        /// turbulence model and fluid, and optionally the transient settings.
        /// </summary>
        private CFDSettings settings = WindSimulation.StandardWindSimulationSettings();

        [Browsable(false)]
        public override CFDSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                NotifyChanged("Settings");
                // TurbulenceModel is also announced because that value is read from the new
                // Settings object.
                NotifyChanged("TurbulenceModel");
            }
        }
        private CFDOctreeSettings octreeSettings;
        [Browsable(false)]
        [Category("Mesh")]
        [DisplayName("Octree Settings")]
        [ExpandableObject]
        public override CFDOctreeSettings OctreeSettings
        {
            get { return octreeSettings; }
            set
            {
                octreeSettings = value;
            }
        }

        [Browsable(false)]
        internal override double DomainAngleFromX
        {
            // Requires an associated ventilation simulation, since the angle is read straight from
            // it.
            get { return AssociatedVentilationSimulation.DomainAngleFromX; }
        }
        [Browsable(false)]
        internal override IEnumerable<CFDSimulationWrapper> Container
        {
            // Copy adds new copies to this same project list.
            get { return CFDProject.CurrentCFDProject.InflowSimulations; }
        }

        /// <summary>
        /// Written only by UpdateRisk; the property has no setter.
        /// </summary>
        private Frequency scenarioFrequency;
        /// <summary>
        /// The frequency of the scenario based on the leak frequency and wind conditions.
        /// </summary>
        [Category("Risk Analysis"), DisplayName("Scenario Frequency"), Description("The frequency of the scenario based on the leak frequency and wind conditions.")]
        [PropertyOrder(1)]
        public Frequency ScenarioFrequency
        {
            get { return scenarioFrequency; }
        }
        /// <summary>
        /// Defaults to a weighting of 1.0; Uninitialize sets the value back to 1.
        /// </summary>
        private ConsequenceWeighting consequence = new ConsequenceWeighting(1.0);
        /// <summary>
        /// The weighting of the scenario depending on its consequences.
        /// </summary>
        [Category("Risk Analysis"), DisplayName("Consequence Weighting"), Description("The weighting of the scenario depending on its consequences.")]
        [PropertyOrder(2)]
        public ConsequenceWeighting Consequence
        {
            get
            {
                return consequence;
            }
            set
            {
                // The order is store, notify, recompute this scenario's risk, then tell the
                // project, so project-level handling sees the updated risk.
                consequence = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Consequence");
                UpdateRisk();
                if (CFDProject.CurrentCFDProject != null)
                {
                    CFDProject.CurrentCFDProject.HandleRiskChanged();
                }
            }
        }
        /// <summary>
        /// ScenarioFrequency times Consequence, assigned in UpdateRisk.
        /// </summary>
        private Risk.Risk risk;
        /// <summary>
        /// The frequency of the scenario multiplied by its consequence weighting.
        /// </summary>
        [Category("Risk Analysis"), DisplayName("Risk"), Description("The frequency of the scenario multiplied by its consequence weighting.")]
        [PropertyOrder(0)]
        public Risk.Risk Risk
        {
            get { return risk; }
        }
        /// <summary>
        /// The probability of the ventilation.
        /// </summary>
        [Category("Risk Analysis"), DisplayName("Ventilation Probability"), Description("The probability of the ventilation.")]
        [PropertyOrder(3)]
        public Probability VentilationProbability
        {
            get
            {
                if (AssociatedVentilationSimulation != null)
                {
                    // Wind simulations supply Probability; any other associated type must be a
                    // VentilationSimulation for the HVACProbability branch to work.
                    if (AssociatedVentilationSimulation is WindSimulation)
                        return (AssociatedVentilationSimulation as WindSimulation).Probability;
                    else
                        return (AssociatedVentilationSimulation as VentilationSimulation).HVACProbability;
                }
                // With no ventilation simulation, the null probability is what UpdateRisk
                // multiplies the leak frequency by.
                return null;
            }
        }
        private Frequency leakFrequency;
        /// <summary>
        /// The frequency of the leak.
        /// </summary>
        [Category("Risk Analysis"), DisplayName("Leak Frequency"), Description("The frequency of the leak.")]
        [PropertyOrder(4)]
        public Frequency LeakFrequency
        {
            get { return leakFrequency; }
        }
        [Browsable(false)]
        public HighPressureLeak HighPressureLeak
        {
            get
            {
                // The first HighPressureLeak among the inflows, or null if there is none.
                return Inflows.FirstOrDefault(inf => inf is HighPressureLeak) as HighPressureLeak;
            }
        }

        internal override CFDSimulationWrapper Dependency
        {
            get { return AssociatedVentilationSimulation; }
        }

        [Browsable(false)]
        public override string ToolTipSummary
        {
            get
            {
                // For example, a steady run gives "Steady Dispersion Simulation" followed by a
                // newline and the solver notes.
                return (Settings.TemporalDiscretization == TemporalDiscretization.Steady ? "Steady" : "Transient") + " Dispersion Simulation" + "\n" +
                                               SolverNotes;
            }
        }

        #region initialization


        /// <summary>
        /// Leaves every member at its default; used where state is filled in afterwards.
        /// </summary>
        internal InflowSimulation()
        { }
        /// <summary>
        /// Constructor for a dispersion simulation.
        /// </summary>
        internal InflowSimulation(CFDSimulationWrapper ventilationSimulation, Inflow inflow, CFDSettings transientOverride = null) :
            this(ventilationSimulation, new List<Inflow>(1) { inflow }, transientOverride)
        { }

        /// <summary>
        /// Builds a dispersion run from a ventilation simulation and its source inflows;
        /// transientOverride, when given, replaces the transient settings.
        /// </summary>
        internal InflowSimulation(CFDSimulationWrapper ventilationSimulation, List<Inflow> flows, CFDSettings transientOverride = null)
        {
            AssociatedVentilationSimulation = ventilationSimulation;
            // The ventilation inflows are appended below, so the dispersion sources stay at the
            // front of Inflows.
            Inflows = flows;
            // New lists are built, so adding or removing entries here leaves the ventilation
            // simulation's lists unchanged; the elements themselves are shared.
            this.IncludedPorousRegions = new List<PorousRegion>(ventilationSimulation.IncludedPorousRegions);
            this.IncludedGeometry = new List<Insight.Geometry.Geometry>(ventilationSimulation.IncludedGeometry);

            if (ventilationSimulation.Inflows != null && ventilationSimulation.Inflows.Count > 0)
            {
                Inflows.AddRange(ventilationSimulation.Inflows);
            }

            // Matches the turbulence model of the run whose fields seed this one.
            Settings.TurbulenceModel = ventilationSimulation.Settings.TurbulenceModel;
            // Bound to this wrapper; CompleteDeserialization rebinds it after loading.
            Settings.Fluid = new VariableCompositionFluidMixture(this);
            AmbientTemperature = new Temperature(ventilationSimulation.AmbientTemperature);
            // The copy constructor passes the source's settings here only when that source is
            // transient.
            if (transientOverride != null)
                Settings.CopyTransientSettingsFrom(transientOverride);
            // SizeDomain and Initialize_DoWork repeat this copy, so the domain always follows the
            // ventilation simulation.
            Domain = new BoundingBox(ventilationSimulation.Domain);
            Simulation = new CFDSimulation(this);
            // If the scheduler already holds this wrapper, the new CFDSimulation is marked
            // Scheduled so its status matches the queue.
            if(CFDProject.CurrentCFDProject.Scheduler.IsInQueue(this))
            {
                Simulation.SetStatus(SimulationStatus.Scheduled, fireEvent: true);
            }
            // Computed last, once both the inflows and the ventilation simulation are known.
            UpdateRisk();
        }

        /// <summary>
        /// Drops inflows that belong to the ventilation simulation because the main constructor
        /// appends them again; for example, source inflows [leak, hvac] where hvac is a ventilation
        /// inflow pass on [leak], and the constructor restores hvac, avoiding a duplicate.
        /// </summary>
        internal InflowSimulation(InflowSimulation another) : this(another.AssociatedVentilationSimulation, another.Inflows.Where(inf => another.AssociatedVentilationSimulation.Inflows == null || !another.AssociatedVentilationSimulation.Inflows.Contains(inf)).ToList(), another.Simulation.IsTransient ? another.Settings : null)
        { }

        internal InflowSimulation(SerializationInfo info, StreamingContext context)
        {
            DeserializeWrapper(info);
        }

        private void AssociatedWindSimulation_StateChanged(object sender, EventArgs e)
        {
            // Unsubscribes before reinitializing, so one subscription triggers Initialize at most
            // once.
            AssociatedVentilationSimulation.StateChanged -= AssociatedWindSimulation_StateChanged;
            Initialize(true);
        }

        /// <summary>
        /// Returns the top-level components plus the components of any FluidMixture among them (one
        /// level deep), with duplicates removed. Optionally drops fluids named "AIR". Gives an
        /// empty list when the settings fluid is not a VariableCompositionFluidMixture.
        /// </summary>
        internal List<Fluid> GetAllFluidComponents(bool includeAir = true)
        {
            List<Fluid> allComponents = new List<Fluid>();
            VariableCompositionFluidMixture settingsFluid = settings.Fluid as VariableCompositionFluidMixture;
            if (settingsFluid != null)
            {
                allComponents = settingsFluid.Components.ToList();
                foreach (var component in settingsFluid.Components)
                {
                    if (component is FluidMixture)
                    {
                        allComponents.AddRange((component as FluidMixture).Components);
                    }
                }
            }
            // Distinct removes, for example, a fluid that appears both on its own and inside a
            // nested mixture.
            allComponents = allComponents.Distinct().ToList();
            if (!includeAir)
                allComponents.RemoveAll(f => f.Name == "AIR");
            return allComponents;
        }

        internal override void PreInitialize()
        {
            // Replaces the CFDSimulation and regenerates entities without running the full
            // initialization work.
            Simulation = new CFDSimulation(this);
            GenerateEntities(true);
            AddAllEntities(true);
            PreInitialized = true;
            if(CFDProject.CurrentCFDProject.Scheduler.IsInQueue(this))
            {
                Simulation.SetStatus(SimulationStatus.Scheduled, fireEvent: true);
            }
        }
        internal override void SizeDomain()
        {
            // Dispersion runs never size their own domain; they reuse the ventilation domain.
            Domain = new BoundingBox(AssociatedVentilationSimulation.Domain);
        }

        internal override void Initialize(bool asBackgroundTask = true)
        {
            // Throws when Settings is null; otherwise it discards entities, creates a fresh
            // CFDSimulation and marks it Initializing before any work starts.
            if (Settings != null)
            {
                IsUpToDate = false;
                RemoveAllEntities(true);
                Simulation = new CFDSimulation(this);
                Simulation.SetStatus(SimulationStatus.Initializing, fireEvent: true);
                // In the background case the work unit runs both steps; otherwise they run in
                // order on the calling thread.
                if (asBackgroundTask)
                    InsightApp.Current.AddWorkUnit(Initialize_DoWork, Initialize_WorkCompleted, "Initializing..." + this.ToString());
                else
                {
                    Initialize_DoWork();
                    Initialize_WorkCompleted();
                }
            }
            else
                throw new Exception("Settings have not been set.");
        }

        /// <summary>
        /// Seeds a new octree from the ventilation results, then fixes adaption, solver, buoyancy
        /// and octree settings before setting boundary and initial conditions and loading values
        /// into the solver.
        /// </summary>
        internal override void Initialize_DoWork()
        {
            PreInitialized = true;
            // The elapsed time is stored as InitializationTime at the end.
            Stopwatch sw = new Stopwatch(); sw.Start();
            Settings.SmoothInitialConditions = false;
            // Writes the backing field, so no Domain property logic runs here.
            domain = new BoundingBox(AssociatedVentilationSimulation.Domain);
            Simulation.Domain = new BoundingBox(Domain.MinPoint, Domain.MaxPoint);
            Name = "CFD Simulation";
            Settings.AdaptOnHVAC = false;
            // Locking and then waiting on the transition signal keeps the ventilation simulation
            // from changing state while its octree data is read.
            AssociatedVentilationSimulation.LockState = true;
            AssociatedVentilationSimulation.StateTransitionSignal.WaitOne();
            // A deep clone is used so the edits below never alter the ventilation simulation's
            // settings.
            OctreeSettings = AssociatedVentilationSimulation.OctreeSettings.DeepClone<CFDOctreeSettings>();
            CFDOctreeSerializationHelper helper = null;
            // An awake or unstated simulation is read directly; a sleeping or archived one is read
            // from its compressed serialized octree stream.
            if ((AssociatedVentilationSimulation.State == SimulationState.AwakeForPost || AssociatedVentilationSimulation.State == SimulationState.None))
            {
                helper = new CFDOctreeSerializationHelper(AssociatedVentilationSimulation);
            }
            else if (AssociatedVentilationSimulation.State == SimulationState.Sleep || AssociatedVentilationSimulation.State == SimulationState.Archive)
            {
                if (AssociatedVentilationSimulation.State == SimulationState.Archive)
                {
                    // The lock is released only for the SetState call that wakes an archive to
                    // Sleep, then restored before reading.
                    AssociatedVentilationSimulation.LockState = false;
                    AssociatedVentilationSimulation.SetState(SimulationState.Sleep, true);
                    AssociatedVentilationSimulation.LockState = true;
                }
                helper = CFDOctreeSerializationHelper.Decompress(AssociatedVentilationSimulation.Simulation.SerializedOctreeCompressedStream);
            }
            // The lock is held only while the helper is being built.
            AssociatedVentilationSimulation.LockState = false;

            // Without boundary layer grading, the saved octree is rebuilt directly for this
            // wrapper, every external node is marked initialized, and the nodes listed by the
            // helper are interpolated from known values.
            if (!AssociatedVentilationSimulation.OctreeSettings.BoundaryLayerGrading)
            {
                Simulation.Octree = helper.CreateOctree(this);

                Simulation.ForAllExternal(n =>
                {
                    n.IsInitialized = true;
                });

                Simulation.Octree.InterpolateFromKnownValues(helper.NodesRequiringInterpolation, helper.SavedScalars);

                OctreeSettings.Inflows = Inflow.ExpandList(Inflows);

            }
            else
            {
                // With grading, a separate copy of the ventilation octree is built just to sample
                // from; it is cleared afterwards.
                CFDOctree ventilationOctree = helper.CreateOctree(AssociatedVentilationSimulation);

                OctreeSettings.XYGrading = true;
                OctreeSettings.Inflows = Inflow.ExpandList(Inflows);

                OctreeSettings.AutoAdjustVoxelMaxSize = false;
                OctreeSettings.AutoAdjustVoxelMinSize = false;

                // Passing the ventilation zLevels keeps vertical cell levels aligned with those of
                // the source octree.
                Simulation.CreateOctree(OctreeSettings, IncludedGeometry, IncludedPorousRegions, ventilationOctree.zLevels);

                //adapt without gradation to keep matching nodes in place
                Simulation.Octree.AdaptOnVentilationSimulation(ventilationOctree);

                Simulation.Octree.SetSolverNodes(false);

                Simulation.Octree.ForAllExternal(n =>
                    {
                        n.IsInitialized = true;
                    });
                // Flags are cleared so that SetValuesOnMatchingNodes can mark the nodes it fills
                // from coincident ventilation nodes.
                Simulation.Octree.SetAllNodeFlags(false, false);

                Simulation.Octree.SetValuesOnMatchingNodes(ventilationOctree, helper);

                // The delegates are looked up once, in SavedScalars order, so index c matches
                // across vals, getValues and setValues.
                var getValues = helper.SavedScalars.Select(s => CFDSimulation.GetScalarValue[s]).ToList();
                var setValues = helper.SavedScalars.Select(s => CFDSimulation.SetScalarValue[s]).ToList();
                // Each partition covers solver node indices from Item1 up to, but not including,
                // Item2, so partitions can run in parallel.
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                    {
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            var n = Simulation.Octree.SolverNodes[i];
                            // Only nodes left unflagged, with no matching ventilation node, are
                            // interpolated from the ventilation octree.
                            if (!n.Flag)
                            {
                                var vals = ventilationOctree.InterpolateValuesFromOctreeLocation(n.Position, getValues).Select(d => (float)d).ToList();
                                for (int c = 0; c < helper.SavedScalars.Count; c++)
                                {
                                    setValues[c](n, vals[c]);
                                }
                            }
                        }
                    });

                ventilationOctree.Clear();
                ventilationOctree = null;

                // Current values become the old values for the saved scalars, so the first step
                // starts from the seeded field.
                Simulation.CopyCurrentToOld(helper.SavedScalars);
            }


            // Flags are cleared again and every voxel is frozen before the simulation is set up.
            Simulation.Octree.SetAllNodeFlags(false, false);
            Simulation.Octree.ForAllVoxels(v =>
            {
                v.Freeze();
            }, true);

            Simulation.SetUpSimluation(this);
            SetInitialConditions();

            // Skips the first mass-fraction scalar, the one SetInitialConditions sets to 1; for
            // example, three assignments give adaption scalars at indices 1 and 2.
            var scalarsToAdapt = Simulation.MultiComponentScalarAssignments.Values.ToList().GetRange(1, Simulation.MultiComponentScalarAssignments.Count - 1);

            Settings.DivideFactor = 0.075f;

            // Merging uses the same threshold as dividing.
            Settings.MergeFactor = Settings.DivideFactor;
            Settings.LengthNormalizationFactor = 0.5f;
            // Each adaptable scalar gets both a gradient criterion and a value criterion.
            var gradCriteria = scalarsToAdapt.Select(s => new GradientAdaptionCriterion(s, Settings)).ToList<AdaptionCriterion>();
            var valueCriteria = scalarsToAdapt.Select(s => new ValueAdaptionCriterion(s, 0.0001f, 2)).ToList<AdaptionCriterion>();
            Settings.AdaptionCriteria = gradCriteria.Concat(valueCriteria).ToList();

            Settings.AdaptionType = AdaptionType.DivideAndMerge;

            // Expansion is OR-ed into the flags only when a positive expansion concentration and
            // an expansion fluid are both set.
            if (ExpansionConcentration != null && ExpansionConcentration.Value > 0 && ExpansionFluid != null)
            {
                Settings.AdaptionType |= AdaptionType.Expand;
            }

            AdjustOctreeSettings();

            if (Settings.TemporalDiscretization == TemporalDiscretization.Steady)
            {
                // A steady run adapts at iterations 100, 140 and so on up to 300, and stops after
                // at most 400 outer iterations.
                Settings.FirstAdaption = 100;
                Settings.LastAdaption = 300;
                Settings.AdaptionFrequency = 40;
                Settings.ConvergenceResidual = 0.00000001f;
                Settings.MaxOuterIterations = 400;
                Settings.MassFractionIterationExtension = 250;
                Settings.UnderRelaxationFactor = 0.5f;
            }
            else
            {
                Settings.FirstAdaption = 1;
                // A transient run adapts every step from step 1 to NumTimeSteps - 2; for example,
                // 50 steps give adaptions on steps 1 through 48.
                Settings.LastAdaption = Settings.NumTimeSteps - 2;
                Settings.AdaptionFrequency = 1;
                Settings.ConvergenceResidual = 0.00001f;
                Settings.MinOuterIterations = 1;
                Settings.MaxOuterIterations = 5;
                // Takes the smallest Courant-based step over all inflows. A configured 0.5 with an
                // ideal 0.2 becomes 0.2; a configured 0.1 is kept; a zero or negative step is
                // always replaced.
                float idealTimeStep = Inflows.Min(inf => inf.GetTimestepFromCourantNumber(10, 0.1));
                if (idealTimeStep < Settings.TimeStep || Settings.TimeStep <= 0)
                {
                    Settings.TimeStep = idealTimeStep;
                }
                Settings.UnderRelaxationFactor = 0.75f;

                // When none are chosen, the saved scalars default to the mass-fraction scalars
                // that have transport equations, plus temperature.
                if (Settings.TransientSaveScalars == null || Settings.TransientSaveScalars.Count == 0)
                {
                    var keys = new List<Scalar>(Simulation.TransportEquations.Keys);
                    var massFractionScalars = new List<Scalar>(Simulation.MultiComponentScalarAssignments.Values);
                    Settings.TransientSaveScalars = massFractionScalars.Intersect(keys).ToList();
                    if (!Settings.TransientSaveScalars.Contains(Scalar.T))
                    {
                        Settings.TransientSaveScalars.Add(Scalar.T);
                    }
                }
            }

            Settings.UnderRelaxationFactorPressure = 0.5f;
            Settings.UnderRelaxationFactorTurbulence = 0.5f;
            Settings.UnderRelaxationFactorEnthalpy = 0.5f;

            Settings.BuoyancyModel = BuoyancyModel.Full;

            Settings.BuoyancyOption = BuoyancyTurbulence.ProductionOnly;

            Settings.CalcAgeOfAir = false;

            // The inflow-driven refinement limits must be in place before the octree receives
            // these settings and is adapted.
            SetOctreeSettings();
            Simulation.Octree.Settings = OctreeSettings;

            NotifyOctreeChanges();
            // Adaption is followed by HandleOctreeUpdate, and density is then stored as an old
            // value for the new node set.
            Simulation.Octree.AdaptForInflowSimulation(Simulation.IsTransient);
            Simulation.HandleOctreeUpdate();
            Simulation.StoreOldValues(Scalar.rho);

            RefreshOctreeEntities();
            Simulation.ResetScalars(Scalar.Passive);
            Simulation.SetAdaptionTransportScalars(true);

            // Boundary conditions are set after the octree entities are refreshed and before
            // values are initialized from the current state.
            SetBoundaryConditions();

            Simulation.SetTemperatureToAmbient();

            Simulation.InitializeFromCurrent();

            Simulation.RefreshAllScalars(false);

            // Temperature is reset to ambient again after the status change.
            Simulation.SetStatus(SimulationStatus.Initialized, true);
            Simulation.SetTemperatureToAmbient();
            Simulation.OctreeUpdated += Simulation_OctreeUpdated;
            // The node count is recorded once initialization is complete.
            OctreeNumNodes = Simulation.Octree.AllNodes.Count;
            sw.Stop();
            Simulation.InitializationTime = sw.Elapsed;
            Simulation.NotifyTimingsChanged();
        }

        internal override void Uninitialize()
        {
            base.Uninitialize();
            // Writes Value directly, so the Consequence setter's notifications do not run;
            // UpdateRisk then recomputes and notifies.
            Consequence.Value = 1;
            UpdateRisk();
        }

        protected virtual void SetOctreeSettings()
        {
            // MaxLevel is only ever raised and MinimumEdgeLength only ever lowered. For example,
            // an inflow with CharacteristicLength 0.1 gives 0.005, which replaces a current 0.01.
            this.OctreeSettings.Inflows = Inflow.ExpandList(Inflows);
            OctreeSettings.MaxLevel = Math.Max(OctreeSettings.Inflows.Max(inf => inf.GetMaxLevel(OctreeSettings)), OctreeSettings.MaxLevel);
            OctreeSettings.MinimumEdgeLength = Math.Min((float)OctreeSettings.Inflows.Min(inf => inf.CharacteristicLength / 20), OctreeSettings.MinimumEdgeLength);

            // Taken from the ventilation settings, so the neck tolerance matches the source mesh.
            OctreeSettings.NeckTolerance = AssociatedVentilationSimulation.OctreeSettings.NeckTolerance;
        }

        /// <summary>
        /// Sets the boundary conditions for the simulation.
        /// </summary>
        internal override void SetBoundaryConditions()
        {
            // Starts from copies of the ventilation boundary conditions, then adds conditions only
            // for inflows the ventilation simulation does not already have.
            BoundaryCondition.CopyForSimulation(AssociatedVentilationSimulation.Simulation.BoundaryConditions, Simulation);

            var ventInflows = AssociatedVentilationSimulation.Inflows == null ? new List<Inflow>() : AssociatedVentilationSimulation.Inflows;
            // Ventilation inflows are removed before expansion, and Distinct drops repeats that
            // expansion produces.
            var remainingInflows = Inflow.ExpandList(Inflows.Except(ventInflows).ToList()).Distinct().ToList();

            Simulation.BoundaryConditions.AddRange(GetInflowBoundaryConditions(remainingInflows));

            FireBoundaryConditionsSet();
        }

        internal override void SetInitialConditions()
        {
            Simulation.InitialConditions = new Dictionary<Scalar, InitialCondition>();
            // Each ventilation initial condition is copied into a new one bound to this
            // simulation.
            foreach (var ventIC in AssociatedVentilationSimulation.Simulation.InitialConditions)
            {
                Simulation.InitialConditions.Add(ventIC.Key, new InitialCondition(Simulation, ventIC.Value));
            }
            if (Simulation.MultiComponentScalarAssignments != null)
            {
                var assignments = Simulation.MultiComponentScalarAssignments.Values.ToList();
                for (int i = 0; i < Simulation.MultiComponentScalarAssignments.Count; i++)
                {
                    // The first mass-fraction scalar starts at 1 and every other one at 0, so the
                    // domain starts filled with the first component.
                    Simulation.InitialConditions.Add(assignments[i], new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[] { i == 0 ? 1 : 0 }));
                }
            }

            // The passive scalar starts at 0 unless the ventilation conditions already supplied
            // it.
            if (!Simulation.InitialConditions.ContainsKey(Scalar.Passive))
            {
                Simulation.InitialConditions.Add(Scalar.Passive, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new[] { 0f }));
            }
            FireInitialConditionsSet();
        }

        #endregion

        #region Post Processing

        internal override List<PostVariable> GetSteadyVariables()
        {
            // Falls back to the standard wind variables when no ventilation simulation is
            // associated.
            List<PostVariable> variables = AssociatedVentilationSimulation != null ? AssociatedVentilationSimulation.GetSteadyVariables() : WindSimulation.StandardWindSimulationPostVariables();
            // Temperature and age-of-air entries are removed; GetSharedVariables adds its own
            // temperature entries.
            variables.RemoveAll(pv => pv.BaseScalar == Scalar.T);
            variables.RemoveAll(pv => pv.BaseScalar == Scalar.AgeOfAir);

            variables.AddRange(GetSharedVariables());
            return variables;
        }

        internal override List<PostVariable> GetTransientVariables()
        {
            // Transient output is limited to the shared dispersion variables.
            return GetSharedVariables();
        }

        internal virtual List<PostVariable> GetSharedVariables()
        {
            List<PostVariable> variables = new List<PostVariable>()
            {
                new PostVariable(Scalar.T, 1, 0, 1, "", ""),
                new PostVariable(Scalar.T, 1, -273.15f, 1, "", "°C")
            };

            var fluid = Settings.Fluid as VariableCompositionFluidMixture;
            if (fluid != null)
            {
                // If any component is combustible, the flammable volume fraction is offered both
                // in %LFL (scale 100) and in LFL (scale 1).
                if (fluid.Components.Any(f => f.IsCombustible))
                {
                    variables.Add(new FlammableGasPostVariable(fluid, 100, "Flammable Gas Volume Fraction", "%LFL"));
                    variables.Add(new FlammableGasPostVariable(fluid, 1, "Flammable Gas Volume Fraction", "LFL"));
                }

                var scalarAssignments = fluid.GetScalarAssignments(Scalar.Y0);
                variables.AddRange(fluid.GetPostVariables(this));

                foreach (var pair in scalarAssignments)
                {
                    // Entries mapped to the same scalar as the first assignment are skipped.
                    if (pair.Value != scalarAssignments.First().Value)
                    {
                        // Reaction fuel and products get no separate mass-fraction variable.
                        if (Settings.Reaction == null || !(pair.Key.Equals(Settings.Reaction.Fuel) || pair.Key.Equals(Settings.Reaction.Products)))
                        {
                            variables.Add(new MassFractionPostVariable(pair.Key, pair.Value, 100, pair.Key.Name + " Mass Fraction", "%mass"));
                        }
                    }
                }
            }
            return variables;
        }

        #endregion Post Processing

        #region ISerializable methods

        internal override void UpdateRisk()
        {
            // Sums the leak frequencies of inflows that have one; for example, 1e-3 and 2e-4 give
            // 1.2e-3.
            leakFrequency = new Frequency(Inflows.Where(inf => inf.LeakFrequency != null).Sum(inf => inf.LeakFrequency.Value));
            // For example, 1.2e-3 times a probability of 0.25 gives 3e-4, and a weighting of 2
            // then gives a risk of 6e-4.
            scenarioFrequency = LeakFrequency * VentilationProbability;
            risk = ScenarioFrequency * Consequence;
            // Every derived risk property is announced, because all of them can change together.
            NotifyChanged("VentilationProbability");
            NotifyChanged("LeakFrequency");
            NotifyChanged("ScenarioFrequency");
            NotifyChanged("Risk");
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(this.PropertyChanged, this, propertyName);
        }

        internal override void SetDefaultName(string prefix = "", string suffix = "")
        {
            if (AssociatedVentilationSimulation != null && Inflows != null)
            {
                // For example, prefix "", suffix "Copy", one leak named Leak A and ventilation
                // Wind 1 give "Leak A on Wind 1 Copy"; HVAC inflows are left out of the list.
                SimulationName = (!string.IsNullOrEmpty(prefix) ? prefix + " " : "") +
                            string.Join(",", Inflows.Where(inf => !(inf is HVAC)).Select(i => i.Name)) + " on " + AssociatedVentilationSimulation.SimulationName +
                    (!string.IsNullOrEmpty(suffix) ? " " + suffix : "");
            }
        }

        internal virtual bool HasDefaultName()
        {
            // Compares against the form with no prefix or suffix.
            return SimulationName == string.Join(",", Inflows.Where(inf => !(inf is HVAC)).Select(i => i.Name)) + " on " + AssociatedVentilationSimulation.SimulationName;

        }

        /// <summary>
        /// Each Copy adds itself to the project; the archive is cleaned once, after all copies
        /// exist.
        /// </summary>
        internal List<InflowSimulation> MakeCopies(int numCopies)
        {
            var copies = new List<InflowSimulation>(numCopies);
            for (int i = 0; i < numCopies; i++)
            {
                copies.Add(Copy());
            }
            CFDProject.CurrentCFDProject.CleanArchive("");
            return copies;
        }

        internal InflowSimulation Copy()
        {
            // The copy constructor rebuilds conditions from the ventilation simulation; the
            // initializer then replaces Simulation, Settings and OctreeSettings with deep clones
            // of this simulation's.
            InflowSimulation copy = new InflowSimulation(this)
            {
                Simulation = this.Simulation.DeepClone<CFDSimulation>(),
                Settings = this.Settings.DeepClone<CFDSettings>(),
                OctreeSettings = this.OctreeSettings.DeepClone<CFDOctreeSettings>()
            };
            CFDProject.CurrentCFDProject.InflowSimulations.Add(copy);
            // The copy's Settings is set to its cloned simulation's settings so both refer to the
            // same instance.
            copy.Settings = copy.Simulation.Settings;

            // Archive data is copied into a folder named after the copy's ID only when this
            // wrapper has no archive error and has data there.
            if (ArchiveException == null && HasDataInArchive(this.ArchivePath))
            {
                copy.ArchivePath = this.ArchivePath;
                Utilities.CopyFolderInArchive(ArchivePath, ID.ToString(), copy.ID.ToString());
            }
            copy.SetDefaultName("", "Copy");
            // The default name with "Copy" is made unique among the project's dispersion
            // simulations.
            copy.SimulationName = Utilities.MakeNameUnique(copy.SimulationName, CFDProject.CurrentCFDProject.InflowSimulations.Select(w => w.SimulationName).ToList());
            // Resolves the ventilation simulation by ID and rebinds the fluid to the copy.
            copy.CompleteDeserialization();
            copy.Progress = Progress;
            copy.SolverNotes = SolverNotes;
            copy.Message = Message;

            copy.TimeCreated = TimeCreated;
            copy.TimeStarted = TimeStarted;
            copy.OctreeNumNodes = OctreeNumNodes;
            copy.PreInitialized = PreInitialized;

            // The copy joins the queue only if the original is queued.
            if(CFDProject.CurrentCFDProject.Scheduler.IsInQueue(this))
            {
                CFDProject.CurrentCFDProject.Scheduler.AddToQueue(copy, true);
            }
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            return copy;
        }

        internal override void DeepRecover()
        {
            // Octree settings are rebuilt from the ventilation simulation and adjusted for the
            // inflows before the base recovery runs.
            this.OctreeSettings = AssociatedVentilationSimulation.OctreeSettings.DeepClone<CFDOctreeSettings>();
            SetOctreeSettings();
            base.DeepRecover();
        }

        internal override void Recover(WrapperSummaryData recoveryData)
        {
            // Same preparation as DeepRecover, applied before the summary-based recovery.
            this.OctreeSettings = AssociatedVentilationSimulation.OctreeSettings.DeepClone<CFDOctreeSettings>();
            SetOctreeSettings();
            base.Recover(recoveryData);
        }

        public override string ToString()
        {
            return SimulationName;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only the ventilation ID is stored; the simulation object is looked up again on load.
            info.AddValue("VentilationSimulationID", VentilationSimulationID);
            info.AddValue("Consequence", Consequence);
            PostGetObjectData();
        }

        internal override void DeserializeWrapper(SerializationInfo info)
        {
            base.DeserializeWrapper(info);
            VentilationSimulationID = (Guid)info.GetValue("VentilationSimulationID", typeof(Guid));
            try
            {
                // Assigning through the property also runs UpdateRisk and the project risk
                // notification.
                Consequence = (ConsequenceWeighting)info.GetValue("Consequence", typeof(ConsequenceWeighting));
            }
            catch (Exception)
            {
                Consequence = new ConsequenceWeighting(1.0); // occurs when loaded without Consequence
            }
        }

        internal override void CompleteDeserialization()
        {
            // Stays null if the current project has no ventilation simulation with the stored ID.
            AssociatedVentilationSimulation = CFDProject.CurrentCFDProject.VentilationSimulations.FirstOrDefault(s => s.ID == VentilationSimulationID);

            (Settings.Fluid as VariableCompositionFluidMixture).AssociatedSimulationWrapper = this;
            // The ventilation domain is copied only when this wrapper has no domain or one of zero
            // volume.
            if (AssociatedVentilationSimulation.Domain != null)
                if (Domain == null || Domain.Volume == 0)
                    domain = new BoundingBox(AssociatedVentilationSimulation.Domain);
            // Runs after the ventilation simulation and fluid binding are restored.
            base.CompleteDeserialization();
        }

        internal override void AdjustOctreeSettings(CFDOctreeSettings octreeSettings)
        {
            // A null settings object is ignored rather than passed to the base.
            if (octreeSettings != null)
                base.AdjustOctreeSettings(octreeSettings);
        }

        /// <summary>
        /// Marked NonSerialized so subscribers are not written with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
