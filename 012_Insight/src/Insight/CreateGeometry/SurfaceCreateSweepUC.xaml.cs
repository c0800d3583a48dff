/*
 * Builds a preview surface by sweeping one project curve (SelectedLine, the profile) along another
 * (DrivingLine, the path). Each input setter stores its value, calls RedrawPreview and raises
 * PropertyChanged. GenerateEntity then builds the mesh from those inputs, or returns null when
 * they cannot form a sweep. Before sweeping, GetDrivenLine moves a copy of the profile to the
 * path's start. ResetPoints fills empty selections from the project's lines, choosing the profile
 * first and then a different curve as the path.
 */
using System;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.Maths;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Insight.Common.Interfaces;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for SurfaceCreateSweepUC.xaml
    /// </summary>
    public partial class SurfaceCreateSweepUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The profile curve. It must pass DrivenLineIsValid and must not be the same curve as
        /// DrivingLine.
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

        protected override AddSurfaceViewModel.SurfaceType Type { get { return AddSurfaceViewModel.SurfaceType.Sweep; } }

        /// <summary>
        /// The path curve. Its StartPoint is where GetDrivenLine moves the profile, so it must be
        /// set before that call.
        /// </summary>
        private CGLine drivingLine;
        public CGLine DrivingLine
        {
            get { return drivingLine; }
            set
            {
                drivingLine = value;
                RedrawPreview();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DrivingLine");
            }
        }

        /// <summary>
        /// Passed straight to Mesh.Sweep as its closed flag.
        /// </summary>
        private bool closed;
        public bool Closed
        {
            get { return closed; }
            set
            {
                closed = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Closed");
                RedrawPreview();
            }
        }

        private bool tangentToCurve = true;
        public bool TangentToCurve
        {
            get { return tangentToCurve; }
            set
            {
                tangentToCurve = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "TangentToCurve");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Also raises Surfaces on the current geometry project, so anything bound to the project's
        /// surface list hears about the change, not only this control.
        /// </summary>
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

        /// <summary>
        /// Computed from the project's line count on every read with no backing field, so its
        /// change notification has to be raised by hand in visibility_Changed.
        /// </summary>
        public bool LinesInProject { get { return Project.Current.GeometryProject.Geometry.Lines.Count > 0; } }

        public SurfaceCreateSweepUC()
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;

            Surface = new CGSurface(Type);
        }

        /// <summary>
        /// Returns null, not an empty mesh, when either curve is missing, both are the same curve,
        /// either fails its type check, or the sweep throws; in that last case the message is shown
        /// under the title "Sweep Error".
        /// </summary>
        protected override InsightMesh GenerateEntity()
        {
            InsightMesh mesh = new InsightMesh(meshNatureType.RichSmooth);

            if (SelectedLine == null || DrivingLine == null) { return null; }
            if (SelectedLine.Equals(DrivingLine)) { return null; }

            if (!DrivingLineIsValid() || !DrivenLineIsValid())
            {
                return null;
            }

            ICurve drivenLine = GetDrivenLine(SelectedLine);

            try
            {
                // Sweeps with a tolerance of 0.01. Only the resulting vertices and triangles are
                // copied into the InsightMesh, which is then regenerated and coloured red with
                // alpha 180.
                Mesh temp = Mesh.Sweep(DrivingLine.Line, drivenLine, 0.01, Closed, meshNatureType.RichSmooth);
                mesh.Vertices = temp.Vertices;
                mesh.Triangles = temp.Triangles;
                mesh.Regen(1);
                mesh.Color = System.Drawing.Color.FromArgb(180, System.Drawing.Color.Red);
                mesh.ColorMethod = colorMethodType.byLayer;

            }
            catch (Exception exc)
            {
                InsightApp.IssueError(exc.Message, "Sweep Error");
                return null;
            }

            return mesh;
        }

        /// <summary>
        /// Returns a deep copy, so the project's stored curve is not moved. Circles and arcs are
        /// moved by their centre, the other types by their start point, onto DrivingLine's start
        /// point; for example, a circle centred at (5,0,0) with the path starting at the origin is
        /// moved by (-5,0,0). Returns null when the line type matches none of the five cases.
        /// </summary>
        private ICurve GetDrivenLine(CGLine cgLine)
        {
            ICurve retEnt = null;

            ICurve curve = cgLine.Line;

            if (cgLine.Type == AddLineViewModel.LineType.Circle)
            {
                Circle circ = (curve as Circle).DeepClone();
                circ.Translate(devDept.Geometry.Vector3D.Subtract(DrivingLine.Line.StartPoint, circ.Center));
                retEnt = circ;
            }
            else if (cgLine.Type == AddLineViewModel.LineType.Arc)
            {
                Arc arc = (curve as Arc).DeepClone();
                arc.Translate(devDept.Geometry.Vector3D.Subtract(DrivingLine.Line.StartPoint, arc.Center));
                retEnt = arc;
            }
            else if (cgLine.Type == AddLineViewModel.LineType.PolyLine)
            {
                var poly = (curve as LinearPath).DeepClone();
                poly.Translate(devDept.Geometry.Vector3D.Subtract(DrivingLine.Line.StartPoint, poly.StartPoint));
                retEnt = poly;
            }
            else if (cgLine.Type == AddLineViewModel.LineType.Curve)
            {
                var spline = (curve as Curve).DeepClone();
                spline.Translate(devDept.Geometry.Vector3D.Subtract(DrivingLine.Line.StartPoint, spline.StartPoint));
                retEnt = spline;
            }
            else if (cgLine.Type == AddLineViewModel.LineType.Composite)
            {
                var spline = (curve as CompositeCurve).DeepClone();
                spline.Translate(devDept.Geometry.Vector3D.Subtract(DrivingLine.Line.StartPoint, spline.StartPoint));
                retEnt = spline;
            }

            return retEnt;
        }

        /// <summary>
        /// Without an argument it checks DrivingLine's curve, so DrivingLine must be non-null. A
        /// Line is accepted as a path; a Circle is not.
        /// </summary>
        private bool DrivingLineIsValid(ICurve line = null)
        {
            ICurve localLine = line == null ? DrivingLine.Line : line;

            return (localLine is Line) || (localLine is LinearPath) ||
                   (localLine is Curve) || (localLine is CompositeCurve) ||
                   (localLine is Arc);
        }

        /// <summary>
        /// The reverse of the path check: a Circle is accepted as a profile but a plain Line is
        /// not. Without an argument, SelectedLine must be non-null.
        /// </summary>
        private bool DrivenLineIsValid(ICurve line = null)
        {
            ICurve localLine = line == null ? SelectedLine.Line : line;

            return (localLine is Circle) || (localLine is LinearPath) ||
                   (localLine is Curve) || (localLine is CompositeCurve) ||
                   (localLine is Arc);
        }

        private CGLine FirstValidDrivenLine()
        {
            CGLine cgLine = null;
            foreach (var line in Project.Current.GeometryProject.Geometry.Lines)
            {
                if (DrivenLineIsValid(line.Line))
                {
                    cgLine = line;
                    break;
                }
            }

            return cgLine;
        }

        /// <summary>
        /// Skips the current SelectedLine, because GenerateEntity rejects a path equal to the
        /// profile.
        /// </summary>
        private CGLine FirstValidDrivingLine()
        {
            CGLine cgLine = null;
            foreach (var line in Project.Current.GeometryProject.Geometry.Lines)
            {
                if (SelectedLine != null && SelectedLine.Equals(line)) { continue; }

                if (DrivingLineIsValid(line.Line))
                {
                    cgLine = line;
                    break;
                }
            }

            return cgLine;
        }

        /// <summary>
        /// Only fills selections that are still null, and picks a path only when the project has at
        /// least two lines. For example, with lines [circle, line] the profile becomes the circle
        /// and the path, skipping it, becomes the line. Either pick stays null if no curve passes
        /// its check.
        /// </summary>
        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");

            if (SelectedLine == null && Project.Current.GeometryProject.Geometry.Lines.Count > 0)
            {
                SelectedLine = FirstValidDrivenLine();
            }

            if (DrivingLine == null && Project.Current.GeometryProject.Geometry.Lines.Count > 1)
            {
                DrivingLine = FirstValidDrivingLine();
            }
        }

        protected override void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Re-announced on each visibility change, before the base handler runs.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LinesInProject");

            base.visibility_Changed(sender, e);
        }
    }
}
