/*
 * Backs the WPF form that builds a new SubZone inside a zone, in one of three ways: as a box
 * between two corner points, as a hull around picked equipment, or as an expansion around an
 * existing equipment subzone. The subzone being edited is the layout root's data context.
 * CreateNewDataContext replaces it and can carry over the previous zone, risk grade, type and base
 * subzone. The property setters write fillet, radius, unit and base choices straight into the
 * SubZone and request a preview through the main Detect3D interface. That preview only happens
 * while the add-item tab shows this control with preview ticked. Each visibility change rechecks
 * stale zone, base subzone and risk grade references, and hooks or unhooks the tab focus handlers
 * that deactivate the equipment picker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.UserInterface;
using Insight.Common.Units;
using Detect3D.FireMapping;
using System.Windows;
using System.Collections.ObjectModel;
using Insight.ViewModels;
using Insight;
using MoreLinq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Detect3D.ViewModels;
using AppViewModel = Detect3D.ViewModels.AppViewModel;

namespace Detect3D.UserInterface
{
	/// <summary>
	/// Interaction logic for AddSubzone.xaml
	/// </summary>
	public partial class AddSubzone : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// comboBoxZones_SelectionChanged builds a hull from these vertices, but only when
		/// equipmentPicker is null. They are cleared on Reset and on every visibility change.
		/// </summary>
		private devDept.Geometry.Point3D[] recordedVertices;
		private SubZone selectedBaseSubzone;
		/// <summary>
		/// Stays 1.0 until a risk grade selection replaces it with that grade's
		/// DefaultExpansionRadius.
		/// </summary>
		private LengthPoint selectedBaseExpansion = new LengthPoint(1.0);
		private ZoneFilletingType selectedZoneFilletingType;
		private double displayRadius;
		private LengthUnit displayUnit;
		/// <summary>
		/// Gates UpdatePreview. CreateNewDataContext turns it off while it sets several properties
		/// whose setters would otherwise each try to refresh the preview.
		/// </summary>
		private bool updatePreview = true;
		/// <summary>
		/// Display text for each fillet option, used by the fillet selector.
		/// </summary>
		private Dictionary<ZoneFilletingType, string> zoneFilletingDict = new Dictionary<ZoneFilletingType, string>()
		{
			{ZoneFilletingType.None, "None"},
			{ZoneFilletingType.All, "All"},
			{ZoneFilletingType.TopOnly, "Top Only"},
			{ZoneFilletingType.SidesOnly, "Sides Only"},
			{ZoneFilletingType.TopAndSides, "Top and Sides"},
			{ZoneFilletingType.XSidesOnly, "x-Sides Only"},
			{ZoneFilletingType.YSidesOnly, "y-Sides Only"},
		};

		public SubZone SubZone
		{
			get
			{
				return LayoutRoot.DataContext as SubZone;
			}
		}
		public Zone InitialZone { get; set; }
		public SubZone SelectedBaseSubzone
		{
			get
			{
				return selectedBaseSubzone;
			}
			set
			{
				selectedBaseSubzone = value;
				if(SubZone != null && selectedBaseSubzone != null)
				{
					// For a spatial base, the hull is its first entity, which becomes null if that
					// entity is not an InsightMesh. Other base types supply their own
					// BaseConvexHull.
					if (selectedBaseSubzone.Type == SubzoneType.Spatial)
					{
						SubZone.BaseConvexHull = selectedBaseSubzone.Entities[0] as InsightMesh;
					}
					else
					{
						SubZone.BaseConvexHull = selectedBaseSubzone.BaseConvexHull;
					}
				}
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedBaseSubzone");
			}
		}
		public LengthPoint SelectedBaseExpansion
		{
			get
			{
				return selectedBaseExpansion;
			}
			set
			{
				selectedBaseExpansion = value;
				// A null, zero or negative expansion leaves OffsetRadius unchanged. A positive one
				// is wrapped in a new LengthPoint.
				if (selectedBaseExpansion != null && selectedBaseExpansion.Value > 0)
				{
					SubZone.OffsetRadius = new LengthPoint(selectedBaseExpansion);
				}
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedBaseExpansion");
			}
		}
		public ObservableCollection<SubZone> EquipmentSubzones
		{
			get
			{
				// Built anew on each read, so bindings only see changes after an
				// "EquipmentSubzones" notification. It is empty when there is no subzone or zone.
				ObservableCollection<SubZone> subzones = new ObservableCollection<SubZone>();
				if(SubZone != null && SubZone.Zone != null)
				{
					subzones = new ObservableCollection<SubZone>(SubZone.Zone.Subzones.Where(sz => sz.Type == SubzoneType.Equipment));
				}
				return subzones;
			}
		}

		public AddSubzone()
		{
			InitializeComponent();
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				CreateNewDataContext();
			}
		}

		private void tabItemProjectItems_GotFocus(object sender, RoutedEventArgs e)
		{
			equipmentPicker.Deactivate();
		}

		internal void Reset()
		{
			LayoutRoot.DataContext = null;
			SelectedBaseSubzone = null;
			InitialZone = null;
			recordedVertices = null;
			CreateNewDataContext();
		}

		public void CreateNewDataContext(bool copyExisting = true)
		{
			// Previews stay suspended until the new subzone is fully set up, and are turned back
			// on at the end.
			updatePreview = false;
			string existingName = "";
			if (SubZone != null)
			{
				// Removes the old subzone's labels from the viewport before the subzone is
				// dropped.
				AppViewModel.Viewport.RemoveLabel(SubZone.PreviewLabel, false);
				AppViewModel.Viewport.RemoveLabel(SubZone.ZoneLabel, false);
				existingName = SubZone.Name;
			}
			// With copyExisting false the form starts from scratch. With true it keeps the old
			// zone, risk grade, type and chosen base subzone.
			var existingZone = copyExisting ? SubZone : null;
			var existingSZ = copyExisting ? SelectedBaseSubzone : null;
			LayoutRoot.DataContext = null;

			if (existingZone != null && existingZone.Zone != null)
			{
				// Only the zone and risk grade are passed on; the third argument is null.
				LayoutRoot.DataContext = new SubZone(existingZone.Zone, existingZone.RiskGrade, null);
			}
			else
			{
				LayoutRoot.DataContext = new SubZone();
				if (Project.Current.Zones.Count > 0)
				{
					SubZone.Zone = Project.Current.Zones[0];
					NotifyPropertyChanged.RaiseFromUI(PropertyChanged, SubZone, "Zone");
				}
				// Needs at least one risk grade in the project.
				SubZone.RiskGrade = Project.Current.RiskGrades[0];
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, SubZone, "RiskGrade");
			}

			// A name ending in digits goes through AutoIncrementNumberedString, and the result is
			// kept only if it differs. Otherwise the new subzone keeps its default name.
			if (Insight.Common.Utilities.StringHasNumbersAtEnd(existingName))
			{
				var newName = Insight.Common.Utilities.AutoIncrementNumberedString(existingName);
				if (newName != existingName)
					SubZone.Name = newName;
			}

			// The default box comes from the zone, so it is only set when a zone is known.
			if (SubZone.Zone != null)
			{
				SetDefaultSpatialBounds();
			}
			if(Project.Current != null && Project.Current.ProjectSettings != null)
			{
				// The unit is set before the radius, so the radius of 1 is converted with the
				// project's default unit. Neither setter previews here because updatePreview is
				// false.
				DisplayUnit = Project.Current.ProjectSettings.DefaultLengthUnit;
			}
			DisplayRadius = 1;
			SelectedZoneFilletingType = ZoneFilletingType.None;

			// The type is restored after the defaults are applied. Only equipment subzones keep
			// the previous hull.
			if (existingZone != null)
			{
				SubZone.Type = existingZone.Type;
				if (SubZone.Type == SubzoneType.Equipment)
				{
					SubZone.BaseConvexHull = existingZone.BaseConvexHull;
				}
			}
			// Going through the setter recomputes the new subzone's BaseConvexHull from the base.
			if (existingSZ != null)
			{
				SelectedBaseSubzone = existingSZ;
			}
			updatePreview = true;
			NotifyPropertyChanged.Raise(PropertyChanged, SubZone, "RiskGrade");
		}

		private void SetDefaultSpatialBounds()
		{
			// Example: origin (0,0,0) and extents (10,20,6) give corners (0,0,0) and (5,10,3), a
			// half-size box at the zone's origin.
			SubZone.Point1 = new LengthPoint3D(SubZone.Zone.Origin);
			SubZone.Point2 = new LengthPoint3D(SubZone.Zone.Origin + .5 * SubZone.Zone.Extents);
		}

		private void SubZoneUC_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// The handler runs on both show and hide; this branch handles showing.
			if (Visibility == Visibility.Visible)
			{
				if (SubZone != null)
				{
					// An InitialZone given by a caller is used once and then cleared, so later
					// showings fall through to the checks below.
					if (InitialZone != null)
					{
						SubZone.Zone = InitialZone;
						InitialZone = null;
					}
					else if (SubZone.Zone == null && Project.Current != null && Project.Current.Zones.Count > 0)
					{
						SubZone.Zone = Project.Current.Zones[0];
					}
					else if (!Project.Current.AllZones.Contains(SubZone.Zone))
					{
						SubZone.Zone = Project.Current != null && Project.Current.Zones.Count > 0 ? Project.Current.Zones[0] : null;
					}
				}
				if (SelectedBaseSubzone != null)
				{
					// A base subzone with no zone is dropped. One that was removed from its zone
					// is replaced by that zone's first subzone, or null.
					if (SelectedBaseSubzone.Zone == null)
					{
						SelectedBaseSubzone = null;
					}
					else if (!SelectedBaseSubzone.Zone.Subzones.Contains(SelectedBaseSubzone))
					{
						SelectedBaseSubzone = SelectedBaseSubzone.Zone.Subzones.Count > 0 ? SelectedBaseSubzone.Zone.Subzones[0] : null;
					}
				}
				if(SubZone != null && SubZone.RiskGrade == null || (Project.Current != null && !Project.Current.RiskGrades.Contains(SubZone.RiskGrade)))
				{
					// A missing or removed risk grade is replaced by RiskGrade.Default.
					SubZone.RiskGrade = RiskGrade.Default;
				}
				// The handlers are added on show and removed on hide. While they are attached,
				// focus on the project-items or edit-item tab deactivates the picker.
				Detect3DUI.Detect3DUserInterface.tabItemProjectItems.GotFocus += tabItemProjectItems_GotFocus;
                Detect3DUI.Detect3DUserInterface.tabItemEditItem.GotFocus += tabItemProjectItems_GotFocus;
            }
            else
            {
                equipmentPicker.Deactivate();
                Detect3DUI.Detect3DUserInterface.tabItemProjectItems.GotFocus -= tabItemProjectItems_GotFocus;
                Detect3DUI.Detect3DUserInterface.tabItemEditItem.GotFocus -= tabItemProjectItems_GotFocus;
            }
			// Runs on both show and hide: the recorded vertices are forgotten and the bound lists
			// are refreshed.
			recordedVertices = null;
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "EquipmentSubzones");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, SubZone, "RiskGrade");
		}
		public Dictionary<ZoneFilletingType, string> ZoneFilletingDict
		{
			get
			{
				return zoneFilletingDict;
			}
			set
			{
				zoneFilletingDict = value;
			}
		}
		public ZoneFilletingType SelectedZoneFilletingType
		{
			get
			{
				return selectedZoneFilletingType;
			}
			set
			{
				selectedZoneFilletingType = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedZoneFilletingType");
				SubZone.FilletType = selectedZoneFilletingType;
				// The fillet radius inputs can only be edited when a fillet type other than None
				// is chosen.
				filletRadiusNumericTextBox.IsEnabled = selectedZoneFilletingType != ZoneFilletingType.None;
				filletRadiusUnitSelector.IsEnabled = selectedZoneFilletingType != ZoneFilletingType.None;
				UpdatePreview();
                SubZone.CalculatePoints(true);
            }
		}
		public double DisplayRadius
		{
			get
			{
				return displayRadius;
			}
			set
			{
				displayRadius = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayRadius");
				// The radius is stored in standard units, converted from the displayed number with
				// the current display unit. Changing either the number or the unit converts it
				// again.
				SubZone.FilletRadius = Units.ConvertToStandard(displayRadius, displayUnit);
				UpdatePreview();
			}
		}
		public LengthUnit DisplayUnit
		{
			get
			{
				return displayUnit;
			}
			set
			{
				displayUnit = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayUnit");
				SubZone.FilletRadius = Units.ConvertToStandard(displayRadius, displayUnit);
				UpdatePreview();
			}
		}

		private void UpdatePreview()
		{
			// The preview runs only when previews are not suspended, the main tab control shows
			// the add-item tab, and this control is visible. It then also needs the preview
			// checkbox ticked, and works by calling the main interface's update-preview click
			// handler directly.
			if (!updatePreview || Detect3DUI.Detect3DUserInterface.tabControlMain.SelectedItem as TabItem != Detect3DUI.Detect3DUserInterface.tabItemAddItem || Visibility != Visibility.Visible)
				return;

			if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
			   Detect3DUI.Detect3DUserInterface.buttonUpdatePreview_Click(null, new RoutedEventArgs());
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public System.Windows.Visibility CuboidTypeVisibility
		{
			get
			{
				// Combo index 0 is the cuboid type, 1 is around equipment and 2 is around subzone.
				// Each visibility is read fresh from comboBoxType.
				if (comboBoxType.SelectedIndex != 0)
					return System.Windows.Visibility.Collapsed;
				return System.Windows.Visibility.Visible;
			}
		}
		public System.Windows.Visibility AroundEquipmentVisibility
		{
			get
			{
				if (comboBoxType.SelectedIndex != 1)
					return System.Windows.Visibility.Collapsed;
				return System.Windows.Visibility.Visible;
			}
		}
		public System.Windows.Visibility AroundSubzoneVisibility
		{
			get
			{
				if (comboBoxType.SelectedIndex != 2)
					return System.Windows.Visibility.Collapsed;
				return System.Windows.Visibility.Visible;
			}
		}

		private void comboBoxType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CuboidTypeVisibility");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AroundEquipmentVisibility");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AroundSubzoneVisibility");
			if(SubZone != null)
			{
				// Only index 0 makes the subzone Spatial; indices 1 and 2 both make it Equipment.
				SubZone.Type = CuboidTypeVisibility == Visibility.Visible ? SubzoneType.Spatial : SubzoneType.Equipment;
				if (AroundSubzoneVisibility == Visibility.Visible)
				{
					// With no base yet, the zone's first equipment subzone is chosen if one
					// exists. An existing base is assigned to itself so the setter recomputes the
					// hull.
					if (SelectedBaseSubzone == null)
					{
						if (SubZone.Zone != null)
						{
							if (SubZone.Zone.Subzones.Any(sz => sz.Type == SubzoneType.Equipment))
								SelectedBaseSubzone = SubZone.Zone.Subzones.First(sz => sz.Type == SubzoneType.Equipment);
						}
					}
					else
					{
						SelectedBaseSubzone = SelectedBaseSubzone;
					}
				}
				else
				{
					// Cuboid and around-equipment modes start with an empty hull, and cuboid also
					// resets the corner points.
					SubZone.BaseConvexHull = new InsightMesh();
					if (SubZone.Type == SubzoneType.Spatial)
					{
						SetDefaultSpatialBounds();
					}
				}
			}
			// Any active equipment pick is stopped when the type changes.
			if (equipmentPicker != null && equipmentPicker.IsActive)
			{
				equipmentPicker.Deactivate();
			}
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "EquipmentSubzones");
		}

		private void equipmentPick_HullUpdated(object sender, EventArgs e)
		{
			if(equipmentPicker.SelectedTriangles != null)
            {
                // The hull is built from the picked points with the zone passed in. If nothing is
                // picked, an empty mesh is used.
                SubZone.BaseConvexHull = Utilities.GenerateConvexHull(equipmentPicker.GetSelectedPoints(), 0, 0, SubZone.Zone);
            }
            else
            {
                SubZone.BaseConvexHull = new InsightMesh();
            }
		}

		private void comboBoxRiskGrades_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (SubZone != null && SubZone.RiskGrade != null)
			{
				// Choosing a risk grade resets the expansion to that grade's default radius. The
				// setter applies it only if it is positive.
				SelectedBaseExpansion = new LengthPoint(SubZone.RiskGrade.DefaultExpansionRadius);
			}

		}

		private void comboBoxZones_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "EquipmentSubzones");
			if (SubZone != null && SubZone.Zone != null)
			{
				// Switching zone resets the base to the new zone's first subzone of any type, or
				// null.
				SelectedBaseSubzone = SubZone.Zone.Subzones.Count > 0 ? SubZone.Zone.Subzones[0] : null;
				if (SubZone.Type == SubzoneType.Equipment)
				{
					if (equipmentPicker != null)
					{
						// Nulls are passed because the handler does not read its arguments.
						equipmentPick_HullUpdated(null, null);
					}
					else if (recordedVertices != null && recordedVertices.Length > 0)
					{
						SubZone.BaseConvexHull = Utilities.GenerateConvexHull(recordedVertices, 0, 0, SubZone.Zone);
					}
				}
			}
		}

		private void equipmentHelp_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Opens the help page. OpenURL returns an exception instead of throwing, and that
			// exception is reported as an error.
			Exception ex = Insight.Common.Utilities.OpenURL(new Uri(@"https://help.melreno.example/equipment_pick_tool.html"));
			if (ex != null)
				InsightApp.IssueError(ex, "URL Error");
		}

		private void BoxSelector_QuickBoxToolActivated(object sender, EventArgs e)
		{
			// The preview is hidden while the quick box tool is active and shown again when it
			// ends, in both cases only if the preview checkbox is ticked.
			if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
				Detect3DUI.Detect3DUserInterface.ShowPreview(false, AddItemViewModel.AddItemType.Subzone);
		}

		private void BoxSelector_QuickBoxToolDeactivated(object sender, EventArgs e)
		{
			if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
				Detect3DUI.Detect3DUserInterface.ShowPreview(true, AddItemViewModel.AddItemType.Subzone);
		}
	}
}
