/*
 * Turbulence model choice; Laminar is 0, so it is the default value.
 */
using Insight.CFD;

namespace Insight.CFD
{
    public enum TurbulenceModels { Laminar, StandardKEpsilon, SST, LRRIP, LRRIPOmega, LRRQI, SSG, BSL };
}
