namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// Choice of where to place the postprocessing legend relative to geometry
    /// </summary>
    public enum LegendPlacement { Right, Left }
}
