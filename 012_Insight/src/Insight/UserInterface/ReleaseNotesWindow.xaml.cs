/*
 * A window that shows the product's release notes one version at a time. The constructor asks the
 * update web service for the version history asynchronously. When the answer arrives, the list can
 * be limited to versions not newer than the running one, and entry 0 is shown. Showing a version
 * cancels the running download and starts a new one for that version's zipped notes, tagged with
 * the version index so results meant for another version are dropped. The first zip entry is
 * loaded as RTF into the rich text box.
 */
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Net;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Insight.Common;
using Insight.AutoUpdating;
using System.IO;
using Ionic.Zip;

namespace Insight.UserInterface
{
    public partial class ReleaseNotesWindow :Window
    {
        /// <summary>
        /// Null until the service answers.
        /// </summary>
        protected AppVersion[] VersionHistory;
        /// <summary>
        /// Index into VersionHistory of the version on screen; also passed as the user state of
        /// each download.
        /// </summary>
        protected int VisibleVersionIndex;
        /// <summary>
        /// Replaced by a new WebClient for every download in ShowReleaseNotes.
        /// </summary>
        WebClient DownloadClient = new WebClient();

        /// <summary>
        /// When true, versions newer than the running application are filtered out of the history.
        /// </summary>
        bool thisVersion;
        public ReleaseNotesWindow(bool showThisVersion = true)
        {
            thisVersion = showThisVersion;
            InitializeComponent();
            this.Owner = App.Current.MainWindow;
            // Both navigation buttons stay hidden until the history is known.
            btnPrevious.Visibility = Visibility.Collapsed;
            btnNext.Visibility = Visibility.Collapsed;
            var svc = new UpdateServiceSoapClient("UpdateServiceSoapProd");
            svc.GetProductVersionHistoryCompleted += svc_GetVersionHistoryCompleted;
            svc.GetProductVersionHistoryAsync(InsightProductSettings.WebProductNumbers[InsightAppSetup.ThisProduct].ToString());
            this.Icon = BitmapFrame.Create(new System.Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void svc_GetVersionHistoryCompleted(object sender, GetProductVersionHistoryCompletedEventArgs e)
        {
            // A service error, or an empty list after filtering, shows the error state instead of
            // notes.
            if (e.Error != null)
            {
                ShowErrorState();
            }
            else
            {
                VersionHistory = e.Result;
                if (thisVersion)
                {
                    // Versions are compared as System.Version, so "1.10" counts as newer than
                    // "1.9", which a string comparison would get wrong.
                    VersionHistory = VersionHistory.Where(v => new System.Version(v.Version) <= InsightAppSetup.Singleton.CurrentVersion).ToArray();
                }
                if (VersionHistory.Length == 0)
                {
                    ShowErrorState();
                    return;
                }
                if (VersionHistory.Length > 1)
                    btnPrevious.Visibility = Visibility.Visible;
                DownloadClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadClient_DownloadDataCompleted);
                SetVisibleVersionIndex(0);
            }
        }

        private void DownloadClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // Results for an index other than the one now shown are ignored, so switching quickly
            // cannot show stale notes. Cancelled downloads are not reported as errors, since
            // ShowReleaseNotes cancels the previous client on purpose.
            if (this.VisibleVersionIndex != (int)e.UserState)
                return;
            progressBar.Visibility = Visibility.Hidden;
            if (e.Error != null)
            {
                if (!e.Cancelled)
                    ShowErrorState();
            }
            else
            {
                using (MemoryStream ms = new MemoryStream(e.Result))
                {
                    using (ZipFile zip = ZipFile.Read(ms))
                    {
                        using (MemoryStream MemoryStream = new MemoryStream())
                        {
                            // Only the first entry of the archive is read.
                            zip[0].Extract(MemoryStream);
                            // Rewound after extraction so Load reads from the start.
                            MemoryStream.Position = 0;
                            txtReleaseNotes.Selection.Load(MemoryStream, System.Windows.DataFormats.Rtf);
                        }
                    }
                }
            }
        }

        private void ShowErrorState()
        {
            // Clears any notes and hides the progress bar before showing the error text.
            this.txtReleaseNotes.Document.Blocks.Clear();
            this.progressBar.Visibility = Visibility.Hidden;
            this.txtError.Visibility = Visibility.Visible;
        }
        private void HideErrorState()
        {
            this.txtError.Visibility = Visibility.Hidden;
        }

        private void ShowReleaseNotes(string version)
        {
            progressBar.Visibility = Visibility.Visible;
            // The old client is cancelled before it is replaced; its completion carries its own
            // index or a cancelled flag and is ignored.
            DownloadClient.CancelAsync();
            this.txtReleaseNotes.Document.Blocks.Clear();
            DownloadClient = new WebClient();
            DownloadClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadClient_DownloadDataCompleted);
            // The archive name is built from the version string, and VisibleVersionIndex goes
            // along as the user state.
            DownloadClient.DownloadDataAsync(new System.Uri("https://releasenotes.example/" + InsightProductSettings.BlobPathReleaseNotes[InsightAppSetup.ThisProduct] + "/notes_" + version + ".zip"), this.VisibleVersionIndex);
        }

        private void SetVisibleVersionIndex(int index)
        {
            HideErrorState();
            this.VisibleVersionIndex = index;
            this.txtTitle.Text = "Version " + VersionHistory[index].Version;
            // Next is hidden at index 0 and Previous at the last index, so the buttons keep the
            // index within 0 to Length-1. For example, with three versions at index 2, only Next
            // is visible.
            if (index == 0)
                this.btnNext.Visibility = Visibility.Collapsed;
            else
                this.btnNext.Visibility = Visibility.Visible;
            if (VersionHistory.Length == index + 1)
                this.btnPrevious.Visibility = Visibility.Collapsed;
            else
                this.btnPrevious.Visibility = Visibility.Visible;

            ShowReleaseNotes(VersionHistory[index].Version);
        }

        /// <summary>
        /// Previous moves to a higher index and Next to a lower one.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            SetVisibleVersionIndex(VisibleVersionIndex + 1);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            SetVisibleVersionIndex(VisibleVersionIndex - 1);
        }
    }
}
