/*
 * Holds a screen-space offset as integer X and Y plus a double depth Z, with the squared planar
 * length cached at construction. Equality compares only X and Y, so vectors that differ only in Z
 * are equal.
 */
namespace Insight.UserInterface
{
    class OnScreenVector
    {
        internal int X { get; set; }
        internal int Y { get; set; }
        internal double Z { get; set; }
        internal int LengthSquared { get; set; }

        /// <summary>
        /// The casts truncate toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
        /// </summary>
        internal OnScreenVector(double x, double y, double z) : this((int)x, (int)y, z) { }

        internal OnScreenVector(int x, int y, double z)
        {
            X = x;
            Y = y;
            Z = z;
            LengthSquared = X * X + Y * Y;
            // If X*X + Y*Y overflows into a negative int, the length is clamped to int.MaxValue.
            if (LengthSquared < 0) { LengthSquared = int.MaxValue; }
        }
        internal OnScreenVector(int x, int y, double z, int lengthSquared)
        {
            X = x;
            Y = y;
            Z = z;
            LengthSquared = lengthSquared;
            if (LengthSquared < 0) { LengthSquared = int.MaxValue; }
        }
        public override bool Equals(object obj)
        {
            var v = obj as OnScreenVector;
            return (v != null && X == v.X && Y == v.Y);
        }
        public override int GetHashCode()
        {
            return X * Y * LengthSquared;
        }
    }
}
