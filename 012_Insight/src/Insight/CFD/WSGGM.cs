/*
 * Weighted-sum-of-gray-gases model. Subclasses supply the gas count, each gas's absorption
 * coefficient and its temperature-dependent weight. Total emissivity is Σ weight·(1−exp(−kL)). It
 * is capped below 1 and turned back into one effective coefficient, −ln(1−ε)/L. For example, ε=0.5
 * and L=2 give 0.347.
 */
using Insight.Common;
using Insight.Octrees;
using System;

namespace Insight.CFD
{
	internal abstract class WSGGM : SpectralModel
	{
		#region Internal Properties
		internal abstract int NGrayGases { get; }
		#endregion

		#region Constructors
		internal WSGGM(CFDSimulation simulation) : base(simulation) { }
		#endregion

		#region Internal Methods
		internal override float GetAbsorptionCoefficient(float pCO2, float pH2O, float pHC, float T, float L)
		{
			// A non-positive path length returns 0 instead of dividing by zero.
			if (L > 0)
			{
				double emissiv = 0.0;
				for (var g = 0; g < this.NGrayGases; g++)
				{
					var k = GrayAbsorptionCoefficient(g, pCO2, pH2O, pHC);
					emissiv += GrayWeighting(g, pCO2, pH2O, T) * Emissivity(k, L);
				}
				emissiv = Utilities.Limit(emissiv, 0d, 0.9999999999);
				return (float)-Math.Log(1 - emissiv) / L;
			}
			return 0;
		}
		internal abstract float GrayAbsorptionCoefficient(int g, float pCO2, float pH2O, float pHC);
		internal virtual double GrayWeighting(Octrees.CFDNode node, int g)
		{
			VariableCompositionFluidMixture fluidMix = Simulation.Settings.Fluid as VariableCompositionFluidMixture;
			// Same as the voxel overload but reads pressures and temperature from the node. The
			// fluid must be a VariableCompositionFluidMixture.
			return GrayWeighting(g, fluidMix.CO2PartialPressure(node, 0f), fluidMix.H20PartialPressure(node, null, 0), node.T.Value);
		}
		internal abstract double GrayWeighting(int g, float pCO2, float pH2O, float T);
		internal virtual double GrayWeighting(RadiationVoxel voxel, int g)
		{
			return GrayWeighting(g, voxel.pCO2, voxel.pH2O, voxel.T);
		}
		internal virtual float GrayAbsorptionCoefficient(RadiationVoxel voxel, int g)
		{
			return GrayAbsorptionCoefficient(g, voxel.pCO2, voxel.pH2O, voxel.pHC);
		}
		#endregion
	}
}
