/*
 * WPF value converters that map a bound value to TrueValue when it is null and FalseValue
 * otherwise; ConvertBack returns null. The visibility subclass only fixes the type to Visibility.
 */
using Insight.Common;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Insight.UserInterface
{
    public class NullToValueConverter<T> : IValueConverter
    {
        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        public virtual object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    class NullToVisibilityConverter:NullToValueConverter<Visibility>
    {

    }

    class NullToBoolConverter : NullToValueConverter<bool>
    {
        public bool DisableOnViewing { get; set; }

        /// <summary>
        /// With DisableOnViewing set, the app's viewing mode forces false regardless of the value.
        /// </summary>
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DisableOnViewing && InsightAppSetup.Singleton.AppMode == AppMode.Viewing)
                return false;
            return base.Convert(value, targetType, parameter, culture);
        }
    }

}
