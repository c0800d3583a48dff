// Stand-in for the Teigha engine's .NET API (Teigha.Core geometry values).
// The native engine is not available; these do their arithmetic in plain C#.
using System;

namespace Teigha.Core
{
    /// <summary>
    /// Each geometry type keeps plain doubles in managed fields and its Dispose does nothing,
    /// whereas the library's types wrap native objects that Dispose releases; transformBy and set
    /// change the object they are called on and return it, as in the library.
    /// </summary>
    public class OdGePoint2d : IDisposable
    {
        public OdGePoint2d() { }
        public OdGePoint2d(double x, double y) { this.x = x; this.y = y; }
        public double x { get; set; }
        public double y { get; set; }
        public void Dispose() { }
    }

    public class OdGeVector3d : IDisposable
    {
        public OdGeVector3d() { }
        public OdGeVector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        public static OdGeVector3d kXAxis => new OdGeVector3d(1, 0, 0);
        public static OdGeVector3d kYAxis => new OdGeVector3d(0, 1, 0);
        public static OdGeVector3d kZAxis => new OdGeVector3d(0, 0, 1);
        public double length() => Math.Sqrt(x * x + y * y + z * z);
        public double dotProduct(OdGeVector3d v) => x * v.x + y * v.y + z * v.z;
        public OdGeVector3d crossProduct(OdGeVector3d v) => new OdGeVector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        public OdGeVector3d normal() { double l = length(); return l == 0 ? new OdGeVector3d() : this * (1 / l); }
        public OdGeVector3d transformBy(OdGeMatrix3d m)
        {
            double nx = m[0, 0] * x + m[0, 1] * y + m[0, 2] * z, ny = m[1, 0] * x + m[1, 1] * y + m[1, 2] * z, nz = m[2, 0] * x + m[2, 1] * y + m[2, 2] * z;
            x = nx; y = ny; z = nz;
            return this;
        }
        public static OdGeVector3d operator +(OdGeVector3d a, OdGeVector3d b) => new OdGeVector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static OdGeVector3d operator -(OdGeVector3d a, OdGeVector3d b) => new OdGeVector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static OdGeVector3d operator -(OdGeVector3d a) => new OdGeVector3d(-a.x, -a.y, -a.z);
        public static OdGeVector3d operator *(OdGeVector3d a, double s) => new OdGeVector3d(a.x * s, a.y * s, a.z * s);
        public static OdGeVector3d operator *(double s, OdGeVector3d a) => a * s;
        public void Dispose() { }
    }

    public class OdGePoint3d : IDisposable
    {
        public OdGePoint3d() { }
        public OdGePoint3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        internal OdGePoint3d set(double xx, double yy, double zz) { x = xx; y = yy; z = zz; return this; }
        internal OdGeVector3d asVector() => new OdGeVector3d(x, y, z);
        public OdGePoint3d transformBy(OdGeMatrix3d m)
        {
            double nx = m[0, 0] * x + m[0, 1] * y + m[0, 2] * z + m[0, 3], ny = m[1, 0] * x + m[1, 1] * y + m[1, 2] * z + m[1, 3], nz = m[2, 0] * x + m[2, 1] * y + m[2, 2] * z + m[2, 3];
            x = nx; y = ny; z = nz;
            return this;
        }
        public OdGePoint3d orthoProject(OdGePlane plane)
        {
            OdGeVector3d n = plane.normal();
            return this - n * (this - plane.pointOnPlane()).dotProduct(n);
        }
        public static OdGePoint3d operator +(OdGePoint3d p, OdGeVector3d v) => new OdGePoint3d(p.x + v.x, p.y + v.y, p.z + v.z);
        public static OdGePoint3d operator -(OdGePoint3d p, OdGeVector3d v) => new OdGePoint3d(p.x - v.x, p.y - v.y, p.z - v.z);
        public static OdGeVector3d operator -(OdGePoint3d a, OdGePoint3d b) => new OdGeVector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public void Dispose() { }
    }

    public class OdGePlane : IDisposable
    {
        readonly OdGePoint3d origin;
        readonly OdGeVector3d norm;
        public OdGePlane(OdGePoint3d origin, OdGeVector3d normal) { this.origin = new OdGePoint3d(origin.x, origin.y, origin.z); norm = normal.normal(); }
        public OdGePoint3d pointOnPlane() => new OdGePoint3d(origin.x, origin.y, origin.z);
        public OdGeVector3d normal() => new OdGeVector3d(norm.x, norm.y, norm.z);
        public void Dispose() { }
    }

    public class OdGeMatrix3d : IDisposable
    {
        readonly double[,] e = new double[4, 4];
        public OdGeMatrix3d() { setToIdentity(); }
        internal double this[int row, int col] { get => e[row, col]; set => e[row, col] = value; }
        public double GetItem(int row, int col) => e[row, col];
        public OdGeMatrix3d setToIdentity()
        {
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) e[i, j] = i == j ? 1 : 0;
            return this;
        }
        public OdGeMatrix3d setToProduct(OdGeMatrix3d a, OdGeMatrix3d b)
        {
            var r = new double[4, 4];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) for (int k = 0; k < 4; k++) r[i, j] += a.e[i, k] * b.e[k, j];
            Array.Copy(r, e, 16);
            return this;
        }
        public static OdGeMatrix3d operator *(OdGeMatrix3d a, OdGeMatrix3d b) => new OdGeMatrix3d().setToProduct(a, b);
        public OdGeMatrix3d setCoordSystem(OdGePoint3d origin, OdGeVector3d xAxis, OdGeVector3d yAxis, OdGeVector3d zAxis)
        {
            setToIdentity();
            double[][] cols = { new[] { xAxis.x, xAxis.y, xAxis.z }, new[] { yAxis.x, yAxis.y, yAxis.z }, new[] { zAxis.x, zAxis.y, zAxis.z }, new[] { origin.x, origin.y, origin.z } };
            for (int j = 0; j < 4; j++) for (int i = 0; i < 3; i++) e[i, j] = cols[j][i];
            return this;
        }

        // Gauss-Jordan inverse; a singular matrix gives the identity back unchanged.
        public OdGeMatrix3d inverse()
        {
            var a = (double[,])e.Clone();
            var r = new OdGeMatrix3d();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i, c]) > Math.Abs(a[p, c])) p = i;
                if (Math.Abs(a[p, c]) < 1e-300) return new OdGeMatrix3d();
                for (int j = 0; j < 4; j++) { (a[c, j], a[p, j]) = (a[p, j], a[c, j]); (r.e[c, j], r.e[p, j]) = (r.e[p, j], r.e[c, j]); }
                double d = a[c, c];
                for (int j = 0; j < 4; j++) { a[c, j] /= d; r.e[c, j] /= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c || a[i, c] == 0) continue;
                    double f = a[i, c];
                    for (int j = 0; j < 4; j++) { a[i, j] -= f * a[c, j]; r.e[i, j] -= f * r.e[c, j]; }
                }
            }
            return r;
        }
        public void Dispose() { }
    }

    public class OdGeQuaternion : IDisposable
    {
        public OdGeQuaternion() { w = 1; }
        public OdGeQuaternion(double w, double x, double y, double z) { this.w = w; this.x = x; this.y = y; this.z = z; }
        public double w { get; set; }
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }

        // Rotates the point about the origin by this (unit) quaternion: q p q*.
        public OdGePoint3d rotate(OdGePoint3d p)
        {
            var u = new OdGeVector3d(x, y, z);
            var v = p.asVector();
            OdGeVector3d r = 2 * u.dotProduct(v) * u + (w * w - u.dotProduct(u)) * v + 2 * w * u.crossProduct(v);
            return new OdGePoint3d(r.x, r.y, r.z);
        }
        public void Dispose() { }
    }

    public class OdGeExtents3d : IDisposable
    {
        OdGePoint3d min = new OdGePoint3d(1e20, 1e20, 1e20), max = new OdGePoint3d(-1e20, -1e20, -1e20);
        public OdGeExtents3d() { }
        public OdGeExtents3d(OdGePoint3d min, OdGePoint3d max) { set(min, max); }
        public OdGePoint3d minPoint() => new OdGePoint3d(min.x, min.y, min.z);
        public OdGePoint3d maxPoint() => new OdGePoint3d(max.x, max.y, max.z);
        public bool isValidExtents() => min.x <= max.x && min.y <= max.y && min.z <= max.z;
        public OdGeExtents3d set(OdGePoint3d a, OdGePoint3d b)
        {
            min = new OdGePoint3d(a.x, a.y, a.z); max = new OdGePoint3d(b.x, b.y, b.z);
            return this;
        }
        public OdGeExtents3d addPoint(OdGePoint3d p)
        {
            min.set(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
            max.set(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            return this;
        }
        public void Dispose() { }
    }

    public class OdGeBoundBlock3d : IDisposable
    {
        /// <summary>
        /// Only an axis-aligned box is kept: set sorts the two corners into min and max, and there
        /// is no parallelepiped form, which the library's bound block also supports.
        /// </summary>
        OdGePoint3d min = new OdGePoint3d(), max = new OdGePoint3d();
        public OdGeBoundBlock3d() { }
        public OdGeBoundBlock3d(OdGePoint3d min, OdGePoint3d max) { set(min, max); }
        public OdGePoint3d minPoint() => new OdGePoint3d(min.x, min.y, min.z);
        public OdGePoint3d maxPoint() => new OdGePoint3d(max.x, max.y, max.z);
        public OdGeBoundBlock3d set(OdGePoint3d a, OdGePoint3d b)
        {
            min = new OdGePoint3d(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
            max = new OdGePoint3d(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
            return this;
        }
        public void Dispose() { }
    }

    public class OdGeLineSeg3d : IDisposable
    {
        /// <summary>
        /// No constructor or setter is offered, so every segment runs from the origin to (1, 0, 0);
        /// the library's segment can be built between any two points.
        /// </summary>
        OdGePoint3d start = new OdGePoint3d(), end = new OdGePoint3d(1, 0, 0);
        public OdGePoint3d startPoint() => new OdGePoint3d(start.x, start.y, start.z);
        public OdGePoint3d endPoint() => new OdGePoint3d(end.x, end.y, end.z);
        public void Dispose() { }
    }

    // A circular arc: centre, radius, normal, reference vector and start/end angles from it.
    public class OdGeCircArc3d : IDisposable
    {
        /// <summary>
        /// These fields are fixed as well: every arc here is the full unit circle about the origin
        /// in the XY plane, because nothing can set them, while the library's arc can be given any
        /// centre, radius and angles.
        /// </summary>
        OdGePoint3d c = new OdGePoint3d();
        OdGeVector3d n = OdGeVector3d.kZAxis, refVec = OdGeVector3d.kXAxis;
        double r = 1, startAng, endAng = 2 * Math.PI;
        public OdGePoint3d center() => new OdGePoint3d(c.x, c.y, c.z);
        public double radius() => r;
        public OdGeVector3d normal() => new OdGeVector3d(n.x, n.y, n.z);
        public OdGePoint3d startPoint() => PointAt(startAng);
        public OdGePoint3d endPoint() => PointAt(endAng);
        OdGePoint3d PointAt(double a) => c + refVec.normal() * (r * Math.Cos(a)) + n.crossProduct(refVec).normal() * (r * Math.Sin(a));
        public void Dispose() { }
    }
}
