/*
 * Wraps a yearly frequency that raises PropertyChanged on each change and prints in scientific
 * notation with a "[ 1/yr ]" suffix. Its multiplication operators combine it with another
 * Frequency, a Probability or a ConsequenceWeighting, and return null whenever either operand is
 * null.
 */
using Insight.Common;
using System.ComponentModel;

namespace Insight.Risk
{
    [System.Serializable]
    public class Frequency : INotifyPropertyChanged
    {
        internal Frequency() : this( 0 )
        {
        }

        /// <summary>
        /// Copies only the number; a null argument throws NullReferenceException when another.Value
        /// is read.
        /// </summary>
        internal Frequency(Frequency another) : this(another.Value)
        {
        } 

        private double frequencyValue = 0;

        public double Value
        {
            get { return frequencyValue; }
            set
            {
                // Every write, including those from the constructors, passes through
                // Utilities.Limit with bounds 0 and double.MaxValue before it is stored.
                frequencyValue = Utilities.Limit(value, 0, double.MaxValue);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
            }
        }

        internal Frequency(double frequency)
        {
            Value = frequency;
        }

        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // Zero is handled separately so it does not print in exponent form; 0.000123 prints as
            // "1.23E-04 [ 1/yr ]".
            return ((Value == 0 ? "0" : Value.ToString("0.00#E00")) + " [ 1/yr ]");
        }

		public static Frequency operator *(Frequency f1, Frequency f2)
		{
			if (f1 != null && f2 != null)
				return new Frequency(f1.Value * f2.Value);
			return null;
		}

		public static Frequency operator *(Frequency f, Probability p)
		{
		    // ReferenceEquals checks p for null without going through any equality operator
		    // Probability may declare.
		    if (f != null && !ReferenceEquals(p, null))
		        return new Frequency(f.Value * p.Value);
		    return null;
		}

		public static Risk operator *(Frequency f, ConsequenceWeighting w)
		{
			if (f != null && w != null)
				return new Risk(f, w);
			return null;
		}
	}
}
