/*
 * Holds one octree grid node: a position and six edge slots, a minus and a plus edge along each
 * axis, with direction 0, 1 and 2 for I, J and K. Edges are shared by the nodes they join. Walking
 * from node to node means picking a slot, taking the far end of that edge and repeating; Traverse
 * and GetTraversedNodes do this while adding up edge lengths derived from edge levels. Slots can
 * be looked up by axis and side, by a six-way index, or by a voxel corner number. The remaining
 * members compare positions and draw nodes into the viewport's preview layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Maths;
using Insight.ViewModels;

namespace Insight.Octrees {
	public abstract class BaseVoxelNode<N, E>
		where N : BaseVoxelNode<N, E>, new()
		where E : BaseVoxelEdge<E, N>, new() {

		internal bool isInOrderedList;

		internal N ThisNode { get { return this as N; } }

		internal Point3F Position { get; set; }

		internal E PlusIEdge { get; set; }
		internal E MinusIEdge { get; set; }
		internal E PlusJEdge { get; set; }
		internal E MinusJEdge { get; set; }
		internal E PlusKEdge { get; set; }
		internal E MinusKEdge { get; set; }

		internal bool Flag { get; set; }
		internal bool Flag2 { get; set; }

		internal E GetEdge(bool plus, int direction) {
			return plus ? GetPlusEdge(direction) : GetMinusEdge(direction);
		}

		internal E GetEdge(int index) {
			// Six-way index: 0-2 are the minus slots for I, J and K, and 3-5 are the plus slots,
			// so GetOpposingIndex maps a slot to the same axis on the other side.
			switch (index) {
				case 0: return MinusIEdge;
				case 1: return MinusJEdge;
				case 2: return MinusKEdge;
				case 3: return PlusIEdge;
				case 4: return PlusJEdge;
				case 5: return PlusKEdge;
				default: return null;
			}
		}

		internal E GetMinusEdge(int direction) {
			switch (direction) {
				case 0: return MinusIEdge;
				case 1: return MinusJEdge;
				case 2: return MinusKEdge;
				default: return null;
			}
		}

		internal E GetPlusEdge(int direction) {
			switch (direction) {
				case 0: return PlusIEdge;
				case 1: return PlusJEdge;
				case 2: return PlusKEdge;
				default: return null;
			}
		}

		internal (E, E, E) GetEdges(int nodeIndex) {
			switch (nodeIndex) {
				case 0: return (PlusIEdge, PlusJEdge, PlusKEdge);
				case 1: return (MinusIEdge, PlusJEdge, PlusKEdge);
				case 2: return (PlusIEdge, MinusJEdge, PlusKEdge);
				case 3: return (MinusIEdge, MinusJEdge, PlusKEdge);
				case 4: return (PlusIEdge, PlusJEdge, MinusKEdge);
				case 5: return (MinusIEdge, PlusJEdge, MinusKEdge);
				case 6: return (PlusIEdge, MinusJEdge, MinusKEdge);
				case 7: return (MinusIEdge, MinusJEdge, MinusKEdge);
				default: return (null, null, null);
			}
		}

		internal static int GetOpposingIndex(int index) {
			// For example, 1 (minus J) gives 4 (plus J) and 5 gives 2; the mapping is only
			// meaningful for 0-5.
			return index <= 2 ? index + 3 : index - 3;
		}

		internal void AssignEdgeToPlusEdge(int direction, E edge) {
			switch (direction) {
				case 0: PlusIEdge = edge; break;
				case 1: PlusJEdge = edge; break;
				case 2: PlusKEdge = edge; break;
			}
		}

		internal virtual void AssignEdgeToMinusEdge(int direction, E edge) {
			switch (direction) {
				case 0: MinusIEdge = edge; break;
				case 1: MinusJEdge = edge; break;
				case 2: MinusKEdge = edge; break;
			}
		}

		internal E PlusEdge(int direction) {
			switch (direction) {
				case 0: return PlusIEdge;
				case 1: return PlusJEdge;
				case 2: return PlusKEdge;
				default: return null;
			}
		}

		internal virtual void SetPlusEdgeToNull(int direction) {
			switch (direction) {
				case 0: PlusIEdge = null; break;
				case 1: PlusJEdge = null; break;
				case 2: PlusKEdge = null; break;
			}
		}

		internal virtual void SetMinusEdgeToNull(int direction) {
			switch (direction) {
				case 0: MinusIEdge = null; break;
				case 1: MinusJEdge = null; break;
				case 2: MinusKEdge = null; break;
			}
		}

		internal E MinusEdge(int direction) {
			switch (direction) {
				case 0: return MinusIEdge;
				case 1: return MinusJEdge;
				case 2: return MinusKEdge;
				default: return null;
			}
		}

		internal virtual N Traverse(int toLevel, int direction) {
			// The sign picks the side (negative means minus, zero or positive means plus) and the
			// magnitude picks the axis.
			int nDirection = direction;
			if (nDirection < 0)
				nDirection = -nDirection;
			return Traverse(toLevel, nDirection, direction >= 0);
		}

		internal virtual List<N> GetTraversedNodes(int toLevel, int direction, bool plus) {
			var edge = GetEdge(plus, direction);
			if (edge == null)
				return new List<N>();
			// The first entry is the near end of the first edge, so the list runs outward from
			// this side.
			var nodes = new List<N>() { plus ? edge.StartNode : edge.EndNode };
			// An edge at or coarser than the target level already spans the whole step, so only
			// its two ends are returned.
			if (edge.Level <= toLevel) {
				nodes.Add(plus ? edge.EndNode : edge.StartNode);
			} else {
				// Lengths use units in which an edge at level L spans 2^(25 - L), so each finer
				// level halves the span. For example, toLevel 3 with level-5 edges gives a target
				// of 2^22 and steps of 2^20, collecting four edges and five nodes.
				const int maxLevel = 25;
				int targetLength = Common.Utilities.IntegerPower(2, maxLevel - toLevel);
				int length = Common.Utilities.IntegerPower(2, maxLevel - edge.Level);
				var node = plus ? edge.EndNode : edge.StartNode;
				nodes.Add(node);
				while (length < targetLength) {
					edge = node.GetEdge(plus, direction);
					// A missing edge ends the walk early, and the partial list is returned.
					if (edge == null)
						break;
					node = plus ? edge.EndNode : edge.StartNode;
					nodes.Add(node);
					length += Common.Utilities.IntegerPower(2, maxLevel - edge.Level);
				}
			}
			return nodes;
		}

		internal virtual N Traverse(int toLevel, int direction, bool plus) {
			var edge = GetEdge(plus, direction);
			// An edge coarser than the requested level cannot stop at a node of that level, so
			// null is returned.
			if (edge == null || edge.Level < toLevel)
				return null;
			if (edge.Level == toLevel)
				return plus ? edge.EndNode : edge.StartNode;
			const int maxLevel = 25;
			int targetLength = Common.Utilities.IntegerPower(2, maxLevel - toLevel);
			int length = Common.Utilities.IntegerPower(2, maxLevel - edge.Level);
			var node = plus ? edge.EndNode : edge.StartNode;
			// Summing stops once the length reaches or passes the target; for example, one level-4
			// edge (2^21) and two level-5 edges (2^20 each) reach toLevel 3 at exactly 2^22.
			// Unlike GetTraversedNodes, a missing edge here yields null.
			while (length < targetLength) {
				edge = node.GetEdge(plus, direction);
				if (edge == null)
					return null;
				node = plus ? edge.EndNode : edge.StartNode;
				length += Common.Utilities.IntegerPower(2, maxLevel - edge.Level);
			}
			return node;
		}

		internal void Show(System.Windows.Media.Color color, float lineWeight = 5f) {
			Show(Common.Utilities.ColorConversion(color), lineWeight);
		}

		internal void Show(System.Drawing.Color color, float lineWeight = 5f) {
			var entity = GetEntity(color, lineWeight);
			if (entity != null)
				AppViewModel.Viewport.AddRemoveEntities(entity, AppViewModel.Viewport.PreviewLayer, true, true);
		}

		internal Entity GetEntity(System.Drawing.Color color, float lineWeight = 5f) {
			Entity entity = null;
			if (Position != null) {
				entity = new devDept.Eyeshot.Entities.Point((Point3D)Position) {
					LineWeight = lineWeight,
					LineWeightMethod = colorMethodType.byEntity,
					Color = color,
					ColorMethod = colorMethodType.byEntity
				};
			}
			return entity;
		}

		internal List<N> GetStencilNodes(List<E> stencil) {
			// The result has seven entries: this node, then one per stencil slot, with null
			// keeping the position of a missing edge. Even slots take the edge's StartNode and odd
			// slots its EndNode.
			var nodes = new List<N>() { ThisNode };
			for (int i = 0; i < 6; i++) {
				if (stencil[i] != null)
					nodes.Add(i % 2 == 0 ? stencil[i].StartNode : stencil[i].EndNode);
				else
					nodes.Add(null);
			}
			return nodes;
		}

		internal void Transform(Transformation xform) {
			Position.Transform(xform);
		}

		internal bool IsCloseTo(Point3F p, float eps = 0.001f) {
			// Squared distances are compared to avoid a square root, so eps 0.001 means within
			// 0.001 units.
			return Position.SquaredDistanceTo(p) < eps * eps;
		}

		internal bool IsCloseTo(float x, float y, float z, float eps = 0.001f) {
			float dx = Position.X - x;
			float dy = Position.Y - y;
			float dz = Position.Z - z;
			return dx * dx + dy * dy + dz * dz < eps * eps;
		}

		internal bool IsCloseTo(double x, double y, double z, double eps = 0.001) {
			// All arguments are narrowed to float, so precision is that of the float overload.
			return IsCloseTo((float)x, (float)y, (float)z, (float)eps);
		}

		public override string ToString() {
			return Position.ToString();
		}

		internal static void ShowNodes(List<N> nodes, System.Drawing.Color color, int lineWeight = 5) {
			var pointCloud = GetPointCloud(nodes, color, lineWeight);
			AppViewModel.Viewport.AddRemoveEntities(pointCloud, AppViewModel.Viewport.PreviewLayer, true, true);
		}

		internal static PointCloud GetPointCloud(List<N> nodes, System.Drawing.Color color, int lineWeight = 5) {
			// Null nodes are dropped, so the cloud can have fewer points than the list.
			var points = nodes.Where(n => n != null).Select(n => (Point3D)n.Position).ToList();
			return new PointCloud(points) {
				ColorMethod = colorMethodType.byEntity,
				Color = color,
				LineWeightMethod = colorMethodType.byEntity,
				LineWeight = lineWeight
			};
		}

		internal static void ShowValues(List<N> nodes, List<float> values) {
			// Values pair with nodes by index, and lists of different lengths draw nothing.
			if (nodes.Count != values.Count)
				return;
			// The Jet map spans the actual minimum and maximum of these values, so the colours are
			// relative to this set only.
			var colorMap = new UserInterface.ColorMap(UserInterface.Colormap.Jet, 128) {
				MinValue = values.Min(),
				MaxValue = values.Max()
			};
			var entities = new List<Entity>(nodes.Count);
			for (int i = 0; i < nodes.Count; i++)
				entities.Add(nodes[i].GetEntity(colorMap.GetColorForValue(values[i]), 5f));
			AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer, true, true);
		}
	}
}
