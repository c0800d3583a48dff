/*
 * Partial code-behind for the main WPF control: it switches the side panel between its add, edit
 * and project tabs, opens result and database windows, applies translate, scale and rotate edits
 * to selected analysis objects, and handles camera, popup, preview and viewport commands. Most
 * methods read or change the shared Project.Current and redraw through EyeshotViewport. The
 * add-item combo box's selected value decides which form is shown and which Add method runs. Edit
 * and add previews are drawn on the viewport's preview layer, which is emptied after a successful
 * add or an edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Forms.Integration;
using System.ComponentModel;


using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Geometry;
using Insight.UserInterface;
using MessageBox = Insight.UserInterface.MessageBox;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using Mesh = devDept.Eyeshot.Entities.Mesh;

using devDept.Geometry;

using Ookii.Dialogs.Wpf;

using System.IO;

using System.Windows.Resources;
using System.Xml.Linq;
using System.ServiceModel;
using System.Windows.Threading;


using MIConvexHull;

using MoreLinq;

using Detect3D.ViewModels;
using AppViewModel = Detect3D.ViewModels.AppViewModel;
using System.Windows.Media.Animation;
using Image = System.Windows.Controls.Image;


using Insight.ViewModels;
using System.Windows.Controls.Primitives;

using Decision = System.Windows.MessageBoxResult;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for Detect3DUI.xaml
    /// </summary>
    // Detect3D user interface
    public partial class Detect3DUI : System.Windows.Controls.UserControl, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Opens the Add Item tab on the sub-zone form with the given zone as parent and a default
        /// name. obj must be a Zone, because the name step reads its Subzones count. A zone with 2
        /// sub-zones gives "Sub-Zone 03".
        /// </summary>
        public void SelectAddItemSubZone(object obj)
        {
            var z = obj as Zone;

            tabItemAddItem.IsSelected = true;

            // Setting the combo box value after selecting the tab switches the tab's content to
            // the sub-zone form.
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Subzone;

            // The parent zone is handed to the form before the name is set, so the default name
            // follows that zone's existing count.
            addSubzoneUserControl.InitialZone = z;
            addSubzoneUserControl.SubZone.Name = "Sub-Zone " + (z.Subzones.Count + 1).ToString("00");
        }

        /// <summary>
        /// Same steps as SelectAddItemSubZone, but for null zones; obj must be a Zone. A zone with
        /// no null zones gives "Null-Zone 01".
        /// </summary>
        public void SelectAddItemNullZone(object obj)
        {
            var z = obj as Zone;

            tabItemAddItem.IsSelected = true;

            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Nullzone;

            addNullzoneUserControl.InitialZone = z;
            addNullzoneUserControl.NullZone.Name = "Null-Zone " + (z.Nullzones.Count + 1).ToString("00");
        }

        /// <summary>
        /// Each of the short SelectAddItem helpers below selects the Add Item tab and then sets the
        /// combo box to one item type, which picks the form shown.
        /// </summary>
        private void SelectAddItemFlameDetector()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.FlameDetector;
        }

        private void SelectAddItemTarget()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Target;
        }

        private void SelectAddItemFlameDetectorModel()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.FlameDetectorModel;
        }

        /// <summary>
        /// Opens the contour form and preselects the first fire zone, or the first gas zone when
        /// isFireContour is false. It falls back to null when that list is empty, so the form never
        /// keeps a zone from an earlier use.
        /// </summary>
        private void SelectAddItemContour(bool isFireContour = true)
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Contour;

            if (isFireContour)
            {
                if (Project.Current.FireProject.FireZones.Count > 0)
                    addContourUserControl.SelectedZone = Project.Current.FireProject.FireZones[0];
                else
                    addContourUserControl.SelectedZone = null;
            }
            else
            {
                if (Project.Current.GasProject.GasZones.Count > 0)
                    addContourUserControl.SelectedZone = Project.Current.GasProject.GasZones[0];
                else
                    addContourUserControl.SelectedZone = null;
            }
        }

        /// <summary>
        /// Works like SelectAddItemContour, but for the isovolume form: it preselects the first
        /// fire or gas zone, or null when there is none.
        /// </summary>
        private void SelectAddItemIsovolume(bool isFireIsovolume = true)
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Isovolume;

            if (isFireIsovolume)
            {
                if (Project.Current.FireProject.FireZones.Count > 0)
                    addIsovolumeUserControl.SelectedZone = Project.Current.FireProject.FireZones[0];
                else
                    addIsovolumeUserControl.SelectedZone = null;
            }
            else
            {
                if (Project.Current.GasProject.GasZones.Count > 0)
                    addIsovolumeUserControl.SelectedZone = Project.Current.GasProject.GasZones[0];
                else
                    addIsovolumeUserControl.SelectedZone = null;
            }
        }

        private void SelectAddItemPointGasDetector()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.PointGasDetector;
        }

        private void SelectAddItemAcousticLeakDetector()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.AcousticLeakDetector;
        }

        private void SelectAddItemLineGasDetector()
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.LineGasDetector;
        }

        /// <summary>
        /// The fire part of the table is requested only when there is at least one fire zone and
        /// one flame detector. The gas part needs at least one gas zone and one gas detector of any
        /// kind.
        /// </summary>
        private void ShowResultsTable(bool showFire = true, bool showGas = true)
        {
            ShowCoverageTable(Project.Current.FireProject.FireZones.Count > 0 && Project.Current.FireProject.FlameDetectors.Count > 0,
                Project.Current.GasProject.GasZones.Count > 0 && Project.Current.GasProject.AllGasDetectors.Count > 0);
        }

        /// <summary>
        /// Runs checks in order before opening the coverage window. With no zones, or with every
        /// zone locked, it shows a message and stops. With some zones locked it informs the user
        /// and goes on. If any fire or gas zone is out of date, a Cancel on the warning stops it.
        /// </summary>
        private void ShowCoverageTable(bool showFire = true, bool showGas = true)
        {
            if (Project.Current.AllZones.Count == 0)
            {
                InsightApp.IssueInfo("There are no zones currently defined in the project.\n\nTo view coverage results, first define some zones.",
                    "Zone Information");
                return;
            }

            // All() on a non-empty list is true only when every zone is locked; the empty case was
            // already handled above.
            if (Project.Current.AllZones.All(z => z.Locked))
            {
                InsightApp.IssueInfo("Results are not available for locked zones, and all zones in this project are locked.\n\n" +
                    "To view results, define and unlock zones.", "Zone Information");
                return;
            }

            if (Project.Current.AllZones.Any(z => z.Locked))
                InsightApp.IssueInfo("Results will be shown for unlocked zones only.", "Zone Information");

            // This check uses FireAndGasZones, not AllZones, so only fire and gas zones are tested
            // for being up to date.
            if (!Project.Current.FireAndGasZones.All(z => z.IsUpToDate))
            {
                if (InsightApp.IssueWarning("Some zones are not up to date, which causes inaccurate coverage statistics. " +
                    "To update the project, click 'Update All' on results window.", "Zone coverage warning")
                    == Decision.Cancel)
                    return;
            }

            // Show() opens the window modelessly, so the user can keep working in the main window
            // while it is open.
            CoverageResultsTable cgt = new CoverageResultsTable(showFire, showGas);
            cgt.Show();
        }

        /// <summary>
        /// The target table needs at least one flame detector and at least one target. Each of the
        /// three missing cases gets its own message and returns without opening the window.
        /// </summary>
        private void ShowTargetTable()
        {
            bool atLeastOneFlameDetector = Project.Current.FireProject.FlameDetectors.Count > 0;
            bool atLeastOnetarget = Project.Current.FireProject.Targets.Count > 0;

            if (!atLeastOneFlameDetector && !atLeastOnetarget)
            {
                MessageBox.Show("Please add flame detectors and targets to the project in order to show the target " +
                    "results table.", "Target Results Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk, Decision.Cancel);
                return;
            }
            else if (!atLeastOneFlameDetector)
            {
                MessageBox.Show("Please add flame detectors to the project in order to show the target results table.", 
                    "Target Results Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk, Decision.Cancel);
                return;
            }
            else if (!atLeastOnetarget)
            {
                MessageBox.Show("Please add targets to the project in order to show the target results table.", "Target Results Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk, Decision.Cancel);
                return;
            }

            TargetTable cgt = new TargetTable();
            cgt.Show();
        }

        private void ShowModelDatabaseTable()
        {
            TabularModelDatabase tm = new TabularModelDatabase(false);
            tm.Show();
        }

        /// <summary>
        /// Applies the active transform to one object, or previews it. The mode comes from
        /// whichever of the translate, scale and rotate controls is visible, tested in that order.
        /// Copy mode needs the copy check box to be both visible and checked. It returns whether
        /// the step worked. In non-preview mode it also shows a text and image result with a
        /// storyboard. If none of the three controls is visible, the transform is never valid and
        /// the result is false.
        /// </summary>
        private bool EditItem(IAnalysisObject editObject, bool asPreview = false)
        {
            bool translate = TranslateItemUserControl.Visibility == Visibility.Visible;
            bool scale = ScaleItemUserControl.Visibility == Visibility.Visible;
            bool rotate = RotateItemUserControl.Visibility == Visibility.Visible;
            bool actionSuccessful = true;
            string msg1 = "";
            string msg2 = "";
            bool copy = checkBoxEditItemCopy.Visibility == Visibility.Visible && checkBoxEditItemCopy.IsChecked == true;

            // msg2 holds the past-tense verb that ends the feedback message, for example
            // "translated.".
            if (translate)
                msg2 = "translated.";
            else if (scale)
                msg2 = "scaled.";
            else if (rotate)
                msg2 = "rotated.";

            // Starts false, so a missing or invalid transform input leads to the failure branch.
            bool transformationIsValid = false;

            if (translate)
            {
                transformationIsValid = TranslateItemUserControl.TranslateVector.IsValid();
                if (!asPreview)
                {
                    // A null zone is only moved after a translated deep clone has been tested
                    // against its parent zone. The clone is translated with false as its last
                    // argument, the same value that previews pass below. If the parent zone
                    // rejects it, an error is shown and the edit fails.
                    if (editObject is NullZone)
                    {
                        NullZone noz = editObject as NullZone;
                        NullZone noz2 = noz.DeepClone();
                        noz2.Translate(TranslateItemUserControl.TranslateVector.X, TranslateItemUserControl.TranslateVector.Y, TranslateItemUserControl.TranslateVector.Z, false);

                        if (!noz.Zone.AcceptZoneTransformation(noz, noz2))
                        {
                            transformationIsValid = false;
                            InsightApp.IssueError("The null zone transformation is invalid.\n\n", "Null Zone Transformation", false);
                        }
                    }
                }
            }
            else if (scale)
                transformationIsValid = ScaleItemUserControl.ScaleIsValid;
            else if (rotate)
                transformationIsValid = RotateItemUserControl.RotateIsValid;

            // In zone licensing mode, copying zones or null zones is blocked by marking the
            // transform invalid, so the edit fails with the usual message.
            if (InsightAppSetup.Singleton.AppMode == AppMode.ZoneLicensing && copy)
            {
                if (editObject is Zone || editObject is NullZone)
                    transformationIsValid = false;
            }


            if (transformationIsValid)
            {
                // When copying, the clone is added to the project and then becomes the object that
                // is transformed, so the original keeps its place. An object that does not
                // implement ICopy makes the method return false without any feedback.
                if (!asPreview && copy)
                {
                    if (editObject is ICopy)
                        editObject = (editObject as ICopy).AddDeepCloneToProject() as IAnalysisObject;
                    else
                        return false;
                }

                if (editObject == null)
                {
                    InsightApp.IssueInfo("Please select an item from the list to edit.", "Edit Item");
                    return false;
                }

                // The transform methods get true for a real edit and false for a preview.
                bool previewState = !asPreview;
                try
                {
                    // editObject is cast to the interface that matches the mode. An object that
                    // lacks that interface gives a null reference, which is caught below and
                    // counts as a failure.
                    if (translate)
                    {
                        (editObject as ITranslate).Translate(TranslateItemUserControl.TranslateVector.X, TranslateItemUserControl.TranslateVector.Y,
                            TranslateItemUserControl.TranslateVector.Z, previewState);
                        msg1 = editObject.Name;
                    }
                    else if (scale)
                    {
                        Point3D pt = ScaleItemUserControl.SelectedPoint;
                        (editObject as IScale).Scale(pt, ScaleItemUserControl.ScaleVector.X, ScaleItemUserControl.ScaleVector.Y, ScaleItemUserControl.ScaleVector.Z, previewState);
                        msg1 = editObject.Name;
                    }
                    else if (rotate)
                    {
                        (editObject as IRotate).Rotate(RotateItemUserControl.RotationAngle, RotateItemUserControl.RotationAxis, RotateItemUserControl.FixedPoint, previewState);
                        msg1 = editObject.Name;
                    }
                }
                catch (Exception)
                {
                    actionSuccessful = false;
                    msg1 = editObject.Name;
                }
            }
            else
            {
                actionSuccessful = false;
                msg1 = editObject.Name;
            }

            // Previews return before any feedback, selection change or redraw, so the checks for a
            // preview stay silent.
            if (asPreview)
                return actionSuccessful;

            // After a successful copy, the new object is selected in the list, but only when
            // exactly one item was selected. The message becomes, for example, "copied and
            // translated.".
            if (actionSuccessful && copy)
            {
                if (listBoxEditItem.SelectedItems.Count == 1)
                    listBoxEditItem.SelectedItem = editObject;

                msg2 = "copied and " + msg2;

            }



            var msg = "";
            if (actionSuccessful)
            {
                imageEditItemFeeback.Visibility = Visibility.Visible;
                // For an object named "Pump A" that was translated, this gives "Pump A
                // successfully translated.".
                msg = String.Format("{0} successfully {1}", msg1, msg2);
                textBlockEditItemFeedback.Text = msg;
                (LayoutRoot.Resources["itemEditedConfirmationStoryboard"] as Storyboard).Begin();

                // Only a success forces a viewport redraw; a failure leaves the scene as drawn.
                EyeshotViewport.Invalidate();
            }
            else
            {
                imageEditItemFeebackFail.Visibility = Visibility.Visible;
                msg = String.Format("{0} was unsuccessfully {1}  Please check input values.", msg1, msg2);
                textBlockEditItemFeedback.Text = msg;
                (LayoutRoot.Resources["itemEditedFailedStoryboard"] as Storyboard).Begin();
            }

            return actionSuccessful;
        }



        internal void ShowProjectInfoWindow()
        {
            ProjectInfoWindow pinfo = new ProjectInfoWindow();
            pinfo.Show();
        }


        /// <summary>
        /// The param argument is ignored; the optional signature lets this be used as a command
        /// action.
        /// </summary>
        private void ExitApplication(object param = null) { InsightApp.Current.Quit(); }

        internal void ClearVertices()
        {
            EyeshotViewport.ClearAllVertices();
        }

        /// <summary>
        /// Returns true only if the user clicks OK. Cancel is the default result, so closing the
        /// box counts as No.
        /// </summary>
        private bool CheckRemoveAll(string str)
        {
            return MessageBox.Show("This will remove all " + str
               + " from the current project. Continue?", "Remove All warning",
               MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, Decision.Cancel) ==
               Decision.OK;
        }

        /// <summary>
        /// Sets every project geometry to the project-default colour method. Geometry that already
        /// uses it is left alone, so only the ones that differ are assigned. The three handlers
        /// below do the same for the Geometry, Layer and Entity methods.
        /// </summary>
        private void SetAllGeometryColorMethodToProjectDefault(object sender, RoutedEventArgs e)
        {
            foreach (Insight.Geometry.Geometry geom in Project.Current.Geometry)
            {
                if (geom.ColorMethod != GeometryColorMethod.ProjectDefault)
                    geom.ColorMethod = GeometryColorMethod.ProjectDefault;
            }
        }

        private void SetAllGeometryColorMethodToGeometry(object sender, RoutedEventArgs e)
        {
            foreach (Insight.Geometry.Geometry geom in Project.Current.Geometry)
            {
                if (geom.ColorMethod != GeometryColorMethod.Geometry)
                    geom.ColorMethod = GeometryColorMethod.Geometry;
            }
        }

        private void SetAllGeometryColorMethodToLayer(object sender, RoutedEventArgs e)
        {
            foreach (Insight.Geometry.Geometry geom in Project.Current.Geometry)
            {
                if (geom.ColorMethod != GeometryColorMethod.Layer)
                    geom.ColorMethod = GeometryColorMethod.Layer;
            }
        }

        private void SetAllGeometryColorMethodToEntity(object sender, RoutedEventArgs e)
        {
            foreach (Insight.Geometry.Geometry geom in Project.Current.Geometry)
            {
                if (geom.ColorMethod != GeometryColorMethod.Entity)
                    geom.ColorMethod = GeometryColorMethod.Entity;
            }
        }

        /// <summary>
        /// Before switching to geometry creation, a geometry project already in the project is
        /// reset, because the project mode changes. The item type is set through the tab's
        /// AddItemViewModel, not the combo box, and the geometry form is then moved to its step 1.
        /// </summary>
        private void OpenCreateGeometry(object sender, RoutedEventArgs e)
        {
            // Reset everything first since the project mode will be changed
            if (Project.Current.GeometryProject != null && Project.Current.GeometryProject.Geometry.InProject)
                Project.Current.GeometryProject.ResetProject();

            tabItemAddItem.IsSelected = true;
            (tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Geometry;

            addGeometryUserControl.Select(1);
        }

        /// <summary>
        /// Marking the ContextMenuOpening event handled stops WPF from opening the viewport's
        /// context menu.
        /// </summary>
        private void EyeshotContextMenu_Opening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Pick tools are turned off first so no tool stays active over a form that is being
        /// cleared. Then each add form is reset to its empty state.
        /// </summary>
        internal void ResetUserControls()
        {
            DeactivateAllPickTools();

            addLocationUserControl.Reset();
            addFireAndGasZoneUserControl.Reset();
            addSubzoneUserControl.Reset();
            addNullzoneUserControl.Reset();
            addRiskGradeUserControl.Reset();
            addFlameDetectorUserControl.Reset();
            addFlameDetectorModelUserControl.Reset();
            addPointGasDetectorUserControl.Reset();
            addLineGasDetectorUserControl.Reset();
            addAcousticLeakDetectorUserControl.Reset();
            addContourUserControl.Reset();
            addIsovolumeUserControl.Reset();
            addTargetUserControl.Reset();
        }

        /// <summary>
        /// Turns off pick tools in the project manager, the sub-zone equipment picker (only if
        /// active) and the viewport.
        /// </summary>
        internal void DeactivateAllPickTools()
        {
            manageProjectUC.DeactiveAllPickTools();

            if (addSubzoneUserControl.equipmentPicker.IsActive)
                addSubzoneUserControl.equipmentPicker.Deactivate();

            EyeshotViewport.ResetAllPickTools();
        }

        /// <summary>
        /// Walks up the visual tree from current, the element itself included, and returns the
        /// first element of type T. It returns null when the root is reached without a match.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current)
                where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        private void ToggleProjection(object obj)
        {
            RenderingViewModel.ToggleProjection();
        }

        /// <summary>
        /// Sends the Add click to the Add method for the item type in the combo box; the combo box
        /// must have a selection for the cast. Zone, sub-zone, null zone, contour, isovolume and
        /// target adds also get the preview flag. A type not listed leaves aok true and an empty
        /// message, so it takes the success path.
        /// </summary>
        private void buttonAddItemAdd_Click(object sender, RoutedEventArgs e)
        {
            var msg = "";
            bool aok = true;
            bool preview = checkBoxAddItemPreview.IsChecked == true;

            switch ((AddItemViewModel.AddItemType)comboBoxSelectItem.SelectedValue)
            {
                case AddItemViewModel.AddItemType.Location:
                    aok = AddLocation(out msg);
                    break;
                case AddItemViewModel.AddItemType.RiskGrade:
                    aok = AddRiskGrade(out msg);
                    break;
                case AddItemViewModel.AddItemType.Group:
                    aok = AddGroup(out msg);
                    break;
                case AddItemViewModel.AddItemType.Zone:
                    aok = AddZone(preview, out msg);
                    break;
                case AddItemViewModel.AddItemType.Subzone:
                    aok = AddSubZone(preview, out msg);
                    break;
                case AddItemViewModel.AddItemType.Nullzone:
                    aok = AddNullZone(preview, out msg);
                    break;
                case AddItemViewModel.AddItemType.FlameDetector:
                    aok = AddFlameDetector(out msg);
                    break;
                case AddItemViewModel.AddItemType.FlameDetectorModel:
                    aok = AddFlameDetectorModel(out msg);
                    break;
                case AddItemViewModel.AddItemType.PointGasDetector:
                    aok = AddPointGasDetector(out msg);
                    break;
                case AddItemViewModel.AddItemType.LineGasDetector:
                    aok = AddOpenPathGasDetector(out msg);
                    break;
                case AddItemViewModel.AddItemType.AcousticLeakDetector:
                    aok = AddAcousticLeakGasDetector(out msg);
                    break;
                case AddItemViewModel.AddItemType.Contour:
                    aok = AddContour(preview, out msg);
                    break;
                case AddItemViewModel.AddItemType.Isovolume:
                    aok = AddIsovolume(preview, out msg);
                    break;
                case AddItemViewModel.AddItemType.Target:
                    aok = AddTarget(preview, out msg);
                    break;
            }


            // The feedback text is set in every case, even when it is empty.
            textBlockAddItemFeedback.Text = msg;

            if (aok)
            {
                // After a success the preview is cleared twice over: the check box is unchecked
                // and the preview layer is emptied. Then the success animation plays and the
                // project announces that its display objects changed.
                checkBoxAddItemPreview.IsChecked = false;
                EyeshotViewport.Layers.Empty(EyeshotViewport.Layers.IndexOf(EyeshotViewport.PreviewLayer));

                imageAddItemFeeback.Visibility = Visibility.Visible;
                (LayoutRoot.Resources["itemAddedConfirmationStoryboard"] as Storyboard).Begin();

                Project.Current.NotifyDisplayObjectsChanged(true);
            }
            else
            {
                // A failure with an empty message plays no failure animation, so a step that
                // quietly declined gives no visual feedback.
                if (msg != "")
                {
                    imageAddItemFeebackFail.Visibility = Visibility.Visible;
                    (LayoutRoot.Resources["itemAddedFailedStoryboard"] as Storyboard).Begin();
                }
            }
        }

        /// <summary>
        /// Clears any add preview and goes back to the project items tab.
        /// </summary>
        private void buttonAddItemCancel_Click(object sender, RoutedEventArgs e)
        {
            checkBoxAddItemPreview.IsChecked = false;
            tabItemProjectItems.IsSelected = true;
        }

        private void buttonAddItem_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.Focus();
        }

        /// <summary>
        /// Hides the current preview and then draws it again, so the preview follows the latest
        /// form inputs.
        /// </summary>
        internal void buttonUpdatePreview_Click(object sender, RoutedEventArgs e)
        {
            ShowPreview(false, (AddItemViewModel.AddItemType)comboBoxSelectItem.SelectedValue);
            ShowPreview(true, (AddItemViewModel.AddItemType)comboBoxSelectItem.SelectedValue);
        }

        private List<IAnalysisObject> GetSelectedAnalysisObjects()
        {
            return (tabItemEditItem.DataContext as EditItemViewModel).SelectedObjectsToEdit;
        }

        /// <summary>
        /// Removes the edit preview of every selected object, then draws new previews one by one.
        /// It stops at the first object whose preview fails, so later objects are not previewed.
        /// </summary>
        private void buttonUpdateEditPreview_Click(object sender, RoutedEventArgs e)
        {
            var items = GetSelectedAnalysisObjects();

            items.ForEach((obj) => ShowEditPreview(obj, false));

            foreach (var item in items)
            {
                if (!ShowEditPreview(item, true))
                    break;
            }
        }

        private void buttonSaveCamera_Click(object sender, RoutedEventArgs e)
        {
            NewCameraWindow cameraWindow = new NewCameraWindow();
            cameraWindow.Show();
        }

        private void buttonExportCamera_Click(object sender, RoutedEventArgs e)
        {
            // With no saved camera selected, a new unnamed ViewCamera is built from the live
            // viewport camera and exported.
            var cam = Project.Current.SelectedCamera != null ? Project.Current.SelectedCamera : new ViewCamera(AppViewModel.Viewport.Camera, "", true);
            cam.Export();
        }

        private void buttonImportCamera_Click(object sender, RoutedEventArgs e)
        {
            ViewCamera.Import(true);
        }

        /// <summary>
        /// Deletes the selected camera only if it is deletable and the user answers Yes; No is the
        /// default. The CameraList change is raised with Project.Current as the sender. Preset
        /// cameras and an empty selection each get their own message.
        /// </summary>
        private void buttonDeleteCamera_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.SelectedCamera != null)
            {
                if (Project.Current.SelectedCamera.CanDelete)
                {
                    if (MessageBox.Show("This action will delete camera '" + Project.Current.SelectedCamera.Name + "'. Proceed?",
                        "Camera Delete warning", MessageBoxButton.YesNo, MessageBoxImage.Question, Decision.No) == MessageBoxResult.Yes)
                    {
                        Project.Current.CameraList.Remove(Project.Current.SelectedCamera);
                        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, Project.Current, "CameraList");
                    }
                }
                else
                {
                    MessageBox.Show("This camera cannot be deleted as it is a preset camera.", "Camera Delete warning",
                        MessageBoxButton.OK, MessageBoxImage.Hand, Decision.No);
                }
            }
            else
                MessageBox.Show("To delete a camera, please select one from the camera drop-down box.", "Delete Camera",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void buttonDetectorDatabase_Click(object sender, RoutedEventArgs e)
        {
            ShowModelDatabaseTable();
        }

        /// <summary>
        /// Runs EditItem on each selected object in turn. Each call sets the shared feedback text,
        /// so the last object's result is what stays on screen. Unchecking the preview box and
        /// emptying the preview layer then removes the preview drawings.
        /// </summary>
        private void buttonEditItemEdit_Click(object sender, RoutedEventArgs e)
        {
            GetSelectedAnalysisObjects().ForEach((a) => EditItem(a));
            checkBoxEditItemPreview.IsChecked = false;
            EyeshotViewport.Layers.Empty(EyeshotViewport.Layers.IndexOf(EyeshotViewport.PreviewLayer));
        }

        /// <summary>
        /// Each drop-down button is a toggle. The Closed handler unchecks it when its popup is
        /// dismissed, so the button's state matches the popup. The popup handlers below follow the
        /// same pattern.
        /// </summary>
        private void buttonReports_Click(object sender, RoutedEventArgs e)
        {
            popupReports.IsOpen = true;
            popupReports.Closed += delegate (object senderClosed, EventArgs eClosed) { buttonReports.IsChecked = false; };
        }

        private void buttonPickTool_Click(object sender, RoutedEventArgs e)
        {
            popupPickTool.IsOpen = true;
            popupPickTool.Closed += delegate (object senderClosed, EventArgs eClosed) { buttonPickTool.IsChecked = false; };
        }

        private void buttonDetectorContributions_Click(object sender, RoutedEventArgs e)
        {
            popupDetectorContributions.IsOpen = true;
            popupDetectorContributions.Closed += delegate (object senderClosed, EventArgs eClosed) { buttonDetectorContributions.IsChecked = false; };
        }

        private void buttonDetectorRankings_Click(object sender, RoutedEventArgs e)
        {
            popupDetectorRankings.IsOpen = true;
            popupDetectorRankings.Closed += delegate (object senderClosed, EventArgs eClosed) { buttonDetectorRankings.IsChecked = false; };
        }

        private void buttonOptimize_Click(object sender, RoutedEventArgs e)
        {
            popupOptimize.IsOpen = true;
            // The button that is unchecked here is buttonDetectorOptimize, which differs from the
            // handler's name.
            popupOptimize.Closed += delegate (object senderClosed, EventArgs eClosed) { buttonDetectorOptimize.IsChecked = false; };
        }

        private void buttonDropDownAddItem_Click(object sender, RoutedEventArgs e)
        {
            popupAddItem.IsOpen = true;
            popupAddItem.Closed += delegate (object senderClosed, EventArgs eClosed) { buttonAddItem.IsChecked = false; };
        }

        private void buttonTasks_Click(object sender, RoutedEventArgs e)
        {
            popupTasks.IsOpen = true;
            popupTasks.Closed += delegate (object senderClosed, EventArgs eClosed) { buttonTasks.IsChecked = false; };
        }

        /// <summary>
        /// If a click leaves the check box in its third, null state, it is forced to unchecked, so
        /// clicks only switch between checked and unchecked. The viewport is redrawn only when the
        /// box has a definite value after the click.
        /// </summary>
        private void checkBoxGeometry_Click(object sender, RoutedEventArgs e)
        {
            var c = e.Source as System.Windows.Controls.CheckBox;

            if (!c.IsChecked.HasValue)
                c.IsChecked = false;
            else
                EyeshotViewport.Invalidate();
        }

        private void checkBoxGeometryLayer_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.Invalidate();
        }

        /// <summary>
        /// Shows the edit preview for each selected object, stopping at the first one that fails.
        /// </summary>
        private void checkBoxEditItemPreview_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var so in GetSelectedAnalysisObjects())
            {
                if (!ShowEditPreview(so, true))
                    break;
            }
        }

        /// <summary>
        /// Removes the edit preview of all selected objects, with no early stop.
        /// </summary>
        private void checkBoxEditItemPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedAnalysisObjects().ForEach((obj) => ShowEditPreview(obj, false));
        }

        /// <summary>
        /// Both add-preview handlers pass the type in the combo box, so the preview matches the
        /// form on screen.
        /// </summary>
        private void checkBoxAddItemPreview_Checked(object sender, RoutedEventArgs e)
        {
            ShowPreview(true, (AddItemViewModel.AddItemType)comboBoxSelectItem.SelectedValue);
        }

        private void checkBoxAddItemPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            ShowPreview(false, (AddItemViewModel.AddItemType)comboBoxSelectItem.SelectedValue);
        }

        /// <summary>
        /// The near and far clip planes are adjusted after the projection changes and before the
        /// redraw, so the scene is clipped for the new projection.
        /// </summary>
        private void menuItemProjectionOrthogrphic_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.Camera.ProjectionMode = projectionType.Orthographic;
            EyeshotViewport.AdjustNearAndFarPlanes();
            EyeshotViewport.Invalidate();
        }

        private void menuItemProjectionPerspective_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.Camera.ProjectionMode = projectionType.Perspective;
            EyeshotViewport.AdjustNearAndFarPlanes();
            EyeshotViewport.Invalidate();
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
            // ShowDialog makes the clipboard window modal, so the main window waits until it
            // closes.
            CopyToClipboardWindow copy = new CopyToClipboardWindow();
            copy.ShowDialog();
        }

        private void menuItemSaveImage_Click(object sender, RoutedEventArgs e)
        {
            // FilterIndex is 1-based and matches the order in Filter. The dialog opens on index 2,
            // PNG.
            var d = new Microsoft.Win32.SaveFileDialog()
            {
                DefaultExt = "png",
                Title = "Save Image File",
                Filter = "Bitmap (*.bmp)|*.bmp|Portable Network Graphics (*.png)|*.png|Windows metafile (*.wmf)|*.wmf|Enhanced Windows Metafile (*.emf)|*.emf",
                FilterIndex = 2,
                RestoreDirectory = true,
            };

            if (d.ShowDialog() == true)
            {
                // Each format saves the viewport at scale 1. Only PNG passes true as the last
                // argument. An index outside 1 to 4 returns without saving.
                switch (d.FilterIndex)
                {
                    default: return;
                    case 1:
                        EyeshotViewport.WriteToFileRaster(1, d.FileName, System.Drawing.Imaging.ImageFormat.Bmp, true, false);
                        break;
                    case 2:
                        EyeshotViewport.WriteToFileRaster(1, d.FileName, System.Drawing.Imaging.ImageFormat.Png, true, true);
                        break;
                    case 3:
                        EyeshotViewport.WriteToFileRaster(1, d.FileName, System.Drawing.Imaging.ImageFormat.Wmf, true, false);
                        break;
                    case 4:
                        EyeshotViewport.WriteToFileRaster(1, d.FileName, System.Drawing.Imaging.ImageFormat.Emf, true, false);
                        break;
                }
            }
        }

        private void menuItemZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Zooms the viewport in by a fixed step of 50 per click.
            EyeshotViewport.ZoomIn(50);
        }
    }
}
