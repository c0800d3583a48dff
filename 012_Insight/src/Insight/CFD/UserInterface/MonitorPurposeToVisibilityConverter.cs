using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Insight.CFD.PostProcessing;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// A converter used to collapse visibilities based on simulation monitor types.
    /// </summary>
    [ValueConversion(typeof(MonitorPurpose), typeof(Visibility))]
    public class MonitorPurposeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The visible simulation monitor type.
        /// </summary>
        public MonitorPurpose VisiblePurpose
        {
            get;
            set;
        }

        /// <summary>
        /// Converts from <see cref="MonitorPurpose"/> to <see cref="Visibility"/>. 
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            MonitorPurpose purpose;
            // The value is parsed from its string form, so both the enum value and its name as
            // text are accepted.
            if (value != null && String.IsNullOrEmpty(value.ToString()) == false && Enum.TryParse<MonitorPurpose>(value.ToString(), out purpose))
            {
                // Only the configured purpose is shown; every other recognised purpose is
                // collapsed.
                return purpose == VisiblePurpose ? Visibility.Visible : Visibility.Collapsed;
            }
            // Null, empty or unparsable values fall back to Visible rather than hiding the
            // element.
            return Visibility.Visible;
        }

        /// <summary>
        /// This method is unimplemented and returns null every time.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }
}
