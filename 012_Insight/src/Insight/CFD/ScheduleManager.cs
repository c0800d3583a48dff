/*
 * Holds a queue of solver work for one worker and decides the order and sharing of that work. Sort
 * moves independent work ahead of work that depends on another simulation. TakeWorkFrom moves
 * suitable items from another manager's queue into this one. Both pause the affected queues while
 * changing them and restart only the queues that were running before.
 */
using System.Collections.Generic;
using System.Linq;

namespace Insight.CFD
{
    /// <summary>
    /// A least-heavy-work strategy workload manager for the parallelisation of simulations in a system subject to device limitations.
    /// </summary>
    public class ScheduleManager : QueuedWorkManager<SolverWork>
    {
        internal bool FlaggedForRemoval { get; set; }

        /// <summary>
        /// Sorts the work list based on priority. Simulations with no dependencies are processed before those with existing dependencies.
        /// </summary>
        internal void Sort()
        {
            if (Queue.Count > 1)
            {
                // PauseQueue's result is used later so a queue that was already paused stays
                // paused.
                var paused = PauseQueue();

                var sortedQueue = new List<SolverWork>();

                if (CurrentWorkUnit != null)
                    sortedQueue.Add(CurrentWorkUnit);

                // The running unit goes first, then work without dependencies, then dependent
                // work, each in its existing order. With X running and a queue of [A dependent, B,
                // C dependent], the result is [X, B, A, C]. Distinct drops the second copy of X if
                // it was also queued.
                sortedQueue.AddRange(Queue.Where(sw => !sw.HasDependency));
                sortedQueue.AddRange(Queue.Where(sw => sw.HasDependency));

                sortedQueue = sortedQueue.Distinct().ToList();

                Queue = new Queue<SolverWork>(sortedQueue);

                if (!paused) RestartQueue();
            }
        }

        /// <summary>
        /// Gives each queued item its zero-based position as Index, in queue order.
        /// </summary>
        internal void IndexSolverWork()
        {
            var array = Queue.ToList();

            for (var i = 0; i < Queue.Count; i++)
            {
                array[i].Index = i;
            }
        }

        internal double WorkLoad()
        {
            return Queue.Count;
        }

        internal bool Contains(CFDSimulationWrapper wrapper)
        {
            return Queue.Any(sw => sw.Wrapper == wrapper);
        }

        internal bool TakeWorkFrom(ScheduleManager another, bool includeDependencies = false)
        {
            var previousPauseFlagThis = PauseQueueFlag;
            var previousPauseFlagAnother = another.PauseQueueFlag;

            if (!previousPauseFlagThis) PauseQueue();
            if (!previousPauseFlagAnother) another.PauseQueue();

            var available = another.Queue.ToList();
            var newWorkList = new List<SolverWork>();

            // The running unit and any work depending on it stay with the other manager.
            if (another.CurrentWorkUnit != null)
                available = available.Where(sw => sw != another.CurrentWorkUnit && sw.Dependency != another.CurrentWorkUnit.Wrapper).ToList();

            if (available.Count > 0)
            {
                // Preference goes to an item that another available item depends on; with
                // includeDependencies its dependents move with it.
                var dependency = available.FirstOrDefault(sw => available.Any(w => w.Dependency == sw.Wrapper));

                if (dependency != null)
                {
                    newWorkList.Add(dependency);

                    if (includeDependencies)
                        newWorkList.AddRange(available.Where(sw => sw.Dependency == dependency.Wrapper));
                }
                else
                {
                    // Otherwise the first item that is free to run is taken: no dependency, or its
                    // dependency complete. This can be null, which is why nulls are not counted
                    // below.
                    newWorkList.Add(available.FirstOrDefault(sw => !sw.HasDependency || sw.Dependency.IsComplete));
                }
            }

            if (newWorkList.Count(sw => sw != null) > 0)
            {
                another.RemoveItems(newWorkList, false);
                AddItems(newWorkList, false);
            }

            if (!previousPauseFlagThis) RestartQueue();
            if (!previousPauseFlagAnother) another.RestartQueue();

            return newWorkList.Count(sw => sw != null) > 0;
        }

        public override string ToString()
        {
            return Queue.Count + " in queue, " + (CurrentWorkUnit != null ? CurrentWorkUnit.Wrapper.SimulationName + " running" : "idle");
        }
    }
}
