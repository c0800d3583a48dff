/*
 * Octree edge type for isosurface nodes. Split subdivides an edge at a node, creating the midpoint
 * if none is given. It builds two child edges one level deeper. Every edge built through
 * ConstructEdge is also registered on both of its end nodes.
 */
using Insight.Maths;

namespace Insight.Octrees
{
    internal class IsosurfaceEdge : BaseVoxelEdge<IsosurfaceEdge, IsosurfaceNode>
    {
        /// <summary>
        /// Builds start-to-mid and mid-to-end edges in this edge's direction; the edge itself is
        /// left as it is.
        /// </summary>
        internal IsosurfaceNode Split(IsosurfaceNode midNode = null)
        {
            if (midNode == null)
                midNode = new IsosurfaceNode(Point3F.MidPoint(StartNode.Position, EndNode.Position), NodeType.Internal);

            ConstructEdge(StartNode, midNode, Direction, this.Level + 1);

            ConstructEdge(midNode, EndNode, Direction, this.Level + 1);

            return midNode;
        }

        /// <summary>
        /// Creates a new edge connecting two nodes as well as the nodes to the boundary
        /// </summary>
        internal static IsosurfaceEdge ConstructEdge(IsosurfaceNode startNode, IsosurfaceNode endNode, int direction, int newEdgeLevel)
        {
            IsosurfaceEdge edge = BaseVoxelEdge<IsosurfaceEdge, IsosurfaceNode>.ConstructEdge(startNode, endNode, direction, newEdgeLevel);

            // The edge fills the start node's plus slot and the end node's minus slot for its
            // direction, so each node can find its neighbour along that axis.
            startNode.AssignEdgeToPlusEdge(direction, edge);
            endNode.AssignEdgeToMinusEdge(direction, edge);

            return edge;
        }

        public override string ToString()
        {
            return "Level " + Level.ToString() + ", Direction: " + Direction.ToString();
        }
    }
}
