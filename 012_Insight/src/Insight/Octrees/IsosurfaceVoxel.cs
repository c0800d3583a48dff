/*
 * A voxel of the isosurface octree that can be halved along one axis at a time. Because of this,
 * its x, y and z edges can sit at different refinement levels, which EdgeLevel tracks. A split
 * either creates a two-child pair inside the voxel or, when the voxel already lies below its level
 * along that axis, shrinks it in place and gives the upper half to the parent as a sibling, moving
 * any children across. PrepareForSplit and LinkNodes cut and reconnect the shared node/edge graph
 * so that neighbours see the new mid nodes. Traverse walks that graph at a given edge level to
 * reach corners and mid nodes. Each voxel also points to its matching CFD voxel, used for node
 * sampling and for replaying recorded splits.
 */
using System;
using System.Linq;

namespace Insight.Octrees
{
    internal class IsosurfaceVoxel : NodeVoxel<IsosurfaceNode, IsosurfaceEdge, IsosurfaceFace, IsosurfaceVoxel, object, IsosurfaceOctree>
    {
        private bool canSplitIntoSibling;
        internal IsosurfaceOctree IsosurfaceOctreeRoot => Root;
        /// <summary>
        /// The CFD voxel at the same tree position. DivideCondition and SetNodeValuesRecursive both
        /// read it, so it must be set before either runs.
        /// </summary>
        internal CFDVoxel AssociatedVoxel { get; set; }
        /// <summary>
        /// Order in which pending axes are split. SortDivideOrder recomputes it, and it is copied
        /// into children and siblings during a split.
        /// </summary>
        private int[] divideOrder = new int[] { 0, 1, 2 };
        /// <summary>
        /// Per-axis split requests. DivideVoxels sets them, and they are cleared as each split is
        /// carried out or by ResetAdaption.
        /// </summary>
        internal bool[] DirectionsToAdapt = new bool[3];
        /// <summary>
        /// Per-axis refinement level of this voxel's own edges. Level 0 children start at 1, and
        /// each split along an axis raises that axis by one. Split compares it with Level.NumLevel
        /// to choose between a sibling split and a child split.
        /// </summary>
        internal int[] EdgeLevel = new int[3];

        public IsosurfaceVoxel() { }

        /// <summary>
        /// Returns at once, because isosurface voxels hold no contained objects.
        /// </summary>
        internal override void PopulateContainedObjects()
        {
            return;
        }

        internal override bool DivideCondition()
        {
            // A voxel divides only while its CFD counterpart has children and it is still below
            // MaxLevel.
            return AssociatedVoxel.Children != null && Level.NumLevel < Root.Settings.MaxLevel;
        }

        internal override void ConstructVoxel(IsosurfaceVoxel parent, Level<IsosurfaceVoxel, IsosurfaceFace, object, IsosurfaceOctree> level, int n)
        {
            base.ConstructVoxel(parent, level, n);
            // For level 0 children, the z positions of corners 0 and 7 are taken from the CFD
            // zLevels. With XYGrading, the x and y positions are also taken from the CFD grid
            // lines. For example, with ni=4 and nj=3 (so ninj=12), n=17 gives iK=1, iI=1 and
            // iJ=(17/4)%3=1.
            if (parent.Level.NumLevel == 0)
            {
                int iK = n / parent.Level.ninj;            
                if (IsosurfaceOctreeRoot.DataOctree.zLevels != null)
                {
                    Nodes[0].Position.Z = IsosurfaceOctreeRoot.DataOctree.zLevels[iK];
                    Nodes[7].Position.Z = IsosurfaceOctreeRoot.DataOctree.zLevels[iK + 1];
                }

                if (IsosurfaceOctreeRoot.DataOctree.Settings.XYGrading)
                {
                    int iI = n % parent.Level.ni;
                    Nodes[0].Position.X = IsosurfaceOctreeRoot.DataOctree.xPositions[iI];
                    Nodes[7].Position.X = IsosurfaceOctreeRoot.DataOctree.xPositions[iI + 1];

                    int iJ = n / parent.Level.ni % parent.Level.nj;
                    Nodes[0].Position.Y = IsosurfaceOctreeRoot.DataOctree.yPositions[iJ];
                    Nodes[7].Position.Y = IsosurfaceOctreeRoot.DataOctree.yPositions[iJ + 1];
                }
            }
        }

        internal void AssociateVoxelRecursive(CFDVoxel voxel)
        {
            // Pairs children with CFD children by array index. This assumes the CFD voxel has a
            // child in every slot that this voxel fills.
            this.AssociatedVoxel = voxel;
            if (Children != null)
            {
                for (int n = 0; n < Children.Length; n++)
                {
                    if (Children[n] != null)
                    {
                        Children[n].AssociateVoxelRecursive(voxel.Children[n]);
                    }
                }
            }
        }

        internal void SetNodeValuesRecursive(Func<CFDNode, float> valueFunc)
        {
            // Flag marks nodes that already have a value. A corner shared by several voxels takes
            // its value from the CFD node at the same corner index of the first voxel that visits
            // it.
            for (int index = 0; index < 8; index++)
            {
                if (!Nodes[index].Flag)
                {
                    Nodes[index].Value = valueFunc(AssociatedVoxel.Nodes[index]);
                    Nodes[index].Flag = true;
                }
            }
            if (Children != null)
            {
                for (int n = 0; n < Children.Length; n++)
                {
                    if (Children[n] != null)
                    {
                        Children[n].SetNodeValuesRecursive(valueFunc);
                    }
                }
            }
        }

        internal bool HasSplitEdges(int d)
        {
            for (int i = 0; i < 4; i++)
            {
                if (EdgeIsSplit(d, i))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool EdgeIsSplit(int d, int e)
        {
            // True when the edge leaving the corner along d has a level different from this
            // voxel's EdgeLevel. That means a neighbour's split has placed a mid node on it.
            return Nodes[minusNodes[d, e]].GetPlusEdge(d).Level != EdgeLevel[d];
        }

        internal IsosurfaceEdge GetEdge(int d, int e)
        {
            return Nodes[minusNodes[d, e]].GetPlusEdge(d);
        }

        internal bool AnyDirectionsToAdaptTrue()
        {
            return DirectionsToAdapt[0] || DirectionsToAdapt[1] || DirectionsToAdapt[2];
        }

        internal override void Divide(Level<IsosurfaceVoxel, IsosurfaceFace, object, IsosurfaceOctree> childrenLevel)
        {
            // Level 0 uses the base eight-way division. Each child is numbered by its slot and
            // starts with EdgeLevel 1 on every axis. Deeper levels go through Split, which acts on
            // DirectionsToAdapt.
            if (Level.NumLevel == 0)
            {
                base.Divide(childrenLevel);
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i].N = i;
                    Children[i].EdgeLevel[0] = 1;
                    Children[i].EdgeLevel[1] = 1;
                    Children[i].EdgeLevel[2] = 1;
                }
            }
            else
                Split(childrenLevel.NumLevel);

        }

        internal void SortDivideOrder()
        {
            // Orders the axes by ascending EdgeLevel, with ties going to the lower axis because
            // IndexOf returns the first match. For example, EdgeLevel {2,1,2} gives divideOrder
            // {1,0,2}.
            int[] values = new int[3] { EdgeLevel[0], EdgeLevel[1], EdgeLevel[2] };
            for (int i = 0; i < 3; i++)
            {
                // Find minimum for next value of divide order
                divideOrder[i] = Array.IndexOf(values, values.Min());
                // Set minimum value to very large number so that it is not selected in the future
                values[divideOrder[i]] = int.MaxValue;
            }
        }

        internal void Split(int splitLevel)
        {
            // The coarsest axes are split first. Each flag is cleared once its axis has been
            // split.
            SortDivideOrder();
            //Loop in ascending order of divideOrder to determine the correct order in which to split
            for (int i = 0; i < 3; i++)
            {
                if (DirectionsToAdapt[divideOrder[i]])
                {
                    Split(divideOrder[i], splitLevel);
                    DirectionsToAdapt[divideOrder[i]] = false;
                }
            }
        }

        internal void Split(int direction, int splitLevel)
        {
            // Does nothing once this axis has reached splitLevel, so a repeated request for the
            // same axis and level has no effect.
            if (EdgeLevel[direction] >= splitLevel)
            {
                return;
            }
            // Existing children are split first. Each child inherits the split order, and loses a
            // request on any axis where its edges are no longer finer than this voxel's.
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        child.canSplitIntoSibling = true;
                    }
                }
                foreach (var child in Children)
                {
                    if (child != null && child.canSplitIntoSibling)
                    {
                        child.divideOrder[0] = divideOrder[0];
                        child.divideOrder[1] = divideOrder[1];
                        child.divideOrder[2] = divideOrder[2];
                        for (int dir = 0; dir < 3; dir++)
                        {
                            if (child.EdgeLevel[dir] == EdgeLevel[dir])
                            {
                                child.DirectionsToAdapt[dir] = false;
                            }
                        }
                        child.Split(direction, splitLevel);
                    }
                }
            }

            // Split into a sibling when the edge level in this direction is below the voxel's level
            if (Level.NumLevel - EdgeLevel[direction] > 0)
            {
                var sibling = SplitIntoSiblings(direction);
                // The sibling takes the parent slot N + 2^direction; for example, N=0 split along
                // y gives slot 2.
                Parent.Children[GetSiblingNumber(direction)] = sibling;
                if (Children != null)
                    TransferChildrenToSibling(direction, sibling);

                // The sibling inherits the remaining requests and the order, but not the axis just
                // split.
                TransmitSplitToSibling(sibling, direction);
            }
            else
            {
                // Split this voxel into children
                if (Children == null)
                    SplitIntoChildren(direction, splitLevel);
            }
        }

        private void TransmitSplitToSibling(IsosurfaceVoxel sibling, int direction)
        {
            for (int dir = 0; dir < 3; dir++)
            {
                sibling.DirectionsToAdapt[dir] = DirectionsToAdapt[dir];
            }
            sibling.divideOrder[0] = divideOrder[0];
            sibling.divideOrder[1] = divideOrder[1];
            sibling.divideOrder[2] = divideOrder[2];
            sibling.DirectionsToAdapt[direction] = false;
        }

        private void SplitIntoChildren(int direction, int childLevel, bool updateSplitProcess = true)
        {
            // After the edges are cut, only two of the eight child slots are filled: slot 0 from
            // corner 0, and the slot at 2^direction. For example, along z the second child is slot
            // 4 and starts at Children[0].Nodes[4], which is the mid node of the z edge.
            PrepareForSplit(direction);

            Children = new IsosurfaceVoxel[8];
            int[] childEdgeLevels = new int[] { EdgeLevel[0], EdgeLevel[1], EdgeLevel[2] };
            // Children are one level finer than this voxel on the split axis only.
            childEdgeLevels[direction]++;

            Children[0] = CreateVoxel(Nodes[0], childLevel, childEdgeLevels, 0);
            int siblingNumber = GetSiblingNumber(direction, 0);
            Children[siblingNumber] = CreateVoxel(Children[0].Nodes[siblingNumber], childLevel, childEdgeLevels, siblingNumber);
            Children[0].Parent = this;
            Children[siblingNumber].Parent = this;
        }
        private IsosurfaceVoxel SplitIntoSiblings(int direction, bool updateSplitProcess = true)
        {
            // MakeWayForSibling moves the upper corners to the mid nodes before EdgeLevel is
            // raised, because it traverses at EdgeLevel + 1. Doing these in the other order would
            // make it find the wrong nodes.
            PrepareForSplit(direction);
            MakeWayForSibling(direction);

            EdgeLevel[direction]++;
            int siblingNumber = GetSiblingNumber(direction);
            // After shrinking, Nodes[2^direction] is a mid node, so the sibling starts there. For
            // example, along x it is the new Nodes[1].
            var sibling = CreateVoxel(Nodes[Common.Utilities.IntegerPower(2, direction)], Level.NumLevel, EdgeLevel, siblingNumber);
            sibling.Parent = Parent;
            DirectionsToAdapt[direction] = false;
            return sibling;
        }

        internal void TransferChildrenToSibling(int direction, IsosurfaceVoxel sibling)
        {
            // Visits the four child slots on the lower side of the axis. The child in the matching
            // upper slot (index + 2^direction) moves to the sibling at the lower index, is
            // renumbered and reparented. Along x, slots 1, 3, 5 and 7 move to 0, 2, 4 and 6.
            int numX = direction == 0 ? 1 : 2;
            int numY = direction == 1 ? 1 : 2;
            int numZ = direction == 2 ? 1 : 2;
            int childPlusNumber, siblingNumber;

            for (int k = 0; k < numZ; k++)
            {
                for (int j = 0; j < numY; j++)
                {
                    for (int i = 0; i < numX; i++)
                    {
                        childPlusNumber = i + 2 * j + 4 * k; // Current number in the child array
                        siblingNumber = childPlusNumber + Common.Utilities.IntegerPower(2, direction); // Number in the array
                        if (Children[siblingNumber] != null)
                        {
                            if (sibling.Children == null)
                            {
                                sibling.Children = new IsosurfaceVoxel[8];
                            }
                            sibling.Children[childPlusNumber] = Children[siblingNumber];
                            sibling.isDivided = true;

                            sibling.Children[childPlusNumber].N = childPlusNumber;
                            sibling.Children[childPlusNumber].Parent = sibling;

                            Children[siblingNumber] = null;
                        }
                    }
                }
            }
        }

        private int GetSiblingNumber(int direction)
        {
            return GetSiblingNumber(direction, N);
        }
        private int GetSiblingNumber(int direction, int n)
        {
            // Sets the axis bit of a child index by adding 1, 2 or 4. Any direction other than 0
            // or 1 is treated as z.
            if (direction == 0)
            {
                return n + 1;
            }
            else if (direction == 1)
            {
                return n + 2;
            }
            else
            {
                return n + 4;
            }
        }

        internal void MakeWayForSibling(int direction)
        {
            // Traverse all nodes of level EdgeLevel (relative to the voxel's main level)
            // Set the value of the nodeplus to the node on the end of the traversed edge
            IsosurfaceNode nodeMinus;
            // A step one level finer than the voxel's edges lands on each edge's mid node. The
            // plus corners therefore move to the middle, which halves the voxel along the axis.
            for (int j = 0; j < 4; j++)
            {
                nodeMinus = Nodes[minusNodes[direction, j]];
                Nodes[plusNodes[direction, j]] = nodeMinus.Traverse(EdgeLevel[direction] + 1, direction, true);
            }
        }

        internal void PrepareForSplit(int direction)
        {
            IsosurfaceNode nodeMinus, nodePlus;
            IsosurfaceEdge edge;

            int level;

            // First, each of the four edges along the axis that still runs corner to corner is
            // split to create its mid node.
            for (int i = 0; i < 4; i++)
            {
                nodeMinus = Nodes[minusNodes[direction, i]];
                nodePlus = Nodes[plusNodes[direction, i]];
                edge = nodeMinus.GetEdge(true, direction);
                if (edge.EndNode == nodePlus)
                {
                    edge.Split();
                }
            }

            int axis1;
            // Next, the four pairs of mid nodes on the cutting plane are joined. A coarser edge
            // leaving either node is split at the opposite node, and then the pair is linked.
            // Pairs 0 and 2 use the first entry of otherAxes and pairs 1 and 3 use the second.
            for (int i = 0; i < 4; i++)
            {
                nodeMinus = GetEdgeMidNode(direction, minusEdgeIndex[i]);
                nodePlus = GetEdgeMidNode(direction, plusEdgeIndex[i]);
                if (i == 0 || i == 2)
                {
                    level = 0;
                }
                else
                {
                    level = 1;
                }

                axis1 = otherAxes[direction, level];

                edge = nodeMinus.GetEdge(true, axis1);
                if (edge != null && edge.Level < EdgeLevel[axis1])
                {
                    edge.Split(nodePlus);
                }

                edge = nodePlus.GetEdge(false, axis1);
                if (edge != null && edge.Level < EdgeLevel[axis1])
                {
                    edge.Split(nodeMinus);
                }

                LinkNodes(nodeMinus, nodePlus, axis1);
            }
        }

        /// <summary>
        /// Paired tables naming which edge mid nodes are joined across the cutting plane in
        /// PrepareForSplit.
        /// </summary>
        private static int[] plusEdgeIndex = new int[] { 1, 3, 3, 2 };
        private static int[] minusEdgeIndex = new int[] { 0, 1, 2, 0 };
        private static int[] axisIndex = new int[] { 0, 1, 0, 1 };

        /// <summary>
        /// Creates a new voxel based off a node.
        /// </summary>
        /// <param name="node0"></param>
        /// <param name="level"></param>
        /// <param name="edgeLevels"></param>
        /// <param name="childNumber"></param>
        /// <returns></returns>
        private IsosurfaceVoxel CreateVoxel(IsosurfaceNode node0, int level, int[] edgeLevels, int childNumber)
        {
            // Edge levels are copied, so a caller's array (such as this voxel's own EdgeLevel) is
            // not shared with the new voxel.
            IsosurfaceVoxel voxel = new IsosurfaceVoxel() { EdgeLevel = new int[] { edgeLevels[0], edgeLevels[1], edgeLevels[2] } };
            voxel.Nodes[0] = node0;
            // Corners are found by walking the node graph at each axis' edge level. Corners 3, 5,
            // 6 and 7 depend on corners reached before them, so the order of these steps matters.
            voxel.Nodes[1] = node0.Traverse(edgeLevels[0], 0, true);
            voxel.Nodes[2] = node0.Traverse(edgeLevels[1], 1, true);
            voxel.Nodes[4] = node0.Traverse(edgeLevels[2], 2, true);

            voxel.Nodes[3] = voxel.Nodes[2].Traverse(edgeLevels[0], 0, true);
            voxel.Nodes[5] = voxel.Nodes[4].Traverse(edgeLevels[0], 0, true);
            voxel.Nodes[6] = voxel.Nodes[4].Traverse(edgeLevels[1], 1, true);

            voxel.Nodes[7] = voxel.Nodes[6].Traverse(edgeLevels[0], 0, true);

            voxel.Root = Root;
            voxel.Level = Root.Levels[level];
            voxel.N = childNumber;
            voxel.CreateEdges();
            return voxel;
        }

        internal void CreateEdges(bool ifNullOnly = false)
        {
            // Links the four edges along each axis. With ifNullOnly, an edge is linked only when
            // one end is missing its edge in that direction.
            for (int d = 0; d < 3; d++)
            {
                for (int i = 0; i < 4; i++)
                {
                    IsosurfaceNode startNode = Nodes[minusNodes[d, i]];
                    IsosurfaceNode endNode = Nodes[plusNodes[d, i]];
                    // Only create the edge if specified, or if both new nodes do not have edges which exist in the proper direction
                    if (!ifNullOnly || (startNode.PlusEdge(d) == null || endNode.MinusEdge(d) == null))
                    {
                        LinkNodes(startNode, endNode, d);
                    }
                }
            }
        }

        internal void LinkNodes(IsosurfaceNode startNode, IsosurfaceNode endNode, int direction)
        {
            LinkNodes(startNode, endNode, direction, EdgeLevel[direction]);
        }

        internal void LinkNodes(IsosurfaceNode startNode, IsosurfaceNode endNode, int direction, int edgeLevel)
        {
            IsosurfaceEdge startPlus = startNode.GetEdge(true, direction);
            IsosurfaceEdge endMinus = endNode.GetEdge(false, direction);

            // Edges coarser than this voxel's level on the axis are treated as absent. If both
            // ends already have valid edges, nothing is built.
            if (startPlus != null && startPlus.Level < EdgeLevel[direction]) { startPlus = null; }
            if (endMinus != null && endMinus.Level < EdgeLevel[direction]) { endMinus = null; }

            if (startPlus == null || endMinus == null)
            {
                if (startPlus == null && endMinus == null)
                {
                    // Simply construct a full sized edge
                    IsosurfaceEdge.ConstructEdge(startNode, endNode, direction, edgeLevel);
                }
                else if (startPlus == null)
                {
                    // The end side already has a finer edge, so a half-length edge is built from
                    // startNode to that edge's start node. That node is found by traversal when
                    // the edge is not exactly one level finer.
                    var newNode = endMinus.Level == edgeLevel + 1 ? endMinus.StartNode : endNode.Traverse(edgeLevel + 1, direction, false);
                    IsosurfaceEdge.ConstructEdge(startNode, newNode, direction, edgeLevel + 1);
                }
                else
                {
                    // This branch mirrors the end-side case: the start side already has a finer
                    // edge, and the half edge runs from its end node to endNode.
                    var newNode = startPlus.Level == edgeLevel + 1 ? startPlus.EndNode : startNode.Traverse(edgeLevel + 1, direction, true);
                    IsosurfaceEdge.ConstructEdge(newNode, endNode, direction, edgeLevel + 1);
                }
            }
        }

        internal IsosurfaceNode GetEdgeMidNode(int direction, int edge)
        {
            // A step one level finer than the voxel's edge reaches the edge's mid node.
            return Nodes[minusNodes[direction, edge]].Traverse(EdgeLevel[direction] + 1, direction, true);
        }

        internal IsosurfaceNode GetFaceMidNode(int direction, bool plus)
        {
            // Maps to face number 2*direction + (plus ? 1 : 0); for example, direction 1 with plus
            // gives face 3, the Y+ face.
            return GetFaceMidNode(direction * 2 + (plus ? 1 : 0));
        }

        internal IsosurfaceNode GetFaceMidNode(int nface)
        {
            if (nface == 0) // X- face
            {
                return GetFaceMidNode(Nodes[0], Nodes[6], 1, 2);
            }
            else if (nface == 1) // X+ face
            {
                return GetFaceMidNode(Nodes[1], Nodes[7], 1, 2);
            }
            else if (nface == 2) // Y- face
            {
                return GetFaceMidNode(Nodes[0], Nodes[5], 0, 2);
            }
            else if (nface == 3) // Y+ face
            {
                return GetFaceMidNode(Nodes[2], Nodes[7], 0, 2);
            }
            else if (nface == 4) // Z- face
            {
                return GetFaceMidNode(Nodes[0], Nodes[3], 0, 1);
            }
            else // Z+ face
            {
                return GetFaceMidNode(Nodes[4], Nodes[7], 0, 1);
            }
        }

        internal IsosurfaceNode GetFaceMidNode(IsosurfaceNode n0, IsosurfaceNode n3, int d0, int d1)
        {
            // Tries four paths: two from the lower corner n0 in both axis orders, then two
            // backwards from the opposite corner n3. It returns the first path that completes, or
            // null. Several routes are needed because the finer edges may exist on only some sides
            // of the face.
            IsosurfaceNode node = n0.Traverse(EdgeLevel[d0] + 1, d0, true);
            if (node != null)
            {
                node = node.Traverse(EdgeLevel[d1] + 1, d1, true);
                if (node != null)
                {
                    return node;
                }
            }
            node = n0.Traverse(EdgeLevel[d1] + 1, d1, true);
            if (node != null)
            {
                node = node.Traverse(EdgeLevel[d0] + 1, d0, true);
                if (node != null)
                {
                    return node;
                }
            }
            node = n3.Traverse(EdgeLevel[d0] + 1, d0, false);
            if (node != null)
            {
                node = node.Traverse(EdgeLevel[d1] + 1, d1, false);
                if (node != null)
                {
                    return node;
                }
            }
            node = n3.Traverse(EdgeLevel[d1] + 1, d1, false);
            if (node != null)
            {
                node = node.Traverse(EdgeLevel[d0] + 1, d0, false);
                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }
        internal void DivideBySplitProcess(int[] splitProcess, int childLevel)
        {
            // Reads the array as pairs of (child, direction). While the voxel has no children, a
            // pair splits the voxel itself and the child value is ignored; afterwards it splits
            // the named child. For example, {0,2,0,0} splits this voxel along z and then splits
            // Children[0] along x.
            if (splitProcess == null) return;
            for (int i = 0; i < splitProcess.Length; i += 2)
            {
                int child, dir;
                child = splitProcess[i];
                dir = splitProcess[i + 1];
                if (Children == null) { Split(dir, childLevel); }
                else
                {
                    Children[child].Split(dir, childLevel);
                }
            }


        }

        internal override void AssignNodePositions(IsosurfaceNode[] nodeList)
        {
            var dataOctree = Root.DataOctree;
            // With BoundaryLayerGrading, level 0 nodes are placed on the CFD grid lines. The nodes
            // are numbered i + j(ni+1) + k(ni+1)(nj+1), so with ni=nj=2 the node at (1,1,1) is
            // 1+3+9=13.
            if (Level.NumLevel == 0 && dataOctree.Settings.BoundaryLayerGrading)
            {
                // Set position of nodes to those of the CFD Nodes, to maintain fixed boundaries
                float xPos, yPos, zPos;
                int nodeNum, nodeZ, nodeY;
                for (int k = 0; k < Level.nk + 1; k++)
                {
                    nodeZ = k * (Level.ni + 1) * (Level.nj + 1);
                    zPos = dataOctree.zLevels[k];
                    for (int j = 0; j < Level.nj + 1; j++)
                    {
                        nodeY = j * (Level.ni + 1);
                        // Without XYGrading, positions use a uniform step, and the last line is
                        // set to MaxPoint so it sits exactly on the bounding box.
                        yPos = dataOctree.Settings.XYGrading ? dataOctree.yPositions[j] :
                            j == Level.nj ? MaxPoint.Y : MinPoint.Y + j * Level.StandardStep.Y;
                        for (int i = 0; i < Level.ni + 1; i++)
                        {
                            nodeNum = i + nodeY + nodeZ;
                            // Only nodes without a position are filled, so positions that are
                            // already set are kept.
                            if (nodeList[nodeNum].Position == null)
                            {
                                xPos = dataOctree.Settings.XYGrading ? dataOctree.xPositions[i] :
                                    i == Level.ni ? MaxPoint.X : MinPoint.X + i * Level.StandardStep.X;
                                nodeList[nodeNum].Position = new Maths.Point3F(xPos, yPos, zPos);
                            }
                        }
                    }
                }
            }
            else
            {
                base.AssignNodePositions(nodeList);
            }
        }

        internal void ResetAdaption()
        {
            // Clears every split request once a refinement pass is finished.
            DirectionsToAdapt[0] = false;
            DirectionsToAdapt[1] = false;
            DirectionsToAdapt[2] = false;
        }
    }
}
