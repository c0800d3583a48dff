/*
 * Value converters that turn risk voting settings, gas concentration quantities and inflow types
 * into display text or icon paths for bindings. Every converter is one-way: ConvertBack either
 * throws NotImplementedException or returns null.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Insight.Risk;
using Insight.CFD;
using Insight.Common.Units;

namespace Insight.CFD.UserInterface
{
    #region Risk Converters
    /// <summary>
    /// Shows a text-based description of the hi and lo alarm settings.
    /// </summary>
    [ValueConversion(typeof(AlarmVoting), typeof(string))]
    public class AlarmToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsing the value's text accepts either an AlarmVoting value or its name as a
            // string; every value other than Hi is shown as Lo.
            AlarmVoting v = (AlarmVoting)Enum.Parse(typeof(AlarmVoting), value.ToString());
            if (v == AlarmVoting.Hi) return "Hi";
            else return "Lo";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows a text-based description of the hi, hi-hi, hi-lo, hi/lo-lo and lo-lo control settings.
    /// </summary>
    [ValueConversion(typeof(ControlVoting), typeof(string))]
    public class ControlToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsed the same way as the alarm converter; values without a branch below give an
            // empty string.
            ControlVoting v = (ControlVoting)Enum.Parse(typeof(ControlVoting), value.ToString());
            if (v == ControlVoting.Hi) return "Hi";
            else if (v == ControlVoting.HiHi) return "Hi-Hi";
            else if (v == ControlVoting.HiLo) return "Hi-Lo";
            else if (v == ControlVoting.HiLoLo) return "Hi/Lo-Lo";
            else if (v == ControlVoting.LoLo) return "Lo-Lo";
            else return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion

    #region Units Converters
    [ValueConversion(typeof(GasConcentration), typeof(string))]
    public class GasConcentrationToTextConverter : IValueConverter
    {
        /// <summary>
        /// True by default, so concentrations use ToNeatString unless XAML turns this off.
        /// </summary>
        public bool UseNeatString { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a GasConcentration, including null, leaves gc null, so null is
            // returned.
            GasConcentration gc = value as GasConcentration;
            if (gc != null)
            {
                if (!UseNeatString) return gc.ToString();
                else return gc.ToNeatString();
            }
            else return gc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(GasConcentrationLineIntegral), typeof(string))]
    public class GasConcentrationLineIntegralToTextConverter : IValueConverter
    {
        public bool UseNeatString { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // As with concentrations, non-matching input returns null, and UseNeatString picks
            // ToNeatString or ToString.
            GasConcentrationLineIntegral gc = value as GasConcentrationLineIntegral;
            if (gc != null)
            {
                if (!UseNeatString) return gc.ToString();
                else return gc.ToNeatString();
            }
            else return gc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion

    #region Inflow Converters

    [ValueConversion(typeof(Inflow), typeof(string))]
    public class InflowIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The wind icon is the default, so types with no branch get it, and so does an HVAC
            // that is neither inlet, outlet nor throughflow; the first matching check wins.
            string iconFile = "weather-wind.png";
            if (value is HighPressureLeak) iconFile = "weather-wind.png";
            else if (value is EvaporatingPool) iconFile = "water--arrow.png";
            else if (value is GenericEmission) iconFile = "weather-wind-blue.png";
            else if (value is HVAC)
            {
                if ((value as HVAC).IsInlet) iconFile = "ventilation-fan-in.png";
                else if ((value as HVAC).IsOutlet) iconFile = "ventilation-fan-out.png";
                else if ((value as HVAC).IsThroughflow) iconFile = "ventilation-fan.png";
            }
            else if (value is InflowGroup) iconFile = "weather-wind-multi.png";

            // Builds a pack-style resource path into the Insight assembly's icon folder.
            return @"/Insight;component/Common/UserInterface/Icons/" + iconFile;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns null; no inflow is rebuilt from an icon path.
            return null;
        }
    }
    #endregion
}
