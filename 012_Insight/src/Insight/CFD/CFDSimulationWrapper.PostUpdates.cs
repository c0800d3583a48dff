/*
 * Collects monitor and risk results for CFD simulations in two ways: by querying the monitor
 * database for stored per-simulation values, or by a background post-update that wakes each
 * simulation, recomputes its monitor and risk data and, for transient runs, replays saved time
 * steps. UpdateAllPostData picks the wrappers, shows progress when on the UI thread, and hands
 * them to postUpdate_DoWork. There a producer task feeds a bounded BlockingCollection that
 * Consumer tasks drain through PostProcessWrapper. The whole run shares one static
 * CancellationTokenSource, MasterCancelToken: the notification window's cancel button trips it,
 * the loops poll it, and postUpdate_RunWorkerCompleted disposes and replaces it.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.Risk;
using Insight.ViewModels;
using LogicNP.CryptoLicensing;
using Newtonsoft.Json;
using Monitor = Insight.CFD.PostProcessing.Monitor;
using Insight.Common.Units;
using Insight.Common.Interfaces;

#endregion

namespace Insight.CFD
{
    public abstract partial class CFDSimulationWrapper : IAnalysisObject, IUpToDate, ISerializable
    {
        #region Enumerations

        #endregion

        #region Fields

        private object octreeEntityLock = new object();
        /// <summary>
        /// Combined as leftBracket + a + join + b + rightBracket, these give text such as ('a',
        /// 'b'), for a parenthesised, quoted list entry.
        /// </summary>
        protected string leftBracket = "('";
        protected string rightBracket = "'),";
        protected string join = "', '";

        private SimulationState state = SimulationState.None;

        /// <summary>
        /// Starts signalled, so the first WaitOne in PostProcessWrapper returns at once; it blocks
        /// only while the event has been reset.
        /// </summary>
        internal ManualResetEvent StateTransitionSignal = new ManualResetEvent(true);

        private string simulationName = "";
        private Guid id = Guid.NewGuid();
        private bool? visible = false;
        private bool isUpToDate = true;
        protected List<Inflow> inflows = new List<Inflow>();
        private StickyNoteCollection stickyNotes = new StickyNoteCollection();
        /// <summary>
        /// White at alpha 100 of 255, so the colour is semi-transparent.
        /// </summary>
        private System.Drawing.Color octreeColor = System.Drawing.Color.FromArgb(100, System.Drawing.Color.White);
        protected BoundingBox domain = new BoundingBox();
        private LengthPoint3D domainSize = new LengthPoint3D();
        protected Temperature ambientTemperature = new Temperature(283.15, TemperatureUnit.centigrade, 2);
        private string message = "";
        private bool archivePathFound = true;
        private DateTime timeCreated = DateTime.UtcNow;
        /// <summary>
        /// Stamped once at construction with the UTC time of creation.
        /// </summary>
        private string solverNotes = "Created on " + DateTime.UtcNow;
        private bool requiresResizing = true;

        #endregion Fields

        #region Events
        /// <summary>
        /// The field target keeps the compiler-generated delegate fields out of serialization, so
        /// subscribers are not written with the simulation.
        /// </summary>
        [field: NonSerialized]
        internal event EventHandler PreInitializationComplete;
        [field: NonSerialized]
        internal event EventHandler BoundaryConditionsSet;
        [field: NonSerialized]
        internal event EventHandler InitialConditionsSet;
        [field: NonSerialized]
        internal event EventHandler InitializationComplete;
        /// <summary>
        /// Static, so one subscription hears the end of every post-update run;
        /// postUpdate_RunWorkerCompleted raises it with the run's result as the sender.
        /// </summary>
        [field: NonSerialized]
        internal static event EventHandler AllPostUpdateComplete;
        [field: NonSerialized]
        internal event EventHandler       StateChanged;
        #endregion Events

        /// <summary>
        /// Only derived simulation types can construct the wrapper.
        /// </summary>
        protected CFDSimulationWrapper()
        {
        }

        #region Methods

        #region CustomGasClouds

        /// <summary>
        /// Gets maxes for custom gas clouds.
        /// </summary>
        internal static float?[,] GetAllCustomDataMax(List<CFDSimulationWrapper> wrappers, MonitorRegion region)
        {
            // Rows follow the order of wrappers and columns the order of CustomGasClouds. Cells
            // stay null when there are no wrappers, no custom clouds or no region, when a
            // simulation has no matching row, or when its maximum is NULL.
            var result = new float?[wrappers.Count, CFDProject.CurrentCFDProject.CustomGasClouds.Count];
            if (wrappers.Count > 0 && CFDProject.CurrentCFDProject.CustomGasClouds.Count > 0 && region != null)
            {
                using (SQLiteConnection conn2 = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    conn2.Open();

                    // Item1 is used as a lookup from the simulation column value to the wrapper's
                    // index in wrappers, and Item2 as the ID list for the IN clause.
                    var map       = GetMap(wrappers);
                    var mapToDict = map.Item1;
                    var ids = map.Item2;

                    var dataTableName = Monitor.GetMonitorDataTableName(region);


                    // Each cloud's AddColumnToDb runs before the SELECT below names that cloud's
                    // column.
                    CFDProject.CurrentCFDProject.CustomGasClouds.ToList().ForEach(c => c.AddColumnToDb());

                    List<string> customGasClouds = CFDProject.CurrentCFDProject.CustomGasClouds
                        .Select(c => "MAX(" + c.DbColumnName() + ")")
                        .ToList();

                    string customGasCloudsAlias = string.Join(",",
                        customGasClouds);

                    string simCondition = "simulation IN(" + string.Join(",", ids ) + ")";

                    string monitorCondition = "monitor = " + region.GetMonitorDbID();

                    var conditions = Utilities.ChainSQLConditions(monitorCondition,
                        simCondition);

                    // One row comes back per simulation: its ID followed by one MAX per custom
                    // cloud, in CustomGasClouds order. With two clouds the select list is
                    // simulation, MAX(first), MAX(second).
                    using (SQLiteDataReader monitorsTable = new SQLiteCommand("SELECT simulation, " +
                                                                              customGasCloudsAlias +
                                                                                " FROM " + dataTableName + " WHERE " +
                                                                                conditions + " GROUP BY simulation", conn2).ExecuteReader())
                    {
                        while (monitorsTable.HasRows && monitorsTable.Read())
                        {
                            var index = mapToDict[monitorsTable.GetInt32(0)];
                            
                            for (var i = 0; i < CFDProject.CurrentCFDProject.CustomGasClouds.Count; i++)
                            {
                                if (!monitorsTable.IsDBNull(i + 1))
                                {
                                    // Ordinal 0 holds the simulation ID, so cloud i sits at
                                    // ordinal i + 1.
                                    result[index, i] = monitorsTable.ParseSQLFloat(i+1);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        #endregion CustomGasClouds

        #region Dispersion (data exploration)

        /// <summary>
        /// Returns, for each wrapper with data in the region, a rows-by-columns array. Column 0 is
        /// time, columns 1 to 7 are the fixed values in valueColumnString order, and one column per
        /// custom cloud follows. Steady cases and transient cases without saved time data get a
        /// single row; other transient cases get one row per stored transient record, in time
        /// order.
        /// </summary>
        internal static Dictionary<CFDSimulationWrapper, float?[,]> GetAllDispersionData(List<CFDSimulationWrapper> wrappers, MonitorRegion region)
        {
            Dictionary<CFDSimulationWrapper, float?[,]> result = new Dictionary<CFDSimulationWrapper, float?[,]>(wrappers.Count);
            
            if (wrappers.Count > 0 && region != null && wrappers.Count > 0 && region != null)
            {
                using (SQLiteConnection conn2 = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    conn2.Open();
                    var map = GetMap(wrappers);
                    var mapToDict = map.Item1;
                    var ids = map.Item2;

                    // Tracks which wrapper the buffered transient rows belong to; rows arrive
                    // grouped by simulation because the query orders by simulation, then time.
                    CFDSimulationWrapper previousWrapper = null;
                    {
                        List<string> customGasClouds = CFDProject.CurrentCFDProject.CustomGasClouds
                            .Select(c => c.DbColumnName())
                            .ToList();

                        string dataTableName = Monitor.GetMonitorDataTableName(region);

                        string simCondition = "simulation IN(" + string.Join(",", ids) + ")";

                        string monitorCondition = "monitor = " + region.GetMonitorDbID();
                        
                        var valueColumnString = "volumeLFL100, volumeLFLUFL, ESVLFL100, ESVLFLUFL, massLFL100, massLFLUFL, Q9"; //default columns saved first; custom ones after

                        string customGasCloudsAlias = string.Join(",",
                            customGasClouds);

                        // One time column, seven fixed value columns, then the custom clouds. With
                        // two custom clouds this is 10, so reader ordinals 2 to 11 are read.
                        int totalColumns = 8 + CFDProject.CurrentCFDProject.CustomGasClouds.Count;

                    SQLiteCommand cmd = new SQLiteCommand("SELECT simulation, transient, time, " +
                                                                              valueColumnString +
                                                                              (!string.IsNullOrEmpty(customGasCloudsAlias) ? "," + customGasCloudsAlias : "") + " FROM MonitorRegionData WHERE " + Utilities.ChainSQLConditions(monitorCondition,
                                                                                  simCondition) + " ORDER BY simulation, time", conn2);

                    // Buffers one float?[] per transient row for the wrapper currently being read.
                    List<float?[]> steadySubvalues = new List<float?[]>(200);

                    using (SQLiteDataReader tableData = cmd.ExecuteReader())
                    {
                        while (tableData.HasRows && tableData.Read())
                        {
                            var index = mapToDict[tableData.GetInt32(0)];
                            CFDSimulationWrapper wrapper = wrappers[index];

                            // A new simulation ID means the previous wrapper's rows are complete,
                            // so they are flattened into a 2D array and stored before the buffer
                            // is reset.
                            if (wrapper != previousWrapper)
                            {
                                // The ContainsKey check skips wrappers already stored through the
                                // single-row branch.
                                if (previousWrapper != null &&
                                    !result.ContainsKey(previousWrapper) &&
                                    steadySubvalues.Count > 0)
                                {
                                    float?[,] stdValues2D = new float?[steadySubvalues.Count, totalColumns];
                                    for (int i = 0; i < steadySubvalues.Count; i++)
                                    {
                                        for (int j = 0; j < totalColumns; j++)
                                        {
                                            stdValues2D[i, j] = steadySubvalues[i][j];
                                        }
                                    }
                                    result.Add(previousWrapper, stdValues2D);
                                }
                                steadySubvalues = new List<float?[]>(200);
                                previousWrapper = wrapper;
                            }

                            if (wrapper.Simulation.IsSteady || !wrapper.Simulation.HasSavedTimeData)
                            {
                                // Steady and non-saved time data cases
                                var values = new float?[1, totalColumns];

                                for (int i = 0; i < totalColumns; i++)
                                {
                                    // handles missing cells (i.e., from custom products, or old cases)
                                    if (!tableData.IsDBNull(i + 2))
                                    {
                                        values[0, i] = tableData.ParseSQLFloat(i + 2);
                                    }
                                }

                                // For a transient case without saved time data, the stored time is
                                // overwritten with the run's MaxTime, so the single row is
                                // labelled with the end time.
                                if (wrapper.Simulation.IsTransient)
                                {
                                    values[0, 0] = wrapper.Settings.MaxTime; //replace time
                                }
                                result.Add(wrapper, values);
                            }
                            else
                            {
                                // Column 1 flags transient rows; rows where it is false are not
                                // buffered for time-resolved cases.
                                if (tableData.GetBoolean(1))
                                {
                                    var values = new float?[totalColumns];

                                    for (int i = 0; i < totalColumns; i++)
                                    {
                                        // handles missing cells (i.e., from custom products, or old cases)
                                        if (!tableData.IsDBNull(i + 2))
                                        {
                                            values[i] = tableData.ParseSQLFloat(i + 2);
                                        }
                                    }
                                    steadySubvalues.Add(values);
                                }
                            }
                        }
                    }
                        // The last simulation in the result set never sees an ID change, so its
                        // buffered rows are flushed here after the reader closes.
                        if (previousWrapper != null &&
                            !result.ContainsKey(previousWrapper) && steadySubvalues.Count > 0)
                        {
                            float?[,] stdValues2D = new float?[steadySubvalues.Count, totalColumns];
                            for (int i = 0; i < steadySubvalues.Count; i++)
                            {
                                for (int j = 0; j < totalColumns; j++)
                                {
                                    stdValues2D[i, j] = steadySubvalues[i][j];
                                }
                            }
                            result.Add(previousWrapper, stdValues2D);
                        }
                    }
                }
            }
            return result;
        }
        #endregion Dispersion


        /// <summary>
        /// Union drops wrappers listed by both monitors and risk analyses and keeps the monitor
        /// list first.
        /// </summary>
        internal static List<CFDSimulationWrapper> GetAllRequiringUpdates()
        {
            List<CFDSimulationWrapper> requiringUpdate = Monitor.GetAllRequiringUpdates();

            requiringUpdate = requiringUpdate.Union(RiskAnalysis.GetAllRequiringUpdates()).ToList();

            return requiringUpdate;
        }

        #region Post Updates
        private static readonly object postUpdateLock = new object();
        private static readonly object consumerLock = new object();
        /// <summary>
        /// Shared by every task of one run; UpdateAllPostData creates a fresh one at the start and
        /// postUpdate_RunWorkerCompleted disposes and replaces it at the end.
        /// </summary>
        internal static CancellationTokenSource MasterCancelToken = new CancellationTokenSource();
        /// <summary>
        /// Set true when a run starts and false at the end of postUpdate_DoWork, before the
        /// completion handler runs.
        /// </summary>
        internal static bool UpdatingPostData = false;
        /// <summary>
        /// Runs the same pipeline as UpdateAllPostData for this simulation alone.
        /// </summary>
        internal void UpdatePostData(Window caller = null, bool silent = false)
        {
            var simulations = new List<CFDSimulationWrapper>(1) {this};
            UpdateAllPostData(simulations, caller, silent);
        }
        /// <summary>
        /// A null list means every simulation that monitors or risk analyses report as needing
        /// updates; either way, wrappers that cannot access their data are dropped.
        /// </summary>
        internal static void UpdateAllPostData(List<CFDSimulationWrapper> wrappers = null, Window caller = null, bool silent = false)
        {
            if (wrappers == null)
            {
                wrappers = GetAllRequiringUpdates();
            }

            wrappers = wrappers.Where(w => w.CanAccessData).ToList();

            // MainWindow is read only on the UI thread, so elsewhere caller stays null.
            if (caller == null && InsightApp.ThisIsUIThread())
            {
                caller = Application.Current.MainWindow;
            }

            MasterCancelToken = new CancellationTokenSource();
            UpdatingPostData  = true;

            // On the UI thread the work runs on a BackgroundWorker, so the window stays
            // responsive, and its RunWorkerCompleted handler comes back on the UI thread.
            if (InsightApp.ThisIsUIThread())
            {
                if (!silent)
                {
                    // With simulations to process, the bar counts them, e.g. 0/3. With none, only
                    // congestion and status evaluation run, so the bar is indeterminate.
                    if (wrappers.Count > 0)
                    {
                        InsightApp.Current.NewNotificationWindow("Data Update",
                                         "Updating Simulations...",
                                         caller, true, false);

                        InsightApp.Current.NotificationWindow.SetProgressBar(0, "0/" + wrappers.Count);
                    }
                    else
                    {
                        InsightApp.Current.NewNotificationWindow(
                                         "Data Update",
                                         "Updating Project Data...",
                                         caller, true, false);
                        InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                    }

                    // Unsubscribed again in postUpdate_RunWorkerCompleted, so repeated runs do not
                    // stack handlers.
                    InsightApp.Current.NotificationWindow.CancelButtonClick += PostDataNotificationWindow_CancelButtonClick;
                }

                var postUpdate = new BackgroundWorker();
                postUpdate.DoWork             += postUpdate_DoWork;
                postUpdate.RunWorkerCompleted += postUpdate_RunWorkerCompleted;
                postUpdate.RunWorkerAsync(new object[] {wrappers, silent});
            }
            else
            {
                // Off the UI thread the work runs synchronously and the completion handler gets
                // null args, so AllPostUpdateComplete receives a null result.
                postUpdate_DoWork(null, new DoWorkEventArgs(new object[] { wrappers, silent }));
                postUpdate_RunWorkerCompleted(null, null);
            }
        }

        /// <summary>
        /// Waits for any pending state transition and wakes the simulation for post-processing if
        /// needed. It then updates monitor and risk data with the state locked, restores Sleep or
        /// Archive, and finally processes saved transient times. Returns the estimated memory per
        /// awake simulation, or 0 if the wrapper could not be woken.
        /// </summary>
        private static long PostProcessWrapper(CFDSimulationWrapper wrapper, bool silent)
        {
            long estimatedSimMemoryUsed = 0;
            wrapper.StateTransitionSignal.WaitOne();
            SimulationState originalState = wrapper.State;

            if (!wrapper.IsAwake)
            {
                wrapper.SetState(SimulationState.AwakeForPost);
            }

            if (wrapper.IsAwake)
            {
                // The previous LockState value is restored afterwards rather than set to false, so
                // a lock that was already set survives.
                var oldValue = wrapper.LockState;
                wrapper.LockState = true;

                lock (postUpdateLock)
                {
                    var newMemorySnapshot = MemorySnapshot.Take();
                    var oldMemory = CFDProject.CurrentCFDProject.BaseMemorySnapshot != null
                        ? CFDProject.CurrentCFDProject.BaseMemorySnapshot.MemoryUsage
                        : 0;
                    // Memory above the project's base snapshot is split evenly over the awake
                    // simulations: 3000 now, 1000 at base and 4 awake gives 500.
                    estimatedSimMemoryUsed =
                        (newMemorySnapshot.MemoryUsage - oldMemory) /
                        CFDProject.CurrentCFDProject.AllSimulations.Count(w => w.IsAwake);

                    // Transient monitors are left out here and handled after the state is
                    // restored.
                    wrapper.UpdateAllMonitorData(false);
                    wrapper.UpdateAllRiskData();
                }

                wrapper.LockState = oldValue;
            }

            // Only Sleep and Archive are restored; a wrapper that was already awake stays awake.
            if (originalState == SimulationState.Sleep)
            {
                wrapper.SetState(originalState);
            }
            else if (originalState == SimulationState.Archive)
            {
                wrapper.ArchiveWithoutSaving();
            }

            // Runs outside postUpdateLock; UpdateAllTransientMonitorData takes that lock for each
            // time step.
            if (wrapper.Simulation.IsTransient)
            {
                wrapper.UpdateTransientMonitorData(silent);
            }

            return estimatedSimMemoryUsed;
        }

        /// <summary>
        /// Runs on a consumer task and takes wrappers until the producer calls CompleteAdding or
        /// MasterCancelToken is cancelled. Cancellation surfaces as OperationCanceledException,
        /// which ends the loop quietly.
        /// </summary>
        private static void Consumer(BlockingCollection<CFDSimulationWrapper> producer, Task[] consumers, List<CFDSimulationWrapper> wrappers, bool silent)
        {
            try
            {
                foreach (CFDSimulationWrapper wrapper in producer.GetConsumingEnumerable(MasterCancelToken.Token))
                {
                    if (MasterCancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // The position in the original list drives progress, so with 5 wrappers the
                    // third one (i = 2) reports 60% and 3/5.
                    int i = wrappers.IndexOf(wrapper);

                    // Counts running consumers so the message can read, for example, "Acquiring
                    // data for X + 2 others".
                    int numRunning = consumers.Count(c => c.Status == TaskStatus.Running);

                    if (!silent)
                    {
                        lock (consumerLock)
                        {
                            InsightApp.InUIThread(() =>
                            {
                                if(InsightApp.Current.NotificationWindow != null)
                                {
                                    double current = ((i + 1) * 100.0) / wrappers.Count;
                                    // A notification the user has closed is reopened so progress
                                    // keeps showing.
                                    if (InsightApp.Current.NotificationWindow.IsClosed)
                                    {
                                        InsightApp.Current.NewNotificationWindow("Data Update",
                                                "Acquiring data for " + wrapper.SimulationName +
                                                (numRunning > 1
                                                ? " + " + (numRunning - 1) + " other"
                                                + (numRunning > 2 ? "s" : "")
                                                : ""), null, false, true);
                                    }
                                    // Progress only moves forward; a consumer that finishes an
                                    // earlier index after a later one leaves the bar unchanged.
                                    if (current > InsightApp.Current.NotificationWindow.ProgressBar.Value)
                                    {
                                        InsightApp.Current.NotificationWindow.UpdateText(
                                            "Acquiring data for " + wrapper.SimulationName +
                                            (numRunning > 1
                                                ? " + " + (numRunning - 1) + " other"
                                                  + (numRunning > 2 ? "s" : "")
                                                : ""));

                                        InsightApp.Current.NotificationWindow.SetProgressBar(current, (i + 1) + "/" + wrappers.Count);
                                    }
                                }
                            });
                        }
                    }

                    long memEstimate = PostProcessWrapper(wrapper, silent);
                    // After each wrapper, one more unstarted consumer may be started. This needs
                    // no consumer to have finished yet, and twice this wrapper's memory estimate
                    // must be positive and below AvailableMemory minus 1000. With numConsumers at
                    // 1, the only task is already running, so none is found.
                    lock (consumerLock)
                    {
                        //safe to spawn a new one?  check to see if there's another one waiting to be spun up
                        Task unspawnedTask = consumers.FirstOrDefault(c => c.Status != TaskStatus.Running && !c.IsCompleted);

                        var newLoopPossible = consumers.Any(c => c.IsCompleted);
                        if (unspawnedTask != null && !newLoopPossible && !MasterCancelToken.IsCancellationRequested)
                            {
                                var canAfford = 2 * memEstimate;
                            
                            if (canAfford > 0 && canAfford < (InsightAppSetup.Singleton.AvailableMemory - 1000f))
                                {
                                    unspawnedTask.Start(); //an extra thread to consume
                                }
                            }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }


        /// <summary>
        /// Unpacks the wrappers and the silent flag and recomputes congestion where regions need
        /// it. It then sends the wrappers through the producer-consumer pipeline and re-evaluates
        /// monitor and risk status. Result is true only when the run was not cancelled and some
        /// data changed.
        /// </summary>
        private static void postUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args                   = (object[])e.Argument;
            var wrappers                   = (List<CFDSimulationWrapper>) args[0];
            bool silent = (bool)args[1];

            bool dataChanged = false;
            if (MonitorRegion.AnyRequireCongestionCalculation())
            {
                MonitorRegion.RequiringCongestionCalculation().ForEach(m => m.CalculateCongestion());
                dataChanged = true;
            }

            if (wrappers.Count > 0)
            {
                int numConsumers = 1;
                // Bounded to numConsumers items, so the producer stays at most that many wrappers
                // ahead of the consumers.
                var producer = new BlockingCollection<CFDSimulationWrapper>(numConsumers);

                var consumers = new Task[numConsumers];
                for (int i = 0; i < numConsumers; i++)
                {
                    // Tasks are created unstarted; the first is started below and Consumer may
                    // start the others.
                    consumers[i] = new Task(() => Consumer(producer, consumers, wrappers, silent), MasterCancelToken.Token);
                }

                consumers.First().Start();
                // Captured once, so the producer watches this run's token even after the field is
                // replaced.
                var cancelToken = MasterCancelToken.Token;
                Task.Factory.StartNew(() =>
                    {
                        int i = 0;
                        while (i != wrappers.Count && !cancelToken.IsCancellationRequested)
                        {
                            // TryAdd returns false without waiting while the collection is full,
                            // so the loop retries until a consumer takes an item.
                            if (producer.TryAdd(wrappers[i]))
                            {
                                i++;
                            }
                            dataChanged = true;
                        }
                        // Lets GetConsumingEnumerable in the consumers finish once the queue
                        // empties; this is also reached on cancellation.
                        producer.CompleteAdding();
                    });

                // Blocks until the consumer tasks finish; the producer task is not awaited here.
                Task.WaitAll(consumers);

            }
            Monitor.EvaluateAllStatus();
            RiskAnalysis.EvaluateAllStatus();
            UpdatingPostData = false;
            // The non-short-circuit & still yields false for a cancelled run, even when data
            // changed.
            e.Result         = !MasterCancelToken.IsCancellationRequested & dataChanged;
        }

        /// <summary>
        /// Runs on the UI thread when started through the BackgroundWorker, and with e null on the
        /// synchronous path.
        /// </summary>
        private static void postUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (InsightApp.Current.NotificationWindow != null)
            {
                InsightApp.Current.NotificationWindow.CancelButtonClick -=
                    PostDataNotificationWindow_CancelButtonClick;
                if (MasterCancelToken.IsCancellationRequested)
                {
                    InsightApp.Current.NotificationWindow.HideWindowNow();
                }
                else
                {
                    InsightApp.Current.NotificationWindow.HideWindow("Data collection complete.", true);
                }
            }

            // The used source is disposed and a fresh one stored, so later checks see an
            // uncancelled token.
            MasterCancelToken.Dispose();
            MasterCancelToken = new CancellationTokenSource();

            // The project-wide change notification fires whether or not the run was cancelled.
            AppViewModel.CurrentBase.FireProjectChanged();

            if (AllPostUpdateComplete != null)
            {
                AllPostUpdateComplete.Invoke(e != null ? e.Result : null, null);
            }
        }

        /// <summary>
        /// Only requests cancellation; loops stop at their next check, and completion then hides
        /// the window immediately.
        /// </summary>
        private static void PostDataNotificationWindow_CancelButtonClick(object sender, EventArgs e)
        {
            InsightApp.Current.NotificationWindow.UpdateText("Cancelling...");
            MasterCancelToken.Cancel();
        }

        /// <summary>
        /// Refreshes point, line, region and surface monitors, in that order, for this simulation;
        /// transient data and status evaluation are optional.
        /// </summary>
        private void UpdateAllMonitorData(bool includeTransient = true, bool evaluateStatus = false)
        {
            UpdateMonitorData(MonitorPoint.AllInProject(), false);
            UpdateMonitorData(MonitorLine.AllInProject(), false);
            UpdateMonitorData(MonitorRegion.AllInProject(), false);
            UpdateMonitorData(MonitorSurface.AllInProject(), false);

            if (includeTransient && Simulation.IsTransient)
            {
                UpdateTransientMonitorData(false);
            }

            if (evaluateStatus)
            {
                Monitor.EvaluateAllStatus();
            }
        }

        /// <summary>
        /// Wakes each risk analysis that accepts this simulation, drops the simulations it marks
        /// for removal and adds this simulation's data. If forceSleep is set, it puts the analysis
        /// back to sleep.
        /// </summary>
        private void UpdateAllRiskData(bool forceSleep = false)
        {
            foreach (RiskAnalysis r in CFDProject.CurrentCFDProject.RiskAnalyses.Where(r => r.CanAdd(this)))
            {
                if (!r.IsAwake)
                {
                    // Wake receives the number of simulation IDs the analysis tracks.
                    r.Wake(r.AllSimulationIDs.Count);
                }

                r.RemoveSimulations(r.SimulationsToRemove());

                r.AddSimulationData(this);

                if (forceSleep)
                {
                    r.Sleep();
                }
            }
        }

        /// <summary>
        /// Gathers the transient times that any monitor needs and stops early once the union has as
        /// many entries as there are saved files. With 10 saved times and points already needing
        /// 10, lines, regions and surfaces are not queried.
        /// </summary>
        internal List<float> GetTimesToUpdate()
        {
            var timesRequiringUpdate = new List<float>();
            int savedFilesCount      = Simulation.SavedTimeData.Count;

            timesRequiringUpdate = GetTimesRequiringUpdate(MonitorPoint.AllInProject());
            if (timesRequiringUpdate.Count < savedFilesCount)
            {
                timesRequiringUpdate = timesRequiringUpdate.Union(GetTimesRequiringUpdate(MonitorLine.AllInProject())).ToList();
            }

            if (timesRequiringUpdate.Count < savedFilesCount)
            {
                timesRequiringUpdate = timesRequiringUpdate.Union(GetTimesRequiringUpdate(MonitorRegion.AllInProject())).ToList();
            }

            if (timesRequiringUpdate.Count < savedFilesCount)
            {
                timesRequiringUpdate = timesRequiringUpdate.Union(GetTimesRequiringUpdate(MonitorSurface.AllInProject())).ToList();
            }

            return timesRequiringUpdate;
        }

        internal void UpdateTransientMonitorData(float time, bool silent = false)
        {
            UpdateTransientMonitorData(new List<float> {time}, silent);
        }

        /// <summary>
        /// Processes every time that the monitors report as out of date.
        /// </summary>
        internal void UpdateTransientMonitorData(bool silent = false)
        {
            UpdateTransientMonitorData(GetTimesToUpdate(), silent);
        }
        /// <summary>
        /// Loads each requested time step, feeds it to all monitors and releases it. Cancellation
        /// is checked before the loop and after each time, so a cancelled run stops between steps.
        /// </summary>
        internal void UpdateTransientMonitorData(List<float> times, bool silent = false)
        {
            if (!MasterCancelToken.IsCancellationRequested)
            {
                CFDOctree dataOctree;
                Exception exception;
                foreach (float time in times)
                {
                    if (!silent)
                    {
                        InsightApp.Current.NotificationWindow.UpdateText("Acquiring data for " + SimulationName + " at time " + time + " s");
                    }
                    dataOctree = Simulation.LoadTransientData(time,
                        out exception);

                    if (exception == null && dataOctree != null)
                    {
                        UpdateAllTransientMonitorData(dataOctree, time);

                        // The loaded octree is kept only when it is the simulation's own octree
                        // and the simulation is running; otherwise it is cleared.
                        if (dataOctree != Simulation.Octree || !Simulation.Status.HasFlag(SimulationStatus.Running))
                        {
                            dataOctree.Clear();
                            dataOctree = null;
                        }
                    }

                    if (MasterCancelToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Holds postUpdateLock, so transient writes from one simulation don't interleave with
        /// another's monitor or risk updates in PostProcessWrapper.
        /// </summary>
        internal void UpdateAllTransientMonitorData(CFDOctree dataOctree, float time)
        {
            lock (postUpdateLock)
            {
                UpdateTransientMonitorData(time, MonitorPoint.AllInProject(), dataOctree);
                UpdateTransientMonitorData(time, MonitorLine.AllInProject(), dataOctree);
                UpdateTransientMonitorData(time, MonitorRegion.AllInProject(), dataOctree);
                UpdateTransientMonitorData(time, MonitorSurface.AllInProject(), dataOctree);
            }
        }

        #endregion Post Updates

        /// <summary>
        /// Lists and bindings that call ToString show the simulation's name.
        /// </summary>
        public override string ToString()
        {
            return SimulationName;
        }

        #endregion

    }
}
