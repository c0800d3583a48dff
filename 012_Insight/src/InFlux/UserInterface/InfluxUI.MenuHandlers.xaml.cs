using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
 
using Insight;
using Insight.Common;
using Insight.UserInterface.Licensing;
using Insight.Geometry;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.CFD.UserInterface;
using Insight.ViewModels;
using Insight.UserInterface;
using Insight.Licensing;
using Microsoft.Win32;

using System.Windows.Shell;
using InFlux.ViewModels;
using AppViewModel = InFlux.ViewModels.AppViewModel;
using Monitor = Insight.CFD.PostProcessing.Monitor;
using System.Collections.ObjectModel;

namespace InFlux.UserInterface 
{
    public partial class InfluxUI : UserControl, INotifyPropertyChanged 
    {
        /// <summary>
        /// MENU ITEM - LOAD GEOMETRY CLICK 
        /// </summary>
        private void menuItemLoadGeometry_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag must hold the tutorial file name. A missing Tag throws here,
            // before any check runs.
            string tutorialFileName = (sender as MenuItem).Tag.ToString();

            string tutorialDirectory = CFDAppSetup.Singleton.TutorialDirectory;
            if (!CFDAppSetup.Singleton.CheckTutorialDirectory(true))
            {
                InsightApp.IssueError("The tutorial directory is not set correctly.", "Tutorial Load Error");
                return;
            }

            if (!CFDAppSetup.Singleton.CheckFileInTutorialDirectory(tutorialFileName))
            {
                InsightApp.IssueError("The geometry file does not exist in the tutorial directory.", "Geometry File Load Error");
                return;
            }

            // A blank project loads without asking. Otherwise only an OK answer goes on, and any
            // other answer leaves the project untouched.
            if (!Project.Current.IsBlank)
            {
                if (InsightApp.IssueQuestion("The geometry file will be loaded into the current project.\n\nContinue?", "Load Tutorial Geometry") != MessageBoxResult.OK)
                {
                    return;
                }
            }

            // The path is built by plain concatenation. TutorialDirectory must therefore already
            // end with a directory separator, or the file name is glued onto the last folder name.
            Insight.Geometry.Geometry.LoadGeometryFromFile(tutorialDirectory + tutorialFileName);
        }


        /// <summary>
        /// MENU ITEM - CROP GEOMETRY CLICK 
        /// </summary>
        private void menuItemCropGeometry_Click(object sender, RoutedEventArgs e)
        {
            // The crop window opens only when the project holds at least one geometry; otherwise
            // the user is told there is nothing to crop.
            if (Project.Current.Geometry.Count > 0)
            {
                CropGeometry window = new CropGeometry();
                window.Show();
            }
            else
            {
                InsightApp.IssueInfo("There is no geometry in the project to crop.", "Geometry Crop");
            }
        }


        /// <summary>
        /// MENU ITEM - SIMPLIFY GEOMETRY CLICK 
        /// </summary>
        private void menuItemSimplifyGeometry_Click(object sender, RoutedEventArgs e)
        {
            // The simplify window opens only when at least one geometry exists.
            if (Project.Current.Geometry.Count > 0)
            {
                GeometrySimplification window = new GeometrySimplification();
                window.Show();
            }
            else
            {
                InsightApp.IssueInfo("There is no geometry in the project to simplify.", "Geometry Simplification");
            }
        }


        /// <summary>
        /// MENU ITEM MEASURE - CLICK 
        /// </summary>
        private void menuItemMeasure_Click(object sender, RoutedEventArgs e)
        {
            measurePickTool.ClickPick();
        }


        /// <summary>
        /// MENU ITEM DEFINE CLIP PLANE - CLICK 
        /// </summary>
        private void defineClipPlane_Click(object sender, RoutedEventArgs e)
        {
            ClippingPlaneWindow win = new ClippingPlaneWindow();
            win.Show();
        }


        /// <summary>
        /// MENU ITEM ABOUT - CLICK 
        /// </summary>
        private void menuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutUsWindow aboutUsWindow = new AboutUsWindow();
            aboutUsWindow.Show();
        }


        /// <summary>
        /// MENU ITEM RELEASE NOTES - CLICK 
        /// </summary>
        private void menuItemReleaseNotes_Click(object sender, RoutedEventArgs e)
        {
            ReleaseNotesWindow aboutUsWindow = new ReleaseNotesWindow(true);
            aboutUsWindow.Show();
        }


        /// <summary>
        /// MENU ITEM ITEM - OPTIONS CLICK 
        /// </summary>
        private void menuItemProjectOptions_Click(object sender, RoutedEventArgs e)
        {
            ProjectOptionsWindow window = new ProjectOptionsWindow();
            window.Show();
        }


        /// <summary>
        /// MENU ITEM - SET PROJECT DEFAULTS CLICK 
        /// </summary>
        private void menuItemSetProjectDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Settings revert at once, with no confirmation.
            Project.Current.ProjectSettings.RevertToDefaults(null);
        }


        /// <summary>
        /// MENU ITEM ITEM - LICENSE MANAGER CLICK 
        /// </summary>
        private void menuItemLicenseManager_Click(object sender, RoutedEventArgs e)
        {
            AppLicenseWindow.ShowNew(false);
        }


        /// <summary>
        /// MENU ITEM ITEM - SERVER CONNECTION CLICK 
        /// </summary>
        private void menuItemServerConnection_Click(object sender, RoutedEventArgs e)
        {
            // The test reports failure by returning the exception rather than throwing it, so null
            // means the connection succeeded.
            Exception ex = InsightLicense.TestLicenseServerConnection();
            if (ex == null)
            {
                InsightApp.IssueInfo("The connection to the license server was successful.", "Server Connection Result");
            }
            else
            {
                // Only the exception message is shown. The stack and any inner exception are not
                // included.
                InsightApp.IssueError("The connection to the license server was unsuccessful and returned the following exception:\n\n" + ex.Message, 
                    "Server Connection Result", true);
            }
        }


        /// <summary>
        /// MENU ITEM - OPEN PROJECT INFO CLICK 
        /// </summary>
        private void menuItemProjectInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowProjectInfoWindow();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - WIND simulation  CLICK
        /// </summary>
        private void ctxMenuWindSimulation_Click(object sender, RoutedEventArgs e)
        {
            // The tab is selected before the item type is set, so the tab-control events fire
            // first. The tab's DataContext must be an AddItemViewModel, or the next line throws.
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Ventilation;
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GAS simulation CLICK
        /// </summary>
        private void ctxMenuGas_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Gas;
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - INFLOW HP LEAK CLICK
        /// </summary>
        private void ctxMenuInflowHPLeak_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Inflow;
            // The index depends on the order of items in the inflow type combo box. Reordering
            // those items changes what this handler selects.
            addInflowUserControl.comboboxInflowType.SelectedIndex = 0;  //0=types[HP Leak]
        }


        /// <summary>
        /// Opens the add-item tab on inflows with the Custom inflow type selected.
        /// </summary>
        private void ctxMenuInflowCustom_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Inflow;
            // Relies on the combo box item order, like the other inflow handlers.
            addInflowUserControl.comboboxInflowType.SelectedIndex = 1;  //1=types[Custom]
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - EVAPORATING POOL CLICK
        /// </summary>
        private void ctxMenuEvaporatingPool_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Inflow;
            // Relies on the combo box item order, like the other inflow handlers.
            addInflowUserControl.comboboxInflowType.SelectedIndex = 2;  //2=types[Evaporating Pool]
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - INFLOW LIQUID SPILL CLICK
        /// </summary>
        private void ctxMenuInflowGroup_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Inflow;
            // Relies on the combo box item order, like the other inflow handlers.
            addInflowUserControl.comboboxInflowType.SelectedIndex = 3;  //3=types[Liquid Spill]
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - HVAC CLICK
        /// </summary>
        private void ctxMenuHVAC_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.HVAC;
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - DISPERSION CLICK
        /// </summary>
        private void ctxMenuDispersion_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Dispersion;
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - FIRE CLICK
        /// </summary>
        private void ctxMenuFire_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Fire;
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY RANDOM COLORS CLICK
        /// </summary>
        private void ctxMenuGeometryRandomColors_Click(object sender, RoutedEventArgs e)
        {
            // One colour is drawn per geometry, and colours[i] goes to geometry i. The list is
            // sized once, before the loop.
            List<System.Drawing.Color> colors = Insight.Common.Utilities.GetRandomColors(ColorScheme.MutedWithGray, Project.Current.Geometry.Count);
            for (int i = 0; i < Project.Current.Geometry.Count; i++)
            {
                Project.Current.Geometry[i].FaceColor = colors[i];
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY  LIGHTEN COLORS CLICK
        /// </summary>
        private void ctxMenuGeometryLightenColors_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < Project.Current.Geometry.Count; i++)
            {
                Project.Current.Geometry[i].Lighten(null);
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY DARKEN COLORS CLICK
        /// </summary>
        private void ctxMenuGeometryDarkenColors_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < Project.Current.Geometry.Count; i++)
            {
                Project.Current.Geometry[i].Darken(null);
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY RANDOM COLORS LAYERS CLICK
        /// </summary>
        private void ctxMenuGeometryRandomColorsLayers_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < Project.Current.Geometry.Count; i++)
            {
                // A fresh colour list is drawn for each geometry, sized to that geometry's layer
                // count, so colours[j] matches layer j.
                List<System.Drawing.Color> colors = Insight.Common.Utilities.GetRandomColors(ColorScheme.Bright, Project.Current.Geometry[i].LayerViewModels.Count);
                for (int j = 0; j < Project.Current.Geometry[i].LayerViewModels.Count; j++)
                {
                    
                    LayerViewModel layer = Project.Current.Geometry[i].LayerViewModels[j];

                    // Set the layer active so tha viewport objects are initialized. 
                    bool savedLayerActive = layer.IsActive;
                    // The saved state is restored just below, so a layer that was inactive before
                    // the click ends inactive again but with its new colour.
                    layer.IsActive = true;
                    
                    //Set the layer color
                    layer.Color = colors[j];
                    
                    // Set the layer activity (which will update the appearance) back to how it was saved.
                    layer.IsActive = savedLayerActive;
                }
                // Update the geometry with the assigned layer colors.
                Project.Current.Geometry[i].ColorMethod = Project.Current.Geometry[i].ColorMethod;
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY RANDOM COLORS ENTITIES CLICK
        /// </summary>
        private void ctxMenuGeometryRandomColorsEntities_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < Project.Current.Geometry.Count; i++)
            {
                // A fresh colour list is drawn for each geometry, sized to its entity count, so
                // colours[j] matches entity j.
                List<System.Drawing.Color> colors = Insight.Common.Utilities.GetRandomColors(ColorScheme.Bright, Project.Current.Geometry[i].Entities.Count);
                for (int j = 0; j < Project.Current.Geometry[i].Entities.Count; j++)
                {
                    Project.Current.Geometry[i].Entities[j].Color = colors[j];
                }
                // Update the geometry with the assigned entity colors.
                Project.Current.Geometry[i].ColorMethod = Project.Current.Geometry[i].ColorMethod;
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY SORT ALPHABETICALLY CLICK
        /// </summary>
        private void ctxMenuGeometrySortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            // The sort builds a new collection instead of reordering in place, so anything bound
            // to the old instance needs the notify call that follows. OrderBy is stable, so
            // geometries with equal names keep their previous relative order.
            IEnumerable<Insight.Geometry.Geometry> sorted = Project.Current.Geometry.OrderBy(d => d.Name);
            Project.Current.Geometry = new ObservableCollection<Insight.Geometry.Geometry>(sorted);
            Project.Current.NotifyDisplayObjectsChanged();
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY SORT BY SIZE CLICK
        /// </summary>
        private void ctxMenuGeometrySortBySize_Click(object sender, RoutedEventArgs e)
        {
            // Largest triangle count comes first. Ties keep their previous order because
            // OrderByDescending is stable.
            IEnumerable<Insight.Geometry.Geometry> sorted = Project.Current.Geometry.OrderByDescending(d => d.NumTriangles);
            Project.Current.Geometry = new ObservableCollection<Insight.Geometry.Geometry>(sorted);
            Project.Current.NotifyDisplayObjectsChanged();
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - DATAFILES SORT ALPHABETICALLY CLICK
        /// </summary>
        private void ctxMenuDataFilesSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            // Builds a new collection rather than reordering in place, so the notify call after
            // the assignment is needed to refresh the display.
            IEnumerable<DataFile> sorted = Project.Current.DataFiles.OrderBy(d => d.FileName);
            Project.Current.DataFiles = new ObservableCollection<DataFile>(sorted);
            Project.Current.NotifyDisplayObjectsChanged();
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - DATAFILES SORT BY SIZE CLICK
        /// </summary>
        private void ctxMenuDataFilesSortBySize_Click(object sender, RoutedEventArgs e)
        {
            // Largest data file comes first. Equal sizes keep their previous order.
            IEnumerable<DataFile> sorted = Project.Current.DataFiles.OrderByDescending(d => d.Size);
            Project.Current.DataFiles = new ObservableCollection<DataFile>(sorted);
            Project.Current.NotifyDisplayObjectsChanged();
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY LABEL CLICK
        /// </summary>
        private void ctxMenuGeometryLabel_Click(object sender, RoutedEventArgs e)
        {
            // This is a toggle. Labels are shown only when every label is hidden; if even one is
            // shown, all are hidden. With three geometries and one label showing, all three end
            // hidden. An empty collection gives true from All, and the loop then does nothing.
            bool makeVisible = Project.Current.Geometry.All(g => !g.LabelVisible);
            foreach (Insight.Geometry.Geometry geom in Project.Current.Geometry)
            {
                // Only items not already in the target state are assigned, so unchanged items see
                // no setter call.
                if (geom.LabelVisible != makeVisible)
                {
                    geom.LabelVisible = makeVisible;
                }
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - MONITOR POINT LABEL CLICK
        /// </summary>
        private void ctxMenuMonitorPointLabel_Click(object sender, RoutedEventArgs e)
        {
            bool makeVisible = Project.Current.MonitorPoints.All(p => !p.LabelVisible);
            foreach (MonitorPoint point in Project.Current.MonitorPoints)
            {
                if (point.LabelVisible != makeVisible)
                {
                    point.LabelVisible = makeVisible;
                }
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - MONITOR LINE LABEL CLICK
        /// </summary>
        private void ctxMenuMonitorLineLabel_Click(object sender, RoutedEventArgs e)
        {
            bool makeVisible = Project.Current.MonitorLines.All(p => !p.LabelVisible);
            foreach (MonitorLine line in Project.Current.MonitorLines)
            {
                if (line.LabelVisible != makeVisible)
                {
                    line.LabelVisible = makeVisible;
                }
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - MONITOR PLANE LABEL CLICK
        /// </summary>
        private void ctxMenuMonitorSurfaceLabel_Click(object sender, RoutedEventArgs e)
        {
            bool makeVisible = Project.Current.MonitorSurfaces.All(p => !p.LabelVisible);
            foreach (MonitorSurface plane in Project.Current.MonitorSurfaces)
            {
                if (plane.LabelVisible != makeVisible)
                {
                    plane.LabelVisible = makeVisible;
                }
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - MONITOR REGION LABEL CLICK
        /// </summary>
        private void ctxMenuMonitorRegionLabel_Click(object sender, RoutedEventArgs e)
        {
            bool makeVisible = Project.Current.MonitorRegions.All(r => !r.LabelVisible);
            foreach (MonitorRegion region in Project.Current.MonitorRegions)
            {
                if (region.LabelVisible != makeVisible)
                {
                    region.LabelVisible = makeVisible;
                }
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - INFLOW LABEL CLICK
        /// </summary>
        private void ctxMenuAllInflowLabel_Click(object sender, RoutedEventArgs e)
        {
            // Toggles across AllInflows. The handler below toggles only the Inflows collection.
            bool makeVisible = Project.Current.AllInflows.All(r => !r.LabelVisible);
            foreach (Inflow Inflow in Project.Current.AllInflows)
            {
                if (Inflow.LabelVisible != makeVisible)
                {
                    Inflow.LabelVisible = makeVisible;
                }
            }
        }

        /// <summary>
        /// Toggles labels on the Inflows collection only, using the same show-only-if-all-hidden
        /// rule as the other label handlers.
        /// </summary>
        private void ctxMenuInflowLabel_Click(object sender, RoutedEventArgs e)
        {
            bool makeVisible = Project.Current.Inflows.All(r => !r.LabelVisible);
            foreach (Inflow Inflow in Project.Current.Inflows)
            {
                if (Inflow.LabelVisible != makeVisible)
                {
                    Inflow.LabelVisible = makeVisible;
                }
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - HVAC LABEL CLICK
        /// </summary>
        private void ctxMenuHVACLabel_Click(object sender, RoutedEventArgs e)
        {
            bool makeVisible = Project.Current.HVAC.All(r => !r.LabelVisible);
            // foreach casts each HVAC item to Inflow, so an item of any other type throws
            // InvalidCastException.
            foreach (Inflow Inflow in Project.Current.HVAC)
            {
                if (Inflow.LabelVisible != makeVisible)
                {
                    Inflow.LabelVisible = makeVisible;
                }
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - POROUS LABEL CLICK
        /// </summary>
        private void ctxMenuPorousLabel_Click(object sender, RoutedEventArgs e)
        {
            bool makeVisible = Project.Current.PorousRegions.All(r => !r.LabelVisible);
            foreach (PorousRegion porousRegion in Project.Current.PorousRegions)
            {
                if (porousRegion.LabelVisible != makeVisible)
                {
                    porousRegion.LabelVisible = makeVisible;
                }
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - HOT SURFACE LABEL CLICK
        /// </summary>
        private void ctxMenuHotSurfaceLabel_Click(object sender, RoutedEventArgs e)
        {
            bool makeVisible = Project.Current.HotSurfaces.All(r => !r.LabelVisible);
            foreach (HotSurface hotSurface in Project.Current.HotSurfaces)
            {
                if (hotSurface.LabelVisible != makeVisible)
                {
                    hotSurface.LabelVisible = makeVisible;
                }
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - LOCATION LABEL CLICK
        /// </summary>
        private void ctxMenuLocationLabel_Click(object sender, RoutedEventArgs e)
        {
            // Locations toggle the other way from the other label handlers. If any label is
            // hidden, all are shown; only when every label is already shown are they all hidden.
            // With one shown and one hidden location, both end up shown here, whereas the geometry
            // toggle would hide both. An empty list gives false and changes nothing.
            bool makeVisible = Project.Current.Locations.Any(loc => loc.LabelVisible == false);
            foreach (Insight.Location loc in Project.Current.Locations)
            {
                if (loc.LabelVisible != makeVisible)
                {
                    loc.LabelVisible = makeVisible;
                }
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - LOCATION REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuLocationsRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // The question is asked before the viewport hold is set.
            bool ans = CheckRemoveAll("locations");
            // The hold is set and released whether or not the user confirmed. The viewport is
            // therefore redrawn once even when nothing was removed. While the hold is on, the
            // removals trigger no redraw.
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                Insight.Location.RemoveAll();
            }
            // Releasing the hold does not redraw by itself, so InvalidateViewport is called
            // explicitly after it.
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - TRANSFORM CLICK
        /// </summary>
        private void ctxMenuTransform_Click(object sender, RoutedEventArgs e)
        {
            // A null tag, or one not among the edit list's items, still opens the edit tab but
            // leaves the current selection unchanged.
            object tag = (sender as MenuItem).Tag;

            // Use this unresolved method of switching tabs since it fires the tab control events to update navigation window.
            tabItemEditItem.IsSelected = true;

            if (tag != null && listBoxEditItem.Items.Contains(tag))
            {
                listBoxEditItem.SelectedItem = tag;
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - EDIT GEOMETRY CLICK
        /// </summary>
        private void ctxMenuEditGeometry_Click(object sender, RoutedEventArgs e)
        {
            // A tag that is not a Geometry makes the cast yield null, and the click then does
            // nothing.
            Insight.Geometry.Geometry geometry = (sender as MenuItem).Tag as Insight.Geometry.Geometry;

            if (geometry != null)
            {
                // The geometry project is initialised before the tab switch, so the add-item tab
                // events fire with this geometry already set.
                Project.Current.GeometryProject.InitializeProject(geometry);

                // Use this unresolved method of switching tabs since it fires the tab control events to update navigation window.
                tabItemAddItem.IsSelected = true;
                (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Geometry;
                addGeometryUserControl.Select(1);
            }
        }        

        /// <summary>
        /// CONTEXT MENU TREEVIEW - CONTOUR REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuContourRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("contours");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // Counting down from the end keeps the remaining indices valid if Remove takes the
                // item out of this same list. Counting up would skip every other item.
                for (int i = Project.Current.Contours.Count - 1; i >= 0; i--)
                {
                    Project.Current.Contours[i].Remove(null);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - RISK CONTOUR REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuRiskContourRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("risk contours");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // Counting down keeps lower indices valid while each Remove may shrink this list.
                for (int i = Project.Current.RiskContours.Count - 1; i >= 0; i--)
                {
                    Project.Current.RiskContours[i].Remove(null);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - RISK ISOSURFACE REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuRiskIsosurfaceRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("risk isosurfaces");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // Counting down keeps lower indices valid while each Remove may shrink this list.
                for (int i = Project.Current.RiskIsosurfaces.Count - 1; i >= 0; i--)
                {
                    Project.Current.RiskIsosurfaces[i].Remove(null);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - Vector REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuVectorsRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("vectors");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // Counting down keeps lower indices valid while each Remove may shrink this list.
                for (int i = Project.Current.Vectors.Count - 1; i >= 0; i--)
                {
                    Project.Current.Vectors[i].Remove(null);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - ISOSURFACE REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuIsosurfacesRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("isosurfaces");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // Counting down keeps lower indices valid while each Remove may shrink this list.
                for (int i = Project.Current.Isosurfaces.Count - 1; i >= 0; i--)
                {
                    Project.Current.Isosurfaces[i].Remove(null);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - STREAMLINE REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuStreamlinesRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("streamlines");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // Counting down keeps lower indices valid while each Remove may shrink this list.
                for (int i = Project.Current.Streamlines.Count - 1; i >= 0; i--)
                {
                    Project.Current.Streamlines[i].Remove(null);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - Ventilation SIMULATION REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuVentilationRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("ventilation simulations");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // ToList hands Remove a separate list, so the removal is not enumerating the
                // collection it may be changing.
                CFDSimulationWrapper.Remove(Project.Current.VentilationSimulations.ToList<CFDSimulationWrapper>());
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - Dispersion Simulation REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuDispersionRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("dispersion simulations");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // ToList hands Remove a separate list, so the removal is not enumerating the
                // collection it may be changing.
                CFDSimulationWrapper.Remove(Project.Current.InflowSimulations.ToList<CFDSimulationWrapper>());
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - Fire Simulation REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuFireRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("fire simulations");
            if (ans)
            {
                CFDSimulationWrapper.Remove(Project.Current.FireSimulations.ToList<CFDSimulationWrapper>());
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - Dispersion Simulation REMOVE ALL EXCEPT THIS
        /// </summary>
        private void ctxMenuDispersionRemoveAllExceptThis_Click(object sender, RoutedEventArgs e)
        {
            // Only an InflowSimulation tag does anything. Any other tag returns without removing
            // anything, and unlike the remove-all handlers no confirmation is asked.
            if ((sender as MenuItem).Tag is InflowSimulation) 
            {
                InflowSimulation inflowSimulation = (sender as MenuItem).Tag as InflowSimulation;
                // Every inflow simulation except the tagged one is removed. Except compares whole
                // items, so only that exact instance is kept.
                CFDSimulationWrapper.Remove(Project.Current.InflowSimulations.Except(new List<InflowSimulation>(1) { inflowSimulation }).ToList<CFDSimulationWrapper>());
                // Runs after the inflow removal and keeps only the ventilation simulation the kept
                // inflow depends on. If Dependency is null, no item matches it and every
                // ventilation simulation is removed.
                CFDSimulationWrapper.Remove(Project.Current.VentilationSimulations.Except(new List<CFDSimulationWrapper>(1) { inflowSimulation.Dependency }).ToList());
            }
        }

        /// <summary>
        /// CONTEXT MENU TREEVIEW - Monitors REMOVE ALL CLICK
        /// </summary>
        private void ctxMenuMonitorPointRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("monitor points");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                // ToList hands Remove a separate list, so the removal is not enumerating the
                // collection it may be changing.
                Monitor.Remove(Project.Current.MonitorPoints.ToList<Monitor>());
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Same confirm, hold, remove and redraw order as the monitor point handler above.
        /// </summary>
        private void ctxMenuMonitorLineRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ans = CheckRemoveAll("monitor lines");
            AppViewModel.HoldViewportInvalidate = true;
            if (ans)
            {
                Monitor.Remove(Project.Current.MonitorLines.ToList<Monitor>());
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - GEOMETRY VISIBILITY CLICK
        /// </summary>
        private void ctxMenuGeometryVisibility_Click(object sender, RoutedEventArgs e)
        {
            // Geometry counts as visible only when Visible is exactly true. Anything else counts
            // as hidden, so one visible geometry makes the click hide all of them.
            bool makeVisible = Project.Current.Geometry.All(g => g.Visible != true);

            // Hold the viewport invalidate until all changes are done.
            AppViewModel.HoldViewportInvalidate = true;

            foreach (Insight.Geometry.Geometry geom in Project.Current.Geometry)
            {
                if (geom.Visible != makeVisible)
                {
                    // Visibility is changed through each layer rather than on the geometry itself,
                    // and only on geometries whose state differs from the target. Layers already
                    // in the target state are left alone.
                    foreach (LayerViewModel l in geom.LayerViewModels)
                    {
                        if (l.Visible != makeVisible)
                        {
                            l.Visible = makeVisible;
                        }
                    }
                }
            }

            // Release the viewport invalidate hold and redraw the viewport.
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - LOCATION VISIBILITY CLICK
        /// </summary>
        private void ctxMenuLocationVisibility_Click(object sender, RoutedEventArgs e)
        {
            // Hold the viewport invalidate until all changes are done.
            AppViewModel.HoldViewportInvalidate = true;

            // Same rule as the location labels: one hidden location makes all locations visible,
            // and only a fully visible set is hidden. Here the hold is set before the rule is
            // worked out, and it is released afterwards whatever the outcome.
            bool makeVisible = Project.Current.Locations.Any(l => l.Visible == false);
            foreach (Insight.Location loc in Project.Current.Locations)
            {
                if (loc.Visible != makeVisible)
                {
                    loc.Visible = makeVisible;
                }
            }

            // Release the viewport invalidate hold and redraw the viewport.
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - REMOVE ALL GEOMETRY CLICK
        /// </summary>
        private void ctxMenuRemoveAllGeometry_Click(object sender, RoutedEventArgs e)
        {
            // Geometry is removed only after the user confirms.
            bool ans = CheckRemoveAll("geometries");
            if (ans)
            {
                Insight.Geometry.Geometry.RemoveAll();
            }
        }


        /// <summary>
        /// CONTEXT MENU TREEVIEW - ADD LOCATION CLICK
        /// </summary>
        private void ctxMenuAddLocation_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
