/*
 * Keeps a gas concentration as a number and a unit, and raises property-change events through
 * NotifyChanged when either one changes. The gas type is not stored: it is read from the unit, so
 * percentLEL means combustible and any other unit means toxic. Every constructor ends in the
 * (value, unit) one, which assigns through the property setters. The line-integral subclass stores
 * the same data and changes only the unit suffix in its text output.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public class GasConcentration : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starting value. The parameterless constructor leaves it at 100 with percentLEL.
        /// </summary>
        private double cvalue = 100;        

        public GasType Type
        {
            get
            {
                // Derived from the unit on each read, which is why the Unit setter also raises a
                // change for "Type".
                return ((unit == GasConcentrationUnit.percentLEL) ? GasType.Combustible : GasType.Toxic);
            }
        }
        public double Value
        {
            get
            {
                return cvalue;
            }
            set
            {
                // Negative or unchanged input is dropped without an event; setting -5 on a fresh
                // instance leaves 100.
                if (cvalue == value || value < 0)
                    return;

                cvalue = value;
                NotifyChanged("Value");
            }
        }

        GasConcentrationUnit unit = GasConcentrationUnit.percentLEL;
        public GasConcentrationUnit Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
                NotifyChanged("Unit");
                NotifyChanged("Type");                
            }
        }

        internal GasConcentration() { }
        internal GasConcentration(GasConcentration another)
            : this(another.Value, another.Unit)
        { }
        /// <summary>
        /// Maps combustible to percentLEL and every other type to ppm, the reverse of the mapping
        /// in the Type getter.
        /// </summary>
        internal GasConcentration(double concentration, GasType type) : this(concentration, ((type == GasType.Combustible) ? GasConcentrationUnit.percentLEL : GasConcentrationUnit.ppm))
        { }
        internal GasConcentration(double concentration, GasConcentrationUnit concentrationUnit)
        {
            // Goes through the setter, so a negative concentration keeps the default of 100.
            this.Value = concentration;
            this.Unit = concentrationUnit;
        }

        public override string ToString()
        {
            return this.Value.ToString() + " [ " + ((this.Type == GasType.Combustible) ? "%LEL" : "ppm") + " ]";
        }

        public virtual string ToNeatString()
        {
            return this.Value.ToString() + " " + ((this.Type == GasType.Combustible) ? "%LEL" : "ppm");
        }

        public override bool Equals(object obj)
        {
            GasConcentration o = obj as GasConcentration;
            // Needs the exact same double and the same unit; 10.0 percentLEL and 10.0 ppm are not
            // equal.
            return (o != null && o.Value == this.Value && o.Unit == this.Unit);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Not serialized, so subscribers are not written out with the object.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass can take over how the events are raised.
        /// </summary>
        internal virtual void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
    }

    [Serializable]
    public class GasConcentrationLineIntegral : GasConcentration
    {
        internal GasConcentrationLineIntegral()
        { }
        internal GasConcentrationLineIntegral(GasConcentrationLineIntegral another)
            : base(another)
        { }
        internal GasConcentrationLineIntegral(double concentration, GasType type)
            : base(concentration, type)
        { }
        internal GasConcentrationLineIntegral(double concentration, GasConcentrationUnit concentrationUnit)
            : base(concentration, concentrationUnit)
        { }

        /// <summary>
        /// Same value and type test as the base class, but the suffix is LEL.m or ppm.m.
        /// </summary>
        public override string ToString()
        {
            return this.Value.ToString() + " [ " + ((this.Type == GasType.Combustible) ? "LEL.m" : "ppm.m") + " ]";
        }
        public override string ToNeatString()
        {
            return this.Value.ToString() + " " + ((this.Type == GasType.Combustible) ? "LEL.m" : "ppm.m");
        }
    }
}
