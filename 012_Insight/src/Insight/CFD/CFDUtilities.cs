 /*
  * Maps the eight WindDirection values to display labels and wind-frame angles. It also converts
  * angles between the wind frame and compass bearings using the current CFD project's wind rose
  * GlobalOffset. GetWindName chains these steps: it turns a compass angle into a wind angle and
  * looks it up among the eight angles. If there is no match, it falls back to a plain degree
  * label.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using Insight.Common;

namespace Insight.CFD
{
    static class CFDUtilities
    {
        internal static Dictionary<WindDirection, string> WindDirectionStrings = new Dictionary<WindDirection, string>(8)
        {
            { WindDirection.N, "Northerly" },
            { WindDirection.E, "Easterly" },
            { WindDirection.S, "Southerly" },
            { WindDirection.W, "Westerly" },
            { WindDirection.NE, "North-Easterly" },
            { WindDirection.SE, "South-Easterly" },
            { WindDirection.SW, "South-Westerly" },
            { WindDirection.NW, "North-Westerly" },
        };

        internal static Dictionary<WindDirection, string> WindDirectionLongStrings = new Dictionary<WindDirection, string>(8)
        {
            { WindDirection.N, "Northerly (0°)" },
            { WindDirection.E, "Easterly (90°)" },
            { WindDirection.S, "Southerly (180°)" },
            { WindDirection.W, "Westerly (270°)" },
            { WindDirection.NE, "North-Easterly (45°)" },
            { WindDirection.SE, "South-Easterly (135°)" },
            { WindDirection.SW, "South-Westerly (225°)" },
            { WindDirection.NW, "North-Westerly (315°)" },
        };

        internal static Dictionary<WindDirection, string> WindDirectionShortStrings = new Dictionary<WindDirection, string>(8)
        {
            { WindDirection.N, "0°" },
            { WindDirection.E, "90°" },
            { WindDirection.S, "180°" },
            { WindDirection.W, "270°" },
            { WindDirection.NE, "45°" },
            { WindDirection.SE, "135°" },
            { WindDirection.SW, "225°" },
            { WindDirection.NW, "315°" },
        };

        /// <summary>
        /// Angles in the wind frame: each is the compass bearing from the short label plus 180,
        /// kept within one turn, so N maps to 180, S to 0 and SW to 45.
        /// </summary>
        internal static Dictionary<WindDirection, double> WindDirectionAngles = new Dictionary<WindDirection, double>(8)
        {
            { WindDirection.N, 180 },
            { WindDirection.E, 270 },
            { WindDirection.S, 0 },
            { WindDirection.W, 90 },
            { WindDirection.NE, 225 },
            { WindDirection.SE, 315 },
            { WindDirection.SW, 45 },
            { WindDirection.NW, 135 },
        };

        internal static double FromWindToCompassDirection(double windDirection)
        {
            // Subtracts 180 and the global offset, while FromCompassToWindDirection adds the
            // offset back, so the two conversions differ only in the offset's sign.
            return Utilities.LimitAngleToPositiveSingleCycle(windDirection - 180 - CFDProject.CurrentCFDProject.WindRose.GlobalOffset);
        }

        internal static double FromCompassToWindDirection(double compassDirection)
        {
            return Utilities.LimitAngleToPositiveSingleCycle(compassDirection - 180 + CFDProject.CurrentCFDProject.WindRose.GlobalOffset);
        }

        internal static string GetWindName(double compassAngle)
        {
            // The offset is subtracted before the call adds it back, so the result is compassAngle
            // minus 180, made positive; e.g. compass 90 gives 270, which is E. Rounding to two
            // decimals lets nearby values match the exact table entries.
            double windAngle = Math.Round(FromCompassToWindDirection(compassAngle - CFDProject.CurrentCFDProject.WindRose.GlobalOffset), 2);
            if (WindDirectionAngles.Values.Contains(windAngle))
            {
                // The eight angles are all distinct, so First finds the single matching direction.
                WindDirection windDir = WindDirectionAngles.First(kvp => kvp.Value == windAngle).Key;
                return WindDirectionLongStrings[windDir];
            }
            else
            {
                // With no match, the raw compass angle is labelled, e.g. 37.5 gives "Wind 37.5°".
                return "Wind " + compassAngle.ToString() + "°";
            }
        }
    }
}
