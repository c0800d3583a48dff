/*
 * Builds an adaptive octree over a zone's i-j-k grid and draws it for inspection. The constructor
 * records the zone, detector and coverage reference, makes the root voxel span the zone's whole
 * index range typed Intersected, and then calls Create on slightly padded bounds. Each ZoneVoxel
 * works out its own index range and type from these values and decides whether to split. ShowState
 * and GenerateEntities turn leaf voxels into box meshes and add them to the viewport's preview
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using Insight.Octrees;
using Insight.ViewModels;


namespace Detect3D.Octrees
{
    internal class ZoneOctree : NodeOctree<ZoneNode, ZoneEdge, ZoneFace, ZoneVoxel, int, ZoneOctree>
    {
        internal Zone Zone { get; set; }
        internal Detector Detector { get; set; }
        internal CoverageReference RiskGradeReference { get; set; }
     
        /// <summary>
        /// Leaves Zone, Detector and RiskGradeReference null, and ZoneVoxel reads all three, so
        /// they must be assigned before voxels are computed.
        /// </summary>
        public ZoneOctree() {}

        internal ZoneOctree(Zone z, Detector detector, int maxLevel, CoverageReference reference)
        {
            Zone = z;
            Detector = detector;
            // Settings and the root voxel are filled in before Create, which runs last in this
            // constructor.
            Settings.MaxLevel = maxLevel;
            Voxel = new ZoneVoxel()
            {
                Root = this,
                ZoneVoxelData = new ZoneVoxelData(0, z.ni, 0, z.nj, 0, z.nk) { Type = VoxelType.Intersected }
            };
            RiskGradeReference = reference;
            // Slightly expand the zone to avoid rounding errors
            Vector3D epsilon = Math.Log10(2) * 0.01 * new Vector3D(1, 1, 1);
            // Each axis extends by about 0.00301 below the minimum point and by the larger 0.01414
            // above the maximum point.
            Vector3D largeEpsilon = Math.Sqrt(2) * 0.01 * new Vector3D(1, 1, 1);
            Create(z.MinPoint - epsilon, z.MaxPoint + largeEpsilon, true);
        }

        internal void ShowState()
        {
            List<Entity> entityList = new List<Entity>();
            entityList = GenerateEntities();
            AppViewModel.Viewport.AddRemoveEntities(entityList,AppViewModel.Viewport.PreviewLayer, true, true);

        }

        internal List<Entity> GenerateEntities()
        {
            List<Entity> entityList = new List<Entity>();
            PopulateEntityList(Voxel, entityList);
            return entityList;
        }

        internal void PopulateEntityList(ZoneVoxel voxel, List<Entity> EntityList)
        {
            Color color;

            // Walks the undivided voxels of the whole tree; only Intersected leaves are turned
            // into boxes, so every drawn box gets the magenta branch.
            foreach (ZoneVoxel v in this.GetUndividedVoxels())
            {
                if (v.ZoneVoxelData.Type == VoxelType.Inside)
                {
                    color = Color.Blue;
                }
                else if (v.ZoneVoxelData.Type == VoxelType.Outside)
                {
                    color = Color.Green;
                }
                else
                {
                    color = Color.Magenta;
                }
                if (v.ZoneVoxelData.Type == VoxelType.Intersected)
                {
                    GetEntities(v, EntityList, color);
                }

            }
        }
        internal static void GetEntities(ZoneVoxel voxel, List<Entity> EntityList, Color color)
        {
            // Get box entities from octree
            List<Entity> entityList = new List<Entity>();
            // Builds a box the size of the voxel's level and then translates it by the voxel's
            // MinPoint.
            Mesh mesh = Mesh.CreateBox(voxel.Level.StandardFullSize.X, voxel.Level.StandardFullSize.Y, voxel.Level.StandardFullSize.Z, meshNatureType.Smooth, meshEdgeStyleType.Sharp);
            mesh.LineWeight = 2;
            entityList.Add(mesh);
            foreach (Entity ent in entityList)
            {
                ent.Translate(voxel.MinPoint.X, voxel.MinPoint.Y, voxel.MinPoint.Z);
                ent.ColorMethod = colorMethodType.byLayer;
                ent.Color = color;
            }
            EntityList.AddRange(entityList);
        }
    }
}
