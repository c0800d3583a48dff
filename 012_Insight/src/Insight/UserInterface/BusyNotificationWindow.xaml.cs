using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Insight.Common;
using Insight.Common.Units;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for BusyNotificationWindow.xaml
    /// </summary>
    public partial class BusyNotificationWindow : Window
    {
        /// <summary>
        /// Holds to the message for the window or sets the window to display the message.
        /// </summary>
        public string Message
        {
            get { return DisplayText.Text; }
            set { DisplayText.Text = value; }
        }
        /// <summary>
        /// While false, losing keyboard focus pulls focus straight back to this window. It is set
        /// true only just before closing, so the owner can take focus again.
        /// </summary>
        bool AllowLoseFocus = false;

        bool allowCancel = false;
        public bool AllowCancel
        {
            get { return allowCancel; }
            set
            {
                allowCancel = value;
                cancelButton.Visibility = allowCancel ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        internal bool CancelFlag = false;
        internal bool IsClosed = false;

        /// <summary>
        /// Creates a new instance of this window.
        /// </summary>
        internal BusyNotificationWindow() : this("", "") { }
        /// <summary>
        /// Creates a new instance of this window.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="owner">The owner of the window.</param>
        /// <param name="setProgressIndeterminate">if true then the progress bar is set to a continuous mode.</param>
        internal BusyNotificationWindow(string titletext, string message, Window owner = null, bool setProgressIndeterminate = true)
        {
            // Any failure to assign an owner is ignored, so the window is still built and shown
            // without one.
            try
            {
                Owner = owner == null ? Application.Current.MainWindow : owner;
            }
            catch (Exception) { }
            InitializeComponent();
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            TitleText.Text = titletext;
            Message = message;
            if (setProgressIndeterminate)
            {
                SetProgressBarIndeterminate(true);
            }
            this.SuccessTick.Visibility = System.Windows.Visibility.Hidden;
            this.FailureCross.Visibility = System.Windows.Visibility.Hidden;
            this.ProgressBar.Foreground = new SolidColorBrush(Utilities.ColorConversion(InsightProductSettings.UIAccentColor[InsightAppSetup.ThisProduct]));
        }

        /// <summary>
        /// Sets how the progress bar is displayed.
        /// </summary>
        /// <param name="value">If true, then the progress bar will run in continuous mode.  
        /// If false, then the progress bar will display a bar along the progress bar as a function of the setting
        /// of the SetProgressBar method.
        /// In both cases, the cancel button is still accessible."/>
        /// </param>
        internal void SetProgressBarIndeterminate(bool value = true)
        {
            this.ProgressBar.Dispatcher.Invoke(() =>
            {
                this.ProgressBar.IsIndeterminate = value;
                ClearProgressBarText();
            });
        }

        /// <summary>
        /// Sets the progress bar to display progress (up to 100%) along the progress bar - a number.
        /// </summary>
        /// <param name="value">A number to set how far along the progress bar show go.</param>
        /// <param name="includeText">Include text in the bar.</param>
        internal void SetProgressBar(double value, bool includeText = false)
        {
            // Text is produced only for a finite value. For example, 42.6 with includeText gives
            // "43%", while NaN gives an empty string.
            SetProgressBar(value, (includeText && !double.IsInfinity(value) && !double.IsNaN(value)) ? (value.ToString("0") + "%") : "");
        }

        internal void SetProgressBar(double value, string text)
        {
            ProgressBar.Dispatcher.Invoke(() =>
            {
                this.ProgressBar.IsIndeterminate = false;
                // A NaN or infinite value leaves the bar position and centre text unchanged, but
                // the bar still leaves indeterminate mode.
                if (!double.IsInfinity(value) && !double.IsNaN(value))
                {
                    this.ProgressBar.Value = value;
                    ProgressBarTextCenter.Text = text;
                }
            });
        }

        /// <summary>
        /// Shows the tick, or the cross and a red bar, fills the bar, and then closes the window
        /// after secs seconds.
        /// </summary>
        internal void HideWindow(string message, bool success = true, int secs = 1)
        {
            InsightApp.InUIThread(() =>
            {
                Message = message;
                if (success)
                {
                    this.SuccessTick.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.FailureCross.Visibility = System.Windows.Visibility.Visible;
                    ProgressBar.Foreground = Brushes.Red;
                }
                SetProgressBar(100, false);
                // The timer runs on the UI dispatcher, so the close happens on the UI thread
                // without further marshalling.
                DispatcherTimer Timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(secs)
                };
                Timer.Tick += TimerTick;
                Timer.Start();
            });
        }

        internal void HideWindowNow()
        {
            InsightApp.InUIThreadInline(() => HideWindowNowUnsafe());
        }
        /// <summary>
        /// Does no thread marshalling, so it must be called on the UI thread.
        /// </summary>
        internal void HideWindowNowUnsafe()
        {
            SetProgressBar(0, false);
            // Must be set before Close so the focus handler does not pull focus back while the
            // window is closing.
            AllowLoseFocus = true;
            Close();
            if (Owner != null)
            {
                Owner.Focus();
                Owner.Activate();
            }
        }

        void TimerTick(object sender, EventArgs e)
        {
            // The timer fires only once. It is stopped and unsubscribed on the first tick, so the
            // window is closed a single time.
            DispatcherTimer t = (DispatcherTimer)sender;
            t.Stop();
            t.Tick -= TimerTick;
            HideWindowNow();
        }

        internal void UpdateText(string message)
        {
            InsightApp.InUIThread(() =>
            {
                Message = message;
            });
        }

        internal void UpdateTitle(string message)
        {
            InsightApp.InUIThread(() =>
            {
                TitleText.Text = message;
            });
        }

        internal void UpdateLeftProgressBarText(string message)
        {
            // Queued without waiting, so the text changes after this call returns.
            this.ProgressBar.Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressBarTextLeft.Text = message;
            }));
        }
        internal void UpdateRightProgressBarText(string message)
        {
            this.ProgressBar.Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressBarRight.Text = message;
            }));
        }

        internal void ClearProgressBarText()
        {
            this.ProgressBar.Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressBarTextCenter.Text = "";
                ProgressBarTextLeft.Text = "";
                ProgressBarRight.Text = "";
            }));
        }

        private void thisWindow_LostKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!AllowLoseFocus)
            {
                Focus();
            }
        }

        public event EventHandler CancelButtonClick;

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before handlers run, so both handlers and polling work see the
            // cancel request. The bar goes indeterminate because no further progress is known.
            CancelFlag = true;
            UpdateText("Cancelling...");
            this.SetProgressBarIndeterminate(true);
            CancelButtonClick?.Invoke(this, null);
        }

        private void ThisWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing always clears the flag, so reading CancelFlag after the window closes gives
            // false even if cancel was pressed.
            CancelFlag = false;
        }
        private void thisWindow_Closed(object sender, EventArgs e)
        {
            // Set once the window has closed and never reset, so this instance cannot be shown
            // again.
            IsClosed = true;
        }

        internal void UpdateProgressForSimplification(int compression, int numRemoved)
        {
            this.ProgressBar.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ProgressBar.Value = compression;
                ProgressBarTextLeft.Text = compression.ToString() + "% Compression";
                // "#,#" with the invariant culture turns 12345 into "12,345". Zero gives an empty
                // string, so the text reads " Triangles".
                ProgressBarRight.Text = numRemoved.ToString("#,#", CultureInfo.InvariantCulture) + " Triangles";
            }));
        }
    }
}
