/*
 * Models radiation as a fixed loss: no scalars are added, Solve does nothing, and each solver
 * node's explicit source su loses fraction times Ka times 4σT⁴, applied in parallel over node
 * ranges.
 */
using Insight.Common;
using Insight.Octrees;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Insight.CFD
{
    class RadiativeFraction : RadiationModel
    {
        /// <summary>
        /// With the default 0.35, Ka = 1 and T = 1000, su drops by 0.35 × 2.268e-7 × 1e12 ≈ 79,400
        /// per node.
        /// </summary>
        internal float fraction = 0.35f;
        internal RadiativeFraction(CFDSimulation simulation) : base(simulation) { }

        internal override void AddScalars()
        {
            this.NonTransportScalars = new List<Scalar>();
            this.TransportScalars = new List<Scalar>();
        }

        internal override void Solve() { }

        /// <summary>
        /// Unlike the base override, incident G is ignored and ap is left untouched, so the whole
        /// loss stays in su.
        /// </summary>
        internal override void EnergySourceTerm()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                //Loop over a range of the solver noes
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = Simulation.Octree.SolverNodes[i];
                    /*only add radiative fraction, but do not linearize*/
                    node.Stencil.su += -fraction * node.Ka
                        * 4 * 5.670367e-08f
                        * Utilities.FourthPower(node.T.Value);
                }
            });
        }
    }
}
