/*
 * Lets the user name and colour a new monitor group; CreateNewDataContext makes each group and
 * SelectedColor keeps the WPF colour picker and the group's colour in step.
 */
namespace InFlux.UserInterface
{
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Insight;
    using Insight.CFD;
    using Insight.CFD.PostProcessing;
    using Insight.Common;
    using Drawing = System.Drawing;

    /// <summary>
    /// control for adding a monitor group
    /// </summary>
    public partial class AddMonitorGroup : UserControl, INotifyPropertyChanged
    {
        #region properties

        private System.Windows.Media.Color selectedcolor;

        /// <summary>
        /// Gets the group
        /// </summary>
        public MonitorGroup Group
        {
            get { return this.LayoutRoot.DataContext as MonitorGroup; }
        }

        public System.Windows.Media.Color SelectedColor
        {
            get { return selectedcolor; }
            set
            {
                // The group receives the same ARGB components as a System.Drawing colour; with no
                // group the value is only stored.
                selectedcolor = value;
                if (this.Group != null)
                {
                    this.Group.Color = Drawing.Color.FromArgb(selectedcolor.A, selectedcolor.R, selectedcolor.G, selectedcolor.B);
                }

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "SelectedColor");
            }
        }

        #endregion

        #region methods

        public AddMonitorGroup()
        {
            this.InitializeComponent();

            // Creating a group reads the current project, so this is skipped in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.CreateNewDataContext();
            }
        }

        internal void Reset()
        {
            this.CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            // An empty previous name fails the digit check below, leaving the count-based name.
            var previousName = this.Group != null ? this.Group.Name : "";
            // Based on the existing count with no offset, e.g. zero groups gives "Group 00".
            var newName = "Group " + CFDProject.CurrentCFDProject.MonitorGroups.Count.ToString("00");
            
            this.LayoutRoot.DataContext = null;

            if (Utilities.StringHasNumbersAtEnd(previousName))
            {
                var incrementString = Utilities.AutoIncrementNumberedString(previousName);
                // The incremented name is used only when it differs from the previous name.
                if (incrementString != previousName)
                {
                    newName = incrementString;
                }
            }

            this.LayoutRoot.DataContext = new MonitorGroup(newName);

            // Set through the field, not the setter, so the group's default colour is displayed
            // without being reassigned.
            selectedcolor = System.Windows.Media.Color.FromArgb(this.Group.Color.A, this.Group.Color.R, this.Group.Color.G, this.Group.Color.B);
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "SelectedColor");
        }

        #endregion

        #region event handling

        /// <summary>
        /// event invoked to alert system of property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
