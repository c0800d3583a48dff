namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// Name of each bulk entity used to store vector data
    /// </summary>
    public enum VectorEntityType { Triangle, Cone, Arrow };
}
