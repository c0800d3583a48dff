namespace Sutherland
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Clipping of a polygon by a convex polygon (Sutherland–Hodgman) and polygon areas, in the plane.
    /// </summary>
    public static class SutherlandHodgman
    {
        /// <summary>
        /// The part of subjectPoly inside the convex polygon clipPoly (either orientation);
        /// empty when they do not overlap.
        /// </summary>
        public static Point[] GetIntersectedPolygon(Point[] subjectPoly, Point[] clipPoly)
        {
            double orientation = Math.Sign(SignedArea(clipPoly));
            var output = new List<Point>(subjectPoly);
            for (int i = 0; i < clipPoly.Length && output.Count > 0; i++)
            {
                Point a = clipPoly[i], b = clipPoly[(i + 1) % clipPoly.Length];
                var input = output;
                output = new List<Point>();
                for (int j = 0; j < input.Count; j++)
                {
                    Point p = input[j], q = input[(j + 1) % input.Count];
                    double sp = orientation * Side(a, b, p), sq = orientation * Side(a, b, q);
                    if (sp >= 0)
                        output.Add(p);
                    if ((sp >= 0) != (sq >= 0))
                    {
                        double t = sp / (sp - sq);
                        output.Add(new Point(p.X + t * (q.X - p.X), p.Y + t * (q.Y - p.Y)));
                    }
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// The area enclosed by the polygon (shoelace formula), whatever its orientation.
        /// </summary>
        public static double GetPolygonArea(Point[] polygon)
        {
            return Math.Abs(SignedArea(polygon));
        }

        private static double SignedArea(Point[] polygon)
        {
            double sum = 0;
            for (int i = 0; i < polygon.Length; i++)
            {
                Point p = polygon[i], q = polygon[(i + 1) % polygon.Length];
                sum += p.X * q.Y - q.X * p.Y;
            }
            return 0.5 * sum;
        }

        // Positive when p lies left of the directed line a→b.
        private static double Side(Point a, Point b, Point p)
        {
            return (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
        }
    }
}
