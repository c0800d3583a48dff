/*
 * Represents an edge between two CFD nodes along one axis at a given refinement level, and
 * supports splitting it at a midpoint, detaching it from its end nodes, walking along chains of
 * edges, collecting external nodes between its ends, and drawing it in the viewport preview layer.
 * New edges are built through ConstructEdge, which registers each edge as the start node's plus
 * edge and the end node's minus edge, so the links that Split creates and Remove clears stay
 * consistent on both nodes.
 */
namespace Insight.Octrees
{
    using Insight.Common;
    using Insight.Maths;
    using Insight.ViewModels;
    using devDept.Eyeshot.Entities;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;

    public class CFDEdge : BaseVoxelEdge<CFDEdge, CFDNode>
    {
        internal bool WillSplit { get; set; }

        internal bool HasGhostNode
        { get { return StartNode is GhostNode || EndNode is GhostNode; } }

        public CFDEdge() : base() { }

        internal CFDNode Split(CFDNode midNode = null)
        {
            // Without a given midpoint node, one is made at the midpoint of the end positions with
            // the bitwise AND of the end node types, so only type flags shared by both ends carry
            // over.
            if (midNode == null)
                midNode = new CFDNode(Point3F.MidPoint(StartNode.Position, EndNode.Position),
                    StartNode.Type & EndNode.Type);

            //Create the resultant edges
            ConstructEdge(StartNode, midNode, Direction, Level + 1);
            // Both halves go one level deeper, so a level 2 edge yields two level 3 edges, and
            // ConstructEdge reassigns StartNode's plus edge and EndNode's minus edge to the new
            // halves.
            ConstructEdge(midNode, EndNode, Direction, Level + 1);
            return midNode;
        }

        internal void Show(Color color, CFDOctree octree, float lineWeight = 1)
        {
            Entity emesh = GetEntity(color, lineWeight);
            octree.TransformEntitiesToGlobalSystem(new List<Entity>(1) { emesh});
            AppViewModel.Viewport.AddRemoveEntities(emesh, AppViewModel.Viewport.PreviewLayer, true, true);
        }

        internal CFDNode GetConnectingNodeForInternalBoundary()
        {
            CFDNode n = StartNode;
            // Steps to each plus neighbour along Direction, then jumps to that neighbour's
            // Sibling, until the next plus node is EndNode; EndNode must be reachable this way.
            while (n.Stencil.GetPlusNode(Direction) != EndNode)
                n = n.Stencil.GetPlusNode(Direction).Sibling;
            return n;
        }

        internal void Remove()
        {
            StartNode.SetPlusEdgeToNull(Direction);
            EndNode.SetMinusEdgeToNull(Direction);
            StartNode.Stencil.SetPlusNode(Direction, null);
            EndNode.Stencil.SetMinusNode(Direction, null);
        }

        internal float GetLength()
        {
            // The result is positive only if StartNode lies on the minus side of EndNode along
            // Direction.
            return EndNode.Position[Direction] - StartNode.Position[Direction];
        }

        internal int GetFutureLevel()
        {
            return Level + (WillSplit ? 1 : 0);
        }

        internal override CFDNode ExtendEdge(bool plus)
        {
            // Flags every visited edge and recurses in the chosen direction until there is no next
            // edge or the next edge touches a ghost node, then returns the end node of the last
            // edge reached.
            Flag = true;
            CFDEdge edge = GetEdge(plus);
            if (edge == null || edge.HasGhostNode)
                return GetNode(plus);
            return edge.ExtendEdge(plus);
        }

        internal List<CFDNode> GetAllExternalNodes()
        {
            List<CFDNode> nodes = new List<CFDNode>();
            if (StartNode.IsExternal)
                nodes.AddRange(StartNode.GetTraversedNodesByStencil(EndNode, Direction, true, true, true, false));
            // The second walk is skipped when the first already ended on EndNode, so that node is
            // not added twice.
            if (EndNode.IsExternal && (nodes.Count == 0 || nodes.Last() != EndNode))
                nodes.AddRange(EndNode.GetTraversedNodesByStencil(StartNode, Direction, false, true, true, false));
            return nodes.Where(n => n.IsExternal).ToList();
        }

        internal static new CFDEdge ConstructEdge(CFDNode startNode, CFDNode endNode, int direction, int newEdgeLevel)
        {
            CFDEdge newEdge = BaseVoxelEdge<CFDEdge, CFDNode>.ConstructEdge(startNode, endNode, direction, newEdgeLevel);
            
            startNode.AssignEdgeToPlusEdge(direction, newEdge);
            endNode.AssignEdgeToMinusEdge(direction, newEdge);
            return newEdge;
        }

        public override string ToString()
        {
            return "Level " + Level.ToString() + ", Direction: " + Direction.ToString();
        }
    }
}
