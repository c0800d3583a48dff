/*
 * Stores a compact snapshot of a flame detector's position and calculation settings, tagged with
 * the generation in which it was last used. Equals tells whether a live detector still matches the
 * snapshot.
 */
using Detect3D.FireMapping;
using Insight.Common;
using Insight.Maths;

namespace Detect3D.Optimization
{
    internal class CompressedFlameDetector
    {
        internal LengthPoint3D Origin { get; set; }
        internal double Elevation { get; set; }
        internal double Azimuth { get; set; }
        internal double Resolution { get; set; }
        internal int NumRefinements { get; set; }
        internal FlameDetectorModel Model { get; set; }
        internal object CustomData {get;set;}
        internal int LastUsed { get; set; }

        internal CompressedFlameDetector(FlameDetector d, int generation)
        {
            Origin = new LengthPoint3D(d.Origin);
            Elevation = d.Elevation;
            Azimuth = d.Azimuth;
            Resolution = d.Resolution;
            NumRefinements = d.NumRefinements;
            Model = d.Model;
            // The deep clone means later changes to the detector's custom data leave the snapshot
            // unchanged.
            CustomData = Utilities.DeepClone(d.CustomData);
            LastUsed = generation;

        }

        /// <summary>
        /// Compares exactly on origin, angles, resolution, refinements and model; CustomData and
        /// LastUsed play no part.
        /// </summary>
        public bool Equals(FlameDetector d)
        {
            return Origin.X == d.Origin.X && Origin.Y == d.Origin.Y && Origin.Z == d.Origin.Z &&
                Elevation == d.Elevation && Azimuth == d.Azimuth &&
                Resolution == d.Resolution && NumRefinements == d.NumRefinements &&
                Model == d.Model;

        }

    }
}
