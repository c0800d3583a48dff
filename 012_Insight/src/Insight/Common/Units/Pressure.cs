/*
 * Stores a pressure as Value in the standard unit, with a separate display unit and a display
 * accuracy. DisplayValue converts in both directions through Units.ConvertFromStandard and
 * ConvertToStandard and rounds only when it is read. Changing Unit leaves Value as it is. Value
 * and Unit both raise a "DisplayValue" change as well as their own. The comparison operators work
 * on Value alone, so they give correct results across units.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public class Pressure : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Value 101325, one standard atmosphere in pascals. It is built when the type initializes,
        /// so its display unit is the project default at that time.
        /// </summary>
        internal static Pressure Atmospheric = new Pressure(101325.0);

        PressureUnit unit;
        double backingValue;

        int displayAccuracy = 2;
        public int DisplayAccuracy
        {
            get
            {
                // The stored accuracy and the converted value, with 6, go through
                // Utilities.GetCleanAccuracy, so the getter can return a different number than the
                // one that was set.
                return Utilities.GetCleanAccuracy(Units.ConvertFromStandard(this.Value, this.Unit), displayAccuracy, 6);
            }
            set
            {
                this.displayAccuracy = value;
            }
        }

        public PressureUnit Unit
        {
            get { return unit; }
            set
            {
                // Value stays; only the shown number follows the new unit.
                this.unit = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Unit");
                // DisplayValue depends on the unit, so bindings to it must refresh too.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double Value
        {
            get { return backingValue; }
            set
            {
                backingValue = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double DisplayValue
        {
            get { return Math.Round(Units.ConvertFromStandard(this.Value, this.Unit), this.DisplayAccuracy); }
            // Rounding happens only on read, so a value with more digits is stored in full after
            // conversion.
            set { Value = Units.ConvertToStandard(value, this.Unit); }
        }

        internal Pressure()
            : this(0)
        { }
        internal Pressure(double s)
            : this(s, Project.Current == null ? PressureUnit.pascal : Project.Current.ProjectSettings.DefaultPressureUnit, 2)
        { }
        internal Pressure(Pressure another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Pressure(double s, PressureUnit unit, int displayAccuracy = 2)
        {
            this.Value = s;
            // Assigns the field directly, so building an object raises no "Unit" event.
            this.unit = unit;
            this.DisplayAccuracy = displayAccuracy;
        }

        public static bool operator <(Pressure v1, Pressure v2) { return (v1.Value < v2.Value); }
        public static bool operator >(Pressure v1, Pressure v2) { return (v1.Value > v2.Value); }
        public static bool operator <=(Pressure v1, Pressure v2) { return (v1.Value <= v2.Value); }
        public static bool operator >=(Pressure v1, Pressure v2) { return (v1.Value >= v2.Value); }

        public static bool operator <(Pressure v1, double v2) { return (v1.Value < v2); }
        public static bool operator >(Pressure v1, double v2) { return (v1.Value > v2); }
        public static bool operator <=(Pressure v1, double v2) { return (v1.Value <= v2); }
        public static bool operator >=(Pressure v1, double v2) { return (v1.Value >= v2); }


        /// <summary>
        /// Scales only Value. The result takes the project default unit through Pressure(double),
        /// not p's unit, and its accuracy is 2.
        /// </summary>
        public static Pressure operator *(double v, Pressure p) { return new Pressure(p.Value * v); }

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        internal bool Valid()
        {
            // Only NaN counts as invalid; infinities pass.
            return !double.IsNaN(this.Value);
        }

        internal string ToStringWithoutBrackets()
        {
            // Uses the rounded DisplayValue with the false flag, then the label that
            // Units.PressureUnitTypes gives for the unit.
            return Utilities.StringFormat(this.DisplayValue, this.DisplayAccuracy, false) + " " + Units.PressureUnitTypes[Unit];
        }
        public override string ToString()
        {
            return Utilities.StringFormat(this.DisplayValue, this.DisplayAccuracy, false) + " [ " + Units.PressureUnitTypes[Unit] + " ]";
        }
    }
}
