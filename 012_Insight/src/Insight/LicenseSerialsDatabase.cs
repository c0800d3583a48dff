/*
 * Keeps the user's license serial keys in three observable string lists and saves them as XML at
 * InsightAppSetup.UserLicenseKeyDatabasePath. The shared instance is loaded lazily through
 * UserLicenses, which calls GetLocalStoredSerials. That method deserializes the file and drops any
 * license or network entry that CryptoLicense.IsSerial rejects. It also removes duplicate license
 * serials and writes the file back when the license list shrank. Serialize overwrites the same
 * file.
 */
using LogicNP.CryptoLicensing;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Insight
{
  [Serializable]
  public class LicenseSerialsDatabase : INotifyPropertyChanged
  {
    /// <summary>
    /// Cache behind UserLicenses; it stays null until the first get, or until the setter assigns
    /// it.
    /// </summary>
    static LicenseSerialsDatabase userLicenses = null;

    #region Properties
    public ObservableCollection<string> LicenseSerials { get; set; }
    public ObservableCollection<string> NetworkSerials { get; set; }
    public ObservableCollection<string> OfflineSerials { get; set; }
    /// <summary>
    /// The first read loads from disk and later reads return that same instance, so a database
    /// assigned through the setter replaces what was loaded.
    /// </summary>
    internal static LicenseSerialsDatabase UserLicenses
    {
      get
      {
        if (userLicenses == null)
          userLicenses = GetLocalStoredSerials();
        return userLicenses;
      }
      set
      {
        userLicenses = value;
      }
    }
    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region Methods

    internal LicenseSerialsDatabase()
    {
      LicenseSerials = new ObservableCollection<string>();
      NetworkSerials = new ObservableCollection<string>();
      OfflineSerials = new ObservableCollection<string>();
    }

    internal static LicenseSerialsDatabase GetLocalStoredSerials()
    {
      LicenseSerialsDatabase result;
      // When there is no file yet, an empty database is returned and nothing is written.
      if (File.Exists(InsightAppSetup.UserLicenseKeyDatabasePath))
      {
        result = Deserialize(InsightAppSetup.UserLicenseKeyDatabasePath);

        // this is just refreshing user license keys from old insight versions
        // so if all the keys are valid and distinct count is same with keys count, it means this is already refreshed and no check is required
        int oldCount = result.LicenseSerials.Count;
        // Filtering runs before Distinct, so oldCount compares the raw count with the valid unique
        // count: 3 stored keys with one invalid and one repeated leave 1, so the file is
        // rewritten. Offline serials are copied unfiltered.
        result.LicenseSerials = new ObservableCollection<string>(result.LicenseSerials.Where(x => CryptoLicense.IsSerial(x)));
        result.NetworkSerials = new ObservableCollection<string>(result.NetworkSerials.Where(x => CryptoLicense.IsSerial(x)));
        result.OfflineSerials = new ObservableCollection<string>(result.OfflineSerials);
        if (result.LicenseSerials.Count > 1)
          result.LicenseSerials = new ObservableCollection<string>(result.LicenseSerials.Distinct());
        // Only a change in the license list triggers a rewrite, so the filtered network list is
        // saved only along with it.
        if (oldCount != result.LicenseSerials.Count)
          result.Serialize(InsightAppSetup.UserLicenseKeyDatabasePath);
      }
      else
        result = new LicenseSerialsDatabase();
      return result;
    }

    internal static LicenseSerialsDatabase Deserialize(string path)
    {
      using (FileStream fileStream = File.OpenRead(path))
      using (XmlReader reader = XmlReader.Create(fileStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
      {
        XmlSerializer xml = new XmlSerializer(typeof(LicenseSerialsDatabase));
        return xml.Deserialize(reader) as LicenseSerialsDatabase;
      }
    }

    internal void Serialize()
    {
      Serialize(InsightAppSetup.UserLicenseKeyDatabasePath);
    }

    internal void Serialize(string path)
    {
      // FileMode.Create truncates an existing file, so the whole database is rewritten on each
      // save.
      using (FileStream fileStream = File.Open(path, FileMode.Create))
      {
        XmlSerializer xml = new XmlSerializer(typeof(LicenseSerialsDatabase));
        xml.Serialize(fileStream, this);
      }
    }
    #endregion
  }
}
