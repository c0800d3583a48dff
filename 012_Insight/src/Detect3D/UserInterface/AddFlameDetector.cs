/*
 * Runs the panel for placing a new flame detector. The detector being edited lives in LayoutRoot's
 * DataContext, and CreateNewDataContext replaces it with a fresh one that carries over the
 * previous model and an incremented name and takes its ray settings from the project. A surface
 * pick sets azimuth and declination from the picked triangle's normal, and can then step the
 * detector forward by Increment. Stepping refreshes the viewport preview when the add-item tab is
 * showing and preview is enabled. Focusing the azimuth or declination box adds compass guide
 * entities to the preview layer, and losing focus removes them; flags record whether they were
 * added.
 */
namespace Detect3D.UserInterface {
    using Detect3D.FireMapping;
    using Project = Detect3D.Project;
    using Insight;
    using Insight.Common;
    using Insight.Maths;
    using Insight.UserInterface;
    using Insight.ViewModels;
    using devDept.Eyeshot.Entities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddFlameDetector
    /// </summary>
    public partial class AddFlameDetector : UserControl, INotifyPropertyChanged {

        #region Variables and Properties

        /// <summary>
        /// Reads LayoutRoot's DataContext, so it is null while the context is cleared or holds
        /// another type. The handlers below guard against that null.
        /// </summary>
        public FlameDetector FlameDetector { get { return LayoutRoot.DataContext as FlameDetector; } }

        /// <summary>
        /// The model passed from the outgoing detector to the next new one. Reset clears it so the
        /// next detector keeps its constructor's model.
        /// </summary>
        private FlameDetectorModel LastUsedModel;

        /// <summary>
        /// When true, a successful surface pick steps the detector forward by Increment straight
        /// after its angles are set.
        /// </summary>
        bool autoNudge = true;

        public bool AutoNudge {
            get { return autoNudge; }
            set {
                autoNudge = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AutoNudge");
            }
        }

        /// <summary>
        /// Step distance used by the back and forward buttons and by auto-nudge; it starts at 0.2.
        /// </summary>
        LengthPoint increment = new LengthPoint( 0.2 );

        public LengthPoint Increment {
            get { return increment; }
            set {
                increment = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Increment");
            }
        }

        /// <summary>
        /// Builds a new dictionary on every read. It maps display labels to resolutions in degrees.
        /// </summary>
        public static Dictionary<string, double> ResolutionOptions {
            get { return DefaultResolutionOptions(); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// CreateNewDataContext reads Project.Current and the viewport, so it is skipped in the
        /// designer.
        /// </summary>
        public AddFlameDetector() {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this)) {
                CreateNewDataContext();
            }
        }

        #region Defaults

        /// <summary>
        /// This method contains the default resolution combo box options for Flame Detectors.
        /// </summary>
        private static Dictionary<string, double> DefaultResolutionOptions() {
            // Keys are the labels shown in the combo box; values are resolutions in degrees, from
            // 2 down to 0.25.
            var options = new Dictionary<string, double>();
            options.Add( "Coarse (2°)", 2 );
            options.Add( "Medium (1°)", 1 );
            options.Add( "Fine (0.5°)", 0.5 );
            options.Add( "Very Fine (0.25°)", 0.25 );
            return options;
        }

        /// <summary>
        /// Returns all values to default values
        /// </summary>
        internal void Reset() {
            // Clearing the context first makes FlameDetector null. CreateNewDataContext then
            // removes no labels and carries no model or name over. With LastUsedModel also null,
            // the new detector keeps its constructor defaults.
            LayoutRoot.DataContext = null;
            LastUsedModel = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext() {
            var lastUsedName = "";
            // The outgoing detector's labels are taken off the viewport before it is dropped, and
            // its model and name are kept for the replacement.
            if( FlameDetector != null ) {
                AppViewModel.Viewport.RemoveLabel(FlameDetector.DetectorLabel, false);
                AppViewModel.Viewport.RemoveLabel(FlameDetector.PreviewLabel, false);
                LastUsedModel = FlameDetector.Model;
                lastUsedName = FlameDetector.Name;
            }
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new FlameDetector(false);

            // Only a name ending in digits is passed to AutoIncrementNumberedString. The result
            // replaces the new detector's default name only when it differs from the old name;
            // otherwise the constructor's name stays.
            if( Utilities.StringHasNumbersAtEnd(lastUsedName)) {
                string newName = Utilities.AutoIncrementNumberedString(lastUsedName);
                if (newName != lastUsedName) {
                    FlameDetector.Name = newName;
                }
            }
            // Azimuth restarts at 0 for every new detector, while the model is carried over.
            // Resolution and refinements come from project settings, so defaults saved by
            // buttonDefaultRayOptions_Click apply to every later detector.
            FlameDetector.DisplayAzimuthInDegrees = 0;
            if (LastUsedModel != null) {
                FlameDetector.Model = LastUsedModel;
            }
            FlameDetector.DisplayResolutionInDegrees = Project.Current.ProjectSettings.ResolutionInDegrees;
            FlameDetector.NumRefinements = Project.Current.ProjectSettings.NumRefinements;
            // Raised through this control's PropertyChanged with the detector as sender, after the
            // model may have been replaced.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, FlameDetector, "Model");
            FlameDetector.IsBlocked = false;
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, FlameDetector, "IsBlocked");
        }

        /// <summary>
        /// Raises Model again whenever the panel is shown or hidden, so bindings to the model
        /// refresh.
        /// </summary>
        private void FlameDetectorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, FlameDetector, "Model");
        }
        #endregion

        private void buttonDefaultRayOptions_Click(object sender, RoutedEventArgs e) {
            // The detector holds its resolution in radians. It is converted to degrees and rounded
            // to two places before it becomes the project default, so 0.25° is stored as 0.25.
            Project.Current.ProjectSettings.ResolutionInDegrees = Math.Round(Utilities.rad2deg(FlameDetector.Resolution), 2);
            Project.Current.ProjectSettings.NumRefinements = FlameDetector.NumRefinements;
            InsightApp.NewPunchyNotificationWindow("Defaults Changed",
                "The default resolution for flame detectors is now " + Utilities.StringFormat(Project.Current.ProjectSettings.ResolutionInDegrees, 2, false) + "° with " + Project.Current.ProjectSettings.NumRefinements + " adaptive refinements");
        }

        private void AzimuthNumTextBox_GotFocus(object sender, RoutedEventArgs e) {
            // IsChecked is nullable, so an indeterminate checkbox counts as unchecked. The flag
            // records whether entities were added, so the matching LostFocus removes only what
            // this handler put on the preview layer.
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true) {
                azCompassVisible = true;
                azCompassEntities = FlameDetector.GenerateAzimuthCompassEntities(System.Drawing.Color.Black);
                AppViewModel.Viewport.AddRemoveEntities(azCompassEntities, AppViewModel.Viewport.PreviewLayer, true, true);
            } else {
                azCompassVisible = false;
            }
        }

        private void AzimuthNumTextBox_LostFocus(object sender, RoutedEventArgs e) {
            if (azCompassVisible) {
                AppViewModel.Viewport.AddRemoveEntities(azCompassEntities, AppViewModel.Viewport.PreviewLayer, false, true);
                azCompassVisible = false; ;
            }
        }

        /// <summary>
        /// Same pattern as the azimuth box, using the declination compass and its own flag and
        /// entity list.
        /// </summary>
        private void DeclinationNumTextBox_GotFocus(object sender, RoutedEventArgs e) {
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true) {
                decCompassVisible = true;
                decCompassEntities = FlameDetector.GenerateDeclinationCompassEntities(System.Drawing.Color.Black);
                AppViewModel.Viewport.AddRemoveEntities(decCompassEntities,AppViewModel.Viewport.PreviewLayer, true, true);
            } else {
                decCompassVisible = false;
            }
        }

        private void DeclinationNumTextBox_LostFocus(object sender, RoutedEventArgs e) {
            if (decCompassVisible) {
                AppViewModel.Viewport.AddRemoveEntities(decCompassEntities, AppViewModel.Viewport.PreviewLayer, false, true);
                decCompassVisible = false;
            }
        }

        /// <summary>
        /// Each flag and entity list is set together on GotFocus, and the list is kept until
        /// LostFocus removes it from the preview layer.
        /// </summary>
        bool azCompassVisible;
        bool decCompassVisible;
        List<Entity> azCompassEntities;
        List<Entity> decCompassEntities;

        private void buttonShowCalculator_Click( object sender, RoutedEventArgs e ) {
            FlameDetectorAimingWindow calcWindow;
            // The calculator opens at the current detector's origin when there is a detector, and
            // with its parameterless constructor otherwise.
            if( FlameDetector != null ) {
                calcWindow = new FlameDetectorAimingWindow( FlameDetector.Origin );
            } else {
                calcWindow = new FlameDetectorAimingWindow();
            }
            calcWindow.Show();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void buttonStepBack_Click( object sender, RoutedEventArgs e ) {
            StepDetector( false );
        }

        private void buttonStepForward_Click( object sender, RoutedEventArgs e ) {
            StepDetector( true );
        }

        /// <summary>
        /// Does nothing when there is no detector or no increment. Stepping back nudges by the
        /// negated increment, so an increment of 0.2 moves by -0.2.
        /// </summary>
        private void StepDetector( bool forwards ) {
            if( FlameDetector == null || Increment == null )
                return;

            FlameDetector.Nudge( forwards ? Increment.Value : -Increment.Value );
            UpdatePreview();
        }

        private void UpdatePreview() {
            //Only update if Flame Detector tab
            if (Detect3DUI.Detect3DUserInterface.tabControlMain.SelectedItem as TabItem == Detect3DUI.Detect3DUserInterface.tabItemAddItem && Visibility == Visibility.Visible) {
                if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true) {
                    //This means ghosting is being used. Update the preview
                    Detect3DUI.Detect3DUserInterface.buttonUpdatePreview_Click(null, new RoutedEventArgs());
                }
            }
        }

        [SuppressMessage( "Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "<Pending>" )]
        [SuppressMessage( "Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "<Pending>" )]
        private void openDatabaseButton_Click( object sender, RoutedEventArgs e ) {
            // Each click opens a new non-modal window with its own ModelSelected subscription; the
            // chosen model arrives through databaseWindow_ModelSelected.
            var databaseWindow = new TabularModelDatabase( true );
            databaseWindow.ModelSelected += databaseWindow_ModelSelected;
            databaseWindow.Show();
        }

        private void SelectLocationGroup_PickToolComplete( object sender, EventArgs e ) {
            // The sender is used as a CoordinateInputGroup. Angles are set only when the picked
            // entity is an InsightTriangle and at least one point was picked.
            var pickTool = ( sender as CoordinateInputGroup ).pickTool;
            var triangle = pickTool.PickedEntity as InsightTriangle;
            if( triangle != null && pickTool.Points.Count > 0 ) {
                // Normal to triangle - if not pointing towards camera, flip it (don't want to modify the original!)
                var normal = triangle.GetNormal( true );
                // The vector runs from the camera location to its target, so a positive dot
                // product means the normal faces away from the viewer.
                var towardCamera = new devDept.Geometry.Vector3D( AppViewModel.Viewport.Camera.Location, AppViewModel.Viewport.Camera.Target );
                if( devDept.Geometry.Vector3D.Dot( normal, towardCamera ) > 0 ) normal.Reverse();

                var vertex = pickTool.StartPoint;
                if( vertex != null && normal != null && normal.Length > 0 ) {
                    double azimuth, declination;
                    // Angles are measured in radians from the picked start point toward the point
                    // one normal length away from it.
                    Utilities.GetAnglesFromTwoPoints( vertex, vertex + normal, out azimuth, out declination );

                    // Round to a more reasonable accuracy than 0.000001rad
                    var roundAngleDegrees = 5.0;
                    // Both angles are converted to degrees and rounded with a 5° step; azimuth is
                    // then wrapped into a single positive cycle.
                    azimuth = Utilities.RoundSpecific( Utilities.rad2deg( azimuth ), roundAngleDegrees );
                    declination = Utilities.RoundSpecific( Utilities.rad2deg( declination ), roundAngleDegrees );

                    azimuth = Utilities.LimitAngleToPositiveSingleCycle(azimuth);
                    // A normal pointing upward has its declination clamped to 0 before it is
                    // wrapped.
                    if (declination < 0) {
                        declination = 0;
                    }
                    declination = Utilities.LimitAngleToPositiveSingleCycle(declination);

                    // The display properties take degrees. If AutoNudge is on, the detector then
                    // steps forward, which also refreshes the preview.
                    FlameDetector.DisplayAzimuthInDegrees = azimuth;
                    FlameDetector.DisplayDeclinationInDegrees = declination;
                    if( AutoNudge ) {
                        StepDetector( true );
                    }
                }
            }
        }

        private void databaseWindow_ModelSelected( object sender, SelectedModelArgs e ) {
            // Assigns the chosen model, marks it selected for the session, refreshes the project's
            // combined model database and raises Model so bindings update.
            if( FlameDetector != null && e.SelectedModel != null ) {
                FlameDetector.Model = e.SelectedModel;
                e.SelectedModel.IsSelectedInSession = true;
                Project.Current.FireProject.RefreshCombinedModelDatabase();
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, FlameDetector, "Model" );
            }
        }

        #endregion

        
    }
}
