/*
 * Internal test-case dimensionality: two 2D planes, half 3D, tight 3D, or full 3D.
 */
namespace Insight.CFD.TestCases
{
    enum DimensionType
    {
        TwoDimensionalXY,
        TwoDimensionalXZ,
        HalfThreeDimensional,
        ThreeDimensionalTight,
        ThreeDimensional
    }
}
