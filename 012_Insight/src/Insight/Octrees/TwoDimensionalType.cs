/*
 * Two plane choices, XY or XZ; XY, at value 0, is the default.
 */
namespace Insight.Octrees
{
    enum TwoDimensionalType
    {
        XY,
        XZ
    }
}
