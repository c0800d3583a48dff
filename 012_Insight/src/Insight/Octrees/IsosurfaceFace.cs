/*
 * Face type that binds the shared face logic to the isosurface node, edge and voxel types.
 */
namespace Insight.Octrees
{
    internal class IsosurfaceFace : NodeFace<IsosurfaceNode, IsosurfaceEdge, IsosurfaceFace, IsosurfaceVoxel, object, IsosurfaceOctree>
    {
    }
}
