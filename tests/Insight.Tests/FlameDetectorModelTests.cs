using System;
using Detect3D.FireMapping;
using Insight.Common.Units;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The field-of-view model of a flame detector (Detect3D): the range in a direction, full
    /// inside the full-range cone, the edge efficiency outside the outer cone, blended between.
    /// </summary>
    public class FlameDetectorModelTests
    {
        static double Deg(double d) => d * Math.PI / 180;

        [Theory]
        [InlineData(EdgeBlendingType.Bezier, 17.5)]
        [InlineData(EdgeBlendingType.Blend, 12.5)]
        public void FovRadius_IsFullInsideTheFullConeAndBlendsToTheEdgeEfficiency(EdgeBlendingType blending, double halfWayRange)
        {
            // 20 m range, half at the edge; a swept field: full up to 20° up or down, nothing past 40°.
            var model = new FlameDetectorModel("M", "Swept", "", 20, 0.5, Deg(40), Deg(40), Deg(180), Deg(20), Deg(20), Deg(180),
                1, LengthUnit.meters, blending, false, 0, 0);
            Assert.Equal(FOVType.Swept, model.FOVType);

            Assert.Equal(20, model.CalcFOVRadius(0, Deg(10)), 9);
            Assert.Equal(10, model.CalcFOVRadius(0, Deg(-45)), 9);
            // A quarter of the way into the blend from the outer edge (35°): the curved blend keeps
            // more range than the straight one.
            Assert.Equal(halfWayRange, model.CalcFOVRadius(0, Deg(35)), 6);
        }

        [Fact]
        public void FovRadius_OfARotatedFieldWithNoRangeAtTheEdge_BlendsDownToZero()
        {
            // 20 m range, nothing left at the edge; a rotated field, seen sideways (azimuth 0):
            // full up to 20°, nothing past 40°.
            var model = new FlameDetectorModel("M", "Rotated", "", 20, 0, Deg(30), Deg(30), Deg(40), Deg(15), Deg(15), Deg(20),
                1, LengthUnit.meters, EdgeBlendingType.Blend, false, 0, 0);
            Assert.Equal(FOVType.Rotated, model.FOVType);

            // Half way through the blend, half the range.
            Assert.Equal(10, model.CalcFOVRadius(0, Deg(30)), 9);
        }
    }
}
