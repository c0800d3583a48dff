/*
 * Adapts a 3D point to MIConvexHull's IVertex by storing its coordinates as a three-element double
 * array, built from a Point3D, a Point3F or three separate values.
 */
using devDept.Geometry;
using MIConvexHull;

namespace Insight.Maths.ConvexHull
{
    class Vertex : IVertex
    {
        #region IVertex Members
        public double[] Position { get; set; }
        #endregion
        internal Vertex(Point3D p) : this(p.X, p.Y, p.Z) { }
        internal Vertex(Point3F p) : this(p.X, p.Y, p.Z) { }
        internal Vertex(double x, double y, double z) { Position = new double[] { x, y, z }; }
    }
}
