/*
 * Stores a temperature as Value in the standard unit, with a display unit and accuracy, in the
 * same way as Pressure. DisplayValue converts and rounds on read and converts back on write.
 * Changing Unit keeps Value and raises changes for "Unit" and "DisplayValue".
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public class Temperature : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// 283.0 + 0.15 = 283.15 is stored as the standard-unit Value; centigrade only sets how it
        /// is shown.
        /// </summary>
        public static Temperature STP = new Temperature(283.0 + 0.15, TemperatureUnit.centigrade, 2);

        /// <summary>
        /// Stores 303.15 in the standard unit, also shown in centigrade.
        /// </summary>
        public static Temperature NTP = new Temperature(273.0 + 30.15, TemperatureUnit.centigrade, 2);
        
        TemperatureUnit unit;
        double backingValue;

        int displayAccuracy = 2;
        public int DisplayAccuracy
        {
            get
            {
                // Worked out again on each read from the converted value, the stored accuracy and
                // the limit of 6.
                return Utilities.GetCleanAccuracy(Units.ConvertFromStandard(this.Value, this.Unit), displayAccuracy, 6);
            }
            set
            {
                displayAccuracy = value;
            }
        }

        public TemperatureUnit Unit
        {
            get { return unit; }
            set
            {
                // Value stays; only the shown number follows the new unit.
                this.unit = value;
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
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double DisplayValue
        {
            get { return Math.Round(Units.ConvertFromStandard(this.Value, this.Unit), this.DisplayAccuracy); }
            // The input is read in the current display unit and stored after conversion.
            set { Value = Units.ConvertToStandard(value, this.Unit); }
        }

        internal Temperature()
            : this(0)
        { }
        /// <summary>
        /// Uses kelvin when there is no current project.
        /// </summary>
        internal Temperature(double s)
            : this(s, Project.Current == null ? TemperatureUnit.kelvin : Project.Current.ProjectSettings.DefaultTemperatureUnit, 2)
        { }
        internal Temperature(Temperature another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Temperature(double s, TemperatureUnit unit, int displayAccuracy = 2)
        {
            // Value goes through its setter and unit goes to the field, so only value events are
            // raised while the object is built.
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
            // Rounded DisplayValue with the false flag, followed by the label from
            // Units.TemperatureUnitTypes.
            return Utilities.StringFormat(this.DisplayValue, this.DisplayAccuracy, false) + " " + Units.TemperatureUnitTypes[Unit];
        }
        public override string ToString()
        {
            return Utilities.StringFormat(this.DisplayValue, this.DisplayAccuracy, false) + " [ " + Units.TemperatureUnitTypes[Unit] + " ]";
        }
    }
}
