/*
 * Wraps an Eyeshot Mesh so its triangles become InsightTriangle objects that carry their own slot
 * index and owning mesh, and adds geometry operations on top: welding, simplification, hole
 * filling, smoothing, area, volume and centroid measures, random surface sampling, ray and point
 * tests, boolean cutting against another mesh, merging, splitting and ASCII STL export. Most
 * constructors funnel into ReflectMeshProperties and then RegenMesh. RegenMesh re-indexes the
 * triangles, regenerates the Eyeshot graphics data and rebuilds TriangleToGraphicEdgeConnections.
 * Code that replaces Vertices or Triangles is expected to call Index or RegenMesh afterwards, so
 * each triangle's Index and Mesh back-reference match its slot again. Serialization flattens
 * coordinates and indices into parallel arrays, and static helpers convert imported entities and
 * build convex hulls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.Octrees;
using Insight.ViewModels;
using Insight.Export;
using System.Runtime.Serialization;

namespace Insight.Maths
{
    /// <summary>
    /// A mesh class that uses modified triangle entities to store the areas as well.
    /// </summary>
    /// <remarks>
    /// - Normal triangles are replaced with InsightTriangle.
    /// - A point3D array (vertices) must exist along with the triangles IndexTriangle or InsightTriangle array.
    /// - Same criteria for defining a normal mesh must be met.
    /// </remarks>
    [Serializable]
    public class InsightMesh : Mesh
    {
        #region FIELDS

        #endregion

        #region PROPERTIES

        /// <summary>
        /// An array that maps each triangle with the indices of the edges that it is made up of.
        /// This is an internal property and not to be exposed to the user.
        /// </summary>
        internal List<int>[] TriangleToGraphicEdgeConnections { get; set; }

        /// <summary>
        /// Has this mesh been welded?
        /// </summary>
        internal bool IsWelded { get; set; }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Base empty constructor.
        /// </summary>
        internal InsightMesh() : base() { }

        /// <summary>
        /// Base empty constructor with a specific nature.
        /// </summary>
        /// <param name="meshNature"></param>
        internal InsightMesh(meshNatureType meshNature) : base(meshNature) { }

        /// <summary>
        /// Constructor that sets <paramref name="meshNature"/> and <paramref name="edgeStyle"/>.
        /// </summary>
        /// <param name="meshNature"></param>
        /// <param name="edgeStyle"></param>
        internal InsightMesh(meshNatureType meshNature, meshEdgeStyleType edgeStyle) : base(meshNature, edgeStyle) { }

        /// <summary>
        /// Constructor that copies everything from mesh <paramref name="m"/>.
        /// </summary>
        /// <param name="m">Mesh to copy everything from</param>
        /// <param name="autoRegen">Whether the mesh should be regenerated automatically</param>
        internal InsightMesh(Mesh m, bool autoRegen = true)
        {
            // Copies state from m by reflection, which also converts its triangles to
            // InsightTriangle and indexes them. The null checks below leave both arrays non-null
            // even when m is null or empty, so later code that reads Length does not fail. With
            // autoRegen false the graphics data stays as copied, and RegenMesh must be called
            // before display.
            ReflectMeshProperties(m);
            if (Triangles == null)
            {
                Triangles = new InsightTriangle[0];
            }
            if (Vertices == null)
            {
                Vertices = new Point3D[0];
            }
            if (autoRegen) RegenMesh();
        }

        /// <summary>
        /// Constructor that copies everything from solid <paramref name="s"/>.
        /// </summary>
        /// <param name="s">Solid to copy everything from</param>
        /// <param name="autoRegen">Whether the mesh should be regenerated automatically</param>
        internal InsightMesh(Solid s, bool autoRegen = true) : this(s.ConvertToMesh(), autoRegen) { }

        /// <summary>
        /// Constructor that takes in a triangle list.
        /// </summary>
        /// <param name="triangles"></param>
        internal InsightMesh(List<InsightTriangle> triangles)
        {
            // Each input triangle gets three fresh vertices at positions 3i, 3i+1 and 3i+2, so no
            // vertex is shared yet. Two triangles with a common edge start as six vertices and the
            // triangles (0,1,2) and (3,4,5); the Weld call below merges the coincident copies,
            // leaving four vertices in that example.
            List<IndexTriangle> tri = new List<IndexTriangle>(triangles.Count);
            List<Point3D> p = new List<Point3D>(triangles.Count * 3);
            int index;
            Point3D a, b, c;
            for (int i = 0; i < triangles.Count; i++)
            {
                var pn = triangles[i].GetPoints();
                a = pn.Item1;
                b = pn.Item2;
                c = pn.Item3;

                index = 3 * i;

                // New Point3D instances are created, so this mesh shares no point objects with the
                // source triangles; Expand and Smooth later edit vertex coordinates in place.
                p.Add(new Point3D(a.X, a.Y, a.Z));
                p.Add(new Point3D(b.X, b.Y, b.Z));
                p.Add(new Point3D(c.X, c.Y, c.Z));
                tri.Add(new IndexTriangle(index, index + 1, index + 2));
            }
            // An Eyeshot Mesh is built first and then mirrored onto this instance, the same path
            // the other constructors use, so the base properties come from Eyeshot's own
            // construction.
            Mesh pm = new Mesh(p, tri);
            ReflectMeshProperties(pm);
            // When there are at least two triangles, Weld runs with its default autoUpdate and so
            // already regenerates once through RemoveUnusedVertices; the RegenMesh after it
            // regenerates the welded data again.
            Weld();
            RegenMesh();
        }

        /// <summary>
        /// Constructor that takes in <paramref name="points"/> and <paramref name="triangles"/> and optionally the base entity <paramref name="e"/>.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="triangles"></param>
        /// <param name="e"></param>
        internal InsightMesh(Point3D[] points, IndexTriangle[] triangles, Entity e = null) : this(points, triangles.Select(t => new InsightTriangle(t)).ToArray(), e) { }

        /// <summary>
        /// Constructor that takes in <paramref name="points"/> and <paramref name="triangles"/> and optionally the base entity <paramref name="e"/>.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="triangles"></param>
        /// <param name="e"></param>
        internal InsightMesh(Point3D[] points, InsightTriangle[] triangles, Entity e = null)
        {
            // Vertices and triangles are handed to an Eyeshot Mesh constructor and the result is
            // mirrored onto this instance. When a source entity is given, only its colour, layer,
            // line and material settings are copied afterwards; its geometry and other properties
            // are not carried over. The Quad, Triangle, Surface, Region and Entity constructors
            // all route through here.
            Mesh mesh = new Mesh(points, triangles);
            ReflectMeshProperties(mesh);
            if (e != null) SetMinimalProperties(e);
            RegenMesh();
        }

        /// <summary>
        /// Constructor that converts a quad into an inspect mesh.
        /// </summary>
        /// <param name="q"></param>
        internal InsightMesh(Quad q) : this(q.Vertices, q.Triangles, q) { }

        /// <summary>
        /// Constructor that converts a triangle into an inspect mesh.
        /// </summary>
        /// <param name="t"></param>
        internal InsightMesh(devDept.Eyeshot.Entities.Triangle t) : this(t.Vertices, t.Triangles, t) { }

        /// <summary>
        /// Constructor that converts a surface into an inspect mesh.
        /// </summary>
        /// <param name="s"></param>
        internal InsightMesh(Surface s) : this(s.Vertices, s.Triangles, s) { }

        /// <summary>
        /// Constructor that converts a region into an inspect mesh.
        /// </summary>
        /// <param name="r"></param>
        internal InsightMesh(Region r) : this(r.Vertices, r.Triangles, r) { }

        /// <summary>
        /// Constructor that assigns the properties of entity <paramref name="e"/> to itself.
        /// </summary>
        /// <param name="e"></param>
        internal InsightMesh(Entity e) : this(new Point3D[0], new IndexTriangle[0], e) { }

        /// <summary>
        /// Constructor that converts a Circle into an inspect mesh, with chordErr being the chord error allowed.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="chordErr"></param>
        internal InsightMesh(Circle c, double chordErr)
        {
            // The value passed to GetPointsByLength is R·acos((R − chordErr)/R). For R = 1 and
            // chordErr = 0.01 it is acos(0.99) ≈ 0.1415, and a smaller chordErr gives a shorter
            // length.
            Point3D[] points = c.GetPointsByLength(c.Radius * Math.Acos((c.Radius - chordErr) / c.Radius));
            // The circle is filled with a triangle fan from points[0]: n points give n − 2
            // triangles (0,1,2), (0,2,3) and so on, so five points produce three triangles. The
            // fan needs at least three points to hold any triangle.
            InsightTriangle[] tris = new InsightTriangle[points.Length - 2];
            for (int i = 0; i < points.Length - 2; i++)
            {
                tris[i] = new InsightTriangle(0, i + 1, i + 2);
            }
            Mesh mesh = new Mesh(points, tris);
            ReflectMeshProperties(mesh);
            if (c != null) SetMinimalProperties(c);
            RegenMesh();
        }

        /// <summary>
        /// Constructor used by Deserialization (when loading from a Binary file).
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        internal InsightMesh(SerializationInfo info, StreamingContext ctxt) : this(FilterType((meshNatureType)(info.GetValue("MeshNature", typeof(meshNatureType)))), (meshEdgeStyleType)(info.GetValue("EdgeNature", typeof(meshEdgeStyleType))))
        {
            // Deserializing mesh coordinates.
            int numVertices = info.GetInt32("NumVertices");
            // Rebuilds the geometry from the parallel arrays written by GetObjectData. Vertex i
            // comes from X[i], Y[i] and Z[i], and triangle i from V1[i], V2[i] and V3[i]. Key
            // names here must stay identical to those in GetObjectData. The chained constructor
            // reads the mesh nature and edge style first, and FilterType maps the stored nature to
            // one this class uses.
            double[] x = (double[])info.GetValue("X", typeof(double[]));
            double[] y = (double[])info.GetValue("Y", typeof(double[]));
            double[] z = (double[])info.GetValue("Z", typeof(double[]));
            List<Point3D> v = new List<Point3D>(numVertices);

            for (int i = 0; i < numVertices; i++) v.Add(new Point3D(x[i], y[i], z[i]));

            // Deserializing triangle data.
            int numTriangles = info.GetInt32("NumTriangles");
            int[] i1 = (int[])info.GetValue("V1", typeof(int[]));
            int[] i2 = (int[])info.GetValue("V2", typeof(int[]));
            int[] i3 = (int[])info.GetValue("V3", typeof(int[]));

            List<InsightTriangle> t = new List<InsightTriangle>(numTriangles);

            for (int i = 0; i < numTriangles; i++) t.Add(new InsightTriangle(i1[i], i2[i], i3[i]));

            // Arrays are assigned directly and no RegenMesh runs in this constructor, so after
            // loading only the bounding box and the triangle indexing below are brought up to
            // date.
            Vertices = v.ToArray();
            Triangles = t.ToArray();

            Color = (System.Drawing.Color)info.GetValue("EntityColor", typeof(System.Drawing.Color));
            ColorMethod = (colorMethodType)info.GetValue("EntityColorMethod", typeof(colorMethodType));
            LayerIndex = info.GetInt32("LayerIndex");
            LineTypeMethod = (colorMethodType)info.GetValue("LineTypeMethod", typeof(colorMethodType));
            LineTypePattern = (float[])info.GetValue("LineTypePattern", typeof(float[]));
            LineWeight = (float)info.GetValue("LineWeight", typeof(float));
            LineWeightMethod = (colorMethodType)info.GetValue("LineWeightMethod", typeof(colorMethodType));
            MaterialName = info.GetString("MaterialName");
            
            UpdateBoundingBox(null, null);

            // Index gives each triangle its slot and this mesh as owner, so the loaded triangles
            // match this instance.
            Index();
        }

        /// <summary>
        /// Filters the <paramref name="type"/> to one that Insight uses only.
        /// </summary>
        /// <param name="type">Eyeshot mesh nature type</param>
        /// <returns></returns>
        internal static meshNatureType FilterType(meshNatureType type)
        {
            // RichPlain is replaced by Smooth and the nature with numeric value 6 by
            // MulticolorSmooth; any other value passes through unchanged. The deserialization
            // constructor applies this before the base constructor sees the stored value.
            switch (type)
            {
                case meshNatureType.RichPlain:
                    return meshNatureType.Smooth;
                case (meshNatureType)6:
                    return meshNatureType.MulticolorSmooth;
                default:
                    return type;
            }
        }

        /// <summary>
        /// Indexes all the triangles to ensure that their index property is constant.
        /// </summary>
        internal void Index()
        {
            // Leaves a null Triangles array alone. Plain IndexTriangle entries are replaced in
            // place by an InsightTriangle with the same three indices. Each triangle then gets its
            // array position as Index and this mesh as owner before SetPoints is called, so that
            // call runs with both already set. Index must be re-run after any reordering or
            // replacement of Triangles, or the stored Index values point at the wrong slots.
            if (Triangles != null)
            {
                for (int i = 0; i < Triangles.Length; i++)
                {
                    // Upgrade to InsightTriangles.
                    if (!(Triangles[i] is InsightTriangle))
                        Triangles[i] = new InsightTriangle(Triangles[i].V1, Triangles[i].V2, Triangles[i].V3);
                    InsightTriangle t = Triangles[i] as InsightTriangle;
                    t.Index = i;
                    t.Mesh = this;
                    t.SetPoints();
                }
            }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Writes the state that the SerializationInfo constructor reads back: vertex coordinates
        /// split into X, Y and Z arrays, triangle corners into V1, V2 and V3 arrays, the entity
        /// style settings, and the mesh nature and edge style. A null Vertices or Triangles array
        /// is written as a count of zero with empty arrays, so the reader rebuilds an empty mesh.
        /// TriangleToGraphicEdgeConnections and IsWelded are not written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            int numVertices = Vertices == null ? 0 : Vertices.Count();
            double[] x = new double[numVertices];
            double[] y = new double[numVertices];
            double[] z = new double[numVertices];
            for (int i = 0; i < numVertices; i++)
            {
                x[i] = Vertices[i].X;
                y[i] = Vertices[i].Y;
                z[i] = Vertices[i].Z;
            }
            info.AddValue("NumVertices", numVertices);
            info.AddValue("X", x);
            info.AddValue("Y", y);
            info.AddValue("Z", z);

            int numTris = Triangles == null ? 0 : Triangles.Count();
            int[] v1 = new int[numTris];
            int[] v2 = new int[numTris];
            int[] v3 = new int[numTris];
            for (int i = 0; i < numTris; i++)
            {
                v1[i] = Triangles[i].V1;
                v2[i] = Triangles[i].V2;
                v3[i] = Triangles[i].V3;
            }
            info.AddValue("NumTriangles", numTris);
            info.AddValue("V1", v1);
            info.AddValue("V2", v2);
            info.AddValue("V3", v3);

            info.AddValue("EntityColor", Color);
            info.AddValue("EntityColorMethod", ColorMethod);
            info.AddValue("LayerIndex", LayerIndex);
            info.AddValue("LineTypeMethod", LineTypeMethod);
            info.AddValue("LineTypePattern", LineTypePattern);
            info.AddValue("LineWeight", LineWeight);
            info.AddValue("LineWeightMethod", LineWeightMethod);
            info.AddValue("MaterialName", MaterialName);
            info.AddValue("MeshNature", MeshNature);
            info.AddValue("EdgeNature", EdgeStyle);
        }

        /// <summary>
        /// Walks every public property of the Mesh type and, wherever the same-named property on
        /// m's runtime type is writable, sets this instance's value to m's value. Afterwards each
        /// triangle that is not yet an InsightTriangle is wrapped through its IndexTriangle
        /// constructor, and Index sets slot numbers and back-references. A null m leaves this
        /// instance untouched.
        /// </summary>
        private void ReflectMeshProperties(Mesh m)
        {
            if (m != null)
            {
                PropertyInfo target;
                foreach (PropertyInfo p in typeof(Mesh).GetProperties())
                {
                    target = m.GetType().GetProperty(p.Name);
                    // Read-only properties are skipped because SetValue on a property without a
                    // setter throws.
                    if (target.CanWrite)
                        target.SetValue(this, p.GetValue(m, null));
                }
                if (Triangles != null)
                {
                    for (int i = 0; i < Triangles.Length; i++)
                    {
                        // Upgrade to InsightTriangles.
                        if (!(Triangles[i] is InsightTriangle))
                            Triangles[i] = new InsightTriangle(Triangles[i]);
                    }
                    Index();
                }
            }
        }

        /// <summary>
        /// Copies only display settings from e: colour and colour method, layer, line type, line
        /// weight and material name. Geometry is untouched, and a null e changes nothing.
        /// </summary>
        private void SetMinimalProperties(Entity e)
        {
            if (e != null)
            {
                this.Color = e.Color;
                this.ColorMethod = e.ColorMethod;
                this.LayerIndex = e.LayerIndex;
                this.LineTypeMethod = e.LineTypeMethod;
                this.LineTypePattern = e.LineTypePattern;
                this.LineWeight = e.LineWeight;
                this.LineWeightMethod = e.LineWeightMethod;
                this.MaterialName = e.MaterialName;
            }
        }

        /// <summary>
        /// Removes unused vertices from this mesh.
        /// </summary>
        /// <param name="regen">Should the mesh be regenerated as well</param>
        internal void RemoveUnusedVertices(bool regen = true)
        {
            // Marks each vertex that at least one triangle references, then compacts Vertices and
            // rewrites the triangle indices through assoc. Example: five vertices with used = [T,
            // F, T, T, F] give num = 3 and assoc[0] = 0, assoc[2] = 1, assoc[3] = 2, so triangle
            // (0, 2, 3) becomes (0, 1, 2). When every vertex is used, both arrays are left as they
            // are.
            bool[] used = new bool[Vertices.Length];
            
            foreach (var t in Triangles)
            {
                used[t.V1] = used[t.V2] = used[t.V3] = true;
            }

            int[] assoc = new int[Vertices.Length];
            int num = used.Where(v => v == true).Count();
            if (num != Vertices.Length)
            {
                Point3D[] newVertices = new Point3D[num];
                int k = 0;
                for (int i = 0; i < Vertices.Length; i++)
                {
                    if (used[i])
                    {
                        assoc[i] = k;
                        newVertices[k] = Vertices[i];
                        k++;
                    }
                }
                
                // Triangle objects are edited in place rather than replaced, so any other array
                // holding the same triangle objects sees the new indices too; Split hands each
                // part triangle objects taken from this mesh's array.
                foreach (var t in Triangles)
                {
                    t.V1 = assoc[t.V1];
                    t.V2 = assoc[t.V2];
                    t.V3 = assoc[t.V3];
                }
                
                Vertices = newVertices;
            }

            // Index runs even when regen is false, so the triangles' Index and owner stay correct
            // after compaction.
            if (regen) RegenMesh();

            Index();
        }

        /// <summary>
        /// Regenerates the mesh.
        /// </summary>
        internal void RegenMesh()
        {
            // Does nothing unless both arrays exist. The order matters: Index comes first, so the
            // triangles are InsightTriangle objects with correct slots. Regen then runs with the
            // edge style set to Sharp, and after it the edge map is built from the Edges array
            // that Regen leaves. The style is switched to None only afterwards, when the
            // application setting hides edges, so the map is already built by then.
            if (Triangles != null && Vertices != null)
            {
                // Prepare to regenerate the mesh.
                Index();

                EdgeStyle = meshEdgeStyleType.Sharp;
                Regen(1);
                GenerateTriangleToGraphicEdgeConnectivity();

                // Hide edges by default.
                if (!InsightAppSetup.Singleton.ShowEdges) EdgeStyle = meshEdgeStyleType.None;
            }
        }

        /// <summary>
        /// Border-Edge method for simplification.
        /// </summary>
        /// <param name="dMax">The maximum deviation allowed</param>
        internal void Simplify(double dMax)
        {
            // Needs at least three triangles and a non-negative dMax; otherwise nothing happens. A
            // mesh over maxSize triangles is cut into parts that are simplified one by one and
            // then reassembled. A smaller mesh is welded and goes straight through the half-edge
            // simplifier.
            if (Triangles != null && Triangles.Length > 2 && dMax >= 0)
            {
                const int maxSize = 1000000; // Maximum number of triangles required to not split.

                if (Triangles.Length > maxSize)
                {
                    // The part count rounds up, so no part exceeds maxSize. For example, 2,500,000
                    // triangles give ceil(2.5) = 3 parts of about 833,334 triangles each, and each
                    // part takes the non-split branch when simplified.
                    List<InsightMesh> splitMeshes = Split((int)Math.Ceiling((double)Triangles.Length / maxSize));
                    // This mesh's arrays are dropped once the parts exist; Reconstruct refills
                    // them from the simplified parts.
                    Vertices = null;
                    Triangles = null;
                    
                    // Each part's TrianglesRemoved is forwarded through this mesh's handler, so
                    // listeners of this mesh see progress from every part. Subscribing and
                    // unsubscribing happen on the UI thread.
                    InsightApp.InUIThread(() => 
                    {
                        splitMeshes.ForEach(e => e.TrianglesRemoved += HalfEdgeData_TrianglesRemoved);
                    });
                    foreach (var m in splitMeshes)
                    {
                        m.Simplify(dMax);
                    }
                    InsightApp.InUIThread(() =>
                    {
                        splitMeshes.ForEach(e => e.TrianglesRemoved -= HalfEdgeData_TrianglesRemoved);
                    });
                    // Reconstruct concatenates the parts and calls RegenMesh itself, so returning
                    // early skips only the RegenMesh below.
                    Reconstruct(splitMeshes);
                    return;
                }
                else
                {
                    // Welding first gives the half-edge structure shared vertices between
                    // neighbouring triangles; IsWelded prevents a second weld.
                    if (!IsWelded) Weld();

                    // The half-edge structure is built from this mesh and simplified, then
                    // converted back into fresh vertex and triangle lists that replace this mesh's
                    // arrays. he.Clear releases the structure once those lists have been copied
                    // out.
                    HalfEdgeData he = new HalfEdgeData(this, true);
                    InsightApp.InUIThread(() => he.TrianglesRemoved += HalfEdgeData_TrianglesRemoved);
                    he.Simplify(dMax);
                    List<Point3D> p;
                    List<InsightTriangle> t;
                    he.ConvertToInsightMesh(out p, out t);
                    Vertices = p.ToArray();
                    Triangles = t.ToArray();
                    he.Clear();
                    InsightApp.InUIThread(() => he.TrianglesRemoved -= HalfEdgeData_TrianglesRemoved);
                }

                // RegenMesh re-indexes the new triangles and rebuilds the graphics and the edge
                // map for the simplified geometry.
                RegenMesh();
            }
        }

        /// <summary>
        /// Relays simplification progress from a half-edge structure or a split part to subscribers
        /// of this mesh, on the UI thread and with this mesh as sender. The null-conditional call
        /// makes an event with no subscribers a no-op.
        /// </summary>
        private void HalfEdgeData_TrianglesRemoved(object sender, SimplificationEventArgs e)
        {
            InsightApp.InUIThread(() => TrianglesRemoved?.Invoke(this, e));
        }
        
        /// <summary>
        /// Welds a mesh using the octree method, the best precision is gained by reducing e.
        /// </summary>
        /// <param name="e">The threshold distance to remove points within</param>
        /// <param name="autoUpdate">Automatically update the mesh after calling this function (this should be set to false if this is used in conjunction with other functions i.e. simplification)</param>
        internal void Weld(double e = 1E-06, bool autoUpdate = true)
        {
            // Merges vertices that lie closer than e to each other. A point octree buckets the
            // vertices, and only pairs inside a leaf voxel holding more than one vertex are
            // compared, which avoids comparing every pair. welded maps each vertex index to the
            // index it is merged into; an entry equal to its own index marks a surviving vertex.
            // Meshes with fewer than two triangles are left alone, and IsWelded stays unchanged
            // for them.
            if (Triangles != null && Triangles.Length > 1)
            {
                // Squared distances are compared against e² to avoid square roots; with e = 1E-06
                // the limit is 1E-12.
                double esqu = e * e;
                List<int> welded = Common.Utilities.IntegerList(0, Vertices.Length - 1); // Contains index of original point to weld identical points to.
                PointCloudOctree octree = new PointCloudOctree(this, 10, 1);
                List<PointCloudVoxel> vl = octree.GetUndividedVoxels().Where(v => v.ContainedObjects.Count > 1).ToList();
                List<int> l;
                int pf, ps;
                double delta, distanceSquared;
                int l2;
                Point3D ppf, pps;

                foreach (var v in vl)
                {
                    if (v.Children != null || v.ContainedObjects.Count <= 1) continue; // Don't continue if this voxel has child voxels, or there's no triangles in this voxel.
                    l = v.ContainedObjects;
                    l2 = l.Count;
                    for (int i = 0; i < l2 - 1; i++)
                    {
                        pf = l[i];
                        // A vertex already merged into another is skipped both as target and as
                        // candidate. Within a voxel every entry in welded therefore points
                        // straight at a surviving vertex, and one lookup is enough when the
                        // triangles are rewritten.
                        if (welded[pf] != pf) continue;
                        ppf = Vertices[pf];
                        for (int j = i + 1; j < l2; j++)
                        {
                            ps = l[j];
                            if (welded[ps] != ps) continue;
                            pps = Vertices[ps];

                            // The squared distance is built one axis at a time and abandoned as
                            // soon as it reaches e². For example, a difference of 2E-06 in X alone
                            // already gives 4E-12 ≥ 1E-12, so Y and Z are never read.
                            delta = ppf.X - pps.X;
                            distanceSquared = delta * delta;
                            if (distanceSquared >= esqu) continue; // No point in further comparison.

                            delta = ppf.Y - pps.Y;
                            distanceSquared += delta * delta;
                            if (distanceSquared >= esqu) continue; // No point in further comparison.

                            delta = ppf.Z - pps.Z;
                            distanceSquared += delta * delta;
                            if (distanceSquared >= esqu) continue; // No point in further comparison.

                            // Points are within the threshold, so the index map is updated.
                            welded[ps] = pf;
                        }
                    }
                }

                // Updates the triangles to point to welded details.
                for (int i = 0; i < Triangles.Length; i++)
                {
                    // Every triangle is replaced by a new InsightTriangle mapped through welded,
                    // so a triangle whose corners merged can end up with repeated indices.
                    // RemoveUnusedVertices then drops the vertices nothing points to and, when
                    // autoUpdate is set, regenerates the mesh.
                    Triangles[i] = new InsightTriangle(welded[Triangles[i].V1], welded[Triangles[i].V2], welded[Triangles[i].V3]);
                }
                RemoveUnusedVertices(autoUpdate);
                IsWelded = true;
                // The octree is cleared once the index map has been applied to the triangles.
                octree.Clear();
                octree = null;
            }
        }

        /// <summary>
        /// Closes the holes in the mesh.
        /// </summary>
        internal void MakeWatertight()
        {
            // Fills holes by finding boundary loops of unpaired half-edges and fanning triangles
            // across each loop. Needs at least three triangles, and welds first so that coincident
            // boundary vertices are shared. The new triangles are appended without Index or
            // RegenMesh, so a caller that displays the mesh afterwards has to regenerate it.
            if (Triangles != null && Triangles.Length > 2)
            {
                if (!IsWelded) Weld();
                HalfEdgeData hedata = new HalfEdgeData(this, true);
                List<HalfEdge> edges = hedata.Edges.Where(e => e.Paired == null).ToList(); // Gets all loose ends.

                List<HalfEdge> l = new List<HalfEdge>();
                List<List<HalfEdge>> chain = new List<List<HalfEdge>>();
                List<InsightTriangle> triangles = new List<InsightTriangle>();
                foreach (var edge in edges)
                {
                    // Edges already used in a closed loop are skipped, so each hole is filled only
                    // once even though the loop visits all of its edges.
                    if (edge.Considered) continue;
                    chain.Clear();
                    chain.Add(new List<HalfEdge> { edge });
                    l = null;
                    // Grows candidate paths breadth-first from edge. The search gives up when no
                    // path remains, when there are ten or more paths, or when any path reaches 25
                    // edges, so very large or heavily branched holes stay open.
                    while (l == null && chain.Count > 0 && chain.Count < 10 && chain.Max(r => r.Count) < 25)
                    {
                        List<List<HalfEdge>> add = new List<List<HalfEdge>>();
                        foreach (var cl in chain)
                        {
                            // Paths are extended from the Start vertex of their last edge along
                            // unpaired, unconsidered edges that meet there. The first such edge
                            // extends the path in place and each further one forks a copy into
                            // add, so a vertex with two candidate edges yields two paths.
                            HalfEdgeVertex start = cl[cl.Count - 1].Start;
                            bool used = false;
                            for (int k = 0; k < start.ConnectedEdges.Count; k++)
                            {
                                if (start.ConnectedEdges[k].Paired != null || start.ConnectedEdges[k].Considered) continue;
                                if (!used) cl.Add( start.ConnectedEdges[k]);
                                else
                                {
                                    List<HalfEdge> nlist = new List<HalfEdge>(cl) { start.ConnectedEdges[k] };
                                    add.Add(nlist);
                                }
                                used = true;
                            }
                            // A path with no way forward gets a null marker and is removed right
                            // after this loop.
                            if (!used) cl.Add(null); // Terminates the chain.
                        }
                        chain.RemoveAll(r => r.Last() == null);
                        chain.AddRange(add);

                        // A path is closed once its last edge starts at the End vertex of the
                        // starting edge; the first such path becomes l.
                        if (chain.Any(r => r.Last().Start == edge.End)) l = chain.First(r => r.Last().Start == edge.End);
                    }
                    if (l != null)
                    {
                        // Fans from the End vertex of the first edge, giving l.Count − 2
                        // triangles. With End vertices e0 to e3 of a four-edge loop, the triangles
                        // are (e0, e1, e2) and (e0, e2, e3).
                        for (int i = 0; i < l.Count - 2; i++)
                        {
                            triangles.Add(new InsightTriangle(l[0].End.Index, l[i + 1].End.Index, l[i + 2].End.Index));
                        }
                        l.ForEach(e => e.Considered = true);
                    }
                }

                // New triangles are appended only after the search, so the half-edge data built
                // above keeps matching the original triangles throughout.
                Triangles = Triangles.Concat(triangles).ToArray();
            }
        }

        /// <summary>
        /// Returns the area vector for triangle <paramref name="t"/> (a vector perpendicular to the triangle, where the length is the area).
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        internal Vector3D TriangleAreaVector(IndexTriangle t)
        {
            // Returns half the cross product of the two edges from the first corner: a vector
            // normal to the triangle whose length is its area and whose direction follows the
            // winding. Corners (0,0,0), (1,0,0), (0,1,0) give (0, 0, 0.5). Repeated indices or a
            // zero-length edge give the zero vector instead.
            if (t.V1 == t.V2 || t.V1 == t.V3 || t.V2 == t.V3) return new Vector3D();

            Point3D p1 = Vertices[t.V1];
            Point3D p2 = Vertices[t.V2];
            Point3D p3 = Vertices[t.V3];
            Vector3D A = Vector3D.Subtract(p2, p1);
            Vector3D B = Vector3D.Subtract(p3, p1);
            if (A.Length == 0 || B.Length == 0) return new Vector3D();

            return 0.5 * Vector3D.Cross(A, B);
        }

        /// <summary>
        /// Returns the area for triangle <paramref name="t"/>.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        internal double TriangleArea(IndexTriangle t)
        {
            // Computes the same cross product as TriangleAreaVector, component by component, and
            // returns half its length. There is no early exit, so repeated corners simply give
            // area 0. The y component is written negated, which equals e1z·e2x − e1x·e2z. Corners
            // (0,0,0), (1,0,0), (0,1,0) give the cross product (0,0,1) and an area of 0.5.
            Point3D p1 = Vertices[t.V1];
            Point3D p2 = Vertices[t.V2];
            Point3D p3 = Vertices[t.V3];
            double e1x = p2.X - p1.X;
            double e1y = p2.Y - p1.Y;
            double e1z = p2.Z - p1.Z;
            double e2x = p3.X - p1.X;
            double e2y = p3.Y - p1.Y;
            double e2z = p3.Z - p1.Z;
            double x = e1y * e2z - e2y * e1z;
            double y = (e1x * e2z - e2x * e1z) * -1;
            double z = e1x * e2y - e2x * e1y;

            return 0.5 * Math.Sqrt(x*x + y*y + z*z);
        }

        /// <summary>
        /// Returns the area for triangle <paramref name="t"/> given <paramref name="view"/>.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        internal double TriangleArea(IndexTriangle t, Vector3D view) => Math.Abs(Vector3D.Dot(TriangleAreaVector(t), view));

        /// <summary>
        /// Calculates the area of the mesh in m^2.
        /// </summary>
        /// <returns></returns>
        internal double TotalArea()
        {
            // Sums the unprojected triangle areas; a null Triangles array gives 0, and an empty
            // one gives 0 from Sum.
            if (Triangles != null)
            {
                // Calculate the area.
                return Triangles.Sum(t => TriangleArea(t));
            }
            return 0;
        }

        /// <summary>
        /// Calculates the area for viewpoint <paramref name="view"/> of the mesh in m^2.
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        internal double TotalArea(Vector3D view)
        {
            // Sums, for each triangle, the absolute dot product of its area vector with view. With
            // a unit view vector each term is the triangle's area projected onto a plane normal to
            // view, and triangles facing away count positively too. The right triangle above gives
            // 0.5 for view (0,0,1) and 0 for (1,0,0). A null Triangles array gives 0.
            if (Triangles != null)
            {
                // Calculate the area.
                return Triangles.Sum(t => TriangleArea(t, view));
            }
            return 0;
        }

        /// <summary>
        /// Returns the centroid for triangle <paramref name="t"/>.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        internal Point3D TriangleCentroid(IndexTriangle t)
        {
            // Averages the three corners; a triangle with repeated indices returns the origin
            // rather than a midpoint.
            if (t.V1 == t.V2 || t.V1 == t.V3 || t.V2 == t.V3) return new Point3D();

            return new Point3D(
                (1d / 3) * (Vertices[t.V1].X + Vertices[t.V2].X + Vertices[t.V3].X),
                (1d / 3) * (Vertices[t.V1].Y + Vertices[t.V2].Y + Vertices[t.V3].Y),
                (1d / 3) * (Vertices[t.V1].Z + Vertices[t.V2].Z + Vertices[t.V3].Z)
            );
        }

        /// <summary>
        /// Reverts triangles.
        /// </summary>
        internal void ReverseTriangles()
        {
            // Requires a non-null Triangles array. The triangles are first upgraded so that
            // ReverseTriangle can be called on every element; FlipNormal from the base Mesh is
            // applied after that.
            for (int i = 0; i < Triangles.Length; i++)
            {
                // Upgrade to InsightTriangles.
                if (!(Triangles[i] is InsightTriangle))
                    Triangles[i] = new InsightTriangle(Triangles[i].V1, Triangles[i].V2, Triangles[i].V3);
            }
            foreach (InsightTriangle tri in Triangles)
                tri.ReverseTriangle();
            FlipNormal();
        }

        /// <summary>
        /// Calculates the mesh volume. Shoelace method.
        /// </summary>
        /// <returns></returns>
        internal double CalcVolume()
        {
            // Applies the divergence theorem with the field (x, 0, 0): the volume is the sum over
            // triangles of the area vector's X component times the centroid's X. For a unit cube
            // with outward winding, the two triangles on face x = 1 contribute 0.5 × 1 each, face
            // x = 0 contributes 0, and the other faces have a zero X component, so the total is 1.
            // Inward winding makes the result negative. Four triangles are the minimum accepted.
            if (Triangles != null && Triangles.Length > 3)
            {
                return Triangles.Sum(t =>
                {
                    var normal = TriangleAreaVector(t);
                    var cent = TriangleCentroid(t);
                    return normal.X * cent.X;
                });
            }
            return 0;
        }

        /// <summary>
        /// Returns the box as top left, bottom right for <paramref name="angleFromX"/> in the form of (xmin,xmax,ymin,ymax,zmin,zmax).
        /// </summary>
        /// <param name="angleFromX"></param>
        /// <returns></returns>
        internal (Point3D tl, Point3D br) GetOctreeBoundingBox(double angleFromX)
        {
            // Each InsightTriangle reports its bounds for angleFromX as (xmin, xmax, ymin, ymax,
            // zmin, zmax). The minima of items 1, 3 and 5 form one corner and the maxima of items
            // 2, 4 and 6 the other. Needs at least one triangle, and every triangle must be an
            // InsightTriangle: Min on an empty list throws, and a plain IndexTriangle casts to
            // null.
            var bounds = Triangles.Select(t => (t as InsightTriangle).GetOctreeBoundingBox(angleFromX)).ToList();
            return (new Point3D(bounds.Min(b => b.Item1), bounds.Min(b => b.Item3), bounds.Min(b => b.Item5)), new Point3D(
                bounds.Max(b => b.Item2), bounds.Max(b => b.Item4), bounds.Max(b => b.Item6)));
        }

        /// <summary>
        /// Gets the centroid of the mesh
        /// </summary>
        /// <returns></returns>
        internal Point3D GetCentroid()
        {
            // Area-weighted centroid of the surface, not of the enclosed volume: each triangle's
            // corner average is weighted by its area. Two triangles with areas 1 and 3 and
            // centroid X values 0 and 4 give X = (0·1 + 4·3)/4 = 3. The factor named _6th holds
            // one third. With no triangles or zero total area the sums stay 0 and the origin is
            // returned.
            double xbar = 0; double ybar = 0; double zbar = 0; double abar;
            double totalArea = 0, _6th = (double)1 / 3;

            if (Triangles != null)
            {
                Point3D a, b, c;
                Vector3D ba, cb;

                foreach (var t in Triangles)
                {
                    a = Vertices[t.V1];
                    b = Vertices[t.V2];
                    c = Vertices[t.V3];
                    ba = Vector3D.Subtract(b, a);
                    cb = Vector3D.Subtract(c, a);
                    abar = .5 * Math.Abs(Vector3D.Cross(ba, cb).Length);
                    xbar += (a.X + b.X + c.X) * abar * _6th;
                    ybar += (a.Y + b.Y + c.Y) * abar * _6th;
                    zbar += (a.Z + b.Z + c.Z) * abar * _6th;
                    totalArea += abar;
                }
            }

            if (totalArea > 0)
            {
                xbar /= totalArea;
                ybar /= totalArea;
                zbar /= totalArea;
            }

            return new Point3D(xbar, ybar, zbar);
        }

        /// <summary>
        /// Returns the first normal of the mesh.
        /// </summary>
        /// <param name="normalize"></param>
        /// <returns></returns>
        internal Vector3D GetFirstNormal(bool normalize = false)
        {
            // Returns a new vector built from the first entry of Normals, or (1, 0, 0) when there
            // are no normals. Normalisation is skipped when the length is already exactly 1.
            if (Normals != null && Normals.Any())
            {
                Vector3D n = new Vector3D(Normals[0].X, Normals[0].Y, Normals[0].Z);
                if (normalize && n.Length != 1) n.Normalize();
                return n;
            }
            return new Vector3D(1, 0, 0);
        }

        /// <summary>
        /// Returns the area weighted normal of the mesh.
        /// </summary>
        /// <param name="normalize"></param>
        /// <returns></returns>
        internal Vector3D GetAreaWeightedNormal(bool normalize = false) 
        {
            // Uses the component-wise average of the Normals array when there is one. Otherwise it
            // averages each triangle's GetNormalT tuple, and with neither it returns (1, 0, 0).
            // The triangle branch casts to InsightTriangle, so it needs indexed triangles.
            // Opposing normals can cancel, so the average may be short or zero before normalising.
            Vector3D n;
            if (Normals != null && Normals.Any())
            {
                n = new Vector3D(Normals.Average(v => v.X), Normals.Average(v => v.Y), Normals.Average(v => v.Z));
            }
            else if (Triangles != null && Triangles.Any())
            {
                var normals = Triangles.ToList().Select(t => (t as InsightTriangle).GetNormalT()).ToList();
                n = new Vector3D(normals.Average(v => v.Item1), normals.Average(v => v.Item2), normals.Average(v => v.Item3));
            }
            else
            {
                n = new Vector3D(1, 0, 0);
            }

            if (normalize && n.Length != 1) n.Normalize();
            return n;
        }

        /// <summary>
        /// Gets all the connected triangles to <paramref name="triangle"/>.
        /// </summary>
        /// <param name="triangle"></param>
        /// <returns></returns>
        internal List<InsightTriangle> GetConnectedTriangles(InsightTriangle triangle)
        {
            // Collects every triangle reachable from triangle through shared edges, ring by ring:
            // the starting triangle first, then its neighbours, then theirs. Faces are matched to
            // triangles by position, which assumes HalfEdgeData creates its faces in the order of
            // Triangles. First throws when triangle is not in the mesh.
            HalfEdgeData he = new HalfEdgeData(this, false);
            List<InsightTriangle> its = new List<InsightTriangle>();
            its.AddRange(Triangles.Select(t => t as InsightTriangle));

            for (int cnt = 0; cnt < he.Faces.Count; cnt++)
            {
                he.Faces[cnt].AssociatedTriangle = its[cnt];
            }

            HalfEdgeFace startFace = he.Faces.First(f => f.AssociatedTriangle.Equals(triangle));
            List<HalfEdgeFace> faces = new List<HalfEdgeFace>() { startFace };
            List<HalfEdgeFace> ring = new List<HalfEdgeFace>() { startFace };
            List<HalfEdgeFace> newRing = new List<HalfEdgeFace>();
            // All faces are reset so that marks left on them do not block this traversal.
            he.Faces.ForEach(f => f.Considered = false);
            startFace.Considered = true;

            while (true)
            {
                newRing = new List<HalfEdgeFace>();
                foreach (var edge in ring)
                {
                    newRing.AddRange(edge.GetConnectedFaces().Where(ff => !ff.Considered));
                }
                // The loop ends when a ring adds nothing new, that is, when the connected
                // component is exhausted.
                if (newRing.Count == 0) break;
                // Distinct removes faces that two faces of the same ring both reached, so no
                // triangle appears twice in the result.
                newRing = newRing.Distinct().ToList();
                faces.AddRange(newRing);
                newRing.ForEach(f => f.Considered = true);
                ring = newRing;
            }
            
            return faces.Select(f => f.AssociatedTriangle).ToList();
        }

        /// <summary>
        /// Returns the normal from <paramref name="index"/> for the mesh without regenerating normals through safe parameter method.
        /// </summary>
        /// <returns></returns>
        internal Vector3D GetNormal(int index, bool normalize = false) => GetNormal(Triangles[index], normalize);

        /// <summary>
        /// Returns the normal for <paramref name="triangle"/> for the mesh without regenerating normals through safe parameter method.
        /// </summary>
        /// <returns></returns>
        internal Vector3D GetNormal(IndexTriangle triangle, bool normalize = false)
        {
            // Takes the cross product of the triangle's three corner positions via
            // Common.Utilities, read straight from Vertices without reading or regenerating the
            // Normals array; normalize scales it to unit length.
            var normal = Common.Utilities.CrossProduct(
                Vertices[triangle.V1], Vertices[triangle.V2], Vertices[triangle.V3]);
            if (normalize) normal.Normalize();
            return normal;
        }

        /// <summary>
        /// Returns the normal from <paramref name="index"/> for the mesh without regenerating normals through safe parameter method via tuple.
        /// </summary>
        /// <returns></returns>
        internal (double x, double y, double z) GetNormalT(int index, bool normalize = false) => GetNormalT(Triangles[index], normalize);

        /// <summary>
        /// Returns the normal for <paramref name="triangle"/> for the mesh without regenerating normals through safe parameter method via tuple.
        /// </summary>
        /// <returns></returns>
        internal (double x, double y, double z) GetNormalT(IndexTriangle triangle, bool normalize = false)
        {
            // Same as GetNormal, but returns a tuple. When normalize is set and the cross product
            // has zero length, the divisions give NaN components.
            var normal = Common.Utilities.CrossProductT(
                Vertices[triangle.V1], Vertices[triangle.V2], Vertices[triangle.V3]);
            double x = normal.Item1, y = normal.Item2, z = normal.Item3;
            if (normalize)
            {
                double ax = Math.Sqrt(x*x + y*y + z*z);
                x /= ax;
                y /= ax;
                z /= ax;
            }
            return (x, y, z);
        }

        /// <summary>
        /// Gets the first point within the mesh point list. Point may not lie within the mesh object.
        /// </summary>
        /// <returns></returns>
        internal Point3D FirstPoint()
        {
            // Returns the origin when there are no vertices, and otherwise Vertices[0], which need
            // not belong to any triangle.
            if (Vertices == null || Vertices.Length == 0) return Point3D.Origin;
            return Vertices[0];
        }


        /// <summary>
        /// Returns a random point within triangle <paramref name="t"/>.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        internal Point3D GetRandomPointIn(IndexTriangle t)
        {
            // Samples uniformly over the triangle's area. With s = √r1, the weights 1 − s, s(1 −
            // r2) and s·r2 are non-negative and always sum to 1, and the square root keeps samples
            // from bunching at p1. For r1 = 0.25 and r2 = 0.5, s = 0.5 and the weights are 0.5,
            // 0.25 and 0.25. Repeated indices return null.
            if (t.V1 == t.V2 || t.V1 == t.V3 || t.V2 == t.V3) return null;
            Point3D p1 = Vertices[t.V1];
            Point3D p2 = Vertices[t.V2];
            Point3D p3 = Vertices[t.V3];
            Vector3D A = Vector3D.Subtract(p2, p1);
            Vector3D B = Vector3D.Subtract(p3, p1);
            double r1 = ThreadSafeRandom.NextDouble();
            double r2 = ThreadSafeRandom.NextDouble();
            double r1sqrt = Math.Sqrt(r1);
            return (1 - r1sqrt) * p1 + r1sqrt * (1 - r2) * p2 + r1sqrt * r2 * p3;
        }

        /// <summary>
        /// Returns a non-uniformly but geometrically weighted collection of random points. Pseudo-Random algorithm.
        /// </summary>
        /// <param name="nPoints"></param>
        /// <returns></returns>
        internal List<Point3D> GetRandomPoints(int nPoints)
        {
            // Picks a triangle per sample with probability proportional to its area, then a
            // uniform point inside it. chance holds the lower bound of each triangle's interval in
            // [0, 1): areas 1 and 3 give chance = [0, 0.25], so a draw of 0.1 selects triangle 0
            // and a draw of 0.6 selects triangle 1. FindLastIndex takes the last bound not above
            // the draw, so a zero-area triangle whose bound equals the next one is passed over.
            // Needs at least one triangle.
            double random;
            List<Point3D> points = new List<Point3D>();
            List<double> areas = Triangles.Select(t => TriangleArea(t)).ToList();
            double total = areas.Sum();
            List<double> chance = new List<double>(areas.Count)
            {
                0
            };
            
            for (int j = 0; j < areas.Count() - 1; j++)
            {
                chance.Add(chance[j] + (areas[j] / total));
            }
            
            for (int i = 0; i < nPoints; i++)
            {
                random = ThreadSafeRandom.NextDouble();
                int index = chance.FindLastIndex(d => random >= d);
                IndexTriangle tri = Triangles[index];
                points.Add(GetRandomPointIn(tri));
            }
            return points;
        }

        /// <summary>
        /// Exports the mesh to a STL ASCII file.
        /// </summary>
        /// <param name="name"></param>
        internal void ExportToCAD(string name = "mesh")
        {
            // Asks for a file name and writes one ASCII STL facet per triangle: the normalised
            // cross product of the two edges from the first corner, then the three vertices. A
            // cancelled dialog writes nothing. Any exception while building or writing the text is
            // caught and discarded, and no confirmation is shown in that case.
            var filename = Export.Export.ExportDialog(ExportFileTypes.STLA);
            if (filename != null)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("solid " + name);
                    Vector3D normal;
                    Point3D p1, p2, p3;
                    // "e" writes scientific notation with six decimals, so 1.5 becomes
                    // 1.500000e+000. Formatting uses the invariant culture.
                    string accuracy = "e";
                    IFormatProvider inv = CultureInfo.InvariantCulture;
                    for (int i = 0; i < Triangles.Length; i++)
                    {
                        p1 = Vertices[Triangles[i].V1];
                        p2 = Vertices[Triangles[i].V2];
                        p3 = Vertices[Triangles[i].V3];
                        // The facet normal follows the triangle winding, so reversed triangles
                        // export with reversed normals.
                        normal = Vector3D.Cross(p2 - p1, p3 - p1);
                        normal.Normalize();
                        sb.AppendLine("facet normal " + normal.X.ToString(accuracy, inv) + " " + normal.Y.ToString(accuracy, inv) 
                            + " " + normal.Z.ToString(accuracy, inv));
                        sb.AppendLine("outer loop");
                        sb.AppendLine("vertex " + p1.X.ToString(accuracy, inv) + " " + p1.Y.ToString(accuracy, inv) + " " + p1.Z.ToString(accuracy, inv));
                        sb.AppendLine("vertex " + p2.X.ToString(accuracy, inv) + " " + p2.Y.ToString(accuracy, inv) + " " + p2.Z.ToString(accuracy, inv));
                        sb.AppendLine("vertex " + p3.X.ToString(accuracy, inv) + " " + p3.Y.ToString(accuracy, inv) + " " + p3.Z.ToString(accuracy, inv));
                        sb.AppendLine("endloop");
                        sb.AppendLine("endfacet");
                    }
                    sb.AppendLine("endsolid " + name);

                    File.WriteAllText(filename, sb.ToString());

                    Export.Export.ShowFileSaveConfirmation(filename);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Checks if a point <paramref name="p1"/> intersects with the mesh along direction <paramref name="D"/>.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="D"></param>
        /// <returns></returns>
        internal List<double> LineTriangleIntersection(Point3D p1, Vector3D D, int maxIntersections = -1, bool infiniteRay = false,
            bool ordered = true, bool calcFirstIntersected = false, bool includeEdges = false, bool distinct = false)
        {
            // Ray–triangle test in the Möller–Trumbore form. Each returned t is a multiple of D
            // from p1, so with infiniteRay false only hits on the segment from p1 to p1 + D are
            // kept. Example: p1 = (0.2, 0.2, 1), D = (0, 0, −2) and the triangle (0,0,0), (1,0,0),
            // (0,1,0) give det = 2, both barycentric values equal to 0.2, and t = 0.5, which is
            // the point (0.2, 0.2, 0).
            Vector3D p, q, edge1, edge2, tvec;
            double det, u, v, t, firstIntersection = double.MaxValue;
            List<double> intersections = new List<double>();
            double epsilon = 0.000000001;

            foreach (var triangle in Triangles)
            {
                edge1 = Vector3D.Subtract(Vertices[triangle.V2], Vertices[triangle.V1]);
                edge2 = Vector3D.Subtract(Vertices[triangle.V3], Vertices[triangle.V1]);
                tvec = Vector3D.Subtract(p1, Vertices[triangle.V1]);

                p = Vector3D.Cross(D, edge2);
                det = Vector3D.Dot(p, edge1);

                if (det > -epsilon && det < epsilon) continue; // Ray is parallel to triangle.

                v = Vector3D.Dot(tvec, p) / det;
                // With includeEdges false the bounds are strict, so a ray through an edge or
                // corner of a triangle is not counted. With it true, hits on the border count,
                // possibly once for each triangle sharing that edge.
                if ((includeEdges ? v < 0 || v > 1 : v <= 0 || v >= 1)) continue; // Bad intersection.

                q = Vector3D.Cross(tvec, edge1);

                u = Vector3D.Dot(q, D) / det;
                if ((includeEdges ? u < 0 || v + u > 1 : u <= 0 || v + u >= 1)) continue; // Bad intersection.

                t = Vector3D.Dot(q, edge2) / det;

                // A negative t lies behind p1 and is always rejected; a t above 1 is rejected only
                // for a finite segment.
                if (0 > t || (!infiniteRay && t > 1)) continue; // Bad intersection.
                // distinct compares t values exactly, so only bit-identical hits are merged.
                if (distinct && intersections.Contains(t)) continue; // Coincident intersection.

                intersections.Add(t);
                if (calcFirstIntersected && t < firstIntersection) firstIntersection = t;
                // When maxIntersections is set the loop stops early, so which hits are returned
                // depends on the order of Triangles.
                if (maxIntersections > 0 && intersections.Count >= maxIntersections) break; // Only calculate as many intersections as wanted.
            }

            // Sorting is by ascending t, nearest first; lists with zero or one entry come back as
            // built.
            if (intersections.Count > 1)
            {
                if (!ordered) return intersections;
                return intersections.OrderBy(x => x).ToList();
            }
            else return intersections;
        }

        /// <summary>
        /// Splits a mesh into <paramref name="numParts"/> sub-meshes and returns a collection of the created parts.
        /// </summary>
        /// <param name="numParts"></param>
        /// <param name="removedUnused"></param>
        /// <returns></returns>
        internal List<InsightMesh> Split(int numParts, bool removedUnused = true)
        {
            // Cuts Triangles into numParts consecutive runs whose sizes differ by at most one. For
            // 10 triangles and 3 parts, pStart = ceil(i·10/3) and pEnd = ceil((i+1)·10/3) − 1 give
            // the ranges 0–3, 4–6 and 7–9. Each part starts with this mesh's Vertices array and
            // the same triangle objects. With removedUnused, RemoveUnusedVertices gives the part
            // its own compacted vertex array, remaps those shared triangle objects in place and
            // regenerates the part.
            List<InsightMesh> meshs = new List<InsightMesh>(numParts);
            InsightMesh mc;
            int pStart, pEnd;
            for (int i = 0; i < numParts; i++)
            {
                mc = new InsightMesh(meshNatureType.Smooth);
                pStart = (int)Math.Ceiling((double)(i * Triangles.Length) / numParts);
                pEnd = (int)Math.Ceiling((double)((i + 1) * Triangles.Length) / numParts) - 1;
                mc.Vertices = Vertices;
                mc.Triangles = Triangles.ToList().GetRange(pStart, pEnd - pStart + 1).ToArray();

                if (removedUnused) mc.RemoveUnusedVertices();
                // The weld state is inherited, so Simplify on a part does not weld it again.
                mc.IsWelded = IsWelded;
                meshs.Add(mc);
            }
            return meshs;
        }

        /// <summary>
        /// Reconstructs this mesh from multiple child meshs.
        /// </summary>
        /// <param name="partMeshes"></param>
        internal void Reconstruct(List<InsightMesh> partMeshes)
        {
            // Appends each part's vertices and shifts its triangle indices by the number of
            // vertices already collected. If the first part has 4 vertices, the second part's
            // triangle (0, 1, 2) becomes (4, 5, 6). Nothing is welded here, so vertices shared
            // along part boundaries stay as separate copies.
            List<Point3D> newPoints = new List<Point3D>(partMeshes.Sum(m => m.Vertices.Length));
            List<IndexTriangle> newTriangles = new List<IndexTriangle>(partMeshes.Sum(m => m.Triangles.Length));
            int offset = 0;
            foreach (var p in partMeshes)
            {
                offset = newPoints.Count;
                newPoints.AddRange(p.Vertices.ToList());
                newTriangles.AddRange(p.Triangles.Select(t => new InsightTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset)));
            }

            Vertices = newPoints.ToArray();
            Triangles = newTriangles.ToArray();

            RegenMesh();
        }

        /// <summary>
        /// Merges another mesh with this mesh.
        /// </summary>
        /// <param name="another"></param>
        internal void MergeWith(InsightMesh another, bool regen = true)
        {
            // Appends another's vertices after this mesh's own and shifts its indices by the old
            // vertex count, as Reconstruct does. This mesh's Vertices and Triangles must be
            // non-null. The appended triangles are plain IndexTriangle objects until Index runs;
            // RegenMesh runs it, but with regen false they stay plain.
            if (another != null && another.Vertices != null && another.Triangles != null)
            {
                int offset = Vertices.Length;
                Vertices = Vertices.Concat(another.Vertices).ToArray();
                Triangles = Triangles.Concat(another.Triangles.Select(t => 
                    new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset))).ToArray();
                if (regen) RegenMesh();
            }
        }

        /// <summary>
        /// Merges the given partial meshes into a single parent mesh and returns it.
        /// </summary>
        /// <param name="partMeshes"></param>
        internal static InsightMesh Merge(List<InsightMesh> partMeshes, meshNatureType meshNature)
        {
            // Builds a new mesh of the given nature from the parts, using the same offset scheme
            // as Reconstruct, and regenerates it. The triangles are new objects, while the Point3D
            // objects are the parts' own.
            InsightMesh newMesh = new InsightMesh(meshNature);
            List<Point3D> newPoints = new List<Point3D>(partMeshes.Sum(m => m.Vertices.Length));
            List<IndexTriangle> newTriangles = new List<IndexTriangle>(partMeshes.Sum(m => m.Triangles.Length));
            int offset = 0;
            foreach (var p in partMeshes)
            {
                offset = newPoints.Count;
                newPoints.AddRange(p.Vertices.ToList());
                newTriangles.AddRange(p.Triangles.Select(t => new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset)));
            }

            newMesh.Vertices = newPoints.ToArray();
            newMesh.Triangles = newTriangles.ToArray();

            newMesh.RegenMesh();

            return newMesh;
        }

        /// <summary>
        /// Expands or shrinks the mesh by size <paramref name="d"/>.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="expand"></param>
        internal void Expand(double d, bool expand = true)
        {
            // Moves each vertex along its area-weighted vertex normal, the sum of the area vectors
            // of the triangles that use it, normalised and scaled by d; expand false moves it the
            // other way. A vertex in two triangles with area vectors (0, 0, 0.5) and (0.5, 0, 0)
            // sums to (0.5, 0, 0.5), normalises to about (0.707, 0, 0.707) and moves by (1.414, 0,
            // 1.414) for d = 2. Vertices that no triangle uses keep a null normal and stay put.
            // Points are edited in place.
            Vector3D[] normals = new Vector3D[Vertices.Length];
            int i;
            Vector3D A;
            int[] inds;
            for (int j = 0; j < Triangles.Length; j++)
            {
                // Degenerate triangles contribute a zero area vector, so they do not tilt the
                // vertex normals.
                A = TriangleAreaVector(Triangles[j]);
                inds = Triangles[j].ToArray();
                for (int k = 0; k < 3; k++)
                {
                    i = inds[k];
                    if (normals[i] == null) normals[i] = new Vector3D();
                    normals[i].X += A.X;
                    normals[i].Y += A.Y;
                    normals[i].Z += A.Z;
                }
            }
            for (int j = 0; j < Vertices.Length; j++)
            {
                if (normals[j] != null)
                {
                    normals[j].Normalize();
                    normals[j].X *= d;
                    normals[j].Y *= d;
                    normals[j].Z *= d;
                    if (expand)
                    {
                        Vertices[j].X += normals[j].X;
                        Vertices[j].Y += normals[j].Y;
                        Vertices[j].Z += normals[j].Z;
                    }
                    else
                    {
                        Vertices[j].X -= normals[j].X;
                        Vertices[j].Y -= normals[j].Y;
                        Vertices[j].Z -= normals[j].Z;
                    }
                }
            }
            RegenMesh();
        }

        /// <summary>
        /// Returns whether point (<paramref name="x"/>, <paramref name="y"/>, <paramref name="z"/>) lies within <paramref name="eps"/> distance to the mesh.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="eps"></param>
        /// <returns></returns>
        internal bool PointOnMeshSurface(double x, double y, double z, double eps = 1E-06)
        {
            // Returns true as soon as Common.Utilities.IsPointInTriangle finds any triangle
            // holding the point within eps; a null Triangles array gives false.
            if (Triangles == null) return false;

            return Triangles.Any(t => Common.Utilities.IsPointInTriangle(Vertices[t.V1], Vertices[t.V2], Vertices[t.V3], x, y, z, eps));
        }
        
        /// <summary>
        /// Convenience overload that takes the coordinates from p.
        /// </summary>
        internal bool PointOnMeshSurface(Point3D p, double eps = 1E-06) => PointOnMeshSurface(p.X, p.Y, p.Z, eps);

        /// <summary>
        /// Shows this mesh inside the graphical environment with <paramref name="color"/>.
        /// </summary>
        /// <param name="color"></param>
        internal void Show(System.Drawing.Color color, bool includeNormals = false)
        {
            // Colours the mesh by entity and adds it to the viewport. With includeNormals, an
            // arrow is added per triangle at its centroid, along its area vector, with length 0.01
            // × area; a triangle of area 2 gets an arrow of length 0.02, and the other arrow
            // dimensions are fixed fractions of that length. Arrows of length up to 1E-06, meaning
            // areas up to 1E-04, are skipped.
            ColorMethod = colorMethodType.byEntity;
            Color = color;

            AppViewModel.Viewport.AddEntity(this, true);

            if (includeNormals)
            {
                List<Entity> normalArrows = new List<Entity>();
                Vector3D area;
                Point3D centroid;
                double lengthMulp = 0.01; // 0.01 * area so that 10000cm2 mesh's normals vector is 1m
                foreach (var t in Triangles)
                {
                    area = TriangleAreaVector(t);
                    centroid = TriangleCentroid(t);
                    double length = lengthMulp * area.Length;
                    if (length <= 0.000001) continue;

                    normalArrows.Add(CreateArrow(centroid, area, 0.1 * length, length, 0.3 * length, 0.5 * length, 30, meshNatureType.Smooth, meshEdgeStyleType.Free));
                }
                AppViewModel.Viewport.AddEntities(normalArrows, true);
            }
        }

        /// <summary>
        /// Reports the triangle and vertex counts, treating null arrays as zero, for example "12
        /// Triangles, 8 Vertices".
        /// </summary>
        public override string ToString()
        {
            return (Triangles != null ? Triangles.Length : 0).ToString() + " Triangles, " +
                (Vertices != null ? Vertices.Length : 0).ToString() + " Vertices";
        }

        /// <summary>
        /// Creates a CutBy Boolean for <paramref name="solid"/> and removes outside if <paramref name="removeOutside"/> is true.
        /// </summary>
        /// <param name="solid"></param>
        /// <param name="removeOutside"></param>
        internal void CutBy(Solid solid, bool removeOutside)
        {
            // Converts the solid to a regenerated InsightMesh and cuts by that.
            CutBy(new InsightMesh(solid), removeOutside);
        }

        /// <summary>
        /// Creates a CutBy Boolean for <paramref name="cuttingMesh"/> and removes outside if <paramref name="removeOutside"/> is true.
        /// </summary>
        /// <param name="cuttingMesh"></param>
        /// <param name="removeOutside"></param>
        internal void CutBy(InsightMesh cuttingMesh, bool removeOutside, InsightMeshOctree cuttingOctree = null)
        {
            // Splits this mesh along its intersection with cuttingMesh, then keeps one side.
            // Octrees pair up triangles that may touch, and each pair gets an exact
            // triangle–triangle test. The ends of each overlap segment become new vertices. Each
            // cut triangle's border and cut segments are linked into closed regions, which are
            // triangulated to replace it. BooleanRemove then drops the side chosen by
            // removeOutside. A null cuttingMesh returns at once, and a prebuilt cuttingOctree can
            // be passed in for reuse.
            if (cuttingMesh == null) return;

            if (cuttingOctree == null)
            {
                cuttingOctree = new InsightMeshOctree(cuttingMesh, 3, 1);
            }
            // This mesh's octree is given the cutting octree's corner points, so both trees span
            // the same extent when GetIntersectingVoxels pairs their voxels.
            InsightMeshOctree octree = new InsightMeshOctree(this, 4, 1, cuttingOctree.Settings.MinPoint, cuttingOctree.Settings.MaxPoint);
            List<InsightMeshVoxel> vl = octree.GetUndividedVoxels().Where(v => v.ContainedObjects.Count > 0).ToList();
            List<InsightMeshVoxel> cl;
            List<InsightTriangle> ci;
            Dictionary<InsightTriangle, List<tSegment>> intersectingSegmentMap = new Dictionary<InsightTriangle, List<tSegment>>();

            Point3D v0, v1, v2, v3, v4, v5;
            Vector3D N0, N1;
            Point3D endpoint = new Point3D();
            Point3D endpoint2 = new Point3D();
            Point3D ip1 = new Point3D();
            Vector3D directionVector;
            double x, b, c, d;
            int intersectingPoint1Index, intersectingPoint2Index;

            double[] DV0 = new double[3],DV1 = new double[3];
            double[] endpointsym0 = new double[3], endpointsym1 = new double[3];
            double[] uv = new double[2];
            double[] uvo = new double[2];
            double[] uvOverlap = new double[2];
            List<Point3D> newPoints = new List<Point3D>();
            List<InsightTriangle> newTriangles = new List<InsightTriangle>();
            // New vertices are collected separately and appended after the existing ones, so
            // position i in newPoints becomes vertex index startIndexOfNewVertices + i.
            int startIndexOfNewVertices = Vertices.Length;
            foreach (var v in vl) // This voxel.
            {
                cl = cuttingOctree.GetIntersectingVoxels(v).Where(cv => cv.ContainedObjects.Count > 0).ToList(); // Intersecting voxels in cutting tree.

                if (cl.Count > 0) 
                {
                    ci = new List<InsightTriangle>();
                    foreach (var iv in cl)
                    {
                        // A cutting triangle that sits in several intersecting voxels is added
                        // more than once; its repeated endpoints map to the same new vertex
                        // through CheckForDuplication.
                        ci.AddRange(iv.ContainedObjects);
                    }
                    
                    foreach (var tri in v.ContainedObjects)
                    {
                        v0 = Vertices[tri.V1];
                        v1 = Vertices[tri.V2];
                        v2 = Vertices[tri.V3];
                        N0 = GetNormal(tri, false);
                        // d is the plane constant of tri: a point p lies on tri's plane when N0·p
                        // + d = 0.
                        d = -((N0.X * v0.X) + (N0.Y * v0.Y) + (N0.Z * v0.Z));
                        foreach (var cTri in ci)
                        {
                            // cTri is a triangle of the cutting mesh, tri is the triangle from the current voxel being cut.
                            v3 = cuttingMesh.Vertices[cTri.V1];
                            v4 = cuttingMesh.Vertices[cTri.V2];
                            v5 = cuttingMesh.Vertices[cTri.V3];
                            
                            N1 = cuttingMesh.GetNormal(cTri, false);
                            x = -((N1.X * v3.X) + (N1.Y * v3.Y) + (N1.Z * v3.Z));
                            // DV0 holds the signed distances of tri's corners from the cutting
                            // triangle's plane, scaled by N1's length; DV1 below does the same the
                            // other way round.
                            DV0[0] = ((N1.X * v0.X) + (N1.Y * v0.Y) + (N1.Z * v0.Z)) + x;
                            DV0[1] = ((N1.X * v1.X) + (N1.Y * v1.Y) + (N1.Z * v1.Z)) + x;
                            DV0[2] = ((N1.X * v2.X) + (N1.Y * v2.Y) + (N1.Z * v2.Z)) + x;

                            // All vertices lie on the same side of the other triangle's plane, so there is no intersection.
                            if (DV0[0] * DV0[1] > 0 && DV0[1] * DV0[2] > 0) continue;

                            DV1[0] = ((N0.X * v3.X) + (N0.Y * v3.Y) + (N0.Z * v3.Z)) + d;
                            DV1[1] = ((N0.X * v4.X) + (N0.Y * v4.Y) + (N0.Z * v4.Z)) + d;
                            DV1[2] = ((N0.X * v5.X) + (N0.Y * v5.Y) + (N0.Z * v5.Z)) + d;

                            // The same rejection in the other direction: the cutting triangle lies
                            // wholly on one side of tri's plane.
                            if (DV1[0] * DV1[1] > 0 && DV1[1] * DV1[2] > 0) continue;

                            // Compute direction of intersection line
                            directionVector=Vector3D.Cross(N0,N1);
                            // The line of intersection runs along N0 × N1. It is normalised so the
                            // projections below are true distances along the line.
                            directionVector.Normalize();

                            // A point on the line is found by fixing one coordinate at 0 and
                            // solving both plane equations for the other two. The fixed axis is
                            // one along which the direction has a component over 0.1; the line
                            // then crosses that axis's zero plane, so the 2×2 system has a
                            // solution. Z is tried first, then Y, then X.
                            if (directionVector.Z > 0.1 || directionVector.Z < -0.1) // Z has a high component.
                            {
                                Common.Utilities.SolveSimulatenous(N0.X, N1.X, N0.Y, N1.Y, -d, -x, out b, out c);
                                ip1.X = b;
                                ip1.Y = c;
                                ip1.Z = 0;
                            }
                            else if (directionVector.Y > 0.1 || directionVector.Y < -0.1) // Y has a high component.
                            {
                                Common.Utilities.SolveSimulatenous(N0.X, N1.X, N0.Z, N1.Z, -d, -x, out b, out c);
                                ip1.X = b;
                                ip1.Y = 0;
                                ip1.Z = c;
                            }
                            else
                            {
                                Common.Utilities.SolveSimulatenous(N0.Y, N1.Y, N0.Z, N1.Z, -d, -x, out b, out c);
                                ip1.X = 0;
                                ip1.Y = b;
                                ip1.Z = c;
                            }

                            // Project all three vertices of each triangle onto the line of intersection.
                            endpointsym0[0] = directionVector.X * (v0.X - ip1.X) + directionVector.Y * (v0.Y - ip1.Y) + directionVector.Z * (v0.Z - ip1.Z);
                            endpointsym0[1] = directionVector.X * (v1.X - ip1.X) + directionVector.Y * (v1.Y - ip1.Y) + directionVector.Z * (v1.Z - ip1.Z);
                            endpointsym0[2] = directionVector.X * (v2.X - ip1.X) + directionVector.Y * (v2.Y - ip1.Y) + directionVector.Z * (v2.Z - ip1.Z);
                            
                            // CalctSegment turns the projections and signed distances into the
                            // interval along the line where tri crosses the other plane, and uvo
                            // is the same interval for the cutting triangle. The two triangles
                            // intersect only where these intervals overlap.
                            uv = CalctSegment(endpointsym0, DV0);
                            
                            endpointsym1[0] = directionVector.X * (v3.X - ip1.X) + directionVector.Y * (v3.Y - ip1.Y) + directionVector.Z * (v3.Z - ip1.Z);
                            endpointsym1[1] = directionVector.X * (v4.X - ip1.X) + directionVector.Y * (v4.Y - ip1.Y) + directionVector.Z * (v4.Z - ip1.Z);
                            endpointsym1[2] = directionVector.X * (v5.X - ip1.X) + directionVector.Y * (v5.Y - ip1.Y) + directionVector.Z * (v5.Z - ip1.Z);
                            
                            uvo = CalctSegment(endpointsym1, DV1);
                            
                            // Find overlap of segments.
                            if (CalcOverlap(uv, uvo, out uvOverlap))
                            {
                                // The ends of the overlap interval are mapped back to 3D points on
                                // the line through ip1.
                                endpoint = new Point3D(ip1.X + uvOverlap[0] * directionVector.X, ip1.Y + uvOverlap[0] * directionVector.Y, 
                                    ip1.Z + uvOverlap[0] * directionVector.Z);
                                endpoint2 = new Point3D(ip1.X + uvOverlap[1] * directionVector.X, ip1.Y + uvOverlap[1] * directionVector.Y,
                                    ip1.Z + uvOverlap[1] * directionVector.Z);
                                
                                // The overlap end points are where the triangle gets cut, so they are added to the point list
                                // and their indices are needed for the triangulation. 
                                intersectingPoint1Index = CheckForDuplication(endpoint, newPoints);
                                // CheckForDuplication returns the index of a point already in
                                // newPoints within 1E-09, so cuts that meet at a shared point
                                // reuse one vertex.
                                if (intersectingPoint1Index < 0)
                                {
                                    newPoints.Add(endpoint);
                                    intersectingPoint1Index = newPoints.Count - 1;
                                }
                                intersectingPoint2Index = CheckForDuplication(endpoint2, newPoints);
                                if (intersectingPoint2Index < 0)
                                {
                                    newPoints.Add(endpoint2);
                                    intersectingPoint2Index = newPoints.Count - 1;
                                }

                                // If the intersectingPoint1Index and intersectingPoint2Index are in this case not equal,
                                // then we add it to the intersectingSegmentMap.
                                if (intersectingPoint1Index != intersectingPoint2Index)
                                {
                                    if (!intersectingSegmentMap.ContainsKey(tri))
                                        intersectingSegmentMap.Add(tri, new List<tSegment>());
                                    // Segment ends are stored as final vertex indices, offset by
                                    // the original vertex count, together with their positions.
                                    intersectingSegmentMap[tri].Add(new tSegment(
                                        intersectingPoint1Index + startIndexOfNewVertices, 
                                        intersectingPoint2Index + startIndexOfNewVertices,
                                        newPoints[intersectingPoint1Index], 
                                        newPoints[intersectingPoint2Index]
                                        ));
                                }
                            }

                        }
                    }
                }
            }

            // The new points are appended before CreateSegments runs, because it reads Vertices at
            // the offset indices.
            Vertices = Vertices.Concat(newPoints).ToArray();
            foreach (var pair in intersectingSegmentMap)
            {
                CreateSegments(pair.Key, pair.Value);
            }
            // Every triangle that received a cut segment is removed here and replaced by the
            // triangulated regions below.
            Triangles = Triangles.ToList().Except(intersectingSegmentMap.Keys.ToList()).ToArray();

            // verts is taken after the append, so indices used by the regions also resolve to the
            // new points.
            List<Point3D> verts = Vertices.ToList();
            foreach (var pair in intersectingSegmentMap)
            {
                List<tRegion> regions = CreateRegions(pair.Key, pair.Value);
                foreach (var p in regions)
                {
                    newTriangles.AddRange(p.Triangulate(verts));
                }
            }
            Triangles = Triangles.Concat(newTriangles).ToArray();

            // BooleanRemove keeps one side, and RemoveUnusedVertices then compacts the array and
            // regenerates the mesh.
            BooleanRemove(cuttingMesh, cuttingOctree, removeOutside);
            RemoveUnusedVertices();
        }

        /// <summary>
        /// True for MulticolorSmooth and for the natures with numeric values 6, 7 and 8.
        /// </summary>
        internal bool IsSmooth()
        {
            return MeshNature == meshNatureType.MulticolorSmooth || MeshNature == (meshNatureType)8
                || MeshNature == (meshNatureType)6 || MeshNature == (meshNatureType)7;
        }

        /// <summary>
        /// Treats each given face as a half-space: p is outside as soon as it lies strictly in
        /// front of any face, measured from that face's point along its normal. For a convex mesh
        /// with outward normals this is the usual inside test. For the unit cube, p = (2, 0.5, 0.5)
        /// against face x = 1 at (1, 0.5, 0.5) with normal along +X gives a positive dot product,
        /// so p is outside. Normals of length 0.01 or less are ignored. With no faces the result is
        /// false.
        /// </summary>
        internal bool PointIsOutside(Point3D p, List<Point3D> vertices, List<Vector3D> normals)
        {
            Vector3D a = new Vector3D();
            Point3D b;
            Vector3D c;
            for (int i = 0; i < vertices.Count; i++)
            {
                b = vertices[i];
                a.X = p.X - b.X;
                a.Y = p.Y - b.Y;
                a.Z = p.Z - b.Z;
                c = normals[i];
                if (c.Length > 0.01 && (a.X * c.X) + (a.Y * c.Y) + (a.Z * c.Z) > 0) return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the volume intersection from the current mesh.
        /// </summary>
        /// <param name="convexHull"></param>
        /// <param name="convexHullOctree"></param>
        internal void BooleanRemove(InsightMesh convexHull, InsightMeshOctree convexHullOctree, bool outside)
        {
            // A triangle of this mesh is kept when PointIsOutside differs from outside: outside
            // true keeps what lies inside the hull, and outside false keeps what lies outside it.
            // Returns without change when either mesh has no triangles.
            if (convexHull.Triangles == null || convexHull.Triangles.Length == 0 || Triangles == null || Triangles.Length == 0) return;

            Point3D position = new Point3D();
            double x, y, z;

            List<InsightTriangle> newTriangles = new List<InsightTriangle>(Triangles.Length);

            Vector3D[] norms = convexHull.Triangles.Select(t => convexHull.GetNormal(t, false)).ToArray();
            List<InsightMeshVoxel> this_vl = new InsightMeshOctree(this, 4, 1).GetUndividedVoxels().Where(v => v.ContainedObjects.Count > 0).ToList();
            List<InsightMeshVoxel> conv_vl = convexHullOctree.GetUndividedVoxels().Where(v => v.ContainedObjects.Count > 0).ToList();
            List<InsightMeshVoxel> ci;
            List<InsightTriangle> convexHullTriangles;
            // Centroids and normals of all hull faces are computed once, for the voxel-centre test
            // below.
            List<Point3D> chCentroids = convexHull.Triangles.Select(ct => convexHull.TriangleCentroid(ct)).ToList();
            List<Vector3D> chNormals = convexHull.Triangles.Select(ct => convexHull.GetNormal(ct, false)).ToList();
            foreach (var voxel in this_vl)
            {
                ci = convexHullOctree.GetIntersectingVoxels(voxel).Where(v => v.ContainedObjects.Count > 0).ToList();

                // Intersects so actual testing is needed to contain within mesh.
                if (ci.Count > 0)
                {
                    convexHullTriangles = new List<InsightTriangle>();
                    foreach (var iv in ci)
                    {
                        convexHullTriangles.AddRange(iv.ContainedObjects);
                    }

                    // Near the hull surface each triangle is judged by its own centroid, and only
                    // against the hull faces in the overlapping voxels, so the test is local to
                    // that part of the hull.
                    newTriangles.AddRange(voxel.ContainedObjects.Where(t =>
                        PointIsOutside(TriangleCentroid(t), convexHullTriangles.Select(ct => convexHull.TriangleCentroid(ct)).ToList(),
                            convexHullTriangles.Select(ct => convexHull.GetNormal(ct, false)).ToList()) != outside));
                }
                // Doesn't intersect so test only one point.
                else
                {
                    // Away from the hull surface, a whole voxel is kept or dropped based on its
                    // centre point alone.
                    var center = voxel.GetCenterPoint();
                    x = center.Item1; y = center.Item2; z = center.Item3;
                    position.X = x; position.Y = y; position.Z = z;

                    // Intersects, so very specific additional tests need to be performed.
                    if (convexHullOctree.Voxel.IntersectsWith(voxel))
                    {
                        // If PointIsOutside is true but remove outside is false then do not add...
                        if (PointIsOutside(position, chCentroids, chNormals) != outside)
                            newTriangles.AddRange(voxel.ContainedObjects);
                    }
                    // Outside.
                    else if (convexHullOctree.Voxel.ContainsPoint(position) == outside)
                    {
                        // A voxel that does not meet the hull octree's root voxel has its centre
                        // outside it, so ContainsPoint is false and its triangles are kept only
                        // when outside is false.
                        newTriangles.AddRange(voxel.ContainedObjects);
                    }
                }
            }

            // Distinct removes triangles that were added once for each voxel they occupy.
            Triangles = newTriangles.Distinct().ToArray();
        }

        /// <summary>
        /// Links one cut triangle's segments into closed regions. Each pass starts from a base
        /// segment, a piece of the triangle's border, and walks from vertex to vertex. At a branch
        /// it takes the most counter-clockwise segment about the triangle normal, and it stops when
        /// it returns to the first segment. Base segments are removed once walked, while cut
        /// segments stay available, so a cut can bound the regions on both of its sides. A pass
        /// longer than maxSegments, or one unable to leave its first segment, is dropped as
        /// incomplete.
        /// </summary>
        private List<tRegion> CreateRegions(InsightTriangle tri, List<tSegment> segments)
        {
            List<tRegion> regions = new List<tRegion>();
            List<tSegment> cr, nl;
            int maxSegments = 10;
            int maxRegions = 10;

            tSegment currentSegment;
            int currentVertex;
            bool regionComplete;

            Vector3D nri = GetNormal(tri, false);
            do
            {
                cr = new List<tSegment>();
                // First throws if no base segment is left; the loop condition only starts another
                // pass while one remains.
                currentSegment = segments.First(s => s.IsBase);
                currentVertex = currentSegment.V1;
                cr.Add(currentSegment);
                segments.Remove(currentSegment);
                regionComplete = true;
                
                // The walk continues until the current vertex touches the first segment again; the
                // cr.Count == 1 term forces at least one step, so the first segment cannot close
                // on itself.
                while (!cr[0].IsLinkedTo(currentVertex) || cr.Count == 1)
                {
                    // Candidates share the current vertex and are not equivalent to the segment
                    // just walked.
                    nl = segments.Where(s => !s.IsEquivalentTo(currentSegment) && s.IsLinkedTo(currentVertex)).ToList();
                    if (nl.Count > 0)
                    {
                        if (nl.Count > 1)
                        {
                            currentSegment = currentSegment.GetMostCCWSegment(nl, nri, currentVertex);
                        }
                        else
                        {
                            currentSegment = nl[0];
                        }
                        currentVertex = currentSegment.GetNextVertex(currentVertex);
                        cr.Add(currentSegment);

                        if (currentSegment.IsBase)
                        {
                            segments.Remove(currentSegment);
                        }
                    }
                    else
                    {
                        // With no way forward, the vertex jumps back to the first segment's V0,
                        // which ends the walk; if at least one step was taken, the segments
                        // collected so far still become a region.
                        currentVertex = cr[0].V0;
                    }
                    if (cr.Count > maxSegments)
                    {
                        regionComplete = false;
                        break;
                    }
                    if (cr.Count == 1)
                    {
                        regionComplete = false;
                        break;
                    }
                }
                if (regionComplete) regions.Add(new tRegion(cr, nri));

                // Stops when every segment is used. Otherwise another pass runs while any base
                // segment remains and regions.Count has not passed maxRegions.
                if (segments.Count == 0) break;
                nl = segments;
            }
            while (nl.Any(s => s.IsBase) && regions.Count <= maxRegions);

            return regions;
        }

        /// <summary>
        /// Prepares a cut triangle's segment list for CreateRegions. An end of a cut segment that
        /// lies on a triangle edge is snapped to a corner when its edge parameter is exactly 0 or
        /// 1; otherwise it is recorded on that edge with its parameter. Each edge is then split
        /// into base segments running from corner to corner through the recorded points in order.
        /// Loose ends and duplicate segments are cleaned up last.
        /// </summary>
        private void CreateSegments(InsightTriangle tri, List<tSegment> tSegments)
        {
            List<double>[] d = new List<double>[3];
            List<int>[] u = new List<int>[3];
            for (int i = 0; i < 3; i++)
            {
                d[i] = new List<double>();
                u[i] = new List<int>();
            }

            int[] k;
            Point3D w;
            int wu;
            Point3D[] v;
            Vector3D[] dir;
            k = new int[] { tri.V1, tri.V2, tri.V3 };
            v = new Point3D[] { Vertices[tri.V1], Vertices[tri.V2], Vertices[tri.V3] };
            // dir[l] is edge l from corner k[l] to the next corner, so edge 2 runs from the third
            // corner back to the first.
            dir = new Vector3D[]
            {
                Vector3D.Subtract(v[1], v[0]),
                Vector3D.Subtract(v[2], v[1]),
                Vector3D.Subtract(v[0], v[2])
            };
            double p;
            tSegment ts;
            int start;
            for (int i = 0; i < tSegments.Count; i++)
            {
                ts = tSegments[i];
                for (int j = 0; j < 2; j++)
                {
                    w = j == 0 ? ts.P0 : ts.P1;
                    wu = j == 0 ? ts.V0 : ts.V1;

                    for (int l = 0; l < 3; l++)
                    {
                        // Only the first edge that contains the endpoint is used, because of the
                        // break below; an endpoint strictly inside the triangle matches no edge
                        // and is not recorded.
                        if (Common.Utilities.IsPointOnLine(v[l], dir[l], w, out p))
                        {
                            // Does the segment start at a current vertex of this triangle?
                            if (p == 0 || p == 1)
                            {
                                if (j == 0)
                                {
                                    // p = 0 is the start corner of edge l and p = 1 its end
                                    // corner, which for edge 2 wraps round to k[0]. The segment is
                                    // rebuilt with that corner's index so it joins the border
                                    // exactly.
                                    start = p == 0 ? k[l] : l < 2 ? k[l + 1] : k[0];
                                    tSegments[i] = new tSegment(start, ts.V1, Vertices[start], Vertices[ts.V1]);
                                    ts = tSegments[i];
                                }
                                else
                                {
                                    start = p == 0 ? k[l] : l < 2 ? k[l + 1] : k[0];
                                    tSegments[i] = new tSegment(ts.V0, start, Vertices[ts.V0], Vertices[start]);
                                    ts = tSegments[i];
                                }
                            }
                            else
                            {
                                d[l].Add(p);
                                u[l].Add(wu);
                            }

                            break;
                        }
                    }
                }
            }
            for (int i = 0; i < 3; i++)
            {
                if (u[i].Count > 1)
                {
                    // Orders each edge's vertex indices by their parameter. The indices are sorted
                    // before d because the zip reads d in its old order.
                    u[i] = u[i].Zip(d[i], Tuple.Create).OrderBy(x => x.Item2).Select(x => x.Item1).ToList();
                    d[i].Sort();
                }
            }
            for (int i = 0; i < 3; i++)
            {
                // Example: edge 0 from k[0] to k[1], with recorded vertices 12 at p = 0.7 and 15
                // at p = 0.3, becomes the base segments k[0]–15, 15–12 and 12–k[1]. An edge with
                // nothing recorded becomes a single base segment.
                int currentVertex = k[i];
                for (int j = 0; j < d[i].Count; j++)
                {
                    int pointID = u[i][j];
                    tSegments.Add(new tSegment(currentVertex, pointID, Vertices[currentVertex], Vertices[pointID], true));
                    currentVertex = pointID;
                }
                int endPoint = i == 2 ? k[0] : k[i + 1];
                tSegments.Add(new tSegment(currentVertex, endPoint, Vertices[currentVertex], Vertices[endPoint], true));
            }
            // Loose ends are resolved before filtering, so the bridging segments added there are
            // filtered too.
            ResolveLooseEnds(tSegments);

            // Zero-length segments are dropped first, such as one whose two ends snapped to the
            // same corner. The next step drops every segment that some other segment object marked
            // as base is equivalent to, which removes cut segments lying along a border piece. The
            // backward pass repeats that test using Equals instead of reference identity, and
            // removing from the end keeps the remaining indices valid.
            tSegments.RemoveAll(sg => sg.V0 == sg.V1);
            List<tSegment> removeTheseSegments=tSegments.Where(sg => tSegments.Any(sgo => sgo!=sg && sgo.IsBase && sgo.IsEquivalentTo(sg))).ToList();
            if (removeTheseSegments.Count > 0) 
                tSegments.RemoveAll(sg => removeTheseSegments.Contains(sg));
            int i1 = tSegments.Count - 1;
            while(i1>=0)
            {
                if (tSegments.Any(sg => !sg.Equals(tSegments[i1]) && sg.IsBase && sg.IsEquivalentTo(tSegments[i1])))
                    tSegments.RemoveAt(i1);
                i1--;
            }
        }

        /// <summary>
        /// Repairs dangling segments, walking backwards over the list as it stood on entry. An end
        /// that no other segment shares is bridged: if the segment's other end touches a neighbour,
        /// a new segment runs from the dangling vertex to that neighbour's far vertex. For (20, 21)
        /// with (21, 5) present, (20, 5) is added. A segment with no neighbour at either end is
        /// removed. Added segments go to the end of the list, and this loop does not revisit them.
        /// </summary>
        private void ResolveLooseEnds(List<tSegment> segments)
        {
            tSegment current;
            int currentVertex;
            List<tSegment> newSegments = new List<tSegment>();
            List<tSegment> toDelete = new List<tSegment>();
            int otherVertex;
            tSegment nextSegment;
            int nextVertex;
            for (int i = segments.Count - 1; i >= 0; i--)
            {
                current = segments[i];
                for (int j = 0; j < 2; j++)
                {
                    currentVertex = j == 0 ? current.V0 : current.V1;
                    if (segments.Where(s => !s.Equals(current) && s.IsLinkedTo(currentVertex)).ToList().Count == 0)
                    {
                        otherVertex = current.GetNextVertex(currentVertex);
                        nextSegment = segments.FirstOrDefault(s => !s.Equals(current) && s.IsLinkedTo(otherVertex));
                        if (nextSegment == null)
                        {
                            segments.RemoveAt(i);
                            break;
                        }
                        nextVertex = nextSegment.GetNextVertex(otherVertex);
                        segments.Add(new tSegment(currentVertex, nextVertex, Vertices[currentVertex], Vertices[nextVertex]));
                        break;
                    }
                }
            }
            if (newSegments.Count > 0) segments.AddRange(newSegments);
        }

        /// <summary>
        /// Linear search for a point within 1E-09 of p using Common.Utilities.IsCloseTo. It returns
        /// the first match's index or −1, so its cost grows with the number of new points.
        /// </summary>
        private int CheckForDuplication(Point3D p, List<Point3D> vertices)
        {
            int length = vertices.Count;
            double epsilon = 0.000000001;
            for (int i = 0; i < length; i++)
            {
                if (Common.Utilities.IsCloseTo(p, vertices[i], epsilon))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Finds where a triangle crosses the other plane along the intersection line. pv holds the
        /// corners' positions projected on the line and dv their signed plane distances; the
        /// crossing is interpolated on each edge whose two ends differ in sign. Example: pv = [0,
        /// 2, 4] and dv = [−1, 1, 1] give crossings at 1 on edge 0–1 and at 2 on edge 2–0, so [1,
        /// 2]. Math.Sign of 0 is 0, so a corner lying on the plane counts as a sign change on both
        /// of its edges.
        /// </summary>
        private double[] CalctSegment(double[] pv, double[] dv)
        {
            double[] uv = new double[2];
            bool linePipesThroughTriangle = false, foundOverlap = false;
            //When these values are different in sign, we know that one of the vertices crosses the plane
            if (Math.Sign(dv[0]) != Math.Sign(dv[1]))
            {
                // Calculates k1 if true or k0
                uv[0] = CalcLineEdgeIntersection(pv, dv, 0, 1);
                linePipesThroughTriangle = true;
            }

            if (Math.Sign(dv[1]) != Math.Sign(dv[2]))
            {
                int index = linePipesThroughTriangle ? 1 : 0;
                // Calculates k1 or k0
                uv[index] = CalcLineEdgeIntersection(pv, dv, 1, 2);

                // When the first two crossings coincide, as when both edges meet at a corner lying
                // on the plane, the third edge is checked too and its crossing overwrites the
                // second value.
                if (!linePipesThroughTriangle)
                    linePipesThroughTriangle = true;
                else
                    foundOverlap = uv[1] == uv[0] ? false : true;
            }
            
            // We found overlap, only need two values crossing the same plane.
            if (foundOverlap)
                return uv;

            if (Math.Sign(dv[2]) != Math.Sign(dv[0]))
            {
                int index = linePipesThroughTriangle ? 1 : 0;
                uv[index] = CalcLineEdgeIntersection(pv, dv, 2, 0);
            }

            return uv;
        }

        /// <summary>
        /// Linear interpolation of the projected position where the signed distance reaches zero:
        /// pv0 + (pv1 − pv0)·dv0/(dv0 − dv1). Callers use it only when the two signs differ, so the
        /// denominator is nonzero. With pv = 0, 2 and dv = −1, 1 it gives 1.
        /// </summary>
        private double CalcLineEdgeIntersection(double[] pv, double[] dv, int v0, int v1)
        {
            return pv[v0] + (pv[v1] - pv[v0]) * dv[v0] / (dv[v0] - dv[v1]);
        }

        /// <summary>
        /// Puts each interval in ascending order, editing the passed arrays in place, then returns
        /// their intersection. Overlap must be strict: [1, 3] and [2, 5] give [2, 3], while [1, 2]
        /// and [2, 5], which only touch, give false.
        /// </summary>
        private bool CalcOverlap(double[] S1, double[] S2, out double[] S)
        {
            S = new double[2];
            bool result = false;
            double temp;
            if (S1[1] < S1[0])
            {
                temp = S1[1];
                S1[1] = S1[0];
                S1[0] = temp;
            }
            if (S2[1] < S2[0])
            {
                temp = S2[1];
                S2[1] = S2[0];
                S2[0] = temp;
            }
            if (S1[0] < S2[1] && S2[0] < S1[1])
            {
                result = true;
                S[0] = S1[0] > S2[0] ? S1[0] : S2[0];
                S[1] = S1[1] < S2[1] ? S1[1] : S2[1];
            }

            return result;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Smooths a mesh using <paramref name="method"/> and <paramref name="numPasses"/>.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="numPasses"></param>
        internal void Smooth(SmoothingMethod method, int numPasses)
        {
            // Does nothing for SmoothingMethod.None or a non-positive pass count. Welds first and
            // smooths in a half-edge structure. The smoothed positions are then copied back into
            // the existing Point3D objects by index, which assumes the half-edge vertices keep
            // this mesh's vertex order. Triangles are untouched.
            if (method == SmoothingMethod.None) return;
            if (numPasses <= 0) return;

            if (!IsWelded) Weld();

            HalfEdgeData he = new HalfEdgeData(this, true);
            he.Smooth(method, numPasses);
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].X = he.Vertices[i].X;
                Vertices[i].Y = he.Vertices[i].Y;
                Vertices[i].Z = he.Vertices[i].Z;
            }

            RegenMesh();
        }

        /// <summary>
        /// Maps each triangle to the indices of the graphic edges it is made up of.
        /// </summary>
        internal void GenerateTriangleToGraphicEdgeConnectivity()
        {
            // Builds, for each vertex, the list of Edges indices that touch it. Then, for each
            // triangle, it looks up the edges for the sides V1–V2, V1–V3 and V2–V3. Sides with no
            // entry in Edges are left out, so each list holds zero to three edge indices. A null
            // Edges array gives an empty list for every triangle.
            int numTriangles = Triangles.Length, numEdges = Edges == null ? 0 : Edges.Length, numIndexes = Vertices.Length;
            List<int>[] verticesToEdges = new List<int>[numIndexes];
            List<int> idvertices;
            int vFromProgress, vToProgress, vOppositeProgress;
            for (int i = 0; i < numIndexes; i++) verticesToEdges[i] = new List<int>();
            for (int i = 0; i < numEdges; i++)
            {
                verticesToEdges[Edges[i].V1].Add(i);
                verticesToEdges[Edges[i].V2].Add(i);
            }

            TriangleToGraphicEdgeConnections = new List<int>[numTriangles];
            for (int i = 0; i < numTriangles; i++) TriangleToGraphicEdgeConnections[i] = new List<int>();
            for (int i = 0; i < numTriangles; i++)
            {
                // The edges touching V1 cover two of the sides, and the edges touching V2 cover
                // the third.
                idvertices = verticesToEdges[Triangles[i].V1];
                vFromProgress = FindEdgeConnection(idvertices, Triangles[i].V1, Triangles[i].V2);
                vToProgress = FindEdgeConnection(idvertices, Triangles[i].V1, Triangles[i].V3);

                idvertices = verticesToEdges[Triangles[i].V2];
                vOppositeProgress = FindEdgeConnection(idvertices, Triangles[i].V2, Triangles[i].V3);

                if (vFromProgress != -1) TriangleToGraphicEdgeConnections[i].Add(vFromProgress);
                if (vToProgress != -1) TriangleToGraphicEdgeConnections[i].Add(vToProgress);
                if (vOppositeProgress != -1) TriangleToGraphicEdgeConnections[i].Add(vOppositeProgress);
            }
        }

        /// <summary>
        /// Returns the first edge in possibleEdgeIndices that has toVertex at either end, or −1.
        /// The list already holds only edges at knownVertex, which is why knownVertex itself is not
        /// checked.
        /// </summary>
        private int FindEdgeConnection(List<int> possibleEdgeIndices, int knownVertex, int toVertex)
        {
            int selected = -1;
            for (int j = 0; j < possibleEdgeIndices.Count; j++)
            {
                if (Edges[possibleEdgeIndices[j]].V1 == toVertex ||
                    Edges[possibleEdgeIndices[j]].V2 == toVertex)
                {
                    selected = possibleEdgeIndices[j];
                    break;
                }
            }
            return selected;
        }

        /// <summary>
        /// Takes a list of points <paramref name="points"/> and converts it to an InsightMesh.
        /// </summary>
        /// <param name="points"></param>
        /// <return>Returns an InsightMesh containing the points.</return>
        internal static InsightMesh ConvertPointListToInsightMesh(List<devDept.Eyeshot.Entities.Point> points)
        {
            // Each point becomes one vertex plus a degenerate triangle (i, i, i), so every vertex
            // is referenced by a triangle and RemoveUnusedVertices keeps it. TriangleArea,
            // TriangleAreaVector and TriangleCentroid give zero or the origin for such triangles.
            List<Point3D> v = new List<Point3D>();
            List<InsightTriangle> t = new List<InsightTriangle>();

            foreach (var p in points)
            {
                v.Add(new Point3D(p.Vertices[0].X, p.Vertices[0].Y, p.Vertices[0].Z));
                t.Add(new InsightTriangle(v.Count - 1, v.Count - 1, v.Count - 1));
            }

            return new InsightMesh(v.ToArray(), t.ToArray(), null);
        }

        /// <summary>
        /// Converts all entities <paramref name="Entities"/> to InsightMesh through conversion to mesh first, used in Import process.
        /// </summary>
        /// <param name="Entities"></param>
        internal static void ConvertToInsightMesh(List<Entity> Entities)
        {
            // Replaces each entity in place with an InsightMesh. Mesh, Quad and Triangle are
            // compared by exact type, while Surface and Region are tested with is and so also
            // match subclasses. Surfaces and regions that already have vertex or triangle data are
            // wrapped directly; otherwise ConvertToMesh tessellates them first. Any other entity
            // is replaced by null, so callers must skip null entries.
            Type type;
            Surface s;
            Region r;
            Mesh m;
            for (int i = 0; i < Entities.Count; i++)
            {
                type = Entities[i].GetType();

                // Swiftly skip inspect meshes.
                if (type == typeof(InsightMesh)) continue;

                // Convert regular meshes.
                if (type == typeof(devDept.Eyeshot.Entities.Mesh))
                    Entities[i] = new InsightMesh(Entities[i] as Mesh);
                else if (type == typeof(Quad)) Entities[i] = new InsightMesh(Entities[i] as Quad);
                else if (type == typeof(devDept.Eyeshot.Entities.Triangle)) Entities[i] = new InsightMesh(Entities[i] as devDept.Eyeshot.Entities.Triangle);

                // Convert surfaces and regions.
                else if (Entities[i] is Surface)
                {
                    s = Entities[i] as Surface;
                    if (s.Vertices != null || s.Triangles != null)
                    {
                        Entities[i] = new InsightMesh(s);
                    }
                    else
                    {
                        m = s.ConvertToMesh(0.05, meshNatureType.Smooth);
                        Entities[i] = new InsightMesh(m.Vertices, m.Triangles, s);
                    }
                }
                else if (Entities[i] is Region)
                {
                    r = Entities[i] as Region;
                    if (r.Vertices != null || r.Triangles != null)
                    {
                        Entities[i] = new InsightMesh(r);
                    }
                    else
                    {
                        m = r.ConvertToMesh(0.05, meshNatureType.Smooth);
                        Entities[i] = new InsightMesh(m.Vertices, m.Triangles, r);
                    }
                }
                else Entities[i] = null;
            }
        }

        /// <summary>
        /// Converts all entities <paramref name="Entities"/> to InsightMesh through conversion to mesh first, used in Import process.
        /// May not completely utilize mutli-threaded algorithm properly or at all, in case removal is wanted.
        /// </summary>
        /// <param name="Entities"></param>
        internal static void ConvertToInsightMeshParallel(List<Entity> Entities)
        {
            // Removes all unecessary entities (inspect meshes): only the positions of the others
            // are converted, each in place.
            List<int> indices = Enumerable.Range(0, Entities.Count).Where(j => !(Entities[j] is InsightMesh)).ToList();

            // Performs the same conversion as ConvertToInsightMesh, spread over ranges of indices
            // with Parallel.ForEach. Unlike the sequential version, entities of unsupported types
            // are left unchanged rather than set to null. The loop only overwrites existing slots
            // of Entities and never resizes the list.
            if (indices.Count > 0)
            {
                // Each part is a range of positions in indices, with Item1 inclusive and Item2 exclusive.
                Parallel.ForEach(Common.Utilities.CreatePartitioner(indices, ProjectOptions.parallelOptions.MaxDegreeOfParallelism),
                    (part, loopState) =>
                {
                    Entity e;
                    Mesh m;
                    Surface s;
                    Region r;
                    Type type;
                    for (int i = part.Item1; i < part.Item2; i++)
                    {
                        e = Entities[indices[i]];
                        type = e.GetType();

                        // Convert regular meshes.
                        if (type == typeof(Mesh)) e = new InsightMesh(e as Mesh);
                        else if (type == typeof(Quad)) e = new InsightMesh(e as Quad);
                        else if (type == typeof(devDept.Eyeshot.Entities.Triangle)) e = new InsightMesh(e as devDept.Eyeshot.Entities.Triangle);

                        // Convert surfaces and regions.
                        else if (e is Surface)
                        {
                            s = e as Surface;
                            if (s.Vertices != null || s.Triangles != null)
                            {
                                e = new InsightMesh(s);
                            }
                            else
                            {
                                m = s.ConvertToMesh(0.05, meshNatureType.Smooth);
                                e = new InsightMesh(m.Vertices, m.Triangles, s);
                            }
                        }
                        else if (e is Region)
                        {
                            r = e as Region;
                            if (r.Vertices != null || r.Triangles != null)
                            {
                                e = new InsightMesh(r);
                            }
                            else
                            {
                                m = r.ConvertToMesh(0.05, meshNatureType.Smooth);
                                e = new InsightMesh(m.Vertices, m.Triangles, r);
                            }
                        }
                        Entities[indices[i]] = e;
                    }
                });
            }
        }

        /// <summary>
        /// Returns a convex hull mesh created using the Beneath-Beyond algorithm.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        internal static InsightMesh GetConvexHull(List<Point3F> points)
        {
            // Converts the points to hull vertices and delegates to the Vertex overload.
            return GetConvexHull(points.Select(p => new global::Insight.Maths.ConvexHull.Vertex(p)).ToList());
        }

        /// <summary>
        /// Returns a convex hull mesh created using the Beneath-Beyond algorithm.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        internal static InsightMesh GetConvexHull(List<(double x, double y, double z)> points)
        {
            // Converts the tuple points to hull vertices and delegates to the Vertex overload.
            return GetConvexHull(points.Select(p => new global::Insight.Maths.ConvexHull.Vertex(p.x, p.y, p.z)).ToList());
        }

        /// <summary>
        /// Returns a convex hull mesh created using the Beneath-Beyond algorithm.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        internal static InsightMesh GetConvexHull(List<global::Insight.Maths.ConvexHull.Vertex> points)
        {
            // MIConvexHull builds the hull with a tolerance of 1e-10. Faces refer to vertex
            // objects, so each corner becomes an index through its position in hullPoints, using a
            // linear IndexOf search per corner. Face winding comes from MIConvexHull, and the
            // constructor regenerates the resulting mesh.
            var convexHull = MIConvexHull.ConvexHull.Create<global::Insight.Maths.ConvexHull.Vertex, global::Insight.Maths.ConvexHull.Face>(points, 1e-10).Result;
            var hullPoints = convexHull.Points.ToList();
            Point3D[] hulls = convexHull.Points.Select(p => new Point3D(p.Position)).ToArray();
            IndexTriangle[] faces = convexHull.Faces.Select(f => new IndexTriangle(hullPoints.IndexOf(f.Vertices[0]),
                hullPoints.IndexOf(f.Vertices[1]), hullPoints.IndexOf(f.Vertices[2]))).ToArray();
            
            return new InsightMesh(hulls, faces);
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Fires when the simplifier has reduced the number of triangles within the mesh.
        /// </summary>
        [field: NonSerialized]
        internal event EventHandler<SimplificationEventArgs> TrianglesRemoved;

        #endregion
    }
}
