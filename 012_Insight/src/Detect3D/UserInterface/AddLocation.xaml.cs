/*
 * Adds one or more locations in one of three modes chosen by methodCombobox's index: 0 is a single
 * point, 1 is several points and 2 is a line. SelectedPoints holds raw points and
 * SelectedLocations holds the Location objects the viewport previews. In line mode, changing
 * Point1 or Point2 regenerates evenly spaced locations between them through UpdateLineLocations.
 * CreateNewDataContext and the combo-box handler remove old viewport labels before replacing both
 * lists. They then raise SelectedPoints and SelectedLocations so the viewport builds new labels,
 * and the preview is hidden and reshown around list changes when its checkbox is ticked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using Insight;
using Insight.Maths;
using Insight.Common;
using Insight.ViewModels;
using Detect3D.ViewModels;
using AppViewModel = Detect3D.ViewModels.AppViewModel;
using static Detect3D.ViewModels.AddItemViewModel;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for AddLocation.xaml
    /// </summary>
    public partial class AddLocation : UserControl, INotifyPropertyChanged
    {
        private Location selectedPoint = new Location();
        private LengthPoint3D point1 = new LengthPoint3D();
        /// <summary>
        /// With the default Point1 at the origin, the initial line runs five units along X.
        /// </summary>
        private LengthPoint3D point2 = new LengthPoint3D(5, 0, 0);
        private string name;
        /// <summary>
        /// Kept as a double for binding; NPoints converts it into the whole count actually used.
        /// </summary>
        private double numPoints = 5;
        
        public AddLocation()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties.
            DataContext = this;
            InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                CreateNewDataContext();
        }

        /// <summary>
        /// A plain List raises no change events, so listeners learn of a new list only through the
        /// explicit notices raised after each replacement.
        /// </summary>
        public List<Location> SelectedLocations { get; set; }

        public string LocationName
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LocationName"); }
        }

        public Location SelectedPoint
        {
            get { return selectedPoint; }
            set { selectedPoint = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoint"); }
        }

        public ObservableCollection<LengthPoint3D> SelectedPoints { get; set; }

        public LengthPoint3D Point1
        {
            get { return point1; }
            set
            {
                point1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
                // Only line mode rebuilds on an endpoint change, and only once the other endpoint
                // exists.
                if (InLineMode && Point2 != null)
                    UpdateLineLocations();
            }
        }

        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                point2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
                if (InLineMode && Point1 != null)
                    UpdateLineLocations();
            }
        }

        public bool InSingleMode
        {
            // The three mode checks return false while methodCombobox has not yet been created.
            get { return methodCombobox != null && methodCombobox.SelectedIndex == 0; }
        }

        public bool InMultiMode
        {
            get { return methodCombobox != null && methodCombobox.SelectedIndex == 1; }
        }

        public bool InLineMode
        {
            get { return methodCombobox != null && methodCombobox.SelectedIndex == 2; }
        }

        public double NumPoints
        {
            get { return numPoints; }
            set
            {
                numPoints = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumPoints");
                // NPoints is derived from NumPoints, so its change is raised as well.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NPoints");
                // This rebuild runs in every mode, provided both endpoints are set.
                if (Point2 != null && Point1 != null)
                    UpdateLineLocations();
            }
        }

        public int NPoints
        {
            // Takes the absolute value, forces at least 2, then rounds half to even. So -3.4 gives
            // 3.4 and then 3, 0.7 gives 2, and 2.5 gives 2. The floor of 2 keeps N - 1 non-zero in
            // UpdateLineLocations.
            get { return (int)Math.Round(Math.Max(Math.Abs(NumPoints), 2)); }
        }

        internal void CreateNewDataContext(string previousName = "")
        {
            // Remove all labels and create new location object
            if (SelectedLocations != null && SelectedLocations.Count > 0)
                foreach (Location l in SelectedLocations)
                {
                    // Both labels of every previous location leave the viewport, so stale markers
                    // don't linger after the lists are replaced.
                    AppViewModel.Viewport.RemoveLabel(l.LocationLabel, false);
                    AppViewModel.Viewport.RemoveLabel(l.PreviewLabel);
                }
            if (SelectedPoint != null)
            {
                AppViewModel.Viewport.RemoveLabel(SelectedPoint.LocationLabel, false);
                AppViewModel.Viewport.RemoveLabel(SelectedPoint.PreviewLabel);
            }

            // Assigning through the property raises SelectedPoint's change notice.
            SelectedPoint = new Location();
            SelectedPoints = new ObservableCollection<LengthPoint3D>();
            if (SelectedLocations != null && SelectedLocations.Count > 0)
                SelectedLocations.ForEach(l => l.PreviewLabel.Visible = false);
            // Starts with one empty Location, so the list is non-empty. UpdateLineLocations
            // returns early on an empty list.
            SelectedLocations = new List<Location> { new Location() };

            // Pre-populate with an automatically incremented name if possible
            if (Insight.Common.Utilities.StringHasNumbersAtEnd(previousName))
            {
                string incremented = Insight.Common.Utilities.AutoIncrementNumberedString(previousName);
                // If incrementing leaves the name unchanged, the default project-based name is
                // used instead.
                LocationName = incremented != previousName ? incremented : GetDefaultName();
            }
            else
                LocationName = GetDefaultName();

            // In line mode the list is filled with interpolated locations straight away.
            if (InLineMode)
                UpdateLineLocations();

            // The new locations' preview labels start hidden until the preview is shown again.
            if (SelectedLocations != null)
                SelectedLocations.ForEach(l => l.PreviewLabel.Visible = false);

            // Need to re-raise these so the viewport knows to create new labels
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedLocations");
        }

        internal void Reset()
        {
            // With both cleared, CreateNewDataContext finds no old labels to remove. Because
            // previousName is empty, the default name is chosen.
            SelectedLocations = null;
            SelectedPoint = null;
            CreateNewDataContext();
        }

        private string GetDefaultName()
        {
            // A project with 3 locations gives "Location 04"; with no current project it gives
            // "Location 01".
            return "Location " + (Project.Current != null ? (Project.Current.Locations.Count + 1).ToString("00") : "01");
        }

        private void LocationUC_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds SelectedLocations from SelectedPoints after a point is added, giving each entry
        /// the name "location". If the preview is on, it is hidden first and shown again
        /// afterwards.
        /// </summary>
        private void multi_PointAdded(object sender, EventArgs e)
        {
            // First remove all existing labels and points in the viewport
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
                Detect3DUI.Detect3DUserInterface.ShowPreview(false, AddItemType.Location);

            // Convert selected points to locations
            if (SelectedPoints != null)
            {
                // One Location per selected point, so the capacity matches the point count.
                SelectedLocations = new List<Location>(SelectedPoints.Count);
                foreach (LengthPoint3D v in SelectedPoints)
                    SelectedLocations.Add(new Location(v, "location"));
            }

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedLocations");

            // Now show the points again in case preview is still on
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
                Detect3DUI.Detect3DUserInterface.ShowPreview(true, AddItemType.Location);
        }

        /// <summary>
        /// Update the list of selected locations used for the line
        /// </summary>
        private void UpdateLineLocations()
        {
            // If no points or location list is defined, then return
            if (SelectedLocations == null || SelectedPoints == null || SelectedLocations.Count == 0)
                return;

            // First remove all existing labels and points in the viewport
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview != null && Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
                Detect3DUI.Detect3DUserInterface.ShowPreview(false, AddItemType.Location);

            // Create a new location along inbetween Point1 and Point2
            double t;
            // Each location is placed at t = i / (N - 1), so both endpoints are included. With N =
            // 5, Point1 at (0,0,0) and Point2 at (5,0,0), t runs 0, 0.25, 0.5, 0.75, 1, giving x =
            // 0, 1.25, 2.5, 3.75, 5.
            int N = NPoints;
            SelectedLocations = new List<Location>();
            // SelectedPoints is emptied and not refilled, so in line mode only SelectedLocations
            // carries the generated positions.
            SelectedPoints.Clear();
            for (int i = 0; i < N; i++)
            {
                t = (double)i / (N - 1);
                // Both endpoints' raw coordinates are blended, and each result is given Point1's
                // unit.
                SelectedLocations.Add(new Location((1 - t) * Point1.X + t * Point2.X,
                                                  (1 - t) * Point1.Y + t * Point2.Y,
                                                  (1 - t) * Point1.Z + t * Point2.Z,
                                                  Point1.Unit));
            }

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedLocations");

            // Now show the points again in case preview is still on
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview != null && Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
                Detect3DUI.Detect3DUserInterface.ShowPreview(true, AddItemType.Location);
        }

        /// <summary>
        /// Update visibility when this combo box changes, and reset preview.
        /// </summary>
        private void MethodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remove all labels and create new location object
            if (SelectedLocations != null && SelectedLocations.Count > 0)
                foreach (Location l in SelectedLocations)
                {
                    // Labels of the current locations are removed before switching modes, so the
                    // previous mode's markers don't stay in the viewport.
                    AppViewModel.Viewport.RemoveLabel(l.LocationLabel, false);
                    AppViewModel.Viewport.RemoveLabel(l.PreviewLabel);
                }
            // Switching mode discards the points collected so far and starts from a single empty
            // Location.
            SelectedPoints = new ObservableCollection<LengthPoint3D>();
            if (SelectedLocations != null && SelectedLocations.Count > 0)
                SelectedLocations.ForEach(l => l.PreviewLabel.Visible = false);
            SelectedLocations = new List<Location> { new Location() };

            if (InLineMode)
                UpdateLineLocations();

            if (SelectedLocations != null)
                SelectedLocations.ForEach(l => l.PreviewLabel.Visible = false);

            // Need to re-raise these so the viewport knows to create new labels
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedLocations");

            // Redraw viewport if preview is on
            Detect3DUI.Detect3DUserInterface.ShowPreview(false, AddItemType.Location);
            // The preview was hidden just above regardless of the checkbox; it is shown again only
            // when the checkbox exists and is ticked.
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview != null && Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
                Detect3DUI.Detect3DUserInterface.ShowPreview(true, AddItemType.Location);

            // Update UI
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SinglePointVisibility");
            // The three visibility properties depend only on the combo index, so they are raised
            // after each selection change to swap the mode-specific panels.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MultiPointVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LineVisibility");
        }
        
        /// <summary>
        /// Unlike the mode checks, these read methodCombobox without a null test, so they assume
        /// the control has been initialised.
        /// </summary>
        public System.Windows.Visibility SinglePointVisibility { get { return this.methodCombobox.SelectedIndex == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; } }
        public System.Windows.Visibility MultiPointVisibility { get { return this.methodCombobox.SelectedIndex == 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; } }
        public System.Windows.Visibility LineVisibility { get { return this.methodCombobox.SelectedIndex == 2 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
