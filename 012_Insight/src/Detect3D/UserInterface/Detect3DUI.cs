/*
 * Hosts an Eyeshot 3D viewport inside a WPF control and keeps it in step with a property grid, the
 * add-item panels and the shared application view model. The constructor registers the instance as
 * a static singleton and creates the two view models before building the XAML tree. It then calls
 * Initialize, which applies viewport settings and subscribes to application events. Those events
 * reset panels, zoom to fit or re-show the active canvas when the project, geometry or canvas
 * changes. Three one-shot Loaded handlers set up text rendering and show update prompts. Preview
 * requests put validated, not-yet-added items into the viewport's preview layer, and turning
 * preview off empties that layer.
 */
namespace Detect3D.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Eyeshot.Labels;
    using devDept.Geometry;
    using Insight;
    using Insight.CreateGeometry;
    using Insight.Common;
    using Insight.Common.Interfaces;
    using Insight.ViewModels;
    using System.Windows.Controls;
    using Xceed.Wpf.Toolkit;
    using Insight.UserInterface;
    using Detect3D.AutoUpdating;
    using Detect3D.ViewModels;
    using AppViewModel = Detect3D.ViewModels.AppViewModel;
    using System.ServiceModel;
    using System.Windows.Forms.Integration;
    using System.Windows.Forms;

    public partial class Detect3DUI : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Singleton + INotifyPropertyChanged Members & Constructor

        /// <summary>
        /// Static handle to the last constructed instance, assigned first thing in the constructor,
        /// so code holding no reference to the control can still reach it.
        /// </summary>
        public static Detect3DUI Detect3DUserInterface { get; set; }

        /// <summary>
        /// Gives the viewport inside the hosted layout, or null while the host field is unassigned.
        /// Initialize uses it without a null check, which is why the constructor runs
        /// InitializeComponent before Initialize.
        /// </summary>
        public Detect3DViewport EyeshotViewport
        {
            get
            {
                if ( EyeshotViewportHost != null )
                {
                    return EyeshotViewportHost.singleViewportLayout1;
                }
                else
                {
                    return null;
                }
            }
        }

        public RenderingViewModel RenderingViewModel { get; set; }

        public AddItemViewModel AddItemViewModel { get; set; }

        /// <summary>
        /// Each read builds a new DelegateCommand around the method, so the command keeps no state
        /// between reads; the other command properties below work the same way.
        /// </summary>
        public ICommand QuitCommand
        {
            get
            {
                return new DelegateCommand( ExitApplication );
            }
        }

        public ICommand AddSubZoneCommand
        {
            get
            {
                return new DelegateCommand( SelectAddItemSubZone );
            }
        }

        public ICommand AddNullZoneCommand
        {
            get
            {
                return new DelegateCommand( SelectAddItemNullZone );
            }
        }


        public ICommand ToggleProjectionCommand
        {
            get
            {
                return new DelegateCommand( ToggleProjection );
            }
        }

        public List<Point3D> Vertices { get; set; }

        private List<Entity> previewCompassEntities = new List<Entity>();

        private bool firstLoaded = true;

        /// <summary>
        /// The view models are created before InitializeComponent because their properties raise no
        /// change notification. A XAML binding that resolved while they were still null would never
        /// update.
        /// </summary>
        public Detect3DUI()
        {
            Detect3DUI.Detect3DUserInterface = this;          

            this.RenderingViewModel  = new RenderingViewModel();
            this.AddItemViewModel    = new AddItemViewModel();

            InitializeComponent();

            Initialize();
        }

        internal void Initialize()
        {
            // Publishing the view model as RenderingViewModel.Current and handing it the grid lets
            // code that has no reference to this control push objects into the property grid.
            RenderingViewModel.Current            = this.RenderingViewModel;
            this.RenderingViewModel.PropertyGrid  = this.propertyGrid;

            this.EyeshotViewport.Invalidate();

            // Display settings come from the persisted app setup, so the viewport opens with the
            // user's last small-triangle size and silhouette mode.
            this.EyeshotViewport.SmallSize = Detect3DAppSetup.Singleton.SmallTriangleSize;

            // One converted silhouette value is shared by the wireframe, shaded and rendered
            // modes, so switching display mode keeps the same silhouette style.
            var silType = Detect3DAppSetup.Singleton.ConvertSilhouetteTypes( Detect3DAppSetup.Singleton.SilhouetteMode );

            this.EyeshotViewport.Wireframe.SilhouettesDrawingMode = silType;
            this.EyeshotViewport.Shaded.SilhouettesDrawingMode    = silType;
            this.EyeshotViewport.Rendered.SilhouettesDrawingMode  = silType;
            this.EyeshotViewport.Invalidate();

            // Loaded handlers run in subscription order: text renderer, then release notes, then
            // the update prompt. Each handler unsubscribes itself, so a later Loaded (WPF raises
            // it again when the control re-enters the visual tree) does not repeat them.
            this.Loaded += InitOpenGLTextRenderer;
            this.Loaded += ShowReleaseNotesIfUpdated;
            this.Loaded += AskUserToInstallUpdateIfDownloaded;
            this.KeyUp  += MainWindow_KeyUp;

            // Handlers on the shared AppViewModel.Current tie this control to the project
            // lifecycle: a project change or reset clears the panels, and a geometry load zooms to
            // fit.
            AppViewModel.Current.ModeChanged        += CurrentApp_ModeChanged;
            AppViewModel.Current.ObjectAsserted     += CurrentApp_ObjectAsserted;
            AppViewModel.Current.GeometryChanged    += Project_GeometryLoaded;
            AppViewModel.Current.OnProjectReset     += Project_OnProjectReset;
            AppViewModel.current.ProjectLoaded      += Project_ProjectLoaded;

            AppViewModel.Current.AzimuthSystemChanged += Current_AzimuthSystemChanged;

            AppViewModel.Current.CurrentProjectChanged += Current_CurrentProjectChanged;
            AppViewModel.Current.ActiveCanvasChanged   += Current_ActiveCanvasChanged;

            AppViewModel.Current.GeometryLoaded += Current_GeometryLoaded;

            // The viewport is a Windows Forms control, so the click arrives with WinForms
            // MouseEventArgs. A right click opens the WPF context menu defined for it.
            this.EyeshotViewport.MouseClick += EyeshotViewport_MouseClick;

            // Called last, once display settings and event handlers are in place.
            this.EyeshotViewport.SetViewport();
        }

        private void Current_GeometryLoaded( object sender, EventArgs e )
        {
            // Frames the whole model after new geometry arrives, so it is not left off screen or
            // tiny.
            ZoomFit();
        }

        private void EyeshotViewport_MouseClick( object sender, System.Windows.Forms.MouseEventArgs e )
        {
            if ( e.Button == System.Windows.Forms.MouseButtons.Right )
            {
                this.EyeshotContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Acts only when a canvas is active and the create-geometry panel is actually on screen.
        /// In every other state a canvas change leaves the viewport untouched.
        /// </summary>
        private void Current_ActiveCanvasChanged( object sender, EventArgs e )
        {
            if ( Project.Current.GeometryProject.ActiveCanvas != null && this.addGeometryUserControl != null && CreateGeometryUserControlIsActive() )
            {
                Insight.CreateGeometry.Canvas.ShowOnly( Project.Current.GeometryProject.ActiveCanvas );
            }
        }

        /// <summary>
        /// WPF IsVisible is false when the panel or any ancestor, such as an unselected tab, is
        /// hidden. The panel's own CreateVisibilityBinding must also be Visible for this to return
        /// true.
        /// </summary>
        internal bool CreateGeometryUserControlIsActive()
        {
            return this.addGeometryUserControl != null && this.addGeometryUserControl.IsVisible && this.addGeometryUserControl.CreateVisibilityBinding == Visibility.Visible;
        }

        private void Current_AzimuthSystemChanged( object sender, EventArgs e )
        {            
            // Forwards the change to the flame detector being edited in the add panel, so its
            // displayed azimuth follows the new system.
            this.addFlameDetectorUserControl.FlameDetector.CheckDisplayAzimuthSync();
        }

        private void Current_CurrentProjectChanged( object sender, EventArgs e )
        {
            this.ResetUserControls();
        }

        private void Project_OnProjectReset( object sender, EventArgs e )
        {
            // A reset also returns to the project items tab and clears every viewport label. That
            // includes preview labels added through Labels.AddRange, which emptying the preview
            // layer does not remove.
            this.ResetUserControls();
            this.tabItemProjectItems.IsSelected = true;
            this.EyeshotViewport.Labels.Clear();
        }

        /// <summary>
        /// Has the routed-event signature so it can be attached from XAML, where a control change
        /// only needs the viewport redrawn.
        /// </summary>
        private void InvalidateMainViewport( object sender, RoutedEventArgs e )
        {
            this.EyeshotViewport.Invalidate();
        }

        internal void RefreshPropertyGrid()
        {
            // Marshals the update through InsightApp.InUIThread because WPF controls may only be
            // touched on their dispatcher thread.
            InsightApp.InUIThread( () =>
            {
                this.propertyGrid.Update();
            } );
        }

        /// <summary>
        /// True asks the project to draw the vertices; false clears them through ClearVertices.
        /// </summary>
        private void ToggleVertices( bool IsVisible )
        {
            if (IsVisible)
            {
                Project.Current.ShowVertices( true );
            }
            else
            {
                ClearVertices();
            }
        }

        private void InitOpenGLTextRenderer( object sender, RoutedEventArgs e )
        {
            // The OpenGL text setup is deferred to Loaded; the handler then detaches itself so it
            // runs once.
            Project.Current.InitOpenGLText();
            this.Loaded -= InitOpenGLTextRenderer;
        }

        private void AskUserToInstallUpdateIfDownloaded( object sender, RoutedEventArgs e )
        {
            // The dialog is modal, so the rest of the Loaded chain waits until the user closes it.
            if (Detect3DAppSetup.Singleton.UpdateAvailable)
            {
                UpdateNotification updateDialog = new UpdateNotification( Detect3DAppSetup.Singleton.NextUpdateVersion );
                updateDialog.ShowDialog();
            }

            this.Loaded -= AskUserToInstallUpdateIfDownloaded;
        }

        private void ShowReleaseNotesIfUpdated(object sender, RoutedEventArgs e)
        {
            // Release notes appear only when the updater already reports up to date and the setup
            // flags a freshly installed update. Clearing the flag makes them show once. In every
            // other case, the decision is handed to FinishedCheckForUpdates and waits for the
            // update check to finish.
            if (Updater.Singleton.IsUpToDate == true && Detect3DAppSetup.Singleton.HasInstalledUpdate)
            {
                var releaseNotesWindow = new ReleaseNotesWindow(true);
                releaseNotesWindow.Show();
                Detect3DAppSetup.Singleton.HasInstalledUpdate = false;
            }
            else
            {
                Updater.Singleton.FinishedCheckForUpdates += Updater_FinishedCheckForUpdates;
            }

            this.Loaded -= ShowReleaseNotesIfUpdated;
        }

        /// <summary>
        /// With on true, the object is deep-cloned, so EditItem and the preview act on a copy.
        /// Reassigning the parameter leaves the caller's reference pointing at the stored original.
        /// The clone is marked not visible before Preview is called, and the result reports whether
        /// the edit succeeded. With on false, the preview layer is emptied, the viewport redrawn
        /// and true returned.
        /// </summary>
        private bool ShowEditPreview( IAnalysisObject editObject, bool on )
        {
            if ( on )
            {
                editObject = Utilities.DeepClone( editObject );
                bool editSucceded = EditItem( editObject, true );
                if ( editSucceded )
                {
                    if ( editObject.Visible )
                    {
                        editObject.Visible = false;
                    }
                    
                    editObject.Preview();
                }
                return editSucceded;
            }
            else
            {
                this.EyeshotViewport.Layers.Empty( this.EyeshotViewport.PreviewLayer.Name );
                this.EyeshotViewport.Invalidate();
                return true;
            }
        }

        /// <summary>
        /// With on true, the current item of the chosen type is validated and previewed; an item
        /// that fails validation is silently not shown. With on false, that type's preview labels
        /// are hidden and the preview layer is emptied. Both paths end with a redraw unless the
        /// contour case returns early.
        /// </summary>
        internal void ShowPreview( bool on, AddItemViewModel.AddItemType item )
        {
            if ( on )
            {
                switch ( item )
                {
                    case AddItemViewModel.AddItemType.Location:
                        List<Entity> entitiesToPreview = new List<Entity>();
                        List<LeaderAndText> labelsToPreview = new List<LeaderAndText>();

                        List<Location> locations;

                        // In single mode the one selected point is wrapped in a one-item list, so
                        // the same loop serves both modes. Example: three selected locations, one
                        // of them invalid, give entities and labels for the other two.
                        if ( !this.addLocationUserControl.InSingleMode )
                        {
                            locations = this.addLocationUserControl.SelectedLocations;
                        }
                        else
                        {
                            locations = new List<Location>( 1 ) { this.addLocationUserControl.SelectedPoint };
                        }

                        foreach ( var location in locations )
                        {
                            if ( Insight.Validation.Validate( location ) == true )
                            {
                                entitiesToPreview.AddRange( location.GetPreviewEntities() );
                                // Labels are anchored at the location point and collected
                                // separately, because they go into the viewport's Labels
                                // collection rather than the preview layer.
                                location.PreviewLabel.AnchorPoint = location.LocationPoint;
                                location.PreviewLabel.Visible     = true;
                                labelsToPreview.Add( location.PreviewLabel );
                            }
                        }

                        this.EyeshotViewport.AddRemoveEntitiesSync( entitiesToPreview, this.EyeshotViewport.PreviewLayer, true, false );
                        this.EyeshotViewport.Labels.AddRange( labelsToPreview );

                        break;

                    case AddItemViewModel.AddItemType.Zone:
                        if ( Insight.Validation.Validate( this.addFireAndGasZoneUserControl.Zone ) == true )
                        {
                            this.addFireAndGasZoneUserControl.Zone.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.Subzone:
                        if ( Insight.Validation.Validate( this.addSubzoneUserControl.SubZone ) == true )
                        {
                            this.addSubzoneUserControl.SubZone.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.Nullzone:
                        if ( Insight.Validation.Validate( this.addNullzoneUserControl.NullZone ) == true )
                        {
                            this.addNullzoneUserControl.NullZone.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.FlameDetector:
                        if ( Insight.Validation.Validate( this.addFlameDetectorUserControl.FlameDetector ) == true )
                        {
                            this.addFlameDetectorUserControl.FlameDetector.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.FlameDetectorModel:
                        if ( Insight.Validation.Validate( this.addFlameDetectorModelUserControl.FlameDetectorModel ) == true )
                        {
                            this.addFlameDetectorModelUserControl.FlameDetectorModel.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.PointGasDetector:
                        if ( Insight.Validation.Validate( this.addPointGasDetectorUserControl.PointGasDetector ) == true )
                        {
                            this.addPointGasDetectorUserControl.PointGasDetector.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.AcousticLeakDetector:
                        if ( Insight.Validation.Validate( this.addAcousticLeakDetectorUserControl.AcousticDetector ) == true)
                        {
                            this.addAcousticLeakDetectorUserControl.AcousticDetector.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.LineGasDetector:
                        if ( Insight.Validation.Validate( this.addLineGasDetectorUserControl.LineGasDetector ) == true)
                        {
                            this.addLineGasDetectorUserControl.LineGasDetector.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.Contour:
                        if ( Insight.Validation.Validate( this.addContourUserControl.Contour ) == true )
                        {
                            // A contour preview needs a selected zone whose coverage is current,
                            // and whose base zone is current too. Example: CommonZone up to date
                            // but BaseZone not gives the second message. Each refusal unticks the
                            // preview checkbox and returns, which also skips the redraw at the end
                            // of the method.
                            if ( this.addContourUserControl.Contour.CommonZone == null )
                            {
                                InsightApp.IssueInfo( "A zone has not been selected for this contour. Please select one from the drop-down box.", "Contour Preview" );
                                this.checkBoxAddItemPreview.IsChecked = false;
                                return;
                            }

                            if ( !this.addContourUserControl.Contour.CommonZone.IsUpToDate || !this.addContourUserControl.Contour.CommonZone.BaseZone.IsUpToDate )
                            {
                                InsightApp.IssueInfo( "The contour cannot be previewed as the selected zone's coverage data is not up to date.", "Contour Preview" );
                                this.checkBoxAddItemPreview.IsChecked = false;
                                return;
                            }

                            this.addContourUserControl.Contour.Preview();
                            // Reaching this line means the zone check passed, so the contour is
                            // marked up to date from the zone's current state.
                            this.addContourUserControl.Contour.IsUpToDate = this.addContourUserControl.Contour.CommonZone.IsUpToDate;
                        }
                        break;

                    case AddItemViewModel.AddItemType.Isovolume:
                        if ( Insight.Validation.Validate( this.addIsovolumeUserControl.Isovolume ) == true )
                        {
                            this.addIsovolumeUserControl.Isovolume.Preview();
                        }
                        break;

                    case AddItemViewModel.AddItemType.Target:
                        if ( Insight.Validation.Validate( this.addTargetUserControl.Target ) == true )
                        {
                            this.addTargetUserControl.Target.Preview();
                        }
                        break;

                    // Types with no case here, such as risk grades or groups, preview nothing but
                    // still cause a redraw.
                    default:
                        break;
                }
            }
            else
            {
                // Preview labels live outside the preview layer, so each type's label is hidden
                // here explicitly. Types without a case, such as flame detector models and
                // isovolumes, rely only on the layer being emptied afterwards.
                switch ( item )
                {
                    case AddItemViewModel.AddItemType.Location:
                        if ( this.addLocationUserControl != null )
                        {
                            if ( this.addLocationUserControl.SelectedLocations != null )
                            {
                                this.addLocationUserControl.SelectedLocations.ForEach( l => l.PreviewLabel.Visible = false );
                            }
                            if ( this.addLocationUserControl.SelectedPoint != null )
                            {
                                this.addLocationUserControl.SelectedPoint.PreviewLabel.Visible = false;
                            }
                        }
                        break;

                    case AddItemViewModel.AddItemType.Zone:
                        if ( this.addFireAndGasZoneUserControl.Zone != null && this.addFireAndGasZoneUserControl.Zone.PreviewLabel != null )
                        {
                            this.addFireAndGasZoneUserControl.Zone.PreviewLabel.Visible = false;
                        }
                        break;

                    case AddItemViewModel.AddItemType.Subzone:
                        if ( this.addSubzoneUserControl.SubZone != null && this.addSubzoneUserControl.SubZone.PreviewLabel != null )
                        {
                            this.addSubzoneUserControl.SubZone.PreviewLabel.Visible = false;
                        }
                        break;

                    case AddItemViewModel.AddItemType.Nullzone:
                        if ( this.addNullzoneUserControl.NullZone != null && this.addNullzoneUserControl.NullZone.PreviewLabel != null )
                        {
                            this.addNullzoneUserControl.NullZone.PreviewLabel.Visible = false;
                        }
                        break;

                    case AddItemViewModel.AddItemType.FlameDetector:
                        if ( this.addFlameDetectorUserControl.FlameDetector != null )
                        {
                            this.addFlameDetectorUserControl.FlameDetector.PreviewLabel.Visible = false;
                        }
                        break;

                    case AddItemViewModel.AddItemType.PointGasDetector:
                        if ( this.addPointGasDetectorUserControl.PointGasDetector != null )
                        {
                            this.addPointGasDetectorUserControl.PointGasDetector.PreviewLabel.Visible = false;
                        }
                        break;

                    case AddItemViewModel.AddItemType.AcousticLeakDetector:
                        if ( this.addAcousticLeakDetectorUserControl.AcousticDetector != null )
                        {
                            this.addAcousticLeakDetectorUserControl.AcousticDetector.PreviewLabel.Visible = false;
                        }
                        break;

                    case AddItemViewModel.AddItemType.LineGasDetector:
                        if ( this.addLineGasDetectorUserControl != null )
                        {
                            this.addLineGasDetectorUserControl.LineGasDetector.PreviewLabel.Visible = false;
                        }
                        break;

                    case AddItemViewModel.AddItemType.Contour:
                        if ( this.addContourUserControl.Contour != null && this.addContourUserControl.Contour.PreviewLabel != null )
                        {
                            this.addContourUserControl.Contour.PreviewLabel.Visible = false;
                        }
                        break;

                    case AddItemViewModel.AddItemType.Target:
                        if ( this.addTargetUserControl.Target != null )
                        {
                            this.addTargetUserControl.Target.PreviewLabel.Visible = false;
                        }
                        break;

                    default:
                        break;
                }

                // Emptied by layer name, which removes every preview entity whatever item type
                // added it.
                this.EyeshotViewport.Layers.Empty( this.EyeshotViewport.PreviewLayer.Name );
            }

            this.EyeshotViewport.Invalidate();
        }

        internal void ReassertItemInPropertyGrid( object obj )
        {
            InsightApp.InUIThread( () =>
            {
                // Runs only when obj is the object currently shown; the comparison on object is
                // reference equality. Setting SelectedObject to null and back makes the grid
                // rebuild from the object's current property values.
                if ( this.propertyGrid.SelectedObject == obj )
                {
                    this.propertyGrid.SelectedObject = null;
                    this.propertyGrid.SelectedObject = obj;
                }
            } );
        }

        /// <summary>
        /// The add-item tab is selected first, then the combo box is set to the item type. The
        /// helpers below differ only in the AddItemType value they select.
        /// </summary>
        private void SelectAddItemLocation()
        {
            tabItemAddItem.IsSelected      = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Location;
        }

        private void SelectAddItemRiskGrades()
        {
            tabItemAddItem.IsSelected        = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.RiskGrade;
        }

        private void SelectAddItemGroup()
        {
            tabItemAddItem.IsSelected        = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Group;
        }

        private void SelectAddItemZone()
        {
            tabItemAddItem.IsSelected        = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.Zone;
        }

        #endregion Singleton + INotifyPropertyChanged Members & Constructor
    }
}
