/*
 * Holds one triangular face of the half-edge mesh, reached through one of its half edges and the
 * Next cycle of three. From it, the class derives a normal from the winding order, the plane
 * offset d, the plane's 4x4 quadric, the centroid, the area, and the angle or cotangent opposite
 * an edge. HalfEdgeData uses the quadric in simplification, the cotangent in smoothing, Normal in
 * region growing, and the NewIndex of the end vertices when exporting triangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using Insight.Common;
using Insight.ViewModels;
using devDept.Eyeshot.Entities;
using System.Drawing;

namespace Insight.Maths
{
	internal class HalfEdgeFace
	{
		#region Properties
		internal bool Removed { get; set; }
		internal HalfEdge Edge { get; set; }

		// Plane stuff
		internal Vector3D Normal { get; set; }
		/// <summary>
		/// Plane offset chosen so that n·p + d = 0 for points p on the face; CalculatePlane sets it
		/// from the start vertex.
		/// </summary>
		internal double d { get; set; }
		/// <summary>
		/// Outer product of (n.x, n.y, n.z, d) with itself. For a homogeneous point v = (x, y, z,
		/// 1), vᵀMv = (n·p + d)², which is the squared distance when n has unit length. Example: n
		/// = (0,0,1), d = -2 and point (0,0,5) give 9.
		/// </summary>
		internal Matrix M { get; set; }
		internal Point3DLite MidPoint { get; set; }

		internal bool Considered { get; set; }

		/// <summary>
		/// This is only used for non-halfedge operations
		/// </summary>
		internal InsightTriangle AssociatedTriangle { get; set; }
		#endregion
		#region Constructors

		internal HalfEdgeFace()
		{ }

		#endregion

		#region Methods
		internal void CalculatePlane()
		{
			CalculateNormal();
			// d needs Normal, so CalculateNormal runs first, and CalcM needs both.
			d = -(Normal.X * Edge.Start.X + Normal.Y * Edge.Start.Y + Normal.Z * Edge.Start.Z);
			this.CalcM();
			if (MidPoint == null)
			{
				MidPoint = new Point3DLite();
			}
			MidPoint.X = (1.0 / 3.0) * (Edge.End.X + Edge.Next.End.X + Edge.Next.Next.End.X);
			MidPoint.Y = (1.0 / 3.0) * (Edge.End.Y + Edge.Next.End.Y + Edge.Next.Next.End.Y);
			MidPoint.Z = (1.0 / 3.0) * (Edge.End.Z + Edge.Next.End.Z + Edge.Next.Next.End.Z);
		}

		internal void CalculateNormal()
		{
			var v0 = Edge.Start;
			var v1 = Edge.End;
			var v2 = Edge.Next.End;

			// The cross product (v1 - v0) x (v2 - v0) follows the winding, so reversing a
			// triangle's vertex order flips the normal.
			Normal = Utilities.CrossProduct(v1.X - v0.X, v1.Y - v0.Y, v1.Z - v0.Z, v2.X - v0.X, v2.Y - v0.Y, v2.Z - v0.Z, true);
		}

		internal (double x, double y, double z) GetCentroid()
		{
			var v0 = Edge.Start;
			var v1 = Edge.End;
			var v2 = Edge.Next.End;

			return ((v0.X + v1.X + v2.X) / 3, (v0.Y + v1.Y + v2.Y) / 3, (v0.Z + v1.Z + v2.Z) / 3);
		}

		internal double CalcuateArea()
		{
			var v0 = Edge.Start;
			var v1 = Edge.End;
			var v2 = Edge.Next.End;

			(double x, double y, double z) = Utilities.CrossProductT(v1.X - v0.X, v1.Y - v0.Y, v1.Z - v0.Z, v2.X - v0.X, v2.Y - v0.Y, v2.Z - v0.Z, false);
			// Half the length of the cross product. Example: legs (1,0,0) and (0,1,0) give the
			// cross product (0,0,1) and an area of 0.5.
			return 0.5 * Math.Sqrt(x * x + y * y + z * z);
		}

		internal List<HalfEdge> Edges()
		{
			return (new List<HalfEdge> { Edge, Edge.Next, Edge.Next.Next });
		}

		internal List<HalfEdgeFace> GetConnectedFaces()
		{
			HalfEdgeFace foundFace1, foundFace2, foundFace3;
			List<HalfEdgeFace> facesOut = new List<HalfEdgeFace>();
			foundFace1 = GetConnectedFace(Edge);
			foundFace2 = GetConnectedFace(Edge.Next);
			foundFace3 = GetConnectedFace(Edge.Next.Next);
			if (foundFace1 != null)
			{
				facesOut.Add(foundFace1);
			}
			if (foundFace2 != null)
			{
				facesOut.Add(foundFace2);
			}
			if (foundFace3 != null)
			{
				facesOut.Add(foundFace3);
			}
			return facesOut;
		}

		/// <summary>
		/// Returns the face on the other side of an edge of this face, found through its twin. The
		/// result is null for a boundary edge, a null edge, or when no other face is found.
		/// </summary>
		internal HalfEdgeFace GetConnectedFace(HalfEdge edge)
		{
			if (edge != null)
			{
				if (edge.Face != null && edge.Face != this)
				{
					return edge.Face;
				}
				if (edge.Paired != null && edge.Paired.Face != null && edge.Paired.Face != this)
				{
					return edge.Paired.Face;
				}
			}
			return null;
		}

		private void CalcM()
		{
			M = new Matrix(4, 4);
			double[] coordList = new double[] { Normal.X, Normal.Y, Normal.Z, d };

			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					M[i, j] = coordList[i] * coordList[j];
				}
			}
		}

		internal InsightTriangle ConvertToInsightTriangle()
		{
			// NewIndex must already be set by HalfEdgeData's vertex numbering; corners are taken
			// in Next order so the winding is kept.
			int idx0 = Edge.End.NewIndex;
			int idx1 = Edge.Next.End.NewIndex;
			int idx2 = Edge.Next.Next.End.NewIndex;

			return new InsightTriangle(idx0, idx1, idx2);
		}

		internal TriangleLite ConvertToLiteTriangle()
		{
			int idx0 = Edge.End.NewIndex;
			int idx1 = Edge.Next.End.NewIndex;
			int idx2 = Edge.Next.Next.End.NewIndex;

			return new TriangleLite(idx0, idx1, idx2);
		}

		internal bool IsCoplanarTo(HalfEdgeFace f)
		{
			// Only the normals are compared, with exact equality; d is not part of the test.
			return (f != null && Normal.X == f.Normal.X && Normal.Y == f.Normal.Y && Normal.Z == f.Normal.Z);
		}

		internal void Show(Color color)
		{
			AppViewModel.Viewport.AddRemoveEntities(this.GetEntity(color), AppViewModel.Viewport.PreviewLayer);
		}

		internal Entity GetEntity(Color color)
		{
			var v0 = Edge.End;
			var v1 = Edge.Next.End;
			var v2 = Edge.Next.Next.End;

			return (new devDept.Eyeshot.Entities.Triangle(v0.X, v0.Y, v0.Z, v1.X, v1.Y, v1.Z, v2.X, v2.Y, v2.Z) { Color = color, ColorMethod = colorMethodType.byEntity, });
		}

		internal static Matrix CalcM(Vector3D V, double d)
		{
			Matrix mm = new Matrix(4, 4);
			double[] coordList = new double[] { V.X, V.Y, V.Z, d };

			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					mm[i, j] = coordList[i] * coordList[j];
				}
			}

			return mm;
		}

		internal static List<HalfEdge> Edges(List<HalfEdgeFace> faces)
		{
			List<HalfEdge> edges = new List<HalfEdge>(faces.Count * 3);
			foreach (var face in faces)
			{
				edges.AddRange(face.Edges());
			}
			return edges;
		}

		/// <summary>
		/// Calculate the angle of the opposing edge and this face
		/// </summary>
		internal double GetAngle(HalfEdge opposingEdge)
		{
			// Picks the corner of this face that is not on opposingEdge and returns the angle
			// there between the directions to the edge's two ends, in radians from 0 to pi.
			// Returns 0 if either direction has zero length.
			var v0 = opposingEdge.Start;
			var v1 = opposingEdge.End;
			HalfEdgeVertex v2;
			if (Edge.Start != v0 && Edge.Start != v1)
			{
				v2 = Edge.Start;
			}
			else if (Edge.End != v0 && Edge.End != v1)
			{
				v2 = Edge.End;
			}
			else
			{
				v2 = Edge.Next.End;
			}

			// Make vectors from the opposing edge to the v2
			var opp = new Vector3D(v0.X - v2.X, v0.Y - v2.Y, v0.Z - v2.Z);
			var adj = new Vector3D(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);

			if (opp.Length == 0 || adj.Length == 0) return 0.0;

			opp.Normalize();
			adj.Normalize();

			// Vectors are normalized, so we don't divide by the lengths in the acos()
			var dot = opp.X * adj.X + opp.Y * adj.Y + opp.Z * adj.Z;

			// Take the arccos of the dot product normalized by vector lengths
			double angle = Math.Acos(dot);
			if (angle < 0)
			{
				angle = -angle;
			}
			if (angle > Math.PI)
			{
				angle -= Math.PI;
			}
			return angle;
		}

		internal double GetCotangent(HalfEdge opposingEdge)
		{
			var angle = this.GetAngle(opposingEdge);

			// A zero angle and NaN both fail angle > 0 and give a weight of 0. Example: 45 degrees
			// gives 1 and 90 degrees gives about 0.
			if (!(angle > 0))
			{
				return 0;
			}

			return 1.0 / Math.Tan(angle);
		}

		#endregion

		#region Copy/Clear
		/// <summary>
		/// This function destructs this HalfEdgeFace completely
		/// </summary>
		internal void Clear()
		{
			Edge = null;
			Normal = null;
			M = null;
			MidPoint = null;
			AssociatedTriangle = null;
		}
		#endregion
	}
}
