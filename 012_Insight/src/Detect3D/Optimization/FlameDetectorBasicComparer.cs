/*
 * Matches flame detectors on exact origin coordinates, declination, azimuth, resolution,
 * refinement count and model, ignoring any other properties. The hash uses only the origin, which
 * is one of the compared fields.
 */
using Detect3D.FireMapping;
using System.Collections.Generic;

namespace Detect3D.Optimization
{
    internal class FlameDetectorBasicComparer : IEqualityComparer<FlameDetector>
    {
        public bool Equals(FlameDetector x, FlameDetector y)
        {
            return x.Origin.X == y.Origin.X && x.Origin.Y == y.Origin.Y && x.Origin.Z == y.Origin.Z &&
                x.Declination == y.Declination && x.Azimuth == y.Azimuth &&
                x.Resolution == y.Resolution && x.NumRefinements == y.NumRefinements &&
                x.Model == y.Model;
        }

        public int GetHashCode(FlameDetector obj)
        {
            return obj.Origin.GetHashCode();
        }
    }
}
