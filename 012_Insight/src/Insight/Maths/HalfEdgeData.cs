/*
 * Builds a half-edge mesh from a vertex list and index triangles, then edits and queries it in
 * place. It supports error-bounded edge-collapse simplification, Laplacian or cotangent smoothing,
 * grouping of faces into connected regions, export back to vertex and triangle lists, and preview
 * drawing of boundary or sharp edges. Vertices, Edges and Faces are the shared state, and
 * GenerateStructure must run before anything else. Edges sit three per triangle at 3i, 3i+1 and
 * 3i+2 until a simplification round compacts the lists. Simplify reports progress through the
 * TrianglesRemoved event.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
namespace Insight.Maths
{
    // Learn about half-edges here: http://www.flipcode.com/archives/The_Half-Edge_Data_Structure.shtml
    internal class HalfEdgeData
    {
        // Constants
        internal const int ReportingInterval = 10000;
        internal const double BoundaryWeighting = 1e10;
        #region Properties

        /// <summary>
        /// Indexed by the original point index, so Vertices[k].Index is k; pairing and export both
        /// rely on this when they look vertices up by Index.
        /// </summary>
        internal HalfEdgeVertex[] Vertices { get; set; }
        /// <summary>
        /// Three half edges per triangle in triangle order, until CleanEdgesAndFaces removes
        /// collapsed ones; after that the 3i layout no longer holds.
        /// </summary>
        internal List<HalfEdge> Edges { get; set; }
        /// <summary>
        /// One face per input triangle at the same index, until CleanEdgesAndFaces drops removed
        /// faces.
        /// </summary>
        internal List<HalfEdgeFace> Faces { get; set; }
        #endregion

        #region Constructors

        internal HalfEdgeData()
        { }

        /// <summary>
        /// Converts each mesh vertex and triangle into lite form and builds the structure from
        /// those lists.
        /// </summary>
        internal HalfEdgeData(InsightMesh m, bool calculateFacePlane = true) : this(m.Vertices.Select(v => new Point3DLite(v.X, v.Y, v.Z)).ToList(), m.Triangles.Select(t => new TriangleLite(t.V1, t.V2, t.V3)).ToList(), calculateFacePlane) { }

        internal HalfEdgeData(List<Point3DLite> vertices, List<TriangleLite> triangles, bool calculateFacePlane = true)
        {
            // points and triangles should already be optimized for size
            GenerateStructure(vertices, triangles, calculateFacePlane);
        }

        #endregion

        #region Structure Edit Methods

        /// <summary>
        /// Runs two passes. The first creates every vertex, face and half edge and files each half
        /// edge under its start vertex. The second pairs each half edge with its opposite, which
        /// needs every triangle present because a twin may belong to a later triangle. Triangle
        /// indices must be valid positions in points, or the indexing throws.
        /// </summary>
        internal void GenerateStructure(List<Point3DLite> points, List<TriangleLite> triangles, bool calculateFacePlane = true)
        {
            Vertices = new HalfEdgeVertex[points.Count];

            // The lists are preallocated because the loop below assigns by index (Edges[3i],
            // Faces[i]); setting a List slot that does not exist yet would throw.
            InitializeEdgesAndFaces(triangles.Count);

            HalfEdge heV0V1, heV1V2, heV2V0;
            int hei0, hei1, hei2;
            // vertexIndices[v] collects the indices of the half edges leaving vertex v; it is the
            // lookup PairOnEndVertex searches.
            List<int>[] vertexIndices = new List<int>[Vertices.Length];

            // Create all vertices
            for (int i = 0; i < Vertices.Length; i++)
            {
                vertexIndices[i] = new List<int>();
                Vertices[i] = new HalfEdgeVertex(i, points[i]);
            }

            // Create all faces and edges
            for (int i = 0; i < triangles.Count; i++)
            {
                // Create face
                Faces[i] = new HalfEdgeFace();

                // Create half edges for this triangle
                heV0V1 = new HalfEdge(Vertices[triangles[i].V2], Faces[i], i * 3);
                // Each half edge is built with the vertex it points to, so the three run V1 to V2,
                // V2 to V3 and V3 to V1, with edge indices 3i, 3i+1 and 3i+2.
                heV1V2 = new HalfEdge(Vertices[triangles[i].V3], Faces[i], i * 3 + 1);
                heV2V0 = new HalfEdge(Vertices[triangles[i].V1], Faces[i], i * 3 + 2);

                // Set next edges for this triangle
                heV0V1.Next = heV1V2;
                // The Next cycle must be closed before CalculatePlane below, which walks Edge.Next
                // and Edge.Next.Next.
                heV1V2.Next = heV2V0;
                heV2V0.Next = heV0V1;

                // Set the edges in the main collection
                hei0 = i * 3;
                hei1 = hei0 + 1;
                hei2 = hei1 + 1;
                Edges[hei0] = heV0V1;
                Edges[hei1] = heV1V2;
                Edges[hei2] = heV2V0;

                // Connected edges (these will be paired below)
                vertexIndices[triangles[i].V1].Add(hei0);
                // Each half edge is filed under its start vertex: hei0 leaves V1, hei1 leaves V2
                // and hei2 leaves V3.
                vertexIndices[triangles[i].V2].Add(hei1);
                vertexIndices[triangles[i].V3].Add(hei2);

                if (calculateFacePlane)
                {
                    Faces[i].CalculatePlane();
                }
            }

            // Pair up all the edges
            for (int i = 0; i < triangles.Count; i++)
            {
                hei0 = i * 3;
                hei1 = hei0 + 1;
                hei2 = hei1 + 1;

                // To pair the edge V1 to V2, the search runs over the edges leaving V2 for one
                // that ends at V1. Example: triangles (0,1,2) and (2,1,3) share edge 1-2, and edge
                // 1 to 2 of the first finds edge 2 to 1 of the second among the edges leaving 2.
                // Boundary edges find no match and stay unpaired.
                PairOnEndVertex(Edges[hei0], vertexIndices[triangles[i].V2]);
                PairOnEndVertex(Edges[hei1], vertexIndices[triangles[i].V3]);
                PairOnEndVertex(Edges[hei2], vertexIndices[triangles[i].V1]);
            }
        }

        /// <summary>
        /// Links baseEdge with the first candidate whose end is baseEdge's start, setting the link
        /// in both directions. Later candidates are ignored, so an edge shared by more than two
        /// faces keeps only one twin. For an edge shared by exactly two faces, the pair is set from
        /// both sides with the same result.
        /// </summary>
        private void PairOnEndVertex(HalfEdge baseEdge, List<int> candidateEdges)
        {
            int baseIndex = baseEdge.Start.Index;
            foreach (int edgeIndex in candidateEdges)
            {
                if (Edges[edgeIndex].End.Index == baseIndex)
                {
                    Edges[edgeIndex].Paired = baseEdge;
                    baseEdge.Paired = Edges[edgeIndex];
                    break;// Only one pairing per half edge
                }
            }
        }

        /// <summary>
        /// Collapses edges in rounds until a round collapses none or 100 rounds have run. Each
        /// round refreshes stale edges, sorts the collapsible edges by Error and tries them
        /// cheapest first. Only edges with Error at most dMax squared are accepted, so dMax is a
        /// length and Error a squared length. Edges and faces removed in a round are compacted away
        /// at its end.
        /// </summary>
        internal void Simplify(double dMax)
        {
            // Calculate the matricies for the vertices
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].CalcMatrix();
            }

            // Set the error values for the edges
            for (int i = 0; i < Edges.Count; i++)
            {
                // This loop is kept separate from the Refresh loop so that every edge has had
                // ApplyBoundaryCondition before any edge is refreshed.
                Edges[i].ApplyBoundaryCondition();
            }
            for (int i = 0; i < Edges.Count; i++)
            {
                Edges[i].Refresh(true);
            }
            ResetConsidered();

            // Example: dMax 0.1 gives dMax2 0.01, so an edge with Error 0.008 may collapse and one
            // with 0.02 may not.
            double dMax2 = Utilities.Squared(dMax);
            int iterations = 0;
            int maxIterations = 100;
            // Starts at 1 so the while loop runs at least once; inside a round it counts
            // successful collapses, not triangles.
            int numTrianglesCollapsed = 1;
            int globalTrisCollapse = 0;
            // Caps the successful collapses in one round; once the cap is exceeded the round stops
            // early and the next round starts from a fresh priority list.
            int maxAllowedCollapses = 100000;
            while (numTrianglesCollapsed > 0 && iterations < maxIterations)
            {
                // Update the halfedges that aren't uptodate
                for (int i = 0; i < Edges.Count; i++)
                {
                    // Collapses in the previous round can leave edges stale; only live edges that
                    // are not up to date are refreshed here.
                    if (!(Edges[i].Collapsed || Edges[i].IsUpToDate))
                    {
                        Edges[i].Refresh(true);
                    }
                }

                // Reset all considered values
                ResetConsidered();

                iterations++;
                numTrianglesCollapsed = 0;
                // These are positions in Edges at this moment; they stay valid for the whole round
                // because CleanEdgesAndFaces runs only after it.
                int[] collapsePriorityList = GetCollapsePriorityList();
                foreach (int p in collapsePriorityList)
                {
                    // An earlier collapse in the same round can collapse or block this edge, so
                    // eligibility is checked again here.
                    if (!(Edges[p].Collapsed || !Edges[p].CanCollapse))
                    {
                        if (!Edges[p].IsUpToDate)
                        {
                            Edges[p].Refresh(true, false);// Not going to check for location
                        }
                        // A collapse is attempted only within the error bound; a false return
                        // leaves the edge in place and it is not counted.
                        if (Edges[p].Error <= dMax2 && Edges[p].Collapse())
                        {
                            numTrianglesCollapsed++;
                            globalTrisCollapse += Edges[p].numTrianglesCollapsed;
                            // Progress is reported once the running count reaches
                            // ReportingInterval, so one report can carry somewhat more than 10000
                            // when a single collapse removes several triangles.
                            if (globalTrisCollapse >= ReportingInterval)
                            {
                                NotifyTrianglesRemoved(globalTrisCollapse);
                                globalTrisCollapse = 0;
                            }
                        }
                    }
                    if (numTrianglesCollapsed > maxAllowedCollapses)
                    {
                        break;
                    }
                }
                // Compacting after each round shortens the lists later rounds scan. It also shifts
                // indices, which is why the priority list is rebuilt every round.
                CleanEdgesAndFaces();
            }

            // Reports the remainder below ReportingInterval, which may be zero.
            NotifyTrianglesRemoved(globalTrisCollapse);
        }

        /// <summary>
        /// Returns indices into Edges of the live, collapsible edges, ordered by ascending Error.
        /// Array.Sort with a keys array reorders indices along with vals, and ties have no
        /// guaranteed order. Example: eligible edges 4, 7 and 9 with errors 0.3, 0.1 and 0.2 give
        /// [7, 9, 4].
        /// </summary>
        internal int[] GetCollapsePriorityList()
        {
            // Counting first sizes both arrays; the loop below applies the same test, so it fills
            // exactly count slots.
            int count = Edges.Count(e => !e.Collapsed && e.CanCollapse);

            double[] vals = new double[count];
            int[] indices = new int[count];

            int index = 0;
            for (int i = 0; i < Edges.Count; i++)
            {
                if (!(Edges[i].Collapsed || !Edges[i].CanCollapse))
                {
                    vals[index] = Edges[i].Error;
                    indices[index] = i;
                    index++;
                }
            }

            Array.Sort(vals, indices);

            return indices;
        }

        /// <summary>
        /// Convert this half edge structure into a usable mesh
        /// Must be called after simplification was performed
        /// </summary>
        internal void ConvertToInsightMesh(out List<Point3D> vertices, out List<InsightTriangle> triangles)
        {
            // The capacities are only hints: the number of live edges bounds the number of
            // distinct end vertices.
            vertices = new List<Point3D>(Edges.Count(e => !e.Collapsed));
            triangles = new List<InsightTriangle>(Faces.Count(f => !f.Removed));

            int ei = 0;
            // numbered marks vertices already visited, so each vertex is tested once even when it
            // ends several edges.
            bool[] numbered = new bool[Vertices.Length];
            while (ei < Edges.Count) // Start at each half edge to get to all vertices
            {
                if (!Edges[ei].Collapsed)
                {
                    // Vertices are numbered in the order their first live incoming half edge
                    // appears in Edges. Example: if the first live edges end at vertices 5 and
                    // then 2, vertex 5 gets NewIndex 0 and vertex 2 gets 1.
                    int index = Edges[ei].End.Index;
                    if (!numbered[index])
                    {
                        // A vertex with no connected face is left out and gets no new index; it is
                        // still marked numbered so it is not tested again.
                        if (Vertices[index].GetConnectedFaces().Count > 0)
                        {
                            vertices.Add(new Point3D(Vertices[index].X, Vertices[index].Y, Vertices[index].Z));
                            Vertices[index].NewIndex = vertices.Count - 1;
                        }
                        numbered[index] = true;
                    }
                }
                ei++;
            }

            // Just do triangles after vertices are known
            foreach (var face in Faces)
            {
                if (face.Removed)
                {
                    continue;
                }
                // Each face maps its three end vertices through NewIndex, so the vertex pass above
                // must finish first; the original winding order is kept.
                triangles.Add(face.ConvertToInsightTriangle());
            }
        }

        /// <summary>
        /// Follows the same two-pass numbering as ConvertToInsightMesh, producing lite points and
        /// triangles instead.
        /// </summary>
        internal void ConvertToLiteEntity(out List<Point3DLite> vertices, out List<TriangleLite> triangles)
        {
            vertices = new List<Point3DLite>(Edges.Count(e => !e.Collapsed));
            triangles = new List<TriangleLite>(Faces.Count(f => !f.Removed));

            int ei = 0;
            bool[] numbered = new bool[Vertices.Length];
            while (ei < Edges.Count) // Start at each half edge to get to all vertices
            {
                if (!Edges[ei].Collapsed)
                {
                    int index = Edges[ei].End.Index;
                    if (!numbered[index])
                    {
                        if (Vertices[index].GetConnectedFaces().Count > 0)
                        {
                            vertices.Add(Vertices[index]);
                            Vertices[index].NewIndex = vertices.Count - 1;
                        }
                        numbered[index] = true;
                    }
                }
                ei++;
            }

            // Just do triangles after vertices are known
            foreach (var face in Faces)
            {
                if (face.Removed)
                {
                    continue;
                }
                triangles.Add(face.ConvertToLiteTriangle());
            }
        }

        /// <summary>
        /// Draws every live edge whose IsBoundary is true as a line of weight 2 in the given colour
        /// on the preview layer.
        /// </summary>
        internal void ShowAllBoundaryEdges(Color color)
        {
            List<Entity> entities = new List<Entity>();

            foreach (var b in Edges)
            {
                if (!b.Collapsed && b.IsBoundary)
                {
                    entities.Add(new Line(b.Start.X, b.Start.Y, b.Start.Z, b.End.X, b.End.Y, b.End.Z));
                }
            }

            foreach (var ent in entities)
            {
                ent.Color = color;
                // byEntity makes the entity's own colour and line weight apply instead of the
                // layer's.
                ent.ColorMethod = colorMethodType.byEntity;
                ent.LineWeightMethod = colorMethodType.byEntity;
                ent.LineWeight = 2;
            }

            AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer);
        }

        /// <summary>
        /// Draws the same kind of lines as ShowAllBoundaryEdges, but selects live edges for which
        /// IsSharp returns true.
        /// </summary>
        internal void ShowAllSharpEdges(Color color)
        {
            List<Entity> entities = new List<Entity>();

            foreach (var b in Edges)
            {
                if (!b.Collapsed && b.IsSharp())
                {
                    entities.Add(new Line(b.Start.X, b.Start.Y, b.Start.Z, b.End.X, b.End.Y, b.End.Z));
                }
            }

            foreach (var ent in entities)
            {
                ent.Color = color;
                ent.ColorMethod = colorMethodType.byEntity;
                ent.LineWeightMethod = colorMethodType.byEntity;
                ent.LineWeight = 2;
            }

            AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer);
        }

        /// <summary>
        /// Clears the per-edge Considered flag; Simplify calls it before each priority pass so that
        /// flags from the previous round do not carry over.
        /// </summary>
        internal void ResetConsidered()
        {
            for (int i = 0; i < Edges.Count; i++)
            {
                Edges[i].Considered = false;
            }
        }

        /// <summary>
        /// Fills Edges with 3 x numTriangles placeholder half edges and Faces with one placeholder
        /// per triangle, so both can be assigned by index. Example: 4 triangles give 12 edges and 4
        /// faces.
        /// </summary>
        internal void InitializeEdgesAndFaces(int numTriangles)
        {
            // three half edges per triangle
            int numTriangle3x = numTriangles * 3;
            Edges = new List<HalfEdge>(numTriangle3x);
            for (int i = 0; i < numTriangle3x; i++)
            {
                Edges.Add(new HalfEdge());
            }

            int numFaces = numTriangles;
            Faces = new List<HalfEdgeFace>(numFaces);
            for (int i = 0; i < numFaces; i++)
            {
                Faces.Add(new HalfEdgeFace());
            }
        }

        /// <summary>
        /// Removes collapsed edges and removed faces and shifts the remaining items down. Any
        /// stored index into Edges or Faces is stale afterwards, including the 3i layout from
        /// GenerateStructure.
        /// </summary>
        internal void CleanEdgesAndFaces()
        {
            Edges.RemoveAll(e => e.Collapsed);
            Faces.RemoveAll(f => f.Removed);
        }

        #endregion

        #region Region

        /// <summary>
        /// Groups every face of the mesh by calling the overload that takes a face list.
        /// </summary>
        internal List<HalfEdgeRegion> GetConnectedRegions(double maxNormalDeviationAngle = 0)
        {
            return GetConnectedRegions(Faces, maxNormalDeviationAngle);
        }

        /// <summary>
        /// Splits faces into groups connected through paired edges, growing each group breadth
        /// first from its first unvisited face. With a nonzero maxNormalDeviationAngle in degrees,
        /// a neighbour joins only if the dot product of its normal with the face it was reached
        /// from is at least the cosine of that angle. A group can therefore bend gradually.
        /// Considered flags are left set on return.
        /// </summary>
        internal List<HalfEdgeRegion> GetConnectedRegions(List<HalfEdgeFace> faces, double maxNormalDeviationAngle = 0)
        {
            List<HalfEdgeRegion> groups = new List<HalfEdgeRegion>(faces.Count);

            // Marking every face first and then clearing only the requested ones keeps the search
            // inside faces, because neighbours outside the list look already visited.
            Faces.ForEach(f => f.Considered = true);
            faces.ForEach(f => f.Considered = false);

            HalfEdgeRegion tempGroup;
            HalfEdgeFace tempFace;
            HalfEdge currEdge, nextEdge;
            bool found = false;
            int groupCount, groupStart;
            // Example: 30 degrees gives 0.866, so a neighbour whose normal dot product is 0.8
            // (about 37 degrees) is skipped.
            double cosMaxDevAngle = Math.Cos(Utilities.deg2rad(maxNormalDeviationAngle));

            for (int f = 0; f < faces.Count; f++)
            {
                tempFace = faces[f];
                if (tempFace.Considered)
                {
                    continue;
                }

                tempGroup = new HalfEdgeRegion { tempFace };
                // First mark as discovered
                tempFace.Considered = true;
                // Then start the process of discovering
                found = true;
                // Items before groupStart were expanded in earlier sweeps. Each sweep expands only
                // the faces added by the previous one and repeats until no face is added.
                groupStart = 0;
                while (found)
                {
                    found = false;

                    // Everything up to groupCount has been checked already
                    groupCount = tempGroup.Count;
                    for (int p = groupStart; p < groupCount; p++)
                    {
                        tempFace = tempGroup[p];
                        currEdge = tempFace.Edge;
                        // Walks the face's three half edges through Next; the twin of each leads
                        // to the adjacent face, and a null twin marks a boundary.
                        for (int i = 0; i < 3; i++)
                        {
                            nextEdge = currEdge.Paired;
                            if (nextEdge != null && !nextEdge.Face.Considered)
                            {
                                // The test assumes unit normals, and a zero angle disables it so
                                // every connected face joins. A rejected neighbour is not marked,
                                // so it can still join through another face or start its own
                                // group.
                                if (maxNormalDeviationAngle != 0 && tempFace.Normal.X * nextEdge.Face.Normal.X + tempFace.Normal.Y * nextEdge.Face.Normal.Y + tempFace.Normal.Z * nextEdge.Face.Normal.Z < cosMaxDevAngle)
                                {
                                    currEdge = currEdge.Next;
                                    continue;
                                }

                                tempGroup.Add(nextEdge.Face);
                                nextEdge.Face.Considered = true;
                                found = true;
                            }
                            currEdge = currEdge.Next;
                        }
                    }
                    groupStart = groupCount;
                }
                groups.Add(tempGroup);
            }

            // Region properties are computed only after every group is complete.
            groups.ForEach(g => g.CalcProperties());

            return groups;
        }

        internal List<HalfEdgeRegion> GetConnectedSubRegions(double maxNormalDeviationAngle = 0)
        {
            return GetConnectedSubRegions(Faces, maxNormalDeviationAngle);
        }

        /// <summary>
        /// Works like GetConnectedRegions, but a neighbour is tested against the mean normal of the
        /// group as it stood at the start of the current sweep. A group therefore cannot drift far
        /// from its overall direction through many small bends.
        /// </summary>
        internal List<HalfEdgeRegion> GetConnectedSubRegions(List<HalfEdgeFace> faces, double maxNormalDeviationAngle = 0)
        {
            List<HalfEdgeRegion> groups = new List<HalfEdgeRegion>(faces.Count);

            Faces.ForEach(f => f.Considered = true);
            faces.ForEach(f => f.Considered = false);

            HalfEdgeRegion tempGroup;
            HalfEdgeFace tempFace;
            HalfEdge currEdge, nextEdge;
            bool found = false;
            int groupCount, groupStart;
            double gX, gY, gZ;
            double cosMaxDevAngle = Math.Cos(Utilities.deg2rad(maxNormalDeviationAngle));

            for (int f = 0; f < faces.Count; f++)
            {
                tempFace = faces[f];
                if (tempFace.Considered)
                {
                    continue;
                }

                tempGroup = new HalfEdgeRegion { tempFace };
                gX = tempFace.Normal.X;
                gY = tempFace.Normal.Y;
                gZ = tempFace.Normal.Z;
                // First mark as discovered
                tempFace.Considered = true;
                // Then start the process of discovering
                found = true;
                groupStart = 0;
                while (found)
                {
                    found = false;
                    // Everything up to groupCount has been checked already
                    groupCount = tempGroup.Count;
                    // The mean is recomputed once per sweep and is not normalised. As member
                    // normals spread, its length drops below 1, which lowers every dot product and
                    // makes the test stricter. Example: normals (0,0,1) and (0,1,0) average to
                    // (0,0.5,0.5), with length about 0.71.
                    gX = tempGroup.Sum(t => t.Normal.X) / groupCount;
                    gY = tempGroup.Sum(t => t.Normal.Y) / groupCount;
                    gZ = tempGroup.Sum(t => t.Normal.Z) / groupCount;
                    for (int p = groupStart; p < groupCount; p++)
                    {
                        tempFace = tempGroup[p];
                        currEdge = tempFace.Edge;
                        for (int i = 0; i < 3; i++)
                        {
                            nextEdge = currEdge.Paired;
                            if (nextEdge != null && !nextEdge.Face.Considered)
                            {
                                if (maxNormalDeviationAngle != 0 && gX * nextEdge.Face.Normal.X + gY * nextEdge.Face.Normal.Y + gZ * nextEdge.Face.Normal.Z < cosMaxDevAngle)
                                {
                                    currEdge = currEdge.Next;
                                    continue;
                                }

                                tempGroup.Add(nextEdge.Face);
                                nextEdge.Face.Considered = true;
                                found = true;
                            }
                            currEdge = currEdge.Next;
                        }
                    }
                    groupStart = groupCount;
                }
                groups.Add(tempGroup);
            }

            groups.ForEach(r => r.CalcProperties());

            return groups;
        }

        #endregion

        #region Feature Removals

        /// <summary>
        /// Runs numPasses full passes of the chosen smoothing; a method value other than the two
        /// handled leaves the vertices unchanged.
        /// </summary>
        internal void Smooth(SmoothingMethod method, int numPasses)
        {
            for (int i = 0; i < numPasses; i++)
            {
                if (method == SmoothingMethod.Laplacian)
                {
                    LaplaceSmooth();
                }
                else if (method == SmoothingMethod.CotangentLaplacian)
                {
                    CotangentLaplacian();
                }
            }
        }

        /// <summary>
        /// Moves each vertex lambda of the way toward the average of the vertices across its
        /// connected edges. New positions are computed for every vertex before any is written, so
        /// each uses its neighbours' old positions and the result does not depend on vertex order.
        /// Example: a vertex at (0,0,0) with neighbours (2,0,0) and (0,2,0) averages to (1,1,0) and
        /// moves to (0.5,0.5,0) with lambda 0.5.
        /// </summary>
        internal void LaplaceSmooth(double lambda = 0.5)
        {
            Point3DLite delta = new Point3DLite();
            HalfEdgeVertex other;
            HalfEdgeVertex current;

            Point3DLite[] deltas = new Point3DLite[Vertices.Length];
            for (int i = 0; i < Vertices.Length; i++)
            {
                // The scratch point is shared across vertices, so it must be zeroed at the start
                // of each one.
                delta.X = 0;
                delta.Y = 0;
                delta.Z = 0;

                current = Vertices[i];
                // A vertex with no connected edges keeps a zero delta and stays where it is, which
                // also avoids dividing by zero.
                if (current.ConnectedEdges.Count > 0)
                {
                    foreach (var edge in current.ConnectedEdges)
                    {
                        // Connected edges may point either way, so the endpoint that is not this
                        // vertex is taken as the neighbour.
                        if (edge.Start == current)
                        {
                            other = edge.End;
                        }
                        else
                        {
                            other = edge.Start;
                        }
                        delta.X += other.X;
                        delta.Y += other.Y;
                        delta.Z += other.Z;
                    }
                    delta.X = delta.X / current.ConnectedEdges.Count - current.X;
                    delta.Y = delta.Y / current.ConnectedEdges.Count - current.Y;
                    delta.Z = delta.Z / current.ConnectedEdges.Count - current.Z;
                }

                deltas[i] = new Point3DLite(current.X + lambda * delta.X, current.Y + lambda * delta.Y, current.Z + lambda * delta.Z);
            }

            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].X = deltas[i].X;
                Vertices[i].Y = deltas[i].Y;
                Vertices[i].Z = deltas[i].Z;
            }
        }

        /// <summary>
        /// Runs one pass of cotangent-weighted smoothing. Each vertex moves all the way to the
        /// weighted average of its neighbours, where each weight is half the sum of the cotangents
        /// of the angles opposite the shared edge in its two faces. As in LaplaceSmooth, positions
        /// are buffered and written only after all are computed.
        /// </summary>
        internal void CotangentLaplacian()
        {
            Point3DLite delta = new Point3DLite();
            HalfEdgeVertex other;
            HalfEdgeVertex current;
            double weight, totalWeight;

            Point3DLite[] deltas = new Point3DLite[Vertices.Length];
            for (int v = 0; v < Vertices.Length; v++)
            {
                delta.X = 0;
                delta.Y = 0;
                delta.Z = 0;

                current = Vertices[v];
                totalWeight = 0;
                if (current.ConnectedEdges.Count > 0)
                {
                    // Only edges with a twin are used, because the weight needs the faces on both
                    // sides; a vertex whose edges are all unpaired does not move.
                    foreach (var edge in current.ConnectedEdges.Where(e => e.Paired != null))
                    {
                        if (edge.Start == current)
                        {
                            other = edge.End;
                        }
                        else
                        {
                            other = edge.Start;
                        }

                        var face = edge.Face;
                        var paired = edge.Paired.Face;
                        // Example: opposite angles of 45 and 90 degrees give 0.5 * (1 + 0) = 0.5.
                        // An obtuse opposite angle has a negative cotangent, so weights can be
                        // negative.
                        weight = 0.5 * (face.GetCotangent(edge) + paired.GetCotangent(edge));

                        delta.X += weight * other.X;
                        delta.Y += weight * other.Y;
                        delta.Z += weight * other.Z;

                        totalWeight += weight;
                    }
                    // A zero weight sum, from right angles or cancelling signs, leaves the vertex
                    // in place instead of dividing by zero.
                    if (totalWeight != 0)
                    {
                        delta.X = delta.X / totalWeight - current.X;
                        delta.Y = delta.Y / totalWeight - current.Y;
                        delta.Z = delta.Z / totalWeight - current.Z;
                    }
                    else
                    {
                        delta.X = 0;
                        delta.Y = 0;
                        delta.Z = 0;
                    }
                }

                deltas[v] = new Point3DLite(current.X + delta.X, current.Y + delta.Y, current.Z + delta.Z);
            }

            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].X = deltas[i].X;
                Vertices[i].Y = deltas[i].Y;
                Vertices[i].Z = deltas[i].Z;
            }
        }

        #endregion

        #region Copy/Clear

        /// <summary>
        /// This function destructs this HalfEdgeData completely
        /// </summary>
        internal void Clear()
        {
            // Clears each vertex, edge and face and drops the collections. Until GenerateStructure
            // rebuilds them, any member that reads Vertices, Edges or Faces throws.
            foreach (var v in Vertices)
            {
                v.Clear();
            }
            Vertices = null;
            Edges.ForEach(e => e.Clear());
            Edges = null;
            Faces.ForEach(f => f.Clear());
            Faces = null;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised from Simplify with the count of triangles removed since the last report.
        /// </summary>
        internal event EventHandler<SimplificationEventArgs> TrianglesRemoved;

        /// <summary>
        /// Raises TrianglesRemoved through InsightApp.InUIThread. Nothing is raised when there are
        /// no subscribers, and any exception from a handler is swallowed.
        /// </summary>
        internal void NotifyTrianglesRemoved(int numTrianglesRemoved)
        {
            InsightApp.InUIThread(() =>
            {
                try
                {
                    TrianglesRemoved?.Invoke(this, new SimplificationEventArgs(numTrianglesRemoved));
                }
                catch (Exception)
                {
                    // Ignore any errors, these are just progress indicators
                }
            });
        }

        #endregion
    }
}
