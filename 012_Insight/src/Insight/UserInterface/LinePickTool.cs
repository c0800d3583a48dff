namespace Insight.UserInterface
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using Insight.Geometry;
    using Insight.ViewModels;
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;

    /// <summary>
    /// Pick tool control for allowing user to select a set of lines
    /// </summary>
    internal class LinePickTool : ToggleButton, INotifyPropertyChanged
        {
        /// <summary>
        /// Event invoked when line selection cmpleted i.e. when selection is reset
        /// </summary>
        internal event System.EventHandler PickCompleted;

        /// <summary>
        /// Event invoked when lines added to selection or removed from selection
        /// </summary>
        internal event System.EventHandler SelectionUpdated;

        /// <summary>
        /// The selection changed notifier
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The set of selected lines
        /// </summary>
        private List<Entity> selectedLines = new List<Entity>();
        /// <summary>
        /// Only replacing the list raises PropertyChanged. Adding to it or removing from it does
        /// not.
        /// </summary>
        internal List<Entity> SelectedLines
            {
            get
                {
                return this.selectedLines;
                }

            set
                {
                this.selectedLines = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this);
                }
            }

        /// <summary>
        /// Kept for maintaining a set of lines whose visibility is toggled to visible while the selection process is underway
        /// </summary>
        internal List<Entity> DisplayEntities { get; set; }

        /// <summary>
        /// Gets or set the upper limit on lines that can be selected
        /// </summary>
        internal int LineLimit
            {
            // Defaults to 1000 through the property metadata. NotifySelectionChanged reads the
            // same dependency property directly.
            get { return (int)this.GetValue(LineLimitProperty); }
            set { this.SetValue(LineLimitProperty, value); }
            }

        /// <summary>
        /// For holding the line limit  value
        /// </summary>
        internal static readonly DependencyProperty LineLimitProperty =
                  DependencyProperty.Register("LineLimit", typeof(int), typeof(LinePickTool), new PropertyMetadata(1000));

        /// <summary>
        /// Name of the highlight layer
        /// </summary>
        private string layerName = "HighlightLayer";

        /// <summary>
        /// Highlight layer
        /// </summary>
        private Layer layer;

        /// <summary>
        /// Enables pick tool with user right clicks selction
        /// </summary>
        private void Activate()
            {
            // The highlight layer is looked up by name, so repeated activations reuse one layer
            // instead of adding another.
            if (!AppViewModel.Viewport.Layers.Select(l => l.Name).Contains(this.layerName))
                {
                this.layer = new Layer(this.layerName);
                AppViewModel.Viewport.Layers.Add(this.layer);
                }
            else
                this.layer = AppViewModel.Viewport.Layers.First(l => l.Name == this.layerName);

            // If previously active, remove existing set of highlighted lines
            this.RemoveDisplayEntities();

            // Each activation starts with empty highlight and selection lists, discarding any
            // earlier selection.
            this.DisplayEntities = new List<Entity>();

            this.SelectedLines = new List<Entity>();

            // OnClick checks this registration to decide whether a click turns the tool off.
            AppViewModel.Viewport.CurrentLinePickTool = this;

            AppViewModel.Viewport.SetLineSelction(true);
            }

        /// <summary>
        /// Turns off pick tool
        /// </summary>
        internal void Deactivate()
            {
            // RemoveDisplayEntities leaves DisplayEntities empty. The visibility call below
            // therefore only makes every viewport entity visible again.
            this.RemoveDisplayEntities();

            this.ChangeGeometryVisibility(true, false);

            // Unchecks the button directly, without going through OnClick.
            this.IsChecked = false;

            if (AppViewModel.Viewport != null)
                {
                AppViewModel.Viewport.CurrentLinePickTool = null;

                AppViewModel.Viewport.SetLineSelction(false);

                AppViewModel.InvalidateViewport(false);
                }
            }

        /// <summary>
        /// Finish the line pick and remove pick tool
        /// </summary>
        internal void ConfirmAndDeactivate()
            {
            // Deactivate leaves SelectedLines intact. PickCompleted handlers can still read the
            // final selection, although the tool is already off.
            this.Deactivate();

            if (this.PickCompleted != null)
                this.PickCompleted(this, new System.EventArgs());
            }

        /// <summary>
        /// Show/hide all other geometry when making a selection
        /// </summary>
        /// <param name="show">True to show, false to hide other geometry</param>
        /// <param name="showDisplayLines">Show the diaply lines that allow visibility of highlighted lines</param>
        internal void ChangeGeometryVisibility(bool show, bool showDisplayLines)
            {
            // Nothing changes while the viewport is not initialised.
            if (AppViewModel.Viewport.IsInitialized)
                {
                foreach (var entity in AppViewModel.Viewport.Entities)
                    entity.Visible = show;

                if (this.DisplayEntities != null)
                    {
                    foreach (var e in this.DisplayEntities)
                        e.Visible = showDisplayLines;
                    }

                // After the visibility changes, the camera location, matrices and near/far planes
                // are recomputed before the final redraw.
                AppViewModel.InvalidateViewport(true);

                AppViewModel.Viewport.Camera.UpdateLocation();

                AppViewModel.Viewport.Camera.UpdateMatrices();

                AppViewModel.Viewport.AdjustNearAndFarPlanes();

                AppViewModel.InvalidateViewport(false);
                }
            }

        /// <summary>
        /// Notify the owner that selection was updated (i.e. lines added to or removed from selected lines)
        /// </summary>
        internal void NotifySelectionChanged()
            {
            if (this.SelectionUpdated != null)
                this.SelectionUpdated(this, new System.EventArgs());

            // Auto-confirms only when the count equals the limit exactly. With the default of
            // 1000, the 1000th selected line ends the pick.
            if (this.SelectedLines.Count == (int)this.GetValue(LineLimitProperty))
                this.ConfirmAndDeactivate();
            }

        /// <summary>
        /// Reset selection
        /// </summary>
        internal void ClearSelection()
            {
            // The new empty list raises PropertyChanged. The highlight pass below then only
            // removes existing highlights.
            this.SelectedLines = new List<Entity>();

            this.HighlightSelectedLines();

            // Notify change when selection is changed
            if (this.SelectionUpdated != null)
                this.SelectionUpdated(this, new System.EventArgs());
            }

        /// <summary>
        /// Copy selected wall lines and highlight them on top of whole geometry
        /// </summary>
        public void HighlightSelectedLines()
            {
            // Remove existing highlights
            this.RemoveDisplayEntities();

            this.DisplayEntities = new List<Entity>();

            // Highlight all other selected lines
            foreach (Entity line in this.SelectedLines)
                {
                // Highlights are deep clones, so the yellow, thicker styling never alters the
                // picked entities.
                Entity highlightedLine = Common.Utilities.DeepClone(line);

                highlightedLine.Visible = true;

                highlightedLine.Color = Color.Yellow;
                highlightedLine.ColorMethod = colorMethodType.byEntity;

                highlightedLine.LineWeight = 3f;
                highlightedLine.LineWeightMethod = colorMethodType.byEntity;

                this.DisplayEntities.Add(highlightedLine);
                }

            // With no selection, nothing is added to the viewport, but it is still redrawn.
            if(this.DisplayEntities.Count > 0)
                AppViewModel.Viewport.AddRemoveEntitiesSync<Entity>(this.DisplayEntities, this.layer, true, true);

            AppViewModel.InvalidateViewport(false);
            }

        /// <summary>
        /// Clears the diaply entities
        /// </summary>
        private void RemoveDisplayEntities()
            {
            if (this.DisplayEntities != null)
                {
                foreach (Entity e in this.DisplayEntities)
                    {
                    // Only clones still present in the viewport are removed.
                    if (AppViewModel.Viewport.Entities.Contains(e))
                        AppViewModel.Viewport.AddRemoveEntitiesSync(e, this.layer, false, false);
                    }
                }

            // This always leaves an empty list, even when it was null before.
            this.DisplayEntities = new List<Entity>();
            }

        /// <summary>
        /// Called when an action event occurs
        /// </summary>
        protected override void OnClick()
            {
            // Clicking the active tool turns it off. base.OnClick, which toggles IsChecked, runs
            // only on activation. Deactivate unchecks the button itself.
            if (AppViewModel.Viewport.CurrentLinePickTool == this)
                {
                this.Deactivate();
                }
            else
                {
                this.Activate();
                base.OnClick();
                }
            }
        }
}
