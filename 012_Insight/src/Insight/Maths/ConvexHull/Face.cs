/*
 * Gives the MIConvexHull library a concrete face type tied to Vertex, with no members of its own.
 */
using MIConvexHull;

namespace Insight.Maths.ConvexHull
{
    class Face : ConvexFace<Vertex, Face>
    {
        public Face() { }
    }
}
