/*
 * Holds the CFD project's collections of monitors, simulations, post-processing objects and
 * settings, and moves monitor results between memory and a SQLite monitor database.
 * CompactMonitorDb reads the variable ids stored for point and line monitors and deletes any that
 * the project's current variables no longer produce. The three Convert methods walk every
 * simulation and write its steady and transient point, line or region results as batched multi-row
 * INSERT statements. Each writes values through JoinInvariant, maps monitor Guids to database ids,
 * reports progress, and sets the simulation's in-memory result collections to null once their rows
 * are buffered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Insight.CFD.PostProcessing;
using Insight.Risk;
using Insight.Risk.PostProcessing;

namespace Insight.CFD {
    public abstract partial class CFDProject : Project, IDeserializationCallback {
        private ObservableCollection<DataFile> dataFiles = new ObservableCollection<DataFile>();
        private ObservableCollection<CFDContour> contours = new ObservableCollection<CFDContour>();
        private ObservableCollection<CFDIsosurface> isosurfaces = new ObservableCollection<CFDIsosurface>();
        private ObservableCollection<CFDStreamlines> streamlines = new ObservableCollection<CFDStreamlines>();
        private ObservableCollection<CFDVector> vectors = new ObservableCollection<CFDVector>();
        private CFDLegend legend = new CFDLegend();
        private ObservableCollection<MonitorPoint> monitorPoints = new ObservableCollection<MonitorPoint>();
        private ObservableCollection<MonitorSurface> monitorSurfaces = new ObservableCollection<MonitorSurface>();
        private ObservableCollection<MonitorLine> monitorLines = new ObservableCollection<MonitorLine>();
        private ObservableCollection<MonitorRegion> monitorRegions = new ObservableCollection<MonitorRegion>();
        /// <summary>
        /// Starts with MonitorGroup.NullGroup already present, so the collection is never empty
        /// after construction.
        /// </summary>
        private ObservableCollection<MonitorGroup> monitorGroups = new ObservableCollection<MonitorGroup>(new List<MonitorGroup> { MonitorGroup.NullGroup });
        private ObservableCollection<CustomGasCloud> customGasClouds = new ObservableCollection<CustomGasCloud>();
        private ObservableCollection<PorousRegion> porousRegions = new ObservableCollection<PorousRegion>();
        private ObservableCollection<HotSurface> hotSurfaces = new ObservableCollection<HotSurface>();
        private ObservableCollection<RiskAnalysis> riskAnalyses = new ObservableCollection<RiskAnalysis>();
        private ObservableCollection<RiskContour> riskContours = new ObservableCollection<RiskContour>();
        private ObservableCollection<RiskIsosurface> riskIsosurfaces = new ObservableCollection<RiskIsosurface>();
        private ObservableCollection<Inflow> inflows = new ObservableCollection<Inflow>();
        private ObservableCollection<Inflow> hvac = new ObservableCollection<Inflow>();
        private ObservableCollection<InflowSimulation> inflowSimulations = new ObservableCollection<InflowSimulation>();
        private ObservableCollection<CFDSimulationWrapper> ventilationSimulations = new ObservableCollection<CFDSimulationWrapper>();
        private ObservableCollection<FireSimulation> fireSimulations = new ObservableCollection<FireSimulation>();
        private SiteConditions siteConditions = new SiteConditions();
        private FluidDatabase fluidDatabase = new FluidDatabase();
        private SimulationScheduler scheduler = new SimulationScheduler();
        private WindRose windRose = new WindRose();
        /// <summary>
        /// Like monitorGroups, seeded with LeakGroup.NullGroup as its first entry.
        /// </summary>
        private ObservableCollection<LeakGroup> leakGroupsObservable = new ObservableCollection<LeakGroup>(new List<LeakGroup> { LeakGroup.NullGroup });
        private CFDProjectOptions projectSettings = new CFDProjectOptions();
        protected string transientDataFolderPath = "";
        internal int SavedMonitorDbVersion { get; set; } = 1;

        protected CFDProject() : base() {
        }

        internal static string MetaDataName = "Project Meta Data";
        internal static string SummaryName = "Summary";
        internal static string DataName = "Data";
        internal static string SchedulerName = "Schedule";
        /// <summary>
        /// The "Global\\" prefix on a Windows named mutex places the name in the global namespace,
        /// so it is shared across user sessions.
        /// </summary>
        internal static string MutexPrefix = "Global\\IFXArchiveMutex";

        // Collapse the Monitor DB variable ids into a contiguous sequence based on the present variables.  This will remove
        // IDs that are no longer in use, due to changing calculation options and such
        internal void CompactMonitorDb() {
            // Without simulations there is nothing to evaluate the standard variables against,
            // because the base variables below are resolved using AllSimulations[0].
            if (this.AllSimulations.Count == 0) {
                return;
            }
            List<int> vars = new List<int>(1000);
            // First load a list of all distinct values for variable in the monitorpointdata table
            using (SQLiteConnection con = this.GetMonitorDbConnection(false)) {
                con.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(con)) {
                    cmd.CommandText = "SELECT DISTINCT variable FROM MonitorPointData";
                    using (SQLiteDataReader r = cmd.ExecuteReader()) {
                        // HasRows makes the loop end at once on an empty result; otherwise Read
                        // stops it after the last row.
                        while (r.HasRows && r.Read()) {
                            vars.Add(r.GetInt32(0));
                        }
                    }
                    cmd.CommandText = "SELECT DISTINCT variable FROM MonitorLineData";
                    using (SQLiteDataReader r = cmd.ExecuteReader()) {
                        while (r.HasRows && r.Read()) {
                            vars.Add(r.GetInt32(0));
                        }
                    }
                }
            }
            // The same id can occur in both tables, e.g. points {5, 7} and lines {7, 9} give {5,
            // 7, 9}.
            vars = vars.Distinct().ToList();
            // If there are vars to process
            if (vars.Count > 0) {
                // Gather all standard results for a wind solver and a general scalar
                List<PostVariable> active = new List<PostVariable>();
                List<PostVariable> standards = new List<PostVariable>();
                // Add in some other standard wind ones we use for risk analysis
                standards.AddRange(WindSimulation.StandardWindSimulationPostVariables());
                standards.Add(new PostVariable(Scalar.T, 1f, 0, 1, "", ""));
                // The second temperature entry differs from the first only in offset and unit, so
                // the Kelvin and Celsius forms are both kept.
                standards.Add(new PostVariable(Scalar.T, 1f, -273.15f, 1f, "", "°C"));
                standards.Add(new PostVariable(Scalar.ww, 1f, 0, 0.5f, "Vertical Fluctuating Velocity", "m/s"));

                // Each standard is reduced to its minimal base variables, since stored ids belong
                // to base variables rather than derived ones.
                active.AddRange(standards.SelectMany(v => v.GetMinimalBaseVariables(this.AllSimulations[0])));
                // Determine if there are any inflow mixture fractions
                foreach (IGrouping<Fluid, InflowSimulation> g in this.InflowSimulations.GroupBy(w => w.Settings.Fluid)) {
                    if (g.Key is VariableCompositionFluidMixture) {
                        InflowSimulation s = g.First();
                        active.AddRange(s.GetSharedVariables().SelectMany(v => v.GetMinimalBaseVariables(s)));
                    }
                }
                // Stored variable ids are PostVariable hash codes, the same values the Convert
                // methods write, so kept variables are matched by hash.
                List<int> hashes = active.Select(v => v.GetHashCode()).Distinct().ToList();
                // Ids present in the database but not produced now are removed, e.g. stored {5, 7,
                // 9} and current {5, 9} give {7}.
                List<int> remove = vars.Except(hashes).ToList();
                if (remove.Count > 0) {
                    using (SQLiteConnection con2 = this.GetMonitorDbConnection(true)) {
                        con2.Open();
                        using (SQLiteCommand cmd2 = new SQLiteCommand(con2)) {
                            // Delete these variables from the data tables
                            cmd2.CommandText = "DELETE FROM MonitorPointData WHERE variable IN(" + String.Join(", ", remove) + ")";
                            cmd2.ExecuteNonQuery();
                            cmd2.CommandText = "DELETE FROM MonitorLineData WHERE variable IN(" + String.Join(", ", remove) + ")";
                            cmd2.ExecuteNonQuery();
                            // Vacuum the db
                            cmd2.CommandText = "VACUUM";
                            cmd2.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each value is converted with the invariant culture so numbers embedded in SQL text
        /// always use '.' as decimal separator; under a German locale 1.5 would otherwise render as
        /// "1,5".
        /// </summary>
        internal static string JoinInvariant<T>(string separator, IEnumerable<T> values) {
            return String.Join(separator, values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Arguments are boxed into an object array and joined by the generic overload. A double[]
        /// argument binds to the generic overload instead, so each element becomes its own field.
        /// </summary>
        internal static string JoinInvariant(string separator, params object[] values) {
            return JoinInvariant<object>(separator, values);
        }

        /// <summary>
        /// The connection is supplied by the caller and must already be open; commands are created
        /// on it but it is neither opened nor closed here.
        /// </summary>
        internal void ConvertMonitorPointData(SQLiteConnection con) {
            if (this.MonitorPoints.Count > 0) {
                StringBuilder sb = new StringBuilder();
                // Every value is wrapped in single quotes, so a row renders as ('3', '12',
                // '-4567', '0', '0', '1.25'), and the trailing comma of s1 separates rows.
                string s0 = "('";
                string s1 = "'),";
                string s2 = "', '";
                // sb holds the fixed INSERT head, reused unchanged for every flushed batch; ls
                // holds the value rows.
                sb.Append("INSERT INTO MonitorPointData (monitor, simulation, variable, transient, time, value) VALUES ");
                StringBuilder ls = new StringBuilder();
                int fl = 0;
                // The row limit is only checked after a whole simulation has been appended, so one
                // batch can exceed it by that simulation's rows.
                int lim = 1000000;
                int pv, mi, sim;
                List<CFDSimulationWrapper> allSimulations = this.AllSimulations.ToList();
                CFDSimulationWrapper s;
                // With no simulations the step is infinite but the loop below never runs, so
                // nothing is written.
                double step = 1d / allSimulations.Count;
                double percent = 0;
                double lastUpdate = 0;

                // The returned ids are used index by index, simids[i] standing for
                // allSimulations[i].
                List<int> simids = CFDSimulationWrapper.GetMonitorDbIDs(allSimulations, this, true);
                List<int> ids = Monitor.GetMonitorDbIDs(this.MonitorPoints.ToList(), this, true);
                Dictionary<Guid, int> dbids = new Dictionary<Guid, int>(ids.Count);
                // Assumes ids follows the order of MonitorPoints; Dictionary.Add throws if two
                // monitors share a Guid.
                for (int i = 0; i < ids.Count; i++) {
                    dbids.Add(this.MonitorPoints[i].ID, ids[i]);
                }

                for (int i = 0; i < allSimulations.Count; i++) {
                    // Progress is only pushed when at least one whole percent has passed, e.g.
                    // with 3 simulations i = 1 gives 33.3, which is floored and reported as 33.
                    percent = 100 * i * step;
                    if (percent - lastUpdate >= 1) {
                        lastUpdate = Math.Floor(percent);
                        InsightApp.Current.NotificationWindow.SetProgressBar(lastUpdate, true);
                    }
                    s = allSimulations[i];
                    sim = simids[i];
                    
                    if (s.MonitorPointDataDict != null) {
                        // Results not marked up to date are skipped; a monitor missing from
                        // MonitorPoints makes the dbids lookup throw.
                        foreach (KeyValuePair<MonitorPoint, MonitorPointData> mpd in s.MonitorPointDataDict.Where(mpd => mpd.Value.IsUpToDate)) {
                            mi = dbids[mpd.Key.ID];
                            foreach (KeyValuePair<PostVariable, double> vd in mpd.Value.Values) {
                                pv = vd.Key.GetHashCode();
                                // Steady rows are written with transient 0 and time 0.
                                ls.Append(s0).Append(JoinInvariant(s2, mi, sim, pv, 0, 0, vd.Value)).Append(s1);
                                fl++;
                            }
                        }
                        // The dictionary is cleared as soon as its rows are buffered; those rows
                        // reach the database only at the next flush.
                        s.MonitorPointDataDict = null;
                    }

                    if (s.TransientMonitorPointData != null) {
                        foreach (KeyValuePair<float, List<MonitorPointData>> ts in s.TransientMonitorPointData) {
                            foreach (MonitorPointData mpd in ts.Value.Where(mpd => mpd.IsUpToDate)) {
                                mi = dbids[mpd.MonitorPoint.ID];
                                foreach (KeyValuePair<PostVariable, double> vd in mpd.Values) {
                                    pv = vd.Key.GetHashCode();
                                    // Transient rows carry transient 1 and the time-step key as
                                    // their time.
                                    ls.Append(s0).Append(JoinInvariant(s2, mi, sim, pv, 1, ts.Key, vd.Value)).Append(s1);
                                    fl++;
                                }
                            }
                        }
                        s.TransientMonitorPointData = null;
                    }

                    // A flush happens when the row limit is reached or at the last simulation, so
                    // leftover rows are always written at the end.
                    if ((fl >= lim) || (i == allSimulations.Count - 1)) {
                        if (ls.Length > 0) {
                            // Remove the last comma, there is a semicolon instead
                            ls.Remove(ls.Length - 1, 1);
                            ls.Append(";");
                            using (SQLiteCommand c = new SQLiteCommand(con)) {
                                c.CommandText = sb.ToString() + ls.ToString();
                                c.ExecuteNonQuery();
                            }
                            // Clearing the buffer and counter starts the next batch from the
                            // shared INSERT head.
                            ls.Clear();
                            fl = 0;
                        }
                    }
                }
            }
        }

        internal void ConvertMonitorLineData(SQLiteConnection con) {
            if (this.MonitorLines.Count > 0) {
                StringBuilder sb = new StringBuilder();
                string s0 = "('";
                string s1 = "'),";
                string s2 = "', '";
                // Each row holds four statistics for one monitor line and one variable.
                sb.Append("INSERT INTO MonitorLineData (monitor, simulation, variable, transient, time, min, max, average, integrated) VALUES ");
                StringBuilder ls = new StringBuilder();
                int fl = 0;
                int lim = 1000000;
                int pv, mi, sim;
                List<CFDSimulationWrapper> allSimulations = this.AllSimulations.ToList();
                CFDSimulationWrapper s;
                double step = 1d / allSimulations.Count;
                double percent = 0;
                double lastUpdate = 0;

                List<int> simids = CFDSimulationWrapper.GetMonitorDbIDs(allSimulations, this, true);
                // Line monitor ids are mapped the same way as point monitors, relying on ids
                // following the order of MonitorLines.
                List<int> ids = Monitor.GetMonitorDbIDs(this.MonitorLines.ToList(), this, true);
                Dictionary<Guid, int> dbids = new Dictionary<Guid, int>(ids.Count);
                for (int i = 0; i < ids.Count; i++) {
                    dbids.Add(this.MonitorLines[i].ID, ids[i]);
                }
                List<int> varIds;
                List<PostVariable> vars;
                MonitorLineData lineData;
                for (int i = 0; i < allSimulations.Count; i++) {
                    percent = 100 * i * step;
                    if (percent - lastUpdate >= 1) {
                        lastUpdate = Math.Floor(percent);
                        InsightApp.Current.NotificationWindow.SetProgressBar(lastUpdate, true);
                    }
                    s = allSimulations[i];
                    sim = simids[i];

                    if (s.MonitorLineDataDict != null) {
                        // The statistic arrays of MonitorLineData are indexed in the order of
                        // ObservableVariables, so vars and varIds must be built from that same
                        // list.
                        vars = s.ObservableVariables.ToList();
                        varIds = vars.Select(v => v.GetHashCode()).ToList();
                        foreach (KeyValuePair<MonitorLine, MonitorLineData> mpd2 in s.MonitorLineDataDict.Where(mpd => mpd.Value.IsUpToDate)) {
                            mi = dbids[mpd2.Key.ID];
                            lineData = mpd2.Value;
                            // One row is written per variable for each line, e.g. 2 lines with 4
                            // observable variables give 8 rows.
                            for (int j = 0; j < vars.Count; j++) {
                                ls.Append(s0).Append(JoinInvariant(s2, mi, sim, varIds[j], 0, 0, lineData.MinValues[j], lineData.MaxValues[j], lineData.Averages[j], lineData.IntegratedValues[j])).Append(s1);
                                fl++;
                            }
                        }
                        s.MonitorLineDataDict = null;
                    }

                    if (s.TransientMonitorLineData != null) {
                        // Transient line data is indexed by TransientObservableVariables, a
                        // separate list from the steady one.
                        vars = s.TransientObservableVariables.ToList();
                        varIds = vars.Select(v => v.GetHashCode()).ToList();
                        foreach (KeyValuePair<float, List<MonitorLineData>> ts in s.TransientMonitorLineData) {
                            foreach (MonitorLineData mpd2 in ts.Value.Where(mpd => mpd.IsUpToDate)) {
                                mi = dbids[mpd2.MonitorLine.ID];
                                for (int j = 0; j < vars.Count; j++) {
                                    ls.Append(s0).Append(JoinInvariant(s2, mi, sim, varIds[j], 1, ts.Key, mpd2.MinValues[j], mpd2.MaxValues[j], mpd2.Averages[j], mpd2.IntegratedValues[j])).Append(s1);
                                    fl++;
                                }
                            }
                        }
                        s.TransientMonitorLineData = null;
                    }

                    // Same flush rule as for points: at the row limit or after the last
                    // simulation.
                    if ((fl >= lim) || (i == allSimulations.Count - 1)) {
                        if (ls.Length > 0) {
                            // Remove the last comma, there is a semicolon instead
                            ls.Remove(ls.Length - 1, 1);
                            ls.Append(";");
                            using (SQLiteCommand c = new SQLiteCommand(con)) {
                                c.CommandText = sb.ToString() + ls.ToString();
                                c.ExecuteNonQuery();
                            }
                            ls.Clear();
                            fl = 0;
                        }
                    }

                }
            }
        }


        internal void ConvertMonitorRegionData(SQLiteConnection con) {
            if (this.MonitorRegions.Count > 0) {
                // A database column is added for each custom gas cloud before the INSERT, whose
                // column list names those columns.
                this.CustomGasClouds.ToList().ForEach(c => c.AddColumnToDb());
                List<string> cloudNames = this.CustomGasClouds.Select(c => c.DbColumnName()).ToList();
                StringBuilder sb = new StringBuilder();
                string s0 = "('";
                string s1 = "'),";
                string s2 = "', '";
                // The head names eight fixed columns, seven dispersion columns ending in Q9, then
                // one column per custom gas cloud in CustomGasClouds order.
                sb.Append("INSERT INTO MonitorRegionData (monitor, simulation, transient, time, airchanges, averageVelocity, minWindChill, aveWindChill, volumeLFL100, volumeLFLUFL, ESVLFL100, ESVLFLUFL, massLFL100, massLFLUFL, Q9" + (cloudNames.Count > 0 ? ", " + String.Join(", ", cloudNames) : "") + ") VALUES ");
                StringBuilder ls = new StringBuilder();
                int fl = 0;
                int lim = 1000000;
                // Region rows carry no variable id, so there is no per-variable loop.
                int mi, sim;
                List<CFDSimulationWrapper> allSimulations = this.AllSimulations.ToList();
                CFDSimulationWrapper s;
                MonitorRegionData mp;
                double step = (1d / allSimulations.Count);
                double percent = 0;
                double lastUpdate = 0;

                List<int> simids = CFDSimulationWrapper.GetMonitorDbIDs(allSimulations, this, true);
                List<int> ids = Monitor.GetMonitorDbIDs(this.MonitorRegions.ToList(), this, true);
                Dictionary<Guid, int> dbids = new Dictionary<Guid, int>(ids.Count);
                for (int i = 0; i < ids.Count; i++) {
                    dbids.Add(this.MonitorRegions[i].ID, ids[i]);
                }
                // Seven zeros stand in for dispersion data that is missing or has a different
                // length, keeping the value count equal to the column count.
                double[] none = new double[7];
                for (int i = 0; i < allSimulations.Count; i++) {
                    percent = 100 * i * step;
                    if (percent - lastUpdate >= 1) {
                        lastUpdate = Math.Floor(percent);
                        InsightApp.Current.NotificationWindow.SetProgressBar(lastUpdate, true);
                    }
                    s = allSimulations[i];
                    sim = simids[i];
                    
                    if (s.MonitorRegionDataDict != null) {
                        foreach (KeyValuePair<MonitorRegion, MonitorRegionData> mpd in s.MonitorRegionDataDict.Where(mpd => mpd.Value.IsUpToDate)) {
                            mi = dbids[mpd.Key.ID];
                            mp = mpd.Value;
                            // Steady rows write AirChanges and the first volume average; the two
                            // wind chill columns are written as 0.
                            ls.Append(s0).Append(JoinInvariant(s2, mi, sim, 0, 0, mp.AirChanges, mp.VolumeAverages[0], 0, 0));
                            // DispersionData is only used when it has exactly seven entries, one
                            // per dispersion column.
                            ls.Append(s2).Append((mp.DispersionData != null && mp.DispersionData.Length == 7) ? JoinInvariant(s2, mp.DispersionData) : JoinInvariant(s2, none));
                            if (this.CustomGasClouds.Count > 0) {
                                // Values follow CustomGasClouds order, matching cloudNames; a
                                // cloud without data for this region writes 0.
                                ls.Append(s2).Append(JoinInvariant(s2, this.CustomGasClouds.Select(c => mp.CustomData.ContainsKey(c) ? mp.CustomData[c] : 0)));
                            }
                            ls.Append(s1);
                            fl++;
                        }
                        s.MonitorRegionDataDict = null;
                    }

                    if (s.TransientMonitorRegionData != null) {
                        foreach (KeyValuePair<float, List<MonitorRegionData>> ts in s.TransientMonitorRegionData) {
                            foreach (MonitorRegionData mp2 in ts.Value.Where(mpd => mpd.IsUpToDate)) {
                                mi = dbids[mp2.MonitorRegion.ID];
                                // Transient rows write 0 for air changes, average velocity and
                                // both wind chill columns; only dispersion and cloud values vary
                                // over time.
                                ls.Append(s0).Append(JoinInvariant(s2, mi, sim, 1, ts.Key, 0, 0, 0, 0));
                                ls.Append(s2).Append((mp2.DispersionData != null && mp2.DispersionData.Length == 7) ? JoinInvariant(s2, mp2.DispersionData) : JoinInvariant(s2, none));
                                if (this.CustomGasClouds.Count > 0) {
                                    ls.Append(s2).Append(JoinInvariant(s2, this.CustomGasClouds.Select(c => mp2.CustomData.ContainsKey(c) ? mp2.CustomData[c] : 0)));
                                }
                                ls.Append(s1);
                                fl++;
                            }
                        }
                        s.TransientMonitorRegionData = null;
                    }

                    // Same flush rule as the point and line conversions.
                    if ((fl >= lim) || (i == allSimulations.Count - 1)) {
                        if (ls.Length > 0) {
                            // Remove the last comma, there is a semicolon instead
                            ls.Remove(ls.Length - 1, 1);
                            ls.Append(";");
                            using (SQLiteCommand c = new SQLiteCommand(con)) {
                                c.CommandText = sb.ToString() + ls.ToString();
                                c.ExecuteNonQuery();
                            }
                            ls.Clear();
                            fl = 0;
                        }
                    }
                }
            }
        }
    }
}
