/*
 * Serializable record of one transport equation's convergence state: global residual and its
 * method, residuals before and after a solve, iteration and time-step counters, and the scalar's
 * min and max.
 */
#define TIMERS

using System;
using Insight.Octrees;
using Insight.Common;
using System.Collections.Concurrent;
using System.CodeDom.Compiler;

namespace Insight.CFD
{
    [Serializable]
    internal class TransportEquationConvergenceData
    {
        internal float GlobalResidual { get; set; }

        internal GlobalResidualMethod ResidualMethod { get; set; }

        internal float PreSolutionResidual { get; set; }

        internal float PostSolutionResidual { get; set; }

        /// <summary>
        /// Iteration counters identify when this record was taken; nothing here constrains their
        /// ranges.
        /// </summary>
        internal int NumSolutionIterations { get; set; }

        internal int SolutionOuterIteration { get; set; }

        internal int SolutionTimeStep { get; set; }

        internal float MinValue { get; set; }

        internal float MaxValue { get; set; }
    }
}
