/*
 * Post-processing variable for soot volume fraction, computed as ρ·Ysoot / particle density and
 * scaled by Multiplier (1e6 gives ppm). The soot accessor is resolved once in the constructor from
 * the simulation's scalar lookup and reused for every node.
 */
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Insight.CFD
{
	[Serializable]
	internal class VolumeFractionSootVariable : PostVariable
	{
		internal VariableCompositionFluidMixture FluidMixture { get; set; }
		internal VolumeFractionSootVariable(VariableCompositionFluidMixture mixture, float multiplier, string name, string unit)
		{
			this.FluidMixture = mixture;
			Multiplier = multiplier;
			this.BaseScalar = Scalar.Soot;
			Name = name;
			UnitString = unit;
			this.getBaseScalarValue = CFDSimulation.GetScalarValue[this.BaseScalar];
		}
		internal override float GetValue(CFDNode node)
		{
			return Multiplier * node.rho.Value * getBaseScalarValue(node) / SootModel.SootParticleDensity;
		}
		internal override float GetMinValue(CFDSimulation simulation)
		{
			return 0f;
		}
		internal override float GetMaxValue(CFDSimulation simulation)
		{
			// Combines the mixture density at the maximum temperature with the maximum soot
			// fraction. The two maxima are taken separately, possibly from different nodes.
			return Multiplier * FluidMixture.CalcDensity(simulation.GetMaxValue(Scalar.T)) * simulation.GetMaxValue(Scalar.Soot) / SootModel.SootParticleDensity;
		}
		internal override List<PostVariable> GetMinimalBaseVariables(CFDSimulationWrapper wrapper)
		{
			List<PostVariable> output = new List<PostVariable>();
			if (wrapper.Settings.Fluid is VariableCompositionFluidMixture mixture)
			{
				output.Add(new VolumeFractionSootVariable(mixture, 1000000, "Soot Volume Fraction", "ppm"));
			}
			return output;
		}
		internal override bool EqualValueFuncs(PostVariable another)
		{
			// The type must match as well as the base comparison, so other variables with equal
			// settings are not treated as equal.
			return another is VolumeFractionSootVariable && base.EqualValueFuncs(another);
		}
	}
}
