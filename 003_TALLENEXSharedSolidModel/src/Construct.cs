/*
 * Builds planar boundary-representation topology for 2D profiles: circles, hollow circles,
 * rectangles, hollow rectangles, polygons, a thickened polyline and I, T, L and U sections. Every
 * builder follows the same chain. It creates Vertex objects from points, joins consecutive
 * vertices with Edge objects, wraps each edge in a Coedge with null passed as its first argument,
 * collects the coedges into a Loop and, for faces, pairs one or more loops with a Plane. Each
 * method returns false when a step throws and leaves its out result null in that case.
 * MakePolygonFace reuses the Vector3 MakePolygonLoop; the other builders stand alone and share no
 * state.
 */
using TALLENEX.Shared.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.SolidModel
{
    /// <summary>
    /// Stateless static helpers: each call allocates fresh vertices, edges, loops and surfaces, so
    /// no topology is shared between two results.
    /// </summary>
    public static class Construct
    {
        // 2D
        public static Boolean MakeCircleFace(double radius, out Face face)
        {
            // Builds a full circle of the given radius centred at the origin in the z = 0 plane.
            // One vertex at (radius, 0, 0) is both start and end of the single edge, so the loop
            // holds exactly one coedge; for radius 5 the vertex sits at (5, 0, 0) on an arc about
            // the Z axis.
            Boolean ok = true;
            face = null;
            try
            {
                Vector3 point = new Vector3(radius, 0, 0);
                Vertex vertex = new Vertex(point);
                // The arc carries the geometry; the edge is closed because its start and end
                // vertex are the same object.
                Curve curve = new Arc(Vector3.Zero, Vector3.ZAxis, radius);
                Edge edge = new Edge(vertex, vertex, curve);
                Coedge coedge = new Coedge(null, edge, Coedge.Direction.Forward);
                Loop loop = new Loop(new Coedge[] { coedge });
                // Uses the Plane overload that takes a vector and a number, whereas the rectangle
                // builders pass a point and a normal.
                Surface surface = new Plane(Vector3.ZAxis, 0);
                face = new Face(surface, new Loop[] { loop });
            }
            catch (Exception ex)
            {
                // Failure shows only in the return value and the trace output; face stays null
                // because it is assigned in the last step of the try block.
                ok = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return ok;

        }

        //
        // Summary:
        //     Make circular Face
        //
        // Parameters:
        //   radius:
        //     Radius of circle
        //
        //   face:
        //     Resultant face.
        public static Boolean MakeCircleFace(double radius, Vector3 centre, Vector3 x, Vector3 y, out Face face)
        {
            // The seam vertex lies on the arc only when x has unit length, since it is placed at
            // centre + radius * x while the arc radius is radius itself; y enters only through the
            // normal. Example: centre (1,2,0), x (1,0,0), radius 3 puts the vertex at (4,2,0).
            Boolean ok = true;
            face = null;
            try
            {
                // The product of the two in-plane axes is normalized and used both as the arc axis
                // and as the plane normal, so the circle and its surface share one orientation.
                Vector3 normal = (x * y).GetNormalizedCopy();
                Vector3 point = centre + radius * x;
                Vertex vertex = new Vertex(point);
                Curve curve = new Arc(centre, normal, radius);
                Edge edge = new Edge(vertex, vertex, curve);
                Coedge coedge = new Coedge(null, edge, Coedge.Direction.Forward);
                Loop loop = new Loop(new Coedge[] { coedge });
                // The plane is given by the centre and its unit normal, so it passes through the
                // centre.
                Surface surface = new Plane(centre, normal);
                face = new Face(surface, new Loop[] { loop });
            }
            catch (Exception ex)
            {
                ok = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return ok;

        }

        /// <summary>
        /// Annular face about the origin in z = 0: the outer circle has radius outerRadius and the
        /// hole has radius outerRadius - thickness. With outerRadius 10 and thickness 2 the inner
        /// vertex is at (8, 0, 0). A thickness equal to or above outerRadius gives a zero or
        /// negative inner radius, which is passed on without a check.
        /// </summary>
        public static Boolean MakeCircleHollowFace(double outerRadius, double thickness, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                // Outer loop
                Vector3 point = new Vector3(outerRadius, 0, 0);
                Vertex vertex = new Vertex(point);
                Curve curve = new Arc(Vector3.Zero, Vector3.ZAxis, outerRadius);
                Edge edge = new Edge(vertex, vertex, curve);
                Coedge coedge = new Coedge(null, edge, Coedge.Direction.Forward);
                Loop outerLoop = new Loop(new Coedge[] { coedge });

                // The inner circle shares the centre and axis of the outer one; only its radius
                // shrinks by the wall thickness.
                Vector3 point2 = new Vector3(outerRadius - thickness, 0, 0);
                Vertex vertex2 = new Vertex(point2);
                Curve curve2 = new Arc(Vector3.Zero, Vector3.ZAxis, outerRadius - thickness);
                Edge edge2 = new Edge(vertex2, vertex2, curve2);
                // The hole's coedge is Reversed while the outer one is Forward, so the two loops
                // run in opposite senses over arcs with the same axis.
                Coedge coedge2 = new Coedge(null, edge2, Coedge.Direction.Reversed);
                Loop innerLoop = new Loop(new Coedge[] { coedge2 });

                Surface surface = new Plane(Vector3.ZAxis, 0);
                // The outer loop is listed first and the hole second.
                face = new Face(surface, new Loop[] { outerLoop, innerLoop });
            }
            catch (Exception ex)
            {
                ok = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return ok;
        }

        /// <summary>
        /// Works like the origin-centred annulus but lies in an arbitrary plane and takes the inner
        /// radius directly instead of a thickness. Both seam vertices lie along x from the centre;
        /// with centre at the origin, x (1,0,0), outer 10 and inner 6 they sit at (10,0,0) and
        /// (6,0,0).
        /// </summary>
        public static Boolean MakeCircleHollowFace(double outerRadius, double innerRadius, Vector3 centre, Vector3 x, Vector3 y, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                // Outer loop
                Vector3 normal = (x * y).GetNormalizedCopy();
                // The normal above is derived as in MakeCircleFace, and x must have unit length
                // for each seam vertex to lie on its arc.
                Vector3 point = centre + outerRadius * x;
                Vertex vertex = new Vertex(point);
                Curve curve = new Arc(centre, normal, outerRadius);
                Edge edge = new Edge(vertex, vertex, curve);
                Coedge coedge = new Coedge(null, edge, Coedge.Direction.Forward);
                Loop outerLoop = new Loop(new Coedge[] { coedge });
                // Inner loop
                Vector3 point2 = centre + innerRadius * x;
                Vertex vertex2 = new Vertex(point2);
                Curve curve2 = new Arc(centre, normal, innerRadius);
                Edge edge2 = new Edge(vertex2, vertex2, curve2);
                // Reversed for the same reason as in the origin-centred annulus.
                Coedge coedge2 = new Coedge(null, edge2, Coedge.Direction.Reversed);
                Loop innerLoop = new Loop(new Coedge[] { coedge2 });

                Surface surface = new Plane(centre, normal);
                face = new Face(surface, new Loop[] { outerLoop, innerLoop });
            }
            catch (Exception ex)
            {
                ok = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return ok;
        }

        /// <summary>
        /// Axis-aligned rectangle centred on the origin in z = 0 with four straight edges. Its
        /// vertices run (-x,-y), (+x,-y), (+x,+y), (-x,+y), which is counter-clockwise seen from
        /// +Z; dimX 4 and dimY 2 give (-2,-1), (2,-1), (2,1), (-2,1).
        /// </summary>
        public static Boolean MakeRectangleFace(double dimX, double dimY, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                Vertex[] vertex = new Vertex[4];
                vertex[0] = new Vertex(new Vector3(-dimX / 2.0, -dimY / 2.0, 0));
                vertex[1] = new Vertex(new Vector3(dimX / 2.0, -dimY / 2.0, 0));
                vertex[2] = new Vertex(new Vector3(dimX / 2.0, dimY / 2.0, 0));
                vertex[3] = new Vertex(new Vector3(-dimX / 2.0, dimY / 2.0, 0));
                Edge[] edge = new Edge[4];
                // The two-vertex Edge constructor is used, with no curve supplied; edge[3] closes
                // the loop back to vertex 0.
                edge[0] = new Edge(vertex[0], vertex[1]);
                edge[1] = new Edge(vertex[1], vertex[2]);
                edge[2] = new Edge(vertex[2], vertex[3]);
                edge[3] = new Edge(vertex[3], vertex[0]);
                Coedge[] coedge = new Coedge[4];
                coedge[0] = new Coedge(null, edge[0], Coedge.Direction.Forward);
                coedge[1] = new Coedge(null, edge[1], Coedge.Direction.Forward);
                coedge[2] = new Coedge(null, edge[2], Coedge.Direction.Forward);
                coedge[3] = new Coedge(null, edge[3], Coedge.Direction.Forward);
                Loop loop = new Loop(coedge);
                Plane surface = new Plane(Vector3.Zero, Vector3.ZAxis);
                face = new Face(surface, new Loop[] { loop });
            }
            catch (Exception)
            {
                // Unlike the circle builders, this one discards the exception without tracing it.
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Rectangle with a rectangular hole whose sides sit one thickness inside each outer side,
        /// so the hole measures dimX - 2*thickness by dimY - 2*thickness. With dimX 10, dimY 6 and
        /// thickness 1 the outer corners are (±5, ±3) and the inner ones are (-4,-2), (-4,2),
        /// (4,2), (4,-2).
        /// </summary>
        public static Boolean MakeRectangleHollowFace(double dimX, double dimY, double thickness, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                Vertex[] outerVertex = new Vertex[4];
                outerVertex[0] = new Vertex(new Vector3(-dimX / 2.0, -dimY / 2.0, 0));
                outerVertex[1] = new Vertex(new Vector3(dimX / 2.0, -dimY / 2.0, 0));
                outerVertex[2] = new Vertex(new Vector3(dimX / 2.0, dimY / 2.0, 0));
                outerVertex[3] = new Vertex(new Vector3(-dimX / 2.0, dimY / 2.0, 0));
                Edge[] outerEdge = new Edge[4];
                outerEdge[0] = new Edge(outerVertex[0], outerVertex[1]);
                outerEdge[1] = new Edge(outerVertex[1], outerVertex[2]);
                outerEdge[2] = new Edge(outerVertex[2], outerVertex[3]);
                outerEdge[3] = new Edge(outerVertex[3], outerVertex[0]);
                Coedge[] outerCoedge = new Coedge[4];
                outerCoedge[0] = new Coedge(null, outerEdge[0], Coedge.Direction.Forward);
                outerCoedge[1] = new Coedge(null, outerEdge[1], Coedge.Direction.Forward);
                outerCoedge[2] = new Coedge(null, outerEdge[2], Coedge.Direction.Forward);
                outerCoedge[3] = new Coedge(null, outerEdge[3], Coedge.Direction.Forward);
                Loop outerLoop = new Loop(outerCoedge);
                // The inner corners are listed in the opposite rotational order to the outer ones,
                // up the left side first. With every coedge Forward, the hole therefore winds
                // clockwise seen from +Z while the boundary winds counter-clockwise.
                Vertex[] innerVertex = new Vertex[4];
                innerVertex[0] = new Vertex(new Vector3(-dimX / 2.0+thickness, -dimY / 2.0+thickness, 0));
                innerVertex[1] = new Vertex(new Vector3(-dimX / 2.0+thickness, dimY / 2.0-thickness, 0));
                innerVertex[2] = new Vertex(new Vector3(dimX / 2.0-thickness, dimY / 2.0-thickness, 0));
                innerVertex[3] = new Vertex(new Vector3(dimX / 2.0-thickness, -dimY / 2.0+thickness, 0));
                Edge[] innerEdge = new Edge[4];
                innerEdge[0] = new Edge(innerVertex[0], innerVertex[1]);
                innerEdge[1] = new Edge(innerVertex[1], innerVertex[2]);
                innerEdge[2] = new Edge(innerVertex[2], innerVertex[3]);
                innerEdge[3] = new Edge(innerVertex[3], innerVertex[0]);
                Coedge[] innerCoedge = new Coedge[4];
                innerCoedge[0] = new Coedge(null, innerEdge[0], Coedge.Direction.Forward);
                innerCoedge[1] = new Coedge(null, innerEdge[1], Coedge.Direction.Forward);
                innerCoedge[2] = new Coedge(null, innerEdge[2], Coedge.Direction.Forward);
                innerCoedge[3] = new Coedge(null, innerEdge[3], Coedge.Direction.Forward);
                Loop innerLoop = new Loop(innerCoedge);
                // The outer loop comes first and the hole second, matching the annular faces.
                Plane surface = new Plane(Vector3.Zero, Vector3.ZAxis);
                face = new Face(surface, new Loop[] { outerLoop, innerLoop });
            }
            catch (Exception)
            {
                ok = false;
            }
            return ok;
        }


        /// <summary>
        /// Builds a closed polygon loop from 2D points lifted to z = 0, with one straight edge per
        /// side. An explicitly closed input such as [A, B, C, A] is cut to three points and gives
        /// edges A-B, B-C and C-A; the open input [A, B, C] gives the same loop. An empty array
        /// throws on pointArray[0], so the method returns false.
        /// </summary>
        public static Boolean MakePolygonLoop(Vector2[] pointArray, out Loop loop)
        {
            Boolean ok = true;
            loop = null;
            try
            {
                // Only the last point is compared with the first, and repeats elsewhere stay as
                // separate vertices. A one-point array matches itself, leaving zero points and an
                // empty coedge array for Loop.
                Int32 noPoints = pointArray.Length;
                // If closed, then first point is repeated
                if (pointArray[0] == pointArray[noPoints - 1]) noPoints--;
                // Add points
                Vertex[] vertex = new Vertex[noPoints];
                // All vertices are created before any edge so that adjacent edges share the same
                // vertex object.
                for (Int32 i = 0; i < noPoints; i++)
                {
                    Vector3 point = new Vector3(pointArray[i].X, pointArray[i].Y, 0);
                    vertex[i] = new Vertex(point);
                }
                // Build loop
                Coedge[] coedgeArray = new Coedge[noPoints];
                for (Int32 i = 0; i < noPoints; i++)
                {
                    // The modulo wraps the final edge back to vertex 0, closing the loop.
                    Edge edge = new Edge(vertex[i], vertex[(i + 1) % noPoints]);
                    coedgeArray[i] = new Coedge(null, edge, Coedge.Direction.Forward);
                }
                loop = new Loop(coedgeArray);
            }
            catch (Exception)
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Turns an open polyline into the closed outline of a strip of the given thickness centred
        /// on it, in z = 0. Each point gets one offset on each side at half the thickness. Interior
        /// points go where the offset lines of the two adjoining segments meet, which gives mitred
        /// corners, and the two ends are offset square to their segment. For the single segment
        /// (0,0)-(4,0) with thickness 2 the result is the rectangle (0,-1), (4,-1), (4,1), (0,1).
        /// </summary>
        public static Boolean MakeThickPolylineLoop(Vector2[] pointArray, double thickness, out Loop loop)
        {
            Boolean ok = true;
            loop = null;
            try
            {
                Int32 noPoints = pointArray.Length;
                double halfThickness = 0.5 * thickness;
                Vector3 p;
                Vector2[] left = new Vector2[noPoints];
                Vector2[] right = new Vector2[noPoints];
                for (Int32 i = 0; i < noPoints - 1; i++)
                {
                    // This is the unit tangent of segment i to i+1. n1 is that tangent turned a
                    // quarter turn counter-clockwise, so left always takes the -n1 side and right
                    // the +n1 side.
                    Vector2 t1 = (pointArray[i + 1] - pointArray[i]);
                    t1.Normalize();
                    Vector2 n1 = new Vector2(-t1.Y, t1.X);
                    // The first point has no incoming segment, so it is offset straight along n1.
                    if (i == 0)
                    {
                        left[i] = pointArray[i] - halfThickness * n1;
                        right[i] = pointArray[i] + halfThickness * n1;
                    }
                    else
                    {
                        Vector2 t0 = (pointArray[i] - pointArray[i - 1]);
                        t0.Normalize();
                        Vector2 n0 = new Vector2(-t0.Y, t0.X);
                        // When |t0 % n1| is below 0.01, the offset lines are not intersected and
                        // the point is offset along n1 alone, the same way as the first point.
                        if (Math.Abs(t0 % n1) < 0.01)
                        {
                            left[i] = pointArray[i] - halfThickness * n1;
                            right[i] = pointArray[i] + halfThickness * n1;
                        }
                        else
                        {
                            double frac1, frac2;
                            // Intersects the -n0 offset line of the incoming segment with the -n1
                            // offset line of the outgoing one; frac1 is the position of the
                            // meeting point as a fraction along the first line.
                            Functions.LineLineIntersectionFractions2D(
                                pointArray[i - 1] - halfThickness * n0,
                                pointArray[i] - halfThickness * n0,
                                pointArray[i] - halfThickness * n1,
                                pointArray[i + 1] - halfThickness * n1,
                                out frac1, out frac2);
                            // Rebuilds the mitre point as the start of the incoming offset line
                            // plus frac1 times the segment vector, which equals that offset line's
                            // own direction and length.
                            left[i] = pointArray[i - 1] - halfThickness * n0 + frac1 * (pointArray[i] - pointArray[i - 1]);
                            // The same construction on the +n0/+n1 side gives the right point.
                            Functions.LineLineIntersectionFractions2D(
                                pointArray[i - 1] + halfThickness * n0,
                                pointArray[i] + halfThickness * n0,
                                pointArray[i] + halfThickness * n1,
                                pointArray[i + 1] + halfThickness * n1,
                                out frac1, out frac2);
                            right[i] = pointArray[i - 1] + halfThickness * n0 + frac1 * (pointArray[i] - pointArray[i - 1]);
                        }
                    }
                    // The loop index never reaches noPoints - 1, so the end point is filled in
                    // here on the last segment, offset square to it. With three points, i runs 0
                    // and 1, and at i = 1 both points 1 and 2 are set.
                    if (i == noPoints - 2)
                    {
                        left[noPoints - 1] = pointArray[noPoints - 1] - halfThickness * n1;
                        right[noPoints - 1] = pointArray[noPoints - 1] + halfThickness * n1;
                    }
                }
                // Left points fill the first half in order and right points fill the second half
                // in reverse, so the outline runs out along one side and back along the other.
                // With three points the order is L0, L1, L2, R2, R1, R0.
                Int32 newPoints = 2 * noPoints;
                Vertex[] vertex = new Vertex[2 * noPoints];
                for (Int32 i = 0; i < noPoints; i++)
                {
                    p = new Vector3(left[i].X, left[i].Y, 0);
                    vertex[i] = new Vertex(p);
                    p = new Vector3(right[i].X, right[i].Y, 0);
                    vertex[newPoints - i - 1] = new Vertex(p);
                }
                // Build loop
                Coedge[] coedgeArray = new Coedge[newPoints];
                for (Int32 i = 0; i < newPoints; i++)
                {
                    // Consecutive pairs are joined with wrap-around: edge L(n-1)-R(n-1) forms the
                    // end cap and edge R0-L0 closes the start cap.
                    Edge edge = new Edge(vertex[i], vertex[(i + 1) % newPoints]);
                    coedgeArray[i] = new Coedge(null, edge, Coedge.Direction.Forward);
                }
                loop = new Loop(coedgeArray);
            }
            catch (Exception)
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Same as the 2D overload but keeps each point's z. Here the out loop is set to null in
        /// the catch, so on failure it is null as in the other builders.
        /// </summary>
        public static Boolean MakePolygonLoop(Vector3[] pointArray, out Loop loop)
        {
            Boolean ok = true;
            try
            {
                Int32 noPoints = pointArray.Length;
                // If closed, then first point is repeated
                if (pointArray[0] == pointArray[noPoints - 1]) noPoints--;
                // Add points
                Vertex[] vertex = new Vertex[noPoints];
                for (Int32 i = 0; i < noPoints; i++)
                {
                    vertex[i] = new Vertex(pointArray[i]);
                }
                // Build loop
                Coedge[] coedgeArray = new Coedge[noPoints];
                for (Int32 i = 0; i < noPoints; i++)
                {
                    Edge edge = new Edge(vertex[i], vertex[(i + 1) % noPoints]);
                    coedgeArray[i] = new Coedge(null, edge, Coedge.Direction.Forward);
                }
                loop = new Loop(coedgeArray);
            }
            catch (Exception)
            {
                ok = false;
                loop = null;
            }
            return ok;
        }

        /// <summary>
        /// Planar face bounded by the polygon through the given points. The plane passes through
        /// the first point, with a normal computed from all the points. If the input repeats its
        /// first point at the end, that repeat is still in the list passed to CalculateNormal,
        /// although the loop drops it.
        /// </summary>
        public static Boolean MakePolygonFace(Vector3[] pointArray, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                Loop loop = null;
                // A false result from the loop builder is returned unchanged, and face stays null.
                ok = MakePolygonLoop(pointArray, out loop);
                if (ok)
                {
                    Vector3 normal = Functions.CalculateNormal(new List<Vector3>(pointArray));
                    Plane plane = new Plane(pointArray[0], normal);
                    face = new Face(plane, new Loop[] { loop });
                }
            }
            catch (Exception)
            {
                ok = false;
            }
            return ok;
        }


        public static bool MakeIShapeFace(double depth, double width, double flangeThickness, double webThickness,
                                  double radius, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                List<Coedge> coedges = new List<Coedge>();

                // The index comments give each corner's place in the outline; edges follow this
                // order, so reordering the entries changes the shape.
                Vector3[] vecs = 
            {
                //0
                new Vector3(-0.5*width, -0.5*depth, 0),
                //1
                new Vector3(0.5*width,  -0.5*depth, 0),
                //2
                new Vector3(0.5*width,  -0.5*depth+flangeThickness, 0),
                //3
                new Vector3(0.5*webThickness,  -0.5*depth + flangeThickness, 0),
                //4
                new Vector3(0.5*webThickness, 0.5*depth-flangeThickness, 0),
                //5
                new Vector3(0.5*width, 0.5*depth-flangeThickness, 0),
                //6
                new Vector3(0.5*width, 0.5*depth, 0),
                //7
                new Vector3(-0.5*width, 0.5*depth, 0),
                //8
                new Vector3(-0.5*width, 0.5*depth-flangeThickness, 0),
                //9
                new Vector3(-0.5*webThickness, 0.5*depth-flangeThickness, 0),
                //10
                new Vector3(-0.5*webThickness, -0.5*depth+flangeThickness, 0),
                //11
                new Vector3(-0.5*width, -0.5*depth+flangeThickness, 0)
            
            };

                // One Vertex per corner is made first so that the two edges meeting at a corner
                // share one vertex object.
                Vertex[] vertices = new Vertex[vecs.Length];
                for (int m = 0; m < vecs.Length; m++)
                {
                    vertices[m] = new Vertex(vecs[m]);
                }


                // Each edge joins corner i to corner i+1, and the modulo closes corner 11 back to
                // corner 0.
                for (int i = 0; i < vecs.Length; i++)
                {
                    int j = (i + 1) % (vecs.Length);
                    Edge e = new Edge(vertices[i], vertices[j]);
                    coedges.Add(new Coedge(null, e, Coedge.Direction.Forward));
                }


                Loop loop = new Loop(coedges.ToArray());


                // Same plane construction as the origin-centred circle.
                Surface surface = new Plane(Vector3.ZAxis, 0);
                face = new Face(surface, new Loop[] { loop });
            }
            catch (Exception ex)
            {
                ok = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return ok;

        }

        /// <summary>
        /// T section with a flange along the top at y = depth/2 and a web centred on the y axis
        /// reaching down to y = -depth/2. It is traced counter-clockwise as eight corners, starting
        /// at the top-right corner. With depth 100, flangeWidth 80, webThickness 8 and
        /// flangeThickness 10, the flange spans y 40 to 50 and the web spans x -4 to 4.
        /// </summary>
        public static bool MakeTShapeFace(double depth, double flangeWidth, double webThickness, double flangeThickness,
                                  double filletRadius, double flangeEdgeRadius, double webEdgeRadius, double webSlope,
                                  double flangeSlope, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                List<Coedge> coedges = new List<Coedge>();

                Vector3[] vecs = 
            {
                //0
                new Vector3(0.5*flangeWidth, 0.5*depth, 0),
                //1
                new Vector3(-0.5*flangeWidth,  0.5*depth, 0),
                //2
                new Vector3(-0.5*flangeWidth,  0.5*depth-flangeThickness, 0),
                //3
                new Vector3(-0.5*webThickness,  0.5*depth - flangeThickness, 0),
                //4
                new Vector3(-0.5*webThickness, -0.5*depth, 0),
                //5
                new Vector3(0.5*webThickness, -0.5*depth, 0),
                //6
                new Vector3(0.5*webThickness, 0.5*depth-flangeThickness, 0),
                //7
                new Vector3(0.5*flangeWidth, 0.5*depth-flangeThickness, 0)
            
            };

                Vertex[] vertices = new Vertex[vecs.Length];
                for (int m = 0; m < vecs.Length; m++)
                {
                    vertices[m] = new Vertex(vecs[m]);
                }


                // The closing edge runs from corner 7 back to corner 0 along the right end of the
                // flange.
                for (int i = 0; i < vecs.Length; i++)
                {
                    int j = (i + 1) % (vecs.Length);
                    Edge e = new Edge(vertices[i], vertices[j]);
                    coedges.Add(new Coedge(null, e, Coedge.Direction.Forward));
                }


                Loop loop = new Loop(coedges.ToArray());


                Surface surface = new Plane(Vector3.ZAxis, 0);
                face = new Face(surface, new Loop[] { loop });
            }
            catch (Exception ex)
            {
                ok = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return ok;

        }

        /// <summary>
        /// L section whose two legs share one thickness: a horizontal leg along the bottom and a
        /// vertical leg along the left, with the bounding box centred on the origin. With depth
        /// 100, width 60 and thickness 5 the corners are (-30,-50), (30,-50), (30,-45), (-25,-45),
        /// (-25,50), (-30,50).
        /// </summary>
        public static bool MakeLShapeFace(double depth, double width, double thickness, double filletRadius,
                                  double edgeRadius, double legSlope, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                List<Coedge> coedges = new List<Coedge>();

                Vector3[] vecs = 
            {
                //0
                new Vector3(-0.5*width, -0.5*depth, 0),
                //1
                new Vector3(0.5*width,  -0.5*depth, 0),
                //2
                new Vector3(0.5*width,  -0.5*depth+thickness, 0),
                 //3
                new Vector3(-0.5*width+thickness,  -0.5*depth+thickness, 0),
                //4
                new Vector3(-0.5*width+thickness,  0.5*depth, 0),
                //5
                new Vector3(-0.5*width,  0.5*depth, 0)
            };

                Vertex[] vertices = new Vertex[vecs.Length];
                for (int m = 0; m < vecs.Length; m++)
                {
                    vertices[m] = new Vertex(vecs[m]);
                }


                // Six corners give six straight edges; corner 3 is the inner corner where the legs
                // meet.
                for (int i = 0; i < vecs.Length; i++)
                {
                    int j = (i + 1) % (vecs.Length);
                    Edge e = new Edge(vertices[i], vertices[j]);
                    coedges.Add(new Coedge(null, e, Coedge.Direction.Forward));
                }


                Loop loop = new Loop(coedges.ToArray());


                Surface surface = new Plane(Vector3.ZAxis, 0);
                face = new Face(surface, new Loop[] { loop });
            }
            catch (Exception ex)
            {
                ok = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return ok;

        }

        /// <summary>
        /// Channel section whose web runs along the left side at x = -flangeWidth/2, with flanges
        /// opening toward +x, traced counter-clockwise from the bottom-left corner. Corners 3 and 4
        /// form the inner face of the web at x = -flangeWidth/2 + webThickness; with flangeWidth 50
        /// and webThickness 6 that face is at x = -19.
        /// </summary>
        public static Boolean MakeUShapeFace(double depth, double flangeWidth, double webThickness, double flangeThickness,
                                  double filletRadius, double edgeRadius, double flangeSlope, out Face face)
        {
            Boolean ok = true;
            face = null;
            try
            {
                List<Coedge> coedges = new List<Coedge>();

                Vector3[] vecs = 
            {
                //0
                new Vector3(-0.5*flangeWidth, -0.5*depth, 0),
                //1
                new Vector3(0.5*flangeWidth,  -0.5*depth, 0),
                //2
                new Vector3(0.5*flangeWidth,  -0.5*depth+flangeThickness, 0),
                //3
                new Vector3(-0.5*flangeWidth+webThickness,  -0.5*depth + flangeThickness, 0),
                //4
                new Vector3(-0.5*flangeWidth+webThickness, 0.5*depth-flangeThickness, 0),
                //5
                new Vector3(0.5*flangeWidth, 0.5*depth-flangeThickness, 0),
                //6
                new Vector3(0.5*flangeWidth, 0.5*depth, 0),
                //7
                new Vector3(-0.5*flangeWidth, 0.5*depth, 0)
            };

                Vertex[] vertices = new Vertex[vecs.Length];
                for (int m = 0; m < vecs.Length; m++)
                {
                    vertices[m] = new Vertex(vecs[m]);
                }


                // As in the other sections, the last edge closes corner 7 back to corner 0, here
                // along the back of the web.
                for (int i = 0; i < vecs.Length; i++)
                {
                    int j = (i + 1) % (vecs.Length);
                    Edge e = new Edge(vertices[i], vertices[j]);
                    coedges.Add(new Coedge(null, e, Coedge.Direction.Forward));
                }


                Loop loop = new Loop(coedges.ToArray());


                Surface surface = new Plane(Vector3.ZAxis, 0);
                face = new Face(surface, new Loop[] { loop });
            }
            catch (Exception ex)
            {
                ok = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return ok;

        }


    }
}
