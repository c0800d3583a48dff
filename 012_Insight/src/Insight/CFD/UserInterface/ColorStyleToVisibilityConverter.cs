/*
 * Shows or hides an element depending on whether a bound ColorStyle equals TrueStyle. A match
 * gives TrueValue, Visible by default; anything else gives FalseValue, Collapsed by default, so
 * the element takes no layout space.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using Insight.PostProcessing;

namespace Insight.CFD.UserInterface
{
    [ValueConversion(typeof(ColorStyle), typeof(Visibility))]
    public class ColorStyleToVisibilityConverter : IValueConverter
    {
        private ColorStyle trueStyle;
        public ColorStyle TrueStyle
        {
            get { return trueStyle; }
            set { trueStyle = value; }
        }

        private Visibility trueValue = Visibility.Visible;
        public Visibility TrueValue
        {
            get { return trueValue; }
            set { trueValue = value; }
        }

        private Visibility falseValue = Visibility.Collapsed;
        public Visibility FalseValue
        {
            get { return falseValue; }
            set { falseValue = value; }
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((ColorStyle)value == TrueStyle) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way use is supported; ConvertBack returns null.
            return null;
        }


    }
}
