/*
 * Flattens a RiskOctree into serializable arrays and rebuilds an octree from them. SetData records
 * the level-0 grid sizes, a voxel count per level, one bit per voxel marking which voxels have
 * children, and per-node values packed in GetOrderedNodes order. GetObjectData writes these under
 * fixed keys. The deserializing constructor reads them back and converts older value layouts into
 * ChunkedNodeValues. CreateOctree can first drop unwanted simulations, then regrows the structure
 * from the bitmask and gives each node its values back in the same traversal order. That shared
 * order is what ties every value to its node.
 */
namespace Insight.Octrees
{
    using Common;
    using Insight.CFD;
    using Insight.Maths;
    using Insight.Risk;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    [Serializable]
    internal class RiskOctreeSerializationHelper : ISerializable
    {
        /// <summary>
        /// Passed to ByteArrayToObject when decoding the legacy byte-array chunks.
        /// </summary>
        private bool compressed;

        /// <summary>
        /// Legacy node values held as serialized byte arrays. ConvertNodeValues turns them into
        /// ChunkedNodeValues and clears this list.
        /// </summary>
        [NonSerialized]
        internal List<byte[]> obsoleteChunkedChunkedNodeValues;

        /// <summary>
        /// ni, nj and nk are the level-0 child counts per axis, saved so that level 0 is rebuilt
        /// with the same grid.
        /// </summary>
        internal int ni { get; set; }

        internal int nj { get; set; }

        internal int nk { get; set; }

        /// <summary>
        /// Entry i-1 is the voxel count on level i, for levels 1 to MaxLevel-1.
        /// </summary>
        internal int[] NumLevelVoxels { get; set; }

        /// <summary>
        /// Holds one bit per voxel on levels 1 to MaxLevel-1, in level order and then voxel order,
        /// and a bit is true when that voxel has children.
        /// </summary>
        internal BitArray LevelStructureArray { get; set; }

        internal float[][] NodeValues { get; set; }

        internal float[] NodeX { get; set; }

        internal float[] NodeY { get; set; }

        internal float[] NodeZ { get; set; }

        /// <summary>
        /// Each chunk holds consecutive nodes in GetOrderedNodes order, with numSimulations floats
        /// per node. A node's value for simulation s sits at its position within the chunk times
        /// numSimulations plus s.
        /// </summary>
        internal List<float>[] ChunkedNodeValues { get; set; }

        /// <summary>
        /// Defines the order of the values within each node's group.
        /// </summary>
        internal List<Guid> IncludedSimulations { get; set; }

        internal RiskOctreeSerializationHelper()
        {
        }

        internal RiskOctreeSerializationHelper(RiskOctree octree, List<Guid> octreeIDs)
            => this.SetData(octree, octreeIDs);

        /// <summary>
        /// Structure keys are read without fallback. Node values are then tried in the current form
        /// and several older forms, and each failed read is ignored so the next form can be tried.
        /// </summary>
        internal RiskOctreeSerializationHelper(SerializationInfo info, StreamingContext context)
        {
            this.ni = info.GetInt32("ni");
            this.nj = info.GetInt32("nj");
            this.nk = info.GetInt32("nk");
            this.NumLevelVoxels = (int[])info.GetValue("NumVoxelsOnLevel", typeof(int[]));
            this.LevelStructureArray = (BitArray)info.GetValue("DivisionStructure", typeof(BitArray));

            try
            {
                this.ChunkedNodeValues = (List<float>[])info.GetValue("ChunkedNodeValues", typeof(List<float>[]));
            }
            catch (Exception)
            { }

            if (this.ChunkedNodeValues == null)
            {
                try
                {
                    // Older data stored the same key as a list of byte arrays.
                    this.obsoleteChunkedChunkedNodeValues = (List<byte[]>)info.GetValue("ChunkedNodeValues", typeof(List<byte[]>));
                }
                catch (Exception)
                { }

                if (this.obsoleteChunkedChunkedNodeValues == null)
                {
                    try
                    {
                        // Older still is a NodeValues key, tried first as a jagged array and then
                        // as nested lists.
                        this.NodeValues = (float[][])info.GetValue("NodeValues", typeof(float[][]));
                    }
                    catch (Exception)
                    { }

                    if (this.NodeValues == null)
                    {
                        try
                        {
                            List<List<float>> nodes = ((List<List<float>>)info.GetValue("NodeValues", typeof(List<List<float>>)));
                            this.NodeValues = nodes.Select(v => v.ToArray()).ToArray();
                        }
                        catch (Exception)
                        { }
                    }

                    // Wraps the jagged values into a single byte-array chunk so that
                    // ConvertNodeValues decodes them like the other legacy chunks.
                    if (this.NodeValues != null)
                    {
                        this.obsoleteChunkedChunkedNodeValues = new List<byte[]>(1) { Insight.Common.Utilities.ObjectToByteArray(this.NodeValues, false) };
                        this.NodeValues = null;
                    }
                }

                // Runs even when no legacy data was found, and in that case it only clears the
                // legacy list.
                this.ConvertNodeValues();
            }

            try
            {
                this.IncludedSimulations = (List<Guid>)info.GetValue("IncludedSimulations", typeof(List<Guid>));
            }
            catch (Exception)
            { }

            try
            {
                // All three position arrays are read together, so if any read fails all three are
                // set to null.
                this.NodeX = (float[])info.GetValue("NodeX", typeof(float[]));
                this.NodeY = (float[])info.GetValue("NodeY", typeof(float[]));
                this.NodeZ = (float[])info.GetValue("NodeZ", typeof(float[]));
            }
            catch (Exception)
            {
                this.NodeX = null;
                this.NodeY = null;
                this.NodeZ = null;
            }
        }

        /// <summary>
        /// Decodes a chunk into one float array per entry and joins them. For example, rows [a,b]
        /// and [c,d] become [a,b,c,d].
        /// </summary>
        internal List<float> ConvertChunk(byte[] chunk)
        {
            float[][] values = (float[][])Insight.Common.Utilities.ByteArrayToObject(chunk, this.compressed);

            List<float> result = new List<float>();
            for (int k = 0, n = values.GetLength(0); k < n; k++)
            {
                result.AddRange(values[k]);
            }
            return result;
        }

        /// <summary>
        /// Converts only when no current-format chunks exist. Each byte chunk is released as soon
        /// as it is decoded, and the legacy list is always cleared at the end.
        /// </summary>
        internal void ConvertNodeValues()
        {
            if (this.ChunkedNodeValues == null && this.obsoleteChunkedChunkedNodeValues != null)
            {
                int chunkCount = this.obsoleteChunkedChunkedNodeValues.Count;

                this.ChunkedNodeValues = new List<float>[chunkCount];
                for (int i = 0; i < chunkCount; i++)
                {
                    this.ChunkedNodeValues[i] = this.ConvertChunk(this.obsoleteChunkedChunkedNodeValues[i]);
                    this.obsoleteChunkedChunkedNodeValues[i] = null;
                }
            }
            this.obsoleteChunkedChunkedNodeValues = null;
        }

        /// <summary>
        /// These keys must match those read by the deserializing constructor, which include
        /// NumVoxelsOnLevel and DivisionStructure.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ni", this.ni);
            info.AddValue("nj", this.nj);
            info.AddValue("nk", this.nk);

            info.AddValue("NumVoxelsOnLevel", this.NumLevelVoxels);
            info.AddValue("DivisionStructure", this.LevelStructureArray);
            info.AddValue("ChunkedNodeValues", this.ChunkedNodeValues);
            info.AddValue("IncludedSimulations", this.IncludedSimulations);

            info.AddValue("NodeX", this.NodeX);
            info.AddValue("NodeY", this.NodeY);
            info.AddValue("NodeZ", this.NodeZ);
        }

        /// <summary>
        /// Uses the analysis's simulation ID count as the per-node list capacity.
        /// </summary>
        internal RiskOctree CreateOctree(RiskAnalysis analysis)
            => this.CreateOctree(analysis, analysis.OctreeSimulationIDs.Count);

        internal RiskOctree CreateOctree(RiskAnalysis analysis, int capacity)
            => this.CreateOctree(analysis.OctreeSettings, analysis.OctreeSimulationIDs, capacity);

        internal RiskOctree CreateOctree(RiskOctreeSettings settings, List<Guid> includedIDs, int capacity)
        {
            //includedIDs should be a subset of IncludedSimulations
            if (this.IncludedSimulations != null && includedIDs != null)
            {
                // Drops stored simulations that are not requested before building, so each node
                // gets exactly the values for includedIDs. This changes the helper's own data.
                this.RemoveData(this.IncludedSimulations.Except(includedIDs).ToList());
            }

            RiskOctree result = new RiskOctree()
            {
                Capacity = capacity
            };

            // The octree is built under the same shared lock that RiskOctree uses while adapting.
            lock (RiskOctree.OctreeLock)
            {
                result.Settings = settings;
                result.Voxel = new RiskVoxel()
                {
                    Root = result
                };
                // Levels run from 0 to MaxLevel, hence the capacity of MaxLevel + 1.
                result.Levels = new List<Level<RiskVoxel, RiskFace, CFDNode, RiskOctree>>(result.Settings.MaxLevel + 1)
                {
                    new Level<RiskVoxel, RiskFace, CFDNode, RiskOctree>(0, result)
                };

                // The saved grid is used instead of one derived from the bounds. For example, 4, 2
                // and 2 give NumChildren 16.
                result.Levels[0].ni = this.ni;
                result.Levels[0].nj = this.nj;
                result.Levels[0].nk = this.nk;
                result.Levels[0].NumChildren = this.ni * this.nj * this.nk;
                result.Levels[0].SetLevelSizing(Vector3F.Subtract(result.Settings.MaxPoint, result.Settings.MinPoint));
                result.Levels[0].SetStep();
                result.Levels[0].SetEdgeNumbering();

                result.Levels[0].Voxels.Add(result.Voxel);
                result.Voxel.Level = result.Levels[0];
                result.CreateLevelZero();

                // Level 1 must exist before DivideOctreeByArray, which builds levels from 2 upward
                // using Levels[1].StandardStep.
                result.Levels.Add(new Level<RiskVoxel, RiskFace, CFDNode, RiskOctree>(1, result.Levels[0].StandardStep, result));
                result.Voxel.InDeserialize = true;
                result.Levels[0].Divide(result.Levels[1], true);
                result.Levels[1].CreateVoxelList();
                result.Levels[0].BuildConnectivity();

                result.AllNodes = new List<RiskNode>();

                result.DivideOctreeByArray(this.LevelStructureArray, this.NumLevelVoxels);
                int numNodes = result.AllNodes.Count;
                result.NumVoxels = result.Voxel.Count();

                try
                {
                    // Walks nodes in the same traversal order SetData used. For example, with 3
                    // simulations a 12-float chunk fills 4 nodes, node j takes GetRange(3j, 3),
                    // and totalCount moves to 4 for the next chunk.
                    if (this.NodeValues == null && this.ChunkedNodeValues != null && this.ChunkedNodeValues.Length > 0)
                    {
                        List<RiskNode> sortedNodes = new List<RiskNode>(numNodes);
                        result.GetOrderedNodes(sortedNodes);

                        int totalCount = 0;
                        int numSimulations = this.IncludedSimulations.Count;
                        for (int i = 0; i < this.ChunkedNodeValues.Length; i++)
                        {
                            int chunkCount = this.ChunkedNodeValues[i].Count / numSimulations;
                            for (int j = 0; j < chunkCount; j++)
                            {
                                sortedNodes[j + totalCount].SimulationValues = new List<float>(capacity);
                                sortedNodes[j + totalCount].SimulationValues.AddRange(this.ChunkedNodeValues[i].GetRange(j * numSimulations, numSimulations));
                            }
                            // Each chunk is released once its values have been copied into the
                            // nodes.
                            this.ChunkedNodeValues[i] = null;
                            totalCount += chunkCount;
                        }
                    }
                    else
                    {
                        // Otherwise values are passed as a jagged array to the octree's
                        // SetNodeValues.
                        result.SetNodeValues(this.NodeValues, capacity);
                    }
                }
                catch (Exception)
                {
                    // Any failure while filling values returns null rather than a partly filled
                    // octree.
                    result = null;
                }

                return result;
            }
        }

        internal void RemoveData(List<CFDSimulationWrapper> wrappers)
        {
            this.RemoveData(wrappers.Select(w => w.ID).ToList());
        }

        internal void RemoveData(Guid id)
        {
            this.RemoveData(new List<Guid>(1) { id });
        }

        /// <summary>
        /// A non-empty list of IDs builds a map of the kept slots, which is applied to the jagged
        /// values, to every chunk, and finally to IncludedSimulations. IncludedSimulations must
        /// change last because the chunk step reads its old count.
        /// </summary>
        internal void RemoveData(List<Guid> ids)
        {
            if (ids.Count > 0)
            {
                List<int> map = Insight.Common.Utilities.GetInverseMap(this.IncludedSimulations, ids, true);

                if (this.NodeValues != null)
                {
                    Parallel.ForEach(Insight.Common.Utilities.CreatePartitioner(this.NodeValues.Length, -1, 100), (partRange) =>
                    {
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            this.NodeValues[i] = Insight.Common.Utilities.ReMap(this.NodeValues[i], map);
                        }
                    });
                }

                if (this.ChunkedNodeValues != null && this.ChunkedNodeValues.Length > 0)
                {
                    for (int f = 0; f < this.ChunkedNodeValues.Length; f++)
                    {
                        int numSimulations = this.IncludedSimulations.Count;
                        int chunkCount = this.ChunkedNodeValues[f].Count / numSimulations;
                        // The per-node map is repeated with an offset for each node in the chunk.
                        // For example, with 3 simulations, map [0,2] and 2 nodes, newMap is
                        // [0,2,3,5].
                        List<int> newMap = new List<int>(map.Count * chunkCount);
                        for (int i = 0; i < chunkCount; i++)
                        {
                            newMap.AddRange(map.Select(j => j + numSimulations * i));
                        }
                        this.ChunkedNodeValues[f] = Insight.Common.Utilities.ReMap(this.ChunkedNodeValues[f], newMap);
                    }

                }

                this.IncludedSimulations = Common.Utilities.ReMap(this.IncludedSimulations, map);
            }
        }

        /// <summary>
        /// Records the grid sizes, voxel counts and division bits, then packs node values and
        /// positions in GetOrderedNodes order.
        /// </summary>
        private void SetData(RiskOctree octree, List<Guid> octreeIDs)
        {
            this.ni = octree.Levels[0].ni;
            this.nj = octree.Levels[0].nj;
            this.nk = octree.Levels[0].nk;

            // The deepest level is left out because its voxels are never divided, so the array
            // covers levels 1 to MaxLevel-1.
            this.NumLevelVoxels = new int[octree.Settings.MaxLevel - 1];
            for (int i = 1; i < octree.Settings.MaxLevel; i++)
            {
                this.NumLevelVoxels[i - 1] = octree.Levels[i].Voxels.Count;
            }

            this.LevelStructureArray = new BitArray(this.NumLevelVoxels.Sum());

            int count = 0;
            for (int i = 1; i < octree.Settings.MaxLevel; i++)
            {
                Level<RiskVoxel, RiskFace, CFDNode, RiskOctree> level = octree.Levels[i];
                for (int j = 0; j < level.Voxels.Count; j++)
                {
                    this.LevelStructureArray[count + j] = level.Voxels[j].Children != null;
                }
                count += this.NumLevelVoxels[i - 1];
            }

            List<RiskNode> allNodes = new List<RiskNode>(octree.AllNodes.Count);
            octree.GetOrderedNodes(allNodes);

            // The node count is split into about round(nodes × simulations / 1e8) chunks, with at
            // least 1. For example, 3e6 nodes with 50 simulations gives round(1.5), which is 2
            // chunks.
            double maxElements = 1e8;
            int collectionCount = allNodes.Count;
            int numSimulations = octreeIDs.Count;
            int max = Math.Max((int)Math.Round((double)collectionCount * numSimulations / maxElements), 1);
            this.ChunkedNodeValues = new List<float>[max];

            if (collectionCount > 0)
            {
                OrderablePartitioner<Tuple<int, int>> partitioner = Insight.Common.Utilities.CreatePartitioner(collectionCount, max, 100);
                // Each partition's start index gives its chunk slot, so chunks keep node order
                // whichever thread finishes first.
                var item1List = partitioner.GetDynamicPartitions().Select(p => p.Item1).ToList();
                object chunkLock = new object();

                Parallel.ForEach(partitioner, (partRange) =>
                {
                    List<float> chunk = new List<float>((partRange.Item2 - partRange.Item1) * numSimulations);
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        chunk.AddRange(allNodes[i].SimulationValues);
                    }

                    // The lock serialises the slot lookup and the write into the shared chunk
                    // array.
                    lock (chunkLock)
                    {
                        int index = item1List.IndexOf(partRange.Item1);
                        this.ChunkedNodeValues[index] = chunk;
                    }
                });
            }

            this.NodeX = new float[collectionCount];
            this.NodeY = new float[collectionCount];
            this.NodeZ = new float[collectionCount];

            // A second traversal in the same order lines the positions up with the packed values.
            List<RiskNode> sortedNodes = new List<RiskNode>(collectionCount);
            octree.GetOrderedNodes(sortedNodes);
            for (int i = 0; i < collectionCount; i++)
            {
                RiskNode n = sortedNodes[i];
                this.NodeX[i] = n.Position.X;
                this.NodeY[i] = n.Position.Y;
                this.NodeZ[i] = n.Position.Z;
            }

            // These IDs define the value order inside each node's group of floats.
            this.IncludedSimulations = octreeIDs;
        }
    }
}
