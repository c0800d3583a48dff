/*
 * Base class for radiation property models that fill each external node's gas and soot absorption
 * coefficients. Gas absorption comes from H2O, CO2 and fuel partial pressures, temperature and the
 * stencil's mean beam length. These feed an abstract overload that each subclass implements. Soot
 * absorption uses a fixed formula capped by the subclass's KSootLimiter.
 */
using Insight.Common;
using Insight.Octrees;
using System;
using System.Collections.Generic;

namespace Insight.CFD
{
	internal abstract class SpectralModel : Model
	{
		#region Static Fields
		internal const float AtmosphericAbsoprtionCoefficient = 0.001f;
		#endregion

		#region Properties
		internal virtual float KSootLimiter { get { return 0.25f; } }
		#endregion

		#region Constructors
		internal SpectralModel(CFDSimulation simulation) : base(simulation) { }
		#endregion

		#region Internal Methods
		internal void CalcAbsorptionCoefficient()
		{
			this.CalcAbsorptionCoefficient(Simulation.Octree);
			Simulation.RefreshScalar(Scalar.Ka);
		}
		internal void CalcAbsorptionCoefficient(CFDOctree dataOctree)
		{
			dataOctree.ForAllExternal(node =>
			{
				// Gas absorption is floored at 0.001 so that no node is fully transparent.
				node.Ka = Utilities.Limit(GetAbsorptionCoefficient(node), AtmosphericAbsoprtionCoefficient, float.MaxValue);
				node.KSoot = SootAbsorptionCoefficient(node);
			}, true);
		}
		internal float GetAbsorptionCoefficient(CFDNode node)
		{
			// Requires a VariableCompositionFluidMixture; any other fluid leaves fluidMix null and
			// the next line fails.
			VariableCompositionFluidMixture fluidMix = Simulation.Settings.Fluid as VariableCompositionFluidMixture;
			float h2oPressure = fluidMix.H20PartialPressure(node, null, 0);
			float co2Pressure = fluidMix.CO2PartialPressure(node, 0f);
			float fuelPressure;
			// Fuel pressure counts only for a hydrocarbon reaction and is zero otherwise.
			if (Simulation.Settings.Reaction is HydrocarbonReaction r)
			{
				fuelPressure = fluidMix.HCPartialPressure(node, r.Fuel);
			}
			else
			{
				fuelPressure = 0f;
			}
			
			var pathLength = node.Stencil.GetMeanBeamLength();
			return GetAbsorptionCoefficient(co2Pressure, h2oPressure, fuelPressure, node.T.Value, pathLength);
		}
		internal float GetAbsorptionCoefficient(RadiationVoxel voxel, float L)
		{
			return GetAbsorptionCoefficient(voxel.pCO2, voxel.pH2O, voxel.pHC, voxel.T, L);
		}
		internal abstract float GetAbsorptionCoefficient(float pCO2, float pH2O, float pHC, float T, float L);
		internal override void AddScalars()
		{
			NonTransportScalars = new List<Scalar> { Scalar.Ka };
		}
		internal double Emissivity(float K, float L)
		{
			// Gray-body emissivity 1−exp(−KL), held just below 1 so that a later log(1−ε) stays
			// finite. For K=1 and L=2, the emissivity is 0.8647.
			return Utilities.Limit(1 - Math.Exp(-K * L), 0, 0.9999999999);
		}
		#endregion

		#region Private Methods
		private float SootAbsorptionCoefficient(CFDNode node)
		{
			// The result is 1307·T·ρ·Ysoot divided by particle density, limited to the range 0 to
			// KSootLimiter (0.25 here unless overridden).
			var D = Utilities.Limit(1307f * node.T.Value * node.rho.Value * node.YSoot.Value / SootModel.SootParticleDensity, 0, KSootLimiter);
			return D;
		}
		#endregion
	}
}
