/*
 * Backs the input form for a new fire and gas zone, bound to a fresh Zone held as the layout
 * root's data context. Replacing the context removes the old zone's preview and zone labels and
 * carries its name forward with the trailing number incremented. The form offers fixed resolution
 * and zone type choices and holds box and variable box coverage settings. When the form is shown,
 * it resets a missing or unknown risk grade. While the add-item preview is on, it recalculates
 * null points or hides and restores the preview.
 */
using Detect3D.FireMapping;
using Detect3D.ViewModels;
using AppViewModel = Detect3D.ViewModels.AppViewModel;
using Insight;
using Insight.UserInterface;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for AddFireAndGasZone.xaml
    /// </summary>
    public partial class AddFireAndGasZone : UserControl, INotifyPropertyChanged
    {
        public Detect3D.Zone Zone
        {
            get { return LayoutRoot.DataContext as Zone; }
        }

        #region Coverage Settings

        /// <summary>
        /// Assigning through the property raises change notification, so bindings pick up a
        /// replacement object.
        /// </summary>
        BoxCoverageSettings boxSettings = new BoxCoverageSettings();
        public BoxCoverageSettings BoxSettings
        {
            get { return boxSettings; }
            set
            {
                boxSettings = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "BoxSettings");
            }
        }
        VariableBoxCoverageSettings variableBoxSettings = new VariableBoxCoverageSettings();
        public VariableBoxCoverageSettings VariableBoxSettings
        {
            get { return variableBoxSettings; }
            set
            {
                variableBoxSettings = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VariableBoxSettings");
            }
        }
        #endregion

        #region UI Options
        /// <summary>
        /// Keys are display labels and values are resolutions in metres, from 0.5 down to 0.0625,
        /// each half the previous one.
        /// </summary>
        private static Dictionary<string, double> DefaultResolutionOptions()
        {
            return new Dictionary<string, double>
            {
                { "Coarse (0.5 m)", 0.5 },
                { "Medium (0.25 m)", 0.25 },
                { "Fine (0.125 m)", 0.125 },
                { "Very Fine (0.0625 m)", 0.0625 }
            };
        }
        /// <summary>
        /// Each read builds a new dictionary, so a caller that changes the result does not affect
        /// anyone else.
        /// </summary>
        public static Dictionary<string, double> ResolutionOptions
        {
            get { return DefaultResolutionOptions(); }
        }
        private static Dictionary<string, ZoneType> DefaultZoneTypeOptions()
        {
            return new Dictionary<string, ZoneType>
            {
                { "Fire and Gas Mapping", ZoneType.FireAndGas },
                { "Fire Mapping Only", ZoneType.Fire },
                { "Gas Mapping Only", ZoneType.Gas }
            };
        }
        /// <summary>
        /// Like ResolutionOptions, returns a fresh dictionary mapping display labels to zone types
        /// on each read.
        /// </summary>
        public static Dictionary<string, ZoneType> ZoneTypeOptions
        {
            get { return DefaultZoneTypeOptions(); }
        }
        #endregion

        public AddFireAndGasZone()
        {
            InitializeComponent();
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                CreateNewDataContext();
            }
        }

        internal void Reset()
        {
            // Clearing first means CreateNewDataContext finds no previous zone, so no labels are
            // removed and the name is not carried over.
            LayoutRoot.DataContext = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            string currentName = "";
            if (this.Zone != null)
            {
                // Both labels of the outgoing zone are removed before its context is dropped,
                // since the Zone getter would return the new zone afterwards.
                AppViewModel.Viewport.RemoveLabel(this.Zone.PreviewLabel, false);
                AppViewModel.Viewport.RemoveLabel(this.Zone.ZoneLabel, false);
                currentName = this.Zone.Name;
            }

            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new Zone();

            // Attempt to autoincrement the name from the previous Fire and Gas Zone.
            if (Insight.Common.Utilities.StringHasNumbersAtEnd(currentName))
            {
                string changedName = Insight.Common.Utilities.AutoIncrementNumberedString(currentName);
                if (changedName != currentName)
                {
                    this.Zone.Name = changedName;
                }
            }
        }

        #region Tab Lockouts

        private void FireZoneUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The risk grade is only checked while the form is visible: an unset grade, or one not
            // among the project's risk grades, is replaced with RiskGrade.Default.
            if (this.Visibility == System.Windows.Visibility.Visible)
            {                
                if (this.Zone != null && this.Zone.RiskGrade == null || Project.Current != null && !Project.Current.RiskGrades.Contains(this.Zone.RiskGrade))
                {
                    this.Zone.RiskGrade = RiskGrade.Default;
                }
            }
            // Raised on every visibility change, with the zone as the sender, so bindings on the
            // zone's RiskGrade re-read it.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this.Zone, "RiskGrade");
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
        private void comboxBoxResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Update null points if we're currently showing the Add Item Preview
            if ((Detect3DUI.Detect3DUserInterface.tabControlMain.SelectedItem as TabItem) == Detect3DUI.Detect3DUserInterface.tabItemAddItem && Visibility == Visibility.Visible)
            {
                if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true && Zone != null)
                {
                    // Recomputed because the resolution has just changed and the preview is being
                    // shown.
                    Zone.CalculateNullPoints();
                }
            }
        }

        private void BoxSelector_QuickBoxToolActivated(object sender, EventArgs e)
        {
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
            {
                // The preview is hidden while the quick box tool is active and shown again when
                // the tool deactivates, but only if the preview check box is ticked.
                Detect3DUI.Detect3DUserInterface.ShowPreview(false, AddItemViewModel.AddItemType.Zone);
            }
        }

        private void BoxSelector_QuickBoxToolDeactivated(object sender, EventArgs e)
        {
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
            {
                Detect3DUI.Detect3DUserInterface.ShowPreview(true, AddItemViewModel.AddItemType.Zone);
            }
        }
    }
}
