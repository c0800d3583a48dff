/*
 * Chart window for the transient history of one monitor line, owned by a MonitorLineWindow from
 * which it reads the simulation wrapper, the monitor line, the selected variable and the selected
 * database column. UpdateGraph clears the data, fetches a float[,] profile, turns each row into a
 * TransientDataBit and rebuilds a single LiveCharts line series, the Y-axis title and the Y
 * minimum. It runs once at construction and again whenever the owner raises HasNewGoodData while
 * IsLinked is true. The handler is removed on Closing. Menu items fit the axes, capture
 * screenshots of plotterGrid and export the data to Excel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Defaults;
using System.Windows.Media;
using System.ComponentModel;
using Insight.CFD.PostProcessing;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for MonitorLineTransientDataWindow.xaml
    /// </summary>
    public partial class MonitorLineTransientDataWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts linked, so the chart follows owner updates from the moment it opens.
        /// </summary>
        bool isLinked = true;
        public bool IsLinked
        {
            get { return isLinked; }
            set
            {
                isLinked = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsLinked");
                // Re-linking redraws at once, which catches up on any HasNewGoodData events
                // ignored while unlinked.
                if (isLinked)
                {
                    UpdateGraph();
                }
            }
        }

        /// <summary>
        /// Wrapper, MonitorLine and Variable below all read through this cast, so they depend on
        /// Owner being a MonitorLineWindow.
        /// </summary>
        public MonitorLineWindow AssociatedMonitorLineWindow { get { return this.Owner as MonitorLineWindow; } }

        internal CFDSimulationWrapper Wrapper { get { return AssociatedMonitorLineWindow.CurrentWrapper; } }
        internal MonitorLine MonitorLine { get { return AssociatedMonitorLineWindow.CurrentMonitorLine; } }
        internal PostVariable Variable { get { return AssociatedMonitorLineWindow.dataHeader.SelectedVariable; } }


        string yaxisTitle = "";
        public string YAxisTitle
        {
            get { return yaxisTitle; }
            set
            {
                yaxisTitle = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "YAxisTitle");
            }
        }

        /// <summary>
        /// Raises no change notification; UpdateGraph writes the value straight onto the chart's
        /// first Y axis instead.
        /// </summary>
        double ymin;
        public double Ymin
        {
            get { return ymin; }
            set { ymin = value; }
        }

        string xAxisTitle = "Time, seconds";
        public string XAxisTitle { get { return xAxisTitle; } }

        string chartTitle = "";
        public string ChartTitle
        {
            get { return chartTitle; }
            set
            {
                chartTitle = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ChartTitle");
            }
        }

        /// <summary>
        /// Holds the (time, value) pairs from the latest UpdateGraph; ClearData empties this same
        /// list in place.
        /// </summary>
        List<TransientDataBit> data = new List<TransientDataBit>();
        public List<TransientDataBit> Data
        {
            get { return data; }
            set { data = value; }
        }

        public SeriesCollection SeriesCollection
        { get; set; }

        /// <summary>
        /// False for a null or empty list; gates the Excel export and is re-raised after every
        /// clear or redraw.
        /// </summary>
        public bool HasData
        { get { return Data != null && Data.Count > 0; } }


        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        /// <summary>
        /// Owner is set before UpdateGraph because every data property reads through it, and
        /// UpdateGraph comes after InitializeComponent because it touches the chart's axes.
        /// </summary>
        public MonitorLineTransientDataWindow(MonitorLineWindow associatedWindow)
        {            
            this.Owner = associatedWindow;
            this.DataContext = this;
            this.InitializeComponent();            
            this.UpdateGraph();

            // Subscribed after the first draw; the Closing handler removes it so the owner stops
            // calling into a closed window.
            AssociatedMonitorLineWindow.HasNewGoodData += AssociatedWindow_HasNewGoodData;
            this.Closing += MonitorPointTransientDataWindow_Closing;
        }

        private void MonitorPointTransientDataWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            AssociatedMonitorLineWindow.HasNewGoodData -= AssociatedWindow_HasNewGoodData;
        }

        private void AssociatedWindow_HasNewGoodData(object sender, EventArgs e)
        {
            if (IsLinked)
            {
                this.UpdateGraph();
            }
        }

        #region methods

        internal void UpdateGraph()
        {
            // Clearing first means a failed or empty fetch leaves an empty chart, not the previous
            // curve.
            this.ClearData();

            // The selected column name is used both to query the profile and to build the Y-axis
            // title.
            string type = AssociatedMonitorLineWindow.dataHeader.GetSelectedDbColumn();

            // Only transient simulations give data; if any input is missing, Data stays empty and
            // the method ends in HandleNoTransientData.
            if (Wrapper != null && Variable != null && MonitorLine != null && Wrapper.Simulation.IsTransient)
            {
                float[,] buffer = Wrapper.GetMonitorTransientProfile(MonitorLine, Variable, type);
                if (buffer != null)
                {
                    // Each row is one sample, column 0 the time and column 1 the value; a 3-by-2
                    // buffer yields three points.
                    int count = buffer.GetLength(0);
                    for (int i = 0; i < count; i++)
                    {
                        Data.Add(new TransientDataBit(buffer[i, 0], buffer[i, 1]));
                    }
                }
            }

            // On empty data only HasData is raised; the titles and Ymin keep their earlier values.
            if (Data == null || Data.Count == 0)
            {
                this.HandleNoTransientData();
                return;
            }

            this.SeriesCollection = new SeriesCollection();

            // No point markers, a transparent fill and zero smoothness draw the samples as a plain
            // polyline.
            LineSeries series = new LineSeries()
            {
                Title = "",
                Values = new ChartValues<ObservablePoint>(this.Data.Select(d => new ObservablePoint(d.Time, d.Value))),
                PointGeometry = null,
                Fill = new SolidColorBrush(Colors.Transparent),
                LineSmoothness = 0,
            };
            SeriesCollection.Add(series);

            // Upper-cases the first letter of the column name, then appends the variable's full
            // name, plus ".m" for "integrated"; a column "integrated" with full name V gives
            // "Integrated V.m". The column name must be non-empty because its first character is
            // read.
            YAxisTitle =    (char.ToUpper(type[0])).ToString() +
                            type.Substring(1) + " " +
                            Variable.FullName +
                            (type == "integrated" ? ".m" : "");

            // Any negative value leaves the Y minimum as NaN so the axis scales itself; otherwise
            // the axis is pinned at 0. Because NaN never equals itself, a NaN minimum is written
            // again on every update.
            Ymin = this.Data.Any(d => d.Value < 0) ? double.NaN : 0;
            if (chart.AxisY[0].MinValue != Ymin) chart.AxisY[0].MinValue = Ymin;

            // Bindings re-read HasData and the new SeriesCollection only after these
            // notifications.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasData");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SeriesCollection");
        }

        internal void HandleNoTransientData()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasData");
        }

        /// <summary>
        /// A new SeriesCollection instance is assigned and announced, so the chart binding drops
        /// the old series.
        /// </summary>
        internal void ClearData()
        {
            Data.Clear();
            SeriesCollection = new SeriesCollection();

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SeriesCollection");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasData");
        }

        #endregion //methods


        #region ui

        /// <summary>
        /// Called when the user has requested to "auto size the graph" (show all of the monitorpoint.
        /// </summary>
        /// <param name="sender">
        /// Called from the menu item specified in the xaml.
        /// </param>
        /// <param name="e"></param>
        private void menuItem_FitToView_Click(object sender, RoutedEventArgs e)
        {            
            // Fit to view starts X at 0 and leaves the other three bounds at NaN, so the chart
            // fits them to the data.
            chart.AxisX[0].MinValue = 0;
            chart.AxisX[0].MaxValue = double.NaN;
            chart.AxisY[0].MinValue = double.NaN;
            chart.AxisY[0].MaxValue = double.NaN;
            e.Handled = true;
        }

        private void menuItem_SaveScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Common.Utilities.SaveScreenshotToFile(plotterGrid, false);
            e.Handled = true;
        }

        private void menuItem_CopyScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Common.Utilities.SaveScreenshotToClipboard(plotterGrid, false);
            e.Handled = true;
        }

        private void menuItem_ExportExcel_Click(object sender, RoutedEventArgs e)
        {
            if (!HasData)
            {
                InsightApp.IssueInfo("There is currently no transient data to export.", "Export Information");
                return;
            }

            string filepath = Export.Export.ExportDialog(Export.ExportFileTypes.Excel);

            // A null path skips the export.
            if (filepath != null)
            {//export the data to an excel file.
                // Unlike the point window, the line export also receives the selected data-type
                // index.
                int typeIndex = AssociatedMonitorLineWindow.dataHeader.SelectedDataTypeIndex;
                PostProcessing.CFDExport.ExportTransientMonitorLineDataExcel(filepath, Wrapper, MonitorLine, Variable, Data, typeIndex);
            }

            e.Handled = true;
        }

        #endregion //UI
    }
}
