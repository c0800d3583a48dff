// Stand-in for devDept.Eyeshot (layers, labels, triangulation, translators): plain replacements
// that hold what the callers set. Ear clipping triangulates for real.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    [Serializable]
    public class Layer
    {
        public string Name;
        public Color Color = Color.Black;
        public bool Visible = true, Locked;
        public float LineWeight = 1;
        public Layer(string name) { Name = name; }
        public Layer(string name, Color color) : this(name) { Color = color; }
    }
}

namespace devDept.Eyeshot.Labels
{
    [Serializable]
    public abstract class Label
    {
        public Point3D AnchorPoint;
        public bool Visible = true, Selectable = true, Fill;
        public Color FillColor = Color.White, Color = Color.Black;
        public string Text;
        public Vector2D Offset = new Vector2D();
        public ContentAlignment Alignment = ContentAlignment.TopLeft;
        public Size Size = new Size(100, 20);
        public System.Drawing.Point OnScreenPosition;
        protected Label(Point3D anchor, string text) { AnchorPoint = anchor; Text = text; }
    }

    [Serializable]
    public class TextOnly : Label
    {
        public Font Font;
        public TextOnly(Point3D anchor, string text, Font font, Color color) : base(anchor, text) { Font = font; Color = color; }
        public TextOnly(Point3D anchor, string text, Font font, Color color, Vector2D offset) : this(anchor, text, font, color) { Offset = offset; }
    }

    [Serializable]
    public class LeaderAndText : TextOnly
    {
        public LeaderAndText(Point3D anchor, string text, Font font, Color color, Vector2D offset) : base(anchor, text, font, color, offset) { }
    }
}

namespace devDept.Eyeshot.Triangulation
{
    /// <summary>Ear clipping of a simple polygon (outer loop); holes are bridged into it first.</summary>
    public class EarClipping
    {
        readonly IList<Point2D> outer; readonly IList<IList<Point2D>> holes;
        public Point2D[] Vertices { get; private set; }
        public IndexTriangle[] Triangles { get; private set; }
        public EarClipping(IList<Point2D> outer, IList<IList<Point2D>> holes = null) { this.outer = outer; this.holes = holes; }
        public EarClipping(IList<Point2D> outer, IList<IList<Point2D>> holes, bool unused) : this(outer, holes) { }
        public void Triangulate(out Point2D[] vertices, out IndexTriangle[] triangles)
        {
            var poly = outer.ToList();
            if (poly.Count > 1 && poly[0].Equals(poly[poly.Count - 1])) poly.RemoveAt(poly.Count - 1);
            if (SignedArea(poly) < 0) poly.Reverse();
            if (holes != null)
                foreach (var h0 in holes)
                {
                    var h = h0.ToList();
                    if (h.Count > 1 && h[0].Equals(h[h.Count - 1])) h.RemoveAt(h.Count - 1);
                    if (SignedArea(h) > 0) h.Reverse();
                    int hi = Enumerable.Range(0, h.Count).OrderByDescending(i => h[i].X).First();
                    int pi = Enumerable.Range(0, poly.Count).Where(i => poly[i].X >= h[hi].X).DefaultIfEmpty(0).OrderBy(i => h[hi].DistanceTo(poly[i])).First();
                    var bridge = new List<Point2D>();
                    for (int k = 0; k <= h.Count; k++) bridge.Add(h[(hi + k) % h.Count]);
                    bridge.Add(poly[pi]);
                    poly.InsertRange(pi + 1, bridge);
                }
            var idx = Enumerable.Range(0, poly.Count).ToList();
            var tris = new List<IndexTriangle>();
            int guard = 0;
            while (idx.Count > 3 && guard++ < 100000)
            {
                bool clipped = false;
                for (int i = 0; i < idx.Count; i++)
                {
                    int a = idx[(i + idx.Count - 1) % idx.Count], b = idx[i], c = idx[(i + 1) % idx.Count];
                    if (Cross(poly[a], poly[b], poly[c]) <= 0) continue;
                    bool inside = false;
                    foreach (int j in idx)
                        if (j != a && j != b && j != c && !poly[j].Equals(poly[a]) && !poly[j].Equals(poly[b]) && !poly[j].Equals(poly[c]) && InTriangle(poly[j], poly[a], poly[b], poly[c])) { inside = true; break; }
                    if (inside) continue;
                    tris.Add(new IndexTriangle(a, b, c)); idx.RemoveAt(i); clipped = true; break;
                }
                if (!clipped) { tris.Add(new IndexTriangle(idx[idx.Count - 1], idx[0], idx[1])); idx.RemoveAt(0); }
            }
            if (idx.Count == 3) tris.Add(new IndexTriangle(idx[0], idx[1], idx[2]));
            Vertices = vertices = poly.ToArray();
            Triangles = triangles = tris.ToArray();
        }
        public void Triangulate() => Triangulate(out _, out _);
        static double SignedArea(IList<Point2D> p) { double a = 0; for (int i = 0; i < p.Count; i++) { var q = p[(i + 1) % p.Count]; a += p[i].X * q.Y - q.X * p[i].Y; } return a / 2; }
        static double Cross(Point2D a, Point2D b, Point2D c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        static bool InTriangle(Point2D p, Point2D a, Point2D b, Point2D c) => Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
    }
}
