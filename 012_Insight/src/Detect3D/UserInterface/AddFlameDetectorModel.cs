/*
 * Edits a new flame detector model with the control as its own DataContext, exposing the model
 * being edited and an optional template. Choosing a model from the database window assigns it as
 * TemplateModel. That rebuilds the edited model from the template but keeps the manufacturer,
 * model name and description already entered. CreateNewDataContext and Reset start from the
 * project's default model with both limiter angles at 10°.
 */
namespace Detect3D.UserInterface {
    using Detect3D.FireMapping;
    using Project = Detect3D.Project;
    using Insight;
    using Insight.Common;
    using Insight.ViewModels;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddFlameDetectorModel
    /// </summary>
    public partial class AddFlameDetectorModel : UserControl, INotifyPropertyChanged {

        #region Variables and Properties
        /// <summary>
        /// The model being edited. Code replaces it with a new instance rather than editing it, so
        /// every replacement raises a change through the setter.
        /// </summary>
        FlameDetectorModel flameDetectorModel;

        public FlameDetectorModel FlameDetectorModel {
            get { return flameDetectorModel; }
            set {
                flameDetectorModel = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlameDetectorModel");
            }
        }

        FlameDetectorModel templateModel;

        /// <summary>
        /// The setter raises the change first and calls SetTemplate only for a non-null value.
        /// Setting null, as Reset and CreateNewDataContext do, just clears the template.
        /// </summary>
        public FlameDetectorModel TemplateModel {
            get { return templateModel; }
            set {
                templateModel = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TemplateModel");
                if (templateModel != null) {
                    SetTemplate();
                }
            }
        }
        #endregion

        #region Constructors

        public AddFlameDetectorModel() {
            InitializeComponent();
            // Binding to itself lets the XAML reach FlameDetectorModel and TemplateModel directly.
            this.DataContext = this;
            if (!DesignerProperties.GetIsInDesignMode(this)) {
                CreateNewDataContext();
            }
        }

        #region Methods
        /// <summary>
        /// Returns all values to default values
        /// </summary>
        internal void Reset() {
            TemplateModel = null;
            CreateNewDataContext();
        }

        public void CreateNewDataContext() {
            // A new model is built from the project default, with limiter azimuth and elevation of
            // 10°, stored in radians.
            FlameDetectorModel = new FlameDetectorModel(Project.Current.ProjectSettings.DefaultFlameDetectorModel 
                ) { LimiterAzimuthAngle = Utilities.deg2rad(10), LimiterElevationAngle = Utilities.deg2rad(10) };
            TemplateModel = null;

        }

        private void SetTemplate() {
            // Runs only while the control's Template property is non-null.
            if (Template != null) {
                // The identity fields are saved before the model is replaced, so copying from the
                // template does not overwrite what the user typed.
                string oldMfgr = FlameDetectorModel.Manufacturer;
                string oldModel = FlameDetectorModel.Model;
                string oldDescription = FlameDetectorModel.Description;
                if (TemplateModel == null) {
                    FlameDetectorModel = new FlameDetectorModel(Project.Current.ProjectSettings.DefaultFlameDetectorModel) {LimiterAzimuthAngle = Utilities.deg2rad(10), LimiterElevationAngle = Utilities.deg2rad(10) };
                } else {
                    FlameDetectorModel = new FlameDetectorModel(TemplateModel);
                    // For a template without a limiter, each limiter angle becomes 10° or the
                    // model's own angle if that is smaller. For example, a HorizAngle of 5° gives
                    // a limiter azimuth of 5°.
                    if (!FlameDetectorModel.UsesLimiter) {
                        FlameDetectorModel.LimiterAzimuthAngle = Math.Min(Utilities.deg2rad(10), FlameDetectorModel.HorizAngle);
                        FlameDetectorModel.LimiterElevationAngle = Math.Min(Utilities.deg2rad(10), FlameDetectorModel.UpAngle);
                    }
                }
                FlameDetectorModel.Manufacturer = oldMfgr;
                FlameDetectorModel.Model = oldModel;
                FlameDetectorModel.Description = oldDescription;
                // Raised again because the earlier setter notification came before the identity
                // fields were restored.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlameDetectorModel");
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        [SuppressMessage( "Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "<Pending>" )]
        [SuppressMessage( "Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "<Pending>" )]
        private void openDatabaseButton_Click( object sender, RoutedEventArgs e ) {
            var databaseWindow = new TabularModelDatabase( true );
            databaseWindow.ModelSelected += databaseWindow_ModelSelected;
            databaseWindow.Show();
        }

        private void databaseWindow_ModelSelected( object sender, SelectedModelArgs e ) {
            // Setting TemplateModel runs SetTemplate on the chosen model; then the model is marked
            // selected for the session and the combined database is refreshed.
            if( FlameDetectorModel != null && e.SelectedModel != null ) {
                TemplateModel = e.SelectedModel;
                e.SelectedModel.IsSelectedInSession = true;
                Project.Current.FireProject.RefreshCombinedModelDatabase();
            }
        }
    }
}
