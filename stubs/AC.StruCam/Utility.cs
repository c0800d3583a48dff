// Stand-in for the helpers of the outside steel CAM library (AC.StruCam.Utility): DSTV face
// letters and the centre of an arc through two points.
using System;

namespace AC.StruCam.Utility
{
    public static class Utility
    {
        /// <summary>DSTV face letter: o top flange, u bottom flange, v front (web), h back.</summary>
        public static bool ConvertFaceToDSTVFace(char code, out Face face)
        {
            switch (code)
            {
                case 'o': face = Face.TOP; return true;
                case 'u': face = Face.BOTTOM; return true;
                case 'v': face = Face.LEFT; return true;
                case 'h': face = Face.RIGHT; return true;
                default: face = Face.UNKNOWN; return false;
            }
        }
    }

    public static class Geometry
    {
        /// <summary>
        /// Centre of the arc of the given radius from (x1, y1) to (x2, y2): a positive radius turns
        /// anticlockwise (centre left of the chord), a negative one clockwise. False when the points
        /// are further apart than the diameter; the centre is then the chord's middle.
        /// </summary>
        public static bool FindCentreFromRadiusAndTwoPoints(double x1, double y1, double x2, double y2, double radius, out double cx, out double cy)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double chord = Math.Sqrt(dx * dx + dy * dy);
            cx = 0.5 * (x1 + x2);
            cy = 0.5 * (y1 + y2);
            if (chord < 1e-9) return false;
            double h2 = radius * radius - 0.25 * chord * chord;
            if (h2 < -1e-6) return false;
            double h = Math.Sign(radius) * Math.Sqrt(Math.Max(h2, 0.0));
            cx -= h * dy / chord;
            cy += h * dx / chord;
            return true;
        }
    }
}
