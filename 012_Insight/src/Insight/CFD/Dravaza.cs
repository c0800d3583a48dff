namespace Insight.CFD
{
    /// <summary>
    /// A simple spectral radiation model using a constant absorption coefficient that depends only on temperature.
    /// </summary>
    internal class Dravaza : SpectralModel
    {
        internal Dravaza(CFDSimulation simulation) : base(simulation) { }

        /// <summary>
        /// Only T matters: above 600 gives 0.65, otherwise 0.01. The partial pressures and L are
        /// ignored.
        /// </summary>
        internal override float GetAbsorptionCoefficient(float pCO2, float pH2O, float pHC, float T, float L)
        {
            return T > 600 ? 0.65f : 0.01f;
        }
    }
}
