using System;
using System.Linq;
using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.Rays;
using Sutherland;
using Xunit;
using WinPoint = System.Windows.Point;

namespace Insight.Tests
{
    /// <summary>
    /// The ray fan, the ray-box test of octree voxels, the clipped overlap of a triangle with a
    /// voxel face, the marching-cubes tables of the isosurfaces, and the point, triangle and mesh
    /// maths beneath them.
    /// </summary>
    public class RayAndOctreeMathsTests
    {
        [Fact]
        public void RayQuadTree_SpansTheHalfSphereWithSharedPoleRays()
        {
            var tree = new RayQuadTree(4);

            // 5 azimuths × 5 polar angles, the two poles held once: 5 + 4 × 3 rays.
            Assert.Equal(17, tree.Rays.Count);
            Assert.Equal(16, tree.BaseQuads.Length);
            // Every quad at the top row shares the one pole ray.
            Assert.All(Enumerable.Range(0, 4), i => Assert.Same(tree.Rays[0], tree.BaseQuads[i * 4].Rays[0]));

            var ray = tree.Rays.Single(r => Math.Abs(r.Az - Math.PI / 2) < 1e-12 && Math.Abs(r.El - Math.PI / 2) < 1e-12);
            ray.R = 2;
            ray.CalcCartesianCoordinates();
            Assert.Equal(0, ray.X, 12);
            Assert.Equal(2, ray.Y, 12);
            Assert.Equal(0, ray.Z, 12);
        }

        [Fact]
        public void RayBoxIntersection_GivesEntryAndExitOrAMiss()
        {
            var min = new Point3F(0, 0, 0);
            var max = new Point3F(2, 2, 2);

            Assert.True(Utilities.RayBoxIntersection(min, max, -1, 1, 1, 1, 0, 0, out double tmin, out double tmax));
            Assert.Equal(1, tmin, 12);
            Assert.Equal(3, tmax, 12);

            // Parallel to a face outside the box, and a box wholly behind the ray.
            Assert.False(Utilities.RayBoxIntersection(min, max, -1, 3, 1, 1, 0, 0, out _, out _));
            Assert.False(Utilities.RayBoxIntersection(min, max, 5, 1, 1, 1, 0, 0, out _, out _));
        }

        [Fact]
        public void FaceSimplify_AfterItsChildrenWentToASibling_KeepsItChildless()
        {
            var face = new CFDFace();
            face.AddChild(new CFDFace());
            face.CreateSibling();

            face.SimplifyChildren();

            Assert.Null(face.Children);
            Assert.Single(face.Sibling.Children);
        }

        [Fact]
        public void TriangleDistance_BeyondTheLongEdgeAndBelowTheFirst_IsToTheNearestCorner()
        {
            using (new CurrentCFDProject())
            {
                var mesh = new InsightMesh(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) }, new[] { new IndexTriangle(0, 1, 2) });

                // (3, -1, 0) is nearest to the corner (1, 0, 0).
                Assert.Equal(Math.Sqrt(5), ((InsightTriangle)mesh.Triangles[0]).DistanceToPoint(3, -1, 0), 12);
            }
        }

        [Fact]
        public void Point3DLite_IsMovedByATranslation()
        {
            var move = new Transformation();
            move.Translation(1, 2, 3);
            var p = new Point3DLite(1, 1, 1);

            p.TransformBy(move);

            Assert.Equal(new[] { 2.0, 3.0, 4.0 }, new[] { p.X, p.Y, p.Z });
        }

        [Fact]
        public void CotangentSmoothing_LeavesALoneTriangleInPlace()
        {
            using (new CurrentCFDProject())
            {
                // Every edge is unpaired, so no vertex gets any weight.
                var mesh = new InsightMesh(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) }, new[] { new IndexTriangle(0, 1, 2) });
                var data = new HalfEdgeData(mesh);

                data.Smooth(SmoothingMethod.CotangentLaplacian, 1);

                Assert.Equal(mesh.Vertices.Select(p => new[] { p.X, p.Y, p.Z }), data.Vertices.Select(v => new[] { v.X, v.Y, v.Z }));
            }
        }

        [Fact]
        public void RandomPoints_SkipAZeroAreaTriangle()
        {
            using (new CurrentCFDProject())
            {
                var points = new[] { new Point3D(5, 5, 5), new Point3D(5, 5, 5), new Point3D(5, 5, 5), new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) };
                var mesh = new InsightMesh(points, new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(3, 4, 5) });

                Assert.All(mesh.GetRandomPoints(20), p => Assert.Equal(0, p.Z));
            }
        }

        [Fact]
        public void SutherlandHodgman_ClipsATriangleToAFaceOfEitherOrientation()
        {
            var triangle = new[] { new WinPoint(0, 0), new WinPoint(2, 0), new WinPoint(0, 2) };
            var face = new[] { new WinPoint(0, 0), new WinPoint(1, 0), new WinPoint(1, 1), new WinPoint(0, 1) };

            Assert.Equal(2, SutherlandHodgman.GetPolygonArea(triangle), 12);
            Assert.Equal(1, SutherlandHodgman.GetPolygonArea(SutherlandHodgman.GetIntersectedPolygon(triangle, face)), 12);
            Assert.Equal(1, SutherlandHodgman.GetPolygonArea(SutherlandHodgman.GetIntersectedPolygon(triangle, face.Reverse().ToArray())), 12);

            var apart = face.Select(p => new WinPoint(p.X + 5, p.Y)).ToArray();
            Assert.Empty(SutherlandHodgman.GetIntersectedPolygon(triangle, apart));
        }

        [Fact]
        public void MarchingCubes_TablesCutEachCrossedEdgeAndFaceTheCornersBelow()
        {
            // Corner 0 alone below the level: edges 0, 3 and 8 are cut by one triangle.
            Assert.Equal((1 << 0) | (1 << 3) | (1 << 8), Utilities.MarchingCubesEdgeTable[1]);
            Assert.Equal(new[] { 0, 8, 3, -1 }, Enumerable.Range(0, 4).Select(i => Utilities.MarchingCubesTriangleTable[1, i]));
            Assert.Equal(0, Utilities.MarchingCubesEdgeTable[0]);
            Assert.Equal(-1, Utilities.MarchingCubesTriangleTable[255, 0]);

            // In every case the triangles use exactly the edges the edge table marks.
            for (int c = 0; c < 256; c++)
            {
                int used = 0;
                for (int i = 0; Utilities.MarchingCubesTriangleTable[c, i] != -1; i++)
                    used |= 1 << Utilities.MarchingCubesTriangleTable[c, i];
                Assert.Equal(Utilities.MarchingCubesEdgeTable[c], used);
            }
        }
    }
}
