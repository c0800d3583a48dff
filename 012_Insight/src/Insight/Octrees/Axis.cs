namespace Insight.Octrees
{
    /// <summary>
    /// The octree's axes, numbered as the direction indices of stencils and edges (0 is X).
    /// </summary>
    enum Axis { X, Y, Z }
}
