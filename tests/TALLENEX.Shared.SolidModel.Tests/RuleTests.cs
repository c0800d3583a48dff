using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.SolidModel;
using Xunit;

namespace TALLENEX.Shared.SolidModel.Tests
{
    /// <summary>Branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length() < 1e-9, expected + " <> " + actual);
        }

        [Theory]
        [InlineData(10)]
        [InlineData(-10)]
        public void ThickPolylineMitresTurnsBothWays(double turn)
        {
            Loop loop;
            Assert.True(Construct.MakeThickPolylineLoop(new[] { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, turn) }, 2, out loop));
            double s = Math.Sign(turn);
            Near(new Vector3(10 + s, -1, 0), loop.CoedgeList[1].StartVertex.Position);
            Near(new Vector3(10 - s, 1, 0), loop.CoedgeList[4].StartVertex.Position);
        }

        [Fact]
        public void ProfileVerticesHoldEachEdgeOnce()
        {
            Face rect, hollow;
            Loop polygon, polygon3, band;
            Construct.MakeRectangleFace(4, 2, out rect);
            Construct.MakeRectangleHollowFace(10, 6, 1, out hollow);
            Construct.MakePolygonLoop(new[] { new Vector2(0, 0), new Vector2(3, 0), new Vector2(0, 4) }, out polygon);
            Construct.MakePolygonLoop(new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(0, 4, 0) }, out polygon3);
            Construct.MakeThickPolylineLoop(new[] { new Vector2(0, 0), new Vector2(10, 0) }, 2, out band);
            var loops = rect.LoopList.Concat(hollow.LoopList).Concat(new[] { polygon, polygon3, band });
            foreach (Coedge coedge in loops.SelectMany(l => l.CoedgeList))
                Assert.Equal(new[] { coedge.PreviousCoedge.Edge, coedge.Edge }, coedge.StartVertex.EdgeList.OrderBy(e => e == coedge.Edge));
        }

        [Fact]
        public void PolygonFaceFailsWithoutPoints()
        {
            Face face;
            Assert.False(Construct.MakePolygonFace(new Vector3[0], out face));
            Assert.Null(face);
            Assert.True(Construct.MakePolygonFace(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, out face));
            Assert.Equal(Vector3.ZAxis, ((Plane)face.Surface).Normal);
        }

        /// <summary>A pin's side face holds its seam edge twice: a copy of it still moves once.</summary>
        [Fact]
        public void TransformMovesASeamOnce()
        {
            Face face;
            Construct.MakeCircleFace(2, out face);
            BrepSolid pin;
            Assert.True(Sweep.SweepFace(face, new Vector3(0, 0, 5), out pin));
            Face side = pin.FaceList.First(f => f.Surface is Cone);
            Face moved = side.Clone();
            moved.TransformLocalToGlobal(new CoordinateSystem(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, new Vector3(10, 0, 0)));
            for (int i = 0; i < side.LoopList[0].CoedgeList.Count; i++)
            {
                Coedge coedge = moved.LoopList[0].CoedgeList[i];
                Near(side.LoopList[0].CoedgeList[i].StartVertex.Position + new Vector3(10, 0, 0), coedge.StartVertex.Position);
                Assert.Equal(0.0, Distance.PointToCurve(coedge.EndVertex.Position, coedge.Edge.Curve), 9);
            }
        }

        /// <summary>
        /// A block whose front is two coplanar faces, one of them drilled: merging them must hand
        /// the hole to the face that stays, or the SAT export cannot find the hole's face.
        /// </summary>
        [Theory]
        [InlineData(2.5)]
        [InlineData(7.5)]
        public void MergedFaceKeepsTheHoleOfTheRemovedFace(double x)
        {
            Face face;
            Construct.MakePolygonFace(new[] { new Vector3(0, 0, 0), new Vector3(5, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 10, 0), new Vector3(0, 10, 0) }, out face);
            BrepSolid solid;
            Assert.True(Sweep.SweepFace(face, new Vector3(0, 0, 10), out solid));
            Assert.True(Drill.DrillHole(solid, new Drill.Hole('O', new Vector3(x, 0, 5), Vector3.YAxis, 1), new Drill.Hole('O', new Vector3(x, 10, 5), Vector3.YAxis, 1)));
            Assert.True(Clean.MergeCoplanarFaces(solid, 0.001, 1e-6));
            Assert.Equal(7, solid.FaceList.Count());
            Assert.All(solid.FaceList, f => Assert.All(f.LoopList, l => Assert.Same(f, l.ParentFace)));
            string file = Path.GetTempFileName();
            new AcisExport().Export(solid, file);
            Assert.Equal(7, File.ReadAllLines(file).Count(l => l.StartsWith("face ")));
            File.Delete(file);
        }

        [Fact]
        public void SlotNeedsItsVector()
        {
            BrepSolid box = JobTests.Box(10);
            var square = new Drill.Hole('S', new Vector3(0, 0, 10), Vector3.ZAxis, 1);
            Assert.False(Drill.DrillHole(box, square, new Drill.Hole('S', Vector3.Zero, Vector3.ZAxis, 1)));
            Assert.False(Drill.DrillHole(box, new Drill.Hole('O', new Vector3(0, 0, 20), Vector3.ZAxis, 1), new Drill.Hole('O', new Vector3(0, 0, 15), Vector3.ZAxis, 1)));
            Assert.Equal(6, box.FaceList.Count());
        }
    
        /// <summary>
        /// Free arc edges of a tapered face move with the offset so that they stay on the offset
        /// cone.
        /// </summary>
        [Fact]
        public void OffsetKeepsFreeArcsOnTheCone()
        {
            Face face = new Face(new Cone(Vector3.Zero, Vector3.ZAxis, 5, -45));
            Vertex low = new Vertex(new Vector3(5, 0, 0)), high = new Vertex(new Vector3(3, 0, 2));
            face.AddLoop().AddCoedge(new Edge(low, low, new Arc(Vector3.Zero, Vector3.ZAxis, 5)), Coedge.Direction.Forward);
            face.AddLoop().AddCoedge(new Edge(high, high, new Arc(new Vector3(0, 0, 2), Vector3.ZAxis, 3)), Coedge.Direction.Forward);
            var solid = new BrepSolid();
            solid.AddFace(face);
            Assert.True(Offset.Expand(solid, 1));
            Cone cone = (Cone)face.Surface;
            foreach (Edge edge in solid.EdgeList)
            {
                Assert.Equal(0.0, Distance.PointToSurface(edge.Curve.EvaluatePosition(1.0), cone), 9);
                Assert.Equal(0.0, Distance.PointToSurface(edge.StartVertex.Position, cone), 9);
            }
        }

        /// <summary>
        /// A slot along Y has flat sides whose normal lies across the cylinder's reference
        /// direction: their tangent lines must still be found, so the offset succeeds.
        /// </summary>
        [Fact]
        public void OffsetSlotAlongY()
        {
            BrepSolid box = JobTests.Box(10);
            var slot = new Drill.Hole('O', new Vector3(0, 0, 10), Vector3.ZAxis, 1) { SlotVector = new Vector3(0, 4, 0) };
            Assert.True(Drill.DrillHole(box, slot, new Drill.Hole('O', Vector3.Zero, Vector3.ZAxis, 1)));
            Assert.True(Offset.Expand(box, 0.5));
            Assert.Contains(box.VertexList, v => (v.Position - new Vector3(0.5, 2, 10.5)).Length() < 1e-9);
        }

        /// <summary>
        /// The apex of a pyramid on a rectangle has four faces whose offset planes do not meet in
        /// one point: it is split in two, each part on the planes of its faces, with the loops closed.
        /// </summary>
        [Fact]
        public void OffsetSplitsFourFaceApex()
        {
            var vertices = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 20, 0), new Vector3(0, 20, 0), new Vector3(5, 10, 5) };
            var faces = new List<List<int>> { new List<int> { 0, 3, 2, 1 }, new List<int> { 0, 1, 4 }, new List<int> { 1, 2, 4 }, new List<int> { 2, 3, 4 }, new List<int> { 3, 0, 4 } };
            BrepSolid pyramid = new FacetedSolid(vertices, faces).ConvertToBrepSolid(FacetedSolid.StitchAction.PerformStitching);
            Assert.True(Offset.Expand(pyramid, 1));
            Assert.Equal(6, pyramid.VertexList.Count());
            foreach (Face face in pyramid.FaceList)
                foreach (Coedge coedge in face.LoopList[0].CoedgeList)
                {
                    Assert.Same(coedge.EndVertex, coedge.NextCoedge.StartVertex);
                    Assert.Equal(0.0, Distance.PointToSurface(coedge.StartVertex.Position, face.Surface), 9);
                }
        }

        /// <summary>
        /// Two pyramids, of four and three sides, touching at their apexes: the coedges around the
        /// apex form no single ring, so the corner cannot be patched and the offset fails.
        /// </summary>
        [Fact]
        public void OffsetFailsOnApexItCannotPatch()
        {
            var vertices = new List<Vector3> { Vector3.Zero, new Vector3(-5, -5, -5), new Vector3(5, -5, -5), new Vector3(5, 5, -5), new Vector3(-5, 5, -5),
                new Vector3(5, 0, 5), new Vector3(-5, 5, 5), new Vector3(-5, -5, 5) };
            var faces = new List<List<int>> { new List<int> { 4, 3, 2, 1 }, new List<int> { 1, 2, 0 }, new List<int> { 2, 3, 0 }, new List<int> { 3, 4, 0 },
                new List<int> { 4, 1, 0 }, new List<int> { 5, 6, 7 }, new List<int> { 6, 5, 0 }, new List<int> { 7, 6, 0 }, new List<int> { 5, 7, 0 } };
            BrepSolid solid = new FacetedSolid(vertices, faces).ConvertToBrepSolid(FacetedSolid.StitchAction.PerformStitching);
            Assert.Equal(7, solid.VertexList.First(v => v.Position == Vector3.Zero).EdgeList.Count);
            Assert.False(Offset.Expand(solid, 1));
        }

        /// <summary>An arc in a plane through a cylinder's axis, wider than the cylinder, crosses it.</summary>
        [Fact]
        public void ArcThroughCylinderAxisCrossesIt()
        {
            Vector3[] points = Intersect.ArcCone(new Arc(Vector3.Zero, Vector3.XAxis, 12), new Cone(Vector3.Zero, Vector3.ZAxis, 10, -90));
            Assert.NotNull(points);
            Assert.Equal(4, points.Length);
            Assert.All(points, p => Assert.Equal(10, Math.Sqrt(p.X * p.X + p.Y * p.Y), 2));
        }

        [Fact]
        public void SatNumbersIgnoreTheCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string file = Path.GetTempFileName();
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                new AcisExport().Export(JobTests.Box(10.5), file);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Contains("point $-1 -5.25 -5.25 0 #", File.ReadAllLines(file));
            File.Delete(file);
        }

        /// <summary>
        /// A Moebius band cannot be oriented, also when its faces are listed so that the clash in
        /// winding is only met in a later pass: its faces then keep their own edges.
        /// </summary>
        [Fact]
        public void MoebiusBandIsNotOriented()
        {
            var vertices = new List<Vector3>();
            for (int i = 0; i < 6; i++)
            {
                double a = Math.PI * i / 3;
                Vector3 radial = new Vector3(Math.Cos(a), Math.Sin(a), 0);
                Vector3 across = Math.Cos(a / 2) * radial + Math.Sin(a / 2) * Vector3.ZAxis;
                vertices.Add(10 * radial - 2 * across);
                vertices.Add(10 * radial + 2 * across);
            }
            var faces = new List<List<int>> { new List<int> { 0, 2, 3, 1 }, new List<int> { 4, 6, 7, 5 }, new List<int> { 2, 4, 5, 3 },
                new List<int> { 6, 8, 9, 7 }, new List<int> { 8, 10, 11, 9 }, new List<int> { 10, 1, 0, 11 } };
            BrepSolid band = new FacetedSolid(vertices, faces).ConvertToBrepSolid(FacetedSolid.StitchAction.NoStitch);
            Assert.Equal(24, band.EdgeList.Count());
        }
    }
}
