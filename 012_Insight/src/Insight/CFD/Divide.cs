/*
 * Builds and holds the rules that drive adaptive division of a CFD octree's voxels. Divide
 * functions take a list of voxels and set each voxel's per-axis DirectionsToAdapt flags (indices
 * 0, 1, 2). Restrict functions take one voxel and an axis index and return false to block that
 * axis. An OctreeDivideFunctions instance stores only a type tag and boxed parameters; SetFunction
 * turns them into the matching delegate, and Check builds it lazily on first use. Several divide
 * functions run in parallel over index ranges, and each voxel is written only by the iteration
 * that owns its index.
 */
using Insight.Common;
using Insight.Maths;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
    #region OctreeDivideFunctions3

    /// <summary>
    /// Only Type and Values are serialized; both delegate fields are rebuilt from them by
    /// SetFunction, so a deserialized instance still works through Check.
    /// </summary>
    [Serializable]
    internal class OctreeDivideFunctions
    {
        internal DivideFunctionType Type { get; set; }
        /// <summary>
        /// The layout depends on Type: BackgroundDivide reads one int; BoundaryLayerDivide reads a
        /// float then an int; GroundLevelBoundaryLayerRestriction reads a float then two ints;
        /// CombinedFunctions reads two Action delegates; WallDivide reads a float;
        /// SurfaceMountedCube reads a double. Unboxing a value of another type throws
        /// InvalidCastException.
        /// </summary>
        internal List<object> Values { get; set; }

        [NonSerialized]
        private Action<System.Collections.Generic.List<Insight.Octrees.CFDVoxel>> divideFunc;

        [NonSerialized]
        private Func<Insight.Octrees.CFDVoxel, int, bool> restrictFunc;

        /// <summary>
        /// Leaves Values null, so this overload only suits the XY, XZ, YZ and SMCRestrict types,
        /// which read no values.
        /// </summary>
        internal OctreeDivideFunctions(DivideFunctionType type) : this(type, null)
        {
        }

        /// <summary>
        /// Wraps a single parameter in a one-element list, matching types that read only Values[0].
        /// </summary>
        internal OctreeDivideFunctions(DivideFunctionType type, object value) : this(type, new List<object>(1) { value })
        {
        }

        internal OctreeDivideFunctions(DivideFunctionType type, List<object> values)
        {
            this.Type = type;
            this.Values = values;
        }

        /// <summary>
        /// Each case fills either divideFunc or restrictFunc, never both, and any type without a
        /// case throws.
        /// </summary>
        internal void SetFunction()
        {
            switch (Type)
            {
                case DivideFunctionType.DivideXYOnly:
                    restrictFunc = RestrictXYOnly;
                    break;

                case DivideFunctionType.DivideXZOnly:
                    restrictFunc = RestrictXZOnly;
                    break;

                case DivideFunctionType.DivideYZOnly:
                    restrictFunc = RestrictYZOnly;
                    break;

                case DivideFunctionType.BackgroundDivide:
                    divideFunc = BackgroundDivide((int)Values[0]);
                    break;

                case DivideFunctionType.BoundaryLayerDivide:
                    divideFunc = BoundaryLayerDivide((float)Values[0], (int)Values[1]);
                    break;

                case DivideFunctionType.GroundLevelBoundaryLayerRestriction:
                    restrictFunc = GroundLevelBoundaryLayerRestriction((float)Values[0], (int)Values[1], (int)Values[2]);
                    break;

                case DivideFunctionType.CombinedFunctions:
                    divideFunc = CombinedFunctions((Action<List<Insight.Octrees.CFDVoxel>>)Values[0], (Action<List<Insight.Octrees.CFDVoxel>>)Values[1]);
                    break;

                case DivideFunctionType.WallDivide:
                    divideFunc = WallOctreeDivide((float)Values[0]);
                    break;

                case DivideFunctionType.SurfaceMountedCube:
                    divideFunc = SurfaceMountedCubeDivide((double)Values[0]);
                    break;

                case DivideFunctionType.SMCRestrict:
                    restrictFunc = SMCRestrict();
                    break;

                default:
                    throw new Exception("Divide function not set.");
            }
        }

        /// <summary>
        /// For a type that yields only a divide function, restrictFunc stays null, so SetFunction
        /// runs again on each call and the method returns true.
        /// </summary>
        internal bool Check(Insight.Octrees.CFDVoxel v, int direction)
        {
            if (restrictFunc == null)
                SetFunction();

            if (restrictFunc == null)
                return true;

            return restrictFunc(v, direction);
        }

        internal static void DivideXYOnly(List<Insight.Octrees.CFDVoxel> voxels)
        {
            TwoDirectionDivide(voxels, 2);
        }

        internal static void DivideXZOnly(List<Insight.Octrees.CFDVoxel> voxels)
        {
            TwoDirectionDivide(voxels, 1);
        }

        internal static void DivideYZOnly(List<Insight.Octrees.CFDVoxel> voxels)
        {
            TwoDirectionDivide(voxels, 0);
        }

        /// <summary>
        /// Indices 0, 1, 2 are the three axes. For a voxel with no Level or with NumLevel of at
        /// least 1, every axis except restrictedDirection is flagged; for example
        /// restrictedDirection 2 gives [true, true, false]. A voxel whose NumLevel is below 1 is
        /// flagged on all three axes.
        /// </summary>
        private static void TwoDirectionDivide(List<Insight.Octrees.CFDVoxel> voxels, int restrictedDirection)
        {
            foreach (var voxel in voxels)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (voxel.Level == null || (voxel.Level != null && voxel.Level.NumLevel >= 1))
                        voxel.DirectionsToAdapt[i] = i != restrictedDirection;
                    else
                        voxel.DirectionsToAdapt[i] = true;
                }
            }
        }

        /// <summary>
        /// The direction argument is tested alone; the voxel is ignored, so axis 2 is blocked for
        /// every voxel.
        /// </summary>
        internal static bool RestrictXYOnly(Insight.Octrees.CFDVoxel v, int direction)
        {
            return direction != 2;
        }

        internal static bool RestrictXZOnly(Insight.Octrees.CFDVoxel v, int direction)
        {
            return direction != 1;
        }

        internal static bool RestrictYZOnly(Insight.Octrees.CFDVoxel v, int direction)
        {
            return direction != 0;
        }

        /// <summary>
        /// Voxels whose NumLevel is at or below divideToLevel are flagged on all axes; with
        /// divideToLevel 2, levels 0 to 2 divide and level 3 does not. Voxels with no Level are
        /// skipped.
        /// </summary>
        internal static Action<List<Insight.Octrees.CFDVoxel>> BackgroundDivide(int divideToLevel)
        {
            return (voxels) =>
            {
                foreach (var voxel in voxels)
                {
                    if (voxel.Level != null && voxel.Level.NumLevel <= divideToLevel)
                        voxel.SetDirectionsToAdapt(true);
                }
            };
        }

        /// <summary>
        /// Only node 0 is tested, using the coordinate chosen by groundLevelNormal; when it lies at
        /// or below groundLevel, axis 2 is flagged whatever groundLevelNormal is.
        /// </summary>
        internal static Action<List<Insight.Octrees.CFDVoxel>> BoundaryLayerDivide(float groundLevel, int groundLevelNormal = 2)
        {
            return (voxels) =>
            {
                foreach (var voxel in voxels)
                {
                    if (voxel.Nodes[0].Position[groundLevelNormal] <= groundLevel)
                        voxel.DirectionsToAdapt[2] = true;
                }
            };
        }

        /// <summary>
        /// An axis is blocked only when all three hold: the voxel is deeper than
        /// backgroundDivideLevel, its node 0 lies at or below groundLevel, and it holds no
        /// contained objects. The direction argument does not affect the result.
        /// </summary>
        internal static Func<Insight.Octrees.CFDVoxel, int, bool> GroundLevelBoundaryLayerRestriction(float groundLevel = 0, int backgroundDivideLevel = 0, int groundLevelNormal = 2)
        {
            return (voxel, direction) =>
            {
                if (voxel.Level != null && voxel.Level.NumLevel > backgroundDivideLevel && voxel.Nodes[0].Position[groundLevelNormal] <= groundLevel)
                {
                    if (voxel.ContainedObjects == null || voxel.ContainedObjects.Count == 0)
                        return false;
                }
                return true;
            };
        }

        /// <summary>
        /// The minimum edge length is a sixteenth of the characteristic length, so a length of 2
        /// gives 0.125; each axis passing EdgeLengthOK is flagged, and no flag is cleared.
        /// </summary>
        internal static void SetAdaptionIfEdgesOK(Insight.Octrees.CFDVoxel voxel, int maxLevel, Inflow inflow)
        {
            float minL = (float)inflow.CharacteristicLength / 16;
            for (int i = 0; i < 3; i++)
            {
                if (voxel.EdgeLengthOK(i, maxLevel, minL))
                    voxel.DirectionsToAdapt[i] = true;
            }
        }

        /// <summary>
        /// Voxels with every edge at maxLevel are skipped. A voxel containing the release is
        /// refined directly. Any other voxel is measured against the jet axis and flagged either
        /// for lying near the outlet or for a large modelled velocity change across it.
        /// </summary>
        internal static Action<List<Insight.Octrees.CFDVoxel>> JetProfileDivide(Inflow release, int maxLevel, double maxD = 100, double minD = 0)
        {
            return (voxels) => 
            {
                if (voxels.Count > 0)
                {
                    Parallel.ForEach(Utilities.CreatePartitioner(voxels.Count, -1, 100), (part, loopState) =>
                    {
                        for (int j = part.Item1; j < part.Item2; j++)
                        {
                            Insight.Octrees.CFDVoxel v = voxels[j];
                            if (v.EdgeLevel != null && v.EdgeLevel.Any(e => e < maxLevel))
                            {
                                if (v.Contains(release))
                                {
                                    SetAdaptionIfEdgesOK(v, maxLevel, release);
                                }
                                else
                                {
                                    (double xc, double yc, double zc) = v.Root.FromGlobalToOctreeT(release.FlowSurface.Center);
                                    (double xn, double yn, double zn) = v.Root.FromGlobalToOctreeT(release.FlowSurface.Normal);
                                    // The normal is scaled to unit length so that the dot product
                                    // below gives a true distance along the axis; a zero normal is
                                    // left as it is.
                                    double xn2 = Math.Sqrt(xn * xn + yn * yn + zn * zn);
                                    if (xn2 > 0)
                                    {
                                        xn /= xn2;
                                        yn /= xn2;
                                        zn /= xn2;
                                    }

                                    double D = release.CharacteristicLength;

                                    double maxHorizontal = double.MinValue;
                                    double minHorizontal = double.MaxValue;
                                    double maxVertical = double.MinValue;
                                    double minVertical = double.MaxValue;

                                    // Samples the eight corner nodes plus the centre point,
                                    // recording the smallest and largest distance along the jet
                                    // axis (xParallel) and from it (xPerp).
                                    for (int i = 0; i < 9; ++i)
                                    {
                                        double x, y, z;
                                        if (i < 8)
                                        {
                                            x = v.Nodes[i].Position.X;
                                            y = v.Nodes[i].Position.Y;
                                            z = v.Nodes[i].Position.Z;
                                        }
                                        else
                                        {
                                            (x, y, z) = v.GetCenterPoint();
                                        }
                                        double dx = x - xc;
                                        double dy = y - yc;
                                        double dz = z - zc;
                                        double xParallel = dx * xn + dy * yn + dz * zn;
                                        double R = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                                        double xPerp = Math.Sqrt(R * R - xParallel * xParallel);

                                        if (xParallel < minVertical)
                                            minVertical = xParallel;

                                        if (xParallel > maxVertical)
                                            maxVertical = xParallel;

                                        if (xPerp < minHorizontal)
                                            minHorizontal = xPerp;

                                        if (xPerp > maxHorizontal)
                                            maxHorizontal = xPerp;
                                    }

                                    // With the defaults minD 0 and maxD 100, only voxels whose
                                    // furthest sample lies between 0 and 100 diameters downstream
                                    // are considered.
                                    if (maxVertical > minD * D && maxVertical < maxD * D)
                                    {   
                                        // Near the outlet: some sample is within half a diameter
                                        // of the axis, some sample is less than a quarter diameter
                                        // downstream, and some sample is downstream at all.
                                        if (minHorizontal <= 0.5 * D && minVertical < 0.25 * D && maxVertical > 0)
                                        {
                                            SetAdaptionIfEdgesOK(v, maxLevel, release);
                                        }
                                        else
                                        {
                                            // v1 pairs the smallest axial and radial distances and
                                            // v2 the largest, which may come from different
                                            // samples, so dv is the spread of modelled velocity
                                            // across the voxel.
                                            double v1 = GetJetVelocity(minVertical, minHorizontal, D);
                                            double v2 = GetJetVelocity(maxVertical, maxHorizontal, D);
                                            double dv = v1 - v2;
                                            for (int i = 0; i < 3; i++)
                                            {
                                                if (v.EdgeLevel[i] < maxLevel)
                                                {
                                                    // dx is the edge length relative to level 1: level 1
                                                    // gives 1, level 3 gives 0.25.
                                                    double dx = Utilities.IntegerPower(0.5, v.EdgeLevel[i] - 1);
                                                    double minD4;
                                                    if (maxLevel <= 3)
                                                        minD4 = 0.15;
                                                    else if (maxLevel == 4)
                                                        minD4 = 0.3;
                                                    else
                                                        minD4 = 0.5;
                                                    // Example: D 1, VoxelMaxSize 2 and maxLevel 4 give
                                                    // 0.3 / 2 = 0.15, so a level-2 edge (dx 0.5) is
                                                    // flagged only when dv exceeds 0.3.
                                                    double minVel = minD4 * D / v.Root.Settings.VoxelMaxSize;
                                                    if (dv * dx > minVel && v.EdgeLengthOK(i, maxLevel, (float)(D / 16)))
                                                        v.DirectionsToAdapt[i] = true;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
            };
        }

        /// <summary>
        /// Models the normalised jet speed at axial distance x and radial distance r. With D 1, xm
        /// is 5.8. At x 2.9, r 0, k1 is 0.5, um and Un are 1, and the result is 1. At x 11.6, r 0,
        /// um is 1 / 2 = 0.5, k1 is capped at 1, and the result is 0.5.
        /// </summary>
        internal static double GetJetVelocity(double x, double r, double D, double U0 = 1)
        {
            double K = 5.8; //regime specific constant
            double b = 0.1; //Semi-empirical expansion half-width. Ventilation flow simulator quotes a value of 0.086 for a regime. The is the high point for the RDG 2C/2D test case, with no other value above 0.09
            double x0 = 0.0 * D; //throw distance
            double xm = K * D + x0; //Potential core length (x1 in ventilation flow simulator, for fan in a room)
            // Inside the core length, points more than 0.6 diameters off the axis are given zero
            // speed.
            if (x < xm && r > 0.6 * D)
                return 0;

            //Velocity at xm;
            double um = (U0) / Math.Max((1 / K * ((x - x0)) / D), 1);
            // red is the radial distance relative to the axial distance, and Un falls off as a
            // Gaussian in red / b.
            double red = r / Math.Max(x, x0);
            double Un = (um) * Math.Exp(-0.693 * Utilities.IntegerPower(red / b, 2));
            // The result blends linearly from U0 at the outlet to Un at xm and beyond.
            double k1 = x / xm;
            if (k1 > 1) k1 = 1;
            return (((1 - k1) * (U0)) + k1 * Un);
        }

        /// <summary>
        /// Each voxel's centre is looked up in the other octree, and each axis on which the voxel
        /// found there has a shorter edge is flagged, so the mesh refines toward that octree's
        /// resolution. Centres that fall outside it are skipped.
        /// </summary>
        internal static Action<List<Insight.Octrees.CFDVoxel>> MatchVentilationOctreeDivide(Insight.Octrees.CFDOctree ventilationOctree)
        {
            return (voxels) =>
            {
                if (voxels.Count > 0)
                {
                    Parallel.ForEach(Utilities.CreatePartitioner(voxels.Count, -1, 100), (part, loopState) =>
                    {
                        for (int i = part.Item1; i < part.Item2; i++)
                        {
                            Insight.Octrees.CFDVoxel voxel = voxels[i];
                            Insight.Octrees.CFDVoxel containingVoxel = ventilationOctree.GetContainingVoxel((float)(0.5 * (voxel.MinPoint.X + voxel.MaxPoint.X)), (float)(0.5 * (voxel.MinPoint.Y + voxel.MaxPoint.Y)), (float)(0.5 * (voxel.MinPoint.Z + voxel.MaxPoint.Z)));
                            if (containingVoxel != null)
                            {
                                for (int j = 0; j < 3; j++)
                                {
                                   
                                    if (containingVoxel.GetEdgeLength(j) < voxel.GetEdgeLength(j))
                                    {
                                        voxel.DirectionsToAdapt[j] = true;
                                    }
                                }
                            }
                        }
                    });
                }
            };
        }

        /// <summary>
        /// Runs the functions in list order on the same list; later functions see the flags set by
        /// earlier ones and may overwrite them.
        /// </summary>
        internal static Action<List<Insight.Octrees.CFDVoxel>> CombinedFunctions(List<Action<List<Insight.Octrees.CFDVoxel>>> funcs)
        {
            return (voxels) =>
            {
                funcs.ForEach(f => f(voxels));
            };
        }

        internal static Action<List<Insight.Octrees.CFDVoxel>> CombinedFunctions(params Action<List<Insight.Octrees.CFDVoxel>>[] actions)
        {
            return CombinedFunctions(actions.ToList());
        }

        /// <summary>
        /// Only axes 0 and 2 are checked. A voxel is flagged on an axis when it lies wholly within
        /// the band of width 0.15 times cavityWallLength next to coordinate 0 or next to
        /// cavityWallLength. With length 1, a voxel spanning 0 to 0.125 or 0.875 to 1 qualifies,
        /// with 1e-6 allowed for rounding.
        /// </summary>
        internal static Action<List<Insight.Octrees.CFDVoxel>> WallOctreeDivide(float cavityWallLength)
        {
            float thickness = 0.15f * cavityWallLength;
            return (voxels) =>
            {
                foreach (var voxel in voxels)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (i != 1)
                            if (voxel.MaxPoint[i] <= thickness + 1e-6 || voxel.MinPoint[i] >= cavityWallLength - thickness - 1e-6)
                                voxel.DirectionsToAdapt[i] = true;
                    }
                }
            };
        }

        /// <summary>
        /// Blocks every axis of a voxel deeper than level 2 that has at least one node of type
        /// PlusKBoundary; the direction argument does not affect the result.
        /// </summary>
        internal static Func<Insight.Octrees.CFDVoxel, int, bool> SMCRestrict()
        {
            return (voxel, direction) => 
            {
                return !(voxel.Nodes.Any(n => n.IsNodeType(Insight.Octrees.NodeType.PlusKBoundary)) && voxel.Level.NumLevel > 2);
            };
        }

        /// <summary>
        /// The boxes are rebuilt on each call, scaled by multiples of cubeLength.
        /// </summary>
        internal static Action<List<Insight.Octrees.CFDVoxel>> SurfaceMountedCubeDivide(double cubeLength)
        {
            return (voxels) => 
            {
                BoundingBox domain1 = new BoundingBox(-3 * cubeLength, -1.5 * cubeLength, 0, 15 * cubeLength, 1.5 * cubeLength, 2 * cubeLength);
                BoundingBox domain2 = new BoundingBox(-3 * cubeLength, -1.5 * cubeLength, 0, 15 * cubeLength, 1.5 * cubeLength, 2 * cubeLength);
                BoundingBox domain3 = new BoundingBox(-15 * cubeLength, -1.5 * cubeLength, 0, 15 * cubeLength, 1.5 * cubeLength, 0.3 * cubeLength);
                foreach (var voxel in voxels)
                {
                    // A voxel qualifies only when both its min and max corners lie inside the box;
                    // a qualifying voxel is flagged on every axis except index 1.
                    if ((domain1.Contains(voxel.MaxPoint) && domain1.Contains(voxel.MinPoint)) || (domain2.Contains(voxel.MaxPoint) && domain2.Contains(voxel.MinPoint) && voxel.Level.NumLevel < 2))
                    {
                        voxel.SetDirectionsToAdapt(true);
                        voxel.DirectionsToAdapt[1] = false;
                    }
                }
            };
        }
    }

    #endregion OctreeDivideFunctions3
}
