/*
 * Exercises the solid-model library one job per test: building profile faces and loops, sweeping
 * and revolving them into solids, turning triangle meshes into B-rep solids, serialising both
 * forms, writing SAT text, drilling holes, and offsetting and merging faces. Most tests start from
 * Box, a cube swept from a centred square, and check face, edge and vertex counts and bounding
 * boxes rather than exact topology. CubeVertices and CubeTriangles supply the unit-cube mesh used
 * by the mesh tests, and RuleTests also calls Box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.SolidModel;
using Xunit;

namespace TALLENEX.Shared.SolidModel.Tests
{
    /// <summary>One test a job, through the library's public calls.</summary>
    public class JobTests
    {
        /// <summary>
        /// Sweeps a size-by-size rectangle by size along +Z. The bounding box checked later shows
        /// the rectangle is centred on the origin, so Box(10) spans -5..5 in X and Y and 0..10 in
        /// Z. Each Assert.True fails the calling test at once if a construction step reports false.
        /// </summary>
        internal static BrepSolid Box(double size)
        {
            Face face;
            Assert.True(Construct.MakeRectangleFace(size, size, out face));
            BrepSolid solid;
            Assert.True(Sweep.SweepFace(face, new Vector3(0, 0, size), out solid));
            return solid;
        }

        [Fact]
        public void Profiles()
        {
            Face rect, hollow, circle, ishape;
            Assert.True(Construct.MakeRectangleFace(4, 2, out rect));
            Assert.Equal(4, rect.LoopList[0].CoedgeList.Count);
            Assert.Equal(8.0, rect.LoopList[0].GetArea(), 6);
            Assert.True(Construct.MakeRectangleHollowFace(10, 6, 1, out hollow));
            Assert.Equal(2, hollow.LoopList.Count);
            // The outer loop of the 10x6 section with wall 1 gives 60, and the inner 8x4 loop
            // winds the other way and gives -32. Summing both leaves the 28 of material, whichever
            // loop comes first.
            Assert.Equal(60.0 + (-32.0), hollow.LoopList[0].GetArea() + hollow.LoopList[1].GetArea(), 6);
            Assert.True(Construct.MakeCircleFace(2, out circle));
            Assert.Equal(Math.PI * 4, circle.LoopList[0].GetArea(), 6);
            // Every facet point of the raised circle and ring must map back onto the face's own
            // surface: projecting it to the nearest parameters and evaluating those must return
            // the point within 1e-9.
            Assert.True(Construct.MakeCircleFace(2, new Vector3(0, 0, 5), Vector3.XAxis, Vector3.YAxis, out circle));
            Assert.True(Construct.MakeCircleHollowFace(3, 2, new Vector3(0, 0, 5), Vector3.XAxis, Vector3.YAxis, out hollow));
            foreach (Face f in new[] { circle, hollow })
                foreach (Vector3 p in f.LoopList.SelectMany(l => l.GetLoopFacets()))
                    Assert.True((f.Surface.EvaluatePosition(f.Surface.NearParameters(p)) - p).Length() < 1e-9);
            Assert.True(Construct.MakeIShapeFace(100, 50, 10, 6, 0, out ishape));
            Assert.Equal(12, ishape.LoopList[0].CoedgeList.Count);
            Loop loop;
            // The last point repeats the first, and the loop still gets three coedges, so the
            // closing duplicate adds no edge.
            Assert.True(Construct.MakePolygonLoop(new[] { new Vector2(0, 0), new Vector2(3, 0), new Vector2(0, 4), new Vector2(0, 0) }, out loop));
            Assert.Equal(3, loop.CoedgeList.Count);
            // A band of width 2 along X lies 1 to either side of the line, so its first coedge
            // starts at (0,-1,0).
            Assert.True(Construct.MakeThickPolylineLoop(new[] { new Vector2(0, 0), new Vector2(10, 0) }, 2, out loop));
            Assert.Equal(new Vector3(0, -1, 0), loop.CoedgeList[0].StartVertex.Position);
            Assert.Equal(4, loop.CoedgeList.Count);
        }

        [Fact]
        public void SweepRevolveAndPath()
        {
            BrepSolid box = Box(10);
            Assert.Equal(6, box.FaceList.Count());
            Assert.Equal(12, box.EdgeList.Count());
            Assert.Equal(8, box.VertexList.Count());
            Box bb = box.GetBoundingBox();
            Assert.Equal(new Vector3(-5, -5, 0), bb.MinPoint);
            Assert.Equal(new Vector3(5, 5, 10), bb.MaxPoint);

            Face face;
            Construct.MakeRectangleFace(2, 2, out face);
            BrepSolid ring;
            // The caller turns the face's normal against the turn (as SweepAlongPaths does): +Z against a turn about -Y.
            Assert.True(Sweep.RevolveFace(face, new Vector3(10, 0, 0), -Vector3.YAxis, 90, out ring));
            // Six 15-degree segments with four side faces each, plus the two end caps, give 26.
            Assert.Equal(26, ring.FaceList.Count());
            // Outward faces give a positive volume: six planar wedges of the 2x2 square at radius 10, 15 degrees each.
            double volume = ring.FaceList.SelectMany(f => f.LoopList).Select(l => l.GetLoopFacets())
                .Sum(p => Enumerable.Range(1, p.Count - 2).Sum(i => p[0] % (p[i] * p[i + 1]) / 6));
            // Each segment is the 2-thick square cut between radii 9 and 11 from the axis, i.e. 2
            // · ½(11² − 9²)·sin 15° = 40·sin 15°; six segments give 240·sin(π/12).
            Assert.Equal(240 * Math.Sin(Math.PI / 12), volume, 6);

            Loop path;
            // The path is an L: 20 up Z, then 20 along X. Take(2) keeps the two legs, and the
            // sweep yields one lump per leg.
            Construct.MakePolygonLoop(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 20), new Vector3(20, 0, 20) }, out path);
            Construct.MakeCircleFace(1, out face);
            BrepSolid pipe;
            Assert.True(Sweep.SweepAlongPaths(face, path.CoedgeList.Take(2).ToList(), out pipe));
            Assert.Equal(2, pipe.LumpList.Count);
            Assert.Equal(6, pipe.FaceList.Count());
        }

        [Fact]
        public void MeshToBrep()
        {
            // Conversion yields six faces with or without stitching (see also the no-stitch call
            // below), so each coplanar triangle pair ends as one face.
            var solid = new FacetedSolid(CubeVertices(), CubeTriangles());
            BrepSolid brep = solid.ConvertToBrepSolid(FacetedSolid.StitchAction.PerformStitching);
            Assert.Equal(6, brep.FaceList.Count());
            Assert.Equal(12, brep.EdgeList.Count());
            Assert.Equal(BrepSolid.ConditioningState.Stitched, brep.Conditioning);

            // Builds the keyed form of the same triangles, indexed by face number, with an empty
            // void dictionary.
            var outer = new Dictionary<int, List<int>>();
            int n = 0;
            foreach (List<int> t in CubeTriangles())
                outer.Add(n++, t);
            var withVoids = new FacetedSolid(CubeVertices(), outer, new Dictionary<int, Dictionary<int, List<int>>>());
            Assert.Equal(6, withVoids.ConvertToBrepSolidWithVoids(FacetedSolid.StitchAction.NoStitch).FaceList.Count());
        }

        [Fact]
        public void SerialiseRoundTrip()
        {
            BrepSolid box = Box(10);
            var serializer = new SolidModelSerializer();
            // The same 3 is passed to both calls. Deserialisation fills the empty solid it is
            // handed.
            byte[] data = serializer.SerializeBrepSolid(box, 3).ToArray();
            var copy = new BrepSolid();
            serializer.DeserializeBrepSolid(new MemoryStream(data), copy, 3);
            Assert.Equal(6, copy.FaceList.Count());
            Assert.Equal(12, copy.EdgeList.Count());
            Assert.Equal(box.GetBoundingBox().MaxPoint, copy.GetBoundingBox().MaxPoint);

            var mesh = new FacetedSolid(CubeVertices(), CubeTriangles());
            var stream = new MemoryStream();
            mesh.Serialize(new BinaryWriter(stream));
            var mesh2 = new FacetedSolid();
            // Reading goes through a fresh stream over the written bytes, because the writer's
            // stream sits at its end after writing.
            mesh2.Deserialize(new BinaryReader(new MemoryStream(stream.ToArray())));
            Assert.Equal(8, mesh2.Vertices.Count);
            Assert.Equal(12, mesh2.Faces.Count);
            Assert.Equal(mesh.Faces[5].Normal, mesh2.Faces[5].Normal);
        }

        [Fact]
        public void ExportSat()
        {
            BrepSolid box = Box(10);
            string file = Path.GetTempFileName();
            new AcisExport().Export(box, file);
            string[] lines = File.ReadAllLines(file);
            // Checks the header line, one "face " record per cube face, one "point " record per
            // corner, and the closing marker.
            Assert.Equal("300 0 1 0", lines[0]);
            Assert.Equal(6, lines.Count(l => l.StartsWith("face ")));
            Assert.Equal(8, lines.Count(l => l.StartsWith("point ")));
            Assert.Equal("End-of-ACIS-data", lines.Last());
            // Dump overwrites the same file with a listing whose "Vertex = " lines are checked
            // separately: the text after the last '=' must split into three different non-empty
            // tokens.
            new AcisExport().Dump(box, file);
            string[] vertexLines = File.ReadAllLines(file).Where(l => l.StartsWith("Vertex = ")).ToArray();
            Assert.Equal(8, vertexLines.Length);
            Assert.All(vertexLines, l => Assert.Equal(3, l.Split('=').Last().Split(' ').Where(e => e != "").Distinct().Count()));
            File.Delete(file);
        }

        [Fact]
        public void DrillHoles()
        {
            BrepSolid box = Box(10);
            // A round ('O') hole of radius 1 right through the box adds one face, its side, which
            // is carried by a Cone surface.
            var top = new Drill.Hole('O', new Vector3(0, 0, 10), Vector3.ZAxis, 1);
            var bottom = new Drill.Hole('O', new Vector3(0, 0, 0), Vector3.ZAxis, 1);
            Assert.True(Drill.DrillHole(box, top, bottom));
            Assert.Equal(7, box.FaceList.Count());
            Assert.IsType<Cone>(box.FaceList.Last().Surface);

            box = Box(10);
            // Radius 2 at the top and 1 at the bottom gives eight faces, one more than the
            // straight hole.
            Assert.True(Drill.DrillHole(box, new Drill.Hole('O', new Vector3(2, 2, 10), Vector3.ZAxis, 2), new Drill.Hole('O', new Vector3(2, 2, 0), Vector3.ZAxis, 1)));
            Assert.Equal(8, box.FaceList.Count());

            box = Box(10);
            // A slot vector stretches the round hole 4 along X, giving four more faces than the
            // plain box. The square kind ('S') below also needs its vector: RuleTests shows it is
            // rejected without one.
            var slotStart = new Drill.Hole('O', new Vector3(0, 0, 10), Vector3.ZAxis, 1) { SlotVector = new Vector3(4, 0, 0) };
            Assert.True(Drill.DrillHole(box, slotStart, bottom));
            Assert.Equal(10, box.FaceList.Count());

            box = Box(10);
            var square = new Drill.Hole('S', new Vector3(0, 0, 10), Vector3.ZAxis, 1) { SlotVector = new Vector3(0, 2, 0) };
            Assert.True(Drill.DrillHole(box, square, bottom));
            Assert.Equal(10, box.FaceList.Count());
        }

        [Fact]
        public void OffsetAndMerge()
        {
            BrepSolid box = Box(10);
            Assert.True(Offset.Expand(box, 1));
            // Expanding by 1 moves every face out by 1: -5 becomes -6 and 10 becomes 11.
            Assert.Equal(new Vector3(-6, -6, -1), box.GetBoundingBox().MinPoint);
            Assert.Equal(new Vector3(6, 6, 11), box.GetBoundingBox().MaxPoint);

            var mesh = new FacetedSolid(CubeVertices(), CubeTriangles());
            BrepSolid brep = mesh.ConvertToBrepSolid(FacetedSolid.StitchAction.NoStitch);
            // Merging with tolerances 0.001 and 1e-6 reports success and leaves the six cube
            // faces.
            Assert.True(Clean.MergeCoplanarFaces(brep, 0.001, 1e-6));
            Assert.Equal(6, brep.FaceList.Count());
        }

        /// <summary>
        /// Bit 0 of i gives x, bit 1 gives y and bit 2 gives z, so i = 6 is (0,1,1). The eight
        /// values of i cover every corner of the unit cube once.
        /// </summary>
        internal static List<Vector3> CubeVertices()
        {
            var v = new List<Vector3>();
            for (int i = 0; i < 8; i++)
                v.Add(new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1));
            return v;
        }

        /// <summary>
        /// Each quad winds so its normal points outward (0,2,3,1 is the z = 0 face, with normal
        /// -Z). It is split along its q0-q2 diagonal into two triangles with the same winding,
        /// giving 12 triangles.
        /// </summary>
        internal static List<List<int>> CubeTriangles()
        {
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            var t = new List<List<int>>();
            foreach (int[] q in quads)
            {
                t.Add(new List<int> { q[0], q[1], q[2] });
                t.Add(new List<int> { q[0], q[2], q[3] });
            }
            return t;
        }
    }
}
