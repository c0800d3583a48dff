/*
 * Adds node data to a voxel face. Its corner nodes are read from whichever neighbouring voxel
 * (PlusVoxel or MinusVoxel) holds this face, using that voxel's face number and the FaceNodes
 * corner table. Corner 0 has the smallest coordinates and corner 3 the largest, and the face spans
 * the two axes other than its normal axis. On that basis the face interpolates and averages node
 * values, recursing into its children when split, and it can hold extra mid nodes created on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Insight.Maths;

namespace Insight.Octrees {
	public class NodeFace<N, E, F, V, C, O> : BaseVoxelFace<F, V, C, O>
		where N : BaseVoxelNode<N, E>, new() where E : BaseVoxelEdge<E, N>, new()
		where F : NodeFace<N, E, F, V, C, O>, new()
		where V : NodeVoxel<N, E, F, V, C, O>, new()
		where O : NodeOctree<N, E, F, V, C, O>, new() {

		internal List<N> MidNodes { get; set; }

		internal void CreateMidNodes(int nNodes_or_X_plus_1 = 1, int nNodesZ_plus_1 = 1) {
			// The count is the product of both arguments, e.g. 3 and 2 give six new nodes; the
			// defaults give one.
			int nNodes = nNodes_or_X_plus_1 * nNodesZ_plus_1;
			MidNodes = new List<N>(nNodes);
			for (int i = 0; i < nNodes; i++)
				MidNodes.Add(new N());
		}
		internal override void Clear() {
			// The mid nodes are dropped before the base class clears the rest.
			MidNodes = null;
			base.Clear();
		}
		static int[] edgeStartNode = new int[4] { 0, 2, 0, 1 };
		static int[] edgeEndNode = new int[4] { 1, 3, 2, 3 };
		internal float Interpolate(Point3F point, Func<N, float> getValue) {
			// PlusVoxel is tried first, and MinusVoxel only when the face is not among PlusVoxel's
			// faces; 0 is returned when neither holds it.
			int nFace = (PlusVoxel != null) ? PlusVoxel.GetFaceNumber(ThisFace) : -1;
			V v = PlusVoxel;
			if (nFace < 0) {
				nFace = (MinusVoxel != null) ? MinusVoxel.GetFaceNumber(ThisFace) : -1;
				v = MinusVoxel;
			}
			if (nFace < 0)
				return 0;
			int nAxis = FaceDirection[nFace];
			int nAxis1 = BaseVoxel<V, F, C, O>.otherAxes[nAxis, 0];
			int nAxis2 = BaseVoxel<V, F, C, O>.otherAxes[nAxis, 1];
			var startNode = v.Nodes[NodeVoxel<N, E, F, V, C, O>.FaceNodes[nFace, 0]]; // smallest xyz
			var endNode1 = v.Nodes[NodeVoxel<N, E, F, V, C, O>.FaceNodes[nFace, 2]];
			var endNode2 = v.Nodes[NodeVoxel<N, E, F, V, C, O>.FaceNodes[nFace, 1]];
			var endNode = v.Nodes[NodeVoxel<N, E, F, V, C, O>.FaceNodes[nFace, 3]];       // highest xyz
			// Fractions along the two in-plane axes are clamped, so a point outside the face takes
			// the values of its nearest border.
			var t_xAxis = (point[nAxis1] - startNode.Position[nAxis1]) / (endNode.Position[nAxis1] - startNode.Position[nAxis1]);
			var t_yAxis = (point[nAxis2] - startNode.Position[nAxis2]) / (endNode.Position[nAxis2] - startNode.Position[nAxis2]);
			t_xAxis = Common.Utilities.Limit(t_xAxis, 0, 1);
			t_yAxis = Common.Utilities.Limit(t_yAxis, 0, 1);
			// A split face hands over to a quadrant child, with bit 0 set for the upper half of
			// the first axis and bit 1 for the second; e.g. t values 0.7 and 0.2 give child 1.
			if (IsSplit) {
				int nChild = 0;
				if (t_xAxis > 0.5) nChild++;
				if (t_yAxis > 0.5) nChild += 2;
				return Children[nChild].Interpolate(point, getValue);
			}
			// Bilinear blend with corner 1 along the first axis and corner 2 along the second. For
			// example, t values 0.25 and 0.5 with corner values 0, 4, 8 and 12 give bottom 1, top
			// 9 and result 5.
			var bottom = (1 - t_xAxis) * getValue(startNode) + t_xAxis * getValue(endNode2);
			var top = (1 - t_xAxis) * getValue(endNode1) + t_xAxis * getValue(endNode);
			return (1 - t_yAxis) * bottom + t_yAxis * top;
		}

		internal V GetHost() {
			// The host is the neighbour whose six faces include this very face object, checking
			// the plus side first; null is returned when neither neighbour does.
			if (PlusVoxel != null)
				for (int i = 0; i < 6; i++)
					if (PlusVoxel.Faces[i] == ThisFace)
						return PlusVoxel;
			if (MinusVoxel != null)
				for (int i = 0; i < 6; i++)
					if (MinusVoxel.Faces[i] == ThisFace)
						return MinusVoxel;
			return null;
		}
		internal int GetFaceNumber(V host = null) {
			if (host == null)
				host = GetHost();
			if (host != null)
				return host.GetFaceNumber(ThisFace);
			else
				return -1;
		}
		internal List<N> GetAllNodes() {
			var nodeList = new List<N>(4);
			AddNodesRecursive(nodeList);
			// Children share corners with each other and with the parent, so duplicates are
			// removed only for split faces.
			if (IsSplit)
				return nodeList.Distinct().ToList();
			else
				return nodeList;
		}
		void AddNodesRecursive(List<N> nodeList) {
			nodeList.AddRange(GetFaceNodes());
			if (IsSplit)
				foreach (var face in Children)
					face.AddNodesRecursive(nodeList);
		}
		internal List<N> GetFaceNodes() {
			var host = GetHost();
			int nFace = GetFaceNumber(host);
			if (nFace >= 0) {
				int[,] faceNodes = NodeVoxel<N, E, F, V, C, O>.FaceNodes;
				return new List<N>(4) {
					host.Nodes[faceNodes[nFace,0]],
					host.Nodes[faceNodes[nFace,1]],
					host.Nodes[faceNodes[nFace,2]],
					host.Nodes[faceNodes[nFace,3]]
				};
			} else
				return new List<N>(0);
		}
		internal float Area() {
			var host = GetHost();
			int nFace = GetFaceNumber(host);
			if (nFace >= 0) {
				var firstNode = host.Nodes[NodeVoxel<N, E, F, V, C, O>.FaceNodes[nFace, 0]];
				var lastNode = host.Nodes[NodeVoxel<N, E, F, V, C, O>.FaceNodes[nFace, 3]];
				// Faces 0-1 are normal to X, 2-3 to Y and 4-5 to Z. The area is the product of the
				// extents along the other two axes, measured between corner 0 and corner 3.
				if (nFace < 2) {
					return (lastNode.Position.Z - firstNode.Position.Z) * (lastNode.Position.Y - firstNode.Position.Y);
				} else if (nFace < 4) {
					return (lastNode.Position.Z - firstNode.Position.Z) * (lastNode.Position.X - firstNode.Position.X);
				} else
					return (lastNode.Position.Y - firstNode.Position.Y) * (lastNode.Position.X - firstNode.Position.X);
			} else
				return 0;
		}
		internal (int, bool) GetFaceDirection() {
			return GetFaceDirection(GetFaceNumber());
		}
		internal static (int, bool) GetFaceDirection(int nFace) {
			// The axis is nFace / 2 and odd faces are the plus side, e.g. face 3 gives (1, true).
			if (nFace < 2) {
				return (0, nFace == 1);
			}
			else if (nFace < 4) {
				return (1, nFace == 3);
			}
			else {
				return (2, nFace == 5);
			}
		}
		internal bool HasMidNode() { return MidNodes != null && MidNodes.Count > 0; }
		internal N GetMidNode() { return HasMidNode() ? MidNodes[0] : null; }
		internal float GetAreaAverage(Func<N, float> getValue, Func<N, bool> condition = null) { TryGetAreaAverage(getValue, out var average, condition); return average; }
		internal virtual bool TryGetAreaAverage(Func<N, float> getValue, out float average, Func<N, bool> condition = null) {
			// A split face returns the area-weighted mean of the children that produce an average.
			// Children with nothing passing the condition are left out, and false is returned if
			// none contribute.
			if (HasChildren) {
				float _area, sum = 0, areaSum = 0;
				for (int i = 0; i < Children.Count; i++)
					if (Children[i] != null && Children[i].TryGetAreaAverage(getValue, out var childAverage, condition)) {
						areaSum += childAverage * (_area = Children[i].Area());
						sum += _area;
					}
				average = sum > 0 ? areaSum / sum : 0;
				return sum > 0;
			} else {
				if (condition == null) condition = n => true;
				// A leaf face takes a weighted average over four corners (weight 1) and four edge
				// values (weight 2), twelve in total when all pass.
				float sumNodes = 0, sumEdges = 0;
				int nNodeCount = 4,
					nEdgeCount = 4,
					nNodeCondCount = 0,
					nEdgeCondCount = 0;
				var host = GetHost();
				int nFace = GetFaceNumber(host);
				if (nFace < 0) {
					average = 0;
					return false;
				}
				(int nFaceAxis, _) = GetFaceDirection(nFace);
				int[,] faceNodes = NodeVoxel<N, E, F, V, C, O>.FaceNodes;
				N node;
				for (int j = 0; j < 4; j++) {
					node = host.Nodes[faceNodes[nFace, j]];
					if (condition.Invoke(node)) {
						sumNodes += getValue(node);
						nNodeCondCount++;
					}
				}
				int n;
				for (int i = 0; i < 2; i++) {
					n = BaseVoxel<V, F, C, O>.otherAxes[nFaceAxis, i];
					for (int j = 0; j < 2; j++) {
						var node1 = host.Nodes[faceNodes[nFace, edgeStartNode[i * 2 + j]]];
						var node2 = host.Nodes[faceNodes[nFace, edgeEndNode[i * 2 + j]]];
						// When node1's plus edge reaches node2 directly, the face edge is whole
						// and its value comes from its ends. Otherwise the edge is divided, and
						// the node where node1's edge ends stands in for it.
						var edge = node1.GetPlusEdge(n);
						if (edge.EndNode == node2) {
							// If both ends pass, the edge value is their mean; if one passes, it
							// is that end's value; if neither passes, the edge is not counted.
							if (condition.Invoke(node1) || condition.Invoke(node2)) {
								if (condition.Invoke(node1) && condition.Invoke(node2))
									sumEdges += .5f * (getValue(node1) + getValue(node2));
								else if (condition.Invoke(node1))
									sumEdges += getValue(node1);
								else
									sumEdges += getValue(node2);
								nEdgeCondCount++;
							}
						} else {
							if (condition.Invoke(edge.EndNode)) {
								sumEdges += getValue(edge.EndNode);
								nEdgeCondCount++;
							}

						}
					}
				}
				int nCountCond = nNodeCondCount + nEdgeCondCount;
				// Each failing corner removes 1 and each failing edge removes 2 from the divisor
				// of 12. For example, all eight passing with every value 1 gives (4 + 8) / 12 = 1.
				average = nCountCond > 0 ? (sumNodes + 2 * sumEdges) / (12 - (nNodeCount - nNodeCondCount) - 2 * (nEdgeCount - nEdgeCondCount)) : 0;
				return nCountCond > 0;
			}
		}

	}
}
