namespace Insight.CFD
{
    public enum BuoyancyModel
    {
        /// <summary>
        /// None is zero, so a default-initialized field selects no buoyancy model.
        /// </summary>
        None,
        /// <summary>
        /// Apply the Boussinesq model using an fixed atmospheric pressure term
        /// Density is solved only indirectly via the scalar contribution field
        /// </summary>
        Boussinesq,
        /// <summary>
        /// Apply the full buoyancy approach using the split pressure system
        /// Density is solved directly via the gas physical properties
        /// </summary>
        Full
    }
}
