using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a mass flux as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class MassFlux : UnitValue<MassFluxUnit>
    {
        internal MassFlux()
            : this(0)
        { }
        internal MassFlux(double s)
            : this(s, MassFluxUnit.kgm2s, 2)
        { }
        internal MassFlux(MassFlux another)
            : this(another.Value, another.Unit, 2)
        { }
        internal MassFlux(double s, MassFluxUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }

        protected override double ToStandard(double value, MassFluxUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, MassFluxUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(MassFluxUnit unit) { return Units.MassFluxUnitTypes[unit]; }

        internal static MassFlux Zero { get { return new MassFlux(0); } }

        /// <summary>
        /// kg/m²s for a flux of at least 1 kg/m²s (or none), kg/m²hr for a smaller one.
        /// </summary>
        internal static MassFluxUnit AutoUnit(double value) { return value == 0 || Math.Abs(value) >= 1 ? MassFluxUnit.kgm2s : MassFluxUnit.kgm2hr; }
    }
}
