/*
 * Backs the input form for a new contour, bound to a fresh Contour object held as the layout
 * root's data context. Each new contour starts with upper visibility 4 (extended) and the first
 * plane option, XY. It also gets the selected zone, which defaults to the project's first fire and
 * gas zone when none is chosen. Setting SelectedZone or SelectedUserPlane writes straight through
 * to the current contour. The subzone button toggles the subzone controls and clears the contour's
 * subzone whenever they are hidden.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Insight.Maths;
using Insight.ViewModels;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for AddContour.xaml
    /// </summary>
    public partial class AddContour : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Kept across new contexts, so a plain CreateNewDataContext keeps the user's zone; only
        /// Reset clears it.
        /// </summary>
        private CommonZone selectedZone = null;
        private bool addSubzoneVisibility = false;
        private SimplePlane selectedUserPlane = null;

        public Contour Contour
        {
            get { return LayoutRoot.DataContext as Contour; }
        }

        public ObservableCollection<int> VisibilityList { get; set; }
        public ObservableCollection<SimplePlane> PlaneOptions { get; set; }

        public CommonZone SelectedZone
        {
            get { return selectedZone; }
            set
            {
                selectedZone = value;
                if (LayoutRoot.DataContext != null)
                {
                    ((Contour)LayoutRoot.DataContext).CommonZone = value;
                }
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedZone");
            }
        }

        public bool AddSubzoneVisibility
        {
            get { return addSubzoneVisibility; }
            set
            {
                addSubzoneVisibility = value;
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddSubzoneVisibility");
            }
        }

        public SimplePlane SelectedUserPlane
        {
            get { return selectedUserPlane; }
            set
            {
                selectedUserPlane = value;
                // Dereferences Contour, so this setter may only run once a contour exists, as it
                // does in CreateNewDataContext.
                this.Contour.Plane = selectedUserPlane;
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedUserPlane");
                // Also raised for CurrentCoordinateString, so that bindings to it re-read after a
                // plane change.
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentCoordinateString");
            }
        }

        public AddContour()
        {
            InitializeComponent();
            PlaneOptions = new ObservableCollection<SimplePlane>()
            {
                SimplePlane.XY,
                SimplePlane.YZ,
                SimplePlane.ZX
            };
            Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PlaneOptions");
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                CreateNewDataContext();
            }
        }

        internal void Reset()
        {
            LayoutRoot.DataContext = null;
            // Clearing the zone lets CreateNewDataContext pick the project's first zone again.
            SelectedZone = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            if (Contour != null)
            {
                AppViewModel.Viewport.RemoveLabel(Contour.PreviewLabel, false);
            }

            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new Contour();

            Contour.UpperVisibility = 4;
            Contour.UpperVisibilityExtended = true;

            // Assigning through the property also writes the plane into the new contour and
            // notifies the bindings.
            SelectedUserPlane = PlaneOptions[0];

            // With no zones in the project, SelectedZone stays null and the contour gets a null
            // zone.
            if (SelectedZone == null && Project.Current.FireAndGasZones.Count > 0)
            {
                SelectedZone = Project.Current.FireAndGasZones[0];
            }

            // Needed because the SelectedZone setter only writes to the contour when it is
            // assigned; a zone kept from before would otherwise never reach the new contour.
            Contour.CommonZone = SelectedZone;
        }

        #region Tab Lockouts
        private void ContourWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion


        private void btnShowSubzones_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the controls also drops any subzone already set, so a choice the user can no
            // longer see is not kept.
            AddSubzoneVisibility = !AddSubzoneVisibility;

            if (!AddSubzoneVisibility && Contour != null && Contour.Subzone != null)
            {
                Contour.Subzone = null;
            }
        }

        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion


    }
}
