using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a area as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class Area : UnitValue<AreaUnit>
    {
        internal Area()
            : this(0)
        { }
        internal Area(double s)
            : this(s, AreaUnit.m2, 2)
        { }
        internal Area(Area another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Area(double s, AreaUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }
        /// <summary>
        /// Shown in the square of the length unit (feet give ft²).
        /// </summary>
        internal Area(double s, LengthUnit lengthUnit)
            : this(s, lengthUnit == LengthUnit.inches ? AreaUnit.in2 : lengthUnit == LengthUnit.feet ? AreaUnit.ft2 : lengthUnit == LengthUnit.mm ? AreaUnit.mm2 : lengthUnit == LengthUnit.cm ? AreaUnit.cm2 : AreaUnit.m2, 2)
        { }

        protected override double ToStandard(double value, AreaUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, AreaUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(AreaUnit unit) { return Units.AreaTypes[unit]; }
    }
}
