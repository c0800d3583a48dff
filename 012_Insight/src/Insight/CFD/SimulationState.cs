namespace Insight.CFD
{
    /// <summary>
    /// None is the last member with value 4, so a default-initialized field reads AwakeForSolution,
    /// not None.
    /// </summary>
    public enum SimulationState
    {
        /// <summary>
        /// Simulation is loaded and awake for modification and/or further solution
        /// </summary>
        AwakeForSolution,
        /// <summary>
        /// Simulation is loaded and awake, only for post-processing
        /// </summary>
        AwakeForPost,
        /// <summary>
        /// Regions are loaded, but simulations are not
        /// </summary>
        Sleep, 
        /// <summary>
        /// Simulation is stored in archive format
        /// </summary>
        Archive,
        /// <summary>
        /// Simulation has not been loaded
        /// </summary>
        None
    }
}
