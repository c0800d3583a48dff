using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WindowsForms = System.Windows.Forms;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Forms.Integration;
using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight;
using Insight.Common;
using Insight.CFD;
using Insight.UserInterface;
using InFlux;
using InFlux.ViewModels;
using Insight.CFD.PostProcessing;
using System.Windows.Media.Effects;
using System.IO;
using System.Windows.Markup;
using Insight.Geometry;
using Microsoft.VisualBasic;
using System.Windows.Interop;
using Ookii.Dialogs.Wpf;
using Insight.Risk;
using Microsoft.Win32;

using IOPath = System.IO.Path;
using Path = System.Windows.Shapes.Path;
using Image = System.Windows.Controls.Image;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for InFluxUI.xaml
    /// </summary>
    public partial class InfluxUI : UserControl, INotifyPropertyChanged
    {
        #region Create Item
        bool AddMonitorLine(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            var newMonitor = addMonitorLineUserControl.MonitorLine;
            if (newMonitor == null || !newMonitor.Point1.IsValid() || !newMonitor.Point2.IsValid())
            {
                feedbackString = "The line is not valid.";
                return false;
            }
            // Hide preview label
            if (newMonitor.PreviewLabel != null)
            {
                newMonitor.PreviewLabel.Visible = false;
            }
            newMonitor.AddToContainer();
            newMonitor.Group = addMonitorLineUserControl.Group;
            newMonitor.Purpose = addMonitorLineUserControl.Purpose;
            MonitorGroup.NotifyGroupChanged();
            Monitor.UpdateActiveWindows(newMonitor, true);

            // Re-set data context
            addMonitorLineUserControl.CreateNewDataContext();

            // Give user feedback
            feedbackString = newMonitor.Name + "' successfully added to project items.";
            newMonitor.Color = addMonitorLineUserControl.Color.ColorConversion();
            newMonitor.Regen(true);
            newMonitor.Visible = true;
            monitorExpander.IsExpanded = true;
            treeViewItemMonitorLines.IsExpanded = true;
            return true;
        }
        bool AddMonitorSurface(bool visibility, out string feedbackString)
        {
            var newMonitorSurface = addMonitorSurfaceUserControl.MonitorSurface;
            if (newMonitorSurface == null || !newMonitorSurface.HasValidSurface())
            {
                feedbackString = "The surface is not valid.";
                return false;
            }
            if (!(addMonitorSurfaceUserControl.Emissivity.InRange(0, 1)))
            {
                feedbackString = "Emmisivity must be in the range 0-1.";
                return false;
            }
            // Hide preview label
            if (newMonitorSurface.PreviewLabel != null)
            {
                newMonitorSurface.PreviewLabel.Visible = false;
            }
            newMonitorSurface.Emissivity = addMonitorSurfaceUserControl.Emissivity;
            newMonitorSurface.AddToContainer();
            newMonitorSurface.Group = addMonitorSurfaceUserControl.Group;
            MonitorGroup.NotifyGroupChanged();
            Monitor.UpdateActiveWindows(newMonitorSurface, true);

            // Re-set data context
            addMonitorSurfaceUserControl.CreateNewDataContext();

            // Give user feedback
            feedbackString = newMonitorSurface.Name + "' successfully added to project items.";
            newMonitorSurface.Color = addMonitorSurfaceUserControl.Color.ColorConversion();
            newMonitorSurface.Regen(true);
            newMonitorSurface.Visible = true;
            monitorExpander.IsExpanded = true;
            treeViewItemMonitorLines.IsExpanded = true;
            return true;
        }
        bool AddMonitorRegion(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            var newMonitor = addAddMonitorRegionUserControl.MonitorRegion;
            if (newMonitor == null || !newMonitor.Point1.IsValid() || !newMonitor.Point2.IsValid())
            {
                feedbackString = "The region is not valid.";
                return false;
            }
            // Hide preview label
            if (newMonitor.PreviewLabel != null)
            {
                newMonitor.PreviewLabel.Visible = false;
            }
            newMonitor.AddToContainer();
            newMonitor.Group = addAddMonitorRegionUserControl.Group;
            MonitorGroup.NotifyGroupChanged();
            Monitor.UpdateActiveWindows(newMonitor, true);

            // Re-set data context
            addAddMonitorRegionUserControl.CreateNewDataContext();

            // Give user feedback
            feedbackString = newMonitor.Name + "' successfully added to project items.";
            newMonitor.Color = addAddMonitorRegionUserControl.Color.ColorConversion();
            newMonitor.Regen(true);
            newMonitor.Visible = true;
            monitorExpander.IsExpanded = true;
            treeViewItemMonitorRegions.IsExpanded = true;
            return true;
        }
        bool AddLeakGroup(out string feedbackString)
        {
            var newGroup = addLeakGroupUserControl.Group;
            feedbackString = "";

            // Add group to the project
            Project.Current.LeakGroups.Add(newGroup);

            // Re-set data context
            addLeakGroupUserControl.CreateNewDataContext();

            // Give user feedback
            feedbackString = "Leak group '" + newGroup.Name + "' successfully added to project items.";
            Project.Current.NotifyDisplayObjectsChanged(true);
            inflowExpander.IsExpanded = true;
            treeViewItemLeakGroups.IsExpanded = true;
            return true;
        }
        bool AddMonitorGroup(out string feedbackString)
        {
            var newGroup = addMonitorGroupUserControl.Group;
            feedbackString = "";

            // Add group to the project
            Project.Current.MonitorGroups.Add(newGroup);
            MonitorGroup.UpdateActiveWindows(newGroup, true);

            // Re-set data context
            addMonitorGroupUserControl.CreateNewDataContext();

            // Give user feedback
            feedbackString = "Monitor group '" + newGroup.Name + "' successfully added to project items.";
            Project.Current.NotifyDisplayObjectsChanged(true);
            monitorExpander.IsExpanded = true;
            treeViewItemMonitorGroups.IsExpanded = true;
            return true;
        }
        bool AddPorousRegion(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            var porousRegion = addAddPorousRegionUserControl.PorousRegion;
            if (porousRegion == null || !porousRegion.Point1.IsValid() || !porousRegion.Point2.IsValid() || porousRegion.Boundary == null)
            {
                feedbackString = "The region is not valid.";
                return false;
            }
            if (porousRegion.Porosity < 0 || porousRegion.Porosity > 1 || porousRegion.AreaPorosity.Max > 1 || porousRegion.AreaPorosity.Min < 0)
            {
                feedbackString = "Porosity must be between zero and one.";
                return false;
            }
            porousRegion.PreviewLabel.Visible = false;
            Project.Current.PorousRegions.Add(porousRegion);

            // Re-set data context
            addAddPorousRegionUserControl.CreateNewDataContext();

            // Give user feedback
            feedbackString = porousRegion.Name + "' successfully added to project items.";
            porousRegion.Regen(true);
            porousRegion.Visible = true;
            treeViewItemPorousRegions.IsExpanded = true;
            return true;
        }
        bool AddHotSurface(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            var hotSurface = addAddHotSurfaceUserControl.HotSurface;
            if (hotSurface == null || hotSurface.Boundary == null || hotSurface.Boundary.TotalArea() == 0)
            {
                feedbackString = "The surface is not valid.";
                return false;
            }
            if (hotSurface.Temperature.Value < 0)
            {
                feedbackString = "Temperature must be greater than zero.";
                return false;
            }
            hotSurface.PreviewLabel.Visible = false;
            Project.Current.HotSurfaces.Add(hotSurface);

            // Re-set data context
            addAddHotSurfaceUserControl.CreateNewDataContext();

            // Give user feedback
            feedbackString = hotSurface.Name + "' successfully added to project items.";
            hotSurface.Visible = true;
            treeViewItemHotSurfaces.IsExpanded = true;
            return true;
        }
        bool AddRisk(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            var newRisk = addRiskUserControl.RiskAnalysis;
            if (newRisk == null)
            {
                feedbackString = "The analysis is not valid.";
                return false;
            }
            if (newRisk.Domain == null || newRisk.Domain.Size == null || newRisk.Domain.Volume == 0)
            {
                feedbackString = "The domain sizing is not valid.";
                return false;
            }
            if (newRisk.Variable == null)
            {
                feedbackString = "Please select a variable for the risk analysis.";
                return false;
            }
            if (newRisk.SetSimulationList)
            {
                if (addRiskUserControl.SelectedSimulations == null || addRiskUserControl.SelectedSimulations.Count == 0)
                {
                    feedbackString = "Please select some simulations to include in the risk analysis.";
                    return false;
                }
            }

            List<CFDSimulationWrapper> simulations = new List<CFDSimulationWrapper>();
            if (newRisk.IncludeVentilationSimulations)
            {
                simulations = Project.Current.VentilationSimulations.ToList();
            }
            else if (newRisk.IncludeDispersionSimulations)
            {
                simulations = Project.Current.InflowSimulations.ToList<CFDSimulationWrapper>();
            }
            else if (newRisk.IncludeFireSimulations)
            {
                simulations = Project.Current.FireSimulations.ToList<CFDSimulationWrapper>();
            }
            else
            {
                simulations = addRiskUserControl.SelectedSimulations;
            }
            simulations.RemoveAll(w => !w.HasDataFor(newRisk.Variable));
            if (newRisk.SetSimulationList && simulations.Count == 0)
            {
                feedbackString = "The selected simulations do not have data for the chosen variable.";
                return false;
            }
            var res = InsightApp.IssueYesNoQuestion("Add a monitor region for the risk data?\n\nMonitor regions can sometimes be used to collect data for consequence evaluation.", "Add Region");
            if (res == MessageBoxResult.Yes)
            {
                // Add region and place it in the domain
                var region = new MonitorRegion(newRisk.Domain.MinPoint, newRisk.Domain.MaxPoint);
                region.AddToContainer();

                region.Color = addAddMonitorRegionUserControl.Color.ColorConversion();
                region.Regen(true);
                region.Visible = false;
            }
            else if (res == MessageBoxResult.Cancel)
            {
                feedbackString = "Process cancelled";
                return false;
            }

            // Assign the selected simulations
            var selectedIDs = simulations.Select(w => w.ID).ToList();
            newRisk.AllSimulationIDs = selectedIDs;
            newRisk.GetSimulationsFromIDs();

            // Add the risk analysis to the list
            if (Project.Current.RiskAnalyses == null) Project.Current.RiskAnalyses = new System.Collections.ObjectModel.ObservableCollection<RiskAnalysis>();
            Project.Current.RiskAnalyses.Add(newRisk);

            // Re-set data context
            addRiskUserControl.CreateNewDataContext();

            // Give user feedback
            feedbackString = newRisk.Name + "' successfully added to project items.";
            treeViewItemAllRisk.IsExpanded = true;
            treeViewItemRiskAnalyses.IsExpanded = true;
            newRisk.GenerateEntities();
            newRisk.IsUpToDate = false;
            newRisk.Visible = true;
            newRisk.PreviewLabel.Visible = false;

            // Run it now?
            if (addRiskUserControl.checkBoxRunNow.IsChecked == true)
            {
                tabItemProjectItems.IsSelected = true;
                newRisk.Create();
            }
            return true;
        }
        #endregion

        // Cameras
        private void buttonDeleteCamera_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.SelectedCamera != null)
            {
                if (Project.Current.SelectedCamera.CanDelete)
                {
                    var res = InsightApp.IssueYesNoQuestion("This action will delete camera '" + Project.Current.SelectedCamera.Name + "'. Proceed?", "Camera Delete warning");
                    if (res == MessageBoxResult.Yes)
                    {
                        Project.Current.CameraList.Remove(Project.Current.SelectedCamera);
                        Project.Current.NotifyPropertyChanged(nameof(Project.CameraList));
                    }
                }
                else
                {
                    InsightApp.IssueError("This camera cannot be deleted as it is a preset camera.", "Camera Delete warning");
                }
            }
            else
            {
                InsightApp.IssueInfo("To delete a camera, please select one from the camera drop-down box.", "Delete Camera");
            }
        }

        // Load tools and pick tools
        private void buttonPickTool_Click(object sender, RoutedEventArgs e)
        {
            popupPickTool.IsOpen = true;
            popupPickTool.Closed += (senderClosed, eClosed) => { buttonPickTool.IsChecked = false; };
        }

        // Add item
        private void buttonAddItemCancel_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.ResetAllPickTools();
            checkBoxAddItemPreview.IsChecked = false;
            tabItemProjectItems.IsSelected = true;
        }
        void buttonAddItem_Click(object sender, RoutedEventArgs e)
        {
            // Go to add item
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.Focus();
        }

        void buttonUpdateEditPreview_Click(object sender, RoutedEventArgs e)
        {
            var objList = GetSelectedAnalysisObjects();
            objList.ForEach(obj => ShowEditPreview(obj, false));
            foreach (var obj in objList)
            {
                if (!ShowEditPreview(obj, true))
                {
                    // Error populating the preview
                    return;
                }
            }
        }
        void buttonEditItemEdit_Click(object sender, RoutedEventArgs e)
        {
            var objList = GetSelectedAnalysisObjects();

            // If the simulation list contains any inflows that are in use, then do not edit them
            var inUseInflows = objList.Where(o => (o is Inflow) && (o as Inflow).InUse).ToList();
            if (inUseInflows.Count > 0)
            {
                InsightApp.IssueInfo("Some inflows cannot be edit as they are already used in the project.", "Edit Inflow");
                objList = objList.Except(inUseInflows).ToList();
            }

            objList.ForEach(obj => EditItem(obj, false));
            checkBoxEditItemPreview.IsChecked = false;
            EyeshotViewport.Layers.Empty(EyeshotViewport.Layers.IndexOf(EyeshotViewport.PreviewLayer));
        }
        void buttonEditItemRemove_Click(object sender, RoutedEventArgs e)
        {
            var res = InsightApp.IssueYesNoWarning($"This will remove {GetSelectedAnalysisObjects().Count} objects from the current project. Continue?", "Remove warning");
            if (res == MessageBoxResult.Yes)
            {
                var objList = GetSelectedAnalysisObjects();
                objList.Reverse();
                // Handle removing CFD simulations specially
                var simulations = objList.Where(obj => (obj is CFDSimulationWrapper)).Select(obj => obj as CFDSimulationWrapper).ToList();
                if (simulations.Count > 0)
                {
                    objList = objList.Except(simulations).ToList();
                    CFDSimulationWrapper.Remove(simulations);
                }
                // Handle removing inflows
                var inflows = objList.Where(obj => (obj is Inflow)).Select(obj => obj as Inflow).ToList();
                if (inflows.Count > 0)
                {
                    objList = objList.Except(inflows).ToList();
                    Inflow.Remove(inflows);
                }

                // Clear the rest of the items
                objList.ForEach(obj => obj.Remove(false));

                checkBoxEditItemPreview.IsChecked = false;
                EyeshotViewport.Layers.Empty(EyeshotViewport.Layers.IndexOf(EyeshotViewport.PreviewLayer));
            }
        }

        // Tasks
        private void buttonTasks_Click(object sender, RoutedEventArgs e)
        {
            popupTasks.IsOpen = true;
            popupTasks.Closed += (senderClosed, eClosed) => { buttonTasks.IsChecked = false; };
        }
        public void buttonUpdatePreview_Click(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }
        public void UpdatePreview()
        {
            ShowPreview(false, (AddItemViewModel.AddItemType)comboBoxSelectItem.SelectedValue);
            if (checkBoxAddItemPreview != null)
            {
                if (checkBoxAddItemPreview.IsChecked == true)
                {
                    ShowPreview(true, (AddItemViewModel.AddItemType)comboBoxSelectItem.SelectedValue);
                }
            }
        }

        // New Camera
        void buttonSaveCamera_Click(object sender, RoutedEventArgs e)
        {
            var newCameraWindow = new NewCameraWindow();
            newCameraWindow.Show();
        }
        void buttonExportCamera_Click(object sender, RoutedEventArgs e)
        {
            var camera = Project.Current.SelectedCamera != null ? Project.Current.SelectedCamera : new ViewCamera(AppViewModel.Viewport.Camera, "");

            camera.Export();
        }
        void buttonImportCamera_Click(object sender, RoutedEventArgs e)
        {
            ViewCamera.Import();
        }

        // Add item
        private void buttonDropDownAddItem_Click(object sender, RoutedEventArgs e)
        {
            popupAddItem.IsOpen = true;
            popupAddItem.Closed += (senderClosed, eClosed) => { buttonAddItem.IsChecked = false; };
        }

        // Run
        void buttonMasterRunStop_Click(object sender, RoutedEventArgs e)
        {
            var scheduler = Project.Current.Scheduler;
            // If manager is empty
            if (scheduler.IsEmpty)
            {
                if (Project.Current.AllSimulations.Any(w => !w.IsComplete))
                {
                    // Check if there are simulations to run and if so, add them to the queue and start
                    Project.Current.RunAllSimulations();
                    return;
                }
            }

            // Start queue
            if (!scheduler.InProgress)
            {
                Project.Current.StartSimulations();
            }
            // If queue is in progress
            else if (scheduler.InProgress)
            {
                scheduler.QueueStopped += Manager_QueueStopped;
                Project.Current.StopSimulations();
                // Issue stopping notification
                InsightApp.Current.NewNotificationWindow("Simulation Control", "Stopping simulations...");
            }
        }
        private void Manager_QueueStopped(object sender, EventArgs e)
        {
            InsightApp.Current.NotificationWindow.HideWindow("Simulations stopped successfully.");
            Project.Current.Scheduler.QueueStopped -= Manager_QueueStopped;
        }

        // Viewport

        #region Geometry
        private void checkBoxGeometry_Click(object sender, RoutedEventArgs e)
        {
            // Get the button
            var checkBox = e.Source as CheckBox;
            if (checkBox.IsChecked == null)
            {
                checkBox.IsChecked = false;
                return;
            }

            // Update the viewport
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }
        private void checkBoxGeometryLayer_Click(object sender, RoutedEventArgs e)
        {
            // Update the viewport
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }
        #endregion

        // Edit items
        private void checkBoxEditItemPreview_Checked(object sender, RoutedEventArgs e)
        {
            var objList = GetSelectedAnalysisObjects();
            foreach (var obj in objList)
            {
                if (!ShowEditPreview(obj, true)) break; // Error populating the preview
            }
        }
        private void checkBoxEditItemPreview_Unchecked(object sender, RoutedEventArgs e)
        {

            GetSelectedAnalysisObjects().ForEach(obj => ShowEditPreview(obj, false));
        }
        private void checkBoxAddItemPreview_Checked(object sender, RoutedEventArgs e)
        {
            ShowPreview(true, (tabItemAddItem.DataContext as InFlux.ViewModels.AddItemViewModel).SelectedItemType);
        }
        private void checkBoxAddItemPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            ShowPreview(false, (tabItemAddItem.DataContext as InFlux.ViewModels.AddItemViewModel).SelectedItemType);
        }

        // Other
        private void menuItemProjectionOrthogrphic_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.Camera.ProjectionMode = projectionType.Orthographic;
            EyeshotViewport.AdjustNearAndFarPlanes();
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }
        private void menuItemProjectionPerspective_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.Camera.ProjectionMode = projectionType.Perspective;
            EyeshotViewport.AdjustNearAndFarPlanes();
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }
        private void menuItemShowVertices_Checked(object sender, RoutedEventArgs e)
        {
            ToggleVertices(true);
        }
        private void menuItemShowVertices_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleVertices(false);
        }
        private void menuItemCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            var window = new CopyToClipboardWindow();
            window.ShowDialog();
        }
        private void menuItemSaveImage_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                DefaultExt = "png",
                Title = "Save Image File",
                Filter = "Bitmap (*.bmp)|*.bmp|Portable Network Graphics (*.png)|*.png|Windows metafile (*.wmf)|*.wmf|Enhanced Windows Metafile (*.emf)|*.emf",
                FilterIndex = 2,
                RestoreDirectory = true
            };
            if (dialog.ShowDialog() == true)
            {
                switch (dialog.FilterIndex)
                {
                    case 1:
                        EyeshotViewport.WriteToFileRaster(1, dialog.FileName, System.Drawing.Imaging.ImageFormat.Bmp, true);
                        break;
                    case 2:
                        EyeshotViewport.WriteToFileRaster(1, dialog.FileName, System.Drawing.Imaging.ImageFormat.Png, true, true);
                        break;
                    case 3:
                        EyeshotViewport.WriteToFileRaster(1, dialog.FileName, System.Drawing.Imaging.ImageFormat.Wmf, true);
                        break;
                    case 4:
                        EyeshotViewport.WriteToFileRaster(1, dialog.FileName, System.Drawing.Imaging.ImageFormat.Emf, true);
                        break;
                    default:
                        break;
                }
            }
        }
        private void menuItemZoomIn_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.ZoomIn(50);
        }
        private void menuItemZoomOut_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.ZoomOut(50);
        }
        private void menuItemZoomFit_Click(object sender, RoutedEventArgs e)
        {
            ZoomFit();
        }
        private void menuItemOpenRecent_Click(object sender, RoutedEventArgs e)
        {
            var path = (e.OriginalSource as MenuItem).Header.ToString();
            Project.Current.LoadProject(path);
        }

        // Pick tools
        private void menuItemPickSelectVertices_Checked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectPoints = true;
        }
        private void menuItemPickSelectVertices_Unchecked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectPoints = false;
        }
        private void menuItemPickSelectEdges_Checked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectEdges = true;
        }
        private void menuItemPickSelectEdges_Unchecked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectEdges = false;
        }
        private void menuItemPickSelectFaces_Checked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectSurfaces = true;
        }
        private void menuItemPickSelectFaces_Unchecked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectSurfaces = false;
        }
        private void menuItemPickSelectContours_Checked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectContours = true;
        }
        private void menuItemPickSelectContours_Unchecked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectContours = false;
        }
        private void menuItemPickSelectIsosurfaces_Checked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectIsosurfaces = true;
        }
        private void menuItemPickSelectIsosurfaces_Unchecked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSelectIsosurfaces = false;
        }
        private void menuItemPickTransparency_Checked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSeeThroughTransparency = true;
        }
        private void menuItemPickTransparency_Unchecked(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.PickToolSeeThroughTransparency = false;
        }
    }
}
