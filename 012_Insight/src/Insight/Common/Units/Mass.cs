using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a mass as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class Mass : UnitValue<MassUnit>
    {
        internal Mass()
            : this(0)
        { }
        internal Mass(double s)
            : this(s, MassUnit.kg, 2)
        { }
        internal Mass(Mass another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Mass(double s, MassUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }

        protected override double ToStandard(double value, MassUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, MassUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(MassUnit unit) { return Units.MassTypes[unit]; }
    }
}
