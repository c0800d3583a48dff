using System;
using System.Linq;
using System.Windows;
using System.Resources;
using System.Windows.Interop;
using System.Threading;
using System.Windows.Threading;
using System.Media;
using Insight.UserInterface;
using MoreLinq;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Detect3D;
using MessageBox = Insight.UserInterface.MessageBox;

namespace Insight
{
    /// <summary>
    /// Central location for application level features like the main window and user interface interaction.
    /// </summary>
    internal class InsightApp
    {
        internal BusyNotificationWindow notificationWindow = new BusyNotificationWindow();

        /// <summary>
        /// The notification window.
        /// </summary>
        internal BusyNotificationWindow NotificationWindow { 
            // Each read queues, without waiting, a re-parenting to the current main window, so the
            // returned window may not have that owner yet, and any other owner set earlier is
            // replaced once the queued call runs.
            get{
                InUIThread(() => {
                    if (notificationWindow.Owner == null || notificationWindow.Owner != Application.Current.MainWindow) {
                        notificationWindow.Owner = Application.Current.MainWindow;
                    }
                });
                return notificationWindow;
            } 
            set{
                notificationWindow = value;
            } 
        }
        [NonSerialized]
        private QueuedWorkManager<Work> primaryWorkUnit = new QueuedWorkManager<Work>();

        /// <summary>
        /// The main work unit responsible for keeping the user interface functioning while
        /// work is being completed in a seperate thread.
        /// </summary>
        public QueuedWorkManager<Work> PrimaryWorkUnit { get { return primaryWorkUnit; } set { primaryWorkUnit = value; } }

        /// <summary>
        /// Add work to the primary work unit. This keeps the user interface running while work
        /// is processed in a seperate thread. Work units are processed in the order they are added.
        /// </summary>
        /// <param name="doWork">An <see cref="Action" /> that will be carried out.</param>
        /// <param name="workCompleted">An <see cref="Action" /> that will happen after the work is completed.
        /// This is generally used to dynamically update the user interface once the backend work is completed.</param>
        /// <param name="description">A description of the work that will be performed. This is used to update
        /// the progress window so it is useful to explain what is happening in detail.</param>
        internal void AddWorkUnit(Action doWork, Action workCompleted, string description)
        {
            // Enqueuing is posted to the UI thread, so this returns before the work is queued.
            // Posts from one thread keep their order, which preserves first-in, first-out
            // processing.
            InUIThread(() => {
                PrimaryWorkUnit.RunAsync(new Work(doWork, workCompleted, description), false);
            });
        }

        /// <summary>
        /// Add work to the primary work unit. This keeps the user interface running while work
        /// is processed in a seperate thread. Work units are processed in the order they are added.
        /// </summary>
        /// <param name="doWork">An <see cref="Action" /> that will be carried out.</param>
        /// <param name="workCompleted">An <see cref="Action" /> that will happen after the work is completed.
        /// This is generally used to dynamically update the user interface once the backend work is completed.</param>
        /// <param name="description">A description of the work that will be performed. This is used to update
        /// the progress window so it is useful to explain what is happening in detail.</param>
        internal void AddWorkUnitSync(Action doWork, Action workCompleted, string description)
        {
            // Enqueues on the calling thread without the dispatcher hop. Called right after
            // AddWorkUnit, this work can land ahead of the earlier, still-posted one.
            PrimaryWorkUnit.RunAsync(new Work(doWork, workCompleted, description), false);
        }


        /// <summary>
        /// Add work to the primary work unit. This keeps the user interface running while work
        /// is processed in a seperate thread. Work units are processed in the order they are added.
        /// </summary>
        /// <param name="doWork">An <see cref="Action" /> that will be carried out.</param>
        /// <param name="workCompleted">An <see cref="Action" /> that will happen after the work is completed.
        /// This is generally used to dynamically update the user interface once the backend work is completed.</param>
        /// <param name="description">A description of the work that will be performed. This is used to update
        /// the progress window so it is useful to explain what is happening in detail.</param>
        internal void AddWorkUnit(Action<object> doWork, Action<object> workCompleted, string description, object data)
        {
            // The data object travels with the two delegates inside Work; enqueuing is posted to
            // the UI thread as in the first overload.
            InUIThread(() => {
                PrimaryWorkUnit.RunAsync(new Work(doWork, workCompleted, description, data), false);
            });
        }


        /// <summary>
        /// Allows the user interface to be globally accessed.
        /// </summary>
        public static InsightApp Current { get { return current; } }

        /// <summary>
        /// Reports a percentage of how complete the work assigned to the primary work unit is. 
        /// Accordingly, the user interface will update itself with the input message.
        /// </summary>
        /// <param name="percentComplete">A value between from 0.0 to 100.0 indicating the percentage complete 
        /// of the work assigned to the primary work unit.</param>
        internal void ReportProgress(double percentComplete)
        {
            PrimaryWorkUnit.ReportProgress(percentComplete);
        }

        /// <summary>
        /// Reports a current activity within the work assigned to the primary work unit. 
        /// Accordingly, the user interface will update itself with the input message.
        /// </summary>
        /// <param name="message">The words to report to the user interface as a work message.</param>
        internal void ReportProgress(string message)
        {
            PrimaryWorkUnit.ReportProgress(message);
        }

        /// <summary>
        /// Resets the current progress report within the user interface.
        /// </summary>
        internal void ResetProgress()
        {
            PrimaryWorkUnit.ResetProgress();
        }

        /// <summary>
        /// Sets the UI in 'Indeterminate' mode as opposed to showing the exact percentage complete.
        /// </summary>
        /// <param name="caption">The caption to show at the top of the Progress window.</param>
        internal void MakeProgressIndeterminate(string caption)
        {
            PrimaryWorkUnit.MakeProgressIndeterminate(caption);
        }

        /// <summary>
        /// Queues the specified <see cref="Action"/> on the UI thread without waiting
        /// for the action to complete.
        /// </summary>
        /// <param name="action">The work to perform.</param>
        internal static void InUIThread(Action action)
        {
            // Returns at once; an exception thrown by the action surfaces on the UI thread, not to
            // the caller. Application.Current must already exist.
            Application.Current.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Calls the specified <see cref="Action"/> into the UI thread, pausing the execution
        /// until the action completes.
        /// </summary>
        /// <param name="action">The work to perform.</param>
        internal static void InUIThreadInline(Action action)
        {
            // On the UI thread the action runs immediately; elsewhere the caller blocks until the
            // UI thread has run it, and exceptions from the action are rethrown to the caller.
            if (ThisIsUIThread())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Pauses the thread from which this was called and waits for the UI to confirm
        /// completion of the specified action.
        /// </summary>
        /// <param name="action">The action for the UI thread to perform.</param>
        internal static void PauseThreadAndPerformUIAction(Action action)
        {
            // Posting and then waiting from the UI thread would block the very thread that has to
            // run the action, so it is run directly.
            if (ThisIsUIThread())
            {
                action();
                return;
            }
            ManualResetEvent signaller = new ManualResetEvent(false);
            InUIThread(() => {
                action();
                signaller.Set();
            });
            // The action must not throw; if it does, Set is never reached and this thread waits
            // forever.
            signaller.WaitOne();
        }


        /// <summary>
        /// Determines whether the calling thread is the main UI thread.
        /// </summary>
        /// <returns>true if the calling thread is the UI thread; otherwise, false.</returns>
        internal static bool ThisIsUIThread()
        {
            // True only on the thread that owns the application's dispatcher.
            return Application.Current.Dispatcher.CheckAccess();
        }


        /// <summary>
        /// Creates a new notification window to alert the user of an ongoing event.
        /// </summary>
        /// <param name="title">The title to use at the top of the notification window.</param>
        /// <param name="message">The message to portray at the bottom of the notification window.</param>
        /// <param name="owner">The <see cref="Window"/> which 'owns' the notification window.</param>
        /// <param name="showCancel">Whether to show the cancel button.</param>
        internal void NewNotificationWindow(string title, string message, Window owner = null, bool showCancel = false, bool indeterminateProgressBar = true)
        {
            // Creation must happen on the UI thread; other threads block until the window exists
            // and has been shown.
            if (ThisIsUIThread())
            {
                CreateNewNotificationWindow(title, message, owner, showCancel, indeterminateProgressBar);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
                new Action(
                delegate {
                    CreateNewNotificationWindow(title, message, owner, showCancel, indeterminateProgressBar);
                }));
            }
        }


        /// <summary>
        /// Creates a new notification window to alert the user of an ongoing event.
        /// </summary>
        /// <param name="title">The title to use at the top of the notification window.</param>
        /// <param name="message">The message to portray at the bottom of the notification window.</param>
        /// <param name="owner">The <see cref="Window"/> which 'owns' the notification window.</param>
        /// <param name="showCancel">Whether to show the cancel button.</param>
        private void CreateNewNotificationWindow(string title, string message, Window owner, bool showCancel, bool indeterminateProgressBar = true)
        {
            // Only one tracked notification window at a time: the previous one is closed before
            // the replacement is stored.
            if (NotificationWindow != null)
                NotificationWindow.Close();
            // Each read of NotificationWindow below queues a re-parenting to the main window, so
            // an owner passed in here is replaced once those queued calls run.
            NotificationWindow = new BusyNotificationWindow(title, message, owner, indeterminateProgressBar);
            // AllowCancel is only ever set to true here; false leaves the window's own default.
            if (showCancel)
                NotificationWindow.AllowCancel = showCancel;
            NotificationWindow.Show();
            NotificationWindow.Activate();
        }


        /// <summary>
        /// Creates a new notification window to alert the user of an ongoing event.
        /// </summary>
        /// <param name="title">The title to use at the top of the notification window.</param>
        /// <param name="message">The message to portray at the bottom of the notification window.</param>
        /// <param name="secs">The number of seconds to portray the notification window before closing.</param>
        /// <param name="owner">The <see cref="Window"/> which 'owns' the notification window.</param>
        internal static void NewPunchyNotificationWindow(string title, string message, int secs = 2, Window owner = null, bool beep = false)
        {
            // Not stored in NotificationWindow, so it neither replaces nor closes the tracked busy
            // window. The window is created directly, so call this on the UI thread.
            BusyNotificationWindow window = new BusyNotificationWindow(title, message, owner, true);
            window.Show();
            window.Activate();
            if (beep) { SystemSounds.Beep.Play(); }
            // Shown first, then handed the message and the delay; with the default it stays up for
            // 2 seconds.
            window.HideWindow(message, true, secs);
        }


        internal static void DoEvents()
        {
            // Blocks until the dispatcher has worked through everything queued above Background
            // priority, such as input and rendering, so the UI can update mid-operation.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>
        /// Quits the user interface.
        /// </summary>
        internal void Quit()
        {
            // The prompt only appears for a non-blank project; only a No answer stops the exit,
            // any other result shuts down.
            if (!Project.Current.IsBlank && MessageBox.Show("Are you sure you want to exit?", "Confirm exit", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            Application.Current.Shutdown();
        }


        #region MessageBox windowies 
        /// <summary>
        /// Issues a prompt to the user and regains primary focus once the message box goes away.
        /// </summary>
        /// <param name="message">The message to provide the user with.</param>
        /// <param name="caption">The caption to use at the top of the message prompt (enables the user to scan back in 
        /// the task bar at the bottom of their screen to see past messages they may have missed).</param>
        internal static void IssueInfo(string message, string caption)
        {
            // Runs inline, so the caller waits until the user dismisses the prompt.
            InUIThreadInline(() => {
                // Only an active busy window is hidden; an inactive one is left as it is.
                if (Current.NotificationWindow != null && Current.NotificationWindow.IsActive) {
                    Current.NotificationWindow.HideWindowNow(); //this prevents annoying messagebox from coming up behind the busy window
                }
                MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
            });
        }


        /// <summary>
        /// Issues an error prompt to the user and regains primary focus once the message box goes away.
        /// </summary>
        /// <param name="message">The message to provide the user with.</param>
        /// <param name="caption">The caption to use at the top of the message prompt (enables the user to scan back in 
        /// the task bar at the bottom of their screen to see past messages they may have missed).</param>
        /// <param name="useStandardMessageBox">Should the application use a custom message box, or the default default message box window - some cases
        /// (such as error message boxes that arise during a busynotification window process) require a default messagebox.</param>
        internal static void IssueError(string message, string caption, bool useStandardMessageBox = false)
        {
            // Shown directly on the calling thread with no dispatcher hop, so this path must be
            // called from the UI thread.
            if (useStandardMessageBox)
            {
                MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
            else
            {
                // The message is wrapped in a new Exception for the error window; this returns
                // before the window appears or closes.
                IssueError(new Exception(message), caption);
            }
        }


        /// <summary>
        /// Issues an error prompt to the user and regains primary focus once the message box goes away.
        /// This method uses the application's custom error window to report on an exception.
        /// </summary>
        /// <param name="ex">An exception to show the user.</param>
        /// <param name="caption">The caption to use at the top of the error window.</param>
        internal static void IssueError(Exception ex, string caption)
        {
            // Posted rather than run inline, so the caller carries on while the modal error window
            // is open.
            InUIThread(() => {
                new ExceptionWindow(ex, false, caption).ShowDialog();
            });
        }

        /// <summary>
        /// Issues a question prompt to the user and regains primary focus once the message box goes away.
        /// </summary>
        /// <param name="message">The message to provide the user with.</param>
        /// <param name="caption">The caption to use at the top of the message prompt (enables the user to scan back in 
        /// the task bar at the bottom of their screen to see past messages they may have missed).</param>
        /// <returns>The <see cref="MessageBoxResult"/> from the selection by the user.</returns>
        internal static MessageBoxResult IssueQuestion(string message, string caption)
        {
            // Unlike IssueInfo, these prompts neither marshal to the UI thread nor hide the busy
            // window, so call them from the UI thread. OK and Cancel, with Cancel as the default.
            return MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
        }


        /// <summary>
        /// Issues a question prompt to the user and regains primary focus once the message box goes away.
        /// </summary>
        /// <param name="message">The message to provide the user with.</param>
        /// <param name="caption">The caption to use at the top of the message prompt (enables the user to scan back in 
        /// the task bar at the bottom of their screen to see past messages they may have missed).</param>
        /// <returns>The <see cref="MessageBoxResult"/> from the selection by the user.</returns>
        internal static MessageBoxResult IssueYesNoQuestion(string message, string caption)
        {
            // Offers Yes, No and Cancel, with Cancel as the default.
            return MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Issues a warning prompt to the user and regains primary focus once the message box goes away.
        /// </summary>
        /// <param name="message">The message to provide the user with.</param>
        /// <param name="caption">The caption to use at the top of the message prompt (enables the user to scan back in 
        /// the task bar at the bottom of their screen to see past messages they may have missed).</param>
        /// <returns>The <see cref="MessageBoxResult"/> from the selection by the user.</returns>
        internal static MessageBoxResult IssueWarning(string message, string caption)
        {
            // OK and Cancel with a warning icon; Cancel is the default.
            return MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Issues a warning prompt to the user and regains primary focus once the message box goes away.
        /// </summary>
        /// <param name="message">The message to provide the user with.</param>
        /// <param name="caption">The caption to use at the top of the message prompt (enables the user to scan back in 
        /// the task bar at the bottom of their screen to see past messages they may have missed).</param>
        /// <returns>The <see cref="MessageBoxResult"/> from the selection by the user.</returns>
        internal static MessageBoxResult IssueYesNoWarning(string message, string caption)
        {
            // Yes and No only; No is the default.
            return MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
        }

        /// <summary>
        /// Issues a warning prompt to the user and regains primary focus once the message box goes away.
        /// </summary>
        /// <param name="message">The message to provide the user with.</param>
        /// <param name="caption">The caption to use at the top of the message prompt (enables the user to scan back in 
        /// the task bar at the bottom of their screen to see past messages they may have missed).</param>
        /// <returns>The <see cref="MessageBoxResult"/> from the selection by the user.</returns>
        internal static MessageBoxResult IssueYesNoCancelWarning(string message, string caption)
        {
            // Yes, No and Cancel; No is the default, not Cancel.
            return MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.No);
        }
        #endregion

        /// <summary>
        /// Built on first use of InsightApp, together with its notification window and work
        /// manager, by whichever thread gets there first; that thread owns the window.
        /// </summary>
        private static InsightApp current = new InsightApp();
        public InsightApp() { }
    }
}
