/*
 * Internal selector among three SST variants; Standard is 0, the default.
 */
namespace Insight.CFD
{
    internal enum SSTVersion
    {
        Standard,
        SSTV,
        SST2003
    };
}
