/*
 * Octree node for CFD computations: it holds per-node solver fields and flags, six octree edges
 * from the base class, a CFDStencil of direct neighbours, and an optional NodeStack of extra nodes
 * at the same position. Edge-based Traverse finds a target node by octree level, and the stencil
 * walkers (TraverseByStencil, the out-parameter Traverse, TryTraverse) then check that the node is
 * reachable through stencil links without crossing between external and internal nodes.
 * MakeInternalBoundary flags nodes and moves surplus external neighbours onto stacked nodes, while
 * Remove and ResetNodeStack detach edges on both ends and tear down stacked nodes. The
 * visualization members turn nodes into viewport entities rotated by the domain angle.
 */
namespace Insight.Octrees
{
    #region Using Directives

    using Insight.CFD;
    using Insight.Common;
    using Insight.Maths;
    using Insight.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;
    using Vector3D = global::devDept.Geometry.Vector3D;
    using Entity = global::devDept.Eyeshot.Entities.Entity;
    using Point3D = global::devDept.Geometry.Point3D;
    using PointCloud = global::devDept.Eyeshot.Entities.PointCloud;

    #endregion Using Directives

    /// <summary>
    /// Class representing Node data for CFD computations
    /// </summary>
    public class CFDNode : BaseVoxelNode<CFDNode, CFDEdge>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CFDNode() : this(null) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="position"></param>
        /// <param name="nodeType"></param>
        internal CFDNode(Point3F position, NodeType nodeType = NodeType.Internal)
        {
            Position = position;
            Type = nodeType;
            // The stencil is built after Position and Type are set and keeps a back-reference to
            // this node; Remove later sets it to null.
            Stencil = new CFDStencil(this);
        }

        /// <summary>
        /// Gets a boolean indicating if this node is on the stack
        /// </summary>
        internal bool IsOnStack { get; set; }

        /// <summary>
        /// Gets or sets the primary value of this <see cref="CFDNode"/>
        /// </summary>
        internal virtual float SolverValue { get; set; }

        /// <summary>
        /// Gets or sets the residual value
        /// </summary>
        internal virtual float Residual { get; set; }

        /// <summary>
        /// Gets or sets the index of this <see cref="CFDNode"/> used for the PPE solver
        /// </summary>
        internal int SolverIndex { get; set; }

        /// <summary>
        /// Neighbour lookup, either by slot index 0 to 5 or by (direction, plus); every stencil
        /// walk in this class reads it.
        /// </summary>
        internal CFDStencil Stencil;

        /// <summary>
        /// Gets or sets the U-velocity <see cref="Field"/>
        /// </summary>
        internal Field U;

        /// <summary>
        /// Gets or sets the V-velocity <see cref="Field"/>
        /// </summary>
        internal Field V;

        /// <summary>
        /// Gets or sets the W-velocity <see cref="Field"/>
        /// </summary>
        internal Field W;

        /// <summary>
        /// Gets or sets the Pressure <see cref="Field"/>
        /// </summary>
        internal Field PP;

        internal Field h;
        internal Field k;
        internal Field omega;

        internal Field P;
        internal Field rho;
        internal Field G;

        /// <summary>
        /// The six stress components are stored once each; GetReynoldsStress maps (i, j) and (j, i)
        /// to the same field.
        /// </summary>
        internal SimpleTransportField uu;
        internal SimpleTransportField vv;
        internal SimpleTransportField ww;
        internal SimpleTransportField uv;
        internal SimpleTransportField vw;
        internal SimpleTransportField wu;
        internal SimpleTransportField epsilon;

        internal SimpleTransportField AgeOfAir;

        internal SimpleTransportField Xn, YSoot;

        internal SimpleTransportField P0;
        internal SimpleTransportField Y0, Y1, Y2, Y3, Y4, Y5;
        internal SimpleTransportField A0, A1, A2, A3, A4, A5;

        internal SimpleField T;
        internal SimpleField Gamma;

        private NodeType type;
        /// <summary>
        /// Flags value: bits are added with | (MakeInternalBoundary), tested with IsNodeType and
        /// cleared one at a time by UnsetType.
        /// </summary>
        internal NodeType Type
        {
            get => type;
            set => type = value;
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this <see cref="CFDNode"/> is an external node
        /// </summary>
        internal bool IsExternal { get; set; }

        internal bool IsBoundaryNode { get; set; }
        internal bool IsBottleNeck { get; set; }
        internal bool IsGhostNode { get; set; }
        internal bool IsFreeSlip { get; set; }

        /// <summary>
        /// Gets the boolean indicating if this <see cref="CFDNode"/> is an internal boundary node
        /// </summary>
        internal bool IsInternalBoundary => IsNodeType(NodeType.InternalBoundary);

        /// <summary>
        /// Gets or sets a boolean indicating if this node is part of a boundary edge
        /// </summary>
        internal bool IsWallAdjacent { get; set; }

        internal bool IsInitialized { get; set; }
        internal bool ToRemove { get; set; }
        internal bool Frozen { get; set; }

        internal float Uc, Vc, Wc;
        internal float UHat, VHat, WHat, UMag;
        internal float MI;
        internal float d;
        internal float mut;
        internal float r;

        #region Node/Octree methods

        /// <summary>
        /// Sets the flags of all non-null <see cref="CFDEdge"/>s attached to this node to 'false' or 'true'
        /// </summary>
        /// <param name="value"></param>
        internal void SetEdgeFlags(bool value)
        {
            CFDEdge edge;
            // Visits all six edge slots and skips any that are null.
            for (int i = 0; i < 6; i++)
            {
                edge = GetEdge(i);
                if (edge != null)
                    edge.Flag = value;
            }
        }

        /// <summary>
        /// A signed direction selects both the axis and the side; for example -1 gives axis 1 on
        /// the minus side. Zero and positive values go to the plus side.
        /// </summary>
        internal override CFDNode Traverse(int toLevel, int direction)
        {
            int d = direction;
            if (d < 0)
                d = -d;

            return Traverse(toLevel, d, direction >= 0);
        }

        /// <summary>
        /// Creates a node at this position and adds it to NodeStack, creating the list the first
        /// time. It copies the external, type and boundary flags and marks the new node IsOnStack.
        /// </summary>
        internal CFDNode CreateNodeOnNodeStack()
        {
            if (NodeStack == null)
                NodeStack = new List<CFDNode>();

            CFDNode node = new CFDNode(Position, Type)
            {
                IsExternal = this.IsExternal,
                Type = this.Type,
                IsBoundaryNode = this.IsBoundaryNode,
                IsOnStack = true
            };
            // The wall normal is copied into a new Vector3F, so the stacked node has its own
            // normal object.
            if (WallNormal != null)
                node.WallNormal = new Vector3F(WallNormal);

            NodeStack.Add(node);

            return node;
        }

        /// <summary>
        /// Follows edges on one side of an axis until it has covered the span of one cell at
        /// toLevel. It returns null if an edge is missing or is coarser than toLevel.
        /// </summary>
        internal override CFDNode Traverse(int toLevel, int direction, bool plus)
        {
            CFDEdge edge = GetEdge(plus, direction);

            //Could not reach toLevel without reaching a boundary, so error
            if (edge == null || edge.Level < toLevel)
                return null;

            if (edge.Level == toLevel)
            {
                if (!plus)
                    return edge.StartNode;
                return edge.EndNode;
            }

            // Levels become integer spans: a level-L edge covers 2^(25-L) units. Example: toLevel
            // 3 gives width 2^22, and level-5 edges add 2^20 each, so four edges are walked. If
            // mixed levels push step past width, the node beyond that span is returned.
            int MAX_DEPTH = 25;
            int width = Utilities.IntegerPower(2, MAX_DEPTH - toLevel);
            int step = Utilities.IntegerPower(2, MAX_DEPTH - edge.Level);

            //This search only works if no level differences exist within the pfan interval defined
            // by toLevel
            CFDNode node = plus ? edge.EndNode : edge.StartNode;
            while (step < width)
            {
                edge = node.GetEdge(plus, direction);
                if (edge == null)
                    return null;

                node = plus ? edge.EndNode : edge.StartNode;
                step += Utilities.IntegerPower(2, MAX_DEPTH - edge.Level);
            }
            return node;
        }

        /// <summary>
        /// Traverses in the direction and to the level indicated and returns the node at that level
        ///     in the direction at the level indicated.  If a boundary is reached before reaching the desired
        ///     level, the returning node indicates the farthest node along the traversal path.
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="plus"></param>
        /// <param name="toLevel"></param>
        /// <returns></returns>
        internal bool Traverse(int direction, bool plus, int toLevel, out CFDNode valueNode)
        {
            // Gets the target by edge traversal first; valueFound records only whether that
            // edge-based search succeeded.
            CFDNode node = Traverse(toLevel, direction, plus);
            bool valueFound = node != null;

            if (node == null)
            {
                // If no target exists at toLevel, the nearest neighbour on that side becomes the
                // target. If there is no edge at all, this node is returned with false.
                CFDEdge edge = GetEdge(plus, direction);
                if (edge == null)
                {
                    valueNode = this;
                    return false;
                }

                node = edge.GetNode(plus);
            }

            // Walks stencil links until a node at the target position is reached, checking each
            // step for a dead end or a change of side.
            CFDNode tempNode, pNode = this;
            while (pNode.Position != node.Position)
            {
                tempNode = pNode.Stencil.GetNode(direction, plus);

                //Unable to reach toLevel without reaching the boundary, so we return false
                if (tempNode == null)
                {
                    if (pNode.NodeStack != null && pNode.NodeStack.Count > 0)
                    {
                        // When this node's stencil has no link in that direction, the stacked
                        // nodes are tried, preferring one on the same external/internal side. If
                        // none matches, tempNode keeps the last entry's result and the next check
                        // decides.
                        foreach (var ns in pNode.NodeStack)
                        {
                            tempNode = ns.Stencil.GetNode(direction, plus);
                            if (ns.IsExternal == IsExternal && tempNode != null)
                                break;
                        }
                    }
                }

                // The walk stops with false at a null link, at a self-link (stencil ends point to
                // the node itself), at a node on the other side, or at a ghost node. valueNode is
                // then the farthest node reached.
                if (tempNode == null || tempNode == pNode || tempNode.IsExternal != this.IsExternal || tempNode is GhostNode)
                {
                    valueNode = pNode;
                    return false;
                }

                //Found more levels of this node by stepping onto the appropriate sibling /////
                if (tempNode.IsInternalBoundary)
                {
                    // Steps onto the sibling when the boundary node belongs to the other side, so
                    // the comparison below uses the node on this side.
                    if (tempNode.IsExternal != IsExternal && tempNode.Sibling != null)
                        tempNode = tempNode.Sibling;

                    /*The search will hit exteral internal-boundary nodes before internal nodes.  
                        *The internal-boundary node will have a stencil that extends back into the 
                        *wall, but the internal nodes that form the backbone of the interpolation 
                        * will not come from the wall.  So we only count internal-boundary nodes
                        * that extend from its internal sibling and we discount the lower level of
                        * the internal-boundary node when checking the prongs
                        */
                    if (tempNode.IsExternal == this.IsExternal && tempNode.Position != node.Position)
                    {
                        valueNode = tempNode;
                        return false;
                    }
                }

                pNode = tempNode;
            }

            // Reaching the target by stencil still returns valueFound, so the result is false when
            // the target came from the fallback edge.
            valueNode = pNode;
            return valueFound;
        }

        /// <summary>
        /// i, j and k are signed target levels for axes 0, 1 and 2; the sign selects the side. For
        /// example, i = -2 means level 2 on the minus side of axis 0. The result is the number of
        /// axes reached (0 to 3), and bestNode is where the best attempt ended.
        /// </summary>
        internal int TryTraverse(int i, int j, int k, out CFDNode bestNode)
        {
            int[] directions = new int[] { i, j, k };
            int bestLevel = 0;
            int tempLevel = 0;

            //Try each combination
            bestNode = this;
            // Tries all six axis orders from directionCombinations, because an order can fail
            // where another succeeds.
            for (int combo = 0; combo < 6; combo++)
            {
                tempLevel = 0;
                CFDNode startNode = this;
                for (int d = 0; d < 3; d++)
                {
                    int direction = directionCombinations[combo, d];
                    int target = directions[direction];
                    bool value = target >= 0;

                    if (target < 0)
                        target = -target;

                    // Each axis has two steps: an edge-based search for the node at the target
                    // level, then a stencil walk to confirm it. A failed walk still moves
                    // startNode to the farthest node reached.
                    var toNode = startNode.Traverse(target, direction, value);
                    if (startNode.TraverseByStencil(toNode, direction, value, out startNode))
                        tempLevel++;
                    else if (tempLevel > bestLevel)
                    {
                        bestNode = startNode;
                        bestLevel = tempLevel;
                        break;
                    }

                    if (startNode == null)
                        break;
                }

                //We found the target level, so no need to check other combinations
                if (tempLevel == 3)
                {
                    bestNode = startNode;
                    bestLevel = tempLevel;
                    break;
                }
            }

            return bestLevel;
        }

        /// <summary>
        /// All six permutations of the axes 0, 1, 2, read one row per attempt by TryTraverse.
        /// </summary>
        private static int[,] directionCombinations = new int[6, 3] { { 0, 1, 2 }, { 0, 2, 1 }, { 1, 2, 0 }, { 1, 0, 2 }, { 2, 0, 1 }, { 2, 1, 0 } };

        /// <summary>
        /// Traverses the stencil of this node in the given <paramref name="direction"/> until a
        ///     target <paramref name="node"/> is reached
        /// </summary>
        /// <param name="node"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public bool TraverseByStencil(CFDNode toNode, int direction, bool plus)
        {
            // Convenience overload that discards the node where the walk stopped.
            CFDNode finalNode = null;
            return TraverseByStencil(toNode, direction, plus, out finalNode);
        }

        /// <summary>
        /// Traverses the stencil of this node in the given <paramref name="direction"/> until a
        ///     target <paramref name="node"/> is reached
        /// </summary>
        /// <param name="node"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public bool TraverseByStencil(CFDNode toNode, int direction, bool plus, out CFDNode finalNode)
        {
            // Matching is by reference only. The walk ends at a null link, a self-link or a ghost
            // node. If toNode is null, it runs to the end of the stencil chain and returns false.
            CFDNode current = this, next;
            while (current != toNode)
            {
                next = current.Stencil.GetNode(direction, plus);

                if (next == null || next == current || next is GhostNode)
                    break;

                current = next;
            }

            finalNode = current;
            return current == toNode;
        }

        /// <summary>
        /// Collects the nodes on the stencil path to toNode, matching by reference or by position.
        /// Example: chain A, B, C with toNode C and endInclusive false gives [A, B]. externalOnly
        /// only filters the list; the walk still passes through internal nodes.
        /// </summary>
        public List<CFDNode> GetTraversedNodesByStencil(CFDNode toNode, int direction, bool plus,
            bool startInclusive = true, bool endInclusive = true, bool externalOnly = false)
        {
            CFDNode current = this, next;
            List<CFDNode> returnNodes = new List<CFDNode>();
            if (startInclusive && (!externalOnly || this.IsExternal))
                returnNodes.Add(this);

            while (current != toNode && current.Position != toNode.Position)
            {
                next = current.Stencil.GetNode(direction, plus);

                if (next == null || next == current || next is GhostNode)
                    break;

                current = next;
                if (!endInclusive && (current == toNode || current.Position == toNode.Position))
                    break;

                if (!externalOnly || current.IsExternal)
                    returnNodes.Add(current);
            }

            return returnNodes;
        }

        /// <summary>
        /// Removes this <see cref="CFDNode"/> from the <see cref="CFDOctree"/> and makes neighboring
        ///     <see cref="CFDNode"/>s mirror boundary nodes in place of this <see cref="CFDNode"/>
        /// </summary>
        internal virtual void Remove()
        {
            // ToRemove is set first so the node is marked even though its links are torn down
            // afterwards.
            ToRemove = true;

            // 1) Clear Stencil -------------------------
            Stencil?.Uninitialize(true);
            // Edges are cleared on both ends through the reciprocating setters, so neighbours keep
            // no edge pointing at this node.
            SetEdgesToNull();
            Stencil = null;
            WallNormal = null;
            Sibling = null;
            //-------------------------------------------

            if (NodeStack != null)
                foreach (var node in NodeStack)
                    node.Remove();
        }

        /// <summary>
        /// Removes every stacked node and drops the list, so the next CreateNodeOnNodeStack starts
        /// a new one.
        /// </summary>
        internal void ResetNodeStack()
        {
            if (NodeStack != null)
            {
                foreach (var node in NodeStack)
                    node.Remove();
                NodeStack = null;
            }
        }

        /// <summary>
        /// Uses the base Flag as a visited marker: each neighbour is flagged when added, so calls
        /// over many nodes add a shared neighbour once. Flags must be cleared beforehand.
        /// </summary>
        internal void AddUnflaggedStencilNodesTo(List<CFDNode> attachedNodeList)
        {
            CFDNode node;
            for (int i = 0; i < 6; i++)
            {
                node = Stencil.GetNode(i);
                if (node == null || node.Flag) continue;

                node.Flag = true;
                attachedNodeList.Add(node);
            }
        }

        /// <summary>
        /// Builds the stencil from the immediate edges on each axis. A missing edge makes the node
        /// its own neighbour, which is why the stencil walks stop on next == current.
        /// </summary>
        internal void CreateBasicPlusMinusStencil()
        {
            CFDNode minusNode, plusNode;
            CFDEdge edge;
            for (int direction = 0; direction < 3; direction++)
            {
                edge = GetMinusEdge(direction);
                minusNode = edge == null ? this : edge.StartNode;

                edge = GetPlusEdge(direction);
                plusNode = edge == null ? this : edge.EndNode;

                Stencil.SetMinusNode(direction, minusNode);
                Stencil.SetPlusNode(direction, plusNode);
            }
        }

        #region Traversal Routines

        /// <summary>
        /// Indices 0 and 1 are matched explicitly; any other value falls through to the third row
        /// or column. Example: (2, 0) and (0, 2) both return wu.
        /// </summary>
        internal float GetReynoldsStress(int i, int j)
        {
            if (i == 0)
            {
                if (j == 0)
                    return uu.Value;

                if (j == 1)
                    return uv.Value;

                return wu.Value;
            }

            if (i == 1)
            {
                if (j == 0)
                    return uv.Value;

                if (j == 1)
                    return vv.Value;

                return vw.Value;
            }

            if (j == 0)
                return wu.Value;

            if (j == 1)
                return vw.Value;

            return ww.Value;
        }

        internal List<CFDNode> MakeInternalBoundary(Vector3F normal)
        {
            // Adds the InternalBoundary bit without clearing the boundary bits already set.
            Type |= NodeType.InternalBoundary;

            IsBoundaryNode = true;

            if (normal != null)
                WallNormal = new Vector3F(normal);

            return MakeStackedConnections();
        }

        /// <summary>
        /// All nodes are flagged before any connections are made. MakeStackedConnections only moves
        /// neighbours whose Type is exactly Internal, so nodes in this list are not treated as
        /// movable neighbours of each other.
        /// </summary>
        internal static List<CFDNode> MakeInternalBoundary(List<CFDNode> nodes)
        {
            foreach (var node in nodes)
            {
                node.Type = node.Type | NodeType.InternalBoundary;
                node.IsBoundaryNode = true;
            }

            List<CFDNode> newNodes = new List<CFDNode>();
            foreach (var node in nodes)
                newNodes.AddRange(node.MakeStackedConnections());

            return newNodes;
        }

        /// <summary>
        /// Keeps the first external, plain-Internal neighbour in this node's stencil. Each later
        /// one is removed from the stencil and attached, in the same slot, to a new stacked
        /// boundary node. Example: such neighbours in slots 1 and 4 leave slot 1 here and move slot
        /// 4 to a stacked node.
        /// </summary>
        internal List<CFDNode> MakeStackedConnections()
        {
            CFDNode pNode, childNode;
            List<CFDNode> createdNodes = new List<CFDNode>();

            int externalCount = 0;
            // Only checked when the stack already held nodes on entry; if a stacked node already
            // uses the slot, the neighbour is dropped from this stencil without being re-attached.
            bool addNode = NodeStack != null && NodeStack.Count > 0;
            for (int i = 0; i < 6; i++)
            {
                pNode = Stencil.GetNode(i);
                if (pNode != null && pNode.IsExternal && pNode.Type == NodeType.Internal)
                {
                    if (externalCount > 0)
                    {
                        bool canAddNode = true;
                        if (addNode)
                        {
                            if (NodeStack.Any(ns => ns.Stencil.GetNode(i) != null))
                                canAddNode = false;
                        }

                        Stencil.SetNode(i, null);

                        if (canAddNode)
                        {
                            childNode = CreateNodeOnNodeStack();
                            childNode.Type = childNode.Type | NodeType.InternalBoundary;
                            childNode.IsBoundaryNode = true;

                            createdNodes.Add(childNode);

                            childNode.Stencil.SetNode(i, pNode);
                        }
                    }
                    externalCount++;
                }
            }

            return createdNodes;
        }

        /// <summary>
        /// Clears only the bit for the given octree face and keeps all other bits; unlisted values
        /// leave Type unchanged.
        /// </summary>
        internal void UnsetType(OctreeBoundary boundary)
        {
            switch (boundary)
            {
                case OctreeBoundary.MinusI:
                    Type = Type & (~NodeType.MinusIBoundary);
                    break;

                case OctreeBoundary.PlusI:
                    Type = Type & (~NodeType.PlusIBoundary);
                    break;

                case OctreeBoundary.MinusJ:
                    Type = Type & (~NodeType.MinusJBoundary);
                    break;

                case OctreeBoundary.PlusJ:
                    Type = Type & (~NodeType.PlusJBoundary);
                    break;

                case OctreeBoundary.MinusK:
                    Type = Type & (~NodeType.MinusKBoundary);
                    break;

                case OctreeBoundary.PlusK:
                    Type = Type & (~NodeType.PlusKBoundary);
                    break;
            }
        }

        /// <summary>
        /// The edge is read once, then cleared on the neighbour's minus side and on this node's
        /// plus side, so both ends agree.
        /// </summary>
        internal void SetPlusEdgeToNullAndReciprocate(int direction)
        {
            CFDEdge edge = GetPlusEdge(direction);
            if (edge != null)
            {
                edge.EndNode.SetMinusEdgeToNull(direction);
                SetPlusEdgeToNull(direction);
            }
        }

        internal void SetMinusEdgeToNullAndReciprocate(int direction)
        {
            CFDEdge edge = GetMinusEdge(direction);
            if (edge != null)
            {
                edge.StartNode.SetPlusEdgeToNull(direction);
                SetMinusEdgeToNull(direction);
            }
        }

        /// <summary>
        /// Returns true when three or more of the six edges are missing. Example: two missing gives
        /// false, three gives true.
        /// </summary>
        internal bool CheckStencil()
        {
            int count = 0;
            for (int i = 0; i < 6; i++)
                if (GetEdge(i) == null)
                    count++;

            if (count <= 2)
                return false;

            return true;
        }

        /// <summary>
        /// Clears both sides of every axis except skipDirection; the default -1 matches no axis, so
        /// all three are cleared.
        /// </summary>
        internal void SetEdgesToNull(int skipDirection = -1)
        {
            for (int i = 0; i < 3; i++)
                if (i != skipDirection)
                {
                    SetMinusEdgeToNullAndReciprocate(i);
                    SetPlusEdgeToNullAndReciprocate(i);
                }
        }

        /// <summary>
        /// Returns the larger GetFutureLevel of the two edges on the axis, the one that exists if
        /// only one does, or 0 if neither does.
        /// </summary>
        internal int GetFutureEdgeLevel(int direction)
        {
            CFDEdge plusEdge = GetEdge(true, direction);
            CFDEdge minusEdge = GetEdge(false, direction);

            if (minusEdge == null && plusEdge == null)
                return 0;
            else if (minusEdge == null && plusEdge != null)
                return plusEdge.GetFutureLevel();
            else if (minusEdge != null && plusEdge == null)
                return minusEdge.GetFutureLevel();
            else
            {
                var plusLevel = plusEdge.GetFutureLevel();
                var minusLevel = minusEdge.GetFutureLevel();
                return plusLevel > minusLevel ? plusLevel : minusLevel;
            }
        }

        internal float DistanceToInternalBoundary(int direction, bool plus, float limit)
        {
            bool confirmed = false;
            return DistanceToInternalBoundary(direction, plus, limit, out confirmed);
        }

        /// <summary>
        /// Sums node-to-node distances along the stencil. Outcomes: 0 at a boundary node; the
        /// running sum when a boundary is hit; limit with confirmed false when the chain ends or
        /// links to itself; otherwise the first sum at or above limit. Example: limit 1 with steps
        /// of 0.4 returns 1.2, confirmed true.
        /// </summary>
        internal float DistanceToInternalBoundary(int direction, bool plus, float limit, out bool confirmed)
        {
            if (IsInternalBoundary)
            {
                confirmed = true;
                return 0;
            }

            float squaredDistance = 0;
            CFDNode prevNode = this, nextNode = Stencil.GetNode(direction, plus);

            while (squaredDistance < limit)
            {
                squaredDistance += prevNode.DistanceTo(nextNode);

                if (nextNode.IsInternalBoundary)
                {
                    confirmed = true;
                    return squaredDistance;
                }

                prevNode = nextNode;
                nextNode = prevNode.Stencil.GetNode(direction, plus);

                if (nextNode == null || nextNode == prevNode)
                {
                    confirmed = false;
                    return limit;
                }
            }

            confirmed = true;
            return squaredDistance;
        }

        internal float SquaredDistanceTo(CFDNode node)
        {
            return Position.SquaredDistanceTo(node.Position);
        }

        internal float DistanceTo(CFDNode node)
        {
            return Position.DistanceTo(node.Position);
        }

        /// <summary>
        /// True only if every bit of nodeType is set, so a combined argument needs all of its
        /// flags.
        /// </summary>
        internal bool IsNodeType(NodeType nodeType)
        {
            return (this.Type & nodeType) == nodeType;
        }

        /// <summary>
        /// Resets WillSplit on every attached edge before a smoothing pass decides which edges to
        /// split.
        /// </summary>
        internal void PrepareForSmoothingAssessment()
        {
            CFDEdge edge;
            for (int i = 0; i < 6; i++)
            {
                edge = GetEdge(i);
                if (edge != null)
                    edge.WillSplit = false;
            }
        }

        internal void SetAllEdgeFlags(bool flag)
        {
            CFDEdge edge;
            for (int i = 0; i < 6; i++)
            {
                edge = GetEdge(i);
                if (edge != null)
                    edge.Flag = flag;
            }
        }

        /// <summary>
        /// True if any stencil neighbour is an internal boundary node and the stencil length in
        /// that slot is below tolerance.
        /// </summary>
        internal bool IsCloseToInternalBoundary(float tolerance)
        {
            CFDNode pNode;
            for (int i = 0; i < 6; i++)
            {
                pNode = Stencil.GetNode(i);
                if (pNode != null && pNode.IsInternalBoundary && Stencil.GetLength(i) < tolerance)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does some temporary checks for node equivalence
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        internal static bool NodeComparer(CFDNode node0, CFDNode node1)
        {
            if (!Point3F.Equals(node0.Position, node1.Position))
                throw new Exception("Position is unequal.");

            if (!CFDStencil.StencilComparer(node0.Stencil, node1.Stencil))
                throw new Exception("Stencil is unequal.");

            Func<CFDNode, float> func;
            foreach (Scalar scalar in CFDSimulation.ScalarNames.Keys.ToList())
            {
                func = CFDSimulation.GetScalarValue[scalar];
                if (func(node0) != func(node1))
                    throw new Exception("Scalar values are unequal.");
            }

            if (node0.Type != node1.Type)
                throw new Exception("Node types are unequal.");

            return true;
        }

        #endregion Traversal Routines

        #region Visualization Methods

        /// <summary>
        /// These overloads take the domain angle from the simulation, or use 0 when none is given,
        /// and convert the colour before building the point cloud.
        /// </summary>
        internal static void ShowNodes(List<CFDNode> nodes, Color color, CFDSimulationWrapper simulation = null)
        {
            ShowNodes(nodes, color, simulation == null ? 0 : simulation.DomainAngleFromX);
        }

        internal static void ShowNodes(List<CFDNode> nodes, global::System.Drawing.Color color, CFDSimulationWrapper simulation = null)
        {
            ShowNodes(nodes, color, simulation == null ? 0 : simulation.DomainAngleFromX);
        }

        internal static void ShowNodes(List<CFDNode> nodes, Color color, double angleFromX)
        {
            ShowNodes(nodes, Utilities.ColorConversion(color), angleFromX);
        }

        internal static void ShowNodes(List<CFDNode> nodes, global::System.Drawing.Color color, double angleFromX)
        {
            // The cloud is transformed to the global system by the domain angle before it is added
            // to the viewport's debug layer.
            PointCloud cloud = GetPointCloud(nodes, color);
            CFDOctree.TransformEntitiesToGlobalSystem(new List<PointCloud>() { cloud }, angleFromX);
            AppViewModel.Viewport.AddRemoveEntities(cloud, AppViewModel.Viewport.DebugLayer);
        }

        #endregion Visualization Methods

        #region Get/Set Methods

        /// <summary>
        /// Starts from a new Point3F built from the first node, so nodes[0] must exist. Example:
        /// (0,0,0) and (2,4,6) average to (1,2,3).
        /// </summary>
        internal static Point3F GetAveragePosition(CFDNode[] nodes)
        {
            Point3F point = new Point3F(nodes[0].Position);
            if (nodes.Length > 1)
            {
                for (int i = 1; i < nodes.Length; i++)
                {
                    point.X += nodes[i].Position.X;
                    point.Y += nodes[i].Position.Y;
                    point.Z += nodes[i].Position.Z;
                }

                point.X /= nodes.Length;
                point.Y /= nodes.Length;
                point.Z /= nodes.Length;
            }
            return point;
        }

        internal void Show(global::System.Drawing.Color color, double domainAngleFromX, float lineWeight = 5)
        {
            // The base entity is rotated about Z by the domain angle, converted from degrees, only
            // when the angle is nonzero, then added to the preview layer.
            Entity entity = base.GetEntity(color, lineWeight);
            if (entity != null)
            {
                double angle = Utilities.deg2rad(domainAngleFromX);
                if (angle != 0)
                    entity.Rotate(angle, Vector3D.AxisZ);
                AppViewModel.Viewport.AddRemoveEntities(entity, AppViewModel.Viewport.PreviewLayer);
            }
        }

        /// <summary>
        /// The Show overloads take the angle from the octree or simulation settings and convert
        /// media colours before calling the main Show.
        /// </summary>
        internal void Show(System.Drawing.Color color, CFDOctree octree, float lineWeight = 5)
        {
            Show(color, octree.Settings.AngleFromX, lineWeight);
        }

        internal void Show(System.Drawing.Color color, CFDSimulation simulation, float lineWeight = 5)
        {
            Show(color, simulation.Octree.Settings.AngleFromX, lineWeight);
        }

        internal void Show(Color color, double domainAngleFromX, float lineWeight = 5)
        {
            Show(Utilities.ColorConversion(color), domainAngleFromX, lineWeight);
        }

        internal void Show(Color color, CFDOctree octree, float lineWeight = 5)
        {
            Show(color, octree.Settings.AngleFromX, lineWeight);
        }

        internal void Show(Color color, CFDSimulation simulation, float lineWeight = 5)
        {
            Show(color, simulation.Octree.Settings.AngleFromX, lineWeight);
        }

        /// <summary>
        /// Same rotation as Show, but the entity is returned to the caller instead of being added
        /// to the viewport.
        /// </summary>
        internal Entity GetEntity(global::System.Drawing.Color color, double domainAngleFromX)
        {
            Entity entity = base.GetEntity(color, 5);
            if (entity != null)
            {
                double angle = Utilities.deg2rad(domainAngleFromX);
                if (angle != 0)
                    entity.Rotate(angle, Vector3D.AxisZ);
            }
            return entity;
        }

        internal bool IsCloseTo(CFDNode other, float eps = 0.001f)
        {
            return this.Position.IsCloseTo(other.Position, eps);
        }

        /// <summary>
        /// Steps n edges along the minus side and expects an edge at every step. n = 0 goes through
        /// the loop branch and returns this node.
        /// </summary>
        internal CFDNode MinusShift(int direction, int n = 1)
        {
            if (n == 1)
                return MinusEdge(direction).StartNode;
            else
            {
                CFDNode returnNode = this;
                for (int i = 0; i < n; i++)
                {
                    returnNode = returnNode.MinusEdge(direction).StartNode;
                }
                return returnNode;
            }
        }

        /// <summary>
        /// Plus-side counterpart of MinusShift, with the same requirement that each edge exists.
        /// </summary>
        internal CFDNode PlusShift(int direction, int n = 1)
        {
            if (n == 1)
                return PlusEdge(direction).EndNode;
            else
            {
                CFDNode returnNode = this;
                for (int i = 0; i < n; i++)
                {
                    returnNode = returnNode.PlusEdge(direction).EndNode;
                }
                return returnNode;
            }
        }

        internal float X => this.Position.X;
        internal float Y => this.Position.Y;
        internal float Z => this.Position.Z;

        public override string ToString()
        {
            return base.ToString();
        }

        internal double doubleN;

        internal float Ka;
        internal float KSoot;
        internal float I;
        internal float Yfold, Yoxold;
        internal float Debug;
        internal bool wasSolverNode;

        internal System.Nullable<bool> ConfirmedNeck { get; set; }

        internal Vector3F WallNormal;

        #endregion Get/Set Methods

        internal bool isSolverNode;
        internal bool isOctreeBoundary;
        internal bool wasOctreeBoundary;

        /// <summary>
        /// Gets or sets the node stack of this <see cref="CFDNode"/>
        /// </summary>
        internal List<CFDNode> NodeStack;

        /// <summary>
        /// Traverse switches to this node when an internal-boundary node belongs to the other side;
        /// Remove clears it.
        /// </summary>
        internal CFDNode Sibling { get; set; }

        #endregion Node/Octree methods
    }
}
