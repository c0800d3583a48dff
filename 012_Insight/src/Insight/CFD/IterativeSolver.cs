using Insight.Octrees;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;

namespace Insight.CFD
{
	/// <summary>
	/// Abstract class which defines methods for an iterative smoother.
	/// </summary>
	internal abstract class IterativeSolver
	{
        /// <summary>
        /// The solver iteration.
        /// </summary>
        internal int iteration;

		/// <summary>
		/// The CFD simulation the solver acts on.
		/// </summary>
		internal CFDSimulation Simulation  { get; set; }

		/// <summary>
		/// A shortcut to access the correct octree.
		/// </summary>
		internal CFDOctree Octree  {
            // Always the simulation's current octree.
            get { return Simulation.Octree; }
		}

        /// <summary>
        /// An ordered node array, which can be different from the octree.
        /// </summary>
        internal CFDNode[] OrderedNodes { get; set; }

        /// <summary>
        /// A function (that is passed into the solver) which acts after every full iteration, for example making 
        /// additional adjustments to convergence criteria.
        /// </summary>
        internal Func<bool> PostIteration { get; set; }
        /// <summary>
        /// A generic function that acts if the iterative solver ever needs to act on equation 6 (mass and momentum equastions)
        /// </summary>
        internal Func<CFDNode,(float constantSrc, float implicitCoeff)> SemiImplicitSources { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal IterativeSolver(CFDSimulation simulation)
        {
            Simulation = simulation;
            // Captured once. It stays null when the simulation has no octree yet, so OrderedNodes
            // must be set before solving.
            if (Simulation.Octree!=null) OrderedNodes = Simulation.Octree.OrderedNodes;
        }

        internal Stopwatch watch = new Stopwatch();

        /// <summary>
        /// Solves a transport equation, and return the residual ratio.
        /// </summary>
        /// <returns></returns>
        internal Exception Solve(TransportEquation e = null, int iterationCountOverride = -1)
        {
            if (e == null && iterationCountOverride <= 0) return new ArgumentException("An equation or a positive iteration count is required.");

            // Measured before solving. It is the denominator of the returned ratio.
            float sumResidualIn = Simulation.Octree.GetSumAbsResidual();
            watch.Reset();

            // Null when no equation is given, so no sources apply.
            SemiImplicitSources = e?.SemiImplicitSources;
            // A positive override wins. Otherwise e supplies the count, so e must be non-null.
            Exception ex = SolveEquation7(iterationCountOverride>0 ? iterationCountOverride : e.SolverIterationCount);


            Simulation.Octree.CalcSolverResidual7();
            // If the input residual is zero, the second sum is skipped and the ratio is 0.
            float sumResidualOut = sumResidualIn == 0 ? 0 : Simulation.Octree.GetSumAbsResidual();

            watch.Stop();
            // For example, 200 in and 50 out gives 0.25.
            var resid = sumResidualIn == 0 ? 0 : sumResidualOut / sumResidualIn;

            if (e != null)
            {
                // Residuals are stored relative to the pre-solve value, which is taken as 1.
                e.PreSolutionResidual = 1;
                e.PostSolutionResidual = resid;
            }

            // Cleared so that a later call without an equation does not reuse these sources.
            SemiImplicitSources = null;

            // A ratio above 1 is reported as divergence and replaces any exception from the solve.
            if (resid > 1) return new Exception("Iterative solver diverged.");

            return ex;
        }

        /// <summary>
        /// For debugging, write out a matrix where o represents values of 0,
        /// x represents valuse that are not zero. This can be used to verify
        /// matrix ordering after solid nodes have been discounted.
        /// </summary>
        private void CopyMatrixVisualToClipboard(bool normalize = true)
        {
            // Builds a dense n by n grid, so this is only practical for small meshes.
            int n = Octree.OrderedNodes.Length;

            string[,] visualMatrix = new string[n, n];

            string null_val = "o";
            string val = "x";

            CFDStencil st;

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    visualMatrix[i, j] = null_val;
                }
                st = Octree.OrderedNodes[i].Stencil;
                // The diagonal is always marked.
                visualMatrix[i, i] = val;

                // A neighbour is marked only when its coefficient is non-zero and it is a solver
                // node. Its column is its position in OrderedNodes.
                if (st.aiM != 0.0f && st.MinusINode != null && st.MinusINode.isSolverNode) visualMatrix[i, Octree.OrderedNodes.ToList().IndexOf(st.MinusINode)] = val;
                if (st.ajM != 0.0f && st.MinusJNode != null && st.MinusJNode.isSolverNode) visualMatrix[i, Octree.OrderedNodes.ToList().IndexOf(st.MinusJNode)] = val;
                if (st.akM != 0.0f && st.MinusKNode != null && st.MinusKNode.isSolverNode) visualMatrix[i, Octree.OrderedNodes.ToList().IndexOf(st.MinusKNode)] = val;
                if (st.aiP != 0.0f && st.PlusINode != null && st.PlusINode.isSolverNode) visualMatrix[i, Octree.OrderedNodes.ToList().IndexOf(st.PlusINode)] = val;
                if (st.ajP != 0.0f && st.PlusJNode != null && st.PlusJNode.isSolverNode) visualMatrix[i, Octree.OrderedNodes.ToList().IndexOf(st.PlusJNode)] = val;
                if (st.akP != 0.0f && st.PlusKNode != null && st.PlusKNode.isSolverNode) visualMatrix[i, Octree.OrderedNodes.ToList().IndexOf(st.PlusKNode)] = val;

            }

            string output = "";

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    output += visualMatrix[i, j] + ",";
                }
                output += System.Environment.NewLine;
            }
            // WPF clipboard access requires an STA thread.
            Clipboard.SetText(output, TextDataFormat.CommaSeparatedValue);
        }

        /// <summary>
        /// Copies the matrix coefficients to the clipboard.
        /// </summary>
        internal void CopyFullMatrixToClipboard()
        {
            StringBuilder sb = new StringBuilder();
            // The trailing comma matches the trailing comma on each row, so the columns line up.
            sb.Append("n,x,y,z,ami,amj,amk,api,apj,apk,ap,su," + System.Environment.NewLine);

            CFDStencil st; int i = 0;
            foreach (var node in Octree.OrderedNodes)
            {
                st = node.Stencil;
                sb.Append(
                i.ToString() + "," +
                node.X.ToString() + "," +
                node.Y.ToString() + "," +
                node.Z.ToString() + "," +
                st.aiM.ToString() + "," +
                st.ajM.ToString() + "," +
                st.akM.ToString() + "," +
                st.aiP.ToString() + "," +
                st.ajP.ToString() + "," +
                st.akP.ToString() + "," +
                st.ap.ToString() + "," +
                st.su.ToString() + "," +
                System.Environment.NewLine);
                // The row number is the position in OrderedNodes.
                i++;
            }

            Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue);
        }

        /// <summary>
        /// Copies the matrix coefficients to the clipboard.
        /// </summary>
        internal void CopySIPMatrixToClipboard()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("n,x,y,z,Lmi,Lmj,Lmk,Upi,Upj,Upk,Lp," + System.Environment.NewLine);

            CFDStencil st; int i = 0;
            foreach (var node in Octree.OrderedNodes)
            {
                st = node.Stencil;
                sb.Append(
                i.ToString() + "," +
                node.X.ToString() + "," +
                node.Y.ToString() + "," +
                node.Z.ToString() + "," +
                st.Lmi.ToString() + "," +
                st.Lmj.ToString() + "," +
                st.Lmk.ToString() + "," +
                st.Upi.ToString() + "," +
                st.Upj.ToString() + "," +
                st.Upk.ToString() + "," +
                st.Lp.ToString() + "," +
                System.Environment.NewLine);
                i++;
            }

            Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue);
        }

        /// <summary>
        /// Solves the matrix.
        /// </summary>
        /// <param name="maxIterations"></param>
        internal abstract Exception SolveEquation7(int maxIterations);

    }
}
