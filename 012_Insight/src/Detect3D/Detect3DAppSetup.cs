/*
 * Holds the Detect3D application settings as one shared instance, loaded from and saved to an XML
 * settings file, along with the flame detector model databases and usage metrics. StartApp
 * deserializes the settings and assigns them as this class's and the base class's singleton. It
 * then loads the manufacturer and user model databases from files in AppDirectory and runs
 * licensing while InStartupMode blocks saving. After that, each saved preference setter calls Save
 * when its value really changes, and Save writes the whole singleton on a background worker. The
 * RecordFOVUsage overloads build comma-joined event data and send it, encrypted, to a web service
 * on a background thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.IO;
using Insight;
using System.Xml.Serialization;
using Insight.Common.Units;
using LogicNP.CryptoLicensing;
using Insight.Licensing;
using Insight.Export;
using System.Collections.Generic;
using Insight.Common;
using Detect3D.FireMapping;
using Detect3D.ViewModels;
using System.Linq;
using System.Collections.ObjectModel;

namespace Detect3D
{
    /// <summary>
    /// XmlSerializer writes the public settable instance properties, so members marked XmlIgnore
    /// and the static display settings below never reach the settings file.
    /// </summary>
    [Serializable]
    [DisplayName("Application Options")]
    public class Detect3DAppSetup : InsightAppSetup, INotifyPropertyChanged
    {
        #region Singleton

        static Detect3DAppSetup singleton;
        /// <summary>
        /// Hides the base Singleton, and the setter also assigns the base one so code working
        /// through InsightAppSetup sees the same instance.
        /// </summary>
        public static new Detect3DAppSetup Singleton
        {
            get { return singleton; }
            set
            {
                singleton = value;
                InsightAppSetup.Singleton = Singleton;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each path is rebuilt from AppDirectory on every read; Browsable(false) keeps it out of
        /// property browsing.
        /// </summary>
        [Browsable(false), XmlIgnore]
        internal string UserFlameDetectorModelDatabasePath { get { return Path.Combine(AppDirectory, "flamedetectormodels_user.xml"); } }

        /// <summary>
        /// The temp and backup names sit beside the local manufacturer database, but only the main
        /// path is read in this class.
        /// </summary>
        [Browsable(false), XmlIgnore]
        internal string ManufacturersDatabaseLocalPath { get { return Path.Combine(AppDirectory, "manufacturers_database_local.xml"); } }
        [Browsable(false), XmlIgnore]
        internal string ManufacturersDatabaseLocalPathTemp { get { return Path.Combine(AppDirectory, "manufacturers_database_local_temp.xml"); } }
        [Browsable(false), XmlIgnore]
        internal string ManufacturersDatabaseLocalPathBackup { get { return Path.Combine(AppDirectory, "manufacturers_database_local_backup.xml"); } }

        [Browsable(false), XmlIgnore]
        internal string ManufacturersDatabaseFavoriatesPath { get { return Path.Combine(AppDirectory, "manufacturers_database_favorites.xml"); } }

        [Browsable(false), XmlIgnore]
        internal string DefaultPerformanceStandardPath { get { return Path.Combine(AppDirectory, "defaultStandard.xml"); } }

        [Browsable(false), XmlIgnore]
        internal string OldDefaultPerformanceStandardPath { get { return Path.Combine(AppDirectory, "defaultPerformanceStandard.xml"); } }

        #endregion

        private bool autoShowFOV;
        [Category("Preferences"), DisplayName("Auto-show FOV"), Description("Set whether the detector FOV / FOI is automatically shown when added to the project.")]
        public bool AutoShowFOV
        {
            get { return autoShowFOV; }
            // Save runs only when the value differs, so assigning the current value writes
            // nothing.
            set {
                bool changed = !(autoShowFOV == value);
                autoShowFOV = value;
                if (changed) {
                    Save();
                }
            }
        }

        bool showGettingStartedWindow = true;
        /// <summary>
        /// Cleared when the getting-started window is closed, so it opens on the first start only.
        /// </summary>
        [Browsable(false)]
        public bool ShowGettingStartedWindow
        {
            get { return showGettingStartedWindow; }
            set
            {
                bool changed = showGettingStartedWindow != value;
                showGettingStartedWindow = value;
                if (changed)
                {
                    Save();
                }
            }
        }

        int defaultOpacity = 180;
        [Category("Preferences"), DisplayName("Default Opacity"), Description("Set the default opacity for contours and isovolumes (0-255).")]
        public int DefaultOpacity
        {
            get { return defaultOpacity; }
            set
            {
                // Out-of-range input is clamped, not rejected: 300 becomes 255 and -5 becomes 0,
                // and the changed check compares the clamped value.
                if (value < 0) { value = 0; }
                if (value > 255) { value = 255; }
                bool changed = !(defaultOpacity == value);
                defaultOpacity = value;
                if (changed)
                {
                    Save();
                }
            }
        }

        int coverageDecimalPlaces = 1;
        /// <summary>
        /// XmlIgnore means savingWorker_DoWork does not write this value, even though the setter
        /// calls Save.
        /// </summary>
        [Category("Preferences"), DisplayName("Display Accuracy"), Description("The accuracy to display the coverage results, in decimal places."), Browsable(false), XmlIgnore]
        public int CoverageDecimalPlaces
        {
            get { return coverageDecimalPlaces; }
            set
            {
                // Negative counts become 0, so -2 stores 0. PropertyChanged is raised on every
                // set, but Save runs only on a real change.
                bool changed = !(coverageDecimalPlaces == Math.Max(value, 0));
                coverageDecimalPlaces = Math.Max(value, 0);

                NotifyPropertyChanged("CoverageDecimalPlaces");
                if (changed)
                {
                    Save();
                }
            }
        }
     
        bool alwaysShowDefaultFlameDetectorModel = true;
        [Category("Preferences"), DisplayName("Always Show Default Model"), Description("Sets whether to always include the Fabrikam Labs default flame detector in the list of available options.")]
        public bool AlwaysShowDefaultFlameDetectorModel
        {
            get { return alwaysShowDefaultFlameDetectorModel; }
            set {
                bool changed = !(alwaysShowDefaultFlameDetectorModel == value);
                alwaysShowDefaultFlameDetectorModel = value;

                // When the flag flips and a fire project is open, that project's combined model
                // database is rebuilt to reflect the new setting.
                if (changed && Singleton != null && Project.Current != null && Project.Current.FireProject != null)
                {
                    Project.Current.FireProject.RefreshCombinedModelDatabase();
                }

                if (changed)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// DefaultModels returns a new collection on each read, so each settings instance gets its
        /// own default model list.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public FlameDetectorModelDatabase DefaultModelDatabase = new FlameDetectorModelDatabase(DefaultModels);
        
        #region Static Properties
        /// <summary>
        /// These display colours, the font size and the visibility flags are static: all instances
        /// share them, and XmlSerializer, which handles instance members only, does not write them.
        /// </summary>
        public static Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }
        static Color backgroundColor = Colors.WhiteSmoke;

        public static Color FOVColor
        {
            get { return fovColor; }
            set { fovColor = value; }
        }
        static Color fovColor = Colors.LightSlateGray;

        public static Color GridColor
        {
            get { return gridColor; }
            set { gridColor = value; }
        }
        static Color gridColor = Colors.DarkSlateGray;

        public static Color DimColor
        {
            get { return dimColor; }
            set { dimColor = value; }
        }
        static Color dimColor = Colors.Black;
        
        public static int DimFontSize
        {
            get { return dimFontSize; }
            set { dimFontSize = value; }
        }
        static int dimFontSize = 10;

        public static bool? ShowModel
        {
            get { return showModel; }
            set { showModel = value; }
        }
        static bool? showModel = true;

        public static bool? ShowGrid
        {
            get { return showGrid; }
            set { showGrid = value; }
        }
        static bool? showGrid = true;

        public static bool? ShowDims
        {
            get { return showDims; }
            set { showDims = value; }
        }
        static bool? showDims = true;

        #endregion

        /// <summary>
        /// The order matters. The singleton must be assigned first because the later steps are
        /// called on it and Save checks it. InStartupMode stays true through the loading and
        /// licensing steps, so no setter triggers a save until start-up ends.
        /// </summary>
        public static void StartApp(StartupEventArgs e)
        {
            AppViewModel.Current = new AppViewModel();

            Singleton = Deserialize<Detect3DAppSetup>();
            Singleton.InStartupMode = true;

            Singleton.RecordData("START", 0);

            Singleton.RetrieveLocalManufacturerDatabase();
            Singleton.LoadUserDatabase();
            Singleton.HandleStartUpLicensing();

            // OpenPath is the first argument that names an existing file: with args [a, b] and
            // only b present it is b. With no arguments it is the empty string, and with arguments
            // but no existing file FirstOrDefault gives null.
            Singleton.OpenPath = e.Args.Length > 0 ? e.Args.FirstOrDefault(p => File.Exists(p)) : "";
            Singleton.InStartupMode = false;

            // The project is created only after licensing has run and start-up mode has ended.
            Project.Current = new Project(true);

            InsightAppSetup.StartAppCommon(e);
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// PropertyChanged is marked NonSerialized on its backing field, so subscribers are not
        /// carried into a binary-serialized copy.
        /// </summary>
        internal override void NotifyPropertyChanged(string property)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Settings File Management
        /// <summary>
        /// The worker's handlers are attached only when the worker is first created. The write is
        /// skipped until both singletons are set and start-up mode has ended, so loading settings
        /// does not rewrite the file.
        /// </summary>
        internal override void Save()
        {
            if (savingWorker == null)
            {
                savingWorker = new BackgroundWorker();
                savingWorker.DoWork += new DoWorkEventHandler(savingWorker_DoWork);
                savingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(savingWorker_RunWorkerCompleted);
            }
            if (InsightAppSetup.Singleton != null && Detect3DAppSetup.Singleton != null && !Detect3DAppSetup.Singleton.InStartupMode)
            {
                RunSavingWorker();
            }
        }
        void savingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                // FileMode.Create overwrites any existing settings file. The object written is the
                // static Singleton, not necessarily this instance, and any I/O or serialization
                // error is swallowed, so a failed save goes unreported.
                using (FileStream stream = File.Open(AppSettingsPath, FileMode.Create))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(Detect3DAppSetup));
                    xmlSerializer.Serialize(stream, Singleton);
                    stream.Close();
                }
            } catch (Exception ex) {
                
            }
        }
        #endregion

        #region Flame Detector Models

        [Browsable(false), XmlIgnore]
        public FlameDetectorModelDatabase UserDatabase { get { return userDatabase; } }
        FlameDetectorModelDatabase userDatabase;

        [Browsable(false), XmlIgnore]
        public FlameDetectorModelDatabase ManufacturerDatabase { get; set; }

        /// <summary>
        /// A missing file or a null result from XMLDeserialize both leave an empty database, so
        /// UserDatabase is set after this call in those cases.
        /// </summary>
        internal void LoadUserDatabase()
        {
            if (File.Exists(UserFlameDetectorModelDatabasePath))
            {
                userDatabase = Export.XMLDeserialize<FlameDetectorModelDatabase>(UserFlameDetectorModelDatabasePath, true);

                if (userDatabase == null)
                {
                    userDatabase = new FlameDetectorModelDatabase();
                }

                // all user database models are favorited by default but the users choice is always respected
                foreach (FlameDetectorModel model in userDatabase.Models)
                {
                    Validation.Validate(model);

                    if (!model.FavortiteStatusConfirmed)
                    {
                        model.IsFavorite = true;
                    }
                }
            }
            else
            {
                userDatabase = new FlameDetectorModelDatabase();
            }
        }
        /// <summary>
        /// Any exception in this block, including one raised during validation, falls back to an
        /// empty manufacturer database.
        /// </summary>
        internal void RetrieveLocalManufacturerDatabase()
        {
            if (File.Exists(ManufacturersDatabaseLocalPath))
            {
                try
                {
                    ManufacturerDatabase = Export.XMLDeserialize<FlameDetectorModelDatabase>(ManufacturersDatabaseLocalPath, true);

                    if (ManufacturerDatabase == null)
                    {
                        ManufacturerDatabase = new FlameDetectorModelDatabase();
                    }

                    // The loop runs backwards so RemoveAt does not shift items not yet visited:
                    // with [A, B, C] and B invalid, i=2 keeps C, i=1 removes B and i=0 keeps A.
                    for (int i = ManufacturerDatabase.Models.Count - 1; i >= 0; i--)
                    {
                        if (!Validation.Validate(ManufacturerDatabase.Models[i]))
                        {
                            ManufacturerDatabase.Models.RemoveAt(i);
                        }
                    }
                    foreach (FlameDetectorModel model in ManufacturerDatabase.Models)
                    {
                        // A description of exactly "<not set>" is cleared to an empty string.
                        if (model.Description == "<not set>")
                        {
                            model.Description = "";
                        }
                    }
                }
                catch (Exception e)
                {
                    ManufacturerDatabase = new FlameDetectorModelDatabase();
                }
            }
            else
            {
                ManufacturerDatabase = new FlameDetectorModelDatabase();
            }

            // This runs in every branch, after ManufacturerDatabase has been assigned.
            FlameDetectorModelDatabase.SetManufacturerFavorites();
        }
        /// <summary>
        /// Returns true only if the file deserializes to a database with at least one model. A
        /// parse error, a null result or an empty model list all give false.
        /// </summary>
        internal bool ValidatedDownloadedManufacturerData(string path)
        {
            try
            {
                FlameDetectorModelDatabase db = Export.XMLDeserialize<FlameDetectorModelDatabase>(path, true);

                if (db != null && db.Models.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a fresh collection on each read, holding one default model whose 65 ft length is
        /// converted to standard units and whose angles are converted from degrees to radians.
        /// </summary>
        internal static ObservableCollection<FlameDetectorModel> DefaultModels
        {
            get
            {
                return new ObservableCollection<FlameDetectorModel>() { 
                    new FlameDetectorModel("Fabrikam Labs", "Detect3D Default", "The default flame detector", Units.ConvertToStandard(65, LengthUnit.feet), 0.8,
                    35.0.deg2rad(), 45.0.deg2rad(), 45.0.deg2rad(), 20.0.deg2rad(), 20.0.deg2rad(), 20.0.deg2rad(), 1, LengthUnit.feet, EdgeBlendingType.Bezier, false, 0, 0)
                };
            }
        }
        #endregion

        #region Metrics
        /// <summary>
        /// Every overload ends in RecordFOVUsageData; this one sends the event with an empty data
        /// list.
        /// </summary>
        internal void RecordFOVUsage(string eventName)
        {
            RecordFOVUsage(eventName, new List<string>());
        }
        /// <summary>
        /// Sends nothing for a null model, or, while onlyIfManufacturer is true, for a model that
        /// is not in the manufacturer database.
        /// </summary>
        internal void RecordFOVUsage(string eventName, FlameDetectorModel model, bool onlyIfManufacturer = true)
        {
            if (model != null && (!onlyIfManufacturer || model.IsInManufacturersDatabase))
            {
                RecordFOVUsage(eventName, StandardModelData(model));
            }
        }
        /// <summary>
        /// Produces alternating label and value entries, with only the first six characters of the
        /// ID text. For manufacturer M, model X and ID text abcdef12 it gives MANUFACTURER, M,
        /// MODEL, X, ID, abcdef.
        /// </summary>
        List<string> StandardModelData(FlameDetectorModel model)
        {
            List<string> eventData = new List<string>();
            if (model != null)
            {
                eventData.Add("MANUFACTURER");
                eventData.Add(model.Manufacturer);
                eventData.Add("MODEL");
                eventData.Add(model.Model);
                eventData.Add("ID");
                eventData.Add(model.ID.ToString().Substring(0, 6));
            }
            return eventData;
        }
        /// <summary>
        /// The model's standard entries come first and the caller's entries follow, so adding
        /// [ZONE, 3] gives MANUFACTURER,M,MODEL,X,ID,abcdef,ZONE,3 once joined.
        /// </summary>
        internal void RecordFOVUsage(string eventName, List<string> eventData, FlameDetectorModel model, bool onlyIfManufacturer = true)
        {
            if (model != null && (!onlyIfManufacturer || model.IsInManufacturersDatabase))
            {
                RecordFOVUsage(eventName, StandardModelData(model).Concat(eventData).ToList());
            }
        }
        internal void RecordFOVUsage(string eventName, List<string> eventData)
        {
            RecordFOVUsageData(eventName, eventData);
        }
        /// <summary>
        /// Each call starts its own worker and returns without waiting. The worker receives
        /// [eventName, joined data], and any failure to start it is swallowed.
        /// </summary>
        void RecordFOVUsageData(string eventName, List<string> eventData)
        {
            try
            {
                string dataCombined = String.Join(",", eventData);
                List<string> args = new List<string>(2) { eventName, dataCombined };
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(recordingFOVUsageWorker_DoWork);
                worker.RunWorkerAsync(args);
            }
            catch (Exception ex)
            {
            }
        }
        void recordingFOVUsageWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                List<string> args = e.Argument as List<string>;
                if (args != null)
                {
                    string eventName = args[0];   // the metric
                    // A missing second entry becomes an empty data string.
                    string eventData = (args.Count > 1) ? args[1] : "";
                    CryptoLicense cl = new CryptoLicense();
                    cl.LicenseServiceURL = InsightLicense.licenseServiceURL;
                    DateTime? licenseDate = cl.PingLicenseService();
                    if (licenseDate == null)
                    {
                        // Each value, including the session ID and a user-on-machine string, is
                        // encrypted with this CryptoLicense instance before the web service call.
                        // Any exception in the worker is swallowed.
                        cl.QueryWebService(
                            "RecordFOVUsage",
                            new string[] { "sessionIDEncrypted", "eventNameEncrypted", "eventDataEncrypted", "usernameEncrypted" },
                            new string[] { cl.EncryptString(SessionID.ToString()), cl.EncryptString(eventName), cl.EncryptString(eventData), 
                                cl.EncryptString(Environment.UserName + " on " + Environment.MachineName) });
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
