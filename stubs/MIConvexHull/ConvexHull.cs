// Stand-in for the MIConvexHull library: the 3-D convex hull of a point set, computed for real
// (incremental: a starting tetrahedron, then each outside point replaces the faces it sees).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex { double[] Position { get; } }

    /// <summary>Triangle of the hull: corners counter-clockwise seen from outside, unit outward normal.</summary>
    public abstract class ConvexFace<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>
    {
        public TVertex[] Vertices { get; set; }
        public double[] Normal { get; set; }
        public TFace[] Adjacency { get; set; }
    }

    public class ConvexHull<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
    {
        public IEnumerable<TVertex> Points { get; internal set; }
        public IEnumerable<TFace> Faces { get; internal set; }
    }

    public enum ConvexHullCreationResultOutcome { Success, DimensionSmallerTheIndicated, NotEnoughVerticesForDimension, DegenerateData, UnknownError }

    public class ConvexHullCreationResult<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
    {
        public ConvexHull<TVertex, TFace> Result { get; internal set; }
        public ConvexHullCreationResultOutcome Outcome { get; internal set; }
        public string ErrorMessage { get; internal set; } = "";
    }

    public static class ConvexHull
    {
        /// <summary>Hull of 3-D points; Result is null when the points span no volume beyond the tolerance.</summary>
        public static ConvexHullCreationResult<TVertex, TFace> Create<TVertex, TFace>(IList<TVertex> data, double tolerance = 1e-10)
            where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
        {
            var res = new ConvexHullCreationResult<TVertex, TFace>();
            if (data == null || data.Count < 4) { res.Outcome = ConvexHullCreationResultOutcome.NotEnoughVerticesForDimension; res.ErrorMessage = "At least 4 points are needed."; return res; }
            // Only the first three coordinates of each Position are read, so any further
            // coordinate is ignored and a shorter position throws; MIConvexHull instead takes the
            // dimension from the positions it is given.
            var p = data.Select(v => v.Position).ToList();
            var faces = Start(p, tolerance);
            if (faces == null) { res.Outcome = ConvexHullCreationResultOutcome.DegenerateData; res.ErrorMessage = "The points span no volume."; return res; }
            var used = new HashSet<int>(faces.SelectMany(f => f));
            for (int i = 0; i < p.Count; i++)
            {
                if (used.Contains(i)) continue;
                var visible = faces.Where(f => Dist(p, f, p[i]) > tolerance).ToList();
                if (visible.Count == 0) continue;
                var edges = new HashSet<(int, int)>(visible.SelectMany(f => new[] { (f[0], f[1]), (f[1], f[2]), (f[2], f[0]) }));
                var horizon = edges.Where(e => !edges.Contains((e.Item2, e.Item1))).ToList();
                foreach (var f in visible) faces.Remove(f);
                foreach (var e in horizon) faces.Add(new[] { e.Item1, e.Item2, i });
                used.Add(i);
            }
            var pts = faces.SelectMany(f => f).Distinct().OrderBy(k => k).ToList();
            var made = faces.Select(f => new TFace { Vertices = f.Select(k => data[k]).ToArray(), Normal = Normal(p, f) }).ToList();
            var byEdge = new Dictionary<(int, int), TFace>();
            for (int k = 0; k < faces.Count; k++) { var f = faces[k]; for (int j = 0; j < 3; j++) byEdge[(f[j], f[(j + 1) % 3])] = made[k]; }
            for (int k = 0; k < faces.Count; k++)
            {
                var f = faces[k];
                // the face across from corner j shares the edge opposite it
                made[k].Adjacency = Enumerable.Range(0, 3).Select(j => byEdge.TryGetValue((f[(j + 2) % 3], f[(j + 1) % 3]), out var n) ? n : null).ToArray();
            }
            res.Result = new ConvexHull<TVertex, TFace> { Points = pts.Select(k => data[k]).ToList(), Faces = made };
            res.Outcome = ConvexHullCreationResultOutcome.Success;
            return res;
        }

        static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        static double Len(double[] a) => Math.Sqrt(Dot(a, a));
        static double[] Normal(List<double[]> p, int[] f)
        {
            var n = Cross(Sub(p[f[1]], p[f[0]]), Sub(p[f[2]], p[f[0]]));
            double l = Len(n);
            return l > 0 ? new[] { n[0] / l, n[1] / l, n[2] / l } : n;
        }
        /// <summary>Signed distance of a point above the face's plane.</summary>
        static double Dist(List<double[]> p, int[] f, double[] q) => Dot(Normal(p, f), Sub(q, p[f[0]]));

        /// <summary>Outward faces of a tetrahedron of far-apart points, or null for flat data.</summary>
        static List<int[]> Start(List<double[]> p, double tol)
        {
            int a = 0;
            for (int i = 1; i < p.Count; i++) if (p[i][0] < p[a][0]) a = i;
            int b = Enumerable.Range(0, p.Count).OrderByDescending(i => Len(Sub(p[i], p[a]))).First();
            var ab = Sub(p[b], p[a]);
            if (Len(ab) <= tol) return null;
            int c = Enumerable.Range(0, p.Count).OrderByDescending(i => Len(Cross(ab, Sub(p[i], p[a])))).First();
            var n = Cross(ab, Sub(p[c], p[a]));
            if (Len(n) / Len(ab) <= tol) return null;
            int d = Enumerable.Range(0, p.Count).OrderByDescending(i => Math.Abs(Dot(n, Sub(p[i], p[a])))).First();
            if (Math.Abs(Dot(n, Sub(p[d], p[a]))) / Len(n) <= tol) return null;
            var faces = new List<int[]> { new[] { a, b, c }, new[] { a, c, d }, new[] { a, d, b }, new[] { b, d, c } };
            var centre = new[] { (p[a][0] + p[b][0] + p[c][0] + p[d][0]) / 4, (p[a][1] + p[b][1] + p[c][1] + p[d][1]) / 4, (p[a][2] + p[b][2] + p[c][2] + p[d][2]) / 4 };
            for (int k = 0; k < 4; k++) if (Dist(p, faces[k], centre) > 0) faces[k] = new[] { faces[k][0], faces[k][2], faces[k][1] };
            return faces;
        }
    }
}
