/*
 * Maps any bound value to a Visibility by a null test alone: null gives NullVisibility, which
 * defaults to Collapsed, and anything else gives NotNullVisibility. NotNullVisibility is never
 * initialized, so it defaults to Visible, the enum's zero value. Both can be set in XAML. The
 * conversion is one-way only, since ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Insight.UserInterface
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class ObjectToVisibilityConverter : IValueConverter
    {
        private Visibility nullVisibility = Visibility.Collapsed;
        public Visibility NullVisibility
        {
            get { return nullVisibility; }
            set { nullVisibility = value; }
        }

        private Visibility notNullVisibility;
        public Visibility NotNullVisibility
        {
            get { return notNullVisibility; }
            set { notNullVisibility = value; }
        }

        #region IValueConverter Members
        public object Convert(object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return NullVisibility;
            else
                return NotNullVisibility;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
