/*
 * A window for sorting the current project's monitors into monitor groups. SelectedGroup decides
 * which monitors the Monitors list shows: SetSelectableMonitors keeps those whose Group equals it,
 * so a null group lists the ungrouped monitors. Selecting rows copies them into SelectedMonitors
 * and shows only those monitors. Every regrouping path ends in SetSelectedMonitorsGroup, which
 * rewrites each selected monitor's Group, rebuilds the list and raises Monitors changes on the
 * affected groups. Adding or removing a group also calls MonitorGroup.UpdateActiveWindows, and
 * ProjectChanged is subscribed on construction and removed when the window closes.
 */
using Insight.Common;
using InFlux.ViewModels;
using Insight.CFD.PostProcessing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for MonitorGroupManager.xaml
    /// </summary>
    public partial class MonitorGroupManager : Window, INotifyPropertyChanged
    {
        private MonitorGroup selectedGroup = null;
        public MonitorGroup SelectedGroup
        {
            get { return selectedGroup; }
            set
            {
                // Changing the group only notifies and rebuilds the list; scene visibility is not
                // touched here.
                selectedGroup = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedGroup");

                SetSelectableMonitors();
            }
        }

        /// <summary>
        /// Replaced as a whole by SetSelectableMonitors, so the setter's notification is what
        /// refreshes the bound list.
        /// </summary>
        private ObservableCollection<Monitor> monitors = null;
        public ObservableCollection<Monitor> Monitors
        {
            get { return monitors; }
            set
            {
                monitors = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Monitors");
            }
        }

        /// <summary>
        /// Starts empty rather than null, so SetSelectedMonitorsGroup can read Count before
        /// anything is selected.
        /// </summary>
        private ObservableCollection<Monitor> selectedMonitors = new ObservableCollection<Monitor>();
        public ObservableCollection<Monitor> SelectedMonitors
        {
            get { return selectedMonitors; }
            set
            {
                selectedMonitors = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedMonitors");
            }
        }
                
        /// <summary>
        /// Each read builds a new DelegateCommand that passes its parameter to SetGroup.
        /// </summary>
        [Browsable(false)]
        public ICommand SetGroupCommand
        {
            get
            {
                return new DelegateCommand(SetGroup);
            }
        }
        
        public MonitorGroupManager()
        {
            InitializeComponent();
            // Binding the window to itself lets the XAML bind directly to these properties.
            DataContext = this;
            Owner = System.Windows.Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            // SelectedGroup is still null here, so the first list holds the ungrouped monitors.
            SetSelectableMonitors();

            // The event source keeps a reference to this window until Window_Closing removes the
            // handler.
            AppViewModel.Current.ProjectChanged += Current_ProjectChanged;
        }

        private void Current_ProjectChanged(object sender, EventArgs e)
        {
            MonitorGroup.NullGroup.NotifyPropertyChanged("Monitors");
        }

        private void addGroup_Click(object sender, RoutedEventArgs e)
        {
            // The proposed name is the group count plus one, as two digits: with nine groups it is
            // "Group 10", made unique against the existing names.
            var newGroup = new MonitorGroup(Utilities.MakeNameUnique("Group " + (CFDProject.CurrentCFDProject.MonitorGroups.Count + 1).ToString("00"),
                CFDProject.CurrentCFDProject.MonitorGroups.Select(g => g.Name).ToList(), true),
                Utilities.GetRandomColor(ColorScheme.Bright, 128));
            CFDProject.CurrentCFDProject.MonitorGroups.Add(newGroup);
            // Runs after the group is in the project list; the true flag marks it as added.
            MonitorGroup.UpdateActiveWindows(newGroup, true);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
        }
        
        private void addSelectedToGroup_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedMonitorsGroup(SelectedGroup);
        }

        private void removeSelectedFromGroup_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedMonitorsGroup(null);
        }

        private void clearSelection_Click(object sender, RoutedEventArgs e)
        {
            listboxMonitors.UnselectAll();
        }

        private void removeSelected_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedGroup != null)
            {
                // Only if the project no longer holds the group afterwards is it reported to
                // UpdateActiveWindows and deselected.
                SelectedGroup.Remove(null);
                if (!CFDProject.CurrentCFDProject.MonitorGroups.Contains(SelectedGroup))
                {
                    // Reported while SelectedGroup still refers to the removed group, before it is
                    // cleared on the next line.
                    MonitorGroup.UpdateActiveWindows(SelectedGroup, false);
                    SelectedGroup = null;
                }
            }
        }

        /// <summary>
        /// Internal rather than private, so code outside this class in the same assembly can
        /// trigger a rebuild.
        /// </summary>
        internal void SetSelectableMonitors()
        {
            // A monitor is kept when its Group is the same as SelectedGroup, including both being
            // null.
            Monitors = new ObservableCollection<Monitor>(CFDProject.CurrentCFDProject.AllMonitors.Where(m => m.Group == SelectedGroup));
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The field is replaced directly, bypassing the setter, so the raise at the end is the
            // only notification.
            selectedMonitors = new ObservableCollection<Monitor>();
            if (listboxMonitors != null)
            {
                foreach (var obj in listboxMonitors.SelectedItems)
                    selectedMonitors.Add(obj as Monitor);
            }

            // Hides all other monitors first, leaving just the selection visible.
            Monitor.SetVisibility(CFDProject.CurrentCFDProject.AllMonitors.Except(selectedMonitors).ToList(), false);
            Monitor.SetVisibility(selectedMonitors.ToList(), true);

            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedMonitors");
        }

        private void clearSelectedGroup_Click(object sender, RoutedEventArgs e)
        {
            SelectedGroup = null;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            AppViewModel.Current.ProjectChanged -= Current_ProjectChanged;
            System.Windows.Application.Current.MainWindow.Focus();
            System.Windows.Application.Current.MainWindow.Activate();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetGroup(object obj)
        {
            SetSelectedMonitorsGroup(obj as MonitorGroup);
        }

        private void ClearGroup(object obj)
        {
            SetSelectedMonitorsGroup(null);
        }

        private void listboxAssignToGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selected value that is not a MonitorGroup becomes null, which detaches the
            // selected monitors from any group.
            SetSelectedMonitorsGroup((sender as ListBox).SelectedValue as MonitorGroup);
        }
        
        private void setGroupToNull_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedMonitorsGroup(null);
        }

        private void SetSelectedMonitorsGroup(MonitorGroup group)
        {
            // The old group comes from the first selected monitor and must be read before the loop
            // overwrites Group.
            MonitorGroup oldGroup = null;
            if (SelectedMonitors != null)
            {
                if (SelectedMonitors.Count > 0)
                    oldGroup = SelectedMonitors[0].Group;
                SelectedMonitors.ToList().ForEach(m => m.Group = group);
            }
            // Rebuilding makes moved monitors leave the list: with group A shown, monitors moved
            // to B drop out.
            SetSelectableMonitors();
            if (oldGroup != null)
                oldGroup.NotifyPropertyChanged("Monitors");
            if (group != null)
                group.NotifyPropertyChanged("Monitors");
            // NullGroup is notified on every call, whatever the old and new groups were.
            MonitorGroup.NullGroup.NotifyPropertyChanged("Monitors");
        }
    }
}
