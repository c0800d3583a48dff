/*
 * Checks two gas radiation models and the fuel of a nested fluid mixture by calling the solver's
 * classes directly. The mixture test loads the fluid database first, because it looks up methane
 * and heptane by name there.
 */
using System.Collections.Generic;
using System.Linq;
using Insight.CFD;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// Gas radiation and the fuel of a fluid mixture as the solver takes them (the simulation
    /// that owns them needs the WPF program).
    /// </summary>
    public class CFDPhysicsTests
    {
        [Fact]
        public void JohanssonGas_InAPureAirCell_AbsorbsNothing()
        {
            // All of the first three arguments are zero here, and the result must be exactly zero,
            // not just small.
            Assert.Equal(0f, new Johansson(null).GetAbsorptionCoefficient(0f, 0f, 0f, 1000f, 1f));
        }

        [Fact]
        public void WaterVapourWithoutCarbonDioxide_Absorbs()
        {
            // Only the second argument is non-zero, so each model must give some absorption
            // without anything in the third.
            Assert.True(new Hottel(null).GetAbsorptionCoefficient(0f, 0.1f, 0f, 1000f, 1f) > 0);
            Assert.True(new Johansson(null).GetAbsorptionCoefficient(0f, 0.1f, 0f, 1000f, 1f) > 0);
        }

        [Fact]
        public void FuelOfAMixtureHoldingAMixture_HasItsShares()
        {
            // Loads the fluids before the lookups by name below; First throws if no fluid matches.
            FluidDatabase.InitializeDIPPRDatabase();
            var methane = FluidDatabase.StandardFluids.Fluids.First(f => f.Name == "METHANE");
            var heptane = FluidDatabase.StandardFluids.Fluids.First(f => f.Name.Contains("HEPTANE"));
            var fuel = new FluidMixture("Fuel", new List<Fluid> { methane, heptane }, new List<float> { 0.5f, 0.5f });
            var gas = new FluidMixture("Gas", new List<Fluid> { Fluid.N2, fuel }, new List<float> { 0.5f, 0.5f });

            var hydrocarbons = gas.GetHydrocarbons();

            // Each hydrocarbon is a quarter of the gas (0.5 × 0.5), yet both shares read 0.5, so
            // they are fractions of the hydrocarbons alone.
            Assert.Equal(new[] { 0.5f, 0.5f }, hydrocarbons.VolumeFractions.Select(vf => vf.Value));
        }
    }
}
