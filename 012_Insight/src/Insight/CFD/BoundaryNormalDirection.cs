/*
 * Signed axis direction of a boundary normal; Unset is 0, the default.
 */
namespace Insight.CFD
{
    public enum BoundaryNormalDirection
    {
        Unset,
        PlusI,
        PlusJ,
        PlusK,
        MinusI,
        MinusJ,
        MinusK
    }
}
