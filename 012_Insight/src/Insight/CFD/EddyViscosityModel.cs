using Insight.Octrees;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
    /// <summary>
    /// Base class of turbulence models using eddy viscosity assumption with a transport equation for epsilon to calculate turbulence.  
    /// </summary>
    internal abstract class EddyViscosityModel : TurbulenceModel
    {
        /// <summary>
        /// If Production of TKE Limiter should be used.
        /// </summary>
        internal virtual bool UseLimiter => true;
        /// <summary>
        /// Maximum ratio of P<sub>k</sub> to rho times epsilon when applying the Limiter for P<sub>k</sub>.
        /// </summary>
        internal virtual float PkLimiter => 100f;

        /// <summary>
        /// Constructs basic turbulence model of eddy viscosity family using transport equation for epsilon.
        /// </summary>
        /// <param name="simulation"></param>
        internal EddyViscosityModel(CFDSimulation simulation) : base(simulation)
        {

        }

        /// <summary>
        /// Base constructor of all <seealso cref="EddyViscosityModel"/>'s adding <seealso cref="DissipationScalar"/> and <seealso cref="Scalar.k"/> transport scalars along with <seealso cref="Scalar.mut"/> static scalar.
        /// </summary>
        internal override void AddScalars()
        {
            // k comes first and the model's dissipation scalar second.
            TurbulenceTransportScalars = new List<Scalar>(2) { Scalar.k, DissipationScalar };
            TurbulenceNonTransportScalars = new List<Scalar>(1) { Scalar.mut };
        }

        /// <summary>
        /// Called in transport loop to solves the TKE and Epsilon equations as well as setting wall functions for transported variables.
        /// </summary>
        internal override void SolveTurbulence()
        {
            // Order matters: wall values and pk must be set before the k equation reads them, and
            // k is solved before the dissipation equation.
            Simulation.SetWallFunctions();
            SetPk();
            Simulation.TransportEquations[Scalar.k].Solve();
            Simulation.TransportEquations[DissipationScalar].Solve();
        }

        /// <summary>
        /// Called after main transport loop to call calculation of eddy viscosity and Reynolds Stresses are required by the specific model.
        /// </summary>
        internal override void SetTurbulence()
        {
            // Reynolds stresses read node.mut, so eddy viscosity has to be computed first.
            CalcEddyViscosity();

            CalcReynoldsStresses();
        }

        /// <summary>
        /// First computes main components of <seealso cref="CFDNode"/><see cref="Scalar.uu"/>, <seealso cref="Scalar.vv"/>, and <seealso cref="Scalar.ww"/> then for <seealso cref="Scalar.uv"/>, <seealso cref="Scalar.uw"/>, <seealso cref="Scalar.wv"/>.
        /// </summary>
        protected void CalcReynoldsStresses()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                // Boussinesq form, e.g. nu_eff 0.01, dU/dx 10, k 1.5 gives uu = -0.2 + 1.0 = 0.8.
                const float twoThirds = 2f / 3f;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var node = Simulation.Octree.SolverNodes[i];
                    float nu_eff = node.mut / node.rho.Value;
                    node.uu.Value = -nu_eff * (node.U.dX + node.U.dX) + twoThirds * node.k.Value;
                    node.vv.Value = -nu_eff * (node.V.dY + node.V.dY) + twoThirds * node.k.Value;
                    node.ww.Value = -nu_eff * (node.W.dZ + node.W.dZ) + twoThirds * node.k.Value;

                    // Normal stresses are clamped at zero; shear stresses below are left unclamped
                    // and can take either sign.
                    if (node.uu.Value < 0)
                    {
                        node.uu.Value = 0;
                    }

                    if (node.vv.Value < 0)
                    {
                        node.vv.Value = 0;
                    }

                    if (node.ww.Value < 0)
                    {
                        node.ww.Value = 0;
                    }

                    node.uv.Value = -nu_eff * (node.U.dY + node.V.dX);
                    node.wu.Value = -nu_eff * (node.U.dZ + node.W.dX);
                    node.vw.Value = -nu_eff * (node.V.dZ + node.W.dY);
                }
            });
        }

        /// <summary>
        /// Calculates turbulence production as well as buoyancy production for solver node.
        /// </summary>
        protected virtual void SetPk()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var node = Simulation.Octree.SolverNodes[i];
                    // Production is minus rho times the stress tensor contracted with the velocity
                    // gradient; each shear term uses the summed gradient pair, so every
                    // off-diagonal stress is counted once.
                    pk[i] = -node.rho.Value * (node.uu.Value * node.U.dX + node.vv.Value * node.V.dY + node.ww.Value * node.W.dZ + node.uv.Value * (node.U.dY + node.V.dX) + node.wu.Value * (node.U.dZ + node.W.dX) + node.vw.Value * (node.V.dZ + node.W.dY));
                }
            });

            // Runs only after every bulk pk[i] has been written.
            SetWallAdjacentPk();

            SetBuoyancyProduction();
        }

        /// <summary>
        /// Uses turbulence intensity of 5% and turbulent viscosity ratio of 100.
        /// </summary>
        internal override Dictionary<Scalar, Func<BoundaryNode, float>> StandardInletFunctions()
        {
            // Floors keep k, epsilon and omega above zero at inlets, since k and omega appear as
            // divisors elsewhere.
            return new Dictionary<Scalar, Func<BoundaryNode, float>>()
            {
                { Scalar.k, (n) => Math.Max(TKEFromTurbulenceIntensity(n.Node, 0.05f), minSetTKE) },
                { Scalar.epsilon, (n) => Math.Max(TEDFromViscosityRatio(n.Node, 100f, 0.09f), 1e-9f) },
                { Scalar.omega, (n)=> Math.Max(TWDFromViscosityRatio(n.Node, 100f), 1e-9f) }
            };
        }

        /// <summary>
        /// Scalar assignments at walls: TKE = 0, TED = wall epsilon, TWD = wall omega, Mut = effective viscosity.
        /// </summary>
        internal override Dictionary<Scalar, Func<BoundaryNode, float>> StandardWallFunctions(Wall wall)
        {
            // TKE is fixed at zero on walls; the other scalars take their values from the boundary
            // node.
            return new Dictionary<Scalar, Func<BoundaryNode, float>>()
            {
                { Scalar.k, (n) => 0 },
                { Scalar.epsilon, (n) => n.WallEpsilon },
                { Scalar.omega, (n) => n.WallOmega },
                { Scalar.mut, (n) => n.EffectiveViscosity },
            };
        }

        internal override Dictionary<Scalar, Func<BoundaryNode, float>> StandardFarFieldFunctions()
        {
            // No far-field functions by default; FarFieldTKE, FarFieldTED and FarFieldTWD have to
            // be assigned explicitly.
            return new Dictionary<Scalar, Func<BoundaryNode, float>>()
            {

            };
        }

        /// <summary>
        /// Inflow, or no adjacent node, uses 1% intensity; outflow copies the adjacent k, raised to
        /// at least 1e-9.
        /// </summary>
        internal Func<BoundaryNode, float> FarFieldTKE() => (boundaryNode) =>
        {
            if (boundaryNode.FlowIsInwards || boundaryNode.AdjacentNode == null)
                return TKEFromTurbulenceIntensity(boundaryNode.InflowVelocity, 0.01f);

            var k = boundaryNode.AdjacentNode.k.Value;
            return k < 1E-9f ? 1E-9f : k;
        };

        internal Func<BoundaryNode, float> FarFieldTED() => (boundaryNode) =>
        {
            if (boundaryNode.FlowIsInwards || boundaryNode.AdjacentNode == null)
                return TEDFromViscosityRatioAndTurbulenceIntensity(boundaryNode.Node, boundaryNode.InflowVelocity, 0.01f, 1);

            var epsilon = boundaryNode.AdjacentNode.epsilon.Value;
            return epsilon < 1E-9f ? 1E-9f : epsilon;
        };

        internal Func<BoundaryNode, float> FarFieldTWD() => (boundaryNode) =>
        {
            if (boundaryNode.FlowIsInwards || boundaryNode.AdjacentNode == null)
                return TWDFromViscosityRatioAndTurbulenceIntensity(boundaryNode.Node, boundaryNode.InflowVelocity, 0.01f, 1);

            var omega = boundaryNode.AdjacentNode.omega.Value;
            return omega < 1E-9f ? 1E-9f : omega;
        };

        /// <summary>
        /// Constant initial values from the reference velocity at 5% intensity and a viscosity
        /// ratio of 100.
        /// </summary>
        internal override Dictionary<Scalar, InitialCondition> StandardInitialConditions(float uref)
        {
            var dict = new Dictionary<Scalar, InitialCondition>(3);
            dict.Add(Scalar.k, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[] { TKEFromTurbulenceIntensity(uref, 0.05f) }));
            dict.Add(Scalar.epsilon, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[] { TEDFromViscosityRatioAndTurbulenceIntensity(uref, 0.05f, 100f, Simulation.Settings.Fluid.MolecularViscosity) }));
            dict.Add(Scalar.omega, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[] { TWDFromViscosityRatioAndTurbulenceIntensity(uref, 0.05f, 100f, Simulation.Settings.Fluid.CalcDensity(), Simulation.Settings.Fluid.MolecularViscosity) }));
            return dict;
        }

        /// <summary>
        /// Builds the k-equation source: positive production goes explicitly into su, while
        /// negative production and dissipation are divided by k and moved into ap.
        /// </summary>
        internal void TurbulenceKineticEnergy()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                var epsilonFunc = Simulation.TurbulenceModel.EpsilonFunc;
                // The as-cast yields null if the current model is not an EddyViscosityModel, so
                // this method requires one.
                var model = Simulation.TurbulenceModel as EddyViscosityModel;
                bool useLimiter = model.UseLimiter;
                float pkLimiter = model.PkLimiter;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var node = Simulation.Octree.SolverNodes[i];
                    float d_eq, d_neq, d;
                    // The floor at 1e-9 keeps the division by k below finite.
                    var k = Insight.Common.Utilities.Limit(node.k.Value, 1e-9f, float.MaxValue);
                    var epsilon = epsilonFunc(node);

                    float p = pk[i];
                    // With limiter 100, rho 1.2 and epsilon 0.5, production is capped at 60.
                    float p_limit = pkLimiter * node.rho.Value * epsilon;
                    if (useLimiter && (p > p_limit))
                        p = p_limit;

                    d = p > 0 ? p : 0;
                    float d_lim = p < 0 ? p : 0;

                    // su is assigned, not added, so any earlier su is replaced; buoyancy is added
                    // afterwards.
                    node.Stencil.su = d;

                    d_eq = d_lim - node.rho.Value * epsilon;
                    // d_eq is never positive, so ap only grows; e.g. p -2, rho 1, epsilon 3, k 0.5
                    // adds 10 to ap.
                    d_neq = d_eq / k;
                    node.Stencil.ap -= d_neq;
                }
            });

            // Runs after the first loop because that loop assigns su, which would discard buoyancy
            // added earlier.
            if (Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionOnly || Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionAndDissipation)
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        Simulation.Octree.SolverNodes[i].Stencil.su += pkb[i];
                    }
                });
            }
        }

        /// <summary>
        /// Adds required scalars for the current turbulence model if not already present. Assumes turbulence intensity of 5% and viscosity ratio of 10. Used after a new current turbulence model is assigned.
        /// </summary>
        internal override void SetInitialValueFunctions()
        {
            // Existing entries are kept; only scalars missing from the initial conditions get
            // defaults.
            if (!Simulation.InitialConditions.ContainsKey(Scalar.k))
                Simulation.InitialConditions.Add(Scalar.k, new InitialCondition(Simulation, InitialConditionType.TKEFromTurbulenceIntensity, new float[] { 0.05f }));

            if (!Simulation.InitialConditions.ContainsKey(Scalar.epsilon))
                Simulation.InitialConditions.Add(Scalar.epsilon, new InitialCondition(Simulation, InitialConditionType.TEDFromViscosityRatio, new float[] { 10f }));

            if (!Simulation.InitialConditions.ContainsKey(Scalar.omega))
                Simulation.InitialConditions.Add(Scalar.omega, new InitialCondition(Simulation, InitialConditionType.TWDFromViscosityRatio, new float[] { 10f }));

            if (!Simulation.InitialConditions.ContainsKey(Scalar.mut))
                Simulation.InitialConditions.Add(Scalar.mut, new InitialCondition(Simulation, InitialConditionType.SetEddyViscosityFromViscosityRatio, new float[] { 10f }));
        }
    }
}
