/*
 * Specialises the generic node face for zone octrees and adds no members.
 */
using Insight.Octrees;

namespace Detect3D.Octrees
{
    internal class ZoneFace : NodeFace<ZoneNode, ZoneEdge, ZoneFace, ZoneVoxel, int, ZoneOctree>
    {
        
    }
}
