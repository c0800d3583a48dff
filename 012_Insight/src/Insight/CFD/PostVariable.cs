/*
 * Describes a post-processing quantity derived from one CFD scalar as Multiplier × base^Power +
 * AddFloat, evaluated per node through a delegate looked up in CFDSimulation tables by BaseScalar.
 * The delegate is not serialized and is rebuilt in OnDeserialization, which picks the residual
 * table for ResidualPostVariable. A variable can be reduced to minimal base variables (UMag
 * becomes U, V, W). Their fetched grids are turned back into this variable's values by
 * GetValueFromBaseVariables, which rescales using the ratios between the two variables'
 * coefficients. Equality for grouping and lookup relies on GetHashCode over name, scalar,
 * coefficients and unit, or on EqualValueFuncs, which compares only the formula.
 */
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Insight.CFD
{
    [Serializable]
    public class PostVariable : IDeserializationCallback
    {
        /// <summary>
        /// Delegate fields are not serialized, so this is set in the constructor and again in
        /// OnDeserialization; a deserialized instance has no delegate until that callback runs.
        /// </summary>
        [NonSerialized]
        protected Func<CFDNode, float> getBaseScalarValue;

        /// <summary>
        /// The unit is appended only when it is non-blank, so Name "T" with unit "K" gives "T, K",
        /// and a blank unit gives just "T".
        /// </summary>
        public string FullName { get { return Name + (String.IsNullOrWhiteSpace(UnitString) ? "" : (", " + UnitString)); } }
        public string Name { get; set; }
        public string UnitString { get; set; }

        internal Scalar BaseScalar { get; set; }

        internal float Multiplier { get; set; }

        internal float AddFloat { get; set; }

        internal float Power { get; set; }

        internal bool IsNull { get; set; }

        /// <summary>
        /// Used for NullVariable: no delegate is set and Multiplier, AddFloat and Power stay 0.
        /// </summary>
        internal PostVariable() { }

        /// <summary>
        /// A blank name falls back to the short scalar name and then to the long one, and a blank
        /// unit falls back to the unit table; if no table has the scalar, Name or UnitString stays
        /// null.
        /// </summary>
        internal PostVariable(Scalar scalar, float multiplier = 1.0f, float addFloat = 0.0f, float power = 1.0f, string name = "", string unit = "")
        {
            this.BaseScalar = scalar;
            this.Multiplier = multiplier;
            this.AddFloat = addFloat;
            this.Power = power;
            if (String.IsNullOrWhiteSpace(name))
            {
                if (CFDSimulation.ShortScalarNames.ContainsKey(BaseScalar)) { this.Name = CFDSimulation.ShortScalarNames[this.BaseScalar]; }
                else if (CFDSimulation.ScalarNames.ContainsKey(BaseScalar)) { this.Name = CFDSimulation.ScalarNames[this.BaseScalar]; }
            }
            else
            { this.Name = name; }

            if (String.IsNullOrWhiteSpace(unit))
            { if (CFDSimulation.ScalarUnitStrings.ContainsKey(BaseScalar))  { this.UnitString = CFDSimulation.ScalarUnitStrings[this.BaseScalar]; } }
            else  { this.UnitString = unit; }

            getBaseScalarValue = CFDSimulation.GetScalarValue[BaseScalar];
        }

        /// <summary>
        /// Power 1 skips Math.Pow. With Multiplier 2, AddFloat 1 and a base of 3, the result is 7;
        /// with Power 2 it is 2×9+1 = 19.
        /// </summary>
        internal virtual float GetValue(CFDNode node)
        {
            if (Power == 1) { return Multiplier * getBaseScalarValue(node) + AddFloat; }
            else { return Multiplier * (float)Math.Pow(getBaseScalarValue(node), Power) + AddFloat; }
        }

        /// <summary>
        /// Applies the same formula to the simulation's stored extreme of the base scalar instead
        /// of scanning nodes.
        /// </summary>
        internal virtual float GetMinValue(CFDSimulation simulation)
        {
            return Multiplier * (float)Math.Pow(simulation.GetMinValue(BaseScalar), Power) + AddFloat;
        }

        internal virtual float GetMaxValue(CFDSimulation simulation)
        {
            return Multiplier * (float)Math.Pow(simulation.GetMaxValue(BaseScalar), Power) + AddFloat;
        }

        /// <summary>
        /// Compares only the formula, not Name or UnitString, so two differently named variables
        /// with identical coefficients count as equal here.
        /// </summary>
        internal virtual bool EqualValueFuncs(PostVariable another)
        {
            return (another != null && this.BaseScalar == another.BaseScalar  &&  this.Multiplier == another.Multiplier  &&  this.AddFloat == another.AddFloat && this.Power == another.Power);
        }

        /// <summary>
        /// The lambda calls the virtual GetValue, so overrides such as the residual log transform
        /// apply.
        /// </summary>
        internal Func<CFDNode, float> GetValueFunc() { return (n => GetValue(n)); }

        /// <summary>
        /// UMag needs its three velocity components, each with default coefficients. T is replaced
        /// by a plain T with multiplier 1, offset 0 and power 1. Any other scalar is fetched as
        /// itself.
        /// </summary>
        internal virtual List<PostVariable> GetMinimalBaseVariables(CFDSimulationWrapper wrapper)
        {
            if (this.BaseScalar == Scalar.UMag)
            {
                return new List<PostVariable>() { new PostVariable(Scalar.U), new PostVariable(Scalar.V), new PostVariable(Scalar.W) };
            }
            else if(this.BaseScalar == Scalar.T)
            {
                return new List<PostVariable>() { new PostVariable(Scalar.T) };
            }
            else { return new List<PostVariable> { this }; }
        }

        /// <summary>
        /// The wrapper passed on is the first one holding data for this variable and may be null. A
        /// null list returns this variable unchanged.
        /// </summary>
        internal virtual List<PostVariable> GetMinimalBaseVariables(List<CFDSimulationWrapper> wrappers)
        {
            var wrapper = wrappers == null ? null : wrappers.FirstOrDefault(w => w.HasDataFor(this, false));

            if(wrappers == null) { return new List<PostVariable> { this }; }
            else { return GetMinimalBaseVariables(wrapper); }
        }

        /// <summary>
        /// Wraps the single row into a 1×n grid, runs the grid overload with a one-wrapper list,
        /// and copies row 0 back.
        /// </summary>
        internal virtual float?[] GetValueFromBaseVariables(PostVariable variable, float?[] baseData, CFDSimulationWrapper wrapper)
        {
            float?[,] multirow = new float?[1, baseData.Length];

            for (int i = 0; i < baseData.Length; i++) { multirow[0, i] = baseData[i]; }

            float?[,] result = GetValueFromBaseVariables(new Dictionary<PostVariable, float?[,]>() { { variable, multirow } }, new List<CFDSimulationWrapper>() { wrapper });

            float?[] rowResult = new float?[baseData.Length];

            for (int i = 0; i < baseData.Length; i++) { rowResult[i] = result[0, i]; }

            return rowResult;
        }

        /// <summary>
        /// Row i of each grid belongs to wrappers[i] and columns are sample points; dimensions come
        /// from the first dictionary entry, so baseData must be non-empty.
        /// </summary>
        internal virtual float?[,] GetValueFromBaseVariables(Dictionary<PostVariable, float?[,]> baseData, List<CFDSimulationWrapper> wrappers)
        {
            int rows = baseData.First().Value.GetLength(0);
            int columns = baseData.First().Value.GetLength(1);

            var result = new float?[rows, columns];

            // This is the caller's array, not a copy, so the ambient-temperature fill below writes
            // into baseData itself.
            var dataCopy = baseData.First().Value;
            // Equal hash codes mean the base data was fetched for this very variable, so values
            // pass through unchanged.
            var identity = this.GetHashCode() == baseData.First().Key.GetHashCode();

            if(this.BaseScalar == Scalar.T)
            {
                for (int i = 0; i < wrappers.Count; i++)
                {
                    if (wrappers[i] is WindSimulation || wrappers[i] is VentilationSimulation)
                    {
                        // A wind or ventilation row with any missing value is overwritten entirely
                        // with that wrapper's ambient temperature.
                        if (!HasGoodValues(dataCopy, i))
                        {
                            float temp = (float)wrappers[i].AmbientTemperature.Value;
                            for (int j = 0; j < columns; j++) { dataCopy[i, j] = temp; }
                        }
                    }
                }
            }

            // Each UMag cell is √(u²+v²+w²), so components 3, 4, 0 give 5. Lifted nullable
            // arithmetic makes MAG null if any component is null, leaving that cell null. First
            // throws if a component entry is missing.
            if(this.BaseScalar == Scalar.UMag)
            {
                var uData = baseData.First(kvp => kvp.Key.BaseScalar == Scalar.U).Value;
                var vData = baseData.First(kvp => kvp.Key.BaseScalar == Scalar.V).Value;
                var wData = baseData.First(kvp => kvp.Key.BaseScalar == Scalar.W).Value;


                for (int r = 0; r < rows; r++)
                {
                    for (int st = 0; st < columns; st++)
                    {
                        float? uuMag = uData[r, st] * uData[r, st];
                        float? vvMag = vData[r, st] * vData[r, st];
                        float? addMag = uuMag + vvMag;
                        float? wwMag = wData[r, st] * wData[r, st];
                        float? MAG = addMag + wwMag;

                        if (MAG.HasValue)
                        {
                            result[r, st] = (float)Math.Sqrt(MAG.Value);
                        }
                    }
                }
            }
            else if(identity)
            {
                for (int r = 0; r < rows; r++)
                {
                    for (int st = 0; st < columns; st++)
                    {
                        float? d = dataCopy[r, st];
                        if (d.HasValue) { result[r, st] = d; }
                    }
                }
            }
            else
            {
                // Converts from the base variable's formula: result =
                // (thisMult/baseMult)·d^(thisPower/basePower) + (thisAdd − baseAdd). From a plain
                // base with AddFloat −273.15 on this side, d = 300 gives 26.85.
                var kvp = baseData.First();
                var baseVariable = kvp.Key;

                var thisMult = this.Multiplier;
                var baseMult = baseVariable.Multiplier;
                float multRatio = thisMult / baseMult;

                var thisAdd = this.AddFloat;
                var baseAdd = baseVariable.AddFloat;
                float addDif = thisAdd - baseAdd;

                var thisPower = this.Power;
                var basePower = baseVariable.Power;
                float powerRatio = thisPower / basePower;
                // Both powers being 0 gives 0/0 = NaN, which is treated as no power change.
                if (Single.IsNaN(powerRatio)) { powerRatio = 1.0f; }

                for (int r = 0; r < rows; r++)
                {
                    for (int s = 0; s < columns; s++)
                    {
                        float? dBase = dataCopy[r, s];
                        if (dBase.HasValue)
                        {
                            // The null variable passes base values through untouched.
                            if (this.IsNull) { result[r, s] = dBase.Value; }
                            else if (powerRatio == 1.0f) { result[r, s] = (multRatio * dBase) + addDif; }
                            else { result[r, s] = (multRatio * (float)Math.Pow(dBase.Value, powerRatio)) + addDif; }
                        }
                    }
                }
            }

            // When the project's solar intensity is positive, Multiplier × intensity is added to
            // every non-null cell in the first wrappers.Count rows. For example, Multiplier 0.5
            // and intensity 800 add 400.
            if(this.BaseScalar == Scalar.G && CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity > 0)
            {
                float g = (float)(Multiplier * CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity);
                for(int r = 0; r < wrappers.Count; r++)
                {
                    for(int s = 0; s < columns; s++)
                    {
                        float? temp = result[r, s];
                        if(temp.HasValue)
                        {
                            result[r, s] += g;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True only for a non-null grid with every cell set; a grid with zero rows or columns
        /// returns true.
        /// </summary>
        internal bool HasGoodValues(float?[,] data)
        {
            if (data != null)
            {
                int rows = data.GetLength(0);
                int columns = data.GetLength(1);

                for (int r = 0; r < rows; r++)
                {
                    for (int s = 0; s < columns; s++)
                    {
                        if (!data[r, s].HasValue) { return false; }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// True when at least one cell in the given row is set; a null grid returns false.
        /// </summary>
        internal bool AnyGoodValues(float?[,] data, int row)
        {
            if (data != null)
            {
                int columns = data.GetLength(1);

                for (int s = 0; s < columns; s++)
                { if (data[row, s].HasValue) { return true; } }
            }

            return false;
        }

        /// <summary>
        /// True when every cell in the row is set; zero columns gives true and a null grid gives
        /// false.
        /// </summary>
        internal bool HasGoodValues(float?[,] data, int row)
        {
            if (data != null)
            {
                int columns = data.GetLength(1);

                for (int s = 0; s < columns; s++)
                { if (!data[row, s].HasValue) { return false; } }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the first variable of each hash group in order of first appearance. Since the hash
        /// includes name and unit, the same formula under two names keeps both.
        /// </summary>
        internal static List<PostVariable> GetDistinctVariables(IList<PostVariable> variables)
        {
            return variables.GroupBy(v => v.GetHashCode()).ToList().Select(g => g.First()).ToList();
        }

        internal static List<int> GetHashCodes(List<PostVariable> variables)
        {
            return variables.Select(v => v.GetHashCode()).ToList();
        }

        /// <summary>
        /// Steady simulations, and transient ones at or past MaxTime, are checked against the
        /// steady observable list; earlier transient times use the transient list. Matching ignores
        /// names.
        /// </summary>
        internal virtual bool IsValid(CFDSimulationWrapper wrapper, float time = 0.0f)
        {
            if (!wrapper.Simulation.IsTransient || time >= wrapper.Simulation.Settings.MaxTime)
            { return wrapper.ObservableVariables.Any(pv => pv.EqualValueFuncs(this)); }
            else { return wrapper.TransientObservableVariables.Any(pv => pv.EqualValueFuncs(this)); }
        }

        /// <summary>
        /// Builds a union of steady variables across wrappers. A candidate is skipped when an
        /// earlier one matches by formula or by FullName, so the first wrapper's version wins. A
        /// null list gives an empty list.
        /// </summary>
        internal static List<PostVariable> GetAllPostVariables(List<CFDSimulationWrapper> simulations)
        {
            List<PostVariable> variables = new List<PostVariable>();

            if(simulations != null)
            {
                foreach (var wrapper in simulations)
                {
                    var simVariables = wrapper.GetSteadyVariables();
                    for (int i = 0; i < simVariables.Count; i++)
                    {
                        if(!variables.Any(pv => simVariables[i].EqualValueFuncs(pv)))
                        {
                            if (!variables.Any(pv => simVariables[i].FullName == pv.FullName)) { variables.Add(simVariables[i]); }
                        }
                    }
                }
            }
            return variables;
        }

        /// <summary>
        /// Every null variable hashes the same; otherwise the hash covers name, scalar, the three
        /// coefficients and unit, which drives the identity check and GetDistinctVariables.
        /// </summary>
        public override int GetHashCode() {  return this.IsNull ? Common.Utilities.GetHashCode(17, "Null", 1, 1, 1, 1) : Common.Utilities.GetHashCode(17, Name, BaseScalar, Multiplier, AddFloat, Power, UnitString); }

        internal bool EqualHashCodes(PostVariable another) { return this.GetHashCode() == another.GetHashCode(); }

        public override string ToString() { return this.FullName; }

        /// <summary>
        /// Restores the unserialized delegate, choosing the residual table for the subclass so
        /// GetValue reads residuals again.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (this is ResidualPostVariable) { getBaseScalarValue = CFDSimulation.GetScalarResidual[BaseScalar]; }
            else { getBaseScalarValue = CFDSimulation.GetScalarValue[BaseScalar]; }
        }

        /// <summary>
        /// Shared instance whose IsNull flag makes the rescale branch copy base values unchanged.
        /// </summary>
        internal static PostVariable NullVariable = new PostVariable() { IsNull = true };
    }

    [Serializable]
    class ResidualPostVariable : PostVariable
    {
        /// <summary>
        /// The base constructor first sets the delegate from the value table, then it is replaced
        /// here with the residual lookup; the unit comes from the unit table.
        /// </summary>
        internal ResidualPostVariable(TransportEquation e) : base(e.ThisScalar, 1.0f, 0.0f, 1.0f, e.Name + " Residual")
        {
            getBaseScalarValue = CFDSimulation.GetScalarResidual[BaseScalar];
        }

        /// <summary>
        /// Returns log10 of the absolute residual, so −0.001 gives −3; a zero residual returns 0
        /// instead of negative infinity.
        /// </summary>
        internal override float GetValue(CFDNode node)
        {
            float residual = getBaseScalarValue(node);
            if (residual < 0.0f) { residual = -residual; }
            if (residual != 0.0f) { return (float)Math.Log10(residual); }
            else { return 0.0f; }
        }

        /// <summary>
        /// Extremes are found by scanning every solver node through the log transform rather than
        /// using stored per-scalar extremes.
        /// </summary>
        internal override float GetMinValue(CFDSimulation simulation)
        {
            return simulation.Octree.SolverNodes.Min(n => GetValue(n));
        }

        internal override float GetMaxValue(CFDSimulation simulation)
        {
            return simulation.Octree.SolverNodes.Max(n => GetValue(n));
        }

        /// <summary>
        /// Seed 29 keeps a residual variable's hash apart from a plain variable with the same
        /// fields.
        /// </summary>
        public override int GetHashCode() { return Common.Utilities.GetHashCode(29, Name, BaseScalar, Multiplier, AddFloat, Power, UnitString); }

        /// <summary>
        /// Requires the other variable to be a residual as well; Power is not compared.
        /// </summary>
        internal override bool EqualValueFuncs(PostVariable another)
        {
            return (another is ResidualPostVariable  &&  this.BaseScalar == another.BaseScalar  &&  this.Multiplier == another.Multiplier  &&  this.AddFloat == another.AddFloat);
        }
    }
}
