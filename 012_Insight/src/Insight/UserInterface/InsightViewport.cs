/*
 * Implements an abstract Eyeshot single-viewport control that configures rendering, lighting,
 * standard layers, the view cube and one clip plane, and adds interactive behaviour on top. Entity
 * and label changes are handed to the UI thread, and a timer reveals hover information labels near
 * the cursor. Leader labels can be focused after a hover delay and then dragged. Equipment and
 * line selection modes are driven by mouse buttons and modifier keys. Mouse and key handlers only
 * update shared fields (selection modes, drag points, focused label, highlight point), and Overlay
 * reads those fields on each redraw to paint OpenGL markers, measurement boxes and instruction
 * panels. Point visibility for picking combines a clip-plane side test with a ray cast from the
 * camera against octree triangles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using OpenGL;

using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using Insight.CreateGeometry;

using Label = devDept.Eyeshot.Labels.Label;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using Point = System.Drawing.Point;

namespace Insight.UserInterface
{
	/// <summary>
	/// Derived classes must supply InfoObjects and NotifyPropertyChanged; both are used from code
	/// that runs during construction, so overrides may run before the derived constructor body.
	/// </summary>
	public abstract class InsightViewport : SingleViewportLayout
	{
		#region Parameters
		/// <summary>
		/// Delay in milliseconds shared by both timers: the hover info label appears, and a label
		/// under the cursor becomes focused, only after the cursor has stayed put this long.
		/// </summary>
		private const int TIMER_INVERVAL = 1000; // ms

		/// <summary>
		/// Squared pixel radius, so a hover point counts within 10 px of the cursor. Example: an
		/// offset of 6 px by 8 px gives 36 + 64 = 100, which keeps an existing info object (test is
		/// &lt;=) but does not pick a new one (test is &lt;).
		/// </summary>
		protected double rangeToInfoSqrd = 100;
		protected Color evaluationColor = Color.FromArgb(255, 70, 100, 127);
		protected Font evaluationFont = new Font("Segoe UI", 13);
		protected Font evaluationFontSmall = new Font("Segoe UI", 10);
		/// <summary>
		/// Watermark frame inset in pixels; overrun is how far each frame line extends past the
		/// corners.
		/// </summary>
		protected int margin = 70;
		protected int overrun = 20;

		protected int numLegendItems = 4;
		/// <summary>
		/// Half-transparent white used by the legend; the stronger variant backs the delta, measure
		/// and highlight labels.
		/// </summary>
		protected Color legendBackColor = Color.FromArgb(100, Color.WhiteSmoke);
		protected Color legendStrongBackColor = Color.FromArgb(180, Color.WhiteSmoke);
		/// <summary>
		/// Translucent black behind the three instruction panels, drawn with white text.
		/// </summary>
		protected Color instructionsBackColor = Color.FromArgb(120, Color.Black);
		protected Color legendBorderColor = Color.Gray;
		protected Font legendFont = new Font("Segoe UI", 10);
		protected Font axisLabelFont = new Font("Segoe UI", 8.25f);
		protected Font pickTitleFont = new Font("Segoe UI", 11, FontStyle.Bold);
		protected Font pickSubTitleFont = new Font("Segoe UI", 9, FontStyle.Italic);
		protected Font pickHotKeyTitleFont = new Font("Segoe UI", 9, FontStyle.Bold);
		protected Font pickFont = new Font("Segoe UI", 9);
		protected Font deltaFont = new Font("Segoe UI", 8);
		/// <summary>
		/// Bold font for the ON/OFF toggle indicators in the instruction panels.
		/// </summary>
		protected Font pickFontBold = new Font(new Font("Segoe UI", 9), FontStyle.Bold);

		/// <summary>
		/// Holds the last vector built by DrawPickDelta, DrawMeasureVector or DrawHighlightVector;
		/// each draw overwrites it and reads its DisplayString and DisplayLength for the label
		/// text.
		/// </summary>
		internal LengthVector3D v = new LengthVector3D();
		/// <summary>
		/// Screen position of the start of that vector, in OpenGL coordinates with the origin at
		/// the lower left.
		/// </summary>
		protected Point2D startPointScreen = new Point2D();
		/// <summary>
		/// DrawHighlightVector reassigns these from CreateSolidTool with an as-cast whenever the
		/// matching CreateSolidMode is drawn, so they may hold null afterwards.
		/// </summary>
		internal CreateCylinderTool cylinderTool = new CreateCylinderTool();
		internal CreateBoxTool boxTool = new CreateBoxTool();
		internal CreateSphereTool sphereTool = new CreateSphereTool();
		#endregion

		#region Abstract Methods
		/// <summary>
		/// Groups of hover-info objects that TestForInfoLabel scans on every mouse move; a null
		/// outer list or null inner lists are skipped.
		/// </summary>
		internal abstract List<List<IInfoLabel>> InfoObjects { get; }
		/// <summary>
		/// Called by the setters of ClipPlaneActive, the PickTool toggles and InfoActive, including
		/// the ClipPlaneActive assignment made inside Initialize.
		/// </summary>
		internal abstract void NotifyPropertyChanged(string propertyName);
		#endregion

		#region Logical Helpers
		/// <summary>
		/// The label methods return without doing anything until the layout holds at least one
		/// viewport.
		/// </summary>
		internal bool IsInitialized { get { return Viewports.Count > 0; } }

		/// <summary>
		/// Created and registered by AddStandardLayers; entity overloads that take no layer put
		/// entities in PreviewLayer.
		/// </summary>
		internal Layer PreviewLayer { get; set; }
		internal Layer DebugLayer { get; set; }
		internal Layer UtilityLayer { get; set; }
		internal Layer LocationsLayer { get; set; }
		internal Layer VerticesLayer { get; set; }
		internal Layer CreateLayer { get; set; }
		internal Layer EquipmentLayer { get; set; }
		internal Layer ContourLayer { get; set; }
		internal Layer IsovolumeLayer { get; set; }
		internal Layer VectorsLayer { get; set; }
		internal Layer StreamlinesLayer { get; set; }
		internal Layer IsosurfacesLayer { get; set; }
		internal Layer MonitorsLayer { get; set; }
		internal Layer RiskLayer { get; set; }
		internal Layer FlameLayer { get; set; }
		internal Layer InflowLayer { get; set; }
		internal Layer SimulationsLayer { get; set; }
		#endregion

		#region Highlight Helpers
		/// <summary>
		/// World point under the pick cursor; Overlay draws it only while ShowArrowHighlight or
		/// ShowPickHighlight is set and it is not null.
		/// </summary>
		internal Entity HighlightEntity { get; set; }
		internal CanvasPoint3D HighlightPoint;
		/// <summary>
		/// When set, Overlay adds a square around the highlight circle.
		/// </summary>
		internal bool SnappedToPoint;
		internal bool SnappedToAxis;

		/// <summary>
		/// Gates the DrawLegend call in Overlay.
		/// </summary>
		internal bool ShowColorLegend { get; set; }
		internal virtual int NumLegendItems { get { return numLegendItems; } set { numLegendItems = value; } }
		internal bool ShowArrowHighlight { get; set; }
		internal bool ShowPickHighlight { get; set; }
		internal bool ShowEdgeHighlight { get; set; }
		/// <summary>
		/// Ends of the edge drawn as a yellow 2 px screen line when ShowEdgeHighlight is on and
		/// both ends are set.
		/// </summary>
		internal Point3D EdgePoint1 { get; set; }
		internal Point3D EdgePoint2 { get; set; }
		internal MeasurePickTool MeasurePickTool { get; set; }
		internal PickCanvasTool CanvasPickTool { get; set; }
		internal CreateSolidTool CreateSolidTool { get; set; }
		internal EquipmentPickTool EquipmentPickTool { get; set; }
		/// <summary>
		/// Chooses which tool DrawHighlightVector reads its start point and unit from; None means
		/// CanvasPickTool.
		/// </summary>
		internal CreateSolidMode CreateSolidMode { get; set; }  // Cylinder, Box, Sphere
		/// <summary>
		/// While non-null, Overlay marks every project pick point, and the pick highlight branch
		/// draws the hot-key panel built from this tool.
		/// </summary>
		internal IPickTool PickTool { get; set; }

		/// <summary>
		/// Set through SetEquipmentSelection; gates mouse-down, drag tracking, key handling and the
		/// equipment instruction panel.
		/// </summary>
		internal bool InEquipmentSelection
		{
			get; set;
		}

		/// <summary>
		/// Set through SetLineSelction; while true, OnMouseClick skips the base click handling and
		/// mouse-up runs UpdateLineSelection.
		/// </summary>
		internal bool InLineSelection
		{
			get; set;
		}

		internal LinePickTool CurrentLinePickTool { get; set; }
		protected Point3D closest;

		/// <summary>
		/// Set by an equipment mouse-down that has a modifier mode; OnMouseMove only tracks the
		/// drag while it is true, and SetEquipmentSelection and UpdateEquipmentSelection clear it.
		/// </summary>
		internal bool firstClickFlag;
		/// <summary>
		/// Set by the product screens while the splitter beside the viewport is dragged.
		/// </summary>
		internal bool SplitterMoving { get; set; }
		/// <summary>
		/// Drag corners in client coordinates with the origin at the top left; DrawDraggedSquare
		/// flips Y before drawing.
		/// </summary>
		internal Point dragStartPoint { get; set; }
		internal Point dragEndPoint { get; set; }

		/// <summary>
		/// Toggled by the G key in both selection modes and shown as ON/OFF in their panels; while
		/// true, lines deselected with a right click are hidden.
		/// </summary>
		internal bool geometryIsHidden = false;

		/// <summary>
		/// Info object currently shown or pending under the cursor, or null; infoTimer_Tick makes
		/// its label visible.
		/// </summary>
		internal IInfoLabel infoObject;
		#endregion

		#region Helpers
		/// <summary>
		/// Setting it also invalidates the control and raises a change notification, so the plane
		/// change shows at once.
		/// </summary>
		public bool ClipPlaneActive
		{
			get { return ClippingPlane1.Active; }
			set
			{
				ClippingPlane1.Active = value;
				Invalidate();
				NotifyPropertyChanged("ClipPlaneActive");
			}
		}

		#endregion

		#region Label Highlight Helpers
		/// <summary>
		/// True when the last mouse move found a selectable visible leader label under the cursor.
		/// </summary>
		protected bool labelUnderCursor;
		/// <summary>
		/// Label found by the most recent hover test.
		/// </summary>
		protected LeaderAndText currentLabel;
		/// <summary>
		/// Candidate label for focusing; the timer restarts whenever it changes, so focus needs the
		/// cursor to stay on one label for the full interval.
		/// </summary>
		protected LeaderAndText focusedLabel;
		/// <summary>
		/// True after LabelTimerTick has highlighted focusedLabel and armed the drag mouse-down
		/// handler.
		/// </summary>
		protected bool labelIsFocused;
		/// <summary>
		/// True from labelDrag_MouseDown until the matching mouse-up.
		/// </summary>
		protected bool isDraggingLabel;
		/// <summary>
		/// Client-coordinate mouse position where the drag began; DragLabel measures movement from
		/// it.
		/// </summary>
		protected Point labelStartDraggingPoint;
		/// <summary>
		/// Label offset captured when the label was focused, so DragLabel adds total movement to a
		/// fixed base rather than accumulating.
		/// </summary>
		protected Vector2D initialOffset;
		/// <summary>
		/// Scratch fields reused by GetLabelUnderMouse on every call.
		/// </summary>
		protected IEnumerable<Label> visibleLeaderAndTexts;
		protected LeaderAndText labelUnderMouse;
		protected LeaderAndText labelAsLeaderAndText;
		protected Point mousePosPlusY;
		#endregion

		#region Viewport Variables
		/// <summary>
		/// Display mode saved on mouse-down when wireframe-on-camera-change is on, and restored on
		/// mouse-up.
		/// </summary>
		protected displayType CurrentDisplayType;
		#endregion

		#region Private Members	
		/// <summary>
		/// Eyeshot action mode saved before label focus, line selection or an equipment drag
		/// switches it to None; all three share this one field, so the last saved value is what
		/// gets restored.
		/// </summary>
		protected actionType preSelectionActionMode;
		/// <summary>
		/// Modifier-key mode for equipment selection: Ctrl adds, Shift refines, Alt removes; None
		/// disables dragging and click handling.
		/// </summary>
		internal EquipmentSelectionMode equipmentSelectionMode;
		internal EquipmentSelectionMouseMode equipmentSelectionMouseMode;
		internal LineSelectionMode lineSelectionMode;
		/// <summary>
		/// Circle parameters set in Initialize: 20 segments give a step of 2π/20 (18 degrees).
		/// </summary>
		protected int num_segments;
		protected double theta;
		/// <summary>
		/// Cosine and sine of that step, precomputed so DrawCircle rotates each vertex with four
		/// multiplications instead of trig calls.
		/// </summary>
		protected double c;
		protected double s;
		protected double t;
		protected double r;
		/// <summary>
		/// Working coordinates overwritten by each DrawCircle call.
		/// </summary>
		protected double x, y = 0;
		protected System.Drawing.Color quadColor = new System.Drawing.Color();
		// selection area, assuming act.projection is ortho with the origin in the lower-left corner
		protected double xmin, xmax, ymin, ymax;
		#endregion

		#region Timer Variables
		/// <summary>
		/// Both timers are one-shot in practice: their tick handlers stop them.
		/// </summary>
		protected double focusTime = TIMER_INVERVAL;
		/// <summary>
		/// Drives label focusing through LabelTimerTick.
		/// </summary>
		protected DispatcherTimer timer = new DispatcherTimer();
		/// <summary>
		/// Drives the delayed reveal of hover info labels through infoTimer_Tick.
		/// </summary>
		protected DispatcherTimer infoTimer = new DispatcherTimer();
		#endregion

		#region Constructor
		/// <summary>
		/// Initialize is virtual and runs from this base constructor, so a derived override
		/// executes before the derived constructor body.
		/// </summary>
		internal InsightViewport()
		{
			InitializeComponent();

			Initialize();
		}

		/// <summary>
		/// Sets the control up in order: hardware acceleration and unlock first, then layers,
		/// rendering and lighting, timers, view cube, mouse handler, clip plane and finally the
		/// coordinate-system icon.
		/// </summary>
		internal virtual void Initialize()
		{
			// Both acceleration flags follow the single TurnOffHardwareAcceleration setting.
			ForceHardwareAcceleration = !InsightAppSetup.Singleton.TurnOffHardwareAcceleration;
			AskForHardwareAcceleration = !InsightAppSetup.Singleton.TurnOffHardwareAcceleration;

			Unlock(EyeshotLicense.LicenseString);

			// Layers must exist before any entity is added, because the add methods look up the
			// target layer's index.
			AddStandardLayers();

			// Visible options
			ShowColorLegend = false;
			ShowArrowHighlight = false;
			ShowPickHighlight = false;

			// Set default lighting
			Entities.Parallel = true; // make parallel in constructor to prevent reversion on load

			Rendered.PlanarReflections = false; // can cause graphics exceptions
			Rendered.ShadowMode = shadowType.None;
			HideSmall = true;

			closest = new Point3D();
			// 20 segments: theta ≈ 0.314 rad, c ≈ 0.951, s ≈ 0.309.
			num_segments = 20;
			theta = 2 * Math.PI / num_segments;
			c = Math.Cos(theta);//precalculate the sine and cosine
			s = Math.Sin(theta);
			// Radius in pixels of the highlight circle and half-side of the snap square.
			r = 10; // [pixels]
			InEquipmentSelection = false;
			InLineSelection = false;

			CreateSolidMode = CreateSolidMode.None;

			// Default interaction is box selection; view cube hovering, label focus and selection
			// tools switch it to None temporarily.
			ActionMode = devDept.Eyeshot.actionType.SelectByBox;

			// create the timer
			timer.Interval = TimeSpan.FromMilliseconds(focusTime);
			// Both timers use the same 1000 ms interval from focusTime.
			timer.Tick += LabelTimerTick;

			// create the timer
			infoTimer.Interval = TimeSpan.FromMilliseconds(focusTime);
			infoTimer.Tick += infoTimer_Tick;

			#region Lighting
			Rendered.PlanarReflections = false; // can cause graphics exceptions
			Rendered.ShadowMode = shadowType.None;
			Shaded.ShadowMode = shadowType.None;

			Wireframe.SilhouettesDrawingMode = silhouettesDrawingType.None;
			Shaded.SilhouettesDrawingMode = silhouettesDrawingType.None;
			Rendered.SilhouettesDrawingMode = silhouettesDrawingType.None;

			// A matte default material with black specular, so lit surfaces show no highlights.
			DefaultMaterial.Shininess = 0.5f;
			DefaultMaterial.Environment = 0f;
			DefaultMaterial.Specular = System.Drawing.Color.Black;

			// Two lights from opposite diagonal directions with the same dim colour; lights 3 and
			// 4 are switched off.
			Light1.Direction = new Vector3D(-1, 1, -1);
			Light2.Direction = new Vector3D(1, -1, 1);
			Light1.Color = System.Drawing.Color.FromArgb(50, 175, 175, 175);
			Light2.Color = System.Drawing.Color.FromArgb(50, 175, 175, 175);
			Light2.Specular = Light1.Specular;
			Light3.Active = false;
			Light4.Active = false;

			Entities.Parallel = false; // multi-mesh entities do not allow parallel entities

			HideSmall = true;
			SmallSize = 2;
			#endregion

			// Setup the viewcube and it's camera control attachment
			ViewCubeIcon viewcube = new ViewCubeIcon(coordinateSystemPositionType.BottomRight,
													 InsightAppSetup.Singleton.ViewCubeVisible,
													 Color.FromArgb(114, 207, 235),
													 true,
													 1,
													 "  View" + Environment.NewLine + "NORTH",
													 "  View" + Environment.NewLine + "SOUTH",
													 "View" + Environment.NewLine + "EAST",
													 "View" + Environment.NewLine + "WEST",
													 "  View" + Environment.NewLine + "DOWN",
													 "View" + Environment.NewLine + "  UP",
													 'S',
													 'N',
													 'W',
													 'E',
													 true, new Font("Segoe UI", 18, System.Drawing.FontStyle.Bold),
													 Color.White,
													 ViewCubeSize(),
													 true)
			{
				FrontFaceColor = InsightAppSetup.Singleton.ViewCubeFaceColor ,
				BackFaceColor = InsightAppSetup.Singleton.ViewCubeFaceColor ,
				RightFaceColor = InsightAppSetup.Singleton.ViewCubeFaceColor ,
				LeftFaceColor = InsightAppSetup.Singleton.ViewCubeFaceColor ,
				FitAfterViewChange = false
			};
			viewcube.Visible = true;

			// Assigned after its faces are coloured, so the configured face colour is in place
			// when the icon is first drawn.
			this.ViewCubeIcon = viewcube;

			// Setup mouse events
			this.MouseMove += InsightViewport_MouseMove;

			// START
			base.ActionMode = devDept.Eyeshot.actionType.SelectByBox;

			#region Border
			this.ViewportBorder.Color = System.Drawing.Color.LightGray;
			#endregion

			// Setup the clip plane
			ClippingPlane1 = new ClippingPlane(Vector3D.AxisZ, 1, false);
			// Goes through the property setter, so it invalidates and calls the derived
			// NotifyPropertyChanged during construction.
			ClipPlaneActive = false;

			// Virtual hook; replacing the icon type turns off the X/Y/Z text drawn by Overlay.
			SetCoordinateSystemIcon();
		}

		/// <summary>
		/// Overlay draws the axis letters only when the icon is this custom type, reading its label
		/// screen positions.
		/// </summary>
		internal virtual void SetCoordinateSystemIcon()
		{
			base.CoordinateSystemIcon = new CustomCoordinateSystemIcon();
		}

		/// <summary>
		/// While the left button is up, entering the view cube area focuses the control, saves the
		/// action mode and switches it to None; leaving restores it. hoveringOverViewcube makes
		/// this happen once per entry and exit rather than on every move.
		/// </summary>
		private void InsightViewport_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Reads the button state from WPF input rather than from the event arguments, so a
			// drag that started elsewhere does not toggle the mode.
			if (Mouse.LeftButton != MouseButtonState.Pressed)
			{
				if (IsOverViewCube(e))
				{
					if (!hoveringOverViewcube)
					{
						if (!this.Focused)
						{
							Focus();
						}
						hoveringOverViewcube = true;
						// Saved separately from preSelectionActionMode so view cube hovering does
						// not disturb the selection tools' saved mode.
						PreEnterViewCubeAction = ActionMode;
						ActionMode = actionType.None;
						Invalidate();
					}
				}
				else if (hoveringOverViewcube)
				{
					ActionMode = PreEnterViewCubeAction;
					hoveringOverViewcube = false;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Action mode to restore when the cursor leaves the view cube area.
		/// </summary>
		private actionType PreEnterViewCubeAction;
		private bool hoveringOverViewcube;
		/// <summary>
		/// Hit-tests the view cube's square in client coordinates. Bottom-right example: in an
		/// 800x600 control with cube size 100, the cursor must have X &gt; 700 and Y &gt; 500.
		/// Other positions than bottom-right and top-right always return false.
		/// </summary>
		private bool IsOverViewCube(System.Windows.Forms.MouseEventArgs e)
		{
			if (!ViewCubeIcon.Visible)
			{
				return false;
			}

			if (ViewCubeIcon.Position == coordinateSystemPositionType.BottomRight)
			{
				if (e.Location.X > Width - ViewCubeIcon.Size)
				{
					if (e.Location.Y > Height - ViewCubeIcon.Size)
					{
						return true;
					}
				}
				return false;
			}
			else if (ViewCubeIcon.Position == coordinateSystemPositionType.TopRight)
			{
				// The top-right cube sits below a strip reserved for buttons; with button size 30
				// and gap 5 the strip is 40 px, so Y must lie between 40 and 40 + cube size.
				var reservedSpace = ButtonStyle.Size + 2 * ButtonStyle.Gap;

				if (e.Location.X > Width - ViewCubeIcon.Size)
				{
					if (e.Location.Y > reservedSpace)
					{
						if (e.Location.Y < ViewCubeIcon.Size + reservedSpace)
						{
							return true;
						}
					}
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Requires Project.Current, whose background colours are read without a null check; also
		/// remembers the current display mode for the wireframe-on-camera-change feature.
		/// </summary>
		internal virtual void SetViewport()
		{
			Grid.Visible = false;

			// Seeds the saved display mode so the first mouse-up restores a sensible value.
			CurrentDisplayType = DisplayMode;

			ViewCubeIcon.AnimateCamera = true;
			ViewCubeIcon.AnimateCameraDuration = 300;

			// Gradient background colours come from the current project's settings.
			Background.BottomColor = Project.Current.ProjectSettings.BackgroundBottom;
			Background.TopColor = Project.Current.ProjectSettings.BackgroundTop;

			Rotate.RotationStyle = InsightAppSetup.Singleton.RotationStyle;

			Invalidate();
		}

		/// <summary>
		/// Unlike SetViewport, this tolerates a missing project and then leaves the background
		/// unchanged.
		/// </summary>
		protected virtual void HandleNewProject()
		{
			if (Project.Current != null)
			{
				Background.BottomColor = Project.Current.ProjectSettings.BackgroundBottom;
				Background.TopColor = Project.Current.ProjectSettings.BackgroundTop;
			}
		}

		/// <summary>
		/// Wraps layout in ISupportInitialize Begin/End and Suspend/Resume without adding any child
		/// controls.
		/// </summary>
		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();

			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Empties the vertices layer by name, which removes its entities while keeping the layer
		/// itself.
		/// </summary>
		internal void ClearAllVertices()
		{
			Layers.Empty(VerticesLayer.Name);

			Invalidate();
		}

		/// <summary>
		/// Regenerates all curved meshes and tesselates all curved entities
		/// </summary>
		/// <param name="tol"></param>
		internal void RegenAllCurved(double tol = 0.01)
		{
			// Default tolerance is 0.01; skipped while the entity collection does not exist.
			if (Entities != null)
			{					
				Entities.RegenAllCurved(tol);
			}
		}
		#endregion

		#region Layers
		/// <summary>
		/// Each call creates fresh Layer objects and reassigns every layer property; AddLayer then
		/// only inserts those the collection does not already contain, and insertion order fixes
		/// their order in Layers.
		/// </summary>
		protected virtual void AddStandardLayers()
		{
			PreviewLayer = new Layer("Preview", System.Drawing.Color.Red);
			DebugLayer = new Layer("Debugging", System.Drawing.Color.Red);
			UtilityLayer = new Layer("Utility", System.Drawing.Color.Gray);
			LocationsLayer = new Layer("Locations", System.Drawing.Color.Yellow);
			VerticesLayer = new Layer("Vertices");
			CreateLayer = new Layer("CreateGeometry");
			EquipmentLayer = new Layer("EquipmentLayer");
			ContourLayer = new Layer("Contours");
			IsovolumeLayer = new Layer("Isovolumes");
			VectorsLayer = new Layer("Vectors");
			StreamlinesLayer = new Layer("Streamlines");
			IsosurfacesLayer = new Layer("Isosurfaces");
			SimulationsLayer = new Layer("Simulations");
			InflowLayer = new Layer("Inflow");
			FlameLayer = new Layer("Flames");
			MonitorsLayer = new Layer("Monitors");
			RiskLayer = new Layer("Risk");

			VerticesLayer.LineWeight = 5;

			// Only VerticesLayer gets a line weight (5) before registration; the others keep their
			// constructor defaults.
			AddLayer(PreviewLayer);
			AddLayer(DebugLayer);
			AddLayer(UtilityLayer);
			AddLayer(LocationsLayer);
			AddLayer(VerticesLayer);
			AddLayer(CreateLayer);
			AddLayer(EquipmentLayer);
			AddLayer(ContourLayer);
			AddLayer(IsovolumeLayer);
			AddLayer(VectorsLayer);
			AddLayer(StreamlinesLayer);
			AddLayer(IsosurfacesLayer);
			AddLayer(SimulationsLayer);
			AddLayer(InflowLayer);
			AddLayer(FlameLayer);
			AddLayer(MonitorsLayer);
			AddLayer(RiskLayer);
		}

		/// <summary>
		/// Skips layers already in the collection so repeated AddStandardLayers calls do not add
		/// duplicates.
		/// </summary>
		protected void AddLayer(Layer layer)
		{
			if (!Layers.Contains(layer))
			{
				Layers.Add(layer);
			}
		}

		/// <summary>
		/// Eyeshot Clear removes the standard layers along with the entities, so they are created
		/// again afterwards and the layer properties point at the new objects.
		/// </summary>
		internal void ClearButKeepStandardLayers()
		{
			// Labels are cleared separately because Clear is followed by an explicit Labels.Clear
			// here.
			Clear();
			Labels.Clear();
			AddStandardLayers();
		}
		#endregion

		#region ICommand Functions
		/// <summary>
		/// Zoom step of 50 is passed to Eyeshot; each command invalidates afterwards so the new
		/// view is drawn.
		/// </summary>
		private void ZoomIn(object obj)
		{
			base.ZoomIn(50);
			Invalidate();
		}

		private void ZoomOut(object obj)
		{
			base.ZoomOut(50);
			Invalidate();
		}

		private void ZoomFit(object obj)
		{
			base.ZoomFit();
			Invalidate();
		}

		/// <summary>
		/// Each read returns a new DelegateCommand wrapping the private zoom method.
		/// </summary>
		public ICommand ZoomInCommand
		{
			get { return new DelegateCommand(ZoomIn); }
		}

		public ICommand ZoomOutCommand
		{
			get { return new DelegateCommand(ZoomOut); }
		}

		public ICommand ZoomFitCommand
		{
			get { return new DelegateCommand(ZoomFit); }
		}
		#endregion

		/// <summary>
		/// Each pick-tool toggle raises a change notification with its own property name on every
		/// set, even when the value is unchanged. Points default off; edges, surfaces and meshes
		/// default on.
		/// </summary>
		internal bool PickToolSelectPoints
		{
			get { return pickToolSelectPoints; }
			set { pickToolSelectPoints = value;
				NotifyPropertyChanged("PickToolSelectPoints");
			}
		}
		private bool pickToolSelectPoints;

		internal bool PickToolSelectEdges
		{
			get { return pickToolSelectEdges; }
			set { pickToolSelectEdges = value;
				NotifyPropertyChanged("PickToolSelectEdges");
			}
		}
		private bool pickToolSelectEdges = true;

		internal bool PickToolSelectSurfaces
		{
			get { return pickToolSelectSurfaces; }
			set { pickToolSelectSurfaces = value;
				NotifyPropertyChanged("PickToolSelectSurfaces");
			}
		}
		private bool pickToolSelectSurfaces = true;

		internal virtual bool PickToolSelectMeshes
		{
			get { return pickToolSelectMeshes; }
			set { pickToolSelectMeshes = value;
				NotifyPropertyChanged("PickToolSelectMeshes");
			}
		}
		private bool pickToolSelectMeshes = true;

		/// <summary>
		/// When true, GetObstructingTriangles drops triangles of meshes that are not fully opaque,
		/// so points behind them count as visible.
		/// </summary>
		internal bool PickToolSeeThroughTransparency
		{
			get { return pickToolSeeThroughTransparency; }
			set { pickToolSeeThroughTransparency = value;
				NotifyPropertyChanged("PickToolSeeThroughTransparency");
			}
		}
		private bool pickToolSeeThroughTransparency;

		/// <summary>
		/// When false, OnMouseMove skips TestForInfoLabel entirely, so no hover info labels appear.
		/// </summary>
		public bool InfoActive
		{
			get { return infoActive; }
			set { infoActive = value;
				NotifyPropertyChanged("InfoActive");
			}
		}
		private bool infoActive = true;

		#region Entity Management
		/// <summary>
		/// Rotates an entity to convert it to the global system coordinates
		/// </summary>
		/// <param name="entity"></param>
		/// <param name="angleFromX"></param>
		internal void TransformEntitiesToGlobalSystem(Entity entity, double angleFromX)
		{
			TransformEntitiesToGlobalSystem(new List<Entity>(1) { entity }, angleFromX);
		}

		/// <summary>
		/// Rotates geometry located in the grid to convert it to the global system coordinates
		/// </summary>
		/// <param name="entities"></param>
		/// <param name="angleFromX"></param>
		internal void TransformEntitiesToGlobalSystem<T>(List<T> entities, double angleFromX) where T : Entity
		{
			// Converts degrees to radians. Example: 90 becomes π/2, a quarter turn about the
			// global Z axis.
			double angleInRad = Insight.Common.Utilities.deg2rad(angleFromX);

			// Null entries are skipped; every other entity is rotated in place.
			foreach (T e in entities)
			{
				Entity en = e;

				if (en != null)
				{
					en.Rotate(angleInRad, Vector3D.AxisZ);
				}
			}
		}

		/// <summary>
		/// Add/remove overloads all funnel into the generic list version; without an explicit layer
		/// they target PreviewLayer.
		/// </summary>
		internal void AddEntity(Entity entity, bool autoInvalidateViewport = true)
		{
			AddRemoveEntities(entity, true, autoInvalidateViewport);
		}

		internal void AddEntity(Entity entity, Layer layer, bool autoInvalidateViewport = true)
		{
			AddRemoveEntities(entity, layer, true, autoInvalidateViewport);
		}

		internal void AddEntities<T>(List<T> entities, bool autoInvalidateViewport = true) where T : Entity
		{
			AddRemoveEntities(entities, PreviewLayer, true, autoInvalidateViewport);
		}

		internal void AddEntities<T>(List<T> entities, Layer layer, bool autoInvalidateViewport = true) where T : Entity
		{
			AddRemoveEntities(entities, layer, true, autoInvalidateViewport);
		}

		internal void RemoveEntity(Entity entity, bool autoInvalidateViewport = true)
		{
			AddRemoveEntities(entity, false, autoInvalidateViewport);
		}

		/// <summary>
		/// Passes a null layer, which the core method ignores when removing.
		/// </summary>
		internal void RemoveEntities<T>(List<T> entities, bool autoInvalidateViewport = true) where T : Entity
		{
			AddRemoveEntities(entities, null, false, autoInvalidateViewport);
		}

		/// <summary>
		/// The bool argument chooses between adding (true) and removing (false).
		/// </summary>
		internal void AddRemoveEntities(Entity entity, bool add, bool autoInvalidateViewport = true)
		{
			List<Entity> ent = new List<Entity>(1) { entity };
			AddRemoveEntities(ent, this.PreviewLayer, add, autoInvalidateViewport);
		}

		internal void AddRemoveEntities(Entity entity, Layer layer, bool add = true, bool autoInvalidateViewport = true)
		{
			List<Entity> ent = new List<Entity>(1) { entity };
			AddRemoveEntities(ent, layer, add, autoInvalidateViewport);
		}

		internal void AddRemoveEntities<T>(List<T> entities, bool add, bool autoInvalidateViewport = true) where T : Entity
		{
			AddRemoveEntities(entities, this.PreviewLayer, add, autoInvalidateViewport);
		}

		/// <summary>
		/// Hands the work to InsightApp.InUIThread so callers on other threads can use it; the Sync
		/// overloads do the work on the calling thread.
		/// </summary>
		internal void AddRemoveEntities<T>(List<T> entities, Layer layer, bool add = true, bool autoInvalidateViewport = true) where T : Entity
		{
			InsightApp.InUIThread(() =>
			{
				AddRemoveEntitiesSync(entities, layer, add, autoInvalidateViewport);
			});
		}

		internal void AddRemoveEntitiesSync(Entity entity, bool add, bool autoInvalidateViewport = true)
		{
			AddRemoveEntitiesSync(new List<Entity>(1) { entity }, this.PreviewLayer, add, autoInvalidateViewport);
		}

		internal void AddRemoveEntitiesSync(Entity entity, Layer layer, bool add, bool autoInvalidateViewport = true)
		{
			AddRemoveEntitiesSync(new List<Entity>(1) { entity }, layer, add, autoInvalidateViewport);
		}

		internal void AddRemoveEntitiesSync<T>(List<T> entities, bool add, bool autoInvalidateViewport = true) where T : Entity
		{
			AddRemoveEntitiesSync(entities, this.PreviewLayer, add, autoInvalidateViewport);
		}

		/// <summary>
		/// Does nothing when the list is null or holds only nulls. Nulls are filtered into a new
		/// list, so the caller's list is not changed. Every entity's Visible is set to the add
		/// flag, so removed entities are also hidden.
		/// </summary>
		internal virtual void AddRemoveEntitiesSync<T>(List<T> entities, Layer layer, bool add, bool autoInvalidateViewport = true) where T : Entity
		{
			// only update if some value is not null
			if (entities != null && entities.Count(e => e != null) > 0)
			{
				// Filter out null
				entities = entities.Where(e => e != null).ToList();
				entities.ForEach(e => e.Visible = add);

				if (add)
				{
					// Set colors
					meshEdgeStyleType edgeStyle = InsightAppSetup.Singleton.ShowEdges ? meshEdgeStyleType.AllEdges : meshEdgeStyleType.None;
					// Meshes are inserted with all edges shown; the configured style, AllEdges or
					// None depending on ShowEdges, is applied only after AddRange.
					entities.Where(e => e is InsightMesh).ToList().ForEach(e => (e as InsightMesh).EdgeStyle = meshEdgeStyleType.AllEdges);

					// With a layer, entities go in at that layer's index in Layers; without one,
					// Eyeshot's default layer is used.
					if (layer != null)
					{
						Entities.AddRange(entities, Layers.IndexOf(layer));
					}
					else
					{
						Entities.AddRange(entities);
					}

					entities.Where(e => e is InsightMesh).ToList().ForEach(e => (e as InsightMesh).EdgeStyle = edgeStyle);
				}
				else
				{
					// Removal is one entity at a time; the layer argument plays no part here.
					foreach (var item in entities)
					{
						Entities.Remove(item);
					}
				}

				// Callers that batch many changes can pass false and invalidate once at the end.
				if (autoInvalidateViewport)
				{
					Invalidate();
				}
			}
		}
		#endregion

		#region Label Management
		/// <summary>
		/// A null label or a control without viewports is ignored silently; the label is added only
		/// if not already present, and by default no repaint is requested.
		/// </summary>
		internal void AddLabel(Label label, bool autoInvalidateViewport = false)
		{
			if (label == null || !IsInitialized)
			{
				return;
			}

			InsightApp.InUIThread(() =>
			{
				if (!Labels.Contains(label))
				{
					Labels.Add(label);
				}
				if (autoInvalidateViewport)
				{
					Invalidate();
				}
			});
		}

		/// <summary>
		/// Hides the label before removing it; a label that is not present is left untouched.
		/// </summary>
		internal void RemoveLabel(Label label, bool autoInvalidateViewport = false)
		{
			if (label == null || !IsInitialized)
			{
				return;
			}

			InsightApp.InUIThread(() =>
			{
				if (Labels.Contains(label))
				{
					label.Visible = false;
					Labels.Remove(label);
				}
				if (autoInvalidateViewport)
				{
					Invalidate();
				}
			});
		}

		/// <summary>
		/// Intersect is materialised with ToList before removing, so Labels is not changed while it
		/// is being enumerated; Intersect also removes duplicates from the input.
		/// </summary>
		internal void RemoveLabels(List<Label> labels, bool autoInvalidateViewport = false)
		{
			if (labels == null || !IsInitialized)
			{
				return;
			}

			InsightApp.InUIThread(() =>
			{
				// Only labels that are present are hidden and removed.
				Labels.Intersect(labels).ToList().ForEach(l =>
				{
					l.Visible = false;
					Labels.Remove(l);
				});

				if (autoInvalidateViewport)
				{
					Invalidate();
				}
			});
		}

		/// <summary>
		/// Adds the label first if missing, so this also registers new labels; unlike the other
		/// label methods it invalidates by default.
		/// </summary>
		internal void SetLabelVisibility(Label label, bool visible, bool autoInvalidateViewport = true)
		{
			if (label == null || !IsInitialized)
			{
				return;
			}

			InsightApp.InUIThread(() =>
			{
				if (!Labels.Contains(label))
				{
					Labels.Add(label);
				}
				label.Visible = visible;

				if (autoInvalidateViewport)
				{
					Invalidate();
				}
			});
		}
		#endregion

		#region Info Display
		/// <summary>
		/// Test whether the mouse cursor is in range of the info object
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		private bool InfoObjectInRangeOfMouse(IInfoLabel d, MouseEventArgs e)
		{
			LengthPoint3D hoverPoint;
			return (d.Visible && MouseToInfoObjectDistanceSqrd(d, e, out hoverPoint) <= rangeToInfoSqrd);
		}

		/// <summary>
		/// Computes the distance to the surface of the input mesh and points it's hover hover points.
		/// Returns the hover point if the distance is less than the appropriate range
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		private double MouseToInfoObjectDistanceSqrd(IInfoLabel d, MouseEventArgs e, out LengthPoint3D hoverPoint)
		{
			hoverPoint = null;

			// Starting one above the range means only points within range can become the result.
			double rangeMinSqrd = rangeToInfoSqrd + 1;
			foreach (LengthPoint3D hover_pt in d.HoverPoints)
			{
				// Points cut away by the clip plane are skipped before the more expensive
				// projection and visibility work.
				if (IsPointInvisibleDueToClipPlane(hover_pt))
				{
					continue;
				}

				// WorldToScreen gives OpenGL coordinates with the origin at the lower left, while
				// the mouse uses the top left.
				Point2D P = WorldToScreen(hover_pt);

				// Flips the screen Y before comparing. Example: Height 600, P = (200, 450) is
				// client (200, 150); a mouse at (206, 158) gives 36 + 64 = 100.
				double R = (P.X - e.X).Squared() + ((Height - P.Y) - e.Y).Squared(); // pixels squared

				if (R < rangeMinSqrd)
				{
					// The ray-cast visibility test runs only for points closer than the best so
					// far, keeping occluded points from winning.
					if (IsPointVisible(hover_pt))
					{
						rangeMinSqrd = R;
						hoverPoint = hover_pt;
					}
				}
			}
			// The squared distance of the best point, or 101 if none was accepted.
			return rangeMinSqrd;
		}

		/// <summary>
		/// Fires once after the hover delay: shows the pending info label, then stops so it does
		/// not repeat.
		/// </summary>
		protected void infoTimer_Tick(object sender, EventArgs e)
		{
			if (infoObject != null)
			{
				infoObject.InfoLabelVisible = true;
			}
			infoTimer.Stop();
		}

		/// <summary>
		/// Keeps the current info object while the cursor stays in range; otherwise hides it,
		/// searches all visible info objects for the nearest hover point within range, places the
		/// label away from the cursor and starts the reveal timer.
		/// </summary>
		private void TestForInfoLabel(MouseEventArgs e)
		{
			// check to see if any previously identified objects are valid
			if (infoObject != null)
			{
				// && binds tighter than ||, so the object is dropped while an equipment drag is in
				// progress, while a label is being dragged, or when the cursor has left its range.
				if (InEquipmentSelection && equipmentSelectionMouseMode == EquipmentSelectionMouseMode.Dragging || isDraggingLabel ||
					!InfoObjectInRangeOfMouse(infoObject, e))
				{
					infoTimer.Stop();
					infoObject.InfoLabelVisible = false;
					infoObject = null;
				}
				else // keep the current info object while it is still within range of the mouse cursor
				{
					// An early return here also avoids restarting the reveal timer on every small
					// move.
					return;
				}
			}

			// initialize the minimum distance search value
			double rangeMinSqrd = rangeToInfoSqrd;
			// Search bound is exactly the range, and R must be strictly below it. Later objects
			// replace earlier ones only when they are strictly closer.
			double R;
			LengthPoint3D hoverPoint = null;
			LengthPoint3D nearestHoverPoint = null;

			// loop through all meshes in the layer and check if they are within the proper monitoring distance
			// the if the object is valid assign the info pointer to the hit mesh
			List<List<IInfoLabel>> lists = InfoObjects;
			// Derived classes may return null when they have nothing to show.
			if (lists != null)
			{
				// Null inner lists are filtered out; entries of the inner lists themselves are not
				// null-checked.
				foreach (List<IInfoLabel> infoObjs in lists.Where(lst => lst != null))
				{
					foreach (IInfoLabel d in infoObjs)
					{
						if (d.Visible)
						{
							R = MouseToInfoObjectDistanceSqrd(d, e, out hoverPoint);

							// infoObject is assigned during the search, so if nothing qualifies it
							// remains null from the drop above.
							if (R < rangeMinSqrd)
							{
								rangeMinSqrd = R;
								infoObject = d;
								// Copies the hover point so the label anchor does not share the
								// info object's own point instance.
								nearestHoverPoint = new LengthPoint3D(hoverPoint);
							}
						}
					}
				}
			}

			// determine appropriate alignment to display the label properly
			if (infoObject != null && infoObject.InfoLabel != null)
			{
				// Any exception while placing the label clears infoObject, so no timer is started
				// for it.
				try
				{
					// The label goes to the right when the cursor is within label width + 25 px of
					// the left edge. Example: label 120x40 means X < 145.
					bool for_left = e.X < infoObject.InfoLabel.Size.Width + 25;
					// Compares client Y with Height minus label height minus 5. Example: Height
					// 600 and label height 40 give for_up while Y < 555.
					bool for_up = e.Y < Height - infoObject.InfoLabel.Size.Height - 5;

					// Horizontal offsets of ±20 px push the label sideways off its anchor, toward
					// the side that has room.
					if (for_up && for_left) // cursor is in the upper left, display below right
					{
						infoObject.InfoLabel.Alignment = ContentAlignment.TopLeft;
						infoObject.InfoLabel.Offset.X = 20;
					}
					else if (!for_up && for_left) // cursor is lower left, display above right
					{
						infoObject.InfoLabel.Alignment = ContentAlignment.BottomLeft;
						infoObject.InfoLabel.Offset.X = 20;
					}
					else if (for_up && !for_left) // cursor is in the upper right, display below left
					{
						infoObject.InfoLabel.Alignment = ContentAlignment.TopRight;
						infoObject.InfoLabel.Offset.X = -20;
					}
					else if (!for_up && !for_left) // cursor is lower right, display above left
					{
						infoObject.InfoLabel.Alignment = ContentAlignment.BottomRight;
						infoObject.InfoLabel.Offset.X = -20;
					}

					// anchor the label to the nearest hover point of multi
					if (infoObject.HoverPoints.Count > 1 && nearestHoverPoint != null)
					{
						// Objects with several hover points get their label anchored at whichever
						// point was nearest the cursor.
						infoObject.InfoLabel.AnchorPoint = nearestHoverPoint;
					}

					// start the timer to show the label
					infoTimer.Start();
				}
				catch
				{
					// Leaves the previous label visibility as it was and abandons this object.
					infoObject = null;
				}
			}
		}
		#endregion

		#region Draw
		/// <summary>
		/// Paints every custom overlay in a fixed order: watermark, legend, pick points, highlight
		/// markers and labels, edge highlight, selection panels and drag rectangle, then axis
		/// letters. Arrow highlight takes priority over pick highlight through else-if.
		/// </summary>
		protected virtual void Overlay()
		{
			// Read from the application view model, so the watermark follows the current demo
			// state on every redraw.
			if (AppViewModel.CurrentBase.InDemoMode)
			{
				DrawTrialWaterMark();
			}

			if (ShowColorLegend)
			{
				DrawLegend();
			}

			// Requires Project.Current to be set while a pick tool is active.
			if (PickTool != null)
			{
				foreach (Point3D p in Project.Current.GetPickPoints())
				{
					// Scale 0.35 draws small markers: radius 3.5 px and crosshair arms 2.1 px with
					// 1 px lines.
					DrawCircle(WorldToScreen(p), System.Drawing.Color.Red, 1f, 0.35f);
				}
			}

			// In arrow mode only the circle and coordinate label are drawn, without snap marks,
			// vectors or the hot-key panel.
			if (ShowArrowHighlight)
			{
				if (HighlightPoint != null)
				{
					var hp = WorldToScreen(HighlightPoint);
					DrawCircle(hp);
					DrawHighlightLabel(hp);
				}
			}
			else if (ShowPickHighlight)
			{
				if (HighlightPoint != null)
				{
					var onScreen = WorldToScreen(HighlightPoint);
					DrawCircle(onScreen);

					// Draw snap indicators
					if (SnappedToPoint)
					{
						DrawSquare(onScreen);
					}
					if (SnappedToAxis)
					{
						DrawDiamond(onScreen);
					}

					// Draw tool highlights
					if (MeasurePickTool != null)
					{
						DrawMeasureVector(onScreen);
					}
					if (CanvasPickTool != null)
					{
						DrawHighlightVector(onScreen);
					}
					if (CreateSolidTool != null)
					{
						DrawHighlightVector(onScreen);
					}

					// Connector lines are drawn after the tool vectors and before the delta and
					// coordinate labels, so the labels appear on top.
					DrawPickToolConnectingLines();

					// Draw Delta Vector
					if (this.PickTool != null && this.PickTool.ShowDelta)
					{
						// The delta box is left out while measuring, because DrawMeasureVector
						// already shows Δ and L.
						if (MeasurePickTool == null)
						{
							DrawPickDelta(onScreen);
						}
					}

					DrawHighlightLabel(onScreen);
				}

				DrawHighlightText();
			}

			// Edge highlight is independent of both highlight modes and can appear together with
			// them.
			if (ShowEdgeHighlight)
			{
				if (EdgePoint1 != null && EdgePoint2 != null)
				{
					var P1 = WorldToScreen(EdgePoint1);
					var P2 = WorldToScreen(EdgePoint2);
					DrawLine(P1, P2);
				}
			}

			// Draw custom selection tools
			if (InEquipmentSelection)
			{
				// The panel is drawn whenever the mode is on; the drag rectangle only once a drag
				// of at least 2 px has been detected.
				DrawEquipmentSelectionInstructions();

				// Dragging is set in OnMouseMove; the rectangle is drawn from the shared drag
				// points.
				if(equipmentSelectionMouseMode == EquipmentSelectionMouseMode.Dragging)
				{
					DrawDraggedSquare(dragStartPoint, dragEndPoint);
				}
			}

			if (InLineSelection)
			{
				DrawLineSelectionInstructions();
			}

			// Axis letters use positions computed by the custom icon, so they follow it wherever
			// it is drawn.
			if (this.CoordinateSystemIcon is CustomCoordinateSystemIcon)
			{
				DrawTextOnScreen((CoordinateSystemIcon as CustomCoordinateSystemIcon).XLabelOnScreenPosition, "X");
				DrawTextOnScreen((CoordinateSystemIcon as CustomCoordinateSystemIcon).YLabelOnScreenPosition, "Y");
				DrawTextOnScreen((CoordinateSystemIcon as CustomCoordinateSystemIcon).ZLabelOnScreenPosition, "Z");
			}
		}

		/// <summary>
		/// The custom overlay is drawn first and the base overlay after it, so Eyeshot's own
		/// overlay items lie on top.
		/// </summary>
		protected override void DrawOverlay(float drawScale, System.Drawing.RectangleF zoomRect)
		{
			// Runs inside Eyeshot's overlay pass, where the OpenGL calls in these helpers draw in
			// screen pixels.
			Overlay();
			base.DrawOverlay(drawScale, zoomRect);
		}

		/// <summary>
		/// Makes the base DrawText callable as internal with an explicit fill colour; the
		/// six-argument calls elsewhere reach the base overload directly.
		/// </summary>
		internal new void DrawText(int x, int y, string text, Font font, System.Drawing.Color textColor, System.Drawing.Color fillColor, ContentAlignment textAlign)
		{
			base.DrawText(x, y, text, font, textColor, fillColor, textAlign);
		}

		// Draw lines
		private void DrawLine(Point2D p1, Point2D p2)
		{
			// Draws a 2 px yellow segment between two screen points, then resets the width to 1.
			OpenGL.gl.LineWidth(2);
			OpenGL.gl.Color3ub(255, 255, 0);
			OpenGL.gl.Begin(OpenGL.gl.LINES);
			OpenGL.gl.Vertex2d(p1.X, p1.Y);
			OpenGL.gl.Vertex2d(p2.X, p2.Y);
			OpenGL.gl.End();
			OpenGL.gl.LineWidth(1);
			OpenGL.gl.LineWidth(1);
		}

		/// <summary>
		/// Uses the configured pick tool colour with the default width 2 and scale 1.
		/// </summary>
		private void DrawCircle(Point2D onScreen)
		{
			DrawCircle(onScreen, InsightAppSetup.Singleton.PickToolColor);
		}

		/// <summary>
		/// Builds the circle by repeated rotation: it starts at (r·scale, 0) and each step rotates
		/// the offset by 18 degrees with the precomputed c and s, giving 20 vertices that LINE_LOOP
		/// closes. It writes the shared x, y and t fields.
		/// </summary>
		private void DrawCircle(Point2D onScreen, System.Drawing.Color color, float lineWidth = 2, float scale = 1.0f)
		{
			// Radius in pixels. Example: scale 1 gives 10 px, scale 0.35 gives 3.5 px.
			x = r * scale;
			y = 0;
			OpenGL.gl.Color3ub(color.R, color.G, color.B);

			OpenGL.gl.Begin(OpenGL.gl.LINE_LOOP);
			// The circle is drawn before LineWidth is set, so it uses whatever line width is
			// current; lineWidth applies to the crosshair.
			for (int ii = 0; ii < num_segments; ii++)
			{
				OpenGL.gl.Vertex2d(x + onScreen.X, y + onScreen.Y);

				//apply the rotation matrix
				t = x;
				// Standard 2D rotation; t keeps the old x so the y update uses it.
				x = c * x - s * y;
				y = s * t + c * y;
			}
			OpenGL.gl.End();

			// Crosshair
			OpenGL.gl.LineWidth(lineWidth);
			OpenGL.gl.Begin(OpenGL.gl.LINES);
			// Crosshair half-length of 6 px, scaled with the circle.
			int l = 6;
			OpenGL.gl.Vertex2d(onScreen.X - l * scale, onScreen.Y);
			OpenGL.gl.Vertex2d(onScreen.X + l * scale, onScreen.Y);
			OpenGL.gl.Vertex2d(onScreen.X, onScreen.Y - l * scale);
			OpenGL.gl.Vertex2d(onScreen.X, onScreen.Y + l * scale);
			OpenGL.gl.End();
			OpenGL.gl.LineWidth(1);
		}

		private void DrawSquare(Point2D onScreen)
		{
			DrawSquare(onScreen, InsightAppSetup.Singleton.PickToolColor);
		}

		/// <summary>
		/// Square with half-side r, so 20x20 px at the default radius, centred on the point; its
		/// last vertex repeats the first.
		/// </summary>
		private void DrawSquare(Point2D onScreen, System.Drawing.Color color, float lineWidth = 1)
		{
			// Uses the same r as the circle, so the square encloses it with corners about 14.1 px
			// from the centre.
			double r_pix = r;

			OpenGL.gl.Color3ub(color.R, color.G, color.B);
			OpenGL.gl.Begin(OpenGL.gl.LINE_LOOP);
			OpenGL.gl.Vertex2d(onScreen.X + r_pix, onScreen.Y - r_pix);
			OpenGL.gl.Vertex2d(onScreen.X + r_pix, onScreen.Y + r_pix);
			OpenGL.gl.Vertex2d(onScreen.X - r_pix, onScreen.Y + r_pix);
			OpenGL.gl.Vertex2d(onScreen.X - r_pix, onScreen.Y - r_pix);
			OpenGL.gl.Vertex2d(onScreen.X + r_pix, onScreen.Y - r_pix);
			OpenGL.gl.End();
			OpenGL.gl.LineWidth(lineWidth);
		}

		private void DrawDiamond(Point2D onScreen)
		{
			DrawDiamond(onScreen, InsightAppSetup.Singleton.PickToolColor);
		}

		/// <summary>
		/// Diamond with vertices √2·r (about 14.1 px) along the axes: the 20x20 snap square turned
		/// 45 degrees, so its edges touch the circle.
		/// </summary>
		private void DrawDiamond(Point2D onScreen, System.Drawing.Color color, float lineWidth = 1)
		{
			// √2 × 10 ≈ 14.14 px.
			double r_pix = Math.Sqrt(2) * r;

			OpenGL.gl.Color3ub(color.R, color.G, color.B);
			OpenGL.gl.Begin(gl.LINE_LOOP);
			OpenGL.gl.Vertex2d(onScreen.X, onScreen.Y - r_pix);
			OpenGL.gl.Vertex2d(onScreen.X + r_pix, onScreen.Y);
			OpenGL.gl.Vertex2d(onScreen.X, onScreen.Y + r_pix);
			OpenGL.gl.Vertex2d(onScreen.X - r_pix, onScreen.Y);
			OpenGL.gl.Vertex2d(onScreen.X, onScreen.Y - r_pix);
			OpenGL.gl.End();
			OpenGL.gl.LineWidth(lineWidth);
		}

		/// <summary>
		/// Draws the rubber-band rectangle as a translucent yellow fill plus an opaque outline, and
		/// leaves its corners in xmin, xmax, ymin and ymax.
		/// </summary>
		private void DrawDraggedSquare(Point onScreenStart, Point onScreenEnd)
		{
			// A zero width or zero height drag draws nothing.
			if (onScreenStart.X != onScreenEnd.X && onScreenStart.Y != onScreenEnd.Y)
			{
				// Convert Graphics to OpenGl (0,0 is bottom-left)
				xmin = Math.Min(onScreenStart.X, onScreenEnd.X);
				// Y is flipped from client to OpenGL. Example: Height 600, start (100, 50), end
				// (300, 250) give x 100..300 and y 350..550.
				xmax = Math.Max(onScreenStart.X, onScreenEnd.X);
				ymin = Math.Min(Height - onScreenStart.Y, Height - onScreenEnd.Y);
				ymax = Math.Max(Height - onScreenStart.Y, Height - onScreenEnd.Y);

				// Blending makes the alpha of 80 show the scene through the fill.
				OpenGL.gl.Enable(gl.BLEND);
				OpenGL.gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
				OpenGL.gl.Color4ub(255, 255, 0, 80);
				OpenGL.gl.Begin(OpenGL.gl.QUADS);
				OpenGL.gl.Vertex2d(xmin, ymin);
				OpenGL.gl.Vertex2d(xmax, ymin);
				OpenGL.gl.Vertex2d(xmax, ymax);
				OpenGL.gl.Vertex2d(xmin, ymax);
				OpenGL.gl.End();

				// Outline in the same yellow at full opacity.
				OpenGL.gl.Color3ub(255, 255, 0);
				OpenGL.gl.Begin(OpenGL.gl.LINE_LOOP);
				OpenGL.gl.Vertex2d(xmin, ymin);
				OpenGL.gl.Vertex2d(xmax, ymin);
				OpenGL.gl.Vertex2d(xmax, ymax);
				OpenGL.gl.Vertex2d(xmin, ymax);
				OpenGL.gl.Vertex2d(xmin, ymin);
				OpenGL.gl.End();
			}
		}

		/// <summary>
		/// Draws polyline segments between consecutive tool points plus a rubber-band segment from
		/// the last point to the highlight point; only a concrete PickTool with DrawConnectorLines
		/// set draws anything.
		/// </summary>
		internal void DrawPickToolConnectingLines()
		{
			// Interface implementations other than PickTool have no point list, so they are
			// skipped.
			if (this.PickTool is PickTool && (this.PickTool as PickTool).DrawConnectorLines)
			{
				PickTool pickTool = this.PickTool as PickTool;

				// An empty list draws nothing, not even the rubber band.
				if (pickTool.Points != null &&
					pickTool.Points.Count > 0)
				{
					OpenGL.gl.Color4d(pickTool.LineColor.Color.R / 255.0, pickTool.LineColor.Color.G / 255.0, pickTool.LineColor.Color.B / 255.0,
										pickTool.LineColor.Color.A / 255.0);
					OpenGL.gl.LineWidth(pickTool.LineWidth);
					OpenGL.gl.Begin(OpenGL.gl.LINES);

					Point2D P1, P2;
					// GL_LINES pairs vertices, so each loop iteration emits both ends of one
					// segment. Example: 3 points emit segments 0-1 and 1-2.
					for (int i = 0; i < pickTool.Points.Count - 1; i++)
					{
						P1 = WorldToScreen(pickTool.Points[i]);
						P2 = WorldToScreen(pickTool.Points[i + 1]);

						OpenGL.gl.Vertex2d(P1.X, P1.Y);
						OpenGL.gl.Vertex2d(P2.X, P2.Y);
					}

					// Draw from the last point to the cursor if there is a highlight point
					if (HighlightPoint != null)
					{
						// Draws only while a highlight point exists, so the band follows the
						// cursor.
						P1 = WorldToScreen(pickTool.Points[pickTool.Points.Count - 1]);
						P2 = WorldToScreen(HighlightPoint);
						OpenGL.gl.Vertex2d(P1.X, P1.Y);
						OpenGL.gl.Vertex2d(P2.X, P2.Y);
					}

					OpenGL.gl.End();
				}
			}
		}

		/// <summary>
		/// Draws a one-line box showing Δ from the tool's last point to the highlight point,
		/// centred midway between their screen positions; it returns early when the tool is
		/// missing, suspended, not a PickTool or has no points.
		/// </summary>
		internal void DrawPickDelta(Point2D endPointScreen)
		{
			// ShowDelta is checked again here even though Overlay checks it, so direct callers get
			// the same guard.
			if (this.PickTool == null || !this.PickTool.ShowDelta || this.PickTool.PickSuspended || !(this.PickTool is PickTool))
			{
				return;
			}

			PickTool pickTool = this.PickTool as PickTool;
			// Last() below needs at least one point.
			if (pickTool.Points == null || pickTool.Points.Count == 0)
			{
				return; 
			}

			// Compute vector
			Point3D lastPoint = pickTool.Points.Last();
			// The delta is expressed in the pick tool's unit for display.
			v = new LengthVector3D(
				Vector3D.Subtract(HighlightPoint, lastPoint),
				pickTool.Unit
				);

			// Transform Coords
			startPointScreen = WorldToScreen(lastPoint);

			// Draw Label
			Point2D mid = 0.5 * (endPointScreen + startPointScreen);
			// Box size is text size plus slack. Example: text 120x13 px with slack 4 gives a box
			// 128 px wide and 21 px high centred on the midpoint.
			int pad = 0;
			int slack = 4;
			List<string> vectorString = new List<string>()
			{
				"Δ = " + v.DisplayString
			};
			int num = vectorString.Count;
			int width = TextRenderer.MeasureText(vectorString[0], deltaFont).Width;
			double lineHeight = TextRenderer.MeasureText(vectorString[0], deltaFont).Height;
			// Height counts lines times measured line height plus slack above and below.
			double height = num * lineHeight + 2 * slack;
			// OpenGL Y grows upward, so the lower edge sits half the height below the midpoint.
			double lowerLeft_y = mid.Y - 0.5 * height + pad;
			double upperLeft_y = lowerLeft_y + height;
			double lowerLeft_x = mid.X - 0.5 * width - slack;
			double lowerRight_x = mid.X + 0.5 * width + slack;
		
			// Draw reference line
			if (!pickTool.DrawConnectorLines)
			{
				// A grey guide line is drawn only when connector lines are off, because the
				// connector pass already draws the band from the last point to the cursor.
				OpenGL.gl.Color4d(0.25, 0.25, 0.25, 1);
				OpenGL.gl.LineWidth(1);
				OpenGL.gl.Begin(OpenGL.gl.LINES);
				OpenGL.gl.Vertex2d(startPointScreen.X, startPointScreen.Y);
				OpenGL.gl.Vertex2d(endPointScreen.X, endPointScreen.Y);
				OpenGL.gl.End();
			}

			// Draw background
			OpenGL.gl.Enable(OpenGL.gl.BLEND);
			// Blended background using the stronger legend colour so the text stays readable over
			// geometry.
			OpenGL.gl.BlendFunc(OpenGL.gl.SRC_ALPHA, OpenGL.gl.ONE_MINUS_SRC_ALPHA);
			OpenGL.gl.Color4d(legendStrongBackColor.R / 225.0, legendStrongBackColor.G / 225.0, legendStrongBackColor.B / 225.0, 0.8235294117647058);
			OpenGL.gl.Begin(OpenGL.gl.QUADS);
			OpenGL.gl.Vertex2d(lowerLeft_x, lowerLeft_y);
			OpenGL.gl.Vertex2d(lowerRight_x, lowerLeft_y);
			OpenGL.gl.Vertex2d(lowerRight_x, upperLeft_y);
			OpenGL.gl.Vertex2d(lowerLeft_x, upperLeft_y);
			OpenGL.gl.End();

			// Draw text string
			for (int i = 0; i < num; i++)
			{
				// MiddleLeft alignment at (num − 0.5 − i) line heights centres each line in its
				// row. Example: one line is centred at lowerLeft_y + slack + 0.5·lineHeight, the
				// box's vertical centre.
				DrawText((int)(lowerLeft_x + slack), (int)(lowerLeft_y + slack + (num - 0.5 - i) * lineHeight), vectorString[i], deltaFont, System.Drawing.Color.Black, System.Drawing.ContentAlignment.MiddleLeft);
			}
		}

		/// <summary>
		/// Shows Δ and length for the measure tool. While the end point is being chosen, the vector
		/// runs from FirstPoint to the cursor; while Holding, from FirstPoint to EndPoint, with the
		/// box placed between FirstPoint and SecondPoint on screen.
		/// </summary>
		internal void DrawMeasureVector(Point2D endPointScreen)
		{
			if (this.MeasurePickTool == null || this.MeasurePickTool.FirstPoint == null)
			{
				return;
			}

			// Compute vector
			if (this.MeasurePickTool.Mode == MeasurePickToolMode.OnEndPoint)
			{
				// Vector from the first point to the cursor's highlight point, in the tool's unit.
				v = new LengthVector3D(
					Vector3D.Subtract(HighlightPoint, this.MeasurePickTool.FirstPoint),
					this.MeasurePickTool.Unit
				);
			}
			else if (this.MeasurePickTool.Mode == MeasurePickToolMode.Holding)
			{
				// Holding measures to EndPoint, while the drawn line ends at SecondPoint.
				v = new LengthVector3D(
					Vector3D.Subtract(this.MeasurePickTool.EndPoint, this.MeasurePickTool.FirstPoint),
					this.MeasurePickTool.Unit
				);

				// Without a second point there is nothing to place the box between, so nothing is
				// drawn.
				if (this.MeasurePickTool.SecondPoint == null)
				{
					return;
				}
				// Overrides the cursor position passed in by Overlay.
				endPointScreen = WorldToScreen(this.MeasurePickTool.SecondPoint);
			}

			// Transform Coords
			startPointScreen = WorldToScreen(this.MeasurePickTool.FirstPoint);

			// Draw Label
			Point2D mid = 0.5 * (endPointScreen + startPointScreen);
			// Width is taken from the Δ line only, and line height is fixed at 18: two lines give
			// 2 × 18 + 10 = 46 px of height.
			int pad = 0;
			int slack = 5;
			List<string> vectorString = new List<string>()
			{
				"Δ = " + v.DisplayString,
				"L = " + v.DisplayLength
			};
			int num = vectorString.Count;
			int width = TextRenderer.MeasureText(vectorString[0], pickFont).Width;
			// Fixed row height rather than a measured one, matching the instruction panels.
			double lineHeight = 18;
			double height = num * lineHeight + 2 * slack;
			double lowerLeft_y = mid.Y - 0.5 * height + pad;
			double upperLeft_y = lowerLeft_y + height;
			double lowerLeft_x = mid.X - 0.5 * width - slack;
			double lowerRight_x = mid.X + 0.5 * width + slack;

			// Draw points
			if (this.MeasurePickTool.Mode == MeasurePickToolMode.OnEndPoint || this.MeasurePickTool.Mode == MeasurePickToolMode.Holding)
			{
				// Endpoint markers are black circles with squares, so they differ from the
				// coloured cursor marker.
				DrawCircle(startPointScreen, Color.Black);
				DrawSquare(startPointScreen, Color.Black);

				if (this.MeasurePickTool.Mode == MeasurePickToolMode.Holding)
				{
					DrawCircle(endPointScreen, Color.Black);
					DrawSquare(endPointScreen, Color.Black);
				}
			}

			// Draw reference line		
			OpenGL.gl.Color4d(0, 0, 0, 1);
			OpenGL.gl.LineWidth(2);
			OpenGL.gl.Begin(OpenGL.gl.LINES);
			OpenGL.gl.Vertex2d(startPointScreen.X, startPointScreen.Y);
			OpenGL.gl.Vertex2d(endPointScreen.X, endPointScreen.Y);
			OpenGL.gl.End();

			// Draw background
			OpenGL.gl.Enable(OpenGL.gl.BLEND);
			OpenGL.gl.BlendFunc(OpenGL.gl.SRC_ALPHA, OpenGL.gl.ONE_MINUS_SRC_ALPHA);
			OpenGL.gl.Color4d(legendStrongBackColor.R / 225.0, legendStrongBackColor.G / 225.0, legendStrongBackColor.B / 225.0, 0.8235294117647058);
			OpenGL.gl.Begin(OpenGL.gl.QUADS);
			OpenGL.gl.Vertex2d(lowerLeft_x, lowerLeft_y);
			OpenGL.gl.Vertex2d(lowerRight_x, lowerLeft_y);
			OpenGL.gl.Vertex2d(lowerRight_x, upperLeft_y);
			OpenGL.gl.Vertex2d(lowerLeft_x, upperLeft_y);
			OpenGL.gl.End();

			// Draw text string
			for (int i = 0; i < num; i++)
			{
				// BottomLeft alignment with (num − 1 − i) rows puts the first string (Δ) on the
				// top row and L below it.
				DrawText((int)(lowerLeft_x + slack), (int)(lowerLeft_y + slack + (num - 1 - i) * lineHeight), vectorString[i], pickFont, System.Drawing.Color.Black, System.Drawing.ContentAlignment.BottomLeft);
			}
		}

		/// <summary>
		/// Draws a red line and a label box from the active tool's start point to the cursor. The
		/// start point and unit come from CanvasPickTool or from the creation tool that
		/// CreateSolidMode selects; any missing tool or point returns without drawing.
		/// </summary>
		internal void DrawHighlightVector(Point2D endPointScreen)
		{
			CanvasPoint3D startPoint;
			Common.Units.LengthUnit unit;

			// Canvas mode needs an end point and at least one placed point.
			if (this.CreateSolidMode == CreateSolidMode.None)
			{
				if (CanvasPickTool == null)
				{
					return;
				}

				if (CanvasPickTool.EndPoint == null || CanvasPickTool.Points.Count == 0)
				{
					return;
				}

				startPoint = CanvasPickTool.EndPoint;
				unit = CanvasPickTool.Unit;
			}
			else if (this.CreateSolidMode == CreateSolidMode.Cylinder)
			{
				// The as-cast yields null when CreateSolidTool is another tool type, which the
				// check below turns into an early return.
				cylinderTool = CreateSolidTool as CreateCylinderTool;

				if (cylinderTool == null || cylinderTool.BasePoint == null)
				{
					return;
				}

				startPoint = cylinderTool.BasePoint;
				unit = cylinderTool.Unit;
			}
			else if (this.CreateSolidMode == CreateSolidMode.Box)
			{
				boxTool = CreateSolidTool as CreateBoxTool;

				if (boxTool == null || boxTool.FirstPoint == null)
				{
					return;
				}

				startPoint = boxTool.FirstPoint;
				unit = boxTool.Unit;
			}
			else if (this.CreateSolidMode == CreateSolidMode.Sphere)
			{
				sphereTool = CreateSolidTool as CreateSphereTool;

				if (sphereTool == null || sphereTool.BasePoint == null)
				{
					return;
				}

				startPoint = sphereTool.BasePoint;
				unit = sphereTool.Unit;
			}
			else
			{
				return;
			}

			// Compute vector
			v = new LengthVector3D(Vector3D.Subtract(HighlightPoint, startPoint), unit);

			// Transform Coords
			startPointScreen = WorldToScreen(startPoint);

			// Draw Label
			Point2D mid = 0.5 * (endPointScreen + startPointScreen);
			// Label text depends on the mode: cylinders show R or H according to the tool's mode,
			// spheres show R, boxes and canvas picks show Δ and L.
			int pad = 0;
			int slack = 5;
			List<string> vectorString = new List<System.String>();

			// One-line labels give a box 18 + 10 = 28 px high; two-line labels give 46 px.
			if (this.CreateSolidMode == CreateSolidMode.Cylinder)
			{
				vectorString.Add((cylinderTool.Mode == CreateCylinderMode.Radius ? "R" : "H") + " = " + v.DisplayLength);
			}
			else if (this.CreateSolidMode == CreateSolidMode.Sphere)
			{
				vectorString.Add("R = " + v.DisplayLength);
			}
			else if (this.CreateSolidMode == CreateSolidMode.Box)
			{
				vectorString.Add("Δ = " + v.DisplayString);
				vectorString.Add("L = " + v.DisplayLength);
			}
			else
			{
				vectorString.Add("Δ = " + v.DisplayString);
				vectorString.Add("L = " + v.DisplayLength);
			}

			// Width comes from the first string only, so a longer second line can run past the
			// box.
			int num = vectorString.Count;
			int width = TextRenderer.MeasureText(vectorString[0], pickFont).Width;
			double lineHeight = 18;
			double height = num * lineHeight + 2 * slack;
			double lowerLeft_y = mid.Y - 0.5 * height + pad;
			double upperLeft_y = lowerLeft_y + height;
			double lowerLeft_x = mid.X - 0.5 * width + slack;
			double lowerRight_x = mid.X + 0.5 * width + slack;

			// Draw reference line		
			OpenGL.gl.Color4d(1, 0, 0, 1);
			// Red 2 px reference line from the start point to the cursor.
			OpenGL.gl.LineWidth(2);
			OpenGL.gl.Begin(OpenGL.gl.LINES);
			OpenGL.gl.Vertex2d(startPointScreen.X, startPointScreen.Y);
			OpenGL.gl.Vertex2d(endPointScreen.X, endPointScreen.Y);
			OpenGL.gl.End();

			// Draw background
			OpenGL.gl.Enable(OpenGL.gl.BLEND);
			OpenGL.gl.BlendFunc(OpenGL.gl.SRC_ALPHA, OpenGL.gl.ONE_MINUS_SRC_ALPHA);
			// Unlike the other label boxes, the alpha here comes straight from the colour,
			// 180/255.
			OpenGL.gl.Color4d(legendStrongBackColor.R / 225.0, legendStrongBackColor.G / 225.0, legendStrongBackColor.B / 225.0, legendStrongBackColor.A / 255.0);
			OpenGL.gl.Begin(OpenGL.gl.QUADS);
			OpenGL.gl.Vertex2d(lowerLeft_x, lowerLeft_y);
			OpenGL.gl.Vertex2d(lowerRight_x, lowerLeft_y);
			OpenGL.gl.Vertex2d(lowerRight_x, upperLeft_y);
			OpenGL.gl.Vertex2d(lowerLeft_x, upperLeft_y);
			OpenGL.gl.End();

			// Draw text string
			for (int i = 0; i < num; i++)
			{
				// Same row placement as DrawMeasureVector: the first string on top.
				DrawText((int)(lowerLeft_x + slack), (int)(lowerLeft_y + slack + (num - 1 - i) * lineHeight), vectorString[i], pickFont, System.Drawing.Color.Black, System.Drawing.ContentAlignment.BottomLeft);
			}
		}

		/// <summary>
		/// Draws the cursor's coordinates in a box whose lower-left corner sits 20 px above the
		/// point, with a leader line from the point to that corner.
		/// </summary>
		internal void DrawHighlightLabel(Point2D onScreen)
		{
			int x_off = 20;
			int slack = 5;

			// OpenGL Y grows upward, so adding 20 moves the box above the point.
			double Pref_x = onScreen.X;
			double Pref_y = onScreen.Y + x_off;
			// Applies the configured display accuracy on every draw before reading the text, so
			// setting changes show on the next redraw.
			HighlightPoint.DisplayAccuracy = InsightAppSetup.Singleton.PickToolDisplayAccuracy;
			var text = HighlightPoint.DisplayStringWithUnits;

			// Box width is text width plus 5 px on each side; the height is fixed at 20 px.
			int width = TextRenderer.MeasureText(text, pickFont).Width;
			double height = 20;
			double Pref_x_right = Pref_x + width + 2 * slack;
			double Pref_y_upper = Pref_y + height;

			// Points
			OpenGL.gl.Enable(gl.BLEND);
			OpenGL.gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
			OpenGL.gl.Color4d(legendStrongBackColor.R / 225.0, legendStrongBackColor.G / 225.0, legendStrongBackColor.B / 225.0, 0.8235294117647058);
			OpenGL.gl.Begin(gl.QUADS);
			OpenGL.gl.Vertex2d(Pref_x, Pref_y);
			OpenGL.gl.Vertex2d(Pref_x_right, Pref_y);
			OpenGL.gl.Vertex2d(Pref_x_right, Pref_y_upper);
			OpenGL.gl.Vertex2d(Pref_x, Pref_y_upper);
			OpenGL.gl.End();
			OpenGL.gl.LineWidth(1);
			// Leader line from the highlight point to the box's lower-left corner.
			OpenGL.gl.Begin(gl.LINES);
			OpenGL.gl.Vertex2d(onScreen.X, onScreen.Y);
			OpenGL.gl.Vertex2d(Pref_x, Pref_y);
			OpenGL.gl.End();

			// Text is vertically centred within the 20 px box.
			DrawText((int)(Pref_x + slack), (int)(0.5 * (Pref_y_upper + Pref_y)), text, pickFont, System.Drawing.Color.Black, System.Drawing.ContentAlignment.MiddleLeft);
		}

		/// <summary>
		/// Draws all of the instructions and tools for an Equipment Select
		/// </summary>
		internal void DrawEquipmentSelectionInstructions()
		{
			// Builds the equipment panel content: two-column rows of key and description, plus a
			// parallel list of toggle states where null means no ON/OFF indicator.
			string title = "Equipment Pick Tool";
			string subtitle = "Use the commands to select equipment";
			string mouseCommands = "Mouse Commands";
			string hotKeys = "Hot Keys";
			List<string[]> mc = new List<string[]>();
			List<string[]> hk = new List<string[]>();
			List<bool?> tog = new List<bool?>();

			mc.Add(new string[] { "Left-Click", "Select Surface" });
			mc.Add(new string[] { "Right-Click", "Select Entity" });
			mc.Add(new string[] { "Drag", "Select Triangles in Dragged Window" });

			// Hot keys and toggles
			hk.Add(new string[] { "Ctrl", "Add to Selection" });
			// Each modifier row shows ON while its selection mode is active; modes are set in
			// OnKeyDown.
			tog.Add(equipmentSelectionMode == EquipmentSelectionMode.Add);
			hk.Add(new string[] { "Shift", "Refine to Selection" });
			tog.Add(equipmentSelectionMode == EquipmentSelectionMode.Refine);
			hk.Add(new string[] { "Alt", "Remove Selection" });
			tog.Add(equipmentSelectionMode == EquipmentSelectionMode.Remove);
			hk.Add(new string[] { "c", "Clear Selection" });
			// Action rows such as clear and accept have no state, so they get null.
			tog.Add(null);
			hk.Add(new string[] { "Enter", "Accept Selection" });
			tog.Add(null);
			hk.Add(new string[] { "g", "Toggle Geometry Visibility" });
			tog.Add(geometryIsHidden);
			hk.Add(new string[] { "Esc", "Exit Tool" });
			tog.Add(null);

			int nMC = mc.Count;
			int nHK = hk.Count;
			int slack = 10;
			int pad = 10;
			int lc = 120;
			int lineHeight = 18;
			// Panel width is the widest of the title, the subtitle and each description offset by
			// the 120 px key column.
			int width = TextRenderer.MeasureText(title, pickTitleFont).Width;
			width = Math.Max(width, TextRenderer.MeasureText(subtitle, pickSubTitleFont).Width);
			for (int i = 0; i < nMC; i++)
			{
				width = Math.Max(width, lc + TextRenderer.MeasureText(mc[i][1], pickFont).Width);
			}
			for (int i = 0; i < nHK; i++)
			{
				// "  OFF" is added to the measured text to leave room for the right-aligned toggle
				// indicator.
				width = Math.Max(width, lc + TextRenderer.MeasureText(hk[i][1] + "  OFF", pickFont).Width);
			}
			// Rows are title, subtitle, two section headings and all items. Example: 3 mouse rows
			// and 7 hot-key rows give 14 rows and a height of 14 × 18 + 20 = 272 px.
			int numLines = string.IsNullOrWhiteSpace(subtitle) ?  nHK + nMC + 3 : nHK + nMC + 4;

			int w = width + 2 * pad;
			int h = numLines * lineHeight + 2 * pad;
			int left = slack;
			int right = left + w;
			// Anchored to the top-left corner, 10 px in from the edges, in OpenGL coordinates.
			int bottom = Height - h - slack;
			int top = Height - slack;
			int x1 = left + pad;
			// Second text column 120 px right of the first.
			int x2 = x1 + lc;

			// Points
			OpenGL.gl.Enable(gl.BLEND);
			OpenGL.gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
			// Channels are divided by 225 and alpha by 255 when converting to OpenGL's 0..1 range.
			OpenGL.gl.Color4d(instructionsBackColor.R / 225.0, instructionsBackColor.G / 225.0, instructionsBackColor.B / 225.0, instructionsBackColor.A / 255.0);
			OpenGL.gl.Begin(OpenGL.gl.QUADS);
			OpenGL.gl.Vertex2d(left, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(left, top);
			// A more opaque strip fills from x = 1 to the panel's left edge: alpha 120 + 0.5 × 135
			// = 187.5, about 0.735.
			OpenGL.gl.Color4d(instructionsBackColor.R / 225.0, instructionsBackColor.G / 225.0, instructionsBackColor.B / 225.0, (instructionsBackColor.A + 0.5 * (255 - instructionsBackColor.A)) / 255.0);
			OpenGL.gl.Vertex2d(1, bottom);
			OpenGL.gl.Vertex2d(left, bottom);
			OpenGL.gl.Vertex2d(left, top);
			OpenGL.gl.Vertex2d(1, top);
			OpenGL.gl.End();
			OpenGL.gl.Color4d(legendBorderColor.R / 225.0, legendBorderColor.G / 225.0, legendBorderColor.B / 225.0, legendBorderColor.A / 255.0);
			OpenGL.gl.LineWidth(1);
			// Border lines on the bottom, right and top sides only, running from the control's
			// left edge.
			OpenGL.gl.Begin(OpenGL.gl.LINES);
			OpenGL.gl.Vertex2d(0, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(0, top);
			OpenGL.gl.End();

			int line = 1;
			var textColor = Color.White;

			// Text
			DrawText((int)Math.Round(0.5 * (left + right)), top - line * pad - lineHeight, title, pickTitleFont, textColor, ContentAlignment.BottomCenter);
			// An empty subtitle removes its row, matching the row count used for the height.
			if (!string.IsNullOrWhiteSpace(subtitle))
			{
				line++;
				DrawText(x1, top - pad - line * lineHeight, subtitle, pickSubTitleFont, textColor, ContentAlignment.BottomLeft);
			}
			line++;
			DrawText(x1, top - pad - line * lineHeight, mouseCommands, pickHotKeyTitleFont, textColor, ContentAlignment.BottomLeft);
			for (int i = 0; i < nMC; i++)
			{
				line++;
				DrawText(x1, top - pad - line * lineHeight, mc[i][0], pickFont, textColor, ContentAlignment.BottomLeft);
				DrawText(x2, top - pad - line * lineHeight, mc[i][1], pickFont, textColor, ContentAlignment.BottomLeft);
			}
			line++;
			DrawText(x1, top - pad - line * lineHeight, hotKeys, pickHotKeyTitleFont, textColor, ContentAlignment.BottomLeft);

			for (int i = 0; i < nHK; i++)
			{
				line++;
				DrawText(x1, top - pad - line * lineHeight, hk[i][0], pickFont, textColor, ContentAlignment.BottomLeft);
				DrawText(x2, top - pad - line * lineHeight, hk[i][1], pickFont, textColor, ContentAlignment.BottomLeft);

				// tog[i] is nullable: true draws green ON, false grey OFF, null nothing.
				if (tog[i] == true)
				{
					DrawText(right - pad, top - pad - line * lineHeight, "ON", pickFontBold, System.Drawing.Color.LimeGreen, System.Drawing.ContentAlignment.BottomRight);
				}
				else if (tog[i] == false)
				{
					DrawText(right - pad, top - pad - line * lineHeight, "OFF", pickFontBold, System.Drawing.Color.LightGray, System.Drawing.ContentAlignment.BottomRight);
				}
			}
		}

		/// <summary>
		/// Draws all of the instructions and tools for a Line Select
		/// </summary>
		internal void DrawLineSelectionInstructions()
		{
			// Same layout as the equipment panel with different rows: 2 mouse rows and 6 hot-key
			// rows.
			string title = "Line Pick Tool";
			string subtitle = "Use the commands to select lines";
			string mouseCommands = "Mouse Commands";
			string hotKeys = "Hot Keys";
			List<string[]> mc = new List<string[]>();
			List<string[]> hk = new List<string[]>();
			List<bool?> tog = new List<bool?>();

			mc.Add(new string[] { "Left-Click", "Select Line" });
			mc.Add(new string[] { "Right-Click", "Deselect Line" });

			// Hot keys and toggles
			hk.Add(new string[] { "Shift", "Include Similar Lines" });
			// Shift shows ON while similar-line picking is active.
			tog.Add(lineSelectionMode == LineSelectionMode.PickWithSimilar);
			hk.Add(new string[] { "c", "Clear Selection" });
			tog.Add(null);
			hk.Add(new string[] { "Enter", "Accept Selection" });
			tog.Add(null);
			hk.Add(new string[] { "g", "Toggle Geometry Visibility" });
			tog.Add(geometryIsHidden);
			hk.Add(new string[] { "Ctrl", "Suspend Tool" });
			// Ctrl shows ON while the tool is suspended, that is while lineSelectionMode is None.
			tog.Add(lineSelectionMode == LineSelectionMode.None);
			hk.Add(new string[] { "Esc", "Exit Tool" });
			tog.Add(null);

			int nMC = mc.Count;
			int nHK = hk.Count;
			int slack = 10;
			int pad = 10;
			int lc = 120;
			int lineHeight = 18;
			int width = TextRenderer.MeasureText(title, pickTitleFont).Width;
			width = Math.Max(width, TextRenderer.MeasureText(subtitle, pickSubTitleFont).Width);
			for (int i = 0; i < nMC; i++)
			{
				width = Math.Max(width, lc + TextRenderer.MeasureText(mc[i][1], pickFont).Width);
			}
			for (int i = 0; i < nHK; i++)
			{
				width = Math.Max(width, lc + TextRenderer.MeasureText(hk[i][1] + "  OFF", pickFont).Width);
			}
			// Example: 2 + 6 items plus 4 fixed rows give 12 rows, 12 × 18 + 20 = 236 px.
			int numLines = string.IsNullOrWhiteSpace(subtitle) ? nHK + nMC + 3 : nHK + nMC + 4;

			int w = width + 2 * pad;
			int h = numLines * lineHeight + 2 * pad;
			int left = slack;
			int right = left + w;
			// Panel hangs from the top of the control, 10 px below it.
			int bottom = Height - h - slack;
			int top = Height - slack;
			int x1 = left + pad;
			int x2 = x1 + lc;

			// Points
			OpenGL.gl.Enable(gl.BLEND);
			OpenGL.gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
			OpenGL.gl.Color4d(instructionsBackColor.R / 225.0, instructionsBackColor.G / 225.0, instructionsBackColor.B / 225.0, instructionsBackColor.A / 255.0);
			OpenGL.gl.Begin(OpenGL.gl.QUADS);
			OpenGL.gl.Vertex2d(left, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(left, top);
			OpenGL.gl.Color4d(instructionsBackColor.R / 225.0, instructionsBackColor.G / 225.0, instructionsBackColor.B / 225.0, (instructionsBackColor.A + 0.5 * (255 - instructionsBackColor.A)) / 255.0);
			OpenGL.gl.Vertex2d(1, bottom);
			OpenGL.gl.Vertex2d(left, bottom);
			OpenGL.gl.Vertex2d(left, top);
			OpenGL.gl.Vertex2d(1, top);
			OpenGL.gl.End();
			OpenGL.gl.Color4d(legendBorderColor.R / 225.0, legendBorderColor.G / 225.0, legendBorderColor.B / 225.0, legendBorderColor.A / 255.0);
			OpenGL.gl.LineWidth(1);
			OpenGL.gl.Begin(OpenGL.gl.LINES);
			OpenGL.gl.Vertex2d(0, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(0, top);
			OpenGL.gl.End();

			int line = 1;
			var textColor = Color.White;

			// Text
			DrawText((int)Math.Round(0.5 * (left + right)), top - line * pad - lineHeight, title, pickTitleFont, textColor, ContentAlignment.BottomCenter);
			if (!string.IsNullOrWhiteSpace(subtitle))
			{
				line++;
				DrawText(x1, top - pad - line * lineHeight, subtitle, pickSubTitleFont, textColor, ContentAlignment.BottomLeft);
			}
			line++;
			DrawText(x1, top - pad - line * lineHeight, mouseCommands, pickHotKeyTitleFont, textColor, ContentAlignment.BottomLeft);
			for (int i = 0; i < nMC; i++)
			{
				line++;
				DrawText(x1, top - pad - line * lineHeight, mc[i][0], pickFont, textColor, ContentAlignment.BottomLeft);
				DrawText(x2, top - pad - line * lineHeight, mc[i][1], pickFont, textColor, ContentAlignment.BottomLeft);
			}
			line++;
			DrawText(x1, top - pad - line * lineHeight, hotKeys, pickHotKeyTitleFont, textColor, ContentAlignment.BottomLeft);

			for (int i = 0; i < nHK; i++)
			{
				line++;
				DrawText(x1, top - pad - line * lineHeight, hk[i][0], pickFont, textColor, ContentAlignment.BottomLeft);
				DrawText(x2, top - pad - line * lineHeight, hk[i][1], pickFont, textColor, ContentAlignment.BottomLeft);

				// Only rows with a known state draw an indicator.
				if (tog[i] == true)
				{
					DrawText(right - pad, top - pad - line * lineHeight, "ON", pickFontBold, System.Drawing.Color.LimeGreen, System.Drawing.ContentAlignment.BottomRight);
				}
				else if (tog[i] == false)
				{
					DrawText(right - pad, top - pad - line * lineHeight, "OFF", pickFontBold, System.Drawing.Color.LightGray, System.Drawing.ContentAlignment.BottomRight);
				}
			}
		}

		/// <summary>
		/// Builds the hot-key panel for the active pick tool; the rows depend on the tool's
		/// abilities and there is no mouse section.
		/// </summary>
		internal void DrawHighlightText()
		{
			if (this.PickTool == null)
			{
				return;
			}

			// The title switches to "Measure Tool" while a measure tool is set.
			string title = this.MeasurePickTool != null ? "Measure Tool" : "Pick Tool";
			// Instructions come from the tool; empty or whitespace text drops the subtitle row.
			string subtitle = this.PickTool.Instructions;
			string hotKeys = "Hot Keys";
			List<string[]> hk = new List<string[]>();
			List<bool?> tog = new List<bool?>();

			// Hot keys and toggles
			if (this.PickTool.IsSnappable)
			{
				// The snap-to-grid row only appears for snappable tools.
				hk.Add(new string[] { "g", "Toggle Snap-to-Grid" });
				tog.Add(this.PickTool.SnapToGrid);
			}
			// Tools that can loop get both snap-to-axis and close-loop rows.
			if (this.PickTool.CanLoop)
			{
				hk.Add(new string[] { "a", "Snap to Axis" });
				tog.Add(this.PickTool.SnapToAxis);
			}

			if (this.PickTool.CanLoop)
			{
				hk.Add(new string[] { "c", "Close Loop" });
				tog.Add(null);
			}

			// Undo appears when a canvas tool is unlimited or allows more than one point, or
			// otherwise when the tool can loop.
			if (CanvasPickTool != null && (!CanvasPickTool.IsLimited || CanvasPickTool.PointLimit > 1))
			{
				hk.Add(new string[] { "u", "Undo Last Point" });
				tog.Add(null);
			}
			else if (this.PickTool.CanLoop)
			{
				hk.Add(new string[] { "u", "Undo Last Point" });
				tog.Add(null);
			}

			// Ctrl and ESC rows always appear; Ctrl shows ON while picking is suspended.
			hk.Add(new string[] { "Ctrl", "Suspend Pick Tool" });
			tog.Add(this.PickTool.PickSuspended);
			hk.Add(new string[] { "ESC", "Exit Pick Tool" });
			tog.Add(null);

			int num = hk.Count;
			int slack = 10;
			int pad = 10;
			// Narrower 50 px key column, since the keys here are single letters or short names.
			int lc = 50;
			int lineHeight = 18;
			int width = TextRenderer.MeasureText(title, pickTitleFont).Width;
			width = Math.Max(width, TextRenderer.MeasureText(subtitle, pickSubTitleFont).Width);
			for (int i = 0; i < num; i++)
			{
				width = Math.Max(width, lc + TextRenderer.MeasureText(hk[i][1] + "  OFF", pickFont).Width);
			}
			// Example: a snappable looping tool with no canvas tool has g, a, c, u, Ctrl and ESC
			// rows; with a subtitle that is 9 rows, 9 × 18 + 20 = 182 px.
			int numLines = string.IsNullOrWhiteSpace(subtitle) ? hk.Count + 2 : hk.Count + 3;

			int w = width + 2 * pad;
			int h = numLines * lineHeight + 2 * pad;
			int left = slack;
			int right = left + w;
			int bottom = Height - h - slack;
			int top = Height - slack;
			int x1 = left + pad;
			int x2 = x1 + lc;

			// Points
			OpenGL.gl.Enable(gl.BLEND);
			OpenGL.gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
			// Same translucent background, stronger left strip and border as the other instruction
			// panels.
			OpenGL.gl.Color4d(instructionsBackColor.R / 225.0, instructionsBackColor.G / 225.0, instructionsBackColor.B / 225.0, instructionsBackColor.A / 255.0);
			OpenGL.gl.Begin(OpenGL.gl.QUADS);
			OpenGL.gl.Vertex2d(left, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(left, top);
			OpenGL.gl.Color4d(instructionsBackColor.R / 225.0, instructionsBackColor.G / 225.0, instructionsBackColor.B / 225.0, (instructionsBackColor.A + 0.5 * (255 - instructionsBackColor.A)) / 255.0);
			OpenGL.gl.Vertex2d(1, bottom);
			OpenGL.gl.Vertex2d(left, bottom);
			OpenGL.gl.Vertex2d(left, top);
			OpenGL.gl.Vertex2d(1, top);
			OpenGL.gl.End();
			OpenGL.gl.Color4d(legendBorderColor.R / 225.0, legendBorderColor.G / 225.0, legendBorderColor.B / 225.0, legendBorderColor.A / 255.0);
			OpenGL.gl.LineWidth(1);
			OpenGL.gl.Begin(OpenGL.gl.LINES);
			// The border here starts at x = 1 rather than 0.
			OpenGL.gl.Vertex2d(1, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, bottom);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(right, top);
			OpenGL.gl.Vertex2d(1, top);
			OpenGL.gl.End();

			// Title row uses line = 1; each later row moves down 18 px from top − pad.
			int line = 1;
			var textColor = Color.White;

			// Text
			DrawText((int)Math.Round(0.5 * (left + right)), top - line * pad - lineHeight, title, pickTitleFont, textColor, ContentAlignment.BottomCenter);

			// The hot-keys heading shifts down one row when a subtitle is shown.
			if (!string.IsNullOrWhiteSpace(subtitle))
			{
				line++;
				DrawText(x1, top - pad - line * lineHeight, subtitle, pickSubTitleFont, textColor, ContentAlignment.BottomLeft);
			}

			line++;
			DrawText(x1, top - pad - line * lineHeight, hotKeys, pickHotKeyTitleFont, textColor, ContentAlignment.BottomLeft);

			for (int i = 0; i < num; i++)
			{
				line++;
				DrawText(x1, top - pad - line * lineHeight, hk[i][0], pickFont, textColor, ContentAlignment.BottomLeft);
				DrawText(x2, top - pad - line * lineHeight, hk[i][1], pickFont, textColor, ContentAlignment.BottomLeft);

				// Same nullable toggle convention as the other panels.
				if (tog[i] == true)
				{
					DrawText(right - pad, top - pad - line * lineHeight, "ON", pickFontBold, System.Drawing.Color.LimeGreen, System.Drawing.ContentAlignment.BottomRight);
				}
				else if (tog[i] == false)
				{
					DrawText(right - pad, top - pad - line * lineHeight, "OFF", pickFontBold, System.Drawing.Color.LightGray, System.Drawing.ContentAlignment.BottomRight);
				}
			}
		}

		/// <summary>
		/// Draws the viewport labels
		/// </summary>
		/// <param name="point"></param>
		/// <param name="text"></param>
		internal void DrawTextOnScreen(Point point, string text)
		{
			// Text
			DrawText(point.X, point.Y, text, axisLabelFont, System.Drawing.Color.Black, System.Drawing.ContentAlignment.BottomLeft);
		}

		/// <summary>
		/// Draws water mark text and lines
		/// </summary>
		internal virtual void DrawTrialWaterMark()
		{
			// Texts
			DrawText((int)Math.Round(0.5 * Width), (int)Math.Round(0.5 * Height), "Evaluation Version", evaluationFont, evaluationColor, System.Drawing.ContentAlignment.BottomCenter);
			// The two centre texts share one anchor: the first sits above the centre
			// (BottomCenter) and this one below it (TopCenter).
			DrawText((int)Math.Round(0.5 * Width), (int)Math.Round(0.5 * Height), "Not For Commercial Use", evaluationFont, System.Drawing.Color.White, System.Drawing.ContentAlignment.TopCenter);
			// Small banners at margin from the bottom and top of the control in OpenGL
			// coordinates.
			DrawText((int)Math.Round(0.5 * Width), Height - margin, "Evaluation Version - Not For Commercial Use", evaluationFontSmall, evaluationColor, System.Drawing.ContentAlignment.BottomCenter);
			DrawText((int)Math.Round(0.5 * Width), margin, "Evaluation Version - Not For Commercial Use", evaluationFontSmall, System.Drawing.Color.White, System.Drawing.ContentAlignment.TopCenter);

			// Lines
			OpenGL.gl.Color4d(evaluationColor.R, evaluationColor.G, evaluationColor.B, evaluationColor.A);
			// Frame lines lie margin px in from each edge and run overrun px past the corners.
			// Example: 800x600 gives a line at y = 70 from x = 50 to 750.
			OpenGL.gl.Begin(OpenGL.gl.LINES);
			OpenGL.gl.Vertex2d(margin - overrun, margin);
			OpenGL.gl.Vertex2d(Width - margin + overrun, margin);
			OpenGL.gl.Vertex2d(margin - overrun, Height - margin);
			OpenGL.gl.Vertex2d(Width - margin + overrun, Height - margin);
			OpenGL.gl.Vertex2d(margin, margin - overrun);
			OpenGL.gl.Vertex2d(margin, Height - margin + overrun);
			OpenGL.gl.Vertex2d(Width - margin, margin - overrun);
			OpenGL.gl.Vertex2d(Width - margin, Height - margin + overrun);

			// The centre is rounded so the cross lines meet the text anchor exactly.
			float midy = (float)Math.Round(0.5 * Height);
			float midx = (float)Math.Round(0.5 * Width);
			// The cross lines stop 150 px left and right and 50 px above and below the centre,
			// leaving a gap around the centre text.
			float dx = 150f;
			float dy = 50f;
			// Horizontal arms start margin + overrun in from the sides. Example: 800 wide gives x
			// 90..250 and 550..710.
			OpenGL.gl.Vertex2d(margin + overrun, midy);
			OpenGL.gl.Vertex2d(midx - dx, midy);
			OpenGL.gl.Vertex2d(Width - (margin + overrun), midy);
			OpenGL.gl.Vertex2d(midx + dx, midy);
			// Vertical arms do the same from the top and bottom edges toward the centre.
			OpenGL.gl.Vertex2d(midx, margin + overrun);
			OpenGL.gl.Vertex2d(midx, midy - dy);
			OpenGL.gl.Vertex2d(midx, Height - (margin + overrun));
			OpenGL.gl.Vertex2d(midx,  midy + dy);
			OpenGL.gl.End();
		}

		/// <summary>
		/// Draws the color legend overlay based on the fringe variables
		/// </summary>
		internal virtual void DrawLegend()
		{
		}
		#endregion

		#region Pick Tool
		/// <summary>
		/// Resizes the viewcube based on the current viewport height and the viewcube size slider in settings
		/// </summary>
		internal void SetViewCubeSize()
		{
			// Any exception while resizing is swallowed and the old size is kept.
			try
			{
				// Callable before a view cube exists.
				if (this.ViewCubeIcon != null)
				{
					this.ViewCubeIcon.Size = ViewCubeSize();
					this.Invalidate();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Auto sizing gives five button sizes, otherwise the configured size is used; either way
		/// the minimum is 10 px. Example: button size 30 gives 150; a setting of 4 gives 10. Any
		/// exception falls back to 200.
		/// </summary>
		internal int ViewCubeSize()
		{
			try
			{
				return Math.Max(InsightAppSetup.Singleton.AutoSizeViewCube ? 5 * ButtonStyle.Size : InsightAppSetup.Singleton.ViewCubeSize, 10);
			}
			catch (Exception)
			{
				// Fallback size when the settings cannot be read.
				return 200;
			}
		}

		/// <summary>
		/// Invalidation can be turned off to batch it with other changes.
		/// </summary>
		internal void SetPickHighlight(bool on = true, bool autoInvalidate = true)
		{
			ShowPickHighlight = on;

			if (autoInvalidate)
			{
				Invalidate();
			}
		}

		/// <summary>
		/// Must be called before UpdatePickHighlight, which writes coordinates into the object
		/// stored here.
		/// </summary>
		internal void ShowPickHighlightFirst(CanvasPoint3D p)
		{
			// Global coordinates are forced on so the displayed coordinates are in the global
			// system.
			HighlightPoint = p;

			if (!HighlightPoint.UseGlobal)
			{
				HighlightPoint.UseGlobal = true;
			}

			Invalidate();
		}

		/// <summary>
		/// Changes only the coordinates of the current highlight point, so a null HighlightPoint
		/// makes this fail.
		/// </summary>
		internal void UpdatePickHighlight(Point3D p)
		{
			HighlightPoint.X = p.X;
			HighlightPoint.Y = p.Y;
			HighlightPoint.Z = p.Z;

			if (!HighlightPoint.UseGlobal)
			{
				HighlightPoint.UseGlobal = true;
			}

			Invalidate();
		}

		/// <summary>
		/// Each setter repaints so the overlay change is visible immediately.
		/// </summary>
		internal void SetArrowHighlight(bool on)
		{
			ShowArrowHighlight = on;
			Invalidate();
		}

		internal void SetEdgeHighlight(bool on)
		{
			ShowEdgeHighlight = on;
			Invalidate();
		}

		/// <summary>
		/// Resets every equipment state field whether entering or leaving, so each session starts
		/// with no modifier mode and no pending drag.
		/// </summary>
		internal void SetEquipmentSelection(bool on)
		{
			firstClickFlag = false;
			equipmentSelectionMouseMode = EquipmentSelectionMouseMode.Surface;
			equipmentSelectionMode = EquipmentSelectionMode.None;
			InEquipmentSelection = on;
			geometryIsHidden = false;

			if (on)
			{
				// Focus lets the modifier and letter keys reach OnKeyDown and OnKeyUp.
				Focus();
			}

			Invalidate();
		}

		/// <summary>
		/// Sends the finished gesture's modes to the equipment tool, then resets for the next
		/// gesture and restores the saved action mode.
		/// </summary>
		internal void UpdateEquipmentSelection()
		{
			if (InEquipmentSelection && this.EquipmentPickTool != null)
			{
				// The current mouse mode tells the tool whether this was a surface click, an
				// entity click or a window drag.
				this.EquipmentPickTool.UpdateSelection(equipmentSelectionMode, equipmentSelectionMouseMode);
			}

			// Reset dragging
			equipmentSelectionMouseMode = EquipmentSelectionMouseMode.Surface;
			// Keeps the modifier mode from carrying over; the next key press sets it again.
			equipmentSelectionMode = EquipmentSelectionMode.None;
			firstClickFlag = false;
			// Restores the action mode saved in OnMouseDown.
			base.ActionMode = preSelectionActionMode;
		}

		/// <summary>
		/// Entering saves the Eyeshot action mode and disables it so clicks only pick lines;
		/// leaving restores it and resets the mode to Picking for the next session.
		/// </summary>
		internal void SetLineSelction(bool on)
		{
			InLineSelection = on;
			if (on)
			{
				Focus();
				// Saved in the same field used by label focus and equipment drags.
				preSelectionActionMode = base.ActionMode;
				base.ActionMode = devDept.Eyeshot.actionType.None;
			}
			else
			{
				// Clears a suspended or similar-picking state so the next session starts in plain
				// picking.
				lineSelectionMode = LineSelectionMode.Picking;
				base.ActionMode = preSelectionActionMode;
			}

			Invalidate();
		}
		#endregion

		#region Events
		/// <summary>
		/// With an equipment modifier mode, a left press starts a surface selection and a right
		/// press an entity selection; other buttons return before the base handler runs. Every
		/// other press clears the selected camera and may switch to wireframe before the base
		/// handler.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only allow dragging if the equipment pick tool is on
			if (InEquipmentSelection && equipmentSelectionMode != EquipmentSelectionMode.None)
			{
				// The mouse mode may later become Dragging in OnMouseMove once the cursor moves 2
				// px.
				if (e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					equipmentSelectionMouseMode = EquipmentSelectionMouseMode.Surface;
				}
				else if (e.Button == System.Windows.Forms.MouseButtons.Right)
				{
					equipmentSelectionMouseMode = EquipmentSelectionMouseMode.Entity;
				}
				else
				{
					// Leaves the press unhandled, including the camera and wireframe steps below.
					return;
				}

				// Disables Eyeshot's own action so the press does not also rotate or box-select.
				preSelectionActionMode = base.ActionMode;
				base.ActionMode = devDept.Eyeshot.actionType.None;
				dragStartPoint = new Point(e.X, e.Y);
				dragEndPoint = new Point(e.X, e.Y);

				// The tool receives the start point in OpenGL coordinates (Y flipped);
				// dragStartPoint stays in client coordinates for the overlay.
				this.EquipmentPickTool.OnScreenStartPoint = new Point2D(e.Location.X, Height - e.Location.Y);

				// Enables drag tracking in OnMouseMove.
				firstClickFlag = true;
			}

			// Leave the selected camera
			if (Project.Current != null && Project.Current.SelectedCamera != null)
			{
				// Any press in the viewport leaves the selected camera view.
				Project.Current.SelectedCamera = null;
			}

			// The display mode is saved here and restored in OnMouseUp, so moving the camera draws
			// in wireframe.
			if (InsightAppSetup.Singleton.WireframeOnCameraChange)
			{
				CurrentDisplayType = DisplayMode;
				DisplayMode = displayType.Wireframe;
			}

			base.OnMouseDown(e);
		}

		/// <summary>
		/// Restores the display mode, completes an equipment gesture or a line pick, and requests a
		/// viewport refresh before the base handler.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Pairs with the switch made in OnMouseDown.
			if (InsightAppSetup.Singleton.WireframeOnCameraChange)
			{
				DisplayMode = CurrentDisplayType;
			}

			// Handle engage pickbox based on current mode
			if (InEquipmentSelection && equipmentSelectionMode != EquipmentSelectionMode.None)
			{
				// End point in OpenGL coordinates, matching the start point given in OnMouseDown.
				this.EquipmentPickTool.OnScreenEndPoint = new Point2D(e.Location.X, Height - e.Location.Y);

				// Sends the gesture to the tool and clears firstClickFlag.
				UpdateEquipmentSelection();
				// Restores the action mode a second time after UpdateEquipmentSelection.
				base.ActionMode = preSelectionActionMode;
			}

			// Handle left and right click for line selection
			if (InLineSelection && lineSelectionMode != LineSelectionMode.None)
			{
				// Skipped while the line tool is suspended, that is while the mode is None.
				UpdateLineSelection(e);
			}

			// Requests a refresh through the view model on every mouse-up.
			AppViewModel.InvalidateViewport(false);

			base.OnMouseUp(e);
		}

		/// <summary>
		/// A left click adds the nearest curve, plus similar ones in PickWithSimilar mode, to the
		/// line tool's selection; a right click removes them. The tool then re-highlights and
		/// raises its change notification.
		/// </summary>
		private void UpdateLineSelection(MouseEventArgs e)
		{
			bool left = e.Button == MouseButtons.Left;
			bool right = e.Button == MouseButtons.Right;

			if (left || right)
			{
				// Left clicks pass excludeExisting = true, so already displayed or selected lines
				// are skipped and the next nearest line can be picked; right clicks search all
				// lines.
				Entity curve = GetNearestCurve(e, left);

				if (curve != null)
				{
					List<Entity> lines = new List<Entity>(1) { curve };
					// The similar list contains the clicked curve again, so the Contains checks
					// below keep it from being added twice.
					if (lineSelectionMode == LineSelectionMode.PickWithSimilar)
					{
						lines.AddRange(GetSimilarEntities(lines[0]));
					}

					// Selected lines are never added twice.
					if (left)
					{
						// only add the line if it is not currently in the selection
						foreach (Entity c in lines)
						{
							if (!CurrentLinePickTool.SelectedLines.Contains(c))
							{
								CurrentLinePickTool.SelectedLines.Add(c);
							}
						}
						CurrentLinePickTool.HighlightSelectedLines();
					}
					else if (right)
					{
						// remove the line from the selection and hide it if geometry is hidden
						foreach (Entity c in lines)
						{
							// Lines that are not selected are left in place but can still be
							// hidden below.
							if (CurrentLinePickTool.SelectedLines.Contains(c))
							{
								CurrentLinePickTool.SelectedLines.Remove(c);
							}
							// While geometry is hidden, a deselected line disappears along with
							// the rest.
							if (geometryIsHidden)
							{
								c.Visible = false;
							}
						}
						CurrentLinePickTool.HighlightSelectedLines();
					}

					// Raised after any left or right pick that found a curve, even if nothing
					// changed.
					CurrentLinePickTool.NotifySelectionChanged();
				}
			}
		}

		/// <summary>
		/// Gets a list of entities that match the input that's currently in the entity list
		/// The input entity is included in the return
		/// </summary>
		/// <param name="entity"></param>
		/// <returns></returns>
		private List<Entity> GetSimilarEntities(Entity entity)
		{
			// Similar means same layer, same runtime type and same colour; the input entity itself
			// matches too.
			return base.Entities.Where(e => e.LayerIndex == entity.LayerIndex &&
										  e.GetType() == entity.GetType() &&
										  e.Color == entity.Color).ToList();
		}

		/// <summary>
		/// An empty initial list means no intersection filter is applied.
		/// </summary>
		internal List<Entity> GetNearestCurves(MouseEventArgs e, bool excludeExisting = false, int w = 32)
		{
			// Default window is 32x32 px around the cursor.
			return GetSelectedEntity(e, w, new List<Entity>(), excludeExisting);
		}

		/// <summary>
		/// Finds curves inside a 32 px window, then halves the window between limits for up to five
		/// steps until exactly one remains. Example: 3 curves at 32 px; w = 16 keeps 2 (wmax = 16);
		/// w = 8 keeps 0 (wmin = 8); w = 12 keeps 1 and that curve is returned.
		/// </summary>
		internal Entity GetNearestCurve(MouseEventArgs e, bool excludeExisting)
		{
			// limit of 32x32 window
			int wmax = 32;
			// Lower bound of the search; windows that catch nothing raise it.
			int wmin = 0;
			Entity result = null;

			// find the nearest objects within the range of wmax
			List<Entity> subsetCrossing = GetNearestCurves(e, excludeExisting, wmax);

			// narrow down if there are more than 1 objects within the range
			if (subsetCrossing.Count > 1)
			{
				// subset within the next step
				List<Entity> subset = new List<Entity>();

				// try to isolate the individual object in five steps
				for (int i = 0; i < 5; i++)
				{
					// Midpoint of the current bounds, rounded to whole pixels.
					int w = (int)Math.Round(wmin + 0.5 * (wmax - wmin));

					// A zero-size window cannot select anything, so the search stops.
					if (w == 0)
					{
						break;
					}

					// Each step searches only the curves from the previous step, so the candidate
					// set never grows.
					subset = GetSelectedEntity(e, w, subsetCrossing, excludeExisting);

					// return the single object within the subset
					if (subset.Count == 1)
					{
						subsetCrossing = subset;
						break;
					}
					else if (subset.Count > 1)
					{
						// Too many curves: narrow the upper bound and keep the smaller set.
						wmax = w;
						subsetCrossing = subset;
					}
					else if (subset.Count == 0)
					{
						// No curve at this size: search larger windows next.
						wmin = w;
					}
				}
			}

			// return the single result
			if (subsetCrossing.Count > 0)
			{
				// If several curves are still left after five steps, the first one is returned;
				// null means nothing was near.
				result = subsetCrossing[0];
			}
			return result;
		}

		/// <summary>
		/// Returns the curve entities that cross a w×w client-space square centred on the cursor,
		/// leaving out the active grid's entities and, when asked, the line tool's displayed and
		/// selected lines. A non-empty initial list restricts the result to those entities.
		/// </summary>
		private List<Entity> GetSelectedEntity(MouseEventArgs e, int w, List<Entity> initial, bool excludeExisting)
		{
			// Example: a cursor at (200, 150) with w = 32 gives the square from (184, 134), 32 px
			// wide.
			Rectangle selectionRectangle = new Rectangle((int)(e.Location.X - 0.5 * w), (int)(e.Location.Y - 0.5 * w), w, w);

			// get all entities crossed by selection window
			int[] crossedEntities = base.GetAllCrossingEntities(selectionRectangle).ToList().Where(ent => base.Entities[ent] is devDept.Eyeshot.Entities.ICurve &&
					(!excludeExisting || !this.CurrentLinePickTool.DisplayEntities.Contains(base.Entities[ent])) &&
					(!excludeExisting || !this.CurrentLinePickTool.SelectedLines.Contains(base.Entities[ent])) &&
					!Project.Current.GeometryProject.ActiveGrid.Entities.Contains(base.Entities[ent])).ToArray();
			// Indices are turned back into entities so they can be compared with the line tool's
			// lists and the initial set.
			List<Entity> outVisible = new List<Entity>(crossedEntities.Length);

			foreach (int i in crossedEntities)
			{
				outVisible.Add(Entities[i]);
			}

			// Intersect keeps only curves that were in the previous, larger window.
			if (initial.Count > 0)
			{
				// Intersect also removes duplicates.
				return outVisible.Intersect(initial).ToList();
			}

			return outVisible;
		}

		/// <summary>
		/// Tests whether the point can be seen from the camera: false if it is clipped, otherwise a
		/// ray from the camera, or from the clip plane when the camera lies in the clipped half, is
		/// tested against the triangles it crosses.
		/// </summary>
		internal bool IsPointVisible(Point3D point)
		{
			// A clipped point is never visible, whatever lies in front of it.
			if (IsPointInvisibleDueToClipPlane(point))
			{
				return false;
			}
			
			// The ray starts at the camera location and runs toward the point.
			var intersectPoint = Camera.Location;
			var camToPt = Vector3D.Subtract(point, intersectPoint);

			// When the ray runs against the plane normal from a clipped camera, geometry between
			// the camera and the plane is cut away, so the ray start moves onto the plane.
			if (ClippingPlane1.Active && Vector3D.Dot(ClippingPlane1.Normal, camToPt) < 0)
			{
				// The start only moves if the camera itself lies on the clipped side.
				if (IsPointInvisibleDueToClipPlane(intersectPoint))
				{
					intersectPoint = ProjectPointToClipPlane(intersectPoint, camToPt);
				}
				// The direction is recomputed from the moved start so it still ends at the point.
				camToPt = Vector3D.Subtract(point, intersectPoint);
			}

			// Only triangles the octree finds along this ray are tested.
			var obstructingTriangles = GetObstructingTriangles(intersectPoint, camToPt);
			return IsPointVisible(intersectPoint, camToPt, obstructingTriangles);
		}

		/// <summary>
		/// Gets a list of the triangles that are currently being rendered which will obstruct
		/// the view of a point from the input start position along the viewing vector
		/// </summary>
		/// <param name="startPoint"></param>
		/// <param name="viewingVector"></param>
		/// <returns></returns>
		internal List<InsightTriangle> GetObstructingTriangles(Point3D startPoint, Vector3D viewingVector)
		{
			// Collects every triangle the ray passes through in the geometry octree.
			List<InsightTriangle> ts = GeometryOctree.RayUniqueTraversedTrianglesAll(startPoint, viewingVector, false);

			// get rid of hidden or undisplayed meshes
			ts.RemoveAll(t => !t.Mesh.Visible || !Layers[t.Mesh.LayerIndex].Visible);

			// With see-through transparency on, any mesh with alpha below 255 no longer blocks.
			if (PickToolSeeThroughTransparency)
			{
				// Removes only non-opaque triangles; hidden meshes and layers were removed just
				// above.
				ts.RemoveAll(t => t.Mesh.Color.A != 255);
			}

			return ts;
		}

		/// <summary>
		/// Compares a list of triangles that would block the point from the current camera view
		/// </summary>
		/// <param name="point"></param>
		/// <param name="obstructingTriangles"></param>
		/// <returns></returns>
		internal bool IsPointVisible(Point3D point, List<InsightTriangle> obstructingTriangles)
		{
			// An empty list returns true at once, without the clip-plane test.
			if (obstructingTriangles.Count > 0)
			{
				// Otherwise a clipped point is invisible even with blockers present.
				if (IsPointInvisibleDueToClipPlane(point))
				{
					return false;
				}

				// Same ray-start adjustment as the single-argument overload, so both give the same
				// answer for the same triangles.
				var intersectPoint = Camera.Location;
				var camToPt = Vector3D.Subtract(point, intersectPoint);

				// Moving the start only matters when the ray heads against the plane normal.
				if (ClippingPlane1.Active && Vector3D.Dot(ClippingPlane1.Normal, camToPt) < 0)
				{
					if (IsPointInvisibleDueToClipPlane(intersectPoint))
					{
						intersectPoint = ProjectPointToClipPlane(intersectPoint, camToPt);
					}
					camToPt = Vector3D.Subtract(point, intersectPoint);
				}

				// Visible when the ray from start to point hits none of the given triangles.
				return !InsightTriangle.RayIntersectsTriangles(intersectPoint, camToPt, obstructingTriangles);
			}
			// With no candidate blockers the point counts as visible.
			return true;
		}

		/// <summary>
		/// From a start point and camera direction determine if a point should be visible
		/// </summary>
		/// <param name="startPoint"></param>
		/// <param name="cameraToPoint"></param>
		/// <param name="obstructingTriangles"></param>
		/// <returns></returns>
		private bool IsPointVisible(Point3D startPoint, Vector3D cameraToPoint, List<InsightTriangle> obstructingTriangles)
		{
			// An empty list means visible; otherwise visible only if the ray misses every
			// triangle.
			return (obstructingTriangles.Count <= 0 || !InsightTriangle.RayIntersectsTriangles(startPoint, cameraToPoint, obstructingTriangles));
		}

		/// <summary>
		/// Runs the hover info test first, then exactly one of: equipment drag tracking, dragging a
		/// focused label, or hover focus handling for leader labels. The base handler always runs
		/// afterwards.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Info labels are tested on every move while InfoActive is on, independent of the
			// branches below.
			if (InfoActive)
			{
				TestForInfoLabel(e);
			}

			// Custom label handling
			if (InEquipmentSelection && equipmentSelectionMode != EquipmentSelectionMode.None && firstClickFlag)
			{
				// Label hover is turned off during an equipment gesture so no label becomes
				// focused.
				labelUnderCursor = false;
				// Updated on each move so the overlay rectangle follows the cursor.
				dragEndPoint = e.Location;

				// Only check for dragging if the mouse is down
				if (equipmentSelectionMouseMode != EquipmentSelectionMouseMode.Dragging)
				{
					// Mouse move with left button is dragging
					if (Math.Abs(dragEndPoint.X - dragStartPoint.X) >= 2 || Math.Abs(dragEndPoint.Y - dragStartPoint.Y) >= 2)
					{
						// A move of 2 px or more on either axis turns a click into a window drag.
						// Example: start (100, 100) and current (101, 102) become Dragging.
						equipmentSelectionMouseMode = EquipmentSelectionMouseMode.Dragging;
					}
				}

				// Redraws so the drag rectangle shows.
				Invalidate();
			}
			else if (isDraggingLabel)
			{
				// While dragging, the label follows the cursor and no hover testing is done.
				DragLabel(e.Location);
			}
			else
			{
				// Returns the focused label in preference when it is still under the cursor, so
				// focus is not lost to an overlapping label.
				currentLabel = GetLabelUnderMouse(e.Location);

				labelUnderCursor = (currentLabel != null);

				if (labelUnderCursor)
				{
					// Moving onto a different label restarts the delay and drops the old focus;
					// staying on the same label leaves the running timer alone.
					if (focusedLabel != currentLabel)
					{
						// Stop then Start restarts the full interval.
						timer.Stop();
						timer.Start();

						// A previously focused label loses its highlight and drag arming.
						if (labelIsFocused)
						{
							UnfocusLabel();
						}

						focusedLabel = currentLabel;
					}
				}
				else
				{
					// Leaving all labels unfocuses and cancels a pending focus.
					if (focusedLabel != null)
					{
						if (labelIsFocused)
						{
							UnfocusLabel();
						}

						focusedLabel = null;
						// Stops a pending focus so LabelTimerTick does not fire for a label the
						// cursor has left.
						timer.Stop();
					}
				}
			}

			// Eyeshot still handles the move, for example for camera navigation.
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Deactivates each tool that is set and clears its reference; the equipment tool's
		/// Deactivate takes no argument.
		/// </summary>
		internal virtual void ResetAllPickTools()
		{
			if (this.PickTool != null)
			{
				// Deactivate(true) is called on each pick, canvas and measure tool before its
				// reference is cleared.
				this.PickTool.Deactivate(true);
				this.PickTool = null;
			}

			if (CanvasPickTool != null)
			{
				CanvasPickTool.Deactivate(true);
				CanvasPickTool = null;
			}

			if (this.MeasurePickTool != null)
			{
				this.MeasurePickTool.Deactivate(true);
				this.MeasurePickTool = null;
			}

			if (this.EquipmentPickTool != null)
			{
				this.EquipmentPickTool.Deactivate();
				this.EquipmentPickTool = null;
			}
		}

		/// <summary>
		/// Hit-tests visible, selectable leader labels against the cursor and returns the focused
		/// label if it is hit, else the last hit in Labels order, else null.
		/// </summary>
		private LeaderAndText GetLabelUnderMouse(Point mousePos)
		{
			// The Where is lazy, so the filter runs during the loop below over the current Labels.
			visibleLeaderAndTexts = Labels.Where(l => l.Visible && l is LeaderAndText && l.Selectable);

			labelUnderMouse = null;
			// Converts to OpenGL Y so it compares with OnScreenPosition.
			mousePosPlusY.X = mousePos.X;
			mousePosPlusY.Y = Height - mousePos.Y;

			// Exceptions during the scan are swallowed and the label found so far, or null, is
			// returned.
			try
			{
				foreach (Label l in visibleLeaderAndTexts)
				{
					labelAsLeaderAndText = l as LeaderAndText;

					// The label box starts at its screen position plus its offset and spans the
					// label's Size.
					if (MouseInBox(labelAsLeaderAndText.OnScreenPosition.X + labelAsLeaderAndText.Offset.X, labelAsLeaderAndText.OnScreenPosition.Y + labelAsLeaderAndText.Offset.Y, l.Size, mousePosPlusY))
					{
						labelUnderMouse = l as LeaderAndText;

						// Stops early when the focused label is hit, so it wins over later
						// overlapping labels.
						if (labelUnderMouse == focusedLabel)
						{
							return focusedLabel;
						}
					}
				}
			}
			catch (Exception e)
			{
			}

			// Last matching label in Labels order, or null.
			return labelUnderMouse;
		}

		/// <summary>
		/// Strict comparisons, so a cursor exactly on an edge is outside.
		/// </summary>
		private bool MouseInBox(double xmin, double ymin, Size size, Point mousePos)
		{
			// Example: a box at (100, 50) of size 80x20 contains (150, 60) but not (100, 60).
			return mousePos.X > xmin && mousePos.X < xmin + size.Width && mousePos.Y > ymin && mousePos.Y < ymin + size.Height;
		}

		/// <summary>
		/// Ends focus and any drag: detaches the drag handler, restores the project's fill colour,
		/// restores the saved action mode and repaints the label's area.
		/// </summary>
		private void UnfocusLabel()
		{
			labelIsFocused = false;
			isDraggingLabel = false;
			// Removing a handler that is not attached has no effect, so this is harmless when the
			// label was never armed.
			this.MouseDown -= labelDrag_MouseDown;

			if (focusedLabel != null)
			{
				// Reads Project.Current, which must be set when a label was focused.
				focusedLabel.FillColor = Project.Current.ProjectSettings.LabelFillColor;
			}

			// Restores the mode saved in LabelTimerTick, so camera interaction works again.
			base.ActionMode = preSelectionActionMode;

			// Repaints only the label's area; InvalidateLabel ignores null.
			InvalidateLabel(focusedLabel);
		}

		/// <summary>
		/// Moves the focused label by the mouse travel since the drag started, added to the offset
		/// captured at focus time.
		/// </summary>
		private void DragLabel(Point mousePos)
		{
			if (isDraggingLabel)
			{
				// Any missing piece ends the drag instead of throwing.
				if (focusedLabel != null && focusedLabel.Offset != null && initialOffset != null)
				{
					// X offset follows mouse movement directly. Example: start (100, 100), mouse
					// (110, 90), initial offset (5, 5) give offset (15, 15).
					focusedLabel.Offset.X = initialOffset.X + (mousePos.X - labelStartDraggingPoint.X);
					// Subtracted because client Y grows downward while the label offset's Y grows
					// upward.
					focusedLabel.Offset.Y = initialOffset.Y - (mousePos.Y - labelStartDraggingPoint.Y);

					InvalidateLabel(focusedLabel);
				}
				else
				{
					// Stops the drag while the label or its offset is missing.
					isDraggingLabel = false;
				}
			}
		}

		/// <summary>
		/// Fires once after the cursor has rested on a label for the delay: disables Eyeshot's
		/// action, tints the label light blue, records its offset and arms the mouse-down handler
		/// that starts a drag.
		/// </summary>
		private void LabelTimerTick(object sender, EventArgs e)
		{
			// Make a full stop and change the label's properties
			timer.Stop();

			// If the cursor left all labels before the tick, nothing is focused.
			if (labelUnderCursor)
			{
				focusedLabel = currentLabel;

				if (focusedLabel == null)
				{
					return;
				}

				// Saved so UnfocusLabel can restore it.
				preSelectionActionMode = base.ActionMode;
				base.ActionMode = devDept.Eyeshot.actionType.None;
				// Light blue marks a focused, draggable label; UnfocusLabel restores the project
				// fill colour.
				focusedLabel.FillColor = System.Drawing.Color.LightBlue;
				// Drag offsets are measured from this snapshot.
				initialOffset = new Vector2D(focusedLabel.Offset.X, focusedLabel.Offset.Y);
				InvalidateLabel(focusedLabel);

				// Detaching first ensures the handler is attached only once, even after repeated
				// ticks.
				this.MouseDown -= labelDrag_MouseDown;
				this.MouseDown += labelDrag_MouseDown;

				// Set last, after the label is armed.
				labelIsFocused = true;
			}
		}

		/// <summary>
		/// Repaints a rectangle that spans three x values and three y values computed from the
		/// label's screen position, offset and size, instead of the whole control; a null label is
		/// ignored.
		/// </summary>
		private void InvalidateLabel(LeaderAndText label)
		{
			if (label != null)
			{
				// The three x and y values are reduced to the rectangle's minimum and maximum
				// below.
				int onScreenX = label.OnScreenPosition.X;
				int X = label.OnScreenPosition.X - (int)label.Offset.X;
				int eastX = label.OnScreenPosition.X + label.Size.Width;

				int onScreenY = label.OnScreenPosition.Y;
				int Y = label.OnScreenPosition.Y + (int)label.Offset.Y;
				int northY = label.OnScreenPosition.Y - label.Size.Height;

				// Min3 and Max3 give the extremes of the three values on each axis.
				int xMin = Utilities.Min3(onScreenX, X, eastX);
				int xMax = Utilities.Max3(onScreenX, X, eastX);
				int yMin = Utilities.Min3(onScreenY, Y, northY);
				int yMax = Utilities.Max3(onScreenY, Y, northY);

				// Width and height are the differences of the extremes.
				Invalidate(new Rectangle(xMin, yMin, xMax - xMin, yMax - yMin));
			}
		}

		/// <summary>
		/// One-shot handler: on the next mouse-down after focus it detaches itself, starts the drag
		/// from the press point and attaches the mouse-up handler that ends it.
		/// </summary>
		private void labelDrag_MouseDown(object sender, MouseEventArgs e)
		{
			// Detaching first means a second press does not start another drag.
			this.MouseDown -= labelDrag_MouseDown;
			currentLabel = GetLabelUnderMouse(e.Location);
			// From now on OnMouseMove sends moves to DragLabel.
			isDraggingLabel = true;

			// Attached only for the duration of the drag.
			this.MouseUp += labelDrag_MouseUp;

			labelStartDraggingPoint = e.Location;
		}

		/// <summary>
		/// Detaches itself, then UnfocusLabel ends the drag and restores the action mode.
		/// </summary>
		private void labelDrag_MouseUp(object sender, MouseEventArgs e)
		{
			this.MouseUp -= labelDrag_MouseUp;

			// Clears isDraggingLabel and labelIsFocused, so a new hover delay is needed before the
			// next drag.
			UnfocusLabel();
		}

		/// <summary>
		/// Keeps base click handling, such as Eyeshot selection, from running during an active
		/// equipment gesture or anywhere in line selection.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			// Equipment clicks are handled on mouse-down and mouse-up instead.
			if (InEquipmentSelection && equipmentSelectionMode != EquipmentSelectionMode.None)
			{
				return;
			}

			// Line picks are handled in OnMouseUp.
			if (InLineSelection)
			{
				return;
			}

			base.OnMouseClick(e);
		}

		/// <summary>
		/// Maps modifier keys to selection modes. Modifiers must match exactly, so Ctrl+Shift, or
		/// any other key, gives None in equipment selection. Line selection switches to
		/// similar-line picking on Shift.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (InEquipmentSelection)
			{
				// Shift alone refines, Alt alone removes, Ctrl alone adds.
				if (e.Modifiers == Keys.Shift)
				{
					equipmentSelectionMode = EquipmentSelectionMode.Refine;
				}
				else if (e.Modifiers == Keys.Alt)
				{
					equipmentSelectionMode = EquipmentSelectionMode.Remove;
				}
				else if (e.Modifiers == Keys.Control)
				{
					equipmentSelectionMode = EquipmentSelectionMode.Add;
				}
				else
				{
					// Any other key press clears the equipment mode.
					equipmentSelectionMode = EquipmentSelectionMode.None;
				}

				Invalidate();
			}

			if (InLineSelection)
			{
				// Only Shift changes the line mode on key down; Ctrl toggling happens on key up.
				if (e.KeyCode == Keys.ShiftKey)
				{
					lineSelectionMode = LineSelectionMode.PickWithSimilar;
				}

				Invalidate();
			}

			// Every key press is marked handled, whether or not a selection mode is on.
			e.Handled = true;

			// Pulls focus to the control so the matching key-up arrives here.
			Focus();
			e.Handled = true;
		}

		/// <summary>
		/// Runs the action keys on release: G toggles geometry visibility, C clears the selection,
		/// Esc exits and Return accepts. Releasing a modifier resets the equipment modes; in line
		/// selection Shift returns to plain picking and Ctrl toggles suspension.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (InEquipmentSelection)
			{	
				// Assumes EquipmentPickTool is set while equipment selection is on.
				if (e.KeyCode == Keys.G)
				{
					geometryIsHidden = !geometryIsHidden;
					this.EquipmentPickTool.ChangeGeometryVisibility(!geometryIsHidden, true);
				}
				else if (e.KeyCode == Keys.C)
				{
					this.EquipmentPickTool.ClearSelection();
				}
				else if (e.KeyCode == Keys.Escape)
				{
					// Selection mode is turned off before the tool is deactivated or confirmed.
					SetEquipmentSelection(false);
					this.EquipmentPickTool.Deactivate();
				}
				else if (e.KeyCode == Keys.Return)
				{
					// Return confirms the selection instead of discarding it.
					SetEquipmentSelection(false);
					this.EquipmentPickTool.ConfirmAndDeactivate();
				}
				else if (e.KeyCode == Keys.ShiftKey || e.Modifiers == Keys.Alt || e.KeyCode == Keys.ControlKey)
				{
					// Clearing the mouse mode also cancels a drag in progress.
					equipmentSelectionMode = EquipmentSelectionMode.None;
					equipmentSelectionMouseMode = EquipmentSelectionMouseMode.Surface;
				}

				Invalidate();
			}

			// Same key handling for the line tool.
			if (InLineSelection)
			{
				if (e.KeyCode == Keys.G)
				{
					geometryIsHidden = !geometryIsHidden;
					CurrentLinePickTool.ChangeGeometryVisibility(!geometryIsHidden, true);
				}
				else if (e.KeyCode == Keys.C)
				{
					CurrentLinePickTool.ClearSelection();
				}
				else if (e.KeyCode == Keys.Escape)
				{
					SetLineSelction(false);
					CurrentLinePickTool.Deactivate();
				}
				else if (e.KeyCode == Keys.Return)
				{
					SetLineSelction(false);
					CurrentLinePickTool.ConfirmAndDeactivate();
				}
				else if (e.KeyCode == Keys.ShiftKey)
				{
					// Releasing Shift ends similar-line picking.
					lineSelectionMode = LineSelectionMode.Picking;
				}
				else if (e.KeyCode == Keys.ControlKey)
				{
					// Ctrl toggles between suspended (None) and Picking; from PickWithSimilar it
					// goes to None.
					lineSelectionMode = lineSelectionMode == LineSelectionMode.None ? LineSelectionMode.Picking : LineSelectionMode.None;
					// While suspended the saved Eyeshot action mode is back, so the camera can be
					// used; resuming disables it again.
					base.ActionMode = lineSelectionMode == LineSelectionMode.None ? preSelectionActionMode : devDept.Eyeshot.actionType.None;
				}

				Invalidate();
			}

			// The base handler always runs last.
			base.OnKeyUp(e);
		}

		/// <summary>
		/// Lets code in the same assembly forward a key-up into OnKeyUp.
		/// </summary>
		internal void AltKeyUp(KeyEventArgs e)
		{
			OnKeyUp(e);
		}
		#endregion

		#region ClipPlane Utilities
		/// <summary>
		/// Returns true if the point will be invisible because of the clip plane
		/// </summary>
		/// <param name="P"></param>
		/// <returns></returns>
		internal bool IsPointInvisibleDueToClipPlane(Point3D P)
		{
			// A point is clipped when it lies on the normal side of the plane through Normal ×
			// Distance. Example: normal +Z, distance 1: (0,0,3) gives 2 > 0, clipped; (0,0,0.5)
			// gives −0.5, kept.
			return (ClippingPlane1.Active && Vector3D.Dot(ClippingPlane1.Normal, Vector3D.Subtract(P, ClippingPlane1.Normal * ClippingPlane1.Distance)) > 0);
		}

		/// <summary>
		/// Returns the point where the ray hits the clip plane
		/// It's important to call IsPointInvisibleDueToClipPlane to make sure the point is behind the plane
		/// before calling this method
		/// </summary>
		/// <param name="P"></param>
		/// <param name="D"></param>
		/// <returns></returns>
		internal Point3D ProjectPointToClipPlane(Point3D P, Vector3D D)
		{
			// Without an active plane the point comes back unchanged.
			if (ClippingPlane1.Active)
			{
				// Ray parameter where P + t·D meets the plane n·X = d. Example: P = (0,0,5), D =
				// (0,0,−1), d = 1 gives t = (1 − 5)/(−1) = 4, so the result is (0,0,1).
				var t = (ClippingPlane1.Distance - Vector3D.Dot(ClippingPlane1.Normal, P)) / (Vector3D.Dot(ClippingPlane1.Normal, D));

				// !(t > 0) also catches NaN from 0/0, so a ray lying in the plane returns P too.
				if (!(t > 0)) //new point doesn't exist along vector or is before point
				{
					return P;
				}

				// The point where the ray meets the plane.
				return P + t * D;
			}

			return P;
		}

		/// <summary>
		/// Returns true if the triangle is all culled by the clip plane and is not visible
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		internal bool IsTriangleInvisibleDueToClipPlane(InsightTriangle t)
		{
			// Unpacks the triangle's three vertices from a tuple.
			var (p1, p2, p3) = t.GetPoints();
			// The triangle counts as cut away only if all three vertices are clipped; a triangle
			// that crosses the plane stays visible.
			return IsPointInvisibleDueToClipPlane(p1) && IsPointInvisibleDueToClipPlane(p2) && IsPointInvisibleDueToClipPlane(p3);
		}
		#endregion
	}
}
