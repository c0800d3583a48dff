/*
 * A WPF form control for adding a monitor region, which keeps a MonitorRegion as the data context
 * of LayoutRoot, along with the MonitorGroup the user chose and a translucent preview colour.
 * CreateNewDataContext swaps in a fresh region built from the previous region's points and angle.
 * It removes the old region's viewport labels and renumbers a trailing number in the name. Reset
 * clears the group and starts from defaults. The group button adds a new group to the current
 * project and selects it. The quick-box handlers hide the add-item preview while that tool is
 * active.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Insight;
using Insight.ViewModels;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common;
using devDept.Geometry;
using Insight.Maths;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddMonitorRegion.xaml
    /// </summary>
    public partial class AddMonitorRegion : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null whenever LayoutRoot's data context is cleared or holds anything other than a
        /// MonitorRegion.
        /// </summary>
        public MonitorRegion MonitorRegion
        {
            get
            {
                return LayoutRoot.DataContext as MonitorRegion;
            }
        }

        /// <summary>
        /// Chartreuse at alpha 120 of 255, so roughly 47% opaque.
        /// </summary>
        System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(120, Colors.Chartreuse.R, Colors.Chartreuse.G, Colors.Chartreuse.B);
        public System.Windows.Media.Color Color
        {
            get { return color; }
            set
            {
                color = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Color");
            }
        }

        MonitorGroup group;
        public MonitorGroup Group
        {
            get { return group; }
            set
            {
                group = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Group");
            }
        }

        public AddMonitorRegion()
        {
            this.InitializeComponent();

            // The region is created only at run time, so the designer never builds one or reaches
            // the viewport.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                CreateNewDataContext();
            }
        }

        internal void Reset()
        {
            // With the context cleared first, CreateNewDataContext sees no region, so it uses the
            // default points and name and removes no labels.
            LayoutRoot.DataContext = null;
            this.Group = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            string name = "";

            // Defaults when there is no previous region: a segment from the origin to (10,0,0)
            // with zero angle.
            LengthPoint3D loc1 = new LengthPoint3D(0, 0, 0), loc2 = new LengthPoint3D(10, 0, 0);
            double rot = 0;
            if (MonitorRegion != null)
            {
                // The old region's preview and monitor labels are taken off the viewport before it
                // is replaced.
                AppViewModel.Viewport.RemoveLabel(MonitorRegion.PreviewLabel, false);
                AppViewModel.Viewport.RemoveLabel(MonitorRegion.MonitorLabel, false);

                name = MonitorRegion.Name;
                loc1 = new LengthPoint3D(MonitorRegion.Point1);
                loc2 = new LengthPoint3D(MonitorRegion.Point2);
                rot = MonitorRegion.Angle;
            }
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new MonitorRegion(loc1, loc2, rot);

            // Only names ending in digits go through AutoIncrementNumberedString. If the result
            // equals the old name, or there are no trailing digits, the region keeps the name its
            // constructor gave it.
            if (Utilities.StringHasNumbersAtEnd(name))
            {
                string newName = Utilities.AutoIncrementNumberedString(name);
                if (newName != name)
                {
                    MonitorRegion.Name = newName;
                }
            }
        }

        private void clearGroupSelection_Click(object sender, RoutedEventArgs e)
        {
            this.Group = null;
        }

        private void createGroup_Click(object sender, RoutedEventArgs e)
        {
            // The candidate name is "Group " plus the group count plus one, padded to two digits;
            // for example, two existing groups give "Group 03". MakeNameUnique then checks it
            // against the existing group names.
            MonitorGroup group = new MonitorGroup(Utilities.MakeNameUnique("Group " + (CFDProject.CurrentCFDProject.MonitorGroups.Count + 1).ToString("00"), (from g in CFDProject.CurrentCFDProject.MonitorGroups select g.Name).ToList(), true), Utilities.GetRandomColor(ColorScheme.Bright, 128));
            CFDProject.CurrentCFDProject.MonitorGroups.Add(group);
            MonitorGroup.UpdateActiveWindows(group, true);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            // The group becomes the selection only after it has been added to the project and the
            // displays have been told.
            this.Group = group;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void BoxSelector_QuickBoxToolActivated(object sender, EventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate box counts as unchecked; the
            // preview is hidden while the quick-box tool runs.
            if (InfluxUI.InFluxUserInterface.checkBoxAddItemPreview.IsChecked == true)
                InfluxUI.InFluxUserInterface.ShowPreview(false, ViewModels.AddItemViewModel.AddItemType.MonitorRegion);
        }

        private void BoxSelector_QuickBoxToolDeactivated(object sender, EventArgs e)
        {
            // The preview is shown again once the quick-box tool ends, if the preview box is
            // checked.
            if (InfluxUI.InFluxUserInterface.checkBoxAddItemPreview.IsChecked == true)
                InfluxUI.InFluxUserInterface.ShowPreview(true, ViewModels.AddItemViewModel.AddItemType.MonitorRegion);
        }
    }
}
