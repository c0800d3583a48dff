using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for LeakGroupSetSelector.xaml
    /// </summary>
    public partial class LeakGroupSetSelector : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The selected leak groups
        /// </summary>
        public List<LeakGroup> LeakGroupSet
        {
            // The selection lives in DataContext, so this returns null whenever DataContext holds
            // anything other than a List<LeakGroup>.
            get { return DataContext as List<LeakGroup>; }
            set
            {
                DataContext = value;
                // Both names are raised so listeners bound to either DataContext or LeakGroupSet
                // refresh.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DataContext");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LeakGroupSet");
            }
        }
        #region All Checked Property
        /// <summary>
        /// Bool to tell if the AllChecked input is selected
        /// </summary>
        private bool allChecked;
        /// <summary>
        /// The bool that is true if all of the leak groups are checked
        /// </summary>
        public bool AllChecked
        {
            get { return allChecked; }
            set
            {
                // True selects every project leak group and false clears the selection, so
                // unticking the box always empties the set.
                allChecked = value;
                //If set to true, select all of the leak groups
                if (allChecked)
                    SelectAll();
                else
                    ClearSelection();
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AllChecked");
                ValueChanged?.Invoke(this, new System.EventArgs());
            }
        }
        /// <summary>
        /// Selection all method
        /// </summary>
        private void SelectAll()
        {
            foreach (LeakGroup group in CFDProject.CurrentCFDProject.LeakGroups)
            {
                group.IsSelected = true;
                group.NotifyPropertyChanged("IsSelected");
            }

            // This is a copy, so later Add and Remove calls in the selection handler never change
            // the project's own LeakGroups list.
            LeakGroupSet = new List<LeakGroup>(CFDProject.CurrentCFDProject.LeakGroups);
            ValueChanged?.Invoke(this, new System.EventArgs());
        }
        #endregion
        #region Constructor and Events
        /// <summary>
        /// The constructor for the selection from the dataheader
        /// </summary>
        public LeakGroupSetSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set the selections
        /// </summary>
        private void selectorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This only runs when the control becomes visible. It brings the IsSelected flags back
            // in line with the stored set.
            if ((bool)e.NewValue == true)
            {
                SetIsSelected();
                // This compares counts, not members. With 3 project groups and 3 stored groups,
                // AllChecked becomes true, which replaces the set with all project groups.
                if (LeakGroupSet != null && LeakGroupSet.Count == CFDProject.CurrentCFDProject.LeakGroups.Count)
                {
                    AllChecked = true;
                }
                ValueChanged?.Invoke(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// On selection change, set the states
        /// </summary>
        private void LeaksListbox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //If the leakgroup set is null, reinitialize
            if (LeakGroupSet == null)
                LeakGroupSet = new List<LeakGroup>();
            //Go through all of the added cases
            foreach (object obj in e.AddedItems)
            {
                LeakGroup lg = obj as LeakGroup;
                // This skips items that are not leak groups and any group already in the set, so
                // the set holds no duplicates.
                if (lg != null && !LeakGroupSet.Contains(lg))
                    LeakGroupSet.Add(lg);
            }
            //Go through all of the removed items
            foreach (object obj in e.RemovedItems)
            {
                LeakGroup lg = obj as LeakGroup;
                if (lg != null && LeakGroupSet.Contains(lg))
                    LeakGroupSet.Remove(lg);
            }
            // Flags are refreshed after the set is edited, so they mirror its final state.
            SetIsSelected();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DataContext");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LeakGroupSet");
            ValueChanged?.Invoke(this, new System.EventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValueChanged;
        #endregion

        /// <summary>
        /// Event fired for clearing selection
        /// </summary>
        private void buttonClearSelection_Click(object sender, RoutedEventArgs e)
        {
            if (AllChecked)
                checkBox_AllLeaks.IsChecked = false;
            ClearSelection();
        }
        #region Methods

        /// <summary>
        /// Set the is selected methods
        /// </summary>
        private void SetIsSelected()
        {
            //Get selected leakgroups
            List<LeakGroup> leakgroup_select = new List<LeakGroup>();
            if (LeakGroupSet != null)
                leakgroup_select.AddRange(LeakGroupSet);

            // With a null or empty set, every project group ends up unselected.
            List<LeakGroup> leakgroup_notselect = CFDProject.CurrentCFDProject.LeakGroups.Except(leakgroup_select).ToList();
            leakgroup_select.ForEach(m => m.IsSelected = true);
            leakgroup_notselect.ForEach(m => m.IsSelected = false);
            // Every group is notified once, after both passes, so bound views never see a
            // half-updated state.
            CFDProject.CurrentCFDProject.LeakGroups.ToList().ForEach(m => m.NotifyPropertyChanged("IsSelected"));
        }

        /// <summary>
        /// Method for clearing selection
        /// </summary>
        private void ClearSelection()
        {
            //Go through the leakgroups
            if (LeakGroupSet != null)
            {
                foreach (LeakGroup group in CFDProject.CurrentCFDProject.LeakGroups)
                {
                    group.IsSelected = false;
                    group.NotifyPropertyChanged("IsSelected");
                }
            }
            // Clearing the list box raises SelectionChanged, which edits the current set. The set
            // is then replaced with a fresh empty list.
            LeaksListbox.SelectedItems.Clear();
            LeakGroupSet = new List<LeakGroup>();
            ValueChanged?.Invoke(this, new System.EventArgs());
        }
        #endregion
    }

}
