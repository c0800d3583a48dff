using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Export;
using InFlux.ViewModels;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Picks the ventilation result shown for every monitor region and every complete ventilation
    /// simulation, and holds that table (rows: simulations, columns: regions).
    /// </summary>
    public class VentilationAnalysisDataHeader : UserControl
    {
        // Same names and monitor database columns as CFDExport.ExportVentilationData.
        static readonly string[] dataNames = { "Air Changes, 1/hour", "Ave Velocity, m/s", "Min Wind Chill, °C", "Ave Wind Chill, °C" };
        static readonly string[] varNames = { "airchanges", "averageVelocity", "minWindChill", "aveWindChill" };
        readonly ComboBox comboboxSelectedVariable = new ComboBox { ItemsSource = dataNames, SelectedIndex = 0, Margin = new Thickness(5) };

        public VentilationAnalysisDataHeader()
        {
            Content = comboboxSelectedVariable;
            comboboxSelectedVariable.SelectionChanged += (s, e) => GenerateData();
        }

        public List<MonitorRegion> SelectedMonitorRegions => MonitorRegion.AllInProject().OfType<MonitorRegion>().ToList();
        public List<CFDSimulationWrapper> ReportingSimulations => CFDProject.CurrentCFDProject.VentilationSimulations.Where(w => w.IsComplete).ToList();
        public float?[,] Data { get; private set; } = new float?[0, 0];
        public bool HasData => Data.Length > 0;
        public bool HasReportingSimulations => ReportingSimulations.Count > 0;
        public string SelectedVariableString => dataNames[Math.Max(0, comboboxSelectedVariable.SelectedIndex)];
        public event EventHandler DataChanged;

        internal void GenerateData()
        {
            Data = CFDSimulationWrapper.GetMonitorData(ReportingSimulations, SelectedMonitorRegions.ToList<Monitor>(), null, varNames[Math.Max(0, comboboxSelectedVariable.SelectedIndex)], float.MaxValue);
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Exceedance curves of the ventilation result selected in a header, one per monitor region,
    /// weighted by the wind or HVAC probability of each simulation.
    /// </summary>
    public class VentilationExceedanceWindow : Window
    {
        readonly VentilationAnalysisDataHeader dataHeader;
        readonly CartesianChart chart = new CartesianChart();

        public VentilationExceedanceWindow(VentilationAnalysisDataHeader header)
        {
            dataHeader = header;
            Title = "Ventilation Exceedance";
            Width = 800; Height = 500;
            Owner = Application.Current.MainWindow;
            var export = new Button { Content = "Export", Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right };
            export.Click += (s, e) => ExportData();
            var panel = new DockPanel();
            DockPanel.SetDock(export, Dock.Top);
            panel.Children.Add(export);
            panel.Children.Add(chart);
            Content = panel;
            dataHeader.DataChanged += DataHeader_DataChanged;
            Closed += (s, e) => dataHeader.DataChanged -= DataHeader_DataChanged;
            UpdateGraph();
        }

        void DataHeader_DataChanged(object sender, EventArgs e) => UpdateGraph();

        internal void UpdateGraph()
        {
            chart.AxisX.Clear();
            chart.AxisX.Add(new Axis { Title = dataHeader.SelectedVariableString });
            chart.AxisY.Clear();
            chart.AxisY.Add(new Axis { Title = "Exceedance Probability, %" });
            chart.Series = ExceedanceControl.Series(dataHeader.Data, dataHeader.ReportingSimulations, dataHeader.SelectedMonitorRegions.ToList<Monitor>());
        }

        void ExportData()
        {
            if (AppViewModel.Current.InDemoMode)
            {
                InsightApp.IssueInfo("Data cannot be exported in demo mode.", "Demo Feature Limitation");
                return;
            }
            var path = Export.Export.ExportDialog(new[] { ExportFileTypes.Excel });
            if (path != null)
                CFDExport.ExportVentilationExceedanceData(path, dataHeader);
        }
    }
}
