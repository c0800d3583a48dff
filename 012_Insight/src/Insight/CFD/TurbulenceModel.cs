/*
 * Base for the turbulence models. It holds per-solver-node work arrays: pk for shear production,
 * pkb for buoyancy production, F1 for blending and CD for cross-diffusion, all indexed by solver
 * index and allocated by SizeArrays before any pass runs. CalcEddyViscosity calls each derived
 * model's SetEddyViscosity over node partitions in parallel, then patches nodes that have no
 * positive dissipation. TurbulentFrequency and TurbulenceDissipationRate turn pk, pkb, F1 and CD
 * into su/ap stencil sources for the omega and epsilon equations. Helpers derive inlet k, epsilon
 * and omega from turbulence intensity and viscosity ratio.
 */
#define TIMERS

using System;
using System.Collections.Generic;
using System.Linq;
using Insight.Octrees;
using Insight.Common;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Insight.CFD
{
    internal abstract class TurbulenceModel
    {
        #region Turbulence Constant Coefficients
        /// <summary>
        /// Log-law constant used to invert the wall velocity profile in SetWallAdjacentPk.
        /// </summary>
        internal const float kappa = 0.41f;
        #endregion

        #region Limits
        /// <summary>
        /// Floors applied to k, epsilon and omega before they are used as divisors in source and
        /// mixing-rate calculations.
        /// </summary>
        internal const float minSetTKE = 1E-6f;
        internal const float minSetTED = 1E-9f;
        internal const float minSetTWD = 1E-9f;
        #endregion

        #region Blending Coefficients
        /// <summary>
        /// Inner (1) and outer (2) coefficient pairs mixed by GetBlendedValue with F1: gamma
        /// weights omega production, beta omega destruction, alpha buoyancy in the omega equation.
        /// </summary>
        internal const float gamma1 = 0.5556f;
        internal const float gamma2 = 0.44f;
        internal const float alpha1 = 0.556f;
        internal const float alpha2 = 0.44f;
        internal const float beta1 = 0.075f; // (3/40)
        internal const float beta2 = 0.0828f;
        #endregion
        
        internal int size;
        /// <summary>
        /// pk holds shear production and pkb buoyancy production per solver node; both are read by
        /// the source builders.
        /// </summary>
        internal float[] pk;
        internal float[] pkb;
        /// <summary>
        /// F1 holds blending factors and CD cross-diffusion; omega models fill them, and
        /// TurbulentFrequency and SetBlendedDiffusivity read them at the same index.
        /// </summary>
        internal float[] F1;
        internal float[] CD;

        internal CFDSimulation Simulation { get; set; }
        internal abstract Scalar DissipationScalar { get; }
        internal List<Scalar> TurbulenceTransportScalars { get; set; }
        internal List<Scalar> TurbulenceNonTransportScalars { get; set; }
        internal abstract void AddScalars();
        internal abstract void SetTurbulence();
        internal abstract void SolveTurbulence();
        internal abstract void SourceTerm(TransportEquation e);
        internal abstract void SetDiffusivity(TransportEquation e);
        protected abstract void SetEddyViscosity(CFDNode node, float mu);
        internal abstract void SetInitialValueFunctions();
        /// <summary>
        /// Default epsilon-equation constants used in TurbulenceDissipationRate; derived models can
        /// override them.
        /// </summary>
        internal virtual float ce1 { get { return 1.44f; } }
        internal virtual float ce2 { get { return 1.92f; } }
        internal Func<CFDNode, float> EpsilonFunc {
            get {
                if (DissipationScalar == Scalar.epsilon)
                {
                    return CFDSimulation.GetScalarValue[Scalar.epsilon];
                }
                else
                {
                    // Omega models report epsilon as 0.09·omega·k, so positivity checks work the
                    // same for both model families.
                    return n => 0.09f * CFDSimulation.GetScalarValue[Scalar.omega].Invoke(n) * CFDSimulation.GetScalarValue[Scalar.k].Invoke(n);
                }
            }
        }

        internal TurbulenceModel(CFDSimulation simulation)
        {
            Simulation = simulation;
            // AddScalars is virtual and runs inside the base constructor, before any derived
            // constructor body executes.
            AddScalars();
        }

        internal void SizeArrays(CFDSimulationWrapper wrapper)
        {
            SizeArrays(wrapper.Simulation);
        }

        internal void SizeArrays(CFDSimulation simulation)
        {
            SizeArrays(simulation.Octree.SolverNodes.Count);
        }

        /// <summary>
        /// Arrays must be reallocated whenever the solver node count changes, since every loop
        /// indexes them by solver index up to that count.
        /// </summary>
        internal virtual void SizeArrays(int arraySize)
        {
            size = arraySize;
            pk = new float[size];
            pkb = new float[size];
            F1 = new float[arraySize];
            CD = new float[arraySize];
        }

        internal virtual void ClearArrays()
        {
            size = 0;
            pk = null;
            pkb = null;
            F1 = null;
            CD = null;
        }

        internal virtual void CalcEddyViscosity()
        {
            Fluid fluid = Simulation.Settings.Fluid;
            // First pass: each node gets its model eddy viscosity from its own molecular
            // viscosity; partitions cover disjoint index ranges.
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode n = Simulation.Octree.SolverNodes[i];
                    SetEddyViscosity(n, fluid.GetMolecularViscosity(n));
                }
            });

            Simulation.SetBoundaryValues(Scalar.mut, true);

            // Second pass: a node whose dissipation is zero or negative takes the mean mut of its
            // up to six stencil neighbours that are not boundary nodes and have positive
            // dissipation. For example, neighbours with 0.2 and 0.4 give 0.3. Only nodes with
            // non-positive dissipation are written, and only nodes with positive dissipation are
            // read, so no read sees a value written in this pass.
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                int count;
                float sum;
                CFDNode a, b;
                var GetEpsilon = EpsilonFunc;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    b = Simulation.Octree.SolverNodes[i];
                    if (GetEpsilon(b) <= 0.0f)
                    {
                        count = 0;
                        sum = 0.0f;
                        for (int j = 0; j < 6; j++)
                        {
                            a = b.Stencil.GetNode(j);
                            if (!a.IsBoundaryNode && GetEpsilon(a) > 0.0f)
                            {
                                sum += a.mut;
                                count++;
                            }
                        }
                        // If no neighbour qualifies, or all qualifying neighbours have zero mut,
                        // the node keeps its first-pass value.
                        if (sum > 0.0f)
                        {
                            b.mut = sum / count;
                        }
                    }
                }
            });

            Simulation.RefreshScalar(Scalar.mut);
        }

        internal float GetMixingRate(CFDNode node)
        {
            if (DissipationScalar == Scalar.epsilon)
            {
                // Epsilon models return epsilon/k with k floored at 1E-6; omega models return
                // 0.09·omega, which is the same ratio under EpsilonFunc.
                return node.epsilon.Value / Utilities.Limit(node.k.Value, minSetTKE, float.MaxValue);
            }
            else
            {
                return 0.09f * node.omega.Value;
            }
        }

        internal float GetMixingRate(CFDNode node, float rateLimiter)
        {
            // Clamps the mixing rate into [0, rateLimiter].
            return Utilities.Limit(GetMixingRate(node), 0.0f, rateLimiter);
        }

        internal void CalcKOmegaGradients()
        {
            Simulation.Octree.CalcCDSGradient(Scalar.k);
            Simulation.Octree.CalcCDSGradient(Scalar.omega);
            // After central-difference gradients, solver nodes next to any inlet get zero k and
            // omega gradients, which zeroes the cross-diffusion term there.
            foreach (Inlet inlet in Simulation.BoundaryConditions.Where(bc => bc is Inlet))
            {
                foreach (BoundaryNode bn in inlet.BoundaryNodes)
                {
                    if (bn.AdjacentNode != null && bn.AdjacentNode.isSolverNode)
                    {
                        bn.AdjacentNode.k.dX = 0f;
                        bn.AdjacentNode.k.dY = 0f;
                        bn.AdjacentNode.k.dZ = 0f;
                        bn.AdjacentNode.omega.dX = 0f;
                        bn.AdjacentNode.omega.dY = 0f;
                        bn.AdjacentNode.omega.dZ = 0f;
                    }
                }
            }
        }

        protected virtual void SetWallAdjacentPk()
        {
            // Runs three separate parallel passes per wall: reset the accumulator, add
            // contributions, then copy into pk. Each pass must finish before the next starts.
            foreach (Wall wall in Simulation.BoundaryConditions.Where(bc => bc is Wall && bc.BoundaryNodes.Count > 0))
            {
                Parallel.ForEach(wall.BoundaryNodePartitioner, partRange =>
                {
                    CFDNode n;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        n = wall.BoundaryNodes[i].AdjacentNode;
                        if (n != null && n.isSolverNode)
                        {
                            n.doubleN = 0d;
                        }
                    }
                });
                Parallel.ForEach(wall.BoundaryNodePartitioner, partRange =>
                {
                    BoundaryNode bn;
                    CFDNode n;
                    double u;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        bn = wall.BoundaryNodes[i];
                        n = bn.AdjacentNode;
                        if (n != null && n.isSolverNode)
                        {
                            // Several boundary nodes can share one adjacent node, so accumulation
                            // into doubleN is locked per node.
                            lock (n)
                            {
                                // Below Wall.yvstar the log-law velocity scale is zero; above it,
                                // U/u = ln(y*)/kappa + B is inverted for u.
                                u = bn.YStar < Wall.yvstar ? 0 : bn.TangentialVelocityMagnitude / ((1 / kappa) * Math.Log(bn.YStar) + bn.B);
                                // Adds rho·u³/(kappa·d) plus 2·mut·(normal velocity/d)², each
                                // weighted by the boundary node's weighting.
                                n.doubleN += bn.Weighting * n.rho.Value * (u * u * u) / (kappa * bn.DistanceToAdjacentNode);
                                n.doubleN += bn.Weighting * 2 * n.mut * Utilities.Squared(bn.NormalVelocity / bn.DistanceToAdjacentNode);
                            }
                        }
                    }
                });
                Parallel.ForEach(wall.BoundaryNodePartitioner, partRange =>
                {
                    CFDNode n;
                    BoundaryNode bn;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        bn = wall.BoundaryNodes[i];
                        n = bn.AdjacentNode;
                        // Free-slip wall nodes keep their existing pk.
                        if (n != null && n.isSolverNode && !bn.Node.IsFreeSlip)
                        {
                            pk[n.SolverIndex] = (float)n.doubleN;
                        }
                    }
                });
            }
        }

        protected virtual void SetBuoyancyProduction()
        {
            // pkb is only rewritten when buoyancy affects turbulence; otherwise it keeps its
            // previous contents.
            if (Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionOnly ||
                    Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionAndDissipation)
            {
                if (Simulation.Settings.BuoyancyModel == BuoyancyModel.Full)
                {
                    Func<CFDNode, float> getRho = CFDSimulation.GetScalarValue[Scalar.rho];
                    Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                    {
                        CFDNode n;
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            n = Simulation.Octree.SolverNodes[i];
                            float numerator = getRho(n.Stencil.PlusKNode) - getRho(n.Stencil.MinusKNode);
                            float denominator = 2 * n.Stencil.Length.Z;
                            float drhodz = numerator / denominator;
                            // The two negatives cancel, giving mut·9.80665·(drho/dz)/rho, with
                            // drho/dz taken by central difference across the ±K neighbours.
                            pkb[i] = -n.mut * -9.80665f * drhodz / n.rho.Value;
                        }
                    });
                }
                else if (Simulation.Settings.BuoyancyModel == BuoyancyModel.Boussinesq)
                {
                    float beta = Simulation.GetThermalExpansivity();
                    Func<CFDNode, float> getT = CFDSimulation.GetScalarValue[Scalar.T];
                    Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                    {
                        CFDNode n;
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            n = Simulation.Octree.SolverNodes[i];
                            // Also stores the vertical temperature gradient on the node.
                            n.T.dZ = n.Stencil.CalcCDSGradient(getT, 2);
                            pkb[i] = n.mut * -9.80665f * beta * n.T.dZ / 0.9f;
                        }
                    });
                }
            }
        }

        internal float GetBlendedValue(float F1, float phi1, float phi2)
        {
            // Returns phi1 at F1=1 and phi2 at F1=0; for example, F1=0.25 with 0.5 and 1 gives
            // 0.875.
            return F1 * phi1 + (1 - F1) * phi2;
        }

        internal void SetBlendedDiffusivity(float sigma1, float sigma2)
        {
            // Reads F1[i], so F1 must already be set for every solver index.
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode n = Simulation.Octree.SolverNodes[i];
                    float mu = Simulation.Settings.Fluid.GetMolecularViscosity(n);
                    float sigma = GetBlendedValue(F1[i], sigma1, sigma2);
                    // Gamma = molecular viscosity + mut·blended sigma.
                    n.Gamma.Value = mu + n.mut * sigma;
                }
            });
            Simulation.SetBoundaryValues(Scalar.Gamma, false);
        }

        internal void TurbulentFrequency()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                CFDNode n;
                float omega, rho, Pwk, Pwb;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    n = Simulation.Octree.SolverNodes[i];
                    omega = Utilities.Limit(n.omega.Value, minSetTWD, float.MaxValue);
                    rho = n.rho.Value;
                    // Positive production goes explicitly into su; negative production is moved
                    // into ap, divided by omega.
                    Pwk = pk[i] > 0 ? pk[i] : 0.0f;
                    Pwb = pk[i] < 0 ? pk[i] : 0.0f;
                    // gamma·rho/mut stands in for gamma·omega/k under the eddy-viscosity relation;
                    // mut must be nonzero.
                    float gamm = GetBlendedValue(F1[i], gamma1, gamma2) * rho / n.mut;
                    // su is assigned, not added, so any earlier su at the node is replaced.
                    n.Stencil.su = gamm * Pwk + (1 - F1[i]) * CD[i];
                    float ap = gamm * Pwb / omega - GetBlendedValue(F1[i], beta1, beta2) * rho * omega;
                    // Subtracting ap adds beta·rho·omega destruction to the diagonal.
                    n.Stencil.ap -= ap;
                }
            });

            if (Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionAndDissipation)
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                {
                    CFDNode n;
                    float k, omega, alph, pBouy;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        n = Simulation.Octree.SolverNodes[i];
                        k = Utilities.Limit(n.k.Value, minSetTWD, float.MaxValue);
                        omega = Utilities.Limit(n.omega.Value, minSetTWD, float.MaxValue);
                        alph = GetBlendedValue(F1[i], alpha1, alpha2);
                        pBouy = (pkb[i] > 0 ? pkb[i] : 0.0f);
                        // Adds (omega/k)·((alpha+1)·max(pkb,0) − pkb). For example, pkb=2 gives
                        // 2·alpha·omega/k, and pkb=−2 gives 2·omega/k.
                        n.Stencil.su += (omega / k) * ((alph + 1f) * pBouy - pkb[i]);
                    }
                });
            }
            // Applied after every omega source is in place, with 10000 as the limit.
            TransportEquation.LimitSuOverAp(Simulation.Octree, 10000f);
        }

        internal void TurbulenceDissipationRate()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                CFDNode n;
                float k, epsilon, Pek, Peb, ed;
                // Requires Simulation.TurbulenceModel to be an EddyViscosityModel; any other type
                // makes these lines throw.
                bool UseLimiter = (Simulation.TurbulenceModel as EddyViscosityModel).UseLimiter;
                float PkLimiter = (Simulation.TurbulenceModel as EddyViscosityModel).PkLimiter;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    n = Simulation.Octree.SolverNodes[i];
                    k = Utilities.Limit(n.k.Value, minSetTED, float.MaxValue);
                    epsilon = Utilities.Limit(n.epsilon.Value, minSetTED, float.MaxValue);
                    float rho = n.rho.Value;
                    Pek = pk[i];
                    // Production is capped at PkLimiter·rho·epsilon; for example, limiter 10,
                    // rho=1 and epsilon=0.2 cap Pk at 2.
                    if (UseLimiter)
                    {
                        float limit = PkLimiter * n.rho.Value * epsilon;
                        if (Pek > limit)
                        {
                            Pek = limit;
                        }
                    }
                    // After this clamp Pek is non-negative.
                    Pek = Pek > 0 ? Pek : 0;
                    Peb = Pek < 0 ? Pek : 0;
                    ed = rho * epsilon / k;
                    // Explicit production ce1·Pk·epsilon/k goes to su, while the ce2·rho·epsilon/k
                    // destruction grows ap.
                    n.Stencil.su = ce1 * Pek * epsilon / k;
                    float ap = -ce2 * ed + ce1 * Peb / k;
                    n.Stencil.ap -= ap;
                }
            });
            if (Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionAndDissipation)
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                {
                    float Pb, k, epsilon;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        CFDNode n = Simulation.Octree.SolverNodes[i];
                        Pb = Utilities.Limit(pkb[i], 0f, float.MaxValue);
                        k = Utilities.Limit(n.k.Value, minSetTED, float.MaxValue);
                        epsilon = Utilities.Limit(n.epsilon.Value, minSetTED, float.MaxValue);
                        // Only positive buoyancy production adds to the epsilon source.
                        n.Stencil.su += (epsilon / k) * ce1 * Pb;
                    }
                });
            }
        }

        protected float TEDFromViscosityRatio(CFDNode n, float R = 10, float cmu = 0.09f)
        {
            float mu = Simulation.Settings.Fluid.GetMolecularViscosity(n);
            // From viscosity ratio R = mut/mu: epsilon = cmu·rho·k²/(R·mu).
            return cmu * n.rho.Value * n.k.Value * n.k.Value / (R * mu);
        }

        protected float TEDFromViscosityRatioAndTurbulenceIntensity(CFDNode n, float I, float R = 10, float cmu = 0.09f)
        {
            float k = TKEFromTurbulenceIntensity(n, I);
            float mu = Simulation.Settings.Fluid.GetMolecularViscosity(n);
            return cmu * n.rho.Value * k * k / (R * mu);
        }

        protected float TEDFromViscosityRatioAndTurbulenceIntensity(CFDNode n, float U, float I, float R = 10, float cmu = 0.09f)
        {
            float k = TKEFromTurbulenceIntensity(U, I);
            float mu = Simulation.Settings.Fluid.GetMolecularViscosity(n);
            return cmu * n.rho.Value * k * k / (R * mu);
        }

        protected float TWDFromViscosityRatio(CFDNode n, float R = 10)
        {
            float mu = Simulation.Settings.Fluid.GetMolecularViscosity(n);
            // Omega from the viscosity ratio: rho·k/(R·mu).
            return n.rho.Value * n.k.Value / (R * mu);
        }

        protected float TWDFromViscosityRatioAndTurbulenceIntensity(CFDNode n, float I, float R = 10)
        {
            float k = TKEFromTurbulenceIntensity(n, I);
            float mu = Simulation.Settings.Fluid.GetMolecularViscosity(n);
            return n.rho.Value * k / (R * mu);
        }

        protected float TWDFromViscosityRatioAndTurbulenceIntensity(CFDNode n, float U, float I, float R = 10)
        {
            float k = TKEFromTurbulenceIntensity(U, I);
            float mu = Simulation.Settings.Fluid.GetMolecularViscosity(n);
            return n.rho.Value * k / (R * mu);
        }

        /// <summary>
        /// inlet turbulent velocity component. U held as the resultant magnitude of the node's U, V and W
        /// </summary>
        internal float TKEFromTurbulenceIntensity(CFDNode n, float I)
        {
            return TKEFromTurbulenceIntensity((float)Math.Sqrt(n.U.Value * n.U.Value + n.V.Value * n.V.Value + n.W.Value * n.W.Value), I);
        }

        /// <summary>
        /// inlet turbulent velocity component. U in m/s and I as 0.05 for 5%
        /// </summary>
        internal static float TKEFromTurbulenceIntensity(float U, float I)
        {
            // k = 1.5·(I·U)²; for example, U=10 and I=0.05 give 0.375.
            return 1.5f * Utilities.Squared(I * U);
        }

        internal float TEDFromViscosityRatioAndTurbulenceIntensity(float U, float I, float R = 10, float mu = 1.82E-05f)
        {
            float k = TKEFromTurbulenceIntensity(U, I);
            // With the defaults, U=10 and I=0.05 give epsilon = 0.09·0.375²/(10·1.82E-05) ≈ 69.5;
            // no density factor appears in this overload.
            return 0.09f * k * k / (R * mu);
        }

        internal float TWDFromViscosityRatioAndTurbulenceIntensity(float U, float I, float R = 10, float rho = 1.24f, float mu = 1.82E-05f)
        {
            float k = TKEFromTurbulenceIntensity(U, I);
            // With the defaults, U=10 and I=0.05 give omega = 1.24·0.375/(10·1.82E-05) ≈ 2555.
            return rho * k / (R * mu);
        }

        internal float VorticityMagnitude(CFDNode node)
        {
            // Magnitude of the curl of the velocity field built from the node's velocity
            // gradients.
            return (float)Math.Sqrt(Utilities.Squared(node.W.dY - node.V.dZ) + Utilities.Squared(node.U.dZ - node.W.dX) + Utilities.Squared(node.V.dX - node.U.dY));
        }

        internal float StrainInvariant(CFDNode node)
        {
            // sqrt(2·Sij·Sij) from the node's velocity gradients, with the shear terms written as
            // summed cross derivatives.
            return (float)Math.Sqrt(2 * (Utilities.Squared(node.U.dX) + Utilities.Squared(node.V.dY) + Utilities.Squared(node.W.dZ)) +
                Utilities.Squared(node.W.dY + node.V.dZ) + Utilities.Squared(node.U.dZ + node.W.dX) + Utilities.Squared(node.V.dX + node.U.dY));
        }

        internal virtual Dictionary<Scalar, Func<BoundaryNode, float>> StandardInletFunctions()
        {
            // Returns a new empty map, so boundary setup applies no model-specific inlet functions
            // unless a derived model overrides this.
            Dictionary<Scalar, Func<BoundaryNode, float>> result = new Dictionary<Scalar, Func<BoundaryNode, float>>();
            // All inlet functions should be placed here.

            return result;
        }

        internal virtual Dictionary<Scalar, Func<BoundaryNode, float>> StandardSymmetryFunctions(BoundaryNormalDirection normal)
        {
            Dictionary<Scalar, Func<BoundaryNode, float>> result = new Dictionary<Scalar, Func<BoundaryNode, float>>();

            return result;
        }

        internal virtual Dictionary<Scalar, Func<BoundaryNode, float>> StandardWallFunctions(Wall wall)
        {
            Dictionary<Scalar, Func<BoundaryNode, float>> result = new Dictionary<Scalar, Func<BoundaryNode, float>>();

            return result;
        }

        /// <summary>
        /// The empty defaults mean no custom, symmetry, wall or far-field overrides unless a
        /// derived model supplies them.
        /// </summary>
        internal virtual Dictionary<Scalar, Action<BoundaryCondition>> GetCustomValueFunctions()
        {
            return new Dictionary<Scalar, Action<BoundaryCondition>>();
        }

        internal virtual Dictionary<Scalar, Func<BoundaryNode, float>> StandardFarFieldFunctions()
        {
            Dictionary<Scalar, Func<BoundaryNode, float>> result = new Dictionary<Scalar, Func<BoundaryNode, float>>();

            return result;
        }
        
        internal virtual Dictionary<Scalar, InitialCondition> StandardInitialConditions(float uref)
        {
            Dictionary<Scalar, InitialCondition> result = new Dictionary<Scalar, InitialCondition>();
            // Any clever initial conditions could be placed here, currently empty to fall back on default initial conditions

            return result;
        }
    }
}
