/*
 * Clips a quadrilateral of interpolated nodes to a value range and returns the part inside as a
 * fan-triangulated mesh. Each ContourEdge finds where the range boundaries cross its edge,
 * ContourSquare joins the points from its four edges into one outline, and GetUnitSquares first
 * splits a cell into two or four quads when its edges carry mid nodes. Missing mid nodes and the
 * centre node are built as MultiInterpolatedNode averages, so every sub-quad keeps the corner
 * order used by Tessellate.
 */
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;

namespace Insight.PostProcessing
{
    internal class ContourEdge<N, E> where N : BaseVoxelNode<N, E>, new() where E : BaseVoxelEdge<E, N>, new()
    {
        #region Properties

        internal InterpolatedNode<N, E> StartNode { get; set; }
        internal InterpolatedNode<N, E> EndNode { get; set; }

        private bool validForInterpolation;

        #endregion Properties

        #region Constructors

        internal ContourEdge(InterpolatedNode<N, E> startNode, InterpolatedNode<N, E> endNode)
        {
            StartNode = startNode;
            EndNode = endNode;

            // An edge with a missing end or zero length never yields points, which guards the
            // division in GetTValue.
            validForInterpolation = StartNode != null && EndNode != null && StartNode.Position.SquaredDistanceTo(EndNode.Position) > 0;
        }

        #endregion Constructors

        #region Numerical methods

        private bool ValidTValue(float t)
        {
            return t > 0 && t < 1;
        }

        /// <summary>
        /// Gives the fraction along the edge where the field equals value, e.g. v0 = 2, v1 = 6,
        /// value = 3 gives 0.25. For a constant edge it returns 0 on a match and -1 otherwise, and
        /// -1 is the marker for no crossing used by the caller.
        /// </summary>
        private float GetTValue(float v0, float v1, float value)
        {
            if (v0 == v1)
            {
                return (value == v0) ? 0 : -1;
            }
            return (value - v0) / (v1 - v0);
        }

        #endregion Numerical methods

        #region Point calculations

        /// <summary>
        /// Classifies a node as below the range (false), above it (true), or inside it with both
        /// bounds inclusive (null).
        /// </summary>
        private bool? GetSign(InterpolatedNode<N, E> node, float minValue, float maxValue)
        {
            if (node.Value < minValue)
            {
                return false;
            }
            if (node.Value > maxValue)
            {
                return true;
            }

            return null;
        }

        /// <summary>
        /// Gets the interpolated value points between two nodes.
        /// </summary>
        /// <returns>If the value is completely within the bounds of the value range, the returned list will contain two points.
        /// If the value is partially within the bounds, one will be the node position and the other an interpolated point along the edge.
        /// If the value is completely outside the bounds, the returned list will be empty. </returns>
        internal List<Point3F> GetInterpolatedValuePoints(float minValue, float maxValue)
        {
            List<Point3F> positions = new List<Point3F>();

            // With no valid edge the empty list leads Tessellate to skip this edge.
            if (!validForInterpolation) return positions;

            var s0 = GetSign(StartNode, minValue, maxValue);
            var s1 = GetSign(EndNode, minValue, maxValue);

            // Both ends inside: the whole edge belongs to the region.
            if (s0 == null && s1 == null)
            {
                positions.Add(StartNode.Position);
                positions.Add(EndNode.Position);
            }
            else
            {
                float t0 = -1;
                float t1 = -1;

                if (s0 == null)
                {
                    positions.Add(StartNode.Position);
                }
                // The minValue boundary is crossed when exactly one end is below the range, e.g.
                // start below and end inside or above.
                if (s0 == false && s1 != false || s0 != false && s1 == false)
                {
                    t0 = GetTValue(StartNode.Value, EndNode.Value, minValue);
                }
                // The maxValue boundary is crossed when exactly one end is above the range.
                if (s0 == true && s1 != true || s0 != true && s1 == true)
                {
                    t1 = GetTValue(StartNode.Value, EndNode.Value, maxValue);
                }

                // An edge that runs from below to above the range crosses both bounds. For
                // example, values 0 to 10 with range 2 to 8 give t0 = 0.2 and t1 = 0.8, and the
                // smaller t is added first so points run from start to end.
                if (t0 != -1 && t1 != -1)
                {
                    float t = t0 < t1 ? t0 : t1;
                    positions.Add((1 - t) * StartNode.Position + t * EndNode.Position);
                    t = t0 < t1 ? t1 : t0;
                    positions.Add((1 - t) * StartNode.Position + t * EndNode.Position);
                }
                else if (t0 != -1)
                {
                    positions.Add((1 - t0) * StartNode.Position + t0 * EndNode.Position);
                }
                else if (t1 != -1)
                {
                    positions.Add((1 - t1) * StartNode.Position + t1 * EndNode.Position);
                }

                // The end node goes in last, so the points always follow the edge direction, which
                // is what lets Tessellate chain edges.
                if (s1 == null)
                {
                    positions.Add(EndNode.Position);
                }
            }

            return positions;
        }

        #endregion Point calculations
    }

    internal class ContourSquare<N, E> where N : BaseVoxelNode<N, E>, new() where E : BaseVoxelEdge<E, N>, new()
    {
        #region Properties

        /// <summary>
        /// Edge i runs from node i to node i + 1, wrapping from 3 to 0, so the edges walk around
        /// the quad in order.
        /// </summary>
        internal ContourEdge<N, E>[] Edges { get; set; }

        internal object lockObj = new object();

        #endregion Properties

        #region Constructors

        internal ContourSquare()
        {
        }

        internal ContourSquare(InterpolatedNode<N, E> node0, InterpolatedNode<N, E> node1, InterpolatedNode<N, E> node2, InterpolatedNode<N, E> node3) : this(new[] { node0, node1, node2, node3 })
        {
        }

        /// <summary>
        /// The array needs at least four nodes, and they must be in order around the quad.
        /// </summary>
        internal ContourSquare(InterpolatedNode<N, E>[] nodes)
        {
            Edges = new ContourEdge<N, E>[4];
            Edges[0] = new ContourEdge<N, E>(nodes[0], nodes[1]);
            Edges[1] = new ContourEdge<N, E>(nodes[1], nodes[2]);
            Edges[2] = new ContourEdge<N, E>(nodes[2], nodes[3]);
            Edges[3] = new ContourEdge<N, E>(nodes[3], nodes[0]);
        }

        #endregion Constructors

        /// <summary>
        /// Concatenates each edge's clipped points into one outline in walking order, then fans
        /// triangles from the first point. This relies on the clipped region being convex enough
        /// for a fan.
        /// </summary>
        internal InsightMesh Tessellate(float minValue, float maxValue)
        {
            var positions = new List<Point3F>();
            for (int i = 0; i < 4; i++)
            {
                if (positions.Count > 0)
                {
                    var newPos = Edges[i].GetInterpolatedValuePoints(minValue, maxValue);
                    if (newPos.Count > 0)
                    {
                        // The next edge starts at the corner where the previous one ended, so a
                        // repeated shared corner is dropped instead of being added twice.
                        if (newPos[0] != positions.Last()) positions.AddRange(newPos);
                        else positions.AddRange(newPos.GetRange(1, newPos.Count - 1));
                    }
                }
                else
                {
                    positions.AddRange(Edges[i].GetInterpolatedValuePoints(minValue, maxValue));
                }
            }

            //Compute triangulation using triangle fan
            var nPoints = positions.Count;
            // For n outline points the fan gives n - 2 triangles, e.g. 5 points give (0,1,2),
            // (0,2,3) and (0,3,4). Below three points there are no triangles and the positions are
            // not copied.
            var nTriangles = Math.Max(nPoints - 2, 0);
            var triangles = new InsightTriangle[nTriangles];
            var points = new Point3D[nPoints];
            if (nTriangles > 0)
            {
                for (int i = 0; i < nTriangles; i++)
                {
                    triangles[i] = new InsightTriangle(0, i + 1, i + 2);
                }

                for (int i = 0; i < nPoints; i++)
                {
                    points[i] = (Point3D)positions[i];
                }
            }

            return new InsightMesh() { Vertices = points, Triangles = triangles.ToArray() };
        }

        #region Static methods

        /// <summary>
        /// Gets the unit squares that represent the entity created by the specified nodes.
        /// </summary>
        internal static List<ContourSquare<N, E>> GetUnitSquares(InterpolatedNode<N, E>[] nodes, InterpolatedNode<N, E>[] midNodes, Func<N, float> getValue)
        {
            List<ContourSquare<N, E>> unitSquares = new List<ContourSquare<N, E>>();

            // midNodes[i] lies on the edge from nodes[i] to nodes[i + 1]. Entries 0 and 2 sit on
            // opposite edges, and so do entries 1 and 3, so either pair defines a dividing line
            // across the cell.
            bool middleHorizontalExists = midNodes[0] != null || midNodes[2] != null;
            bool middleVerticalExists = midNodes[1] != null || midNodes[3] != null;

            if (!middleHorizontalExists && !middleVerticalExists)
            {
                unitSquares.Add(new ContourSquare<N, E>(nodes));
            }
            //Single middle horizontal node exists
            else if (middleHorizontalExists && !middleVerticalExists)
            {
                List<InterpolatedNode<N, E>> midEdgeNodes = new List<InterpolatedNode<N, E>>(2);
                if (midNodes[0] == null)
                {
                    // A missing partner is made from the edge's two corners. Its position is their
                    // mean, and because both corners are equally far away its value is their plain
                    // average.
                    midEdgeNodes.Add(new MultiInterpolatedNode<N, E>(nodes[0], nodes[1], getValue));
                }
                else
                {
                    midEdgeNodes.Add(midNodes[0]);
                }
                if (midNodes[2] == null)
                {
                    midEdgeNodes.Add(new MultiInterpolatedNode<N, E>(nodes[2], nodes[3], getValue));
                }
                else
                {
                    midEdgeNodes.Add(midNodes[2]);
                }


                // Splitting along the line joining the mid nodes of edges 0-1 and 2-3 gives two
                // quads, each listed in the same around-the-edge order.
                unitSquares.Add(new ContourSquare<N, E>(nodes[0], midEdgeNodes[0], midEdgeNodes[1], nodes[3]));
                unitSquares.Add(new ContourSquare<N, E>(midEdgeNodes[0], nodes[1], nodes[2], midEdgeNodes[1]));
            }
            //Single vertical node exists
            else if (middleVerticalExists && !middleHorizontalExists)
            {
                List<InterpolatedNode<N, E>> midEdgeNodes = new List<InterpolatedNode<N, E>>(2);
                if (midNodes[1] == null)
                {
                    midEdgeNodes.Add(new MultiInterpolatedNode<N, E>(nodes[1], nodes[2], getValue));
                }
                else
                {
                    midEdgeNodes.Add(midNodes[1]);
                }
                if (midNodes[3] == null)
                {
                    midEdgeNodes.Add(new MultiInterpolatedNode<N, E>(nodes[3], nodes[0], getValue));
                }
                else
                {
                    midEdgeNodes.Add(midNodes[3]);
                }

                // The vertical split joins the mid nodes of edges 1-2 and 3-0, giving a lower and
                // an upper quad.
                unitSquares.Add(new ContourSquare<N, E>(nodes[0], nodes[1], midEdgeNodes[0], midEdgeNodes[1]));
                unitSquares.Add(new ContourSquare<N, E>(midEdgeNodes[1], midEdgeNodes[0], nodes[2], nodes[3]));
            }
            //More than one mid node exists
            else
            {
                List<InterpolatedNode<N, E>> midEdgeNodes = new List<InterpolatedNode<N, E>>(4);
                for (int i = 0; i < 4; i++)
                {
                    if (midNodes[i] == null)
                    {
                        var next = i + 1;
                        // Edge 3 wraps back to corner 0.
                        if (next >= 4) next -= 4;
                        midEdgeNodes.Add(new MultiInterpolatedNode<N, E>(nodes[i], nodes[next], getValue));
                    }
                    else
                    {
                        midEdgeNodes.Add(midNodes[i]);
                    }
                }

                // The centre is the mean of the four edge mid nodes. Each of the four sub-quads
                // pairs one corner with its two adjacent mid nodes and this centre.
                var centreNode = new MultiInterpolatedNode<N, E>(midEdgeNodes, getValue);
                unitSquares.Add(new ContourSquare<N, E>(nodes[0], midEdgeNodes[0], centreNode, midEdgeNodes[3]));
                unitSquares.Add(new ContourSquare<N, E>(midEdgeNodes[0], nodes[1], midEdgeNodes[1], centreNode));
                unitSquares.Add(new ContourSquare<N, E>(centreNode, midEdgeNodes[1], nodes[2], midEdgeNodes[2]));
                unitSquares.Add(new ContourSquare<N, E>(midEdgeNodes[3], centreNode, midEdgeNodes[2], nodes[3]));
            }

            return unitSquares;
        }

        #endregion Static methods
    }
}
