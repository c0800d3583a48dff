/*
 * Builds spreadsheet and CSV exports of CFD post-processing results: gas cloud volumes per monitor
 * region, monitor point, line, surface and ventilation values, single-monitor time series,
 * exceedance curves, detection matrices, risk scenario summaries, coverage charts, inflow tables
 * and depressurization profiles. Most methods follow one path: create a workbook with
 * CreateWorkbook, fill one DataTable per sheet (typically one row per simulation and one column
 * per monitor), pass each table to CreateDataWorksheet, write the package bytes with
 * File.WriteAllBytes and then show a confirmation. Many exports read shared project state through
 * CFDProject.CurrentCFDProject, such as custom gas clouds, the wind rose, simulations and inflows.
 * Methods with a silent flag return the caught exception (null on success) instead of showing it,
 * others report failures through HandleFileSavingException, and InflowsData and
 * ExportDepressurizationData let exceptions reach their caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Threading;

using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;

using devDept.Geometry;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Common.Units;
using Insight.Export;
using Insight.Risk;
using Insight.Risk.Optimization;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// Static export routines layered on the Export base class, whose inherited helpers
    /// (CreateWorkbook, CreateDataWorksheet, AddColumn, AddChart, AddDataTablesToWorksheet,
    /// ShowFileSaveConfirmation, HandleFileSavingException, ExcelDefaultDataStartCell) are called
    /// throughout; the class keeps no state of its own, so every call builds and writes its own
    /// workbook from the arguments and the current project.
    /// </summary>
    class CFDExport : Export.Export
    {
        #region Data Exports

        #region Gas Cloud Exports
        /// <summary>
        /// Chooses the gas cloud exporter from the file extension. The time and peakValuesOnly
        /// arguments only reach the Excel path; the CSV path writes every stored data row of every
        /// simulation instead of one time or the peaks.
        /// </summary>
        internal static Exception ExportGasCloudData(string path, List<MonitorRegion> regions, float time, bool peakValuesOnly, 
            bool silent = false)
        {
            // Path.GetExtension keeps the leading dot and the string comparison is ordinal and
            // case-sensitive, so "clouds.xlsx" goes to the Excel writer while "clouds.XLSX"
            // matches neither branch.
            if (Path.GetExtension(path) == ".xlsx") return ExportGasCloudDataExcel(path, regions, time, peakValuesOnly, silent);
            else if (Path.GetExtension(path) == ".csv") return ExportGasCloudDataCSV(path, regions, silent);
            // Any other extension falls through to null, the same value a successful export
            // returns, and nothing is written or shown.
            return null;
        }


        /// <summary>
        /// Writes one sheet per monitor region with one row per completed fire or inflow
        /// simulation, holding leak data, optional wind and frequency columns, the seven flammable
        /// volume and mass figures and one column per custom gas cloud, then a last sheet of region
        /// geometry. Returns null on success or the exception caught while building or writing the
        /// workbook.
        /// </summary>
        internal static Exception ExportGasCloudDataExcel(string path, List<MonitorRegion> regions, float time, bool peakValuesOnly, 
            bool silent = false)
        {
            Exception exception = null;
            try
            {
                //Create a new ExcelPackage
                ExcelPackage p = CreateWorkbook(true, "Volume Analysis");
                // The wind and risk flags below are derived from the whole fire-and-inflow list,
                // so they set the column layout for every region sheet, not per region.
                List<InflowSimulation> insims = CFDProject.CurrentCFDProject.FireAndInflowSimulations.ToList();
                // Only complete simulations count for the wind flag. When it is true every row
                // gets two wind values, with 0 for simulations whose ventilation case is not a
                // WindSimulation.
                bool hasWind = insims.Any(w => w.IsComplete && w.AssociatedVentilationSimulation is WindSimulation);
                // The risk flag adds a frequency column when any simulation has a positive Risk;
                // rows are then filled from ScenarioFrequency, with 0 where Risk is null.
                bool hasRisk = insims.Any(w => w.Risk != null && w.Risk.Value > 0);
                // Maps the seven volume and mass headers onto positions in the dispersion data
                // array: header k reads dispVolumes[i, order[k]]. Traced: the fifth header, "Q9
                // Volume", reads source index 6, and the two mass headers read indexes 4 and 5.
                int[] order = { 0, 1, 2, 3, 6, 4, 5 };


                //#1 Fill Volume Data
                foreach (MonitorRegion dc in regions)
                {
                    // A fresh table per region. DataTable.Rows.Add fills columns by position, so
                    // the conditional wind and frequency columns added here must stay in step with
                    // the values appended to each row below under the same flags.
                    DataTable table = new DataTable();
                    table.Columns.Add("Simulation Name", typeof(string));
                    table.Columns.Add("Type", typeof(string));
                    table.Columns.Add("Inflow Name", typeof(string));
                    table.Columns.Add("Hole Size, mm", typeof(float));
                    table.Columns.Add("Flow Rate, kg/s", typeof(float));
                    // The same hasWind flag later decides whether two wind values are appended,
                    // keeping column and value counts equal.
                    if (hasWind)
                    {
                        table.Columns.Add("Wind Speed, m/s", typeof(float));
                        table.Columns.Add("Wind Direction, °", typeof(float));
                    }
                    if (hasRisk)
                    {
                        table.Columns.Add("Frequency, 1/yr", typeof(float));
                    }
                    // The volume headers embed Environment.NewLine, so each label is split across
                    // lines inside its header cell; the unit suffix stays at the end.
                    table.Columns.Add("Volume" + Environment.NewLine + " LFL-100%, m³", typeof(float));
                    table.Columns.Add("Volume" + Environment.NewLine + " LFL-UFL, m³", typeof(float));
                    table.Columns.Add("Equivalent" + Environment.NewLine + "Stoichiometric Volume" + Environment.NewLine + 
                        " LFL-100%, m³", typeof(float));
                    table.Columns.Add("Equivalent" + Environment.NewLine + "Stoichiometric Volume" + Environment.NewLine + 
                        " LFL-UFL, m³", typeof(float));
                    table.Columns.Add("Q9 Volume, m³", typeof(float));
                    table.Columns.Add("Mass" + Environment.NewLine + " LFL-100%, kg", typeof(float));
                    table.Columns.Add("Mass" + Environment.NewLine + " LFL-UFL, kg", typeof(float));

                    // One extra column per custom gas cloud in the project, in the project's list
                    // order, which must match the column order of the custom volume array read
                    // below.
                    foreach (CustomGasCloud custom in CFDProject.CurrentCFDProject.CustomGasClouds)
                    {
                        table.Columns.Add(custom.Variable.Name + Environment.NewLine + custom.InequalityText() + ", m³", typeof(float));
                    }

                    // Rows of both data arrays below line up with this list by index, so
                    // completed[i] is the simulation for row i of dispVolumes and customVolumes.
                    List<InflowSimulation> completed = CFDSimulationWrapper.GetCompletedSimulations<InflowSimulation>(insims);
                    // With peakValuesOnly the maximum over time is used for each quantity;
                    // otherwise values at the requested time are fetched. The same choice is made
                    // for the custom cloud volumes.
                    float?[,] dispVolumes = peakValuesOnly ? CFDSimulationWrapper.GetAllDispersionDataMax(completed.ToList<CFDSimulationWrapper>(), dc) :
                        CFDSimulationWrapper.GetAllDispersionData(completed.ToList<CFDSimulationWrapper>(), dc, time);
                    float?[,] customVolumes = peakValuesOnly ? CFDSimulationWrapper.GetAllCustomDataMax(completed.ToList<CFDSimulationWrapper>(), dc) :
                        CFDSimulationWrapper.GetAllCustomData(completed.ToList<CFDSimulationWrapper>(), dc, time);

                    // One table row per completed simulation, in the order returned by
                    // GetCompletedSimulations.
                    for (int i = 0; i < completed.Count; i ++)
                    {
                        InflowSimulation iw = completed[i];
                        // Fire simulations are listed with type "Fire" and get 0 in all seven
                        // standard volume columns, though their custom cloud values are still
                        // written.
                        bool fire = iw is FireSimulation;
                        // Only the first inflow of each simulation is reported. A simulation with
                        // an empty Inflows list makes this index throw, which ends the whole
                        // export in the catch block below.
                        Inflow inf = iw.Inflows[0];
                        // For a HighPressureLeak this is the hole surface diameter; for other
                        // inflows the CharacteristicLength. Either is multiplied by 1000 when
                        // placed in the "Hole Size, mm" column.
                        double holeArea = inf is HighPressureLeak ? (inf as HighPressureLeak).HoleSurface.Diameter.Value : inf.CharacteristicLength;
                        double massFlow = inf.MassFlowRate.Value;
                        WindSimulation wind = iw.AssociatedVentilationSimulation as WindSimulation;

                        // These five values fill the five fixed leading columns in order: name,
                        // type, inflow name, hole size in mm and mass flow rate.
                        List<object> row = new List<object>(5) { iw.SimulationName, fire ? "Fire" : "Dispersion", inf.Name, holeArea * 1000, massFlow };

                        if (hasWind)
                        {
                            // Without an associated wind case the speed and direction cells hold 0
                            // rather than being left empty.
                            row.Add(wind != null ? wind.WindSpeed.Value : 0d);
                            row.Add(wind != null ? wind.CompassWindDirection : 0d);
                        }

                        if (hasRisk)
                        {
                            // The check is on Risk but the value written is ScenarioFrequency; a
                            // null Risk writes 0.
                            row.Add(iw.Risk != null ? iw.ScenarioFrequency.Value : 0d);
                        }

                        // Reorders the dispersion values into header order through the order
                        // array; a missing value (null) or a fire simulation writes 0f.
                        foreach (int index in order)
                        {
                            row.Add(!fire && dispVolumes[i, index].HasValue ? dispVolumes[i, index].Value : 0f);
                        }

                        // Custom cloud columns are filled by index c, so column c must correspond
                        // to index c of the project's CustomGasClouds list; nulls become 0f.
                        for (int c = 0; c < CFDProject.CurrentCFDProject.CustomGasClouds.Count; c++)
                        {
                            row.Add(customVolumes[i, c].HasValue ? customVolumes[i, c].Value : 0f);
                        }

                        // ToArray turns the value list into the positional item array expected by
                        // Rows.Add.
                        table.Rows.Add(row.ToArray());
                    }

                    // Sheet name is the region name plus " Cloud Data", e.g. region "Deck A" gives
                    // "Deck A Cloud Data".
                    CreateDataWorksheet(p, dc.Name + " Cloud Data", table, true, false);
                }


                //#2 Monitor Region Data
                DataTable dt = new DataTable();
                // The geometry sheet lists each region once, with its minimum and maximum corner
                // coordinates, total and open volume and congestion ratio, after all per-region
                // data sheets.
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("x1, m", typeof(float));
                dt.Columns.Add("y1, m", typeof(float));
                dt.Columns.Add("z1, m", typeof(float));
                dt.Columns.Add("x2, m", typeof(float));
                dt.Columns.Add("y2, m", typeof(float));
                dt.Columns.Add("z2, m", typeof(float));
                dt.Columns.Add("Volume, m³", typeof(float));
                dt.Columns.Add("Open Volume, m³", typeof(float));
                dt.Columns.Add("Congestion Ratio", typeof(float));

                foreach (MonitorRegion dc in regions)
                {
                    dt.Rows.Add(new object[] 
                    {
                        dc.Name, 
                        dc.MinPoint.X, 
                        dc.MinPoint.Y,
                        dc.MinPoint.Z,
                        dc.MaxPoint.X,
                        dc.MaxPoint.Y,
                        dc.MaxPoint.Z,
                        dc.Volume.Value,
                        dc.OpenVolume.Value,
                        dc.CongestionRatio
                    });
                }
                // Added last, so it follows the cloud data sheets in the workbook.
                CreateDataWorksheet(p, "Monitor Region Data", dt, true, false);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                // The confirmation is shown only after the file bytes were written without error,
                // and never in silent mode.
                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                // In silent mode the error is not shown; the caller gets it back as the return
                // value instead.
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            // Null means the file was written; otherwise the exception that stopped the export.
            return exception;
        }


        /// <summary>
        /// Writes a plain-text report with one block per region and, inside it, one block per
        /// completed inflow simulation: a name line, a header line and then every stored data row
        /// of that simulation for the region. Returns null on success or the caught exception.
        /// </summary>
        internal static Exception ExportGasCloudDataCSV(string path, List<MonitorRegion> regions, bool silent = false)
        {
            Exception exception = null;
            try
            {
                StringBuilder sb = new StringBuilder();

                // Fixed part of the header with eight fields, time first; custom cloud fields are
                // appended after these, so the field count equals itemCount below.
                string header = "t[secs], LFL-100% [m3], LFL - UFL[m3], ESV(LFL - 100%)[m3], ESV(LFL - UFL)[m3], Q9[m3], Mass(LFL - 100%)[kg], Mass(LFL - UFL)[kg]";
                // Each custom cloud adds one header field built from its variable name, its
                // bound(s) and unit. Traced with variable "T", Between, lower 300, upper 400, unit
                // "K": the field is "T(300<K<400)[m3]". Commas in the variable name are replaced
                // by spaces so the field does not split the CSV line.
                foreach (CustomGasCloud custom in CFDProject.CurrentCFDProject.CustomGasClouds)
                {
                    header += "," + custom.Variable.Name.Replace(',', ' ') + "(" +
                        (custom.Inequality == Insight.Common.Inequalities.Between ?
                            (custom.LowerValue.ToString() + "<" + custom.Variable.UnitString + "<" + custom.UpperValue.ToString()) :
                            Utilities.InequalitySigns[custom.Inequality] + custom.LowerValue.ToString() + " " + custom.Variable.UnitString) +
                            ")[m3]";
                }

                // Unlike the Excel export, this reads the project's InflowSimulations list,
                // keeping only completed ones, and works through the base wrapper type expected by
                // GetAllDispersionData.
                List<CFDSimulationWrapper> sims = CFDSimulationWrapper.GetCompletedSimulations<InflowSimulation>(CFDProject.CurrentCFDProject.InflowSimulations).ToList<CFDSimulationWrapper>();

                // Eight standard fields plus one per custom cloud.
                int itemCount = 8 + CFDProject.CurrentCFDProject.CustomGasClouds.Count;
                // Maps output field i to source column order[i] of each data row. Traced: the
                // sixth field, "Q9[m3]", reads column 7, the two mass fields read columns 5 and 6,
                // and custom clouds continue at 8; with two custom clouds the list ends 8, 9 and
                // itemCount is 10.
                List<int> order = new List<int> { 0, 1, 2, 3, 4, 7, 5, 6 };
                order.AddRange(Enumerable.Range(8, CFDProject.CurrentCFDProject.CustomGasClouds.Count));
                // One buffer reused for every output line; every element is overwritten before
                // each line is joined, so no values leak between rows.
                float[] data = new float[itemCount];

                foreach (MonitorRegion region in regions)
                {
                    // Region name starts each block; it is not comma-escaped, unlike simulation
                    // names.
                    sb.AppendLine("REGION: " + region.Name);

                    // Returns a dictionary keyed by simulation whose values are two-dimensional
                    // arrays, read below as [row, column] with nullable cells.
                    var alldata = CFDSimulationWrapper.GetAllDispersionData(sims, region);
                    for (int j = 0; j < sims.Count; j++)
                    {
                        CFDSimulationWrapper sim = sims[j];
                        // Commas in the simulation name become spaces. The full header is repeated
                        // for every simulation block.
                        sb.AppendLine("SIMULATION: " + sim.SimulationName.Replace(',', ' '));
                        sb.AppendLine(header);

                        // A simulation missing from the dictionary still produces its name and
                        // header lines, followed by no data rows.
                        if (alldata.ContainsKey(sim))
                        {
                            var table = alldata[sim];

                            // Number of data rows for this simulation in this region; zero rows
                            // gives just the two header lines.
                            int dataCount = table.GetLength(0);
                            for (int k = 0; k < dataCount; k++)
                            {
                                for (int i = 0; i < itemCount; i++)
                                {
                                    // Null cells are written as 0.
                                    data[i] = (table[k, order[i]].HasValue) ? table[k, order[i]].Value : 0;
                                }

                                // string.Join formats each float with its default ToString and
                                // separates fields with commas.
                                sb.AppendLine(string.Join(",", data));
                            }
                        }
                    }
                }

                // The whole report is built in memory and written in one call, so a failure before
                // this line leaves no file.
                File.WriteAllText(path, sb.ToString());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }
        #endregion

        #region Monitoring Data Exports

        /// <summary>
        /// Writes one sheet per selected variable, each with one row per simulation and one column
        /// per monitor point, plus a sheet of point coordinates. Rows carry leak data for inflow
        /// simulations, optional wind and frequency columns, and the monitor values at the given
        /// time or their peaks. Returns null on success or the caught exception.
        /// </summary>
        internal static Exception ExportMonitorPointData(string path, List<MonitorPoint> monitorPoints,
            List<PostVariable> variables, List<CFDSimulationWrapper> simulations, float time, bool autoHide, 
            bool peakValuesOnly, bool silent = false)
        {
            Exception exception = null;
            try
            {
                //Create a new ExcelPackage
                bool transient = (time != float.MaxValue || peakValuesOnly);
                ExcelPackage p = CreateWorkbook(true, "Monitor Point Data" + (transient ? ((peakValuesOnly ? " Max values" : " at t = " + time.ToString("g3")) + " s") : ""));

                // The monitor points are passed as their Monitor base type because the data
                // fetchers below take a list of Monitor.
                List<Monitor> monitors = monitorPoints.ToList<Monitor>();

                // Wind columns appear when any simulation is itself a WindSimulation or an inflow
                // simulation tied to one.
                bool hasWind = simulations.Any(w => w is WindSimulation || w is InflowSimulation && (w as InflowSimulation).AssociatedVentilationSimulation is WindSimulation);
                bool hasRisk = simulations.Where(w => w is InflowSimulation).Any(w => (w as InflowSimulation).Risk != null && (w as InflowSimulation).Risk.Value > 0);
                // Five fixed columns (name, type, inflow name, hole size, flow rate), seven with
                // the two wind columns, plus one for frequency. With wind and risk lastCommon is
                // 8: frequency sits in cell 7 and the first monitor value in cell 8.
                int lastCommon = hasWind ? 7 : 5;
                if (hasRisk) lastCommon++;

                object[] cells;

                // Each variable gets its own sheet, named by the variable.
                foreach (PostVariable variable in variables)
                {
                    // With autoHide, simulations without stored data for this variable are
                    // dropped; otherwise all given simulations are used.
                    var simulationsToUse = autoHide ? simulations.Where(s => s.HasDataFor(variable, false)).ToList() : simulations;

                    // A transient request further keeps only transient simulations for which the
                    // variable is valid at time index 0.
                    if (transient) simulationsToUse = simulationsToUse.Where(w => w.Simulation.IsTransient && variable.IsValid(w, 0)).ToList();

                    // No sheet is created for a variable when no simulation remains.
                    if (simulationsToUse.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dt.Columns.Add("Simulation Name", typeof(string));
                        dt.Columns.Add("Type", typeof(string));
                        dt.Columns.Add("Inflow Name", typeof(string));
                        dt.Columns.Add("Hole Size, mm", typeof(float));
                        dt.Columns.Add("Flow Rate, kg/s", typeof(float));
                        if (hasWind)
                        {
                            dt.Columns.Add("Wind Speed, m/s", typeof(float));
                            dt.Columns.Add("Wind Direction, °", typeof(float));
                        }
                        if (hasRisk)
                        {
                            dt.Columns.Add("Frequency, 1/yr", typeof(float));
                        }

                        // One column per monitor point, labelled with the point name and the
                        // variable's unit on a second line.
                        foreach (MonitorPoint ma in monitorPoints)
                        {
                            AddColumn(dt, ma.Name + Environment.NewLine + variable.UnitString, typeof(double));
                        }

                        // Rows of this array follow simulationsToUse in order and columns follow
                        // monitorPoints, which is why arrayindex advances once per simulation
                        // below.
                        float?[,] values = peakValuesOnly ? CFDSimulationWrapper.GetMonitorDataMax(simulationsToUse, monitors, variable, "value") :
                           CFDSimulationWrapper.GetMonitorData(simulationsToUse, monitors, variable, "value", time);

                        int arrayindex = 0;

                        foreach (CFDSimulationWrapper wrapper in simulationsToUse)
                        {
                            // FireSimulation is tested first, so fire simulations are labelled
                            // "Fire" even where they also pass the InflowSimulation test.
                            bool fire = wrapper is FireSimulation;
                            bool inflow = !(wrapper is FireSimulation) && wrapper is InflowSimulation;
                            // Sized for the fixed columns plus one per monitor point; cells that
                            // no branch below sets stay null, e.g. leak columns for ventilation
                            // simulations.
                            cells = new object[monitorPoints.Count + lastCommon];
                            cells[0] = wrapper.SimulationName;
                            if (fire) cells[1] = "Fire";
                            else if (inflow) cells[1] = "Dispersion";
                            else cells[1] = "Ventilation";

                            // Only inflow simulations fill the inflow name, hole size (scaled by
                            // 1000 for mm) and flow rate cells, from their first inflow.
                            if (wrapper is InflowSimulation)
                            {
                                Inflow inf = (wrapper as InflowSimulation).Inflows[0];
                                double holeArea = (inf is HighPressureLeak ? (inf as HighPressureLeak).HoleSurface.Diameter.Value : inf.CharacteristicLength);
                                double massFlow = inf.MassFlowRate.Value;
                                cells[2] = inf.Name;
                                cells[3] = holeArea * 1000;
                                cells[4] = massFlow;
                            }

                            if (hasWind)
                            {
                                // A wind simulation reports its own speed and direction; an inflow
                                // simulation reports those of its associated wind case; other
                                // simulations leave cells 5 and 6 null.
                                WindSimulation ws = null;
                                if (wrapper is WindSimulation) ws = wrapper as WindSimulation;
                                else if (wrapper is InflowSimulation && (wrapper as InflowSimulation).AssociatedVentilationSimulation is WindSimulation) ws = (wrapper as InflowSimulation).AssociatedVentilationSimulation as WindSimulation;
                                if (ws != null)
                                {
                                    cells[5] = ws.WindSpeed.Value;
                                    cells[6] = ws.CompassWindDirection;
                                }
                            }

                            if (hasRisk)
                            {
                                // The frequency column is always the last fixed column, whether or
                                // not the wind columns are present.
                                int a = lastCommon - 1;
                                if (wrapper is InflowSimulation)
                                {
                                    cells[a] = (wrapper as InflowSimulation).ScenarioFrequency.Value;
                                }
                            }

                            // Missing monitor values are written as 0 and shifted past the fixed
                            // columns.
                            for (int i = 0; i < monitorPoints.Count; i++)
                            {
                                cells[i + lastCommon] = (values[arrayindex, i].HasValue ? values[arrayindex, i].Value : 0);
                            }

                            // The cells array is freshly allocated per row above, so each row
                            // keeps its own values.
                            dt.Rows.Add(cells);
                            arrayindex++;
                        }
                        // Sheet name is the variable's Name, so two variables with the same Name
                        // would ask for the same sheet name.
                        CreateDataWorksheet(p, variable.Name, dt, true, false);
                    }
                }


                //Monitor Point Locations
                DataTable pt = new DataTable();
                // Coordinates of every monitor point passed in, even those whose columns had no
                // data.
                pt.Columns.Add("Name", typeof(string));
                pt.Columns.Add("x, m", typeof(float));
                pt.Columns.Add("y, m", typeof(float));
                pt.Columns.Add("z, m", typeof(float));
                foreach (MonitorPoint ma in monitorPoints)
                {
                    pt.Rows.Add(new object[] { ma.Name, ma.Point.X, ma.Point.Y, ma.Point.Z });
                }
                // Written after all variable sheets.
                CreateDataWorksheet(p, "Monitor Point Data", pt, true, false);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }


        /// <summary>
        /// Writes surface results selected by integer indexes 0 to 6 into the parallel name, unit
        /// and field arrays below, one sheet per index, only for fire simulations, then a sheet of
        /// surface properties. Some indexes have a solar or unit offset added to each stored value.
        /// Returns null on success or the caught exception.
        /// </summary>
        internal static Exception ExportMonitorSurfaceData(string path, List<MonitorSurface> monitorSurfaces,
            List<int> variables, List<CFDSimulationWrapper> simulations, float time, bool peakValuesOnly,
            bool silent = false)
        {
            Exception exception = null;
            try
            {
                //Create a new ExcelPackage
                bool transient = (time != float.MaxValue || peakValuesOnly);
                ExcelPackage p = CreateWorkbook(true, "Monitor Surface Data" + (transient ? ((peakValuesOnly ? " Max values" : " at t = " + time.ToString("g3")) + " s") : ""));

                List<Monitor> monitors = monitorSurfaces.ToList<Monitor>();

                // Here both flags look only at fire simulations; the risk flag tests
                // ScenarioFrequency rather than Risk.
                bool hasWind = simulations.Any(w => w is FireSimulation && (w as FireSimulation).AssociatedVentilationSimulation is WindSimulation);
                bool hasRisk = simulations.Where(w => w is FireSimulation).Any(w => (w as FireSimulation).ScenarioFrequency != null && (w as FireSimulation).ScenarioFrequency.Value > 0);
                // Five fixed columns here are name, inflow name, hole size, flow rate and total
                // power; wind adds two and frequency one.
                int lastCommon = hasWind ? 7 : 5;
                if (hasRisk) lastCommon++;

                // The three arrays are indexed by the same variable number. Indexes 5 and 6 both
                // read the "maxTemperature" field; index 5 is labelled K and index 6 °C, the
                // conversion coming from the offset set in the switch.
                string[] dataNames = { "Total Heating", "Radiative Heating", "Convective Heating", "Average Heat Flux", 
                                      "Max Heat Flux", "Max Temperature", "Max Temperature"};
                string[] units = { "kW", "kW", "kW", "kW/m²", "kW/m²", "K", "°C" };
                string[] varNames = { "totalHeating", "radiativeHeating", "convectiveHeating", "heatFluxAve", "heatFluxMax", "maxTemperature", "maxTemperature" };
                // Optional per-surface offset added to each stored value; null means no offset.
                Func<MonitorSurface, float> getValue;
                object[] cells;

                foreach(int variable in variables)
                {
                    // Picks the offset for this variable index.
                    switch (variable)
                    {
                        // Indexes 0 and 1 both add the surface's solar total heat flux to each
                        // stored value.
                        case 0:
                        case 1:
                            getValue = new Func<MonitorSurface, float>((ms) => (float)ms.SolarTotalHeatFlux());
                            break;
                        // Index 3 adds the surface's solar average heat flux.
                        case 3:
                            getValue = new Func<MonitorSurface, float>((ms) => (float)ms.SolarAverageHeatFlux());
                            break;
                        // Index 4 adds emissivity times the site solar radiation intensity, scaled
                        // by 0.001, to the maximum heat flux reported in kW/m².
                        case 4:
                            getValue = new Func<MonitorSurface, float>((ms) => (float)(ms.Emissivity * 0.001 * CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity));
                            break;
                        // Index 6 adds -273.15 to turn the stored Kelvin temperature into °C; a
                        // stored 573.15 is written as 300.
                        case 6:
                            getValue = new Func<MonitorSurface, float>((ms) => -273.15f);
                            break;
                        // Indexes 2 and 5 use the stored values unchanged.
                        default:
                            getValue = null;
                            break;
                    }

                    // Only fire simulations are reported on surface sheets.
                    var simulationsToUse = simulations.Where(w => w is FireSimulation).ToList();

                    // The transient filter here checks IsTransient only, with no per-variable
                    // validity test.
                    if (transient) simulationsToUse = simulationsToUse.Where(w => w.Simulation.IsTransient).ToList();

                    if (simulationsToUse.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dt.Columns.Add("Simulation Name", typeof(string));
                        dt.Columns.Add("Inflow Name", typeof(string));
                        dt.Columns.Add("Hole Size, mm", typeof(float));
                        dt.Columns.Add("Flow Rate, kg/s", typeof(float));
                        dt.Columns.Add("Total Power, kW", typeof(float));
                        if (hasWind)
                        {
                            dt.Columns.Add("Wind Speed, m/s", typeof(float));
                            dt.Columns.Add("Wind Direction, °", typeof(float));
                        }
                        if (hasRisk)
                        {
                            dt.Columns.Add("Frequency, 1/yr", typeof(float));
                        }

                        foreach (MonitorSurface ma in monitorSurfaces)
                        {
                            // The column label takes its unit from the variable index, e.g. index
                            // 3 gives a second line "kW/m²".
                            AddColumn(dt, ma.Name + Environment.NewLine + units[variable], typeof(double));
                        }

                        // Surface data is fetched by field name with PostVariable.NullVariable
                        // rather than a PostVariable.
                        float?[,] values = peakValuesOnly ? CFDSimulationWrapper.GetMonitorDataMax(simulationsToUse, monitors, PostVariable.NullVariable, varNames[variable]) :
                           CFDSimulationWrapper.GetMonitorData(simulationsToUse, monitors, PostVariable.NullVariable, varNames[variable], time);

                        int arrayindex = 0;

                        foreach (CFDSimulationWrapper wrapper in simulationsToUse)
                        {
                            // Cells not filled below stay null.
                            cells = new object[monitorSurfaces.Count + lastCommon];
                            cells[0] = wrapper.SimulationName;
                            // Fire simulations fill the inflow name, hole size in mm, flow rate
                            // and total power from their first inflow.
                            if (wrapper is FireSimulation)
                            {
                                // The fire simulation is read through the InflowSimulation type to
                                // reach its inflows.
                                InflowSimulation iw = wrapper as InflowSimulation;
                                Inflow inf = iw.Inflows[0];
                                double holeArea = (inf is HighPressureLeak ? (inf as HighPressureLeak).HoleSurface.Diameter.Value : inf.CharacteristicLength);
                                double massFlow = inf.MassFlowRate.Value;
                                cells[1] = inf.Name;
                                cells[2] = holeArea * 1000;
                                cells[3] = massFlow;
                                // Total power is divided by 1000 for the "Total Power, kW" column;
                                // a stored 2,500,000 is written as 2500.
                                cells[4] = inf.TotalPower.Value / 1000;
                            }

                            // Only associated wind cases can supply wind values here, since the
                            // list holds fire simulations only.
                            if (hasWind)
                            {
                                WindSimulation ws = null;
                                if (wrapper is WindSimulation) ws = wrapper as WindSimulation;
                                else if (wrapper is FireSimulation && (wrapper as FireSimulation).AssociatedVentilationSimulation is WindSimulation) ws = (wrapper as FireSimulation).AssociatedVentilationSimulation as WindSimulation;
                                if (ws != null)
                                {
                                    cells[5] = ws.WindSpeed.Value;
                                    cells[6] = ws.CompassWindDirection;
                                }
                            }

                            if (hasRisk)
                            {
                                // Frequency goes in the last fixed column, as in the other
                                // exports.
                                int a = lastCommon - 1;
                                if (wrapper is FireSimulation)
                                {
                                    cells[a] = (wrapper as FireSimulation).ScenarioFrequency.Value;
                                }
                            }

                            for (int i = 0; i < monitorSurfaces.Count; i++)
                            {
                                // The offset is added only when a stored value exists; a missing
                                // value is written as 0 without offset. Traced for index 6: a
                                // stored 400 is written as 126.85.
                                cells[i + lastCommon] = (values[arrayindex, i].HasValue ? (values[arrayindex, i].Value + (getValue != null ? getValue(monitorSurfaces[i]) : 0)): 0);
                            }

                            dt.Rows.Add(cells);
                            arrayindex++;
                        }
                        // The sheet is named from dataNames, so indexes 5 and 6 produce the same
                        // sheet name.
                        CreateDataWorksheet(p, dataNames[variable], dt, true, false);
                    }
                }


                //Monitor Surface Properties
                DataTable table = new DataTable();
                // One row per surface with its area and emissivity.
                table.Columns.Add("Name", typeof(string));
                table.Columns.Add("Surface Area, m²", typeof(float));
                table.Columns.Add("Emissivity", typeof(float));
                foreach (MonitorSurface ma in monitorSurfaces)
                {
                    table.Rows.Add(new object[] { ma.Name, ma.SurfaceArea.Value, ma.Emissivity });
                }
                CreateDataWorksheet(p, "Monitor Surface Data", table, true, false);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }


        /// <summary>
        /// Writes one sheet per variable with one row per simulation and one column per monitor
        /// line, using the stored field named by dataColumn, plus a sheet of line end points.
        /// Returns null on success or the caught exception.
        /// </summary>
        internal static Exception ExportMonitorLineData(string path, List<MonitorLine> monitorLines,
            List<PostVariable> variables, List<CFDSimulationWrapper> simulations, float time, bool autoHide, bool peakValuesOnly, 
            string dataColumn, bool silent = false)
        {
            Exception exception = null;
            try
            {
                //Create a new ExcelPackage
                ExcelPackage p = CreateWorkbook(true, "Monitor Line Data");
                object[] cells;

                List<Monitor> monitors = monitorLines.ToList<Monitor>();

                bool hasWind = simulations.Any(w => w is WindSimulation || w is InflowSimulation && (w as InflowSimulation).AssociatedVentilationSimulation is WindSimulation);
                bool hasRisk = simulations.Where(w => w is InflowSimulation).Any(w => (w as InflowSimulation).Risk != null && (w as InflowSimulation).Risk.Value > 0);
                int lastCommon = hasWind ? 7 : 5;
                if (hasRisk) lastCommon++;

                // Integrated line values get ".m" appended to the unit in every column label.
                string unitAddition = dataColumn == "integrated" ? ".m" : "";

                foreach (PostVariable variable in variables)
                {

                    // Unlike the point and surface exports there is no transient filter and no
                    // empty check, so a sheet is written for every variable even when no
                    // simulation remains.
                    var simulationsToUse = autoHide ? simulations.Where(s => s.HasDataFor(variable, false)).ToList() : simulations;

                    DataTable dt = new DataTable();
                    dt.Columns.Add("Simulation Name", typeof(string));
                    dt.Columns.Add("Type", typeof(string));
                    dt.Columns.Add("Inflow Name", typeof(string));
                    dt.Columns.Add("Hole Size, mm", typeof(float));
                    dt.Columns.Add("Flow Rate, kg/s", typeof(float));
                    if (hasWind)
                    {
                        dt.Columns.Add("Wind Speed, m/s", typeof(float));
                        dt.Columns.Add("Wind Direction, °", typeof(float));
                    }
                    if (hasRisk)
                    {
                        dt.Columns.Add("Frequency, 1/yr", typeof(float));
                    }

                    foreach (MonitorLine ma in monitorLines)
                    {
                        // Label is the line name with the variable's unit and the optional ".m" on
                        // a second line.
                        AddColumn(dt, ma.Name + Environment.NewLine + variable.UnitString + unitAddition, typeof(double));
                    }

                    // The same dataColumn name selects the stored field for both the peak and the
                    // timed fetch.
                    float?[,] values = peakValuesOnly ? CFDSimulationWrapper.GetMonitorDataMax(simulationsToUse, monitors, variable, dataColumn) :
                        CFDSimulationWrapper.GetMonitorData(simulationsToUse, monitors, variable, dataColumn, time);

                    int arrayindex = 0;
                    foreach (CFDSimulationWrapper wrapper in simulationsToUse)
                    {
                        bool fire = wrapper is FireSimulation;
                        bool inflow = !(wrapper is FireSimulation) && wrapper is InflowSimulation;
                        // Cells not filled below stay null.
                        cells = new object[monitorLines.Count + lastCommon];
                        cells[0] = wrapper.SimulationName;
                        // Fire is tested first, then plain inflow; everything else is labelled
                        // "Ventilation".
                        if (fire) cells[1] = "Fire";
                        else if (inflow) cells[1] = "Dispersion";
                        else cells[1] = "Ventilation";

                        // Leak columns come from the first inflow of inflow-type simulations only.
                        if (wrapper is InflowSimulation)
                        {
                            Inflow inf = (wrapper as InflowSimulation).Inflows[0];
                            double holeArea = (inf is HighPressureLeak ? (inf as HighPressureLeak).HoleSurface.Diameter.Value : inf.CharacteristicLength);
                            double massFlow = inf.MassFlowRate.Value;
                            cells[2] = inf.Name;
                            cells[3] = holeArea * 1000;
                            cells[4] = massFlow;
                        }

                        if (hasWind)
                        {
                            WindSimulation ws = null;
                            if (wrapper is WindSimulation) ws = wrapper as WindSimulation;
                            else if (wrapper is InflowSimulation && (wrapper as InflowSimulation).AssociatedVentilationSimulation is WindSimulation) ws = (wrapper as InflowSimulation).AssociatedVentilationSimulation as WindSimulation;
                            if (ws != null) 
                            {
                                cells[5] = ws.WindSpeed.Value;
                                cells[6] = ws.CompassWindDirection;
                            }
                        }

                        if (hasRisk)
                        {
                            // Frequency sits in the last fixed column.
                            int a = lastCommon - 1;
                            if (wrapper is InflowSimulation)
                            {
                                cells[a] = (wrapper as InflowSimulation).ScenarioFrequency.Value;
                            }
                        }

                        // Missing values become 0.
                        for (int i = 0; i < monitorLines.Count; i++)
                        {
                            cells[i + lastCommon] = (values[arrayindex, i].HasValue ? values[arrayindex, i].Value : 0);
                        }

                        dt.Rows.Add(cells);
                        arrayindex++;
                    }

                    // Sheet name is dataColumn with its first letter capitalised plus the variable
                    // name; "integrated" and a variable named "V" give "Integrated V". An empty
                    // dataColumn makes dataColumn[0] throw, which is caught below.
                    CreateDataWorksheet(p, char.ToUpper(dataColumn[0]) + dataColumn.Substring(1) + " " + variable.Name, dt, true, false);
                }


                //Monitor Line Locations
                DataTable table = new DataTable();
                // End points of each monitor line.
                table.Columns.Add("Name", typeof(string));
                table.Columns.Add("x1, m", typeof(float));
                table.Columns.Add("y1, m", typeof(float));
                table.Columns.Add("z1, m", typeof(float));
                table.Columns.Add("x2, m", typeof(float));
                table.Columns.Add("y2, m", typeof(float));
                table.Columns.Add("z2, m", typeof(float));
                foreach (MonitorLine ma in monitorLines)
                {
                    table.Rows.Add(new object[] { ma.Name, ma.Point1.X, ma.Point1.Y, ma.Point1.Z, ma.Point2.X, ma.Point2.Y, ma.Point2.Z });
                }
                CreateDataWorksheet(p, "Monitor Line Data", table, true, false);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }

        /// <summary>
        /// Writes four fixed sheets (air changes, average velocity, minimum and average wind chill)
        /// with one row per given simulation and one column per monitor region. Failures are shown
        /// through HandleFileSavingException and nothing is returned.
        /// </summary>
        internal static void ExportVentilationData(string path, List<MonitorRegion> monitorRegions, List<CFDSimulationWrapper> simulations)
        {
            try
            {
                //Create a new ExcelPackage
                ExcelPackage p = CreateWorkbook(true, "Ventilation Data");
                object[] cells;

                // Wind columns appear when any simulation is a wind case or an inflow case tied to
                // one.
                bool hasWind = simulations.Any(w => 
                    (w is WindSimulation) || 
                    (w is InflowSimulation && (w as InflowSimulation).AssociatedVentilationSimulation is WindSimulation));
                // Only the name column is fixed; wind adds speed, direction and probability,
                // giving 4.
                int lastCommon = hasWind ? 4 : 1;

                // The three arrays are indexed together by n; e.g. n = 0 reads field "airchanges"
                // into a sheet named "Air Changes" with unit "1/hour".
                string[] dataNames = { "Air Changes", "Ave Velocity", "Min Wind Chill", "Ave Wind Chill"};
                string[] units = { "1/hour", "m/s", "°C", "°C" };
                string[] varNames = { "airchanges", "averageVelocity", "minWindChill", "aveWindChill" };

                // Exactly four passes, one per entry of the arrays above.
                for (int n = 0; n < 4; n++)
                {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Simulation Name", typeof(string));
                    if (hasWind)
                    {
                        dt.Columns.Add("Wind Speed, m/s", typeof(float));
                        dt.Columns.Add("Wind Direction, °", typeof(float));
                        // Probability is typed double, unlike the float speed and direction
                        // columns.
                        dt.Columns.Add("Wind Probability, %", typeof(double));
                    }

                    foreach (MonitorRegion ma in monitorRegions)
                    {
                        AddColumn(dt, ma.Name + Environment.NewLine + units[n], typeof(double));
                    }

                    // No PostVariable is passed and time is float.MaxValue; rows follow the
                    // simulations list in order and columns follow monitorRegions.
                    float?[,] values = CFDSimulationWrapper.GetMonitorData(simulations, monitorRegions.ToList<Monitor>(), null, varNames[n], float.MaxValue);

                    for (int i = 0; i < simulations.Count; i++)
                    {
                        CFDSimulationWrapper wrapper = simulations[i];
                        cells = new object[monitorRegions.Count + lastCommon];
                        cells[0] = wrapper.SimulationName;
                        if (hasWind)
                        {
                            WindSimulation ws = null;
                            if (wrapper is WindSimulation) ws = wrapper as WindSimulation;
                            else if (wrapper is InflowSimulation && (wrapper as InflowSimulation).AssociatedVentilationSimulation is WindSimulation) ws = (wrapper as InflowSimulation).AssociatedVentilationSimulation as WindSimulation;
                            if (ws != null)
                            {
                                cells[1] = ws.WindSpeed.Value;
                                cells[2] = ws.CompassWindDirection;
                                // Probability is written as a percentage through PercentValue.
                                cells[3] = ws.Probability.PercentValue;
                            }
                        }

                        for (int a = 0; a < monitorRegions.Count; a++)
                        {
                            // Missing values become 0.
                            cells[a + lastCommon] = (values[i, a].HasValue ? values[i, a].Value : 0);
                        }

                        dt.Rows.Add(cells);
                    }

                    // One sheet per data name.
                    CreateDataWorksheet(p, dataNames[n], dt, true, false);
                }

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }


        #endregion

        #region Transient Exports

        /// <summary>
        /// Writes one simulation's time series at one monitor point as a two-column sheet (time,
        /// value) with a chart over its rows. Failures are shown, not returned.
        /// </summary>
        internal static void ExportTransientMonitorPointDataExcel(string path, CFDSimulationWrapper wrapper, MonitorPoint point, 
            PostVariable variable, List<TransientDataBit> transientData)
        {
            try
            {
                //Create a new ExcelPackage
                ExcelPackage p = CreateWorkbook(true, wrapper.SimulationName + ": " + point.Name + " Transient Data");

                // The value column label is the variable name with its unit on a second line.
                DataTable dt = new DataTable();
                dt.Columns.Add("Time, seconds", typeof(double));
                dt.Columns.Add(variable.Name + Environment.NewLine + variable.UnitString, typeof(double));

                for (int i = 0; i < transientData.Count; i ++)
                {
                    dt.Rows.Add(new object[] { transientData[i].Time, transientData[i].Value });
                }

                // The created sheet is kept so the chart can be added to it.
                ExcelWorksheet ws = CreateDataWorksheet(p, "Transient Data", dt, true, false);

                // The chart is told how many data rows exist so its ranges cover exactly the
                // transientData entries.
                AddChart(ws, wrapper.SimulationName + ": " + point.Name + " Transient Data",
                                    "Time, seconds", variable.FullName, transientData.Count);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }


        /// <summary>
        /// Writes one simulation's time series for one monitor line; index selects the line
        /// quantity whose type name prefixes the label, and index 3 adds ".m" to the unit.
        /// </summary>
        internal static void ExportTransientMonitorLineDataExcel(string path, CFDSimulationWrapper wrapper, MonitorLine line,
            PostVariable variable, List<TransientDataBit> transientData, int index)
        {
            try
            {
                //Create a new ExcelPackage
                ExcelPackage p = CreateWorkbook(true, wrapper.SimulationName + ": " + line.Name + " Transient Data");

                DataTable dt = new DataTable();
                dt.Columns.Add("Time, seconds", typeof(double));
                // Traced: index 3 with a variable whose UnitString is "u" labels the column "<type
                // name> <variable name>" with "u.m" on the second line.
                dt.Columns.Add(MonitorLine.GetTypeName(index) + " " + variable.Name + Environment.NewLine + variable.UnitString + (index == 3 ? ".m" : ""), typeof(double));

                for (int i = 0; i < transientData.Count; i++)
                {
                    dt.Rows.Add(new object[] { transientData[i].Time, transientData[i].Value });
                }

                ExcelWorksheet ws = CreateDataWorksheet(p, "Transient Data", dt, true, false);

                AddChart(ws, wrapper.SimulationName + ": " + line.Name + " Transient Data",
                                    "Time, seconds", variable.FullName, transientData.Count);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }


        /// <summary>
        /// Writes one simulation's time series for one monitor surface; the variable index selects
        /// the name and unit from the arrays below.
        /// </summary>
        internal static void ExportTransientMonitorSurfaceDataExcel(string path, CFDSimulationWrapper wrapper, MonitorSurface surface, 
            int variable, List<TransientDataBit> transientData)
        {
            try
            {
                //Create a new ExcelPackage
                ExcelPackage p = CreateWorkbook(true, wrapper.SimulationName + ": " + surface.Name + " Transient Data");
                DataTable dt = new DataTable();

                // Same index-to-label tables as the surface export, without its value offsets;
                // values are written as stored.
                string[] dataNames = { "Total Heating", "Radiative Heating", "Convective Heating", "Average Heat Flux", 
                                      "Max Heat Flux", "Max Temperature", "Max Temperature"};
                string[] units = { "kW", "kW", "kW", "kW/m²", "kW/m²", "K", "°C" };

                dt.Columns.Add("Time, seconds", typeof(double));
                // Out-of-range indexes throw here and are reported through the catch block.
                dt.Columns.Add(dataNames[variable] + Environment.NewLine + units[variable], typeof(double));


                for (int i = 0; i < transientData.Count; i++)
                {
                    dt.Rows.Add(new object[] { transientData[i].Time, transientData[i].Value });
                }

                ExcelWorksheet ws = CreateDataWorksheet(p, "Transient Data", dt, true, false);

                // The y-axis title joins name and unit, e.g. "Total Heating, kW".
                AddChart(ws, wrapper.SimulationName + ": " + surface.Name + " Transient Data",
                                    "Time, seconds", dataNames[variable] + ", " + units[variable], transientData.Count);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }


        /// <summary>
        /// Writes one simulation's time series for one monitor region, labelled with the caller's
        /// name and unit strings.
        /// </summary>
        internal static void ExportTransientMonitorRegionDataExcel(string path, CFDSimulationWrapper wrapper, MonitorRegion region, 
            string variableName, string variableUnit, List<TransientDataBit> transientData)
        {
            try
            {
                //Create a new ExcelPackage
                ExcelPackage p = CreateWorkbook(true, wrapper.SimulationName + ": " + region.Name + " Transient Data");
                DataTable dt = new DataTable();

                dt.Columns.Add("Time, seconds", typeof(double));

                dt.Columns.Add(variableName + Environment.NewLine + variableUnit, typeof(double));


                for (int i = 0; i < transientData.Count; i++)
                {
                    dt.Rows.Add(new object[] { transientData[i].Time, transientData[i].Value });
                }

                ExcelWorksheet ws = CreateDataWorksheet(p, "Transient Data", dt, true, false);

                AddChart(ws, wrapper.SimulationName + ": " + region.Name + " Transient Data",
                                    "Time, seconds", variableName + ", " + variableUnit, transientData.Count);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }
        #endregion

        #region Exceedance Data Exports

        /// <summary>
        /// Turns a simulations-by-points value grid into exceedance curves: for each point, values
        /// sorted ascending with the summed scenario frequency of every value at or above each one.
        /// Each point's table goes side by side on one sheet under a merged title, followed by a
        /// location sheet.
        /// </summary>
        public static Exception ExportPointExceedanceData(string path, MonitorPointDataHeader dataHeader, bool silent = false)
        {
            Exception exception = null;

            // Rows of Data follow ReportingSimulations and columns follow SelectedMonitorPoints,
            // so sims[j] and mons[i] name row j and column i.
            var sims = dataHeader.ReportingSimulations;
            var mons = dataHeader.SelectedMonitorPoints;
            float?[,] vals = dataHeader.Data;
            // The column count is read only when rows exist.
            int dataRows = vals.GetLength(0);
            int dataCols = dataRows > 0 ? vals.GetLength(1) : 0;
            // An empty grid returns an Exception object without throwing, without creating a
            // workbook and without showing anything, even when silent is false.
            if (dataCols == 0 || dataRows == 0) return new Exception("No exceedance data to export");

            try
            {
                // Peak data gives " Max Values"; a time of float.MaxValue gives a single space;
                // otherwise e.g. 12.345 gives " at t = 12.3 s".
                string fileTitle = (dataHeader.PeakTransientSelected ? " Max Values" :
                    (dataHeader.RequestedTime == float.MaxValue ? " " : " at t = " + dataHeader.RequestedTime.ToString("g3") + " s"));
                ExcelPackage p = CreateWorkbook(true, "Monitor Point Exceedance Data" + fileTitle);
                // The sheet is created without a table; the per-point tables are placed on it
                // below.
                ExcelWorksheet ws = CreateDataWorksheet(p, "Exceedance Data", null, false, false);

                // One two-column table per monitor point, filled and positioned by the same index
                // i.
                var tables = new DataTable[dataCols];
                for (int i = 0; i < dataCols; i++)
                {
                    tables[i] = new DataTable();
                    var dt = tables[i];
                    // Each point's title takes two sheet columns starting at 2(i + 1): point 0
                    // uses columns 2 and 3, point 1 columns 4 and 5.
                    int beg = 2 * (i + 1);

                    // First column is the value, second the exceedance frequency.
                    dt.Columns.Add(dataHeader.SelectedVariable.FullName, typeof(float));
                    dt.Columns.Add("Exceedance Frequency, 1/yr", typeof(float));

                    MonitorPoint mon = mons[i];
                    List<(float, double)> values = new List<(float, double)>();
                    // Only inflow simulations contribute, and null values are skipped, so a point
                    // may end with fewer pairs than simulations.
                    for (int j = 0; j < dataRows; j++)
                    {
                        if (sims[j] is InflowSimulation)
                        {
                            float? d = vals[j, i];
                            if (d != null) values.Add((d.Value, (sims[j] as InflowSimulation).ScenarioFrequency.Value));
                        }
                    }
                    if (values.Count > 0)
                    {

                        // Sort by value, then sum frequencies from the top down. Traced: pairs (2,
                        // 0.1), (5, 0.2), (3, 0.3) sort to (2, 0.1), (3, 0.3), (5, 0.2) and
                        // accumulate to (2, 0.6), (3, 0.5), (5, 0.2). OrderBy keeps the input
                        // order of equal values, so tied values get different sums.
                        values = values.OrderBy(d => d.Item1).ToList();
                        // Walks from the second-to-last entry down, so each entry adds the already
                        // accumulated total of the entry above it.
                        for (int j = values.Count - 2; j >= 0; j--)
                        {
                            values[j] = (values[j].Item1, values[j].Item2 + values[j + 1].Item2);
                        }
                        // Pairs with a non-positive value or non-positive accumulated frequency
                        // are dropped after accumulation, so their frequency still counts toward
                        // smaller values.
                        values = values.Where(dv => dv.Item2 > 0 && dv.Item1 > 0).ToList();

                        for (int j = 0; j < values.Count; j++)
                        {
                            dt.Rows.Add(new object[] { values[j].Item1, values[j].Item2 });
                        }
                    }

                    // The point name is merged across its two columns on sheet row 2 and made bold
                    // at size 11.
                    ws.Cells[2, beg, 2, beg + 1].Merge = true;
                    ws.Cells[2, beg].Value = mon.Name;
                    ws.Cells[2, beg].Style.Font.Bold = true;
                    ws.Cells[2, beg].Style.Font.Size = 11;
                    // Row 2 height is set once per point to the same value.
                    ws.Row(2).Height = 25;
                }
                // All tables go onto the sheet in one call, in the same order as the titles.
                AddDataTablesToWorksheet(ws, tables, 3, 2, Color.Black, false, false);


                // Coordinates of the selected monitor points.
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("Name", typeof(string));
                dt2.Columns.Add("x, m", typeof(float));
                dt2.Columns.Add("y, m", typeof(float));
                dt2.Columns.Add("z, m", typeof(float));

                foreach (MonitorPoint mp in mons)
                {
                    dt2.Rows.Add(new object[] { mp.Name, mp.Point.X, mp.Point.Y, mp.Point.Z });
                }
                CreateDataWorksheet(p, "Monitor Point Data", dt2, true, false);

                File.WriteAllBytes(path, p.GetAsByteArray());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }

        /// <summary>
        /// Same exceedance procedure as for points, applied to monitor lines and the database
        /// column selected in the header.
        /// </summary>
        public static Exception ExportLineExceedanceData(string path, MonitorLineDataHeader dataHeader, bool silent = false)
        {
            Exception exception = null;

            var sims = dataHeader.ReportingSimulations;
            var mons = dataHeader.SelectedMonitorLines;
            float?[,] vals = dataHeader.Data;
            int dataRows = vals.GetLength(0);
            int dataCols = dataRows > 0 ? vals.GetLength(1) : 0;
            if (dataCols == 0 || dataRows == 0) return new Exception("No exceedance data to export");


            // The selected column name builds the value label; "integrated" also appends ".m",
            // e.g. "Integrated <variable full name>.m". An empty name makes dbc[0] throw before
            // the try block, so the exception reaches the caller.
            string dbc = dataHeader.GetSelectedDbColumn();
            string colName = char.ToUpper(dbc[0]) + dbc.Substring(1) + " " + dataHeader.SelectedVariable.FullName + (dbc == "integrated" ? ".m" : "");
            try {
                string fileTitle = (dataHeader.PeakTransientSelected ? " Max Values" :
                    (dataHeader.RequestedTime == float.MaxValue ? " " : " at t = " + dataHeader.RequestedTime.ToString("g3") + " s"));
                ExcelPackage p = CreateWorkbook(true, "Monitor Line Exceedance Data" + fileTitle);
                ExcelWorksheet ws = CreateDataWorksheet(p, "Exceedance Data", null, false, false);

                var tables = new DataTable[dataCols];
                for (int i = 0; i < dataCols; i++)
                {
                    tables[i] = new DataTable();
                    var dt = tables[i];
                    int beg = 2 * (i + 1);

                    dt.Columns.Add(colName, typeof(float));
                    dt.Columns.Add("Exceedance Frequency, 1/yr", typeof(float));

                    MonitorLine mon = mons[i];
                    List<(float, double)> values = new List<(float, double)>();
                    for (int j = 0; j < dataRows; j++)
                    {
                        if (sims[j] is InflowSimulation)
                        {
                            float? d = vals[j, i];
                            if (d != null) values.Add((d.Value, (sims[j] as InflowSimulation).ScenarioFrequency.Value));
                        }
                    }
                    if (values.Count > 0)
                    {

                        // Ascending sort followed by the top-down frequency sum, as in the point
                        // exceedance export.
                        values = values.OrderBy(d => d.Item1).ToList();
                        for (int j = values.Count - 2; j >= 0; j--)
                        {
                            values[j] = (values[j].Item1, values[j].Item2 + values[j + 1].Item2);
                        }
                        values = values.Where(dv => dv.Item2 > 0 && dv.Item1 > 0).ToList();

                        for (int j = 0; j < values.Count; j++)
                        {
                            dt.Rows.Add(new object[] { values[j].Item1, values[j].Item2 });
                        }
                    }

                    // Line names are placed as merged titles above each table pair.
                    ws.Cells[2, beg, 2, beg + 1].Merge = true;
                    ws.Cells[2, beg].Value = mon.Name;
                    ws.Cells[2, beg].Style.Font.Bold = true;
                    ws.Cells[2, beg].Style.Font.Size = 11;
                    ws.Row(2).Height = 25;
                }
                AddDataTablesToWorksheet(ws, tables, 3, 2, Color.Black, false, false);


                // End points of the selected lines.
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("Name", typeof(string));
                dt2.Columns.Add("x1, m", typeof(float));
                dt2.Columns.Add("y1, m", typeof(float));
                dt2.Columns.Add("z1, m", typeof(float));
                dt2.Columns.Add("x2, m", typeof(float));
                dt2.Columns.Add("y2, m", typeof(float));
                dt2.Columns.Add("z2, m", typeof(float));


                foreach (MonitorLine mp in mons)
                {
                    dt2.Rows.Add(new object[] { mp.Name, mp.Point1.X, mp.Point1.Y, mp.Point1.Z, mp.Point2.X, mp.Point2.Y, mp.Point2.Z });
                }
                CreateDataWorksheet(p, "Monitor Line Data", dt2, true, false);

                File.WriteAllBytes(path, p.GetAsByteArray());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }

        /// <summary>
        /// Same exceedance procedure for monitor surfaces, labelling values with the header's
        /// selected variable full name.
        /// </summary>
        public static Exception ExportSurfaceExceedanceData(string path, MonitorSurfaceDataHeader dataHeader, bool silent = false)
        {
            Exception exception = null;

            var sims = dataHeader.ReportingSimulations;
            var mons = dataHeader.SelectedMonitorSurfaces;
            float?[,] vals = dataHeader.Data;
            int dataRows = vals.GetLength(0);
            int dataCols = dataRows > 0 ? vals.GetLength(1) : 0;
            if (dataCols == 0 || dataRows == 0) return new Exception("No exceedance data to export");

            try {
                string fileTitle = (dataHeader.PeakTransientSelected ? " Max Values" :
                    (dataHeader.RequestedTime == float.MaxValue ? " " : " at t = " + dataHeader.RequestedTime.ToString("g3") + " s"));
                ExcelPackage p = CreateWorkbook(true, "Monitor Surface Exceedance Data" + fileTitle);
                ExcelWorksheet ws = CreateDataWorksheet(p, "Exceedance Data", null, false, false);

                var tables = new DataTable[dataCols];
                for (int i = 0; i < dataCols; i++)
                {
                    tables[i] = new DataTable();
                    var dt = tables[i];
                    int beg = 2 * (i + 1);

                    dt.Columns.Add(dataHeader.GetSelectedVariableFullName(), typeof(float));
                    dt.Columns.Add("Exceedance Frequency, 1/yr", typeof(float));

                    MonitorSurface mon = mons[i];
                    List<(float, double)> values = new List<(float, double)>();
                    for (int j = 0; j < dataRows; j++)
                    {
                        if (sims[j] is InflowSimulation)
                        {
                            // Reads dataHeader.Data directly rather than the local vals copy; both
                            // name the same array reference.
                            var d = dataHeader.Data[j, i];
                            if (d != null)
                                values.Add((d.Value, (sims[j] as InflowSimulation).ScenarioFrequency.Value));
                        }
                    }
                    if (values.Count > 0)
                    {

                        // Ascending sort then top-down frequency sum, as above.
                        values = values.OrderBy(d => d.Item1).ToList();
                        for (int j = values.Count - 2; j >= 0; j--)
                        {
                            values[j] = (values[j].Item1, values[j].Item2 + values[j + 1].Item2);
                        }
                        values = values.Where(dv => dv.Item2 > 0 && dv.Item1 > 0).ToList();

                        for (int j = 0; j < values.Count; j++)
                        {
                            dt.Rows.Add(new object[] { values[j].Item1, values[j].Item2 });
                        }
                    }

                    ws.Cells[2, beg, 2, beg + 1].Merge = true;
                    ws.Cells[2, beg].Value = mon.Name;
                    ws.Cells[2, beg].Style.Font.Bold = true;
                    ws.Cells[2, beg].Style.Font.Size = 11;
                    ws.Row(2).Height = 25;
                }
                AddDataTablesToWorksheet(ws, tables, 3, 2, Color.Black, false, false);

                // Area and emissivity of the selected surfaces.
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("Name", typeof(string));
                dt2.Columns.Add("Surface Area, m²", typeof(float));
                dt2.Columns.Add("Emissivity", typeof(float));

                foreach (MonitorSurface mp in mons)
                {
                    dt2.Rows.Add(new object[] { mp.Name, mp.SurfaceArea.Value, mp.Emissivity });
                }
                CreateDataWorksheet(p, "Monitor Surface Data", dt2, true, false);

                File.WriteAllBytes(path, p.GetAsByteArray());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }

        /// <summary>
        /// Same exceedance procedure for monitor regions; here every reporting simulation
        /// contributes, without an InflowSimulation check, using its ScenarioFrequency.
        /// </summary>
        public static Exception ExportRegionExceedanceData(string path, MonitorRegionDataHeader dataHeader, bool silent = false)
        {
            Exception exception = null;

            var sims = dataHeader.ReportingSimulations;
            var mons = dataHeader.SelectedMonitorRegions;
            float?[,] vals = dataHeader.Data;
            int dataRows = vals.GetLength(0);
            int dataCols = dataRows > 0 ? vals.GetLength(1) : 0;
            if (dataCols == 0 || dataRows == 0) return new Exception("No exceedance data to export");

            try {
                string fileTitle = (dataHeader.PeakTransientSelected ? " Max Values" :
                    (dataHeader.RequestedTime == float.MaxValue ? " " : " at t = " + dataHeader.RequestedTime.ToString("g3") + " s"));
                ExcelPackage p = CreateWorkbook(true, "Monitor Region Exceedance Data" + fileTitle);
                ExcelWorksheet ws = CreateDataWorksheet(p, "Exceedance Data", null, false, false);

                var tables = new DataTable[dataCols];
                for (int i = 0; i < dataCols; i++)
                {
                    tables[i] = new DataTable();
                    var dt = tables[i];
                    int beg = 2 * (i + 1);

                    // Values are labelled with the header's selected volume string.
                    dt.Columns.Add(dataHeader.SelectedVolumeString, typeof(float));
                    dt.Columns.Add("Exceedance Frequency, 1/yr", typeof(float));

                    MonitorRegion mon = mons[i];
                    List<(float, double)> values = new List<(float, double)>();
                    for (int j = 0; j < dataRows; j++)
                    {
                        // Null values are skipped; the frequency is read from the simulation
                        // itself.
                        float? d = vals[j, i];
                        if (d != null)
                            values.Add((d.Value, sims[j].ScenarioFrequency.Value));
                    }
                    if (values.Count > 0)
                    {

                        // Ascending sort then top-down sum of frequencies.
                        values = values.OrderBy(d => d.Item1).ToList();
                        for (int j = values.Count - 2; j >= 0; j--)
                        {
                            values[j] = (values[j].Item1, values[j].Item2 + values[j + 1].Item2);
                        }
                        values = values.Where(dv => dv.Item2 > 0 && dv.Item1 > 0).ToList();

                        for (int j = 0; j < values.Count; j++)
                        {
                            dt.Rows.Add(new object[] { values[j].Item1, values[j].Item2 });
                        }
                    }

                    ws.Cells[2, beg, 2, beg + 1].Merge = true;
                    ws.Cells[2, beg].Value = mon.Name;
                    ws.Cells[2, beg].Style.Font.Bold = true;
                    ws.Cells[2, beg].Style.Font.Size = 11;
                    ws.Row(2).Height = 25;
                }
                AddDataTablesToWorksheet(ws, tables, 3, 2, Color.Black, false, false);

                // Region geometry, volumes and congestion ratio of the selected regions.
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("Name", typeof(string));
                dt2.Columns.Add("x1, m", typeof(float));
                dt2.Columns.Add("y1, m", typeof(float));
                dt2.Columns.Add("z1, m", typeof(float));
                dt2.Columns.Add("x2, m", typeof(float));
                dt2.Columns.Add("y2, m", typeof(float));
                dt2.Columns.Add("z2, m", typeof(float));
                dt2.Columns.Add("Volume, m³", typeof(float));
                dt2.Columns.Add("Open Volume, m³", typeof(float));
                dt2.Columns.Add("Congestion Ratio", typeof(float));

                foreach (MonitorRegion mp in mons)
                {
                    dt2.Rows.Add(new object[] { mp.Name, mp.MinPoint.X, mp.MinPoint.Y, mp.MinPoint.Z, mp.MaxPoint.X, mp.MaxPoint.Y, mp.MaxPoint.Z,
                        mp.Volume.Value, mp.OpenVolume.Value, mp.CongestionRatio });
                }
                CreateDataWorksheet(p, "Monitor Region Data", dt2, true, false);

                File.WriteAllBytes(path, p.GetAsByteArray());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }

        /// <summary>
        /// Exceedance curves for ventilation results where the weight of each simulation is its
        /// probability in percent rather than a yearly frequency, so the accumulated column reads
        /// as exceedance probability.
        /// </summary>
        public static Exception ExportVentilationExceedanceData(string path, VentilationAnalysisDataHeader dataHeader, bool silent = false)
        {
            Exception exception = null;

            var sims = dataHeader.ReportingSimulations;
            var mons = dataHeader.SelectedMonitorRegions;
            float?[,] vals = dataHeader.Data;
            int dataRows = vals.GetLength(0);
            int dataCols = dataRows > 0 ? vals.GetLength(1) : 0;
            if (dataCols == 0 || dataRows == 0) return new Exception("No exceedance data to export");

            try
            {
                // The title has no time suffix, unlike the other exceedance exports.
                ExcelPackage p = CreateWorkbook(true, "Ventilation Exceedance Data");
                ExcelWorksheet ws = CreateDataWorksheet(p, "Exceedance Data", null, false, false);

                var tables = new DataTable[dataCols];
                for (int i = 0; i < dataCols; i++)
                {
                    tables[i] = new DataTable();
                    var dt = tables[i];
                    int beg = 2 * (i + 1);

                    dt.Columns.Add(dataHeader.SelectedVariableString, typeof(float));
                    // Second column is a percentage.
                    dt.Columns.Add("Exceedance Probability, %", typeof(float));

                    MonitorRegion mon = mons[i];
                    List<(float, double)> values = new List<(float, double)>();
                    for (int j = 0; j < dataRows; j++)
                    {
                        float? d = vals[j, i];
                        if (d != null)
                        {
                            // Wind cases use their wind probability and other ventilation cases
                            // their HVAC probability; simulations of any other type add nothing.
                            if (sims[j] is WindSimulation)
                                values.Add((d.Value, (sims[j] as WindSimulation).Probability.PercentValue));
                            else if (sims[j] is VentilationSimulation)
                                values.Add((d.Value, (sims[j] as VentilationSimulation).HVACProbability.PercentValue));
                        }
                    }
                    if (values.Count > 0)
                    {

                        // Sorted ascending then summed from the top; probabilities 20 % above and
                        // 30 % at a lower value give 50 % at the lower value.
                        values = values.OrderBy(d => d.Item1).ToList();
                        for (int j = values.Count - 2; j >= 0; j--)
                        {
                            values[j] = (values[j].Item1, values[j].Item2 + values[j + 1].Item2);
                        }
                        values = values.Where(dv => dv.Item2 > 0 && dv.Item1 > 0).ToList();

                        for (int j = 0; j < values.Count; j++)
                        {
                            dt.Rows.Add(new object[] { values[j].Item1, values[j].Item2 });
                        }
                    }

                    ws.Cells[2, beg, 2, beg + 1].Merge = true;
                    ws.Cells[2, beg].Value = mon.Name;
                    ws.Cells[2, beg].Style.Font.Bold = true;
                    ws.Cells[2, beg].Style.Font.Size = 11;
                    ws.Row(2).Height = 25;
                }
                AddDataTablesToWorksheet(ws, tables, 3, 2, Color.Black, false, false);


                // Geometry sheet for the selected regions.
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("Name", typeof(string));
                dt2.Columns.Add("x1, m", typeof(float));
                dt2.Columns.Add("y1, m", typeof(float));
                dt2.Columns.Add("z1, m", typeof(float));
                dt2.Columns.Add("x2, m", typeof(float));
                dt2.Columns.Add("y2, m", typeof(float));
                dt2.Columns.Add("z2, m", typeof(float));
                dt2.Columns.Add("Volume, m³", typeof(float));
                dt2.Columns.Add("Open Volume, m³", typeof(float));
                dt2.Columns.Add("Congestion Ratio", typeof(float));

                foreach (MonitorRegion mp in mons)
                {
                    dt2.Rows.Add(new object[] { mp.Name, mp.MinPoint.X, mp.MinPoint.Y, mp.MinPoint.Z, mp.MaxPoint.X, mp.MaxPoint.Y, mp.MaxPoint.Z,
                        mp.Volume.Value, mp.OpenVolume.Value, mp.CongestionRatio });
                }
                CreateDataWorksheet(p, "Monitor Region Data", dt2, true, false);

                File.WriteAllBytes(path, p.GetAsByteArray());

                if (!silent) ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                if (!silent) HandleFileSavingException(ex);
                exception = ex;
            }

            return exception;
        }
        #endregion

        #region Risk Data Exports

        /// <summary>
        /// Writes a detection matrix for a detector layout: one row per simulation of its risk
        /// analysis, with scenario data, alarm and control detection flags and one mark per
        /// detector, plus a sheet listing undetected simulations.
        /// </summary>
        internal static void ExportDetectionMatrix(string path, DetectorSet layout)
        {
            try
            {
                // Must run before the rows are built, since DetectedAlarm and DetectedControl are
                // read below to fill the YES/NO columns.
                layout.SetDetectedAlarmAndControl();

                //Create a new ExcelPackage
                ExcelPackage p = CreateWorkbook(true, "Detection Matrix for " + layout.Name);
                object[] cells;

                // Row i of the matrix follows index i of this list, which is also the index used
                // into each detector's detection arrays.
                List<CFDSimulationWrapper> risk = layout.AssociatedRiskAnalysis.IncludedSimulations;
                // With no included simulations the method returns before any file is written or
                // confirmation shown.
                if (risk.Count == 0) return;

                // Ten fixed columns precede the detector columns.
                int first = 10;

                //#1 Scenarios
                DataTable dt = new DataTable();
                dt.Columns.Add("Simulation Name", typeof(string));
                dt.Columns.Add("Inflow Name", typeof(string));
                dt.Columns.Add("Hole Size, mm", typeof(float));
                dt.Columns.Add("Flow Rate, kg/s", typeof(float));
                dt.Columns.Add("Wind Speed, m/s", typeof(float));
                dt.Columns.Add("Wind Direction, °", typeof(float));
                dt.Columns.Add("Frequency, 1/yr", typeof(float));
                dt.Columns.Add("Risk, 1/yr", typeof(float));
                dt.Columns.Add("Alarm" + Environment.NewLine + "Detection", typeof(string));
                dt.Columns.Add("Control" + Environment.NewLine + "Detection", typeof(string));

                // One text column per detector, labelled with its monitor name and its low and
                // high alarm settings; point monitors use the point settings, other monitors the
                // open-path settings.
                foreach (DetectorWrapper ma in layout)
                {
                    AddColumn(dt, ma.ReferenceMonitor.Name + Environment.NewLine +
                        (ma.ReferenceMonitor is MonitorPoint ? layout.PointAlarmSettingLo.ToNeatString() : layout.OpenPathAlarmSettingLo.ToNeatString()) + " Lo" + Environment.NewLine + 
                        (ma.ReferenceMonitor is MonitorPoint ? layout.PointAlarmSettingHi.ToNeatString() : layout.OpenPathAlarmSettingHi.ToNeatString()) + " Hi" + Environment.NewLine, typeof(string));
                }
                

                // One row per included simulation.
                for (int i = 0; i < risk.Count; i++)
                {
                    // Entries that are not InflowSimulation become null and throw on the next
                    // line, ending the export in the catch block.
                    InflowSimulation wrapper = risk[i] as InflowSimulation;
                    cells = new object[layout.Count + first];
                    cells[0] = wrapper.SimulationName;
                    Inflow inf = wrapper.Inflows[0];
                    double holeArea = (inf is HighPressureLeak ? (inf as HighPressureLeak).HoleSurface.Diameter.Value : inf.CharacteristicLength);
                    double massFlow = inf.MassFlowRate.Value;
                    cells[1] = inf.Name;
                    cells[2] = holeArea * 1000;
                    cells[3] = massFlow;

                    WindSimulation ws = null;
                    if (wrapper.AssociatedVentilationSimulation is WindSimulation) ws = wrapper.AssociatedVentilationSimulation as WindSimulation;
                    if (ws != null)
                    {
                        cells[4] = ws.WindSpeed.Value;
                        cells[5] = ws.CompassWindDirection;
                    }

                    // Null frequency or risk is written as 0.
                    cells[6] = wrapper.ScenarioFrequency != null ? wrapper.ScenarioFrequency.Value : 0;
                    cells[7] = wrapper.Risk != null ? wrapper.Risk.Value : 0;
                    // YES/NO from the sets filled by SetDetectedAlarmAndControl.
                    cells[8] = layout.DetectedAlarm.Contains(wrapper) ? "YES" : "NO";
                    cells[9] = layout.DetectedControl.Contains(wrapper) ? "YES" : "NO";

                    for (int j = 0; j < layout.Count; j++)
                    {
                        // A high-level detection takes precedence over a low one; "⨂" marks high,
                        // "o" marks low, an empty string marks none, matching the key written by
                        // AddKey.
                        if (layout[j].DetectionArrayHi[i]) cells[j + first] = "⨂";
                        else if (layout[j].DetectionArrayLo[i]) cells[j + first] = "o";
                        else cells[j + first] = "";
                    }

                    dt.Rows.Add(cells);
                }
                // AddKey is passed as a callback for the key legend; the fifth argument is true
                // once there are ten or more simulations.
                CreateDataWorksheet(p, "Full Matrix", dt, true, risk.Count >= 10, AddKey, 4);


                // Second table reuses the first eight column definitions without the detection
                // columns.
                dt = new DataTable();
                dt.Columns.Add("Simulation Name", typeof(string));
                dt.Columns.Add("Inflow Name", typeof(string));
                dt.Columns.Add("Hole Size, mm", typeof(float));
                dt.Columns.Add("Flow Rate, kg/s", typeof(float));
                dt.Columns.Add("Wind Speed, m/s", typeof(float));
                dt.Columns.Add("Wind Direction, °", typeof(float));
                dt.Columns.Add("Frequency, 1/yr", typeof(float));
                dt.Columns.Add("Risk, 1/yr", typeof(float));

                // Simulations the layout reports as undetected, each read as an InflowSimulation
                // like the matrix rows.
                var undetectedSims = layout.UndetectedSimulations;
                for (int i = 0; i < undetectedSims.Count; i++)
                {
                    InflowSimulation wrapper = undetectedSims[i] as InflowSimulation;
                    cells = new object[8];
                    cells[0] = wrapper.SimulationName;
                    Inflow inf = wrapper.Inflows[0];
                    double holeArea = (inf is HighPressureLeak ? (inf as HighPressureLeak).HoleSurface.Diameter.Value : inf.CharacteristicLength);
                    double massFlow = inf.MassFlowRate.Value;
                    cells[1] = inf.Name;
                    cells[2] = holeArea * 1000;
                    cells[3] = massFlow;

                    WindSimulation ws = null;
                    if (wrapper.AssociatedVentilationSimulation is WindSimulation) ws = wrapper.AssociatedVentilationSimulation as WindSimulation;
                    if (ws != null)
                    {
                        cells[4] = ws.WindSpeed.Value;
                        cells[5] = ws.CompassWindDirection;
                    }

                    cells[6] = wrapper.ScenarioFrequency != null ? wrapper.ScenarioFrequency.Value : 0;
                    cells[7] = wrapper.Risk != null ? wrapper.Risk.Value : 0;

                    dt.Rows.Add(cells);
                }
                // The same ten-row threshold as the full matrix is used here.
                CreateDataWorksheet(p, "Undetected Simulations", dt, true, risk.Count >= 10);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }

        /// <summary>
        /// Writes a three-row legend in the first two columns of the sheet: the header "Key", then
        /// "o" for low and "⨂" for high detection, matching the marks used in the matrix.
        /// </summary>
        internal static void AddKey(ExcelWorksheet ws)
        {
            ws.Cells[1, 1].Value = "Key";
            ws.Cells[1, 1].Style.Font.Bold = true;
            ws.Cells[2, 1].Value = "o";
            ws.Cells[3, 1].Value = "⨂";
            ws.Cells[1, 1, 3, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            ws.Cells[2, 2].Value = "Detected LO";
            ws.Cells[3, 2].Value = "Detected HI";
            ws.Cells[2, 2, 3, 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Left;
        }


        /// <summary>
        /// Writes risk scenario definitions: a summary sheet for scenarios with an inflow, a sheet
        /// of distinct high-pressure leaks, and, for external ventilation, the wind rose.
        /// isInternalVentilation switches the wind probability columns for one HVAC probability
        /// column.
        /// </summary>
        internal static void ExportRiskScenarios(string path, List<ScenarioDefinition> scenarios, bool isInternalVentilation)
        {
            try
            {
                ExcelPackage p = CreateWorkbook(true, "Risk Scenarios");

                DataTable dt = new DataTable();

                // The summary sheet exists only when some scenario has an inflow.
                if (scenarios.Any(s => s.Inflow != null))
                {
                    dt.Columns.Add("Simulation Name", typeof(string));
                    dt.Columns.Add("Leak", typeof(string));
                    dt.Columns.Add("Leak Flow Rate, kg/s", typeof(double));
                    dt.Columns.Add("Group", typeof(string));
                    if (!isInternalVentilation)
                    {
                        dt.Columns.Add("Wind Direction, °", typeof(double));
                        dt.Columns.Add("Wind Speed, m/s", typeof(double));
                        dt.Columns.Add("Wind Probability, %", typeof(double));
                    }
                    else
                    {
                        dt.Columns.Add("HVAC Probability, %", typeof(double));
                    }
                    dt.Columns.Add("Leak Frequency, 1/yr", typeof(double));
                    dt.Columns.Add("Scenario Frequency, 1/yr", typeof(double));
                    dt.Columns.Add("Scenario Consequence", typeof(double));
                    dt.Columns.Add("Scenario Risk, 1/yr", typeof(double));

                    object[] cells;
                    // Null scenario entries and scenarios without an inflow are skipped. Each
                    // remaining one is read through scenario.Inflow.
                    foreach (var scenario in scenarios.Where(inf => inf != null && inf.Inflow != null))
                    {
                        // The four leading cells; the group name is empty for LeakGroup.NullGroup.
                        cells = new object[]
                        {
                            scenario.Name,
                            scenario.Inflow.Name,
                            scenario.Inflow.MassFlowRate.Value,
                            scenario.Inflow.Group != LeakGroup.NullGroup ? scenario.Inflow.Group.Name : ""
                        };
                        // Cells are appended with Concat so their count and order must follow the
                        // columns added above for the same ventilation mode.
                        if (!isInternalVentilation)
                        {
                            cells = cells.Concat(new object[] { scenario.CompassWindAngle, scenario.WindSpeed.Value }).ToArray();
                            // The wind rose sector containing the scenario's compass angle
                            // supplies the direction probability, and that sector's speed entry
                            // for the scenario's wind speed supplies the speed probability.
                            WindProbability wd = CFDProject.CurrentCFDProject.WindRose.FirstOrDefault(wp => wp.ContainsAngle(scenario.CompassWindAngle));
                            WindSpeedProbability ws = wd.GetWindSpeedProbability(scenario.WindSpeed);
                            // Their product is written as a percentage; e.g. 0.1 × 0.3 × 100 = 3.
                            cells = cells.Concat(new object[] { wd.Value * ws.Value * 100 }).ToArray();
                        }
                        else
                        {
                            // The HVAC probability is stored as a fraction and scaled to percent
                            // here.
                            cells = cells.Concat(new object[] { scenario.HVACProbability.Value * 100 }).ToArray();
                        }
                        // Leak frequency, scenario frequency, consequence and risk close the row.
                        cells = cells.Concat(new object[]
                            {scenario.Inflow.LeakFrequency.Value,
                            scenario.ScenarioFrequency.Value,
                            scenario.Consequence.Value,
                            scenario.Risk.Value}).ToArray();
                        dt.Rows.Add(cells);
                    }
                    CreateDataWorksheet(p, "Scenario Summary", dt, true, false);
                }


                // The leak sheet appears only when a scenario's inflow is a HighPressureLeak.
                if (scenarios.Any(s => s.Inflow is HighPressureLeak))
                {

                    //Leak Frequencies
                    dt = new DataTable();
                    dt.Columns.Add("Name", typeof(string));
                    dt.Columns.Add("x", typeof(double));
                    dt.Columns.Add("y", typeof(double));
                    dt.Columns.Add("z", typeof(double));
                    dt.Columns.Add("Rotation, °", typeof(double));
                    dt.Columns.Add("Elevation, °", typeof(double));
                    dt.Columns.Add("Hole Size, mm", typeof(double));
                    dt.Columns.Add("Pressure, bar(g)", typeof(double));
                    dt.Columns.Add("Temperature, °C", typeof(double));
                    dt.Columns.Add("Fluid", typeof(string));
                    dt.Columns.Add("Flow Rate, kg/s", typeof(double));
                    dt.Columns.Add("Inventory, kg", typeof(double));
                    dt.Columns.Add("Shutdown, s", typeof(double));
                    dt.Columns.Add("Blowdown, s", typeof(double));
                    dt.Columns.Add("Blowdown Valve Size, mm", typeof(double));
                    dt.Columns.Add("Group", typeof(string));
                    dt.Columns.Add("Frequency", typeof(double));

                    // Distinct removes repeats of the same leak shared by several scenarios, so
                    // each appears once.
                    var leaks = scenarios.Where(s => s.Inflow is HighPressureLeak).Select<ScenarioDefinition, HighPressureLeak>(s => s.Inflow as HighPressureLeak).Distinct().ToList();

                    object[] cells;
                    foreach (HighPressureLeak leak in leaks)
                    {
                        // Hole diameter is scaled by 1000 for mm; pressure has
                        // Fluid.NormalPressure subtracted and is divided by 100000 Pa per bar for
                        // bar(g); temperature has 273.15 subtracted for °C. Null or infinite
                        // inventory, shutdown, blowdown and valve size values are written as 0.
                        cells = new object[] {
                                        leak.Name,
                                        leak.HoleSurface.Center.X,
                                        leak.HoleSurface.Center.Y,
                                        leak.HoleSurface.Center.Z,
                                        leak.HoleSurface.Rotation,
                                        leak.HoleSurface.Elevation,
                                        leak.HoleSurface.Diameter.Value * 1000,
                                        (leak.UpstreamPressure.Value - Fluid.NormalPressure)/100000, 
                                        leak.UpstreamTemperature.Value - 273.15,
                                        leak.Fluid.Name, 
                                        leak.MassFlowRate.Value,
                                        leak.Inventory != null && !double.IsInfinity(leak.Inventory.Value) ? leak.Inventory.Value : 0,
                                        leak.ShutdownTime != null && !double.IsInfinity(leak.ShutdownTime.Value) ? leak.ShutdownTime.Value : 0,
                                        leak.BlowdownTime != null && !double.IsInfinity(leak.BlowdownTime.Value) ? leak.BlowdownTime.Value : 0,
                                        leak.BlowdownValveSize != null && !double.IsInfinity(leak.BlowdownValveSize.Value) ? leak.BlowdownValveSize.Value : 0,
                                        leak.Group != LeakGroup.NullGroup ? leak.Group.Name : "",
                                        leak.LeakFrequency.Value
                                    };
                        dt.Rows.Add(cells);

                    }
                    CreateDataWorksheet(p, "Leak Frequencies", dt, true, false);
                }


                //Wind Rose
                if (!isInternalVentilation)
                {
                    // One row per direction and speed pair of the project's wind rose.
                    dt = new DataTable();
                    WindRose rose = CFDProject.CurrentCFDProject.WindRose;
                    dt.Columns.Add("Direction", typeof(string));
                    dt.Columns.Add("Direction, °", typeof(double));
                    dt.Columns.Add("Speed, m/s", typeof(double));
                    dt.Columns.Add("Direction Probability, %", typeof(double));
                    dt.Columns.Add("Speed Probability, %", typeof(double));
                    dt.Columns.Add("Overall Probability, %", typeof(double));

                    object[] cells;
                    foreach (WindProbability w in rose)
                    {
                        foreach (WindSpeedProbability v in w.WindSpeedProbability)
                        {
                            // Overall probability is the product of the two fractions as a
                            // percentage; 0.125 and 0.4 give 5.
                            cells = new object[] { w.DirectionString, w.CompassAngle, v.ReferenceSpeed.Value, w.Value * 100, v.Value * 100, w.Value * v.Value * 100 };
                            dt.Rows.Add(cells);
                        }
                    }

                    CreateDataWorksheet(p, "Wind Rose", dt, true, false);
                }

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }

        /// <summary>
        /// Writes the scenarios of a risk analysis from its simulations: complete scenarios,
        /// incomplete ones with their status, distinct high-pressure leaks of complete scenarios
        /// and, for external ventilation, the wind rose.
        /// </summary>
        internal static void ExportRiskSummary(string path, RiskAnalysis analysis, bool isInternalVentilation)
        {
            try
            {
                // The workbook carries the same title as ExportRiskScenarios.
                ExcelPackage p = CreateWorkbook(true, "Risk Scenarios");

                DataTable dt = new DataTable();

                // Internal ventilation keeps inflow simulations tied to a VentilationSimulation;
                // otherwise those tied to a WindSimulation.
                var sims = isInternalVentilation ? 
                    analysis.AllSimulations
                        .Where(w => w is InflowSimulation && ((w as InflowSimulation).AssociatedVentilationSimulation is VentilationSimulation))
                        .Select(w => w as InflowSimulation).ToList() :
                    analysis.AllSimulations
                        .Where(w => w is InflowSimulation && ((w as InflowSimulation).AssociatedVentilationSimulation is WindSimulation))
                        .Select(w => w as InflowSimulation).ToList();

                // Complete simulations form the first sheet; all others go to the incomplete
                // sheet.
                List<InflowSimulation> included = sims.Where(w => w.IsComplete).ToList();
                // Only simulations with at least one inflow are listed, reading their first
                // inflow.
                if (included.Any(s => s.Inflows.Count > 0))
                {
                    dt.Columns.Add("Simulation Name", typeof(string));
                    dt.Columns.Add("Leak", typeof(string));
                    dt.Columns.Add("Leak Flow Rate, kg/s", typeof(double));
                    dt.Columns.Add("Group", typeof(string));
                    if (!isInternalVentilation)
                    {
                        dt.Columns.Add("Wind Direction, °", typeof(double));
                        dt.Columns.Add("Wind Speed, m/s", typeof(double));
                        dt.Columns.Add("Wind Probability, %", typeof(double));
                    }
                    else
                    {
                        dt.Columns.Add("HVAC Probability, %", typeof(double));
                    }
                    dt.Columns.Add("Leak Frequency, 1/yr", typeof(double));
                    dt.Columns.Add("Scenario Frequency, 1/yr", typeof(double));
                    dt.Columns.Add("Scenario Consequence", typeof(double));
                    dt.Columns.Add("Scenario Risk, 1/yr", typeof(double));

                    object[] cells;
                    foreach (InflowSimulation wrapper in included.Where(w => w.Inflows.Count > 0))
                    {
                        cells = new object[]
                        {
                            wrapper.SimulationName,
                            wrapper.Inflows[0].Name,
                            wrapper.Inflows[0].MassFlowRate.Value,
                            wrapper.Inflows[0].Group != LeakGroup.NullGroup ? wrapper.Inflows[0].Group.Name : ""
                        };
                        if (!isInternalVentilation)
                        {
                            // Direction and speed are taken from the associated wind case, which
                            // the filter above guarantees for external ventilation.
                            cells = cells.Concat(new object[] { (wrapper.AssociatedVentilationSimulation as WindSimulation).CompassWindDirection, (wrapper.AssociatedVentilationSimulation as WindSimulation).WindSpeed.Value }).ToArray();
                            // The wind rose sector containing the direction and its matching speed
                            // entry give the wind probability as a percentage, as in
                            // ExportRiskScenarios.
                            WindProbability wd = CFDProject.CurrentCFDProject.WindRose.FirstOrDefault(wp => wp.ContainsAngle((wrapper.AssociatedVentilationSimulation as WindSimulation).CompassWindDirection));
                            WindSpeedProbability ws = wd.GetWindSpeedProbability((wrapper.AssociatedVentilationSimulation as WindSimulation).WindSpeed);
                            cells = cells.Concat(new object[] { wd.Value * ws.Value * 100 }).ToArray();
                        }
                        else
                        {
                            // HVAC probability is read already as a percentage here through
                            // PercentValue.
                            cells = cells.Concat(new object[] { (wrapper.AssociatedVentilationSimulation as VentilationSimulation).HVACProbability.PercentValue }).ToArray();
                        }
                        // The same four closing values as in the complete sheet.
                        cells = cells.Concat(new object[] { 
                            wrapper.LeakFrequency.Value,
                            wrapper.ScenarioFrequency.Value,
                            wrapper.Consequence.Value,
                            wrapper.Risk.Value}).ToArray();
                        dt.Rows.Add(cells);
                    }
                    CreateDataWorksheet(p, "Complete Scenarios", dt, true, false);
                }


                // Every filtered simulation that is not complete.
                List<InflowSimulation> nonIncluded = sims.Except(included).ToList();
                if (nonIncluded.Count > 0)
                {
                    if (nonIncluded.Any(s => s.Inflows.Count > 0))
                    {
                        dt = new DataTable();
                        dt.Columns.Add("Simulation Name", typeof(string));
                        dt.Columns.Add("Leak", typeof(string));
                        dt.Columns.Add("Leak Flow Rate, kg/s", typeof(double));
                        dt.Columns.Add("Group", typeof(string));
                        if (!isInternalVentilation)
                        {
                            dt.Columns.Add("Wind Direction, °", typeof(double));
                            dt.Columns.Add("Wind Speed, m/s", typeof(double));
                            dt.Columns.Add("Wind Probability, %", typeof(double));
                        }
                        else
                        {
                            dt.Columns.Add("HVAC Probability, %", typeof(double));
                        }
                        dt.Columns.Add("Leak Frequency, 1/yr", typeof(double));
                        dt.Columns.Add("Scenario Frequency, 1/yr", typeof(double));
                        dt.Columns.Add("Scenario Consequence", typeof(double));
                        dt.Columns.Add("Scenario Risk, 1/yr", typeof(double));

                        object[] cells;
                        foreach (InflowSimulation wrapper in nonIncluded.Where(w => w.Inflows.Count > 0))
                        {
                            cells = new object[]
                            {
                            wrapper.SimulationName,
                            wrapper.Inflows[0].Name,
                            wrapper.Inflows[0].MassFlowRate.Value
                            };
                            // The group column shows "Crashed" or "Not Started" instead of the
                            // group name when either applies; a crashed simulation is labelled
                            // "Crashed" even if it never started.
                            if (wrapper.IsCrashed) cells = cells.Concat(new object[] { "Crashed" }).ToArray();
                            else if (!wrapper.HasStarted) cells = cells.Concat(new object[] { "Not Started" }).ToArray();
                            else cells = cells.Concat(new object[] { wrapper.Inflows[0].Group != LeakGroup.NullGroup ? wrapper.Inflows[0].Group.Name : "" }).ToArray();
                            
                            if (!isInternalVentilation)
                            {
                                cells = cells.Concat(new object[] { (wrapper.AssociatedVentilationSimulation as WindSimulation).CompassWindDirection, (wrapper.AssociatedVentilationSimulation as WindSimulation).WindSpeed.Value }).ToArray();
                                WindProbability wd = CFDProject.CurrentCFDProject.WindRose.FirstOrDefault(wp => wp.ContainsAngle((wrapper.AssociatedVentilationSimulation as WindSimulation).CompassWindDirection));
                                WindSpeedProbability ws = wd.GetWindSpeedProbability((wrapper.AssociatedVentilationSimulation as WindSimulation).WindSpeed);
                                cells = cells.Concat(new object[] { wd.Value * ws.Value * 100 }).ToArray();
                            }
                            else
                            {
                                cells = cells.Concat(new object[] { (wrapper.AssociatedVentilationSimulation as VentilationSimulation).HVACProbability.PercentValue }).ToArray();
                            }
                            cells = cells.Concat(new object[]
                            {
                            wrapper.LeakFrequency.Value,
                            wrapper.ScenarioFrequency.Value,
                            wrapper.Consequence.Value,
                            wrapper.Risk.Value}).ToArray();
                            dt.Rows.Add(cells);
                        }
                        CreateDataWorksheet(p, "Incomplete Scenarios", dt, true, false);
                    }
                }

                // Only complete simulations whose first inflow is a high-pressure leak feed the
                // leak sheet.
                if (included.Any(s => s.Inflows.Count > 0 && s.Inflows[0] is HighPressureLeak))
                {
                    //Leak Frequencies
                    dt = new DataTable();
                    dt.Columns.Add("Name", typeof(string));
                    dt.Columns.Add("x", typeof(double));
                    dt.Columns.Add("y", typeof(double));
                    dt.Columns.Add("z", typeof(double));
                    dt.Columns.Add("Rotation, °", typeof(double));
                    dt.Columns.Add("Elevation, °", typeof(double));
                    dt.Columns.Add("Hole Size, mm", typeof(double));
                    dt.Columns.Add("Pressure, bar(g)", typeof(double));
                    dt.Columns.Add("Temperature, °C", typeof(double));
                    dt.Columns.Add("Fluid", typeof(string));
                    dt.Columns.Add("Flow Rate, kg/s", typeof(double));
                    dt.Columns.Add("Inventory, kg", typeof(double));
                    dt.Columns.Add("Shutdown, s", typeof(double));
                    dt.Columns.Add("Blowdown, s", typeof(double));
                    dt.Columns.Add("Blowdown Valve Size, mm", typeof(double));
                    dt.Columns.Add("Group", typeof(string));
                    dt.Columns.Add("Frequency", typeof(double));

                    // Distinct keeps each leak once even when several simulations share it.
                    var leaks = included.Where(s => s.Inflows.Count > 0 && s.Inflows[0] is HighPressureLeak).Select<InflowSimulation, HighPressureLeak>(s => s.Inflows[0] as HighPressureLeak).Distinct().ToList();

                    object[] cells;
                    foreach (var leak in leaks)
                    {
                        // Same unit conversions and zeroing of null or infinite values as in
                        // ExportRiskScenarios.
                        cells = new object[] {
                                        leak.Name,
                                        leak.HoleSurface.Center.X,
                                        leak.HoleSurface.Center.Y,
                                        leak.HoleSurface.Center.Z,
                                        leak.HoleSurface.Rotation,
                                        leak.HoleSurface.Elevation,
                                        leak.HoleSurface.Diameter.Value * 1000,
                                        (leak.UpstreamPressure.Value - Fluid.NormalPressure)/100000, 
                                        leak.UpstreamTemperature.Value - 273.15,
                                        leak.Fluid.Name, 
                                        leak.MassFlowRate.Value,
                                        leak.Inventory != null && !double.IsInfinity(leak.Inventory.Value) ? leak.Inventory.Value : 0,
                                        leak.ShutdownTime != null && !double.IsInfinity(leak.ShutdownTime.Value) ? leak.ShutdownTime.Value : 0,
                                        leak.BlowdownTime != null && !double.IsInfinity(leak.BlowdownTime.Value) ? leak.BlowdownTime.Value : 0,
                                        leak.BlowdownValveSize != null && !double.IsInfinity(leak.BlowdownValveSize.Value) ? leak.BlowdownValveSize.Value : 0,
                                        leak.Group != LeakGroup.NullGroup ? leak.Group.Name : "",
                                        leak.LeakFrequency.Value
                                    };
                        dt.Rows.Add(cells);

                    }
                    CreateDataWorksheet(p, "Leak Frequencies", dt, true, false);
                }


                //Wind Rose
                if (!isInternalVentilation)
                {
                    // Wind rose rows for external ventilation, as in ExportRiskScenarios.
                    dt = new DataTable();
                    WindRose rose = CFDProject.CurrentCFDProject.WindRose;
                    dt.Columns.Add("Direction", typeof(string));
                    dt.Columns.Add("Direction, °", typeof(double));
                    dt.Columns.Add("Speed, m/s", typeof(double));
                    dt.Columns.Add("Direction Probability, %", typeof(double));
                    dt.Columns.Add("Speed Probability, %", typeof(double));
                    dt.Columns.Add("Overall Probability, %", typeof(double));

                    object[] cells;
                    foreach (WindProbability w in rose)
                    {
                        foreach (WindSpeedProbability v in w.WindSpeedProbability)
                        {
                            cells = new object[] { w.DirectionString, w.CompassAngle, v.ReferenceSpeed.Value, w.Value * 100, v.Value * 100, w.Value * v.Value * 100 };
                            dt.Rows.Add(cells);
                        }
                    }

                    CreateDataWorksheet(p, "Wind Rose", dt, true, false);
                }

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex) { HandleFileSavingException(ex); }
        }

        /// <summary>
        /// Writes the coverage table and chart of a layout for its primary analysis type.
        /// </summary>
        internal static void ExportCoverageData(string path, DetectorSet layout)
        {
            try
            {
                // Runs before CoverageData, in the same order as the detection matrix export.
                layout.SetDetectedAlarmAndControl();

                ExcelPackage p = CreateWorkbook(true, "Coverage Data for " + layout.Name);
                // All sheet content comes from CoverageData.
                CoverageData(p, layout, layout.PrimaryAnalysisType);

                //Write the file to the disk
                File.WriteAllBytes(path, p.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }

        /// <summary>
        /// Adds a sheet named after the analysis type with one row per coverage entry: the
        /// detector's monitor name and its alarm and control coverage, then a chart of both series.
        /// </summary>
        internal static void CoverageData(ExcelPackage p, DetectorSet layout, RiskDataType type)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Monitor Name", typeof(string));
            dt.Columns.Add("Alarm" + Environment.NewLine + "Detection", typeof(double));
            dt.Columns.Add("Control" + Environment.NewLine + "Detection", typeof(double));

            List<double> alarmCoverage = new List<double>();
            List<double> controlCoverage = new List<double>();

            // Both lists are replaced by the out values, so the initial empty lists are never
            // used.
            layout.GetCoverageHistories(type, out alarmCoverage, out controlCoverage);

            // Entry i is labelled with layout[i], so the coverage lists must not be longer than
            // the layout.
            for (int i = 0; i < alarmCoverage.Count; i++)
            {
                // Coverage values are rounded to two decimals; 87.456 becomes 87.46.
                dt.Rows.Add(new object[] { layout[i].ReferenceMonitor.Name, Math.Round(alarmCoverage[i], 2), Math.Round(controlCoverage[i], 2) });
            }

            // The chart spans layout.Count data rows on the new sheet.
            AddCoverageChart(CreateDataWorksheet(p, type.ToString(), dt, false, false),
                type.ToString() + " Coverage", "Detector Count", "Coverage, %", layout.Count);
        }


        /// <summary>
        /// Adds an XY line chart of two series to a sheet laid out from ExcelDefaultDataStartCell:
        /// the column after the start column as series 0 ("Alarm") and the next as series 1
        /// ("Control"), both against the start column.
        /// </summary>
        internal static void AddCoverageChart(ExcelWorksheet ws, string title, string xAxisTitle, 
            string yAxisTitle, int numData)
        {
            ExcelChart chart = ws.Drawings.AddChart(title, eChartType.XYScatterLinesNoMarkers);

            // The ranges begin one row below the start cell and the chart is placed three columns
            // right of it.
            int rowNum = ExcelDefaultDataStartCell.Start.Row + 1;
            int colNum = ExcelDefaultDataStartCell.Start.Column;

            chart.SetPosition(rowNum, 0, colNum + 3, 0);
            chart.SetSize(800, 600);
            chart.XAxis.MinorTickMark = eAxisTickMark.None;
            chart.XAxis.Title.Text = xAxisTitle;
            chart.XAxis.Title.Font.Size = 11;
            chart.YAxis.Title.Text = yAxisTitle;
            chart.YAxis.Title.Font.Size = 11;
            chart.Border.Fill.Style = eFillStyle.NoFill;
            chart.Title.Text = title;
            chart.Title.Font.Size = 12;
            chart.Title.Font.Bold = true;

            // Each range covers numData + 1 rows from rowNum.
            chart.Series.Add(ws.Cells[rowNum, colNum + 1, rowNum + numData, colNum + 1], ws.Cells[rowNum, colNum, rowNum + numData, colNum]);
            chart.Series.Add(ws.Cells[rowNum, colNum + 2, rowNum + numData, colNum + 2], ws.Cells[rowNum, colNum, rowNum + numData, colNum]);
            chart.Series[0].Header = "Alarm";
            chart.Series[1].Header = "Control";
        }
        #endregion

        #region Depressurization

        /// <summary>
        /// Writes sheets for the project's high-pressure leaks, generic emissions and evaporating
        /// pools, each only when present. There is no try block, so exceptions reach the caller and
        /// no confirmation is shown.
        /// </summary>
        internal static void InflowsData(string path)
        {
            //Create a new ExcelPackage
            ExcelPackage p = CreateWorkbook(true, "Inflow Summary");
            object[] cells;

            // High-pressure leaks from the project's inflow list.
            List<HighPressureLeak> leaks = CFDProject.CurrentCFDProject.Inflows.Where(inf => inf is HighPressureLeak).Select(inf => inf as HighPressureLeak).ToList();

            if (leaks.Count > 0)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("x, m", typeof(float));
                dt.Columns.Add("y, m", typeof(float));
                dt.Columns.Add("z, m", typeof(float));
                dt.Columns.Add("Angle from" + Environment.NewLine + "North, °", typeof(float));
                dt.Columns.Add("Angle above" + Environment.NewLine + "Horizontal, °", typeof(float));
                dt.Columns.Add("Hole Size, mm", typeof(float));
                dt.Columns.Add("Fluid", typeof(string));
                dt.Columns.Add("Flow Rate, kg/s", typeof(float));
                dt.Columns.Add("Upstream Pressure, bar(a)", typeof(float));
                dt.Columns.Add("Upstream Temperature, K", typeof(float));
                dt.Columns.Add("Disk Pressure, atm", typeof(float));
                dt.Columns.Add("Disk Temperature, K", typeof(float));
                dt.Columns.Add("Disk Velocity, m/s", typeof(float));
                dt.Columns.Add("Frequency, 1/yr", typeof(float));

                for (int i = 0; i < leaks.Count; i++)
                {
                    HighPressureLeak emission = leaks[i];
                    cells = new object[15];
                    cells[0] = emission.Name;
                    cells[1] = emission.HoleSurface.Center.X;
                    cells[2] = emission.HoleSurface.Center.Y;
                    cells[3] = emission.HoleSurface.Center.Z;
                    cells[4] = emission.HoleSurface.Rotation;
                    cells[5] = emission.HoleSurface.Elevation;
                    // Hole diameter is scaled by 1000 for mm.
                    cells[6] = emission.HoleSurface.Diameter.Value * 1000;
                    cells[7] = emission.Fluid.Name;
                    cells[8] = emission.MassFlowRate.Value;
                    // Pressures are converted from standard units with Units.ConvertFromStandard,
                    // upstream to bar(a) and disk pressure to atm; temperatures are written as
                    // stored under K headers.
                    cells[9] = Units.ConvertFromStandard(emission.UpstreamPressure.Value, PressureUnit.bara);
                    cells[10] = emission.UpstreamTemperature.Value;
                    cells[11] = Units.ConvertFromStandard(emission.DiskPressure.Value, PressureUnit.atm);
                    cells[12] = emission.DiskTemperature.Value;
                    cells[13] = emission.DiskVelocity.Value;
                    cells[14] = emission.LeakFrequency.Value;

                    dt.Rows.Add(cells);
                }
                CreateDataWorksheet(p, "High Pressure Leaks", dt, true, leaks.Count >= 10);
            }

            // Evaporating pools are excluded here so they appear only on their own sheet.
            List<GenericEmission> inflows = CFDProject.CurrentCFDProject.Inflows.Where(inf => inf is GenericEmission && !(inf is EvaporatingPool)).Select(inf => inf as GenericEmission).ToList();

            if (inflows.Count > 0)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("x, m", typeof(float));
                dt.Columns.Add("y, m", typeof(float));
                dt.Columns.Add("z, m", typeof(float));
                dt.Columns.Add("Angle from" + Environment.NewLine + "North, °", typeof(float));
                dt.Columns.Add("Angle above" + Environment.NewLine + "Horizontal, °", typeof(float));
                dt.Columns.Add("Area, m²", typeof(float));
                dt.Columns.Add("Fluid", typeof(string));
                dt.Columns.Add("Flow Rate, kg/s", typeof(float));
                dt.Columns.Add("Temperature, K", typeof(float));
                dt.Columns.Add("Velocity, m/s", typeof(float));
                dt.Columns.Add("Frequency, 1/yr", typeof(float));

                for (int i = 0; i < inflows.Count; i++)
                {
                    GenericEmission emission = inflows[i];
                    cells = new object[12];
                    cells[0] = emission.Name;
                    cells[1] = emission.FlowSurface.Center.X;
                    cells[2] = emission.FlowSurface.Center.Y;
                    cells[3] = emission.FlowSurface.Center.Z;
                    cells[4] = emission.FlowSurface.Rotation;
                    cells[5] = emission.FlowSurface.Elevation;
                    cells[6] = emission.FlowSurface.Area.Value;
                    cells[7] = emission.Fluid.Name;
                    cells[8] = emission.MassFlowRate.Value;
                    cells[9] = emission.ReleaseTemperature.Value;
                    cells[10] = emission.ReleaseVelocity.Value;
                    cells[11] = emission.LeakFrequency.Value;

                    dt.Rows.Add(cells);
                }
                CreateDataWorksheet(p, "Custom Emissions", dt, true, inflows.Count >= 10);
            }

            // Pools get a shorter layout with area and mass flux and no orientation columns.
            List<EvaporatingPool> pools = CFDProject.CurrentCFDProject.Inflows.Where(inf => inf is EvaporatingPool).Select(inf => inf as EvaporatingPool).ToList();

            if (pools.Count > 0)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("x, m", typeof(float));
                dt.Columns.Add("y, m", typeof(float));
                dt.Columns.Add("z, m", typeof(float));
                dt.Columns.Add("Area, m²", typeof(float));
                dt.Columns.Add("Fluid", typeof(string));
                dt.Columns.Add("Flow Rate, kg/s", typeof(float));
                dt.Columns.Add("Mass Flux, kg/m².s", typeof(float));
                dt.Columns.Add("Temperature, K", typeof(float));
                dt.Columns.Add("Frequency, 1/yr", typeof(float));

                for (int i = 0; i < pools.Count; i++)
                {
                    EvaporatingPool emission = pools[i];
                    cells = new object[10];
                    cells[0] = emission.Name;
                    cells[1] = emission.FlowSurface.Center.X;
                    cells[2] = emission.FlowSurface.Center.Y;
                    cells[3] = emission.FlowSurface.Center.Z;
                    cells[4] = emission.FlowSurface.Area.Value;
                    cells[5] = emission.Fluid.Name;
                    cells[6] = emission.MassFlowRate.Value;
                    cells[7] = emission.MassFlux.Value;
                    cells[8] = emission.ReleaseTemperature.Value;
                    cells[9] = emission.LeakFrequency.Value;

                    dt.Rows.Add(cells);
                }
                CreateDataWorksheet(p, "Evaporating Pools", dt, true, pools.Count >= 10);
            }

            //Write the file to the disk
            File.WriteAllBytes(path, p.GetAsByteArray());

            ShowFileSaveConfirmation(path);
        }


        /// <summary>
        /// Writes a leak's depressurization profile table and, when chartColumn picks a profile
        /// column, a chart of it against time. A non-transient leak still produces a written file,
        /// with no profile sheet. Exceptions reach the caller.
        /// </summary>
        internal static void ExportDepressurizationData(string path, HighPressureLeak leak, int chartColumn = 0)
        {

            ExcelPackage p = CreateWorkbook(true, "Depressurization Profile: " + leak.Name);

            if (leak.IsTransient)
            {
                // The profile is computed on demand when it has not been built yet.
                if (leak.TransientConditions == null) leak.UpdateDepressurizationProfile();

                DataTable dt = new DataTable();

                dt.Columns.Add("Time, secs", typeof(double));
                dt.Columns.Add("Upstream Pressure, bar(g)", typeof(double));
                dt.Columns.Add("Upstream Temperature, °C", typeof(double));
                dt.Columns.Add("Mass Flow Rate, kg/s", typeof(double));
                dt.Columns.Add("Inventory, kg", typeof(double));
                dt.Columns.Add("Disk Diameter, mm", typeof(double));
                dt.Columns.Add("Disk Temperature, °C", typeof(double));
                dt.Columns.Add("Disk Velocity, m/s", typeof(double));

                object[] cells;
                // Each entry's key is written as the time and its value supplies the state at that
                // time, in the dictionary's enumeration order.
                foreach (var kvp in leak.TransientConditions)
                {
                    var s = kvp.Value;
                    // Pressure goes to bar(g), temperatures to °C and disk diameter to mm through
                    // Units.ConvertFromStandard; flow, inventory and velocity are written as
                    // stored.
                    cells = new object[]
                    {
                    kvp.Key,
                    Units.ConvertFromStandard(s.UpstreamPressure.Value, PressureUnit.barg),
                    Units.ConvertFromStandard(s.UpstreamTemperature.Value, TemperatureUnit.centigrade),
                    s.MassFlowRate.Value,
                    s.InventoryMass.Value,
                    Units.ConvertFromStandard(s.DiskDiameter.Value, LengthUnit.mm),
                    Units.ConvertFromStandard(s.DiskTemperature.Value, TemperatureUnit.centigrade),
                    s.DiskVelocity.Value
                    };

                    dt.Rows.Add(cells);
                }

                // The returned sheet is needed for the chart ranges below.
                ExcelWorksheet ws = CreateDataWorksheet(p, "Profile", dt, false, false);

                // The table has eight columns, so only chartColumn values 1 to 6 draw a chart; 0,
                // 7 and above give the sheet alone.
                if (chartColumn > 0 && chartColumn < dt.Columns.Count - 1)
                {
                    // The chart name and title use the header text before its first comma;
                    // "Upstream Pressure, bar(g)" gives "<leak name>: Upstream Pressure".
                    ExcelChart chart = ws.Drawings.AddChart(leak.Name + ": " + dt.Columns[chartColumn].ColumnName.Split(new char[] { ',' })[0], eChartType.XYScatterLinesNoMarkers);
                    chart.SetPosition(2, 0, 9, 0);
                    chart.SetSize(800, 600);
                    chart.Title.Text = leak.Name + ": " + dt.Columns[chartColumn].ColumnName.Split(new char[] { ',' })[0];
                    chart.Title.Font.SetFromFont(new Font("Calibri", 12));
                    chart.Title.Font.Bold = true;
                    chart.XAxis.MinorTickMark = eAxisTickMark.None;
                    chart.YAxis.MinorTickMark = eAxisTickMark.None;
                    chart.YAxis.MajorGridlines.LineStyle = OfficeOpenXml.Drawing.eLineStyle.Dot;
                    chart.XAxis.Title.Text = "Time, seconds";
                    chart.YAxis.Title.Text = dt.Columns[chartColumn].ColumnName;
                    chart.XAxis.Title.Font.SetFromFont(new Font("Calibri", 11));
                    chart.YAxis.Title.Font.SetFromFont(new Font("Calibri", 11));
                    chart.Border.Fill.Style = eFillStyle.NoFill;
                    chart.Legend.Remove();
                    // The series reads sheet rows 3 to 2 + entry count, values from sheet column
                    // chartColumn + 2 and times from sheet column 2; chartColumn 1 reads column 3.
                    chart.Series.Add(ws.Cells[3, chartColumn + 2, 2 + leak.TransientConditions.Count, chartColumn + 2], ws.Cells[3, 2, 2 + leak.TransientConditions.Count, 2]);
                }
            }

            // The file is written whether or not the leak was transient.
            File.WriteAllBytes(path, p.GetAsByteArray());

            ShowFileSaveConfirmation(path);
        }

        #endregion
    }
}
#endregion
