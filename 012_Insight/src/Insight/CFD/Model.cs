using System.Collections.Generic;

namespace Insight.CFD
{
    /// <summary>
    /// Every transport modes needs this template class.
    /// </summary>
    abstract class Model
    {
        /// <summary>
        /// The simulation with all of the flow equations.
        /// </summary>
        internal CFDSimulation Simulation { get; set; }

        /// <summary>
        /// Scalars that require a transport equation.
        /// </summary>
        internal List<Scalar> TransportScalars { get; set; }

        /// <summary>
        /// Scalars that do not require a transport equation.
        /// </summary>
        internal List<Scalar> NonTransportScalars { get; set; }

        /// <summary>
        /// The constructor assigns the simulation.
        /// </summary>
        /// <param name="simulation"></param>
        internal Model(CFDSimulation simulation)
        {
            // Simulation is assigned first so AddScalars overrides can read it.
            Simulation = simulation;

            // This runs from the base constructor, before any derived constructor body. Overrides
            // therefore see only the default values of derived fields; NumRays, for example, is
            // still 0 here.
            AddScalars();
        }

        /// <summary>
        /// Adds all the scalars into the simulation that this model requires to function, as well as their respective special boundary conditions.
        /// </summary>
        internal abstract void AddScalars();
    }

}
