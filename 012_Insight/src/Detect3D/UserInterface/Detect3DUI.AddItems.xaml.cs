/*
 * Commits the item being edited in each add-item user control to the current project, and also
 * holds a few menu, button and key handlers. Each Add method takes the control's working object,
 * validates it, adds it to the right project or zone collection, and hides its preview label. The
 * method then regenerates it either in the background or at once, depending on the project's
 * UpdateSetting, and expands the matching tree node. Most Add methods then call
 * CreateNewDataContext so the control starts on a fresh object. Each returns true on success and
 * reports a message through the out feedbackString.
 */
using Detect3D;
using Detect3D.AutoUpdating;
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Insight;
using Insight.Maths;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Policy;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Detect3D.UserInterface
{
	/// <summary>
	/// Interaction logic for Detect3DUI.xaml
	/// </summary>
	public partial class Detect3DUI : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Checks the zone in a fixed order: it must exist, be unlocked, accept the extra null-zone
		/// volume, and not be split by the new null zone. Each failed check shows a dialog and
		/// returns false with an empty feedbackString. The visibility argument becomes the null
		/// zone's Visible flag once it is added.
		/// </summary>
		private bool AddNullZone(bool visibility, out string feedbackString)
		{
			feedbackString = "";
			NullZone nullZone = addNullzoneUserControl.NullZone;
			if (nullZone.Zone == null)
			{
				InsightApp.IssueInfo("A Zone must be defined before a null-zone can be added to the project.\n\nTo add a Zone, go to Project Menu > Add Items > Zone.", "Zone Required");
				return false;
			}

			if (nullZone.Zone.Locked)
			{
				InsightApp.IssueInfo("There must be unlocked Zones before a null-zone can be added to the project.\n\nTo unlock a Zone, right-click on the Zone and select Unlock.", "Zone Required");
				return false;
			}
			if (!nullZone.Zone.AcceptNewNullZone(nullZone))
			{
				InsightApp.IssueInfo("The volume of this null zone is too large, and it cannot be added to the zone.\n\nThe total volume of null zones is limited to 30% of the zone volume.\n\nTo continue, reduce the size of the null zone.", "Null Zone Volume");
				return false;
			}
			if (nullZone.Zone.NullZoneSplitsZone(nullZone,null))
			{
				InsightApp.IssueInfo("The null zone is invalid because it splits the zone.\n\nTo continue, change the limits of the size of the null zone.", "Null Zone Volume");
				return false;
			}
			// Zero volume is checked only after validation passes. That failure returns false with
			// an empty feedbackString and shows a dialog instead.
			if (Insight.Validation.Validate(nullZone))
			{
				if (nullZone.Volume == 0)
				{
					InsightApp.IssueInfo("The null-zone has zero volume.\n\nTo continue, increase the size of the null zone.", "Null-zone volume warning");
					return false;
				}
				nullZone.PreviewLabel.Visible = false;
				// The null zone is added before RegenCompositeCollection so that the rebuilt
				// composite collection includes it.
				nullZone.Zone.Nullzones.Add(nullZone);
				nullZone.Zone.RegenCompositeCollection();

				feedbackString = "Null-zone '" + nullZone.Name + "' successfully added to project items.";				
				// The control gets a new data context here, but the rest of the method uses the
				// local nullZone reference, so it keeps working on the committed object.
				addNullzoneUserControl.CreateNewDataContext();						

				//regenerate the entity collection to make sure it is up to date
				nullZone.Entities = nullZone.GenerateEntities(nullZone.EntityColor);
				nullZone.Visible = visibility;
				
				// The zone is marked stale and forced into a full update because adding a null
				// zone changes it. In Automatic mode the whole zone regenerates in the background;
				// otherwise only the null zone itself is regenerated here.
				nullZone.Zone.IsUpToDate = false;
				nullZone.Zone.ForceFullUpdate = true;

				if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
				{				
					nullZone.Zone.FullRegenInBackground(null);
				}
				else
				{
					nullZone.Regen();
				}
				// Expands the Zones tree node so the new null zone shows up under it.
				treeViewItemZones.IsExpanded = true;
				return true;
			}

			else
			{
				feedbackString = "Null-zone '" + nullZone.Name + "' could not be added to project items. Please check input values.";
				return false;
			}
		}

		/// <summary>
		/// The local is named gasDetector but holds the control's FlameDetector. Validation failure
		/// returns false with a message and leaves the project unchanged.
		/// </summary>
		private bool AddFlameDetector(out string feedbackString)
		{
			feedbackString = "";
			FlameDetector gasDetector = addFlameDetectorUserControl.FlameDetector;

			if (Insight.Validation.Validate(addFlameDetectorUserControl.FlameDetector))
			{
				gasDetector.PreviewLabel.Visible = false;
				Project.Current.FireProject.FlameDetectors.Add(gasDetector);
				addFlameDetectorUserControl.CreateNewDataContext();
				feedbackString = "Flame Detector '" + gasDetector.Name + "' successfully added to project items.";
				treeViewItemFlameDetectors.IsExpanded = true;				

				// The detector is always shown, while its field of view appears only if the
				// application setting AutoShowFOV is on.
				gasDetector.visible = true;
				gasDetector.fovVisible = Detect3DAppSetup.Singleton.AutoShowFOV;

				// In Automatic mode the detector regenerates in the background. Otherwise the
				// field-of-view rays are rebuilt on this thread and the flame-detector change
				// notice is raised, which happens only in this branch.
				if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
				{					
					gasDetector.RegenInBackground(true);
				}
				else
				{
					//ensure that the physical coordinates of the field of view rays are regenerated
					gasDetector.Multiplier = Project.Current.MaxFOVMultiplier();
					// A new RayMesh is built first, so each ray is scaled exactly once. For
					// example, a ray with R = 1 and a Multiplier of 2 ends with R = 2, and its
					// Cartesian coordinates are then recomputed from the scaled radius.
					gasDetector.RayMesh = new RayMesh(gasDetector);

					gasDetector.RayMesh.Rays.ForEach(r =>
					{
						r.R = r.R * gasDetector.Multiplier;
						r.CalcCartesianCoordinates(gasDetector);
					});

					gasDetector.RefreshEntities();
					Project.Current.FireProject.NotifyFlameDetectorsChanged(null);
				}
				// Runs in both update modes, after the detector is already in the project's
				// collection.
				gasDetector.AddToUnstartedOptimizations();

				// Usage is recorded against the model only when it is in the manufacturers
				// database. User-defined models are recorded under a generic label with no model
				// attached.
				if (gasDetector.Model.IsInManufacturersDatabase)
				{
					Detect3DAppSetup.Singleton.RecordFOVUsage("DETECTOR ADDED", gasDetector.Model);
				}
				else
				{
					Detect3DAppSetup.Singleton.RecordFOVUsage("DETECTOR ADDED USER");
				}

				return true;
			}
			else
			{				
				feedbackString = "Flame Detector '" + addFlameDetectorUserControl.FlameDetector.Name + "' could not be added to project items. Please check input values.";
				return false;
			}
		}

		/// <summary>
		/// A model counts as a duplicate when an existing model in the combined database has both
		/// the same Name and the same Description. The loop keeps going after a match, and the OR
		/// holds the flag true once it is set.
		/// </summary>
		private bool AddFlameDetectorModel(out string feedbackString)
		{
			feedbackString = "";

			bool duplicateC = false;
			foreach(FlameDetectorModel item in Project.Current.FireProject.CombinedDatabase.Models)
			{
				duplicateC = duplicateC || (item.Name == addFlameDetectorModelUserControl.FlameDetectorModel.Name && item.Description == addFlameDetectorModelUserControl.FlameDetectorModel.Description);
			}

			if (duplicateC)
			{
				MessageBox.Show("A flame detector of the same Manufacturer, Model and Description has already been defined in this project. Please change the Manufacturer, Model or Description.", "Duplicate Flame Detector Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				return false;
			}

			else if (Insight.Validation.Validate(addFlameDetectorModelUserControl.FlameDetectorModel))
			{
				// The new model is marked as a favorite, without asking the user, before it goes
				// into the user database.
				addFlameDetectorModelUserControl.FlameDetectorModel.SetFavoriteWithoutConfirmation(true);
				Project.Current.FireProject.AddToUserDatabase(addFlameDetectorModelUserControl.FlameDetectorModel);
				feedbackString = "Flame Detector Model '" + addFlameDetectorModelUserControl.FlameDetectorModel.Name + "' successfully added to project items.";				
				addFlameDetectorModelUserControl.CreateNewDataContext();
				return true;
			}
			else
			{
				feedbackString = "Flame Detector Model '" + addFlameDetectorModelUserControl.FlameDetectorModel.Name + "' could not be added to project items. Please check input values.";
				return false;
			}
		}
		/// <summary>
		/// Adds the control's point gas detector and then lays out an ArrayNi × ArrayNj grid of
		/// copies. The change notice is raised once, after every copy has been added.
		/// </summary>
		private bool AddPointGasDetector(out string feedbackString)
		{
			feedbackString = "";
			PointGasDetector gasDetector = addPointGasDetectorUserControl.PointGasDetector;
			if (Insight.Validation.Validate(addPointGasDetectorUserControl.PointGasDetector))
			{
				gasDetector.PreviewLabel.Visible = false;
				Project.Current.GasProject.PointGasDetectors.Add(gasDetector);
				treeViewItemPointGasDetectors.IsExpanded = true;				

				gasDetector.visible = true;
				gasDetector.fovVisible = Detect3DAppSetup.Singleton.AutoShowFOV;

				//regenerate the entites for the gas detector to make sure they are up to date
				gasDetector.GenerateAllEntities(gasDetector.EntityColor);

				if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
				{					
					gasDetector.RegenWithoutProjectNotifyInBackground();
				}
				else
				{
					gasDetector.RefreshEntities();
				}
					

				string initialName = gasDetector.Name;
				// Copies are renamed only when the original name ends in digits.
				bool incrementName = Insight.Common.Utilities.StringHasNumbersAtEnd(initialName);

				// The cell where j * ArrayNi + i is 0 is the original detector itself, so it is
				// skipped. With ArrayNi = 3 and ArrayNj = 2 there are 6 cells and 5 new detectors.
				// Each copy is offset from Origin by i spacings in X and j spacings in Y, keeps
				// Origin's Z, and takes the unit of ArraySpacing.
				for (int j = 0; j < gasDetector.ArrayNj; j++)
				{
					for (int i = 0; i < gasDetector.ArrayNi; i++)
					{
						if (j * gasDetector.ArrayNi + i > 0)
						{							
							PointGasDetector newDetector = new PointGasDetector(new LengthPoint3D(gasDetector.Origin.X + i * gasDetector.ArraySpacing.Value, gasDetector.Origin.Y + j * gasDetector.ArraySpacing.Value, gasDetector.Origin.Z, gasDetector.ArraySpacing.Unit, 2), gasDetector.GasDetectorType, null);
							Project.Current.GasProject.PointGasDetectors.Add(newDetector);														

							newDetector.fovVisible = Detect3DAppSetup.Singleton.AutoShowFOV;
							newDetector.Visible = true;														

							// Copies are not regenerated here. They are flagged up to date only in
							// Automatic mode and left stale otherwise.
							newDetector.IsUpToDate = Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic;

							if (incrementName)
							{
								// Each copy is named from the last name used, and initialName
								// moves forward only when the increment actually changed the
								// string. So successive copies get successive names, and a copy
								// whose increment changes nothing keeps its constructor-given
								// name.
								string finalName = Insight.Common.Utilities.AutoIncrementNumberedString(initialName);
								if (finalName != initialName)
								{
									newDetector.Name = finalName;
									initialName = finalName;
								}
							}
						}
					}
				}

				// The committed detector goes back to a 1×1 array after its copies exist as
				// separate detectors.
				gasDetector.ArrayNi = 1;
				gasDetector.ArrayNj = 1;

				addPointGasDetectorUserControl.CreateNewDataContext();

				// After the reset, the fresh detector in the control gets the name after the last
				// one used, so the next addition carries on the sequence.
				if (incrementName)
				{
					string finalName = Insight.Common.Utilities.AutoIncrementNumberedString(initialName);
					if (finalName != initialName)
					{
						addPointGasDetectorUserControl.PointGasDetector.Name = finalName;
					}
				}

				feedbackString = "Gas Detector '" + gasDetector.Name + "' successfully added to project items.";
				Project.Current.GasProject.NotifyGasDetectorsChanged(null);
				return true;
			}
			else
			{
				feedbackString = "Gas Detector '" + gasDetector.Name + "' could not be added to project items. Please check input values.";				
				return false;
			}
		}

		/// <summary>
		/// Follows the same steps as the point gas detector but without array copies, and the
		/// gas-detector change notice is raised in both update modes.
		/// </summary>
		private bool AddAcousticLeakGasDetector(out string feedbackString)
		{
			feedbackString = "";
			AcousticLeakDetector gasDetector = addAcousticLeakDetectorUserControl.AcousticDetector;
			if (Insight.Validation.Validate(addAcousticLeakDetectorUserControl.AcousticDetector))
			{
				gasDetector.PreviewLabel.Visible = false;
				Project.Current.GasProject.AcousticDetectors.Add(gasDetector);
				treeViewItemAcousticLeakDetectors.IsExpanded = true;						

				gasDetector.visible = true;
				gasDetector.fovVisible = Detect3DAppSetup.Singleton.AutoShowFOV;

				//regenerate the entites for the gas detector to make sure they are up to date
				gasDetector.GenerateAllEntities(gasDetector.EntityColor);

				if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
				{					
					gasDetector.RegenWithoutProjectNotifyInBackground();
				}
				else
				{
					gasDetector.RefreshEntities();
				}

				addAcousticLeakDetectorUserControl.CreateNewDataContext();
				feedbackString = "Acoustic Leak Detector '" + gasDetector.Name + "' successfully added to project items.";
				Project.Current.GasProject.NotifyGasDetectorsChanged(null);
				return true;
			}
			else
			{
				feedbackString = "Acoustic Leak Detector '" + gasDetector.Name + "' could not be added to project items. Please check input values.";				
				return false;
			}
		}
		/// <summary>
		/// Unlike the point and acoustic methods, the gas-detector change notice here is raised
		/// only in the manual branch. The Automatic branch relies on RegenInBackground(true)
		/// instead.
		/// </summary>
		private bool AddOpenPathGasDetector(out string feedbackString)
		{
			feedbackString = "";
			LineGasDetector gasDetector = addLineGasDetectorUserControl.LineGasDetector;

			if (Insight.Validation.Validate(addLineGasDetectorUserControl.LineGasDetector))
			{
				gasDetector.PreviewLabel.Visible = false;
				Project.Current.GasProject.LineGasDetectors.Add(gasDetector);
				// A fresh data context is made right after the detector is added. Later lines use
				// the local gasDetector, not the control's property.
				addLineGasDetectorUserControl.CreateNewDataContext();
				feedbackString = "Gas Detector '" + gasDetector.Name + "' successfully added to project items.";
				treeViewItemLineGasDetectors.IsExpanded = true;						

				gasDetector.visible = true;
				gasDetector.fovVisible = Detect3DAppSetup.Singleton.AutoShowFOV;

				//regenerate the entites for the gas detector to make sure they are up to date
				gasDetector.GenerateAllEntities(gasDetector.EntityColor);

				if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
				{					
					gasDetector.RegenInBackground(true);
				}
				else
				{
					gasDetector.RefreshEntities();					
					Project.Current.GasProject.NotifyGasDetectorsChanged(null);
				}					

				return true;
			}

			else
			{				
				feedbackString = "Gas Detector '" + gasDetector.Name + "' could not be added to project items. Please check input values.";
				return false;
			}
		}

		/// <summary>
		/// A contour needs a selected zone and a plane within that zone's limits. Each failure
		/// shows a dialog and returns false with an empty feedbackString.
		/// </summary>
		private bool AddContour(bool visibility, out string feedbackString)
		{
			Contour contour = addContourUserControl.Contour;
			if (contour.CommonZone == null)
			{
				MessageBox.Show("A zone has not been selected for this contour. Please select one from the drop-down box. If no zones have been defined, go to Project > Add Item > Zone", "Zone Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				feedbackString = "";
				return false;
			}

			if (!contour.WithinLimits)
			{
				MessageBox.Show("The contour plane is outside the bounds of the zone. Please use the Preview feature to check the placement of the contour before adding the item.", "Contour Bounds Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				feedbackString = "";
				return false;
			}

			feedbackString = "";
			if (Insight.Validation.Validate(contour))
			{
				// A FireZone sends the contour to the fire project, and any other zone type sends
				// it to the gas project. The same flag later chooses which tree node to expand.
				var fireMapping = contour.CommonZone is FireZone;
				if (fireMapping)
				{
					Detect3D.Project.Current.FireProject.Contours.Add(contour);
				}
				else
				{
					Detect3D.Project.Current.GasProject.Contours.Add(contour);
				}
				contour.PreviewLabel.Visible = false;
				contour.Opacity = Detect3DAppSetup.Singleton.DefaultOpacity;
				feedbackString = "Contour '" + addContourUserControl.Contour.Name + "' successfully added to project items.";

				// When visibility is true, the existing entities are kept and moved to the
				// contour's layer. The contour stays up to date only if it and its zone both were.
				// Otherwise the contour regenerates in the background in Automatic mode, or in
				// manual mode gets a quad entity that is pushed to the viewport and redrawn.
				if (visibility)
				{
					contour.IsUpToDate = contour.IsUpToDate && contour.CommonZone.IsUpToDate;
					foreach (InsightMesh item in contour.Entities)
					{
						item.LayerIndex = EyeshotViewport.Layers.IndexOf(contour.Layer);
					}
				}
				else if (Detect3D.Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
				{
					contour.RegenInBackground(true);
				}
				else
				{
					contour.AddQuadEntity();
					EyeshotViewport.AddRemoveEntities<InsightMesh>(contour.Entities, contour.Layer, true);
					EyeshotViewport.Invalidate();
				}

				// The legend maximum is only ever raised. For example, a maximum of 3 and an
				// UpperVisibility of 5 gives 5, and a maximum of 5 with 3 stays 5.
				Detect3D.Project.Current.ProjectSettings.LegendMaxVisibility = Math.Max(Detect3D.Project.Current.ProjectSettings.LegendMaxVisibility, contour.UpperVisibility);
				Detect3D.Project.Current.ProjectSettings.LegendVisible = true;

				if (fireMapping)
				{
					treeViewItemContoursFireMapping.IsExpanded = true;
				}
				else
				{
					treeViewItemContoursGasMapping.IsExpanded = true;
				}
				addContourUserControl.CreateNewDataContext();
				return true;
			}
			else
			{
				feedbackString = "Contour '" + addContourUserControl.Contour.Name + "' could not be added to project items. Please check input values.";				
				return false;
			}
		}
		/// <summary>
		/// Same flow as AddContour, except there is no plane-limits check and the preview label is
		/// left as it is.
		/// </summary>
		private bool AddIsovolume(bool visibility, out string feedbackString)
		{
			feedbackString = "";
			Isovolume iso = addIsovolumeUserControl.Isovolume;
			if (iso.CommonZone == null)
			{
				MessageBox.Show("A zone has not been selected for this isovolume. Please select one from the drop-down box. If no zones have been defined, go to Project > Add Item > Zone", "Zone Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				return false;
			}
			if (Insight.Validation.Validate(iso))
			{
				var fireMapping = iso.CommonZone is FireZone;
				if (fireMapping)
				{
					Detect3D.Project.Current.FireProject.Isovolumes.Add(iso);
				}
				else
				{
					Detect3D.Project.Current.GasProject.Isovolumes.Add(iso);
				}
				
				iso.Opacity = Detect3DAppSetup.Singleton.DefaultOpacity;
				feedbackString = "Isovolume '" + addIsovolumeUserControl.Isovolume.Name + "' successfully added to project items.";

				if (visibility)
				{
					// When visibility is true the isovolume is marked up to date unconditionally,
					// unlike contours, which also take the zone's state into account.
					iso.IsUpToDate = true;
					foreach (InsightMesh item in iso.Entities)
					{
						item.LayerIndex = EyeshotViewport.Layers.IndexOf(iso.Layer);
					}
				}
				else if (Detect3D.Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
				{
					iso.RegenInBackground(true);
				}
				else
				{					
					// Manual mode builds the entities from deep clones of the base zone's meshes,
					// so recoloring them leaves the zone's own meshes alone. Each clone gets alpha
					// 128 and the coverage color indexed by IsoVisibility.
					iso.Entities = new List<InsightMesh>();
					foreach (InsightMesh entity in iso.CommonZone.BaseZone.Entities)
					{
						InsightMesh clone = Insight.Common.Utilities.DeepClone(entity);
						clone.Color = System.Drawing.Color.FromArgb(128, Project.Current.ProjectSettings.CoverageColors[iso.IsoVisibility]);
						iso.Entities.Add(clone);
					}
					EyeshotViewport.AddRemoveEntities<InsightMesh>(iso.Entities, iso.Layer, true);
					EyeshotViewport.Invalidate();
				}

				// As with contours, the legend maximum rises to IsoVisibility only if that is
				// larger, and the legend is turned on.
				Detect3D.Project.Current.ProjectSettings.LegendMaxVisibility = Math.Max(Detect3D.Project.Current.ProjectSettings.LegendMaxVisibility, iso.IsoVisibility);
				Detect3D.Project.Current.ProjectSettings.LegendVisible = true;

				if (fireMapping)
				{
					treeViewItemIsovolumesFireMapping.IsExpanded = true;
				}
				else
				{
					treeViewItemIsovolumesGasMapping.IsExpanded = true;
				}

				addIsovolumeUserControl.CreateNewDataContext();

				return true;
			}
			else
			{
				feedbackString = "Isovolume '" + addIsovolumeUserControl.Isovolume.Name + "' could not be added to project items. Please check input values.";
				return false;
			}
		}
		/// <summary>
		/// Targets always go to the fire project. Entities are rebuilt and Regen runs on this
		/// thread whatever the update setting, and visibility only ever switches the target on.
		/// </summary>
		private bool AddTarget(bool visibility, out string feedbackString)
		{
			feedbackString = "";
			Target target = addTargetUserControl.Target;
			if (Insight.Validation.Validate(target))
			{
				Project.Current.FireProject.Targets.Add(target);
				feedbackString = "Target '" + addTargetUserControl.Target.Name + "' successfully added to project items.";

				//regenerate the entity collection to make sure it is up to date
				target.Entities = target.GenerateEntities(target.EntityColor);
				target.Regen();
				if (visibility)
				{
					target.Visible = true;
				}

				treeViewItemTargetsFireMapping.IsExpanded = true;
				addTargetUserControl.CreateNewDataContext();

				return true;
			}
			else
			{
				feedbackString = "Target '" + addTargetUserControl.Target.Name + "' could not be added to project items. Please check input values.";
				return false;
			}
		}

		/// <summary>
		/// Raises the given handler on the UI thread. The null check runs inside the marshalled
		/// delegate, and sender and e default to null.
		/// </summary>
		internal void FireEvent(EventHandler eventToFire, object sender = null, EventArgs e = null)
		{
			InsightApp.InUIThread(() =>
			{
				if (eventToFire != null)
					eventToFire(sender, e);
			});

		}

    /// <summary>
    /// The attribute applies to the event's backing delegate field, so subscribers are left out of
    /// binary serialization.
    /// </summary>
    [field: NonSerialized()]
    public event PropertyChangedEventHandler PropertyChanged;

        private void menuItemImportinFlux_Click(object sender, RoutedEventArgs e)
        {
            // Opens the import window without a modal wait, so this handler returns at once.
            InFluxImportWindow window = new InFluxImportWindow();
            window.Show();
        }

        private void ctxMenuFlameDetectorGroupColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {

            // Each of these context-menu handlers copies one detector collection into a
            // List<Detector> and applies one color system to every detector in it.
            ChangeDeviceColorMethod(Project.Current.FireProject.FlameDetectors.ToList<Detector>(), DeviceColorSystem.Default);
        }

        private void ctxMenuPointGasDetectorGroupColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {

            ChangeDeviceColorMethod(Project.Current.GasProject.PointGasDetectors.ToList<Detector>(), DeviceColorSystem.Default);
        }

        private void ctxMenuPointGasDetectorGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            ChangeDeviceColorMethod(Project.Current.GasProject.PointGasDetectors.ToList<Detector>(), DeviceColorSystem.Group);
        }

        private void ctxMenuLineGasDetectorGroupColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            ChangeDeviceColorMethod(Project.Current.GasProject.LineGasDetectors.ToList<Detector>(), DeviceColorSystem.Default);
        }

        private void ctxMenuLineGasDetectorGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            ChangeDeviceColorMethod(Project.Current.GasProject.LineGasDetectors.ToList<Detector>(), DeviceColorSystem.Group);
        }

        private void ctxMenuAcousticDetectorGroupColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            ChangeDeviceColorMethod(Project.Current.GasProject.AcousticDetectors.ToList<Detector>(), DeviceColorSystem.Default);
        }

        private void ctxMenuAcousticDetectorGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            ChangeDeviceColorMethod(Project.Current.GasProject.AcousticDetectors.ToList<Detector>(), DeviceColorSystem.Group);
        }

				private void ctxMenuFlameDetectorGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            ChangeDeviceColorMethod(Project.Current.FireProject.FlameDetectors.ToList<Detector>(), DeviceColorSystem.Group);
        }

				private void ChangeDeviceColorMethod(List<Detector> detectors, DeviceColorSystem system)
        {
            // Changes only the DeviceColorMethod property. An empty list does nothing.
            detectors.ForEach(d => { d.DeviceColorMethod = system;  });

        }

        private void buttonAppUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The install flag is set only when the user answers Yes, and it is set before
            // ExitApplication runs.
            if (InsightApp.IssueYesNoQuestion("Update Detect3D to the latest version now?", "Update") == MessageBoxResult.Yes)
            {
                Updater.Singleton.ShouldInstallUpdate = true;
                ExitApplication();
            }
        }

        private void tabItemAddItem_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

          // Preview refresh on KeyUp runs only while the add-item tab is visible and the preview
          // box is checked. It fires on Return, or on Up or Down with Ctrl or Shift held.
          if (tabItemAddItem.Visibility == Visibility.Visible)
          {
            if(checkBoxAddItemPreview.IsChecked == true)
            {

              if(e.Key == Key.Return
                || ((e.Key == Key.Up || e.Key == Key.Down) &&
                                    (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
                                    || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))))
              {

                // Passes null event args, so buttonUpdatePreview_Click receives the key sender but
                // no routed event data.
                this.buttonUpdatePreview_Click(sender, null);

              }

            }
          }
        }

        /// <summary>
        /// Tab is handled on KeyDown, not KeyUp, and uses the same visibility and preview-checkbox
        /// conditions before refreshing the preview.
        /// </summary>
        private void tabItemAddItem_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
          if (tabItemAddItem.Visibility == Visibility.Visible)
          {
            if (checkBoxAddItemPreview.IsChecked == true)
            {
              if (e.Key == Key.Tab)
              {
                this.buttonUpdatePreview_Click(sender, null);
              }
            }
          }
        }

    }
}
