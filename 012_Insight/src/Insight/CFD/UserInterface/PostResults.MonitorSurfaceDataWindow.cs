using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Security.Authentication.ExtendedProtection;
using System.ComponentModel;
using System.Windows.Forms;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Export;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for MonitorSurfaceTransientDataWindow.xaml
    /// </summary>
    public partial class MonitorSurfaceTransientDataWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Whether the Transient Data window is synchronized with the Monitor Surface window
        /// </summary>
        private bool isLinked = true;
        public bool IsLinked
        {
            get { return isLinked; }
            // Turning linking back on re-plots at once to catch up with the owner's current
            // selection.
            set
            {
                isLinked = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsLinked");
                if (isLinked)
                    UpdateGraph();
            }
        }

        /// <summary>
        /// The associated monitor surface window
        /// </summary>
        public MonitorSurfaceWindow AssociatedMonitorSurfaceWindow => Owner as MonitorSurfaceWindow;

        /// <summary>
        /// The fire wrapper being viewed
        /// </summary>
        internal CFDSimulationWrapper Wrapper => AssociatedMonitorSurfaceWindow.CurrentWrapper;

        /// <summary>
        /// The monitor surface being viewed
        /// </summary>
        internal MonitorSurface MonitorSurface => AssociatedMonitorSurfaceWindow.CurrentMonitorSurface;

        /// <summary>
        /// The datatype being viewed
        /// </summary>
        internal int Variable => AssociatedMonitorSurfaceWindow.dataHeader.SelectedVariable;

        ///Y axis title
        private string yaxisTitle = "";
        public string YAxisTitle
        {
            get { return yaxisTitle; }
            set
            {
                yaxisTitle = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "YAxisTitle");
            }
        }

        private string xAxisTitle = "Time, seconds";
        public string XAxisTitle => xAxisTitle;
        
        /// <summary>
        /// If the active plot area is limited at the bottom, this is the value where it is limited
        /// </summary>
        private double ymin = 0;
        public double Ymin
        {
            get { return ymin; }
            set { ymin = value; }
        }

        /// <summary>
        /// Plot chart title
        /// </summary>
        private string chartTitle = "";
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
        /// The currently plotted data points
        /// </summary>
        private List<TransientDataBit> data = new List<TransientDataBit>();
        public List<TransientDataBit> Data
        {
            get { return data; }
            set { data = value; }
        }

        public SeriesCollection SeriesCollection { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public MonitorSurfaceTransientDataWindow(MonitorSurfaceWindow associatedWindow)
        {
            // Owner is set before UpdateGraph, because every data lookup goes through it.
            Owner = associatedWindow;
            DataContext = this;
            InitializeComponent();
            UpdateGraph();

            //Register events
            AssociatedMonitorSurfaceWindow.HasNewGoodData += AssociatedWindow_HasNewGoodData;
            Closing += MonitorSurfaceTransientDataWindow_Closing;
        }

        private void MonitorSurfaceTransientDataWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaches from the owner so a closed window is no longer re-plotted, then hands focus
            // back to the owner.
            AssociatedMonitorSurfaceWindow.HasNewGoodData -= AssociatedWindow_HasNewGoodData;
            AssociatedMonitorSurfaceWindow.Focus();
            AssociatedMonitorSurfaceWindow.Activate();
        }

        private void AssociatedWindow_HasNewGoodData(object sender, EventArgs e)
        {
            if (IsLinked)
                UpdateGraph();
        }

        /// <summary>
        /// Whether there is transient data to show
        /// </summary>
        public bool HasData => Data != null && Data.Count > 0;

        /// <summary>
        /// Takes the wrapper from the associated window and generates a plot from that wrapper.
        /// </summary>
        internal void UpdateGraph()
        {
            ClearData();

            //If potential transient data, add to the transient data object
            if (Wrapper != null && MonitorSurface != null && Wrapper.Simulation.IsTransient)
            {
                // Column 0 holds the time and column 1 the value. The header's offset is added, so
                // °C and solar-corrected values match the results panel.
                float[,] mdata = Wrapper.GetMonitorTransientProfile(MonitorSurface, PostVariable.NullVariable, AssociatedMonitorSurfaceWindow.dataHeader.GetSelectedDataColumn());
                
                if (mdata != null)
                {
                    int lastRow = mdata.GetLength(0);

                    float addValue = AssociatedMonitorSurfaceWindow.dataHeader.GetAddValueFunc().Invoke(MonitorSurface);

                    for (int i = 0; i < lastRow; i++)
                    {
                        Data.Add(new TransientDataBit(mdata[i, 0], mdata[i, 1] + addValue));
                    }
                }
            }

            //Still no data?
            if (Data == null || Data.Count == 0)
            {
                // Raising HasData hides the chart and shows the no-data message.
                HandleNoTransientData();

                return;
            }

            //Update graph with new data
            SeriesCollection = new SeriesCollection { new LineSeries
            {
                Title = "",
                Values = new ChartValues<ObservablePoint>(Data.Select(d => new ObservablePoint(d.Time, d.Value))),
                PointGeometry = null,
                Fill = new SolidColorBrush(Colors.Transparent),
                LineSmoothness = 0,
            }
            };

            YAxisTitle = AssociatedMonitorSurfaceWindow.dataHeader.GetSelectedVariableFullName();
            // NaN lets the axis scale below zero, for example temperatures in °C. Otherwise the
            // axis is pinned at 0.
            Ymin = Data.Any(d => d.Value < 0) ? double.NaN : 0d;

            //Reset Y min graph limit
            if (chart.AxisY[0].MinValue != Ymin)
                chart.AxisY[0].MinValue = Ymin;

            //Update options
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasData");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SeriesCollection");
        }
        
        /// <summary>
        /// Switches the Transient Window to display only the no transient data message
        /// </summary>
        internal void HandleNoTransientData()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasData");
        }

        /// <summary>
        /// Removes the currently plotted data on the graph and clears the internal data
        /// </summary>
        internal void ClearData()
        {
            Data.Clear();
            // A new collection is assigned and announced, so the bound chart picks up the change.
            SeriesCollection = new SeriesCollection();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SeriesCollection");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasData");
        }

        private void menuItem_FitToView_Click(object sender, RoutedEventArgs e)
        {
            //Reset axies
            chart.AxisX[0].MinValue = 0;
            // Time stays anchored at 0 while the other limits return to automatic. Unlike
            // UpdateGraph, the Y minimum is released even when all data is positive.
            chart.AxisX[0].MaxValue = double.NaN;
            chart.AxisY[0].MinValue = double.NaN;
            chart.AxisY[0].MaxValue = double.NaN;
            e.Handled = true;
        }

        private void menuItem_SaveScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Common.Utilities.SaveScreenshotToFile(plotterGrid);
            e.Handled = true;
        }

        private void menuItem_CopyScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Common.Utilities.SaveScreenshotToClipboard(plotterGrid);
            e.Handled = true;
        }

        private void menuItem_ExportExcel_Click(object sender, RoutedEventArgs e)
        {
            if (!HasData)
            {
                InsightApp.IssueInfo("There is currently no transient data to export.", "Export Information");
                return;
            }
            string filename = Export.Export.ExportDialog(ExportFileTypes.Excel);
            if (filename != null)
            {
                // Variable is the header's combo box index, passed on unchanged.
                CFDExport.ExportTransientMonitorSurfaceDataExcel(filename, Wrapper, MonitorSurface, Variable, Data);
            }
            e.Handled = true;
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            // Linking is left as it is, so a linked window fills again on the owner's next
            // HasNewGoodData.
            ClearData();
        }
    }
}
