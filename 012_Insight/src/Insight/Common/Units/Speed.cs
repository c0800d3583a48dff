/*
 * Holds a scalar speed as Value in the standard unit, with a display unit and accuracy, in the
 * same way as Pressure. DisplayValue rounds the converted value and DisplayValueExact does not.
 * The text output uses the exact form and leaves the digits to Utilities.StringFormat. Setting
 * Value or Unit raises that property's change and "DisplayValue". The comparisons use Value only.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public class Speed : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created when the type initializes, so its unit is the project default at that time, or
        /// metersPerSecond when there is no project.
        /// </summary>
        public static Speed Zero = new Speed(0);

        VelocityUnit unit;
        double speedValue;

        int displayAccuracy = 2;

        public int DisplayAccuracy
        {
            get
            {
                // The accuracy that is returned depends on the current converted value, not only
                // on what was set.
                return Utilities.GetCleanAccuracy(Units.ConvertFromStandard(this.Value, this.Unit), displayAccuracy, 6);
            }
            set
            {
                this.displayAccuracy = value;
            }
        }

        public VelocityUnit Unit
        {
            get { return unit; }
            set
            {
                // Value stays; only the shown number follows the new unit.
                this.unit = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Unit");
                // Value does not change, but the converted number does.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double Value
        {
            get { return speedValue; }
            set
            {
                speedValue = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double DisplayValue
        {
            get { return Math.Round(Units.ConvertFromStandard(this.Value, this.Unit), this.DisplayAccuracy); }
            set { Value = Units.ConvertToStandard(value, this.Unit); }
        }

        /// <summary>
        /// No change event is raised for this property. Bindings only learn of changes through
        /// "DisplayValue".
        /// </summary>
        public double DisplayValueExact
        {
            get { return Units.ConvertFromStandard(this.Value, this.Unit); }
        }

        internal Speed()
            : this(0)
        { }
        /// <summary>
        /// The unit comes from the current project, or metersPerSecond when Project.Current is
        /// null.
        /// </summary>
        internal Speed(double s)
            : this(s, Project.Current == null ? VelocityUnit.metersPerSecond : Project.Current.ProjectSettings.DefaultVelocityUnit, 2)
        { }
        internal Speed(Speed another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Speed(double s, VelocityUnit unit, int displayAccuracy = 2)
        {
            this.Value = s;
            this.unit = unit;
            this.DisplayAccuracy = displayAccuracy;
        }

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        internal bool Valid()
        {
            return !double.IsNaN(this.Value);
        }

        internal string ToStringWithoutBrackets()
        {
            // Exact value with the true flag, unlike Pressure and Temperature, which pass the
            // rounded DisplayValue.
            return Utilities.StringFormat(this.DisplayValueExact, this.DisplayAccuracy, true) + " " + Units.VelocityUnitTypes[Unit];
        }
        public override string ToString()
        {
            return Utilities.StringFormat(this.DisplayValueExact, this.DisplayAccuracy,true) + " [ " + Units.VelocityUnitTypes[Unit] + " ]";
        }

        /// <summary>
        /// Both sides are read directly, so a null operand throws NullReferenceException.
        /// </summary>
        public static bool operator <(Speed v1, Speed v2) { return (v1.Value < v2.Value); }
        public static bool operator >(Speed v1, Speed v2) { return (v1.Value > v2.Value); }
        public static bool operator <=(Speed v1, Speed v2) { return (v1.Value <= v2.Value); }
        public static bool operator >=(Speed v1, Speed v2) { return (v1.Value >= v2.Value); }
    }
}
