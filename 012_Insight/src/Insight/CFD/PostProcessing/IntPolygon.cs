/*
 * Builds a polygon as an ordered chain of IntLine edges whose endpoints record the CFD stencil
 * they lie in, then turns it into an Eyeshot mesh or line. Edges are appended or prepended. The
 * link methods insert a two-point joining edge only when the neighbouring end lies in a different
 * stencil, and Close reuses the forward link to return to the first point. Tessellate joins each
 * edge's interpolated points in order and fans triangles from vertex 0. Combine chains several
 * polygons into one and closes the result.
 */
using Insight.Common;
using Insight.CFD.PostProcessing;
using Insight.Maths;
using Insight.Octrees;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Insight.CFD.PostProcessing
{
	internal class IntPolygon
	{
		/// <summary>
		/// Traversal order matters: the first sample point of the first edge and the last point of
		/// the last edge are the polygon's open ends, which IsClosed, the link methods and
		/// GetEntity all read.
		/// </summary>
		internal List<IntLine> MonotonicEdges { get; set; }

		internal object lockObj = new object();

		internal IntPolygon()
		{
			MonotonicEdges = new List<IntLine>();
		}

		internal IntPolygon(IntLine firstLine)
		{
			MonotonicEdges = new List<IntLine>() { firstLine };
			// Each edge inserted through a constructor, Add or AddToStart has InPolygon set,
			// including the joining edges the link methods create.
			firstLine.InPolygon = true;
		}

		internal void Add(IntLine edge)
		{
			MonotonicEdges.Add(edge);
			edge.InPolygon = true;
		}

		internal void AddToStart(IntLine edge)
		{
			MonotonicEdges.Insert(0, edge);
			edge.InPolygon = true;
		}

		internal bool Contains(IntPoint p)
		{
			return MonotonicEdges.Any(e => e.Contains(p));
		}

		internal bool ConnectsTo(IntLine newEdge)
		{
			// Only the last edge is tested, and it must differ in Direction from the new edge. An
			// empty polygon accepts any edge.
			if (MonotonicEdges.Count > 0) {
				var lastEdge = MonotonicEdges[MonotonicEdges.Count - 1];
				return lastEdge.Direction != newEdge.Direction && lastEdge.ConnectsTo(newEdge);
			} else {
				return true;
			}
		}

		internal void CreateBackwardLinkTo(IntLine newEdge)
		{
			CreateBackwardLinkTo(newEdge.LastPoint());
		}

		internal void CreateBackwardLinkTo(IntPoint intPoint)
		{
			// No joining edge is made when the point is null or lies in the same stencil as the
			// current first point. This keeps the polygon from gaining an edge between two points
			// of one stencil.
			if (intPoint != null && FirstStencil() != intPoint.ContainingStencil) {
				IntLine joiningEdge = new IntLine(new List<IntPoint>(2) { intPoint, FirstPoint() });
				AddToStart(joiningEdge);
			}
		}

		internal void CreateForwardLinkTo(IntLine newEdge)
		{
			CreateForwardLinkTo(newEdge.FirstPoint());
		}

		internal void CreateForwardLinkTo(IntPoint intPoint)
		{
			if (intPoint != null && LastStencil() != intPoint.ContainingStencil) {
				IntLine joiningEdge = new IntLine(new List<IntPoint>(2) { LastPoint(), intPoint });
				Add(joiningEdge);
			}
		}

		internal IntPoint LastPoint()
		{
			return MonotonicEdges.Count > 0 ? MonotonicEdges.Last().LastPoint() : null;
		}

		internal IntPoint FirstPoint()
		{
			return MonotonicEdges.Count > 0 ? MonotonicEdges.First().SamplePoints.First() : null;
		}

		internal CFDStencil LastStencil()
		{
			IntPoint lp = LastPoint();
			return lp != null ? LastPoint().ContainingStencil : null;
		}

		internal CFDStencil FirstStencil()
		{
			IntPoint fp = FirstPoint();
			return fp != null ? FirstPoint().ContainingStencil : null;
		}

		internal bool Connects(IntPoint p0, IntPoint p1, bool alsoCheckBackwards = true)
		{
			// This matches edges by stencil, not by exact point. Passing false on the reversed
			// call tests the opposite orientation once and stops the recursion.
			if (MonotonicEdges.Any(e => e.FirstPoint().ContainingStencil == p0.ContainingStencil && e.LastPoint().ContainingStencil == p1.ContainingStencil)) {
				return true;
			} else {
				return alsoCheckBackwards ? Connects(p1, p0, false) : false;
			}
		}

		internal bool Connects(IntLine line, bool alsoCheckBackwards = true)
		{
			return Connects(line.FirstPoint(), line.LastPoint(), alsoCheckBackwards);
		}

		internal bool IsClosed()
		{
			CFDStencil fs = FirstStencil();
			CFDStencil ls = LastStencil();
			// The first and last stencils must match and there must be at least two edges, so a
			// single edge whose ends share a stencil does not count as closed.
			return fs != null && MonotonicEdges.Count > 1 && fs == ls;
		}

		internal bool EndsWithInternalBoundary()
		{
			return MonotonicEdges.Count > 0 && MonotonicEdges.Last().EndsWithInternalBoundary();
		}

		internal void Close()
		{
			// A polygon whose edges all share one Direction is left open. For example, edges with
			// Directions 0 and 1 get a link from the last point back to the first, unless those
			// already share a stencil.
			if (!IsClosed() && IsTwoDimensional()) {
				CreateForwardLinkTo(FirstPoint());
			}
		}

		internal bool IsTwoDimensional()
		{
			// This is false for an empty list, because Any never runs the lambda, so
			// MonotonicEdges[0] is never read.
			return MonotonicEdges.Any(e => e.Direction != MonotonicEdges[0].Direction);
		}

		internal void RemoveBadEdges()
		{
			var pc = new LineCompareByPointPosition();
			// Distinct keeps the first edge of each group that LineCompareByPointPosition treats
			// as equal, and it keeps the remaining order.
			MonotonicEdges = MonotonicEdges.Distinct(pc).ToList();
		}

		internal InsightMesh Tessellate(float minValue, float maxValue)
		{
			List<Point3F> allPoints = new List<Point3F>();
			for (int i = 0; i < MonotonicEdges.Count; i++) {
				if (allPoints.Count > 0) {
					var edgePoints = MonotonicEdges[i].GetInterpolatedValuePoints(minValue, maxValue);
					if (edgePoints.Count > 0) {
						// When an edge starts at the point the previous edge ended on, that shared
						// point is dropped so the vertex is not repeated.
						if (edgePoints[0] != allPoints.Last()) {
							allPoints.AddRange(edgePoints);
						} else {
							allPoints.AddRange(edgePoints.GetRange(1, edgePoints.Count - 1));
						}
					}
				} else {
					allPoints.AddRange(MonotonicEdges[i].GetInterpolatedValuePoints(minValue, maxValue));
				}
			}
			//We know all polygons here have n points and n-2 triangles, and they are already ordered in ccw order
			int numPoints = allPoints.Count;
			// The triangles form a fan around vertex 0: with 5 points this gives (0,1,2), (0,2,3)
			// and (0,3,4). Below 3 points there are no triangles, and pa is left holding only
			// default entries.
			int numTriangles = Math.Max(numPoints - 2, 0);
			InsightTriangle[] ta = new InsightTriangle[numTriangles];
			Point3D[] pa = new Point3D[numPoints];
			if (numTriangles > 0) {
				for (int i = 0; i < numTriangles; i++) {
					ta[i] = new InsightTriangle(0, i + 1, i + 2);
				}
				for (int i = 0; i < numPoints; i++) {
					pa[i] = (Point3D)allPoints[i];
				}
			}
			return new InsightMesh {
				Vertices = pa,
				Triangles = ta.ToArray()
			};
		}

		internal double InternalAngle(IntPoint point, int normalDirection)
		{
			var pc = new PointCompareByPosition();
			// Only edges that pass through the point by position and have non-zero length count.
			// None gives 0, and exactly one means the point lies inside a straight edge, which
			// gives π.
			var lines = MonotonicEdges.Where(e => e.SamplePoints.Contains(point, pc) && e.LengthSquared() > 0f).ToList();
			if (lines.Count == 0) {
				return 0.0;
			} else if (lines.Count == 1) {
				return Math.PI;
			} else {
				IntLine inLine = lines.FirstOrDefault(e => pc.Equals(e.FirstPoint(), point));
				IntLine outLine = lines.FirstOrDefault(e => pc.Equals(e.LastPoint(), point));
				if (inLine != null && outLine != null) {
					// Both edges are projected onto the two axes perpendicular to normalDirection.
					int u = CFDVoxel.otherAxes[normalDirection, 0];
					int v = CFDVoxel.otherAxes[normalDirection, 1];
					double duIn = inLine.LastPoint().Position[u] - inLine.FirstPoint().Position[u];
					double dvIn = inLine.LastPoint().Position[v] - inLine.FirstPoint().Position[v];
					double duOut = outLine.LastPoint().Position[u] - outLine.FirstPoint().Position[u];
					double dvOut = outLine.LastPoint().Position[v] - outLine.FirstPoint().Position[v];
					//invert out direction
					duOut = -duOut;
					dvOut = -dvOut;
					double inMag = Math.Sqrt(Utilities.Squared(duIn) + Utilities.Squared(dvIn));
					double outMag = Math.Sqrt(Utilities.Squared(duOut) + Utilities.Squared(dvOut));
					if (inMag != 0.0 && outMag != 0.0) {
						return Math.Acos((duIn * duOut + dvIn * dvOut) / (inMag * outMag));
					}
				} else {
					throw new Exception("No first or last point found");
				}
			}
			return 0.0;
		}

		internal List<IntPoint> AllPoints()
		{
			List<IntPoint> allPoints = new List<IntPoint>();
			foreach (var e in MonotonicEdges) {
				allPoints.AddRange(e.SamplePoints);
			}
			var pc = new PointCompareByPosition();
			// Points shared by consecutive edges appear once. Distinct keeps the first occurrence
			// in edge order.
			return allPoints.Distinct(pc).ToList();
		}

		internal static List<IntPoint> AllPoints(List<IntPolygon> polygons)
		{
			var pc = new PointCompareByPosition();
			List<IntPoint> allPoints = new List<IntPoint>();
			foreach (IntPolygon pgon in polygons) {
				allPoints.AddRange(pgon.AllPoints());
			}
			return allPoints.Distinct(pc).ToList();
		}

		internal devDept.Eyeshot.Entities.Entity GetEntity(System.Drawing.Color color, int alpha)
		{
			if (IsTwoDimensional()) {
				InsightMesh m = new InsightMesh();
				List<Point3D> points = this.AllPoints().Select(p => (Point3D)p.Position).ToList();
				List<InsightTriangle> insightTriangles = new List<InsightTriangle>();
				// Uses the same fan as Tessellate but over raw sample positions: 4 points give
				// (0,1,2) and (0,2,3).
				for (int t = 2; t < points.Count; t++) {
					insightTriangles.Add(new InsightTriangle(0, t - 1, t));
				}
				m.Color = System.Drawing.Color.FromArgb(alpha, color);
				m.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
				m.Vertices = points.ToArray();
				m.Triangles = insightTriangles.ToArray();
				return m;
			} else {
				// A one-dimensional polygon is drawn as a single segment between its ends. It
				// returns null when it is empty or when both ends share a stencil.
				var a = FirstPoint();
				var b = LastPoint();
				if (a != null && b != null && a.ContainingStencil != b.ContainingStencil) {
					return new devDept.Eyeshot.Entities.Line((Point3D)a.Position, (Point3D)b.Position) {
						Color = System.Drawing.Color.FromArgb(alpha, color),
						ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer
					};
				} else {
					return null;
				}
			}
		}

		internal static IntPolygon Combine(List<IntPolygon> polygons)
		{
			IntPolygon ip = new IntPolygon();
			// Polygons are appended in list order. Before each one after the first, a joining edge
			// runs from the current last point to the next polygon's first point if their stencils
			// differ. An empty list yields an empty, unclosed polygon.
			foreach (IntPolygon otherPoly in polygons) {
				if (ip.MonotonicEdges.Count > 0) {
					ip.CreateForwardLinkTo(otherPoly.MonotonicEdges[0]);
				}
				ip.MonotonicEdges.AddRange(otherPoly.MonotonicEdges);
			}
			if (!ip.IsClosed()) {
				ip.Close();
			}
			return ip;
		}

	}
}
