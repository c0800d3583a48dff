// Stand-in for devDept.Eyeshot.Entities (Eyeshot's drawable entities). Plain: entities hold their
// points and triangles and serialise their fields; the mesh primitives build real vertices and
// triangles; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// Entities are held as their sampled points and index triangles. Curves are built straight
    /// into Vertices when constructed, and meshes and solids carry explicit triangles. Transforms,
    /// bounding boxes, cloning and serialisation all work on those arrays. Eyeshot instead keeps
    /// curves and surfaces analytic and tessellates them in Regen.
    /// </summary>
    public enum colorMethodType { byLayer, byEntity, byParent }
    public enum meshNatureType { Plain, RichPlain, Smooth, RichSmooth, ColorPlain, ColorSmooth, MulticolorPlain, MulticolorSmooth, NonSmooth, NonSmoothFinned, Polysurface, PhongMaterialBackFaceCulling, NURBSSurface, NoSmoothWithAngleThreshold, NoSmoothThresholdAngle, NoSharing }
    public enum meshEdgeStyleType { None, NoEdges, Free, Sharp, Hidden, AllEdges, HiddenSharp }
    public enum textAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight, BaselineLeft, CenterBaseline, BaselineRight }

    public interface ICurve
    {
        Point3D StartPoint { get; }
        Point3D EndPoint { get; }
        Vector3D StartTangent { get; }
        Vector3D EndTangent { get; }
        bool IsClosed { get; }
        double Length();
        Point3D[] GetPointsByLength(double length);
        /// <summary>Runs the curve the other way.</summary>
        void Reverse();
    }

    [Serializable]
    public abstract class Entity : ISerializable, ICloneable
    {
        public Color Color { get; set; } = Color.Black;
        public colorMethodType ColorMethod { get; set; } = colorMethodType.byLayer;
        public int LayerIndex { get; set; }
        public string MaterialName { get; set; }
        public colorMethodType LineTypeMethod { get; set; }
        public float[] LineTypePattern { get; set; }
        public float LineWeight { get; set; } = 1;
        public colorMethodType LineWeightMethod { get; set; }
        public Point3D[] Vertices { get; set; } = new Point3D[0];
        public bool Visible { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public bool Selected { get; set; }
        public Point3D BoxMin { get; set; }
        public Point3D BoxMax { get; set; }
        protected Entity() { }
        /// <summary>Reads back every serializable field that GetObjectData wrote.</summary>
        protected Entity(SerializationInfo info, StreamingContext context)
        {
            var fields = FormatterServices.GetSerializableMembers(GetType(), context);
            FormatterServices.PopulateObjectMembers(this, fields, fields.Select(f => info.GetValue(Key(f), ((FieldInfo)f).FieldType)).ToArray());
        }
        /// <summary>Writes every serializable field of the entity, its own type's and its bases'.</summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var fields = FormatterServices.GetSerializableMembers(GetType(), context);
            var values = FormatterServices.GetObjectData(this, fields);
            for (int i = 0; i < fields.Length; i++) info.AddValue(Key(fields[i]), values[i], ((FieldInfo)fields[i]).FieldType);
        }
        static string Key(MemberInfo field) => field.DeclaringType.Name + "." + field.Name;
        /// <summary>
        /// Does nothing in this stub. In Eyeshot, Regen tessellates the entity to the given chordal
        /// error for drawing; these entities already hold their final points, so nothing is
        /// regenerated.
        /// </summary>
        public virtual void Regen(double chordalErr) { }
        public virtual IEnumerable<Point3D> Points() => Vertices.Where(v => v != null);
        public virtual void TransformBy(Transformation t) { foreach (var p in Points()) p.TransformBy(t); UpdateBoundingBox(); }
        public void Translate(double dx, double dy, double dz = 0) => TransformBy(new Translation(dx, dy, dz));
        public void Translate(Vector3D v) => Translate(v.X, v.Y, v.Z);
        public void Rotate(double angle, Vector3D axis) => TransformBy(new Rotation(angle, axis));
        public void Rotate(double angle, Vector3D axis, Point3D center) => TransformBy(new Rotation(angle, axis, center));
        /// <summary>Rotation about the axis through two points.</summary>
        public void Rotate(double angle, Point3D axisStart, Point3D axisEnd) => TransformBy(new Rotation(angle, axisEnd - axisStart, axisStart));
        public void Scale(double s) => TransformBy(new Scaling(s));
        public void Scale(double sx, double sy, double sz) => TransformBy(new Scaling(sx, sy, sz));
        public void Scale(Point3D fixedPoint, double s) => TransformBy(new Scaling(fixedPoint, s));
        public virtual void UpdateBoundingBox()
        {
            var pts = Points().ToList();
            if (pts.Count == 0) { BoxMin = BoxMax = null; return; }
            BoxMin = new Point3D(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z));
            BoxMax = new Point3D(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z));
        }
        public void UpdateBoundingBox(object data, object context) => UpdateBoundingBox();
        public virtual object Clone() { var e = (Entity)MemberwiseClone(); e.Vertices = Vertices.Select(v => (Point3D)v?.Clone()).ToArray(); return e; }
    }

    [Serializable]
    public class Mesh : Entity
    {
        public IndexTriangle[] Triangles { get; set; } = new IndexTriangle[0];
        public Vector3D[] Normals { get; set; } = new Vector3D[0];
        public IndexLine[] Edges { get; set; } = new IndexLine[0];
        public meshNatureType MeshNature { get; set; }
        public meshEdgeStyleType EdgeStyle { get; set; } = meshEdgeStyleType.Free;
        public double SmoothingAngle { get; set; } = Math.PI / 6;
        public Mesh() { }
        public Mesh(meshNatureType nature) { MeshNature = nature; }
        public Mesh(meshNatureType nature, meshEdgeStyleType edgeStyle) { MeshNature = nature; EdgeStyle = edgeStyle; }
        public Mesh(int vertexCount, int triangleCount, meshNatureType nature) : this(nature)
        {
            Vertices = new Point3D[vertexCount];
            Triangles = new IndexTriangle[triangleCount];
        }
        public Mesh(IList<Point3D> vertices, IList<IndexTriangle> triangles) { Vertices = vertices.ToArray(); Triangles = triangles.ToArray(); UpdateBoundingBox(); }
        public Mesh(IList<Point3D> vertices, IList<IndexTriangle> triangles, meshNatureType nature) : this(vertices, triangles) { MeshNature = nature; }
        protected Mesh(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override object Clone()
        {
            var m = (Mesh)base.Clone();
            m.Triangles = Triangles.Select(t => (IndexTriangle)t.Clone()).ToArray();
            m.Normals = Normals.Select(v => (Vector3D)v.Clone()).ToArray();
            return m;
        }
        public void FlipNormal() { foreach (var t in Triangles) t.Flip(); foreach (var n in Normals) n.Negate(); }
        public double Area()
        {
            double a = 0;
            foreach (var t in Triangles) a += 0.5 * Vector3D.Cross(Vertices[t.V2] - Vertices[t.V1], Vertices[t.V3] - Vertices[t.V1]).Length;
            return a;
        }
        /// <summary>Even–odd count of crossings of a ray from the point (nearly along +X, skewed off
        /// edges and corners): true when the point is inside a closed mesh.</summary>
        public bool IsPointInside(Point3D p)
        {
            var dir = new Vector3D(1, 0.000123, 0.000371); dir.Normalize();
            int hits = 0;
            foreach (var t in Triangles)
            {
                Point3D a = Vertices[t.V1], b = Vertices[t.V2], c = Vertices[t.V3];
                var e1 = b - a; var e2 = c - a;
                var h = Vector3D.Cross(dir, e2);
                double det = Vector3D.Dot(e1, h);
                if (Math.Abs(det) < 1e-15) continue;
                var s = p - a;
                double u = Vector3D.Dot(s, h) / det;
                if (u < 0 || u > 1) continue;
                var q = Vector3D.Cross(s, e1);
                double v = Vector3D.Dot(dir, q) / det;
                if (v < 0 || u + v > 1) continue;
                if (Vector3D.Dot(e2, q) / det > 0) hits++;
            }
            return hits % 2 == 1;
        }

        // --- primitives: real vertices and triangles -------------------------------------------
        static Mesh Make(List<Point3D> v, List<IndexTriangle> t, meshNatureType n, meshEdgeStyleType e)
        {
            return new Mesh(v, t) { MeshNature = n, EdgeStyle = e };
        }
        public static Mesh CreateBox(double width, double depth, double height) => CreateBox(width, depth, height, meshNatureType.Smooth);
        public static Mesh CreateBox(double width, double depth, double height, meshNatureType nature) => CreateBox(width, depth, height, nature, meshEdgeStyleType.Sharp);
        public static Mesh CreateBox(double width, double depth, double height, meshNatureType nature, meshEdgeStyleType edgeStyle)
        {
            var v = new List<Point3D>();
            for (int i = 0; i < 8; i++) v.Add(new Point3D((i & 1) * width, ((i >> 1) & 1) * depth, ((i >> 2) & 1) * height));
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            var t = new List<IndexTriangle>();
            foreach (var q in quads) { t.Add(new IndexTriangle(q[0], q[1], q[2])); t.Add(new IndexTriangle(q[0], q[2], q[3])); }
            return Make(v, t, nature, edgeStyle);
        }
        public static Mesh CreateCylinder(double radius, Point3D start, Point3D end, int slices) => CreateCone(radius, radius, start, end, slices);
        public static Mesh CreateCylinder(double radius, Point3D start, Point3D end, int slices, meshNatureType nature) => CreateCone(radius, radius, start, end, slices, nature);
        public static Mesh CreateCone(double r1, double r2, Point3D start, Point3D end, int slices) => CreateCone(r1, r2, start, end, slices, meshNatureType.Smooth);
        public static Mesh CreateCone(double r1, double r2, Point3D start, Point3D end, int slices, meshNatureType nature) => CreateCone(r1, r2, start, end, slices, nature, meshEdgeStyleType.Free);
        /// <summary>Closed frustum from start (radius r1) to end (radius r2), capped at both ends.</summary>
        public static Mesh CreateCone(double r1, double r2, Point3D start, Point3D end, int slices, meshNatureType nature, meshEdgeStyleType edgeStyle)
        {
            var frame = new Plane(start, end - start);
            var axis = end - start;
            var v = new List<Point3D> { new Point3D(start), new Point3D(end) };
            for (int i = 0; i < slices; i++)
            {
                double a = 2 * Math.PI * i / slices;
                var dir = Math.Cos(a) * frame.AxisX + Math.Sin(a) * frame.AxisY;
                v.Add(start + r1 * dir);
                v.Add(start + axis + r2 * dir);
            }
            var t = new List<IndexTriangle>();
            for (int i = 0; i < slices; i++)
            {
                int b0 = 2 + 2 * i, t0 = b0 + 1, b1 = 2 + 2 * ((i + 1) % slices), t1 = b1 + 1;
                t.Add(new IndexTriangle(b0, b1, t1)); t.Add(new IndexTriangle(b0, t1, t0));
                t.Add(new IndexTriangle(0, b1, b0)); t.Add(new IndexTriangle(1, t0, t1));
            }
            return Make(v, t, nature, edgeStyle);
        }
        public static Mesh CreateSphere(double radius, int slices, int stacks) => CreateSphere(radius, slices, stacks, meshNatureType.Smooth);
        public static Mesh CreateSphere(double radius, int slices, int stacks, meshNatureType nature)
        {
            var v = new List<Point3D> { new Point3D(0, 0, -radius), new Point3D(0, 0, radius) };
            for (int j = 1; j < stacks; j++)
            {
                double phi = Math.PI * j / stacks - Math.PI / 2;
                for (int i = 0; i < slices; i++)
                {
                    double th = 2 * Math.PI * i / slices;
                    v.Add(new Point3D(radius * Math.Cos(phi) * Math.Cos(th), radius * Math.Cos(phi) * Math.Sin(th), radius * Math.Sin(phi)));
                }
            }
            var t = new List<IndexTriangle>();
            int ring(int j, int i) => 2 + (j - 1) * slices + (i % slices);
            for (int i = 0; i < slices; i++)
            {
                t.Add(new IndexTriangle(0, ring(1, i + 1), ring(1, i)));
                t.Add(new IndexTriangle(1, ring(stacks - 1, i), ring(stacks - 1, i + 1)));
                for (int j = 1; j < stacks - 1; j++)
                {
                    t.Add(new IndexTriangle(ring(j, i), ring(j, i + 1), ring(j + 1, i + 1)));
                    t.Add(new IndexTriangle(ring(j, i), ring(j + 1, i + 1), ring(j + 1, i)));
                }
            }
            return Make(v, t, nature, meshEdgeStyleType.Free);
        }
        /// <summary>Shaft (cylinder) then head (cone) from the tail point along the direction.</summary>
        public static Mesh CreateArrow(Point3D tail, Vector3D direction, double shaftRadius, double shaftLength, double headRadius, double headLength, int slices, meshNatureType nature = meshNatureType.Smooth, meshEdgeStyleType edgeStyle = meshEdgeStyleType.Free)
        {
            var d = new Vector3D(direction); d.Normalize();
            var shaft = CreateCone(shaftRadius, shaftRadius, tail, tail + shaftLength * d, slices, nature, edgeStyle);
            var head = CreateCone(headRadius, 0, tail + shaftLength * d, tail + (shaftLength + headLength) * d, slices, nature, edgeStyle);
            shaft.MergeWith(head);
            return shaft;
        }
        public static Mesh CreateArrow(Point3D tail, Vector3D direction, double shaftRadius, double shaftLength, double headRadius, double headLength) => CreateArrow(tail, direction, shaftRadius, shaftLength, headRadius, headLength, 10);
        /// <summary>Arrow along +X from the origin.</summary>
        public static Mesh CreateArrow(double shaftRadius, double shaftLength, double headRadius, double headLength, int slices, meshNatureType nature) => CreateArrow(new Point3D(), Vector3D.AxisX, shaftRadius, shaftLength, headRadius, headLength, slices, nature);
        /// <summary>
        /// The tolerance is ignored in this stub: the curve's stored Vertices are used as they
        /// stand. Eyeshot instead tessellates the curve to the tolerance, so every ICurve overload
        /// that builds a mesh from a curve gets whatever sampling the curve was built with.
        /// </summary>
        static Point3D[] PointsOf(ICurve c, double tol) => ((Entity)c).Vertices;
        static Vector3D NewellNormal(IList<Point3D> p)
        {
            var n = new Vector3D();
            for (int i = 0; i < p.Count; i++) { var a = p[i]; var b = p[(i + 1) % p.Count]; n.X += (a.Y - b.Y) * (a.Z + b.Z); n.Y += (a.Z - b.Z) * (a.X + b.X); n.Z += (a.X - b.X) * (a.Y + b.Y); }
            n.Normalize();
            return n;
        }
        /// <summary>Flat mesh of a closed outline, triangulated by ear clipping in its own plane.</summary>
        public static Mesh CreatePlanar(IList<Point3D> outline, meshNatureType nature)
        {
            var pts = outline.ToList();
            if (pts.Count > 1 && Point3D.Distance(pts[0], pts[pts.Count - 1]) < 1e-12) pts.RemoveAt(pts.Count - 1);
            var plane = new Plane(pts[0], NewellNormal(pts));
            new Triangulation.EarClipping(pts.Select(p => plane.Project(p)).ToList()).Triangulate(out var v2, out var tris);
            return new Mesh(v2.Select(p => plane.PointAt(p)).ToList(), tris, nature);
        }
        public static Mesh CreatePlanar(ICurve outline, double tol, meshNatureType nature) => CreatePlanar(PointsOf(outline, tol), nature);
        /// <summary>Side walls swept by a profile moved along a vector; capped at both ends when asked and the profile is closed.</summary>
        public static Mesh Extrude(IList<Point3D> profile, Vector3D v, bool cap, meshNatureType nature = meshNatureType.Smooth)
        {
            var p = profile.ToList(); int n = p.Count;
            var vert = p.Select(q => new Point3D(q)).Concat(p.Select(q => q + v)).ToList();
            var t = new List<IndexTriangle>();
            for (int i = 0; i + 1 < n; i++) { t.Add(new IndexTriangle(i, i + 1, n + i + 1)); t.Add(new IndexTriangle(i, n + i + 1, n + i)); }
            var m = new Mesh(vert, t, nature);
            bool closed = n > 2 && Point3D.Distance(p[0], p[n - 1]) < 1e-9;
            if (cap && closed)
            {
                var bottom = CreatePlanar(p, nature); bottom.FlipNormal();
                var top = CreatePlanar(p.Select(q => q + v).ToList(), nature);
                m.MergeWith(bottom); m.MergeWith(top);
            }
            return m;
        }
        public static Mesh Extrude(ICurve profile, double tol, Vector3D v, bool cap, meshNatureType nature) => Extrude(PointsOf(profile, tol), v, cap, nature);
        /// <summary>Surface of revolution of a profile about an axis through a centre.</summary>
        public static Mesh Revolve(IList<Point3D> profile, double startAngle, double angle, Vector3D axis, Point3D center, int slices, bool capOnOpenEnds = false, meshNatureType nature = meshNatureType.Smooth)
        {
            // The capOnOpenEnds argument is accepted but never read in this stub, so a partial
            // turn is left open at both ends. Eyeshot closes the open ends when asked.
            var p = profile.ToList(); int n = p.Count;
            bool full = Math.Abs(Math.Abs(angle) - 2 * Math.PI) < 1e-9;
            int rings = full ? slices : slices + 1;
            var vert = new List<Point3D>();
            for (int k = 0; k < rings; k++)
            {
                var r = new Rotation(startAngle + angle * k / slices, axis, center);
                vert.AddRange(p.Select(q => r * q));
            }
            var t = new List<IndexTriangle>();
            for (int k = 0; k < slices; k++)
            {
                int a = k * n, b = ((k + 1) % rings) * n;
                for (int i = 0; i + 1 < n; i++) { t.Add(new IndexTriangle(a + i, b + i, b + i + 1)); t.Add(new IndexTriangle(a + i, b + i + 1, a + i + 1)); }
            }
            return new Mesh(vert, t, nature);
        }
        public static Mesh Revolve(ICurve profile, double tol, double startAngle, double angle, Vector3D axis, Point3D center, int slices, bool cap, meshNatureType nature) => Revolve(PointsOf(profile, tol), startAngle, angle, axis, center, slices, cap, nature);
        /// <summary>A section (placed at the rail's start) carried along the rail, turned with its tangent.</summary>
        public static Mesh Sweep(ICurve rail, ICurve section, double tol, bool cap, meshNatureType nature)
        {
            // Both the tolerance and the cap argument are ignored in this stub. The rail and
            // section are used at their stored points, and the ends are never capped, unlike
            // Eyeshot, which tessellates to the tolerance and caps when asked.
            var r = PointsOf(rail, tol); var s = PointsOf(section, tol); int n = s.Length;
            var t0 = r.Length > 1 ? r[1] - r[0] : Vector3D.AxisZ;
            var vert = new List<Point3D>();
            for (int i = 0; i < r.Length; i++)
            {
                var ti = i + 1 < r.Length ? r[i + 1] - r[i] : r[i] - r[i - 1];
                var x = new Transformation(); x.Rotation(t0, ti, r[0]);
                var move = new Translation(r[i] - r[0]);
                vert.AddRange(s.Select(q => move * (x * q)));
            }
            var t = new List<IndexTriangle>();
            for (int i = 0; i + 1 < r.Length; i++)
                for (int j = 0; j + 1 < n; j++) { int a = i * n + j, b = a + n; t.Add(new IndexTriangle(a, b, b + 1)); t.Add(new IndexTriangle(a, b + 1, a + 1)); }
            return new Mesh(vert, t, nature);
        }
        /// <summary>Joins coincident vertices and drops triangles that collapse.</summary>
        public void Weld()
        {
            var map = new Dictionary<Point3D, int>(); var idx = new int[Vertices.Length]; var nv = new List<Point3D>();
            for (int i = 0; i < Vertices.Length; i++)
            {
                if (!map.TryGetValue(Vertices[i], out int k)) { k = nv.Count; map[Vertices[i]] = k; nv.Add(Vertices[i]); }
                idx[i] = k;
            }
            Vertices = nv.ToArray();
            Triangles = Triangles.Select(t => new IndexTriangle(idx[t.V1], idx[t.V2], idx[t.V3])).Where(t => t.V1 != t.V2 && t.V2 != t.V3 && t.V1 != t.V3).ToArray();
        }
        public void MergeWith(Mesh other, bool weld) { MergeWith(other); if (weld) Weld(); }
        public void MergeWith(Mesh other)
        {
            int n = Vertices.Length;
            Vertices = Vertices.Concat(other.Vertices.Select(p => new Point3D(p))).ToArray();
            Triangles = Triangles.Concat(other.Triangles.Select(t => new IndexTriangle(t.V1 + n, t.V2 + n, t.V3 + n))).ToArray();
            UpdateBoundingBox();
        }
    }

    /// <summary>Closed body kept as its triangles; Boolean operations are not rebuilt (no CSG kernel).</summary>
    [Serializable]
    public class Solid : Entity
    {
        protected Solid(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public IndexTriangle[] Triangles = new IndexTriangle[0];
        public Solid() { }
        protected Solid(Mesh m) { Vertices = m.Vertices; Triangles = m.Triangles; UpdateBoundingBox(); }
        public Mesh ConvertToMesh() => ConvertToMesh(0, meshNatureType.Smooth);
        /// <summary>
        /// The tolerance is ignored in this stub: the stored triangles are copied as they are.
        /// Eyeshot tessellates the solid to the given tolerance.
        /// </summary>
        public Mesh ConvertToMesh(double tol, meshNatureType nature) => new Mesh(Vertices.Select(p => new Point3D(p)).ToList(), Triangles.Select(t => (IndexTriangle)t.Clone()).ToList(), nature) { Color = Color, ColorMethod = ColorMethod, LayerIndex = LayerIndex };
        public override object Clone() { var c = (Solid)base.Clone(); c.Triangles = Triangles.Select(t => (IndexTriangle)t.Clone()).ToArray(); return c; }
        public static Solid CreateBox(double width, double depth, double height) => new Solid(Mesh.CreateBox(width, depth, height));
        public static Solid CreateSphere(double radius, int slices, int stacks) => new Solid(Mesh.CreateSphere(radius, slices, stacks));
        public static Solid CreateCone(double r1, double r2, Point3D start, Point3D end, int slices) => new Solid(Mesh.CreateCone(r1, r2, start, end, slices));
        /// <summary>Plain: without a CSG kernel the first operand comes back unchanged.</summary>
        public static Solid[] Difference(Solid a, Solid b) => new[] { (Solid)a.Clone() };
        /// <summary>Plain: without a CSG kernel the first operand comes back unchanged.</summary>
        public static Solid[] Intersection(Solid a, Solid b) => new[] { (Solid)a.Clone() };
    }

    [Serializable]
    public class Surface : Entity
    {
        public Surface() { }
        protected Surface(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public IndexTriangle[] Triangles = new IndexTriangle[0];
        /// <summary>
        /// As with Solid, the tolerance is ignored in this stub. The stored triangles are reused
        /// rather than tessellated from a surface definition as Eyeshot does.
        /// </summary>
        public Mesh ConvertToMesh(double tol = 0, meshNatureType nature = meshNatureType.Smooth) => new Mesh(Vertices.Select(p => new Point3D(p)).ToList(), Triangles.ToList(), nature);
    }

    [Serializable]
    public class SurfaceBase : Surface
    {
        public SurfaceBase() { }
        protected SurfaceBase(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class Region : Surface
    {
        public Region() { }
        protected Region(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class Point : Entity
    {
        protected Point(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public float Size = 1;
        public Point(double x, double y, double z) : this(new Point3D(x, y, z)) { }
        public Point(Point3D p) { Vertices = new[] { p }; }
        public Point(Point3D p, float size) : this(p) { Size = size; }
        public Point3D Position { get => Vertices[0]; set => Vertices[0] = value; }
        public Point3D StartPoint => Vertices[0];
    }

    [Serializable]
    public class PointCloud : Entity
    {
        protected PointCloud(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public PointCloud(IEnumerable<Point3D> points) { Vertices = points.ToArray(); }
        public PointCloud(IEnumerable<Point3D> points, float size) : this(points) { LineWeight = size; }
    }

    /// <summary>Open or closed polyline through Vertices; the base of the curve entities here.</summary>
    [Serializable]
    public class Curve : Entity, ICurve
    {
        protected Curve(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Curve(IEnumerable<Point3D> points) { Vertices = points.ToArray(); }
        /// <summary>Spline of a degree through control points: kept as the polyline of its control points.</summary>
        public Curve(int degree, IEnumerable<Point3D> controlPoints) : this(controlPoints) { }
        public Point3D StartPoint => Vertices[0];
        public Point3D EndPoint => Vertices[Vertices.Length - 1];
        public Vector3D StartTangent { get { var v = Vertices[1] - Vertices[0]; v.Normalize(); return v; } }
        public Vector3D EndTangent { get { var v = Vertices[Vertices.Length - 1] - Vertices[Vertices.Length - 2]; v.Normalize(); return v; } }
        public bool IsClosed => Vertices.Length > 2 && Point3D.Distance(StartPoint, EndPoint) < 1e-9;
        public Point3D MidPoint => GetPointsAt(0.5);
        public double Length() { double l = 0; for (int i = 1; i < Vertices.Length; i++) l += Point3D.Distance(Vertices[i - 1], Vertices[i]); return l; }
        public Point3D[] GetPointsByLength(double length) => ByLength(Vertices, length);
        public virtual void Reverse() => Vertices = Vertices.Reverse().ToArray();
        /// <summary>Point at a fraction of the length.</summary>
        Point3D GetPointsAt(double f)
        {
            double target = f * Length();
            for (int i = 1; i < Vertices.Length; i++)
            {
                double d = Point3D.Distance(Vertices[i - 1], Vertices[i]);
                if (target <= d && d > 0) return Vertices[i - 1] + (target / d) * (Vertices[i] - Vertices[i - 1]);
                target -= d;
            }
            return new Point3D(EndPoint);
        }
        /// <summary>Points along the path every given length, with both ends.</summary>
        internal static Point3D[] ByLength(IList<Point3D> path, double step)
        {
            var res = new List<Point3D> { new Point3D(path[0]) };
            double carry = 0;
            for (int i = 1; i < path.Count; i++)
            {
                var seg = path[i] - path[i - 1]; double len = seg.Length, s = step - carry;
                for (; s < len; s += step) res.Add(path[i - 1] + (s / len) * seg);
                carry = len - (s - step);
            }
            if (Point3D.Distance(res[res.Count - 1], path[path.Count - 1]) > 1e-12) res.Add(new Point3D(path[path.Count - 1]));
            return res.ToArray();
        }
        /// <summary>Given count of points spaced equally along the path.</summary>
        public Point3D[] GetEquallySpacedPoints(int count) => count < 2 ? new[] { new Point3D(StartPoint) } : ByLength(Vertices, Length() / (count - 1)).Take(count).ToArray();
    }

    [Serializable]
    public class Line : Curve
    {
        protected Line(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Line(double x1, double y1, double z1, double x2, double y2, double z2) : this(new Point3D(x1, y1, z1), new Point3D(x2, y2, z2)) { }
        public Line(double x1, double y1, double x2, double y2) : this(new Point3D(x1, y1, 0), new Point3D(x2, y2, 0)) { }
        public Line(Point3D start, Point3D end) : base(new[] { start, end }) { }
        public Line(Plane plane, Point2D start, Point2D end) : this(plane.PointAt(start), plane.PointAt(end)) { }
        /// <summary>The line from (x1, y1) to (x2, y2) in the plane's coordinates.</summary>
        public Line(Plane plane, double x1, double y1, double x2, double y2) : this(plane, new Point2D(x1, y1), new Point2D(x2, y2)) { }
        public new Point3D StartPoint { get => Vertices[0]; set => Vertices[0] = value; }
        public new Point3D EndPoint { get => Vertices[1]; set => Vertices[1] = value; }
    }

    [Serializable]
    public class LinearPath : Curve
    {
        protected LinearPath(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public LinearPath(IEnumerable<Point3D> points) : base(points) { }
        public LinearPath(params Point3D[] points) : base(points) { }
        public LinearPath(Plane plane, IEnumerable<Point2D> points) : base(points.Select(p => plane.PointAt(p))) { }
    }

    /// <summary>Circle (or arc) in a plane; Vertices hold its points at 64 segments a turn.</summary>
    [Serializable]
    public class Circle : Curve
    {
        protected Circle(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Plane Plane;
        public double Radius;
        protected double Start, Span = 2 * Math.PI;
        public Circle(Point3D center, double radius) : this(new Plane(center, Vector3D.AxisZ), radius) { }
        public Circle(Plane plane, double radius) : base(new Point3D[0]) { Plane = (Plane)plane.Clone(); Radius = radius; Build(); }
        public Circle(Plane plane, Point3D center, double radius) : this(new Plane(center, plane.AxisX, plane.AxisY), radius) { }
        public Circle(Plane plane, Point2D center, double radius) : this(plane, plane.PointAt(center), radius) { }
        /// <summary>Circle through three points.</summary>
        public Circle(Point3D p1, Point3D p2, Point3D p3) : this(new Arc(p1, p2, p3, false).Plane, 0) { var a = new Arc(p1, p2, p3, false); Plane.Origin = a.Center; Radius = a.Radius; Build(); }
        protected void Build()
        {
            // In this stub, a circle or arc is only this polyline, fixed when built. It uses about
            // 64 segments per full turn and never fewer than 2; a quarter turn gives 64 × 0.25 =
            // 16. Length, MidPoint and the points along it are therefore those of the polygon,
            // whereas Eyeshot's circle is an exact curve, so for example its length is 2πr.
            int n = Math.Max(2, (int)Math.Ceiling(64 * Math.Abs(Span) / (2 * Math.PI)));
            Vertices = Enumerable.Range(0, n + 1).Select(i => Plane.PointAt(Radius * Math.Cos(Start + Span * i / n), Radius * Math.Sin(Start + Span * i / n))).ToArray();
        }
        public Point3D Center => Plane.Origin;
        public double Diameter => 2 * Radius;
        public Vector3D Normal => Plane.AxisZ;
        public override void TransformBy(Transformation t) { Plane.TransformBy(t); base.TransformBy(t); }
    }

    [Serializable]
    public class Arc : Circle
    {
        protected Arc(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Arc(Point3D center, double radius, double span) : this(new Plane(center, Vector3D.AxisZ), center, radius, 0, span) { }
        public Arc(Point3D center, double radius, double startAngle, double endAngle) : this(new Plane(center, Vector3D.AxisZ), center, radius, startAngle, endAngle) { }
        public Arc(Plane plane, Point3D center, double radius, double startAngle, double endAngle) : base(plane, center, radius) { SetAngles(startAngle, endAngle); }
        public Arc(Plane plane, Point3D center, double radius, double startAngle, double endAngle, bool unused) : this(plane, center, radius, startAngle, endAngle) { }
        /// <summary>Counter-clockwise arc about a centre from the angle of one point to that of another.</summary>
        public Arc(Plane plane, Point3D center, double radius, Point3D start, Point3D end, bool unused) : this(plane, plane.Project(center), plane.Project(start), plane.Project(end)) { Radius = radius; Build(); }
        public Arc(Plane plane, Point2D center, double radius, double startAngle, double endAngle) : this(plane, plane.PointAt(center), radius, startAngle, endAngle) { }
        /// <summary>Counter-clockwise arc about a centre from one point to the angle of another, all in the plane.</summary>
        public Arc(Plane plane, Point2D center, Point2D start, Point2D end) : this(plane, center, center.DistanceTo(start), Math.Atan2(start.Y - center.Y, start.X - center.X), Math.Atan2(end.Y - center.Y, end.X - center.X)) { }
        /// <summary>Arc through three points.</summary>
        public Arc(Point3D p1, Point3D p2, Point3D p3, bool unused) : base(new Plane(p1, p2, p3), 0)
        {
            Point2D a = Plane.Project(p1), b = Plane.Project(p2), c = Plane.Project(p3);
            double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            double ux = ((a.X * a.X + a.Y * a.Y) * (b.Y - c.Y) + (b.X * b.X + b.Y * b.Y) * (c.Y - a.Y) + (c.X * c.X + c.Y * c.Y) * (a.Y - b.Y)) / d;
            double uy = ((a.X * a.X + a.Y * a.Y) * (c.X - b.X) + (b.X * b.X + b.Y * b.Y) * (a.X - c.X) + (c.X * c.X + c.Y * c.Y) * (b.X - a.X)) / d;
            Plane.Origin = Plane.PointAt(ux, uy);
            Radius = Math.Sqrt((a.X - ux) * (a.X - ux) + (a.Y - uy) * (a.Y - uy));
            SetAngles(Math.Atan2(a.Y - uy, a.X - ux), Math.Atan2(c.Y - uy, c.X - ux));
        }
        void SetAngles(double s, double e)
        {
            Start = s; Span = e - s;
            while (Span <= 0) Span += 2 * Math.PI;
            Build();
        }
        public double StartAngle => Start;
        public double EndAngle => Start + Span;
    }

    /// <summary>Elliptical arc in a plane between two angles; Vertices hold its points.</summary>
    [Serializable]
    public class EllipticalArc : Curve
    {
        protected EllipticalArc(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Plane Plane;
        public EllipticalArc(Plane plane, Point3D center, double radiusX, double radiusY, double startAngle, double endAngle) : base(new Point3D[0])
        {
            Plane = new Plane(center, plane.AxisX, plane.AxisY);
            double span = endAngle - startAngle; while (span <= 0) span += 2 * Math.PI;
            // As with Circle, this stub samples the elliptical arc into a fixed polyline at about
            // 64 segments a turn, instead of keeping Eyeshot's exact curve. Its length and points
            // along it are the polygon's.
            int n = Math.Max(2, (int)Math.Ceiling(64 * span / (2 * Math.PI)));
            Vertices = Enumerable.Range(0, n + 1).Select(i => Plane.PointAt(radiusX * Math.Cos(startAngle + span * i / n), radiusY * Math.Sin(startAngle + span * i / n))).ToArray();
        }
        public Point3D Center => Plane.Origin;
    }

    [Serializable]
    public class CompositeCurve : Curve
    {
        protected CompositeCurve(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public List<ICurve> CurveList = new List<ICurve>();
        public CompositeCurve(IEnumerable<ICurve> curves) : base(curves.SelectMany(c => ((Entity)c).Vertices)) { CurveList.AddRange(curves); }
        public CompositeCurve(IEnumerable<ICurve> curves, bool unused) : this(curves) { }
        public CompositeCurve(params ICurve[] curves) : this((IEnumerable<ICurve>)curves) { }
    }

    [Serializable]
    public class Quad : Entity
    {
        protected Quad(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Quad(Point3D p1, Point3D p2, Point3D p3, Point3D p4) { Vertices = new[] { p1, p2, p3, p4 }; }
        public Quad(double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3, double x4, double y4, double z4) : this(new Point3D(x1, y1, z1), new Point3D(x2, y2, z2), new Point3D(x3, y3, z3), new Point3D(x4, y4, z4)) { }
        public IndexTriangle[] Triangles => new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) };
    }

    [Serializable]
    public class Triangle : Entity
    {
        protected Triangle(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Triangle(Point3D p1, Point3D p2, Point3D p3) { Vertices = new[] { p1, p2, p3 }; }
        public Triangle(double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3) : this(new Point3D(x1, y1, z1), new Point3D(x2, y2, z2), new Point3D(x3, y3, z3)) { }
        public IndexTriangle[] Triangles => new[] { new IndexTriangle(0, 1, 2) };
        public Vector3D Normal { get { var n = Vector3D.Cross(Vertices[1] - Vertices[0], Vertices[2] - Vertices[0]); n.Normalize(); return n; } }
        public static Point3D Centroid(Point3D a, Point3D b, Point3D c) => new Point3D((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, (a.Z + b.Z + c.Z) / 3);
    }

    [Serializable]
    public class Text : Entity
    {
        protected Text(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public string TextString;
        public double Height;
        public textAlignment Alignment;
        public Plane Plane;
        public Text(Point3D insertion, string text, double height) : this(new Plane(insertion, Vector3D.AxisZ), new Point2D(), text, height, textAlignment.BaselineLeft) { }
        public Text(Plane plane, Point2D insertion, string text, double height, textAlignment alignment) { Plane = (Plane)plane.Clone(); Vertices = new[] { plane.PointAt(insertion) }; TextString = text; Height = height; Alignment = alignment; }
        public Text(Plane plane, Point3D insertion, string text, double height, textAlignment alignment) { Plane = (Plane)plane.Clone(); Vertices = new[] { insertion }; TextString = text; Height = height; Alignment = alignment; }
        public Point3D InsertionPoint => Vertices[0];
    }

    public enum textureFilteringFunctionType { Nearest, Linear, NearestMipmapNearest, LinearMipmapNearest, NearestMipmapLinear, LinearMipmapLinear }

    [Serializable]
    public class Picture : Entity
    {
        protected Picture(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Plane Plane;
        public double Width, Height;
        public Image Image;
        public bool Lighted = true;
        public textureFilteringFunctionType MinifyingFunction, MagnifyingFunction;
        public Picture(Plane plane, Point3D origin, double width, double height, Image image) : this(new Plane(origin, plane.AxisX, plane.AxisY), width, height, image) { }
        public Picture(Plane plane, double width, double height, Image image) { Plane = plane; Width = width; Height = height; Image = image; Vertices = new[] { plane.Origin, plane.PointAt(width, height) }; }
    }

    [Serializable]
    public class BlockReference : Entity
    {
        protected BlockReference(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public string BlockName;
        public Transformation Transformation = new Transformation();
        public BlockReference(string blockName) { BlockName = blockName; }
        public BlockReference(Transformation t, string blockName) : this(blockName) { Transformation = t; }
        /// <summary>Copies of the block's entities, placed by this reference's transformation.</summary>
        public Entity[] Explode(IDictionary<string, Block> blocks)
        {
            if (!blocks.TryGetValue(BlockName, out var b)) return new Entity[0];
            return b.Entities.Select(e => { var c = (Entity)e.Clone(); c.TransformBy(Transformation); return c; }).ToArray();
        }
    }

    [Serializable]
    public class Block
    {
        public string Name;
        public List<Entity> Entities = new List<Entity>();
        public Block(string name) { Name = name; }
    }
}
