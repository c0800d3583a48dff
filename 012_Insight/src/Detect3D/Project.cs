/*
 * Holds a Detect3D project: the fire and gas sub-projects, the zones with their subzones and null
 * zones, the detector groups and the risk grades that make up the performance standard. It also
 * drives saving, loading, merging and the import and export of the performance standard. The
 * static Current property publishes the active instance to the shared bindings container and to
 * the base Insight project, and most methods read and write through Current rather than this.
 * Saving goes through Serialize, which queues a background work unit together with a completion
 * callback chosen from the save options. Loading hands off to Deserialize, and this class supplies
 * the hooks PostDeserializationAction, DeserializationProcessing and
 * DeserializeWorkCompleteActions. Merging shares the static MergeOptions and MergeProject between
 * the background step and its completion step, and locked saving keeps each zone's state in static
 * lists until the write has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Detect3D.Optimization;
using static Detect3D.UserInterface.Detect3DUI;
using Insight;
using Insight.Common;
using Insight.Common.Units;
using Insight.CreateGeometry;
using Insight.Export;
using Insight.Geometry;
using Insight.Maths;
using Insight.UserInterface;
using Insight.ViewModels;

namespace Detect3D {

	/// <summary>
	/// BinaryFormatter writes this whole object graph in SerializeThisProject, so every field not
	/// marked NonSerialized becomes part of the saved .d3d file, and any new field changes what
	/// gets written and read back.
	/// </summary>
	[Serializable]
	public class Project : Insight.Project, INotifyPropertyChanged {

		#region Variables

		/// <summary>
		/// Zone IDs captured by SaveLockedProject before they are regenerated.
		/// RestoreAfterLockedProject puts them back by index, so entry i always belongs to
		/// Zones[i]. The list is static and is not written to the file.
		/// </summary>
		[NonSerialized]
		private static List<Guid> recordedGUIDS;
		/// <summary>
		/// Per-zone Locked flags captured before a locked save. They are index-aligned with Zones
		/// in the same way as recordedGUIDS.
		/// </summary>
		[NonSerialized]
		private static List<bool> recordedLocked;
		/// <summary>
		/// Set in PostDeserializationAction. Serialize reads it to cap the number of risk grades at
		/// four, even when the app itself is not running in zone-licensing mode.
		/// </summary>
		internal bool UsesZoneLicensing;

		/// <summary>
		/// Top-level zones. SubZones and NullZones are built from this collection, and IsUpToDate
		/// spreads its flag only to these zones.
		/// </summary>
		private ObservableCollection<Zone> zones = new ObservableCollection<Zone>();
		/// <summary>
		/// Every zone in the project. IsBlank, Clear, name checks and the update flags all use it,
		/// and zones built from .ifx monitor regions are added here but not to Zones.
		/// </summary>
		private ObservableCollection<Zone> allZones = new ObservableCollection<Zone>();
		/// <summary>
		/// Detector groups. Merging adds groups to it, and PostDeserializationAction replaces a
		/// null value with an empty collection.
		/// </summary>
		private ObservableCollection<DetectorGroup> groups = new ObservableCollection<DetectorGroup>();

		/// <summary>
		/// Starts true so that a new, empty project does not ask for an update.
		/// </summary>
		private bool isUpToDate = true;
		private bool locked;//Whether or not the system is in locked mode
		/// <summary>
		/// Written by MergeWith and then read by the background DoWork step and by the completion
		/// step, which run later as queued work units.
		/// </summary>
		internal static MergeOptions MergeOptions;//Merge options selected after beginning merge
		/// <summary>
		/// Starts as a placeholder from MergeWith and is replaced by the deserialized file in
		/// Merge_DoWork. The completion handlers set it back to null once the merge is done.
		/// </summary>
		internal static Project MergeProject;//Project containing merged data

		/// <summary>
		/// Filled by MergeInflux_DoWork and read by MergeInflux_WorkCompleted. Being NonSerialized,
		/// the imported project never ends up in a saved .d3d file.
		/// </summary>
		[NonSerialized]
		private InFlux.Project ImportedInFluxProject;//Structure to hold deserialized InFlux project

		/// <summary>
		/// Project-wide settings. The setter also pushes them into the base Insight project.
		/// </summary>
		private ProjectOptions projectSettings = new ProjectOptions();
		/// <summary>
		/// The performance standard. Only the riskgrades field is ever reassigned, so each code
		/// path that replaces it raises "RiskGrades" by hand.
		/// </summary>
		private ObservableCollection<RiskGrade> riskgrades = new ObservableCollection<RiskGrade>();

		#endregion

		#region Properties

		/// <summary>
		/// The getter uses an 'as' cast, so it returns null when the container holds a project that
		/// is not a Detect3D project. The setter publishes the new value in a fixed order: the
		/// bindings container, then the base Current, then the settings, then the combined model
		/// database. By the time of the last step, Project.Current already returns value. Passing
		/// null throws at value.ProjectSettings.
		/// </summary>
		public static new Project Current {
			get { return StaticBindingsContainer.Instance.Project as Project; }
			set {
				StaticBindingsContainer.Instance.Project = value;//Sets the current static project in the Insight Project
				Insight.Project.Current = value;
				Insight.Project.Current.ProjectSettings = value.ProjectSettings;
				Project.Current.FireProject.RefreshCombinedModelDatabase();//Ensures the correct scene data is loaded
			}
		}

		//Fire settings and options
		public FireMapping.Project FireProject { get; set; }

		//Gas settings and options
		public GasMapping.Project GasProject { get; set; }

		//Zones load
		public ObservableCollection<Zone> Zones {
			get { return zones; }
			set {
				zones = value;//Sets the new Collection
				Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Zones");//Notifies the GUI
			}
		}

		//Subzones Load
		public ObservableCollection<SubZone> SubZones {
			get {
				// A new collection is built on every read, so adding to or removing from the
				// result has no effect on any zone. Views learn of changes through the "SubZones"
				// notification in NotifyDisplayObjectsChanged.
				var returnCollection = new ObservableCollection<SubZone>();
				if (Zones != null)//Loops through the project's zones and add output their subzones
					foreach (var z in Zones) { returnCollection.AddRange(z.Subzones); }
				return returnCollection;
			}
		}

		//Nullzones Load
		public ObservableCollection<NullZone> NullZones {
			get {
				// Built fresh on each read in the same way as SubZones, by joining each zone's
				// Nullzones in the order of Zones.
				var returnCollection = new ObservableCollection<NullZone>();
				if (Zones != null) //Loops through the project;s zones and adds output the nullzones
					foreach (var z in Zones) { returnCollection.AddRange(z.Nullzones); }
				return returnCollection;
			}
		}

		//List of all the Detectors
		public ObservableCollection<Detector> AllDetectors {
			get { 
				// Flame detectors come first, then every gas detector. The result is a new
				// snapshot, so adding to it does not add a detector to either sub-project.
				return new ObservableCollection<Detector>(FireProject.FlameDetectors.ToList().Concat(GasProject.AllGasDetectors)); }//Append the flame and gas detectors
		}

		//Returns a complete list of all zones which are defined in the project
		public ObservableCollection<Zone> AllZones {
			get { return allZones; }
			set {
				allZones = value;
				Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "AllZones");
			}
		}

		//Returns a consolidated list of all Flame and Gas zones
		public List<CommonZone> FireAndGasZones {
			get {
				// Returns null only when both sub-projects' zone lists are null. Otherwise fire
				// zones come first; for example, two fire zones and three gas zones give a list of
				// five, with indexes 0 and 1 being the fire zones.
				bool fireIsNull = FireProject.FireZones == null;
				bool gasIsNull = GasProject.GasZones == null;
				if (fireIsNull && gasIsNull) return null;
				if (!fireIsNull && gasIsNull) return FireProject.FireZones.ToList<CommonZone>();
				if (fireIsNull && !gasIsNull) return GasProject.GasZones.ToList<CommonZone>();
				return FireProject.FireZones.ToList<CommonZone>().Concat(GasProject.GasZones).ToList();
			}
		}

		//Returns a consolidated list of all Flame and Gas zones
		public List<CommonZone> AllFireAndGasZones {
			get {
				// Works like FireAndGasZones but over the All* collections, which also hold zones
				// left out of the FireZones and GasZones lists. Merge and the optimization hooks
				// iterate this list.
				bool fireIsNull = FireProject.AllFireZones == null;
				bool gasIsNull = GasProject.AllGasZones == null;
				if (fireIsNull && gasIsNull) return null;
				if (!fireIsNull && gasIsNull) return FireProject.AllFireZones.ToList<CommonZone>();
				if (fireIsNull && !gasIsNull) return GasProject.AllGasZones.ToList<CommonZone>();
				return FireProject.AllFireZones.ToList<CommonZone>().Concat(GasProject.AllGasZones).ToList();
			}
		}

		internal List<Isovolume> AllIsovolumes {
			// Fire isovolumes come first, then gas. Both collections must be non-null, since
			// ToList and Concat throw on null.
			get { return FireProject.Isovolumes.ToList().Concat(GasProject.Isovolumes).ToList(); }
		}

		internal List<Contour> AllContours {
			// Fire contours come first, then gas. AddAllEntitiesAfterDeserialization uses this
			// together with AllIsovolumes to decide whether the legend is shown.
			get { return FireProject.Contours.ToList().Concat(GasProject.Contours).ToList(); }
		}

		//Returns a collection of all detector groups
		public ObservableCollection<DetectorGroup> Groups {
			get { return groups; }
			set { groups = value; }
		}

		internal override bool IsUpToDate {
			get { return isUpToDate; }
			// Setting the flag spreads it to both sub-projects and to each zone in Zones. Zones
			// that are only in AllZones are not touched here.
			set {
				isUpToDate = value;
				if (FireProject != null) FireProject.IsUpToDate = value;
				if (GasProject != null) GasProject.IsUpToDate = value;
				if (Zones != null) foreach (var z in Zones) z.IsUpToDate = value;
			}
		}

		internal override bool IsBlank {
			// True only when both sub-projects are blank, geometry, locations and AllZones are all
			// empty, and the geometry project is blank. LoadProject uses it to decide whether a
			// file can be opened straight away or the current project must be closed first.
			get { return FireProject.IsBlank && GasProject.IsBlank && Geometry.Count + Locations.Count + AllZones.Count == 0 && GeometryProject.IsBlank; }
		}

		//Sets whether or not the system is in locked mode
		internal bool Locked {
			get { return locked; }
			set {
				// Writes the field and then raises "Unlocked" and "LockedVisibility" as well,
				// because both are computed from Locked and have no setter that could raise them.
				locked = value;
				Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Locked");
				Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Unlocked");
				Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "LockedVisibility");
			}
		}

		public bool Unlocked {
			get { return !Locked; }
		}
		/// <summary>
		/// Controls are shown while the project is unlocked and collapsed while it is locked.
		/// </summary>
		public Visibility LockedVisibility {
			get {
				return !Locked ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		//Save project locked callback
		public ICommand SaveLockedProjectCommand {
			// A new DelegateCommand is returned on each read, bound to this instance's
			// SaveLockedProject.
			get { return new DelegateCommand(this.SaveLockedProject); }
		}

		//Import callback
		public ICommand ImportFlameDetectorModelCommand {
			// Binds to the FireProject instance present when the property is read. If FireProject
			// is replaced later, a command already bound keeps calling the old instance.
			get { return new DelegateCommand(FireProject.ImportFlameDetector); }
		}

		//Export Performance Standard callback
		public ICommand ExportPerformanceStandardCommand {
			get { return new DelegateCommand(this.ExportPerformanceStandard); }
		}

		/// <summary>
		/// Goes through the object overload, which passes an empty path, so the user is asked to
		/// pick a file.
		/// </summary>
		public ICommand ImportPerformanceStandardCommand {
			get { return new DelegateCommand(this.ImportPerformanceStandard); }
		}

		//General settings for the project
		public ProjectOptions ProjectSettings {
			get { return projectSettings; }
			set {
				// After storing the settings, the setter copies them to whichever project is
				// Insight.Project.Current at that moment, which need not be this instance, for
				// example while a merge project is being built.
				projectSettings = value;
				Insight.Project.Current.ProjectSettings = ProjectSettings; //Ensures that if this is updated, it is applied to all aspects of the project
			}
		}

		//Performance standard
		public ObservableCollection<RiskGrade> RiskGrades {
			// There is no setter. Replacement goes through the riskgrades field, followed by a
			// manual "RiskGrades" notification.
			get { return riskgrades; }
		}

		#endregion

		#region CTOR

		/// <summary>
		/// Passing false skips loading the default performance standard. MergeWith uses this for
		/// its placeholder project. Risk grades are set first, the sub-projects are built next, and
		/// the combined model database is refreshed last, because that step needs FireProject to
		/// exist.
		/// </summary>
		internal Project(bool asPrimaryProject = true) {
			if (asPrimaryProject) SetDefaultRiskGrades();
			FireProject = new FireMapping.Project();
			GasProject = new GasMapping.Project();
			GeometryProject = new Insight.CreateGeometry.CreateGeometryProject();
			FireProject.RefreshCombinedModelDatabase();//Refreshes all detector data
		}
		#endregion

		#region Standard Project Items

		//Notifies for property change
		internal override void NotifyPropertyChanged(string propertyName) {
			// Lets base-class code raise this class's PropertyChanged event, which only the
			// declaring class can invoke directly.
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, propertyName);
		}

		//Ensures that a new Current Project instantiates the Detect3D class
		internal override void InstantiateCurrentProject() {
			// Overrides the base so that a reset or new project creates a Detect3D Project and
			// installs it through the Current setter.
			Project.Current = new Project(true);
		}

		//Saves the project
		internal override void SaveProject(object param) {
			// In demo mode nothing is written and the user only gets a message.
			if (AppViewModel.CurrentBase.InDemoMode) {
				InsightApp.IssueInfo("Projects cannot be saved in demo mode.", "Demo Feature Limitation");
				return;
			}
			// A project that has never been saved goes through SaveAsProject, which runs its own
			// demo, lock and task checks and asks for a file name.
			if (ProjectPath == null) SaveAsProject(param);
			else {
				// The optimization check sits in the else branch, so it only runs when the work
				// queue is empty. Either prompt ends the save unless the user answers Yes.
				if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0) { if (InsightApp.IssueYesNoWarning("Saving a file while there are tasks remaining is highly unstable.\n\nIt is highly recommended that you wait for the tasks to complete before saving.\n\nProceed with save anyway (not recommended)?", "Save File Warning") != MessageBoxResult.Yes) return; } //Ensures no tasks are remaining, else give option
				else if (Project.Current.FireProject.FireZones.Any(z => z.Optimization != null && z.Optimization.InProgress)) { if (InsightApp.IssueYesNoWarning("Saving a file while an optimization simulation is in progress is highly unstable.\n\nIt is highly recommended that you wait for the simulation to complete before saving.\n\nProceed with save anyway (not recommended)?", "Save File Warning") != MessageBoxResult.Yes) return; }//Ensures no optimizations are currently running, else give option
				// If param is not a SaveOptions the 'as' cast gives null, and Serialize then uses
				// the plain completion callback with no reset.
				Serialize(ProjectPath, false, param as SaveOptions);//Opens file
			}
		}

		//Saves the project as a new file
		internal override void SaveAsProject(object param) {
			if (AppViewModel.CurrentBase.InDemoMode) {
				InsightApp.IssueInfo("Projects cannot be saved in demo mode.", "Demo Feature Limitation");
				return;
			}
			if (Project.Current.Locked) {//You cannot save as a locked project
				InsightApp.IssueInfo("Projects cannot be saved in locked mode.", "Locked Feature Limitation");
				return;
			}
			if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0) { if (InsightApp.IssueYesNoWarning("Saving a file while there are tasks remaining is highly unstable.\n\nIt is highly recommended that you wait for the tasks to complete before saving.\n\nProceed with save anyway (not recommended)?", "Save File Warning") != MessageBoxResult.Yes) return; } //Ensures no tasks are remaining, else give option
			else if (Project.Current.FireProject.FireZones.Any(z => z.Optimization != null && z.Optimization.InProgress)) { if (InsightApp.IssueYesNoWarning("Saving a file while an optimization simulation is in progress is highly unstable.\n\nIt is highly recommended that you wait for the simulation to complete before saving.\n\nProceed with save anyway (not recommended)?", "Save File Warning") != MessageBoxResult.Yes) return; }//Ensures no optimizations are currently running, else give option
			// The dialog only allows the .d3d extension.
			var sfd = new Microsoft.Win32.SaveFileDialog { Title = "Save Project As...", DefaultExt = ".d3d", Filter = "Detect3D Project|*.d3d" };
			// The dialog opens in the folder of the current file when there is one.
			if (ProjectPath != null) sfd.InitialDirectory = System.IO.Path.GetDirectoryName(ProjectPath);
			if (sfd.ShowDialog() == true) {
				// The path and both version stamps are set before Serialize so that they are
				// written into the file. On the next load ResolveLegacyIssues reads
				// AppVersionWhenSaved to decide which legacy corrections are needed.
				ProjectPath = sfd.FileName;
				AppVersionWhenSaved = Detect3DAppSetup.Singleton.CurrentVersion.ToString();
				OSVersionWhenSaved = "64-bit";
				Serialize(ProjectPath, false, param as SaveOptions);
			}
		}

		//Loads the project
		internal override void LoadProject(object param) {
			// Loading is refused outright, with no option to continue, while queued tasks or a
			// running fire-zone optimization exist.
			if (InsightApp.Current.PrimaryWorkUnit.Queue.Count > 0) {//Process check
				InsightApp.IssueError("Projects cannot be loaded while there are outstanding tasks.", "Load File Error");
				return;
			}
			if (Project.Current.FireProject.FireZones.Any(z => z.Optimization != null && z.Optimization.InProgress)) { //Process check
				InsightApp.IssueError("Projects cannot be loaded while an optimization simulation is in progress.", "Load File Error");
				return;
			}
			// Any non-blank param is taken as a path to open without a dialog. Null or whitespace
			// means the user browses for a file.
			bool IsAutoload = (param != null && !string.IsNullOrWhiteSpace(param.ToString()));
			string path = IsAutoload ? param.ToString() : "";
			// A blank project is reset and the file is read straight away, and a null path from
			// the browse dialog cancels the load. A non-blank project is instead closed through
			// CloseProjectAction, with SaveOptions asking for a reset and an open of the chosen
			// path.
			if (IsBlank) {
				if (!IsAutoload) path = BrowseToProjectFile();
				if (path != null) {
					ResetProject();
					Deserialize(path);
				}
			}
			else CloseProjectAction(new SaveOptions(true, true, path));
		}

		/// <summary>
		/// Adds a refusal while any fire-zone optimization is running, then defers to the base
		/// close logic. Returns false when the close did not happen.
		/// </summary>
		internal override bool CloseProjectAction(SaveOptions optionsOnSave = null) {
			if (Project.Current.FireProject.FireZones.Any(z => z.Optimization != null && z.Optimization.InProgress)) { //Process check
				InsightApp.IssueError("Projects cannot be closed while an optimization simulation is in progress.", "Close Project Error");
				return false;
			}
			return base.CloseProjectAction(optionsOnSave);
		}

		//Resets the project down to a blank state
		internal override void ResetProject() {
			// The legend is hidden before the base reset. AddAllEntitiesAfterDeserialization turns
			// it on again when a loaded file has visible contours or isovolumes.
			Project.Current.ProjectSettings.LegendVisible = false;
			base.ResetProject();
		}

		//Clears the project of all output Detect3D data objects (not geom, locations, cameras)
		internal override void Clear() {
			// Base data is cleared first, then every zone in AllZones, then the fire and gas
			// sub-projects. Geometry, locations and cameras are left in place.
			base.Clear();
			foreach (var z in AllZones) z.Clear();
			FireProject.Clear();
			GasProject.Clear();
		}

		//Ensures only the selected items are highlighted
		internal override void UnhighlightAllExcept(object obj) {
			// Each object except obj has its highlight removed; objects are matched with Equals.
			// Subzones are only reached through Current.Zones, so subzones of zones held only in
			// AllZones keep their state.
			base.UnhighlightAllExcept(obj);
			//Geom objects are dealt with in the Insight Project only

			foreach (Zone z in Current.Zones) {
				if (z.Highlighted && !z.Equals(obj)) { z.Highlighted = false; }
				foreach (SubZone sz in z.Subzones) { if (sz.Highlighted && !sz.Equals(obj)) { sz.Highlighted = false; } }
			}
			foreach (Target t in Current.FireProject.Targets) { if (t.Highlighted && !t.Equals(obj)) { t.Highlighted = false; } }
			foreach (Detector fd in Current.FireProject.FlameDetectors) { if (fd.Highlighted && !fd.Equals(obj)) { fd.Highlighted = false; } }
			foreach (Detector fd in Current.GasProject.AllGasDetectors) { if (fd.Highlighted && !fd.Equals(obj)) { fd.Highlighted = false; } }
		}

		//Shows the vertices of all project objects
		internal override List<Point3D> ShowVertices(bool autoInvalidate = true) {
			// Collects the vertices of geometry, locations, detectors and zones, adds them to the
			// viewport's vertices layer as one PointCloud, and returns the same list so callers
			// can use the points.
			List<Point3D> points = new List<Point3D>();
			points.AddRange(Insight.Geometry.Geometry.GetAllVertices()); //Geometry points
			points.AddRange(Location.GetAllVertices()); //Location points
			points.AddRange(Detector.GetAllVertices()); //Detector points
			points.AddRange(Zone.GetAllVertices()); //Zone points
			devDept.Eyeshot.Entities.PointCloud allVertices = new devDept.Eyeshot.Entities.PointCloud(points);
			AppViewModel.Viewport.AddRemoveEntities(allVertices, AppViewModel.Viewport.VerticesLayer, true, autoInvalidate);
			return points;
		}

		//Gets a list of all pickable points in the scene
		internal override List<Point3D> GetPickPoints() {
			// Takes the base pick points and adds detector and zone vertices, so snapping can land
			// on those objects too.
			var pointList = new List<Point3D>();
			pointList.AddRange(base.GetPickPoints());
			pointList.AddRange(Detector.GetAllVertices());
			pointList.AddRange(Zone.GetAllVertices());
			return pointList;
		}

		//Ensures highlighted objects are correctly rehighlighted (new objects are loaded)
		internal override void RecolorHighlights() {
			// Assigning true to objects that are already highlighted re-runs each Highlighted
			// setter, so entities created since the last highlight are colored again. Objects that
			// are not highlighted are left alone, and the viewport is redrawn once at the end.
			Geometry.Where(g => g.Highlighted).ToList().ForEach(g => g.Highlighted = true);
			Zones.ToList().ForEach(z => {
				if (z.Highlighted) z.Highlighted = true;
				z.Subzones.Where(g => g.Highlighted).ToList().ForEach(g => g.Highlighted = true);
			});
			FireProject.Targets.Where(g => g.Highlighted).ToList().ForEach(g => g.Highlighted = true);
			FireProject.FlameDetectors.Where(g => g.Highlighted).ToList().ForEach(g => g.Highlighted = true);
			GasProject.AllGasDetectors.Where(g => g.Highlighted).ToList().ForEach(g => g.Highlighted = true);
			AppViewModel.InvalidateViewport(false);
		}

		//Appends anything required to the recording of project structure data
		internal override void AddToRecordingData(List<string> data) {
			//Zone
			data.Add("NZONES"); data.Add(Zones.Count.ToString());
			// Each entry is written as a tag followed by its count as text, so the list alternates
			// between key and value; for example, three zones add "NZONES" and then "3".
			data.Add("NSUBZONES"); data.Add(SubZones.Count.ToString());
			data.Add("NNULLZONES"); data.Add(NullZones.Count.ToString());
			data.Add("NRISKGRADES"); data.Add(RiskGrades.Count.ToString());

			//Flame detectors
			data.Add("NFLAME"); data.Add(FireProject.FlameDetectors.Count.ToString());

			//Gas detectors
			data.Add("NPOINT"); data.Add(GasProject.PointGasDetectors.Count.ToString());
			// Open-path detectors are written under "NOPEN" from LineGasDetectors, and acoustic
			// detectors under "NACCOUSTIC".
			data.Add("NOPEN"); data.Add(GasProject.LineGasDetectors.Count.ToString());
			data.Add("NACCOUSTIC"); data.Add(GasProject.AcousticDetectors.Count.ToString());
		}

		//Updates all modules in the software (except the geometry inspector)
		internal override void UpdateAllExceptGeometry(object param) {
			// Zone recalculation is queued as a work unit before the sub-project updates run, and
			// a blank sub-project is skipped entirely.
			InsightApp.Current.AddWorkUnit(Zone.UpdateAllAction, null, "Updating Zones");//Ensure zones are recalculated first
			if (!FireProject.IsBlank) FireProject.UpdateAll(null);
			if (!GasProject.IsBlank) GasProject.UpdateAll(null);
		}

		//Notifies a change in the project geometry
		internal override void NotifyGeometryChanged(object param, bool forceUpdate = false) {
			// "Geometry" is raised on every call, before the early return, so bound lists refresh
			// even when no update follows.
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Geometry");

			// The early return only happens for a Geometry object that is not in the project and
			// when forceUpdate is false. Any other param, including null, goes on to mark the
			// project as stale.
			if (!forceUpdate && param is Insight.Geometry.Geometry && !Geometry.Contains(param as Insight.Geometry.Geometry)) return;//If the object is not in the list of geometries, just return

			IsUpToDate = false;//Geom is new, so must update
			// Every zone in AllZones is forced to do a full update, because new geometry can block
			// or expose any of its points.
			AllZones.ToList().ForEach(z => z.ForceFullUpdate = true);
			// The update only starts when AutoUpdate is on. Otherwise the stale flags wait until
			// the user asks for an update.
			if (Project.Current.ProjectSettings.AutoUpdate) UpdateAllExceptGeometry(param);
		}

		//Notifies the project of a geometry visibility change
		internal override void GeometryStateChanged(Insight.Geometry.Geometry g) {
			// Only a geometry object that is no longer up to date invalidates the project. All
			// flame and gas detectors are marked stale, and every zone is forced to do a full
			// update.
			if (!g.IsUpToDate) {
				FireProject.FlameDetectors.ToList().ForEach(d => d.IsUpToDate = false);
				GasProject.AllGasDetectors.ToList().ForEach(d => d.IsUpToDate = false);
				foreach (Zone z in Current.AllZones) {
					z.ForceFullUpdate = true;
					z.IsUpToDate = false;
				}
			}
		}

		//Notifies that some or all display objects have changed (i.e load or create new)
		internal override void NotifyDisplayObjectsChanged(bool fireEvents = true) {
			// Raises change notifications for each collection bound in the UI, including the
			// computed lists such as SubZones and FireAndGasZones, and then asks both sub-projects
			// to do the same.
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Geometry");
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Locations");
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Zones");
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "RiskGrades");
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Groups");
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "AllZones");
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "SubZones");
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "FireAndGasZones");
			Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "CameraList");
			FireProject.NotifyDisplayObjectsChanged();
			GasProject.NotifyDisplayObjectsChanged();
			// With fireEvents false the application-level coverage and project-changed events are
			// not raised, but the property notifications above still are.
			if (fireEvents) Detect3D.ViewModels.AppViewModel.Current.FireCoverageObjectsChanged(null, null);
			if (fireEvents) Detect3D.ViewModels.AppViewModel.Current.FireProjectChanged(null, null);//Notify the module s/w of a change
		}

		internal override void RemoveObjectFromOptimization(object toRemove) {
			// Only Location objects are handled. Each fire zone that has an optimization problem
			// loses the location from its location values, whether or not that optimization has
			// already run.
			if (toRemove is Location) {//Optimizations need to include all locations within the scene
				var loc = toRemove as Location;
				foreach (var z in Project.Current.AllFireAndGasZones) {
					if (z.IsFireZone && z.Optimization != null && z.Optimization.ProblemDefinition != null) {
						// The problem definition of a fire zone is cast to FlameDetectorLayout
						// before its Settings are read.
						var currentProblem = (z.Optimization.ProblemDefinition as FlameDetectorLayout);
						if (currentProblem.Settings.LocationValues.Contains(loc)) {
							currentProblem.Settings.LocationValues.Remove(loc);
							// The notification passes the settings object as the sender but goes
							// through this project's PropertyChanged delegate, and then
							// UpdateAllLocationValues recomputes the values that depend on the
							// list.
							Insight.NotifyPropertyChanged.Raise(PropertyChanged, currentProblem.Settings, "LocationValues");
							currentProblem.Settings.UpdateAllLocationValues();
						}
					}
				}
			}
		}

		internal override void AddObjectToOptimization(object toAdd) {
			// The reverse of RemoveObjectFromOptimization. A new location is only added to
			// fire-zone optimizations that have not run yet, and only when it is not already in
			// the list.
			if (toAdd is Location) {//Optimizations need to include all locations within the scene
				var loc = toAdd as Location;
				foreach (var z in Project.Current.AllFireAndGasZones) {
					if (z.IsFireZone && z.Optimization != null && !z.Optimization.HasRunAtLeastOnce && z.Optimization.ProblemDefinition != null) {
						var currentProblem = (z.Optimization.ProblemDefinition as FlameDetectorLayout);
						if (!currentProblem.Settings.LocationValues.Contains(loc)) {
							currentProblem.Settings.LocationValues.Add(loc);
							Insight.NotifyPropertyChanged.Raise(PropertyChanged, currentProblem.Settings, "LocationValues");
							currentProblem.Settings.UpdateAllLocationValues();
						}
					}
				}
			}
		}

		//Callback from a zone changing
		internal void NotifyCommonZoneChanged(CommonZone zone, object param) {
			// The work is sent to the sub-project that matches the zone's runtime type. A
			// CommonZone that is neither a FireZone nor a GasZone is ignored.
			var fz = zone as FireZone;
			var gz = zone as GasZone;
			if (fz != null) FireProject.NotifyFireZoneChanged(fz, param);
			else if (gz != null) GasProject.NotifyGasZoneChanged(gz, param);
		}

		//Callback from a zone changing
		internal void NotifyZoneChanged(Zone zone, object param = null) {
			// Does nothing unless AutoUpdate is on. Each combined fire or gas zone whose BaseZone
			// is the changed zone (compared with ==) is then regenerated in the background.
			if (FireAndGasZones != null && Project.Current.ProjectSettings.AutoUpdate) foreach (var z in Project.Current.FireAndGasZones) if (z.BaseZone == zone) z.RegenInBackground(); //Regenerate zone if auto updates on
		}

		//Saves the project in one-way mode (cannot be reloaded)
		private void SaveLockedProject(object param) {
			// Locked saving is blocked in demo mode in the same way as a normal save.
			if (AppViewModel.CurrentBase.InDemoMode) {
				InsightApp.IssueInfo("Projects cannot be saved in demo mode.", "Demo Feature Limitation");
				return;
			}
			// The user must answer Yes to the licensing warning. No or closing the prompt returns
			// with nothing changed.
			if (InsightApp.IssueYesNoWarning("Locked project files remove the license information from the fire zones before saving. This results in all fire zones in the project file returning a locked status.\n\nTo unlock these fire zones, users would have to enter new licensing information.\n\nThis option is useful if you wish to distribute project files outside of your organization, but do not wish to include use of your oganization's licenses.\n\nNOTE: This is the only approved method under the End User License Agreement (EULA) to transmit project files outside of your organization.\n\nSaving the locked project file confirms your understanding of the above. Do you wish to continue?", "Locked Project Save") == MessageBoxResult.Yes) {
				var sfd = new Microsoft.Win32.SaveFileDialog { Title = "Save Locked Project As...", DefaultExt = ".d3d", Filter = "Detect3D Project|*.d3d" };
				if (ProjectPath != null) sfd.InitialDirectory = System.IO.Path.GetDirectoryName(ProjectPath);
				if (sfd.ShowDialog() == true) {
					//Record current state to be restored after save
					recordedLocked = new List<bool>(Project.Current.Zones.Count);
					recordedSerials = new List<string>(Project.Current.Zones.Count);
					recordedGUIDS = new List<Guid>(Project.Current.Zones.Count);
					// Iterates the zones field, which is the same collection the Zones property
					// returns.
					foreach (var z in Project.Current.zones) {
						recordedLocked.Add(z.Locked);
						recordedSerials.Add(z.License.Serial);
						recordedGUIDS.Add(z.ID);
					}
					//Update states
					Project.Current.locked = true;
					foreach (var z in Project.Current.Zones) {
						z.Locked = true;
						// The serial is blanked and a new ID is generated, so the written file
						// holds neither this organisation's license serials nor the original zone
						// IDs.
						z.License.Serial = "";
						z.GenerateGUID();
					}
					// asLocked true makes Serialize use SerializeLocked_WorkCompleted, which
					// restores the captured zone state after the write. Cancelling the dialog
					// skips all the changes above.
					Serialize(sfd.FileName, true);//Serializes the project
				}
			}
		}

		//Merges another d3d file into this one
		internal void MergeWith(MergeOptions options) {
			// The options are stored before the extension check so that the queued DoWork and
			// completion steps can read them. Files that are neither .d3d nor .ifx are ignored
			// without a message.
			MergeOptions = options;
			if (System.IO.Path.GetExtension(options.Path.ToLower()) == ".d3d") {//Check for d3d
				// The placeholder is built with asPrimaryProject false so that it does not load
				// the default performance standard. Merge_DoWork replaces it with the deserialized
				// file.
				MergeProject = new Project(false);
				InsightApp.Current.AddWorkUnit(this.Merge_DoWork, this.Merge_WorkCompleted, "Merging file");
			}
			else if (System.IO.Path.GetExtension(options.Path.ToLower()) == ".ifx") { //Check for ifx
				InsightApp.Current.AddWorkUnit(this.MergeInflux_DoWork, this.MergeInflux_WorkCompleted, "Merging file");
			}
		}

		private void SetDefaultRiskGrades() {
			// The saved default performance standard is used when it can be loaded. Otherwise the
			// built-in set of grades is used in its place.
			if (!LoadDefaultPerformanceStandard()) {
				riskgrades = new ObservableCollection<RiskGrade> {
					new RiskGrade("Grade A", System.Drawing.Color.Red, 1.0, 5.0, 1.0, false, false),
					new RiskGrade("Grade B", System.Drawing.Color.Orange, 1.0, 5.0, 2.0, false, false),
					new RiskGrade("Grade C", System.Drawing.Color.Yellow, 1.0, 5.0, 3.0, false, false),
					new RiskGrade("Default Grade", System.Drawing.Color.LightGray, 1.0, 5.0, 1.0, true, true)
				};
				Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "RiskGrades");
			}
		}

		internal void ImportPerformanceStandard(object obj) {
			// Adapts the command's object parameter to the string overload. An empty path makes it
			// open the file dialog.
			this.ImportPerformanceStandard("");
		}

		//Imports a perf standard from an XML
		internal bool ImportPerformanceStandard(string path = "") {
			// A performance standard can only be imported while the project has no zones, since
			// zones and subzones refer to specific risk grade objects.
			if (AllZones.Count > 0) {
				InsightApp.IssueInfo("A performance standard cannot be loaded into a project that contains zones.", "Performance Standard Import Error");
			}
			else {
				// A blank path opens a dialog that accepts .xml and .d3dps files. Cancelling
				// returns false.
				if (String.IsNullOrWhiteSpace(path)) {
					var ofd = new Microsoft.Win32.OpenFileDialog { Title = "Import Performance Standard", DefaultExt = ".xml", Filter = "All Performance Standard Files|*.xml;*.d3dps|XML Files|*.xml|Detect3D Performance Standard|*.d3dps", Multiselect = false };
					if (ofd.ShowDialog() != true) return false;
					path = ofd.FileName;
					if (path == null) return false;
				}
				ObservableCollection<RiskGrade> newPerfStandard = new ObservableCollection<RiskGrade>();
				Exception excep;
				// On a successful parse the user is asked whether to overwrite. Answering No
				// returns false and leaves the current grades in place.
				if (TryDeserializePerformanceStandard(path, ref newPerfStandard, out excep)) {
					if (InsightApp.IssueYesNoQuestion("Overwrite current performance standard with imported standard?", "Overwrite Confirmation") == MessageBoxResult.Yes) {
						this.riskgrades = newPerfStandard;
						Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "RiskGrades");
						// The default grade becomes the first grade flagged IsDefault, or the
						// first grade when none is flagged, so the imported collection must hold
						// at least one grade.
						RiskGrade.Default = this.riskgrades.FirstOrDefault(rg => rg.IsDefault);
						if (RiskGrade.Default == null) RiskGrade.Default = this.riskgrades[0];
						// The zone, subzone and risk grade input controls are reset so they do not
						// keep showing grades from the replaced standard.
						Detect3DUserInterface.addFireAndGasZoneUserControl.Reset();
						Detect3DUserInterface.addSubzoneUserControl.Reset();
						Detect3DUserInterface.addRiskGradeUserControl.Reset();
						return true;
					}
				}
				else if (excep != null) {
					var ew = new ExceptionWindow(excep);
					ew.Show();
				}
				else InsightApp.IssueError("The performance standard was not loaded correctly", "");
			}
			return false;
		}

		//Exports an XML
		internal void ExportPerformanceStandard(object obj = null) {
			// The export dialog picks the path. A null path, for example after a cancel, makes the
			// string overload return false without writing anything.
			ExportPerformanceStandard(Export.ExportDialog(ExportFileTypes.XML), true);
		}

		internal bool ExportPerformanceStandard(string path, bool showConfirmation) {
			if (path != null) {
				try {
					// FileMode.Create overwrites an existing file. The XML is the same format that
					// TryDeserializePerformanceStandard reads with the same serializer type.
					using (var stream = System.IO.File.Open(path, System.IO.FileMode.Create)) {
						var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<RiskGrade>));
						xmlSerializer.Serialize(stream, this.RiskGrades);
					}
					if (showConfirmation) InsightApp.NewPunchyNotificationWindow("","Performance Standard exported successfully.",2);
					return true;
				}
				catch (Exception e) {
					// Any failure while opening or writing is shown in an exception window and
					// reported as false.
					new ExceptionWindow(e, false);
					return false;
				}
			}
			else return false;
		}

		internal void SaveDefaultPerformanceStandard(bool notify = true) {
			// Writes to the default standard path without the export confirmation, then shows its
			// own message when notify is true. A failed write shows nothing apart from the
			// exception window from the export.
			if (this.ExportPerformanceStandard(Detect3DAppSetup.Singleton.DefaultPerformanceStandardPath,false)) {
				if (notify) InsightApp.NewPunchyNotificationWindow("", "Default Performance Standard saved successfully.",2);
			}
		}

		internal bool LoadDefaultPerformanceStandard() {
			// Returns true only when a default standard was loaded and installed. Any exception is
			// swallowed and gives false, and the constructor's SetDefaultRiskGrades then falls
			// back to the built-in grades.
			var newPerfStandard = new ObservableCollection<RiskGrade>();
			try {
				if (System.IO.File.Exists(Detect3DAppSetup.Singleton.DefaultPerformanceStandardPath)) {
					if (TryDeserializePerformanceStandard(Detect3DAppSetup.Singleton.DefaultPerformanceStandardPath, ref newPerfStandard)) {
						this.riskgrades = newPerfStandard;
						// Single needs exactly one grade flagged IsDefault. Zero or several flags
						// throw, which is caught below and returns false, even though riskgrades
						// has already been replaced at this point.
						RiskGrade.Default = this.riskgrades.Single(r => r.IsDefault == true);
						Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "RiskGrades");
						return true;
					}
				}
				else {//Else if using the old filename, convert and delete
					// The old file path is only checked when no file exists at the current default
					// path.
					if (System.IO.File.Exists(Detect3DAppSetup.Singleton.OldDefaultPerformanceStandardPath)) {
						if (TryDeserializeOldFormatPerformanceStandard(Detect3DAppSetup.Singleton.OldDefaultPerformanceStandardPath, ref newPerfStandard)) {
							this.riskgrades = newPerfStandard;
							RiskGrade.Default = this.riskgrades.Single(r => r.IsDefault == true);
							Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "RiskGrades");
							// After conversion the standard is written to the current default path
							// and the old file is deleted. A failure in either step is ignored and
							// the method still returns true.
							try {
								SaveDefaultPerformanceStandard(false);
								System.IO.File.Delete(Detect3DAppSetup.Singleton.OldDefaultPerformanceStandardPath);
							}
							catch (Exception) {

							}
							return true;
						}
					}
				}
			}
			catch (Exception) {

			}
			return false;
		}

		//Deserialize the Default Performance Standard
		internal bool TryDeserializePerformanceStandard(string path, ref ObservableCollection<RiskGrade> performanceStandard) {
			// Convenience overload for callers that do not need the exception.
			Exception ex = null;
			return TryDeserializePerformanceStandard(path,ref performanceStandard,out ex);
		}

		/// <summary>
		/// Returns true only when a non-null collection came out. Every failure is caught and
		/// handed back through exception, which is null when the file parsed to something that is
		/// not a risk grade collection.
		/// </summary>
		internal bool TryDeserializePerformanceStandard(string path, ref ObservableCollection<RiskGrade> performanceStandard, out Exception exception) {
			exception = null;
			try {
				//Perform a quick check to see if the file is in the old format
				var oldFormat = false;
				try {
					// A file counts as old format when any single line holds both the opening and
					// closing GasCloudDiameter tags. If reading fails here the check stays false,
					// and the OpenRead below then throws and records the error.
					oldFormat = System.IO.File.ReadAllLines(path).Any(s => s.Contains("<GasCloudDiameter>") && s.Contains("</GasCloudDiameter>"));
				}
				catch {
					//Do nothing
				}

				if (oldFormat) {//Fudge here to deserialize the old format if requested
					// The old-format parser adds into the collection it is given. Both callers
					// pass a new empty collection, so the result holds only the file's grades.
					if (!TryDeserializeOldFormatPerformanceStandard(path, ref performanceStandard)) throw new Exception("XML Deserialization of old format performance standard file was unsuccessful.");
				}
				else {
					using (var stream = System.IO.File.OpenRead(path)) {
						var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<RiskGrade>));
						// The 'as' cast gives null for XML that deserializes to another type, and
						// the return below then reports false.
						performanceStandard = xmlSerializer.Deserialize(stream) as ObservableCollection<RiskGrade>;
					}
				}
				return performanceStandard != null;
			}
			catch (Exception e) {
				exception = e;
				return false;
			}
		}

		//Deserializes a performance standard file that was constructed in a previous software version (with or without the 'Gas Cloud Diameter' property in the project options
		internal bool TryDeserializeOldFormatPerformanceStandard(string path, ref ObservableCollection<RiskGrade> performanceStandard) {
			try {
				// Reads the file line by line. A line whose tag is RiskGrade starts a new grade
				// and appends it at once, and any other line sets one property, with the tag read
				// between "<" and ">" and the value between ">" and "</"; for example,
				// "<Name>Grade A</Name>" sets Name to "Grade A". Unknown tags are ignored, and
				// values before the first RiskGrade line go to an initial grade that is never
				// added.
				var defString = System.IO.File.ReadAllLines(path).ToList();
				RiskGrade currentRiskGrade = new RiskGrade();
				for (int j = 0; j < defString.Count; j++) {
					var tag = Utilities.GetStringBetween(defString[j], "<", ">");
					if (tag == "RiskGrade") {//If a new element
						currentRiskGrade = new RiskGrade();//Instantiate blank
						performanceStandard.Add(currentRiskGrade);//Add to the global collection
					}
					else {
						var value = Utilities.GetStringBetween(defString[j], ">", "</");
						//Populate properties
						switch (tag) {
							case "Name": currentRiskGrade.Name = value; break;
							case "Description": currentRiskGrade.Description = value; break;
							case "ColorHtml": currentRiskGrade.ColorHtml = value; break;
							case "FOVMultiplier": currentRiskGrade.SetFOVMultiplier(double.Parse(value)); break;
							// Old files store lengths as plain numbers, which are read as meters.
							case "GasCloudDiameter": currentRiskGrade.SetCloudDiameter(new LengthPoint(double.Parse(value), LengthUnit.meters)); break;
							case "DefaultExpansionRadius": currentRiskGrade.DefaultExpansionRadius = new LengthPoint(double.Parse(value), LengthUnit.meters); break;
							case "IsDefault": currentRiskGrade.SetDefaultValue(bool.Parse(value)); break;
							case "IsHidden": currentRiskGrade.IsHidden = bool.Parse(value); break;
							case "OneOrMore": currentRiskGrade.OneOrMore = double.Parse(value); break;
							case "TwoOrMore": currentRiskGrade.TwoOrMore = double.Parse(value); break;
							case "CoverageTargetSet": currentRiskGrade.CoverageTargetSet = bool.Parse(value); break;
						}
					}
				}
				return true;
			}
			catch (Exception) {
				return false;
			}
		}
		#endregion

		#region Detect3D specific functions

		//Initializes all openGL strings (Call at initialization as opposed to working with a busy load)
		internal override void InitOpenGLText() {
			// A temporary detector builds its compass entities, which are added to the preview
			// layer and then removed straight away, so their text gets set up without anything
			// staying on screen.
			FlameDetector temp = new FlameDetector(true);
			var arrowsCompass = temp.GenerateAzimuthCompassEntities();
			AppViewModel.Viewport.AddRemoveEntities(arrowsCompass, AppViewModel.Viewport.PreviewLayer, true, true);
			AppViewModel.Viewport.AddRemoveEntities(arrowsCompass, AppViewModel.Viewport.PreviewLayer, false, true);
		}

		//Finds and returns the maximum FOV multiplier defined by the user in the risk grade definitions
		internal double MaxFOVMultiplier() {
			// Takes the largest FOV multiplier over all grades. Max throws on an empty RiskGrades
			// collection.
			return RiskGrades.Select(rg => rg.FOVMultiplier).Max();
		}

		//Finds and returns the maximum cloud diameter defined by the user in the risk grade definitions
		internal double MaxCloudDiameter() {
			// Takes the larger of the largest low-alarm and the largest high-alarm cloud diameter
			// over all grades, for example 2.5 and 5 give 5.
			return Math.Max(
				RiskGrades.Select(rg => rg.GasCloudDiameterLoAlarm.Value).Max(),
				RiskGrades.Select(rg => rg.GasCloudDiameterHiAlarm.Value).Max()
			);
		}

		//Actions on deserialization of the d3d file
		internal override void DeserializeWorkCompleteActions() {
			// error is filled in earlier during deserialization. When it is null, the scene is
			// rebuilt, the window title and recent-files list are updated, and the detector models
			// are checked.
			if (error == null) {
				AddAllEntitiesAfterDeserialization();//Cleanup items
				if (Project.Current.ProjectPath != null) {
					Application.Current.MainWindow.Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " : " + System.IO.Path.GetFileName(ProjectPath);

				}
				Detect3DAppSetup.Singleton.AddToRecentFilesQueue(Project.Current.ProjectPath);
				// When CheckModels(true) fails, the notification window is closed at once and
				// CheckModels(false) runs, and ChangeSinceSaved is not cleared on this path.
				if (!Project.Current.FireProject.CheckModels(true)) {
					InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();
					Project.Current.FireProject.CheckModels(false);
				}
				else {
					Project.Current.ChangeSinceSaved = false;
					InsightApp.Current.NotificationWindow.HideWindow("Project loaded successfully.", true);
				}
			}
			else {
				// On failure the error is shown modally, then cleared so that it does not leak
				// into the next load, and the file is dropped from the recent-files list.
				InsightApp.Current.NotificationWindow.HideWindowNow();
				ExceptionWindow ew = new ExceptionWindow(error, false, "Project loading failed");
				ew.ShowDialog();
				error = null;
				Detect3DAppSetup.Singleton.RemoveFromRecentFilesQueue(openPath);
			}
			// The viewport redraw and the loaded event happen whether the load succeeded or
			// failed.
			AppViewModel.InvalidateViewport(false);
			Detect3D.ViewModels.AppViewModel.Current.FireProjectLoaded(null,null);
		}

		//Actions to be performed during deserialization
		internal override void DeserializationProcessing() {
			// Status text goes through InUIThread. Geometry octrees are rebuilt first, and flame
			// detectors are only recalculated when at least one of them has
			// UpdateOnDeserialization set.
			InsightApp.InUIThread(() => InsightApp.Current.NotificationWindow.UpdateText("Processing geometry..."));
			Insight.Geometry.Geometry.UpdateAllOctree(this);
			if (FireProject.FlameDetectors.Any(d => d.UpdateOnDeserialization)) {
				InsightApp.InUIThread(() => InsightApp.Current.NotificationWindow.UpdateText("Calculating flame detectors..."));
				FlameDetector.UpdateAllUpToDate(FireProject);
			}
			InsightApp.InUIThread(() => InsightApp.Current.NotificationWindow.UpdateText("Finalizing..."));
		}

		//Adds missing scene items to the project entities
		internal override void AddAllEntitiesAfterDeserialization() {
			//Add all entities to the viewport
			AppViewModel.HoldViewportInvalidate = true;//Stops re-invalidation from occuring
			// HoldViewportInvalidate stays true until near the end of this method, so the many
			// entity additions below do not each trigger a redraw. The viewport is cleared except
			// for its standard layers before anything is added.
			AppViewModel.Viewport.ClearButKeepStandardLayers();
			// A file with no default grade is brought up to date: each grade gets an FOV
			// multiplier of 1 and the project's cloud diameter, and a "Null Grade" entry is
			// appended to act as the default.
			if (!RiskGrades.Any(rg => rg.IsDefault)) {//Pre perf standard project file (i.e Before 1.9.11)
				foreach (var rg in RiskGrades) {
					rg.SetFOVMultiplier(1d);
					rg.SetCloudDiameter(this.ProjectSettings.CloudDiameter);
				}
				//Add new default risk grade
				RiskGrades.Add(
					new RiskGrade("Null Grade", System.Drawing.Color.LightGray, 1.0, this.ProjectSettings.CloudDiameter.Value, 1.0, true, true)
				);
				foreach (var z in this.AllFireAndGasZones) {//All zones/subzones need to be assigned an RG
					for (int i = 0; i < z.RiskGradeCoverage.Count; i++) {
						// Coverage slots without a grade get the grade at the same index, clamped
						// to the last one. For example, with three old grades plus the Null Grade,
						// slot 5 gets Min(5, 3) = 3, the Null Grade.
						if (z.RiskGradeCoverage[i].AssociatedRiskGrade == null) z.RiskGradeCoverage[i].AssociatedRiskGrade = RiskGrades[Math.Min(i, RiskGrades.Count - 1)];
					}
					// A zone's overall coverage falls back to the risk grade of its base zone.
					if (z.Coverage.AssociatedRiskGrade == null) z.Coverage.AssociatedRiskGrade = z.BaseZone.RiskGrade;
				}
				// When the project's cloud diameter is not 5, each gas zone's combustible data
				// stored under the key for 5 is moved to a key using the project diameter, and a
				// zero-filled toxic array of numPoints entries is added under a matching key. For
				// example, a diameter of 10 moves the data to (CombustibleGas, 10, 100, 10).
				if (this.ProjectSettings.CloudDiameter.Value != 5) {//Ensures default 5m non-cached data is moved to 2.5 cache
					var refGas = new CoverageReference(CoverageType.CombustibleGas, this.ProjectSettings.CloudDiameter.Value, 100, this.ProjectSettings.CloudDiameter.Value);
					var refToxic = new CoverageReference(CoverageType.ToxicGas, this.ProjectSettings.CloudDiameter.Value, 100, this.ProjectSettings.CloudDiameter.Value);
					var refC = new CoverageReference(CoverageType.CombustibleGas, 5, 100, 5);
					foreach (var z in GasProject.GasZones) {
						z.PointVisibility.Add(refGas, z.PointVisibility[refC]);//Copy the 5 data to 100% @ 10m
						z.PointVisibility.Remove(refC);//Delete the 5 data
						z.PointVisibility.Add(refToxic, new sbyte[z.BaseZone.numPoints]);//Add the toxic data
					}
				}
				// When any point or open-path detector uses a custom cloud diameter, the user is
				// warned and every gas zone is marked stale, because results now depend on the
				// risk grades instead.
				if (GasProject.PointGasDetectors.Any(d => d.cloudDiameterSource == CloudDiameterMode.Custom) || GasProject.LineGasDetectors.Any(d => d.cloudDiameterSource == CloudDiameterMode.Custom)) {
					//Legacy code to handle older point/open path detectors
					InsightApp.IssueWarning("Custom cloud diameters were used in this project.\n\nThis feature is now integrated into the risk grade definitions, rather than the detectors.\n\nGas mapping results may change as a result - please 'Update All' once the project is loaded.", "Custom Cloud Sizes Detected");
					foreach (var z in GasProject.AllGasZones) z.IsUpToDate = false;
				}
			}
			// RiskGrade.Default is set again from this project's own list so that it refers to an
			// object in RiskGrades. First throws if no grade is flagged default, but the block
			// above guarantees one for files that lacked it.
			RiskGrade.Default = this.RiskGrades.First(rg => rg.IsDefault);//Deserialized Risk grade objects are not identical to Current.RiskGrades resulting in no correct referencing after deserialization
			// A new geometry project is created and initialized rather than keeping the
			// deserialized one.
			GeometryProject = new CreateGeometryProject();
			GeometryProject.InitializeProject(null);//Ensures geometry project starts in the correct mode
			// Legacy corrections run before NotifyProjectChanged, so settings and the database are
			// refreshed against data that has already been corrected.
			ResolveLegacyIssues();//Resolves issues of older projects
			NotifyProjectChanged();//Ensures all aspects of the project are up to date
			if (ProjectSettings.AutoHighlightColor.Name == "0") ProjectSettings.AutoHighlightColor = System.Drawing.Color.FromArgb(210,System.Drawing.Color.Red);

			InsightApp.Current.NotificationWindow.UpdateText("Adding Geometry...");
			// Scene entities are added in a fixed order: geometry, locations, zones, then
			// detectors after the project database has been refreshed, then targets.
			foreach (var g in Geometry) g.AddEntitiesAfterDeserialization();

			InsightApp.Current.NotificationWindow.UpdateText("Adding Locations...");
			Location.AddAllEntitiesAfterDeserialization(null);

			InsightApp.Current.NotificationWindow.UpdateText("Adding Zones...");
			AllZones.ToList().ForEach(zone => zone.AddEntitiesAfterDeserialization());

			InsightApp.Current.NotificationWindow.UpdateText("Adding Detectors...");
			FireProject.RefreshProjectDatabase();
			FireProject.FlameDetectors.ToList().ForEach(fd => fd.AddEntitiesAfterDeserialization());
			GasProject.AllGasDetectors.ToList().ForEach(detector => detector.AddEntitiesAfterDeserialization());
			InsightApp.Current.NotificationWindow.UpdateText("Adding Targets...");
			if (FireProject.Targets != null) FireProject.Targets.ToList().ForEach(t => t.AddEntitiesAfterDeserialization());

			foreach (var z in AllFireAndGasZones) {
				// Point visibility is rebuilt only for zones that are not up to date and whose
				// stored arrays do not all have one entry per zone point.
				if (!z.IsUpToDate && z.PointVisibility != null && z.PointVisibility.Any(v => v.Value.Length != z.BaseZone.numPoints)) z.InitializePointVisibility();
			}

			InsightApp.Current.NotificationWindow.UpdateText("Adding Contours...");
			FireProject.Contours.ToList().ForEach(c => c.AddEntitiesAfterDeserialization());
			GasProject.Contours.ToList().ForEach(c => c.AddEntitiesAfterDeserialization());

			InsightApp.Current.NotificationWindow.UpdateText("Adding Isovolumes...");
			FireProject.Isovolumes.ToList().ForEach(c => c.AddEntitiesAfterDeserialization());
			GasProject.Isovolumes.ToList().ForEach(c => c.AddEntitiesAfterDeserialization());

			// Bound collections are refreshed once all objects are in the scene, before
			// optimization surfaces are regenerated.
			Project.Current.NotifyDisplayObjectsChanged();

			InsightApp.Current.NotificationWindow.UpdateText("Regenerating Surfaces...");
			// Each fire zone that has an optimization regenerates its problem definition's
			// surfaces.
			foreach (var z in FireProject.FireZones) if (z.Optimization != null) z.Optimization.ProblemDefinition.PostDeserializationActions();

			InsightApp.Current.NotificationWindow.UpdateText("Validating licenses...");
			// Zones are only validated against licenses when the app is in zone-licensing mode.
			if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing) Zone.ValidateAllZones();

			// The legend is shown when any contour or isovolume is visible, which undoes the
			// hiding done in ResetProject.
			ProjectSettings.LegendVisible = AllContours.Any(c => c.Visible) || AllIsovolumes.Any(i => i.Visible);

			FireProject.RefreshProjectDatabase();
			// Both databases are refreshed last so that detectors added above are included.
			FireProject.RefreshCombinedModelDatabase();//Refreshes all detector data

			// Redraw is allowed again, the view is fitted twice and the edges are set before the
			// final full redraw.
			AppViewModel.HoldViewportInvalidate = false;
			AppViewModel.Viewport.ZoomFit();
			AppViewModel.Viewport.ZoomFit();// It takes a double zoom fit to get the right pan to center.
			InsightAppSetup.Singleton.SetEdges();
			AppViewModel.InvalidateViewport(true);
			// A locked file gets a notice. ChangeSinceSaved and IsLoading are then reset so that
			// the entity additions above do not count as user changes.
			if (Locked) InsightApp.IssueInfo("The loaded project file has been LOCKED by another user.\n\nLocked project files are intended for viewing only. For this reason, certain features have been disabled.\n\nOnce the project is unloaded from the software, the full functionality will return.", "Locked Project Loaded");
			ChangeSinceSaved = false;
			IsLoading = false;
		}

		//Resolves any depreciated or legacy issues
		internal override void ResolveLegacyIssues() {
			// A null AppVersionWhenSaved marks a file saved before the version was stamped. For
			// such files only the All* zone collections are rebuilt from the visible ones when
			// they are missing.
			if (AppVersionWhenSaved == null) {//Pre 2.16 projects
				if (AllZones == null) {
					AllZones = new ObservableCollection<Zone>();
					foreach (var z in Zones) AllZones.Add(z);
				}
				if (FireProject.AllFireZones == null) {
					FireProject.AllFireZones = new ObservableCollection<FireZone>();
					foreach (var z in FireProject.FireZones) FireProject.AllFireZones.Add(z);
				}
				if (GasProject.AllGasZones == null) {
					GasProject.AllGasZones = new ObservableCollection<GasZone>();
					foreach (var z in GasProject.GasZones) GasProject.AllGasZones.Add(z);
				}
			}
			else {//Pre 2.12 projects
				Version ver;
				var versionWithEquipmentHeight = new Version(2, 12);
				// An unparsable version, or one older than 2.12, makes the equipment subzones of
				// up-to-date zones recalculate. For example, "2.11.3" gives 2.12 > 2.11.3 and
				// recalculates, while "2.12" does not.
				if (!Version.TryParse(AppVersionWhenSaved, out ver) || (versionWithEquipmentHeight > ver)) {//Make 3.5 equipment height adjust for old zones only
					foreach (var z in AllZones) {
						if (z.IsUpToDate) {
							foreach (var sz in z.Subzones.Where(s => s.Type == SubzoneType.Equipment)) sz.Recalculate();
						}
					}
				}
			}
			//All < 2.18.5. This was the release that fixed Gas exposure values. The bug was not present in 2.18.5 release.
			foreach (var zone in GasProject.GasZones) {
				// This runs for every file. A gas zone is only rekeyed when every key has Value2
				// equal to 0; zones with any other key are left unchanged.
				var allRefs = zone.PointVisibility.Keys.ToList();
				if (allRefs.All(r => r.Value2 == 0)) {
					//Readjust for 2.16 and below
					var newGlobalRefs = RiskGrades.Select(rg => rg.GetReference(false)).ToList();
					var newVis = new List<CoverageReference>();
					for (int i = 0; i < allRefs.Count; i++) {
						if (newGlobalRefs.Any(rg => rg.Type == allRefs[i].Type && rg.Value == allRefs[i].Value)) newVis.Add(newGlobalRefs.First(rg => rg.Type == allRefs[i].Type && rg.Value == allRefs[i].Value));
						else newVis.Add(new CoverageReference(allRefs[i].Type, allRefs[i].Value, 100, allRefs[i].Value3 == 0 ? allRefs[i].Value : allRefs[i].Value3));
					}
					//Finalize
					var newVisDict = new Dictionary<CoverageReference, sbyte[]>(zone.PointVisibility.Count);
					int c = 0;
					foreach (var kv in zone.PointVisibility) {
						newVisDict.Add(newVis[c], kv.Value);
						c++;
					}
					zone.PointVisibility = newVisDict;//Updated
				}
			}
		}

		//Operations to perform after deserialiation (i.e. making adjustments for updates to the software etc)
		internal override void PostDeserializationAction(string path, bool setAsCurrent = true) {
			// The project only becomes current when running as the Detect3D product. Otherwise it
			// is only repaired and given its path.
			setAsCurrent = setAsCurrent && InsightAppSetup.ThisProduct == Products.Detect3D;
			// Null zone collections are rebuilt from Zones, FireZones and GasZones, and a null
			// Groups becomes empty, so later code can enumerate them without null checks.
			if (AllZones == null) {
				AllZones = new ObservableCollection<Zone>();
				foreach (var z in Zones) AllZones.Add(z);
			}
			if (FireProject.AllFireZones == null) {
				FireProject.AllFireZones = new ObservableCollection<FireZone>();
				if (FireProject.FireZones != null) foreach (var z in FireProject.FireZones) FireProject.AllFireZones.Add(z);
			}
			if (GasProject.AllGasZones == null) {
				GasProject.AllGasZones = new ObservableCollection<GasZone>();
				if (GasProject.GasZones != null) foreach (var z in GasProject.GasZones) GasProject.AllGasZones.Add(z);
			}
			if (Groups == null) Groups = new ObservableCollection<DetectorGroup>();
			// True only when there is at least one zone and every zone is either locked or not
			// network-licensed. For example, one locked zone and one unlocked zone without network
			// licensing give true, a single unlocked network-licensed zone gives false, and no
			// zones give false.
			UsesZoneLicensing = AllZones.Count > 0 && AllZones.All(z => z.Locked || !z.License.IsNetworkLicensed);
			// Throwing here aborts the load: in zone-licensing mode a file with zones that do not
			// use zone licensing is refused, and so is a file with more than four risk grades.
			if (AllZones.Count > 0 && !UsesZoneLicensing && Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing) throw new Exception("This project file cannot be loaded into Detect3D when Zone Licensing is active. Please select an alternative licensing mode.");
			//Note: Do not remove risk grades - they may be required for recovery/merge purposes
			if (Detect3DAppSetup.Singleton != null && (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing) && RiskGrades.Count > 4) throw new Exception("There are more risk grades in this project file than is allowed when Zone Licensing is active.");
			// The old current project is cleared before this one replaces it, and listeners are
			// then told that the current project changed.
			if (setAsCurrent) {
				Project.Current.Clear();
				Project.Current = this;
				AppViewModel.CurrentBase.FireCurrentProjectChanged(null, null);
			}
			// The path field is set even when the project is not made current.
			projectPath = path;
		}

		//Re-sets the recorded details after serialization of a locked project
		private void RestoreAfterLockedProject() {
			// The project is always unlocked. Zone state is only restored when all three recorded
			// lists match the current zone count; otherwise the method returns early and the lists
			// are not cleared.
			Project.Current.Locked = false;
			if (recordedLocked.Count != Project.Current.Zones.Count || recordedGUIDS.Count != Project.Current.Zones.Count || recordedSerials.Count != Project.Current.Zones.Count) return;
			for (int i = 0; i < Project.Current.Zones.Count; i++) {
				Project.Current.Zones[i].Locked = recordedLocked[i];
				Project.Current.Zones[i].SetGUID(recordedGUIDS[i]);
				Project.Current.Zones[i].License.Serial = recordedSerials[i];
			}
			recordedSerials.Clear();
			recordedGUIDS.Clear();
			recordedLocked.Clear();
		}
		#endregion

		#region Serialize and Deserialize

		//Serializes the data to the specified path
		internal override void Serialize(string path, bool asLocked = false, SaveOptions options = null, bool useTempfile = true) {
			// More than four risk grades stop the save in zone-licensing mode or for a project
			// that uses zone licensing. This happens before any state changes, so a locked save
			// that stops here does not restore the zones.
			if (Detect3DAppSetup.Singleton != null) {
				if ((Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing) || Project.Current.UsesZoneLicensing) {
					if (Project.Current.RiskGrades.Count > 4) {
						InsightApp.IssueError("The number of risk grades exceeds the limit of 4 allowed by the licensing of this project.", "Zone Licensing Limitation");
						return;
					}
				}
			}

			try {
				savePath = path;
				// When a temp file is used and the target already exists, data is written next to
				// it with ".tmp" placed before the extension, for example "plant.d3d" becomes
				// "plant.tmp.d3d", so a failed write leaves the existing file untouched. Otherwise
				// it writes straight to path.
				saveTempPath = (useTempfile && System.IO.File.Exists(path)) ? System.IO.Path.ChangeExtension(path, ".tmp" + System.IO.Path.GetExtension(path)) : path;
				// Pick tools are cleared before the work unit is queued because they cannot be
				// written with the project.
				AppViewModel.Viewport.ResetAllPickTools();//Remove all pick tools which cannot be serialized in this version of the software

				//This determines the actions which take place after program completion
				if (!asLocked) {
					InsightApp.Current.NewNotificationWindow("Saving Project","Writing file...");
					Action workDoneAction = this.Serialize_WorkCompleted;
					// SaveOptions with ResetProject select a completion that resets the project,
					// and OpenNewProject picks the version that also opens another file. Without
					// options the plain completion is used.
					if (options != null && options.ResetProject) workDoneAction = options.OpenNewProject ? this.SerializeWithResetAndOpen_WorkCompleted : this.SerializeWithReset_WorkCompleted;
					InsightApp.Current.AddWorkUnit(this.Serialize_DoWork, workDoneAction, "Saving Project File...");
				}
				else {
					InsightApp.Current.NewNotificationWindow("Saving Locked Project", "Writing file...");
					// A locked save always uses SerializeLocked_WorkCompleted, which restores the
					// zones whatever the outcome.
					InsightApp.Current.AddWorkUnit(this.Serialize_DoWork, this.SerializeLocked_WorkCompleted, "Saving Locked Project File...");
				}
			}
			catch (Exception e) {
				InsightApp.IssueError(e, "Save Project Error");
				// When queuing the save fails, a locked save restores the zone licenses, IDs and
				// lock flags right away.
				if (asLocked) RestoreAfterLockedProject();
			}
		}

		protected override void SerializeThisProject(System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf, System.IO.Stream fs) {
			// The base save pipeline calls this to write the object graph through the formatter it
			// supplies.
			bf.Serialize(fs, this);
		}

		//Actions to perform after serializing a locked project
		private void SerializeLocked_WorkCompleted() {
			//If this was a temporarily saved file, attempt to overwrite the main but restore if errors occur
			if (savePath != saveTempPath) {
				// When a temp file was written, File.Replace swaps it in over the target. Zone
				// state is restored on success and on failure alike.
				try {
					System.IO.File.Replace(saveTempPath, savePath, null);
					InsightApp.Current.NotificationWindow.HideWindow("Locked project saved successfully.", true);
					RestoreAfterLockedProject();
				}
				catch (Exception e) {
					InsightApp.Current.NotificationWindow.HideWindowNow();
					InsightApp.IssueError("Save project did not complete. The following exception was thrown:\n\n" + e.Message + "", "Save Project Error");
					RestoreAfterLockedProject();
				}
			}
			else {
				InsightApp.Current.NotificationWindow.HideWindow("Project saved successfully.", true);
				RestoreAfterLockedProject();
			}
			// Recording the save happens after the restore, whichever branch ran.
			RecordData("SAVELOCKED");
		}
		#endregion

		#region Merge and MergeInflux

		//Deserializes the object with all entities at runtime
		private void Merge_DoWork() {
			// error is cleared at the start so the completion step only sees this run's result.
			// The notification window is created through the Dispatcher because windows belong to
			// the UI thread.
			error = null;
			Application.Current.Dispatcher.Invoke(() => InsightApp.Current.NewNotificationWindow("Loading Project for Merge", "Reading file..."));
			// This initial value is overwritten by the out parameter, so d3dError reflects only
			// the result of DeserializeFromFile.
			var d3dError = new Exception();
			MergeProject = Insight.Project.DeserializeFromFile(MergeOptions.Path, out d3dError, false) as Project;
			if (d3dError == null) {
				if (MergeOptions.MergeGeometry) {
					InsightApp.InUIThread(() => {
						InsightApp.Current.NotificationWindow.UpdateText("Processing geometry...");
						// Merged geometry is added to the current project on the UI thread, and
						// octrees are then built for the merged project.
						Project.Current.Geometry.AddRange(MergeProject.Geometry);
						AppViewModel.CurrentBase.FireGeometryChanged(null, null);
					});
					Insight.Geometry.Geometry.UpdateAllOctree(MergeProject);
				}
				if (MergeOptions.MergeFlameDetectors) {
					InsightApp.InUIThread(() => InsightApp.Current.NotificationWindow.UpdateText("Calculating flame detectors..."));
					// Merged flame detectors are recalculated here so that the completion step
					// only has to add their entities.
					FlameDetector.UpdateAllUpToDate(MergeProject.FireProject);
				}
				InsightApp.InUIThread(() => InsightApp.Current.NotificationWindow.UpdateText("Finalizing..."));
			}
			else error = d3dError;
		}

		//Actions perform once the background merge aspect has completed
		private void Merge_WorkCompleted() {
			// On success the notification closes and the merged content is added. On failure the
			// error is shown and cleared, and in both cases MergeProject is released.
			if (error == null) {
				InsightApp.Current.NotificationWindow.HideWindow("Merge Complete", true);
				AddMergedEntitiesAfterDeserialization();
			}
			else {
				InsightApp.Current.NotificationWindow.HideWindowNow();
				ExceptionWindow ew = new ExceptionWindow(error, false, "Project loading failed");
				ew.ShowDialog();
				error = null;
			}
			MergeProject = null;
			AppViewModel.InvalidateViewport(false);
		}

		//Takes the merged project and adds all missing/required packages to the main project
		private static void AddMergedEntitiesAfterDeserialization() {
			// A static method, so it works only through Current and MergeProject. When zones are
			// merged from a file with no default grade, that file's grades and gas data get the
			// same legacy conversion as AddAllEntitiesAfterDeserialization, using the current
			// project's cloud diameter.
			if (MergeOptions.MergeZones) {
				if (!MergeProject.RiskGrades.Any(rg => rg.IsDefault)) {//Pre perf standard project file (i.e Before 1.9.11)
					foreach (var rg in MergeProject.RiskGrades) {
						rg.SetFOVMultiplier(1d);
						rg.SetCloudDiameter(Current.ProjectSettings.CloudDiameter);
					}
					if (Current.ProjectSettings.CloudDiameter.Value != 5) {//Ensures default 5m non-cached data is moved to 2.5 cache
						var refGas = new CoverageReference(CoverageType.CombustibleGas, Current.ProjectSettings.CloudDiameter.Value, 100, Current.ProjectSettings.CloudDiameter.Value);
						var refToxic = new CoverageReference(CoverageType.ToxicGas, Current.ProjectSettings.CloudDiameter.Value, 100, Current.ProjectSettings.CloudDiameter.Value);
						var refC = new CoverageReference(CoverageType.CombustibleGas, 5, 100, 5);
						foreach (var z in MergeProject.GasProject.GasZones) {
							z.PointVisibility.Add(refGas, z.PointVisibility[refC]);//Copy the 5 data to 100% @ 10m
							z.PointVisibility.Remove(refC);//Delete the 5 data
							z.PointVisibility.Add(refToxic, new sbyte[z.BaseZone.numPoints]);//Add the toxic data
						}
					}

					if (MergeProject.GasProject.PointGasDetectors.Any(d => d.cloudDiameterSource == CloudDiameterMode.Custom) || MergeProject.GasProject.LineGasDetectors.Any(d => d.cloudDiameterSource == CloudDiameterMode.Custom)) {
						//Legacy code to handle custom cloud diameters on point and open path gas detectors
						if (MergeOptions.MergePointGasDetectors || MergeOptions.MergeOpenPathGasDetectors) {
							if (MergeProject.GasProject.PointAndOpenPathDetectors.Count > 0) {
								InsightApp.IssueWarning("Custom cloud diameters were used in this project.\n\nThis feature is now integrated into the risk grade definitions, rather than the detectors.\n\nGas mapping results may change as a result - please 'Update All' once the project is loaded.", "Custom Cloud Sizes Detected");
								foreach (var z in MergeProject.GasProject.AllGasZones) z.IsUpToDate = false;
							}
						}
					}
				}
			}
			// Legacy fixes run on the merged project before its objects are moved, and the current
			// project is then refreshed.
			MergeProject.ResolveLegacyIssues();
			Current.NotifyProjectChanged();//Ensures all aspects of the project are up to date
			if (MergeOptions.MergeGeometry) {
				if (MergeProject.Geometry.Count == 0) InsightApp.IssueInfo("'Geometry' was selected to be merged into the current project, but there is no geometry in the selected project file.", "Merge Information");
				else {
					MergeProject.Geometry.ToList().ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, Current.Geometry.ToList().Select(dd => dd.Name).ToList())); //d is MergedProject // dd is Current
					InsightApp.Current.NotificationWindow.UpdateText("Adding Geometry...");
					foreach (var g in MergeProject.Geometry) g.AddEntitiesAfterDeserialization();
					// New geometry makes every current zone do a full update and marks every
					// current flame and gas detector stale.
					Current.AllZones.ToList().ForEach(z => { z.ForceFullUpdate = true; z.IsUpToDate = false; });//Any time new Geom is introduced, the files require updating
					Current.FireProject.FlameDetectors.ToList().ForEach(d => d.IsUpToDate = false);
					Current.GasProject.AllGasDetectors.ToList().ForEach(d => d.IsUpToDate = false);
				}
			}
			if (MergeOptions.MergeLocations) {
				if (MergeProject.Locations.Count == 0) InsightApp.IssueInfo("'Locations' was selected to be merged into the current project, but there are no locations in the selected project file.", "Merge Information");
				else {
					// The list of current names is rebuilt for each location after the previous
					// one was added, so two merged items with the same name also end up with
					// different names. Cameras, zones, targets and detectors below are named the
					// same way.
					foreach (var l in MergeProject.Locations) {
						l.Name = Utilities.MakeNameUnique(l.Name, Current.Locations.ToList().Select(dd => dd.Name).ToList());
						Current.Locations.Add(l);
					}
					// Location entities are added from the merged project's own locations.
					Location.AddAllEntitiesAfterDeserialization(MergeProject);//Add any entities to the viewport too
				}
			}
			if (MergeOptions.MergeCameras) {
				// The info message only appears when no camera in the file can be deleted.
				// Otherwise every camera in the list is renamed and added, including those flagged
				// as not deletable.
				if (MergeProject.CameraList.All(c => !c.CanDelete)) InsightApp.IssueInfo("'Cameras' was selected to be merged into the current project, but there are no user-defined cameras in the selected project file.", "Merge Information");
				else {
					foreach (var cam in MergeProject.CameraList) {
						cam.Name = Utilities.MakeNameUnique(cam.Name, Current.CameraList.ToList().Select(dd => dd.Name).ToList());
						Current.CameraList.Add(cam);
					}
				}
			}
			if (MergeOptions.MergeZones) {
				// Merged zones are renamed and added to AllZones, and then the visible Zones list
				// and the fire and gas zone lists are each extended with the merged project's
				// matching collections.
				if (MergeProject.Zones.Count == 0) InsightApp.IssueInfo("'Zones' was selected to be merged into the current project, but there are no zones in the selected project file.", "Merge Information");
				else {
					foreach (var z in MergeProject.AllZones) {
						z.Name = Utilities.MakeNameUnique(z.Name, Current.AllZones.ToList().Select(dd => dd.Name).ToList());
						Current.AllZones.Add(z);
					}
					Current.Zones.AddRange(MergeProject.Zones);
					Current.FireProject.AllFireZones.AddRange(MergeProject.FireProject.AllFireZones);
					Current.FireProject.FireZones.AddRange(MergeProject.FireProject.FireZones);
					Current.GasProject.AllGasZones.AddRange(MergeProject.GasProject.AllGasZones);
					Current.GasProject.GasZones.AddRange(MergeProject.GasProject.GasZones);
					// Grades whose names are missing from the current standard are added with
					// IsDefault cleared, so the current project keeps a single default grade.
					var missingRisks = MergeProject.RiskGrades.Where(rg => !Current.RiskGrades.Any(prg => prg.Name == rg.Name)).ToList();
					if (missingRisks.Count > 0) {
						missingRisks.ForEach(rg => rg.IsDefault = false);
						Current.RiskGrades.AddRange(missingRisks);
						Detect3D.ViewModels.AppViewModel.Current.FireCoverageObjectsChanged(null, null);//Refresh risk grades info in the module s/w
					}
					// Each merged zone and subzone reconnects to a risk grade after the missing
					// grades are added. Zones found in both AllZones and Zones do this twice.
					MergeProject.AllZones.ToList().ForEach(z => {
						z.AffirmRiskGrade();
						z.Subzones.ToList().ForEach(sz => sz.AffirmRiskGrade());
					});
					MergeProject.Zones.ToList().ForEach(z => {
						z.AffirmRiskGrade();
						z.Subzones.ToList().ForEach(sz => sz.AffirmRiskGrade());
					});
					InsightApp.Current.NotificationWindow.UpdateText("Adding Zones...");
					foreach (var z in MergeProject.AllZones) z.AddEntitiesAfterDeserialization();
					// Every merged zone is forced to do a full, stale update because the current
					// scene may block its points differently.
					MergeProject.AllZones.ToList().ForEach(z => { z.ForceFullUpdate = true; z.IsUpToDate = false; });//Any time new Geom is introduced, the files require updating

					// Merged fire zones, with their contours and isovolumes, are only marked stale
					// when the current project has flame detectors. SetUpToDateStealth changes the
					// flag on the zone without the usual side effects of the property.
					if (Current.FireProject.FlameDetectors.Count > 0) {
						MergeProject.FireProject.FireZones.ToList<CommonZone>().ForEach(cz => {
							cz.SetUpToDateStealth(false);
							MergeProject.FireProject.Isovolumes.ToList().ForEach(iso => { if (iso.CommonZone.Equals(cz)) iso.IsUpToDate = false; });
							MergeProject.FireProject.Contours.ToList().ForEach(cntr => { if (cntr.CommonZone.Equals(cz)) cntr.IsUpToDate = false; });
						});
					}
					// The gas version of the block above, which runs only when the current project
					// has gas detectors.
					if (Current.GasProject.AllGasDetectors.Count > 0) {
						MergeProject.GasProject.GasZones.ToList().ForEach(cz => {
							cz.SetUpToDateStealth(false);
							MergeProject.GasProject.Isovolumes.ToList().ForEach(iso => { if (iso.CommonZone.Equals(cz)) iso.IsUpToDate = false; });
							MergeProject.GasProject.Contours.ToList().ForEach(cntr => { if (cntr.CommonZone.Equals(cz)) cntr.IsUpToDate = false; });
						});
					}
				}
			}
			// The default grade is set again from the current list, because the merged zones could
			// have pointed it at a grade from the merged project.
			RiskGrade.Default = Current.RiskGrades.First(rg => rg.IsDefault);//Deserialized Risk grade objects are not identical to Current.RiskGrades resulting in no correct referencing after deserialization
			if (MergeOptions.MergeTargets) {
				if (MergeProject.FireProject.Targets.Count == 0) InsightApp.IssueInfo("'Targets' was selected to be merged into the current project, but there are no targets in the selected project file.", "Merge Information");
				else {
					foreach (var target in MergeProject.FireProject.Targets) {
						target.Name = Utilities.MakeNameUnique(target.Name, Current.FireProject.Targets.ToList().Select(dd => dd.Name).ToList());
						Current.FireProject.Targets.Add(target);
					}
					InsightApp.Current.NotificationWindow.UpdateText("Adding Targets...");
					foreach (var t in MergeProject.FireProject.Targets) t.AddEntitiesAfterDeserialization();
					// Merged targets only need their flame visibility rerun when the current
					// project has flame detectors.
					if (Current.FireProject.FlameDetectors.Count > 0) {//Flame detector visibility check only required if flame detectors exist (0 visibility with no targets)
						MergeProject.FireProject.Targets.ToList().ForEach(t => t.IsUpToDate = false);//Ensures all flame checks are re-run
					}
				}
			}
			if (MergeOptions.MergeFlameDetectors) {
				if (MergeProject.FireProject.FlameDetectors.Count == 0) InsightApp.IssueInfo("'Flame Detectors' was selected to be merged into the current project, but there are no flame detectors in the selected project file.", "Merge Information");
				else {
					// Groups from the merged file that hold at least one flame detector are added
					// unless the current project already has that same group object, with their
					// names made unique.
					if (MergeProject.FireProject.FlameDetectors.Any(d => d.Group != null)) {
						foreach (var g in MergeProject.Groups.Where(g => g.GetDetectors(MergeProject).Any(d => d is FlameDetector))) {
							if (!Current.Groups.Contains(g)) {
								g.Name = Utilities.MakeNameUnique(g.Name, Current.Groups.ToList().Select(dd => dd.Name).ToList());
								Current.Groups.Add(g);
							}
						}
					}
					foreach (var fd in MergeProject.FireProject.FlameDetectors) {
						fd.Name = Utilities.MakeNameUnique(fd.Name, Current.FireProject.FlameDetectors.ToList().Select(d => d.Name).ToList());
						Current.FireProject.FlameDetectors.Add(fd);
					}
					InsightApp.Current.NotificationWindow.UpdateText("Adding Detectors...");
					Current.FireProject.RefreshProjectDatabase();
					MergeProject.FireProject.FlameDetectors.ToList().ForEach(d => d.AddEntitiesAfterDeserialization());
					// Except is true here when the current project has any geometry that is not in
					// the merged file, and only then are the merged flame detectors marked stale.
					if (Current.Geometry.Except(MergeProject.Geometry).Count() > 0) {
						//We are only adding flame detectors if there is new geometry
						MergeProject.FireProject.FlameDetectors.ToList().ForEach(fd => fd.IsUpToDate = false);
					}
					// Every current fire zone and target is marked stale because the new detectors
					// change coverage.
					Current.FireProject.FireZones.ToList<CommonZone>().ForEach(cz => cz.IsUpToDate = false);
					Current.FireProject.Targets.ToList().ForEach(t => t.IsUpToDate = false);//Ensures all flame checks are re-run
				}
			}
			// Point gas detectors go through the same steps as flame detectors: groups, renaming,
			// entities, staleness, and then marking every current gas zone stale.
			if (MergeOptions.MergePointGasDetectors) {
				if (MergeProject.GasProject.PointGasDetectors.Count == 0) InsightApp.IssueInfo("'Point Gas Detectors' was selected to be merged into the current project, but there are no point gas detectors in the selected project file.", "Merge Information");
				else {
					if (MergeProject.GasProject.PointGasDetectors.Any(d => d.Group != null)) {
						foreach (var g in MergeProject.Groups.Where(g => g.GetDetectors(MergeProject).Any(d => d is PointGasDetector))) {
							if (!Current.Groups.Contains(g)) {
								g.Name = Utilities.MakeNameUnique(g.Name, Current.Groups.ToList().Select(dd => dd.Name).ToList());
								Current.Groups.Add(g);
							}
						}
					}
					foreach (var d in MergeProject.GasProject.PointGasDetectors) {
						d.Name = Utilities.MakeNameUnique(d.Name, Current.GasProject.PointGasDetectors.ToList().Select(dd => dd.Name).ToList());
						Current.GasProject.PointGasDetectors.Add(d);
					}
					InsightApp.Current.NotificationWindow.UpdateText("Adding Detectors...");
					MergeProject.GasProject.PointGasDetectors.ToList().ForEach(d => d.AddEntitiesAfterDeserialization());
					if (Current.Geometry.Except(MergeProject.Geometry).Count() > 0) MergeProject.GasProject.PointGasDetectors.ToList().ForEach(d => d.IsUpToDate = false);//if there is some new geometry in the project
					Current.GasProject.GasZones.ToList().ForEach(cz => cz.IsUpToDate = false);
				}
			}
			// Open-path detectors follow the same pattern over LineGasDetectors.
			if (MergeOptions.MergeOpenPathGasDetectors) {
				if (MergeProject.GasProject.LineGasDetectors.Count == 0) InsightApp.IssueInfo("'Open-Path Gas Detectors' was selected to be merged into the current project, but there are no open-path gas detectors in the selected project file.", "Merge Information");
				else {
					if (MergeProject.GasProject.LineGasDetectors.Any(d => d.Group != null)) {
						foreach (var g in MergeProject.Groups.Where(g => g.GetDetectors(MergeProject).Any(d => d is LineGasDetector))) {
							if (!Current.Groups.Contains(g)) {
								g.Name = Utilities.MakeNameUnique(g.Name, Current.Groups.ToList().Select(dd => dd.Name).ToList());
								Current.Groups.Add(g);
							}
						}
					}
					foreach (var d in MergeProject.GasProject.LineGasDetectors) {
						d.Name = Utilities.MakeNameUnique(d.Name, Current.GasProject.LineGasDetectors.ToList().Select(dd => dd.Name).ToList());
						Current.GasProject.LineGasDetectors.Add(d);
					}
					InsightApp.Current.NotificationWindow.UpdateText("Adding Detectors...");
					MergeProject.GasProject.LineGasDetectors.ToList().ForEach(d => d.AddEntitiesAfterDeserialization());
					if (Current.Geometry.Except(MergeProject.Geometry).Count() > 0) MergeProject.GasProject.LineGasDetectors.ToList().ForEach(d => d.IsUpToDate = false);//if there is some new geometry in the project
					Current.GasProject.GasZones.ToList().ForEach(cz => cz.IsUpToDate = false);
				}
			}
			// Acoustic leak detectors follow the same pattern over AcousticDetectors.
			if (MergeOptions.MergeAcousticLeakGasDetectors) {
				if (MergeProject.GasProject.AcousticDetectors.Count == 0) InsightApp.IssueInfo("'Acoustic Leak Detectors' was selected to be merged into the current project, but there are no acoustic leak detectors in the selected project file.", "Merge Information");
				else {
					if (MergeProject.GasProject.AcousticDetectors.Any(d => d.Group != null)) {
						foreach (var g in MergeProject.Groups.Where(g => g.GetDetectors(MergeProject).Any(d => d is AcousticLeakDetector))) {
							if (!Current.Groups.Contains(g)) {
								g.Name = Utilities.MakeNameUnique(g.Name, Current.Groups.ToList().Select(dd => dd.Name).ToList());
								Current.Groups.Add(g);
							}
						}
					}
					foreach (var d in MergeProject.GasProject.AcousticDetectors) {
						d.Name = Utilities.MakeNameUnique(d.Name, Current.GasProject.AcousticDetectors.ToList().Select(dd => dd.Name).ToList());
						Current.GasProject.AcousticDetectors.Add(d);
					}
					InsightApp.Current.NotificationWindow.UpdateText("Adding Detectors...");
					MergeProject.GasProject.AcousticDetectors.ToList().ForEach(d => d.AddEntitiesAfterDeserialization());
					if (Current.Geometry.Except(MergeProject.Geometry).Count() > 0) MergeProject.GasProject.AcousticDetectors.ToList().ForEach(d => d.IsUpToDate = false);//if there is some new geometry in the project
					Current.GasProject.GasZones.ToList().ForEach(cz => cz.IsUpToDate = false);
				}
			}
			// After the collections are refreshed, zone licenses are checked again in
			// zone-licensing mode, both databases are refreshed and the view is fitted twice. An
			// update only runs when the project's update setting is Automatic.
			Current.NotifyDisplayObjectsChanged();//Ensures all scene objects in the UI are up to date
			InsightApp.Current.NotificationWindow.UpdateText("Validating licenses...");
			if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing) Zone.ValidateAllZones();
			Current.FireProject.RefreshProjectDatabase();
			Current.FireProject.RefreshCombinedModelDatabase();//Refreshes all detector data
			AppViewModel.Viewport.ZoomFit();
			AppViewModel.Viewport.ZoomFit();// It takes a double zoom fit to get the right pan to center.
			AppViewModel.InvalidateViewport(false);
			if (Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic) {
				InsightApp.Current.NotificationWindow.UpdateText("Updating Project...");
				Current.UpdateAllExceptGeometry(null);
			}
		}

		//Deserializes the object with all entities at runtime
		private void MergeInflux_DoWork() {
			// Same structure as Merge_DoWork, but the file is read as an InFlux.Project and only
			// its geometry is processed in the background.
			error = null;
			Application.Current.Dispatcher.Invoke(() => InsightApp.Current.NewNotificationWindow("Loading Project for Merge", "Reading file..."));
			var ifxError = new Exception();
			ImportedInFluxProject = Insight.Project.DeserializeFromFile(MergeOptions.Path, out ifxError, false) as InFlux.Project;
			if (ifxError == null) {
				if (MergeOptions.MergeGeometry) {
					InsightApp.InUIThread(() => {
						InsightApp.Current.NotificationWindow.UpdateText("Processing geometry...");
						Project.Current.Geometry.AddRange(ImportedInFluxProject.Geometry);
						AppViewModel.CurrentBase.FireGeometryChanged(null, null);
					});
					Insight.Geometry.Geometry.UpdateAllOctree(ImportedInFluxProject);
				}
				InsightApp.InUIThread(() => InsightApp.Current.NotificationWindow.UpdateText("Finalizing..."));
			}
			else error = ifxError;
		}

		//Actions performed after the background InFlux merge task has completed
		private void MergeInflux_WorkCompleted() {
			// Monitor regions, points and lines from the .ifx file are turned into Detect3D
			// objects here, on the UI side, and each kind is only merged when its option was
			// chosen.
			if (error == null) {
				InsightApp.Current.NotificationWindow.HideWindow("Merge Complete", true);
				if (MergeOptions.MergeGeometry) {
					if (ImportedInFluxProject.Geometry.Count == 0) InsightApp.IssueInfo("'Geometry' was selected to be merged into the current project, but there is no geometry in the selected .ifx project file.", "Merge Information");
					else {
						ImportedInFluxProject.Geometry.ToList().ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, Current.Geometry.ToList().Select(dd => dd.Name).ToList())); //d is MergedProject // dd is Current
						InsightApp.Current.NotificationWindow.UpdateText("Adding Geometry...");
						foreach (var g in ImportedInFluxProject.Geometry) g.AddEntitiesAfterDeserialization();
						Current.AllZones.ToList().ForEach(z => { z.ForceFullUpdate = true; z.IsUpToDate = false; });//Any time new Geom is introduced, the files require updating
						Current.FireProject.FlameDetectors.ToList().ForEach(d => d.IsUpToDate = false);
						Current.GasProject.AllGasDetectors.ToList().ForEach(d => d.IsUpToDate = false);
					}
				}
				if (MergeOptions.MergeZones) {
					if (ImportedInFluxProject.MonitorRegions.Count == 0) InsightApp.IssueInfo("'Monitor Regions' was selected to be merged into the current project, but there are no monitor regions in the selected .ifx project file.", "Merge Information");
					else {
						// One Zone is built from the two corner points and the name of each
						// monitor region. These zones are added to AllZones only, not to Zones,
						// and are unlocked before their entities are added.
						var zones = ImportedInFluxProject.MonitorRegions.Select(mr => new Zone(mr.Point1, mr.Point2, 0.25, mr.Name)).ToList();//Instantiate a zone from each monitor region
						zones.ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, Current.AllZones.ToList().Select(dd => dd.Name).ToList()));//Make the zone unique
						Current.AllZones.AddRange(zones);
						zones.ForEach(z => z.Unlock());
						InsightApp.Current.NotificationWindow.UpdateText("Adding Zones...");
						zones.ToList().ForEach(z => { z.AddEntitiesAfterDeserialization(); z.ForceFullUpdate = true; z.IsUpToDate = false; });//Any time new Geom is introduced, the files require updating
					}
				}
				if (MergeOptions.MergePointGasDetectors) {
					if (ImportedInFluxProject.MonitorPoints.Count == 0) InsightApp.IssueInfo("'Monitor Points' was selected to be merged into the current project, but there are no monitor points in the selected .ifx project file.", "Merge Information");
					else {
						// Each monitor point becomes a point gas detector for combustible gas with
						// the point's name, which is then made unique among the current point
						// detectors.
						var newDetectors = ImportedInFluxProject.MonitorPoints.Select(mp => new PointGasDetector(mp.Point, GasType.Combustible, mp.Name)).ToList();//Instantiate a detector from each monitor point
						newDetectors.ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, Current.GasProject.PointGasDetectors.ToList().Select(dd => dd.Name).ToList()));//Make the detector unique
						Current.GasProject.PointGasDetectors.AddRange(newDetectors);
						InsightApp.Current.NotificationWindow.UpdateText("Adding Detectors...");
						foreach (var d in newDetectors) d.AddEntitiesAfterDeserialization();
						// The new detectors are only marked stale when the current project has
						// geometry that the .ifx file lacks. Every current gas zone is marked
						// stale in any case.
						if (Current.Geometry.Except(ImportedInFluxProject.Geometry).Count() > 0) newDetectors.ForEach(d => d.IsUpToDate = false);//if there is some new geometry in the project
						Current.GasProject.GasZones.ToList().ForEach(cz => cz.IsUpToDate = false);
					}
				}
				if (MergeOptions.MergeOpenPathGasDetectors) {
					if (ImportedInFluxProject.MonitorLines.Count == 0) InsightApp.IssueInfo("'Monitor Lines' was selected to be merged into the current project, but there are no monitor lines in the selected .ifx project file.", "Merge Information");
					else {
						// Each monitor line becomes an open-path detector for combustible gas
						// between its two points.
						var newDetectors = ImportedInFluxProject.MonitorLines.Select(ml => new LineGasDetector(ml.Point1, ml.Point2, GasType.Combustible,null,null, ml.Name)).ToList();//Instantiate a detector from each monitor line
						newDetectors.ForEach(d => d.Name = Utilities.MakeNameUnique(d.Name, Current.GasProject.LineGasDetectors.ToList().Select(dd => dd.Name).ToList()));//Make the detector unique
						Current.GasProject.LineGasDetectors.AddRange(newDetectors);
						InsightApp.Current.NotificationWindow.UpdateText("Adding Detectors...");
						foreach (var d in newDetectors) d.AddEntitiesAfterDeserialization();
						if (Current.Geometry.Except(ImportedInFluxProject.Geometry).Count() > 0) newDetectors.ForEach(d => d.IsUpToDate = false);//if there is some new geometry in the project
						Current.GasProject.GasZones.ToList().ForEach(cz => cz.IsUpToDate = false);
					}
				}
				Current.NotifyDisplayObjectsChanged();//Ensures all scene objects in the UI are up to date
				AppViewModel.Viewport.ZoomFit();
				AppViewModel.Viewport.ZoomFit();// It takes a double zoom fit to get the right pan to center.
				AppViewModel.InvalidateViewport(false);
				// An update only starts when the project's update setting is Automatic.
				if (Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic) {
					InsightApp.Current.NotificationWindow.UpdateText("Updating Project...");
					Current.UpdateAllExceptGeometry(null);
				}

			}
			else {
				InsightApp.Current.NotificationWindow.HideWindowNow();
				ExceptionWindow ew = new ExceptionWindow(error, false, "Project loading failed");
				ew.ShowDialog();
				error = null;
			}
			MergeProject = null;
			AppViewModel.InvalidateViewport(false);
		}

		private static void AddMergedInfluxEntitiesAfterDeserialization() {
		}
		#endregion


#pragma warning disable 67 //Disables the 'Event never used' warning
		/// <summary>
		/// Subscribers are not written to the file because the event's backing field is marked
		/// NonSerialized. The event is raised through Insight.NotifyPropertyChanged.Raise.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies that the project settings have been loaded, or changed
		/// </summary>
		internal override void NotifyProjectChanged() {
			// Assigning SelectedCamera its own backing value runs the setter again so that the
			// camera is applied, and the project database and the settings notification are
			// refreshed after it.
			SelectedCamera = selectedCamera;
			FireProject.RefreshProjectDatabase();
			ProjectSettings.NotifyChanged();
		}

	}
}
