/*
 * Edits a LocationSet that serves as the control's DataContext by syncing each project location's
 * IsSelected flag with set membership. Showing the control pushes the current set into those flags
 * and into AllChecked. Changing the list box selection rebuilds the set from the selected items.
 * Checking the all-locations box replaces the set with every project location. Each handler ends
 * by raising ValueChanged.
 */
using Insight;
using Insight.Optimization;
using Detect3D.UserInterface.Optimization;
using Insight.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Detect3D.UserInterface.Optimization
{
	/// <summary>
	/// Interaction logic for LocationSetSelector.xaml
	/// </summary>
	public partial class LocationSetSelector : UserControl, INotifyPropertyChanged
	{
        #region Properties

        /// <summary>
        /// The set is the DataContext itself, so replacing it also changes what the control's
        /// bindings read.
        /// </summary>
        public LocationSet LocationSet { get { return this.DataContext as LocationSet; } set { this.DataContext = value; } }

        /// <summary>
        /// Only the visibility handler assigns this and announces it.
        /// </summary>
        public bool AllChecked { get; set; } = false;

        #endregion Properties

        #region Constructors

        public LocationSetSelector()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Events

        public event EventHandler ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        private void locationSelectorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On becoming visible, each location's flag mirrors membership. AllChecked is true
            // when the counts match, for example 5 of 5.
            if(LocationSet != null && (bool)e.NewValue == true)
            {
                foreach (Location loc in Project.Current.Locations)
                {
                    loc.IsSelected = LocationSet.Contains(loc);
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, loc, "IsSelected"); 
                }

                AllChecked = (LocationSet.Count == Project.Current.Locations.Count);
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AllChecked"); 
            }
            else if (LocationSet != null)
            {
                // On hiding, the flags are resynced without raising notifications.
                foreach (Location loc in Project.Current.Locations) loc.IsSelected = LocationSet.Contains(loc);
            }

            // Raised on every visibility change, even when there is no set.
            ValueChanged?.Invoke(this, new EventArgs());
        }

        private void locationsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The set is rebuilt only when the list box is enabled and a set already exists. A
            // null set stays null.
            if(locationsListbox != null && locationsListbox.SelectedItems != null && locationsListbox.IsEnabled && this.LocationSet != null)
            {
                List<Location> selectedItems = new List<Location>(locationsListbox.SelectedItems.Count);
                // Any item that is not a Location becomes a null entry through the as cast.
                foreach (Object o in locationsListbox.SelectedItems)
                    selectedItems.Add(o as Location);

                this.LocationSet = new LocationSet(selectedItems);
            }

            if (LocationSet != null)
            {
                foreach (Location loc in Project.Current.Locations)
                {
                    loc.IsSelected = LocationSet.Contains(loc);
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, loc, "IsSelected");
                }
            }

            ValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The set is replaced only when one exists. ValueChanged is raised either way.
        /// </summary>
        private void checkBox_AllLocations_Checked(object sender, RoutedEventArgs e)
        {
            if (LocationSet != null)
                LocationSet = new LocationSet(Project.Current.Locations.ToList());

            ValueChanged?.Invoke(this, new EventArgs());
        }
    }
}
