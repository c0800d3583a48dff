/*
 * How buoyancy enters turbulence: none, production only, or production and dissipation.
 */
namespace Insight.CFD
{
    public enum BuoyancyTurbulence
    {
        None,
        ProductionOnly,
        ProductionAndDissipation
    }
}
