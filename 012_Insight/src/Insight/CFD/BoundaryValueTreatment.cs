/*
 * Internal boundary value treatment choice; ZeroGradient is 0, the default value.
 */
namespace Insight.CFD
{
    enum BoundaryValueTreatment
    {
        ZeroGradient,
        LinearGradient,
        LinearGradientRelaxed
    }
}
