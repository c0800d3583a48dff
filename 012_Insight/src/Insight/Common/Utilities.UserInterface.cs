using devDept.Geometry;

namespace Insight.Common
{
    public partial class Utilities
    {
        internal static int Min3(int a, int b, int c) { return System.Math.Min(a, System.Math.Min(b, c)); }
        internal static int Max3(int a, int b, int c) { return System.Math.Max(a, System.Math.Max(b, c)); }

        internal static double DotProduct(Vector3D v, double x, double y, double z) { return v.X * x + v.Y * y + v.Z * z; }

        /// <summary>
        /// Whether two screen rectangles, each given by its min and max corner, overlap (touching
        /// counts).
        /// </summary>
        internal static bool BoxOverlap2D(Point2D min1, Point2D max1, Point2D min2, Point2D max2)
        {
            return min1.X <= max2.X && min2.X <= max1.X && min1.Y <= max2.Y && min2.Y <= max1.Y;
        }

        /// <summary>
        /// Whether the outer rectangle holds the whole inner one.
        /// </summary>
        internal static bool BoxContainsAnother(Point2D outerMin, Point2D outerMax, Point2D innerMin, Point2D innerMax)
        {
            return outerMin.X <= innerMin.X && innerMax.X <= outerMax.X && outerMin.Y <= innerMin.Y && innerMax.Y <= outerMax.Y;
        }
    }
}
