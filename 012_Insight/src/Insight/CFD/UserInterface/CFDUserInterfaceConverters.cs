/*
 * WPF binding converters that turn CFD model values into Visibility, text or bool for the user
 * interface. The simulation status converters unbox a flags enum and test it either with HasFlag
 * or with LastFlag, which compares the result of Utilities.HighestBit on the raw bits. Every
 * ConvertBack returns a fixed value and does not reverse the mapping.
 */
using Insight.CFD.PostProcessing;
using Insight.Common;
using System;
using System.Windows;
using System.Windows.Data;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Both results are settable properties, so each binding can choose which Visibility a mixture
    /// gets and which any other fluid gets.
    /// </summary>
    [ValueConversion(typeof(Fluid), typeof(Visibility))]
    public class FluidTypeToVisibilityConverter : IValueConverter
    {
        private Visibility isFluidMixture;
        public Visibility IsFluidMixture
        {
            get { return isFluidMixture; }
            set { isFluidMixture = value; }
        }

        private Visibility isNotFluidMixture;
        public Visibility IsNotFluidMixture
        {
            get { return isNotFluidMixture; }
            set { isNotFluidMixture = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a FluidMixture, including null, gets IsNotFluidMixture.
            return value is FluidMixture ? IsFluidMixture : IsNotFluidMixture;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(Inflow), typeof(Visibility))]
    public class InflowTypeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an InflowGroup is collapsed. Any other value, including null, stays visible.
            return (value is InflowGroup) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(SimulationStatus), typeof(string))]
    public class SimulationStatusToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if value is null or is not a boxed SimulationStatus.
            SimulationStatus status = (SimulationStatus)value;

            // The checks run in this order and the first match wins, so Initializing shows as
            // "Initializing..." whatever other flags are set.
            if (status.HasFlag(SimulationStatus.Initializing))
            {
                return "Initializing...";
            }

            // Statuses that count as finished are unordered, ie Initialized can have more than one value next to it but still be true.
            // By using the LastFlag method we only have to check the last property.
            if (LastFlag(status) == SimulationStatus.Initialized)
            {
                return "Initialized";
            }

            if (status.HasFlag(SimulationStatus.Scheduled))
            {
                return "Scheduled";
            }

            if (status.HasFlag(SimulationStatus.Running))
            {
                return "Running...";
            }

            if (status.HasFlag(SimulationStatus.Paused))
            {
                return "Paused";
            }

            if (LastFlag(status) == SimulationStatus.Complete)
            {
                return "Complete";
            }

            if (LastFlag(status) == SimulationStatus.Incomplete)
            {
                return "Incomplete";
            }

            // Converged produces the same "Complete" text as Complete.
            if (LastFlag(status) == SimulationStatus.Converged)
            {
                return "Complete";
            }

            if (LastFlag(status) == SimulationStatus.Crashed)
            {
                return "Crashed";
            }

            // Reached when nothing above matches, for example SimulationStatus.None, which gives
            // an empty label.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return SimulationStatus.None;
        }

        private SimulationStatus LastFlag(SimulationStatus status)
        {
            // The status is cast through int to uint so the helper works on the raw flag bits,
            // then cast back to compare against a single status.
            return (SimulationStatus)(int)Utilities.HighestBit((uint)(int)status);
        }
    }

    [ValueConversion(typeof(SimulationStatus), typeof(bool))]
    public class SimulationStatusToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Status is the flag to test for. Bool is returned on a match and its negation otherwise.
        /// AnyFlag picks between a HasFlag test and a LastFlag equality test.
        /// </summary>
        public SimulationStatus Status { get; set; }
        public bool Bool { get; set; }
        public bool AnyFlag { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SimulationStatus status = (SimulationStatus)value;

            // With AnyFlag set, a status that also carries other flags still matches. Without it,
            // only the LastFlag result counts. If Status is None, HasFlag is always true, so every
            // value matches.
            bool isMatch = AnyFlag ? status.HasFlag(Status) : LastFlag(status) == Status;

            return isMatch ? Bool : !Bool;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return SimulationStatus.None;
        }

        private SimulationStatus LastFlag(SimulationStatus status)
        {
            return (SimulationStatus)(int)Utilities.HighestBit((uint)(int)status);
        }
    }

    [ValueConversion(typeof(SimulationStatus), typeof(bool))]
    public class UnScheduledStatusToBoolConverter : IValueConverter
    {
        public bool Bool { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SimulationStatus status = (SimulationStatus)value;

            // Matches only when none of the four flags is set. For example, None or Paused alone
            // gives Bool, and Running combined with Paused gives !Bool.
            bool isMatch = !status.HasFlag(SimulationStatus.Running) && !status.HasFlag(SimulationStatus.Initializing) &&
                !status.HasFlag(SimulationStatus.Complete) && !status.HasFlag(SimulationStatus.Scheduled);

            return isMatch ? Bool : !Bool;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }

    [ValueConversion(typeof(float), typeof(string))]
    public class LinearSolverResidualToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a boxed float; a double or null throws.
            float residual = (float)value;

            // Values below 0.25 give "OK", values from 0.25 up to below 1.0 give "ok", and 1.0 or
            // above gives "BAD". For example, 0.5 fails the first test and passes the second, so
            // it shows "ok". NaN fails both comparisons and shows "BAD".
            if (residual < 0.25)
            {
                return "OK";
            }
            if (residual < 1.0)
            {
                return "ok";
            }
            return "BAD";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
