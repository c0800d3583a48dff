/*
 * Isosurface octree settings, adding nothing to OctreeSettings.
 */
namespace Insight.Octrees
{
    internal class IsosurfaceOctreeSettings : OctreeSettings
    {
    }
}
