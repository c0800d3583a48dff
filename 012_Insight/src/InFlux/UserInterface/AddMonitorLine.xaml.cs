/*
 * A WPF user control for defining a new monitor line, whose edited MonitorLine is stored as the
 * DataContext of LayoutRoot, with the chosen group, color and purpose kept alongside it. The
 * constructor builds a first line outside design mode, and Reset clears the group and purpose
 * before building a fresh one. CreateNewDataContext removes the current line's labels from the
 * viewport and carries its points and numbered name over to the replacement. The create-group
 * button adds a uniquely named group to the current project and selects it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Insight;
using Insight.CFD;
using Insight.Common;
using Insight.Maths;
using Insight.ViewModels;
using Insight.CFD.PostProcessing;
using System.ComponentModel;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddMonitorLine.xaml
    /// </summary>
    public partial class AddMonitorLine : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Properties/Fields

        MonitorGroup group;

        public MonitorLine MonitorLine {
            // Yields null whenever the DataContext is not a MonitorLine, including right after
            // Reset clears it.
            get { return LayoutRoot.DataContext as MonitorLine; }
        }

        System.Windows.Media.Color color = System.Windows.Media.Colors.Chartreuse;
        public System.Windows.Media.Color Color {
            get { return color; }
            set {
                color = value;
                // Raised through the UI helper so bindings on Color and Group refresh.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Color");
            }
        }

        public MonitorGroup Group {
            get { return group; }
            set {
                group = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Group");
            }
        }
        
        public MonitorPurpose Purpose
        {
            get
            {
                // Before the control is loaded the combo box selection is not consulted, and
                // DataCollection is also the fallback when neither item is selected.
                if (this.IsLoaded)
                {
                    if (cboxItem_PurposeDataCollection.IsSelected)
                    {
                        return MonitorPurpose.DataCollection;
                    }
                    else if (cboxItem_PurposeDetectorOptimization.IsSelected)
                    {
                        return MonitorPurpose.DetectorOptimization;
                    }
                }
                return MonitorPurpose.DataCollection;
            }
        }        

        #endregion Properties/Fields

        public AddMonitorLine()
        {
            InitializeComponent();
            // Skipped in the designer so no viewport or project state is touched there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                CreateNewDataContext();
            }
        }

        internal void Reset() {
            // Clearing first leaves MonitorLine null, so the new line starts at the default points
            // with no carried-over name.
            LayoutRoot.DataContext = null;
            Group = null;
            cboxItem_PurposeDataCollection.IsSelected = true;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext(string name = null) {
            // preserve the old data context
            string oldname = "";
            LengthPoint3D oldpt1 = new LengthPoint3D(0, 0, 0);
            LengthPoint3D oldpt2 = new LengthPoint3D(10, 0, 0);
            if (MonitorLine != null) {
                // Both labels of the outgoing line are removed before it is replaced, so they do
                // not stay in the viewport.
                AppViewModel.Viewport.RemoveLabel(MonitorLine.MonitorLabel, false);
                AppViewModel.Viewport.RemoveLabel(MonitorLine.PreviewLabel, false);
                oldname = MonitorLine.Name;
                oldpt1 = new LengthPoint3D(MonitorLine.Point1);
                oldpt2 = new LengthPoint3D(MonitorLine.Point2);
            }
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new MonitorLine(oldpt1, oldpt2, null);
            // Only names ending in digits are advanced; otherwise the new line keeps whatever name
            // its constructor assigns.
            if (Utilities.StringHasNumbersAtEnd(oldname))
            {
                string newName = Utilities.AutoIncrementNumberedString(oldname);
                if (newName != oldname)
                    MonitorLine.Name = newName;
            }
        }

        #region UI Callbacks

        private void clearGroupSelection_Click(object sender, RoutedEventArgs e) {
            Group = null;
        }

        private void createGroup_Click(object sender, RoutedEventArgs e) {
            // With two existing groups the candidate is "Group 03", then made unique against the
            // current group names.
            MonitorGroup newGroup = new MonitorGroup(
                Utilities.MakeNameUnique("Group " + (CFDProject.CurrentCFDProject.MonitorGroups.Count + 1).ToString("00"), CFDProject.CurrentCFDProject.MonitorGroups.Select(g => { return g.Name; }).ToList(), true),
                Utilities.GetRandomColor(ColorScheme.Bright, 128));
            CFDProject.CurrentCFDProject.MonitorGroups.Add(newGroup);
            // Windows and display objects are updated before the group is selected here.
            MonitorGroup.UpdateActiveWindows(newGroup, true);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            Group = newGroup;
        }

        #endregion UI Callbacks
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
