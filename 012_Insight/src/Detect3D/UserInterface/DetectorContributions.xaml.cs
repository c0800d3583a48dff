/*
 * Shows how much coverage each detector adds to one fire or gas zone when detectors are placed one
 * at a time in greedy order, both as a table and as a line chart. UpdateData decides whether a
 * recompute is needed. RegenerateData then hooks detector change events and starts a
 * BackgroundWorker. Worker_DoWork regenerates the detectors and repeatedly adds the one that most
 * raises 1ooN coverage, with 2ooN breaking ties. Worker_RunWorkerCompleted turns the running
 * totals into per-step gains in Contributions and builds two chart series. Zone, subzone and
 * BySubZone changes, as well as detector events, clear IsUpToDate, which greys the chart until the
 * next run.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Defaults;
using Insight;
using Insight.Common;
using OfficeOpenXml;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for DetectorContributions.xaml
    /// </summary>
    public partial class DetectorContributions : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Lower Y limit restored by Fit To View; it keeps the default of 0 unless set.
        /// </summary>
        private double ymin;
        public double YAxisMin
        {
            get => ymin;
            set
            {
                ymin = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "YAxisMin");
            }
        }

        /// <summary>
        /// Upper Y limit restored by Fit To View.
        /// </summary>
        private double ymax = 105;
        public double YAxisMax
        {
            get => ymax;
            set
            {
                ymax = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "YAxisMax");
            }
        }

        private CommonZone selectedZone;
        public CommonZone SelectedZone
        {
            get => selectedZone;
            set
            {
                selectedZone = value;
                UpdateWindowTitle();
                IsUpToDate = false;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedZone");
                // The subzone resets to the new zone's first subzone, or to null when there is no
                // zone or the zone has no subzones. This way a subzone from the previously
                // selected zone is never kept.
                SelectedSubZone = SelectedZone != null && SelectedZone.BaseZone.Subzones.Count > 0
                    ? SelectedZone.BaseZone.Subzones[0] : null;
            }
        }

        private SubZone selectedSubZone;
        public SubZone SelectedSubZone
        {
            get => selectedSubZone;
            set
            {
                selectedSubZone = value;
                IsUpToDate = false;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedSubZone");
            }
        }

        private bool isUpToDate;
        public bool IsUpToDate
        {
            get => isUpToDate;
            set
            {
                isUpToDate = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsUpToDate");
                // Greys both series to show that the chart no longer matches the settings. Index 0
                // is the 1ooN series and index 1 the 2ooN series, in the order
                // Worker_RunWorkerCompleted adds them. The Count check skips this before the first
                // run, when no series exist.
                if (!IsUpToDate && SeriesCollection != null && SeriesCollection.Count > 0)
                {
                    (SeriesCollection[0] as LineSeries).Stroke = Brushes.Gray;
                    (SeriesCollection[1] as LineSeries).Stroke = Brushes.Gray;
                }
            }
        }

        private bool bySubZone;
        public bool BySubZone
        {
            get => bySubZone;
            set
            {
                bySubZone = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "BySubZone");
                // Switching this changes whether GetScenarioCoverage scores the subzone or the
                // whole zone, so old results are stale.
                IsUpToDate = false;
            }
        }

        public DataTable Contributions { get; set; }
        public DataView ContributionsData => Contributions?.AsDataView();
        /// <summary>
        /// A gas zone uses all gas detectors and a fire zone uses the flame detectors; with no zone
        /// selected, the flame detectors are returned. The property is re-evaluated on every
        /// access.
        /// </summary>
        internal List<Detector> Detectors => (SelectedZone != null && !SelectedZone.IsFireZone) 
            ? Project.Current.GasProject.AllGasDetectors : Project.Current.FireProject.FlameDetectors.ToList<Detector>();
        public SeriesCollection SeriesCollection { get; set; }


        public DetectorContributions(CommonZone zone, bool immediateUpdate = true)
        {
            // The Δ columns hold the coverage added by each detector, and the last two hold the
            // running total once it is placed. The row arrays built in Worker_RunWorkerCompleted
            // must follow this column order.
            Contributions = new DataTable();
            Contributions.Columns.Add("Detector", typeof(string));
            Contributions.Columns.Add("Δ ≥1ooN", typeof(double));
            Contributions.Columns.Add("Δ ≥2ooN", typeof(double));
            Contributions.Columns.Add("≥1ooN", typeof(double));
            Contributions.Columns.Add("≥2ooN", typeof(double));
            
            InitializeComponent();

            UpdateWindowTitle();

            // With no zone given, the project's first fire and gas zone is used. If the project
            // has none, SelectedZone stays null and UpdateData asks the user to pick a zone.
            if (zone == null)
            {
                if (Project.Current.FireAndGasZones.Count > 0)
                {
                    SelectedZone = Project.Current.FireAndGasZones[0];
                }
            }
            else
            {
                SelectedZone = zone;
            }
            
            DataContext = this;
            // The grid is bound to the DataView itself, while the window's other bindings use this
            // object.
            dataGrid.DataContext = ContributionsData;

            Owner = Application.Current.MainWindow;
            this.Icon = BitmapFrame.Create(new Uri($"pack://application:,,,{InsightProductSettings.Icon[InsightAppSetup.ThisProduct]}"));

            // The first calculation waits until the window has loaded, and the handler removes
            // itself so it runs only once. Callers passing false must call UpdateData themselves.
            if (immediateUpdate)
                Loaded += DetectorContributions_Loaded;
        }

        private void DetectorContributions_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateData();
            Loaded -= DetectorContributions_Loaded;
        }

        public void UpdateData()
        {
            if(SelectedZone == null)
            {
                InsightApp.IssueInfo("Please select a zone to generate the detector contributions", "Detector Contributions");
                return;
            }

            // Recomputes without asking when the window's own settings changed or any detector
            // reports stale results; otherwise the user must confirm a recompute.
            if(!IsUpToDate || Detectors.Any(d => !d.IsUpToDate))
            {
                RegenerateData();
                return;
            }

            //all detector data is up to date... should we still update?
            if(InsightApp.IssueYesNoQuestion("The current data appears to be up to date.\n\nUpdate anyway?", "Detector Contributions") 
                == MessageBoxResult.Yes)
            {
                RegenerateData();                    
            }
        }

        private void RegenerateData()
        {
            if (SelectedZone == null) return;

            // Removing the handler before adding it keeps a detector from being subscribed twice
            // across repeated runs.
            UnsubscribeFromDetectorEvents();
            SubscribeToDetectorEvents();

            // The search runs off the UI thread, and the notification window stays up until
            // Worker_RunWorkerCompleted hides it.
            var worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            InsightApp.Current.NewNotificationWindow("Generating Contribution Data", "Generating baseline data...", null, false, true);
            worker.RunWorkerAsync();

        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var detectors = Detectors;

            // Every detector's own results are regenerated concurrently before any coverage is
            // combined.
            System.Threading.Tasks.Parallel.For(0, detectors.Count, i =>
            {
                Detectors[i].RegenWithoutProjectNotify(null);
            });

            var dataGenerator = new CombinatoricDataGenerator(SelectedZone, detectors, false, false, 1);
            // PrepareData runs once here, before any coverage query is made on the generator.
            dataGenerator.PrepareData();

            var inPlace = new List<Detector>();
            var coverage = new List<CoverageResults>();

            // Greedy forward selection: each pass tries adding every detector not yet placed to
            // the current set and keeps the best resulting set. After pass i the set holds i+1
            // detectors and coverage[i] is its coverage. This costs N(N+1)/2 coverage queries, for
            // example 55 for 10 detectors. With no detectors the loop never runs, and both lists
            // come back empty.
            for(int i = 0; i < detectors.Count; i++)
            {
                var pool = detectors.Except(inPlace).ToList();

                List<Detector> best = null;
                CoverageResults bestCoverage = null;
                
                foreach(var p in pool)
                {
                    var test = new List<Detector>(inPlace);
                    test.Add(p);

                    CoverageResults testCoverage;
                    // Subzone coverage is used only when BySubZone is on and a subzone exists;
                    // otherwise the whole base zone is scored.
                    if (BySubZone && SelectedSubZone != null)
                    {
                        testCoverage = dataGenerator.GetScenarioCoverage(test, SelectedSubZone);
                    }
                    else
                    {
                        testCoverage = dataGenerator.GetScenarioCoverage(test, SelectedZone.BaseZone, null);
                    }

                    // The first candidate is always taken, and a later one replaces it only when
                    // it is strictly better. On a full tie, the earliest detector in the pool
                    // wins. Coverage is copied into a new CoverageResults rather than keeping
                    // testCoverage.
                    if (best == null || CompareCoverage(bestCoverage, testCoverage))
                    {
                        best = new List<Detector>(test);
                        bestCoverage = new CoverageResults(testCoverage.OneOrMore, testCoverage.TwoOrMore);
                    }
                }

                inPlace = best;
                coverage.Add(bestCoverage);
            }

            // Packed as an object array that Worker_RunWorkerCompleted unpacks in the same order:
            // the placement order first, then the coverage after each step.
            e.Result = new object[] { inPlace, coverage };
        }

        /// <summary>
        /// Returns true when candidate beats baseLine: a higher 1ooN wins outright, and 2ooN
        /// decides only when the 1ooN values are exactly equal. For example, (70, 10) beats (65,
        /// 40), and (70, 30) beats (70, 10).
        /// </summary>
        bool CompareCoverage(CoverageResults baseLine, CoverageResults candidate)
        {
            return candidate.OneOrMore > baseLine.OneOrMore || (candidate.OneOrMore == baseLine.OneOrMore 
                && candidate.TwoOrMore > baseLine.TwoOrMore);
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On failure the previous table and chart are left as they were, and IsUpToDate is not
            // set.
            if (e.Error != null)
            {
                InsightApp.Current.NotificationWindow.HideWindow("Analysis Failed.", true, 1);
                InsightApp.IssueError(e.Error, "Detector Contributions");
                return;
            }

            var result = (object[]) e.Result;
            var det = (List<Detector>) result[0];
            var cov = (List<CoverageResults>) result[1];

            Contributions.Clear();
            for(int i = 0; i < det.Count; i++)
            {
                // Each row's gain is measured against the previous step, and the first row is
                // measured from zero. Cumulative 1ooN values of 40, 65 and 70 give gains of 40, 25
                // and 5. Only the gains are rounded to two decimals; the totals are stored
                // unrounded.
                var diffR1 = cov[i].OneOrMore - (i == 0 ? 0 : cov[i - 1].OneOrMore);
                var diffR2 = cov[i].TwoOrMore - (i == 0 ? 0 : cov[i - 1].TwoOrMore);
                Contributions.Rows.Add(new object[] {det[i].Name, Utilities.Round(diffR1, 2), Utilities.Round(diffR2, 2), cov[i].OneOrMore, cov[i].TwoOrMore });
            }

            // A fresh collection replaces the greyed one, so the colours return. The 1ooN series
            // must be added first because IsUpToDate relies on that index order.
            SeriesCollection = new SeriesCollection();
            AddCoverageData(cov.Select(c => c.OneOrMore).ToList(), "1ooN Coverage", Colors.Blue);
            AddCoverageData(cov.Select(c => c.TwoOrMore).ToList(), "2ooN Coverage", Colors.Red);

            IsUpToDate = true;
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SeriesCollection");
            UpdateWindowTitle();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ContributionsData");
            InsightApp.Current.NotificationWindow.HideWindow("Analysis Complete.", true, 1);
        }

        /// <summary>
        /// Plots coverage against the number of detectors placed. An initial (0, 0) point is added,
        /// so point i+1 is the coverage after i+1 detectors. Markers are off, segments are straight
        /// and there is no fill.
        /// </summary>
        private void AddCoverageData(List<double> coverageHistory, string name, Color color)
        {
            var series = new LineSeries()
            {
                Title = name,
                Values = new ChartValues<ObservablePoint>()
            };
            series.Values.Add(new ObservablePoint(0, 0));
            for(int i=0; i < coverageHistory.Count; i++)
            {
                series.Values.Add(new ObservablePoint(i + 1, coverageHistory[i]));                
            }
            series.PointGeometry = null;
            series.Fill = new SolidColorBrush(Colors.Transparent);
            series.LineSmoothness = 0;
            series.Stroke = new SolidColorBrush(color);
            SeriesCollection.Add(series);
        }

        private void SubscribeToDetectorEvents()
        {
            foreach (var d in Detectors)
                d.OnNotUpToDate += detector_OnNotUpToDate;
        }

        private void UnsubscribeFromDetectorEvents()
        {
            foreach(var d in Detectors)
                d.OnNotUpToDate -= detector_OnNotUpToDate;
        }

        /// <summary>
        /// Any watched detector going stale marks the whole window as stale.
        /// </summary>
        private void detector_OnNotUpToDate(object sender, EventArgs e)
        {
            IsUpToDate = false;
        }

        private void UpdateWindowTitle()
        {
            // The subzone name appears only when BySubZone is on and a subzone is set; with no
            // zone selected, the title is left unchanged.
            if (SelectedZone != null)
            {
                string zoneName = BySubZone && SelectedSubZone != null
                 ? SelectedSubZone.Name : SelectedZone.Name;
                Title = (SelectedZone.IsFireZone ? "Flame" : "Gas") + $" Detector Contributions for {zoneName}";
            }
        }
        #region Plot Surface Functions
        private void menuItem_FitToView_Click(object sender, RoutedEventArgs e)
        {
            numDetectorsPlotter.AxisX[0].MinValue = 0;
            // NaN lets the chart pick the X maximum automatically, while the Y range goes back to
            // YAxisMin..YAxisMax.
            numDetectorsPlotter.AxisX[0].MaxValue = double.NaN;
            numDetectorsPlotter.AxisY[0].MinValue = YAxisMin;
            numDetectorsPlotter.AxisY[0].MaxValue = YAxisMax;
            e.Handled = true;
        }

        private void menuItem_SaveScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Utilities.SaveScreenshotToFile(numDetectorsPlotter, false);
            e.Handled = true;
        }

        private void menuItem_CopyScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Utilities.SaveScreenshotToClipboard(numDetectorsPlotter, false);
            e.Handled = true;
        }
        #endregion

        #region Toolbar functions
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            var exportFile = Insight.Export.Export.ExportDialog(new List<Insight.Export.ExportFileTypes>()
            {
                Insight.Export.ExportFileTypes.Excel, Insight.Export.ExportFileTypes.CSV
            });

            // Chooses the writer by the file's extension; a path that matches neither type writes
            // nothing.
            if (Insight.Export.ExportFileInfo.CompareExtension(exportFile, Insight.Export.ExportFileTypes.CSV))
            {
                ExportToCSV(exportFile);
            }
            else if (Insight.Export.ExportFileInfo.CompareExtension(exportFile, Insight.Export.ExportFileTypes.Excel))
            {
                ExportToExcel(exportFile);
            }
        }

        internal void ExportToCSV(string path)
        {
            // Any error from creating or writing the file goes to the shared handler instead of
            // propagating out of the window.
            try
            {
                using (var exportStream = new StreamWriter(path))
                {
                    Insight.Export.Export.ExportDataTableToCSV(Contributions, exportStream, true);

                    Insight.Export.Export.ShowFileSaveConfirmation(path);
                }
            }
            catch (Exception e)
            {
                Insight.Export.Export.HandleFileSavingException(e);
            }
        }

        internal void ExportToExcel(string path)
        {
            try
            {
                // The window title, which names the zone, is passed to the workbook along with the
                // table.
                var workbook = Insight.Export.Export.CreateDataWorkbook("Detector Contributions", Contributions, true, Title);
                File.WriteAllBytes(path, workbook.GetAsByteArray());

                Insight.Export.Export.ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                Insight.Export.Export.HandleFileSavingException(e);
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
