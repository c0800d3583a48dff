/*
 * Moves monitor results between a CFD solution and the SQLite monitor database for one simulation
 * wrapper. The three private insert methods each handle one kind of monitor: lines, surfaces or
 * regions. Each one keeps only the data-collection monitors, looks up their database IDs and this
 * simulation's ID, and computes values per monitor from a data octree. It then writes all results
 * in a single multi-row INSERT OR REPLACE statement. A finite time marks the rows as transient,
 * and positive infinity marks them as steady. The static readers go the other way: for a list of
 * wrappers and one region, they map database simulation IDs back to list positions, read steady
 * rows, and for a requested time interpolate between the nearest transient rows on each side.
 * Their nullable result arrays are indexed by wrapper position and leave an entry null when no row
 * supplies it.
 */
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Media.Media3D;

namespace Insight.CFD
{
    /// <summary>
    /// Wrapper class for CFD simulations
    /// </summary>
    public abstract partial class CFDSimulationWrapper : IAnalysisObject, IUpToDate, ISerializable
    {
        #region methods
        #region internals
        /// <summary>
        /// Processes monitor lines data from the solution and inserts it into the database
        /// </summary>
        /// <param name="monitors">Monitors</param>
        /// <param name="dataOctree">Data octree</param>
        /// <param name="time">Time</param>
        private void InsertLineData(List<MonitorLine> monitors, CFDOctree dataOctree = null, float time = float.PositiveInfinity)
        {
            // When no octree is passed, the simulation's own octree is sampled.
            if (dataOctree == null) { dataOctree = Simulation.Octree; }
            // The default positive-infinity time marks a steady result; any other value, including
            // negative infinity, makes every row transient and stores that time.
            bool Transient = time != float.PositiveInfinity;
            // getVals and variableIDs are built from the same list, so index i means the same
            // variable in both and in every sampled value array below.
            List<PostVariable> lineVariables = GetMinimalBaseVariables(Transient ? TransientObservableVariables : ObservableVariables);
            List<Func<CFDNode, float>> getVals = lineVariables.Select(v => v.GetValueFunc()).ToList();
            // The variable column stores each variable's hash code, so a reader has to produce the
            // same hash to find these rows.
            List<int> variableIDs = lineVariables.Select(v => v.GetHashCode()).ToList();

            // Points are taken at x = i/num for i from 0 to num-1, so with 100 the samples run
            // from Point1 to 99% of the way along; Point2 itself is never sampled.
            int num = 100; //Number of points to subdivide each monitor line
            // Monitors with any other purpose are ignored.
            List<MonitorLine> lines = monitors.Where(m => m.Purpose == MonitorPurpose.DataCollection).ToList();
            // lineIDs is read by position below, so its order has to match lines.
            List<int> lineIDs = Monitor.GetMonitorDbIDs(lines, null, true);
            int simID = GetMonitorDbID(null);

            int monIndex;
            List<float[]> nodeVals;
            // vals is never filled, so it stays all zeros; it is the fallback sample for a line
            // that lies wholly outside the octree's root voxel.
            float[] vals = new float[getVals.Count];
            float[] subvs;
            double x, min, max, ave, ave_int;
            // One connection serves the whole batch, and the using block disposes it even if the
            // insert throws.
            using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                StringBuilder query = new StringBuilder();
                // All rows go into this one statement; with INSERT OR REPLACE, SQLite replaces an
                // existing row that clashes with a new one on a uniqueness constraint instead of
                // failing.
                query.Append("INSERT OR REPLACE INTO MonitorLineData (monitor, simulation, variable, transient, isuptodate, time, min, max, average, integrated) VALUES ");
                // Stays false when there is no data-collection line, so a statement without values
                // is never sent.
                bool queryUpdated = false;
                for (int ml = 0; ml < lines.Count; ml++)
                {
                    MonitorLine monitor = lines[ml];
                    monIndex = lineIDs[ml];
                    // Holds one array of interpolated variable values per sample point that falls
                    // inside the octree.
                    nodeVals = new List<float[]>(lineVariables.Count);
                    for (int i = 0; i < num; i++)
                    {
                        x = i / (double)num;
                        // Linear interpolation between the endpoints; for i = 25, x = 0.25 and p
                        // lies a quarter of the way from Point1 to Point2.
                        LengthPoint3D p = monitor.Point1 * (1 - x) + monitor.Point2 * x;
                        // The point is converted into octree coordinates, which are first tested
                        // against the root voxel and then used for interpolation.
                        var fromGlobalFunctionReturn = dataOctree.FromGlobalToOctreeTF(p);
                        float subx = fromGlobalFunctionReturn.Item1;
                        float suby = fromGlobalFunctionReturn.Item2;
                        float subz = fromGlobalFunctionReturn.Item3;
                        // Points outside the root voxel are skipped, so they add nothing to the
                        // minimum, maximum or average.
                        if (dataOctree.Voxel.ContainsPoint(subx, suby, subz))
                        {
                            // Each sample yields one value per getVals function, in lineVariables
                            // order.
                            subvs = dataOctree.InterpolateValuesFromOctreeLocation(subx, suby, subz, getVals, false).ToArray();
                            nodeVals.Add(subvs);
                        }
                    }
                    // Without this fallback, Min and Max below would throw on an empty array; with
                    // it, a line outside the octree stores 0 for every statistic.
                    if (nodeVals.Count == 0)
                    {
                        nodeVals.Add(vals);
                    }
                    // The samples are transposed so that each variable's values along the line can
                    // be reduced on their own.
                    for (int i = 0; i < lineVariables.Count; i++)
                    {
                        subvs = new float[nodeVals.Count];
                        for (int j = 0; j < nodeVals.Count; j++)
                        {
                            subvs[j] = nodeVals[j][i];
                        }
                        min = subvs.Min();
                        max = subvs.Max();
                        // The average is an unweighted mean of the samples that fell inside the
                        // octree; samples 2, 4 and 6 give 4.
                        ave = subvs.Sum() / subvs.Length;
                        // The integrated value is that mean times the line length, so a mean of 4
                        // on a line of length 10 is stored as 40.
                        ave_int = ave * monitor.Length.Value;
                        // Appends one bracketed tuple per variable: monitor ID, simulation ID,
                        // variable hash, transient flag, isuptodate set to 1, time (0 for steady
                        // rows), then min, max, average and integrated value.
                        query.Append(leftBracket)
                            .Append(CFDProject.JoinInvariant(join, new object[]
                            {
                                monIndex,
                                simID,
                                variableIDs[i],
                                Transient ? 1 : 0,
                                1,
                                Transient ? time : 0,
                                min,
                                max,
                                ave,
                                ave_int
                            })).Append(rightBracket);
                    }
                    // Every processed line adds at least one tuple, so the statement now has
                    // values to send.
                    queryUpdated = true;
                }
                if (queryUpdated)
                {
                    // The last character, which came from the final rightBracket, is dropped and a
                    // semicolon ends the statement.
                    query.Remove(query.Length - 1, 1);
                    query.Append(";");
                    cmd.CommandText = query.ToString();
                    // The rows for every line are written by this one command.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Processes monitor surface data from the solution and inserts it into the database
        /// </summary>
        /// <param name="monitors">Monitors</param>
        /// <param name="dataOctree">Data octree</param>
        /// <param name="time">Time</param>
        private void InsertMonitorSurfaceData(List<MonitorSurface> monitors, CFDOctree dataOctree = null, float time = float.PositiveInfinity)
        {
            // When no octree is passed, the simulation's own octree is used, as for lines.
            if (dataOctree == null) { dataOctree = Simulation.Octree; }
            // Positive infinity means steady; any other time makes the rows transient.
            bool Transient = time != float.PositiveInfinity;
            // Surface data is written only for fire simulations; for any other wrapper, this
            // method returns without touching the database.
            if (this is FireSimulation)
            {
                List<MonitorSurface> surfaces = monitors.Where(m => m.Purpose == MonitorPurpose.DataCollection).ToList();
                // surfaceIDs is read by position in the loop, so its order has to match surfaces.
                List<int> surfaceIDs = Monitor.GetMonitorDbIDs(surfaces, null, true);
                int simID = GetMonitorDbID(null);

                int monIndex;
                double[] vals;
                using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    StringBuilder query = new StringBuilder();
                    // One INSERT OR REPLACE statement collects a tuple per data-collection
                    // surface.
                    query.Append("INSERT OR REPLACE INTO MonitorSurfaceData (monitor, simulation, transient, isuptodate, time, totalHeating, radiativeHeating, convectiveHeating, heatFluxAve, heatFluxMax, maxTemperature) VALUES ");
                    for (int ml = 0; ml < surfaces.Count; ml++)
                    {
                        MonitorSurface monitor = surfaces[ml];
                        monIndex = surfaceIDs[ml];
                        // GetSurfaceData has to return at least six values, mapped in order to
                        // totalHeating, radiativeHeating, convectiveHeating, heatFluxAve,
                        // heatFluxMax and maxTemperature.
                        vals = monitor.GetSurfaceData(this, dataOctree, time);
                        query.Append(leftBracket)
                            .Append(CFDProject.JoinInvariant(join, new object[]
                            {
                                monIndex,
                                simID,
                                Transient ? 1 : 0,
                                1,
                                Transient ? time : 0,
                                vals[0],
                                vals[1],
                                vals[2],
                                vals[3],
                                vals[4],
                                vals[5],
                            }));
                        query.Append(rightBracket);
                    }
                    // The statement is finished and executed only when at least one surface added
                    // a tuple; otherwise the half-built query is discarded.
                    if (surfaces.Count > 0)
                    {
                        // Drops the last character, which came from the final rightBracket, before
                        // the closing semicolon.
                        query.Remove(query.Length - 1, 1);
                        query.Append(";");
                        cmd.CommandText = query.ToString();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Processes monitor region data from the solution and inserts it into the database
        /// </summary>
        /// <param name="monitors">Monitors</param>
        /// <param name="dataOctree">Data octree</param>
        /// <param name="time">Time</param>
        private void InsertRegionData(List<MonitorRegion> monitors, CFDOctree dataOctree = null, float time = float.PositiveInfinity)
        {
            // When no octree is passed, the simulation's own octree is used, as for lines and
            // surfaces.
            if (dataOctree == null) { dataOctree = Simulation.Octree; }
            bool Transient = time != float.PositiveInfinity;

            List<MonitorRegion> regions = monitors.Where(m => m.Purpose == MonitorPurpose.DataCollection).ToList();
            // regionIDs is read by position below, so its order has to match regions.
            List<int> regionIDs = Monitor.GetMonitorDbIDs(regions, null, true);
            int simID = GetMonitorDbID(null);

            // Wind chill temperature of a node, used for both the volume average and the minimum
            // below.
            Func<CFDNode, float> getWindChill = n => WindChillTemperaturePostVariable.GetWindChillTemperature(n);
            int monIndex;
            float airChanges, volumeAverageVelocity, aveWindChillTemp, minWindChillTemp;
            MonitorRegion region;
            double[] vals;
            using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);

                // AddColumnToDb is called on every custom gas cloud before the column names are
                // read, so that the INSERT can name one extra column per cloud.
                CFDProject.CurrentCFDProject.CustomGasClouds.ToList().ForEach(c => { c.AddColumnToDb(); });
                var cloudColumns = CFDProject.CurrentCFDProject.CustomGasClouds.Select(c => c.DbColumnName()).ToList();

                StringBuilder query = new StringBuilder();
                // The column list is fixed up to Q9 and then extended with the cloud column names;
                // with no custom clouds, nothing is added.
                query.Append("INSERT OR REPLACE INTO MonitorRegionData (monitor, simulation, transient, isuptodate, time, airchanges, averageVelocity, minWindChill, aveWindChill, volumeLFL100, volumeLFLUFL, ESVLFL100, ESVLFLUFL, massLFL100, massLFLUFL, Q9" + (cloudColumns.Count > 0 ? (", " + string.Join(", ", cloudColumns)) : "") + ") VALUES ");
                for (int i = 0; i < regions.Count; i++)
                {
                    region = regions[i];
                    monIndex = regionIDs[i];
                    // The contained nodes are found once and shared by every per-region
                    // calculation below.
                    var containedNodes = region.GetContainedNodes(this, dataOctree, true);
                    // These four values are reset for each region and stay 0 in transient rows,
                    // because only steady data computes them.
                    airChanges = 0;
                    volumeAverageVelocity = 0;
                    aveWindChillTemp = 0;
                    minWindChillTemp = 0;
                    if (!Transient)
                    {
                        // Air changes, volume-averaged velocity magnitude and average wind chill
                        // are computed only for steady results.
                        airChanges = region.CalcAirChanges(this);
                        volumeAverageVelocity = region.VolumeAverage(this, dataOctree, CFDSimulation.GetScalarValue[Scalar.UMag], containedNodes);
                        aveWindChillTemp = region.VolumeAverage(this, dataOctree, getWindChill, containedNodes);
                        // Only solver nodes count here. If the region contains none of them, 0 is
                        // stored.
                        minWindChillTemp = containedNodes.Where(n => n.isSolverNode).Select(n => getWindChill(n)).DefaultIfEmpty(0).Min();
                    }
                    // At least seven dispersion values are expected here, filling volumeLFL100
                    // through Q9 in column order.
                    vals = region.GetDispersionData(this, dataOctree, containedNodes);
                    // Cloud values are gathered from the same contained nodes, with the transient
                    // flag passed on.
                    var cloudVals = region.GetCustomCloudData(this, dataOctree, Transient, containedNodes);
                    query.Append(leftBracket)
                    .Append(CFDProject.JoinInvariant(join, new object[]
                    {
                        monIndex,
                        simID,
                        Transient ? 1 : 0,
                        1,
                        Transient ? time : 0,
                        airChanges,
                        volumeAverageVelocity,
                        minWindChillTemp,
                        aveWindChillTemp,
                        vals[0],
                        vals[1],
                        vals[2],
                        vals[3],
                        vals[4],
                        vals[5],
                        vals[6],
                    }));
                    // The cloud values follow the fixed values after one more separator, in the
                    // enumeration order of cloudVals, which has to match cloudColumns for each
                    // value to land in its column.
                    if (cloudColumns.Count > 0) { query.Append(join).Append(CFDProject.JoinInvariant(join, cloudVals.Values)); }
                    query.Append(rightBracket);
                }
                // Nothing is executed when there are no data-collection regions.
                if (regions.Count > 0)
                {
                    // Drops the last character, which came from the final rightBracket, before the
                    // closing semicolon.
                    query.Remove(query.Length - 1, 1);
                    query.Append(";");
                    cmd.CommandText = query.ToString();
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
        #region static methods
        /// <summary>
        /// Gets dispersion data (layer volume, effective source volume, mass for each layer) for all simulations and a single region
        /// </summary>
        /// <param name="wrappers">Wrapper objects</param>
        /// <param name="region">Region to get data from</param>
        /// <param name="time">Time to get dispersion data at, use MaxValue to get all time data and use -/+ infinity to get steady</param>
        /// <returns>Dispersion hazard data 2D array - [wrapper index, InstantHazardMetric index (of DispersionPostVariable.Injuries array)]</returns>
        internal static float?[,] GetAllDispersionData(List<CFDSimulationWrapper> wrappers, MonitorRegion region, float time = float.MaxValue)
        {
            // There are seven columns, one each for volumeLFL100, volumeLFLUFL, ESVLFL100,
            // ESVLFLUFL, massLFL100, massLFLUFL and Q9, in that order; every entry starts as null.
            float?[,] output = new float?[wrappers.Count, 7];
            // With no wrappers or no region, the all-null array is returned without opening the
            // database.
            if (wrappers.Count > 0 && region != null)
            {
                using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    conn.Open();
                    // GetMap supplies a dictionary from database simulation ID to wrapper
                    // position, and the list of IDs used in the IN condition.
                    var wrapperMap = GetMap(wrappers);
                    var wrapperDict = wrapperMap.Item1;
                    var dbIDs = wrapperMap.Item2;
                    string tableName = Monitor.GetMonitorDataTableName(region);
                    string simulationCondition = "simulation IN(" + string.Join(",", dbIDs) + ")";
                    // Only rows of the listed simulations and of this region's monitor are read.
                    string monitorCondition = "monitor = " + region.GetMonitorDbID();
                    string isSteady = "transient = 0";
                    string isTransient = "transient = 1";
                    string varNames = "volumeLFL100, volumeLFLUFL, ESVLFL100, ESVLFLUFL, massLFL100, massLFLUFL, Q9";
                    // A wrapper counts as transient here only if its simulation is transient and
                    // has transient data; all other wrappers are answered from steady rows.
                    bool[] isTransientSimulation = wrappers.Select(w => w.Simulation.IsTransient && w.Simulation.HasTransientData).ToArray();

                    // With MaxValue, only steady rows are read, and they are read for every
                    // wrapper. For any other time, this steady query runs only when at least one
                    // wrapper is steady or has no transient data.
                    if (time == float.MaxValue || wrappers.Any(w => w.Simulation.IsSteady) || isTransientSimulation.Any(t => !t))
                    {
                        //Get steady results
                        using (var reader = new SQLiteCommand("SELECT simulation, " + varNames + " FROM " + tableName +
                                                              " WHERE " + Utilities.ChainSQLConditions(monitorCondition,
                                                                  isSteady, simulationCondition),
                                conn).ExecuteReader()) //query steady values
                        {
                            // Rows are mapped back to wrapper positions by their simulation ID.
                            while (reader.HasRows && reader.Read())
                            {
                                int wrapId = wrapperDict[reader.GetInt32(0)];
                                // For a specific time, steady values are kept only for wrappers
                                // not treated as transient, which leaves a transient wrapper's
                                // entries to the interpolation below.
                                if (time == float.MaxValue || !isTransientSimulation[wrapId])
                                {
                                    // Column 0 is the simulation ID, so the seven values start at
                                    // ordinal 1.
                                    for (int i = 0; i < 7; i++) { output[wrapId, i] = reader.ParseSQLFloat(i + 1); }
                                }
                            }
                        }
                    }
                    // MaxValue stops here with steady data only; positive infinity also skips this
                    // block, because it is not below MaxValue.
                    if (time < float.MaxValue)
                    {
                        if (wrappers.Any(w => w.Simulation.IsTransient))
                        {
                            //Get transient interpolated results
                            time = Math.Max(time, 0);
                            // The time has been clamped to at least 0, so negative infinity reads
                            // transient data at time 0. SQLite takes the other selected columns
                            // from the row that holds MAX(time), so each simulation yields its
                            // latest row at or before the time.
                            using (var reader = new SQLiteCommand("SELECT simulation, MAX(time), " +
                                                                  varNames + " FROM " + tableName + " WHERE " +
                                                                  Utilities.ChainSQLConditions(monitorCondition,
                                                                      isTransient, simulationCondition, "time <= " + time.ToString(CultureInfo.InvariantCulture))
                                                                  + " GROUP BY simulation",
                                conn)) //query transient values before time
                            {
                                // prevT keeps the time of that earlier row for each wrapper and
                                // stays 0 for a wrapper without one.
                                float[] prevT = new float[wrappers.Count];
                                using (var reader2 = reader.ExecuteReader())
                                {
                                    while (reader2.HasRows && reader2.Read())
                                    {
                                        int wrapId = wrapperDict[reader2.GetInt32(0)];
                                        prevT[wrapId] = reader2.ParseSQLFloat(1);
                                        // Ordinal 1 is the row time, so the seven values start at
                                        // ordinal 2.
                                        for (int i = 0; i < 7; i++) { output[wrapId, i] = reader2.ParseSQLFloat(i + 2); }
                                    }
                                }
                                // The same command object is reused for the earliest row strictly
                                // after the time, again taking the values from the row that holds
                                // MIN(time).
                                reader.CommandText = "SELECT simulation, MIN(time), " + varNames + " FROM " +
                                                     tableName + " WHERE " +
                                                     Utilities.ChainSQLConditions(monitorCondition, isTransient,
                                                         simulationCondition, "time > " + time.ToString(CultureInfo.InvariantCulture))
                                                     + " GROUP BY simulation"; //query transient values after time
                                using (var reader2 = reader.ExecuteReader())
                                {
                                    while (reader2.HasRows && reader2.Read())
                                    {
                                        int wrapId = wrapperDict[reader2.GetInt32(0)];
                                        // When both rows exist, lower <= time < upper, so lower
                                        // and upper bracket the requested time.
                                        float lower = prevT[wrapId], upper = reader2.ParseSQLFloat(1);

                                        for (int i = 0; i < 7; i++)
                                        {
                                            float? d1 = output[wrapId, i], d2 = reader2.ParseSQLFloat(i + 2);
                                            // If both neighbours exist, the value is interpolated;
                                            // if only the later one exists, it is taken as is; if
                                            // only the earlier one exists, output keeps it
                                            // unchanged.
                                            if (d1 != null && d2 != null)
                                            {
                                                // Equal times would divide by zero, so the earlier
                                                // value is kept in that case.
                                                if (lower != upper)
                                                {
                                                    // f is the fraction of the way from lower to upper:
                                                    // with lower 10, upper 20 and time 15, f is 0.5, so
                                                    // values 2 and 4 give 3.
                                                    float f = (time - lower) / (upper - lower);
                                                    output[wrapId, i] = (1 - f) * d1 + f * d2; //linearly interpolate results
                                                }
                                            }
                                            else if (d2 != null)
                                            {
                                                output[wrapId, i] = d2;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Entries without any matching row remain null.
            return output;
        }

        /// <summary>
        /// Gets dispersion maxmimum data (layer volume, effective source volume, mass for each layer) for all simulations and a single region
        /// </summary>
        /// <param name="wrappers">Wrapper objects</param>
        /// <param name="region">Region to get data from</param>
        /// <returns>Dispersion hazard data 2D array - [wrapper index, InstantHazardMetric index (of DispersionPostVariable.Injuries array)]</returns>
        internal static float?[,] GetAllDispersionDataMax(List<CFDSimulationWrapper> wrappers, MonitorRegion region)
        {
            // The seven columns are in the same order as in GetAllDispersionData, and every entry
            // starts as null.
            float?[,] output = new float?[wrappers.Count, 7];
            // With no wrappers or no region, the all-null array is returned without opening the
            // database.
            if (wrappers.Count > 0 && region != null)
            {
                using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    conn.Open();
                    var wrapperMap = GetMap(wrappers);
                    var wrapperDict = wrapperMap.Item1;
                    var dbIDs = wrapperMap.Item2;
                    string tableName = Monitor.GetMonitorDataTableName(region);
                    string simulationCondition = "simulation IN(" + string.Join(",", dbIDs) + ")";
                    string monitorCondition = "monitor = " + region.GetMonitorDbID();

                    // There is no transient or time condition, so each maximum is taken over the
                    // steady row and all transient rows of a simulation together; SQL MAX ignores
                    // NULL values.
                    using (var reader = new SQLiteCommand("SELECT simulation, MAX(volumeLFL100), MAX(volumeLFLUFL), MAX(ESVLFL100), MAX(ESVLFLUFL), MAX(massLFL100), MAX(massLFLUFL), MAX(Q9) FROM " + tableName +
                                                          " WHERE " + Utilities.ChainSQLConditions(monitorCondition,
                                                              simulationCondition) + " GROUP BY simulation",
                        conn).ExecuteReader()) //query maximum values
                    {
                        while (reader.HasRows && reader.Read())
                        {
                            // Rows are mapped back to wrapper positions through the dictionary
                            // from GetMap.
                            int wrapId = wrapperDict[reader.GetInt32(0)];
                            // Column 0 is the simulation ID, so the seven maxima start at ordinal
                            // 1.
                            for (int i = 0; i < 7; i++) { output[wrapId, i] = reader.ParseSQLFloat(i + 1); }
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Gets custom hazard data for all simulations and a single region
        /// </summary>
        /// <param name="wrappers">Wrapper objects</param>
        /// <param name="region">Region to get data from</param>
        /// <param name="time">Time to get dispersion data at, use MaxValue to get all time data and use -/+ infinity to get steady</param>
        /// <returns>custom hazard data 2D array - [wrapper index, custom gas cloud index]</returns>
        internal static float?[,] GetAllCustomData(List<CFDSimulationWrapper> wrappers, MonitorRegion region, float time = float.MaxValue)
        {
            // There is one column per custom gas cloud, in the project's cloud order.
            float?[,] output = new float?[wrappers.Count, CFDProject.CurrentCFDProject.CustomGasClouds.Count];
            // Returns all nulls without querying when there are no wrappers, no custom clouds or
            // no region; with no clouds, the array has zero columns.
            if (wrappers.Count > 0 && CFDProject.CurrentCFDProject.CustomGasClouds.Count > 0 && region != null)
            {
                using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    conn.Open();
                    var wrapperMap = GetMap(wrappers);
                    var wrapperDict = wrapperMap.Item1;
                    var dbIDs = wrapperMap.Item2;
                    string tableName = Monitor.GetMonitorDataTableName(region);
                    string simulationCondition = "simulation IN(" + string.Join(",", dbIDs) + ")";
                    string monitorCondition = "monitor = " + region.GetMonitorDbID();
                    string isSteady = "transient = 0";
                    string isTransient = "transient = 1";
                    // As in InsertRegionData, AddColumnToDb is called on every cloud before its
                    // column name is used, so the SELECT names each cloud column.
                    CFDProject.CurrentCFDProject.CustomGasClouds.ToList().ForEach(c => { c.AddColumnToDb(); });
                    var cloudColumns = CFDProject.CurrentCFDProject.CustomGasClouds.Select(c => c.DbColumnName()).ToList();
                    // The cloud columns follow the simulation ID (and the time in the transient
                    // queries) in this order, so column i of output matches ordinal i + 1 or i +
                    // 2.
                    string varNames = string.Join(",", cloudColumns);
                    bool[] isTransientSimulation = wrappers.Select(w => w.Simulation.IsTransient && w.Simulation.HasTransientData).ToArray();

                    // The steady pass uses the same conditions as GetAllDispersionData, so
                    // wrappers treated as transient only take steady values when the time is
                    // MaxValue.
                    if (time == float.MaxValue || wrappers.Any(w => w.Simulation.IsSteady) || isTransientSimulation.Any(t => !t))
                    {
                        //Get steady results
                        using (var reader = new SQLiteCommand("SELECT simulation, " + varNames + " FROM " + tableName +
                                                              " WHERE " + Utilities.ChainSQLConditions(monitorCondition,
                                                                  isSteady, simulationCondition),
                                conn).ExecuteReader()) //query steady values
                        {
                            while (reader.HasRows && reader.Read())
                            {
                                int wrapId = wrapperDict[reader.GetInt32(0)];
                                if (time == float.MaxValue || !isTransientSimulation[wrapId])
                                {
                                    // NULL columns are skipped, so a cloud with no stored value
                                    // stays null for that wrapper.
                                    for (int i = 0; i < CFDProject.CurrentCFDProject.CustomGasClouds.Count; i++) { if (!reader.IsDBNull(i + 1)) { output[wrapId, i] = reader.ParseSQLFloat(i + 1); } }
                                }
                            }
                        }
                    }
                    if (time < float.MaxValue)
                    {
                        if (wrappers.Any(w => w.Simulation.IsTransient))
                        {
                            //Get transient interpolated results
                            time = Math.Max(time, 0);
                            // Reads the latest transient row at or before the clamped time for
                            // each simulation, with the values taken from the row that holds
                            // MAX(time).
                            using (var reader = new SQLiteCommand("SELECT simulation, MAX(time), " +
                                                                  varNames + " FROM " + tableName + " WHERE " +
                                                                  Utilities.ChainSQLConditions(monitorCondition,
                                                                      isTransient, simulationCondition, "time <= " + time.ToString(CultureInfo.InvariantCulture))
                                                                  + " GROUP BY simulation",
                                conn)) //query transient values before time
                            {
                                // prevT stays 0 for a wrapper with no transient row at or before
                                // the time.
                                float[] prevT = new float[wrappers.Count];
                                using (var reader2 = reader.ExecuteReader())
                                {
                                    while (reader2.HasRows && reader2.Read())
                                    {
                                        int wrapId = wrapperDict[reader2.GetInt32(0)];
                                        prevT[wrapId] = reader2.ParseSQLFloat(1);
                                        // NULL cloud columns are skipped here too, leaving those
                                        // entries null.
                                        for (int i = 0; i < CFDProject.CurrentCFDProject.CustomGasClouds.Count; i++) { if (!reader2.IsDBNull(i + 2)) { output[wrapId, i] = reader2.ParseSQLFloat(i + 2); } }
                                    }
                                }
                                // The same command is reused for the earliest transient row
                                // strictly after the time.
                                reader.CommandText = "SELECT simulation, MIN(time), " + varNames + " FROM " +
                                                     tableName + " WHERE " +
                                                     Utilities.ChainSQLConditions(monitorCondition, isTransient,
                                                         simulationCondition, "time > " + time.ToString(CultureInfo.InvariantCulture))
                                                     + " GROUP BY simulation"; //query transient values after time
                                using (var reader2 = reader.ExecuteReader())
                                {
                                    while (reader2.HasRows && reader2.Read())
                                    {
                                        int wrapId = wrapperDict[reader2.GetInt32(0)];
                                        // When both rows exist, lower and upper bracket the
                                        // requested time.
                                        float lower = prevT[wrapId], upper = reader2.ParseSQLFloat(1);

                                        for (int i = 0; i < CFDProject.CurrentCFDProject.CustomGasClouds.Count; i++)
                                        {
                                            // A NULL in the later row becomes null, so the earlier
                                            // value is left in place; if the earlier one was null
                                            // too, the entry stays null.
                                            float? d1 = output[wrapId, i], d2 = reader2.IsDBNull(i + 2) ? null : reader2.ParseSQLFloat(i + 2);
                                            if (d1 != null && d2 != null)
                                            {
                                                // Equal times would divide by zero, so the earlier
                                                // value is kept.
                                                if (lower != upper)
                                                {
                                                    // As above, the time 15 between rows at 10 and 20
                                                    // gives f = 0.5, so cloud values 2 and 4 become 3.
                                                    float f = (time - lower) / (upper - lower);
                                                    output[wrapId, i] = (1 - f) * d1 + f * d2; //linearly interpolate results
                                                }
                                            }
                                            else if (d2 != null)
                                            {
                                                output[wrapId, i] = d2;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Entries for clouds or wrappers without matching rows remain null.
            return output;
        }

        #endregion
        #endregion
    }
}
