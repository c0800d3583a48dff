/*
 * Adaptive, anisotropic octree cell for a CFD mesh: each voxel keeps its own refinement count per
 * axis in EdgeLevel and is halved along one axis per Split(direction) call, either by creating a
 * sibling in the parent's child array or by creating two children. Division runs from
 * DivideCondition, which picks axes from contained triangle normals, into Split, which orders axes
 * with SortDivideOrder, rewires nodes and edges through PrepareForSplit and LinkNodes, shares out
 * triangles and logs each step in SplitProcess so DivideBySplitProcess can replay it. Later passes
 * build face hierarchies (RelateVoxelFaces, SetFaces), add ghost or internal-boundary nodes where
 * stencils lack a neighbour, order solver nodes so each follows its minus neighbours, and
 * interpolate node values at points. Corners and children share one bit numbering: x adds 1, y
 * adds 2, z adds 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Insight.CFD;
using Insight.Common;
using Insight.Maths;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Insight.ViewModels;
using System.Threading.Tasks;

namespace Insight.Octrees
{
    /// <summary>
    /// This is a working voxel!
    /// </summary>
    public class CFDVoxel : NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>
    {
        #region Divide related

        /// <summary>
        /// Scratch axis for CreateGhostNodes: set for each edge pair to the axis that joins the two
        /// paired edges and read only inside that loop.
        /// </summary>
        private int connectingEdgeDirection;
        /// <summary>
        /// Marks the children that existed when the recursive pass in Split(direction, ...) began;
        /// see the loop there.
        /// </summary>
        private bool canSplitIntoSibling;

        /// <summary>
        /// Defines the order that divisions should be performed:- These should always be in order of shortest to largest voxel length
        /// </summary>
        int[] divideOrder = { 0, 1, 2 };
        /// <summary>
        /// Directions (x = true; y = true; z = false) that need to be divided for this voxel.
        /// </summary>
        internal bool[] DirectionsToAdapt = new bool[3];
        /// <summary>
        /// Refinement count per axis. Splitting along an axis raises that entry by one
        /// (SplitIntoSiblings, SplitIntoChildren), and LinkNodes, every Traverse step size and
        /// LevelsMatch are read against it. Children made at level 0 start at 1 on all three axes.
        /// </summary>
        internal int[] EdgeLevel = new int[3];
        /// <summary>
        /// One flag per face, index 2*axis for the minus face and 2*axis + 1 for the plus face;
        /// CalculateFaceLoops fills it and CheckIsolatedStencils reads it.
        /// </summary>
        private bool[] faceLoops = new bool[6];
        /// <summary>
        /// Indexed [axis, edge], over the four edges parallel to an axis as numbered by minusNodes
        /// and plusNodes; DetermineEdgeConnection fills it and GetMaxRange can skip edges marked
        /// false.
        /// </summary>
        internal bool[,] edgesConnected = new bool[3, 4];

        /// <summary>
        /// Read together with minusEdgeIndex, this pairs edge indices (0,1), (1,3), (2,3) and
        /// (0,2), a cycle 0-1-3-2-0 over the four edges parallel to an axis; axisIndex gives which
        /// other axis joins each pair, the first for pairs 0 and 2 and the second for pairs 1 and
        /// 3.
        /// </summary>
        private static int[] plusEdgeIndex = { 1, 3, 3, 2 };
        private static int[] minusEdgeIndex = { 0, 1, 2, 0 };
        private static int[] axisIndex = { 0, 1, 0, 1 };
        /// <summary>
        /// Corner and child indices with the axis bit set, the same values as plusVoxels;
        /// MergeNodesAndStencils and ShiftNodes use them as the plus-face corners. For direction 0
        /// they are 1, 3, 5 and 7.
        /// </summary>
        private static int[,] mergeNodeNum = { { 1, 3, 5, 7 }, { 2, 3, 6, 7 }, { 4, 5, 6, 7 } };
        /// <summary>
        /// Child slots with the axis bit clear, the half touching the minus face; adding
        /// childIncrement for the same axis gives the matching plus-side slot, e.g. direction 1: 0,
        /// 1, 4, 5 become 2, 3, 6, 7.
        /// </summary>
        private static int[,] minusVoxels = { { 0, 2, 4, 6 }, { 0, 1, 4, 5 }, { 0, 1, 2, 3 } };
        private static int[,] plusVoxels = { { 1, 3, 5, 7 }, { 2, 3, 6, 7 }, { 4, 5, 6, 7 } };
        /// <summary>
        /// Index step for one move along x, y or z, equal to 2 raised to the axis number.
        /// </summary>
        private static int[] childIncrement = { 1, 2, 4 };

        /// <summary>
        /// Keep track of which voxels are expanded when they are later than their original position in the level.
        /// This way we can keep track of where this voxel has been, and hence rejoin it with it's original partner
        /// for movement of the volume.
        /// </summary>
        internal List<int> SplitProcess { get; set; }
        /// <summary>
        /// Used to indicate that a voxel doesn't have the appropriate neighbours on the inside of its faces.
        /// </summary>
        internal bool ToRemove { get; set; }

        /// <summary>
        /// True when any contained triangle comes from an InflowMesh; CheckContainedObjects then
        /// forces division on all three axes.
        /// </summary>
        internal bool ContainsInflow
        {
            get
            {
                if (ContainedObjects.Count > 0)
                {
                    return ContainedObjects.Any(t => t.Mesh is InflowMesh);
                }
                return false;
            }
        }

        internal bool[] FaceLoops
        {
            get { return this.faceLoops; }
            set { this.faceLoops = value; }
        }

        internal bool[,] EdgesConnected
        {
            get { return this.edgesConnected; }
            set { this.edgesConnected = value; }
        }

        #endregion

        /// <summary>
        /// This constructor creates a new instance of this <see cref="CFDVoxel"/> class.  
        /// In which all properties are null or false.  This is a blank voxel that contains basically
        /// an address in memory only.
        /// </summary>
        public CFDVoxel()
        {
        }

        #region Division

        /// <summary>
        /// Sorts the divide order.
        /// </summary>
        internal void SortDivideOrder()
        {
            // Works on a copy so each picked axis can be overwritten with int.MaxValue. Taking the
            // minimum three times lists the axes in ascending EdgeLevel, and ties go to the lower
            // axis because Array.IndexOf returns the first match. Example: EdgeLevel {3,1,2} gives
            // divideOrder {1,2,0}.
            int[] t1 = { EdgeLevel[0], EdgeLevel[1], EdgeLevel[2] };
            for (int i = 0; i < 3; i++)
            {
                divideOrder[i] = Array.IndexOf(t1, t1.Min());
                t1[divideOrder[i]] = int.MaxValue;
            }
        }

        #region Splitting

        internal void Split(int splitLevel)
        {
            // The least refined axes are split first; each flagged axis has its flag cleared once
            // its split has run.
            SortDivideOrder();

            for (int i = 0; i < 3; i++)
            {
                if (DirectionsToAdapt[divideOrder[i]])
                {
                    Split(divideOrder[i], splitLevel);
                    DirectionsToAdapt[divideOrder[i]] = false;
                }
            }
        }

        internal void Split(int direction, int splitLevel, bool updateSplitProcess = true)
        {
            // Stops once the axis already reaches the target level, which also ends the recursion
            // through children and siblings.
            if (EdgeLevel[direction] >= splitLevel)
            {
                return;
            }

            // With children present, the split is pushed down first: each child adopts this
            // voxel's divide order, drops pending axes where its level equals this voxel's, and
            // then splits along the same axis to the same level.
            if (Children != null)
            {
                //We advance the split one level using the Children as a guide, this keeps all voxels properly interconnected
                foreach (CFDVoxel child in Children)
                {
                    if (child != null)
                    {
                        child.canSplitIntoSibling = true;
                    }
                }

                // Only children flagged in the loop above are split. A sibling that a child's
                // split writes into a higher slot of this array starts with the flag false, so
                // this foreach reaches it later but does not split it a second time.
                foreach (CFDVoxel child in Children)
                {
                    if (child != null && child.canSplitIntoSibling)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            child.divideOrder[i] = divideOrder[i];
                        }
                        for (int i = 0; i < 3; i++)
                        {
                            if (child.EdgeLevel[i] == EdgeLevel[i])
                            {
                                child.DirectionsToAdapt[i] = false;
                            }
                        }
                        // updateSplitProcess is passed down so that a replay through
                        // DivideBySplitProcess, which passes false, leaves every log untouched at
                        // every depth.
                        child.Split(direction, splitLevel, updateSplitProcess);
                    }
                }
            }

            // A level number above the edge level means this voxel is longer on the axis than its
            // level implies, so it is halved into a new sibling in the parent's array; otherwise a
            // leaf gets two children. Example: NumLevel 3 with EdgeLevel[direction] 2 takes the
            // sibling path, while EdgeLevel 3 takes the children path.
            if ((Level.NumLevel - EdgeLevel[direction]) > 0)
            {
                var newSibling = SplitIntoSiblings(direction, updateSplitProcess);
                // The sibling slot is this voxel's N plus 1, 2 or 4 for the axis; whatever the
                // parent held in that slot is overwritten.
                this.Parent.Children[GetSiblingNumber(direction)] = newSibling;
                // Children lying in the plus half now sit inside the sibling, so they are moved
                // across before the pending flags are copied.
                if (Children != null)
                    TransferChildrenToSibling(direction, newSibling, updateSplitProcess);

                TransmitSplitToSibling(newSibling, direction);
            }
            else
            {
                if (Children == null)
                {
                    SplitIntoChildren(direction, splitLevel, updateSplitProcess);
                }
            }
        }

        /// <summary>
        /// The sibling inherits this voxel's pending axes and divide order, without the axis just
        /// split, so a later Split(int) on it carries on with the same plan.
        /// </summary>
        private void TransmitSplitToSibling(CFDVoxel sibling, int direction)
        {
            for (int i = 0; i < 3; i++)
            {
                sibling.DirectionsToAdapt[i] = DirectionsToAdapt[i];
            }

            sibling.divideOrder[0] = divideOrder[0];
            sibling.divideOrder[1] = divideOrder[1];
            sibling.divideOrder[2] = divideOrder[2];

            sibling.DirectionsToAdapt[direction] = false;
        }

        /// <summary>
        /// Fills only two of the eight child slots, 0 and 2^direction, both with this voxel's edge
        /// levels plus one on the split axis; the other slots stay null until later splits of these
        /// children add siblings there. The split log restarts with the single pair (0, direction).
        /// </summary>
        private void SplitIntoChildren(int direction, int childLevel, bool updateSplitProcess = true)
        {
            PrepareForSplit(direction);

            Children = new CFDVoxel[8];
            if (updateSplitProcess)
            {
                UpdateSplitProcess(0, direction, true);
            }

            // A copy, so this voxel's own levels stay unchanged; e.g. a voxel at {2,2,3} split
            // along y gives children at {2,3,3}.
            var ol = new[] { EdgeLevel[0], EdgeLevel[1], EdgeLevel[2] };
            ol[direction]++;
            Children[0] = CreateVoxel(Nodes[0], childLevel, ol, 0);
            var siblingDirection = GetSiblingNumber(direction, 0);
            // Child 0's corner at index 2^direction is the midpoint on the split axis, so it
            // becomes the origin of the second child.
            Children[siblingDirection] = CreateVoxel(Children[0].Nodes[siblingDirection], childLevel, ol, siblingDirection);
            Children[0].Parent = this;
            Children[siblingDirection].Parent = this;

            // Triangles go to whichever half or halves they overlap; this voxel is then left
            // holding an empty list.
            PopulateContainedObjects(direction, Children[0], Children[siblingDirection], ContainedObjects);

            ContainedObjects = new List<InsightTriangle>();
        }

        /// <summary>
        /// Halves this voxel in place: its plus-side corners are pulled to the midpoint, its edge
        /// level on the axis rises by one, and a new voxel at the same octree level covers the
        /// released half, starting from the moved corner at index 2^direction. The parent logs (N,
        /// direction), and the contained triangles are shared between the two.
        /// </summary>
        private CFDVoxel SplitIntoSiblings(int direction, bool updateSplitProcess = true)
        {
            // Runs first so the edges along and across the split are subdivided before
            // MakeWayForSibling moves the corners onto the midpoints.
            PrepareForSplit(direction);

            MakeWayForSibling(direction);
            // Raised after MakeWayForSibling, which steps at the old level plus one, and before
            // CreateVoxel, which builds the sibling with the new levels.
            EdgeLevel[direction]++;
            var siblingNumber = GetSiblingNumber(direction);

            var newVoxel = CreateVoxel(Nodes[Utilities.IntegerPower(2, direction)], this.Level.NumLevel, EdgeLevel,
                siblingNumber);
            newVoxel.Parent = Parent;

            if (updateSplitProcess)
            {
                // The pair is logged on the parent because the new voxel becomes the parent's
                // child.
                Parent.UpdateSplitProcess(N, direction);
            }

            DirectionsToAdapt[direction] = false;

            // This voxel's own list is passed as the source; PopulateContainedObjects gives it a
            // fresh list first while the parameter still refers to the old one.
            if (newVoxel.Children == null)
            {
                PopulateContainedObjects(direction, ThisVoxel, newVoxel, ThisVoxel.ContainedObjects);
            }

            return newVoxel;
        }

        /// <summary>
        /// Appends one (child number, direction) pair; the log is a flat list read two entries at a
        /// time. forceNewList discards earlier pairs, as SplitIntoChildren does when a voxel first
        /// gets children.
        /// </summary>
        internal void UpdateSplitProcess(int childNumber, int direction, bool forceNewList = false)
        {
            if (SplitProcess == null | forceNewList)
            {
                SplitProcess = new List<int>(2);
            }

            SplitProcess.Add(childNumber);
            SplitProcess.Add(direction);
        }

        /// <summary>
        /// The bounds are 1 on the split axis and 2 on the others, so the loop visits the four
        /// minus-side slots indexS and their plus-side partners indexN = indexS + 2^direction; for
        /// direction 0 the pairs are (0,1), (2,3), (4,5), (6,7). Each child found at indexN moves
        /// to the sibling's slot indexS, takes that number and the sibling as parent, and its old
        /// slot is cleared.
        /// </summary>
        internal void TransferChildrenToSibling(int direction, CFDVoxel sibling, bool updateSplitProcess)
        {
            int ie = (direction == 0) ? 1 : 2; int je = (direction == 1) ? 1 : 2; int ke = (direction == 2) ? 1 : 2;
            int indexS;
            int indexN;
            int increment = Utilities.IntegerPower(2, direction);

            for (int k = 0; k < ke; k++)
            {
                for (int j = 0; j < je; j++)
                {
                    for (int i = 0; i < ie; i++)
                    {
                        indexS = i + 2 * j + 4 * k;
                        indexN = indexS + increment;
                        if (Children[indexN] != null)
                        {
                            if (sibling.Children == null)
                            {
                                // The sibling's child array is made on the first child moved, and
                                // the split logs are rewritten at that same moment only.
                                sibling.Children = new CFDVoxel[8];

                                if (updateSplitProcess)
                                {
                                    //leave a reference trail of where this voxel has been
                                    List<int> tempSplitLog = new List<int>(SplitProcess.Count);
                                    sibling.SplitProcess = new List<int>(SplitProcess.Count);
                                    int n1, n2;

                                    //be careful to exclude references to the current split
                                    for (int i1 = 0; i1 < SplitProcess.Count; i1 += 2)
                                    {
                                        n1 = SplitProcess[i1];
                                        n2 = SplitProcess[i1 + 1];
                                        // Pairs that log splits along the current axis are dropped
                                        // from both logs, while the rest are kept in both; e.g. a
                                        // log [0,1, 0,0] split along x keeps only [0,1].
                                        if (n2 != direction)
                                        {
                                            sibling.UpdateSplitProcess(n1, n2);
                                            tempSplitLog.Add(n1);
                                            tempSplitLog.Add(n2);
                                        }

                                    }
                                    //and then assign the modified log to this voxel
                                    SplitProcess = tempSplitLog;
                                }
                            }

                            sibling.Children[indexS] = Children[indexN];
                            sibling.isDivided = true;
                            sibling.Children[indexS].N = indexS;
                            sibling.Children[indexS].Parent = sibling;
                            Children[indexN] = null;
                        }
                    }
                }
            }
        }

        private int GetSiblingNumber(int direction)
        {
            //we call the GetSiblingNumber(int direction, int n) so that we can evaluate children of our sibling
            return GetSiblingNumber(direction, N);
        }

        /// <summary>
        /// Adds the index step of the axis: n + 1 for x, n + 2 for y and n + 4 for any other value.
        /// Example: child 2 split along z gives 6.
        /// </summary>
        private int GetSiblingNumber(int direction, int n)
        {
            if (direction == 0)
            {
                return n + 1;
            }
            if (direction == 1)
            {
                return n + 2;
            }
            return n + 4;
        }

        internal void DetermineEdgeConnections()
        {
            DetermineEdgeConnection(0);
            DetermineEdgeConnection(1);
            DetermineEdgeConnection(2);
        }

        /// <summary>
        /// For a leaf each of the four edges along d is tested with TraverseByStencil from its
        /// minus to its plus corner; a voxel with children marks all four as connected without
        /// testing.
        /// </summary>
        private void DetermineEdgeConnection(int d)
        {
            CFDNode nPlus, nMinus;
            bool isLeaf = Children == null || Children.Length == 0;
            for (int n = 0; n < 4; n++)
            {
                if (isLeaf)
                {
                    nPlus = Nodes[plusNodes[d, n]];
                    nMinus = Nodes[minusNodes[d, n]];
                    EdgesConnected[d, n] = nMinus.TraverseByStencil(nPlus, d, true);
                }
                else
                {
                    EdgesConnected[d, n] = true;
                }
            }
        }

        /// <summary>
        /// Builds the eight corners from node0 by Traverse at the given levels: 1, 2 and 4 straight
        /// along x, y and z, then 3 from 2 along x, 5 and 6 from 4 along x and y, and 7 from 6
        /// along x, matching the bit numbering. The level array is copied, so SplitIntoSiblings can
        /// pass its live EdgeLevel. Edges are made last, once every corner is known.
        /// </summary>
        private CFDVoxel CreateVoxel(CFDNode node0, int level, int[] edgeLevels, int childNumber)
        {
            var newVoxel = new CFDVoxel { EdgeLevel = new[] { edgeLevels[0], edgeLevels[1], edgeLevels[2] } };

            newVoxel.Nodes[0] = node0;
            newVoxel.Nodes[1] = node0.Traverse(edgeLevels[0], 0, true);
            newVoxel.Nodes[2] = node0.Traverse(edgeLevels[1], 1, true);
            newVoxel.Nodes[4] = node0.Traverse(edgeLevels[2], 2, true);

            newVoxel.Nodes[3] = newVoxel.Nodes[2].Traverse(edgeLevels[0], 0, true);

            newVoxel.Nodes[5] = newVoxel.Nodes[4].Traverse(edgeLevels[0], 0, true);
            newVoxel.Nodes[6] = newVoxel.Nodes[4].Traverse(edgeLevels[1], 1, true);

            newVoxel.Nodes[7] = newVoxel.Nodes[6].Traverse(edgeLevels[0], 0, true);

            newVoxel.Root = Root;
            // The level is looked up by number in the root's table, so level must be a valid index
            // into Root.Levels.
            newVoxel.Level = Root.Levels[level];
            newVoxel.N = childNumber;

            newVoxel.CreateEdges();

            return newVoxel;
        }

        /// <summary>
        /// Visits all twelve edges, four per axis. With ifNullOnly an edge is linked only where its
        /// start corner lacks a plus edge or its end corner lacks a minus edge on that axis;
        /// otherwise LinkNodes runs for every edge and itself decides what is absent.
        /// </summary>
        internal void CreateEdges(bool ifNullOnly = false)
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    var startNode = Nodes[minusNodes[i, j]];
                    var endNode = Nodes[plusNodes[i, j]];
                    if (!ifNullOnly ||
                      startNode.PlusEdge(i) == null ||
                      endNode.MinusEdge(i) == null
                        )
                    {
                        LinkNodes(startNode, endNode, i);
                    }
                }
            }
        }

        /// <summary>
        /// Uses this voxel's level on the axis as the level of any new edge.
        /// </summary>
        internal void LinkNodes(CFDNode startNode, CFDNode endNode, int direction)
        {
            LinkNodes(startNode, endNode, direction, EdgeLevel[direction]);
        }

        /// <summary>
        /// Looks at the edge leaving startNode forward and the one entering endNode backward along
        /// the axis, ignoring either if it is coarser than this voxel on the axis. With neither,
        /// one edge at edgeLevel joins the two nodes; with only one end already served by a finer
        /// edge, the other half is built at edgeLevel + 1 to the node one level in; with both,
        /// nothing is added.
        /// </summary>
        internal void LinkNodes(CFDNode startNode, CFDNode endNode, int direction, int edgeLevel)
        {
            var link1 = startNode.GetEdge(true, direction);
            var link2 = endNode.GetEdge(false, direction);

            if (link1 != null)
            {
                if (link1.Level < EdgeLevel[direction])
                {
                    link1 = null;
                }
            }

            if (link2 != null)
            {
                if (link2.Level < EdgeLevel[direction])
                {
                    link2 = null;
                }
            }

            if (link1 == null || link2 == null) // If either of these are not null, they are already connected, so do nothing
            {
                if (link1 == null && link2 == null) // -1 and +1 edges are null
                {
                    CFDEdge.ConstructEdge(startNode, endNode, direction, edgeLevel);
                }
                else if (link1 == null)
                {
                    // Reuses the start of the finer edge when it is exactly one level finer;
                    // otherwise the halfway node is found by stepping back from endNode at
                    // edgeLevel + 1.
                    var toNode = link2.Level == edgeLevel + 1 ? link2.StartNode : endNode.Traverse(edgeLevel + 1, direction, false);
                    CFDEdge.ConstructEdge(startNode, toNode, direction, edgeLevel + 1);
                }
                else if (link2 == null)
                {
                    // Mirror of the case above, stepping forward from startNode.
                    var fromNode = link1.Level == edgeLevel + 1 ? link1.EndNode : startNode.Traverse(edgeLevel + 1, direction, true);
                    CFDEdge.ConstructEdge(fromNode, endNode, direction, edgeLevel + 1);
                }
            }
        }

        /// <summary>
        /// The split log describes how the children were made, so it is dropped with them.
        /// </summary>
        internal override void RemoveChildren()
        {
            base.RemoveChildren();

            SplitProcess = null;
        }

        /// <summary>
        /// Level 0 uses the base grid division and then stamps each child with its index and edge
        /// level 1 on every axis; deeper voxels split only along their flagged axes, up to the
        /// children level's number.
        /// </summary>
        internal override void Divide(Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree> childrenLevel)
        {
            if (this.Level.NumLevel == 0)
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
            {
                Split(childrenLevel.NumLevel);
            }
        }

        /// <summary>
        /// Check to see if the children arrays contain any split voxels in the specified direction
        /// i.e. if x = true: then this method checks to see if there are any x voxels split down the middle
        /// </summary>
        /// <param name="direction">0 = x, 1 = y, 2 = z</param>
        /// <returns>true = at least 1 split voxel in that direction</returns>
        internal bool CheckForSplit(int direction)
        {
            //identify the first children voxel index for the direction under consideration
            if (Children != null)
            {
                // Checks the four plus-side slots for the axis, e.g. 4, 5, 6 and 7 for z; splits
                // along an axis place the new half in these slots, so a filled one means the voxel
                // was cut across that axis.
                for (int j = 0; j < 4; j++)
                {
                    if (Children[minusVoxels[direction, j] + childIncrement[direction]] != null)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// With boundary-layer grading and a level-0 parent, the child's z extent comes from
        /// zLevels: k is the layer taken from n with ninj as the layer stride, and corners 0 and 7
        /// take zLevels[k] and zLevels[k + 1]. XY grading decomposes i and j the same way. Example
        /// with ni 4, nj 3 and ninj 12: n 29 gives k 2, i 1 and j 1.
        /// </summary>
        internal override void ConstructVoxel(CFDVoxel parent, Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree> level, int n)
        {
            base.ConstructVoxel(parent, level, n);
            if (parent.Root.Settings.BoundaryLayerGrading && parent.Level.NumLevel == 0)
            {
                var k = n / parent.Level.ninj;
                Nodes[0].Position.Z = Root.zLevels[k];
                Nodes[7].Position.Z = Root.zLevels[k + 1];
            }
            if (parent.Root.Settings.XYGrading)
            {
                if (Root.xPositions != null)
                {
                    var i = n % parent.Level.ni;
                    Nodes[0].Position.X = Root.xPositions[i];
                    Nodes[7].Position.X = Root.xPositions[i + 1];
                }

                if (Root.yPositions != null)
                {
                    var j = (n / parent.Level.ni) % parent.Level.nj;
                    Nodes[0].Position.Y = Root.yPositions[j];
                    Nodes[7].Position.Y = Root.yPositions[j + 1];
                }
            }
        }

        /// <summary>
        /// Level 0 always divides on all three axes. Deeper voxels take axes from their triangles,
        /// then RestrictDivideFunction may veto each axis, then axes whose edges are too short to
        /// halve are dropped. The result is true if an axis remains or the base DivideConditionTrue
        /// holds.
        /// </summary>
        internal override bool DivideCondition()
        {
            if (this.Level != null && this.Level.NumLevel == 0)
            {
                DirectionsToAdapt[0] = true;
                DirectionsToAdapt[1] = true;
                DirectionsToAdapt[2] = true;
                return true;
            }

            CheckContainedObjects();

            if (Root.Settings.RestrictDivideFunction != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (DirectionsToAdapt[i])
                    {
                        DirectionsToAdapt[i] = Root.Settings.RestrictDivideFunction.Check(this, i);
                    }
                }
            }

            for (int i = 0; i < 3; i++)
            {
                if (DirectionsToAdapt[i] && !EdgeLengthOK(i))
                {
                    DirectionsToAdapt[i] = false;
                }
            }

            return AnyDirectionsToAdaptTrue() || DivideConditionTrue;
        }

        internal bool AnyDirectionsToAdaptTrue()
        {
            return DirectionsToAdapt[0] || DirectionsToAdapt[1] || DirectionsToAdapt[2];
        }

        /// <summary>
        /// With no triangles the flags are left as they are. Any inflow triangle sets all three
        /// axes; otherwise the flags are reset and an axis is set when any triangle's unit normal,
        /// turned about z by the configured angle from x, has a component on it of at least sin 1°,
        /// about 0.0175. Example at angle 0: a triangle flat in the xy plane has normal (0,0,±1)
        /// and sets only z.
        /// </summary>
        internal void CheckContainedObjects()
        {
            if (ContainedObjects != null && ContainedObjects.Count > 0)
            {
                if (ContainsInflow)
                {
                    DirectionsToAdapt[0] = true;
                    DirectionsToAdapt[1] = true;
                    DirectionsToAdapt[2] = true;
                    return;
                }
                DirectionsToAdapt[0] = false;
                DirectionsToAdapt[1] = false;
                DirectionsToAdapt[2] = false;

                Vector3D n = new Vector3D();
                Vector3D nr = new Vector3D();
                float tol = (float)Math.Sin(Utilities.deg2rad(1)); //tolerance is 1 degree
                double cosA = Root.Settings.CosAngleFromX;
                double sinA = Root.Settings.SinAngleFromX;
                double len;
                foreach (InsightTriangle t in ContainedObjects)
                {
                    var (P0, P1, P2) = t.GetPoints();

                    // Cross product (P1 − P0) × (P2 − P0), with the y term written with its sign
                    // flipped. A zero-area triangle gives length 0 and NaN components, which fail
                    // the comparison below and set no axis.
                    n[0] = (P1[1] - P0[1]) * (P2[2] - P0[2]) - (P2[1] - P0[1]) * (P1[2] - P0[2]);
                    n[1] = ((P1[0] - P0[0]) * (P2[2] - P0[2]) - (P2[0] - P0[0]) * (P1[2] - P0[2])) * -1;
                    n[2] = (P1[0] - P0[0]) * (P2[1] - P0[1]) - (P2[0] - P0[0]) * (P1[1] - P0[1]);
                    len = Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
                    n[0] /= len;
                    n[1] /= len;
                    n[2] /= len;

                    // Turns the normal about z by the same angle that GetOctreeBoundingBox and
                    // TriangleOverlap receive, so the axis test is made in that frame.
                    nr[0] = (n[0] * cosA + n[1] * sinA);
                    nr[1] = (-n[0] * sinA + n[1] * cosA);
                    nr[2] = n[2];

                    //only consider directions that have not yet been set
                    for (int i = 0; i < 3; i++)
                    {
                        if (DirectionsToAdapt[i] == false)
                        {
                            DirectionsToAdapt[i] = (Math.Abs(nr[i]) >= tol);
                        }
                    }
                }
            }
        }

        #endregion

        #region Faces

        /// <summary>
        /// After making sure the six faces exist, a voxel with children gives each outer face the
        /// four child faces that touch it, then links the faces meeting at the mid-plane of each
        /// axis: equal levels on both other axes make plain siblings, equality on one axis makes
        /// the finer face a child of the coarser, and no equality gives each face a sibling that
        /// adopts the other face.
        /// </summary>
        internal void SetFaces()
        {
            MakeInwardFaceAssignments();

            if (HasChildren)
            {
                var childVoxels = new CFDVoxel[4];
                var otherVoxels = new CFDVoxel[4];
                for (int d = 0; d < 3; d++) //for each axis direction
                {
                    int m = d * 2;
                    int p = m + 1;

                    for (int i = 0; i < 4; i++)
                    {
                        childVoxels[i] = GetVoxelInFacePosition(d, false, i);
                        otherVoxels[i] = GetVoxelInFacePosition(d, true, i);
                    }

                    // Faces 2d and 2d + 1 are the minus and plus faces on axis d, so m and p
                    // choose the outer face that each side's children contribute.
                    Faces[m].Children = childVoxels.Select(v => v.Faces[m]).ToList();
                    Faces[p].Children = otherVoxels.Select(v => v.Faces[p]).ToList();

                    Faces[m].SimplifyChildren();
                    Faces[p].SimplifyChildren();

                    CFDVoxel child, other;

                    int o1 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[d, 0];
                    int o2 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[d, 1];

                    for (int i = 0; i < 4; i++)
                    {
                        // child lies on the minus side and other on the plus side, so the faces
                        // that touch at the mid-plane are child's plus face and other's minus
                        // face.
                        child = childVoxels[i];
                        other = otherVoxels[i];

                        //wherever child and other are the same, we know the faces are now sibling to each other.
                        //This is the case at the center of the voxel and the 4 mid edges of the voxel
                        if (child != other)
                        {
                            //check that if either of levels do not match, then we know they are siblings to each other. 
                            //ok for the faces to be siblings.
                            if (child.LevelsMatch(other, o1, o2))
                            {
                                child.Faces[(d * 2) + 1].SetSibling(other.Faces[d * 2], true);
                            }
                            else if (child.LevelsMatch(other, o1) || child.LevelsMatch(other, o2))
                            {
                                // The voxel with the higher level on a cross axis is the finer
                                // one, so its face becomes a child of the coarser neighbour's
                                // face.
                                if (child.EdgeLevel[o1] > other.EdgeLevel[o1] || child.EdgeLevel[o2] > other.EdgeLevel[o2])
                                {
                                    other.Faces[d * 2].AddChild(child.Faces[(d * 2) + 1]);
                                }
                                else
                                {
                                    child.Faces[(d * 2) + 1].AddChild(other.Faces[d * 2]);
                                }
                            }
                            else
                            {
                                //first off check if the faces exist.
                                if (child.Faces[(d * 2) + 1].Sibling == null)
                                {
                                    // Created only where absent, since the same voxel can be
                                    // returned for more than one of the four positions.
                                    child.Faces[(d * 2) + 1].CreateSibling();
                                }

                                if (other.Faces[d * 2].Sibling == null)
                                {
                                    other.Faces[d * 2].CreateSibling();
                                }

                                //the new faces are on the other sides of the faces mentioned above
                                child.Faces[(d * 2) + 1].Sibling.AddChild(other.Faces[d * 2]);
                                other.Faces[d * 2].Sibling.AddChild(child.Faces[(d * 2) + 1]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the child touching the minus or plus face of axis d at one of four positions,
        /// numbered as in minusVoxels[d, position]. An empty slot is stood in for by a neighbouring
        /// child that spans it: a child whose level on an axis equals this voxel's was not halved
        /// on that axis, so it also covers the next position across it.
        /// </summary>
        internal CFDVoxel GetVoxelInFacePosition(int d, bool plus, int position)
        {
            var o0 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[d, 0];
            var o1 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[d, 1];

            //Children[minusVoxels[d, position]] == null; the way that the children voxels are indexed, we need to check the
            //voxel preceeding all others in the direction axis.  e.g. for position 3 of the z axis (where the node is defined
            //by the xy face of the voxel being in) the child voxel that is required to get the node is 2; 
            //Child[minusVoxels[2, 3]] = 2; but if this is null then we need to either get this from Child[minusVoxel[2, 2]] which
            //is then corrected with Child[childIncrement[2]] = Child[minusVoxel[2,2] + 1]; or from Child[minusVoxel[2, 1]]
            //resulting in a voxel that can be corrected by Child[minusVoxel[2, 1] + 1]
            //Child[minusVoxel[2, 1]] has already been evaluated before hand in an earlier voxel so no further corrective steps should be required.
            CFDVoxel vox = null;
            CFDVoxel v0 = Children[minusVoxels[d, 0]];
            if (HasChildren)
            {
                if (!plus)
                {
                    //negative direction: simply get these voxels when required in ascending order y, z...etc
                    if (position == 0)
                    {
                        return v0;
                    }

                    vox = Children[minusVoxels[d, position]];
                    if (vox != null)
                    {
                        return vox;
                    }

                    //position is in d, but o nodes are missing, return the first child voxel available.
                    if (position == 3)
                    {
                        vox = Children[minusVoxels[d, 2]];
                        if (vox != null)
                        {
                            // The child at position 2 also covers position 3 when it was not
                            // halved along the first other axis.
                            if (vox.LevelsMatch(this, o0)) //check that the edge that separates us has the correct level
                            {
                                return vox;
                            }
                        }

                        vox = Children[minusVoxels[d, 1]];
                        if (vox != null)
                        {
                            if (vox.LevelsMatch(this, o1)) //check that the edge that separates us has the correct level
                            {
                                return vox;
                            }
                        }
                    }
                    return v0;
                }
                else
                {
                    // Offsetting by 2^d makes the reads land on plus-side slots; v0 stays the
                    // minus-side first child when the plus one is empty.
                    int ic = childIncrement[d]; //make sure that we are accessing the plus side
                    if (Children[minusVoxels[d, 0] + ic ] != null)
                    {
                        v0 = Children[minusVoxels[d, 0] + ic];
                    }

                    if (position == 0)
                    {
                        return v0;
                    }

                    vox = Children[minusVoxels[d, position] + ic];
                    if (vox != null)
                    {
                        return vox;
                    }

                    // An empty plus slot is covered by the minus-side child at the same position
                    // when that child was not halved along d, so it reaches the plus face.
                    vox = GetVoxelInFacePosition(d, false, position);
                    if (vox.LevelsMatch(this, d)) //check that voxel level separating is at right level
                    {
                        return vox;
                    }
                    else
                    {
                        if (position == 1 || position == 2)
                        {
                            return v0;
                        }
                        else
                        {
                            if (v0.LevelsMatch(this, o0, o1)) //check that the voxel level separating is at right level
                            {
                                return v0;
                            }
                            //unless there is no voxel in the way, in all other instances we should evaluate Children[icmdi + child increment]
                            vox = Children[minusVoxels[d, 2] + ic];
                            if (vox != null)
                            {
                                if (vox.LevelsMatch(this, o0)) //check that the edge that separates us has the correct level
                                {
                                    return vox;
                                }
                            }

                            vox = Children[minusVoxels[d, 1] + ic];
                            if (vox != null)
                            {
                                if (vox.LevelsMatch(this, o1)) //check that the edge that separates us has the correct level
                                {
                                    return vox;
                                }
                            }

                            // Last resort for position 3: the minus-side child at position 1 if it
                            // was not halved along the second other axis, otherwise the one at
                            // position 2.
                            vox = GetVoxelInFacePosition(d, false, 1);
                            if (vox.LevelsMatch(this, o1))
                            {
                                return vox;
                            }
                            else
                            {
                                return GetVoxelInFacePosition(d, false, 2);
                            }
                        }
                    }
                }
            }
            return null;
        }

        internal bool LevelsMatch(CFDVoxel another, int d)
        {
            return EdgeLevel[d] == another.EdgeLevel[d];
        }

        internal bool LevelsMatch(CFDVoxel another, int c0, int c1)
        {
            return LevelsMatch(another, c0) && LevelsMatch(another, c1);
        }

        /// <summary>
        /// Face objects are created before the base call so it always has six to work on; Host and
        /// FaceNumber are set afterwards, face i getting number i.
        /// </summary>
        internal override void MakeInwardFaceAssignments()
        {
            if (Faces == null)
            {
                Faces = new CFDFace[6];
            }

            for (int i = 0; i < 6; i++)
            {
                if (Faces[i] == null)
                {
                    Faces[i] = new CFDFace();
                }
            }

            base.MakeInwardFaceAssignments(); //sets the visible faces of this voxel

            for (int i = 0; i < 6; i++)
            {
                Faces[i].Host = this;
                Faces[i].FaceNumber = i;
            }
        }

        /// <summary>
        /// Walks the child grid with i fastest, then j, then k. A child on the outer layer of an
        /// axis takes its face from the matching piece of this voxel's face, which is split once
        /// into as many pieces; an inner minus face is a new face set as sibling of the plus face
        /// already made for the previous child on that axis. Example: the minus x face of the child
        /// at n with i &gt; 0 pairs with child n − 1.
        /// </summary>
        internal override void RelateVoxelFaces()
        {
            if (this.Level.NumLevel == 0)
            {
                MakeInwardFaceAssignments();
            }

            int n, nj, nk;
            CFDVoxel voxel;
          
            for (int k = 0; k < this.Level.nk; k++)
            {
                // Child index n = i + j*ni + k*ni*nj; the z neighbour below is read at n − ninj.
                nk = k * this.Level.ni * this.Level.nj;
                for (int j = 0; j < this.Level.nj; j++)
                {
                    nj = j * this.Level.ni;
                    for (int i = 0; i < this.Level.ni; i++)
                    {
                        n = i + nj + nk;
                        voxel = Children[n];
                        if (i == 0)
                        {
                            if (!ThisVoxel.Faces[0].IsSplit)
                            {
                                ThisVoxel.Faces[0].Split(this.Level.njnk);
                            }
                            // Face pieces are indexed by the face's own two axes, j + k*nj on the
                            // x faces and i + k*ni on the y faces.
                            voxel.Faces[0] = ThisVoxel.Faces[0].Children[j + k * this.Level.nj];
                        }
                        else
                        {
                            voxel.Faces[0] = new CFDFace();
                            // Pairs with the plus x face made for child n − 1 on the previous pass
                            // of this loop.
                            voxel.Faces[0].SetSibling(Children[n - 1].Faces[1], true);
                        }
                        if (i == this.Level.ni - 1)
                        {
                            if (!ThisVoxel.Faces[1].IsSplit)
                            {
                                ThisVoxel.Faces[1].Split(this.Level.njnk);
                            }
                            voxel.Faces[1] = ThisVoxel.Faces[1].Children[j + k * this.Level.nj];
                        }
                        else
                        {
                            // Left as a fresh face here; the next child along x makes its own
                            // minus face a sibling of it.
                            voxel.Faces[1] = new CFDFace();
                        }

                        //XZ
                        if (j == 0)
                        {
                            if (!ThisVoxel.Faces[2].IsSplit)
                            {
                                ThisVoxel.Faces[2].Split(this.Level.nink);
                            }
                            voxel.Faces[2] = ThisVoxel.Faces[2].Children[i + k * this.Level.ni];
                        }
                        else
                        {
                            voxel.Faces[2] = new CFDFace();
                            voxel.Faces[2].SetSibling(Children[n - this.Level.ni].Faces[3], true);
                        }
                        if (j == this.Level.nj - 1)
                        {
                            if (!ThisVoxel.Faces[3].IsSplit)
                            {
                                ThisVoxel.Faces[3].Split(this.Level.nink);
                            }
                            voxel.Faces[3] = ThisVoxel.Faces[3].Children[i + k * this.Level.ni];
                        }
                        else
                        {
                            voxel.Faces[3] = new CFDFace();
                        }

                        //XY
                        if (k == 0)
                        {
                            // z faces are split only when a layer holds more than one child;
                            // otherwise the child reuses the whole face.
                            if (!ThisVoxel.Faces[4].IsSplit && this.Level.ninj > 1)
                            {
                                ThisVoxel.Faces[4].Split(this.Level.ninj);

                            }
                            voxel.Faces[4] = ThisVoxel.Faces[4].IsSplit ? ThisVoxel.Faces[4].Children[i + j * this.Level.ni] : ThisVoxel.Faces[4];
                        }
                        else
                        {
                            voxel.Faces[4] = new CFDFace();
                            voxel.Faces[4].SetSibling(Children[n - this.Level.ninj].Faces[5], true);
                        }
                        if (k == this.Level.nk - 1)
                        {
                            if (!ThisVoxel.Faces[5].IsSplit && this.Level.ninj > 1)
                            {
                                ThisVoxel.Faces[5].Split(this.Level.ninj);
                            }
                            voxel.Faces[5] = ThisVoxel.Faces[5].IsSplit ? ThisVoxel.Faces[5].Children[i + j * this.Level.ni] : ThisVoxel.Faces[5];
                        }
                        else
                        {
                            voxel.Faces[5] = new CFDFace();
                        }

                        // Runs last, once all six faces of the child are in place.
                        voxel.MakeInwardFaceAssignments();
                    }
                }
            }
        }

        #endregion

        #region Face Search

        /// <summary>
        /// Finds the next <see cref="CFDVoxel"/> when moving in the direction of the specified 
        /// <paramref name="nFace"/>.  This assumes that there is already a voxel upon which to move 
        /// to in this specified direction and goes no further than the 
        /// voxel that is in the direction of the <paramref name="nFace"/>.  This is to say that it won't
        /// go to the extremes of the tree, instead it is limited to where the first voxel is in that direction.  
        /// To Explain:  If the voxel 'this' is at level 2 of a maximum reachable level of 10, and therefore a 
        /// 1024x1024x1024 grid, at position (0, 0, 0) and you search in the +ve i direction, we will stop at the first
        /// Voxel - even though the maximum is at {3, 0, 0).
        /// </summary>
        /// <param name="point">A point in global coordinates.</param>
        /// <param name="nFace">The n Face.</param>
        /// <param name="maxLevel"></param>
        /// <returns>CFDVoxel.</returns>
        internal override CFDVoxel FindNextVoxel(Point3D point, int nFace, int maxLevel = 1000)
        {
            // Even face numbers are minus faces, so crossing one lands in the voxel on the face's
            // minus side.
            bool useMinusVoxel = (nFace == 0 || nFace == 2 || nFace == 4);

            CFDFace face = Faces[nFace];
            if (face.Sibling != null)
            {
                face = face.Sibling;
            }

            if (face.IsSplit)
            {
                var direction = BaseVoxelFace<CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.FaceDirection[nFace];
                // Descends to the smallest face piece under the point, so the voxel found is the
                // one actually next to the point rather than the neighbour of the whole face.
                RecursiveFaceSearch(ref face, point, direction, useMinusVoxel, maxLevel);
            }

            var toVoxel = useMinusVoxel ? face.MinusVoxel : face.PlusVoxel;
            if (toVoxel != null)
            {
                // A neighbour deeper than maxLevel is replaced by its ancestor at maxLevel.
                if (toVoxel.Level.NumLevel > maxLevel)
                {
                    toVoxel = toVoxel.GoUpToLevel(maxLevel);
                }
            }

            return toVoxel;
        }

        /// <summary>
        /// Replaces currentFace through the ref parameter one level at a time: the first child face
        /// that contains the point along the given direction, or the closest child when none does,
        /// until an unsplit face is reached. useMinusVoxel and maxLevel are only passed along.
        /// </summary>
        internal override void RecursiveFaceSearch(ref CFDFace currentFace, Point3D point, int direction, bool useMinusVoxel, int maxLevel)
        {
            if (currentFace.IsSplit)
            {
                var search = currentFace.Children.FirstOrDefault(f => f.ContainsPoint(point, direction));
                if (search == null)
                {
                    search = currentFace.FindClosest(point, direction);
                }

                currentFace = search;
                RecursiveFaceSearch(ref currentFace, point, direction, useMinusVoxel, maxLevel);
            }
        }

        #endregion

        #region Smoothing

        /// <summary>
        /// Prepares each of this voxel's nodes for a smoothing assessment.
        /// </summary>
        internal void PrepareForSmoothingAssessment()
        {
            foreach (var node in Nodes)
            {
                node.PrepareForSmoothingAssessment();
            }
        }

        internal void Freeze()
        {
            //purpose: to prevent further smoothing which can cause point collision with the geometry/wireframe
            foreach (CFDNode t in Nodes)
            {
                t.Frozen = true;
            }
        }

        /// <summary>
        /// True only when no corner is unfrozen; Any over an empty set also makes this true.
        /// </summary>
        internal bool IsFrozen()
        {
            return !Nodes.Any(t => t.Frozen == false);
        }

        #endregion

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        /// <param name="getValue">The get value.</param>
        internal override float GetMinValue(Func<CFDNode, float> getValue)
        {
            // Values come from every external node on the edges and face centres, not only the
            // corners. Enumerable.Min throws on an empty sequence, so at least one external node
            // is required.
            return (from n in GetAllExternalNodes() select getValue(n)).Min();
        }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <param name="getValue">The get value.</param>
        internal override float GetMaxValue(Func<CFDNode, float> getValue)
        {
            // Same node set and same requirement as GetMinValue.
            return (from n in GetAllExternalNodes() select getValue(n)).Max();
        }

        /// <summary>
        /// Corners only; returns 0 when no corner is external, so use TryGetMinMaxValue where that
        /// case must be told apart.
        /// </summary>
        internal float GetNodeMinValue(Func<CFDNode, float> getValue)
        {
            bool one = false;
            float minValue = float.MaxValue;
            float val;
            foreach (var t in Nodes)
            {
                if (t.IsExternal)
                {
                    one = true;
                    val = getValue(t);
                    if (val < minValue)
                    {
                        minValue = val;
                    }
                }
            }
            if (!one)
            {
                return 0f;
            }
            return minValue;
        }

        internal float GetNodeMaxValue(Func<CFDNode, float> getValue)
        {
            bool one = false;
            float maxValue = float.MinValue;
            float val;
            foreach (var t in Nodes)
            {
                if (t.IsExternal)
                {
                    one = true;
                    val = getValue(t);
                    if (val > maxValue)
                    {
                        maxValue = val;
                    }
                }
            }
            if (!one)
            {
                return 0f;
            }
            return maxValue;
        }

        /// <summary>
        /// Returns false when no corner is external, leaving minValue at float.MaxValue and
        /// maxValue at float.MinValue.
        /// </summary>
        internal bool TryGetMinMaxValue(Func<CFDNode, float> getValue, out float minValue, out float maxValue)
        {
            bool one = false;
            minValue = float.MaxValue;
            maxValue = float.MinValue;
            float val;
            foreach (var t in Nodes)
            {
                if (t.IsExternal)
                {
                    one = true;
                    val = getValue(t);
                    if (val < minValue)
                    {
                        minValue = val;
                    }
                    if (val > maxValue)
                    {
                        maxValue = val;
                    }
                }
            }
            return one;
        }

        /// <summary>
        /// Gets all external nodes.  This function can be called regardless of whether this voxel has children.
        /// </summary>
        /// <returns>List&gt;CFDNode&lt;.</returns>
        internal List<CFDNode> GetAllExternalNodes()
        {
            //find the nodes that are at the ends of the edges in each direction
            var list = new List<CFDNode>();
            // Along each of the twelve edges, nodes are collected by stencil traversal from
            // whichever end is external, so nodes lying between the corners are included; the walk
            // back from the plus end is skipped when the last node added is already that corner.
            // Duplicates from shared corners are then removed and external face-centre nodes
            // appended.
            CFDNode nMinus, nPlus, nMid;

            for (int d = 0; d < 3; d++)
            {
                for (int n = 0; n < 4; n++)
                {
                    nMinus = Nodes[minusNodes[d, n]];
                    nPlus = Nodes[plusNodes[d, n]];

                    if (nMinus.IsExternal)
                    {
                        list.AddRange(nMinus.GetTraversedNodesByStencil(nPlus, d, true));
                    }

                    if (nPlus.IsExternal)
                    {
                        if (list.Count <= 0 || !ReferenceEquals(list.Last(), nPlus))
                        {
                            list.AddRange(nPlus.GetTraversedNodesByStencil(nMinus, d, false));
                        }
                    }
                }
            }

            list = list.Distinct().ToList(); //only unique nodes we don't want anyone to be counted twice

            for (int d = 0; d < 3; d++)
            {
                for (int j = 0; j < 2; j++)
                {
                    nMid = GetFaceMidNode(d, j == 1);
                    if (nMid != null && nMid.IsExternal)
                    {
                        list.Add(nMid);
                    }
                }
            }

            return list;
        }

        internal List<float> InterpolateWithinVoxel(Point3F p, 
            List<Func<CFDNode, float>> getValues, bool useBasicMethod = false, bool onlyFlaggedNodes = false)
        {
            return InterpolateWithinVoxel(p.X, p.Y, p.Z, getValues, useBasicMethod, onlyFlaggedNodes);
        }

        /// <summary>
        /// Blends over external nodes whose stencil contains the point, weighting each node's own
        /// stencil interpolation by inverse squared distance. Example: squared distances 0.01 and 1
        /// give raw weights 100 and 1, normalised to about 0.990 and 0.0099, so both contribute.
        /// When no stencil contains the point every weight stays 0 and each returned value is 0.
        /// </summary>
        internal List<float> InterpolateWithinVoxel(float ox, float oy, float oz, 
            List<Func<CFDNode, float>> getValues, bool useBasicMethod = false, bool onlyFlaggedNodes = false
            )
        {
            //if there are no triangles, use the quick version of interpolation based on the 8 bounding node values
            if (useBasicMethod || ContainedObjects == null || ContainedObjects.Count == 0)
            {
                return InterpolateFromNodes(ox, oy, oz, getValues);
            }

            //get a list of nodes to be used in the interpolation and don't include internal boundary nodes.
            List<CFDNode> nodesForInterpolation = GetAllExternalNodes();
            if (onlyFlaggedNodes)
            {
                // With no node left after this filter there are no weights, and every returned
                // value is 0.
                nodesForInterpolation = nodesForInterpolation.Where(h => h.Flag).ToList();
            }

            float[] weights = new float[nodesForInterpolation.Count];
            float threshold = 0;
            for (int i = 0; i < nodesForInterpolation.Count; i++)
            {
                if (nodesForInterpolation[i].Stencil.ContainsPoint(ox, oy, oz, true, true))
                {
                    // The squared distance is held at no less than 1e-9, so a point on a node gets
                    // weight 1e9 instead of dividing by zero.
                    weights[i] = 1 / Utilities.Limit(nodesForInterpolation[i].Position.SquaredDistanceTo(ox, oy, oz), 1E-09f, float.MaxValue);
                    threshold += weights[i];
                }
            }

            if (threshold > 0)
            {
                //if 1 of the weights nearly == 1 then the point is at one of the external nodes so just return this nodes value.
                for (int i = 0; i < nodesForInterpolation.Count; i++)
                {
                    weights[i] /= threshold;
                    // A normalised weight above 0.9999 returns that node's values directly; later
                    // weights are left unnormalised since they are no longer read.
                    if (weights[i] > 0.9999)
                    {
                        return getValues.Select(f => f(nodesForInterpolation[i])).ToList();
                    }
                }
            }

            var v = new List<float>(getValues.Count);
            Func<CFDNode, float> get;
            float value;
            for (int p = 0; p < getValues.Count; p++)
            {
                get = getValues[p];
                value = 0;
                for (int i = 0; i < nodesForInterpolation.Count; i++)
                {
                    if (weights[i] > 0)
                    {
                        // Each node interpolates with its own stencil, so the sum blends stencil
                        // estimates rather than raw node values.
                        value += weights[i] * nodesForInterpolation[i].Stencil.InterpolateValue(ox, oy, oz, get);
                    }
                }
                v.Add(value);
            }

            return v;
        }

        #endregion

        #region Node setting

        /// <summary>
        /// Graded level-0 grids place the (ni+1)(nj+1)(nk+1) grid nodes, indexed i + j(ni+1) +
        /// k(ni+1)(nj+1), from the graded coordinate tables where present and from MinPoint plus
        /// whole steps otherwise; the last index on each axis is put exactly on MaxPoint. Nodes
        /// that already have a position keep it.
        /// </summary>
        internal override void AssignNodePositions(CFDNode[] nodeList)
        {
            if (Level.NumLevel == 0 && (Root.Settings.BoundaryLayerGrading || Root.Settings.XYGrading))
            {
                //set nodes for level 0 depending on grading settings
                float x;
                float y;
                float z;
                int indexNode;
                int indexX;
                int indexY;
                for (int k = 0; k < Level.nk + 1; k++)
                {
                    indexX = k * (Level.ni + 1) * (Level.nj + 1);
                    if (!Root.Settings.BoundaryLayerGrading)
                    {
                        // Example: MinPoint.Z 0, step 0.5 and nk 4 give z 0, 0.5, 1.0 and 1.5,
                        // with MaxPoint.Z at k = 4.
                        z = ((k == Level.nk)) ? MaxPoint.Z : MinPoint.Z + k * Level.StandardStep.Z;
                    }
                    else
                    {
                        z = Root.zLevels[k];

                    }
                    for (int j = 0; j < Level.nj + 1; j++)
                    {
                        indexY = j * (Level.ni + 1);
                        if (Root.Settings.XYGrading && Root.yPositions != null)
                        {
                            y = Root.yPositions[j];
                        }
                        else
                        {
                            y = ((j == Level.nj)) ? MaxPoint.Y : MinPoint.Y + j * Level.StandardStep.Y;
                        }

                        for (int i = 0; i < Level.ni + 1; i++)
                        {
                            indexNode = i + indexY + indexX;
                            if (nodeList[indexNode].Position == null) //this value may have already been set - no need to continue
                            {
                                if (Root.Settings.XYGrading && Root.xPositions != null)
                                {
                                    x = Root.xPositions[i];
                                }
                                else
                                {
                                    x = ((i == Level.ni)) ? MaxPoint.X : MinPoint.X + i * Level.StandardStep.X;
                                }
                                nodeList[indexNode].Position = new Point3F(x, y, z);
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

        /// <summary>
        /// Makes the nodes traversed in the direction of 'direction' to be at the required Level, after 
        /// a call to this method they are then ready to split in the direction of 'direction'
        /// </summary>
        internal void MakeWayForSibling(int direction)
        {
            //moved all nodes in the directions of direction
            CFDNode nodeI;
            // Each of the four plus corners along the axis is moved to the node one level finer
            // from its minus corner, halving the voxel on that axis; the caller raises EdgeLevel
            // afterwards.
            for (int n = 0; n < 4; n++)
            {
                nodeI = Nodes[minusNodes[direction, n]];
                Nodes[plusNodes[direction, n]] = nodeI.Traverse(EdgeLevel[direction]+1, direction, true);
            }
        }

        /// <summary>
        /// First, every edge on the split axis that still runs straight from one corner to the
        /// other is split, giving it a midpoint. Then, for the four edge pairs in the cycle from
        /// minusEdgeIndex and plusEdgeIndex, the two midpoints are joined along the cross axis:
        /// existing edges coarser than this voxel are split at the opposite midpoint, and LinkNodes
        /// adds whatever link is still absent.
        /// </summary>
        internal void PrepareForSplit(int direction)
        {
            int edgeVal;
            CFDNode nodeI, nodeII;
            CFDEdge edge;
            
            //change adjacent starting voxel edges to appropriate level
            for (int n = 0; n < 4; n++)
            {
                nodeI = Nodes[minusNodes[direction, n]];
                nodeII = Nodes[plusNodes[direction, n]];

                edge = nodeI.GetEdge(true, direction);
                if (edge.EndNode == nodeII)
                {
                    edge.Split(null);
                }
            }

            //change adjacent edges that are perpendicular to the split
            for (int n = 0; n < 4; n++)
            {
                nodeI = GetEdgeMidNode(direction, minusEdgeIndex[n]);
                nodeII = GetEdgeMidNode(direction, plusEdgeIndex[n]);

                // Pairs 0 and 2 lie across the first other axis and pairs 1 and 3 across the
                // second, matching axisIndex.
                switch (n)
                {
                    case 0:
                    case 2:
                        edgeVal = 0;
                        break;
                    default:
                        edgeVal = 1;
                        break;
                }

                int ind = otherAxes[direction, edgeVal];

                edge = nodeI.GetEdge(true, ind);
                if (edge != null)
                {
                    // Only coarser edges are cut; an edge already at this voxel's level on that
                    // axis, or finer, is left alone.
                    if (edge.Level < EdgeLevel[ind])
                    {
                        edge.Split(nodeII);
                    }
                }

                edge = nodeII.GetEdge(false, ind);
                if (edge != null)
                {
                    if (edge.Level < EdgeLevel[ind])
                    {
                        edge.Split(nodeI);
                    }
                }

                //create link since there is no edge between the traversed nodes
                LinkNodes(nodeI, nodeII, ind);
            }
        }

        /// <summary>
        /// The node one level finer than this voxel along the edge from its minus corner, which is
        /// the edge midpoint once PrepareForSplit has run.
        /// </summary>
        internal CFDNode GetEdgeMidNode(int direction, int edge)
        {
            CFDNode an = Nodes[minusNodes[direction, edge]];
            return an.Traverse(EdgeLevel[direction]+1, direction, true);
        }

        /// <summary>
        /// Tries four two-step routes to the face centre, each stepping one level finer along one
        /// face axis and then the other: from corner 0 in either order, and backwards from corner 3
        /// in either order. A route fails when a Traverse returns null, and null is returned only
        /// when all four fail.
        /// </summary>
        internal CFDNode GetFaceMidNode(int direction, bool plus)
        {
            CFDNode n;
            int dp0 = otherAxes[direction, 0];
            int dp1 = otherAxes[direction, 1];
            int nface = direction * 2 + (plus ? 1 : 0);

            CFDNode n0 = Nodes[FaceNodes[nface, 0]];
            CFDNode n3 = Nodes[FaceNodes[nface, 3]];

            n = n0.Traverse(EdgeLevel[dp0] + 1, dp0, true); //first attempt to find the face middle node by traversing the first axis dp0
            if (n != null)
            {
                n = n.Traverse(EdgeLevel[dp1] + 1, dp1, true); //if successful then traverse further in the dp1 direction to get the face middle node
                if (n != null)
                {
                    return n;
                }
            }

            n = n0.Traverse(EdgeLevel[dp1] + 1, dp1, true); //if of the first traversals fails to make it to the middle node, try another permutation (dp1 then dp0)
            if (n != null)
            {
                n = n.Traverse(EdgeLevel[dp0] + 1, dp0, true);//if successful then traverse further in the dp0 direction to get the face middle node
                if (n != null)
                {
                    return n;
                }
            }

            n = n3.Traverse(EdgeLevel[dp0] + 1, dp0, false); //if a failure occurs the try again from another position (n3 instead of n0)
            if (n != null)
            {
                n = n.Traverse(EdgeLevel[dp1] + 1, dp1, false);
                if (n != null)
                {
                    return n;
                }
            }

            n = n3.Traverse(EdgeLevel[dp1] + 1, dp1, false);
            if (n != null)
            {
                n = n.Traverse(EdgeLevel[dp0] + 1, dp0, false);
                if (n != null)
                {
                    return n;
                }
            }

            return null;
        }

        #endregion

        #region Contained Objects and Overlap

        /// <summary>
        /// Shares this voxel's triangles among its children in parallel over index ranges of
        /// ContainedObjects. For each triangle the rotated bounding box narrows the candidate child
        /// range on each axis, and only those candidates get the exact TriangleOverlap test. Level
        /// 0 works on the whole child grid; deeper voxels compare the box with the centre point to
        /// choose index 0, 1 or both.
        /// </summary>
        internal override void PopulateContainedObjects()
        {
            if (ContainedObjects.Count > 0)
            {
                var (cx, cy, cz) = GetCenterPoint();
                bool isLevelZero = this.Level.NumLevel == 0;
                double angle = Root.Settings.AngleFromX;

                Parallel.ForEach(
                    Utilities.CreatePartitioner(ContainedObjects.Count, (isLevelZero) ? 4 * Environment.ProcessorCount : 1, 10000), 
                    (t, loopState) =>
                    {
                        int intI, intI0, intI1;
                        int intJ, intJ0, intJ1;
                        int intK, intK0, intK1;
                        double minX, maxX, minY, maxY, minZ, maxZ;

                        // An axis with no plus-side child is scanned at index 0 only.
                        int numI = (isLevelZero || CheckForSplit(0)) ? Level.ni : 1;
                        int numJ = (isLevelZero || CheckForSplit(1)) ? Level.nj : 1;
                        int numK = (isLevelZero || CheckForSplit(2)) ? Level.nk : 1;

                        InsightTriangle tri;
                        for (int i = t.Item1; i < t.Item2; i++)
                        {
                            tri = ContainedObjects[i];

                            intI0 = 0;
                            intJ0 = 0;
                            intK0 = 0;
                            intI1 = numI - 1;
                            intJ1 = numJ - 1;
                            intK1 = numK - 1;
                            (minX, maxX, minY, maxY, minZ, maxZ) = tri.GetOctreeBoundingBox(angle);

                            if (intI1 > 0)
                            {
                                if (!isLevelZero)
                                {
                                    // A box wholly above the centre keeps only index 1, wholly
                                    // below only index 0, otherwise both.
                                    if (minX > cx)
                                    {
                                        intI0 = 1;
                                    }
                                    else if (maxX < cx)
                                    {
                                        intI1 = 0;
                                    }
                                }
                                else
                                {
                                    if (minX > MinPoint.X)
                                    {
                                        if (Root.Settings.XYGrading)
                                        {
                                            intI0 = Root.GetiFloor(minX);
                                        }
                                        else
                                        {
                                            // Example: MinPoint.X 0, step 2 and ten columns so
                                            // intI1 starts at 9; minX 5.1 gives intI0 2 and maxX
                                            // 7.9 gives intI1 3, so columns 2 and 3 are tested.
                                            // The Max with intI0 keeps the range from turning
                                            // over.
                                            intI0 = (int)Math.Min((minX - MinPoint.X) / Level.StandardStep.X, intI1);
                                        }
                                    }

                                    if (maxX < MaxPoint.X)
                                    {
                                        if (Root.Settings.XYGrading)
                                        {
                                            intI1 = Root.GetiCeiling(maxX);
                                        }
                                        else
                                        {
                                            intI1 = Math.Max(Math.Min((int)((maxX - MinPoint.X) / Level.StandardStep.X), intI1), intI0);
                                        }
                                    }
                                }
                            }
                            if (intJ1 > 0)
                            {
                                if (!isLevelZero)
                                {
                                    if (minY > cy)
                                    {
                                        intJ0 = 1;
                                    }
                                    else if (maxY < cy)
                                    {
                                        intJ1 = 0;
                                    }
                                }
                                else
                                {
                                    if (minY > MinPoint.Y)
                                    {
                                        if (Root.Settings.XYGrading)
                                        {
                                            intJ0 = Root.GetjFloor(minY);
                                        }
                                        else
                                        {
                                            intJ0 = (int)Math.Min((minY - MinPoint.Y) / Level.StandardStep.Y, intJ1);
                                        }
                                    }

                                    if (maxY < MaxPoint.Y)
                                    {
                                        if (Root.Settings.XYGrading)
                                        {
                                            intJ1 = Root.GetjCeiling(maxY);
                                        }
                                        else
                                        {
                                            intJ1 = Math.Max(Math.Min((int)((maxY - MinPoint.Y) / Level.StandardStep.Y), intJ1), intJ0);
                                        }
                                    }
                                }

                            }
                            if (intK1 > 0)
                            {
                                if (!isLevelZero)
                                {
                                    if (minZ > cz)
                                    {
                                        intK0 = 1;
                                    }
                                    else if (maxZ < cz)
                                    {
                                        intK1 = 0;
                                    }
                                }
                                else
                                {
                                    if (minZ > MinPoint.Z)
                                    {
                                        if (Root.Settings.BoundaryLayerGrading)
                                        {
                                            intK0 = Root.GetkFloor(minZ);
                                        }
                                        else
                                        {
                                            intK0 = (int)Math.Min((minZ - MinPoint.Z) / Level.StandardStep.Z, intK1);
                                        }
                                    }

                                    if (maxZ < MaxPoint.Z)
                                    {
                                        if (Root.Settings.BoundaryLayerGrading)
                                        {
                                            intK1 = Root.GetkCeiling(maxZ);
                                        }
                                        else
                                        {
                                            intK1 = Math.Max(Math.Min((int)((maxZ - MinPoint.Z) / Level.StandardStep.Z), intK1), intK0);
                                        }
                                    }
                                }
                            }

                            for (intK = intK0; intK <= intK1; intK++)
                            {
                                intJ = intK * Level.ninj;
                                for (int j = intJ0; j <= intJ1; j++)
                                {
                                    intI = j * Level.ni;
                                    for (int i1 = intI0; i1 <= intI1; i1++)
                                    {
                                        // Child index p = i1 + j*ni + k*ninj; intJ already holds
                                        // the k part and intI the j part.
                                        int p = i1 + intI + intJ;
                                        if (Children[p].TriangleOverlap(tri))
                                        {
                                            // Different partitions can hit the same child, so
                                            // adding to its list is done under a lock on that
                                            // child.
                                            lock (Children[p])
                                            {
                                                Children[p].ContainedObjects.Add(tri);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                    );
            }
        }

        /// <summary>
        /// Each child receives only the triangles that overlap it and is visited only when that
        /// subset is not empty; leaves append the triangles that overlap them to their own list.
        /// </summary>
        internal void RecursivePopulateContainedObjects(List<InsightTriangle> triangles)
        {
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        var temp = triangles.Where(t => child.TriangleOverlap(t)).ToList();
                        if (temp.Any()) child.RecursivePopulateContainedObjects(temp);
                    }
                }
            }
            else
            {
                ContainedObjects.AddRange(triangles.Where(t => TriangleOverlap(t)));
            }
        }

        /// <summary>
        /// Shares triangles between two voxels that touch along direction. vp is whichever voxel
        /// starts lower on the axis and vm the other, and the dividing plane is vp's corner 7
        /// coordinate. A triangle wholly past the plane goes to vm, wholly before it to vp; one
        /// that straddles goes to vm alone if it misses vp, otherwise to vp and also to vm if it
        /// overlaps vm, so each triangle lands in at least one list.
        /// </summary>
        internal static void PopulateContainedObjects(int direction, CFDVoxel v0, CFDVoxel v1, List<InsightTriangle> triangles)
        {
            // triangles can be v0's current list; the list is replaced here but the parameter
            // keeps the old one for reading.
            v0.ContainedObjects = new List<InsightTriangle>(triangles.Count);
            v1.ContainedObjects = new List<InsightTriangle>(triangles.Count);

            var vp = (v0.Nodes[0].Position[direction] < v1.Nodes[0].Position[direction]) ? v0 : v1;
            var vm = (vp == v0) ? v1 : v0;

            var plane = vp.Nodes[7].Position[direction];

            InsightTriangle tri;
            var angle = vp.Root.Settings.AngleFromX;
            for (int i = 0; i < triangles.Count; i++)
            {
                tri = triangles[i];
                if (tri.GetOctreeMin(direction, angle) > plane)
                {
                    vm.ContainedObjects.Add(tri);
                    continue;
                }
                if (tri.GetOctreeMax(direction, angle) < plane)
                {
                    vp.ContainedObjects.Add(tri);
                    continue;
                }
                if (!vp.TriangleOverlap(tri))
                {
                    vm.ContainedObjects.Add(tri);
                }
                else
                {
                    vp.ContainedObjects.Add(tri);
                    if (vm.TriangleOverlap(tri))
                    {
                        vm.ContainedObjects.Add(tri);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the configured angle from x so every overlap test uses the same rotated frame.
        /// </summary>
        internal override bool TriangleOverlap(Point3D V0, Point3D V1, Point3D V2)
        {
            return TriangleOverlap(V0, V1, V2, Root.Settings.AngleFromX);
        }

        #endregion

        internal void ResetDirectionsToAdapt()
        {
            SetDirectionsToAdapt(false);
        }

        internal void SetDirectionsToAdapt(bool value)
        {
            DirectionsToAdapt[0] = value;
            DirectionsToAdapt[1] = value;
            DirectionsToAdapt[2] = value;
        }

        /// <summary>
        /// Ensures that there isn't too large a difference between the edge levels, specifically
        /// checks the largest edge level against all others.
        /// </summary>
        internal void AspectRatioDivideCondition()
        {
            // Only axes not yet flagged and long enough to halve are looked at; pending splits
            // count as one level on the other axes, and an axis flagged here counts for the axes
            // after it. Example: EdgeLevel {2,4,3}, only y flagged, MaxAspectRatio 2: x gives
            // max(5,3) − 2 = 3 > 2 and is flagged; z then gives max(3,5) − 3 = 2 and is not.
            int n1, n2;
            for (int i = 0; i < 3; i++)
            {
                if (!DirectionsToAdapt[i])
                {
                    if (EdgeLengthOK(i))
                    {
                        n1 = otherAxes[i, 0];
                        n2 = otherAxes[i, 1];
                        if (Math.Max(EdgeLevel[n1] + (DirectionsToAdapt[n1] ? +1 : 0), EdgeLevel[n2] + (DirectionsToAdapt[n2] ? +1 : 0)) - EdgeLevel[i] > Root.Settings.MaxAspectRatio)
                        {
                            DirectionsToAdapt[i] = Root.Settings.RestrictDivideFunction == null ? true : Root.Settings.RestrictDivideFunction.Check(this, i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks that the edges in the given direction are at least twice the minimum edge length,
        /// using the initial minimum length during the initial creation phase of the background grid.
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        internal bool EdgeLengthOK(int direction)
        {
            // Twice the minimum so each half after a split still meets the minimum; e.g. with a
            // minimum of 0.1 an edge of 0.19 is refused. MinimumInitialEdgeLength applies while
            // the root is in its initial creation phase.
            return GetEdgeLength(direction) >= ((Root.InInitialCreationPhase) ? Root.Settings.MinimumInitialEdgeLength : Root.Settings.MinimumEdgeLength) * 2;
        }

        /// <summary>
        /// Also refuses once the axis has reached maxLevel.
        /// </summary>
        internal bool EdgeLengthOK(int direction, int maxLevel)
        {
            if (EdgeLevel[direction] < maxLevel)
            {
                return GetEdgeLength(direction) >= ((Root.InInitialCreationPhase) ? Root.Settings.MinimumInitialEdgeLength : Root.Settings.MinimumEdgeLength) * 2;
            }
            return false;
        }

        /// <summary>
        /// Same test with an explicit minimum instead of the settings, and the maxLevel cap.
        /// </summary>
        internal bool EdgeLengthOK(int direction, int maxLevel, float minEdgeLength)
        {
            return EdgeLevel[direction] < maxLevel && GetEdgeLength(direction) >= minEdgeLength * 2;
        }

        /// <summary>
        /// The bounding-box test rejects quickly; without useAccurateVoxelBoxIntersection any box
        /// overlap counts as an intersection, otherwise the exact voxel-triangle test decides.
        /// </summary>
        internal bool VoxelTriangleIntersection(InsightTriangle tri, bool useAccurateVoxelBoxIntersection = false)
        {
            var (minX, maxX, minY, maxY, minZ, maxZ) = tri.GetBoundingBox();
            if (minX > MaxPoint.X || maxX < MinPoint.X || minY > MaxPoint.Y || maxY < MinPoint.Y || minZ > MaxPoint.Z || maxZ < MinPoint.Z)
            {
                return false;
            }

            if (!useAccurateVoxelBoxIntersection)
            {
                return true;
            }

            return VoxelTriangleOverlap(tri.GetNormal(false), tri.GetPoint());
        }

        /// <summary>
        /// Descends to leaves in child index order. Each leaf offers its edge nodes and face
        /// centres in a fixed sequence, and AddToOrderedList admits a solver node only after its
        /// minus I, J and K stencil neighbours, so a node turned away now can be taken by a later
        /// pass; FindSolverNotInOrderedList and FirstNodesNotInOrderedList find what is left.
        /// </summary>
        internal void GetOrderedNodesRecursive(List<CFDNode> orderedNodes)
        {
            int i;
            if (Children != null && Children.Length > 0)
            {
                for (i = 0; i < Children.Length; i++)
                {
                    if (Children[i] != null)
                        Children[i].GetOrderedNodesRecursive(orderedNodes);
                }

                return;
            }

            var x = 0;
            var y = 1;
            var z = 2;

            AddAllNodesAlongEdge(x, 0, orderedNodes);
            AddAllNodesAlongEdge(y, 0, orderedNodes);
            AddFaceMidNode(z, false, orderedNodes);

            AddAllNodesAlongEdge(x, 1, orderedNodes);
            AddAllNodesAlongEdge(y, 1, orderedNodes);
            AddAllNodesAlongEdge(z, 0, orderedNodes);
            AddFaceMidNode(y, false, orderedNodes);

            AddAllNodesAlongEdge(z, 1, orderedNodes);
            AddFaceMidNode(x, false, orderedNodes);
            AddFaceMidNode(x, true, orderedNodes);

            AddAllNodesAlongEdge(z, 2, orderedNodes);
            AddFaceMidNode(y, true, orderedNodes);

            AddAllNodesAlongEdge(z, 3, orderedNodes);
            AddAllNodesAlongEdge(x, 2, orderedNodes);
            AddAllNodesAlongEdge(y, 2, orderedNodes);
            AddFaceMidNode(z, true, orderedNodes);

            AddAllNodesAlongEdge(x, 3, orderedNodes);
            AddAllNodesAlongEdge(y, 3, orderedNodes);
        }

        /// <summary>
        /// Depth-first; returns the first solver corner of a leaf that has not been ordered yet, or
        /// null.
        /// </summary>
        internal CFDNode FindSolverNotInOrderedList()
        {
            CFDNode nReturn = null;
            if (Children != null)
            {
                foreach (CFDVoxel child in Children)
                {
                    if (child != null)
                    {
                        nReturn = child.FindSolverNotInOrderedList();
                        if (nReturn != null)
                        {
                            return nReturn;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Nodes[i].isSolverNode && !Nodes[i].isInOrderedList)
                    {
                        nReturn = Nodes[i];
                        break;
                    }
                }
            }

            return nReturn;
        }

        /// <summary>
        /// Counts distinct solver corners and distinct ordered corners over all leaves, clearing
        /// node flags before, between and after the two passes; equal counts are reported as true.
        /// </summary>
        internal bool CheckNodeOrdering()
        {
            SetAllNodeFlags(false, true);
            int n1 = 0;
            CountSolverNodesRecursive(ref n1);

            SetAllNodeFlags(false, true);
            int n2 = 0;
            CountOrderedNodesRecursive(ref n2);
            SetAllNodeFlags(false, true);
            return n1 == n2;
        }

        /// <summary>
        /// Leaves only; Flag marks a node already counted so a corner shared by several leaves
        /// counts once, which needs all flags clear beforehand.
        /// </summary>
        internal void CountSolverNodesRecursive(ref int count)
        {
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        child.CountSolverNodesRecursive(ref count);
                    }
                }
                return;
            }
            for (int n = 0; n < 8; n++)
            {
                if (Nodes[n].Flag == false && Nodes[n].isSolverNode)
                {
                    Nodes[n].Flag = true;
                    count++;
                }
            }
        }

        internal void CountOrderedNodesRecursive(ref int count)
        {
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        child.CountOrderedNodesRecursive(ref count);
                    }
                }
                return;
            }
            for (int n = 0; n < 8; n++)
            {
                if (Nodes[n].Flag == false && Nodes[n].isInOrderedList)
                {
                    Nodes[n].Flag = true;
                    count++;
                }
            }
        }

        private void AddFaceMidNode(int direction, bool plus, List<CFDNode> orderedNodes)
        {
            CFDNode node = GetFaceMidNode(direction, plus);
            AddToOrderedList(node, orderedNodes);
        }

        private void AddAllNodesAlongEdge(int direction, int edgeNumber, List<CFDNode> orderedNodes)
        {
            AddAllNodesAlongEdge(minusNodes[direction, edgeNumber], plusNodes[direction, edgeNumber],
                direction, orderedNodes);
        }

        /// <summary>
        /// Walks plus edges from the start corner until an edge ends at the end corner, offering
        /// the start, every node passed on the way and the end. The chain of plus edges has to
        /// reach node2, as there is no other stop condition.
        /// </summary>
        private void AddAllNodesAlongEdge(int start, int end, int direction, List<CFDNode> orderedNodes)
        {
            var node1 = Nodes[start];
            var node2 = Nodes[end];
            var edge = node1.GetEdge(true, direction);

            AddToOrderedList(node1, orderedNodes);

            while (edge.EndNode != node2)
            {
                AddToOrderedList(edge.EndNode, orderedNodes);
                edge = edge.EndNode.GetEdge(true, direction);
            }

            AddToOrderedList(edge.EndNode, orderedNodes);
        }

        /// <summary>
        /// Null, already listed, ghost and non-solver nodes are passed over. A solver node is
        /// appended only when each of its minus I, J and K neighbours is already listed, not a
        /// solver node, or a ghost, so every listed node comes after its minus neighbours.
        /// </summary>
        private void AddToOrderedList(CFDNode node, List<CFDNode> orderedNodes)
        {
            if (node != null && node.isInOrderedList == false && !(node is GhostNode) && node.isSolverNode)
            {
                if (NodeIsOK(node.Stencil.MinusINode) && NodeIsOK(node.Stencil.MinusJNode) && NodeIsOK(node.Stencil.MinusKNode))
                {
                    orderedNodes.Add(node);
                    node.isInOrderedList = true;
                }
            }
        }

        private bool NodeIsOK(CFDNode node)
        {
            return (node.isInOrderedList || !node.isSolverNode || (node is GhostNode));
        }

        /// <summary>
        /// True if this voxel or any descendant holds at least one triangle.
        /// </summary>
        internal bool HasContainedObjects()
        {
            if (ContainedObjects != null && ContainedObjects.Count > 0)
            {
                return true;
            }
            if (Children != null)
            {
                foreach (CFDVoxel child in Children)
                {
                    if (child != null)
                    {
                        if (child.HasContainedObjects())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        internal override CFDVoxel SearchDown(float x, float y, float z, int maxLevel = 1000)
        {
            //there should only be 1 octantum at the first level, if the first level has more than 1 
            //then it should be checked for containment of the point that is being searched.
            if (Level.NumLevel == 0 && !ContainsPoint(x, y, z))
            {
                return null;
            }

            //recursion quits at childless voxels
            if (Children == null || Level.NumLevel == maxLevel)
            {
                return ThisVoxel;
            }

            // At level 0 the grid cell is found directly: graded axes scan the table for the first
            // entry at or above the coordinate and step back one, uniform axes divide by the step,
            // and both are clamped to the grid. Example: xPositions {0,1,3,6} and x 2 find index
            // 2, giving column 1; x exactly 0 gives −1, clamped to 0.
            if (Level.NumLevel == 0)
            {
                Point3F mp = MinPoint;
                int hh;
                int intI, intJ, intK;
                if (Root.Settings.XYGrading)
                {
                    intI = 0;
                    for (; intI < Root.xPositions.Count; intI++)
                    {
                        if (Root.xPositions[intI] >= x)
                        {
                            break;
                        }
                    }

                    intJ = 0;
                    for (; intJ < Root.yPositions.Count; intJ++)
                    {
                        if (Root.yPositions[intJ] >= y)
                        {
                            break;
                        }
                    }

                    intI = Utilities.Limit(intI - 1, 0, Level.ni - 1);
                    intJ = Utilities.Limit(intJ - 1, 0, Level.nj - 1);
                }
                else
                {
                    // Example: MinPoint.X 0, step 2 and x 7.3 give column 3; a point on the far
                    // boundary is brought back into the last column by the clamp.
                    intI = Utilities.Limit((int)((x - mp.X) / Level.StandardStep.X), 0, Level.ni - 1);
                    intJ = Utilities.Limit((int)((y - mp.Y) / Level.StandardStep.Y), 0, Level.nj - 1);
                }

                if (Root.Settings.BoundaryLayerGrading)
                {
                    intK = 0;
                    for (; intK < Root.zLevels.Count; intK++)
                    {
                        if (Root.zLevels[intK] >= z)
                        {
                            break;
                        }
                    }

                    intK = Utilities.Limit(intK - 1, 0, Level.nk - 1);
                }
                else
                {
                    intK = Utilities.Limit((int)((z - mp.Z) / Level.StandardStep.Z), 0, Level.nk - 1);
                }

                // Same child index as elsewhere: i + j*ni + k*ninj.
                hh = intI + intJ * Level.ni + intK * Level.ninj;

                return Children[hh].SearchDown(x, y, z, maxLevel);
            }

            // With gaps in the child array the children are tested for containment instead of
            // using the base search; when none holds the point this voxel is returned.
            if (Children.Any(c => c == null))
            {
                //okay check the children to find the one that contains the point
                foreach (var c in Children)
                {
                    if (c != null)
                    {
                        if (c.ContainsPoint(x, y, z))
                        {
                            return c.SearchDown(x, y, z, maxLevel);
                        }
                    }
                }
                return ThisVoxel;
            }

            return base.SearchDown(x, y, z, maxLevel);
        }

        /// <summary>
        /// Patches stencils where refinement on neighbouring sides leaves a node without a
        /// neighbour. For each axis d and each of the four edge pairs, a node one level finer on
        /// one edge with no edge and no good stencil link toward the paired edge is linked straight
        /// to the paired edge's node when it qualifies, or given a ghost node. Face-centre nodes
        /// are handled the same way along d, falling back to an internal boundary node, added to
        /// addedNodes, when the face offers no value nodes. Level 0 returns an empty list.
        /// </summary>
        internal List<GhostNode> CreateGhostNodes(List<CFDNode> addedNodes)
        {
            CFDNode na, nb;
            CFDNode nMinus, nPlus, nLast;
            CFDEdge edgeMinus, edgePlus;
            GhostNode n;
            bool minusEdgeFiner;

            var ghostsAdded = new List<GhostNode>();
            CFDNode[] valueNodes;

            var hasContainedObjects = HasContainedObjects();

            if (Level.NumLevel == 0)
            {
                return ghostsAdded;
            }

            for (int d = 0; d < 3; d++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // nPlus and nMinus are the start corners of the two paired edges, chosen
                    // through the pair tables, and connectingEdgeDirection is the axis running
                    // between them.
                    nPlus = Nodes[minusNodes[d, plusEdgeIndex[j]]];
                    nMinus = Nodes[minusNodes[d, minusEdgeIndex[j]]];
                    connectingEdgeDirection = otherAxes[d, axisIndex[j]];

                    edgePlus = nPlus.GetPlusEdge(d);
                    edgeMinus = nMinus.GetPlusEdge(d);
                    // An edge finer than the voxel has a node one level finer along it; nLast and
                    // nMinusFiner are those nodes, when present.
                    bool plusEdgeFiner = edgePlus.Level > EdgeLevel[d];
                    minusEdgeFiner = edgeMinus.Level > EdgeLevel[d];
                    nLast = plusEdgeFiner ? nPlus.Traverse(EdgeLevel[d] + 1, d, true) : null;
                    CFDNode nMinusFiner = minusEdgeFiner ? nMinus.Traverse(EdgeLevel[d] + 1, d, true) : null;
                    //if both plus and minus edges have a higher level than the current voxel then there is already a ghost 
                    //else we should examine whether we can connect these two nodes
                    if (plusEdgeFiner && nLast.IsExternal && nLast.MinusEdge(connectingEdgeDirection) == null && !nLast.Stencil.HasGoodConnectionMinus(connectingEdgeDirection))
                    {
                        // A direct link is used only when the opposite node exists, is external
                        // and no triangle lies in or below this voxel; the walk follows plus edges
                        // in the connecting direction to the last node before the gap and points
                        // its stencil at nLast.
                        if (nMinusFiner != null && nMinusFiner.IsExternal && !hasContainedObjects)
                        {
                            na = nMinusFiner;

                            while (na.PlusEdge(connectingEdgeDirection) != null)
                            {
                                na = na.PlusEdge(connectingEdgeDirection).EndNode;
                            }
                            na.Stencil.SetPlusNode(connectingEdgeDirection, nLast);
                        }
                        else
                        {
                            n = CreateGhostNode(nLast, edgePlus.Direction, connectingEdgeDirection, false);
                            if (n != null) ghostsAdded.Add(n);
                        }
                    }
                    if (minusEdgeFiner && nMinusFiner.IsExternal
                        && nMinusFiner.PlusEdge(connectingEdgeDirection) == null
                        && !nMinusFiner.Stencil.HasGoodConnectionPlus(connectingEdgeDirection)
                        )
                    {
                        // Mirror of the case above, walking minus edges back from nLast.
                        if (nLast != null && nLast.IsExternal && !hasContainedObjects)
                        {
                            na = nLast;

                            while (na.MinusEdge(connectingEdgeDirection) != null)
                            {
                                na = na.MinusEdge(connectingEdgeDirection).StartNode;
                            }

                            na.Stencil.SetMinusNode(connectingEdgeDirection, nMinusFiner);
                        }
                        else
                        {
                            n = CreateGhostNode(nMinusFiner, edgeMinus.Direction, connectingEdgeDirection, true); //direction should represent d
                            if (n != null) ghostsAdded.Add(n);
                        }
                    }
                }

                // Centres of the minus and plus faces across axis d.
                na = GetFaceMidNode(d, false);
                nb = GetFaceMidNode(d, true);
                //no neighbour in minus voxel
                if (na != null && na.IsExternal
                    && na.PlusEdge(d) == null
                    && !na.Stencil.HasGoodConnectionPlus(d)
                    )
                {
                    // A direct link through the voxel when the opposite face centre qualifies;
                    // otherwise the value nodes found around this face centre choose between a
                    // ghost and an internal boundary node.
                    if (nb != null && nb.IsExternal && !hasContainedObjects)
                    {
                        na.Stencil.SetPlusNode(d, nb);
                    }
                    else
                    {
                        valueNodes = TraverseFace(d, true, na);
                        if (valueNodes.Any(h => h != null))
                        {
                            n = CreateGhostNode(na, false, d, valueNodes);
                            if (n != null) ghostsAdded.Add(n);
                        }
                        else
                        {
                            addedNodes.Add(CreateInternalBoundary(na, false, d));
                        }
                    }
                }
                //and no neighbour in plus voxel
                if (nb != null && nb.IsExternal
                    && nb.MinusEdge(d) == null
                    && !nb.Stencil.HasGoodConnectionMinus(d)
                    )
                {
                    // The same na-to-nb link as in the block above is made here.
                    if (na != null && na.IsExternal && !hasContainedObjects)
                    {
                        na.Stencil.SetPlusNode(d, nb);
                    }
                    else
                    {
                        valueNodes = TraverseFace(d, false, nb);
                        if (valueNodes.Any(h => h != null))
                        {
                            n = CreateGhostNode(nb, true, d, valueNodes);
                            if (n != null) ghostsAdded.Add(n);
                        }
                        else
                        {
                            addedNodes.Add(CreateInternalBoundary(nb, true, d));
                        }
                    }
                }
            }
            return ghostsAdded;
        }

        /// <summary>
        /// Builds signed step levels: this voxel's levels with the two face axes one level finer,
        /// and the face-normal axis negated when plus is false. The two face-axis signs are flipped
        /// cumulatively by w, so levels a and b give (a,b), (−a,b), (a,−b) and (−a,−b) over the
        /// four passes. A node is kept when TryTraverse returns 2 or more; other entries stay null.
        /// </summary>
        private CFDNode[] TraverseFace(int direction, bool plus, CFDNode midNode)
        {
            int o0 = otherAxes[direction, 0];
            int o1 = otherAxes[direction, 1];
            var le = new[] { EdgeLevel[0], EdgeLevel[1], EdgeLevel[2] };
            le[o0]++;
            le[o1]++;
            if (!plus)
            {
                le[direction] = -le[direction];
            }

            int[,] w = { { 1, 1 }, { -1, 1 }, { -1, -1 }, { -1, 1 } };
            var nList = new CFDNode[4];
            CFDNode temp;
            for (int z = 0; z < 4; z++)
            {
                le[o0] *= w[z, 0];
                le[o1] *= w[z, 1];
                if (midNode.TryTraverse(le[0], le[1], le[2], out temp) >= 2)
                {
                    nList[z] = temp;
                }
            }
            return nList;
        }

        /// <summary>
        /// Looks for a node across the gap along d1 by a dogleg: one level finer back along d0, one
        /// full d1 step toward the ghost side, one level finer forward along d0; then the same with
        /// the d0 steps reversed. A node reached this way becomes the only value node. Otherwise
        /// the part-way nodes, or full-step alternatives lying past node on d0, become two value
        /// nodes, and the ghost goes on the side given by ghostIsInPlusDirection.
        /// </summary>
        internal GhostNode CreateGhostNode(CFDNode node, int d0, int d1,
            bool ghostIsInPlusDirection)
        {
            // These record how far each route got: 1 after the first d0 step, 2 after the d1 step.
            int useAlt = 0;
            int useAltOther = 0;
            CFDNode n, nOther;
            CFDNode nAlt = null, nAltOther = null, nPlus = null, nMinus = null;
            if (node.Traverse(d0, false, EdgeLevel[d0] + 1, out n))
            {
                useAlt = 1;
                if (n.Traverse(d1, ghostIsInPlusDirection, EdgeLevel[d1], out n))
                {
                    useAlt = 2;
                    // A node straight across the gap is found, so it alone defines the ghost.
                    if (n.Traverse(d0, true, EdgeLevel[d0] + 1, out nPlus))
                    {
                        return CreateGhostNode(node, !ghostIsInPlusDirection, d1, new CFDNode[] { nPlus });
                    }
                    else
                    {
                        n.Traverse(d0, true, EdgeLevel[d0], out nAlt);
                        // The full-step alternative only counts when it lies beyond node along d0;
                        // otherwise it is dropped.
                        if (nAlt.Position[d0] <= node.Position[d0])
                        {
                            nAlt = null;
                        }
                    }
                }
            }

            if (node.Traverse(d0, true, EdgeLevel[d0] + 1, out nOther))
            {
                useAltOther = 1;
                if (nOther.Traverse(d1, ghostIsInPlusDirection, EdgeLevel[d1], out nOther))
                {
                    useAltOther = 2;
                    if (nOther.Traverse(d0, false, EdgeLevel[d0] + 1, out nMinus))
                    {
                        return CreateGhostNode(node, !ghostIsInPlusDirection, d1, new CFDNode[] { nMinus });
                    }
                    else
                    {
                        nOther.Traverse(d0, false, EdgeLevel[d0], out nAltOther);
                        if (nAltOther.Position[d0] >= node.Position[d0])
                        {
                            nAltOther = null;
                        }
                    }
                }
            }
            // Where a route stopped before its d1 step, the other route's alternative node stands
            // in for it.
            n = (useAlt < 2 && nAltOther != null) ? nAltOther : n;
            nOther = (useAltOther < 2 && nAlt != null) ? nAlt : nOther;
            return CreateGhostNode(node, !ghostIsInPlusDirection, d1, new[] { n, nOther });

        }

        /// <summary>
        /// Creates a new Node in the system that is used to predict values on the edges and planes of the solution domain
        /// and does this correctly so that gradients can be calculated afterward.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="ghostIsStartNode">if set to <c>true</c> the node is placed in the start node of the stencil in the 
        /// specified direction, when <c>false</c> it is placed in the end/plus direction.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="valueNodes">These nodes are used to define the location of the new ghost node used in calculations.  If
        /// these nodes do not exist then the node is placed at a distance the edge length in the voxel in the direction defined.
        /// These nodes will also be used as the nodes for which the ghost node will be associated with in terms of surrounding
        /// a triangle shape in which the ghost node will count.</param>
        /// <returns>The newly created Ghost Node</returns>
        internal GhostNode CreateGhostNode(CFDNode node,
            bool ghostIsStartNode, int direction, CFDNode[] valueNodes)
        {
            //don't want to associate external node to an internal node
            for (int i = 0; i < valueNodes.Length; i++)
            {
                // A value node whose external state differs from node is swapped, in the caller's
                // array, for the first node in its NodeStack with the same state, or null when
                // there is none.
                if (valueNodes[i] != null)
                {
                    if (node.IsExternal != valueNodes[i].IsExternal && valueNodes[i].NodeStack != null)
                    {
                        valueNodes[i] = valueNodes[i].NodeStack.FirstOrDefault(ns => ns.IsExternal == node.IsExternal);
                    }
                }
            }

            // Only same-state nodes off node's coordinate on the axis set the ghost position, as
            // their mean along direction. Example: node at x 2 and value nodes at 2.5 and 3.5 put
            // the ghost at x 3.
            CFDNode[] valueNodes2 = valueNodes.Where(n => n != null && n.IsExternal == node.IsExternal && n.Position[direction] != node.Position[direction]).ToArray();

            var proposedPosition = new Point3F(node.Position);

            float val = 0;
            if (valueNodes2.Length > 0)
            {
                for (int i = 0; i < valueNodes2.Length; i++)
                {
                    val += valueNodes2[i].Position[direction];
                }

                val /= valueNodes2.Length;
            }
            else
            {
                // Fallback: the mean of any value nodes, or one voxel edge length away from node
                // when there are none.
                valueNodes2 = valueNodes.Where(n => n != null).ToArray();
                if (valueNodes2.Length == 0)
                {
                    val = ghostIsStartNode
                        ? node.Position[direction] - GetEdgeLength(direction)
                        : node.Position[direction] + GetEdgeLength(direction);
                }
                else
                {
                    for (int i = 0; i < valueNodes2.Length; i++)
                    {
                        val += valueNodes2[i].Position[direction];
                    }

                    val /= valueNodes2.Length;
                }

                //if the distance between the main node and the ghost node is smaller than the tolerance, then set the
                //ghost node at the tolerance in the appropriate direction
                float offset = Root.Settings.NeckTolerance * 0.01f;
                // A fallback position closer than NeckTolerance × 0.01 is pushed out to that
                // distance; e.g. NeckTolerance 5 gives 0.05, so a plus-side ghost at node + 0.01
                // moves to node + 0.05.
                if (Math.Abs(val - node.Position[direction]) < offset)
                {
                    val = ghostIsStartNode
                        ? node.Position[direction] - offset
                        : node.Position[direction] + offset;
                }
            }

            proposedPosition[direction] = val;

            var n = new GhostNode(proposedPosition, node, valueNodes2, true);


            // Only node's stencil is pointed at the ghost, on the requested side.
            if (ghostIsStartNode)
            {
                node.Stencil.SetMinusNode(direction, n);
            }
            else
            {
                node.Stencil.SetPlusNode(direction, n);
            }

            // An active ghost joins every inflow group that already holds all of its value nodes.
            if (n.IsActive && valueNodes2 != null)
            {
                if (Root.InflowNodes != null)
                {
                    foreach (var inflow in Root.InflowNodes)
                    {
                        bool all = true;
                        for (int i = 0; i < valueNodes2.Length; i++)
                        {
                            all = all && inflow.Value.Contains(valueNodes2[i]);
                            if (!all)
                            {
                                break;
                            }
                        }

                        if (all)
                        {
                            inflow.Value.Add(n);
                        }
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// Places a new node half this voxel's edge length from linked along direction, on the
        /// requested side, hooks it into linked's stencil and flags it as a boundary node; the
        /// caller keeps hold of it, as CreateGhostNodes does through addedNodes.
        /// </summary>
        internal CFDNode CreateInternalBoundary(CFDNode linked, bool newNodeIsStartNode, int direction)
        {
            var proposedPosition = new Point3F(linked.Position);

            proposedPosition[direction] = (newNodeIsStartNode)
                ? proposedPosition[direction] - 0.5f * GetEdgeLength(direction)
                : proposedPosition[direction] + 0.5f * GetEdgeLength(direction);

            CFDNode n = new CFDNode(proposedPosition, linked.Type);
            if (newNodeIsStartNode)
            {
                linked.Stencil.SetMinusNode(direction, n);
            }
            else
            {
                linked.Stencil.SetPlusNode(direction, n);
            }

            // The type copied from linked gets the internal boundary bit added on top.
            n.Type |= NodeType.InternalBoundary;
            n.IsBoundaryNode = true;

            return n;
        }

        /// <summary>
        /// This function uses the record in SplitProcess to recreate the moves used to build an Octree from the 
        /// orthonormal impression.  This is done by splitting the voxels in the given direction at the correct level
        /// so to recreate a given size.
        /// </summary>
        /// <param name="splitProcess"></param>
        /// <param name="childLevel"></param>
        internal void DivideBySplitProcess(int[] splitProcess, int childLevel)
        {
            if (splitProcess == null)
            {
                return;
            }
            // The given log is stored as it is, and the splits below pass false so they do not
            // append to it. A pair splits this voxel itself while it has no children, otherwise
            // the child named by the pair's first entry. Example: [0,2, 0,0] splits this voxel
            // along z, then child 0 along x.
            SplitProcess = splitProcess.ToList();

            int intTemp;
            int intDir;

            for (int i = 0; i < SplitProcess.Count; i += 2)
            {
                intTemp = SplitProcess[i];
                intDir = SplitProcess[i + 1];
                if (Children == null)
                {
                    Split(intDir, childLevel, false);
                }
                else
                {
                    Children[intTemp].Split(intDir, childLevel, false);
                }
            }
        }

        /// <summary>
        /// Converts the <see cref="List{Int32}"/> of integers into a coupled list represeting the node number
        /// and the direction in which the spit took place.  This is later used to duplicate the splitting of
        /// this voxel.  The coupling is rewound by doing the reverse.
        /// </summary>
        /// <returns>System.Nullable&lt;List&lt;System.Int32[]&gt;&gt;.</returns>
        internal List<int[]> SplitProcessToCoupledList()
        {
            // Example: [0,2, 4,1] becomes [[0,2],[4,1]]; an empty or absent log gives null.
            if (SplitProcess == null || SplitProcess.Count == 0)
            {
                return null;
            }

            var mySplitList = new List<int[]>((int)(0.5 * SplitProcess.Count));
            for (int i = 0; i < SplitProcess.Count; i += 2)
            {
                mySplitList.Add(new[] { SplitProcess[i], SplitProcess[i + 1] });
            }

            return mySplitList;
        }

        /// <summary>
        /// Recurses to the leaves and clears the boundary type on their corners.
        /// </summary>
        internal void UnsetNodeType(OctreeBoundary boundary)
        {
            if (Children != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Children[i] != null)
                    {
                        Children[i].UnsetNodeType(boundary);
                    }
                }
                return;
            }
            foreach (var node in Nodes)
            {
                node.UnsetType(boundary);
            }
        }
        #region Split process related (Slide method)
        /// <summary>
        /// Joins two voxels adjacent along direction so they share the four nodes on the contact
        /// face. When the plus voxel is the expanded one, the minus voxel's plus-face corner
        /// replaces the plus voxel's minus-face corner, and a level-1 edge runs from the kept node
        /// to the plus voxel's far corner; otherwise the roles are mirrored. Example direction 0:
        /// the plus voxel's corner 0 gives way to the minus voxel's corner 1.
        /// </summary>
        internal static void MergeNodesAndStencils(CFDVoxel minusVoxel, CFDVoxel plusVoxel, int direction, bool expandedIsPlus)
        {
            CFDNode nodeI, nodeII, nodeIII;
            int indexStencilChange;

            for (int n = 0; n < 4; n++)
            {
                indexStencilChange = mergeNodeNum[direction, n];
                if (expandedIsPlus)
                {
                    nodeI = minusVoxel.Nodes[indexStencilChange]; //mergenode
                    nodeII = plusVoxel.Nodes[indexStencilChange - childIncrement[direction]]; //freenode
                    nodeIII = plusVoxel.Nodes[indexStencilChange];

                    if (nodeI.Flag) //if the node is flagged the stencil has already been changed so no need to do it again
                    //the nodeI already has the correct stencil - 2 directions back, it's this reason that it's flagged so we don't need
                    //to fix it twice
                    {
                        plusVoxel.Nodes[indexStencilChange - childIncrement[direction]] = nodeI;
                    }
                    else
                    {
                        // The replaced corner is cut loose from all its edges and marked for
                        // removal before its slot is reassigned.
                        nodeII.SetEdgesToNull(-1);
                        nodeII.ToRemove = true;
                        plusVoxel.Nodes[indexStencilChange - childIncrement[direction]] = nodeI;
                        // The new level-1 edge bridges the kept corner to the plus voxel's far
                        // corner, and that far corner rebuilds its basic plus/minus stencil.
                        nodeI.AssignEdgeToPlusEdge(direction, CFDEdge.ConstructEdge(nodeI, nodeIII, direction, 1));
                        nodeIII.CreateBasicPlusMinusStencil();
                        nodeI.Flag = true;
                    }
                }
                else
                {
                    nodeIII = plusVoxel.Nodes[indexStencilChange - childIncrement[direction]]; //mergenode
                    nodeII = minusVoxel.Nodes[indexStencilChange]; //freenode
                    nodeI = minusVoxel.Nodes[indexStencilChange - childIncrement[direction]];

                    if (nodeIII.Flag)
                    {
                        minusVoxel.Nodes[indexStencilChange] = nodeIII;
                    }
                    else
                    {
                        nodeII.SetEdgesToNull(-1);
                        nodeII.ToRemove = true;
                        minusVoxel.Nodes[indexStencilChange] = nodeIII;
                        nodeI.AssignEdgeToPlusEdge(direction, CFDEdge.ConstructEdge(nodeI, nodeIII, direction, 1));
                        nodeI.CreateBasicPlusMinusStencil();
                        nodeIII.Flag = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the nodes in the direction of 'direction' and ahead 1 level.  This is required for the splitting process
        /// of voxels
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <param name="plus">If set to <c>true</c> then shift the nodes in the plus direction of 'direction' the specified shift number
        /// else shift the nodes in the minus direction.</param>
        internal void ShiftNodes(int direction, bool plus)
        {
            // Moves the four corners of one face one step along the axis with Traverse at level 1:
            // the plus-face corners forward when plus is true, the minus-face corners, at index
            // minus 2^direction, backward otherwise. Example direction 1 with plus false: corners
            // 0, 1, 4 and 5.
            CFDNode nodeI;
            int indexStencilChange;
            for (int n = 0; n < 4; n++)
            {
                indexStencilChange = mergeNodeNum[direction, n];
                // Convert.ToInt32(!plus) is 0 or 1, so 2^direction is subtracted only when
                // shifting backward.
                nodeI = Nodes[indexStencilChange - childIncrement[direction] * Convert.ToInt32(!plus)];
                nodeI = nodeI.Traverse(1, direction, plus);
                Nodes[indexStencilChange - childIncrement[direction] * Convert.ToInt32(!plus)] = nodeI;
            }
        }
        #endregion

        internal List<Entity> GetContainedObjectEntities(System.Drawing.Color color)
        {
            List<Entity> entities = new List<Entity>();

            if (ContainedObjects != null && ContainedObjects.Count > 0)
            {
                entities = ContainedObjects.Select(e => e.GetEntity(color)).ToList();
            }

            return entities;
        }

        internal void ShowContainedObjects(System.Drawing.Color color)
        {
            // Adds the contained triangles to the application viewport for display.
            AppViewModel.Viewport.AddRemoveEntities(GetContainedObjectEntities(color), true, true);
        }

        /// <summary>
        /// Depth-first; returns the first leaf with a solver corner not yet ordered, or null.
        /// </summary>
        internal CFDVoxel FirstNodesNotInOrderedList()
        {
            if (Children != null)
            {
                CFDVoxel v;
                foreach (CFDVoxel child in Children)
                {
                    if (child != null)
                    {
                        v = child.FirstNodesNotInOrderedList();
                        if (v != null)
                        {
                            return v;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Nodes[i].isSolverNode && !Nodes[i].isInOrderedList)
                    {
                        return this;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Falls back to the six face-centre nodes when no corner lies within eps of the point.
        /// </summary>
        internal override CFDNode GetMatchingNode(float x, float y, float z, float eps = 1E-06f)
        {
            CFDNode n = base.GetMatchingNode(x, y, z, eps);
            if (n == null) //if the point doesn't match a node in the array of 8, then we may also have a mid face node
            {
                CFDNode mid;
                for (int d = 0; d < 3; d++)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        mid = GetFaceMidNode(d, i == 1);
                        if ((mid != null) && (mid.IsCloseTo(x, y, z, eps)))
                        {
                            n = mid;
                            break;
                        }
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// False when any edge leaving a corner along an axis is more than one level finer than
        /// this voxel on that axis. Example: EdgeLevel 3 against a neighbouring edge at level 5
        /// fails, while level 4 passes.
        /// </summary>
        internal bool CheckSmoothing()
        {
            CFDEdge e;

            for (int d = 0; d < 3; d++)
            {
                for (int n = 0; n < 4; n++)
                {
                    e = Nodes[minusNodes[d, n]].GetPlusEdge(d);
                    if (e != null)
                    {
                        if (e.Level - EdgeLevel[d] > 1)
                        {
                            return false;
                        }
                    }

                    e = Nodes[plusNodes[d, n]].GetMinusEdge(d);
                    if (e != null)
                    {
                        if (e.Level - EdgeLevel[d] > 1)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Calculates for each face whether its node loop closes.
        /// If any nodes of the 4 on this voxel face is an internal boundary or cannot be reached by stencil, then the loop does not close.
        /// </summary>
        public void CalculateFaceLoops()
        {
            // Only leaves holding triangles are tested; every other voxel gets all six loops
            // closed. For each face the corners come from GetFaceNode, and the loop is open when
            // any corner is an internal boundary or any side fails stencil traversal: 0 to 1 and 0
            // to 3 forward along the two face axes, 2 to 3 and 2 to 1 backward.
            if (ContainedObjects != null
                && ContainedObjects.Count > 0 
                && Children == null)
            {
                int intA;
                int o0, o1;
                CFDNode n0, n1, n2, n3;
                for (int d = 0; d < 3; d++)
                {
                    for (int use0 = 0; use0 < 2; use0++)
                    {
                        intA = d * 2 + use0;

                        n0 = GetFaceNode(intA, 0);
                        n1 = GetFaceNode(intA, 1);
                        n2 = GetFaceNode(intA, 2);
                        n3 = GetFaceNode(intA, 3);

                        if (n0.IsInternalBoundary || n1.IsInternalBoundary || n2.IsInternalBoundary || n3.IsInternalBoundary)
                        {
                            FaceLoops[intA] = false;
                            continue;
                        }

                        o0 = otherAxes[d, 0];
                        if (!n0.TraverseByStencil(n1, o0, true))
                        {
                            FaceLoops[intA] = false;
                            continue;
                        }

                        o1 = otherAxes[d, 1];
                        if (!n0.TraverseByStencil(n3, o1, true))
                        {
                            FaceLoops[intA] = false;
                            continue;
                        }

                        o0 = otherAxes[d, 0];
                        if (!n2.TraverseByStencil(n3, o0, false))
                        {
                            FaceLoops[intA] = false;
                            continue;
                        }

                        o1 = otherAxes[d, 1];
                        if (!n2.TraverseByStencil(n1, o1, false))
                        {
                            FaceLoops[intA] = false;
                            continue;
                        }

                        FaceLoops[intA] = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < 6; i++)
                {
                    FaceLoops[i] = true;
                }
            }
        }

        /// <summary>
        /// For each closed face loop, clears the isolated state on each corner's stencil along both
        /// face axes; stencils with no isolated data are left alone. The flags follow each corner's
        /// place in the loop from CalculateFaceLoops, true where the loop carries on in the plus
        /// direction: corner 0 true on both, corner 1 false on the first axis, corner 2 false on
        /// both, corner 3 false on the second.
        /// </summary>
        public void CheckIsolatedStencils()
        {
            int intA, o0, o1;
            CFDStencil si;
            for (int d = 0; d < 3; d++)
            {
                for (int use0 = 0; use0 < 2; use0++)
                {
                    intA = d * 2 + use0;
                    if (FaceLoops[intA])
                    {
                        o0 = otherAxes[d, 0];
                        o1 = otherAxes[d, 1];
                        si = GetFaceNode(intA, 0).Stencil;
                        if (si.Isolated != null)
                        {
                            si.SetIsolatedToFalse(o0, true);
                            si.SetIsolatedToFalse(o1, true);
                        }
                        si = GetFaceNode(intA, 1).Stencil;
                        if (si.Isolated != null)
                        {
                            si.SetIsolatedToFalse(o0, false);
                            si.SetIsolatedToFalse(o1, true);
                        }
                        si = GetFaceNode(intA, 2).Stencil;
                        if (si.Isolated != null)
                        {
                            si.SetIsolatedToFalse(o0, false);
                            si.SetIsolatedToFalse(o1, false);
                        }
                        si = GetFaceNode(intA, 3).Stencil;
                        if (si.Isolated != null)
                        {
                            si.SetIsolatedToFalse(o0, true);
                            si.SetIsolatedToFalse(o1, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// External nodes only unless externalNodesOnly is false.
        /// </summary>
        internal float GetNodeAverage(Func<CFDNode, float> getValue, bool externalNodesOnly = true)
        {
            return GetNodeAverage(getValue,
                n => (externalNodesOnly) ? n.IsExternal : true);
        }

        internal float GetVolumeAverage(Func<CFDNode, float> getValue, bool externalNodesOnly = true)
        {
            return GetVolumeAverage(getValue,
                n => (externalNodesOnly) ? n.IsExternal : true);
        }

        /// <summary>
        /// Assesses the maximum range recorded in this voxel between two nodes in the direction of direction.
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public float GetMaxRange(Func<CFDNode, float> getValue, int direction, bool requireConnection = false)
        {
            // −1 means no qualifying pair was found in this voxel or any descendant.
            float maxRange = -1;
            GetMaxRangeRecursive(getValue, direction, requireConnection, ref maxRange);

            return maxRange;
        }

        /// <summary>
        /// Largest absolute difference of getValue between the ends of any edge along direction,
        /// over this voxel and all descendants. At least one end must be external; an internal end
        /// is swapped for the other end's stencil neighbour on the axis, and the pair is skipped
        /// when that is absent or internal. Example: end values 3 and 7 give a range of 4.
        /// </summary>
        private void GetMaxRangeRecursive(Func<CFDNode, float> getValue, int direction, bool requireConnection, ref float maxRange)
        {
            float newRange;
            CFDNode nPlus, nMinus;

            for (int i = 0; i < 4; i++) //also should be all nodes in a given direction 
            {
                // With requireConnection, only edges marked by DetermineEdgeConnection count, so
                // it has to run first; otherwise every entry is false and all edges are skipped.
                if (!requireConnection || EdgesConnected[direction, i])
                {
                    nPlus = Nodes[plusNodes[direction, i]];
                    nMinus = Nodes[minusNodes[direction, i]];
                    if (nPlus.IsExternal || nMinus.IsExternal)
                    {
                        if (!nPlus.IsExternal)
                        {
                            nPlus = nMinus.Stencil.GetPlusNode(direction);
                            if (nPlus == null)
                            {
                                continue;
                            }

                            if (!nPlus.IsExternal)
                                continue;
                        }

                        if (!nMinus.IsExternal)
                        {
                            nMinus = nPlus.Stencil.GetMinusNode(direction);
                            if (nMinus == null)
                            {
                                continue;
                            }

                            if (!nMinus.IsExternal)
                                continue;
                        }

                        newRange = getValue(nPlus) - getValue(nMinus);
                        if (newRange < 0)
                        {
                            newRange = -newRange;
                        }

                        if (newRange > maxRange) maxRange = newRange;
                    }
                }
            }

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        child.GetMaxRangeRecursive(getValue, direction, requireConnection, ref maxRange);
                    }
                }
            }
        }

        /// <summary>
        /// Matched by reference between each triangle's mesh and the inflow's entity.
        /// </summary>
        internal bool Contains(Inflow inflow)
        {
           return ContainedObjects != null  && 
                ContainedObjects.Any(t => ReferenceEquals(t.Mesh, inflow.InflowEntity));
        }

        /// <summary>
        /// null when the point is outside the voxel box; inside it, the first external node whose
        /// stencil contains the point gives the answer, and false when none does.
        /// </summary>
        internal bool? IsPointExternal(Point3F p)
        {
            if (ContainsPoint(p))
            {
                foreach (var node in GetAllExternalNodes())
                {
                    if (node.Stencil.ContainsPoint(p, false, false))
                    {
                        return node.IsExternal;
                    }
                }

                return false;
            }

            return null;
        }

        /// <summary>
        /// Entities from the base are moved into the global coordinate system through the
        /// simulation's wrapper.
        /// </summary>
        internal override void GetEntities(List<Entity> EntityList, bool wireFrame = true)
        {
            base.GetEntities(EntityList, wireFrame);
            Root.AssociatedSimulation.AssociatedWrapper.TransformEntitiesToGlobalSystem(EntityList);
        }
    }
}
