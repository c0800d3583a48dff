/*
 * A single length that can be bound to a UI. Value is held in the standard unit, while
 * DisplayValue reads and writes it in Unit. Setting DisplayValue converts back to the standard
 * unit and raises change events for both DisplayValue and Value. Changing Unit leaves Value as it
 * is and only changes the number shown. Comparisons against a double use the standard Value.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Insight.Common;
using Insight.Common.Units;

namespace Insight.Maths
{
    [Serializable]
    public class LengthPoint : INotifyPropertyChanged
    {
        public double Value { get; set; }//in default length unit

        int displayAccuracy = 2;
        internal int DisplayAccuracy
        {
            get { return displayAccuracy; }
            set { displayAccuracy = value; }
        }

        [NonSerialized]
        private double displayValue;

        [XmlIgnore]
        public double DisplayValue
        {
            get
            {
                // Caches the converted value; the setter compares against a fresh conversion, so
                // a Value set since the last read is not mistaken for the new display value.
                displayValue = Units.ConvertFromStandard(Value, Unit);
                return displayValue;
            }

            set
            {
                // This compares against a fresh conversion of Value. Writing the same shown number
                // again raises no events.
                if (DisplayValue == value)
                {
                    return;
                }

                displayValue = value;
                Value = Units.ConvertToStandard(value, Unit);
                // Both names are raised because one write changes both the shown and the stored
                // number.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
            }
        }

        private LengthUnit unit;

        public LengthUnit Unit
        {
            get
            {
                return unit;
            }

            set
            {
                if (unit == value)
                {
                    return;
                }

                // Value stays; only the shown number follows the new unit.
                unit = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Unit");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayValue");
            }
        }

        public double DisplayValueExact
        {
            get
            {
                return Units.ConvertFromStandard(Value, Unit);
            }
        }

        internal LengthPoint() : this(0.0) { }

        /// <summary>
        /// Falls back to meters only when no project is open. An open project must have
        /// ProjectSettings.
        /// </summary>
        internal LengthPoint(double value): this(value, Project.Current==null? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit) { }

        //copy ctor
        internal LengthPoint(LengthPoint another) : this(another.Value, another.Unit) { }

        internal LengthPoint(double value, LengthUnit unit)
        {
            Value = value;
            this.unit = unit;
        }

        /// <summary>
        /// The double is compared with Value in the standard unit, whatever Unit is. For example,
        /// 1500 is compared with Value, not with the number shown in Unit.
        /// </summary>
        public static bool operator < (LengthPoint p, double v)
        {
            return p.Value < v;
        }

        public static bool operator > (LengthPoint p, double v)
        {
            return p.Value > v;
        }

        public static bool operator <= (LengthPoint p, double v)
        {
            return p.Value <= v;
        }

        public static bool operator >= (LengthPoint p, double v)
        {
            return p.Value >= v;
        }

        public override string ToString()
        {
            return Utilities.StringFormat(DisplayValueExact, DisplayAccuracy, true) + " [ " + Units.UnitTypes[Unit] + " ]";
        }

        internal string ToNeatString()
        {
            return Utilities.StringFormat(DisplayValueExact, DisplayAccuracy, true) + " " + Units.UnitTypes[Unit];
        }

        public override bool Equals(object obj)
        {
            LengthPoint p = obj as LengthPoint;
            if (p == null) return false;
            // Equality uses the converted numbers and the unit. Two points holding the same length
            // in different units are not equal.
            return p.DisplayValue == DisplayValue && p.Unit == Unit;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal bool Valid()
        {
            // Only NaN fails here; infinities pass.
            return !double.IsNaN(Value);
        }

        /// <summary>
        /// Handlers are left out of serialization, so a deserialized point starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
