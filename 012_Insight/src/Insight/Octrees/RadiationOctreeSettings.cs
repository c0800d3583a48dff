/*
 * Sets the depth limits for a radiation octree: the number of halvings of the domain's equivalent
 * cube edge needed to reach the smallest CFD cell, and the smallest inflow radiation voxel size.
 * MaxLevel takes the larger of the two.
 */
using devDept.Geometry;
using Insight;
using Insight.CFD;



using System;
using System.Linq;

namespace Insight.Octrees
{
    public class RadiationOctreeSettings : OctreeSettings
    {
        public int MaxGeomLevel { get; set; }

        public int MaxRadLevel { get; set; }

        internal RadiationOctreeSettings():base() {
            MaxRadLevel = 8;
            MaxGeomLevel = 4;
            MaxLevel = Math.Max(MaxRadLevel, MaxGeomLevel);
        }

        internal RadiationOctreeSettings(CFDSimulationWrapper wrapper) : base()
        {
            double domainEquivSize = Math.Pow(wrapper.DomainSize.X * wrapper.DomainSize.Y * wrapper.DomainSize.Z, 0.3333);
            // For example, an equivalent edge of 64 and a smallest cell of 2 give round(log2 32) =
            // 5.
            MaxGeomLevel = (int)Math.Round(-Math.Log(wrapper.CellSizeSmallestInitial.Value / domainEquivSize, 2));
            MaxRadLevel = wrapper.Inflows != null && wrapper.Inflows.Any()
                ? (int)Math.Round(-Math.Log(wrapper.Inflows.Min(i => i.GetRadiationVoxelSize()) / domainEquivSize, 2)) : 8;
            MaxLevel = Math.Max(MaxRadLevel, MaxGeomLevel);
        }
    
    }
}
