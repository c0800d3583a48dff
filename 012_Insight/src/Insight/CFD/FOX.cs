/*
 * Models soot as a single transported scalar: Solve runs the Soot transport equation, and that
 * equation's source callback reaches Soot, which fills each solver node's stencil. Soot splits the
 * solver nodes into partition ranges and processes them in parallel. For each node it takes the
 * fuel and oxidant mass fractions, the equivalence ratio and the temperature, and from these sets
 * the explicit source su and adds a sink to the diagonal coefficient ap.
 */
using Insight.Common;
using Insight.Octrees;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD {
    internal class FOX : SootModel {
        private const float Ta0 = 20000f;
        private const float Cs = 1.5f;
        private const float r = 3f;

        internal FOX(CFDSimulation simulation) : base(simulation) { }

        internal override void AddScalars() {
            this.NonTransportScalars = new System.Collections.Generic.List<Scalar>();
            this.TransportScalars = new System.Collections.Generic.List<Scalar>(1) { Scalar.Soot };
        }

        internal override void Solve() {
            this.Simulation.TransportEquations[Scalar.Soot].Solve();
        }

        internal override void SourceTerm(TransportEquation e) {
            this.Soot();
        }

        internal void Soot() {
            var cfdSettings = this.Simulation.Settings;
            var octree = this.Simulation.Octree;
            var reaction = cfdSettings.Reaction;
            var fuel = cfdSettings.Reaction.Fuel;
            var fluid = cfdSettings.Fluid;
            // Each task handles the half-open index range [Item1, Item2) and writes only to the
            // stencils of its own nodes.
            Parallel.ForEach(octree.SolverNodePartitioner, (partRange) => {
                float minPhi = 1.67f;
                float maxPhi = 3.0f;
                CFDNode node;
                float phi, fuelMassFraction, oxidizerMassFraction;
                for(int i = partRange.Item1; i < partRange.Item2; i++) {
                    node = octree.SolverNodes[i];
                    fuelMassFraction = fluid.GetMassFraction(node, reaction.Fuel);
                    oxidizerMassFraction = fluid.GetMassFraction(node, reaction.Oxidant);
                    phi = reaction.GetEquivalenceRatio(fuelMassFraction, oxidizerMassFraction);
                    // Formation happens only when phi falls in the rich window from 1.67 to 3.0.
                    // For example, phi = 2 gives 2^3 = 8, so su = 1.5 * 8 * p = 12p times
                    // exp(-20000/T); at T = 2000 the exponential is about 4.5e-5.
                    node.Stencil.su = Utilities.InRange(phi, minPhi, maxPhi) ? (float)(Cs * fluid.GetPartialPressure(node, reaction.Fuel, false) * Math.Pow(phi, r) * Math.Exp(-Ta0 / node.T.Value)) : 0.0f;
                    // This adds to ap rather than replacing it. The reaction rate is floored at
                    // 1e-6 and the fuel mass fraction at 1e-9, so a node with no fuel still gets a
                    // finite but very large coefficient.
                    node.Stencil.ap += (fuel.MolarMass) * Math.Max(node.r, 1.0E-6f) / Math.Max(fuelMassFraction, 1.0E-9f);
                }
                return;
            });
        }
    }
}
