using Insight.UserInterface;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The colour maps of the result legends: the colour of a value, the ends, the reversed
    /// palette, and a copy of a map whose range is empty.
    /// </summary>
    public class ColorMapTests
    {
        [Fact]
        public void ColourOfAValue_IsItsBand_AndTheEndsClamp()
        {
            var map = new ColorMap(Colormap.Jet, 8) { MaxValue = 10 };

            Assert.NotEqual(map.Colors[0], map.Colors[7]);
            // floor(8 * 2.5 / 10) = 2, floor(8 * 9.9 / 10) = 7.
            Assert.Equal(map.Colors[2], map.GetColorForValue(2.5));
            Assert.Equal(map.Colors[7], map.GetColorForValue(9.9));
            Assert.Equal(map.Colors[0], map.GetColorForValue(-3));
            Assert.Equal(map.Colors[7], map.GetColorForValue(25));
        }

        [Fact]
        public void ReversedPalette_GivesTheLowestValueTheTopColour()
        {
            var map = new ColorMap(Colormap.Jet, 8) { MaxValue = 10 };
            var top = map.Colors[7];

            map.Reversed = true;

            Assert.Equal(top, map.GetColorForValue(0));
        }

        [Fact]
        public void CopyOfAnEmptyRange_IsWidenedSoValuesStillMap()
        {
            var source = new ColorMap(Colormap.Jet, 8) { MinValue = 3 };
            source.MaxValue = 3;

            var copy = new ColorMap(source);

            Assert.Equal(3, copy.MinValue);
            Assert.Equal(4, copy.MaxValue);
            Assert.Equal(copy.Colors[4], copy.GetColorForValue(3.5));
        }
    }
}
