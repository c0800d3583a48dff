/*
 * Builds the about dialog by loading the running product's icon from the application's resources,
 * making the main window its owner and showing the application string with its build.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using Insight;
using LogicNP.CryptoLicensing;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutUsWindow : Window
    {
        public AboutUsWindow()
        {
            this.InitializeComponent();
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            // An owned window stays above its owner and closes when the owner closes.
            this.Owner = Application.Current.MainWindow;
            VersionTextBlock.Text = InsightAppSetup.Singleton.AppStringWithBuild;
        }
    }
}
