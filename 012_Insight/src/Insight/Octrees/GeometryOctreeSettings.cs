/*
 * Extends the octree settings with triangle and voxel count limits and a minimum edge length.
 */
namespace Insight.Octrees
{
    internal class GeometryOctreeSettings : OctreeSettings
    {

        internal int MaxTriangles { get; set; }
        internal int AdjustedMaxTriangles { get; set; }

        internal int MaxVoxels { get; set; }
        internal double MinEdgeLength { get;  set; }
    }
}
