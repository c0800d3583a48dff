using Insight.Octrees;
using System;
using System.Threading.Tasks;

namespace Insight.CFD
{
    /// <summary>
    /// Diffusion only transport equation
    /// </summary>
    [Serializable]
    public class DiffusionEquation : TransportEquation
    {
        /// <summary>
        /// Stage 1 is pure diffusion with volume mass sources (inflow. As a result this equation is solved 
        /// once and then frozen, so under-relaxation is not required
        /// </summary>
        internal override float UnderRelaxationFactor => 1.0f;

        /// <summary>
        /// 10 iterations is fine - reduce if required
        /// </summary>
        public override int SolverIterationCount => 10;


        /// <summary>
        /// Uses the simulation's shared SIP solver instance.
        /// </summary>
        internal override IterativeSolver Solver => Simulation.SIPSolver;
        /// <summary>
        /// Optional per-node overrides; when null, the base diffusivity or source is used.
        /// </summary>
        internal Action<CFDNode> CustomDiffusivity { get; set; }
        internal Action<CFDNode> CustomSourceTerm { get; set; }

        /// <summary>
        /// empty constructor
        /// </summary>
        public DiffusionEquation()
        {

        }

        /// <summary>
        /// Pass on the simulation reference to the base constructor
        /// </summary>
        /// <param name="simulation"></param>
        public DiffusionEquation(CFDSimulation simulation, Scalar scalar, Action<CFDNode> customDiffusivity = null, Action<CFDNode> customSource = null) : base(simulation, scalar) {
            CustomDiffusivity = customDiffusivity;
            CustomSourceTerm = customSource;
        }


        /// <summary>
        /// uses the base source terms unless a custom source term is given
        /// </summary>
        internal override void SourceTerm()
        {
            if (CustomSourceTerm == null)
            {
                base.SourceTerm();
            }
            else
            {
                // The custom source runs once for every solver node.
                this.Simulation.ForAllSolver(n =>
                {
                    CustomSourceTerm(n);
                });
            }

        }


        internal override void SetDiffusivity()
        {
            if (CustomDiffusivity == null)
            {
                base.SetDiffusivity();

            }
            else
            {
                this.Simulation.Octree.ForAllSolver((node) =>
                {
                    CustomDiffusivity(node);
                });
            }
        }

        /// <summary>
        /// Builds diffusion-only coefficients with no convective contribution, so diffusivity must
        /// be set before the face terms are formed.
        /// </summary>
        internal override void CalcMatrixCoefficients()
        {
            SetDiffusivity();

            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                // The accessors are fetched once per partition rather than once per node.
                var rho = CFDSimulation.GetScalarValue[Scalar.rho];
                var gamma = CFDSimulation.GetScalarValue[Scalar.Gamma];

                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = Simulation.Octree.SolverNodes[i];
                    CFDStencil stencil = node.Stencil;

                    // The correction is zeroed so nothing left from another equation's assembly
                    // carries over into ap.
                    stencil.apCorrection = 0;

                    //state24
                    //face centre gammas not yet calculated
                    stencil.aiM = -0.5f * (node.Gamma.Value + gamma(stencil.MinusINode))
                        * stencil.b0.X;
                    // Each face coefficient is minus the mean of the two cell gammas times the
                    // face geometry term, using b0 for minus faces and b1 for plus faces. Example:
                    // gammas 2e-6 and 4e-6 with b0.Y = 0.5 give ajM = -1.5e-6.
                    stencil.ajM = -0.5f * (node.Gamma.Value + gamma(stencil.MinusJNode))
                        * stencil.b0.Y;
                    stencil.akM = -0.5f * (node.Gamma.Value + gamma(stencil.MinusKNode))
                        * stencil.b0.Z;

                    stencil.aiP = -0.5f * (node.Gamma.Value + gamma(stencil.PlusINode)) * stencil.b1.X;
                    stencil.ajP = -0.5f * (node.Gamma.Value + gamma(stencil.PlusJNode)) * stencil.b1.Y;
                    stencil.akP = -0.5f * (node.Gamma.Value + gamma(stencil.PlusKNode)) * stencil.b1.Z;
                }

            });
        }
    }
}
