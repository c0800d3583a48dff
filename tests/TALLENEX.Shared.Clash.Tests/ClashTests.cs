/*
 * Tests the clash engine on swept boxes and a drilled plate. Quick and full checks agree on
 * overlapping and distant boxes, and the full check reports a point in the overlap. A pin clashes
 * with a hole only when wider than it, quick checks honour transforms and tolerances, and empty
 * solids never clash.
 */
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.SolidModel;
using Xunit;

namespace TALLENEX.Shared.Clash.Tests
{
    public class ClashTests
    {
        static BrepSolid Box(double size, Vector3 corner)
        {
            Face face;
            Construct.MakeRectangleFace(size, size, out face);
            // The face's centre is moved half a size from the corner in x and y, and the sweep
            // adds size along z. The tests treat the box as spanning corner to corner + size on
            // each axis.
            Transform.LocalToGlobal(face, new CoordinateSystem(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, corner + new Vector3(size / 2, size / 2, 0)));
            BrepSolid solid;
            Sweep.SweepFace(face, new Vector3(0, 0, size), out solid);
            return solid;
        }

        [Fact]
        public void OverlappingBoxesClashDistantOnesDoNot()
        {
            BrepSolid a = Box(10, Vector3.Zero);
            BrepSolid b = Box(10, new Vector3(5, 5, 5));
            BrepSolid far = Box(10, new Vector3(50, 0, 0));
            Assert.True(ClashEngine.CheckQuickClash(a, b, null, null, 0, 0));
            Assert.False(ClashEngine.CheckQuickClash(a, far, null, null, 0, 0));
            Vector3 point;
            Assert.True(ClashEngine.CheckClash(a, b, false, out point));
            for (int i = 0; i < 3; i++)
                Assert.InRange(point[i], 5, 10);
            Assert.False(ClashEngine.CheckClash(a, far, false, out point));
        }
    
        /// <summary>A pin through a drilled hole clashes only when it is wider than the hole.</summary>
        [Theory]
        [InlineData(8, false)]
        [InlineData(12, true)]
        public void PinThroughHole(double radius, bool clash)
        {
            BrepSolid plate = Box(100, new Vector3(-50, -50, 0));
            Assert.True(Drill.DrillHole(plate, new Drill.Hole('O', new Vector3(0, 0, 100), Vector3.ZAxis, 10), new Drill.Hole('O', Vector3.Zero, Vector3.ZAxis, 10)));
            Face face;
            Construct.MakeCircleFace(radius, out face);
            Transform.LocalToGlobal(face, new CoordinateSystem(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, new Vector3(0, 0, -5)));
            BrepSolid pin;
            // The pin runs from z -5 to 105, through the plate's full height of 0 to 100. Radii 8
            // and 12 lie on either side of the hole size of 10.
            Sweep.SweepFace(face, new Vector3(0, 0, 110), out pin);
            Vector3 point;
            Assert.Equal(clash, ClashEngine.CheckClash(plate, pin, false, out point));
            // The result must not depend on the order of the solids.
            Assert.Equal(clash, ClashEngine.CheckClash(pin, plate, false, out point));
        }
    
        [Fact]
        public void QuickClashUsesTransformsAndTolerances()
        {
            BrepSolid a = Box(10, Vector3.Zero);
            BrepSolid b = Box(10, new Vector3(5, 5, 5));
            // Identity rotation, unit scale and a shift of 100 in x, applied to b.
            Matrix4 away = Matrix4.ComposeMatrix(Matrix3.Identity, Vector3.One, new Vector3(100, 0, 0));
            Assert.False(ClashEngine.CheckQuickClash(a, b, null, away, 0, 0));
            BrepSolid near = Box(10, new Vector3(12, 0, 0));
            Assert.False(ClashEngine.CheckQuickClash(a, near, null, null, 0, 0));
            // near spans 12 to 22 in x, leaving a gap of 2 to a. Zero tolerances miss it, while
            // 1.5 each bridge it.
            Assert.True(ClashEngine.CheckQuickClash(a, near, null, null, 1.5, 1.5));
        }
    
        [Fact]
        public void EmptySolidsDoNotClash()
        {
            Vector3 point;
            Assert.False(ClashEngine.CheckClash(new BrepSolid(), new BrepSolid(), false, out point));
        }
    }
}
