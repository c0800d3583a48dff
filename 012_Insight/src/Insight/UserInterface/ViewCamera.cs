using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using devDept.Eyeshot;
using devDept.Geometry;
using Insight.Common;
using Microsoft.Win32;

namespace Insight.UserInterface
{
    /// <summary>
    /// A named view of the project's camera list: the preset views (which cannot be deleted), the
    /// cameras the user saves, and the cameras that look at an item. Selecting it
    /// (Project.SelectedCamera) sets the viewport's camera to it.
    /// </summary>
    [Serializable]
    public class ViewCamera : Camera
    {
        const string fileFilter = "Camera files (*.camera)|*.camera";

        public string Name { get; set; }

        /// <summary>
        /// False for the preset views.
        /// </summary>
        public bool CanDelete { get; set; }

        /// <summary>
        /// Whether the view is zoomed to fit the model when the camera is selected.
        /// </summary>
        public bool AutoZoom { get; set; }

        public ViewCamera(string name, bool autoZoom, Point3D target, double distance, Quaternion rotation, projectionType projectionMode, double focalLength, double zoomFactor, bool canDelete = true)
        {
            Name = name;
            AutoZoom = autoZoom;
            CanDelete = canDelete;
            Target = target;
            Distance = distance;
            Rotation = rotation;
            ProjectionMode = projectionMode;
            FocalLength = focalLength;
            ZoomFactor = zoomFactor;
        }

        /// <summary>
        /// A copy of the viewport's camera under a name.
        /// </summary>
        public ViewCamera(Camera camera, string name, bool canDelete = true)
            : this(name, false, camera.Target, camera.Distance, camera.Rotation, camera.ProjectionMode, camera.FocalLength, camera.ZoomFactor, canDelete)
        {
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Writes this camera to a file the user chooses.
        /// </summary>
        internal void Export()
        {
            var dialog = new SaveFileDialog { Filter = fileFilter, FileName = Name };
            if (dialog.ShowDialog() != true)
                return;
            using (var stream = File.Create(dialog.FileName))
                new BinaryFormatter().Serialize(stream, this);
        }

        /// <summary>
        /// Reads a camera from a file the user chooses and adds it, under a name not yet taken, to
        /// the project's camera list; select makes it the current view.
        /// </summary>
        internal static void Import(bool select = false)
        {
            var dialog = new OpenFileDialog { Filter = fileFilter };
            if (dialog.ShowDialog() != true)
                return;
            ViewCamera camera;
            using (var stream = File.OpenRead(dialog.FileName))
                camera = (ViewCamera)new BinaryFormatter { Binder = new SavedFileBinder() }.Deserialize(stream);
            camera.Name = Utilities.MakeNameUnique(camera.Name, Project.Current.CameraList.Select(c => c.Name));
            camera.CanDelete = true;
            Project.Current.CameraList.Add(camera);
            if (select)
                Project.Current.SelectedCamera = camera;
        }
    }
}
