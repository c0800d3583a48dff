/*
 * Merges adjacent planar faces of a B-rep solid whose planes agree within two tolerances, then
 * repairs the topology that merging leaves behind. MergeCoplanarFaces works one shell at a time.
 * It first collects every qualifying shared edge, then splices the removed face's outer loop into
 * the kept face's outer loop around each such edge. Next it calls RemoveDanglingEdges until no
 * spur edge is left, lets PartitionLoops split any loop that still uses both sides of one edge,
 * and finally refits each planar face's plane from its outer loop. Every step edits coedge lists,
 * loop parents and vertex edge lists in place, so each step depends on the ones before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    public static class Clean
    {
        /// <summary>
        /// Returns true once every lump and shell has been processed, even if no edge qualified.
        /// Returns false if any exception is thrown, and changes already made to the solid are not
        /// undone. normalTolerance is measured against 1 minus the product of the two normals;
        /// distanceTolerance is measured against the difference of the two planes' Distance values.
        /// </summary>
        public static bool MergeCoplanarFaces(BrepSolid brep, double normalTolerance,double distanceTolerance)
        {
            bool commitSuccessful = false;
            try
            {
                foreach (Lump lump in brep.LumpList)
                {
                    foreach (Shell shell in lump.ShellList)
                    {
                        // מציאת כל הקצוות שצריך לפתוח
                        List<Edge> edgesToOpen = new List<Edge>();
                        // An edge qualifies only if both coedges exist, both faces exist, both
                        // coedges lie in their face's outer loop, and both surfaces are planes.
                        // The planes must also pass the normal and distance test below.
                        foreach (Edge edge in shell.EdgeList)
                        {
                            if (edge.ForwardCoedge != null && edge.ReversedCoedge != null)
                            {
                                Face face1 = edge.ForwardCoedge.ParentLoop.ParentFace;
                                Face face2 = edge.ReversedCoedge.ParentLoop.ParentFace;
                                if (face1 != null && face2 != null)
                                {
                                    // Index 0 of LoopList is treated as the outer loop, so an edge
                                    // that bounds a hole in either face is never opened.
                                    if (face1.LoopList[0] == edge.ForwardCoedge.ParentLoop && face2.LoopList[0] == edge.ReversedCoedge.ParentLoop)
                                    {
                                        Plane plane1 = face1.Surface as Plane;
                                        Plane plane2 = face2.Surface as Plane;
                                        if (plane1 != null && plane2 != null)
                                        {
                                            double dotProduct = plane1.Normal % plane2.Normal;
                                            // The test is one-sided and Distance values are
                                            // compared directly. With normalTolerance 0.01 the
                                            // product must exceed 0.99, and Distances 2.0 and
                                            // 2.0004 pass a distanceTolerance of 0.001. Planes
                                            // facing opposite ways give a negative product and
                                            // never pass.
                                            if (dotProduct > 1 - normalTolerance && Math.Abs(plane1.Distance - plane2.Distance) < distanceTolerance)
                                            {
                                                edgesToOpen.Add(edge);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // איחוד הפאות הקיימות
                        while (edgesToOpen.Count > 0)
                        {
                            Edge edgeToOpen = edgesToOpen[0];
                            // The faces are looked up again because an earlier merge in this loop
                            // may have moved this edge's coedges into another loop. When both
                            // coedges already sit in one face, the edge is skipped here and left
                            // for the dangling-edge and partition passes.
                            Face face1 = edgeToOpen.ForwardCoedge.ParentLoop.ParentFace;
                            Face face2 = edgeToOpen.ReversedCoedge.ParentLoop.ParentFace;
                            if (face1 != null && face2 != null && face1 != face2)
                            {
                                Face mergedFace = face2;
                                Face removedFace = face1;
                                Coedge frontCoedge = edgeToOpen.ReversedCoedge;
                                Coedge backCoedge = edgeToOpen.ForwardCoedge;
                                // The face whose outer loop has more coedges is kept, and on a tie
                                // face2 is kept. For example, face1 with 4 coedges and face2 with
                                // 6 keeps face2, and frontCoedge is the reversed coedge.
                                if (face1.LoopList[0].CoedgeList.Count > face2.LoopList[0].CoedgeList.Count)
                                {
                                    mergedFace = face1;
                                    removedFace = face2;
                                    frontCoedge = edgeToOpen.ForwardCoedge;
                                    backCoedge = edgeToOpen.ReversedCoedge;
                                }

                                List<Coedge> coedgeRange = new List<Coedge>();
                                // Walks the removed face's loop from the coedge after backCoedge
                                // round to backCoedge itself. The range therefore holds every
                                // coedge of that loop except backCoedge, and the walk ends only if
                                // NextCoedge comes back round to it.
                                for (Coedge currentCoedge = backCoedge.NextCoedge; currentCoedge != backCoedge; currentCoedge = currentCoedge.NextCoedge)
                                {
                                    coedgeRange.Add(currentCoedge);
                                }

                                // Each coedge is inserted just before frontCoedge, in walk order.
                                // A kept loop [a, F, b] with range [x, y] becomes [a, x, y, F, b],
                                // and after F is removed below it is [a, x, y, b]. Resetting
                                // ParentLoop means later lookups of faces from these coedges find
                                // the merged face.
                                int index = frontCoedge.ParentLoop.CoedgeList.IndexOf(frontCoedge);
                                foreach (Coedge coedgeInRange in coedgeRange)
                                {
                                    coedgeInRange.ParentLoop = frontCoedge.ParentLoop;
                                    frontCoedge.ParentLoop.CoedgeList.Insert(index++, coedgeInRange);
                                }

                                // The opened edge is unhooked from both of its vertices, and
                                // frontCoedge leaves the merged loop. backCoedge was never copied
                                // into the range, so neither side of the edge remains in the
                                // merged loop.
                                frontCoedge.Edge.StartVertex.EdgeList.Remove(frontCoedge.Edge);
                                frontCoedge.Edge.EndVertex.EdgeList.Remove(frontCoedge.Edge);
                                frontCoedge.ParentLoop.CoedgeList.Remove(frontCoedge);

                                // The inner loops of the removed face are moved across.
                                if (removedFace.LoopList.Count > 1)
                                {
                                    // Starting at 1 skips the removed face's outer loop, whose
                                    // coedges have just been spliced. Only its hole loops are
                                    // handed to the kept face.
                                    for (int i = 1; i < removedFace.LoopList.Count; i++)
                                    {
                                        mergedFace.AddLoop(removedFace.LoopList[i]);
                                    }
                                }

                                // The removed face is taken out of the shell only after its loops
                                // have been moved.
                                shell.RemoveFace(removedFace);
                            }
                            // The edge leaves the work list whether or not it was opened, so the
                            // loop runs once per collected edge.
                            edgesToOpen.Remove(edgeToOpen);
                        }

                        // הסרת הקצוות התלוייים
                        bool edgeRemoved = true;
                        // Each call removes at most one spur and then returns, so the scan repeats
                        // until a full pass removes nothing. In a two-edge spur, removing the tip
                        // edge leaves the middle vertex with a single edge, and the next pass
                        // removes that edge too.
                        while (edgeRemoved)
                        {
                            edgeRemoved = RemoveDanglingEdges(shell);
                        }

                        // פיצול הלופים
                        PartitionLoops(shell);

                        // עדכון טיעון המישור לפי קודקוד מתחלת הלופ
                        foreach (Face face in shell.FaceList)
                        {
                            // The plane is rebuilt from the outer loop's start vertices.
                            // nodeList[0] requires that loop to hold at least one coedge.
                            Loop loop = face.LoopList[0];
                            List<Vector3> nodeList = new List<Vector3>();
                            foreach (Coedge coedge in loop.CoedgeList)
                            {
                                nodeList.Add(coedge.StartVertex.Position);
                            }
                            // The normal is computed for every face, but only planar faces get a
                            // new surface. That surface passes through the first vertex with the
                            // computed normal, so the kept face's plane takes in the vertices it
                            // gained from faces that matched only within tolerance.
                            Vector3 normal = Functions.CalculateNormal(nodeList);
                            Plane plane = face.Surface as Plane;
                            if (plane != null)
                            {
                                face.Surface = new Plane(nodeList[0], normal);
                            }
                        }
                    }
                }

                commitSuccessful = true;
            }
            catch
            {
                // Any exception during merging is absorbed here, and the caller sees only the
                // false result.
                commitSuccessful = false;
            }
            return commitSuccessful;
        }

        /// <summary>
        /// Removes a spur ending at vertex. The vertex must have exactly one edge, and both coedges
        /// of that edge must lie in one loop, one directly after the other. Returns true only when
        /// a spur was removed.
        /// </summary>
        private static bool RemoveEdgeIfDangling(Vertex vertex)
        {
            if (vertex.EdgeList.Count == 1)
            {
                Edge edge = vertex.EdgeList[0];
                if (edge.ForwardCoedge != null && edge.ReversedCoedge != null && edge.ForwardCoedge.ParentLoop == edge.ReversedCoedge.ParentLoop)
                {
                    Coedge frontCoedge = null;
                    Coedge backCoedge = null;
                    // Both orders are checked because the spur may be walked out and back in
                    // either direction. If the two coedges are not consecutive, neither branch
                    // fires and nothing is removed.
                    if (edge.ForwardCoedge.NextCoedge == edge.ReversedCoedge)
                    {
                        frontCoedge = edge.ForwardCoedge;
                        backCoedge = edge.ReversedCoedge;
                    }
                    else if (edge.ReversedCoedge.NextCoedge == edge.ForwardCoedge)
                    {
                        frontCoedge = edge.ReversedCoedge;
                        backCoedge = edge.ForwardCoedge;
                    }
                    if (frontCoedge != null && backCoedge != null)
                    {
                        Loop parentLoop = edge.ForwardCoedge.ParentLoop;
                        Vertex otherVertex = null;
                        // The far end of the spur is whichever end of the edge is not the given
                        // vertex. Only that vertex's edge list and the loop's coedge list are
                        // edited.
                        if (edge.StartVertex == vertex)
                        {
                            otherVertex = edge.EndVertex;
                        }
                        else
                        {
                            otherVertex = edge.StartVertex;
                        }
                        otherVertex.EdgeList.Remove(edge);
                        parentLoop.CoedgeList.Remove(frontCoedge);
                        parentLoop.CoedgeList.Remove(backCoedge);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stops at the first removal so that the caller's loop rescans from the start against the
        /// changed topology. Returns false when no vertex holds a spur.
        /// </summary>
        private static bool RemoveDanglingEdges(Shell shell)
        {
            foreach (var vertex in shell.VertexList)
            {
                if (RemoveEdgeIfDangling(vertex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns prevMergeCoedge when two or more outer-loop coedges end at the vertex and
        /// prevMergeCoedge is one of them. Otherwise it returns the first outer-loop coedge ending
        /// there, or null through List.Find. prevMergeCoedge is dereferenced only in the case with
        /// several matches.
        /// </summary>
        private static Coedge FindNextCoedgeWithEndVertexInLoopZero(Vertex vertex, Face face, Coedge prevMergeCoedge)
        {
            if (face.LoopList[0].CoedgeList.FindAll(coedge => coedge.EndVertex == vertex).Count() > 1 && prevMergeCoedge.EndVertex == vertex)
            {
                return prevMergeCoedge;
            }
            else
            {
                return face.LoopList[0].CoedgeList.Find(coedge => coedge.EndVertex == vertex);
            }
        }

        /// <summary>
        /// Returns the first coedge in the face's outer loop that starts at the vertex, or null
        /// when none does.
        /// </summary>
        private static Coedge FindNextCoedgeWithStartVertexInLoopZero(Vertex vertex, Face face)
        {
            foreach (Coedge coedge in face.LoopList[0].CoedgeList)
            {
                if (coedge.StartVertex == vertex)
                {
                    return coedge;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits each loop that uses both coedges of one edge into the two runs of coedges on
        /// either side of that edge, then drops the edge from its vertices.
        /// </summary>
        private static void PartitionLoops(Shell shell)
        {
            // Works over an array copied before any loop is split.
            Edge[] edgeArray = shell.EdgeList.ToArray();
            foreach (Edge edge in edgeArray)
            {
                if (edge.ForwardCoedge != null && edge.ReversedCoedge != null && edge.ForwardCoedge.ParentLoop == edge.ReversedCoedge.ParentLoop)
                {
                    Loop parentLoop = edge.ForwardCoedge.ParentLoop;
                    Face parentFace = edge.ForwardCoedge.ParentLoop.ParentFace;
                    Plane plane = parentFace.Surface as Plane;
                    // The normal stays null for a non-planar face and is passed to PointOnPolygon
                    // as it is.
                    Vector3? normal = null;
                    if (plane != null)
                    {
                        normal = plane.Normal;
                    }
                    List<int> ccwLoopIndices = new List<int>();
                    List<int> cwLoopIndices = new List<int>();
                    int forwardPos = parentLoop.CoedgeList.IndexOf(edge.ForwardCoedge);
                    int reversePos = parentLoop.CoedgeList.IndexOf(edge.ReversedCoedge);
                    // The first pass collects the indices strictly between the forward and
                    // reversed coedges, and the second pass collects those strictly between the
                    // reversed and forward coedges, wrapping past the end of the list. In an
                    // 8-coedge loop with the forward coedge at 2 and the reversed at 5, ccw is 3,
                    // 4 and cw is 6, 7, 0, 1.
                    for (int i = 0; i < 2; i++)
                    {
                        int j = ((i == 0) ? forwardPos : reversePos) + 1;
                        if (j == parentLoop.CoedgeList.Count)
                        {
                            j = 0;
                        }
                        while (j != ((i == 0) ? reversePos : forwardPos))
                        {
                            if (i == 0)
                            {
                                ccwLoopIndices.Add(j);
                            }
                            else
                            {
                                cwLoopIndices.Add(j);
                            }
                            j++;
                            if (j == parentLoop.CoedgeList.Count)
                            {
                                j = 0;
                            }
                        }
                    }

                    // If the two coedges are adjacent, one side is empty and the loop is left
                    // unsplit.
                    if (ccwLoopIndices.Count > 0 && cwLoopIndices.Count > 0)
                    {
                        // Create the two loops
                        Loop loopOne = new Loop();
                        Loop loopTwo = new Loop();
                        ccwLoopIndices.ForEach(coedgeIndex => loopOne.AddCoedge(parentLoop.CoedgeList[coedgeIndex]));
                        cwLoopIndices.ForEach(coedgeIndex => loopTwo.AddCoedge(parentLoop.CoedgeList[coedgeIndex]));

                        // Resetting ParentLoop lets edges later in the array find these new loops
                        // when their own coedges are checked.
                        loopOne.CoedgeList.ForEach(coedge => coedge.ParentLoop = loopOne);
                        loopTwo.CoedgeList.ForEach(coedge => coedge.ParentLoop = loopTwo);

                        // Replace the loop containing the shared edge
                        if (parentLoop == parentFace.LoopList[0])
                        {
                            // When the split loop was the outer one, loopOne is tested first
                            // against the edge's start and end positions and wins if both loops
                            // pass. The loop that passes becomes the outer loop and the other is
                            // added as a hole. If neither passes, the face's loop list is left as
                            // it was.
                            if (Functions.PointOnPolygon(edge.StartVertex.Position, loopOne.GetLoopFacets(), Intersect.DistanceTolerance, normal) ||
                                Functions.PointOnPolygon(edge.EndVertex.Position, loopOne.GetLoopFacets(), Intersect.DistanceTolerance, normal))
                            {
                                parentFace.LoopList[0] = loopOne;
                                loopOne.ParentFace = parentFace;
                                parentFace.AddLoop(loopTwo);
                                loopTwo.ParentFace = parentFace;
                                edge.StartVertex.EdgeList.Remove(edge);
                                edge.EndVertex.EdgeList.Remove(edge);
                            }
                            else if (Functions.PointOnPolygon(edge.StartVertex.Position, loopTwo.GetLoopFacets(), Intersect.DistanceTolerance, normal) ||
                                Functions.PointOnPolygon(edge.EndVertex.Position, loopTwo.GetLoopFacets(), Intersect.DistanceTolerance, normal))
                            {
                                parentFace.LoopList[0] = loopTwo;
                                loopTwo.ParentFace = parentFace;
                                parentFace.AddLoop(loopOne);
                                loopOne.ParentFace = parentFace;
                                edge.StartVertex.EdgeList.Remove(edge);
                                edge.EndVertex.EdgeList.Remove(edge);
                            }
                        }
                        else
                        {
                            // When the split loop was a hole, it is replaced by both halves as
                            // additional holes.
                            parentFace.LoopList.Remove(parentLoop);
                            parentFace.LoopList.Add(loopOne);
                            parentFace.LoopList.Add(loopTwo);
                            loopOne.ParentFace = parentFace;
                            loopTwo.ParentFace = parentFace;
                            edge.StartVertex.EdgeList.Remove(edge);
                            edge.EndVertex.EdgeList.Remove(edge);
                        }
                    }
                }
            }
        }
    }
}
