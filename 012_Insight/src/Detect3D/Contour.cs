/*
 * Builds a flat coverage contour for a zone. It slices the zone's 3D grid with an axis-aligned
 * plane at an offset and reads one integer coverage value per grid point from the common zone. For
 * each coverage level it runs a triangle-based marching-squares pass that makes one coloured mesh
 * band, then cuts the bands by the enabled null zones and the sub-zone's bounding mesh. Editing a
 * property marks the contour out of date, and regeneration then runs as a background work unit
 * through RegenInBackground, DoWork and WorkCompleted. SetVisibilityField must run before
 * GenerateEntities. GenerateEntities then rebuilds the shared slice state (nMap, vertices, the
 * intersection caches) before the per-level passes read it.
 */
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Detect3D.UserInterface;
using Detect3D.UserInterface.Custom_Editors;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D
{
	[Serializable]
	[Obfuscation(Feature = "encryptmethod", Exclude = false)]
	public class Contour : IAnalysisObject, IUpToDate, IViewModel, INotifyPropertyChanged, IDataErrorInfo, IDeserializationCallback
	{
		#region Fields
		private bool visible = true;
		private string name = "Contour";
		/// <summary>
		/// Coverage level of each mesh in Entities, index for index; -1 marks the internal-volume
		/// band. ReColor relies on it staying parallel to Entities.
		/// </summary>
		private List<int> validEntityVisibilityLevels = new List<int>();
		/// <summary>
		/// Number of meshes the current generation will produce, used as the divisor that spreads
		/// progress across the levels.
		/// </summary>
		private int progressNumEntities = 1;

		/// <summary>
		/// Display text for each offset system; it is not serialized, so deserialized instances get
		/// it only from this initializer.
		/// </summary>
		[NonSerialized]
		private Dictionary<OffsetSystem, string> offsetSystemDescription = new Dictionary<OffsetSystem, string>{
			{OffsetSystem.Global, "Global"},
			{OffsetSystem.Zone, "Zone"}};
		private bool autoName = true;
		private SimplePlane plane = SimplePlane.XY;
		private LengthPoint contourOffset = new LengthPoint(0.0);

		/// <summary>
		/// Read only by OnDeserialization, which turns it into a SimplePlane when a deserialized
		/// instance has no plane.
		/// </summary>
		private Plane contourPlane;
		/// <summary>
		/// Read only by OnDeserialization, which uses it as the offset when a deserialized instance
		/// has no ContourOffset.
		/// </summary>
		private double contourPlaneOffset;

		private int opacity = 255;
		private bool isUpToDate;

		private int lowerVisibility;
		private int upperVisibility;

		/// <summary>
		/// Coverage value per global zone point, copied from the zone's signed-byte field; points
		/// inside equipment are overwritten with -1 when internal volume is highlighted.
		/// </summary>
		[NonSerialized]
		private int[] visibilityField;
		/// <summary>
		/// Grid index bounds of the slice; along the plane's normal the min and max are equal.
		/// </summary>
		private int imin, jmin, kmin;
		private int imax, jmax, kmax;
		/// <summary>
		/// Index strides for the numbering map: 1 for each in-plane axis and 0 for the axis the
		/// plane cuts.
		/// </summary>
		private int di, dj, dk;
		/// <summary>
		/// Set to the axis numbers of the two in-plane directions: 0,1 for XY, 0,2 for ZX and 1,2
		/// for YZ.
		/// </summary>
		private int dim1, dim2;

		/// <summary>
		/// True while a background regeneration runs; it blocks Visible and Remove and lets
		/// ReportProgress forward values.
		/// </summary>
		private bool isReportingProgress;
		/// <summary>
		/// Last percentage sent, so a value is reported only when it changes.
		/// </summary>
		private int currentProgress;
		private int progressEntityNumber;


		/// <summary>
		/// Set only inside SetName so that the Name setter can tell an automatic rename from a user
		/// edit.
		/// </summary>
		private bool isAutoNaming;

		/// <summary>
		/// Edge-intersection cache keyed by the pair of global point indices. Each entry is an
		/// array indexed by isolevel slot, and it holds the vertex index, with 0 meaning not yet
		/// computed.
		/// </summary>
		[NonSerialized]
		private Dictionary<int, int[]> vertexIntersectionDict;
		/// <summary>
		/// Maps each isolevel seen during one generation to a slot in the arrays of
		/// vertexIntersectionDict, in first-seen order.
		/// </summary>
		[NonSerialized]
		private Dictionary<double, int> isolevelDict;
		/// <summary>
		/// Slice grid points at indices 0 to NumPoints-1, in the same order as nMap, followed by
		/// the interpolated intersection points.
		/// </summary>
		[NonSerialized]
		private List<Point3D> vertices;
		[NonSerialized]
		private List<InsightTriangle> triangles;
		/// <summary>
		/// Maps a local slice index (row-major, ni per row) to the global zone point index.
		/// </summary>
		[NonSerialized]
		private int[] nMap;


		private bool upperVisibilityExtended = false;
		private bool highlightInternalVolume = false;
		private OffsetSystem offsetCoordinateSystem;
		[NonSerialized]
		private List<InsightMesh> entities = new List<InsightMesh>();
		private Zone Zone;
		private SubZone subzone;
		private CommonZone commonZone;
		private bool locked = false;
		private double calculationTime;
		private int ni;
		private int nj;
		/// <summary>
		/// Slice point count ni*nj, set by SetMeshParameters; it sizes nMap and vertices.
		/// </summary>
		private int NumPoints;
		private bool isvalid;

		#endregion Fields

		#region Properties

		[Category("Information")]
		[Description("The name of the contour.")]
		[PropertyOrder(0)]
		public string Name
		{
			get { return name; }
			set
			{
				name = value;

				// Raised before the AutoName check so that listeners see the new name even when
				// auto-naming is about to be switched off.
				NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Name");

				// A name typed by the user turns auto-naming off. SetName raises isAutoNaming
				// around its own assignment so that renames it makes do not turn it off.
				if (!isAutoNaming && AutoName)
					AutoName = false;

				AppViewModel.InvalidateViewport();
			}
		}

		[Category("Information")]
		[DisplayName("Auto-Name")]
		[Description("Sets whether the name automatically updates.")]
		[PropertyOrder(1)]
		public bool AutoName
		{
			get { return autoName; }
			set
			{
				autoName = value;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoName");
				if (AutoName)
					SetName();
			}
		}

		[Browsable(false)]
		public bool IsUpToDate
		{
			get { return isUpToDate; }
			set
			{
				// Captured before the assignment because the regeneration and greying below run
				// only on an actual change.
				bool firePropertyChanged = (value != isUpToDate);
				isUpToDate = value;


				// Becoming up to date while a regeneration reports progress resets the progress
				// display and ends reporting.
				if (isUpToDate && isReportingProgress)
				{
					ReportProgress(0);
					isReportingProgress = false;
				}

				if (firePropertyChanged)
				{
					// When the zones are current, regeneration is requested. RegenInBackground
					// queues work only while IsUpToDate is false, so a change to true just runs
					// its dependency checks. Otherwise, going stale greys and pales the existing
					// meshes on the UI thread.
					if (InProject && Zone.IsUpToDate && CommonZone.IsUpToDate)
						RegenInBackground(null);
					else if (!IsUpToDate && Entities != null)
						Insight.InsightApp.InUIThread(() =>
					   {
						   Entities.ForEach(e => e.Color = Utilities.MakeGrayscale(Utilities.MakePaler(e.Color, 0.5)));
						   AppViewModel.InvalidateViewport();
					   });
				}


				NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
			}
		}

		[Category("Coverage Range")]
		[DisplayName("Lower Coverage")]
		[Description("The lower value of the coverage range covered by the contour.")]
		[PropertyOrder(0)]
		public int LowerVisibility
		{
			get { return lowerVisibility; }
			set
			{

				if (lowerVisibility == value)
					return;

				// Keeps lower no greater than upper by swapping. Example: with lower 1 and upper
				// 3, setting lower to 5 gives lower 3 and upper 5. Both values are therefore
				// announced.
				if (value > upperVisibility)
				{
					lowerVisibility = upperVisibility;
					upperVisibility = value;
				}
				else
					lowerVisibility = value;


				NotifyPropertyChanged.Raise(PropertyChanged, this, "LowerVisibility");
				NotifyPropertyChanged.Raise(PropertyChanged, this, "UpperVisibility");

				IsUpToDate = false;

			}
		}

		[Category("Coverage Range")]
		[DisplayName("Upper Coverage")]
		[Description("The upper value of the coverage range covered by the contour.")]
		[PropertyOrder(1)]
		public int UpperVisibility
		{
			get { return upperVisibility; }
			set
			{
				if (upperVisibility == value)
					return;

				// Mirror of the LowerVisibility rule. Example: with lower 2 and upper 4, setting
				// upper to 1 gives lower 1 and upper 2.
				if (value < lowerVisibility)
				{
					upperVisibility = lowerVisibility;
					lowerVisibility = value;
				}
				else
					upperVisibility = value;

				NotifyPropertyChanged.Raise(PropertyChanged, this, "LowerVisibility");
				NotifyPropertyChanged.Raise(PropertyChanged, this, "UpperVisibility");

				IsUpToDate = false;
			}
		}

		[Category("Coverage Range")]
		[DisplayName("Upper Coverage Extended")]
		[Description("If this is selected, the upper coverage of the contour includes all values above the upper visiblity value.")]
		[PropertyOrder(2)]
		public bool UpperVisibilityExtended
		{
			get { return upperVisibilityExtended; }
			set
			{
				if (upperVisibilityExtended == value)
					return;

				upperVisibilityExtended = value;

				NotifyPropertyChanged.Raise(PropertyChanged, this, "UpperVisibilityExtended");

				IsUpToDate = false;
			}
		}

		[Category("Coverage Range")]
		[DisplayName("Highlight Internal Volume")]
		[Description("If true, this separates the zero-coverage areas of the contour depending on whether the area is inside equipment.")]
		[PropertyOrder(3)]
		public bool HighlightInternalVolume
		{
			get { return highlightInternalVolume; }
			set
			{
				// Assigns and notifies every time, but marks the contour stale only on a real
				// change.
				bool generate = (value != highlightInternalVolume);
				highlightInternalVolume = value;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "HighlightInternalVolume");
				if (generate)
					IsUpToDate = false;
			}
		}

		[Browsable(false)]
		internal int NumContourLevels
		{
			// Inclusive count of levels; for example, lower 2 and upper 4 give 3.
			get { return UpperVisibility - LowerVisibility + 1; }
		}

		[Category("Information")]
		[DisplayName("Plane")]
		[Description("The plane of the contour.")]
		[PropertyOrder(5)]
		[Editor(typeof(SimplePlaneEditor), typeof(SimplePlaneEditor))]
		public SimplePlane Plane
		{
			get { return plane; }
			set
			{
				plane = value;
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "ContourPlane");
				if (AutoName)
					SetName();
			}
		}

		[Category("Information")]
		[DisplayName("Plane Offset")]
		[Description("The offset of the contour from the base plane.")]
		[PropertyOrder(6)]
		[Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
		public LengthPoint ContourOffset
		{
			get { return contourOffset; }
			set
			{
				contourOffset = value;
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "ContourOffset");
				if (AutoName)
					SetName();
			}
		}

		[Category("Information")]
		[DisplayName("Plane Offset System")]
		[Description("The co-ordinate system used for the plane offset.")]
		[PropertyOrder(7)]
		public OffsetSystem OffsetCoordinateSystem
		{
			get { return offsetCoordinateSystem; }
			set
			{
				if (value == offsetCoordinateSystem)
					return;

				offsetCoordinateSystem = value;
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "OffsetCoordinateSystem");
				NotifyPropertyChanged.Raise(PropertyChanged, this, "OffsetSystemDescription");
				if (AutoName)
					SetName();
			}
		}

		[Browsable(false)]
		public Dictionary<OffsetSystem, string> OffsetSystemDescription
		{
			get { return offsetSystemDescription; }
		}

		[Category("Information")]
		[DisplayName("Sub-Zone")]
		[Description("The sub-zone associated with the contour.")]
		[PropertyOrder(3)]
		[Editor(typeof(SubZoneEditor), typeof(SubZoneEditor))]
		public SubZone Subzone
		{
			get { return subzone; }
			set
			{
				// A sub-zone that is not part of the project is stored as null, which also drops
				// the sub-zone cut in GenerateEntities.
				subzone = ((value != null && !value.InProject) ? null : value);
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "Subzone");
				NotifyPropertyChanged.Raise(PropertyChanged, this, "RiskGrade");
			}
		}

		[Category("Information")]
		[DisplayName("Zone")]
		[Description("The zone associated with the contour.")]
		[PropertyOrder(2)]
		public CommonZone CommonZone
		{
			get { return commonZone; }
			set
			{
				if (commonZone == value)
					return;

				// Switching between a fire zone and a gas zone moves this contour between the fire
				// and gas project contour lists, but only if it is already in the list it leaves.
				if (value != null && commonZone != null && value.IsFireZone != commonZone.IsFireZone)
				{
					if (commonZone.IsFireZone)
					{
						if (Project.Current.FireProject.Contours.Contains(this))
						{
							Project.Current.FireProject.Contours.Remove(this);
							Project.Current.GasProject.Contours.Add(this);
						}
					}
					else
					{
						if (Project.Current.GasProject.Contours.Contains(this))
						{
							Project.Current.GasProject.Contours.Remove(this);
							Project.Current.FireProject.Contours.Add(this);
						}
					}

					NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.FireProject, "Contours");
					NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GasProject, "Contours");

				}

				commonZone = value;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "CommonZone");
				NotifyPropertyChanged.Raise(PropertyChanged, this, "RiskGrade");
				IsUpToDate = false;


				// A null zone leaves Zone and the visibility field untouched, so GenerateEntities
				// still sees the previous base zone.
				if (commonZone != null)
				{
					Zone = commonZone.BaseZone;
					SetVisibilityField();
				}

				if (AutoName)
					SetName();
			}
		}

		[Category("Information")]
		[DisplayName("Risk Grade")]
		[Description("The current risk grade being shown on the contour.")]
		[PropertyOrder(4)]
		[ReadOnly(true)]
		public RiskGrade RiskGrade
		{
			// Sub-zone grade takes precedence over the zone's base grade, which takes precedence
			// over the default.
			get
			{
				if (Subzone != null)
					return Subzone.RiskGrade;
				if (CommonZone != null)
					return CommonZone.BaseZone.RiskGrade;
				return RiskGrade.Default;
			}
		}


		[Browsable(false)]
		public bool Locked
		{
			get { return locked; }
			set
			{
				locked = value;

				NotifyPropertyChanged.Raise(PropertyChanged, this, "Locked");
			}
		}

		[Category("Appearance")]
		[Description("The visibility of the contour in the main window.")]
		public bool Visible
		{
			get { return visible; }
			set
			{
				// Visibility changes are ignored during regeneration, while DoWork and
				// WorkCompleted own the viewport entities.
				if (isReportingProgress)
					return;

				// A repeated hide is skipped, but a repeated show adds the entities to the
				// viewport again.
				if (!visible && !value) //the visibility (current and new) are both false, so do nothing
					return;
				visible = value;

				AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible);
				NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Visible");

				// The legend is hidden only when no isovolume or contour in either the fire or the
				// gas project is visible; showing any contour turns it back on.
				if (!visible)
				{
					if (Project.Current.FireProject.Isovolumes.Count == 0 || Project.Current.FireProject.Isovolumes.All(i => !i.Visible))
						if (Project.Current.GasProject.Isovolumes.Count == 0 || Project.Current.GasProject.Isovolumes.All(i => !i.Visible))
							if (Project.Current.FireProject.Contours.Count == 0 || Project.Current.FireProject.Contours.All(c => !c.Visible))
								if (Project.Current.GasProject.Contours.Count == 0 || Project.Current.GasProject.Contours.All(c => !c.Visible))
									Project.Current.ProjectSettings.LegendVisible = false;
				}


				else
					Project.Current.ProjectSettings.LegendVisible = true;

				AppViewModel.InvalidateViewport();
			}
		}

		[Category("Appearance")]
		[Description("The opacity of the contour, from 0 (fully transparent) to 255 (fully opaque)")]
		public int Opacity
		{
			get { return opacity; }
			set
			{
				// Clamped to the 0 to 255 alpha range; for example, 300 becomes 255 and -5 becomes
				// 0. The new alpha is applied to the existing mesh colours without regenerating.
				value = Math.Min(value, 255);
				value = Math.Max(value, 0);

				if (opacity != value)
				{
					opacity = value;

					foreach (var e in Entities)
						e.Color = Color.FromArgb(opacity, e.Color);

					NotifyPropertyChanged.Raise(PropertyChanged, this, "Opacity");
					AppViewModel.InvalidateViewport();
				}
			}
		}

		[Browsable(false)]
		[Category("Information")]
		[DisplayName("Calculation time")]
		[Description("The time taken to calculate the contour (ms).")]
		[ReadOnly(true)]
		public double CalculationTime
		{
			get { return calculationTime; }
			set
			{
				calculationTime = value;

				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CalculationTime");
			}
		}

		#endregion

		#region Internal Properties


		[Browsable(false)]
		internal devDept.Eyeshot.Layer Layer
		{
			get { return AppViewModel.Viewport.ContourLayer; }
		}

		[Browsable(false)]
		internal LeaderAndText PreviewLabel { get; private set; }

		[Browsable(false)]
		internal List<InsightMesh> Entities
		{
			get { return entities; }
			set { entities = value; }
		}

		#endregion
		#region Commands

		[Browsable(false)]
		public ICommand RemoveCommand
		{
			get
			{
				// A new command object is created on each read.
				return new DelegateCommand(Remove);
			}
		}
		[Browsable(false)]
		public ICommand RegenCommand
		{
			get
			{
				return new DelegateCommand(RegenInBackground);
			}
		}
		#endregion Commands

		#region Internal Properties
		/// <summary>
		/// Same value as NumContourLevels.
		/// </summary>
		[Browsable(false)]
		internal int numContours { get { return UpperVisibility - LowerVisibility + 1; } }
		[Browsable(false)]
		internal bool WithinLimits
		{
			// Tests the global offset against the zone's extent along the plane's normal. Example:
			// for an XY plane, a zone spanning Z 0 to 10 and an offset of 5, the result is true.
			// Zone must not be null.
			get
			{
				SimplePlane plane = Plane;
				LengthPoint3D minp = Utilities.GetMinPoint(Zone.Point1, Zone.Point2);
				LengthPoint3D maxp = Utilities.GetMaxPoint(Zone.Point1, Zone.Point2);


				double off = CalcGlobalOffset();


				if (plane.IsXYPlane)
					if ((off >= minp.Z) && (off <= maxp.Z))
						return true;

				if (plane.IsZXPlane)
					if ((off >= minp.Y) && (off <= maxp.Y))
						return true;

				if (plane.IsYZPlane)
					if ((off >= minp.X) && (off <= maxp.X))
						return true;

				return false;
			}
		}

		/// <summary>
		/// Returns whether the contour is currently assigned to a project.
		/// </summary>
		internal bool InProject
		{
			get
			{
				// Checks the combined contour list of the current project, fire and gas.
				return ((Project.Current != null) && (Project.Current.AllContours.Contains(this)));
			}
		}
		#endregion
		/// <summary>
		/// Creates a contour with no zone; GenerateEntities then returns an empty list because Zone
		/// is null.
		/// </summary>
		internal Contour()
			: this(null, SimplePlane.XY, new LengthPoint(), 0, 0)
		{
		}
		internal Contour(CommonZone zone, SimplePlane plane, double offset, int _lowerVisibility, int _upperVisibility,
			bool extended = false, bool highlightInternal = false, string name = "",
			OffsetSystem system = OffsetSystem.Zone, bool silent = false)
			: this(zone, plane, new LengthPoint(offset), _lowerVisibility, _upperVisibility, extended, highlightInternal, name, system, silent)
		{
		}
		public Contour(CommonZone zone, SimplePlane plane, LengthPoint offset, int _lowerVisibility, int _upperVisibility,
			bool extended = false, bool highlightInternal = false, string name = "", OffsetSystem system = OffsetSystem.Zone,
			bool silent = false)
		{
			// An explicit name switches AutoName off through the Name setter, so the setters below
			// do not overwrite it. With an empty name, each setter below renames the contour.
			if (name != "")
				Name = name;

			HighlightInternalVolume = highlightInternal;

			// The plane is cloned so that later edits to the caller's plane do not affect this
			// contour.
			Plane = plane.DeepClone();
			ContourOffset = new LengthPoint(offset);

			OffsetCoordinateSystem = system;

			// Setting the zone here also sets Zone and builds the visibility field, which
			// GenerateEntities below needs.
			CommonZone = zone;

			// The field is written directly and the order is applied through the UpperVisibility
			// setter, which swaps when the upper argument is below the lower one and differs from
			// the current upper value.
			lowerVisibility = _lowerVisibility;
			UpperVisibility = _upperVisibility;

			UpperVisibilityExtended = extended;

			// The property setters above each marked the contour stale. Generating here and then
			// setting IsUpToDate to true leaves a fresh instance up to date.
			Entities = GenerateEntities();


			IsUpToDate = true;
			this.Validate();

			// Silent construction skips the preview label, so Preview leaves the label alone when
			// it is null.
			if (!silent)
			{
				InsightApp.InUIThread(() =>
				{
					// Do work that should be done on the UI thread


					PreviewLabel = ProjectOptions.DefaultLabel(new Point3D(0, 0, 0), "Preview: Contour");
					// Do more work that should be done on the UI thread
					AppViewModel.InvalidateViewport();
				});
			}
		}

		void SetName()
		{
			// The Name setter reads isAutoNaming to avoid switching auto-naming off during this
			// assignment.
			isAutoNaming = AutoName;
			// Format: the plane's normal text in lower case, " = ", the offset, " Contour", and
			// the base zone name in brackets when there is one.
			Name = Plane.NormalString.ToLowerInvariant() + " = " + ContourOffset.ToNeatString() + " Contour" + ((CommonZone != null && CommonZone.BaseZone != null) ? " (" + CommonZone.BaseZone.Name + ")" : "");
			isAutoNaming = false;
		}

		private double CalcGlobalOffset()
		{
			// A global offset is used as it is; a zone offset is added to the zone origin's
			// coordinate along the plane's normal.
			if (OffsetCoordinateSystem == OffsetSystem.Global)
				return ContourOffset.Value;

			return GetZoneOffset() + ContourOffset.Value;
		}

		private double GetZoneOffset()
		{
			// An XY plane uses origin Z and a ZX plane uses origin Y; YZ and any other plane fall
			// through to origin X.
			if (Zone == null)
				return 0;
			if (Plane.IsXYPlane)
				return Zone.Origin.Z;
			return ((Plane.IsZXPlane) ? Zone.Origin.Y : Zone.Origin.X);
		}

		public void Remove(object param = null)
		{
			// Removal is refused during regeneration because the background work still replaces
			// Entities.
			if (isReportingProgress)
			{
				InsightApp.IssueInfo("This item cannot be removed as it is currently updating. Please wait until the update is complete, and then remove the item.", "Remove Info");
				return;
			}

			// The list to remove from is chosen by zone type: fire zones use the fire list and
			// anything else, including a null zone, uses the gas list.
			if (CommonZone is Detect3D.FireMapping.FireZone)
				Project.Current.FireProject.Contours.Remove(this);
			else
				Project.Current.GasProject.Contours.Remove(this);

			AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false);

			// The legend is hidden once no isovolume and no contour in the project is visible.
			if (Project.Current.AllIsovolumes.Count == 0 || Project.Current.AllIsovolumes.All(i => !i.Visible))
				if (Project.Current.AllContours.Count == 0 || Project.Current.AllContours.All(c => !c.Visible))
					Project.Current.ProjectSettings.LegendVisible = false;

			AppViewModel.InvalidateViewport(false);

			Project.Current.NotifyDisplayObjectsChanged(true);
		}

		/// <summary>
		/// Shows the contour in the preview layer. When the plane crosses the zone it generates and
		/// shows the real meshes, which also replaces Entities. Otherwise it shows a
		/// half-transparent red quad over the zone's cross-section at the offset so that the
		/// misplaced plane is still visible.
		/// </summary>
		public void Preview()
		{

			if (CommonZone == null)
				return;

			devDept.Eyeshot.Layer previewLayer = AppViewModel.Viewport.PreviewLayer;
			double offset = CalcGlobalOffset();

			Point3D p1;
			Point3D p2;
			Point3D p3;
			Point3D p4;
			bool planeIsContained;
			// The four corners span the zone's bounding box in the two in-plane axes, at the
			// offset along the normal.
			var minp = Utilities.GetMinPoint(Zone.Point1, Zone.Point2);
			var maxp = Utilities.GetMaxPoint(Zone.Point1, Zone.Point2);
			if (Plane.IsXYPlane)
			{
				p1 = new Point3D(minp.X, minp.Y, offset);
				p2 = new Point3D(maxp.X, minp.Y, offset);
				p3 = new Point3D(maxp.X, maxp.Y, offset);
				p4 = new Point3D(minp.X, maxp.Y, offset);
				planeIsContained = (offset >= minp.Z && offset <= maxp.Z);
			}
			else if (Plane.IsYZPlane)
			{
				p1 = new Point3D(offset, minp.Y, minp.Z);
				p2 = new Point3D(offset, minp.Y, maxp.Z);
				p3 = new Point3D(offset, maxp.Y, maxp.Z);
				p4 = new Point3D(offset, maxp.Y, minp.Z);
				planeIsContained = (offset >= minp.X && offset <= maxp.X);
			}
			else if (Plane.IsZXPlane)
			{
				p1 = new Point3D(minp.X, offset, minp.Z);
				p2 = new Point3D(maxp.X, offset, minp.Z);
				p3 = new Point3D(maxp.X, offset, maxp.Z);
				p4 = new Point3D(minp.X, offset, maxp.Z);
				planeIsContained = (offset >= minp.Y && offset <= maxp.Y);
			}
			else
			{
				p1 = new Point3D();
				p2 = new Point3D();
				p3 = new Point3D();
				p4 = new Point3D();
				planeIsContained = false;
			}

			// Refreshed first so that the preview reflects the current risk grade and
			// internal-volume setting.
			SetVisibilityField();
			if (planeIsContained)
			{
				Entities = GenerateEntities();
				if (PreviewLabel != null)
				{
					// The label is anchored at the first vertex of the first non-empty mesh, or at
					// the quad corner when there are no vertices.
					var firstMesh = Entities.FirstOrDefault(m => m.Vertices != null && m.Vertices.Length > 0);
					PreviewLabel.AnchorPoint = (firstMesh != null)
						? new Point3D(firstMesh.Vertices[0].X, firstMesh.Vertices[0].Y, firstMesh.Vertices[0].Z)
						: p1;
					PreviewLabel.Visible = true;
				}
				AppViewModel.Viewport.AddRemoveEntities(Entities, previewLayer, true);
			}
			else
			{
				var quad = new Quad(p1, p2, p3, p4)
					{
						ColorMethod = colorMethodType.byEntity,
						Color = Color.FromArgb(128, Color.Red)
					};
				if (PreviewLabel != null)
				{
					PreviewLabel.AnchorPoint = p1;
					PreviewLabel.Visible = true;
				}
				AppViewModel.Viewport.AddRemoveEntities(quad, previewLayer, true);
			}
		}

		/// <summary>
		/// Replaces the meshes with a single half-transparent quad across the zone, in the lower
		/// level's colour. The level list is reset alongside so that ReColor stays aligned.
		/// LowerVisibility must be a valid index into the coverage colours.
		/// </summary>
		internal void AddQuadEntity()
		{
			double offset = CalcGlobalOffset();
			Point3D pp1;
			Point3D pp2;
			Point3D pp3;
			Point3D pp4;
			var minp = Utilities.GetMinPoint(Zone.Point1, Zone.Point2);
			var maxp = Utilities.GetMaxPoint(Zone.Point1, Zone.Point2);
			if (Plane.IsXYPlane)
			{
				pp1 = new Point3D(minp.X, minp.Y, offset);
				pp2 = new Point3D(maxp.X, minp.Y, offset);
				pp3 = new Point3D(maxp.X, maxp.Y, offset);
				pp4 = new Point3D(minp.X, maxp.Y, offset);
			}
			else if (Plane.IsYZPlane)
			{
				pp1 = new Point3D(offset, minp.Y, minp.Z);
				pp2 = new Point3D(offset, minp.Y, maxp.Z);
				pp3 = new Point3D(offset, maxp.Y, maxp.Z);
				pp4 = new Point3D(offset, maxp.Y, minp.Z);
			}
			else if (Plane.IsZXPlane)
			{
				pp1 = new Point3D(minp.X, offset, minp.Z);
				pp2 = new Point3D(maxp.X, offset, minp.Z);
				pp3 = new Point3D(maxp.X, offset, maxp.Z);
				pp4 = new Point3D(minp.X, offset, maxp.Z);
			}
			else
			{
				pp1 = new Point3D();
				pp2 = new Point3D();
				pp3 = new Point3D();
				pp4 = new Point3D();
			}

			InsightMesh mesh = new InsightMesh(new Quad(pp1, pp2, pp3, pp4))
				{
					ColorMethod = colorMethodType.byEntity,
					Color = Color.FromArgb(128, Project.Current.ProjectSettings.CoverageColors[LowerVisibility])
				};
			Entities = new List<InsightMesh> { mesh };
			validEntityVisibilityLevels = new List<int> { LowerVisibility };
		}

		internal void RegenInBackground(object param)
		{
			// A null or true parameter first refreshes stale dependencies; false or any other
			// object skips straight to queuing. Stale detectors are updated for the zone's type,
			// fire or gas.
			if ((param == null || (param is bool && (bool) param)))
			{
				if (CommonZone.IsFireZone && Project.Current.FireProject.FlameDetectors.Count > 0)
				{
					if (Project.Current.FireProject.FlameDetectors.Any((d) => { return !d.IsUpToDate; }))
						FlameDetector.UpdateAll();
				}

				if (!CommonZone.IsFireZone && Project.Current.GasProject.AllGasDetectors.Count > 0)
					if (Project.Current.GasProject.AllGasDetectors.Any((d) => { return !d.IsUpToDate; }))
					{
						PointGasDetector.UpdateAll();
						LineGasDetector.UpdateAll();
						AcousticLeakDetector.UpdateAll();
					}

				// In automatic update mode, the method returns after starting a stale zone's
				// regeneration, without queuing this contour; in other modes it continues and
				// queues the contour as well.
				if (!Zone.IsUpToDate)
				{
					Zone.RegenInBackground();
					if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
						return;
				}

				if (!CommonZone.IsUpToDate)
				{
					CommonZone.RegenInBackground();
					if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
						return;
				}
			}

			// Queued only when stale; DoWork runs as the work unit and WorkCompleted runs when it
			// finishes.
			if (!IsUpToDate)
				InsightApp.Current.AddWorkUnit(new System.Action(DoWork), new System.Action(WorkCompleted), "Updating Contour '" + Name + "'");
		}

		/// <summary>
		/// Runs as the queued work unit. It takes the old meshes out of the viewport before the
		/// list is replaced, so WorkCompleted can add the new list without leaving stale entities
		/// behind.
		/// </summary>
		private void DoWork()
		{
			currentProgress = 0;
			// Set before generation so that MarchingSquares' progress reports are forwarded and
			// user visibility changes and removal are blocked.
			isReportingProgress = true;
			if (Visible)
				AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, false);
			SetVisibilityField();
			Entities = GenerateEntities();
		}

		private void WorkCompleted()
		{
			if (Visible)
				AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true);
			AppViewModel.InvalidateViewport();
			// Becomes up to date only if the common zone is still current, so a zone change during
			// the work leaves the contour stale. The setter also ends progress reporting.
			IsUpToDate = CommonZone.IsUpToDate;
			ReportProgress(0);
			currentProgress = 0;
			isReportingProgress = false;
		}

		/// <summary>
		/// Reapplies colours from the current project settings without regenerating, using the
		/// level recorded for each mesh: -1 gives the internal colour, a level past the defined
		/// colours gives the undefined colour, and any other level gives its coverage colour at the
		/// current opacity.
		/// </summary>
		internal void ReColor()
		{
			if (Entities == null) return;
			int count = Entities.Count;

			for (int j = 0; j < count; j++)
			{
				if (validEntityVisibilityLevels[j] < Project.Current.ProjectSettings.NumDefinedColors)
				{
					if (validEntityVisibilityLevels[j] < 0)
					{
						Entities[j].Color = Project.Current.ProjectSettings.InternalColor;
					}
					else
						Entities[j].Color = Color.FromArgb(Opacity, Project.Current.ProjectSettings.CoverageColors[validEntityVisibilityLevels[j]]);
				}
				else Entities[j].Color = Project.Current.ProjectSettings.UndefVisibilityColor;
			}
		}
		internal List<InsightMesh> GenerateEntities()
		{
			int numberOfLevelsToDraw;
			// An extra band at level -1 is drawn only when internal volume is highlighted and the
			// range starts at 0. Example: lower 0 and upper 2 draw levels -1, 0, 1, 2.
			bool isInternal = (HighlightInternalVolume && LowerVisibility == 0);
			numberOfLevelsToDraw = (isInternal) ? (NumContourLevels + 1) : NumContourLevels;
			progressNumEntities = numberOfLevelsToDraw;
			progressEntityNumber = 0;
			List<InsightMesh> entities = new List<InsightMesh>(numberOfLevelsToDraw);
			// Reset before the early returns so that it matches an empty result.
			validEntityVisibilityLevels = new List<int>();

			int level;

			// An empty list is returned when there is no plane, when the zone is missing or stale,
			// or when the offset lies outside the zone.
			if (Plane == null)
				return entities;

			if (Zone == null || !Zone.IsUpToDate) return entities;

			// Must run before WithinLimits and the map builders, because it sets the slice bounds,
			// ni, nj and NumPoints they use.
			SetMeshParameters();

			//Check if the offset is within the mesh limits
			if (!WithinLimits) return entities;

			// Built once per generation; every level then shares nMap, the grid vertices and the
			// intersection caches, so adjacent bands reuse the same boundary points.
			GenerateNumberingMap();
			GeneratePoints();

			InsightMesh res;
			for (int j = 0; j < numberOfLevelsToDraw; j++)
			{
				if (isInternal)
					level = (j == 0) ? -1 : LowerVisibility + j - 1;
				else
					level = LowerVisibility + j;

				progressEntityNumber = progressEntityNumber + 1;

				// With the extended option, only the last level also takes in all higher values.
				if (UpperVisibilityExtended && j == numberOfLevelsToDraw - 1)
					res = MarchingSquaresExtended(level);
				else
					res = MarchingSquares(level);
				// A level with no triangles yields null and is left out, so the mesh count can be
				// lower than the number of levels.
				if (res != null)
				{
					#region Assign color of entity
					res.ColorMethod = colorMethodType.byEntity;

					if (level < 0)
						res.Color = Project.Current.ProjectSettings.InternalColor;
					else if (level > Project.Current.ProjectSettings.NumDefinedColors - 1)
						res.Color = Project.Current.ProjectSettings.UndefVisibilityColor;
					else
						res.Color = Color.FromArgb(Opacity, Project.Current.ProjectSettings.CoverageColors[Math.Max(level, 0)]);
					#endregion
					entities.Add(res);
					validEntityVisibilityLevels.Add(level);
				}
			}

			// Each enabled null-zone box cuts every band, and the sub-zone's bounding mesh cuts
			// them afterwards with the flag set to true.
			var NullZones = this.Zone.Nullzones.Where((NullZone nz) => nz.Enabled);
			foreach (NullZone item in NullZones)
			{
				InsightMesh mesh = new InsightMesh(Utilities.SharpBox(item.Origin, item.Extents), true);
				InsightMeshOctree insightMeshOctree = new InsightMeshOctree(mesh, 3, 1);
				foreach (InsightMesh current in entities)
				{
					current.CutBy(mesh, false, insightMeshOctree);
				}
			}
			if (Subzone != null)
			{
				InsightMesh boundingMesh = Subzone.boundingMesh;
				if (boundingMesh != null)
				{
					InsightMeshOctree insightMeshOctree2 = new InsightMeshOctree(boundingMesh, 3, 1);
					foreach (InsightMesh current2 in entities)
					{
						current2.CutBy(boundingMesh, true, insightMeshOctree2);
					}
				}
			}
			return entities;
		}
		/// <summary>
		/// Fills nMap so that local slice index maps to global zone index. Example: for an XY slice
		/// with i from 2 to 4 and j from 1 to 2, point (i=3, j=2) has key 1 + 1*3 = 4 and global
		/// index 3 + 2*ni + k*ni*nj.
		/// </summary>
		private void GenerateNumberingMap()
		{
			nMap = new int[NumPoints];

			int i, j, k;
			for (k = kmin; k <= kmax; k++)
				for (j = jmin; j <= jmax; j++)
					for (i = imin; i <= imax; i++)
					{
						// The zero stride of the cut axis removes that axis from the key, so the
						// keys run from 0 to ni*nj-1.
						int key = (i - imin) * di + (j - jmin) * dj * (imax - imin + 1) +
								  (k - kmin) * dk * (imax - imin + 1) * (jmax - jmin + 1);
						nMap[key] = i + j * Zone.ni + k * Zone.ni * Zone.nj;
					}
		}
		/// <summary>
		/// Appends one point per slice grid node in the same k, j, i order as GenerateNumberingMap,
		/// so vertices[key] is the position of local point key. The intersection caches are cleared
		/// here as well.
		/// </summary>
		private void GeneratePoints()
		{
			vertices = new List<Point3D>(NumPoints);
			vertexIntersectionDict = new Dictionary<int, int[]>();
			isolevelDict = new Dictionary<double, int>();

			for (int k = kmin; k <= kmax; k++)
				for (int j = jmin; j <= jmax; j++)
					for (int i = imin; i <= imax; i++)
					{
						#region POINTS

						// Positions come from the zone's minimum point plus index times spacing.
						double x = Zone.MinPoint.X + i * Zone.Dx;
						double y = Zone.MinPoint.Y + j * Zone.Dy;
						double z = Zone.MinPoint.Z + k * Zone.Dz;
						vertices.Add(new Point3D(x, y, z));

						#endregion
					}
		}

		/// <summary>
		/// Sets the slice bounds from the zone's in-zone index range, then collapses the normal
		/// axis to one layer nearest the offset and sets that axis's stride to zero.
		/// </summary>
		private void SetMeshParameters()
		{
			imin = Zone.MinInZonei;
			jmin = Zone.MinInZonej;
			kmin = Zone.MinInZonek;

			imax = Zone.MaxInZonei;
			jmax = Zone.MaxInZonej;
			kmax = Zone.MaxInZonek;

			di = 1;
			dj = 1;
			dk = 1;

			//Different cases depending on which plane we have
			double off = CalcGlobalOffset();

			if (Plane.IsXYPlane)
			{
				// The layer index is the rounded (offset - min) / spacing clamped to the grid.
				// Example: an offset of 5.3, a minimum Z of 0 and a Dz of 2 give 2.65, which
				// rounds to 3; Math.Round rounds halves to even, so 2.5 gives 2.
				ni = Zone.InZoneNi;
				nj = Zone.InZoneNj;
				//force to be in the valid range for indexing / mathematically valid
				kmin = Math.Max(Math.Min((int)Math.Round((off - Zone.MinPoint.Z) / Zone.Dz), Zone.nk - 1), 0);
				kmax = kmin;
				dk = 0;
				dim1 = 0;
				dim2 = 1;
			}
			else if (Plane.IsZXPlane)
			{
				ni = Zone.InZoneNi;
				nj = Zone.InZoneNk;

				//force to be in the valid range for indexing / mathematically valid
				jmin = Math.Max(Math.Min((int)Math.Round((off - Zone.MinPoint.Y) / Zone.Dy), Zone.nj - 1), 0);
				jmax = jmin;
				dj = 0;
				dim1 = 0;
				dim2 = 2;
			}
			else if (Plane.IsYZPlane)
			{
				ni = Zone.InZoneNj;
				nj = Zone.InZoneNk;

				//force to be in the valid range for indexing / mathematically valid
				imin = Math.Max(Math.Min((int)Math.Round((off - Zone.MinPoint.X) / Zone.Dx), Zone.ni - 1), 0);
				imax = imin;
				di = 0;
				dim1 = 1;
				dim2 = 2;
			}

			// Grid size of the slice in its two in-plane directions.
			NumPoints = ni * nj;
		}

		/// <summary>
		/// Loads the coverage field for this contour's risk grade. When the zone is stale or lacks
		/// that grade, it falls back to the first field present, or to all zeros if there is none.
		/// CommonZone must be set.
		/// </summary>
		private void SetVisibilityField()
		{

			sbyte[] field;
			var reference = this.RiskGrade.GetReference(this.CommonZone.IsFireZone);

			if (CommonZone.IsUpToDate && CommonZone.PointVisibility.ContainsKey(reference))
				field = CommonZone.PointVisibility[reference];
			else
				field = (CommonZone.PointVisibility.Count > 0) ? CommonZone.PointVisibility.Values.First() : new sbyte[CommonZone.BaseZone.numPoints];

			// The field is copied into ints so that the value -1 can be written for internal
			// points without touching the zone's data.
			visibilityField = null;

			if (field != null)
			{
				visibilityField = new int[field.Length];
				for (int i = 0; i < field.Length; i++)
					visibilityField[i] = field[i];
			}

			// With internal volume highlighted, every point inside equipment is set to -1, so it
			// drops below all coverage levels and only the level -1 band picks it up.
			if (!Zone.IgnoreInternalCalcs && HighlightInternalVolume)
				for (int i = 0; i < Zone.numPoints; i++)
					if (!Zone.External[i])
						visibilityField[i] = -1;
		}

		/// <summary>
		/// Selects exactly the integer isoValue: for example, 3 becomes the band from 2.5 to 3.5,
		/// and since values are integers only 3 lies inside it.
		/// </summary>
		private InsightMesh MarchingSquares(int isoValue)
		{
			return MarchingSquares(isoValue - 0.5, isoValue + 0.5);
		}
		/// <summary>
		/// Handles a triangle whose vertex v0 falls in a different class from the other two, which
		/// share a class, where v0 is not itself the one in the band. It emits a quad as two
		/// triangles between the lower and upper crossings, using an in-band corner itself in place
		/// of its crossing. n holds local indices.
		/// </summary>
		internal void configMTri0(double lowerValue, double upperValue, int v0, int v1, int v2, int[] n)
		{
			int n0 = nMap[n[v0]];
			int n1 = nMap[n[v1]];
			int n2 = nMap[n[v2]];

			int val0 = visibilityField[n0];
			int val1 = visibilityField[n1];
			int val2 = visibilityField[n2];

			// A lower v0 means the band lies toward v1 and v2, so the upper crossings sit nearer
			// those vertices; otherwise the roles of lower and upper are reversed.
			bool swapped = (val0 < val1);

			int meshvert0;
			int meshvert1;
			int meshvert2;
			int meshvert3;
			if (swapped)
			{
				meshvert0 = (isWithin(lowerValue, upperValue, val1)) ? n[v1] : VertexInterpolation2D(upperValue, n[v0], n[v1]);
				meshvert1 = (isWithin(lowerValue, upperValue, val2)) ? n[v2] : VertexInterpolation2D(upperValue, n[v0], n[v2]);

				meshvert2 = VertexInterpolation2D(lowerValue, n[v0], n[v1]);
				meshvert3 = VertexInterpolation2D(lowerValue, n[v0], n[v2]);
			}
			else
			{
				meshvert0 = VertexInterpolation2D(upperValue, n[v0], n[v1]);
				meshvert1 = VertexInterpolation2D(upperValue, n[v0], n[v2]);

				meshvert2 = (isWithin(lowerValue, upperValue, val1)) ? n[v1] : VertexInterpolation2D(lowerValue, n[v0], n[v1]);
				meshvert3 = (isWithin(lowerValue, upperValue, val2)) ? n[v2] : VertexInterpolation2D(lowerValue, n[v0], n[v2]);
			}

			// The winding is chosen per branch so that the two triangles share the
			// meshvert1–meshvert2 or meshvert3–meshvert0 diagonal with consistent orientation.
			if (swapped)
			{
				triangles.Add(new InsightTriangle(meshvert1, meshvert0, meshvert2));
				triangles.Add(new InsightTriangle(meshvert1, meshvert2, meshvert3));
			}
			else
			{
				triangles.Add(new InsightTriangle(meshvert3, meshvert2, meshvert0));
				triangles.Add(new InsightTriangle(meshvert3, meshvert0, meshvert1));
			}

		}
		/// <summary>
		/// Handles the case where only v0 lies in the band and v1 and v2 lie together on one side.
		/// It emits the corner triangle cut at the upper isolevel when they are above, or at the
		/// lower isolevel when they are below.
		/// </summary>
		internal void configMTri1(double lowerValue, double upperValue, int v0, int v1, int v2, int[] n)
		{
			int n0 = nMap[n[v0]], n1 = nMap[n[v1]];


			int val0 = visibilityField[n0];
			int val1 = visibilityField[n1];

			double isolevel = (val0 < val1) ? upperValue : lowerValue;

			triangles.Add(new InsightTriangle(n[v0], VertexInterpolation2D(isolevel, n[v0], n[v2]), VertexInterpolation2D(isolevel, n[v0], n[v1])));
		}
		/// <summary>
		/// Handles v0 in the band with one neighbour below and one above. It emits three triangles
		/// fanned from v0 that cover the pentagon bounded by both crossings on the v1–v2 edge and
		/// one crossing on each edge from v0.
		/// </summary>
		internal void configMTri2(double lowerValue, double upperValue, int v0, int v1, int v2, int[] n)
		{
			int n1 = nMap[n[v1]], n2 = nMap[n[v2]];
			int val1 = visibilityField[n1];
			int val2 = visibilityField[n2];

			if (val1 < val2)
			{
				triangles.Add(new InsightTriangle(VertexInterpolation2D(lowerValue, n[v1], n[v2]), VertexInterpolation2D(lowerValue, n[v0], n[v1]), n[v0]));
				triangles.Add(new InsightTriangle(VertexInterpolation2D(upperValue, n[v1], n[v2]), VertexInterpolation2D(lowerValue, n[v1], n[v2]), n[v0]));
				triangles.Add(new InsightTriangle(VertexInterpolation2D(upperValue, n[v0], n[v2]), VertexInterpolation2D(upperValue, n[v1], n[v2]), n[v0]));
			}
			else
			{
				triangles.Add(new InsightTriangle(VertexInterpolation2D(upperValue, n[v1], n[v2]), VertexInterpolation2D(upperValue, n[v0], n[v1]), n[v0]));
				triangles.Add(new InsightTriangle(VertexInterpolation2D(lowerValue, n[v1], n[v2]), VertexInterpolation2D(upperValue, n[v1], n[v2]), n[v0]));
				triangles.Add(new InsightTriangle(VertexInterpolation2D(lowerValue, n[v0], n[v2]), VertexInterpolation2D(lowerValue, n[v1], n[v2]), n[v0]));
			}
		}

		/// <summary>
		/// Inclusive on both ends.
		/// </summary>
		private bool isWithin(double low, double high, int visibility)
		{
			return ((visibility >= low) && (visibility <= high));
		}
		/// <summary>
		/// Returns the vertex index of the point where the edge between local points n0 and n1
		/// crosses isolevel. The point is computed once per edge and isolevel and then reused, so
		/// both triangles and both bands sharing an edge get the same vertex.
		/// </summary>
		internal int VertexInterpolation2D(double isolevel, int n0, int n1)
		{
			int nMap0 = nMap[n0];
			int nMap1 = nMap[n1];
			int visibility0 = visibilityField[nMap0];
			int visibility1 = visibilityField[nMap1];
			//The key is based on the global PVS (nMap), so will be the same for all contours at a given location
			int key = Math.Min(nMap0, nMap1) * NumPoints + Math.Max(nMap0, nMap1);

			Point3D pt = new Point3D();
			bool flag;
			int subkey = 0;

			// Checked before any vertex is added, so it tells whether this edge already has a slot
			// array.
			bool keyPresent = vertexIntersectionDict.ContainsKey(key);
			int isolevelIndex = 0;
			// Each new isolevel gets the next slot; the slot arrays hold NumContourLevels + 1
			// entries.
			if (!isolevelDict.ContainsKey(isolevel))
			{
				isolevelIndex = isolevelDict.Keys.Count;
				isolevelDict.Add(isolevel, isolevelIndex);
			}
			else
			{
				isolevelIndex = isolevelDict[isolevel];
			}
			flag = vertexIntersectionDict.ContainsKey(key);

			// A stored 0 counts as not computed, and the point is then calculated and appended.
			if (keyPresent)
			{
				subkey = vertexIntersectionDict[key][isolevelIndex];
				flag = subkey != 0;
			}
			if (flag)
				return subkey;


			#region CALCULATE POINT

			pt = calcIntersection(isolevel, n0, n1);

			#endregion
			#region ADD VERTEX IF NEEDED
			// New points go after the grid points, so their indices start at NumPoints.
			vertices.Add(pt);
			if (!keyPresent)
				vertexIntersectionDict.Add(key, new int[NumContourLevels + 1]);
			vertexIntersectionDict[key][isolevelIndex] = vertices.Count - 1;
			#endregion

			return vertices.Count - 1;
		}

		/// <summary>
		/// Finds the crossing point along the edge. When internal calculations apply and either
		/// endpoint is inside equipment, the base zone's external intersection is tried first, and
		/// CommonZone.IterateToVertexForAll is used if that returns null. Otherwise
		/// IterateToVertexForAll is used directly.
		/// </summary>
		private Point3D calcIntersection(double isolevel, int n0, int n1)
		{
			int nmap1 = nMap[n0];
			int nmap2 = nMap[n1];
			int val1 = visibilityField[nmap1];
			int val2 = visibilityField[nmap2];

			Point3D pt = new Point3D();


			var in0 = new Point3DLite(vertices[n0].X, vertices[n0].Y, vertices[n0].Z);
			var in1 = new Point3DLite(vertices[n1].X, vertices[n1].Y, vertices[n1].Z);

			if (!(CommonZone.BaseZone.IgnoreInternalCalcs || CommonZone.BaseZone.External[nmap1] && CommonZone.BaseZone.External[nmap2]))
			{
				pt = CommonZone.BaseZone.ExternalIntersection(nmap1, nmap2, in0, in1);
				if (pt != null)
					return pt;
				else
				{
					pt = CommonZone.IterateToVertexForAll(isolevel, in0, in1, val1, val2);

					return pt;
				}
			}

			pt = CommonZone.IterateToVertexForAll(isolevel, in0, in1, val1, val2);

			return pt;
		}

		#region INotifyPropertyChanged Members

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
		/// <summary>
		/// Runs after deserialization. It fills ContourOffset and Plane from the contourPlaneOffset
		/// and contourPlane fields when a deserialized instance lacks them, and defaults the plane
		/// to XY.
		/// </summary>
		public void OnDeserialization(object sender)
		{
			#region Backwards compat
			if (ContourOffset == null)
				contourOffset = new LengthPoint(contourPlaneOffset);
			if (Plane == null)
			{
				if (contourPlane != null)
					plane = new SimplePlane(contourPlane.AxisZ);
				else
					plane = SimplePlane.XY;
			}
			#endregion
		}
		/// <summary>
		/// Completes a loaded contour once the project is available. A missing common zone is found
		/// as the fire or gas zone whose base zone equals Zone, in whichever list holds this
		/// contour; First throws if none matches. The meshes are then regenerated and shown if
		/// visible.
		/// </summary>
		internal void AddEntitiesAfterDeserialization()
		{

			if (CommonZone == null)
			{
				if (Project.Current.FireProject.Contours.Contains(this))
					CommonZone = Project.Current.FireProject.FireZones.First(fz => fz.BaseZone.Equals(Zone));

				else if (Project.Current.GasProject.Contours.Contains(this))
					CommonZone = Project.Current.GasProject.GasZones.First(gz => gz.BaseZone.Equals(Zone));
			}


			SetVisibilityField();
			Entities = GenerateEntities();
			if (Visible)
			{
				AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, false);
			}
		}

		/// <summary>
		/// Forwards only while a regeneration is running.
		/// </summary>
		private void ReportProgress(int percentComplete)
		{
			if (isReportingProgress)
				Insight.InsightApp.Current.ReportProgress(percentComplete);
		}
		public override string ToString()
		{
			return Name;
		}

		[Browsable(false)]
		public bool IsValid
		{
			get { return isvalid; }
			set
			{
				isvalid = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsValid");
			}
		}

		[Browsable(false)]
		public string Error
		{
			get { return null; }
		}

		/// <summary>
		/// Only ContourOffset is validated; every other column reports no error.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				if (columnName == "ContourOffset")
				{
					if (ContourOffset == null || !ContourOffset.Valid())
						return "Contour Plane Offset is not valid";
				}
				return null;
			}
		}
		#region Marching Squares
		/// <summary>
		/// Covers the slice cell by cell, splitting each cell into two triangles and classifying
		/// each corner as below, inside or above the band from lowerValue to upperValue. The
		/// matching triangle pieces are added to the shared triangle list, which is turned into one
		/// mesh over the shared vertices. Returns null when nothing falls in the band.
		/// </summary>
		InsightMesh MarchingSquares(double lowerValue, double upperValue)
		{
			int p1;
			int p2;
			int p4;
			int[] corners = new int[4];
			int[] n = new int[3];
			int casevar;
			int rowStart;
			int progress;

			triangles = new List<InsightTriangle>();

			// Progress is the row fraction of the current level plus the levels already done,
			// divided by the level count. Example: 3 levels, the second level, halfway through its
			// rows: (0.5 + 1) / 3 * 100 = 50.
			double progdiv = (1 / ((double)ni * nj));
			double entprogdiv = (1 / (double)progressNumEntities);
			double entprogbase = (progressEntityNumber - 1) * entprogdiv * 100;
			bool flag;

			for (int m = 0; m < nj - 1; m++)
			{
				rowStart = m * ni;
				progress = (int)(rowStart * progdiv * entprogdiv * 100 + entprogbase);
				if (progress != currentProgress)
				{
					ReportProgress(progress);
					currentProgress = progress;
				}
				for (int c = 0; c < ni - 1; c++)
				{
					// Cell corners in order: 0 at (c,m), 1 at (c+1,m), 2 at (c+1,m+1), 3 at
					// (c,m+1), as local slice indices.
					corners[0] = rowStart + c;
					corners[1] = rowStart + c + 1;
					corners[2] = rowStart + c + 1 + ni;
					corners[3] = rowStart + c + ni;

					// Selects the cell diagonal. The cell is split along 0–2 when corners 0 and 2
					// are equal or corners 1 and 3 differ; otherwise, when 1 and 3 are equal and 0
					// and 2 differ, it is split along 1–3.
					flag = (visibilityField[nMap[corners[0]]] == visibilityField[nMap[corners[2]]] ||
							visibilityField[nMap[corners[1]]] != visibilityField[nMap[corners[3]]]);

					for (int k = 0; k < 2; k++)
					{
						casevar = 0;
						if (flag)
						{
							p1 = 0;
							p4 = (k == 0) ? 2 : 3;
							p2 = (k == 0) ? 1 : 2;
						}
						else
						{
							p1 = (k == 0) ? 0 : 1;
							p4 = (k == 0) ? 3 : 3;
							p2 = (k == 0) ? 1 : 2;
						}
						n[0] = nMap[corners[p1]];
						n[1] = nMap[corners[p4]];
						n[2] = nMap[corners[p2]];

						// A triangle is skipped only when all three of its points are null points.
						if (!Zone.NullPoints[n[0]] || !Zone.NullPoints[n[1]] || !Zone.NullPoints[n[2]])
						{
							// Each vertex adds 0 (at or below lowerValue), 1 (in the band) or 2
							// (above upperValue), weighted 9, 3 and 1, which gives a base-3 case
							// from 0 to 26. Example: n0 above, n1 inside and n2 below give 18 + 3
							// + 0 = 21.
							if (visibilityField[n[0]] > lowerValue) casevar += 9;
							if (visibilityField[n[0]] > upperValue) casevar += 9;
							if (visibilityField[n[1]] > lowerValue) casevar += 3;
							if (visibilityField[n[1]] > upperValue) casevar += 3;
							if (visibilityField[n[2]] > lowerValue) casevar += 1;
							if (visibilityField[n[2]] > upperValue) casevar += 1;

							switch (casevar)
							{
								// All three below or all three above: nothing to draw.
								case 0:
								case 26:
									break;
								// Two vertices share a class and the odd one is not in the band;
								// the argument order puts the odd vertex first.
								case 4:
								case 8:
								case 18:
								case 22:
									configMTri0(lowerValue, upperValue, p1, p4, p2, corners);
									break;
								case 6:
								case 10:
								case 16:
								case 20:
									configMTri0(lowerValue, upperValue, p4, p2, p1, corners);
									break;
								case 2:
								case 12:
								case 14:
								case 24:
									configMTri0(lowerValue, upperValue, p2, p1, p4, corners);
									break;
								// All three in the band: the whole triangle is kept.
								case 13:
									triangles.Add(new InsightTriangle(corners[p1], corners[p2], corners[p4]));
									break;
								// Only the first-listed vertex is in the band, with the other two
								// on the same side.
								case 9:
								case 17:
									configMTri1(lowerValue, upperValue, p1, p4, p2, corners);
									break;
								case 3:
								case 23:
									configMTri1(lowerValue, upperValue, p4, p2, p1, corners);
									break;
								case 1:
								case 25:
									configMTri1(lowerValue, upperValue, p2, p1, p4, corners);
									break;
								// One vertex each below, inside and above; the in-band vertex is
								// passed first.
								case 11:
								case 15:
									configMTri2(lowerValue, upperValue, p1, p4, p2, corners);
									break;
								case 5:
								case 21:
									configMTri2(lowerValue, upperValue, p4, p2, p1, corners);
									break;
								case 7:
								case 19:
									configMTri2(lowerValue, upperValue, p2, p1, p4, corners);
									break;
								default:
									break;
							}
						}
					}
				}
			}
			if (triangles.Count > 0)
			{
				#region Remove coplanar triangles
				// Zero-area triangles, where the edge cross product vanishes, are dropped; they
				// arise when interpolated points coincide with corners or with each other.
				triangles.RemoveAll(t =>
				{
					Vector3D e0 = Vector3D.Subtract(vertices[t.V2], vertices[t.V1]);
					Vector3D e1 = Vector3D.Subtract(vertices[t.V3], vertices[t.V1]);

					return Vector3D.Cross(e0, e1).IsZero;
				});
				#endregion
				// The mesh takes the whole vertex list, including grid and intersection points
				// that no triangle of this level uses.
				InsightMesh entity = new InsightMesh(meshNatureType.NoSmoothThresholdAngle)
					{
						Vertices = vertices.ToArray(),
						Triangles = triangles.ToArray()
					};
				entity.Index();
				return entity;
			}
			else
				return null;
		}
		/// <summary>
		/// Sets the upper bound to 1000, above any signed-byte coverage value, so the band takes in
		/// isoValue and everything above it.
		/// </summary>
		private InsightMesh MarchingSquaresExtended(int isoValue)
		{
			return MarchingSquares(isoValue - 0.5, 1000.0);
		}
		#endregion
	}
}
