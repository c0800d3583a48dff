/*
 * Builds mass-fraction output variables for the components of a variable-composition fluid mixture
 * and copies their per-wrapper, per-step values into a result grid. The GetMinimalBaseVariables
 * and GetDistinctBaseMassFractionVariables methods create variables bound to each component's
 * scalar through MultiComponentScalarAssignments, scaled by 100 to give percent. Their list
 * overloads take one wrapper per distinct fluid before merging the results.
 * GetValueFromBaseVariables then reads back the base data stored under the variable whose
 * component matches this one.
 */
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Insight.Common;
using MIConvexHull;

namespace Insight.CFD
{
    [Serializable]
    class MassFractionPostVariable : PostVariable
    {
        /// <summary>
        /// The mixture component this variable reports; equality and hashing are keyed on it.
        /// </summary>
        internal Fluid Fluid { get; set; }

        internal MassFractionPostVariable(Fluid fluid, Scalar scalar, float multiplier = 1.0f, string name = "", string unit = "")
            : base(scalar, multiplier, name: name, unit: unit)
        {
            this.Fluid = fluid;
            
        }

        internal override List<PostVariable> GetMinimalBaseVariables(CFDSimulationWrapper wrapper)
        {
            List<PostVariable> baseVariables = new List<PostVariable>();

            // A non-mixture fluid gives null here, so matchingFluid is null and the returned list
            // is empty.
            var mcFluid = (wrapper.Settings.Fluid as VariableCompositionFluidMixture);
            var matchingFluid = mcFluid?.Components.FirstOrDefault(f => f.Equals(this.Fluid));
            if (matchingFluid != null)
            {
                baseVariables.Add(new MassFractionPostVariable(this.Fluid, wrapper.Simulation.MultiComponentScalarAssignments[matchingFluid],
                    multiplier: 100.0f, name: this.Fluid.Name + " Mass Fraction", unit: "%mass"));
            }

            return baseVariables;
        }

        internal override List<PostVariable> GetMinimalBaseVariables(List<CFDSimulationWrapper> wrappers)
        {
            // Grouping by fluid keeps only the first wrapper of each group, so wrappers sharing a
            // fluid are queried once.
            return PostVariable.GetDistinctVariables(
                wrappers
                .GroupBy(w => w.Settings.Fluid)
                .ToList()
                .Select(g =>  g.First())
                .ToList()
                .SelectMany(w => GetMinimalBaseVariables(w))
                .ToList());
        }

        internal override float?[,] GetValueFromBaseVariables(Dictionary<PostVariable, float?[,]> baseData, List<CFDSimulationWrapper> wrappers)
        {


            // Both grid sizes come from the first entry, so an empty baseData makes First throw
            // InvalidOperationException.
            int count = baseData.First().Value.GetLength(0);
            int steps = baseData.First().Value.GetLength(1);

            float?[,] result = new float?[count, steps];




            // Only mass-fraction keys are candidates; base data under any other kind of variable
            // is ignored.
            var keys = baseData.Keys.Where(k => k is MassFractionPostVariable).Select(k => k as MassFractionPostVariable).ToList();

            for (int wrapperIndex = 0; wrapperIndex < wrappers.Count; wrapperIndex++)
            {

                // The match depends only on the fluid, not on wrapperIndex, so every row is read
                // from the same key's array.
                var matchingKey = keys.FirstOrDefault(v => v.Fluid.Equals(this.Fluid));

                if (matchingKey != null)
                {
                    var thisVardata = baseData[matchingKey];

                    for (int i = 0; i < steps; i++)
                    {
                        var value = thisVardata[wrapperIndex, i];
                        // A null source cell leaves the result cell null, as does a missing
                        // matching key for the whole row.
                        if (value.HasValue)
                        {
                            result[wrapperIndex, i] = value;
                        }
                    }
                    
                }

                

            }

            return result;
        }

        internal static List<PostVariable> GetDistinctBaseMassFractionVariables(CFDSimulationWrapper wrapper)
        {
            List<PostVariable> baseVariables = new List<PostVariable>();

            if (wrapper.Settings.Fluid is VariableCompositionFluidMixture)
            {
                var fluid = wrapper.Settings.Fluid as VariableCompositionFluidMixture;

                // The loop starts at 1, so the component at index 0 gets no variable, and a
                // single-component mixture yields an empty list.
                for (int i = 1; i < fluid.Components.Length; i++)
                {
                    baseVariables.Add(new MassFractionPostVariable(fluid.Components[i], wrapper.Simulation.MultiComponentScalarAssignments[fluid.Components[i]], multiplier: 100.0f,
                        name: fluid.Components[i].Name + " Mass Fraction", unit: "%mass"));
                }
            }


            return baseVariables;
        }

        internal static List<PostVariable> GetDistinctBaseMassFractionVariables(List<CFDSimulationWrapper> wrappers)
        {
            return PostVariable.GetDistinctVariables(
                wrappers
                .GroupBy(w => w.Settings.Fluid)
                .ToList()
                .Select(g => g.First())
                .ToList()
                .SelectMany(w => GetDistinctBaseMassFractionVariables(w))
                .ToList());
        }


        public override int GetHashCode()
        {
            // The fixed Scalar.Y1 is hashed instead of the assigned scalar, so variables differing
            // only in scalar hash alike.
            return Common.Utilities.GetHashCode(19, new object[] { this.Fluid.Name, Name, Scalar.Y1, Multiplier, AddFloat, Power, UnitString });
        }


        internal override bool EqualValueFuncs(PostVariable another)
        {
            if (another is MassFractionPostVariable)
            {
                // Name and unit are not compared, so two variables with the same fluid and the
                // same multiplier, offset and power count as equal value functions.
                return (another as MassFractionPostVariable).Fluid.Equals(this.Fluid) && Multiplier == another.Multiplier && AddFloat == another.AddFloat && Power == another.Power;
            }
            return false;
        }
    }
}
