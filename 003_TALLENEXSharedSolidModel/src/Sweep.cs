/*
 * Builds boundary-representation solids by extruding a face along a vector, by revolving it about
 * an axis in polygonal steps, or by chaining both along a path of line and arc edges. Each builder
 * copies the face's vertices and edges to a moved position and links each original vertex to its
 * copy with a straight edge. Each edge pair is then closed into a four-edge side face, whose
 * surface comes from SweepCurve or from the quad's own normal. SweepAlongPaths calls SweepFace and
 * RevolveFace per path segment and gathers their lumps into one solid. SweepFace and RevolveFace
 * trace any exception and return false with a null solid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    public static class Sweep
    {
        #region Sweep

        /// <summary>
        /// Extrudes face by vector into a closed shell. The face itself, after reversal, becomes
        /// the bottom, a translated copy becomes the top, and each coedge contributes one side
        /// face. The input face is changed in place by Reverse and kept in the result, even if a
        /// later step throws. Each vertex may start only one coedge across all loops, because a
        /// repeated key makes Dictionary.Add throw and the method return false.
        /// </summary>
        public static bool SweepFace(Face face, Vector3 vector, out BrepSolid brepSolid)
        {
            bool ok = true;
            brepSolid = null;
            try
            {
                // assure right direction of surface normal, as this will be swept in vector direction
                if (face.Surface is Plane)
                {
                    Plane pln = face.Surface as Plane;
                    if (pln.Normal % vector < 0)
                    {
                        face.Reverse();
                    }
                }

                // collect faces which will form the complete swept solid
                List<Face> faceList = new List<Face>();

                // add start face
                faceList.Add(face);

                // store vertices
                Dictionary<Vertex, Vertex> vertexMap = new Dictionary<Vertex, Vertex>();
                // vertEdgeMap keys each original vertex to the straight side edge joining it to
                // its translated copy; the side faces below look these edges up by vertex.
                Dictionary<Vertex, Edge> vertEdgeMap = new Dictionary<Vertex, Edge>();

                // walk all vertices in initial face, create copies and line edge connecting initial to copy
                foreach (Loop loop in face.LoopList)
                {
                    foreach (Coedge coedge in loop.CoedgeList)
                    {
                        Vertex vertex = coedge.StartVertex;
                        Vertex vertex2 = new Vertex(vertex.Position + vector);
                        vertexMap.Add(vertex, vertex2);
                        Edge edge = new Edge(vertex, vertex2);
                        vertEdgeMap.Add(vertex, edge);             // mapping vertex to edge clearer than mapping edge to vertex
                    }
                }

                List<Coedge> coedgeList;
                Edge edge1, edge2;
                Curve curve;
                Coedge coedge1, coedge2;
                Loop loop2;

                // collection holding pair of coedges, initial and swept
                List<Coedge[]> coedgePairs = new List<Coedge[]>();

                // walk initial face, copy all curves, create coedges and loops
                Matrix4 xform = Matrix4.ComposeMatrix(Matrix3.Identity, Vector3.One, vector);
                // xform above is a pure translation by vector (identity rotation, unit scale) that
                // moves the cloned curves and surface, while vertex copies were offset directly.
                // loopList1 receives the top face's loops, one per original loop and in the same
                // order.
                List<Loop> loopList1 = new List<Loop>();
                foreach (Loop loop in face.LoopList)
                {
                    coedgeList = new List<Coedge>();
                    foreach (Coedge coedge in loop.CoedgeList)
                    {
                        edge1 = coedge.Edge;
                        curve = edge1.Curve.Clone();
                        curve.Transform(xform);
                        // Both ends of the edge must be start vertices of some coedge in the face,
                        // or this lookup throws and the method returns false.
                        edge2 = new Edge(vertexMap[edge1.StartVertex], vertexMap[edge1.EndVertex], curve);
                        coedge2 = new Coedge(null, edge2, coedge.Orientation);
                        coedgePairs.Add(new Coedge[] { coedge, coedge2 });
                        coedgeList.Add(coedge2);
                    }
                    loop2 = new Loop(coedgeList.ToArray());
                    loopList1.Add(loop2);
                }

                // create new face from this and add to faces collection
                Surface sfs1 = face.Surface.Clone();
                // The top surface is cloned before face.Reverse below, so it keeps the orientation
                // the face had after the alignment with vector.
                sfs1.Transform(xform);
                Face face2 = new Face(sfs1, loopList1.ToArray());
                faceList.Add(face2);

                // flip initial face to form bottom face
                face.Reverse();

                // walk all coedge pairs
                foreach (Coedge[] pair in coedgePairs)
                {
                    coedge1 = pair[0];
                    coedge2 = pair[1];

                    // Each side loop takes the bottom edge and its top copy, both against their
                    // face coedge's orientation, plus the two side edges found by coedges[0]'s end
                    // and start vertices. That lookup works because coedges[0] lies on an original
                    // edge, whose vertices are the map's keys.
                    Coedge[] coedges = new Coedge[4];
                    if (coedge1.Orientation == Coedge.Direction.Forward)
                    {
                        coedges[0] = new Coedge(null, coedge1.Edge, Coedge.Direction.Reversed);
                    }
                    else
                    {
                        coedges[0] = new Coedge(null, coedge1.Edge, Coedge.Direction.Forward);
                    }
                    if (coedge2.Orientation == Coedge.Direction.Forward)
                    {
                        coedges[2] = new Coedge(null, coedge2.Edge, Coedge.Direction.Reversed);
                    }
                    else
                    {
                        coedges[2] = new Coedge(null, coedge2.Edge, Coedge.Direction.Forward);
                    }
                    coedges[1] = new Coedge(null, vertEdgeMap[coedges[0].EndVertex], Coedge.Direction.Forward);
                    coedges[3] = new Coedge(null, vertEdgeMap[coedges[0].StartVertex], Coedge.Direction.Reversed);

                    // form loop
                    Loop loop = new Loop(coedges);

                    // find corresponding surface
                    Surface sfs0 = SweepCurve(coedge1.Edge.Curve, vector);
                    // The side surface is swept from the bottom curve and flipped when the face
                    // coedge runs against its edge.
                    if (coedge1.Orientation == Coedge.Direction.Reversed)
                    {
                        sfs0.Reverse();
                    }
                    // add face to collection
                    faceList.Add(new Face(sfs0, loop));
                }

                // add to shell 
                Shell shell = new Shell(faceList.ToArray());

                // create solid from shell
                Lump lump = new Lump(shell);
                brepSolid = new BrepSolid(lump);
            }
            catch (Exception ex)
            {
                ok = false;
                Trace.WriteLine(ex.Message);
            }
            return ok;
        }

        /// <summary>
        /// Returns the surface traced by moving curve along vector. A line gives the plane
        /// containing it and vector. An arc gives a cylinder only when vector is parallel to its
        /// normal within AngularTolerance, and any other curve or direction throws
        /// NotImplementedException.
        /// </summary>
        public static Surface SweepCurve(Curve curve, Vector3 vector)
        {
            if (curve is Line)
            {
                Line line = curve as Line;
                // Example: a line along x swept along z gives x × z = (0,-1,0), which is negated
                // to the normal (0,1,0).
                Vector3 normal = -(line.Direction * vector).GetNormalizedCopy();
                return new Plane(line.Position, normal);
            }
            else if (curve is Arc)
            {
                Arc arc = curve as Arc;

                double dot = arc.Normal % vector.GetNormalizedCopy();
                if (Math.Abs(dot) > 1 - Intersect.AngularTolerance)
                {
                    // The cylinder is a Cone with angle ±90, centred halfway along the sweep with
                    // the arc normal as axis; the sign follows whether vector points along or
                    // against that normal.
                    if (dot > 0)
                    {
                        return new Cone(arc.Centre + 0.5 * vector, arc.Normal, arc.Radius, -90);
                    }
                    else if (dot < 0)
                    {
                        return new Cone(arc.Centre + 0.5 * vector, arc.Normal, arc.Radius, 90);
                    }
                }
            }
            throw new NotImplementedException();
        }

        #endregion Sweep

        #region Revolve

        /// <summary>
        /// Revolves face by angle degrees about the axis through axisPos along axisDir into a
        /// faceted solid. Its loops are replaced by polygons, the ring of edges is rotated one step
        /// at a time, and each step adds planar quads. An end face is then built from the last ring
        /// and the surface rotated by the whole angle. The start face is a new Face on face.Surface
        /// with the polygon loops.
        /// </summary>
        public static bool RevolveFace(Face face, Vector3 axisPos, Vector3 axisDir, double angle, out BrepSolid brepSolid)
        {
            bool ok = true;
            brepSolid = null;
            try
            {
                // create twelve sided segments from angle
                int num = Math.Max(1, Convert.ToInt32(12 * angle / 180));

                // num gives about one segment per 15°: angle 90 gives 6 segments, and 360 gives
                // 24. An angle of zero or less, or one that rounds to zero, still gives one
                // segment. rotate turns by one step, angle/num degrees converted to radians. xform
                // wraps it between shifts by -axisPos and +axisPos, so the turn is about the line
                // through axisPos.
                Matrix3 rotate = Matrix3.AxisAngleRotation(axisDir, Math.PI * angle / num / 180);
                Matrix4 toOrigin = Matrix4.ComposeMatrix(Matrix3.Identity, Vector3.One, -axisPos);
                Matrix4 transform = Matrix4.ComposeMatrix(rotate, Vector3.One, Vector3.Zero);
                Matrix4 fromOrigin = Matrix4.ComposeMatrix(Matrix3.Identity, Vector3.One, axisPos);

                Matrix4 xform = fromOrigin * transform * toOrigin;

                // convert all loops to polygons
                List<Loop> lp = new List<Loop>();
                foreach (Loop loop in face.LoopList)
                {
                    // Curved edges become straight segments through the loop's facet points, which
                    // lets each side quad below take a Plane.
                    List<Vector3> vertices = loop.GetLoopFacets();
                    Loop polyLoop = null;
                    Construct.MakePolygonLoop(vertices.ToArray(), out polyLoop);
                    lp.Add(polyLoop);
                }
                // replace with polygonal face
                face = new Face(face.Surface, lp.ToArray());

                // add face to collection
                List<Face> faces = new List<Face>();
                faces.Add(face);

                // keep track of all vertices and their images
                Dictionary<Vertex, Vertex> vertexMap;
                Dictionary<Vertex, Edge> vertEdgeMap;

                // working list
                List<Coedge> coedgeList = new List<Coedge>();

                // remember how many coedges in each loop
                List<int> numList = new List<int>();
                // numList keeps each loop's coedge count, so the flat coedgeList can be split back
                // into loops for the end face.
                foreach (Loop loop in face.LoopList)
                {
                    int num1 = coedgeList.Count;
                    foreach (Coedge coedge in loop.CoedgeList)
                    {
                        coedgeList.Add(coedge);
                    }
                    numList.Add(coedgeList.Count - num1);
                }

                // walk through all segments (walking through coedgeList repeatedly)
                for (int i = 0; i < num; i++)
                {
                    // reset vertex mapping dictionary
                    vertexMap = new Dictionary<Vertex, Vertex>();
                    // The maps are rebuilt every step because their keys are the current ring's
                    // vertices; the rotated vertices made here become the next step's keys.
                    vertEdgeMap = new Dictionary<Vertex, Edge>();

                    // walk coedges: for each sweeping edge there are four vertices that form a surface
                    foreach (Coedge coedge in coedgeList)
                    {
                        // create new vertex, connect new vertex with original one by straight edge
                        Vertex vertex = coedge.StartVertex;
                        Vertex vertex2 = new Vertex(vertex.Position);
                        vertex2.Transform(xform);
                        vertexMap.Add(vertex, vertex2);
                        Edge edge = new Edge(vertex, vertex2);
                        vertEdgeMap.Add(vertex, edge);
                    }

                    // create coedges for sweep edge
                    List<Coedge[]> coedgePairs = new List<Coedge[]>();
                    foreach (Coedge coedge in coedgeList)
                    {
                        Edge edge1 = coedge.Edge;
                        Curve curve = edge1.Curve.Clone();
                        curve.Transform(xform);
                        Edge edge2 = new Edge(vertexMap[edge1.StartVertex], vertexMap[edge1.EndVertex], curve);
                        Coedge coedge2 = new Coedge(null, edge2, coedge.Orientation);
                        coedgePairs.Add(new Coedge[] { coedge, coedge2 });
                    }
                    // coedgeList is refilled with the rotated coedges below, so each step sweeps
                    // from the ring made by the previous one.
                    coedgeList.Clear();

                    // walk all coedge pairs
                    foreach (Coedge[] pair in coedgePairs)
                    {
                        Coedge coedge1 = pair[0];
                        Coedge coedge2 = pair[1];

                        Coedge[] coedges = new Coedge[4];
                        // Unlike SweepFace, the rotated coedge2 is used as it is for the opposite
                        // side, and only the ring's own edge is taken against its orientation.
                        Coedge.Direction d1 = (coedge1.Orientation == Coedge.Direction.Forward ? Coedge.Direction.Reversed : Coedge.Direction.Forward);
                        coedges[0] = new Coedge(null, coedge1.Edge, d1);
                        coedges[1] = new Coedge(null, vertEdgeMap[coedges[0].EndVertex], Coedge.Direction.Forward);
                        coedges[2] = coedge2;
                        coedges[3] = new Coedge(null, vertEdgeMap[coedges[0].StartVertex], Coedge.Direction.Reversed);

                        // form loop
                        Loop loop = new Loop(coedges);

                        // find surface normal
                        Vector3 normal = Functions.CalculateNormal(loop.GetLoopFacets());

                        // assemble surface
                        Surface sfs0 = new Plane(coedges[0].StartVertex.Position, normal);
                        // The quad's normal comes from its facet points, and the plane passes
                        // through coedges[0]'s start vertex. It is flipped when the ring coedge
                        // runs against its edge.
                        if (coedge1.Orientation == Coedge.Direction.Reversed)
                        {
                            sfs0.Reverse();
                        }
                        // add face to collection
                        faces.Add(new Face(sfs0, loop));

                        // add to coedge list for next segment
                        coedgeList.Add(coedge2);
                    }
                }

                // reverse surface of initial face
                List<Loop> loopList1 = new List<Loop>();
                List<Coedge> coedges1 = new List<Coedge>();
                // After the last step, coedgeList holds the final ring in the original loop order.
                // Its coedges are flipped and grouped by numList, and the front count is removed
                // after each full group, so numList[k] with k = 0 is always the current loop's
                // size. Each group is reversed before it forms a loop.
                int k = 0;
                foreach (Coedge coedge in coedgeList)
                {
                    Coedge.Direction d = (coedge.Orientation == Coedge.Direction.Forward ? Coedge.Direction.Reversed : Coedge.Direction.Forward);
                    Coedge c = new Coedge(null, coedge.Edge, d);
                    coedges1.Add(c);
                    if (coedges1.Count == numList[k])
                    {
                        coedges1.Reverse();
                        Loop loop2 = new Loop(coedges1.ToArray());
                        loopList1.Add(loop2);
                        coedges1.Clear();
                        numList.RemoveAt(0);
                    }
                }
                // The start face's surface is cloned and reversed so the end face is oriented
                // opposite to it.
                Surface sfs = face.Surface.Clone();
                sfs.Reverse();

                // model rotation changed for each segment, so reset it
                rotate = Matrix3.AxisAngleRotation(axisDir, Math.PI * angle / 180);
                transform = Matrix4.ComposeMatrix(rotate, Vector3.One, Vector3.Zero);
                xform = fromOrigin * transform * toOrigin;

                // add surface to collection in one operation
                sfs.Transform(xform);
                Face face2 = new Face(sfs, loopList1.ToArray());
                faces.Add(face2);

                // add to shell 
                Shell shell = new Shell(faces.ToArray());

                // create solid from shell
                Lump lump = new Lump(shell);
                brepSolid = new BrepSolid(lump);
            }
            catch (Exception ex)
            {
                ok = false;
                Trace.WriteLine(ex.Message);
            }
            return ok;
        }

        #endregion Revolve

        #region Sweep along paths

        /// <summary>
        /// Sweeps a copy of face along each path coedge in list order and merges the pieces into
        /// one solid. A line edge gives an extrusion by its chord, and an arc edge gives a
        /// revolution about the arc's centre and normal. Other curve types add nothing, and so does
        /// a builder that fails, since it leaves tmpSolid null. The first piece obtained becomes
        /// brepSolid, and later pieces hand their lumps to it through MoveLumps; after an exception
        /// here, the part already assembled stays in brepSolid.
        /// </summary>
        public static bool SweepAlongPaths(Face face, List<Coedge> coedgeList, out BrepSolid brepSolid)
        {
            bool ok = true;
            brepSolid = null;
            try
            {
                foreach (Coedge coedge in coedgeList)
                {
                    Face lf = face.Clone();
                    BrepSolid tmpSolid = null;
                    if (coedge.Edge.Curve is Line)
                    {
                        // determine local coordinate system
                        Line line = coedge.Edge.Curve as Line;
                        // Builds an orthonormal frame with z along the edge. The helper axis
                        // switches to Y when |z % X| exceeds 0.9, so z × x stays clear of zero,
                        // and x is then recomputed as y × z. The face is taken as given in this
                        // frame, with its origin at the edge's start vertex.
                        Vector3 z = line.Direction;
                        Vector3 x = Vector3.XAxis;
                        if (Math.Abs(z % x) > 0.9)
                        {
                            x = Vector3.YAxis;
                        }
                        Vector3 y = (z * x).GetNormalizedCopy();
                        x = y * z;
                        CoordinateSystem ocs = new CoordinateSystem(x, y, z, coedge.Edge.StartVertex.Position);
                        lf.TransformLocalToGlobal(ocs);
                        // The sweep vector is the chord from the edge's start vertex to its end
                        // vertex; the Edge's vertices are used whatever the coedge's orientation.
                        SweepFace(lf, coedge.Edge.EndVertex.Position - coedge.Edge.StartVertex.Position, out tmpSolid);
                    }
                    else if (coedge.Edge.Curve is Arc)
                    {
                        Arc arc = coedge.Edge.Curve as Arc;
                        double startpar = arc.NearParameter(coedge.Edge.StartVertex.Position);
                        double endpar = arc.NearParameter(coedge.Edge.EndVertex.Position);
                        // Parameters are in radians, and a negative or near-zero span gets 360
                        // added. Example: start 300° and end 60° give -240, then 120; equal
                        // parameters give a full 360° revolution.
                        double angle = (endpar - startpar) * 180 / Math.PI;
                        if (angle < 0.001) angle += 360;

                        // determine local coordinate system
                        Vector3 z = -arc.EvaluateTangent(startpar);
                        // z is the negated tangent at the start parameter, and the frame is then
                        // built as in the line case.
                        Vector3 x = Vector3.XAxis;
                        if (Math.Abs(z % x) > 0.9)
                        {
                            x = Vector3.YAxis;
                        }
                        Vector3 y = (z * x).GetNormalizedCopy();
                        x = y * z;
                        CoordinateSystem ocs = new CoordinateSystem(x, y, z, coedge.Edge.StartVertex.Position);
                        lf.TransformLocalToGlobal(ocs);
                        RevolveFace(lf, arc.Centre, arc.Normal, angle, out tmpSolid);
                    }

                    // assembling new body: either initial or attach new part
                    if (brepSolid == null)
                    {
                        brepSolid = tmpSolid;
                    }
                    else
                    {
                        if (tmpSolid != null)
                        {
                            brepSolid.MoveLumps(tmpSolid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ok = false;
                Trace.WriteLine(ex.Message);
            }
            return ok;
        }

        #endregion Sweep along paths
    }
}
