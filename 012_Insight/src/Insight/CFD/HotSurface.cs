/*
 * Keeps one constant-temperature surface of a CFD project: its boundary mesh, how that mesh is
 * drawn in the 3D viewport, its text label, and change notices for bound views. Setting Boundary
 * runs HandleChangeToBoundary, which rebuilds the drawn entities, moves both labels to the mesh
 * centroid and raises BoundaryChanged plus change notices for Boundary and SurfaceArea. Visibility
 * and colour changes are pushed straight onto the entities and label already drawn. Most viewport
 * work depends on whether the surface is in the current project's HotSurfaces list. After loading,
 * OnDeserialization and CompleteDeserialization rebuild the label and the entities, which are not
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Maths;
using Insight.Octrees;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD
{
    /// <summary>
    /// Represents a feature in a CFD simulation that has a constant, space independent surface temperature.
    /// </summary>
    [Serializable]
    [DisplayName("Hot Surface")]
    public class HotSurface : INotifyPropertyChanged, IAnalysisObject, IUpToDate, IDeserializationCallback
    {
        protected string name;

        protected Temperature temperature = new Temperature(283.15, TemperatureUnit.centigrade, 2);

        private bool visible = true;

        protected bool labelVisible;

        /// <summary>
        /// Not serialized, so after deserialization this is null until CompleteDeserialization
        /// regenerates it from Boundary.
        /// </summary>
        [NonSerialized]
        private List<Entity> entities = new List<Entity>();

        /// <summary>
        /// Alpha 190 of 255 draws the surface partly transparent by default.
        /// </summary>
        private Color color = Color.FromArgb(190, Color.OrangeRed);

        private StickyNoteCollection stickyNotes = new StickyNoteCollection();

        /// <summary>
        /// Starts as an empty mesh rather than null, so SurfaceArea and GetNodesOnSurface can read
        /// it before a real boundary is assigned.
        /// </summary>
        private InsightMesh boundary = new InsightMesh();

        /// <summary>
        /// Marked NonSerialized so subscribers are not saved with the surface; after loading, the
        /// event has no handlers until views subscribe again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event PropertyChangedEventHandler BoundaryChanged;

        /// <summary>
        /// The name of the hot surface.
        /// </summary>
        [Category("Information")]
        [Description("The name of the hot surface.")]
        [PropertyOrder(1)]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyChanged("Name");

                // The constructor sets Name before InstantiateLabels runs, so SurfaceLabel is
                // still null then; only later renames reach this branch and update the label text.
                if (SurfaceLabel != null)
                {
                    SurfaceLabel.Text = Name;
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        /// <summary>
        /// The temperature of the surface.
        /// </summary>
        [Category("Information")]
        [Description("The surface temperature of the hot surface.")]
        [PropertyOrder(2), Editor(typeof(TemperatureEditor), typeof(TemperatureEditor))]
        public Temperature Temperature
        {
            get { return temperature; }
            set
            {
                temperature = value;
                NotifyChanged("Temperature");
            }
        }

        /// <summary>
        /// The area of the surface
        /// </summary>
        [Category("Information")]
        [Description("The surface area of the hot surface.")]
        [PropertyOrder(3)]
        public Area SurfaceArea
        { get { return new Area(Boundary == null ? 0 : Boundary.TotalArea()); } }

        /// <summary>
        /// Sets whether the surface is visible or not
        /// </summary>
        [Category("Appearance")]
        [Description("The visibility of the surface in the main window.")]
        public bool Visible
        {
            get { return visible; }

            set
            {
                // Hiding a surface that is already hidden returns at once, with no viewport call
                // and no change notice; every other assignment, including true over true, runs the
                // full update.
                if (visible == false && value == false) return;

                visible = value;

                // Viewport work is skipped when no viewport exists, but the flag and label still
                // change.
                if (InFlux.ViewModels.AppViewModel.Viewport != null)
                    InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible, true);

                // The label is shown only when both the surface and LabelVisible are true; hiding
                // the surface always hides the label.
                if (!visible)
                {
                    if (SurfaceLabel != null)
                        SurfaceLabel.Visible = false;
                }
                else
                {
                    if (SurfaceLabel != null)
                        SurfaceLabel.Visible = LabelVisible;
                }

                NotifyChanged("Visible");
                AppViewModel.InvalidateViewport(false);
            }
        }

        /// <summary>
        /// Hot surface entities share the viewport's monitors layer; AddEntities, RemoveEntities
        /// and Visible all use it.
        /// </summary>
        [Browsable(false)]
        internal devDept.Eyeshot.Layer Layer { get { return InFlux.ViewModels.AppViewModel.Viewport.MonitorsLayer; } }

        /// <summary>
        /// This boolean is required to comply with IUpToDate interface.
        /// </summary>
        [Browsable(false)]
        public bool IsUpToDate { get { return true; } set { return; } }

        [Browsable(false)]
        internal LeaderAndText PreviewLabel { get; set; }

        /// <summary>
        /// The entities created when this is drawn.
        /// </summary>
        [Browsable(false)]
        internal List<Entity> Entities { get { return entities; } set { entities = value; } }

        /// <summary>
        /// The color of the hot surface
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Color")]
        [Description("The color of the hot surface.")]
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;

                // Existing entities are recoloured in place, so a colour change does not
                // regenerate the mesh clone.
                if (Entities != null)
                {
                    foreach (Entity entity in Entities)
                    {
                        entity.Color = color;
                    }
                }

                AppViewModel.InvalidateViewport(false);
                NotifyChanged("Color");
            }
        }

        /// <summary>
        /// A textual label on the surface in the viewport. May be null if the surface has not been instantiated in the viewport.
        /// </summary>
        [Browsable(false)]
        internal LeaderAndText SurfaceLabel { get; set; }

        /// <summary>
        /// Sets whether the label for the surface should be visible on the 3D geometry
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Label")]
        [Description("Sets whether the label is shown for the surface. Visible must be set to True for this to have an effect.")]
        public bool LabelVisible
        {
            get { return labelVisible; }
            set
            {
                labelVisible = value;

                // The label appears only when it is asked for and the surface itself is visible.
                if (InFlux.ViewModels.AppViewModel.Viewport != null)
                    InFlux.ViewModels.AppViewModel.Viewport.SetLabelVisibility(SurfaceLabel, value && visible, true);

                NotifyChanged("LabelVisible");
            }
        }

        /// <summary>
        /// Notes that hangs off the object. Encapsulates a set of StickyNote objects.
        /// </summary>
        [Browsable(false)]
        public StickyNoteCollection StickyNotes
        {
            get { return stickyNotes; }
            set
            {
                stickyNotes = value;
                NotifyChanged("StickyNotes");
            }
        }

        /// <summary>
        /// Whether the surface is in the current project
        /// </summary>
        [Browsable(false)]
        internal bool InProject
        { get { return CFDProject.CurrentCFDProject.HotSurfaces != null && CFDProject.CurrentCFDProject.HotSurfaces.Contains(this); } }

        /// <summary>
        /// Each read builds a new DelegateCommand around the matching private handler.
        /// </summary>
        [Browsable(false)]
        public ICommand RemoveCommand { get { return new DelegateCommand(Remove); } }

        [Browsable(false)]
        public ICommand LookAtCommand { get { return new DelegateCommand(LookAt); } }

        [Browsable(false)]
        public ICommand ToggleLabelCommand { get { return new DelegateCommand(ToggleLabel); } }

        /// <summary>
        /// The boundary of the shape representing the hot surface.
        /// </summary>
        internal InsightMesh Boundary
        {
            get { return boundary; }
            set
            {
                // HandleChangeToBoundary runs on every assignment, including null, so entities,
                // label anchors and SurfaceArea notices always follow the current mesh.
                boundary = value;
                HandleChangeToBoundary();
            }
        }

        internal HotSurface()
        {
            // The name field is always null inside this constructor, so the default name is used.
            // It is numbered from the project's current count, formatted with two digits: with two
            // hot surfaces already present it becomes "Hot Surface 03".
            Name = name == null ? "Hot Surface " + (CFDProject.CurrentCFDProject.HotSurfaces.Count + 1).ToString("00") : name;
            InstantiateLabels();
        }

        internal HotSurface(Temperature temperature) : this() { Temperature = new Temperature(temperature); }

        /// <summary>
        /// Returns a list of those nodes that actually constitute the surface. It is intended for surface meshes that do not form a closed shape, but rather a flat surface.
        /// </summary>
        internal List<BoundaryNode> GetNodesOnSurface(Wall boundary)
        {
            // Returns an empty list when there is no boundary mesh or its area is zero. The
            // parameter boundary is the wall whose nodes are tested; Boundary is this surface's
            // mesh.
            var ret = new List<BoundaryNode>();

            if (Boundary != null && SurfaceArea.Value > 0)
            {
                float x, y, z;

                var oct = boundary.Simulation.Octree;
                // The tolerance is a hundredth of the octree's NeckTolerance; for a NeckTolerance
                // of 5, tol is 0.05.
                var tol = oct.Settings.NeckTolerance * 0.01;
                var tolV = new Vector3D(1, 1, 1) * tol;

                // The search box is the mesh's bounding box grown by tol on every axis, so nodes
                // lying just outside the flat mesh can still fall inside a voxel.
                var min = Boundary.BoxMin - tolV;
                var max = Boundary.BoxMax + tolV;

                var geomOct = new GeometryOctree(Boundary, 5, 10, minEdgeLength: 0.1, minPoint: min, maxPoint: max);

                // Node positions are stored in octree coordinates and are converted back to global
                // coordinates with the octree's rotation angle before they are compared with the
                // mesh.
                var angle = oct.Settings.AngleFromX;

                foreach (BoundaryNode bN in boundary.BoundaryNodes)
                {
                    (x, y, z) = oct.FromOctreeToGlobalTF(bN.Node.Position.X, bN.Node.Position.Y, bN.Node.Position.Z, angle);

                    // Only the objects in the voxel that contains the point are tested, so the
                    // whole mesh does not have to be checked for each node.
                    GeometryVoxel voxel = geomOct.GetContainingVoxel(x, y, z);

                    // A node is kept when any object in its voxel lies within tol of it.
                    if (voxel != null && voxel.ContainedObjects.Count > 0)
                        if (voxel.ContainedObjects.Any(t => t.DistanceToPoint(x, y, z) < tol))
                            ret.Add(bN);
                }
            }

            return ret;
        }

        /// <summary>
        /// Both labels are anchored at the mesh centroid, or at the origin when there is no
        /// boundary. The preview label has fixed text.
        /// </summary>
        private void InstantiateLabels()
        {
            SurfaceLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(GetAnchorPoint()), Name, true, false);
            PreviewLabel = ProjectOptions.DefaultLabel(GetAnchorPoint(), "Preview: Hot Surface", true, false);
        }

        /// <summary>
        /// Draws half-transparent red copies of the boundary on the preview layer and shows the
        /// preview label at the current centroid. The copies are not stored in Entities.
        /// </summary>
        public void Preview()
        {
            List<Entity> shapeEntities = GenerateEntities(Color.FromArgb(128, Color.Red));
            InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(shapeEntities, InFlux.ViewModels.AppViewModel.Viewport.PreviewLayer, true, false);

            if (PreviewLabel != null)
            {
                PreviewLabel.AnchorPoint = GetAnchorPoint();
                PreviewLabel.Visible = true;
            }

            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Does nothing unless the surface is in the current project. The entities are removed
        /// without invalidating, so the viewport is redrawn once after the label is also removed.
        /// </summary>
        public void Remove(object param)
        {
            if (InProject)
            {
                CFDProject.CurrentCFDProject.HotSurfaces.Remove(this);
                RemoveEntities(false);
                InFlux.ViewModels.AppViewModel.Viewport.RemoveLabel(SurfaceLabel, false);
                AppViewModel.InvalidateViewport(false);
                Project.Current.NotifyDisplayObjectsChanged(true);
            }
        }

        /// <summary>
        /// Builds the drawable list from the boundary mesh. The list is empty when Boundary is
        /// null, so callers can always iterate it.
        /// </summary>
        internal List<Entity> GenerateEntities(Color color)
        {
            var l = new List<Entity>();

            if (Boundary != null)
            {
                // A deep copy is expanded by 0.0025 and drawn, so the stored Boundary mesh itself
                // is never changed or added to the viewport.
                var clone = Utilities.DeepClone(Boundary);
                clone.Expand(0.0025, true);
                l.Add(clone);
            }

            l.ForEach(e =>
            {
                // byEntity makes each entity use its own colour instead of the layer colour, which
                // lets the Color setter recolour it directly.
                e.ColorMethod = colorMethodType.byEntity;
                e.Color = color;
            });

            return l;
        }

        internal void RefreshEntities()
        {
            // Runs on the UI thread because it changes viewport contents. The old entities are
            // removed before new ones are generated, so the previous mesh is not left on screen.
            InsightApp.InUIThread(() =>
            {
                RemoveEntities(false);
                Entities = GenerateEntities(Color);
                AddEntities();
            });
        }

        internal void HandleChangeToBoundary()
        {
            // A surface outside the project only gets a fresh entity list, without being added to
            // the viewport.
            if (InProject)
                RefreshEntities();
            else
                Entities = GenerateEntities(Color);

            var anchor = Boundary != null ? GetAnchorPoint() : new Point3D();

            if (SurfaceLabel != null)
                SurfaceLabel.AnchorPoint = anchor;

            if (PreviewLabel != null)
                PreviewLabel.AnchorPoint = anchor;

            // BoundaryChanged is raised before the property notices. SurfaceArea is announced as
            // well because it is computed from Boundary.
            BoundaryChanged?.Invoke(this, null);

            NotifyPropertyChanged.Raise(PropertyChanged, this, "Boundary");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SurfaceArea");
        }

        internal void AddEntities(bool invalidate = true)
        {
            // Entities of a hidden surface are not added; the Visible setter adds them when the
            // surface is shown again.
            if (Visible)
            {
                InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, invalidate);
            }
        }

        internal void RemoveEntities(bool invalidate = true)
        {
            if (Visible)
            {
                InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, invalidate);
            }
        }

        private void ToggleLabel(object obj)
        {
            LabelVisible = !LabelVisible;
        }

        /// <summary>
        /// The mesh centroid is the anchor for both labels and for LookAt; the origin is used when
        /// there is no boundary.
        /// </summary>
        private Point3D GetAnchorPoint()
        {
            return Boundary == null ? new Point3D() : Boundary.GetCentroid();
        }

        private void LookAt(object obj)
        {
            // The camera's rotation, projection mode, focal length and zoom are copied from the
            // current viewport camera, so only its target moves to the surface.
            ViewCamera camera = new ViewCamera(Name + " cam", false, GetAnchorPoint(), 10,
                                                InFlux.ViewModels.AppViewModel.Viewport.Camera.Rotation, InFlux.ViewModels.AppViewModel.Viewport.Camera.ProjectionMode,
                                                InFlux.ViewModels.AppViewModel.Viewport.Camera.FocalLength, InFlux.ViewModels.AppViewModel.Viewport.Camera.ZoomFactor, true);
            Project.Current.SelectedCamera = camera;
        }

        /// <summary>
        /// Expects SurfaceLabel to be non-null; OnDeserialization creates one when loading left it
        /// null. The label is rebuilt with its saved text and offset, and is visible only when both
        /// Visible and LabelVisible are true.
        /// </summary>
        internal virtual void CompleteDeserialization()
        {
            Entities = GenerateEntities(Color);
            AddEntities();
            SurfaceLabel = ProjectOptions.DefaultLabel(GetAnchorPoint(), SurfaceLabel.Text, SurfaceLabel.Offset, true, Visible && LabelVisible);
        }

        public void OnDeserialization(object sender)
        {
            InsightApp.InUIThread(() =>
            {
                // A missing label is created from the boundary centroid and the current name.
                if (SurfaceLabel == null)
                {
                    SurfaceLabel = ProjectOptions.DefaultLabel(Boundary.GetCentroid(), Name, true, false);
                }

                // Every label, loaded or new, gets a white background at alpha 220.
                SurfaceLabel.Fill = true;
                SurfaceLabel.FillColor = Color.FromArgb(220, Color.White);
            });

            // A null sticky note collection is replaced with an empty one, so callers never see
            // null.
            if (StickyNotes == null)
            {
                StickyNotes = new StickyNoteCollection();
            }
        }

        internal virtual void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
    }
}
