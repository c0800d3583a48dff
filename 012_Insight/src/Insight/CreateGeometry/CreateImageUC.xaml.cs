/*
 * Builds a live preview of an imported raster image placed on the active canvas plane, and adds it
 * to the geometry project's image list. Importing a file sets the image and an initial
 * fit-to-canvas scale. SetPicture rebuilds a Picture entity from the image, scale, rotation and
 * the offset between two matching points, and the preview methods put that entity into the
 * viewport's preview layer. Showing or hiding the control resets all inputs and subscribes to or
 * unsubscribes from active canvas changes, which trigger redraws. Adding deep-clones the current
 * picture into a CGImage and then resets the inputs.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.ViewModels;
using Microsoft.Win32;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for CreateImageUC.xaml
    /// </summary>
    public partial class CreateImageUC : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 1; the ScaleVector setter writes into this object's Value rather than
        /// replacing the object.
        /// </summary>
        Insight.Maths.LengthPoint scalingLength = new Insight.Maths.LengthPoint(1);
        
        public CreateImageUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }
        /// <summary>
        /// Returns the project's active canvas, or null when none is active, in which case
        /// SetPicture declines to build.
        /// </summary>
        public Canvas Canvas
        {
            get 
            {
                if (Project.Current.GeometryProject.ActiveCanvas != null)
                    return Project.Current.GeometryProject.ActiveCanvas;
                else
                    return null;
            }
        }

        /// <summary>
        /// Last entity built by SetPicture, shared by the preview, add and expand handlers; set to
        /// null after an image is added.
        /// </summary>
        Picture currentPicture;

        // Image
        System.Drawing.Image image;
        [Browsable(false)]
        public System.Drawing.Image Image { get { return image; } set { image = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Image"); if (image == null) Filepath = ""; } }
        string imageName;
        public string ImageName { get { return imageName; } set { imageName = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ImageName"); } }
        string filepath;
        public string Filepath { get { return filepath; } set { filepath = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Filepath"); } }
        double scale;
        public double Scale { get { return scale; } set { scale = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Scale"); } }

        // Points
        CanvasVector3D scaleVector;
        public CanvasVector3D ScaleVector 
        { 
            get { return scaleVector; } 
            // Copies the vector's length into ScalingLength.Value so the target length starts
            // equal to the measured one; a vector (3,4,0) gives 5.
            set 
            { 
                scaleVector = value; 
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ScaleVector");
                ScalingLength.Value = ScaleVector.Length;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ScalingLength");
            } 
        }
        public Insight.Maths.LengthPoint ScalingLength 
        { 
            get { return scalingLength; } 
            set 
            { 
                scalingLength = value; 
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ScalingLength");
            } 
        }

        CanvasPoint3D geometryMatchingPoint;
        public CanvasPoint3D GeometryMatchingPoint
        {
            get { return geometryMatchingPoint; }
            set
            {
                geometryMatchingPoint = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "GeometryMatchingPoint");
            }
        }
        CanvasPoint3D imageMatchingPoint;
        public CanvasPoint3D ImageMatchingPoint
        {
            get { return imageMatchingPoint; }
            set
            {
                imageMatchingPoint = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ImageMatchingPoint");
            }
        }
        double rotationInDegrees;
        public double RotationInDegrees
        {
            get { return rotationInDegrees; }
            // Every change rebuilds the preview at once; ResetPoints writes the field directly to
            // avoid that.
            set
            {
                rotationInDegrees = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RotationInDegrees");
                RefreshPictureInWindow();
            }
        }

        /// <summary>
        /// Inputs are reset on both show and hide; on hide the preview is removed and the handler
        /// detached so a hidden control never redraws on canvas changes.
        /// </summary>
        private void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            ResetPoints();
            if ((bool) e.NewValue == false)
            {
                RemoveEntities();
                AppViewModel.CurrentBase.ActiveCanvasChanged -= GeometryProject_ActiveCanvasChanged;
            }
            else
                AppViewModel.CurrentBase.ActiveCanvasChanged += GeometryProject_ActiveCanvasChanged;
        }

        private void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            RedrawPreview();
        }

        /// <summary>
        /// Does nothing while the control is hidden; otherwise replaces the preview entity and
        /// repaints.
        /// </summary>
        private void RedrawPreview()
        {
            if (Visibility != Visibility.Visible)
                return;
            RemoveEntities();
            AddEntities();
            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Returns false without building when either matching point is missing or invalid, there
        /// is no image or canvas, or scale is below 1e-9; in that case currentPicture keeps its
        /// previous value. Scaling and rotating happen about the canvas origin before the
        /// translation, so the pivot is not moved by the offset.
        /// </summary>
        private bool SetPicture()
        {
            // Set Matching Points
            if (GeometryMatchingPoint == null || !GeometryMatchingPoint.IsValid())
                return false;
            if (ImageMatchingPoint == null || !ImageMatchingPoint.IsValid())
                return false;
            if (Image == null || Canvas == null)
                return false;
            if (Scale < 1e-9)
                return false;

            // Prepare Image
            double picWidth = Image.Width;
            double picHeight = Image.Height;

            // Sized in image pixels, so one pixel is one unit before Scale is applied.
            currentPicture = new Picture(Canvas.Plane, Canvas.Plane.Origin, picWidth, picHeight, Image);
            currentPicture.MinifyingFunction = textureFilteringFunctionType.LinearMipmapLinear;
            currentPicture.MagnifyingFunction = textureFilteringFunctionType.LinearMipmapLinear;

            // Set Scale
            currentPicture.Scale(Canvas.Plane.Origin, Scale);

            // Rotate around the canvas origin
            devDept.Geometry.Rotation r3d = new devDept.Geometry.Rotation(Common.Utilities.deg2rad(RotationInDegrees), Canvas.Plane.AxisZ, Canvas.Plane.Origin);
            currentPicture.TransformBy(r3d);

            // Set Vector Translation
            Vector3D vect = Vector3D.Subtract(GeometryMatchingPoint, ImageMatchingPoint);

            // Add Vector Offset
            currentPicture.Translate(vect);
            // Keeps the picture unaffected by scene lighting.
            currentPicture.Lighted = false;
            return true;
        }
        /// <summary>
        /// Removes the old entity first so repeated refreshes do not stack copies; unlike
        /// RedrawPreview it does not invalidate the viewport itself.
        /// </summary>
        private void RefreshPictureInWindow()
        {
            AppViewModel.Viewport.RemoveEntity(currentPicture);
            if (SetPicture())
            {
                if (currentPicture != null)
                    AppViewModel.Viewport.AddRemoveEntities(currentPicture, AppViewModel.Viewport.PreviewLayer, true);
            }
        }

        private void AddEntities()
        {
            if (SetPicture())
            {
                if (currentPicture != null)
                    AppViewModel.Viewport.AddRemoveEntities(currentPicture, AppViewModel.Viewport.PreviewLayer, true);
            }
        }
        private void RemoveEntities()
        {
            if (currentPicture != null && AppViewModel.Viewport.Entities.Contains(currentPicture))
                AppViewModel.Viewport.Entities.Remove(currentPicture);
        }
        /// <summary>
        /// Clears both matching points, sets a unit X scale vector with target length 1 and zero
        /// rotation (without triggering a redraw), drops the image, and proposes the next name from
        /// the image count, e.g. 3 existing images give "Image 04".
        /// </summary>
        private void ResetPoints()
        {
            GeometryMatchingPoint = new CanvasPoint3D();
            ImageMatchingPoint = new CanvasPoint3D();
            ScaleVector = new CanvasVector3D(1, 0, 0);
            ScalingLength = new Insight.Maths.LengthPoint(1);
            this.rotationInDegrees = 0;

            this.Image = null;
            this.ImageName = "Image " + (Project.Current.GeometryProject.Geometry.Images.Count + 1).ToString("00");
        }

        private void buttonRotateAnticlockwise_Click(object sender, RoutedEventArgs e)
        {
            // Each click turns the preview by one degree; the setter rebuilds it.
            RotationInDegrees = RotationInDegrees + 1;
        }

        private void buttonRotateClockwise_Click(object sender, RoutedEventArgs e)
        {
            RotationInDegrees = RotationInDegrees - 1;
        }

        /// <summary>
        /// The preview is removed before building; if SetPicture fails nothing is added and the
        /// preview stays removed.
        /// </summary>
        private void addImage_Click(object sender, RoutedEventArgs e)
        {
            // Remove the preview from the viewport
            if (currentPicture != null && AppViewModel.Viewport.Entities.Contains(currentPicture))
                AppViewModel.Viewport.Entities.Remove(currentPicture);
            if (!SetPicture())
                return;
            // A deep clone is stored so the saved image does not share the entity used for
            // previewing.
            CGImage cgImage = new CGImage(Common.Utilities.DeepClone(currentPicture), Canvas, ImageName);
            Project.Current.GeometryProject.Geometry.Images.Add(cgImage);
            
            ResetPoints();
            NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Images");

            // Cleared so later expand or removal calls do not act on the picture now owned by the
            // project.
            currentPicture = null;
            AppViewModel.InvalidateViewport(false);

        }
        private void importImage_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.DefaultExt = "png";
            dlg.Filter = "All Supported Files (*.bmp, *.gif, *.jpg, *.jpeg, *.png, *.tif, *.tiff)|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff" +
                "|Windows Bitmap (*.bmp)|*.bmp" +
                "|Graphics Interchange Format (*.gif)|*.gif" +
                "|JPEG File Interchange Format (*.jpg, *.jpeg)|*.jpg;*.jpeg;" +
                "|Portable Network Graphics (*.png)|*.png" +
                "|Tag Image File Format (*.tif, *.tiff)|*.tif;*.tiff;";
            dlg.Title = "Open Image File";
            dlg.Multiselect = false;
            bool? result = dlg.ShowDialog();

            // A cancelled dialog leaves all inputs unchanged.
            if (result == null || result.Value == false)
                return;
            this.ImageName = System.IO.Path.GetFileName(dlg.FileName);
            this.Image = System.Drawing.Image.FromFile(dlg.FileName, true);
            // Picks the smaller ratio so the whole image fits the canvas: a 100x50 canvas and a
            // 200x200 image give min(0.5, 0.25) = 0.25, a 50x50 picture.
            this.Scale = Math.Min(Canvas.XExtent / Image.Width, Canvas.YExtent / Image.Height);
            this.GeometryMatchingPoint = new CanvasPoint3D();
            this.ImageMatchingPoint = new CanvasPoint3D();
            // Raising because Image and Scale are both set and we want the program to update the ScaleValue both times.
            NotifyPropertyChanged.Raise(PropertyChanged, this, "ScaleValue"); 
            RedrawPreview();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Multiplies the scale by target length over measured length, so a feature measured at 20
        /// that should be 10 halves the scale; the length check avoids dividing by zero.
        /// </summary>
        private void setScale_Click(object sender, RoutedEventArgs e)
        {
            if (ScaleVector != null && ScaleVector.IsValid() && ScaleVector.Length > 0)
            {
                Scale = Scale * (ScalingLength.Value / ScaleVector.Length);
                RedrawPreview();
            }
        }

        /// <summary>
        /// Moves the canvas minimum to the picture plane origin and sets its extents to the
        /// picture's width and height; does nothing without a preview.
        /// </summary>
        private void expandCanvas_Click(object sender, RoutedEventArgs e)
        {
            if (currentPicture != null)
            {
                Canvas.XMin = currentPicture.Plane.Origin.X;
                Canvas.YMin = currentPicture.Plane.Origin.Y;
                Canvas.XExtent = currentPicture.Width;
                Canvas.YExtent = currentPicture.Height;
            }
        }

        private void setPointMatch_Click(object sender, RoutedEventArgs e)
        {
            RefreshPictureInWindow();
        }

        /// <summary>
        /// Clears both points; the rebuild after the removal only succeeds if SetPicture accepts
        /// the new points.
        /// </summary>
        private void setPointReset_Click(object sender, RoutedEventArgs e)
        {
            GeometryMatchingPoint = new CanvasPoint3D();
            ImageMatchingPoint = new CanvasPoint3D();
            RefreshPictureInWindow();
        }
    }
}
