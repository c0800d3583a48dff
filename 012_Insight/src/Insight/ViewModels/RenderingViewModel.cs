namespace Insight.ViewModels
{
    using System.ComponentModel;
    using System.Timers;
    using System.Windows.Input;
    using devDept.Eyeshot;
    using Common;
    using UserInterface;

    /// <summary>
    /// ViewModel which helps to change the display mode from the UI
    /// </summary>
    public class RenderingViewModel : INotifyPropertyChanged
    {
        #region Commands

        /// <summary>
        /// Gets the command when display mode should be rendered.
        /// </summary>
        /// <value>The display type rendered command.</value>
        public ICommand DisplayTypeRenderedCommand
        {
            get
            {
                // A new command is created on every read. Every command acts on the shared
                // AppViewModel.Viewport.
                return new DelegateCommand(this.DisplayTypeRendered);
            }
        }

        /// <summary>
        /// Gets the Wireframe display type command.
        /// </summary>
        /// <value>The display type wireframe command.</value>
        public ICommand DisplayTypeWireframeCommand
        {
            get
            {
                return new DelegateCommand(this.DisplayTypeWireframe);
            }
        }

        /// <summary>
        /// Gets the command when display mode should be shaded.
        /// </summary>
        /// <value>The display type shaded command.</value>
        public ICommand DisplayTypeShadedCommand
        {
            get
            {
                return new DelegateCommand(this.DisplayTypeShaded);
            }
        }

        /// <summary>
        /// Gets the Perspective projection mode command.
        /// </summary>
        /// <value>The projection perspective command.</value>
        public ICommand ProjectionPerspectiveCommand
        {
            get
            {
                return new DelegateCommand(this.ProjectionPerspective);
            }
        }

        /// <summary>
        /// Gets the orthographic projection mode command.
        /// </summary>
        /// <value>The projection orthographic command.</value>
        public ICommand ProjectionOrthographicCommand
        {
            get
            {
                return new DelegateCommand(this.ProjectionOrthographic);
            }
        }

        /// <summary>
        /// Gets the toggle origin command.
        /// </summary>
        /// <value>The toggle origin command.</value>
        public ICommand ToggleOriginCommand
        {
            get
            {
                return new DelegateCommand(this.ToggleOrigin);
            }
        }

        /// <summary>
        /// Gets the toggle extents command.
        /// </summary>
        /// <value>The toggle extents command.</value>
        public ICommand ToggleExtentsCommand
        {
            get
            {
                return new DelegateCommand(this.ToggleExtents);
            }
        }

        #endregion Commands

        #region Properties

        /// <summary>
        /// Gets information regarding whether the display mode of the main window is the wireframe
        /// </summary>
        public bool IsMainWindowWireframe
        {
            get
            {
                // These getters read the viewport each time instead of caching a value. Bindings
                // only see a new value after NotifyDisplayChanged raises the property.
                // AppViewModel.Viewport must be set before any of them is read.
                return AppViewModel.Viewport.DisplayMode == displayType.Wireframe;
            }
        }

        /// <summary>
        /// Gets information regarding whether the display mode of the main window is shaded
        /// </summary>
        public bool IsMainWindowShaded
        {
            get
            {
                return AppViewModel.Viewport.DisplayMode == displayType.Shaded;
            }
        }

        /// <summary>
        /// Gets information regarding whether the display mode of the main window is rendered
        /// </summary>
        public bool IsMainWindowRendered
        {
            get
            {
                return AppViewModel.Viewport.DisplayMode == displayType.Rendered;
            }
        }

        /// <summary>
        /// Gets information regarding whether the projection mode of the main window is perspective
        /// </summary>
        public bool IsMainWindowPerspective
        {
            get
            {
                return AppViewModel.Viewport.Camera.ProjectionMode == projectionType.Perspective;
            }
        }

        /// <summary>
        /// Gets information regarding whether the projection mode of the main window is orthographic
        /// </summary>
        public bool IsMainWindowOrthographic
        {
            get
            {
                return AppViewModel.Viewport.Camera.ProjectionMode == projectionType.Orthographic;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the origin is being displayed in the main window.
        /// </summary>
        public bool IsOriginShown
        {
            get
            {
                return AppViewModel.Viewport.OriginSymbol.Visible;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the bounding box is being displayed in the main window.
        /// </summary>
        public bool IsExtentsShown
        {
            get
            {
                return AppViewModel.Viewport.BoundingBox.Visible;
            }
        }

        /// <summary>
        /// Gets or sets the property grid.
        /// </summary>
        /// <value>The property grid.</value>
        public Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid PropertyGrid { get; set; }

        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current.</value>
        public static RenderingViewModel Current { get; set; }


        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when a value wishes to be shown to the user.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderingViewModel"/> class.
        /// </summary>
        public RenderingViewModel()
        {
            // This also invalidates the viewport. InvalidateViewport does nothing while
            // AppViewModel.Viewport is null or invalidation is held.
            this.NotifyDisplayChanged();
        }

        #endregion Constructors

        #region Private methods

        /// <summary>
        /// Changes the display modes on the main viewport to rendered.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void DisplayTypeRendered(object param)
        {
            DisplayTypeChange(displayType.Rendered);
        }

        /// <summary>
        /// Changes the display modes on the main viewport to wireframe.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void DisplayTypeWireframe(object param)
        {
            DisplayTypeChange(displayType.Wireframe);
        }

        /// <summary>
        /// Changes the display modes on the main viewport to shaded.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void DisplayTypeShaded(object param)
        {
            DisplayTypeChange(displayType.Shaded);
        }

        /// <summary>
        /// Changes the display modes on the main viewport.
        /// </summary>
        /// <param name="type">The type.</param>
        private void DisplayTypeChange(displayType type)
        {
            // The mode is set before notifying so the raised getters report the new mode.
            AppViewModel.Viewport.DisplayMode = type;

            this.NotifyDisplayChanged();
        }

        /// <summary>
        /// Toggles the projection between perspective and orthographic
        /// </summary>
        internal void ToggleProjection()
        {
            // Any mode other than perspective switches to perspective.
            if (AppViewModel.Viewport.Camera.ProjectionMode == projectionType.Perspective)
            {
                this.ProjectionOrthographic(null);
            }
            else
            {
                this.ProjectionPerspective(null);
            }
        }

        /// <summary>
        /// Changes the projection mode on the viewport to perspective.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ProjectionPerspective(object param)
        {
            this.ProjectionChange(projectionType.Perspective);
        }

        /// <summary>
        /// Changes the projection mode on the viewport to orthographic.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ProjectionOrthographic(object param)
        {
            this.ProjectionChange(projectionType.Orthographic);
        }

        /// <summary>
        /// Changes the projection between views.
        /// </summary>
        /// <param name="type">The type.</param>
        internal void ProjectionChange(projectionType type)
        {
            AppViewModel.Viewport.Camera.ProjectionMode = type;
            // Near and far planes are recomputed for the new projection before the viewport is
            // redrawn.
            AppViewModel.Viewport.AdjustNearAndFarPlanes();

            this.NotifyDisplayChanged();
        }

        /// <summary>
        /// Toggles the origin visibility.
        /// </summary>
        /// <param name="param">The parameter.</param>
        internal void ToggleOrigin(object param)
        {
            // Flips the current state, so two calls restore it.
            AppViewModel.Viewport.OriginSymbol.Visible = !AppViewModel.Viewport.OriginSymbol.Visible;
            this.NotifyDisplayChanged();
        }

        /// <summary>
        /// Toggles the extents visibility.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ToggleExtents(object param)
        {
            AppViewModel.Viewport.BoundingBox.Visible = !AppViewModel.Viewport.BoundingBox.Visible;
            this.NotifyDisplayChanged();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Solves the ContextChild problem in WinFormsHost
        /// </summary>
        internal void ReassertItemInPropertyGrid(object obj)
        {
            InsightApp.InUIThread(() =>
            {
                // Runs on the UI thread because the grid is a WPF control. It only re-selects when
                // the grid still shows obj, so an object the user has since deselected is left
                // alone. Setting null and then obj makes the grid rebuild for the same object;
                // assigning the same object once would not register as a change.
                if (this.PropertyGrid != null && this.PropertyGrid.SelectedObject == obj)
                {
                    this.PropertyGrid.SelectedObject = null;
                    this.PropertyGrid.SelectedObject = obj;
                }
            });
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Notifies the display changed.
        /// Updates the boolean properties that a UI element might be interacting with then invalidates the viewport.
        /// </summary>
        private void NotifyDisplayChanged()
        {
            // Every dependent flag is raised on every change, whichever one actually changed, so
            // bound menu check marks stay in step. The viewport is then invalidated to redraw.
            this.NotifyChanged("IsMainWindowRendered");
            this.NotifyChanged("IsMainWindowWireframe");
            this.NotifyChanged("IsMainWindowShaded");
            this.NotifyChanged("IsMainWindowPerspective");
            this.NotifyChanged("IsMainWindowOrthographic");
            this.NotifyChanged("IsOriginShown");
            this.NotifyChanged("IsExtentsShown");

            AppViewModel.InvalidateViewport();
        }

        #endregion Private Methods

        /// <summary>
        /// Virtual so a subclass can change how notifications are raised.
        /// </summary>
        internal virtual void NotifyChanged(string property)
        {
            PropertyChanged.RaiseFromUI(this, property);            
        }
    }
}
