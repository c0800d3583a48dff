/*
 * Computes each solver node's reaction rate from density, the model constant A and the turbulence
 * mixing rate divided by fuel molar mass, in parallel over the solver node partitions, then
 * optionally applies the inherited reactant limiter.
 */
using System.Threading.Tasks;

namespace Insight.CFD
{
    class EddyDissipationModel : CombustionModel
    {
        /// <summary>
        /// Normal constructor
        /// </summary>
        /// <param name="Simulation"></param>
        internal EddyDissipationModel(CFDSimulation Simulation) : base(Simulation)
        {}
        
        /// <summary>
        /// Calculate reaction rate with or without reactant limiter
        /// </summary>
        /// <param name="applyReactantLimiter"></param>
        internal override void CalculateReactionRate(bool applyReactantLimiter = false)
        {
            var reaction = Simulation.Settings.Reaction;
            var tm = Simulation.TurbulenceModel;
            float Mf = reaction.Fuel.MolarMass;


            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var n = Simulation.Octree.SolverNodes[i];

                    float mixingRate = tm.GetMixingRate(n, MaxFlameTemperature);
                    // Without the limiter this rate ignores local fuel and oxidant, e.g. rho=1.2,
                    // mixing rate 10, Mf=16 gives 1.2*4*10/16 = 3.0.
                    n.r = n.rho.Value * A * mixingRate / Mf;
                }
            });

            // The limiter multiplies r by min(YF, YOX/nu), which sets it to zero wherever either
            // reactant is absent.
            if (applyReactantLimiter)
                ApplyReactantLimiter();
        }
    }
}
