using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Insight.UserInterface
{
    /// <summary>
    /// Edits the current project's title, people, company, contact and notes.
    /// </summary>
    public partial class ProjectInfoWindow : Window
    {
        public ProjectInfoWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            DataContext = Project.Current;
        }
    }
}
