using Insight.ViewModels;
using Insight.Common;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.Rays;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using Math = System.Math;
using Color = System.Drawing.Color;

namespace Insight.CFD
{
    /// <summary>
    /// A radiation sphere can be used to calculate the incident heat flux at a given cell center or point
    /// inside an octree.
    /// </summary>
    class RadiationSphere
    {
        /// <summary>
        /// The simulation this sphere is defined for
        /// </summary>
        internal CFDSimulation Simulation { get; set; }

        /// <summary>
        /// The octree the rays of this sphere are traced through
        /// </summary>
        internal RadiationOctree Octree { get; set; }

        /// <summary>
        /// The location from which rays are projected
        /// </summary>
        internal (float, float, float) Location { get; set; }

        /// <summary>
        /// The rays that compose this sphere
        /// </summary>
        internal List<RadiationRay> Rays { get; set; }

        /// <summary>
        /// The incident heat flux
        /// </summary>
        internal double G { get; set; }

        /// <summary>
        /// The distance to ending points of the rays
        /// </summary>
        internal double Radius { get; set; }

        /// <summary>
        /// The voxel containing the center point of the sphere
        /// </summary>
        internal RadiationVoxel Voxel { get; set; }

        /// <summary>
        /// The level at which to stop traversal
        /// </summary>
        internal int MaxLevel { get; set; }

        /// <summary>
        /// For performance reasons, the original vector directions of each ray are cached
        /// so distances do not need to be recalulated in rotation
        /// </summary>
        private double[,] OriginalVectors { get; set; }

        /// <summary>
        /// When true, walls in the host voxel will be ignored. Useful when this sphere represents a thermocouple
        /// protected by a metal wall
        /// </summary>
        internal bool IgnoreWallInHostVoxel { get; set; }

        /// <summary>
        /// Initialize a new radiation sphere with given location and number of rays
        /// </summary>
        internal RadiationSphere(Point3F location, CFDSimulation simulation, RadiationOctree octree, int numRays=64, int maxLevel=1000) : this(location.X,location.Y,location.Z,simulation,octree,numRays,maxLevel) { }

        /// <summary>
        /// Initialize a new radiation sphere with given location and number of points
        /// </summary>
        internal RadiationSphere(float x, float y, float z, CFDSimulation simulation, RadiationOctree octree, int numRays=64, int maxLevel=1000)
        {
            Simulation = simulation;
            Octree = octree;
            Location = (x, y, z);
            MaxLevel = maxLevel;
            // The voxel lookup stops at MaxLevel, the same limit used later for traversal.
            Voxel = Octree.GetContainingVoxel(Location.Item1, Location.Item2, Location.Item3, MaxLevel);
            SetRays(numRays);
        }

        /// <summary>
        /// Sets the rays for this sphere
        /// </summary>
        private void SetRays(int numRays=64)
        {
            var r = Utilities.EquallySpacedPointsOnSphere(numRays,1000);
            var p = r.Item1;
            var solidAngles = r.Item2;

            // Each ray starts at Location + d and ends at Location, so rays travel inward and IEnd
            // is the intensity arriving at the centre.
            this.Rays = p.Select(d => new RadiationRay((Location.Item1 + d.X, Location.Item2 + d.Y, Location.Item3 + d.Z), (Location.Item1, Location.Item2, Location.Item3))).ToList();
            for (int i = 0; i < Rays.Count; i++) Rays[i].SolidAngle = solidAngles[i];

            // DirectionReversed equals the original offset d. SetFocalPoint always rotates from
            // these cached vectors, so repeated calls never compound rotations.
            OriginalVectors = new double[Rays.Count, 3];
            for (int i = 0; i < Rays.Count; i++)
            {
                OriginalVectors[i,0] = Rays[i].DirectionReversed.Item1;
                OriginalVectors[i,1] = Rays[i].DirectionReversed.Item2;
                OriginalVectors[i,2] = Rays[i].DirectionReversed.Item3;
            }
        }

        /// <summary>
        /// Computes the incident heat flux for the sphere based on the sum of intensity of each ray scaled by its solid angle
        /// </summary>
        internal void CalcIntensity(bool multiband=true)
        {
            for (int i = 0; i < Rays.Count; i++)
            {
                // Intersections are recomputed on every call, so moving the sphere with
                // SetLocation or SetFocalPoint needs no separate traversal step.
                Rays[i].CalcIntersections(Octree,MaxLevel);
                Rays[i].CalculateIntensity(Octree, multiband, IgnoreWallInHostVoxel);
            }

            G = Rays.Sum(r => r.IEnd * r.SolidAngle);
        }

        internal double CalcSurfaceIntensity(Vector3D v) => CalcSurfaceIntensity(v.X, v.Y, v.Z);

        internal double CalcSurfaceIntensity((double,double,double) v) => CalcSurfaceIntensity(v.Item1, v.Item2, v.Item3);

        internal double CalcSurfaceIntensity(double nx, double ny, double nz)
        {
            // A zero normal gives NaN components and a NaN result.
            double mag = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            nx = nx / mag;
            ny = ny / mag;
            nz = nz / mag;
            double d;
            RadiationRay ray;
            double I = 0;
            // Rays arriving from behind the surface have their IEnd cleared. After this call, G
            // and any call with another normal are only valid once CalcIntensity has run again.
            for (int i = 0; i < Rays.Count; i++)
            {
                ray = Rays[i];
                d = ray.Direction.Item1 * nx + ray.Direction.Item2 * ny + ray.Direction.Item3 * nz;
                // A negative dot product means the ray travels against the normal, i.e. it arrives
                // from the side the normal faces; -d/Length is the cosine of that angle.
                if (d < 0)
                {
                    I += ray.IEnd * ray.SolidAngle * -d / ray.Length;
                }
                else ray.IEnd = 0;
            }
            return I;
        }

        /// <summary>
        /// Sets a new location for the sphere
        /// </summary>
        internal void SetLocation(RadiationNode node) => SetLocation(node.Position);
        internal void SetLocation(CFDNode node) => SetLocation(node.Position);
        internal void SetLocation(Point3F newLocation) => SetLocation(newLocation.X, newLocation.Y, newLocation.Z);
        internal void SetLocation(float x, float y, float z)
        {
            this.Location = (x, y, z);
            Voxel = Octree.GetContainingVoxel(x, y, z, MaxLevel);
            // Only the end points move. Directions are kept, Start is rebuilt one direction vector
            // behind the new End, and IEnd stays cleared until the next CalcIntensity.
            foreach (var z2 in Rays)
            {
                z2.IEnd = 0;
                z2.EndVoxel = Voxel;
                z2.End = (Location.Item1, Location.Item2, Location.Item3);
                z2.Start = (z2.End.Item1 - z2.Direction.Item1, z2.End.Item2 - z2.Direction.Item2, z2.End.Item3 - z2.Direction.Item3);
            }
        }

        /// <summary>
        /// Sets a new focal point for this sphere - i.e. rotates the rays such that the sphere becomes a cone
        /// </summary>
        internal void SetFocalPoint()
        {
            var r = Octree.GetFocalPoint();
            double focalX = r.Item1;
            double focalY = r.Item2;
            double focalZ = r.Item3;
            SetFocalPoint(focalX, focalY, focalZ);
        }

        /// <summary>
        /// Sets the focal point of this sphere
        /// </summary>
        internal void SetFocalPoint(double px, double py, double pz)
        {
            /*Define the new direction for all rays*/
            double dx = (px - Location.Item1);
            double dy = (py - Location.Item2);
            double dz = (pz - Location.Item3);
            double d = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            // A focal point at the sphere location leaves the rays unchanged.
            if (d == 0) return;

            /*Rotation matrix to rotate the unit vector of each ray to be in the correct direction*/
            double ux = OriginalVectors[0, 0];
            // The matrix rotates the first ray's original vector onto the focal direction.
            // Applying the same matrix to every ray keeps their relative spacing.
            double uy = OriginalVectors[0, 1];
            double uz = OriginalVectors[0, 2];
            double u = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            double[,] m = Utilities.RotationMatrix(
                            ux / u, uy / u, uz / u,
                            dx / d, dy / d, dz / d);
            double x, y, z;
            RadiationRay ray;
            for (int i = 0; i < Rays.Count; i++)
            {
                ray = Rays[i];
                (double, double, double) r = Utilities.RotateVector(OriginalVectors[i, 0], OriginalVectors[i, 1], OriginalVectors[i, 2], m);
                x = r.Item1; y = r.Item2; z = r.Item3;
                ray.DirectionReversed = (x, y, z);
                ray.Direction = (-x, -y, -z);
                // Rotation keeps each vector's magnitude, so Length and SolidAngle stay valid and
                // End is unchanged.
                ray.Start = (ray.End.Item1 + x, ray.End.Item2 + y, ray.End.Item3 + z);
            }
        }
        
        /// <summary>
        /// Displays this sphere in the viewport with the rays colored
        /// </summary>
        internal void Show(System.Windows.Media.Color color, bool includeRays = false) => Show(Utilities.ColorConversion(color), includeRays);

        /// <summary>
        /// Displays this sphere in the viewport with the rays colored
        /// </summary>
        internal void Show(Color color, bool includeRays = false)
        {
            AppViewModel.Viewport.AddRemoveEntities(GetEntities(color, includeRays), true);
        }

        internal List<Entity> GetEntities(Color color, bool includeRays=false)
        {
            List<Entity> entities = new List<Entity>();

            // Draws a marker sphere of radius 0.1 at the location, converted from octree to global
            // coordinates.
            var m = Mesh.CreateSphere(0.1, 8, 8);
            var p = Simulation.Octree.FromOctreeToGlobal(Location.Item1, Location.Item2, Location.Item3);
            m.Translate(p.X, p.Y, p.Z);
            entities.Add(m);
            
            /*The first ray has an intensity of zero - never changes - so make it white*/
            if (includeRays)
            {
                // Rays[0] is indexed directly, so this needs at least one ray.
                entities.Add(Rays[0].GetEntity(Simulation.Octree, Color.White));
                entities.AddRange(Rays.GetRange(1, Rays.Count - 1).Select(ray => ray.GetEntity(Simulation.Octree, color)));
            }

            entities.ForEach(e => { e.ColorMethod = colorMethodType.byEntity; });
            return entities;
        }

        /// <summary>
        /// The incident flux in kW/m2
        /// </summary>
        public override string ToString() => (0.001*G).ToString() + " kW/m2";
    }
}
