using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Insight;
using Insight.Optimization;
using devDept.Geometry;
using Insight.Common;
using Insight.ViewModels;
using Xceed.Wpf.Toolkit.PropertyGrid;
using LiveCharts;
using LiveCharts.Wpf;
using Insight.Export;
using devDept.Eyeshot;
using Insight.Licensing;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Detect3D.Optimization;

namespace Detect3D.UserInterface.Optimization
{
    /// <summary>
    /// Window used to control optimization calculation (GA).
    /// </summary>
    public partial class OptimizationController : Window, INotifyPropertyChanged
    {

        #region Data

        /// <summary>
        /// Backing field.
        /// </summary>
        private FlameDetectorLayoutSettings publicSettings;

        /// <summary>
        /// Backing field.
        /// </summary>
        private Individual selectedFinalIndividual;

        /// <summary>
        /// Backing field.
        /// </summary>
        private bool isDisabled = false;

        /// <summary>
        /// Maximum number of data points to show on graph.
        /// </summary>
        private int maxDataPoints = 500;

        /// <summary>
        /// Backing field.
        /// </summary>
        private CoverageResults resultsToView;

        /// <summary>
        /// Used to compare sets of locations.
        /// </summary>
        private LocationSetComparer locationSetComparer = new LocationSetComparer();

        /// <summary>
        /// Used to compare sets of doubles.
        /// </summary>
        private DoubleSetComparer doubleSetComparer = new DoubleSetComparer();

        /// <summary>
        /// Flag used to allow/disallow preview of layouts in Final Layout tab.
        /// </summary>
        private bool drawPreview = false;

        #endregion

        #region Properties

        /// <summary>
        /// Zone under optimization.
        /// </summary>
        public CommonZone Zone { get; set; }

        /// <summary>
        /// Publicsettings.
        /// </summary>
        public FlameDetectorLayoutSettings PublicSettings
        {
            get
            {
                return publicSettings;
            }
            set
            {
                publicSettings = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "PublicSettings");
            }
        }

        /// <summary>
        /// Accessor to the zone's GA problem.
        /// </summary>
        public FlameDetectorLayout FlameDetectorProblemDefinition
        {
         
            get
            {
                if (Zone != null && GeneticAlgorithm != null)
                {
                    // The cast gives null if the algorithm holds a problem of another type.
                    return GeneticAlgorithm.ProblemDefinition as FlameDetectorLayout;
                }
                return null;
            }
        }

        /// <summary>
        /// Accessor to the zone's genetic algorithm.
        /// </summary>
        public GeneticAlgorithm GeneticAlgorithm
        {
            get
            {
                if (Zone != null)
                {
                    return Zone.Optimization;
                }
                return null;
            }
        }

        /// <summary>
        /// Most recent coverage results (based on the resultes being produced right now).
        /// </summary>
        public CoverageResults BestCoverage
        {
            get
            {
                if (FlameDetectorProblemDefinition != null)
                {
                    if (FlameDetectorProblemDefinition.BestCoverage != null)
                    {
                        // This returns null when no best coverage exists yet or none matches the
                        // selected zone. ResultsToView must be set before this is read.
                        if (FlameDetectorProblemDefinition.BestCoverage.Any(c => c.AssociatedZone == this.ResultsToView.AssociatedZone))
                        {
                            return FlameDetectorProblemDefinition.BestCoverage.First(c => c.AssociatedZone == this.ResultsToView.AssociatedZone);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Selected final individual.
        /// </summary>
        public Individual SelectedFinalIndividual
        {
            get
            {
                return selectedFinalIndividual;
            }
            set
            {
                selectedFinalIndividual = value;
                // A selection is previewed only while the Final Layout tab is shown and previewing
                // is enabled.
                if (bestLayoutTab.IsSelected && drawPreview)
                {
                    Preview();
                }
            }
        }

        /// <summary>
        /// Indicates whether algorithm has produced data at least.
        /// </summary>
        public bool AlgorithmHasStartedNotInProgress
        {
            get
            {
                return GeneticAlgorithm.HasStarted && !GeneticAlgorithm.InProgress;
            }
        }

        /// <summary>
        /// Indicates whether the view is disabled.
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return isDisabled;
            }
            set
            {
                isDisabled = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "IsDisabled");
            }
        }

        /// <summary>
        /// Provides dictionary for all possible selection options.
        /// </summary>
        public Dictionary<string, SelectionMethod> SelectionOptions
        {
            get
            {
                // A new dictionary is built on every read.
                return DefaultSelectionOptions();
            }
        }

        /// <summary>
        /// Default to show
        /// </summary>
        /// <returns></returns>
        Dictionary<string, SelectionMethod> DefaultSelectionOptions()
        {
            return new Dictionary<string, SelectionMethod>
            {
                { "Rank", SelectionMethod.Rank },
                { "Roulette Wheel", SelectionMethod.RouletteWheel },
                { "Tournament", SelectionMethod.Tournament }
            };
        }

        /// <summary>
        /// Provides dictionary for possible local optimizer options
        /// </summary>
        public static Dictionary<string, LocalOptimizerType> LocalOptimizerOptions
        {
            get
            {
                return DefaultLocalOptimizerOptions();
            }
        }

        /// <summary>
        /// GA local optimizer options defaults.
        /// </summary>
        /// <returns></returns>
        static Dictionary<string, LocalOptimizerType> DefaultLocalOptimizerOptions()
        {
            return new Dictionary<string, LocalOptimizerType>
            {
                { "Steepest Ascent", LocalOptimizerType.SteepestAscent },
                { "Next Ascent", LocalOptimizerType.NextAscent },
                { "Random Mutation", LocalOptimizerType.RandomMutation },
                { "Adaptive", LocalOptimizerType.Adaptive }
            };
        }


        /// <summary>
        /// Collection of GA fitness values.
        /// </summary>
        public GeneticAlgorithmData MaxFitnessCollection { get; set; }

        /// <summary>
        /// Collection of GA mean fitness values.
        /// </summary>
        public GeneticAlgorithmData MeanFitnessCollection { get; set; }

        /// <summary>
        /// Collection of GA diversity values.
        /// </summary>
        public GeneticAlgorithmData Diversity { get; set; }

        /// <summary>
        /// Collection of 1ooN coverage values.
        /// </summary>
        public List<GeneticAlgorithmData> OneCoverageCollection { get; set; }

        /// <summary>
        /// Collection of 2ooN coverage values.
        /// </summary>
        public List<GeneticAlgorithmData> TwoCoverageCollection { get; set; }

        /// <summary>
        /// Collection of number of detector values.
        /// </summary>
        public GeneticAlgorithmData NumDetectorsCollection { get; set; }

        /// <summary>
        /// Selected coverage results to view.
        /// </summary>
        public CoverageResults ResultsToView
        {
            get
            {
                return resultsToView;
            }
            set
            {
                resultsToView = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "ResultsToView");
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "BestCoverage");
                ResetDataSources();
            }
        }

        /// <summary>
        /// OooN result collection for this zone.
        /// </summary>
        public GeneticAlgorithmData DataSourceFor1ooN { get; set; }

        /// <summary>
        /// OooN result collection for this zone.
        /// </summary>
        public GeneticAlgorithmData DataSourceFor2ooN { get; set; }

        /// <summary>
        /// Series collection for Coverage plot.
        /// </summary>
        public SeriesCollection CoverageSeriesCollection { get; set; }

        /// <summary>
        /// Series collection for Fitness plot.
        /// </summary>
        public SeriesCollection FitnessSeriesCollection { get; set; }

        /// <summary>
        /// Series collection for number of detectors plot.
        /// </summary>
        public SeriesCollection NumDetectorsSeriesCollection { get; set; }

        /// <summary>
        /// Used to control whether layouts are previewed in the viewport.
        /// </summary>
        public bool DrawPreview
        {
            get
            {
                return drawPreview; 
            }

            set
            {
                // Preview runs only when the value actually changes. The notification is always
                // raised so the bound checkbox resyncs.
                if (drawPreview != value)
                {
                    drawPreview = value;
                    Preview();
                }
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "DrawPreview");
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor via zone.
        /// </summary>
        /// <param name="z"></param>
        internal OptimizationController(CommonZone z)
        {
            Zone = z;

            if (Zone.Optimization == null)
            {
                // Make new since doesn't have it...
                PublicSettings = new FlameDetectorLayoutSettings(z);
                Zone.Optimization = new GeneticAlgorithm(new FlameDetectorLayout(Zone));
            }
            else
            {
                PublicSettings = new FlameDetectorLayoutSettings((Zone.Optimization.ProblemDefinition as FlameDetectorLayout).Settings);
            }
            PublicSettings.CheckLayoutDetectorsExists();

            // Set up window
            ResultsToView = FlameDetectorProblemDefinition.Settings.CoverageTarget[0];

            // IsDisabled drives a DataTrigger that disables the window's root grid.
            IsDisabled = Detect3DAppSetup.Singleton.AppMode == Insight.AppMode.Viewing ? true : false;

            // ResultsToView was assigned above, before the coverage collections exist. Its
            // setter's call to ResetDataSources therefore returns early because
            // OneCoverageCollection is still null.
            InitializeComponent();

            Title = "Optimization Controller (" + this.Zone.Name + ")";
            Owner = Application.Current.MainWindow;
            this.DataContext = this;

            propertyGrid_problemDefinition.PropertyValueChanged += new PropertyValueChangedEventHandler(propertyGrid_problemDefinition_PropertyValueChanged);
      
            Initialize();

            // Load in existing data if already ran...
            if (GeneticAlgorithm.HasStarted)
            {
                // Replaying history below needs one statistics entry per completed generation.
                // Entries past CurrentGeneration are dropped first. For example, with 12 entries
                // and CurrentGeneration 10, RemoveRange(10, 2) leaves indices 0 to 9.
                if (GeneticAlgorithm.Populations[0].Statistics.Count > GeneticAlgorithm.CurrentGeneration)
                {
                    GeneticAlgorithm.Populations[0].Statistics.RemoveRange(GeneticAlgorithm.CurrentGeneration, GeneticAlgorithm.Populations[0].Statistics.Count - GeneticAlgorithm.CurrentGeneration);
                }
                buttonRun.Content = "CONTINUE";
                AddCurrentData();
            }

            // Handle interactions between settings and updating view.
            FlameDetectorProblemDefinition.Settings.PropertyChanged += new PropertyChangedEventHandler(Settings_PropertyChanged);

            // GeneticAlgorithm events to handle...
            GeneticAlgorithm.GenerationComplete += new EventHandler(GeneticAlgorithm_GenerationComplete);
            // The algorithm belongs to the zone and outlives this window. These handlers are
            // detached again in OnClosing.
            GeneticAlgorithm.AlgorithmComplete += new EventHandler(GeneticAlgorithm_AlgorithmComplete);
            GeneticAlgorithm.TaskUpdated += new EventHandler<GATaskEventArgs>(GeneticAlgorithm_TaskUpdated);

            Detect3D.ViewModels.AppViewModel.Current.ModeChanged += Current_ModeChanged;

            // The icon is loaded as a pack resource from the path configured for the running
            // product.
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        /// <summary>
        /// Handles changes to the app's mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Current_ModeChanged(object sender, Insight.ViewModels.ModeChangeEventArgs e)
        {
            // Leaving Viewing mode re-enables the window. Entering Viewing mode requests a stop of
            // any running algorithm and disables the window.
            if (e.NewValue != Insight.AppMode.Viewing)
            {
                IsDisabled = false;
            }
            else if (e.OldValue == Insight.AppMode.Viewing || e.NewValue == AppMode.Viewing)
            {
                if (GeneticAlgorithm.InProgress)
                {
                    GeneticAlgorithm.StopImmediately = true;
                }
                IsDisabled = true;
            }
        }

        /// <summary>
        /// Handles change events from the problem settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PublicSettings is rebuilt from the problem's settings on every change, so the grid
            // shows the current values. The PublicSettings setter raises the notification that
            // refreshes the grid.
            PublicSettings = new FlameDetectorLayoutSettings(sender as FlameDetectorLayoutSettings);
        }

        /// <summary>
        /// Handles propertyGrid change events from through control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void propertyGrid_problemDefinition_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // While a run is in progress, grid edits wait until
            // GeneticAlgorithm_GenerationComplete applies them between generations.
            if (!GeneticAlgorithm.InProgress && PublicSettings.Validate())
            {
                UpdateSettings();
            }
        }

        /// <summary>
        /// Event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Implementation
        #region Confirming Licensing

        /// <summary>
        /// Actions to take upon changes in app licensing status.
        /// </summary>
        /// <returns>True if ok, false if not</returns>
        private bool ConfirmLicensing()
        {
            // Optimization is refused in Zone Licensing and Viewing modes. Every run goes through
            // this check first.
            if (Detect3DAppSetup.Singleton.AppMode == Insight.AppMode.ZoneLicensing)
            {
                InsightApp.IssueInfo("Optimization is not available in Zone Licensing mode.", "Licensing Restriction");
                return false;
            }
            if (Detect3DAppSetup.Singleton.AppMode == Insight.AppMode.Viewing)
            {
                InsightApp.IssueInfo("Optimization is not available in Viewing mode.", "Licensing Restriction");
                return false;
            }

            return true;
        }

        #endregion


        #region RUN

        /// <summary>
        /// For when the run button is clicked. 
        /// If algorithm is not running, then run it.
        /// If it is running, pause it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonRun_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfirmLicensing()) return;

            if (!CheckIsUpToDate()) return;

            // This branch starts or continues a run whenever the algorithm is not in progress.
            // Otherwise the click requests a stop.
            if (!GeneticAlgorithm.InProgress || !GeneticAlgorithm.HasStarted)
            {
                // Check if other zones are running optimizations - if so issue warning.
                // Not allowed to have more than one optimixation calculation running at a time.
                if (Project.Current.FireProject.FireZones.Any(z => z.Optimization != null && z.Optimization.InProgress))
                {
                    // Only one zone in the project may run an optimization at a time.
                    InsightApp.IssueInfo("Only one optimization simuation can be running at any one time.", "Settings Validation");
                    return;
                }

                // Validate
                string message;
                if (!PublicSettings.Validate(out message))
                {
                    InsightApp.IssueError("The setup is not currently valid for the following reason:\n\n" + message + "\n\nPlease correct the settings and restart the algorithm", "Settings Validation", true);
                    return;
                }

                PublicSettings.CheckLayoutDetectorsExists();

                UpdateSettings();

                // A fresh run starts from the initial detector count. Its chart collections are
                // recreated so they match the zone's current subzones.
                if (!GeneticAlgorithm.HasStarted)
                {
                    // Initialise detector count and data if new simulation
                    FlameDetectorProblemDefinition.CurrentDetectorCount = FlameDetectorProblemDefinition.Settings.InitialDetectorCount;
                    Initialize();
                }

                // Start algorithm running
                GeneticAlgorithm.Run(true);

                // Update run button.
                buttonRun.Content = "Stop";
            }
            else
            {
                // Stop algorithm running
                GeneticAlgorithm.StopImmediately = true;
                // The text stays "Stopping..." until AlgorithmComplete sets it to "CONTINUE".
                buttonRun.Content = "Stopping...";
            }

            // AlgorithmHasStartedNotInProgress enables the RESET button but has no change
            // notification of its own. It is raised by hand after every change in run state.
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "AlgorithmHasStartedNotInProgress");
        }

        #endregion

        #region Initializing

        /// <summary>
        /// Initializes the LiveCharts data collections.
        /// </summary>
        void Initialize()
        {
            MaxFitnessCollection = new GeneticAlgorithmData(maxDataPoints);
            MeanFitnessCollection = new GeneticAlgorithmData(maxDataPoints);
            Diversity = new GeneticAlgorithmData(maxDataPoints);

            NumDetectorsCollection = new GeneticAlgorithmData(maxDataPoints);

            // Index 0 holds the whole zone and index j + 1 holds subzone j, so each list has
            // Subzones.Count + 1 entries. UpdateData and ResetDataSources both rely on this
            // layout.
            OneCoverageCollection = new List<GeneticAlgorithmData>(Zone.BaseZone.Subzones.Count + 1);
            OneCoverageCollection.Add(new GeneticAlgorithmData(maxDataPoints));
            TwoCoverageCollection = new List<GeneticAlgorithmData>(Zone.BaseZone.Subzones.Count + 1);
            TwoCoverageCollection.Add(new GeneticAlgorithmData(maxDataPoints));
            foreach (var item in Zone.BaseZone.Subzones)
            {
                OneCoverageCollection.Add(new GeneticAlgorithmData(maxDataPoints));
                TwoCoverageCollection.Add(new GeneticAlgorithmData(maxDataPoints));
            }

            DataSourceFor1ooN = new GeneticAlgorithmData(maxDataPoints);
            DataSourceFor2ooN = new GeneticAlgorithmData(maxDataPoints);

            SetUpCoverageData();
            SetUpFitnessData();
            SetUpDetectorCountData();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles to event of GA task updating messages.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GeneticAlgorithm_TaskUpdated(object sender, GATaskEventArgs e)
        {
            InsightApp.InUIThread(() =>
            {
                // ProgressBar.Value rejects NaN and infinite values, so these are replaced with 0
                // before assignment.
                if (double.IsNaN(e.Progress) || double.IsInfinity(e.Progress))
                {
                    e.Progress = 0;
                }

                // Only changes larger than one unit on the 0-100 scale are applied, which limits
                // redraws. For example, a change from 40.0 to 40.8 is skipped, but a change to
                // 41.5 is applied.
                if (Math.Abs(progressBar.Value - e.Progress) > 1)
                {
                    progressBar.Value = e.Progress;
                }
                if (taskTextblock.Text != e.TaskDescription)
                {
                    taskTextblock.Text = e.TaskDescription;
                }
            });
        }

        #endregion

        #region Chart setup

        /// <summary>
        /// Sets up fitness series collection.
        /// </summary>
        void SetUpFitnessData()
        {
            FitnessSeriesCollection = new SeriesCollection();
            AddGAData(FitnessSeriesCollection, MaxFitnessCollection, "Max Fitness", Colors.Green);
            AddGAData(FitnessSeriesCollection, MeanFitnessCollection, "Mean Fitness", Colors.Gray);
            AddGAData(FitnessSeriesCollection, Diversity, "Diversity", Colors.LightGray);
        }

        /// <summary>
        /// Sets up coverage series collection.
        /// </summary>
        void SetUpCoverageData()
        {

            var mapper = LiveCharts.Configurations.Mappers.Xy<LiveCharts.Defaults.ObservablePoint>()
                .X(point => point.X)
                .Y(point => point.Y);

            CoverageSeriesCollection = new SeriesCollection(mapper);

            AddGAData(CoverageSeriesCollection, DataSourceFor1ooN, "1ooN", Colors.Blue);
            AddGAData(CoverageSeriesCollection, DataSourceFor2ooN, "2ooN", Colors.Red);
        }

        /// <summary>
        /// Sets up detectors series collection.
        /// </summary>
        void SetUpDetectorCountData()
        {
            var mapper = LiveCharts.Configurations.Mappers.Xy<LiveCharts.Defaults.ObservablePoint>()
                .X(point => point.X)
                .Y(point => point.Y);

            NumDetectorsSeriesCollection = new SeriesCollection(mapper);

            AddGAData(NumDetectorsSeriesCollection, NumDetectorsCollection, "Detector Count", Colors.Green);
        }

        /// <summary>
        /// Resets coverage data sources to match the selected results to view.
        /// </summary>
        void ResetDataSources()
        {
            if (OneCoverageCollection != null)
            {
                // The chosen target's index selects the matching entries in the 1ooN and 2ooN
                // lists, using the layout set up in Initialize.
                int index = FlameDetectorProblemDefinition.Settings.CoverageTarget.IndexOf(FlameDetectorProblemDefinition.Settings.CoverageTarget.First(t => t.AssociatedZone == this.ResultsToView.AssociatedZone));
                // index will belong to OneCoverageCollection and TwoCoverageCollection as well.
                for (int i = 0; i < DataSourceFor1ooN.Count; i++)
                {
                    // Displayed values are overwritten in place, entry by entry. This assumes the
                    // selected zone's collections hold at least as many points as the displayed
                    // sources.
                    DataSourceFor1ooN[i] = OneCoverageCollection[index][i];
                    DataSourceFor2ooN[i] = TwoCoverageCollection[index][i];
                }

                CoverageSeriesCollection = new SeriesCollection();
                AddGAData(CoverageSeriesCollection, DataSourceFor1ooN, "1ooN", Colors.Blue);
                AddGAData(CoverageSeriesCollection, DataSourceFor2ooN, "2ooN", Colors.Red);
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "CoverageSeriesCollection");
            }
        }

        /// <summary>
        /// Add GA data to series collection
        /// </summary>
        /// <param name="seriesCollection"></param>
        /// <param name="data"></param>
        /// <param name="name"></param>
        /// <param name="color"></param>
        void AddGAData(SeriesCollection seriesCollection, GeneticAlgorithmData data, string name, Color color)
        {
            var lineSeries = new LineSeries();
            lineSeries.Title = name;
            lineSeries.Values = new ChartValues<LiveCharts.Defaults.ObservablePoint>();
            lineSeries.Values.Add(new LiveCharts.Defaults.ObservablePoint(0, 0));
            for (int i = 0; i < data.Count; i++)
            {
                // Each stored value is plotted at its position plus one, after a leading (0, 0)
                // point. For example, three values plot at x = 1, 2 and 3, whatever generation
                // index each bit carries.
                lineSeries.Values.Add(new LiveCharts.Defaults.ObservablePoint(i + 1, data[i].Value));
            }
            // With no point geometry there are no markers, and zero smoothness draws straight
            // segments between generations.
            lineSeries.PointGeometry = null;
            lineSeries.Fill = new SolidColorBrush(Colors.Transparent);
            lineSeries.LineSmoothness = 0;
            lineSeries.Stroke = new SolidColorBrush(color);
            seriesCollection.Add(lineSeries);
        }

        #endregion

        #region GA events

        /// <summary>
        /// Actions to take on completion of algorithm.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GeneticAlgorithm_AlgorithmComplete(object sender, EventArgs e)
        {
            buttonRun.Content = "CONTINUE";
            // Reporting 0 progress clears the progress bar and shows the completion text.
            GeneticAlgorithm.FireTaskUpdate("Algorithm Complete.", 0);

            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "AlgorithmHasStartedNotInProgress");

            if (FlameDetectorProblemDefinition.SavedIndividuals.Count > 0)
            {
                // Selecting the Final Layout tab raises SelectionChanged, which refreshes the
                // preview when previewing is on.
                bestLayoutTab.IsSelected = true;
            }
        }

        /// <summary>
        /// Actions to take on completion of a generation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GeneticAlgorithm_GenerationComplete(object sender, EventArgs e)
        {
            string message;

            // Only apply settings that are valid
            if (PublicSettings.Validate(out message))
            {
                // Edits made during a run are applied here, between generations. Edits that fail
                // validation stay in PublicSettings and are retried after each later generation
                // until they pass.
                UpdateSettings();
            }

            // This handler may be raised off the UI thread, so chart data and preview updates are
            // marshalled.
            InsightApp.InUIThread(() =>
            {
                // The last statistics entry belongs to the generation that just finished.
                UpdateData(GeneticAlgorithm.Populations[0].Statistics.Count - 1);

                Preview();

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "BestCoverage");
            });
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// If the settings can be validated against the current coverage, update coverage and all dependent values.
        /// </summary>
        void UpdateSettings()
        {
            if (PublicSettings.Validate())
            {
                // The old and new sets are compared only once the algorithm has started and
                // initialized. Before then, nothing exists that was built on the old sets.
                if (GeneticAlgorithm.HasStarted && GeneticAlgorithm.HasInitialized)
                {
                    // Handle various settings change items that are field dependent. 
                    bool locationChanged = !locationSetComparer.Equals(this.FlameDetectorProblemDefinition.Settings.AllLocationValues, this.PublicSettings.AllLocationValues);
                    // These comparisons and the HandleChange calls must come before the assignment
                    // below. Once Settings is replaced, the old location, azimuth and declination
                    // sets can no longer be read.
                    bool azimuthChanged = !doubleSetComparer.Equals(this.FlameDetectorProblemDefinition.Settings.AzimuthValues, this.PublicSettings.AzimuthValues);
                    bool declinationChanged = !doubleSetComparer.Equals(this.FlameDetectorProblemDefinition.Settings.DeclinationValues, this.PublicSettings.DeclinationValues);

                    if (locationChanged)
                    {
                        // The handler receives both the old and the new set, so the problem can
                        // adjust its existing state to the change.
                        FlameDetectorProblemDefinition.HandleChangeToLocationSet(this.FlameDetectorProblemDefinition.Settings.AllLocationValues, this.PublicSettings.AllLocationValues);

                        // A log entry is written only during a run. It explains a drop in best
                        // coverage that the settings change causes.
                        if (GeneticAlgorithm.InProgress)
                        {
                            FlameDetectorProblemDefinition.AddLogEntry(GeneticAlgorithm.CurrentGeneration,
                                "Important Settings Change - Locations",
                                new List<string> { "A change was made to the locations available to the algorithm.",
                                "These changes will cause the best coverage to be invalid - any reduction in best coverage is due to this change." }, Colors.DarkOrange);
                        }
                    }

                    if (azimuthChanged)
                    {
                        FlameDetectorProblemDefinition.HandleChangeToAzimuthSet(this.FlameDetectorProblemDefinition.Settings.AzimuthValues, this.PublicSettings.AzimuthValues);

                        if (GeneticAlgorithm.InProgress)
                        {
                            FlameDetectorProblemDefinition.AddLogEntry(GeneticAlgorithm.CurrentGeneration,
                                "Important Settings Change - Azimuth Angles",
                                new List<string> { "A change was made to the azimuth angles available to the algorithm.",
                                "These changes will cause the best coverage to be invalid - any reduction in best coverage is due to this change." }, Colors.DarkOrange);
                        }
                    }

                    if (declinationChanged)
                    {
                        FlameDetectorProblemDefinition.HandleChangeToDeclinationSet(this.FlameDetectorProblemDefinition.Settings.DeclinationValues, this.PublicSettings.DeclinationValues);

                        if (GeneticAlgorithm.InProgress)
                        {
                            FlameDetectorProblemDefinition.AddLogEntry(GeneticAlgorithm.CurrentGeneration,
                                "Important Settings Change - Declination Angles",
                                new List<string> { "A change was made to the declination angles available to the algorithm.",
                                "These changes will cause the best coverage to be invalid - any reduction in best coverage is due to this change." }, Colors.DarkOrange);
                        }
                    }
                }

                // The problem gets a new settings object built from PublicSettings. The property
                // grid and the problem never share one instance, and grid edits reach the problem
                // only through this method.
                FlameDetectorProblemDefinition.Settings.PropertyChanged -= Settings_PropertyChanged;
                FlameDetectorProblemDefinition.Settings = new FlameDetectorLayoutSettings(PublicSettings);
                FlameDetectorProblemDefinition.Settings.PropertyChanged += new PropertyChangedEventHandler(Settings_PropertyChanged);
                FlameDetectorProblemDefinition.UpdateGeneState();
            }
        }

        /// <summary>
        /// Previews a layout.
        /// </summary>
        void Preview()
        {
            if (drawPreview)
            {
                // Outside the Final Layout tab the preview shows the best-coverage individual. On
                // that tab it shows the individual the user selected.
                if (!bestLayoutTab.IsSelected)
                {
                    PreviewIndividual(FlameDetectorProblemDefinition.BestCoverageIndividual);
                }
                else
                {
                    PreviewIndividual(SelectedFinalIndividual);
                }
            }
            else
            {
                // Turning previewing off clears the preview layer instead of drawing.
                InsightApp.InUIThread(() =>
                {
                    AppViewModel.Viewport.Layers.Empty(AppViewModel.Viewport.PreviewLayer.Name);
                    AppViewModel.InvalidateViewport(false);
                });
            }
        }

        /// <summary>
        /// Adds current data.
        /// </summary>
        void AddCurrentData()
        {
            // Existing history is replayed one generation at a time. Each call rebuilds the series
            // collections.
            for (int i = 0; i < GeneticAlgorithm.Populations[0].Statistics.Count; i++)
            {
                UpdateData(i);
            }
        }

        /// <summary>
        /// Updates GA chart data.
        /// </summary>
        void UpdateData(int ind)
        {
            MaxFitnessCollection.Add(new GeneticAlgorithmDataBit(ind, GeneticAlgorithm.Populations[0].Statistics[ind].MaxFitness));
            MeanFitnessCollection.Add(new GeneticAlgorithmDataBit(ind, GeneticAlgorithm.Populations[0].Statistics[ind].MeanFitness));
            Diversity.Add(new GeneticAlgorithmDataBit(ind, GeneticAlgorithm.Populations[0].Statistics[ind].FitnessStandardDeviation));

            FitnessSeriesCollection = new SeriesCollection();
            AddGAData(FitnessSeriesCollection, MaxFitnessCollection, "Max Fitness", Colors.Green);
            AddGAData(FitnessSeriesCollection, MeanFitnessCollection, "Mean Fitness", Colors.Gray);
            AddGAData(FitnessSeriesCollection, Diversity, "Diversity", Colors.LightGray);

            NumDetectorsCollection.Add(new GeneticAlgorithmDataBit(ind, FlameDetectorProblemDefinition.BestDetectorCountRecord[ind]));

            NumDetectorsSeriesCollection = new SeriesCollection();
            AddGAData(NumDetectorsSeriesCollection, NumDetectorsCollection, "Detector Count", Colors.Green);

            // Now do coverage...
            if (FlameDetectorProblemDefinition.BestCoverageRecord[ind] != null)
            {
                // Overall zone
                var result = FlameDetectorProblemDefinition.BestCoverageRecord[ind].First(c => c.AssociatedZone == this.Zone);
                // Index 1 of a coverage result feeds the 1ooN series and index 2 feeds the 2ooN
                // series.
                OneCoverageCollection[0].Add(new GeneticAlgorithmDataBit(ind, result[1]));
                TwoCoverageCollection[0].Add(new GeneticAlgorithmDataBit(ind, result[2]));

                for (int j = 0; j < this.Zone.BaseZone.Subzones.Count; j++)
                {
                    result = FlameDetectorProblemDefinition.BestCoverageRecord[ind].First(c => c.AssociatedZone == this.Zone.BaseZone.Subzones[j]);
                    OneCoverageCollection[j + 1].Add(new GeneticAlgorithmDataBit(ind, result[1]));
                    TwoCoverageCollection[j + 1].Add(new GeneticAlgorithmDataBit(ind, result[2]));
                }
            }
            // No coverage results
            else
            {
                // A generation without a coverage record repeats the previous value in each
                // series. This keeps one point per generation so every series stays aligned by
                // position.
                OneCoverageCollection[0].Add(new GeneticAlgorithmDataBit(ind, this.OneCoverageCollection[0][this.OneCoverageCollection[0].Count - 1].Value));
                TwoCoverageCollection[0].Add(new GeneticAlgorithmDataBit(ind, this.TwoCoverageCollection[0][this.TwoCoverageCollection[0].Count - 1].Value));

                for (int j = 0; j < this.Zone.BaseZone.Subzones.Count; j++)
                {
                    var result = FlameDetectorProblemDefinition.BestCoverage.First(c => c.AssociatedZone == this.Zone.BaseZone.Subzones[j]);
                    OneCoverageCollection[j + 1].Add(new GeneticAlgorithmDataBit(ind, this.OneCoverageCollection[j + 1][this.OneCoverageCollection[j + 1].Count - 1].Value));
                    TwoCoverageCollection[j + 1].Add(new GeneticAlgorithmDataBit(ind, this.TwoCoverageCollection[j + 1][this.TwoCoverageCollection[j + 1].Count - 1].Value));
                }
            }

            // The selected index depends on CoverageTarget being ordered like the coverage
            // collections: the whole zone at 0, then subzones in BaseZone.Subzones order. If that
            // order differs, the chart plots another zone's values.
            int selected = FlameDetectorProblemDefinition.Settings.CoverageTarget.IndexOf(FlameDetectorProblemDefinition.Settings.CoverageTarget.First(t => t.AssociatedZone == ResultsToView.AssociatedZone));

            // The point added to the displayed source is the same data bit just stored in the
            // selected zone's collection.
            DataSourceFor1ooN.Add(this.OneCoverageCollection[selected][this.OneCoverageCollection[selected].Count - 1]);
            DataSourceFor2ooN.Add(this.TwoCoverageCollection[selected][this.TwoCoverageCollection[selected].Count - 1]);

            // The series collections are auto-properties with no change notification. They are
            // rebuilt and the change is raised by hand below so the bound charts pick up the new
            // points.
            CoverageSeriesCollection = new SeriesCollection();
            AddGAData(CoverageSeriesCollection, DataSourceFor1ooN, "1ooN", Colors.Blue);
            AddGAData(CoverageSeriesCollection, DataSourceFor2ooN, "2ooN", Colors.Red);

            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "FitnessSeriesCollection");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "CoverageSeriesCollection");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "NumDetectorsSeriesCollection");
        }

        /// <summary>
        /// Generic individual previewer.
        /// </summary>
        void PreviewIndividual(Individual toPreview)
        {
            if (toPreview != null)
            {
                FlameDetectorProblemDefinition.Preview(toPreview);
            }
            else
            {
                InsightApp.InUIThread(() => 
                    {
                        AppViewModel.Viewport.Layers.Empty(AppViewModel.Viewport.PreviewLayer.Name);
                        AppViewModel.InvalidateViewport(false);
                    });

            }
        }

        /// <summary>
        /// Actions to take when window is about to be closed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The prompt is shown only when a run is active and no stop has been requested yet.
            // Otherwise closing goes ahead without asking.
            if (GeneticAlgorithm.InProgress && !GeneticAlgorithm.StopImmediately && !GeneticAlgorithm.StopWhenCurrentGenerationCompletes)
            {
                if (InsightApp.IssueYesNoCancelWarning("Closing the window will cause the current optimization calculation to exit. Are you sure you want to close the window?", "") != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                GeneticAlgorithm.StopImmediately = true;
            }
            // Setting DrawPreview calls Preview only if the value changes. The explicit call below
            // clears the preview layer even when previewing was already off.
            DrawPreview = false;
            Preview();

            // Detaching stops the zone's algorithm from calling into a closed window on later
            // runs.
            GeneticAlgorithm.GenerationComplete -= GeneticAlgorithm_GenerationComplete;
            GeneticAlgorithm.AlgorithmComplete -= GeneticAlgorithm_AlgorithmComplete;
            GeneticAlgorithm.TaskUpdated -= GeneticAlgorithm_TaskUpdated;

            base.OnClosing(e);
        }

        /// <summary>
        /// Handles close event of controller.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window has the main window as its Owner, so focus is handed back to it when this
            // window closes.
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }

        /// <summary>
        /// Handles the event for when the layout adds the detectors to the project file.
        /// Will need to close this window, since data is now invalid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void layoutSelector_DetectorsAdded(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Window Actions

        /// <summary>
        /// Resets the current simulation. A brand new simulation can then be started.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            // With no usable locations, the project's locations are loaded first. The reset is
            // abandoned if there are still none.
            if (FlameDetectorProblemDefinition.Settings.AllLocationValues.Count == 0)
            {
                FlameDetectorProblemDefinition.Settings.LocationValues = new LocationSet(Project.Current.Locations.ToList());
                FlameDetectorProblemDefinition.Settings.UpdateAllLocationValues();
                if (FlameDetectorProblemDefinition.Settings.AllLocationValues.Count == 0)
                {
                    InsightApp.IssueWarning("The optimization cannot be reset as there are no valid locations for detector placement.\n\nPlease add some locations to the project.", "Optimization Reset");
                    return;
                }
            }


            if (InsightApp.IssueYesNoCancelWarning("Resetting will erase all data for the current simulation, so that a new simulation can be started." + 
                                                   "\n\nContinue anyway?", "") != MessageBoxResult.Yes)
            {
                return;
            }

            if (GeneticAlgorithm != null)
            {
                // Initialize the algorithm only - don't reset the rest of the state, which is done below
                GeneticAlgorithm.Reset(true); 
            }
         
            // The collections are cleared, not replaced, so the chart and export code keep the
            // same objects. The export check on MaxFitnessCollection.Count then reports no data.
            MaxFitnessCollection.Clear();
            MeanFitnessCollection.Clear();
            Diversity.Clear();

            NumDetectorsCollection.Clear();

            for (int j = 0; j < this.OneCoverageCollection.Count; j++)
            {
                OneCoverageCollection[j].Clear();
                TwoCoverageCollection[j].Clear(); 
            }
            DataSourceFor1ooN.Clear();
            DataSourceFor2ooN.Clear();

            CoverageSeriesCollection = new SeriesCollection();
            FitnessSeriesCollection = new SeriesCollection();
            NumDetectorsSeriesCollection = new SeriesCollection();

            buttonRun.Content = "RUN";

            DrawPreview = false;

            // The algorithm is re-initialized below, after the problem definition reset. The new
            // initialization therefore works from the cleared problem state.
            FlameDetectorProblemDefinition.Reset();
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "BestCoverage");

            // Initialize now with current settings
            GeneticAlgorithm.Reset(true); // Initialize the algorithm only - don't reset the rest of the state

            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "GeneticAlgorithm");

            // The local-optimizer generation counter goes back to zero along with the rest of the
            // run state.
            GeneticAlgorithm.Populations[0].LastLocalGeneration = 0;

            AppViewModel.Viewport.Layers.Empty(AppViewModel.Viewport.PreviewLayer.Name);
            AppViewModel.InvalidateViewport(false);

            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "AlgorithmHasStartedNotInProgress");
            // The out-of-date flag is cleared last. After a reset, CheckIsUpToDate lets a new run
            // start.
            FlameDetectorProblemDefinition.IsUpToDate = true;
        }

        /// <summary>
        /// Handles when the tab control selection has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so selection changes in the zone
            // ComboBox or other selectors inside a tab also arrive here. Checking the source
            // limits the handler to actual tab switches.
            if ( e.Source is System.Windows.Controls.TabControl && DrawPreview && drawPreview)
            {
                // Preview is redrawn only when the Final Layout tab is entered or left. Those are
                // the only switches that change which individual Preview shows.
                if ((e.RemovedItems.Count > 0 && (e.RemovedItems[0] as System.Windows.Controls.TabItem) == bestLayoutTab) ||
                    (e.AddedItems.Count > 0 && (e.AddedItems[0] as System.Windows.Controls.TabItem) == bestLayoutTab))
                {
                    Preview();
                }
            }
        }

        /// <summary>
        /// Handles when the user chooses to reset settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_RestoreValues_Click(object sender, RoutedEventArgs e)
        {
            // Only the algorithm's settings are restored to defaults. The layout settings in the
            // grid are left unchanged.
            GeneticAlgorithm.Settings = new GlobalSettings();
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, GeneticAlgorithm, "Settings");
        }

        /// <summary>
        /// Handles to Fit to View context menu target.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_FitToView_Click(object sender, RoutedEventArgs e)
        {
            double maxYAxis;
            var chart = GetActiveChart(out maxYAxis);
            if (chart != null)
            {
                // Shift for minimum values
                chart.AxisX[0].MinValue = 0;
                // LiveCharts treats NaN as an automatic limit, so the X axis grows to fit the
                // data.
                chart.AxisX[0].MaxValue = double.NaN;
                // Shift for maximum values
                chart.AxisY[0].MinValue = 0;
                // The Y limits come from GetActiveChart and match the limits set in the XAML: 105
                // for coverage, 1.2 for fitness, and automatic for detector count.
                chart.AxisY[0].MaxValue = maxYAxis;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Handles for save Screenshot context menu target.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_SaveScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Insight.Common.Utilities.SaveScreenshotToFile(GetActiveChart(), false);
            e.Handled = true;
        }

        /// <summary>
        /// Copies chart as screenshot to clipboard.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_CopyScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Insight.Common.Utilities.SaveScreenshotToClipboard(GetActiveChart(), false);
            e.Handled = true;
        }

        /// <summary>
        /// Handles to Excel export context tab target.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_ExportExcel_Click(object sender, RoutedEventArgs e)
        {
            if (MaxFitnessCollection.Count == 0)
            {
                InsightApp.IssueInfo("There is currently no optimization data in the zone.\n\nTo run optimization, select desired settings and press RUN.", "Export Information");
                return;
            }

            var filename = Export.ExportDialog(ExportFileTypes.Excel);
            // A null filename is treated as a cancelled dialog, and nothing is exported.
            if (filename != null)
            {
                Export.ExportOptimizationDataExcel(filename, Zone, OneCoverageCollection, TwoCoverageCollection, MaxFitnessCollection, MeanFitnessCollection, Diversity, NumDetectorsCollection);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Obtains chart that is in the active tab with maximum Y value.
        /// </summary>
        /// <returns></returns>
        CartesianChart GetActiveChart(out double maxYAxis)
        {
            // This returns null on the Final Layout tab, so Fit to View does nothing there.
            if (tabItem_Coverage.IsSelected)
            {
                maxYAxis = 105;
                return coveragePlotter;
            }
            else if (tabItem_Detectors.IsSelected)
            {
                maxYAxis = double.NaN;
                return numDetectorsPlotter;
            }
            else if (tabItem_Fitness.IsSelected)
            {
                maxYAxis = 1.2;
                return fitnessPlotter;
            }
            else
            {
                maxYAxis = double.NaN;
                return null;
            }
        }

        /// <summary>
        /// Obtains chart that is in the active tab.
        /// </summary>
        /// <returns></returns>
        CartesianChart GetActiveChart()
        {
            if (tabItem_Coverage.IsSelected)
            {
                return coveragePlotter;
            }
            else if (tabItem_Fitness.IsSelected)
            {
                return fitnessPlotter;
            }
            else 
            {
                // Any tab other than Coverage or Fitness, including Final Layout, falls back to
                // the detector chart for screenshots.
                return numDetectorsPlotter;
            }
        }

        /// <summary>
        /// Checks that the optimiser is up to date.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void optimizationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CheckIsUpToDate();
        }

        /// <summary>
        /// Checks that the optimization is up to date, offer to reset if not.
        /// </summary>
        /// <returns></returns>
        private bool CheckIsUpToDate()
        {
            // This runs when the window loads and before every run. A run cannot start on results
            // the project has made stale unless the user accepts a reset.
            if (!Zone.Optimization.ProblemDefinition.IsUpToDate)
            {

                if (InsightApp.IssueYesNoCancelWarning("The optimization results are out of date, due to changes in the project.\n\nThe optimization must be reset to continue.\n\nReset now?", "Optimization Out Of Date") == MessageBoxResult.Yes)
                {
                    // The reset handler is called directly, so it runs even when the RESET button
                    // is disabled by its binding.
                    buttonReset_Click(this, new RoutedEventArgs());
                    return Zone.Optimization.ProblemDefinition.IsUpToDate;
                }
                return false;   
            }
            return true;
        }


        #endregion
        #endregion
    }
}
