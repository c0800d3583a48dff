using Insight.Octrees;
using System;

namespace Insight.CFD
{
	/// <summary>
	/// Performs iterative solution of the Gauss Seidel method.
	/// </summary>
	internal class GaussSeidel : IterativeSolver
	{
        /// <summary>
        /// Constructor, for an octree solver object.
        /// </summary>
        /// <param name="simulation"></param>
        internal GaussSeidel(CFDSimulation simulation)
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
            CFDNode currentNode;
            CFDStencil currentStencil;
            bool hasPostIteration = PostIteration != null;
            // Stays zero without semi-implicit sources, so the update becomes plain Gauss-Seidel
            // and the final fold adds nothing.
            float semiImplicitConstantSrc = 0, semiImplicitCoeff = 0;
            bool hasSemiImplicitSources = SemiImplicitSources != null;

            iteration = 1;
            while (iteration <= maxIterations)
            {
                //We just natural order as this is a universal smoother
                for (int j = 0; j < OrderedNodes.Length; j++)
                {
                    // Neighbours are read at their latest values, so nodes earlier in this sweep
                    // are already updated.
                    currentNode = OrderedNodes[j];
                    currentStencil = currentNode.Stencil;
                    if (hasSemiImplicitSources) (semiImplicitConstantSrc, semiImplicitCoeff) = SemiImplicitSources(currentNode);
                    // The update is x = (su + Sc - sum of a_nb * x_nb) / (ap - Sp).
                    currentNode.SolverValue = (currentStencil.su + semiImplicitConstantSrc - currentStencil.CalcStencilSumOnSolverValue7()) / (currentStencil.ap - semiImplicitCoeff);
                }
                // A backward sweep follows the forward one, so each iteration is a symmetric pair
                // of sweeps.
                for (int j = OrderedNodes.Length - 1; j >= 0; j--)
                {
                    currentNode = OrderedNodes[j];
                    currentStencil = currentNode.Stencil;
                    if (hasSemiImplicitSources) (semiImplicitConstantSrc, semiImplicitCoeff) = SemiImplicitSources(currentNode);
                    currentNode.SolverValue = (currentStencil.su + semiImplicitConstantSrc - currentStencil.CalcStencilSumOnSolverValue7()) / (currentStencil.ap - semiImplicitCoeff);
                }

                // On an early stop, iteration holds the number of iterations done. When all are
                // used it ends at maxIterations + 1.
                if (hasPostIteration && PostIteration()) break; //If the post iteration returns true, then finish up

                iteration++;
            }

            //Fold the semi-implicit sources into the stencil coefficients.
            for (int j = 0; j < OrderedNodes.Length; j++)
            {
                // Sources are evaluated at the final values. After folding, su and ap include
                // them, so the residual computed afterwards reflects them.
                currentNode = OrderedNodes[j];
                currentStencil = currentNode.Stencil;
                if (hasSemiImplicitSources) (semiImplicitConstantSrc, semiImplicitCoeff) = SemiImplicitSources(currentNode);
                currentStencil.su += semiImplicitConstantSrc;
                currentStencil.ap -= semiImplicitCoeff;
            }

            return null;
        }

    }
}
