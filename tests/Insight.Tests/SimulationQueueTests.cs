/*
 * Drives a real SimulationScheduler over wind-run wrappers whose work actions are replaced by
 * recorders. Each test gets its own instance, so the scheduler and the release gate are new each
 * time. The constructor makes a new project current, and Dispose opens the gate, stops the timer
 * and restores the project. A recorder holds run "D" at the gate, so the test can change the queue
 * while D is running. The tests cover resume order, a stop during a run, block moves, and
 * overriding the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Insight.CFD;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The simulation queue (SimulationScheduler, one solver). The wrappers' solving needs the
    /// WPF program, so each queued run's work is replaced by a recorder.
    /// </summary>
    public class SimulationQueueTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the project in
        /// place before the test swaps it.
        /// </summary>
        private readonly Project project = Project.Current;
        private readonly SimulationScheduler scheduler = new SimulationScheduler();
        /// <summary>Lets the run "D" of a test finish.</summary>
        private readonly ManualResetEventSlim release = new ManualResetEventSlim();

        public SimulationQueueTests()
        {
            // The scheduler tells the current project that its lists changed.
            Project.Current = new InFlux.Project();
        }

        /// <summary>
        /// The gate is opened first, so a run still blocked in D can end; otherwise its
        /// release.Wait would never return after a failed test.
        /// </summary>
        public void Dispose()
        {
            release.Set();
            scheduler.StopTimer();
            Project.Current = project;
        }

        /// <summary>
        /// Skips the wrapper's constructor; only the name and a simulation holding the given status
        /// are set.
        /// </summary>
        private static WindSimulation Wind(string name, SimulationStatus status)
        {
            var wrapper = (WindSimulation)FormatterServices.GetUninitializedObject(typeof(WindSimulation));
            wrapper.SimulationName = name;
            wrapper.Simulation = new CFDSimulation(wrapper) { Status = status };
            return wrapper;
        }

        [Fact]
        public void RunResumedWhileAnotherRuns_GoesAheadOfTheWaitingOne()
        {
            var ran = new List<string>();
            var emptied = new ManualResetEventSlim();
            scheduler.ScheduleEmpty += (s, e) => emptied.Set();
            // Replaces a work item's action: it records the name under a lock, because runs finish
            // off the test thread, then holds D until release is set.
            void Record(SolverWork work) => work.DoWorkAction = _ =>
            {
                lock (ran) ran.Add(work.Wrapper.SimulationName);
                if (work.Wrapper.SimulationName == "D") release.Wait();
            };

            // D runs and E waits; C was stopped (started, incomplete) and is now resumed.
            scheduler.AddToQueue(Wind("D", SimulationStatus.None), false);
            // C, added later, uses the default for the second argument, unlike D and E.
            scheduler.AddToQueue(Wind("E", SimulationStatus.None), false);
            // The recorders are set before ForceRun, so D's run is already recorded.
            scheduler.AllWork.ForEach(Record);
            scheduler.ForceRun();
            // C carries Started and Incomplete together, the flags of a run that was stopped part
            // way.
            scheduler.AddToQueue(Wind("C", SimulationStatus.Started | SimulationStatus.Incomplete));
            // The order is snapshotted while D is still held, so C's place between running D and
            // waiting E is what the scheduler chose.
            var queue = scheduler.AllWork.Select(sw => sw.Wrapper.SimulationName).ToList();
            // With D blocked at the gate, the single solver cannot have started C yet, so its
            // recorder is set in time.
            Record(scheduler.AllWork.Single(sw => sw.Wrapper.SimulationName == "C"));
            release.Set();

            Assert.Equal(new[] { "D", "C", "E" }, queue);
            // The 10-second bound makes a hung queue fail the test instead of blocking the run.
            Assert.True(emptied.Wait(10000));
            Assert.Equal(new[] { "D", "C", "E" }, ran);
        }

        [Fact]
        public void RunThatFinishesAsTheQueueIsStopped_IsNotRunAgainOnResume()
        {
            var ran = new List<string>();
            var stopped = new ManualResetEventSlim();
            var emptied = new ManualResetEventSlim();
            scheduler.QueueStopped += (s, e) => stopped.Set();
            scheduler.ScheduleEmpty += (s, e) => emptied.Set();
            scheduler.AddToQueue(Wind("D", SimulationStatus.None), false);
            scheduler.AddToQueue(Wind("E", SimulationStatus.None), false);
            scheduler.AllWork.ForEach(work => work.DoWorkAction = _ =>
            {
                lock (ran) ran.Add(work.Wrapper.SimulationName);
                if (work.Wrapper.SimulationName == "D") release.Wait();
                // Marking the run Complete records that D finished its run despite the stop.
                work.Wrapper.Simulation.Status = SimulationStatus.Complete;
            });

            // D is stopped while it runs, but completes its run all the same.
            scheduler.ForceRun();
            // The stop arrives while D is held at release.Wait, so it lands mid-run.
            scheduler.ForceStop();
            release.Set();
            // Waiting for QueueStopped before ForceRun ensures the resume starts from a fully
            // stopped queue.
            Assert.True(stopped.Wait(10000));
            scheduler.ForceRun();

            Assert.True(emptied.Wait(10000));
            // D appears once: the resume went on to E without running D again.
            Assert.Equal(new[] { "D", "E" }, ran);
        }

        [Fact]
        public void BlockAlreadyAtTheTopOrBottom_KeepsItsOrderWhenMovedFurther()
        {
            foreach (var name in new[] { "A", "B", "C", "D" })
                scheduler.AddToQueue(Wind(name, SimulationStatus.None), false);
            // work keeps the items in the order added, A to D, for picking the blocks below.
            var work = scheduler.AllWork;

            // A and B are already first and are moved towards the top; the order must not change.
            scheduler.MoveItems(new List<SolverWork> { work[0], work[1] }, true);
            Assert.Equal(new[] { "A", "B", "C", "D" }, scheduler.AllWork.Select(sw => sw.Wrapper.SimulationName));

            // C and D are already last and are moved towards the bottom.
            scheduler.MoveItems(new List<SolverWork> { work[2], work[3] }, false);
            Assert.Equal(new[] { "A", "B", "C", "D" }, scheduler.AllWork.Select(sw => sw.Wrapper.SimulationName));
        }

        [Fact]
        public void OverriddenQueue_KeepsAutoContinueOn()
        {
            // AutoContinue is set before the override so the check after it shows the override
            // kept it.
            scheduler.AutoContinue = true;

            // The override replaces the queue with A and B in the order given.
            scheduler.OverrideQueue(new List<CFDSimulationWrapper> { Wind("A", SimulationStatus.None), Wind("B", SimulationStatus.None) });

            Assert.Equal(new[] { "A", "B" }, scheduler.AllWork.Select(sw => sw.Wrapper.SimulationName));
            Assert.True(scheduler.AutoContinue);
        }
    }
}
