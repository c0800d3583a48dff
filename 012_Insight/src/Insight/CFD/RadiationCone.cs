using Insight.Common;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Octrees;
using Insight.Rays;
using Insight.ViewModels;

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
    /// A cone containing rays which can be used to calculate incident heat flux at a surface 
    /// without the ray directions being defined relative to an origin voxel. Useful
    /// for computing heat flux at window/target locations
    /// </summary>
    class RadiationCone
    {
        /// <summary>
        /// The simulation this cone is defined for
        /// </summary>
        internal CFDSimulation Simulation { get; set; }

        /// <summary>
        /// The octree the rays of this cone are traced through
        /// </summary>
        internal RadiationOctree Octree { get; set; }

        /// <summary>
        /// The name of this cone
        /// </summary>
        internal string Name { get; set; }

        /// <summary>
        /// The origin of rays in this cone
        /// </summary>
        internal Point3D Origin { get; set; }

        /// <summary>
        /// The normalized direction of the cone
        /// </summary>
        internal Vector3D Direction { get; set; }

        /// <summary>
        /// The ray of the cone
        /// </summary>
        internal List<RadiationRay> Rays { get; set; }

        /// <summary>
        /// The incident heat flux
        /// </summary>
        internal double G { get; set; }

        /// <summary>
        /// The length of all rays in this cone
        /// </summary>
        internal double Length { get; set; }

        /// <summary>
        /// The entire viewing angle of the cone in degrees
        /// </summary>
        internal double ViewingAngle { get; set; }

        /// <summary>
        /// The radius of rays at the end of each ray defermined by the viewing angle
        /// (assuming cone is orthogonal)
        /// </summary>
        internal double CircleRadius { get; set; }

        /// <summary>
        /// Initializes the radiation cone with given parameters
        /// </summary>
        internal RadiationCone(CFDSimulation simulation, RadiationOctree octree, string name, Point3D p, Vector3D d, double viewingAngle, double length=100, int numRays=64)
            : this(simulation, octree, name, p.X, p.Y, p.Z, d.X, d.Y, d.Z, viewingAngle, length, numRays) { }

        /// <summary>
        /// Initializes the radiation cone with given parameters
        /// </summary>
        internal RadiationCone(CFDSimulation simulation, RadiationOctree octree, string name, Point3D p, double dx, double dy, double dz, double viewingAngle, double length=100, int numRays=64)
            : this(simulation, octree, name, p.X, p.Y, p.Z, dx, dy, dz, viewingAngle, length, numRays) { }
        
        /// <summary>
        /// Initializes the radiation cone with given parameters
        /// </summary>
        internal RadiationCone(CFDSimulation simulation, RadiationOctree octree, string name, double x, double y, double z, double dx, double dy, double dz, double viewingAngle, double length=100, int numRays=64)
        {
            // Direction is normalized once here; CalcIntensity uses its dot product with each ray
            // as a cosine, so it must keep unit length.
            Simulation = simulation;
            Octree = octree;
            Name = name;
            Origin = new Point3D(x, y, z);
            Direction = new Vector3D(dx, dy, dz);
            Direction.Normalize();
            ViewingAngle = viewingAngle;
            Length = length;

            // SetRays reads Origin, Direction, ViewingAngle, Length and Simulation, so it must run
            // after all of them are assigned.
            SetRays(numRays);
        }

        /// <summary>
        /// Sets the directions of rays in this cone
        /// </summary>
        private void SetRays(int numRays=64)
        {
            double halfAngle = Utilities.deg2rad(ViewingAngle) / 2.0;
            // The square root of the solid angle per ray serves as the angular spacing between
            // rays. For example, a cap of 1.84 sr with 64 rays gives sqrt(1.84/64) ≈ 0.17 rad, and
            // a half angle of 0.785 rad then gives round(4.63) = 5 elevation rings. At least 3
            // rings are always used.
            double ASa = Utilities.SphericalCapSolidAngle(halfAngle);

            //Angular spacing per ray
            double estimatedRaySolidAngle = Math.Sqrt(ASa / numRays);
            
            //Estimated resolution
            int resolution = (int)Math.Max(Math.Round(halfAngle / estimatedRaySolidAngle),3);
            double[] az;
            int azN;

            double elev, elev2;
            double dAz;
             
            var points = new List<Point3D>();
            var solidAngles = new List<double>();

            /*Consider the points on the sphere of radius 1, centered at the origin*/
            double[] ele = Utilities.linspace(0, halfAngle, resolution, true);
            // Each ring owns the band of solid angle between the midpoints to its neighbours. The
            // first band starts at the first ring and the last ends at the last ring, so the bands
            // telescope to the cap between the first and last elevations.
            for (int e = 0; e < ele.Length; e++)
            {
                elev = ele[e];
                elev2 = e == 0 ? elev : 0.5 * (ele[e] + ele[e - 1]);
                double dASa = Utilities.SphericalCapSolidAngle(e == ele.Length-1 ? elev : 0.5 * (ele[e] + ele[e + 1])) - Utilities.SphericalCapSolidAngle(elev2);

                // The azimuth count grows with ring circumference so neighbouring rays stay about
                // one spacing apart. For example, sin(elev) = 0.38 gives round(2π·0.38/0.17) = 14.
                // It never drops below 1.
                azN = ((int)Math.Max(Math.Round(2 * Math.PI * Math.Sin(elev) / estimatedRaySolidAngle), 1));
                az = Utilities.linspace(0, 2.0*Math.PI, azN + 1, false);
                // The band is shared equally among the points on the ring, so their weights sum to
                // the band.
                dAz = dASa / az.Length;
                foreach (double azm in az)
                {
                    points.Add(Utilities.sph2cart(azm, elev, Length));
                    solidAngles.Add(dAz);
                }
            }

            /*Reference these points to the cone location and direction*/
            Transformation xform = new Transformation();
            // The points were built about the Z axis at the world origin, at radius Length. This
            // maps them onto the cone's origin and direction before the ray vectors are taken.
            xform.ChangeBasis(new Plane(Origin, Direction), new Plane(Point3D.Origin, Vector3D.AxisZ));
            points.ForEach(p => p.TransformBy(xform));

            List<Vector3D> v = points.Select(p => Vector3D.Subtract(p, Origin)).ToList();

            this.Rays = new List<RadiationRay>(v.Count);

            var octree = Simulation.Octree;
            double d;
            RadiationRay r;

            // Ray coordinates are in the frame of Simulation.Octree, which is the same frame
            // GetEntities uses when drawing rays.
            var OCoordN = octree.FromGlobalToOctree(Origin);

            for (int i = 0; i < v.Count; i++)
            {
                // Each ray starts where RayIntersection places it along v and ends at the cone
                // origin, so IEnd is the intensity arriving at the origin.
                d = Geometry.Geometry.RayIntersection(Origin, v[i], true);
                r = new RadiationRay(octree.FromGlobalToOctree(Origin + d*v[i]),OCoordN)
                {
                    SolidAngle = solidAngles[i]
                };
                Rays.Add(r);
            }
        }

        /// <summary>
        /// Calculates the intersections of all rays with the octree
        /// </summary>
        internal void CalcRayIntersections()
        {
            for (int i = 0; i < Rays.Count; i++) Rays[i].CalcIntersections(Octree);
        }

        /// <summary>
        /// Computes the incident heat flux for the cone based on the cosine weighted average of ray intensity
        /// </summary>
        internal void CalcIntensity(bool multiband = true)
        {
            for (int i = 0; i < Rays.Count; i++) Rays[i].CalculateIntensity(Octree, multiband);

            // A ray's Direction is End − Start with magnitude Length, so dividing by Length turns
            // the dot product into a cosine. The minus sign makes rays arriving from the side the
            // cone faces positive; rays from behind contribute 0.
            G = Rays.Sum(r => r.IEnd*r.SolidAngle*Math.Max(-(r.Direction.Item1*Direction.X + r.Direction.Item2*Direction.Y + r.Direction.Item3*Direction.Z),0)/r.Length);
        }

        /// <summary>
        /// Displays all rays that have been cast for this cone
        /// </summary>
        internal void Show(Color color, bool includeCone=true, bool includeRays=false)
        {
            AppViewModel.Viewport.AddRemoveEntities(GetEntities(color,includeCone,includeRays), true);
        }

        /// <summary>
        /// Gets the entities representing this cone
        /// </summary>
        /// <param name="color">The color of the returned entities</param>
        /// <param name="includeCone">If true, an entity for this cone is returned</param>
        /// <param name="includeRays">If true, entities for each ray are returned</param>
        internal List<Entity> GetEntities(Color color, bool includeCone=true, bool includeRays=false)
        {
            List<Entity> entities = new List<Entity>();

            if (includeCone)
            {
                Solid sphere = Solid.CreateSphere(Length, 30, 30);
                sphere.Translate(Origin.X, Origin.Y, Origin.Z);

                // The cone is made 10% longer than the sphere radius so its flat base lies outside
                // the sphere, and the intersection leaves a spherical cap at the ray length. For
                // example, Length 100 and a 90° viewing angle give h = 110 and a base radius of
                // 110.
                double h = 1.1 * Length;
                Solid cone = Solid.CreateCone(0, h * Math.Tan(Utilities.deg2rad(ViewingAngle / 2)), Origin, Origin + Direction * h, 30);
                // Only the first solid of the boolean result is kept; an empty result throws here.
                cone = Solid.Intersection(cone, sphere)[0];

                entities.Add(cone);
            }

            if (includeRays)
            {
                entities.AddRange(Rays.Select(ray => ray.GetEntity(Simulation.Octree, color, 2)));
            }

            entities.ForEach(e =>
            {
                // Alpha 100 makes every returned entity translucent in the given colour, rays
                // included.
                e.Color = Color.FromArgb(100, color);
                e.ColorMethod = colorMethodType.byEntity;
            });
            return entities;
        }
    }
}
