/*
 * Represents a directed, axis-aligned link between two octree nodes and lets it be walked and
 * drawn. An edge runs from StartNode to EndNode along the axis given by Direction. Neighbouring
 * collinear edges are reached through the nodes' minus and plus slots for that axis, and
 * ExtendEdge follows them recursively. The drawing helpers turn edges into Eyeshot Line entities
 * and add them to the shared viewport, mostly on its preview layer.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using Insight.ViewModels;

namespace Insight.Octrees {
	/// <summary>
	/// Self-referencing generics: E and N name the concrete edge and node types, so ThisEdge and
	/// the node slots return the derived types directly.
	/// </summary>
	public abstract class BaseVoxelEdge<E, N>
		where E : BaseVoxelEdge<E, N>, new()
		where N : BaseVoxelNode<N, E>, new() {

		internal E ThisEdge { get { return this as E; } }

		internal N StartNode { get; set; }
		internal N EndNode { get; set; }
		internal bool Flag { get; set; }
		internal int Level { get; set; }
		internal int Direction { get; set; }
		internal int IsoIndex { get; set; }

		internal E GetMinusEdge() { return StartNode.MinusEdge(Direction); }
		internal E GetPlusEdge() { return EndNode.PlusEdge(Direction); }
		internal E GetEdge(bool plus) { return plus ? GetPlusEdge() : GetMinusEdge(); }
		internal N GetNode(bool plus) { return plus ? EndNode : StartNode; }

		internal virtual N ExtendEdge(bool plus) {
			// Every edge visited is flagged, so after the call the whole collinear run from this
			// edge to the end in the chosen direction is marked.
			Flag = true;
			var edge = GetEdge(plus);
			// With no neighbour beyond this end the run stops, and the node at that end is
			// returned, for plus the EndNode of the last edge.
			if (edge == null)
				return GetNode(plus);
			return edge.ExtendEdge(plus);
		}

		internal void Show(System.Drawing.Color color, float lineWeight = 1f) {
			var entity = GetEntity(color, lineWeight);
			if (entity != null)
				AppViewModel.Viewport.AddRemoveEntities(entity, AppViewModel.Viewport.PreviewLayer, true, true);
		}

		internal Entity GetEntity(System.Drawing.Color color, float lineWeight = 1f) {
			return GetEntity(color, StartNode, EndNode, lineWeight);
		}

		internal static E ConstructEdge(N startNode, N endNode, int direction, int newEdgeLevel) {
			// Only the edge's own fields are set; the nodes' edge slots are not touched, so the
			// new edge is not yet reachable from StartNode or EndNode.
			var edge = new E();
			edge.StartNode = startNode;
			edge.EndNode = endNode;
			edge.Level = newEdgeLevel;
			edge.Direction = direction;
			return edge;
		}

		internal static void ShowLines(List<E> edges, float lineWeight = 1f) {
			// Edge i takes colour i, so a null entry skips its colour rather than shifting the
			// rest.
			var colors = new List<System.Drawing.Color>() {
				System.Drawing.Color.DarkBlue,
				System.Drawing.Color.DarkMagenta,
				System.Drawing.Color.DarkGreen,
				System.Drawing.Color.LightGreen,
				System.Drawing.Color.DarkRed,
				System.Drawing.Color.Pink
			};
			var entities = new List<Entity>(edges.Count);
			for (int i = 0; i < edges.Count; i++) {
				if (edges[i] != null)
					entities.Add(edges[i].GetEntity(colors[i], lineWeight));
			}
			AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer, true, true);
		}

		internal static Entity GetEntity(System.Drawing.Color color, N startNode, N endNode, float lineWeight) {
			Entity entity = null;
			// Null is returned when either node or its position is missing, and Show checks for
			// that before adding.
			if (startNode != null && endNode != null && startNode.Position != null && endNode.Position != null) {
				entity = new Line(startNode.Position.X, startNode.Position.Y, startNode.Position.Z, endNode.Position.X, endNode.Position.Y, endNode.Position.Z) {
					LineWeight = lineWeight,
					LineWeightMethod = colorMethodType.byEntity,
					Color = color,
					ColorMethod = colorMethodType.byEntity
				};
			}
			return entity;
		}

		internal static void ShowEdges(List<E> edges, System.Drawing.Color color, float lineWeight = 2f) {
			var entities = new List<Entity>(edges.Count);
			for (int i = 0; i < edges.Count; i++)
				entities.Add(new Line((devDept.Geometry.Point3D)edges[i].StartNode.Position, (devDept.Geometry.Point3D)edges[i].EndNode.Position));
			entities.ForEach(e => {
				e.Color = color;
				e.ColorMethod = colorMethodType.byEntity;
				e.LineWeight = lineWeight;
				e.LineWeightMethod = colorMethodType.byLayer;
			});
			// Unlike the other helpers, these lines are added without naming the preview layer.
			AppViewModel.Viewport.AddRemoveEntities(entities, true, true);
		}
	}
}
