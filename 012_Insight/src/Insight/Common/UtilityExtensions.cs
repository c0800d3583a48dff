/*
 * Wraps the static Utilities helpers as extension methods, so callers can write value.Limit(min,
 * max) or list.Shuffle() instead of the static form; every method except the two Squared overloads
 * and ToShortString passes its arguments unchanged to the Utilities method of the same name, with
 * no shared state and no required call order.
 */
using System;
using System.Collections.Generic;

namespace Insight.Common
{
    /// <summary>
    /// The extension-method forms of Utilities helpers.
    /// </summary>
    internal static class UtilityExtensions
    {
        internal static T GetRandomElement<T>(this IList<T> list) { return Utilities.GetRandomElement(list); }

        internal static void Shuffle<T>(this IList<T> list) { Utilities.Shuffle(list); }

        internal static double deg2rad(this double degrees) { return Utilities.deg2rad(degrees); }

        internal static double rad2deg(this double radians) { return Utilities.rad2deg(radians); }

        /// <summary>
        /// Multiplies in double, so 1e200.Squared() overflows to PositiveInfinity rather than
        /// throwing, and 3.0.Squared() gives 9.0.
        /// </summary>
        internal static double Squared(this double x) { return x * x; }

        /// <summary>
        /// Stays in float precision: 2e19f.Squared() is about 4e38, beyond float's range, so it
        /// yields PositiveInfinity.
        /// </summary>
        internal static float Squared(this float x) { return x * x; }

        /// <summary>
        /// Major.Minor.Build, without the revision.
        /// </summary>
        internal static string ToShortString(this Version version) { return version.ToString(3); }

        internal static bool InRange(this double value, double bound1, double bound2) { return Utilities.InRange(value, bound1, bound2); }

        internal static double Limit(this double value, double min, double max) { return Utilities.Limit(value, min, max); }

        internal static float Limit(this float value, float min, float max) { return Utilities.Limit(value, min, max); }

        internal static double LimitAngleToPositiveSingleCycle(this double degrees) { return Utilities.LimitAngleToPositiveSingleCycle(degrees); }

        internal static System.Drawing.Color MakeGrayscale(this System.Drawing.Color color) { return Utilities.MakeGrayscale(color); }

        /// <summary>
        /// Leaving out fraction passes 0.5 to Utilities.Lighten, and the same holds for Darken
        /// below; the default is fixed into each call site when the caller is compiled.
        /// </summary>
        internal static System.Drawing.Color Lighten(this System.Drawing.Color color, double fraction = 0.5) { return Utilities.Lighten(color, fraction); }

        internal static System.Drawing.Color Darken(this System.Drawing.Color color, double fraction = 0.5) { return Utilities.Darken(color, fraction); }
    }
}
