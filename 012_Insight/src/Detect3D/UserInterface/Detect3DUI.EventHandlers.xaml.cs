/*
 * Handles user interaction for the main detector-mapping control: context-menu sorting, load-time
 * setup, tree and property-grid selection, viewport previews, ribbon commands, and the add-item
 * routines that put new locations, risk grades, groups, zones and sub-zones into Project.Current.
 * Most handlers act on the shared Project.Current object, either replacing its observable
 * collections or adding to them. Each add routine returns a bool with a feedback string, and on
 * success most reset their input control's data context so the next add starts from a fresh
 * object. previewCompassEntities carries state between property-grid selection changes: each
 * change removes the previous compass preview before it may add a new one.
 */
using Detect3D.AutoUpdating;
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Detect3D.ViewModels;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.CreateGeometry;
using Insight.Geometry;
using Insight.Maths;
using Insight.UserInterface;
using Insight.UserInterface.Licensing;
using MessageBox = Insight.UserInterface.MessageBox;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Keys = System.Windows.Forms.Keys;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Detect3D.UserInterface
{
    public partial class Detect3DUI : UserControl, INotifyPropertyChanged
    {
        #region Context Menu

        private void ctxMenuPointGasDetectorSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            // OrderBy is a stable sort, so detectors with equal names keep their previous relative
            // order.
            var sortedList = Project.Current.GasProject.PointGasDetectors.OrderBy(d => d.Name);
            // The new ObservableCollection enumerates the deferred OrderBy query here and replaces
            // the whole property value rather than reordering the existing collection in place.
            Project.Current.GasProject.PointGasDetectors = new System.Collections.ObjectModel.ObservableCollection<PointGasDetector>(sortedList);
        }

        private void ctxMenuAcousticLeakDetectorSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var sortedList = Project.Current.GasProject.AcousticDetectors.OrderBy(d => d.Name);
            Project.Current.GasProject.AcousticDetectors = new System.Collections.ObjectModel.ObservableCollection<AcousticLeakDetector>(sortedList);
        }

        private void ctxMenuPointGasDetectorSortByType_Click(object sender, RoutedEventArgs e)
        {
            // Ordering uses the default comparer of GasDetectorType; detectors of the same type
            // keep their prior order.
            var sortedList = Project.Current.GasProject.PointGasDetectors.OrderBy(d => d.GasDetectorType);
            Project.Current.GasProject.PointGasDetectors = new System.Collections.ObjectModel.ObservableCollection<PointGasDetector>(sortedList);
        }

        private void ctxMenuLineGasDetectorSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var sortedList = Project.Current.GasProject.LineGasDetectors.OrderBy(d => d.Name);
            Project.Current.GasProject.LineGasDetectors = new System.Collections.ObjectModel.ObservableCollection<LineGasDetector>(sortedList);
        }

        private void ctxMenuLineGasDetectorSortByType_Click(object sender, RoutedEventArgs e)
        {
            var sortedList = Project.Current.GasProject.LineGasDetectors.OrderBy(d => d.GasDetectorType);
            Project.Current.GasProject.LineGasDetectors = new System.Collections.ObjectModel.ObservableCollection<LineGasDetector>(sortedList);
        }

        private void ctxMenuGeometrySortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var sortedList = Project.Current.Geometry.OrderBy(d => d.Name);
            Project.Current.Geometry = new System.Collections.ObjectModel.ObservableCollection<Insight.Geometry.Geometry>(sortedList);
            // Unlike the detector sorts, geometry reordering also raises the display-objects
            // notification.
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        private void ctxMenuGeometrySortBySize_Click(object sender, RoutedEventArgs e)
        {
            // Largest meshes first: triangle counts 5000, 200 and 12000 come out as 12000, 5000,
            // 200.
            var sortedList = Project.Current.Geometry.OrderByDescending(d => d.NumTriangles);
            Project.Current.Geometry = new System.Collections.ObjectModel.ObservableCollection<Insight.Geometry.Geometry>(sortedList);
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        private void ctxMenuZoneForceUpdateAll_Click(object sender, RoutedEventArgs e)
        {
            // The full zone update is queued as a work unit under the label "Updating Zones"
            // instead of running inside the click handler.
            InsightApp.Current.AddWorkUnit(Zone.ForceFullUpdateForAll, null, "Updating Zones");
        }

        private void ctxMenuFlameDetectorOutOfDateAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (FlameDetector detector in Project.Current.FireProject.FlameDetectors)
            {
                // Only detectors that are currently up to date are changed, so the setter runs
                // just where the value actually flips.
                if (detector.IsUpToDate)
                    detector.IsUpToDate = false;
            }
        }
        #endregion

        private void Detect3DUI_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialization comes first so that the dialogs, license window and project load
            // below see a set-up control.
            Initialize();

            if (Detect3DAppSetup.Singleton.ShowGettingStartedWindow)
            {
                GettingStartedWindow window = new GettingStartedWindow();
                window.ShowDialog();
            }

            // firstLoaded is cleared at the end of this handler, so the license window appears
            // only on the first Loaded event even if the control loads again.
            if (firstLoaded)
            {
                AppLicenseWindow.ShowNew(true);
            }

            // IsNullOrWhiteSpace also covers null, so a null, empty or blank path skips loading.
            if (Detect3DAppSetup.Singleton.OpenPath != null && !string.IsNullOrWhiteSpace(Detect3DAppSetup.Singleton.OpenPath))
            {
                Project.Current.LoadProject(Detect3DAppSetup.Singleton.OpenPath);
                // Clearing the path keeps a later Loaded event from reopening the same project.
                Detect3DAppSetup.Singleton.OpenPath = null;
            }

            // The viewport starts in box-selection mode after every load.
            EyeshotViewport.ActionMode = actionType.SelectByBox;

            EyeshotViewport.SetViewCubeSize();
            EyeshotViewport.Focus();

            firstLoaded = false;
        }

        private void QueuedWorkUnit_QueueEmpty(object sender, EventArgs e)
        {
            // Loads a project from a fixed file path once the primary work queue has emptied.
            Project.Current.LoadProject(@"C:\Users\ExampleUser\Desktop\Tutorial 1.d3d");
            // The handler unsubscribes itself, so it fires only once per subscription.
            InsightApp.Current.PrimaryWorkUnit.QueueEmpty -= QueuedWorkUnit_QueueEmpty;
        }

        private void Project_ProjectLoaded_Work(object sender, EventArgs e)
        {
            // Opens the contributions window for the first fire zone; this needs at least one fire
            // zone to exist when the project loads.
            DetectorContributions window = new DetectorContributions(Project.Current.FireProject.FireZones[0], true);
            window.Show();

            // One-shot: the handler detaches itself after opening the window.
            Insight.ViewModels.AppViewModel.CurrentBase.ProjectLoaded -= Project_ProjectLoaded_Work;
        }

        private void Project_ProjectLoaded(object sender, EventArgs e)
        {
            ZoomFit();
        }

        private void reader_GeometryFinalized(object sender, EventArgs e)
        {
        }

        private void ZoomFit()
        {
            EyeshotViewport.ZoomFit();
            EyeshotViewport.ZoomFit();
            // After the camera has been fitted, Invalidate requests a repaint so the new view is
            // drawn.
            EyeshotViewport.Invalidate();
        }

        private void CurrentApp_ModeChanged(object sender, EventArgs e)
        {
            // Only a switch into Viewing mode changes the tab; other modes leave the current tab
            // selected.
            if (Detect3DAppSetup.Singleton.AppMode == AppMode.Viewing)
                this.tabItemProjectItems.IsSelected = true;
        }

        private void CurrentApp_ObjectAsserted(object sender, EventArgs e)
        {
            ReassertItemInPropertyGrid(sender);
        }

        private void Updater_FinishedCheckForUpdates(object sender, EventArgs e)
        {
            // IsUpToDate is nullable; comparing with == true treats null, meaning no result, the
            // same as false.
            bool? isUpToDate = Detect3D.AutoUpdating.Updater.Singleton.IsUpToDate;
            if (isUpToDate == true && Detect3DAppSetup.Singleton.HasInstalledUpdate == true)
            {
                ReleaseNotesWindow releaseNotesWindow = new ReleaseNotesWindow(true);
                releaseNotesWindow.Show();
                // The flag is cleared so the release notes appear only once after an installed
                // update.
                Detect3DAppSetup.Singleton.HasInstalledUpdate = false;
            }
        }

        #region Property grid stuff

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Explicit TreeViewItem containers carry their object in Tag, while data-bound items
            // arrive as the object itself; only the latter branch can trigger highlighting.
            if (e.NewValue is TreeViewItem)
            {
                if ((e.NewValue as TreeViewItem).Tag != null)
                    propertyGrid.SelectedObject = ((e.NewValue as TreeViewItem).Tag);
                else
                    propertyGrid.SelectedObject = null;
            }
            else
            {
                propertyGrid.SelectedObject = e.NewValue;

                // Highlighting is opt-in through project settings and applies only to objects
                // implementing IHighlight.
                if (Project.Current.ProjectSettings.AutoHighlightObjects && e.NewValue is IHighlight)
                {
                    (e.NewValue as IHighlight).Highlight(true, true);
                }
            }
        }

        private void propertyGrid_SelectedPropertyItemChanged(object sender, RoutedPropertyChangedEventArgs<Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem> e)
        {
            // Any compass preview left from the previous property row is removed first, so moving
            // to a row without a preview clears the viewport.
            if (previewCompassEntities != null && previewCompassEntities.Count > 0)
            {
                EyeshotViewport.AddRemoveEntitiesSync(previewCompassEntities, false, true);
                // A fresh list ensures already-removed entities are not removed again on the next
                // change.
                previewCompassEntities = new List<Entity>();
            }

            if (propertyGrid.SelectedObject is FlameDetector || propertyGrid.SelectedObject is AcousticLeakDetector)
            {
                if (e != null && e.NewValue != null)
                {
                    // The flag is true for a FlameDetector and false for an AcousticLeakDetector,
                    // and selects which generator is called below: Azimuth for both, Declination
                    // only for flame detectors, Elevation only for acoustic detectors.
                    bool isGasDetector = propertyGrid.SelectedObject is FlameDetector;
                    // Rows are matched by their displayed label text, so renaming a property's
                    // display name stops its preview from appearing.
                    if (e.NewValue.DisplayName == "Azimuth")
                    {
                        previewCompassEntities = isGasDetector ? (propertyGrid.SelectedObject as FlameDetector).GenerateAzimuthCompassEntities(System.Drawing.Color.Black) : (propertyGrid.SelectedObject as AcousticLeakDetector).GenerateAzimuthCompassEntities(System.Drawing.Color.Black);
                    }
                    else if (e.NewValue.DisplayName == "Declination" && isGasDetector)
                    {
                        previewCompassEntities = (propertyGrid.SelectedObject as FlameDetector).GenerateDeclinationCompassEntities(System.Drawing.Color.Black);
                    }
                    else if (e.NewValue.DisplayName == "Elevation" && !isGasDetector)
                    {
                        previewCompassEntities = (propertyGrid.SelectedObject as AcousticLeakDetector).GenerateElevationCompassEntities(System.Drawing.Color.Black);
                    }

                    // A generator may leave the list null or empty, in which case nothing is
                    // added.
                    if (previewCompassEntities != null && previewCompassEntities.Count > 0)
                    {
                        EyeshotViewport.AddRemoveEntitiesSync(previewCompassEntities, true, true);
                    }
                }
            }
        }

        private void propertyGrid_SelectedObjectChanged<T>(object sender, RoutedPropertyChangedEventArgs<T> e)
        {
        }

        #endregion

        #region Eyeshot Type Event Handlers

        private void gridSplitterVertical_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // The flag stays set for the whole drag and is reset in DragCompleted; the two
            // handlers must stay paired.
            EyeshotViewport.SplitterMoving = true;
        }

        private void gridSplitterVertical_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            EyeshotViewport.SplitterMoving = false;
        }

        private void comboBox_AddItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preview swaps only when an earlier item was deselected and previewing is on; the
            // very first selection, with nothing removed, shows no preview here.
            if (e.RemovedItems.Count > 0 && checkBoxAddItemPreview.IsChecked == true)
            {
                // The combo box items are KeyValuePair entries of AddItemType and a display
                // string, and the casts depend on that item type.
                var removedItem = (KeyValuePair<Detect3D.ViewModels.AddItemViewModel.AddItemType, string>)e.RemovedItems[0];
                ShowPreview(false, removedItem.Key);

                var addedItem = (KeyValuePair<Detect3D.ViewModels.AddItemViewModel.AddItemType, string>)e.AddedItems[0];
                ShowPreview(true, addedItem.Key);
            }
        }

        private void tabControlMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from combo boxes and list boxes inside the tabs;
            // checking OriginalSource limits the reset to tab switches.
            if (e.OriginalSource is TabControl)
            {
                // Both preview checkboxes are unchecked and the preview layer is emptied, so no
                // preview entities survive a tab change.
                if (checkBoxAddItemPreview != null)
                    checkBoxAddItemPreview.IsChecked = false;
                if (checkBoxEditItemPreview != null)
                    checkBoxEditItemPreview.IsChecked = false;

                EyeshotViewport.Layers.Empty(EyeshotViewport.PreviewLayer.Name);
                EyeshotViewport.Invalidate();
            }
        }
        #endregion

        private void showFireMappingCoverage_Click(object sender, RoutedEventArgs e)
        {
            // The two flags choose which coverage table is shown: fire in this handler, gas in the
            // next.
            ShowCoverageTable(true, false);
        }

        private void showGasMappingCoverage_Click(object sender, RoutedEventArgs e)
        {
            ShowCoverageTable(false, true);
        }

        #region Ribbon Button Event Handlers
        private void ribbonMenuItemAddItem_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            // The clicked control's Tag holds the AddItemType key, which selects the matching
            // combo entry after the add-item tab opens.
            comboBoxSelectItem.SelectedValue = ((System.Windows.Controls.Control)sender).Tag;
        }

        private void changeCameraMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A menu item whose DataContext is not a ViewCamera sets the selected camera to null.
            Project.Current.SelectedCamera = ((MenuItem)sender).DataContext as ViewCamera;
        }

        private void popup_Click(object sender, RoutedEventArgs e)
        {
            // Any click inside the popup closes it.
            if (sender is Popup popup)
            {
                popup.IsOpen = false;
            }
        }

        private void popup_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Popup popup)
            {
                popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Selection is cleared on every mouse-up, so these lists never keep a lasting selection.
        /// </summary>
        private void listbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as ListBox).UnselectAll();
        }

        private void listBoxEditItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The whole SelectedItems set is passed to the view model, so multi-selection edits
            // act on every selected item.
            var lb = sender as ListBox;

            (lb.DataContext as EditItemViewModel).NotifySelectionChanged(lb.SelectedItems);
        }

        private void geometryStatistics_Click(object sender, RoutedEventArgs e)
        {
            GeometryStatisticsWindow window = new GeometryStatisticsWindow();
            window.Show();
        }

        private void Detect3DUI_KeyDown(object sender, KeyEventArgs e)
        {
            //Do nothing
        }

        private void helpMenuOpened(object sender, RoutedEventArgs e)
        {
            //Do nothing
        }

        private void addGeometryToProject_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to the geometry project, which decides what is added.
            Project.Current.GeometryProject.AddToProject();
        }

        private void defineClipPlane_Click(object sender, RoutedEventArgs e)
        {
            ClippingPlaneWindow window = new ClippingPlaneWindow();
            window.Show();
        }

        private void performanceStandardWindow_Open(object sender, RoutedEventArgs e)
        {
            try
            {
                PerformanceStandardEditor editor = new PerformanceStandardEditor();
                editor.Show();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        private void comboBoxEditItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the second edit option is chosen for a flame detector, rotation pivots about
            // the detector's origin using axis index 2.
            if (comboBoxEditItem.SelectedIndex == 1 && listBoxEditItem.SelectedItem is FlameDetector)
            {
                RotateItemUserControl.FixedPoint = new LengthPoint3D((listBoxEditItem.SelectedItem as FlameDetector).Origin);
                RotateItemUserControl.SetRotationAxis(2);
            }
        }
        internal void manageProject_OnAddImageRequest(object sender, EventArgs e)
        {
            // Each add request from the manage-project control switches the add-geometry control
            // to the matching sub-view.
            addGeometryUserControl.SelectImageUC();
        }

        internal void manageProject_OnAddLineRequest(object sender, EventArgs e)
        {
            addGeometryUserControl.SelectLinesUC();
        }

        internal void manageProject_OnAddSurfaceRequest(object sender, EventArgs e)
        {
            addGeometryUserControl.SelectSurfacesUC();
        }

        private void manageProject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On hide, the current column width is kept as the control's MinWidth before the
            // column switches to Auto; the width must be read before it is overwritten.
            if(!manageProjectUC.IsVisible)
            {
                manageProjectUC.MinWidth = manageProjectColumn.Width.Value;
                manageProjectColumn.Width = System.Windows.GridLength.Auto;
            }

        }

        private void Project_GeometryLoaded(object sender, EventArgs e)
        {
            // After geometry loads, the project items tab opens with the geometry node expanded so
            // the new items are visible.
            tabItemProjectItems.IsSelected = true;
            treeViewItemGeometry.IsExpanded = true;
        }

        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // While equipment is being picked, releasing left Alt goes to the viewport as a
            // WinForms Alt event; WPF reports Alt through SystemKey, not Key.
            if (EyeshotViewport.InEquipmentSelection)
            {
                if (e.SystemKey == Key.LeftAlt)
                {
                    System.Windows.Forms.KeyEventArgs formsEquivalent = new System.Windows.Forms.KeyEventArgs(Keys.Alt);
                    EyeshotViewport.Focus();
                    EyeshotViewport.AltKeyUp(formsEquivalent);
                    // Marking the event handled stops further routing of this key-up.
                    e.Handled = true;
                }
            }
        }

        #region Add Item Methods

        /// <summary>
        /// Adds the Location(s) in the Add Locations control to the project
        /// </summary>
        private bool AddLocation(out string feedbackString)
        {
            // Nothing can be added without at least one selected location.
            if (addLocationUserControl.SelectedLocations.Count < 1)
            {
                feedbackString = "A location could not be added to project items. Please check input values.";
                return false;
            }
            // Single mode builds one Location from the picked point and typed name; multi mode
            // copies each selected location and derives the names.
            if (addLocationUserControl.InSingleMode)
            {
                // Only one location
                var loc = new Location(addLocationUserControl.SelectedPoint) { Name = addLocationUserControl.LocationName };

                if (loc.Validate())
                {
                    loc.PreviewLabel.Visible = false;
                    Project.Current.Locations.Add(loc);
                    // The next input form is seeded with the name just used.
                    addLocationUserControl.CreateNewDataContext(loc.Name);

                    feedbackString = "Location '" + loc.Name + "' successfully added to project items.";

                    // Geometry is regenerated before the location is made visible.
                    loc.Regen(); loc.Visible = true;

                    treeViewItemLocations.IsExpanded = true;

                    // New locations are also registered with the project's optimization.
                    Project.Current.AddObjectToOptimization(loc);

                    return true;
                }
                else
                {
                    feedbackString = "Location '" + loc.Name + "' could not be added to project items. Please check input values.";
                    return false;
                }
            }
            else
            {
                // count rises only for locations that pass validation; because naming tests count
                // == 0, a first location that fails validation passes the base name on to the next
                // one.
                int count = 0;

                var oldLocationName = addLocationUserControl.LocationName;
                // The base name is first made unique against all existing location names.
                oldLocationName = Insight.Common.Utilities.MakeNameUnique(oldLocationName, Project.Current.Locations.Select(mp => mp.Name).ToList(), true);

                // A base name ending in digits is incremented for each later copy; otherwise each
                // copy's own name is made unique.
                bool hasNumbersAtEnd = oldLocationName.StringHasNumbersAtEnd();

                foreach (Location loc in addLocationUserControl.SelectedLocations)
                {
                    Location newLocation = new Location(loc);
                    if (count == 0)
                    {
                        newLocation.Name = oldLocationName;
                    }
                    else
                    {
                        if (hasNumbersAtEnd)
                        {
                            // Example: if the first copy takes "Loc1", the next takes the
                            // uniqueness-checked increment of "Loc1", and that name becomes the
                            // base for the copy after it.
                            string incrementedName = oldLocationName.AutoIncrementNumberedString();
                            incrementedName = Insight.Common.Utilities.MakeNameUnique(incrementedName, Project.Current.Locations.Select(mp => mp.Name).ToList(), true);
                            // If incrementing and the uniqueness check give back the same name,
                            // the copy keeps the name it was copied with.
                            if (incrementedName != oldLocationName)
                            {
                                newLocation.Name = incrementedName;
                                oldLocationName = incrementedName;
                            }
                        }
                        else
                        {
                            // Without trailing digits, the copied name is made unique; if the
                            // result ends in digits, later copies switch to incrementing from it.
                            newLocation.Name = Insight.Common.Utilities.MakeNameUnique(newLocation.Name, Project.Current.Locations.Select(mp => mp.Name).ToList(), true);
                            hasNumbersAtEnd = newLocation.Name.StringHasNumbersAtEnd();
                            if (hasNumbersAtEnd)
                            {
                                oldLocationName = newLocation.Name;
                            }
                        }
                    }
                    if (newLocation.Validate())
                    {
                        // The preview labels of both the source selection and the copy are hidden
                        // before the copy is added.
                        loc.PreviewLabel.Visible = false;
                        newLocation.PreviewLabel.Visible = false;
                        Project.Current.Locations.Add(newLocation);
                        newLocation.Regen(); newLocation.Visible = true;
                        count++;
                        Project.Current.AddObjectToOptimization(newLocation);
                    }
                }

                treeViewItemLocations.IsExpanded = true;
                // The next form starts from the last base name.
                addLocationUserControl.CreateNewDataContext(oldLocationName);

                // Multi mode returns true even when no copy passed validation; the count in the
                // message shows how many were added.
                feedbackString = count + " locations successfully added to project items.";
                return true;
            }
        }

        /// <summary>
        /// Adds the Risk Grade(s) added by the user to the project
        /// </summary>
        private bool AddRiskGrade(out string feedbackString)
        {
            var rg = addRiskGradeUserControl.RiskGrade;
            feedbackString = "";

            // Zone-licensing mode forbids new risk grades, and the error is raised before anything
            // changes.
            if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
            {
                InsightApp.IssueError("Risk grades cannot be added in fire zone licensing mode.", "Fire zone licensing limitation", false);
                return false;
            }

            // Before the new grade is added, the first existing grade is given its FOV multiplier
            // and gas cloud diameters, so at least one risk grade must already exist.
            Project.Current.RiskGrades[0].HandleChangeToFOVMultiplier(rg.FOVMultiplier, false);
            Project.Current.RiskGrades[0].HandleChangeToGasCloudDiameter(rg.GasCloudDiameterLoAlarm, rg.GasCloudDiameterHiAlarm, false);

            Project.Current.RiskGrades.Add(rg);
            // A new data context keeps the form from editing the grade now held by the project.
            addRiskGradeUserControl.CreateNewDataContext();

            feedbackString = "Risk Grade '" + rg.Name + "' successfully added to project items.";
            // Fire coverage listeners are told the coverage objects changed, with no specific
            // object.
            Detect3D.ViewModels.AppViewModel.Current.FireCoverageObjectsChanged(null, null);
            return true;
        }

        /// <summary>
        /// Adds the Group(s) added by the user to the project
        /// </summary>
        private bool AddGroup(out string feedbackString)
        {
            DetectorGroup group = addGroupUserControl.Group;
            feedbackString = "";
            // Groups are added without validation, and the method always reports success.
            Project.Current.Groups.Add(group);
            addGroupUserControl.CreateNewDataContext();
            feedbackString = "Group '" + group.Name + "' successfully added to project items.";

            Project.Current.NotifyDisplayObjectsChanged(true);

            return true;
        }

        /// <summary>
        /// Adds the Zone added by the user to the project
        /// </summary>
        private bool AddZone(bool visibility, out string feedbackString)
        {
            Zone z = addFireAndGasZoneUserControl.Zone;
            feedbackString = "";

            // A zone without a risk grade falls back to the first project risk grade.
            if (z.RiskGrade == null)
            {
                z.RiskGrade = Project.Current.RiskGrades[0];
            }

            if (Project.Current.UsesZoneLicensing && Detect3DAppSetup.Singleton.AppMode != AppMode.ZoneLicensing)
            {
                // Only an explicit Yes proceeds; No, Cancel and the default Cancel all abort
                // before the zone is changed further.
                if (MessageBox.Show("The current project uses ZONE Licensing. Adding a zone when using a NETWORK (or other, non-zone) license will means that this project cannot be loaded using a ZONE license in the future.\n\nContinue Anyway?", "Zone volume warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            // Checks run in order: Validate, zero volume, a hard limit on points, then a
            // confirmable warning.
            if (z.Validate())
            {
                if (z.Volume == 0)
                {
                    InsightApp.IssueError("The zone has zero volume.\n\nPlease adjust the two points for non-zero volume.", "Zone Volumme", true);
                    return false;
                }

                // Point counts above 1E9 or below zero are rejected outright; for example, 2E9
                // points fails here, while 5E7 reaches the confirmation below.
                if (z.numPoints > 1E9 || z.numPoints < 0)
                {
                    InsightApp.IssueError("The zone is too large, or contains too many points.\n\nPlease adjust the size of the zone, or use a lower resolution.", "Zone Size", true);
                    return false;
                }

                if (z.numPoints > 1E7)
                {
                    if (InsightApp.IssueYesNoWarning("The zone is large, and contains more than 10 million points. This can cause the operation of the program to be slow.\n\nConsider reducing the size of the zone, or reducing the point resolution.\n\nContinue anyway?", "Zone Size") != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }

                z.PreviewLabel.Visible = false;

                // The FireCoverageSettings are attached in this way to
                // ensure that different Fire Zones don't use the same instance of
                // FireCoverageSettings (would lead to a shared properties binding)
                if (z.FireCoverageMethod == FireCoverageMethod.Box)
                {
                    // The settings chosen in the form are copied into a new instance for this
                    // zone.
                    z.FireCoverageSettings = new BoxCoverageSettings(addFireAndGasZoneUserControl.BoxSettings);
                }
                else if (z.FireCoverageMethod == FireCoverageMethod.VariableBox)
                {
                    z.FireCoverageSettings = new VariableBoxCoverageSettings(addFireAndGasZoneUserControl.VariableBoxSettings);
                }
                else
                {
                    z.FireCoverageSettings = new FireCoverageSettings();
                }

                // The zone joins the project only after its coverage settings are attached.
                Project.Current.AllZones.Add(z);

                feedbackString = "Zone '" + z.Name + "' successfully added to project items.";

                // Resetting the form's data context keeps the added zone from remaining bound to
                // the input controls.
                addFireAndGasZoneUserControl.CreateNewDataContext();

                // Display entities are generated in the zone's colour after it has joined the
                // project.
                z.Entities = z.GenerateEntities(z.EntityColor);

                z.Visible = visibility;

                // Outside zone licensing the zone is marked offline-unlocked, flagged
                // network-licensed in full functionality, and unlocked; in zone licensing it is
                // only marked up to date, with no Unlock call.
                if (Detect3DAppSetup.Singleton.AppMode != AppMode.ZoneLicensing)
                {
                    z.WasOfflineUnlocked = true;

                    if (Detect3DAppSetup.Singleton.AppMode == AppMode.FullFunctionality)
                    {
                        z.License.IsNetworkLicensed = true;
                    }

                    z.Unlock();
                }
                else
                {
                    z.IsUpToDate = true;
                }

                treeViewItemZones.IsExpanded = true;

                // Coverage listeners receive the new zone as the changed object.
                Detect3D.ViewModels.AppViewModel.Current.FireCoverageObjectsChanged(z, null);

                return true;
            }
            else
            {
                feedbackString = "Zone '" + z.Name + "' could not be added to project items. Please check input values.";
                return false;
            }
        }

        /// <summary>
        /// Adds the sub-zone added by the user to the project
        /// </summary>
        private bool AddSubZone(bool visibility, out string feedbackString)
        {
            SubZone sz = addSubzoneUserControl.SubZone;
            feedbackString = "";

            // Any active equipment selection is ended and confirmed before the sub-zone is checked
            // and added.
            if (EyeshotViewport.InEquipmentSelection)
            {
                EyeshotViewport.SetEquipmentSelection(false);
                EyeshotViewport.EquipmentPickTool.ConfirmAndDeactivate();
            }

            if (sz.Zone == null)
            {
                InsightApp.IssueInfo("A Zone must be defined before a sub-zone can be added to the project.\n\nTo add a Zone, go to Project Menu > Add Items > Zone.", "Zone Required");
                return false;
            }
            else
            {
                // A locked parent zone blocks adding sub-zones.
                if (sz.Zone.Locked)
                {
                    InsightApp.IssueInfo("There must be unlocked Zones before a sub-zone can be added to the project.\n\nTo unlock a Zone, right-click on the Zone and select Unlock.", "Zone Required");
                    return false;
                }
            }

            if (sz.RiskGrade == null)
            {
                InsightApp.IssueInfo("Please select a risk grade for the sub-zone.", "Risk Grade Required");
                return false;
            }

            if (sz.Type == SubzoneType.Equipment)
            {
                // An equipment sub-zone needs a hull with vertices and at least two triangles from
                // the pick tool.
                if (sz.BaseConvexHull == null || sz.BaseConvexHull.Vertices == null || sz.BaseConvexHull.Triangles == null || sz.BaseConvexHull.Triangles.Length < 2)
                {
                    InsightApp.IssueInfo("The equipment selection is not valid.\n\nPlease use the equipment pick tool to make a valid selection.", "Invalid Selection");
                    return false;
                }
            }

            if (sz.Validate())
            {
                // Unlike zones, a zero-volume sub-zone may still be added if the user presses OK.
                if (sz.Volume == 0)
                {
                    if (MessageBox.Show("The sub-zone has zero volume. Continue anyway?", "Sub-zone volume warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                }

                sz.PreviewLabel.Visible = false;
                sz.Zone.Subzones.Add(sz);
                // The parent's composite collection is regenerated so it includes the new
                // sub-zone.
                sz.Zone.RegenCompositeCollection();

                feedbackString = "Sub-zone '" + sz.Name + "' successfully added to project items.";
                addSubzoneUserControl.CreateNewDataContext(true);

                // Becomes true when any fire or gas zone built on the parent needs recalculation:
                // either it has no point-visibility data for this risk grade's reference, or it
                // was already out of date.
                bool hasHadCalculationsPerformed = false;

                foreach (CommonZone fgz in Project.Current.FireAndGasZones)
                {
                    if (fgz.BaseZone.Equals(sz.Zone))
                    {
                        if (!fgz.PointVisibility.ContainsKey(sz.RiskGrade.GetReference(fgz.IsFireZone)))
                        {
                            // A zone missing visibility data for the grade is marked out of date
                            // through the stealth setter.
                            fgz.SetUpToDateStealth(false);
                            hasHadCalculationsPerformed = true;
                        }
                        else if (!fgz.IsUpToDate)
                        {
                            hasHadCalculationsPerformed = true;
                        }
                    }
                }

                sz.AddSubzoneToOptimization();

                // When recalculation is needed and updates are automatic, fire zones are queued
                // before gas zones; otherwise the existing visibility data only needs statistics.
                if (hasHadCalculationsPerformed)
                {
                    sz.Regen(false);
                    if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
                    {
                        InsightApp.Current.AddWorkUnit(FireZone.UpdateAllAction, null, "Updating Fire Zones");
                        InsightApp.Current.AddWorkUnit(GasZone.UpdateAllAction, null, "Updating Gas Zones");
                    }
                }
                else // Need to generate statistics
                {
                    sz.Regen(null);

                    foreach (CommonZone fgz in Project.Current.FireAndGasZones)
                    {
                        if (fgz.BaseZone.Equals(sz.Zone))
                        {
                            // Statistics are regenerated only for the zones whose base zone is the
                            // sub-zone's parent.
                            fgz.GenerateStatistics(1);
                        }
                    }
                }

                // Entities are generated after the regeneration above, then visibility is applied.
                sz.Entities = sz.GenerateEntities(sz.EntityColor, false);
                sz.Visible = visibility;

                treeViewItemZones.IsExpanded = true;

                Detect3D.ViewModels.AppViewModel.Current.FireCoverageObjectsChanged(sz, null);

                return true;
            }
            else
            {
                feedbackString = "Sub-zone '" + sz.Name + "' could not be added to project items. Please check input values.";
                return false;
            }
        }

        #endregion
    }
}
