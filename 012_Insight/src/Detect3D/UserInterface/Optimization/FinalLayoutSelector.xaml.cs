/*
 * Lets the user pick one of the optimization's saved layouts and copy its flame detectors into the
 * current project. The problem comes from the DataContext as a FlameDetectorLayout. Setting
 * SelectedIndividual triggers Refresh, which selects the first saved layout when none is chosen
 * and otherwise raises change notifications for the derived count and coverage properties. The add
 * button checks the app mode, whether the run is in progress, whether saved layouts exist and
 * whether one is selected. It then removes detectors according to the chosen option, names and
 * adds the new ones, flags the fire zone stale, updates the project and raises DetectorsAdded.
 */
using Detect3D.FireMapping;
using Detect3D.Optimization;
using Insight;
using Insight.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

namespace Detect3D.UserInterface.Optimization
{
	/// <summary>
	/// Interaction logic for FinalLayoutSelector.xaml
	/// </summary>
	public partial class FinalLayoutSelector : UserControl, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// The callback runs on every change, including the one Refresh makes itself.
        /// </summary>
        public static readonly DependencyProperty SelectedIndividualProperty = DependencyProperty.Register("SelectedIndividual", typeof(Individual), typeof(FinalLayoutSelector), new PropertyMetadata(OnSelectedIndividualChanged));
        private static void OnSelectedIndividualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FinalLayoutSelector).Refresh();
        }

        public Individual SelectedIndividual { get { return (Individual)GetValue(SelectedIndividualProperty); } set { SetValue(SelectedIndividualProperty, value); } }
        /// <summary>
        /// Refresh and the add handler both read SavedIndividuals, Settings or HostGA through this,
        /// so a FlameDetectorLayout must be the DataContext before they run.
        /// </summary>
        public FlameDetectorLayout Problem { get { return this.DataContext as FlameDetectorLayout; } }

        CoverageResults selectedTargetCoverage;
        /// <summary>
        /// The setter also raises SelectedIndividualCoverage, so bindings recompute it together
        /// with the target coverage.
        /// </summary>
        public CoverageResults SelectedTargetCoverage { get { return selectedTargetCoverage; } set { selectedTargetCoverage = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedTargetCoverage"); NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedIndividualCoverage"); } }

        /// <summary>
        /// The coverage is the CoverageSet stored in the individual's Tag. It is null when nothing
        /// is selected or when the Tag holds another type.
        /// </summary>
        public CoverageSet SelectedIndividualCoverage { get { if (SelectedIndividual != null) return SelectedIndividual.Tag as CoverageSet; return null; } }
        /// <summary>
        /// Each detector takes three genes, and integer division drops any remainder: 12 genes give
        /// 4 detectors, 13 genes also give 4, and no selection gives 0.
        /// </summary>
        public int CurrentDetectorCount { get { if (SelectedIndividual != null) return SelectedIndividual.Genes.Count / 3; return 0; } }

        #endregion Properties

        #region Constructors

        public FinalLayoutSelector()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        internal void Refresh()
        {
            // Assigning the first layout re-enters Refresh through the property callback, which
            // raises the notifications. Returning here keeps them from being raised twice. With no
            // saved layouts, the notifications fire with a null selection.
            if (SelectedIndividual == null && Problem.SavedIndividuals.Count > 0)
            {
                SelectedIndividual = Problem.SavedIndividuals[0];
                return;
            }

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentGeneration");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentDetectorCount");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedIndividualCoverage");
        }

        #region Event Methods

        /// <summary>
        /// Shows a message and returns false in zone licensing, viewing and demo modes. Any other
        /// mode passes.
        /// </summary>
        private bool ConfirmLicensing()
        {
            if(Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
            {
                InsightApp.IssueInfo("Detectors from an optimization simulation cannot be added to the project in Zone Licensing mode.", "Licensing Restriction");
                return false;
            }

            if (Detect3DAppSetup.Singleton.AppMode == AppMode.Viewing)
            {
                InsightApp.IssueInfo("Detectors from an optimization simulation cannot be added to the project in Viewing mode.", "Licensing Restriction");
                return false;
            }

            if (Detect3DAppSetup.Singleton.AppMode == AppMode.Demo)
            {
                InsightApp.IssueInfo("Detectors from an optimization simulation cannot be added to the project in Demo mode.", "Licensing Restriction");
                return false;
            }

            return true;
        }

        private void buttonAddToProject_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order: licensing, no run in progress, layouts exist, a layout is
            // selected. Each failure shows a message and leaves the project unchanged.
            if(!ConfirmLicensing())
                return;

            if(Problem.HostGA.InProgress)
            {
                MessageBox.Show("The detectors cannot be added while the optimization is in progress.", "Algorithm in Progress", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if(Problem.SavedIndividuals.Count == 0)
            {
                MessageBox.Show("There are no layouts that have achieved the target coverage criteria.\n\nPlease adjust the criteria or allow the optimization to run for longer.", "Layouts not Available", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if(SelectedIndividual == null)
            {
                MessageBox.Show("Please select a layout to add to the project.", "Select Layout", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The names are copied before any removal, so they remain available for renaming after
            // the initial layout's detectors are gone.
            List<string> initialLayoutNames = Problem.Settings.InitialLayout.Select(d => d.Name).ToList();

            List<FlameDetector> flameDetectorsToRemove = new List<FlameDetector>();

            List<FlameDetector> flameDetectorsToAdd = Problem.GetDetectorsFrom(SelectedIndividual, true);

            // Read once before the project changes. It controls the naming rule in the add loop.
            bool replaced_FlameDetectors_with_Initial = cboxItem_ReplaceInitial.IsSelected;

            // Adding to the existing detectors leaves the removal list empty, so no confirmation
            // is asked.
            if (cboxItem_AddToExisting.IsSelected) // leave the list of detectors to remove empty
            {
            }
            else if (cboxItem_ReplaceAll.IsSelected)
            {
                // ToList takes a snapshot, so the removal loop walks a fixed list even if removals
                // change the project collection.
                flameDetectorsToRemove = Project.Current.FireProject.FlameDetectors.ToList(); // clone the list
            }
            else if (cboxItem_ReplaceInitial.IsSelected)
            {
                flameDetectorsToRemove = Problem.Settings.InitialLayout;
            }

            if (flameDetectorsToRemove.Count > 0) // remove those not needed
            {
                // The message pluralizes by count: 1 gives "1 detector" and 3 give "3 detectors".
                // Any answer other than Yes cancels before anything is removed.
                if (InsightApp.IssueYesNoWarning(flameDetectorsToRemove.Count + " detector" + (flameDetectorsToRemove.Count > 1 ? "s" : "") + " will be removed from the project, and replaced with the optimized layout.\n\nContinue?", "Detector Removal Warning") != MessageBoxResult.Yes)
                    return;    
            }
            
            // remove detectors
            for (int i = flameDetectorsToRemove.Count - 1; i >= 0; i--)
            {
                // The loop walks from the last index down, so if a removal also drops the item
                // from this same list, the lower indices still point at items not yet removed.
                flameDetectorsToRemove[i].RemoveWithoutNotify(); 
            }

            foreach (FlameDetector newDetector in flameDetectorsToAdd) // add new detectors
            {
                newDetector.InitializeEntitiesAndLabels();

                // In replace-initial mode, a new detector takes the saved name at the index equal
                // to the current project count. If the initial names were A, B and C and no
                // detectors remain, the new ones become A, B and C, and a fourth becomes "Flame
                // Detector 04".
                if (replaced_FlameDetectors_with_Initial && Project.Current.FireProject.FlameDetectors.Count < initialLayoutNames.Count)
                    newDetector.Name = initialLayoutNames[Project.Current.FireProject.FlameDetectors.Count];
                else
                    newDetector.Name = "Flame Detector " + (Project.Current.FireProject.FlameDetectors.Count + 1).ToString("00");

                // The detector is added only after naming, so the count used for the next name
                // grows by one on each pass.
                Project.Current.FireProject.FlameDetectors.Add(newDetector);
                newDetector.Visible = true;
            }

            // The zone is flagged out of date before UpdateAll runs over the project.
            Problem.FireZone.IsUpToDate = false;
            Project.Current.UpdateAll(null);

            // Raised only after a completed add. Every early return skips it.
            DetectorsAdded?.Invoke(this, new EventArgs());
        }

        #endregion Event Methods

        public event EventHandler DetectorsAdded;    
    }
}
