/*
 * Holds one license serial along with the grace-period and zone-size limits applied to it. The
 * constructor sets the default limits, and OnDeserialization restores the same defaults for any
 * limit that deserializes as zero. UpdateParameters reads new limits from a parameter string, but
 * accepts only values above those defaults. Type classifies the serial with
 * CryptoLicense.IsSerial, and the static helpers read execution counters from a CryptoLicense
 * built from a license code.
 */
using System;
using System.Runtime.Serialization;
using LogicNP.CryptoLicensing;

namespace Detect3D
{
    [Serializable]
    internal class LicenseKey : IDeserializationCallback
    {
        internal LicenseKey()
        {
            GracePeriodAttempts = 0;
            LastValidationDate = DateTime.UtcNow;
            GracePeriodDays = 3;
            ZoneEditPercent = 2;
            NullMaxPercent = 30;
            MaxGracePeriodAttempts = 50;
        }

        internal LicenseKey(string serial) : this()
        {
            Serial = serial;
        }

        string serial = "";
        internal string Serial
        {
            get { return serial; }
            // Setting Serial also overwrites Name with the same text.
            set { serial = value; Name = serial; }
        }

        internal DateTime LastValidationDate { get; set; }
        internal int GracePeriodAttempts { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A null, empty or whitespace-only serial counts as empty.
        /// </summary>
        internal bool IsEmpty { get { return String.IsNullOrWhiteSpace(serial); } }
        internal int GracePeriodDays { get; set; }
        internal double ZoneEditPercent { get; set; }
        internal double NullMaxPercent { get; set; }
        internal int MaxGracePeriodAttempts { get; set; }
        internal ZoneLicenseType Type
        {
            get
            {
                if (CryptoLicense.IsSerial(Serial))
                    return ZoneLicenseType.Normal;
                else
                    return ZoneLicenseType.Offline;
            }
        }
        internal bool CanRequestRemoval { get; set; }
        internal bool IsNetworkLicensed { get; set; }

        public void OnDeserialization(object sender)
        {
            // A limit of zero is treated as unset, for example a key saved without that field, and
            // its default is restored.
            if (GracePeriodDays == 0)
            {
                GracePeriodDays = 3;
            }
            if (ZoneEditPercent == 0)
            {
                ZoneEditPercent = 2;
            }
            if (NullMaxPercent == 0)
            {
                NullMaxPercent = 30;
            }
            if (MaxGracePeriodAttempts == 0)
            {
                MaxGracePeriodAttempts = 50;
            }
        }
        /// <summary>
        /// Each limit changes only if its entry parses and exceeds the default. A grace period of 7
        /// is taken, while 2 or unparsable text is ignored. The comparison is against the default,
        /// not the current value, so a current 10 followed by 5 becomes 5.
        /// </summary>
        internal void UpdateParameters(string paramData)
        {
            int gracePeriodDays;
            if (int.TryParse(Insight.Common.Utilities.GetValueFromList(paramData, "ZoneParam_GracePeriodDays"), out gracePeriodDays)) {
                if (gracePeriodDays > 3) {
                    GracePeriodDays = gracePeriodDays;
                }
            }
            double maxZoneSizePercent;
            if (double.TryParse(Insight.Common.Utilities.GetValueFromList(paramData, "ZoneParam_EditPercent"), out maxZoneSizePercent)) {
                if (maxZoneSizePercent > 2) {
                    ZoneEditPercent = maxZoneSizePercent;
                }
            }
            double maxNullZoneSizePercent;
            if (double.TryParse(Insight.Common.Utilities.GetValueFromList(paramData, "ZoneParam_NullPercent"), out maxNullZoneSizePercent)) {
                if (maxNullZoneSizePercent > 30) {
                    NullMaxPercent = maxNullZoneSizePercent;
                }
            }
            int maxGracePeriodAttempts;
            if (int.TryParse(Insight.Common.Utilities.GetValueFromList(paramData, "ZoneParam_MaxGraceAttempts"), out maxGracePeriodAttempts)) {
                if (maxGracePeriodAttempts > 50) {
                    MaxGracePeriodAttempts = maxGracePeriodAttempts;
                }
            }
            bool canRequestRemoval;
            // Unlike the limits, CanRequestRemoval takes any parsable value, true or false.
            if (bool.TryParse(Insight.Common.Utilities.GetValueFromList(paramData, "ZoneParam_CanRequestRemoval"), out canRequestRemoval))
            {
                CanRequestRemoval = canRequestRemoval;
            }
        }

        // license execution counters
        internal static int GetNormalOfflineZonesUsed(string licenseCode)
        {
            // Builds a CryptoLicense from the code and the fixed validation key. Its
            // CurrentExecutions count is returned as the number of zones used, and MaxExecutions
            // serves as the zone limit.
            return GetNormalOfflineZonesUsed(new CryptoLicense(
                licenseCode,
                "<LICENSE_VALIDATION_KEY>"));
        }
        internal static int GetNormalOfflineZonesUsed(CryptoLicense lic)
        {
            return lic.CurrentExecutions;
        }
        internal static int GetNormalOfflineMaxZones(string licenseCode)
        {
            return GetNormalOfflineMaxZones(new CryptoLicense(
                licenseCode,
                "<LICENSE_VALIDATION_KEY>"));
        }
        internal static int GetNormalOfflineMaxZones(CryptoLicense lic)
        {
            return lic.MaxExecutions;
        }
    }
}
