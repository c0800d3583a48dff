/*
 * Defines the octree voxel used over a zone's grid. Each voxel records the inclusive i, j and k
 * ranges of grid points inside its bounds, plus a type from the detector's field-of-view test. The
 * octree keeps splitting a voxel only while that index box is larger than 64 cells and its type is
 * Intersected.
 */
using System;
using devDept.Geometry;

using Insight.Octrees;
using Insight.Maths;



namespace Detect3D.Octrees
{
    internal class ZoneVoxelData
    {
        internal VoxelType Type { get; set; }

        /// <summary>
        /// Six entries, in the order i start, i end, j start, j end, k start, k end.
        /// </summary>
        internal int[] Indices { get; set; }

        internal ZoneVoxelData()
        {
            Indices = new int[6];
        }

        internal ZoneVoxelData(int istart, int iend, int jstart, int jend, int kstart, int kend)
        {
            Indices = new[]
                {
                    istart,
                    iend,
                    jstart,
                    jend,
                    kstart,
                    kend
                };
        }
    }

    ///<seealso cref="Insight.Octrees.NodeVoxel"/>
    internal class ZoneVoxel : NodeVoxel<ZoneNode, ZoneEdge, ZoneFace, ZoneVoxel, int, ZoneOctree>
    {
        internal ZoneVoxelData ZoneVoxelData { get; set; }

        /// <summary>
        /// Converts the voxel bounds to grid indices relative to the zone's minimum point, clamps
        /// them to the grid, and then asks the octree's detector to classify the voxel against the
        /// octree's reference.
        /// </summary>
        internal override void CalculateVoxelProperties()
        {
            double tol = 1e-10;
            // Start rounds up, so only points at or after MinPoint count. With zone minimum 0, Dx
            // 0.5 and voxel x from 1.2 to 2.6, start is ceil(2.4) = 3 and end is floor(5.2) = 5,
            // which gives points 3 to 5. The 1e-10 tolerance keeps a point lying exactly on a face
            // inside, and a zero spacing pins that axis to index 0.
            int i_start = Root.Zone.Dx == 0 ? 0 : (int)Math.Max(Math.Ceiling((MinPoint.X - tol - Root.Zone.MinPoint.X) / Root.Zone.Dx), 0);
            int j_start = Root.Zone.Dy == 0 ? 0 : (int)Math.Max(Math.Ceiling((MinPoint.Y - tol - Root.Zone.MinPoint.Y) / Root.Zone.Dy), 0);
            int k_start = Root.Zone.Dz == 0 ? 0 : (int)Math.Max(Math.Ceiling((MinPoint.Z - tol - Root.Zone.MinPoint.Z) / Root.Zone.Dz), 0);

            // End rounds down and is capped at ni - 1, the last grid index.
            int i_end =Root.Zone.Dx==0? 0:
                (int)Math.Min(Math.Floor((MaxPoint.X +tol - Root.Zone.MinPoint.X) / Root.Zone.Dx), Root.Zone.ni - 1);
            int j_end = Root.Zone.Dy == 0 ? 0 : (int)Math.Min(Math.Floor((MaxPoint.Y + tol - Root.Zone.MinPoint.Y) / Root.Zone.Dy), Root.Zone.nj - 1);
            int k_end = Root.Zone.Dz == 0 ? 0 : (int)Math.Min(Math.Floor((MaxPoint.Z + tol - Root.Zone.MinPoint.Z) / Root.Zone.Dz), Root.Zone.nk - 1);

            ZoneVoxelData = new ZoneVoxelData(i_start, i_end, j_start, j_end, k_start, k_end)
            {
                Type = Root.Detector.VoxelFOVIntersection(this, Root.RiskGradeReference)
            };
        }

        internal override void PopulateContainedObjects() {}


        internal override bool DivideCondition()
        {
         
            // Spans are end minus start, so 5 × 5 × 5 points give 4 × 4 × 4 = 64 and stop
            // splitting; a flat axis contributes 0.
            if ((ZoneVoxelData.Indices[1] - ZoneVoxelData.Indices[0]) *
                (ZoneVoxelData.Indices[3] - ZoneVoxelData.Indices[2]) *
                (ZoneVoxelData.Indices[5] - ZoneVoxelData.Indices[4]) <= 64)
            {
                return false;
            }

            return ZoneVoxelData.Type == VoxelType.Intersected;
        }
    }
}
