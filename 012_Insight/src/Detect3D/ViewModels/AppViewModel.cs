/*
 * Detect3D's main view model, extending the Insight one. Its static Current and Viewport setters
 * also write the base statics, so code typed against the base sees the same instances. A mode
 * change refreshes the fire-zone visibility flag, redraws the viewport when one is set, and passes
 * the old and new modes on through ModeChanged. Changes to coverage objects and the azimuth system
 * are passed on as plain events.
 */
using System;
using System.ComponentModel;
using Detect3D.UserInterface;
using Insight;
using System.Windows;
using Insight.ViewModels;

namespace Detect3D.ViewModels
{
    /// <summary>
    /// The main detect3D ViewModel class
    /// </summary>
    public class AppViewModel : Insight.ViewModels.AppViewModel, INotifyPropertyChanged
    {
        internal static AppViewModel current;
        /// <summary>
        /// The global instance of the timing app
        /// </summary>
        public new static AppViewModel Current
        {
            get
            {
                return current;
            }
            set
            {
                current = value;
                // Assigned after the field is set, so the base receives the new value.
                CurrentBase = Current;
            }
        }


        private static Detect3DViewport viewport;
        /// <summary>
        /// Accessor for the viewport object
        /// </summary>
        public new static Detect3DViewport Viewport
        {
            get
            {
                return viewport;
            }
            set
            {
                viewport = value;
                // Keeps the base static in step, and NotifyModeChanged tests that base value
                // before redrawing.
                Insight.ViewModels.AppViewModel.Viewport = value;
            }
        }

        /// <summary>
        /// Should the Surfaces and Zones options be shown?
        /// </summary>
        public Visibility ShowFireZoneOnly
        {
            get
            {
                // Visible only in zone licensing mode; every other mode collapses it.
                return Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        internal override void NotifyModeChanged(AppMode oldAppMode)
        {
            // Base handling runs first. The viewport is invalidated only when the base viewport
            // exists, and ModeChanged reports the mode read from InsightAppSetup after the change.
            base.NotifyModeChanged(oldAppMode);
            Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ShowFireZoneOnly");
            if (Insight.ViewModels.AppViewModel.Viewport != null)
            {
                InvalidateViewport();
            }
            ModeChanged?.Invoke(this, new ModeChangeEventArgs(oldAppMode, InsightAppSetup.Singleton.AppMode));
        }

        internal bool IsViewingFireZoneProject()
        {
            // True only when viewing a project that uses zone licensing.
            return (Detect3DAppSetup.Singleton.AppMode == AppMode.Viewing && Project.Current.UsesZoneLicensing);
        }

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, propertyName);
        }

        /// <summary>
        /// The arguments default to null, so callers can pass none, and the signature also fits an
        /// EventHandler subscription.
        /// </summary>
        internal void FireCoverageObjectsChanged(object sender = null, EventArgs args = null)
        {
            FireEvent(CoverageObjectsChanged, sender, args);
        }

        internal void FireAzimuthSystemChanged(object sender = null, EventArgs args = null)
        {
            FireEvent(AzimuthSystemChanged, sender, args);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ModeChangeEventArgs> ModeChanged;
        public event EventHandler CoverageObjectsChanged;
        public event EventHandler AzimuthSystemChanged;
    }
}
