/*
 * Holds the shared state and behaviour of an abstract project: descriptive text, view cameras,
 * geometry, locations, a geometry-creation sub-project, settings and boundary points, plus WPF
 * commands for creating, opening, saving, closing and importing. Loading and saving run as queued
 * work units. Deserialize and Serialize put paths in static fields, a work action reads or writes
 * the file and leaves any failure in the static error field, and a completion action reads that
 * field to report, swap a temp file into place, reset, or open another file. The active project
 * lives in Project.Current, and several methods act on Current rather than on this instance.
 * Subclasses supply notification, instantiation, post-load handling and the actual binary write
 * through the abstract members, and extend the empty virtual hooks.
 */
namespace Insight
{
    using Common;
    using CreateGeometry;
    using Geometry;
    using Export;
    using Maths;
    using MoreLinq;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using UserInterface;
    using ViewModels;
    using CFD;
    using Microsoft.Win32;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Marked serializable because the whole object graph is written with BinaryFormatter. Fields
    /// tagged NonSerialized come back at their default values after loading, so projectPath,
    /// changedSinceSaved, isSaving and isLoading start as null or false on every loaded project.
    /// </summary>
    [Serializable]
    public abstract class Project
    {
        #region Properties

        protected string projectTitle = "";
        protected string notes = "";
        protected string projectLead = "";
        protected string projectTeam = "";
        protected string company = "";
        protected string contactInfo = "";
        
        protected UserInterface.ViewCamera selectedCamera;
        /// <summary>
        /// Each new instance gets its own list of the seven built-in views from GetCameraDefaults.
        /// The list is serialized with the project, so a loaded project keeps the cameras it was
        /// saved with.
        /// </summary>
        protected ObservableCollection<UserInterface.ViewCamera> cameraList = GetCameraDefaults();
        protected ObservableCollection<Geometry.Geometry> geometry = new ObservableCollection<Geometry.Geometry>();
        protected ObservableCollection<Insight.Location> locations = new ObservableCollection<Insight.Location>();

        /// <summary>
        /// openPath, savePath and saveTempPath are static hand-off slots between a queued work
        /// action and its completion action. A second load or save started before the first
        /// completes overwrites them.
        /// </summary>
        [NonSerialized]
        protected static string openPath;
        [NonSerialized]
        protected static string savePath;
        [NonSerialized]
        protected static string saveTempPath;
        /// <summary>
        /// The field: target applies NonSerialized to the event's backing delegate, so subscribers
        /// are not written into the saved file.
        /// </summary>
        [field: NonSerialized]
        internal event EventHandler SerializationComplete;

        [NonSerialized]
        protected static List<string> recordedSerials;
        /// <summary>
        /// Set by Deserialize_DoWork and Serialize_DoWork and read by the matching completion
        /// actions; null means the work succeeded.
        /// </summary>
        [NonSerialized]
        protected static Exception error;

        protected CreateGeometryProject geometryProject;

        internal abstract void NotifyPropertyChanged(string propertyName);
        internal abstract void InstantiateCurrentProject();
        internal abstract void PostDeserializationAction(string path, bool setAsCurrent = true);

        /// <summary>
        /// Subclasses write their own object graph with the formatter and stream that
        /// SerializeToFile prepares. The stream may be the raw file stream or a buffered gzip
        /// stream, depending on the compression flag.
        /// </summary>
        protected abstract void SerializeThisProject(BinaryFormatter bf, Stream fs);

        [NonSerialized]
        protected string projectPath;

        /// <summary>
        /// Not serialized, so a freshly loaded project reports no unsaved changes until something
        /// sets ChangeSinceSaved.
        /// </summary>
        [NonSerialized]
        protected bool changedSinceSaved = false;

        /// <summary>
        /// Unlike changedSinceSaved, this flag is serialized, so an out-of-date state survives a
        /// save and reload. NotifyGeometryChanged is what sets it false.
        /// </summary>
        private bool isUpToDate = true;
        
        /// <summary>
        /// Nullable and serialized: it is null until the first save, then holds the UTC time that
        /// SerializeToFile stamps just before each write.
        /// </summary>
        private DateTime? lastSaved;

        [NonSerialized]
        private bool isSaving;

        [NonSerialized]
        private bool isLoading;

        #endregion

        #region Public Properties

        public string ProjectTitle
        {
            get
            {
                return projectTitle;
            }
            set
            {
                projectTitle = value;
                NotifyPropertyChanged("ProjectTitle");
            }
        }

        /// <summary>
        /// Only ProjectTitle raises a change notification. Notes, ProjectLead, ProjectTeam, Company
        /// and ContactInfo store silently, so bound views do not refresh when these are changed
        /// from code.
        /// </summary>
        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public string ProjectLead
        {
            get { return projectLead; }
            set { projectLead = value; }
        }

        public string ProjectTeam
        {
            get { return projectTeam; }
            set { projectTeam = value; }
        }

        public string Company
        {
            get { return company;}
            set { company = value; }
        }

        public string ContactInfo
        {
            get { return contactInfo; }
            set { contactInfo = value; }
        }

        /// <summary>
        /// Stamped by SaveAsProject just before writing. A plain SaveProject on an existing path
        /// leaves the earlier values in place.
        /// </summary>
        internal string AppVersionWhenSaved { get; set; }

        internal string OSVersionWhenSaved { get; set; }

        public ObservableCollection<UserInterface.ViewCamera> CameraList
        {
            get { return cameraList; }
            set { cameraList = value; }
        }

        /// <summary>
        /// Derived from SelectedCamera, which is why the SelectedCamera setter raises a
        /// notification for this name as well.
        /// </summary>
        public bool SelectedCameraIsDeletable
        {
            get
            {
                return SelectedCamera != null && SelectedCamera.CanDelete;
            }
        }

        #region Geometry

        public ObservableCollection<Geometry.Geometry> Geometry
        {
            get { return geometry; }
            set { geometry = value; }
        }

        public CreateGeometryProject GeometryProject
        {
            get { return geometryProject; }
            set
            {
                geometryProject = value;
                NotifyPropertyChanged("GeometryProject");
            }
        }

        #endregion

        #region Locations

        public ObservableCollection<Insight.Location> Locations
        {
            get { return locations; }
            set { locations = value; }
        }

        #endregion

        internal virtual bool IsUpToDate
        {
            get { return isUpToDate; }
            set { isUpToDate = value; }
        }

        /// <summary>
        /// True only when there are no geometries and no locations, and the geometry project is
        /// absent or itself blank. For example, one location with no geometry gives 0 + 1 = 1, so
        /// the project is not blank. LoadProject and CloseProjectAction use this to skip the save
        /// prompt.
        /// </summary>
        internal virtual bool IsBlank
        {
            get { return (this.Geometry.Count + Locations.Count == 0) && (GeometryProject == null || GeometryProject.IsBlank); }
        }

        /// <summary>
        /// The setter does nothing at all while AppViewModel.Viewport is null, and does not even
        /// store the value.
        /// </summary>
        public UserInterface.ViewCamera SelectedCamera
        {
            get { return selectedCamera; }
            set
            {
                if (AppViewModel.Viewport != null)
                {
                    // Copies the viewport's current projection mode onto the incoming camera, so
                    // switching views keeps the projection the user already had.
                    if (value != null)
                        value.ProjectionMode = AppViewModel.Viewport.Camera.ProjectionMode;

                    selectedCamera = value;

                    if (value != null)
                    {
                        // The order matters: the camera is installed, its location is updated, the
                        // near and far planes are adjusted for it, and its matrices are rebuilt,
                        // all before the optional zoom fit and the final redraw.
                        AppViewModel.Viewport.Camera = value;
                        AppViewModel.Viewport.Camera.UpdateLocation();
                        AppViewModel.Viewport.AdjustNearAndFarPlanes();
                        AppViewModel.Viewport.Camera.UpdateMatrices();
                        if (selectedCamera.AutoZoom)
                            AppViewModel.Viewport.ZoomFit();

                        AppViewModel.InvalidateViewport(false);
                    }

                    NotifyPropertyChanged("SelectedCamera");
                    NotifyPropertyChanged("SelectedCameraIsDeletable");
                }
            }
        }

        /// <summary>
        /// Setting a path also names an untitled project after its file. With an empty title,
        /// Jobs\plant.ifx makes the title plant; a title that is already set is kept.
        /// </summary>
        internal virtual string ProjectPath
        {
            get { return projectPath; }
            set
            {
                projectPath = value;
                if (projectPath != null && ProjectTitle == "")
                {
                    projectTitle = Path.GetFileNameWithoutExtension(projectPath);
                    NotifyPropertyChanged("ProjectTitle");
                    NotifyPropertyChanged("ProjectFilename");
                    NotifyPropertyChanged("ProjectFileExists");
                }
            }
        }

        /// <summary>
        /// False for a null or empty path, as well as for a path whose file is missing.
        /// </summary>
        internal bool ProjectFileExists
        {
            get
            {
                return !string.IsNullOrEmpty(ProjectPath) && File.Exists(ProjectPath);
            }
        }

        public ProjectOptions ProjectSettings { get; set; }

        /// <summary>
        /// Produces the suffix shown beside the title. For example, Jobs\plant.ifx gives "-
        /// plant.ifx", and no path gives an empty string.
        /// </summary>
        internal string ProjectFilename
        {
            get
            {
                if (ProjectPath == null)
                    return "";

                return "- " + Path.GetFileName(ProjectPath);
            }
        }

        internal bool ChangeSinceSaved
        {
            get { return changedSinceSaved; }
            set { changedSinceSaved = value; }
        }

        public DateTime? LastSaved
        {
            get { return lastSaved; }
            set
            {
                lastSaved = value;
                NotifyPropertyChanged("LastSaved");
            }
        }

        /// <summary>
        /// A boundary exists only when both corner points are set. LastBoundaryPoint1 and
        /// LastBoundaryPoint2 are separate and are not consulted here.
        /// </summary>
        public bool HasBoundary
        {
            get { return BoundaryPoint1 != null && BoundaryPoint2 != null; }
        }

        public LengthPoint3D BoundaryPoint1 { get; set; }
        public LengthPoint3D BoundaryPoint2 { get; set; }

        public LengthPoint3D LastBoundaryPoint1 { get; set; }
        public LengthPoint3D LastBoundaryPoint2 { get; set; }

        #endregion

        #region Project

        /// <summary>
        /// The single active project is held by StaticBindingsContainer. Static members and several
        /// instance methods here go through Current rather than this, so they act on whichever
        /// project is active.
        /// </summary>
        internal static Project Current
        {
            get { return StaticBindingsContainer.Instance.Project; }
            set { StaticBindingsContainer.Instance.Project = value; }
        }

        internal bool IsMergerProject { get; set; }

        /// <summary>
        /// Set by Serialize and cleared by every serialization completion action;
        /// DeserializeFromFile also clears it on a freshly read project.
        /// </summary>
        internal bool IsSaving
        {
            get { return isSaving; }
            set { isSaving = value; }
        }

        internal bool IsLoading
        {
            get { return isLoading; }
            set { isLoading = value; }
        }

        #endregion

        #region Plain project-related commands (no UI synergies)

        /// <summary>
        /// Imports geometry from a file
        /// </summary>
        public ICommand ImportGeometryCommand
        {
            // Each command getter builds a new DelegateCommand on every read, wrapping one of the
            // command methods below. Those methods receive the command parameter as an object.
            get { return new DelegateCommand(AddGeometryFromFile); }
        }

        /// <summary>
        /// Imports 2D CAD from a file
        /// </summary>
        public ICommand Import2DCADCommand
        {
            get { return new DelegateCommand(Add2DCADFromFile); }
        }

        /// <summary>
        /// Creates new project
        /// </summary>
        public ICommand NewProjectCommand
        {
            get { return new DelegateCommand(NewProject); }
        }

        /// <summary>
        /// Saves the project
        /// </summary>
        public ICommand SaveProjectCommand
        {
            get { return new DelegateCommand(SaveProject); }
        }

        /// <summary>
        /// Saves the project as new project
        /// </summary>
        public ICommand SaveAsProjectCommand
        {
            get { return new DelegateCommand(SaveAsProject); }
        }

        /// <summary>
        /// Loads a project
        /// </summary>
        public ICommand LoadProjectCommand
        {
            get { return new DelegateCommand(LoadProject); }
        }

        /// <summary>
        /// Closes a project
        /// </summary>
        public ICommand CloseProjectCommand
        {
            get { return new DelegateCommand(CloseProject); }
        }

        /// <summary>
        /// Updates the geometry and everything else in the project
        /// </summary>
        public ICommand UpdateAllCommand
        {
            get { return new DelegateCommand(UpdateAll); }
        }

        /// <summary>
        /// Import Project Settings
        /// </summary>
        public ICommand ImportProjectSettingsCommand
        {
            get { return new DelegateCommand(ImportProjectSettings); }
        }

        /// <summary>
        /// Export Project Settings
        /// </summary>
        public ICommand ExportProjectSettingsCommand
        {
            get { return new DelegateCommand(ExportProjectSettings); }
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// The geometry refresh is queued as a work unit, while UpdateAllExceptGeometry is called
        /// directly right after queuing rather than from within the queued work.
        /// </summary>
        internal virtual void UpdateAll(object param = null)
        {
            InsightApp.Current.AddWorkUnit(Insight.Geometry.Geometry.UpdateAllAction, null, "Updating Geometry");
            UpdateAllExceptGeometry(param);
        }

        /// <summary>
        /// Saves the project
        /// </summary>
        internal virtual void SaveProject(object param)
        {
            // Demo mode blocks saving entirely, before any path or queue check runs.
            if (AppViewModel.CurrentBase.InDemoMode)
            {
                InsightApp.IssueInfo("Projects cannot be saved in demo mode.", "Demo Feature Limitation");
                return;
            }

            // A project with no path has never been saved, so it goes through the Save As dialog
            // instead.
            if (ProjectPath == null)
            {
                SaveAsProject(param);
                return;
            }

            // Saving while work is queued is allowed only after the user explicitly answers Yes to
            // the warning.
            if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0)
            {
                if (InsightApp.IssueYesNoWarning("Saving a file while there are tasks remaining is highly unstable.\n\nIt is highly recommended that you wait for the tasks to complete before saving.\n\nProceed with save anyway (not recommended)?", "Save File Warning") != MessageBoxResult.Yes)
                    return;
            }

            // param is forwarded only if it is a SaveOptions; anything else becomes null, and the
            // plain completion action is used. Writing goes through a temp file when the target
            // already exists.
            Serialize(ProjectPath, false, param as SaveOptions, true);
        }

        /// <summary>
        /// Saves the project as new project
        /// </summary>
        internal virtual void SaveAsProject(object param)
        {
            if (AppViewModel.CurrentBase.InDemoMode)
            {
                InsightApp.IssueInfo("Projects cannot be saved in demo mode.", "Demo Feature Limitation");
                return;
            }

            if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0)
            {
                if (InsightApp.IssueYesNoWarning("Saving a file while there are tasks remaining is highly unstable.\n\nIt is highly recommended that you wait for the tasks to complete before saving.\n\nProceed with save anyway (not recommended)?", "Save File Warning") != MessageBoxResult.Yes)
                    return;
            }

            // The dialog's extension and filter come from the running product's settings, so only
            // that product's file type is offered.
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save Project As...",
                DefaultExt = InsightProductSettings.ProductFileExtension[InsightAppSetup.ThisProduct]
            };

            saveFileDialog.Filter = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " Project|*" +
                                    saveFileDialog.DefaultExt;

            if (ProjectPath != null)
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(ProjectPath);

            bool? res = saveFileDialog.ShowDialog();
            // Cancelling or closing the dialog returns without saving; only a true result
            // continues.
            if (res == null || res != true)
                return;

            // The path is committed before the save starts, and through the ProjectPath setter
            // this also names an untitled project. The entry assembly's version and a fixed OS
            // label are stored with the file.
            ProjectPath = saveFileDialog.FileName;
            AppVersionWhenSaved = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToShortString();
            OSVersionWhenSaved = "64-bit";
            
            Serialize(ProjectPath, false, param as SaveOptions, true);
        }

        /// <summary>
        /// Loads a project
        /// </summary>
        internal virtual void LoadProject(object param)
        {
            // Loading is refused outright, not merely warned about, while work is queued.
            if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0)
            {
                InsightApp.IssueError("Projects cannot be loaded while there are outstanding tasks.", "Load File Error", false);
                return;
            }
            
            // A null or whitespace param means the user will be asked to browse. With a non-blank
            // project, the path is instead wrapped in SaveOptions for CloseProjectAction, whose
            // OpenNewProject and Path members decide whether and what to open once the old project
            // is closed.
            bool savePathWasSupplied = param != null && !string.IsNullOrWhiteSpace(param.ToString());
            string newPath = savePathWasSupplied ? param.ToString() : "";
            
            // If project is blank, go ahead and load file
            if (IsBlank)
            {
                // A blank project has nothing to lose, so it is reset and the file is loaded
                // directly. A cancelled browse returns null, and nothing happens.
                if (!savePathWasSupplied)
                    newPath = BrowseToProjectFile();
                if (!string.IsNullOrWhiteSpace(newPath))
                {
                    ResetProject();
                    Deserialize(newPath);
                }
            }
            
            // If project is not blank, close it before starting new project 
            else
                CloseProjectAction(new SaveOptions(true, true, newPath));

            // At this point the load itself has only been queued, so this collection runs before
            // the new file is read.
            GC.Collect();
        }

        internal virtual string BrowseToProjectFile()
        {
            return BrowseToProjectFile(InsightAppSetup.ThisProduct);
        }

        /// <summary>
        /// At least one product is required, since products[0] is read unconditionally. The first
        /// product sets the default extension and title, and every product adds a filter pair, e.g.
        /// two products A and B give "A Project|*a|B Project|*b". Returns null when the dialog is
        /// cancelled.
        /// </summary>
        internal string BrowseToProjectFile(params Products[] products)
        {
            Products first = products[0];
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = InsightProductSettings.ProductFileExtension[first],
                Title = "Open " + InsightProductSettings.ProductNames[first] + " Project"
            };

            // Create the filter string with all the products that are supplied
            string s = InsightProductSettings.ProductNames[first] + " Project|*" + InsightProductSettings.ProductFileExtension[first];
            for (int i = 1; i < products.Length; i++)
                s += "|" + InsightProductSettings.ProductNames[products[i]] + " Project|*" + InsightProductSettings.ProductFileExtension[products[i]];

            openFileDialog.Filter = s;
            openFileDialog.Multiselect = false;

            bool? res = openFileDialog.ShowDialog();
            if (res == null || res != true)
                return null;

            return openFileDialog.FileName;
        }

        internal virtual void CloseProject(object param)
        {
            CloseProjectAction(null);
        }

        /// <summary>
        /// Returns false when closing is refused (queued work or Cancel) and true otherwise. When
        /// the user chooses to save, true is returned as soon as the save is queued; the reset and
        /// any follow-up open happen later, in the completion action that Serialize picks.
        /// </summary>
        internal virtual bool CloseProjectAction(SaveOptions optionsOnSave = null)
        {
            if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0)
            {
                InsightApp.IssueError("Projects cannot be closed while there are outstanding tasks.", "Close Project Error", false);
                return false;
            }

            // A blank project, or one with no unsaved changes, skips the prompt and falls through
            // to the reset below.
            if (!IsBlank && ChangeSinceSaved)
            {
                MessageBoxResult res =
                    InsightApp.IssueYesNoQuestion(
                        ProjectPath != null ? "Save changes to the current project?" : "Save current project?", "Closing project");

                // Cancel closing all together
                if (res == MessageBoxResult.Cancel)
                    return false;
                // Throw away changes
                else if (res == MessageBoxResult.No)
                {
                    // Discarding changes resets at once, then opens the given or browsed file when
                    // OpenNewProject is set. A cancelled browse leaves the fresh, empty project.
                    ResetProject();
                    if (optionsOnSave != null && optionsOnSave.OpenNewProject)
                    {
                        string path = string.IsNullOrWhiteSpace(optionsOnSave.Path) ? BrowseToProjectFile() : optionsOnSave.Path;
                        if (path != null)
                            Deserialize(path);
                    }
                    return true;
                }
                // Save and then proceed
                else if (res == MessageBoxResult.Yes)
                {
                    // ResetProject must be true on the options so that Serialize picks a
                    // completion action that resets afterwards. A caller's options keep their own
                    // OpenNewProject choice.
                    if (optionsOnSave == null)
                        optionsOnSave = new SaveOptions(true, false, "");
                    else
                        optionsOnSave.ResetProject = true;
                    // SaveProject routes to Save As when no path is set, and its demo-mode and
                    // queued-work checks still apply.
                    SaveProject(optionsOnSave);

                    AppViewModel.CurrentBase.FireProjectClosed(null, null);
                    return true;
                }
                else
                    return false;
            }
            ResetProject();
            if (optionsOnSave != null && optionsOnSave.OpenNewProject)
            {
                string path = string.IsNullOrWhiteSpace(optionsOnSave.Path) ? BrowseToProjectFile() : optionsOnSave.Path;
                if (path != null)
                    Deserialize(path);
            }

            return true;
        }

        /// <summary>
        /// Octrees are cleared before the collections are dropped. The collections are replaced
        /// with new instances rather than emptied, so code holding a reference to an old collection
        /// still sees the old items.
        /// </summary>
        internal virtual void Clear()
        {
            foreach (var g in Geometry)
            {
                if (g.Octree != null)
                    g.Octree.Clear();
            }

            Geometry = new ObservableCollection<Geometry.Geometry>();
            Locations = new ObservableCollection<Insight.Location>();

            AppViewModel.CurrentBase.FireGeometryChanged(null, null);
        }

        /// <summary>
        /// Works on Current throughout. InstantiateCurrentProject runs midway, so the title,
        /// settings and geometry-project calls after it apply to whatever project that call leaves
        /// in Current. Every window owned by the main window is closed, viewport content other than
        /// the standard layers is removed, and settings revert to defaults.
        /// </summary>
        internal virtual void ResetProject()
        {
            AppViewModel.CurrentBase.FireOnProjectReset(null, null);

            if (Current.GeometryProject != null)
                Current.GeometryProject.ClearProject();

            Current.Clear();
            InstantiateCurrentProject();
            Current.ProjectTitle = "";
            // Drops the file name from the window caption, leaving only the product name.
            Application.Current.MainWindow.Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct];

            for (int i = 0; i < Application.Current.MainWindow.OwnedWindows.Count; i++)
                Application.Current.MainWindow.OwnedWindows[i].Close();

            if (AppViewModel.Viewport != null)
                AppViewModel.Viewport.ClearButKeepStandardLayers();

            Current.ProjectSettings.RevertToDefaults(null);

            GC.Collect();
            if (Current.GeometryProject != null)
                Current.GeometryProject.InitializeProject(null);

            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Closes the current project through CloseProjectAction, with the usual save prompt when
        /// there are unsaved changes.
        /// </summary>
        internal virtual void NewProject(object param)
        {
            CloseProjectAction(new SaveOptions(true, false, ""));
        }

        /// <summary>
        /// Several files may be picked. The "All Supported" entry lists every CAD format plus each
        /// product project extension, and the last entry comes from GetInsightOpenFileString. All
        /// chosen paths go to LoadGeometryFromFiles in one call.
        /// </summary>
        internal virtual void AddGeometryFromFile(object param)
        {
            var openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                DefaultExt = "dwg",
                Filter = "All Supported Files (*.dgn, *.dwg, *.dxf, *.dwf, *.igs, *.obj, *.stl, *.stp, *.kfx, *.mcr" + GetInsightExtensionString(", *") + 
                         ")|*.dgn;*.dwg;*.dxf;*.dwf;*.igs;*.iges;*.obj;*.stl;*.stp;*.step;*.kfx;*.mcr" + GetInsightExtensionString(";*") +
                         "|DGN Files (*.dgn)|*.dgn" +
                         "|DWG Files (*.dwg)|*.dwg" +
                         "|DXF Files (*.dxf)|*.dxf" +
                         "|DWF Files (*.dwf)|*.dwf" +
                         "|IGES Files (*.igs)|*.igs;*.iges;" +
                         "|OBJ Files (*.obj)|*.obj" + 
                         "|STEP Files (*.stp, *.step)|*.stp;*.step;" +
                         "|STL Files (*.stl)|*.stl" +
                         "|KFX Files (*.kfx)|*.kfx" + 
                         "|MCR Files (*.mcr)|*.mcr" +
                         "|" + GetInsightOpenFileString(),
                Multiselect = true,
                Title = "Open Geometry",
            };

            bool? showDialog = openFileDialog.ShowDialog();
            if (showDialog == null || !showDialog.Value)
                return;

            Insight.Geometry.Geometry.LoadGeometryFromFiles(openFileDialog.FileNames, false, null);
        }

        /// <summary>
        /// Builds one filter pair that lists every product extension. With extension values E1 and
        /// E2 it returns "Insight Project Files (*E1, *E2)|*E1;*E2". The final entry is found by
        /// comparing keys with Last().Key, so the closing bracket and pipe follow exactly one
        /// entry.
        /// </summary>
        private string GetInsightOpenFileString()
        {
            string s = "Insight Project Files (";
            foreach (var ext in InsightProductSettings.ProductFileExtension)
                s += "*" + ext.Value + (ext.Key == InsightProductSettings.ProductFileExtension.Last().Key ? ")|" : ", ");

            foreach (var ext in InsightProductSettings.ProductFileExtension)
                s += "*" + ext.Value + (ext.Key == InsightProductSettings.ProductFileExtension.Last().Key ? "" : ";");

            return s;
        }

        /// <summary>
        /// Prefixes each product extension with separator: ", *" with E1 and E2 gives ", *E1, *E2",
        /// and an empty dictionary gives an empty string.
        /// </summary>
        private string GetInsightExtensionString(string separator)
        {
            string s = "";
            foreach (var ext in InsightProductSettings.ProductFileExtension)
                s += separator + ext.Value;

            return s;
        }

        /// <summary>
        /// Returns true without showing anything once the user has opted out. Otherwise the result
        /// is true only for OK, and the don't-show-again choice is saved either way.
        /// </summary>
        internal virtual bool NotifyUserOf2DCADCapability()
        {
            if (!InsightAppSetup.Singleton.DontShow2DCADInformationWindow)
            {
                var infoWindow = new CFD.UserInterface.InformationWindow("2D CAD import allows you to create 3D geometries from 2D DWG files.\n\nNote that the lines in the 2D CAD file will not present any obstruction to the detectors. The 3D geometry must be created by right-clicking on the 2D CAD in the project tree and selecting 'Edit', or by creating and entirely new geometry by right-clicking on 'Geometry' and selecting 'Create New Geometry'.\n\nThe Line Pick Tool can be used to extrude and revolve lines in the 2D CAD file, to create the solid 3D surfaces.", "", "2D CAD Import Information", Visibility.Visible);
                infoWindow.ShowDialog();

                InsightAppSetup.Singleton.DontShow2DCADInformationWindow = infoWindow.DontShowAgain;
                return infoWindow.Result == MessageBoxResult.OK;
            }
            return true;
        }

        /// <summary>
        /// Stops unless the information window was confirmed. Only a single DWG is accepted, and it
        /// is loaded with the second argument true, unlike the multi-file import; a
        /// geometry-changed event is then raised.
        /// </summary>
        internal virtual void Add2DCADFromFile(object param)
        {
            if (!NotifyUserOf2DCADCapability())
            {
                return;
            }

            var openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                DefaultExt = "dwg",
                Filter = "AutoCAD DWG Files (*.dwg)|*.dwg",
                Multiselect = false,
                Title = "Open 2D CAD",
            };

            bool? showDialog = openFileDialog.ShowDialog();
            if (showDialog == null || !showDialog.Value)
                return;

            Insight.Geometry.Geometry.LoadGeometryFromFile(openFileDialog.FileName, true, null);
            AppViewModel.CurrentBase.FireGeometryChanged(null, null);
        }

        /// <summary>
        /// Clears highlighting on every geometry in Current except obj, compared with Equals. obj
        /// may be any object; one that matches no geometry clears them all.
        /// </summary>
        internal virtual void UnhighlightAllExcept(object obj)
        {
            foreach (Geometry.Geometry g in Current.Geometry)
                if (g.Highlighted && !g.Equals(obj))
                    g.Highlighted = false;
        }

        /// <summary>
        /// Adds all geometry vertices as a single point cloud on the viewport's vertices layer and
        /// returns the same list. autoInvalidate is passed on to control the redraw.
        /// </summary>
        internal virtual List<devDept.Geometry.Point3D> ShowVertices(bool autoInvalidate = true)
        {
            var gVertices = Insight.Geometry.Geometry.GetAllVertices();
            var pc = new devDept.Eyeshot.Entities.PointCloud(gVertices);
            AppViewModel.Viewport.AddRemoveEntities(pc, AppViewModel.Viewport.VerticesLayer, true, autoInvalidate);
            return gVertices;
        }

        /// <summary>
        /// The pick targets are all geometry vertices, the point of each visible location in
        /// Current, and the origin when its symbol is shown.
        /// </summary>
        internal virtual List<devDept.Geometry.Point3D> GetPickPoints()
        {
            List<devDept.Geometry.Point3D> gVertices = Insight.Geometry.Geometry.GetAllVertices();
            gVertices.AddRange(from t in Current.Locations where t.Visible select t.LocationPoint);
            if (AppViewModel.Viewport.OriginSymbol.Visible)
                gVertices.Add(devDept.Geometry.Point3D.Origin);

            return gVertices;
        }

        /// <summary>
        /// Assigning true again to each highlighted geometry re-runs the Highlighted setter on it.
        /// ToList takes a snapshot before the loop.
        /// </summary>
        internal virtual void RecolorHighlights()
        {
            Geometry.Where(g => g.Highlighted).ToList().ForEach(g => { g.Highlighted = true; });
            AppViewModel.InvalidateViewport(false);
        }

        #endregion
        
        #region Project/File Methods

        /// <summary>
        /// Builds name/value pairs. For example, two geometries with 100 and 50 triangles and three
        /// locations give NGEOM 2, NTRI 150, NLOCS 3. Subclasses append more through
        /// AddToRecordingData before VERSION and the current version are added last. The title sent
        /// is Current's.
        /// </summary>
        internal virtual void RecordData(string eventName = "PROJECTDATA")
        {
            List<string> dataToRecord = new List<string>
            {
                "NGEOM", Geometry.Count.ToString(),
                "NTRI", Geometry.Sum(g => g.NumTriangles).ToString(),
                "NLOCS", Locations.Count.ToString()
            };
            AddToRecordingData(dataToRecord);

            dataToRecord.Add("VERSION");
            dataToRecord.Add(InsightAppSetup.Singleton.CurrentVersion.ToString());

            InsightAppSetup.Singleton.RecordData(eventName, Current.ProjectTitle, dataToRecord, 0);
        }

        /// <summary>
        /// An empty hook for subclasses to append their own name/value pairs to the recorded data.
        /// </summary>
        internal virtual void AddToRecordingData(List<string> data)
        {
        }

        /// <summary>
        /// Empty in this class; it is called from UpdateAll and, when auto-update is on, from
        /// NotifyGeometryChanged.
        /// </summary>
        internal virtual void UpdateAllExceptGeometry(object param)
        {
        }
        
        /// <summary>
        /// The Geometry notification is raised in every case. Unless forceUpdate is set, a geometry
        /// that is not in this project's collection stops here, and neither IsUpToDate nor the
        /// analysis is touched. Null or non-geometry params continue, and IsUpToDate becomes false
        /// before the optional analysis update.
        /// </summary>
        internal virtual void NotifyGeometryChanged(object param, bool forceUpdate = false)
        {
            NotifyPropertyChanged("Geometry");

            if (!forceUpdate)
            {
                // Only do update all analysis if the geometry is in the current project. Can cause errors otherwise
                Geometry.Geometry g = param as Geometry.Geometry;
                if (g != null && Current != null && !Geometry.Contains(g))
                    return;
            }

            IsUpToDate = false;

            // Update analysis
            if (Current.ProjectSettings.AutoUpdate)
                UpdateAllExceptGeometry(param);
        }

        internal virtual void GeometryStateChanged(Geometry.Geometry g) { }

        internal virtual void HandleGeometryRemoved(Geometry.Geometry g) { }

        /// <summary>
        /// Refreshes bindings for both collections. Passing false for fireEvent skips the app-wide
        /// project-changed event.
        /// </summary>
        internal virtual void NotifyDisplayObjectsChanged(bool fireEvent = true)
        {
            NotifyPropertyChanged("Geometry");
            NotifyPropertyChanged("Locations");

            if (fireEvent)
                AppViewModel.CurrentBase.FireProjectChanged(null, null);
        }

        #region Octree Optimization

        /// <summary>
        /// Both hooks are empty in this class; subclasses override them to add or remove objects
        /// from their optimization structures.
        /// </summary>
        internal virtual void RemoveObjectFromOptimization(object toRemove) { }

        internal virtual void AddObjectToOptimization(object toAdd) { }

        #endregion

        #region Settings Import/Export

        /// <summary>
        /// Invoked when user wishes to import options from an external file
        /// </summary>
        internal virtual void ImportProjectSettings(object obj)
        {
            // A null path from the dialog returns without any message.
            var path = Export.Export.ImportDialog(ExportFileTypes.XML);

            if (path == null)
                return;

            ProjectOptions projOps;
            Exception ex;
            // Even after a successful read, the user must confirm before the values are applied
            // onto the existing ProjectSettings object.
            if (TryDeserializeProjectSettings(path, out projOps, out ex))
            {
                if (InsightApp.IssueYesNoQuestion("Overwrite current project settings with imported settings?", "Overwrite Confirmation") == MessageBoxResult.Yes)
                {
                    this.ProjectSettings.ApplySettings(projOps);

                    NotifyPropertyChanged("ProjectSettings");
                }
            }
            else
            {
                // A failed read that carries an exception shows it in an ExceptionWindow; a read
                // that produced no ProjectOptions shows a plain error instead.
                if (ex != null)
                {
                    new ExceptionWindow(ex).Show();
                }
                else
                {
                    InsightApp.IssueError("The project settings were not loaded correctly", "");
                }
            }
        }

        /// <summary>
        /// Deserializes using the runtime type of the current ProjectSettings, so a file written
        /// for another settings type fails. Returns false with a null exception when the result is
        /// not a ProjectOptions, and false with the caught exception on any read error.
        /// </summary>
        internal virtual bool TryDeserializeProjectSettings(string path, out ProjectOptions settings, out Exception exception)
        {
            exception = null;
            settings = null;
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    XmlSerializer ser = new XmlSerializer(this.ProjectSettings.GetType());
                    settings = ser.Deserialize(fs) as ProjectOptions;
                }

                return settings != null;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        /// <summary>
        /// Invoked when user wishes to export options to an external file
        /// </summary>
        internal void ExportProjectSettings(object obj)
        {
            ExportProjectSettings(Export.Export.ExportDialog(ExportFileTypes.XML), true);
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. A null path returns false with no message;
        /// write errors are shown in an ExceptionWindow and also return false.
        /// </summary>
        internal virtual bool ExportProjectSettings(string path, bool showConfirmation)
        {
            // Return false if filepath invalid
            if (path != null)
            {
                try
                {
                    // Save stream for exporting
                    using (FileStream fs = File.Open(path, FileMode.Create))
                    {
                        XmlSerializer ser = new XmlSerializer(this.ProjectSettings.GetType());
                        ser.Serialize(fs, this.ProjectSettings);
                    }

                    //Announce success
                    if (showConfirmation)
                        InsightApp.NewPunchyNotificationWindow("", "Project Settings exported successfully.");

                    //Return true
                    return true;
                }
                catch (Exception ex)
                {
                    new ExceptionWindow(ex).Show();
                    return false;
                }
            }

            return false;
        }

        #endregion
        
        #region Viewport related things

        /// <summary>
        /// Assigning selectedCamera back through the SelectedCamera setter re-applies it to the
        /// viewport and raises its notifications; the settings then announce their own change.
        /// </summary>
        internal virtual void NotifyProjectChanged()
        {
            this.SelectedCamera = this.selectedCamera;

            this.ProjectSettings.NotifyChanged();
        }

        internal virtual void InitOpenGLText()
        {
        }

        /// <summary>
        /// Seven built-in orthographic views, all at the origin with the same numeric arguments.
        /// They differ only in name and rotation quaternion.
        /// </summary>
        private static ObservableCollection<UserInterface.ViewCamera> GetCameraDefaults()
        {
            return new ObservableCollection<UserInterface.ViewCamera>
            {
                new UserInterface.ViewCamera("Top View", true, new devDept.Geometry.Point3D(0, 0, 0), 100, new devDept.Geometry.Quaternion(0.5, 0.5, 0.5, 0.5), devDept.Eyeshot.projectionType.Orthographic, 50, 8, false),
                new UserInterface.ViewCamera("Bottom View", true, new devDept.Geometry.Point3D(0, 0, 0), 100, new devDept.Geometry.Quaternion(-0.5, -0.5, 0.5, 0.5), devDept.Eyeshot.projectionType.Orthographic, 50, 8, false),
                new UserInterface.ViewCamera("Right View", true, new devDept.Geometry.Point3D(0, 0, 0), 100, new devDept.Geometry.Quaternion(0, 0, 0, 1), devDept.Eyeshot.projectionType.Orthographic, 50, 8, false),
                new UserInterface.ViewCamera("Left View", true, new devDept.Geometry.Point3D(0, 0, 0), 100, new devDept.Geometry.Quaternion(0, 0, 1, 0), devDept.Eyeshot.projectionType.Orthographic, 50, 8, false),
                new UserInterface.ViewCamera("Front View", true, new devDept.Geometry.Point3D(0, 0, 0), 100, new devDept.Geometry.Quaternion(0, 0, 0.707, 0.707), devDept.Eyeshot.projectionType.Orthographic, 50, 8, false),
                new UserInterface.ViewCamera("Back View", true, new devDept.Geometry.Point3D(0, 0, 0), 100, new devDept.Geometry.Quaternion(0, 0, -0.707, 0.707), devDept.Eyeshot.projectionType.Orthographic, 50, 8, false),
                new UserInterface.ViewCamera("Isometric View", true, new devDept.Geometry.Point3D(0, 0, 0), 100, new devDept.Geometry.Quaternion(0.146, 0.354, 0.354, 0.854), devDept.Eyeshot.projectionType.Orthographic, 50, 8, false)
            };
        }

        #endregion

        #region Serialization

        /// <summary>
        /// A null path loads nothing and only instantiates a project. Otherwise the path goes into
        /// the static openPath for Deserialize_DoWork, and the load is queued with
        /// Deserialize_WorkComplete as its completion.
        /// </summary>
        internal virtual void Deserialize(string path)
        {
            if (path != null)
            {
                openPath = path;
                InsightApp.Current.AddWorkUnit(Deserialize_DoWork, Deserialize_WorkComplete, "Loading file");
            }
            else
                InstantiateCurrentProject();
        }

        /// <summary>
        /// Static because it runs as a queued action. It resets error, reads openPath and lets the
        /// new project do its post-load setup. Processing runs only when no exception occurred;
        /// otherwise the exception is left in error for the completion action. The
        /// current-project-changed event fires either way.
        /// </summary>
        internal static void Deserialize_DoWork()
        {
            error = null;

            InsightApp.Current.NewNotificationWindow("Loading Project", "Reading file...");

            Exception ex;
            
            Project deserializedProject = DeserializeFromFile(openPath, out ex);
            // The null-conditional call skips post-load handling when nothing was read. A project
            // that was read before a later failure still gets it.
            deserializedProject?.PostDeserializationAction(openPath);

            if (ex == null)
                deserializedProject.DeserializationProcessing();
            else
                error = ex;

            AppViewModel.CurrentBase.FireCurrentProjectChanged(null, null);
        }

        /// <summary>
        /// Picks the reader by content and extension. Gzip content is decompressed first, whatever
        /// the extension; .ifx and .ifxs are read from the archive entry named by
        /// CFDProject.MetaDataName; anything else is read as a raw binary stream. Errors come back
        /// in ex rather than being thrown, and the returned project can be non-null alongside an
        /// exception when the failure came after it was read.
        /// </summary>
        internal static Project DeserializeFromFile(string path, out Exception ex, bool setAsCurrent = true, SerializationBinder binder = null)
        {
            Project project = null;
            try
            {
                ex = null;

                // Lower-casing lets upper- and lower-case extensions match alike in the checks
                // below.
                string extension = Path.GetExtension(path).ToLower();
                BinaryFormatter bf = GetBinaryFormatter(extension == ".d3d", binder);
                if (Utilities.IsGZipFile(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    using (GZipStream gzip = new GZipStream(fs, CompressionMode.Decompress))
                        project = bf.Deserialize(gzip) as Project;
                }
                else if (extension == ".ifx" || extension == ".ifxs")
                {
                    // Test for CFD project
                    if (!Utilities.HasEntry(path, "", CFDProject.MetaDataName))
                        throw new Exception("No project data found in the file.");
                    
                    project = Utilities.GetEntry<Project>(path, "", CFDProject.MetaDataName, bf);

                    if (project == null)
                        throw new Exception("Project data not loaded.");

                    // Scheduler data is read only for .ifxs files, and only when loading as the
                    // current project. Its JSON is a list of Guid values, which is handed to
                    // HandleSolverProject together with the path.
                    if (setAsCurrent)
                    {
                        var text = extension == ".ifxs" ? Utilities.GetJSONEntry(path, "", CFDProject.SchedulerName) : null;
                        if (!string.IsNullOrEmpty(text))
                        {
                            var guids = JsonConvert.DeserializeObject<List<Guid>>(text);
                            (project as CFDProject).HandleSolverProject(guids, path);
                        }
                    }
                }
                else
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        project = bf.Deserialize(fs) as Project;
                }

                // IsLoading marks the project as mid-load until DeserializeWorkCompleteActions
                // clears it.
                if (project != null)
                    project.IsLoading = true;
            }
            catch (Exception e)
            {
                ex = e;
            }
            if (project != null)
                project.IsSaving = false;
            return project;
        }

        /// <summary>
        /// Loads an instance of T from file, if there is a serialized T in it.
        /// If none exists or they type does not match, an exception is returned
        /// (in the out exception), and will return null when cast to T by default.
        /// </summary>
        internal T LoadDataFromFile<T>(string path, out Exception ex)
        {
            T toReturn = default(T);
            try
            {
                ex = null;
                // Uses the same binder-equipped formatter and the same gzip detection as project
                // loading, but without the archive formats.
                BinaryFormatter bf = GetBinaryFormatter(false);
                if (Utilities.IsGZipFile(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    using (GZipStream gzip = new GZipStream(fs, CompressionMode.Decompress))
                        toReturn = (T)bf.Deserialize(gzip);
                }
                else
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        toReturn = (T)bf.Deserialize(fs);
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
            return toReturn;
        }

        /// <summary>
        /// Every file read goes through a SavedFileBinder built on a TypeNameConverter, so type
        /// resolution during deserialization passes through that binder.
        /// </summary>
        private static BinaryFormatter GetBinaryFormatter(bool forDetect3D, SerializationBinder binder = null)
        {
            return new BinaryFormatter { Binder = new SavedFileBinder(new TypeNameConverter()) };
        }

        /// <summary>
        /// Runs on the completion side of a load. On success it adds entities to the viewport,
        /// captions the window with the file name, records the file in the recent list and marks
        /// the project unchanged. On failure it shows the stored exception, clears error and
        /// removes openPath from the recent list. In both cases IsLoading is cleared and the loaded
        /// event is raised.
        /// </summary>
        internal virtual void DeserializeWorkCompleteActions()
        {
            if (error == null)
            {
                AddAllEntitiesAfterDeserialization();

                if (ProjectPath != null)
                    System.Windows.Application.Current.MainWindow.Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " : " + Path.GetFileName(ProjectPath);

                InsightAppSetup.Singleton.AddToRecentFilesQueue(ProjectPath);

                // Project has been loaded, and no changes have been made since
                this.ChangeSinceSaved = false;

                InsightApp.Current.NotificationWindow.HideWindow("Project loaded successfully.");
            }
            else
            {
                // Closes the notification immediately, without the success message, before the
                // modal error dialog appears.
                InsightApp.Current.NotificationWindow.HideWindowNow();
                new ExceptionWindow(error, false, "Project loading failed").ShowDialog();

                error = null;

                InsightAppSetup.Singleton.RemoveFromRecentFilesQueue(openPath);
            }

            IsLoading = false;
            AppViewModel.InvalidateViewport(false);
            AppViewModel.CurrentBase.FireProjectLoaded(null, null);
        }

        /// <summary>
        /// A static completion callback that forwards to Current, so the completion work runs on
        /// whatever project is current at that moment.
        /// </summary>
        internal static void Deserialize_WorkComplete()
        {
            Current.DeserializeWorkCompleteActions();
        }

        /// <summary>
        /// Rebuilds the octrees for all geometry inside the queued load work, while the
        /// notification window shows progress.
        /// </summary>
        internal virtual void DeserializationProcessing()
        {
            InsightApp.Current.NotificationWindow.UpdateText("Processing geometry...");
            Insight.Geometry.Geometry.UpdateAllOctree(null);

            InsightApp.Current.NotificationWindow.UpdateText("Finalizing...");
        }

        /// <summary>
        /// Viewport invalidation is held while entities are added in bulk, and released before the
        /// final zoom and redraw.
        /// </summary>
        internal virtual void AddAllEntitiesAfterDeserialization()
        {
            AppViewModel.HoldViewportInvalidate = true;

            // Make sure to load default geometry Project if the canvases or grids are bad.
            if (GeometryProject == null || Current.GeometryProject.Canvases.Any(c => !c.goodDeserialization) || !Current.GeometryProject.ActiveGrid.goodDeserialization)
            {
                // A missing geometry project, or one whose canvases or active grid report a bad
                // deserialization, is replaced with a freshly initialized one.
                GeometryProject = new CreateGeometryProject();
                GeometryProject.InitializeProject(null);
            }

            // Subclass legacy fixes run before NotifyProjectChanged re-applies the camera and
            // settings, and before any entity is added.
            ResolveLegacyIssues();
            NotifyProjectChanged();

            InsightApp.Current.NotificationWindow.UpdateText("Adding Geometry...");
            foreach (var g in this.Geometry)
                g.AddEntitiesAfterDeserialization();

            InsightApp.Current.NotificationWindow.UpdateText("Adding Locations...");
            Location.AddAllEntitiesAfterDeserialization(null);

            NotifyDisplayObjectsChanged();

            AppViewModel.HoldViewportInvalidate = false;

            if (AppViewModel.Viewport != null)
            {
                AppViewModel.Viewport.ZoomFit();
                AppViewModel.Viewport.ZoomFit();
                AppViewModel.InvalidateViewport();
            }

            // Set changed since saved to false now that the project is loaded
            Current.ChangeSinceSaved = false;
        }

        internal virtual void ResolveLegacyIssues()
        {
        }

        /// <summary>
        /// Sets IsSaving and the static paths, then queues the write. When useTempfile is set and
        /// the target exists, writing goes to a sibling temp file that is swapped in on completion:
        /// Jobs\plant.ifx becomes Jobs\plant.tmp.ifx. Otherwise the target is written directly and
        /// the two paths are equal.
        /// </summary>
        internal virtual void Serialize(string path, bool asLocked = false, SaveOptions options = null, bool useTempfile = true)
        {
            try
            {
                IsSaving = true;
                savePath = path;
                saveTempPath = useTempfile && File.Exists(path) ? Path.ChangeExtension(path, ".tmp" + Path.GetExtension(path)) : path;

                if (AppViewModel.Viewport != null)
                    AppViewModel.Viewport.ResetAllPickTools();

                InsightApp.Current.NewNotificationWindow("Saving Project", "Writing file...");

                Action work = Serialize_DoWork;
                Action complete = Serialize_WorkCompleted;

                // The completion action is chosen from options. ResetProject together with
                // OpenNewProject resets and then opens another file; ResetProject alone resets; no
                // options, or no reset, gives the plain save completion.
                if (options != null && options.ResetProject)
                {
                    if (options.OpenNewProject)
                        complete = SerializeWithResetAndOpen_WorkCompleted;
                    else
                        complete = SerializeWithReset_WorkCompleted;
                }

                InsightApp.Current.AddWorkUnit(work, complete, "Saving Project File...");
            }
            catch (Exception ex)
            {
                // Only errors during setup and queuing are caught here; write failures surface
                // later through the static error field.
                InsightApp.IssueError(ex, "Save Project Error");
            }
        }

        /// <summary>
        /// Writes to the current ProjectPath, compressed by default, and returns any exception
        /// instead of throwing it.
        /// </summary>
        internal Exception SerializeToFile(bool compression = true)
        {            
            return SerializeToFile(ProjectPath, compression);
        }

        /// <summary>
        /// LastSaved is stamped before the file is opened, so it changes even when the write fails.
        /// The file is created or truncated, and a surrogate is registered for
        /// ObservableCollection&lt;object&gt;. With compression, the graph goes through a 64 KB
        /// buffer into gzip, and disposing the buffer flushes it before the gzip stream finishes.
        /// Any error is shown on the UI thread and returned.
        /// </summary>
        protected virtual Exception SerializeToFile(string path, bool compression = true)
        {
            Exception ex = null;
            try
            {
                LastSaved = DateTime.UtcNow;
                using (FileStream fs = File.Open(path, FileMode.Create, FileAccess.Write))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    SurrogateSelector selector = new SurrogateSelector();
                    selector.AddSurrogate(typeof(ObservableCollection<object>), new StreamingContext(StreamingContextStates.All), new ObservableCollectionSerializationSurrogate<object>());
                    bf.SurrogateSelector = selector;
                    if (!compression)
                    {
                        SerializeThisProject(bf, fs);
                        fs.Flush();
                        fs.Close();
                    }
                    else
                    {
                        using (var strm = new GZipStream(fs, CompressionMode.Compress))
                        using (var buffered = new BufferedStream(strm, 1024 * 64))
                        {
                            SerializeThisProject(bf, buffered);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ex = e;
            }

            if (ex != null)
                InsightApp.InUIThread(() => InsightApp.IssueError(ex, ""));

            return ex;
        }

        /// <summary>
        /// Runs as the queued save work. Layer indices are stored on each geometry before the graph
        /// is written, always compressed and to saveTempPath, and any failure is left in error.
        /// </summary>
        protected virtual void Serialize_DoWork()
        {
            Geometry.ToList().ForEach(g => g.SetLayerIndices());

            error = SerializeToFile(saveTempPath, true);
        }

        /// <summary>
        /// On failure, only the notification closes. On success with a temp file, the temp file is
        /// swapped over the target, and a failed swap counts as not saved. IsSaving is cleared,
        /// SAVE data is recorded and listeners are notified in every case, but ChangeSinceSaved is
        /// cleared only when the file was saved.
        /// </summary>
        protected virtual void Serialize_WorkCompleted()
        {
            bool saved = error == null;
            if (!saved)
                InsightApp.Current.NotificationWindow.HideWindowNow();
            // Only replace if a temp file was generated
            else if (savePath != saveTempPath)
            {
                try
                {
                    // A null backup path means the target is replaced by the temp file without
                    // keeping a backup copy; a temp file still present afterwards is recreated
                    // empty and deleted, and errors there are ignored.
                    File.Replace(saveTempPath, savePath, null);

                    //lock temp file
                    try
                    {
                        if (File.Exists(saveTempPath))
                        {
                            File.Create(saveTempPath).Close();
                            File.Delete(saveTempPath);
                        }
                    }
                    catch { }

                    if (Current.ProjectPath != null)
                        System.Windows.Application.Current.MainWindow.Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " : " + Path.GetFileName(Current.ProjectPath);

                    InsightApp.Current.NotificationWindow.HideWindow("Project saved successfully.");
                }
                catch (Exception ex)
                {
                    saved = false;
                    InsightApp.Current.NotificationWindow.HideWindowNow();
                    InsightApp.IssueError(ex, "Save Project Error");
                }
            }
            else
            {
                if (Current.ProjectPath != null)
                    System.Windows.Application.Current.MainWindow.Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " : " + Path.GetFileName(Current.ProjectPath);

                InsightApp.Current.NotificationWindow.HideWindow("Project saved successfully.");
            }

            this.IsSaving = false;

            this.RecordData("SAVE");

            // Changes since last save are no longer a thing
            if (saved)
                this.ChangeSinceSaved = false;

            SerializationComplete?.Invoke(this, null);

            AppViewModel.CurrentBase.FireProjectSaved(null, null);
        }

        /// <summary>
        /// A stored work error is rethrown into the catch, so one error path handles both it and
        /// replace failures. The project is reset only after a successful save; on failure it stays
        /// open and unchanged.
        /// </summary>
        protected virtual void SerializeWithReset_WorkCompleted()
        {
            bool saved = false;
            try
            {
                if (error != null)
                    throw error;

                // Only replace if temp file generated
                if (savePath != saveTempPath)
                    File.Replace(saveTempPath, savePath, null);
                saved = true;

                InsightApp.Current.NotificationWindow.HideWindow("Project saved successfully.");

                AppViewModel.CurrentBase.FireProjectSaved(null, null);

                // ResetProject works on Current, and ChangeSinceSaved below is also set on
                // Current, which is the project left after the reset.
                ResetProject();
            }
            catch (Exception ex)
            {
                InsightApp.Current.NotificationWindow.HideWindowNow();
                InsightApp.IssueError("Save project did not complete. The following exception was thrown:\n\n" + ex.Message, "Save Project Error", false);
            }

            this.IsSaving = false;

            this.RecordData("SAVE");

            // Changes since last save are no longer a thing
            if (saved)
                Current.ChangeSinceSaved = false;

            SerializationComplete?.Invoke(this, null);
        }

        /// <summary>
        /// The handler is attached before anything else, so the next file opens only after the
        /// success notification closes. On failure it is detached before the error is shown, so no
        /// file is opened and the project is not reset.
        /// </summary>
        protected virtual void SerializeWithResetAndOpen_WorkCompleted()
        {
            bool saved = false;
            try
            {
                InsightApp.Current.NotificationWindow.Closed += openFileAfterClosing;

                if (error != null)
                    throw error;

                // Only replace if temp file generated
                if (savePath != saveTempPath)
                    File.Replace(saveTempPath, savePath, null);
                saved = true;

                InsightApp.Current.NotificationWindow.HideWindow("Project saved successfully.");
            }
            catch (Exception ex)
            {

                InsightApp.Current.NotificationWindow.Closed -= openFileAfterClosing;

                InsightApp.Current.NotificationWindow.HideWindowNow();
                InsightApp.IssueError("Save project did not complete. The following exception was thrown:\n\n" + ex.Message, "Save Project Error", false);
            }

            this.RecordData("SAVE");

            // Changes since last save are no longer a thing
            if (saved)
                Current.ChangeSinceSaved = false;

            this.IsSaving = false;

            OnSerializationComplete(null);
        }

        /// <summary>
        /// Raises SerializationComplete with caller-supplied args; the reset-and-open completion
        /// uses it with null.
        /// </summary>
        internal void OnSerializationComplete(EventArgs args)
        {
            SerializationComplete?.Invoke(this, args);
        }

        /// <summary>
        /// Detaches itself first, so it runs once per save. It then resets and opens
        /// SaveOptions.OpenPath, or browses when that is blank; a cancelled browse leaves the
        /// reset, empty project.
        /// </summary>
        protected virtual void openFileAfterClosing(object sender, EventArgs e)
        {
            InsightApp.Current.NotificationWindow.Closed -= openFileAfterClosing;

            ResetProject();

            string path = string.IsNullOrWhiteSpace(SaveOptions.OpenPath) ? BrowseToProjectFile() : SaveOptions.OpenPath;
            if (path != null)
                Deserialize(path);
        }

        #endregion

        #endregion
    }
}
