/*
 * Maps a bound SimulationStatus to a Visibility, returning TrueValue when it matches the
 * configured Status and FalseValue otherwise.
 */
using Insight.Common;
using System;
using System.Windows;
using System.Windows.Data;

namespace Insight.CFD.UserInterface
{
    [ValueConversion(typeof(SimulationStatus), typeof(Visibility))]
    public class SimulationStatusToVisibilityConverter : IValueConverter
    {
        public SimulationStatus Status { get; set; }

        public Visibility TrueValue { get; set; }

        public Visibility FalseValue { get; set; }

        public bool AnyFlag { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the bound value is null or not a SimulationStatus.
            var status = (SimulationStatus)value;

            // With AnyFlag set, a Status of None (zero) matches every status, since HasFlag of
            // zero is always true. Otherwise Status must equal LastFlag's result exactly.
            return (AnyFlag ? status.HasFlag(Status) : LastFlag(status) == Status) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return SimulationStatus.None;
        }

        private SimulationStatus LastFlag(SimulationStatus status)
        {
            return (SimulationStatus)(int)Utilities.HighestBit((uint)status);
        }
    }
}
