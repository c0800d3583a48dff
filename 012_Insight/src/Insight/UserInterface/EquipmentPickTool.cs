/*
 * A toggle button that lets the user pick triangles from the project's meshes in the viewport,
 * either by dragging a screen window or by clicking a surface or an entity. Checking it runs
 * Activate, which resets the other pick tools, finds or adds the highlight layer, starts an empty
 * selection and registers the tool with the viewport. Unchecking it, confirming, or closing the
 * project runs Deactivate. While it is active, UpdateSelection turns the two screen points into a
 * window and SelectTriangles merges the new hits into SelectedTriangles, then rebuilds
 * SelectedEntities and the preview meshes used as the highlight. The window and voxel bounds live
 * in fields shared by UpdateSelection, IsVoxelInWindow and FilterInWindow, so the window must be
 * set before a dragging selection runs.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

namespace Insight.UserInterface
{
    public class EquipmentPickTool : ToggleButton
    {
        #region Events

        [field: NonSerialized]
        public event EventHandler? PickActivated;

        [field: NonSerialized]
        public event EventHandler? PickDeactivated;

        /// <summary>
        /// Raised only by ConfirmAndDeactivate, after Deactivate has run. Deactivate removes only
        /// the preview, so SelectedTriangles is still filled and handlers can read it through
        /// GetSelectedAsMesh or GetSelectedPoints.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler? PickCompleted;

        /// <summary>
        /// Raised after UpdateSelection rebuilds the selection and after ClearSelection empties it.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler? HullUpdated;

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Registered without metadata, so CoincidentOnly starts as false.
        /// </summary>
        internal static readonly System.Windows.DependencyProperty CoincidentOnlyProperty =
            System.Windows.DependencyProperty.Register("CoincidentOnly", typeof(Boolean), typeof(EquipmentPickTool));

        #endregion

        #region Properties

        /// <summary>
        /// When a mesh picked, this will turn off automatically expanding the eleements to neighbors and only select a coplanar surface
        /// </summary>
        public bool CoincidentOnly
        {
            get
            {
                return (bool)GetValue(CoincidentOnlyProperty);
            }
            set
            {
                SetValue(CoincidentOnlyProperty, value);
            }
        }

        /// <summary>
        /// In Surface and Entity modes only this point is used, as the clicked pixel that the pick
        /// ray is cast through.
        /// </summary>
        internal Point2D? OnScreenStartPoint { get; set; }

        internal Point2D? OnScreenEndPoint { get; set; }

        /// <summary>
        /// Null until the first Activate, which along with ClearSelection replaces it with a new
        /// empty list rather than clearing the old one.
        /// </summary>
        internal List<InsightTriangle> SelectedTriangles { get; set; }

        internal List<InsightMesh> SelectedEntities { get; set; }

        /// <summary>
        /// Holds two highlight meshes for each selected entity, as built by GetPreviewMesh.
        /// </summary>
        internal List<InsightMesh>? PreviewMesh { get; set; }

        internal bool IsActive { get; set; }

        /// <summary>
        /// Anchor triangle for CoincidentOnly filtering; it keeps its value across clicks until a
        /// ray no longer passes through it.
        /// </summary>
        internal InsightTriangle? FirstSelectedTriangle { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Normalized window corners written by UpdateSelection and read by the voxel and triangle
        /// window tests.
        /// </summary>
        private Point2D? windowMinPoint;

        private Point2D? windowMaxPoint;

        /// <summary>
        /// Scratch screen bounds of the voxel currently being tested; IsVoxelInWindow overwrites
        /// them on every call.
        /// </summary>
        private Point2D? voxelMin;

        private Point2D? voxelMax;

        private Point2D? onScreen;

        private Layer? layer;

        /// <summary>
        /// Activate looks for a layer with this name and adds one only if none exists.
        /// </summary>
        private string layerName = "HighlightLayer";

        private bool geometryVisible = true;

        #endregion

        #region MethodsPublic

        public EquipmentPickTool() :
            base()
        {
            // Closing a project turns the tool off through Deactivate.
            AppViewModel.CurrentBase.ProjectClosed += Current_ProjectClosed;
        }

        #endregion

        #region MethodsInternal

        private void Activate()
        {
            // The other pick tools are reset before this one registers itself with the viewport.
            AppViewModel.Viewport.ResetAllPickTools();
            // Reusing the layer by name means that repeated activations do not add several layers
            // with the same name.
            if (AppViewModel.Viewport.Layers.Select((Layer l) => l.Name).Contains(layerName))
            {
                layer = AppViewModel.Viewport.Layers.First((Layer l) => l.Name == layerName);
            }
            else
            {
                layer = new Layer(layerName);
                AppViewModel.Viewport.Layers.Add(layer);
            }
            // Each activation starts from an empty selection and no anchor, so picks from an
            // earlier session are dropped.
            FirstSelectedTriangle = null;
            SelectedTriangles = new List<InsightTriangle>();
            SelectedEntities = new List<InsightMesh>();
            AppViewModel.Viewport.EquipmentPickTool = this;
            AppViewModel.Viewport.SetEquipmentSelection(true);
            IsActive = true;
            geometryVisible = true;
            PickActivated?.Invoke(this, new EventArgs());
        }

        private void Current_ProjectClosed(object? sender, EventArgs e)
        {
            Deactivate();
        }

        /// <summary>
        /// Deactivate the tool.
        /// </summary>
        internal void Deactivate()
        { 
            // All entities are shown again before the preview is removed, so geometry hidden by
            // ChangeGeometryVisibility comes back.
            ChangeGeometryVisibility(true, false);
            UnhighlightSelection(false);
            // Keeps the toggle state matching the tool when deactivation comes from code, such as
            // closing the project or confirming.
            IsChecked = false;
            AppViewModel.Viewport.EquipmentPickTool = null;
            AppViewModel.Viewport.PickTool = null;
            AppViewModel.Viewport.SetEquipmentSelection(false);
            AppViewModel.InvalidateViewport(false);
            IsActive = false;
            PickDeactivated?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Confirm the action and deactivate the tool.
        /// </summary>
        internal void ConfirmAndDeactivate()
        {
            // The selection lists survive Deactivate, so PickCompleted handlers still see the
            // picked triangles.
            Deactivate();
            PickCompleted?.Invoke(this, new EventArgs());
        }

        internal void UpdateSelection(EquipmentSelectionMode selectionMode, EquipmentSelectionMouseMode mouseMode)
        {
            // With no rectangle there is nothing to select, so the selection and HullUpdated are
            // left as they are.
            if (OnScreenStartPoint == null || OnScreenEndPoint == null) 
            { 
                return; 
            }
            //Get window selection bounds
            windowMinPoint = new Point2D(Math.Min(OnScreenStartPoint.X, OnScreenEndPoint.X),
                                         Math.Min(OnScreenStartPoint.Y, OnScreenEndPoint.Y));
            // Together with the min corner above, this makes the window independent of drag
            // direction: start (300,100) and end (120,250) give min (120,100) and max (300,250).
            windowMaxPoint = new Point2D(Math.Max(OnScreenStartPoint.X, OnScreenEndPoint.X),
                                         Math.Max(OnScreenStartPoint.Y, OnScreenEndPoint.Y));
            //Create new hull
            SelectTriangles(selectionMode, mouseMode);
            HullUpdated?.Invoke(this, new EventArgs());
        }

        internal void ClearSelection()
        { 
            // Unlike Deactivate, this redraws the viewport at once.
            UnhighlightSelection(true);
            SelectedTriangles = new List<InsightTriangle>();
            SelectedEntities = new List<InsightMesh>();
            HullUpdated?.Invoke(this, new EventArgs());
        }

        internal void RemovePreviewMesh(bool invalidate = true)
        {
            AppViewModel.Viewport.RemoveEntities(PreviewMesh, invalidate);
            PreviewMesh = new List<InsightMesh>();
        }

        internal void ChangeGeometryVisibility(bool showGeometry, bool highlightSelected)
        {
            geometryVisible = showGeometry;
            // Every entity in the viewport is shown or hidden; the preview meshes are then forced
            // visible so the highlight stays on screen when the geometry is hidden.
            foreach (Entity t in AppViewModel.Viewport.Entities)
            {
                t.Visible = showGeometry;
            }
            if (PreviewMesh != null)
            {
                PreviewMesh.ForEach((InsightMesh m) => m.Visible = true);
            }
            // After the visible set changes, the camera location, matrices and near and far planes
            // are refreshed between two redraws.
            AppViewModel.InvalidateViewport(true);
            AppViewModel.Viewport.Camera.UpdateLocation();
            AppViewModel.Viewport.Camera.UpdateMatrices();
            AppViewModel.Viewport.AdjustNearAndFarPlanes();
            AppViewModel.InvalidateViewport(false);
        }

        internal void SelectTriangles(EquipmentSelectionMode selectionMode, EquipmentSelectionMouseMode mouseMode)
        {
            List<InsightTriangle> newTriangles = new List<InsightTriangle>();
            // The old highlight is removed first; HighlightSelection at the end builds the new one
            // from the updated SelectedTriangles.
            UnhighlightSelection(false);
            if (mouseMode == EquipmentSelectionMouseMode.Dragging)
            {
                // A drag in Add mode searches the octrees of the enabled, visible geometries. In
                // Refine or Remove mode it only tests the triangles already selected.
                if (selectionMode == EquipmentSelectionMode.Add)
                {
                    foreach (Geometry.Geometry geo in Project.Current.Geometry.Where((Geometry.Geometry g) => g.Enabled))
                    {
                        if (geo.Visible != false)
                        {
                            List<GeometryVoxel> selectedVoxels = new List<GeometryVoxel>();
                            // Voxels outside the window are pruned first, and FilterInWindow then
                            // keeps only triangles that lie fully inside the window.
                            GetVoxelsInSelectionWindow(geo.Octree.Voxel, selectedVoxels);
                            newTriangles.AddRange(FilterInWindow(geo.Octree.UniqueContainedTriangles(selectedVoxels)));
                        }
                    }
                }
                else
                {
                    // Triangles already selected that lie fully inside the window become
                    // newTriangles, so Refine keeps them and Remove drops them.
                    newTriangles.AddRange(FilterInWindow(SelectedTriangles));
                }
            }
            else if (mouseMode == EquipmentSelectionMouseMode.Surface || mouseMode == EquipmentSelectionMouseMode.Entity)
            {
                //Get the near point (xn, yn, zn)
                AppViewModel.Viewport.Viewports[0].UnProject(AppViewModel.Viewport.Height, OnScreenStartPoint.X, OnScreenStartPoint.Y, 0, out double xn, out double yn, out double zn);
                //Get the far point (xf, yf, zf)
                AppViewModel.Viewport.Viewports[0].UnProject(AppViewModel.Viewport.Height, OnScreenStartPoint.X, OnScreenStartPoint.Y, 1, out double xf, out double yf, out double zf);
                // The points unprojected at depth 0 and depth 1 are where the clicked pixel meets
                // the near and far planes, and they bound the pick ray.
                Point3D nearPoint = new Point3D(xn, yn, zn);
                Point3D farPoint = new Point3D(xf, yf, zf);
                //calculate out the direction vector, from near to far.
                Vector3D forwardViewingVector = Vector3D.Subtract(farPoint, nearPoint);
                //if the clip plane is active, then we want to ignore anything clipped.
                
                if (AppViewModel.Viewport.ClippingPlane1.Active == true)
                {
                    // A ray that runs against the clip normal gets its near end moved onto the
                    // plane when that end is clipped. Otherwise the far end is moved, but only
                    // when the ray has a Z component.
                    if (Vector3D.Dot(AppViewModel.Viewport.ClippingPlane1.Normal, forwardViewingVector) < 0) 
                    {                    
                        if (AppViewModel.Viewport.IsPointInvisibleDueToClipPlane(nearPoint))
                        {
                            nearPoint = AppViewModel.Viewport.ProjectPointToClipPlane(nearPoint, forwardViewingVector);
                        }
                    }
                    else
                    {
                        if(forwardViewingVector.Z != 0)
                        { 
                            if(AppViewModel.Viewport.IsPointInvisibleDueToClipPlane(farPoint))
                            {
                                farPoint = AppViewModel.Viewport.ProjectPointToClipPlane(nearPoint, forwardViewingVector);
                            }
                        }
                    }
                    // The direction is rebuilt because one end of the ray may have moved onto the
                    // clip plane.
                    forwardViewingVector = Vector3D.Subtract(farPoint, nearPoint);
                }
                //Project from near point along view vector to get hit triangles
                List<InsightTriangle> selectableTriangles = SetSelectableTriangles(nearPoint, forwardViewingVector);
                if (selectableTriangles.Count > 0)
                {
                    //Get first intersected triangle
                    InsightTriangle? triangle = InsightTriangle.FirstIntersectedTriangle(nearPoint, forwardViewingVector, selectableTriangles, true);
                    if (triangle != null)
                    {
                        newTriangles.Add(triangle);
                    }
                    // The anchor is replaced when none is set or when the old anchor is not among
                    // the triangles under this ray; it may be set to null when nothing was hit.
                    if (FirstSelectedTriangle == null || !selectableTriangles.Contains(FirstSelectedTriangle))
                    {
                        FirstSelectedTriangle = triangle;
                    }
                }
                // A single hit is grown to the whole picked region. Entity mode takes every
                // triangle of the hit mesh in its geometry, and Surface mode takes the triangles
                // connected to the hit.
                if (newTriangles.Count == 1)
                {
                    InsightMesh associatedEntity = newTriangles[0].Mesh;
                    // First throws when no project geometry contains the hit mesh.
                    Geometry.Geometry associatedGeo = Project.Current.Geometry.First((Geometry.Geometry g) => g.Entities.Contains(associatedEntity));
                    if (mouseMode == EquipmentSelectionMouseMode.Entity)
                    {
                        // Entity mode takes every triangle of the hit mesh. Surface mode takes
                        // only the triangles connected to the hit.
                        newTriangles = associatedGeo.GetAllTriangles().Where((InsightTriangle t) => t.Mesh == newTriangles[0].Mesh).ToList();
                    }
                    else
                    {
                        newTriangles = associatedEntity.GetConnectedTriangles(newTriangles[0]);
                    }
                    // Refine and Remove only act on triangles already selected, so the grown
                    // region is limited to the current selection.
                    if (selectionMode != EquipmentSelectionMode.Add)
                    {
                        newTriangles = newTriangles.Intersect(SelectedTriangles).ToList();
                    }
                }
                // Keeps triangles whose centroids lie within 0.01 of the anchor's plane and whose
                // normals have a dot product of at least 0.99 with the anchor normal. The flood
                // fill below then drops those not linked to the anchor.
                if (CoincidentOnly && FirstSelectedTriangle != null)
                {
                    Vector3D N0 = FirstSelectedTriangle.GetNormal(true);
                    Plane firstPlane = new Plane(FirstSelectedTriangle.GetPoint(), N0);
                    newTriangles.RemoveAll((InsightTriangle t) =>
                    {
                        var (cx, cy, cz) = t.GetCentroid();
                        if (Utilities.DistanceFromPlaneToPoint(firstPlane, cx, cy, cz, false) > 0.01) return true;
                        var (nx, ny, nz) = t.GetNormalT(true);
                        if (Utilities.DotProduct(N0, nx, ny, nz) < 0.99) return true;
                        return false;                        
                    });
                    // Flags mark the triangles reached from the anchor. The anchor is added to the
                    // inner loop because it may be missing from newTriangles, for example when
                    // Refine has removed it.
                    newTriangles.ForEach((InsightTriangle t) => t.Flag = false);
                    FirstSelectedTriangle.Flag = true;
                    bool checking = true;
                    // Each pass flags any unflagged triangle that touches a flagged one, and the
                    // loop stops after a pass that flags nothing. A chain of triangles therefore
                    // needs at most as many passes as it has links.
                    while (checking)
                    {
                        checking = false;
                        foreach (InsightTriangle t1 in newTriangles)
                        {
                            if (!t1.Flag)
                            {
                                foreach (InsightTriangle t2 in newTriangles.Append(FirstSelectedTriangle))
                                {
                                    if (t2.Flag && t2 != t1 && t1.IsConnectedTo(t2))
                                    {
                                        t1.Flag = true;
                                        checking = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Coplanar triangles that are not connected to the anchor, such as a parallel
                    // face elsewhere on the same plane, are dropped here.
                    newTriangles.RemoveAll((InsightTriangle t) => !t.Flag);
                }
            }
            // With selected {a,b,c} and new {b,d}: Add gives {a,b,c,d}, Refine gives {b}, and
            // Remove gives {a,c}. Add also runs the visibility filter, which the drag path has not
            // applied yet.
            if (selectionMode == EquipmentSelectionMode.Add)
            {
                SelectedTriangles = SelectedTriangles.Union(FilterSelectableTriangles(newTriangles)).ToList();
            }
            else if (selectionMode == EquipmentSelectionMode.Refine)
            {
                SelectedTriangles = SelectedTriangles.Intersect(newTriangles).ToList();
            }
            else if (selectionMode == EquipmentSelectionMode.Remove)
            {
                SelectedTriangles = SelectedTriangles.Except(newTriangles).ToList();
            }
            if (AppViewModel.Viewport.ClipPlaneActive)
            {
                // A triangle is kept if at least one of its vertices lies on or below the clip
                // plane; only triangles that are wholly clipped are dropped.
                SelectedTriangles.RemoveAll((InsightTriangle t) => !IsTriangleBelowClipPlane(t));
            }
            // Entities are always derived from the triangles, so the two lists cannot disagree.
            SelectedEntities = SelectedTriangles.Select((InsightTriangle t) => t.Mesh).Distinct().ToList();
            HighlightSelection();
        }

        protected List<InsightTriangle> SetSelectableTriangles(Point3D pointOnNearPlane, Vector3D forwardViewingVector)
        {
            // Every triangle that the octrees find along the ray is a candidate, sorted out later
            // by visibility and by the first intersection.
            List<InsightTriangle> triangles = GeometryOctree.RayUniqueTraversedTrianglesAll(pointOnNearPlane, forwardViewingVector, false);
            return FilterSelectableTriangles(triangles);
        }

        /// <summary>
        /// Virtual function to overload with methods that need to remove ineligible triangles.
        /// </summary>
        protected virtual List<InsightTriangle> FilterSelectableTriangles(List<InsightTriangle> triangles)
        {
            // A null or empty list is returned unchanged. Otherwise a triangle is kept only when
            // both its mesh and its mesh's layer are visible.
            if (triangles != null && triangles.Count > 0)
            {
                triangles = triangles.Where((InsightTriangle t) => t.Mesh.Visible && AppViewModel.Viewport.Layers[t.Mesh.LayerIndex].Visible).ToList();
                if (AppViewModel.Viewport.PickToolSeeThroughTransparency)
                {
                    // When see-through picking is on, meshes whose effective colour (layer or
                    // entity, by ColorMethod) has any transparency are skipped, so a click passes
                    // through them.
                    triangles.RemoveAll((InsightTriangle t) => (t.Mesh.ColorMethod == colorMethodType.byLayer && AppViewModel.Viewport.Layers[t.Mesh.LayerIndex].Color.A != 255) || (t.Mesh.ColorMethod == colorMethodType.byEntity && t.Mesh.Color.A != 255));
                }
            }
            return triangles;
        }

        internal InsightMesh GetSelectedAsMesh()
        {
            List<InsightMesh> selectedMeshes = new List<InsightMesh>();
            // Each source mesh yields one new mesh that has copies of all its vertices and new
            // triangles that keep the same vertex indices. Unused vertices are then removed before
            // all of them are merged into a single pick-coloured mesh.
            foreach (var group in SelectedTriangles.GroupBy((InsightTriangle t) => t.Mesh))
            {
                selectedMeshes.Add(new InsightMesh(group.Key.Vertices.Select((Point3D v) => new Point3D(v.X, v.Y, v.Z)).ToArray(),
                                                   group.Select((InsightTriangle t) => new InsightTriangle(t.V1, t.V2, t.V3)).ToArray(), null));
            }
            selectedMeshes.ForEach((InsightMesh m) => m.RemoveUnusedVertices(true));
            InsightMesh pickToolEntity = InsightMesh.Merge(selectedMeshes, meshNatureType.MulticolorSmooth);
            pickToolEntity.ColorMethod = colorMethodType.byEntity;
            pickToolEntity.LineTypeMethod = colorMethodType.byEntity;
            pickToolEntity.LineWeightMethod = colorMethodType.byEntity;
            pickToolEntity.Color = InsightAppSetup.Singleton.PickToolColor;
            pickToolEntity.Regen(0.1);
            pickToolEntity.IsWelded = true;
            return pickToolEntity;
        }

        internal Point3D[] GetSelectedPoints()
        {
            // Three corners are collected per triangle, and Distinct then drops corners shared by
            // neighbouring triangles, as judged by Point3D equality.
            List<Point3D> selected = new List<Point3D>(SelectedTriangles.Count * 3);
            SelectedTriangles.ForEach((InsightTriangle t) =>
            {
                var (V0, V1, V2) = t.GetPoints();
                selected.Add(V0); selected.Add(V1); selected.Add(V2);
            });
            return selected.Distinct().ToArray();
        }

        internal void UnhighlightSelection(bool invalidate = true)
        {
            RemovePreviewMesh(invalidate);
        }

        internal void HighlightSelection(bool invalidate = true)
        {
            // The old preview is removed without a redraw. A new preview is built only when
            // something is selected, and one optional redraw happens at the end.
            AppViewModel.Viewport.RemoveEntities(PreviewMesh, false);
            if (SelectedTriangles.Count > 0)
            {
                PreviewMesh = GetPreviewMesh();
                AppViewModel.Viewport.AddEntities(PreviewMesh, null, false);
            }
            if (invalidate)
            {
                AppViewModel.InvalidateViewport(false);
            }
        }

        internal List<InsightMesh> GetPreviewMesh()
        {
            // Two meshes are made per entity, hence double the capacity.
            List<InsightMesh> insightMesh = new List<InsightMesh>(SelectedEntities.Count * 2);

            //Create preview mesh entities
            double expandSize = 0.005;
            LiteEntity geoExpanded;
            foreach (InsightMesh selected in SelectedEntities)
            {
                // The whole vertex array is copied, only this entity's selected triangles are
                // added, and the unused vertices are then removed.
                LiteEntity geo = new LiteEntity(selected.Vertices.Length, selected.Triangles.Length);
                geo.Vertices.AddRange(selected.Vertices.Select((Point3D v) => new Point3DLite(v.X, v.Y, v.Z)));
                geo.Triangles.AddRange(SelectedTriangles.Where((InsightTriangle t) => t.Mesh == selected)
                                                         .Select((InsightTriangle t) => new TriangleLite(t)));
                geo.RemoveUnusedVertices();
                // The copy is taken before expanding, so both meshes grow by the same 0.005 from
                // the same base, one with the flag true and one with it false.
                geoExpanded = new LiteEntity(geo);
                geo.Expand(expandSize, true);
                geoExpanded.Expand(expandSize, false);
                InsightMesh previewMesh = geo.ToInsightMesh(meshNatureType.Smooth, false);
                InsightMesh previewMeshExpanded = geoExpanded.ToInsightMesh(meshNatureType.Smooth, false);
                previewMesh.ColorMethod = colorMethodType.byEntity;
                previewMesh.Color = InsightAppSetup.Singleton.PickToolColor;
                previewMeshExpanded.ColorMethod = colorMethodType.byEntity;
                previewMeshExpanded.Color = InsightAppSetup.Singleton.PickToolColor;
                insightMesh.Add(previewMesh);
                insightMesh.Add(previewMeshExpanded);
            }

            return insightMesh;
        }

        /// <summary>
        /// A leaf that is fully inside the window is added, and a voxel that is outside prunes its
        /// whole subtree. A partly covered voxel, or a fully covered one with children, is searched
        /// further. A partly covered leaf is also added, and its triangles are then filtered by
        /// FilterInWindow.
        /// </summary>
        internal void GetVoxelsInSelectionWindow(GeometryVoxel voxel, List<GeometryVoxel> intersectedVoxels)
        {
            bool? isInWindow = IsVoxelInWindow(voxel);
            var recursive = voxel.Children != null;
            if (isInWindow == true && !recursive)
            {
                intersectedVoxels.Add(voxel);
            }
            else if (isInWindow == false)
            {
                return;
            }
            else if (recursive)
            {
                for (int i = 0; i < voxel.Children.Length; i++)
                {
                    GetVoxelsInSelectionWindow(voxel.Children[i], intersectedVoxels);
                }
            }
            else
            {
                intersectedVoxels.Add(voxel);
            }
        }

        private bool? IsVoxelInWindow(GeometryVoxel voxel)
        {

            // The eight corner nodes are projected to screen and their bounding box is built in
            // voxelMin and voxelMax. The first node sets both corners, so the else-if updates are
            // enough.
            for (int n = 0; n < 8; n++)
            {
                onScreen = AppViewModel.Viewport.WorldToScreen((double)voxel.Nodes[n].Position.X, (double)voxel.Nodes[n].Position.Y, (double)voxel.Nodes[n].Position.Z);
                if (n == 0)
                {
                    voxelMin = new Point2D(onScreen.X, onScreen.Y);
                    voxelMax = new Point2D(onScreen.X, onScreen.Y);
                }
                else
                {
                    if (onScreen.X < voxelMin.X)
                    {
                        voxelMin.X = onScreen.X;
                    }
                    else if (onScreen.X > voxelMax.X)
                    {
                        voxelMax.X = onScreen.X;
                    }
                    if (onScreen.Y < voxelMin.Y)
                    {
                        voxelMin.Y = onScreen.Y;
                    }
                    else if (onScreen.Y > voxelMax.Y)
                    {
                        voxelMax.Y = onScreen.Y;
                    }
                }
            }
            // Returns true when the window contains the voxel box, null when they only overlap,
            // and false when they are apart.
            if (Utilities.BoxOverlap2D(windowMinPoint, windowMaxPoint, voxelMin, voxelMax))
            {
                if (Utilities.BoxContainsAnother(windowMinPoint, windowMaxPoint, voxelMin, voxelMax))
                {
                    return true;
                }
                return null;
            }
            return false;
        }

        /// <summary>
        /// A triangle counts only when its whole screen bounding box lies inside the window.
        /// Corners at (10,10), (50,20) and (30,60) give a box from (10,10) to (50,60), which fits
        /// in a window from (0,0) to (100,100) but not in one from (20,0) to (100,100).
        /// </summary>
        private List<InsightTriangle> FilterInWindow(List<InsightTriangle> triangles)
        {
            List<InsightTriangle> inWindow = new List<InsightTriangle>(triangles.Count);
            Point2D minPoint = new Point2D();
            Point2D maxPoint = new Point2D();
            Point2D[] onScreenPoints = new Point2D[3];
            for (int i = 0; i < triangles.Count; i++)
            {
                var (A, B, C) = triangles[i].GetPoints();
                onScreenPoints[0] = AppViewModel.Viewport.WorldToScreen(A);
                onScreenPoints[1] = AppViewModel.Viewport.WorldToScreen(B);
                onScreenPoints[2] = AppViewModel.Viewport.WorldToScreen(C);
                GetMinMaxPoints(onScreenPoints, out minPoint, out maxPoint);
                if (Utilities.BoxContainsAnother(windowMinPoint, windowMaxPoint, minPoint, maxPoint))
                {
                    inWindow.Add(triangles[i]);
                }
            }
            return inWindow;
        }

        /// <summary>
        /// Expects at least one point; the first point sets all four bounds.
        /// </summary>
        private void GetMinMaxPoints(Point2D[] points, out Point2D minPoint, out Point2D maxPoint)
        {
            double minX = points[0].X;
            double maxX = minX;
            double minY = points[0].Y;
            double maxY = minY;
            for (int i = 1; i < points.Length; i++)
            {
                if (points[i].X < minX) minX = points[i].X;
                else if (points[i].X > maxX) maxX = points[i].X;
                if (points[i].Y < minY) minY = points[i].Y;
                else if (points[i].Y > maxY) maxY = points[i].Y;
            }
            minPoint = new Point2D(minX, minY);
            maxPoint = new Point2D(maxX, maxY);
        }

        /// <summary>
        /// When the button was checked, the base click unchecks it and the tool is then
        /// deactivated. Otherwise Activate runs before the base click checks the button.
        /// </summary>
        protected override void OnClick()
        {
            if (IsChecked == true)
            {
                base.OnClick();
                Deactivate();
                return;
            }
            Activate();
            base.OnClick();
        }

        /// <summary>
        /// With the clip plane off, every point counts as below it. Otherwise the point is shifted
        /// by Distance times Normal and tested against Normal. For normal (0,0,1) and distance 5,
        /// z=3 gives -2 (below) and z=7 gives 2 (not below).
        /// </summary>
        private bool IsPointBelowClipPlane(Point3D p)
        {
            if (!AppViewModel.Viewport.ClipPlaneActive) { return true; }
            return Vector3D.Dot(p - AppViewModel.Viewport.ClippingPlane1.Distance * AppViewModel.Viewport.ClippingPlane1.Normal, AppViewModel.Viewport.ClippingPlane1.Normal) <= 0;
        }
        private bool IsTriangleBelowClipPlane(InsightTriangle t)
        {
            var (A, B, C) = t.GetPoints();
            return IsPointBelowClipPlane(A) || IsPointBelowClipPlane(B) || IsPointBelowClipPlane(C);
        }

        #endregion
    }
}
