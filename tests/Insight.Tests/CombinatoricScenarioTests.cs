using System.Collections.Generic;
using System.Runtime.Serialization;
using Detect3D;
using Insight.CFD;
using Insight.Risk;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The combinatoric analysis of a zone (Detect3D): the scenarios of detectors taken out of
    /// service, up to the chosen number at a time, each recalculated against the baseline.
    /// </summary>
    public class CombinatoricScenarioTests
    {
        [Fact]
        public void CombinationList_StartsWithTheBaselineThenEveryChoiceOfOneAndTwo()
        {
            // The generator is built by the analysis window from a zone; the list needs only the
            // detectors and the number of levels.
            var generator = (CombinatoricDataGenerator)FormatterServices.GetUninitializedObject(typeof(CombinatoricDataGenerator));
            generator.Detectors = new List<Detector> { null, null, null, null };
            generator.NumLevels = 2;

            var scenarios = generator.GenerateCombinationList();

            Assert.Equal(new[] { "", "0", "1", "2", "3", "0,1", "0,2", "0,3", "1,2", "1,3", "2,3" }, scenarios);
            // The window announces the same count before the run.
            Assert.Equal(scenarios.Count, Insight.Common.Utilities.SumOfBinomialCoefficients(4, 2));
        }
    }

    /// <summary>
    /// The risk scenarios of an inFlux project (Insight.Risk.ScenarioDefinition): a leak on a
    /// ventilation case, found again among the project's dispersion or fire simulations.
    /// </summary>
    public class RiskScenarioTests
    {
        static T Uninitialized<T>() => (T)FormatterServices.GetUninitializedObject(typeof(T));

        /// <summary>The HVAC case "Fans on" and a leak, with a run of the given kind on them.</summary>
        static T RunOnFansOn<T>() where T : InflowSimulation
        {
            var ventilation = Uninitialized<VentilationSimulation>();
            ventilation.SimulationName = "Fans on";
            ventilation.HVACProbability = new Probability(0.8);
            CFDProject.CurrentCFDProject.VentilationSimulations.Add(ventilation);
            var run = Uninitialized<T>();
            run.AssociatedVentilationSimulation = ventilation;
            run.Inflows = new List<Inflow> { Uninitialized<HighPressureLeak>() };
            return run;
        }

        [Fact]
        public void FireScenario_MatchesItsFireSimulationAndSetsItsWeighting()
        {
            using (new CurrentCFDProject())
            {
                var fire = RunOnFansOn<FireSimulation>();
                CFDProject.CurrentCFDProject.FireSimulations.Add(fire);
                var scenario = (ScenarioDefinition)fire;

                Assert.True(scenario.IsEquivalentTo(fire));
                var weighting = new ConsequenceWeighting(3);
                scenario.Consequence = weighting;
                Assert.Same(weighting, fire.Consequence);
            }
        }

        [Fact]
        public void HvacScenario_ReportsItsCrashedRunWhenTheProjectAlsoHasAWindSimulation()
        {
            using (new CurrentCFDProject())
            {
                var wind = Uninitialized<WindSimulation>();
                wind.WindSpeed = new Insight.Common.Units.Speed(5);
                CFDProject.CurrentCFDProject.VentilationSimulations.Add(wind);
                var dispersion = RunOnFansOn<InflowSimulation>();
                dispersion.Simulation = new CFDSimulation(dispersion) { Status = SimulationStatus.Crashed };
                CFDProject.CurrentCFDProject.InflowSimulations.Add(dispersion);
                var scenario = (ScenarioDefinition)dispersion;

                Assert.True(scenario.SimulationCrashed);
            }
        }
    }
}
