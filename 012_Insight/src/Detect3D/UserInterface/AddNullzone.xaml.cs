/*
 * Adds a null zone to an existing zone. CreateNewDataContext binds a new NullZone to LayoutRoot
 * and attaches it to InitialZone when set, otherwise to the project's first zone. It places the
 * new zone's corners starting at that zone's Point1. The control reports how much of the zone's
 * original volume the null zone removes, as a percentage, and shows that panel only when the zone
 * does not accept the new null zone. Point edits and visibility changes re-raise both display
 * properties, and InitialZone is dropped when the control is hidden or the add-item tab is not
 * selected.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using Insight;
using Insight.Maths;
using Insight.ViewModels;
using Insight.Common;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for AddNullzone.xaml
    /// </summary>
    public partial class AddNullzone : UserControl, INotifyPropertyChanged
    {
        public NullZone NullZone { get { return LayoutRoot.DataContext as NullZone; } }

        public Zone InitialZone { get; set; }

        /// <summary>
        /// Formats PercentNull through Utilities.StringFormat and appends " %".
        /// </summary>
        public string DisplayPercentNull { get { return Insight.Common.Utilities.StringFormat(PercentNull, 2, false) + " %"; } }

        private double PercentNull
        {
            // Computed as 100 × (original volume − volume with the null zone) ÷ original volume:
            // 200 and 150 give 25. It is 0 when there is no null zone or no parent zone.
            get { if (NullZone != null && NullZone.Zone != null) return 100.0 * (NullZone.Zone.OriginalVolume - NullZone.Zone.VolumeWithAddedNullZone(NullZone)) / NullZone.Zone.OriginalVolume; else return 0; }
        }

        public System.Windows.Visibility PercentNullVisibility
        {
            get
            {
                if (NullZone != null && NullZone.Zone != null)
                {
                    // Visible only when the zone rejects the null zone, and collapsed when it
                    // accepts it or no zone is set.
                    if (NullZone.Zone.AcceptNewNullZone(NullZone))
                        return System.Windows.Visibility.Collapsed;
                    else
                        return System.Windows.Visibility.Visible;
                }

                return System.Windows.Visibility.Collapsed;
            }
        }

        public AddNullzone()
        {
            InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                CreateNewDataContext();
        }

        internal void Reset()
        {
            // Clearing the context first makes NullZone null. CreateNewDataContext then skips
            // label removal and starts with an empty previous name.
            LayoutRoot.DataContext = null;
            InitialZone = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            // Set up UI Settings
            string prevName = "";
            if (NullZone != null)
            {
                // The old null zone's labels leave the viewport and its name is kept for
                // auto-incrementing.
                AppViewModel.Viewport.RemoveLabel(NullZone.PreviewLabel);
                AppViewModel.Viewport.RemoveLabel(NullZone.ZoneLabel);
                prevName = NullZone.Name;
            }
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new NullZone();

            // Set up initial zone
            if (InitialZone != null)
                NullZone.Zone = InitialZone;
            else if (Project.Current.Zones.Count > 0)
                NullZone.Zone = Project.Current.Zones[0];

            // Set up initial null zone value
            if (NullZone.Zone != null)
            {
                // Point1 starts at the parent zone's Point1, and Point2 is offset from it by half
                // of NullZone.Extents.
                NullZone.Point1 = new LengthPoint3D(NullZone.Zone.Point1);
                NullZone.Point2 = new LengthPoint3D(NullZone.Zone.Point1 + 0.5 * NullZone.Extents);
            }

            // Pre-populate with an automatically incremented name if possible
            if (Insight.Common.Utilities.StringHasNumbersAtEnd(prevName))
            {
                string incremented = Insight.Common.Utilities.AutoIncrementNumberedString(prevName);
                // When the name cannot be incremented, the NullZone's default name stays.
                if (incremented != prevName)
                    NullZone.Name = incremented;
            }

            // Raised after setup so the percentage and its panel reflect the newly chosen zone.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayPercentNull");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentNullVisibility");
        }

        /// <summary>
        /// Re-applies the zone choice each time visibility changes, falling back to the project's
        /// first zone once InitialZone is cleared.
        /// </summary>
        private void NullZoneUC_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Reset these variables to make sure they aren't used again unless explicitly sent here
            if (Visibility != System.Windows.Visibility.Visible || !Detect3DUI.Detect3DUserInterface.tabItemAddItem.IsSelected)
                InitialZone = null;

            // Update initial zone + value
            if (InitialZone != null)
                NullZone.Zone = InitialZone;
            else if (Project.Current.Zones.Count > 0)
                NullZone.Zone = Project.Current.Zones[0];

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayPercentNull");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentNullVisibility");
        }

        /// <summary>
        /// Fires the main window's preview update, but only when the add-item tab is the selected
        /// main tab, this control is visible and the preview checkbox is ticked.
        /// </summary>
        private void UpdatePreview()
        {
            // We set the preview here to make sure this window controls when the preview item updates for the null zone (only when correct page is active)
            if (Detect3DUI.Detect3DUserInterface.tabControlMain.SelectedItem as TabItem == Detect3DUI.Detect3DUserInterface.tabItemAddItem && Visibility == System.Windows.Visibility.Visible)
            {
                if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
                    Detect3DUI.Detect3DUserInterface.buttonUpdatePreview_Click(null, new System.Windows.RoutedEventArgs());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void pointChanged(object sender, EventArgs e)
        {
            // Notifies only when the zone and both corners exist, since PercentNull and
            // PercentNullVisibility need all of them.
            if (NullZone != null && NullZone.Zone != null && NullZone.Point1 != null && NullZone.Point2 != null)
            {
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayPercentNull");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentNullVisibility");
            }
        }
    }
}
