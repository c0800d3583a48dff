/*
 * Three analysis kinds numbered 0 to 2 in declared order, Ventilation first.
 */
namespace Insight.Risk
{
    public enum AnalysisType
    { 
        Ventilation,
        Dispersion,
        Fire
    }
}
