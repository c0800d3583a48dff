using Insight.CFD;
using Insight.Common;
using Insight.Geometry;
using Insight.Maths;
using Insight.ViewModels;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.Octrees
{
    /// <summary>
    /// The generic arguments tie the base octree to the CFD node, edge, face, voxel and triangle
    /// types, so base-class walks hand back CFD objects directly.
    /// </summary>
    public class CFDOctree : NodeOctree<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>, INotifyPropertyChanged
    {
        #region Probe Structures
        /// <summary>
        /// Marked NonSerialized so handlers attached by views are not written out with the octree;
        /// UpdateStats raises it once per level with the level as sender.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        internal static int[][] AdaptionToSplitProcess = new int[][]
            {null, 
            new int[] { 0, 0 },
            new int[] { 0, 1 },
            new int[] { 0, 0, 0, 1, 1, 1 },
            new int[] { 0, 2 },
            new int[] { 0, 0, 0, 2, 1, 2 },
            new int[] { 0, 1, 0, 2, 2, 2 },
            new int[] { 0, 0, 0, 1, 1, 1, 0, 2, 1, 2, 2, 2, 3, 2 } };

        /// <summary>
        /// Translates an octree face to the node type bits that mark nodes on it. All maps to the
        /// bitwise union of every face flag plus InternalBoundary. GetNodesAtBoundary and
        /// OctreeBoundaryNodeSelector look boundaries up here, so a value absent from this table
        /// throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<OctreeBoundary, NodeType> BoundaryNodeTypeDict = new Dictionary<OctreeBoundary, NodeType>()
        {
            {OctreeBoundary.PlusI, NodeType.PlusIBoundary},
            {OctreeBoundary.PlusJ, NodeType.PlusJBoundary},
            {OctreeBoundary.PlusK, NodeType.PlusKBoundary},
            {OctreeBoundary.MinusI, NodeType.MinusIBoundary},
            {OctreeBoundary.MinusJ, NodeType.MinusJBoundary},
            {OctreeBoundary.MinusK, NodeType.MinusKBoundary},
            {OctreeBoundary.Geometry, NodeType.InternalBoundary},
            {OctreeBoundary.All, NodeType.MinusIBoundary | NodeType.PlusIBoundary | NodeType.MinusJBoundary |
                NodeType.PlusJBoundary | NodeType.MinusKBoundary | NodeType.PlusKBoundary | NodeType.InternalBoundary}
        };
        #endregion


        #region Properties
        /// <summary>
        /// When set, holds nk + 1 level-1 layer heights, the first at MinPoint.Z and the last at
        /// MaxPoint.Z, and GetLevel1ContainingVoxel searches it instead of dividing the height
        /// evenly. SetBoundaryLayerZValues fills it, a z list passed to the constructor replaces
        /// it, and Expand on the plus-K face appends a new top.
        /// </summary>
        internal List<float> zLevels;                  // boundary layer grading z-split values
        /// <summary>
        /// Plays the role of zLevels for x when XYGrading is on: SetGradedXYPositions fills it from
        /// graded edges and ReassignLevelOneVoxels inserts a new end value when the domain grows in
        /// x.
        /// </summary>
        internal List<float> xPositions;               // graded x positions
        /// <summary>
        /// Filled and extended the same way as xPositions, for y.
        /// </summary>
        internal List<float> yPositions;               // graded y positions
        [NonSerialized]
        internal static int[,] otherAxes = new int[,] { { 1, 2 }, { 0, 2 }, { 0, 1 } };  // array for obtaining the other two directions to a given direction.
        // The nodes on a voxel's minus and plus face along each axis, as NodeVoxel numbers them.
        static readonly int[,] minusNodes = NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.minusNodes, plusNodes = NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.plusNodes;
                                                                                         // eg. direction 0(x) will give j (1) and k (2)
        internal int[] expansionLevel0n;                                // n array for expanded octrees
        /// <summary>
        /// Typed copy of the settings; the property setter keeps it and base.Settings pointing at
        /// the same object, so base octree code and this class read the same values.
        /// </summary>
        private CFDOctreeSettings settings;                       // cfd specific settings
        public CFDOctreeSettings Settings
        {
            get { return settings; }
            set { settings = value; base.Settings = value; }
        }       // new settings
        internal CFDSimulation AssociatedSimulation { get; set; }                           // the cfd simulation associated with this octree
        private List<Geometry.Geometry> geometry = new List<Geometry.Geometry>();
        /// <summary>
        /// Each read removes, from the stored list itself, any geometry no longer in the current
        /// project's geometry list, so deleted objects stop taking part in later creation and ray
        /// tests. After Clear the list is null and the getter returns that null unchanged.
        /// </summary>
        internal List<Geometry.Geometry> Geometry                                           // all geometry associated with this octree's rebealscale model
        {
            get
            {
                if (geometry != null)
                {
                    if (geometry.Any(g => !Project.Current.Geometry.Contains(g)))
                        geometry.RemoveAll(g => !Project.Current.Geometry.Contains(g));     // ensure geometry from deleted objects is removed from the scale model
                }
                return geometry;
            }
            set
            {
                geometry = value;
            }
        }
        private List<PorousRegion> porousRegions = new List<PorousRegion>();
        /// <summary>
        /// Pruned on each read against the current CFD project's porous regions in the same way as
        /// Geometry; InterfaceWithGeometry reads it once into a local before its voxel loop.
        /// </summary>
        internal List<PorousRegion> PorousRegions                                           // porous regions in the scale model
        {
            get
            {
                if(porousRegions != null)
                {
                    if (porousRegions.Any(p => !CFDProject.CurrentCFDProject.PorousRegions.Contains(p)))
                        porousRegions.RemoveAll(p => !CFDProject.CurrentCFDProject.PorousRegions.Contains(p));      // ensure geometry from deleted objects is removed from the scale model
                }
                return porousRegions;
            }
            set
            {
                porousRegions = value;
            }
        }
        /// <summary>
        /// Rebuilt by InterfaceWithGeometry with one list per inflow in Settings.Inflows, each
        /// holding the sibling node pairs placed where a voxel edge crosses that inflow's mesh;
        /// each inflow can then adjust its list. RemoveIsolatedStencils indexes it by every inflow,
        /// so it must be built before that step runs.
        /// </summary>
        internal Dictionary<Inflow, List<CFDNode>> InflowNodes { get; set; }               // all nodes in the octree that have an inner surface face on an inflow face
        internal List<CFDNode> SolverNodes { get; set; }                                   // all solver nodes in this tree. Order of list refers to SolverNodePartitioner[0].Item1
        /// <summary>
        /// Filled by SetOrderedNodes from the root voxel's recursive node walk; CheckNodeOrdering
        /// tests it for forward elimination and back substitution, and PreBatchAdaption sets it to
        /// null.
        /// </summary>
        internal CFDNode[] OrderedNodes { get; set; }                                      // node ordering for forward and backwards loops
        /// <summary>
        /// Each read builds a new partitioner over index ranges of SolverNodes, sized by the
        /// scheduler's recommended partition count, so it always matches the list's current Count;
        /// reading it while SolverNodes is null throws NullReferenceException.
        /// </summary>
        internal OrderablePartitioner<Tuple<int, int>> SolverNodePartitioner               // a list of dictionaries denoting tuples for work division in parallel
        {
            get
            {
                return Utilities.CreatePartitioner(SolverNodes.Count, CFDProject.CurrentCFDProject.Scheduler.GetRecommendedNumPartitions(), 100);
            }
        }
        /// <summary>
        /// Same as SolverNodePartitioner but ranging over AllNodes; SetSolverNodes and
        /// SetSolverValues use it to visit every node, boundary ones included.
        /// </summary>
        internal OrderablePartitioner<Tuple<int, int>> AllNodePartitioner
        {
            get
            {
                return Utilities.CreatePartitioner(AllNodes.Count, CFDProject.CurrentCFDProject.Scheduler.GetRecommendedNumPartitions(), 100);
            }
        }
        /// <summary>
        /// Ranges over GhostNodes and is built fresh on each read, so it throws
        /// NullReferenceException after RemoveAllGhostNodes has set GhostNodes to null.
        /// </summary>
        internal OrderablePartitioner<Tuple<int, int>> GhostNodePartitioner
        {
            get
            {
                return Utilities.CreatePartitioner(GhostNodes.Count, CFDProject.CurrentCFDProject.Scheduler.GetRecommendedNumPartitions(), 100);
            }
        }
        /// <summary>
        /// Set by PopulateIsolatedRegions: index 0 is the exterior region, and at most one more
        /// entry holds every other region merged together.
        /// </summary>
        public List<IsolatedFluidRegion> Regions { get; set; }                    // a list of octree fluid regions separated by geometry
        internal List<GhostNode> GhostNodes { get; set; }               // a list of all temporary hanging nodes. Used for operations partially on the surface of the octree in interpolation, neighbour finding etc.
        #endregion

        #region Stats
        /// <summary>
        /// Figures refreshed by UpdateStats: CurrentStats on every call, InitialStats only when
        /// hasStarted is false, and DifferenceStats as the difference between the two.
        /// </summary>
        private CFDOctreeStats currentStats = new CFDOctreeStats();
        public CFDOctreeStats CurrentStats { get { return currentStats; } set { currentStats = value; } }
        private CFDOctreeStats initialStats = new CFDOctreeStats();
        public CFDOctreeStats InitialStats { get { return initialStats; } set { initialStats = value; } }
        private CFDOctreeStats differenceStats = new CFDOctreeStats();
        public CFDOctreeStats DifferenceStats { get { return differenceStats; } set { differenceStats = value; } }
        #endregion

        #region Boundary Condition Structures
        /// <summary>
        /// True only while Create builds the level-1 grid with MaxLevel forced to 1;
        /// FinalizeOctreeCreation returns at once while it is set, so the geometry work runs once,
        /// after every level exists.
        /// </summary>
        private bool initialCreation;
        /// <summary>
        /// in initial octree creation phase. used to determine if octree is being created or a start/end has changed. This is to remove unpredicatable effects from multi-threading.
        /// </summary>
        public bool InInitialCreationPhase { get; set; }
        /// <summary>
        /// When true, SetLevel0Children returns expansionLevel0n instead of deriving voxel counts
        /// from the size, which lets Expand build a row octree exactly one voxel thick that lines
        /// up with this tree's grid.
        /// </summary>
        public bool IsExpansion { get; set; }
        /// <summary>
        /// Domain box captured at the start of AdaptOctreeExpand and set back to null when no face
        /// was expanded, so a non-null value means the last expansion call grew the domain.
        /// </summary>
        internal BoundingBox PreExpansion { get; set; }                              // previous size of octree
        internal List<BoundaryCondition> BoundaryConditions { get; set; }            // each boundary conditions associated with this octree
        #endregion

        #region Constructors
        
        /// <summary>
        /// Sets only default settings; Expand uses this form and then assigns settings, root voxel
        /// and triangles itself before calling Create.
        /// </summary>
        public CFDOctree()
        {
            this.Settings = new CFDOctreeSettings();
        }
        /// <summary>
        /// The order of steps matters: Settings is assigned first so the base class sees it, the
        /// root voxel and its triangle list must exist before Create, and zLevels must be in place
        /// before Create reaches SetLevel0Children.
        /// </summary>
        internal CFDOctree(CFDOctreeSettings settings, List<Geometry.Geometry> associatedGeometry, List<PorousRegion> associatedPorousRegions, List<float> zPos = null)
        {
            this.Settings = settings;
            this.Voxel = new CFDVoxel() { Root = this };

            //associate geometry - use recalscalemodel geometry if null, else use associated geometry
            this.Geometry = associatedGeometry != null ? associatedGeometry.Where(g => g.Enabled).ToList() : Project.Current.Geometry.Where(g => g.Enabled).ToList();
            // A null porous list falls back to a list of the project's current porous regions; a
            // given list is stored as is.
            this.PorousRegions = associatedPorousRegions != null ? associatedPorousRegions : CFDProject.CurrentCFDProject.PorousRegions.ToList();
                
                
            // With no MinPoint set, the domain is the geometry box grown by half its size on each
            // side in x and y, raised by a further full height at the top, and pinned to z = 0 at
            // the bottom. Example: geometry from (0, 0, 0) to (10, 20, 30) gives MinPoint (-5,
            // -10, 0) and MaxPoint (15, 30, 60).
            if (Settings.MinPoint == null)
            {
                Point3D min, max;
                Insight.Geometry.Geometry.AllGeometryBoundingBox(out min, out max, settings.AngleFromX, this.Geometry);
                Vector3D difference = Vector3D.Subtract(max, min);
                Settings.MinPoint = min - difference * 0.5;
                Settings.MaxPoint = max + difference * 0.5;
                Settings.MaxPoint.Z += difference.Z * 0.5;
                Settings.MinPoint.Z = 0;
            }

            //add geometry to root voxel
            foreach (var geom in this.Geometry.Where(g => g.Enabled))
                this.Voxel.ContainedObjects.AddRange(geom.GetAllTriangles());

            // Inflow triangles join the root's contained objects only when XYGrading is off, so
            // only then are voxel edges cut against inflow surfaces during the first
            // FinalizeOctreeCreation; AdaptForInflowSimulation pushes inflow triangles into the
            // voxels through RecursivePopulateContainedObjects.
            if (Settings.Inflows != null)
                if (!Settings.XYGrading)
                    foreach (var inflow in Settings.Inflows)
                        this.Voxel.ContainedObjects.AddRange(inflow.InflowEntity.Triangles.Select(t => t as InsightTriangle));

            // GhostNodes must be a list, not null, before Create, since SetAllGhostNodeFlags reads
            // its Count without a null check; CompleteHangingNodes replaces it during
            // finalization.
            GhostNodes = new List<GhostNode>();
            this.InInitialCreationPhase = true;

            // A non-empty zPos makes SetBoundaryLayerZValues return zPos.Count - 1 layers as given
            // instead of computing a grading; an empty list is ignored.
            if (zPos != null && zPos.Count > 0)
                this.zLevels = zPos;

            //create octree
            this.Create(settings.MinPoint, settings.MaxPoint, true);
            this.InInitialCreationPhase = false;
            NumVoxels = Voxel.Count();
        }
        #endregion

        #region Coordinate Helper methods

        /// <summary>
        /// The coordinate helpers below all forward to the base conversions with
        /// Settings.AngleFromX, the rotation about Z between the global frame and the octree frame;
        /// the T and TF forms return tuples instead of point objects.
        /// </summary>
        internal Point3D FromGlobalToOctree(double x, double y, double z)
        {
            return base.FromGlobalToOctree(x, y, z, this.Settings.AngleFromX);
        }
        internal Point3D FromGlobalToOctree(Point3D global)
        {
            return base.FromGlobalToOctree(global, this.Settings.AngleFromX);
        }
        internal Point3F FromGlobalToOctree(Point3F global)
        {
            return base.FromGlobalToOctree(global, this.Settings.AngleFromX);
        }
        internal Vector3F FromGlobalToOctree(Vector3F global)
        {
            return base.FromGlobalToOctree(global, this.Settings.AngleFromX);
        }
        internal Vector3D FromGlobalToOctree(Vector3D global)
        {
            return base.FromGlobalToOctree(global, this.Settings.AngleFromX);
        }

        internal (double, double, double) FromGlobalToOctreeT(Point3D global)
        {
            return base.FromGlobalToOctreeT(global.X, global.Y, global.Z, this.Settings.AngleFromX);
        }
        internal (double, double, double) FromGlobalToOctreeT(double x, double y, double z)
        {
            return base.FromGlobalToOctreeT(x, y, z, this.Settings.AngleFromX);
        }
        internal (float, float, float) FromGlobalToOctreeTF(Point3D global)
        {
            return base.FromGlobalToOctreeTF(global.X, global.Y, global.Z, this.Settings.AngleFromX);
        }

        internal (double, double, double) FromOctreeToGlobalT(double x, double y, double z)
        {
            return base.FromOctreeToGlobalT(x, y, z, this.Settings.AngleFromX);
        }
        internal Point3D FromOctreeToGlobal(double x, double y, double z)
        {
            return base.FromOctreeToGlobal(x, y, z, this.Settings.AngleFromX);
        }
        internal Point3D FromOctreeToGlobal(Point3D octree)
        {
            return base.FromOctreeToGlobal(octree, this.Settings.AngleFromX);
        }
        internal Vector3D FromOctreeToGlobal(Vector3D octree)
        {
            return base.FromOctreeToGlobal(octree, this.Settings.AngleFromX);
        }
        internal Point3F FromOctreeToGlobal(Point3F octree)
        {
            return base.FromOctreeToGlobal(octree, this.Settings.AngleFromX);
        }
        internal Vector3F FromOctreeToGlobal(Vector3F octree)
        {
            return base.FromOctreeToGlobal(octree, this.Settings.AngleFromX);
        }
        #endregion

        #region General Octree methods
        /// <summary>
        /// The base entities are built in octree coordinates, so they are rotated by AngleFromX
        /// before being handed to the viewport.
        /// </summary>
        internal override List<Entity> GetEntities(System.Drawing.Color color)
        {
            var entities = base.GetEntities(color);
            TransformEntitiesToGlobalSystem(entities);
            return entities;
        }

        /// <summary>
        /// Also releases the geometry, porous region and boundary condition references; the
        /// Geometry and PorousRegions getters accept the null this leaves behind.
        /// </summary>
        internal override void Clear()
        {
            base.Clear();
            this.Geometry = null;
            this.PorousRegions = null;
            this.BoundaryConditions = null;
        }
        internal void TransformEntitiesToGlobalSystem<T>(List<T> entities) where T : Entity =>
            TransformEntitiesToGlobalSystem(entities, this.Settings.AngleFromX);
        internal static void TransformEntityToGlobalSystem<T>(T entity, double angleFromX) where T : Entity =>
            TransformEntitiesToGlobalSystem(new List<T>() { entity }, angleFromX);
        /// <summary>
        /// Converts AngleFromX from degrees to radians and rotates each entity in place about the Z
        /// axis; null entries are skipped, so a list with gaps is accepted.
        /// </summary>
        internal static void TransformEntitiesToGlobalSystem<T>(List<T> entities, double angleFromX) where T : Entity
        {
            double rad = Utilities.deg2rad(angleFromX);
            foreach (var entity in entities)
            {
                Entity e = entity;
                if (e != null)
                    e.Rotate(rad, Vector3D.AxisZ);
            }
        }
        /// <summary>
        /// Runs in two phases. First the base creation builds only the level-1 grid, with MaxLevel
        /// forced to 1 and initialCreation set so FinalizeOctreeCreation does nothing yet; boundary
        /// node types and level-1 edge levels are then set on that grid. Then MaxLevel is restored,
        /// empty levels 2 to MaxLevel are appended and each level divides into the next, before
        /// faces, the geometry interface and the initial stats are built. Example: MaxLevel 4
        /// appends levels 2, 3 and 4 and divides 1 into 2, 2 into 3 and 3 into 4.
        /// </summary>
        internal override void Create(Point3D minPoint, Point3D maxPoint, bool inParallel = true)
        {
            int savedMaxLevel = Settings.MaxLevel;
            Settings.MaxLevel = 1;
            initialCreation = true;
            base.Create(minPoint, maxPoint, inParallel);

            // Needs the level-1 children that base.Create has just made, since it walks the root's
            // faces to tag the six outer boundaries.
            AssignVoxelProperties();

            // Level-1 voxels start at edge level 1 on all three axes; the balance checks compare
            // node edge levels against these values.
            foreach (var child in Voxel.Children)
            {
                child.EdgeLevel[0] = 1;
                child.EdgeLevel[1] = 1;
                child.EdgeLevel[2] = 1;
            }

            initialCreation = false;
            Settings.MaxLevel = savedMaxLevel;    // restore savedMax Level

            // The base pass left Levels holding levels 0 and 1, so each new level lands at the
            // index equal to its number.
            for (int level = 2; level <= Settings.MaxLevel; level++)
                Levels.Add(new Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>(level, new Vector3F(), this));

            // Divides coarse to fine so each pass sees the voxels the previous one created;
            // Levels[MaxLevel] is only a target and is not divided here.
            for (int level = 1; level < Settings.MaxLevel; level++)
                Levels[level].Divide(Levels[level + 1]);

            // Faces are assigned only after all divisions so they reflect the final voxel layout.
            AssignFaces();

            FinalizeOctreeCreation();
            // hasStarted false means this snapshot also becomes InitialStats.
            UpdateStats(false);
        }

        /// <summary>
        /// Runs from the finest level up to level 1; the root at level 0 is skipped.
        /// </summary>
        internal void AssignFaces()
        {
            for (int i = Levels.Count - 1; i > 0; i--)
                Levels[i].Voxels.ForEach(v => v.SetFaces());
        }
        /// <summary>
        /// Splits the given voxels, plus whatever extra voxels the balance rules require, in one
        /// round. It first decides which of the still undivided voxels want to divide, then repeats
        /// the smoothing and aspect ratio passes until neither adds an adapting direction, then
        /// splits every voxel on levels 1 to Levels.Count - 2 that has a direction to adapt. It
        /// returns true only when a split happened and some level's voxel count changed, so
        /// DivideLevel and BatchDivide call it repeatedly until a round adds nothing.
        /// </summary>
        internal override bool DivideVoxels(List<CFDVoxel> voxels, bool inParallel = true, bool calculateDivideCondition = true)
        {
            bool anyDivided = false;
            List<CFDVoxel> undivided = voxels.Where(v => v.Children == null).ToList();      // just calculate for the remaining undevided. This method is called recursively as sub voxels are added.

            // Clears stale divide marks on every level so only this round's candidates are seen by
            // PrepareForSmoothingAndAdaption.
            for (int i = 1; i < Levels.Count; i++)
                Levels[i].Voxels.ForEach(v => v.DivideConditionTrue = false);

            // Each task writes only its own voxels' flag. With inParallel false the partition
            // count passed is 1. When calculateDivideCondition is false, the directions already
            // set by CalcAdaption or a divide function decide the flag instead of the voxel's own
            // divide test.
            if (undivided.Count > 0)
                Parallel.ForEach(Utilities.CreatePartitioner(undivided.Count, inParallel ? ProjectOptions.parallelOptions.MaxDegreeOfParallelism : 1, 1), range =>
                {
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        CFDVoxel v = undivided[i];
                        v.DivideConditionTrue = calculateDivideCondition ? v.DivideCondition() : v.AnyDirectionsToAdaptTrue();
                    }
                });

            // Marks the edges that the chosen voxels will split, which the two balance passes read
            // through GetFutureEdgeLevel and WillSplit.
            PrepareForSmoothingAndAdaption();
            bool changed = true;
            // Smoothing can make a voxel adapt in one direction and break the aspect rule, and an
            // aspect ratio change can raise a neighbour's future edge level, so the pair is
            // repeated until a full pass of both changes nothing.
            while (changed)
            {
                changed = SetSmoothingAdaptions();
                // The call is written before || so it runs on every pass; with changed first, a
                // true value would short-circuit and skip the aspect ratio pass.
                changed = SetAspectRatioAdaptions() || changed;
            }

            // Cleared again so DivideConditionTrue does not carry over into the next call.
            for (int i = 1; i < Levels.Count; i++)
                Levels[i].Voxels.ForEach(v => v.DivideConditionTrue = false);

            // Stops below the last level, so voxels on the finest level are not split here; each
            // split creates its children on level i + 1.
            for (int i = 1; i < Levels.Count - 1; i++)
                foreach (CFDVoxel v in Levels[i].Voxels)
                    if (v.AnyDirectionsToAdaptTrue())
                    {
                        v.Split(i + 1);
                        anyDivided = true;
                    }

            // Counts are taken before CreateVoxelLists, which is what adds the new children to the
            // level lists, so a difference afterwards shows that new voxels really appeared.
            var oldSizes = Levels.Select(l => l.Voxels.Count).ToList();
            CreateVoxelLists();

            var anyNewVoxels = false;
            if (anyDivided)
                for (int i = 1; i < Levels.Count; i++)
                    if (Levels[i].Voxels.Count != oldSizes[i])
                    {
                        anyNewVoxels = true;
                        break;
                    }
            return anyDivided & anyNewVoxels;
        }

        /// <summary>
        /// Rebuilds refinement from saved data: levelStructure holds one split process per voxel,
        /// listed level by level, and numVoxelsOnLevel[i - 1] is how many entries belong to level
        /// i. Example: numVoxelsOnLevel {8, 16} sends entries 0 to 7 to the level-1 voxels and
        /// entries 8 to 23 to the level-2 voxels. A null entry, or an index past the end of
        /// levelStructure, leaves that voxel undivided.
        /// </summary>
        internal void DivideOctreeByArray(int[][] levelStructure, int[] numVoxelsOnLevel)
        {
            for (int i = 2; i <= Settings.MaxLevel; i++)
                Levels.Add(new Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>(i, new Vector3F(), this));
            
            int currIndex = 0;
            // Each level's voxel list is rebuilt before it is read because the previous level's
            // splits have just added its voxels.
            for(int i = 1; i < Settings.MaxLevel;i++)
            {
                Levels[i].CreateVoxelList();
                for (int j = 0; j < Levels[i].Voxels.Count; j++)
                {
                    var voxel = Levels[i].Voxels[j];
                    var split = currIndex + j < levelStructure.Length ? levelStructure[currIndex + j] : null;
                    if (split != null)
                        voxel.DivideBySplitProcess(split, i + 1);
                }

                // When numVoxelsOnLevel is shorter than the number of levels, the offset stops
                // advancing and later levels reuse the same start.
                currIndex += i <= numVoxelsOnLevel.Length ? numVoxelsOnLevel[i-1] : 0;
            }
            // The finest level is not split in the loop, so its list is built here.
            Levels[Settings.MaxLevel].CreateVoxelList();
        }

        /// <summary>
        /// Visual check of the balance rule: a leaf voxel is shown in red when one of its nodes
        /// would end up more than one edge level above the voxel's level after pending adaptions.
        /// Example: EdgeLevel 2 with no adaption gives a sum of 2, and a node future level of 4
        /// exceeds it by 2, so the voxel is shown.
        /// </summary>
        internal void CheckSmoothing()
        {
            for (int level = Levels.Count - 1; level > 0; level--)
                foreach (CFDVoxel voxel in Levels[level].Voxels)
                {
                    if (voxel.Children == null)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            int sum = voxel.EdgeLevel[i] + (voxel.DirectionsToAdapt[i] ? 1 : 0);
                            for (int j = 0; j < 8; j++)
                            {
                                if (voxel.Nodes[j].GetFutureEdgeLevel(i) - sum > 1)
                                {
                                    voxel.Show(System.Drawing.Color.Red);
                                }

                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Returns false at the first leaf voxel that breaks the balance rule along any axis, true
        /// otherwise. For each of the four lines crossing the voxel, sign 0 starts at the minus
        /// face and sign 1 at the plus face; plusEdge is always the segment reaching into the voxel
        /// and minusEdge the one leaving it. The inner segment may be at most one level finer than
        /// the voxel, and inner and outer segments may differ by at most one level; a null outer
        /// segment is allowed.
        /// </summary>
        public bool CheckOctreeIsSmooth()
        {
            int edgeLevel;
            CFDEdge plusEdge = null;
            CFDEdge minusEdge = null;

            for (int level = 1; level < Levels.Count; level++)
                foreach (CFDVoxel voxel in Levels[level].Voxels)
                {
                    if (voxel.Children == null)
                    {
                        for (int axis = 0; axis < 3; axis++)
                        {
                            edgeLevel = voxel.EdgeLevel[axis];
                            for (int i = 0; i < 4; i++)
                                for (int sign = 0; sign < 2; sign++)
                                {
                                    plusEdge = sign == 0 ? voxel.Nodes[minusNodes[axis, i]].GetPlusEdge(axis) : voxel.Nodes[plusNodes[axis, i]].GetMinusEdge(axis);
                                    minusEdge = sign == 0 ? voxel.Nodes[minusNodes[axis, i]].GetMinusEdge(axis) : voxel.Nodes[plusNodes[axis, i]].GetPlusEdge(axis);

                                    if (plusEdge.Level - edgeLevel > 1)
                                        return false;

                                    if (minusEdge != null)
                                        if (Math.Abs(plusEdge.Level - minusEdge.Level) > 1)
                                            return false;
                                }
                        }
                    }
                }
            return true;
        }

        /// <summary>
        /// Resets each voxel's smoothing state on every level, then, for each voxel flagged to
        /// divide, marks as WillSplit the four edges that start on its minus face along every
        /// adapting axis. Only edges whose level equals the voxel's edge level are marked; an edge
        /// already finer, such as one split by a finer neighbour, is left alone. Example: a voxel
        /// with EdgeLevel[0] = 2 marks a level-2 edge but not a level-3 one.
        /// </summary>
        internal void PrepareForSmoothingAndAdaption()
        {
            CFDEdge edge;
            for (int level = 0; level < Levels.Count; level++)
                Levels[level].Voxels.ForEach(v => v.PrepareForSmoothingAssessment());
            for (int level = Levels.Count - 1; level > 0; level--)
                foreach (CFDVoxel v in Levels[level].Voxels)
                    if (v.DivideConditionTrue)
                        for (int axis = 0; axis < 3; axis++)
                        {
                            if (v.DirectionsToAdapt[axis])
                            {
                                for (int node = 0; node < 4; node++)
                                {
                                    edge = v.Nodes[minusNodes[axis, node]].GetPlusEdge(axis);
                                    if (edge.Level == v.EdgeLevel[axis])
                                        edge.WillSplit = true;
                                }
                            }
                        }
        }

        /// <summary>
        /// Forces a leaf voxel to adapt along an axis when a node on it would become two or more
        /// edge levels finer along that axis, and marks its own-level edges along it as WillSplit.
        /// Levels are scanned finest first, and each level repeats until stable, because marking
        /// one voxel can raise its neighbours' future levels. Returns whether any direction was
        /// newly set.
        /// </summary>
        internal bool SetSmoothingAdaptions()
        {
            CFDEdge edge;
            bool anyDirectionChanged = false;

            // In 2D, y is not adapted in the XZ case and z is not adapted in the XY case; x is
            // always valid.
            bool[] directionIsValid = new bool[] { true, !Settings.Is2D || Settings.TwoDimType != TwoDimensionalType.XZ, !Settings.Is2D || Settings.TwoDimType != TwoDimensionalType.XY };

            for (int level = Levels.Count - 1; level > 0; level--)
            {
                bool keepGoing = true;
                while (keepGoing)
                {
                    keepGoing = false;
                    foreach (CFDVoxel v in Levels[level].Voxels)
                        if (v.Children == null)
                            for (int axis = 0; axis < 3; axis++)
                                if (!v.DirectionsToAdapt[axis] && directionIsValid[axis])
                                {
                                    // Example: EdgeLevel 1 gives a threshold of 3, so a node whose
                                    // future edge level along the axis is 3 or more forces the
                                    // voxel to adapt.
                                    int futureThreshold = v.EdgeLevel[axis] + 2;
                                    for (int node = 0; node < 8; node++)
                                        if (v.Nodes[node].GetFutureEdgeLevel(axis) >= futureThreshold)
                                        {
                                            v.DirectionsToAdapt[axis] = true;
                                            keepGoing = true;
                                            anyDirectionChanged = true;

                                            for (int n = 0; n < 4; n++)
                                            {
                                                edge = v.Nodes[minusNodes[axis, n]].GetPlusEdge(axis);
                                                if (edge.Level == v.EdgeLevel[axis])
                                                    edge.WillSplit = true;
                                            }
                                            // One qualifying node is enough, so the node scan
                                            // stops for this axis.
                                            break;
                                        }
                                }
                }
            }
            return anyDirectionChanged;
        }

        /// <summary>
        /// Only voxels whose Children array has at least one null slot are checked. Along each
        /// valid axis and each of the four lines through the voxel, the segments at the two ends
        /// are compared: the finer one, or the one marked WillSplit when levels are equal, plus one
        /// if it will split. When that reaches two levels above the voxel's edge level, the voxel
        /// is set to adapt along every valid axis. Example: EdgeLevel[1] = 2 and a level-3 segment
        /// marked to split gives 3 + 1 - 2 = 2, so the voxel adapts fully.
        /// </summary>
        internal bool SetAspectRatioAdaptions()
        {
            bool anyDirectionChanged = false;
            CFDEdge plusEdge, minusEdge, checkEdge;

            bool[] directionIsValid = new bool[] { true, !Settings.Is2D || Settings.TwoDimType != TwoDimensionalType.XZ, !Settings.Is2D || Settings.TwoDimType != TwoDimensionalType.XY };

            for (int level = Levels.Count - 1; level > 0; level--)
                foreach (CFDVoxel v in Levels[level].Voxels.Where(vx => vx.Children != null && vx.Children.Any(c => c == null)))
                {
                    bool flag = false;

                    for (int direction = 0; direction < 3; direction++)
                        if (directionIsValid[direction])
                        {
                            for (int n = 0; n < 4; n++)
                            {
                                plusEdge = v.Nodes[minusNodes[direction, n]].PlusEdge(direction);
                                minusEdge = v.Nodes[plusNodes[direction, n]].MinusEdge(direction);

                                if (plusEdge.Level == minusEdge.Level)
                                    checkEdge = plusEdge.WillSplit ? plusEdge : minusEdge;
                                else
                                    checkEdge = plusEdge.Level > minusEdge.Level ? plusEdge : minusEdge;

                                if (checkEdge.Level + (checkEdge.WillSplit ? 1 : 0) - v.EdgeLevel[direction] >= 2)
                                {
                                    // Counts as a change only when some valid direction was not
                                    // already adapting, so repeated calls on a voxel that already
                                    // adapts in every valid direction let the DivideVoxels loop
                                    // settle.
                                    if (!anyDirectionChanged)
                                        anyDirectionChanged = !(v.DirectionsToAdapt[0] || !directionIsValid[0]) || !(v.DirectionsToAdapt[1] || !directionIsValid[1]) || !(v.DirectionsToAdapt[2] || !directionIsValid[2]);

                                    v.DirectionsToAdapt[0] = directionIsValid[0];
                                    v.DirectionsToAdapt[1] = directionIsValid[1];
                                    v.DirectionsToAdapt[2] = directionIsValid[2];
                                    flag = true;
                                    break;
                                }
                            }
                            if (flag)
                                break;
                        }
                    // Marks the voxel's own-level edges along all three axes; directions invalid
                    // in 2D get WillSplit false.
                    if (flag)
                        for (int i = 0; i < 3; i++)
                            for (int n = 0; n < 4; n++)
                            {
                                plusEdge = v.Nodes[minusNodes[i, n]].GetPlusEdge(i);
                                if (plusEdge.Level == v.EdgeLevel[i])
                                    plusEdge.WillSplit = directionIsValid[i];
                            }
                }
            return anyDirectionChanged;
        }
        /// <summary>
        /// Level 0 is divided by the base class, which builds the level-1 grid. Every other level
        /// calls DivideVoxels until a round makes no new voxels, since each round can require
        /// splits elsewhere.
        /// </summary>
        internal override void DivideLevel(Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree> currentLevel, Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree> newLevel, bool inParallel = true)
        {
            if (currentLevel.NumLevel == 0)
            {
                base.DivideLevel(currentLevel, newLevel, inParallel);
                return;
            }

            do
            {
            } while (DivideVoxels(currentLevel.Voxels, inParallel));
        }
        /// <summary>
        /// Returns the level-1 voxel counts along x, y and z. Expansion rows return their preset
        /// counts. Otherwise each count is the domain size over VoxelMaxSize, at least 2; x and z
        /// are truncated while y is rounded, and 2D cases pin the unused axis to 2. Example: a size
        /// of (100, 57, 40) with VoxelMaxSize 10 gives xn 10, yn 6 and zn 4.
        /// </summary>
        internal override (int, int, int) SetLevel0Children(Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree> level)
        {
            if (IsExpansion)
                return (expansionLevel0n[0], expansionLevel0n[1], expansionLevel0n[2]);

            if (Settings.AutoAdjustVoxelMaxSize || Settings.AutoAdjustVoxelMinSize)
            {
                // Adjusting the sizes comes first because VoxelMaxSize is read right after.
                Settings.AdjustToNmin(20);
            }

            double voxelMaxSize = Settings.VoxelMaxSize;
            int xn = Utilities.Limit(
                (int)(level.StandardFullSize.X / voxelMaxSize), 
                2, int.MaxValue);
            int yn = Settings.Is2D && Settings.TwoDimType == TwoDimensionalType.XZ ? 2 : Utilities.Limit(
                (int)Math.Round(level.StandardFullSize.Y / voxelMaxSize),
                2, int.MaxValue);
            int zn;

            // With boundary-layer grading the z count comes from the graded layer heights, and
            // with XYGrading and at least one inflow x and y become graded counts too;
            // SetGradedXYPositions reads zLevels, so the z grading must run first.
            if (Settings.BoundaryLayerGrading)
            {
                zn = SetBoundaryLayerZValues();
                if (Settings.XYGrading && Settings.Inflows != null && Settings.Inflows.Count > 0)
                {
                    xn = SetGradedXYPositions(xn, 0);
                    yn = SetGradedXYPositions(yn, 1);
                }

            }
            else
                zn = Settings.Is2D && Settings.TwoDimType == TwoDimensionalType.XY ? 2 :
                    Utilities.Limit((int)(level.StandardFullSize.Z / voxelMaxSize), 2, int.MaxValue);

            return (xn, yn, zn);
        }

        /// <summary>
        /// Skipped during the level-1 pass of Create. Otherwise runs the geometry pipeline in a
        /// fixed order: nodes and basic stencils, edge-triangle cuts that add internal boundary
        /// nodes, neck filling, region detection that sets IsExternal, stencil fixes across
        /// internal boundaries, ghost nodes, boundary flags, conversion of poorly connected
        /// external nodes, and wall normals. Each step reads flags or nodes that earlier ones
        /// produce, so the order cannot be changed freely.
        /// </summary>
        internal override void FinalizeOctreeCreation()
        {
            if (initialCreation)
                return;

            CreateAllNodesList(true);
            SetBasicPlusMinusStencils();
            InterfaceWithGeometry();
            FillInNecks();
            PopulateIsolatedRegions();
            MakeStencilsConsistentAtInternalBoundaries();
            CompleteHangingNodes();
            CalculateBoundaryNodes();
            RemoveIsolatedStencils();
            CalculateWallNormals();

            // Drops voxels marked ToRemove and rebuilds the level lists.
            UpdateLevelInformation();
        }
        /// <summary>
        /// With activeOnly true only active ghost nodes are changed and the rest keep their flags.
        /// GhostNodes must be non-null.
        /// </summary>
        internal void SetAllGhostNodeFlags(bool value, bool activeOnly = false)
        {
            if (GhostNodes.Count > 0)
                Parallel.ForEach(Utilities.CreatePartitioner(GhostNodes.Count, -1, 100), (part, loopState) =>
                {
                    for (int i = part.Item1; i < part.Item2; i++)
                        if (!activeOnly || GhostNodes[i].IsActive)
                            GhostNodes[i].Flag = value;
                });
        }
        /// <summary>
        /// The base list is built without cleaning; cleaning here also reaches ghost nodes through
        /// ForAllNodes. A node carrying the internal boundary bit gets its whole Type replaced by
        /// Internal, so any outer-face bits on it are cleared too.
        /// </summary>
        internal override void CreateAllNodesList(bool clean = false)
        {
            base.CreateAllNodesList(false);
            if (clean)
                ForAllNodes(n =>
                {
                    if (n.IsInternalBoundary)
                        n.Type = NodeType.Internal;                // stencils have all been recreated, therefore reset internal types to get rid of any internal boundary nodes within the domain. Also safeguards when recreating Z.
                    n.IsExternal = false;
                    n.IsWallAdjacent = false;
                    n.Stencil.Uninitialize(true);
                });        // removes values like isExternal - in case of multiple creations
        }

        /// <summary>
        /// Three-dimensional only. Repeatedly takes external nodes whose Type is exactly Internal
        /// and whose stencil quality is 1 or less and turns them into internal boundary nodes in a
        /// batch, until a pass finds none; converted nodes no longer have Type Internal, so later
        /// passes skip them. Inflow nodes are flagged off and never converted. InflowNodes must
        /// hold an entry for every inflow.
        /// </summary>
        private void RemoveIsolatedStencils()
        {
            object lockObj;
            if (Settings.Is2D) return;

            List<CFDNode> toSkip = new List<CFDNode>();
            List<CFDNode> extraInternals;
            if (Settings.Inflows != null)
                foreach (Inflow inf in Settings.Inflows)
                    toSkip.AddRange(InflowNodes[inf]);

            extraInternals = new List<CFDNode>();
            List<CFDNode> affectedNodes = new List<CFDNode>();
            List<CFDNode> makeInternal = new List<CFDNode>();

            bool changed = true;

            // Flag true marks nodes that may be converted; inflow nodes are cleared just below.
            SetAllNodeFlags(true);

            //set flags to indicate nodes will be eligible to make internal
            toSkip.ForEach(n => n.Flag = false);

            // The candidate set is fixed once here; later passes only narrow it through the Type
            // check.
            var externalFlagged = AllNodes.Where(n => n.Flag && n.IsExternal).ToList();

            if (externalFlagged.Count > 0)
            {
                var part = Utilities.CreatePartitioner(externalFlagged.Count, -1, 100);
                lockObj = new Object();

                while (changed)
                {
                    changed = false;
                    makeInternal = new List<CFDNode>();

                    Parallel.ForEach(part, (range, loopState) =>
                    {
                        for (int i = range.Item1; i < range.Item2; i++)
                        {
                            var node = externalFlagged[i];
                            if (node.Type != NodeType.Internal)
                                continue;

                            node.Stencil.CalculateQuality();

                            if (node.Stencil.Quality > 1)     // proceed, else skip the node
                                continue;

                            //make internal/neck node is now identified as only being part of a thin strip
                            lock (lockObj)
                            {
                                makeInternal.Add(node);
                                affectedNodes.Add(node);
                                changed = true;
                            }

                        }
                    });

                    // Conversion runs after the parallel pass, outside it, so the stencils
                    // examined in a pass do not change under the threads.
                    if (makeInternal.Count > 0)
                        extraInternals.AddRange(CFDNode.MakeInternalBoundary(makeInternal));
                }
            }

            // The extra nodes made by the conversions are kept aside until the loop ends and only
            // then join AllNodes.
            AllNodes.AddRange(extraInternals);
            SetAllNodeFlags(false);
        }

        /// <summary>
        /// Fills wall normals on internal boundary nodes that are not stack nodes and have none.
        /// Nodes that already have a normal are flagged as sources; each other node averages its
        /// flagged axis neighbours' normals weighted by inverse distance. A node gets no normal
        /// when some axis has flagged neighbours on both sides or no weight was gathered. Example:
        /// a neighbour at distance 0.5 with (1, 0, 0) and one at 1 with (0, 1, 0) give weights 2
        /// and 1 and a result of (0.667, 0.333, 0), which is not normalized.
        /// </summary>
        internal void CalculateWallNormals()
        {
            SetAllNodeFlags(false);
            SetAllGhostNodeFlags(false);

            var internalNodes = AllNodes.Where(n => n.IsInternalBoundary && !n.IsOnStack).ToList();

            if (internalNodes.Count <= 0)
                return;

            OrderablePartitioner<Tuple<int, int>> partitioner = Utilities.CreatePartitioner(internalNodes.Count, Environment.ProcessorCount, 100);

            // Flags are set once before the parallel pass and not updated in it, so normals
            // written during the pass are never read as sources and threads only read values no
            // other thread writes.
            internalNodes.ForEach(n => n.Flag = n.WallNormal != null);

            Parallel.ForEach(partitioner, (part, loopState) =>
            {
                // One accumulator per partition, cleared for each node.
                Vector3D avgNormal = new Vector3D();
                for (int i = part.Item1; i < part.Item2; i++)
                {
                    var node = internalNodes[i];
                    if (node.Flag || node.WallNormal != null)
                        continue;
                    
                    avgNormal.X = 0;
                    avgNormal.Y = 0;
                    avgNormal.Z = 0;
                    double sumMultiplier = 0;
                    bool complete = true;

                    for (int direction = 0; direction < 3; direction++)
                    {
                        var minusNode = node.Stencil.GetNode(direction, false);
                        var plusNode = node.Stencil.GetNode(direction, true);

                        if (minusNode != null && minusNode.Flag && plusNode != null && plusNode.Flag)
                        {
                            complete = false;
                            break;
                        }

                        for (int j = 0; j < 2; j++)
                        {
                            //get neighbour node and check validity

                            CFDNode neighNode = j == 0 ? minusNode : plusNode;

                            if (neighNode == null || !neighNode.Flag)
                                continue;

                            var dist = node.DistanceTo(neighNode);

                            // A coincident neighbour would give an infinite weight, so it is
                            // skipped.
                            if (dist <= 0.0)
                                continue;
                            var multiplier = 1 / dist;
                            avgNormal.X += neighNode.WallNormal.X * multiplier;
                            avgNormal.Y += neighNode.WallNormal.Y * multiplier;
                            avgNormal.Z += neighNode.WallNormal.Z * multiplier;
                            sumMultiplier += multiplier;
                        }
                    }
                    if (complete && sumMultiplier > 0)
                    {
                        node.WallNormal = new Vector3F((float)(avgNormal.X/sumMultiplier), (float)(avgNormal.Y / sumMultiplier), (float)(avgNormal.Z / sumMultiplier));
                    }
                }
            });

            // Second pass copies each resolved normal to the nodes stacked on it, as separate
            // Vector3F instances.
            Parallel.ForEach(partitioner, (part, loopState) =>
            {
                for (int i = part.Item1; i < part.Item2; i++)
                {
                    var node = internalNodes[i];

                    //set stack to same.
                    if (node.WallNormal != null && node.NodeStack != null && node.NodeStack.Count > 0)
                    {
                        node.NodeStack.ForEach(n => n.WallNormal = new Vector3F(node.WallNormal));
                    }
                }
            });
            // Only internal boundary nodes were flagged here; every other node was cleared at the
            // start.
            internalNodes.ForEach(n => n.Flag = false);
        }

        /// <summary>
        /// Finds the first external non-boundary node whose stencil is inconsistent and shows its
        /// stencil in the viewport.
        /// </summary>
        private void CheckStencilConsistency()
        {
            var outcastNode = AllNodes.FirstOrDefault(n => !n.IsBoundaryNode &&
                n.IsExternal && !n.Stencil.IsConsistent());
            if (outcastNode != null)
            {
                var hasUninit = AllNodes.Count(n => !n.IsBoundaryNode && n.IsExternal && !n.Stencil.IsConsistent());
                outcastNode.Stencil.Show(Settings.AngleFromX);
            }
        }
        /// <summary>
        /// Assumes Levels has MaxLevel + 1 entries; removal happens on every level before the lists
        /// are rebuilt.
        /// </summary>
        internal void UpdateLevelInformation()
        {
            for (int level = 1; level <= Settings.MaxLevel; level++)
            {
                Levels[level].Voxels.RemoveAll(v => v.ToRemove);
            }

            for (int level = 1; level <= Settings.MaxLevel; level++)
            {
                Levels[level].CreateVoxelList();
            }
        }
        /// <summary>
        /// Decides solver membership for every node in AllNodes: external non-boundary nodes become
        /// solver nodes with stencils initialized or refreshed, and all others have initialized
        /// stencils released. wasSolverNode keeps the previous state. Each iteration touches only
        /// its own node. SolverNodes follows AllNodes order, SolverIndex is each node's position in
        /// it, and the node ordering is rebuilt.
        /// </summary>
        internal void SetSolverNodes(bool initialize = true)
        {
            Parallel.ForEach(AllNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = AllNodes[i];

                    node.wasSolverNode = node.isSolverNode;
                    if (node.IsBoundaryNode ||
                        !node.IsExternal)
                    {
                        node.isSolverNode = false;
                        if (node.Stencil.Initialized) node.Stencil.Uninitialize(true);
                    }
                    else
                    {
                        node.isSolverNode = true;
                        if (initialize)
                        {
                            if (!node.Stencil.Initialized)
                                node.Stencil.Initialize();
                            else node.Stencil.UpdateLengthsAndGradients();
                        }
                    }
                }
            });

            SolverNodes = AllNodes.Where(n => n.isSolverNode).ToList();

            for (int i = 0; i < SolverNodes.Count; i++)
                SolverNodes[i].SolverIndex = i;

            SetOrderedNodes();
        }

        /// <summary>
        /// Releases every initialized stencil, ghost nodes included.
        /// </summary>
        internal void UninitializeStencils()
        {
            ForAllNodes(n =>
            {
                if (n.Stencil.Initialized)
                    n.Stencil.Uninitialize(false);
            });
        }

        /// <summary>
        /// Runs the action over the base node set and then over GhostNodes when present; ghost
        /// nodes run in parallel only when parallel is true.
        /// </summary>
        internal override void ForAllNodes(Action<CFDNode> action, bool parallel = false)
        {
            base.ForAllNodes(action, parallel);
            if (GhostNodes != null && GhostNodes.Count > 0)
                if (parallel)
                    Parallel.ForEach(Utilities.CreatePartitioner(GhostNodes.Count, -1, 100), (part, loopState) =>
                    {
                        for (int i = part.Item1; i < part.Item2; i++)
                            action(GhostNodes[i]);
                    });
                else
                    GhostNodes.ForEach(n => action(n));
        }
        /// <summary>
        /// Does nothing when SolverNodes is null or empty.
        /// </summary>
        internal void ForAllSolver(Action<CFDNode> action, bool parallel = false)
        {
            if (SolverNodes != null && SolverNodes.Count > 0)
                if (parallel)
                    Parallel.ForEach(SolverNodePartitioner, partRange =>
                    {
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                            action(SolverNodes[i]);
                    });
                else SolverNodes.ForEach(n => action(n));
        }
        /// <summary>
        /// Includes ghost nodes that are external.
        /// </summary>
        internal void ForAllExternal(Action<CFDNode> action, bool parallel = false)
        {
            ForAllNodes(n =>
            {
                if (n.IsExternal)
                    action(n);
            }, parallel);
        }

        /// <summary>
        /// Repeats the stencil step of SetSolverNodes for the current SolverNodes without
        /// reselecting them.
        /// </summary>
        internal void PrepareStencils()
        {
            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = SolverNodes[i];
                    if (!node.Stencil.Initialized)
                        node.Stencil.Initialize();
                    else node.Stencil.UpdateLengthsAndGradients();
                }
            });
        }

        /// <summary>
        /// Cuts every leaf voxel's edges against its contained triangles. For each axis and each of
        /// the four lines through the voxel, it walks the chain of edges from the minus-face node
        /// to the plus-face node, which may be several edges where a neighbour is finer. Each edge
        /// is processed once through its flag. A hit close to an end node turns that node into an
        /// internal boundary node; any other hit adds a pair of coincident sibling nodes that split
        /// the stencil line. Finally each inflow adjusts its own node list.
        /// </summary>
        internal void InterfaceWithGeometry()
        {
            CFDNode node, endNode;
            double pGx, pGy, pGz, vOx, vOy, vOz, vO, vGx, vGy, vGz;
            List<(InsightTriangle, double)> allIntersected;
            double t;
            Vector3F intersectedNormal;
            Point3F point;
            CFDNode newNodeMinus, newNodePlus, connectingNode;
            Inflow affectedInflow = null;

            // Fresh lists each run, so nodes from an earlier creation are not kept.
            if (Settings.Inflows != null)
            {
                InflowNodes = new Dictionary<Inflow, List<CFDNode>>(Settings.Inflows.Count);
                foreach (Inflow inf in Settings.Inflows)
                    InflowNodes.Add(inf, new List<CFDNode>());
            }

            ForAllUndividedVoxels(v => v.SetAllEdgeFlags(false), true);

            // Edges of voxels with no triangles are flagged here, so the loop below does not test
            // them.
            ForAllUndividedVoxels(v =>
            {
                if (v.ContainedObjects == null || v.ContainedObjects.Count == 0)
                    v.SetAllEdgeFlags(true);
            }, true);

            AllNodes.ForEach(n => n.SetAllEdgeFlags(false));
            // The edge start and direction are rotated into the global frame with these before
            // testing triangles, and hit normals are turned back with FromGlobalToOctree.
            double sin = -Settings.SinAngleFromX;
            double cos = Settings.CosAngleFromX;

            // The short-edge distance is NeckTolerance scaled by 0.01 and compared squared.
            // Example: NeckTolerance 0.5 gives 0.005 and a squared limit of 2.5e-5.
            double tolerance = Settings.NeckTolerance * 0.01;
            double shortEdgeSqrd = tolerance * tolerance;
            var porousRegions = PorousRegions;

            // Runs sequentially: node, edge, t and the other working variables are declared
            // outside the lambda, and nodes are appended to AllNodes and InflowNodes.
            ForAllUndividedVoxels(voxel =>
            {
                for (int direction = 0; direction < 3; direction++)
                    for (int i = 0; i < 4; i++)
                    {
                        node = voxel.Nodes[minusNodes[direction, i]];
                        endNode = voxel.Nodes[plusNodes[direction, i]];
                        var edge = node.GetPlusEdge(direction);
                        do
                        {
                            if (!edge.Flag)
                            {
                                edge.Flag = true;

                                pGx = edge.StartNode.Position.X * cos + edge.StartNode.Y * sin;
                                pGy = -(edge.StartNode.Position.X * sin) + edge.StartNode.Y * cos;
                                pGz = edge.StartNode.Position.Z;

                                vOx = edge.EndNode.Position.X - edge.StartNode.Position.X;
                                vOy = edge.EndNode.Position.Y - edge.StartNode.Position.Y;
                                vOz = edge.EndNode.Position.Z - edge.StartNode.Position.Z;
                                // vO is the edge length, used to turn the hit parameter t into a
                                // distance for the duplicate test.
                                vO = Math.Sqrt(vOx * vOx + vOy * vOy + vOz * vOz);

                                vGx = vOx * cos + vOy * sin;
                                vGy = -(vOx * sin) + vOy * cos;
                                vGz = vOz;

                                allIntersected = InsightTriangle.AllIntersectedTriangles(pGx, pGy, pGz, vGx, vGy, vGz, voxel.ContainedObjects, true, true);

                                for (int j = 0; j < allIntersected.Count; j++)
                                {
                                    t = allIntersected[j].Item2;

                                    // Two neighbouring entries in the hit list closer than 1e-6 in
                                    // distance, such as a ray through the shared edge of two
                                    // triangles, count as one hit; inflow triangles are always
                                    // kept.
                                    if (j + 1 < allIntersected.Count && Utilities.IsEqualWithin(t * vO, allIntersected[j + 1].Item2 * vO, 1e-6) && !(allIntersected[j].Item1.Mesh is InflowMesh))
                                        continue;

                                    //get normal
                                    if (allIntersected[j].Item1.Mesh is InflowMesh)
                                    {
                                        affectedInflow = Settings.InflowMeshDictionary[allIntersected[j].Item1.Mesh as InflowMesh];

                                        // Throughflow HVAC inflows do not cut the mesh.
                                        if (affectedInflow is HVAC hvac && hvac.IsThroughflow)
                                            continue;

                                        intersectedNormal = FromGlobalToOctree((Vector3F)affectedInflow.FlowSurface.Normal);
                                        intersectedNormal.Reverse();       // outwards pointing normal
                                    }
                                    else
                                    {
                                        // Hits inside a porous region that overrides geometry are
                                        // ignored, so the mesh runs through that part of the
                                        // surface.
                                        if (porousRegions != null && porousRegions.Any(r => r.OverrideGeometry && r.ContainsPoint(pGx + t * vGx, pGy + t * vGy, pGz + t * vGz)))
                                            continue;

                                        affectedInflow = null;
                                        intersectedNormal = FromGlobalToOctree((Vector3F)allIntersected[j].Item1.GetNormal(true));
                                    }



                                    //make neck if short edge
                                    point = new Point3F((float)(edge.StartNode.Position.X + t * vOx),
                                        (float)(edge.StartNode.Position.Y + t * vOy),
                                        (float)(edge.StartNode.Position.Z + t * vOz));

                                    //if the intersected distance is less than the tolerance, attempt to make the node an internal boundary node, instead of placing internal boundary nodes either side of it
                                    if (affectedInflow == null && point.SquaredDistanceTo(edge.EndNode.Position) < shortEdgeSqrd) //the shortest edges are inflows do not carry this feature, even though they can be close together with a neck in between
                                    {
                                        // Converted at most once; MakeInternalBoundary returns
                                        // extra nodes that join AllNodes.
                                        if (!edge.EndNode.IsInternalBoundary)
                                            AllNodes.AddRange(edge.EndNode.MakeInternalBoundary(intersectedNormal));
                                    }
                                    else if (affectedInflow == null && point.SquaredDistanceTo(edge.StartNode.Position) < shortEdgeSqrd)
                                    {
                                        if (!edge.StartNode.IsInternalBoundary)
                                            AllNodes.AddRange(edge.StartNode.MakeInternalBoundary(intersectedNormal));
                                    }
                                    else
                                    {
                                        // The pair shares the hit position and normal and points
                                        // to each other as siblings; the node from
                                        // GetConnectingNodeForInternalBoundary links to
                                        // newNodePlus on its plus side and the edge's end node
                                        // links to newNodeMinus on its minus side, so the stencil
                                        // line is broken at the surface.
                                        newNodeMinus = new CFDNode(point, NodeType.InternalBoundary);
                                        newNodePlus = new CFDNode(point, NodeType.InternalBoundary);

                                        newNodeMinus.WallNormal = new Vector3F(intersectedNormal);
                                        newNodePlus.WallNormal = new Vector3F(intersectedNormal);

                                        newNodeMinus.Sibling = newNodePlus;
                                        newNodePlus.Sibling = newNodeMinus;

                                        AllNodes.Add(newNodeMinus);
                                        AllNodes.Add(newNodePlus);

                                        if (affectedInflow != null)
                                        {
                                            InflowNodes[affectedInflow].Add(newNodeMinus);
                                            InflowNodes[affectedInflow].Add(newNodePlus);
                                        }

                                        connectingNode = edge.GetConnectingNodeForInternalBoundary();
                                        connectingNode.Stencil.SetPlusNode(edge.Direction, newNodePlus);
                                        edge.EndNode.Stencil.SetMinusNode(edge.Direction, newNodeMinus);
                                    }
                                }
                            }

                            // Advances along the chain; the break at endNode keeps the walk inside
                            // this voxel's line.
                            node = edge.EndNode;
                            if (node == endNode)
                                break;
                            edge = node.GetPlusEdge(direction);
                        } while (node != endNode);
                    }
            }, false);

            //inflows can now use a voxel base check on removal of nodes from the inflow.
            if (Settings.Inflows != null)
                foreach (Inflow inf in Settings.Inflows)
                    inf.CustomNodeInclusion(this);
        }

        /// <summary>
        /// Turns nodes caught in thin gaps between surfaces into internal boundary nodes. A
        /// NeckTolerance of exactly 0 disables it; any other value below 0.4 is raised to 0.4.
        /// Candidates are Internal nodes with no neck decision yet that have, along at least two
        /// axes, plus and minus distances to a boundary summing to less than the tolerance. A
        /// candidate is kept unless a neighbour along a checked axis is an ordinary node already
        /// ruled out; kept nodes and nodes already confirmed as necks are then converted together.
        /// </summary>
        private void FillInNecks()
        {
            float tolerance = Settings.NeckTolerance;
            if (tolerance == 0)
                return;

            if (tolerance < 0.4)
                tolerance = 0.4f;

            //calc the maximum level of recursion. Smaller voxels will have taken presedence over neck coverage
            int maxLevel = (int)Math.Ceiling(Math.Log(settings.VoxelMaxSize / tolerance) / Math.Log(2));

            //mark nodes of voxels finer than the maximum level as not being necks
            ForAllUndividedVoxels(v =>
            {
                // Example: VoxelMaxSize 8 with tolerance 0.5 gives ceil(log2 16) = 4, so every
                // node of a leaf voxel on level 5 or finer is ruled out as a neck.
                if (v.Level.NumLevel > maxLevel)
                {
                    for (int i = 0; i < 8; i++)
                        v.Nodes[i].ConfirmedNeck = false;
                }
            }, true);

            // Nodes on inflows are ruled out as well.
            if (InflowNodes != null)
                foreach (KeyValuePair<Inflow, List<CFDNode>> kvp in InflowNodes)
                    kvp.Value.ForEach(n => n.ConfirmedNeck = false);
            //find all normal nodes that are two dimentionally internal, i.e have two wall adjacent minus-plus node pairs in different directions,
            //as these will have been captured by the neck detection method for wall adjacency (which only checks that one dimention is wall adjacent, disallowing migration toward 45 degree angle split)

            List<CFDNode> import = new List<CFDNode>();

            List<CFDNode> badNodes = new List<CFDNode>();
            List<int> freeDirections = new List<int>();
            object lockObj = new object();

            // Only plain Internal nodes with ConfirmedNeck still null are measured; nodes decided
            // above are skipped.
            var unconfirmed = AllNodes.Where(n => n.Type == NodeType.Internal && !n.ConfirmedNeck.HasValue).ToList();

            if (unconfirmed.Count > 0)
                Parallel.ForEach(Utilities.CreatePartitioner(unconfirmed.Count, -1, 100), (part, loopState) =>
               {
                   int thisCouldBeHolding, nonEligibleAxis;
                   CFDNode node;
                   bool neckFound, isMinusNeck;
                   float lengthMinus;

                   for (int i = part.Item1; i < part.Item2; i++)
                   {
                       node = unconfirmed[i];
                       if (node.IsInternalBoundary)
                           continue;

                       thisCouldBeHolding = 0;
                       nonEligibleAxis = -1;

                       for (int j = 0; j < 3; j++)
                       {
                           neckFound = false;
                           isMinusNeck = false;

                           // Each axis first measures through the node's own stencil search, which
                           // can also report a neck; when that leaves a side without a usable
                           // result, that side is measured by casting a ray against the geometry.
                           var lengthPlus = node.DistanceToInternalBoundary(j, true, tolerance, out neckFound);

                           lengthMinus = !neckFound || lengthPlus < tolerance ? node.DistanceToInternalBoundary(j, false, tolerance, out isMinusNeck) : 0;

                           if (!(neckFound && isMinusNeck))
                               //check again, but with distance checks only as some nodes that are connected to flagged neck nodes but considered internal boundary will have been missed
                               if (!neckFound && !isMinusNeck)     // check both as the closer is ignored will the other will not
                               {

                                   lengthPlus = DistanceToInternalBoundary(node.Position, j, true, tolerance);
                                   lengthMinus = DistanceToInternalBoundary(node.Position, j, false, tolerance);
                               }
                               else if (neckFound && lengthPlus < tolerance)            // check lesser as greater is ignored due to not having a valid stencil node meaning there is no internal boundary check on it
                                   lengthMinus = DistanceToInternalBoundary(node.Position, j, false, tolerance);
                               else if (isMinusNeck && lengthMinus < tolerance)         // check lesser as greater is ignored due to not having a valid stencil node meaning there is no internal boundary check on it
                                   lengthPlus = DistanceToInternalBoundary(node.Position, j, true, tolerance);

                           // Example: tolerance 0.4 with 0.15 on the plus side and 0.2 on the
                           // minus side sums to 0.35, so this axis counts.
                           if (lengthPlus + lengthMinus < tolerance)  // close enough
                               thisCouldBeHolding++;
                           else
                               nonEligibleAxis = j;
                       }

                       // Two or more close axes make a candidate; the recorded free axis is the
                       // last one that did not qualify, or -1 when all three did.
                       if (thisCouldBeHolding >= 2)
                       {
                           lock (lockObj)
                           {
                               badNodes.Add(node);
                               freeDirections.Add(nonEligibleAxis);
                           }
                       }
                   }
               });

            List<CFDNode> holdingFalseWalls = new List<CFDNode>(badNodes.Count);

            // Candidates are flagged so the check below can tell them apart from nodes outside the
            // candidate set.
            SetAllNodeFlags(false);

            //transfer to flatern list with extra quality check to disallow unwanted nodes
            badNodes.ForEach(n => n.Flag = true);
            for (int i = 0; i < badNodes.Count; i++)
            {
                int freeDirection = freeDirections[i];
                var node = badNodes[i];
                bool isValid = true;

                // With a free axis, a neighbour along either other axis that is not a candidate,
                // not an internal boundary and already ruled out as a neck rejects the node. With
                // no free axis nothing is checked and the node is kept.
                if (freeDirection != -1)
                    for (int j = 0; j < 3; j++)
                        if (j != freeDirection)
                        {
                            var snPlus = node.Stencil.GetNode(j, true);
                            var snMinus = node.Stencil.GetNode(j, false);


                            if (snPlus != null && !snPlus.Flag && !snPlus.IsInternalBoundary && snPlus.ConfirmedNeck == false)
                            {
                                isValid = false;
                                break;
                            }

                            if (snMinus != null && !snMinus.Flag && !snMinus.IsInternalBoundary && snMinus.ConfirmedNeck == false)
                            {
                                isValid = false;
                                break;
                            }
                        }

                if (isValid)
                    holdingFalseWalls.Add(node);
            }

            // Nodes confirmed as necks by the stencil search join the list even when they were not
            // candidates.
            holdingFalseWalls.AddRange(AllNodes.Where(n => n.ConfirmedNeck == true && !n.IsInternalBoundary));


            if (holdingFalseWalls.Count > 0)
            {
                // Every node left undecided is ruled out, and all confirmed ones are converted in
                // one call.
                holdingFalseWalls.ForEach(n => n.ConfirmedNeck = true);
                AllNodes.Where(n => n.ConfirmedNeck == null).ToList().ForEach(n => n.ConfirmedNeck = false);

                import = CFDNode.MakeInternalBoundary(AllNodes.Where(n => n.ConfirmedNeck == true).ToList());
                AllNodes.AddRange(import);

                int c = AllNodes.Count(n => n.ConfirmedNeck == false);
            }

            SetAllNodeFlags(false);

        }

        /// <summary>
        /// Casts a ray of length limit from the node along the given octree axis against the
        /// enabled geometry, with start and direction taken into global coordinates, and multiplies
        /// RayIntersection's result by limit.
        /// </summary>
        private float DistanceToInternalBoundary(Point3F p, int direction, bool plus, float limit)
        {
            Point3D start = FromOctreeToGlobal(p.X, p.Y, p.Z);
            Point3D end = FromOctreeToGlobal(direction == 0 ? plus ? limit : -limit : 0,
                direction == 1 ? plus ? limit : -limit : 0, direction == 2 ? plus ? limit : -limit : 0);
            Vector3D v = new Vector3D(end.X, end.Y, end.Z);
            return (float)(Insight.Geometry.Geometry.RayIntersection(start, v, Geometry.Where(g => g.Enabled).ToList(),
                false)) * limit;
        }
        /// <summary>
        /// Flood fill over stencil links: flagged nodes act as walls or visited nodes, and each
        /// unflagged node starts a new region gathered by CompleteNodeSearch. The seed is flagged
        /// first so it is not collected again. With order true the regions come back largest first.
        /// </summary>
        private List<IsolatedFluidRegion> GetRegionsFromFlaggedNodes(bool order = true)
        {
            List<IsolatedFluidRegion> governingRegions = new List<IsolatedFluidRegion>();

            for (int i = 0; i < AllNodes.Count; i++)
            {
                if (AllNodes[i].Flag)
                    continue;

                AllNodes[i].Flag = true;
                List<CFDNode> connectedNodes = CompleteNodeSearch(AllNodes[i]);
                governingRegions.Add(new IsolatedFluidRegion(connectedNodes));
            }

            if (order)
                governingRegions = governingRegions.OrderByDescending(r => r.RegionNodes.Count).ToList();

            return governingRegions;
        }

        /// <summary>
        /// With no InternalPoint the first region is taken, which is the largest when the list is
        /// ordered, and an empty list then throws ArgumentOutOfRangeException. Otherwise the region
        /// nearest InternalPoint is chosen.
        /// </summary>
        private IsolatedFluidRegion GetExternalRegion(List<IsolatedFluidRegion> regions)
        {
            if (Settings.InternalPoint == null) return regions[0];
            double minSqrd = double.MaxValue;
            double distSqrd;
            IsolatedFluidRegion external = null;
            foreach (IsolatedFluidRegion r in regions)
            {
                distSqrd = r.SquaredDistanceTo(Settings.InternalPoint);
                if (distSqrd < minSqrd)
                {
                    external = r;
                    minSqrd = distSqrd;
                }
            }
            return external;
        }

        /// <summary>
        /// Splits the fluid into regions walled off by internal boundary nodes, in two rounds. The
        /// first round marks the exterior region, then looks in the largest region for pinch
        /// points: Internal nodes with isolated stencil directions whose two neighbours stop being
        /// connected when the node is blocked. Such nodes, or a weaker neighbour, become
        /// bottlenecks and are turned into internal boundary nodes. The second round recomputes
        /// regions with those walls, sets IsExternal on the exterior and merges every other region
        /// into one.
        /// </summary>
        private void PopulateIsolatedRegions()
        {
            List<IsolatedFluidRegion> governingRegions = new List<IsolatedFluidRegion>();


            #region Get Isolated Regions

            // Internal boundary nodes are flagged so the flood fill stops at them.
            ForAllNodes(n => n.Flag = n.IsInternalBoundary, true);
            governingRegions = GetRegionsFromFlaggedNodes();

            #endregion

            #region Find External Region

            IsolatedFluidRegion externalRegion = GetExternalRegion(governingRegions);

            #region Set External Region Status

            externalRegion.Type = IsolatedRegion.Exterior;
            externalRegion.RegionNodes.ForEach(n => n.IsExternal = true);

            // Internal boundary nodes touching an exterior node also count as exterior.
            externalRegion.RegionNodes.AddRange(AllNodes.Where(n => n.IsInternalBoundary && n.Stencil.IsConnectedToExternalNode()));
            externalRegion.RegionNodes.ForEach(n => n.IsExternal = true);

            #endregion

            #endregion

            #region Unstick Pinch Points

            #region Prepare Regions
            ForAllVoxels(v => v.CalculateFaceLoops(), true);

            // Uses governingRegions[0], the largest region, which need not be the exterior region
            // when InternalPoint is set.
            List<CFDNode> externalInternalRegionNodes = governingRegions[0].RegionNodes.Where(n => n.Type == NodeType.Internal).ToList();
            Parallel.ForEach(externalInternalRegionNodes, n => n.Stencil.InitializeIsolated());
            ForAllUndividedVoxels(v => v.CheckIsolatedStencils(), true);

            List<CFDNode> isolatedNodes = externalInternalRegionNodes.Where(n => n.Stencil.Isolated.Any(s => s)).ToList();
            List<CFDNode> bottlenecks = new List<CFDNode>();

            // Every node is flagged as a wall except this region's Internal nodes, so the
            // connectivity test below stays inside them; Flag2 starts false.
            SetAllNodeFlags(true);
            Parallel.ForEach(externalInternalRegionNodes, n => { n.Flag = false; n.Flag2 = false; });
            Parallel.ForEach(externalInternalRegionNodes, n => n.Stencil.CalculateQuality());
            // Lowest quality first, so the weakest nodes are tried as bottlenecks before stronger
            // ones.
            isolatedNodes = isolatedNodes.OrderBy(n => n.Stencil.Quality).ToList();
            AllNodes.ForEach(n => n.IsBottleNeck = false);
            #endregion

            foreach (CFDNode node in isolatedNodes)
            {
                bool changedNode = false;
                for (int i = 0; i < 6; i++)
                {
                    if (!node.Stencil.Isolated[i])
                        continue;

                    CFDNode minusNeigh = node.Stencil.GetNode(i);
                    CFDNode plusNeigh = node.Stencil.GetOpposingNode(i);

                    // A pair already next to a bottleneck is skipped so one pinch is not cut
                    // twice.
                    if (minusNeigh.IsBottleNeck || plusNeigh.IsBottleNeck)
                        continue;

                    // Both neighbours must be good in the node's stencil, plain Internal, and of
                    // quality above 1.
                    if (node.Stencil.NodeIsGood(minusNeigh) && minusNeigh.Type == NodeType.Internal && minusNeigh.Stencil.Quality > 1 &&
                        node.Stencil.NodeIsGood(plusNeigh) && plusNeigh.Type == NodeType.Internal && plusNeigh.Stencil.Quality > 1)
                    {
                        // The node and its minus neighbour are flagged as walls while testing
                        // whether the minus and plus neighbours still meet some other way.
                        minusNeigh.Flag = true;
                        node.Flag = true;

                        //check if disconnected and add in order.
                        if (!AreNodesConnected(minusNeigh, plusNeigh, out List<CFDNode> flaggedNodes))
                        {
                            //if one has a flag, this means it is closer to another region. Make this the bottleneck if have higher quality. Else, make this node the bottleneck
                            if (minusNeigh.Flag2 && minusNeigh.Stencil.Quality < node.Stencil.Quality)
                            {
                                // Example: node quality 1.5 and a minus neighbour of quality 1.2
                                // that was rejected earlier (Flag2) make the neighbour the
                                // bottleneck instead.
                                bottlenecks.Add(minusNeigh);
                                minusNeigh.IsBottleNeck = true;
                            }
                            else
                            {
                                bottlenecks.Add(node);
                                changedNode = true;
                                node.IsBottleNeck = true;
                            }
                        }

                        //unset flagged nodes
                        flaggedNodes.ForEach(an => an.Flag = false);
                        // The search's collected nodes are unflagged so the next test starts from
                        // the same walls.
                        node.Flag = false;
                        minusNeigh.Flag = false;

                        // Once the node itself is a bottleneck its other directions are not tried.
                        if (changedNode)
                            break;
                    }
                    else
                        node.Flag2 = true;      // has been checked and rejected due to eligibility
                }
            }

            // A node can be chosen from several directions or nodes, so duplicates are removed
            // before conversion.
            bottlenecks = bottlenecks.Distinct().ToList();
            AllNodes.ForEach(n => n.IsBottleNeck = false);
            AllNodes.AddRange(CFDNode.MakeInternalBoundary(bottlenecks));

            // Walls and external marks are rebuilt for the second round, now including the new
            // bottleneck nodes.
            Parallel.ForEach(AllNodes, n => n.Flag = n.IsInternalBoundary);
            Parallel.ForEach(AllNodes, n => n.IsExternal = false);
            #endregion

            #region Get Isolated Regions

            governingRegions = GetRegionsFromFlaggedNodes();

            #endregion

            #region Find External Region and Set External Region Status

            externalRegion = GetExternalRegion(governingRegions);
            externalRegion.Type = IsolatedRegion.Exterior;
            Parallel.ForEach(externalRegion.RegionNodes, n => n.IsExternal = true);

            externalRegion.RegionNodes.AddRange(AllNodes.Where(n => n.IsInternalBoundary && n.Stencil.IsConnectedToExternalNode()));
            Parallel.ForEach(externalRegion.RegionNodes, n => n.IsExternal = true);

            // All regions other than the exterior are folded into the first of them, so Regions
            // ends with at most two entries.
            var otherRegions = governingRegions.Except(new List<IsolatedFluidRegion>() { externalRegion }).ToList();

            if (otherRegions.Count > 1)
            {
                for (int i = 1; i < otherRegions.Count; i++)
                    otherRegions[0].RegionNodes.AddRange(otherRegions[i].RegionNodes);

                otherRegions.RemoveRange(1, otherRegions.Count - 1);

            }

            // Internal boundary nodes not touching the exterior belong to the merged enclosed
            // region.
            if (otherRegions.Count > 0)
                otherRegions[0].RegionNodes.AddRange(AllNodes.Where(n => n.IsInternalBoundary && !n.Stencil.IsConnectedToExternalNode()));

            Regions = new List<IsolatedFluidRegion>() { externalRegion };
            Regions.AddRange(otherRegions);

            #endregion

            #region Unflag Nodes 
            SetAllNodeFlags(false, true);
            #endregion
        }

        /// <summary>
        /// Makes external internal-boundary nodes link only to external nodes. For such a node,
        /// along each axis, a non-external plus or minus neighbour is handed to a new non-external
        /// node on the node's stack and the node's own link on that side is cleared. Every internal
        /// boundary node then builds its stack connections. New nodes are gathered first and added
        /// to AllNodes after the loops, since adding to a List while a foreach enumerates it throws
        /// InvalidOperationException.
        /// </summary>
        internal void MakeStencilsConsistentAtInternalBoundaries()
        {
            CFDNode minusNode, plusNode, newNode;
            bool minusCorrect, plusCorrect;
            List<CFDNode> newNeckNodes = new List<CFDNode>();
            foreach (CFDNode node in AllNodes.Where(n => n.IsInternalBoundary))
            {
                // Nodes with no external neighbour are left untouched.
                if (!node.Stencil.IsConnectedToExternalNode()) continue;
                else
                    node.IsExternal = true;
                for (int i = 0; i < 3; i++)
                {
                    plusNode = node.Stencil.GetPlusNode(i);
                    minusNode = node.Stencil.GetMinusNode(i);
                    minusCorrect = !(plusNode != null && !plusNode.IsExternal);
                    plusCorrect = !(minusNode != null && !minusNode.IsExternal);
                    if (!minusCorrect)
                    {
                        newNode = node.CreateNodeOnNodeStack();
                        newNode.IsExternal = false;
                        newNeckNodes.Add(newNode);
                        newNode.Stencil.SetNode(i, true, plusNode);
                        node.Stencil.SetNode(i, true, null);
                    }
                    if (!plusCorrect)
                    {
                        newNode = node.CreateNodeOnNodeStack();
                        newNode.IsExternal = false;
                        newNeckNodes.Add(newNode);
                        newNode.Stencil.SetNode(i, false, minusNode);
                        node.Stencil.SetNode(i, false, null);
                    }
                }
            }

            foreach (CFDNode node in AllNodes.Where(n => n.IsInternalBoundary))
                newNeckNodes.AddRange(node.MakeStackedConnections());

            if (newNeckNodes.Count > 0)
                AllNodes.AddRange(newNeckNodes);
        }
        /// <summary>
        /// Stores the previous octree-boundary state, then marks every node whose Type is not
        /// exactly Internal as both a boundary node and an octree boundary, internal boundaries
        /// included, and clears IsFreeSlip. Inflows prepare their nodes afterwards, so they see
        /// these fresh values.
        /// </summary>
        internal void CalculateBoundaryNodes()
        {
            ForAllNodes(n =>
            {
                n.wasOctreeBoundary = n.isOctreeBoundary;
                n.IsBoundaryNode = n.Type != NodeType.Internal;
                n.isOctreeBoundary = n.Type != NodeType.Internal;
                n.IsFreeSlip = false;
            }, true);

            if (Settings.Inflows != null)
                Settings.Inflows.ForEach(inf => inf.PrepareNodes(this));
        }

        /// <summary>
        /// Returns octree boundary nodes carrying the face's type bits, with matching ghost nodes
        /// appended when includeGhost is true.
        /// </summary>
        private List<CFDNode> GetNodesAtBoundary(OctreeBoundary boundary, bool includeGhost = false)
        {
            NodeType type = BoundaryNodeTypeDict[boundary];

            if (includeGhost)
                return AllNodes.Where(n => n.isOctreeBoundary && n.IsNodeType(type)).Concat(GhostNodes.Where(n => n.isOctreeBoundary && n.IsNodeType(type))).ToList();
            else
                return AllNodes.Where(n => n.isOctreeBoundary && n.IsNodeType(type)).ToList();
        }

        /// <summary>
        /// Returns a selector to run against any octree later; it keeps only external octree
        /// boundary nodes of the given type from AllNodes and GhostNodes, so the octree it is given
        /// must have GhostNodes set.
        /// </summary>
        internal static Func<CFDOctree, List<CFDNode>> OctreeBoundaryNodeSelector(OctreeBoundary boundary)
        {
            return OctreeBoundaryNodeSelector(BoundaryNodeTypeDict[boundary]);
        }
        internal static Func<CFDOctree, List<CFDNode>> OctreeBoundaryNodeSelector(NodeType boundary)
        {

            return new Func<CFDOctree, List<CFDNode>>((octree) =>
            {
                return octree.AllNodes.Where(n => n.isOctreeBoundary && n.IsExternal).Concat(octree.GhostNodes.Where(n => n.isOctreeBoundary && n.IsExternal)).Where(n => n.IsNodeType(boundary)).ToList();
            });
        }
        internal void CompleteHangingNodes()
        {
            // GhostNodes is replaced, not extended; the capacity is only a starting size. The
            // voxel pass is sequential because every voxel appends to the same two lists.
            GhostNodes = new List<GhostNode>((int)(0.25 * AllNodes.Count));
            List<CFDNode> addedNodes = new List<CFDNode>();

            ForAllUndividedVoxels(v => GhostNodes.AddRange(v.CreateGhostNodes(addedNodes)), false);

            AllNodes.AddRange(addedNodes);
        }
        /// <summary>
        /// Sets level 1 on the edges that start on each level-1 voxel's minus face along each axis,
        /// then tags the nodes on the six outer faces. Even face indices take the voxel on the plus
        /// side of a root face and odd ones the voxel on the minus side, which is the voxel inside
        /// the domain in both cases. The first pass overwrites types and the second ORs them in, so
        /// a node on two or three faces ends with all their bits. Example: a corner on the minus-I
        /// and minus-J faces ends as MinusIBoundary | MinusJBoundary.
        /// </summary>
        internal void AssignVoxelProperties()
        {
            CFDVoxel v;
            NodeType[] types = new NodeType[] { NodeType.MinusIBoundary, NodeType.PlusIBoundary, NodeType.MinusJBoundary, NodeType.PlusJBoundary, NodeType.MinusKBoundary, NodeType.PlusKBoundary };
            int[,] FaceNodes = NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.FaceNodes;
            bool plus;

            foreach (CFDVoxel child in Voxel.Children)
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 4; j++)
                        child.Nodes[minusNodes[i, j]].GetPlusEdge(i).Level = 1;


            // Assign boundary types to voxels
            for (int i = 0; i < 2; i++)
                for (int k = 0; k < 6; k++)
                {
                    plus = Utilities.IsEven(k);
                    foreach (CFDFace f in Voxel.Faces[k].Children)
                    {
                        v = plus ? f.PlusVoxel : f.MinusVoxel;
                        for (int j = 0; j < 4; j++)
                            if (i == 0)
                                v.Nodes[FaceNodes[k, j]].Type = types[k];
                            else
                                v.Nodes[FaceNodes[k, j]].Type = v.Nodes[FaceNodes[k, j]].Type | types[k];
                    }
                }
        }
        /// <summary>
        /// Internal boundary nodes are skipped; their links come from InterfaceWithGeometry and
        /// MakeStencilsConsistentAtInternalBoundaries.
        /// </summary>
        internal void SetBasicPlusMinusStencils()
        {
            foreach (CFDNode node in AllNodes.Where(n => !n.IsInternalBoundary))       //internal boundary nodes get calculated in the next method
                node.CreateBasicPlusMinusStencil();
        }
        /// <summary>
        /// Shows the voxel in red and its contained triangles in green.
        /// </summary>
        internal void HighlightVoxel(CFDVoxel voxel)
        {
            voxel.Show(System.Drawing.Color.Red);
            List<Entity> ents = new List<Entity>();
            foreach (InsightTriangle t in voxel.ContainedObjects)
                ents.Add(t.GetEntity(System.Drawing.Color.Green));
            AppViewModel.Viewport.AddRemoveEntities(ents, true);
        }
        /// <summary>
        /// Breadth-first search: each front is the unflagged stencil neighbours of the previous
        /// front, and the search ends when a front is empty. It relies on the flags to keep nodes
        /// from being collected twice, and returns the start node followed by each front in order.
        /// </summary>
        internal List<CFDNode> CompleteNodeSearch(CFDNode startNode)
        {
            List<CFDNode> checkedNodes = new List<CFDNode>();
            List<CFDNode> currentSearch;        //start with all nodes connected to start node, then repeat for each subsequent level of connectedness until no new nodes are found
            checkedNodes.Add(startNode);
            currentSearch = GetNodesAttachedTo(checkedNodes);
            checkedNodes.AddRange(currentSearch);
            while (currentSearch.Count > 0)
            {
                currentSearch = GetNodesAttachedTo(currentSearch);
                checkedNodes.AddRange(currentSearch);
            }
            return checkedNodes;
        }
        /// <summary>
        /// Bounded form of CompleteNodeSearch that stops when node2 shows up in a front or once
        /// about 10000 nodes are collected; reaching the bound returns false, so the pair is
        /// treated as disconnected. flaggedNodes returns every node collected so the caller can
        /// clear their flags.
        /// </summary>
        internal bool AreNodesConnected(CFDNode node1, CFDNode node2, out List<CFDNode> flaggedNodes)
        {
            int maxDepth = 10000;
            flaggedNodes = new List<CFDNode>(maxDepth);

            //same as CompleteNodeSearch, but only going to the maxDepth (goes quite deep to ensure the connection is found) or if the second node is found in the search
            List<CFDNode> currentSearch = new List<CFDNode>(maxDepth);
            flaggedNodes.Add(node1);
            currentSearch = GetNodesAttachedTo(node1);
            flaggedNodes.AddRange(currentSearch);
            while (currentSearch.Count > 0 && flaggedNodes.Count < maxDepth)
            {
                currentSearch = GetNodesAttachedTo(currentSearch);
                flaggedNodes.AddRange(currentSearch);
                foreach (CFDNode node in currentSearch)
                    if (node == node2)
                        return true;
            }
            return false;
        }
        internal List<CFDNode> GetNodesAttachedTo(CFDNode node)
        {
            return GetNodesAttachedTo(new List<CFDNode>(1) { node });
        }
        /// <summary>
        /// Collects, for the whole front, the stencil neighbours that AddUnflaggedStencilNodesTo
        /// adds; the capacity of four per node is only a starting size.
        /// </summary>
        internal List<CFDNode> GetNodesAttachedTo(List<CFDNode> nodeFront)
        {
            List<CFDNode> connectedNodesRaw = new List<CFDNode>(nodeFront.Count * 4);           // out
            foreach (CFDNode node in nodeFront)
                node.AddUnflaggedStencilNodesTo(connectedNodesRaw);

            return connectedNodesRaw;
        }

        /// <summary>
        /// Looks up nodes at the given octree coordinates within 1e-6. Slots stay null for points
        /// outside the root or with no matching node; null or empty xv returns null, and yv and zv
        /// must be at least as long as xv.
        /// </summary>
        internal CFDNode[] GetMatchingNodes(float[] xv, float[] yv, float[] zv)
        {
            if (xv == null || xv.Length == 0)
                return null;
            int n = xv.Length;

            CFDNode[] result = new CFDNode[n];
            for (int i = 0; i < n; i++)
            {
                float x = xv[i], y = yv[i], z = zv[i];
                if (Voxel.ContainsPoint(x, y, z))
                {
                    CFDNode node = GetContainingVoxel(x, y, z).GetMatchingNode(x, y, z, 1e-6f);
                    if (node != null)
                        result[i] = node;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies every saved scalar from matching solver nodes of another octree onto this
        /// octree's nodes at the same octree coordinates, within 1e-6, and flags each node it
        /// filled. The flags are left set, so the unflagged nodes afterwards are those that
        /// received nothing.
        /// </summary>
        internal void SetValuesOnMatchingNodes(CFDOctree octreeWithValues, CFDOctreeSerializationHelper associatedHelper)
        {
            int count = AllNodes.Count;
            float x, y, z;
            CFDNode node;
            float machineEps = 1e-6f;

            // Positions are copied to arrays once so the loop reads them directly.
            var xv = AllNodes.Select(n => n.Position.X).ToArray();
            var yv = AllNodes.Select(n => n.Position.Y).ToArray();
            var zv = AllNodes.Select(n => n.Position.Z).ToArray();

            var getValues = associatedHelper.SavedScalars.Select(s => CFDSimulation.GetScalarValue[s]).ToList();

            var setValues = associatedHelper.SavedScalars.Select(s => CFDSimulation.SetScalarValue[s]).ToList();

            for (int i = 0; i < count; i++)
            {
                x = xv[i];
                y = yv[i];
                z = zv[i];
                if (octreeWithValues.Voxel.ContainsPoint(x, y, z))
                {
                    node = octreeWithValues.GetContainingVoxel(x, y, z).GetMatchingNode(x, y, z, machineEps);
                    if (node != null && node.isSolverNode)
                    {
                        for (int j = 0; j < associatedHelper.SavedScalars.Count; j++)
                            setValues[j](AllNodes[i], getValues[j](node));

                        AllNodes[i].Flag = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only initialized nodes count; with none, Min throws InvalidOperationException.
        /// GetMaximumValue behaves the same with Max.
        /// </summary>
        private float GetMinimumValue(Scalar s, List<CFDNode> nodes = null)
        {
            var getValue = CFDSimulation.GetScalarValue[s];
            if (nodes == null)
                nodes = AllNodes;

            return nodes.Where(n => n.IsInitialized).Min(n => getValue(n));
        }
        private float GetMaximumValue(Scalar s, List<CFDNode> nodes = null)
        {
            var getValue = CFDSimulation.GetScalarValue[s];
            if (nodes == null)
                nodes = AllNodes;

            return nodes.Where(n => n.IsInitialized).Max(n => getValue(n));
        }
        /// <summary>
        /// Example: values spanning 2 to 7 give 5.
        /// </summary>
        private float GetRange(Scalar s, List<CFDNode> nodes = null)
        {
            return GetMaximumValue(s, nodes) - GetMinimumValue(s, nodes);
        }

        /// <summary>
        /// Central-difference gradient per solver node along x, y and z through its stencil,
        /// written back through the scalar's gradient setters.
        /// </summary>
        internal void CalcCDSGradient(Scalar s)
        {
            var setdX = CFDSimulation.SetGradientX[s];
            var setdY = CFDSimulation.SetGradientY[s];
            var setdZ = CFDSimulation.SetGradientZ[s];
            var getValue = CFDSimulation.GetScalarValue[s];

            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = SolverNodes[i];

                    setdX(node, node.Stencil.CalcCDSGradient(getValue, 0));
                    setdY(node, node.Stencil.CalcCDSGradient(getValue, 1));
                    setdZ(node, node.Stencil.CalcCDSGradient(getValue, 2));
                }
            });
        }
        internal void CalcCDSGradient(List<Scalar> scalars)
        {
            scalars.ForEach(s => CalcCDSGradient(s));
        }

        internal void SetSolverValues(Scalar s)
        {
            SetSolverValues(CFDSimulation.GetScalarValue[s]);
        }

        /// <summary>
        /// Copies the scalar into SolverValue on each external node and each active external ghost
        /// node, so the solver loops can work on SolverValue; ApplySolverValues copies the result
        /// back for solver nodes only.
        /// </summary>
        internal void SetSolverValues(Func<CFDNode, float> getValue)
        {
            Parallel.ForEach(AllNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = AllNodes[i];
                    if (node.IsExternal)
                        node.SolverValue = getValue(node);
                }
            });

            if (GhostNodePartitioner != null)
                Parallel.ForEach(GhostNodePartitioner, partRange =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        GhostNode node = GhostNodes[i];
                        if (node.IsExternal && node.IsActive)
                            node.SolverValue = getValue(node);
                    }
                });
        }


        /// <summary>
        /// Sets every external node, ghost nodes included, to the constant; with includeOldValue
        /// and a scalar that keeps history, the old and old-old values get it too.
        /// </summary>
        internal void SetValues(Scalar s, float value, bool includeOldValue = false)
        {
            SetValues(CFDSimulation.SetScalarValue[s], (n) => value);
            if (includeOldValue && CFDSimulation.HasOldValue(s))
            {
                SetValues(CFDSimulation.SetScalarOldValue[s], (n) => value);
                SetValues(CFDSimulation.SetScalarOldOldValue[s], (n) => value);
            }
        }
        internal void SetValues(Action<CFDNode, float> setValue, Func<CFDNode, float> getValue)
        {
            ForAllExternal(n => setValue(n, getValue(n)));
        }

        /// <summary>
        /// Each partition sums absolute residuals into a local double, and the lock is taken once
        /// per partition to store its total; the grand total is returned as float.
        /// </summary>
        internal float GetSumAbsResidual()
        {
            List<double> chunkResiduals = new List<double>();
            object lockObj = new object();

            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                double chunkResidual = 0;

                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = SolverNodes[i];
                    float residual = node.Residual;
                    if (residual < 0f)
                        residual = -residual;
                    chunkResidual += residual;
                }
                lock (lockObj) { chunkResiduals.Add(chunkResidual); };
            });
            return (float)chunkResiduals.Sum();
        }
        /// <summary>
        /// Stores each solver node's residual from its stencil, for GetSumAbsResidual to total.
        /// </summary>
        internal void CalcSolverResidual7()
        {
            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = SolverNodes[i];
                    node.Residual = node.Stencil.CalcSolverResidual();
                }
            });
        }
        /// <summary>
        /// Clamps SolverValue from below on solver nodes only; SetMaxValue clamps from above the
        /// same way.
        /// </summary>
        public void SetMinValue(float minValue)
        {
            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = SolverNodes[i];
                    if (node.SolverValue < minValue)
                        node.SolverValue = minValue;
                }
            });
        }
        public void SetMaxValue(float maxValue)
        {
            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = SolverNodes[i];
                    if (node.SolverValue > maxValue)
                        node.SolverValue = maxValue;
                }
            });
        }

        /// <summary>
        /// Writes SolverValue back into the scalar for solver nodes; other external nodes keep
        /// their values.
        /// </summary>
        internal void ApplySolverValues(Scalar s)
        {
            var setValue = CFDSimulation.SetScalarValue[s];
            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = SolverNodes[i];
                    setValue(node, node.SolverValue);
                }
            });
        }

        /// <summary>
        /// Gradient along one axis from the working SolverValue instead of the stored scalar; the
        /// setter is fetched once per partition.
        /// </summary>
        internal void CalcCDSGradientOnSolverValue(Scalar s, int direction)
        {
            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                CFDNode node;
                var setGradient = CFDSimulation.SetGradient(s, direction);

                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = SolverNodes[i];

                    setGradient(node, node.Stencil.CDSGradientOnSolverValue(direction));
                }
            });
        }


        /// <summary>
        /// All three gradient components from SolverValue in one pass.
        /// </summary>
        internal void CalcCDSGradientOnSolverValue(Scalar s)
        {
            Parallel.ForEach(SolverNodePartitioner, partRange =>
            {
                CFDNode node;
                var setGradientX = CFDSimulation.SetGradient(s, 0);
                var setGradientY = CFDSimulation.SetGradient(s, 1);
                var setGradientZ = CFDSimulation.SetGradient(s, 2);

                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = SolverNodes[i];

                    setGradientX(node, node.Stencil.CDSGradientOnSolverValue(0));
                    setGradientY(node, node.Stencil.CDSGradientOnSolverValue(1));
                    setGradientZ(node, node.Stencil.CDSGradientOnSolverValue(2));
                }
            });
        }
        /// <summary>
        /// Passes AngleFromX to GetNearestNode, so x, y and z are global coordinates.
        /// </summary>
        internal CFDNode GetNearestNodeFromGlobal(double x, double y, double z)
        {
            return GetNearestNode(x, y, z, this.Settings.AngleFromX);
        }
        /// <summary>
        /// Linear search; returns -1 when the node is not in AllNodes.
        /// </summary>
        internal int GetIndexOfNode(CFDNode node)
        {
            return AllNodes.IndexOf(node);
        }
        /// <summary>
        /// Adds the stencil entities of every given node to the viewport.
        /// </summary>
        internal void ShowStencils(List<CFDNode> nodes)
        {
            List<Entity> stencils = new List<Entity>();
            foreach (CFDNode node in nodes)
            {
                stencils.AddRange(node.Stencil.GetEntities());
            }
            AppViewModel.Viewport.AddRemoveEntities(stencils, true);
        }
        /// <summary>
        /// Shows ghost node positions as a dark orange point cloud.
        /// </summary>
        internal void ShowGhostNodes()
        {
            PointCloud pc = new PointCloud(GhostNodes.Select(n => (Point3D)n.Position).ToList(), 5)
            {
                ColorMethod = colorMethodType.byEntity,
                Color = System.Drawing.Color.DarkOrange,
            };
            AppViewModel.Viewport.AddRemoveEntities(pc, true);
        }

        /// <summary>
        /// Null entries are skipped.
        /// </summary>
        internal void ShowNodes(List<CFDNode> nodes, System.Drawing.Color color)
        {
            PointCloud nodesPC = new PointCloud(nodes.Where(n => n != null).Select(n => (Point3D)n.Position).ToList())
            {
                ColorMethod = colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = 5,
            };
            AppViewModel.Viewport.AddRemoveEntities(nodesPC, true);
        }

        /// <summary>
        /// Clears isInOrderedList on every node first, so the recursive walk from the root starts
        /// with no node marked.
        /// </summary>
        internal void SetOrderedNodes()
        {
            List<CFDNode> orderedNodes = new List<CFDNode>(AllNodes.Count);
            AllNodes.ForEach(n => n.isInOrderedList = false);

            Voxel.GetOrderedNodesRecursive(orderedNodes);
            OrderedNodes = orderedNodes.ToArray();
        }

        /// <summary>
        /// Returns an exception describing the first failed check, or null when the ordering
        /// passes, rather than throwing. Forward: walking OrderedNodes in order, each node's minus
        /// neighbours along x, y and z must already have been visited, be non-solver nodes or be
        /// ghost nodes. Backward: walking in reverse, the plus neighbours must pass the same test.
        /// Every such neighbour must be non-null. Example: with order A, B and solver node B as A's
        /// minus-x neighbour, A fails the forward check.
        /// </summary>
        private Exception CheckNodeOrdering()
        {
            int count = AllNodes.Count(n => n.isSolverNode);

            if (count != OrderedNodes.Length)
                return new Exception("The number of ordered nodes (" + OrderedNodes.Length + ") does not equal the number of solver nodes (" + count + ").");

            AllNodes.ForEach(n => { n.Flag = !n.isSolverNode; n.Flag2 = false; });


            CFDNode node;
            CFDStencil st;
            int errorCount = 0;
            for (int index = 0; index < OrderedNodes.Length; index++)
            {
                node = OrderedNodes[index];
                st = node.Stencil;
                for (int j = 0; j < 3; j++)
                    if (!st.GetMinusNode(j).Flag && !(st.GetMinusNode(j) is GhostNode))
                    {
                        errorCount++;
                        node.Flag2 = true;
                    }

                node.Flag = true;
            }
            if (errorCount > 0)
                return new Exception("The node ordering does not allow forward elimination.");

            AllNodes.ForEach(n => n.Flag = !n.isSolverNode);
            AllNodes.ForEach(n => n.Flag2 = false);

            errorCount = 0;
            bool foundError = false;
            for (int index = OrderedNodes.Length - 1; index >= 0; index--)
            {
                node = OrderedNodes[index];
                st = node.Stencil;
                for (int j = 0; j < 3; j++)
                    if (!st.GetPlusNode(j).Flag && !(st.GetPlusNode(j) is GhostNode))
                    {
                        errorCount++;
                        // In the backward pass only the first offending node gets Flag2.
                        if (!foundError)
                            node.Flag2 = true;

                        foundError = true;
                    }

                node.Flag = true;
            }
            if (errorCount > 0)
                return new Exception("The node ordering does not allow back subsitution.");

            AllNodes.ForEach(n => n.Flag = false);

            return null;
        }

        private void ShowOrderedList()
        {
            ShowOrderedList(System.Drawing.Color.Blue, System.Drawing.Color.Red, 0, OrderedNodes.Length);
        }
        private void ShowOrderedList(int count)
        {
            ShowOrderedList(System.Drawing.Color.Blue, System.Drawing.Color.Red, 0, count);
        }
        /// <summary>
        /// Draws the ordering as a path through the positions of count nodes starting at index
        /// start.
        /// </summary>
        private void ShowOrderedList(System.Drawing.Color lineColor, System.Drawing.Color markerColor, int start, int count)
        {
            Entity marker = new Point((Point3D)OrderedNodes[0].Position);

            Entity linearPath = new LinearPath(OrderedNodes.ToList().GetRange(start, count).Select(n => (Point3D)n.Position).ToList())
            {
                Color = lineColor,
                ColorMethod = colorMethodType.byEntity,
                LineWeight = 3,
                LineWeightMethod = colorMethodType.byEntity,
            };
            AppViewModel.Viewport.AddRemoveEntities(linearPath, true);
        }
        /// <summary>
        /// Example: U 3, V 4 and W 0 give 5.
        /// </summary>
        internal float CalcVelocityMagnitude(CFDNode node)
        {
            return (float)Math.Sqrt(Utilities.Squared(node.U.Value) + Utilities.Squared(node.V.Value) + Utilities.Squared(node.W.Value));
        }

        /// <summary>
        /// Builds graded level-1 layer heights from the bottom: the first layer is
        /// BoundaryLayerInitialSize and each next one grows by a common ratio, with no layer above
        /// VoxelMaxSize. The fit is repeated while the top graded layer is still larger than
        /// VoxelMaxSize, each time setting aside one more full-size layer at the top and refitting
        /// the series to the remaining height. The fitted ratio is written back to
        /// BoundaryLayerExpansionRatio, and the return value is the number of layers.
        /// </summary>
        internal int SetBoundaryLayerZValues()
        {
            //if speciifc grades have been set, use these
            if (zLevels != null && zLevels.Count > 0)
                return zLevels.Count - 1;

            double height = Settings.MaxPoint.Z - Settings.MinPoint.Z;
            double initialHeight;
            double r = Settings.BoundaryLayerExpansionRatio;
            double rInitial = 1;
            double totalHeight = Settings.BoundaryLayerInitialSize;

            double maxVoxelSize = settings.VoxelMaxSize;

            int nInitial = 0;

            int lostTotalVoxels = 0;

            // Starting at MaxValue forces at least one fit.
            double top = double.MaxValue;

            //start with top, but iterate if top is smaller than max voxel size
            while (top > maxVoxelSize)
            {
                //recalc total height
                initialHeight = height - lostTotalVoxels * maxVoxelSize;

                //compute top voxel size and rinitial
                nInitial = Utilities.GeometricSeriesFindUpperN(totalHeight, r, initialHeight);
                rInitial = Utilities.GeometricSeriesFindCommonRatio(totalHeight, nInitial, initialHeight, r, 0.000001, 100);

                top = totalHeight * Utilities.IntegerPower(rInitial, nInitial - 1);

                // Example: height 100 and VoxelMaxSize 10: the first fit spans all 100; if its top
                // layer exceeds 10 the next fit spans 90, then 80, and so on.
                lostTotalVoxels++;
            }

            // nTotal counts layer boundaries, so zLevels ends with nTotal entries and nTotal - 1
            // layers.
            int nTotal = nInitial + lostTotalVoxels;

            zLevels = new List<float>(nTotal)
            {
                (float) Settings.MinPoint.Z
            };

            // Each step adds the graded size capped at VoxelMaxSize.
            for (int i = 1; i < nTotal; i++)
                zLevels.Add(zLevels[i - 1] + (float)Math.Min(maxVoxelSize, totalHeight * Utilities.IntegerPower(rInitial, i - 1)));

            // The last boundary is forced to MaxPoint.Z so rounding in the sums ends up in the top
            // layer.
            zLevels[nTotal - 1] = (float)Settings.MaxPoint.Z;

            Settings.BoundaryLayerExpansionRatio = rInitial;

            return nTotal - 1;
        }

        /// <summary>
        /// Grades level-1 positions along x (direction 0) or y (direction 1) around inflows other
        /// than HVAC. It starts from initialN equal edges across the domain; for each inflow,
        /// ordered by centre position, it works out how many halvings bring that width near the
        /// height of the z layer at the inflow centre, and PropagateSplit refines the edges over
        /// the inflow's extent. The positions are the domain start followed by each edge's end.
        /// zLevels must already be set, and existing positions are reused.
        /// </summary>
        internal int SetGradedXYPositions(int initialN, int direction)
        {
            if (direction == 0 && xPositions != null || direction == 1 && yPositions != null)
                return direction == 0 ? xPositions.Count - 1 : yPositions.Count - 1;

            List<Inflow> gradingInflows = Settings.Inflows.Where(inf => !(inf is HVAC)).ToList();
            gradingInflows = gradingInflows.OrderBy(inf => FromGlobalToOctree(inf.FlowSurface.Center)[direction]).ToList();

            Vector3F dist = Vector3F.Subtract(Settings.MaxPoint, Settings.MinPoint);
            Point3F gmin = (Point3F)Settings.MinPoint;

            float lastPosition = dist[direction] / initialN;

            Dictionary<Inflow, (float min, float max)> inflowMinMaxPositions = new Dictionary<Inflow, (float min, float max)>();
            foreach (Inflow inf in gradingInflows)
            {
                var (min, max) = inf.FlowSurface.CreateSurface().GetOctreeBoundingBox(this.settings.AngleFromX);
                inflowMinMaxPositions.Add(inf, ((float)min[direction], (float)max[direction]));
            }

            List<float> centrePositions = gradingInflows.Select(inf => (float)FromGlobalToOctree(inf.FlowSurface.Center)[direction]).ToList();

            List<MockEdge> edges = new List<MockEdge>();
            for (int i = 0; i < initialN; i++)
                edges.Add(new MockEdge(gmin[direction] + i * lastPosition, gmin[direction] + (i + 1) * lastPosition));

            for (int i = 0; i < gradingInflows.Count; i++)
            {
                // zIndex is the first layer boundary above the inflow centre, held at 1 or more so
                // zIndex - 1 stays a valid index.
                int zIndex = Math.Max(zLevels.IndexOf(zLevels.FirstOrDefault(d => d > gradingInflows[i].FlowSurface.Center.Z)), 1);
                float zVoxelHeight = zLevels[zIndex] - zLevels[zIndex - 1];
                // Example: edge width 10 and z layer height 1.2 give floor(log2 8.33) = 3
                // halvings, a width of 1.25.
                int numSplits = (int)Math.Floor(Math.Log(lastPosition / zVoxelHeight) / Math.Log(2));      // max extra level is based on zn

                // If that width times 32 is still below the inflow's characteristic length, one
                // halving fewer is used; with 1.25, a length of 50 drops it to 2 halvings.
                if (lastPosition * Math.Pow(0.5, numSplits) * 32 < gradingInflows[i].CharacteristicLength)
                    numSplits--;

                PropagateSplit(ref edges, numSplits, inflowMinMaxPositions[gradingInflows[i]]);
            }


            if (direction == 0)
            {
                xPositions = new List<float>() { (float)gmin[direction] };
                xPositions.AddRange(edges.Select(e => e.EndPosition));
            }

            if (direction == 1)
            {
                yPositions = new List<float>() { (float)gmin[direction] };
                yPositions.AddRange(edges.Select(e => e.EndPosition));
            }

            return edges.Count;
        }

        /// <summary>
        /// Runs numSplits rounds. Each round starts at the edge just before the first edge starting
        /// at or after the inflow's min, and splits each edge starting before the inflow's max
        /// whose level is below numSplits + 1, inserting the result of Split right after it. It
        /// then walks forward and backward from there, splitting any edge that is more than one
        /// level coarser than its neighbour. Example: levels 3 then 1 side by side give 3 - 1 = 2,
        /// so the level-1 edge is split.
        /// </summary>
        internal void PropagateSplit(ref List<MockEdge> edges, int numSplits, (float min, float max) inflowMinMaxPositions)
        {
            int n = numSplits;

            for (int i = 0; i < n; i++)
            {
                int m = edges.IndexOf(edges.FirstOrDefault(e => e.StartPosition >= inflowMinMaxPositions.min)) - 1;

                while (edges[m].StartPosition < inflowMinMaxPositions.max)
                {
                    if (edges[m].Level >= (numSplits + 1))
                    {
                        m++;
                        continue;
                    }

                    edges.Insert(m + 1, edges[m].Split());
                    // m moves past both the edge and its new half.
                    m += 2;
                }

                int nAfter = edges.Count;
                for (int j = m - 1; j < nAfter - 1; j++)
                    if (edges[j].Level - edges[j + 1].Level > 1)
                    {
                        edges.Insert(j + 2, edges[j + 1].Split());
                        nAfter++;
                    }

                for (int j = m; j > 0; j--)
                    if (edges[j].Level - edges[j - 1].Level > 1)
                        edges.Insert(j, edges[j - 1].Split());
            }
        }

        /// <summary>
        /// Same fit as SetBoundaryLayerZValues over any length, returning the fitted ratio and,
        /// through nTotal, the boundary count; it changes no state.
        /// </summary>
        internal double GetGeometricRatio(double initialSize, double totalLength, double rInitial,
            double maxVoxelSize, out int nTotal)
        {
            double top = double.MaxValue;
            int nInitial = 0;
            int lostTotalVoxels = 0;
            double rNew = 1;

            //start with top, but iterate if top is smaller than max voxel size
            while (top > maxVoxelSize)
            {
                //recalc total height
                double initialLength = totalLength - lostTotalVoxels * maxVoxelSize;

                //compute top voxel size and rinitial
                nInitial = Utilities.GeometricSeriesFindUpperN(initialSize, rInitial, initialLength);
                rNew = Utilities.GeometricSeriesFindCommonRatio(initialSize, nInitial, initialLength, rInitial, 0.000001, 100);

                top = initialSize * Utilities.IntegerPower(rNew, nInitial - 1);

                lostTotalVoxels++;
            }

            nTotal = nInitial + lostTotalVoxels;
            return rNew;
        }
        /// <summary>
        /// Moves the level-1 nodes in x and y only when xPositions has one value per node; values
        /// are assigned in the order GetNodes(1) returns, yPositions must be at least as long, and
        /// z is untouched.
        /// </summary>
        internal void OverwriteXYPositions(List<float> xPositions, List<float> yPositions)
        {
            var baseNodes = GetNodes(1);
            if (xPositions.Count == baseNodes.Count)
            {
                for (int i = 0; i < baseNodes.Count; i++)
                {
                    baseNodes[i].Position.X = xPositions[i];
                    baseNodes[i].Position.Y = yPositions[i];
                }
            }
        }
        /// <summary>
        /// Index of the layer containing zval, held in 0 to Count - 2. Example: zLevels {0, 1, 3,
        /// 6} gives 1 for 2, 0 for -1 and 2 for 10. GetjFloor and GetiFloor do the same on
        /// yPositions and xPositions.
        /// </summary>
        internal int GetkFloor(double zval)
        {
            int c = 0;

            for (; c < zLevels.Count - 2; c++)
                if (zLevels[c + 1] > zval)
                    break;

            return c;
        }
        internal int GetjFloor(double jval)
        {
            int c = 0;

            for (; c < yPositions.Count - 2; c++)
                if (yPositions[c + 1] > jval)
                    break;

            return c;
        }
        internal int GetiFloor(double ival)
        {
            int c = 0;

            for (; c < xPositions.Count - 2; c++)
                if (xPositions[c + 1] > ival)
                    break;

            return c;
        }

        /// <summary>
        /// First boundary index at or above zval, held at most Count - 2. Example: zLevels {0, 1,
        /// 3, 6} gives 2 for 2 and also 2 for 6. GetjCeiling and GetiCeiling do the same on
        /// yPositions and xPositions.
        /// </summary>
        internal int GetkCeiling(double zval)
        {
            int c = 0;

            for (; c < zLevels.Count - 2; c++)
                if (zLevels[c] >= zval)
                    break;

            return c;
        }
        internal int GetjCeiling(double jval)
        {
            int c = 0;

            for (; c < yPositions.Count - 2; c++)
                if (yPositions[c] >= jval)
                    break;

            return c;
        }
        internal int GetiCeiling(double ival)
        {
            int c = 0;

            for (; c < xPositions.Count - 2; c++)
                if (xPositions[c] >= ival)
                    break;

            return c;
        }
        /// <summary>
        /// Maps face index 0 to 5 to minus I, plus I, minus J, plus J, minus K, plus K, the order
        /// AssignVoxelProperties uses for face types; any other value gives All.
        /// </summary>
        internal static OctreeBoundary GetOctreeBoundary(int n)
        {
            switch (n)
            {
                case 0:
                    return OctreeBoundary.MinusI;
                case 1:
                    return OctreeBoundary.PlusI;
                case 2:
                    return OctreeBoundary.MinusJ;
                case 3:
                    return OctreeBoundary.PlusJ;
                case 4:
                    return OctreeBoundary.MinusK;
                case 5:
                    return OctreeBoundary.PlusK;
                default:
                    return OctreeBoundary.All;
            }
        }

        /// <summary>
        /// Checks that a deserialized octree matches: same ordered node count, pairwise equal nodes
        /// and the same region sizes. It throws an exception naming the first mismatch and returns
        /// true otherwise; it also resets isInOrderedList on both trees.
        /// </summary>
        internal static bool OctreeComparer(CFDOctree octree, CFDOctree serialized)
        {
            var orderedOriginal = new List<CFDNode>();
            var orderedSerialized = new List<CFDNode>();

            octree.AllNodes.ForEach(n => n.isInOrderedList = false);
            serialized.AllNodes.ForEach(n => n.isInOrderedList = false);

            octree.Voxel.GetOrderedNodesRecursive(orderedOriginal);
            serialized.Voxel.GetOrderedNodesRecursive(orderedSerialized);

            if (orderedOriginal.Count != orderedSerialized.Count)
                throw new Exception("Ordered node count unequal.");

            for (int i = 0; i < orderedOriginal.Count; i++)
                if (!CFDNode.NodeComparer(orderedOriginal[i], orderedSerialized[i]))
                    throw new Exception("Nodes at index " + i + " are unequal.");


            if (octree.Regions.Count != serialized.Regions.Count)
                throw new Exception("Regions count unequal");

            for (int i = 0; i < octree.Regions.Count; i++)
                if (octree.Regions[i].RegionNodes.Count != serialized.Regions[i].RegionNodes.Count)
                    throw new Exception("Node count unequal");

            return true;
        }
        /// <summary>
        /// Rotates the eight root corners to global coordinates and takes the per-axis minimum, the
        /// low corner of the global axis-aligned box around the rotated domain; MaximumBounds takes
        /// the maximum the same way.
        /// </summary>
        internal Point3D MinimumBounds()
        {
            Point3D min = (Point3D)FromOctreeToGlobal(Voxel.Nodes[0].Position);

            foreach (CFDNode node in Voxel.Nodes)
            {
                min = Utilities.GetMinPoint(min, (Point3D)FromOctreeToGlobal(node.Position));
            }

            return min;
        }

        internal Point3D MaximumBounds()
        {
            Point3D max = (Point3D)FromOctreeToGlobal(Voxel.Nodes[0].Position);

            foreach (CFDNode node in Voxel.Nodes)
            {
                max = Utilities.GetMaxPoint(max, (Point3D)FromOctreeToGlobal(node.Position));
            }

            return max;
        }

        /// <summary>
        /// Returns false only when a divide was requested and no voxel qualified; when type lacks
        /// Divide it does nothing and still returns true.
        /// </summary>
        internal bool AdaptOctreeDivide(List<AdaptionCriterion> adaptionCriteria, AdaptionType type)
        {
            List<CFDVoxel> divideCandidates = new List<CFDVoxel>();
            if (type.HasFlag(AdaptionType.Divide))
            {
                divideCandidates = GetVoxelsToAdapt(true, adaptionCriteria);
                if (divideCandidates.Count == 0)
                {
                    return false;
                }
                BatchDivide(divideCandidates);
            }
            return true;
        }

        /// <summary>
        /// Strips the geometry-derived nodes, splits with the directions already set on the voxels
        /// until no new voxels appear, then drops orphaned nodes. An empty list still runs the
        /// balance passes, which AdaptOctreeMerge uses to restore the level rule after merging.
        /// Geometry nodes come back only through a later FinalizeOctreeCreation.
        /// </summary>
        internal override void BatchDivide(List<CFDVoxel> voxels)
        {
            PreBatchAdaption();
            while (DivideVoxels(voxels, true, false));
            PostBatchAdaption();
        }

        /// <summary>
        /// Runs each voxel's aspect ratio divide test.
        /// </summary>
        internal void ApplyAspectRatioDivide(List<CFDVoxel> voxels)
        {
            for (int i = 0; i < voxels.Count; i++)
                voxels[i].AspectRatioDivideCondition();
        }

        private List<CFDVoxel> GetDivideCandidates()
        {
            return GetUndividedVoxels(Settings.MaxLevel - 1);
        }

        internal List<CFDVoxel> GetVoxelsToMerge(List<AdaptionCriterion> adaptionCriteria)
        {
            return GetVoxelsToAdapt(false, adaptionCriteria);
        }

        /// <summary>
        /// Merges qualifying voxels; when no divide step is requested, a divide pass with no
        /// candidates follows so the balance passes can split whatever the merge left more than one
        /// level coarser than a neighbour. Returns false only when a merge was requested and
        /// nothing qualified.
        /// </summary>
        internal bool AdaptOctreeMerge(List<AdaptionCriterion> adaptionCriteria, AdaptionType type)
        {
            List<CFDVoxel> mergeCandidates = new List<CFDVoxel>();
            if (type.HasFlag(AdaptionType.Merge))
            {
                mergeCandidates = GetVoxelsToMerge(adaptionCriteria);
                if (mergeCandidates.Count == 0)
                {
                    return false;
                }
                BatchMerge(mergeCandidates);

                if (!type.HasFlag(AdaptionType.Divide))
                    BatchDivide(new List<CFDVoxel>());      // do until neighbours in the same state are found
            }
            return true;
        }

        /// <summary>
        /// Candidates are voxels on levels 1 to MaxLevel - 1 that HasChildrenButNoGrandchildren
        /// accepts and whose children hold no triangles and are not frozen. The children are
        /// evaluated as if for dividing, and a parent qualifies only when none of its children
        /// wants to divide in any direction. The children's directions are reset afterwards so this
        /// test leaves no marks.
        /// </summary>
        private List<CFDVoxel> GetMergeCandidates(List<AdaptionCriterion> adaptionCriteria)
        {
            List<CFDVoxel> possibleVoxels = new List<CFDVoxel>();
            for (int level = 1; level < Settings.MaxLevel; level++)
            {
                possibleVoxels.AddRange(Levels[level].Voxels.Where(v => v.HasChildrenButNoGrandchildren() && !v.Children.Any(
                    child => child != null && (child.ContainedObjects.Count > 0 || child.IsFrozen()))));
            }

            List<CFDVoxel> mergeCandidates = new List<CFDVoxel>();

            if (possibleVoxels.Count > 0)
            {
                List<CFDVoxel> children = new List<CFDVoxel>();
                foreach (CFDVoxel voxel in possibleVoxels)
                    children.AddRange(voxel.Children.Where(v => v != null).ToList());
                CalcAdaption(children, true, adaptionCriteria);
                mergeCandidates = possibleVoxels.Where(v => v.Children.All(c => (c == null || (!c.DirectionsToAdapt[0] && !c.DirectionsToAdapt[1] && !c.DirectionsToAdapt[2])))).ToList();
                children.ForEach(v => v.ResetDirectionsToAdapt());            // don't update adaption status
            }

            return mergeCandidates;
        }

        /// <summary>
        /// Drops the children of each voxel and clears its directions, then rebuilds the level
        /// lists once for the whole batch.
        /// </summary>
        internal override void BatchMerge(List<CFDVoxel> voxels)
        {
            foreach (CFDVoxel mergeCandidate in voxels)
            {
                mergeCandidate.RemoveChildren();
                for (int i = 0; i < 3; i++)
                    mergeCandidate.DirectionsToAdapt[i] = false;
            }

            CreateVoxelLists();
        }

        /// <summary>
        /// Grows the domain on the plus-I, minus-J, plus-J and plus-K faces where an initialized
        /// boundary node's value exceeds the threshold. The distance needed is estimated by
        /// extending the change between the node and its inward neighbour linearly to the threshold
        /// and converted to rows of level-1 voxels, with 5 rows when no positive estimate exists
        /// and always between 2 and 10. Each grown face is then refined by BatchDivide.
        /// </summary>
        internal bool AdaptOctreeExpand(Func<CFDNode, float> valueFunc, float value)
        {
            List<OctreeBoundary> pGradientCheckDirections = new List<OctreeBoundary>(4)
            {
                OctreeBoundary.PlusI,
                OctreeBoundary.MinusJ,
                OctreeBoundary.PlusJ,
                OctreeBoundary.PlusK
            };
            float maxDistance = 0;
            float newDistance;
            // The row size is the mean of the level-1 voxel widths in x and y. Example: 100 over
            // 10 and 60 over 6 give 10.
            float voxelSize = 0.5f * (Levels[0].StandardFullSize.X / Levels[0].ni + Levels[0].StandardFullSize.Y / Levels[0].nj);
            int numExtraRows;
            float valueAtPoint, valueBeyondPoint;
            bool anyExpanded = false, thisWillExpand = false;
            int d;
            CFDNode neighbour = null;
            PreExpansion = new BoundingBox(Settings.MinPoint, Settings.MaxPoint);
            foreach (OctreeBoundary boundary in pGradientCheckDirections)
            {
                List<CFDNode> boundaryNodes = GetNodesAtBoundary(boundary).Where(n => n.IsInitialized).ToList();
                d = DirectionFromBoundary(boundary);
                // The neighbour is taken on the opposite side of the face, inside the domain.
                bool plus = !PlusBoolFromBoundary(boundary);
                maxDistance = 0;
                thisWillExpand = false;
                foreach (CFDNode node in boundaryNodes)
                {
                    valueAtPoint = valueFunc(node);
                    if (valueAtPoint > value)
                    {
                        thisWillExpand = true;
                        neighbour = node.Stencil.GetNode(d, plus);
                        if (neighbour != null)
                        {
                            valueBeyondPoint = valueFunc(neighbour);
                            // Example: boundary value 1.2, inward value 1.5, threshold 1.0 and
                            // spacing 3 give 3 × (-0.2) / (-0.3) = 2, so a row size of 1 needs 2
                            // rows. An inward value below the boundary value gives a negative
                            // estimate, which is ignored.
                            newDistance = node.Stencil.GetLength(d, plus) * (value - valueAtPoint) / (valueAtPoint - valueBeyondPoint);

                            if (newDistance > maxDistance)
                                maxDistance = newDistance;

                        }
                    }
                }

                if (thisWillExpand)
                {
                    numExtraRows = maxDistance > 0 ? (int)Math.Ceiling(maxDistance / voxelSize) : 5;
                    if (numExtraRows < 2) numExtraRows = 2;
                    if (numExtraRows > 10) numExtraRows = 10;
                    BatchDivide(Expand(boundary, numExtraRows));
                    anyExpanded = true;
                }
            }

            if (!anyExpanded)
                PreExpansion = null;
            return anyExpanded;
        }

        /// <summary>
        /// Adds one row per pass and rebuilds the level lists after each, since the next row is
        /// placed by reading the level-1 grid.
        /// </summary>
        internal List<CFDVoxel> Expand(OctreeBoundary boundary, int numRows)
        {
            List<CFDVoxel> newVoxels = new List<CFDVoxel>();
            for (int i = 0; i < numRows; i++)
            {
                newVoxels.AddRange(Expand(boundary));
                CreateVoxelLists();
            }

            return newVoxels;
        }

        /// <summary>
        /// Grows the domain by one level-1 row on the given face, MinusK excepted: it builds a row
        /// octree one voxel thick with the same voxel counts along the face, creates it, joins its
        /// voxels to this tree and moves MinPoint and MaxPoint to the new root corners. The
        /// returned voxels are the row's level-1 voxels, which now belong to this tree.
        /// </summary>
        internal List<CFDVoxel> Expand(OctreeBoundary boundary)
        {
            if (boundary == OctreeBoundary.MinusK)
                return null;

            CFDOctree rowOctree = new CFDOctree()
            {
                Settings = Settings.CopySettingsForExpansion(),
                zLevels = this.zLevels
            };
            // The row holds the same zLevels list instance as this tree; graded positions along
            // the face are shared too, while those along the growth axis are left null in the row.
            rowOctree.Settings.XYGrading = Settings.XYGrading;
            rowOctree.xPositions = boundary == OctreeBoundary.MinusI || boundary == OctreeBoundary.PlusI ? null : this.xPositions;
            rowOctree.yPositions = boundary == OctreeBoundary.MinusJ || boundary == OctreeBoundary.PlusJ ? null : this.yPositions;
            Point3D min = rowOctree.Settings.MinPoint;
            Point3D max = rowOctree.Settings.MaxPoint;

            // A plus-K row is a single layer and takes no grading.
            if (boundary == OctreeBoundary.PlusK && Settings.BoundaryLayerGrading)
                rowOctree.Settings.BoundaryLayerGrading = false;

            SetBounds(ref min, ref max, boundary);
            rowOctree.Settings.MinPoint = min;
            rowOctree.Settings.MaxPoint = max;
            rowOctree.Settings.AutoAdjustVoxelMaxSize = false;
            rowOctree.Settings.AutoAdjustVoxelMinSize = false;
            rowOctree.IsExpansion = true;
            // One voxel across the growth axis and this tree's counts along the other two.
            rowOctree.expansionLevel0n = new int[] { boundary == OctreeBoundary.MinusI || boundary == OctreeBoundary.PlusI ? 1 : Levels[0].ni,
                boundary == OctreeBoundary.MinusJ || boundary == OctreeBoundary.PlusJ ? 1 : Levels[0].nj,
                boundary == OctreeBoundary.MinusK || boundary == OctreeBoundary.PlusK ? 1 : Levels[0].nk};

            rowOctree.Voxel = new CFDVoxel() { Root = rowOctree };
            foreach (var geom in Geometry.Where(g => g.Enabled))
                rowOctree.Voxel.ContainedObjects.AddRange(geom.GetAllTriangles());

            rowOctree.Create(min, max);
            MergeOctrees(rowOctree, boundary);
            Voxel.ShiftNodes(DirectionFromBoundary(boundary), PlusBoolFromBoundary(boundary));

            // Corners 0 and 7 of the root are taken as the new minimum and maximum.
            Settings.MinPoint = new Point3D(Voxel.Nodes[0].X, Voxel.Nodes[0].Y, Voxel.Nodes[0].Z);
            Settings.MaxPoint = new Point3D(Voxel.Nodes[7].X, Voxel.Nodes[7].Y, Voxel.Nodes[7].Z);

            // The new top becomes one more layer boundary; because the list instance is shared,
            // the row sees it too.
            if (Settings.BoundaryLayerGrading && boundary == OctreeBoundary.PlusK)
                zLevels.Add(Voxel.Nodes[7].Z);

            return rowOctree.Levels[1].Voxels;
        }

        internal void SetBounds(ref Point3D min, ref Point3D max, OctreeBoundary boundary)
        {
            int d = DirectionFromBoundary(boundary);
            bool plus = PlusBoolFromBoundary(boundary);
            double length = Levels[0].StandardStep[d];

            if (d == 0)     // expanding in x
            {
                if (plus)
                {
                    min.X = max.X;
                    max.X += length;
                }
                else
                {
                    max.X = min.X;
                    min.X -= length;
                }
            }
            else if (d == 1)     // expanding in y
            {
                if (plus)
                {
                    min.Y = max.Y;
                    max.Y += length;
                }
                else
                {
                    max.Y = min.Y;
                    min.Y -= length;
                }
            }
            else        // expanding in z
            {
                if (Settings.BoundaryLayerGrading)
                {
                    min.Z = max.Z;
                    max.Z += zLevels[zLevels.Count - 1] - zLevels[zLevels.Count - 2];
                }
                else
                {
                    min.Z = max.Z;
                    max.Z += length;
                }
            }
        }


        /// <summary>
        /// Joins a row octree onto the face: the interface voxels lose that face's boundary type,
        /// each is merged with the row voxel at the same index, passing the minus-side voxel first,
        /// and the level-1 grid is then rebuilt with the row included. Pairing by index relies on
        /// both lists being in the same k, j, i order.
        /// </summary>
        internal void MergeOctrees(CFDOctree rowOctree, OctreeBoundary boundary)
        {
            bool plus = PlusBoolFromBoundary(boundary);
            int direction = DirectionFromBoundary(boundary);
            List<CFDVoxel> voxels = GetInterfaceVoxels(boundary);

            voxels.ForEach(v => v.UnsetNodeType(boundary));

            voxels.ForEach(v => v.SetAllNodeFlags(false));
            rowOctree.Levels[1].Voxels.ForEach(v => v.SetAllNodeFlags(false));

            for (int i = 0; i < voxels.Count; i++)
                if (plus)
                    CFDVoxel.MergeNodesAndStencils(voxels[i], rowOctree.Levels[1].Voxels[i], direction, plus);
                else
                    CFDVoxel.MergeNodesAndStencils(rowOctree.Levels[1].Voxels[i], voxels[i], direction, plus);

            ReassignLevelOneVoxels(rowOctree, direction, plus);

            Levels.ForEach(l => l.Voxels.ForEach(v => v.SetAllNodeFlags(false)));
        }

        internal List<CFDVoxel> GetInterfaceVoxels(OctreeBoundary boundary)
        {
            List<CFDVoxel> initVoxels = new List<CFDVoxel>();

            int previous;
            int nk = Levels[0].nk;
            int nj = Levels[0].nj;
            int ni = Levels[0].ni;
            int ninj = Levels[0].ninj;
            bool expandPlus = PlusBoolFromBoundary(boundary);
            bool expandK = boundary == OctreeBoundary.PlusK;
            bool expandJ = boundary == OctreeBoundary.PlusJ || boundary == OctreeBoundary.MinusJ;
            bool expandI = boundary == OctreeBoundary.MinusI || boundary == OctreeBoundary.PlusI;

            for (int k = 0; k < nk; k++)
            {
                if (expandK && ((!expandPlus && k != 0) || (expandPlus && k != nk - 1)))
                    continue;

                for (int j = 0; j < nj; j++)
                {
                    if (expandJ && ((!expandPlus && j != 0) || (expandPlus && j != nj - 1)))
                        continue;

                    for (int i = 0; i < ni; i++)
                    {
                        if (expandI && ((!expandPlus && i != 0) || (expandPlus && i != ni - 1)))
                            continue;

                        previous = i + (j * ni) + (k * ninj);
                        initVoxels.Add(Levels[1].Voxels[previous]);
                    }
                }
            }

            return initVoxels;
        }

        internal bool PlusBoolFromBoundary(OctreeBoundary boundary)
        {
            return boundary == OctreeBoundary.PlusI || boundary == OctreeBoundary.PlusJ || boundary == OctreeBoundary.PlusK;
        }

        /// <summary>
        /// MinusK and any other value give -1.
        /// </summary>
        internal int DirectionFromBoundary(OctreeBoundary boundary)
        {
            switch (boundary)
            {
                case OctreeBoundary.MinusI:
                    return 0;
                case OctreeBoundary.PlusI:
                    return 0;
                case OctreeBoundary.MinusJ:
                    return 1;
                case OctreeBoundary.PlusJ:
                    return 1;
                case OctreeBoundary.PlusK:
                    return 2;
                default:
                    return -1;
            }
        }

        internal void ReassignLevelOneVoxels(CFDOctree rowOctree, int direction, bool expandIsPlus)
        {
            if (direction == 0)
                Levels[0].ni++;
            else if (direction == 1)
                Levels[0].nj++;
            else
                Levels[0].nk++;

            int nk = Levels[0].nk;
            int nj = Levels[0].nj;
            int ni = Levels[0].ni;
            int previous = Levels[0].ni * Levels[0].nj * Levels[0].nk;
            var expandLevel = rowOctree.Levels[1].Voxels;
            var initLevel = Levels[1].Voxels;
            var newLevel = new List<CFDVoxel>(previous);
            int currInit = 0;
            int currExpand = 0;
            CFDVoxel voxel;

            for (int k = 0; k < nk; k++)
                for (int j = 0; j < nj; j++)
                    for (int i = 0; i < ni; i++)
                    {
                        if ((direction == 0 && (expandIsPlus && i == ni - 1 || !expandIsPlus && i == 0)) ||
                            (direction == 1 && (expandIsPlus && j == nj - 1 || !expandIsPlus && j == 0)) ||
                            (direction == 2 && (expandIsPlus && k == nk - 1 || !expandIsPlus && k == 0)))
                        {
                            newLevel.Add(expandLevel[currExpand]);
                            currExpand++;
                        }
                        else
                        {
                            newLevel.Add(initLevel[currInit]);
                            currInit++;
                        }
                    }

            Voxel.Children = new CFDVoxel[previous];
            for (int i = 0; i < previous; i++)
            {
                voxel = newLevel[i];
                voxel.Parent = Voxel;
                Voxel.Children[i] = voxel;
                voxel.N = i;
            }

            if (Settings.XYGrading && direction != 2)
            {
                Point3D point = expandIsPlus ? rowOctree.Settings.MaxPoint : rowOctree.Settings.MinPoint;
                var collection = direction == 0 ? xPositions : yPositions;
                int add = expandIsPlus ? collection.Count : 0;
                collection.Insert(add, (float)point[direction]);
            }

            CreateVoxelLists();
        }

        /// <summary>
        /// Only candidates left with some direction to adapt after CalcAdaption are returned.
        /// </summary>
        internal List<CFDVoxel> GetVoxelsToAdapt(bool forDivide, List<AdaptionCriterion> adaptionCriteria)
        {
            List<CFDVoxel> allVoxelsToAppraise = forDivide ? GetDivideCandidates() : GetMergeCandidates(adaptionCriteria);
            CalcAdaption(allVoxelsToAppraise, forDivide, adaptionCriteria);
            return allVoxelsToAppraise.Where(v => v.DirectionsToAdapt.Any(ad => ad == true)).ToList();
        }

        /// <summary>
        /// Refines this octree to follow another octree's voxels. In each pass the divide function
        /// flags directions on the current voxels, flagged voxels are split until no new voxels
        /// appear, and the next pass looks only at the children of voxels just split. Passes stop
        /// when nothing is flagged, level counts do not change or no children remain. Every leaf is
        /// then frozen before nodes are cleaned and the geometry interface is rebuilt.
        /// </summary>
        internal void AdaptOnVentilationSimulation(CFDOctree ventilationOctree)
        {
            PreBatchAdaption();

            List<CFDVoxel> currVoxels = Levels[1].Voxels;
            List<CFDVoxel> toSplit;
            List<int> preCount;

            Action<List<CFDVoxel>> divideFunction = CFD.OctreeDivideFunctions.MatchVentilationOctreeDivide(ventilationOctree);

            currVoxels = Levels[1].Voxels;
            do
            {
                toSplit = new List<CFDVoxel>();
                divideFunction(currVoxels);
                toSplit = currVoxels.Where(v => v.AnyDirectionsToAdaptTrue()).ToList();

                if (toSplit.Count == 0)
                    break;

                preCount = Levels.Select(l => l.Voxels.Count).ToList();

                while (DivideVoxels(toSplit, true, false)) ;

                if (preCount.SequenceEqual(Levels.Select(l => l.Voxels.Count).ToList()))
                    break;

                currVoxels = new List<CFDVoxel>();
                toSplit.Where(v => v.Children != null).ToList().ForEach(v => currVoxels.AddRange(v.Children.Where(c => c != null)));
            } while (currVoxels.Count != 0);


            ForAllUndividedVoxels(v => v.Freeze(), true);
            PostBatchAdaption();
            FinalizeOctreeCreation();
        }

        /// <summary>
        /// Adds empty levels up to MaxLevel, pushes the inflow triangles into the voxels, then
        /// repeatedly lets each inflow's divide function flag leaf voxels and splits them until
        /// nothing is flagged or a round leaves every level count the same. In transient mode only
        /// leaves holding triangles are considered and every leaf is frozen at the end; otherwise
        /// only voxels containing an inflow are frozen.
        /// </summary>
        internal void AdaptForInflowSimulation(bool isTransient)
        {
            List<CFDVoxel> undividedVoxels;
            // Example: MaxLevel 6 with Levels holding levels 0 to 4 adds levels 5 and 6.
            int newLevels = Settings.MaxLevel - Levels.Count + 1;
            int lastLevel = Levels.Count - 1;
            Vector3F maxSize = Levels[lastLevel].StandardFullSize;

            for (int i = 0; i < newLevels; i++)
            {
                maxSize *= 0.5f;
                Levels.Add(new Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>(lastLevel + i + 1, new Vector3F(), this));
            }

            List<InsightTriangle> triangles = new List<InsightTriangle>();
            foreach (Inflow inf in Settings.Inflows)
                triangles.AddRange(inf.InflowEntity.Triangles.Select(t => t as InsightTriangle).ToList());

            this.Voxel.RecursivePopulateContainedObjects(triangles);

            var divideFunctions = Settings.Inflows.Select(inf => inf.CustomDivideFunction(this)).ToList();

            PreBatchAdaption();
            var preCount = default(List<int>);
            do
            {
                undividedVoxels = GetUndividedVoxels();
                if (isTransient)
                    undividedVoxels = undividedVoxels.Where(v => v.HasContainedObjects()).ToList();
                // Directions are reset each round so only this round's flags drive the split.
                undividedVoxels.ForEach(v => v.ResetDirectionsToAdapt());

                divideFunctions.ForEach(f => f(undividedVoxels));

                var anyValidVoxels = undividedVoxels.Where(v => v.AnyDirectionsToAdaptTrue()).ToList();
                if (anyValidVoxels.Count == 0)
                    break;

                preCount = Levels.Select(l => l.Voxels.Count).ToList();


                while (DivideVoxels(anyValidVoxels, true, false));

            } while (!preCount.SequenceEqual(Levels.Select(l => l.Voxels.Count).ToList()));

            ForAllUndividedVoxels(v =>
            {
                if (v.ContainsInflow)
                    v.Freeze();
            }, true);

            if (isTransient)
                ForAllUndividedVoxels(v => v.Freeze(), true);

            PostBatchAdaption();
            FinalizeOctreeCreation();
        }

        /// <summary>
        /// Sets DirectionsToAdapt from the adaption criteria. Gradient criteria run per axis in
        /// three parallel tasks, each writing only its own axis's flag. For an eligible voxel the
        /// scalar's largest change along the axis, divided by the criterion's range and scaled by
        /// LengthNormalizationFactor raised to log2(VoxelMaxSize / edge length), is compared to
        /// CriticalValue, or to 0.4 of it near walls when ZeroGradientAtWall is set. On divides an
        /// exceeded criterion means split; on merges a voxel with no exceeded criterion is marked.
        /// Value criteria and divide restrictions are applied after.
        /// </summary>
        internal void CalcAdaption(List<CFDVoxel> voxels, bool forDivide, List<AdaptionCriterion> adaptionCriteria)
        {
            var gradientCriteria = adaptionCriteria.Where(c => c is GradientAdaptionCriterion).Select(c => c as GradientAdaptionCriterion).ToList();
            var valueCriteria = adaptionCriteria.Where(c => c is ValueAdaptionCriterion).Select(c => c as ValueAdaptionCriterion).ToList();

            gradientCriteria.ForEach(c => c.SetCriteria(this, forDivide));

            Parallel.For(0, 3, d =>
            {
                bool changed;
                double power = 1;
                float value;
                double logFactor;
                double smudge = 0.4;    // decrease crit divq by this factor near walls on merges to reduce wall refinement - less important to reduce on divides
                double adjustedCriticalValue;
                bool isNearWall;

                foreach (CFDVoxel v in voxels)
                {
                    isNearWall = v.HasContainedObjects() || v.Nodes.Any(n => n.IsInternalBoundary);
                    changed = false;
                    logFactor = Math.Log(settings.VoxelMaxSize / v.GetEdgeLength(d)) / Math.Log(2);
                    // Divide needs the restriction to allow the axis, an acceptable edge length
                    // and CheckForSplit false; merge needs CheckForSplit true.
                    if ((!forDivide || (Settings.RestrictDivideFunction == null || Settings.RestrictDivideFunction.Check(v, d)) && v.EdgeLengthOK(d))
                        && ((forDivide && !v.CheckForSplit(d))
                        || (!forDivide && v.CheckForSplit(d))))

                    {
                        foreach (GradientAdaptionCriterion pCrit in gradientCriteria)
                        {
                            // On divides the criterion stops at its MaxLevel, and one level
                            // earlier near walls.
                            if (forDivide && (v.EdgeLevel[d] >= pCrit.MaxLevel || (isNearWall && v.EdgeLevel[d] == (pCrit.MaxLevel - 1))))
                                continue;

                            adjustedCriticalValue = isNearWall && pCrit.ZeroGradientAtWall ? smudge : 1;
                            value = v.GetMaxRange(pCrit.GetValue, d, forDivide && pCrit.ZeroGradientAtWall);

                            if (value < 0) continue;

                            // Example: VoxelMaxSize 8 and edge length 2 give logFactor 2; with
                            // LengthNormalizationFactor 0.5, a change of 4 and Range 2 the score
                            // is 4 / 2 × 0.25 = 0.5, below a CriticalValue of 1 but above the
                            // near-wall limit 0.4. Only the first exceeded criterion matters.
                            if (!changed && pCrit.Range > 0)
                            {
                                power = Math.Pow(pCrit.LengthNormalizationFactor, logFactor);
                                changed = (value / pCrit.Range * power) > adjustedCriticalValue * pCrit.CriticalValue;
                            }
                        }

                        v.DirectionsToAdapt[d] = forDivide ? changed : !changed;
                    }
                }
            });

            // Any node of a voxel above a value criterion's critical value sets all three
            // directions: true on divides below the criterion's MaxLevel, and false on merges for
            // already marked voxels up to MaxLevel, which blocks their merge.
            if (valueCriteria.Count > 0)
                foreach (var criterion in valueCriteria)
                    Parallel.ForEach(forDivide ? voxels.Where(v => v.Level.NumLevel < criterion.MaxLevel).ToList() : voxels.Where(v => v.Level.NumLevel <= criterion.MaxLevel && v.AnyDirectionsToAdaptTrue()).ToList(), v =>
                    {
                        for (int i = 0; i < 8; i++)
                            if (criterion.AboveCriticalValue(v.Nodes[i]))
                            {
                                v.DirectionsToAdapt[0] = forDivide;
                                v.DirectionsToAdapt[1] = forDivide;
                                v.DirectionsToAdapt[2] = forDivide;
                                return;
                            }
                    });

            // Restrictions run for merges as well, so a restricted direction is cleared in both
            // cases.
            ApplyOctreeDivideRestrictions(voxels);
        }

        /// <summary>
        /// Clears ghost nodes, ordering, solver list, regions and geometry-derived nodes so
        /// adaption works on the bare voxel grid; FinalizeOctreeCreation rebuilds them afterwards.
        /// </summary>
        internal override void PreBatchAdaption()
        {
            //remove temporary objects
            RemoveAllGhostNodes();
            OrderedNodes = null;
            SolverNodes = new List<CFDNode>();
            Regions = new List<IsolatedFluidRegion>();
            RemoveAllConnectionToGeometry();
        }

        /// <summary>
        /// Clears the internal boundary bit on voxel nodes first so SetBasicPlusMinusStencils
        /// rebuilds their links; then only nodes referenced by some non-internal-boundary stencil
        /// survive, which drops nodes made at geometry cuts. Node stacks, external, boundary and
        /// wall marks and wall normals are reset, and voxel edges are recreated with ifNullOnly
        /// true.
        /// </summary>
        internal void RemoveAllConnectionToGeometry()
        {
            RemoveInternalBoundaryTypeFromVoxelNodes();
            SetBasicPlusMinusStencils();
            SetAllNodeFlags(false);
            SetNodeFlagsonStencilNodes(true);
            AllNodes.ForEach(n => { if (!n.Flag) n.Remove(); });                     // this removes all nodes in the octree with null pluses and minuses
            AllNodes.ForEach(n => n.ResetNodeStack());
            AllNodes.RemoveAll(n => n.ToRemove);
            AllNodes.ForEach(n =>
            {
                if (n.IsInternalBoundary)
                    n.Type &= ~NodeType.InternalBoundary;

                n.IsExternal = false;
                n.IsBoundaryNode = false;
                n.IsWallAdjacent = false;
                n.WallNormal = null;
            });

            RecreateVoxelEdges(true);
        }

        /// <summary>
        /// Clears the internal boundary bit on the nodes of every voxel on every level, keeping any
        /// other type bits.
        /// </summary>
        internal void RemoveInternalBoundaryTypeFromVoxelNodes()
        {
            for (int level = 0; level < Levels.Count; level++)
            {
                List<CFDVoxel> voxels = Levels[level].Voxels;
                if (voxels.Count > 0)
                    for (int i = 0; i < voxels.Count; i++)
                    {
                        var v = voxels[i];
                        for (int j = 0; j < 8; j++)
                        {
                            var node = v.Nodes[j];
                            if (node.IsInternalBoundary)
                                node.Type = node.Type & ~NodeType.InternalBoundary;                    // refresh boundary assignment
                        }
                    }
            }
        }

        /// <summary>
        /// Flags the nodes referenced by each non-internal-boundary node's stencil.
        /// </summary>
        internal void SetNodeFlagsonStencilNodes(bool value)
        {
            foreach (CFDNode node in AllNodes)
            {
                if (!node.IsInternalBoundary)
                    node.Stencil.SetAllNodeFlags(value);
            }
        }

        /// <summary>
        /// Finest level first up to level 1, the root skipped.
        /// </summary>
        internal void RecreateVoxelEdges(bool ifNullOnly = false)
        {
            for (int level = Levels.Count - 1; level > 0; level--)
                foreach (CFDVoxel voxel in Levels[level].Voxels)
                    voxel.CreateEdges(ifNullOnly);
        }

        /// <summary>
        /// Throws at the first node edge left unflagged after every voxel on every level has
        /// flagged its edges.
        /// </summary>
        internal void CheckAllEdgesAreUsed()
        {
            CFDEdge edge;

            AllNodes.ForEach(n => n.SetEdgeFlags(false));

            for (int level = 0; level < Levels.Count; level++)
                foreach (CFDVoxel voxel in Levels[level].Voxels)
                    voxel.SetAllEdgeFlags(true);

            foreach (CFDNode node in AllNodes)
                for (int direction = 0; direction < 6; direction++)
                {
                    edge = node.GetEdge(direction);
                    if (edge != null)
                        if (!(edge.Flag))
                            throw new Exception("An unused edge was found");
                }
        }

        /// <summary>
        /// Drops nodes not on any voxel both before and after the node list is rebuilt, then purges
        /// removed nodes and recreates voxel edges with ifNullOnly false.
        /// </summary>
        internal override void PostBatchAdaption()
        {
            SetAllNodeFlags(false);
            SetNodeFlagsOnVoxelNodes(true);
            AllNodes.ForEach(n => { if (!n.Flag) n.Remove(); });                     // this removes all nodes in the octree with null pluses and minuses

            CreateAllNodesList();

            SetAllNodeFlags(false);
            SetNodeFlagsOnVoxelNodes(true);
            AllNodes.ForEach(n => { if (!n.Flag) n.Remove(); });                     // this removes all nodes in the octree with null pluses and minuses
            AllNodes.RemoveAll(n => n.ToRemove);

            RecreateVoxelEdges();
        }

        /// <summary>
        /// Can only clear directions: each set direction is kept only if the restriction allows it.
        /// </summary>
        internal void ApplyOctreeDivideRestrictions(List<CFDVoxel> voxels)
        {
            if (Settings.RestrictDivideFunction != null)
                for (int i = 0; i < voxels.Count; i++)
                    for (int j = 0; j < 3; j++)
                        if (voxels[i].DirectionsToAdapt[j])
                            voxels[i].DirectionsToAdapt[j] = Settings.RestrictDivideFunction.Check(voxels[i], j);
        }

        /// <summary>
        /// Leaves GhostNodes null, so SetAllGhostNodeFlags, GhostNodePartitioner and
        /// InterpolateFromKnownValues throw until CompleteHangingNodes builds a new list.
        /// </summary>
        internal void RemoveAllGhostNodes()
        {
            if (GhostNodes != null)
            {
                foreach (GhostNode node in GhostNodes)
                    node.Remove();
                GhostNodes = null;
            }
        }
        /// <summary>
        /// With hasStarted false the current figures also become the initial ones, so differences
        /// are measured from this state; each level then raises PropertyChanged for its Voxels.
        /// </summary>
        internal void UpdateStats(bool hasStarted, bool calcHangingness = true)
        {
            if (!hasStarted)
                InitialStats.RefreshOctreeStats(this, calcHangingness);
            CurrentStats.RefreshOctreeStats(this, calcHangingness);
            DifferenceStats.DifferenceBetween(CurrentStats, InitialStats);

            Levels.ForEach(lev => { if (lev != null) NotifyPropertyChanged.Raise(PropertyChanged, lev, nameof(lev.Voxels)); });
        }

        internal void InterpolateFromKnownValues(List<CFDNode> newNodes, CFDSimulation simulation)
        {
            InterpolateFromKnownValues(newNodes, null, simulation.AllScalars);
        }
        internal void InterpolateFromKnownValues(List<CFDNode> newNodes, List<Scalar> scalars)
        {
            InterpolateFromKnownValues(newNodes, null, scalars);
        }

        /// <summary>
        /// Fills scalar values on new nodes from known neighbours. Flags mark known nodes: all
        /// start true, and new, excluded and ghost nodes start false. Passes repeat while any node
        /// is filled: first by stencil interpolation; when a pass fills nothing, by
        /// InterpolateScalarFromAllKnown with doAllKnown 1 and then 0, stopping at the first that
        /// fills something. Nodes still unfilled fall back to interpolation inside their containing
        /// voxel, and all flags are cleared.
        /// </summary>
        internal void InterpolateFromKnownValues(List<CFDNode> newNodes, List<CFDNode> excludedNodes, List<Scalar> scalars)
        {
            if (newNodes == null || newNodes.Count == 0)
                return;

            SetAllNodeFlags(true);               // interpolating within the domain using nodes within the domain, ie. exlcude ghost and external nodes
            newNodes.ForEach(n => n.Flag = false);
            if (excludedNodes != null)
                excludedNodes.ForEach(n => n.Flag = false);

            GhostNodes.ForEach(gn => gn.Flag = false);
            bool loopAgain = true;
            bool flag;
            int nodesLeft = newNodes.Count(n => n.Flag == false);
            while (nodesLeft > 0 & loopAgain)
            {
                loopAgain = false;
                // Where is evaluated lazily as the loop goes, so a node filled earlier in the same
                // pass already counts as known for later ones.
                foreach (CFDNode node in newNodes.Where(n => n.Flag == false))
                    if (node.Stencil.CanInterpolate())
                    {
                        node.Stencil.InterpolateScalars(scalars);
                        node.Flag = true;
                        loopAgain = true;
                        nodesLeft--;
                    }
                if (!loopAgain && nodesLeft > 0)      // if you couldn't interpolate with non-ghost nodes, interpolate using ghost nodes and other unknown nodes. A second run through the second variable will attempt to utilise only known nodes
                    for (int doAllKnown = 1; doAllKnown >= 0; doAllKnown--)
                    {
                        foreach (CFDNode node in newNodes.Where(n => !n.Flag))
                        {
                            flag = node.Stencil.InterpolateScalarFromAllKnown(scalars, doAllKnown);
                            loopAgain |= flag;
                            node.Flag = flag;
                            if (flag)
                                nodesLeft--;
                        }
                        if (loopAgain)
                            break;
                    }
            }

            if (nodesLeft > 0)
                InterpolateScalarValues(newNodes.Where(n => !n.Flag).ToList(), scalars);

            SetAllNodeFlags(false);
        }

        /// <summary>
        /// Keeps the last containing voxel and only searches again when the next node lies outside
        /// it. For scalars with history, old and old-old values get the same interpolated value.
        /// </summary>
        internal void InterpolateScalarValues(List<CFDNode> newNodes, List<Scalar> scalars)
        {
            CFDVoxel parentVoxel = null;
            Point3F nodePosition;
            List<float> values;

            var getValues = scalars.Select(s => CFDSimulation.GetScalarValue[s]).ToList();
            var setValues = scalars.Select(s => CFDSimulation.SetScalarValue[s]).ToList();
            var setOlds = scalars.Select(s => CFDSimulation.HasOldValue(s) ? CFDSimulation.SetScalarOldValue[s] : null).ToList();
            var setOldOlds = scalars.Select(s => CFDSimulation.HasOldValue(s) ? CFDSimulation.SetScalarOldOldValue[s] : null).ToList();

            foreach (CFDNode node in newNodes)
            {
                nodePosition = node.Position;
                if (parentVoxel == null || !(parentVoxel.ContainsPoint(nodePosition)))
                    parentVoxel = GetContainingVoxel(nodePosition);

                values = parentVoxel.InterpolateWithinVoxel(node.Position, getValues, false);
                for (int i = 0; i < scalars.Count; i++)
                {
                    setValues[i](node, values[i]);
                    if(setOlds[i] != null)
                    {
                        setOlds[i](node, values[i]);
                        setOldOlds[i](node, values[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the level-1 voxel containing an octree point by index arithmetic instead of a tree
        /// search. Uniform axes use the point's fraction of the domain; a point on the max face
        /// gives ni and is pulled back to ni - 1. Example: ni 10 over 0 to 100 gives i 3 for x 37
        /// and 9 for x 100. With graded z, or XYGrading in x and y, the index is the highest layer
        /// whose lower position is at or below the coordinate. The final index is i + j * ni + k *
        /// ninj.
        /// </summary>
        internal override CFDVoxel GetLevel1ContainingVoxel(double x, double y, double z)
        {
            int i = (int)(Levels[0].ni * (x - Voxel.MinPoint.X) / (Voxel.MaxPoint.X - Voxel.MinPoint.X));
            int j = (int)(Levels[0].nj * (y - Voxel.MinPoint.Y) / (Voxel.MaxPoint.Y - Voxel.MinPoint.Y));
            if (i > Levels[0].ni - 1) i = Levels[0].ni - 1;
            if (j > Levels[0].nj - 1) j = Levels[0].nj - 1;

            int k;
            if (zLevels == null)
                k = (int)(Levels[0].nk * (z - Voxel.MinPoint.Z) / (Voxel.MaxPoint.Z - Voxel.MinPoint.Z));
            else
            {
                k = Levels[0].nk - 1;
                for (; k >= 0; k--)
                    if (zLevels[k] <= z)
                        break;
            }

            if (k > Levels[0].nk - 1) k = Levels[0].nk - 1;

            if (this.Settings.XYGrading)
            {
                i = Levels[0].ni - 1;
                for (; i >= 0; i--)
                    if (xPositions[i] <= x)
                        break;
                j = Levels[0].nj - 1;
                for (; j >= 0; j--)
                    if (yPositions[j] <= y)
                        break;
            }

            int index = i + j * Levels[0].ni + k * Levels[0].ninj;
            return Voxel.Children[index];
        }

        /// <summary>
        /// The overloads below convert to octree coordinates where needed and all end in
        /// InterpolateValues.
        /// </summary>
        internal float InterpolateValueFromGlobalLocation(Point3F globalLocation, Scalar s, bool onlyFlaggedNodes = false)
        {
            return InterpolateValueFromOctreeLocation(FromGlobalToOctree(globalLocation), CFDSimulation.GetScalarValue[s], onlyFlaggedNodes);
        }
        internal float InterpolateValueFromOctreeLocation(Point3F octreeLocation, Scalar s, bool onlyFlaggedNodes = false)
        {
            return InterpolateValueFromOctreeLocation(octreeLocation, CFDSimulation.GetScalarValue[s], onlyFlaggedNodes);
        }
        internal float InterpolateValueFromOctreeLocation(Point3F octreeLocation, Func<CFDNode, float> getValue, bool onlyFlaggedNodes = false)
        {
            return InterpolateValueFromOctreeLocation(octreeLocation.X, octreeLocation.Y, octreeLocation.Z, getValue, onlyFlaggedNodes);
        }

        /// <summary>
        /// Returns 0 when the point is outside the domain, so a 0 result cannot be told apart from
        /// a real zero value.
        /// </summary>
        internal float InterpolateValueFromOctreeLocation(float ox, float oy, float oz, Func<CFDNode, float> getValue, bool onlyFlaggedNodes = false)
        {
            var v = InterpolateValuesFromOctreeLocation(ox, oy, oz, new List<Func<CFDNode, float>>() { getValue }, onlyFlaggedNodes);
            if (v == null || v.Count == 0)
                return 0f;
            else return v[0];
        }
        internal float InterpolateValueFromGlobalLocation(Point3F globalLocation, PostVariable pV, bool onlyFlaggedNodes = false)
        {
            return InterpolateValueFromOctreeLocation(FromGlobalToOctree(globalLocation), pV.GetValueFunc(), onlyFlaggedNodes);
        }
        internal List<float> InterpolateValuesFromOctreeLocation(Point3F octreeLocation, List<Func<CFDNode, float>> getValues, bool onlyFlaggedNodes = false)
        {
            return InterpolateValuesFromOctreeLocation(octreeLocation.X, octreeLocation.Y, octreeLocation.Z, getValues, onlyFlaggedNodes);
        }
        internal List<float> InterpolateValuesFromGlobalLocation(Point3F globalLocation, List<Func<CFDNode, float>> getValues, bool onlyFlaggedNodes = false)
        {
            return InterpolateValuesFromOctreeLocation(FromGlobalToOctree(globalLocation), getValues, onlyFlaggedNodes);
        }
        internal List<float> InterpolateValuesFromOctreeLocation(float ox, float oy, float oz, List<Func<CFDNode, float>> getValues, bool onlyFlaggedNodes = false)
        {
            return InterpolateValues(ox, oy, oz, getValues, onlyFlaggedNodes);
        }
        internal List<float> InterpolateValuesFromOctreeLocation(Point3D p, List<Func<CFDNode, float>> getValues, bool onlyFlaggedNodes = false)
        {
            return InterpolateValuesFromOctreeLocation(p.X, p.Y, p.Z, getValues, onlyFlaggedNodes);
        }
        internal List<float> InterpolateValuesFromOctreeLocation(double ox, double oy, double oz, List<Func<CFDNode, float>> getValues, bool onlyFlaggedNodes = false)
        {
            return InterpolateValues((float)ox, (float)oy, (float)oz, getValues, onlyFlaggedNodes);
        }
        /// <summary>
        /// Returns null outside the root or when the containing voxel is the root itself; otherwise
        /// interpolates inside the containing voxel.
        /// </summary>
        private List<float> InterpolateValues(float ox, float oy, float oz, List<Func<CFDNode, float>> getValues, bool onlyFlaggedNodes = false)
        {
            if (!Voxel.ContainsPoint(ox, oy, oz))
                return null;

            CFDVoxel parentVoxel = GetContainingVoxel(ox, oy, oz);
            if (parentVoxel == null || parentVoxel.Level.NumLevel <= 0)
                return null;

            return parentVoxel.InterpolateWithinVoxel(ox, oy, oz, getValues, false, onlyFlaggedNodes);
        }
        #endregion
    }
}
