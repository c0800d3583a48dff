/*
 * Drives a window that runs, steps and pauses one CFD simulation and draws its state into the
 * shared application viewport. The constructor subscribes to simulation events, and the handlers
 * redraw contours or vectors on the UI thread as iterations finish. Property setters for the
 * selected boundary, fluid region, scalar, voxel, plane and colours each remove the entities they
 * drew before and add fresh ones, so the viewport only ever holds the current selection. Geometry
 * is built in the simulation's local coordinates and passed through
 * TransformEntitiesToGlobalSystem before it is added. On close, the handlers remove every event
 * subscription and selection so the simulation stops calling into the window.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.UserInterface;
using Insight.ViewModels;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Drawing.Color;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for CFDController.xaml
    /// </summary>
    public partial class CFDController : Window, INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Wrapper for the simulation shown in this window; it is also the DataContext, and it
        /// supplies octree visibility, coordinate transforms and Start.
        /// </summary>
        public CFDSimulationWrapper SimulationWrapper { get; set; }

        /// <summary>
        /// Taken from the wrapper in the constructor; every simulation event subscription in this
        /// window is made on this object and removed again in cfdController_Closed.
        /// </summary>
        public CFDSimulation Simulation { get; set; }

        /// <summary>
        /// Each of these lists holds exactly what was last added to the viewport, so the next
        /// redraw can remove those entities before adding new ones.
        /// </summary>
        private List<Entity> GhostEdgeEntities { get; set; }
        private List<InsightMesh> VectorEntities { get; set; }
        private List<InsightMesh> ContourEntities { get; set; }

        /// <summary>
        /// Point cloud and wall-normal lines for the selected boundary condition; both are null
        /// when nothing is selected.
        /// </summary>
        private PointCloud BoundaryPointCloud { get; set; }
        private List<Entity> BoundaryNormals { get; set; }

        private PointCloud IFRPointCloud { get; set; }

        /// <summary>
        /// Ghost edges are redrawn only while the octree is visible; turning this on with a hidden
        /// octree just stores the flag for the next time GhostEdgeColor changes.
        /// </summary>
        public bool ShowGhost
        {
            get { return showGhost; }
            set
            {
                showGhost = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ShowGhost));
                if (SimulationWrapper.OctreeVisible)
                {
                    DisplayGhostEdges(value);
                }
            }
        }

        /// <summary>
        /// Setting this rebuilds or removes the velocity vectors at once, using the current contour
        /// plane and offset.
        /// </summary>
        public bool ShowVectors
        {
            get { return showVectors; }
            set
            {
                showVectors = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ShowVectors));
                DisplayVectors(value);
            }
        }

        /// <summary>
        /// Gets or sets the selected isolated region.
        /// </summary>
        /// <value>
        /// The selected isolated region.
        /// </value>
        public IsolatedFluidRegion SelectedIsolatedRegion
        {
            get { return selectedIsolatedRegion; }
            set
            {
                // The field is set before UpdateIsolatedRegionPointCloud runs because that method
                // reads the property; setting null removes the region's point cloud.
                selectedIsolatedRegion = value;
                UpdateIsolatedRegionPointCloud();
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedIsolatedRegion));
            }
        }

        /// <summary>
        /// Gets or sets the selected boundary condition.
        /// </summary>
        /// <value>
        /// The selected boundary condition.
        /// </value>
        public BoundaryCondition SelectedBoundaryCondition
        {
            get { return selectedBoundaryCondition; }
            set
            {
                // Setting null, as the mouse-down handler and the Closed handler do, removes the
                // boundary point cloud and the normal lines.
                selectedBoundaryCondition = value;
                bool contains = Simulation.BoundaryConditions.Contains(value);
                UpdateBoundaryPointCloud();
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedBoundaryCondition));
            }
        }

        public KeyValuePair<Scalar, TransportEquation> SelectedTransportKVP
        {
            get { return selectedTransportKVP; }
            set
            {
                // This writes through the SelectedTransportEquation property. Its setter then
                // finds that the pair's Value already matches and skips the lookup, so the two
                // setters do not call each other in a loop.
                selectedTransportKVP = value;
                SelectedTransportEquation = value.Value;

                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedTransportKVP));
            }
        }

        public KeyValuePair<Scalar, TransportEquation> SelectedTransportResidualKVP
        {
            get { return selectedTransportResidualKVP; }
            set
            {
                // Same pairing as SelectedTransportKVP, but for the equation whose residual is
                // plotted.
                selectedTransportResidualKVP = value;
                SelectedTransportEquationResidual = value.Value;

                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedTransportResidualKVP));
            }
        }

        public TransportEquation SelectedTransportEquationResidual
        {
            get { return selectedTransportEquationResidual; }
            set
            {
                // Unhooks the previous equation before replacing it, so only the current selection
                // can trigger contour redraws.
                if (selectedTransportEquationResidual != null)
                {
                    selectedTransportEquationResidual.ValuesUpdated -= selectedTransportEquation_Solved;
                }
                selectedTransportEquationResidual = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedTransportEquationResidual));

                if (SelectedTransportEquationResidual != null)
                {
                    // When the equation is set directly rather than through the pair, the matching
                    // pair is found by its scalar key. The backing field is written instead of the
                    // property, which keeps the pair's setter from running again. First throws if
                    // no pair has that key.
                    if (SelectedTransportEquationResidual != SelectedTransportResidualKVP.Value)
                    {
                        selectedTransportResidualKVP = Simulation.TransportEquations.First(kvp => kvp.Key == SelectedTransportEquationResidual.ThisScalar);
                        NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedTransportResidualKVP));
                    }
                }

                if (selectedTransportEquationResidual != null)
                {
                    selectedTransportEquationResidual.ValuesUpdated += selectedTransportEquation_Solved;
                }

                // Residual contours redraw with reset limits only while the residuals tab is
                // active; otherwise the selection is just stored.
                if (tabItemTransportEquationResiduals.IsSelected)
                {
                    UpdateContour(true);
                }
            }
        }

        public TransportEquation SelectedTransportEquation
        {
            get { return selectedTransportEquation; }
            set
            {
                // Detaching first matters: the same handler is attached to the new equation below,
                // and a leftover subscription on the old one would still trigger redraws.
                if (selectedTransportEquation != null)
                {
                    selectedTransportEquation.ValuesUpdated -= selectedTransportEquation_Solved;
                }

                selectedTransportEquation = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedTransportEquation));

                if (SelectedTransportEquation != null)
                {
                    // Keeps SelectedTransportKVP in step when a binding sets the equation itself.
                    // It writes the backing field and raises the notification so the pair setter
                    // is not re-entered.
                    if (SelectedTransportEquation != SelectedTransportKVP.Value)
                    {
                        selectedTransportKVP =
                        Simulation.TransportEquations.First(kvp => kvp.Key == SelectedTransportEquation.ThisScalar);
                        NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedTransportKVP));
                    }
                }

                if (SelectedTransportEquation != null)
                {
                    selectedTransportEquation.ValuesUpdated += selectedTransportEquation_Solved;
                }
                // The contour is rebuilt, with limits reset to the new equation's range, only if
                // the transport equations tab is the one showing.
                if (tabItemTransportEquations.IsSelected)
                {
                    UpdateContour(true);
                }
            }
        }

        public ScalarField SelectedNonTransportScalar
        {
            get => selectedNonTransportScalar;
            set
            {
                // Same subscribe-swap pattern as the transport equations, using the handler that
                // throttles redraws while the solver runs freely.
                if (selectedNonTransportScalar != null)
                {
                    selectedNonTransportScalar.ValuesUpdated -= selectedNonTransportScalar_ValuesUpdated;
                }

                selectedNonTransportScalar = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedNonTransportScalar));
                if (selectedNonTransportScalar != null)
                {
                    selectedNonTransportScalar.ValuesUpdated += selectedNonTransportScalar_ValuesUpdated;
                }
                if (tabItemNonTransportScalars.IsSelected)
                {
                    UpdateContour(true);
                }
            }
        }

        internal CFDVoxel SelectedVoxel
        {
            get { return selectedVoxel; }
            set
            {
                // A non-null voxel replaces whatever octree entities were shown with just this
                // voxel in translucent red; null leaves the current display unchanged.
                this.selectedVoxel = value;
                if (selectedVoxel != null)
                {
                    RefreshOctreeEntities(1);
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedVoxel));
            }
        }

        #region 290619
        /// <summary>
        /// Three flags, starting all true; the setter only stores them and raises the notification.
        /// </summary>
        internal bool[] AdaptiveDirections
        {
            get => adaptiveDirections;
            set
            {
                adaptiveDirections = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(AdaptiveDirections));
            }
        }

        /// <summary>
        /// Setting the plane redraws at once but raises no change notification;
        /// comboboxContourPlane_SelectionChanged sets it from the plane selector.
        /// </summary>
        public SimplePlane ContourPlane
        {
            get => contourPlane;
            set
            {
                contourPlane = value;
                UpdateContour();
            }
        }

        /// <summary>
        /// Last contour built by UpdateContour; left null when no scalar is selected or building
        /// one threw.
        /// </summary>
        public CFDContour Contour
        {
            get => contour;
            set
            {
                contour = value;
            }
        }

        public List<Entity> ContourNodes
        {
            get => contourNodes;
            set => contourNodes = value;
        }

        /// <summary>
        /// The min and max only notify; the contour picks them up the next time UpdateContour runs,
        /// for example from the refresh button. The default range is 0 to 1, which is also what
        /// ResetContourLimits falls back to.
        /// </summary>
        public double ContourMinValue
        {
            get => contourMinValue;
            set
            {
                contourMinValue = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ContourMinValue));
            }
        }

        public double ContourMaxValue
        {
            get => contourMaxValue;
            set
            {
                contourMaxValue = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ContourMaxValue));
            }
        }

        /// <summary>
        /// Distance of the cut plane along its normal axis; changing it redraws the contour and,
        /// through UpdateContour, the vectors as well.
        /// </summary>
        public double ContourPlaneOffset
        {
            get => contourPlaneOffset;
            set
            {
                contourPlaneOffset = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ContourPlaneOffset));
                UpdateContour();
            }
        }

        public double AdaptiveIterations
        {
            get => adaptiveIterations;
            set
            {
                adaptiveIterations = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(AdaptiveIterations));
            }
        }
        #endregion

        #region 150819

        public int Operation
        {
            get => operation;
            set
            {
                operation = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Operation));
            }
        }

        public int DivideOperations
        {
            get => divideOperations;
            set
            {
                divideOperations = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(DivideOperations));
            }
        }

        public int MergeOperations
        {
            get => mergeOperations;
            set
            {
                mergeOperations = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(MergeOperations));
            }
        }

        public System.Windows.Media.Color OctreeColor
        {
            get => octreeColor;
            set
            {
                octreeColor = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(OctreeColor));
                // Recolours the existing octree entities in place, converting the WPF colour to a
                // drawing colour, instead of rebuilding them.
                if (SimulationWrapper.OctreeEntities != null)
                {
                    SimulationWrapper.OctreeEntities.ForEach(e => e.Color = value.ColorConversion());
                    AppViewModel.InvalidateViewport();
                }
            }
        }

        public System.Windows.Media.Color GhostEdgeColor
        {
            get => ghostEdgeColor;
            set
            {
                ghostEdgeColor = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(GhostEdgeColor));
                // Ghost edge colour is fixed when the edges are created, so a colour change
                // rebuilds them. They are shown only if the octree is visible and ShowGhost is on.
                DisplayGhostEdges(SimulationWrapper.OctreeVisible && ShowGhost);
            }
        }
        #endregion

        public Octrees.Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree> SelectedVoxelLevel
        {
            get => selectedVoxelLevel;
            set
            {
                selectedVoxelLevel = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SelectedVoxelLevel));
                // A non-null level replaces the displayed octree entities with every voxel of that
                // level, tinted by the level's palette entry.
                if (selectedVoxelLevel != null)
                {
                    RefreshOctreeEntities(0); // Show all in level
                }
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Keyed lookup used by UpdateBoundaryPointCloud; any boundary type that can be selected
        /// needs an entry here, or the indexer throws. Walls and unset boundaries share red.
        /// </summary>
        private Dictionary<BoundaryType, Color> BoundaryColors = new Dictionary<BoundaryType, Color>(6)
        {
            { BoundaryType.Inlet, Color.Green },
            { BoundaryType.Wall, Color.Red },
            { BoundaryType.Symmetry, Color.Yellow },
            { BoundaryType.Pressure, Color.DarkMagenta },
            { BoundaryType.Unset, Color.Red }
        };

        /// <summary>
        /// Point cloud colours for isolated fluid regions, by region type.
        /// </summary>
        private Dictionary<IsolatedRegion, Color> IFRColors = new Dictionary<IsolatedRegion, Color>(2)
        {
            { IsolatedRegion.Exterior, Color.Blue },
            { IsolatedRegion.Interior, Color.Red }
        };

        /// <summary>
        /// Voxel sets drawn by RefreshOctreeEntities with entity type 2: divide candidates in the
        /// first level colour, merge candidates in the second.
        /// </summary>
        private List<Octrees.CFDVoxel> voxelsToMerge;
        private List<Octrees.CFDVoxel> voxelsToDivide;

        private bool showGhost;
        private bool showVectors;
        #endregion
        /// <summary>
        /// True only while a CFDContour mesh is in the viewport. The value-update handlers use it
        /// to decide whether to redraw, and ClearContour resets it.
        /// </summary>
        private bool contourIsShown;

        private IsolatedFluidRegion selectedIsolatedRegion;
        private BoundaryCondition selectedBoundaryCondition;
        private KeyValuePair<Scalar, TransportEquation> selectedTransportKVP;
        private KeyValuePair<Scalar, TransportEquation> selectedTransportResidualKVP;
        private TransportEquation selectedTransportEquationResidual;
        private TransportEquation selectedTransportEquation;
        private ScalarField selectedNonTransportScalar;

        private CFDVoxel selectedVoxel;

        #region 290619
        private bool[] adaptiveDirections = new bool[] { true, true, true };

        private SimplePlane contourPlane;
        private CFDContour contour;
        private List<Entity> contourNodes;

        private double contourMinValue;
        private double contourMaxValue = 1;

        /// <summary>
        /// Starts just below zero. For inflow simulations the constructor replaces it with a height
        /// or a Y position taken from the first inflow surface.
        /// </summary>
        private double contourPlaneOffset = -0.1;
        private double adaptiveIterations = 1;
        #endregion

        #region 150819
        private System.Windows.Media.Color octreeColor = System.Windows.Media.Colors.White;
        private System.Windows.Media.Color ghostEdgeColor = System.Windows.Media.Colors.LightGray;

        private int operation;
        private int divideOperations;
        private int mergeOperations;

        private Octrees.Level<CFDVoxel, CFDFace, InsightTriangle, CFDOctree> selectedVoxelLevel;

        /// <summary>
        /// Palette indexed by octree level number, giving levels 0 to 12 a colour each; entries 0
        /// and 1 also mark divide and merge voxels.
        /// </summary>
        private static Color[] levelColors = new Color[]
        {
            System.Drawing.Color.Red,
            System.Drawing.Color.Green,
            System.Drawing.Color.Blue,
            System.Drawing.Color.Orange,
            System.Drawing.Color.DarkOliveGreen,
            System.Drawing.Color.LightBlue,
            System.Drawing.Color.DarkRed,
            System.Drawing.Color.Yellow,
            System.Drawing.Color.Purple,
            System.Drawing.Color.DarkOrchid,
            System.Drawing.Color.Aquamarine,
            System.Drawing.Color.GhostWhite,
            System.Drawing.Color.Azure
        };


        #endregion

        internal CFDController(CFDSimulationWrapper wrapper)
        {
            // Set for as long as this window is open; cfdController_Closed sets it back to false.
            wrapper.KeepAwake = true;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            SimulationWrapper = wrapper;
            Simulation = wrapper.Simulation;
            Title = SimulationWrapper.SimulationName;

            // WPF bindings in the XAML that name no explicit source resolve against the wrapper,
            // not this window.
            DataContext = SimulationWrapper;

            Owner = Application.Current.MainWindow;

            // Subscribed before InitializeComponent and removed in cfdController_Closed, so the
            // simulation holds a reference to this window only while it is open.
            Simulation.OuterIterationComplete += Simulation_OuterIterationComplete;
            Simulation.SimulationComplete += Simulation_SimulationComplete;

            InitializeComponent();

            // Runs after InitializeComponent because the combo box exists only once the XAML is
            // loaded. Index 0 maps to the XY plane and index 2 to ZX in
            // comboboxContourPlane_SelectionChanged.
            if (wrapper.OctreeSettings.Is2D && wrapper.OctreeSettings.TwoDimType == TwoDimensionalType.XY) // XY view
            {
                comboBoxPlane.SelectedIndex = 0;
            }
            else if (wrapper.OctreeSettings.Is2D && wrapper.OctreeSettings.TwoDimType == TwoDimensionalType.XZ)
            {
                comboBoxPlane.SelectedIndex = 2;
            }

            // Places the default cut through the first inflow surface. On XY the offset is the
            // surface centre height above ground level, for example 12.0 minus 2.0 gives 10.0. On
            // XZ it is the centre's Y coordinate. The field is written directly, so no redraw
            // happens here.
            if (wrapper is InflowSimulation)
            {
                if (comboBoxPlane.SelectedIndex == 0)
                {
                    contourPlaneOffset = (wrapper as InflowSimulation).Inflows[0].FlowSurface.Center.Z - CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value;
                }
                else if (comboBoxPlane.SelectedIndex == 2)
                {
                    contourPlaneOffset = (wrapper as InflowSimulation).Inflows[0].FlowSurface.Center.Y;
                }
            }

            // The same handler is attached to both windows, and both are detached in
            // cfdController_Closed.
            Application.Current.MainWindow.KeyUp += CFDController_KeyUp;
            this.KeyUp += CFDController_KeyUp;
        }

        /// <summary>
        /// Runs the redraw through InsightApp.InUIThread so viewport work happens on the UI thread,
        /// whichever thread raised the simulation event. A shown contour takes precedence because
        /// UpdateContour also redraws vectors. The inner calls skip invalidation so the viewport
        /// invalidates only once.
        /// </summary>
        private void UpdateVisuals()
        {
            InsightApp.InUIThread(() =>
            {
                if (contourIsShown)
                {
                    UpdateContour(false, false);
                }
                else if (ShowVectors)
                {
                    DisplayVectors(ShowVectors, false);
                }
                AppViewModel.InvalidateViewport();
            });
        }
        /// <summary>
        /// One-shot handler: buttonRunPause_Click subscribes it on each start, and it removes
        /// itself after the first pause.
        /// </summary>
        private void Simulation_SimulationPaused(object sender, EventArgs e)
        {
            UpdateVisuals();
            Simulation.SimulationPaused -= Simulation_SimulationPaused;
        }

        private void Simulation_SimulationComplete(object sender, EventArgs e)
        {
            UpdateVisuals();
        }

        private void Simulation_OuterIterationComplete(object sender, EventArgs e)
        {
            // In stepwise mode every finished outer iteration refreshes the view. In a free run
            // only vectors without a contour are refreshed here, since contours follow the
            // equations' ValuesUpdated events instead.
            if (Simulation.Controller.PauseBeforeIterationStarts || Simulation.Controller.PauseBeforeSolvingEachEquation) // Go stepwise if one of the pause options are on
            {
                UpdateVisuals();
            }
            else
            {
                if (!contourIsShown && ShowVectors)
                {
                    UpdateVisuals();

                }
            }
        }

        /// <summary>
        /// Marking F11, Ctrl+S and F1 as handled in the preview phase keeps them from routing on to
        /// other handlers for this key press.
        /// </summary>
        private void plotter_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F11) e.Handled = true;
            if (e.Key == System.Windows.Input.Key.S && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) e.Handled = true;
            if (e.Key == System.Windows.Input.Key.F1) e.Handled = true;
        }

        private void menuItem_FitToView_Click(object sender, RoutedEventArgs e)
        {
        }

        private void menuItem_SaveScreenshot_Click(object sender, RoutedEventArgs e)
        {
        }

        private void menuItem_CopyScreenshot_Click(object sender, RoutedEventArgs e)
        {
        }

        private void menuItem_ExportExcel_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Fits the main viewport's view to its current contents.
        /// </summary>
        private void buttonZoomFit_Click(object sender, RoutedEventArgs e)
        {
            AppViewModel.Viewport.ZoomFit();
        }

        #region Display ghost cells

        /// <summary>
        /// Always removes the previous ghost edge set first, so toggling off or recolouring never
        /// leaves stale lines. Callers that redraw several things pass false for invalidate and
        /// invalidate once at the end.
        /// </summary>
        private void DisplayGhostEdges(bool on, bool invalidate = true)
        {
            if (GhostEdgeEntities != null && GhostEdgeEntities.Count > 0)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(GhostEdgeEntities, false);
            }

            GhostEdgeEntities = new List<Entity>();

            if (on)
            {
                GhostEdgeEntities = GetGhostEdges();
                AppViewModel.Viewport.AddRemoveEntitiesSync(GhostEdgeEntities, true);
            }

            if (invalidate)
            {
                AppViewModel.InvalidateViewport();
            }
        }

        /// <summary>
        /// For every node, checks the plus and minus neighbour on each of the three axes. Every
        /// neighbour that is a GhostNode contributes its connection entities to this node in the
        /// current ghost colour. A node with ghost neighbours on two axes therefore adds two sets.
        /// The list is built in local coordinates and transformed to global at the end.
        /// </summary>
        private List<Entity> GetGhostEdges()
        {
            List<Entity> ghostEdgeEntities = new List<Entity>();
            GhostNode ghostNode;
            Color color = GhostEdgeColor.ColorConversion();

            foreach (CFDNode node in Simulation.Octree.AllNodes)
            {
                for (int i = 0; i < 3; i++)
                {
                    ghostNode = node.Stencil.GetPlusNode(i) as GhostNode;
                    if (ghostNode != null)
                    {
                        ghostEdgeEntities.AddRange(ghostNode.GetValueNodeConnectionEntities(node, color));
                    }
                    ghostNode = node.Stencil.GetMinusNode(i) as GhostNode;
                    if (ghostNode != null)
                    {
                        ghostEdgeEntities.AddRange(ghostNode.GetValueNodeConnectionEntities(node, color));
                    }
                }
            }
            SimulationWrapper.TransformEntitiesToGlobalSystem(ghostEdgeEntities);
            return ghostEdgeEntities;
        }

        #endregion

        #region Display normals
        /// <summary>
        /// Rebuilds vectors from scratch on every call, using the current contour plane and offset,
        /// so they always match the cut shown by the contour.
        /// </summary>
        private void DisplayVectors(bool on, bool invalidate = true)
        {
            if (VectorEntities != null && VectorEntities.Count > 0)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(VectorEntities, false);
            }

            VectorEntities = new List<InsightMesh>();

            if (on)
            {
                CFDVector cfdVector = new CFDVector(SimulationWrapper, ContourPlane, ContourPlaneOffset, true, VectorEntityType.Triangle, true);
                VectorEntities = cfdVector.Entities;
                AppViewModel.Viewport.AddRemoveEntitiesSync(VectorEntities, true);
            }

            if (invalidate)
            {
                AppViewModel.InvalidateViewport();
            }

        }

        #endregion
        #region Display chart stuff

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Raised through NotifyPropertyChanged.Raise by the setters above and by
        /// ResetContourLimits.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Boundary point cloud stuff
        /// <summary>
        /// Updates the boundary point cloud for the currently selected boundary condition
        /// </summary>
        private void UpdateBoundaryPointCloud()
        {
            // The old cloud and normals are removed before building new ones, so switching
            // selection never leaves the previous boundary visible.
            if (BoundaryPointCloud != null)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(BoundaryPointCloud, false, true);
            }

            if (BoundaryNormals != null)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(BoundaryNormals, false, true);
            }

            BoundaryPointCloud = null;
            BoundaryNormals = null;

            if (SelectedBoundaryCondition != null)
            {
                // Colour comes from the boundary's type, so every boundary of one type draws
                // alike.
                Color color = BoundaryColors[SelectedBoundaryCondition.Type];

                BoundaryPointCloud = SelectedBoundaryCondition.GetPointCloud(color);

                SimulationWrapper.TransformEntitiesToGlobalSystem(BoundaryPointCloud);

                AppViewModel.Viewport.AddRemoveEntitiesSync(BoundaryPointCloud, true, true);

                if (SelectedBoundaryCondition is Wall)
                {
                    BoundaryNormals = new List<Entity>();

                    // Only wall nodes that have an adjacent node get a normal line, drawn 0.1
                    // units from the node along its wall normal. For example, a node at (1, 2, 0)
                    // with normal (0, 0, 1) gives a line to (1, 2, 0.1). The lines are built
                    // locally and then transformed.
                    foreach (BoundaryNode bn in (SelectedBoundaryCondition as Wall).BoundaryNodes
                        .Where(bn => bn.AdjacentNode != null))
                    {
                        BoundaryNormals.Add(new Line((Point3D)bn.Node.Position, (Point3D)(bn.Node.Position + 0.1 * bn.Node.WallNormal)));
                    }

                    SimulationWrapper.TransformEntitiesToGlobalSystem(BoundaryNormals);

                    BoundaryNormals.ForEach(e =>
                    {
                        // The lines take the boundary's colour so the normals read as part of the
                        // same selection as the point cloud.
                        e.Color = color;
                        e.ColorMethod = colorMethodType.byLayer;
                    });
                    AppViewModel.Viewport.AddRemoveEntitiesSync(BoundaryNormals, true, true);
                }
            }
        }
        #endregion

        #region IFR point cloud stuff
        /// <summary>
        /// Updates the IFR point cloud for the currently selected IFR (or none selected if null)
        /// </summary>
        private void UpdateIsolatedRegionPointCloud()
        {
            // Same remove-then-rebuild cycle as the boundary point cloud; a null selection leaves
            // nothing drawn.
            if (IFRPointCloud != null)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(IFRPointCloud, false, true);
            }
            IFRPointCloud = null;

            if (SelectedIsolatedRegion != null)
            {
                IFRPointCloud = SelectedIsolatedRegion.GetPointCloud(IFRColors[SelectedIsolatedRegion.Type]);

                SimulationWrapper.TransformEntitiesToGlobalSystem(IFRPointCloud);

                AppViewModel.Viewport.AddRemoveEntitiesSync(IFRPointCloud, true, true);
            }
        }
        #endregion
        #region prompts

        /// <summary>
        /// Clicking will unselect the currently selected boundary condition and isolated region,
        /// as long as we don't click in the boundary condition user control
        /// (the "GetParentOfType..." check)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cfdController_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A preview event, so it runs before the clicked control handles the click. Clicks
            // inside a BoundaryConditionUserControl keep the selection; any other click clears it,
            // and the setters then remove the point clouds.
            if (SelectedBoundaryCondition != null &&
                GetParentOfType<BoundaryConditionUserControl>(e.OriginalSource as FrameworkElement) == null)
            {
                SelectedBoundaryCondition = null;
            }
            if (SelectedIsolatedRegion != null &&
                GetParentOfType<BoundaryConditionUserControl>(e.OriginalSource as FrameworkElement) == null)
            {
                SelectedIsolatedRegion = null;
            }
        }

        /// <summary>
        /// Walks up the logical Parent chain from the element. It returns the first element of type
        /// T, or null once it reaches an ancestor that is not a FrameworkElement. A null start, or
        /// a click source that is not a FrameworkElement, gives null.
        /// </summary>
        private FrameworkElement GetParentOfType<T>(FrameworkElement element)
        {
            while (element is FrameworkElement)
            {
                if (element is T)
                {
                    break;
                }
                else
                {
                    element = element.Parent as FrameworkElement;
                }
            }
            return element;
        }
        #endregion
        #endregion

        private void comboboxContourPlane_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combobox = sender as ComboBox;
            // Index 0 selects XY, 1 selects YZ and 2 selects ZX; any other index leaves the plane
            // unchanged. Each assignment redraws through the ContourPlane setter.
            int selected = combobox.SelectedIndex;
            if (selected == 0)
            {
                ContourPlane = SimplePlane.XY;
            }
            if (selected == 1)
            {
                ContourPlane = SimplePlane.YZ;
            }
            if (selected == 2)
            {
                ContourPlane = SimplePlane.ZX;
            }
        }

        private void buttonRefreshContour_Click(object sender, RoutedEventArgs e)
        {
            UpdateContour();
        }

        /// <summary>
        /// While the octree is adapting, the redraw is deferred: Simulation_AdaptionComplete calls
        /// this again afterwards. Otherwise the existing contour is cleared and the limits are
        /// optionally reset. Then either coloured nodes (when the nodes checkbox is ticked) or a
        /// contour mesh is drawn, followed by vectors.
        /// </summary>
        private void UpdateContour(bool resetLimits = false, bool invalidate = true)
        {
            if (Simulation.InAdaptionProcess)
            {
                Simulation.AdaptionComplete += Simulation_AdaptionComplete;
            }
            else
            {
                ClearContour(false);

                if (resetLimits)
                {
                    ResetContourLimits();
                }

                // Node display draws each external node near the plane as its own entity, coloured
                // by value on a 21-step Viridis map spanning the current min and max.
                if (checkboxShowNodes.IsChecked == true)
                {
                    if (ContourPlane != null)
                    {
                        ContourNodes = new List<Entity>();
                        ColorMap map = new ColorMap(Colormap.Viridis, 21) { MaxValue = ContourMaxValue, MinValue = ContourMinValue };

                        devDept.Geometry.Plane p;
                        Point3D point = new Point3D();
                        // Builds a point on the cut plane with only the normal coordinate set to
                        // the offset. For example, a normal coordinate of 1 with an offset of 2.5
                        // gives (0, 2.5, 0), and the plane through it uses ContourPlane.AxisZ as
                        // its normal.
                        switch (ContourPlane.NormalCoordinate)
                        {
                            case 0:
                                point.X = ContourPlaneOffset;
                                break;

                            case 1:
                                point.Y = ContourPlaneOffset;
                                break;

                            case 2:
                                point.Z = ContourPlaneOffset;
                                break;
                        }
                        p = new devDept.Geometry.Plane(point, ContourPlane.AxisZ);

                        // External nodes of every voxel the plane cuts are gathered and
                        // deduplicated, since neighbouring voxels share nodes. The set is then
                        // widened by one layer of external neighbours.
                        List<CFDVoxel> voxelsOnPlane = Simulation.Octree.GetVoxelsCutByPlane(p);
                        List<CFDNode> planeNodes = new List<CFDNode>();
                        // The null checks on the tab items cover calls made before or after the
                        // XAML elements exist.
                        if (tabItemTransportEquations != null && tabItemTransportEquations.IsSelected) // To protect against context switch when switching in and out of simulation
                        {
                            if (SelectedTransportEquation != null)
                            {
                                voxelsOnPlane.ForEach(v => planeNodes.AddRange(v.Nodes.Where(n => n.IsExternal).ToList()));

                                planeNodes = planeNodes.Distinct().ToList();

                                GetConnectedExternalNodes(ref planeNodes);

                                // Value lookup is chosen per scalar from
                                // CFDSimulation.GetScalarValue, so each node is coloured by the
                                // selected equation's own field.
                                Func<CFDNode, float> getValue = CFDSimulation.GetScalarValue[SelectedTransportEquation.ThisScalar];
                                planeNodes.ForEach(n => ContourNodes.Add(n.GetEntity(map.GetColorForValue(getValue(n)), Simulation.AssociatedWrapper.DomainAngleFromX)));

                                AppViewModel.Viewport.AddRemoveEntitiesSync(ContourNodes, true);
                            }
                        }
                        else if (tabItemNonTransportScalars != null && tabItemNonTransportScalars.IsSelected)
                        {
                            if (SelectedNonTransportScalar != null)
                            {
                                voxelsOnPlane.ForEach(v => planeNodes.AddRange(v.Nodes.Where(n => n.IsExternal).ToList()));

                                planeNodes = planeNodes.Distinct().ToList();

                                GetConnectedExternalNodes(ref planeNodes);

                                Func<CFDNode, float> getValue = CFDSimulation.GetScalarValue[SelectedNonTransportScalar.ThisScalar];
                                planeNodes.ForEach(n => ContourNodes.Add(n.GetEntity(map.GetColorForValue(getValue(n)), Simulation.AssociatedWrapper.DomainAngleFromX)));

                                AppViewModel.Viewport.AddRemoveEntitiesSync(ContourNodes, true);
                            }
                        }
                    }
                }
                else
                {
                    if (ContourPlane != null)
                    {
                        // Cleared first so that, if no tab or scalar matches or construction
                        // throws, the check below finds null and nothing is drawn.
                        Contour = null;
                        try
                        {
                            if (tabItemTransportEquations != null && tabItemTransportEquations.IsSelected)
                            {
                                if (SelectedTransportEquation != null)
                                {
                                    // Each contour uses 21 levels between the current min and max,
                                    // narrowed to float. The residual tab contours ResidualPost
                                    // instead of the scalar.
                                    Contour = new CFDContour(SimulationWrapper, ContourPlane, ContourPlaneOffset, SelectedTransportEquation.ThisScalar, 21, (float)ContourMinValue, (float)ContourMaxValue);
                                }
                            }
                            else if (tabItemNonTransportScalars != null && tabItemNonTransportScalars.IsSelected)
                            {
                                if (SelectedNonTransportScalar != null)
                                {
                                    Contour = new CFDContour(SimulationWrapper, ContourPlane, ContourPlaneOffset, SelectedNonTransportScalar.ThisScalar, 21, (float)ContourMinValue, (float)ContourMaxValue);
                                }
                            }
                            else if (tabItemTransportEquationResiduals != null && tabItemTransportEquationResiduals.IsSelected)
                            {

                                if (SelectedTransportEquationResidual != null)
                                {
                                    Contour = new CFDContour(SimulationWrapper, ContourPlane, ContourPlaneOffset, SelectedTransportEquationResidual.ResidualPost, 21, (float)ContourMinValue, (float)ContourMaxValue);
                                }
                            }

                            if (Contour != null)
                            {
                                // The palette is switched after construction, so contour meshes
                                // use the Jet palette while node display uses Viridis.
                                Contour.ChangePalette(Colormap.JetParaview);
                            }
                        }
                        catch (Exception)
                        {
                            // A contour that fails to build is simply not shown, and
                            // contourIsShown stays false.
                            Contour = null;
                        }

                        if (contour != null)
                        {
                            // Only a successfully built contour sets the flag, which lets the
                            // value-update handlers redraw it as the solution changes.
                            contourIsShown = true;
                            ContourEntities = Contour.Entities;
                            AppViewModel.Viewport.AddRemoveEntitiesSync(ContourEntities, true);
                        }
                    }
                }

                // Vectors share the contour plane and offset, so they are rebuilt whenever the
                // contour is, keeping both on the same cut.
                if (ShowVectors)
                {
                    DisplayVectors(ShowVectors, false);
                }

                if (invalidate)
                {
                    AppViewModel.InvalidateViewport();
                }
            }
        }
        /// <summary>
        /// Adds every external node reached through any of the six stencil directions of the given
        /// nodes. A null, self-referencing or internal neighbour is skipped. Only one layer is
        /// added, because neighbours are taken from the original list, and the result is
        /// deduplicated.
        /// </summary>
        private void GetConnectedExternalNodes(ref List<CFDNode> nodes)
        {
            List<CFDNode> adjacentNodes = new List<CFDNode>();
            foreach (CFDNode node in nodes)
            {
                for (int i = 0; i < 6; i++)
                {
                    CFDNode young = node.Stencil.GetNode(i);
                    if (young != null && young != node && young.IsExternal)
                    {
                        adjacentNodes.Add(young);
                    }
                }
            }
            nodes = nodes.Concat(adjacentNodes).Distinct().ToList();
        }

        /// <summary>
        /// Posts the deferred redraw to the UI thread and then unsubscribes, so one adaption
        /// triggers one redraw.
        /// </summary>
        private void Simulation_AdaptionComplete(object sender, EventArgs e)
        {
            InsightApp.InUIThread(() =>
            {
                UpdateContour();
            });
            Simulation.AdaptionComplete -= Simulation_AdaptionComplete;
        }

        private void buttonClearSelection_Click(object sender, RoutedEventArgs e)
        {
            // Read before ClearContour resets the flag; vectors are redrawn afterwards only if a
            // contour was shown and vectors are on.
            bool vectorsDisplaying = contourIsShown;
            ClearContour(true);
            if (vectorsDisplaying && ShowVectors)
            {
                DisplayVectors(ShowVectors);
            }
        }

        /// <summary>
        /// Removes both the contour meshes and the node-mode entities, and resets the flag. Callers
        /// pass false to delay invalidation when they redraw straight after.
        /// </summary>
        internal void ClearContour(bool invalidate = true)
        {
            if (ContourEntities != null && ContourEntities.Count > 0)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(ContourEntities, false);
            }

            if (ContourNodes != null)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(ContourNodes, false);
            }

            contourIsShown = false;

            ContourEntities = new List<InsightMesh>();

            if (invalidate)
            {
                AppViewModel.InvalidateViewport();
            }
        }

        /// <summary>
        /// Removes vectors by rebuilding them in the off state; ShowVectors itself is not changed.
        /// </summary>
        internal void ClearVectors(bool invalidate = true)
        {
            DisplayVectors(false, invalidate);
        }

        /// <summary>
        /// The view is cleared first because it goes stale as soon as the solver changes state.
        /// Three cases follow. A simulation that has not started is started. A running one is asked
        /// to pause before its next equation, and the contour is redrawn. A started but paused one
        /// has its pause flags cleared, is put at the top of the scheduler queue and is restarted.
        /// </summary>
        private void buttonRunPause_Click(object sender, RoutedEventArgs e)
        {
            ClearContour();
            ClearVectors();

            if (!Simulation.Status.HasFlag(SimulationStatus.Started))
            {
                SimulationWrapper.Start();
                // Subscribes the one-shot pause handler so the view refreshes the next time the
                // solver stops.
                Simulation.SimulationPaused += Simulation_SimulationPaused;
            }
            else
            {
                if (Simulation.Status.HasFlag(SimulationStatus.Running))
                {
                    Simulation.Controller.PauseBeforeSolvingEachEquation = true;
                    Simulation.Controller.PauseBeforeIterationStarts = false;
                    UpdateContour();
                }
                else
                {
                    Simulation.Controller.PauseBeforeSolvingEachEquation = false;
                    Simulation.Controller.PauseBeforeIterationStarts = false;
                    // The simulation is moved if it is already queued and added otherwise, so it
                    // is never queued twice and runs next either way.
                    if (CFDProject.CurrentCFDProject.Scheduler.IsInQueue(SimulationWrapper) == true)
                    {
                        CFDProject.CurrentCFDProject.Scheduler.MoveItemToTop(SimulationWrapper);
                    }
                    else
                    {
                        CFDProject.CurrentCFDProject.Scheduler.AddToTopOfQueue(SimulationWrapper);
                    }
                    SimulationWrapper.Start();
                    Simulation.SimulationPaused += Simulation_SimulationPaused;
                }
            }
        }

        /// <summary>
        /// Resumes for a single equation: the solver stops again before solving the next equation.
        /// </summary>
        private void buttonContinueToNextEquation_Click(object sender, RoutedEventArgs e)
        {
            Simulation.Controller.PauseBeforeSolvingEachEquation = true;
            Simulation.Controller.PauseBeforeIterationStarts = false;
            SimulationWrapper.Start();
        }

        /// <summary>
        /// Resumes until the start of the next outer iteration instead of pausing per equation.
        /// </summary>
        private void buttonContinueToStartOfNextIteration_Click(object sender, RoutedEventArgs e)
        {
            Simulation.Controller.PauseBeforeSolvingEachEquation = false;
            Simulation.Controller.PauseBeforeIterationStarts = true;
            SimulationWrapper.Start();
        }

        /// <summary>
        /// Removes contour and vector entities from the shared viewport while the window is still
        /// closing, so none remain after it is gone.
        /// </summary>
        private void cfdController_Closing(object sender, CancelEventArgs e)
        {
            ClearContour();
            ClearVectors();
        }

        /// <summary>
        /// Undoes everything the constructor and setters attached. Nulling the selections removes
        /// their point clouds, and the value and simulation events are unsubscribed so the
        /// simulation no longer calls into the closed window. KeepAwake is released and focus goes
        /// back to the main window.
        /// </summary>
        private void cfdController_Closed(object sender, EventArgs e)
        {
            Application.Current.MainWindow.KeyUp -= CFDController_KeyUp;
            this.KeyUp -= CFDController_KeyUp;

            SelectedBoundaryCondition = null;
            SelectedIsolatedRegion = null;

            if (selectedTransportEquation != null)
            {
                selectedTransportEquation.ValuesUpdated -= selectedTransportEquation_Solved;
            }
            if (selectedNonTransportScalar != null)
            {
                selectedNonTransportScalar.ValuesUpdated -= selectedNonTransportScalar_ValuesUpdated;
            }

            if (selectedTransportEquationResidual != null)
            {
                selectedTransportEquationResidual.ValuesUpdated -= selectedTransportEquation_Solved;
            }

            Simulation.OuterIterationComplete -= Simulation_OuterIterationComplete;
            Simulation.SimulationComplete -= Simulation_SimulationComplete;

            SimulationWrapper.KeepAwake = false;
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();

            GC.Collect();
        }

        private void cfdController_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Redraws only when a contour is shown and the solver is either not running or in a
        /// stepwise pause mode, so a free run does not rebuild the contour on every value update.
        /// </summary>
        private void selectedNonTransportScalar_ValuesUpdated(object sender, EventArgs e)
        {
            if (contourIsShown)
            {
                if (!Simulation.Status.HasFlag(SimulationStatus.Running) || Simulation.Controller.PauseBeforeIterationStarts || Simulation.Controller.PauseBeforeSolvingEachEquation)
                {
                    UpdateContour();
                }
            }
        }

        /// <summary>
        /// Attached to both the selected transport equation and the selected residual equation, and
        /// redraws whenever a contour is shown, whether running or paused.
        /// </summary>
        private void selectedTransportEquation_Solved(object sender, EventArgs e)
        {
            if (contourIsShown)
            {

                UpdateContour();

            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from selectors inside the tabs as well. Comparing the added
        /// item with the three tab items ignores those, and only a switch to one of these tabs
        /// redraws with reset limits.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] == tabItemTransportEquations)
                {
                    UpdateContour(true);
                }
                else if (e.AddedItems[0] == tabItemNonTransportScalars)
                {
                    UpdateContour(true);
                }
                else if (e.AddedItems[0] == tabItemTransportEquationResiduals)
                {
                    UpdateContour(true);
                }
            }

        }

        private void buttonResetMinMaxContour_Click(object sender, RoutedEventArgs e)
        {
            UpdateContour(true);
        }

        /// <summary>
        /// Takes the range from whichever tab is active; with no matching tab it falls back to 0 to
        /// 1. A tab with no selection leaves the previous limits. Values above 1 in magnitude are
        /// rounded to two decimals, so a max of 12.3456 becomes 12.35 while a min of 0.01234 stays
        /// as it is.
        /// </summary>
        private void ResetContourLimits()
        {
            if (tabItemTransportEquations != null && tabItemTransportEquations.IsSelected)
            {
                if (SelectedTransportEquation != null)
                {
                    contourMinValue = SelectedTransportEquation.MinValue;
                    contourMaxValue = SelectedTransportEquation.MaxValue;
                }
            }
            else if (tabItemNonTransportScalars != null && tabItemNonTransportScalars.IsSelected)
            {
                if (SelectedNonTransportScalar != null)
                {
                    contourMinValue = SelectedNonTransportScalar.MinValue;
                    contourMaxValue = SelectedNonTransportScalar.MaxValue;
                }
            }
            else if (tabItemTransportEquationResiduals != null && tabItemTransportEquationResiduals.IsSelected)
            {

                if (SelectedTransportEquationResidual != null)
                {
                    contourMinValue = SelectedTransportEquationResidual.ResidualPost.GetMinValue(Simulation);
                    contourMaxValue = SelectedTransportEquationResidual.ResidualPost.GetMaxValue(Simulation);
                }
            }
            else
            {
                contourMinValue = 0;
                contourMaxValue = 1;
            }

            if (Math.Abs(contourMinValue) > 1)
            {
                contourMinValue = Math.Round(contourMinValue, 2);
            }

            if (Math.Abs(contourMaxValue) > 1)
            {
                contourMaxValue = Math.Round(contourMaxValue, 2);
            }

            // The backing fields were written directly, so the notifications are raised here to
            // update the bound boxes.
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ContourMinValue));
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ContourMaxValue));
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            // Resets the simulation only on Yes; No and Cancel leave it unchanged.
            MessageBoxResult res = InsightApp.IssueYesNoCancelWarning("Are you sure you want to reset this simulation?", "Reset Confirmation");
            if (res == MessageBoxResult.Yes)
            {
                Simulation.Reset();
            }
        }


        /// <summary>
        /// Replaces the displayed octree entities, drawn at alpha 50 of 255. Type 0 tints the whole
        /// selected level by its palette colour. Type 1 shows the selected voxel in red. A non-null
        /// toShow overrides both with those voxels in red. Type 2 appends divide voxels in red and
        /// merge voxels in green to whatever the list already holds.
        /// </summary>
        private void RefreshOctreeEntities(int entityType, List<CFDVoxel> toShow = null)
        {
            RemoveOctreeEntities();
            octreeDisplayEntities = new List<Entity>();

            if (entityType == 0)
            {
                Color faceColor = Color.FromArgb(50, levelColors[SelectedVoxelLevel.NumLevel]);
                octreeDisplayEntities = CFDVoxel.GetEntitiesOfVoxels(SelectedVoxelLevel.Voxels, faceColor);
            }

            if (entityType == 1)
            {
                Color faceColor = Color.FromArgb(50, Color.Red);
                octreeDisplayEntities = CFDVoxel.GetEntitiesOfVoxel(SelectedVoxel, faceColor);
            }

            if (toShow != null)
            {
                Color faceColor = Color.FromArgb(50, Color.Red);
                octreeDisplayEntities = CFDVoxel.GetEntitiesOfVoxels(toShow, faceColor);
            }

            if (entityType == 2)
            {
                // This local array hides the static palette, which is why the static field is
                // named through the class here.
                Color[] levelColors = new Color[] { Color.FromArgb(50, CFDController.levelColors[0]), Color.FromArgb(50, CFDController.levelColors[1]) };
                List<Entity> divide = CFDVoxel.GetEntitiesOfVoxels(voxelsToDivide, levelColors[0]);
                List<Entity> merge = CFDVoxel.GetEntitiesOfVoxels(voxelsToMerge, levelColors[1]);
                octreeDisplayEntities.AddRange(divide);
                octreeDisplayEntities.AddRange(merge);
            }

            // Uses AddRemoveEntities rather than the Sync variant that the contour and point-cloud
            // code uses.
            AppViewModel.Viewport.AddRemoveEntities(octreeDisplayEntities, true, true);
        }

        /// <summary>
        /// Removes the entities last added by RefreshOctreeEntities; invalidation is off by default
        /// because the usual caller adds a replacement straight after.
        /// </summary>
        private void RemoveOctreeEntities(bool autoInvalidate = false)
        {
            if (octreeDisplayEntities != null && octreeDisplayEntities.Count > 0)
            {
                AppViewModel.Viewport.AddRemoveEntities(octreeDisplayEntities, false, autoInvalidate);
            }
        }

        /// <summary>
        /// Entities drawn by RefreshOctreeEntities, kept so they can be removed before the next
        /// refresh or by the clear button.
        /// </summary>
        private List<Entity> octreeDisplayEntities = new List<Entity>();

        /// <summary>
        /// Passes true so the viewport invalidates immediately, since nothing is added after the
        /// removal.
        /// </summary>
        private void buttonClearOctreeEntities_Click(object sender, RoutedEventArgs e)
        {
            RemoveOctreeEntities(true);
        }

        private void CFDController_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        System.Drawing.Font legendTitleFont = new System.Drawing.Font("Tahoma", 10.0f, System.Drawing.FontStyle.Bold);
        System.Drawing.Font legendLabelFont = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);

        /// <summary>
        /// Copies the convergence history to the clipboard and shows a two-second notification
        /// owned by this window; any exception goes back to the caller unchanged.
        /// </summary>
        private void buttonResiduals_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Simulation.CopyConvergenceDataToClipboard();
                InsightApp.NewPunchyNotificationWindow("Copy complete", "Residuals copy successful", secs: 2, owner: this);
            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
