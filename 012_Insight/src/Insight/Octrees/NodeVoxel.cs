/*
 * Builds and queries the node-based voxels of an octree. Each voxel holds eight corner nodes
 * indexed i + 2j + 4k, with 0 the minimum corner and 7 the maximum, and the tables below pair
 * these corners into the twelve edges and six faces. When a voxel is refined, ConnectVoxels lays
 * out a grid of nodes for the children and fills it from the parent's corners, its faces' mid
 * nodes and nodes already reachable along existing edges. It then links neighbouring nodes with
 * edges tagged by level, gives each child its eight corners and positions any nodes that are new.
 * Because children share these node objects, split edges and faces carry extra mid nodes, and the
 * min/max, averaging and matching queries walk those mid nodes. The remaining methods interpolate
 * node values, measure how much of a triangle falls inside the voxel and test plane intersection
 * against the box spanned by corners 0 and 7.
 */
namespace Insight.Octrees
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using Insight.Common;
    using Insight.Maths;
    using Sutherland;
    using System.Windows;
    using Point = System.Windows.Point;

    /// <summary>
    /// A class for holding the octree node voxel.
    /// A node voxel is a specific implementation of a voxel that conatins an array of 8 nodes.
    /// </summary>
    public abstract class NodeVoxel<N, E, F, V, C, O> : BaseVoxel<V, F, C, O>
        where N : BaseVoxelNode<N, E>, new()
        where E : BaseVoxelEdge<E, N>, new()
        where F : NodeFace<N, E, F, V, C, O>, new()
        where V : NodeVoxel<N, E, F, V, C, O>, new()
        where O : NodeOctree<N, E, F, V, C, O>, new()
    {
        internal override O Root { get; set; }

        /// <summary>
        /// Corner nodes in i + 2j + 4k order; the setter swaps in a whole new array rather than
        /// copying entries.
        /// </summary>
        internal N[] Nodes
        {
            get => nodes;
            set
            { nodes = value; }
        }

        /// <summary>
        /// MinPoint and MaxPoint read corners 0 and 7, so both must exist before any geometry
        /// query; ConstructVoxel and AssignPositionToNodes are the methods here that create them.
        /// </summary>
        internal override Point3F MinPoint => Nodes[0].Position;

        internal override Point3F MaxPoint => Nodes[7].Position;

        private N[] nodes = new N[8];

        /// <summary>
        /// A constructor for a NodeVoxel object.
        /// </summary>
        protected NodeVoxel()
        { }

        /// <summary>
        /// Row d lists the four corners on the low side of axis d (x, y, z), so minusNodes[d, j]
        /// and plusNodes[d, j] are the two ends of the j-th edge parallel to axis d; for example d
        /// = 1, j = 0 pairs corner 0 with corner 2.
        /// </summary>
        internal static int[,] minusNodes = new int[,]
        {
            {0,2,4,6},
            {0,1,4,5},
            {0,1,2,3},
        };

        /// <summary>
        /// High-side counterpart of minusNodes: row d holds the corners whose bit for axis d (1 for
        /// x, 2 for y, 4 for z) is set, in matching column order so each column forms an edge pair.
        /// </summary>
        internal static int[,] plusNodes = new int[,]
        {
            {1,3,5,7},
            {2,3,6,7},
            {4,5,6,7},
        };

        // Contains the nodes of each face.

        internal static int[,] FaceNodes = new int[,]
        {
            {0,2,4,6},
            {1,3,5,7},
            {0,1,4,5},
            {2,3,6,7},
            {0,1,2,3},
            {4,5,6,7},
        };

        /// <summary>
        /// Same faces as FaceNodes (0/1 low/high x, 2/3 y, 4/5 z) with the last two corners
        /// swapped, so the nodes go round the face in a cycle instead of row by row; face 4 runs 0,
        /// 1, 3, 2. GetFaceNode and the clip window in OverlappingArea rely on this order.
        /// </summary>
        internal static int[,] FaceNodeCycle = new int[,]
        {
            {0,2,6,4},
            {1,3,7,5},
            {0,1,5,4},
            {2,3,7,6},
            {0,1,3,2},
            {4,5,7,6},
        };

        /// <summary>
        /// Places a new child only when its corner 0 is still missing, so a child that already
        /// received nodes keeps them. At parent level 0 the child number n is unpacked row-major,
        /// e.g. ni = nj = 2 (ninj = 4) and n = 5 give k = 1, j = 0, i = 1; deeper levels look i, j,
        /// k up in the StandardMap tables. Only corners 0 and 7 are created, one parent step apart,
        /// which is enough for MinPoint and MaxPoint.
        /// </summary>
        internal override void ConstructVoxel(V parent, Level<V, F, C, O> level, int n)
        {
            if (Nodes[0] == null)
            {
                int i, j, k;

                if (parent.Level.NumLevel == 0)
                {
                    k = n / parent.Level.ninj;
                    j = (n - k * parent.Level.ninj) / parent.Level.ni;
                    i = n - j * parent.Level.ni - k * parent.Level.ninj;
                }
                else
                {
                    i = StandardMapI[n];
                    j = StandardMapJ[n];
                    k = StandardMapK[n];
                }

                Nodes[0] = new N() { Position = new Point3F(parent.MinPoint.X + i * parent.Level.StandardStep.X, parent.MinPoint.Y + j * parent.Level.StandardStep.Y, parent.MinPoint.Z + k* parent.Level.StandardStep.Z) };
                Nodes[7] = new N() { Position = Nodes[0].Position + parent.Level.StandardStep };
            }
            base.ConstructVoxel(parent, level, n);
        }

        /// <summary>
        /// Builds the shared node grid for this voxel's children. Order matters: InheritNodes must
        /// fill every slot before CreateNodeConnectivity dereferences them, and AssignNodePositions
        /// only fills nodes whose Position is still null, so inherited nodes keep their
        /// coordinates. Edges are created at level NumLevel + 1, one below this voxel.
        /// </summary>
        internal override void ConnectVoxels()
        {
            // Grid slots are stored i + j(ni+1) + k(ni+1)(nj+1); a 2 x 2 x 2 split needs 27 slots.
            var nodeList = new N[(Level.ni + 1) * (Level.nj + 1) * (Level.nk + 1)];


            // Inherit nodes.
            InheritNodes(nodeList, Level.NumLevel + 1);

            // Creating node connectivity.
            CreateNodeConnectivity(nodeList, Level.NumLevel + 1);

            // Assigning the child nodes to the child voxels.
            AssignNodesToVoxels(nodeList);

            // Assigning Node positions.
            AssignNodePositions(nodeList);

            // Runs last, once every child holds its final nodes.
            RelateVoxelFaces();
        }

        /// <summary>
        /// Gives coordinates to nodes created during this refinement by stepping StandardStep from
        /// MinPoint. The last index on each axis takes MaxPoint's coordinate directly, so the far
        /// layer matches the parent's maximum corner exactly instead of carrying float error from
        /// Min + n * step.
        /// </summary>
        internal virtual void AssignNodePositions(N[] nodeList)
        {
            float x, y, z;
            int idx, rowOffset, layerOffset;

            for (int k = 0; k < Level.nk + 1; k++)
            {
                layerOffset = k * (Level.ni + 1) * (Level.nj + 1);
                // Example: MinPoint.Z = 0, step 0.5 and nk = 2 give z = 0 and 0.5, then MaxPoint.Z
                // itself for k = 2.
                z = k == Level.nk ? MaxPoint.Z : MinPoint.Z + k * Level.StandardStep.Z;

                for (int j = 0; j < Level.nj + 1; j++)
                {
                    rowOffset = j * (Level.ni + 1);
                    y = j == Level.nj ? MaxPoint.Y : MinPoint.Y + j * Level.StandardStep.Y;

                    for (int i = 0; i < Level.ni + 1; i++)
                    {
                        idx = i + rowOffset + layerOffset;
                        // Corner, face and inherited nodes already have positions and are left as
                        // they are.
                        if (nodeList[idx].Position == null)
                        {
                            x = i == Level.ni ? MaxPoint.X : MinPoint.X + i * Level.StandardStep.X;
                            nodeList[idx].Position = new Point3F(x, y, z);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the eight parent corners into the grid slots at the ends of each axis, with
        /// surfHeight the first index of the top layer. For ni = nj = nk = 2 corners 0 to 7 go to
        /// slots 0, 2, 6, 8, 18, 20, 24 and 26, i.e. corner c lands where each of i, j, k is 0 or n
        /// according to the bits of c.
        /// </summary>
        internal void InheritCornerNodes(N[] tempNodes)
        {
            int surfHeight = (Level.ni + 1) * (Level.nj + 1) * Level.nk;

            tempNodes[0] = Nodes[0];
            tempNodes[Level.ni] = Nodes[1];
            tempNodes[(Level.ni + 1) * Level.nj] = Nodes[2];
            tempNodes[(Level.ni + 1) * (Level.nj + 1) - 1] = Nodes[3];
            tempNodes[surfHeight] = Nodes[4];
            tempNodes[surfHeight + Level.ni] = Nodes[5];
            tempNodes[surfHeight + (Level.ni + 1) * Level.nj] = Nodes[6];
            tempNodes[(Level.ni + 1) * (Level.nj + 1) * (Level.nk + 1) - 1] = Nodes[7];
        }

        /// <summary>
        /// Copies the interior nodes of the six faces into the grid, so a child node lying on a
        /// face is the same object the face holds. A face that is not yet split first gets an (a-1)
        /// x (b-1) block of mid nodes, e.g. ni = nj = 2 gives a single mid node on faces 4 and 5.
        /// MidNodes is read row-major with the first index fastest.
        /// </summary>
        internal virtual void RelateFaceNodes(N[] nodeList)
        {
            int start, end;

            // Inheriting the face nodes.
            if (Level.NumLevel == 0)
            {
                // At the top level all six faces are created here; at deeper levels the existing
                // Faces entries are used as they are.
                for (int f = 0; f < 6; f++)
                {
                    Faces[f] = new F();
                }
            }

            if (!Faces[4].IsSplit) Faces[4].CreateMidNodes(Level.ni - 1, Level.nj - 1);
            if (!Faces[2].IsSplit) Faces[2].CreateMidNodes(Level.ni - 1, Level.nk - 1);
            if (!Faces[0].IsSplit) Faces[0].CreateMidNodes(Level.nj - 1, Level.nk - 1);
            if (!Faces[1].IsSplit) Faces[1].CreateMidNodes(Level.nj - 1, Level.nk - 1);
            if (!Faces[3].IsSplit) Faces[3].CreateMidNodes(Level.ni - 1, Level.nk - 1);
            if (!Faces[5].IsSplit) Faces[5].CreateMidNodes(Level.ni - 1, Level.nj - 1);

            // Left/right faces.
            start = Level.kstep + Level.jstep;
            // Faces 0 and 1 are the low and high x faces: their interior nodes start one jstep and
            // one kstep in from the origin, and the high face's slot is jstep - 1 further along
            // the same row.
            end = Level.kstep + Level.jstep + (Level.jstep - 1);
            for (int k = 0; k < Level.nk - 1; k++)
            {
                for (int j = 0; j < Level.nj - 1; j++)
                {
                    nodeList[start + (j * Level.jstep) + (k * Level.kstep)] = Faces[0].MidNodes[j + (k * (Level.nj - 1))];
                    nodeList[end + (j * Level.jstep) + (k * Level.kstep)] = Faces[1].MidNodes[j + (k * (Level.nj - 1))];
                }
            }

            // Front/back faces.
            start = Level.kstep + Level.istep;
            // Faces 2 and 3 are the low and high y faces, starting at istep + kstep; the high face
            // starts ni - 1 slots before the end of the first interior layer, i.e. at i = 1 in
            // that layer's last row.
            end = (2 * Level.kstep) - 1 - (Level.ni - 1);
            for (int k = 0; k < Level.nk - 1; k++)
            {
                for (int i = 0; i < Level.ni - 1; i++)
                {
                    nodeList[start + i + (k * Level.kstep)] = Faces[2].MidNodes[i + (k * (Level.ni - 1))];
                    nodeList[end + i + (k * Level.kstep)] = Faces[3].MidNodes[i + (k * (Level.ni - 1))];
                }
            }

            // Top/bottom faces.
            start = Level.jstep + Level.istep;
            // Faces 4 and 5 are the low and high z faces, filling layer 0 and layer nk at the same
            // i, j offsets.
            end = Level.jstep + Level.istep + (Level.nk * Level.kstep);
            for (int j = 0; j < Level.nj - 1; j++)
            {
                for (int i = 0; i < Level.ni - 1; i++)
                {
                    nodeList[start + i + (j * Level.jstep)] = Faces[4].MidNodes[i + (j * (Level.ni - 1))];
                    nodeList[end + i + (j * Level.jstep)] = Faces[5].MidNodes[i + (j * (Level.ni - 1))];
                }
            }
        }

        /// <summary>
        /// Completes the grid. After the corner and face nodes are placed, every empty slot gets a
        /// new node. The grid is then walked in ascending i, j, k order, and wherever Traverse
        /// returns a node along +i, +j or +k at edgeLevel, that node replaces the next slot and the
        /// placeholder there is dropped. Because slots are visited in ascending order, a replaced
        /// node is visited later itself, so a chain of existing nodes along a line carries through.
        /// </summary>
        internal void InheritNodes(N[] nodeList, int edgeLevel)
        {
            InheritCornerNodes(nodeList);
            RelateFaceNodes(nodeList);

            int i, j, k, idx, ni, nj, nk, istep, jstep, kstep;
            N n, inheritedN;
            for (i = 0; i < nodeList.Length; i++)
            {
                if (nodeList[i] == null)
                {
                    nodeList[i] = new N();
                }
            }

            // A top-level voxel without children walks only a 2 x 2 x 2 block with strides 1, 2
            // and 4; otherwise the full (ni+1)(nj+1)(nk+1) grid is walked.
            if (Level.NumLevel == 0 && Children == null)
            {
                ni = 2;
                nj = 2;
                nk = 2;
            }
            else
            {
                ni = Level.ni + 1;
                nj = Level.nj + 1;
                nk = Level.nk + 1;
            }
            istep = 1;
            jstep = ni;
            kstep = ni * nj;

            for (k = 0; k < nk; k++)
            {
                for (j = 0; j < nj; j++)
                {
                    for (i = 0; i < ni; i++)
                    {
                        idx = i + (j * ni) + (k * ni * nj);
                        n = nodeList[idx];

                        // Edges in the +ve direction.
                        if (i != ni - 1)
                        {
                            inheritedN = n.Traverse(edgeLevel, 0, plus: true);
                            if (inheritedN != null)
                            {
                                nodeList[idx + istep] = inheritedN;
                            }
                        }

                        // Edges in the +ve direction.
                        if (j != nj - 1)
                        {
                            inheritedN = n.Traverse(edgeLevel, 1, plus: true);
                            if (inheritedN != null)
                            {
                                nodeList[idx + jstep] = inheritedN;
                            }
                        }

                        // Edges in the +ve direction.
                        if (k != nk - 1)
                        {
                            inheritedN = n.Traverse(edgeLevel, 2, plus: true);
                            if (inheritedN != null)
                            {
                                nodeList[idx + kstep] = inheritedN;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links each grid node to its neighbours along i, j and k. On each axis the first node
        /// only creates its plus edge, the last only adopts the previous node's plus edge as its
        /// minus edge, and interior nodes do both; the ascending loops ensure the previous node's
        /// plus edge exists before it is read.
        /// </summary>
        internal virtual void CreateNodeConnectivity(N[] nodeList, int edgeLevel)
        {
            int ni, nj, nk, idx, istep, jstep, kstep;
            N n;

            if (Level.NumLevel == 0 && Children == null)
            {
                ni = 2;
                nj = 2;
                nk = 2;
            }
            else
            {
                ni = Level.ni + 1;
                nj = Level.nj + 1;
                nk = Level.nk + 1;
            }

            istep = 1;
            jstep = ni;
            kstep = ni * nj;

            for (int k = 0; k < nk; k++)
            {
                for (int j = 0; j < nj; j++)
                {
                    for (int i = 0; i < ni; i++)
                    {
                        idx = i + (j * ni) + (k * ni * nj);
                        n = nodeList[idx];

                        // Edges in the +ve i direction.
                        if (i == 0)
                        {
                            // An existing plus edge is rebuilt only when it is null or its Level
                            // is below edgeLevel. Example: with edgeLevel 2, a level-1 edge is
                            // replaced by a new level-2 edge to the next grid node, while a
                            // level-2 or level-3 edge is kept.
                            if (n.PlusIEdge == null || n.PlusIEdge.Level < edgeLevel)
                            {
                                n.PlusIEdge = BaseVoxelEdge<E, N>.ConstructEdge(n, nodeList[idx + istep], 0, edgeLevel);
                            }
                        }
                        else if (i == ni - 1)
                        {
                            // The last node on an axis creates no plus edge, because the grid ends
                            // there.
                            n.MinusIEdge = nodeList[idx - istep].PlusIEdge;
                        }
                        else
                        {
                            if (n.PlusIEdge == null || n.PlusIEdge.Level < edgeLevel)
                            {
                                n.PlusIEdge = BaseVoxelEdge<E, N>.ConstructEdge(n, nodeList[idx + istep], 0, edgeLevel);
                            }
                            n.MinusIEdge = nodeList[idx - istep].PlusIEdge;
                        }

                        // Edges in the +ve j direction.
                        if (j == 0)
                        {
                            if (n.PlusJEdge == null || n.PlusJEdge.Level < edgeLevel)
                            {
                                n.PlusJEdge = BaseVoxelEdge<E, N>.ConstructEdge(n, nodeList[idx + jstep], 1, edgeLevel);
                            }
                        }
                        else if (j == nj - 1)
                        {
                            n.MinusJEdge = nodeList[idx - jstep].PlusJEdge;
                        }
                        else
                        {
                            if (n.PlusJEdge == null || n.PlusJEdge.Level < edgeLevel)
                            {
                                n.PlusJEdge = BaseVoxelEdge<E, N>.ConstructEdge(n, nodeList[idx + jstep], 1, edgeLevel);
                            }
                            n.MinusJEdge = nodeList[idx - jstep].PlusJEdge;
                        }

                        // Edges in the +ve k direction.
                        if (k == 0)
                        {
                            if (n.PlusKEdge == null || n.PlusKEdge.Level < edgeLevel)
                            {
                                n.PlusKEdge = BaseVoxelEdge<E, N>.ConstructEdge(n, nodeList[idx + kstep], 2, edgeLevel);
                            }
                        }
                        else if (k == nk - 1)
                        {
                            n.MinusKEdge = nodeList[idx - kstep].PlusKEdge;
                        }
                        else
                        {
                            if (n.PlusKEdge == null || n.PlusKEdge.Level < edgeLevel)
                            {
                                n.PlusKEdge = BaseVoxelEdge<E, N>.ConstructEdge(n, nodeList[idx + kstep], 2, edgeLevel);
                            }
                            n.MinusKEdge = nodeList[idx - kstep].PlusKEdge;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives each child the eight grid nodes at its corners, in the same i + 2j + 4k order, so
        /// neighbouring children receive the same node objects on shared corners. Children are
        /// numbered i + j*ni + k*ninj, and baseidx turns that into the grid index of the child's
        /// minimum corner, i + j(ni+1) + k(ni+1)(nj+1). Example: with ni = nj = nk = 2 the child i
        /// = j = k = 1 is number 7, and its base node is 7 + 1 + 5 = 13.
        /// </summary>
        internal void AssignNodesToVoxels(N[] nodeList)
        {
            int lastRowStart, lastLayerStart, baseidx;

            for (int k = 0; k < Level.nk; k++)
            {
                for (int j = 0; j < Level.nj; j++)
                {
                    for (int i = 0; i < Level.ni; i++)
                    {
                        lastRowStart = i + j * Level.ni;
                        lastLayerStart = lastRowStart + k * Level.ninj;

                        baseidx = lastLayerStart + j + k * (Level.nj + Level.ni + 1);

                        var child = ThisVoxel.Children[lastLayerStart];

                        child.Nodes[0] = nodeList[baseidx];
                        child.Nodes[1] = nodeList[baseidx + Level.istep];
                        child.Nodes[2] = nodeList[baseidx + Level.jstep];
                        child.Nodes[3] = nodeList[baseidx + Level.istep + Level.jstep];
                        child.Nodes[4] = nodeList[baseidx + Level.kstep];
                        child.Nodes[5] = nodeList[baseidx + Level.istep + Level.kstep];
                        child.Nodes[6] = nodeList[baseidx + Level.jstep + Level.kstep];
                        child.Nodes[7] = nodeList[baseidx + Level.istep + Level.jstep + Level.kstep];
                    }
                }
            }
        }

        /// <summary>
        /// Creates any missing corner at the matching corner of the given box, choosing min or max
        /// per axis by the bits of i + 2j + 4k. Corners that already exist keep their node and
        /// position, so this only completes a partly built voxel.
        /// </summary>
        internal void AssignPositionToNodes(Point3F minPoint, Point3F maxPoint)
        {
            int rowOffset, layerOffset, idx;
            float x, y, z;

            for (int k = 0; k < 2; k++)
            {
                z = k == 0 ? minPoint.Z : maxPoint.Z;
                layerOffset = k * 4;

                for (int j = 0; j < 2; j++)
                {
                    y = j == 0 ? minPoint.Y : maxPoint.Y;
                    rowOffset = j * 2;

                    for (int i = 0; i < 2; i++)
                    {
                        idx = i + rowOffset + layerOffset;
                        if (Nodes[idx] == null)
                        {
                            x = i == 0 ? minPoint.X : maxPoint.X;
                            Nodes[idx] = new N() { Position = new Point3F(x, y, z) };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A method to remove the octre node voxel's children.
        /// The contained objects of the children are moved to this voxel.
        /// </summary>
        internal virtual void RemoveChildren()
        {
            // The children's objects go into a fresh list that replaces whatever this voxel held
            // before; null children and null lists are skipped.
            this.ContainedObjects = new List<C>();
            foreach (var child in this.Children)
            {
                if (child != null)
                {
                    if (child.ContainedObjects != null)
                    {
                        this.ContainedObjects.AddRange(child.ContainedObjects);
                    }
                }
            }

            // An object held by several children appears once after Distinct, which uses the
            // objects' default equality; clearing Children then makes this voxel a leaf.
            this.ContainedObjects = this.ContainedObjects.Distinct().ToList();
            this.Children = null;
        }

        internal double GetBoundingRadius()
        {
            // Every voxel on a level reports the same value here, whatever its own extent.
            return this.Level.StandardFullSizeLength;
        }

        internal N[] GetAntiClockwiseNodes(int d, bool plus)
        {
            // Returns the corners of the face normal to axis d, on the high side when plus is
            // true. The table rows are in row order, so reading them as 0, 1, 3, 2 gives a cycle
            // round the face; d = 2 with plus gives 4, 5, 7, 6.
            int[,] nodeReference = plus ? plusNodes : minusNodes;
            var reOrderedNodes = new int[]
            {
                nodeReference[d, 0],
                nodeReference[d, 1],
                nodeReference[d, 3],
                nodeReference[d, 2],
            };

            return new N[]
            {
                Nodes[reOrderedNodes[0]],
                Nodes[reOrderedNodes[1]],
                Nodes[reOrderedNodes[2]],
                Nodes[reOrderedNodes[3]],
            };
        }

        /// <summary>
        /// Appends each leaf's corners once, descending through non-null children. The twelve edge
        /// visits make a leaf's new corners appear in order 0 to 7: edge 0-1 adds 0 and 1, edge 0-2
        /// adds 2, edge 2-3 adds 3, then the vertical edges add 4 to 7. Shared corners are skipped
        /// through the isInOrderedList flag, which is set here but never cleared, so callers must
        /// reset it before another pass.
        /// </summary>
        internal void GetOrderedAllNodes(List<N> orderedNodes)
        {
            if (Children != null && Children.Length > 0)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    if (Children[i] != null)
                    {
                        Children[i].GetOrderedAllNodes(orderedNodes);
                    }
                }
            }
            else
            {
                AddAllNodesAlongEdge(0, 0, orderedNodes);
                AddAllNodesAlongEdge(1, 0, orderedNodes);
                AddAllNodesAlongEdge(0, 1, orderedNodes);
                AddAllNodesAlongEdge(1, 1, orderedNodes);
                AddAllNodesAlongEdge(2, 0, orderedNodes);
                AddAllNodesAlongEdge(2, 1, orderedNodes);
                AddAllNodesAlongEdge(2, 2, orderedNodes);
                AddAllNodesAlongEdge(2, 3, orderedNodes);
                AddAllNodesAlongEdge(0, 2, orderedNodes);
                AddAllNodesAlongEdge(1, 2, orderedNodes);
                AddAllNodesAlongEdge(0, 3, orderedNodes);
                AddAllNodesAlongEdge(1, 3, orderedNodes);
            }
        }


        internal List<N> GetChildNodes()
        {
            // Corner nodes of the direct children only, with shared corners listed once.
            var nodes = new List<N>();
            Array.ForEach(Children, v => nodes.AddRange(v.Nodes));
            return nodes.Distinct().ToList();
        }

        /// <summary>
        /// Returns null for a leaf rather than its own nodes; otherwise gathers the selected
        /// corners of every leaf below. Duplicates from shared corners are removed only here, once,
        /// when distinct is true.
        /// </summary>
        internal List<N> GetDescendentNodes(Func<N, bool> selector, bool distinct)
        {
            if (!HasChildren)
            {
                return null;
            }

            var nodes = new List<N>();
            Array.ForEach(Children, v => v.GetDescendentNodes(nodes, selector, distinct));

            return distinct ? nodes.Distinct().ToList() : nodes;
        }

        /// <summary>
        /// Recursive helper: leaves add their corners that pass selector, and inner voxels defer to
        /// their children. The distinct flag is only passed along.
        /// </summary>
        internal void GetDescendentNodes(List<N> nodeList, Func<N, bool> selector, bool distinct)
        {
            if (!HasChildren)
            {
                nodeList.AddRange(Nodes.Where(n => selector(n)));
            }
            else
            {
                Array.ForEach(Children, v => v.GetDescendentNodes(nodeList, selector, distinct));
            }
        }

        /// <summary>
        /// Adds the two corner ends of one edge; mid nodes on a split edge are not added.
        /// </summary>
        private void AddAllNodesAlongEdge(int direction, int edgeNumber, List<N> orderedNodes)
        {
            AddToOrderedList(Nodes[minusNodes[direction, edgeNumber]], orderedNodes);
            AddToOrderedList(Nodes[plusNodes[direction, edgeNumber]], orderedNodes);
        }

        private void AddToOrderedList(N node, List<N> orderedNodes)
        {
            if (node != null && !node.isInOrderedList)
            {
                orderedNodes.Add(node);
                node.isInOrderedList = true;
            }
        }

        /// <summary>
        /// Minimum of getValue over the corners and every node lying on the twelve edges. Each edge
        /// is walked from its low corner through successive plus edges along axis d, so mid nodes
        /// of split edges count; the walk stops at the high corner or at a missing edge. The high
        /// corner is evaluated separately afterwards because the loop exits before visiting it.
        /// </summary>
        internal virtual float GetMinValue(Func<N, float> getValue)
        {
            var value = float.PositiveInfinity;

            for (var d = 0; d < 3; d++)
            {
                for (var j = 0; j < 4; j++)
                {
                    var pn0 = Nodes[minusNodes[d, j]];
                    var pn1 = Nodes[plusNodes[d, j]];

                    for (var n = pn0; n != pn1;)
                    {
                        var v = getValue(n);
                        if (v < value) value = v;

                        // Following EndNode moves one segment at a time; an edge split once visits
                        // the low corner, then the mid node, then stops at the high corner.
                        var e = n.GetPlusEdge(d);
                        if (e == null) break;

                        n = e.EndNode;
                    }

                    {
                        var v = getValue(pn1);
                        if (v < value) value = v;
                    }
                }
            }


            return value;
        }

        /// <summary>
        /// Mirror of GetMinValue: the same walk over the twelve edges, keeping the largest value
        /// instead.
        /// </summary>
        internal virtual float GetMaxValue(Func<N, float> getValue)
        {
            var value = float.NegativeInfinity;

            for (var d = 0; d < 3; d++)
            {
                for (var j = 0; j < 4; j++)
                {
                    var pn0 = Nodes[minusNodes[d, j]];
                    var pn1 = Nodes[plusNodes[d, j]];

                    for (var n = pn0; n != pn1;)
                    {
                        var v = getValue(n);
                        if (v > value) value = v;

                        var e = n.GetPlusEdge(d);
                        if (e == null) break;

                        n = e.EndNode;
                    }

                    {
                        var v = getValue(pn1);
                        if (v > value) value = v;
                    }
                }
            }


            return value;
        }

        internal float GetNodeAverage(Func<N, float> getValue, Func<N, bool> condition = null)
        {
            // Plain mean over the corners that pass condition, or over all corners when none is
            // given. It returns 0 when no corner qualifies, which looks the same as a true mean of
            // zero.
            if (condition == null) condition = n => true;

            var sum = 0.0f;
            var count = 0;
            for (var i = 0; i < Nodes.Length; i++)
            {
                if (condition(Nodes[i]))
                {
                    sum += getValue(Nodes[i]);
                    count++;
                }
            }

            if (count <= 0) return 0;
            return sum / count;
        }

        internal float GetVolumeAverage(Func<N, float> getValue, Func<N, bool> condition = null)
        {
            // The success flag is discarded, so a voxel with no valid samples reads as 0.
            TryGetVolumeAverage(getValue, out var avg, condition);
            return avg;
        }

        /// <summary>
        /// For an inner voxel, combines the children recursively, weighting each child's average by
        /// its Volume and skipping children that produced no value; it returns false when none did.
        /// Example: children of volume 1 and 3 with averages 2 and 6 give (2 + 18) / 4 = 5.
        /// </summary>
        internal bool TryGetVolumeAverage(Func<N, float> getValue, out float average, Func<N, bool> condition = null)
        {
            if (HasChildren)
            {
                var volume = 0.0f;

                var sum = 0.0f;

                for (var i = 0; i < Children.Length; i++)
                {
                    if (Children[i] != null)
                    {
                        if (Children[i].TryGetVolumeAverage(getValue, out var avg, condition))
                        {
                            var vol = Children[i].Volume();
                            volume += vol;
                            sum += avg * vol;
                        }
                    }
                }

                average = volume > 0 ? sum / volume : 0;
                return volume > 0;
            }
            else
            {
                // Leaf case: a weighted sample of corners (weight 1), edges (weight 2) and faces
                // (weight 4). With every sample valid the weights total 8 + 2*12 + 4*6 = 56, which
                // is the constant in the denominator; each invalid sample subtracts its weight.
                if (condition == null) condition = n => true;

                var nodeSum = 0.0f;

                var edgeSum = 0.0f;

                var faceSum = 0.0f;

                var volumeCount = 8;

                var edgeCount = 12;

                var faceCount = 6;

                var validNodeCount = 0;

                var validEdgeCount = 0;

                var validFaceCount = 0;

                for (var i = 0; i < 8; i++)
                {
                    var n = Nodes[i];
                    if (condition(n))
                    {
                        nodeSum += getValue(n);
                        validNodeCount++;
                    }
                }

                for (var d = 0; d < 3; d++)
                {
                    for (var j = 0; j < 4; j++)
                    {
                        var pn0 = Nodes[minusNodes[d, j]];
                        var pn1 = Nodes[plusNodes[d, j]];

                        // If the first segment from the low corner reaches the high corner, the
                        // edge is unsplit and is sampled from its qualifying end or ends.
                        // Otherwise the node at the end of that first segment, the edge's mid
                        // node, stands in for the whole edge.
                        var e = pn0.GetPlusEdge(d);
                        if (e.EndNode == pn1)
                        {
                            if (condition(pn0) || condition(pn1))
                            {
                                if (condition(pn0) && condition(pn1))
                                {
                                    edgeSum += (0.5f * (getValue(pn0) + getValue(pn1)));
                                }
                                else if (condition(pn0))
                                {
                                    edgeSum += getValue(pn0);
                                }
                                else
                                {
                                    edgeSum += getValue(pn1);
                                }

                                validEdgeCount++;
                            }
                        }
                        else if (condition(e.EndNode))
                        {
                            edgeSum += getValue(e.EndNode);
                            validEdgeCount++;
                        }
                    }
                }

                for (var d = 0; d < 3; d++)
                {
                    for (var l = 0; l < 2; l++)
                    {
                        // Faces index as 2d + l, low then high side of axis d. A face without a
                        // mid node contributes its own area average, a face with one contributes
                        // the mid node's value, and a null face counts as invalid.
                        var ss = Faces[d * 2 + l];
                        if (ss != null)
                        {
                            if (!ss.HasMidNode())
                            {
                                if (ss.TryGetAreaAverage(getValue, out var areaAvg, condition))
                                {
                                    faceSum += areaAvg;
                                    validFaceCount++;
                                }
                            }
                            else
                            {
                                if (condition(ss.GetMidNode()))
                                {
                                    faceSum += getValue(ss.GetMidNode());
                                    validFaceCount++;
                                }
                            }
                        }
                    }
                }

                var validCount = validNodeCount + validEdgeCount + validFaceCount;
                // Example: all samples valid and equal to c give (8c + 24c + 24c) / 56 = c; if one
                // corner fails, its value leaves the numerator and the denominator becomes 55.
                average = validCount > 0 ? (nodeSum + 2 * edgeSum + 4 * faceSum) / ((56 - (volumeCount - validNodeCount)) - 2 * (edgeCount - validEdgeCount) - 4 * (faceCount - validFaceCount)) : 0;
                return validCount > 0;
            }
        }

        internal float InterpolateFromNodes(Point3F p, Func<N, float> getValue)
        {
            // Single-value form: wraps getValue in a one-element list and returns the only result.
            return InterpolateFromNodes(p.X, p.Y, p.Z, new List<Func<N, float>> { getValue })[0];
        }
        internal List<float> InterpolateFromNodes(Point3F p, List<Func<N, float>> getValues)
        {
            return InterpolateFromNodes(p.X, p.Y, p.Z, getValues);
        }

        /// <summary>
        /// Trilinear interpolation from the eight corners. tx, ty and tz are the point's fractions
        /// of the box along each axis; values are blended along x for the pairs 0-1, 2-3, 4-5 and
        /// 6-7, then along y, then along z. At the centre all fractions are 0.5 and the result is
        /// the mean of the corners. Fractions are not clamped, so points outside the box
        /// extrapolate, and each function in getValues gets its own result in the same order.
        /// </summary>
        internal virtual List<float> InterpolateFromNodes(float x, float y, float z, List<Func<N, float>> getValues)
        {
            var pmax = MaxPoint;
            var pmin = MinPoint;

            var tx = (x - pmin.X) / (pmax.X - pmin.X);
            var ty = (y - pmin.Y) / (pmax.Y - pmin.Y);
            var tz = (z - pmin.Z) / (pmax.Z - pmin.Z);

            var result = new List<float>(getValues.Count);

            for (var ig = 0; ig < getValues.Count; ig++)
            {
                var getValue = getValues[ig];
                var v00 = getValue(Nodes[0]) * (1.0f - tx) + getValue(Nodes[1]) * tx;
                var v10 = getValue(Nodes[2]) * (1.0f - tx) + getValue(Nodes[3]) * tx;
                var v01 = getValue(Nodes[4]) * (1.0f - tx) + getValue(Nodes[5]) * tx;
                var v11 = getValue(Nodes[6]) * (1.0f - tx) + getValue(Nodes[7]) * tx;

                var v0 = v00 * (1.0f - ty) + v10 * ty;
                var v1 = v01 * (1.0f - ty) + v11 * ty;

                result.Add(v0 * (1.0f - tz) + v1 * tz);
            }

            return result;
        }

        /// <summary>
        /// Blends each pair of opposite faces linearly by the point's fraction across the voxel
        /// (faces 0/1 by x, 2/3 by y, 4/5 by z) and returns the mean of the three blends; each face
        /// interpolates the point on its own.
        /// </summary>
        internal virtual float InterpolateFromFaces(Point3F point, Func<N, float> getValue)
        {
            var pmax = MaxPoint;
            var pmin = MinPoint;

            var tx = (point.X - pmin.X) / (pmax.X - pmin.X);
            var ty = (point.Y - pmin.Y) / (pmax.Y - pmin.Y);
            var tz = (point.Z - pmin.Z) / (pmax.Z - pmin.Z);

            var v0 = (1 - tx) * Faces[0].Interpolate(point, getValue) + tx * Faces[1].Interpolate(point, getValue);
            var v1 = (1 - ty) * Faces[2].Interpolate(point, getValue) + ty * Faces[3].Interpolate(point, getValue);
            var v2 = (1 - tz) * Faces[4].Interpolate(point, getValue) + tz * Faces[5].Interpolate(point, getValue);

            return ((v0 + v1 + v2) / 3);
        }

        internal void SetAllNodeFlags(bool value, bool recursive = false)
        {
            // Sets Flag on the eight corners and, when recursive is true, on every descendant's
            // corners, skipping null children.
            for (var i = 0; i < 8; i++) Nodes[i].Flag = value;
            if (recursive && Children != null)
            {
                foreach (var child in Children) child?.SetAllNodeFlags(value, true);
            }
        }

        /// <summary>
        /// For each of the twelve edges, sets the flag on the segment leaving the low corner and on
        /// the segment arriving at the high corner. On an unsplit edge both are the same edge;
        /// inner segments of an edge split more than once keep their flag.
        /// </summary>
        internal void SetAllEdgeFlags(bool value)
        {
            for (var d = 0; d < 3; d++)
            {
                for (var j = 0; j < 4; j++)
                {
                    var e = Nodes[minusNodes[d, j]].GetPlusEdge(d);
                    if (e != null) e.Flag = value;

                    e = Nodes[plusNodes[d, j]].GetMinusEdge(d);
                    if (e != null) e.Flag = value;
                }
            }
        }

        internal float GetEdgeLength(int direction)
        {
            // Extent of the voxel along one axis, using the same point indexer (0, 1, 2) as
            // OverlappingArea.
            return MaxPoint[direction] - MinPoint[direction];
        }

        internal double MinEdgeLength()
        {
            return Utilities.Min3(MaxPoint.X - MinPoint.X, MaxPoint.Y - MinPoint.Y, MaxPoint.Z - MinPoint.Z);
        }

        /// <summary>
        /// Picks the corner in the same octant as the point: an axis fraction above 0.5 selects the
        /// high side and sets bit 1, 2 or 4. Example: fractions 0.7, 0.2 and 0.9 give 1 + 0 + 4,
        /// i.e. corner 5. A fraction of exactly 0.5 goes to the low side, and points outside the
        /// box still map to the corner on their side.
        /// </summary>
        internal N GetNearestNode(float x, float y, float z)
        {
            int localXRelative, localYRelative, localZRelative, localIdx;

            localXRelative = (((x - Nodes[0].Position.X) / (Nodes[7].Position.X - Nodes[0].Position.X)) > 0.5) ? 1 : 0;
            localYRelative = (((y - Nodes[0].Position.Y) / (Nodes[7].Position.Y - Nodes[0].Position.Y)) > 0.5) ? 1 : 0;
            localZRelative = (((z - Nodes[0].Position.Z) / (Nodes[7].Position.Z - Nodes[0].Position.Z)) > 0.5) ? 1 : 0;
            localIdx = localXRelative + (localYRelative * 2) + (localZRelative * 4);

            return Nodes[localIdx];
        }


        /// <summary>
        /// For each of the twelve edges, checks only the first node reached from the low corner. If
        /// that node is not the high corner, the edge is split, and the node is returned when it
        /// lies within eps of the point. Returns null when no such mid node matches.
        /// </summary>
        internal N GetClosestMidNode(float x, float y, float z, float eps = 0.000001f)
        {
            for (var d = 0; d < 3; d++)
            {
                for (var j = 0; j < 4; j++)
                {
                    var pn0 = Nodes[minusNodes[d, j]];
                    var pn1 = Nodes[plusNodes[d, j]];

                    var e = pn0.GetPlusEdge(d);

                    if (MidNodeIsClose(pn0, pn1, e, x, y, z, eps)) return e.EndNode;
                }
            }

            return default(N);
        }


        /// <summary>
        /// True only for a split edge whose first segment ends within eps of the point.
        /// </summary>
        internal bool MidNodeIsClose(N startNode, N endNode, E edge, float x, float y, float z, float eps = 0.000001f)
        {
            return edge != null && edge.EndNode != endNode && (edge.EndNode.IsCloseTo(x, y, z, eps));
        }


        /// <summary>
        /// Looks for an existing node at the point: the corner in the same octant if it is within
        /// eps, otherwise a matching edge mid node, otherwise null. Face and interior nodes are not
        /// searched.
        /// </summary>
        internal virtual N GetMatchingNode(float x, float y, float z, float eps = 0.000001f)
        {
            var n = GetNearestNode(x, y, z);
            if (n.IsCloseTo(x, y, z, eps))
            {
                return n;
            }
            return GetClosestMidNode(x, y, z, eps);
        }

        internal N GetFaceNode(int nface, int n)
        {
            // Returns the n-th corner of face nface in the cyclic order of FaceNodeCycle.
            return Nodes[FaceNodeCycle[nface, n]];
        }

        /// <summary>
        /// Adds a box mesh the size of the voxel for display, translated by MinPoint so that it
        /// covers the voxel's extent, and appends it to the caller's list.
        /// </summary>
        internal override void GetEntities(List<Entity> EntityList, bool wireFrame = true)
        {
            var entityList = new List<Entity>();
            var distance = Vector3F.Subtract(MaxPoint, MinPoint);
            var entity = Mesh.CreateBox(distance.X, distance.Y, distance.Z, meshNatureType.Smooth, meshEdgeStyleType.Sharp);
            entity.LineWeight = 2.0f;
            entityList.Add(entity);
            foreach (var en in entityList)
            {
                en.Translate((double)MinPoint.X, (double)MinPoint.Y, (double)MinPoint.Z);
            }
            EntityList.AddRange(entityList);
        }

        /// <summary>
        /// Collects the leaves under this voxel that intersect the given voxel, pruning any subtree
        /// whose box does not intersect; an inner voxel is never added itself.
        /// </summary>
        internal void GetIntersectingVoxels(V voxel, ref List<V> voxelList)
        {
            if (IntersectsWith(voxel))
            {
                if (this.Children != null)
                {
                    foreach (var childVoxel in this.Children)
                    {
                        childVoxel.GetIntersectingVoxels(voxel, ref voxelList);
                    }
                }
                else
                {
                    voxelList.Add(this as V);
                }
            }
        }

        /// <summary>
        /// Estimates how much of the triangle's area lies inside this voxel. The triangle is
        /// projected onto the coordinate plane across its largest normal component, each triangle
        /// edge is clipped to the voxel's slab along that axis, and the resulting polygon is
        /// clipped against the voxel's projected cross-section with Sutherland-Hodgman. Projection
        /// scales every part of a flat triangle by the same factor, so the clipped-to-projected
        /// area ratio times the true area gives the overlap.
        /// </summary>
        internal double OverlappingArea(InsightTriangle triangle)
        {
            Point[] clip = new Point[4];
            List<Point> intersectionList = new List<Point>(4);
            Point first, last;
            Point p1 = default(Point), p2 = default(Point);
            Point[] trianglePoints = new Point[3];

            var normalT = triangle.GetNormalT(false);
            var absNormalT = (Math.Abs(normalT.Item1), Math.Abs(normalT.Item2), Math.Abs(normalT.Item3));

            var triPoints = triangle.GetPoints();
            Point3D v0 = triPoints.Item1;
            Point3D v1 = triPoints.Item2;
            Point3D v2 = triPoints.Item3;

            // get maximal axes of triangle normal
            int axis1, axis2, axis3;
            // axis3 is the dominant normal axis, and axis1, axis2 are the other two in cyclic
            // order; a normal of (0.1, 0.2, 0.9) gives axis3 = 2 and projection onto x, y. Ties
            // between the largest components fall through to the last branch, axis3 = 1.
            if ((absNormalT.Item3 > absNormalT.Item1) && (absNormalT.Item3 > absNormalT.Item2))
            {
                axis1 = 0; axis2 = 1; axis3 = 2;
            }
            else if ((absNormalT.Item1 > absNormalT.Item2) && (absNormalT.Item1 > absNormalT.Item3))
            {
                axis1 = 1; axis2 = 2; axis3 = 0;
            }
            else
            {
                axis1 = 2; axis2 = 0; axis3 = 1;
            }

            // Find the intercept of the triangle and the nodes.
            trianglePoints[0] = new Point(v0[axis1], v0[axis2]);
            trianglePoints[1] = new Point(v1[axis1], v1[axis2]);
            trianglePoints[2] = new Point(v2[axis1], v2[axis2]);

            var triArea = SutherlandHodgman.GetPolygonArea(trianglePoints);

            // Without a positive projected area the method returns 0 and does no clipping.
            if (triArea > 0.0d)
            {
                Point3D p0, p1_local;
                for (int ei = 0; ei < 3; ei++)
                {
                    bool isInBox = false;
                    if (ei == 0)
                    {
                        p0 = v0; p1_local = v1;
                    }
                    else if (ei == 1)
                    {
                        p0 = v1; p1_local = v2;
                    }
                    else
                    {
                        p0 = v2; p1_local = v0;
                    }

                    // boxDist is how far the edge moves along axis3; t0 and t1 are the parameters
                    // at which the edge crosses the voxel's low and high planes on that axis.
                    double boxDist = p1_local[axis3] - p0[axis3];

                    // An edge with a constant axis3 coordinate is kept whole if it lies within the
                    // slab and dropped otherwise.
                    if (boxDist == 0.0d)
                    {
                        if (Common.Utilities.InRange(p0[axis3], MinPoint[axis3], MaxPoint[axis3]))
                        {
                            p1 = new Point(p0[axis1], p0[axis2]);
                            p2 = new Point(p1_local[axis1], p1_local[axis2]);
                            isInBox = true;
                        }
                    }
                    else
                    {
                        var t0 = (MinPoint[axis3] - p0[axis3]) / boxDist;
                        var t1 = (MaxPoint[axis3] - p0[axis3]) / boxDist;

                        var delta0 = (t0 < t1) ? t0 : t1 ;
                        var delta1 = (t0 < t1) ? t1 : t0 ;

                        // The segment misses the slab when both crossings lie beyond the same end;
                        // otherwise both parameters are clamped to 0..1. Example: p0 at 0 and p1
                        // at 4 on axis3 with a slab from 1 to 2 give t = 0.25 and 0.5, so the part
                        // from a quarter to half of the edge is kept.
                        if (!((delta0 > 1.0d) || (delta1 < 0.0d)))
                        {
                            delta0 = Common.Utilities.Limit(delta0, 0.0d, 1.0d);
                            delta1 = Common.Utilities.Limit(delta1, 0.0d, 1.0d);

                            p1 = new Point(p0[axis1] + delta0 * (p1_local[axis1] - p0[axis1]), p0[axis2] + delta0 * (p1_local[axis2] - p0[axis2]));
                            p2 = new Point(p0[axis1] + delta1 * (p1_local[axis1] - p0[axis1]), p0[axis2] + delta1 * (p1_local[axis2] - p0[axis2]));

                            isInBox = true;
                        }
                    }

                    if (isInBox)
                    {
                        // Clipped segments are chained into one polygon: a start point equal to
                        // the last point, or an end point equal to the first, is not repeated, so
                        // consecutive edges share vertices.
                        if (intersectionList.Count > 0)
                        {
                            first = intersectionList[0];
                            last = intersectionList[intersectionList.Count - 1];

                            if (p1 != last)
                            {
                                intersectionList.Add(p1);
                            }
                            if (p2 != first)
                            {
                                intersectionList.Add(p2);
                            }
                        }
                        else
                        {
                            intersectionList.Add(p1);
                            intersectionList.Add(p2);
                        }
                    }
                }

                // Fewer than three points cannot enclose an area, for example when only one
                // triangle edge reaches the slab.
                if (intersectionList.Count < 3) return 0.0d;

                // The low face normal to axis3, taken in cyclic order and projected onto axis1 and
                // axis2, is the voxel's cross-section rectangle used as the clip window.
                var node0 = FaceNodeCycle[axis3 * 2, 0];
                var node1 = FaceNodeCycle[axis3 * 2, 1];
                var node2 = FaceNodeCycle[axis3 * 2, 2];
                var node3 = FaceNodeCycle[axis3 * 2, 3];

                // Find the area of the mesh's face.
                clip[0] = new Point(Nodes[node0].Position[axis1], Nodes[node0].Position[axis2]);
                clip[1] = new Point(Nodes[node1].Position[axis1], Nodes[node1].Position[axis2]);
                clip[2] = new Point(Nodes[node2].Position[axis1], Nodes[node2].Position[axis2]);
                clip[3] = new Point(Nodes[node3].Position[axis1], Nodes[node3].Position[axis2]);

                var clippedOut = SutherlandHodgman.GetIntersectedPolygon(intersectionList.ToArray(), clip);
                var clippedArea = SutherlandHodgman.GetPolygonArea(clippedOut);

                return (clippedArea / triArea) * triangle.Area();
            }

            return 0.0d;
        }

        /// <summary>
        /// Two-stage test using signed distances. If the centre is farther from the plane than half
        /// the box diagonal, no corner can reach the plane and the test returns false early.
        /// Otherwise any corner on the plane or on the opposite side from the centre, where the
        /// product of signed distances is zero or negative, proves an intersection. A centre lying
        /// exactly on the plane gives a product of 0 and returns true at the first corner.
        /// </summary>
        internal override bool PlaneIntersection(Plane p)
        {
            var center = GetCenterPoint();
            var distanceFromCenterP = Utilities.DistanceFromPlaneToPoint(p, center.Item1, center.Item2, center.Item3, true);
            var halfSize = GetHalfSize();
            if (distanceFromCenterP * distanceFromCenterP > halfSize.Item1 * halfSize.Item1 + halfSize.Item2 * halfSize.Item2 + halfSize.Item3 * halfSize.Item3)
            {
                return false;
            }
            var fullSize = GetFullSize();
            for (var i = 0; i < 8; i++)
            {
                if (Utilities.DistanceFromPlaneToPoint(p, Nodes[i].Position.X, Nodes[i].Position.Y, Nodes[i].Position.Z, true) * distanceFromCenterP <= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
