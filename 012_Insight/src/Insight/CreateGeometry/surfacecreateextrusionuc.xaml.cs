/*
 * Builds a preview mesh that extrudes the lines picked in the viewport along a user-set direction
 * and distance, with optional planar caps at both ends. ExtrudeVector, VectorLength,
 * VectorLengthUnit and Closed each raise PropertyChanged and call RedrawPreview when set, so every
 * edit refreshes the preview. GenerateEntity breaks composite curves into their members and splits
 * three-vertex arcs into two lines. It then builds a side strip for each curve and, when Closed,
 * caps it. Curves that cannot be capped on their own are chained end to end into closed loops and
 * capped together. ResetPoints and the active-canvas handler rebuild or rebind the vector on the
 * current canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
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
    public partial class SurfaceCreateExtrusionUC : BaseSurfaceUC, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to +Z. Only its direction matters, because GenerateEntity normalizes it and
        /// takes the distance from VectorLength.
        /// </summary>
        private CanvasVector3D extrudeVector = new CanvasVector3D(0, 0, 1);
        private double vectorLength = 1;
        /// <summary>
        /// Starts in the project's default length unit, or in meters when the project has no
        /// settings.
        /// </summary>
        private LengthUnit vectorLengthUnit = Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit;
        /// <summary>
        /// When true, each extrusion gets a planar cap at the base and another at the translated
        /// end.
        /// </summary>
        private bool closed = false;

        public CanvasVector3D ExtrudeVector
        {
            get { return extrudeVector; }
            set { extrudeVector = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ExtrudeVector"); RedrawPreview(); }
        }

        public double VectorLength
        {
            get { return vectorLength; }
            set { vectorLength = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "VectorLength"); RedrawPreview(); }
        }

        public LengthUnit VectorLengthUnit
        {
            get { return vectorLengthUnit; }
            set { vectorLengthUnit = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "VectorLengthUnit"); RedrawPreview(); }
        }

        public bool Closed
        {
            get { return closed; }
            set { closed = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Closed"); RedrawPreview(); }
        }

        protected override AddSurfaceViewModel.SurfaceType Type
        {
            get { return AddSurfaceViewModel.SurfaceType.Extrude; }
        }

        public override SystemType SelectedSystemType
        {
            get { return selectedSystemType; }
            set { selectedSystemType = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType"); }
        }

        public override CGSurface Surface
        {
            get { return surface; }
            // Sends a Surfaces change from the current geometry project as well as a Surface
            // change from this control.
            set { surface = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Surface"); NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Surfaces"); }
        }

        public SurfaceCreateExtrusionUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            // The surface is created with the Extrude type from the Type override.
            Surface = new CGSurface(Type);
        }

        /// <summary>
        /// Returns null when the vector is missing or invalid, when the unit is not a defined
        /// LengthUnit, when no lines are picked, or when nothing could be meshed.
        /// </summary>
        protected override InsightMesh GenerateEntity()
        {
            // _mesh collects the result. _newMesh is a scratch holder whose arrays are overwritten
            // for each curve before they are merged into _mesh.
            InsightMesh _mesh = new InsightMesh(meshNatureType.PhongMaterialBackFaceCulling);
            InsightMesh _newMesh = new InsightMesh(meshNatureType.PhongMaterialBackFaceCulling);

            if (ExtrudeVector == null)
                return null;

            // point does not pass validity check
            if (!ExtrudeVector.IsValid())
                return null;

            // no unit selected
            if (!Enum.IsDefined(typeof(LengthUnit), VectorLengthUnit))
                return null;

            // no lines selected
            if (linePickTool.SelectedLines.Count == 0)
                return null;

            // Worked example: ExtrudeVector (0, 0, 5) with VectorLength 2 normalizes to (0, 0, 1)
            // and becomes (0, 0, 2) after conversion from VectorLengthUnit to the standard unit.
            // The vector's own magnitude therefore never changes the distance.
            var vecExtruded = new Vector3D(ExtrudeVector.X, ExtrudeVector.Y, ExtrudeVector.Z);
            vecExtruded.Normalize();
            vecExtruded *= Units.ConvertToStandard(VectorLength, VectorLengthUnit);

            // The same translation moves the strip's top vertices and the top caps, which keeps
            // them aligned.
            var transExtruded = new Translation(vecExtruded);

            List<ICurve> AllLines = new List<ICurve>();
            // Composite curves are broken into their member curves, so each segment gets its own
            // strip.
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
            AllLines.ToList().ForEach(line =>
            {
                // The loop runs over a ToList snapshot because it appends to AllLines. A
                // three-vertex arc becomes two straight lines through its vertices, so its strip
                // is polygonal.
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

            // Removes every three-vertex arc, including one whose split threw, so such an arc adds
            // nothing beyond the lines already appended.
            AllLines.RemoveAll(line => line is Arc && (line as Arc).Vertices.Length == 3);

            //another iteration
            Dictionary<ICurve, bool> curveSurfaced = new Dictionary<ICurve, bool>(AllLines.Count);
            // Every curve starts as not surfaced. Only a successful cap or a successful
            // Mesh.Extrude sets the entry true, and the entries left false feed the loop search
            // when Closed.
            foreach (var line in AllLines)
            {
                curveSurfaced.Add(line, false);
            }

            // create a 3D mesh of object
            foreach (ICurve line in AllLines)
            {
                if (line != null)
                {
                    Point3D[] pts = null;

                    // convert to a list of points
                    if (line is LinearPath)
                    {
                        // LinearPath or Curve vertices, or a Line's two end points, form the
                        // polyline that is walked to build the strip. Other curve kinds leave pts
                        // null and go to Mesh.Extrude below.
                        pts = (line as LinearPath).Vertices;
                    }
                    else if (line is Curve)
                    {
                        pts = (line as Curve).Vertices;
                    }
                    else if (line is Line)
                    {
                        pts = new Point3D[] { (line as Line).StartPoint, (line as Line).EndPoint };
                    }

                    // At least two points are needed to span one quad.
                    if (pts != null && pts.Length > 1)
                    {
                        // Vertices are interleaved: pts[i] sits at index 2i and its extruded copy
                        // at 2i + 1.
                        List<Point3D> vertList = new List<Point3D>(pts.Length * 2);
                        List<InsightTriangle> triList = new List<InsightTriangle>();

                        for (int i = 0; i < pts.Length; i++)
                        {
                            vertList.Add(pts[i]);
                            vertList.Add(new Point3D(pts[i].X, pts[i].Y, pts[i].Z));
                            // Moves the copy that was just added by the extrusion translation.
                            vertList[vertList.Count - 1].TransformBy(transExtruded);

                            if (i > 0)
                            {
                                // Each new point closes one quad with the previous point, split
                                // into two triangles. For i = 1, j = 0 gives (0, 1, 2) and (1, 3,
                                // 2), using base 0, top 1, base 2 and top 3.
                                int j = 2 * i - 2;
                                triList.Add(new InsightTriangle(j, j + 1, j + 2));
                                triList.Add(new InsightTriangle(j + 1, j + 3, j + 2));
                            }
                        }

                        // close the faces at top and bottom for each line
                        if (Closed)
                        {
                            try
                            {
                                // If planar meshing throws, the line stays false in curveSurfaced and is
                                // left to the loop search below.
                                Mesh meshThisLine = Mesh.CreatePlanar(line, 0.01, meshNatureType.PhongMaterialBackFaceCulling);
                                // The cap is cloned and shifted, so the bottom cap and the top cap
                                // share the same triangulation.
                                Mesh meshNewThisLine = meshThisLine.DeepClone();
                                meshNewThisLine.TransformBy(transExtruded);

                                // Cap triangle indices are local to the cap mesh, so they are
                                // offset by the vertex count already in vertList. For example, a
                                // four-point line has 8 strip vertices, so cap vertex 0 becomes
                                // index 8.
                                int j = vertList.Count;

                                vertList.AddRange(meshThisLine.Vertices);

                                for (int i = 0; i < meshThisLine.Triangles.Length; i++)
                                {
                                    triList.Add(new InsightTriangle(meshThisLine.Triangles[i].V1 + j, meshThisLine.Triangles[i].V2 + j, meshThisLine.Triangles[i].V3 + j));
                                }

                                // The offset is recomputed after the bottom cap so the top cap's
                                // indices land after it.
                                j = vertList.Count;
                                vertList.AddRange(meshNewThisLine.Vertices);

                                for (int i = 0; i < meshNewThisLine.Triangles.Length; i++)
                                {
                                    triList.Add(new InsightTriangle(meshNewThisLine.Triangles[i].V1 + j, meshNewThisLine.Triangles[i].V2 + j, meshNewThisLine.Triangles[i].V3 + j));
                                }

                                // Marking the curve as capped keeps it out of the loop search
                                // below.
                                curveSurfaced[line] = true;
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                        _newMesh.Vertices = vertList.ToArray();
                        _newMesh.Triangles = triList.ToArray();
                    }
                    else
                    {
                        try
                        {
                            // Used for curves without a vertex list. The library extrudes the
                            // curve directly along the same vector, with caps when Closed.
                            Mesh m = Mesh.Extrude(line, 0.01, vecExtruded, Closed, meshNatureType.PhongMaterialBackFaceCulling);

                            _newMesh.Vertices = m.Vertices;
                            _newMesh.Triangles = m.Triangles;
                            curveSurfaced[line] = true;
                        }
                        catch (Exception ex)
                        {
                            curveSurfaced[line] = false;
                        }
                    }

                    // The first curve's arrays are taken over directly, and later curves are
                    // merged in.
                    if (_mesh.Vertices == null)
                    {
                        _mesh.Vertices = _newMesh.Vertices;
                        _mesh.Triangles = _newMesh.Triangles;
                    }
                    else
                    {
                        _mesh.MergeWith(_newMesh, true);
                    }
                }
            }

            // Joins curves that could not be capped alone into closed chains, and caps each chain
            // at top and bottom.
            if (Closed)
            {
                _newMesh = new InsightMesh(meshNatureType.PhongMaterialBackFaceCulling);
                List<ICurve> notSurfaced = new List<ICurve>();
                foreach (var kp in curveSurfaced)
                {
                    if (kp.Value == false)
                    {
                        notSurfaced.Add(kp.Key);
                    }
                }

                //see if a part formed from a set of these
                if (notSurfaced.Count > 1)
                {
                    Point3D endPoint;
                    List<ICurve> currentComp;
                    // addedToMesh runs parallel to notSurfaced and is set only for the curve that
                    // started a completed chain.
                    List<bool> addedToMesh = new List<bool>(notSurfaced.Count);

                    for (int i = 0; i < notSurfaced.Count; i++)
                    {
                        addedToMesh.Add(false);
                    }

                    bool finished = false;

                    // Each curve except the last starts a chain from its own end point.
                    for (int i = 0; i < notSurfaced.Count - 1; i++)
                    {
                        currentComp = new List<ICurve> { notSurfaced[i] };
                        endPoint = notSurfaced[i].EndPoint;
                        finished = false;

                        // Makes one ascending pass over j. A curve whose end point matches is
                        // reversed so it continues the chain, and one whose start matches is added
                        // as it is. The scan stops early on a curve already flagged in
                        // addedToMesh, and pieces are never revisited, so a chain completes only
                        // when its links are met in list order.
                        for (int j = 0; j < notSurfaced.Count; j++)
                        {
                            bool added = false;

                            if (i != j)
                            {
                                if (notSurfaced[j].EndPoint == endPoint)
                                {
                                    if (addedToMesh[j])
                                        break;

                                    // Reverse changes the shared curve object, so chains started
                                    // later see it reversed.
                                    notSurfaced[j].Reverse();
                                    added = true;
                                }
                                else if (notSurfaced[j].StartPoint == endPoint)
                                {
                                    if (addedToMesh[j])
                                        break;

                                    added = true;
                                }

                                if (added)
                                {
                                    currentComp.Add(notSurfaced[j]);
                                    endPoint = notSurfaced[j].EndPoint;
                                    // The chain is closed once its running end returns to the
                                    // start point of curve i. Points are compared with ==.
                                    finished = endPoint == notSurfaced[i].StartPoint;

                                    if (finished)
                                        break;
                                }
                            }
                        }

                        if (finished)
                        {
                            addedToMesh[i] = true;

                            // The closed chain becomes one composite curve, so its cap is a single
                            // planar region. Its translated clone forms the top cap.
                            Mesh fillMesh = Mesh.CreatePlanar(new CompositeCurve(currentComp), 0.01, meshNatureType.PhongMaterialBackFaceCulling);
                            Mesh fillMeshNew = fillMesh.DeepClone();
                            fillMeshNew.TransformBy(transExtruded);

                            // Caps from several chains accumulate in _newMesh, with indices offset
                            // by the running vertex count, as in the per-curve caps.
                            List<Point3D> vertList = _newMesh.Vertices == null ? new List<Point3D>() : _newMesh.Vertices.ToList();
                            List<IndexTriangle> triList = _newMesh.Triangles == null ? new List<IndexTriangle>() : _newMesh.Triangles.ToList();

                            int nv = vertList.Count;
                            vertList.AddRange(fillMesh.Vertices);

                            for (int j = 0; j < fillMesh.Triangles.Length; j++)
                            {
                                triList.Add(new InsightTriangle(fillMesh.Triangles[j].V1 + nv, fillMesh.Triangles[j].V2 + nv, fillMesh.Triangles[j].V3 + nv));
                            }

                            nv = vertList.Count;
                            vertList.AddRange(fillMeshNew.Vertices);

                            for (int j = 0; j < fillMeshNew.Triangles.Length; j++)
                            {
                                triList.Add(new InsightTriangle(fillMeshNew.Triangles[j].V1 + nv, fillMeshNew.Triangles[j].V2 + nv, fillMeshNew.Triangles[j].V3 + nv));
                            }

                            _newMesh.Vertices = vertList.ToArray();
                            _newMesh.Triangles = triList.ToArray();
                        }
                        
                    }
                }

                // Chain caps are merged into the strips, or become the whole mesh when no strip
                // was made.
                if (_mesh.Vertices == null)
                {
                    _mesh.Vertices = _newMesh.Vertices;
                    _mesh.Triangles = _newMesh.Triangles;
                }
                else if (_newMesh.Vertices != null)
                {
                    _mesh.MergeWith(_newMesh, false);
                }
            }

            if (_mesh.Vertices == null)
                return null;

            // Semi-transparent red (alpha 180 of 255), applied to the entity as a whole.
            _mesh.Color = Color.FromArgb(180, Color.Red);
            _mesh.ColorMethod = colorMethodType.byEntity;

            return _mesh;
        }


        /// <summary>
        /// Clears the viewport's active line pick tool and this control's own tool. It then
        /// replaces ExtrudeVector with a +Z vector on the active canvas in the default unit; both
        /// flags are true only when the Global system is selected. Assigning through the property
        /// triggers a redraw.
        /// </summary>
        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");

            if (AppViewModel.Viewport.CurrentLinePickTool != null)
            {
                AppViewModel.Viewport.CurrentLinePickTool.ClearSelection();
            }

            linePickTool.ClearSelection();

            ExtrudeVector = new CanvasVector3D(0, 0, 1, Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, Project.Current.GeometryProject.ActiveCanvas, SelectedSystemType == SystemType.Global, SelectedSystemType == SystemType.Global);
        }

        /// <summary>
        /// Moves the vector onto the new canvas and recomputes its global points. It then reassigns
        /// a deep clone through the property, so bindings get a new instance and the setter
        /// redraws. A UI-thread notice and one more RedrawPreview follow.
        /// </summary>
        protected override void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            ExtrudeVector.Canvas = ActiveCanvas;
            ExtrudeVector.SetGlobalPoints();
            ExtrudeVector = ExtrudeVector.DeepClone(); NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ExtrudeVector");

            RedrawPreview();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Any change in the picked lines rebuilds the preview.
        /// </summary>
        private void lineSelectionChanged(object sender, EventArgs e)
        {
            RedrawPreview();
        }

        protected override void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // LinesInProject is raised before the base handler runs.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LinesInProject");

            base.visibility_Changed(sender, e);
        }
    }
}
