/*
 * Shows a getting-started window. Closing it, by the button or any other way, returns focus to the
 * main window and clears Detect3DAppSetup's ShowGettingStartedWindow flag.
 */
using Insight;
using System.Windows;

namespace Detect3D.UserInterface
{
    public partial class GettingStartedWindow : Window
    {
        public GettingStartedWindow()
        {
            InitializeComponent();
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new System.Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();

            // Cleared on every close, because closeButton_Click also goes through Close and so
            // through this handler.
            Detect3DAppSetup.Singleton.ShowGettingStartedWindow = false;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
