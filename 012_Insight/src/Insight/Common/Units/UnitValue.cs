/*
 * Keeps a quantity in the standard unit of TUnit and shows it converted to a chosen display unit
 * at a chosen number of decimals. Value is the stored number; DisplayValue converts it through the
 * subclass's FromStandard and ToStandard. Unit and Value raise PropertyChanged for themselves and
 * for DisplayValue, so a view bound to DisplayValue refreshes when either changes. Comparisons and
 * Valid work on the standard value, never on the displayed one.
 */
using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a quantity as a double in the standard unit of TUnit, as Pressure does; DisplayValue
    /// is the value converted to Unit and rounded to DisplayAccuracy. Subclasses name the
    /// conversions of their unit enum in Units.
    /// </summary>
    [Serializable]
    public abstract class UnitValue<TUnit> : System.ComponentModel.INotifyPropertyChanged
    {
        TUnit unit;
        double backingValue;

        /// <summary>
        /// Set by the constructor. The getter never returns this field directly: it passes it to
        /// Utilities.GetCleanAccuracy together with the value in Unit and a limit of 6, so the
        /// accuracy read back can differ from the one set.
        /// </summary>
        int displayAccuracy = 2;
        public int DisplayAccuracy
        {
            get { return Utilities.GetCleanAccuracy(FromStandard(this.Value, this.Unit), displayAccuracy, 6); }
            set { this.displayAccuracy = value; }
        }

        public TUnit Unit
        {
            get { return unit; }
            set
            {
                // Value stays; only the shown number follows the new unit.
                this.unit = value;
                // Only Unit and DisplayValue are raised here, because Value itself does not
                // change.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Unit");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double Value
        {
            get { return backingValue; }
            set
            {
                backingValue = value;
                // DisplayValue is raised too, since it is derived from Value.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double DisplayValue
        {
            // Rounding happens only here on reading. The setter converts back without rounding, so
            // Value keeps the full precision of the number entered.
            get { return Math.Round(FromStandard(this.Value, this.Unit), this.DisplayAccuracy); }
            set { Value = ToStandard(value, this.Unit); }
        }

        protected UnitValue(double s, TUnit unit, int displayAccuracy)
        {
            this.Value = s;
            // Assigns the field, not the property, so no change events are raised while the object
            // is built.
            this.unit = unit;
            this.DisplayAccuracy = displayAccuracy;
        }

        protected abstract double ToStandard(double value, TUnit from);
        protected abstract double FromStandard(double value, TUnit to);
        protected abstract string UnitName(TUnit unit);

        /// <summary>
        /// These compare the standard values, so two quantities shown in different units still
        /// compare correctly. A null operand throws a NullReferenceException.
        /// </summary>
        public static bool operator <(UnitValue<TUnit> v1, UnitValue<TUnit> v2) { return (v1.Value < v2.Value); }
        public static bool operator >(UnitValue<TUnit> v1, UnitValue<TUnit> v2) { return (v1.Value > v2.Value); }
        public static bool operator <=(UnitValue<TUnit> v1, UnitValue<TUnit> v2) { return (v1.Value <= v2.Value); }
        public static bool operator >=(UnitValue<TUnit> v1, UnitValue<TUnit> v2) { return (v1.Value >= v2.Value); }

        /// <summary>
        /// The double is taken in the standard unit, not in the displayed unit.
        /// </summary>
        public static bool operator <(UnitValue<TUnit> v1, double v2) { return (v1.Value < v2); }
        public static bool operator >(UnitValue<TUnit> v1, double v2) { return (v1.Value > v2); }
        public static bool operator <=(UnitValue<TUnit> v1, double v2) { return (v1.Value <= v2); }
        public static bool operator >=(UnitValue<TUnit> v1, double v2) { return (v1.Value >= v2); }

        /// <summary>
        /// Handlers are not written with the object, so they are not carried through serialization
        /// or cloning.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        internal bool Valid()
        {
            // Only NaN counts as invalid; infinities pass.
            return !double.IsNaN(this.Value);
        }

        internal string ToStringWithoutBrackets()
        {
            // Same text as ToString, but without the brackets around the unit name.
            return Utilities.StringFormat(this.DisplayValue, this.DisplayAccuracy, false) + " " + UnitName(Unit);
        }
        public override string ToString()
        {
            return Utilities.StringFormat(this.DisplayValue, this.DisplayAccuracy, false) + " [ " + UnitName(Unit) + " ]";
        }
    }
}
