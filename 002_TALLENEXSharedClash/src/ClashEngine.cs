using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.SolidModel;

namespace TALLENEX.Shared.Clash
{
    /// <summary>
    /// Detects clashes between two B-rep solids. A cheap box test is offered separately, and the
    /// detailed test reports one point on the clash.
    /// </summary>
    public class ClashEngine
    {

        public ClashEngine()
        {
        }

        /// <summary>
        /// Returns true when the two solids' bounding boxes overlap after inflation. This only
        /// rules clashes out and never proves one. A null transform means the solid's own box is
        /// used untransformed.
        /// </summary>
        public static bool CheckQuickClash(BrepSolid solidA, BrepSolid solidB, Matrix4? solidATransform, Matrix4? solidBTransform, double toleranceA, double toleranceB)
        {
            Box boundingBox1 = null;
            if (solidATransform != null)
            {
                boundingBox1 = solidA.GetBoundingBox((Matrix4)solidATransform);
            }
            else
            {
                boundingBox1 = solidA.GetBoundingBox();
            }
            Box boundingBox2 = null;
            if (solidBTransform != null)
            {
                boundingBox2 = solidB.GetBoundingBox((Matrix4)solidBTransform);
            }
            else
            {
                boundingBox2 = solidB.GetBoundingBox();
            }

            // Tolerances within 0.001 of zero are treated as none, so the box is left at its exact
            // size.
            if (Math.Abs(toleranceA) > 0.001)
            {
                boundingBox1.Inflate(toleranceA);
            }
            if (Math.Abs(toleranceB) > 0.001)
            {
                boundingBox2.Inflate(toleranceB);
            }

            // Touching boxes count as overlapping or not according to Box.Intersects, not this
            // method.
            if (boundingBox1.Intersects(boundingBox2) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Tests cone faces and arc edges of each solid against those of the other. Only features
        /// whose own box meets the other solid's box are kept, and each pair is box-checked again
        /// before the exact test. The first confirmed hit wins and sets intersectionPoint.
        /// </summary>
        static bool ClashConeFaces(BrepSolid solidA, BrepSolid solidB,
                                   Box solidABox, Box solidBBox,
                                   ref Vector3 intersectionPoint)
        {
            bool bClash = false;

            Dictionary<Face, Box> solidAConeFaceDict = new Dictionary<Face, Box>();
            Dictionary<Edge, Box> solidAArcdEdgeDict = new Dictionary<Edge, Box>();

            Dictionary<Face, Box> solidBConeFaceDict = new Dictionary<Face, Box>();
            Dictionary<Edge, Box> solidBArcdEdgeDict = new Dictionary<Edge, Box>();

            foreach (Face f in solidA.FaceList)
            {
                if (f.Surface is Cone)
                {
                    Box b = f.GetBoundingBox();
                    if (solidBBox.Intersects(b))
                        solidAConeFaceDict.Add(f, b);
                }
            }

            foreach (Edge e in solidA.EdgeList)
            {
                if (e.Curve is Arc)
                {
                    Box b = e.GetBoundingBox();
                    if (solidBBox.Intersects(b))
                        solidAArcdEdgeDict.Add(e, b);
                }
            }

            foreach (Face f in solidB.FaceList)
            {
                if (f.Surface is Cone)
                {
                    Box b = f.GetBoundingBox();
                    if (solidABox.Intersects(b))
                        solidBConeFaceDict.Add(f, b);
                }
            }

            foreach (Edge e in solidB.EdgeList)
            {
                if (e.Curve is Arc)
                {
                    Box b = e.GetBoundingBox();
                    if (solidABox.Intersects(b))
                        solidBArcdEdgeDict.Add(e, b);
                }
            }

            // A's arcs are checked against B's cones, then B's arcs against A's cones, then cones
            // against cones. Each direction is needed because an arc only meets the other solid's
            // surfaces here.
            foreach (Edge edge in solidAArcdEdgeDict.Keys)
            {
                foreach (Face face in solidBConeFaceDict.Keys)
                {
                    if (solidAArcdEdgeDict[edge].Intersects(solidBConeFaceDict[face]))
                    {
                        if (ClashArcEdgeWithConeFace(edge, face, ref intersectionPoint))
                            return true;
                    }
                }
            }

            foreach (Edge edge in solidBArcdEdgeDict.Keys)
            {
                foreach (Face face in solidAConeFaceDict.Keys)
                {
                    if (solidBArcdEdgeDict[edge].Intersects(solidAConeFaceDict[face]))
                    {
                        if (ClashArcEdgeWithConeFace(edge, face, ref intersectionPoint))
                            return true;
                    }

                }
            }

            foreach (Face faceA in solidAConeFaceDict.Keys)
            {
                foreach (Face faceB in solidBConeFaceDict.Keys)
                {
                    if (solidAConeFaceDict[faceA].Intersects(solidBConeFaceDict[faceB]))
                    {
                        if (ClashConeFaceWithConeFace(faceA, faceB, ref intersectionPoint))
                            return true;

                    }
                }
            }

            return bClash;

        }

        /// <summary>
        /// Detects a clash between two cone faces by sampling 12 straight rulings on each cone and
        /// intersecting them with the other cone. A clash found between the rulings can be missed.
        /// </summary>
        private static bool ClashConeFaceWithConeFace(Face faceA, Face faceB, ref Vector3 intersectionPoint)
        {
            Cone coneA = faceA.Surface as Cone;
            Cone coneB = faceB.Surface as Cone;

            // CosAngle near zero is taken as a cylinder, which allows the exact axis-distance
            // shortcuts below. Other cones go straight to sampling.
            if (Math.Abs(coneA.CosAngle) < Intersect.AngularTolerance && Math.Abs(coneB.CosAngle) < Intersect.AngularTolerance)  // if they are both cylinders
            {
                double distance = Distance.LineToLine(coneA.AxisLine, coneB.AxisLine);

                // Axes further apart than the sum of the radii mean the surfaces cannot touch. For
                // example, radii 2 and 3 with axes 6 apart give no clash.
                if (distance > coneA.Radius + coneB.Radius)
                    return false;

                // % is the dot product, so this branch covers parallel or anti-parallel axes.
                // There, one cylinder lying wholly inside the other never meets its wall. For
                // example, a distance of 1 with radii 1 and 5 gives 1 + 1 < 5.
                if (Math.Abs(coneA.Axis % coneB.Axis) > 1.0 - Intersect.AngularTolerance)
                {
                    if ((distance + coneA.Radius) < coneB.Radius) // A's edge lies within B's edges
                        return false;
                    if ((distance + coneB.Radius) < coneA.Radius) // B's edge lies within A's edges
                        return false;
                }
            }

            // Create 12 edges spaced 30 degrees apart around each cone, and 
            // Find all intersections between these edges and the cones, then determine if
            // any lie on opposite sides of the axis of the other cone.

            for (int i = 0; i < 12; i++) // create 12 edges spaced 30 degrees around cone A
            {
                // u runs 0, 30, ..., 330 degrees at v = 0. The ruling starts on the cone's base
                // circle and follows the v tangent.
                Vector2 uv = new Vector2(2 * i * Math.PI / 12, 0.0);
                Vector3 start = coneA.EvaluatePosition(uv);
                Vector3 tangent = coneA.EvaluateTangentV(uv);
                Line l = new Line(start, tangent);

                Vector3[] intersections = Intersect.LineCone(l, coneB);

                if (intersections != null) // Check actual worldspace edge with bounded cone edge
                {
                    foreach (Vector3 v in intersections)
                    {
                        // The hit must lie inside both faces' outer loops, because the
                        // intersection is with unbounded cones.
                        if (faceA.PointWithinOuterLoop(v) && faceB.PointWithinOuterLoop(v))
                        {
                            intersectionPoint = v;
                            return true;
                        }
                    }
                }
            }

            // Create 12 edges spaced 30 degrees apart around each cone, and 
            // Find all intersections between these edges and the cones, then determine if
            // any lie on opposite sides of the axis of the other cone.

            for (int i = 0; i < 12; i++) // create 12 edges spaced 30 degrees around cone B
            {
                Vector2 uv = new Vector2(2 * i * Math.PI / 12, 0.0);
                Vector3 start = coneB.EvaluatePosition(uv);
                Vector3 tangent = coneB.EvaluateTangentV(uv);
                Line l = new Line(start, tangent);

                Vector3[] intersections = Intersect.LineCone(l, coneA);

                if (intersections != null) // Check actual worldspace edge with bounded cone edge
                {
                    foreach (Vector3 v in intersections)
                    {
                        if (faceA.PointWithinOuterLoop(v) && faceB.PointWithinOuterLoop(v))
                        {
                            intersectionPoint = v;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Intersects the arc's circle with the unbounded cone, then keeps only points on the
        /// actual edge and inside the face.
        /// </summary>
        private static bool ClashArcEdgeWithConeFace(Edge edge, Face face, ref Vector3 intersectionPoint)
        {
            Arc arc = edge.Curve as Arc;
            Cone cone = face.Surface as Cone;

            Vector3[] intersections = Intersect.ArcCone(arc, cone);

            if (intersections != null && intersections.Length > 0)
            {
                foreach (Vector3 v in intersections)
                {
                    if (edge.IsOnEdge(v) && face.PointWithinOuterLoop(v))
                    {
                        intersectionPoint = v;
                        System.Diagnostics.Trace.WriteLine("Arc with cone: " + intersectionPoint);
                        return true;
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// Returns the solid's edges plus, for cone faces bounded by two closed arcs, an edge joining the arcs.
        /// Creates "new" edges for solid recognition.
        /// </summary>
        private static List<Edge> GetClashEdgeList(BrepSolid solid)
        {
            List<Edge> allEdges = new List<Edge>(solid.EdgeList);


            foreach (Face face in solid.FaceList)
            {

                // Only faces with exactly two loops of one coedge each qualify. Each arc must be
                // closed, with its start vertex equal to its end vertex.
                if (face.Surface is Cone && face.LoopList.Count == 2 && face.LoopList[0].CoedgeList.Count == 1 && face.LoopList[1].CoedgeList.Count == 1)
                {
                    if (face.LoopList[0].CoedgeList[0].Edge.Curve is Arc && face.LoopList[1].CoedgeList[0].Edge.Curve is Arc &&
                        face.LoopList[0].CoedgeList[0].Edge.StartVertex == face.LoopList[0].CoedgeList[0].Edge.EndVertex &&
                        face.LoopList[1].CoedgeList[0].Edge.StartVertex == face.LoopList[1].CoedgeList[0].Edge.EndVertex)
                    {
                        Vector3 arcStart = face.LoopList[0].CoedgeList[0].Edge.StartVertex.Position;
                        Arc arc = face.LoopList[1].CoedgeList[0].Edge.Curve as Arc;
                        Vector3 arcMid = arc.EvaluatePosition(arc.NearParameter(arcStart));

                        // This edge exists only in the returned list and is not added to the
                        // solid.
                        Edge extraEdge = new Edge(new Vertex(arcStart), new Vertex(arcMid));

                        allEdges.Add(extraEdge);

                    }
                }
            }

            return allEdges;
        }

        /// <summary>
        /// Runs the detailed clash test. Edges of A are tested against B, then edges of B against
        /// A, then identical vertex lists, then cone features. The first test to succeed sets
        /// intersectionPoint. With a null solid the result is false with the point at zero.
        /// </summary>
        public static bool CheckClash(BrepSolid solidA, BrepSolid solidB, bool bOmitNonPlanar, out Vector3 intersectionPoint)
        {
            intersectionPoint = Vector3.Zero;

            if (solidA != null && solidB != null)
            {
                // The bounding boxes are used to cull the edges and faces to test.
                Box solidABox = solidA.GetBoundingBox(Matrix4.Identity);
                // The identity transform gives both boxes in the same space the edges and faces
                // use.
                Box solidBBox = solidB.GetBoundingBox(Matrix4.Identity);

                if (ClashEdgesWithSolid(GetClashEdgeList(solidA), solidABox, solidB, solidBBox, bOmitNonPlanar, out intersectionPoint))
                {
                    return true;
                }

                if (ClashEdgesWithSolid(GetClashEdgeList(solidB), solidBBox, solidA, solidABox, bOmitNonPlanar, out intersectionPoint))
                {
                    return true;
                }

                // Identical solids clash at their first vertex.
                IEnumerable<Vertex> verticesA = solidA.VertexList;
                IEnumerable<Vertex> verticesB = solidB.VertexList;

                // Solids count as identical only when their vertex lists match pairwise in the
                // same order. Matching geometry listed in another order is not caught here.
                if (verticesA.Count() == verticesB.Count())
                {
                    IEnumerator<Vertex> vertexEnumeratorA = verticesA.GetEnumerator();
                    IEnumerator<Vertex> vertexEnumeratorB = verticesB.GetEnumerator();
                    bool bIdentical = true;
                    Vertex v1 = null;
                    while (vertexEnumeratorA.MoveNext() && vertexEnumeratorB.MoveNext())
                    {
                        if (vertexEnumeratorA.Current.Compare(vertexEnumeratorB.Current) == false)
                        {
                            bIdentical = false;
                            break;
                        }
                        if (v1 == null)
                        {
                            v1 = vertexEnumeratorA.Current;
                        }
                    }
                    if (bIdentical && v1 != null)
                    {
                        intersectionPoint = v1.Position;
                        return true;
                    }
                }


                if (ClashConeFaces(solidA, solidB, solidABox, solidBBox, ref intersectionPoint))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Tests straight edges against the solid's faces. Each edge is parameterised by distance
        /// from its start vertex, so a hit at parameter t lies at start + direction * t, with t in
        /// [0, edge length]. Curved edges are skipped here.
        /// </summary>
        public static bool ClashEdgesWithSolid(IEnumerable<Edge> edges, Box edgesBox,
                                                BrepSolid solid, Box solidBoundingBox, 
                                                bool bOmitNonPlanar, out Vector3 intersectionPoint)
        {
            Vector3 direction = new Vector3();  // This will be the normalized direction vector of the line.
            intersectionPoint = Vector3.Zero;

            List<Face> facesToTest = new List<Face>();

            // A planar face is kept only when the plane passes through the edges' box. The corner
            // projections onto the normal, shifted by the plane distance, must change sign. For
            // example, extremes of -3 and 4 give a negative product, so the face is kept.
            // Non-planar faces are always kept.
            foreach (Face face in solid.FaceList)   // Generate a list of faces that potentially intersect with the specified line.
            {
                if (face.Surface is Plane)
                {
                    Plane plane = face.Surface as Plane;
                    double positionToTest1 = double.MaxValue;
                    double positionToTest2 = double.MinValue;
                    foreach (Vector3 v in edgesBox.GetBoundaryVertices())
                    {
                        double val = v % plane.Normal;
                        positionToTest1 = Math.Min(positionToTest1, val);
                        positionToTest2 = Math.Max(positionToTest2, val);
                    }

                    positionToTest1 = positionToTest1 + plane.Distance;
                    positionToTest2 = positionToTest2 + plane.Distance;

                    // A box that only touches the plane gives a product of zero, so that face is
                    // dropped.
                    if (positionToTest1 * positionToTest2 < 0.0)
                        facesToTest.Add(face);
                }
                else
                    facesToTest.Add(face);

            }

            foreach (Edge edge in edges)
            {
                if (edge.Curve is Line)
                {
                    double distance_squared = 0.0;  // Used to calculate line direction.
                    bool planesTest = true;

                    List<double[]> results = new List<double[]>();
                    for (int i = 0; i < 3; i++)
                    {
                        double line1Min = Math.Min(edge.StartVertex.Position[i], edge.EndVertex.Position[i]);
                        double line1Max = Math.Max(edge.StartVertex.Position[i], edge.EndVertex.Position[i]);

                        // If the edge's span misses the solid box on any axis, the edge cannot
                        // meet the solid, and the remaining axes are skipped.
                        if (CheckOverlap(line1Min, line1Max, solidBoundingBox.MinPoint[i], solidBoundingBox.MaxPoint[i]))
                        {
                            direction[i] = edge.EndVertex.Position[i] - edge.StartVertex.Position[i];
                            distance_squared = distance_squared + direction[i] * direction[i];
                        }
                        else
                        {  // if they don't intersect on a given axis, then the solid and the line can't intersect.
                            planesTest = false;
                            break;
                        }
                    }
                    if (planesTest == true)
                    {
                        // Edges shorter than about 0.0316, whose squared length is below 0.001,
                        // are not intersected. Their results stay empty.
                        if (distance_squared >= 0.001)
                        {
                            // From here distance_squared holds the edge length. It is also the
                            // upper end of the parameter range passed on below.
                            distance_squared = Math.Sqrt(distance_squared);
                            for (int i = 0; i < 3; i++) direction[i] = direction[i] / distance_squared; // This is the line normal

                            // Ok, now that we've found the normal, we need to find out if this intersects        

                            foreach (Face face in facesToTest)
                            {
                                if (face.Surface is Plane)
                                {
                                    double intersection = 0;
                                    int result = ClashLineEdgeWithPlaneFace(edge, face, direction, out intersection);

                                    if (result >= 0)
                                    {
                                        StoreResults(results, intersection, result);
                                    }
                                }
                                else if ((face.Surface is Cone) && (bOmitNonPlanar == false))
                                {
                                    double intersection = 0;
                                    int result = ClashLineEdgeWithConeFace(edge, face, out intersection);

                                    if (result >= 0)
                                    {
                                        StoreResults(results, intersection, result);
                                    }
                                }
                            }
                        }
                        if (results.Count > 0)
                        {
                            double clash = CalculateClashPoint(distance_squared, results[0]);

                            // A single crossing is accepted directly. Several crossings must pair
                            // into an entry and exit that overlap the edge.
                            if ((results.Count == 1) || (CheckForZoneOverlap(0.0, distance_squared, results, out clash)))
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    intersectionPoint[i] = edge.StartVertex.Position[i] + direction[i] * clash;
                                }
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses a clash parameter from one result. A product such as (0 - entry) * (entry -
        /// ptl2) &gt;= 0 means entry lies in [0, ptl2]. For example, with ptl2 = 5, entry 2 gives 6
        /// (inside) and entry 7 gives -14 (outside).
        /// </summary>
        private static double CalculateClashPoint(double ptl2, double[] resultSet)
        {
            double clash = 0;
            double entry = 0;
            double exit = 0;

            // A code of -1 marks a culled result. Any other code passes this test.
            if (Math.Abs(resultSet[1] + 1) > 0.5)
            { // then we have an entry
                entry = resultSet[0];
            }
            else if (Math.Abs(resultSet[1] + 1) > 0.5)
            {
                exit = resultSet[0];
            }

            // if the entry lies between 0 and ptl2 then the entry is the clash
            if (((0.0 - entry) * (entry - ptl2)) >= 0.0)
            {
                clash = entry;
            }
            // if the exit lies between 0 and ptl2 then the exit is the clash
            else if (((0.0 - exit) * (exit - ptl2)) >= 0.0)
            {
                clash = exit;
            }
            else if (((entry - 0.0) * (0.0 - exit)) >= 0.0)
            { // if 0 lies between entry and exit then 0 is the clash.
                clash = 0.0;
            }
            else if (((entry - ptl2) * (ptl2 - exit)) >= 0.0)
            { // if ptl2 lies between entry and exit then ptl2 is the clash
                clash = ptl2;
            }

            return clash;
        }

        /// <summary>
        /// Sorts the crossings by parameter, culls those that cannot bound a solid interior, and
        /// then takes the first remaining two as entry and exit. It returns true when that span
        /// overlaps [ptl1, ptl2] and sets clash to a point in the overlap.
        /// </summary>
        private static bool CheckForZoneOverlap(double ptl1, double ptl2, List<double[]> results, out double clash)
        {
            bool bSwapped = true;
            clash = 0;

            // The sort swaps both parameter and code together so each pair stays intact. The sort
            // happens in place, so the caller's list is reordered.
            while (bSwapped)
            {
                bSwapped = false;
                double swap = 0.0;
                for (int i = 0; i < results.Count - 1; i++)
                {
                    if (results[i + 1][0] < results[i][0])  // then swap them around.
                    {
                        bSwapped = true;
                        swap = results[i][0];
                        results[i][0] = results[i + 1][0];
                        results[i + 1][0] = swap;

                        swap = results[i][1];
                        results[i][1] = results[i + 1][1];
                        results[i + 1][1] = swap;
                    }
                }
            }

            // Now remove all the good entries and all the bad exits (remove any that come first or last as well.)
            int direction = -1;

            for (int i = 0; i < results.Count - 1; i++)
            {  // This main loop clears out the list of everything except bad exits, bad entries, and good intersections.
                double[] temp = results[i];
                // Codes are stored as doubles. Adding 0.001 before converting guards against
                // values just under a whole number.
                int code = Convert.ToInt32(temp[1] + 0.001);

                if (code == 10 && direction == 1)
                {
                    // Setting the code to -1 marks the result as culled without removing it from
                    // the list.
                    temp[1] = -1.0;
                }
                else if (code == 11 && direction == -1)
                {
                    temp[1] = -1.0;
                }
                else if (code <= 1 && i == results.Count - 1) // no clash and no entry
                {
                    temp[1] = -1.0;
                }
                else if (code <= 1 && direction == -1)
                {
                    int nextCode = Convert.ToInt32(results[i + 1][1] + 0.001);

                    if (nextCode <= 2 || nextCode == 10)
                    {
                        temp[1] = -1.0;
                    }
                    else
                    {
                        direction = -direction;
                    }
                }
                else
                {
                    direction = -direction;
                }
            }

            int resultTotalAfterCulling = 0;
            double good_entry = 0.0;
            double good_exit = 0.0;

            // The first uncculled result becomes the entry. The scan for the exit starts after the
            // count of results taken so far.
            for (int i = resultTotalAfterCulling; i < results.Count; i++)
            {
                double[] temp = results[i];
                if (Math.Abs(temp[1] + 1) > 0.5)
                {
                    good_entry = temp[0];
                    resultTotalAfterCulling++;
                    break;
                }
            }

            for (int i = resultTotalAfterCulling; i < results.Count; i++)
            {
                double[] temp = results[i];
                if (Math.Abs(temp[1] + 1) > 0.5)
                {
                    good_exit = temp[0];
                    resultTotalAfterCulling++;
                    break;
                }
            }

            // If no two results survive, the entry and exit stay at 0. The strict test in
            // CheckOverlap then reports no overlap.
            if (CheckOverlap(ptl1, ptl2, good_entry, good_exit))
            {
                // if the entry lies between ptl1 and ptl2 then the entry is the clash
                if ((ptl1 - good_entry) * (good_entry - ptl2) >= 0.0)
                {
                    clash = good_entry;
                }
                // if the exit lies between ptl1 and ptl2 then the exit is the clash
                else if ((ptl1 - good_exit) * (good_exit - ptl2) >= 0.0)
                {
                    clash = good_exit;
                }
                else if ((good_entry - ptl1) * (ptl1 - good_exit) >= 0.0)
                {
                    clash = ptl1;
                }
                else if ((good_entry - ptl2) * (ptl2 - good_exit) >= 0.0)
                {
                    clash = ptl2;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends a crossing as {parameter, code}. A crossing within 0.1 of an earlier one is
        /// taken to be the same point seen through another face, so it is merged. A code below 10
        /// then gains 10, and a code of 1 forces the code back to 1. Codes of 2 or more are always
        /// appended unmerged.
        /// </summary>
        private static void StoreResults(List<double[]> results, double intersection, int output)
        {
            // Intersections within 0.1 of an existing result are merged into that result.

            if (results.Count == 0 || output >= 2)
            {
                double[] result = new double[2];
                result[0] = intersection;
                result[1] = output;

                results.Add(result);
            }
            else
            {
                bool add = true;
                foreach (double[] existingResult in results)
                {
                    if (Math.Abs(existingResult[0] - intersection) <= 0.1)
                    {
                        if (existingResult[1] < 10)
                        {
                            existingResult[1] = existingResult[1] + 10;
                        }
                        if (output == 1)
                        {
                            existingResult[1] = 1;  // Edge detected in one direction.
                        }

                        add = false;
                        break;
                    }
                }

                if (add)
                {
                    double[] result = new double[2];
                    result[0] = intersection;
                    result[1] = output;
                    results.Add(result);
                }
            }
        }

        /// <summary>
        /// Returns 12 with the edge parameter of the first line-cone hit that lies on the edge and
        /// inside the face. Otherwise it returns -1. The code 12 means it is always stored as a
        /// separate result.
        /// </summary>
        private static int ClashLineEdgeWithConeFace(Edge edge, Face face, out double intersection)
        {
            intersection = 0.0;
            Cone cone = face.Surface as Cone;
            Line line = edge.Curve as Line;

            if (cone != null && line != null)
            {
                Vector3[] intersections = Intersect.LineCone(line, cone);

                if (intersections != null)
                {
                    foreach (Vector3 v in intersections)
                    {
                        if (edge.IsOnEdge(v) && face.PointWithinOuterLoop(v))
                        {
                            intersection = line.NearParameter(v);
                            return 12;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns -1 for no usable hit. Otherwise it returns 0 or 1 from the side test below, and
        /// a boundary hit turns that into 2 or 12. intersection is the distance along edgeNormal
        /// from the start vertex, which is the parameter the caller uses.
        /// </summary>
        private static int ClashLineEdgeWithPlaneFace(Edge edge, Face face, Vector3 edgeNormal, out double intersection)
        {
            double coefficient = 0;
            double dotProduct = 0;
            intersection = 0;

            Plane pl = face.Surface as Plane;
            if (pl != null)
            {
                // Results: ret[0]= parameter of intersection with line, 
                //          ret[1]=0  (no intersection)   no clash                 for valid intersections always >= 0.0
                //          ret[1]=1  (intersection)      clash with edge shrunk
                //          ret[1]=10 (exit intersection)
                //          ret[1]=11 (entry intersection)        also ret[1]+10 if edge intersects with more than one face
                //          ret[1] = -1 if outside projection of face

                //  Method:
                //   find t s.t. (x0+n1*t,y0+n2*t,z0+n3*t).p = pd  where p = plane normal, pd = distance along this normal. 
                //   then find t s.t. also in plane where distance = pd
                //          for planes :  (a1,a2,a3) is a point on the plane, so a.p = pd where pd is the plane's normal distance
                //          then (x0+n1*t-a1)*p1 + (y0+n2*t-a2)*p2+(z0+n3*t-a3)*p3=0

                double u1 = pl.Normal % edge.StartVertex.Position + pl.Distance;
                double u2 = pl.Normal % edge.EndVertex.Position + pl.Distance;
                // Both end points more than 0.001 to the same side of the plane means the edge
                // cannot cross it.
                if ((u1 > Intersect.DistanceTolerance) && (u2 > Intersect.DistanceTolerance))
                {
                    return -1;  // no values here.
                }
                if ((u1 < -Intersect.DistanceTolerance) && (u2 < -Intersect.DistanceTolerance))
                {
                    return -1;  // no values here.
                }
                // The first facet point of the outer loop is used as a known point on the plane.
                Vector3 v1 = face.LoopList[0].GetLoopFacets().ElementAt<Vector3>(0);

                for (int i = 0; i < 3; i++)
                {
                    coefficient = coefficient + (edge.StartVertex.Position[i] - v1[i]) * pl.Normal[i];
                    dotProduct = dotProduct + pl.Normal[i] * edgeNormal[i];
                }

                // An edge nearly parallel to the plane has no single crossing. Dividing by this
                // dot product would blow up.
                if (Math.Abs(dotProduct) <= 0.001)
                {
                    return -1;  // No intersection
                }

                // This solves (start + edgeNormal * t - v1) . n = 0 for t.
                intersection = -coefficient / dotProduct;

                Vector3 intersectionPoint = new Vector3();
                for (int i = 0; i < 3; i++)
                {
                    intersectionPoint[i] = edge.StartVertex.Position[i] + edgeNormal[i] * intersection;
                }
                // Now we need to check if it's within the face.

                Face.PointOnFaceState result = face.PointInPlaneFaceCheckInnerLoops(intersectionPoint);

                if (result == Face.PointOnFaceState.Outside)
                {
                    return -1;
                }

                // Next check - the edge can clash with the outer edge of a plane, yet still be within the plane.  If the
                // edge passes through the plane, yet still remains perpannicular (Left->Right->Left) then
                // this may be mistaken for an intersection event.
                // We could check if the edge intersects within the plane without bounding box, but the edge intersection may not take
                // into account the face of the line.   To take this into account, an extra tiny edge is constructed from this intersection
                // poin as such the following line is created:
                // [v1] [intersectionPoint] [edgeNormal] == [intersectionPoint + edgeNormal]
                // The two lines should cross
                double[] extraEdge = new double[3];
                // The direction from v1 to the point one unit past the crossing, measured against
                // the normal, sets the multiplier to 0 or 1. The zone check reads this as a side.
                for (int i = 0; i < 3; i++)
                {
                    extraEdge[i] = intersectionPoint[i] + edgeNormal[i] - v1[i];
                }
                double magnitude = Math.Sqrt(extraEdge[0] * extraEdge[0] + extraEdge[1] * extraEdge[1] + extraEdge[2] * extraEdge[2]);

                for (int i = 0; i < 3; i++)
                {
                    extraEdge[i] = extraEdge[i] / magnitude;    // Normalize

                }

                double dotProduct2 = extraEdge[0] * pl.Normal[0] + extraEdge[1] * pl.Normal[1] + extraEdge[2] * pl.Normal[2];
                int multiplier = 0;
                if (dotProduct2 > 0)  // Opposite way to line.
                {
                    multiplier = 1;
                }

                if (result == Face.PointOnFaceState.OnBoundary)
                {
                    // A hit on the face boundary maps 0 to 2 and 1 to 12, so it is never merged in
                    // StoreResults.
                    multiplier = multiplier * 10 + 2;
                }
                return multiplier;
            }
            else
            {
                System.Diagnostics.Debug.Assert(false, "Need to deal with non-planar surface");
                return -1;
            }

            
        }


        /// <summary>
        /// Open-interval overlap: ranges that only touch at an end do not overlap. For example, [0,
        /// 2] and [2, 5] return false.
        /// </summary>
        public static bool CheckOverlap(double zone1Min, double zone1Max, double zone2Min, double zone2Max)
        {
            if (zone2Min >= zone1Max) return false;
            if (zone2Max <= zone1Min) return false;
            return true;
        }
    }
}
