using Insight.CFD;
using Insight.Common;
using Insight.Geometry;
using Insight.Maths;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;


namespace Insight.Octrees
{
    /// <summary>
    /// This class is used to assist with the serialization/deserialization of CFDOctrees for retrieving voxels for freezing voxel meshes, saving solutions, and importing external solution domains.
    /// </summary>
    [Serializable()]
    class CFDOctreeSerializationHelper : ISerializable
    {
        #region Proproeties
        /// <summary>
        /// Number of nodes in the x-direction for Level 0  of the CFD Octree
        /// </summary>
        internal int ni { get; set; }
        /// <summary>
        /// Number of nodes in the y-direction for Level 0  of the CFD Octree
        /// </summary>
        internal int nj { get; set; }
        /// <summary>
        /// Number of nodes in the z-direction for Level 0  of the CFD Octree
        /// </summary>
        internal int nk { get; set; }
        /// <summary>
        /// An array representing the number of Voxels on each level of the CFD Octree (except for Level 0 since that is captured by ni, nj, nk)
        /// </summary>
        internal int[] NumLevelVoxels { get; set; }
        /// <summary>
        /// Array of arrays recording whether Voxels on each level are split (1 or 0)
        /// </summary>
        internal int[][] LevelStructureArray { get; set; }

        /// <summary>
        /// The number of nodes (except for Level 0 since that is captured by ni, nj, nk) that are being saved to be re-inserted later via deserialization.
        /// </summary>
        internal int NumSavedNodes { get; set; }
        /// <summary>
        /// The values of the nodes being saved in the serialization process
        /// </summary>
        internal float[] SavedValues { get; set; }
        /// <summary>
        /// Old values of the nodes being saved in the serialization process
        /// </summary>
        internal float[] SavedOldValues { get; set; }
        /// <summary>
        /// Old Old values of the nodes being saved in the serialization process
        /// </summary>
        internal float[] SavedOldOldValues { get; set; }
        /// <summary>
        /// X-Positions of the nodes being saved in the serialization process.  Ordered by bit/byte representation.
        /// </summary>
        internal float[] NodeX { get; set; }
        /// <summary>
        /// Y-Positions of the nodes being saved in the serialization process.  Ordered by bit/byte representation.
        /// </summary>
        internal float[] NodeY { get; set; }
        /// <summary>
        /// Z-Positions of the nodes being saved in the serialization process.  Ordered by bit/byte representation.
        /// </summary>
        internal float[] NodeZ { get; set; }
        /// <summary>
        /// X-Positions of the nodes that border a void space.  The values and positions can be found in SavedValues.
        /// </summary>
        internal float[] NeckNodeX { get; set; }
        /// <summary>
        /// Y-Positions of the nodes that border a void space.  The values and positions can be found in SavedValues.
        /// </summary>
        internal float[] NeckNodeY { get; set; }
        /// <summary>
        /// Z-Positions of the nodes that border a void space.  The values and positions can be found in SavedValues.
        /// </summary>
        internal float[] NeckNodeZ { get; set; }
        /// <summary>
        /// An array of distances between nodes and the closest boundary triangle that is saved when serializing.  Used for initializing a solver (bounding box scale, turbulence BCs, post-processing, reporting)
        /// </summary>
        internal float[] WallDistance { get; set; }
        /// <summary>
        /// An array of booleans determining if a node is frozen or not.  Used for initializing a solver (bounding box scale, turbulence BCs, post-processing, reporting)
        /// </summary>
        internal bool[] IsFrozen { get; set; }
        /// <summary>
        /// A collection of scalars to save - necessary so the SavedValues can be decoded on deserialization
        /// </summary>
        internal List<Scalar> SavedScalars { get; set; }
        /// <summary>
        /// The names of the variables that are being serialized, also used to decode the saved values
        /// </summary>
        internal List<string> SavedScalarNames { get; set; }
        /// <summary>
        /// A collection of XPositions of nodes on the first (XY only) level of an Octree.  Used if Octree was dividing in the Z-Direction first.
        /// </summary>
        internal List<float> LevelOneXPositions { get; set; }
        /// <summary>
        /// A collection of YPositions of nodes on the first (XY only) level of an Octree.  Used if Octree was dividing in the Z-Direction first.
        /// </summary>
        internal List<float> LevelOneYPositions { get; set; }
        /// <summary>
        /// A collection of ZPositions of levels in an Octree
        /// </summary>
        internal List<float> ZLevels { get; set; }
        /// <summary>
        /// A list of nodes that have not been flagged as with their value being set.  Used for setting the values of nodes that were not saved at the creation of the domain mesh.
        /// </summary>
        internal List<CFDNode> NodesRequiringInterpolation { get; set; }
        /// <summary>
        /// A boolean used to determine if the old values should be saved in the serialization process. Useful to reduce consumption of bandwidth on the cloud.
        /// </summary>
        internal bool SaveOldValues { get; set; }

        /// <summary>
        /// A boolean used to avoid saving unecessary information when serializing - it reduces complexity and file size
        /// </summary>
        internal bool SaveForRestart
        {
            get
            {
                return saveForRestart;
            }
            set
            {
                saveForRestart = value;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Defaults to true, so a helper counts as a restart save unless told otherwise.
        /// </summary>
        private bool saveForRestart = true;
        /// <summary>
        /// Construct an instance of a CFDOctreeSerializationHelper for solving, adding refinement regions, and radiation
        /// </summary>
        /// <param name="wrapper"></param>
        internal CFDOctreeSerializationHelper(CFDSimulationWrapper wrapper) : this(wrapper.Simulation.Octree, wrapper.MinimumScalarInfo, wrapper.Simulation.Settings.TemporalDiscretization != TemporalDiscretization.Steady)
        {
        }


        /// <summary>
        /// Construct an instance of a CFDOctreeSerializationHelper for Post-processing
        /// </summary>
        /// <param name="octree"></param>
        internal CFDOctreeSerializationHelper(CFDOctree octree) : this(octree, new List<Scalar>(), false)
        {

        }

        /// <summary>
        /// Assists in the serialization of a CFDOctree
        /// </summary>
        /// <param name="octree"></param>
        /// <param name="scalarsToSave"></param>
        /// <param name="saveOldValues"></param>
        internal CFDOctreeSerializationHelper(CFDOctree octree, List<Scalar> scalarsToSave, bool saveOldValues, bool saveToRestart = true)
        {
            // SetData reads SavedScalars and SaveOldValues, so both must be assigned before
            // SetData runs below.
            SavedScalars = scalarsToSave;
            // Names are stored next to the scalar values so the saved blocks can be matched to
            // variables by name when read back.
            SavedScalarNames = SavedScalars.Select(s => CFDSimulation.ScalarNames[s]).ToList();
            SaveOldValues = saveOldValues;
            SaveForRestart = saveToRestart;
            SetData(octree);
        }

        /// <summary>
        /// Reinitializes saved information for using the values in a CFD Simulation (including child-parent relationships, stencils, faces, edges, etc.)
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        internal CFDOctreeSerializationHelper(SerializationInfo info, StreamingContext context)
        {
            // Every key read here must match the key written in GetObjectData. Renaming a key on
            // either side breaks reading of streams that were already saved.
            ni = info.GetInt32("ni");
            nj = info.GetInt32("nj");
            nk = info.GetInt32("nk");

            // GetValue throws when a key is absent from the stream. Each optional key is wrapped
            // so that streams without it still load, and the property is left null.
            try
            {
                LevelOneXPositions = (List<float>)info.GetValue("LevelOneXPositions", typeof(List<float>));
                LevelOneYPositions = (List<float>)info.GetValue("LevelOneYPositions", typeof(List<float>));
            }
            catch (Exception) { }
            ZLevels = (List<float>)info.GetValue("ZLevels", typeof(List<float>));

            // The stream keys differ from the property names: NumVoxelsOnLevel and
            // DivisionStructure. The key is what matters when reading.
            NumLevelVoxels = (int[])info.GetValue("NumVoxelsOnLevel", typeof(int[]));
            LevelStructureArray = (int[][])info.GetValue("DivisionStructure", typeof(int[][]));

            NumSavedNodes = info.GetInt32("NumSavedNodes");
            SavedValues = (float[])info.GetValue("SavedValues", typeof(float[]));
            SavedOldValues = (float[])info.GetValue("SavedOldValues", typeof(float[]));
            try
            {
                SavedOldOldValues = (float[])info.GetValue("SavedOldOldValues", typeof(float[]));
            }
            catch(Exception) { }

            NodeX = (float[])info.GetValue("NodeX", typeof(float[]));
            NodeY = (float[])info.GetValue("NodeY", typeof(float[]));
            NodeZ = (float[])info.GetValue("NodeZ", typeof(float[]));

            try
            {
                NeckNodeX = (float[])info.GetValue("NeckNodeX", typeof(float[]));
                NeckNodeY = (float[])info.GetValue("NeckNodeY", typeof(float[]));
                NeckNodeZ = (float[])info.GetValue("NeckNodeZ", typeof(float[]));
            }
            catch (Exception) { }

            // An absent flag is treated as true, so WallDistance and IsFrozen are then expected in
            // the stream.
            try
            {
                SaveForRestart = info.GetBoolean("SaveForRestart");
            }
            catch(Exception)
            {
                SaveForRestart = true;
            }

            // When the flag is false, WallDistance and IsFrozen stay null. CreateOctree only
            // indexes them under the same flag.
            if (SaveForRestart)
            {
                WallDistance = (float[])info.GetValue("WallDistance", typeof(float[]));
            
                IsFrozen = (bool[])info.GetValue("IsFrozen", typeof(bool[]));
            }

            SavedScalars = (List<Scalar>)info.GetValue("SavedScalars", typeof(List<Scalar>));
            SavedScalarNames = (List<string>)info.GetValue("SavedScalarNames", typeof(List<string>));

            SaveOldValues = info.GetBoolean("SaveOldValues");
        }

        /// <summary>
        /// Used in the serialization process to save relevant node, voxel, and stencil information for reinitializing the state of a client or cloud-based simulation
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Key names and which keys are written must mirror the deserialization constructor.
            info.AddValue("ni", ni);
            info.AddValue("nj", nj);
            info.AddValue("nk", nk);

            info.AddValue("LevelOneXPositions", LevelOneXPositions);
            info.AddValue("LevelOneYPositions", LevelOneYPositions);
            info.AddValue("ZLevels", ZLevels);

            info.AddValue("NumVoxelsOnLevel", NumLevelVoxels);
            info.AddValue("DivisionStructure", LevelStructureArray);

            info.AddValue("NumSavedNodes", NumSavedNodes);
            info.AddValue("SavedValues", SavedValues);
            info.AddValue("SavedOldValues", SavedOldValues);
            info.AddValue("SavedOldOldValues", SavedOldOldValues);

            info.AddValue("NodeX", NodeX);
            info.AddValue("NodeY", NodeY);
            info.AddValue("NodeZ", NodeZ);

            info.AddValue("NeckNodeX", NeckNodeX);
            info.AddValue("NeckNodeY", NeckNodeY);
            info.AddValue("NeckNodeZ", NeckNodeZ);

            info.AddValue("SaveForRestart", SaveForRestart);

            // This must use the same condition as the read side, or the reader will look for keys
            // that were never written.
            if (SaveForRestart)
            {
                info.AddValue("WallDistance", WallDistance);

                info.AddValue("IsFrozen", IsFrozen);
            }


            info.AddValue("SavedScalars", SavedScalars);
            info.AddValue("SavedScalarNames", SavedScalarNames);

            info.AddValue("SaveOldValues", SaveOldValues);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Recreates a CFDOctree from the settings, geometry and porous regions stored within the wrapper.
        /// </summary>
        /// <param name="wrapper"></param>
        /// <returns></returns>
        internal CFDOctree CreateOctree(CFDSimulationWrapper wrapper)
        {
            return CreateOctree(wrapper.OctreeSettings, wrapper.IncludedGeometry, wrapper.IncludedPorousRegions);
        }

        /// <summary>
        /// Creates a new CFDOctree from settings, geometry, and porous region information, then restores the saved node values.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="geometries"></param>
        /// <param name="porousRegions"></param>
        /// <returns></returns>
        internal CFDOctree CreateOctree(CFDOctreeSettings settings, List<Geometry.Geometry> geometries, List<PorousRegion> porousRegions)
        {
            CFDOctree octree = new CFDOctree
            {
                Settings = settings
            };

            octree.Voxel = new CFDVoxel
            {
                Root = octree
            };

            octree.Geometry = geometries;
            octree.PorousRegions = porousRegions;
            octree.zLevels = ZLevels;

            // With XYGrading the saved lists are the graded positions and are used directly.
            // Otherwise they are level one node coordinates, applied further down once level one
            // exists.
            if (octree.Settings.XYGrading)
            {
                octree.xPositions = LevelOneXPositions;
                octree.yPositions = LevelOneYPositions;
            }

            foreach (Geometry.Geometry geom in octree.Geometry.Where(g => g.Enabled))
            {
                octree.Voxel.ContainedObjects.AddRange(geom.GetAllTriangles());
            }

            List<InsightTriangle> inflowTriangles = new List<InsightTriangle>();

            if (octree.Settings.Inflows != null)
            {
                List<Inflow> newInflows = Inflow.ExpandList(octree.Settings.Inflows);
                foreach (Inflow inflow in newInflows)
                {
                    inflowTriangles.AddRange(inflow.InflowEntity.Triangles.Select(t => t as InsightTriangle));
                }
                octree.Settings.Inflows = newInflows;

            }

            octree.GhostNodes = new List<GhostNode>();

            // Capacity MaxLevel + 1 covers levels 0 to MaxLevel. Only level 0 is built here; level
            // 1 is added below and the deeper levels come from DivideOctreeByArray.
            octree.Levels = new List<Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>>(octree.Settings.MaxLevel + 1)
                            { new Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>(0, octree) };

            octree.Levels[0].ni = ni;
            octree.Levels[0].nj = nj;
            octree.Levels[0].nk = nk;
            octree.Levels[0].NumChildren = ni * nj * nk;

            // Level 0 sizing is taken from the full extent of the domain bounding box.
            octree.Levels[0].SetLevelSizing(Vector3F.Subtract(octree.Settings.MaxPoint, octree.Settings.MinPoint));

            octree.Levels[0].SetStep();
            octree.Levels[0].SetEdgeNumbering();

            octree.Levels[0].Voxels.Add(octree.Voxel);
            octree.Voxel.Level = octree.Levels[0];

            octree.CreateLevelZero();
            octree.Levels.Add(new Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>(1, new Vector3F() { }, octree));
            // Level 0 must be divided into level 1 first, because the saved division structure
            // starts at level 1.
            octree.Levels[0].Divide(octree.Levels[1], true);

            octree.Levels[1].CreateVoxelList();
            octree.Levels[0].BuildConnectivity();
            octree.AllNodes = new List<CFDNode>();
            octree.AssignVoxelProperties();

            // This runs after level 1 exists and before the deeper levels are divided from it.
            if (!octree.Settings.XYGrading && LevelOneXPositions != null && LevelOneYPositions != null)
            {
                octree.OverwriteXYPositions(LevelOneXPositions, LevelOneYPositions);
            }

            // Nodes can only be listed and faces assigned once the whole saved structure has been
            // replayed.
            octree.DivideOctreeByArray(LevelStructureArray, NumLevelVoxels);
            octree.CreateAllNodesList(false);

            octree.AssignFaces();

            // Returned entries may be null; those are skipped below.
            CFDNode[] necks = octree.GetMatchingNodes(NeckNodeX, NeckNodeY, NeckNodeZ);
            if (necks != null)
            {
                // Neck flags are reset only when a match array is returned. Otherwise the flags
                // from octree creation are kept.
                octree.AllNodes.ForEach(n => n.ConfirmedNeck = false);
                foreach (CFDNode neck in necks)
                {
                    if (neck != null)
                        neck.ConfirmedNeck = true;
                }
            }

            if (inflowTriangles.Count > 0)
                octree.Voxel.RecursivePopulateContainedObjects(inflowTriangles);

            // Solver nodes must be set before the restore, because only solver nodes receive saved
            // values.
            octree.FinalizeOctreeCreation();
            octree.SetSolverNodes(false);

            octree.ForAllExternal(n => { n.IsInitialized = true; }, true);
            // Flags are cleared so that, after the restore, a true Flag marks exactly the nodes
            // that got saved values.
            octree.SetAllNodeFlags(false, false);
            // matchingNodes[i] pairs with entry i of every per-node saved array, so the
            // OrderedNodes order used in SetData is the index contract.
            CFDNode[] matchingNodes = octree.GetMatchingNodes(NodeX, NodeY, NodeZ);

            // One task runs per scalar, and each writes only its own scalar. Frozen, WallDistance
            // and Flag are written only by scalar 0, so no two tasks write the same node field.
            Parallel.For(0, SavedScalars.Count, s =>
            {
                CFDNode node;
                Action<CFDNode, float> setValues = CFDSimulation.SetScalarValue[SavedScalars[s]];
                bool hasOlds = CFDSimulation.HasOldValue(SavedScalars[s]);
                Action<CFDNode, float> setOlds = hasOlds ? CFDSimulation.SetScalarOldValue[SavedScalars[s]] : null;
                Action<CFDNode, float> setOldOlds = hasOlds ? CFDSimulation.SetScalarOldOldValue[SavedScalars[s]] : null;
                // Values are stored scalar-major. For example, with 1000 saved nodes, scalar 2 of
                // node 5 sits at 2 * 1000 + 5 = 2005.
                int offset = s * NumSavedNodes;
                for (int i = 0; i < matchingNodes.Length; i++)
                {
                    node = matchingNodes[i];
                    if(node != null && node.isSolverNode)
                    {
                        setValues(node, SavedValues[offset + i]);
                        if(hasOlds)
                        {
                            // When old values were not saved, old and old-old are both seeded with
                            // the current value.
                            if (SaveOldValues)
                            {
                                setOlds(node, SavedOldValues[offset + i]);
                                setOldOlds(node, SavedOldOldValues[offset + i]);
                            }
                            else
                            {
                                setOlds(node, SavedValues[offset + i]);
                                setOldOlds(node, SavedValues[offset + i]);
                            }
                        }
                        if (s == 0)
                        {
                            if (SaveForRestart)
                            {
                                node.Frozen = IsFrozen[i];
                                node.Stencil.WallDistance = WallDistance[i];
                            }
                            node.Flag = true;
                        }

                    }
                }
            });

            // When old values were not saved, SetData stores G's old values alone in
            // SavedOldValues, one block of NumSavedNodes long, so it is indexed by i with no
            // scalar offset. The length check skips the empty array.
            if (SavedScalars.Contains(Scalar.G) && !SaveOldValues && SavedOldValues.Length != 0)
            {
                CFDNode node;
                Action<CFDNode, float> setOlds = CFDSimulation.SetScalarOldValue[Scalar.G];
                for (int i = 0; i < matchingNodes.Length; i++)
                {
                    node = matchingNodes[i];
                    if (node != null && node.isSolverNode)
                    {
                        setOlds(node, SavedOldValues[i]);
                    }
                }

            }

            octree.UpdateStats(false, false);
            octree.NumVoxels = octree.Voxel.Count();
            // Nodes never flagged got no saved value. Their stencils are initialized so their
            // values can be interpolated.
            NodesRequiringInterpolation = octree.OrderedNodes.Where(n => !n.Flag).ToList();
            if (NodesRequiringInterpolation.Count > 0)
            {
                NodesRequiringInterpolation.ForEach(s => s.Stencil.Initialize());
            }
            // Flags are cleared again so the restore marking does not leak into later use.
            octree.SetAllNodeFlags(false, false);



            return octree;
        }



        /// <summary>
        /// Sets the data to be saved in the serialization process
        /// </summary>
        /// <param name="octree"></param>
        private void SetData(CFDOctree octree)
        {
            // Level 0 is not saved voxel by voxel; it is rebuilt from these counts and the
            // settings.
            ni = octree.Levels[0].ni;
            nj = octree.Levels[0].nj;
            nk = octree.Levels[0].nk;

            ZLevels = octree.zLevels;

            List<CFDNode> levelOne = octree.GetNodes(1);

            LevelOneXPositions = octree.Settings.XYGrading ? octree.xPositions : levelOne.Select(n => n.X).ToList();

            LevelOneYPositions = octree.Settings.XYGrading ? octree.yPositions : levelOne.Select(n => n.Y).ToList();

            // This records levels 1 to MaxLevel - 1 only. For example, MaxLevel 5 gives 4 entries,
            // for levels 1, 2, 3 and 4.
            NumLevelVoxels = new int[octree.Settings.MaxLevel - 1];

            for (int i = 1; i < octree.Settings.MaxLevel; i++)
            {
                NumLevelVoxels[i - 1] = octree.Levels[i].Voxels.Count;
            }

            // This is one flat row per voxel across all recorded levels. A level's rows start
            // after the counts of the levels before it. Voxels with no SplitProcess leave a null
            // row.
            LevelStructureArray = new int[NumLevelVoxels.Sum()][];

            int count = 0;
            for (int i = 1; i < octree.Settings.MaxLevel; i++)
            {
                Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree> level = octree.Levels[i];

                for (int j = 0; j < level.Voxels.Count; j++)
                {
                    List<int> SplitProcess = level.Voxels[j].SplitProcess;
                    if (SplitProcess != null)
                        LevelStructureArray[count + j] = SplitProcess.ToArray();
                }

                count += NumLevelVoxels[i - 1];
            }

            // The OrderedNodes order fixes the index used by every per-node array written below.
            NumSavedNodes = octree.OrderedNodes.Length;

            int c = NumSavedNodes * SavedScalars.Count;
            SavedValues = new float[c];
            // Empty arrays rather than null keep the restore-side Length check valid and keep the
            // stream small.
            SavedOldValues = SaveOldValues ? new float[c] : new float[0]; //Don't save old values if you don't have to on the cloud
            SavedOldOldValues = SaveOldValues ? new float[c] : new float[0];

            NodeX = new float[NumSavedNodes];
            NodeY = new float[NumSavedNodes];
            NodeZ = new float[NumSavedNodes];

            WallDistance = new float[NumSavedNodes];
            IsFrozen = new bool[NumSavedNodes];

            for (int i = 0; i < NumSavedNodes; i++)
            {
                CFDNode node = octree.OrderedNodes[i];
                NodeX[i] = node.X;
                NodeY[i] = node.Y;
                NodeZ[i] = node.Z;

                WallDistance[i] = node.Stencil.WallDistance;
                IsFrozen[i] = node.Frozen;
            }

            List<CFDNode> Necks = octree.AllNodes.Where(n => n.ConfirmedNeck == true).ToList();

            NeckNodeX = new float[Necks.Count];
            NeckNodeY = new float[Necks.Count];
            NeckNodeZ = new float[Necks.Count];

            for (int i = 0; i < Necks.Count; i++)
            {
                CFDNode node = Necks[i];
                NeckNodeX[i] = node.X;
                NeckNodeY[i] = node.Y;
                NeckNodeZ[i] = node.Z;
            }

            // Scalars without an old value store 0 for old and old-old.
            Func<CFDNode, float> defaultOldFunc = n => 0;

            int offset = 0;
            foreach (Scalar scalar in SavedScalars)
            {
                Func<CFDNode, float> getValues = CFDSimulation.GetScalarValue[scalar];
                Func<CFDNode, float> getOlds = CFDSimulation.HasOldValue(scalar) ? CFDSimulation.GetScalarOldValue[scalar] : defaultOldFunc;
                Func<CFDNode, float> getOldOlds = CFDSimulation.HasOldValue(scalar) ? CFDSimulation.GetScalarOldOldValue[scalar] : defaultOldFunc;

                for (int i = 0; i < NumSavedNodes; i++)
                {
                    CFDNode node = octree.OrderedNodes[i];
                    SavedValues[offset] = getValues(node);
                    if (SaveOldValues)
                    {
                        SavedOldValues[offset] = getOlds(node);
                        SavedOldOldValues[offset] = getOldOlds(node);
                    }
                    offset++;
                }
            }

            // Even when old values are skipped, G's old values are kept. They replace the empty
            // array as a single block of NumSavedNodes entries.
            if (SavedScalars.Contains(Scalar.G) && !SaveOldValues)
            {
                SavedOldValues = new float[NumSavedNodes];
                Func<CFDNode, float> getOlds = CFDSimulation.GetScalarOldValue[Scalar.G];

                for (int i = 0; i < NumSavedNodes; i++)
                {
                    CFDNode node = octree.OrderedNodes[i];
                    SavedOldValues[i] = getOlds(node);
                }
            }
        }

        /// <summary>
        /// A wrapper to compress the serialized data down to savable size
        /// </summary>
        /// <returns></returns>
        internal byte[] Compress()
        {
            // The true flag must match the one passed in Decompress for the bytes to read back.
            return Utilities.ObjectToByteArray(this, true);
        }

        /// <summary>
        /// Decompresses generated binary streams to serialize a CFDOctreeSerializationHelper object
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        internal static CFDOctreeSerializationHelper Decompress(byte[] stream)
        {
            return (CFDOctreeSerializationHelper)Utilities.ByteArrayToObject(stream, true);
        }

        #endregion Methods
    }
}
