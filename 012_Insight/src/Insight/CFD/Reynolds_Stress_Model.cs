/*
 * Defines two Reynolds stress model variants that override only the dissipation scalar, the
 * equilibrium wall-normal stresses and the pressure-strain coefficients, leaving the solution
 * steps to their base classes.
 */
using Insight.Common;
using Insight.Octrees;
using System.Collections.Concurrent;

namespace Insight.CFD
{
    /// <summary>
    /// Only the members below are overridden, so the slow pressure-strain comes from LRRIP.
    /// </summary>
    internal class LRRQI : LRRIP
    {
        internal override Scalar DissipationScalar => Scalar.epsilon;
        
        internal override float[] EquilibriumWallNormalStress => wallNormalStress;
        float[] wallNormalStress = { 0.882f, 0.62f, 0.498f };

        internal LRRQI(CFDSimulation simulation) : base(simulation)
        {

        }

        internal override void AddFastPressureStrain()
        {
            AddFastPressureStrainGeneralForm(0f, 4f / 5f, 0f, 0.873f, 0.655f);
        }
    }

    internal class LRRIPOmega : ReynoldsStressModel
    {
        internal override Scalar DissipationScalar => Scalar.omega;

        internal override float[] EquilibriumWallNormalStress => wallNormalStress;
        /// <summary>
        /// The last two values are equal, unlike the three distinct values used by LRRQI and BSL.
        /// </summary>
        float[] wallNormalStress = { 0.963f, 0.5185f, 0.5185f };

        internal LRRIPOmega(CFDSimulation simulation) : base(simulation)
        {

        }

        internal override void AddSlowPressureStrain()
        {
            AddSlowPressureStrainGeneralForm(1.8f, 0f);
        }

        internal override void AddFastPressureStrain()
        {
            // The slow term matches BSL's (1.8, 0), but here the last two fast coefficients are
            // 0.6 instead of BSL's 0.873 and 0.655.
            AddFastPressureStrainGeneralForm(0f, 0.8f, 0f, 0.6f, 0.6f);
        }
    }
}
