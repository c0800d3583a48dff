/*
 * Lets the user set up a hot surface, keeping the HotSurface being edited as the DataContext of
 * LayoutRoot. CreateNewDataContext swaps in a new surface that carries forward the previous
 * temperature and an incremented name, moving the BoundaryChanged subscription onto it. The
 * equipment picker writes the selected mesh into Boundary, and BoundaryChanged then redraws the
 * preview while the control is visible and not rebuilding.
 */
namespace InFlux.UserInterface
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Forms = System.Windows.Forms;
    using Insight;
    using Insight.CFD;
    using Insight.CFD.UserInterface;
    using Insight.Common;
    using Insight.Common.Units;
    using Insight.Maths;
    using Insight.UserInterface;
    using Insight.ViewModels;
    using static InFlux.UserInterface.InfluxUI;

    /// <summary>
    /// control for adding a hot surface
    /// </summary>
    public partial class AddHotSurface : UserControl, INotifyPropertyChanged
    {
        #region private properties

        /// <summary>
        /// False while CreateNewDataContext swaps surfaces, so boundary events during the swap do
        /// not redraw the preview.
        /// </summary>
        private bool autoUpdatePreview;

        #endregion

        #region properties

        public HotSurface HotSurface
        {
            get { return this.LayoutRoot.DataContext as HotSurface; }
        }
	
        #endregion

        #region methods

        public AddHotSurface()
        {
            this.InitializeComponent();

            // Building the data context touches the viewport and preview, so it is skipped in the
            // designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.CreateNewDataContext();
            }
        }

        internal void Reset()
        {
            if (this.HotSurface != null)
            {
                AppViewModel.Viewport.RemoveLabel(this.HotSurface.PreviewLabel, false);
                AppViewModel.Viewport.RemoveLabel(this.HotSurface.SurfaceLabel, false);
            }
            // With the context cleared, CreateNewDataContext starts over from the default
            // temperature and a blank name.
            this.LayoutRoot.DataContext = null;
            this.CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            this.autoUpdatePreview = false;

            var tempTemperature = new Temperature(283.15, TemperatureUnit.centigrade, 2); // set to 10C by default
            var tempColor = System.Drawing.Color.Yellow;
            var oldname = "";
            if (this.HotSurface != null)
            {
                AppViewModel.Viewport.RemoveLabel(this.HotSurface.PreviewLabel, false);
                AppViewModel.Viewport.RemoveLabel(this.HotSurface.SurfaceLabel, false);
                // The discarded surface no longer drives the preview.
                this.HotSurface.BoundaryChanged -= this.PorousRegion_BoundaryChanged;
                // The new surface starts at the previous temperature, held in a separate
                // Temperature instance.
                tempTemperature = new Temperature(this.HotSurface.Temperature);
                oldname = this.HotSurface.Name;
            }
            this.LayoutRoot.DataContext = null;

            this.LayoutRoot.DataContext = new HotSurface(tempTemperature);
            // Only the current surface drives preview updates.
            this.HotSurface.BoundaryChanged += this.PorousRegion_BoundaryChanged;

            // A name ending in digits is replaced by its incremented form when
            // AutoIncrementNumberedString returns something different.
            if (Utilities.StringHasNumbersAtEnd(oldname))
            {
                var incrementString = Utilities.AutoIncrementNumberedString(oldname);
                if (incrementString != oldname)
                {
                    this.HotSurface.Name = incrementString;
                }
            }

            if (tempColor != System.Drawing.Color.Yellow)
            {
                this.HotSurface.Color = tempColor;
            }

            // Updates are enabled again and one explicit redraw shows the new surface.
            this.autoUpdatePreview = true;
            InFluxUserInterface.UpdatePreview();
        }

        private void PorousRegion_BoundaryChanged(object sender, EventArgs e)
        {
            // Redraws only when not rebuilding and while the control is visible.
            if (this.autoUpdatePreview && this.Visibility == Visibility.Visible)
            {
                if (this.HotSurface != null)
                {
                    InFluxUserInterface.UpdatePreview();
                }
            }
        }

        #endregion

        #region event handling

        /// <summary>
        /// event invoked to alert system of property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region equipment pick tool stuffs

        private void equipmentPick_HullUpdated(object sender, EventArgs e)
        {
            // A null selection clears the boundary to an empty mesh instead of leaving the old
            // one.
            if (this.equipmentPicker.SelectedTriangles != null)
            {
                this.HotSurface.Boundary = this.equipmentPicker.GetSelectedAsMesh();
            }
            else
            {
                this.HotSurface.Boundary = new InsightMesh();
            }
        }

        private void equipmentHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // OpenURL returns its error rather than throwing, and a non-null result is shown to
            // the user.
            var error = Utilities.OpenURL(new Uri("https://help.vendor.example/equipment_pick_tool.html"));
            if (error != null)
            {
                InsightApp.IssueError(error, "URL Error");
            }
        }

        #endregion
    }
}
