/*
 * Computes coverage statistics for a zone across every scenario in which up to NumLevels detectors
 * are disabled at once, and writes the results to a CSV file. PrepareData first builds, for each
 * coverage reference, a 0/1 matrix of which detector sees which zone point.
 * GenerateCombinationList encodes each scenario as a comma-separated list of disabled detector
 * indexes. GetVisibilityField adds up the columns of the still-enabled detectors, and
 * GetScenarioCoverage turns those per-point counts into results for the whole zone, each risk
 * grade and each subzone. GenerateData must run before OutputData, and the background path runs
 * both in that order.
 */
using Insight;
using Insight.Common;
using Insight.Export;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Detect3D
{
    class CombinatoricDataGenerator
    {
        /// <summary>
        /// One row per scenario; column 0 is the whole zone, then one column per risk grade (if
        /// included), then one per subzone (if included).
        /// </summary>
        CoverageResults[,] coverageData;
        /// <summary>
        /// Each entry lists the indexes of disabled detectors, e.g. "0,3"; the empty string is the
        /// scenario with every detector enabled.
        /// </summary>
        List<string> scenarios;
        /// <summary>
        /// Last computed percentage, compared with currentProgress so the progress bar is only
        /// touched when the whole percent changes.
        /// </summary>
        int progress;
        int currentProgress;

        //****** public fields
        internal List<Detector> Detectors { get; set; }
        internal CommonZone Zone { get; set; }
        internal CoverageResults[,] CoverageData { get { return coverageData; } }
        internal bool ReportFireData { get { return Zone.IsFireZone; } }
        /// <summary>
        /// Per coverage reference, a [point, detector] matrix holding 1 where that detector sees
        /// the point; filled by PrepareData and read by both GetVisibilityField overloads.
        /// </summary>
        internal Dictionary<CoverageReference, sbyte[, ]> BaseData { get; set; }
        /// <summary>
        /// Largest number of detectors disabled together in one scenario.
        /// </summary>
        internal int NumLevels { get; set; }
        internal bool IncludeRiskGrades { get; set; }
        internal bool IncludeSubZones { get; set; }
        internal string OutputPath { get; set; }
        internal int DecimalPlaces { get; set; }

        private readonly BackgroundWorker worker = new BackgroundWorker();

        //******constructors
        internal CombinatoricDataGenerator()
        {
        }

        /// <summary>
        /// A fire zone uses the project's flame detectors, any other zone all gas detectors.
        /// </summary>
        internal CombinatoricDataGenerator(CommonZone zone, bool useRiskGrades = false, bool includeSubZones = false, int numLevels = 1) : this (zone, zone.IsFireZone ? Project.Current.FireProject.FlameDetectors.ToList<Detector>() : Project.Current.GasProject.AllGasDetectors, useRiskGrades, includeSubZones, numLevels)
        {
        }

        internal CombinatoricDataGenerator(CommonZone zone, List<Detector> detectors, bool includeRiskGrades = false, bool includeSubZones = false, int numLevels = 1)
        {
            Zone = zone;
            Detectors = detectors;
            NumLevels = numLevels;
            IncludeRiskGrades = includeRiskGrades;
            IncludeSubZones = includeSubZones;
            // Built with the constructor's NumLevels; GenerateData rebuilds it so later changes to
            // NumLevels or Detectors are picked up.
            scenarios = GenerateCombinationList();

            // Default precision handed to every statistics call.
            DecimalPlaces = 1;

            // Handlers are attached once per instance, so one instance drives one
            // BackgroundWorker.
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkCompleted);
        }

        //******methods
        internal void GenerateData(bool reportProgress = false)
        {
            // BaseData must exist before any GetVisibilityField call below.
            PrepareData();

            scenarios = GenerateCombinationList();

            int numRisk = IncludeRiskGrades ? Project.Current.RiskGrades.Count : 0;
            int numSubzones = IncludeSubZones ? Zone.BaseZone.Subzones.Count : 0;
            // Example: two risk grades and three subzones, both included, give 1 + 2 + 3 = 6
            // columns per scenario.
            coverageData = new CoverageResults[scenarios.Count, 1 + numRisk + numSubzones];   // get coverage results for whole zone and each subzone (whether in the loaded building zone or otherwise)

            CoverageResults scenarioCoverage = new CoverageResults(); // this will store the coverage for a scenario, for whole zone or subzone
            Dictionary<CoverageReference, sbyte[]> coverageMatrix;
            // Example: 200 scenarios give 0.005, so after scenario 1 progress is (int)0.5 = 0 and
            // after scenario 2 it is 1.
            double progressIncrement = 1.0 / scenarios.Count;

            if (reportProgress)
            {
                progress = 0;
                currentProgress = 0;
                InsightApp.Current.NotificationWindow.SetProgressBar(0, false); // used if progress will be used. 
            }

            for (int i = 0; i < scenarios.Count; i++)
            {
                if (reportProgress)
                {
                    InsightApp.Current.NotificationWindow.UpdateText("Calculating scenario " + (i + 1) + " of " + scenarios.Count); // message appears in the progress bar window
                }

                // One visibility field per scenario is shared by every column of the row, so
                // detector sums are not recomputed per zone or subzone.
                coverageMatrix = GetVisibilityField(scenarios[i]);

                coverageData[i, 0] = GetScenarioCoverage(Zone.BaseZone, coverageMatrix); // get full zone coverage, show overall data
                if (IncludeRiskGrades)
                {
                    for (int j = 0; j < Project.Current.RiskGrades.Count; j++)
                    {
                        coverageData[i, j + 1] = GetScenarioCoverage(Zone.BaseZone, coverageMatrix, Project.Current.RiskGrades[j]);
                    }
                }

                // Example: with two risk grades included the subzones start at column 3; with risk
                // grades off numRisk is 0 and they start at column 1.
                int current = 1 + numRisk; // offset to account for the occupied columns for risk grades.
                if (IncludeSubZones)
                {
                    for (int j = 0; j < Zone.BaseZone.Subzones.Count; j++)
                    {
                        coverageData[i, current + j] = GetScenarioCoverage(Zone.BaseZone.Subzones[j], coverageMatrix); // get subzone coverage
                    }
                }

                if (reportProgress)
                {
                    // Integer truncation means the bar only moves on whole-percent steps.
                    progress = (int)((i + 1) * progressIncrement * 100);
                    if (progress != currentProgress) // updated the progress window here
                    {
                        InsightApp.Current.NotificationWindow.SetProgressBar(progress, false);  // used if progress will be used. 
                        currentProgress = progress;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole visibility field from the scenario string, so it is costlier than
        /// passing a field already computed.
        /// </summary>
        internal CoverageResults GetScenarioCoverage(Zone zone, string scenario, RiskGrade riskGrade = null)
        {
            //unavailable detector negates from intensity mask. 
            Dictionary<CoverageReference, sbyte[]> coverage = GetVisibilityField(scenario);

            // if risk grade is null, get base coverage measurements. Otherwise, get adjusted coverage data for risk grade
            return GetScenarioCoverage(zone, coverage, riskGrade);
        }

        /// <summary>
        /// The reference is taken from riskGrade when given, otherwise from the zone's own risk
        /// grade; the dictionary indexer throws KeyNotFoundException if that reference was not
        /// among those PrepareData built.
        /// </summary>
        internal CoverageResults GetScenarioCoverage(Zone zone, Dictionary<CoverageReference, sbyte[]> coverage, RiskGrade riskGrade = null)
        {
            //unavailable detector negates from intensity mask. 
            CoverageReference key = GetCoverageReference(zone, riskGrade);

            // if risk grade is null, get base coverage measurements. Otherwise, get adjusted coverage data for risk grade
            if (riskGrade == null)
            {
                // With no risk grade, plain statistics are produced for the reference's counts.
                return Zone.GenerateGeneralStatistics(coverage[key], null, DecimalPlaces);
            }
            else
            {
                return Zone.CalcGeneralStatisticsAtRiskGrade(coverage[key], riskGrade, true, DecimalPlaces);
            }
            
        }

        internal CoverageResults GetScenarioCoverage(SubZone subzone, string scenario)
        {
            /// get coverage info for subzone - at subzone risk grade if a flame zone
            Dictionary<CoverageReference, sbyte[]> coverage = GetVisibilityField(scenario);
            return GetScenarioCoverage(subzone, coverage);
        }

        /// <summary>
        /// A subzone is always measured against its own risk grade's reference.
        /// </summary>
        internal CoverageResults GetScenarioCoverage(SubZone subzone, Dictionary<CoverageReference, sbyte[]> coverage)
        {
            /// get coverage info for subzone - at subzone risk grade if a flame zone
            CoverageReference reference = GetCoverageReference(subzone);
            return subzone.CalculateCoverage(coverage[reference], DecimalPlaces);
        }

        /// <summary>
        /// Unlike the scenario strings, this list names the detectors that are enabled, not
        /// disabled.
        /// </summary>
        internal CoverageResults GetScenarioCoverage(List<Detector> detectors, Zone zone, RiskGrade riskGrade = null)
        {
            // Only the one field for this reference is summed, not every reference.
            sbyte[] coverage = GetVisibilityField(detectors, GetCoverageReference(zone, riskGrade));
            return Zone.GenerateGeneralStatistics(coverage, null, DecimalPlaces);
        }

        internal CoverageResults GetScenarioCoverage(List<Detector> detectors, SubZone subzone)
        {
            sbyte[] coverage = GetVisibilityField(detectors, GetCoverageReference(subzone));
            return subzone.CalculateCoverage(coverage, DecimalPlaces);
        }

        /// <summary>
        /// The explicit risk grade takes priority over the zone's own; ReportFireData picks the
        /// fire or gas form of the reference.
        /// </summary>
        internal CoverageReference GetCoverageReference(Zone zone, RiskGrade riskGrade = null)
        {
            if (riskGrade != null)
            {
                return riskGrade.GetReference(ReportFireData);
            }
            else
            {
                return zone.RiskGrade.GetReference(ReportFireData);
            }
        }

        internal CoverageReference GetCoverageReference(SubZone subzone)
        {
            return subzone.RiskGrade.GetReference(ReportFireData);
        }

        /// <summary>
        /// For each reference, each point gets the number of enabled detectors that see it.
        /// Example: detectors 0, 1 and 2 see point k as 1, 1, 0; scenario "1" disables detector 1,
        /// so the point's value is 1.
        /// </summary>
        private Dictionary<CoverageReference, sbyte[]> GetVisibilityField(string disabledDetectorList)
        {
            bool[] disabledDetectors = ScenarioToBool(disabledDetectorList);
            Dictionary<CoverageReference, sbyte[]> output = new Dictionary<CoverageReference, sbyte[]>();

            sbyte[] result;
            sbyte[,] baseField;
            foreach (var item in BaseData)
            {
                // A fresh array per reference, starting at zero, so values from other references
                // or scenarios never carry over.
                result = new sbyte[Zone.BaseZone.numPoints];
                output.Add(item.Key, result);
                baseField = BaseData[item.Key];
                for (int j = 0; j < Detectors.Count; j++)
                {
                    if (!disabledDetectors[j])
                    {
                        for (int k = 0; k < Zone.BaseZone.numPoints; k++)
                        {
                            result[k] += baseField[k, j];
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Detectors absent from Detectors (IndexOf returns -1) add nothing to the result.
        /// </summary>
        private sbyte[] GetVisibilityField(List<Detector> scenarioDetectors, CoverageReference reference)
        {
            sbyte[] result = new sbyte[Zone.BaseZone.numPoints];
            sbyte[,] baseField = BaseData[reference];

            for (int i = 0; i < scenarioDetectors.Count; i++)
            {
                int index = Detectors.IndexOf(scenarioDetectors[i]);
                if (index >= 0)
                {
                    for (int j = 0; j < Zone.BaseZone.numPoints; j++)
                    {
                        result[j] += baseField[j, index];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Example: "0,2" with four detectors gives [true, false, true, false]; the empty string
        /// gives all false, meaning no detector is disabled.
        /// </summary>
        private bool[] ScenarioToBool(string combos)
        {
            bool[] output = new bool[Detectors.Count];

            if (combos != "")
            {
                // An index outside the detector list, or text that is not a number, throws here.
                int[] values = combos.Split(',').Select(n => Convert.ToInt32(n)).ToArray();

                for (int i = 0; i < values.Length; i++) output[values[i]] = true;
            }
            return output;
        }

        /// <summary>
        /// The empty first entry is the baseline with every detector enabled; the combinations for
        /// sizes 1 to NumLevels follow it.
        /// </summary>
        internal List<string> GenerateCombinationList()
        {
            List<string> preList = new List<string>(Detectors.Count);
            // Each index carries a trailing comma, which the last loop removes so entries match
            // the format ScenarioToBool splits.
            for (int i = 0; i < Detectors.Count; i++) preList.Add(i + ",");

            List<string> output = new List<string> { "" };

            for (int i = 1; i <= NumLevels; i++)
            {
                output.AddRange(Utilities.Combinations(preList, i));
            }

            for (int i = 0; i < output.Count; i++)
            {
                output[i] = output[i].TrimEnd(',');
            }

            return output;
        }

        internal void PrepareData()
        {
            // One matrix is allocated per distinct reference, and each must be the same size as
            // Zone.BaseZone.numPoints by Detectors.Count.
            List<CoverageReference> distinctMultipliers = RiskGrade.DistinctReferences(ReportFireData);
            BaseData = new Dictionary<CoverageReference, sbyte[, ]>();

            for (int i = 0; i < distinctMultipliers.Count; i++)
            {
                // All entries are added before the parallel loop, which then only reads the
                // dictionary.
                BaseData.Add(distinctMultipliers[i], new sbyte[Zone.BaseZone.numPoints, Detectors.Count]);
            }

            // Each iteration computes one detector alone and writes only its own column i of each
            // matrix.
            Parallel.For(0, Detectors.Count, i =>
            {
                Dictionary<CoverageReference, sbyte[]> coverage = Zone.CalcVisibiltyTo(new List<Detector> { Detectors[i] });
                foreach (CoverageReference reference in distinctMultipliers)
                {
                    sbyte[] result = coverage[reference];
                    for (int j = 0; j < Zone.BaseZone.numPoints; j++)
                    {
                        // Only a value of exactly 1 counts as seen; the bool converts to sbyte 1
                        // or 0.
                        BaseData[reference][j, i] = Convert.ToSByte(result[j] == 1);
                    }
                }
            });
        }

        /// <summary>
        /// Writes a header row, then one row per scenario from coverageData, so GenerateData must
        /// have run first; returns false after handing any exception to the export handler.
        /// </summary>
        internal bool OutputData(string path)
        {
            try
            {
                using (Export.CsvFileWriter writer = new Export.CsvFileWriter(path))
                {
                    Export.CsvRow row = new Export.CsvRow();
                    // Header order is detector names, then Levels columns for the whole zone and
                    // for each risk grade, then Levels columns per subzone, matching the column
                    // order GenerateData uses.
                    List<string> headers = new List<string>();

                    // detector presence column headers.
                    foreach (var det in Detectors)
                    {
                        headers.Add(det.Name);
                    }

                    // coverage type headers. 
                    int rows = coverageData.GetLength(0);
                    int columns = coverageData.GetLength(1);
                    
                    //risk grades
                    int numRisks = IncludeRiskGrades ? 1 + Project.Current.RiskGrades.Count : 1; //off by one for loop check
                    for (int i = 0; i < numRisks; i++)
                    {
                        string riskPrefix = i > 0 ? Project.Current.RiskGrades[i-1].Name + ": " : "";
                        for (int j = 0; j < CoverageResults.Levels; j++)
                        {
                            if (j == 0)
                            {
                                headers.Add(riskPrefix + "Zero (0ooN)");
                            }
                            else 
                            {
                                // Example: level 2 for risk grade "A" gives "A: 2 or more (>=
                                // 2ooN)".
                                headers.Add(string.Format("{1}{0} or more (>= {0}ooN)", j, riskPrefix));
                            }
                        }
                    }

                    // subzones
                    if (IncludeSubZones)
                    {
                        foreach (var subzone in Zone.BaseZone.Subzones)
                        {
                            string subzonePrefix = subzone.Name + ": ";
                            for (int j = 0; j < CoverageResults.Levels; j++)
                            {
                                if (j == 0)
                                {
                                    headers.Add(subzonePrefix + "Zero (0ooN)");
                                }
                                else 
                                {
                                    headers.Add(string.Format("{1}{0} or more (>= {0}ooN)", j, subzonePrefix));
                                }
                            }
                        }
                    }

                    for (int i = 0; i < headers.Count; i++){
                        row.Add(headers[i]);
                    }
                    writer.WriteRow(row);

                    for (int i = 0; i < rows; i++)
                    {
                        //each row
                        row = new Export.CsvRow();
                        // The scenario string is decoded again so each detector column shows 1
                        // when enabled and 0 when disabled.
                        bool[] disableList = ScenarioToBool(scenarios[i]);

                        for (int j = 0; j < Detectors.Count; j++)
                        {
                            row.Add(disableList[j] ? "0" : "1");
                        }

                        for (int j = 0; j < columns; j++)
                        {
                            for (int k = 0; k < CoverageResults.Levels; k++)
                            {
                                // Each CoverageResults cell contributes CoverageResults.Levels
                                // values, one per level, in the same order as the headers.
                                row.Add(coverageData[i, j][k].ToString());
                            }
                        }

                        //Write row
                        writer.WriteRow(row);
                    }
                }
            }
            catch (Exception e1)
            {
                Export.HandleFileSavingException(e1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens a progress window and starts the worker; DoWork runs off the UI thread and
        /// WorkCompleted follows it, writing to OutputPath, which must already be set.
        /// RunWorkerAsync throws if the worker is still busy.
        /// </summary>
        internal void CompleteAnalysisInBackground(string windowTitle, string message)
        {
            /// start backgroundworker to run calculation in background
            InsightApp.Current.NewNotificationWindow("Generating Combinatoric Data", "Generating baseline data...", null, false, true);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A failure raised in DoWork arrives here as e.Error; the window is hidden and the error
        /// reported, and no file is written.
        /// </summary>
        private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                InsightApp.Current.NotificationWindow.HideWindow("Data Generation Failed.", true, 1);
                InsightApp.IssueError(e.Error, "Generating Combinatoric Data");
                return;
            }
            // The write has no progress steps, so the bar is switched to indeterminate first.
            InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
            InsightApp.Current.NotificationWindow.UpdateText("Writing " + Path.GetFileName(OutputPath));
            // After an export, the window is hidden only when it succeeds. On failure it stays open after
            // the handler has reported the error.
            if (OutputData(OutputPath))
            {
                InsightApp.Current.NotificationWindow.HideWindow("Data Export Complete.", true, 1);
            }
        }

        /// <summary>
        /// Regenerates every detector in parallel, then runs the full calculation with progress
        /// reporting.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e) 
        {
            Parallel.For(0, Detectors.Count, i =>
             {
                 Detectors[i].RegenWithoutProjectNotify(null);
             });
            GenerateData(true);
        }
    }
}
