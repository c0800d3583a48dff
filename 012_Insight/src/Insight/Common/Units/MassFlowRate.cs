using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a mass flow rate as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class MassFlowRate : UnitValue<MassFlowRateUnit>
    {
        internal MassFlowRate()
            : this(0)
        { }
        internal MassFlowRate(double s)
            : this(s, MassFlowRateUnit.kgs, 2)
        { }
        internal MassFlowRate(MassFlowRate another)
            : this(another.Value, another.Unit, 2)
        { }
        internal MassFlowRate(double s, MassFlowRateUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }

        protected override double ToStandard(double value, MassFlowRateUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, MassFlowRateUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(MassFlowRateUnit unit) { return Units.MassFlowRateUnitTypes[unit]; }

        /// <summary>
        /// kg/s for a flow of at least 1 kg/s (or none), kg/hr for a smaller one.
        /// </summary>
        internal static MassFlowRateUnit AutoUnit(double value) { return value == 0 || Math.Abs(value) >= 1 ? MassFlowRateUnit.kgs : MassFlowRateUnit.kghr; }

        public static MassFlux operator /(MassFlowRate m, Area a) { return new MassFlux(m.Value / a.Value); }
    }
}
