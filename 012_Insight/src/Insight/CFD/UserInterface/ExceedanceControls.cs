/*
 * Draws exceedance curves for the monitors chosen in a data header. Each subclass builds its
 * header, places it above the chart with Lay, and redraws with UpdateGraph whenever the header
 * raises DataChanged. UpdateGraph reads the subclass's Data, Simulations and Monitors and passes
 * them to Series. Series makes one line per monitor column through Curve, which weights each
 * simulation's value with Weight and sums the weights from the top value downwards.
 */
using Insight.CFD.PostProcessing;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// A monitor data header above a chart of exceedance curves: for each monitor, the summed weight
    /// (scenario frequency or probability) of the simulations whose value is at or above each value.
    /// </summary>
    public abstract class ExceedanceControl : UserControl
    {
        /// <summary>
        /// Made once; Lay puts it in the grid's second row and UpdateGraph replaces its axes and
        /// series.
        /// </summary>
        internal readonly CartesianChart chart = new CartesianChart();

        /// <summary>
        /// Rows are simulations and columns are monitors: row j goes with Simulations[j] and column
        /// i with Monitors[i].
        /// </summary>
        protected abstract float?[,] Data { get; }
        protected abstract IList<CFDSimulationWrapper> Simulations { get; }
        protected abstract IList<Monitor> Monitors { get; }
        protected abstract string ValueTitle { get; }

        /// <summary>
        /// The header row takes its own height and the chart fills the rest.
        /// </summary>
        protected void Lay(UIElement header)
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(chart, 1);
            grid.Children.Add(header);
            grid.Children.Add(chart);
            Content = grid;
        }

        /// <summary>
        /// Weight of a simulation's result: the scenario frequency of an inflow simulation, the
        /// probability (%) of a wind or ventilation simulation; null leaves the result out.
        /// </summary>
        internal static double? Weight(CFDSimulationWrapper sim)
        {
            if (sim is InflowSimulation) return (sim as InflowSimulation).ScenarioFrequency.Value;
            if (sim is WindSimulation) return (sim as WindSimulation).Probability.PercentValue;
            if (sim is VentilationSimulation) return (sim as VentilationSimulation).HVACProbability.PercentValue;
            return null;
        }

        /// <summary>
        /// The exceedance curve of column col of data: (value, summed weight at or above it), ascending.
        /// </summary>
        internal static List<(float, double)> Curve(float?[,] data, IList<CFDSimulationWrapper> sims, int col)
        {
            // Simulations must have at least as many entries as data has rows; a row with a null
            // value or a null weight is skipped.
            var values = new List<(float, double)>();
            for (int j = 0; j < data.GetLength(0); j++)
            {
                double? w = Weight(sims[j]);
                if (data[j, col] != null && w != null) values.Add((data[j, col].Value, w.Value));
            }
            // Example: (3, 0.2), (1, 0.5), (5, 0.1) sorts to (1, 0.5), (3, 0.2), (5, 0.1).
            values = values.OrderBy(d => d.Item1).ToList();
            // Summing backwards from the second-last point leaves the top point's own weight. The
            // example becomes (5, 0.1), (3, 0.3), (1, 0.8). Empty and one-point lists stay as they
            // are.
            for (int j = values.Count - 2; j >= 0; j--)
                values[j] = (values[j].Item1, values[j].Item2 + values[j + 1].Item2);
            // The filter comes after the sums, so dropped points still add to the totals of points
            // below them.
            return values.Where(dv => dv.Item2 > 0 && dv.Item1 > 0).ToList();
        }

        internal static SeriesCollection Series(float?[,] data, IList<CFDSimulationWrapper> sims, IList<Monitor> monitors)
        {
            var series = new SeriesCollection();
            // No data or no rows means no columns, so an empty collection is returned.
            int cols = data == null || data.GetLength(0) == 0 ? 0 : data.GetLength(1);
            // Stops at the smaller of the column count and the monitor count.
            for (int i = 0; i < cols && i < monitors.Count; i++)
            {
                // Zero smoothness draws straight segments between points, and a null Fill leaves
                // the area under the line unshaded.
                series.Add(new LineSeries
                {
                    Title = monitors[i].Name,
                    Values = new ChartValues<ObservablePoint>(Curve(data, sims, i).Select(v => new ObservablePoint(v.Item1, v.Item2))),
                    LineSmoothness = 0,
                    Fill = null
                });
            }
            return series;
        }

        internal void UpdateGraph()
        {
            // Axes are cleared before adding so that repeated redraws do not pile up axes.
            chart.AxisX.Clear();
            chart.AxisX.Add(new Axis { Title = ValueTitle });
            chart.AxisY.Clear();
            chart.AxisY.Add(new Axis { Title = "Exceedance" });
            chart.Series = Series(Data, Simulations, Monitors);
        }
    }

    public class MonitorPointExceedanceControl : ExceedanceControl
    {
        internal readonly MonitorPointDataHeader dataHeader = new MonitorPointDataHeader();
        /// <summary>
        /// Each header data change redraws the chart.
        /// </summary>
        public MonitorPointExceedanceControl() { Lay(dataHeader); dataHeader.DataChanged += (s, e) => UpdateGraph(); }
        /// <summary>
        /// Copies another header's settings; the chart redraws only if that raises DataChanged.
        /// </summary>
        internal void SetHeaderFrom(MonitorPointDataHeader header) => dataHeader.SetFrom(header);
        protected override float?[,] Data => dataHeader.Data;
        protected override IList<CFDSimulationWrapper> Simulations => dataHeader.ReportingSimulations;
        protected override IList<Monitor> Monitors => dataHeader.SelectedMonitorPoints.ToList<Monitor>();
        protected override string ValueTitle => dataHeader.SelectedVariable?.FullName;
    }

    public class MonitorLineExceedanceControl : ExceedanceControl
    {
        internal readonly MonitorLineDataHeader dataHeader = new MonitorLineDataHeader();
        public MonitorLineExceedanceControl() { Lay(dataHeader); dataHeader.DataChanged += (s, e) => UpdateGraph(); }
        internal void SetHeaderFrom(MonitorLineDataHeader header) => dataHeader.SetFrom(header);
        protected override float?[,] Data => dataHeader.Data;
        protected override IList<CFDSimulationWrapper> Simulations => dataHeader.ReportingSimulations;
        protected override IList<Monitor> Monitors => dataHeader.SelectedMonitorLines.ToList<Monitor>();
        protected override string ValueTitle => dataHeader.SelectedVariable?.FullName;
    }

    public class MonitorSurfaceExceedanceControl : ExceedanceControl
    {
        internal readonly MonitorSurfaceDataHeader dataHeader = new MonitorSurfaceDataHeader();
        public MonitorSurfaceExceedanceControl() { Lay(dataHeader); dataHeader.DataChanged += (s, e) => UpdateGraph(); }
        internal void SetHeaderFrom(MonitorSurfaceDataHeader header) => dataHeader.SetFrom(header);
        protected override float?[,] Data => dataHeader.Data;
        protected override IList<CFDSimulationWrapper> Simulations => dataHeader.ReportingSimulations;
        protected override IList<Monitor> Monitors => dataHeader.SelectedMonitorSurfaces.ToList<Monitor>();
        protected override string ValueTitle => dataHeader.GetSelectedVariableFullName();
    }

    public class MonitorRegionExceedanceControl : ExceedanceControl
    {
        internal readonly MonitorRegionDataHeader dataHeader = new MonitorRegionDataHeader();
        public MonitorRegionExceedanceControl() { Lay(dataHeader); dataHeader.DataChanged += (s, e) => UpdateGraph(); }
        internal void SetHeaderFrom(MonitorRegionDataHeader header) => dataHeader.SetFrom(header);
        protected override float?[,] Data => dataHeader.Data;
        /// <summary>
        /// Copied to a list because the base needs an IList of the wrapper type.
        /// </summary>
        protected override IList<CFDSimulationWrapper> Simulations => dataHeader.ReportingSimulations.ToList<CFDSimulationWrapper>();
        protected override IList<Monitor> Monitors => dataHeader.SelectedMonitorRegions.ToList<Monitor>();
        protected override string ValueTitle => dataHeader.SelectedVolumeString;
    }
}
