/*
 * Holds the CFD nodes that fall inside one risk-octree voxel and the simulation value lists stored
 * on its eight corner nodes. Refinement is driven by DivideCondition, which compares the spread of
 * a chosen variable over the contained CFD nodes and the voxel size against the settings; Adapt
 * then divides a leaf, connects it and fills new corners by trilinear interpolation.
 * PopulateContainedObjects hands contained CFD nodes down to the children by position. The
 * serialize and merge methods use each corner's Flag to skip nodes already handled, so the flags
 * must be clear for a node to be included.
 */
using Insight.CFD;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.Octrees
{
    public class RiskVoxel : NodeVoxel<RiskNode, RiskEdge, RiskFace, RiskVoxel, CFDNode, RiskOctree>
    {
        #region Construction Methods

        /// <summary>
        /// When true, DivideCondition always answers yes and PopulateContainedObjects does nothing,
        /// so the tree can be rebuilt to shape without any CFD nodes.
        /// </summary>
        internal bool InDeserialize { get; set; }

        // Empty constructor required for serialize/deserialize
        public RiskVoxel() : base() { }

        #region Division Conditions

        /// <summary>
        /// Divides only when there are CFD nodes, their value range exceeds AdaptionRange, and the
        /// smallest edge is larger than twice a cap. Example: MaxResolution 0.5 and smallest node
        /// spacing 0.4 give a cap of 0.5, doubled to 1.0; a voxel with a smallest edge of 1.2
        /// divides, one of 0.9 does not.
        /// </summary>
        internal override bool DivideCondition()
        {
            if (InDeserialize)
                return true;
            if (ContainedObjects.Count > 0)
                if (GetValueRange() > Root.Settings.AdaptionRange)
                {
                    float min = this.GetMinEdgeLength();
                    float cap = Math.Max(Root.Settings.MaxResolution, ContainedObjects.Min(n => {
                                            // Averages the stencil lengths on both sides along X,
                                            // and then along Y; the smaller of the two is the
                                            // node's spacing. Z is not considered.
                                            float successor = 0.5f * (n.Stencil.GetLength((int)Axis.X, true) + n.Stencil.GetLength((int)Axis.X, false));
                                            float lateral = 0.5f * (n.Stencil.GetLength((int)Axis.Y, true) + n.Stencil.GetLength((int)Axis.Y, false));
                                            return successor < lateral ? successor : lateral;
                                        }));
                    cap *= 2;
                    return min > cap;
                }
            return false;
        }

        /// <summary>
        /// Overwrites this voxel's own flag with the count test below, so the result depends on the
        /// flags its relatives already hold.
        /// </summary>
        internal void SecondaryDivideCondition()
        {
            DivideConditionTrue = MinimumGrandchildrenToDivide();
        }

        /// <summary>
        /// Counts flagged voxels among all children of the grandparent's children, this voxel
        /// included, and needs at least 4 of them. Parent and Parent.Parent must both exist.
        /// </summary>
        internal bool MinimumGrandchildrenToDivide()
        {
            RiskVoxel parent = Parent.Parent;
            int grandchildrenToDivide = 0;
            foreach (RiskVoxel currentVoxel in parent.Children)
                if (currentVoxel.Children != null)
                    grandchildrenToDivide +=
                    currentVoxel.Children.Where(child => child.DivideConditionTrue).Count();
            if (grandchildrenToDivide < 4)
                return false;
            return true;
        }


        /// <summary>
        /// Returns the range of values of the contained CFD nodes
        /// </summary>
        /// <returns></returns>
        internal float GetValueRange()
        {
            // Returns 0 for an empty voxel because LINQ Min and Max throw on an empty sequence of
            // floats.
            if (ContainedObjects.Count == 0)
                return 0;

            float minValue = ContainedObjects.Min(n => GetNodeValue(n));
            float maxValue = ContainedObjects.Max(n => GetNodeValue(n));
            return maxValue - minValue;
        }

        internal float GetMinEdgeLength()
        {
            // Takes corner 7 minus corner 0 on each axis and returns the smallest of the three
            // extents.
            return Utilities.Min3(Nodes[7].Position.X - Nodes[0].Position.X, Nodes[7].Position.Y - Nodes[0].Position.Y, Nodes[7].Position.Z - Nodes[0].Position.Z);
        }


        private float GetNodeValue(CFDNode node)
        {
            // With no variable set, every node reads 0, so the value range is 0.
            if (Root.Settings.Variable != null)
            {
                return Root.Settings.Variable.GetValue(node);
            }
            return 0;
        }

        #endregion Division Conditions

        internal override void PopulateContainedObjects()
        {
            if (InDeserialize)
                return;

            // A level with exactly two divisions on an axis is split at the voxel centre instead
            // of by StandardStep.
            bool niEquals2 = Level.ni == 2;
            bool njEquals2 = Level.nj == 2;
            bool nkEquals2 = Level.nk == 2;

            (double centerX, double centerY, double centerZ) = GetCenterPoint();

            foreach (CFDNode node in ContainedObjects)
            {
                // Node positions are converted to global coordinates before they are compared with
                // the voxel bounds and centre.
                Point3F location = Root.CurrentWrapper.Simulation.Octree.FromOctreeToGlobal(node.Position);

                int minI = 0;
                int minJ = 0;
                int minK = 0;
                int maxI = Level.ni - 1;
                int maxJ = Level.nj - 1;
                int maxK = Level.nk - 1;

                // First compute the indexing range we'll iterate over
                if (niEquals2)  // this voxel will only go halfway along this axis
                {
                    // A node exactly on the centre keeps both halves, so it is added to both
                    // children on that axis.
                    if (location.X > centerX)
                        minI = 1;
                    else if (location.X < centerX)
                        maxI = 0;
                }
                else
                {
                    // The floor of offset over step picks one cell. Example: MinPoint.X 0, step 2,
                    // location 5 gives minI = maxI = 2. A node at or beyond a bound keeps the full
                    // range on that side.
                    if (location.X > MinPoint.X)
                        minI = (int)((location.X - MinPoint.X) / Level.StandardStep.X);  // the node won't be in the first division along this axis
                    if (location.X < MaxPoint.X)
                        maxI = Math.Min((int)((location.X - MinPoint.X) / Level.StandardStep.X), maxI);  // the node won't be in or after the last optimal division along this axis
                }

                if (njEquals2)  // this voxel will only go halfway along this axis
                {
                    if (location.Y > centerY)
                        minJ = 1;
                    else if (location.Y < centerY)
                        maxJ = 0;
                }
                else
                {
                    if (location.Y > MinPoint.Y)
                        minJ = (int)((location.Y - MinPoint.Y) / Level.StandardStep.Y);  // the node won't be in the first division along this axis
                    if (location.Y < MaxPoint.Y)
                        maxJ = Math.Min((int)((location.Y - MinPoint.Y) / Level.StandardStep.Y), maxJ);  // the node won't be in or after the last optimal division along this axis
                }

                if (nkEquals2)  // this voxel will only go halfway along this axis
                {
                    if (location.Z > centerZ)
                        minK = 1;
                    else if (location.Z < centerZ)
                        maxK = 0;
                }
                else
                {
                    if (location.Z > MinPoint.Z)
                        minK = (int)((location.Z - MinPoint.Z) / Level.StandardStep.Z);  // the node won't be in the first division along this axis
                    if (location.Z < MaxPoint.Z)
                        maxK = Math.Min((int)((location.Z - MinPoint.Z) / Level.StandardStep.Z), maxK);  // the node won't be in or after the last optimal division along this axis
                }

                // Compute a range, and set up loops to iterate over only that range

                for (int k = minK; k <= maxK; k++)
                {
                    // Children are stored with i varying fastest: index = i + j*ni + k*ninj.
                    // Example: ni 4, ninj 16, (1,2,3) gives 1 + 8 + 48 = 57.
                    int nij = k * Level.ninj;
                    for (int j = minJ; j <= maxJ; j++)
                    {
                        int nj = j * Level.ni;
                        
                        for (int i = minI; i <= maxI; i++)
                        {
                            int index = i + nj + nij;
                            Children[index].ContainedObjects.Add(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Descends only through voxels that have both children and contained nodes, so the walk
        /// stops at leaves and at empty branches.
        /// </summary>
        internal void RecursivePopulateContainedObjects()
        {
            if (Children != null && ContainedObjects.Count > 0)
            {
                PopulateContainedObjects();

                foreach (RiskVoxel child in Children)
                    child.RecursivePopulateContainedObjects();
            }
        }

        #endregion Construction Methods

        #region Adaption Methods

        /// <summary>
        /// Only a leaf can divide. The next level is read from Root.Levels, so it must exist. Only
        /// child nodes that have no values yet are interpolated; nodes that already hold values
        /// keep them.
        /// </summary>
        internal void Adapt(int numSimulationValues)
        {
            if(Children == null && DivideCondition())
            {
                Divide(Root.Levels[Level.NumLevel + 1]);
                ConnectVoxels();
                InterpolateNodeValues(GetChildNodes().Where(n => n.SimulationValues.Count == 0).ToList(), numSimulationValues);
            }
        }

        internal void InterpolateNodeValues(List<RiskNode> nodes, int numValues)
        {
            int capacity = Root.Capacity;
            foreach(RiskNode node in nodes)
            {
                // The capacity is set before values are appended, so the list is sized for the
                // root's full count.
                node.SetCapacity(capacity);
                InterpolateSimulationValues(node, numValues);
            }
        }

        /// <summary>
        /// Trilinear interpolation from the eight corners: pairs 0-1, 2-3, 4-5 and 6-7 blend along
        /// X, then along Y, then along Z. A node at the centre gets the average of all eight
        /// corners. Filling starts at the node's current count, so only missing indices are added;
        /// each corner needs at least targetNumValues values.
        /// </summary>
        internal void InterpolateSimulationValues(RiskNode node, int targetNumValues)
        {
            // Get the position of the node in the voxel relative to the minimum point, scaled to [0, 1]
            Point3F maxPoint = this.MaxPoint;
            Point3F minPoint = this.MinPoint;
            Point3F position = node.Position;
            float pX = (position.X - minPoint.X) / (maxPoint.X - minPoint.X);
            float pY = (position.Y - minPoint.Y) / (maxPoint.Y - minPoint.Y);
            float pZ = (position.Z - minPoint.Z) / (maxPoint.Z - minPoint.Z);

            for (int i = node.SimulationValues.Count; i < targetNumValues; i++)
            {
                // Interpolate in X
                float val1 = Nodes[0].SimulationValues[i] * (1f - pX) + Nodes[1].SimulationValues[i] * pX;
                float val2 = Nodes[2].SimulationValues[i] * (1f - pX) + Nodes[3].SimulationValues[i] * pX;
                float val3 = Nodes[4].SimulationValues[i] * (1f - pX) + Nodes[5].SimulationValues[i] * pX;
                float val4 = Nodes[6].SimulationValues[i] * (1f - pX) + Nodes[7].SimulationValues[i] * pX;

                // Interpolate in Y
                float val5 = val1 * (1f - pY) + val2 * pY;
                float val6 = val3 * (1f - pY) + val4 * pY;

                // Interpolate in Z
                node.SimulationValues.Add(val5 * (1f - pZ) + val6 * pZ);
            }
        }

        #endregion Adaption Methods

        #region Serialize/Deserialize Methods

        /// <summary>
        /// Writes each unflagged corner's values into values[index] and advances index.
        /// SetNodeValues must then visit the voxels in the same order, or the arrays land on the
        /// wrong nodes.
        /// </summary>
        internal void GetNodeValues(ref float[][] values, ref int index)
        {
            for(int i = 0; i < Nodes.Length; i++)
            {
                RiskNode node = Nodes[i];
                if(!node.Flag)
                {
                    values[index] = node.SimulationValues.ToArray();
                    Nodes[i].Flag = true;
                    index++;
                }
            }
        }


        /// <summary>
        /// With setFlag false the nodes are collected but not marked, so a node reached again
        /// through another voxel is added again.
        /// </summary>
        internal void GetUnflaggedNodes(List<RiskNode> nodes, bool setFlag = true)
        {
            for(int i = 0; i < Nodes.Length; i++)
            {
                if(!Nodes[i].Flag)
                {
                    Nodes[i].Flag = setFlag;
                    nodes.Add(Nodes[i]);
                }
            }
        }


        internal void SetNodeValues(float[][] values, int capacity, ref int index)
        {
            for (int i = 0; i < Nodes.Length; i++)
            {
                RiskNode node = Nodes[i];
                if(!node.Flag)
                {
                    // A fresh list with the given capacity replaces the old values. The source
                    // slot is set to null after copying, which marks that array as used.
                    node.SimulationValues = new List<float>(capacity);
                    node.SimulationValues.AddRange(values[index]);
                    values[index] = null;
                    Nodes[i].Flag = true;
                    index++;
                }
            }
        }

        #endregion Serialize/Deserialize Methods

        #region Merging

        /// <summary>
        /// Children are paired by index, so fromVoxel must have at least as many children as this
        /// voxel, laid out in the same order.
        /// </summary>
        internal void CopyValuesToChildren(RiskVoxel fromVoxel, List<int> valuesToTake)
        {
            for (int i = 0; i < Children.Length; i++)
            {
                Children[i].CopyValues(fromVoxel.Children[i], valuesToTake);
            }
        }


        /// <summary>
        /// Appends the other voxel's values at the listed indices, in list order. For example [2,
        /// 0] appends value 2 and then value 0. The flag stops a corner reached twice from getting
        /// the values twice.
        /// </summary>
        private void CopyValues(RiskVoxel voxel, List<int> valuesToTake)
        {
            for (int i = 0; i < 8; i++)
            {
                if (!Nodes[i].Flag)
                {
                    // Add only the wanted simulation values to this octree
                    for (int j = 0; j < valuesToTake.Count; j++)
                        Nodes[i].SimulationValues.Add(voxel.Nodes[i].SimulationValues[valuesToTake[j]]);
                    
                    Nodes[i].Flag = true;

                }
            }
            
        }
        #endregion Merging
    }
}
