namespace Insight.CFD
{
    /// <summary>
    /// The possible methods to discretize the convection term in the NS equations
    /// </summary>
    public enum ConvectionScheme { FOU, UMIST };
}
