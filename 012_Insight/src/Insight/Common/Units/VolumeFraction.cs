/*
 * Holds a volume fraction as a float Value in the standard unit, with a display unit that defaults
 * to percentVolume. Value can be set with no event. DisplayValue converts on read and, on write,
 * converts back into Value and raises changes for "DisplayValue" and "Value". Changing Unit keeps
 * Value and raises changes only when the unit is new. The operators compare or scale Value against
 * plain numbers and return plain numbers, not VolumeFraction objects.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public class VolumeFraction : System.ComponentModel.INotifyPropertyChanged
    {
        private float valueF;
        /// <summary>
        /// Raises no change events. Code that needs bindings updated should set DisplayValue
        /// instead.
        /// </summary>
        public float Value
        {
            get
            {
                return valueF;
            }

            set
            {
                valueF = value;
            }
        }

        int displayAccuracy = 2;
        public int DisplayAccuracy
        {
            get
            {
                // The limit of 6 and the converted value both go into Utilities.GetCleanAccuracy,
                // so reads can differ from the stored number.
                return Utilities.GetCleanAccuracy(Units.ConvertFromStandard(this.Value, this.Unit), displayAccuracy, 6);
            }
            set
            {
                displayAccuracy = value;
            }
        }

        /// <summary>
        /// Not serialized. It is overwritten on every get and set and only holds the last number
        /// converted.
        /// </summary>
        [NonSerialized]
        private float displayValue;
        public float DisplayValue
        {
            get
            {
                // Converted again from Value on every read, so it always follows the current Value
                // and Unit.
                this.displayValue = Units.ConvertFromStandard(this.Value, this.Unit);
                return this.displayValue;
            }

            set
            {
                // Compares against the display value freshly converted from the current Value.
                if (this.DisplayValue == value)
                    return;

                this.displayValue = value;
                // The input is treated as a number in the current unit and converted back to the
                // standard unit.
                this.Value = Units.ConvertToStandard(value, Unit);

                // DisplayValue is raised before Value. Both are raised even though Value's own
                // setter raises nothing.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
            }
        }

        VolumeFractionUnit unit;
        public VolumeFractionUnit Unit
        {
            get
            {
                return unit;
            }
            set
            {
                // Same unit: returns early with no events.
                if (unit == value)
                    return;
                // Value stays; only the shown number follows the new unit.
                unit = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Unit");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double DisplayValueExact
        {
            get { return Units.ConvertFromStandard(this.Value, Unit); }
        }

        internal VolumeFraction()
            : this(0)
        { }
        /// <summary>
        /// Uses percentVolume, not a project setting as the other unit types do.
        /// </summary>
        internal VolumeFraction(float value)
            : this(value, VolumeFractionUnit.percentVolume)
        { }
        internal VolumeFraction(VolumeFraction another)
            : this(another.Value, another.Unit)
        { }
        internal VolumeFraction(float value, VolumeFractionUnit unit)
        {
            this.Value = value;
            // Field assignment, so no events while the object is built.
            this.unit = unit;
        }

        public override string ToString()
        {
            // Exact converted value with the true flag, plus the label from
            // Units.VolumeFractionUnitTypes.
            return Utilities.StringFormat(this.DisplayValueExact, this.DisplayAccuracy, true) + " [ " + Units.VolumeFractionUnitTypes[Unit] + " ]";
        }

        internal string ToNeatString()
        {
            return Utilities.StringFormat(this.DisplayValueExact, this.DisplayAccuracy, true) + " " + Units.VolumeFractionUnitTypes[Unit];
        }

        public override bool Equals(object obj)
        {
            VolumeFraction o = obj as VolumeFraction;
            // Compares the converted float values and requires the same unit. With the units
            // equal, this comes down to equal Values.
            return (o != null && o.DisplayValue == this.DisplayValue && o.Unit == this.Unit);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        internal bool Valid()
        {
            return !float.IsNaN(this.Value);
        }
        public static bool operator >(VolumeFraction v, double d)
        {
            // A null left side makes every one of these four comparisons false, so for null both v
            // < d and v >= d are false.
            return v != null && v.Value > d;
        }
        public static bool operator <(VolumeFraction v, double d)
        {
            return v != null && v.Value < d;
        }
        public static bool operator >=(VolumeFraction v, double d)
        {
            return v != null && v.Value >= d;
        }
        public static bool operator <=(VolumeFraction v, double d)
        {
            return v != null && v.Value <= d;
        }
        /// <summary>
        /// Scales the standard-unit Value and returns a plain float. A null v throws
        /// NullReferenceException.
        /// </summary>
        public static float operator *(VolumeFraction v, float f)
        {
            return (v.Value * f);
        }
        public static double operator *(VolumeFraction v, double d)
        {
            return (v.Value * d);
        }
        /// <summary>
        /// Float division, so f = 0 gives infinity, or NaN when Value is also 0, and does not
        /// throw.
        /// </summary>
        public static float operator /(VolumeFraction v, float f)
        {
            return (v.Value / f);
        }
        public static double operator /(VolumeFraction v, double d)
        {
            return (v.Value / d);
        }
    }
}
