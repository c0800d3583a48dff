/*
 * Extends the shared Insight AppViewModel with the static current instance and viewport, the list
 * of time records a user can pick for a visual, and mode-change handling. Both static setters also
 * write the base class's static members, so code typed against the base sees the same objects.
 * Replacing SelectableTimeRecords sets freezeTime on every visual of the current CFD project
 * around the change notification. NotifyModeChanged runs the base logic, refreshes the viewport,
 * raises ModeChanged and stops simulations when entering Viewing.
 */
using Insight;
using Insight.CFD;
using InFlux.UserInterface;
using System;
using System.ComponentModel;
using System.Linq;

using Ionic.Zip;

using Insight.ViewModels;
using Insight.CFD.PostProcessing;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Ookii.Dialogs.Wpf;
using System.Windows;

namespace InFlux.ViewModels
{
    /// <summary>
    /// The ViewModel for the InFlux application.
    /// </summary>
    public class AppViewModel : Insight.ViewModels.AppViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Hides the base Current. The two stay in step only when this setter is used, because it
        /// also assigns CurrentBase.
        /// </summary>
        public new static AppViewModel Current
        {
            get { return current; }
            set
            {
                current = value;
                CurrentBase = Current;
            }
        }
        internal static AppViewModel current;

        /// <summary>
        /// Also hides a base static. Assigning here updates both fields, while assigning the base
        /// property directly leaves this field unchanged.
        /// </summary>
        public static new CFDViewport Viewport
        {
            get { return viewport; }
            set
            {
                viewport = value;
                Insight.ViewModels.AppViewModel.Viewport = value;
            }
        }
        private static CFDViewport viewport;

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<SimulationRecord> selectableTimeRecords = new ObservableCollection<SimulationRecord>();
        public ObservableCollection<SimulationRecord> SelectableTimeRecords
        {
            get { return selectableTimeRecords; }
            set
            {
                // Every visual gets freezeTime true before the notification and false after it,
                // whatever it held before. ToList takes a snapshot of the visuals before they are
                // iterated.
                CFDProject.CurrentCFDProject.AllCFDVisuals.ToList().ForEach(v => v.freezeTime = true);
                selectableTimeRecords = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectableTimeRecords");
                CFDProject.CurrentCFDProject.AllCFDVisuals.ToList().ForEach(v => v.freezeTime = false);
            }
        }

        internal int RunsThisSession
        {
            get { return runsThisSession; }
            set { runsThisSession = value; }
        }
        private int runsThisSession = 0;

        internal event EventHandler<ModeChangeEventArgs> ModeChanged;

        internal override void NotifyModeChanged(AppMode oldAppMode)
        {
            base.NotifyModeChanged(oldAppMode);

            // Invalidation is skipped when the base viewport is null.
            if (Insight.ViewModels.AppViewModel.Viewport != null) Insight.ViewModels.AppViewModel.InvalidateViewport(false);

            // The new mode is read from InsightAppSetup after the base call, and the old mode
            // comes from the caller.
            ModeChanged?.Invoke(this, new ModeChangeEventArgs(oldAppMode, InsightAppSetup.Singleton.AppMode));

            if (InsightAppSetup.Singleton.AppMode == AppMode.Viewing) CFDProject.CurrentCFDProject.StopSimulations();
        }

        /// <summary>
        /// The keys of the visual's SavedTimeData become the choices. A null anywhere along the
        /// chain gives an empty collection, and each branch assigns through the setter so the
        /// freeze and the notification always run.
        /// </summary>
        internal void SetSelectableRecordsToVisual(CFDVisual visual)
        {
            if (visual != null &&
                visual.SimulationWrapper != null &&
                visual.SimulationWrapper.Simulation != null &&
                visual.SimulationWrapper.Simulation.SavedTimeData != null)
            { SelectableTimeRecords = new ObservableCollection<SimulationRecord>(visual.SimulationWrapper.Simulation.SavedTimeData.Keys); }
            else SelectableTimeRecords = new ObservableCollection<SimulationRecord>();
        }

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, propertyName);
        }
    }
}
