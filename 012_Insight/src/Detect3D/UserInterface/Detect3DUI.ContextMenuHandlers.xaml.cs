/*
 * Handles the context-menu clicks for the project's item lists: bulk show and hide toggles, bulk
 * removals, geometry recoloring and shading, jumps to the edit and add tabs, and re-sorting of
 * zone and flame detector lists. The toggles share one rule: if any item in the collection is off,
 * the whole collection is switched on; otherwise all are switched off. Only items whose value
 * differs from the target are written. Most visibility and removal handlers raise
 * AppViewModel.HoldViewportInvalidate before touching items, clear it afterwards and then call
 * AppViewModel.InvalidateViewport once. Bulk removals first ask CheckRemoveAll and remove only on
 * a true answer.
 */
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Detect3D.UserInterface;
using Detect3D.ViewModels;
using AppViewModel = Detect3D.ViewModels.AppViewModel;

using Insight.Common;
using Insight.UserInterface;
using Insight.ViewModels;

using Microsoft.Win32;


using Ookii.Dialogs.Wpf;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using static Insight.Common.Utilities;
using static Insight.ViewModels.AppViewModel;

namespace Detect3D.UserInterface
{
    using UI = UserInterface;

    /// <summary>
    /// Interaction logic for Detect3DUI.xaml
    /// </summary>
    public partial class Detect3DUI : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Context Menu Event Handlers

        /// <summary>
        /// Toggles the Visible flag of every subzone of the zone bound to the clicked menu item.
        /// Example: subzones A visible, B hidden, C visible; Any finds B off, so setToOn is true
        /// and only B is written. A second click finds none off and hides all three.
        /// </summary>
        private void ctxMenuSubZoneVisibility_Click(object sender, RoutedEventArgs e)
        {
            // The sender is cast with as and dereferenced at once, so this handler expects a
            // MenuItem sender. A DataContext that is not a Zone gives null, and the toggle is
            // skipped.
            var subzone = (sender as System.Windows.Controls.MenuItem).DataContext as Zone;
            // The flag is raised before any Visible setter runs. It is cleared before the single
            // InvalidateViewport call at the end, so the whole batch ends in one explicit
            // invalidation.
            AppViewModel.HoldViewportInvalidate = true;

            // A null zone or one with no subzones skips the loop, but the flag is still cleared
            // and the viewport still invalidated below.
            if (subzone != null && subzone.Subzones.Count > 0)
            {
                bool setToOn = subzone.Subzones.Any(sz => !sz.Visible); // only set to on if one is not yet on
                foreach (var sz in subzone.Subzones)
                {
                    // Comparing before assigning leaves items already at the target value
                    // unwritten, so their setters are not run for them.
                    if (sz.Visible != setToOn) sz.Visible = setToOn;
                }
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Applies the same any-off-then-all-on rule to LabelVisible. Unlike the visibility
        /// toggles, it neither sets HoldViewportInvalidate nor calls InvalidateViewport.
        /// </summary>
        private void ctxMenuSubZoneLabel_Click(object sender, RoutedEventArgs e)
        {
            var subzone = (sender as System.Windows.Controls.MenuItem).DataContext as Zone;
            if (subzone != null && subzone.Subzones.Count > 0)
            {
                bool setToOn = subzone.Subzones.Any(sz => !sz.LabelVisible); // only set to on if one is not yet on
                foreach (var sz in subzone.Subzones)
                {
                    if (sz.LabelVisible != setToOn) sz.LabelVisible = setToOn;
                }
            }
        }

        /// <summary>
        /// Mirror of the subzone visibility toggle, applied to the bound zone's Nullzones
        /// collection instead.
        /// </summary>
        private void ctxMenuNullZoneVisibility_Click(object sender, RoutedEventArgs e)
        {
            var nullzone = (sender as System.Windows.Controls.MenuItem).DataContext as Zone;
            AppViewModel.HoldViewportInvalidate = true;

            if (nullzone != null && nullzone.Nullzones.Count > 0)
            {
                bool setToOn = nullzone.Nullzones.Any(nz => !nz.Visible); // only set to on if one is not yet on
                foreach (var sz in nullzone.Nullzones)
                {
                    if (sz.Visible != setToOn) sz.Visible = setToOn;
                }
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// LabelVisible counterpart for nullzones, also run without the hold flag or an explicit
        /// invalidation.
        /// </summary>
        private void ctxMenuNullZoneLabel_Click(object sender, RoutedEventArgs e)
        {
            var nullzone = (sender as System.Windows.Controls.MenuItem).DataContext as Zone;
            if (nullzone != null && nullzone.Nullzones.Count > 0)
            {
                bool setToOn = nullzone.Nullzones.Any(sz => !sz.LabelVisible); // only set to on if one is not yet on
                foreach (var sz in nullzone.Nullzones)
                {
                    if (sz.LabelVisible != setToOn) sz.LabelVisible = setToOn;
                }
            }
        }

        /// <summary>
        /// Reads PointGasDetectors straight from Project.Current. With an empty collection, Any
        /// returns false and the loop has nothing to change, so the click only invalidates the
        /// viewport.
        /// </summary>
        private void ctxMenuPointDetectorVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool setToOn = Project.Current.GasProject.PointGasDetectors.Any(d => !d.Visible); // only set to on if one is not yet on
            foreach (var det in Project.Current.GasProject.PointGasDetectors)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Same toggle rule for the gas project's AcousticDetectors collection.
        /// </summary>
        private void ctxMenuAcousticLeakDetectorVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool setToOn = Project.Current.GasProject.AcousticDetectors.Any(d => !d.Visible); // only set to on if one is not yet on
            foreach (var det in Project.Current.GasProject.AcousticDetectors)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Here setToOn is computed before the hold flag is raised, unlike in the neighbouring
        /// handlers, so only the setter calls are bracketed by the flag.
        /// </summary>
        private void ctxMenuLineDetectorVisibility_Click(object sender, RoutedEventArgs e)
        {
            bool setToOn = Project.Current.GasProject.LineGasDetectors.Any(d => !d.Visible); // only set to on if one is not yet on

            AppViewModel.HoldViewportInvalidate = true;
            foreach (var det in Project.Current.GasProject.LineGasDetectors)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Gas contours use the detector pattern: one hidden contour is enough for the click to
        /// show all of them.
        /// </summary>
        private void ctxMenuGasContourVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool setToOn = Project.Current.GasProject.Contours.Any(d => !d.Visible); // only set to on if one is not yet on
            foreach (var det in Project.Current.GasProject.Contours)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Gas isovolumes toggle the same way as the gas contours above.
        /// </summary>
        private void ctxMenuGasIsovolumeVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool setToOn = Project.Current.GasProject.Isovolumes.Any(d => !d.Visible); // only set to on if one is not yet on
            foreach (var det in Project.Current.GasProject.Isovolumes)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Fire-project counterpart of the gas contour toggle, reading FireProject.Contours.
        /// </summary>
        private void ctxMenuFireContourVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool setToOn = Project.Current.FireProject.Contours.Any(d => !d.Visible); // only set to on if one is not yet on
            foreach (var det in Project.Current.FireProject.Contours)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuFireIsovolumeVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool setToOn = Project.Current.FireProject.Isovolumes.Any(d => !d.Visible); // only set to on if one is not yet on
            foreach (var det in Project.Current.FireProject.Isovolumes)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Fire targets follow the same rule. The flag is raised on the line just before setToOn is
        /// computed.
        /// </summary>
        private void ctxMenuFireTargetVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;
            bool setToOn = Project.Current.FireProject.Targets.Any(d => !d.Visible); // only set to on if one is not yet on
            foreach (var det in Project.Current.FireProject.Targets)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// CheckRemoveAll is asked before the flag is raised, so no hold is in effect while it
        /// runs. The viewport is invalidated even when the answer is false and nothing was removed.
        /// </summary>
        private void ctxMenuFlameDetectorRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("flame detectors");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll) FlameDetector.RemoveAll();
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Unlike the other removals, geometry removal returns early on a false answer. It runs
        /// with neither the hold flag nor an explicit InvalidateViewport call.
        /// </summary>
        private void ctxMenuRemoveAllGeometry_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("geometries");
            if (!removeAll) return;

            Insight.Geometry.Geometry.RemoveAll();
        }

        /// <summary>
        /// Locations are cleared through the static Insight.Location.RemoveAll, inside the usual
        /// hold-and-invalidate bracket.
        /// </summary>
        private void ctxMenuLocationsRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("locations");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll) Insight.Location.RemoveAll();
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuZonesRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("zones");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll) Zone.RemoveAll();
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuPointDetectorRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("point gas detectors");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll) PointGasDetector.RemoveAll();
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuAcousticLeakDetectorRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("acoustic leak detectors");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll) AcousticLeakDetector.RemoveAll();
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuLineDetectorRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("open-path gas detectors");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll) LineGasDetector.RemoveAll();
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Contours are removed one at a time through each item's own Remove method rather than by
        /// one static RemoveAll call.
        /// </summary>
        private void ctxMenuGasContourRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("contours");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll)
            {
                // Counting down keeps this loop correct if Remove takes the item out of this same
                // Contours list. With 3 contours it removes index 2, then 1, then 0. A forward
                // loop would shift the remaining items left and skip every second one.
                for (int i = Project.Current.GasProject.Contours.Count - 1; i >= 0; i--)
                    Project.Current.GasProject.Contours[i].Remove();
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuGasIsovolumeRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // Gas isovolumes use the same descending-index removal as the gas contours.
            var removeAll = CheckRemoveAll("isovolumes");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll) 
            {
                for (int i = Project.Current.GasProject.Isovolumes.Count - 1; i >= 0; i--)
                    Project.Current.GasProject.Isovolumes[i].Remove();
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuFireContourRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // The prompt text "contours" matches the gas contour removal, so the question alone
            // does not say which project's contours go.
            var removeAll = CheckRemoveAll("contours");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll)
            {
                for (int i = Project.Current.FireProject.Contours.Count - 1; i >= 0; i--)
                    Project.Current.FireProject.Contours[i].Remove();
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuFireIsovolumeRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("isovolumes");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll)
            {
                // Fire isovolumes are removed last-to-first for the same reason as the gas
                // contours.
                for (int i = Project.Current.FireProject.Isovolumes.Count - 1; i >= 0; i--)
                    Project.Current.FireProject.Isovolumes[i].Remove();
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        private void ctxMenuFireTargetRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var removeAll = CheckRemoveAll("targets");
            AppViewModel.HoldViewportInvalidate = true;
            if (removeAll) 
            {
                // Fire targets are removed with the same descending-index loop and per-item
                // Remove.
                for (int i = Project.Current.FireProject.Targets.Count - 1; i >= 0; i--)
                    Project.Current.FireProject.Targets[i].Remove();
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Toggles FOVVisible on flame detectors under the same any-off rule. Example: two
        /// detectors both showing their field of view give newVisibility false, and both are
        /// hidden.
        /// </summary>
        private void ctxMenuFlameDetectorUnobstructedFOVVisibility_Click(object sender, RoutedEventArgs e)
        {
            bool newVisibility = Project.Current.FireProject.FlameDetectors.Any(d => !d.FOVVisible); // only set to on if one is not yet on
            AppViewModel.HoldViewportInvalidate = true;
            foreach (var det in Project.Current.FireProject.FlameDetectors)
            {
                if (det.FOVVisible != newVisibility) det.FOVVisible = newVisibility;
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Point gas detectors expose the same FOVVisible property, toggled here exactly as for
        /// flame detectors.
        /// </summary>
        private void ctxMenuPointDetectorFOIVisibility_Click(object sender, RoutedEventArgs e)
        {
            bool newVisibility = Project.Current.GasProject.PointGasDetectors.Any(d => !d.FOVVisible); // only set to on if one is not yet on
            AppViewModel.HoldViewportInvalidate = true;
            foreach (var det in Project.Current.GasProject.PointGasDetectors)
            {
                if (det.FOVVisible != newVisibility) det.FOVVisible = newVisibility;
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// FOVVisible toggle for the gas project's acoustic detectors.
        /// </summary>
        private void ctxMenuAcousticLeakDetectorFOIVisibility_Click(object sender, RoutedEventArgs e)
        {
            bool newVisibility = Project.Current.GasProject.AcousticDetectors.Any(d => !d.FOVVisible); // only set to on if one is not yet on
            AppViewModel.HoldViewportInvalidate = true;
            foreach (var det in Project.Current.GasProject.AcousticDetectors)
            {
                if (det.FOVVisible != newVisibility) det.FOVVisible = newVisibility;
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// FOVVisible toggle for the gas project's line gas detectors.
        /// </summary>
        private void ctxMenuLineDetectorFOIVisibility_Click(object sender, RoutedEventArgs e)
        {
            bool newVisibility = Project.Current.GasProject.LineGasDetectors.Any(d => !d.FOVVisible); // only set to on if one is not yet on
            AppViewModel.HoldViewportInvalidate = true;
            foreach (var det in Project.Current.GasProject.LineGasDetectors)
            {
                if (det.FOVVisible != newVisibility) det.FOVVisible = newVisibility;
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// ObstructedVisible is a separate flag from FOVVisible, so a detector's obstructed and
        /// unobstructed views are switched by different menu items.
        /// </summary>
        private void ctxMenuFlameDetectorObstructedFOVVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool newVisibility = Project.Current.FireProject.FlameDetectors.Any(d => !d.ObstructedVisible); // only set to on if one is not yet on
            foreach (var det in Project.Current.FireProject.FlameDetectors)
            {
                if (det.ObstructedVisible != newVisibility) det.ObstructedVisible = newVisibility;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Locations come straight from Project.Current.Locations and follow the usual toggle rule.
        /// </summary>
        private void ctxMenuLocationVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool setToOn = Project.Current.Locations.Any(l => !l.Visible); // only set to on if one is not yet on
            foreach (var det in Project.Current.Locations)
            {
                if (det.Visible != setToOn) det.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Uses AllZones rather than Zones, so every zone in that collection is switched together.
        /// The subzone and nullzone handlers above act on one zone's list only.
        /// </summary>
        private void ctxMenuZoneVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            bool setToOn = Project.Current.AllZones.Any(z => !z.Visible); // only set to on if one is not yet on
            foreach (var zone in Project.Current.AllZones)
            {
                if (zone.Visible != setToOn) zone.Visible = setToOn;
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Draws one color per geometry from the MutedWithGray scheme and assigns color i to
        /// geometry i, so the request is sized to exactly Geometry.Count. Example: 3 geometries get
        /// 3 colors, index for index.
        /// </summary>
        private void ctxMenuGeometryRandomColors_Click(object sender, RoutedEventArgs e)
        {
            var rndColors = GetRandomColors(ColorScheme.MutedWithGray, Project.Current.Geometry.Count);
            for (int i = 0; i < Project.Current.Geometry.Count; i++)
                Project.Current.Geometry[i].FaceColor = rndColors[i];
        }

        /// <summary>
        /// Colors each geometry's layers from the Bright scheme. A fresh set of colors is drawn per
        /// geometry and sized to that geometry's LayerViewModels count.
        /// </summary>
        private void ctxMenuGeometryRandomColorsLayers_Click(object sender, RoutedEventArgs e)
        {
            for (int geoms = 0; geoms < Project.Current.Geometry.Count; geoms++)
            {
                var rndColors = GetRandomColors(ColorScheme.Bright, Project.Current.Geometry[geoms].LayerViewModels.Count);
                for (int layers = 0; layers < Project.Current.Geometry[geoms].LayerViewModels.Count; layers++)
                {
                    var lvm = Project.Current.Geometry[geoms].LayerViewModels[layers];
                    // The prior IsActive value is saved and written back after the color is set,
                    // so the click leaves each layer's active state as it found it.
                    bool initStatus = lvm.IsActive;
                    lvm.IsActive = true;     // activates layer so we can assign color
                    lvm.Color = rndColors[layers];
                    lvm.IsActive = initStatus;
                }
                // Runs once per geometry, after all its layers have new colors, so the refresh
                // covers the full new set.
                Project.Current.Geometry[geoms].ColorMethod = Project.Current.Geometry[geoms].ColorMethod;  //updates the mesh color
            }
        }

        /// <summary>
        /// Entity counterpart: entity j of a geometry gets color j from a set drawn for that
        /// geometry alone. Entities need no IsActive handling here.
        /// </summary>
        private void ctxMenuGeometryRandomColorsEntities_Click(object sender, RoutedEventArgs e)
        {
            for (int geoms = 0; geoms < Project.Current.Geometry.Count; geoms++)
            {
                var rndColors = GetRandomColors(ColorScheme.Bright, Project.Current.Geometry[geoms].Entities.Count);
                for (int entities = 0; entities < Project.Current.Geometry[geoms].Entities.Count; entities++)
                {
                    // The entity index doubles as the color index, which stays in range because
                    // the colors were requested for Entities.Count.
                    Project.Current.Geometry[geoms].Entities[entities].Color = rndColors[entities];
                }
                Project.Current.Geometry[geoms].ColorMethod = Project.Current.Geometry[geoms].ColorMethod;  //updates the mesh color
            }
        }

        private void ctxMenuGeometryLightenAll_Click(object sender, RoutedEventArgs e)
        {
            // ToList copies the geometry references first, so ForEach walks a fixed snapshot even
            // if Lighten changes the project collection.
            var geoms = Project.Current.Geometry.ToList();
            geoms.ForEach(g => g.Lighten());
        }

        private void ctxMenuGeometryDarkenAll_Click(object sender, RoutedEventArgs e)
        {
            // Darken is applied over a snapshot in the same way as Lighten.
            var geoms = Project.Current.Geometry.ToList();
            geoms.ForEach(g => g.Darken());
        }

        private void ctxMenuGeometryVisibility_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.HoldViewportInvalidate = true;

            // Visible is compared with true rather than negated, so any value other than exactly
            // true counts as off.
            bool setToOn = Project.Current.Geometry.Any(g => g.Visible != true); // only set to on if one is not yet on
            foreach (var geom in Project.Current.Geometry)
            {
                // Geometries already at the target are skipped whole. For the rest, visibility
                // changes through each layer rather than on the geometry itself, and only layers
                // that differ are written.
                if (geom.Visible != setToOn)
                {
                    foreach (var layer in geom.LayerViewModels)
                    {
                        if (layer.Visible != setToOn)
                            layer.Visible = setToOn;
                    }
                }
            }

            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Switches to the edit tab and selects the item carried in the menu item's Tag when
        /// listBoxEditItem contains it. Otherwise the tab keeps its previous selection.
        /// </summary>
        private void ctxMenuTransform_Click(object sender, RoutedEventArgs e)
        {
            // Tag is kept as a plain object and matched against the list items with Contains, so
            // no type check is made here.
            var geom = (sender as System.Windows.Controls.MenuItem).Tag;
            tabItemEditItem.IsSelected = true;
            if (geom != null && listBoxEditItem.Items.Contains(geom))
                listBoxEditItem.SelectedItem = geom;
        }

        private void ctxMenuEditGeometry_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when Tag is missing or is not a Geometry.
            var geom = (sender as System.Windows.Controls.MenuItem).Tag as Insight.Geometry.Geometry;
            if (geom != null)
            {
                // The geometry is loaded into the geometry project first. Then the add tab opens,
                // the item type is set to Geometry and the geometry control is moved to step 1.
                Project.Current.GeometryProject.InitializeProject(geom);
                tabItemAddItem.IsSelected = true;
                (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Geometry;
                addGeometryUserControl.Select(1);
            }
        }

        private void ctxMenuMakeRiskGradesDefault_Click(object sender, RoutedEventArgs e)
        {
            // Saves only on a Yes answer; any other result of the warning leaves the stored
            // default untouched.
            if (Insight.InsightApp.IssueYesNoWarning("This action will overwrite the default performance standard for new projects on this machine.\n\nContinue?", "Default Overwrite Confirmation") == MessageBoxResult.Yes)
                Project.Current.SaveDefaultPerformanceStandard(true);
        }

        private void ctxMenuZonesSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            // Each collection is replaced by a new ObservableCollection built from a sorted copy.
            // OrderBy is stable, so zones with equal names keep their previous relative order.
            // Code holding the old collection instance keeps seeing the old order.
            Project.Current.Zones = new ObservableCollection<Zone>(Project.Current.Zones.OrderBy(d => d.Name));
            Project.Current.AllZones = new ObservableCollection<Zone>(Project.Current.AllZones.OrderBy(d => d.Name));
            // Fire and gas zones are sorted by their BaseZone's name, so their order follows the
            // same names as the Zones list above.
            Project.Current.FireProject.FireZones = new ObservableCollection<FireZone>(Project.Current.FireProject.FireZones.OrderBy(z => z.BaseZone.Name));
            Project.Current.GasProject.GasZones = new ObservableCollection<GasZone>(Project.Current.GasProject.GasZones.OrderBy(z => z.BaseZone.Name));
        }

        private void ctxMenuFlameDetectorSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            // OrderBy is deferred: the sort actually runs when the new ObservableCollection
            // enumerates it on the next line, before the property is replaced.
            var sortedList = Project.Current.FireProject.FlameDetectors.OrderBy(d => d.Name);
            Project.Current.FireProject.FlameDetectors = new ObservableCollection<FlameDetector>(sortedList);
        }

        private void ctxMenuFlameDetectorSortByModel_Click(object sender, RoutedEventArgs e)
        {
            // Sorts by Model.Name. Detectors that share a model keep their current relative order
            // because OrderBy is stable.
            var sortedList = Project.Current.FireProject.FlameDetectors.OrderBy(d => d.Model.Name);
            Project.Current.FireProject.FlameDetectors = new ObservableCollection<FlameDetector>(sortedList);
        }
        #endregion
    }
}
