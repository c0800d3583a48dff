/*
 * Implements a blended two-equation k–omega eddy-viscosity model on the solver nodes.
 * SetEddyViscosity fills the inherited CD and F1 arrays for each node and sets its eddy viscosity,
 * bounded by a strain-based limiter. SetTurbulence refreshes the k and omega gradients first,
 * because the CD term reads them. SourceTerm and SetDiffusivity send the k and omega equations to
 * the base-class source builders and to an F1-blended diffusivity, so F1 must be current before
 * diffusivity is set.
 */
#define TIMERS

using System;
using Insight.Octrees;
using Insight.Common;
using System.Threading.Tasks;

namespace Insight.CFD
{
    internal class SST : EddyViscosityModel
    {
        /// <summary>
        /// Inner and outer diffusion coefficients for k and omega, paired by SetDiffusivity through
        /// F1 blending; sigmaw2 also scales the cross-diffusion term.
        /// </summary>
        internal const float sigmak1 = 0.85f;
        internal const float sigmak2 = 1f;
        internal const float sigmaw1 = 0.5f;
        internal const float sigmaw2 = 0.856f;
        internal const float betaStar = 0.09f;
        internal const float a1 = 0.31f;

        internal override Scalar DissipationScalar { get { return Scalar.omega; } }
        /// <summary>
        /// Returned as the production cap factor for models that read PkLimiter.
        /// </summary>
        internal override float PkLimiter { get { return 10.0f; } }

        /// <summary>
        /// Always SST2003 here, so the strain invariant and the 1E-10 CD floor are the paths taken.
        /// </summary>
        internal SSTVersion Version { get { return SSTVersion.SST2003; } }

        internal SST(CFDSimulation simulation)
            : base(simulation)
        {

        }


        protected override void SetEddyViscosity(CFDNode node, float mu)
        {
            // Omega is floored at 1E-09 because it divides a, b and the final viscosity.
            float w = Utilities.Limit(node.omega.Value, 1.0E-09f, float.MaxValue);
            float k = Utilities.Limit(node.k.Value, 0.0f, float.MaxValue);

            int i = node.SolverIndex;

            // Stores the unclamped cross-diffusion 2·rho·sigmaw2·(∇k·∇omega)/omega, which
            // TurbulentFrequency adds through (1 − F1)·CD[i]; only the local copy below is
            // floored.
            this.CD[i] = 2.0f * node.rho.Value * SST.sigmaw2 * (node.k.dX * node.omega.dX + node.k.dY * node.omega.dY + node.k.dZ * node.omega.dZ) / w;
            float CD = Utilities.Limit(this.CD[i], Version == SSTVersion.SST2003 ? 1.0E-10f : 1.0E-20f, float.MaxValue);
            float wallDist = Utilities.Limit(node.Stencil.WallDistance, 0.001f, float.MaxValue);

            // F1 argument is min(max(a, b), c) and F2 argument is max(2a, b). For example, a=0.5,
            // b=0.2, c=2 gives e=0.5 and F1=tanh(0.0625)≈0.062, so the node is mostly
            // outer-blended.
            float a = (float)Math.Sqrt(node.k.Value) / (betaStar * w * wallDist), 
                b = 500f * mu / (node.rho.Value * wallDist * wallDist * w), 
                c = 4f * node.rho.Value * SST.sigmaw2 * k / (CD * wallDist * wallDist), 
                d = a > b ? a : b, 
                e = d < c ? d : c, 
                f = 2 * a > b ? 2 * a : b;

            this.F1[i] = (float)Math.Tanh((double)(e * e * e * e));

            // F2 times the strain invariant divided by a1; where this exceeds omega, it replaces
            // omega in the denominator and caps mut.
            float strainTerm = (float)Math.Tanh((double)(f * f)) * (Version == SSTVersion.SST2003 ? StrainInvariant(node) : VorticityMagnitude(node)) / SST.a1;
            float mut = node.rho.Value * k / (w > strainTerm ? w : strainTerm);
            // Eddy viscosity is never set below 1% of the molecular viscosity.
            node.mut = Utilities.Limit(mut, 0.01f * mu, float.MaxValue);
        }

        internal override void SetTurbulence()
        {
            // Gradients must be ready before the inherited update, since this class's
            // cross-diffusion term reads k and omega derivatives.
            CalcKOmegaGradients();
            base.SetTurbulence();
        }

        protected override void SetPk()
        {
            if (Version == SSTVersion.SSTV)
            {
                const float twoThirds = 2f / 3f;
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                    {
                        CFDNode n;
                        float v;
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            n = Simulation.Octree.SolverNodes[i];
                            v = VorticityMagnitude(n);
                            // Production is mut·|vorticity|² minus (2/3)·rho·k·divergence;
                            // wall-adjacent and buoyancy values are applied after the loop.
                            pk[i] = n.mut * v * v - twoThirds * n.rho.Value * n.k.Value * (n.U.dX + n.V.dY + n.W.dZ);
                        }
                    });
                SetWallAdjacentPk();
                SetBuoyancyProduction();
            }
            else
            {
                base.SetPk();
            }
        }

        internal override void SourceTerm(TransportEquation e)
        {
            if (e.ThisScalar == Scalar.k)
            {
                TurbulenceKineticEnergy();
            }
            else if (e.ThisScalar == Scalar.omega)
            {
                TurbulentFrequency();
            }
        }

        internal override void SetDiffusivity(TransportEquation e)
        {
            if (e.ThisScalar == Scalar.k)
            {
                // Gamma = mu + mut·(F1·0.85 + (1 − F1)·1), using the F1 stored by
                // SetEddyViscosity.
                SetBlendedDiffusivity(sigmak1, sigmak2);
            }
            else if (e.ThisScalar == Scalar.omega)
            {
                SetBlendedDiffusivity(sigmaw1, sigmaw2);
            }
        }
    }
}
