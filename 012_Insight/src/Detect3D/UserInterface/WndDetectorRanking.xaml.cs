/*
 * A window that ranks the detectors of a zone, or of one of its subzones, shows the ranking in a
 * data grid, and can draw each rank as a label in the shared 3D viewport. Changing the zone, the
 * subzone or subzone mode only marks the data stale. UpdateData then builds a new DetectorRanking
 * from the slider weighting and computes it in the background, and the completion handler refills
 * and rebinds the grid and redraws the labels. Moving the slider re-ranks the existing results
 * without recomputing them. Detector change events also mark the data stale, and closing the
 * window removes its labels from the viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight;
using Insight.Export;
using Insight.ViewModels;
using Detect3D;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for DetectorRankingWindow.xaml
    /// </summary>
    public partial class DetectorRankingWindow : Window, INotifyPropertyChanged
    {
        #region Data members

        /// <summary>
        /// Zone being ranked. Set it through SelectedZone so the title, the ranking's zone and the
        /// subzone follow it.
        /// </summary>
        private CommonZone selectedZone;

        /// <summary>
        /// Read only in subzone mode: RegenerateData and the title use it only when bySubZone is
        /// true.
        /// </summary>
        private SubZone selectedSubZone;

        private bool showRankingLabels;

        /// <summary>
        /// Labels this window has put into the viewport. Null until ShowLabels first runs, and
        /// emptied by RemoveLabels.
        /// </summary>
        private List<LeaderAndText> rankingLabels;

        /// <summary>
        /// Cleared by any selection change or detector change, and set again only when a background
        /// update completes.
        /// </summary>
        private bool isUpToDate;

        /// <summary>
        /// Replaced as a whole by RegenerateData, so event subscriptions have to move with it.
        /// </summary>
        private DetectorRanking detectorRankings;

        private bool bySubZone;

        #endregion


        #region Properties

        /// <summary>
        /// The setter stores the zone, retitles the window, pushes the zone into any existing
        /// ranking and marks the data stale. It then resets the subzone to the base zone's first
        /// subzone, or to null if there are none; for example, a zone with three subzones gets
        /// Subzones[0].
        /// </summary>
        public CommonZone SelectedZone
        {
            get
            {
                return this.selectedZone;
            }

            set
            {
                this.selectedZone = value;

                // UpdateWindowTitle reads SelectedZone, so the field has to be assigned before
                // this call.
                this.UpdateWindowTitle();

                // Update the detector rankings
                if (this.DetectorRankings != null) this.DetectorRankings.Zone = this.selectedZone;

                // Mark the data as no longer up to date
                this.IsUpToDate = false;

                // Notify from UI
                NotifyPropertyChanged.RaiseFromUI(
                    this.PropertyChanged,
                    this,
                    "SelectedZone");

                // Update the selected subzone
                this.SelectedSubZone = (this.SelectedZone != null && this.SelectedZone.BaseZone.Subzones.Count > 0) ? this.SelectedZone.BaseZone.Subzones[0] : null;
                
            }
        }

        /// <summary>
        /// Marks the data stale even when subzone mode is off, although the subzone is then not
        /// used.
        /// </summary>
        public SubZone SelectedSubZone
        {
            get
            {
                return this.selectedSubZone;
            }

            set
            {

                // Update the selected subzone
                this.selectedSubZone = value;

                // Mark the data as no longer up to date
                this.IsUpToDate = false;

                // Notify from UI
                NotifyPropertyChanged.RaiseFromUI(
                    this.PropertyChanged,
                    this,
                    "SelectedSubZone");
            }
        }

        public bool ShowRankingLabels
        {
            get
            {
                return this.showRankingLabels;
            }

            set
            {
                this.showRankingLabels = value;

                // Notify from UI
                NotifyPropertyChanged.RaiseFromUI(
                    this.PropertyChanged,
                    this,
                    "ShowRankingLabels");

                // Toggling takes effect immediately. ShowLabels needs DetectorRankings, which the
                // constructor always creates.
                if (this.showRankingLabels) 
                    this.ShowLabels();
                else 
                    this.RemoveLabels();
            }
        }

        public bool IsUpToDate
        {
            get
            {
                return this.isUpToDate;
            }

            set
            {
                this.isUpToDate = value;
                
                // Notify from UI
                NotifyPropertyChanged.RaiseFromUI(
                    this.PropertyChanged,
                    this,
                    "IsUpToDate");
             }
        }

        /// <summary>
        /// Get the ranking data for the requested zone
        /// </summary>
        public DataView RankingData
        {
            // A new DataView is built from the ranking's table on each read. There is no null
            // check, so DetectorRankings must already be set.
            get
            {
                return this.DetectorRankings.RankingData.AsDataView();
            }
        }

        /// <summary>
        /// Get the detector ranking data sorted by final ranking
        /// </summary>
        public DetectorRanking DetectorRankings
        {
            get
            {
                return this.detectorRankings;
            }

            // Raises "RankingData" rather than the property's own name, so bindings to the grid
            // data refresh when the ranking object is swapped.
            set
            {
                this.detectorRankings = value;

                // Notify from UI
                NotifyPropertyChanged.RaiseFromUI(
                    this.PropertyChanged,
                    this,
                    "RankingData");
            }
        }

        public bool BySubZone
        {
            get
            {
                return this.bySubZone;
            }

            // Subzone mode changes what RegenerateData ranks, so the current results are marked
            // stale.
            set
            {
                this.bySubZone = value;

                // Notify from UI
                NotifyPropertyChanged.RaiseFromUI(
                    this.PropertyChanged,
                    this,
                    "BySubZone");

                // Mark the data as no longer up to date
                this.IsUpToDate = false;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Default constructor
        /// </summary>
        internal DetectorRankingWindow() : this(null)
        {  }

        /// <summary>
        /// Constructor for a given zone
        /// </summary>
        /// <param name="zone">The zone for which to show the rankings</param>
        internal DetectorRankingWindow(CommonZone zone, bool immediateUpdate = false)
        {
            // Must run first, because UpdateWindowTitle writes to the RankingWindow element that
            // this call creates.
            this.InitializeComponent();

            this.UpdateWindowTitle();

            // A null zone falls back to the project's first zone. If the project has no zones,
            // SelectedZone stays null and UpdateData later asks the user to pick one.
            if (zone == null)
            {
                if (Project.Current.FireAndGasZones.Count > 0)
                {
                    this.SelectedZone = Project.Current.FireAndGasZones[0];
                }
            }
            else
            {
                this.SelectedZone = zone;
            }

            // Initial ranking for the whole zone with weighting 0.5. It is not computed here; the
            // grid is bound to its current table. While SelectedZone was being set above,
            // DetectorRankings was still null, so that setter skipped it.
            this.DetectorRankings = new DetectorRanking(this.SelectedZone, null, 0.5);
            this.dataGridRankings.DataContext = this.RankingData;

            // Set the project dialog owner and icon
            base.Owner = Application.Current.MainWindow;
            // Builds the window icon from a pack URI chosen by the running product.
            base.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            // With immediateUpdate, the first computation waits until the window has loaded.
            if (immediateUpdate)
            {
                this.Loaded += this.DetectorRankingWindow_Loaded;
            }
        }

        #endregion


        #region Events

        private void DetectorRankingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateData();
            // The handler detaches itself so that a later Loaded event does not start another
            // update.
            this.Loaded -= this.DetectorRankingWindow_Loaded;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Labels live in the main viewport and would outlive this window, so they are removed
            // on close before focus returns to the main window.
            this.RemoveLabels();
            Application.Current.MainWindow.Activate();
        }

        #endregion


        # region Methods

        private void UpdateWindowTitle()
        {
            if (this.SelectedZone != null)
            {
                // Uses the subzone name only in subzone mode with a subzone selected. For example,
                // fire zone "A" gives "Flame Detector Rankings for A".
                string selectionptr = this.BySubZone && this.SelectedSubZone != null ? this.SelectedSubZone.Name : this.SelectedZone.Name;
                this.RankingWindow.Title = (this.SelectedZone.IsFireZone ? "Flame" : "Gas") + " Detector Rankings for " + selectionptr;
            }
        }

        /// <summary>
        /// Update the ranking data for the specified zone
        /// </summary>
        public void UpdateData()
        {
            // There are three cases: no zone gives a message; stale data regenerates; up-to-date
            // data regenerates only if the user confirms.
            if (this.SelectedZone == null)
            {
                InsightApp.IssueInfo("Please select a zone to rank the detectors", "Detector Ranking");
            }
            else if (!this.IsUpToDate || this.DetectorRankings.Detectors.Any(d => !d.IsUpToDate))
            {
                // Stale means the window's flag is false or any detector in the current ranking
                // reports it is not up to date.
                this.RegenerateData();
            }
            else if (InsightApp.IssueYesNoQuestion("The current ranking appears to be up to date.\n\nUpdate anyway?", "Ranking Data") == MessageBoxResult.Yes)
            {
                this.RegenerateData();
            }
        }

        /// <summary>
        /// Rebuilds the ranking object and starts the background computation. The grid is updated
        /// later in worker_RunWorkerCompleted.
        /// </summary>
        private void RegenerateData()
        {
            if (this.SelectedZone != null)
            {
                // Detaches from the old ranking's detectors before the object is replaced, because
                // the new ranking may hold a different detector set.
                this.UnsubscribeFromDetectorEvents();

                // The slider supplies the weighting, and the subzone is passed only in subzone
                // mode.
                this.DetectorRankings = new DetectorRanking(this.SelectedZone, this.BySubZone ? this.SelectedSubZone : null, this.sliderWeighting.Value);

                this.SubscribeToDetectorEvents();

                // The completion handler is attached before the work starts, so the finish cannot
                // be missed. Each new ranking object gets exactly one attachment.
                this.DetectorRankings.UpdateWorkCompleted += this.worker_RunWorkerCompleted;
                this.DetectorRankings.UpdateDataInBackground();
            }
        }

        /// <summary>
        /// Subscribe to the OnNoUpToDate event of the detectors
        /// </summary>
        private void SubscribeToDetectorEvents()
        {
            // Any detector reporting a change clears IsUpToDate through detector_OnNotUpToDate.
            if (this.DetectorRankings != null)
            {
                foreach (Detector d in this.DetectorRankings.Detectors)
                {
                    d.OnNotUpToDate += this.detector_OnNotUpToDate;
                }
            }
        }

        /// <summary>
        /// Unsubscribe from the OnNoUpToDate event of the detectors
        /// </summary>
        private void UnsubscribeFromDetectorEvents()
        {
            if (this.DetectorRankings != null)
            {
                foreach (Detector d in this.DetectorRankings.Detectors)
                {
                    d.OnNotUpToDate -= this.detector_OnNotUpToDate;
                }
            }
        }

        /// <summary>
        /// Detector is no longer up to date, so notify this
        /// </summary>
        private void detector_OnNotUpToDate(object sender, EventArgs e)
        {
            // Only the flag changes here; regenerating waits until the user asks for an update.
            this.IsUpToDate = false;
        }

        #endregion




        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Removes each label without a redraw and then invalidates the viewport once if
        /// autoInvalidate is true. Does nothing before the first ShowLabels.
        /// </summary>
        internal void RemoveLabels(bool autoInvalidate = true)
        {
            if (this.rankingLabels != null)
            {
                foreach (LeaderAndText l in this.rankingLabels)
                {
                    AppViewModel.Viewport.RemoveLabel(l, false);
                }

                this.rankingLabels.Clear();

                if (autoInvalidate)
                {
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        internal void ShowLabels()
        {
            // Old labels are cleared first, so re-ranking or toggling on again never duplicates
            // labels.
            this.RemoveLabels();

            this.rankingLabels = new List<LeaderAndText>();

            // Add one detector label for each target detector.
            foreach (var ranking in this.DetectorRankings.Rankings)
            {
                // First throws if no detector has the ranking's DetectorName, so every ranking row
                // must name a detector in the same ranking.
                Detector d = this.DetectorRankings.Detectors.First(dt => dt.Name == ranking.DetectorName);

                // For example, FinalRank 3 with Notes "Best" gives "Rank #3 (BEST)"; other notes
                // add no suffix.
                string rankings = "Rank #" + (ranking.FinalRank).ToString();
                if (ranking.Notes == "Best" || ranking.Notes == "Worst")
                {
                    rankings += " (" + ranking.Notes.ToUpper() + ")";
                }

                // Add the detector label
                LeaderAndText detectorLabelPlusLeaderLine =
                        new LeaderAndText(d.Origin, rankings, new Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold), Color.Black,
                        new Vector2D(10, 2));
                detectorLabelPlusLeaderLine.Visible = true;
                detectorLabelPlusLeaderLine.Fill = true;
                // Alpha 220 gives a mostly opaque white backing so the text stays readable over
                // the model.
                detectorLabelPlusLeaderLine.FillColor = Color.FromArgb(220, Color.White);
                // Detectors noted "No effect" are drawn light gray; all others are red.
                detectorLabelPlusLeaderLine.Color = ranking.Notes == "No effect" ? Color.LightGray : Color.Red;
                this.rankingLabels.Add(detectorLabelPlusLeaderLine);

            }

            // Labels are added in one batch and the viewport is redrawn once.
            Detect3D.ViewModels.AppViewModel.Viewport.Labels.AddRange(this.rankingLabels);
            AppViewModel.InvalidateViewport(false);

        }

        #endregion


        #region Events

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            // Get the name of the file to be exported; one only
            List<ExportFileTypes> availableTypes = new List<ExportFileTypes> {
                    ExportFileTypes.Excel,
                    ExportFileTypes.CSV};

            // Only CSV and Excel are offered. A returned file whose extension matches neither type
            // is ignored.
            var file = Export.ExportDialog(availableTypes);

            // compare the chosen type to the specified type; export accordingly
            if (ExportFileInfo.CompareExtension(file, ExportFileTypes.CSV))
            {
                this.DetectorRankings.ExportToCSV(file);
            }
            else if (ExportFileInfo.CompareExtension(file, ExportFileTypes.Excel))
            {
                this.DetectorRankings.ExportToExcel(file);
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double newWeight = this.sliderWeighting.Value;

            // DetectorRankings is null until the constructor creates it. The equality check skips
            // work when the value has not actually changed.
            if (this.DetectorRankings != null && newWeight != this.DetectorRankings.Weighting)
            {
                // Disconnect the data
                this.dataGridRankings.DataContext = null;

                // Update the weight  
                this.DetectorRankings.Weighting = newWeight;
                // Re-ranks the results already computed using the new weight, then rewrites the
                // table rows. The grid stays detached meanwhile so it does not read a half-filled
                // table.
                this.DetectorRankings.RankDetectors();
                this.DetectorRankings.RefillRows();

                // Reconnect the data
                this.dataGridRankings.DataContext = this.RankingData;

                // Notify from UI
                NotifyPropertyChanged.RaiseFromUI(
                    this.PropertyChanged,
                    this,
                    "RankingData");

                // Labels show rank numbers, which the new weight may have changed.
                if (this.ShowRankingLabels)
                {
                    this.ShowLabels();
                }
            }
        }

        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateData();
        }

        /// <summary>
        /// Runs when the background computation finishes. It refills the rows, rebinds the grid
        /// (through null to force a refresh), marks the data current and redraws the labels if they
        /// are on.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, System.EventArgs e)
        {
            this.DetectorRankings.RefillRows();
            // Setting null first makes the grid drop its old view before it binds to the new one.
            this.dataGridRankings.DataContext = null;
            this.dataGridRankings.DataContext = this.RankingData;
            this.IsUpToDate = true;

            if (this.ShowRankingLabels)
            {
                this.ShowLabels();
            }

            // Notify from UI
            NotifyPropertyChanged.RaiseFromUI(
                this.PropertyChanged,
                this,
                "RankingData");

        }

        #endregion


    }
}
