/*
 * Handles the geometry project's management panel. Tree selection feeds a property grid, and layer
 * menu commands add, remove and show or hide layers. Requests to add images, lines or surfaces are
 * only raised as events for the owner to handle. Two handlers hook the main window's KeyUp: one is
 * attached while the mesh selector is active and deletes selected triangles. The other is attached
 * while the panel is visible and moves the active canvas offset by grid spacings with the arrow
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Insight.Geometry;
using Insight.Maths;
using Insight.UserInterface;
using Insight.ViewModels;

namespace Insight.CreateGeometry
{
    public partial class ManageProjectUC : UserControl
    {
        public event EventHandler OnAddImageRequest;        
        public event EventHandler OnAddLineRequest;
        public event EventHandler OnAddSurfaceRequest;
        
        /// <summary>
        /// Null whenever the layout root's DataContext is not a CreateGeometryProject.
        /// </summary>
        public CreateGeometryProject GeometryProject => LayoutRoot.DataContext as CreateGeometryProject;

        public ManageProjectUC()
        {
            InitializeComponent();            
        }

        #region Property Grid Code
        /// <summary>
        /// TreeViewItem nodes are containers rather than data, so they clear the grid; any other
        /// item is shown for editing.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is TreeViewItem) propertyGrid.SelectedObject = null;
            else propertyGrid.SelectedObject = e.NewValue;
        }
       
        /// <summary>
        /// Redraws the viewport after an edit, then returns focus to the property grid so editing
        /// can continue.
        /// </summary>
        private void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            AppViewModel.Viewport.Focus();
            AppViewModel.InvalidateViewport(false);
            propertyGrid.Focus(); 
        }
        #endregion

        #region User View Code

        private void addLayer_Click(object sender, RoutedEventArgs e)
        {
            // Names are zero-padded from the current count, e.g. 3 existing layers give "Layer
            // 04". The new layer becomes active.
            LayerViewModel newLayer = GeometryProject.CreateNewLayer("Layer " + (GeometryProject.Geometry.LayerViewModels.Count + 1).ToString("D2"));
            GeometryProject.ActiveLayer = newLayer;
        }

        private void addImage_Click(object sender, RoutedEventArgs e)
        {
            OnAddImageRequest?.Invoke(this, null);
        }

        private void addLine_Click(object sender, RoutedEventArgs e)
        {
            OnAddLineRequest?.Invoke(this, null);
        }

        private void addSurface_Click(object sender, RoutedEventArgs e)
        {
            OnAddSurfaceRequest?.Invoke(this, null);
        }


        /// <summary>
        /// Refuses to remove the last layer. Otherwise it finds the lines, surfaces and images on
        /// the layer and asks for confirmation only when at least one exists. It then removes those
        /// items, then the layer, and notifies the project.
        /// </summary>
        private void removeLayer_Click(object sender, RoutedEventArgs e)
        {
            if (GeometryProject.Geometry.LayerViewModels.Count == 1)
            {
                InsightApp.IssueInfo("This layer cannot be removed since there must always be at least one layer in the geometry project.", "Remove Layer Info");                
                return;
            }

            LayerViewModel layer = (sender as MenuItem).Tag as LayerViewModel;

            // The active layer is moved to another layer before removal, which the count check
            // guarantees exists.
            if (layer == GeometryProject.ActiveLayer)
            {
                GeometryProject.ActiveLayer = GeometryProject.Geometry.LayerViewModels.First(lvm => lvm != layer);
            }

            // Matches are gathered first so their total can decide whether to warn, and removals
            // happen after enumeration ends.
            List<CGLine> linesToRemove = new List<CGLine>();
            List<CGSurface> surfsToRemove = new List<CGSurface>();
            List<CGImage> imgsToRemove = new List<CGImage>();
            foreach (var l in GeometryProject.Geometry.Lines)
            {
                if (l.GeomLayer.Equals(layer))
                {
                    linesToRemove.Add(l);
                }
            }
            foreach (var s in GeometryProject.Geometry.Surfaces)
            {
                if (s.GeomLayer.Equals(layer))
                {
                    surfsToRemove.Add(s);
                }
            }
            foreach (var i in GeometryProject.Geometry.Images)
            {
                if (i.GeomLayer.Equals(layer))
                {
                    imgsToRemove.Add(i);
                }
            }
            if (linesToRemove.Count + surfsToRemove.Count + imgsToRemove.Count > 0 &&
                InsightApp.IssueWarning("Removing this layer will also remove some line, surface or image entities.\n\nContinue anyway?", "Layer Removal Warning") == MessageBoxResult.Cancel)
            {
                return;
            }
            foreach (var line in linesToRemove)
            {
                line.Remove(null);
            }
            foreach (var surf in surfsToRemove)
            {
                surf.Remove(false);
            }
            foreach (var img in imgsToRemove)
            {
                img.Remove(null);
            }
            layer.Remove(null);

            GeometryProject.NotifyChanged();
        }

        private void clearProject_Click(object sender, RoutedEventArgs e)
        {
            // Only OK proceeds; any other result leaves the project intact.
            if (InsightApp.IssueWarning("This will delete all items in the geometry project.\n\nContinue?", "Clear Geometry Warning") == MessageBoxResult.OK)
            {
                GeometryProject.ResetProject();
            }
        }


        /// <summary>
        /// The layer comes from the menu item's Tag. Only layers whose state actually differs are
        /// assigned, which avoids extra visibility updates.
        /// </summary>
        private void onlyThisVisible_Click(object sender, RoutedEventArgs e)
        {
            LayerViewModel lvm = ((sender as MenuItem).Tag as LayerViewModel);
            lvm.Visible = true;
            foreach (LayerViewModel l in GeometryProject.Geometry.LayerViewModels)
            {
                if (l != lvm && l.Visible) l.Visible = false;
            }
        }

        private void makeAllVisible_Click(object sender, RoutedEventArgs e)
        {
            foreach (LayerViewModel l in GeometryProject.Geometry.LayerViewModels)
            {
                if (!l.Visible) l.Visible = true;
            }
        }
        #endregion

        #region Mesh Control Code

        /// <summary>
        /// The Delete handler listens only while the selector is active. Removing with a new
        /// delegate works because delegates compare equal by target and method.
        /// </summary>
        private void geometrySelector_Activated(object sender, System.EventArgs e)
        {
            Application.Current.MainWindow.KeyUp += new KeyEventHandler(geometrySelectorOptions);
        }
        private void geoemtrySelector_Deactivated(object sender, System.EventArgs e)
        {
            Application.Current.MainWindow.KeyUp -= new KeyEventHandler(geometrySelectorOptions);
        }
        /// <summary>
        /// Reacts only to Delete with at least one selected triangle, after a Yes confirmation. The
        /// affected meshes are pulled from the viewport first and edited. Meshes still owned by a
        /// geometry are then added back and the viewport is redrawn.
        /// </summary>
        private void geometrySelectorOptions(object sender, KeyEventArgs e)
        {
            if (geometrySelector.SelectedTriangles.Count > 0)
            {
                if (e.Key == Key.Delete)
                {
                    if (InsightApp.IssueYesNoWarning("Deleting geometry cannot be undone.\n\nAre you sure you want to delete the selected objects?", "Confirm Delete") == MessageBoxResult.Yes)
                    {
                        //Get list of unique meshes
                        List<InsightMesh> meshes = geometrySelector.SelectedTriangles.Select(t => t.Mesh).Distinct().ToList();
                        if (meshes.Count > 0)
                        {
                            //Combine with existing changes into one list
                            List<Geometry.Geometry> changes = new List<Geometry.Geometry>();
                            changes.AddRange(Project.Current.Geometry);
                            changes.Add(GeometryProject.Geometry);

                            AppViewModel.Viewport.AddRemoveEntitiesSync(meshes, false, false);
                            foreach (var mesh in meshes)
                            {
                                List<InsightTriangle> triangles = geometrySelector.SelectedTriangles.Where(t => t.Mesh == mesh).ToList();
                                // The first geometry whose entities contain the mesh owns it.
                                Geometry.Geometry mgeo = changes.FirstOrDefault(g => g.Entities != null && g.Entities.Contains(mesh));
                                if (mgeo != null)
                                { //It should never be null but...
                                    // If all triangles are selected, e.g. 12 of 12, the mesh is
                                    // dropped from its owner. With 4 of 12 selected, the other 8
                                    // stay and unused vertices are pruned.
                                    if (triangles.Count == mesh.Triangles.Length)
                                    { //remove the whole mesh
                                        mgeo.Entities.Remove(mesh);
                                    }
                                    else
                                    { //remove the selected triangles
                                        mesh.Triangles = mesh.Triangles.Except(triangles).ToArray();
                                        mesh.RemoveUnusedVertices(true);
                                    }
                                    // Marks the owner as changed.
                                    if (mgeo.IsUpToDate) mgeo.IsUpToDate = false;
                                }
                            }
                            geometrySelector.ClearSelection();
                            GeometryProject.Geometry.IsUpToDate = false;
                            foreach (var geo in Project.Current.Geometry)
                            {
                                // Meshes removed from their owner are no longer contained in any
                                // entity list, so only surviving meshes are added back.
                                AppViewModel.Viewport.AddRemoveEntities(meshes.Where(ent => geo.Entities != null && geo.Entities.Contains(ent)).ToList(), null, true, false);
                            }
                            AppViewModel.Viewport.AddRemoveEntities(meshes.Where(ent => GeometryProject.Geometry.Entities.Contains(ent)).ToList(), null, true, false);
                            AppViewModel.InvalidateViewport(false);
                        }
                    }
                }
            }
        }

        #endregion

        #region Keyboard shortcut code
        #region PickTool Deactivation

        /// <summary>
        /// Called when the panel's visibility changes so the selector is not left active.
        /// </summary>
        public void DeactiveAllPickTools()
        {
            if (geometrySelector.IsActive)
            {
                geometrySelector.Deactivate();
            }
        }
        #endregion

        /// <summary>
        /// The offset shortcuts are hooked only while the panel is visible, and both paths
        /// deactivate the pick tool.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Application.Current.MainWindow.KeyUp += new System.Windows.Input.KeyEventHandler(manageGeometry_keyUp);
            }
            else
            {
                Application.Current.MainWindow.KeyUp -= new System.Windows.Input.KeyEventHandler(manageGeometry_keyUp);
            }
            DeactiveAllPickTools();
        }

        /// <summary>
        /// Needs a current geometry project. Modifiers must match exactly, so a plain arrow or
        /// Shift+Ctrl does nothing.
        /// </summary>
        private void manageGeometry_keyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Project.Current != null && Project.Current.GeometryProject != null)
            {
                #region Make sure second condition works
                //First, make sure something else doesn't have the focus...
                if (!offsetDimNumTextBox.IsFocused)
                {
                    // When a numeric text box other than the offset box has focus, arrow keys
                    // belong to it and the shortcut is skipped. Only exact types match.
                    IInputElement focusedControl = FocusManager.GetFocusedElement(Application.Current.MainWindow);
                    if (focusedControl != null)
                    {
                        if (focusedControl.GetType() == typeof(NumericTextBox) || focusedControl.GetType() == typeof(DimensionedNumericTextBox)) return;
                    }
                }
                #endregion

                #region Key Up
                // Up adds a spacing and keeps the offset's unit: Shift uses major spacing, e.g. 10
                // + 5 = 15, and Control uses minor spacing, e.g. 10 + 0.5 = 10.5.
                if (e.Key == Key.Up)
                {
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    {
                        GeometryProject.ActiveCanvas.Offset = new LengthPoint(GeometryProject.ActiveCanvas.Offset.Value + GeometryProject.ActiveGrid.MajorGridSpacing.Value, GeometryProject.ActiveCanvas.Offset.Unit);                        
                    }
                    else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        GeometryProject.ActiveCanvas.Offset = new LengthPoint(GeometryProject.ActiveCanvas.Offset.Value + GeometryProject.ActiveGrid.MinorGridSpacing.Value, GeometryProject.ActiveCanvas.Offset.Unit);                        
                    }
                }
                #endregion
                #region Key Down
                else if (e.Key == Key.Down)
                {                    
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    {
                        GeometryProject.ActiveCanvas.Offset = new LengthPoint(GeometryProject.ActiveCanvas.Offset.Value - GeometryProject.ActiveGrid.MajorGridSpacing.Value, GeometryProject.ActiveCanvas.Offset.Unit);
                    }
                    else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        GeometryProject.ActiveCanvas.Offset = new LengthPoint(GeometryProject.ActiveCanvas.Offset.Value - GeometryProject.ActiveGrid.MinorGridSpacing.Value, GeometryProject.ActiveCanvas.Offset.Unit);
                    }
                }
                #endregion
            }
        }       
        #endregion
    }
}
