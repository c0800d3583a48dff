/*
 * Static properties holding the geometry list and chord error for a simplification.
 */
using System.Collections.Generic;

namespace Insight.Geometry
{
    internal static class SimplificationParameters
    {
        internal static List<Geometry> GeometryToSimplify { get; set; }

        internal static double ChordError { get; set; }
    }
}
