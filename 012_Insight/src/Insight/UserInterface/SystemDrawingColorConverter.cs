/*
 * WPF value converter between System.Drawing.Color and System.Windows.Media.Color that copies the
 * alpha, red, green and blue bytes unchanged in both directions.
 */
using System;

using System.Windows.Data;
using System.Drawing;
using System.Windows.Media;
using System.Windows;

namespace Insight.UserInterface
{
    public class SystemDrawingColorConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, or one of another type, makes this cast throw.
            var c = (System.Windows.Media.Color)value;
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Drawing.Color c = (System.Drawing.Color)value;    
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
