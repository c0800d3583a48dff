using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using DataBaseCom;
using TeighaUtils;

namespace CoreCom
{
    /// <summary>
    /// Настройки плагина. Kept as XML per plug-in type in the user's application-data folder
    /// ("SAPR-Alpha"); folder paths below the plug-in folder are stored packed (see PathPack).
    /// </summary>
    [Serializable]
    public class PluginConfig
    {
        public enum PluginType
        {
            PilotUser,
        }

        /// <summary>Версия сборки плагина для заголовков окон.</summary>
        public static string assemblyVersion = "";

        public PluginType pluginType = PluginType.PilotUser;
        public string fontsPath = "";
        public string stampsPath = ".\\Stamps";
        public bool printBitmap = false;
        public bool autoclose = false;
        /// <summary>Вид дерева: 0 полный, 1 папки и документы, 2 только документы.</summary>
        public byte typeView = 0;
        public string section = "";
        public string sectionGuid = "";

        [XmlIgnore]
        public DatabaseParameters databaseParameters = null;

        /// <summary>The file Save() writes to.</summary>
        [XmlIgnore]
        public string configPath;

        [XmlIgnore]
        public string absoluteFontsPath { get { return PathPack.pathUnpack(fontsPath, GetLocationDirectory()); } }

        [XmlIgnore]
        public string absoluteStampsPath { get { return PathPack.pathUnpack(stampsPath, GetLocationDirectory()); } }

        public PluginConfig()
        {
            configPath = DefaultPath(pluginType);
        }

        public static string GetLocationDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        static string DefaultPath(PluginType _pluginType)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SAPR-Alpha", _pluginType + ".config.xml");
        }

        public string GetPluginTypeName()
        {
            return pluginType.ToString();
        }

        /// <summary>The saved settings of the type, or the defaults when none are saved or readable.</summary>
        public static PluginConfig InitialConfig(PluginType _pluginType, string _configPath = "")
        {
            string path = string.IsNullOrEmpty(_configPath) ? DefaultPath(_pluginType) : _configPath;
            PluginConfig config = null;
            if (File.Exists(path))
            {
                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(path, settings))
                        config = new XmlSerializer(typeof(PluginConfig)).Deserialize(reader) as PluginConfig;
                }
                catch (Exception)
                {
                    config = null;
                }
            }
            if (config == null)
                config = new PluginConfig();
            config.pluginType = _pluginType;
            config.configPath = path;
            return config;
        }

        public void Save()
        {
            Save("");
        }

        /// <summary>Writes the settings to the file given, or to configPath when it is empty.</summary>
        public void Save(string _configPath)
        {
            string path = string.IsNullOrEmpty(_configPath) ? configPath : _configPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (StreamWriter writer = new StreamWriter(path, false))
                new XmlSerializer(typeof(PluginConfig)).Serialize(writer, this);
        }

        /// <summary>Takes every setting of the other config (for editing a copy).</summary>
        public void Copy(PluginConfig _config)
        {
            pluginType = _config.pluginType;
            fontsPath = _config.fontsPath;
            stampsPath = _config.stampsPath;
            printBitmap = _config.printBitmap;
            autoclose = _config.autoclose;
            typeView = _config.typeView;
            section = _config.section;
            sectionGuid = _config.sectionGuid;
            databaseParameters = _config.databaseParameters;
        }

        /// <summary>Takes the edited settings and saves them.</summary>
        public void Change(PluginConfig _config)
        {
            string path = configPath;
            Copy(_config);
            configPath = path;
            Save();
        }
    }
}
