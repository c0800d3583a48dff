/*
 * Builds a radiation octree over the simulation domain whose root holds the undivided CFD voxels,
 * so each radiation voxel can look up flow data beneath it. The constructor sets the settings, the
 * root voxel and the domain bounds, then computes absorption coefficients on the CFD octree and
 * calls Create. Finalization tags walls and external nodes, averages values from the leaves
 * upward, splits edges and interpolates node temperatures from the CFD octree. Rays are traversed
 * by writing into the ray's own voxel and length arrays, and solver selection picks the voxels and
 * nodes the DTM solver works on.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CFD;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Insight.Octrees
{
    public class RadiationOctree : NodeOctree<RadiationNode, RadiationEdge, RadiationFace, RadiationVoxel , CFDVoxel, RadiationOctree>
    {
        /// <summary>
        /// The setter stores the typed settings and also assigns base.Settings, so the base octree
        /// and this class share one settings object.
        /// </summary>
        internal new RadiationOctreeSettings Settings
        {
            get => settings;
            set
            {
                settings = value;
                base.Settings = value;
            }
        }
        RadiationOctreeSettings settings;
        public CFDSimulationWrapper Wrapper { get; set; }
        public CFDOctree DataOctree { get; set; }
        public RadiationOctree() : base() =>Settings = new RadiationOctreeSettings();

        public RadiationOctree(CFDSimulation simulation) : this(simulation.AssociatedWrapper, simulation.Octree) { }
     
        public RadiationOctree(CFDSimulationWrapper wrapper, CFDOctree dataOctree) : this(new RadiationOctreeSettings(wrapper), wrapper, dataOctree) { }
        
        public RadiationOctree(RadiationOctreeSettings settings, CFDSimulationWrapper wrapper, CFDOctree dataOctree) : base() {
            Wrapper = wrapper;
            DataOctree = dataOctree;
            Settings = settings;
            Voxel = new RadiationVoxel { Root = this };
            Settings.MinPoint = new Point3D(wrapper.Domain.MinPoint.X, wrapper.Domain.MinPoint.Y, wrapper.Domain.MinPoint.Z);
            Settings.MaxPoint = new Point3D(wrapper.Domain.MaxPoint.X, wrapper.Domain.MaxPoint.Y, wrapper.Domain.MaxPoint.Z);
            Voxel.ContainedObjects = dataOctree.GetUndividedVoxels();
            wrapper.Simulation.SpectralModel.CalcAbsorptionCoefficient(dataOctree);
            Create(Settings.MinPoint, Settings.MaxPoint, true);

        }

        internal override (int, int, int) SetLevel0Children(Level<RadiationVoxel, RadiationFace, CFDVoxel, RadiationOctree> level)
        {
            return base.SetLevel0Children(level);
        }
        internal List<RadiationVoxel> GetTraversedVoxels(RadiationRay ray, int levelLimit)
        {

            // The ray's arrays are filled in place and reused; NumVoxels marks how many entries
            // are valid.
            var voxels = ray.IntersectingVoxels;
            var lengths = ray.OverlapLengths;
            double t = 0;
            // t is a fraction of the ray length (0 to 1), measured from ray.End along the reversed
            // direction.
            RadiationVoxel activeVoxel = ray.EndVoxel ?? FindStartingVoxel(ray.End, ray.DirectionReversed, out t, false, maxLevel: levelLimit);
            int pos = 0;
            if (activeVoxel == null) return null;
            voxels[0] = activeVoxel;
            pos++;

            double exitT = activeVoxel.GetExitT(ray.End, ray.DirectionReversed, false);
            lengths[0] = (exitT - t) * ray.Length;

            // Edge of a cube with the same volume as a level-0 voxel.
            double standardEquivSize = Math.Pow(Levels[0].StandardFullSize.X * Levels[0].StandardFullSize.Y * Levels[0].StandardFullSize.Z, 0.3333);

            // Half-angle of a cone whose solid angle equals the ray's, using the small-angle
            // approximation.
            double halfAngle = Math.Sqrt(ray.SolidAngle / Math.PI);
            int overlapLevel;
            while (t < 1 && pos < voxels.Length)
            {
                // Width of the ray's cone at the current exit distance.
                double sizeProportion = exitT * ray.Length * halfAngle;
                // The level is chosen so that voxels there are about as wide as the cone; for
                // example, a cone 1 wide and a standard size of 8 give -log2(1/8)+1 = 4. Widths
                // under 1e-3 give 1000, which is then clamped to levelLimit.
                overlapLevel = (sizeProportion > (1e-3) ) ? (int)(-Math.Log((sizeProportion) / standardEquivSize, 2) + 1) : 1000;

                if (overlapLevel > levelLimit) overlapLevel = levelLimit;
                IncrementTraversalByOne(ref activeVoxel, ref t, ref exitT, ray.End, ray.DirectionReversed, false, overlapLevel);
                if (activeVoxel == null || t > 1) break;
                
                    // Keeps the last segment from running past the end of the ray.
                    if (exitT > 1) exitT = 1;
                    voxels[pos] = activeVoxel;
                    lengths[pos] = (exitT - t) * ray.Length;
                
                pos++;
            }

            ray.NumVoxels = pos;
            return null;
        }

        internal override void FinalizeOctreeCreation()
        {
            ForAllUndividedVoxels(v => v.CheckContainsWall(), false);
            SetExternalNodes();
            base.FinalizeOctreeCreation();
            // Leaf averages come first; the loop then walks from the deepest level up, so each
            // parent averages children that already hold values.
            ForAllUndividedVoxels(v => v.SetAverageValues(), true);
            for (int i = Levels.Count-1;i>=0;i--)
            {
                Levels[i].Voxels.Where(v => v.HasChildren).ForEach(v => v.SetAverageValues());
            }
            ForAllUndividedVoxels(v => v.SetContainedTriangles(), true);
            CalcEdgeSplits();
            // Only external nodes receive a temperature interpolated from the CFD octree.
            ForAllExternal(n => n.T = DataOctree.InterpolateValueFromOctreeLocation(n.Position, Scalar.T,false), true);
        }
        internal void CalcEdgeSplits()
        {
            // Edge flags are cleared before and after, so the per-voxel split pass can mark shared
            // edges and later passes start clean.
            SetAllEdgeFlags(false);
            ForAllUndividedVoxels(v => v.CalcEdgeSplits(), true);
            SetAllEdgeFlags(false);
        }

        internal void ForAllExternal(Action<RadiationNode> action, bool parallel = false) => ForAllNodes(n => { if (n.IsExternal) action(n); }, parallel);
        internal void SetExternalNodes()
        {
            RadiationNode node;
            SetAllNodeFlags(false, false);

            CFDVoxel associatedVoxel;

            foreach (RadiationVoxel voxel in GetUndividedVoxels())
            {
                for (int i = 0; i < 8; i++)
                {
                    node = voxel.Nodes[i];
                    // Node flags make a node shared by several voxels be evaluated only once.
                    if (!node.Flag)
                    {
                        // Picks the CFD voxel for the node: the only contained voxel if there is
                        // one, else the one containing the node, else the one with the node
                        // closest to it.
                        if (voxel.ContainedObjects.Count == 1) associatedVoxel = voxel.ContainedObjects[0];
                        else if ((associatedVoxel = voxel.ContainedObjects.FirstOrDefault(v => v.ContainsPoint(node.Position))) == null)
                            associatedVoxel = voxel.ContainedObjects.MinBy(v => v.Nodes.Min(vn => vn.Position.DistanceTo(node.Position))).First();

                        if (associatedVoxel.HasChildren)
                            associatedVoxel = associatedVoxel.SearchDown(node.Position, 1000);
                        // Only an explicit true from the leaf CFD voxel counts as external.
                        node.IsExternal = associatedVoxel.IsPointExternal(node.Position) == true;
                       
                    }
                    node.Flag = true;
                }
            }
            SetAllNodeFlags(false, false);
        }
        /// <summary>
        /// Minus one turns the level count into an index; MaxRadLevel 8 with 6 levels gives 5.
        /// </summary>
        internal int GetMaxSolverLevel() => Math.Min(Settings.MaxRadLevel, Levels.Count)-1;
        internal List<RadiationVoxel> GetDTMSolverVoxels()
        {
            ForAllVoxels(v => v.IsSolver = false, false);
            int maxLevel = GetMaxSolverLevel();

            // Takes every voxel on levels 1 to maxLevel-1, and on the deepest level only voxels
            // with significant radiation variation.
            List<RadiationVoxel> allSolvers = Levels.GetRange(1, maxLevel - 1).SelectMany(l => l.Voxels).ToList();
            List<RadiationVoxel> lastLevelSolvers = Levels[maxLevel].Voxels.Where(v => v.HasSignificantRadiationVariation()).ToList();

            allSolvers.AddRange(lastLevelSolvers);
            allSolvers.ForEach(v => v.IsSolver = true);
            // Where a wall voxel one level above the deepest has any solver child, its remaining
            // children are added as well, so the whole family is solved.
            List<RadiationVoxel> deepSolvers = allSolvers.Where(v => v.Level.NumLevel == maxLevel - 1 && v.ContainsWall && v.HasChildren && v.Children.Any(cv => cv.IsSolver)).SelectMany(v => v.Children.Where(cv => !cv.IsSolver)).ToList();
            allSolvers.AddRange(deepSolvers);
            allSolvers.ForEach(v => v.IsSolver = true);
            return allSolvers;
        }


        internal List<RadiationNode> GetSolverNodes(List<RadiationVoxel> solverVoxels) => GetNodes(solverVoxels).Where(n => n.IsExternal).ToList();

        internal RadiationNode GetNearestNodeFromGlobal(double x, double y, double z) => GetNearestNode(x, y, z, Wrapper.DomainAngleFromX);

        /// <summary>
        /// Center of the leaf with the largest T4; when several tie, the first is used.
        /// </summary>
        internal (double x, double y, double z) GetFocalPoint() => GetUndividedVoxels().MaxBy(v=>v.T4).First().GetCenterPoint();

        internal override List<Entity> GetEntities(Color color)
        {
            var entities = base.GetEntities(color);
            // Entities are built in the octree frame and then moved into global coordinates.
            Wrapper.TransformEntitiesToGlobalSystem(entities);
            return entities;
        }
    }
}
