using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Insight.AutoUpdating;

namespace Insight.UserInterface
{
    /// <summary>
    /// Offers the downloaded update: installing it closes the program, which installs the update
    /// on the way out.
    /// </summary>
    public partial class UpdateNotification : Window
    {
        public UpdateNotification(string nextVersion)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            textBlockMessage.Text = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " " + nextVersion + " has been downloaded. Install it now?";
        }

        private void buttonInstall_Click(object sender, RoutedEventArgs e)
        {
            // Set before quitting: the install decision is read on the way out.
            Updater.Singleton.ShouldInstallUpdate = true;
            Close();
            InsightApp.Current.Quit();
        }
    }
}
