/*
 * Sets up, runs and resets a CFD simulation. Initialize prepares the nodes, boundaries, initial
 * conditions, derived fields and linear solvers. Solve then runs time steps made of outer
 * iterations, which solve each enabled equation set in a fixed order and finish by setting a final
 * status. State is shared through the Status flags, the TimeStep and OuterIteration counters (with
 * their backing fields, which let a stopped run resume) and the Octree nodes that every step reads
 * and writes. Enthalpy and temperature are converted by integrating cp stepwise from a reference
 * temperature. SmoothValues relaxes chosen scalars with an implicit diffusion solve.
 * SetAdaptionTransportScalars gives groups of inflows their own tracer scalars to guide mesh
 * adaption.
 */
using Insight.Common;
using Insight.Octrees;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;

namespace Insight.CFD
{
    /// <summary>
    /// The simulation class holds data and methods for performing CFD simulations.
    /// </summary>
    public partial class CFDSimulation : INotifyPropertyChanged, ISerializable
    {
        #region Internal Methods

        /// <summary>
        /// Smooths the given scalars (U, V, W when null) over the given nodes (all of the
        /// smoother's ordered nodes when null). It builds a diffusion-only stencil per node and
        /// runs up to 10 sweeps of GaussSeidel or SIP. Without the Laplace option, 1/Δt is added to
        /// ap and su is set to SolverValue/Δt, so one implicit pseudo-time step pulls values only
        /// partly toward the diffused state. With it, the source is zero and values relax toward
        /// the solution fixed by the boundaries.
        /// </summary>
        internal void SmoothValues(List<Scalar> scalarsToSmooth = null, List<CFDNode> nodes = null, bool useLaplaceEquation = false, bool useGaussSeidel = false)
        {
            // An explicitly empty list means there is nothing to smooth, while null means every
            // node.
            if (nodes != null && nodes.Count == 0)
            {
                return;
            }

            IterativeSolver smoother;

            if (useGaussSeidel)
            {
                smoother = new GaussSeidel(this);
            }
            else
            {
                smoother = new SIP(this);
            }

            if (nodes != null)
            {
                // Flags act as a membership marker: cleared everywhere, set on the requested
                // nodes, used to filter the solver's ordered array while keeping its order, then
                // cleared again so later users of Flag see no leftover marks.
                Octree.SetAllNodeFlags(false);
                nodes.ForEach(n => n.Flag = true);
                smoother.OrderedNodes = smoother.OrderedNodes.Where(n => n.Flag).ToArray();
                nodes.ForEach(n => n.Flag = false);
            }

            var scalars = scalarsToSmooth ?? new List<Scalar>(3) { Scalar.U, Scalar.V, Scalar.W };

            // Each parallel chunk covers an index range of OrderedNodes, and each node writes only
            // its own stencil, so the chunks do not share writes.
            var partitioner = Utilities.CreatePartitioner(smoother.OrderedNodes.Length);

            // The pseudo time step is one fifth of a length scale from the domain volume: the
            // square root in 2D, the 0.333 power in 3D. For a 3D volume of 1000, Math.Pow gives
            // about 9.98, so Δt is about 2.0 and roughly 0.5 is added to each ap.
            var timeStep = (float)(Octree.Settings.Is2D ? Math.Sqrt(Domain.Volume) : Math.Pow(Domain.Volume, 0.333)) / 5;

            // For these 2D layouts, the coefficients toward the collapsed direction are zeroed
            // below, so nothing diffuses out of the plane: k neighbours for XY, j neighbours for
            // XZ.
            bool xy2D = Octree.Settings.Is2D && Octree.Settings.TwoDimType == TwoDimensionalType.XY;
            bool xz2D = Octree.Settings.Is2D && Octree.Settings.TwoDimType == TwoDimensionalType.XZ;

            foreach (var scalar in scalars)
            {
                // A scalar without its own transport equation gets a temporary Species equation,
                // so the solver still has an equation object to work on.
                bool hasEquation = TransportEquations.ContainsKey(scalar);

                var equation = hasEquation ? TransportEquations[scalar] : new Species(this, scalar);

                // Loads the scalar's current values into each node's SolverValue, which both the
                // time source below and the solver use.
                Octree.SetSolverValues(scalar);

                Parallel.ForEach(partitioner, partRange =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        var node = smoother.OrderedNodes[i];

                        // Neighbour coefficients must be set and trimmed for 2D before
                        // CalcCentralCoefficient, so that ap is built from the trimmed set.
                        node.Stencil.SetDiffusionCoefficients();

                        if (xy2D)
                        {
                            node.Stencil.akM = 0;
                            node.Stencil.akP = 0;
                        }
                        else if (xz2D)
                        {
                            node.Stencil.ajM = 0;
                            node.Stencil.ajP = 0;
                        }

                        node.Stencil.CalcCentralCoefficient();

                        if (!useLaplaceEquation)
                        {
                            var tmp = 1 / timeStep;
                            node.Stencil.ap += tmp;
                            node.Stencil.su = tmp * node.SolverValue;
                        }
                        else
                        {
                            node.Stencil.su = 0;
                        }
                    }
                });

                // A real equation computes its own residual. The temporary one relies on the
                // octree-wide residual calculation and is given a Residual of 1.
                if (hasEquation)
                {
                    equation.CalcResidual();
                }
                else
                {
                    Octree.CalcSolverResidual7();
                    (equation as Species).Residual = 1;
                }

                // The result stays in SolverValue until it is copied back into the scalar below.
                smoother.Solve(equation, 10);

                // SetScalarValue maps each scalar to its per-node setter. Each parallel chunk
                // writes only its own nodes.
                var setValue = SetScalarValue[scalar];

                Parallel.ForEach(partitioner, partRange =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        var node = smoother.OrderedNodes[i];

                        setValue(node, node.SolverValue);
                    }
                });

                // Scalars listed as positive-definite get a floor of 1e-9 after smoothing.
                if (PositiveDefiniteScalars.Contains(scalar))
                {
                    equation.SetMinimumValue(1e-9f);
                }
            }

            // Velocity magnitude, gradients and mass imbalance are derived from U, V and W, so
            // they are refreshed only when a velocity component was smoothed.
            if (scalars.Any(c => c == Scalar.U || c == Scalar.V || c == Scalar.W))
            {
                UpdateVelocityMagnitude();
                UpdateVelocityGradients();
                UpdateMassImbalance();
            }
        }

        internal void CalcWallDistance(bool includeBottomWall = true)
        {
            // Wall distance is measured from Wall boundaries only. Passing false leaves out walls
            // whose normal points PlusK.
            var solver = new WallDistance(this, BoundaryConditions.Where(bc => bc is Wall && (includeBottomWall || bc.NormalDirection != BoundaryNormalDirection.PlusK)));

            solver.Solve();
        }

        /// <summary>
        /// Makes sure an initial-condition dictionary exists and that T defaults to the ambient
        /// temperature. Only when the Initialized flag is absent, it writes the conditions into
        /// every external node and then derives enthalpy, density, radiation, wall distance and
        /// turbulence. The order matters: T is written before SetEnthalpy, and both come before
        /// CalcDensity, which reads T.
        /// </summary>
        void SetInitialConditions()
        {
            if (TurbulenceModel != null)
            {
                TurbulenceModel.SetInitialValueFunctions();
            }

            if (InitialConditions == null)
            {
                InitialConditions = new Dictionary<Scalar, InitialCondition>();
            }

            // This default is added even when already initialized, so the dictionary always holds
            // an entry for T afterwards.
            if (!InitialConditions.Keys.Contains(Scalar.T))
            {
                SetConstantValueInitialCondition(Scalar.T, AmbientTemperature);
            }

            if (!Status.HasFlag(SimulationStatus.Initialized))
            {
                foreach (var pair in InitialConditions)
                {
                    var initialCondition = pair.Value;

                    var SetValue = SetScalarValue[pair.Key];

                    // Both history setters depend on the same HasOldValue check, so SetOldOldValue
                    // is non-null whenever SetOldValue is. Scalars with history start with all
                    // three levels equal.
                    var SetOldValue = HasOldValue(pair.Key) ? SetScalarOldValue[pair.Key] : null;
                    var SetOldOldValue = HasOldValue(pair.Key) ? SetScalarOldOldValue[pair.Key] : null;

                    // GetValue is evaluated separately for the current, old and old-old values of
                    // each node.
                    ForAllExternal(n =>
                    {
                        SetValue(n, initialCondition.GetValue(n));

                        if (SetOldValue != null)
                        {
                            SetOldValue(n, initialCondition.GetValue(n));
                            SetOldOldValue(n, initialCondition.GetValue(n));
                        }
                    }, true);
                }

                if (IsMultiComponent)
                {
                    SetBaseMassFractionValues();
                }

                // Enthalpy is computed from the T values just written, and density is computed
                // from T after it.
                SetEnthalpy();
                CalcDensity();

                if (RadiationModel != null)
                {
                    RadiationModel.SetAmbientIncidentRadiation();
                }

                CalcWallDistance();

                if (TurbulenceModel != null)
                {
                    TurbulenceModel.SetTurbulence();
                }
            }
        }

        /// <summary>
        /// Sets h from T at every external node and copies it into both history levels, so a
        /// transient run starts with a flat enthalpy history.
        /// </summary>
        internal void SetEnthalpy()
        {
            ForAllExternal(n => 
            {
                n.h.Value = GetEnthalpyFromTemperature(n);
                n.h.OldValue = n.h.Value;
                n.h.OldOldValue = n.h.Value;
            }, true);
        }

        /// <summary>
        /// Recovers T from h at every external node, then refreshes the statistics of the T field.
        /// </summary>
        internal void SetTemperatureFromEnthalpy()
        {
            ForAllExternal(n =>
                {
                    n.T.Value = GetTemperatureFromEnthalpy(n);
                }, true);
                RefreshScalar(Scalar.T);
        }

        /// <summary>
        /// Inverts h = ∫cp dT from EnthalpyTemperatureReference. With constant cp this is direct:
        /// with a reference of 293, cp 1000 and h 7000, T is 300. With temperature-dependent cp, it
        /// steps from the reference by EnthalpyTemperatureIncrement upward, or by 100 downward when
        /// h is negative. Each step adds a trapezoid enthalpy increment until the target is
        /// bracketed, then interpolates linearly inside that step. Temperatures are clamped at 10.
        /// </summary>
        internal float GetTemperatureFromEnthalpy(CFDNode n)
        {
            var fluid = Settings.Fluid;

            var minT = 10.0f; // at least above zero

            if (!HasTemperatureDependentCp)
            {
                return EnthalpyTemperatureReference + (n.h.Value / fluid.GetCp(n));
            }
            else
            {
                bool up = n.h.Value >= 0;

                var T = EnthalpyTemperatureReference;
                var h = 0.0f;

                var cp_i = fluid.GetCp(n, T);
                float increment, TNext, cp_iP1, dh;

                while (true)
                {
                    increment = up ? EnthalpyTemperatureIncrement : -100;

                    TNext = T + increment;

                    if (TNext < minT)
                    {
                        TNext = minT;
                    }

                    cp_iP1 = fluid.GetCp(n, TNext);

                    dh = 0.5f * (cp_i + cp_iP1) * (TNext - T);

                    // Example: reference 293, increment 10, cp 1000 then 1010 gives dh =
                    // 0.5·2010·10 = 10050. A target h of 5025 brackets on the first step, alpha is
                    // 0.5 and the result is 298.
                    if ((up && (h + dh >= n.h.Value)) || (!up && (h + dh <= n.h.Value)))
                    {
                        float alpha = (n.h.Value - h) / dh;

                        return (1 - alpha) * T + alpha * TNext;
                    }
                    else
                    {
                        // Once the step has been clamped to minT without reaching the target, the
                        // lowest allowed temperature is returned. This check also stops the loop
                        // from repeating zero-length steps at minT.
                        if (TNext == minT)
                        {
                            return minT;
                        }

                        T = TNext;
                        cp_i = cp_iP1;
                        h += dh;
                    }
                }
            }
        }

        /// <summary>
        /// Forward conversion from T to h using the same stepping and trapezoid integration. The
        /// loop stops on the first step whose end temperature passes the target, then interpolates
        /// the enthalpy linearly within that step. Below 10 it returns the enthalpy accumulated
        /// down to 10.
        /// </summary>
        internal float GetEnthalpyFromTemperature(CFDNode n)
        {
            var fluid = Settings.Fluid;

            if (!HasTemperatureDependentCp)
            {
                return fluid.GetCp(n) * (n.T.Value - EnthalpyTemperatureReference);
            }
            else
            {
                bool up = n.T.Value >= EnthalpyTemperatureReference;

                var T = EnthalpyTemperatureReference;
                var h = 0.0f;

                var cp_i = fluid.GetCp(n, T);
                float increment, TNext, cp_iP1, dh;

                var minT = 10.0f;

                while (true)
                {
                    increment = up ? EnthalpyTemperatureIncrement : -100;

                    TNext = T + increment;

                    if (TNext < minT)
                    {
                        TNext = minT;
                    }

                    cp_iP1 = fluid.GetCp(n, TNext);

                    dh = 0.5f * (cp_i + cp_iP1) * (TNext - T);

                    if ((up && TNext >= n.T.Value) || (!up && TNext <= n.T.Value))
                    {
                        // Example: reference 293, target 250, downward increment -100. TNext is
                        // 193, which is at or below 250, so alpha = (250−293)/−100 = 0.43. The
                        // result is 0.43·dh, with dh negative.
                        float alpha = (n.T.Value - T) / increment;

                        // Equivalent to h + alpha·dh.
                        return (1 - alpha) * h + alpha * (h + dh);
                    }
                    else
                    {
                        if (TNext == minT)
                        {
                            return h + dh;
                        }

                        T = TNext;
                        cp_i = cp_iP1;
                        h += dh;
                    }
                }
            }
        }

        internal void ResetScalars(Scalar s)
        {
            ResetScalars(new List<Scalar>(1) { s });
        }

        internal void ResetScalars(List<Scalar> scalars)
        {
            foreach(var scalar in scalars)
            {
                // Applies the scalar's ResetScalar delegate to every external node.
                ForAllExternal(ResetScalar[scalar], true);
            }
        }

        internal void ResetAllScalars()
        {
            ResetScalars(AllScalars);
        }

        internal void RefreshAllScalars(bool forceUpdate = false)
        {
            AllScalarFields.ForEach(f => f.RefreshStats(forceUpdate: forceUpdate));
        }

        internal void RefreshAllNonTransportScalars(bool forceUpdate = false)
        {
            NonTransportScalarFields.ForEach(f => f.RefreshStats(forceUpdate: forceUpdate));
        }

        // Backup for avoiding complete reset if something screws up
        internal void InitializeFromCurrent()
        {
            // Rebuilds all derived state from the values the nodes already hold, without applying
            // initial conditions. The steps follow the same order as Initialize where they
            // overlap.
            ForAllExternal(n => n.IsInitialized = true, true);

            OrderBoundaries();
            Octree.SetSolverNodes(true);

            // The ordered node arrays are cleared here and assigned again from Octree.OrderedNodes
            // by InitializeSolvers near the end, after SetSolverNodes has run.
            if (Solver != null)
            {
                Solver.OrderedNodes = null;
                SIPSolver.OrderedNodes = null;
            }

            if (TurbulenceModel != null)
            {
                TurbulenceModel.SizeArrays(this);
            }

            if (IsMultiComponent)
            {
                SetBaseMassFractionValues();
            }

            CalcWallDistance();
            SetBoundaryValues();

            if(Settings.ReferencePressureNode == null) 
            {
                SetReferencePressureLocation();
            }

            UpdateVelocityMagnitude();
            UpdatePressureGradient();
            UpdateVelocityGradients();

            // Runs before enthalpy conversion, the T boundary values and density, all of which
            // depend on temperature.
            OverwriteZeroTemperatures();

            // When enthalpy is transported, T is recovered from h and then gets its boundary
            // values before density is computed.
            if (TransportEquations.ContainsKey(Scalar.h))
            {
                SetTemperatureFromEnthalpy();
            }

            SetBoundaryValues(Scalar.T, true);

            CalcDensity();
            // Stores the freshly computed density as the old value, so the next transient step
            // starts from a matching density history.
            StoreOldValues(Scalar.rho);

            if (SpectralModel != null)
            {
                SpectralModel.CalcAbsorptionCoefficient();
            }

            CalcFaceVelocities();
            UpdateMassImbalance();

            InitializeSolvers();

            // Only when no time step has run does InitialTimeStep take the configured step size.
            if (TimeStep == 0)
            {
                InitialTimeStep = Settings.TimeStep;
            }

            UpdateStats();

            // For a steady run that has started and has not hit its iteration limit,
            // OuterIteration moves past the last completed iteration, so resuming does not repeat
            // it.
            if (IsSteady && OuterIteration != Settings.MaxOuterIterations && OuterIteration <= CompletedOuterIterations && Status.HasFlag(SimulationStatus.Started))
            {
                OuterIteration = CompletedOuterIterations + 1;
            }
        }

        /// <summary>
        /// Full setup runs only while the Initialized flag is absent. Once initialized, the field
        /// is smoothed only when smoothing is enabled and both backing counters are still zero. In
        /// every case the solvers are refreshed and InitializationComplete fires.
        /// </summary>
        internal void Initialize()
        {
            if (!Status.HasFlag(SimulationStatus.Initialized))
            {
                SetStatus(SimulationStatus.Initializing);

                ForAllExternal(n => n.IsInitialized = true, true);

                OrderBoundaries();
                Octree.SetSolverNodes(true);

                if (TurbulenceModel != null)
                {
                    // Turbulence arrays are sized before SetInitialConditions, which may call
                    // SetTurbulence.
                    TurbulenceModel.SizeArrays(this);
                }

                SetInitialConditions();
                SetBoundaryValues();
                // Statistics are refreshed after the initial and boundary values are in place. A
                // reference pressure location is chosen only if none is set.
                RefreshAllScalars();

                if (Settings.ReferencePressureNode == null)
                {
                    SetReferencePressureLocation();
                }

                UpdateVelocityMagnitude();
                UpdatePressureGradient();
                // Density is computed before wall functions, velocity gradients, face velocities
                // and mass imbalance are derived.
                CalcDensity();
                SetWallFunctions();
                UpdateVelocityGradients();

                CalcFaceVelocities();
                CalcPorosityCoefficients();
                UpdateMassImbalance();

                if (TurbulenceModel != null)
                {
                    TurbulenceModel.SizeArrays(this);
                    TurbulenceModel.SetTurbulence();
                }

                UpdateStats();

                SetStatus(SimulationStatus.Initialized);
            }
            else if(Settings.SmoothInitialConditions && timeStep == 0 && outerIteration == 0)
            {
                // Smoothing changes velocities, so gradients, face velocities, porosity
                // coefficients and mass imbalance are recomputed afterwards.
                SmoothInitialField();

                UpdateVelocityGradients();

                CalcFaceVelocities();
                CalcPorosityCoefficients();
                UpdateMassImbalance();
            }

            InitializeSolvers();

            FireEvent(InitializationComplete);
        }

        /// <summary>
        /// Creates the main solver of the configured type and a SIP solver only once, then reuses
        /// them. Their node order is reassigned from the octree on every call, so it follows mesh
        /// changes.
        /// </summary>
        internal void InitializeSolvers()
        {
            if (Solver == null)
            {
                Solver = GetNewSolver(Settings.Solver);
            }

            if(Octree != null) 
		{
                Solver.OrderedNodes = Octree.OrderedNodes;
            }
	    
            if (SIPSolver == null)
            {
                SIPSolver = GetNewSolver(LinearSolver.SIP);
            }

            if(Octree != null) 
		{
                SIPSolver.OrderedNodes = Octree.OrderedNodes;
            }
        }

        /// <summary>
        /// Maps the tracer scalars A0–A5 to groups of inflows that share an adaption length. Each
        /// group gets a passive transport equation and its own gradient adaption criterion, so
        /// refinement can follow each group separately. At most six groups are assigned. An inflow
        /// left over when every scalar is taken stays ungrouped.
        /// </summary>
        internal void SetAdaptionTransportScalars(bool initialCreation)
        {
            AdaptionTransportScalars = new Dictionary<Scalar, List<Inflow>>();

            var availableScalars = new List<Scalar>() { Scalar.A0, Scalar.A1, Scalar.A2, Scalar.A3, Scalar.A4, Scalar.A5 };

            var inflows = Inflow.ExpandList(AssociatedWrapper.Inflows);

            // The multi-component pass needs scalar assignments, adaption criteria and more than
            // one inflow.
            if (MultiComponentScalarAssignments != null && Settings.AdaptionCriteria != null && inflows.Count > 1)
            {
                foreach (var pair in MultiComponentScalarAssignments)
                {
                    var scalar = pair.Value;

                    var adaptionCriterion = Settings.AdaptionCriteria.FirstOrDefault(c => c is GradientAdaptionCriterion && c.Scalar == scalar) as GradientAdaptionCriterion;

                    if (adaptionCriterion != null)
                    {
                        var fluid = pair.Key;

                        var fluidInflows = inflows.Where(inf => inf.Fluid.Equals(fluid)).ToList();

                        if (fluidInflows.Count > 1)
                        {
                            // A fluid's single gradient criterion is replaced only when its
                            // inflows differ in adaption length. If all lengths match, that one
                            // criterion already covers them.
                            var lengthDifference = fluidInflows.Any(inf => inf.GetAdaptionLength(this) != fluidInflows[0].GetAdaptionLength(this));

                            if (lengthDifference)
                            {
                                Settings.AdaptionCriteria.Remove(adaptionCriterion);

                                foreach (var inflow in fluidInflows)
                                {
                                    // An inflow already placed in a group is skipped. For lengths
                                    // 2, 2 and 5, A0 takes both inflows of length 2 and A1 takes
                                    // the one of length 5.
                                    if (!AdaptionTransportScalars.Values.Any(v => v.Contains(inflow)))
                                    {
                                        foreach (var availableScalar in availableScalars)
                                        {
                                            if (!AdaptionTransportScalars.ContainsKey(availableScalar))
                                            {
                                                // The first free scalar in A0..A5 order is taken,
                                                // and break stops the search once a group is
                                                // assigned.
                                                AdaptionTransportScalars.Add(availableScalar, fluidInflows.Where(inf => inf.GetAdaptionLength(this) == inflow.GetAdaptionLength(this)).ToList());

                                                Settings.AdaptionCriteria.Add(new GradientAdaptionCriterion(availableScalar, Settings));

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Second pass: non-HVAC air inflows are grouped the same way, using the scalars the
            // first pass left free.
            var otherInflows = inflows.Where(inf => !(inf is HVAC) && inf.Fluid.Equals(Fluid.Air)).ToList();

            foreach (var inflow in otherInflows)
            {
                if (!AdaptionTransportScalars.Values.Any(v => v.Contains(inflow)))
                {
                    foreach (var availableScalar in availableScalars)
                    {
                        if (!AdaptionTransportScalars.ContainsKey(availableScalar))
                        {
                            AdaptionTransportScalars.Add(availableScalar, otherInflows.Where(inf => inf.GetAdaptionLength(this) == inflow.GetAdaptionLength(this)).ToList());

                            Settings.AdaptionCriteria.Add(new GradientAdaptionCriterion(availableScalar, Settings));

                            break;
                        }
                    }
                }
            }

            // Every assigned scalar gets a transport equation. A constant zero initial condition
            // is added when the dictionary exists and has no entry for it.
            foreach (var pair in AdaptionTransportScalars)
            {
                AddTransportEquation(pair.Key);

                // for when a sim is loaded

                if (InitialConditions != null && !InitialConditions.ContainsKey(pair.Key))
                {
                    InitialConditions.Add(pair.Key, new InitialCondition(this, InitialConditionType.ConstantValue, 0));
                }
            }

            if (initialCreation)
            {
                // Node values for the tracer scalars are reset only on initial creation. Other
                // calls keep the values the nodes already hold.
                ResetScalars(AdaptionTransportScalars.Keys.ToList());
            }
        }

        internal void UpdateStats()
        {
            // Updates octree statistics, then raises change notifications for each boundary's
            // nodes and the octree regions so bound views refresh.
            Octree.UpdateStats(Status.HasFlag(SimulationStatus.Started));
            BoundaryConditions.ForEach(bc => NotifyPropertyChanged.Raise(PropertyChanged, bc, "BoundaryNodes"));
            NotifyPropertyChanged.Raise(PropertyChanged, Octree, "Regions");
        }

        /// <summary>
        /// Returns the simulation to its pre-run state. Counters go to zero and the status to None.
        /// When a mesh exists, scalars, initial and boundary values, derived fields, equation state
        /// and non-transport fields are reset. Saved transient data, imbalance history and timers
        /// are cleared in every case.
        /// </summary>
        internal void Reset()
        {
            TimeStep = 0;
            OuterIteration = 0;

            SetStatus(SimulationStatus.None);

            if (Octree != null)
            {
                ResetAllScalars();

                // SetInitialConditions writes node values only when the Initialized flag is
                // absent, which is why it is called after the status is set to None.
                SetInitialConditions();

                SetBoundaryValues();

                RefreshAllScalars();

                UpdatePressureGradient();
                UpdateVelocityGradients();
                UpdateVelocityMagnitude();
                UpdateMassImbalance();

                foreach (var eq in TransportEquations.Values)
                {
                    eq.HasSolutionFocus = false;
                    eq.Reset();
                }

                foreach (var field in NonTransportScalarFields)
                {
                    RefreshScalar(field.ThisScalar);
                }
            }

            SavedTimeData = new Dictionary<SimulationRecord, string>();

            ImbalanceData = new List<ImbalanceData>();

            UnsavedTransientData = null;

            ResetTimers();
        }

        internal void ResetTimers()
        {
            MeshAdaptionTime = new TimeSpan();
            InitializationTime = new TimeSpan();

            if (TransportEquations != null)
            {
                // Both setup and solver timings of every equation are zeroed before listeners are
                // notified.
                TransportEquations.Values.ToList().ForEach(e => e.SetupTimeSpan = new TimeSpan());
                TransportEquations.Values.ToList().ForEach(e => e.SolverTimeSpan = new TimeSpan());
            }

            NotifyTimingsChanged();
        }

        internal void UpdatePressureGradient(bool setBoundary = true)
        {
            // Boundary pressure values are set first because CalcCDSGradient reads them at nodes
            // next to the boundaries.
            if (setBoundary)
            {
                SetBoundaryValues(Scalar.P);
            }

            Octree.CalcCDSGradient(Scalar.P);
        }

        /// <summary>
        /// Computes density at every external node of the given octree (this simulation's octree
        /// when null). It uses the fluid's density at AmbientPressure and the node's own T, then
        /// refreshes this simulation's rho statistics.
        /// </summary>
        internal void CalcDensity(CFDOctree dataOctree = null)
        {
            if (dataOctree == null)
            {
                dataOctree = Octree;
            }

            dataOctree.ForAllExternal(n =>
                {
                    n.rho.Value = Settings.Fluid.GetDensity(n, AmbientPressure, n.T.Value);
                }, true);
            RefreshScalar(Scalar.rho);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Main run loop, skipped entirely if a stop is already requested; Controller is reset at
        /// the end either way. Each time step contains outer iterations that solve, in order:
        /// momentum, continuity with velocity and pressure correction, turbulence, mass fraction,
        /// energy, soot, radiation, density and scalars, then check convergence. Steady runs leave
        /// the time loop after one pass.
        /// </summary>
        internal void Solve()
        {
            if (!Controller.StopSimulation)
            {
                Controller.RunningSignal.Reset();

                watch.Restart();

                Initialize();

                SetStatus(SimulationStatus.Running);
                FireEvent(SimulationStarted);

                SolutionTime += watch.Elapsed;

                // TimeStep, and OuterIteration below, are taken from their backing fields, so the
                // loops continue where an earlier run stopped.
                TimeStep = timeStep;

                while (TimeStep < Settings.NumTimeSteps)
                {
                    watch.Restart();

                    FireEvent(TimeStepStarted);

                    if (IsTransient)
                    {
                        OuterIteration = 0;

                        if (AdaptMeshNow())
                        {
                            AdaptMesh();
                        }

                        if (TimeStep == 0 && SaveTransientDataNow())
                        {
                            SaveTransientData();
                        }

                        // Saves the density from the end of the previous step as the old value
                        // before this step's iterations change it.
                        StoreOldValues(Scalar.rho);

                        CurrentTimeIncrement = Settings.TimeStep;

                        // On the first step there is no previous increment, so the old increment
                        // is set equal to the current one.
                        if (TimeStep == 0)
                        {
                            OldTimeIncrement = CurrentTimeIncrement;
                        }
                        
                        // Clearing Converged lets each time step iterate until it converges on its
                        // own.
                        Status &= ~SimulationStatus.Converged;
                        Status &= ~SimulationStatus.NoFluidZones;
                    }

                    SolutionTime += watch.Elapsed;

                    OuterIteration = outerIteration;

                    while (OuterIteration < Settings.MaxOuterIterations)
                    {
                        watch.Restart();

                        FireEvent(OuterIterationStarted);

                        // Adapt in the middle of outer iterations if this is the proper condition
                        if (IsSteady && AdaptMeshNow())
                        {
                            AdaptMesh();
                        }

                        IterationStart = watch.Elapsed;

                        if (Settings.SolveMomentum)
                        {
                            // Momentum gives predicted velocities, from which face velocities and
                            // mass imbalance are computed for the continuity solve.
                            SolveMomentum();

                            CalcFaceVelocities();
                            UpdateMassImbalance();
                        }

                        if (Settings.SolveContinuity)
                        {
                            SolveContinuity();

                            // After the pressure correction, velocities and pressure are corrected
                            // and gradients and face velocities recomputed, so the later equations
                            // see the corrected field.
                            CorrectVelocities();
                            CorrectPressure();

                            UpdateVelocityGradients();
                            CalcFaceVelocities();

                            UpdateMassImbalance();
                        }

                        if (Settings.SolveTurbulence)
                        {
                            SolveTurbulence();
                        }

                        if (Settings.SolveMassfraction)
                        {
                            SolveMassFraction();
                        }

                        if (Settings.SolveEnergy)
                        {
                            SolveEnergy();
                        }

                        if (Settings.SolveSoot)
                        {
                            SolveSoot();
                        }

                        if (Settings.SolveRadiation)
                        {
                            SolveRadiation();
                        }

                        // Density is recomputed after the energy and species solves, so the next
                        // iteration uses the updated temperatures.
                        CalcDensity();

                        SolveScalars();

                        CheckConvergence();

                        FireEvent(OuterIterationComplete);

                        // Recorded before the loop can break, so a resumed steady run knows which
                        // iteration last finished.
                        CompletedOuterIterations = OuterIteration;

                        SolutionTime += watch.Elapsed;

                        IterationTime = watch.Elapsed - IterationStart;

                        if (Controller.PauseBeforeIterationStarts)
                        {
                            Pause();
                        }

                        // A stop request ends a steady run here. Transient runs finish the outer
                        // iterations of the current step and check for a stop after the step.
                        if (Status.HasFlag(SimulationStatus.Converged)|| Status.HasFlag(SimulationStatus.Crashed) || (Controller.StopSimulation && IsSteady))
                        {
                            break;
                        }
                        else
                        {
                            OuterIteration++;
                        }
                    }

                    // Don't iterate in time if the simulation is steady state
                    if (IsSteady || Status.HasFlag(SimulationStatus.Crashed))
                    {
                        break;
                    }

                    CompletedTimeSteps = TimeStep;
                    // ElapsedTime advances by the configured step size, the same value used as
                    // CurrentTimeIncrement.
                    ElapsedTime += Settings.TimeStep;

                    FireEvent(TimeStepComplete);

                    if (SaveTransientDataNow())
                    {
                        // With the HybridP1DTM model, its DTM part is solved before saving, so the
                        // saved data includes it.
                        if (Settings.SolveRadiation && Settings.RadiationModel == RadiationModels.HybridP1DTM)
                        {
                            (RadiationModel as HybridP1DTM).SolveDTM();
                        }
                        SaveTransientData();
                    }

                    // The run ends once physical time reaches MaxTime. AdjustTimeStep runs only
                    // when the run continues.
                    if (ElapsedTime >= Settings.MaxTime)
                    {
                        break;
                    }

                    AdjustTimeStep();

                    if (Controller.StopSimulation)
                    {
                        break;
                    }

                    TimeStep++;
                }

                // Post-processing runs only when the run neither crashed nor was stopped.
                if (!Status.HasFlag(SimulationStatus.Crashed) && !Controller.StopSimulation)
                {
                    watch.Restart();

                    // For steady state mass fraction simulations, extend the simulation and try to bring the mass fraction error into the tolerance band before finishing.
                    if(IsSteady && Settings.SolveMassfraction && Settings.MassFractionIterationExtension > 0) 
                    {
                        ConvergeMassFractionImbalances();
                    }

                    if (Settings.CalcAgeOfAir)
                    {
                        SolveAgeOfAir();
                    }

                    if (Settings.SolveRadiation && Settings.RadiationModel == RadiationModels.HybridP1DTM)
                    {
                        (RadiationModel as HybridP1DTM).SolveDTM();
                    }

                    SolutionTime += watch.Elapsed;
                }

                // The final status is evaluated even after a stop, which then usually yields
                // Incomplete.
                EvaluateFinalStatus();

                FireEvent(SimulationComplete);

                watch.Stop();
            }

            Controller.Reset();
        }

        /// <summary>
        /// Steady runs are Complete when converged or when OuterIteration reached
        /// MaxOuterIterations−1. With a limit of 500, the loop exits with OuterIteration at 500,
        /// which qualifies. Transient runs are Complete when MaxTime was reached or the last index,
        /// NumTimeSteps−1, finished. A crash leaves the status unchanged.
        /// </summary>
        void EvaluateFinalStatus()
        {
            if (!Status.HasFlag(SimulationStatus.Crashed))
            {
                if (IsSteady) // no converged flag for transient sims
                {
                    if (Status.HasFlag(SimulationStatus.Converged) || OuterIteration >= Settings.MaxOuterIterations - 1)
                    {
                        SetStatus(SimulationStatus.Complete);
                    }
                    else
                    {
                        SetStatus(SimulationStatus.Incomplete);
                    }
                }
                else
                {
                    if (ElapsedTime >= Settings.MaxTime || CompletedTimeSteps == Settings.NumTimeSteps - 1)
                    {
                        SetStatus(SimulationStatus.Complete);
                    }
                    else
                    {
                        SetStatus(SimulationStatus.Incomplete);
                    }
                }
            }

            Status &= ~SimulationStatus.ExtraIterations;

            // Make sure zero gradient BCs are consistent before processing statistics
            if (Status.HasFlag(SimulationStatus.Complete))
            {
                // On completion, pressure boundaries recompute their zero-gradient and
                // mixed-boundary scalars from the final interior values, limited to scalars in
                // AllScalars, before statistics are processed.
                foreach (var bc in BoundaryConditions.Where(bc => bc is Pressure))
                {
                    foreach (var scalar in bc.SolverZeroGradientScalars.Intersect(AllScalars))
                    {
                        bc.SetBoundaryValues(scalar);
                    }

                    foreach (var scalar in bc.MixedBoundaryFunctions.Keys.ToList().Intersect(AllScalars))
                    {
                        bc.SetBoundaryValues(scalar);
                    }
                }
            }
        }

        internal bool AdaptMeshNow()
        {
            // Never adapts at the very start of a transient run.
            if (IsTransient && ElapsedTime == 0)
            {
                return false;
            }

            // Steady runs count outer iterations, transient runs count time steps. With First 10,
            // Last 50 and Frequency 20, adaption happens at 10, 30 and 50.
            int iterToUse = IsSteady ? OuterIteration : TimeStep; 

            // First adaption and every adaption prior to last
            return iterToUse >= Settings.FirstAdaption && iterToUse <= Settings.LastAdaption && (iterToUse - Settings.FirstAdaption) % Settings.AdaptionFrequency == 0;
        }

        /// <summary>
        /// At the start or end of a transient run, data is saved only if a time or step increment
        /// is configured, that is, below float.MaxValue. Otherwise data is saved once either
        /// increment has passed since the last stored record.
        /// </summary>
        internal bool SaveTransientDataNow()
        {
            if (IsTransient && Settings.SaveTransientData)
            {
                if (SavedTimeData == null)
                {
                    SavedTimeData = new Dictionary<SimulationRecord, string>();
                }

                if (ElapsedTime == 0 || ElapsedTime >= Settings.MaxTime)
                {
                    return Settings.SaveTimeIncrement < float.MaxValue || Settings.SaveStepIncrement < float.MaxValue;
                }

                // The last record in SavedTimeData gives the reference step and time, which are
                // zero when nothing has been saved yet.
                int lastStep = HasTransientData ? SavedTimeData.Last().Key.TimeStep : 0;

                float lastTime = HasTransientData ? SavedTimeData.Last().Key.Time : 0;

                // One time step is added to the elapsed difference. With a last save at 2.0,
                // ElapsedTime 2.9, step 0.1 and increment 1.0: 2.9 − 2.0 + 0.1 = 1.0, so data is
                // saved.
                bool withinTime = ElapsedTime - lastTime + Settings.TimeStep >= Settings.SaveTimeIncrement;

                bool withinStep = TimeStep - lastStep >= Settings.SaveStepIncrement;

                return withinTime || withinStep;
            }

            return false;
        }
        #endregion
    }
}
