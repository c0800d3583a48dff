/*
 * Single-precision 3D vector built on Point3F, so it inherits the coordinates, indexer and
 * distance methods and can be passed wherever a Point3F is expected. It adds length and
 * normalization, sign changes, alignment tests, dominant-component queries, a unit orthogonal,
 * validity checks, arithmetic, dot and cross products, and averaging. Methods such as
 * MakeUnitLength, Reverse, MakePositive and Reset change the instance, while the operators and
 * static helpers return new vectors.
 */
using devDept.Geometry;
using Insight.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.Maths
{
    [Serializable]
    public class Vector3F : Point3F
    {
        internal float Min { get { float min = X; if (Y < min) min = Y; if (Z < min) min = Z; return min; } }
        internal float Max { get { float max = X; if (Y > max) max = Y; if (Z > max) max = Z; return max; } }
        /// <summary>
        /// A static array of mutable vectors, so changing an element changes it for every user.
        /// </summary>
        internal static Vector3F[] UnitVectors = new Vector3F[] { new Vector3F(1, 0, 0), new Vector3F(0, 1, 0), new Vector3F(0, 0, 1) };
        internal Vector3F() { }
        internal Vector3F(Vector3F another) : this(another.X, another.Y, another.Z) { }
        internal Vector3F(Vector3F another, float factor) : this(factor * another.X, factor * another.Y, factor * another.Z) { }
        internal Vector3F(Point3F p) : this(p.X, p.Y, p.Z) { }
        internal Vector3F(Vector3D v) : this(v.X, v.Y, v.Z) { }
        internal Vector3F(double x, double y, double z) : this((float)x, (float)y, (float)z) { }
        /// <summary>
        /// Reads the first three elements, so a shorter array throws IndexOutOfRangeException.
        /// </summary>
        internal Vector3F(double[] array) : this((float)array[0], (float)array[1], (float)array[2]) { }
        internal Vector3F(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        /// <summary>
        /// Squares in double after widening, so large float components don't overflow. For example,
        /// (3,4,0) gives 5.
        /// </summary>
        internal double Length()
        {
            double x = this.X, y = this.Y, z = this.Z;
            return Math.Sqrt(x * x + y * y + z * z);
        }
        internal double LengthSquared()
        {
            double x = this.X, y = this.Y, z = this.Z;
            return (x * x + y * y + z * z);
        }
        /// <summary>
        /// A zero vector is left unchanged rather than divided by zero, so the result is not always
        /// unit length. For example, (0,3,4) becomes (0,0.6,0.8).
        /// </summary>
        internal void MakeUnitLength()
        {
            double length = Length();
            var x = this.X; var y = this.Y; var z = this.Z;
            if (length > 0.0)
            {
                X = (float)(x / length);
                Y = (float)(y / length);
                Z = (float)(z / length);
            }
        }
        internal void Reverse()
        {
            this.X = -X;
            this.Y = -Y;
            this.Z = -Z;
        }
        internal void MakePositive()
        {
            if (this.X < 0) this.X = -this.X;
            if (this.Y < 0) this.Y = -this.Y;
            if (this.Z < 0) this.Z = -this.Z;
        }
        internal Vector3F Abs() { return new Vector3F(this.X < 0 ? -X : X, this.Y < 0 ? -Y : Y, this.Z < 0 ? -Z : Z); }
        internal void Reset()
        {
            this.X = 0; this.Y = 0; this.Z = 0;
        }
        internal void SetValues(float vx, float vy, float vz)
        {
            this.X = vx;
            this.Y = vy;
            this.Z = vz;
        }
        /// <summary>
        /// True only when exactly two components are within tol of zero, meaning the vector lies
        /// along one axis. A zero vector has three such components and returns false; (0,0,2) gives
        /// true and (0,1,1) gives false.
        /// </summary>
        internal bool IsAxisAligned(float tol = 0)
        {
            int n = 0;
            if (Math.Abs(X) <= tol) n++;
            if (Math.Abs(Y) <= tol) n++;
            if (Math.Abs(Z) <= tol) n++;
            return n == 2;
        }
        /// <summary>
        /// True when at least one component is within tol of zero, meaning the vector lies in a
        /// coordinate plane. A zero vector also returns true.
        /// </summary>
        internal bool IsPlaneAligned(float tol = 0)
        {
            int n = 0;
            if (Math.Abs(X) <= tol) n++;
            if (Math.Abs(Y) <= tol) n++;
            if (Math.Abs(Z) <= tol) n++;
            return n >= 1;
        }
        /// <summary>
        /// Returns the signed component of largest magnitude, and ties keep the earlier component.
        /// For example, (1,-5,3) gives -5.
        /// </summary>
        internal float MaxCoordinate()
        {
            float x = X;
            if (Math.Abs(Y) > Math.Abs(x)) x = Y;
            if (Math.Abs(Z) > Math.Abs(x)) x = Z;
            return x;
        }
        /// <summary>
        /// Returns the index of that same component, matching the indexer, so (1,-5,3) gives 1.
        /// </summary>
        internal int MaxCoordinateDirection()
        {
            int dir = 0;
            if (Math.Abs(Y) > Math.Abs(X)) dir = 1;
            if (Math.Abs(Z) > Math.Abs(this[dir])) dir = 2;
            return dir;
        }
        /// <summary>
        /// Takes the first nonzero component, sets the other two result components to 1 and solves
        /// for the remaining one so that the dot product is zero, then normalizes. For example,
        /// (0,2,0) gives (1,0,1) and then about (0.707,0,0.707). A zero vector leaves a NaN in Z,
        /// which IsValid detects.
        /// </summary>
        internal Vector3F GetUnitOrthogonal()
        {
            var orthogonal = new Vector3F();
            if (X != 0)
            {
                orthogonal.Y = 1; orthogonal.Z = 1; orthogonal.X = -(Y + Z) / X;
            }
            else
            {
                if (Y != 0)
                {
                    orthogonal.X = 1; orthogonal.Z = 1; orthogonal.Y = -(X + Z) / Y;
                }
                else
                {
                    orthogonal.X = 1; orthogonal.Y = 1; orthogonal.Z = -(X + Y) / Z;
                }
            }
            orthogonal.MakeUnitLength();
            return orthogonal;
        }
        /// <summary>
        /// False if any component is NaN or infinite, as after a float division by zero.
        /// </summary>
        public bool IsValid()
        {
            return !float.IsInfinity(X) && !float.IsNaN(X) && !float.IsInfinity(Y) && !float.IsNaN(Y) && !float.IsInfinity(Z) && !float.IsNaN(Z);
        }
        internal static Vector3F Subtract(Point3F p0, Point3F p1) { return new Vector3F(p0.X - p1.X, p0.Y - p1.Y, p0.Z - p1.Z); }
        internal static Vector3F Abs(Vector3F v) { return new Vector3F(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z)); }
        internal static Vector3F Subtract(Point3D p0, Point3D p1) { return new Vector3F(p0.X - p1.X, p0.Y - p1.Y, p0.Z - p1.Z); }

        #region operators
        public static Vector3F operator *(float m, Vector3F v) { return new Vector3F(m * v.X, m * v.Y, m * v.Z); }
        public static Vector3F operator *(Vector3F v, float m) { return new Vector3F(m * v.X, m * v.Y, m * v.Z); }
        /// <summary>
        /// Float division by zero gives infinities or NaN rather than an exception.
        /// </summary>
        public static Vector3F operator /(Vector3F v, float m) { return new Vector3F(v.X / m, v.Y / m, v.Z / m); }
        public static Vector3F operator +(Vector3F v0, Vector3F v1) { return new Vector3F(v0.X + v1.X, v0.Y + v1.Y, v0.Z + v1.Z); }
        public static Vector3F operator -(Vector3F v0, Vector3F v1) { return new Vector3F(v0.X - v1.X, v0.Y - v1.Y, v0.Z - v1.Z); }
        public static Vector3F operator -(Vector3F v) { return new Vector3F(-v.X, -v.Y, -v.Z); }

        internal static float Dot(Vector3F a, Point3F b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        internal static float Dot(Vector3F a, Vector3F b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        internal static double Dot(Vector3F a, Vector3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        /// <summary>
        /// Cross((1,0,0),(0,1,0)) gives (0,0,1).
        /// </summary>
        internal static Vector3F Cross(Vector3F a, Vector3F b)
        {
            return new Vector3F(
                a.Y * b.Z - a.Z * b.Y,
                a.Z * b.X - a.X * b.Z,
                a.X * b.Y - a.Y * b.X
                );
        }
        /// <summary>
        /// Null entries are dropped first. If none remain, Average throws
        /// InvalidOperationException. The filtered sequence is enumerated once per component.
        /// </summary>
        internal static Vector3F Average(IEnumerable<Vector3F> v)
        {
            v = v.Where(i => i != null);
            return new Vector3F(v.Select(i => i.X).Average(), v.Select(i => i.Y).Average(), v.Select(i => i.Z).Average());

        }
        public static explicit operator Vector3F(Vector3D p) { return new Vector3F((float)p.X, (float)p.Y, (float)p.Z); }
        public static explicit operator Vector3D(Vector3F p) { return new Vector3D(p.X, p.Y, p.Z); }
        /// <summary>
        /// Exact component equality with no tolerance.
        /// </summary>
        internal static bool Vector3FComparer(Vector3F v0, Vector3F v1) { return v0.X == v1.X && v0.Y == v1.Y && v0.Z == v1.Z; }
        #endregion
        public override string ToString()
        {
            return X.ToString() + ", " + Y.ToString() + ", " + Z.ToString();
        }
    }

}
