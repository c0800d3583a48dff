/*
 * Builds a translucent red sphere preview from a centre point and a radius bound to the control.
 * GenerateEntity creates a sphere at the origin in standard units and then moves it to the centre.
 * Edits to the centre, radius or unit trigger RedrawPreview. The pick tool measures the radius
 * from the centre.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Point3D = devDept.Geometry.Point3D;
using Insight.Common.Units;
using Insight.Maths;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for SurfaceCreateSphereUC.xaml
    /// </summary>
    public partial class SurfaceCreateSphereUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        protected override AddSurfaceViewModel.SurfaceType Type => AddSurfaceViewModel.SurfaceType.Sphere;

        #region Canvas definition

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Flag for checking the selected System Type can be set on the UC
        /// </summary>
        public override SystemType SelectedSystemType
        {
            get { return selectedSystemType; }
            set
            {
                selectedSystemType = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedSystemType));
            }
        }

        /// <summary>
        /// Center of the Sphere
        /// </summary>
        private CanvasPoint3D center;
        public CanvasPoint3D Center
        {
            get
            {
                return center;
            }
            set
            {
                center = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Center));
                RedrawPreview();
            }
        }

        /// <summary>
        /// Defaults to the project's default length unit.
        /// </summary>
        private LengthUnit radiusUnit = Project.Current.ProjectSettings.DefaultLengthUnit;

        /// <summary>
        /// Units used for the radius
        /// </summary>
        public LengthUnit RadiusUnit
        {
            get { return radiusUnit; }
            set
            {
                radiusUnit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(RadiusUnit));
                RedrawPreview();
            }
        }

        /// <summary>
        /// Value for the radius
        /// </summary>
        private double radius = 1;
        public double Radius
        {
            get { return radius; }
            set
            {
                // Non-positive values are ignored, so the radius is never zero; a pick that rounds
                // to 0.00 leaves it unchanged.
                if (value <= 0)
                    return;

                radius = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Radius));
                RedrawPreview();
            }
        }
        public override CGSurface Surface
        {
            get { return surface; }
            set
            {
                surface = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Surface));
                NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, nameof(Project.Current.GeometryProject.Geometry.Surfaces));
            }
        }
        #endregion

        public SurfaceCreateSphereUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            Surface = new CGSurface(Type);
        }

        protected override InsightMesh GenerateEntity()
        {
            InsightMesh resultSurface = new InsightMesh(meshNatureType.MulticolorSmooth);
            if (Center == null)
                return null;

            if (!Center.IsValid())
                return null;
            
            // The radius is converted to the standard unit; 30 and 30 set the mesh resolution
            // around and along the sphere. The mesh is centred on the origin.
            var sphere = devDept.Eyeshot.Entities.Mesh.CreateSphere(Units.ConvertToStandard(Radius, RadiusUnit), 30, 30, meshNatureType.MulticolorSmooth);
            resultSurface.Vertices = sphere.Vertices;
            resultSurface.Triangles = sphere.Triangles;
            resultSurface.Regen(1);
            // Moves the sphere from the origin to the centre point's coordinates.
            resultSurface.Translate(Center.X, Center.Y, Center.Z);
            // Same partly transparent red as the other surface previews.
            resultSurface.Color = Color.FromArgb(180, Color.Red);
            resultSurface.ColorMethod = colorMethodType.byEntity;

            return resultSurface;
        }

        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedSystemType));
            // Defaults to a unit sphere at the origin in the project's default unit.
            Center = new CanvasPoint3D(new Point3D(0, 0, 0), Project.Current.ProjectSettings.DefaultLengthUnit, ActiveCanvas, false, SelectedSystemType == SystemType.Global);
            Radius = 1;
        }

        protected override void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            Center.Canvas = ActiveCanvas;
            // Recomputes the centre's global coordinates for the newly active canvas before the
            // preview is redrawn.
            Center.SetGlobalPoints();

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(Center));
            RedrawPreview();
        }

        private void pickRadiusTool_Started(object sender, EventArgs e)
        {
            pickRadiusTool.AddPoint(Center);
        }

        private void pickRadiusTool_Completed(object sender, EventArgs e)
        {
            // Converted from the standard unit into RadiusUnit and rounded to two decimals; for
            // example, 0.456 becomes 0.46.
            Radius = System.Math.Round(Units.ConvertFromStandard(pickRadiusTool.StartEndDistance, RadiusUnit), 2);
        }
    }
}
