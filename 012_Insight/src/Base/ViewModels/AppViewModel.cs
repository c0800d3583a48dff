/*
 * The Base view model copies its static Current and Viewport into the Insight base statics, so
 * shared code sees the same objects. On a mode change it runs the base handling, then redraws the
 * viewport if one exists. Last, it raises its own ModeChanged with the old and the current mode.
 */
using System;
using System.ComponentModel;
using Insight.CreateGeometry;
using Insight;
using Insight.UserInterface;
using Insight.ViewModels;

namespace Base.ViewModels
{
    class AppViewModel : Insight.ViewModels.AppViewModel, INotifyPropertyChanged
    {
        internal new static AppViewModel Current
        {
            get => current;
            set
            {
                current = value;
                // Setting Current also fills the base CurrentBase.
                CurrentBase = Current;
            }
        }

        internal new static Base.UserInterface.BaseViewport Viewport
        {
            get => viewport;
            set
            {
                viewport = value;
                Insight.ViewModels.AppViewModel.Viewport = value;
            }
        }

        internal override void NotifyModeChanged(AppMode oldAppMode)
        {
            base.NotifyModeChanged(oldAppMode);

            // Reads the base static, which the Viewport setter keeps in step with this class's
            // viewport.
            if (Insight.ViewModels.AppViewModel.Viewport != null)
            {
                InvalidateViewport(false);
            }

            // The new mode is read from InsightAppSetup.Singleton, so settings must already be
            // loaded.
            ModeChanged?.Invoke(this, new ModeChangeEventArgs(oldAppMode, Insight.InsightAppSetup.Singleton.AppMode));


        }

        internal static AppViewModel current;
        private static Base.UserInterface.BaseViewport viewport;

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, propertyName);
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This event hides the base one: handlers added through a base-typed reference are not
        /// raised here.
        /// </summary>
        internal new event EventHandler<ModeChangeEventArgs> ModeChanged;
    }
}
