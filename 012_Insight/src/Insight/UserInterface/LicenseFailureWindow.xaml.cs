namespace Insight.UserInterface
{
    using Insight.Common;
    using System;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Interaction logic for LicenseFailureWindow.xaml
    /// </summary>
    public partial class LicenseFailureWindow : Window
        {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseFailureWindow"/> class.
        /// </summary>
        /// <param name="message">The message to display</param>
        internal LicenseFailureWindow(string message, bool closeOtherFailureWindows = true)
            {
            this.InitializeComponent();
            // The contact sentence is appended to every message, including ones built from an
            // exception.
            this.mainTextBlock.Text = message + "\n\nPlease contact your license administrator or email support@cfd-vendor.example for assistance.";

            // This runs before Owner is set. The new window is therefore not yet among the main
            // window's owned windows and cannot close itself.
            if (closeOtherFailureWindows)
                CloseAll();

            // Once owned, this window will be found and closed by the next CloseAll.
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            this.Closing += LicenseFailureWindow_Closing;
            }

        private void LicenseFailureWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
            this.Owner.Activate();
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseFailureWindow"/> class.
        /// </summary>
        /// <param name="ex">The exception</param>
        internal LicenseFailureWindow(Exception ex)
            : this(ex.Message)
            {
            }

        /// <summary>
        /// Close window
        /// </summary>
        /// <param name="sender">Object generating the event</param>
        /// <param name="e">Event args</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
            {
            this.Close();
            }

        /// <summary>
        /// Closes any open failure windows
        /// </summary>
        internal static void CloseAll()
            {
            // ToList takes all matches before any is closed, so closing windows does not disturb
            // the enumeration.
            InsightApp.InUIThreadInline(() =>
            {
            // Close other open license failure messages
            Application.Current.MainWindow.OwnedWindows.OfType<LicenseFailureWindow>().ToList().ForEach(w => w.Close());
            });
            }
        }
}
