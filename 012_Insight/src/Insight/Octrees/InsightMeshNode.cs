/*
 * Closes the generic voxel node, edge and face base classes over the triangle-mesh octree types;
 * none of the three classes adds members.
 */
namespace Insight.Octrees
{
    using Insight.Common;
    using Insight.Maths;

    internal class InsightMeshNode : BaseVoxelNode<InsightMeshNode, InsightMeshEdge>
    { }

    internal class InsightMeshEdge : BaseVoxelEdge<InsightMeshEdge, InsightMeshNode>
    { }

    internal class InsightMeshFace : NodeFace<InsightMeshNode, InsightMeshEdge, InsightMeshFace, InsightMeshVoxel, InsightTriangle, InsightMeshOctree>
    { }
}
