using Insight.CFD;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using MoreLinq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.Octrees
{
    /// <summary>
    /// Octree over a CFD simulation in which every node keeps one value per adapted simulation in
    /// SimulationValues. Position i in every node's list belongs to the same simulation, so all
    /// nodes must hold lists of equal length. The methods below add or remove the same index on
    /// every node.
    /// </summary>
    public class RiskOctree : NodeOctree<RiskNode, RiskEdge, RiskFace, RiskVoxel, CFDNode, RiskOctree>
    {
        /// <summary>
        /// Also assigns the base class's Settings, so both refer to the same object.
        /// </summary>
        public RiskOctreeSettings Settings { get => settings; set { settings = value; base.Settings = value; } }

        #region Risk Simulation

        /// <summary>
        /// Not serialized, so a deserialized octree has no wrapper until Adapt or the setter
        /// assigns one.
        /// </summary>
        [NonSerialized]
        private CFDSimulationWrapper currentWrapper;
        /// <summary>
        /// Setting the wrapper replaces Settings.Variable with the wrapper's equivalent variable
        /// when one is found, so later value reads match this simulation.
        /// </summary>
        public CFDSimulationWrapper CurrentWrapper { get => currentWrapper; set { currentWrapper = value; if (Settings != null && CurrentWrapper != null)
                {
                    PostVariable pv = CurrentWrapper.GetEquivalentVariable(Settings.Variable, false);
                    if (pv != null)
                    {
                        Settings.Variable = pv;
                    }
                } } }  // For access to SimulationValues information (specifically indices)

        #endregion Risk Simulation

        #region Data Storage

        private RiskOctreeSettings settings = new RiskOctreeSettings();

        internal int Capacity { get; set; }  // Capacity of SimulationValue lists (same for all nodes in this octree)

        #endregion Data Storage

        #region Construction Methods

        public RiskOctree() : base() { }

        /// <summary>
        /// Settings must be non-null here, because the root is created from its MinPoint and
        /// MaxPoint.
        /// </summary>
        internal RiskOctree(RiskOctreeSettings settings = null)
        {
            Settings = settings;

            // Create root
            Voxel = new RiskVoxel { Root = this };
            // OctreeLock is static, so building or adapting any RiskOctree blocks all other
            // instances until it finishes.
            lock (OctreeLock)
                Create(Settings.MinPoint, Settings.MaxPoint, false);
        }



        /// <summary>
        /// Every division test finishes before any voxel divides, so the grandchild count in
        /// SecondaryDivideCondition reads settled flags.
        /// </summary>
        internal override void DivideLevel(Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> currentLevel, Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> newLevel, bool inParallel = true)
        {
            if (currentLevel.Voxels.Count > 0)
            {
                ParallelOptions activeParallelOptions = inParallel ? ProjectOptions.parallelOptions : new ParallelOptions() { MaxDegreeOfParallelism = 1 };  // Allows the user to choose whether to use all cores or only one

                // Each voxel writes only its own flag, so this parallel pass needs no lock.
                Parallel.ForEach(currentLevel.Voxels, activeParallelOptions, v => v.DivideConditionTrue = v.DivideCondition());  // Perform the condition test for each voxel on the level

                // This pass runs on one thread in list order, and it can only cancel a division.
                // Each call may clear a flag that later calls count, so the outcome depends on
                // voxel order.
                if (currentLevel.NumLevel >= 3)
                    foreach (RiskVoxel v in currentLevel.Voxels)
                        if (v.DivideConditionTrue)
                            v.SecondaryDivideCondition();

                Parallel.ForEach(currentLevel.Voxels, activeParallelOptions, v => { if (v.DivideConditionTrue) v.Divide(newLevel); });  // On the basis of the evaluation, divide voxels that require division
            }
        }

        // On level 0 the octree is generally not symmetric
        internal override (int, int, int) SetLevel0Children(Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> level)
        {
            // The smallest half-size sets the cell edge, and each axis gets at least 2 cells. For
            // example, half sizes 10, 5 and 2.5 give 8, 4 and 2 cells. The 1E-10 floor avoids
            // division by zero for a flat box.
            float minHalfSize = Math.Max(Utilities.Min3(level.StandardHalfSize.X, level.StandardHalfSize.Y, level.StandardHalfSize.Z), 1E-10f);
            // Counts are rounded, not truncated. With half sizes 10 and 3, 2 * 10 / 3 = 6.67 gives
            // 7 cells.
            int ni = (int)Math.Round(Math.Max(2d * level.StandardHalfSize.X / minHalfSize, 2d));
            int nj = (int)Math.Round(Math.Max(2d * level.StandardHalfSize.Y / minHalfSize, 2d));
            int nk = (int)Math.Round(Math.Max(2d * level.StandardHalfSize.Z / minHalfSize, 2d));
            return (ni, nj, nk);
        }


        #endregion Construction Methods

        #region Adapting Methods

        internal static object OctreeLock = new object();

        /// <summary>
        /// Makes AdaptionRange one two-hundredth of the variable's span over the simulation, so a
        /// span of 0 to 20 gives 0.1. A zero span gives float.MaxValue, so no voxel divides on
        /// value range.
        /// </summary>
        private void SetAdaptionRange()
        {
            float minValue = Settings.Variable.GetMinValue(CurrentWrapper.Simulation);
            float maxValue = Settings.Variable.GetMaxValue(CurrentWrapper.Simulation);
            int numValues = 200;
            float adaptionRange = (maxValue - minValue) / numValues;
            Settings.AdaptionRange = adaptionRange > 0 ? adaptionRange : float.MaxValue;
        }

        /// <summary>
        /// Adapts the failure map octree onto the given simulation. Values for the new simulation are added without removal from the other simulations.
        /// </summary>
        /// <param name="simulation">The simulation to run the adaption for</param>
        internal void Adapt(CFDSimulationWrapper simulation)
        {
            // Setting the wrapper also swaps Settings.Variable for this simulation's equivalent
            // before any value is read.
            CurrentWrapper = simulation;

            // A crashed simulation is skipped. A sleeping one is woken for post-processing and put
            // back into its previous state at the end.
            bool wasAsleep = !CurrentWrapper.IsAwake;
            // Captured before waking, so the state can be put back at the end.
            SimulationState oldState = CurrentWrapper.State;
            if (!CurrentWrapper.IsCrashed)
            {
                if (wasAsleep)
                    CurrentWrapper.SetState(SimulationState.AwakeForPost, true, false);  // We are about to do some post-processing on the underlying simulation, so wake the simulation if need be
                // The previous lock state is restored afterwards rather than cleared.
                bool lockState = CurrentWrapper.LockState;
                CurrentWrapper.LockState = true;  // Lock the sim to make sure that all of the post calls succeed

                lock (OctreeLock)
                {
                    // Must run before any DivideCondition call, because that test compares against
                    // AdaptionRange.
                    SetAdaptionRange();
                    // Set up the contained object list at level zero
                    Voxel.ContainedObjects.AddRange(CurrentWrapper.Simulation.Octree.AllNodes.Where(n => n.isSolverNode));

                    // Recursively populate the following levels (wherein nodes occur multiple times)
                    Voxel.RecursivePopulateContainedObjects();

                    // Continue to populate octree levels (tree form continues directly through the simulation referenced)
                    for (int currentLevelNum = 0; currentLevelNum < Settings.MaxLevel; currentLevelNum++)
                    {
                        if (Levels[currentLevelNum] == null) break;  // stop when we reach unstructured part of octree

                        // A level is appended only when a voxel on the deepest level will divide,
                        // so Divide always has a target level.
                        if (currentLevelNum == Levels.Count - 1)  // If deepest level has a voxel satisfying the division condition
                            if (Levels[currentLevelNum].Voxels.Any(v => v.DivideCondition()))
                            {
                                Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> newLevel = new Level<RiskVoxel, RiskFace, CFDNode, RiskOctree>(currentLevelNum + 1, Levels[currentLevelNum].StandardStep, this);  // prepare for next level
                                Levels.Add(newLevel);
                            }

                        // The count passed is the number of values held before this simulation's
                        // value is added. New child nodes are therefore filled by interpolation
                        // for the earlier simulations only.
                        Levels[currentLevelNum].Voxels.ForEach(v => { v.Adapt(v.Nodes[0].SimulationValues.Count); });  // Divide if needed, transfer contained objects if level deepened
                        if (Levels[currentLevelNum + 1] != null)
                            Levels[currentLevelNum + 1].CreateVoxelList();  // Create voxel list if voxels exist on the next level
                    }

                    // Complete the octree by finalizing the nodes
                    CreateAllNodesList(false);
                    // Runs after the structure is final, so every node, old or new, gets this
                    // simulation's value appended at the same index.
                    InterpolateValuesOntoNodes(CurrentWrapper);
                    RemoveContainedObjects(true);
                    FinalizeOctreeCreation();
                }

                // Restored only inside the crash check, because a crashed simulation is never
                // woken or locked.
                CurrentWrapper.LockState = lockState;
                if (wasAsleep)
                    CurrentWrapper.SetState(oldState, true, false);
            }
        }

        /// <summary>
        /// Appends exactly one value per node, so calling it twice for one simulation would shift
        /// every later index.
        /// </summary>
        internal void InterpolateValuesOntoNodes(CFDSimulationWrapper simulation)
        {
            CFDOctree op = simulation.Simulation.Octree;
            foreach (RiskNode node in AllNodes)
            {
                // The value is read at the node position from the simulation's CFD octree, for the
                // Settings.Variable chosen when CurrentWrapper was set.
                node.SimulationValues.Add(op.InterpolateValueFromGlobalLocation(node.Position, Settings.Variable, false));
            }
        }

        #endregion Adapting Methods

        #region Retrieval Methods

        /// <summary>
        /// Returns 0 for a point outside the root, for a negative index, or when the containing
        /// voxel is missing or on level 0. The index selects the simulation.
        /// </summary>
        internal float InterpolateAtLocation(Point3F point, int index)
        {
            if (!Voxel.ContainsPoint(point) || index < 0)
                return 0;
            RiskVoxel containingVoxel = GetContainingVoxel(point);
            if (containingVoxel == null || containingVoxel.Level.NumLevel < 1)
                return 0;
            // index must be below the SimulationValues count of every node of this voxel.
            return containingVoxel.InterpolateFromNodes(point, n => n.SimulationValues[index]);
        }

        #endregion Retrieval Methods

        #region Cleanup Methods

        /// <summary>
        /// Drops the per-node lists before the base class clears the structure.
        /// </summary>
        internal override void Clear()
        {
            if (AllNodes != null)
                foreach (RiskNode node in AllNodes)
                {
                    node.ExceedanceArray = null;
                    node.SimulationValues = null;
                }
            // Goes through the setter, which does nothing more for null.
            CurrentWrapper = null;
            base.Clear();
        }


        /// <summary>
        /// Removes values from all node lists for the simulation at the specified index from the list. Used when removing a simulation from the map.
        /// </summary>
        /// <param name="simulationIndex">The index of the simulation to remove.</param>
        internal void RemoveSimulationValues(int simulationIndex)
        {
            // Each node edits only its own list, so node ranges can be processed in parallel
            // without locking.
            Parallel.ForEach(Utilities.CreatePartitioner(AllNodes.Count, -1, 100), (part, loopState) =>
            {
                for (int i = part.Item1; i < part.Item2; i++)
                    AllNodes[i].RemoveValuesAtIndex(simulationIndex);
            });
        }

        /// <summary>
        /// Applies the same map to every node, so position i still names one simulation on every
        /// node.
        /// </summary>
        internal void RemoveSimulationValues(List<int> map)
        {
            Parallel.ForEach(Utilities.CreatePartitioner(AllNodes.Count, -1, 100), (part, loopState) =>
            {
                for (int i = part.Item1; i < part.Item2; i++)
                    AllNodes[i].ReMapValues(map);
            });
        }

        #endregion Cleanup Methods

        #region Serialize/Deserialize Methods


        /// <summary>
        /// Creates an octree structure without node values, using a bitmask containing division information.
        /// </summary>
        /// <param name="divisions">Boolean array containing information about the non-leaf voxels in the tree</param>
        /// <param name="numLevelVoxels">The number of voxels on each level of the tree, in order to correctly parse the bitmask</param>
        internal void DivideOctreeByArray(BitArray divisions, int[] numLevelVoxels)
        {
            // Levels 2 to MaxLevel are created first, because dividing a voxel on level lev needs
            // level lev + 1 to exist.
            int numPreviousLevels = 0;

            // Create all the required levels before adding voxels
            for(int lev = 2; lev <= Settings.MaxLevel; lev++)
                Levels.Add(new Level<RiskVoxel, RiskFace, CFDNode, RiskOctree>(lev, Levels[lev - 1].StandardStep, this));

            RiskVoxel voxel;
            // Create voxels on each level up to the next to last level (the last level has no divisions)
            for (int lev = 1; lev < Settings.MaxLevel; lev++)
            {
                // The voxel list must be rebuilt from the divisions of the level above before it
                // is indexed. Its order must match the order used when the bitmask was written.
                Levels[lev].CreateVoxelList();

                for(int vox = 0; vox < Levels[lev].Voxels.Count; vox++)
                {
                    voxel = Levels[lev].Voxels[vox];
                    // The bit for this voxel sits at its level's offset plus its position in the
                    // level's list.
                    if (divisions[numPreviousLevels + vox])
                    {
                        // Forces DivideCondition to pass and stops PopulateContainedObjects, so
                        // the voxel divides without simulation data.
                        voxel.InDeserialize = true;
                        voxel.Divide(Levels[lev + 1]);
                        voxel.ConnectVoxels();
                    }
                }

                // Bits are stored level by level from level 1. With numLevelVoxels {8, 16}, level
                // 1 uses bits 0–7 and level 2 uses bits 8–23.
                numPreviousLevels += numLevelVoxels[lev - 1];
            }

            // Lets us set all node values without doing any interpolation
            // Doing this puts sufficient data inside each voxel to make it aware that it contains values
            Levels[Settings.MaxLevel].CreateVoxelList();

            // Clearing the flag returns later adaption to the real division test.
            Levels.ForEach(l => l.Voxels.ForEach(v => v.InDeserialize = false));

            // The node list is built only after all divisions, so SetNodeValues and
            // GetOrderedNodes see every node.
            CreateAllNodesList(false);
            FinalizeOctreeCreation();
        }

        /// <summary>
        /// Walks levels 1 to MaxLevel and their voxels in list order, taking each shared node once.
        /// nodeValues must come in the order GetOrderedNodes produces on the same tree, and
        /// capacity presizes each list.
        /// </summary>
        internal void SetNodeValues(float[][] nodeValues, int capacity)
        {
            // Flags mark nodes already handled, so they must start cleared.
            SetAllNodeFlags(false, false);

            Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> level;
            int nodeValuesIndex = 0;
            for(int lev = 1; lev < Settings.MaxLevel + 1; lev++)
            {
                level = Levels[lev];
                for(int i = 0; i < level.Voxels.Count; i++)
                {
                    level.Voxels[i].SetNodeValues(nodeValues, capacity, ref nodeValuesIndex);
                }
            }
        }


        /// <summary>
        /// Uses the same traversal as SetNodeValues, so the resulting list order is the order in
        /// which values must be restored.
        /// </summary>
        internal void GetOrderedNodes(List<RiskNode> orderedNodes)
        {
            SetAllNodeFlags(false, false);

            Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> level;
            for(int lev = 1; lev < Settings.MaxLevel + 1; lev++)
            {
                level = Levels[lev];
                for(int i = 0; i < level.Voxels.Count; i++)
                {
                    level.Voxels[i].GetUnflaggedNodes(orderedNodes);
                }
            }
            
        }


        /// <summary>
        /// Capacity also presizes the lists of nodes created by later interpolation.
        /// </summary>
        internal void SetCapacity(int capacity)
        {
            Capacity = capacity;
            if (AllNodes != null)
                AllNodes.ForEach(n => n.SetCapacity(capacity));
        }


        internal void TrimExcess()
        {
            // Must not follow Clear, which sets every node's list to null.
            AllNodes.ForEach(n => n.SimulationValues.TrimExcess());
        }

        #endregion Serialize/Deserialize Methods

        #region Merge Methods

        internal void Merge(RiskOctree toMerge, List<int> valueIndicesToTake)
        {
            // Single-octree form of the list overload below.
            Merge(new List<RiskOctree> { toMerge }, new List<List<int>> { valueIndicesToTake });
        }


        /// <summary>
        /// Appends to every node the values at the given indices of each other octree, matching
        /// structure voxel by voxel. Both trees must share the level 0 layout, and each index list
        /// must be valid in its octree.
        /// </summary>
        internal void Merge(List<RiskOctree> octreesToMerge, List<List<int>> valueIndicesToTake)
        {
            // Go through each octree to merge with
            for (int i = 0; i < octreesToMerge.Count; i++)
            {
                RiskOctree oct = octreesToMerge[i];
                // Holds the indices into the other octree's value lists that are copied across.
                List<int> valuesToSkipp = valueIndicesToTake[i];

                // Get the number of values currently in each node
                int currentValues = Voxel.Nodes[0].SimulationValues.Count;

                // Calculate the new number of values held in each node after merging
                int newValuesCount = currentValues + valuesToSkipp.Count;

                // Use the voxel and node flags to keep track of what voxels and nodes have been adapted
                SetAllVoxelFlags(false);
                // Voxel flags mark voxels whose children received copied values. Node flags stop a
                // shared node from being filled twice.
                SetAllNodeFlags(false, false);

                // Set the root voxel to true as it has nothing to do
                Voxel.Flag = true;

                // Operate on a level by level basis
                for (int lev = 0; lev < Levels.Count - 1; lev++)
                {
                    Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> thisLevel = Levels[lev];

                    // Get the voxels on this level
                    List<RiskVoxel> levelVoxels = thisLevel.Voxels.Where(v => v.Flag).ToList();

                    // Make sure the other octree contains voxels on this level
                    if (lev < oct.Levels.Count)
                    {
                        Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> otherLevel = oct.Levels[lev];

                        // Go through each voxel on this level
                        for (int vox = 0; vox < levelVoxels.Count; vox++)
                        {
                            RiskVoxel thisVoxel = levelVoxels[vox];  // Get the voxel from the common voxels
                            // Voxels are paired by position, so the flagged voxels here must line
                            // up one for one with the other tree's voxels on this level.
                            RiskVoxel otherVoxel = otherLevel.Voxels[vox];  // Get the voxel from the other octree

                            // Forces the division test to pass, so Adapt below always divides. It
                            // also stops the voxel from reading the current simulation.
                            thisVoxel.InDeserialize = true;

                            // If we need to now create the children of this voxel to match the other octree
                            if (otherVoxel.Children != null)
                            {
                                // If there are no children in this octree, copy the contained objects across to the nodes before adding
                                if (thisVoxel.Children == null)
                                    thisVoxel.Adapt(currentValues);

                                // Children receive the other tree's values after their own
                                // currentValues values, so each list grows to newValuesCount.
                                thisVoxel.CopyValuesToChildren(otherVoxel, valuesToSkipp);

                                // These children will be full (all values mapped
                                thisVoxel.Flag = true;
                                thisVoxel.SetChildrenFlag(true);
                            }

                            // Cleared at once, so the forced division applies only to this step.
                            thisVoxel.InDeserialize = false;
                        }

                        // Get all of the voxels on the next level if they exist
                        CreateVoxelLists();

                        // Now perform interpolation on any of the unflagged children and put the results into them depending on if they need adaption or not
                        foreach (RiskVoxel newVoxel in thisLevel.Voxels.Where(vo => vo.Children != null).Except(levelVoxels.Where(vox => !vox.Flag)).ToList())  // Should only be one level of new voxels now
                        {
                            // Nodes already at newValuesCount were copied above. Only shorter
                            // nodes are filled, by trilinear interpolation from the voxel's
                            // corners.
                            List<RiskNode> nodesToAdapt = newVoxel.GetChildNodes().Where(n => n.SimulationValues.Count < newValuesCount).ToList();
                            newVoxel.InterpolateNodeValues(nodesToAdapt, newValuesCount);
                        }
                    }
                }
                // Runs once for each merged octree, after all of its levels are done.
                FinalizeOctreeCreation();
            }
        }

        #endregion Merge Methods
    }

    [Serializable]
    public class RiskOctreeSettings : OctreeSettings
    {
        /// <summary>
        /// Smallest cell size DivideCondition allows. Voxels stop dividing once their smallest edge
        /// is at most twice the larger of this and the local CFD spacing.
        /// </summary>
        internal float MaxResolution { get => maxResolution; set { maxResolution = value; } } 

        #region Risk Variables
        internal PostVariable Variable { get; set; }
        internal float AdaptionRange { get; set; }  // Maps a change in value to a change in level required

        #endregion Risk Variables
        /// <summary>
        /// Default floor of 0.5 for the cell size used by DivideCondition.
        /// </summary>
        private float maxResolution = 0.5f;
    }
}
