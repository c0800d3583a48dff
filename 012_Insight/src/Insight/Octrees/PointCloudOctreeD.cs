/*
 * Declares empty point-cloud edge, face and node types that bind the generic bases, using int as
 * the face's element type.
 */
namespace Insight.Octrees
{
    class PointCloudEdge : BaseVoxelEdge<PointCloudEdge, PointCloudNode>
    {
    }

    class PointCloudFace : NodeFace<PointCloudNode, PointCloudEdge, PointCloudFace, PointCloudVoxel, int, PointCloudOctree>
    {

    }


    class PointCloudNode : BaseVoxelNode<PointCloudNode, PointCloudEdge>
    {

    }
}
