using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a density as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class Density : UnitValue<DensityUnit>
    {
        internal Density()
            : this(0)
        { }
        internal Density(double s)
            : this(s, DensityUnit.kgm3, 2)
        { }
        internal Density(Density another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Density(double s, DensityUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }

        protected override double ToStandard(double value, DensityUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, DensityUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(DensityUnit unit) { return Units.DensityUnitTypes[unit]; }
    }
}
