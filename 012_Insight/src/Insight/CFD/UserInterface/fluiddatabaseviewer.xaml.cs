/*
 * Shows fluids from two standard libraries and from the current project's fluid database in three
 * list views, all narrowed by one search box and ordered by one sort combo box. The constructor
 * fetches each list's default CollectionView and attaches FluidFilter. Whenever the project's
 * fluid collection changes, the window raises a change for CopyOfProjectFluids and attaches the
 * filter again. Delete splits the selected project fluids into those still referenced by a
 * simulation, an inflow or another fluid, which are only reported, and unreferenced ones, which
 * are removed after a yes/no prompt. Closing detaches the collection handler and strips sorts and
 * filters from the views, and selection changes raise SelectionChanged so a host can read
 * SelectedFluid.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for FluidDatabaseViewer.xaml
    /// </summary>
    public partial class FluidDatabaseViewer : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Setting this notifies bindings and then raises SelectionChanged, so a listener that
        /// reads SelectedFluid already sees the new value.
        /// </summary>
        public Fluid SelectedDIPPRFluid
        {
            get { return selectedDIPPRFluid; }
            set { selectedDIPPRFluid = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedDIPPRFluid"); SelectionChanged?.Invoke(this, null); }
        }
        public Fluid SelectedDIPPRLiquid
        {
            get { return selectedDIPPRLiquid; }
            set { selectedDIPPRLiquid = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedDIPPRLiquid"); SelectionChanged?.Invoke(this, null); }
        }
        /// <summary>
        /// Rebuilt from the project list view's SelectedItems on every read, so it is never null
        /// and is empty when nothing is selected; an item that is not a Fluid ends up as a null
        /// entry.
        /// </summary>
        public List<Fluid> SelectedProjectFluids
        {
            get
            {
                List<Fluid> selectedProjectFluids = new List<Fluid>();
                foreach (object item in listView_Project.SelectedItems)
                {
                    selectedProjectFluids.Add(item as Fluid);
                }
                return selectedProjectFluids;
            }
        }
        /// <summary>
        /// Each read returns a new ObservableCollection filled from the library list, so adding to
        /// or removing from the returned collection leaves the database list unchanged.
        /// </summary>
        public ObservableCollection<Fluid> CopyOfDIPPRFluids
        {
            get { return new ObservableCollection<Fluid>(FluidDatabase.StandardFluids.Fluids); }
        }
        public ObservableCollection<Fluid> CopyOfDIPPRLiquids
        {
            get { return new ObservableCollection<Fluid>(FluidDatabase.StandardLiquids.Fluids); }
        }
        public ObservableCollection<Fluid> CopyOfProjectFluids
        {
            get { return new ObservableCollection<Fluid>(CFDProject.CurrentCFDProject.FluidDatabase.Fluids); }
        }
        /// <summary>
        /// The choice follows the open tab: the standard fluids tab, then the liquids tab,
        /// otherwise the first selected project fluid, or null when the project tab has no
        /// selection.
        /// </summary>
        public Fluid SelectedFluid
        {
            get
            {
                if (tabItem_DIPPR.IsSelected)
                {
                    return SelectedDIPPRFluid;
                }
                else if (tabItem_DIPPR_liquids.IsSelected)
                {
                    return SelectedDIPPRLiquid;
                }
                else if (SelectedProjectFluids != null && SelectedProjectFluids.Count > 0)
                {
                    return SelectedProjectFluids.First();
                }
                else
                {
                    return null;
                }
            }
        }

        private Fluid selectedDIPPRFluid;
        private Fluid selectedDIPPRLiquid;
        private List<Fluid> selectedProjectFluids = new List<Fluid>();
        /// <summary>
        /// These views receive the shared filter and sort descriptions; each can still be null if a
        /// handler fires before the constructor has assigned it.
        /// </summary>
        private CollectionView DIPPRView;
        private CollectionView DIPPRLiquidsView;
        private CollectionView ProjectView;
        public FluidDatabaseViewer(bool showSelectButton = false)
        {
            // This subscription is undone in FluidsDatabaseWindow_Closing, so the project
            // collection does not keep calling into a closed window.
            CFDProject.CurrentCFDProject.FluidDatabase.Fluids.CollectionChanged += Fluids_CollectionChanged;
            // DataContext is set before InitializeComponent so bindings created while loading the
            // XAML already resolve against this window.
            DataContext = this;
            InitializeComponent();

            Owner = Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[Insight.InsightAppSetup.ThisProduct]));

            // This needs ItemsSource, which is only available after InitializeComponent; the one
            // FluidFilter method serves all three views.
            DIPPRView = (CollectionView)CollectionViewSource.GetDefaultView(listView_DIPPR.ItemsSource);
            DIPPRView.Filter = FluidFilter;
            DIPPRLiquidsView = (CollectionView)CollectionViewSource.GetDefaultView(listView_DIPPR_liquids.ItemsSource);
            DIPPRLiquidsView.Filter = FluidFilter;
            ProjectView = (CollectionView)CollectionViewSource.GetDefaultView(listView_Project.ItemsSource);
            ProjectView.Filter = FluidFilter;
        }
        /// <summary>
        /// Raising CopyOfProjectFluids can replace the project list's ItemsSource with a fresh
        /// copy, whose default view has no filter yet, so the view is fetched again and FluidFilter
        /// is attached to it.
        /// </summary>
        private void Fluids_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyOfProjectFluids");
            ProjectView = (CollectionView)CollectionViewSource.GetDefaultView(listView_Project.ItemsSource);
            ProjectView.Filter = FluidFilter;
        }
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Each selected fluid is tested against simulations, then inflows, then other database
        /// fluids, and the first match marks it as dependent. For example, selecting A, used by a
        /// simulation, and B, used nowhere, reports A and then asks to confirm deleting B.
        /// </summary>
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedProjectFluids != null && SelectedProjectFluids.Count > 0)
            {
                List<Fluid> dependentFluids = new List<Fluid>();
                List<Fluid> exclusiveFluids = new List<Fluid>();
                foreach (Fluid fluid in SelectedProjectFluids)
                {
                    // Test if the fluid is being used by a simulation in the project
                    if (CFDProject.CurrentCFDProject.AllSimulations.Any(wrapper => wrapper.Simulation != null && wrapper.Simulation.Settings != null && wrapper.Simulation.Settings.Fluid.Contains(fluid)))
                    {
                        dependentFluids.Add(fluid);
                    }
                    // Test if the fluid is being used in an inflow in the project
                    else if (CFDProject.CurrentCFDProject.Inflows.Any(inf => inf.GetAllFluids(true).Any(f => f.Equals(fluid))))
                    {
                        dependentFluids.Add(fluid);
                    }
                    // Test if the fluid is being used in another fluid in the database
                    else if (CFDProject.CurrentCFDProject.FluidDatabase.Fluids.Any(f => f != fluid && f.Contains(fluid)))
                    {
                        dependentFluids.Add(fluid);
                    }
                    // Finally, add the fluid to the exclusive list
                    else
                    {
                        exclusiveFluids.Add(fluid);
                    }
                }

                string message;
                if (dependentFluids.Count > 0)
                {
                    // Here we can alert the user that can't delete these fluids
                    message = "";
                    for (int i = 0; i < dependentFluids.Count; i++)
                    {
                        // Names are joined with ", " and the trailing separator is trimmed, so
                        // Water and Air give "Water, Air".
                        message += dependentFluids[i].Name + ", ";
                    }
                    message = message.TrimEnd(' ', ',');
                    Insight.InsightApp.IssueInfo(message + " are referenced in other fluids, so they cannot be deleted from the project.", "Delete Fluids");
                }

                message = "";
                if (exclusiveFluids.Count > 0)
                {
                    // Here we can alert the user that they're deleting a fluid
                    for (int i = 0; i < exclusiveFluids.Count; i++)
                    {
                        message += exclusiveFluids[i].Name + ", ";
                    }
                    message = message.TrimEnd(' ', ',');
                    // Fluids are removed from the live project collection only on Yes, and each
                    // removal fires Fluids_CollectionChanged.
                    if (Insight.InsightApp.IssueYesNoWarning("Are you sure you want to delete " + message + " from the project?", "Delete Fluid Confirmation") == MessageBoxResult.Yes)
                    {
                        // do deletion
                        foreach (Fluid fluid in exclusiveFluids)
                        {
                            CFDProject.CurrentCFDProject.FluidDatabase.Fluids.Remove(fluid);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Default views belong to the source collection and not to this window, so their sorts and
        /// filters are cleared here along with the event subscription.
        /// </summary>
        private void FluidsDatabaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Restore focus to the main window
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
            // Clean up event listeners
            CFDProject.CurrentCFDProject.FluidDatabase.Fluids.CollectionChanged -= Fluids_CollectionChanged;
            // Clean up CollectionViews
            if (DIPPRView != null)
            {
                DIPPRView.SortDescriptions.Clear();
                DIPPRView.Filter = null;
            }
            if (DIPPRLiquidsView != null)
            {
                DIPPRLiquidsView.SortDescriptions.Clear();
                DIPPRLiquidsView.Filter = null;
            }
            if (ProjectView != null)
            {
                ProjectView.SortDescriptions.Clear();
                ProjectView.Filter = null;
            }
        }
        /// <summary>
        /// The Tag of the chosen ComboBoxItem names the property to sort by, and an empty tag
        /// leaves all three lists unsorted. The same ascending sort goes to every view that exists
        /// yet.
        /// </summary>
        private void ComboBoxSorting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string property = (e.AddedItems[0] as ComboBoxItem).Tag.ToString();
            if (DIPPRView != null)
            {
                DIPPRView.SortDescriptions.Clear();
                if (!string.IsNullOrEmpty(property))
                {
                    DIPPRView.SortDescriptions.Add(new SortDescription(property, ListSortDirection.Ascending));
                }
            }
            if (DIPPRLiquidsView != null)
            {
                DIPPRLiquidsView.SortDescriptions.Clear();
                if (!string.IsNullOrEmpty(property))
                {
                    DIPPRLiquidsView.SortDescriptions.Add(new SortDescription(property, ListSortDirection.Ascending));
                }
            }
            if (ProjectView != null)
            {
                ProjectView.SortDescriptions.Clear();
                if (!string.IsNullOrEmpty(property))
                {
                    ProjectView.SortDescriptions.Add(new SortDescription(property, ListSortDirection.Ascending));
                }
            }
        }
        /// <summary>
        /// An empty, unfocused box shows a gray "Search" placeholder. Setting that text re-enters
        /// this handler, and because the text is then "Search" it stays gray. Every change
        /// refreshes the views so that FluidFilter runs again.
        /// </summary>
        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchTextBox.Text) && !searchTextBox.IsFocused)
            {
                searchTextBox.Foreground = new SolidColorBrush(Colors.Gray);
                searchTextBox.Text = "Search";
            }
            else if (searchTextBox.Text != "Search")
            {
                searchTextBox.Foreground = new SolidColorBrush(Colors.Black);
            }
            if (DIPPRView != null)
            {
                DIPPRView.Refresh();
            }
            if (DIPPRLiquidsView != null)
            {
                DIPPRLiquidsView.Refresh();
            }
            if (ProjectView != null)
            {
                ProjectView.Refresh();
            }
        }
        /// <summary>
        /// An empty box or the placeholder lets everything through. Otherwise the match is a
        /// case-insensitive substring test on Name or Formula, so "wat" matches "Water".
        /// </summary>
        private bool FluidFilter(object item)
        {
            if (string.IsNullOrEmpty(searchTextBox.Text) || searchTextBox.Text == "Search")
            {
                return true;
            }
            else
            {
                Fluid fluid = item as Fluid;
                return fluid.Name.ToLower().Contains(searchTextBox.Text.ToLower()) || fluid.Formula.ToLower().Contains(searchTextBox.Text.ToLower());
            }
        }

        private void buttonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged, which brings the placeholder back if the box
            // is not focused.
            searchTextBox.Text = "";
        }

        /// <summary>
        /// Focusing the box removes the placeholder so typing starts from an empty box.
        /// </summary>
        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (searchTextBox.Text == "Search")
                searchTextBox.Text = "";
        }
        /// <summary>
        /// This is raised with null event arguments on tab changes and when either standard-library
        /// selection is set.
        /// </summary>
        internal event EventHandler SelectionChanged;
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, null);
        }
        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            CFDProject.CurrentCFDProject.ImportFluidDatabase(null);
        }
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            // With no project fluids selected the whole project database is exported; otherwise a
            // new FluidDatabase built from the selection is exported.
            CFDProject.CurrentCFDProject.ExportFluidDatabase(SelectedProjectFluids.Count == 0 ? CFDProject.CurrentCFDProject.FluidDatabase : new FluidDatabase(SelectedProjectFluids));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
