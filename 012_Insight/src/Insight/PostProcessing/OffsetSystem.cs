/*
 * Choice of offset system, Domain or Global; Domain, at value 0, is the default.
 */
namespace Insight.PostProcessing
{
    public enum OffsetSystem
    {
        Domain,
        Global
    }
}
