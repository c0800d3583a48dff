/*
 * Computes the cross-section of a CFD voxel cut by an axis-aligned plane as a set of polygons
 * carrying a per-node scalar value. The constructor must run its steps in order: the normal axis
 * is fixed first, then stencils near the plane are reduced to one per in-plane position and sorted
 * into four side lines, then those lines are cut into monotonic segments and chained into
 * polygons. A final pass adds a polygon over any part of the square the others leave uncovered.
 * ShowPolygons turns the polygons into mesh entities, moves them to the global system and adds
 * them to the viewport's contour layer.
 */
using devDept.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Insight.CFD.PostProcessing
{
    class IntSquare
    {
        /// <summary>
        /// Corner slots visited around the face; repeating 0 at the end lets cycle[i + 1] stay
        /// valid for i = 3, so the fourth side runs from slot 2 back to slot 0.
        /// </summary>
        private static int[] cycle = { 0, 1, 3, 2, 0 };

        /// <summary>
        /// The four side lines, in the order built in GenerateLines; later code indexes them 0 to 3
        /// and expects each to hold at least one sample point.
        /// </summary>
        internal IntLine[] Edges { get; set; }
        /// <summary>
        /// Result of CreateMonotonicPolygons; ShowPolygons rebuilds it when it is null or empty.
        /// </summary>
        internal List<IntPolygon> MonotonicPolygons { get; set; }
        internal CFDVoxel Voxel { get; set; }
        internal Plane Plane { get; set; }
        internal Func<CFDNode, float> ValueFunc { get; set; }
        /// <summary>
        /// Index 0, 1 or 2 of the coordinate axis the plane faces; d0 and d1 are looked up from it.
        /// </summary>
        internal int NormalDirection { get; set; }

        internal IntSquare(CFDVoxel voxel, Plane plane, Func<CFDNode, float> getValue)
        {
            Voxel = voxel;
            Plane = plane;
            ValueFunc = getValue;
            SetPlaneNormalDirection();
            GenerateLines();
            CreateMonotonicPolygons();
        }
        internal void SetPlaneNormalDirection()
        {
            // A plane normal counts as aligned once one component exceeds 0.99 in magnitude; for
            // AxisZ = (0, 0.995, 0.1) the result is 1, and anything failing both tests falls to 2.
            if (Math.Abs(Plane.AxisZ.X) > 0.99) NormalDirection = 0;
            else if (Math.Abs(Plane.AxisZ.Y) > 0.99) NormalDirection = 1;
            else NormalDirection = 2;
        }
        internal void GenerateLines()
        {

            // Only stencils of external nodes whose half volume the plane crosses along the normal
            // are kept as candidates.
            List<CFDNode> allNodes = Voxel.GetAllExternalNodes();
            List<CFDStencil> stencils = allNodes.Select(n => n.Stencil).ToList();
            stencils = stencils.Where(s => s.HalfVolumeIntersects(Plane.Origin, NormalDirection)).ToList();

            // d0 and d1 serve below as the two in-plane coordinates of the square.
            int d0 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[NormalDirection, 0];
            int d1 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[NormalDirection, 1];

            List<CFDStencil> toBeRemoved = new List<CFDStencil>();

            // A stencil is single when no other candidate has a centre at the same (d0, d1)
            // position; this pairwise count costs O(n²) in the candidate count.
            var singles = stencils.Where(s => stencils.Count(ss => s.CenterNode.Position[d0] == ss.CenterNode.Position[d0] && s.CenterNode.Position[d1] == ss.CenterNode.Position[d1]) == 1).ToList();
            var nonSingles = stencils.Except(singles).ToList();

            // For each shared position the candidates are narrowed by a chain of preferences, and
            // each filter applies only when it leaves at least one stencil, so v never becomes
            // empty.
            for (int i = 0; i < (nonSingles.Count - 1); i++)
            {
                List<CFDStencil> v = nonSingles.Where(s => s.CenterNode.Position[d0] == nonSingles[i].CenterNode.Position[d0] && s.CenterNode.Position[d1] == nonSingles[i].CenterNode.Position[d1]).ToList();
                if (v.Count > 1)
                {
                    // First preference: stencils connected to an external single stencil, which
                    // keeps the cut consistent with its neighbours.
                    var q = v.Where(s => singles.Any(ss => ss.CenterNode.IsExternal && ss.IsConnectedTo(s.CenterNode))).ToList();
                    if (q.Count > 0)
                    {
                        toBeRemoved.AddRange(v.Except(q));
                        v = q;
                    }

                    if (v.Count > 1)
                    {
                        var externalBondary = v.Where(s => s.CenterNode.IsExternal).ToList();
                        if (externalBondary.Count > 0)
                        {
                            toBeRemoved.AddRange(v.Except(externalBondary));
                            v = externalBondary;
                        }
                    }

                    if (v.Count > 1)
                    {
                        var solverNode = v.Where(s => s.CenterNode.isSolverNode).ToList();
                        if (solverNode.Count > 0)
                        {
                            toBeRemoved.AddRange(v.Except(solverNode));
                            v = solverNode;
                        }
                    }

                    if (v.Count > 1)
                    {
                        // Last resort: nearest centre to the plane along the normal, preferring
                        // nodes that are not internal boundary. With offsets 0.3, 0.1 and 0.2, the
                        // 0.1 stencil is kept and the other two are removed.
                        v = v.OrderBy(s => Math.Abs(s.CenterNode.Position[NormalDirection] - Plane.Origin[NormalDirection])).ToList();
                        if (!v.All(n => n.CenterNode.IsInternalBoundary))
                        {
                            toBeRemoved.AddRange(v.Where(n => n.CenterNode.IsInternalBoundary));
                            v = v.Where(n => !n.CenterNode.IsInternalBoundary).ToList();
                        }

                        // Everything after the first (closest) stencil is discarded, so exactly
                        // one survives per position.
                        toBeRemoved.AddRange(v.GetRange(1, v.Count - 1));
                    }
                }
            }


            if (toBeRemoved.Count > 0)
            {
                // Except also collapses stencils queued more than once, since a position is
                // processed again for each of its stencils.
                stencils = stencils.Except(toBeRemoved).ToList();
            }

            Point3F min = Voxel.MinPoint;
            Point3F max = Voxel.MaxPoint;

            // Sides are built from stencils whose centre coordinate equals the voxel bound
            // exactly: side 0 at min d1, side 1 at max d0, side 2 at max d1, side 3 at min d0. The
            // flag is true for the first two and false for the last two.
            Edges = new IntLine[] {new IntLine(stencils.Where(s => s.CenterNode.Position[d1] == min[d1]).ToList(),
                                               Plane,d0,true,min[d0],max[d0],ValueFunc),
                                   new IntLine(stencils.Where(s => s.CenterNode.Position[d0] == max[d0]).ToList(),
                                               Plane,d1,true,min[d1],max[d1], ValueFunc),
                                   new IntLine(stencils.Where(s => s.CenterNode.Position[d1] == max[d1]).ToList(),
                                               Plane, d0, false, min[d0], max[d0] , ValueFunc),
                                   new IntLine(stencils.Where(s => s.CenterNode.Position[d0] == min[d0]).ToList(),
                                               Plane, d1, false, min[d1], max[d1] , ValueFunc) };

            // Check bounds
            int[,] plusOrMinus = (Plane.Origin[NormalDirection] - Voxel.MinPoint[NormalDirection] > Voxel.MaxPoint[NormalDirection] - Plane.Origin[NormalDirection]) ?
            NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.plusNodes : NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.minusNodes;

            // plusNodes is used when the plane lies nearer the max face; with min 0, max 1 and
            // origin 0.7, 0.7 > 0.3 selects plusNodes.
            for (int i = 0; i < 4; i++)
            {
                // Each side is bounded by the pair of corner nodes at consecutive cycle slots.
                Edges[i].CheckBounds(Voxel.Nodes[plusOrMinus[NormalDirection, cycle[i]]], Voxel.Nodes[plusOrMinus[NormalDirection, cycle[i + 1]]], Plane, ValueFunc);
            }

            // Links the sides into a ring so GetPrevious and GetNext below can walk past empty
            // sides.
            IntLine.MakeCyclicConnections(Edges.ToList());
        }

        internal void CreateMonotonicPolygons()
        {
            List<IntLine> allLines = new List<IntLine>();
            // One list of monotonic segments per side, in side order.
            var lineSegments = Edges.ToList().Select(e => e.GenerateMonotonicSegments()).ToArray();
            for (int i = 0; i < 4; i++)
            {
                if (lineSegments[i].Count > 0)
                {
                    allLines.AddRange(lineSegments[i]);
                }
                else
                {
                    // An edge with no segments borrows the last point of the previous non-empty
                    // edge and the first point of the next one, bridging the gap across the
                    // corner. If an equivalent line already exists, the bridge is not added twice.
                    var prev = Edges[i].GetPrevious(e => e.SamplePoints.Count > 0);
                    var next = Edges[i].GetNext(e => e.SamplePoints.Count > 0);
                    if (prev!=null && next != null)
                    {
                        Edges[i].SamplePoints.Add(prev.SamplePoints.Last());
                        Edges[i].SamplePoints.Add(next.SamplePoints[0]);
                        if (!allLines.Any(m => m.EquivalentTo(Edges[i])))
                        {
                            allLines.AddRange(Edges[i].GenerateMonotonicSegments());
                        }
                    }
                }
            }

            List<IntPolygon> polygons = new List<IntPolygon>();
            List<IntLine> helperLines = new List<IntLine>();

            // The first pass splits the cyclic list into connected runs starting from this line.
            IntLine startingPoint = GetStartingPoint(allLines);
            int index = allLines.IndexOf(startingPoint);
            int startingIndex = index;

            // Find all helper lines 
            List<IntLine> linesToCheck = new List<IntLine> { startingPoint };
            for (int i = 0; i < allLines.Count; i++)
            {
                int nextIndex = index == allLines.Count - 1 ? 0 : index + 1;
                // A run ends when the next line starts on an internal boundary, the current one
                // ends on one, or the two do not connect.
                if (allLines[nextIndex].FirstPoint().IsInternalBoundary || startingPoint.LastPoint().IsInternalBoundary || !startingPoint.ConnectsTo(allLines[nextIndex]))
                {
                    // A run holding two lines with the same Direction and Plus gets helper lines
                    // joining its end and start, stored in both orientations so either polygon end
                    // can use one.
                    if (linesToCheck.Any(e0 => linesToCheck.Count(e1 => e1.Direction == e0.Direction && e1.Plus == e0.Plus) > 1)) //ako se u poligonu vec nalazi pocetak i kraj 
                    {
                        var beforeStart = startingPoint.LastPoint();
                        var afterEnd = allLines[startingIndex].FirstPoint();
                        helperLines.Add(new IntLine(beforeStart, afterEnd)); //zakaci kraj na pocetak
                        helperLines.Add(new IntLine(afterEnd, beforeStart)); //zakaci pocetak na kraj
                    }
                    // The next run begins at the line that broke this one.
                    startingIndex = nextIndex;
                    linesToCheck = new List<IntLine>();
                }

                index = nextIndex;
                startingPoint = allLines[index];
                linesToCheck.Add(startingPoint);
            }
            helperLines.ForEach(c => c.Direction = -1); //to not be plus at any time

            if (allLines.Count > 0)
            {

                startingPoint = GetStartingPoint(allLines);
                index = allLines.IndexOf(startingPoint);

                IntLine nextLine = null;
                IntPolygon currentPolygon = new IntPolygon(startingPoint);

                // Second pass: walk the lines cyclically once, growing the current polygon while
                // lines connect and no stored polygon already connects the line.
                for (int i = 0; i < allLines.Count; i++)
                {
                    int nextIndex = index == allLines.Count - 1 ? 0 : index + 1;

                    nextLine = allLines[nextIndex];
                    index = nextIndex;

                    // Lines already used through a helper connector are skipped.
                    if (nextLine.InPolygon) continue;
                    if (currentPolygon.ConnectsTo(nextLine) && !polygons.Any(p => p.Connects(nextLine,true)))
                    {
                        currentPolygon.Add(nextLine);
                    }
                    else
                    {
                        polygons.Add(currentPolygon);
                        if (!currentPolygon.IsClosed() && helperLines.Count > 0)
                        {
                            // An open polygon that is two-dimensional and whose ends another
                            // polygon already joins needs no connector.
                            if (currentPolygon.IsTwoDimensional() && polygons.Any(p => p != currentPolygon && p.Connects(currentPolygon.FirstPoint(), currentPolygon.LastPoint(), true)))
                            {
                                // do nothing
                            }
                            else
                            {
                                // A helper is tried first at the polygon's start, but not one
                                // equivalent to the line that broke the run or one starting at
                                // that line's last point; otherwise a helper is tried at the end.
                                IntLine connector = helperLines.FirstOrDefault(c => !c.EquivalentTo(nextLine) &&
                                                                     c.ConnectsTo(currentPolygon.MonotonicEdges[0]));
                                if (connector != null && connector.FirstPoint() != nextLine.LastPoint())
                                {
                                    currentPolygon.AddToStart(connector);
                                    // Marking matching lines keeps the walk from adding them to
                                    // another polygon later.
                                    allLines.Where(m => m.EquivalentTo(connector)).ToList().ForEach(m => m.InPolygon = true);
                                }
                                else
                                {
                                    connector = helperLines.FirstOrDefault(c => !c.EquivalentTo(nextLine) &&
                                                                                 currentPolygon.MonotonicEdges.Last().ConnectsTo(c));
                                    if (connector != null)
                                    {
                                        currentPolygon.Add(connector);
                                        allLines.Where(m => m.EquivalentTo(connector)).ToList().ForEach(m => m.InPolygon = true);
                                    }
                                }
                            }
                        }
                        if (!currentPolygon.IsClosed())
                        {
                            currentPolygon.Close();
                        }
                        // The line that broke the run seeds the next polygon.
                        currentPolygon = new IntPolygon(nextLine);
                        continue;
                    }
                    // A polygon that closes on its own is stored at once and an empty one started.
                    if (currentPolygon.IsClosed())
                    {
                        polygons.Add(currentPolygon);
                        currentPolygon = new IntPolygon();
                    }
                    
                }

                // The last polygon is kept when it has edges and was not yet stored.
                if (!polygons.Contains(currentPolygon) && currentPolygon.MonotonicEdges.Count>0) polygons.Add(currentPolygon);
                polygons.ForEach(p => p.RemoveBadEdges());


                polygons.Where(p => !p.IsClosed()).ToList().ForEach(p => p.Close());
                // Polygons failing IsTwoDimensional are taken out; two or more are merged and kept
                // only if the merge passes, while a lone one is dropped.
                List<IntPolygon> twoD = polygons.Where(p => !p.IsTwoDimensional()).ToList();
                polygons = polygons.Except(twoD).ToList();
                if (twoD.Count > 1)
                {
                    var combined = IntPolygon.Combine(twoD);
                    if (combined.IsTwoDimensional()) polygons.Add(combined);
                }

            }

            //Add missing points
            MonotonicPolygons = polygons;
            // The first point of each side comes first, so indices 0 to 3 in the loop below refer
            // to these points.
            List<IntPoint> allPoints = new List<IntPoint>(4) { Edges[0].SamplePoints[0], Edges[1].SamplePoints[0], Edges[2].SamplePoints[0], Edges[3].SamplePoints[0] };
            var comparer = new PointCompareByPosition();
            // Points are merged by position through the comparer, so one location appears once.
            allPoints = allPoints.Union(IntPolygon.AllPoints(MonotonicPolygons), comparer).Distinct(comparer).ToList();

            List<IntPoint> Vertices = new List<IntPoint>();
            for (int i = 0; i < allPoints.Count; i++)
            {
                // Sum of the interior angles the polygons make at the point; full coverage is a
                // quarter turn for the side start points and a half turn for any other point.
                var sum = MonotonicPolygons.Sum(p => p.InternalAngle(allPoints[i], NormalDirection));
                double rad = i < 4 ? Math.PI / 2 : Math.PI;
                // A point below full coverage borders an uncovered area. A start point with angles
                // totalling π/4 is under 0.9999·π/2 ≈ 1.5706 and becomes a vertex.
                if (sum < 0.9999 * rad) Vertices.Add(allPoints[i]);
            }
            // At least three uncovered points are needed to span an area.
            if (Vertices.Count > 2)
            {
                int d0 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[NormalDirection, 0];
                int d1 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[NormalDirection, 1];

                IntPolygon missingPolygon = new IntPolygon();
                var missingPoints = new List<IntPoint>();

                // Points on each side are taken in the order the sides were built: along d0
                // upward, d1 upward, d0 downward, d1 downward.
                missingPoints.AddRange(Vertices.Where(p => p.Position[d1] == Edges[0].SamplePoints[0].Position[d1]).OrderBy(p => p.Position[d0]));
                missingPoints.AddRange(Vertices.Where(p => p.Position[d0] == Edges[1].SamplePoints[0].Position[d0]).OrderBy(p => p.Position[d1]));
                missingPoints.AddRange(Vertices.Where(p => p.Position[d1] == Edges[2].SamplePoints[0].Position[d1]).OrderByDescending(p => p.Position[d0]));
                missingPoints.AddRange(Vertices.Where(p => p.Position[d0] == Edges[3].SamplePoints[0].Position[d0]).OrderByDescending(p => p.Position[d1]));
                // A point on two sides is collected twice and kept once.
                missingPoints = missingPoints.Distinct(comparer).ToList();
                missingPoints.Add(missingPoints[0]); //close it

                // Consecutive points form the edges, the repeated first point closing the ring.
                for (int i = 0; i < missingPoints.Count - 1; i++)
                {
                    missingPolygon.MonotonicEdges.Add(new IntLine(missingPoints[i], missingPoints[i + 1]));
                }
                MonotonicPolygons.Add(missingPolygon);
            }

        }

        /// <summary>
        /// Builds the polygons if needed, then displays them with the given color and alpha.
        /// </summary>
        internal void ShowPolygons(Color color, int alpha, double domainAngleFromX)
        {
            if (MonotonicPolygons == null || MonotonicPolygons.Count == 0)
            {
                CreateMonotonicPolygons();
            }

            var meshes = MonotonicPolygons.Select(p => p.GetEntity(color, alpha)).ToList();
            // The domain angle from X rotates the local meshes into the global system before they
            // are shown.
            CFDOctree.TransformEntitiesToGlobalSystem(meshes, domainAngleFromX);
            AppViewModel.Viewport.AddEntities(meshes, AppViewModel.Viewport.ContourLayer, true);
        }

        /// <summary>
        /// Preference order: a line that starts on an internal boundary and whose second point is
        /// external and not on one; then the first line that begins a connected run or shares its
        /// predecessor's Direction; then the first good start point, else the first line, if any.
        /// </summary>
        internal IntLine GetStartingPoint(List<IntLine> lines)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                // Count > 1 guards the SamplePoints[1] lookups.
                if (lines[i].SamplePoints.Count > 1 && lines[i].StartsWithInternalBoundary() && !lines[i].SamplePoints[1].IsInternalBoundary && lines[i].SamplePoints[1].IsExternal)
                    return lines[i];
            }

            for (int i = 0; i < lines.Count; i++)
            {
                // Neighbour indices wrap, so the first line's predecessor is the last line.
                int idxb = i < lines.Count - 1 ? i + 1 : 0;
                int idxa = i > 0 ? i - 1 : lines.Count - 1;
                if (!lines[idxa].ConnectsTo(lines[i]) && lines[i].ConnectsTo(lines[idxb]) ||
                    lines[idxa].Direction == lines[i].Direction) return lines[i];
            }

            var firstGood = lines.FirstOrDefault(l => l.IsGoodStartPoint());
            // An empty list yields null; the caller's loops then do not run because allLines is
            // empty.
            if (firstGood == null) return lines.FirstOrDefault();
            else return firstGood;
        }


    }
}
