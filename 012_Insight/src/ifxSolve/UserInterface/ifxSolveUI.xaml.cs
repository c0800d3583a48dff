/*
 * ifxSolveUI is the code-behind of the simulation scheduler control. At construction it publishes
 * itself as a static instance and subscribes to project, save and window-move events. Loading a
 * project either offers to update post-processing data or attaches to a scheduler that still has
 * work. When the scheduler empties, post data is updated, the primary work queue is waited on, and
 * then the project is saved or flagged as unsaved. ConfirmedSaved and UnconfirmedSave track that
 * save state. Toolbar and menu handlers forward selections and commands to the current project's
 * scheduler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Insight;
using Insight.AutoUpdating;
using Insight.CFD;
using Insight.Common;
using Insight.UserInterface.Licensing;
using Insight.UserInterface;

using ifxSolve.ViewModels;

namespace ifxSolve.UserInterface
{
    /// <summary>
    /// Interaction logic for ifxsolveUI.xaml
    /// </summary>
    public partial class ifxSolveUI : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The static instance is assigned in the constructor, so it refers to the most recently
        /// constructed control.
        /// </summary>
        public static ifxSolveUI ifxSolveUserInterface { get; set; }

        /// <summary>
        /// This flag limits the license window to the first Loaded event; later Loaded events skip
        /// it.
        /// </summary>
        private bool firstLoaded = true;
        private string notificationText = "No Simulations Scheduled";
        /// <summary>
        /// Through the properties below, setting either flag to true clears the other. At most one
        /// of them can therefore be true, and both can be false.
        /// </summary>
        private bool confirmedSaved = false, unconfirmedSave = false;

        /// <summary>
        /// All binding should be allowed to access these commands.
        /// </summary>
        public ICommand QuitCommand { get { return new DelegateCommand(ExitApplication); } }

        /// <summary>
        /// All binding should be allowed to access these commands.
        /// </summary>
        public ICommand DebugCommand { get { return new DelegateCommand(DebugApplication); } }

        /// <summary>
        /// String bound to the notification text at the bottom of the UI
        /// </summary>
        public string NotificationText
        {
            get { return notificationText; }
            set
            {
                notificationText = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NotificationText");
            }
        }

        /// <summary>
        /// If the state of the project was saved since the last simulation
        /// </summary>
        public bool ConfirmedSaved
        {
            get { return confirmedSaved; }
            set
            {
                confirmedSaved = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ConfirmedSaved");
                // Only a true value clears the other flag. Setting false leaves UnconfirmedSave as
                // it was.
                if (confirmedSaved)
                {
                    unconfirmedSave = false;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "UnconfirmedSave");
                }
            }
        }

        /// <summary>
        /// If the state of the project was saved since the last simulation
        /// </summary>
        public bool UnconfirmedSave
        {
            get { return unconfirmedSave; }
            set
            {
                unconfirmedSave = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "UnconfirmedSave");
                if (unconfirmedSave)
                {
                    // This mirrors ConfirmedSaved: a true value here clears ConfirmedSaved and
                    // raises its notification.
                    confirmedSaved = false;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ConfirmedSaved");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the ifxSolveUI class.
        /// </summary>
        public ifxSolveUI()
        {
            ifxSolveUserInterface = this;
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Subscribes to the loading, project and main window events.
        /// </summary>
        public void Initialize()
        {
            // Both Loaded handlers remove themselves when they run, so each runs only once.
            this.Loaded += ShowReleaseNotesIfUpdated;
            this.Loaded += AskUserToInstallUpdateIfDownloaded;
            
            AppViewModel.Current.OnProjectReset += Project_OnProjectReset;
            AppViewModel.Current.ProjectLoaded += Project_OnProjectLoaded;
            AppViewModel.Current.CurrentProjectChanged += Current_CurrentProjectChanged;
            AppViewModel.Current.ProjectSaved += Current_ProjectSaved;
            // Moving the main window recentres any open notification window over it.
            Application.Current.MainWindow.LocationChanged += MainWindow_LocationChanged;
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            if (InsightApp.Current.NotificationWindow != null)
            {
                // Example: a main window with Top 100 and Height 600 gives centerTop 400. A
                // notification window with ActualHeight 200 then gets Top 300. Left is worked out
                // the same way.
                double centerTop = Application.Current.MainWindow.Top + 0.5 * Application.Current.MainWindow.Height;
                double centerLeft = Application.Current.MainWindow.Left + 0.5 * Application.Current.MainWindow.Width ;
                InsightApp.Current.NotificationWindow.Top = centerTop - 0.5 * InsightApp.Current.NotificationWindow.ActualHeight;
                InsightApp.Current.NotificationWindow.Left = centerLeft - 0.5 * InsightApp.Current.NotificationWindow.ActualWidth;
            }
        }

        private void Current_ProjectSaved(object sender, EventArgs e)
        {
            // While work is still scheduled, a save confirms nothing, so both flags are cleared.
            if (!CFDProject.CurrentCFDProject.Scheduler.IsEmpty)
            {
                ConfirmedSaved = false;
                UnconfirmedSave = false;
                return;
            }
            // Only simulations archived at this project's path that have a finish time are
            // counted. With none, lastFinished is DateTime.MinValue, and any save time beats it.
            var finishedInProject = CFDProject.CurrentCFDProject.AllCompletedSimulations
                .Where(w => w.ArchivePath == CFDProject.CurrentCFDProject.ProjectPath && w.TimeFinished.HasValue).ToList();
            DateTime lastFinished = finishedInProject.Count > 0 ? finishedInProject.Max(w => w.TimeFinished.Value) : DateTime.MinValue;
            // A save counts as confirmed only if it is later than the newest finish and no
            // simulation still needs a post-processing update. Otherwise the save is flagged as
            // unconfirmed.
            if (CFDProject.CurrentCFDProject.LastSaved > lastFinished && CFDSimulationWrapper.GetAllRequiringUpdates().Count == 0)
            {
                ConfirmedSaved = true;
                return;
            }
            UnconfirmedSave = true;
        }

        private void ifxSolveUI_Loaded(object sender, RoutedEventArgs e)
        {
            if (firstLoaded)
            {
                AppLicenseWindow.ShowNew(true);
            }

            // The pending open path is used once and then cleared, so later Loaded events do not
            // reload the project.
            if(ifxSolveAppSetup.Singleton.OpenPath  != null && !string.IsNullOrWhiteSpace(ifxSolveAppSetup.Singleton.OpenPath))
            {
                Project.Current.LoadProject(ifxSolveAppSetup.Singleton.OpenPath);
                ifxSolveAppSetup.Singleton.OpenPath = null;
            }
            firstLoaded = false;
        }

        private void Current_CurrentProjectChanged(object sender, EventArgs e)
        {
            // ResetUserControls detaches the ScheduleEmpty handler from the current scheduler.
            ResetUserControls();
        }

        private void Project_OnProjectReset(object sender, EventArgs e)
        {
            ResetUserControls();
        }

        private void Project_OnProjectLoaded(object sender, EventArgs e)
        {
            // Detaching first means that the subscription at the end of this method never stacks a
            // second ScheduleEmpty handler on the same scheduler.
            ResetUserControls();

            NotificationText = "No Simulations Scheduled";
            var scheduler = CFDProject.CurrentCFDProject.Scheduler;
            if (scheduler.IsEmpty)
            {
                var list = CFDSimulationWrapper.GetAllRequiringUpdates();
                // Updates are offered only in full-functionality mode and only when some
                // simulation needs one. An active notification window is hidden first.
                if (list.Count > 0 && ifxSolveAppSetup.Singleton.AppMode == AppMode.FullFunctionality)
                {
                    if (InsightApp.Current.NotificationWindow != null && InsightApp.Current.NotificationWindow.IsActive)
                    {
                        InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();
                    }
                    // With AutoRun the answer counts as Yes and no question is asked. With a count
                    // of 3 the question reads "3 simulations require updates…"; with 1 it reads "1
                    // simulation requires".
                    if ((ifxSolveAppSetup.Singleton.AutoRun ? MessageBoxResult.Yes : InsightApp.IssueYesNoQuestion(list.Count.ToString() + (list.Count > 1 ? " simulations require " : " simulation requires ") + "updates to post-processing information.\n\nUpdate now?", "Update")) == MessageBoxResult.Yes)
                    {   
                        // The handler is attached before the update starts and removes itself when
                        // called.
                        CFDSimulationWrapper.AllPostUpdateComplete += CFDSimulationWrapper_AllPostUpdateComplete;
                        CFDSimulationWrapper.UpdateAllPostData(null, null, false);
                    }
                }
            }
            else
            {
                // A scheduler with work starts on its own only under AutoRun in full-functionality
                // mode. ScheduleEmpty is subscribed either way, so completion is handled even when
                // the user starts the run later.
                if (ifxSolveAppSetup.Singleton.AutoRun && ifxSolveAppSetup.Singleton.AppMode == AppMode.FullFunctionality)
                {
                    CFDProject.CurrentCFDProject.StartSimulations();
                }
                scheduler.ScheduleEmpty += Scheduler_ScheduleEmpty;
            }
        }

        private void Scheduler_ScheduleEmpty(object sender, EventArgs e)
        {
            NotificationText = "Completed on " + DateTime.Now.ToString();
            if (ifxSolveAppSetup.Singleton.AppMode == AppMode.FullFunctionality)
            {
                // Only simulations accessible to this project count. If there are none, the
                // completion handler is called directly with true, so both branches end in the
                // same save step.
                if (CFDSimulationWrapper.GetAllRequiringUpdates().Count(w => w.AccessibleToProject) > 0)
                {
                    CFDSimulationWrapper.AllPostUpdateComplete += CFDSimulationWrapper_AllPostUpdateComplete;
                    CFDSimulationWrapper.UpdateAllPostData(null, null, false);
                }
                else
                {
                    CFDSimulationWrapper_AllPostUpdateComplete(true, null);
                }                
            }
        }

        private void CFDSimulationWrapper_AllPostUpdateComplete(object sender, EventArgs e)
        {
            CFDSimulationWrapper.AllPostUpdateComplete -= CFDSimulationWrapper_AllPostUpdateComplete;
            // The sender must be a boxed bool, and only true continues. Both internal callers pass
            // true.
            if ((bool)sender)
            {
                // If the primary work unit still has queued work, the save step waits for
                // QueueEmpty, whose handler calls back into this method with true.
                if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0)
                {
                    InsightApp.Current.PrimaryWorkUnit.QueueEmpty += QueueEmpty_AllPostUpdateComplete;
                }
                else
                {
                    if (InsightApp.Current.NotificationWindow != null)
                    {
                        InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();
                    }
                    // AutoSave saves without asking. Declining the save marks the project state as
                    // unconfirmed.
                    if ((ifxSolveAppSetup.Singleton.AutoSave ? MessageBoxResult.Yes : InsightApp.IssueYesNoQuestion("Data was updated in the project file.\n\nSave the project now?", "Save Project")) == MessageBoxResult.Yes)
                    {
                        CFDProject.CurrentCFDProject.SaveProject(null);
                    }
                    else
                    {
                        UnconfirmedSave = true;
                    }
                }
            }
        }

        private void QueueEmpty_AllPostUpdateComplete(object sender, EventArgs e)
        {
            // The handler unsubscribes before re-entering, so each subscription fires once.
            InsightApp.Current.PrimaryWorkUnit.QueueEmpty -= QueueEmpty_AllPostUpdateComplete;
            CFDSimulationWrapper_AllPostUpdateComplete(true, null);
        }

        /// <summary>
        /// Reset binding for particular UI elements
        /// Also reset the state of any custom-data related user controls
        /// </summary>
        private void ResetUserControls()
        {
            // Both checks avoid dereferencing when no project or scheduler exists yet.
            if (CFDProject.CurrentCFDProject != null && CFDProject.CurrentCFDProject.Scheduler != null)
            {
                CFDProject.CurrentCFDProject.Scheduler.ScheduleEmpty -= Scheduler_ScheduleEmpty;
            }
        }

        /// <summary>
        /// Ask user to install an update if one has been downloaded, and is ready to run
        /// </summary>
        private void AskUserToInstallUpdateIfDownloaded(object sender, RoutedEventArgs e)
        {
            if (InsightAppSetup.Singleton.UpdateAvailable)
            {
                UpdateNotification updateWindow = new UpdateNotification(InsightAppSetup.Singleton.NextUpdateVersion);
                updateWindow.ShowDialog();
            }
            Loaded -= AskUserToInstallUpdateIfDownloaded;   
        }

        /// <summary>
        /// Show the release notes if an update has been installed
        /// </summary>
        private void ShowReleaseNotesIfUpdated(object sender, RoutedEventArgs e)
        {
            // The == true comparison treats any other value as not yet up to date. In that case
            // the same test is repeated when the update check finishes.
            if (Updater.Singleton.IsUpToDate == true && InsightAppSetup.Singleton.HasInstalledUpdate)
            {
                ReleaseNotesWindow win = new ReleaseNotesWindow(true);
                win.Show();
                // Clearing HasInstalledUpdate means the release notes appear once per installed
                // update.
                InsightAppSetup.Singleton.HasInstalledUpdate = false;
            }
            else
            {
                Updater.Singleton.FinishedCheckForUpdates += Updater_FinishedCheckForUpdates;
            }
            Loaded -= ShowReleaseNotesIfUpdated;
        }

        private void Updater_FinishedCheckForUpdates(object sender, EventArgs e)
        {
            if (Updater.Singleton.IsUpToDate == true && InsightAppSetup.Singleton.HasInstalledUpdate)
            {
                ReleaseNotesWindow win = new ReleaseNotesWindow(true);
                win.Show();
                InsightAppSetup.Singleton.HasInstalledUpdate = false;
            }
        }

        #region Toolbar stuff

        /// <summary>
        /// Handles the key down event of the control.
        /// </summary>
        /// <param name="e">The event parameters of the key down event.</param>
        private void ifxSolveUI_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void buttonMasterRunStop_Click(object sender, RoutedEventArgs e)
        {
            var sc = CFDProject.CurrentCFDProject.Scheduler;
            // If the scheduler is empty but incomplete simulations exist, the user is offered to
            // schedule them all and run. The method returns whatever the answer. If the scheduler
            // is empty and every simulation is complete, control falls through to the start path.
            if (sc.IsEmpty)
            {
                if (CFDProject.CurrentCFDProject.AllSimulations.Any(w => !w.IsComplete))
                {
                    if (InsightApp.IssueYesNoQuestion("Move incomplete simulations to scheduler, and run?", "Scheduler") == MessageBoxResult.Yes)
                    {
                        CFDProject.CurrentCFDProject.RunAllSimulations();
                    }
                    return;
                }
            }
            // The button toggles: a scheduler that is not in progress is started, and one in
            // progress is stopped.
            if (!sc.InProgress)
            {
                CFDProject.CurrentCFDProject.StartSimulations();
            }
            else if (sc.InProgress)
            {
                // The stop handler is attached before stopping so that QueueStopped is not missed.
                // The "Stopping" notification opened here is closed by that handler.
                sc.QueueStopped += Manager_QueueStopped;
                CFDProject.CurrentCFDProject.StopSimulations();
                InsightApp.Current.NewNotificationWindow("Simulation Control", "Stopping simulations...", null, false, true);
            }
        }

        private void Manager_QueueStopped(object sender, EventArgs e)
        {
            // The handler hides the notification with a success message and then unsubscribes, so
            // it runs once per stop.
            InsightApp.Current.NotificationWindow.HideWindow("Simulations stopped successfully.", true, 1);
            CFDProject.CurrentCFDProject.Scheduler.QueueStopped -= Manager_QueueStopped;
        }

        private List<SolverWork> getSelectedItems()
        {
            // The selected rows of the scheduled grid are read as SolverWork items and copied into
            // a new list.
            return dataGrid_Scheduled.SelectedItems.Cast<SolverWork>().ToList();
        }

        private void moveSelectedUp_Click(object sender, RoutedEventArgs e)
        {
            if (CFDProject.CurrentCFDProject != null)
            {
                CFDProject.CurrentCFDProject.Scheduler.MoveItems(getSelectedItems(), true, true);
            }
            // Marking the event handled stops it from bubbling to parent elements.
            e.Handled = true;
        }

        private void moveSelectedDown_Click(object sender, RoutedEventArgs e)
        {
            if (CFDProject.CurrentCFDProject != null)
            {
                CFDProject.CurrentCFDProject.Scheduler.MoveItems(getSelectedItems(), false, true);
            }
            e.Handled = true;
        }

        private void removeSelected_Click(object sender, RoutedEventArgs e)
        {
            if (CFDProject.CurrentCFDProject != null)
            {
                var selected = getSelectedItems();
                // The simulations are removed from the schedule only when the scheduler reports
                // that it removed the items.
                if (selected != null && CFDProject.CurrentCFDProject.Scheduler.RemoveItems(selected, true))
                {
                    selected.ForEach(sw => sw.Wrapper.Simulation.RemoveFromSchedule());
                }
            }
            e.Handled = true;
        }

        private void moveSelectedToTop_Click(object sender, RoutedEventArgs e)
        {
            if (CFDProject.CurrentCFDProject != null)
            {
                CFDProject.CurrentCFDProject.Scheduler.MoveItemsToTop(getSelectedItems(), true);
            }
            e.Handled = true;
        }
        #endregion

        #region Button callbacks for errors
        /// <summary>
        /// Handler of the debug command; does nothing.
        /// </summary>
        /// <param name="param">Unused.</param>
        private void DebugApplication(object param)
        {
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        /// <param name="param">Unused.</param>
        private void ExitApplication(object param)
        {
            InsightApp.Current.Quit();
        }

        /// <summary>
        /// Handles the selection change of the tab control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion

        #region Related to Simulation Scheduler
        private void moveSelectedToSchedule_Click(object sender, RoutedEventArgs e)
        {
            // Each selected row of the unscheduled grid is started through its wrapper.
            var list = dataGrid_Unscheduled.SelectedItems.Cast<CFDSimulationWrapper>().ToList();
            if (list != null)
            {
                list.ForEach(s => s.Start());
            }
            e.Handled = true;
        }

        #endregion

        #region Trial and Licensing Handling

        private void menuItemLicenseManager_Click(object sender, RoutedEventArgs e)
        {
            AppLicenseWindow.ShowNew(false);
        }

        #endregion

        private void buttonAppUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The product name shown in the question is looked up for the running product.
            if (InsightApp.IssueYesNoQuestion("Update " + InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " to the latest version now?", "Update") == MessageBoxResult.Yes)
            {
                // The install flag is set before quitting through the same path as the Quit
                // command.
                Updater.Singleton.ShouldInstallUpdate = true;
                ExitApplication(null);
            }
        }

        private void DataGrid_Scheduled_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var scheduler = CFDProject.CurrentCFDProject.Scheduler;
            // A double-click opens the scheduler's current simulation, not the row that was
            // clicked, and does nothing if no simulation is current.
            if (scheduler.CurrentSimulationWrapper != null)
            {
                scheduler.CurrentSimulationWrapper.ViewInController(null);
            }
        }

        #region Property changed notification

        /// <summary>
        /// Defines the event for property changed in the model.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void addManager_Click(object sender, RoutedEventArgs e)
        {
            CFDProject.CurrentCFDProject.Scheduler.TryAddSolver();
        }

        private void removeManager_Click(object sender, RoutedEventArgs e)
        {
            // A solver is stopped only when more than one is running, so at least one keeps
            // running.
            if (CFDProject.CurrentCFDProject.Scheduler.NumRunning > 1)
            {
                CFDProject.CurrentCFDProject.Scheduler.TryStopSolver();
            }
        }

        private void ctxMenuResetAll_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes proceeds; No and Cancel both leave the simulations untouched. Only
            // simulations accessible to this project are reset.
            if (InsightApp.IssueYesNoCancelWarning("This will reset all simulations associated with this file.\n\nContinue?", "Reset All Warning") == MessageBoxResult.Yes)
            {
                CFDSimulationWrapper.Reset(CFDProject.CurrentCFDProject.AllSimulations.Where(w => w.AccessibleToProject).ToList());
            }
        }

        private void ctxMenuResetAllCrashed_Click(object sender, RoutedEventArgs e)
        {
            var crashed = CFDProject.CurrentCFDProject.AllSimulations.Where(w => w.AccessibleToProject && w.IsCrashed).ToList();
            // When nothing has crashed, an information message replaces the confirmation and
            // nothing is reset.
            if (crashed.Count == 0)
            {
                InsightApp.IssueInfo("There are no crashed simulations in the current project", "Reset Simulations");
                return;
            }
            if (InsightApp.IssueYesNoCancelWarning("This will reset all crashed simulations associated with this file.\n\nContinue?", "Reset All Crashed Warning") == MessageBoxResult.Yes)
            {
                CFDSimulationWrapper.Reset(crashed);
            }
        }
    }
}
