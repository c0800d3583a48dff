/*
 * Keeps a project's SQLite monitor database in step between a local working file and the project
 * archive, which holds it either as one entry or as numbered part entries. ExtractMonitorDb
 * creates or repairs the archived copy and then unpacks it locally, CheckMonitorDb upgrades its
 * schema, and CopyLocalDbToProjectFile writes it back, splitting it when large. The
 * localDbDifferent flag gates that write-back: CreateNewMonitorDb sets it, and the copy clears it.
 * The tempDbPath field is set in CreateNewMonitorDb when the first archive write fails, follows a
 * rename, and is cleared after a successful copy.
 */
using Ionic.Zip;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Geometry;
using LiveCharts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;

namespace Insight.CFD
{
	public abstract partial class CFDProject : Project, IDeserializationCallback
	{
		#region database functions
		/// <summary>
		/// Upgrades an existing local monitor db in place, then re-registers simulations and
		/// monitors. An older file is recognised by the absence of a MonitorSurfaces table; the
		/// region columns are checked separately because they arrived in a different schema step.
		/// </summary>
		internal void CheckMonitorDb()
		{
			bool isNewVersion = false;
			// Read-only probe of sqlite_master; any returned row means the table exists.
			using (SQLiteConnection conn = GetMonitorDbConnection(false))
			{
				conn.Open();
				using (SQLiteCommand cmd = new SQLiteCommand(conn))
				{
					cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='MonitorSurfaces'";
					using (SQLiteDataReader rdr = cmd.ExecuteReader())
					{
						isNewVersion = rdr.HasRows;
					}
				}
			}

			//if this is an old monitor db, update it
			if (!isNewVersion)
			{
				// Everything after this is created only when MonitorSurfaces was missing, so the
				// data table and its indexes are built in the same pass as the table they
				// reference.
				using (SQLiteConnection conn = GetMonitorDbConnection(true))
				{
					conn.Open();
					using (SQLiteCommand cmd = new SQLiteCommand(conn))
					{
						cmd.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorSurfaces (
                                id INTEGER PRIMARY KEY,
                                guid TEXT NOT NULL,
                                name TEXT NOT NULL);";
						cmd.ExecuteNonQuery();

						cmd.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorSurfaceData (
                                id INTEGER PRIMARY KEY,
                                monitor INTEGER NOT NULL,
                                simulation INTEGER NOT NULL,
                                transient INTEGER NOT NULL,
                                isuptodate INTEGER NOT NULL DEFAULT 1,
                                time REAL DEFAULT 0,
                                totalHeating REAL NOT NULL,
                                radiativeHeating REAL NOT NULL,
                                convectiveHeating REAL NOT NULL,
                                heatFluxAve REAL NOT NULL,
                                heatFluxMax REAL NOT NULL,
                                maxTemperature REAL NOT NULL,
                                FOREIGN KEY (simulation) REFERENCES Simulations(id) ON DELETE CASCADE,
                                FOREIGN KEY (monitor) REFERENCES MonitorSurfaces(id) ON DELETE CASCADE);";
						cmd.ExecuteNonQuery();

						// These index statements have no IF NOT EXISTS, so this block depends on
						// the isNewVersion test above to run only once per file.
						cmd.CommandText = "CREATE UNIQUE INDEX msurface_guid ON MonitorSurfaces(guid)";
						cmd.ExecuteNonQuery();

						cmd.CommandText = "CREATE UNIQUE INDEX msdata ON MonitorSurfaceData(monitor, simulation, transient, time)";
						cmd.ExecuteNonQuery();

						cmd.CommandText = "CREATE INDEX msdata_monitor ON MonitorSurfaceData(monitor)";
						cmd.ExecuteNonQuery();

						cmd.CommandText = "CREATE INDEX msdata_simulation ON MonitorSurfaceData(simulation)";
						cmd.ExecuteNonQuery();

						cmd.CommandText = "CREATE INDEX msdata_time ON MonitorSurfaceData(time)";
						cmd.ExecuteNonQuery();
					}
				}
			}

			//handle regions change
			using (SQLiteConnection conn = GetMonitorDbConnection(false))
			{
				conn.Open();
				// GetSchema("Columns") returns a DataTable of all columns, and its Select filter
				// finds whether MonitorRegionData already has minWindChill.
				var columns = conn.GetSchema("Columns");
				var results = columns.Select("COLUMN_NAME='minWindChill' AND TABLE_NAME='MonitorRegionData'");
				if (results.Length == 0) //the minWindChill and aveWindChill columns don't exist yet
				{
					using (SQLiteCommand cmd = new SQLiteCommand(conn))
					{
						// NOT NULL requires the DEFAULT 0 here so that existing rows get a value
						// when the column is added.
						cmd.CommandText = "ALTER TABLE MonitorRegionData ADD COLUMN minWindChill REAL NOT NULL DEFAULT 0;";
						cmd.ExecuteNonQuery();

						cmd.CommandText = "ALTER TABLE MonitorRegionData ADD COLUMN aveWindChill REAL NOT NULL DEFAULT 0";
						cmd.ExecuteNonQuery();
					}

					//signal that the data needs to be updated
					Monitor.SetDataOutOfDate(MonitorRegion.AllInProject());
				}
			}

			//force update all wrappers and monitors
			CFDSimulationWrapper.AddToDb(CurrentCFDProject.AllSimulations.Where(w => w.AccessibleToProject).ToList());
			// Re-adds only the simulations flagged AccessibleToProject, plus every monitor of the
			// four kinds, so the db holds rows for all of them after the upgrade.
			Monitor.AddToDb(MonitorPoints.ToList());
			Monitor.AddToDb(MonitorLines.ToList());
			Monitor.AddToDb(MonitorRegions.ToList());
			Monitor.AddToDb(MonitorSurfaces.ToList());
		}

		/// <summary>
		/// Extracts the monitor db from the project file to the local monitor db path
		/// </summary>
		internal void ExtractMonitorDb()
		{
			// Both branches finish with CreateNewMonitorDb(true), which writes the new file into
			// the archive and deletes the local copy, so the extraction below always reads back
			// from the archive.
			if(!ProjectFileContainsMonitorDb())
			{
				//project file doesn't have a db, create a blank local one and you're done
				CreateNewMonitorDb(true);
			}
			else if(MonitorDbIsBlank())
			{
				//this project file has an old blank db, remove it and create a new one
				DeleteMonitorDb(ProjectPath);
				CreateNewMonitorDb(true);
			}

			if (ProjectFileExists)
			{
				string monitorDbName = GetMonitorDbName();
				string dbPath = GetMonitorDbPath();
				List<string> allEntries = Utilities.GetAllEntryNames(ProjectPath);
				// An entry named exactly as the single-file db takes priority over any part
				// entries.
				string split0 = allEntries.FirstOrDefault(e => e == monitorDbName);
				if(split0 != null)
				{
					Utilities.ExtractFileFromArchive(ProjectPath, "", split0, dbPath);
				}
				else
				{
					// Part entries count only at the archive root (the file name equals the whole
					// entry name). Sorting relies on the zero-padded numbers from
					// GeneratePartName, so "-02" comes before "-10".
					List<string> allParts = allEntries.Where(e => e.EndsWith(".ifx.db.part") && Path.GetFileName(e) == e).ToList();
					if (allParts.Count > 0)
					{
						allParts.Sort();
						// Parts are extracted into the same folder as the local db, joined in
						// sorted order into dbPath, then removed.
						List<string> extractedPaths = allParts.Select(p => Path.Combine(Path.GetDirectoryName(dbPath), p)).ToList();
						for (int i = 0; i < allParts.Count; i++)
						{
							Utilities.ExtractFileFromArchive(ProjectPath, "", allParts[i], extractedPaths[i]);
						}
						Utilities.CombineFiles(extractedPaths, dbPath);
						extractedPaths.ForEach(f => File.Delete(f));
					}
				}
			}
		}

		/// <summary>
		/// Copies every single-file or part db entry found in the project archive by passing its
		/// name, with both archive paths, to Utilities.CopyEntry.
		/// </summary>
		internal void CopyMonitorDbToFile(string destinationPath)
		{
			List<string> entryList = Utilities.GetAllEntryNames(ProjectPath).Where(e => e.EndsWith(".ifx.db") || e.EndsWith(".ifx.db.part")).ToList();
			foreach(string entry in entryList)
			{
				Utilities.CopyEntry(destinationPath, ProjectPath, "", entry);
			}
		}

		/// <summary>
		/// Copies the contents from the monitor db in the local repository to the project file
		/// </summary>
		/// <returns>The error generated, returns null if it succeeds</returns>
		internal Exception CopyLocalDbToProjectFile(bool removeLocal = false)
		{
			// With no local file there is nothing to copy, and the method reports success with
			// null.
			if(LocalMonitorDbExists())
			{
				Exception error = null;
				if(localDbDifferent)
				{
					// Running a collection and waiting for finalizers lets SQLite objects that are
					// no longer referenced release their handles on the file before it is moved or
					// archived.
					GC.Collect();
					GC.WaitForPendingFinalizers();

					string dbPath = GetMonitorDbPath();
					string localDbName = Path.GetFileName(dbPath);
					// The local name must contain "_monitors_", otherwise IndexOf gives -1 and
					// Substring throws. For example, "Old_monitors_abc.ifx.db" yields the title
					// "Old", and with ProjectTitle "New" the file becomes
					// "New_monitors_abc.ifx.db". Titles are compared case-insensitively, so a
					// change of case alone renames nothing.
					string dbProjectTitle = localDbName.Substring(0, localDbName.IndexOf("_monitors_"));
					if (dbProjectTitle.ToLower() != ProjectTitle.ToLower())
					{
						//project title changed, rename the file
						string newLocalDbName = ProjectTitle + localDbName.Substring(dbProjectTitle.Length, localDbName.Length - dbProjectTitle.Length);
						string newDbPath = Path.Combine(GetLocalDbFolder(), newLocalDbName);
						File.Move(dbPath, newDbPath);

						// tempDbPath is updated only when it already points at a local file, so a
						// later copy still finds the renamed path.
						if(!string.IsNullOrEmpty(tempDbPath))
						{
							tempDbPath = newDbPath;
						}

						if(ProjectFileExists)
						{
							if (Utilities.HasEntry(ProjectPath, "", localDbName))
							{
								// The archived single-file entry is renamed to match, so it is
								// replaced rather than duplicated when the file is added below.
								Utilities.RenameEntry(ProjectPath, "", localDbName, newLocalDbName);
							}
						}
					}

					// The limit is counted in bytes. A 4,500,000,000-byte file gives 4.5e9 / 2e9 =
					// 2.25, rounded up to 3 parts, and a file up to 2,000,000,000 bytes gives 1.
					long maxPartSize = 2000000000;
					string localDbPath = GetMonitorDbPath();
					long localDbSize = new FileInfo(localDbPath).Length;
					int databaseParts = (int)Math.Ceiling(localDbSize / (double)maxPartSize);
					if (databaseParts == 1)
					{
						//check if the database needs to be updated in the project file
						error = Utilities.AddFileToArchive(ProjectPath, localDbPath, CompressionLevel.NoCompression);

						//remove the split files
						List<string> localPartNames = Utilities.GetAllEntryNames(ProjectPath).Where(e => e.EndsWith(".ifx.db.part")).ToList();
						Utilities.RemoveEntries(ProjectPath, localPartNames);
					}
					else //large database, split into parts for the file
					{
						// GeneratePartName names each part file. Old entries are removed only when
						// adding the parts succeeded: first the single-file entry, then any part
						// entries that are not among the new names (for example part -03 after the
						// file shrinks from 3 parts to 2).
						List<string> partPaths = Utilities.SplitFile(localDbPath, databaseParts, GeneratePartName);
						error = Utilities.AddFilesToArchive(ProjectPath, partPaths, CompressionLevel.NoCompression);
						if (error == null)
						{
							Utilities.RemoveEntry(ProjectPath, "", GetMonitorDbName());
							List<string> newPartNames = partPaths.Select(p => Path.GetFileName(p)).ToList();
							Utilities.RemoveEntries(ProjectPath, Utilities.GetAllEntryNames(ProjectPath).Where(e => e.EndsWith(".ifx.db.part") && !newPartNames.Contains(e)).ToList());
						}

						// The temporary part files on disk are deleted whether or not the archive
						// write succeeded.
						foreach(string path in partPaths)
						{
							File.Delete(path);
						}
					}
				}

				// The flag is cleared even when an error is returned. The local file is deleted
				// and tempDbPath cleared only on success, so a failed write leaves the local copy
				// in place.
				localDbDifferent = false;
				if(error == null)
				{
					if (removeLocal)
						DeleteLocalDbFile();
					tempDbPath = null;
				}
				return error;
			}

			return null;
		}

		/// <summary>
		/// Replaces ".ifx.db" in the file name with a two-digit dash suffix and the part extension:
		/// "p_monitors_x.ifx.db" with partNum 2 becomes "p_monitors_x-02.ifx.db.part". The padding
		/// keeps string order equal to part order up to 99 parts.
		/// </summary>
		internal string GeneratePartName(string dbName, int partNum)
		{
			return Path.GetFileName(dbName).Replace(".ifx.db", partNum.ToString("-00") + ".ifx.db.part");
		}

		/// <summary>
		/// Deletes db rows for monitors the project no longer keeps for data collection, then
		/// compacts the file.
		/// </summary>
		internal void CleanMonitorDb()
		{
			//remove unneeded monitors from the db
			List<string> monitorsInDb = new List<string>();
			string[] tables = new string[] { "MonitorPoints", "MonitorLines", "MonitorRegions", "MonitorSurfaces" };
			using (SQLiteConnection conn = GetMonitorDbConnection(false))
			{
				conn.Open();
				SQLiteCommand command = new SQLiteCommand(conn);
				// Only the first three names in the tables array are read here and deleted from
				// below.
				for(int i = 0; i < 3; i++)
				{
					command.CommandText = "SELECT guid from " + tables[i];
					using (SQLiteDataReader dataReader = command.ExecuteReader())
					{
						// Read returns false after the last row, which ends the loop; HasRows
						// alone stays true for a non-empty result.
						while (dataReader.HasRows)
						{
							if (dataReader.Read())
								monitorsInDb.Add(dataReader[0].ToString());
							else
								break;
						}
						dataReader.Close();
					}
				}
			}

			//only delete monitors with purpose data collection
			List<string> collectionMonitors = AllMonitors.Where(m => m.Purpose == MonitorPurpose.DataCollection).Select(m => m.ID.ToString()).ToList();

			// Except also removes duplicates, so each guid appears once in the IN list. Any guid
			// that does not belong to a DataCollection monitor is listed, including monitors kept
			// for other purposes.
			List<string> deleteList = monitorsInDb.Except(collectionMonitors).ToList();
			if(deleteList.Count > 0)
			{
				using(SQLiteConnection conn = GetMonitorDbConnection(true))
				{
					conn.Open();
					SQLiteCommand command = new SQLiteCommand(conn);
					for(int i = 0; i < 3; i++)
					{
						// Single quotes inside each guid are doubled so the literal stays intact
						// inside the quoted IN list.
						command.CommandText = "DELETE FROM " + tables[i] + " WHERE guid IN ('" + string.Join("','", deleteList.Select(g => g.Replace("'", "''"))) + "')";
						command.ExecuteNonQuery();
					}
					
					// VACUUM rebuilds the file so the space freed by the deletes is given back.
					command.CommandText = "VACUUM";
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Works on whichever archive path it is given and removes every single-file and part db
		/// entry in one call, doing nothing when none exist.
		/// </summary>
		internal void DeleteMonitorDb(string path)
		{
			List<string> dbEntries = Utilities.GetAllEntryNames(path).Where(e => e.EndsWith(".ifx.db") || e.EndsWith(".ifx.db.part")).ToList();
			if (dbEntries.Count > 0)
			{
				Utilities.RemoveEntries(path, dbEntries);
			}
		}

		/// <summary>
		/// Deletes the local db file
		/// </summary>
		internal void DeleteLocalDbFile()
		{
			if (LocalMonitorDbExists())
			{
				// The collection runs before the delete so that released SQLite handles no longer
				// hold the file.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				string dbPath = GetMonitorDbPath();
				File.Delete(dbPath);

				//find any part files and delete them as well
				string folderPath = Path.GetDirectoryName(dbPath);
				string searchName = Path.GetFileNameWithoutExtension(dbPath);
				// Part files are matched by a substring test against the db file name without its
				// last extension, searched in the db's folder.
				foreach (string partPath in Directory.GetFiles(folderPath, "*.ifx.db.part").Where(f => f.Contains(searchName)).ToList())
				{
					File.Delete(Path.Combine(folderPath, partPath));
				}
			}
		}

		/// <summary>
		/// Checks to see if the local monitor db file exists
		/// </summary>
		/// <returns><c>true</c> if the local monitor database file exists; <c>false</c> otherwise</returns>
		internal bool LocalMonitorDbExists()
		{
			// Tests only the path from GetMonitorDbPath; part files are not considered.
			return File.Exists(GetMonitorDbPath());
		}

		/// <summary>
		/// Creates a new monitor db file for this project and writes it to the project
		/// </summary>
		/// <param name="copyToProjectFile"></param>
		internal void CreateNewMonitorDb(bool copyToProjectFile = true)
		{
			// These three pieces build each "('guid', 'name')," tuple of the batched insert below.
			string startTuple = "('";
			string endTuple = "'),";
			string v = "', '";

			string monitorDbName = GetNewMonitorDbName(ProjectTitle);
			string monitorDbPath = Path.Combine(GetLocalDbFolder(), monitorDbName);
			// An existing file is reused, and the IF NOT EXISTS table and index statements
			// below tolerate that.
			if(!File.Exists(monitorDbPath))
			{
				// A new empty file is added to the archive at once. If that fails, its path is
				// kept in tempDbPath. An existing file is left as is.
				File.Create(monitorDbPath).Close();
				Exception error = Utilities.AddFileToArchive(ProjectPath, monitorDbPath, CompressionLevel.NoCompression);
				if (error != null)
				{
					tempDbPath = monitorDbPath;
				}
			}

			using (SQLiteConnection conn = new SQLiteConnection(GetMonitorDbConnectionString(false)))
			{
				conn.Open();
				using (SQLiteCommand command = new SQLiteCommand(conn))
				{
					command.CommandText = @"CREATE TABLE IF NOT EXISTS Simulations (
                        id INTEGER PRIMARY KEY,
                        guid TEXT NOT NULL,
                        name TEXT NOT NULL);";
					command.ExecuteNonQuery();

					command.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorPoints (
                        id INTEGER PRIMARY KEY,
                        guid TEXT NOT NULL,
                        name TEXT NOT NULL);";
					command.ExecuteNonQuery();

					command.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorLines (
                        id INTEGER PRIMARY KEY,
                        guid TEXT NOT NULL,
                        name TEXT NOT NULL);";
					command.ExecuteNonQuery();

					command.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorRegions (
                        id INTEGER PRIMARY KEY,
                        guid TEXT NOT NULL,
                        name TEXT NOT NULL);";
					command.ExecuteNonQuery();

					command.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorSurfaces (
                        id INTEGER PRIMARY KEY,
                        guid TEXT NOT NULL,
                        name TEXT NOT NULL);";
					command.ExecuteNonQuery();

					command.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorPointData (
                        id INTEGER PRIMARY KEY,
                        monitor INTEGER NOT NULL,
                        simulation INTEGER NOT NULL,
                        variable INTEGER NOT NULL,
                        transient INTEGER NOT NULL,
                        isuptodate INTEGER NOT NULL DEFAULT 1,
                        time REAL DEFAULT 0,
                        value REAL NOT NULL,
                        FOREIGN KEY (simulation) REFERENCES Simulations(id) ON DELETE CASCADE,
                        FOREIGN KEY (monitor) REFERENCES MonitorPoints(id) ON DELETE CASCADE);";
					command.ExecuteNonQuery();

					command.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorLineData (
                        id INTEGER PRIMARY KEY,
                        monitor INTEGER NOT NULL,
                        simulation INTEGER NOT NULL,
                        variable INTEGER NOT NULL,
                        transient INTEGER NOT NULL,
                        isuptodate INTEGER NOT NULL DEFAULT 1,
                        time REAL DEFAULT 0,
                        min REAL NOT NULL,
                        max REAL NOT NULL,
                        average REAL NOT NULL,
                        integrated REAL NOT NULL,
                        FOREIGN KEY (simulation) REFERENCES Simulations(id) ON DELETE CASCADE,
                        FOREIGN KEY (monitor) REFERENCES MonitorLines(id) ON DELETE CASCADE);";
					command.ExecuteNonQuery();

					command.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorRegionData (
                        id INTEGER PRIMARY KEY,
                        monitor INTEGER NOT NULL,
                        simulation INTEGER NOT NULL,
                        transient INTEGER NOT NULL,
                        isuptodate INTEGER NOT NULL DEFAULT 1,
                        time REAL DEFAULT 0,
                        airchanges REAL NOT NULL,
                        averageVelocity REAL NOT NULL,
                        minWindChill REAL NOT NULL,
                        aveWindChill REAL NOT NULL,
                        volumeLFL100 REAL NOT NULL,
                        volumeLFLUFL REAL NOT NULL,
                        ESVLFL100 REAL NOT NULL,
                        ESVLFLUFL REAL NOT NULL,
                        massLFL100 REAL NOT NULL,
                        massLFLUFL REAL NOT NULL,
                        Q9 REAL NOT NULL,
                        FOREIGN KEY (simulation) REFERENCES Simulations(id) ON DELETE CASCADE,
                        FOREIGN KEY (monitor) REFERENCES MonitorRegions(id) ON DELETE CASCADE);";
					command.ExecuteNonQuery();

					command.CommandText = @"CREATE TABLE IF NOT EXISTS MonitorSurfaceData (
                        id INTEGER PRIMARY KEY,
                        monitor INTEGER NOT NULL,
                        simulation INTEGER NOT NULL,
                        transient INTEGER NOT NULL,
                        isuptodate INTEGER NOT NULL DEFAULT 1,
                        time REAL DEFAULT 0,
                        totalHeating REAL NOT NULL,
                        radiativeHeating REAL NOT NULL,
                        convectiveHeating REAL NOT NULL,
                        heatFluxAve REAL NOT NULL,
                        heatFluxMax REAL NOT NULL,
                        maxTemperature REAL NOT NULL,
                        FOREIGN KEY (simulation) REFERENCES Simulations(id) ON DELETE CASCADE,
                        FOREIGN KEY (monitor) REFERENCES MonitorSurfaces(id) ON DELETE CASCADE);";
					command.ExecuteNonQuery();

					StringBuilder queryBuilder = new StringBuilder();

					// Wrappers are numbered i + 1 in list order, matching the rowids SQLite gives
					// to rows inserted one after another into an empty table.
					List<CFDSimulationWrapper> allWrappers = AllSimulations.ToList<CFDSimulationWrapper>();
					if (allWrappers.Count > 0)
					{
						queryBuilder.Clear();
						queryBuilder.Append("INSERT INTO Simulations (guid, name) VALUES ");
						Dictionary<CFDSimulationWrapper, int> wrapperToID = new Dictionary<CFDSimulationWrapper, int>(allWrappers.Count);
						for (int i = 0; i < allWrappers.Count; i++)
						{
							var wrapper = allWrappers[i];
							// Null names become empty, and quotes are doubled: two wrappers give
							// "('g1', 'A'),('g2', 'O''Brien'),", whose trailing comma is replaced
							// by ";" below.
							queryBuilder.Append(startTuple + wrapper.ID.ToString() + v + (wrapper.SimulationName ?? "").Replace("'", "''") + endTuple);
							wrapperToID.Add(wrapper, i + 1);
						}
						queryBuilder.Remove(queryBuilder.Length - 1, 1);
						queryBuilder.Append(";");
						command.CommandText = queryBuilder.ToString();
						command.ExecuteNonQuery();
					}

					// Monitors are added after the Simulations rows and before the guid unique
					// indexes exist.
					Monitor.AddToDb(MonitorPoints.ToList());
					Monitor.AddToDb(MonitorLines.ToList());
					Monitor.AddToDb(MonitorRegions.ToList());
					Monitor.AddToDb(MonitorSurfaces.ToList());

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS wrapper_guid ON Simulations(guid)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS mpoint_guid ON MonitorPoints(guid)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS mline_guid ON MonitorLines(guid)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS mregion_guid ON MonitorRegions(guid)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS msurface_guid ON MonitorSurfaces(guid)";
					command.ExecuteNonQuery();

					// The conversions run before the unique data indexes are created, so rows they
					// write are not yet checked against the (monitor, simulation, …, time)
					// uniqueness.
					ConvertMonitorPointData(conn);
					ConvertMonitorLineData(conn);
					ConvertMonitorRegionData(conn);

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS mpdata ON MonitorPointData(monitor, simulation, variable, transient, time)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS mldata ON MonitorLineData(monitor, simulation, variable, transient, time)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS mrdata ON MonitorRegionData(monitor, simulation, transient, time)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS msdata ON MonitorSurfaceData(monitor, simulation, transient, time)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mpdata_monitor ON MonitorPointData(monitor)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mpdata_simulation ON MonitorPointData(simulation)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mpdata_time ON MonitorPointData(time)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mldata_monitor ON MonitorLineData(monitor)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mldata_simulation ON MonitorLineData(simulation)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mldata_time ON MonitorLineData(time)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mrdata_monitor ON MonitorRegionData(monitor)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mrdata_simulation ON MonitorRegionData(simulation)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS mrdata_time ON MonitorRegionData(time)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS msdata_monitor ON MonitorSurfaceData(monitor)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS msdata_simulation ON MonitorSurfaceData(simulation)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IF NOT EXISTS msdata_time ON MonitorSurfaceData(time)";
					command.ExecuteNonQuery();
				}
			}

			// Setting the flag is what makes CopyLocalDbToProjectFile write the file instead of
			// returning straight away.
			localDbDifferent = true;

			if(copyToProjectFile)
				CopyLocalDbToProjectFile(true);

			InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
		}
		#endregion //database functions
	}
}
