/*
 * Builds by hand the serialization entries a saved canvas carries and passes them to the canvas's
 * deserialization constructor. The check is on the limits, since only the maxima and extents are
 * stored. The test runs inside a temporary current project that is put back when it ends.
 */
using System.Drawing;
using System.Runtime.Serialization;
using devDept.Geometry;
using Insight.Common.Units;
using Insight.CreateGeometry;
using Insight.Maths;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// A drawing canvas of the geometry creator, as a saved project stores it and loads it back.
    /// </summary>
    public class CanvasTests
    {
        [Fact]
        public void SavedCanvas_LoadsBackWithItsLimits()
        {
            // The using block puts back the previous project and app setup even when an assertion
            // throws.
            using (new CurrentCFDProject())
            {
                // What GetObjectData writes for a canvas spanning X -20..40 and Y -5..15.
                var info = new SerializationInfo(typeof(Canvas), new FormatterConverter());
                info.AddValue("Name", "Deck");
                info.AddValue("Plane", Plane.XY);
                info.AddValue("Origin", new LengthPoint3D(0, 0, 0, LengthUnit.meters));
                info.AddValue("Offset", new LengthPoint(0, LengthUnit.meters));
                info.AddValue("PointX", new LengthPoint3D(1, 0, 0, LengthUnit.meters));
                info.AddValue("PointY", new LengthPoint3D(0, 1, 0, LengthUnit.meters));
                // Minima are derived as maximum minus extent: 40 − 60 = −20 for X and 15 − 20 = −5
                // for Y.
                info.AddValue("XExtent", 60.0);
                info.AddValue("YExtent", 20.0);
                info.AddValue("XMax", 40.0);
                info.AddValue("YMax", 15.0);
                info.AddValue("CanDelete", true);
                info.AddValue("EntityColor", Color.White);
                info.AddValue("Visible", false);

                // Only what the info above holds is available to this constructor.
                var loaded = new Canvas(info, new StreamingContext());

                // The last argument compares to 9 decimal places, which absorbs floating-point
                // error in the subtraction.
                Assert.Equal(-20, loaded.XMin, 9);
                Assert.Equal(-5, loaded.YMin, 9);
                Assert.Equal(40, loaded.XMax, 9);
            }
        }
    }
}
