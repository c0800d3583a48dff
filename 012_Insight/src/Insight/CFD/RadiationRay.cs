using Insight.Octrees;
using Insight.Rays;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;

using Math = System.Math;
using Color = System.Drawing.Color;

namespace Insight.CFD
{
    /// <summary>
    /// A discrete ray object used to propagate the radiation field through an octo-mesh
    /// </summary>
    class RadiationRay : Ray
    {
        /// <summary>
        /// The maximum number of voxels a single ray can intersect
        /// </summary>
        private static int NVoxels = 100;

        /// <summary>
        /// The start point of the ray
        /// </summary>
        internal (double,double,double) Start { get; set; }

        /// <summary>
        /// The end point of the ray
        /// </summary>
        internal (double, double, double) End { get; set; }

        /// <summary>
        /// The unit direction of the ray
        /// </summary>
        internal (double, double, double) Direction { get; set; }

        /// <summary>
        /// The negative of the unit direction of the ray
        /// </summary>
        internal (double, double, double) DirectionReversed { get; set; }

        /// <summary>
        /// The length of this ray
        /// </summary>
        internal double Length { get; set; }
        
        /// <summary>
        /// Intensity at each intersection between the start and end points of the ray
        /// </summary>
        internal double[] Intensity { get; set; }
        /// <summary>
        /// GrayIntensity and T4 follow the same layout as Intensity: one entry per voxel plus a
        /// trailing boundary entry.
        /// </summary>
        internal double[] GrayIntensity { get; set; }
        internal double[] T4 { get; set; }

        /// <summary>
        /// The ending intensity at the end point
        /// </summary>
        internal double IEnd { get; set; }

        /// <summary>
        /// An array of all the voxels that it intersects along its direction
        /// </summary>
        internal RadiationVoxel[] IntersectingVoxels { get; set; }

        /// <summary>
        /// The voxel containing the end point
        /// </summary>
        internal RadiationVoxel EndVoxel { get; set; }

        /// <summary>
        /// An array of the intersection lengths with voxels
        /// </summary>
        internal double[] OverlapLengths { get; set; }

        /// <summary>
        /// The number of voxels that this ray intersects
        /// </summary>
        internal int NumVoxels { get; set; }

        /// <summary>
        /// The solid angle of this ray
        /// </summary>
        internal double SolidAngle { get; set; }

        /// <summary>
        /// Initializes an empty ray initialized to null start and end points
        /// </summary>
        public RadiationRay()
        {
            // Index 0 is the voxel at the end point and NumVoxels − 1 is the farthest. The extra
            // entry at NumVoxels is the upstream boundary, which stays 0 so nothing enters from
            // beyond the last voxel. NumVoxels must not exceed NVoxels (100).
            this.Intensity = new double[NVoxels + 1];
            this.GrayIntensity = new double[NVoxels + 1];
            this.IntersectingVoxels = new RadiationVoxel[NVoxels];
            this.OverlapLengths = new double[NVoxels];
            this.T4 = new double[NVoxels + 1];
        }
        
        /// <summary>
        /// Creates a new instance of a ray with given start and end points
        /// </summary>
        public RadiationRay(Point3D startPoint, Point3D endPoint) : this((startPoint.X, startPoint.Y, startPoint.Z), (endPoint.X, endPoint.Y, endPoint.Z)) { }

        /// <summary>
        /// Creates a new instance of a ray with given start and end points
        /// </summary>
        public RadiationRay((double,double,double) startPoint, (double,double,double) endPoint) : this()
        {
            this.Start = (startPoint.Item1, startPoint.Item2, startPoint.Item3);
            this.End = (endPoint.Item1, endPoint.Item2, endPoint.Item3);
            // Direction is End − Start and is not normalized. Its magnitude equals Length, which
            // is why callers divide dot products by Length.
            this.Direction = (End.Item1 - Start.Item1, End.Item2 - Start.Item2, End.Item3 - Start.Item3);
            this.DirectionReversed = (-Direction.Item1, -Direction.Item2, -Direction.Item3);
            this.Length = Math.Sqrt(Direction.Item1 * Direction.Item1 + Direction.Item2 * Direction.Item2 + Direction.Item3 * Direction.Item3);
        }
        
        /// <summary>
        /// Calcualates intersecting voxels (if any) and distances travelled through voxels while intersecting
        /// </summary>
        internal void CalcIntersections(RadiationOctree octree, int maxLevel=1000)
        {
            octree.GetTraversedVoxels(this, maxLevel);
        }

        /// <summary>
        /// Calculates the intensity of the ray based on the intensities of the voxels that it intersects and
        /// the distance travelled in each voxel
        /// </summary>
        internal void CalculateIntensity(RadiationOctree octree, bool multiband=true, bool ignoreWallInHostVoxel=false)
        {
            this.ResetIntensity();
            
            RadiationVoxel voxel;
            double b, a;
            bool containsWall = false;
            float sigma = 5.670367e-08f;
            WSGGM model = octree.Wrapper.Simulation.SpectralModel as WSGGM;
            // Multiband needs a WSGGM spectral model; any other model falls back to the gray path.
            multiband = multiband && model != null;

            // Voxel temperatures are computed once so the gray pass, the gray-gas passes and the
            // wall recompute all reuse them.
            for (int j = 0; j < NumVoxels; j++) T4[j] = IntersectingVoxels[j].GetT4(this);
            
            if (!multiband)
            {
                for (int i = NumVoxels - 1; i >= 0; i--)
                {
                    voxel = IntersectingVoxels[i];
                    // The host voxel (index 0) is skipped for wall detection only when
                    // ignoreWallInHostVoxel is set.
                    containsWall = containsWall || (voxel.ContainsWall && (!ignoreWallInHostVoxel || i != 0));
                    // Attenuation uses gas Ka only, while emission uses Ka + KSoot. For example,
                    // Ka = 0.5 and an overlap of 0.2 give b = 1 − e^−0.1 ≈ 0.095, so 90.5% of the
                    // upstream intensity passes through.
                    b = (1 - Math.Exp(-voxel.Ka * OverlapLengths[i]));
                    a = (1 - Math.Exp(-(voxel.Ka + voxel.KSoot) * OverlapLengths[i]));
                    // Marching from the far end toward index 0 carries intensity toward the end
                    // point, with each voxel adding a·σT⁴/π.
                    Intensity[i] = (1 - b) * Intensity[i + 1] + a * sigma * T4[i] / Math.PI;
                }
            }
            else
            {
                double g;
                float Ka;
                for (int j = 0; j < model.NGrayGases; j++)
                {
                    // Each gray gas restarts from a zero boundary.
                    GrayIntensity[NumVoxels] = 0;
                    Intensity[NumVoxels] = 0;
                    // The weight of each gray gas is taken from the end voxel and applied along
                    // the whole ray.
                    g = model.GrayWeighting(IntersectingVoxels[0], j);
                    for (int i = NumVoxels - 1; i >= 0; i--)
                    {
                        voxel = IntersectingVoxels[i];
                        containsWall = containsWall || (voxel.ContainsWall && (!ignoreWallInHostVoxel || i != 0));
                        Ka = model.GrayAbsorptionCoefficient(voxel, j);
                        b = (1 - Math.Exp(-Ka * OverlapLengths[i]));
                        a = (1 - Math.Exp(-(Ka + voxel.KSoot) * OverlapLengths[i]));
                        GrayIntensity[i] = (1 - b) * GrayIntensity[i + 1] + a * sigma * T4[i] / Math.PI;
                        if (j == 0) Intensity[0] = 0;
                        // Weighted gray intensities accumulate into Intensity, which
                        // ResetIntensity zeroed, so the sum starts from 0.
                        Intensity[i] += g * GrayIntensity[i];
                    }
                }
            }

            IEnd = Intensity[0];

            //Solid angles are no longer weighted by the cos of the angle between the ray direction and the
            //direction of energy transport, so any ray that hits a hot wall would end up being too hot
            //and blow up the radiation calculation. Set any rays that hit walls to not contribute
            //positive radiation to the voxel in question.
            bool hot = IEnd * 4.0 * Math.PI > 1000.0;
            if (containsWall)
            {
                for (int i = 0; i < NumVoxels; i++)
                {
                    voxel = IntersectingVoxels[i];
                    if ((i == 0 && ignoreWallInHostVoxel)) continue;
                    // Scanning outward from the end point stops once the intensity falls below 5%
                    // of IEnd; walls farther out are not checked.
                    if (Intensity[i] < 0.05*IEnd) break;
                    if (voxel.ContainsWall && OverlapLengths[i] > 0 && voxel.Blocks(this, hot))
                    {
                        // Only the first blocking wall is handled. The wall voxel and everything
                        // beyond it contribute nothing, then the path from i − 1 back to the end
                        // point is integrated again.
                        Intensity[i + 1] = 0;
                        Intensity[i] = 0;

                        if (!multiband)
                        {
                            for (int j = i - 1; j >= 0; j--)
                            {
                                voxel = IntersectingVoxels[j];
                                b = (1 - Math.Exp(-voxel.Ka * OverlapLengths[j]));
                                a = (1 - Math.Exp(-(voxel.Ka + voxel.KSoot) * OverlapLengths[j]));
                                Intensity[j] = (1 - b) * Intensity[j + 1] + a * sigma * T4[j] / Math.PI;
                            }
                        }
                        else
                        {
                            // In this branch only Intensity[0] is rebuilt; entries 1..i−1 keep
                            // their first-pass values.
                            for (int j = 0; j < model.NGrayGases; j++)
                            {
                                GrayIntensity[i + 1] = 0f;
                                GrayIntensity[i] = 0f;
                                if (j == 0) Intensity[0] = 0;

                                float Ka;
                                for (int k = i-1; k >= 0; k--)
                                {
                                    voxel = IntersectingVoxels[k];
                                    Ka = model.GrayAbsorptionCoefficient(voxel, j);
                                    b = (1 - Math.Exp(-Ka * OverlapLengths[k]));
                                    a = (1 - Math.Exp(-(Ka + voxel.KSoot) * OverlapLengths[k]));
                                    GrayIntensity[k] = (1 - b) * GrayIntensity[k + 1] + a * sigma * T4[k] / Math.PI;
                                }
                                Intensity[0] += model.GrayWeighting(IntersectingVoxels[0],j) * GrayIntensity[0];
                            }
                        }
                        break;
                    }
                }
                IEnd = Intensity[0];
            }
        }

        /// <summary>
        /// Sets the intensity and T4 arrays to zero
        /// </summary>
        internal void ResetIntensity()
        {
            // GrayIntensity and T4 have the same length as Intensity, so one loop clears all
            // three.
            for (int i = 0; i < this.Intensity.Length; i++)
            {
                this.Intensity[i] = 0;
                GrayIntensity[i] = 0;
                T4[i] = 0;
            }
            IEnd = 0;
        }

        /// <summary>
        /// Displays this ray in the viewport
        /// </summary>
        internal void Show(CFDSimulationWrapper wrapper, Color color, double length = 2) => Show(wrapper.Simulation.Octree, color, length);

        /// <summary>
        /// Displays this ray in the viewport
        /// </summary>
        internal void Show(CFDOctree octree, Color color, double length = 2) => InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(GetEntity(octree, color, length), true, true);
        
        /// <summary>
        /// Returns the entity for this ray
        /// </summary>
        internal Entity GetEntity(CFDOctree octree, Color color, double length = 2)
        {
            // The drawn segment starts at the end point and runs length units back toward Start,
            // converted from octree to global coordinates.
            double dist = 0;
            Point3D start = octree.FromOctreeToGlobal(End.Item1 + dist * DirectionReversed.Item1 / Length, End.Item2 + dist * DirectionReversed.Item2 / Length, End.Item3 + dist * DirectionReversed.Item3 / Length);
            Point3D end = octree.FromOctreeToGlobal(End.Item1 + length * DirectionReversed.Item1 / Length, End.Item2 + length * DirectionReversed.Item2 / Length, End.Item3 + length * DirectionReversed.Item3 / Length);
            return new Line(start, end) { Color = color, ColorMethod = colorMethodType.byEntity, LineWeight = 2, LineWeightMethod = colorMethodType.byEntity };
        }

        /// <summary>
        /// Displays this ray in the viewport
        /// </summary>
        internal void ShowWithIntersections(CFDOctree octree, Color color, double length = 2)
        {
            List<Entity> entities = new List<Entity>();
            entities.Add(GetEntity(octree, color, length));
            // Unused slots past NumVoxels can be null, so they are filtered out.
            entities.AddRange(BaseVoxel<RadiationVoxel, RadiationFace, CFDVoxel, RadiationOctree>.GetEntitiesOfVoxels(IntersectingVoxels.Where(v => v != null).ToList(), Color.FromArgb(100,color), false, 1));
            InFlux.ViewModels.AppViewModel.Viewport.AddEntities(entities);
        }

        /// <summary>
        /// The intensity of radiation in W/m2.Sr transmitted to the origin point
        /// </summary>
        public override string ToString() => IEnd.ToString() + " W/m2.Sr";
    }
}
