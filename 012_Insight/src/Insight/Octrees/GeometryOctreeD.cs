/*
 * Declares empty geometry edge, face and node types that close the generic voxel edge, face and
 * node bases over each other.
 */
namespace Insight.Octrees
{
    class GeometryEdge : BaseVoxelEdge<GeometryEdge, GeometryNode>
    {
    }

    class GeometryFace : NodeFace<GeometryNode,GeometryEdge,GeometryFace, GeometryVoxel, Insight.Maths.InsightTriangle, GeometryOctree>
    {

    }

    class GeometryNode : BaseVoxelNode<GeometryNode, GeometryEdge>
    {
        
        
    }
}
