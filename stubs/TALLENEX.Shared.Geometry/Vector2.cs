// Stand-in for TALLENEX.Shared.Geometry.Vector2 of the outside geometry library: called members only.
using System;

namespace TALLENEX.Shared.Geometry
{
    [Serializable]
    public struct Vector2
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Vector2(double x, double y) : this() { X = x; Y = y; }

        /// <summary>Scales to unit length; a zero vector stays zero.</summary>
        public void Normalize()
        {
            double l = Math.Sqrt(X * X + Y * Y);
            if (l > 0) { X /= l; Y /= l; }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(double s, Vector2 a) { return new Vector2(s * a.X, s * a.Y); }

        /// <summary>Dot product.</summary>
        public static double operator %(Vector2 a, Vector2 b) { return a.X * b.X + a.Y * b.Y; }

        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return X.GetHashCode() * 397 ^ Y.GetHashCode(); }
    }
}
