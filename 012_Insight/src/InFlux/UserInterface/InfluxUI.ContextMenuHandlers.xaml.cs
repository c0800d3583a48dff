/*
 * Handles the context-menu clicks and control events for the main InfluxUI view. Each "remove all"
 * handler asks for confirmation through CheckRemoveAll, then deletes the matching project items
 * from Project.Current. Each visibility handler toggles a whole collection at once. Both kinds of
 * handler raise AppViewModel.HoldViewportInvalidate while items change, then lower it and call
 * InvalidateViewport once at the end. The "add" handlers pass the request on to the matching
 * SelectAddItem method or geometry control. The remaining handlers keep the splitter flag, the
 * column width, the edit-list highlighting and the property grid's selectable time records in step
 * with the UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Insight;
using Insight.UserInterface;

using Insight.ViewModels;
using Insight.CFD;
using Insight.CFD.PostProcessing;

using Insight.Common;
using Insight.Common.Interfaces;
using Insight.CreateGeometry;

using Insight.Risk;
using Insight.Risk.PostProcessing;

using InFlux.ViewModels;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Labels;

using Xceed.Wpf.Toolkit.PropertyGrid;

using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using Brushes = System.Windows.Media.Brushes;
using MenuItem = System.Windows.Controls.MenuItem;
using AppViewModel = Insight.ViewModels.AppViewModel;

namespace InFlux.UserInterface
{
    public partial class InfluxUI : UserControl, INotifyPropertyChanged
    {
        #region Monitor Context Menu


        private void ctxMenuMonitorSurfaceRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // The answer is read before the hold flag is raised, so a refused prompt still passes
            // through the hold/release pair and the single InvalidateViewport call below, with
            // nothing removed.
            bool ok = CheckRemoveAll("monitor surfaces");

            AppViewModel.HoldViewportInvalidate = true;
            // ToList takes a snapshot of the project's monitor surfaces, so Monitor.Remove gets a
            // separate list rather than the live collection it may be changing.
            if (ok) Monitor.Remove(Project.Current.MonitorSurfaces.ToList<Monitor>());
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuMonitorRegionRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = CheckRemoveAll("monitor regions");

            AppViewModel.HoldViewportInvalidate = true;
            // Same pattern as the surface handler: a snapshot list of every monitor region goes to
            // Monitor.Remove in one call.
            if (ok) Monitor.Remove(Project.Current.MonitorRegions.ToList<Monitor>());
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuLeakGroupRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = CheckRemoveAll("leak groups");

            AppViewModel.HoldViewportInvalidate = true;
            if (ok)
            {
                // The loop walks from the last index down to zero. If Remove takes a group out of
                // LeakGroups, the lower indices not yet visited do not shift. With 3 groups it
                // removes indices 2, 1 and then 0.
                for (int i = Project.Current.LeakGroups.Count - 1; i >= 0; i--)
                    Project.Current.LeakGroups[i].Remove(true);
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuMonitorGroupRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = CheckRemoveAll("monitor groups");

            AppViewModel.HoldViewportInvalidate = true;
            if (ok)
            {
                // Walks backwards for the same reason as the leak-group loop. Monitor groups also
                // pass true to Remove, unlike the porous-region and hot-surface handlers, which
                // pass false.
                for (int i = Project.Current.MonitorGroups.Count - 1; i >= 0; i--)
                    Project.Current.MonitorGroups[i].Remove(true);
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        #endregion

        #region Porous Context Menu

        private void ctxMenuPorousRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = CheckRemoveAll("porous regions");

            AppViewModel.HoldViewportInvalidate = true;
            if (ok)
            {
                // Walks backwards so that removing an item never shifts an index that has not been
                // visited yet. A count of zero skips the loop entirely.
                for (int i = Project.Current.PorousRegions.Count - 1; i >= 0; i--)
                    Project.Current.PorousRegions[i].Remove(false);
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        #endregion

        #region Hot Surface Context Menu

        private void ctxMenuHotSurfaceRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = CheckRemoveAll("hot surfaces");

            AppViewModel.HoldViewportInvalidate = true;
            if (ok)
            {
                // The same reverse-index removal is used for hot surfaces, with Remove(false).
                for (int i = Project.Current.HotSurfaces.Count - 1; i >= 0; i--)
                    Project.Current.HotSurfaces[i].Remove(false);
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        #endregion

        #region Inflow Context Menu

        private void ctxMenuAllInflowRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = CheckRemoveAll("inflows");

            AppViewModel.HoldViewportInvalidate = true;
            if (ok)
            {
                // The notice is based on AllInflows, but the loops below work on Inflows and HVAC
                // separately. It is shown before anything is removed, and at most once, however
                // many items are in use.
                if (Project.Current.AllInflows.Any(inf => inf.InUse))
                {
                    InsightApp.IssueInfo("Inflows that are used in the project's simulations have not been removed.", "Inflow Remove All");
                }
                // Only items whose InUse is false are removed. For example, with 4 inflows where
                // index 1 is in use, indices 3, 2 and 0 are removed and the item in use is kept.
                for (int i = Project.Current.Inflows.Count - 1; i >= 0; i--)
                {
                    if (!Project.Current.Inflows[i].InUse)
                        Project.Current.Inflows[i].Remove(false);
                }
                // HVAC entries are filtered and removed the same way, in their own reverse loop
                // over Project.Current.HVAC.
                for (int i = Project.Current.HVAC.Count - 1; i >= 0; i--)
                {
                    if (!Project.Current.HVAC[i].InUse)
                        Project.Current.HVAC[i].Remove(false);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuInflowRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = CheckRemoveAll("leaks and exhausts");

            AppViewModel.HoldViewportInvalidate = true;
            if (ok)
            {
                // Same approach as the all-inflows handler, but limited to
                // Project.Current.Inflows: warn once if any is in use, then remove only the unused
                // ones.
                if (Project.Current.Inflows.Any(inf => inf.InUse))
                {
                    InsightApp.IssueInfo("Leaks or exhausts that are used for dispersion simulations have not been removed.", "Inflow Remove All");
                }
                for (int i = Project.Current.Inflows.Count - 1; i >= 0; i--)
                {
                    if (!Project.Current.Inflows[i].InUse)
                        Project.Current.Inflows[i].Remove(false);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuHVACRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = CheckRemoveAll("HVAC");

            AppViewModel.HoldViewportInvalidate = true;
            if (ok)
            {
                // The check and the removal both cover Project.Current.HVAC only; entries marked
                // InUse stay in the project.
                if (Project.Current.HVAC.Any(inf => inf.InUse))
                {
                    InsightApp.IssueInfo("HVAC that are used in ventilation simulations have not been removed.", "Inflow Remove All");
                }
                for (int i = Project.Current.HVAC.Count - 1; i >= 0; i--)
                {
                    if (!Project.Current.HVAC[i].InUse)
                        Project.Current.HVAC[i].Remove(false);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuAllInflowVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // The new state is the opposite of "any visible". If even one item is visible, every
            // item is hidden; only when none is visible are all shown. For example, with 2 of 5
            // visible, vis is false and all 5 are hidden, and a second click shows all 5. An empty
            // collection gives vis = true, but the loop has nothing to change.
            bool vis = !Project.Current.AllInflows.Any(d => d.Visible);
            foreach (var item in Project.Current.AllInflows)
            {
                // The setter is called only on items whose state actually differs, so items
                // already in the target state are left alone.
                if (item.Visible != vis)
                {
                    item.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuInflowVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule as above, applied to Project.Current.Inflows only.
            bool vis = !Project.Current.Inflows.Any(d => d.Visible);
            foreach (var item in Project.Current.Inflows)
            {
                if (item.Visible != vis)
                {
                    item.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuHVACVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule, applied to the HVAC collection only.
            bool vis = !Project.Current.HVAC.Any(d => d.Visible);
            foreach (var item in Project.Current.HVAC)
            {
                if (item.Visible != vis)
                {
                    item.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuVentilationVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for ventilation simulations; "any visible" here is tested as
            // Visible == true.
            bool vis = !Project.Current.VentilationSimulations.Any(d => d.Visible==true);
            foreach (var item in Project.Current.VentilationSimulations)
            {
                if (item.Visible != vis)
                {
                    item.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuDispersionVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for dispersion simulations (InflowSimulations), with the same
            // Visible == true test.
            bool vis = !Project.Current.InflowSimulations.Any(d => d.Visible == true);
            foreach (var item in Project.Current.InflowSimulations)
            {
                if (item.Visible != vis)
                {
                    item.Visible = vis;
                }

            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuFireVisibility_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same toggle rule for fire simulations, but this handler neither raises the
            // hold flag nor calls InvalidateViewport around the changes.
            var vis = !Project.Current.FireSimulations.Any(d => d.Visible == true);
            foreach (var item in Project.Current.FireSimulations)
            {
                if (item.Visible != vis)
                {
                    item.Visible = vis;
                }

            }
        }
        #endregion

        #region Contour Context Menu

        private void ctxMenuContourVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Contours follow the toggle rule: any visible means hide all, none visible means show
            // all, all inside one hold/invalidate bracket.
            bool vis = !Project.Current.Contours.Any(d => d.Visible);
            foreach (var cont in Project.Current.Contours)
            {
                if (cont.Visible != vis)
                {
                    cont.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }
        #endregion

        #region Risk Contour Context Menu
        private void ctxMenuRiskContourVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for risk contours.
            bool vis = !Project.Current.RiskContours.Any(d => d.Visible);
            foreach (var cont in Project.Current.RiskContours)
            {
                if (cont.Visible != vis)
                {
                    cont.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuRiskIsosurfaceVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for risk isosurfaces.
            bool vis = !Project.Current.RiskIsosurfaces.Any(d => d.Visible);
            foreach (var iso in Project.Current.RiskIsosurfaces)
            {
                if (iso.Visible != vis)
                {
                    iso.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }
        #endregion

        #region Vector Context Menu
        private void ctxMenuVectorsVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for vector plots.
            bool vis = !Project.Current.Vectors.Any(d => d.Visible);
            foreach (var vec in Project.Current.Vectors)
            {
                if (vec.Visible != vis)
                {
                    vec.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        #endregion

        #region Isosurfaces Context Menu

        private void ctxMenuIsosurfacesVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for isosurfaces.
            bool vis = !Project.Current.Isosurfaces.Any(d => d.Visible);
            foreach (var iso in Project.Current.Isosurfaces)
            {
                if (iso.Visible != vis)
                {
                    iso.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        #endregion

        #region Streamlines Context Menu

        private void ctxMenuStreamlinesVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for streamlines.
            bool vis = !Project.Current.Streamlines.Any(d => d.Visible);
            foreach (var strm in Project.Current.Streamlines)
            {
                if (strm.Visible != vis)
                {
                    strm.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }
        #endregion

        #region Monitor Context Menu

        private void ctxMenuMonitorPointVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for monitor points; each monitor kind has its own handler and its
            // own collection.
            bool vis = !Project.Current.MonitorPoints.Any(d => d.Visible);
            foreach (var mp in Project.Current.MonitorPoints)
            {
                if (mp.Visible != vis)
                {
                    mp.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuMonitorLineVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for monitor lines.
            bool vis = !Project.Current.MonitorLines.Any(d => d.Visible);
            foreach (var ml in Project.Current.MonitorLines)
            {
                if (ml.Visible != vis)
                {
                    ml.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuMonitorSurfaceVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for monitor surfaces.
            bool vis = !Project.Current.MonitorSurfaces.Any(d => d.Visible);
            foreach (var ms in Project.Current.MonitorSurfaces)
            {
                if (ms.Visible != vis)
                {
                    ms.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }


        private void ctxMenuMonitorRegionVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for monitor regions.
            bool vis = !Project.Current.MonitorRegions.Any(d => d.Visible);
            foreach (var mr in Project.Current.MonitorRegions)
            {
                if (mr.Visible != vis)
                {
                    mr.Visible = vis;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        #endregion

        #region Porous Regions Context Menu

        private void ctxMenuPorousVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for porous regions.
            bool vis = !Project.Current.PorousRegions.Any(d => d.Visible);
            foreach (var pr in Project.Current.PorousRegions)
            {
                if (pr.Visible != vis)
                {
                    pr.Visible = vis;
                }
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        #endregion

        #region Hot Surfaces Context Menu

        private void ctxMenuHotSurfaceVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Same toggle rule for hot surfaces.
            var vis = !Project.Current.HotSurfaces.Any(d => d.Visible);
            foreach (var hs in Project.Current.HotSurfaces)
            {
                if (hs.Visible != vis)
                {
                    hs.Visible = vis;
                }
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }
        #endregion

        #region Add items to Post Processing Context Menu

        /// <summary>
        /// Each "add" context-menu handler here does nothing but call the matching SelectAddItem
        /// method for its item kind. Adding a new kind therefore needs both a menu entry and its
        /// SelectAddItem counterpart.
        /// </summary>
        private void ctxMenuAddContour_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemContour();
        }

        private void ctxMenuAddRiskContour_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemRiskContour();
        }

        private void ctxMenuAddRiskIsosurface_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemRiskIsosurface();
        }

        private void ctxMenuAddVectors_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemVectors();
        }

        private void ctxMenuAddIsosurfaces_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemIsosurfaces();
        }

        private void ctxMenuAddStreamlines_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemStreamlines();
        }

        private void ctxMenuAddMonitorPoint_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemMonitorPoints();
        }

        private void ctxMenuAddMonitorLine_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemMonitorLines();
        }

        private void ctxMenuAddMonitorSurface_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemMonitorSurfaces();
        }

        private void ctxMenuAddMonitorRegion_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemMonitorRegions();
        }

        private void ctxMenuAddMonitorGroup_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemMonitorGroups();
        }

        private void ctxMenuAddLeakGroup_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemLeakGroups();
        }

        private void ctxMenuAddPorousRegion_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemPorousRegions();
        }

        private void ctxMenuAddHotSurface_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemHotSurfaces();
        }

        /// <summary>
        /// The risk-analysis entry follows the same pattern, passing on to
        /// SelectAddItemRiskAnalysis.
        /// </summary>
        private void ctxMenuRiskAnalysis_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAddItemRiskAnalysis();
        }
        #endregion

        #region Control Events

        /// <summary>
        /// These three project-management requests are passed straight to addGeometryUserControl,
        /// which picks its line, surface or image view.
        /// </summary>
        public void manageProject_OnAddLineRequest(object sender, EventArgs e)
        {
            addGeometryUserControl.SelectLinesUC();
        }

        public void manageProject_OnAddSurfaceRequest(object sender, EventArgs e)
        {
            addGeometryUserControl.SelectSurfacesUC();
        }

        public void manageProject_OnAddImageRequest(object sender, EventArgs e)
        {
            addGeometryUserControl.SelectImageUC();
        }

        void EyeshotContextMenu_Opening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// SplitterMoving is set to true for as long as the vertical splitter is being dragged and
        /// cleared when the drag completes, so the viewport can tell a drag is in progress.
        /// </summary>
        void gridSplitterVertical_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.EyeshotViewport.SplitterMoving = true;
        }

        void gridSplitterVertical_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.EyeshotViewport.SplitterMoving = false;
        }

        void manageProject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the project panel becomes hidden; becoming visible again changes
            // nothing here.
            if (!manageProjectUC.IsVisible)
            {
                // The column's current width value is copied into the control's MinWidth before
                // the column switches to Auto. After the switch, Width.Value no longer holds the
                // old width.
                manageProjectUC.MinWidth = manageProjectColumn.Width.Value;
                manageProjectColumn.Width = GridLength.Auto;
            }
        }

        private void listBoxEditItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender is assumed to be a ListBox whose DataContext is an EditItemViewModel; the
            // full SelectedItems collection is passed to the view model.
            var list = sender as ListBox;
            (list.DataContext as EditItemViewModel).NotifySelectionChanged(list.SelectedItems);

            // Highlighting is updated only while the Edit Item tab is selected and the project's
            // AutoHighlightObjects setting is on. Otherwise only the view model is told about the
            // selection.
            if (this.tabItemEditItem.IsSelected && Project.Current.ProjectSettings.AutoHighlightObjects)
            {
                // Every object is unhighlighted first, with null as the exception, so the
                // highlight ends up matching exactly the current selection. Selected items that do
                // not implement IHighlight are skipped.
                Project.Current.UnhighlightAllExcept(null);
                foreach (var item in list.SelectedItems)
                {
                    if (item is IHighlight)
                        (item as IHighlight).Highlight(true, false);
                }
            }
        }

        private void comboBoxEditItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void tabControlMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so list and combo box selections inside the tabs
            // bubble up to this handler too. Checking OriginalSource limits the reset to real tab
            // switches.
            if (e.OriginalSource is TabControl)
            {
                // Each preview check box is null-checked before it is cleared, and the preview for
                // the current add-item type is then hidden.
                if (this.checkBoxAddItemPreview != null)
                    this.checkBoxAddItemPreview.IsChecked = false;
                if (this.checkBoxEditItemPreview != null)
                    this.checkBoxEditItemPreview.IsChecked = false;
                this.ShowPreview(false, this.AddItemViewModel.SelectedItemType);
            }
        }

        private void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // After any edit, the grid's object is checked again for its time records (a
            // non-CFDVisual gives null, which CheckPropertyGridVisual ignores), and focus goes
            // back to the grid.
            this.CheckPropertyGridVisual(this.propertyGrid.SelectedObject as CFDVisual);
            this.propertyGrid.Focus();
        }

        private void propertyGrid_SelectedObjectChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Runs the same time-record check whenever a different object is placed in the
            // property grid.
            this.CheckPropertyGridVisual(e.NewValue as CFDVisual);
        }

        private void CheckPropertyGridVisual(CFDVisual visual)
        {
            // Nothing happens for a null visual or one without a SimulationWrapper; the selectable
            // records stay as they were.
            if (visual != null && visual.SimulationWrapper != null)
            {
                // All three must hold to keep time selection available: a records list exists, the
                // simulation has saved time data, and the visual's variable is valid for record 0.
                // If any fails, including a null records list, the else branch puts in an empty
                // collection.
                if (InFlux.ViewModels.AppViewModel.Current.SelectableTimeRecords != null && 
                        visual.SimulationWrapper.Simulation.HasSavedTimeData && 
                        visual.Variable.IsValid(visual.SimulationWrapper, 0))
                {
                    // The first saved time key serves as a membership test. If the current
                    // selectable list already holds it, the list is taken to match this simulation
                    // and is left as is. Otherwise the list is rebuilt from the visual and a
                    // "TimeRecord" change is raised so bound controls refresh.
                    if (!InFlux.ViewModels.AppViewModel.Current.SelectableTimeRecords.Contains(visual.SimulationWrapper.Simulation.SavedTimeData.First().Key))
                    {
                        InFlux.ViewModels.AppViewModel.Current.SetSelectableRecordsToVisual(visual);
                        visual.NotifyChanged("TimeRecord");
                    }
                }
                else
                    InFlux.ViewModels.AppViewModel.Current.SelectableTimeRecords = new System.Collections.ObjectModel.ObservableCollection<SimulationRecord>();
            }

        }

        private void changeCameraMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The camera comes from the clicked menu item's DataContext. A sender that is not a
            // MenuItem, or a context that is not a ViewCamera, fails the cast in a different way:
            // the first throws on a null reference, the second assigns null to SelectedCamera.
            InFlux.Project.Current.SelectedCamera = (sender as System.Windows.Controls.MenuItem).DataContext as ViewCamera;
        }

        private void geometryStatistics_Click(object sender, RoutedEventArgs e)
        {
            // Each click creates and shows a new, non-modal statistics window.
            var geometryStatsWindow = new GeometryStatisticsWindow();
            geometryStatsWindow.Show();
        }

        private void popup_Click(object sender, RoutedEventArgs e)
        {
            // The popup closes only when the sender itself is a Popup; any other sender is
            // ignored.
            var popup = (sender as System.Windows.Controls.Primitives.Popup);
            if (popup != null)
                popup.IsOpen = false;
        }

        private void ribbonMenuItemAddItem_Click(object sender, RoutedEventArgs e)
        {
            // The Add Item tab is selected first, then the combo box is set from the clicked
            // control's Tag, which carries the item kind to add.
            this.tabItemAddItem.IsSelected = true;
            this.comboBoxSelectItem.SelectedValue = (sender as Control).Tag;
        }
        #endregion
    }
}
