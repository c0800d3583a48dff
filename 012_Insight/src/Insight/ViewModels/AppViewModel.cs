namespace Insight.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Common;
    using UserInterface;

    /// <summary>
    /// Defines a data bindable view model to expose main application properties.
    /// Accessible from the main window.
    /// </summary>
    public abstract class AppViewModel
    {
        #region Abstract Methods

        /// <summary>
        /// Notifies that a property has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        internal abstract void NotifyPropertyChanged(string propertyName);

        #endregion Abstract Methods

        #region Properties

        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current.</value>
        public static AppViewModel CurrentBase { get; set; }

        /// <summary>
        /// Gets or sets the viewport.
        /// </summary>
        /// <value>The viewport.</value>
        public static InsightViewport Viewport { get; set; }

        /// <summary>
        /// While true, InvalidateViewport and UpdateEntitiesBoundingBox do nothing. The viewport is
        /// not redrawn until this flag is cleared and InvalidateViewport is called again.
        /// </summary>
        internal static bool HoldViewportInvalidate { get; set; }

        #endregion Properties

        #region Public properties

        /// <summary>
        /// Gets the exposed CollapseOnViewingMode boolean needed to bind a menu items visibility to
        ///     the application mode
        /// </summary>
        public Visibility CollapseOnViewingMode
        {
            get
            {
                // Collapsed removes the item from layout. HideOnViewingMode uses Hidden, which
                // keeps the item's space.
                return InsightAppSetup.Singleton.AppMode != AppMode.Viewing ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the exposed DisableOnViewingMode boolean needed to bind a menu items enabled property to
        ///     the application mode
        /// </summary>
        public bool DisableOnViewingMode
        {
            get
            {
                // Meant for IsEnabled. Items stay visible but greyed out in viewing mode.
                return !(InsightAppSetup.Singleton.AppMode == AppMode.Viewing);
            }
        }

        /// <summary>
        /// Gets the exposed HideOnViewingMode boolean needed to bind a menu items visibility to
        ///     the application mode
        /// </summary>
        public Visibility HideOnViewingMode
        {
            get
            {
                return InsightAppSetup.Singleton.AppMode != AppMode.Viewing ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is in Demo Mode
        /// </summary>
        public bool InDemoMode
        {
            get
            {
                bool result = InsightAppSetup.Singleton.AppMode == AppMode.Demo;
                return result;
            }
        }

        /// <summary>
        /// Gets the exposed ShowDemoOnly boolean needed to bind a menu items visibility to
        ///     the application mode == DemoMode
        /// </summary>
        public Visibility ShowDemoOnly
        {
            get
            {
                // Each Show*Only flag is Visible in one mode only.
                return InsightAppSetup.Singleton.AppMode == AppMode.Demo ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the exposed ShowMarketingOnly boolean needed to bind a menu items visibility to
        ///     the application mode == MarketingMode
        /// </summary>
        public Visibility ShowMarketingOnly
        {
            get
            {
                return InsightAppSetup.Singleton.AppMode == AppMode.Marketing ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the exposed ShowFullFunctionOnly boolean needed to bind a menu items visibility to
        ///     the application mode == FullFunctionMode
        /// </summary>
        public Visibility ShowFullFunctionOnly
        {
            get
            {
                return InsightAppSetup.Singleton.AppMode == AppMode.FullFunctionality ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the exposed ShowViewingOnly boolean needed to bind a menu items visibility to
        ///     the application mode == ViewingMode
        /// </summary>
        public Visibility ShowViewingOnly
        {
            get
            {
                return InsightAppSetup.Singleton.AppMode == AppMode.Viewing ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Public Commands

        /// <summary>
        /// Gets the copy to clipboard command.
        /// </summary>
        /// <value>The copy to clipboard command.</value>
        public ICommand CopyToClipboardCommand
        {
            get
            {
                return new DelegateCommand(CopyToClipboard);
            }
        }

        #endregion Public Commands

        #region Internal Events

        /// <summary>
        /// Occurs before a project loading takes place.
        /// </summary>
        internal event EventHandler OnProjectLoading;
                
        /// <summary>
        /// Occurs before project reset takes place.
        /// </summary>
        internal event EventHandler OnProjectReset;

        /// <summary>
        /// Occurs when a project has been loaded.
        /// </summary>
        internal event EventHandler ProjectLoaded;

        /// <summary>
        /// Occurs when a project has changed.
        /// </summary>
        internal event EventHandler ProjectChanged;

        /// <summary>
        /// Occurs when a project has been saved.
        /// </summary>
        internal event EventHandler ProjectSaved;

        /// <summary>
        /// Occurs when a project has been closed.
        /// </summary>
        internal event EventHandler ProjectClosed;

        /// <summary>
        /// Occurs when the geometry has changed.
        /// </summary>
        internal event EventHandler GeometryChanged;

        /// <summary>
        /// Occurs when an object is being requested to be asserted.
        /// </summary>
        internal event EventHandler ObjectAsserted;

        /// <summary>
        /// Occurs when the current project has changed.
        /// </summary>
        internal event EventHandler CurrentProjectChanged;

        /// <summary>
        /// Occurs when the Active Canvas has changed.
        /// </summary>
        internal event EventHandler ActiveCanvasChanged;

        /// <summary>
        /// Occurs when the Geometry has been loaded.
        /// </summary>
        internal event EventHandler GeometryLoaded;

        #endregion Internal Events

        #region Internal and Protected Methods

        /// <summary>
        /// Notifies the app mode has changed.
        /// </summary>
        internal virtual void NotifyModeChanged(AppMode oldValue)
        {
            // These getters read InsightAppSetup.Singleton.AppMode on every call, so all of them
            // must be raised when the mode changes. Any new mode-dependent property needs adding
            // here too. oldValue is not used in this base version.
            this.NotifyPropertyChanged("CollapseOnViewingMode");
            this.NotifyPropertyChanged("HideOnViewingMode");
            this.NotifyPropertyChanged("DisableOnViewingMode");
            this.NotifyPropertyChanged("InDemoMode");
            this.NotifyPropertyChanged("ShowDemoOnly");
            this.NotifyPropertyChanged("ShowMarketingOnly");
            this.NotifyPropertyChanged("ShowFullFunctionOnly");
            this.NotifyPropertyChanged("ShowViewingOnly");
        }

        /// <summary>
        /// Invalidates the viewport.
        /// </summary>
        /// <param name="updateBoundingBox">if set to <c>true</c> [update bounding box].</param>
        internal static void InvalidateViewport(bool updateBoundingBox = false)
        {
            // Calls made before the viewport exists, or while HoldViewportInvalidate is set, are
            // ignored.
            if (Viewport != null && !HoldViewportInvalidate)
            {
                if (updateBoundingBox)
                {
                    // The bounding box is refreshed before Invalidate so the redraw uses current
                    // extents.
                    UpdateEntitiesBoundingBox();
                }

                Viewport.Invalidate();
            }
        }

        /// <summary>
        /// Updates the entities bounding box.
        /// </summary>
        internal static void UpdateEntitiesBoundingBox()
        {
            // Entities is checked as well as Viewport before it is used.
            if (Viewport != null && Viewport.Entities != null && !HoldViewportInvalidate)
            {
                Viewport.Entities.UpdateBoundingBox();
            }
        }

        /// <summary>
        /// Copies to clipboard.
        /// </summary>
        /// <param name="obj">The object.</param>
        internal static void CopyToClipboard(object obj)
        {
            try
            {
                // The alpha channel is kept for every product except Detect3D.
                var alphaChannel = !(InsightAppSetup.ThisProduct == Products.Detect3D);
                // The image is captured at the viewport's current pixel size. Any exception,
                // including one from a null Viewport, is shown to the user as an error instead of
                // being propagated.
                Viewport.CopyToClipboardRaster(new System.Drawing.Size(Viewport.Width, Viewport.Height), alphaChannel);
                InsightApp.NewPunchyNotificationWindow("Copy to Clipboard", "Image successfully copied to clipboard", 2);
            }
            catch (System.Exception e)
            {
                InsightApp.IssueError(e.Message, "Copy to Clipboard Error", false);
            }
        }

        #endregion Internal and Protected Methods

        #region Internal Methods

        /// <summary>
        /// Asserts the object.
        /// </summary>
        /// <param name="obj">The object.</param>
        internal void AssertObject(object obj)
        {
            // Unlike the Fire* methods, this raises the event on the calling thread. It passes obj
            // as the sender and null as the args.
            this.ObjectAsserted?.Invoke(obj, null);
        }
        
        /// <summary>
        /// Fires the on project loading.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireOnProjectLoading(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.OnProjectLoading, sender, args);
        }

        /// <summary>
        /// Fires the project loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireProjectLoaded(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.ProjectLoaded, sender, args);
        }

        /// <summary>
        /// Fires the geometry changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireGeometryChanged(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.GeometryChanged, sender, args);
        }

        /// <summary>
        /// Fires the geometry loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireGeometryLoaded(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.GeometryLoaded, sender, args);
        }

        /// <summary>
        /// Fires the project changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireProjectChanged(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.ProjectChanged, sender, args);
        }

        /// <summary>
        /// Fires the project closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireProjectClosed(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.ProjectClosed, sender, args);
        }

        /// <summary>
        /// Fires the project saved.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireProjectSaved(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.ProjectSaved, sender, args);
        }

        /// <summary>
        /// Fires the on project reset.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireOnProjectReset(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.OnProjectReset, sender, args);
        }

        /// <summary>
        /// Fires the current project changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireCurrentProjectChanged(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.CurrentProjectChanged, sender, args);
        }

        /// <summary>
        /// Fires the active canvas changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireActiveCanvasChanged(object sender = null, EventArgs args = null)
        {
            this.FireEvent(this.ActiveCanvasChanged, sender, args);
        }

        /// <summary>
        /// Fires the event.
        /// </summary>
        /// <param name="eventToFire">The event to fire.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void FireEvent(EventHandler eventToFire, object sender = null, EventArgs args = null)
        {
            // Every Fire* method comes through here, so handlers always run via InUIThread. The
            // delegate is captured when FireEvent is called, so handlers added afterwards are not
            // included. Sender and args default to null, so handlers must accept null.
            InsightApp.InUIThread(() =>
            {
                eventToFire?.Invoke(sender, args);
            });
        }

        #endregion Internal Methods
    }

    /// <summary>
    /// Event arguments for a change in application mode
    /// </summary>
    public class ModeChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the old value.
        /// </summary>
        /// <value>The old value.</value>
        internal AppMode OldValue { get; set; }

        /// <summary>
        /// Gets or sets the new value.
        /// </summary>
        /// <value>The new value.</value>
        internal AppMode NewValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModeChangeEventArgs" /> class.
        /// </summary>
        /// <param name="oldValue">The old application mode.</param>
        /// <param name="newValue">The new application mode.</param>
        internal ModeChangeEventArgs(AppMode oldValue, AppMode newValue)
        {
            // Both modes are kept so a handler can tell which mode was left as well as which was
            // entered.
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
}
