namespace Insight.CFD
{
    /// <summary>
    /// Available spectral models to describe the radiation intensity
    /// </summary>
    public enum SpectralModels { None, WSGGM1, WSGGM2, TNF, Dravaza }
}
