using System;
using System.Collections.Generic;
using System.IO;
using ObneLin;
using SteelProfile = ObneLin.Entities.SteelProfile;

namespace EvmeNia.Section
{
    /// <summary>
    /// The program's profile adapter: one SectionsDBAccess for each database. Instance loads every
    /// catalogue file of the Catalogs folder beside this assembly, each named by its file name (the
    /// design code, e.g. AISC.xml). I section values are read from the columns H, b, tw, tf and r.
    /// </summary>
    public class SteelProfileAdapter : ISteelProfileAdapter
    {
        private static SteelProfileAdapter s_Instance;
        private static readonly string[] s_IColumns = { "H", "b", "tw", "tf", "r" };
        private readonly Dictionary<string, SectionsDBAccess> m_Databases =
            new Dictionary<string, SectionsDBAccess>(StringComparer.OrdinalIgnoreCase);

        public static SteelProfileAdapter Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new SteelProfileAdapter();
                    // CodeBase, not Location: a shadow-copied assembly still finds the folder it came from.
                    string assembly = new Uri(typeof(SteelProfileAdapter).Assembly.CodeBase).LocalPath;
                    string folder = Path.Combine(Path.GetDirectoryName(assembly), "Catalogs");
                    if (Directory.Exists(folder))
                        foreach (string file in Directory.GetFiles(folder, "*.xml"))
                            s_Instance.LoadDatabase(file, LoadMode.OvverideExisting);
                }
                return s_Instance;
            }
        }

        public bool IsValid
        {
            get { return m_Databases.Count > 0; }
        }

        public bool LoadDatabase(string filename, LoadMode mode)
        {
            return LoadDatabase(filename, Path.GetFileNameWithoutExtension(filename), mode);
        }

        /// <summary>
        /// A database name that is already loaded keeps its profiles under IgnoreNew; the other
        /// modes replace them with the file's.
        /// </summary>
        public bool LoadDatabase(string filename, string databasename, LoadMode mode)
        {
            if (mode == LoadMode.IgnoreNew && m_Databases.ContainsKey(databasename))
                return false;
            SectionsDBAccess db = new SectionsDBAccess();
            if (!db.ReadCatalog(filename))
                return false;
            db.DatabaseName = databasename;
            m_Databases[databasename] = db;
            return true;
        }

        public bool ProfileExists(string name, string catalog)
        {
            foreach (SectionsDBAccess db in m_Databases.Values)
            {
                SectionData data = db.FindSection(catalog, name);
                if (data != null && data.Valid)
                    return true;
            }
            return false;
        }

        public bool ProfileExists(string name, out string catalog)
        {
            catalog = "";
            foreach (SectionsDBAccess db in m_Databases.Values)
                if (db.FindSectionCatalog(name, out catalog))
                    return true;
            return false;
        }

        public bool ProfileExists(string databasename, string name, out string catalog)
        {
            catalog = "";
            SectionsDBAccess db;
            return m_Databases.TryGetValue(databasename, out db) && db.FindSectionCatalog(name, out catalog);
        }

        public IEnumerable<string> GetDatabaseNames()
        {
            return new List<string>(m_Databases.Keys);
        }

        public IEnumerable<string> GetCatalogSectionNames(string catalog)
        {
            List<string> names = new List<string>();
            foreach (SectionsDBAccess db in m_Databases.Values)
            {
                string[] found = db.GetCatalogSectionNames(catalog);
                if (found != null)
                    names.AddRange(found);
            }
            return names;
        }

        public IEnumerable<string> GetCatalogNames()
        {
            List<string> names = new List<string>();
            foreach (SectionsDBAccess db in m_Databases.Values)
            {
                string[] found = db.GetCatalogNames();
                if (found != null)
                    names.AddRange(found);
            }
            return names;
        }

        /// <summary>Null when the database or the section is not there.</summary>
        public SteelProfile GetProfile(string databasename, string name)
        {
            SectionsDBAccess db;
            if (!m_Databases.TryGetValue(databasename, out db))
                return null;
            string catalog;
            SectionData data = db.FindSection(name, out catalog);
            return (data != null && data.Valid) ? ToProfileI(data) : null;
        }

        /// <summary>
        /// The first section of the database whose five I values all lie within the tolerance of
        /// the given ones; null when none does.
        /// </summary>
        public SteelProfile TryGetProfileI(string databasename, double h, double w, double tw, double tf, double r, double tolerance)
        {
            SectionsDBAccess db;
            if (!m_Databases.TryGetValue(databasename, out db))
                return null;
            double[] wanted = { h, w, tw, tf, r };
            foreach (SectionData data in db.AllSections)
            {
                SteelProfile profile = ToProfileI(data);
                bool match = true;
                for (int i = 0; i < wanted.Length && match; i++)
                    match = Math.Abs(profile.Values[i] - wanted[i]) <= tolerance;
                if (match)
                    return profile;
            }
            return null;
        }

        private static SteelProfile ToProfileI(SectionData data)
        {
            SteelProfile profile = new SteelProfile();
            profile.Name = data.Name;
            profile.Type = SECTION_PROFILE_TYPE.STANDARD_I;
            foreach (string column in s_IColumns)
            {
                object value = data.GetValueFor(column);
                profile.Values.Add(value == null ? 0.0 : Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            return profile;
        }
    }
}
