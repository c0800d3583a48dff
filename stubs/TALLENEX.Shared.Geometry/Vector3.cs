// Stand-in for TALLENEX.Shared.Geometry.Vector3 of the outside geometry library: only the members
// the solid modeller and the clash engine call.
using System;

namespace TALLENEX.Shared.Geometry
{
    [Serializable]
    public struct Vector3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 One = new Vector3(1, 1, 1);
        public static readonly Vector3 XAxis = new Vector3(1, 0, 0);
        public static readonly Vector3 YAxis = new Vector3(0, 1, 0);
        public static readonly Vector3 ZAxis = new Vector3(0, 0, 1);

        public Vector3(double x, double y, double z) : this() { X = x; Y = y; Z = z; }
        public Vector3(Vector3 v) : this(v.X, v.Y, v.Z) { }
        public Vector3(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

        public double this[int i]
        {
            get { return i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException(); }
            set
            {
                if (i == 0) X = value;
                else if (i == 1) Y = value;
                else if (i == 2) Z = value;
                else throw new IndexOutOfRangeException();
            }
        }

        public double LengthSquared() { return X * X + Y * Y + Z * Z; }
        public double Length() { return Math.Sqrt(LengthSquared()); }

        /// <summary>Scales to unit length; a zero vector stays zero.</summary>
        public void Normalize()
        {
            double l = Length();
            if (l > 0) { X /= l; Y /= l; Z /= l; }
        }

        public Vector3 GetNormalizedCopy()
        {
            Vector3 v = this;
            v.Normalize();
            return v;
        }

        /// <summary>The shortest rotation that turns this direction onto the target direction.</summary>
        public Quaternion GetRotationTo(Vector3 target)
        {
            Vector3 a = GetNormalizedCopy(), b = target.GetNormalizedCopy();
            double dot = a % b;
            if (dot < -1 + 1e-12)
            {
                Vector3 axis = XAxis * a;
                if (axis.LengthSquared() < 1e-12) axis = YAxis * a;
                return Quaternion.FromAxisAngle(axis, Math.PI);
            }
            Vector3 c = a * b;
            return new Quaternion(1 + dot, c.X, c.Y, c.Z).Normalized();
        }

        /// <summary>Signed angle in degrees, (-180, 180], from this vector to the other about the normal.</summary>
        public double AngleWithVector(Vector3 other, Vector3 normal)
        {
            return Math.Atan2((this * other) % normal.GetNormalizedCopy(), this % other) * 180.0 / Math.PI;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        public static Vector3 operator *(double s, Vector3 a) { return new Vector3(s * a.X, s * a.Y, s * a.Z); }
        public static Vector3 operator /(Vector3 a, double s) { return new Vector3(a.X / s, a.Y / s, a.Z / s); }

        /// <summary>Cross product.</summary>
        public static Vector3 operator *(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>Dot product.</summary>
        public static double operator %(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }

        public override int GetHashCode()
        {
            // +0.0 and -0.0 are equal, so both must hash alike.
            return ((X == 0 ? 0.0 : X).GetHashCode() * 397 ^ (Y == 0 ? 0.0 : Y).GetHashCode()) * 397 ^ (Z == 0 ? 0.0 : Z).GetHashCode();
        }

        public override string ToString() { return string.Format("({0}, {1}, {2})", X, Y, Z); }
    }
}
