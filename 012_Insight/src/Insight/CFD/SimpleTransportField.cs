/*
 * Holds one float value for a node together with OldValue, OldOldValue and Residual. Like
 * SimpleField, its operators act only on Value and return a float or a double matching the other
 * operand, so none of the other members take part in arithmetic. Reset clears the value and both
 * old values but leaves Residual as it was.
 */
namespace Insight.CFD
{
    /// <summary>
    /// The Transport Equation object. Represents the three flow properties belonging to a single node. Kept as a struct for faster passing.
    /// </summary>
    internal struct SimpleTransportField
    {
        internal float Value { get; set; }

        internal float OldValue { get; set; }

        internal float OldOldValue { get; set; }

        internal float Residual { get; set; }

        public override string ToString()
        {
            return Value.ToString();
        }

        internal void Reset()
        {
            // Residual is not cleared here and keeps its last value.
            Value = 0;
            OldValue = 0;
            OldOldValue = 0;
        }

        public static float operator +(SimpleTransportField f1, SimpleTransportField f2)
        { return f1.Value + f2.Value; }

        public static float operator *(SimpleTransportField f1, SimpleTransportField f2)
        { return f1.Value * f2.Value; }

        public static float operator *(float f1, SimpleTransportField f2)
        { return f1 * f2.Value; }

        /// <summary>
        /// Multiplication is defined with the float on either side, so field * 0.5f and 0.5f *
        /// field give the same result.
        /// </summary>
        public static float operator *(SimpleTransportField f1, float f2)
        { return f1.Value * f2; }

        public static double operator *(double f1, SimpleTransportField f2)
        { return f1 * f2.Value; }

        public static float operator /(float f1, SimpleTransportField f2)
        { return f1 / f2.Value; }

        public static double operator /(double f1, SimpleTransportField f2)
        { return f1 / f2.Value; }

        public static float operator /(SimpleTransportField f1, float f2)
        { return f1.Value / f2; }

        public static double operator /(SimpleTransportField f1, double f2)
        { return f1.Value / f2; }

        /// <summary>
        /// Only less-than and greater-than against a double are defined; comparing with a float
        /// converts the float to double.
        /// </summary>
        public static bool operator <(SimpleTransportField f1, double f2)
        { return f1.Value < f2; }

        public static bool operator >(SimpleTransportField f1, double f2)
        { return f1.Value > f2; }
    }
}
