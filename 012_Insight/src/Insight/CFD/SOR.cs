using Insight.Octrees;
using System;

namespace Insight.CFD
{
	/// <summary>
	/// Performs iterative solution of the SOR method.
	/// </summary>
	internal class SOR : IterativeSolver
	{
        /// <summary>
        /// A factor above 1 over-relaxes; a factor of 1 gives plain Gauss-Seidel.
        /// </summary>
        private float relaxationFactor = 1.2f; //might not be optimal

        /// <summary>
        /// Constructor, for an octree solver object.
        /// </summary>
        /// <param name="simulation"></param>
        internal SOR(CFDSimulation simulation)
            : base(simulation)
        {
        }

        /// <summary>
        /// Performs the iteration.
        /// </summary>
        /// <param name="maxIterations"></param>
        /// <exception cref="System.Exception">Any exceptions thrown by a TransportEquation, or an exception to say 'hey, the solver is diverging'.</exception>
        internal override Exception SolveEquation7(int maxIterations)
        {

            // Holds 1 - ω, the weight kept on the old value. With ω = 1.2 this is -0.2.
            float omegaOverSix = 1 - relaxationFactor;
            CFDNode currentNode;
            CFDStencil currentStencil;
            bool hasPostIteration = PostIteration != null;

            // Thrown before any sweep, so values are untouched. Solve does not catch it.
            if (SemiImplicitSources != null) throw new Exception("Semi-Implicit sources are not yet implemented for SOR");

            iteration = 1;
            while (iteration <= maxIterations)
            {
                //Solving equation (8.49)
                for (int j = 0; j < OrderedNodes.Length; j++)
                {
                    currentNode = OrderedNodes[j];
                    currentStencil = currentNode.Stencil;
                    // new = (1 - ω) * old + ω * GaussSeidelValue. For example, old 1 and a
                    // Gauss-Seidel value of 2 give -0.2 + 2.4 = 2.2.
                    currentNode.SolverValue = omegaOverSix * currentNode.SolverValue + relaxationFactor * (currentStencil.su - currentStencil.CalcStencilSumOnSolverValue7()) / currentStencil.ap;
                }
                //Backwards, per F&P description
                for (int j = OrderedNodes.Length - 1; j >= 0; j--)
                {
                    currentNode = OrderedNodes[j];
                    currentStencil = currentNode.Stencil;
                    currentNode.SolverValue = omegaOverSix * currentNode.SolverValue + relaxationFactor * (currentStencil.su - currentStencil.CalcStencilSumOnSolverValue7()) / currentStencil.ap;
                }

                // Same early stop. iteration is not incremented on the last pass.
                if (hasPostIteration && PostIteration()) break; //If the post iteration returns true, then finish up


                iteration++;
            }

            return null;
        }
    }
}
