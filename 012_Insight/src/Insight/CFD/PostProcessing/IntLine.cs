using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// A line of points that intersects perpendicular to a specified cartesian direction.
    /// </summary>
    internal class IntLine
    {
        /// <summary>
        /// All points that this line contains.
        /// </summary>
        internal List<IntPoint> SamplePoints { get; set; }
        /// <summary>
        /// The cartesian direction that this line is perpendicular to.
        /// </summary>
        internal int Direction { get; set; }
        /// <summary>
        /// Whether the direction is positive (+) from the plane's origin.
        /// </summary>
        internal bool Plus { get; set; }
        /// <summary>
        /// Whether this line has points that are inside the polygon or not.
        /// </summary>
        internal bool InPolygon { get; set; }
        /// <summary>
        /// A reference to the previous line (edge) in an ordered set of polygon endpoints.
        /// </summary>
        internal IntLine Previous { get; set; }
        /// <summary>
        /// A reference to the next line (edge) in an ordered set of polygon endpoints.
        /// </summary>
        internal IntLine Next { get; set; }

        internal IntLine(List<CFDStencil> intersectingStencils, Plane plane, int direction, bool plus, float minCoordinate, float maxCoordinate, Func<CFDNode, float> getValue)
        {
            // The count is read once, so stencils appended below are not themselves searched for
            // neighbours. The caller's list is changed in place.
            for (int i = intersectingStencils.Count, ii = 0; ii < i; ii++)
            {
                if (!intersectingStencils[ii].CenterNode.IsInternalBoundary)
                {
                    // Add external-facing boundary stencils to the list, if they're cut by the plane.
                    CFDNode stencilNode = intersectingStencils[ii].GetNode(direction, plus);
                    if (stencilNode != null && stencilNode.IsInternalBoundary && Utilities.InRange(stencilNode.Position[direction], minCoordinate, maxCoordinate))
                    {
                        // Avoid duplicate stencils.
                        CFDStencil existingStencil = intersectingStencils.FirstOrDefault(s => s.CenterNode.Position[direction] == stencilNode.Position[direction]);
                        // Only an external stencil replaces a non-external one. In every other
                        // case the existing entry stays and nothing is added.
                        if (existingStencil != null && existingStencil.CenterNode.IsExternal && !intersectingStencils[ii].CenterNode.IsExternal)
                        {
                            // Replace the non-external stencil's node with the identical external stencil
                            intersectingStencils[ii] = existingStencil;
                        }
                        else if (existingStencil == null)
                        {
                            // No circumstances require replacing, so just add the stencil
                            intersectingStencils.Add(stencilNode.Stencil);
                        }
                    }
                    // This repeats the check on the opposite neighbour. If the entry at ii was
                    // replaced just above, that neighbour is taken from the replacement stencil.
                    stencilNode = intersectingStencils[ii].GetNode(direction, !plus);
                    if (stencilNode != null && stencilNode.IsInternalBoundary && Utilities.InRange(stencilNode.Position[direction], minCoordinate, maxCoordinate))
                    {
                        CFDStencil existingStencil = intersectingStencils.FirstOrDefault(s => s.CenterNode.Position[direction] == stencilNode.Position[direction]);
                        if (existingStencil != null && existingStencil.CenterNode.IsExternal && !intersectingStencils[ii].CenterNode.IsExternal)
                        {
                            intersectingStencils[ii] = existingStencil;
                        }
                        else if (existingStencil == null)
                        {
                            intersectingStencils.Add(stencilNode.Stencil);
                        }
                    }
                }
            }
            SamplePoints = intersectingStencils.Select(s => new IntPoint(plane, s, getValue)).ToList();
            // Direction and Plus must be set before OrderPoints, which sorts by them.
            Direction = direction;
            Plus = plus;
            OrderPoints();
        }

        /// <summary>
        /// The given list is stored, not copied. Direction and Plus keep their defaults, 0 and
        /// false.
        /// </summary>
        internal IntLine(List<IntPoint> points)
        {
            SamplePoints = points;
        }

        internal IntLine(IntPoint p0, IntPoint p1)
            : this(new List<IntPoint> { p0, p1 })
        {
        }

        /// <summary>
        /// The list is stored, not copied, so later changes to it show through.
        /// </summary>
        internal IntLine(List<IntPoint> points, int direction, bool plus)
        {
            SamplePoints = points;
            Direction = direction;
            Plus = plus;
        }

        /// <summary>
        /// Add the minimum and maximum cartesian coordinate points back into this line's <see cref="SamplePoints"/> if they
        /// are missing.
        /// </summary>
        /// <param name="min">The minimum cartesian point in line.</param>
        /// <param name="max">The maximum cartesian point in line.</param>
        /// <param name="plane"></param>
        /// <param name="getValue"></param>
        internal void CheckBounds(CFDNode min, CFDNode max, Plane plane, Func<CFDNode, float> getValue)
        {
            // Matching uses exact float equality on the Direction coordinate. min goes to the
            // front and max to the end without re-sorting, so the points must already run from min
            // to max.
            if (!SamplePoints.Any(p => p.Position[Direction] == min.Position[Direction]))
            {
                SamplePoints.Insert(0, new IntPoint(plane, min.Stencil, getValue));
            }
            if (!SamplePoints.Any(p => p.Position[Direction] == max.Position[Direction]))
            {
                SamplePoints.Add(new IntPoint(plane, max.Stencil, getValue));
            }
        }

        internal bool Contains(IntPoint p)
        {
            // IntPoint does not override ==, so this is a reference match.
            return SamplePoints.Any(sp => sp == p);
        }

        private bool ValidTValue(float t)
        {
            return t > 0 && t < 1;
        }

        /// <summary>
        /// Linear approximation between two point's values for a specified sample point.
        /// </summary>
        /// <param name="v0">The value of the first point.</param>
        /// <param name="v1">The value of the second point.</param>
        /// <param name="value">The value of the point to find the coordinate of.</param>
        /// <returns></returns>
        private float GetTValue(float v0, float v1, float value)
        {
            // When both values are equal, the crossing is placed at p0 if value matches. Otherwise
            // -1 is returned, which the range check rejects.
            if (v0 == v1)
            {
                // Avoid dividing by 0.
                return value == v0 ? 0 : -1;
            }
            // For example, v0 = 2, v1 = 6, value = 3 gives t = 0.25.
            return ((value - v0) / (v1 - v0));
        }

        /// <summary>
        /// Classify a point's value against a range: false if below the minimum, true if above the maximum, null if within.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        private bool? GetSign(IntPoint node, float minValue, float maxValue)
        {
            // Values equal to minValue or maxValue count as within the band.
            if (node.Value < minValue)
            {
                return false;
            }
            else if (node.Value > maxValue)
            {
                return true;
            }
            return null;
        }

        /// <summary>
        /// Get the square of the length between the first and last point of this line.
        /// </summary>
        /// <returns></returns>
        internal float LengthSquared()
        {
            if (SamplePoints.Count <= 1)
            {
                return 0;
            }
            return SamplePoints[0].Position.SquaredDistanceTo(SamplePoints[SamplePoints.Count - 1].Position);
        }

        /// <summary>
        /// Test all sets of values on this line to see if the <paramref name="minValue"/> and <paramref name="maxValue"/> are found
        /// between them. If so, find the given value's spatial coordinate and add it to a printable list of sample points.
        /// </summary>
        /// <param name="minValue">The value to print if it is found.</param>
        /// <param name="maxValue">The value to print if it is found.</param>
        /// <returns></returns>
        internal List<Point3F> GetInterpolatedValuePoints(float minValue, float maxValue)
        {
            List<Point3F> validPoints = new List<Point3F>();
            // Lines whose first and last points coincide produce no points.
            if (SamplePoints.Count > 1 && LengthSquared() > 0)
            {
                IntPoint p0 = null;
                IntPoint p1 = null;
                bool? tri0isPos = null;
                bool? tri1isPos = null;
                Point3F intMin = null;
                Point3F intMax = null;
                for (int i = 0; i < SamplePoints.Count - 1; i++)
                {
                    p0 = SamplePoints[i];
                    p1 = SamplePoints[i + 1];

                    tri0isPos = GetSign(p0, minValue, maxValue);
                    tri1isPos = GetSign(p1, minValue, maxValue);

                    // A first point inside the band starts the output.
                    if (i == 0 && tri0isPos == null)
                    {
                        // First point is between min and max.
                        validPoints.Add(p0.Position);
                    }

                    // We're looking for a point in this set of vertices between the minimum and maximum
                    if (intMin == null && (tri0isPos == false && tri1isPos != false || tri0isPos != false && tri1isPos == false))
                    {
                        // If exactly one of the values is under the minimum, find the t value of that threshold and use it to determine
                        // the intersection between the two points.
                        float tValue = GetTValue(p0.Value, p1.Value, minValue);
                        if (Utilities.InRange(tValue, 0, 1))
                        {
                            // For example, t = 0.25 from p0 at x = 0 to p1 at x = 4 gives x = 1.
                            intMin = ((1 - tValue) * p0.Position) + (tValue * p1.Position);
                        }
                    }
                    // Same test against maxValue. Only the first max crossing is kept.
                    if (intMax == null && (tri0isPos == true && tri1isPos != true || tri0isPos != true && tri1isPos == true))
                    {
                        float tValue = GetTValue(p0.Value, p1.Value, maxValue);
                        if (Utilities.InRange(tValue, 0, 1))
                        {
                            intMax = ((1 - tValue) * p0.Position) + (tValue * p1.Position);
                        }
                    }
                }
                if (intMin != null && intMax != null)
                {
                    // Check order of min/max.
                    double dx1 = SamplePoints[SamplePoints.Count - 1].Position.X - SamplePoints[0].Position.X;
                    double dy1 = SamplePoints[SamplePoints.Count - 1].Position.Y - SamplePoints[0].Position.Y;
                    double dz1 = SamplePoints[SamplePoints.Count - 1].Position.Z - SamplePoints[0].Position.Z;
                    double dx2 = intMax.X - intMin.X;
                    double dy2 = intMax.Y - intMin.Y;
                    double dz2 = intMax.Z - intMin.Z;
                    // A negative dot product means the max crossing comes before the min crossing
                    // along the line. For example, a line running +x with intMin at x = 3 and
                    // intMax at x = 1 gives dx1 > 0 and dx2 = -2, so the two are swapped and
                    // emitted in line order.
                    if ((dx1 * dx2) + (dy1 * dy2) + (dz1 * dz2) < 0)
                    {
                        Point3F temp = intMin;
                        intMin = intMax;
                        intMax = temp;
                    }
                }
                if (intMin != null)
                {
                    validPoints.Add(intMin);
                }
                if (intMax != null)
                {
                    validPoints.Add(intMax);
                }
                // After the loop, p1 and tri1isPos hold the last sample, so the end point is added
                // if it lies in the band.
                if (tri1isPos == null && p1 != null)
                {
                    validPoints.Add(p1.Position);
                }
            }
            return validPoints;
        }
        internal void OrderPoints()
        {
            // Points are sorted ascending along Direction when Plus, descending otherwise. OrderBy
            // is stable, so points with the same coordinate keep their incoming order until the
            // swap below.
            SamplePoints = SamplePoints.OrderBy(p => (Plus ? 1 : -1) * p.Position[Direction]).ToList();
            // Handle parallel slit issue.
            if (SamplePoints.Count > 3)
            {
                // i runs from 1 to Count - 3, so i - 1 and i + 2 are always valid indices.
                for (int i = 1; i < SamplePoints.Count - 2; i++)
                {
                    if (SamplePoints[i].Position[Direction] == SamplePoints[i + 1].Position[Direction])
                    {
                        // Two points share a coordinate, for example both faces of a thin slit.
                        // They are swapped when their neighbour links show that i + 1 attaches
                        // back to i - 1 and i attaches forward to i + 2.
                        if (SamplePoints[i + 1].ContainingStencil.GetNode(Direction, !Plus) == SamplePoints[i - 1].ContainingStencil.CenterNode &&
                            SamplePoints[i].ContainingStencil.GetNode(Direction, Plus) == SamplePoints[i + 2].ContainingStencil.CenterNode)
                        {
                            IntPoint temp = SamplePoints[i];
                            SamplePoints[i] = SamplePoints[i + 1];
                            SamplePoints[i + 1] = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the first point that's been sampled on this interpolation line, if one exists.
        /// </summary>
        /// <returns></returns>
        internal IntPoint FirstPoint()
        {
            if (SamplePoints.Count > 0)
            {
                return SamplePoints[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the last point that's been sampled on this interpolation line, if one exists.
        /// </summary>
        /// <returns></returns>
        internal IntPoint LastPoint()
        {
            if (SamplePoints.Count > 0)
            {
                return SamplePoints[SamplePoints.Count - 1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true if the first point of this line lies on an internal boundary.
        /// </summary>
        /// <returns></returns>
        internal bool StartsWithInternalBoundary()
        {
            if (SamplePoints.Count > 0)
            {
                return SamplePoints[0].IsInternalBoundary;
            }
            else
            {
                return false;
            }
        }

        internal bool IsGoodStartPoint()
        {
            // The line must contain external points, start on an internal boundary, and step off
            // it at the second point.
            return SamplePoints.Count > 1 && HasExternalPoints() && SamplePoints[0].IsInternalBoundary && !SamplePoints[1].IsInternalBoundary;
        }

        internal bool HasExternalPoints()
        {
            return SamplePoints.Any(p => p.IsExternal);
        }

        internal bool EndsWithInternalBoundary()
        {
            if (SamplePoints.Count > 0)
            {
                return SamplePoints[SamplePoints.Count - 1].IsInternalBoundary;
            }
            else
            {
                return false;
            }
        }

        internal bool HasInternalBoundaries()
        {
            return SamplePoints.Any(p => p.IsInternalBoundary);
        }

        /// <summary>
        /// Returns true if the cast line's FirstStencil matches the stencil of this line's last point.
        /// </summary>
        /// <param name="another"></param>
        /// <returns></returns>
        internal bool ConnectsTo(IntLine another)
        {
            IntPoint last = LastPoint();
            return last != null && last.ContainingStencil == another.FirstStencil();
        }

        /// <summary>
        /// Run the criteria provided on this line's cast <see cref="Previous"/> line, or its previous line, until hitting itself again
        /// returns the first that gets a true value from the criteria, or null if no matches are found.
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        internal IntLine GetPrevious(Func<IntLine, bool> criteria)
        {
            // The walk stops at a null link for an open chain, or on returning to this line after
            // a full ring. The criteria are never applied to this line itself. Null is returned
            // when nothing matches.
            IntLine iter = Previous;
            while (iter != null && iter != this && !criteria(iter))
            {
                iter = iter.Previous;
            }
            return iter != this ? iter : null;
        }

        internal IntLine GetNext(Func<IntLine, bool> criteria)
        {
            // Same walk as GetPrevious, following Next instead.
            IntLine iter = Next;
            while (iter != null && iter != this && !criteria(iter))
            {
                iter = iter.Next;
            }
            return iter != this ? iter : null;
        }

        /// <summary>
        /// Get a reference to the stencil that has this line's first point.
        /// </summary>
        /// <returns></returns>
        internal CFDStencil FirstStencil()
        {
            IntPoint p = FirstPoint();
            return p?.ContainingStencil;
        }

        /// <summary>
        /// Split this line into an ordered set of monotonic new IntLines, i.e. lines that are increasing or decreasing in
        /// local value from beginning to end.
        /// </summary>
        /// <returns></returns>
        internal List<IntLine> GenerateMonotonicSegments()
        {
            // The fast path returns this line itself, not a copy. A line with fewer than two
            // points gives an empty list.
            if (IsMonotonic() && !HasInternalBoundaries())
            {
                return SamplePoints.Count > 1 ? new List<IntLine> { this } : new List<IntLine>();
            }
            // First, split lines at the locations of internal boundaries.
            List<List<IntPoint>> splitLines = new List<List<IntPoint>>();
            List<IntPoint> current = new List<IntPoint>();
            for (int i = 0; i < SamplePoints.Count; i++)
            {
                current.Add(SamplePoints[i]);
                // && binds tighter than ||. A boundary point ends the current piece and also
                // starts the next, so pieces share it. For example, A, B(boundary), C becomes
                // [A,B] and [B,C]. The Count > 1 check stops a leading boundary point from closing
                // a one-point piece.
                if (current.Count > 1 && SamplePoints[i].IsInternalBoundary || i == SamplePoints.Count - 1)
                {
                    splitLines.Add(current);
                    if (i < SamplePoints.Count - 1)
                    {
                        current = new List<IntPoint> { SamplePoints[i] };
                    }
                }
            }

            // Then, split lines at the locations of local extrema.
            List<IntLine> monotonicLines = new List<IntLine>();
            List<IntPoint> currentSegment = new List<IntPoint>();
            bool? direction = null;
            for (int j = 0; j < splitLines.Count; j++)
            {
                current = splitLines[j];
                direction = null;
                currentSegment = new List<IntPoint>();
                for (int i = 0; i < current.Count; i++)
                {
                    if (direction == null)
                    {
                        // We've only got 1 point, so far, find the direction for the next point.
                        currentSegment.Add(current[i]);
                        // Direction stays null while the values are equal, so a flat start is
                        // absorbed until the first change.
                        if (currentSegment.Count > 1)
                        {
                            direction = IntPoint.CompareValue(currentSegment[0], currentSegment[currentSegment.Count - 1]);
                        }
                    }
                    else
                    {
                        bool? nextDirection = IntPoint.CompareValue(currentSegment[currentSegment.Count - 1], current[i]);
                        // Equal neighbouring values never break a segment.
                        if (nextDirection == null || nextDirection == direction)
                        {
                            currentSegment.Add(current[i]);
                        }
                        else
                        {
                            monotonicLines.Add(new IntLine(currentSegment, Direction, Plus));
                            // Add one point that was shared between the old and new segment.
                            currentSegment = new List<IntPoint> { current[i - 1], current[i] };
                            direction = IntPoint.CompareValue(currentSegment[0], currentSegment[1]);
                        }
                    }

                    if (i == current.Count - 1)
                    {
                        monotonicLines.Add(new IntLine(currentSegment, Direction, Plus));
                    }
                }
            }
            return monotonicLines;
        }

        internal bool EquivalentTo(IntLine another)
        {
            if (SamplePoints.Count == another.SamplePoints.Count)
            {
                for (int i = 0; i < SamplePoints.Count; i++)
                {
                    // Stencils are compared in order, so a reversed line is not equivalent.
                    if (SamplePoints[i].ContainingStencil != another.SamplePoints[i].ContainingStencil)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Test whether a given pair of start/end points is equivalent to the start and end points of this line.
        /// </summary>
        /// <param name="p0">A point on this line.</param>
        /// <param name="p1">A point on this line.</param>
        /// <param name="includeReverse">Whether to check for p0 and p1 in the opposite direction.</param>
        /// <returns></returns>
        internal bool EquivalentTo(IntPoint p0, IntPoint p1, bool includeReverse = true)
        {
            // Only the end stencils are compared. The recursive call passes false, so the reverse
            // is tried once. SamplePoints must be non-empty.
            if (SamplePoints[0].ContainingStencil == p0.ContainingStencil && SamplePoints.Last().ContainingStencil == p1.ContainingStencil)
            {
                return true;
            }
            if (includeReverse)
            {
                return EquivalentTo(p1, p0, false);
            }
            return false;
        }

        /// <summary>
        /// Returns true if there is no point where both sides increase and decrease from the previous point's value.
        /// </summary>
        /// <returns></returns>
        internal bool IsMonotonic()
        {
            // Zero, one or two points always count as monotonic.
            if (SamplePoints.Count <= 2)
            {
                return true;
            }
            bool? direction = null;
            bool? nextDirection;
            for (int i = 1; i < SamplePoints.Count; i++)
            {
                nextDirection = IntPoint.CompareValue(SamplePoints[i - 1], SamplePoints[i]);
                if (direction != null)
                {
                    // Equal neighbours are ignored. Only a real change of direction fails the
                    // test.
                    if (nextDirection != null && nextDirection != direction)
                    {
                        return false;
                    }
                }
                else if (nextDirection != null)
                {
                    direction = nextDirection;
                }
            }
            return true;
        }

        public override string ToString()
        {
            int count = SamplePoints.Count;
            return count.ToString() + " point" + (count > 1 ? "s" : "") + ", " + (IsMonotonic() ? "Monotonic" : "Non-Monotonic");
        }

        /// <summary>
        /// Establish a two-way doubly-linked list from the set of lines.
        /// </summary>
        /// <param name="edges"></param>
        internal static void MakeCyclicConnections(List<IntLine> edges)
        {
            // Each edge links to its neighbours with wraparound. An empty list is a no-op, and a
            // single edge links to itself.
            for (int i = 0; i < edges.Count; i++)
            {
                int next = i + 1;
                int previous = i - 1;
                if (next == edges.Count)
                {
                    next = 0;
                }
                if (previous < 0)
                {
                    previous = edges.Count - 1;
                }
                edges[i].Next = edges[next];
                edges[i].Previous = edges[previous];
            }
        }
    }

    internal class LineCompareByPoints : IEqualityComparer<IntLine>
    {
        public bool Equals(IntLine a, IntLine b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            // Points are compared by stencil, in order. If a has no points, only the same instance
            // is equal.
            if (a.SamplePoints.Count > 0 && a.SamplePoints.Count == b.SamplePoints.Count)
            {
                PointCompareByStencil comparer = new PointCompareByStencil();
                for (int i = 0; i < a.SamplePoints.Count; i++)
                {
                    if (!comparer.Equals(a.SamplePoints[i], b.SamplePoints[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            else if (a.SamplePoints.Count == 0)
            {
                return a.Equals(b);
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(IntLine obj)
        {
            // Lines with points are equal only when their point counts match; empty lines are equal only to themselves.
            return obj.SamplePoints.Count > 0 ? obj.SamplePoints.Count : obj.GetHashCode();
        }
    }

    internal class LineCompareByPointPosition : IEqualityComparer<IntLine>
    {
        public bool Equals(IntLine a, IntLine b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            // Points are compared by exact position, in order. If a has no points, only the same
            // instance is equal.
            if (a.SamplePoints.Count > 0 && a.SamplePoints.Count == b.SamplePoints.Count)
            {
                PointCompareByPosition comparer = new PointCompareByPosition();
                for (int i = 0; i < a.SamplePoints.Count; i++)
                {
                    if (!comparer.Equals(a.SamplePoints[i], b.SamplePoints[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            else if (a.SamplePoints.Count == 0)
            {
                return a.Equals(b);
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(IntLine obj)
        {
            // Lines with points are equal only when their point counts match; empty lines are equal only to themselves.
            return obj.SamplePoints.Count > 0 ? obj.SamplePoints.Count : obj.GetHashCode();
        }
    }
}
