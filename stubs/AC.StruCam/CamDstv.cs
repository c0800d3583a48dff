// Stand-in for the DSTV post-processor of the outside steel CAM library (AC.CamDstv): turns a
// piece's profile back into DSTV contour points and marks the inside corners that get a notch.
using System;
using AC.DSTV;
using AC.StruCam;

namespace AC.CamDstv
{
    public class ParDstv
    {
        public enum NotchVersion { Taylored }

        public NotchVersion DstvNotchVersion { get; set; }
        /// <summary>Corners whose angle between the two edges lies in this range (degrees) get a notch.</summary>
        public double MinimumAngleForNotches { get; set; }
        public double MaximumAngleForNotches { get; set; }
    }

    public class CamDstvPostProcessor
    {
        private const double ANGLETOL = 0.01;

        /// <summary>
        /// Adds the profile's points to the contour on the given face and reference, closed by a
        /// repeat of the first point. A corner that cuts into the material (an inside corner of an
        /// outer contour, an outside corner of an inner one) with an edge angle in the settings'
        /// range becomes a tailored (tapered) notch.
        /// </summary>
        public bool ProcessContourCompositeCurve(ParDstv settings, Profile profile, DimensionReference reference, Face face, DstvContour contour)
        {
            var points = profile.ProfilePoints;
            int count = points.Count;
            if (count < 3) return false;

            bool inner = profile.ProfileTypeSetting == Profile.ProfileType.Internal;
            contour.Face = face;
            contour.TypeOfContour = inner ? DstvContour.ContourType.INTERNAL : DstvContour.ContourType.EXTERNAL;
            int material = profile.ContourDirection * (inner ? -1 : 1);

            for (int i = 0; i <= count; i++)
            {
                ProfilePoint previous = points[(i + count - 1) % count], current = points[i % count], next = points[(i + 1) % count];
                double ax = current.X - previous.X, ay = current.Y - previous.Y;
                double bx = next.X - current.X, by = next.Y - current.Y;
                double cross = ax * by - ay * bx;
                double edgeAngle = 180.0 - Math.Abs(Math.Atan2(cross, ax * bx + ay * by)) * 180.0 / Math.PI;
                bool notch = i < count && cross * material < 0
                             && edgeAngle >= settings.MinimumAngleForNotches - ANGLETOL
                             && edgeAngle <= settings.MaximumAngleForNotches + ANGLETOL;
                contour.ContourPoints.Add(new DstvContourPoint
                {
                    Face = face,
                    X = current.X,
                    Y = current.Y,
                    DimensionReference = reference,
                    Notch = notch ? DstvUtility.NotchType.Tapered : DstvUtility.NotchType.None
                });
            }
            return true;
        }
    }
}
