/*
 * Builds and uses an octree of radiation cells over a CFD voxel grid whose voxels hold wall
 * triangles. DivideCondition decides where to refine, using wall presence and the spread of
 * radiation values. PopulateContainedObjects then hands the CFD voxels down to the children and
 * drops the parent's list, so methods that read ContainedObjects only work on leaves.
 * SetContainedTriangles and CalcEdgeSplits record where walls cut cell edges. Those cuts stop node
 * values from being averaged across walls when SetAverageValues, InterpolateUnknownRadiationNodes
 * and InterpolateToNodes move data between the CFD grid and the octree. GetT4 and Blocks answer
 * per-ray queries, and triangle tests convert octree coordinates into the global frame first.
 */
using Insight.CFD;
using Insight.Maths;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Insight.Common;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Insight.Octrees
{
    #region octree voxel for separating bodies and external nodes for CFD
    /// <summary>
    /// Octree voxel for separating bodies and external nodes for CFD
    /// </summary>
    public class RadiationVoxel : NodeVoxel<RadiationNode, RadiationEdge, RadiationFace, RadiationVoxel, CFDVoxel, RadiationOctree>
    {
        public static RadiationVoxel debug;
        /// <summary>
        /// Mean of T^4, averaged on its own rather than derived from T, so it is not T to the
        /// fourth power. For T values 300 and 400 with equal weight, T4 is 1.685e10 while 350^4 is
        /// only 1.5006e10.
        /// </summary>
        internal float T4 { get; set; }
        internal float T { get; set; }
        internal float pCO2 { get; set; }
        internal float pH2O { get; set; }
        internal float pHC { get; set; }
        internal float Ka { get; set; }
        internal float KSoot { get; set; }
        /// <summary>
        /// Set by PopulateContainedObjects when a CFD voxel passed to this cell holds triangles.
        /// CheckContainsWall and the ground-level pass can clear it again, and it gates
        /// DivideCondition, Blocks and the wall-aware interpolation.
        /// </summary>
        internal bool ContainsWall { get; set; }
        /// <summary>
        /// Set by CalcEdgeSplits when a wall triangle cuts at least one of this cell's twelve
        /// edges. When it is false, GetT4 returns the cached average T4.
        /// </summary>
        internal bool HasSplitEdges { get; set; }
        internal bool IsSolver { get; set; }
        /// <summary>
        /// Filled by SetContainedTriangles. GetContainedTrianglesRecursive reads only the leaves'
        /// lists, and CalcEdgeSplits reads this cell's own list.
        /// </summary>
        internal List<InsightTriangle> ContainedTriangles { get; set; }

        #region methods
        /// <summary>
        /// The root is always split. Otherwise a cell is split if a wall lies in it and it is above
        /// the geometry depth limit, or failing that, if it is above the radiation depth limit and
        /// its radiation values vary enough.
        /// </summary>
        internal override bool DivideCondition()
        {
            #region setup
            bool bodyCriterion = false;
            bool radiationCriterion = false;
            if (Level.NumLevel == 0)
            {
                return true;
            }

            #endregion
            if (ContainsWall)
            {
                // The largest incident radiation G over all nodes of the contained CFD voxels. A
                // weak field lowers the depth allowed near walls.
                double MaxG = ContainedObjects.Max(v => v.Nodes.Max(n => n.G.Value));

                int maxLevel = Root.Settings.MaxGeomLevel;
                // The two checks add up. With MaxGeomLevel 6, MaxG 300 gives a limit of 5 and MaxG
                // 100 gives 4, so walls in a weak field are resolved more coarsely.
                if (MaxG < 500)
                {
                    maxLevel -= 1;
                }

                if (MaxG < 250)
                {
                    maxLevel -= 1;
                }

                bodyCriterion = Level.NumLevel < maxLevel;
            }

            // The radiation test is skipped once the wall criterion already asks for a split.
            if (!bodyCriterion)
            {
                radiationCriterion = Level.NumLevel < Root.Settings.MaxRadLevel && HasSignificantRadiationVariation();
            }
            return bodyCriterion || radiationCriterion;
        }
        /// <summary>
        /// A parent reports variation if any descendant does. A leaf compares the value range
        /// inside each contained CFD voxel against a threshold that shrinks as the cell gets closer
        /// to MaxRadLevel. A leaf with one or no CFD voxel never asks for refinement.
        /// </summary>
        internal bool HasSignificantRadiationVariation()
        {
            if (HasChildren)
            {
                return Children.Any(c => c.HasSignificantRadiationVariation());
            }
            // ContainedObjects is null on a parent after PopulateContainedObjects, which is why
            // the children branch is checked first.
            if (ContainedObjects !=null && ContainedObjects.Count > 1)
            {
                double A = 1e5;
                double b = 0.35;
                double limit = Root.Settings.MaxRadLevel - Level.NumLevel;
                // Threshold = 1e5 * 0.35^(MaxRadLevel - level), bounded by Limit to 0..1e6. Two
                // levels short of the limit gives 1e5 * 0.1225 = 12250. At the limit it gives 1e5.
                // Three levels past it, 0.35^-3 is about 23.3, and the 2.33e6 result is bounded to
                // 1e6.
                double quadEmittivCritDenom = Insight.Common.Utilities.Limit(A * Math.Pow(b, limit), 0, 10 * A);
                // Cells with walls use a stricter threshold of at most 5000, so the 12250 of the
                // example above becomes 5000.
                if (ContainsWall && quadEmittivCritDenom > 5000) 
                {
                    quadEmittivCritDenom = 5000;
                }                

                double maxG = double.MinValue;
                double minG = double.MaxValue;
                // P1-type models compare incident radiation G directly. Other models compare the
                // emission term (Ka + KSoot) times black-body intensity of the node temperature.
                if ( Root.Wrapper.Settings.RadiationModel == RadiationModels.P1 || Root.Wrapper.Settings.RadiationModel == RadiationModels.HybridP1DTM)
                {
                    Func<CFDNode, float> getValue = n => { return n.G.Value; };
                    foreach (CFDVoxel v in ContainedObjects)
                    {
                        float currentMinG, currentMaxG;
                        if (v.TryGetMinMaxValue(getValue, out currentMinG, out currentMaxG))
                        {
                            if (currentMinG < minG)
                            {
                                minG = currentMinG;
                            }
                            if (currentMaxG > maxG)
                            {
                                maxG = currentMaxG;
                            }
                            // The decision uses the spread inside a single CFD voxel. A range of
                            // 6000 against a threshold of 5000 returns true at once, without
                            // visiting the remaining voxels.
                            if (currentMaxG - currentMinG > quadEmittivCritDenom)
                            {
                                return true;
                            }
                        }                       
                    }                  
                }
                else
                // Original DTM isotropic criteria
                {
                    // In this branch, levels 0 and 1 always report variation, so DTM meshes reach
                    // at least level 2 wherever MaxRadLevel allows.
                    if(Level.NumLevel < 2) // Always refine below level 2
                    {
                        return true;
                    }
                    // Emission-weighted intensity, so regions that are hot but non-absorbing do
                    // not force refinement.
                    Func<CFDNode, float> getValue = n => { return (n.Ka + n.KSoot) * RadiationModel.BlackBodyIntensity(n.T.Value); };

                    foreach (CFDVoxel v in ContainedObjects)
                    {
                        float currentMinG, currentMaxG;
                        if (v.TryGetMinMaxValue(getValue, out currentMinG, out currentMaxG))
                        {
                            if (currentMinG < minG)
                            {
                                minG = currentMinG;
                            }
                            if (currentMaxG > maxG)
                            {
                                maxG = currentMaxG;
                            }
                            if (currentMaxG - currentMinG > quadEmittivCritDenom)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Assigns each CFD voxel to every child whose index range its bounding box touches. A
        /// voxel that straddles a split lands in several children. Children are marked as
        /// containing walls when a CFD voxel with triangles lands in them. The parent's list is
        /// released afterwards.
        /// </summary>
        internal override void PopulateContainedObjects()
        {
            var center = GetCenterPointF();
            var xMid = center.Item1;
            var yMid = center.Item2;
            var zMid = center.Item3;

            CFDVoxel v;
            Point3F vMin, vMax;

            bool atRoot = Level.NumLevel == 0;
            int i, j, k, xMin, xMax, yMin, yMax, zMin, zMax, iOffset, jOffset;

            var octreeMin = MinPoint;
            var octreeMax = MaxPoint;

            for (int o = 0; o < ContainedObjects.Count; o++)
            {
                v = ContainedObjects[o];
                vMin = v.MinPoint;
                vMax = v.MaxPoint;
                // The root is split into a regular ni x nj x nk grid of StandardStep-sized
                // children, not into 2x2x2. Index ranges start as the full grid and shrink only
                // where the voxel lies inside the octree bounds.
                if (atRoot)
                {
                    xMin = 0;
                    yMin = 0;
                    zMin = 0;
                    xMax = Level.ni - 1;
                    yMax = Level.nj - 1;
                    zMax = Level.nk - 1;
                    if (vMin.X > octreeMin.X)
                    {
                        // The index is the offset from the octree minimum divided by the step,
                        // truncated. With octree min X 0, step 2 and vMin.X 3.5, xMin is 1. With
                        // vMax.X 7.9, xMax is 3, so children 1 to 3 in x receive the voxel.
                        xMin = Insight.Common.Utilities.Limit((int)((vMin.X - octreeMin.X) / Level.StandardStep.X), 0, xMax);
                    }

                    // Bounding xMax below by xMin keeps the loop range non-empty, so every voxel
                    // reaches at least one child.
                    if (vMax.X < octreeMax.X)
                    {
                        xMax = Insight.Common.Utilities.Limit((int)((vMax.X - octreeMin.X) / Level.StandardStep.X), xMin, xMax);
                    }

                    if (vMin.Y > octreeMin.Y)
                    {
                        yMin = Insight.Common.Utilities.Limit((int)((vMin.Y - octreeMin.Y) / Level.StandardStep.Y), 0, yMax);
                    }

                    if (vMax.Y < octreeMax.Y)
                    {
                        yMax = Insight.Common.Utilities.Limit((int)((vMax.Y - octreeMin.Y) / Level.StandardStep.Y), yMin, yMax);
                    }

                    if (vMin.Z > octreeMin.Z)
                    {
                        zMin = Insight.Common.Utilities.Limit((int)((vMin.Z - octreeMin.Z) / Level.StandardStep.Z), 0, zMax);
                    }

                    if (vMax.Z < octreeMax.Z)
                    {
                        zMax = Insight.Common.Utilities.Limit((int)((vMax.Z - octreeMin.Z) / Level.StandardStep.Z), zMin, zMax);
                    }
                }
                else
                {
                    // Below the root the split is at the midpoint. A voxel whose extent touches or
                    // crosses the midpoint gets index range 0..1 and goes to both halves. For
                    // example, vMin.X 1 and vMax.X 3 with xMid 2 give xMin 0 and xMax 1.
                    xMin = vMin.X <= xMid ? 0 : 1;
                    xMax = vMax.X >= xMid ? 1 : 0;
                    yMin = vMin.Y <= yMid ? 0 : 1;
                    yMax = vMax.Y >= yMid ? 1 : 0;
                    zMin = vMin.Z <= zMid ? 0 : 1;
                    zMax = vMax.Z >= zMid ? 1 : 0;
                }

                for (k = zMin; k <= zMax; k++)
                {
                    jOffset = k * Level.ninj;
                    for (j = yMin; j <= yMax; j++)
                    {
                        iOffset = j * Level.ni;
                        for (i = xMin; i <= xMax; i++)
                        {
                            // Children are stored x-fastest: offset = i + j*ni + k*ninj.
                            var offset = i + iOffset + jOffset;
                            Children[offset].ContainedObjects.Add(v);
                            // Once a child is flagged as containing a wall, later voxels do not
                            // clear the flag.
                            if (!Children[offset].ContainsWall)
                            {
                                Children[offset].ContainsWall = v.HasContainedObjects();
                            }
                        }
                    }
                }
            }
            // Reset wall flag if volume at ground level doesn't contain walls
            var groundLevel = CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value;
            // Only cells whose first node sits exactly on the ground level get this pass.
            // Triangles that barely rise above the ground do not count as walls, so flat ground
            // alone does not drive refinement.
            if (Nodes[0].Position.Z == groundLevel)
            {
                RadiationVoxel child;
                // Children 0 to 3 are the k = 0 layer in the 2x2x2 ordering, the ones lying on the
                // ground.
                for (int childIndex = 0; childIndex < 4; childIndex++)
                {
                    child = Children[childIndex];
                    if (child.ContainsWall)
                    {
                        double maxZ = child.ContainedObjects.Where(v=>v.ContainedObjects.Count>0).Max(v => v.ContainedObjects.Max(t => t.MaxZ()));
                        // If the highest contained triangle top stays below ground + 0.1, for
                        // example with ground 0 and a max Z of 0.05, the flag is cleared.
                        if (maxZ < groundLevel + 0.1)
                        {
                            child.ContainsWall = false;
                        }
                    }
                }
            }

            // The parent keeps no CFD voxels of its own after this. Later reads of
            // ContainedObjects must go through the leaves.
            ContainedObjects = null;
        }
        /// <summary>
        /// Keeps ContainsWall only if the cell fully holds a CFD voxel with triangles, or at least
        /// one contained triangle overlaps the cell box. Otherwise the flag set by the coarse box
        /// assignment is cleared.
        /// </summary>
        internal void CheckContainsWall()
        {
            if (ContainsWall)
            {
                if (ContainedObjects.Any(v => v.HasContainedObjects() && ContainsVoxel(v.MinPoint, v.MaxPoint)))
                {
                    return;
                }

                // This is the slower per-triangle test, reached only when no whole CFD voxel with
                // triangles satisfies ContainsVoxel.
                foreach (var v in ContainedObjects)
                {
                    if (v.ContainedObjects.Any(t => TriangleOverlap(t)))
                    {
                        return;
                    }
                }
                ContainsWall = false;
            }
        }
        /// <summary>
        /// Overlap test for a triangle already in octree coordinates. Unlike TriangleOverlap, it
        /// applies no rotation and only shifts the vertices so the cell centre is the origin.
        /// </summary>
        internal bool OctreeTriangleOverlap(InsightTriangle t)
        {
            var points = t.GetPoints();
            var V0 = points.Item1;
            var V1 = points.Item2;
            var V2 = points.Item3;
            return OctreeTriangleOverlap(V0, V1, V2);
        }
        internal bool OctreeTriangleOverlap(Point3D V0, Point3D V1, Point3D V2)
        {
            var tuple = GetCenterPoint();
            var boxcenterX = tuple.Item1;
            var boxcenterY = tuple.Item2;
            var boxcenterZ = tuple.Item3;

            return CalculateTriangleOverlap(V0.X - boxcenterX, V0.Y - boxcenterY, V0.Z - boxcenterZ,
                                            V1.X - boxcenterX, V1.Y - boxcenterY, V1.Z - boxcenterZ,
                                            V2.X - boxcenterX, V2.Y - boxcenterY, V2.Z - boxcenterZ);
        }
        /// <summary>
        /// Rotates global triangle vertices into the octree frame by the octree angle, then shifts
        /// them so this cell's centre is the origin. CalculateTriangleOverlap works on
        /// centre-relative coordinates.
        /// </summary>
        internal override bool TriangleOverlap(Point3D V0, Point3D V1, Point3D V2)
        {
            // Octree rotation angle from X axis
            var sinAngle = Root.Wrapper.OctreeSettings.SinAngleFromX;
            var cosAngle = Root.Wrapper.OctreeSettings.CosAngleFromX;

            // Get center of domain octree
            var tuple = GetCenterPoint();

            var centerX = tuple.Item1;
            var centerY = tuple.Item2;
            var centerZ = tuple.Item3;

            // Transform points into coordinate system with root octree center as origin
            // Rotate points into coordinate system of domain octree

            var relV0X = V0.X * cosAngle + V0.Y * sinAngle - centerX;
            // Each vertex is rotated by minus the angle. At 90 degrees (sin 1, cos 0), the global
            // point (1, 0) becomes (0, -1) before the centre is subtracted. The centre is
            // subtracted after the rotation because it is given in octree coordinates.
            var relV0Y = V0.X * -sinAngle + V0.Y * cosAngle - centerY;
            var relV0Z = V0.Z - centerZ;

            var relV1X = V1.X * cosAngle + V1.Y * sinAngle - centerX;
            var relV1Y = V1.X * -sinAngle + V1.Y * cosAngle - centerY;
            var relV1Z = V1.Z - centerZ;

            var relV2X = V2.X * cosAngle + V2.Y * sinAngle - centerX;
            var relV2Y = V2.X * -sinAngle + V2.Y * cosAngle - centerY;
            var relV2Z = V2.Z - centerZ;

            return CalculateTriangleOverlap(relV0X, relV0Y, relV0Z,
                                            relV1X, relV1Y, relV1Z,
                                            relV2X, relV2Y, relV2Z);
        }
        /// <summary>
        /// Parents must be processed after their children, because a parent simply averages the
        /// children's stored values.
        /// </summary>
        internal void SetAverageValues()
        {
            #region node value average
            // A parent takes an unweighted mean over its children. This matches volume weighting
            // only when the children are equal in size, as in a 2x2x2 split.
            if (HasChildren)
            {
                double total_T4 = 0, total_T = 0, total_Ka = 0, total_KSoot = 0, total_pCO2 = 0, total_pH2O = 0, total_pHC = 0;
                foreach (var c in Children)
                {
                    total_T4 += c.T4;
                    total_T += c.T;
                    total_Ka += c.Ka;
                    total_KSoot += c.KSoot;
                    total_pCO2 += c.pCO2;
                    total_pH2O += c.pH2O;
                    total_pHC += c.pHC;
                }
                T4 = (float)(total_T4 / Children.Length);
                T = (float)(total_T / Children.Length);
                Ka = (float)(total_Ka / Children.Length);
                KSoot = (float)(total_KSoot / Children.Length);
                pCO2 = (float)(total_pCO2 / Children.Length);
                pH2O = (float)(total_pH2O / Children.Length);
                pHC = (float)(total_pHC / Children.Length);
            }
            else
            {
                // A leaf weights each CFD voxel's node averages by the volume it shares with this
                // cell. For example, overlaps 1 and 3 with T 300 and 400 give (300 + 1200) / 4 =
                // 375.
                double total_vol = 0, total_T4 = 0, total_T = 0, total_Ka = 0, total_KSoot = 0, total_pCO2 = 0, total_pH2O = 0, total_pHC = 0;
                var fluid = Root.Wrapper.Settings.Fluid as VariableCompositionFluidMixture;
                var fuel = Root.Wrapper.Settings.Reaction is HydrocarbonReaction ? Root.Wrapper.Settings.Reaction.Fuel : null;

                // getters for each value
                Func<CFDNode, float> getT4 = n => Utilities.FourthPower(n.T.Value);
                Func<CFDNode, float> getT = n => n.T.Value;
                Func<CFDNode, float> getKa = n => n.Ka;
                Func<CFDNode, float> getSoot = n => n.KSoot;
                Func<CFDNode, float> getpCO2 = n => fluid.CO2PartialPressure(n);
                Func<CFDNode, float> getpH2O = n => fluid.H20PartialPressure(n);
                // Without a hydrocarbon reaction there is no fuel, so the hydrocarbon partial
                // pressure is taken as 0.
                Func<CFDNode, float> getpHC = n => fuel == null ? 0 : fluid.HCPartialPressure(n, fuel);

                foreach (CFDVoxel b in ContainedObjects)
                {
                    double overlap = OverlappingBoxVolume(b.MinPoint, b.MaxPoint);
                    double nv = b.GetNodeAverage(getT4, true);
                    // CFD voxels whose T^4 node average is not positive are left out of both the
                    // weights and the sums.
                    if (nv > 0)
                    {
                        double it = b.GetNodeAverage(getT, true);
                        double ika = b.GetNodeAverage(getKa, true);
                        double isoot = b.GetNodeAverage(getSoot, true);
                        double ipco2 = b.GetNodeAverage(getpCO2, true);
                        double ipH2O = b.GetNodeAverage(getpH2O, true);
                        double ipHC = b.GetNodeAverage(getpHC, true);

                        total_vol += overlap;
                        total_T4 += overlap * nv;
                        total_T += overlap * it;
                        total_Ka += overlap * ika;
                        total_KSoot += overlap * isoot;
                        total_pCO2 += overlap * ipco2;
                        total_pH2O += overlap * ipH2O;
                        total_pHC += overlap * ipHC;
                    }
                }

                // If no CFD voxel qualified, the cell gets fixed fallback values rather than a
                // division by zero.
                if (total_vol > 0)
                {
                    T4 = (float)(total_T4 / total_vol);
                    T = (float)(total_T / total_vol);
                    Ka = (float)(total_Ka / total_vol);
                    KSoot = (float)(total_KSoot / total_vol);
                    pCO2 = (float)(total_pCO2 / total_vol);
                    pH2O = (float)(total_pH2O / total_vol);
                    pHC = (float)(total_pHC / total_vol);
                }
                else
                {
                    T4 = Utilities.FourthPower(283.15f);
                    T = 283.15f;
                    Ka = 0.001f;
                    KSoot = 0;
                    pCO2 = 0;
                    pH2O = 0;
                    pHC = 0;
                }
            }
            #endregion
        }
        /// <summary>
        /// Volume of the box intersection of this cell and a CFD voxel. It returns 0 as soon as any
        /// axis has no positive overlap, so boxes that only touch give 0.
        /// </summary>
        internal float OverlapVolume(CFDVoxel voxel)
        {
            var a = MinPoint;
            var b = MaxPoint;
            var c = voxel.MinPoint;
            var d = voxel.MaxPoint;
            float width, height, depth;
            float end, start;

            // The overlap along x runs from the larger minimum to the smaller maximum. Ranges 0..2
            // and 1..3 give a width of 1, and ranges 0..1 and 1..2 give 0.
            end = b.X < d.X ? b.X : d.X;
            start = a.X > c.X ? a.X : c.X;
            width = end - start;
            if (width <= 0)
            {
                return 0;
            }

            end = b.Y < d.Y ? b.Y : d.Y;
            start = a.Y > c.Y ? a.Y : c.Y;
            height = end - start;
            if (height <= 0)
            {
                return 0;
            }

            end = b.Z < d.Z ? b.Z : d.Z;
            start = a.Z > c.Z ? a.Z : c.Z;
            depth = end - start;
            if (depth <= 0)
            {
                return 0;
            }

            return width * height * depth;
        }
        /// <summary>
        /// Index overload: the two indices select corners of this cell.
        /// </summary>
        internal bool AreNodesConnected(int n0, int n1)
        {
            return AreNodesConnected(Nodes[n0], Nodes[n1]);
        }
        /// <summary>
        /// Casts a ray from n0 toward n1 against all triangles held by this cell's leaves. The
        /// nodes count as connected when the ray hits none of them. The origin and the n0-to-n1
        /// vector are both taken to the global frame, because triangles are stored in global
        /// coordinates.
        /// </summary>
        internal bool AreNodesConnected(RadiationNode n0, RadiationNode n1)
        {
            double ox = n0.Position.X;
            double oy = n0.Position.Y;
            double oz = n0.Position.Z;

            double dx = n1.Position.X - ox;
            double dy = n1.Position.Y - oy;
            double dz = n1.Position.Z - oz;

            // Transform points into coordinate system with root octree center as origin
            var transformedOrigin = Root.FromOctreeToGlobalT(ox, oy, oz, Root.Wrapper.DomainAngleFromX);
            var tx = transformedOrigin.Item1;
            var ty = transformedOrigin.Item2;
            var tz = transformedOrigin.Item3;

            var transformedDirection = Root.FromOctreeToGlobalT(dx, dy, dz, Root.Wrapper.DomainAngleFromX);
            var tdx = transformedDirection.Item1;
            var tdy = transformedDirection.Item2;
            var tdz = transformedDirection.Item3;

            var triangles = GetContainedTriangles();
            return InsightTriangle.RayIntersectsTriangles(tx, ty, tz, tdx, tdy, tdz, triangles) == false ;
        }
        /// <summary>
        /// For each axis, the four cell edges parallel to it are cast as rays against this cell's
        /// triangles. Each hit widens the edge's tmin..tmax span and marks the edge split. Later,
        /// EdgeInBounds compares voxel coordinates from 0 to 1 against these spans.
        /// SetContainedTriangles must run first.
        /// </summary>
        internal void CalcEdgeSplits()
        {
            double angle = Root.Wrapper.DomainAngleFromX;
            for (int Axis = 0; Axis < 3; Axis++) // for each edge axis
            {
                for (int i = 0; i < 4; i++) // for each perpendicular face
                {
                    // minusNodes and plusNodes give the two corner indices of the i-th edge along
                    // the axis, and the edge is reached from its lower node.
                    RadiationNode a = Nodes[minusNodes[Axis, i]];
                    RadiationNode b = Nodes[plusNodes[Axis, i]];
                    RadiationEdge edge = a.PlusEdge(Axis);

                    // Edges are shared with neighbouring cells. Flag marks an edge whose cuts are
                    // already computed, so it is cast only once.
                    if (edge.Flag == false)
                    {
                        // The lock serialises work on the same edge object when cells are
                        // processed in parallel.
                        lock (edge) // Prevent other threads from calculating while we are
                        {
                            // Setup for the transformation into global coords, setup ray for intersection check
                            var pos = a.Position;
                            double ox = pos.X;
                            double oy = pos.Y;
                            double oz = pos.Z;

                            pos = b.Position;
                            double dx = pos.X - ox;
                            double dy = pos.Y - oy;
                            double dz = pos.Z - oz;

                            // ray transform
                            var transformedOrigin = Root.FromOctreeToGlobalT(ox, oy, oz, angle);
                            var tx = transformedOrigin.Item1;
                            var ty = transformedOrigin.Item2;
                            var tz = transformedOrigin.Item3;

                            // direction transform
                            var transformedDirection = Root.FromOctreeToGlobalT(dx, dy, dz, angle);
                            var tdx = transformedDirection.Item1;
                            var tdy = transformedDirection.Item2;
                            var tdz = transformedDirection.Item3;

                                foreach (var t in ContainedTriangles)// For each triangle that is contained in this box, check if it intersects the ray transformed into global coords
                                {
                                    if (t.IntersectsRay(tx, ty, tz, tdx, tdy, tdz, out double distance, false, false))
                                    {
                                        // tmin keeps the nearest hit and tmax the farthest, so
                                        // several triangles crossing one edge merge into a single
                                        // blocked span.
                                        if (distance < edge.tmin)
                                        {
                                            edge.tmin = distance;
                                        }
                                        if (distance > edge.tmax)
                                        {
                                            edge.tmax = distance;
                                        }
                                        edge.IsSplit = true;
                                    }
                                }
                                edge.Flag = true;
                        }
                    }
                    // Checked even when another cell computed the edge, so HasSplitEdges reflects
                    // shared edges too.
                    if (edge.IsSplit)
                    {
                        HasSplitEdges = true;
                    }
                }
            }
        }
        /// <summary>
        /// Walks from node along successive plus-direction edges until it reaches end. It returns
        /// false at the first split edge. end must lie on node's plus side along that axis, or the
        /// walk does not stop at it.
        /// </summary>
        internal bool CanEdgeTraverse(int direction, RadiationNode node, RadiationNode end)
        {
            var current = node;
            do
            {
                var edge = current.PlusEdge(direction);
                if (edge.IsSplit)
                {
                    return false;
                }
                current = edge.EndNode;
            } while (current != end);
            return true;
        }
        /// <summary>
        /// Collects triangles from leaf CFD voxels whose octree-frame bounding box overlaps this
        /// cell, with touching counted as overlap. Duplicates are removed afterwards, because
        /// neighbouring CFD voxels can share triangles.
        /// </summary>
        internal void SetContainedTriangles()
        {
            ContainedTriangles = new List<InsightTriangle>();
            var angle = Root.Wrapper.DomainAngleFromX;
            var pminx = MinPoint.X;
            var pminy = MinPoint.Y;
            var pminz = MinPoint.Z;
            var pmaxx = MaxPoint.X;
            var pmaxy = MaxPoint.Y;
            var pmaxz = MaxPoint.Z;

            foreach (CFDVoxel v in ContainedObjects)
            {
                if (!v.HasChildren & v.HasContainedObjects())
                {
                    ContainedTriangles.AddRange(v.ContainedObjects.Where(t =>
                    {
                        (double, double, double, double, double, double) tuple;
                        double xmin, xmax, ymin, ymax, zmin, zmax;
                        // The box is computed after rotating by the domain angle, so it can be
                        // compared with this cell's octree-frame bounds.
                        tuple = t.GetOctreeBoundingBox(angle);
                        xmin = tuple.Item1;
                        xmax = tuple.Item2;
                        ymin = tuple.Item3;
                        ymax = tuple.Item4;
                        zmin = tuple.Item5;
                        zmax = tuple.Item6;
                        return xmax >= pminx && xmin <= pmaxx &&
                               ymax >= pminy && ymin <= pmaxy &&
                               zmax >= pminz && zmin <= pmaxz;

                    }));
                }
            }
            // get distinct triangles
            ContainedTriangles = ContainedTriangles.Distinct().ToList();
        }
        /// <summary>
        /// Union of the triangle lists of every leaf under this cell, without duplicates, since
        /// neighbouring leaves can hold the same triangle.
        /// </summary>
        internal List<InsightTriangle> GetContainedTriangles()
        {
            var triangles = new List<InsightTriangle>();
            GetContainedTrianglesRecursive(ref triangles);
            return triangles.Distinct().ToList();
        }
        internal void GetContainedTrianglesRecursive(ref List<InsightTriangle> triangles)
        {
            if (!HasChildren)
            {
                triangles.AddRange(ContainedTriangles);
                return;
            }
            foreach (RadiationVoxel child in Children)
            {
                child.GetContainedTrianglesRecursive(ref triangles);
            }
        }
        /// <summary>
        /// Gathers nodes from all six faces, which may include nodes added on subdivided faces.
        /// Corner nodes shared between faces are reduced to one entry, and only external nodes are
        /// kept.
        /// </summary>
        internal List<RadiationNode> GetAllExternalNodes()
        {
            List<RadiationNode> List = new List<RadiationNode>(30);
            for (int i = 0; i < Faces.Length; i++)
            {
                List.AddRange(Faces[i].GetAllNodes());
            }
            return List.Distinct().Where(n => n.IsExternal).ToList();
        }
        /// <summary>
        /// CFD nodes from the contained voxels that lie inside this cell box. Neighbouring voxels
        /// share nodes, hence Distinct. Only works on leaves, where ContainedObjects is still set.
        /// </summary>
        internal List<CFDNode> ContainedNodes(bool externalOnly = true)
        {
            return ContainedObjects.SelectMany(v => v.Nodes).Where(n => (!externalOnly || n.IsExternal) && ContainsPoint(n.Position)).Distinct().ToList();
        }
        /// <summary>
        /// When the cell has no wall or no significant variation, wallFlag is false and every known
        /// parent node contributes without the costly edge-walk and ray tests. Only child nodes
        /// that are unknown and external are written.
        /// </summary>
        internal void InterpolateUnknownRadiationNodes()
        {
            #region comments
            /* This method is designed with the intent that parent nodes are interpolated first then this method is called recursively on the children
             * 
             * General overview:
             * For each node in the voxel, check to see if it is a defined node, if not then try to interpolate from known values
             * 
             * If the current voxel has children, for each axis-parallel (index) face, the interpolation is taken from the parent face node(s)
             * eg: for i=0 (x axis halfway faces) set the x=max face nodes to the parent x=max face nodes
             * 
             * For each axis-normal (n) face, calculate G as the average of the values interpolated from the face
             * 
             * Finally calc the centre (not counting its own (unset) G)
             */
            #endregion
            var wallFlag = ContainsWall && HasSignificantRadiationVariation();
            if (HasChildren)
            {
                RadiationNode n, p, c;
                int index;
                float G;
                int noninc = -1;
                #region index faces
                // First fills the child nodes at the midpoints of the parent edges, four per axis.
                for (int faceType = 0; faceType < 3; faceType++) // Set index faces (xmax, ymax,zmax)
                {
                    var indexInt = faceType * 2;// indexers for FaceNodes array
                    for (int offset = 0; offset < 4; offset++) // 4 nodes each plane
                    {
                        var nodeIndex = FaceNodes[indexInt, offset]; // get the node index of the relavent node
                        // FaceNodes[2*axis, offset] is a corner on the minus face of that axis.
                        // The child at that corner holds the edge midpoint as its node one
                        // increment along the axis.
                        n = Children[nodeIndex].Nodes[nodeIndex + increment[faceType]]; // node to be calculated
                        if (!n.Flag && n.IsExternal)
                        {
                            p = Nodes[nodeIndex];
                            c = Nodes[nodeIndex + increment[faceType]];
                            G = 0; 
                            noninc=0; 
                            // Each parent endpoint contributes only if the chain of edges between
                            // it and the midpoint is not split by a wall.
                            if (p.Flag)
                            {
                                if (!wallFlag || CanEdgeTraverse(faceType, p, n))
                                {
                                    G += p.G;
                                    noninc++;
                                }
                            }
                            if (c.Flag)
                            {
                                if (!wallFlag || CanEdgeTraverse(faceType, n, c))
                                {
                                    G += c.G;
                                    noninc++;
                                }
                            }

                            // The midpoint takes the mean of the endpoints that contributed. p.G
                            // 100 and c.G 200 give 150. If only p is reachable it gets 100. With
                            // neither, it stays unknown.
                            if (noninc > 0)
                            {
                                n.G = G / noninc;
                                n.Flag = true;
                            }
                        }                     

                    }
                }
                #endregion
                #region normal faces
                // Next fills each of the six face centres from the four parent corners of that
                // face.
                for (int faceType = 0; faceType < 3; faceType++) // for each axis
                {
                    int axis1 = otherAxes[faceType, 0];
                    int axis2 = otherAxes[faceType, 1];
                    for (int state = 0; state < 2; state++) // 0 = -ve half plane, 1 = +ve half plane
                    {
                        var faceEnum = faceType * 2 + state;
                        index = FaceNodes[faceEnum, 0];
                        // The face-centre node of the child at the face's first corner is offset
                        // along both in-plane axes, and also along the normal for the plus face.
                        n = Children[index].Nodes[(increment[axis1] + increment[axis2]) + (state == 1 ? increment[faceType] : 0)]; // One of the 4 normal face nodes
                        if (!n.Flag && n.IsExternal)
                        {
                            noninc = 0;
                            G = 0;
                            for (int i = 0; i < 4; i++)
                            {
                                index = FaceNodes[faceEnum, i];// get face node index from macro array
                                if (Nodes[index].Flag)
                                {
                                    // A ray test is used because a face centre is not linked to
                                    // the corners by a straight chain of edges.
                                    if (!wallFlag || AreNodesConnected(Nodes[index], n))
                                    {
                                        G += Nodes[index].G;
                                        noninc++;
                                    }
                                }
                            }
                            if (noninc > 0)
                            {
                                n.G = G / noninc;
                                n.Flag = true;
                            }
                        }
                    }

                }
                #endregion

                #region Centre Node
                // Not checking flags on anything else, resulting in an approximated average of everything (Never completely empty due to above inteprolation)
                n = Children[0].Nodes[7]; // [7] = 123 = Cell centre
                G = 0;
                noninc = 0;
                // The cell centre, Children[0] node 7, is averaged over the eight parent corners
                // that can see it.
                for (int o = 0; o < 8; o++)
                {
                    if (Nodes[o].Flag)
                    {
                        if (!wallFlag || AreNodesConnected(Nodes[o], n))
                        {
                            G += Nodes[o].G;
                            noninc++;
                        }
                    }
                }
                if (noninc > 0)
                {
                    n.G = G / noninc;
                    n.Flag = true;
                }
                #endregion
            }
        }
        /// <summary>
        /// Along each axis, the values from the two opposite faces are blended linearly by the
        /// point's normalised position, or the only available one is used. The axis results are
        /// then averaged over the axes that produced anything. It returns 0 when no face could
        /// interpolate.
        /// </summary>
        internal override float InterpolateFromFaces(Point3F point, Func<RadiationNode, float> getValue)
        {
            // coord system transform macros
            var max = MaxPoint;
            var min = MinPoint;
            float xt = (point.X - min.X) / (max.X - min.X);
            float yt = (point.Y - min.Y) / (max.Y - min.Y);
            float zt = (point.Z - min.Z) / (max.Z - min.Z);
            
            int count = 0;
            // x normal faces
            var t1f = Faces[0].TryInterpolate(point, getValue, out float t1);
            var t2f = Faces[1].TryInterpolate(point, getValue, out float t2);
            float xnorm = 0;
            // Example: t1 10, t2 30 and xt 0.25 give 0.75*10 + 0.25*30 = 15. If only y gives 20
            // and z gives nothing, the result is (15 + 20) / 2 = 17.5.
            if (t1f & t2f)
            {
                xnorm = (1 - xt) * t1 + xt * t2;
            }
            else if (t1f)
            {
                xnorm = t1;
            }
            else if (t2f)
            {
                xnorm = t2;
            }
            if (t1f | t2f)
            {
                count++;
            }

            //y normal faces
            var t3f = Faces[2].TryInterpolate(point, getValue, out float t3);
            var t4f = Faces[3].TryInterpolate(point, getValue, out float t4);
            float ynorm = 0;
            if (t3f & t4f)
            {
                ynorm = (1 - yt) * t3 + yt * t4;
            }
            else if (t3f)
            {
                ynorm = t3;
            }
            else if (t4f)
            {
                ynorm = t4;
            }
            if (t3f | t4f)
            {
                count++;
            }

            //z normal faces
            var t5f = Faces[4].TryInterpolate(point, getValue, out float t5);
            var t6f = Faces[5].TryInterpolate(point, getValue, out float t6);
            float znorm = 0;
            if (t5f & t6f)
            {
                znorm = (1 - zt) * t5 + zt * t6;
            }
            else if (t5f)
            {
                znorm = t5;
            }
            else if (t6f)
            {
                znorm = t6;
            }
            if (t5f | t6f)
            {
                count++;
            }
            if (count <= 0)
            {
                return 0;
            }
            else
            {
                return (xnorm + ynorm + znorm) / count;
            }
        }
        /// <summary>
        /// Only leaves still hold CFD voxels. Each contained external CFD node gets G interpolated
        /// from the cell corners, and its Flag records whether that worked.
        /// </summary>
        internal void InterpolateToNodes()
        {
            if (!HasChildren && ContainedObjects != null && ContainedObjects.Count >0)
            {
                foreach (CFDNode n in ContainedNodes(true))
                {
                    n.Flag = TryInterpolateIntensityFromNodes(n);
                }
            }
        }
        /// <summary>
        /// Attempts to interpolate intensity for node <paramref name="ni"/> from the extrapolated values of the corners of the voxel.
        /// </summary>
        /// <returns> true if calculation is successful, false if not</returns>
        internal bool TryInterpolateIntensityFromNodes(CFDNode ni)
        {
            #region setup
            // transform into voxelic coordinates
            var max = MaxPoint;
            var min = MinPoint;
            // The node position is converted to 0..1 coordinates inside this cell.
            float xt = (ni.X - min.X) / (max.X - min.X);
            float yt = (ni.Y - min.Y) / (max.Y - min.Y);
            float zt = (ni.Z - min.Z) / (max.Z - min.Z);

            RadiationNode n;
            var edges = (null as RadiationEdge, null as RadiationEdge, null as RadiationEdge);
            float weighting;
            float weightSum = 0;
            float weightedVal = 0;
            #endregion
            // Weighted average function for all nodes
            for (int i =0;i <8;i++)
            {
                n = Nodes[i];
                edges = n.GetEdges(i);
                // A corner counts only if, on all three of its edges, the node lies on the
                // corner's side of any wall cut.
                if (EdgeInBounds(edges.Item1, n, xt) && EdgeInBounds(edges.Item2, n, yt) && EdgeInBounds(edges.Item3, n, zt))
                {
                    weighting = n.Position.SquaredDistanceTo(ni.Position);
                    // A node that sits on a corner takes the corner's value directly, which also
                    // avoids dividing by a near-zero distance.
                    if (weighting < 1e-9)
                    {
                        ni.G.Value = n.G;
                        return true;
                    }
                    else
                    {
                        // Inverse squared-distance weighting. Usable corners at squared distances
                        // 1 and 4 with G 100 and 200 get weights 1 and 0.25, giving (100 + 50) /
                        // 1.25 = 120.
                        weighting = 1 / weighting;
                        weightSum += weighting;
                        weightedVal += weighting * n.G;
                    }
                }              
            }
            if (weightSum > 0)
            {
                ni.G.Value = weightedVal / weightSum;
            }
            // Returns false, and leaves G unchanged, when no corner can see the node.
            return weightSum > 0;
        }
        /// <summary>
        /// An uncut edge accepts any coordinate from 0 to 1. On a cut edge, the start node sees
        /// only coordinates before the first hit, and any other node only those after the last hit.
        /// With a cut span of 0.4 to 0.6, the start accepts 0.3, the end accepts 0.7, and neither
        /// accepts 0.5.
        /// </summary>
        internal bool EdgeInBounds(RadiationEdge edge, RadiationNode node, float t)
        {
            if (!edge.IsSplit)
            {
                return t >= 0 && t <= 1;
            }
            else
            {
                if(node == edge.StartNode)
                {
                    return t < edge.tmin;
                }
                return t > edge.tmax;
            }
        }
        /// <summary>
        /// Range version for a ray segment. An uncut edge needs the range to overlap 0..1. On a cut
        /// edge, the start node needs the range to begin before the first hit, and the other node
        /// needs it to lie wholly between the last hit and 1.
        /// </summary>
        internal bool EdgeInBounds(RadiationEdge edge, RadiationNode node, double tmin, double tmax)
        {
            if (!edge.IsSplit)
            {
                return tmin <= 1 && tmax >= 0;
            }
            else
            {
                if (node == edge.StartNode)
                {
                    return tmax >= 0 && tmin < edge.tmin;
                }
                return tmin > edge.tmax && tmax <= 1;
            }
        }
        /// <summary>
        /// Get T4 for a given ray in the same time space as this voxel
        /// </summary>
        internal float GetT4(RadiationRay ray)
        {
            // Without wall cuts the cell is uniform enough to use its averaged T4.
            if (!HasSplitEdges)
            {
                return T4;
            }
            // A leaf averages T^4 over the external corners that can see the part of the ray
            // inside it.
            if (!HasChildren)
            {
                // A ray that misses the cell contributes 0, which the parent branch below treats
                // as no contribution.
                if (IntersectsRay(ray.Start, ray.Direction, out double ttmin, out double ttmax))
                {
                    var maxt = MaxPoint;
                    var mint = MinPoint;
                    // Entry and exit points, from parameters ttmin and ttmax, are converted to
                    // 0..1 cell coordinates.
                    var xmin = (ray.Start.Item1 + ray.Direction.Item1 * ttmin - mint.X) / (maxt.X - mint.X);
                    var ymin = (ray.Start.Item2 + ray.Direction.Item2 * ttmin - mint.Y) / (maxt.Y - mint.Y);
                    var zmin = (ray.Start.Item3 + ray.Direction.Item3 * ttmin - mint.Z) / (maxt.Z - mint.Z);
                    var xmax = (ray.Start.Item1 + ray.Direction.Item1 * ttmax - mint.X) / (maxt.X - mint.X);
                    var ymax = (ray.Start.Item2 + ray.Direction.Item2 * ttmax - mint.Y) / (maxt.Y - mint.Y);
                    var zmax = (ray.Start.Item3 + ray.Direction.Item3 * ttmax - mint.Z) / (maxt.Z - mint.Z);
                    // Each axis range is put in ascending order, since a ray running in the
                    // negative direction gives the exit coordinate below the entry.
                    if (xmax < xmin){Utilities.Swap(ref xmax, ref xmin);}
                    if (ymax < ymin){Utilities.Swap(ref ymax, ref ymin);}
                    if (zmax < zmin){Utilities.Swap(ref zmax, ref zmin);}
                    float t4 = 0;
                    int count = 0;
                    for (int i = 0; i < 8; i++)
                    {
                        var node = Nodes[i];
                        if (node.IsExternal)
                        {
                            var edges = node.GetEdges(i);
                            if (EdgeInBounds(edges.Item1, node, xmin, xmax) && EdgeInBounds(edges.Item2, node, ymin, ymax) && EdgeInBounds(edges.Item3, node, zmin, zmax))
                            {
                                // This uses the corner nodes' own temperatures, not the cell
                                // average set by SetAverageValues.
                                float val = node.T * node.T * node.T * node.T;
                                t4 += val;
                                count++;
                            }
                        }
                    }
                    if (count > 0)
                    {
                        return t4 / count;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            } 
            else
            {
                // A parent averages only the children that returned a positive value, so children
                // the ray misses do not pull the result toward 0.
                float t4 = 0;
                float val = 0;
                int count = 0;
                foreach (RadiationVoxel voxel in Children)
                {
                    val = voxel.GetT4(ray);
                    if (val > 0)
                    {
                        count++;
                        t4 += val;
                    }
                }
                if (count > 0)
                {
                    return t4 / count;
                }
                else
                {
                    return 0;
                }
            }            
        }
        /// <summary>
        /// Reports whether a wall in this cell stops the ray. Parents descend only into children
        /// that hold walls and are hit by the ray. Leaves use either an exact triangle test in the
        /// global frame or a cheaper test that checks whether the ray overlaps a CFD box holding
        /// triangles.
        /// </summary>
        internal bool Blocks(RadiationRay ray, bool useAccurateMethod = true)
        {
            if (ContainsWall)
            {
                int i;
                if (HasChildren)
                {
                    for (i = 0; i < Children.Length; i++)
                    {
                            // Checking the wall flag and the ray hit first avoids recursing into
                            // subtrees that cannot block.
                            if (Children[i].ContainsWall && Children[i].IntersectsRay(ray) && Children[i].Blocks(ray))
                            {
                                return true;
                            }
                        
                    }
                    return false;
                }
                else
                {
                    // tmin and tmax are the ray parameters where it enters and leaves this cell.
                    var tuple = IntersectsRay(ray.Start, ray.Direction, out double tmin, out double tmax);
                    if (useAccurateMethod)
                    {
                        // The ray start and direction are taken to the global frame, where
                        // triangles are stored.
                        var tuple2 = Root.FromOctreeToGlobalT(ray.Start.Item1, ray.Start.Item2, ray.Start.Item3, Root.Wrapper.DomainAngleFromX);
                        var x0 = tuple2.Item1;
                        var y0 = tuple2.Item2;
                        var z0 = tuple2.Item3;
                        var tuple3 = Root.FromOctreeToGlobalT(ray.Direction.Item1, ray.Direction.Item2, ray.Direction.Item3, Root.Wrapper.DomainAngleFromX);
                        var x1 = tuple3.Item1;
                        var y1 = tuple3.Item2;
                        var z1 = tuple3.Item3;
                        foreach (CFDVoxel v in ContainedObjects)
                        {
                            if (v.HasContainedObjects() && v.IntersectsRay(ray.Start, ray.Direction, out double vmin, out double vmax))
                            {
                                // The CFD voxel's ray interval is cut to this cell, so only the
                                // part inside the cell is tested. A cell interval of 0.2..0.8 and
                                // a voxel interval of 0.5..1.0 give a segment from 0.5 of length
                                // 0.3.
                                vmin = Math.Max(vmin, tmin);
                                vmax = Math.Min(vmax, tmax);
                                var range = vmax - vmin;
                                if (range>0 && InsightTriangle.RayIntersectsTriangles(x0+vmin*x1, y0 + vmin * y1, z0 + vmin * z1, x1 * range, y1 * range, z1 * range, v.ContainedObjects))
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                    else
                    {
                        // This method needs only a CFD voxel with triangles whose ray interval
                        // overlaps this cell's. It can report blocking where the triangles
                        // themselves miss the ray.
                        foreach (CFDVoxel v in ContainedObjects)
                        {
                            if (v.HasContainedObjects() && v.IntersectsRay(ray.Start, ray.Direction, out double vmin, out double vmax) && vmax > tmin && vmin < tmax)
                            {
                                return true;
                            }
                        }
                        return false;
                    }                   
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Hit test that discards the entry and exit parameters.
        /// </summary>
        internal bool IntersectsRay(RadiationRay ray)
        {
            return IntersectsRay(ray.Start, ray.Direction, out double ttmin, out double ttmax);
        }
        /// <summary>
        /// Base entities are built in octree coordinates and moved to the global system so they
        /// line up with the model.
        /// </summary>
        internal override List<Entity> GenerateEntities(Color color, bool wireFrame = true, bool showChildren = false, float lineWidth = 1f)
        {
            var ents = base.GenerateEntities(color, wireFrame, showChildren,lineWidth);
            Root.Wrapper.TransformEntitiesToGlobalSystem(ents);
            return ents;
        }
        #region object overrides
        public override string ToString()
        {
            // T4 is scaled by this factor to the black-body emissive power, shown in kW/m2.
            return base.ToString()+", Eb = "+(T4 * 5.670366931553872e-11).ToString("0.00")+" kW/m2";
        }
        #endregion
        #endregion
    }
    #endregion
}
