/*
 * A window for sorting the current project's inflows into leak groups. SelectedGroup decides which
 * inflows the Leaks list shows: SetSelectableLeaks keeps the inflows whose Group equals it, so a
 * null group lists the ungrouped inflows. Selecting rows copies them into SelectedLeaks and shows
 * only those inflows in the scene. Every regrouping path ends in SetSelectedLeaksGroup, which
 * rewrites each selected inflow's Group, rebuilds the list and raises AssociatedLeaks changes on
 * the affected groups. The window subscribes to ProjectChanged when it is built and unsubscribes
 * when it closes.
 */
using Insight.Common;
using InFlux.ViewModels;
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
    /// Interaction logic for LeakGroupManager.xaml
    /// </summary>
    public partial class LeakGroupManager : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Null means no group is chosen, which makes the list show inflows that belong to no
        /// group.
        /// </summary>
        private LeakGroup selectedGroup = null;
        public LeakGroup SelectedGroup
        {
            get { return selectedGroup; }
            set
            {
                // The steps run in order: notify, rebuild the list, then adjust visibility.
                // Visibility is only changed for a non-null group, so clearing the group leaves
                // the scene as it was.
                selectedGroup = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedGroup");

                SetSelectableLeaks();

                if (selectedGroup != null)
                {
                    // Hides every inflow outside the group before showing the group's own, so only
                    // the group's inflows stay visible.
                    Inflow.SetVisibility(CFDProject.CurrentCFDProject.AllInflows.Except(selectedGroup.AssociatedLeaks).ToList(), false);
                    Inflow.SetVisibility(selectedGroup.AssociatedLeaks, true);
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by SetSelectableLeaks rather than edited, so the setter's
        /// notification is what refreshes the bound list.
        /// </summary>
        private ObservableCollection<Inflow> leaks = null;
        public ObservableCollection<Inflow> Leaks
        {
            get { return leaks; }
            set
            {
                leaks = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Leaks");
            }
        }

        /// <summary>
        /// Starts empty rather than null, so SetSelectedLeaksGroup can read Count before the user
        /// has selected anything.
        /// </summary>
        private ObservableCollection<Inflow> selectedLeaks = new ObservableCollection<Inflow>();
        public ObservableCollection<Inflow> SelectedLeaks
        {
            get { return selectedLeaks; }
            set
            {
                selectedLeaks = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedLeaks");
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

        public LeakGroupManager()
        {
            InitializeComponent();
            // Binding the window to itself lets the XAML bind directly to these properties.
            DataContext = this;
            Owner = System.Windows.Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            // SelectedGroup is still null here, so the first list holds the ungrouped inflows.
            SetSelectableLeaks();

            // The event source keeps a reference to this window until Window_Closing removes the
            // handler.
            AppViewModel.Current.ProjectChanged += Current_ProjectChanged;
        }

        private void Current_ProjectChanged(object sender, EventArgs e)
        {
            LeakGroup.NullGroup.NotifyPropertyChanged("Leaks");
        }

        private void addGroup_Click(object sender, RoutedEventArgs e)
        {
            // The proposed name is the group count plus one, as two digits: with three groups it
            // is "Group 04", made unique against the existing names in case that name is taken.
            var newGroup = new LeakGroup(Utilities.MakeNameUnique("Group " + (CFDProject.CurrentCFDProject.LeakGroups.Count + 1).ToString("00"),
                CFDProject.CurrentCFDProject.LeakGroups.Select(g => g.Name).ToList(), true),
                Utilities.GetRandomColor(ColorScheme.Bright, 128));
            CFDProject.CurrentCFDProject.LeakGroups.Add(newGroup);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
        }
        
        private void addSelectedToGroup_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedLeaksGroup(SelectedGroup);
        }

        private void removeSelectedFromGroup_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedLeaksGroup(null);
        }

        private void clearSelection_Click(object sender, RoutedEventArgs e)
        {
            listboxLeaks.UnselectAll();
        }

        private void removeSelected_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedGroup != null)
            {
                // The group is only deselected if the project's list no longer holds it after
                // Remove.
                SelectedGroup.Remove(null);
                if (!CFDProject.CurrentCFDProject.LeakGroups.Contains(SelectedGroup))
                    SelectedGroup = null;
            }
        }

        private void SetSelectableLeaks()
        {
            // An inflow is kept when its Group is the same as SelectedGroup, including both being
            // null.
            Leaks = new ObservableCollection<Inflow>(CFDProject.CurrentCFDProject.AllInflows.Where(m => m.Group == SelectedGroup));
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The field is replaced directly, bypassing the setter, so the raise at the end is the
            // only notification.
            selectedLeaks = new ObservableCollection<Inflow>();
            if (listboxLeaks != null)
            {
                foreach (var obj in listboxLeaks.SelectedItems)
                    selectedLeaks.Add(obj as Inflow);
            }

            // Hides all other inflows first, leaving just the selection visible.
            Inflow.SetVisibility(CFDProject.CurrentCFDProject.AllInflows.Except(selectedLeaks).ToList(), false);
            Inflow.SetVisibility(selectedLeaks.ToList(), true);

            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedLeaks");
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
            SetSelectedLeaksGroup(obj as LeakGroup);
        }

        private void ClearGroup(object obj)
        {
            SetSelectedLeaksGroup(null);
        }

        /// <summary>
        /// A selected value that is not a LeakGroup becomes null, which detaches the selected
        /// inflows from any group.
        /// </summary>
        private void listboxAssignToGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSelectedLeaksGroup((sender as ListBox).SelectedValue as LeakGroup);
        }
        
        private void setGroupToNull_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedLeaksGroup(null);
        }

        private void SetSelectedLeaksGroup(LeakGroup group)
        {
            // The old group is read from the first selected inflow and must be captured before the
            // loop overwrites Group.
            LeakGroup oldGroup = null;
            if (SelectedLeaks != null)
            {
                if (SelectedLeaks.Count > 0)
                    oldGroup = SelectedLeaks[0].Group;
                // Runs over a copy of the collection.
                SelectedLeaks.ToList().ForEach(m => m.Group = group);
            }
            // Rebuilding makes moved inflows leave the list: with group A shown, inflows moved to
            // B drop out.
            SetSelectableLeaks();
            if (oldGroup != null)
                oldGroup.NotifyPropertyChanged("AssociatedLeaks");
            if (group != null)
                group.NotifyPropertyChanged("AssociatedLeaks");
            // NullGroup is notified on every call, whatever the old and new groups were.
            LeakGroup.NullGroup.NotifyPropertyChanged("AssociatedLeaks");
        }
    }
}
