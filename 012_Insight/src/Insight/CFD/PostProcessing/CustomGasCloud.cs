/*
 * Defines a gas-cloud criterion, which is one post variable tested with an inequality against one
 * or two bounds, and keeps the monitor database in step with it. AddToProject and
 * RemoveFromProject update the current project's CustomGasClouds list and then add or remove a
 * matching REAL column in the MonitorRegionData table. After that they re-evaluate every monitor
 * region and refresh the display. The column name comes from the cloud's Guid, so that id ties the
 * object to its column. GetValueFunc gives the per-node evaluator, after first binding the
 * simulation's fluid mixture to variables that need one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Insight.Common;
using System.Data.SQLite;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// Represents a post variable with an inequality.
    /// </summary>
    [Serializable]
    public class CustomGasCloud : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned once when the object is created and serialized with it, so DbColumnName stays
        /// the same for the lifetime of the cloud.
        /// </summary>
        private Guid id = Guid.NewGuid();
        private Inequalities inequality;
        private double lowerValue;
        private double upperValue = 1;
        private PostVariable variable;

        [Browsable(false)]
        internal Guid ID { get { return id; } }

        /// <summary>
        /// Gets or sets the inequality type.
        /// </summary>
        internal Inequalities Inequality
        {
            get { return inequality; }
            set { inequality = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Inequality"); }
        }

        /// <summary>
        /// Gets or sets the lower value.
        /// </summary>
        public double LowerValue
        {
            get { return lowerValue; }
            set { lowerValue = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "LowerValue"); }
        }

        /// <summary>
        /// Gets or sets the upper value.
        /// </summary>
        public double UpperValue
        {
            get { return upperValue; }
            set { upperValue = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "UpperValue"); }
        }

        /// <summary>
        /// Gets or sets the post variable.
        /// </summary>
        public PostVariable Variable
        {
            get { return variable; }
            set { variable = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Variable"); }
        }

        /// <summary>
        /// Handlers are not serialized with the object.
        /// </summary>
        [field: NonSerialized]
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates a new instance of a CustomGasCloud.
        /// </summary>
        public CustomGasCloud()
        {
            
        }

        /// <summary>
        /// For Between, the bounds are put in order, so (5, 2) is stored as Lower 2 and Upper 5.
        /// For any other inequality, only LowerValue is the threshold and UpperValue is set to 0.
        /// </summary>
        internal CustomGasCloud(PostVariable variable, Inequalities inequality, double lowerValue, double upperValue = 1)
        {
            Variable = variable;
            Inequality = inequality;
            if (inequality == Inequalities.Between)
            {
                LowerValue = Math.Min(lowerValue, upperValue);
                UpperValue = Math.Max(lowerValue, upperValue);
            }
            else
            {
                LowerValue = lowerValue;
                UpperValue = 0;
            }
        }

        /// <summary>
        /// Volume-fraction and flammable-gas variables first get the simulation's fluid. The "as"
        /// cast passes null when that fluid is not a VariableCompositionFluidMixture.
        /// </summary>
        internal Func<Octrees.CFDNode, float> GetValueFunc(CFDSimulationWrapper wrapper)
        {
            if (Variable is VolumeFractionPostVariable)
                (Variable as VolumeFractionPostVariable).FluidMixture = wrapper.Settings.Fluid as VariableCompositionFluidMixture;
            else if (Variable is FlammableGasPostVariable)
                (Variable as FlammableGasPostVariable).SetFluid(wrapper.Settings.Fluid as VariableCompositionFluidMixture);

            return Variable.GetValueFunc();
        }

        /// <summary>
        /// For Between with bounds 2 and 5, this gives "2 &lt; {unit} &lt; 5". Otherwise it gives
        /// the sign looked up for the inequality, then LowerValue, then the unit string.
        /// </summary>
        internal string InequalityText()
        {
            if (Inequality != Inequalities.Between)
                return Utilities.InequalitySigns[Inequality] + " " + LowerValue.ToString() + " " + Variable.UnitString;
            else
                return LowerValue.ToString() + " < " + Variable.UnitString + " < " + UpperValue.ToString();
        }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        public override string ToString()
        {
            return Variable.Name + " " + InequalityText();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            // Equality is by criterion: inequality, both bounds and an equivalent value function.
            // The Guid is not compared, so two separately created clouds with the same test count
            // as equal.
            var c = obj as CustomGasCloud;
            return c != null && c.Inequality == Inequality && c.LowerValue == LowerValue && c.UpperValue == UpperValue && c.Variable.EqualValueFuncs(Variable);
        }

        internal void AddToProject()
        {
            // The membership check goes through Equals, so a cloud with the same criterion as one
            // already in the project is not added, and it gets no second column.
            if (!CFDProject.CurrentCFDProject.CustomGasClouds.Contains(this))
            {
                // The object is added to the list before its column is created. The project's
                // clouds and the table's Custom_ columns are meant to correspond one to one.
                CFDProject.CurrentCFDProject.CustomGasClouds.Add(this);
                AddColumnToDb();
                Monitor.EvaluateAllStatus(MonitorRegion.AllInProject());
                CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            }
        }

        internal void RemoveFromProject()
        {
            // Removal from the list comes first. This matters because RemoveColumnInDb rebuilds
            // the table by re-adding a column for each cloud still in the list.
            if (CFDProject.CurrentCFDProject.CustomGasClouds.Contains(this))
            {
                CFDProject.CurrentCFDProject.CustomGasClouds.Remove(this);
                RemoveColumnInDb();
                Monitor.EvaluateAllStatus(MonitorRegion.AllInProject());
                CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            }
        }

        /// <summary>
        /// Serves as the default hash function. 
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Defaults to the current project. The existence check stops the ALTER TABLE from being
        /// run a second time for a column that is already present.
        /// </summary>
        internal void AddColumnToDb(CFDProject project = null)
        {
            if (project == null)
                project = CFDProject.CurrentCFDProject;

            if (!ColumnExistsInDb(project))
            {
                using (var f = project.GetMonitorDbConnection(true))
                {
                    f.Open();
                    var command = new SQLiteCommand("ALTER TABLE MonitorRegionData ADD COLUMN " + DbColumnName() + " REAL", f);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The column is removed by rebuilding the table inside one transaction. The steps are:
        /// copy every other column into a temporary backup, drop the table, recreate it with the
        /// fixed columns, re-add the remaining clouds' columns, copy the data back, drop the backup
        /// and recreate the indexes. Nothing is committed unless every step succeeds.
        /// </summary>
        internal void RemoveColumnInDb()
        {
            if(ColumnExistsInDb())
            {
                using(var f = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
                {
                    f.Open();
                    // These are the current column names of MonitorRegionData, in the order the
                    // schema lists them.
                    var tableInfo = f.GetSchema("Columns").Select("TABLE_NAME = 'MonitorRegionData'").Select(r => r["COLUMN_NAME"].ToString()).ToList();

                    // This is the comma-separated column list without this cloud's column. It is
                    // used both to create the backup and for the two copy statements.
                    var backupInfo = string.Join(",", tableInfo.Except(new List<string>() { DbColumnName() }));

                    using (var transaction = f.BeginTransaction())
                    {
                        var command = new SQLiteCommand("CREATE TEMPORARY TABLE MonitorRegionData_backup(" + backupInfo + ")", f, transaction);
                        command.ExecuteNonQuery();
                        command.CommandText = "INSERT INTO MonitorRegionData_backup SELECT " + backupInfo + " FROM MonitorRegionData";
                        command.ExecuteNonQuery();
                        command.CommandText = "DROP TABLE MonitorRegionData";
                        command.ExecuteNonQuery();
                        // The recreated table has only the fixed columns. Each custom column is
                        // added back in the loop that follows.
                        command.CommandText = "CREATE TABLE IF NOT EXISTS MonitorRegionData (\r\n                        id INTEGER PRIMARY KEY,\r\n                        monitor INTEGER NOT NULL,\r\n                        simulation INTEGER NOT NULL,\r\n                        transient INTEGER NOT NULL,\r\n                        isuptodate INTEGER NOT NULL DEFAULT 1,\r\n                        time REAL DEFAULT 0,\r\n                        airchanges REAL NOT NULL,\r\n                        averageVelocity REAL NOT NULL,\r\n                        minWindChill REAL NOT NULL,\r\n                        aveWindChill REAL NOT NULL,\r\n                        volumeLFL100 REAL NOT NULL,\r\n                        volumeLFLUFL REAL NOT NULL,\r\n                        ESVLFL100 REAL NOT NULL,\r\n                        ESVLFLUFL REAL NOT NULL,\r\n                        massLFL100 REAL NOT NULL,\r\n                        massLFLUFL REAL NOT NULL,\r\n                        Q9 REAL NOT NULL,\r\n                        FOREIGN KEY (simulation) REFERENCES Simulations(id) ON DELETE CASCADE,\r\n                        FOREIGN KEY (monitor) REFERENCES MonitorRegions(id) ON DELETE CASCADE);";
                        command.ExecuteNonQuery();
                        foreach (var cloud in CFDProject.CurrentCFDProject.CustomGasClouds.Where(c => c != this).ToList())
                        {
                            command.CommandText = "ALTER TABLE MonitorRegionData ADD COLUMN " + cloud.DbColumnName() + " REAL";
                            command.ExecuteNonQuery();
                        }
                        // This INSERT has no column list, so values go in by position. The
                        // recreated table's columns must therefore end up in the same order as
                        // backupInfo.
                        command.CommandText = "INSERT INTO MonitorRegionData SELECT " + backupInfo + " FROM MonitorRegionData_backup";
                        command.ExecuteNonQuery();
                        command.CommandText = "DROP TABLE MonitorRegionData_backup";
                        command.ExecuteNonQuery();
                        // The indexes are lost when the table is dropped and are recreated here.
                        // The unique index allows one row per monitor, simulation, transient flag
                        // and time.
                        command.CommandText = "CREATE UNIQUE INDEX mrdata ON MonitorRegionData(monitor, simulation, transient, time)";
                        command.ExecuteNonQuery();
                        command.CommandText = "CREATE INDEX mrdata_monitor ON MonitorRegionData(monitor)";
                        command.ExecuteNonQuery();
                        command.CommandText = "CREATE INDEX mrdata_simulation ON MonitorRegionData(simulation)";
                        command.ExecuteNonQuery();
                        command.CommandText = "CREATE INDEX mrdata_time ON MonitorRegionData(time)";
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }                    
                }
            }
        }

        /// <summary>
        /// Defaults to the current project. It looks for this cloud's column by filtering the
        /// ADO.NET "Columns" schema collection on column name and table name.
        /// </summary>
        internal bool ColumnExistsInDb(CFDProject project = null)
        {
            if (project == null)
                project = CFDProject.CurrentCFDProject;

            bool result = false;
            using(var f = new SQLiteConnection(project.GetMonitorDbConnection(false)))
            {
                f.Open();
                result = f.GetSchema("Columns").Select("COLUMN_NAME='" + DbColumnName() + "' AND TABLE_NAME='MonitorRegionData'").Length > 0;
            }
            return result;
        }

        /// <summary>
        /// This is "Custom_" plus the first five characters of the Guid's default string. For
        /// example, an id starting "3f2a9c1e-..." gives "Custom_3f2a9".
        /// </summary>
        internal string DbColumnName()
        {
            return "Custom_" + ID.ToString().Substring(0, 5);
        }

        /// <summary>
        /// Iterates the current project's clouds but adds the columns to the database of the given
        /// project, which defaults to the current one. Columns already present are skipped.
        /// </summary>
        internal static void AddColumnsIfNotExistInDb(CFDProject project = null)
        {
            foreach (var v in CFDProject.CurrentCFDProject.CustomGasClouds)
            {
                v.AddColumnToDb(project);
            }
        }
    }
}
