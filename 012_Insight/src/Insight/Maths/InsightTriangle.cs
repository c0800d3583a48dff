using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using Insight.Common;
using static Insight.Common.Utilities;
using Insight.ViewModels;
using System.Linq;
using Point3D = devDept.Geometry.Point3D;
using static Insight.ViewModels.AppViewModel;
using System.Drawing;


namespace Insight.Maths
{
    /// <summary>
    /// This class represents a triangular face of an insight stl mesh. Insight
    /// IndexeTriangles are subclasses of Eyeshot's SmoothTriangle class.
    /// </summary>
    public class InsightTriangle : SmoothTriangle
    {
        private Point3D P0;
        private Point3D P1;
        private Point3D P2;

        /// <summary>
        /// The mesh this surface belongs to
        /// </summary>
        internal InsightMesh Mesh { get; set; }

        
        /// <summary>
        /// The triangle's index in the list of triangles of the pipe's mesh
        /// </summary>
        internal int Index { get; set; }
        
        
        /// <summary>
        /// Flag that indicates whether a triangle has been visited or not.
        /// </summary>
        internal bool Flag { get; set; }
        
        /// <summary>
        /// Default constructor
        /// </summary>
        internal InsightTriangle() { }
        
        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="V1">The first vertex's index</param>
        /// <param name="V2">The second vertex's index</param>
        /// <param name="V3">The third vertex's index</param>
        internal InsightTriangle(int V1, int V2, int V3): base(V1, V2, V3) { }


        /// <summary>
        /// Creates an InsightTrinagle out of a regular indexed triangle
        /// </summary>
        /// <param name="another">The parent indexed triangle</param>
        internal InsightTriangle(IndexTriangle another):
            base(another.V1, another.V2, another.V3)
        { }
        
        /// <summary>
        /// Show a triangle 
        /// </summary>
        /// <param name="color">The color</param>
        internal void Show(System.Drawing.Color color)
        {
            AppViewModel.Viewport.AddEntity(GetEntity(color), true);
        }

        /// <summary>
        /// Show a set of triangles
        /// </summary>
        /// <param name="triangles">The list of triangles</param>
        /// <param name="color">The color</param>
        internal static void Show(List<InsightTriangle> triangles, System.Drawing.Color color)
        {
            List<Entity> entities = triangles.Select(t => t.GetEntity(color)).ToList();
            AppViewModel.Viewport.AddEntities(entities, true);
        }

        /// <summary>
        /// Sets the private points after the mesh's nodes have changed
        /// </summary>
        internal void SetPoints()
        {
            P0 = Mesh.Vertices[V1];
            P1 = Mesh.Vertices[V2];
            P2 = Mesh.Vertices[V3];
        }

        /// <summary>
        /// Gets the triangle's three vertices' coordinates
        /// </summary>
        /// <returns>The triangle's points as a tuple</returns>
        internal (Point3D p0, Point3D p1, Point3D p2) GetPoints()
        {
            return (P0, P1, P2);
        }

        /// <summary>
        /// Gets the first point
        /// </summary>
        /// <returns>The first point</returns>
        internal Point3D GetPoint()
        {
            return P0;
        }

        
        /// <summary>
        /// Calculates the maximum z value among the three points for this triangle
        /// </summary>
        /// <returns>The max z value</returns>
        internal double MaxZ()
        {
            return Utilities.Max3(P0.Z, P1.Z, P2.Z);
        }

        /// <summary>
        /// Gets the eyeshot entity for this triangle
        /// </summary>
        /// <param name="color">The color</param>
        /// <returns>An eyeshot triangle</returns>
        internal Entity GetEntity(System.Drawing.Color color)
        {
            return new Triangle(P0.X, P0.Y, P0.Z, P1.X, P1.Y, P1.Z, P2.X, P2.Y, P2.Z)
            { ColorMethod = colorMethodType.byEntity, Color = color };
        }

        /// <summary>
        /// Gets the normal vector of this triangle.
        /// </summary>
        /// <param name="normalize">Whether or not to normalize the result</param>
        /// <returns></returns>
        internal Vector3D GetNormal(bool normalize = false)
        {
            return CrossProduct(P0, P1, P2, normalize);
        }

        /// <summary>
        /// Gets the normal of a triangle as a tuple
        /// </summary>
        /// <param name="normalize">Whether or not to normalize the normal</param>
        /// <returns>The normal of the triangle as a tuple</returns>
        internal (double nx, double ny, double nz) GetNormalT(bool normalize = false)
        {
            return CrossProductT(P0, P1, P2, normalize);
        }

        /// <summary>
        /// Gets the approximate projected area of this face given a viewing axis vector
        /// </summary>
        /// <param name="viewingAxisUnitVector">The viewing axis unit vector</param>
        /// <returns>The approximate area</returns>
        internal double GetApparentArea(Vector3D viewingAxisUnitVector)
        {
            var (nx, ny, nz) = GetNormalT(false);
            var dotProduct = nx * viewingAxisUnitVector.X + ny * viewingAxisUnitVector.Y +
                nz * viewingAxisUnitVector.Z;
            if (dotProduct < 0) dotProduct = -dotProduct;
            return 0.5 * dotProduct;
        }

        /// <summary>
        /// Gets the area of this triangle
        /// </summary>
        /// <returns>The area of this triangle</returns>
        internal double Area()
        {
            var (nx, ny, nz) = GetNormalT(false);
            return 0.5 * Math.Sqrt(nx * nx + ny * ny + nz * nz);
        }

        /// <summary>
        /// Reverses this triangle's direction
        /// </summary>
        internal void ReverseTriangle()
        {
            var temp = V2;
            V2 = V3;
            V3 = temp;
            SetPoints();
        }

        /// <summary>
        /// Gets the global coordinates of the centroid of the triangle
        /// </summary>
        /// <returns>A value tuple of the centroid's x, y, z coordinates</returns>
        public (double x, double y, double z) GetCentroid()
        {
            return ((P0.X + P1.X + P2.X) / 3, (P0.Y + P1.Y + P2.Y) / 3, (P0.Z + P1.Z + P2.Z) / 3);
        }

        /// <summary>
        /// Gets the rotated centroid's coordinates
        /// </summary>
        /// <param name="angleFromX">The rotation angle with respect of the x axis</param>
        /// <returns>The centroid's coordinates rotated by the given amount</returns>
        public (double x, double y, double z) GetCentroidRotated(double angleFromX)
        {
            var (px, py, pz) = GetCentroid();
            return FromGlobalToOctreeT(px, py, pz, deg2rad(angleFromX));
        }

        /// <summary>
        /// An interface for the explicit distance calculator between the triangle and a point.
        /// Calculates the distance between the given triangle and the given point
        /// </summary>
        /// <param name="p">The reference point</param>
        /// <returns>The distance between the given object and reference point</returns>
        internal double DistanceToPoint(Point3D p)
        {
            return DistanceToPoint(p.X, p.Y, p.Z);
        }

        /// <summary>
        /// An interface for the explicit distance calculator between the triangle and a point.
        /// Calculates the distance between the given triangle and the given point
        /// </summary>
        /// <param name="p">The reference Point3F</param>
        /// <returns>The distance between the given object and reference point</returns>
        internal double DistanceToPoint(Point3F p)
        {
            return DistanceToPoint(p.X, p.Y, p.Z);
        }

        
        /// <summary>
        /// Calculates the distance between the given triangle and the given point
        /// </summary>
        /// <param name="px">The reference point x value</param>
        /// <param name="py">The reference point y value</param>
        /// <param name="pz">The reference point z value</param>
        /// <returns>The distance between the given object and reference point</returns>
        internal double DistanceToPoint(double px, double py, double pz)
        {
            (double X, double Y, double Z) a = (P1.X - P0.X, P1.Y - P0.Y, P1.Z - P0.Z);
            (double X, double Y, double Z) b = (P2.X - P0.X, P2.Y - P0.Y, P2.Z - P0.Z);
            (double X, double Y, double Z) c = (P0.X - px, P0.Y - py, P0.Z - pz);
            double d = DotProduct(a, a);
            double e = DotProduct(a, b);
            double f = DotProduct(b, b);
            double g = DotProduct(a, c);
            double h = DotProduct(b, c);
            double det = d * f - e * e;
            double u = e * h - f * g;
            double v = e * g - d * h;
            if (det == 0) return double.MaxValue;
            if (u + v <= det)
            {
                if (u < 0)
                {
                    if (v < 0)
                    {
                        if (g < 0)
                        {
                            u = -g / d;
                            v = 0;
                        }
                        else
                        {
                            u = 0;
                            v = -h / f;
                        }
                    }
                    else
                    {
                        u = 0;
                        v = -h / f;
                    }
                }
                else
                {
                    if (v < 0)
                    {
                        u = -g / d;
                        v = 0;
                    }
                    else
                    {
                        double invDet = 1 / det;
                        u *= invDet;
                        v *= invDet;
                    }
                }
            }
            else
            {
                if (u < 0)
                {
                    double b0 = e + g;
                    double b1 = f + h;
                    if (b1 > b0)
                    {
                        double numer = b1 - b0;
                        double denom = d - 2 * e + f;
                        u = numer / denom;
                        v = 1 - u;
                    }
                    else
                    {
                        v = -h / f;
                        u = 0;
                    }
                }
                else
                {
                    if (v < 0)
                    {
                        if (d + g > e + h)
                        {
                            double numer = f + h - e - g;
                            double denom = d - 2 * e + f;
                            u = numer / denom;
                            v = 1 - u;
                        }
                        else
                        {
                            u = -g / d;
                            v = 0;
                        }
                    }
                    else
                    {
                        double numer = f + h - e - g;
                        double denom = d - 2 * e + f;
                        u = numer / denom;
                        v = 1 - u;
                    }
                }
            }

            if (u < 0) u = 0;
            if (v < 0) v = 0;
            if (u > 1) u = 1;
            if (v > 1) v = 1;
            (double X, double Y, double Z) closest = (P0.X + u * a.X + v * b.X, P0.Y + u * a.Y + v * b.Y, P0.Z + u * a.Z + v * b.Z);
            return System.Math.Sqrt(Squared(closest.X - px) + Squared(closest.Y - py) +
                Squared(closest.Z - pz));
        }

        /// <summary>
        /// Checks if this triangle shares a vertex with another triangle
        /// </summary>
        /// <param name="another">Another triangle</param>
        /// <returns>Whether or not this triangle shares a vertex with the given one</returns>
        internal bool IsConnectedTo(InsightTriangle another)
        {
            return V1 == another.V1 || V1 == another.V2 || V1 == another.V3 ||
                V2 == another.V1 || V2 == another.V2 || V2 == another.V3 ||
                V3 == another.V1 || V3 == another.V2 || V3 == another.V3; 
        }

        /// <summary>
        /// Gets the minimum value of this triangle given a certain direction
        /// </summary>
        /// <param name="direction">0 for minimum x, 1 for minimum y and 2 for minimum z value</param>
        /// <returns>Minimum value</returns>
        internal double GetMinBound(int direction)
        {
            if (direction == 0) return Utilities.Min3(P0.X, P1.X, P2.X);
            else if(direction == 1) return Utilities.Min3(P0.Y, P1.Y, P2.Y);
            else return Utilities.Min3(P0.Z, P1.Z, P2.Z);
        }

        /// <summary>
        /// Gets the maximum value of this triangle given a certain direction
        /// </summary>
        /// <param name="direction">0 for maximum x, 1 for maximum y and 2 for maximum z value</param>
        /// <returns>Maximum value</returns>
        internal double GetMaxBound(int direction)
        {
            if (direction == 0) return Utilities.Max3(P0.X, P1.X, P2.X);
            else if (direction == 1) return Utilities.Max3(P0.Y, P1.Y, P2.Y);
            else return Utilities.Max3(P0.Z, P1.Z, P2.Z);
        }

        /// <summary>
        /// Gets the actual bounding box of this triangle
        /// </summary>
        /// <returns>A 6-dimensional value tuple consisting of xmin, xmax, ymin, ymax, zmin and zmax values</returns>
        internal (double xmin, double xmax, double ymin, double ymax,
            double zmin, double zmax) GetBoundingBox()
        {
            return (Utilities.Min3(P0.X, P1.X, P2.X), Utilities.Max3(P0.X, P1.X, P2.X),
                Utilities.Min3(P0.Y, P1.Y, P2.Y), Utilities.Max3(P0.Y, P1.Y, P2.Y),
                Utilities.Min3(P0.Z, P1.Z, P2.Z), Utilities.Max3(P0.Z, P1.Z, P2.Z));
        }

        /// <summary>
        /// Gets a 6-dimensional tuple containing the rotated vertices wrt the z axis by the given angle.
        /// </summary>
        /// <param name="angleFromX">The rotation angle</param>
        /// <returns>Rotated vertices</returns>
        internal (double v1x, double v2x, double v3x, double v1y, 
            double v2y, double v3y) GetRotatedVertices(double angleFromX)
        {
            double sin = Math.Sin(deg2rad(angleFromX));
            double cos = Math.Cos(deg2rad(angleFromX));
            double v1x = P0.X * cos + P0.Y * sin;
            double v2x = P1.X * cos + P1.Y * sin;
            double v3x = P2.X * cos + P2.Y * sin;
            double v1y = -P0.X * sin + P0.Y * cos;
            double v2y = -P1.X * sin + P1.Y * cos;
            double v3y = -P2.X * sin + P2.Y * cos;
            return (v1x, v2x, v3x, v1y, v2y, v3y);
        }

        /// <summary>
        /// Gets the bounding box of this triangle in the rotated octree system
        /// </summary>
        /// <param name="angleFromX">The rotation angle with respect of the (global) x axis</param>
        /// <returns>The bounding box</returns>
        internal (double xmin, double xmax, double ymin, double ymax,
            double zmin, double zmax) GetOctreeBoundingBox(double angleFromX)
        {
            var (v1x, v2x, v3x, v1y, v2y, v3y) = GetRotatedVertices(angleFromX);
            double maxx, minx;
            if (v1x > v2x) { maxx = v1x; minx = v2x; }
            else { maxx = v2x; minx = v1x; }
            if (v3x > maxx) maxx = v3x; 
            if (v3x < minx) minx = v3x;
            double maxy, miny;
            if (v1y > v2y) { maxy = v1y; miny = v2y; }
            else { maxy = v2y; miny = v1y; };
            if (v3y > maxy) maxy = v3y;
            if (v3y < miny) miny = v3y;
            return (minx, maxx, miny, maxy, GetMinBound(2), GetMaxBound(2));
            
        }

        /// <summary>
        /// Gets the minimum value for this triangle in the rotated octree system
        /// </summary>
        /// <param name="direction">0 for x, 1 for y and 2 for z (which is rotation independent)</param>
        /// <param name="angleFromX">The rotation angle with respect of the (global) x axis</param>
        /// <returns>The minimum value</returns>
        internal double GetOctreeMin(int direction, double angleFromX)
        {
            if(direction == 2) return GetMinBound(2);
            var (v1x, v2x, v3x, v1y, v2y, v3y) = GetRotatedVertices(angleFromX);
            if (direction == 0) return Min3(v1x, v2x, v3x);
            else return Min3(v1y, v2y, v3y);
        }

        /// <summary>
        /// Gets the maximum value for this triangle in the rotated octree system
        /// </summary>
        /// <param name="direction">0 for x, 1 for y and 2 for z (which is rotation independent)</param>
        /// <param name="angleFromX">The rotation angle with respect of the (global) x axis</param>
        /// <returns>The maximum value</returns>
        internal double GetOctreeMax(int direction, double angleFromX)
        {
            if (direction == 2) return GetMaxBound(2);
            var (v1x, v2x, v3x, v1y, v2y, v3y) = GetRotatedVertices(angleFromX);
            if (direction == 0) return Max3(v1x, v2x, v3x);
            else return Max3(v1y, v2y, v3y);
        }

        /// <summary>
        /// Overrides equals method to include a type compatibility check
        /// </summary>
        /// <param name="obj">An object</param>
        /// <returns>Whether or not the objects are equal</returns>
        public override bool Equals(object obj)
        {
            var triangle = obj as InsightTriangle;
            return triangle != null &&
                   triangle.Mesh == Mesh &&
                   base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Checks if a ray with a given origin and a given direction intersects this triangle
        /// </summary>
        /// <param name="p">The ray's origin</param>
        /// <param name="D">The ray's direction</param>
        /// <returns>Whether or not the ray intersects this triangle</returns>
        internal bool IntersectsRay(Point3D p, Vector3D D, bool infiniteRay = false, bool includeEdges = false)
        {
            double t;
            return IntersectsRay(p, D, out t, infiniteRay, includeEdges);
        }

        /// <summary>
        /// Checks if a ray with a given origin and a given direction intersects this triangle by
        /// considering a potential distance t
        /// </summary>
        /// <param name="p">The ray's origin</param>
        /// <param name="D">The ray's direction</param>
        /// <param name="t">Distance to the triangle</param>
        /// <returns>Whether or not the ray intersects this triangle</returns>
        internal bool IntersectsRay(Point3D p, Vector3D D, out double t, bool infiniteRay = false, 
            bool includeEdges = false)
        {
            return IntersectsRay(p.X, p.Y, p.Z, D.X, D.Y, D.Z, out t, infiniteRay, includeEdges);
        }

        /// <summary>
        /// Checks if a ray with a given origin and a given direction intersects this triangle
        /// </summary>
        /// <param name="px">The ray's origin's x value</param>
        /// <param name="py">The ray's origin's y value</param>
        /// <param name="pz">The ray's origin's z value</param>
        /// <param name="Dx">The ray's direction's x value</param>
        /// <param name="Dy">The ray's direction's y value</param>
        /// <param name="Dz">The ray's direction's z value</param>
        /// <returns>Whether or not the ray intersects this triangle</returns>
        internal bool IntersectsRay(double px, double py, double pz, double Dx, double Dy, double Dz,
            bool infiniteRay = false, bool includeEdges = false)
        {
            double t;
            return IntersectsRay(px, py, pz, Dx, Dy, Dz, out t, infiniteRay, includeEdges);
        }


        /// <summary>
        /// Checks if a ray with a given origin and a given direction intersects this triangle by
        /// considering a potential distance t
        /// </summary>
        /// <param name="px">The ray's origin's x value</param>
        /// <param name="py">The ray's origin's y value</param>
        /// <param name="pz">The ray's origin's z value</param>
        /// <param name="Dx">The ray's direction's x value</param>
        /// <param name="Dy">The ray's direction's y value</param>
        /// <param name="Dz">The ray's direction's z value</param>
        /// <param name="t">Distance to the triangle</param>
        /// <param name="includeEdges">Whether or not to include the case where the samle ray passes exactly
        /// on the edge between two triangles.</param>
        /// <returns>Whether or not the ray intersects this triangle</returns>
        internal bool IntersectsRay(double px, double py, double pz, double Dx, double Dy, double Dz, 
            out double t, bool infiniteRay = false, bool includeEdges = false)
        {
            double _epsilon = 1e-12;
            t = double.MaxValue;
            var E1x = P1.X - P0.X;
            var E1y = P1.Y - P0.Y;
            var E1z = P1.Z - P0.Z;
            var E2x = P2.X - P0.X;
            var E2y = P2.Y - P0.Y;
            var E2z = P2.Z - P0.Z;
            var Tx = px - P0.X;
            var Ty = py - P0.Y;
            var Tz = pz - P0.Z;
            var (Px, Py, Pz) = CrossProductT(Dx, Dy, Dz, E2x, E2y, E2z);
            var det = DotProduct(Px, Py, Pz, E1x, E1y, E1z);
            if (det > -_epsilon && det < _epsilon) return false;
            var u = DotProduct(Tx, Ty, Tz, Px, Py, Pz) / det;
            if(includeEdges ? u < 0 || u > 1 : u <= 0 || u >= 1) return false;
            var (Qx, Qy, Qz) = CrossProductT(Tx, Ty, Tz, E1x, E1y, E1z);
            var v = DotProduct(Qx, Qy, Qz, Dx, Dy, Dz) / det;
            if (includeEdges ? v < 0 || u + v > 1 : v <= 0 || u + v >= 1) return false;
            t = DotProduct(Qx, Qy, Qz, E2x, E2y, E2z) / det;

            if (!(t >= 0) || (!infiniteRay && t > 1)) return false;
            return true;
        }

        /// <summary>
        /// Gets the distance between a ray and the first triangle it'd intersect
        /// </summary>
        /// <param name="px">The ray's x value origin</param>
        /// <param name="py">The ray's y value origin</param>
        /// <param name="pz">The ray's z value origin</param>
        /// <param name="Dx">The ray's x value direction</param>
        /// <param name="Dy">The ray's y value direction</param>
        /// <param name="Dz">The ray's z value direction</param>
        /// <param name="triangles">The list of triangles to check against</param>
        /// <returns>The distance between the given ray and the first triangle it'd intersect.</returns>
        internal static double RayTriangleIntersection(double px, double py, double pz, double Dx, double Dy, double Dz,
            List<InsightTriangle> triangles, bool includeEdges = false, bool distinct = false)
        {
            double t0 = 1;
            foreach (var triangle in triangles)
            {
                double t1;
                if (triangle.IntersectsRay(px, py, pz, Dx, Dy, Dz, out t1) && t1 < t0) t0 = t1;
            }
            return t0;
        }

        /// <summary>
        /// // Gets a list of ordered distances between a ray and the triangles it'd intersect
        /// </summary>
        /// <param name="p">The ray's origin</param>
        /// <param name="D">The ray's direction</param>
        /// <param name="triangles">The list of triangles to check against</param>
        /// <param name="distinct">Whether or not to duplicate results should be removed</param>
        /// <returns>A list of distances</returns>
        internal static List<double> RayTriangleIntersections(Point3D p, Vector3D D, List<InsightTriangle> triangles,
            bool includeEdges = false, bool distinct = false, bool ordered = true)
        {
            return RayTriangleIntersections(p.X, p.Y, p.Z, D.X, D.Y, D.Z, triangles, includeEdges, distinct, ordered);
        }

        /// <summary>
        /// Gets the distance between a ray and the triangles it'd intersect
        /// </summary>
        /// <param name="px">The ray's x value origin</param>
        /// <param name="py">The ray's y value origin</param>
        /// <param name="pz">The ray's z value origin</param>
        /// <param name="Dx">The ray's x value direction</param>
        /// <param name="Dy">The ray's y value direction</param>
        /// <param name="Dz">The ray's z value direction</param>
        /// <param name="triangles">The list of triangles to check against</param>
        /// <param name="includeEdges">Whether or not to include the case where the ray passes directly
        /// between two triangles.</param>
        /// <param name="distinct">Whether or not to duplicate results should be removed</param>
        /// <returns>A list of distances</returns>
        internal static List<double> RayTriangleIntersections(double px, double py, double pz, double Dx, double Dy, double Dz,
            List<InsightTriangle> triangles, bool includeEdges = false, bool distinct = false, bool ordered = true)
        {
            var distances = new List<double>();
            foreach (var triangle in triangles)
            {
                double t0;
                if (triangle.IntersectsRay(px, py, pz, Dx, Dy, Dz, out t0, false, includeEdges))
                {
                    if (distinct && distances.Contains(t0)) continue;
                    else distances.Add(t0);
                }
            }
            if(ordered) distances.Sort();
            return distances;
        }

        /// <summary>
        /// Gets whether a ray with a given origin and direction intersects a given list
        /// of triangles
        /// </summary>
        /// <param name="p">The ray's origin</param>
        /// <param name="D">The ray's direction</param>
        /// <param name="triangles">The list of triantles to check</param>
        /// <returns>Whether or not the ray intersects any of the triangles</returns>
        internal static bool RayIntersectsTriangles(Point3D p, Vector3D D, List<InsightTriangle> triangles)
        {
            return RayIntersectsTriangles(p.X, p.Y, p.Z, D.X, D.Y, D.Z, triangles);
        }

        /// <summary>
        /// Gets whether a ray with a given origin and direction intersects a given list
        /// of triangles
        /// </summary>
        /// <param name="px">The ray's origin's x value</param>
        /// <param name="py">The ray's origin's y value</param>
        /// <param name="pz">The ray's origin's z value</param>
        /// <param name="Dx">The ray's direction's x value</param>
        /// <param name="Dy">The ray's direction's y value</param>
        /// <param name="Dz">The ray's direction's z value</param>
        /// <param name="triangles">The list of triantles to check</param>
        /// <returns></returns>
        internal static bool RayIntersectsTriangles(double px, double py, double pz, double Dx, double Dy, double Dz,
            List<InsightTriangle> triangles)
        {
            foreach (var triangle in triangles) if (triangle.IntersectsRay(px, py, pz, Dx, Dy, Dz)) return true;
            return false;
        }

        /// <summary>
        /// Gets the first triangle that a given ray intersects from a given list of triangles
        /// </summary>
        /// <param name="p">The ray's origin</param>
        /// <param name="D">The ray's direction</param>
        /// <param name="triangles">The list of triangles to check</param>
        /// <param name="infiniteRay">Whether or not the ray is infinite, extending past t = 1.</param>
        /// <returns>The first intersected triangle, or null</returns>
        internal static InsightTriangle FirstIntersectedTriangle(Point3D p, Vector3D D, 
            List<InsightTriangle> triangles, out double t, bool infiniteRay = false)
        {
            InsightTriangle firstIntersected = null;
            t = double.MaxValue;
            foreach (var triangle in triangles)
            {
                double d;
                if (triangle.IntersectsRay(p, D, out d, infiniteRay))
                {
                    if (d < t)
                    {
                        t = d;
                        firstIntersected = triangle;
                    }
                }
            }
            return firstIntersected;
        }

        /// <summary>
        /// Gets the distance of every triangle that intersects a given ray
        /// </summary>
        /// <param name="p">The ray's origin</param>
        /// <param name="D">The ray's direction</param>
        /// <param name="triangles">The list of triangles to check</param>
        /// <returns>All intersected triangles</returns>
        internal static List<(InsightTriangle triangle, double distance)> AllIntersectedTriangles
            (Point3D p, Vector3D D, List<InsightTriangle> triangles, bool includeEdges = false,
            bool ordered = false)
        {
            return AllIntersectedTriangles(p.X, p.Y, p.Z, D.X, D.Y, D.Z, triangles, includeEdges, ordered);
        }

        /// <summary>
        /// Gets the distance of every triangle that intersects a given ray
        /// </summary>
        /// <param name="px">The ray's origin's x value</param>
        /// <param name="py">The ray's origin's y value</param>
        /// <param name="pz">The ray's origin's z value</param>
        /// <param name="Dx">The ray's direction's x value</param>
        /// <param name="Dy">The ray's direction's y value</param>
        /// <param name="Dz">The ray's direction's z value</param>
        /// <param name="triangles">List of triangles to check against</param>
        /// <param name="ordered">Whether or not to return the list in an ordered fashion</param>
        /// <returns>All intersected triangles</returns>
        internal static List<(InsightTriangle triangle, double distance)> AllIntersectedTriangles
            (double px, double py, double pz, double Dx, double Dy, double Dz, List<InsightTriangle> triangles,
            bool includeEdges = false, bool ordered = false)
        {
            var result = new List<(InsightTriangle, double)>();
            foreach (var triangle in triangles)
            {
                double t;
                if(triangle.IntersectsRay(px, py, pz, Dx, Dy, Dz, out t, false, includeEdges)) result.Add((triangle, t));
            }
            if(!ordered) return result;
            return result.OrderBy(i => i.Item2).ToList();
        }
        
        /// <summary>
        /// Gets the first triangle that a given ray intersects from a given list of triangles
        /// </summary>
        /// <param name="p">The ray's origin</param>
        /// <param name="D">The ray's direction</param>
        /// <param name="triangles">The list of triangles to check</param>
        /// <returns>The first intersected triangle, or null</returns>
        internal static InsightTriangle FirstIntersectedTriangle(Point3D p, Vector3D D, 
            List<InsightTriangle> triangles, bool infiniteRay = false)
        {
            InsightTriangle firstIntersected = null;
            double t = double.MaxValue;
            foreach (var triangle in triangles)
            {
                double d;
                if (triangle.IntersectsRay(p, D, out d, infiniteRay))
                {
                    if (d < t)
                    {
                        t = d;
                        firstIntersected = triangle;
                    }
                }
            }
            return firstIntersected;
        }
    }
}
