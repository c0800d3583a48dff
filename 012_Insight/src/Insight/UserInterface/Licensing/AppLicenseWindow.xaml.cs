using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Insight.UserInterface.Licensing
{
    /// <summary>
    /// Shows the mode the program runs in and the user's licence serials; a serial added here is
    /// stored and the licences are checked again (InsightAppSetup.HandleStartUpLicensing).
    /// </summary>
    public partial class AppLicenseWindow : Window
    {
        /// <summary>
        /// At start-up the window opens only when no licence was found (viewing mode); from the
        /// menu it always opens.
        /// </summary>
        internal static void ShowNew(bool atStartUp)
        {
            if (atStartUp && InsightAppSetup.Singleton.AppMode != AppMode.Viewing)
                return;
            new AppLicenseWindow().ShowDialog();
        }

        AppLicenseWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            listBoxSerials.ItemsSource = LicenseSerialsDatabase.UserLicenses.LicenseSerials;
            ShowMode();
        }

        void ShowMode()
        {
            textBlockMode.Text = InsightAppSetup.Singleton.AppString + ": " + InsightAppSetup.Singleton.AppMode.Description;
        }

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            string serial = textBoxSerial.Text.Trim();
            if (serial.Length == 0 || LicenseSerialsDatabase.UserLicenses.LicenseSerials.Contains(serial))
                return;
            LicenseSerialsDatabase.UserLicenses.LicenseSerials.Add(serial);
            LicenseSerialsDatabase.UserLicenses.Serialize();
            InsightAppSetup.Singleton.HandleStartUpLicensing();
            textBoxSerial.Clear();
            ShowMode();
        }
    }
}
