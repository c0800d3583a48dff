/*
 * Adds publishing commands to the storage context menu for DWG files and folders, and keeps the
 * publication settings object in step with the repository. The constructor captures a license,
 * registers the global publication settings, checks that the SAPublicationSettings type exists in
 * the configuration, and then finds or creates a settings object under the root and loads it into
 * GlobalPublication.settings. BuildContextMenu computes the DWG file list and stores the selection
 * in fields, so OnMenuItemClick works only after a menu has been built. Each chosen action opens
 * its window on a dedicated STA thread with its own dispatcher loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Ascon.Pilot.SDK;
using System.IO;
using System.Windows.Threading;
using CoreCom;
using CommonPlugin;
using LogicPlugin;
using Ascon.Pilot.SDK.CreateObjectSample;
using System.Reflection;
using RecognizeLib;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace PilotIcePlugin
{
    public delegate void OnFindSection(IDataObject _sectionObject);

    public delegate void OnObjectsReadComleted(System.Collections.ObjectModel.ObservableCollection<IDataObject> _childObjects);

    /// <summary>
    /// Контекстное меню хранилища для публикации документов и настройки параметров публикации
    /// </summary>
    [Export(typeof(IDataPlugin))]
    [Export(typeof(IStorageContextMenu))]
    public class ModifyObjectsPlugin : IDataPlugin, IStorageContextMenu, IHandle<UnloadedEventArgs>
    {
        #region Private fields

        /// <summary>
        /// These identifiers are passed to menuHost.AddItem and compared in OnMenuItemClick, so
        /// both places must use the same constants.
        /// </summary>
        private const string CreatePublicationItemName = "CreatePublicationItemName";
        private const string SettingsPublicationItemName = "SettingsPublicationItemName";
        private const string SettingsSAPAbsentItemName = "SettingsSAPAbsentItemName";
        private readonly IObjectModifier _modifier;
        private readonly IObjectsRepository _repository;
        private readonly IFileProvider fileProvider;
        private readonly PluginLicenseChecker LicenseChecker;
        /// <summary>
        /// selectedId, filesFilter and sourceName are written by BuildContextMenu and read later by
        /// OnMenuItemClick, so they describe the most recently built menu.
        /// </summary>
        private Guid selectedId;
        private List<string> filesFilter;
        private bool initSuccess;
        private PluginConfig pluginConfig;
        private PilotIcePluginCreateParam pilotIcePluginCreateParam;
        private string sourceName;

        /// <summary>
        /// наличие в конфигурации типа SAPublicationSettings
        /// </summary>
        protected bool existsSAPublicationSettings;

        /// <summary>
        /// имя типа SAPublicationSettings в конфигурации
        /// </summary>
        public const string c_SAPublicationSettings = "SAPublicationSettings";

        /// <summary>
        /// тип объекта в конфигурации SAPublicationSettings 
        /// </summary>
        protected IType iTypeSAPSettings;

        
        #endregion

        #region External methods

        /// <summary>
        /// The Win32 call returns the handle of the current foreground window, or zero if there is
        /// none; ThreadStartingSettingsPoint uses it as the owner of the new form.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        #endregion

        /// <summary>
        /// При инициализации плагина получаем лицензию
        /// </summary>
        [ImportingConstructor]
        public ModifyObjectsPlugin(IObjectModifier modifier, IObjectsRepository repository, ILicenseManager licenseManager, IEventAggregator eventAggregator, IFileProvider _fileProvider)
        {
            _modifier = modifier;
            _repository = repository;
            fileProvider = _fileProvider;
            // Subscribing lets Handle(UnloadedEventArgs) run on unload, which releases the license
            // captured just below.
            eventAggregator.Subscribe(this);
            LicenseChecker = new PluginLicenseChecker(licenseManager);
            // The handler is attached before CaptureLicense so the completion callback cannot be
            // missed.
            LicenseChecker.OnCaptureComplete += LChecker_OnCaptureComplete;
            LicenseChecker.CaptureLicense();
            pluginConfig = PluginConfig.InitialConfig(PluginConfig.PluginType.PilotUser);
            pluginConfig.databaseParameters = null;
            GlobalPublication.Init(new SAPublicationSettings(modifier, repository));

            iTypeSAPSettings = _repository.GetType(c_SAPublicationSettings);
            // When the type is absent, the error message is shown and construction stops, so
            // existsSAPublicationSettings stays false and BuildContextMenu offers the "absent"
            // item instead of the settings item.
            if (iTypeSAPSettings == null ||
                (iTypeSAPSettings != null && iTypeSAPSettings.Id == -1))
            {
                startForm(3);
                return;
            }
            existsSAPublicationSettings = true;
            var loader = new ObjectLoader(_repository);
            // Settings are resolved asynchronously through the loader callback, so
            // GlobalPublication.settings may still be unfilled when the first menu is built.
            loader.Load(SystemObjectIds.RootObjectId, (o) => { ChekOrCreateSettings(o); });
        }

       /// <summary>
       /// Looks for an existing SAPublicationSettings child of the root, creates one if none is
       /// found, and then loads it to fill GlobalPublication.settings.
       /// </summary>
       private void ChekOrCreateSettings(IDataObject _rootObject)
        {
            if (_rootObject != null)
            {
                Guid oGuid = Guid.Empty;
                // TypesByChildren maps a child object id to its type id, and the first child whose
                // type matches is used.
                foreach (var child in _rootObject.TypesByChildren)
                {
                    if (child.Value == iTypeSAPSettings.Id)
                    {
                        oGuid = child.Key;
                        break;
                    }
                }
                if (oGuid == Guid.Empty)
                {
                    // The new object exists only after Apply; if Create returns null, oGuid stays
                    // empty and no settings are loaded.
                    var builder = _modifier.Create(_rootObject, iTypeSAPSettings);
                    if (builder != null)
                    {
                        _modifier.Apply();
                        oGuid = builder.DataObject.Id;
                    }
                }
                if (oGuid != Guid.Empty)
                {
                    var loader = new ObjectLoader(_repository);
                    loader.Load(oGuid, (o) => { GlobalPublication.settings.FillSettings(o); });
                }
            }
        }
        /// <summary>
        /// Событие наступает после того как плагин произведет чтение/проверку лицензии
        /// </summary>
        private void LChecker_OnCaptureComplete()
        {
            initSuccess = LicenseChecker.HaveLicense;
            initSuccess = true;
            if (!initSuccess)
            {
                System.Windows.Forms.MessageBox.Show("Лицензия не обнаружена. Функциональность публикации документов будет недоступна.", "MINONOR - Плагин публикации документов");
            }
        }

        /// <summary>
        /// Возвращает лицензию если она была картирована ранее
        /// </summary>
        /// <param name="message"></param>
        public void Handle(UnloadedEventArgs message)
        {
            // Releases the license when the unload event arrives through the event aggregator
            // subscription made in the constructor.
            LicenseChecker.ReleaseLicense();
        }

        /// <summary>
        /// функция формирует список файлов DWG; первым элементом идёт путь к папке проекта
        /// </summary>
        public List<string> EvalFiles(IEnumerable<Ascon.Pilot.SDK.IStorageDataObject> _selection)
        {
            var _projectName = string.Empty;
            var files = new List<string>();
            if (_selection != null)
            {
                // Ordering by IsDirectory puts selected files (false) before folders (true), so a
                // selected file's directory takes priority as the project path.
                foreach (var sdo in _selection.OrderBy(sdo => sdo.IsDirectory))
                {
                    if (sdo.IsDirectory)
                    {
                        if (string.IsNullOrWhiteSpace(_projectName))
                        {
                            _projectName = sdo.Path;
                            // The project path is the folder's parent with its trailing separator;
                            // for C:\Proj\Sub it becomes C:\Proj\.
                            _projectName = _projectName.Substring(0, _projectName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        }
                        foreach (var format in ReaderFileFormat.DwgExtents)
                            files.AddRange(System.IO.Directory.GetFiles(sdo.Path, "*." + format, System.IO.SearchOption.AllDirectories));
                    }
                    else if (ReaderFileFormat.isFormatDWG(sdo.Path))
                    {
                        files.Add(sdo.Path);
                        if (string.IsNullOrWhiteSpace(_projectName))
                        {
                            // For a selected file C:\Proj\a.dwg the project path becomes C:\Proj\.
                            _projectName = System.IO.Path.GetDirectoryName(sdo.Path) + System.IO.Path.DirectorySeparatorChar;
                        }
                    }
                }
            }
            // Paths are made relative to the project path and that path is inserted at index 0.
            // For example, the folder C:\Proj\Sub containing a.dwg gives the list ["C:\Proj\",
            // "Sub\a.dwg"].
            if (!string.IsNullOrWhiteSpace(_projectName) && files.Count > 0)
            {
                for (int i = 0; i < files.Count; i++)
                {
                    files[i] = files[i].Substring(_projectName.Length);
                }
                files.Insert(0,_projectName);
            }
            return files;
        }
        #region Build context menu in storage

        /// <summary>
        /// Only the first selected object supplies the id and source path, but EvalFiles scans the
        /// whole selection. No items are added when no DWG files are found.
        /// </summary>
        public void BuildContextMenu(IMenuHost menuHost, IEnumerable<IStorageDataObject> selection)
        {
            var selectionObject = selection.FirstOrDefault();
            if (selectionObject == null)
                return;
            this.filesFilter = EvalFiles(selection);
            if (filesFilter.Count > 0)
            {
                selectedId = selectionObject.DataObject.Id;
                sourceName = selectionObject.Path;
                int cmCount = 0;
                // cmCount is incremented only when "Publish" is added, so the settings item lands
                // at position 0 or 1 depending on whether the settings check passes.
                if (GlobalPublication.settings.CheckSettings())
                {
                    menuHost.AddItem(CreatePublicationItemName, "Опубликовать", null, cmCount++);
                }
                if (existsSAPublicationSettings)
                {
                    menuHost.AddItem(SettingsPublicationItemName, "Настройка параметров публикации", null, cmCount);
                }
                else
                {
                    menuHost.AddItem(SettingsSAPAbsentItemName, "Настройка SAPublicationSettings в конфигурации отсутствует.", null, cmCount);
                }
            }

        }

        public void OnMenuItemClick(string itemName)
        {
            if (itemName == CreatePublicationItemName)
            {
                PluginConfig.assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // filesFilter[0] is the project path with a trailing separator, which is removed
                // before taking the last segment; C:\Proj\ yields "Proj".
                string projectName = filesFilter[0].Substring(0, filesFilter[0].Length - 1);
                projectName = projectName.Substring(projectName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                // The parameter object is stored in a field because ThreadStartingSettingsPoint
                // reads it on the form thread when it builds the publishing window.
                pilotIcePluginCreateParam = new PilotIcePluginCreateParam()
                {
                    repository = _repository,
                    modifier = _modifier,
                    fileProvider = fileProvider,
                    sourceProjectName = sourceName,
                    pluginConfig = this.pluginConfig,
                    filesFilter = this.filesFilter,
                    checkFolder = projectName
                };
                ReadProjectCommand projectCommand = new ReadProjectCommand(pilotIcePluginCreateParam, selectedId);
                startForm(1);
            }
            else if (itemName == SettingsPublicationItemName)
            {
                startForm(2);
            }
            else if (itemName == SettingsSAPAbsentItemName)
            {
                startForm(3);
            }
        }

        /// <summary>
        /// Opens a window on a new STA thread, which WinForms requires. The thread is marked
        /// background so it does not keep the process alive. The byte id is boxed and unboxed as a
        /// byte in ThreadStartingSettingsPoint.
        /// </summary>
        public void startForm(byte _id)
        {
            Thread NewWindowThread = new Thread(new ParameterizedThreadStart(ThreadStartingSettingsPoint));
            NewWindowThread.SetApartmentState(ApartmentState.STA);
            NewWindowThread.IsBackground = true;
            NewWindowThread.Start(_id);
        }

        /// <summary>
        /// Id 1 opens the file tree publishing form, id 2 opens the settings form, and any other
        /// value shows the missing-configuration error.
        /// </summary>
        private void ThreadStartingSettingsPoint(object x)
        {
            IntPtr ptr = GetForegroundWindow();
            Form form = null;
            if ((byte)x == 1)
                form = new fileTreeForm(new PilotIcePlugin(pilotIcePluginCreateParam), pluginConfig);
            else if ((byte)x == 2)
                form = new FormSAPSettings();
            else 
                MessageBox.Show("Настройки плагина публикации MINONOR в конфигурации отсутствует.\r\nСоздайте пользователский тип SAPublicationSettings в конфигурации.\r\nФункциональность публикации документов будет недоступна.", "MINONOR - Плагин публикации документов", MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (form != null)
            {
                form.ShowInTaskbar = true;
                // A zero handle means there is no foreground window, so the form is shown without
                // an owner; otherwise the wrapper makes that window its owner.
                form.Show(ptr == IntPtr.Zero ? null : new WindowWrapper(ptr));
            }
            // Dispatcher.Run pumps messages on this thread so the modeless form stays responsive,
            // and it does not return until the dispatcher is shut down.
            Dispatcher.Run();
        }

        /// <summary>
        /// Adapts a raw window handle to IWin32Window so it can be passed as the owner argument of
        /// Form.Show.
        /// </summary>
        public class WindowWrapper : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _hwnd;

            public WindowWrapper(IntPtr handle)
            {
                _hwnd = handle;
            }

            public IntPtr Handle
            {
                get { return _hwnd; }
            }
        }
        #endregion
    }
}
