using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.ViewModels;
using MoreLinq;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Insight.Maths
{
    /// <summary>
    /// A region of non-dependent triangles of a mesh. Such a region could be then defined as a geometric shape
    /// </summary>
    class HalfEdgeRegion:List<HalfEdgeFace>
    {
        /// <summary>
        /// Number of faces in this cluster
        /// </summary>
        internal int NumFaces { get; set; }
        /// <summary>
        /// Total face area of this faces
        /// </summary>
        internal double TotalArea { get; set; }

        /// <summary>
        /// Empty region
        /// </summary>
        internal HalfEdgeRegion() : base()
        {
            
        }

        internal List<Entity> GetEntities(Color color)
        {
            // One entity per face, in the same order as the faces.
            return this.Select(f => f.GetEntity(color)).ToList();
        }

        internal void Show(Color color)
        {
            AppViewModel.Viewport.AddEntities(GetEntities(color), true);
        }

        /// <summary>
        /// Highlights a list of regions with random colors in the insight window.
        /// For debug purpose
        /// </summary>
        /// <param name="regions"></param>
        internal static void Show(List<HalfEdgeRegion> regions)
        {
            // The scheme is asked for exactly regions.Count colours, so colors[i] below stays in
            // range.
            var colors = Utilities.GetColorsFromScheme(ColorScheme.Bright, regions.Count);
            // Shuffling only reorders the colours. Their count still matches the regions.
            Utilities.Shuffle(colors);

            for (int i = 0; i < regions.Count; i++)
            {
                regions[i].Show(colors[i]);
            }
        }

        /// <summary>
        /// Calc the number of faces and total area
        /// </summary>
        internal void CalcProperties()
        {
            // Run this before AreaAverageNormal and ToString, since both read TotalArea and never
            // update it.
            NumFaces = Count;
            TotalArea = this.Sum(f => f.CalcuateArea());
        }

        /// <summary>
        /// Get area average normal
        /// </summary>
        /// <returns></returns>
        internal (double nx, double ny, double nz) AreaAverageNormal()
        {
            var nx = 0.0;
            var ny = 0.0;
            var nz = 0.0;

            for (int i = 0; i < Count; i++)
            {
                var area = this[i].CalcuateArea();
                nx += this[i].Normal.X * area;
                ny += this[i].Normal.Y * area;
                nz += this[i].Normal.Z * area;
            }

            // The result is weighted by area, not unit length. Example: areas 1 and 3 with normals
            // (0,0,1) and (1,0,0) give (0.75, 0, 0.25). A zero TotalArea makes the components
            // infinite or NaN.
            return (nx / TotalArea, ny / TotalArea, nz / TotalArea);
        }

        /// <summary>
        /// Check if the given triangle belongs to this region
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        internal bool ContainsTriangle(InsightTriangle t)
        {
            // Linear scan over all faces on every call.
            return this.Any(f => f.AssociatedTriangle == t);
        }

        /// <summary>
        /// Get the face whose normal is nearest to the given direction
        /// </summary>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="nz"></param>
        /// <returns></returns>
        internal HalfEdgeFace GetNearestFaceToNormal(double nx, double ny, double nz)
        {
            // The highest dot product wins. For face normals of equal length this is the smallest
            // angle. First picks the first of tied faces and throws on an empty region.
            return this.MaxBy(f => f.Normal.X * nx + f.Normal.Y * ny + f.Normal.Z * nz).First();
        }

        internal HalfEdgeFace GetNearestFaceToAverageNormal()
        {
            // Dividing by a positive TotalArea scales every dot product equally, so it doesn't
            // change which face wins.
            var (nx, ny, nz) = AreaAverageNormal();

            return GetNearestFaceToNormal(nx, ny, nz);
        }

        public override string ToString()
        {
            return Count.ToString() + " faces, " + TotalArea.ToString() + " m²";
        }
    }
}
