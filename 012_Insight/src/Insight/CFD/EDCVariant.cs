/*
 * Internal enum with two variants, KFX2005 (value 0, the default) and FLACS.
 */
namespace Insight.CFD
{
    internal enum EDCVariant { KFX2005, FLACS}
}
