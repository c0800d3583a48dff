/*
 * Declares lookups over named profile databases and their catalogues, answering with SteelProfile
 * entities. The alias binds SteelProfile to the entity type in ObneLin.Entities.
 */
using System.Collections.Generic;
using SteelProfile = ObneLin.Entities.SteelProfile;

namespace EvmeNia.Section
{
    /// <summary>
    /// Chosen by the caller of LoadDatabase to say how names already loaded are treated.
    /// </summary>
    public enum LoadMode
    {
        OvverideExisting,
        IgnoreExisting,
        IgnoreNew
    }
    public interface ISteelProfileAdapter
    {
        bool IsValid { get; }

        bool LoadDatabase(string filename, LoadMode mode);
        bool LoadDatabase(string filename, string databasename, LoadMode mode);

        bool ProfileExists(string name, string catalog);
        bool ProfileExists(string name, out string catalog);
        bool ProfileExists(string databasename, string name, out string catalog);

        IEnumerable<string> GetDatabaseNames();
        IEnumerable<string> GetCatalogSectionNames(string catalog);
        IEnumerable<string> GetCatalogNames();

        SteelProfile GetProfile(string databasename, string name);

        /// <summary>
        /// Takes the five I-section dimensions in the order that SteelProfile stores them, plus a
        /// tolerance.
        /// </summary>
        SteelProfile TryGetProfileI(string databasename, double h, double w, double tw, double tf, double r, double tolerance);

    }
}
