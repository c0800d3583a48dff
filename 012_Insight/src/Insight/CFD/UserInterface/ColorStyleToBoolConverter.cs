/*
 * Converts a ColorStyle to a bool for binding. It returns TrueValue when the style equals
 * TrueStyle and FalseValue otherwise, and all three are settable so XAML can invert the result.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Insight.PostProcessing;

namespace Insight.CFD.UserInterface
{
    [ValueConversion(typeof(ColorStyle), typeof(bool))]
    public class ColorStyleToBoolConverter : IValueConverter
    {
        private ColorStyle trueStyle;
        public ColorStyle TrueStyle
        {
            get { return trueStyle; }
            set { trueStyle = value; }
        }

        private bool trueValue = true;
        public bool TrueValue
        {
            get { return trueValue; }
            set { trueValue = value; }
        }

        private bool falseValue = false;
        public bool FalseValue
        {
            get { return falseValue; }
            set { falseValue = value; }
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is cast directly, so it must be a ColorStyle.
            return ((ColorStyle)value == TrueStyle) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way; ConvertBack returns null and gives no ColorStyle back.
            return null;
        }


    }
}
