using System.Threading;

namespace Insight.CFD
{
    /// <summary>
    /// Singleton that can provide information about the CFD solving process's state.
    /// </summary>
    internal class CFDFlowController
    {
        /// <summary>
        /// Singalled if we are fresh, paused or running.
        /// Not singalled if we have aborted.
        /// <peta>
        ///     #SW3-35#
        /// </peta>
        /// </summary>
        internal ManualResetEvent RunningSignal = new ManualResetEvent(true);

        /// <summary>
        /// Should the CFD simulation runner pause before solving each equation?
        /// </summary>
        /// <peta>
        ///     #SW3-37#
        /// </peta>
        internal bool PauseBeforeSolvingEachEquation { get; set; }

        /// <summary>
        /// Should the CFD simulation runner pause before solving each iteration of all equations?
        /// </summary>
        /// <peta>
        ///     #SW3-40#
        /// </peta>
        internal bool PauseBeforeIterationStarts { get; set; }

        /// <summary>
        /// Should the CFD simulation runner stop at the end of the current iteration?
        /// This will cause the Abort command to be issued.
        /// </summary>
        /// <peta>
        ///     #SW3-39#
        /// </peta>
        internal bool StopSimulation { get; set; }

        /// <summary>
        /// Reset this singleton back to a fresh state.
        /// </summary>
        internal void Reset()
        {
            PauseBeforeIterationStarts = false;
            PauseBeforeSolvingEachEquation = false;
            // Left true, this would end the next run after its first iteration.
            StopSimulation = false;
            // Set last, after the flags are cleared, so a thread released by the signal finds no
            // leftover pause or stop request. A ManualResetEvent stays set until reset, so every
            // waiter is released and the fresh state reads as not aborted.
            RunningSignal.Set();
        }

    }
}
