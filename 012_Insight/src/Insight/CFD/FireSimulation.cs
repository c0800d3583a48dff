/*
 * Builds and runs a fire simulation on top of an existing ventilation simulation. The constructor
 * copies the ventilation simulation's geometry, domain, inflows, turbulence model and ambient
 * temperature. It then picks combustion, soot, radiation and spectral defaults based on whether
 * any inflow fluid is a hydrocarbon. Initialize_DoWork locks the ventilation simulation and reads
 * its octree data, either live or from its compressed stream. From that data it builds this
 * simulation's octree, then sets up initial conditions, adaption criteria and solver settings. A
 * timestamped radiation octree is cached for reuse, and radiation can be re-solved on a background
 * worker for one fire or for every complete fire, after which G-based contours and isosurfaces are
 * marked out of date.
 */
using System;
using System.Runtime.Serialization;
using Insight.Maths;
using Insight.Geometry;
using Insight.Octrees;
using Insight.CFD.PostProcessing;
using System.ComponentModel;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Linq;
using Insight.Common;
using Insight.Common.Units;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Input;

namespace Insight.CFD
{
    /// <summary>
    /// Custom serialization goes through the (SerializationInfo, StreamingContext) constructor,
    /// which hands the data to DeserializeWrapper.
    /// </summary>
    [Serializable]
    [DisplayName("Fire Simulation")]
    public class FireSimulation : InflowSimulation, INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// Marked NonSerialized so subscribers are not written out with the simulation;
        /// NotifyChanged raises it.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Appends Scalar.r to the base class's required scalars; ShowPowerDiagnostics later reads
        /// n.r on every node, so the scalar must be present.
        /// </summary>
        [Browsable(false)]
        internal override List<Scalar> MinimumScalarInfo => base.MinimumScalarInfo.Concat(new List<Scalar>{ Scalar.r} ).ToList();


        /// <summary>
        /// Membership is decided by the current project's FireSimulations list, so a fire that has
        /// not yet been added reports false.
        /// </summary>
        [Browsable(false)]
        internal override bool InProject => CFDProject.CurrentCFDProject.FireSimulations.Contains(this);

        #region Models
        [Category("Models")]
        [DisplayName("Combustion")]
        [Description("The combustion model used in the simulation.")]
        [PropertyOrder(2)]
        public string CombustionModelString
        {
            get
            {
                // Enum values without a case fall through to "None", the same text as an explicit
                // None; the other model string properties below follow the same pattern.
                switch (Settings.CombustionModel)
                {
                    case CombustionModels.None:
                        return "None";
                    case CombustionModels.EddyDissipationModel:
                        return "Eddy-Dissipation Model";
                    case CombustionModels.EddyDissipationConcept:
                        return "Eddy-Dissipation Concept";
                    default:
                        return "None";
                }
            }
        }

        [Category("Models")]
        [DisplayName("Radiation")]
        [Description("The radiation model used in the simulation.")]
        [PropertyOrder(3)]
        public string RadiationModelString

        {
            get
            {
                switch (Settings.RadiationModel) 
                { 
                    case RadiationModels.None:
                        return "None";
                    case RadiationModels.P1:
                        return "P1";
                    case RadiationModels.DTM:
                        return "Discrete Transfer Radiation Model (DTRM)";
                    case RadiationModels.DOM:
                        return "Discrete Ordinates Method (DOM)";
                    case RadiationModels.RadiativeFraction:
                        return "Radiative Fraction";
                    case RadiationModels.HybridP1DTM:
                        return "Hybrid P1-DTRM";
                    default:
                        return "None";
                }
            }
        }

        [Category("Models")]
        [DisplayName("Spectral")]
        [Description("The spectral model used in the simulation.")]
        [PropertyOrder(4)]
        public string SpectralModelString

        {
            get
            {
                switch (Settings.SpectralModel) {
                    case SpectralModels.None:
                        return "None";
                    case SpectralModels.TNF:
                        return "TNF (Gray)";
                    case SpectralModels.WSGGM1:
                        return "WSGGM-Hottel";
                    case SpectralModels.WSGGM2:
                        return "WSGGM-Johansson";
                    case SpectralModels.Dravaza:
                        return "Dravaza";
                    default:
                        return "None";
                }
            }
        }

        [Category("Models")]
        [DisplayName("Soot")]
        [Description("The soot model used in the simulation.")]
        [PropertyOrder(4)]
        public string SootModelString

        {
            get
            {
                switch (Settings.SootModel) {
                    case SootModels.None:
                        return "None";
                    case SootModels.FOX:
                        return "Formation-Oxidation (1-Eqn)";
                    case SootModels.Magnussen:
                        return "Magnussen (2-Eqn)";
                    default:
                        return "None";
                }
            }
        }


        #endregion

        #region Reaction

        [Category("Reaction")]
        [DisplayName("Fuel")]
        [Description("The fuel of the reaction.")]
        [PropertyOrder(1)]
        public string ReactantsString
        {
            get
            {
                // Reaction is null when the constructor found no hydrocarbon inflow fluid, so
                // every reaction property has a fallback for that case.
                if (Settings.Reaction == null)
                    return "None";
                return Settings.Reaction.Fuel.Name;
            }
        }

        [Category("Reaction")]
        [DisplayName("Oxidant")]
        [Description("The oxidant of the reaction.")]
        [PropertyOrder(2)]
        public string OxidantString
        {
            get
            {
                if (Settings.Reaction == null)
                    return "None";
                return Settings.Reaction.Oxidant.Name;
            }
        }

        [Category("Reaction")]
        [DisplayName("Products")]
        [Description("The products of the reaction.")]
        [PropertyOrder(3)]
        public string ProductsString
        {
            get
            {
                if (Settings.Reaction == null)
                    return "None";
                // Joins the names of every product component with ", ", so two components A and B
                // show as "A, B".
                return string.Join(", ", Settings.Reaction.Products.Components.Select(p => p.Name));
            }
        }

        [Category("Reaction")]
        [DisplayName("Heat of Reaction")]
        [Description("The heat produced per mole of fuel burnt.")]
        [PropertyOrder(6)]
        public string HeatString
        {
            get
            {
                // Scales HeatOfReaction by 1e-6 before formatting with "N" (group separators, two
                // decimals). For example, a stored 2,000,000,000 shows as "2,000.00 [ kJ/mol ]".
                // With no reaction the text is "0 [ kJ/mol ]".
                return (Settings.Reaction == null ? "0" : (1e-6 * Settings.Reaction.HeatOfReaction).ToString("N")) + " [ kJ/mol ]";
            }
        }

        [Category("Reaction")]
        [DisplayName("Total Power")]
        [Description("The power released assuming all combustible gases are fully burnt.")]
        [PropertyOrder(7)]
        public Power TotalPower => new Power(Settings.Reaction == null ? 0 : Inflow.ExpandList(Inflows).Sum(inf => Settings.Reaction.TotalPower(inf)));

        [Category("Reaction")]
        [DisplayName("Stoichiometric Mass Ratio")]
        [Description("The ratio of oxidant to fuel mass required for complete combustion.")]
        [PropertyOrder(5)]
        public string StoichiometricRatioString => Settings.Reaction == null? "" :  Settings.Reaction.StoichiometricMassRatio.ToString("G3");

        [Category("Reaction")]
        [DisplayName("Formula")]
        [Description("The ratio of oxidant to fuel mass required for complete combustion.")]
        [PropertyOrder(4)]
        public string FormulaString => Settings.Reaction == null ? "No Reaction" : Settings.Reaction.FormulaString();

        #endregion

        [Browsable(false)]
        public override string ToolTipSummary
        {
            get
            {
                // A transient simulation, for example, gives "Transient Fire Simulation" followed
                // by a newline and then SolverNotes.
                return (Settings.TemporalDiscretization == TemporalDiscretization.Steady ? "Steady" : "Transient") + " Fire Simulation\n" + SolverNotes;
            }
        }

        /// <summary>
        /// Caches one radiation octree together with the time it was built for. GetRadiationOctree
        /// reuses it only on an exact time match, and ClearActiveRadiationData resets the pair to
        /// (0, null).
        /// </summary>
        private (float timestamp, RadiationOctree radiationOctree) ActiveRadiationData;

        [Browsable(false)]
        public ICommand RecalculateRadiationCommand => new DelegateCommand(RecalculateRadiation);

        internal FireSimulation()
        {
        }

        /// <summary>
        /// Wraps the single inflow in a new list and delegates to the list constructor.
        /// </summary>
        internal FireSimulation(CFDSimulationWrapper ventilationSimulation, Inflow inflow, CFDSettings transientOverride = null) : this(ventilationSimulation, new List<Inflow>{inflow }, transientOverride)
        {
        }

        internal FireSimulation(CFDSimulationWrapper ventilationSimulation, List<Inflow> flows, CFDSettings transientOverride = null)
        {
            AssociatedVentilationSimulation = ventilationSimulation;
            // Stores the caller's list itself, not a copy, so the AddRange below also appends the
            // ventilation inflows to the caller's list.
            Inflows = flows;
            // Copies the geometry list, so adding or removing geometry here leaves the ventilation
            // simulation's list unchanged.
            IncludedGeometry = new List<Geometry.Geometry>(ventilationSimulation.IncludedGeometry);
            // Ventilation inflows are appended after the fire inflows, so the fire inflows stay
            // first; ShowPowerDiagnostics reads Inflows[0].
            if (ventilationSimulation.Inflows != null && ventilationSimulation.Inflows.Count > 0) Inflows.AddRange(ventilationSimulation.Inflows);


            // Setup model & properties
            Settings.TurbulenceModel = ventilationSimulation.Settings.TurbulenceModel;
            // Reaction is reset and then built only from the first inflow whose fluid is a
            // hydrocarbon; any later hydrocarbon inflows do not affect it.
            Settings.Reaction = null;
            if (Inflows.Any(inf => inf.Fluid.IsHydrocarbon))
            {
                Settings.Reaction = new HydrocarbonReaction(Inflows.First(inf => inf.Fluid.IsHydrocarbon).Fluid);
            }

            // With a reaction the defaults are EDM, FOX soot, DTM radiation and the WSGGM1
            // spectral model; without one, all four are None.
            Settings.CombustionModel = Settings.Reaction == null ? CombustionModels.None : CombustionModels.EddyDissipationModel;
            Settings.SootModel = Settings.Reaction == null ? SootModels.None : SootModels.FOX;
            Settings.RadiationModel = Settings.Reaction == null ? RadiationModels.None : RadiationModels.DTM;
            Settings.SpectralModel = Settings.Reaction == null ? SpectralModels.None : SpectralModels.WSGGM1;
            // The mixture receives this simulation and is created after Reaction has been chosen.
            Settings.Fluid = new VariableCompositionFluidMixture(this);
            AmbientTemperature = new Temperature(ventilationSimulation.AmbientTemperature);
            // The transient override is applied after the model defaults, so its transient
            // settings take precedence.
            if (transientOverride != null) Settings.CopyTransientSettingsFrom(transientOverride);
            Domain = new BoundingBox(ventilationSimulation.Domain);

            // The solver object is created last, once settings, fluid, temperature and domain are
            // in place, because it is given this wrapper.
            Simulation = new CFDSimulation(this);
            // If the scheduler already holds this simulation, the new solver starts in the
            // Scheduled status.
            if (CFDProject.CurrentCFDProject.Scheduler.IsInQueue(this)) Simulation.SetStatus(SimulationStatus.Scheduled, true);

            UpdateRisk();
        }

        /// <summary>
        /// Deserialization path; everything is restored inside DeserializeWrapper.
        /// </summary>
        internal FireSimulation(SerializationInfo info, StreamingContext context)
        {
            DeserializeWrapper(info);
        }

        /// <summary>
        /// Runs the full set-up in a fixed order. It copies ventilation data into a new octree,
        /// freezes voxels, sets up the solver and initial conditions, and configures adaption and
        /// solver parameters. It then adapts the octree, reinitializes scalars and boundary
        /// conditions, and marks the simulation Initialized.
        /// </summary>
        internal override void Initialize_DoWork()
        {
            // Set up
            PreInitialized = true;
            // Combustion, radiation and soot solving are all switched on, whatever models the
            // constructor chose.
            Settings.SolveCombustion = true;
            Settings.SolveRadiation = true;
            Settings.SolveSoot = true;
            Settings.SmoothInitialConditions = false;
            domain = new BoundingBox(AssociatedVentilationSimulation.Domain);
            // Domain and Simulation.Domain get separate BoundingBox instances built from the
            // ventilation domain's corners.
            Simulation.Domain = new BoundingBox(Domain.MinPoint, Domain.MaxPoint);
            Name = "CFD Simulation";
            Settings.AdaptOnHVAC = false;


            // Prepare ventilation simulation for octree data
            AssociatedVentilationSimulation.LockState = true;
            // After locking, waits on StateTransitionSignal so that any state change already in
            // progress finishes before the ventilation State is read.
            AssociatedVentilationSimulation.StateTransitionSignal.WaitOne();
            // A deep clone, so the XYGrading, Inflows and auto-adjust changes below do not alter
            // the ventilation simulation's settings.
            OctreeSettings = AssociatedVentilationSimulation.OctreeSettings.DeepClone();

            // Get ventilation data
            CFDOctreeSerializationHelper ventilationData = null;
            // Awake ventilation simulations are read directly. Sleeping or archived ones are read
            // from their compressed octree stream, and an archive is first restored to Sleep.
            if ((AssociatedVentilationSimulation.State == SimulationState.AwakeForPost) || (AssociatedVentilationSimulation.State == SimulationState.AwakeForSolution))
            {
                ventilationData = new CFDOctreeSerializationHelper(AssociatedVentilationSimulation);
            }
            else if ((AssociatedVentilationSimulation.State == SimulationState.Sleep) || (AssociatedVentilationSimulation.State == SimulationState.Archive))
            {
                if (AssociatedVentilationSimulation.State == SimulationState.Archive)
                {
                    AssociatedVentilationSimulation.LockState = false;  // Needed to allow it to restore
                    AssociatedVentilationSimulation.SetState(SimulationState.Sleep, true, false);
                    AssociatedVentilationSimulation.LockState = true;
                }

                ventilationData = CFDOctreeSerializationHelper.Decompress(AssociatedVentilationSimulation.Simulation.SerializedOctreeCompressedStream);
            }

            // Prepare ventilation simulation footprint for deletion
            AssociatedVentilationSimulation.LockState = false;

            // Create spatial discretization
            if (!AssociatedVentilationSimulation.OctreeSettings.BoundaryLayerGrading)
            {
                // If ventilation simulation is isotropic, simply copy it
                Simulation.Octree = ventilationData.CreateOctree(this);
                // Every external node is marked initialized before the nodes listed as needing
                // interpolation are filled from the saved scalars.
                Simulation.ForAllExternal(n => n.IsInitialized = true);
                Simulation.Octree.InterpolateFromKnownValues(ventilationData.NodesRequiringInterpolation, ventilationData.SavedScalars);

                // Only this isotropic branch sets Inflows without changing grading or auto-adjust;
                // the graded branch below sets them along with those options.
                OctreeSettings.Inflows = Inflow.ExpandList(Inflows);
            }
            else
            {
                // If ventilation simulation has boundary layer, we want to preserve it using the xy grading
                // however, we want to use a new octree (as it may have different nodes that need to be merged)
                // so we create a new octree with xygrading

                // Create a ventilation octree
                CFDOctree ventilationOctree = ventilationData.CreateOctree(AssociatedVentilationSimulation);

                // Create a new octree using the xy grading of the ventilation simulation octree
                OctreeSettings.XYGrading = true;
                // Auto-adjust is turned off so voxel sizes come from the cloned ventilation
                // settings. The ventilation octree's zLevels are passed in so the vertical levels
                // match.
                OctreeSettings.Inflows = Inflow.ExpandList(Inflows);
                OctreeSettings.AutoAdjustVoxelMaxSize = false;
                OctreeSettings.AutoAdjustVoxelMinSize = false;
                Simulation.CreateOctree(OctreeSettings, IncludedGeometry, IncludedPorousRegions, ventilationOctree.zLevels);

                // Merge new octree to be the same as the ventilation octree and ensure all nodes are set to external
                Simulation.Octree.AdaptOnVentilationSimulation(ventilationOctree);
                // Flags are cleared here. The loop below interpolates every solver node whose Flag
                // is still false after SetValuesOnMatchingNodes has run.
                Simulation.Octree.SetSolverNodes(false);
                Simulation.Octree.ForAllExternal(n => n.IsInitialized = true);
                Simulation.Octree.SetAllNodeFlags(false);

                // Copy Values from Ventilation data
                Simulation.Octree.SetValuesOnMatchingNodes(ventilationOctree, ventilationData);

                // Interpolate remaining values from the ventilation simulation using trilinear interpolation
                List<Func<CFDNode, float>> getValues = ventilationData.SavedScalars.Select(s => CFDSimulation.GetScalarValue[s]).ToList();
                List<Action<CFDNode, float>> setValues = ventilationData.SavedScalars.Select(s => CFDSimulation.SetScalarValue[s]).ToList();
                // Each partition covers the half-open range Item1 to Item2 of SolverNodes, so each
                // node is written by only one thread.
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        // Get average of values at the voxel's corners
                        CFDNode baseNode = Simulation.Octree.SolverNodes[i];
                        if (!baseNode.Flag)
                        {
                            // One value is returned per getter and narrowed to float before it is
                            // stored on the node.
                            List<float> values = ventilationOctree.InterpolateValuesFromOctreeLocation(baseNode.Position, getValues, false).Select(d => (float)d).ToList();

                            for (int j = 0; j < ventilationData.SavedScalars.Count; j++)
                                setValues[j](baseNode, values[j]);
                        }
                    }
                });

                // Finally release memory assigned to ventilation octree
                ventilationOctree.Clear();
                ventilationOctree = null;

                // Copy all current values to old values
                Simulation.CopyCurrentToOld(ventilationData.SavedScalars);
            }

            // Flags are reset in both branches so that no interpolation marks remain.
            Simulation.Octree.SetAllNodeFlags(false);

            // Freeze solver nodes
            for (int i = 0; i < Simulation.Octree.Levels.Count;i++)
                Simulation.Octree.Levels[i].Voxels.ForEach(v => v.Freeze());


            // Next set up the Simulation
            Simulation.SetUpSimluation(this);

            // Set Intial conditions & Boundary Conditions
            SetInitialConditions();

            // Then set ambient oxygen
            if (Simulation.MultiComponentScalarAssignments.Keys.Any(f => f.Equals(Fluid.O2)))
            {
                // O2 is located with Equals and set to the air mass fraction across the octree.
                // Base mass fractions are then reset with a null argument.
                var scalarO2 = Simulation.MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(Fluid.O2)).Value;
                Simulation.Octree.SetValues(scalarO2, Fluid.O2AirMassFraction, true);
                Simulation.SetBaseMassFractionValues(null);
            }



            /* -------------------------------------------------------------------------------------------------
             *                                    CONFIGURE ADAPTION
             * -------------------------------------------------------------------------------------------------
             */

            // First get and remove O2 species from the adaption criteria (since it is the ambient fluid)
            List<Scalar> speciesScalars = Simulation.MultiComponentScalarAssignments.Values.ToList().GetRange(1, Simulation.MultiComponentScalarAssignments.Count - 1);

            // Configure default fluid mixture fraction adaption
            Settings.DivideFactor = 0.075f;
            // Merging uses the same threshold as division, and one GradientAdaptionCriterion is
            // built per species scalar from these Settings.
            Settings.MergeFactor = Settings.DivideFactor;
            Settings.LengthNormalizationFactor = 0.5f;
            var adaptCriteria = speciesScalars.Select(s => new GradientAdaptionCriterion(s, Settings)).Cast<AdaptionCriterion>().ToList();

            // Configure fuel and product adaption to be more strict
            float strictFactor = 4;
            // First requires Settings.Reaction to be set and its fuel and products to have scalar
            // assignments; otherwise it throws InvalidOperationException.
            Scalar fuelScalar = Simulation.MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(Settings.Reaction.Fuel)).Value;
            Scalar productScalar = Simulation.MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(Settings.Reaction.Products)).Value;
            // Every entry here was created as a GradientAdaptionCriterion above, so the as-cast
            // does not yield null.
            foreach (var gradientCrit in adaptCriteria.Select(c => c as GradientAdaptionCriterion))
            {
                // Only the fuel and product criteria are scaled by 4; every other species
                // criterion keeps the factors it was built with.
                if (gradientCrit.Scalar == fuelScalar || gradientCrit.Scalar == productScalar)
                {
                    gradientCrit.DivideFactor *= strictFactor;
                    gradientCrit.MergeFactor *= strictFactor;
                }
            }

            // Remove O2 Scalar and configure value adaption on mass fractions more strict
            if (Simulation.MultiComponentScalarAssignments.Keys.Any(f => f.Equals(Fluid.O2)))
            {
                var scalarO2 = Simulation.MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(Fluid.O2)).Value;
                // Remove does nothing when O2 is not in the list, for example when GetRange
                // already left it out.
                speciesScalars.Remove(scalarO2);
            }
            var massFractionCrit = speciesScalars.Select(s => new ValueAdaptionCriterion(s, 1E-4f, 2)).Cast<AdaptionCriterion>().ToList();

            // Generate the adaption criteria
            Settings.AdaptionCriteria = adaptCriteria.Concat(massFractionCrit).ToList();

            // If we have an expansion fluid set up the expand adaption settings
            Settings.AdaptionType = AdaptionType.DivideAndMerge;
            if (ExpansionConcentration != null && ExpansionConcentration.Value > 0 && ExpansionFluid != null)
            {
                // The |= keeps DivideAndMerge and adds Expand, which happens only when the
                // expansion concentration is positive and a fluid is set.
                Settings.AdaptionType |= AdaptionType.Expand;
            }

            // Set adaption frequency to be twice as often as inflow simulations
            AdjustOctreeSettings();


            /* -------------------------------------------------------------------------------------------------
             *                                   CONFIGURE SOLVER DATA
             * -------------------------------------------------------------------------------------------------
             */

            // Configure settings both steadey and transient
            if (Settings.TemporalDiscretization == TemporalDiscretization.Steady)
            {
                // In steady mode the adaption window runs from 200 to 320 at intervals of 40,
                // which covers iterations 200, 240, 280 and 320, inside the 400-iteration cap.
                Settings.FirstAdaption = 200;
                Settings.LastAdaption = 320;
                Settings.AdaptionFrequency = 40;
                Settings.ConvergenceResidual = 1E-8f;
                Settings.MaxOuterIterations = 400;
                Settings.MassFractionIterationExtension = 250;
                Settings.UnderRelaxationFactor = 0.75f;
            } 
            else
            {
                Settings.FirstAdaption = 1;
                // Adaption runs on every step from the first up to two before the end; for
                // example, 100 time steps gives a last adaption at 98.
                Settings.LastAdaption = Settings.NumTimeSteps - 2;
                Settings.AdaptionFrequency = 1;
                Settings.ConvergenceResidual = 1E-5f;
                Settings.MinOuterIterations = 1;
                Settings.MaxOuterIterations = 5;
                // Inflows.Min takes the smallest step each inflow returns for the given Courant
                // arguments.
                float min_Tstep = Inflows.Min(inf => (float)inf.GetTimestepFromCourantNumber(10, 0.1));
                // For short simulations have a limit on time-step if one hasn't been set
                if (min_Tstep < Settings.TimeStep || Settings.TimeStep <= 0) Settings.TimeStep = min_Tstep;
                Settings.UnderRelaxationFactor = 0.75f;

                // Set up transient scalars (could always add substances etc)
                Settings.TransientSaveScalars = new List<Scalar>();
                // Saves every species scalar except the first assignment, then T, k, G and Soot.
                Settings.TransientSaveScalars.AddRange(Simulation.MultiComponentScalarAssignments.Values.ToList().GetRange(1, Simulation.MultiComponentScalarAssignments.Count - 1));

                // Write temperature for checking and
                Settings.TransientSaveScalars.Add(Scalar.T);
                Settings.TransientSaveScalars.Add(Scalar.k);
                Settings.TransientSaveScalars.Add(Scalar.G);
                Settings.TransientSaveScalars.Add(Scalar.Soot);
            }


            // These relaxation factors apply in both steady and transient modes.
            Settings.UnderRelaxationFactorPressure = 0.5f;
            Settings.UnderRelaxationFactorTurbulence = 0.5f;
            Settings.UnderRelaxationFactorSoot = 0.5f;
            Settings.UnderRelaxationFactorEnthalpy = 0.25f;

            Settings.BuoyancyModel = BuoyancyModel.Full;
            Settings.BuoyancyOption = BuoyancyTurbulence.ProductionOnly;
            Settings.CalcAgeOfAir = false;

            // Settings are applied to the octree and reported before adaption, so
            // AdaptForInflowSimulation uses the new values.
            SetOctreeSettings();
            Simulation.Octree.Settings = OctreeSettings;
            NotifyOctreeChanges();
            Simulation.Octree.AdaptForInflowSimulation(Simulation.IsTransient);

            // Reinitialize based on updated octree
            Simulation.HandleOctreeUpdate();

            // Store density based upon any boundary conditions placed
            Simulation.StoreOldValues(Scalar.rho);

            // Setup pressure on Entities
            RefreshOctreeEntities();


            // Reset remaining scalars to be zero (except for ambient species values)
            Simulation.ResetScalars(Scalar.Passive);
            Simulation.SetAdaptionTransportScalars(true);
            // The Passive scalar is reset and adaption transport is enabled before boundary
            // conditions are applied.
            SetBoundaryConditions();

            Simulation.SetTemperatureToAmbient();

            // Temperature is set to ambient first, so InitializeFromCurrent starts from ambient
            // values.
            Simulation.InitializeFromCurrent();

            // Skipped when the simulation has no radiation model object.
            if (Simulation.RadiationModel != null)
            {
                Simulation.RadiationModel.SetAmbientIncidentRadiation();
            }
            Simulation.RefreshAllScalars();

            // Upon completion, as a safeguard, take ownership of all external nodes and make sure they are at the ambient temperature
            // Fires now fairly robust but it is possible for a node to steal the value from a neighbouring solver node it is near
            Simulation.SetStatus(SimulationStatus.Initialized, true);
            // Temperature is set to ambient a second time, after the status change, to restore any
            // external node that picked up a neighbour's value.
            Simulation.SetTemperatureToAmbient();

            // Subscribed only after initialization, so the handler runs only on later octree
            // updates.
            Simulation.OctreeUpdated += Simulation_OctreeUpdated;

            // Store the initialized number of nodes (needed for projected metrics display)
            OctreeNumNodes = Simulation.Octree.AllNodes.Count;
        }

        internal override void Uninitialize()
        {
            // The cached radiation octree is cleared before the base class uninitializes.
            ClearActiveRadiationData();
            base.Uninitialize();
        }

        /// <summary>
        /// Clears the cached octree's data, drops the reference and resets the timestamp, so the
        /// next GetRadiationOctree call always builds a new one.
        /// </summary>
        internal void ClearActiveRadiationData()
        {
            if (ActiveRadiationData.radiationOctree != null)
            {
                ActiveRadiationData.radiationOctree.Clear();
                ActiveRadiationData.radiationOctree = null;
            }
            ActiveRadiationData.timestamp = 0;
        }

        /// <summary>
        /// Defaults to the simulation's own octree and to time +∞. Because +∞ equals itself,
        /// repeated calls without a time reuse the cache. The cache key is the time alone: a call
        /// at time 5 after one at time 5 returns the cached octree even for a different dataOctree,
        /// while a call at time 10 clears it and builds a new one.
        /// </summary>
        internal RadiationOctree GetRadiationOctree(CFDOctree dataOctree = null, float time = float.PositiveInfinity)
        {
            if (dataOctree == null) dataOctree = Simulation.Octree;
            if (ActiveRadiationData.radiationOctree!= null && ActiveRadiationData.timestamp == time)
            {
                return ActiveRadiationData.radiationOctree;
            }
            else
            {
                ClearActiveRadiationData();

                ActiveRadiationData = (time, new RadiationOctree(this, dataOctree));
                return ActiveRadiationData.radiationOctree;
            }
        }

        internal override void ArchiveWithoutSaving()
        {
            // The radiation cache is dropped before archiving, so it never outlives the octree
            // data it was built from.
            ClearActiveRadiationData();
            base.ArchiveWithoutSaving();
        }

        internal override bool ArchiveOctreeData()
        {
            ClearActiveRadiationData();
            return base.ArchiveOctreeData();
        }


        /// <summary>
        /// Lists the post-processing variables for this fire. These are temperature in K and °C
        /// (300 K shows as 26.85 °C), incident radiation scaled by 1E-3 (2500 becomes 2.5 kW/m²),
        /// soot in %mass, %vol and ppm, the %LFL variable, the fluid's own variables, and one mass
        /// fraction for each species after the first.
        /// </summary>
        internal override List<PostVariable> GetSharedVariables()
        {
            // Null when the fluid is not a VariableCompositionFluidMixture; the soot volume
            // variables still receive it, and the block below is skipped.
            VariableCompositionFluidMixture fluid = Settings.Fluid as VariableCompositionFluidMixture;

            var postVars = new List<PostVariable>
            {
                // Default scalars
                new PostVariable(Scalar.T, 1, 0, 1),
                new PostVariable(Scalar.T, 1, -273.15f, 1, "", "°C"),

                // Radiation, can't remove, but the flux is the most useful variable
                new IncidentRadiationPostVariable(1E-3f, "Incident Radiation", "kW/m²"),

                new PostVariable(Scalar.Soot, 100, 0, 1, "Soot Mass Fraction", "%mass"),
                new VolumeFractionSootVariable(fluid, 100, "Soot Volume Fraction", "%vol"),
                new VolumeFractionSootVariable(fluid, 1E6f, "Soot Volume Fraction", "ppm"),
            };

            if (fluid != null)
            {

                // Add % fuel gas required
                if (fluid.Components.Any(f => f.IsCombustible))
                {
                    // The %LFL variable is added only when at least one component is combustible.
                    postVars.Add(new FlammableGasPostVariable(fluid, 100, "Flammable Gas Volume Fraction", "%LFL"));
                }


                // Add all species data
                var massFractions = fluid.GetScalarAssignments(Scalar.Y0);

                // Add % volumes for multi-component (such as a hydrocarbon)
                postVars.AddRange(fluid.GetPostVariables(this));

                // Add mass fractions for other fluids
                foreach (var substanceNScalar in massFractions)
                {
                    // Skips every entry whose scalar equals that of the first Y0 assignment, so
                    // the first species gets no mass-fraction variable.
                    if (substanceNScalar.Value == massFractions.First().Value) continue;
                    postVars.Add(new MassFractionPostVariable(substanceNScalar.Key, substanceNScalar.Value, 100, substanceNScalar.Key.Name + " Mass Fraction", "%mass"));
                }
            }

            return postVars;
        }

        /// <summary>
        /// Rebuilds the initial conditions for this simulation. It wraps each ventilation condition
        /// in a new InitialCondition bound to this Simulation, then sets OXYGEN and NITROGEN to
        /// their air mass fractions and every other species to zero. Dictionary.Add throws if a
        /// species scalar already has a copied condition. Passive is added at zero only when
        /// missing.
        /// </summary>
        internal override void SetInitialConditions()
        {
            Simulation.InitialConditions = new Dictionary<Scalar, InitialCondition>();
            foreach (var condition in AssociatedVentilationSimulation.Simulation.InitialConditions)
            {
                Simulation.InitialConditions.Add(condition.Key, new InitialCondition(Simulation, condition.Value));
            }

            if (Simulation.MultiComponentScalarAssignments != null)
            {
                foreach (var substanceScalar in Simulation.MultiComponentScalarAssignments)
                {
                    if (substanceScalar.Key.Name == "OXYGEN") Simulation.InitialConditions.Add(substanceScalar.Value, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new[] { Fluid.O2AirMassFraction }));
                    else if (substanceScalar.Key.Name == "NITROGEN") Simulation.InitialConditions.Add(substanceScalar.Value, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new[] { Fluid.N2AirMassFraction }));
                    else Simulation.InitialConditions.Add(substanceScalar.Value, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new[] { 0.0f }));
                }
            }

            if (!Simulation.InitialConditions.ContainsKey(Scalar.Passive)) Simulation.InitialConditions.Add(Scalar.Passive, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new[] { 0.0f }));
        }

        internal override void NotifyChanged(string propertyName)
        {
            // Raises PropertyChanged through the shared NotifyPropertyChanged helper, passing this
            // object as the sender.
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        /// <summary>
        /// Builds the name from the non-HVAC inflow names. For an OpenSimulation, prefix "A" with
        /// inflow "Burner", EDM, WSGGM1 and FOX gives "A Burner EDM / WSGGM-1 / FOX". Any non-EDM
        /// combustion shows "EDC", any non-FOX soot shows "MAG", and an unmatched spectral model
        /// leaves that slot empty. Otherwise the result is "A Burner on " followed by the
        /// ventilation simulation's name.
        /// </summary>
        internal override void SetDefaultName(string prefix = "", string suffix = "")
        {
            if (AssociatedVentilationSimulation != null && Inflows != null)
            {
                if (AssociatedVentilationSimulation is OpenSimulation)
                {
                    var spectralString = "";
                    switch (Settings.SpectralModel)
                    {
                        case SpectralModels.WSGGM1: spectralString = "WSGGM-1"; break;
                        case SpectralModels.WSGGM2: spectralString = "WSGGM-2"; break;
                        case SpectralModels.TNF: spectralString = "TNF"; break;
                        case SpectralModels.Dravaza: spectralString = "Dravaza"; break;
                    }
                    SimulationName = (!string.IsNullOrEmpty(prefix) ? prefix + " " : "") + string.Join(",", Inflows.Where(inf => !(inf is HVAC)).Select(i => i.Name)) + " " + (Settings.CombustionModel == CombustionModels.EddyDissipationModel ? "EDM": "EDC") + " / " + spectralString + " / " + (Settings.SootModel == SootModels.FOX ? "FOX" : "MAG") + (!string.IsNullOrEmpty(suffix) ? " " + suffix : "");
                }
                else
                {
                    SimulationName = (!string.IsNullOrEmpty(prefix) ? prefix + " " : "") + string.Join(",", Inflows.Where(inf => !(inf is HVAC)).Select(i => i.Name)) + " on " + AssociatedVentilationSimulation.SimulationName + (!string.IsNullOrEmpty(suffix) ? " " + suffix : "");
                }
            }
        }

        internal override bool HasDefaultName()
        {
            // Compares against the names joined with "," plus " Fire on " and the ventilation
            // simulation's name, with no prefix or suffix.
            return SimulationName == string.Join(",", Inflows.Where(inf => !(inf is HVAC)).Select(i => i.Name))+ " Fire on " + AssociatedVentilationSimulation.SimulationName;
        }

        internal override void CompleteDeserialization()
        {
            base.CompleteDeserialization();
            // Re-links the reaction's BaseFluid to the first hydrocarbon inflow fluid; First
            // throws if no such inflow remains.
            if (Settings.Reaction != null) Settings.Reaction.BaseFluid = Inflows.First(inf => inf.Fluid.IsHydrocarbon).Fluid;
        }

        /// <summary>
        /// Shows a message box that compares the heat released inside the domain with the inflow
        /// power. It recomputes the reaction rate, sums -r × heat per node over volume (heat is
        /// HeatOfReaction / 1E6, so 8E8 gives 800) and sums r × fuel molar mass. It also shows
        /// TotalPower × 1E-6 and the first inflow's mass flow.
        /// </summary>
        internal void ShowPowerDiagnostics()
        {
            var reaction = Simulation.Settings.Reaction;
            var fluid = Simulation.Settings.Fluid;
            Simulation.CombustionModel.CalculateReactionRate(true);
            float heatMJ = reaction.HeatOfReaction / 1E6f;
            double combusted = Simulation.Octree.GetVolumeSum(n => -n.r * heatMJ);
            double heatin = TotalPower.Value * 1E-6;

            var fuelScalar = Simulation.MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(reaction.Fuel)).Value;
            float Mf = reaction.Fuel.MolarMass;
            double fuelComsumed = Simulation.Octree.GetVolumeSum(n => n.r * Mf );
            MessageBox.Show("Power diagnostics for " + SimulationName + "\n\n" +
                "\tCombusted:\t\t" + combusted.ToString("0.00") + " MW\n\n" +
                "\tInflow Power:\t\t" + heatin.ToString("0.00") + " MW\n\n" +
                "\tFuel Consumption Rate:\t" + fuelComsumed .ToString("0.00") + " kg/s\n\n" +
                "\tInflow Mass Flow Rate:\t" + Inflows[0].MassFlowRate.Value.ToString() + " kg/s\n\n" 
                );
        }

        /// <summary>
        /// When the simulation is not awake, it subscribes a one-shot handler and requests
        /// AwakeForSolution; the handler calls this method again once that state is reached. When
        /// awake, it solves on a BackgroundWorker and refreshes post data on completion.
        /// </summary>
        internal void RecalculateRadiation(object obj)
        {
            if (State != SimulationState.AwakeForSolution) 
            {
                // If we are not awake, signal that we require recalculation once we awake
                StateChanged += RecalculateRadiation_StateChanged;
                SetState(SimulationState.AwakeForSolution, false, true);

                InsightApp.Current.NewNotificationWindow("Radiation", $"Retrieving data for {SimulationName}", null, false, true);
            }
            else
            {
                // Otherwise proceed as normal
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += RecalculateRadiation_DoWork;
                worker.RunWorkerCompleted += RecalculateRadiation_RunWorkerCompleted;
                InsightApp.Current.NotificationWindow.UpdateText($"Solving Radiation for {SimulationName}");
                worker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// For HybridP1DTM, old values are copied to new and only the DTM part is solved; every
        /// other model runs its full Solve.
        /// </summary>
        private void RecalculateRadiation_DoWork(object sender, DoWorkEventArgs e)
        {
            // Copy new values and solve radiation with little under-relaxation (i.e. a couple iterations)
            if (Settings.RadiationModel == RadiationModels.HybridP1DTM)
            {
                var p1DTM = Simulation.RadiationModel as HybridP1DTM;

                p1DTM.CopyOldValuesToNew();
                p1DTM.SolveDTM();
            }
            else
            {
                Simulation.RadiationModel.Solve();
            }
        }

        private void RecalculateRadiation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            InsightApp.Current.NotificationWindow.HideWindow("Calculation complete", true);

            // Only this simulation's contours and isosurfaces whose base scalar is G are marked
            // stale, after which monitors and post data are refreshed.
            CFDProject.CurrentCFDProject.Contours.Where(c => c.SimulationWrapper == this && c.Variable.BaseScalar == Scalar.G).ToList().ForEach(c => c.IsUpToDate = false);
            CFDProject.CurrentCFDProject.Isosurfaces.Where(c => c.SimulationWrapper == this && c.Variable.BaseScalar == Scalar.G).ToList().ForEach(c => c.IsUpToDate = false);

            SetMonitorDataOutOfDate();
            UpdatePostData(null);
        }

        private void RecalculateRadiation_StateChanged(object sender, EventArgs e)
        {
            if (State == SimulationState.AwakeForSolution)
            {
                // The handler unsubscribes before calling again, so the recalculation runs once
                // per awake transition.
                StateChanged -= RecalculateRadiation_StateChanged;
                RecalculateRadiation(null);
            }
        }

        /// <summary>
        /// Re-solves radiation for every complete fire on a single background worker, one after
        /// another.
        /// </summary>
        internal static void RecalculateAllRadiation()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += RecalculateAllRadiation_DoWork;
            worker.RunWorkerCompleted += RecalculateAllRadiation_RunWorkerCompleted;

            InsightApp.Current.NewNotificationWindow("Recalculate Radiation", "Solving all radiation", null, false, true);
            worker.RunWorkerAsync();
        }

        private static void RecalculateAllRadiation_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (var fire in CFDProject.CurrentCFDProject.FireSimulations.Where(w => w.IsComplete))
            {
                InsightApp.Current.NotificationWindow.UpdateText($"Solving Radiation for {fire.SimulationName}");
                // Each fire is woken, solved synchronously on this worker thread, and has
                // ArchiveDataCurrent cleared and its monitors marked out of date. It is then set
                // back to Archive, so the fires are not all held awake at once.
                fire.SetState(SimulationState.AwakeForSolution, true, false);
                fire.RecalculateRadiation_DoWork(null, null);
                fire.ArchiveDataCurrent = false;
                fire.SetMonitorDataOutOfDate();
                fire.SetState(SimulationState.Archive, true, false);
            }
        }

        private static void RecalculateAllRadiation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            InsightApp.Current.NotificationWindow.HideWindow("Recalculate Radiation complete", true);

            // For all fires, for all radiation variables we need to update all contours
            CFDProject.CurrentCFDProject.Contours.Where(c => c.Variable.BaseScalar == Scalar.G).ToList().ForEach(c => c.IsUpToDate = false);
            CFDProject.CurrentCFDProject.Isosurfaces.Where(c => c.Variable.BaseScalar == Scalar.G).ToList().ForEach(c => c.IsUpToDate = false);
            

            // Update data doesn't to be run in the background but do it in the main thread so we can't tiueout during the 
            // background task
            CFDSimulationWrapper.UpdateAllPostData(null, null, false);
        }
    }
}
