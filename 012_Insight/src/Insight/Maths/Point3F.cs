/*
 * Mutable single-precision 3D point with indexed access, affine transformation, distance and
 * closeness tests, arithmetic operators, and explicit conversions to and from the double-precision
 * Point3D. Coordinates are stored as floats, so converting from Point3D loses precision.
 */
using devDept.Geometry;
using Insight.Common;
using System;

namespace Insight.Maths
{
    [Serializable]
    public class Point3F
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        /// <summary>
        /// Any index other than 0 or 1 reads or writes Z, so 2, 5 and -1 all address Z without
        /// error.
        /// </summary>
        public float this[int n]
        {
            get
            {
                return n == 0 ? X : n == 1 ? Y : Z;
            }
            set
            {
                if (n == 0) X = value;
                else if (n == 1) Y = value;
                else Z = value;
            }
        }
        /// <summary>
        /// Static and mutable, so any change to its coordinates is seen by every user of Origin.
        /// </summary>
        internal static Point3F Origin = new Point3F();
        internal Point3F() { }
        internal Point3F(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        internal Point3F(Point3F point)
        {
            this.X = point.X;
            this.Y = point.Y;
            this.Z = point.Z;
        }
        /// <summary>
        /// Applies the first three rows of the matrix as an affine map, treating the point as (X,
        /// Y, Z, 1), with no perspective divide. The old coordinates stay in locals until all three
        /// results are computed. Example: the identity matrix with 5 at [0,3] moves (1,2,3) to
        /// (6,2,3).
        /// </summary>
        internal void Transform(Transformation xform)
        {
            var x = xform.Matrix[0, 0] * this.X + xform.Matrix[0, 1] * this.Y + xform.Matrix[0, 2] * this.Z + xform.Matrix[0, 3];
            var y = xform.Matrix[1, 0] * this.X + xform.Matrix[1, 1] * this.Y + xform.Matrix[1, 2] * this.Z + xform.Matrix[1, 3];
            var z = xform.Matrix[2, 0] * this.X + xform.Matrix[2, 1] * this.Y + xform.Matrix[2, 2] * this.Z + xform.Matrix[2, 3];
            this.X = (float)x;
            this.Y = (float)y;
            this.Z = (float)z;
        }
        internal float SquaredDistanceTo(Point3F p) { return SquaredDistanceTo(p.X, p.Y, p.Z); }
        internal float SquaredDistanceTo(float x, float y, float z) { return Utilities.Squared(this.X - x) + Utilities.Squared(this.Y - y) + Utilities.Squared(this.Z - z); }
        /// <summary>
        /// With double arguments, the differences are computed in double, so no float rounding
        /// happens in the subtraction.
        /// </summary>
        internal double SquaredDistanceTo(double x, double y, double z) { return Utilities.Squared(this.X - x) + Utilities.Squared(this.Y - y) + Utilities.Squared(this.Z - z); }
        internal float DistanceTo(Point3F p) { return DistanceTo(p.X, p.Y, p.Z); }
        internal float DistanceTo(float x, float y, float z) { return (float)Math.Sqrt(this.SquaredDistanceTo(x, y, z)); }
        internal double DistanceTo(double x, double y, double z) { return Math.Sqrt(this.SquaredDistanceTo(x, y, z)); }
        /// <summary>
        /// Compares squared distance with eps squared to avoid a square root. With the default eps
        /// of 0.001, points 0.0009 apart are close, but points exactly 0.001 apart are not.
        /// </summary>
        internal bool IsCloseTo(Point3F otherPoint, float eps = 0.001f) { return this.SquaredDistanceTo(otherPoint) < eps * eps; }
        internal bool IsCloseTo(double x, double y, double z, double eps = 0.001) { return this.SquaredDistanceTo(x, y, z) < eps * eps; }
        /// <summary>
        /// Exact float equality with no tolerance. A null argument throws NullReferenceException.
        /// </summary>
        internal static bool Equals(Point3F p, Point3F p1)
        {
            return p.X == p1.X && p.Y == p1.Y && p.Z == p1.Z;
        }
        public static Point3F operator +(Point3F p, Vector3F v) { return new Point3F(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Point3F operator *(float m, Point3F p) { return new Point3F(m * p.X, m * p.Y, m * p.Z); }
        /// <summary>
        /// The factor is narrowed to float before scaling.
        /// </summary>
        public static Point3F operator *(double m, Point3F p) { return (float)m * p; }
        public static Point3F operator /(Point3F p, float m) { return new Point3F(p.X / m, p.Y / m, p.Z / m); }
        public static Point3F operator +(Point3F p1, Point3F p2) { return new Point3F(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z); }
        public static Point3F operator -(Point3F p1, Point3F p2) { return new Point3F(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z); }
        /// <summary>
        /// Averages each coordinate: (0,0,0) and (2,4,6) give (1,2,3).
        /// </summary>
        internal static Point3F MidPoint(Point3F p0, Point3F p1) { return new Point3F(0.5f * (p0.X + p1.X), 0.5f * (p0.Y + p1.Y), 0.5f * (p0.Z + p1.Z)); }
        public static explicit operator Point3F(Point3D p) { return new Point3F((float)p.X, (float)p.Y, (float)p.Z); }
        public static explicit operator Point3D(Point3F p) { return new Point3D(p.X, p.Y, p.Z); }
        public override string ToString()
        {
            return X.ToString() + ", " + Y.ToString() + ", " + Z.ToString();
        }
    }
}
