using Insight.Common;
using Insight.Common.Units;
using Insight.Octrees;

using System;
using System.Threading.Tasks;

using Math = System.Math;

namespace Insight.CFD
{
    /// <summary>
    /// A model to simulate penetrating radiation
    /// </summary>
    abstract class RadiationModel : Model
    {
        /// <summary>
        /// Solves the radiation field
        /// </summary>
        internal abstract void Solve();

        /// <summary>
        /// Constructs a radiation model with and initializes the solver to use this model
        /// </summary>
        internal RadiationModel(CFDSimulation simulation)
            : base(simulation)
        {

        }

        /// <summary>
        /// This method sets the incident Radiation of each voxel based on ambient values
        /// </summary>
        internal void SetAmbientIncidentRadiation()
        {
            // AmbientIntensity always returns 0, so this sets G to zero on every node.
            Simulation.SetValue(Scalar.G, AmbientIntensity());
        }
        
        /// <summary>
        /// Returns the ambient incident radiation
        /// </summary>
        internal float AmbientIntensity()
        {
            return 0f;
        }

        /// <summary>
        /// Returns the gradient of the heat flux at the point
        /// </summary>
        internal virtual float GradQ(CFDNode node)
        {
            // 2.2681468e-07 is 4 × 5.670367e-08, i.e. 4σ. At T = 1000 K, 4σT⁴ ≈ 226,815 W/m², so a
            // node whose G equals that value gets zero.
            return -node.Ka * (node.G.Value - 2.2681468e-07f * Utilities.FourthPower(node.T.Value));
        }

        /// <summary>
        /// Applies the radiation source term to each node in the solver
        /// </summary>
        internal virtual void EnergySourceTerm()
        {
            // su and ap are added to without locks, which relies on the partition ranges not
            // overlapping.
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                CFDNode node;

                float Tref = CFDSimulation.EnthalpyTemperatureReference;

                //Loop over a range of the solver noes
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = Simulation.Octree.SolverNodes[i];
                    float T3 = node.T * node.T * node.T;
                    float Ka = node.Ka;
                    float alpha = node.Ka + node.KSoot;
                    float cp = 0.5f * (Simulation.Settings.Fluid.GetCp(node, Tref) + Simulation.Settings.Fluid.GetCp(node, node.T.Value));

                    // Emission 4ασT⁴ is split: the 4ασT³·Tref part stays explicit here, and
                    // 4ασT³/cp goes to ap. Since 4ασT³·Tref + (4ασT³/cp)·cp(T − Tref) = 4ασT⁴, the
                    // two parts add up to full emission when the solved value is cp·(T − Tref).
                    // Absorption of G uses Ka only, while emission uses Ka + KSoot.
                    node.Stencil.su += Ka * node.G.Value - 4 * alpha * 5.670367e-08f * T3 * Tref;
                    node.Stencil.ap += 4 * alpha * 5.670367e-08f * T3 / cp;
                }
            });


        }
        

        /// <summary>
        /// Returns the temperature of a blackbody source given its intensity
        /// </summary>
        internal static float BlackBodyTemperature(float intensity)
        {
            // This is the inverse of BlackBodyIntensity: 226,815 gives 1000 K. A negative
            // intensity gives NaN.
            return (float)Math.Pow(intensity / 2.2681468e-07, 0.25);
        }

        /// <summary>
        /// Computes the blackbody intensity at a given temperature
        /// </summary>
        internal static double BlackBodyIntensity(Temperature T)
        {
            return BlackBodyIntensity(T.Value);
        }

        /// <summary>
        /// Computes the blackbody intensity at a given temperature
        /// </summary>
        internal static double BlackBodyIntensity(double Temperature)
        {
            // The result is 4σT⁴, not σT⁴/π; RadiationRay uses the latter for per-ray intensity.
            return 2.2681468e-07 * Utilities.FourthPower(Temperature);
        }

        /// <summary>
        /// Computes the blackbody intensity at a given temperature
        /// </summary>
        internal static float BlackBodyIntensity(float Temperature)
        {
            return 2.2681468e-07f * Utilities.FourthPower(Temperature);
        }
    }
}
