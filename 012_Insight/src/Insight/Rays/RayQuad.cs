/*
 * Groups four corner rays into one cell with grid indices, a level and links to parent, child and
 * neighbouring cells; RayQuadTree fills Rays with the corners (i, j), (i, j+1), (i+1, j), (i+1,
 * j+1).
 */
namespace Insight.Rays
{
    internal class RayQuad
    {
        internal int Level { get; set; }
        Ray[] rays = new Ray[4];
        internal Ray[] Rays { get => rays; set => rays = value; }
        internal int I { get; set; }
        internal int J { get; set; }
        internal RayQuad Parent { get; set; }
        internal RayQuad[] Children { get; set; }
        internal RayQuad[] AdjacentQuads { get; set; }

        internal RayQuad() { }

        internal void Divide()
        {

        }
    }
}
