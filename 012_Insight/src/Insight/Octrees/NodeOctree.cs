/*
 * Builds and queries an adaptive octree whose voxels share corner nodes and edges, and turns node
 * values into display geometry. Construction starts at the root voxel (CreateLevelZero), then
 * splits voxels level by level (DivideLevel). It ends with FinalizeOctreeCreation, which gathers
 * every distinct node into AllNodes. Most queries, flag resets, transforms and the contouring
 * methods then run over AllNodes, so it must be built before they are used. The per-node and
 * per-edge Flag fields are shared scratch marks: methods clear them, use them to visit each shared
 * node or edge once, and clear them again, so two such methods must not run at once on the same
 * octree.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.ServiceModel;

using MIConvexHull;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using Insight.Maths;
using Insight.Common;
using Insight.ViewModels;
using Insight.PostProcessing;

namespace Insight.Octrees
{
    /// <summary>
    /// Octree whose voxels own shared nodes (N) and edges (E); O is the concrete subclass itself,
    /// so base code can refer back to it.
    /// </summary>
    public abstract class NodeOctree<N, E, F, V, C, O> 
        : Octree<V, F, C, O>
        where N : BaseVoxelNode<N, E>, new()
        where E : BaseVoxelEdge<E, N>, new()
        where F : NodeFace<N, E, F, V, C, O>, new()
        where V : NodeVoxel<N, E, F, V, C, O>, new()
        where O : NodeOctree<N, E, F, V, C, O>, new()
    {
        /// <summary>
        /// Backing list of every distinct node, filled by CreateAllNodesList; null until then.
        /// </summary>
        List<N> allNodes;
        internal List<N> AllNodes { get { return allNodes; } set { allNodes = value; } }

        /// <summary>
        /// The root voxel gets its corner positions from the settings' min and max points, then
        /// node connectivity at level 0. Six fresh faces are created before
        /// MakeInwardFaceAssignments runs on them.
        /// </summary>
        internal override void CreateLevelZero()
        {
            Voxel.AssignPositionToNodes((Point3F)Settings.MinPoint, (Point3F)Settings.MaxPoint);

            Voxel.CreateNodeConnectivity(Voxel.Nodes, 0);

            for (int i = 0; i < 6; i++) Voxel.Faces[i] = new F();

            Voxel.MakeInwardFaceAssignments();
        }

        #region Geometry

        /// <summary>
        /// Converts the WPF colour to a System.Drawing colour and delegates to the overload below.
        /// </summary>
        internal List<Entity> ShowOctree(System.Windows.Media.Color color)
        {
            return ShowOctree(Utilities.ColorConversion(color));
        }
        /// <summary>
        /// Builds the wireframe entities and adds them to the viewport's preview layer; the list is
        /// returned so the caller can remove them later.
        /// </summary>
        internal List<Entity> ShowOctree(System.Drawing.Color color)
        {
            List<Entity> octreeEntities = GetEntities(color);

            AppViewModel.Viewport.AddRemoveEntities(octreeEntities, AppViewModel.Viewport.PreviewLayer, true, true);

            return octreeEntities;
        }
        /// <summary>
        /// Nodes of a single level.
        /// </summary>
        internal List<N> GetNodes(int level)
        {
            return GetNodes(level, level);
        }
        /// <summary>
        /// Collects the distinct nodes of the voxels in levels minLevel..maxLevel, each shared node
        /// listed once. Levels above the real top level, which is the smaller of Settings.MaxLevel
        /// and the last index of Levels, are skipped. With no levels the result is empty.
        /// </summary>
        internal List<N> GetNodes(int minLevel, int maxLevel)
        {
            if (Levels == null) return new List<N>();
            int actualMaxLevel = Math.Min(Settings.MaxLevel, Levels.Count - 1);

            // When the range reaches the top level, the prebuilt AllNodes list is returned
            // directly instead of being rebuilt.
            if (maxLevel >= actualMaxLevel && AllNodes != null && AllNodes.Count > 0) return AllNodes;

            // Flags mark nodes already added, so they must start cleared; they are cleared again
            // afterwards so later callers see a clean state.
            SetAllNodeFlags(false);

            // Capacity uses AllNodes.Count as an upper bound on the result size.
            List<N> nodes = new List<N>(AllNodes.Count);

            for (int level = minLevel; level <= maxLevel; level++)
            {
                if (level <= actualMaxLevel)
                {
                    foreach (V voxel in Levels[level].Voxels)
                    {
                        // A node shared with an earlier voxel is already flagged and is skipped
                        // here.
                        List<N> unflaggedNodes = voxel.Nodes.Where(n => !n.Flag).ToList();

                        if (unflaggedNodes.Count > 0)
                        {
                            nodes.AddRange(unflaggedNodes);

                            unflaggedNodes.ForEach(n => n.Flag = true);
                        }

                    }
                }
            }

            SetAllNodeFlags(false);

            return nodes;
        }

        /// <summary>
        /// Same de-duplication as above, but over an explicit voxel list, reading all eight corner
        /// nodes of each voxel.
        /// </summary>
        internal List<N> GetNodes(List<V> voxels)
        {
            SetAllNodeFlags(false);

            List<N> nodes = new List<N>(AllNodes.Count);

            N node;
            foreach (V voxel in voxels)
            {
                for (int i = 0; i < 8; i++)
                {
                    node = voxel.Nodes[i];

                    if (!node.Flag)
                    {
                        nodes.Add(node);
                        node.Flag = true;
                    }
                }
            }

            SetAllNodeFlags(false);

            return nodes;
        }

        /// <summary>
        /// Produces one line entity per straight run of collinear edges through a node, rather than
        /// one per edge. Edge flags are first cleared on the up to six edges of every node. A null
        /// edge means no neighbour in that direction.
        /// </summary>
        internal virtual List<Entity> GetEntities(System.Drawing.Color color)
        {
            List<Entity> entities = new List<Entity>();

            foreach (N node in AllNodes)
            {
                for (int n = 0; n < 6; n++)
                {
                    E e = node.GetEdge(n);

                    if (e != null) e.Flag = false;
                }
            }

            E edgePlus, edgeMinus;
            N extendedPlus, extendedMinus;
            foreach (N node in AllNodes)
            {
                // For each of the three axes, the run is extended in the plus and minus directions
                // from this node. A missing or already flagged edge leaves that end at the node
                // itself.
                for (int i = 0; i < 3; i++)
                {
                    edgePlus = node.GetPlusEdge(i);
                    edgeMinus = node.GetMinusEdge(i);

                    extendedPlus = (edgePlus != null && !edgePlus.Flag) ? edgePlus.ExtendEdge(true) : node;
                    extendedMinus = (edgeMinus != null && !edgeMinus.Flag) ? edgeMinus.ExtendEdge(false) : node;

                    // If both ends are still the node, no segment exists on this axis and nothing
                    // is drawn.
                    if (extendedPlus != extendedMinus)
                    {
                        entities.Add(BaseVoxelEdge<E, N>.GetEntity(color, extendedMinus, extendedPlus, 1f));
                    }
                }
            }

            return entities;
        }
        /// <summary>
        /// Nearest-node lookups by linear scan over AllNodes.
        /// </summary>
        internal N GetNearestNode(Point3D p)     => GetNearestNode(p.X, p.Y, p.Z);
        internal N GetNearestNode(Point3F p)     => GetNearestNode(p.X, p.Y, p.Z);
        /// <summary>
        /// Rotates the point about the Z axis by minus domainAngle degrees before searching. For
        /// example, with 90°, (1, 0) becomes (0, −1).
        /// </summary>
        internal N GetNearestNode(double x, double y, double z, double domainAngle)
        {
            double cosDomainRad = Math.Cos(Utilities.deg2rad(domainAngle));
            double sinDomainRad = Math.Sin(Utilities.deg2rad(domainAngle));

            double rotatedX = x * cosDomainRad + y * sinDomainRad;
            double rotatedY = -x * sinDomainRad + y * cosDomainRad;

            return GetNearestNode(rotatedX, rotatedY, z);
        }
        /// <summary>
        /// Compares squared distances, which keeps the same ordering as true distances without a
        /// square root. On a tie the first node wins, and an empty AllNodes returns default(N).
        /// </summary>
        internal N GetNearestNode(double x, double y, double z)
        {
            double minDistance = double.MaxValue;
            double d;

            N result = default(N);

            for (int i = 0; i < AllNodes.Count; i++)
            {
                d = AllNodes[i].Position.SquaredDistanceTo(x, y, z);

                if (d < minDistance)
                {
                    minDistance = d;
                    result = AllNodes[i];
                }
            }

            return result;
        }
        /// <summary>
        /// Same scan, but returns the position in AllNodes; it returns 0 when AllNodes is empty,
        /// which cannot be told apart from a match at index 0.
        /// </summary>
        internal int GetIndexOfNearestNode(double x, double y, double z)
        {
            double minDistance = double.MaxValue;
            double d;

            int result = 0;

            for (int i = 0; i < AllNodes.Count; i++)
            {
                d = AllNodes[i].Position.SquaredDistanceTo(x, y, z);

                if (d < minDistance)
                {
                    minDistance = d;
                    result = i;
                }
            }

            return result;
        }

        #endregion

        #region Intercell

        /// <summary>
        /// Two parallel passes over the same partition. The first stores each voxel's
        /// DivideCondition, the second divides the marked voxels into newLevel. This way every
        /// condition of the level is evaluated before any voxel of it is divided. With inParallel
        /// false the partitioner is given a parallelism of 1.
        /// </summary>
        internal override void DivideLevel(Level<V, F, C, O> currentLevel, Level<V, F, C, O> newLevel, bool inParallel = true)
        {
            if (currentLevel.Voxels.Count > 0)
            {
                var partition = Utilities.CreatePartitioner(currentLevel.Voxels.Count, inParallel ? ProjectOptions.parallelOptions.MaxDegreeOfParallelism : 1);

                Parallel.ForEach(partition, range =>
                {
                    V v;
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        v = currentLevel.Voxels[i];
                        v.DivideConditionTrue = v.DivideCondition();
                    }
                });

                Parallel.ForEach(partition, range =>
                {
                    V v;
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        v = currentLevel.Voxels[i];

                        if (v.DivideConditionTrue) v.Divide(newLevel);
                    }
                });
            }
        }
        /// <summary>
        /// The node list is built before the base finalisation runs.
        /// </summary>
        internal override void FinalizeOctreeCreation()
        {
            CreateAllNodesList();
            base.FinalizeOctreeCreation();
        }
        /// <summary>
        /// Sizes AllNodes at twice the distinct-node count, then clears isInOrderedList on every
        /// voxel's nodes. This lets GetOrderedAllNodes, walking down from the root, append each
        /// node once in its own order.
        /// </summary>
        internal virtual void CreateAllNodesList(bool clean = false)
        {
            int nUnits = CountNodes() * 2;

            AllNodes = new List<N>(nUnits);

            ForAllVoxels(v => { for (int i = 0; i < 8; i++) v.Nodes[i].isInOrderedList = false; }, true);
            Voxel.GetOrderedAllNodes(AllNodes);
        }

        /// <summary>
        /// Counts distinct nodes by flagging them through the voxels of every level.
        /// SetNodeFlagsOnVoxelNodes is used rather than SetAllNodeFlags because this runs while
        /// AllNodes is still being built.
        /// </summary>
        internal int CountNodes()
        {
            SetNodeFlagsOnVoxelNodes(false);

            int n = 0;

            for (int i = 0; i < Levels.Count; i++)
            {
                foreach (V voxel in Levels[i].Voxels)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if (!voxel.Nodes[j].Flag)
                        {
                            n++;
                            voxel.Nodes[j].Flag = true;
                        }
                    }
                }
            }

            SetNodeFlagsOnVoxelNodes(false);

            return n;
        }

        /// <summary>
        /// Does nothing when AllNodes is null or empty. In parallel mode the action must be safe to
        /// run concurrently on different nodes.
        /// </summary>
        internal virtual void ForAllNodes(Action<N> action, bool parallel = false)
        {
            if (AllNodes != null && AllNodes.Count > 0)
            {
                if (parallel)
                {
                    Parallel.ForEach(
                        Utilities.CreatePartitioner(AllNodes.Count),
                        (part, loopState) =>
                        {
                            for (int i = part.Item1; i < part.Item2; i++) action(AllNodes[i]);
                        }
                    );
                }
                else AllNodes.ForEach(n => action(n));
            }
        }

        /// <summary>
        /// Flag2 is only touched when includeFlag2 is set; always runs in parallel over AllNodes.
        /// </summary>
        internal void SetAllNodeFlags(bool value, bool includeFlag2 = false)
        {
            ForAllNodes(n =>
            {
                n.Flag = value;
                if (includeFlag2) n.Flag2 = value;
            },
            parallel: true);
        }

        /// <summary>
        /// Reaches nodes through voxels, level by level, so it works before AllNodes exists; a
        /// shared node may be written several times with the same value.
        /// </summary>
        internal void SetNodeFlagsOnVoxelNodes(bool value)
        {
            List<V> voxels;

            for (int i = 0; i < Levels.Count; i++)
            {
                voxels = Levels[i].Voxels;

                if (voxels.Count > 0)
                {
                    Parallel.ForEach(
                        Utilities.CreatePartitioner(voxels.Count),
                        (part, loopState) =>
                        {
                            for (int j = part.Item1; j < part.Item2; j++) voxels[j].SetAllNodeFlags(value);
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Clears or sets edge flags through each voxel of each level, in parallel within a level.
        /// </summary>
        internal void SetAllEdgeFlags(bool value)
        {
            List<V> voxels;

            for (int i = 0; i < Levels.Count; i++)
            {
                voxels = Levels[i].Voxels;

                if (voxels.Count > 0)
                {
                    Parallel.ForEach(
                        Utilities.CreatePartitioner(voxels.Count),
                        (part, loopState) =>
                        {
                            for (int j = part.Item1; j < part.Item2; j++) voxels[j].SetAllEdgeFlags(value);
                        }
                    );
                }
            }
        }

        internal void ShowValues(List<float> values)
        {
            BaseVoxelNode<N, E>.ShowValues(AllNodes, values);
        }

        /// <summary>
        /// Root-voxel volume times the volume-weighted average of the value, giving an integral
        /// over the domain.
        /// </summary>
        internal float GetVolumeSum(Func<N, float> getValue)
        {
            return Voxel.GetVolumeAverage(getValue) * Voxel.Volume();
        }

        /// <summary>
        /// Only node positions are transformed here, so geometry derived from them must be rebuilt
        /// by the caller.
        /// </summary>
        internal override void Transform(Transformation xform)
        {
            foreach (var n in AllNodes)
            {
                n.Transform(xform);
            }
        }

        #endregion

        #region Restructuring

        /// <summary>
        /// Each coordinate blends the root's nodes 0 and 7 with an independent random weight. A
        /// weight of 1 gives node 0's coordinate and 0 gives node 7's, so every point lies in the
        /// box between those two nodes.
        /// </summary>
        internal List<Point3D> GetRandomPoints(int nPoints)
        {
            List<Point3D> points = new List<Point3D>(nPoints);

            double x, y, z;
            for (int i = 0; i < nPoints; i++)
            {
                x = ThreadSafeRandom.NextDouble();
                y = ThreadSafeRandom.NextDouble();
                z = ThreadSafeRandom.NextDouble();

                points.Add(new Point3D(
                    x * Voxel.Nodes[0].Position.X + (1 - x) * Voxel.Nodes[7].Position.X,
                    y * Voxel.Nodes[0].Position.Y + (1 - y) * Voxel.Nodes[7].Position.Y,
                    z * Voxel.Nodes[0].Position.Z + (1 - z) * Voxel.Nodes[7].Position.Z
                ));
            }

            return points;
        }

        /// <summary>
        /// Recursive search from the root collects the voxels that intersect the given voxel.
        /// </summary>
        internal List<V> GetIntersectingVoxels(V voxel)
        {
            List<V> intersectingVoxels = new List<V>();

            Voxel.GetIntersectingVoxels(voxel, ref intersectingVoxels);

            return intersectingVoxels;
        }

        internal V GetContainingVoxel(Point3F point)           => GetContainingVoxel(point.X, point.Y, point.Z);
        internal V GetContainingVoxel(float x, float y, float z)
        {
            return Voxel.SearchDown(x, y, z, 1000);
        }

        /// <summary>
        /// Pre- and post-hooks bracket a loop that calls DivideVoxels serially, without recomputing
        /// conditions, until it returns false.
        /// </summary>
        internal virtual void BatchDivide(List<V> voxels)
        {
            PreBatchAdaption();
            do { } while (DivideVoxels(voxels, true, false));
            PostBatchAdaption();
        }
        /// <summary>
        /// Children are removed first, then the voxel lists of level 1 and up are rebuilt so the
        /// levels no longer hold the removed voxels; level 0 is left as is.
        /// </summary>
        internal virtual void BatchMerge(List<V> voxels)
        {
            foreach (V voxel in voxels) voxel.RemoveChildren();

            CreateVoxelLists();
        }

        /// <summary>
        /// Only voxels without children are considered. Stale DivideConditionTrue marks on every
        /// level from 1 up are reset before conditions are optionally recomputed in parallel.
        /// </summary>
        internal virtual bool DivideVoxels(List<V> voxels, bool inParallel = true, bool calculateDivideCondition = true)
        {
            ParallelOptions options = inParallel ? ProjectOptions.parallelOptions : new ParallelOptions { MaxDegreeOfParallelism = 1 };

            List<V> ancestorVoxels = voxels.Where(v => v.Children == null).ToList();
            for (int l = 1; l < Levels.Count; l++) Levels[l].Voxels.ForEach(v => v.DivideConditionTrue = false);

            if (calculateDivideCondition)
            {
                Parallel.ForEach
                (
                    ancestorVoxels,
                    options,
                    v => v.DivideConditionTrue = v.DivideCondition()
                );
            }

            return false;
        }

        internal virtual void CreateVoxelLists()
        {
            for (int level = 1; level < Levels.Count; level++)
            {
                Levels[level].CreateVoxelList();
            }
        }

        internal virtual void PreBatchAdaption()
        { }
        internal virtual void PostBatchAdaption()
        { }

        #endregion

        #region CoordinateSystems

        /// <summary>
        /// Global/octree conversions; angles arrive in degrees and are converted to radians, cast
        /// to float for the single-precision overloads.
        /// </summary>
        internal Point3D FromGlobalToOctree(double x, double y, double z, double angleFromX)                { return Utilities.FromGlobalToOctree(x, y, z, Utilities.deg2rad(angleFromX));  }
        internal Point3D FromGlobalToOctree(Point3D global, double angleFromX)                              { return Utilities.FromGlobalToOctree(global, Utilities.deg2rad(angleFromX));   }
        internal Point3F FromGlobalToOctree(Point3F global, double angleFromX)                              { return Utilities.FromGlobalToOctree(global, (float)Utilities.deg2rad(angleFromX)); }
        internal Vector3F FromGlobalToOctree(Vector3F global, double angleFromX)                            { return Utilities.FromGlobalToOctree(global, (float)Utilities.deg2rad(angleFromX)); }
        internal Vector3D FromGlobalToOctree(Vector3D global, double angleFromX)                            { return Utilities.FromGlobalToOctree(global, Utilities.deg2rad(angleFromX)); }
        internal (double, double, double) FromGlobalToOctreeT(double x, double y, double z, double angleFromX) { return Utilities.FromGlobalToOctreeT(x, y, z, Utilities.deg2rad(angleFromX)); }
        internal (float, float, float) FromGlobalToOctreeTF(double x, double y, double z, double angleFromX) { return Utilities.FromGlobalToOctreeTF(x, y, z, Utilities.deg2rad(angleFromX)); }

        internal (double, double, double) FromOctreeToGlobalT(double x, double y, double z, double angleFromX) { return Utilities.FromOctreeToGlobalT(x, y, z, Utilities.deg2rad(angleFromX)); }
        internal (float, float, float) FromOctreeToGlobalTF(double x, double y, double z, double angleFromX)
            => Utilities.FromOctreeToGlobalTF(x, y, z, Utilities.deg2rad(angleFromX));
        internal Point3D FromOctreeToGlobal(double x, double y, double z, double angleFromX)                { return Utilities.FromOctreeToGlobal(x, y, z, Utilities.deg2rad(angleFromX));  }
        internal Point3D FromOctreeToGlobal(Point3D octree, double angleFromX)                              { return Utilities.FromOctreeToGlobal(octree, Utilities.deg2rad(angleFromX));   }
        internal Vector3D FromOctreeToGlobal(Vector3D octree, double angleFromX)                            { return Utilities.FromOctreeToGlobal(octree, Utilities.deg2rad(angleFromX));   }
        internal Point3F FromOctreeToGlobal(Point3F octree, double angleFromX)                              { return Utilities.FromOctreeToGlobal(octree, (float)Utilities.deg2rad(angleFromX)); }
        internal Vector3F FromOctreeToGlobal(Vector3F octree, double angleFromX)                            { return Utilities.FromOctreeToGlobal(octree, (float)Utilities.deg2rad(angleFromX)); }

        #endregion

        #region PostProcessing

        /// <summary>
        /// Contour-level overloads: without explicit bounds, min and max come from the value over
        /// every node in AllNodes. The linspace of levels is returned through the out parameter.
        /// </summary>
        internal InsightMesh[] MarchingSquares(Plane p, Func<N, float> getValue, int numLevels, out float[] levels)
        {
            float min = AllNodes.Min(n => getValue(n));
            float max = AllNodes.Max(n => getValue(n));

            return MarchingSquares(p, getValue, min, max, numLevels, out levels);
        }
        internal InsightMesh[] MarchingSquares(Plane p, Func<N, float> getValue, float min, float max, int numLevels, out float[] levels)
        {
            levels = Utilities.linspace(min, max, numLevels);

            return MarchingSquares(p, getValue, levels);
        }

        internal InsightMesh[] MarchingSquares(Plane p, Func<N, float> getValue, int numLevels)
        {
            float min = AllNodes.Min(n => getValue(n));
            float max = AllNodes.Max(n => getValue(n));

            return MarchingSquares(p, getValue, min, max, numLevels);
        }
        internal InsightMesh[] MarchingSquares(Plane p, Func<N, float> getValue, float min, float max, int numLevels)
        {
            float[] levels = Utilities.linspace(min, max, numLevels);

            return MarchingSquares(p, getValue, levels);
        }
        /// <summary>
        /// Builds one filled contour mesh per interval between consecutive levels, so n levels give
        /// n − 1 meshes; fewer than two levels give none. Each voxel cut by the plane becomes a
        /// contour square of four interpolated nodes. Each square is then tessellated for every
        /// interval its value range touches.
        /// </summary>
        internal InsightMesh[] MarchingSquares(Plane p, Func<N, float> getValue, float[] levels)
        {
            int numIntervals = levels.Length - 1;

            float[] intervalMinValue = new float[numIntervals];
            float[] intervalMaxValue = new float[numIntervals];

            InsightMesh[] intervalMeshes = new InsightMesh[numIntervals];
            List<InsightTriangle>[] triangles = new List<InsightTriangle>[numIntervals];
            List<Point3D>[] vertices = new List<Point3D>[numIntervals];

            for (int i = 0; i < numIntervals; i++)
            {
                intervalMeshes[i] = new InsightMesh(meshNatureType.Smooth) { EdgeStyle = meshEdgeStyleType.None };
                triangles[i] = new List<InsightTriangle>();
                vertices[i] = new List<Point3D>();

                intervalMinValue[i] = levels[i];
                intervalMaxValue[i] = levels[i + 1];
            }

            // Plane normal picks the axis: 2 when it equals Z, 1 when it equals Y, otherwise 0
            // (X).
            int normalDirection = 0;

            if ((Point3D)p.AxisZ == Vector3D.AxisZ) normalDirection = 2;
            else if (((Point3D)p.AxisZ) == Vector3D.AxisY) normalDirection = 1;

            var intersectingVoxels = GetVoxelsCutByPlane(p);

            int[] voxelMinInterval = new int[intersectingVoxels.Count];
            int[] voxelMaxInterval = new int[intersectingVoxels.Count];
            ContourSquare<N, E>[] contourSquares = new ContourSquare<N, E>[intersectingVoxels.Count];

            Parallel.For(
                0, intersectingVoxels.Count,
                (v) =>
                {
                    V voxel = intersectingVoxels[v];

                    float voxelMinValue = voxel.GetMinValue(getValue);
                    float voxelMaxValue = voxel.GetMaxValue(getValue);

                    // Finds the range of intervals a voxel can contribute to. With levels
                    // [0,1,2,3], voxel min 1.5 and max 1.8: the upward scan stops at interval 2
                    // because 1.5 < 2, leaving min interval 1. The downward scan stops at interval
                    // 0 because 1.8 > 1, leaving max interval 1. So only interval 1 is
                    // tessellated.
                    voxelMinInterval[v] = 0;
                    voxelMaxInterval[v] = numIntervals - 1;

                    for (int i = 0; i < numIntervals; i++)
                    {
                        if (voxelMinValue < intervalMinValue[i]) break;

                        voxelMinInterval[v] = i;
                    }

                    for (int i = numIntervals - 1; i >= 0; i--)
                    {
                        if (voxelMaxValue > intervalMaxValue[i]) break;

                        voxelMaxInterval[v] = i;
                    }

                    // Paired node lists on the two sides of the plane, one per square corner; each
                    // InterpolatedNode interpolates the value and position where the plane cuts
                    // between a pair.
                    var clockWiseNodes = voxel.GetAntiClockwiseNodes(normalDirection, false);
                    var antiClockWiseNodes = voxel.GetAntiClockwiseNodes(normalDirection, true);
                    InterpolatedNode<N, E>[] interpolatedNodes = new InterpolatedNode<N, E>[4];
                    
                    for (int i = 0; i < 4; i++)
                    {
                        interpolatedNodes[i] = new InterpolatedNode<N, E>(clockWiseNodes[i], antiClockWiseNodes[i], p, normalDirection, getValue);
                    }

                    contourSquares[v] = new ContourSquare<N, E>(interpolatedNodes);
                });

            // Each interval runs in its own iteration and writes only vertices[i] and
            // triangles[i], so those lists need no lock. Only the contour squares are shared
            // across intervals.
            Parallel.For(
                0, numIntervals,
                i =>
            {
                // Each interval visits the squares in its own shuffled order, so intervals running
                // at once do not all walk the squares in the same sequence.
                var random = Enumerable.Range(0, intersectingVoxels.Count).ToList();
                random.Shuffle();
                foreach (int v in random)
                {
                    //Test for if the interval is within the voxel bounds
                    if (i >= voxelMinInterval[v] && i <= voxelMaxInterval[v])
                    {
                        //Two or more iso values can both find an intersection with a voxel, so the tessellation
                        // of a contour square is done under its lock.
                        InsightMesh mesh;
                        lock (contourSquares[v].lockObj)
                        {
                            mesh = contourSquares[v].Tessellate(intervalMinValue[i], intervalMaxValue[i]);
                        }
                        if (mesh.Triangles.Length > 0)
                        {
                            // Tessellated triangles index the square's own vertices from 0.
                            // Shifting them by the vertices already collected makes them index the
                            // combined list; for example, with 12 vertices so far, local index 2
                            // becomes 14.
                            int nVerticesSoFar = vertices[i].Count;

                            vertices[i].AddRange(mesh.Vertices);

                            foreach (IndexTriangle t in mesh.Triangles)
                            {
                                t.V1 += nVerticesSoFar;
                                t.V2 += nVerticesSoFar;
                                t.V3 += nVerticesSoFar;
                            }

                            triangles[i].AddRange(mesh.Triangles.Select(t => t as InsightTriangle));
                        }
                    }
                }
            });

            // Final assembly per interval: arrays are set, then indexed and regenerated for
            // display.
            Parallel.For(
                0, numIntervals,
                i =>
                {
                    intervalMeshes[i].Vertices = vertices[i].ToArray();
                    intervalMeshes[i].Triangles = triangles[i].ToArray();
                    intervalMeshes[i].Index();

                    intervalMeshes[i].Regen(1);
                });

            return intervalMeshes;
        }

        /// <summary>
        /// Extracts the iso-surface at level from undivided voxels. Each voxel's eight node values
        /// form a case number, with bit i set when the i-th node, in parse order, is below level.
        /// The edge table then gives which of the twelve edges are cut. The triangle table lists
        /// triples of those edges, ended by −1. Returns null when no triangle is produced.
        /// </summary>
        internal InsightMesh MarchingCubes(Func<N, float> getValue, float level)
        {
            // Vertex index per cut edge of the current voxel, valid only for edges whose bit is
            // set in this case.
            int[] vertlist = new int[12];
            int num;

            List<Point3F> vertices = new List<Point3F>();
            List<InsightTriangle> triangles = new List<InsightTriangle>();
            List<V> voxels = GetUndividedVoxels();

            int[] power_of_2 = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048 };
            int[] start_node = new int[] { 0, 1, 0, 1, 0, 1, 0, 1, 2, 2, 2, 2 };
            int[] start_edge = new int[] { 0, 1, 2, 0, 4, 5, 6, 4, 0, 1, 3, 2 };
            int[] end_edge = new int[] { 1, 3, 3, 2, 5, 7, 7, 6, 4, 5, 7, 6 };
            int[] parse = new int[] { 0, 1, 3, 2, 4, 5, 7, 6 };
            int[] edgeTable = Utilities.MarchingCubesEdgeTable;
            int[,] triTable = Utilities.MarchingCubesTriangleTable;

            // Edge flags mark edges whose vertex is already in the list. They are cleared before
            // the pass so shared edges between voxels produce one vertex, and cleared after so the
            // marks do not leak.
            foreach (V voxel in voxels)
            {
                voxel.SetAllEdgeFlags(false);
            }

            foreach (V v in voxels)
            {
                num = 0;

                for (int i = 0; i < 8; i++)
                {
                    float val = getValue(v.Nodes[parse[i]]);
                    if (val < level) num |= power_of_2[i];
                }

                if (edgeTable[num] != 0)
                {
                    for (int i = 0; i < 12; i++)
                    {
                        if ((edgeTable[num] & power_of_2[i]) != 0)
                            vertlist[i] = Interpolate(v.Nodes[start_edge[i]], v.Nodes[end_edge[i]], start_node[i], vertices, getValue, level);
                    }

                    for (int i = 0; triTable[num, i] != -1; i += 3)
                    {
                        // Triangle corners are added in reverse table order, which flips the
                        // winding and so the facing of each triangle.
                        triangles.Add(new InsightTriangle(vertlist[triTable[num, (i + 2)]], vertlist[triTable[num, (i + 1)]], vertlist[triTable[num, (i + 0)]]));
                    }
                }
            }

            foreach (V voxel in voxels)
            {
                voxel.SetAllEdgeFlags(false);
            }

            InsightMesh mesh = new InsightMesh(meshNatureType.MulticolorSmooth, meshEdgeStyleType.None);

            if (triangles.Count > 0)
            {
                mesh.Vertices = vertices.Select(v => (Point3D)v).ToArray();
                mesh.Triangles = triangles.ToArray();

                return mesh;
            }

            return null;
        }
        /// <summary>
        /// Finds the vertex where the iso-level crosses the voxel side from startNode to endNode
        /// along axis direction. The side may be split into several edges by nodes of finer
        /// neighbours. The walk along plus edges stops at the first sub-edge that strictly crosses
        /// level. If none crosses, the first edge from startNode is used, so neighbouring voxels
        /// agree on the vertex.
        /// </summary>
        internal int Interpolate(N startNode, N endNode, int direction, List<Point3F> vertices, Func<N, float> getValue, float level)
        {
            E edge = startNode.GetPlusEdge(direction);

            // The loop stops before testing the sub-edge that ends at endNode; the check below
            // tests that final edge.
            while (edge != null && edge.EndNode != endNode)
            {
                if (UseEdgeForInterpolation(edge, getValue, level))
                    break;

                edge = edge.EndNode.GetPlusEdge(direction);
            }

            if (edge == null || !UseEdgeForInterpolation(edge, getValue, level))
                edge = startNode.GetPlusEdge(direction); //Reset edge to plus direction edge from start node to revert to previous interpolation with end node.

            // An edge already flagged in this pass shares its earlier vertex instead of adding a
            // duplicate.
            if (edge.Flag)
                return edge.IsoIndex;

            float startValue = getValue(edge.StartNode);
            float endValue = getValue(edge.EndNode);
            // No crossing or equal end values: the start node's position is used as the vertex.
            if (startValue == endValue || level > Math.Max(startValue, endValue) || level < Math.Min(startValue, endValue))
                vertices.Add(edge.StartNode.Position);
            else
            {
                // Linear interpolation: start 2, end 6, level 3 gives diff 0.25, a quarter of the
                // way from start to end.
                float diff = ((float)level - startValue) / (endValue - startValue);
                vertices.Add((1 - diff) * edge.StartNode.Position + diff * edge.EndNode.Position);
            }

            edge.Flag = true;
            edge.IsoIndex = vertices.Count - 1;

            return edge.IsoIndex;
        }
        /// <summary>
        /// True only for a strict crossing; an end value exactly equal to level does not count.
        /// </summary>
        private bool UseEdgeForInterpolation(E edge, Func<N, float> getValue, float level)
        {
            float v1 = getValue(edge.StartNode);
            float v2 = getValue(edge.EndNode);

            return ((v1 > level && v2 < level) || (v1 < level && v2 > level));
        }

        #endregion
    }
}
