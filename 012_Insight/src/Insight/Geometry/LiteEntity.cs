/*
 * Holds a triangle mesh as a list of points plus triangles that index into it, with layer, group,
 * material and color data, and converts between it and Eyeshot meshes. Weld merges near-coincident
 * vertices found through an octree. Simplify welds first if needed and then collapses short edges
 * through HalfEdgeData; very large meshes are split into parts, simplified one by one and joined
 * again with Reconstruct. Split, Merge and Reconstruct keep triangle indices valid by compacting
 * or offsetting them, and TrianglesRemoved re-raises the simplifier's reports with this entity as
 * sender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;

namespace Insight.Geometry
{
    /// <summary>
    /// Lightweight representation of an Eyeshot Mesh Entity
    /// </summary>
    internal class LiteEntity
    {
        internal List<Point3DLite> Vertices { get; set; } //is a list to support dual representation system, tests, and performance
        internal List<TriangleLite> Triangles { get; set; }
        internal int LayerIndex { get; set; }
        internal int GroupIndex { get; set; }
        internal string MaterialName { get; set; }
        internal Color Color { get; set; }
        internal bool IsWelded { get; set; }

        /// <summary>
        /// Leaves Vertices and Triangles null; Split and Merge call it and assign both lists right
        /// after.
        /// </summary>
        internal LiteEntity() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiteEntity"/> class.
        /// </summary>
        /// <param name="verticesCapacity">The initial capacity of the vertices list</param>
        /// <param name="trianglesCapacity">The initial capacity of the triangle list</param>
        internal LiteEntity(int verticesCapacity, int trianglesCapacity)
        {
            Vertices = new List<Point3DLite>(verticesCapacity);
            Triangles = new List<TriangleLite>(trianglesCapacity);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiteEntity"/> class.
        /// </summary>
        internal LiteEntity(LiteEntity another)
        {
            // A null source yields empty lists. Only the geometry is copied, through the point and
            // triangle copy constructors; layer, group, material, color and IsWelded keep their
            // defaults.
            if (another != null)
            {
                Vertices = another.Vertices.Select(v => new Point3DLite(v)).ToList();
                Triangles = another.Triangles.Select(t => new TriangleLite(t)).ToList();
            }
            else
            {
                Vertices = new List<Point3DLite>();
                Triangles = new List<TriangleLite>();
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="LiteEntity"/> class.
        /// </summary>
        /// <param name="m">An Eyeshot Mesh</param>
        internal LiteEntity(Mesh m)
        {
            // A null mesh yields empty lists; otherwise points and triangles are rebuilt in the
            // mesh's order, so its V1, V2 and V3 indices stay valid.
            if (m != null)
            {
                //import to core data structure for speed of processing
                Vertices = m.Vertices.Select(v => new Point3DLite(v.X, v.Y, v.Z)).ToList();
                Triangles = m.Triangles.Select(t => new TriangleLite(t.V1, t.V2, t.V3)).ToList();
            }
            else
            {
                Vertices = new List<Point3DLite>();
                Triangles = new List<TriangleLite>();
            }
        }


        /// <summary>
        /// Welds (eliminates duplicate) vertices that are within the specified epsilon value
        /// </summary>
        internal void Weld(double e = 1e-6)
        {
            // A null triangle list or two or fewer triangles leave the mesh untouched, and
            // IsWelded is not set.
            if (Triangles != null && Triangles.Count > 2)
            {
                // Distances are compared squared to avoid square roots; with the default e = 1e-6
                // the threshold is 1e-12.
                double eSq = e * e;

                // An entry equal to its own index marks a vertex that has not been merged; a
                // merged vertex j holds the index of the vertex i it collapses onto.
                List<int> pointMapper = Utilities.IntegerList(0, Vertices.Count - 1);

                // The octree's contained objects are vertex indices of this entity.
                PointCloudOctree vertCloud = new PointCloudOctree(this, 10, 10);
                // Only undivided voxels holding at least two points can contain a pair to merge,
                // so points are compared only with others in the same voxel.
                List<PointCloudVoxel> voxels = vertCloud.GetUndividedVoxels().Where(v => v.ContainedObjects.Count > 1).ToList();

                foreach (PointCloudVoxel v in voxels)
                {
                    if (v.Children == null && v.ContainedObjects.Count > 1)
                    {
                        List<int> items = v.ContainedObjects;
                        int count = items.Count;
                        int i, j;
                        double k;
                        for (int iii = 0; iii < count - 1; iii++)
                        {
                            i = items[iii];

                            if (pointMapper[i] == i) //if not reassigned, do the check else skip as node already associated with another
                            {
                                Point3DLite p1 = Vertices[i];
                                for (int jjj = iii + 1; jjj < count; jjj++)
                                {
                                    j = items[jjj];

                                    if (pointMapper[j] == j)//if not reassigned, do the check else skip as node already associated with another
                                    {
                                        Point3DLite p2 = Vertices[j];
                                        k = p1.X - p2.X;
                                        double kk = (k * k);
                                        // Each axis adds its squared difference and the test stops
                                        // as soon as the running sum reaches eSq; with eSq =
                                        // 1e-12, an X gap of 2e-6 gives 4e-12 and ends the check
                                        // before Y and Z are read.
                                        if (kk < eSq)
                                        {
                                            k = p1.Y - p2.Y;
                                            kk += (k * k);
                                            if (kk < eSq)
                                            {
                                                k = p1.Z - p2.Z;
                                                kk += (k * k);
                                                if (kk < eSq)
                                                {
                                                    pointMapper[j] = i;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                TriangleLite tri;
                // Every triangle corner is redirected through the mapping before unreferenced
                // vertices are compacted away.
                for (int i = 0; i < Triangles.Count; ++i)
                {
                    tri = Triangles[i];
                    tri.V1 = pointMapper[tri.V1];
                    tri.V2 = pointMapper[tri.V2];
                    tri.V3 = pointMapper[tri.V3];
                }

                //remove unused vertices
                RemoveUnusedVertices();

                // Lets Simplify skip a second weld.
                IsWelded = true;

                vertCloud.Clear();
                vertCloud = null;
            }
        }


        /// <summary>
        /// Simplifies the entity by collapsing small edge all below a specified length.
        /// </summary>
        /// <param name="dMax"></param>
        internal void Simplify(double dMax)
        {
            // Nothing happens for a negative dMax, a null triangle list or two or fewer triangles.
            if (Triangles != null && Triangles.Count > 2 && dMax >= 0)
            {
                int partSize = 1000000;//the structure can handle ~1.5M triangles
                if (Triangles.Count > partSize)
                {
                    // For example 2,500,000 triangles give Ceiling(2.5) = 3 parts; Split must run
                    // before the lists are nulled because it reads them.
                    List<LiteEntity> parts = Split((int)Math.Ceiling((double)Triangles.Count / partSize));
                    Vertices = null; //explicitly set & clear
                    Triangles = null; //explicitly set & clear
                    foreach (LiteEntity part in parts)
                    {
                        // Each part's reports reach this entity's subscribers only while that part
                        // is being simplified.
                        part.TrianglesRemoved += HalfEdgeData_TrianglesRemoved;
                        part.Simplify(dMax);
                        part.TrianglesRemoved -= HalfEdgeData_TrianglesRemoved;
                    }
                    // Rebuilds this entity's lists from the simplified parts and empties the
                    // parts.
                    Reconstruct(parts);
                }
                else
                {
                    // Unwelded input is welded with the default tolerance before the half-edge
                    // structure is built from the lists.
                    if (!IsWelded)
                    {
                        Weld();
                    }

                    HalfEdgeData MeshData = new HalfEdgeData(Vertices, Triangles, true);

                    MeshData.TrianglesRemoved += HalfEdgeData_TrianglesRemoved;
                    MeshData.Simplify(dMax);

                    List<Point3DLite> vs; List<TriangleLite> ts;
                    // The simplified mesh replaces both lists before the structure is cleared and
                    // unhooked.
                    MeshData.ConvertToLiteEntity(out vs, out ts);
                    Vertices = vs;
                    Triangles = ts;

                    MeshData.Clear();
                    MeshData.TrianglesRemoved -= HalfEdgeData_TrianglesRemoved;
                }
            }
        }


        internal void Expand(double d, bool expand = true)
        {
            // Indexed like Vertices; entries stay null for vertices no triangle uses.
            Vector3DLite[] vertexNormals = new Vector3DLite[Vertices.Count];

            int index;
            Vector3DLite normal = new Vector3DLite();
            Vector3DLite d1 = new Vector3DLite(), d2 = new Vector3DLite();
            Point3DLite p1 = new Point3DLite(), p2 = new Point3DLite(), p3 = new Point3DLite();
            TriangleLite t;
            for (int i = 0; i < Triangles.Count; i++)
            {
                t = Triangles[i];
                p1 = Vertices[t.V1];
                p2 = Vertices[t.V2];
                p3 = Vertices[t.V3];

                d1.X = p2.X - p1.X;
                d1.Y = p2.Y - p1.Y;
                d1.Z = p2.Z - p1.Z;

                d2.X = p3.X - p1.X;
                d2.Y = p3.Y - p1.Y;
                d2.Z = p3.Z - p1.Z;

                // Half the cross product of two edges has a length equal to the triangle's area,
                // so summing it per corner weights each vertex normal by area; for (0,0,0),
                // (1,0,0), (0,1,0) it is (0,0,0.5). Its direction follows the V1, V2, V3 winding.
                normal.X = 0.5 * (d1.Y * d2.Z - d2.Y * d1.Z);
                normal.Y = 0.5 * -(d1.X * d2.Z - d2.X * d1.Z);
                normal.Z = 0.5 * (d1.X * d2.Y - d2.X * d1.Y);

                // The components are added into each corner's sum, so the single normal object can
                // be refilled for the next triangle.
                for (int ii = 0; ii < 3; ii++)
                {
                    index = Triangles[i][ii];
                    if (vertexNormals[index] == null)
                    {
                        vertexNormals[index] = new Vector3DLite();
                    }
                    vertexNormals[index].X += normal.X;
                    vertexNormals[index].Y += normal.Y;
                    vertexNormals[index].Z += normal.Z;
                }
            }


            Vector3DLite vn;
            Point3DLite pt;
            for (int i = 0; i < Vertices.Count; i++)
            {
                vn = vertexNormals[i];

                // Unused vertices and those whose face vectors cancel to zero length stay where
                // they are rather than normalizing a zero vector.
                if (vn != null && vn.LengthSquared() > 0)
                {
                    vn.Normalize();
                    vn.X *= d;
                    vn.Y *= d;
                    vn.Z *= d;

                    pt = Vertices[i];

                    // The unit normal is scaled by d and added when expand is true, subtracted
                    // otherwise; a vertex used only by the example triangle above moves by (0,0,d)
                    // when expanding.
                    if (expand)
                    {
                        pt.X += vn.X;
                        pt.Y += vn.Y;
                        pt.Z += vn.Z;
                    }
                    else
                    {
                        pt.X -= vn.X;
                        pt.Y -= vn.Y;
                        pt.Z -= vn.Z;
                    }
                }
            }
        }


        /// <summary>
        /// Raised with this entity as sender whenever a simplifier or part it drives reports
        /// removed triangles.
        /// </summary>
        internal event EventHandler<SimplificationEventArgs> TrianglesRemoved;

        private void HalfEdgeData_TrianglesRemoved(object sender, SimplificationEventArgs e)
        {
            TrianglesRemoved?.Invoke(this, e);
        }



        /// <summary>
        /// Part p covers triangles from Ceiling(p * n / numParts) up to Ceiling((p + 1) * n /
        /// numParts), capped at n; for n = 10 and 3 parts the ranges are 0 to 4, 4 to 7 and 7 to
        /// 10.
        /// </summary>
        internal List<LiteEntity> Split(int numParts, bool removedUnused = true)
        {
            List<LiteEntity> parts = new List<LiteEntity>(numParts);

            LiteEntity part;
            int triStart, count;
            for (int pNum = 0; pNum < numParts; pNum++)
            {
                part = new LiteEntity();
                triStart = (int)Math.Ceiling(pNum * ((double)Triangles.Count / numParts));
                count = Math.Min((int)Math.Ceiling((pNum + 1) * ((double)Triangles.Count / numParts)), Triangles.Count) - triStart;
                // Each part starts with this entity's own vertex list; with removedUnused a part
                // that leaves vertices unused gets its own compacted list, otherwise the list
                // stays shared.
                part.Vertices = Vertices;
                part.Triangles = Triangles.GetRange(triStart, count).ToList();
                if (removedUnused)
                {
                    part.RemoveUnusedVertices();
                }
                // Only IsWelded is carried over; layer, group, material and color stay at their
                // defaults.
                part.IsWelded = IsWelded;
                parts.Add(part);
            }

            return parts;
        }


        internal static LiteEntity Merge(params LiteEntity[] entities)
        {
            return Merge(entities.ToList());
        }


        /// <summary>
        /// Concatenates the vertex lists and adds new triangle copies shifted by the vertex count
        /// before each part: after a first part with 4 vertices, a second part's index 0 becomes 4.
        /// Input triangles are left unchanged, and the result has no layer, color or weld flag.
        /// </summary>
        internal static LiteEntity Merge(List<LiteEntity> partEntities)
        {
            LiteEntity m = new LiteEntity();

            List<Point3DLite> vertices = new List<Point3DLite>(partEntities.Sum(e => e.Vertices.Count));
            List<TriangleLite> triangles = new List<TriangleLite>(partEntities.Sum(e => e.Triangles.Count));

            int offset = 0;
            foreach (LiteEntity part in partEntities)
            {
                offset = vertices.Count;
                vertices.AddRange(part.Vertices);
                triangles.AddRange(part.Triangles.Select(t => new TriangleLite(t.V1 + offset, t.V2 + offset, t.V3 + offset)));
            }

            m.Vertices = vertices;
            m.Triangles = triangles;

            return m;
        }


        /// <summary>
        /// Replaces this entity's lists with the parts joined by the same offset rule as Merge, but
        /// calls OffsetBy on each part's own triangles instead of copying them and then sets the
        /// part's lists to null, so the parts cannot be reused.
        /// </summary>
        internal void Reconstruct(List<LiteEntity> parts)
        {
            Vertices = new List<Point3DLite>(parts.Sum(m => m.Vertices.Count));
            Triangles = new List<TriangleLite>(parts.Sum(m => m.Triangles.Count));

            int offset = 0;
            foreach (LiteEntity part in parts)
            {
                offset = Vertices.Count;
                Vertices.AddRange(part.Vertices);
                part.Triangles.ForEach(t => t.OffsetBy(offset));
                Triangles.AddRange(part.Triangles);

                part.Vertices = null;
                part.Triangles = null;
            }
        }


        internal void RemoveUnusedVertices()
        {
            // Marks each vertex referenced by at least one triangle corner.
            bool[] nodeHasBeenProcessed = new bool[Vertices.Count];
            foreach (TriangleLite t in Triangles)
            {
                nodeHasBeenProcessed[t.V1] = true;
                nodeHasBeenProcessed[t.V2] = true;
                nodeHasBeenProcessed[t.V3] = true;
            }

            int[] ptMapper = new int[Vertices.Count];
            int numActualVertices = nodeHasBeenProcessed.Count(v => v);

            // When every vertex is referenced, the list and indices are left as they are.
            if (numActualVertices != Vertices.Count)
            {
                Point3DLite[] verts = new Point3DLite[numActualVertices];
                int index = 0;
                // Kept vertices retain their order; for 5 vertices with index 1 unused, 2, 3 and 4
                // become 1, 2 and 3. Entries of ptMapper for unused vertices stay 0 but are never
                // looked up.
                for (int i = 0; i < Vertices.Count; ++i)
                {
                    if (nodeHasBeenProcessed[i])
                    {
                        ptMapper[i] = index;
                        verts[index] = Vertices[i];
                        index++;
                    }
                }

                foreach (TriangleLite t in Triangles)
                {
                    t.V1 = ptMapper[t.V1];
                    t.V2 = ptMapper[t.V2];
                    t.V3 = ptMapper[t.V3];
                }

                Vertices = verts.ToList();
            }
        }


        /// <summary>
        /// The vertices of dropped triangles remain until RemoveUnusedVertices runs.
        /// </summary>
        internal void RemoveSmallTriangles(double amax = 1e-10)
        {
            Triangles.RemoveAll(t => TriangleArea(t) < amax);
        }


        internal double TriangleArea(TriangleLite t)
        {
            Point3DLite v1 = Vertices[t.V1];
            Point3DLite v2 = Vertices[t.V2];
            Point3DLite v3 = Vertices[t.V3];

            double ax = v2.X - v1.X;
            double ay = v2.Y - v1.Y;
            double az = v2.Z - v1.Z;

            double bx = v3.X - v1.X;
            double by = v3.Y - v1.Y;
            double bz = v3.Z - v1.Z;

            double cx = ay * bz - by * az;
            double cy = -(ax * bz - bx * az);
            double cz = ax * by - bx * ay;

            // For legs of length 1 along X and Y, cz = 1 and the area is 0.5.
            return 0.5 * Math.Sqrt(cx * cx + cy * cy + cz * cz);
        }


        /// <summary>
        /// Scales each vertex's three indexed components by factor, so the scaling centre is the
        /// coordinate origin rather than the mesh.
        /// </summary>
        internal void Scale(double factor)
        {
            Vertices.ForEach(v =>
            {
                v[0] *= factor;
                v[1] *= factor;
                v[2] *= factor;
            });
        }


        internal void TransformBy(Transformation xform)
        {
            Vertices.ForEach(v => v.TransformBy(xform));
        }


        /// <summary>
        /// Afterwards members that read the lists without a null check, such as Expand,
        /// TriangleArea or the min and max points, cannot be used until new lists are assigned.
        /// </summary>
        internal void Clear()
        {
            Vertices = null;
            Triangles = null;
        }


        internal void ConvertOrientationForDWF()
        {
            if (Vertices != null)
            {
                double tmp;
                // Maps (x, y, z) to (x, z, -y), for example (1, 2, 3) to (1, 3, -2); tmp holds Y
                // because it is overwritten first.
                Vertices.ForEach(v => { tmp = v.Y; v.Y = v.Z; v.Z = -tmp; });
            }
        }


        internal InsightMesh ToInsightMesh()
        {
            return ToInsightMesh(meshNatureType.Smooth, true);
        }


        internal InsightMesh ToInsightMesh(meshNatureType meshNature, bool autoRegen = true)
        {
            InsightMesh m = new InsightMesh(meshNature)
            {
                Vertices = Vertices.Select(v => new Point3D(v[0], v[1], v[2])).ToArray(),
                Triangles = Triangles.Select(t => new InsightTriangle(t.V1, t.V2, t.V3)).ToArray()
            };
            m.LayerIndex = LayerIndex;
            // GroupIndex and MaterialName are not carried over; the color is rebuilt from its ARGB
            // components.
            m.Color = Color.FromArgb(Color.A, Color.R, Color.G, Color.B);
            m.IsWelded = IsWelded;
            if (autoRegen)
            {
                m.RegenMesh();
            }
            return m;
        }


        /// <summary>
        /// Gets the Min Point of the geometry.
        /// </summary>
        internal Point3D GetMinPoint()
        {
            // The corner is taken per axis, so it need not be a vertex; an empty vertex list makes
            // the LINQ Min throw, as Max does in GetMaxPoint.
            double dx = Vertices.Min(p => p.X);
            double dy = Vertices.Min(p => p.Y);
            double dz = Vertices.Min(p => p.Z);

            return new Point3D(dx, dy, dz);
        }


        /// <summary>
        /// Gets the Max Point of the geometry.
        /// </summary>
        internal Point3D GetMaxPoint()
        {
            double dx = Vertices.Max(p => p.X);
            double dy = Vertices.Max(p => p.Y);
            double dz = Vertices.Max(p => p.Z);

            return new Point3D(dx, dy, dz);
        }
    }
}
