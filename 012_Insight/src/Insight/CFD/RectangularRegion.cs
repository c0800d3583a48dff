using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Insight.CFD
{
    /// <summary>
    /// A flat rectangle in the XY plane, width along X and length along Y, from the origin corner:
    /// four vertices and two triangles.
    /// </summary>
    internal class RectangularRegion
    {
        internal Point3D[] Vertices { get; }
        internal IndexTriangle[] Triangles { get; } = { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) };

        internal RectangularRegion(double width, double length)
        {
            Vertices = new[] { new Point3D(0, 0, 0), new Point3D(width, 0, 0), new Point3D(width, length, 0), new Point3D(0, length, 0) };
        }

        internal void Translate(double dx, double dy, double dz)
        {
            foreach (var v in Vertices) { v.X += dx; v.Y += dy; v.Z += dz; }
        }
    }
}
