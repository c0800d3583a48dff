/*
 * Keeps a list of flame detector models and merges several such lists into one. Add and Remove
 * guard with Contains, so a model is never stored twice by the default equality of
 * FlameDetectorModel. CombineWithoutRepetition builds a new database from several others and
 * removes repeats with ModelEqualityComparer, which compares fields instead of references. The two
 * static methods write and read the manufacturer database's favorites as an XML list of model IDs,
 * so favorite flags can be restored onto a freshly loaded manufacturer database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using Insight;
using Insight.Common;

namespace Detect3D.FireMapping
{
    /// <summary>
    /// Models is a settable property, and callers such as CombineWithoutRepetition and
    /// Project.RefreshProjectDatabase replace the whole collection, so code holding the old
    /// collection reference will not see models added afterwards.
    /// </summary>
    [Serializable]
    public class FlameDetectorModelDatabase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation
        /// <summary>
        /// This class itself never raises the event; Project raises "Models" with a user database
        /// as the sender through its own event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        public ObservableCollection<FlameDetectorModel> Models { get; set; }

        #endregion

        #region Constructors

        internal FlameDetectorModelDatabase() : this(new List<FlameDetectorModel>()) { }
        internal FlameDetectorModelDatabase(IEnumerable<FlameDetectorModel> models)
        {
            // The sequence is copied into a new collection, so later changes to the argument do
            // not reach this database.
            Models = new ObservableCollection<FlameDetectorModel>(models);
        }

        #endregion

        #region manipulation methods

        /// <summary>
        /// Uses the default equality of FlameDetectorModel, not ModelEqualityComparer, so the
        /// duplicate guard in Add and the check in Remove depend on that type's own Equals.
        /// </summary>
        internal bool Contains(FlameDetectorModel model)
        {
            return Models.Contains(model);
        }

        internal void Add(FlameDetectorModel model)
        {
            if (!Contains(model))
                Models.Add(model);
        }

        internal void Add(List<FlameDetectorModel> models)
        {
            // Each element goes through the single-model Add, so a model repeated inside the list
            // is still stored once.
            models.ForEach(m => Add(m));
        }

        internal void Remove(FlameDetectorModel model)
        {
            if (Contains(model))
                Models.Remove(model);
        }

        internal void Remove(List<FlameDetectorModel> models)
        {
            models.ForEach(m => Remove(m));
        }

        #endregion

        #region static methods

        /// <summary>
        /// The result is a new database; none of the source databases is modified.
        /// </summary>
        internal static FlameDetectorModelDatabase CombineWithoutRepetition(List<FlameDetectorModelDatabase> databases, bool useFilter = true)
        {
            FlameDetectorModelDatabase combinedDatabase = new FlameDetectorModelDatabase();
            // Null entries in the list are skipped, so a database that has not been loaded can be
            // passed without a check.
            foreach (FlameDetectorModelDatabase database in databases.Where(db => db != null))
            {
                // With the filter on (the default), only models that are favorites or selected in
                // the current session are taken from each source.
                if (useFilter == true)
                    combinedDatabase.Models.AddRange(database.Models.Where(m => m.IsFavorite || m.IsSelectedInSession));
                else
                    combinedDatabase.Models.AddRange(database.Models);
            }

            ModelEqualityComparer comparer = new ModelEqualityComparer();
            // Distinct with ModelEqualityComparer merges models whose fields match even when they
            // are different instances with different IDs, because the comparer does not compare
            // IDs.
            combinedDatabase.Models = new ObservableCollection<FlameDetectorModel>(combinedDatabase.Models.Distinct(comparer));

            return combinedDatabase;
        }

        internal static void SaveManufacturerFavorites()
        {
            try
            {
                // Only the IDs are stored, so favorites can be matched again after the
                // manufacturer database is reloaded.
                List<Guid> favoriteGUIDS = Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.Where(m => m.IsFavorite == true).Select(m => m.ID).ToList<Guid>();

                // FileMode.Create truncates an existing file, so the saved list always replaces
                // the previous one.
                using (var fileStream = File.Open(Detect3DAppSetup.Singleton.ManufacturersDatabaseFavoriatesPath, FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<Guid>));
                    serializer.Serialize(fileStream, favoriteGUIDS);
                }
            }
            catch (Exception ex)
            {
                Insight.InsightApp.IssueError(ex, "Favorites Saving Failed");
            }
        }

        internal static void SetManufacturerFavorites()
        {
            try
            {
                // Starts empty, so when there is no favorites file no model is changed.
                List<Guid> favoriteGUIDS = new List<Guid>();

                using (FileStream fileStream = File.Exists(Detect3DAppSetup.Singleton.ManufacturersDatabaseFavoriatesPath) ? File.OpenRead(Detect3DAppSetup.Singleton.ManufacturersDatabaseFavoriatesPath) : null)
                {
                    if (fileStream != null)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<Guid>));
                        // The "as" cast gives null if the file holds some other type, and the
                        // check below covers that.
                        favoriteGUIDS = serializer.Deserialize(fileStream) as List<Guid>;
                    }
                }

                if (favoriteGUIDS != null && favoriteGUIDS.Count > 0)
                    Detect3DAppSetup.Singleton.ManufacturerDatabase.Models.Where(m => favoriteGUIDS.Contains(m.ID)).ToList().ForEach(m => m.SetFavoriteWithoutConfirmation(true));
            }
            catch (Exception)
            {
            }
        }

        #endregion


    }
}
