namespace Insight.CFD
{
    /// <summary>
    /// The methodologies used to describe energy loss via energy or heat transfer
    /// </summary>
    public enum RadiationModels
    {
        /// <summary>
        /// Disable this model
        /// </summary>
        None,
        /// <summary>
        /// Evolution of the Heat Fraction model that can track integrated heat loading from a combustible cloud
        /// </summary>
        P1,
        /// <summary>
        /// Approximation of a discrete grid, without consideration of directional variation in radiation
        /// </summary>
        DTM,
        /// <summary>
        /// Standard discrete grid of radiation emitting and receiving faces
        /// </summary>
        DOM,
        /// <summary>
        /// Previous method which assumes that a defined percentage of combustion energy is lost as heat
        /// </summary>
        RadiativeFraction,
        /// <summary>
        /// As the last member it takes the value 5; inserting members above it would renumber it.
        /// </summary>
        HybridP1DTM
    };
}
