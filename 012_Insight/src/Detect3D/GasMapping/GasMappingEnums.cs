/*
 * Gas mapping analysis and cloud diameter modes, internal to this assembly.
 */
namespace Detect3D.GasMapping
{
    enum AnalysisType { Geograhpic, Scenario}
    enum CloudDiameterMode { Default, Custom}
}
