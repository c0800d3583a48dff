using Insight.Octrees;

namespace Detect3D.Octrees
{
    ///<seealso cref="Insight.Octrees.BaseVoxelNode"/>
    internal class ZoneNode : BaseVoxelNode<ZoneNode, ZoneEdge>
    {
       
    }
}
