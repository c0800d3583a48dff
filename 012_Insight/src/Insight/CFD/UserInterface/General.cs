namespace Insight.CFD.UserInterface
{
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Insight.Common;

    /// <summary>
    /// Converts a collection of <see cref="CFDSimulationWrapper"/>, then returns the number of simulations contained in the collection that match the status.
    /// </summary>
    [ValueConversion(typeof(ObservableCollection<CFDSimulationWrapper>), typeof(Int32))]
    public class SimulationCountConverter : IValueConverter
    {
        /// <summary>
        /// The contained status that's counted.
        /// </summary>
        public SimulationStatus Status { get; set; }
        /// <summary>
        /// if true, all flags of the status are included in the count (such as, "LoadFailed" and "LoadFinished" both are included in "Loaded")
        /// </summary>
        public Boolean AnyFlag { get; set; }
        /// <summary>
        /// if true, all simulations pass the status. Counts all simulations.
        /// </summary>
        public Boolean AnyStatus { get; set; }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // A direct cast, so any value other than an ObservableCollection of this type or null
            // throws InvalidCastException. Null counts as 0.
            ObservableCollection<CFDSimulationWrapper> list = (ObservableCollection<CFDSimulationWrapper>)value;

            if (list == null)
                return 0;

            // Only simulations with AccessibleToProject are counted. AnyStatus counts all of them,
            // even those with no Simulation; otherwise a null Simulation never counts. With
            // AnyFlag, Enum.HasFlag needs every bit of Status to be set, and a zero Status matches
            // all. Without it, the value from Utilities.HighestBit for the status must equal
            // Status.
            return list.Where(w => w.AccessibleToProject)
                        .Count(s => AnyStatus ||
                                    (s.Simulation != null && (AnyFlag ? s.Simulation.Status.HasFlag(Status) : LastFlag(s.Simulation.Status) == Status)));
        }

        /// <summary>
        /// Don't use.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null, so this converter suits only one-way bindings.
            return null;
        }

        SimulationStatus LastFlag(SimulationStatus status)
        {
            // The status goes through uint for Utilities.HighestBit and is cast back to the enum.
            return (SimulationStatus)Utilities.HighestBit((uint)status);
        }

    }

    /// <summary>
    /// Converts a collection of <see cref="InflowSimulation"/>, then returns the number of simulations contained in the collection that match the status.
    /// </summary>
    [ValueConversion(typeof(ObservableCollection<InflowSimulation>), typeof(Int32))]
    public class DispersionSimulationCountConverter : IValueConverter
    {
        /// <summary>
        /// The contained status that's counted.
        /// </summary>
        public SimulationStatus Status { get; set; }
        /// <summary>
        /// if true, all flags of the status are included in the count (such as, "LoadFailed" and "LoadFinished" both are included in "Loaded")
        /// </summary>
        public Boolean AnyFlag { get; set; }
        /// <summary>
        /// if true, all simulations pass the status. Counts all simulations.
        /// </summary>
        public Boolean AnyStatus { get; set; }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Same rules as SimulationCountConverter: a wrong type throws, null gives 0.
            ObservableCollection<InflowSimulation> list = (ObservableCollection<InflowSimulation>)value;

            if (list == null)
                return 0;

            // Counts accessible simulations with the same AnyStatus, AnyFlag and highest-bit
            // matching as SimulationCountConverter.
            return list.Where(w => w.AccessibleToProject).Count(s => AnyStatus ||
                                                                     s.Simulation != null && (AnyFlag
                                                                                                  ? s.Simulation.Status
                                                                                                     .HasFlag(Status)
                                                                                                  : LastFlag(s.Simulation.Status) ==
                                                                                                    Status));
        }

        /// <summary>
        /// Don't use.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        SimulationStatus LastFlag(SimulationStatus status)
        {
            return (SimulationStatus)Utilities.HighestBit((uint)status);
        }
    }

    /// <summary>
    /// Converts a collection of <see cref="FireSimulation"/>, then returns the number of simulations contained in the collection that match the status.
    /// </summary>
    [ValueConversion(typeof(ObservableCollection<FireSimulation>), typeof(Int32))]
    public class FireSimulationCountConverter : IValueConverter
    {
        /// <summary>
        /// The contained status that's counted.
        /// </summary>
        public SimulationStatus Status { get; set; }
        /// <summary>
        /// if true, all flags of the status are included in the count (such as, "LoadFailed" and "LoadFinished" both are included in "Loaded")
        /// </summary>
        public Boolean AnyFlag { get; set; }
        /// <summary>
        /// if true, all simulations pass the status. Counts all simulations.
        /// </summary>
        public Boolean AnyStatus { get; set; }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Same rules as SimulationCountConverter: a wrong type throws, null gives 0.
            ObservableCollection<FireSimulation> list = (ObservableCollection<FireSimulation>)value;

            if (list == null)
                return 0;

            // Counts accessible simulations with the same AnyStatus, AnyFlag and highest-bit
            // matching as SimulationCountConverter.
            return list.Where(w => w.AccessibleToProject).Count(s => AnyStatus ||
                                                                     s.Simulation != null && (AnyFlag
                                                                                                  ? s.Simulation.Status
                                                                                                     .HasFlag(Status)
                                                                                                  : LastFlag(s.Simulation.Status) ==
                                                                                                    Status));
        }

        /// <summary>
        /// Don't use.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        SimulationStatus LastFlag(SimulationStatus status)
        {
            return (SimulationStatus)Utilities.HighestBit((uint)status);
        }

    }

    /// <summary>
    /// Converts a <see cref="TemporalDiscretization"/> to a <see cref="Visibility"/> value, based on a given scheme
    /// </summary>
    [ValueConversion(typeof(TemporalDiscretization), typeof(Visibility))]
    public class TimeDiscretizationToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The scheme that needs to match the converter's value for a positive return
        /// </summary>
        public TemporalDiscretization Scheme { get; set; }
        /// <summary>
        /// Return this if the scheme matches the value given.
        /// </summary>
        public Visibility TrueValue { get; set; }
        /// <summary>
        /// Return this if the scheme does not match the value given.
        /// </summary>
        public Visibility FalseValue { get; set; }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Unboxing cast: null throws NullReferenceException and any other type throws
            // InvalidCastException. TrueValue and FalseValue default to Visible when not set.
            return (TemporalDiscretization)value == Scheme ? TrueValue : FalseValue;
        }

        /// <summary>
        /// Don't use.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
