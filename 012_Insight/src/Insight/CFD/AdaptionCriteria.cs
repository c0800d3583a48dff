/*
 * Adaption criteria decide, node by node, whether a chosen scalar is above a critical value, and
 * carry a cap on the adaption level. The base class looks up a value getter for its Scalar in
 * CFDSimulation.GetScalarValue. The gradient variant takes its critical value from a divide or
 * merge factor, which associated inflows may lower, and takes the scalar's bounds from the
 * simulation in SetFor. The value variant takes a fixed critical value and maximum level when it
 * is built.
 */
using System;
using System.Linq;
using Insight.Octrees;
using System.Windows;
using System.Security.Permissions;
using System.Collections.Generic;

namespace Insight.CFD
{
    [Serializable]
    public abstract class AdaptionCriterion
    {
        internal Scalar Scalar { get; set; }
        internal double CriticalValue { get; set; }
        internal int MaxLevel { get; set; }
        [NonSerialized]
        private Func<CFDNode, float> getValue;
        /// <summary>
        /// The delegate is not serialized, so after deserialization getValue is null and this
        /// getter looks it up again from Scalar on first use.
        /// </summary>
        internal Func<CFDNode, float> GetValue { get { if (getValue == null) { getValue = CFDSimulation.GetScalarValue[Scalar]; } return getValue; } set { getValue = value; } }

        internal AdaptionCriterion(Scalar s)
        {
            Scalar = s;
            GetValue = CFDSimulation.GetScalarValue[Scalar];
            // int.MaxValue leaves the level uncapped until a subclass or SetCriteria sets a cap.
            MaxLevel = int.MaxValue;
        }

        /// <summary>
        /// Does nothing by default; the gradient criterion overrides it to read value bounds from
        /// the simulation.
        /// </summary>
        internal virtual void SetFor(CFDSimulation simulation) { }

        /// <summary>
        /// The comparison is strict, so a node whose value equals CriticalValue does not pass.
        /// </summary>
        internal bool AboveCriticalValue(CFDNode node) { return GetValue(node) > CriticalValue; }
    }

    [Serializable]
    public class GradientAdaptionCriterion : AdaptionCriterion
    {
        internal float MinValue { get; set; }
        internal float MaxValue { get; set; }
        /// <summary>
        /// Range is zero when MaxValue equals MinValue, for example when every inlet node has the
        /// same value.
        /// </summary>
        internal float Range { get { return MaxValue - MinValue; } }
        internal float DivideFactor { get; set; }
        internal float MergeFactor { get; set; }
        internal float LengthNormalizationFactor { get; set; }
        internal bool ZeroGradientAtWall { get; set; }

        internal GradientAdaptionCriterion(Scalar s) : base(s) 
        {
            // Only the velocity scalars UMag, U, V and W get false; every other scalar gets a zero
            // wall gradient.
            this.ZeroGradientAtWall = !(this.Scalar == Scalar.UMag || this.Scalar == Scalar.U || this.Scalar == Scalar.V || this.Scalar == Scalar.W);
        }

        internal GradientAdaptionCriterion(Scalar s, CFDSettings settings) : this(s, settings.DivideFactor, settings.MergeFactor, settings.LengthNormalizationFactor) { }

        internal GradientAdaptionCriterion(Scalar s, float divideFactor, float mergeFactor, float lengthNormalizationFactor) : this(s)
        {
            this.DivideFactor = divideFactor;
            this.MergeFactor = mergeFactor;
            this.LengthNormalizationFactor = lengthNormalizationFactor;
        }

        internal void SetCriteria(CFDOctree octree, bool forDivide)
        {
            // Each call resets CriticalValue and MaxLevel. For example, DivideFactor 0.1 with one
            // associated inflow giving 0.05 ends with CriticalValue 0.05 and MaxLevel taken from
            // that inflow.
            double factor = forDivide ? DivideFactor : MergeFactor;
            this.CriticalValue = factor;
            this.MaxLevel = int.MaxValue;
            List<Inflow> inflows = octree.Settings.Inflows;
            if (inflows != null)
            {
                // Only inflows tied to this scalar count; if none are, CriticalValue stays at the
                // factor and MaxLevel stays uncapped.
                inflows = inflows.Where(i => i.AdaptionScalarIsAssociated(octree, this.Scalar)).ToList();
                if (inflows.Count > 0)
                {
                    // Math.Min lets inflows lower the critical value but never raise it.
                    this.CriticalValue = Math.Min(this.CriticalValue, inflows.Min(i => i.GetEquivalentDivideFactor(octree, this.Scalar, factor)));
                    this.MaxLevel = inflows.Min(i => i.GetMaxLevel(octree.Settings, true));
                }
            }
        }

        internal override void SetFor(CFDSimulation simulation)
        {
            List<CFDNode> inletNodes = new List<CFDNode>();
            foreach (BoundaryCondition bc in simulation.BoundaryConditions.Where(bc => bc is Inlet))
            {
                // Only external nodes of Inlet boundary conditions are gathered. They give the
                // bounds for most scalars, and Min or Max over an empty list throws
                // InvalidOperationException.
                inletNodes.AddRange(bc.BoundaryNodes.Where(bn => bn.Node.IsExternal).Select(bn => bn.Node));
            }

            ScalarField sf = simulation.GetScalarField(Scalar);


            if (Scalar == Scalar.P)
            {
                // Pressure bounds come from the whole field, not from the inlets.
                MinValue = sf.MinValue;
                MaxValue = sf.MaxValue;
            }
            else if (Scalar == Scalar.Passive)
            {
                this.MinValue = 0f;
                this.MaxValue = 1f;
            }
            else if (Scalar == Scalar.UMag)
            {
                this.MinValue = 0f;
                this.MaxValue = inletNodes.Max(n => this.GetValue(n));
            }
            else if (simulation.MultiComponentScalarAssignments != null && simulation.MultiComponentScalarAssignments.ContainsValue(Scalar))
            {
                // Takes the first fluid assigned to this scalar.
                Fluid fluid = simulation.MultiComponentScalarAssignments.First(kvp => kvp.Value == Scalar).Key;
                Reaction reaction = simulation.Settings.Reaction;
                if (reaction != null && (reaction.Products.Equals(fluid) || reaction.Oxidant.Equals(fluid)))
                {
                    // Products and oxidant of the reaction use fixed bounds of 0 to 1.
                    MinValue = 0f; MaxValue = 1f;
                }
                else
                {
                    this.MinValue = 0f;
                    this.MaxValue = inletNodes.Max(n => this.GetValue(n));
                }
            }
            else
            {
                // Other scalars span the lowest to the highest value seen at inlet nodes.
                MinValue = inletNodes.Min(n => GetValue(n));
                MaxValue = inletNodes.Max(n => GetValue(n));
            }
        }

        public override string ToString()
        {
            return "Gradient, " + CFDSimulation.ShortScalarNames[Scalar] + ", Divide Factor: " + DivideFactor.ToString() + ", Merge Factor: " + MergeFactor.ToString();
        }
    }

    [Serializable]
    public class ValueAdaptionCriterion : AdaptionCriterion
    {
        /// <summary>
        /// SetFor is not overridden, so these values stay as given.
        /// </summary>
        internal ValueAdaptionCriterion(Scalar s, float criticalValue, int maxLevel) : base(s)
        {
            this.CriticalValue = criticalValue;
            this.MaxLevel = maxLevel;
        }

        public override string ToString()
        {
            return "Value, " + CFDSimulation.ShortScalarNames[Scalar] + ", Value: " + this.CriticalValue.ToString() + ", Max Level: " + this.MaxLevel.ToString();
        }
    }
}
