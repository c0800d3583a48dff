/*
 * A Reynolds stress model with fixed constants: epsilon as the dissipation scalar, ce2 1.83,
 * sigmaeRS 1.36, three equilibrium wall-normal stresses, and set coefficients passed to the base's
 * general slow and fast pressure-strain forms.
 */
namespace Insight.CFD
{
    internal class SSG : ReynoldsStressModel
    {
        /// <summary>
        /// A single array is returned to every caller of EquilibriumWallNormalStress.
        /// </summary>
        float[] wallNormalStress = new float[] { 0.882f, 0.620f, 0.498f };

        internal override Scalar DissipationScalar { get { return Scalar.epsilon; } }

        internal override float ce2 { get { return 1.83f; } }

        internal override float sigmaeRS { get { return 1.36f; } }

        internal override float[] EquilibriumWallNormalStress { get { return wallNormalStress; } }

        internal SSG(CFDSimulation simulation) : base(simulation) { }

        internal override void AddSlowPressureStrain()
        {
            AddSlowPressureStrainGeneralForm(1.7f, -1.05f);
        }

        internal override void AddFastPressureStrain()
        {
            AddFastPressureStrainGeneralForm(0.9f, 0.8f, 0.65f, 0.625f, 0.2f);
        }
    }
}
