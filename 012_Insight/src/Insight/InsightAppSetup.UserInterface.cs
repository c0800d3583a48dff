/*
 * Holds the viewport preferences and the tutorial folder as part of the product's saved setup.
 * Each preference is a field with its default and a property whose Category, DisplayName and
 * Description attributes supply the property grid's text. Every setter passes through SetAndSave,
 * which raises NotifyPropertyChanged and calls the product's Save only when the value really
 * changes. The tutorial folder is stored with a trailing separator; it is checked on disk and, on
 * request, chosen through a folder dialog.
 */
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Xml.Serialization;
using devDept.Eyeshot;
using Insight.Common;

namespace Insight
{
    /// <summary>
    /// The viewport's preferences (view cube, pick tools, camera moves, hardware acceleration),
    /// saved with the product's settings.
    /// </summary>
    public partial class InsightAppSetup
    {
        /// <summary>
        /// The initializer is the default a fresh setup gets, and Deserialize falls back to a fresh
        /// setup when the settings file is missing or unreadable.
        /// </summary>
        bool viewCubeVisible = true;
        [Category("Viewport"), DisplayName("Show View Cube"), Description("Set whether the view cube is shown.")]
        public bool ViewCubeVisible
        {
            get { return viewCubeVisible; }
            // SetAndSave always assigns, but it compares with EqualityComparer default, so setting
            // the same value again neither notifies nor saves.
            set { SetAndSave(ref viewCubeVisible, value, "ViewCubeVisible"); }
        }

        bool autoSizeViewCube = true;
        [Category("Viewport"), DisplayName("Auto-size View Cube"), Description("Size the view cube from the viewport's button size instead of View Cube Size.")]
        public bool AutoSizeViewCube
        {
            get { return autoSizeViewCube; }
            set { SetAndSave(ref autoSizeViewCube, value, "AutoSizeViewCube"); }
        }

        int viewCubeSize = 200;
        [Category("Viewport"), DisplayName("View Cube Size"), Description("The size of the view cube in pixels (at least 10).")]
        public int ViewCubeSize
        {
            get { return viewCubeSize; }
            set { SetAndSave(ref viewCubeSize, value, "ViewCubeSize"); }
        }

        Color viewCubeFaceColor = Color.White;
        /// <summary>
        /// XmlSerializer writes this Color as an XmlColor element, as the attribute declares; the
        /// same holds for PickToolColor.
        /// </summary>
        [Category("Viewport"), DisplayName("View Cube Color"), Description("The color of the view cube's faces."), XmlElement(Type = typeof(XmlColor))]
        public Color ViewCubeFaceColor
        {
            get { return viewCubeFaceColor; }
            set { SetAndSave(ref viewCubeFaceColor, value, "ViewCubeFaceColor"); }
        }

        rotationType rotationStyle = rotationType.Trackball;
        [Category("Viewport"), DisplayName("Rotation Style"), Description("How the mouse rotates the view.")]
        public rotationType RotationStyle
        {
            get { return rotationStyle; }
            set { SetAndSave(ref rotationStyle, value, "RotationStyle"); }
        }

        bool wireframeOnCameraChange;
        [Category("Viewport"), DisplayName("Wireframe While Moving"), Description("Show wireframe while the mouse moves the camera.")]
        public bool WireframeOnCameraChange
        {
            get { return wireframeOnCameraChange; }
            set { SetAndSave(ref wireframeOnCameraChange, value, "WireframeOnCameraChange"); }
        }

        Color pickToolColor = Color.Magenta;
        [Category("Viewport"), DisplayName("Pick Tool Color"), Description("The color of picked points and selections."), XmlElement(Type = typeof(XmlColor))]
        public Color PickToolColor
        {
            get { return pickToolColor; }
            set { SetAndSave(ref pickToolColor, value, "PickToolColor"); }
        }

        int pickToolDisplayAccuracy = 2;
        [Category("Viewport"), DisplayName("Pick Tool Accuracy"), Description("Decimal places of the coordinates the pick tool shows.")]
        public int PickToolDisplayAccuracy
        {
            get { return pickToolDisplayAccuracy; }
            set { SetAndSave(ref pickToolDisplayAccuracy, value, "PickToolDisplayAccuracy"); }
        }

        bool turnOffHardwareAcceleration;
        [Category("Viewport"), DisplayName("Turn Off Hardware Acceleration"), Description("Draw without the graphics card; takes effect at the next start.")]
        public bool TurnOffHardwareAcceleration
        {
            get { return turnOffHardwareAcceleration; }
            set { SetAndSave(ref turnOffHardwareAcceleration, value, "TurnOffHardwareAcceleration"); }
        }

        /// <summary>
        /// Folder of the tutorial geometry files, ending with a directory separator.
        /// </summary>
        public string TutorialDirectory
        {
            get => tutorialDirectory;
            set
            {
                // Null and empty values stay as they are; any other value gets exactly one
                // separator appended if it lacks one. For example, with separator '\' the value
                // "C:\Tutorials" becomes "C:\Tutorials\", while "C:\Tutorials\" is kept unchanged.
                tutorialDirectory = string.IsNullOrEmpty(value) || value.EndsWith(Path.DirectorySeparatorChar.ToString()) ? value : value + Path.DirectorySeparatorChar;
                // Unlike SetAndSave, this setter notifies and saves on every assignment, even when
                // the value is unchanged.
                NotifyPropertyChanged(nameof(TutorialDirectory));
                Save();
            }
        }
        string tutorialDirectory = "";

        /// <summary>
        /// True when the tutorial folder exists; with askIfMissing, a folder is asked for when it does not.
        /// </summary>
        internal bool CheckTutorialDirectory(bool askIfMissing)
        {
            // An empty folder counts as missing, so Directory.Exists is never asked about "".
            if (!string.IsNullOrEmpty(TutorialDirectory) && Directory.Exists(TutorialDirectory)) return true;
            if (!askIfMissing) return false;
            var dialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog { Description = "Select the tutorial folder", UseDescriptionForTitle = true };
            // Assigning through the property applies the separator rule, notifies and saves.
            // Cancelling leaves the stored folder unchanged, and the check below then repeats the
            // earlier result.
            if (dialog.ShowDialog() == true) TutorialDirectory = dialog.SelectedPath;
            return !string.IsNullOrEmpty(TutorialDirectory) && Directory.Exists(TutorialDirectory);
        }

        /// <summary>
        /// Path.Combine with an empty TutorialDirectory yields fileName alone, so the file is then
        /// looked up relative to the working directory.
        /// </summary>
        internal bool CheckFileInTutorialDirectory(string fileName) => File.Exists(Path.Combine(TutorialDirectory, fileName));
    }
}
