namespace Insight.CFD
{
    /// <summary>
    /// Different ways to model the combustion in a gas cloud with a local reaction rate
    /// </summary>
    public enum CombustionModels 
    {
        /// <summary>
        /// Disable this model
        /// </summary>
        None,
        /// <summary>
        /// Standard eddy break up mixing model with user modifications
        /// </summary>
        EddyDissipationModel,
        /// <summary>
        /// Novel EDM based approach that models the difference between mixing and chemistry control of flame speed
        /// </summary>
        EddyDissipationConcept
    };
}
