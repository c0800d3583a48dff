/*
 * Describes a boundary's node set as a kind tag plus a list of values that can be serialized, and
 * turns it into a list of octree nodes on request. The node-selection delegate and the owning
 * simulation are not serialized. The delegate is rebuilt lazily from Type and Values on the first
 * EvaluateBoundary call, so it also works after deserialization. Simulation has to be reassigned
 * by the host after deserialization.
 */
using Insight.Octrees;
using System;
using System.Collections.Generic;

namespace Insight.CFD
{
    [Serializable]
    class BoundaryNodeReference
    {
        /// <summary>
        /// Cached selector built by SetFunction and never serialized. When it is null, the next
        /// evaluation rebuilds it.
        /// </summary>
        [NonSerialized]
        Func<CFDOctree, List<CFDNode>> nodeFunc;

        [NonSerialized]
        CFDSimulation simulation;
        internal CFDSimulation Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }

        internal List<object> Values { get; set; }
        internal BoundaryNodeReferenceType Type { get; set; }

        /// <summary>
        /// The copy takes the other reference's Values list instance itself, not a copy, so both
        /// references see later changes to that list.
        /// </summary>
        internal BoundaryNodeReference(CFDSimulation host, BoundaryNodeReference another)
            : this(host, another.Type, another.Values)
        { }

        internal BoundaryNodeReference(CFDSimulation host, OctreeBoundary boundary)
            : this(host, BoundaryNodeReferenceType.DomainBoundary, new List<object>(1) { boundary })
        { }

        internal BoundaryNodeReference(CFDSimulation host, BoundaryNodeReferenceType type)
            : this(host, type, new List<object>())
        { }

        internal BoundaryNodeReference(CFDSimulation host, BoundaryNodeReferenceType type, List<object> values)
        {
            Simulation = host;
            Type = type;
            Values = values;
        }

        /// <summary>
        /// Values[0] must hold an OctreeBoundary for DomainBoundary or an Inflow for Inflow,
        /// otherwise the cast throws. Any other Type throws here on first evaluation.
        /// </summary>
        void SetFunction()
        {
            switch (Type)
            {
                case BoundaryNodeReferenceType.DomainBoundary:
                    {
                        OctreeBoundary boundary = (OctreeBoundary)Values[0];
                        nodeFunc = CFDOctree.OctreeBoundaryNodeSelector(boundary);
                        break;
                    }
                case BoundaryNodeReferenceType.Inflow:
                    {
                        Inflow inflow = (Inflow)Values[0];
                        nodeFunc = inflow.BoundaryNodeFunc();
                        break;
                    }
                default:
                    throw new Exception("Boundary condition function not set.");
            }
        }

        internal List<CFDNode> EvaluateBoundary(CFDOctree octree)
        {
            // Builds the selector only once per instance, so changing Type or Values after the
            // first call does not change which nodes are returned.
            if (nodeFunc == null) SetFunction();

            return nodeFunc.Invoke(octree);
        }
    }
}
