/*
 * Computes how close a variable-composition mixture's flammable gas comes to its lower flammable
 * limit, per node, scaled by Multiplier (100 gives %LFL). SetFluid caches the combustible
 * components once, and GetValue, GetMaxValue and GetAverageFlammableMixture all read that cached
 * array. The base-variable methods create one such variable per distinct combustible mixture.
 * GetValueFromBaseVariables rescales their stored results to this variable's multiplier.
 */
using Insight.Common;
using Insight.Common.Units;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.CFD
{
	[Serializable]
	internal class FlammableGasPostVariable : PostVariable
	{
		internal VariableCompositionFluidMixture FluidMixture { get; set; }
		internal Fluid[] FlammableComponents { get; set; }
		internal FlammableGasPostVariable(VariableCompositionFluidMixture mixture, float multiplier, string name, string unit)
		{
			Multiplier = multiplier;
			Name = name;
			UnitString = unit;
			SetFluid(mixture);
		}
		/// <summary>
		/// Call again whenever the mixture changes, since FlammableComponents is not refreshed on
		/// its own.
		/// </summary>
		internal void SetFluid(VariableCompositionFluidMixture mixture)
		{
			this.FluidMixture = mixture;
			FlammableComponents = FluidMixture.Components.Where(f => f.IsCombustible).ToArray();
		}
		internal override float GetValue(CFDNode node)
		{
			if (FlammableComponents.Length == 0) return 0;
			if (FlammableComponents.Length == 1)
			{
				return Multiplier *
					   FluidMixture.GetVolumeFraction(node, FlammableComponents[0]) /
					   FlammableComponents[0].LFL.Value;
			}

			// With several components, the blended LFL (Le Chatelier rule) is fScalar / Σ(x/LFL),
			// so the result reduces to Multiplier·Σ(x/LFL). Example: x=0.02 with LFL 0.05 and
			// x=0.01 with LFL 0.04 give Σ=0.65, blended LFL 0.0462 and 100·0.03/0.0462 = 65.
			var fScalar = FlammableComponents.Sum(f => FluidMixture.GetVolumeFraction(node, f));
			// Guards the 0/0 that a node free of flammable gas would otherwise produce.
			if (fScalar == 0) return 0;
			var lflVFraction = fScalar /
							   FlammableComponents.Sum(f => FluidMixture.GetVolumeFraction(node, f) / f.LFL.Value);
			return Multiplier * fScalar / lflVFraction;
		}
		internal override float GetMinValue(CFDSimulation simulation)
		{
			return 0f;
		}
		internal override float GetMaxValue(CFDSimulation simulation)
		{
			// The ceiling assumes pure inflow fluid at volume fraction 1, giving Multiplier/LFL.
			// For example, 100/0.05 = 2000. Non-flammable inflows leave the previous candidate in
			// place, so they cannot raise the maximum.
			var maxScalar = 0f;
			if (simulation.AssociatedWrapper.Inflows != null)
			{
				var multiplier = 0f;
				foreach (var inf in Inflow.ExpandList(simulation.AssociatedWrapper.Inflows))
				{
					if (FlammableComponents.Any(f => f.Equals(inf.Fluid))) multiplier = Multiplier / inf.Fluid.LFL.Value;
					if (multiplier > maxScalar) maxScalar = multiplier;
				}
			}
			return maxScalar;
		}
		internal override List<PostVariable> GetMinimalBaseVariables(CFDSimulationWrapper wrapper)
		{
			var output = new List<PostVariable>();
			if (wrapper.Settings.Fluid is VariableCompositionFluidMixture m)
			{
				if (m.IsCombustible)
				{
					output.Add(new FlammableGasPostVariable(m, 100, "Flammable Gas Volume Fraction", "%LFL"));
				}
			}
			return output;
		}
		/// <summary>
		/// Distinct keeps it to one variable per mixture even when several wrappers share a fluid.
		/// </summary>
		internal override List<PostVariable> GetMinimalBaseVariables(List<CFDSimulationWrapper> wrappers)
		{
			return wrappers.Where(w =>
				w.Settings.Fluid is VariableCompositionFluidMixture f &&
				f.IsCombustible)
				.Select(w => w.Settings.Fluid as VariableCompositionFluidMixture)
				.Distinct()
				.ToList()
				.Select(f => new FlammableGasPostVariable(f, 100, "Flammable Gas Volume Fraction", "%LFL"))
				.ToList<PostVariable>();
		}
		internal override float?[,] GetValueFromBaseVariables(Dictionary<PostVariable, float?[,]> baseData, List<CFDSimulationWrapper> wrappers)
		{
			// Rows are indexed by wrapper position, and baseData must hold at least one entry.
			var nT = baseData.First().Value.GetLength(0);
			var nI = baseData.First().Value.GetLength(1);
			var output = new float?[nT, nI];
			var vFracPostVars = baseData.Keys.Where(pv => pv is FlammableGasPostVariable).Select(pv => pv as FlammableGasPostVariable).ToList();
			for (int t = 0; t < wrappers.Count; t++)
			{
				var wrapperFluid = wrappers[t].Settings.Fluid as VariableCompositionFluidMixture;
				if (wrapperFluid != null && wrapperFluid.IsCombustible)
				{
					FlammableGasPostVariable thisFluidPost;
					// A single base variable serves every wrapper; otherwise the variable is
					// matched to the wrapper's own mixture. Rows with no match stay null.
					if (vFracPostVars.Count == 1) thisFluidPost = vFracPostVars[0];
					else thisFluidPost = vFracPostVars.FirstOrDefault(pv => pv.FluidMixture.Equals(wrapperFluid));
					if (thisFluidPost != null)
					{
						var data = baseData[thisFluidPost];
						for (int i = 0; i < nI; i++)
						{
							// Converts between multipliers. For example, a base value of 65
							// (multiplier 100) becomes 0.65 for multiplier 1.
							output[t, i] = this.Multiplier / thisFluidPost.Multiplier * data[t, i];
						}
					}
				}
			}

			return output;
		}
		internal FluidMixture GetAverageFlammableMixture()
		{
			// Each component gets volume fraction 1/n; three components give 0.333 each.
			return new FluidMixture("Flammable Gas", FlammableComponents.ToList(), Utilities.GetFloatArray(FlammableComponents.Length, 1f / FlammableComponents.Length).Select(d => new VolumeFraction(d)).ToList());
		}
		public override int GetHashCode()
		{
			return Utilities.GetHashCode(29, this.GetType().Name, this.Name, this.BaseScalar, this.Multiplier, this.AddFloat, this.Power, this.UnitString);
		}
		internal override bool EqualValueFuncs(PostVariable another)
		{
			// The mixture is not compared, so variables differing only in mixture count as equal
			// value functions.
			return another is FlammableGasPostVariable && this.Multiplier == another.Multiplier;
		}
	}
}
