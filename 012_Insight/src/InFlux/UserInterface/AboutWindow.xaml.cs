/*
 * Sets up the About dialog. It shows the current product's icon and the application's version and
 * build string, and it is owned by the application's main window.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Insight;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutUsWindow : Window
    {
        public AboutUsWindow()
        {
            InitializeComponent();
            // The icon path is looked up by the current product and joined to the application pack
            // URI, so each product shows its own icon.
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            this.Owner = Application.Current.MainWindow;
            VersionTextBlock.Text = InsightAppSetup.Singleton.AppStringWithBuild;
        }
       
        
    }
}
