using System;
using System.Collections.Generic;
using System.Linq;
using Insight.CFD.PostProcessing;

namespace Insight.CFD.UserInterface {

    public partial class MonitorGroupSetSelector : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Data access just as with the reqular DataContext.  This property expects a List of MonitorGroup objects.
        /// </summary>
        public List<MonitorGroup> MonitorGroupSet
        {
            get { return DataContext as List<MonitorGroup>; }
            set
            {
                DataContext = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DataContext");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MonitorGroupSet");
            }
        }

        private bool allChecked = false;
        /// <summary>
        /// If this control is binded to a CheckBox, it will Check All Items when true and Uncheck All Items when false.
        /// </summary>
        public bool AllChecked
        {
            get { return allChecked; }
            set
            {
                allChecked = value;
                if (allChecked) SelectAll();
                else ClearSelection();
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AllChecked");
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        public MonitorGroupSetSelector()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Reset the AllChecked property whenever this gets to be visible.
        /// </summary>
        private void selectorUC_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue)
            {
                SetIsSelected();
                if (MonitorGroupSet != null && MonitorGroupSet.Count == CFDProject.CurrentCFDProject.MonitorGroups.Count)
                    AllChecked = true;
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Listen for new added or removed selections; overwrite entire list of selections whenever there are changes.
        /// </summary>
        private void monitorsListbox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (MonitorGroupSet == null) MonitorGroupSet = new List<MonitorGroup>();
            List<MonitorGroup> groups = new List<MonitorGroup>();
            if (MonitorGroupSet != null)
                groups.AddRange(MonitorGroupSet);

            MonitorGroup mg;
            foreach (var item in e.AddedItems)
            {
                mg = item as MonitorGroup;
                if (mg != null && !groups.Contains(mg)) groups.Add(mg);
            }

            foreach (var item in e.RemovedItems)
            {
                mg = item as MonitorGroup;
                if (mg != null && groups.Contains(mg)) groups.Remove(mg);
            }

            MonitorGroupSet = new List<MonitorGroup>(groups);

            SetIsSelected();

            ValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Sets the required notifications for WPF binding.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event raised when the value of the selection changes and this can provide the latest value to the subscriber
        /// </summary>
        public event EventHandler ValueChanged;



        /// <summary>
        /// And unchecks the AllChecked property if needed
        /// </summary>
        private void buttonClearSelection_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (AllChecked) checkBox_AllMonitors.IsChecked = false;
            ClearSelection();
        }

        /// <summary>
        /// Checks the current MonitorGroups that are selected here to see if this should say that they are Selected.
        /// </summary>
        private void SetIsSelected()
        {
            List<MonitorGroup> selected = new List<MonitorGroup>();
            if (MonitorGroupSet != null)
                selected.AddRange(MonitorGroupSet);
            var unselected = CFDProject.CurrentCFDProject.MonitorGroups.Except(selected).ToList();

            selected.ForEach(m => m.IsSelected = true);
            unselected.ForEach(m => m.IsSelected = false);
            CFDProject.CurrentCFDProject.MonitorGroups.ToList().ForEach(m => m.NotifyPropertyChanged("IsSelected"));
        }

        /// <summary>
        /// Selects all items in the monitorsListBox and populates the DataContext with everything.
        /// </summary>
        private void SelectAll()
        {
            foreach (var item in CFDProject.CurrentCFDProject.MonitorGroups)
            {
                item.IsSelected = true;
                item.NotifyPropertyChanged("IsSelected");
            }

            MonitorGroupSet = new List<MonitorGroup>(CFDProject.CurrentCFDProject.MonitorGroups);
            ValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Unselect all selected items in the monitorsListBox and clears the DataContext value.
        /// </summary>
        private void ClearSelection()
        {
            if (MonitorGroupSet != null)
            {
                foreach (var item in CFDProject.CurrentCFDProject.MonitorGroups)
                {
                    item.IsSelected = false;
                    item.NotifyPropertyChanged("IsSelected");
                }
            }
            monitorsListbox.SelectedItems.Clear();
            MonitorGroupSet = new List<MonitorGroup>();
            ValueChanged?.Invoke(this, new EventArgs());
        }
    }

}
