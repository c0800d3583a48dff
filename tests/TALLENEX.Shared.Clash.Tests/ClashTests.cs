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
    }
}
