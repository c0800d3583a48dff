/*
 * Builds an octree over the triangles of an InsightMesh and splits those triangles among child
 * voxels. Each constructor puts every mesh triangle into the root voxel, pads the bounds by 0.001
 * on every axis and passes them to Create. When a voxel's DivideCondition holds (more triangles
 * than MaxTriangles while below MaxLevel), PopulateContainedObjects hands each of its triangles to
 * the children it overlaps. A triangle can land in several children. The typed Settings property
 * and the base Settings always hold the same object, so MaxTriangles and MaxLevel are read from
 * one place.
 */
namespace Insight.Octrees
{
    using devDept.Geometry;
    using Insight.Common;
    using Insight.Maths;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class InsightMeshVoxel : NodeVoxel<InsightMeshNode, InsightMeshEdge, InsightMeshFace, InsightMeshVoxel, InsightTriangle, InsightMeshOctree>
    {
        internal InsightMeshOctree InsightMeshOctreeRoot
            => this.Root;

        public InsightMeshVoxel()
        {
        }

        /// <summary>
        /// Method which selects which Voxels contain each triangle
        /// </summary>
        internal override void PopulateContainedObjects()
        {
            // For each contained triangle, turns the triangle's axis-aligned bounding box into a
            // range of child indices on each axis. The children in that range then get an exact
            // overlap test.
            int index;
            int offset;
            int offset2;
            int i;
            int j;
            int k;
            int iMax;
            int jMax;
            int kMax;
            int numx;
            int numy;
            int numz;
            int numxy;
            bool deltax;
            bool deltay;
            bool deltaz;
            bool useTriangleOverlap;
            double xmin;
            double ymin;
            double zmin;
            double xmax;
            double ymax;
            double zmax;
            InsightTriangle t;
            Point3D v1;
            Point3D v2;
            Point3D v3;

            //This approach assumes that the 2D voxel lengths are along the major axes, rectangular voxels are OK as long as they are along major axes

            numx = this.Level.ni;
            numy = this.Level.nj;
            numz = this.Level.nk;
            // Children are stored flat, with i varying fastest, so child (i, j, k) is at i +
            // j*numx + k*numxy, where numxy is the count of children in one k layer.
            numxy = this.Level.ninj;
            // An axis cut into exactly two children is decided by comparing against the voxel
            // centre rather than by dividing by the step.
            deltax = numx == 2;
            deltay = numy == 2;
            deltaz = numz == 2;

            (double Xcenter, double Ycenter, double Zcenter) = this.GetCenterPoint();
            // The triangle's V1, V2 and V3 are indices into this shared vertex array of the mesh.
            Point3D[] arrayP = this.InsightMeshOctreeRoot.Mesh.Vertices;

            useTriangleOverlap = true;

            //the actual division
            for (int l = 0; l < this.ContainedObjects.Count; l++)
            {
                t = this.ContainedObjects[l];
                //v1 in indexlist of arrayP
                v1 = arrayP[t.V1];
                v2 = arrayP[t.V2];
                v3 = arrayP[t.V3];
                // The bounding box of the triangle's three vertices drives the index ranges below.
                xmin = Common.Utilities.Min3(v1.X, v2.X, v3.X);
                ymin = Common.Utilities.Min3(v1.Y, v2.Y, v3.Y);
                zmin = Common.Utilities.Min3(v1.Z, v2.Z, v3.Z);
                xmax = Common.Utilities.Max3(v1.X, v2.X, v3.X);
                ymax = Common.Utilities.Max3(v1.Y, v2.Y, v3.Y);
                zmax = Common.Utilities.Max3(v1.Z, v2.Z, v3.Z);

                //find s.t. r + i*d <= x <= r + (i + 1)*d
                // or (x - r)/d - 1 <= i <= (x - r)/d
                i = 0;
                j = 0;
                k = 0;
                // Each axis starts with the full range 0 to n-1, and the tests below only narrow
                // it.
                iMax = numx - 1;
                jMax = numy - 1;
                kMax = numz - 1;

                if (deltax)
                {
                    // With two children, a triangle wholly above the centre keeps only child 1,
                    // and one wholly below keeps only child 0. A triangle touching or straddling
                    // the centre (for example xmin equal to Xcenter) keeps both.
                    if (xmin > Xcenter)
                    {
                        i = 1;
                    }
                    else
                    {
                        if (xmax < Xcenter)
                        {
                            iMax = 0;
                        }
                    }
                }
                else
                {
                    // In the general case the index is floor((x - MinPoint.X) / step). For
                    // example, with MinPoint.X 0, step 2.5, xmin 6 and xmax 6.9, both bounds give
                    // 2, so only column 2 is visited. Bounds at or outside the voxel leave the
                    // full-range defaults, and iMax is capped at numx-1.
                    if (xmin > this.MinPoint.X)
                    {
                        i = (int)((xmin - this.MinPoint.X) / this.Level.StandardStep.X);
                    }
                    if (xmax < this.MaxPoint.X)
                    {
                        iMax = Math.Min((int)((xmax - this.MinPoint.X) / this.Level.StandardStep.X), iMax);
                    }
                }

                // The Y axis uses the same two-child and general rules as X.
                if (deltay)
                {
                    if (ymin > Ycenter)
                    {
                        j = 1;
                    }
                    else
                    {
                        if (ymax < Ycenter)
                        {
                            jMax = 0;
                        }
                    }
                }
                else
                {
                    if (ymin > this.MinPoint.Y)
                    {
                        j = (int)((ymin - this.MinPoint.Y) / this.Level.StandardStep.Y);
                    }
                    if (ymax < this.MaxPoint.Y)
                    {
                        jMax = Math.Min((int)((ymax - this.MinPoint.Y) / this.Level.StandardStep.Y), jMax);
                    }
                }

                // The Z axis uses the same two-child and general rules as X.
                if (deltaz)
                {
                    if (zmin > Zcenter)
                    {
                        k = 1;
                    }
                    else
                    {
                        if (zmax < Zcenter)
                        {
                            kMax = 0;
                        }
                    }
                }
                else
                {
                    if (zmin > this.MinPoint.Z)
                    {
                        k = (int)((zmin - this.MinPoint.Z) / this.Level.StandardStep.Z);
                    }
                    if (zmax < this.MaxPoint.Z)
                    {
                        kMax = Math.Min((int)((zmax - this.MinPoint.Z) / this.Level.StandardStep.Z), kMax);
                    }
                }

                // Visits every child in the index box. For example, with numx 2 and numxy 4, child
                // (1,1,1) maps to 1 + 2 + 4 = 7.
                for (int kk = k; kk <= kMax; kk++)
                {
                    offset2 = kk * numxy;
                    for (int jj = j; jj <= jMax; jj++)
                    {
                        offset = jj * numx;
                        for (int ii = i; ii <= iMax; ii++)
                        {
                            index = ii + offset + offset2;
                            if (useTriangleOverlap)
                            {
                                // The bounding-box range can include children the triangle misses,
                                // so each candidate is checked against the real triangle before
                                // the triangle is added to it.
                                if (this.Children[index].TriangleOverlap(v1, v2, v3))
                                {
                                    this.Children[index].ContainedObjects.Add(t);
                                }
                            }
                            else
                            {
                                this.Children[index].ContainedObjects.Add(t);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if a Voxel meets the divide condition
        /// </summary>
        internal override bool DivideCondition()
           => this.ContainedObjects.Count > this.InsightMeshOctreeRoot.Settings.MaxTriangles && this.Level.NumLevel < this.Root.Settings.MaxLevel;
    }

    /// <summary>
    /// Adds MaxTriangles, the count a voxel must exceed before DivideCondition lets it split.
    /// </summary>
    internal class InsightMeshOctreeSettings : OctreeSettings
    {
        internal int MaxTriangles { get; set; }

        public InsightMeshOctreeSettings()
        {
        }
    }

    /// <summary>
    /// Octree with voxels containing triangles
    /// </summary>
    internal class InsightMeshOctree : NodeOctree<InsightMeshNode, InsightMeshEdge, InsightMeshFace, InsightMeshVoxel, InsightTriangle, InsightMeshOctree>
    {
        private InsightMeshOctreeSettings settings;

        internal InsightMesh Mesh { get; set; }

        /// <summary>
        /// Hides the base Settings with the typed class. The setter writes both fields so that code
        /// through either view sees the same object.
        /// </summary>
        internal new InsightMeshOctreeSettings Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                this.settings = value;
                base.Settings = value;
            }
        }

        /// <summary>
        /// Installs default settings so that the primary constructors can set MaxLevel and
        /// MaxTriangles on a non-null object.
        /// </summary>
        public InsightMeshOctree()
        {
            this.Settings = new InsightMeshOctreeSettings();
        }

        /// <summary>
        /// Primary constructor method
        /// </summary>
        /// <param name="m">mesh containing the data</param>
        /// <param name="maxLevel">maximum level of division</param>
        /// <param name="maxTriangles">maximum number of triangles allowed in voxels at maxLevel</param>
        internal InsightMeshOctree(InsightMesh m, int maxLevel, int maxTriangles)
            : this()
        {
            this.Mesh = m;
            this.Settings.MaxLevel = maxLevel;
            this.Settings.MaxTriangles = maxTriangles;
            // The root voxel gets a Root back-reference, so InsightMeshOctreeRoot and its Mesh
            // resolve to this octree.
            this.Voxel = new InsightMeshVoxel()
            {
                Root = this
            };

            BoundingBox box = new BoundingBox(m.Vertices.ToList());

            this.Voxel.ContainedObjects.AddRange(m.Triangles.Select(t => t as InsightTriangle));

            // Padding by 0.001 per axis keeps vertices on the box faces inside the root. For
            // example, a box from (0,0,0) to (10,5,2) becomes (-0.001,-0.001,-0.001) to
            // (10.001,5.001,2.001).
            Vector3D m1 = 0.001 * new Vector3D(1, 1, 1);

            this.Create(box.MinPoint - m1, box.MaxPoint + m1, true);
        }

        /// <summary>
        /// Uses caller-given bounds instead of the mesh bounding box, with the same 0.001 padding
        /// and the same root setup.
        /// </summary>
        internal InsightMeshOctree(InsightMesh m, int maxLevel, int maxTriangles, Point3D minPoint, Point3D maxPoint)
          : this()
        {
            this.Mesh = m;
            this.Settings.MaxLevel = maxLevel;
            this.Settings.MaxTriangles = maxTriangles;
            this.Voxel = new InsightMeshVoxel()
            {
                Root = this
            };

            this.Voxel.ContainedObjects.AddRange(m.Triangles.Select(t => t as InsightTriangle));

            Vector3D a = 0.001 * new Vector3D(1, 1, 1);

            this.Create(minPoint - a, maxPoint + a, true);
        }

        /// <summary>
        /// The base state is cleared first, then the mesh reference is dropped and fresh default
        /// settings are put in place.
        /// </summary>
        internal override void Clear()
        {
            base.Clear();
            this.Mesh = null;
            this.Settings = new InsightMeshOctreeSettings();
        }
    }
}
