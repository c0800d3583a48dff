/*
 * Coordinates a set of simulation work queues: one primary ScheduleManager that receives new work,
 * and optional secondary managers that take work from it to run solvers side by side. Public calls
 * add, reorder, remove, start and stop work by finding the manager that holds each simulation,
 * under one shared lock. Manager events feed back into the scheduler, which re-raises property
 * changes for bound views, pulls unfinished dependencies to the front of a queue, and retires
 * flagged secondary managers. A five-second timer records memory snapshots that feed
 * per-simulation memory estimates. Serialization saves only the queued simulation IDs, and
 * CompleteDeserialization must run afterwards to rebuild the managers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;

namespace Insight.CFD
{
    [Serializable]
    public class SimulationScheduler : INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// Filled by GetObjectData and by the serialization constructor; CompleteDeserialization
        /// turns these IDs back into queued work and then clears the list.
        /// </summary>
        internal List<Guid> queuedSimulationIDs;
        /// <summary>
        /// Holds the deserialized AutoContinue value until CompleteDeserialization applies it to
        /// every manager.
        /// </summary>
        internal bool autoContinue;

        /// <summary>
        /// Guards the manager list and moves between managers. Monitor locks are re-entrant, so a
        /// method that holds this lock can call other methods that lock it again on the same
        /// thread.
        /// </summary>
        object managerLock = new object();
        /// <summary>
        /// Every newly added simulation goes here; secondary managers get work by taking it from
        /// this manager, and work returns here when they are removed or collapsed.
        /// </summary>
        private ScheduleManager primaryManager = new ScheduleManager();
        private ScheduleManager PrimaryManager
        {
            get { return primaryManager; }
            set { primaryManager = value; }
        }
        /// <summary>
        /// Extra managers that run work alongside the primary. AddManager adds entries;
        /// Manager_RemoveWhenEmpty and Collapse remove them.
        /// </summary>
        private List<ScheduleManager> secondaryManagers = new List<ScheduleManager>();
        private List<ScheduleManager> SecondaryManagers
        {
            get { return secondaryManagers; }
            set { secondaryManagers = value; }
        }

        public CFDSimulationWrapper CurrentSimulationWrapper
        {
            get
            {
                // Only the primary manager's current unit is reported, even when secondary
                // managers are also running work.
                if (PrimaryManager.CurrentWorkUnit != null)
                {
                    return PrimaryManager.CurrentWorkUnit.Wrapper;
                }
                return null;
            }
        }
        internal List<ScheduleManager> AllManagers
        {
            get
            {
                lock (managerLock)
                {
                    // A fresh list is built on each call, with the primary first, so callers can
                    // iterate it while secondary managers are added or removed.
                    var managers = new List<ScheduleManager>() { PrimaryManager };
                    managers.AddRange(SecondaryManagers);
                    return managers;
                }
            }
        }
        /// <summary>
        /// Flattens the queued items of every manager, the primary's first, keeping each queue's
        /// own order.
        /// </summary>
        internal List<SolverWork> AllWork => AllManagers.SelectMany(m => m.ObservableQueue).ToList();
        public ObservableCollection<SolverWork> ObservableSimulationSchedule
        {
            get
            {
                lock (managerLock)
                {
                    var allWork = AllWork;
                    // Builds a display order: the primary's current unit, then busy items, then
                    // items without a dependency, then everything else. Example: with current X
                    // and queue [A (has dependency), B, C (busy, no dependency)], the list becomes
                    // [X, C, B, C]. Distinct drops the repeated C, and Union appends A, giving [X,
                    // C, B, A].
                    var finalList = new List<SolverWork>();
                    if (PrimaryManager.CurrentWorkUnit != null)
                    {
                        finalList.Add(PrimaryManager.CurrentWorkUnit);
                    }
                    finalList.AddRange(allWork.Where(sw => sw.IsBusy));
                    finalList.AddRange(allWork.Where(sw => !sw.Wrapper.HasDependency));
                    finalList = finalList.Distinct().Union(allWork).ToList();
                    return new ObservableCollection<SolverWork>(finalList);
                }
            }
        }
        internal bool IsEmpty
        {
            get
            {
                // The count comes from the full display list, rebuilt on every read, so the
                // schedule counts as empty only when there are no queued items and no current
                // primary unit.
                return ObservableSimulationSchedule.Count == 0;
            }
        }
        /// <summary>
        /// While true, Manager_MaintainDependencies leaves queue heads alone.
        /// </summary>
        public bool ManualDependency { get; set; }
        public bool InProgress => AllManagers.Any(m => m.InProgress);
        public bool AutoContinue
        {
            get
            {
                // Read from the primary alone. The setter keeps all managers in step, and
                // AddManager copies this value into each new manager.
                return PrimaryManager.AutoContinue;
            }
            set
            {
                AllManagers.ForEach(m => m.AutoContinue = value);
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(AutoContinue));
            }
        }
        /// <summary>
        /// Counts managers rather than work items: each manager in progress counts once.
        /// </summary>
        public int NumRunning => AllManagers.Count(m => m.InProgress);
        public bool AutoAddManagers => false;
        /// <summary>
        /// ForceStop sets this only while work runs; it is cleared when the forced stop completes
        /// or when ForceRun is called.
        /// </summary>
        internal bool LockManagers { get; set; }

        public SimulationScheduler()
        {
            // At construction only the primary manager exists, so only its events are wired up.
            HookUpEvents();
        }

        private void HookUpEvents()
        {
            HookUpEvents(AllManagers);
        }

        private void HookUpEvents(ScheduleManager manager)
        {
            HookUpEvents(new List<ScheduleManager>() { manager });
        }
        private void HookUpEvents(List<ScheduleManager> managers)
        {
            // Every handler that UnHookEvents removes is removed here first, so hooking the same
            // manager again does not double those subscriptions.
            UnHookEvents(managers);
            managers.ForEach(m =>
            {
                m.WorkStarted += Manager_UpdateObservables;
                m.WorkCompleted += Manager_UpdateObservables;
                m.QueueChanged += Manager_UpdateObservables;
                m.QueueChanged += Manager_MaintainDependencies;
                m.QueueStopped += Manager_UpdateObservables;
                m.QueueEmpty += Manager_QueueEmpty;
                m.PropertyChanged += Manager_PropertyChanged;
            });
        }

        private void Manager_QueueEmpty(object sender, EventArgs e)
        {
            var manager = sender as ScheduleManager;
            if (manager != null)
            {
                lock (managerLock)
                {
                    // When a secondary manager runs dry, a timer tick runs at once instead of
                    // waiting up to five seconds, so its snapshot step happens immediately.
                    if (SecondaryManagers.Contains(manager))
                    {
                        Timer_Tick(null, null);
                    }
                    RefreshObserved();
                } 
            }
            // ScheduleEmpty is raised outside the lock, with a null sender and args, once the
            // whole display list, including the current unit, is empty.
            if (IsEmpty)
            {
                ScheduleEmpty?.Invoke(null, null);
            }
        }

        private void UnHookEvents(ScheduleManager manager)
        {
            UnHookEvents(new List<ScheduleManager>() { manager });
        }
        private void UnHookEvents(List<ScheduleManager> managers)
        {
            managers.ForEach(m =>
            {
                m.WorkStarted -= Manager_UpdateObservables;
                m.WorkCompleted -= Manager_UpdateObservables;
                m.QueueChanged -= Manager_UpdateObservables;
                m.QueueChanged -= Manager_MaintainDependencies;
                m.QueueStopped -= Manager_UpdateObservables;
                m.PropertyChanged -= Manager_PropertyChanged;
            });
        }

        /// <summary>
        /// Translates manager property names into the scheduler's own. A change of current unit or
        /// queue is reported under the scheduler's matching properties, and any other name is
        /// passed through unchanged.
        /// </summary>
        private void Manager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ScheduleManager.CurrentWorkUnit))
            {
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(CurrentSimulationWrapper));
            }
            else if (e.PropertyName == nameof(ScheduleManager.ObservableQueue))
            {
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ObservableSimulationSchedule));
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(IsEmpty));
            }
            else
            {
                NotifyPropertyChanged.Raise(PropertyChanged, this, e.PropertyName);
            }
        }

        public void Manager_UpdateObservables(object sender, EventArgs e)
        {
            RefreshObserved();
        }

        /// <summary>
        /// Keeps a queue's head runnable. When the first item depends on a simulation that is not
        /// complete, that dependency is moved to the top of the queue that holds it, or placed at
        /// the top of the primary queue if no queue holds it.
        /// </summary>
        public void Manager_MaintainDependencies(object sender, EventArgs e)
        {
            if (!ManualDependency)
            {
                var manager = sender as ScheduleManager;
                if (manager != null && manager.Queue.Count > 0)
                {
                    var wrapper = manager.ObservableQueue[0].Wrapper;
                    if (wrapper.HasDependency && !wrapper.Dependency.IsComplete)
                    {
                        AddToTopOfQueue(wrapper.Dependency, false);
                    }
                } 
            }
        }

        /// <summary>
        /// Only ForceStop attaches this handler, and it detaches itself on the first call, so it
        /// runs once per forced stop. If the stopped manager's last simulation is left Incomplete,
        /// it is marked Scheduled and put back at the top of that manager's queue so it can resume
        /// later.
        /// </summary>
        private void Manager_QueueStopped(object sender, EventArgs e)
        {
            lock (managerLock)
            {
                var manager = sender as ScheduleManager;
                if (manager != null)
                {
                    manager.QueueStopped -= Manager_QueueStopped;
                    if (manager.PreviousWorkUnit != null)
                    {
                        var wrapper = manager.PreviousWorkUnit.Wrapper;
                        if (wrapper.Simulation.Status.HasFlag(SimulationStatus.Incomplete))
                        {
                            wrapper.Simulation.SetStatus(SimulationStatus.Scheduled, true);
                            manager.AddItemToTop(new SolverWork(wrapper), true);
                        }
                    }
                }
                // Once no manager is still running, the scheduler-wide QueueStopped fires and the
                // LockManagers flag set by ForceStop is cleared.
                if (!InProgress)
                {
                    QueueStopped?.Invoke(this, null);
                    LockManagers = false;
                }
            }
        }

        /// <summary>
        /// Creates the timer once, with a five-second interval. The tick handler is attached only
        /// when InsightAppSetup.ThisProduct matches one product value; otherwise the timer ticks
        /// without doing anything. Start is called on every call.
        /// </summary>
        internal void StartTimer()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer
                {
                    Interval = new TimeSpan(0, 0, 5)
                };
                if (InsightAppSetup.ThisProduct == Products.ifxSolve)
                {
                    timer.Tick += Timer_Tick;
                } 
            }
            timer.Start();
        }

        private DispatcherTimer timer;
        [NonSerialized]
        Queue<MemorySnapshot> memorySnapshots = new Queue<MemorySnapshot>(100);
        [NonSerialized]
        double AverageVentilationMemoryUsage;
        [NonSerialized]
        double AverageDispersionMemoryUsage;

        private void Timer_Tick(object sender, EventArgs e)
        {
            // On every tick while any manager is running, a memory snapshot is recorded; the
            // solver-adding step also depends on AutoAddManagers.
            if (InProgress)
            {
                TakeMemorySnapshot();
                if (AutoAddManagers)
                {
                    TryAddSolver();
                }
            }
        }

        private void AddAnotherSolver()
        {
            lock (managerLock)
            {
                // Prefers reusing an idle, empty secondary manager that is not flagged for
                // removal. A new manager is created only when none exists, and it also takes work
                // from the primary.
                var manager = SecondaryManagers.FirstOrDefault(m => !m.FlaggedForRemoval && !m.InProgress && m.ObservableQueue.Count == 0);
                if (manager != null)
                {
                    TakeWorkFromPrimaryManager(manager);
                }
                else
                {
                    AddManager();
                }
            }
        }

        private void TakeMemorySnapshot(bool collectGC = false)
        {
            lock (managerLock)
            {
                if (memorySnapshots == null)
                {
                    memorySnapshots = new Queue<MemorySnapshot>(100);
                }
                // Snapshots are recorded only while the schedule has something in it.
                if (!IsEmpty)
                {
                    memorySnapshots.Enqueue(MemorySnapshot.Take(collectGC));
                } 
            }
        }

        internal void StopTimer()
        {
            timer?.Stop();
        }

        /// <summary>
        /// Raises every schedule-related property through RaiseFromUI, then asks the current
        /// project to refresh its simulation lists. This requires CFDProject.CurrentCFDProject to
        /// be set.
        /// </summary>
        public void RefreshObserved()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(ObservableSimulationSchedule));
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(CurrentSimulationWrapper));
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(IsEmpty));
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(InProgress));
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(NumRunning));
            CFDProject.CurrentCFDProject.NotifyPropertyChanged(nameof(CFDProject.AllSimulations));
            CFDProject.CurrentCFDProject.NotifyPropertyChanged(nameof(CFDProject.AllCompletedSimulations));
        }

        internal void AddToQueue(CFDSimulationWrapper wrapper, bool autoRun = true)
        {
            // Does nothing if the simulation is already in any manager's queue. Otherwise it is
            // marked Scheduled, the timer is started if needed, and the work goes to the primary
            // manager. The work either runs at once or is only queued, and wrapper.HasStarted is
            // passed through in both cases.
            lock (managerLock)
            {
                if (!IsInQueue(wrapper))
                {
                    wrapper.Simulation.SetStatus(SimulationStatus.Scheduled, true);
                    if (timer == null || !timer.IsEnabled)
                    {
                        StartTimer();
                    }
                    if (autoRun)
                    {
                        PrimaryManager.RunAsync(new SolverWork(wrapper), wrapper.HasStarted);
                    }
                    else
                    {
                        PrimaryManager.AddToQueue(new SolverWork(wrapper), wrapper.HasStarted);
                    } 
                }
            }
        }

        internal void AddToTopOfQueue(CFDSimulationWrapper wrapper, bool fireEvent = true)
        {
            // If a manager already holds the simulation, it is moved to the top of that manager's
            // queue. Otherwise it is marked Scheduled and inserted at the top of the primary
            // queue.
            lock (managerLock)
            {
                var manager = GetManagerContaining(wrapper);
                if (manager != null)
                {
                    manager.MoveItemToTop(manager.Queue.FirstOrDefault(sw => sw.Wrapper == wrapper), fireEvent);
                }
                else
                {
                    wrapper.Simulation.SetStatus(SimulationStatus.Scheduled, true);
                    PrimaryManager.AddItemToTop(new SolverWork(wrapper), fireEvent);
                }
            }
        }

        internal ScheduleManager GetManagerContaining(CFDSimulationWrapper wrapper)
        {
            // Returns the first manager whose queue contains the wrapper, checking the primary
            // before the secondaries, or null if none does.
            return AllManagers.FirstOrDefault(m => m.Contains(wrapper));
        }

        internal bool IsInQueue(CFDSimulationWrapper wrapper)
        {
            return GetManagerContaining(wrapper) != null;
        }

        internal bool RemoveFromQueue(CFDSimulationWrapper wrapper)
        {
            lock (managerLock)
            {
                var manager = GetManagerContaining(wrapper);
                if (manager != null)
                {
                    return manager.RemoveItem(manager.Queue.FirstOrDefault(sw => sw.Wrapper == wrapper), true);
                }
                return false;
            }
        }

        internal bool RemoveFromQueue(List<CFDSimulationWrapper> wrappers)
        {
            lock (managerLock)
            {
                // Each manager removes only the items it holds, and managers with no matches count
                // as success. The result is therefore false only if some manager's RemoveItems
                // reports failure.
                return ForAllManagers(m =>
                {
                    var work = m.Queue.Where(sw => wrappers.Contains(sw.Wrapper)).ToList();
                    if (work.Count > 0)
                    {
                        return m.RemoveItems(work);
                    }
                    return true;
                });
            }
        }

        internal void ForceRun()
        {
            // Managers are restarted only when none is running, but the timer is started and
            // LockManagers cleared in either case.
            if (!InProgress)
            {
                ForAllManagers(m => m.ForceRun());
            }
            if (timer == null || !timer.IsEnabled)
            {
                StartTimer();
            }
            LockManagers = false;
        }

        internal void ForceStop()
        {
            // Sets LockManagers only if work is running, then stops the timer. Each running
            // manager then gets the one-shot Manager_QueueStopped handler and ForceStop, and its
            // current simulation's controller is told to stop.
            if (InProgress)
            {
                LockManagers = true;
            }
            StopTimer();
            ForAllManagers(m =>
            {
                if (m.InProgress)
                {
                    m.QueueStopped += Manager_QueueStopped;
                    m.ForceStop = true;
                    if (m.CurrentWorkUnit != null)
                    {
                        m.CurrentWorkUnit.Wrapper.Simulation.Controller.StopSimulation = true;
                    }
                }
            });
        }

        internal bool MoveItemToTop(CFDSimulationWrapper wrapper, bool fireEvent = true)
        {
            // Returns false when the simulation is not queued. Otherwise the first matching work
            // item across all managers is moved.
            if (!IsInQueue(wrapper))
            {
                return false;
            }
            return MoveItemToTop(AllWork.First(sw => sw.Wrapper == wrapper), fireEvent);
        }

        internal bool MoveItemToTop(SolverWork item, bool fireEvent = true)
        {
            return MoveItemsToTop(new List<SolverWork>() { item }, fireEvent);
        }

        internal bool MoveItemsToTop(List<SolverWork> items, bool fireEvent = true)
        {
            return ForAllManagers(m =>
            {
                // Items are split by manager with Intersect, so each manager moves only the items
                // it holds; items that no manager holds are ignored.
                var intersect = items.Intersect(m.Queue).ToList();
                if (intersect.Count > 0)
                {
                    return m.MoveItemsToTop(intersect, fireEvent);
                }
                return true;
            });
        }

        internal bool MoveItems(List<SolverWork> items, bool up, bool fireEvent = true)
        {
            return ForAllManagers(m =>
            {
                var intersect = items.Intersect(m.Queue).ToList();
                if (intersect.Count > 0)
                {
                    return m.MoveItems(intersect, up, fireEvent);
                }
                return true;
            });
        }

        internal bool RemoveItems(List<SolverWork> items, bool fireEvent = true)
        {
            return ForAllManagers(m =>
            {
                if (items.Intersect(m.Queue).ToList().Count > 0)
                {
                    return m.RemoveItems(items.Intersect(m.Queue).ToList(), fireEvent);
                }
                return true;
            });
        }

        internal void ForAllManagers(Action<ScheduleManager> action)
        {
            // Runs the action on a snapshot of the managers while holding the lock.
            lock (managerLock)
            {
                AllManagers.ForEach(m => action(m));
            }
        }

        /// <summary>
        /// Unlike the Action overload, this one takes no lock itself; callers such as
        /// RemoveFromQueue take it. The &amp;= operator evaluates every action even after one
        /// returns false, so every manager is visited, and the result is true only if all succeed.
        /// </summary>
        internal bool ForAllManagers(Func<ScheduleManager, bool> action)
        {
            var success = true;
            AllManagers.ForEach(m => success &= action(m));
            return success;
        }

        /// <summary>
        /// Decides whether memory allows one more solver. It requires the product check, fewer
        /// running managers than half the logical processors, and more than five snapshots;
        /// otherwise it returns false. With 8 processors the limit is 4, so at most 3 may already
        /// be running.
        /// </summary>
        private bool CanAddAnotherManager()
        {
            lock (managerLock)
            {
                if (InsightAppSetup.ThisProduct == Products.ifxSolve)
                {
                    var maxSolvers = (int)(0.5 * Environment.ProcessorCount);
                    if (NumRunning < maxSolvers)
                    {
                        if (CFDProject.CurrentCFDProject.BaseMemorySnapshot == null)
                        {
                            // The first call with no base snapshot takes one with garbage
                            // collection, and every later estimate subtracts that snapshot's
                            // memory as the baseline.
                            CFDProject.CurrentCFDProject.BaseMemorySnapshot = MemorySnapshot.Take(true);
                        }
                        var baseUsage = CFDProject.CurrentCFDProject.BaseMemorySnapshot;
                        if (memorySnapshots != null && memorySnapshots.Count > 5)
                        {
                            // Snapshots are split by what was running at the time: ventilation
                            // only, dispersion only, or both.
                            var ventilationSnapshots = memorySnapshots.Where(ms => ms.NumVentilation > 0 && ms.NumDispersion == 0).ToList();
                            var dispersionSnapshots = memorySnapshots.Where(ms => ms.NumVentilation == 0 && ms.NumDispersion > 0).ToList();
                            var bothSnapshots = memorySnapshots.Where(ms => ms.NumVentilation > 0 && ms.NumDispersion > 0).ToList();
                            if (ventilationSnapshots.Count > 0)
                            {
                                double newAverage = ventilationSnapshots.Average(ms => (ms.MemoryUsage - baseUsage.MemoryUsage) / ms.NumVentilation);
                                // Per-simulation usage above the base is blended into the running
                                // average. The first estimate is taken whole, with weight 1, and
                                // later ones count half. Example: an average of 400 and a new
                                // value of 600 give 0.5 × 400 + 0.5 × 600 = 500.
                                double weight = AverageVentilationMemoryUsage == 0 ? 1.0 : 0.5;
                                AverageVentilationMemoryUsage = (1.0 - weight) * AverageVentilationMemoryUsage + weight * newAverage;
                            }
                            if (dispersionSnapshots.Count > 0)
                            {
                                double newAverage = dispersionSnapshots.Average(ms => (ms.MemoryUsage - baseUsage.MemoryUsage) / ms.NumDispersion);
                                double weight = AverageDispersionMemoryUsage == 0 ? 1.0 : 0.5;
                                AverageDispersionMemoryUsage = (1.0 - weight) * AverageDispersionMemoryUsage + weight * newAverage;
                            }
                            if (bothSnapshots.Count > 0)
                            {
                                if (AverageVentilationMemoryUsage > 0.0)
                                {
                                    // With a ventilation estimate, mixed snapshots give dispersion
                                    // usage: ventilation's share is subtracted and the rest
                                    // divided by the dispersion count, floored at the ventilation
                                    // average. The blend weight of 0.25 shrinks by mixed/(10 ×
                                    // dispersion-only) when dispersion-only snapshots exist.
                                    // Example: 2 mixed and 4 dispersion-only give 0.25 × 2/40 =
                                    // 0.0125.
                                    double newAverage = bothSnapshots.Average(ms => Math.Max((ms.MemoryUsage - ms.NumVentilation * AverageVentilationMemoryUsage - baseUsage.MemoryUsage) / ms.NumDispersion,
                                                                                             AverageVentilationMemoryUsage));
                                    double weight = AverageDispersionMemoryUsage == 0 ? 1.0 : 0.25;
                                    if (dispersionSnapshots.Count > 0)
                                    {
                                        weight *= bothSnapshots.Count / (10.0 * dispersionSnapshots.Count);
                                    }
                                    AverageDispersionMemoryUsage = (1.0 - weight) * AverageDispersionMemoryUsage + weight * newAverage;
                                }
                                else if (AverageDispersionMemoryUsage == 0.0)
                                {
                                    // With neither average known, each mixed snapshot's usage is
                                    // split with dispersion counted twice. Example: 1 ventilation,
                                    // 1 dispersion and 300 above base give ventilation 1 × 300/3 =
                                    // 100 and dispersion 2 × 1 × 300/3 = 200.
                                    const double ratio = 2.0; // Weighting of dispersion over ventilation usage
                                    AverageVentilationMemoryUsage = bothSnapshots.Average(ms => ms.NumVentilation * (ms.MemoryUsage - baseUsage.MemoryUsage)
                                                                                          / (ms.NumVentilation + ratio * ms.NumDispersion));
                                    AverageDispersionMemoryUsage = bothSnapshots.Average(ms => ratio * ms.NumDispersion * (ms.MemoryUsage - baseUsage.MemoryUsage)
                                                                                          / (ms.NumVentilation + ratio * ms.NumDispersion));
                                }
                            }
                            // True when any queued item that is not some manager's current unit is
                            // a wind or ventilation simulation.
                            bool anyVentilationRunning = AllWork.Except(AllManagers.Select(m => m.CurrentWorkUnit)).Any(sw => sw.Wrapper is WindSimulation || sw.Wrapper is VentilationSimulation);
                            // MaxValue means no usable estimate. If such an item is queued but
                            // there is no ventilation average yet, the method returns false.
                            double estimatedNextSimUsage = double.MaxValue;
                            if (anyVentilationRunning && AverageVentilationMemoryUsage > 0.0)
                            {
                                estimatedNextSimUsage = AverageVentilationMemoryUsage;
                            }
                            else if(!anyVentilationRunning)
                            {
                                // With none queued, the dispersion average is used, or twice the
                                // ventilation average if the dispersion average is unknown.
                                estimatedNextSimUsage = AverageDispersionMemoryUsage > 0.0 ? AverageDispersionMemoryUsage : 2.0 * AverageVentilationMemoryUsage;
                            }
                            if (estimatedNextSimUsage > 0.0 && estimatedNextSimUsage < double.MaxValue)
                            {
                                // Performance stats are refreshed first, then the estimate is
                                // doubled before the comparison. Example: an estimate of 500 needs
                                // more than 1000 available.
                                InsightAppSetup.Singleton.UpdatePerformanceStats();
                                estimatedNextSimUsage *= 2;
                                return estimatedNextSimUsage < InsightAppSetup.Singleton.AvailableMemory;
                            }
                        }
                    }
                }
                return false;
            }
        }

        internal int GetRecommendedNumPartitions()
        {
            if (NumRunning > 0)
            {
                // The total across solvers is the processor count times min(3, running), split
                // evenly, with integer division rounding down. With 8 processors: 1 running gives
                // 8, 2 give 8, 4 give 8 × 3/4 = 6, and none gives 8.
                return Environment.ProcessorCount * Math.Min(3, NumRunning) / NumRunning;
            }
            return Environment.ProcessorCount;
        }

        internal bool TryAddSolver()
        {
            return false;
        }

        internal bool TryStopSolver()
        {
            lock (managerLock)
            {
                // Flags the first running secondary manager that is not already flagged, and
                // force-stops it; Manager_RemoveWhenEmpty runs when its queue stops. Returns
                // whether such a manager was found.
                var manager = SecondaryManagers.FirstOrDefault(m => m.InProgress && !m.FlaggedForRemoval);
                if (manager != null)
                {
                    manager.FlaggedForRemoval = true;
                    manager.QueueStopped += Manager_RemoveWhenEmpty;
                    manager.ForceStop = true;
                    if (manager.CurrentWorkUnit != null)
                    {
                        manager.CurrentWorkUnit.Wrapper.Simulation.Controller.StopSimulation = true;
                    }
                }
                return manager != null;
            }
        }

        internal void AddManager(int numToAdd = 1)
        {
            lock (managerLock)
            {
                // Each new manager copies the current AutoContinue, is hooked up, and immediately
                // takes work from the primary, starting if it took any.
                for (var i = 0; i < numToAdd; i++)
                {
                    var manager = new ScheduleManager()
                    {
                        AutoContinue = AutoContinue
                    };
                    SecondaryManagers.Add(manager);
                    HookUpEvents(manager);
                    TakeWorkFromPrimaryManager(manager);
                }
            }
        }

        /// <summary>
        /// Hands a secondary manager's waiting work back to the primary, with both queues paused
        /// while items move. The manager's current unit stays, along with items whose Dependency is
        /// that unit's simulation, so they run after it. The manager is then dropped once its queue
        /// empties.
        /// </summary>
        internal void RemoveManager(ScheduleManager manager)
        {
            lock (managerLock)
            {
                if (manager != null)
                {
                    bool managerPaused = manager.PauseQueue();
                    bool primaryPaused = PrimaryManager.PauseQueue();
                    manager.FlaggedForRemoval = true;
                    var work = manager.Queue.Where(sw => sw != manager.CurrentWorkUnit && (manager.CurrentWorkUnit == null || sw.Dependency != manager.CurrentWorkUnit.Wrapper)).ToList();
                    PrimaryManager.AddItems(work);
                    manager.RemoveItems(work);
                    PrimaryManager.Sort();
                    manager.QueueEmpty += Manager_RemoveWhenEmpty;
                    // Each queue is restarted only when its PauseQueue call returned false.
                    if (!managerPaused)
                    {
                        manager.RestartQueue();
                    }
                    if (!primaryPaused)
                    {
                        PrimaryManager.RestartQueue();
                    }
                }
                RefreshObserved();
            }
        }

        /// <summary>
        /// Handles both QueueEmpty, attached by RemoveManager, and QueueStopped, attached by
        /// TryStopSolver. Any items still queued go back to the primary before the manager is
        /// dropped and unhooked.
        /// </summary>
        private void Manager_RemoveWhenEmpty(object sender, EventArgs e)
        {
            lock (managerLock)
            {
                var manager = sender as ScheduleManager;
                if (manager != null && manager.FlaggedForRemoval)
                {
                    PrimaryManager.AddItems(manager.Queue.ToList());
                    SecondaryManagers.Remove(manager);
                    UnHookEvents(manager);
                    manager.QueueEmpty -= Manager_RemoveWhenEmpty;
                }
                RefreshObserved();
            }
        }
        internal void TakeWorkFromPrimaryManager(ScheduleManager manager)
        {
            lock (managerLock)
            {
                // The manager is started with no new item only when it took some work; the refresh
                // happens either way.
                if (manager.TakeWorkFrom(PrimaryManager, false))
                {
                    manager.RunAsync(null, false);
                }
                RefreshObserved();
            }
        }

        /// <summary>
        /// Merges every manager's queued work into the primary and sorts it, then force-stops,
        /// unhooks and drops the secondaries. GetObjectData and OverrideQueue call this so that a
        /// single queue holds all work.
        /// </summary>
        internal void Collapse()
        {
            lock (managerLock)
            {
                PrimaryManager.Queue = new Queue<SolverWork>(AllWork);
                PrimaryManager.Sort();
                SecondaryManagers.ForEach(m => m.ForceStop = true);
                UnHookEvents(SecondaryManagers);
                SecondaryManagers = new List<ScheduleManager>();
                RefreshObserved();
            }
        }

        #region Serialization

        /// <summary>
        /// Stores only the queued simulation IDs and AutoContinue, under the keys the serialization
        /// constructor reads back. Collapsing first ensures that work held by secondary managers is
        /// included.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (AllManagers.Count > 1)
            {
                Collapse();
            }
            queuedSimulationIDs = PrimaryManager.Queue.Select(sw => sw.Wrapper.ID).ToList();
            info.AddValue("QueuedSimulationID", queuedSimulationIDs);
            info.AddValue("AutoContinue", AutoContinue);
        }

        /// <summary>
        /// Only restores the raw values; the managers are not rebuilt until CompleteDeserialization
        /// runs.
        /// </summary>
        internal SimulationScheduler(SerializationInfo info, StreamingContext context)
        {
            queuedSimulationIDs = (List<Guid>)info.GetValue("QueuedSimulationID", typeof(List<Guid>));
            autoContinue = info.GetBoolean("AutoContinue");
        }

        /// <summary>
        /// Must run after the project's simulations are loaded. Each saved ID is looked up in
        /// CFDProject.CurrentCFDProject.AllSimulations: unknown IDs are dropped, duplicates
        /// skipped, and found simulations marked Scheduled. Events are hooked only after the queue
        /// is filled. The ID list is cleared at the end, so this can run only once per
        /// deserialization.
        /// </summary>
        internal void CompleteDeserialization()
        {
            PrimaryManager = new ScheduleManager();
            SecondaryManagers = new List<ScheduleManager>();
            // The lock object is recreated too, replacing the one created during construction.
            managerLock = new object();
            var tempQueue = new List<SolverWork>(queuedSimulationIDs.Count);
            PrimaryManager.Queue = new Queue<SolverWork>(tempQueue);
            foreach (var id in queuedSimulationIDs)
            {
                var wrapper = CFDProject.CurrentCFDProject.AllSimulations.FirstOrDefault(sw => sw.ID == id);
                if (wrapper != null)
                {
                    if (!PrimaryManager.Queue.Any(w => w.Wrapper == wrapper))
                    {
                        PrimaryManager.AddToQueue(new SolverWork(wrapper), false);
                        if (!wrapper.Simulation.Status.HasFlag(SimulationStatus.Scheduled))
                        {
                            wrapper.Simulation.SetStatus(SimulationStatus.Scheduled, true);
                        }
                    }
                }
            }
            AutoContinue = autoContinue;
            ManualDependency = false;
            RefreshObserved();
            HookUpEvents();
            queuedSimulationIDs = null;
        }

        #endregion

        /// <summary>
        /// Replaces the schedule with the given simulations, in the given order. Simulations
        /// dropped from the old queue are removed from the schedule, nulls and duplicates are
        /// skipped, and AutoContinue carries over to the new primary manager. Dependency
        /// maintenance is off while the queue is rebuilt.
        /// </summary>
        internal void OverrideQueue(List<CFDSimulationWrapper> wrappers)
        {
            ManualDependency = true;
            if (AllManagers.Count > 1)
            {
                Collapse();
            }
            PrimaryManager.Queue.Select(sw => sw.Wrapper).Except(wrappers).ToList().ForEach(w => w.Simulation.RemoveFromSchedule());
            var currentAutoContinue = AutoContinue;
            PrimaryManager = new ScheduleManager();
            var tempQueue = new List<SolverWork>(wrappers.Count);
            PrimaryManager.Queue = new Queue<SolverWork>(tempQueue);
            foreach (var wrapper in wrappers)
            {
                if (wrapper != null && !PrimaryManager.Queue.Any(w => w.Wrapper == wrapper))
                {
                    PrimaryManager.AddToQueue(new SolverWork(wrapper), false);
                    if (!wrapper.Simulation.Status.HasFlag(SimulationStatus.Scheduled))
                    {
                        wrapper.Simulation.SetStatus(SimulationStatus.Scheduled, true);
                    }
                }
            }
            AutoContinue = currentAutoContinue;
            ManualDependency = false;
            RefreshObserved();
            HookUpEvents();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with a null sender and args when nothing is left in the schedule.
        /// </summary>
        public event EventHandler ScheduleEmpty;
        /// <summary>
        /// Raised once a forced stop has left no manager running.
        /// </summary>
        internal event EventHandler QueueStopped;
    }
}
