/*
 * Internal far-field pressure choice: static or total, for openings or entrainment.
 */
namespace Insight.CFD
{
    enum FarFieldPressureType
    {
        OpeningStatic,
        OpeningTotal,
        EntrainmentStatic,
        EntrainmentTotal
    }
}
