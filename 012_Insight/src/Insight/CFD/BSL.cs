using System;
using System.Threading.Tasks;
using Insight.Octrees;
using Insight.Common;

namespace Insight.CFD
{

    /// <summary>
    /// Implements BSL specific methods.
    /// </summary>
    internal class BSL : ReynoldsStressModel
    {
        /// <summary>
        /// Constant for RST model of Baseline k-ω model.
        /// </summary>
        internal const float betaStar = 0.09f;
        /// <summary>
        /// Associated Transport equation scalar.
        /// </summary>
        internal override Scalar DissipationScalar => Scalar.omega;

        /// <summary>
        /// Dissipation wall normal stress. [0.882, 0.62, 0.498].
        /// </summary>
        internal override float[] EquilibriumWallNormalStress => wallNormalStress;
        float[] wallNormalStress = { 0.882f, 0.62f, 0.498f };

        internal BSL(CFDSimulation simulation) : base(simulation)
        {

        }

        /// <summary>
        /// Specializes SetTurbulence() to compute eddy viscosity from k and omega, with blending factors, per Menter 1993.
        /// </summary>
        internal override void SetTurbulence()
        {
            // Calculate node.k and CD, and thusEddyViscosity
            CalculateTurbulenceKineticEnergy();
            // Blending factors need the k and omega gradients, and eddy viscosity is computed only
            // after F1 is set.
            CalcKOmegaGradients();

            SetBlendingFactors();

            CalcEddyViscosity();
        }

        internal void SetBlendingFactors()
        {
            var nu = Simulation.Settings.Fluid.MolecularViscosity;
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var node = Simulation.Octree.SolverNodes[i];

                    float omega = node.omega.Value;
                    // omega is a divisor in CD, A and B, so it is floored at 1e-9.
                    if (omega < 1e-9f)
                    {
                        omega = 1e-9f;
                    }

                    float k = node.k.Value;
                    // Negative k is clamped to zero for C.
                    if (k < 0f)
                    {
                        k = 0f;
                    }

                    // Eq. 12b Note missing dx dependence
                    // Adding a small CD limit like in Fluent to prevent unphysical results.
                    CD[i] = 2 * node.rho.Value * sigmaw2 * (node.k.dX * node.omega.dX + node.k.dY * node.omega.dY + node.k.dZ * node.omega.dZ) / omega;
                    // The stored CD keeps its raw value; only this local copy is floored, so C's
                    // denominator stays positive even when CD is zero or negative.
                    float cd = CD[i] < 1e-20 ? 1e-20f : CD[i];

                    // Eq 10a
                    float wallDistance = node.Stencil.WallDistance;
                    // Near-zero wall distances would make A, B and C blow up.
                    if (wallDistance < 1e-3f) // prevent catastrophic cancelation when d is very small
                    {
                        wallDistance = 1e-3f;
                    }

                    float A = (float)Math.Sqrt(node.k.Value) / (betaStar * omega * wallDistance);
                    float B = 500 * nu / (node.rho.Value * wallDistance * wallDistance * omega);
                    float C = 4 * node.rho.Value * sigmaw2 * k / (cd * wallDistance * wallDistance);

                    // arg = min(max(A, B), C).
                    float arg1 = A > B ? A : B;
                    float arg = arg1 < C ? arg1 : C;
                    // Eq 13
                    F1[i] = (float)Math.Tanh(arg * arg * arg * arg);
                }
            });
        }

        internal override void AddSlowPressureStrain()
        {
            AddSlowPressureStrainGeneralForm(1.8f, 0f);
        }

        internal override void AddFastPressureStrain()
        {
            AddFastPressureStrainGeneralForm(0f, 4f / 5f, 0f, 0.873f, 0.655f);
        }
    }
}
