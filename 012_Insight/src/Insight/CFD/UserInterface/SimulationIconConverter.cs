using System;
using System.Windows;
using System.Windows.Data;


namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// A converter used to retrieve the correct file path for a CFD simulation icon.
    /// </summary>
    [ValueConversion(typeof(CFDSimulationWrapper), typeof(string))]
    public class SimulationIconConverter : IValueConverter
    {
        /// <summary>
        /// Converts the value to a icon path based on the <see cref="CFDSimulationWrapper"/>.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Default icon: used for wind simulations without a Reynolds stress model and for any
            // value that is none of the three simulation types, including null.
            string iconName = "windsock.png";

            if (value is WindSimulation)
            {
                var wsim = value as WindSimulation;

                // Wind simulations using a Reynolds stress model get their own icon.
                if (wsim.Settings.HasReynoldsStressModel())
                {
                    iconName = "helicopter.png";
                }
            }
            else if (value is FireSimulation)
            {
                var fsim = value as FireSimulation;

                // Any temporal discretization other than Steady gets the clock variant of the
                // icon.
                if (fsim.Settings.TemporalDiscretization == TemporalDiscretization.Steady)
                {
                    iconName = "fire.png";
                }
                else
                {
                    iconName = "fire - clock.png";
                }
            }
            else if (value is InflowSimulation)
            {
                var isim = value as InflowSimulation;

                if (isim.Settings.TemporalDiscretization == TemporalDiscretization.Steady)
                {
                    iconName = "quill.png";
                }
                else
                {
                    iconName = "quill - clock.png";
                }
            }

            // Pack path inside the Insight assembly; each name must exist as a resource in this
            // Icons folder, spaces in the clock variants included.
            return "/Insight;component/Common/UserInterface/Icons/" + iconName;
        }

        /// <summary>
        /// This method is unimplemented and returns null every time.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
