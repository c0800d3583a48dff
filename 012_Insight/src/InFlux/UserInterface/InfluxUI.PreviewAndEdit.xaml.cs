/*
 * Connects the main control's add-item and edit-item panels to the 3D viewport's preview layer.
 * ShowPreview switches on the add-item type. Turning it on asks the matching user control's object
 * to draw itself, after checking that a simulation or risk data set is attached where one is
 * needed. Turning it off hides preview labels and empties the shared preview layer.
 * ShowEditPreview deep-clones the object under edit and runs EditItem on the clone in preview
 * mode, so only a later call to EditItem without asPreview changes the real selection. The rest
 * handles update and release-note prompts on load, menu shortcuts that pick an add-item type,
 * resetting the add-item controls, and simulation or test-case setup handlers that choose a
 * camera.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Insight.Geometry;
using Vector = devDept.Geometry.Vector3D;
using Point2D = devDept.Geometry.Point2D;
using Point3D = devDept.Geometry.Point3D;
using AddItemViewModel = InFlux.ViewModels.AddItemViewModel;
using System.ComponentModel;
using Insight;
using Insight.CFD;
using Insight.CFD.TestCases;
using Insight.Common.Units;
using Insight.ViewModels;
using System;
using System.Linq;
using Insight.CFD.PostProcessing;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using Insight.AutoUpdating;
using Insight.UserInterface;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Forms.Integration;
using devDept.Geometry;
using Insight.Common;
using Insight.UserInterface.Licensing;
using Insight.Common.Interfaces;
using System.Windows.Threading;

namespace InFlux.UserInterface
{
    public partial class InfluxUI : UserControl, INotifyPropertyChanged
    {
        #region Preview Items
        /// <summary>
        /// Pass on=true to draw a preview of the item being added and on=false to remove it. Both
        /// paths end by invalidating the viewport so the change is redrawn. Geometry and Gas draw
        /// nothing, and any type without a case here, such as MonitorGroup or HotSurface, falls
        /// through the switch to the redraw alone.
        /// </summary>
        public void ShowPreview(bool on, AddItemViewModel.AddItemType item)
        {
            if (on)
            {
                switch (item)
                {
                    case AddItemViewModel.AddItemType.Geometry:
                        break;
                    case AddItemViewModel.AddItemType.Gas:
                        break;
                    case AddItemViewModel.AddItemType.Inflow:
                        // Inflow and HVAC preview only when their user control has already built
                        // an Inflow. A null Inflow skips the preview with no message to the user.
                        if(addInflowUserControl.Inflow != null)
                            addInflowUserControl.Inflow.Preview();
                        break;
                    case AddItemViewModel.AddItemType.HVAC:
                        if(addHVACUserControl.Inflow != null)
                            addHVACUserControl.Inflow.Preview();
                        break;
                    case AddItemViewModel.AddItemType.Contour:
                        // Contours need an attached simulation before they can be previewed.
                        // Without one, the user is told why and the preview checkbox is unticked
                        // so the panel does not show a preview as active. The method then returns
                        // early, which skips the viewport invalidation at the end.
                        if (addContourUserControl.Contour.SimulationWrapper == null)
                        {
                            // IssueInfo takes the message text first and the dialog title second.
                            // The vector, isosurface and streamline cases below use the same
                            // pattern with their own wording.
                            InsightApp.IssueInfo("The contour cannot be previewed as a " +
                                  "valid simulation has not been selected.\n\n" +
                                  "Simulations must be complete before contours can be added to them.",
                                  "Contour Preview");
                            checkBoxAddItemPreview.IsChecked = false;
                            return;
                        }

                        addContourUserControl.Contour.Preview();
                        break;
                    case AddItemViewModel.AddItemType.Vector:
                        // Same simulation guard as the contour case, applied to the vector item.
                        if (addVectorsUserControl.Vector.SimulationWrapper == null)
                        {
                            InsightApp.IssueInfo("The vector cannot be previewed as a " +
                                  "valid simulation has not been selected.\n\n" +
                                  "Simulations must be complete before vectors can be added to them.",
                                  "Vector Preview");
                            checkBoxAddItemPreview.IsChecked = false;
                            return;
                        }
                        addVectorsUserControl.Vector.Preview();

                        break;
                    case AddItemViewModel.AddItemType.Isosurface:

                        // Isosurfaces need an attached simulation too. The guard runs before any
                        // colour is written, so a failed preview leaves the isosurface's colour
                        // settings unchanged.
                        if (addIsosurfaceUserControl.Isosurface.SimulationWrapper == null)
                        {
                            InsightApp.IssueInfo("The isosurface cannot be previewed as a " +
                                  "valid simulation has not been selected.\n\n" +
                                  "Simulations must be complete before isosurfaces can be added to them.",
                                  "Isosurface Preview");
                            checkBoxAddItemPreview.IsChecked = false;
                            return;
                        }

                        // With AutoColor off, the user's chosen colour is converted and the colour
                        // style is forced to Constant before previewing. With AutoColor on, the
                        // isosurface keeps whatever colour method it already holds.
                        if (!addIsosurfaceUserControl.AutoColor)
                        {
                            addIsosurfaceUserControl.Isosurface.Color =
                                Utilities.ColorConversion(addIsosurfaceUserControl.Color);
                            addIsosurfaceUserControl.Isosurface.ColorMethod =
                                Insight.PostProcessing.ColorStyle.Constant;
                        }

                        addIsosurfaceUserControl.Isosurface.Preview();

                        break;
                    case AddItemViewModel.AddItemType.Streamlines:

                        // Streamlines follow the same guard; the user is warned and the checkbox
                        // unticked when no simulation is set.
                        if (addStreamlinesUserControl.Streamlines.SimulationWrapper == null)
                        {
                            InsightApp.IssueInfo("The streamlines cannot be previewed as a " +
                                  "valid simulation has not been selected.\n\n" +
                                  "Simulations must be complete before streamlines can be added to them.",
                                  "Streamlines Preview");
                            checkBoxAddItemPreview.IsChecked = false;
                            return;
                        }

                        addStreamlinesUserControl.Streamlines.Preview();
                        break;
                    case AddItemViewModel.AddItemType.MonitorPoint:
                        // Monitor points have no Preview method of their own. Their entities are
                        // collected here in red and added to the preview layer in a single call,
                        // and their labels are collected alongside.
                        var entitesToPreview = new List<Entity>();
                        var labelsToAdd = new List<LeaderAndText>();
                        var firstPoint = true;
                        List<MonitorPoint> points;

                        //Determine if user has selected one or more monitor points
                        if (!addMonitorPointUserControl.InSingleMode)
                            points = addMonitorPointUserControl.SelectedMonitorPoints;
                        else
                        {
                            // Single mode wraps the one SelectedPoint in a list so the loop below
                            // serves both modes. That entry may be null, and the loop skips it.
                            points = new List<MonitorPoint>(1)
                                {addMonitorPointUserControl.SelectedPoint};
                        }

                        //show preview for each selected monitor point
                        foreach (var point in points)
                        {
                            // Null entries and points whose Point fails IsValid are skipped. They
                            // add no entities and do not use up the first-label slot.
                            if (point == null || !point.Point.IsValid())
                                continue;

                            entitesToPreview.AddRange(point.GenerateEntities(System.Drawing.Color.Red));

                            // A label is created on demand only while no visible label has been
                            // placed, and only that first label is made visible. Later points keep
                            // a label they already own but have it hidden. Example: three valid
                            // points, only the third owning a label. The first gets a new visible
                            // label, assuming CreatePreviewLabel sets it; the second gets none;
                            // the third's label is re-anchored and added hidden.
                            if (firstPoint && point.PreviewLabel == null)
                                point.CreatePreviewLabel();
                            if (point.PreviewLabel != null)
                            {
                                // Re-anchoring on every preview keeps an existing label on the
                                // point's current coordinates.
                                point.PreviewLabel.AnchorPoint = point.Point;
                                point.PreviewLabel.Visible = firstPoint;
                                firstPoint = false;
                                labelsToAdd.Add(point.PreviewLabel);
                            }
                        }

                        // All collected entities go onto the preview layer, which the off branch
                        // later empties by its name.
                        EyeshotViewport.AddRemoveEntitiesSync(entitesToPreview, EyeshotViewport.PreviewLayer, true, false);

                        // Labels are added to the viewport's label list rather than to the layer.
                        // The off branch hides these labels by setting Visible to false instead of
                        // removing them from the list.
                        EyeshotViewport.Labels.AddRange(labelsToAdd);
                        break;
                    case AddItemViewModel.AddItemType.MonitorLine:
                        // Monitor line, monitor surface, monitor region, porous region and risk
                        // analysis previews are delegated straight to their objects, with no
                        // simulation check.
                        addMonitorLineUserControl.MonitorLine.Preview();
                        break;
                    case AddItemViewModel.AddItemType.MonitorSurface:
                        addMonitorSurfaceUserControl.MonitorSurface.Preview();
                        break;
                    case AddItemViewModel.AddItemType.MonitorRegion:
                        addAddMonitorRegionUserControl.MonitorRegion.Preview();
                        break;
                    case AddItemViewModel.AddItemType.PorousRegion:
                        addAddPorousRegionUserControl.PorousRegion.Preview();
                        break;
                    case AddItemViewModel.AddItemType.RiskAnalysis:
                        addRiskUserControl.RiskAnalysis.Preview();
                        break;
                    case AddItemViewModel.AddItemType.RiskContour:
                        // Risk contours and risk isosurfaces need a risk analysis attached instead
                        // of a simulation. They use the same warn, untick and return-early pattern
                        // as the simulation guards.
                        if (addRiskContourUserControl.RiskContour.Analysis == null)
                        {
                            InsightApp.IssueInfo("The risk contour cannot be previewed as a " +
                                  "valid risk data set has not been selected.",
                                  "Risk Contour Preview");
                            checkBoxAddItemPreview.IsChecked = false;
                            return;
                        }

                        addRiskContourUserControl.RiskContour.Preview();
                        break;
                    case AddItemViewModel.AddItemType.RiskIsosurface:
                        if (addRiskIsosurfaceUserControl.RiskIsosurface.Analysis == null)
                        {
                            InsightApp.IssueInfo("The risk isosurface cannot be previewed as a " +
                                  "valid risk data set has not been selected.",
                                  "Risk Isosurface Preview");
                            checkBoxAddItemPreview.IsChecked = false;
                            return;
                        }
                        addRiskIsosurfaceUserControl.RiskIsosurface.Preview();
                        break;
                }
            }
            else
            {
                // Turning off hides each item's preview label, with null checks on both the object
                // and its label. After the switch the whole preview layer is emptied, so entities
                // from any preview are cleared, including types with no case here.
                switch (item)
                {
                    case AddItemViewModel.AddItemType.Inflow:
                        // Inflow clears its labels through the user control's own
                        // ClearPreviewLabels rather than hiding a single label.
                        addInflowUserControl.ClearPreviewLabels();
                        break;
                    case AddItemViewModel.AddItemType.HVAC:
                        if (addHVACUserControl.Inflow != null && addHVACUserControl.Inflow.PreviewLabel != null)
                            addHVACUserControl.Inflow.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.Contour:
                        if (addContourUserControl.Contour != null && addContourUserControl.Contour.PreviewLabel != null)
                            addContourUserControl.Contour.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.Vector:
                        if (addVectorsUserControl.Vector != null && addVectorsUserControl.Vector.PreviewLabel != null)
                            addVectorsUserControl.Vector.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.Isosurface:
                        if (addIsosurfaceUserControl.Isosurface != null && addIsosurfaceUserControl.Isosurface.PreviewLabel != null)
                            addIsosurfaceUserControl.Isosurface.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.Streamlines:
                        if (addStreamlinesUserControl.Streamlines != null && addStreamlinesUserControl.Streamlines.PreviewLabel != null)
                            addStreamlinesUserControl.Streamlines.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.MonitorPoint:
                        // Both the multi-selection list and the single SelectedPoint are hidden,
                        // because either mode may have made a label. The null-conditional
                        // operators let this run when the control or its list is null.
                        addMonitorPointUserControl?.SelectedMonitorPoints?.Where(p => p.PreviewLabel != null)
                            .ToList().ForEach(p => p.PreviewLabel.Visible = false);
                        if (addMonitorPointUserControl != null && addMonitorPointUserControl.SelectedPoint != null && addMonitorPointUserControl.SelectedPoint.PreviewLabel != null)
                            addMonitorPointUserControl.SelectedPoint.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.MonitorLine:
                        if (addMonitorLineUserControl.MonitorLine != null && addMonitorLineUserControl.MonitorLine.PreviewLabel != null)
                            addMonitorLineUserControl.MonitorLine.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.MonitorSurface:
                        if (addMonitorSurfaceUserControl.MonitorSurface != null && addMonitorSurfaceUserControl.MonitorSurface.PreviewLabel != null)
                            addMonitorSurfaceUserControl.MonitorSurface.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.MonitorRegion:
                        if (addAddMonitorRegionUserControl.MonitorRegion != null && addAddMonitorRegionUserControl.MonitorRegion.PreviewLabel != null)
                            addAddMonitorRegionUserControl.MonitorRegion.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.PorousRegion:
                        if (addAddPorousRegionUserControl.PorousRegion != null && addAddPorousRegionUserControl.PorousRegion.PreviewLabel != null)
                            addAddPorousRegionUserControl.PorousRegion.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.RiskAnalysis:
                        if (addRiskUserControl.RiskAnalysis != null && addRiskUserControl.RiskAnalysis.PreviewLabel != null)
                            addRiskUserControl.RiskAnalysis.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.RiskContour:
                        if (addRiskContourUserControl.RiskContour != null && addRiskContourUserControl.RiskContour.PreviewLabel != null)
                            addRiskContourUserControl.RiskContour.PreviewLabel.Visible = false;
                        break;
                    case AddItemViewModel.AddItemType.RiskIsosurface:
                        if (addRiskIsosurfaceUserControl.RiskIsosurface != null && addRiskIsosurfaceUserControl.RiskIsosurface.PreviewLabel != null)
                            addRiskIsosurfaceUserControl.RiskIsosurface.PreviewLabel.Visible = false;
                        break;

                }

                EyeshotViewport.Layers.Empty(EyeshotViewport.PreviewLayer.Name);
            }

            // Runs after either branch. The early returns in the on branch skip it because nothing
            // new was drawn.
            AppViewModel.InvalidateViewport();
        }
        #endregion

        #region EditItem Methods
        /// <summary>
        /// Previews an edit without touching the selected object. EditItem runs in preview mode on
        /// a deep clone, the clone is set not visible if it was visible, and then the clone's
        /// Preview draws it. Returns EditItem's result. With on=false it empties the preview layer,
        /// redraws and returns true.
        /// </summary>
        private bool ShowEditPreview(IAnalysisObject editObject, bool on)
        {
            var success = true;
            if (on)
            {
                // Reassigning the parameter means only the clone is transformed. The caller's
                // reference still points at the original object.
                editObject = editObject.DeepClone();

                success = EditItem(editObject, asPreview: true);

                if (success)
                {
                    if (editObject.Visible)
                        editObject.Visible = false;
                    editObject.Preview();
                }
                else
                {
                    InsightApp.IssueInfo("The edit preview was not successful.\n\nPlease check the input values.",
                                          "Edit Preview");
                    // When the edit fails, nothing is drawn, the user is told to check inputs, and
                    // the edit preview checkbox is unticked.
                    checkBoxEditItemPreview.IsChecked = false;
                }

                return success;
            }
                
            EyeshotViewport.Layers.Empty(EyeshotViewport.PreviewLayer.Name);
            AppViewModel.InvalidateViewport();

            return success;
        }

        /// <summary>
        /// Applies one translate, scale or rotate edit to editObject, chosen by which edit panel is
        /// visible and tested in that order. Returns false when the active panel's values are
        /// invalid, when no panel is visible, when a copy is requested on an object without ICopy,
        /// when editObject is null, or when it is an Inflow in active use. In preview mode it
        /// returns straight after the transform; otherwise it shows a success or failure message
        /// and starts the matching storyboard.
        /// </summary>
        private bool EditItem(IAnalysisObject editObject, bool asPreview = false)
        {
            var editTranslate = TranslateItemUserControl.Visibility == Visibility.Visible;
            var editScale = ScaleItemUserControl.Visibility == Visibility.Visible;
            var editRotate = RotateItemUserControl.Visibility == Visibility.Visible;
            bool success = true;
            string logEntityName = "";
            string editType = "";
            // Copy applies only when the copy checkbox is both shown and ticked. An unset
            // IsChecked counts as not ticked.
            bool copy = checkBoxEditItemCopy.Visibility == Visibility.Visible
                        && checkBoxEditItemCopy.IsChecked == true;

            // editType becomes the end of the feedback sentence, for example the item's name
            // followed by " successfully translated.". It stays empty if no edit panel is visible.
            if (editTranslate)
                editType = "translated.";
            else if (editScale)
                editType = "scaled.";
            else if (editRotate)
                editType = "rotated.";

            bool editValuesValid = false;


            // Validity is read from the same panel chosen above. If none of the three panels is
            // visible, editValuesValid stays false and the edit fails.
            if (editTranslate)
                editValuesValid = TranslateItemUserControl.TranslateVector.IsValid();
            else if (editScale)
                editValuesValid = ScaleItemUserControl.ScaleIsValid;
            else if (editRotate)
                editValuesValid = RotateItemUserControl.RotateIsValid;

            if (editValuesValid)
            {
                // Copies are made only for a real edit, never for a preview. AddDeepCloneToProject
                // yields the new object, which then receives the transform so the original stays
                // in place. An object without ICopy makes the edit fail with no feedback message.
                if (!asPreview && copy)
                {
                    if (editObject is ICopy)
                        editObject = (editObject as ICopy).AddDeepCloneToProject() as IAnalysisObject;
                    else
                        return false;
                }

                // This runs after the copy step, so a copy whose result does not cast to
                // IAnalysisObject also ends up here. A null object with copy requested fails
                // earlier, at the ICopy test, without this message.
                if (editObject == null)
                {
                    InsightApp.IssueInfo("Please select an item from the list to edit.",
                                          "Edit Item");
                    return false;
                }

                // An Inflow that one or more simulations are using is rejected before any
                // transform is applied.
                if (editObject is Inflow &&
                    (editObject as Inflow).InActiveUse)
                {
                    InsightApp.IssueInfo("Inflows cannot be edited if they are currently in use by one or more simulations.",
                        "Edit Item");
                    return false;
                }

                // useDefaultname is true only for real edits and is passed as the last argument of
                // each transform.
                bool useDefaultname = !asPreview;

                // The object must implement the interface that matches the visible panel. The name
                // is read after the transform, so any rename made during the transform appears in
                // the feedback.
                if (editTranslate)
                {
                    (editObject as ITranslate).Translate(
                            TranslateItemUserControl.TranslateVector.X,
                            TranslateItemUserControl.TranslateVector.Y,
                            TranslateItemUserControl.TranslateVector.Z,
                            useDefaultname);

                    logEntityName = editObject.Name;
                }
                else if (editScale)
                {
                    // Scaling uses the panel's per-axis factors about the point selected in the
                    // scale panel.
                    var currPoint = this.ScaleItemUserControl.SelectedPoint;
                    (editObject as IScale).Scale(currPoint,
                        ScaleItemUserControl.ScaleVector.X,
                        ScaleItemUserControl.ScaleVector.Y,
                        ScaleItemUserControl.ScaleVector.Z,
                        useDefaultname);

                    logEntityName = editObject.Name;
                }
                else if (editRotate)
                {
                    (editObject as IRotate).Rotate(
                        RotateItemUserControl.RotationAngle,
                        RotateItemUserControl.RotationAxis,
                        RotateItemUserControl.FixedPoint,
                        useDefaultname);

                    logEntityName = editObject.Name;
                }
            }
            else
            {
                success = false;
                // With invalid values the name is still captured, null-safely, for the failure
                // message.
                logEntityName = editObject?.Name;
            }

            // Preview calls stop here, before any list selection, feedback text or storyboard.
            if (asPreview)
                return success;


            if (success && copy)
            {
                // After a successful copy with exactly one item selected, the selection moves to
                // the new copy. With several items selected, the selection is left alone.
                if (listBoxEditItem.SelectedItems.Count == 1)
                    listBoxEditItem.SelectedItem = editObject;

                // The prefix turns the tail into, for example, "copied and rotated.".
                editType = "copied and " + editType;
            }
            string outputMessage = "";

            if (success)
            {
                // The success icon and text are shown, then the confirmation storyboard from
                // LayoutRoot's resources is started.
                imageEditItemFeeback.Visibility = Visibility.Visible;

                outputMessage = logEntityName + " successfully " + editType;
                textBlockEditItemFeedback.Text = outputMessage;

                (this.LayoutRoot.Resources["itemEditedConfirmationStoryboard"] as Storyboard)
                    .Begin();
                //We need to invalidate the viewport
                AppViewModel.InvalidateViewport();
            }
            else
            {
                // On failure the fail icon is shown and the failed storyboard plays. The viewport
                // is not invalidated because no transform was applied.
                imageEditItemFeebackFail.Visibility = Visibility.Visible;

                outputMessage = logEntityName + " was unsuccessfully " + editType +
                    "  Please check input values.";

                textBlockEditItemFeedback.Text = outputMessage;
                (this.LayoutRoot.Resources["itemEditedFailedStoryboard"] as Storyboard)
                    .Begin();
            }

            return success;
        }

        /// <summary>
        /// Returns the selection held by the edit tab's EditItemViewModel. The tab's DataContext
        /// must be that view model, or the as-cast yields null and the property access throws.
        /// </summary>
        private List<IAnalysisObject> GetSelectedAnalysisObjects()
        {
            return (tabItemEditItem.DataContext as Insight.ViewModels.EditItemViewModel).
                SelectedObjectsToEdit;
        }

        #endregion

        #region Menu

        private void helpMenuOpened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// True only when the add-geometry control exists, is visible, and its create section is
        /// set to Visible.
        /// </summary>
        public bool CreateGeometryUserControlIsActive()
        {
            return this.addGeometryUserControl != null
                && addGeometryUserControl.IsVisible
                && addGeometryUserControl.CreateVisibilityBinding == Visibility.Visible;
        }

        /// <summary>
        /// Resets each add-item user control listed here, then clears SelectedObject and the app
        /// view model's selectable records, so no add panel keeps state from before.
        /// </summary>
        public void ResetUserControls()
        {
            // AddItem comboboxes
            addContourUserControl.Reset();
            addVectorsUserControl.Reset();
            addIsosurfaceUserControl.Reset();
            addStreamlinesUserControl.Reset();
            addMonitorPointUserControl.Reset();
            addMonitorLineUserControl.Reset();
            addMonitorSurfaceUserControl.Reset();
            addAddMonitorRegionUserControl.Reset();
            addAddPorousRegionUserControl.Reset();
            addGasUserControl.Reset();
            addInflowUserControl.Reset();
            addHVACUserControl.Reset();
            addDispersionUserControl.Reset();
            addWindUserControl.Reset();
            addRiskUserControl.Reset();
            addRiskContourUserControl.Reset();
            addRiskIsosurfaceUserControl.Reset();

            SelectedObject = null;

            InFlux.ViewModels.AppViewModel.Current.SetSelectableRecordsToVisual(null);
        }

        /// <summary>
        /// One-shot Loaded handler that removes itself after running. ShowDialog blocks until the
        /// user closes the update notification, and only then is the handler detached.
        /// </summary>
        private void AskUserToInstallUpdateIfDownloaded(object sender, RoutedEventArgs e)
        {
            if (InsightAppSetup.Singleton.UpdateAvailable)
            {
                var updateNotification = new UpdateNotification(InsightAppSetup.Singleton.NextUpdateVersion);
                updateNotification.ShowDialog();
            }

            this.Loaded -= this.AskUserToInstallUpdateIfDownloaded;
        }

        /// <summary>
        /// If the updater reports up to date and an update was installed, the release notes open
        /// now and HasInstalledUpdate is cleared so they don't open again. Otherwise the handler
        /// waits for FinishedCheckForUpdates to repeat the test. Either way it leaves Loaded after
        /// one run.
        /// </summary>
        private void ShowReleaseNotesIfUpdated(object sender, RoutedEventArgs e)
        {
            if (Updater.Singleton.IsUpToDate == true && InsightAppSetup.Singleton.HasInstalledUpdate)
            {
                ReleaseNotesWindow releaseNotes = new ReleaseNotesWindow(true);
                releaseNotes.Show();
                InsightAppSetup.Singleton.HasInstalledUpdate = false;
            }
            else
            {
                Updater.Singleton.FinishedCheckForUpdates += this.Updater_FinishedCheckForUpdates;
            }

            this.Loaded -= this.ShowReleaseNotesIfUpdated;
        }

        /// <summary>
        /// Repeats the same test once the update check ends. The handler stays subscribed, but
        /// clearing HasInstalledUpdate stops later calls from reopening the notes.
        /// </summary>
        private void Updater_FinishedCheckForUpdates(object sender, EventArgs e)
        {
            if (Updater.Singleton.IsUpToDate == true && InsightAppSetup.Singleton.HasInstalledUpdate)
            {
                ReleaseNotesWindow releaseNotes = new ReleaseNotesWindow(true);
                releaseNotes.Show();
                InsightAppSetup.Singleton.HasInstalledUpdate = false;
            }
        }

        /// <summary>
        /// Menu shortcuts: each SelectAddItem method below opens the Add Item tab and sets one
        /// AddItemType in the item type combo box.
        /// </summary>
        private void SelectAddItemContour()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Contour;
        }

        private void SelectAddItemRiskContour()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.RiskContour;
        }

        private void SelectAddItemRiskIsosurface()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.RiskIsosurface;
        }

        private void SelectAddItemVectors()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Vector;
        }

        private void SelectAddItemIsosurfaces()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Isosurface;
        }

        private void SelectAddItemStreamlines()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Streamlines;
        }

        private void SelectAddItemMonitorPoints()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.MonitorPoint;
        }

        private void SelectAddItemMonitorLines()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.MonitorLine;
        }

        private void SelectAddItemMonitorSurfaces()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.MonitorSurface;
        }

        private void SelectAddItemMonitorRegions()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.MonitorRegion;
        }

        private void SelectAddItemMonitorGroups()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.MonitorGroup;
        }

        private void SelectAddItemLeakGroups()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.LeakGroup;
        }


        private void SelectAddItemPorousRegions()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.PorousRegion;
        }


        private void SelectAddItemHotSurfaces()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.HotSurface;
        }

        private void SelectAddItemRiskAnalysis()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.RiskAnalysis;
        }

        #endregion

        #region User Interface Events
        /// <summary>
        /// Projection toggling is delegated to the rendering view model; the argument is not used.
        /// </summary>
        private void ToggleProjection(object obj)
        {
            RenderingViewModel.ToggleProjection();
        }

        /// <summary>
        /// Runs on every Loaded event, but the license window is shown only on the first, tracked
        /// by firstLoaded, which is cleared at the end. A startup OpenPath is loaded and then set
        /// to null so a later Loaded does not reload the project.
        /// </summary>
        private void influxUI_Loaded(object sender, RoutedEventArgs e)
        {
            var appSetup = CFDAppSetup.Singleton;

            if (firstLoaded)
            {
                AppLicenseWindow.ShowNew(true);
            }

            if (appSetup.OpenPath != null && !string.IsNullOrWhiteSpace(CFDAppSetup.Singleton.OpenPath))
            {
                Project.Current.LoadProject(appSetup.OpenPath);
                appSetup.OpenPath = null;
            }
            // Picking in the viewport selects visible entities once the control is loaded.
            EyeshotViewport.ActionMode = devDept.Eyeshot.actionType.SelectVisibleByPick;

            AppViewModel.InvalidateViewport();
            AppViewModel.InvalidateViewport();
            RenderingViewModel.ToggleOrigin(null);
            
            inflowExpander.IsExpanded = false;

            // The view cube is sized and the viewport takes focus after the rest of the setup.
            EyeshotViewport.SetViewCubeSize();
            EyeshotViewport.Focus();
            firstLoaded = false;
        }

        #endregion

        #region EventHandling
        private void InfluxUI_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Detaches on its first call, so it responds to a single project load.
        /// </summary>
        private void CurrentBase_ProjectLoaded(object sender, EventArgs e)
        {
            AppViewModel.CurrentBase.ProjectLoaded -= CurrentBase_ProjectLoaded;
        }

        /// <summary>
        /// When a simulation finishes initializing, this handler unsubscribes from it, shows the
        /// simulation in the controller and makes its octree visible.
        /// </summary>
        private void InfluxUI_InitializationComplete(object sender, EventArgs e)
        {
            var simulation = sender as CFDSimulationWrapper;
            var octree = simulation.Simulation.Octree;
            simulation.InitializationComplete -= this.InfluxUI_InitializationComplete;

            simulation.ViewInController(null);
            simulation.OctreeVisible = true;
        }

        /// <summary>
        /// Stays subscribed through other states and detaches only when the simulation reaches
        /// AwakeForPost, solved and open for post-processing.
        /// </summary>
        private void InfluxUI_StateChanged(object sender, EventArgs e)
        {
            var simulation = sender as CFDSimulationWrapper;
            switch (simulation.State)
            {
                case SimulationState.AwakeForPost:
                    simulation.StateChanged -= this.InfluxUI_StateChanged;
                    var octree = simulation.Simulation.Octree;
                    break;
            }
        }

        /// <summary>
        /// After geometry is finalized, a WindSimulation built from fixed arguments is added to the
        /// project. The property change is raised by name before Initialize(true) runs.
        /// </summary>
        private void reader_GeometryFinalized(object sender, EventArgs e)
        {
            var wind = new WindSimulation(5, WindDirection.W, Temperature.NTP);
            Project.Current.VentilationSimulations.Add(wind);
            Project.Current.NotifyPropertyChanged("VentilationSimulations");
            wind.Initialize(true);
        }   

        /// <summary>
        /// Detaches itself on the first call, so it handles one InitializationComplete per
        /// subscription.
        /// </summary>
        private void simulation_InitializationComplete(object sender, EventArgs e)
        {
            ((CFDSimulationWrapper)sender).InitializationComplete -= simulation_InitializationComplete;
        }

        #endregion




        #region event handlers
        /// <summary>
        /// One-shot: unsubscribes from QueueEmpty, loads a fixed project file from the current
        /// user's desktop folder, then subscribes to ProjectLoaded.
        /// </summary>
        private void PrimaryWorkUnit_QueueEmpty(object sender, EventArgs e)
        {
            InsightApp.Current.PrimaryWorkUnit.QueueEmpty -= PrimaryWorkUnit_QueueEmpty;

            var path = "C:\\Users\\" + Environment.UserName + "\\Desktop\\working\\Tutorial 17.ifx";

            Project.Current.LoadProject(path);

            AppViewModel.CurrentBase.ProjectLoaded += CurrentBase_ProjectLoaded;
        }

        /// <summary>
        /// Camera index 4 is the default. A FlowAroundBluffBody whose DimType is TwoDimensionalXY
        /// uses index 0 instead. CameraList must hold at least five cameras for the default to
        /// work.
        /// </summary>
        private void LoadJet_SetupComplete(object sender, EventArgs e)
        {
            int cameraIndex = 4;
            treeViewItemWind.IsExpanded = true;
            if (sender is FlowAroundBluffBody)
            {
                var simulation = sender as FlowAroundBluffBody;

                // The wrapper is initialized in the foreground rather than as a background task.
                simulation.SimulationWrapper.Initialize(asBackgroundTask: false);

                simulation.SimulationWrapper.InitializationComplete += SimulationWrapper_InitializationComplete;

                if (simulation.DimType == DimensionType.TwoDimensionalXY)
                    cameraIndex = 0;
            }

            // The view is made orthographic before the camera from CameraList is selected.
            RenderingViewModel.ProjectionChange(projectionType.Orthographic);

            RenderingViewModel.ToggleOrigin(null);
            RenderingViewModel.ToggleOrigin(null);

            Project.Current.SelectedCamera = Project.Current.CameraList[cameraIndex];
        }
        #endregion

        #region test cases
        /// <summary>
        /// Same setup as LoadJet_SetupComplete, without expanding the wind tree item. It ends with
        /// ZoomFit after the camera switch.
        /// </summary>
        private void TestCase_SetupComplete(object sender, EventArgs e)
        {
            int cameraIndex = 4;

            if (sender is FlowAroundBluffBody)
            {
                var simulation = sender as FlowAroundBluffBody;

                simulation.SimulationWrapper.Initialize(asBackgroundTask: false);

                simulation.SimulationWrapper.InitializationComplete += SimulationWrapper_InitializationComplete;

                if (simulation.DimType == DimensionType.TwoDimensionalXY)
                    cameraIndex = 0;
            }

            RenderingViewModel.ProjectionChange(projectionType.Orthographic);

            RenderingViewModel.ToggleOrigin(null);
            RenderingViewModel.ToggleOrigin(null);

            Project.Current.SelectedCamera = Project.Current.CameraList[cameraIndex];
            ZoomFit();
        }

        /// <summary>
        /// Attached by both setup handlers above to a FlowAroundBluffBody wrapper's
        /// InitializationComplete. It does not detach itself.
        /// </summary>
        private void SimulationWrapper_InitializationComplete(object sender, EventArgs e)
        {
            var simulation = (sender as CFDSimulationWrapper);
            var octree = simulation.Simulation.Octree;
        }

        #endregion




        private void influxUI_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
