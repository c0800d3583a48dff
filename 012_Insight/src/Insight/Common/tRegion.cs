using Ear = devDept.Eyeshot.Triangulation.EarClipping;
using Insight.Maths;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Triangulation;

namespace Insight.Common
{
    /// <summary>
    /// A planar closed outline made of index-based segments. It is triangulated by projecting it
    /// onto the two axes least aligned with its normal.
    /// </summary>
    internal class tRegion
    {
        /// <summary>
        /// Segments that make up the region. The vertex index should read in a logical, clock-wise, loop.
        /// </summary>
        internal List<tSegment> Segments { get; set; }

        /// <summary>
        /// The normal vector to the plane of the region.
        /// </summary>
        internal Vector3D Normal { get; set; }

        /// <summary>
        /// Creates an empty region.
        /// </summary>
        internal tRegion()
        {
            Segments = new List<tSegment>();
            Normal = new Vector3D();
        }


        /// <summary>
        /// Creates a region based upon the specified input.
        /// </summary>
        /// <param name="segments">
        /// The list of segments which form the closed loop. This should be in a logical sorted order.
        /// </param>
        /// <param name="normal">
        /// The normal vector to the plane defining the region.
        /// </param>
        internal tRegion(List<tSegment> segments, Vector3D normal)
              : this()
        {
            Segments.AddRange(segments);
            Normal = new Vector3D(normal.X, normal.Y, normal.Z);
        }

        /// <summary>
        /// Triangulates the region using the besed vertex configuration passed as an argument.
        /// </summary>
        /// <param name="vertices">including additional vertices not included in the region</param>
        internal List<InsightTriangle> Triangulate(List<Point3D> vertices)
        {
            // For a closed loop the first vertex is repeated at the end, so n segments give n+1
            // entries, and four entries form a triangle.
            List<int> loopVertices = Loop();

            if (loopVertices.Count <= 3)
            {
                // line or degenerate tri, nothing can be done
                return new List<InsightTriangle>();
            }
            else if (loopVertices.Count == 4)
            {
                return new List<InsightTriangle>(1) { new InsightTriangle(loopVertices[0], loopVertices[1], loopVertices[2]) };
            }

            bool reversed;
            // Projects the loop to 2D and may reverse loopVertices in place, keeping it parallel
            // to loopPoints.
            List<Point2D> loopPoints = GetLoop2DPoints(vertices, loopVertices, out reversed);
            // Drops points closer than 1e-5 to their predecessor and removes the same entries from
            // loopVertices, so the indices stay aligned.
            SimplifyLoop(1e-5, loopPoints, loopVertices);

            Ear earCutter = null;
            // If the ear clipper rejects the outline, the region yields no triangles.
            try
            {
                earCutter = new Ear(loopPoints, null, false);
            }
            catch (Exception)
            {
                return new List<InsightTriangle>();
            }


            List<InsightTriangle> tris = new List<InsightTriangle>();
            earCutter.Triangulate(out Point2D[] meshPoints, out IndexTriangle[] meshTriangles);
            for (int i = 0; i < meshTriangles.Length; i++)
            {
                if (!reversed)
                {
                    // Ear indices refer to loopPoints, and loopVertices maps them back to indices
                    // into vertices.
                    tris.Add(new InsightTriangle(loopVertices[meshTriangles[i].V1], loopVertices[meshTriangles[i].V2], loopVertices[meshTriangles[i].V3]));
                }
                else
                {
                    // The 2D loop was turned counterclockwise, so the winding is flipped back to
                    // match the original vertex order.
                    tris.Add(new InsightTriangle(loopVertices[meshTriangles[i].V3], loopVertices[meshTriangles[i].V2], loopVertices[meshTriangles[i].V1]));
                }
            }
            return tris;
        }

        private void SimplifyLoop(double tol, List<Point2D> points, List<int> vertices)
        {
            // Walks backwards so removals do not shift unchecked points. It stops once four points
            // remain, a triangle plus its closing point.
            for (int i = points.Count - 1; i >= 1; i--)
            {
                if (points.Count <= 4)
                {
                    break;
                }

                if (Vector2D.Subtract(points[i], points[i - 1]).Length <= tol)
                {
                    points.RemoveAt(i);
                    vertices.RemoveAt(i);
                }
            }
        }

        private List<Point2D> GetLoop2DPoints(List<Point3D> vertices, List<int> loopVertices, out bool reversed)
        {
            List<Point2D> loopPoints = new List<Point2D>(this.Segments.Count);
            int[] dirs = new int[] { 0, 1, 2 };
            double[] absNorm = new double[3] { Math.Abs(Normal.X), Math.Abs(Normal.Y), Math.Abs(Normal.Z) };
            // Sorts the axis indices by the size of the normal's components. The first two are
            // kept for the projection, which drops the dominant axis.
            Array.Sort(absNorm, dirs);
            // When the Y axis is dropped, the plane is read as (Z, X) instead of (X, Z).
            if (dirs[0] == 0 && dirs[1] == 2)
            {
                dirs[0] = 2;
                dirs[1] = 0;
            }
            int[] coordIndexes = new int[] { dirs[0], dirs[1] };



            if (loopVertices == null)         // because loop may already have been calculated to find normal
            {
                loopVertices = Loop();
            }
            foreach (int v in loopVertices)
            {
                loopPoints.Add(new Point2D(vertices[v][coordIndexes[0]], vertices[v][coordIndexes[1]]));
            }

            // compute loop direction for 2d projection
            double loopDir = 0;
            // Shoelace-style sum over the edges, where the last point closes the loop. A
            // counterclockwise unit square (0,0),(1,0),(1,1),(0,1),(0,0) sums to -2, so a positive
            // sum means clockwise.
            for (int i = 0; i < loopVertices.Count - 1; i++)
            {
                loopDir += (loopPoints[i + 1].X - loopPoints[i].X) * (loopPoints[i + 1].Y + loopPoints[i].Y);
            }
            reversed = loopDir > 0;
            if (reversed)
            {
                // reverse the 2d loop direction 
                loopPoints.Reverse();
                loopVertices.Reverse();
            }
            return loopPoints;
        }

        /// <summary>
        /// Generates a list of vetices in a logical order to from a loop based upon the segments within the region.
        /// </summary>
        /// <returns>the list of vertexes which form the loop</returns>
        internal List<int> Loop()
        {
            // Segments must be non-empty and ordered so each one shares a vertex with the one
            // before. Each step moves from the previous vertex to the segment's other end.
            List<int> vertices = new List<int>(Segments.Count + 1);
            int prevVertex = 0;
            vertices.Add(Segments[0].V0);
            vertices.Add(Segments[0].V1);
            prevVertex = Segments[0].V1;
            for (int i = 1; i < Segments.Count; i++)
            {
                prevVertex = Segments[i].GetNextVertex(prevVertex);
                vertices.Add(prevVertex);
            }
            return vertices;
        }
    }


    internal class tSegment
    {
        internal int V0 { get; set; }

        internal int V1 { get; set; }

        internal Point3D P0 { get; set; }

        internal Point3D P1 { get; set; }

        /// <summary>
        /// The direction vector taken from point P0 to P1 is a unit vector along the direction.
        /// </summary>
        internal Vector3D D { get; set; }

        internal Vector3D Dreversed { get; set; }

        internal bool IsBase { get; set; }

        internal tSegment(int v0, int v1, Point3D p0, Point3D p1, bool isBase = false)
        {
            this.V0 = v0;
            this.V1 = v1;
            this.P0 = p0;
            this.P1 = p1;
            // D is normalized to unit length, and Dreversed caches its opposite for CCWAngle.
            this.D = Vector3D.Subtract(P1, P0);
            D.Normalize();
            this.Dreversed = new Vector3D(-D.X, -D.Y, -D.Z);
            this.IsBase = isBase;
        }

        internal void Update(List<Point3D> vertices)
        {
            this.P0 = vertices[this.V0];
            this.P1 = vertices[this.V1];
            this.D = Vector3D.Subtract(P1, P0);
            D.Normalize();
            this.Dreversed = new Vector3D(-D.X, -D.Y, -D.Z);
        }

        internal bool IsLinkedTo(tSegment seg)
        {
            // it can't be linked to itself
            return !IsEquivalentTo(seg) && (IsLinkedTo(seg.V0) || IsLinkedTo(seg.V1));
        }

        internal bool IsLinkedTo(int vertex)
        {
            return V0 == vertex || V1 == vertex;
        }

        /// <summary>
        /// Given a set of segments calculates the most CCW angle from this segment to the set of segments
        /// using the normal vector given.
        /// </summary>
        /// <param name="segs">
        /// The set of segments to use to find the angle.
        /// </param>
        /// <param name="axis">
        /// The normal vector about which the angle shall be calculated
        /// </param>
        internal tSegment GetMostCCWSegment(List<tSegment> segs, Vector3D axis, int linkingVertex)
        {
            // segs must be non-empty. When angles are equal, the earliest segment is kept.
            double tAngle = CCWAngle(segs[0], axis, linkingVertex);
            tSegment mostCCWSegment = segs[0];
            for (int i = 1; i < segs.Count; i++)
            {
                double angle = CCWAngle(segs[i], axis, linkingVertex);
                if (angle > tAngle)
                {
                    tAngle = angle;
                    mostCCWSegment = segs[i];
                }
            }
            return mostCCWSegment;
        }

        internal double CCWAngle(tSegment seg, Vector3D axis, int primaryVertex)
        {
            // A negative vertex compares the raw directions. Otherwise both directions are turned
            // to point away from the shared vertex.
            if (primaryVertex < 0)
            {
                return Utilities.Angle3D(D, seg.D, axis);
            }
            Vector3D B = V0 == primaryVertex ? D : Dreversed;
            Vector3D A = seg.V0 == primaryVertex ? seg.D : seg.Dreversed;
            return Utilities.Angle3D(B, A, axis);
        }

        internal int GetNextVertex(int previousVertex)
        {
            // Returns the other end. A vertex on neither end yields V0.
            return previousVertex == V0 ? V1 : V0;
        }

        internal bool IsEquivalentTo(tSegment seg)
        {
            return (V0 == seg.V0 && V1 == seg.V1) || (V0 == seg.V1 && V1 == seg.V0);
        }

        internal static void Weld(List<tSegment> segs, List<Point3D> vertices)
        {
            tSegment segA;
            tSegment segB;
            int vertexIndex;
            Point3D point;
            // Zero tolerance means points must be exactly equal to weld.
            double eps = 0;
            // A later segment whose end point coincides with an earlier segment's end under
            // another index is rebuilt to use the earlier index, so shared corners share one
            // vertex.
            for (int i = 0; i < segs.Count - 1; i++)
            {
                segA = segs[i];
                for (int j = 0; j < 2; j++)
                {
                    vertexIndex = j == 0 ? segA.V0 : segA.V1;
                    point = j == 0 ? segA.P0 : segA.P1;
                    for (int k = i + 1; k < segs.Count; k++)
                    {
                        segB = segs[k];
                        if (vertexIndex != segB.V0 && Point3DEquals(point, segB.P0, eps))
                        {
                            segs[k] = new tSegment(vertexIndex, segB.V1, vertices[vertexIndex], vertices[segB.V1], segB.IsBase);
                        }
                        else if (vertexIndex != segB.V1 && Point3DEquals(point, segB.P1, eps))
                        {
                            segs[k] = new tSegment(segB.V0, vertexIndex, vertices[segB.V0], vertices[vertexIndex], segB.IsBase);
                        }
                    }
                }
            }
        }

        private static bool Point3DEquals(Point3D P0, Point3D P1, double eps = 0)
        {
            if (eps == 0) { return P0.Equals(P1); }
            if (Math.Abs(P0.X - P1.X) > eps) { return false; }
            if (Math.Abs(P0.Y - P1.Y) > eps) { return false; }
            if (Math.Abs(P0.Z - P1.Z) > eps) { return false; }
            return true;
        }
    }

    internal class SegmentComparer : IEqualityComparer<tSegment>
    {
        public bool Equals(tSegment x, tSegment y)
        {
            return x.IsEquivalentTo(y);
        }

        public int GetHashCode(tSegment obj)
        {
            // The product is symmetric, so a segment and its reverse hash alike, matching
            // IsEquivalentTo.
            return obj.V0 * obj.V1;
        }
    }
}
