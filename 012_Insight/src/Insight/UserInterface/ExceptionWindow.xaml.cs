/*
 * Shows an exception to the user with its message, full details and, for one recognised error,
 * resolution steps. The constructors chain so that the parameterless one always runs first: it
 * loads the markup, sets the icon and owner, and fills the shutdown notice. Assigning Ex then
 * fills the description and details and runs the known-error check, which sets IsKnownError. The
 * internal overload applies the fatal flag and an optional title last. The buttons close the
 * window or copy the full exception text, and closing hands activation back to the main window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Insight.UserInterface
    {
    /// <summary>
    /// Interaction logic for ExceptionWindow.xaml
    /// </summary>
    public partial class ExceptionWindow : Window, INotifyPropertyChanged
        {
        private Exception ex;
        /// <summary>
        /// Starts true, but the setter is not run by the parameterless or single-exception
        /// constructors, so until IsFatal is assigned the notice's visibility comes from the
        /// markup.
        /// </summary>
        private bool isFatal = true;
        public bool IsFatal
            {
            get
                {
                return isFatal;
                }
            set
                {
                isFatal = value;
                // The setter touches textBlockFatal directly, so it may only run after
                // InitializeComponent has created the control, as the constructors ensure.
                if (isFatal == true)
                    textBlockFatal.Visibility = Visibility.Visible;
                else
                    textBlockFatal.Visibility = Visibility.Collapsed;
                }
            }

        public Exception Ex
            {
            get
                {
                return ex;
                }
            set
                {
                ex = value;
                // Assigning null stores null but leaves the earlier texts and IsKnownError as they
                // were.
                if (ex != null)
                    {
                    textBlockDescription.Text = ex.Message;
                    textBlockDetails.Text = ex.ToString();
                    // The known-error check reads the ex field, so the field must already be
                    // assigned, as it is a few lines above.
                    IsKnownError = TestIfErrorIsKnownError();
                    }
                }
            }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool isKnownError;
        public bool IsKnownError
            {
            get
                {
                return isKnownError;
                }
            set
                {
                isKnownError = value;
                // Raised on every assignment, even when the value is unchanged, so bindings on
                // IsKnownError refresh each time an exception is set.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this);
                }
            }

        public ExceptionWindow()
            {
            this.InitializeComponent();
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct], UriKind.Absolute));
            // Skipped when there is no main window yet or this window is itself the main window,
            // because WPF rejects a window owning itself.
            if (Application.Current.MainWindow != null && this != Application.Current.MainWindow)
                this.Owner = Application.Current.MainWindow;

            if (this.textBlockFatal != null)
                this.textBlockFatal.Text = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " will now shut down. Please copy details of this error and email support@cfd-vendor.example";
            }

        public ExceptionWindow(Exception exception)
            : this()
            {
            // Goes through the Ex setter, so the message, details and known-error state are filled
            // here.
            this.Ex = exception;
            }

        internal ExceptionWindow(string message)
            : this(new Exception(message))
            { }

        /// <summary>
        /// Chains through the exception constructor, so the texts are filled before the fatal flag,
        /// title and details expander are applied.
        /// </summary>
        internal ExceptionWindow(Exception exception, bool fatal = true, string titleText = null)
            : this(exception)
            {
            IsFatal = fatal;
            if (titleText != null)
                textBlockTitle.Text = titleText;
            if (!fatal)
                this.Title = "";

            // A non-fatal error starts with its details collapsed; the Expander_Collapsed handler
            // then hides the scroll area.
            if (!IsFatal)
                expanderDetails.IsExpanded = false;
            }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
            // Reactivates the main window, if one exists, so focus does not stay lost after this
            // window goes.
            if (Application.Current.MainWindow != null)
                Application.Current.MainWindow.Activate();   
            }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
            {
            this.Close();
            }

        private void buttonCopyToClipboard_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                // Any failure here, including a null Ex or an unavailable clipboard, is swallowed,
                // so the confirmation appears only after a successful copy.
                Clipboard.SetText(this.Ex.ToString());
                InsightApp.NewPunchyNotificationWindow("Copy to Clipboard", "The error message has been copied to the clipboard.");
                }
            catch (Exception)
                { }
            }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
            {
            // The null check covers the handler running while the markup is still loading, before
            // scrollDetails is assigned.
            if (scrollDetails != null)
                scrollDetails.Visibility = Visibility.Visible;
            }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
            {
            if (scrollDetails != null)
                scrollDetails.Visibility = Visibility.Collapsed;
            }

        /// <summary>
        /// Determines if exception is know error or has a message that needs to be displayed
        /// </summary>
        bool TestIfErrorIsKnownError()
            {
            // Matching is a case-sensitive substring test on the message only. On a match the
            // resolution text is filled with the product name and the known-error image and text
            // are shown.
            if (ex != null && ex.Message.Contains("Teigha"))
                {
                this.textBlockResolution.Text = @"
1. Download and install the Microsoft Visual C++ 2012 Redistributable from the URL below. 

 https://www.microsoft.com/en-us/download/details.aspx?id=30679 

2. Restart " + InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + ".\n";

                this.knownErrorImage.Visibility = Visibility.Visible;
                this.knownErrorText.Visibility = Visibility.Visible;
                return true;
                }

            // No match leaves the resolution controls as they were; nothing here hides them again.
            return false;
            }

        }
    }
