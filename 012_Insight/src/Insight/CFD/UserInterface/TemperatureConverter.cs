using System;
using System.Windows.Data;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Converter used to convert a temperature in Kelvin to Celsius.
    /// </summary>
    [ValueConversion(typeof(float), typeof(float))]
    public class TemperatureConverter : IValueConverter
    {
        /// <summary>
        /// Performs the conversion.
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            float val;
            // Parsed from the string form, so boxed numbers and numeric text both work; parsing
            // uses the current thread culture, not the culture argument.
            if (value != null && float.TryParse(value.ToString(), out val) == true)
            {
                // The result is a double, not the declared float: 300 K gives 26.85.
                return val - 273.15;
            }
            // Null or unparsable input shows 0, which reads as 0 °C.
            return 0.0;
        }

        /// <summary>
        /// Throws a <see cref="NotSupportedException"/>.
        /// </summary>
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
