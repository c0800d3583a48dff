/*
 * Grows or shrinks a boundary solid in place by a signed offset. It moves every plane or cone
 * face, rebuilds each line or arc edge from the moved surfaces, then recomputes vertex positions
 * from the planes or edge lines that meet at them. Vertices where four or more distinct planes
 * fail to meet in one point are repaired afterwards, by splitting the vertex (four edges) or
 * replacing it with a triangle fan (other counts). Failures are reported by Trace and a false
 * return value, and the solid keeps every change made before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.Shared.Geometry;
using System.Diagnostics;


namespace TALLENEX.Shared.SolidModel
{
    public static class Offset
    {
        /// <summary>
        /// Order matters: edges are rebuilt from the already moved faces, and vertices are rebuilt
        /// from the already rebuilt edges and faces.
        /// </summary>
        public static bool Expand(BrepSolid solid, double offset)
        {
            try
            {
                foreach (var face in solid.FaceList)
                {
                    if (face.Surface is Plane)
                    {
                        var surface = face.Surface as Plane;
                        // Only the plane's distance term changes. Later code treats Normal % p +
                        // Distance as the plane equation, so subtracting offset moves the plane
                        // along its normal by offset / |Normal|.
                        face.Surface = new Plane(surface.Normal, surface.Distance - offset);
                    }
                    else if (face.Surface is Cone)
                    {
                        // cones need to be offset towards or away from axis depending on angle definition
                        var surface = face.Surface as Cone;
                        // Example: SinAngle 0.5 and offset 1 add 2 to the radius.
                        double radius = surface.Radius + offset / surface.SinAngle;
                        face.Surface = new Cone(surface.Centre, surface.Axis, radius, surface.Angle);
                    }
                    else
                    {
                        Trace.WriteLine("Offset.Expand failed with: Surface type not supported");
                        return false;
                    }
                }
                // Holds the edges between coplanar faces, whose lines are rebuilt from their final
                // vertex positions at the end.
                var translatedEdgeList = new List<Edge>();
                foreach (var edge in solid.EdgeList)
                {
                    if (edge.Curve is Line)
                    {
                        var curve = edge.Curve as Line;
                        if (edge.ForwardCoedge != null && edge.ReversedCoedge != null)
                        {
                            var surface1 = edge.ForwardCoedge.ParentLoop.ParentFace.Surface;
                            var surface2 = edge.ReversedCoedge.ParentLoop.ParentFace.Surface;
                            // A two-sided edge is rebuilt as the intersection of its two moved
                            // surfaces.
                            var curveList = Intersect.SurfaceSurface(surface1, surface2);
                            if (curveList.Length == 1)
                            {
                                var newCurve = curveList[0] as Line;
                                // Keeps the old edge's sense: the new direction is flipped when
                                // its % product with the old direction is not positive.
                                if (newCurve.Direction % curve.Direction > 0)
                                    edge.Curve = new Line(newCurve.Position, newCurve.Direction);
                                else
                                    edge.Curve = new Line(newCurve.Position, -newCurve.Direction);
                            }
                            else if (curveList.Length == 0 && surface1 is Plane && surface2 is Plane)
                            {
                                var plane1 = surface1 as Plane;
                                var plane2 = surface2 as Plane;
                                // No intersection between two planes whose normals are within the
                                // angular tolerance means the faces are coplanar. Nearly opposite
                                // normals fall to the failure branch.
                                if (plane1.Normal % plane2.Normal > 1 - Intersect.AngularTolerance)
                                {
                                    // it is an edge between two faces on the same plane so just translate it
                                    bool allPlanar = true;
                                    var planeList1 = GetDistinctFacePlanes(edge.StartVertex.GetFaces(), out allPlanar);
                                    var planeList2 = GetDistinctFacePlanes(edge.EndVertex.GetFaces(), out allPlanar);
                                    Vector3? start = null;
                                    Vector3? end = null;
                                    // Each end is placed at the intersection of the first three
                                    // distinct planes around its vertex. With fewer planes, or
                                    // when that intersection is null, the end is moved by offset
                                    // along the shared normal.
                                    if (planeList1.Count > 2 && planeList2.Count > 2)
                                    {
                                        start = Intersect.PlanePlanePlane(planeList1[0], planeList1[1], planeList1[2]);
                                        end = Intersect.PlanePlanePlane(planeList2[0], planeList2[1], planeList2[2]);
                                    }
                                    // Start and end are worked out separately, so one end can come
                                    // from the three-plane intersection and the other from the
                                    // normal shift.
                                    if (!start.HasValue)
                                        start = edge.StartVertex.Position + offset * plane1.Normal;
                                    if (!end.HasValue)
                                        end = edge.EndVertex.Position + offset * plane1.Normal;
                                    edge.Curve = new Line(start.Value, (end.Value - start.Value).GetNormalizedCopy());
                                    // Line direction and start are provisional; the loop at the
                                    // end replaces them once the vertices have moved.
                                    translatedEdgeList.Add(edge);
                                }
                                else
                                {
                                    Trace.WriteLine("Offset.Expand failed with: Line edge between two faces with opposite normals");
                                    return false;
                                }
                            }
                            else
                            {
                                Trace.WriteLine("Offset.Expand failed with: Unexpected number of intersections");
                                return false;
                            }
                        }
                        else
                        {
                            // get the surface - may need orientation
                            Surface surface = null;
                            if (edge.ForwardCoedge != null)
                                surface = edge.ForwardCoedge.ParentLoop.ParentFace.Surface;
                            else
                                surface = edge.ReversedCoedge.ParentLoop.ParentFace.Surface;
                            // A one-sided line edge follows its single face: along the normal for
                            // a plane, or projected onto the moved cone. Other surface types leave
                            // the edge unchanged.
                            if (surface is Plane)
                            {
                                var plane = surface as Plane;
                                edge.Curve = new Line(curve.Position + offset * plane.Normal, curve.Direction);
                            }
                            else if (surface is Cone)
                            {
                                var cone = surface as Cone;
                                // Only the stored line position is projected onto the cone; the
                                // direction is kept.
                                var nearParameters = cone.NearParameters(curve.Position);
                                var position = cone.EvaluatePosition(nearParameters);
                                edge.Curve = new Line(position, curve.Direction);
                            }
                        }
                    }
                    else if (edge.Curve is Arc)
                    {
                        var curve = edge.Curve as Arc;
                        if (edge.ForwardCoedge != null && edge.ReversedCoedge != null)
                        {
                            var surface1 = edge.ForwardCoedge.ParentLoop.ParentFace.Surface;
                            var surface2 = edge.ReversedCoedge.ParentLoop.ParentFace.Surface;
                            var curveList = Intersect.SurfaceSurface(surface1, surface2);
                            // This branch also checks for a null result before counting curves.
                            if (curveList != null && curveList.Length == 1)
                            {
                                var newCurve = curveList[0] as Arc;
                                // The intersection supplies the centre and radius, while the arc
                                // keeps its old normal.
                                edge.Curve = new Arc(newCurve.Centre, curve.Normal, newCurve.Radius);
                            }
                            else
                            {
                                Trace.WriteLine("Offset.Expand failed with: Unexpected number of intersections");
                                return false;
                            }
                        }
                        else
                        {
                            // get the surface - may need orientation
                            Surface surface = null;
                            if (edge.ForwardCoedge != null)
                                surface = edge.ForwardCoedge.ParentLoop.ParentFace.Surface;
                            else
                                surface = edge.ReversedCoedge.ParentLoop.ParentFace.Surface;
                            if (surface is Plane)
                            {
                                var plane = surface as Plane;
                                edge.Curve = new Arc(curve.Centre + offset * plane.Normal, curve.Normal, curve.Radius);
                            }
                            else if (surface is Cone)
                            {
                                var cone = surface as Cone;
                                // On a cone, a one-sided arc moves back along the axis by offset *
                                // CosAngle and its radius grows by offset * SinAngle.
                                var centre = curve.Centre - offset * cone.CosAngle * cone.Axis;
                                var radius = curve.Radius + offset * cone.SinAngle;
                                edge.Curve = new Arc(centre, curve.Normal, radius);
                            }
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Offset.Expand failed with: Curve type is not supported");
                        return false;
                    }
                }
                // Vertices whose four or more distinct planes give no common point are held here
                // for repair after every vertex has been visited.
                var multiFaceVertex = new List<Vertex>();
                foreach (var vertex in solid.VertexList)
                {
                    var faceList = vertex.GetFaces();
                    bool allPlanar = true;
                    // Faces on the same plane count once, so two coplanar faces meeting at a
                    // vertex count as one plane.
                    var planeList = GetDistinctFacePlanes(faceList, out allPlanar);
                    if (allPlanar)
                    {
                        Vector3? intersect = null;
                        switch (planeList.Count)
                        {
                            case 1:
                                // With one distinct plane, all faces at the vertex are coplanar
                                // and the vertex moves along that plane's normal.
                                vertex.Position = vertex.Position + offset * planeList[0].Normal;
                                break;
                            case 2:
                                {
                                    // Two planes meet in a line, so the point comes from two
                                    // non-parallel edge lines through the vertex. If there are not
                                    // two such lines, the vertex is projected onto its first
                                    // edge's curve.
                                    var lineList = GetNonColinearLines(vertex.EdgeList);
                                    intersect = null;
                                    if (lineList.Count > 1)
                                        intersect = Intersect.LineLine(lineList[0], lineList[1]);
                                    if (intersect != null)
                                        vertex.Position = intersect.Value;
                                    else
                                    {
                                        // Projecting onto the rebuilt curve keeps the vertex on
                                        // the moved edge when no intersection can be found.
                                        var curve = vertex.EdgeList[0].Curve;
                                        vertex.Position = curve.EvaluatePosition(curve.NearParameter(vertex.Position));
                                    }

                                }
                                break;
                            case 3:
                                {
                                    // Three distinct planes are tried first. If they give no point
                                    // and there are fewer than two non-parallel lines, the vertex
                                    // keeps its position.
                                    intersect = Intersect.PlanePlanePlane(planeList[0], planeList[1], planeList[2]);
                                    if (intersect != null)
                                        vertex.Position = intersect.Value;
                                    else
                                    {
                                        var lineList = GetNonColinearLines(vertex.EdgeList);
                                        if (lineList.Count > 1)
                                        {
                                            intersect = Intersect.LineLine(lineList[0], lineList[1]);
                                            if (intersect != null)
                                                vertex.Position = intersect.Value;
                                            else
                                            {
                                                Trace.WriteLine("Offset.Expand failed with: cannot find intersection point");
                                                return false;
                                            }
                                        }
                                    }
                                }
                                break;
                            default:
                                {
                                    var positionArray = new List<Vector3>();
                                    for (int i = 0; i < planeList.Count; i++)
                                    {
                                        // Every cyclic triple is intersected. Example with four
                                        // planes: (0,1,2), (1,2,3), (2,3,0), (3,0,1).
                                        intersect = Intersect.PlanePlanePlane(planeList[i], planeList[(i + 1) % planeList.Count], planeList[(i + 2) % planeList.Count]);
                                        if (intersect != null)
                                            positionArray.Add(intersect.Value);
                                    }
                                    bool equalIntersect = false;
                                    if (positionArray.Count > 0)
                                    {
                                        equalIntersect = true;
                                        // Points are compared exactly with !=, so any rounding
                                        // difference sends the vertex to the tolerance search.
                                        for (int i = 1; i < positionArray.Count; i++)
                                            if (positionArray[0] != positionArray[i])
                                                equalIntersect = false;
                                    }

                                    if (equalIntersect)
                                        vertex.Position = positionArray[0];
                                    else
                                    {
                                        bool done = false;
                                        foreach (var pos in positionArray)
                                        {
                                            double max = 0;
                                            foreach (var plane in planeList)
                                            {
                                                // Distance from pos to the plane, using the plane
                                                // equation; the largest over all planes must be
                                                // within DistanceTolerance.
                                                var diff = Math.Abs(plane.Normal % pos + plane.Distance);
                                                if (diff > max)
                                                    max = diff;
                                            }
                                            if (max < Intersect.DistanceTolerance)
                                            {
                                                vertex.Position = pos;
                                                done = true;
                                                break;
                                            }
                                        }
                                        // This break leaves the switch, so a vertex placed by the
                                        // tolerance search is not added to multiFaceVertex.
                                        if (done)
                                            break;
                                        multiFaceVertex.Add(vertex);
                                        // proper intersection not calculated - will try later if possible
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // A vertex listing the same arc edge twice lies on a closed arc and is
                        // projected onto the rebuilt arc.
                        if (vertex.EdgeList.Count == 2 && vertex.EdgeList[0] == vertex.EdgeList[1] && vertex.EdgeList[0].Curve is Arc)
                        {
                            var curve = vertex.EdgeList[0].Curve as Arc;
                            vertex.Position = curve.EvaluatePosition(curve.NearParameter(vertex.Position));
                        }
                        else
                        {
                            // Other non-planar vertices use two non-parallel edge lines. With
                            // fewer than two such lines, the vertex keeps its position.
                            var lineList = GetNonColinearLines(vertex.EdgeList);
                            if (lineList.Count > 1)
                            {
                                var intersection = Intersect.LineLine(lineList[0], lineList[1]);
                                if (intersection != null)
                                    vertex.Position = intersection.Value;
                                else
                                {
                                    Trace.WriteLine("Offset.Expand failed with: LineLine gave null intersection");
                                    return false;
                                }
                            }
                        }
                    }
                }
                // Repair needs every edge at the vertex to have both coedges, because the ring
                // walks cross from each coedge to its partner.
                foreach (var vertex in multiFaceVertex)
                {
                    bool isStitched = true;
                    foreach (var edge in vertex.EdgeList)
                    {
                        if (edge.ForwardCoedge == null)
                        {
                            isStitched = false;
                            break;
                        }
                        if (edge.ReversedCoedge == null)
                        {
                            isStitched = false;
                            break;
                        }
                    }
                    if (isStitched)
                    {
                        // FourFaceAtVertex returns true on every path, so only the general case
                        // can make Expand fail here.
                        if (vertex.EdgeList.Count == 4)
                            FourFaceAtVertex(vertex);
                        else if (!MultiFaceAtVertex(vertex, offset))
                        {
                            Trace.WriteLine("Offset.Expand failed with: Cannot fix a multi-face vertex whose faces do not form one ring");
                            return false;
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Offset.Expand failed with: Cannot fix a multi-face vertex where the edges are not stitched");
                        return false;
                    }
                }
                // These edges span coplanar faces, so their line is rebuilt from the end vertices'
                // final positions after all vertex moves.
                foreach (var edge in translatedEdgeList)
                {
                    var direction = edge.EndVertex.Position - edge.StartVertex.Position;
                    var normDirection = direction.GetNormalizedCopy();
                    edge.Curve = new Line(edge.StartVertex.Position, normDirection);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Offset.Expand failed with: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces a vertex where several faces meet with a small planar triangle fan. Each
        /// incident edge is cut a short distance from the vertex and the cuts are joined. It
        /// returns false when the face and edge counts differ or the walk around the vertex does
        /// not close.
        /// </summary>
        static private bool MultiFaceAtVertex(Vertex vertex, double offset)
        {
            var faceList = vertex.GetFaces();
            if (faceList.Count == vertex.EdgeList.Count)
            {
                // The walk needs a coedge that ends at the vertex, so a forward coedge that starts
                // there is swapped for its partner.
                var firstCoedge = vertex.EdgeList[0].ForwardCoedge;
                if (firstCoedge.StartVertex == vertex)
                    firstCoedge = firstCoedge.PartnerCoedge;

                var nextCoedge = firstCoedge;
                var coedgeList = new List<Coedge>();
                // In a loop, the next coedge starts at the vertex, and its partner ends there
                // again on the neighbouring face. Repeating this once per edge steps once around
                // the vertex.
                for (int i = 0; i < vertex.EdgeList.Count; i++)
                {
                    coedgeList.Add(nextCoedge);
                    nextCoedge = nextCoedge.NextCoedge.PartnerCoedge;
                }
                // The faces form one ring only if the walk returns to the first coedge after
                // exactly one step per edge.
                if (nextCoedge == firstCoedge)
                {
                    // The cut distance starts at 10% of |offset| and shrinks to 5% of any coedge
                    // seen so far that is shorter. Example: offset 2 gives 0.2; a coedge of length
                    // 10 keeps 0.2 and one of length 2 lowers it to 0.1.
                    double nominalLength = 0.1 * Math.Abs(offset);
                    var newVertexDict = new Dictionary<Coedge, Vector3>();
                    foreach (var coedge in coedgeList)
                    {
                        double length = (coedge.StartVertex.Position - coedge.EndVertex.Position).Length();
                        if (length * 0.05 < nominalLength)
                            nominalLength = length * 0.05;
                        var direction = (coedge.StartVertex.Position - coedge.EndVertex.Position).GetNormalizedCopy();
                        // Each coedge ends at the vertex, so the cut point lies that distance back
                        // along the edge and is then projected onto the edge's line. The cast
                        // needs line edges.
                        var position = coedge.EndVertex.Position + nominalLength * direction;
                        var curve = coedge.Edge.Curve as Line;
                        position = curve.EvaluatePosition(curve.NearParameter(position));
                        newVertexDict.Add(coedge, position);
                    }
                    {
                        var outerEdgeArray = new Edge[coedgeList.Count];
                        // The fan fills outerEdgeArray, whose entry i starts at the new vertex
                        // matched with coedgeList[i].
                        CreateTriangleFan(vertex.ParentSolid, newVertexDict.Values.ToArray(), outerEdgeArray);
                        {
                            for (int i = 0; i < coedgeList.Count; i++)
                            {
                                var coedge = coedgeList[i];
                                var edge = coedge.Edge;
                                var vertex2 = outerEdgeArray[i].StartVertex;
                                // The old edge is shortened by moving whichever end was the
                                // repaired vertex onto its cut point.
                                if (edge.StartVertex == vertex)
                                    edge.StartVertex = vertex2;
                                else
                                    edge.EndVertex = vertex2;
                                vertex2.EdgeList.Add(edge);
                                var nextEdge = coedge.NextCoedge;
                                var index = nextEdge.ParentLoop.CoedgeList.IndexOf(nextEdge);
                                // A forward coedge of outer edge i is inserted just before the
                                // coedge following coedge i in its loop, so the face's boundary
                                // now crosses the cut.
                                var forwardCoedge = new Coedge(nextEdge.ParentLoop, outerEdgeArray[i], Coedge.Direction.Forward);
                                nextEdge.ParentLoop.CoedgeList.Insert(index, forwardCoedge);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one ring vertex per position, an outer edge from each vertex to the next, and
        /// diagonals from vertex 0 to vertex i + 2. It then adds n - 2 triangular plane faces to
        /// the solid. It needs at least three positions, because fewer give a negative array size.
        /// </summary>
        static void CreateTriangleFan(BrepSolid brep, Vector3[] positionArray, Edge[] outerEdgeArray)
        {
            var outerVertexArray = new Vertex[positionArray.Length];
            for (int i = 0; i < positionArray.Length; i++)
                outerVertexArray[i] = new Vertex(positionArray[i]);
            for (int i = 0; i < outerVertexArray.Length; i++)
                outerEdgeArray[i] = new Edge(outerVertexArray[i], outerVertexArray[(i + 1) % outerVertexArray.Length]);
            // Example with five positions: diagonals 0-2 and 0-3, and triangles (0,2,1), (0,3,2),
            // (0,4,3).
            var innerEdgeArray = new Edge[outerVertexArray.Length - 3];
            for (int i = 0; i < outerVertexArray.Length - 3; i++)
                innerEdgeArray[i] = new Edge(outerVertexArray[0], outerVertexArray[i + 2]);
            int n = outerVertexArray.Length - 2;
            // A single triangle uses the three outer edges reversed, so its loop runs 0, 2, 1, and
            // the normal from CalculateNormal is negated.
            if (n == 1)
            {
                var normal = -Functions.CalculateNormal(positionArray.ToList());
                var surface = new Plane(positionArray[0], normal);
                var face = new Face(surface);
                var loop = face.AddLoop();
                loop.AddCoedge(outerEdgeArray[2], Coedge.Direction.Reversed);
                loop.AddCoedge(outerEdgeArray[1], Coedge.Direction.Reversed);
                loop.AddCoedge(outerEdgeArray[0], Coedge.Direction.Reversed);
                brep.AddFace(face);
            }
            else
            {
                // Each diagonal is used forward by one triangle and reversed by the next, and each
                // outer edge is used once reversed. The first triangle closes with outer edge 0
                // and the last opens with the final outer edge.
                for (int i = 0; i < n; i++)
                {
                    var triangle = new List<Vector3>();
                    triangle.Add(positionArray[0]);
                    triangle.Add(positionArray[i + 2]);
                    triangle.Add(positionArray[i + 1]);
                    var normal = Functions.CalculateNormal(triangle);
                    var surface = new Plane(triangle[0], normal);
                    var face = new Face(surface);
                    var loop = face.AddLoop();
                    if (i == n - 1)
                        loop.AddCoedge(outerEdgeArray[i + 2], Coedge.Direction.Reversed);
                    else
                        loop.AddCoedge(innerEdgeArray[i], Coedge.Direction.Forward);
                    loop.AddCoedge(outerEdgeArray[i + 1], Coedge.Direction.Reversed);
                    if (i == 0)
                        loop.AddCoedge(outerEdgeArray[0], Coedge.Direction.Reversed);
                    else
                        loop.AddCoedge(innerEdgeArray[i - 1], Coedge.Direction.Reversed);
                    brep.AddFace(face);
                }
            }
        }

        /// <summary>
        /// Splits a vertex shared by four plane faces into two vertices joined by a new edge when
        /// the four planes have no common point. The walk and the Plane casts assume every face is
        /// planar and every edge has both coedges.
        /// </summary>
        static private bool FourFaceAtVertex(Vertex vertex)
        {
            const bool result = true;

            var loopList = new List<Loop>();
            Coedge firstCoedge = null;
            // The start loop is the one on the first edge's reversed coedge; the last coedge in it
            // that starts at the vertex becomes firstCoedge.
            loopList.Add(vertex.EdgeList[0].ReversedCoedge.ParentLoop);

            foreach (var item in loopList[0].CoedgeList)
            {
                if (item.StartVertex == vertex)
                    firstCoedge = item;
            }

            // Each partner-then-next step crosses to the neighbouring face around the vertex, so
            // loopList holds the four faces in ring order.
            var coedge2 = firstCoedge.PartnerCoedge;
            var coedge3 = coedge2.NextCoedge;
            loopList.Add(coedge2.ParentLoop);

            var coedge4 = coedge3.PartnerCoedge;
            var coedge5 = coedge4.NextCoedge;
            loopList.Add(coedge4.ParentLoop);

            var coedge6 = coedge5.PartnerCoedge;
            var coedge7 = coedge6.NextCoedge;
            loopList.Add(coedge6.ParentLoop);

            var planeList = new List<Plane>();
            foreach (var item in loopList)
                planeList.Add(item.ParentFace.Surface as Plane);

            // Each point is where three neighbouring planes meet. The split uses one pair of
            // opposite points: 1 and 3, or 4 and 2.
            var intersect1 = Intersect.PlanePlanePlane(planeList[0], planeList[1], planeList[2]);
            var intersect2 = Intersect.PlanePlanePlane(planeList[1], planeList[2], planeList[3]);
            var intersect3 = Intersect.PlanePlanePlane(planeList[2], planeList[3], planeList[0]);
            var intersect4 = Intersect.PlanePlanePlane(planeList[3], planeList[0], planeList[1]);

            // A pair with a missing point is avoided; otherwise the pair whose first point is
            // nearer firstCoedge's end vertex wins. If the chosen pair also has a null point,
            // .Value throws and Expand's catch returns false.
            bool cycleCheck = false;
            if (intersect2 == null || intersect4 == null)
                cycleCheck = true;
            else if (intersect1 == null || intersect3 == null)
                cycleCheck = false;
            else
            {
                double length1 = (intersect1.Value - firstCoedge.EndVertex.Position).LengthSquared();
                double length2 = (intersect4.Value - firstCoedge.EndVertex.Position).LengthSquared();
                cycleCheck = length1 < length2;
            }

            if (cycleCheck)
            {
                // The old vertex moves to one intersection, and a new vertex at the opposite one
                // takes over the two edges reached through coedge6 and coedge7.
                vertex.Position = intersect1.Value;

                var normalVertex = new Vertex(intersect3.Value);
                if (coedge6.Edge.StartVertex == vertex)
                    coedge6.Edge.StartVertex = normalVertex;
                else if (coedge6.Edge.EndVertex == vertex)
                    coedge6.Edge.EndVertex = normalVertex;
                normalVertex.EdgeList.Add(coedge6.Edge);

                if (coedge7.Edge.StartVertex == vertex)
                    coedge7.Edge.StartVertex = normalVertex;
                else if (coedge7.Edge.EndVertex == vertex)
                    coedge7.Edge.EndVertex = normalVertex;
                normalVertex.EdgeList.Add(coedge7.Edge);

                vertex.EdgeList.Remove(coedge6.Edge);
                vertex.EdgeList.Remove(coedge7.Edge);

                // The joining edge is added to the two faces that keep both vertices, reversed in
                // one loop and forward in the other.
                var newEdge = new Edge(vertex, normalVertex);
                var newCoedge = new Coedge(loopList[0], newEdge, Coedge.Direction.Reversed);
                var index = loopList[0].CoedgeList.IndexOf(firstCoedge);
                loopList[0].CoedgeList.Insert(index, newCoedge);

                var newCoedge2 = new Coedge(loopList[2], newEdge, Coedge.Direction.Forward);
                var index2 = loopList[2].CoedgeList.IndexOf(coedge5);
                loopList[2].CoedgeList.Insert(index2, newCoedge2);
            }
            else
            {
                // Mirror case: the new vertex takes the edges of coedge4 and coedge5, and the
                // joining edge goes into loops 1 and 3.
                vertex.Position = intersect4.Value;

                var normalVertex = new Vertex(intersect2.Value);
                if (coedge4.Edge.StartVertex == vertex)
                    coedge4.Edge.StartVertex = normalVertex;
                else if (coedge4.Edge.EndVertex == vertex)
                    coedge4.Edge.EndVertex = normalVertex;
                normalVertex.EdgeList.Add(coedge4.Edge);

                if (coedge5.Edge.StartVertex == vertex)
                    coedge5.Edge.StartVertex = normalVertex;
                else if (coedge5.Edge.EndVertex == vertex)
                    coedge5.Edge.EndVertex = normalVertex;
                normalVertex.EdgeList.Add(coedge5.Edge);

                vertex.EdgeList.Remove(coedge4.Edge);
                vertex.EdgeList.Remove(coedge5.Edge);

                var newEdge = new Edge(vertex, normalVertex);
                var newCoedge = new Coedge(loopList[1], newEdge, Coedge.Direction.Forward);
                var index = loopList[1].CoedgeList.IndexOf(coedge3);
                loopList[1].CoedgeList.Insert(index, newCoedge);

                var newCoedge2 = new Coedge(loopList[3], newEdge, Coedge.Direction.Reversed);
                var index2 = loopList[3].CoedgeList.IndexOf(coedge7);
                loopList[3].CoedgeList.Insert(index2, newCoedge2);
            }
            return result;
        }

        /// <summary>
        /// Keeps, in list order, each line edge whose direction is not within the angular tolerance
        /// of one already kept. Math.Abs makes opposite directions count as colinear, and edges
        /// that are not lines are skipped.
        /// </summary>
        static private List<Line> GetNonColinearLines(List<Edge> edgeList)
        {
            var lineList = new List<Line>();
            foreach (var edge in edgeList)
            {
                if (edge.Curve is Line)
                {
                    var curve = edge.Curve as Line;
                    bool isColinear = false;
                    foreach (var line in lineList)
                    {
                        if (Math.Abs(line.Direction % curve.Direction) > 1 - Intersect.AngularTolerance)
                            isColinear = true;
                    }
                    if (!isColinear)
                        lineList.Add(curve);
                }
            }
            return lineList;
        }

        /// <summary>
        /// Collects the face planes around a vertex, merging planes with nearly equal normals and
        /// distances. Opposite normals stay distinct because no Math.Abs is applied. Faces that are
        /// not planes are skipped and set allPlanar to false.
        /// </summary>
        static private List<Plane> GetDistinctFacePlanes(List<Face> faceList, out bool allPlanar)
        {
            var planeList = new List<Plane>();
            allPlanar = true;
            foreach (var face in faceList)
            {
                if (face.Surface is Plane)
                {
                    var surface = face.Surface as Plane;
                    bool isSame = false;
                    foreach (var plane in planeList)
                    {
                        if (plane.Normal % surface.Normal > 1 - Intersect.AngularTolerance  && Math.Abs(plane.Distance - surface.Distance) < Intersect.DistanceTolerance)
                        {
                            isSame = true;
                            break;
                        }
                    }
                    if (!isSame)
                        planeList.Add(surface);
                }
                else
                    allPlanar = false;
            }
            return planeList;
        }
    }
}
