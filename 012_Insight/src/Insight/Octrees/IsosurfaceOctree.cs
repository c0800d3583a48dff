/*
 * Builds a scalar-valued octree that copies the refinement of a CFD octree and then refines
 * further wherever the iso level is crossed. The constructor first creates level 0 over the CFD
 * bounds with the CFD's i/j/k counts. It then replays the CFD split history level by level, links
 * each voxel to its CFD counterpart and samples ValueFunc at every node. At most two DivideVoxels
 * passes follow: each marks axes where the values around an edge or face mid node straddle
 * IsoLevel, splits those voxels, and fills the new nodes by averaging valued neighbours along an
 * axis. Node Flag is shared scratch state that the value-setting steps leave false when they
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreLinq;

namespace Insight.Octrees
{
    /// <summary>
	/// Represents an octree used to build an isosurface from a CFD octree.
	/// </summary>
	internal class IsosurfaceOctree : NodeOctree<IsosurfaceNode, IsosurfaceEdge, IsosurfaceFace, IsosurfaceVoxel, object, IsosurfaceOctree>
    {
        /// <summary>
        /// Source CFD octree. Its levels, split history, grid lines and root voxel are read during
        /// construction, and Clear sets it to null.
        /// </summary>
        internal CFDOctree DataOctree { get; set; }

        // Delegate returning the value to be used for the Octree
        internal Func<CFDNode, float> ValueFunc { get; set; }
        /// <summary>
        /// Threshold for SplitOnNode. The comparisons are strict, so a node value exactly equal to
        /// it counts as a crossing.
        /// </summary>
        internal float IsoLevel { get; set; }

        // Hides base Settings with the isosurface settings.
        private IsosurfaceOctreeSettings settings;
        /// <summary>
        /// The setter stores the same object in the typed field and in base.Settings, so a MaxLevel
        /// change made here is also seen by the base octree code.
        /// </summary>
        internal new IsosurfaceOctreeSettings Settings
        {
            get { return settings; }
            set { settings = value; base.Settings = value; }
        }

        public IsosurfaceOctree()
        {
            // The parameterless constructor only installs default settings. The full constructor
            // chains through it, so Settings exists before MaxLevel is written.
            Settings = new IsosurfaceOctreeSettings();
        }

        internal IsosurfaceOctree(CFDOctree dataOctree, Func<CFDNode, float> func, float isoLevel)
            : this(dataOctree, func, isoLevel, dataOctree.Settings.MaxLevel) { }


        /// <summary>
        /// Initializes and creates a new instance of an octree based on the CFD octree.
        /// </summary>
        /// <param name="dataOctree"></param>
        /// <param name="func"></param>
        /// <param name="isoLevel"></param>
        /// <param name="maxLevel"></param>
        internal IsosurfaceOctree(CFDOctree dataOctree, Func<CFDNode, float> func, float isoLevel, int maxLevel)
            : this()
        {
            this.DataOctree = dataOctree;
            this.ValueFunc = func;
            this.IsoLevel = isoLevel;

            // The root voxel is created before Create and linked to the CFD root voxel. This
            // matters because voxel construction and node positioning read Root.DataOctree, which
            // was assigned just above.
            Voxel = new IsosurfaceVoxel() { Root = this, AssociatedVoxel = dataOctree.Voxel };
            // With MaxLevel set to 1 during Create, DivideCondition (Level.NumLevel < MaxLevel)
            // allows only level 0 voxels to divide. This leaves levels 0 and 1, and
            // DivideOctreeByArray expects those two levels to exist when it adds level 2 onward.
            Settings.MaxLevel = 1;
            Create(dataOctree.Settings.MinPoint, dataOctree.Settings.MaxPoint, false);

            // The real maximum is restored before the CFD splits are replayed, because
            // DivideOctreeByArray sizes its levels from it.
            Settings.MaxLevel = maxLevel;

            // Mimic the CFDOctree structure
            MimicCFDOctree();

            // Associate the CFD voxels
            Voxel.AssociateVoxelRecursive(DataOctree.Voxel);

            // Values are sampled only after association, because SetNodeValuesRecursive reads
            // AssociatedVoxel.Nodes.
            SetInitialValues();

            // Divide the voxels
            for (int i = 0; i < 2; i++)
            {
                // There are at most two refinement passes. The loop stops early as soon as a pass
                // splits nothing.
                if (!DivideVoxels())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Flattens the CFD split history into one slot per voxel for levels 1 to MaxLevel-1, in
        /// each level's voxel order. Each slot holds that voxel's SplitProcess array, or null.
        /// numVoxelsOnLevel keeps the per-level counts so the reader can compute offsets. For
        /// example, counts {8, 20} put level 1 voxels in slots 0 to 7 and level 2 voxels in slots 8
        /// to 27.
        /// </summary>
        private void MimicCFDOctree()
        {
            int[] numVoxelsOnLevel = new int[DataOctree.Settings.MaxLevel - 1];
            int[][] levelStructure;
            for (int i = 1; i < DataOctree.Settings.MaxLevel; i++)
            {
                numVoxelsOnLevel[i - 1] = DataOctree.Levels[i].Voxels.Count;
            }
            levelStructure = new int[numVoxelsOnLevel.Sum()][];
            int curNum = 0;
            for (int i = 1; i < DataOctree.Settings.MaxLevel; i++)
            {
                var curLevel = DataOctree.Levels[i];
                for (int j = 0; j < curLevel.Voxels.Count; j++)
                {
                    var split = curLevel.Voxels[j].SplitProcess;
                    if (split != null)
                    {
                        levelStructure[curNum + j] = split.ToArray();
                    }
                }
                // Advances the offset to where the next level's slots begin.
                curNum += numVoxelsOnLevel[i - 1];
            }

            DivideOctreeByArray(levelStructure, numVoxelsOnLevel);

            // The node list is rebuilt after all replayed splits, because the splits create new
            // nodes.
            CreateAllNodesList(false);
        }

        // Returns the level 0 dimensions of the CFD octree.
        internal override (int, int, int) SetLevel0Children(Level<IsosurfaceVoxel, IsosurfaceFace, object, IsosurfaceOctree> level)
        {
            // Level 0 gets the CFD's grid counts so that voxel index n refers to the same cell in
            // both trees. ConstructVoxel's grid-line lookups and AssociateVoxelRecursive both
            // depend on this.
            return (DataOctree.Levels[0].ni, DataOctree.Levels[0].nj, DataOctree.Levels[0].nk);
        }

        /// <summary>
        /// Uses the array of the splitting structure of the CFD Octree to divide the IsosurfaceOctree
        /// </summary>
        /// <param name="levelStructure"></param>
        /// <param name="numVoxelsOnLevel"></param>
        internal void DivideOctreeByArray(int[][] levelStructure, int[] numVoxelsOnLevel)
        {
            // Empty levels 2 to MaxLevel are added up front, because splitting a level i voxel
            // places its children in level i+1.
            for (int i = 2; i <= Settings.MaxLevel; i++)
            {
                Levels.Add(new Level<IsosurfaceVoxel, IsosurfaceFace, object, IsosurfaceOctree>(i, new Maths.Vector3F(), this));
            }
            int index = 0;
            for (int i = 1; i < Settings.MaxLevel; i++)
            {
                // Level i's voxel list is built only after level i-1 has been divided. Its order
                // must match the CFD level's order for index + j to select the right split array.
                Levels[i].CreateVoxelList();
                for (int j = 0; j < Levels[i].Voxels.Count; j++)
                {
                    var mainVoxel = Levels[i].Voxels[j];
                    var splitProcess = levelStructure[index + j];
                    if (splitProcess != null)
                    {
                        // Children of the replayed split go into level i+1.
                        mainVoxel.DivideBySplitProcess(splitProcess, i + 1);
                    }
                }
                index += numVoxelsOnLevel[i - 1];
            }
            // The deepest level is never divided here, so its voxel list is built once at the end.
            Levels[Settings.MaxLevel].CreateVoxelList();
        }

        /// <summary>
        /// Calculates node values for the first level to start with
        /// </summary>
        internal void SetInitialValues()
        {
            // Flags are cleared first so each shared node is sampled exactly once, by the first
            // voxel that reaches it. They are cleared again afterwards so later passes start
            // clean.
            SetAllNodeFlags(false);
            Voxel.SetNodeValuesRecursive(ValueFunc);
            SetAllNodeFlags(false);
        }

        /// <summary>
        /// Returns true if the iso level is crossed around the given mid node in the given direction
        /// </summary>
        /// <param name="midNode">Mid node</param>
        /// <param name="d">Direction</param>
        /// <returns></returns>
        internal bool SplitOnNode(IsosurfaceNode midNode, int d)
        {
            // Looks at the three nodes start, mid and end along axis d, and returns false if any
            // of them or their edges are missing. With IsoLevel 0.5, values 0.2, 0.4, 0.7 give
            // true; 0.6, 0.8, 0.9 give false; any value of exactly 0.5 gives true.
            if (midNode != null)
            {
                IsosurfaceEdge minusEdge = midNode.GetMinusEdge(d);
                IsosurfaceEdge plusEdge = midNode.GetPlusEdge(d);
                if (minusEdge != null && plusEdge != null)
                {
                    IsosurfaceNode startNode = minusEdge.StartNode;
                    IsosurfaceNode endNode = plusEdge.EndNode;
                    if (startNode != null && endNode != null)
                    {
                        if ((startNode.Value < IsoLevel && midNode.Value < IsoLevel && endNode.Value < IsoLevel) ||
                            (startNode.Value > IsoLevel && midNode.Value > IsoLevel && endNode.Value > IsoLevel))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        internal bool DivideVoxels()
        {
            bool hasDivided = false;
            // The undivided voxels are snapshotted once, so marking in one direction does not
            // change the set examined for the others.
            List<IsosurfaceVoxel> undividedVoxels = GetUndividedVoxels().ToList();
            for (int d = 0; d < 3; d++)
            {
                // Only voxels with a finer edge along d are checked, since only those have a mid
                // node on such an edge to test.
                foreach (IsosurfaceVoxel v in undividedVoxels.Where(v => v.HasSplitEdges(d)).ToList())
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // First check if an edge is split within the voxel
                        // The division will be proceeded in normal axis direction
                        if (v.EdgeIsSplit(d, i))
                        {
                            var edge = v.GetEdge(d, i);
                            var midNode = v.GetEdgeMidNode(d, i);
                            if (SplitOnNode(midNode, d))
                            {
                                // The first crossing is enough to mark this axis. The other edges
                                // are skipped.
                                v.DirectionsToAdapt[d] = true;
                                break;
                            }
                        }
                    }
                    if (!v.DirectionsToAdapt[d])
                    {
                        // If no edge is split, check the face split condition for which directions to divide
                        // The division will be in all directions EXCEPT the face normal direction.
                        for (int fd = 0; fd < 3; fd++)
                        {
                            if (fd != d)
                            {
                                // The mid nodes of both faces normal to fd are tested along axis
                                // d. A missing mid node returns false.
                                if (SplitOnNode(v.GetFaceMidNode(fd, true), d) || SplitOnNode(v.GetFaceMidNode(fd, false), d))
                                {
                                    v.DirectionsToAdapt[d] = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The current node list is kept so that nodes created by the splits can be found by
            // set difference after the list is rebuilt.
            List<IsosurfaceNode> origNodes = AllNodes;

            // Level 0 is skipped. A marked voxel on level i splits into level i+1.
            for (int i = 1; i < Levels.Count; i++)
            {
                foreach (IsosurfaceVoxel curVoxel in Levels[i].Voxels)
                {
                    if (curVoxel.AnyDirectionsToAdaptTrue())
                    {
                        curVoxel.Split(i + 1);
                        hasDivided = true;
                    }
                }
            }
            // If nothing was split, the tree is unchanged and refinement ends.
            if (!hasDivided) return false;

            CreateVoxelLists();
            CreateAllNodesList(false);

            // Calculate new node values
            var newNodes = AllNodes.Except(origNodes).ToList();

            // Existing nodes are marked as valued and new nodes as unknown, ready for the
            // averaging sweep.
            SetAllNodeFlags(true);
            newNodes.ToList().ForEach(n => n.Flag = false);
            int count1 = 0, count2 = 0;
            // Each sweep gives an unknown node the mean of its two one-edge neighbours on the
            // first axis where both are valued; for example, neighbours 1.0 and 3.0 give 2.0.
            // Sweeps repeat so values spread, for instance from edge mid nodes to a face centre.
            // The loop stops when every new node is valued or a sweep adds none, and any node
            // still unvalued keeps its existing Value.
            while (count2 < newNodes.Count)
            {
                count1 = newNodes.Count(n => n.Flag);

                foreach (var newNode in newNodes.Where(n => !n.Flag))
                {
                    for (int d = 0; d < 3; d++)
                    {
                        IsosurfaceEdge plusEdge = newNode.GetPlusEdge(d);
                        IsosurfaceEdge minusEdge = newNode.GetMinusEdge(d);
                        if (plusEdge != null && minusEdge != null)
                        {
                            IsosurfaceNode nodePlus = plusEdge.EndNode, nodeMinus = minusEdge.StartNode;
                            if (nodePlus.Flag && nodeMinus.Flag)
                            {
                                newNode.Value = 0.5f * (nodePlus.Value + nodeMinus.Value);
                                newNode.Flag = true;
                                break;
                            }
                        }
                    }
                }
                count2 = newNodes.Count(n => n.Flag);
                if (count2 == count1)
                {
                    break;
                }
            }
            // Flags are left false for the next pass.
            SetAllNodeFlags(false);

            // Edges are rebuilt after the splits and value filling so that links broken by the new
            // nodes are restored.
            RecreateVoxelEdges();

            // Marks are cleared so the next pass starts from scratch.
            ForAllVoxels(v => v.ResetAdaption());

            return true;
        }

        /// <summary>
        /// Rebuilds edges from the finest level down to level 1, passing ifNullOnly through so that
        /// CreateEdges can be limited to filling gaps.
        /// </summary>
        internal void RecreateVoxelEdges(bool ifNullOnly = false)
        {
            // Re-create edges of all new divided voxels
            for (int i = Levels.Count - 1; i > 0; i--)
            {
                foreach (IsosurfaceVoxel curVoxel in Levels[i].Voxels)
                {
                    curVoxel.CreateEdges(ifNullOnly);
                }
            }
        }

        internal override void Clear()
        {
            // Drops the reference to the CFD octree before the base class clears the rest.
            this.DataOctree = null;
            base.Clear();
        }
    }
}
