/*
 * Octree node for isosurface building that stores a float sample Value at its Position.
 */
using Insight.Maths;

namespace Insight.Octrees
{
    internal class IsosurfaceNode : BaseVoxelNode<IsosurfaceNode, IsosurfaceEdge>
    {
        internal float Value { get; set; }

        /// <summary>
        /// Makes a node with no position; Position must be set before the node is placed.
        /// </summary>
        public IsosurfaceNode()
            : this(null, NodeType.Internal)
        {
        }

        internal IsosurfaceNode(Point3F position, NodeType nodeType = NodeType.Internal)
        {
            Position = position;
        }
    }
}
