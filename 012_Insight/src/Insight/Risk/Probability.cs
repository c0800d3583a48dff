/*
 * Holds a probability as a double and runs every assignment to Value through Utilities.Limit with
 * bounds 0.0 and 1.0, raising change notifications for both Value and PercentValue. Every
 * constructor and arithmetic operator routes its result through that setter, so sums, differences
 * and scaled values pass the same Limit call. Arithmetic with a null operand yields null.
 * Comparisons against a double yield false when the probability is null. Two Probability objects
 * are compared by reference, while == against a double compares Value.
 */
using System;
using System.ComponentModel;
using Insight.Common;

namespace Insight.Risk
{
    [Serializable]
    public class Probability : INotifyPropertyChanged
    {
        /// <summary>
        /// Set to true only while the double constructor assigns Value, so an override of Value or
        /// NotifyChanged can tell construction apart from later edits.
        /// </summary>
        protected bool inConstructor = false;

        protected double probabilityValue = 0.0;

        /// <summary>
        /// The probability value (between 0.0 and 1.0, inclusive).
        /// </summary>
        public virtual double Value
        {
            get { return this.probabilityValue; }
            // Both names are raised because PercentValue is computed from Value and has no field
            // of its own.
            set { this.probabilityValue = Utilities.Limit(value, 0.0, 1.0); NotifyChanged("Value"); NotifyChanged("PercentValue"); }
        }

        /// <summary>
        /// The percent of the probability value (between 0% and 100%, inclusive).
        /// </summary>
        public double PercentValue
        {
            get { return this.Value * 100.0; }
            // Converts a percent to a fraction before the Value setter applies its limits, so 50
            // becomes 0.5 and 150 becomes 1.5 before Limit is called.
            set { this.Value = 0.01 * value; }
        }

        /// <summary>
        /// Checks whether or not the probability is valid (i.e., whether it is between 0.0 and 1.0, inclusive).
        /// </summary>
        public virtual bool IsValid
        {
            get { return this.Value >= 0.0 && this.Value <= 1.0; }
        }

        internal Probability()
            : this(0.0)
        {
        }

        internal Probability(Probability another)
            : this(another.Value)
        {
        }

        internal Probability(double probability)
        {
            this.inConstructor = true;
            this.Value = probability;
            this.inConstructor = false;
        }

        internal virtual void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(this.PropertyChanged, this, propertyName);
        }

        public override string ToString()
        {
            // The % specifier multiplies by 100, so a Value of 0.125 prints as "12.5 %".
            return this.Value.ToString("0.## %");
        }

        #region Operators

        public static Probability operator *(Probability p1, Probability p2)
        {
            // A null operand on either side gives null rather than an exception, and callers must
            // expect that.
            if (p1 != null && p2 != null)
                return new Probability(p1.Value * p2.Value);
            return null;
        }

        public static Probability operator +(Probability p1, Probability p2)
        {
            if (p1 != null && p2 != null)
                return new Probability(p1.Value + p2.Value);
            return null;
        }

        public static Probability operator -(Probability p1, Probability p2)
        {
            if (p1 != null && p2 != null)
                return new Probability(p1.Value - p2.Value);
            return null;
        }

        public static Probability operator *(Probability p1, double v)
        {
            if (p1 != null)
                return new Probability(p1.Value * v);
            return null;
        }

        public static Probability operator /(Probability p1, double v)
        {
            if (p1 != null)
                return new Probability(p1.Value / v);
            return null;
        }

        public static bool operator >(Probability p1, double v)
        {
            if (p1 != null)
                return p1.Value > v;
            return false;
        }

        public static bool operator <(Probability p1, double v)
        {
            if (p1 != null)
                return p1.Value < v;
            return false;
        }

        public static bool operator >=(Probability p1, double v)
        {
            if (p1 != null)
                return p1.Value >= v;
            return false;
        }

        public static bool operator <=(Probability p1, double v)
        {
            if (p1 != null)
                return p1.Value <= v;
            return false;
        }

        public static bool operator ==(Probability p1, double v)
        {
            if (p1 != null)
                return p1.Value == v;
            return false;
        }

        /// <summary>
        /// Like the other comparisons, a null probability gives false here, so both p == x and p !=
        /// x are false when p is null.
        /// </summary>
        public static bool operator !=(Probability p1, double v)
        {
            if (p1 != null)
                return p1.Value != v;
            return false;
        }

        /// <summary>
        /// Falls back to reference equality, so Equals can be false for two instances with the same
        /// Value even though == against a double compares values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
        #region INotifyPropertyChanged	

        /// <summary>
        /// The serializer skips the event's backing field, so subscribers are not serialized along
        /// with the probability.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;


        #endregion
    }
}
