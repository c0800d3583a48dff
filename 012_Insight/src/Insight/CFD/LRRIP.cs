using Insight.Octrees;
using Insight.CFD.FlowProfiles;
using devDept.Geometry;
using Insight.Maths;
using Insight.Common;

namespace Insight.CFD
{
    /// <summary>
    /// The LRR-IP Reynolds Stress Model turbulence closure model.
    /// </summary>
    internal class LRRIP : ReynoldsStressModel
    {
        internal override Scalar DissipationScalar { get => Scalar.epsilon; }
        internal override float[] EquilibriumWallNormalStress { get => wallNormalStress; }

        /// <summary>
        /// The getter hands out this array itself, so writes through EquilibriumWallNormalStress
        /// change this instance's values.
        /// </summary>
        private float[] wallNormalStress = new float[] { 0.963f, 0.5185f, 0.5185f };

        /// <summary>
        /// Create a new LRR-IP RSM turbulence simulation.
        /// </summary>
        /// <param name="simulation">The simulation to be run</param>
        internal LRRIP(CFDSimulation simulation) : base(simulation)
        {
            
        }
        /// <summary>
        /// The slow pressure strain term for the LRR-IP RSM.
        /// </summary>
        internal override void AddSlowPressureStrain()
        {
            // These are the LRR-IP constants, given in the general-form parameter order.
            AddSlowPressureStrainGeneralForm(1.8f, 0);
        }
        /// <summary>
        /// The fast pressure strain term for the LRR-IP RSM.
        /// </summary>
        internal override void AddFastPressureStrain()
        {
            // These are fixed LRR-IP constants, given in the general-form parameter order.
            AddFastPressureStrainGeneralForm(0, 0.8f, 0, 0.6f, 0.6f);
        }
    }
}
