/*
 * Models soot with two transported scalars, radical nuclei Sn and Soot, solved in a fixed order.
 * Solve first refreshes the combustion reaction rate, because both source routines read node.r. It
 * then solves Sn and after it Soot. Each equation calls SourceTerm back, which sends Sn to
 * RadicalNuclei and Soot to Soot. Both routines walk the solver nodes in parallel partitions and
 * write su and ap per node. Each sets su to a formation term and adds loss terms to ap. The soot
 * terms are driven by node.Xn.
 */
using Insight.Common;
using Insight.Octrees;
using System;
using System.Threading.Tasks;

/// <summary>
/// Define all Soot Models
/// </summary>
namespace Insight.CFD {
    /// <summary>
    /// Soot model by B. F. Magnussen.
    /// </summary>
    internal class Magnussen : SootModel {
        #region Constants
        internal const double NaMp = 3586.689941406250d;
        internal const double a = 100000d;
        internal const double Ta0 = 90000d;
        internal const double fMinusg = 100d;
        /// <summary>
        /// Book I, Chapter 7, p292.
        /// </summary>
        internal const double a0 = 22417000890368.0;
        internal const double b = 1.3432e7d;
        internal const double g0 = 167900d;
        #endregion Constants

        internal Magnussen(CFDSimulation simulation) : base(simulation) { }

        internal override void AddScalars() {
            this.NonTransportScalars = new System.Collections.Generic.List<Scalar>();
            this.TransportScalars = new System.Collections.Generic.List<Scalar>(2) { Scalar.Sn, Scalar.Soot };
        }

        internal override void Solve() {
            // This must run before the two transport solves so that the node.r values used in the
            // ap terms come from the current state.
            this.Simulation.CombustionModel.CalculateReactionRate(true);
            this.Simulation.TransportEquations[Scalar.Sn].Solve();
            this.Simulation.TransportEquations[Scalar.Soot].Solve();
        }

        internal override void SourceTerm(TransportEquation e) {
            // Any scalar other than Sn or Soot falls through, leaving its stencil unchanged.
            switch(e.ThisScalar) {
                case Scalar.Sn:
                    this.RadicalNuclei();
                    break;

                case Scalar.Soot:
                    this.Soot();
                    break;
            }
        }

        internal void RadicalNuclei() {
            CFDSettings cfdSettings = this.Simulation.Settings;
            CFDOctree octree = this.Simulation.Octree;
            cfdSettings.Reaction.Fuel.GetCH(out float C, out float H);
            // Carbon mass share of the fuel molecule, using 12.0107 as the atomic mass of carbon.
            // For example, C = 1 with a molar mass of 16.04 gives fc of about 0.749.
            float fc = C * 12.0107f / Simulation.Settings.Reaction.Fuel.MolarMass;
            var reaction = cfdSettings.Reaction;
            var fuel = cfdSettings.Reaction.Fuel;
            var fluid = cfdSettings.Fluid;
            Parallel.ForEach(octree.SolverNodePartitioner, (partRange) => {
                Func<CFDNode, float> GetFuelMassFraction = (n) => { return fluid.GetMassFraction(n, reaction.Fuel); };
                CFDNode node;
                double delta;
                float fuelMassFraction;
                for(int i = partRange.Item1; i < partRange.Item2; i++) {
                    node = octree.SolverNodes[i];
                    fuelMassFraction = GetFuelMassFraction(node);
                    // Spontaneous formation from fuel. At T = 2000, exp(-45) is about 2.9e-20, and
                    // a0 times that is about 6.4e-7, which is then scaled by fc, rho and the fuel
                    // mass fraction.
                    delta = a0 * fc * node.rho * fuelMassFraction * Math.Exp(-Ta0 / node.T);
                    // Branching term proportional to rho and the nuclei value Xn, added to the
                    // spontaneous formation term.
                    node.Stencil.su = (float)(delta + fMinusg * node.rho * node.Xn);
                    // The zones that do not have fuel in the upstream but should have radical nuclei by convection are solved by the upwind scheme.
                    if(fuelMassFraction < 1.0E-9f || node.r < 1.0E-6) { node.Stencil.su = 0.0f; }
                    // Loss of nuclei on soot particles scales with rho squared and the soot mass
                    // fraction. It enters the diagonal rather than su, so it scales with the
                    // solved value.
                    node.Stencil.ap += (float)(g0 * node.rho * node.YSoot * node.rho);
                    // Limit keeps the divisor at least 1e-9, so zero fuel yields a large finite
                    // coefficient instead of a division by zero.
                    node.Stencil.ap += (fuel.MolarMass) * node.r / Utilities.Limit(fuelMassFraction, 1.0E-9f, float.MaxValue);
                }
                return;
            });
        }

        /// <summary>
        /// Soot model, Eq. 39+40+41
        /// </summary>
        internal void Soot() {
            CFDSettings cfdSettings = this.Simulation.Settings;
            CFDOctree octree = this.Simulation.Octree;
            var reaction = cfdSettings.Reaction;
            var fuel = cfdSettings.Reaction.Fuel;
            var fluid = cfdSettings.Fluid;
            Parallel.ForEach(octree.SolverNodePartitioner, (partRange) => {
                CFDNode node;
                float fuelMassFraction;
                for(int i = partRange.Item1; i < partRange.Item2; i++) {
                    node = octree.SolverNodes[i];
                    // Read only for the ap term below. Unlike RadicalNuclei, su here has no fuel
                    // or reaction-rate cutoff.
                    fuelMassFraction = fluid.GetMassFraction(node, fuel);
                    // Soot formation, driven by the nuclei through NaMp * a * rho * Xn.
                    node.Stencil.su = (float)(NaMp * a * node.rho * node.Xn);
                    // Coagulation-type loss, NaMp * b * rho^2 * Xn, added to ap alongside the
                    // earlier contributions.
                    node.Stencil.ap += (float)(NaMp * b * node.rho * node.Xn * node.rho);
                    node.Stencil.ap += (fuel.MolarMass) * node.r / Utilities.Limit(fuelMassFraction, 1.0E-9f, float.MaxValue);
                }
                return ;
            });
        }
    }
}
