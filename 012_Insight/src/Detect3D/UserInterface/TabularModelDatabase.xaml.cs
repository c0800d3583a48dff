/*
 * Lets the user browse flame detector models in two tabs, a manufacturer database and a user
 * database, and preview, export, import, delete, check or pick one. Collections and default
 * selections are filled before InitializeComponent, so the XAML bindings find them on load;
 * afterwards the tab state decides which selection SelectedModel returns. The manufacturer list is
 * grouped through its default collection view, which a combo box regroups and which is ungrouped
 * on close. Opening, closing and selection are logged through RecordFOVUsage, and choosing a model
 * raises ModelSelected.
 */
using Insight;
using Insight.Export;
using Insight.Maths;
using Insight.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for TabularModelDatabase.xaml
    /// </summary>
    public partial class TabularModelDatabase : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Stays null when the manufacturer list is empty, which turns off regrouping and the
        /// cleanup on close.
        /// </summary>
        private CollectionView view;

        private Detect3D.FireMapping.FlameDetectorModel selectedUserModel;
        public Detect3D.FireMapping.FlameDetectorModel SelectedUserModel
        {
            get { return selectedUserModel; }
            set
            {
                selectedUserModel = value;
                PropertyChanged.RaiseFromUI(this, "SelectedUserModel");
            }
        }
        public Detect3D.FireMapping.FlameDetectorModel SelectedManufacturerModel { get; set; }
        /// <summary>
        /// Follows the active tab: the manufacturer selection when that tab is selected, otherwise
        /// the user selection. It can be null when the active list has no selection.
        /// </summary>
        public Detect3D.FireMapping.FlameDetectorModel SelectedModel
        {
            get
            {
                if (!this.UsesManufacturerModel)
                {
                    return this.SelectedUserModel;
                }
                else
                {
                    return this.SelectedManufacturerModel;
                }
            }
        }

        /// <summary>
        /// Reads the tab's IsSelected, so it only has meaning after InitializeComponent has created
        /// the tabs.
        /// </summary>
        public bool UsesManufacturerModel
        {
            get { return this.tabItem_ManufacturerDB.IsSelected; }
        }

        /// <summary>
        /// Set once in the constructor from showSelectButton, which is Collapsed by default.
        /// </summary>
        public Visibility SelectButtonVisibility { get; set; }

        public event EventHandler<SelectedModelArgs> ModelSelected;

        public ObservableCollection<FireMapping.FlameDetectorModel> ManufacturerModels { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Manufacturer models are copied into an observable collection with the first one
        /// preselected; the user database's first model is preselected the same way when there is
        /// one.
        /// </summary>
        public TabularModelDatabase(bool showSelectButton = false)
        {
            Detect3D.Detect3DAppSetup.Singleton.RecordFOVUsage("DATABASE OPENED");
            this.ManufacturerModels = new ObservableCollection<FireMapping.FlameDetectorModel>();
            if (Detect3D.Detect3DAppSetup.Singleton.ManufacturerDatabase != null && Detect3D.Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.Count > 0)
            {
                foreach (var m in Detect3D.Detect3DAppSetup.Singleton.ManufacturerDatabase.Models)
                {
                    this.ManufacturerModels.Add(m);
                }
                this.SelectedManufacturerModel = this.ManufacturerModels[0];
                this.PropertyChanged.RaiseFromUI(this, "SelectedManufacturerModel");
            }
            this.PropertyChanged.RaiseFromUI(this, "ManufacturerModels");
            if (Detect3D.Detect3DAppSetup.Singleton.UserDatabase.Models != null && Detect3D.Detect3DAppSetup.Singleton.UserDatabase.Models.Count > 0)
            {
                SelectedUserModel = Detect3D.Detect3DAppSetup.Singleton.UserDatabase.Models[0];
                PropertyChanged.RaiseFromUI(this, "SelectedUserModel");
            }

            this.SelectButtonVisibility = showSelectButton ? Visibility.Visible : Visibility.Collapsed;
            this.PropertyChanged.RaiseFromUI(this, "SelectButtonVisibility");

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;

            // With no manufacturer data, the manufacturer tab is hidden and the user tab selected,
            // so UsesManufacturerModel reads false.
            if (Detect3D.Detect3DAppSetup.Singleton.ManufacturerDatabase == null ||
                Detect3D.Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.Count == 0)
            {
                this.tabItem_ManufacturerDB.Visibility = Visibility.Collapsed;
                this.tabItem_UserDB.IsSelected = true;
            }

            // Grouping by Manufacturer is added only when the bound list has items. The view is
            // the default view of the ItemsSource, which WPF shares with every control bound to
            // the same collection.
            if (this.manufacturerListView.Items.Count > 0)
            {
                this.view = (CollectionView)CollectionViewSource.GetDefaultView(this.manufacturerListView.ItemsSource);
                PropertyGroupDescription groupDescription = new PropertyGroupDescription("Manufacturer");
                this.view.GroupDescriptions.Add(groupDescription);
            }

            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + Insight.InsightProductSettings.Icon[Insight.InsightAppSetup.ThisProduct]));
        }

        #endregion


        #region Event handlers

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// One selected model gets a warning with its name, several get a count, and with nothing
        /// selected no dialog appears. Removal happens only after OK.
        /// </summary>
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            List<FireMapping.FlameDetectorModel> toDelete = this.GetSelectedModels();

            if (toDelete.Count == 1)
            {
                if (System.Windows.MessageBox.Show("This will cause \"" + this.SelectedUserModel.Name + "\" to be unavailable in future projects. Continue?",
                    "Delete Detector Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    Project.Current.FireProject.RemoveFromUserDatabase(toDelete);
                }
            }
            else if (toDelete.Count > 1)
            {
                if (System.Windows.MessageBox.Show("This will cause the " + toDelete.Count.ToString() + " selected models to be unavailable in future projects. Continue?",
                    "Delete Detectors Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    Project.Current.FireProject.RemoveFromUserDatabase(toDelete);
                }
            }
        }

        /// <summary>
        /// Previews the selection of the active tab; a null selection does nothing.
        /// </summary>
        private void buttonView_Click(object sender, RoutedEventArgs e)
        {
            if (this.UsesManufacturerModel)
            {
                if (this.SelectedManufacturerModel != null)
                {
                    this.SelectedManufacturerModel.Preview();
                }
            }
            else
            {
                if (this.SelectedUserModel != null)
                {
                    this.SelectedUserModel.Preview();
                }
            }
        }

        /// <summary>
        /// Requires a user selection first. A single model is serialized on its own, while several
        /// are wrapped in one FlameDetectorModelDatabase and serialized together.
        /// </summary>
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedUserModel == null)
            {
                InsightApp.IssueInfo("Please select a model to export.", "Model Required");
                return;
            }

            List<FireMapping.FlameDetectorModel> toExport = this.GetSelectedModels();

            if (toExport.Count == 1)
            {
                toExport[0].SerializeXML(null);
            }
            else if (toExport.Count > 1)
            {
                Export.XmlSerialize(new FireMapping.FlameDetectorModelDatabase(toExport), false);
            }
        }

        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            Project.Current.FireProject.ImportFlameDetector(null);
        }

        /// <summary>
        /// Collects only the user list's selected items, and only while that list is visible, so
        /// the manufacturer tab never contributes.
        /// </summary>
        private List<Detect3D.FireMapping.FlameDetectorModel> GetSelectedModels()
        {
            List<Detect3D.FireMapping.FlameDetectorModel> models = new List<Detect3D.FireMapping.FlameDetectorModel>();

            if (this.userListView.Visibility == Visibility.Visible)
            {
                foreach (var item in this.userListView.SelectedItems)
                {
                    models.Add(item as Detect3D.FireMapping.FlameDetectorModel);
                }
            }

            return models;
        }

        /// <summary>
        /// Logs the close to pair with the record made on opening. It then removes the grouping and
        /// refreshes, so the shared default view is not left grouped for other bindings.
        /// </summary>
        private void ModelDatabaseWindow_Closing_1(object sender, CancelEventArgs e)
        {
            Detect3D.Detect3DAppSetup.Singleton.RecordFOVUsage("DATABASE CLOSED");
            Application.Current.MainWindow.Activate();
            if (this.view != null)
            {
                this.view.GroupDescriptions.Clear();
                this.view.Refresh();
            }
        }

        #endregion

        #region Event invokers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// A tab change can change which selection SelectedModel returns, so bindings are told to
        /// re-read it.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.PropertyChanged.RaiseFromUI(this, "SelectedModel");
        }

        /// <summary>
        /// Three checks run in order: no flame detectors, none whose model ID appears in the
        /// manufacturer database, then CheckModels(false). A success message appears only when
        /// CheckModels returns true.
        /// </summary>
        private void buttonCheck_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.FireProject.FlameDetectors.Count == 0)
            {
                Insight.InsightApp.IssueInfo("There are no flame detectors to check in the current project.", "Comparison Result");
                return;
            }

            if (!Project.Current.FireProject.FlameDetectors.Any(d => Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.Any(m => m.ID == d.Model.ID)))
            {
                Insight.InsightApp.IssueInfo("Flame detectors in this project do not use live manufacturers' data.", "Comparison Result");
                return;
            }

            if (Project.Current.FireProject.CheckModels(false))
            {
                Insight.InsightApp.IssueInfo("Flame detectors in this project are up to date with the current manufacturers' data.", "Comparison Result");
            }
        }

        /// <summary>
        /// Combo index 0 groups by Manufacturer and 1 by Fire; other indices keep the current
        /// grouping. It overwrites slot 0, the single description added in the constructor, and
        /// refreshes to apply it.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.view == null)
            {
                return;
            }

            int t = (sender as ComboBox).SelectedIndex;

            if (t == 0)
            {
                this.view.GroupDescriptions[0] = new PropertyGroupDescription("Manufacturer");
            }
            else if (t == 1)
            {
                this.view.GroupDescriptions[0] = new PropertyGroupDescription("Fire");
            }

            this.view.Refresh();
        }

        /// <summary>
        /// Subscribers receive the active tab's SelectedModel; with none subscribed the event is
        /// skipped, but usage is still recorded before the window closes.
        /// </summary>
        private void buttonSelect_Click(object sender, RoutedEventArgs e)
        {
            ModelSelected?.Invoke(this, new SelectedModelArgs(this.SelectedModel));
            Detect3DAppSetup.Singleton.RecordFOVUsage("SELECTED", this.SelectedModel, true);
            this.Close();
            System.Windows.Application.Current.MainWindow.Activate();
        }
    }

    /// <summary>
    /// Carries the model chosen in the database window to ModelSelected handlers.
    /// </summary>
    public class SelectedModelArgs : EventArgs
    {
        public FireMapping.FlameDetectorModel SelectedModel { get; set; }

        public SelectedModelArgs(FireMapping.FlameDetectorModel model)
        {
            this.SelectedModel = model;
        }
    }
}
