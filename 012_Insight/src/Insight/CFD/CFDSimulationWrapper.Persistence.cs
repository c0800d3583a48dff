/*
 * Restores a simulation wrapper's fields from serialized data and writes its octree data and
 * summary into a project zip archive. It also keeps the wrapper's rows in the SQLite monitor
 * database in step and decides which monitor results must be recomputed. Optional keys in the
 * serialized data are read inside try/catch blocks, so a stream that lacks them still loads with
 * defaults. ArchiveException, ArchiveDataCurrent and ArchivePath are shared by both archive
 * overloads and together record the outcome of the last write. Every database lookup by integer id
 * first runs AddToDb, so the Simulations row exists before it is queried.
 */
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.CFD.PostProcessing;
using Insight.Geometry;

using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using LibColor = System.Drawing.Color; // this avoids ambiguity when using .NET WPF Color
using System.Data.SQLite;
using System.Diagnostics;

namespace Insight.CFD
{
    public abstract partial class CFDSimulationWrapper : IAnalysisObject, IUpToDate, ISerializable
    {
        /// <summary>
        /// Reads fields by key name. The keys read without try/catch are required, because
        /// SerializationInfo throws when a key is absent. The keys read inside try/catch fall back
        /// to defaults.
        /// </summary>
        internal virtual void DeserializeWrapper(SerializationInfo info)
        {
            state = (SimulationState)info.GetValue("State", typeof(SimulationState));

            id = (Guid)info.GetValue("ID", typeof(Guid));
            visible = (bool?)info.GetValue("Visible", typeof(bool?));
            isUpToDate = info.GetBoolean("IsUpToDate");

            octreeColor = (LibColor)info.GetValue("OctreeColor", typeof(LibColor));
            octreeVisible = info.GetBoolean("OctreeVisible");
            octreeNumNodes = info.GetInt32("OctreeNumNodes");


            meshGuideVisible = info.GetBoolean("MeshGuideVisible");

            simulation = (CFDSimulation)info.GetValue("Simulation", typeof(CFDSimulation));

            requiresResizing = info.GetBoolean("RequiresResizing");
            // When the DomainFrozen key is absent, the domain is treated as frozen only for a
            // VentilationSimulation.
            try
            {
                domainFrozen = info.GetBoolean("DomainFrozen");
            }
            catch (Exception)
            {
                domainFrozen = this is VentilationSimulation;
            }
            preInitialized = info.GetBoolean("PreInitialized");
            // A missing ArchivePath becomes an empty string. The File.Exists test in
            // ArchiveOctreeData then fails, so archiving targets the project file.
            try
            {
                ArchivePath = info.GetString("ArchivePath");
            }
            catch
            {
                ArchivePath = "";
            }

            Settings = (CFDSettings)info.GetValue("Settings", typeof(CFDSettings));
            OctreeSettings = (CFDOctreeSettings)info.GetValue("OctreeSettings", typeof(CFDOctreeSettings));
            // A stored NeckTolerance of zero is replaced by MinimumEdgeLength. For example, a
            // tolerance of 0 with an edge length of 0.05 loads as 0.05.
            if (OctreeSettings != null && OctreeSettings.NeckTolerance == 0)
                OctreeSettings.NeckTolerance = OctreeSettings.MinimumEdgeLength;

            try
            {
                inflows = (List<Inflow>)info.GetValue("Inflows", typeof(List<Inflow>));
            }
            catch (Exception)
            {
                inflows = null;
            }

            // A missing key leaves porous regions null, as it does for inflows and geometry below.
            try
            {
                includedPorousRegions = (List<PorousRegion>)info.GetValue("IncludedPorousRegions", typeof(List<PorousRegion>));
            }
            catch (Exception)
            {
                IncludedPorousRegions = null;
            }

            try
            {
                includedGeometry = (List<Geometry.Geometry>)info.GetValue("IncludedGeometry", typeof(List<Geometry.Geometry>));
            }
            catch (Exception)
            {
                IncludedGeometry = null;
            }

            ExpansionConcentration = (VolumeFraction)info.GetValue("ExpansionConcentration", typeof(VolumeFraction));

            ExpansionFluid = (Fluid)info.GetValue("ExpansionFluid", typeof(Fluid));

            ambientTemperature = (Temperature)info.GetValue("AmbientTemperature", typeof(Temperature));
            domain = (BoundingBox)info.GetValue("Domain", typeof(BoundingBox));

            progress = info.GetDouble("Progress");
            message = info.GetString("Message");

            try
            {
                InternalPoint = (LengthPoint3D)info.GetValue("InternalPoint", typeof(LengthPoint3D));
            }
            catch (Exception)
            {
                InternalPoint = null;
            }

            try
            {
                StickyNotes = (StickyNoteCollection)info.GetValue("StickyNotes", typeof(StickyNoteCollection));
            }
            catch (Exception)
            {
                StickyNotes = new StickyNoteCollection();
            }

            // If SolveException is absent or unreadable, the empty catch leaves the property
            // unchanged.
            try
            {
                SolveException = (Exception)info.GetValue("SolveException", typeof(Exception));
            }
            catch (Exception)
            {
            }

            // Monitor data is restored only when no debugger is attached. Under a debugger these
            // fields and the transient dictionaries are not read from the stream at all.
            if (!Debugger.IsAttached)
            {
                try
                {
                    recordedMonitorPointData = (List<MonitorPointData>)info.GetValue("MonitorPointData", typeof(List<MonitorPointData>));
                }
                catch (Exception)
                {
                }
                // Falls back to a flat layout in which monitorPointDataBlock and
                // monitorPointDataBlockIDs are parallel. Row i of the block becomes the values for
                // id i. For example, ids [A, B] with rows {1.0, 2.0} and {3.0} give A → [1.0, 2.0]
                // and B → [3.0], both marked up to date and steady.
                if (recordedMonitorPointData == null)
                {
                    try
                    {
                        var temp = (double[][])info.GetValue("monitorPointDataBlock", typeof(double[][]));
                        var ids = (List<Guid>)info.GetValue("monitorPointDataBlockIDs", typeof(List<Guid>));
                        recordedMonitorPointData = new List<MonitorPointData>(ids.Count);

                        for (int i = 0; i < ids.Count; i++)
                        {
                            var m = new MonitorPointData();
                            m.storedID = ids[i];
                            m.storedValues = temp[i].ToList();
                            m.IsUpToDate = true;
                            m.IsTransient = false;
                            recordedMonitorPointData.Add(m);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // Ensures the steady point list is never null, even when neither layout could be
                // read.
                if (recordedMonitorPointData == null)
                    recordedMonitorPointData = new List<MonitorPointData>();

                try
                {
                    recordedMonitorLineData = (List<MonitorLineData>)info.GetValue("MonitorLineData", typeof(List<MonitorLineData>));
                }
                catch (Exception)
                {
                    recordedMonitorLineData = new List<MonitorLineData>();
                }

                try
                {
                    recordedMonitorRegionData = (List<MonitorRegionData>)info.GetValue("MonitorRegionData", typeof(List<MonitorRegionData>));
                }
                catch (Exception)
                {
                    recordedMonitorRegionData = new List<MonitorRegionData>();
                }

                try
                {
                    // Transient data is stored as a list of times and a parallel list of per-time
                    // results. The dictionary is assigned before the loop, so a duplicate time or
                    // a shorter values list throws partway and leaves the entries added so far.
                    var keys = (List<float>)info.GetValue("TransientMonitorPointDataKeys", typeof(List<float>));
                    var values = (List<List<MonitorPointData>>)info.GetValue("TransientMonitorPointDataValues", typeof(List<List<MonitorPointData>>));
                    TransientMonitorPointData = new Dictionary<float, List<MonitorPointData>>(keys.Count);
                    for (int i = 0; i < keys.Count; i++)
                        TransientMonitorPointData.Add(keys[i], values[i]);
                }
                catch (Exception)
                {

                }

                try
                {
                    var keys = (List<float>)info.GetValue("TransientMonitorLineDataKeys", typeof(List<float>));
                    var values = (List<List<MonitorLineData>>)info.GetValue("TransientMonitorLineDataValues", typeof(List<List<MonitorLineData>>));
                    TransientMonitorLineData = new Dictionary<float, List<MonitorLineData>>(keys.Count);
                    for (int i = 0; i < keys.Count; i++)
                        TransientMonitorLineData.Add(keys[i], values[i]);
                }
                catch (Exception)
                {

                }

                try
                {
                    var keys = (List<float>)info.GetValue("TransientMonitorRegionDataKeys", typeof(List<float>));
                    // The values key here is spelled "TransientMonitorRegionDatavalues", with a
                    // lower-case v. The writer must use exactly this name for region values to
                    // load.
                    var values = (List<List<MonitorRegionData>>)info.GetValue("TransientMonitorRegionDatavalues", typeof(List<List<MonitorRegionData>>));
                    TransientMonitorRegionData = new Dictionary<float, List<MonitorRegionData>>(keys.Count);
                    for (int i = 0; i < keys.Count; i++)
                        TransientMonitorRegionData.Add(keys[i], values[i]);
                }
                catch (Exception)
                {

                }
            }

            LastActive = info.GetDateTime("LastActive");

            TimeCreated = info.GetDateTime("TimeCreated");
            TimeStarted = (DateTime?)info.GetValue("TimeStarted", typeof(DateTime?));
            TimeFinished = (DateTime?)info.GetValue("TimeFinished", typeof(DateTime?));

            SimulationName = info.GetString("SimulationName");
            // Runs after every field, including SimulationName, has been restored.
            SetSolverNotes();

            // The lock object is not read from the stream, so a new one is created for each
            // deserialized wrapper.
            octreeEntityLock = new object();
        }

        /// <summary>
        /// Looks for the entry named by this wrapper's ID and CFDProject.DataName. Returns false
        /// without opening anything when the file does not exist.
        /// </summary>
        internal bool HasDataInArchive(string path)
        {
            if (File.Exists(path))
                return Utilities.HasEntry(path, ID.ToString(), CFDProject.DataName);
            else
                return false;
        }

        internal bool HasDataInArchive(ZipArchive zip)
        {
            return Utilities.HasEntry(zip, ID.ToString(), CFDProject.DataName);
        }


        /// <summary>
        /// Picks the zip to write: the existing ArchivePath file if it exists, otherwise the
        /// project file. It opens that zip in Update mode under the shared ArchiveLock and hands it
        /// to the overload below. Any exception is stored, not thrown. ArchiveException is not
        /// cleared here, so an earlier failure still makes this return false.
        /// </summary>
        internal virtual bool ArchiveOctreeData()
        {
            try
            {
                // When ArchiveDataCurrent is already true, nothing is written.
                if (!ArchiveDataCurrent)
                {
                    // If already archived, still point to Archive for data
                    var zipPath = Project.Current.ProjectPath;
                    if (File.Exists(ArchivePath))
                        zipPath = ArchivePath;


                    lock (Utilities.ArchiveLock)
                    {
                        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Update))
                        {
                            ArchiveOctreeData(zip, zipPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ArchiveException = e;
            }

            return ArchiveException == null;
        }

        /// <summary>
        /// Writes into an already open archive. The octree is compressed, stored under ID/DataName,
        /// and the wrapper is then marked current and pointed at zipPath. A summary is written only
        /// for complete or crashed runs; otherwise any old summary is removed. Finally, unsaved
        /// transient data is flushed. Returns true when ArchiveException is null.
        /// </summary>
        internal bool ArchiveOctreeData(ZipArchive zip, string zipPath)
        {
            try
            {
                if (!ArchiveDataCurrent)
                {
                    string guid = ID.ToString();

                    if (Simulation != null && Simulation.Octree != null)
                    {
                        try
                        {
                            // If compression fails, the simulation is flagged as crashed and the
                            // stream is cleared, so no octree entry is written on this pass.
                            Simulation.SerializedOctreeCompressedStream = new CFDOctreeSerializationHelper(this).Compress();
                        }
                        catch (Exception)
                        {
                            // Update status if required.
                            if (!Simulation.Status.HasFlag(SimulationStatus.Crashed))
                                Simulation.SetStatus(SimulationStatus.Crashed, true);

                            Simulation.SerializedOctreeCompressedStream = null;
                        }
                    }

                    if (Simulation.SerializedOctreeCompressedStream != null)
                    {
                        // NoCompression is used because the stream was already produced by
                        // Compress(). WriteData returns an exception, not throwing one, and that
                        // result becomes ArchiveException.
                        ArchiveException = Utilities.WriteData(zip, guid, CFDProject.DataName, Simulation.SerializedOctreeCompressedStream, CompressionLevel.NoCompression,
                            CFDProject.CurrentCFDProject.GetBinaryFormatter());
                        if (ArchiveException == null)
                        {
                            ArchiveDataCurrent = true;
                            ArchivePath = zipPath;
                        }
                    }

                    // Archive Summary Data
                    if ((IsComplete || IsCrashed) && ArchiveException == null)
                    {
                        // The summary is JSON, unlike the binary octree entry. A failed summary
                        // write does not set ArchiveException; it only skips updating ArchivePath.
                        var summaryArchiveException = Utilities.WriteJSONData(zip, guid, CFDProject.SummaryName, new WrapperSummaryData(this));
                        if (summaryArchiveException == null)
                            ArchivePath = zipPath;
                    }
                    else if (Utilities.HasEntry(zip, guid, CFDProject.SummaryName))
                    {
                        Utilities.RemoveEntry(zip, guid, CFDProject.SummaryName);
                    }
                }

                // Save unsaved transient data, if required, and save to current or OctreeArchive, as required
                if (Simulation != null && Simulation.UnsavedTransientData != null && ArchiveException == null)
                {
                    // If the wrapper's archive is the zip that is open now, transient data goes
                    // into it directly. Otherwise the parameterless overload is used, which does
                    // not receive this open archive.
                    if (ArchivePath == zipPath)
                    {
                        Simulation.SaveUnsavedTransientData(zip);
                    }
                    else
                        Simulation.SaveUnsavedTransientData();
                }
            }
            catch (Exception e)
            {
                ArchiveException = e;
            }

            return ArchiveException == null;
        }


        internal void AddToDb(CFDProject project = null)
        {
            AddToDb(new List<CFDSimulationWrapper> { this }, project);
        }


        internal static void AddToDb(List<CFDSimulationWrapper> wrappers, CFDProject project = null)
        {
            if (project == null)
                project = CFDProject.CurrentCFDProject;

            // With no wrappers, no statement is built, since a VALUES clause with no rows would
            // not be valid SQL.
            if (wrappers.Count > 0)
            {
                using (var con = project.GetMonitorDbConnection(true))
                {
                    con.Open();

                    StringBuilder str = new StringBuilder();
                    var nameParameters = new List<SQLiteParameter>(wrappers.Count);

                    str.Append("INSERT OR IGNORE INTO Simulations (guid, name) ");
                    str.Append("VALUES ");
                    wrappers.ForEach(w =>
                    {
                        // The parameter index is the count so far, so each wrapper gets a distinct
                        // name in list order.
                        string parameterName = "@name" + nameParameters.Count.ToString();
                        str.Append("('" + w.ID.ToString() + "'," + parameterName + "),");
                        nameParameters.Add(new SQLiteParameter(parameterName, w.SimulationName));
                    });


                    str.Remove(str.Length - 1, 1); // remove trailing comma.

                    str.Append(";");

                    using (var cmd = new SQLiteCommand(str.ToString(), con))
                    {
                        cmd.Parameters.AddRange(nameParameters.ToArray());
                        // A local write is recorded only when at least one row was actually
                        // inserted. It is recorded on the current project even when another
                        // project was passed in.
                        if (cmd.ExecuteNonQuery() > 0)
                            CFDProject.CurrentCFDProject.RecordLocalDbWriteOperation();
                    }
                }
            }
        }

        internal void DeleteFromDb()
        {
            DeleteFromDb(new List<CFDSimulationWrapper> { this });
        }

        /// <summary>
        /// Removes only the Simulations rows for these GUIDs. Monitor result rows are deleted
        /// separately by RemoveFromDb.
        /// </summary>
        internal static void DeleteFromDb(List<CFDSimulationWrapper> wrappers, CFDProject project = null)
        {
            if (project == null)
                project = CFDProject.CurrentCFDProject;

            if (wrappers.Count > 0)
            {
                using (var con = project.GetMonitorDbConnection(true))
                {
                    con.Open();

                    using (var cmd = new SQLiteCommand(
                            "DELETE FROM Simulations " +
                            "WHERE guid IN ('" + String.Join("','", wrappers.Select(w => w.ID.ToString())) + "')", con))
                        cmd.ExecuteNonQuery();
                }
            }
        }

        internal void RemoveFromDb()
        {
            RemoveFromDb(new List<CFDSimulationWrapper> { this });
        }

        /// <summary>
        /// Deletes the monitor result rows of these simulations from the point, line, region and
        /// surface tables. Each GetMonitorDbIDs call runs AddToDb first, so the Simulations rows
        /// exist after this method even if they were missing before.
        /// </summary>
        internal static void RemoveFromDb(List<CFDSimulationWrapper> wrappers, CFDProject project = null)
        {
            if (project == null)
                project = CFDProject.CurrentCFDProject;

            using (var con = project.GetMonitorDbConnection(true))
            {
                con.Open();


                using (var cmd = new SQLiteCommand(
                     "DELETE FROM MonitorPointData " +
                     "WHERE simulation IN (" + String.Join(",", GetMonitorDbIDs(wrappers, project, false)) + ")", con))
                    cmd.ExecuteNonQuery();

                using (var cmd = new SQLiteCommand(
                    "DELETE FROM MonitorLineData " +
                    "WHERE simulation IN (" + String.Join(",", GetMonitorDbIDs(wrappers, project, false)) + ")", con))
                    cmd.ExecuteNonQuery();

                using (var cmd = new SQLiteCommand(
                    "DELETE FROM MonitorRegionData " +
                    "WHERE simulation IN (" + String.Join(",", GetMonitorDbIDs(wrappers, project, false)) + ")", con))
                    cmd.ExecuteNonQuery();

                using (var cmd = new SQLiteCommand(
                    "DELETE FROM MonitorSurfaceData " +
                    "WHERE simulation IN (" + String.Join(",", GetMonitorDbIDs(wrappers, project, false)) + ")", con))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs AddToDb so the row exists, then selects its integer id. Returns -1 when no row
        /// comes back. If a value comes back but does not parse, the result is 0, because TryParse
        /// writes 0 on failure.
        /// </summary>
        internal int GetMonitorDbID(CFDProject project = null)
        {
            // Assigns a unique id for numeric processing based on GUID.
            if (project == null)
                project = CFDProject.CurrentCFDProject;

            AddToDb(project);

            int monitorSimulationID = -1;
            using (var con = project.GetMonitorDbConnection(false))
            {
                con.Open();

                using (var cmd = new SQLiteCommand("SELECT id FROM Simulations WHERE guid = '" + this.ID.ToString() + "'", con))
                {
                    var result = cmd.ExecuteScalar();
                    if (result != null)
                        int.TryParse(result.ToString(), out monitorSimulationID);
                }
            }

            return monitorSimulationID;
        }

        /// <summary>
        /// With sorted set, the result lines up index for index with wrappers, and -1 marks a GUID
        /// with no row. Without it, ids come in reader order and only found rows are included, so
        /// the list can be shorter. For example, wrappers [A, B] read as B→7, A→3 give [3, 7]
        /// sorted, but [7, 3] unsorted.
        /// </summary>
        internal static List<int> GetMonitorDbIDs(List<CFDSimulationWrapper> wrappers, CFDProject project = null, bool sorted = true)
        {
            // Assigns a unique id for numeric processing based on GUID.
            if (project == null)
                project = CFDProject.CurrentCFDProject;

            AddToDb(wrappers, project);

            List<string> guids = wrappers.Select(w => w.ID.ToString()).ToList();
            List<int> monitorSimulationIDs = new List<int>(wrappers.Count);

            using (var con = project.GetMonitorDbConnection(false))
            {
                con.Open();

                using (var cmd = new SQLiteCommand(
                    "SELECT id, guid FROM Simulations " +
                    "WHERE guid IN ('" + String.Join("', '", guids) + "')", con))
                using (var reader = cmd.ExecuteReader())
                {
                    if (sorted)
                    {
                        var map = new Dictionary<string, int>(wrappers.Count);

                        // Keyed by the GUID text as stored, so a match requires the stored guid to
                        // equal ID.ToString() exactly.
                        while (reader.HasRows && reader.Read())
                            map.Add(reader.GetString(1), reader.GetInt32(0));

                        foreach (string guid in guids)
                            monitorSimulationIDs.Add(map.ContainsKey(guid) ? map[guid] : -1);
                    }
                    else
                    {
                        while (reader.HasRows && reader.Read())
                            monitorSimulationIDs.Add(reader.GetInt32(0));
                    }

                }
            }

            return monitorSimulationIDs;
        }

        /// <summary>
        /// Returns a map from database id to position in wrappers, plus the sorted id list. Two
        /// wrappers with the same id make Add throw. That includes two GUIDs both missing and both
        /// mapped to -1.
        /// </summary>
        internal static (Dictionary<int, int>, List<int>) GetMap(List<CFDSimulationWrapper> wrappers, CFDProject project = null)
        {
            if (project == null)
                project = CFDProject.CurrentCFDProject;

            var ids = GetMonitorDbIDs(wrappers, project, true);

            var map = new Dictionary<int, int>(wrappers.Count);
            for (int i = 0; i < wrappers.Count; i++)
                map.Add(ids[i], i);

            return (map, ids);
        }

        /// <summary>
        /// Returns false when the stored data already covers every data-collection monitor. Surface
        /// monitors are never updated for non-fire simulations. The table is chosen from the first
        /// monitor's type, so the list is expected to hold one kind of monitor.
        /// </summary>
        internal bool RequiresUpdateToMonitorData(List<Monitor> monitors)
        {
            if (monitors.Count > 0 && monitors[0] is MonitorSurface && !(this is FireSimulation))
                return false;

            var dcMonitors = monitors.Where(m => m.Purpose == MonitorPurpose.DataCollection).ToList();

            if (dcMonitors.Count == 0)
                return false;

            using (var con = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
            {
                con.Open();
                string gasCloudString = "";
                // For region monitors, a row counts only if every custom gas cloud column is
                // filled. The columns are added first so the IS NOT NULL tests refer to existing
                // columns.
                if (dcMonitors[0] is MonitorRegion && CFDProject.CurrentCFDProject.CustomGasClouds.Count > 0)
                {
                    CustomGasCloud.AddColumnsIfNotExistInDb();
                    gasCloudString = " AND " + String.Join(" AND ", CFDProject.CurrentCFDProject.CustomGasClouds.Select(c => c.DbColumnName() + " IS NOT NULL").ToList());
                }

                using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM(" +
                    "SELECT DISTINCT monitor FROM " + Monitor.GetMonitorDataTableName(dcMonitors[0]) + " WHERE simulation = " + GetMonitorDbID().ToString() + " AND transient = 0 AND isuptodate = 1" +
                    gasCloudString + " AND monitor IN (" + String.Join(", ", Monitor.GetMonitorDbIDs(dcMonitors)) + "))", con))
                {
                    // Steady coverage means each monitor has at least one up-to-date steady row.
                    // If so, a steady run or a run without saved times needs no update.
                    if (Int32.TryParse(cmd.ExecuteScalar().ToString(), out int monitorCount) && monitorCount == dcMonitors.Count)
                    {
                        if (Simulation.IsSteady || !Simulation.HasSavedTimeData)
                            return false;

                        cmd.CommandText = "SELECT COUNT(*) FROM(" +
                                          "SELECT DISTINCT monitor, time FROM " + Monitor.GetMonitorDataTableName(dcMonitors[0]) + " WHERE simulation = " + GetMonitorDbID().ToString() + " AND transient = 1 AND isuptodate = 1" +
                                          gasCloudString + " AND monitor IN (" + String.Join(", ", Monitor.GetMonitorDbIDs(dcMonitors)) + "))";
                        // Transient coverage needs one distinct row per monitor per saved time.
                        // For example, 3 monitors and 4 saved times need 12 rows; 11 means an
                        // update is required.
                        if (Int32.TryParse(cmd.ExecuteScalar().ToString(), out int transientCount) && transientCount == dcMonitors.Count * Simulation.SavedTimeData.Count)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Lists the saved times at which some data-collection monitor lacks up-to-date transient
        /// data. Returns empty for steady runs, for runs without saved times, for runs without
        /// data-collection monitors, and for surface monitors of non-fire runs.
        /// </summary>
        List<float> GetTimesRequiringUpdate(List<Monitor> monitors)
        {
            // Times are converted by formatting and reparsing them in the current culture. The SQL
            // below formats them invariantly, so the IN list always uses '.' as the decimal
            // separator.
            List<float> availableTimes = Simulation.HasSavedTimeData ?
                Simulation.SavedTimeData.Keys.Select(sr => float.Parse(sr.Time.ToString())).ToList() :
                new List<float>();

            List<float> result = new List<float>();

            // Avoid updating surface monitors
            if (monitors.Count > 0 && monitors[0] is MonitorSurface && !(this is FireSimulation))
                return new List<float>();

            var dcMonitors = monitors.Where(m => m.Purpose == MonitorPurpose.DataCollection).ToList();

            if (Simulation.IsTransient && availableTimes.Count > 0 && dcMonitors.Count > 0)
            {
                string gasCloudString = "";
                if (dcMonitors[0] is MonitorRegion && CFDProject.CurrentCFDProject.CustomGasClouds.Count > 0)
                {
                    CustomGasCloud.AddColumnsIfNotExistInDb();
                    gasCloudString = " AND " + String.Join(" AND ", CFDProject.CurrentCFDProject.CustomGasClouds.Select(c => c.DbColumnName() + " IS NOT NULL").ToList());
                }

                using (var con = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    con.Open();
                    // Groups rows by time and keeps times where the distinct monitor count equals
                    // the monitor total. Matching against IN uses exact float values.
                    using (var cmd = new SQLiteCommand("SELECT time FROM(" +
                        "SELECT DISTINCT monitor, time, simulation FROM " + Monitor.GetMonitorDataTableName(dcMonitors[0]) + " WHERE simulation = " + GetMonitorDbID().ToString() + " AND isuptodate = 1 AND transient = 1" + gasCloudString + " AND monitor IN (" + String.Join(", ", Monitor.GetMonitorDbIDs(dcMonitors)) + ") AND time IN(" +
                            String.Join(",", availableTimes.Select(t => t.ToString(CultureInfo.InvariantCulture))) + ")) " +
                        "GROUP BY time " +
                        "HAVING COUNT(*) = " + dcMonitors.Count.ToString(), con))
                    using (var reader = cmd.ExecuteReader())
                        while (reader.HasRows && reader.Read())
                            result.Add(reader.ParseSQLFloat(0));
                }

                // Subtracts the fully covered times. For example, saved times {1, 2, 3}, with both
                // of 2 monitors stored only at time 2, give {1, 3}. Except also drops duplicate
                // times.
                return availableTimes.Except(result).ToList();
            }

            return new List<float>();
        }


        /// <summary>
        /// A time of PositiveInfinity marks steady data. Steady data is inserted only when the
        /// database is out of date and the wrapper is awake, and then statuses may be evaluated. A
        /// finite time inserts for that time unconditionally and never evaluates status. A null
        /// octree means the simulation's current octree.
        /// </summary>
        private void AddMonitorDataToDB(List<Monitor> monitors, CFDOctree dataOctree = null, float time = float.PositiveInfinity,
            bool evaluateStatus = true)
        {
            bool updateTransient = time != float.PositiveInfinity;

            if (dataOctree == null)
                dataOctree = Simulation.Octree;

            if (!updateTransient)
            {
                if (RequiresUpdateToMonitorData(monitors) && IsAwake)
                {
                    InsertData(monitors, dataOctree);

                    if (evaluateStatus)
                        Monitor.EvaluateAllStatus(monitors);
                }
            }
            else
                InsertData(monitors, dataOctree, time);
        }

        /// <summary>
        /// Starts congestion calculation for region monitors whose congestion is stale and not
        /// already being calculated. It then always takes the steady path of AddMonitorDataToDB.
        /// </summary>
        internal void UpdateMonitorData(List<Monitor> monitors, bool evaluateStatus = true)
        {
            // Calculate Congestion if necessary.
            monitors.Select(m => m as MonitorRegion).Where(m => m != null && !m.congestionUpToDate && !m.isCalculatingCongestion).
                ToList().ForEach(m => m.CalculateCongestion());

            AddMonitorDataToDB(monitors, null, float.PositiveInfinity, evaluateStatus);
        }
    }
}
