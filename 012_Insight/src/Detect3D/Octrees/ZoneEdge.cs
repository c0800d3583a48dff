using Insight.Octrees;

namespace Detect3D.Octrees
{
    ///<seealso cref="Insight.Octrees.BaseVoxelEdge"/>
    internal class ZoneEdge : BaseVoxelEdge<ZoneEdge, ZoneNode>
    {
       
    }
}
