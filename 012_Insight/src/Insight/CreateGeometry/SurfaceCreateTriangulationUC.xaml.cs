/*
 * Builds a preview surface that fills the area bounded by one selected project curve. Setting
 * SelectedLine redraws the preview and raises PropertyChanged. GenerateEntity turns that curve
 * into a planar mesh, and ResetPoints picks a default curve when none is selected.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using devDept.Geometry;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for SurfaceCreateTriangulationUC.xaml
    /// </summary>
    public partial class SurfaceCreateTriangulationUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The boundary curve; while it is null, GenerateEntity returns null.
        /// </summary>
        private CGLine selectedLine;
        public CGLine SelectedLine
        {
            get { return selectedLine; }
            set
            {
                selectedLine = value;
                RedrawPreview();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedLine");
            }
        }

        protected override AddSurfaceViewModel.SurfaceType Type { get { return AddSurfaceViewModel.SurfaceType.Triangulate; } }

        public override CGSurface Surface
        {
            get { return surface; }
            set
            {
                surface = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Surface");
                NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Surfaces");
            }
        }

        public SurfaceCreateTriangulationUC()
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;

            Surface = new CGSurface(Type);
        }

        /// <summary>
        /// Closed curves and arcs are meshed directly from the curve with tolerance 0.01. Any other
        /// curve is meshed from its vertices with the first vertex appended again to close the
        /// loop, so vertices A, B, C become A, B, C, A.
        /// </summary>
        protected override InsightMesh GenerateEntity()
        {
            InsightMesh mesh = new InsightMesh(meshNatureType.RichSmooth);

            if (SelectedLine == null) { return null; }

            Mesh localMesh;
            if (SelectedLine.Line.IsClosed)
            {
                localMesh = Mesh.CreatePlanar(SelectedLine.Line, 0.01, meshNatureType.RichSmooth);
            }
            else if (SelectedLine.Type == AddLineViewModel.LineType.Arc)
            {
                localMesh = Mesh.CreatePlanar(SelectedLine.Line, 0.01, meshNatureType.RichSmooth);
            }
            else
            {
                Entity ent = SelectedLine.Line as Entity;
                // An open curve with no vertices gives no boundary, so null is returned before the
                // point list is built.
                if (ent == null || ent.Vertices == null || ent.Vertices.Length == 0) { return null; }

                var convertedVertices = new List<Point3D>();
                foreach (var vertex in ent.Vertices)
                {
                    convertedVertices.Add(new Point3D(vertex.X, vertex.Y, vertex.Z));
                }
                convertedVertices.Add(new Point3D(convertedVertices[0].X, convertedVertices[0].Y, convertedVertices[0].Z));

                localMesh = Mesh.CreatePlanar(convertedVertices, meshNatureType.RichSmooth);
            }

            // If CreatePlanar gives null, the mesh is still returned with its colour set but
            // without vertices or triangles copied, unlike the earlier null returns.
            if (localMesh != null)
            {
                mesh.Vertices = localMesh.Vertices;
                mesh.Triangles = localMesh.Triangles;
                mesh.Regen(1);
            }

            mesh.Color = System.Drawing.Color.FromArgb(180, System.Drawing.Color.Red);
            mesh.ColorMethod = colorMethodType.byLayer;

            return mesh;
        }

        /// <summary>
        /// Acts only when nothing is selected. The default is the last entry in the project's line
        /// list, whatever its type.
        /// </summary>
        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");

            if (SelectedLine == null && Project.Current.GeometryProject.Geometry.Lines.Count > 0)
            {
                SelectedLine = Project.Current.GeometryProject.Geometry.Lines[Project.Current.GeometryProject.Geometry.Lines.Count - 1];
            }
        }

        protected override void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Raised on every visibility change, before the base handler runs.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LinesInProject");

            base.visibility_Changed(sender, e);
        }
    }
}
