/*
 * Chart window for the transient history of one monitor point, owned by a MonitorPointWindow that
 * supplies the simulation wrapper, the monitor point and the selected variable. UpdateGraph clears
 * the data, fetches the "value" profile as a float[,], stores each row as a TransientDataBit and
 * rebuilds a single LiveCharts line series, the Y-axis title and the Y minimum. It runs at
 * construction and on each HasNewGoodData from the owner while IsLinked is true. Closing
 * unsubscribes and returns focus to the owner. TransientDataBit, the time-value pair also used by
 * the monitor-line window, is declared at the end.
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
    /// Interaction logic for MonitorPointTransientDataWindow.xaml
    /// </summary>
    public partial class MonitorPointTransientDataWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts linked, so owner updates redraw the chart immediately.
        /// </summary>
        bool isLinked = true;
        public bool IsLinked
        {
            get { return isLinked; }
            set
            {
                isLinked = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsLinked");
                // Switching back to linked redraws at once to pick up any updates skipped in the
                // meantime.
                if (isLinked)
                {
                    UpdateGraph();
                }
            }
        }

        /// <summary>
        /// Not announced through PropertyChanged; UpdateGraph pushes the value onto the chart axis
        /// itself.
        /// </summary>
        double ymin;
        public double Ymin
        {
            get { return ymin; }
            set { ymin = value; }
        }

        /// <summary>
        /// The data properties below go through this cast, so they depend on Owner being a
        /// MonitorPointWindow.
        /// </summary>
        public MonitorPointWindow AssociatedMonitorPointWindow { get { return this.Owner as MonitorPointWindow; } }

        internal CFDSimulationWrapper Wrapper { get { return AssociatedMonitorPointWindow.CurrentWrapper; } }
        internal MonitorPoint MonitorPoint { get { return AssociatedMonitorPointWindow.CurrentMonitorPoint; } }
        internal PostVariable Variable { get { return AssociatedMonitorPointWindow.dataHeader.SelectedVariable; } }

        string xAxisTitle = "Time, seconds";
        public string XAxisTitle { get { return xAxisTitle; } }

        string yaxisTitle = "";
        public string YAxisTitle {
            get { return yaxisTitle; } 
            set
            {
                yaxisTitle = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "YAxisTitle");
            }
        }

        string chartTitle = "";
        public string ChartTitle {
            get { return chartTitle; }
            set
            {
                chartTitle = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ChartTitle");
            }
        }
        
        /// <summary>
        /// Filled by UpdateGraph, emptied in place by ClearData and handed whole to the Excel
        /// export.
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
        /// True only for a non-null, non-empty list; the export menu refuses to run when false.
        /// </summary>
        public bool HasData
        { get { return Data != null && Data.Count > 0; } }


        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        /// <summary>
        /// Owner must be set before UpdateGraph because the data properties read through it;
        /// UpdateGraph follows InitializeComponent since it uses the chart's axes.
        /// </summary>
        public MonitorPointTransientDataWindow(MonitorPointWindow associatedWindow)
        {            
            this.Owner = associatedWindow;
            this.DataContext = this;
            this.InitializeComponent();            
            this.UpdateGraph();

            // Subscribed after the first draw and removed again in the Closing handler.
            AssociatedMonitorPointWindow.HasNewGoodData += AssociatedWindow_HasNewGoodData;
            this.Closing += MonitorPointTransientDataWindow_Closing;
        }

        private void MonitorPointTransientDataWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            AssociatedMonitorPointWindow.HasNewGoodData -= AssociatedWindow_HasNewGoodData;
            // Focus and activation are handed back to the owner window as this one closes.
            AssociatedMonitorPointWindow.Focus();
            AssociatedMonitorPointWindow.Activate();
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
            // Starting from cleared data means a failed fetch shows an empty chart rather than
            // stale points.
            this.ClearData();

            // A point always uses the "value" column; non-transient simulations and missing inputs
            // leave Data empty.
            if (Wrapper != null && Variable != null && MonitorPoint != null && Wrapper.Simulation.IsTransient)
            {
                float[,] buffer = Wrapper.GetMonitorTransientProfile(MonitorPoint, Variable, "value");
                if (buffer != null)
                {
                    // One row per sample, column 0 time and column 1 value; a 5-by-2 buffer gives
                    // five points.
                    int count = buffer.GetLength(0);
                    for (int i = 0; i < count; i++)
                    {
                        Data.Add(new TransientDataBit(buffer[i, 0], buffer[i, 1]));
                    }
                }
            }

            // On empty data only HasData is re-raised; the axis title and Ymin keep their earlier
            // values.
            if (Data == null || Data.Count == 0)
            {
                this.HandleNoTransientData();
                return;
            }

            this.SeriesCollection = new SeriesCollection();

            // Markers off, transparent fill and zero smoothness give a plain polyline through the
            // samples.
            LineSeries series = new LineSeries()
            {
                Title = "",
                Values = new ChartValues<ObservablePoint>(this.Data.Select(d => new ObservablePoint(d.Time, d.Value))),
                PointGeometry = null,
                Fill = new SolidColorBrush(Colors.Transparent),
                LineSmoothness = 0,
            };
            SeriesCollection.Add(series);


            // The Y-axis title is just the variable's full name, with no column prefix or unit
            // suffix.
            YAxisTitle = Variable.FullName;



            // Negative data lets the axis pick its own minimum through NaN; all non-negative data
            // pins it at 0. NaN never equals itself, so a NaN minimum is reassigned on every
            // update.
            Ymin = this.Data.Any(d => d.Value < 0) ? double.NaN : 0;
            if (chart.AxisY[0].MinValue != Ymin) chart.AxisY[0].MinValue = Ymin;



            // These notifications make the bindings read the new HasData and SeriesCollection.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasData");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SeriesCollection");
        }

        internal void HandleNoTransientData()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasData");
        }

        internal void ClearData()
        {
            Data.Clear();
            // A new SeriesCollection instance is assigned and announced so the chart drops the old
            // series.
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
            // X starts at 0 while the other three bounds return to NaN, letting the chart fit them
            // to the data.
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
                PostProcessing.CFDExport.ExportTransientMonitorPointDataExcel(filepath, Wrapper, MonitorPoint, Variable, Data);
            }

            e.Handled = true;
        }

        #endregion //UI

        /// <summary>
        /// Clears the chart only; the next HasNewGoodData while linked, or re-linking, redraws it.
        /// </summary>
        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            ClearData();
        }
    }





    /// <summary>
    /// One chart sample: a time and a value, both widened from the float buffer columns by
    /// UpdateGraph.
    /// </summary>
    public class TransientDataBit
    {
        public double Time { get; set; }
        public double Value { get; set; }

        public TransientDataBit(double time, double value)
        {
            this.Time = time;
            this.Value = value;
        }

        /// <summary>
        /// Uses the current culture's default number format, for example "Time: 1.5, Value: 2".
        /// </summary>
        public override string ToString()
        {
            return "Time: " + Time.ToString() + ", Value: " + Value.ToString();
        }
    }
}
