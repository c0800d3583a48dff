using Insight.Octrees;
using System;
using System.Threading.Tasks;

namespace Insight.CFD
{
    /// <summary>
    /// 2 stage method based on experiments by Dawei & Awback (1995)
    /// for estimating age of air as defind by Sandberg (1981)
    /// 
    /// Reference: AIR AGE BY NUMERICAL CALCULATIONS – THE DEVELOPMENT OF A NEW METHOD
    /// Mora Mendez et al.
    /// </summary>
    [Serializable]
    public class AgeOfAir : TransportEquation
    {
        /// <summary>
        /// Stage 1 is pure diffusion with volume mass sources (inflow. As a result this equation is solved 
        /// once and then frozen, so under-relaxation is not required
        /// </summary>
        internal override float UnderRelaxationFactor => 1.0f;

        /// <summary>
        /// 20 iterations is fine - steady state obtained
        /// </summary>
        public override int SolverIterationCount => 20;

        /// <summary>
        /// Stage 1a
        /// Pass on the simulation reference to the base constructor
        /// </summary>
        /// <param name="simulation"></param>
        internal AgeOfAir(CFDSimulation simulation, Scalar scalar) : base(simulation, scalar)
        {
        }

        /// <summary>
        /// Every cell that is not wall-adjacent gets a source equal to its density; wall-adjacent
        /// cells get none.
        /// </summary>
        internal override void SourceTerm()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        CFDNode node = Simulation.Octree.SolverNodes[i];

                        //state1
                        //non-zero in all open space cells
                        //source terms
                        node.Stencil.su = node.IsWallAdjacent ? 0 : node.rho.Value;
                    }
                }
            );
        }

        /// <summary>
        /// Diffusivity is a fixed 1e-6 at every solver node, independent of the fluid properties.
        /// </summary>
        internal override void SetDiffusivity()
        {
            var fluid = this.Simulation.Settings.Fluid;
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var node = Simulation.Octree.SolverNodes[i];

                    //constant diffusion coefficient
                    node.Gamma.Value = 1.0e-6f;
                }

            });
            // Runs only after the parallel loop completes, so the boundary gammas are derived from
            // the final solver-node values.
            Simulation.SetBoundaryValues(Scalar.Gamma);

        }
    }
}
