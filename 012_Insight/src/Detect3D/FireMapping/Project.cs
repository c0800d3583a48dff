/*
 * Holds one fire-mapping project's flame detectors, fire zones, contours, isovolumes and targets,
 * and coordinates how they are updated and which flame detector models they can use. UpdateAll and
 * the Notify methods queue background work units through InsightApp, and the static breakChain
 * flag stops change notifications from queuing more updates while UpdateAll is queuing its own.
 * Model lists are built in two steps: RefreshProjectDatabase gathers the models used by detectors
 * and zone optimizations, then RefreshCombinedModelDatabase merges that list with the
 * application's default, user and manufacturer databases into CombinedDatabase. Changes to the
 * user database are saved to disk and can rebuild that merge, imports check CombinedDatabase for
 * duplicates, and CheckModels matches project models against the manufacturer database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using Insight;
using Insight.Export;
using Detect3D;
using Ookii.Dialogs.Wpf;
using System.Windows;
using System.Windows.Media.Media3D;
using Insight.Common;
using Detect3D.Optimization;

namespace Detect3D.FireMapping
{
    /// <summary>
    /// The class is serializable, but the two model databases and the PropertyChanged event are
    /// excluded, so they must be rebuilt or resubscribed after loading.
    /// </summary>
    [Serializable]
    public class Project : INotifyPropertyChanged
    {
        private ObservableCollection<FlameDetector> flameDetectors = new ObservableCollection<FlameDetector>();
        private ObservableCollection<FireZone> fireZones = new ObservableCollection<FireZone>();
        /// <summary>
        /// AllFireZones is kept separately from FireZones: Clear resets both, but IsBlank counts
        /// only FireZones.
        /// </summary>
        private ObservableCollection<FireZone> allFireZones = new ObservableCollection<FireZone>();
        
        private ObservableCollection<Isovolume> isovolumes = new ObservableCollection<Isovolume>();      
        private ObservableCollection<Contour> contours = new ObservableCollection<Contour>();        
        private ObservableCollection<Target> targets = new ObservableCollection<Target>();

        /// <summary>
        /// A new project counts as up to date until something sets this flag to false.
        /// </summary>
        private bool isUpToDate = true;

        /// <summary>
        /// Binary deserialization does not run field initializers, so a loaded project can have a
        /// null ProjectDatabase, and RefreshProjectDatabase recreates it in that case.
        /// </summary>
        [NonSerialized]
        private FlameDetectorModelDatabase projectDatabase = new FlameDetectorModelDatabase();
        [NonSerialized]
        private FlameDetectorModelDatabase combinedDatabase = new FlameDetectorModelDatabase();
        

        #region Public Properties

        public ObservableCollection<FlameDetector> FlameDetectors
        {
            get { return flameDetectors; }
            set
            {
                flameDetectors = value;
                // Only FlameDetectors and CombinedDatabase raise PropertyChanged when set; the
                // other collection setters are silent and rely on NotifyDisplayObjectsChanged.
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FlameDetectors");
            }
        }

        public ObservableCollection<FireZone> FireZones
        {
            get { return fireZones; }
            set { fireZones = value; }
        }

        public ObservableCollection<FireZone> AllFireZones
        {
            get { return allFireZones; }
            set
            {
                allFireZones = value;
            }
        }

        public ObservableCollection<Isovolume> Isovolumes
        {
            get { return isovolumes; }
            set
            {
                isovolumes = value;
            }
        }       

        public ObservableCollection<Contour> Contours
        {
            get { return contours; }
            set
            {
                contours = value;
            }
        }

        public ObservableCollection<Target> Targets
        {
            get { return targets; }
            set
            {
                targets = value;
            }
        }

        public bool IsUpToDate
        {
            get { return isUpToDate; }
            // Setting false passes the value on to every detector and fire zone; setting true
            // changes only the project flag and leaves each child's flag as it was.
            set
            {
                isUpToDate = value;
                if (isUpToDate == false)
                {
                    if (FlameDetectors != null)
                    {
                        foreach (FlameDetector detector in FlameDetectors)
                            detector.IsUpToDate = value;
                    }

                    if (FireZones != null)
                    {
                        foreach (FireZone zone in FireZones)
                            zone.IsUpToDate = value;
                    }
                }
            }
        }

        //Shows if there is no data associated with this project
        internal bool IsBlank
        {
            get
            {
                // True only when all five collections are empty; AllFireZones is not part of the
                // sum.
                return FlameDetectors.Count + FireZones.Count + Contours.Count + Isovolumes.Count + Targets.Count == 0;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A new DelegateCommand is created on every read, and each one runs UpdateAll.
        /// </summary>
        public ICommand UpdateAllCommand { get { return new Insight.Common.DelegateCommand(UpdateAll); } }

        #endregion

        #region Database

        internal FlameDetectorModelDatabase ProjectDatabase
        {
            get { return projectDatabase; }
            set { projectDatabase = value; }
        }

        public FlameDetectorModelDatabase CombinedDatabase
        {
            get { return combinedDatabase; }
            // RefreshCombinedModelDatabase replaces the whole object, so raising here lets bound
            // views pick up the new instance.
            set
            {
                combinedDatabase = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "CombinedDatabase");
            }
        }

        #endregion

        #region Constructors

        internal Project()
        { }

        #endregion

        #region Update Public Methods

        internal void UpdateAll(object param = null)
        {
            //Break the chain for tag notifications
            breakChain = true;

            // The three units are queued in dependency order: detectors, then fire zones, which go
            // stale when detectors change (see NotifyFlameDetectorsChanged), then the visuals
            // built from zones. While breakChain is set, notifications raised during queuing do
            // not queue their own zone and visual units.
            Insight.InsightApp.Current.AddWorkUnit(FlameDetector.UpdateAllAction, null, "Updating Flame Detectors");
            Insight.InsightApp.Current.AddWorkUnit(FireZone.UpdateAllAction, null, "Updating Fire Zones");
            Insight.InsightApp.Current.AddWorkUnit(UpdateAllVisuals, null, "Updating Visuals");

            //Unbreak the chain before exiting.
            breakChain = false;
        }

        /// <summary>
        /// Only contours and isovolumes are regenerated; targets are not touched.
        /// </summary>
        private void UpdateAllVisuals()
        {
            foreach (Contour contour in Contours)
                contour.RegenInBackground(false);

            foreach (Isovolume iso in Isovolumes)
                iso.RegenInBackground(false);
        }

        internal void NotifyFlameDetectorsChanged(object param = null)
        {
            // Every zone is marked stale, whether or not auto update is on, because zones depend
            // on the detectors.
            foreach (FireZone zone in FireZones)
                zone.IsUpToDate = false;
            // AutoUpdate is read from the current Detect3D.Project settings, which is a different
            // type from this class; detectors themselves are not queued here, only zones and then
            // visuals.
            if (Detect3D.Project.Current.ProjectSettings.AutoUpdate && !breakChain)
            {
                Insight.InsightApp.Current.AddWorkUnit(FireZone.UpdateAllAction, null, "Updating Fire Zones");
                Insight.InsightApp.Current.AddWorkUnit(UpdateAllVisuals, null, "Updating Visuals");
            }
        }

        internal void NotifyFireZoneChanged(FireZone zone, object param)
        {
            bool autoUpdate = Detect3D.Project.Current.ProjectSettings.AutoUpdate && !breakChain; //no need to check each time
            // Only contours whose CommonZone equals the changed zone are affected; with auto
            // update they are regenerated, otherwise they are just marked out of date.
            foreach (Contour contour in Contours.Where(obj => obj.CommonZone.Equals(zone)))
            {
                if (autoUpdate)
                    contour.RegenInBackground(null);
                else
                    contour.IsUpToDate = false;
            }

            // Isovolumes follow the same rule as contours.
            foreach (Isovolume iso in Isovolumes.Where(obj => obj.CommonZone.Equals(zone)))
            {
                if (autoUpdate)
                    iso.RegenInBackground(null);
                else
                    iso.IsUpToDate = false;
            }
        }
        
        internal void RefreshProjectDatabase()
        {
            // Covers a project that was loaded with the non-serialized database left null.
            if (ProjectDatabase == null)
                ProjectDatabase = new FlameDetectorModelDatabase();

            // The list is rebuilt from scratch, so models used only by removed detectors or zones
            // drop out.
            ProjectDatabase.Models = new ObservableCollection<FlameDetectorModel>();
            ModelEqualityComparer modelComparer = new ModelEqualityComparer();
            foreach(FlameDetector detector in FlameDetectors)
            {
                // Contains uses ModelEqualityComparer, so separate model objects with identical
                // fields produce one entry, the first one found.
                if (detector.Model != null && !ProjectDatabase.Models.Contains(detector.Model, modelComparer))
                    ProjectDatabase.Models.Add(detector.Model);
            }

            // Zones whose optimization problem is a FlameDetectorLayout add the model that layout
            // uses for new detectors; other zones add nothing.
            foreach (FlameDetectorModel zoneModel in FireZones.Where(z => z.Optimization != null && z.Optimization.ProblemDefinition as FlameDetectorLayout != null)
                .Select(z => (z.Optimization.ProblemDefinition as FlameDetectorLayout).Settings.ModelForNew))
            {
                if (zoneModel != null && !ProjectDatabase.Models.Contains(zoneModel, modelComparer))
                        ProjectDatabase.Models.Add(zoneModel);
            }
        }

        internal  void RefreshCombinedModelDatabase()
        {
            if (Detect3DAppSetup.Singleton != null)
            {
                // Marking the default model as selected in the session makes the filter in
                // CombineWithoutRepetition keep it even when it is not a favorite.
                if (Detect3DAppSetup.Singleton.AlwaysShowDefaultFlameDetectorModel && Detect3D.Project.Current != null)
                    Detect3D.Project.Current.ProjectSettings.DefaultFlameDetectorModel.IsSelectedInSession = true;

                // Uses the default filter, so from every source, including this project's
                // database, only favorite or session-selected models reach CombinedDatabase. When
                // Singleton is null, CombinedDatabase is left unchanged.
                CombinedDatabase = FlameDetectorModelDatabase.CombineWithoutRepetition(
                    new List<FlameDetectorModelDatabase>()
                    {
                        Detect3DAppSetup.Singleton.DefaultModelDatabase,
                        Detect3DAppSetup.Singleton.UserDatabase,
                        Detect3DAppSetup.Singleton.ManufacturerDatabase,
                        projectDatabase,
                    }
                );
            }
        }
        #endregion

        #region User Database

        internal void RemoveFromUserDatabase(FlameDetectorModel model)
        {
            // The single-model overloads wrap the model in a one-element list so that saving and
            // refreshing happen in one place.
            RemoveFromUserDatabase(new List<FlameDetectorModel>(1) { model });
        }

        internal void RemoveFromUserDatabase(List<FlameDetectorModel> models)
        {
            // Removal uses the default model equality (see FlameDetectorModelDatabase.Contains),
            // not ModelEqualityComparer.
            Detect3DAppSetup.Singleton.UserDatabase.Remove(models);
            SaveAndRefreshUserDatabase(models);
        }

        internal void AddToUserDatabase(FlameDetectorModel model)
        {
            AddToUserDatabase(new List<FlameDetectorModel>(1) { model });
        }

        internal void AddToUserDatabase(List<FlameDetectorModel> models)
        {
            Detect3DAppSetup.Singleton.UserDatabase.Add(models);
            SaveAndRefreshUserDatabase(models);
        }

        internal void SaveAndRefreshUserDatabase(List<FlameDetectorModel> updatedModels)
        {
            // The whole user database is written to its file on every add or remove.
            Export.XmlSerialize<FlameDetectorModelDatabase>(Detect3DAppSetup.Singleton.UserFlameDetectorModelDatabasePath, Detect3DAppSetup.Singleton.UserDatabase, true);
            // The event is raised on this project's handlers but with the user database as the
            // sender, so listeners see a "Models" change coming from that database.
            NotifyPropertyChanged.Raise(PropertyChanged, Detect3DAppSetup.Singleton.UserDatabase, "Models");
            // Only favorite or session-selected models can appear in CombinedDatabase, so the
            // merge is rebuilt only when one of those changed; removing a single model that is
            // neither skips it.
            if (updatedModels.Any(m => m.IsFavorite || m.IsSelectedInSession))
                RefreshCombinedModelDatabase();
        }
        #endregion

        #region Model Import

        internal void ImportFlameDetector(object param)
        {
            //Ask the user to choose a model file
            string importFile = Export.ImportDialog(ExportFileTypes.XML);

            //If the file can't be loaded, we're done here
            if (String.IsNullOrEmpty(importFile)) return;

            //Try to load the data
            FlameDetectorModel importedModel = Export.XMLDeserialize<FlameDetectorModel>(importFile, true);
            // A null result means the file did not load as a single model, so the file is read
            // again as a whole database.
            if (importedModel != null)
            {
                //They imported a single model. 
                //Look for potential duplicates
                if (CombinedDatabase.Models.Any(m => m.Name == importedModel.Name &&
                                                     m.Description == importedModel.Description))
                {
                    InsightApp.IssueInfo("The model \"" + importedModel.Name + "\" is already loaded in the current project.", "Duplicate Flame Detector Model Detected");
                    return;
                }
                
                //Adds the model to the user database and performs association with project
                AddToUserDatabase(importedModel);

                //Let the user know we were successful
                InsightApp.NewPunchyNotificationWindow("Import Flame Detector", "The model \"" + importedModel.Name +  "\" has been loaded successfully into the current project.",2,null,false);
            }
            else
            {
                FlameDetectorModelDatabase importedDatabase = Export.XMLDeserialize<FlameDetectorModelDatabase>(importFile, true);
                // A database that loads but has no models gets the same "no data" error as a file
                // that loads as neither type.
                if (importedDatabase != null && importedDatabase.Models != null && importedDatabase.Models.Count > 0)
                {
                    //They imported a database, no idea what's in it though
                    //Get the models in this database that don't already exist in this project
                    List<FlameDetectorModel> newModels = importedDatabase.Models.Where(m => !CombinedDatabase.Models.Any(dm => dm.Name == m.Name &&
                                                                                                                               dm.Description == m.Description)).ToList();
                
                    //Warn if there are none and return
                    if (newModels.Count == 0)
                    {
                        InsightApp.IssueInfo("The imported models already exist in the current project.", "Duplicate Flame Detector Models Detected");
                        return;
                    }

                    //Adds the models to the user database and performs association with project
                    AddToUserDatabase(newModels);

                    //Let the user know we were successful
                    InsightApp.NewPunchyNotificationWindow("Import Flame Detectors", newModels.Count.ToString() + (newModels.Count == 1 ? " model has" : " models have") + " been loaded successfully into the current project.", 2, null, false);                
                }
                else
                {
                    //No detectors were found. 
                    InsightApp.IssueError("No data was found in " + importFile, "Model Import", false);
                    return;
                }
            }
        }

        #endregion

        #region Model Consistency

        /// <summary>
        /// Returns true when no project model differs from its manufacturer entry; with silent set,
        /// the check and the renaming below still run but no dialog appears.
        /// </summary>
        internal bool CheckModels(bool silent = false)
        {
            //Detect3D runs a check on intialization to see if any of the project's flame detector models have conflicts with database detector models
            //This is most common when (a) flame detector model specifications are updated
            //1. If any conflicts are found, the user should have a way to see what models are affected in the project
            //2. Their choice should be: (a) Update the project to new default models (Recommended),
            //                              (b) Create a legacy copy of the old models in the User database,
            //                              or (c) Take no actions. The user can always change the model of a detector manually later in edit dialog for each detector.

            List<FlameDetectorModel> legacyModels = new List<FlameDetectorModel>();
            List<FlameDetector> affectedDetectors = new List<FlameDetector>();

            ModelEqualityComparer modelComparer = new ModelEqualityComparer();

            foreach (FlameDetector flameDetector in FlameDetectors)
            {
                // Detectors are matched to manufacturer models by ID; those with no model or with
                // an ID absent from that database are skipped.
                if (flameDetector.Model != null && Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.Any(m => m.ID == flameDetector.Model.ID))
                {
                    FlameDetectorModel databaseModel = Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.First(m => m.ID == flameDetector.Model.ID);

                    // Only coverage fields count as a discrepancy; differences in name text are
                    // handled by the renaming below.
                    if (!modelComparer.EqualsPropertiesOnly(databaseModel, flameDetector.Model))
                    {
                        affectedDetectors.Add(flameDetector);

                        // Reference comparison, so each manufacturer model is listed once however
                        // many detectors use it.
                        if (!legacyModels.Contains(databaseModel))
                            legacyModels.Add(databaseModel);
                    }

                    //Silently update name/description to improve readability for user
                    if (flameDetector.Model.Manufacturer != databaseModel.Manufacturer) flameDetector.Model.Manufacturer = databaseModel.Manufacturer;
                    // Names are copied for every matched detector, affected or not, and before the
                    // dialog, so these edits stay even after Cancel or a silent check.
                    if (flameDetector.Model.Model != databaseModel.Model) flameDetector.Model.Model = databaseModel.Model;
                    if (flameDetector.Model.Description != databaseModel.Description) flameDetector.Model.Description = databaseModel.Description;
                }
            }

            if (!silent && affectedDetectors.Count > 0)
            {
                MessageBoxResult response = InsightApp.IssueYesNoCancelWarning("There was a discrepancy found between the flame detector model FOVs used in the project, and those in the most recent manufacturers' database. " +
                                                                                "This is most commonly caused by an update in the manufacturers' database.\n\n" +

                                                                                "The affected detectors are: " + string.Join(",", affectedDetectors.Select(m => m.Name)) + "\n\n" +

                                                                                "The affected models are: " + string.Join(",", legacyModels.Select(m => m.Name).ToList().Distinct()) + "\n\n" +
                                                                                

                                                                                "To resolve this conflict, please take one of the following actions:\n" +
                                                                                "\t1) Click YES to update the flame detectors in the current project to the new manufacturer data (Recommended).\n" +
                                                                                "\t2) Click NO create a legacy copy of the old manufacturers' data in the User database. " +
                                                                                "You can always change the model of the affected detectors later in property grid for each detector.\n" +
                                                                                "\t3) Click CANCEL to take no actions. The project will not be affected, however this message may appear each time the file is loaded into Detect3D.",
"Flame Detector Model Conflict") ;


                // Yes: each affected detector is pointed at the manufacturer's model object with
                // the same ID, so those detectors then share that one instance.
                if (response == MessageBoxResult.Yes)
                {
                    //Update all detectors to use the new manufacturer'
                    affectedDetectors.ForEach(d => d.Model = Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.First(m => m.ID == d.Model.ID));
                    InsightApp.NewPunchyNotificationWindow("Update Complete", "Flame detector model update complete.", 2,null,false);
                }
                else if (response == MessageBoxResult.No)
                {
                    legacyModels.ForEach(m =>
                    {
                        // No: for each outdated manufacturer model, the distinct project model
                        // objects with its ID are renamed in place, so the detectors keep their
                        // old values under the new label.
                        foreach (FlameDetectorModel legacy in affectedDetectors.Where(d => d.Model.ID == m.ID).Select(d => d.Model).Distinct().ToList())
                        {
                            legacy.Manufacturer = "[LEGACY COPY] " + legacy.Manufacturer;
                            legacy.Description = "Copy of " + legacy.Description;

                            // The comparer includes Manufacturer and Description, which now carry
                            // the prefixes, so only an earlier legacy copy with the same data
                            // matches; a match lends its ID, otherwise the object gets a new ID
                            // and is added to the user database itself.
                            if (!Detect3DAppSetup.Singleton.UserDatabase.Models.Contains(legacy, modelComparer))
                            {
                                legacy.ID = Guid.NewGuid();
                                Detect3DAppSetup.Singleton.UserDatabase.Models.Add(legacy);
                            }
                            else
                                legacy.ID = Detect3DAppSetup.Singleton.UserDatabase.Models.First(um => modelComparer.Equals(um, legacy)).ID;
                        }
                    });


                    // Only the No branch marks the project as changed since it was saved.
                    Detect3D.Project.Current.ChangeSinceSaved = true;
                    InsightApp.NewPunchyNotificationWindow("Copies Created", "Flame detector models updated to use legacy data.", 2, null, false);
                }
            }

            // The result reflects only whether a discrepancy was found, not which answer the user
            // gave.
            return (affectedDetectors.Count == 0);
        }
        #endregion

        #region Clearing

        internal void Clear()
        {
            // Only the FlameDetectors setter raises a notification, so callers that need the views
            // to refresh must follow with NotifyDisplayObjectsChanged; the model databases are
            // left unchanged.
            FlameDetectors = new ObservableCollection<FlameDetector>();
            AllFireZones = new ObservableCollection<FireZone>();
            FireZones = new ObservableCollection<FireZone>();
            Contours = new ObservableCollection<Contour>();
            Isovolumes = new ObservableCollection<Isovolume>();
            Targets = new ObservableCollection<Target>();
        }

        #endregion

        #region UI Visuals Syncronization

        /// <summary>
        /// The field target keeps subscribers, often view objects, out of the serialized data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Communicate to the UI visuals that the data in this object has changed. The UI will not directy
        /// observe the properties of this data structure since the values can be quite large and it has proven
        /// to be inefficient to recreate many display visuals every time a collection changes.
        /// </summary>
        internal void NotifyDisplayObjectsChanged()
        {
            // Firezones and flame detectors are internal structures that are larger but the
            // display objects created for them are assumed to be lightweight so its more efficient
            // to observe the entire collection object 
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FireZones");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "AllFireZones");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "FlameDetectors");

            // The values provided for isovolumes and contours are relatively big and can take 
            // significant time to create visuals. Therefore only coarsely observe at the collection level
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Isovolumes");
            // Raising per collection, not per item, lets views rebuild these heavy visuals once
            // per call.
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Contours");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Targets");



        }

        /// <summary>
        /// Static, so the flag is shared by every Project instance and is not serialized.
        /// </summary>
        private static bool breakChain;

        #endregion
    }
}
