/*
 * Internal list of ways to set initial field values: a constant, values derived from turbulence
 * intensity or viscosity ratio, and per-quantity RichardsHoxey and LogLawBL profile entries.
 */
namespace Insight.CFD
{
    enum InitialConditionType
    {
        /// <summary>
        /// ConstantValue is 0, so it is the default value.
        /// </summary>
        ConstantValue,
        TKEFromTurbulenceIntensity,
        TEDFromViscosityRatio,
        TWDFromViscosityRatio,
        SetEddyViscosityFromViscosityRatio,
        RichardsHoxeyU,
        RichardsHoxeyTKE,
        RichardsHoxeyTED,
        RichardsHoxeyTWD,
        RichardsHoxeyUU,
        RichardsHoxeyVV,
        RichardsHoxeyWW,
        RichardsHoxeyUV,
        RichardsHoxeyVW,
        RichardsHoxeyWU,
        LogLawBLU,
        LogLawBLTKE,
        LogLawBLTED,
        LogLawBLTWD,
        LogLawBLUU,
        LogLawBLVV,
        LogLawBLWW,
        LogLawBLWU,
        Debug
    }
}
