/*
 * A container control that holds four inflow editors: generic, high-pressure leak, pool and group.
 * The `Tag` of the item selected in `comboboxInflowType` decides which editor is active and which
 * one is visible. `NotifyChanged` re-raises every tag-dependent property, so bindings follow a
 * change of selection. The control also holds the chosen `LeakGroup` and can create a new group in
 * the current project.
 */
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Insight;
using Insight.CFD;
using Insight.Common;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using System.Windows.Controls;

namespace InFlux.UserInterface
{
    public partial class AddInflow : UserControl, INotifyPropertyChanged
    {
        LeakGroup group = null;
        public LeakGroup Group
        {
            get { return group; }
            set
            {
                group = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Group");
            }
        }

        public Inflow Inflow
        {
            get
            {
                if (ActiveUC != null)
                    return ActiveUC.Inflow;
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns an empty string when the combo box does not exist yet or has no selection. In
        /// that case `ActiveUC` and `Inflow` are null and every editor is collapsed.
        /// </summary>
        string GetTag()
        {
            if (comboboxInflowType != null && comboboxInflowType.SelectedItem != null)
                return (comboboxInflowType.SelectedItem as ComboBoxItem).Tag.ToString();
            else
                return "";
        }

        public BaseAddInflowUC ActiveUC
        {
            get
            {
                // The tag strings here must match the `Tag` values of the combo box items. Any
                // other tag gives no active editor.
                switch(GetTag())
                {
                    case "Generic":
                        return this.inflowUC_Generic;
                    case "HPLeak":
                        return this.inflowUC_AddHighPressureLeak;
                    case "Pool":
                        return this.inflowUC_Pool;
                    case "Group":
                        return this.inflowUC_AddInflowGroup;
                    default:
                        return null;
                }
            }
        }

        public Visibility VisibilityGenericLeak
        {
            get
            {
                if (GetTag() == "Generic")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility VisibilityHPLeak
        {
            get
            {
                if (GetTag() == "HPLeak")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility VisibilityPool
        {
            get
            {
                if (GetTag() == "Pool")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility VisibilityGroup
        {
            get
            {
                if (GetTag() == "Group")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }


        /// <summary>
        /// `CreateNewDataContext` runs after `InitializeComponent` because it calls into the child
        /// editors, which are created by the XAML.
        /// </summary>
        public AddInflow()
        {
            this.DataContext = this;
            InitializeComponent();
            this.CreateNewDataContext();
        }

        /// <summary>
        /// Resets each child editor, then re-raises the visibility and `Inflow` notifications so
        /// bindings pick up the editors' new inflows.
        /// </summary>
        internal void Reset()
        {
            Group = null;
            inflowUC_AddHighPressureLeak.Reset();
            inflowUC_AddInflowGroup.Reset();
            inflowUC_Generic.Reset();
            inflowUC_Pool.Reset();
            NotifyChanged();
        }

        internal void CreateNewDataContext()
        {
            inflowUC_AddHighPressureLeak.CreateNewDataContext();
            inflowUC_AddInflowGroup.CreateNewDataContext();
            inflowUC_Generic.CreateNewDataContext();
            inflowUC_Pool.CreateNewDataContext();
            NotifyChanged();
        }

        /// <summary>
        /// The four visibility properties and `Inflow` are computed on demand from the selected
        /// tag. They hold no state of their own, so they must be re-raised whenever the selection
        /// or an editor's inflow changes.
        /// </summary>
        internal void NotifyChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VisibilityGroup");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VisibilityHPLeak");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VisibilityGenericLeak");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VisibilityPool");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Inflow");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void comboboxInflowType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            NotifyChanged();
            // The preview is redrawn straight away for the newly active editor.
            InfluxUI.InFluxUserInterface.UpdatePreview();
        }

        /// <summary>
        /// Only hides the preview labels of all four editors' inflows; the labels themselves stay
        /// in place.
        /// </summary>
        internal void ClearPreviewLabels()
        {
            if (inflowUC_Generic.Inflow != null && inflowUC_Generic.Inflow.PreviewLabel != null)
                inflowUC_Generic.Inflow.PreviewLabel.Visible = false;
            if (inflowUC_AddHighPressureLeak.Inflow != null && inflowUC_AddHighPressureLeak.Inflow.PreviewLabel != null)
                inflowUC_AddHighPressureLeak.Inflow.PreviewLabel.Visible = false;
            if (inflowUC_Pool.Inflow != null && inflowUC_Pool.Inflow.PreviewLabel != null)
                inflowUC_Pool.Inflow.PreviewLabel.Visible = false;
            if (inflowUC_AddInflowGroup.Inflow != null && inflowUC_AddInflowGroup.Inflow.PreviewLabel != null)
                inflowUC_AddInflowGroup.Inflow.PreviewLabel.Visible = false;
        }

        private void uc_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Whenever this control becomes visible, the add-item preview checkbox is ticked;
            // hiding it leaves the checkbox unchanged.
            if ((bool)e.NewValue)
                InfluxUI.InFluxUserInterface.checkBoxAddItemPreview.IsChecked = true;
        }

        private void clearGroupSelection_Click(object sender, RoutedEventArgs e)
        {
            Group = null;
        }

        /// <summary>
        /// The proposed name counts existing groups plus one, padded to two digits. For example,
        /// four groups give "Group 05". The name is then made unique against the existing group
        /// names. The new group is added to the project, the display is refreshed, and the group is
        /// selected here.
        /// </summary>
        private void createGroup_Click(object sender, RoutedEventArgs e)
        {
            LeakGroup leakGroup = new LeakGroup(Utilities.MakeNameUnique("Group " + (CFDProject.CurrentCFDProject.LeakGroups.Count + 1).ToString("00"), 
                CFDProject.CurrentCFDProject.LeakGroups.Select(g => g.Name).ToList(), true),
                Utilities.GetRandomColor(ColorScheme.Bright, 128));
            CFDProject.CurrentCFDProject.LeakGroups.Add(leakGroup);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            Group = leakGroup;
        }

    }
}
