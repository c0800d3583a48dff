using System;
using devDept.Geometry;
using Insight.CFD;
using Insight.Maths;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// Inflow and leak surfaces are meshes made from Eyeshot entities (InsightMesh copies the
    /// entity's mesh properties).
    /// </summary>
    public class InflowSurfaceTests
    {
        [Fact]
        public void CircularInflow_SurfaceHasTheDiskTriangles()
        {
            using (new CurrentCFDProject())
            {
                var hole = new CircularInflow(new LengthPoint3D(1, 2, 3), new Vector3D(1, 0, 0), new LengthPoint(0.1));

                InsightMesh surface = hole.CreateSurface();

                Assert.NotEmpty(surface.Triangles);
                // The chordal polygon of a 0.1 m disk, a little under pi / 4 * 0.01.
                Assert.InRange(surface.Area(), 0.99 * Math.PI / 4 * 0.01, Math.PI / 4 * 0.01);
                Assert.All(surface.Vertices, v => Assert.Equal(1, v.X, 9));
            }
        }

        [Fact]
        public void ReversedInflow_KeepsItsNewDirection_WhenAnAngleIsSet()
        {
            using (new CurrentCFDProject())
            {
                var hole = new CircularInflow(new LengthPoint3D(0, 0, 0), new Vector3D(1, 0, 0), new LengthPoint(0.1));

                hole.Reverse();
                hole.Elevation = 0;

                Assert.Equal(-1, hole.Normal.X, 9);
            }
        }
    }
}
