/*
 * Runs the panel for defining an isovolume. The Isovolume lives in LayoutRoot's DataContext and is
 * tied to a selected zone. The SelectedZone setter pushes the zone onto the current isovolume.
 * CreateNewDataContext falls back to the project's first zone only when none is selected, so a
 * chosen zone carries over to each new isovolume until Reset clears it. A toggle shows or hides
 * the subzone inputs.
 */
namespace Detect3D.UserInterface {
    using Detect3D.FireMapping;
    using Project = Detect3D.Project;
    using Insight;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddIsovolume
    /// </summary>
    public partial class AddIsovolume : UserControl, INotifyPropertyChanged {

        #region Variables and Properties
        public Isovolume Isovolume { get { return LayoutRoot.DataContext as Isovolume; } }

        CommonZone selectedZone;

        public CommonZone SelectedZone {
            get { return selectedZone; }
            set {
                selectedZone = value;
                // Checked because Reset clears the context before it sets SelectedZone to null.
                if (LayoutRoot.DataContext != null) {
                    (LayoutRoot.DataContext as Isovolume).CommonZone = value;
                }

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedZone");
            }
        }

        bool addSubzoneVisibility;

        public bool AddSubzoneVisibility {
            get { return addSubzoneVisibility; }
            set {
                addSubzoneVisibility = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddSubzoneVisibility");
            }
        }
        #endregion

        #region Constructors

        public AddIsovolume() {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this)) {
                CreateNewDataContext();
            }
        }

        #region Methods

        /// <summary>
        /// Returns all values to default values
        /// </summary>
        internal void Reset() {
            LayoutRoot.DataContext = null;
            SelectedZone = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext() {
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new Isovolume();

            // With no zones in the project and none selected, the new isovolume's CommonZone stays
            // null.
            if(SelectedZone == null && Project.Current.FireAndGasZones.Count > 0) {
                SelectedZone = Project.Current.FireAndGasZones[0];
            }
            Isovolume.CommonZone = SelectedZone;
        }

        private void IsoVolumeUC_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e ) {
        }
        #endregion

        [field:NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        private void btnShowSubzones_Click(object sender, RoutedEventArgs e) {
            AddSubzoneVisibility = !AddSubzoneVisibility;
            // Hiding the subzone inputs also clears any subzone already set, so a hidden choice is
            // not kept.
            if(!AddSubzoneVisibility && Isovolume != null && Isovolume.Subzone != null) {
                Isovolume.Subzone = null;
            }
        }
        
        #endregion
    }
}
