using System;

namespace Insight.CFD
{
    /// <summary>
    /// Bit-wise list of status conditions of the CFD Simulation
    /// </summary>
    [Flags]
    public enum SimulationStatus
    {
        /// <summary>
        /// Unknown status
        /// </summary>
        None = 0,

        /// <summary>
        /// Simulation is scheduled and waiting for resources to be allocated
        /// </summary>
        Scheduled = 1,
        /// <summary>
        /// Solver startup in progress
        /// </summary>
        Initializing = 2,
        /// <summary>
        /// Simulation is setup and ready to run
        /// </summary>
        Initialized = 4,
        /// <summary>
        /// Solver is running
        /// </summary>
        Started = 8,
        /// <summary>
        /// Each member is its own bit, so statuses combine, e.g. Started | Running | Converged = 8
        /// + 16 + 256 = 280; HasFlag(None) is always true.
        /// </summary>
        Running = 16,
        /// <summary>
        /// Solver is iterating, but the iterations is paused
        /// </summary>
        Paused = 32,
        /// <summary>
        /// Simulation run is complete
        /// </summary>
        Complete = 64,
        /// <summary>
        /// Simulation has been run to final/max iteration
        /// </summary>
        Incomplete = 128,
        /// <summary>
        /// Solution meets tolerance
        /// </summary>
        Converged = 256,
        /// <summary>
        /// Solver terminated prematurely
        /// </summary>
        Crashed = 512,
        /// <summary>
        /// No fluid zone was found in the domain
        /// </summary>
        NoFluidZones = 1024,
        /// <summary>
        /// Solving iterations beyond the set number
        /// </summary>
        ExtraIterations = 2048,
    };
}
