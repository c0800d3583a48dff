using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Insight.UserInterface
{
    /// <summary>
    /// Edits the current project's options (Project.ProjectSettings) in a property grid.
    /// </summary>
    public partial class ProjectOptionsWindow : Window
    {
        public ProjectOptionsWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            propertyGrid.SelectedObject = Project.Current.ProjectSettings;
        }
    }
}
