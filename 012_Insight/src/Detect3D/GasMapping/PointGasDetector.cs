/*
 * Models a point gas detector in the 3D gas project. It holds low and high alarm concentrations, a
 * gas type and array layout values. From these it builds viewport meshes: a small body model, and
 * spheres sized to the default cloud diameter. It also answers coverage queries for voxels and
 * single points. Changing the low alarm or the type marks the detector out of date, which can also
 * mark every gas zone out of date and refresh the entities. Regeneration is queued as a background
 * work unit, and `IDataErrorInfo` checks the origin and the ordering of the two alarms.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows.Input;
using devDept.Eyeshot.Labels;
using Insight;
using Insight.UserInterface.Custom_Editors;
using Detect3D.Octrees;
using Insight.ViewModels;
using Insight.Maths;
using Insight.Common;
using Insight.Common.Units;

namespace Detect3D.GasMapping
{
	/// <summary>
	/// A class for a point gas detector.
	/// </summary>
	[Serializable]
	[Obfuscation(Feature = "encryptmethod", Exclude = false)]
	[DisplayName("Point Gas Detector")]
	public class PointGasDetector : Detector, INotifyPropertyChanged, IDataErrorInfo, Insight.Common.Interfaces.IViewModel
	{
		#region Member Variables

		/// <summary>
		/// The defaults are 10 and 20 %LEL, which suit the combustible type chosen by the
		/// parameterless constructor. `OnDeserialization` restores the same pair when an alarm is
		/// missing.
		/// </summary>
		private GasConcentration lowAlarm = new GasConcentration(10, GasConcentrationUnit.percentLEL);
		private GasConcentration highAlarm = new GasConcentration(20, GasConcentrationUnit.percentLEL);
		private bool enabled = true;
		private bool isUpToDate = false;

		// Added for array detector (Earthquake Damage)
		private LengthPoint arraySpacing = new LengthPoint(5.0);
		/// <summary>
		/// Counts of detectors along X (`Ni`) and Y (`Nj`) in an array. They are only read when
		/// building preview spheres, and 1 by 1 yields just the sphere at `Origin`.
		/// </summary>
		private int arrayNi = 1;
		private int arrayNj = 1;
		#endregion

		#region Constructors

		/// <summary>
		/// Chains to a combustible detector at (0,0,0) with a generated name.
		/// </summary>
		internal PointGasDetector()
			: this(GasType.Combustible)
		{
		}

		internal PointGasDetector(GasType type)
			: this(new LengthPoint3D(0, 0, 0), type, null)
		{
		}

		/// <summary>
		/// Copies only the origin, type and name, so alarms and array settings start at their
		/// defaults.
		/// </summary>
		internal PointGasDetector(PointGasDetector another)
			: this(another.Origin, another.GasDetectorType, another.Name)
		{
		}

		internal PointGasDetector(LengthPoint3D origin, GasType type, string name = null)
		{
			// When no name is given, the default counts the detectors already in the current
			// project plus one, in two-digit form. For example, with four detectors it yields
			// "Point Gas Detector 05". `Project.Current` must therefore already exist.
			Name = name == null ? "Point Gas Detector " + (Detect3D.Project.Current.GasProject.PointGasDetectors.Count + 1).ToString("00") : name;
			// Builds a new point from the components, so the detector does not hold the caller's
			// instance.
			Origin = new LengthPoint3D(
				origin.X, 
				origin.Y, 
				origin.Z, 
				origin.Unit,
				2);
			GasDetectorType = type;
			GenerateAllEntities(Color.Black);
			// Alpha 128 makes the result spheres half transparent: light sky blue for combustible,
			// yellow otherwise.
			EntityColor = Color.FromArgb(128, (type == GasType.Combustible) ? Color.LightSkyBlue : Color.Yellow);
			// The detector label receives its own copy of `Origin`, while the preview label below
			// is given `Origin` itself.
			DetectorLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(Origin), Name, true, false);
			PreviewLabel = ProjectOptions.DefaultLabel(Origin, "Preview: Point Gas Detector", true, false);
			CreateDetectorInfoLabel();
			AppViewModel.InvalidateViewport();
			Validation.Validate(this);
		}

		#endregion

		#region Properties

		[Category("Information")]
		[Description("The name of the detector.")]
		[PropertyOrder(1)]
		public override string Name
		{
			get { return name; }
			set
			{
				name = value;
				NotifyPropertyChanged("Name");
				if (DetectorLabel != null)
				{
					DetectorLabel.Text = Name;
					NotifyPropertyChanged("DetectorLabel");
				}
				AppViewModel.InvalidateViewport();
			}
		}

		[Browsable(false)]
		public override bool IsUpToDate
		{
			get { return isUpToDate; }
			set
			{
				// The not-up-to-date event fires only on a true-to-false transition while the
				// detector belongs to the project.
				if (value == false && isUpToDate && InProject)
					DetectorIsNotUpToDate(EventArgs.Empty);
				isUpToDate = value;
				NotifyPropertyChanged("IsUpToDate");
				// Clearing this flag once up to date lets `RemoveWithoutNotify` accept removal
				// again.
				if (isUpToDate && isReportingProgress) isReportingProgress = false;
				// `Transform` clears `communicateUpToDate` when called with `update` false, so in
				// that case zones are not invalidated and entities are not refreshed.
				if (IsUpToDate == false && communicateUpToDate && InProject)
				{
					foreach (var j in Detect3D.Project.Current.GasProject.GasZones)
					{
						j.IsUpToDate = false;
					}
					RefreshEntities();
				}
			}
		}

		internal override Color DefaultModelColor
		{
			get
			{
				return (GasDetectorType == GasType.Combustible) ? Color.Blue : Color.Yellow;
			}
		}

		#endregion

		#region User-Facing Properties

		[Category("Analysis")]
		[DisplayName("Gas Detector Type")]
		[Description("Sets whether the gas detector is combustible or toxic. This changes the unit of the alarm setting (combustible = %LEL, toxic = ppm). Combustible detectors only affect risk grades with combustible gas clouds, and vice-versa.")]
		public GasType GasDetectorType
		{
			get { return gasDetectorType; }
			set
			{
				// Returning early on an unchanged type stops the low alarm from being rebuilt
				// needlessly.
				if (gasDetectorType == value) return;

				gasDetectorType = value;
				NotifyPropertyChanged("GasDetectorType");
				EntityColor = Color.FromArgb(128, (gasDetectorType == GasType.Combustible) ? Color.LightSkyBlue : Color.Yellow);
				NotifyPropertyChanged("EntityColor");
				// The low alarm keeps its number but takes the unit tied to the new type, so a
				// value of 10 stays 10. Its setter then carries that unit to the high alarm and
				// marks the detector out of date.
				LowAlarm = new GasConcentration(lowAlarm.Value, gasDetectorType);

			}
		}

		[Category("Analysis")]
		[DisplayName("Low Alarm Setting")]
		[Description("The setting of the low alarm for the detector. If this concentration is less than the gas cloud concentration, the detection radius equals the gas cloud radius, otherwise it is zero.")]
		[Editor(typeof(ConcentrationEditorFixedUnit), typeof(ConcentrationEditorFixedUnit))]
		public GasConcentration LowAlarm
		{
			get { return lowAlarm; }
			set
			{
				// A null value or an equal value is ignored, so no needless invalidation takes
				// place.
				if (value == null || lowAlarm.Equals(value)) return;

				lowAlarm = value;
				NotifyPropertyChanged("LowAlarm");
				IsUpToDate = false;
				// The high alarm object is changed in place: it takes the low alarm's unit and is
				// raised if it is lower. For example, a low of 25 with a high of 20 leaves both at
				// 25.
				highAlarm.Unit = lowAlarm.Unit;
				if (lowAlarm.Value > highAlarm.Value) highAlarm.Value = LowAlarm.Value;
				NotifyPropertyChanged("HighAlarm");

				// The field is written directly rather than through `GasDetectorType`, whose
				// setter would assign `LowAlarm` again.
				gasDetectorType = lowAlarm.Type;

				NotifyPropertyChanged("GasDetectorType");

				// Entities are only refreshed for a detector that is in the current project.
				if (Detect3D.Project.Current != null && Detect3D.Project.Current.GasProject.PointGasDetectors.Contains(this))
					RefreshEntities();
				if (InfoLabel != null) UpdateDetectorInfoText();
			}
		}

		[Category("Analysis")]
		[DisplayName("High Alarm Setting")]
		[Description("The setting of the high alarm for the detector. This setting is not used for the gas mapping, and included only for completeness.")]
		[Editor(typeof(ConcentrationEditorFixedUnit), typeof(ConcentrationEditorFixedUnit))]
		public GasConcentration HighAlarm
		{
			get { return highAlarm; }
			set
			{
				// Unlike `LowAlarm`, this does not mark the detector out of date, because
				// `CalcVisibilityOfPoint` reads only the low alarm.
				highAlarm = value;

				NotifyPropertyChanged("HighAlarm");
				if (InfoLabel != null) UpdateDetectorInfoText();
			}
		}

		public override bool Enabled
		{
			get { return enabled; }
			set
			{
				// The change is captured before assigning, so the notifications below run only on
				// a real change. The not-up-to-date event is raised in every case.
				bool changed = (value != enabled);
				enabled = value;
				DetectorIsNotUpToDate(EventArgs.Empty);
				EntityColor = entityColor; // Update color
				// While highlighted the colours are left alone, so the highlight colour stays.
				if (ModelEntities != null && !Highlighted)
				{
					if (!enabled)
					{

						ModelEntities.ForEach(e =>
						{
							e.Color = DisabledColor;
						});

						if (PlumblineEntity != null)
							PlumblineEntity.ForEach(e =>
							{
								e.Color = DisabledColor;
							});
					}
					else
					{
						// Indices 0, 1 and 2 are the body, wing and bubble, in the order
						// `GenerateModelEntities` adds them. The wing is the body colour darkened
						// by half.
						ModelEntities[0].Color = CheckColor((GasDetectorType == GasType.Combustible) ? Color.Blue : Color.Yellow);
						ModelEntities[1].Color = ModelEntities[0].Color.Darken(0.5);
						ModelEntities[2].Color = Color.Black;

						if (PlumblineEntity != null)
							PlumblineEntity.ForEach(e =>
							{
								e.Color = Color.Black;
							});
					}
				}
				if (changed)
				{
					NotifyPropertyChanged("Enabled");
					// Relies on a current project being loaded.
					Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged();
				}
				AppViewModel.InvalidateViewport();
			}
		}

		public override bool Highlighted
		{
			get { return highlighted; }
			set
			{
				highlighted = value;
				EntityColor = entityColor; // Update color
				if (ModelEntities != null)
				{
					if (highlighted)
					{
						// Highlighting overrides the disabled colour. Only model entities are
						// recoloured here, not the plumbline.
						ModelEntities.ForEach((e) => e.Color = Detect3D.Project.Current.ProjectSettings.AutoHighlightColor);
					}
					else if (!enabled)
					{
						ModelEntities.ForEach((e) => e.Color = DisabledColor);
					}
					else
					{
						ModelEntities[0].Color = CheckColor(DefaultModelColor);
						ModelEntities[1].Color = ModelEntities[0].Color.Darken(0.5);
						ModelEntities[2].Color = Color.Black;
					}
				}
				NotifyPropertyChanged("Highlighted");
			}
		}

		[Category("Appearance")]
		[DisplayName("Displayed Gas Cloud Diameter")]
		[Description("The cloud diameter for the visualization of the results. Always returns the cloud diameter of the default risk grade. ")]
		public LengthPoint CloudDiameter
		{
			// Independent of this detector's own settings: the value comes from the default risk
			// grade.
			get { return RiskGrade.Default.GasCloudDiameterLoAlarm; }
		}

		[Browsable(false)]
		internal double Radius
		{
			// A negative diameter gives radius 0, and `GenerateEntities` then produces no sphere.
			get { return Math.Max(0.5 * CloudDiameter.Value, 0); }
		}

		// Additional arguments needed for ARRAY detectors...
		[Browsable(false)]
		public LengthPoint ArraySpacing
		{
			get { return arraySpacing; }
			set
			{
				arraySpacing = value;
			}
		}

		[Browsable(false)]
		public int ArrayNi
		{
			get { return arrayNi; }
			set
			{
				arrayNi = value;
			}
		}

		[Browsable(false)]
		public int ArrayNj
		{
			get { return arrayNj; }
			set
			{
				arrayNj = value;
			}
		}

		[Browsable(false)]
		public ICommand CopyAlarmSettingsCommand
		{
			// A new command object is created on every read.
			get { return new DelegateCommand(CopyAlarmSettings); }
		}

		#endregion

		#region Methods

		internal override bool RemoveWithoutNotify()
		{
			// Returns false, leaving everything in place, when the detector is not in the project
			// or is still updating.
			if (!Detect3D.Project.Current.GasProject.PointGasDetectors.Contains(this)) return false;

			if (isReportingProgress)
			{
				InsightApp.IssueInfo("This item cannot be removed as it is currently updating. Please wait until the update is complete, and then remove the item.", "Remove Info");
				return false;
			}

			Detect3D.Project.Current.GasProject.PointGasDetectors.Remove(this);
			RemoveEntities(true);
			AppViewModel.Viewport.RemoveLabel(DetectorLabel, false);
			return true;
		}

		internal override void NotifyProject()
		{
			Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged(null);
			AppViewModel.InvalidateViewport();
			Detect3D.Project.Current.GasProject.NotifyDisplayObjectsChanged();
		}

		#region Generation of Entities

		/// <summary>
		/// A sphere is produced only when the radius is positive and the low alarm does not exceed
		/// the default risk grade's cloud concentration. The name `rad` holds that concentration,
		/// not a length.
		/// </summary>
		internal override List<Entity> GenerateEntities(Color color, bool forPreview = false)
		{
			List<Entity> entityList = new List<Entity>(1);

			if (Radius > 0)
			{
				var rad = RiskGrade.Default.GasCloudConcentration.Value;
				if (LowAlarm.Value <= rad)
				{
					var sphere = Mesh.CreateSphere(Radius, 40, 40, meshNatureType.MulticolorSmooth);
					sphere.Translate(Origin.X, Origin.Y, Origin.Z);
					entityList.Add(sphere);

					// For previews, spheres are laid out in an `ArrayNi` by `ArrayNj` grid,
					// stepping `ArraySpacing` along X and Y. Index 0 is skipped because the sphere
					// at `Origin` was already added. For example, Ni=3, Nj=2 and spacing 5 give
					// six spheres at X offsets 0, 5 and 10 and Y offsets 0 and 5.
					if (forPreview)
					{

						for (int i = 0; i < ArrayNj; i++)
						{
							for (int j = 0; j < ArrayNi; j++)

								if ((i * arrayNi) + j > 0)
								{
									sphere = Mesh.CreateSphere(Radius, 40, 40, meshNatureType.MulticolorSmooth);
									sphere.Translate(Origin.X + j * ArraySpacing.Value, Origin.Y + i * ArraySpacing.Value, Origin.Z);
									entityList.Add(sphere);
								}


						}
					}


					entityList.ForEach(e =>
						{
							// Preview spheres use the given colour unchanged, while result spheres
							// go through `CheckColor`.
							e.Color = forPreview ? color : CheckColor(color);
						});
					entityList.ForEach(e =>
					{
						e.ColorMethod = colorMethodType.byEntity;
					});
				}
			}

			return (entityList);
		}

		internal override System.Collections.Generic.List<Entity> GenerateModelEntities()
		{
			const double xLength = 0.2032;
			const double radius = 0.0254 * 4;

			// The body is a cylinder along X centred on the origin. The wing is a centred box of
			// 1.1r by 2.2r by 2.2r. The bubble is a half-radius cylinder below, from -3r to -0.25r
			// on Z.
			double xWing = 1.1 * radius;
			double yWing = 2.2 * radius;
			double zWing = yWing;

			Entity body;
			Entity wing;
			Entity bubble;

			List<Entity> entities = new List<Entity>(2);
			

			body = Mesh.CreateCylinder(radius, new Point3D(-0.5 * xLength, 0, 0), new Point3D(0.5 * xLength, 0, 0), 20, meshNatureType.MulticolorSmooth);
			body.Color = CheckColor(ModelColor);

			wing = Mesh.CreateBox(xWing, yWing, zWing, meshNatureType.MulticolorSmooth);
			wing.Translate(-0.5 * xWing, -0.5 * yWing, -0.5 * zWing);
			wing.Color = body.Color.Darken(0.5);

			bubble = Mesh.CreateCylinder(0.5 * radius, new Point3D(0, 0, -3 * radius), new Point3D(0, 0, -0.25 * radius), 20, meshNatureType.MulticolorSmooth);
			bubble.Color = Color.Black;
			
			// The insertion order body, wing, bubble is relied on by the index-based recolouring
			// in `Enabled` and `Highlighted`.
			entities.Add(body);
			
			entities.Add(wing);
			entities.Add(bubble);


			foreach (Entity entity in entities)
			{
				entity.ColorMethod = colorMethodType.byEntity;
				// Each part is built around (0,0,0) and only then moved to `Origin`.
				entity.Translate(Origin.X, Origin.Y, Origin.Z);
			}

			return (entities);
		}

		#endregion

		internal override void RegenInBackground(object param)
		{
			// A work unit is queued only when needed. When it finishes, `WorkCompleted` runs the
			// non-notifying completion and then notifies the gas project.
			if (IsUpToDate == false)
				InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating Point Gas Detector '" + Name + "'");
		}

		internal override void RegenWithoutProjectNotifyInBackground(object param = null)
		{
			if (IsUpToDate == false)
				InsightApp.Current.AddWorkUnit(DoWork, WorkCompletedWithoutProjectNotify, "Updating Point Detector '" + Name + "'");
		}

		protected override void WorkCompleted()
		{
			WorkCompletedWithoutProjectNotify();
			Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged();
		}


		internal override void Transform(Transformation xform, bool update)
		{
			// `communicateUpToDate` follows `update`, so the `IsUpToDate` = false below only
			// invalidates zones when an update is requested. It is set back to true before a
			// regeneration is queued.
			communicateUpToDate = update;

			Origin.TransformBy(xform);

			DetectorLabel.AnchorPoint.TransformBy(xform);
			// Any exception from moving the info label is ignored, so the rest of the transform
			// still runs.
			try
			{
				InfoLabel.AnchorPoint.TransformBy(xform);
			}
			catch (Exception)
			{

			}

			AppViewModel.CurrentBase.AssertObject(this);
			IsUpToDate = false;

			communicateUpToDate = true;
			if (update)
				RegenInBackground(null);
		}

		public object AddDeepCloneToProject()
		{
			// The clone receives a name unique among the point detectors, and its entities are
			// re-added as after deserialization before it joins the list. The change is then
			// raised on this detector's `PropertyChanged` with the gas project as sender.
			PointGasDetector clone = Utilities.DeepClone(this);
			clone.MakeNameUnique(Detect3D.Project.Current.GasProject.PointGasDetectors.ToList<Detector>());
			clone.AddEntitiesAfterDeserialization();
			Detect3D.Project.Current.GasProject.PointGasDetectors.Add(clone);
			Insight.NotifyPropertyChanged.Raise(PropertyChanged, Detect3D.Project.Current.GasProject, "PointGasDetectors");
			return clone;
		}

		public override void OnDeserialization(object sender)
		{
			// 2021.01.22 Handle old projects.
			if (LowAlarm == null)
			{
				// The fields are assigned directly, avoiding the setters' notifications and entity
				// refresh while the object is still being restored.
				lowAlarm = new GasConcentration(10, GasConcentrationUnit.percentLEL);
			}

			if (HighAlarm == null)
			{
				highAlarm = new GasConcentration(20, GasConcentrationUnit.percentLEL);
			}

			base.OnDeserialization(sender);
		}

		internal override string GetDetectorInfoString()
		{
			// Yields five lines: name, type, high alarm, low alarm and origin.
			return Name + "\n" +
				(GasDetectorType == GasType.Combustible ? "Combustible" : "Toxic") + " Point Gas Detector" + "\n" +
				"High Alarm " + HighAlarm.ToString() + "\n" +
				"Low Alarm " + LowAlarm.ToString() + "\n" +
				Origin.ToString();
		}

		private void CopyAlarmSettings(object obj)
		{
			foreach (var d in Detect3D.Project.Current.GasProject.PointGasDetectors)
			{
				// Only other detectors of the same type are touched. Each receives fresh
				// concentration objects, so no alarm instance is shared, and its `LowAlarm` setter
				// marks it out of date.
				if (!d.Equals(this) && d.GasDetectorType == GasDetectorType)
				{
					d.LowAlarm = new GasConcentration(LowAlarm);
					d.HighAlarm = new GasConcentration(HighAlarm);
				}
			}
		}

		internal bool CheckReferenceAlignment()
		{
			return (RiskGrade.Default.GasType == GasDetectorType);
		}

		/// <summary>
		/// A combustible coverage reference matches only combustible detectors, and a toxic one
		/// only toxic detectors. Any other coverage type matches neither.
		/// </summary>
		internal bool CheckReferenceAlignment(CoverageReference reference)
		{
			return (reference.Type == CoverageType.CombustibleGas && GasDetectorType == GasType.Combustible) ||
				(reference.Type == CoverageType.ToxicGas && GasDetectorType == GasType.Toxic);
		}

		internal override VoxelType VoxelFOVIntersection(ZoneVoxel voxel, CoverageReference reference)
		{
			// Enabled state and the low alarm are not checked here; `CalcVisibilityOfPoint` checks
			// them per point.
			if (!CheckReferenceAlignment(reference)) return VoxelType.Outside;

			var (voxelX, voxelY, voxelZ) = voxel.GetCenterPoint();

			var d = Utilities.DistanceBetween(Origin, voxelX, voxelY, voxelZ);
			var maxR = 0.5 * reference.Value;
			var br = voxel.GetBoundingRadius();

			// With maxR 8 and bounding radius 1: a centre distance of 10 is outside (9 > 8), 5 is
			// inside (6 <= 8), and 8.5 is intersected.
			if (d - br > maxR) return VoxelType.Outside;
			if (d + br <= maxR) return VoxelType.Inside;
			return VoxelType.Intersected;
		}

		internal override int CalcVisibilityOfPoint(ref double X, ref double Y, ref double Z, ref CoverageReference reference)
		{
			if (!Enabled) return 0;

			if (!CheckReferenceAlignment(reference)) return 0;

			// Check low alarm vs. risk grade alarm limit.
			double ref2 = reference.Value2;
			// `reference.Value2` is the alarm limit, while `reference.Value` below is a diameter
			// halved into a radius.
			if (LowAlarm.Value > ref2) return 0;

			double dx = X;
			double dy = Y;
			double dz = Z;
			double maxR = 0.5 * reference.Value;

			// A cheap axis-aligned cube test rejects most far points before the squared-distance
			// check. That check compares squares, so no square root is taken.
			if (dx < Origin.X - maxR) return 0;
			if (dx > Origin.X + maxR) return 0;
			if (dy < Origin.Y - maxR) return 0;
			if (dy > Origin.Y + maxR) return 0;
			if (dz < Origin.Z - maxR) return 0;
			if (dz > Origin.Z + maxR) return 0;

			double rdcs = CalcRDcsSquared(ref dx, ref dy, ref dz);

			// With origin (0,0,0) and maxR 5, the point (3,4,0) gives 25 <= 25 and counts, while
			// (4,4,0) passes the cube test but gives 32 > 25.
			if (rdcs <= maxR * maxR) return 1;
			return 0;
		}


		private double CalcRDcsSquared(ref double X, ref double Y, ref double Z)
		{
			return Utilities.Squared(X - Origin.X) +
				   Utilities.Squared(Y - Origin.Y) +
				   Utilities.Squared(Z - Origin.Z);
		}

		#endregion

		#region IDataErrorInfo Interface
		[field: NonSerialized]
		public override event PropertyChangedEventHandler PropertyChanged;

		#region Private Member Variables
		internal CloudDiameterMode cloudDiameterSource;
		private string name;
		#endregion

		#region IDataErrorInfo Öffentliches Verhalten
		private GasType gasDetectorType;
		private bool highlighted;
		private bool isvalid;

		[Browsable(false)]
		public bool IsValid
		{
			get { return isvalid ; }
			set
			{ 
				isvalid = value;
				// Raised through the UI path rather than directly.
				Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsValid");
			}
		}

		[Browsable(false)]
		public string Error => null;

		
		public string this[string columnName]
		{
			get
			{
				// Returns null when the column is valid or unknown. The low alarm must be a
				// non-negative number not above the high alarm, and the high alarm must be a
				// non-negative number not below the low one.
				switch (columnName)
				{
					case "Origin":
						{
							if (Origin == null || !Origin.IsValid())
								return "Origin is not valid";
						}
						break;

					case "LowAlarm":
						{
							if (double.IsNaN(LowAlarm.Value) || LowAlarm.Value < 0 || LowAlarm.Value > HighAlarm.Value)
								return "Low Alarm Setting is not valid";
						}
						break;


					case "HighAlarm":
						{
							if (double.IsNaN(HighAlarm.Value) || HighAlarm.Value < 0 || HighAlarm.Value < LowAlarm.Value)
								return "High Alarm Setting is not valid";
						}
						break;
				} // switch (columnName)

				return null;
			}
		}

		#endregion 
		#endregion

		#region Laborthesen
		internal void RaiseThisProperty(string property)
		{
			Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, property);
		}

		internal override void NotifyPropertyChanged(string propertyName)
		{
			Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
		}
		#endregion

		#region Static Methods
		internal static void UpdateAll()
		{
			// No completion callback is passed, so nothing is notified once all detectors finish.
			InsightApp.Current.AddWorkUnit(UpdateAllAction, null, "Updating Point Gas Detectors");
		}

		internal static void UpdateAllAction()
		{
			if (Detect3D.Project.Current.GasProject.PointGasDetectors == null) return;

			InsightApp.Current.MakeProgressIndeterminate("Updating Point Gas Detectors");
			// Each detector regenerates in parallel without notifying the project, under an
			// indeterminate progress display that is reset afterwards.
			Parallel.For(0, Detect3D.Project.Current.GasProject.PointGasDetectors.Count, (i) =>
			{
				Detect3D.Project.Current.GasProject.PointGasDetectors[i].RegenWithoutProjectNotify(null);
			});
			InsightApp.Current.ResetProgress();
		}

		internal static void RemoveAll()
		{
			// Iterating backwards keeps the indices still to visit valid as items leave the list.
			// All but index 0 are removed silently, and the last one goes through `Remove(null)`
			// instead.
			for (int i = Detect3D.Project.Current.GasProject.PointGasDetectors.Count - 1; i >= 0; i--)
			{
				if (i > 0)
				{
					Detect3D.Project.Current.GasProject.PointGasDetectors[i].RemoveWithoutNotify();
				}
				else
				{
					Detect3D.Project.Current.GasProject.PointGasDetectors[i].Remove(null);
				}
			}
		}
		#endregion
	}
}
