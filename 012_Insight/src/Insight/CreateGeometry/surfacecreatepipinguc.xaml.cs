/*
 * Builds a preview mesh of round pipes swept along the lines picked in the viewport. PipeDiameter
 * and TranslateVector raise PropertyChanged and redraw the preview when set. GenerateEntity breaks
 * composite curves into their members and splits three-vertex arcs into two lines. It sweeps a
 * circle of half the diameter along each curve, merges the pieces, and finally moves the whole
 * mesh by TranslateVector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

using ComboBox = System.Windows.Controls.ComboBox;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using CheckBox = System.Windows.Controls.CheckBox;
using Button = System.Windows.Controls.Button;
using RadioButton = System.Windows.Controls.RadioButton;
using Color = System.Drawing.Color;
using Xceed.Wpf.Toolkit;
using Expander = Xceed.Wpf.Toolkit.Expander;
using LiveCharts.Wpf;

using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

using Insight.Common;
using Insight.Common.Units;
using Insight.UserInterface;
using Insight.Maths;
using Insight.ViewModels;

namespace Insight.CreateGeometry
{
    public partial class SurfaceCreatePipingUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        /// <summary>
        /// Six inches, stored as a value in the standard unit and tagged with inches as its display
        /// unit.
        /// </summary>
        private LengthPoint pipeDiameter = new LengthPoint(Units.ConvertToStandard(6, LengthUnit.inches), LengthUnit.inches);
        /// <summary>
        /// Zero by default, so the pipes lie on the picked lines until an offset is set.
        /// </summary>
        private CanvasVector3D translateVector = new CanvasVector3D(0, 0, 0);

        protected override AddSurfaceViewModel.SurfaceType Type
        {
            get { return AddSurfaceViewModel.SurfaceType.Piping; }
        }

        public override CGSurface Surface
        {
            get { return surface; }
            set { surface = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Surface"); NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Surfaces"); }
        }

        public LengthPoint PipeDiameter
        {
            get { return pipeDiameter; }
            set { pipeDiameter = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "PipeDiameter"); RedrawPreview(); }
        }

        public CanvasVector3D TranslateVector
        {
            get { return translateVector; }
            set { translateVector = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "TranslateVector"); RedrawPreview(); }
        }

        public SurfaceCreatePipingUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            Surface = new CGSurface(Type);
        }

        /// <summary>
        /// Returns null for a missing or non-positive diameter, when no lines are picked, or when
        /// every sweep fails.
        /// </summary>
        protected override InsightMesh GenerateEntity()
        {
            InsightMesh _mesh = new InsightMesh(meshNatureType.PhongMaterialBackFaceCulling);
            // _newMesh only holds each sweep's result until it is merged into _mesh.
            Mesh _newMesh = new InsightMesh(meshNatureType.PhongMaterialBackFaceCulling);

            if (PipeDiameter == null)
                return null;

            // point does not pass validity check
            if (PipeDiameter.Value <= 0)
                return null;

            // no lines selected
            if (linePickTool.SelectedLines.Count == 0)
                return null;

            List<ICurve> AllLines = new List<ICurve>();
            foreach (Entity l in linePickTool.SelectedLines)
            {
                ICurve line = l as ICurve;

                if (line is CompositeCurve)
                {
                    AllLines.AddRange((line as CompositeCurve).CurveList);
                }
                else
                    AllLines.Add(line);
            }

            // substitute all arcs with 3 tuple vertices with two lines
            new List<ICurve>(AllLines).ForEach(line =>
            {
                // Iterates a copy because lines are appended to AllLines. The split arcs are
                // removed just after the loop.
                if (line is Arc && (line as Arc).Vertices.Length == 3)
                {
                    try
                    {
                        AllLines.Add(new Line((line as Arc).Vertices[0], (line as Arc).Vertices[1]));
                        AllLines.Add(new Line((line as Arc).Vertices[1], (line as Arc).Vertices[2]));
                    }
                    catch (Exception ex)
                    {

                    }
                }
            });

            AllLines.RemoveAll(line => line is Arc && (line as Arc).Vertices.Length == 3);

            // create a 3D mesh of object
            Circle circle = null;

            foreach (ICurve line in AllLines)
            {
                if (line != null)
                {
                    // The profile circle lies in the plane through the curve's start point, with
                    // the start tangent as its normal, so the pipe starts square to the curve. Its
                    // radius is half of PipeDiameter.Value; the default 6-inch diameter gives a
                    // 3-inch radius, expressed in the standard unit.
                    circle = new Circle(new Plane(line.StartPoint, line.StartTangent), PipeDiameter.Value * 0.5);

                    // A curve whose sweep throws is skipped, and the other pipes are still built.
                    try
                    {
                        // Arcs are excluded by the type check, so only full circles are rebuilt as
                        // a 0 to 2π arc before sweeping. Every other curve is swept as it is.
                        if (line is Circle && !(line is Arc))
                        {
                            _newMesh = Mesh.Sweep(new Arc((line as Circle).Plane, (line as Circle).Center, (line as Circle).Radius, 0, Math.PI * 2), circle, 0.001, true, meshNatureType.PhongMaterialBackFaceCulling);
                        }
                        else
                            _newMesh = Mesh.Sweep(line, circle, 0.001, true, meshNatureType.PhongMaterialBackFaceCulling);

                        // The first successful sweep's arrays are taken over directly, and later
                        // sweeps are merged in.
                        if (_mesh.Vertices == null)
                        {
                            _mesh.Vertices = _newMesh.Vertices;
                            _mesh.Triangles = _newMesh.Triangles;
                        }
                        else
                        {
                            _mesh.MergeWith(_newMesh, false);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }

            if (_mesh.Vertices == null || _mesh.Triangles == null)
                return null;

            // The offset is applied once, to the merged mesh, after all sweeps.
            var translateUp = new Translation(TranslateVector);
            _mesh.TransformBy(translateUp);

            // Semi-transparent red (alpha 180 of 255), applied to the entity as a whole.
            _mesh.Color = Color.FromArgb(180, Color.Red);
            _mesh.ColorMethod = colorMethodType.byEntity;

            return _mesh;
        }

        /// <summary>
        /// Clears the viewport's active pick tool and this control's own. The diameter and offset
        /// keep their values.
        /// </summary>
        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");

            if (AppViewModel.Viewport.CurrentLinePickTool != null)
            {
                AppViewModel.Viewport.CurrentLinePickTool.ClearSelection();
            }

            linePickTool.ClearSelection();
        }

        protected override void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // LinesInProject is raised before the base handler runs.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LinesInProject");

            base.visibility_Changed(sender, e);
        }

        private void lineSelectionChanged(object sender, EventArgs e)
        {
            RedrawPreview();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
