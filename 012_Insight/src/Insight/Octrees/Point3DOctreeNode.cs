/*
 * Closes the generic voxel node, edge and face base classes over the point-cloud octree types,
 * with integer point indices as contained objects.
 */
namespace Insight.Octrees
{
    using Insight.Common;
    using Insight.Geometry;
    using Insight.Maths;

    internal class PointCloudNode : BaseVoxelNode<PointCloudNode, PointCloudEdge>
    { }

    internal class PointCloudEdge : BaseVoxelEdge<PointCloudEdge, PointCloudNode>
    { }

    internal class PointCloudFace : NodeFace<PointCloudNode, PointCloudEdge, PointCloudFace, PointCloudVoxel, int, PointCloudOctree>
    { }
}
