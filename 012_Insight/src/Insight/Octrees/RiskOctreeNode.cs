/*
 * Gives risk octree nodes a list of floats with one slot per included simulation, plus helpers
 * that drop, reorder or presize those slots.
 */
namespace Insight.Octrees
{
    using Insight.Maths;
    using Insight.Risk;
    using System.Collections.Generic;

    public class RiskNode : BaseVoxelNode<RiskNode, RiskEdge>
    {
        /// <summary>
        /// Slot s holds this node's value for the simulation at position s in the octree's
        /// simulation order.
        /// </summary>
        internal List<float> SimulationValues { get; set; }

        internal bool[] ExceedanceArray { get; set; }

        public RiskNode()
        {
            this.SimulationValues = new List<float>();
        }

        public RiskNode(int capacity)
        {
            this.SimulationValues = new List<float>(capacity);
        }

        /// <summary>
        /// RemoveAt shifts later values down, so every later simulation's slot index drops by one.
        /// </summary>
        internal void RemoveValuesAtIndex(int simulationIndex)
        {
            this.SimulationValues.RemoveAt(simulationIndex);
        }

        /// <summary>
        /// Replaces the list with the one ReMap builds from the given map.
        /// </summary>
        internal void ReMapValues(List<int> map)
        {
            this.SimulationValues = Common.Utilities.ReMap(this.SimulationValues, map);
        }

        /// <summary>
        /// Only grows the capacity and never shrinks it, and a null list is left alone.
        /// </summary>
        internal void SetCapacity(int capacity)
        {
            if (this.SimulationValues != null && this.SimulationValues.Capacity < capacity)
            {
                this.SimulationValues.Capacity = capacity;
            }
        }
    }

    public class RiskEdge : BaseVoxelEdge<RiskEdge, RiskNode>
    { }

    public class RiskFace : NodeFace<RiskNode, RiskEdge, RiskFace, RiskVoxel, CFDNode, RiskOctree>
    { }
}
