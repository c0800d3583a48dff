using System;
using System.Linq;
using System.Globalization;

namespace Insight.CFD
{
    /// <summary>
    /// A record of a CFDSimulation's state at a particular iteration.
    /// </summary>
    [Serializable]
    public class SimulationRecord
    {
        /// <summary>
        /// The time-step at which this record pertains.
        /// </summary>
        internal int TimeStep { get; set; }
        /// <summary>
        /// The amount of simulated time for which this record pertains.
        /// </summary>
        public float Time { get; set; }
        /// <summary>
        /// The amount of actual time for which the simulation had been running when this record was taken.
        /// </summary>
        internal double SimulationTime { get; set; }
        /// <summary>
        /// The outer iteration for which this record pertains.
        /// </summary>
        internal int OuterIteration { get; set; }
        /// <summary>
        /// The total number of nodes in the simulation domain.
        /// </summary>
        internal int NumNodes { get; set; }

        /// <summary>
        /// Create a new record.
        /// </summary>
        internal SimulationRecord() { }
        /// <summary>
        /// Copy a previous record.
        /// </summary>
        /// <param name="another"></param>
        internal SimulationRecord(SimulationRecord another)
        {
            // Every property is copied. A new property must be added here and in the simulation
            // constructor.
            TimeStep = another.TimeStep;
            Time = another.Time;
            OuterIteration = another.OuterIteration;
            SimulationTime = another.SimulationTime;
            NumNodes = another.NumNodes;
        }
        /// <summary>
        /// Create a new record.
        /// </summary>
        /// <param name="simulation">The simulation for which this record will be created</param>
        internal SimulationRecord(CFDSimulation simulation)
        {
            TimeStep = simulation.TimeStep;
            Time = simulation.ElapsedTime;
            OuterIteration = simulation.OuterIteration;
            SimulationTime = simulation.SolutionTime.TotalSeconds;
            // NumNodes is 0 when the simulation has no octree.
            NumNodes = (simulation.Octree != null) ? simulation.Octree.AllNodes.Count : 0;
        }

        /// <summary>
        /// Gets the comma-separated-value string corresponding to this record's values.
        /// </summary>
        /// <returns></returns>
        internal string CSVString()
        {
            // Column order must match HeaderString. NumNodes is not written. Numbers use the
            // invariant culture's formatting.
            return string.Join(",", new string[] { SimulationTime.ToString(CultureInfo.InvariantCulture), TimeStep.ToString(CultureInfo.InvariantCulture), Time.ToString(CultureInfo.InvariantCulture), OuterIteration.ToString(CultureInfo.InvariantCulture) });
        }

        /// <summary>
        /// Returns the headder string for the CSVString (comma-separated-values) of the SimulationRecord which is meaningful to users.
        /// </summary>
        /// <returns></returns>
        internal static string HeaderString()
        {
            // Must stay in step with the order in CSVString.
            return string.Join(",", new string[] { "Solver Time", "Time Step", "Elapsed Time", "Outer Iteration" });
        }

        /// <summary>
        /// String representation of this record.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the simulated time is shown.
            return "t = " + Time.ToString();
        }
    }
}
