/*
 * Ranks a zone's detectors by how much coverage the zone or a chosen subzone loses against a
 * baseline, read from a CombinatoricDataGenerator table whose row 0 is the baseline and whose row
 * i belongs to Detectors[i - 1]. The constructor builds the generator and an empty eight-column
 * RankingData table. UpdateDataInBackground queues DoWork, which regenerates the detectors and the
 * table, then WorkCompleted, which turns one column into IndividualDetectorRanking entries, ranks
 * them and raises UpdateWorkCompleted. Ranks are dense ranks from RankingExtensions, blended by
 * Weighting into a final order. RefillRows copies Rankings into RankingData, and the export
 * methods write that table out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Detect3D;
using Insight;
using OfficeOpenXml;

namespace Detect3D
{
    public class DetectorRanking
    {
        /// <summary>
        /// Replaced by DoWork, so WorkCompleted must read the generator that DoWork has just
        /// filled.
        /// </summary>
        private CombinatoricDataGenerator gen;

        internal List<Detector> Detectors { get; set; }
        internal CommonZone Zone { get; set; }
        internal SubZone SubZone { get; set; }
        internal DataTable RankingData { get; set; }
        internal List<IndividualDetectorRanking> Rankings { get; set; }

        /// <summary>
        /// Share of the ≥2ooN rank or deficit in each blend; the ≥1ooN value gets 1 - Weighting, so
        /// 0.5 weighs both equally.
        /// </summary>
        internal double Weighting { get; set; }
        internal int DecimalPlaces { get; set; }

        /// <summary>
        /// Takes all gas detectors for a gas zone, or the flame detectors for a fire zone.
        /// </summary>
        internal DetectorRanking(CommonZone zone, SubZone subzone, double weighting = 0.5) : this(zone, subzone, (!zone.IsFireZone ? Project.Current.GasProject.AllGasDetectors : Project.Current.FireProject.FlameDetectors.ToList<Detector>()), weighting) { }

        internal DetectorRanking(CommonZone zone, SubZone subzone, List<Detector> detectors, double weighting = 0.5, int decimalPlaces = 1) {
            Zone = zone;
            SubZone = subzone;
            Detectors = detectors;
            RankingData = new DataTable();
            Rankings = new List<IndividualDetectorRanking>();
            Weighting = weighting;
            DecimalPlaces = decimalPlaces;

            
            Initialize();
        }

        /// <summary>
        /// Rankings is still empty when this runs from the constructor, so RefillData only sets up
        /// the columns.
        /// </summary>
        internal void Initialize() {
            var subzones = Zone.BaseZone.Subzones != null;
            gen = new CombinatoricDataGenerator(Zone, Detectors, true, subzones, 1) { DecimalPlaces = DecimalPlaces, IncludeRiskGrades = false, IncludeSubZones = subzones };
            RefillData();
        }

        /// <summary>
        /// DoWork runs as the work unit and WorkCompleted runs after it; subscribers learn of new
        /// results only through UpdateWorkCompleted.
        /// </summary>
        internal void UpdateDataInBackground() {
            InsightApp.Current.NewNotificationWindow("Generating Ranking Data", "Generating baseline data...");
            InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating Ranking Data");
        }

        private void WorkCompleted() {
            object z = Zone;
            var ind = 0;

            // Finds the coverage column whose AssociatedZone is the chosen subzone; if none
            // matches, column 0 and the common zone are used.
            if (SubZone != null) {
                var subzones = gen.CoverageData.GetLength(1);
                for (int i = 0; i < subzones; i++) {
                    if (gen.CoverageData[0, i].AssociatedZone == SubZone) {
                        ind = i;
                        z = SubZone;
                        break;
                    }
                }
            }

            var baseline = gen.CoverageData[0, ind];

            for (int i = Rankings.Count - 1; i >= 0; i--) {
                Rankings.RemoveAt(i);
            }

            // Row i of CoverageData maps to Detectors[i - 1], and deficits are baseline minus that
            // row at entries 1 and 2. For example, baseline 80 and row 72 give a deficit of 8.
            for (int i = 1; i < Detectors.Count + 1; i++) {
                var d = gen.CoverageData[i, ind];
                Rankings.Add(new IndividualDetectorRanking(z, Detectors[i - 1], baseline[1] - d[1], baseline[2] - d[2]));
            }

            RankDetectors();

            InsightApp.Current.NotificationWindow.HideWindow("Analysis Complete.", true, 1);

            UpdateWorkCompleted?.Invoke(this, new EventArgs());
        }

        private void DoWork() {

            // Parallel.For returns only after every detector has regenerated, so the generator
            // below sees the updated detectors.
            Parallel.For(0, Detectors.Count, i => { Detectors[i].RegenWithoutProjectNotify(null); });

            gen = new CombinatoricDataGenerator(Zone, Detectors, false, SubZone != null, 1);
            gen.GenerateData(false);
            
        }

        /// <summary>
        /// Columns are listed in the same order as the values RefillRows adds to each row.
        /// </summary>
        internal void RefillData() {
            RankingData.Clear();
            RankingData.Columns.Add("Notes", typeof(string));
            RankingData.Columns.Add("Detector", typeof(string));
            RankingData.Columns.Add("≥1ooN Deficit", typeof(double));
            RankingData.Columns.Add("≥2ooN Deficit", typeof(double));
            RankingData.Columns.Add("≥1ooN Rank", typeof(int));
            RankingData.Columns.Add("≥2ooN Rank", typeof(int));
            RankingData.Columns.Add("Weighted Rank", typeof(double));
            RankingData.Columns.Add("Final Rank", typeof(int));

            RefillRows();
        }

        internal void RefillRows() {
            for (int i = RankingData.Rows.Count - 1; i >= 0; i--) {
                RankingData.Rows.RemoveAt(i);
            }

            foreach (var r in Rankings) {
                RankingData.Rows.Add(r.Notes, r.DetectorName, r.Deficit1, r.Deficit2, r.Rank1, r.Rank2, r.WeightedRanking, r.FinalRank);
            }
        }

        internal void RankDetectors() { RankDetectors(Rankings); }

        internal void RankDetectors(List<IndividualDetectorRanking> baseRanking) {
            // Descending dense rank, so the largest ≥1ooN deficit gets Rank1 = 1 and equal
            // deficits share a rank.
            foreach (var d in baseRanking.RankByDescending(r => r.Deficit1, (r, rank) => new { Rank = rank, Data = r })) {
                d.Data.Rank1 = d.Rank;
            }

            foreach (var d in baseRanking.RankByDescending(r => r.Deficit2, (r, rank) => new { Rank = rank, Data = r })) {
                d.Data.Rank2 = d.Rank;
            }

            // With Weighting 0.5, Rank1 1 and Rank2 3 give 2.0; Weighting 0 uses Rank1 alone.
            baseRanking.ForEach(r => r.WeightedRanking = Math.Round((1 - Weighting) * r.Rank1 + Weighting * r.Rank2, 2));

            // Ascending here, so the lowest weighted rank becomes FinalRank 1.
            foreach (var d in baseRanking.RankBy(r => r.WeightedRanking, (r, rank) => new { Rank = rank, Data = r })) {
                d.Data.FinalRank = d.Rank;
            }

            // The list is left in FinalRank order, which the First and Last calls below depend on.
            baseRanking.Sort((x, y) => x.FinalRank.CompareTo(y.FinalRank));

            baseRanking.ForEach(r => r.WeightedDeficit = (1 - Weighting) * r.Deficit1 + Weighting * r.Deficit2);
            // A detector whose weighted deficit is exactly zero is marked as having no effect.
            baseRanking.ForEach(r => r.Notes = r.WeightedDeficit == 0d ? "No effect" : "");

            if (baseRanking.Any(r => r.WeightedDeficit != 0)) {
                // "Best" is set after "Worst", so when only one detector has a nonzero deficit it
                // ends up marked "Best".
                baseRanking.Last(r => r.WeightedDeficit != 0).Notes = "Worst";
                baseRanking.First(r => r.WeightedDeficit != 0).Notes = "Best";
            }
        }

        /// <summary>
        /// Any failure while opening or writing the file goes to HandleFileSavingException instead
        /// of propagating.
        /// </summary>
        internal void ExportToCSV(string path) {
            try {
                using (var csvFile = new System.IO.StreamWriter(path)) {
                    Insight.Export.Export.ExportDataTableToCSV(RankingData,csvFile,true);
                    Insight.Export.Export.ShowFileSaveConfirmation(path);
                }
            }
            catch (Exception e) {
                Insight.Export.Export.HandleFileSavingException(e);
            }
        }

        internal void ExportToExcel(string path) {
            try {
                var projType = Zone.IsFireZone ? "Flame" : "Gas";
                // The title reads, for example, "Gas Detector Ranking for" followed by the
                // subzone's name if one is set, else the zone's name.
                var ep = Insight.Export.Export.CreateDataWorkbook("Ranking Data", RankingData, true, $"{projType} Detector Ranking for " + (SubZone != null ? SubZone.Name : Zone.Name));
                System.IO.File.WriteAllBytes(path, ep.GetAsByteArray());
                Insight.Export.Export.ShowFileSaveConfirmation(path);
            }
            catch (Exception e) {
                Insight.Export.Export.HandleFileSavingException(e);
            }
        }

        internal event EventHandler UpdateWorkCompleted;
    }

    /// <summary>
    /// One detector's deficits and ranks within the common zone or subzone held in AssociatedZone.
    /// </summary>
    internal class IndividualDetectorRanking
    {
        internal Detector AssociatedDetector { get; set; }
        internal object AssociatedZone { get; set; }

        internal bool AssociatedIsCommonZone => AssociatedZone is CommonZone;
        internal bool AssociatedIsSubzone => AssociatedZone is SubZone;

        internal string DetectorName => AssociatedDetector.Name;

        internal int Rank1 { get; set; }
        internal int Rank2 { get; set; }
        internal double Deficit1 { get; set; }
        internal double Deficit2 { get; set; }
        internal double WeightedRanking { get; set; }
        internal double WeightedDeficit { get; set; }
        internal int FinalRank { get; set; }
        internal string Notes { get; set; }

        /// <summary>
        /// Deficits are rounded to one decimal place whatever DecimalPlaces holds; Math.Round uses
        /// banker's rounding, so 0.25 becomes 0.2.
        /// </summary>
        internal IndividualDetectorRanking(object associatedZone, Detector d, double def1, double def2) {
            AssociatedDetector = d;
            AssociatedZone = associatedZone;
            Deficit1 = Math.Round(def1, 1);
            Deficit2 = Math.Round(def2, 1);
        }
    }
}

namespace Detect3D
{
    /// <summary>
    /// Ranking used by DetectorRanking: equal keys share a rank and the next key takes the next
    /// rank (keys 5, 3, 3, 1 descending give 1, 2, 2, 3).
    /// </summary>
    internal static class RankingExtensions
    {
        internal static IEnumerable<TResult> RankBy<TSource, TKey, TResult>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, int, TResult> resultSelector)
        {
            return Ranked(source, keySelector, resultSelector, Comparer<TKey>.Default);
        }

        internal static IEnumerable<TResult> RankByDescending<TSource, TKey, TResult>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, int, TResult> resultSelector)
        {
            return Ranked(source, keySelector, resultSelector, Comparer<TKey>.Create((a, b) => Comparer<TKey>.Default.Compare(b, a)));
        }

        /// <summary>
        /// Empty input gives an empty list; the result is materialized, so the selector runs once
        /// per item before returning.
        /// </summary>
        private static IEnumerable<TResult> Ranked<TSource, TKey, TResult>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, int, TResult> resultSelector, IComparer<TKey> comparer)
        {
            var items = source.ToList();
            // Distinct uses the key's default equality and the comparer only orders the distinct
            // keys, so a key's position plus one is its dense rank.
            var keys = items.Select(keySelector).Distinct().OrderBy(k => k, comparer).ToList();
            // IndexOf searches the distinct-key list once per item, so cost grows with items times
            // distinct keys.
            return items.Select(item => resultSelector(item, keys.IndexOf(keySelector(item)) + 1)).ToList();
        }
    }
}
