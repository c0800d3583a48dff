/*
 * Holds a float value with three extra components, dX, dY and dZ, for one point. Reset zeroes all
 * four. The arithmetic and comparison operators use only Value and return plain numbers rather
 * than new fields, so dX, dY and dZ never take part in them.
 */
namespace Insight.CFD
{
    internal struct SimpleField
    {
        internal float Value { get; set; }

        internal float dX { get; set; }

        internal float dY { get; set; }

        internal float dZ { get; set; }

        public override string ToString()
        {
            return Value.ToString();
        }

        internal void Reset()
        {
            Value = 0;
            dX = 0;
            dY = 0;
            dZ = 0;
        }

        /// <summary>
        /// Adding two fields returns the sum of their values as a float, not a combined
        /// SimpleField.
        /// </summary>
        public static float operator +(SimpleField f1, SimpleField f2)
        { return f1.Value + f2.Value; }

        public static float operator *(SimpleField f1, SimpleField f2)
        { return f1.Value * f2.Value; }

        public static float operator *(float f1, SimpleField f2)
        { return f1 * f2.Value; }

        /// <summary>
        /// Operators that take a double return a double, so mixed expressions keep double
        /// precision.
        /// </summary>
        public static double operator *(double f1, SimpleField f2)
        { return f1 * f2.Value; }

        public static float operator /(float f1, SimpleField f2)
        { return f1 / f2.Value; }

        public static double operator /(double f1, SimpleField f2)
        { return f1 / f2.Value; }

        public static float operator /(SimpleField f1, float f2)
        { return f1.Value / f2; }

        public static double operator /(SimpleField f1, double f2)
        { return f1.Value / f2; }

        /// <summary>
        /// Only less-than and greater-than against a double are defined.
        /// </summary>
        public static bool operator <(SimpleField f1, double f2)
        { return f1.Value < f2; }

        public static bool operator >(SimpleField f1, double f2)
        { return f1.Value > f2; }
    }
}
