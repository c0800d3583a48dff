using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a power as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class Power : UnitValue<PowerUnit>
    {
        internal Power()
            : this(0)
        { }
        /// <summary>
        /// s is taken as the standard value; W only sets the unit it is shown in.
        /// </summary>
        internal Power(double s)
            : this(s, PowerUnit.W, 2)
        { }
        /// <summary>
        /// Copies value and unit, not the display accuracy, which returns to 2.
        /// </summary>
        internal Power(Power another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Power(double s, PowerUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }

        protected override double ToStandard(double value, PowerUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, PowerUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(PowerUnit unit) { return Units.PowerUnitTypes[unit]; }
    }
}
