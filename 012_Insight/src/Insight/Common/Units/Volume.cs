using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a volume as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class Volume : UnitValue<VolumeUnit>
    {
        internal Volume()
            : this(0)
        { }
        /// <summary>
        /// s is the standard value; m3 only sets how it is shown.
        /// </summary>
        internal Volume(double s)
            : this(s, VolumeUnit.m3, 2)
        { }
        /// <summary>
        /// Copies value and unit; the display accuracy returns to 2.
        /// </summary>
        internal Volume(Volume another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Volume(double s, VolumeUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }

        protected override double ToStandard(double value, VolumeUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, VolumeUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(VolumeUnit unit) { return Units.VolumeTypes[unit]; }
    }
}
