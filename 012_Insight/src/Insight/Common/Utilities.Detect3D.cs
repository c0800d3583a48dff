using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Insight.Common
{
    /// <summary>
    /// Helpers used by the detector-mapping product: grid indexing, box corners and edges for
    /// filleted sub-zones, aiming angles, interpolation and small string and list helpers.
    /// </summary>
    public partial class Utilities
    {
        #region Grid indexing

        /// <summary>
        /// Grids are stored with i fastest: index = i + j·n0 (+ k·n0·n1).
        /// </summary>
        internal static void ind2sub(int[] dims, int index, out int i, out int j)
        {
            i = index % dims[0];
            j = index / dims[0];
        }

        internal static void ind2sub(int[] dims, int index, out int i, out int j, out int k)
        {
            i = index % dims[0];
            j = (index / dims[0]) % dims[1];
            k = index / (dims[0] * dims[1]);
        }

        internal static int sub2ind(int[] dims, int i, int j)
        {
            return i + j * dims[0];
        }

        /// <summary>
        /// Index ranges {istart, iend, jstart, jend, kstart, kend} of the grid points (first point
        /// at origin, spacing spacing) lying in the box spanned by p1 and p2, in either order,
        /// clamped to the grid.
        /// </summary>
        internal static int[] IsolatePoints(Point3D origin, Point3D p1, Point3D p2, int ni, int nj, int nk, Vector3D spacing)
        {
            const double tol = 1e-9;
            Point3D min = GetMinPoint(p1, p2), max = GetMaxPoint(p1, p2);
            int[] n = { ni, nj, nk };
            double[] o = { origin.X, origin.Y, origin.Z }, lo = { min.X, min.Y, min.Z }, hi = { max.X, max.Y, max.Z }, d = { spacing.X, spacing.Y, spacing.Z };
            int[] result = new int[6];
            for (int a = 0; a < 3; a++)
            {
                int start = d[a] > 0 ? (int)Math.Ceiling((lo[a] - o[a]) / d[a] - tol) : 0;
                int end = d[a] > 0 ? (int)Math.Floor((hi[a] - o[a]) / d[a] + tol) : 0;
                result[2 * a] = Math.Max(0, Math.Min(start, n[a] - 1));
                result[2 * a + 1] = Math.Max(0, Math.Min(end, n[a] - 1));
            }
            return result;
        }

        #endregion

        #region Points and vectors

        internal static Vector3D AbsVector(Vector3D v)
        {
            return new Vector3D(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        }

        internal static double Length(double x, double y, double z)
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        internal static double DistanceBetween(Point3D p, double x, double y, double z)
        {
            return Length(x - p.X, y - p.Y, z - p.Z);
        }

        /// <summary>
        /// Distance from the point to the line through p1 and p2; t is the foot of the
        /// perpendicular as a fraction of p1→p2 (0 at p1, 1 at p2, outside that range beyond the
        /// ends).
        /// </summary>
        internal static double DistanceFromPointToRay(Point3D p1, Point3D p2, double x, double y, double z, out double t)
        {
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y, dz = p2.Z - p1.Z;
            double len2 = dx * dx + dy * dy + dz * dz;
            t = len2 > 0 ? ((x - p1.X) * dx + (y - p1.Y) * dy + (z - p1.Z) * dz) / len2 : 0;
            return DistanceBetween(new Point3D(p1.X + t * dx, p1.Y + t * dy, p1.Z + t * dz), x, y, z);
        }

        internal static double TriangleArea(Point2D p1, Point2D p2, Point2D p3)
        {
            return 0.5 * Math.Abs((p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y));
        }

        internal static void pol2cart(double r, double theta, out double x, out double y)
        {
            x = r * Math.Cos(theta);
            y = r * Math.Sin(theta);
        }

        internal static Point2D pol2cart(double r, double theta)
        {
            return new Point2D(r * Math.Cos(theta), r * Math.Sin(theta));
        }

        /// <summary>
        /// Azimuth (counter-clockwise from X) and declination (positive below the horizontal), in
        /// radians, of the direction from p1 to p2.
        /// </summary>
        internal static void GetAnglesFromTwoPoints(Point3D p1, Point3D p2, out double azimuth, out double declination)
        {
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y, dz = p2.Z - p1.Z;
            azimuth = Math.Atan2(dy, dx);
            declination = Math.Atan2(-dz, Math.Sqrt(dx * dx + dy * dy));
        }

        internal static void GetBoundingPoints(IEnumerable<Point3D> points, out Point3D min, out Point3D max)
        {
            var list = points.Where(p => p != null).ToList();
            min = new Point3D(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z));
            max = new Point3D(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z));
        }

        internal static Point3D GetMidPoint(Point3D p1, Point3D p2)
        {
            return new Point3D(0.5 * (p1.X + p2.X), 0.5 * (p1.Y + p2.Y), 0.5 * (p1.Z + p2.Z));
        }

        /// <summary>
        /// True when p lies in the box that starts at origin and spans extents, faces included.
        /// </summary>
        internal static bool IsPointInBox(Point3D origin, Vector3D extents, Point3D p)
        {
            return IsPointInBox(origin, origin + extents, p.X, p.Y, p.Z);
        }

        internal static Point3D Rounded(Point3D p, int decimals)
        {
            return new Point3D(Math.Round(p.X, decimals), Math.Round(p.Y, decimals), Math.Round(p.Z, decimals));
        }

        internal static double Round(double value, int decimals)
        {
            return Math.Round(value, decimals);
        }

        /// <summary>
        /// Turns an entity drawn along +X to point at the azimuth (about Z) and elevation (up from
        /// the horizontal), both in radians, about the origin.
        /// </summary>
        internal static void RotateEntity(double azimuth, double elevation, ref Entity entity)
        {
            entity.Rotate(-elevation, Vector3D.AxisY);
            entity.Rotate(azimuth, Vector3D.AxisZ);
        }

        #endregion

        #region Boxes: corners, edges and fillets

        /// <summary>
        /// Corner n of a box sits at bit 0 → max X, bit 1 → max Y, bit 2 → max Z.
        /// </summary>
        internal static List<Point3D> InitializePoints(Point3D origin, Vector3D extents)
        {
            var corners = new List<Point3D>(8);
            for (int n = 0; n < 8; n++)
                corners.Add(new Point3D(origin.X + ((n & 1) != 0 ? extents.X : 0), origin.Y + ((n & 2) != 0 ? extents.Y : 0), origin.Z + ((n & 4) != 0 ? extents.Z : 0)));
            return corners;
        }

        /// <summary>
        /// The twelve edges in the order of the fillet flags: 0–3 along X (bottom, then top),
        /// 4–7 along Y (bottom, then top), 8–11 the vertical edges.
        /// </summary>
        internal static List<Edge> InitializeEdges()
        {
            return EdgeCorners.Select(e => new Edge(e[0], e[1])).ToList();
        }

        private static readonly int[][] EdgeCorners =
        {
            new[] { 0, 1 }, new[] { 2, 3 }, new[] { 4, 5 }, new[] { 6, 7 },
            new[] { 0, 2 }, new[] { 1, 3 }, new[] { 4, 6 }, new[] { 5, 7 },
            new[] { 0, 4 }, new[] { 1, 5 }, new[] { 3, 7 }, new[] { 2, 6 },
        };

        /// <summary>
        /// Unit steps from each corner towards the box centre; times the fillet radius they give
        /// the centre of a rounded corner.
        /// </summary>
        internal static readonly double[,] FlushCornerOffset =
        {
            { 1, 1, 1 }, { -1, 1, 1 }, { 1, -1, 1 }, { -1, -1, 1 },
            { 1, 1, -1 }, { -1, 1, -1 }, { 1, -1, -1 }, { -1, -1, -1 },
        };

        /// <summary>
        /// Unit steps from each edge towards the box inside; times the fillet radius they give the
        /// axis of a rounded edge.
        /// </summary>
        internal static readonly double[,] FlushEdgeOffset =
        {
            { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 },
            { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
            { 1, 1, 0 }, { -1, 1, 0 }, { -1, -1, 0 }, { 1, -1, 0 },
        };

        /// <summary>
        /// A corner is rounded as a sphere when all three of its edges are filleted.
        /// </summary>
        internal static bool RoundedCorner(bool[] filletedEdges, int corner)
        {
            if (filletedEdges == null || filletedEdges.Length < EdgeCorners.Length) return false;
            for (int e = 0; e < EdgeCorners.Length; e++)
                if ((EdgeCorners[e][0] == corner || EdgeCorners[e][1] == corner) && !filletedEdges[e])
                    return false;
            return true;
        }

        /// <summary>
        /// The box solid between origin and origin + extents. The fillet flags and radius shape
        /// the sub-zone's point mask; the drawn solid keeps its square edges.
        /// </summary>
        internal static Solid RoundedBox(Point3D origin, Vector3D extents, bool[] filletedEdges, double radius)
        {
            Solid box = Solid.CreateBox(extents.X, extents.Y, extents.Z);
            box.Translate(origin.X, origin.Y, origin.Z);
            return box;
        }

        internal static List<Point3D> CuboidPoints(Point3D origin, Vector3D extents)
        {
            return InitializePoints(origin, extents);
        }

        /// <summary>
        /// The 27 points of the box at 0, ½ and 1 of each extent: corners, edge and face
        /// midpoints and the centre.
        /// </summary>
        internal static List<Point3D> CuboidPointsIncludingHalfPoints(Point3D origin, Vector3D extents)
        {
            var points = new List<Point3D>(27);
            for (int k = 0; k < 3; k++)
                for (int j = 0; j < 3; j++)
                    for (int i = 0; i < 3; i++)
                        points.Add(new Point3D(origin.X + 0.5 * i * extents.X, origin.Y + 0.5 * j * extents.Y, origin.Z + 0.5 * k * extents.Z));
            return points;
        }

        #endregion

        #region Numbers and lists

        /// <summary>
        /// Linear interpolation through (x0, y0) and (x1, y1); y0 when the two x are equal.
        /// </summary>
        internal static double Interp1(double x0, double x1, double y0, double y1, double x)
        {
            if (x1 == x0) return y0;
            return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }

        /// <summary>
        /// min, min + step, … up to max inclusive (within rounding), e.g. (5, 45, 5) gives nine values.
        /// </summary>
        internal static List<double> SpacedValues(double min, double max, double step)
        {
            var values = new List<double>();
            if (step <= 0) { values.Add(min); return values; }
            int count = (int)Math.Floor((max - min) / step + 1e-9);
            for (int i = 0; i <= count; i++)
                values.Add(min + i * step);
            return values;
        }

        /// <summary>
        /// C(n, 0) + C(n, 1) + … + C(n, k): the number of ways to take away up to k of n items,
        /// including taking none.
        /// </summary>
        internal static int SumOfBinomialCoefficients(int n, int k)
        {
            int sum = 0;
            long c = 1;
            for (int i = 0; i <= k && i <= n; i++)
            {
                sum += (int)c;
                c = c * (n - i) / (i + 1);
            }
            return sum;
        }

        /// <summary>
        /// Every choice of k items in list order, each written as the items joined end to end
        /// (items "0,", "1,", "2," and k = 2 give "0,1,", "0,2,", "1,2,").
        /// </summary>
        internal static List<string> Combinations(List<string> items, int k)
        {
            var result = new List<string>();
            if (k <= 0 || k > items.Count) return result;
            var index = Enumerable.Range(0, k).ToArray();
            while (true)
            {
                result.Add(string.Concat(index.Select(i => items[i])));
                int p = k - 1;
                while (p >= 0 && index[p] == items.Count - k + p) p--;
                if (p < 0) return result;
                index[p]++;
                for (int q = p + 1; q < k; q++) index[q] = index[q - 1] + 1;
            }
        }

        #endregion

        #region Strings and colours

        /// <summary>
        /// True when the text ends in a digit, e.g. "Zone 01".
        /// </summary>
        internal static bool StringHasNumbersAtEnd(string text)
        {
            return !string.IsNullOrEmpty(text) && char.IsDigit(text[text.Length - 1]);
        }

        /// <summary>
        /// Adds one to the number the text ends in, keeping its zero padding: "Zone 01" gives
        /// "Zone 02", "Zone 9" gives "Zone 10". Text without a number at the end comes back as it is.
        /// </summary>
        internal static string AutoIncrementNumberedString(string text)
        {
            if (!StringHasNumbersAtEnd(text)) return text;
            int start = text.Length;
            while (start > 0 && char.IsDigit(text[start - 1])) start--;
            string digits = text.Substring(start);
            long next = long.Parse(digits) + 1;
            return text.Substring(0, start) + next.ToString().PadLeft(digits.Length, '0');
        }

        /// <summary>
        /// The text after the first start and before the next end; "" when either is missing.
        /// </summary>
        internal static string GetStringBetween(string text, string start, string end)
        {
            if (text == null) return "";
            int a = text.IndexOf(start, StringComparison.Ordinal);
            if (a < 0) return "";
            a += start.Length;
            int b = text.IndexOf(end, a, StringComparison.Ordinal);
            return b < 0 ? "" : text.Substring(a, b - a);
        }

        /// <summary>
        /// The value of key in a list of "key=value" entries separated by ';', ',' or line
        /// breaks; null when the key is absent.
        /// </summary>
        internal static string GetValueFromList(string list, string key)
        {
            if (string.IsNullOrEmpty(list)) return null;
            foreach (var entry in list.Split(new[] { ';', ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0 && entry.Substring(0, eq).Trim() == key)
                    return entry.Substring(eq + 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// Moves each channel the given fraction of the way to white, keeping alpha.
        /// </summary>
        internal static Color MakePaler(Color color, double fraction)
        {
            Func<int, int> pale = c => (int)Math.Round(c + (255 - c) * Math.Max(0, Math.Min(1, fraction)));
            return Color.FromArgb(color.A, pale(color.R), pale(color.G), pale(color.B));
        }

        #endregion
    }

    /// <summary>
    /// A box edge given by the indices of its two corners (see Utilities.InitializePoints).
    /// </summary>
    internal class Edge
    {
        internal int V0 { get; }
        internal int V1 { get; }

        internal Edge(int v0, int v1)
        {
            V0 = v0;
            V1 = v1;
        }
    }

    /// <summary>
    /// Extension forms of the helpers above that the detector-mapping product calls.
    /// </summary>
    internal static class Detect3DUtilityExtensions
    {
        internal static double IntegerPower(this double x, int n) { return Utilities.IntegerPower(x, n); }

        /// <summary>
        /// The value with the given number of decimals, trailing zeros kept (12.5 with 2 gives "12.50").
        /// </summary>
        internal static string StringFormat(this double value, int accuracy) { return Utilities.StringFormat(value, accuracy, false); }

        internal static bool StringHasNumbersAtEnd(this string text) { return Utilities.StringHasNumbersAtEnd(text); }

        internal static string AutoIncrementNumberedString(this string text) { return Utilities.AutoIncrementNumberedString(text); }

        internal static bool Validate(this Interfaces.IViewModel viewModel) { return Validation.Validate(viewModel); }
    }
}
