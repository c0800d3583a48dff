/*
 * Proposes a camera name not yet used in the project's camera list, and on OK copies the
 * viewport's camera under the typed name into that list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Insight.Common;
using Insight.ViewModels;

namespace Insight.UserInterface
{
    /// <summary>
    /// Saves the viewport's current view as a named camera of the project; it becomes the
    /// selected camera.
    /// </summary>
    public partial class NewCameraWindow : Window
    {
        public NewCameraWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            // The default starts from "Camera" and goes through MakeNameUnique against the names
            // already in the list.
            textBoxName.Text = Utilities.MakeNameUnique("Camera", Project.Current.CameraList.Select(c => c.Name));
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The typed name is checked against the list again, so a name that is already taken
            // still yields a distinct camera; the copy takes target, distance, rotation,
            // projection, focal length and zoom, with AutoZoom off.
            var camera = new ViewCamera(AppViewModel.Viewport.Camera, Utilities.MakeNameUnique(textBoxName.Text, Project.Current.CameraList.Select(c => c.Name)));
            Project.Current.CameraList.Add(camera);
            Project.Current.SelectedCamera = camera;
            Close();
        }
    }
}
