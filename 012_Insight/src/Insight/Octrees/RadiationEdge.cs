
namespace Insight.Octrees
{
    /// <summary>
	/// Represents a single radiation edge of an Octree.
	/// </summary>
	public class RadiationEdge : BaseVoxelEdge<RadiationEdge, RadiationNode>
    {
        internal bool IsSplit { get; set; }
        /// <summary>
        /// tmin starts above tmax, an empty range until both are updated.
        /// </summary>
        internal double tmin { get; set; } = double.MaxValue;
        internal double tmax { get; set; } = double.MinValue;
        public RadiationEdge() { }
    }

}
