using System;

namespace Insight.Common.Units
{
    /// <summary>
    /// Holds a time as a double in the standard unit; see UnitValue.
    /// </summary>
    [Serializable]
    public class Time : UnitValue<TimeUnit>
    {
        internal Time()
            : this(0)
        { }
        /// <summary>
        /// Falls back to seconds when no project is open.
        /// </summary>
        internal Time(double s)
            : this(s, Project.Current == null ? TimeUnit.seconds : Project.Current.ProjectSettings.DefaultTimeUnit, 2)
        { }
        internal Time(Time another)
            : this(another.Value, another.Unit, 2)
        { }
        internal Time(double s, TimeUnit unit, int displayAccuracy = 2)
            : base(s, unit, displayAccuracy)
        { }

        protected override double ToStandard(double value, TimeUnit from) { return Units.ConvertToStandard(value, from); }
        protected override double FromStandard(double value, TimeUnit to) { return Units.ConvertFromStandard(value, to); }
        protected override string UnitName(TimeUnit unit) { return Units.TimeUnitTypes[unit]; }
    }
}
