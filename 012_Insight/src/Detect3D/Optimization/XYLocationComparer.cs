/*
 * Treats two locations as equal when their horizontal distance is within a tolerance, ignoring
 * height. With a tolerance of 0.1, points 0.08 apart in x-y are equal even at different heights.
 */
using Insight;
using Insight.Maths;
using System.Collections.Generic;

namespace Detect3D.Optimization
{
    internal class XYLocationComparer : IEqualityComparer<Location>
    {
        internal LengthPoint Tolerance { get; set; }

        internal XYLocationComparer(LengthPoint tolerance)
        {
            Tolerance = new LengthPoint(tolerance);
        }

        public bool Equals(Location x, Location y)
        {
            return x.LocationPoint.XYDistanceTo(y.LocationPoint) <= Tolerance.Value;
        }

        public int GetHashCode(Location obj)
        {
            // A constant hash sends every pair on to Equals, since nearby points have different
            // coordinates.
            return 0;
        }
    }
}
