using Insight.Octrees;
using System;

namespace Insight.CFD
{
	/// <summary>
	/// Strongly Implicit Procedure (Stone, 1968) from Ferziger and Peric 7.6.1.
    /// NOTE: Source terms must be treated explicitly.
	/// </summary>
	internal class SIP : IterativeSolver
	{
        /// <summary>
        /// Scales the extra partial-cancellation terms. With 0, each L coefficient becomes the
        /// plain neighbour coefficient divided by 1.
        /// </summary>
        internal float alpha = 0.85f;


        /// <summary>
        /// Constructor, for an octree solver object.
        /// </summary>
        /// <param name="simulation"></param>
        internal SIP(CFDSimulation simulation)
            : base(simulation)
        {
        }

        /// <summary>
        /// Sets the L and U matrices (see F&P eqn 7.59).
        /// </summary>
        internal void SetLUMatrices()
        {
            // Solve copies sources from the equation, so solving an equation that has them throws
            // here.
            if (SemiImplicitSources != null) throw new Exception("Semi-Implicit sources are not allowed for SIP");

            CFDStencil stm, stn, sto, st;
            float rm, rn, ro;

            for (int j = 0; j < OrderedNodes.Length; j++)
            {
                //Order is M N O P
                //M is i minus 1, N is j minus 1, O is k minus 1, P is i,j,k
                st = OrderedNodes[j].Stencil;
                // Every node needs non-null minus neighbours. Their U values come from earlier in
                // this pass, so each must precede the node in OrderedNodes.
                stm = st.MinusINode.Stencil;
                stn = st.MinusJNode.Stencil;
                sto = st.MinusKNode.Stencil;



                st.Lmi = st.aiM / (1f + alpha * (stm.Upj + stm.Upk));
                st.Lmj = st.ajM / (1f + alpha * (stn.Upi + stn.Upk));
                st.Lmk = st.akM / (1f + alpha * (sto.Upj + sto.Upi));

                ro = alpha * (st.Lmj * stn.Upi + st.Lmk * sto.Upi);
                rn = alpha * (st.Lmi * stm.Upj + st.Lmk * sto.Upj);
                rm = alpha * (st.Lmi * stm.Upk + st.Lmj * stn.Upk);
                // Single.Epsilon only prevents division by an exact zero; it does not bound Lp.
                st.Lp = 1 / (st.ap + rn + ro + rm - st.Lmk * sto.Upk - st.Lmi * stm.Upi - st.Lmj * stn.Upj + Single.Epsilon);

                // U depends on Lp, so Lp must be computed first.
                st.Upi = (st.aiP - ro) * st.Lp;
                st.Upj = (st.ajP - rn) * st.Lp;
                st.Upk = (st.akP - rm) * st.Lp;
            }
        }

        /// <summary>
        /// Performs the iteration.
        /// </summary>
        /// <param name="maxIterations"></param>
        /// <exception cref="System.Exception">Any exceptions thrown by a TransportEquation, or an exception to say 'hey, the solver is diverging'.</exception>
        internal override Exception SolveEquation7(int maxIterations)
        {
            //Initialise residual to 0.
            Simulation.Octree.ForAllNodes(n => n.Residual = 0, true);

            // Refactorised on every solve because the stencil coefficients change between calls.
            SetLUMatrices();

            SolveMatrix(maxIterations);

            return null;
        }

        internal void SolveMatrix(int maxIterations)
        {
            CFDNode currentNode;
            CFDStencil currentStencil;
            bool hasPostIteration = PostIteration != null;

            iteration = 1;


            while (iteration <= maxIterations)
            {
                //Lower triangle
                for (int j = 0; j < OrderedNodes.Length; j++)
                {
                    currentNode = OrderedNodes[j];
                    currentStencil = currentNode.Stencil;

                    // Forward substitution needs the minus neighbours' residuals from this sweep,
                    // so it relies on the same ordering.
                    currentNode.Residual = currentStencil.CalcSolverResidual();
                    currentNode.Residual = (currentNode.Residual - currentStencil.Lmi * currentStencil.MinusINode.Residual -
                                currentStencil.Lmj * currentStencil.MinusJNode.Residual -
                                currentStencil.Lmk * currentStencil.MinusKNode.Residual) * currentStencil.Lp;
                }

                // Ghost nodes have minusLean cleared for the backward sweep and set again
                // afterwards.
                Simulation.Octree.GhostNodes.ForEach(n => n.minusLean = false);

                //Upper triangle, reverse ordered
                for (int j = OrderedNodes.Length - 1; j >= 0; j--)
                {
                    currentNode = OrderedNodes[j];
                    currentStencil = currentNode.Stencil;

                    // Backward substitution uses plus neighbours already updated in this sweep.
                    // Residual ends up holding the correction.
                    currentNode.Residual = currentNode.Residual -
                                currentStencil.Upi * currentStencil.PlusINode.Residual -
                                currentStencil.Upj * currentStencil.PlusJNode.Residual -
                                currentStencil.Upk * currentStencil.PlusKNode.Residual;

                    // The correction is added to the current value rather than replacing it.
                    currentNode.SolverValue = currentNode.SolverValue + currentNode.Residual;
                }

                Simulation.Octree.GhostNodes.ForEach(n => n.minusLean = true);

                // Same early stop as the other solvers.
                if (hasPostIteration && PostIteration()) break; //If the post iteration returns true, then finish up

                iteration++;
            }
        }
    }
}
