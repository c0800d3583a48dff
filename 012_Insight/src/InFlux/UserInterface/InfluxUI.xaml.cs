/*
 * Main interaction logic for the InFlux user control. The constructor publishes the instance
 * through a static property and creates the rendering and add-item view models, then runs
 * InitializeComponent and Initialize. Initialize configures the Eyeshot viewport, hooks Loaded and
 * key handlers, subscribes to the shared AppViewModel events, and tracks main-window moves. Bound
 * commands, the SelectedObject property and the toolbar handlers then work on Project.Current and
 * the named XAML elements.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.UserInterface;
using Insight.CFD;
using Insight.ViewModels;
using Insight.Geometry;
using Insight.CreateGeometry;
using Insight.CFD.UserInterface;

using InFlux.ViewModels;

namespace InFlux.UserInterface
{
	//InfluxUI is built up by merging the following three xaml files defined in Insight.csproj
	//  _UI/InfluxUI.xaml, _EyeshotUI/InfluxUI.Xaml and Insight.CFD/UserInterface/InfluxUI.Contextual.Xaml

	/// <summary>
	/// Interaction logic for InFluxUI.xaml
	/// </summary>
	public partial class InfluxUI : System.Windows.Controls.UserControl, INotifyPropertyChanged
	{
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed instance.
        /// </summary>
        public static InfluxUI InFluxUserInterface { get; set; }

		public CFDViewport EyeshotViewport
		{
			// Returns null before the viewport host exists. Initialize dereferences this without a
			// check, so it must run after InitializeComponent.
			get { return this.EyeshotViewportHost == null ? null : this.EyeshotViewportHost.singleViewportLayout1; }
		}

        public RenderingViewModel RenderingViewModel { get; set; }

        public AddItemViewModel AddItemViewModel {get;set;}

        /// <summary>
        /// Each read of these command properties builds a new DelegateCommand, so bindings get a
        /// fresh command object every time they query it.
        /// </summary>
        public System.Windows.Input.ICommand QuitCommand { get { return new DelegateCommand(ExitApplication); } }

        public System.Windows.Input.ICommand DebugCommand { get { return new DelegateCommand(DebugApplication); } }

        public System.Windows.Input.ICommand RecalculateRadiationCommand { get { return new DelegateCommand(RecalculateRadiation); } }

        public System.Windows.Input.ICommand ToggleProjectionCommand { get { return new DelegateCommand(ToggleProjection); } }

		private object selectedObject;
		/// <summary>
		/// Bound selection. The setter stores the value, raises PropertyChanged, and then
		/// highlights the object only when a project is open, its AutoHighlightObjects setting is
		/// on, and the object implements IHighlight. A null value still raises the notification but
		/// is never highlighted.
		/// </summary>
		public object SelectedObject
		{
			get { return this.selectedObject; }
			set
			{
				selectedObject = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedObject");
				if (Project.Current != null && Project.Current.ProjectSettings.AutoHighlightObjects
					&& selectedObject is IHighlight) ((IHighlight)selectedObject).Highlight(true, true);
				
			}
		}

		private bool firstLoaded = true;

		/// <summary>
		/// The view models are created before InitializeComponent so they already exist when the
		/// XAML is loaded. Initialize must come after it, because it uses named elements such as
		/// progressBar and the viewport host.
		/// </summary>
		public InfluxUI()
		{
			InFluxUserInterface = this;
            RenderingViewModel = new RenderingViewModel();
            AddItemViewModel = new AddItemViewModel();
			InitializeComponent();
			Initialize(); 
		}

		public void Initialize()
		{
            // Publishes this instance's model as the static current one and gives it the property
            // grid.
            RenderingViewModel.Current = RenderingViewModel;
            RenderingViewModel.PropertyGrid = this.propertyGrid;
			// The progress bar's colour is looked up per product from the product settings.
			this.progressBar.Foreground = new System.Windows.Media.SolidColorBrush(Insight.Common.Utilities.ColorConversion(
				InsightProductSettings.UIAccentColor[InsightAppSetup.ThisProduct]));

			// The same converted silhouette style is applied to the wireframe, shaded and rendered
			// display modes.
			this.EyeshotViewport.SmallSize = CFDAppSetup.Singleton.SmallTriangleSize;
			devDept.Eyeshot.silhouettesDrawingType style = CFDAppSetup.Singleton.ConvertSilhouetteTypes(CFDAppSetup.Singleton.SilhouetteMode);
			this.EyeshotViewport.Wireframe.SilhouettesDrawingMode = style;
			this.EyeshotViewport.Shaded.SilhouettesDrawingMode = style;
			this.EyeshotViewport.Rendered.SilhouettesDrawingMode = style;

			// Loaded can fire more than once; InitOpenGLTextRenderer removes itself after its
			// first run.
			this.Loaded += InitOpenGLTextRenderer;
			this.Loaded += ShowReleaseNotesIfUpdated;
			this.Loaded += AskUserToInstallUpdateIfDownloaded;
			this.KeyUp += influxUI_KeyUp;

			InFlux.ViewModels.AppViewModel.Current.ModeChanged += CurrentApp_ModeChanged;
			InFlux.ViewModels.AppViewModel.Current.ObjectAsserted += new EventHandler(CurrentApp_ObjectAsserted);
            InFlux.ViewModels.AppViewModel.Current.GeometryChanged += new EventHandler(Project_GeometryLoaded);
            InFlux.ViewModels.AppViewModel.Current.OnProjectReset +=new EventHandler(Project_OnProjectReset);
			InFlux.ViewModels.AppViewModel.Current.ProjectLoaded += new EventHandler(Project_OnProjectLoaded);
			InFlux.ViewModels.AppViewModel.Current.CurrentProjectChanged += new EventHandler(Current_CurrentProjectChanged);
			InFlux.ViewModels.AppViewModel.Current.ActiveCanvasChanged += new EventHandler(Current_ActiveCanvasChanged);
			InFlux.ViewModels.AppViewModel.Current.GeometryLoaded += new EventHandler(Current_GeometryLoaded);
            // Requires the application's MainWindow to exist by the time this control is
            // constructed.
            System.Windows.Application.Current.MainWindow.LocationChanged += new EventHandler(MainWindow_LocationChanged);

			this.addInflowUserControl.inflowUC_AddHighPressureLeak.AutoAddPickComplete += InflowUC_AddHighPressureLeak_AutoAddPickComplete;
            this.EyeshotViewport.MouseClick += new System.Windows.Forms.MouseEventHandler(EyeshotViewport_MouseClick);
            this.EyeshotViewport.SetViewport();
		}

        /// <summary>
        /// Keeps the notification window centred on the main window. For example, with main Top 100
        /// and Height 800 the centre is 500, so a notification with ActualHeight 200 gets Top 400.
        /// Left is computed the same way from the widths.
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            if (InsightApp.Current.NotificationWindow != null)
            {
                double top = System.Windows.Application.Current.MainWindow.Top + 0.5 * System.Windows.Application.Current.MainWindow.Height;
                double left = System.Windows.Application.Current.MainWindow.Left + 0.5 * System.Windows.Application.Current.MainWindow.Width;
                InsightApp.Current.NotificationWindow.Top = top - 0.5 * InsightApp.Current.NotificationWindow.ActualHeight;
                InsightApp.Current.NotificationWindow.Left = left - 0.5 * InsightApp.Current.NotificationWindow.ActualWidth;
            }
        }

        void Current_GeometryLoaded(object sender, EventArgs e)
        {
            this.ZoomFit();
        }

		/// <summary>
		/// Acts only while the add-inflow panel is visible, and then reuses the Add button handler
		/// with null event args.
		/// </summary>
		private void InflowUC_AddHighPressureLeak_AutoAddPickComplete(object sender, EventArgs e)
		{
			if (this.addInflowUserControl.IsVisible == true)
			{
				buttonAddItemAdd_Click(sender, null); // this will update the preview & new item and workbook
			}
		}

		private void InvalidateMainViewport(object sender, RoutedEventArgs e)
		{
			Insight.ViewModels.AppViewModel.InvalidateViewport(false);
		}

		#region UI Update Methods

		/// <summary>
		/// Routes the grid refresh through InsightApp.InUIThread instead of calling Update
		/// directly.
		/// </summary>
		public void RefreshPropertyGrid()
		{
			InsightApp.InUIThread(() => { this.propertyGrid.Update(); });
		}

		#endregion UI Update Methods

		#region Vertex Display

		/// <summary>
		/// Showing goes through the project, while hiding clears every vertex in the viewport.
		/// </summary>
		private void ToggleVertices(bool IsVisible)
		{
			if (IsVisible)
			{
				Project.Current.ShowVertices(true);
			}
			else
			{
				ClearVertices();
			}
		}

		#endregion Vertex Display

		private void InitOpenGLTextRenderer(object sender, RoutedEventArgs e)
		{
			// Needs Project.Current to be set by the first Loaded event.
			Project.Current.InitOpenGLText();
			this.Loaded -= InitOpenGLTextRenderer;
		}

		#region Toolbar Event Handlers

		public void ClearVertices()
		{
			this.EyeshotViewport.ClearAllVertices();
		}

		/// <summary>
		/// Each of the four colour-method handlers skips geometry that already uses the target
		/// method, so only items that differ are assigned.
		/// </summary>
		private void SetAllGeometryColorMethodToProjectDefault(object sender, RoutedEventArgs e)
		{
			foreach (Geometry g in Project.Current.Geometry)
			{
				if (g.ColorMethod != GeometryColorMethod.ProjectDefault)
				{
					g.ColorMethod = GeometryColorMethod.ProjectDefault;
				}
			}
		}

		private void SetAllGeometryColorMethodToGeometry(object sender, RoutedEventArgs e)
		{
			foreach (Geometry g in Project.Current.Geometry)
			{
				if (g.ColorMethod != GeometryColorMethod.Geometry)
				{
					g.ColorMethod = GeometryColorMethod.Geometry;
				}
			}
		}

		private void SetAllGeometryColorMethodToLayer(object sender, RoutedEventArgs e)
		{
			foreach (Geometry g in Project.Current.Geometry)
			{
				if (g.ColorMethod != GeometryColorMethod.Layer)
				{
					g.ColorMethod = GeometryColorMethod.Layer;
				}
			}
		}

		private void SetAllGeometryColorMethodToEntity(object sender, RoutedEventArgs e)
		{
			foreach (Geometry g in Project.Current.Geometry)
			{
				if (g.ColorMethod != GeometryColorMethod.Entity)
				{
					g.ColorMethod = GeometryColorMethod.Entity;
				}
			}
		}

		/// <summary>
		/// Resets the geometry project first if its geometry is in the project. It then switches to
		/// the Add Item tab, sets the item type to Geometry through that tab's DataContext, and
		/// selects entry 1 of the geometry control.
		/// </summary>
		private void OpenCreateGeometry(object sender, RoutedEventArgs e)
		{
			if (Project.Current.GeometryProject != null && Project.Current.GeometryProject.Geometry.InProject) Project.Current.GeometryProject.ResetProject();
			this.tabItemAddItem.IsSelected = true;
			(this.tabItemAddItem.DataContext as AddItemViewModel).SelectedItemType = AddItemViewModel.AddItemType.Geometry;
			this.addGeometryUserControl.Select(1);
		}

		/// <summary>
		/// Returns true only for Yes; any other dialog result counts as declining.
		/// </summary>
		private bool CheckRemoveAll(string str)
		{
			MessageBoxResult dr = InsightApp.IssueYesNoWarning("This will remove all " + str + " from the current project.\n\nContinue?", "Remove All warning");
			return dr == MessageBoxResult.Yes;
		}
		#endregion Toolbar Event Handlers

    	/// <summary>
    	/// Opens a new modeless info window on each call.
    	/// </summary>
    	public void ShowProjectInfoWindow()
		{
            var w = new ProjectInfoWindow();
			w.Show();
		}

		#region Commands

		private void ExitApplication(object param)
		{
			InsightApp.Current.Quit();
		}

		/// <summary>
		/// Runs only when the grid's selection is a FireSimulation, and passes null to its
		/// RecalculateRadiation.
		/// </summary>
		private void RecalculateRadiation(object obj)
		{
			if (propertyGrid.SelectedObject is FireSimulation)
			{
				(propertyGrid.SelectedObject as FireSimulation).RecalculateRadiation(null);
			}
		}

		private void DebugApplication(object param)
		{
		}

		#endregion Commands
	}
}
