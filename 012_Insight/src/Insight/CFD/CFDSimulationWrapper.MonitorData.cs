/*
 * Moves monitor results between CFD simulations and a SQLite monitor database, for monitor points,
 * lines, regions and surfaces. On the write side, InsertData sorts mixed monitors by kind and
 * dispatches each group. InsertPointData samples the octree and writes one row per monitor and
 * base variable, keyed by monitor, simulation and variable hash. On the read side, GetMonitorData,
 * GetMonitorDataMax and GetMonitorTransientProfile reduce the requested variable to its minimal
 * base variables. They query one matrix or series per base variable, indexed by wrapper and
 * monitor through GetMap, and let the variable combine them into the final values. Every query
 * opens its own database connection from the current project.
 */
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Insight.CFD
{
#pragma warning disable 0659

    public abstract partial class CFDSimulationWrapper : IAnalysisObject, IUpToDate, ISerializable
    {
        /// <summary>
        /// Transient updates go through AddMonitorDataToDB with the supplied time rather than
        /// through InsertData directly.
        /// </summary>
        private void UpdateTransientMonitorData(float time, List<Monitor> monitors, CFDOctree dataOctree = null)
        {
            AddMonitorDataToDB(monitors, dataOctree, time, false);
        }

        /// <summary>
        /// The default time of positive infinity is the marker the insert methods treat as steady
        /// data, so only transient callers pass a real time.
        /// </summary>
        internal void InsertData(List<Monitor> monitors, CFDOctree dataOctree, float time = float.PositiveInfinity)
        {
            // Each monitor kind is filtered and cast separately because each insert method writes
            // to its own table with its own sampling; kinds with no monitors are skipped entirely.
            if (monitors.Any(m => m is MonitorPoint))
                InsertPointData(monitors.Where(m => m is MonitorPoint).Select(m => m as MonitorPoint).ToList(), dataOctree, time);

            if (monitors.Any(m => m is MonitorLine))
                InsertLineData(monitors.Where(m => m is MonitorLine).Select(m => m as MonitorLine).ToList(), dataOctree, time);

            if (monitors.Any(m => m is MonitorRegion))
                InsertRegionData(monitors.Where(m => m is MonitorRegion).Select(m => m as MonitorRegion).ToList(), dataOctree, time);

            if (monitors.Any(m => m is MonitorSurface))
                InsertMonitorSurfaceData(monitors.Where(m => m is MonitorSurface).Select(m => m as MonitorSurface).ToList(), dataOctree, time);
        }

        /// <summary>
        /// Expands every variable into the base variables it needs for this simulation, then
        /// removes duplicates so each base variable is queried or written once.
        /// </summary>
        internal List<PostVariable> GetMinimalBaseVariables(IList<PostVariable> variables)
        {
            return PostVariable.GetDistinctVariables(variables.SelectMany(v => v.GetMinimalBaseVariables(this)).ToList());
        }

        /// <summary>
        /// A null variable is swapped for NullVariable, so callers can ask for unfiltered data
        /// without a variable.
        /// </summary>
        internal static List<PostVariable> GetMinimalBaseVariables(PostVariable variable, List<CFDSimulationWrapper> wrappers)
        {
            if (variable == null) variable = PostVariable.NullVariable;
            return PostVariable.GetDistinctVariables(variable.GetMinimalBaseVariables(wrappers));
        }

        /// <summary>
        /// Returns a [wrapper, monitor] matrix in the caller's list order, with null where no data
        /// was found. A time of float.MaxValue asks for steady or final values, and any smaller
        /// time asks for values interpolated in time.
        /// </summary>
        internal static float?[,] GetMonitorData(List<CFDSimulationWrapper> wrappers, List<Monitor> monitors, PostVariable variable, string valueColumn, float time = float.MaxValue)
        {
            // With an empty monitor list this all-null matrix is returned unchanged and the
            // database is never opened.
            float?[,] monitorData = new float?[wrappers.Count, monitors.Count];

            if (variable == null) variable = PostVariable.NullVariable;

            if (monitors.Count > 0)
            {
                using (SQLiteConnection monitorDb = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    monitorDb.Open();
                    // The maps translate database IDs in result rows back to row and column
                    // positions, and the ID lists build the IN filters.
                    var simMap = CFDSimulationWrapper.GetMap(wrappers);
                    var simIndexMap = simMap.Item1;
                    var simIDs = simMap.Item2;

                    var monitorMap = Monitor.GetMap(monitors);
                    var monitorIndexMap = monitorMap.Item1;
                    var monitorIDs = monitorMap.Item2;

                    // The table is chosen from monitors[0] alone, so every monitor in the list is
                    // read from that one table.
                    string tableName = Monitor.GetMonitorDataTableName(monitors[0]);
                    string simulationCondition = "simulation IN(" + string.Join(",", simIDs) + ")";
                    string monitorCondition = "monitor IN(" + string.Join(",", monitorIDs) + ")";
                    string steadyCondition = "transient = 0";
                    string transientCondition = "transient = 1";

                    List<PostVariable> baseVariables = CFDSimulationWrapper.GetMinimalBaseVariables(variable, wrappers);
                    // One [wrapper, monitor] matrix per base variable; they are filled
                    // independently and combined only at the end.
                    var variableData = new Dictionary<PostVariable, float?[,]>(baseVariables.Count);
                    baseVariables.ForEach(v => variableData.Add(v, new float?[wrappers.Count, monitors.Count]));

                    // A transient simulation without stored transient data is treated like a
                    // steady one when picking which pass supplies its values.
                    bool[] simulationIsTransient = wrappers.Select(w => w.Simulation.IsTransient && w.Simulation.HasTransientData).ToArray();
                    bool useLastTransientData = time == float.MaxValue;

                    int i, j;
                    // return steady data or last transient time
                    if (useLastTransientData || wrappers.Any(w => w.Simulation.IsSteady) || simulationIsTransient.Any(t => !t))
                    {
                        foreach (var kvp in variableData)
                        {
                            PostVariable baseVariable = kvp.Key;
                            float?[,] baseVariableData = kvp.Value;
                            // NullVariable adds no variable filter; otherwise the variable's hash
                            // code is the stored key, matching what InsertPointData writes.
                            string variableCondition = !baseVariable.IsNull ? "variable = '" + baseVariable.GetHashCode() + "'" : "";

                            using (SQLiteDataReader monitorDataReader = new SQLiteCommand("SELECT monitor, simulation, " + valueColumn + " FROM " + tableName + " WHERE " + Utilities.ChainSQLConditions(variableCondition, steadyCondition, simulationCondition, monitorCondition), monitorDb).ExecuteReader())
                            {
                                while (monitorDataReader.HasRows && monitorDataReader.Read())
                                {
                                    j = monitorIndexMap[monitorDataReader.GetInt32(0)];
                                    i = simIndexMap[monitorDataReader.GetInt32(1)];
                                    // When a specific time is requested, transient=0 rows are kept
                                    // only for wrappers whose values will not come from the time
                                    // pass below. With time at MaxValue, they are accepted for
                                    // every wrapper.
                                    if (useLastTransientData || !simulationIsTransient[i])
                                        baseVariableData[i, j] = Utilities.ParseSQLFloat(monitorDataReader, 2);
                                }
                            }
                        }
                    }

                    if (time < float.MaxValue)
                    {
                        // return transient data at transient time
                        if (wrappers.Any(w => w.Simulation.IsTransient))
                        {
                            // Negative times are clamped to 0, so they resolve like a request at
                            // the start of the run.
                            time = Math.Max(time, 0);

                            // Remembers the time of the lower sample per cell, which the
                            // interpolation pass needs.
                            var timeMap = new float[wrappers.Count, monitors.Count];

                            foreach (var kvp in variableData)
                            {
                                PostVariable baseVariable = kvp.Key;
                                float?[,] baseVariableData = kvp.Value;

                                string variableCondition = !baseVariable.IsNull ? "variable = '" + baseVariable.GetHashCode() + "'" : "";

                                // For each monitor and simulation, this fetches the latest sample
                                // at or before the requested time. SQLite takes the bare value and
                                // time columns from the row that holds the MAX.
                                using (SQLiteDataReader monitorDataReader = new SQLiteCommand("SELECT monitor, simulation, MAX(time), " + valueColumn + " FROM " + tableName + " WHERE " + Utilities.ChainSQLConditions(variableCondition, transientCondition, simulationCondition, monitorCondition, "time <= " + time.ToString(CultureInfo.InvariantCulture)) + " GROUP BY monitor, simulation", monitorDb).ExecuteReader())
                                {
                                    while (monitorDataReader.HasRows && monitorDataReader.Read())
                                    {
                                        j = monitorIndexMap[monitorDataReader.GetInt32(0)];
                                        i = simIndexMap[monitorDataReader.GetInt32(1)];
                                        baseVariableData[i, j] = Utilities.ParseSQLFloat(monitorDataReader, 3);
                                        timeMap[i, j] = Utilities.ParseSQLFloat(monitorDataReader, 2);
                                    }
                                }
                            }
                            // The second pass must follow the first, because it reads the lower
                            // values and times the first pass stored.
                            foreach (var kvp in variableData)
                            {
                                PostVariable baseVariable = kvp.Key;
                                float?[,] baseVariableData = kvp.Value;

                                string variableCondition = !baseVariable.IsNull ? "variable = '" + baseVariable.GetHashCode() + "'" : "";

                                // Fetches the earliest sample strictly after the requested time,
                                // again taking the value from the MIN row.
                                using (SQLiteDataReader monitorDataReader = new SQLiteCommand("SELECT monitor, simulation, MIN(time), " + valueColumn + " FROM " + tableName + " WHERE " + Utilities.ChainSQLConditions(variableCondition, transientCondition, simulationCondition, monitorCondition, "time > " + time.ToString(CultureInfo.InvariantCulture)) + " GROUP BY monitor, simulation", monitorDb).ExecuteReader())
                                {
                                    while (monitorDataReader.HasRows && monitorDataReader.Read())
                                    {
                                        j = monitorIndexMap[monitorDataReader.GetInt32(0)];
                                        i = simIndexMap[monitorDataReader.GetInt32(1)];

                                        float? baseLower = baseVariableData[i, j];
                                        float? value = Utilities.ParseSQLFloat(monitorDataReader, 3);

                                        // Linear interpolation between the bracketing samples. For
                                        // example, a lower sample at t=2 with value 10, an upper
                                        // sample at t=4 with value 20, and time 3 give fraction
                                        // 0.5 and value 15.
                                        if (baseLower != null && value != null)
                                        {
                                            float timeLower = timeMap[i, j];
                                            float timeUpper = Utilities.ParseSQLFloat(monitorDataReader, 2);
                                            // Guards against a zero time span, which would divide
                                            // by zero; in that case the lower value stays.
                                            if (timeLower != timeUpper)
                                            {
                                                float fraction = (time - timeLower) / (timeUpper - timeLower);
                                                baseVariableData[i, j] = (1f - fraction) * baseLower + fraction * value;
                                            }
                                        }
                                        else if (value != null)
                                        {
                                            baseVariableData[i, j] = value;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Combines the base variable matrices into the requested variable's matrix,
                    // which replaces the empty default.
                    monitorData = variable.GetValueFromBaseVariables(variableData, wrappers);
                }
            }
            return monitorData;
        }

        /// <summary>
        /// Single-monitor convenience: runs the matrix version with one monitor and returns its
        /// only column, one entry per wrapper.
        /// </summary>
        internal static float?[] GetMonitorDataMax(List<CFDSimulationWrapper> wrappers, Monitor monitor, PostVariable variable, string valueColumn)
        {
            var dataMax2D = GetMonitorDataMax(wrappers, new List<Monitor> { monitor }, variable, valueColumn);
            var dataMax = new float?[wrappers.Count];
            for (int i = 0; i < wrappers.Count; i++)
            {
                dataMax[i] = dataMax2D[i, 0];
            }
            return dataMax;
        }

        /// <summary>
        /// Same matrix layout and base variable handling as GetMonitorData, but each cell holds the
        /// largest stored value. There is no transient filter, so steady and transient rows are
        /// both included.
        /// </summary>
        internal static float?[,] GetMonitorDataMax(List<CFDSimulationWrapper> wrappers, List<Monitor> monitors, PostVariable variable, string valueColumn)
        {
            float?[,] monitorData = new float?[wrappers.Count, monitors.Count];

            if (variable == null) variable = PostVariable.NullVariable;

            if (monitors.Count > 0)
            {
                using (SQLiteConnection monitorDb = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    monitorDb.Open();
                    var simMap = CFDSimulationWrapper.GetMap(wrappers);
                    var simIndexMap = simMap.Item1;
                    var simIDs = simMap.Item2;

                    var monitorMap = Monitor.GetMap(monitors);
                    var monitorIndexMap = monitorMap.Item1;
                    var monitorIDs = monitorMap.Item2;

                    string tableName = Monitor.GetMonitorDataTableName(monitors[0]);
                    string simulationCondition = "simulation IN(" + string.Join(",", simIDs) + ")";
                    string monitorCondition = "monitor IN(" + string.Join(", ", monitorIDs) + ")";

                    List<PostVariable> baseVariables = CFDSimulationWrapper.GetMinimalBaseVariables(variable, wrappers);
                    var variableData = new Dictionary<PostVariable, float?[,]>(baseVariables.Count);
                    baseVariables.ForEach(v => variableData.Add(v, new float?[wrappers.Count, monitors.Count]));

                    int i, j;
                    foreach (var kvp in variableData)
                    {
                        PostVariable baseVariable = kvp.Key;
                        float?[,] baseVariableData = kvp.Value;
                        string variableCondition = !baseVariable.IsNull ? "variable = '" + baseVariable.GetHashCode() + "'" : "";

                        // Grouping by monitor and simulation gives one maximum per cell; cells
                        // with no rows stay null.
                        using (SQLiteDataReader monitorDataReader = new SQLiteCommand("SELECT monitor, simulation, MAX(" + valueColumn + ") FROM " + tableName + " WHERE " + Utilities.ChainSQLConditions(variableCondition, simulationCondition, monitorCondition) + " GROUP BY monitor, simulation", monitorDb).ExecuteReader())
                        {
                            while (monitorDataReader.HasRows && monitorDataReader.Read())
                            {
                                j = monitorIndexMap[monitorDataReader.GetInt32(0)];
                                i = simIndexMap[monitorDataReader.GetInt32(1)];
                                baseVariableData[i, j] = Utilities.ParseSQLFloat(monitorDataReader, 2);
                            }
                        }
                    }

                    monitorData = variable.GetValueFromBaseVariables(variableData, wrappers);
                }
            }

            return monitorData;
        }

        /// <summary>
        /// Returns an n×2 array of [time, value] rows sorted by time for this simulation's
        /// transient samples. It returns null when the variable needs more than one base variable
        /// or when no rows exist.
        /// </summary>
        internal float[,] GetMonitorTransientProfile(Monitor monitor, PostVariable variable, string valueColumn)
        {
            float[,] profile = null;
            if (variable == null) variable = PostVariable.NullVariable;
            List<PostVariable> baseVariables = variable.GetMinimalBaseVariables(this);
            // Only single-base variables are supported here, because the per-time values are
            // converted through that one base variable.
            if (baseVariables.Count == 1)
            {
                PostVariable baseVariable = baseVariables[0];

                using (SQLiteConnection monitorDb = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    monitorDb.Open();

                    int simulationID = this.GetMonitorDbID();
                    int monitorID = monitor.GetMonitorDbID();
                    string tableName = Monitor.GetMonitorDataTableName(monitor);
                    string simulationCondition = "simulation = " + simulationID;
                    string monitorCondition = "monitor = " + monitorID;
                    string variableCondition = !variable.IsNull ? "variable = '" + baseVariable.GetHashCode() + "'" : "";
                    string transientCondition = "transient = 1";

                    // ORDER BY time keeps the profile rows in ascending time, as the loop below
                    // copies them in read order.
                    SQLiteCommand profileCommand = new SQLiteCommand("SELECT time, " + valueColumn + " FROM " + tableName + " WHERE " + Utilities.ChainSQLConditions(simulationCondition, monitorCondition, variableCondition, transientCondition) + " ORDER BY time", monitorDb);

                    var times = new List<float>();
                    var baseValues = new List<float?>();

                    using (SQLiteDataReader monitorDataReader = profileCommand.ExecuteReader())
                    {
                        while (monitorDataReader.HasRows && monitorDataReader.Read())
                        {
                            times.Add(Utilities.ParseSQLFloat(monitorDataReader, 0));
                            baseValues.Add(Utilities.ParseSQLFloat(monitorDataReader, 1));
                        }
                    }

                    if (times.Count > 0)
                    {
                        profile = new float[times.Count, 2];
                        // Converts the base variable series into the requested variable, keeping
                        // the same length and order as times.
                        baseValues = variable.GetValueFromBaseVariables(baseVariable, baseValues.ToArray(), this).ToList();
                        for (int i = 0; i < times.Count; i++)
                        {
                            profile[i, 0] = times[i];
                            // Null values are written as 0 because the profile array cannot hold
                            // nulls.
                            profile[i, 1] = baseValues[i].HasValue ? baseValues[i].Value : 0;
                        }
                    }
                }
            }
            return profile;
        }

        /// <summary>
        /// Marks stored data for one monitor as stale for this simulation only.
        /// </summary>
        internal void SetMonitorDataOutOfDate(Monitor monitor)
        {
            Monitor.SetDataOutOfDate(new List<Monitor> { monitor }, new List<CFDSimulationWrapper> { this });
        }

        /// <summary>
        /// Marks data stale for this simulation across every point, line, region and surface
        /// monitor in the project.
        /// </summary>
        internal void SetMonitorDataOutOfDate()
        {
            Monitor.SetDataOutOfDate(MonitorPoint.AllInProject(), new List<CFDSimulationWrapper> { this });
            Monitor.SetDataOutOfDate(MonitorLine.AllInProject(), new List<CFDSimulationWrapper> { this });
            Monitor.SetDataOutOfDate(MonitorRegion.AllInProject(), new List<CFDSimulationWrapper> { this });
            Monitor.SetDataOutOfDate(MonitorSurface.AllInProject(), new List<CFDSimulationWrapper> { this });
        }

        /// <summary>
        /// Samples each data collection monitor point in the octree and writes every value in one
        /// multi-row INSERT statement.
        /// </summary>
        private void InsertPointData(List<MonitorPoint> monitors, CFDOctree dataOctree = null, float time = float.PositiveInfinity)
        {
            // Without an explicit octree, the simulation's own octree is sampled.
            if (dataOctree == null) dataOctree = this.Simulation.Octree;

            // Any finite time marks the rows as transient; the default positive infinity writes
            // steady rows with time 0.
            bool isTransient = time != float.PositiveInfinity;

            // Points with any other purpose are not stored.
            List<MonitorPoint> monitorsToInsert = monitors.Where(mp => mp.Purpose == MonitorPurpose.DataCollection).ToList();
            // Transient writes use the transient observable set, and steady writes use the full
            // set. Both are reduced to distinct base variables, so their order fixes the order of
            // values from the interpolation.
            List<PostVariable> monitorVariables = GetMinimalBaseVariables(isTransient ? this.TransientObservableVariables : this.ObservableVariables);
            List<Func<CFDNode, float>> valueFuncs = monitorVariables.Select(v => v.GetValueFunc()).ToList();
            // The hash code is the variable key in the table, which the read queries match
            // against.
            List<int> varIndices = monitorVariables.Select(v => v.GetHashCode()).ToList();

            // These IDs line up by index with monitorsToInsert, so monitorIDs[i] belongs to
            // monitorsToInsert[i].
            List<int> monitorIDs = Monitor.GetMonitorDbIDs(monitorsToInsert);
            int simulationID = this.GetMonitorDbID();
            List<float> values;
            // Zero-filled list used for points outside the octree, so those monitors still get
            // rows, with value 0 rather than null.
            List<float> emptyValue = new float[valueFuncs.Count].ToList();
            int monitorID;
            MonitorPoint m;
            float x, y, z;

            using (SQLiteConnection monitorDb = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
            {
                monitorDb.Open();
                var cmd = new SQLiteCommand(monitorDb);
                StringBuilder commandBuilder = new StringBuilder();
                // OR REPLACE lets a rewrite replace rows that collide on the table's unique key
                // instead of failing the whole batch.
                commandBuilder.Append("INSERT OR REPLACE INTO MonitorPointData (monitor, simulation, variable, transient, isuptodate, time, value) VALUES ");

                bool insert = false;
                int commandLength = 0;
                for (int i = 0; i < monitorsToInsert.Count; i++)
                {
                    m = monitorsToInsert[i];
                    monitorID = monitorIDs[i];

                    (x, y, z) = dataOctree.FromGlobalToOctreeTF(m.Point);

                    // The point was converted into octree-local coordinates just above; only
                    // points inside the octree's voxel are interpolated.
                    if (dataOctree.Voxel.ContainsPoint(x, y, z))
                    {
                        values = dataOctree.InterpolateValuesFromOctreeLocation(x, y, z, valueFuncs, false);
                    }
                    else
                    {
                        values = emptyValue;
                    }

                    for (int j = 0; j < monitorVariables.Count; j++)
                    {
                        // Each row holds monitor, simulation, variable key, transient flag, an
                        // up-to-date flag set to 1, time (0 when steady) and the value; values[j]
                        // matches monitorVariables[j].
                        commandBuilder.Append(leftBracket).Append(CFDProject.JoinInvariant(join, monitorID, simulationID, varIndices[j], isTransient ? 1 : 0, 1, isTransient ? time : 0, values[j])).Append(rightBracket);
                        insert = true;
                        commandLength++;
                    }
                }
                // If no rows were appended, no statement is executed, which avoids an INSERT with
                // an empty VALUES list.
                if (insert)
                {
                    // Drops the last character written after the final row before ending the
                    // statement with a semicolon.
                    commandBuilder.Remove(commandBuilder.Length - 1, 1);
                    commandBuilder.Append(";");
                    cmd.CommandText = commandBuilder.ToString();
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
#pragma warning restore 0659
