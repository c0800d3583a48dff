/*
 * Builds an octree over a list of points, where voxels hold integer indices into
 * PointCloudOctree.Points rather than the points themselves. The root starts with the indices from
 * IntegerList over 0 to Count-1, and the bounds are padded by 0.001 before Create. When
 * DivideCondition holds (more points than MaxPoints while below MaxLevel),
 * PopulateContainedObjects sends each index to exactly one child, found from the point's
 * coordinates and clamped to the grid. Mesh and LiteEntity constructors only supply the point list
 * to the list constructor.
 */
namespace Insight.Octrees
{
    using devDept.Geometry;
    using Insight.Common;
    using Insight.Geometry;
    using Insight.Maths;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class PointCloudVoxel : NodeVoxel<PointCloudNode, PointCloudEdge, PointCloudFace, PointCloudVoxel, int, PointCloudOctree>
    {
        internal PointCloudOctree PointOctreeRoot
            => this.Root;

        public PointCloudVoxel()
        {
        }

        /// <summary>
        /// Method which selects which Voxels contain each point
        /// </summary>
        internal override void PopulateContainedObjects()
        {
            // Places each contained point index in the single child whose cell holds that point.
            int index;

            //This approach assumes that the 2D voxel lengths are along the major axes, rectangular voxels are OK as long as they are along major axes

            int numx = this.Level.ni;
            int numy = this.Level.nj;
            int numz = this.Level.nk;
            // Children are indexed i + j*numx + k*numxy, which is the same layout as the triangle
            // octree.
            int numxy = this.Level.ninj;
            bool deltax = numx == 2;
            bool deltay = numy == 2;
            bool deltaz = numz == 2;

            (double xCenter, double yCenter, double zCenter) = this.GetCenterPoint();

            //the actual division
            for (int l = 0; l < this.ContainedObjects.Count; l++)
            {
                Point3DLite p = this.PointOctreeRoot.Points[this.ContainedObjects[l]];

                // On a two-child axis, a point exactly on the centre goes to child 0. Otherwise
                // the offset divided by the step is clamped to the range 0 to n-1 and then
                // truncated. For example, with MinPoint.X 0, step 2.5 and numx 4, X = 10 gives 4,
                // which is clamped to 3, and a point slightly below MinPoint gives 0.
                int i = deltax ? p.X <= xCenter ? 0 : 1 : (int)Math.Max(Math.Min((p.X - this.MinPoint.X) / this.Level.StandardStep.X, numx - 1), 0);
                int j = deltay ? p.Y <= yCenter ? 0 : 1 : (int)Math.Max(Math.Min((p.Y - this.MinPoint.Y) / this.Level.StandardStep.Y, numy - 1), 0);
                int k = deltaz ? p.Z <= zCenter ? 0 : 1 : (int)Math.Max(Math.Min((p.Z - this.MinPoint.Z) / this.Level.StandardStep.Z, numz - 1), 0);

                index = i + (j * numx) + (k * numxy);

                // The index, not a point copy, is added, so every child keeps referring to the
                // same Points list.
                this.Children[index].ContainedObjects.Add(this.ContainedObjects[l]);
            }
        }

        /// <summary>
        /// Returns true if a Voxel meets the divide condition
        /// </summary>
        internal override bool DivideCondition()
           => this.ContainedObjects.Count > this.PointOctreeRoot.Settings.MaxPoints && this.Level.NumLevel < this.Root.Settings.MaxLevel;
    }

    /// <summary>
    /// Adds MaxPoints, the count a voxel must exceed before it divides.
    /// </summary>
    internal class PointCloudOctreeSettings : OctreeSettings
    {
        internal int MaxPoints { get; set; }

        public PointCloudOctreeSettings()
        {
        }
    }

    internal class PointCloudOctree : NodeOctree<PointCloudNode, PointCloudEdge, PointCloudFace, PointCloudVoxel, int, PointCloudOctree>
    {
        private PointCloudOctreeSettings settings;

        internal List<Point3DLite> Points { get; set; }

        /// <summary>
        /// Keeps the typed settings and the base settings pointing at the same object.
        /// </summary>
        internal new PointCloudOctreeSettings Settings
        {
            get => this.settings;
            set
            {
                this.settings = value;
                base.Settings = value;
            }
        }

        public PointCloudOctree()
        {
            this.Settings = new PointCloudOctreeSettings();
        }

        /// <summary>
        /// Copies each mesh vertex's coordinates into a new Point3DLite list before building.
        /// </summary>
        internal PointCloudOctree(InsightMesh m, int maxLevel, int maxVertices) : this(m.Vertices.Select(v => new Point3DLite(v.X, v.Y, v.Z)).ToList(), maxLevel, maxVertices)
        {
        }

        internal PointCloudOctree(LiteEntity m, int maxLevel, int maxVertices) : this(m.Vertices, maxLevel, maxVertices)
        {
        }

        /// <summary>
        /// This constructor does not chain to the default one, so it sets Settings itself, with
        /// MaxLevel and MaxPoints set together.
        /// </summary>
        internal PointCloudOctree(List<Point3DLite> points, int maxLevel, int maxVertices)
        {
            this.Points = points;

            this.Settings = new PointCloudOctreeSettings()
            {
                MaxLevel = maxLevel,
                MaxPoints = maxVertices
            };

            this.Voxel = new PointCloudVoxel()
            {
                Root = this
            };

            BoundingBox box = new BoundingBox(points);

            this.Voxel.ContainedObjects.AddRange(Common.Utilities.IntegerList(0, points.Count - 1));

            // Pads the bounds by 0.001 per axis so that extreme points lie strictly inside the
            // root box.
            Vector3D m1 = 0.001 * new Vector3D(1, 1, 1);

            this.Create(box.MinPoint - m1, box.MaxPoint + m1, true);
        }

        /// <summary>
        /// Leaves an empty Points list rather than null, along with fresh default settings.
        /// </summary>
        internal override void Clear()
        {
            base.Clear();
            this.Points = new List<Point3DLite>();
            this.Settings = new PointCloudOctreeSettings();
        }
    }
}
