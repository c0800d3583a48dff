using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Insight.CFD.PostProcessing;

namespace Insight.CFD.UserInterface
{
    public partial class DepressurizationTransientWindow : Window, INotifyPropertyChanged
    {
        #region Backing Data Members

        private bool updating = false;
        
        private string yaxisTitle = "";
        private string xAxisTitle = "Time, seconds";
        private string chartTitle = "";

        private double ymin = 0;
        private List<TransientDataBit> data = new List<TransientDataBit>();
        
        #endregion

        #region Public Properties

        public bool HasData
        {
            get { return Data != null && Data.Count > 0; }
        }

        internal HighPressureLeak Leak { get; set; }

        public string YAxisTitle
        {
            get { return yaxisTitle; }
            set
            {
                yaxisTitle = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(YAxisTitle));
            }
        }

        public string XAxisTitle
        {
            get { return xAxisTitle; }
        }

        public double Ymin
        {
            get { return ymin; }
            set { ymin = value; }
        }
        
        public string ChartTitle
        {
            get { return chartTitle; }
            set
            {
                chartTitle = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(ChartTitle));
            }
        }

        public List<TransientDataBit> Data
        {
            get { return data;  }
            set { data = value; }
        }

        public LiveCharts.SeriesCollection SeriesCollection { get; set; }
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public DepressurizationTransientWindow(HighPressureLeak associatedLeak)
        {
            Leak = associatedLeak;

            DataContext = this;
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            UpdateGraph();
            Leak.PropertyChanged += Leak_PropertyChanged;
            Closing += new System.ComponentModel.CancelEventHandler(DepressurizationTransientWindow_Closing);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Brings the data up to date with the selections in the data combo box.
        /// </summary>
        internal void UpdateGraph()
        {
            updating = true;
            ClearData();

            if (Leak != null && Leak.IsTransient)
            {
                Leak.Regen(false);
                Leak.UpdateDepressurizationProfile();
                if (Leak.TransientConditions != null && Leak.TransientConditions.Count > 0)
                {
                    int num = Leak.TransientConditions.Count;
                    Data = new List<TransientDataBit>(num);

                    var func = GetFunc();
                    if(func != null)
                    {
                        foreach (var tc in Leak.TransientConditions)
                            Data.Add(new TransientDataBit(tc.Key, func(tc.Value)));
                    }

                }
            }

            if (Data == null || Data.Count == 0)
            {
                HandleNoTransientData();
            }
            else
            {
                SeriesCollection = new LiveCharts.SeriesCollection();
                var dataLine = new LiveCharts.Wpf.LineSeries
                {
                    Title = "",
                    Values = new LiveCharts.ChartValues<LiveCharts.Defaults.ObservablePoint>(Data.Select(d => new LiveCharts.Defaults.ObservablePoint(d.Time, d.Value)))
                };
                dataLine.PointGeometry = null;

                dataLine.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                dataLine.LineSmoothness = 0;

                Ymin = Data.Any(d => d.Value < 0) ? Double.NaN : 0;
                if (chart.AxisY[0].MinValue != Ymin) chart.AxisY[0].MinValue = Ymin;

                SeriesCollection.Add(dataLine);

                YAxisTitle = GetTag();


                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(HasData));

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(SeriesCollection));
            }

            updating = false;
        }

        private string GetTag()
        {
            if (variableComboBox != null && variableComboBox.SelectedItem != null)
                return (variableComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag.ToString();
            else return "";
        }


        private Func<HighPressureLeak, double> GetFunc()
        {
            if (variableComboBox != null)
            {
                switch (variableComboBox.SelectedIndex)
                {
                    case 0: return (hp => Common.Units.Units.ConvertFromStandard(hp.UpstreamPressure.Value, Common.Units.PressureUnit.barg));
                    case 1: return (hp => Common.Units.Units.ConvertFromStandard(hp.UpstreamTemperature.Value, Common.Units.TemperatureUnit.centigrade));
                    case 2: return (hp => hp.MassFlowRate.Value);
                    case 3: return (hp => hp.InventoryMass.Value);
                    case 4: return (hp => Common.Units.Units.ConvertFromStandard(hp.DiskDiameter.Value, Common.Units.LengthUnit.mm));
                    case 5: return (hp => Common.Units.Units.ConvertFromStandard(hp.DiskTemperature.Value, Common.Units.TemperatureUnit.centigrade));
                    case 6: return (hp => hp.DiskVelocity.Value);
                    default: return null;
                }
            }
            else return null;
        }


        /// <summary>
        /// Handles the "no data" special case by notifying that there is no data to show.
        /// </summary>
        internal void HandleNoTransientData()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(HasData));
        }


        /// <summary>
        /// Removes Data from chart.
        /// </summary>
        internal void ClearData()
        {
            Data.Clear();
            SeriesCollection = new LiveCharts.SeriesCollection();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(SeriesCollection));
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(HasData));
        }

        #endregion

        #region Event Handlers

        private void Leak_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!updating) UpdateGraph();
        }

        private void DepressurizationTransientWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Leak.PropertyChanged -= Leak_PropertyChanged;
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }

        /// <summary>
        /// Reset the limits to exactly fit to the Data range.
        /// </summary>
        private void menuItem_FitToView_Click(object sender, RoutedEventArgs e)
        {
            chart.AxisX[0].MinValue = 0;
            chart.AxisX[0].MaxValue = Double.NaN;
            chart.AxisY[0].MinValue = Double.NaN;
            chart.AxisY[0].MaxValue = Double.NaN;
            e.Handled = true;
        }

        /// <summary>
        /// Save Screenshot to file from context menu.
        /// </summary>
        private void menuItem_SaveScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Common.Utilities.SaveScreenshotToFile(plotterGrid, false);
            e.Handled = true;
        }

        /// <summary>     
        /// Copy Screenshot to Clipboard from context menu.
        /// </summary>
        private void menuItem_CopyScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Common.Utilities.SaveScreenshotToClipboard(plotterGrid, false);
            e.Handled = true;
        }

        /// <summary>
        /// Export all data currently displayed with user-defined file path.
        /// </summary>
        private void menuItem_ExportExcel_Click(object sender, RoutedEventArgs e)
        {
            if(!HasData)
            {
                InsightApp.IssueInfo("There is currently no transient data to export.", "Export Information");
                return;
            }
            string path = Export.Export.ExportDialog(new Export.ExportFileTypes[] { Export.ExportFileTypes.Excel });
            if (path != null)
            {
                CFDExport.ExportDepressurizationData(path, Leak, variableComboBox.SelectedIndex + 1);
            }
            e.Handled = true;
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            ClearData();
        }

        private void variableComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (IsLoaded) UpdateGraph();
        }

        #endregion
    }
}
