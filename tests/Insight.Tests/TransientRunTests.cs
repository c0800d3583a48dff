using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Insight.CFD;
using Insight.Common;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The status a transient run ends with (CFDSimulation.EvaluateFinalStatus, called when the
    /// time-step loop of Solve ends). The wrapper and its octree need the WPF program, so the
    /// simulation is set up as the loop leaves it.
    /// </summary>
    public class TransientRunTests
    {
        [Fact]
        public void RunThatDidAllItsSteps_EndsComplete()
        {
            FluidDatabase.InitializeDIPPRDatabase();
            var settings = new CFDSettings { TemporalDiscretization = TemporalDiscretization.FirstOrderImplicit, NumTimeSteps = 4, TimeStep = 0.5f, MaxTime = 100 };
            var wrapper = (WindSimulation)FormatterServices.GetUninitializedObject(typeof(WindSimulation));
            typeof(WindSimulation).GetField("settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wrapper, settings);
            var sim = new CFDSimulation(wrapper) { BoundaryConditions = new List<BoundaryCondition>(), NonTransportScalarFields = new List<ScalarField>() };
            // The loop ends with TimeStep one past the last step done (4 steps of 0.5 s).
            sim.TimeStep = 4;
            sim.CompletedTimeSteps = 3;
            sim.ElapsedTime = 2;

            typeof(CFDSimulation).GetMethod("EvaluateFinalStatus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sim, null);

            Assert.True(sim.Status.HasFlag(SimulationStatus.Complete));
            Assert.False(sim.Status.HasFlag(SimulationStatus.Incomplete));
        }

        [Fact]
        public void StepsNotYetSaved_StayUnsaved_WhenTheProjectFileCannotBeWritten()
        {
            var project = Project.Current;
            try
            {
                Project.Current = new InFlux.Project();
                // The project file's folder is gone (a removed drive, say), so no write succeeds.
                var wrapper = (WindSimulation)FormatterServices.GetUninitializedObject(typeof(WindSimulation));
                wrapper.ArchivePath = Path.Combine(Path.GetTempPath(), "no such folder", "run.ifx");
                var step = new SimulationRecord { TimeStep = 1, Time = 0.5f };
                var sim = new CFDSimulation(wrapper)
                {
                    SavedTimeData = new Dictionary<SimulationRecord, string>(),
                    UnsavedTransientData = new Dictionary<SimulationRecord, byte[]> { { step, Utilities.ObjectToByteArray("step data", true) } }
                };

                sim.SaveUnsavedTransientData();

                Assert.Empty(sim.SavedTimeData);
                Assert.NotNull(sim.UnsavedTransientData);
                Assert.True(sim.UnsavedTransientData.ContainsKey(step));
            }
            finally
            {
                Project.Current = project;
            }
        }
    }
}
