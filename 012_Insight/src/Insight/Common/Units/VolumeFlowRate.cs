using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a volume flow rate as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class VolumeFlowRate : UnitValue<VolumeFlowRateUnit>
    {
        internal VolumeFlowRate()
            : this(0)
        { }
        /// <summary>
        /// s is stored as given, as the standard value; m3s is only the display unit.
        /// </summary>
        internal VolumeFlowRate(double s)
            : this(s, VolumeFlowRateUnit.m3s, 2)
        { }
        /// <summary>
        /// Copies value and unit. The display accuracy is reset to 2, not copied.
        /// </summary>
        internal VolumeFlowRate(VolumeFlowRate another)
            : this(another.Value, another.Unit, 2)
        { }
        internal VolumeFlowRate(double s, VolumeFlowRateUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }

        protected override double ToStandard(double value, VolumeFlowRateUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, VolumeFlowRateUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(VolumeFlowRateUnit unit) { return Units.VolumeFlowRateUnitTypes[unit]; }
    }
}
