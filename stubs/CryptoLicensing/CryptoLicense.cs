// Stand-in for LogicNP.CryptoLicensing, a licence service and its client. No licence service can
// be had here, so this stand-in always refuses: no code validates, no serial is accepted, every
// service query fails and the service never answers a ping. It makes no keys.
using System;
using System.Collections.Generic;
using System.Text;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStatus { NotValidated, Valid, Expired, EvaluationExpired, SignatureInvalid, InstancesExceeded, ExecutionsExceeded, UsageDaysExceeded, Deactivated, InValid }

    public enum LicenseStorageMode { None, ToRegistry, ToFile, ToIsolatedStorage }

    public class CryptoLicense
    {
        readonly Dictionary<string, string> customInfo = new Dictionary<string, string>();
        readonly string validationKey;
        readonly LicenseStorageMode storageMode;
        public string LicenseCode { get; set; } = "";
        public string LicenseServiceURL { get; set; }
        public LicenseStatus Status { get; private set; } = LicenseStatus.NotValidated;
        public int CurrentExecutions { get; set; }
        public int MaxExecutions { get; set; }
        public bool HasMaxUsageDays => false;
        public int CurrentUsageDays { get; set; }
        public int RemainingUsageDays => 0;

        public CryptoLicense() { }
        public CryptoLicense(string validationKey) { this.validationKey = validationKey; }
        public CryptoLicense(string licenseCode, string validationKey) : this(validationKey) { LicenseCode = licenseCode ?? ""; }
        public CryptoLicense(LicenseStorageMode storageMode, string validationKey) : this(validationKey) { this.storageMode = storageMode; }

        /// <summary>No serial is accepted without the licence service.</summary>
        public static bool IsSerial(string serial) => false;
        public bool ValidateSignature() { Status = LicenseStatus.SignatureInvalid; return false; }
        public bool IsEvaluationLicense() => false;
        public bool Save() => false;
        public void Refresh() { Status = ValidateSignature() ? LicenseStatus.Valid : LicenseStatus.SignatureInvalid; }
        public void ClearCurrentApplicationLicenses() { }
        public void DeleteDeactivationRecord() { }

        public void SetCustomInfo(string key, string value) => customInfo[key] = value;
        public bool TryGetCustomInfo(string key, out string value) => customInfo.TryGetValue(key, out value);

        /// <summary>The licence service is never reached: the query fails.</summary>
        public string QueryWebService(string methodName, string[] paramNames, string[] paramValues)
            => throw new InvalidOperationException("The licence service refused the request " + methodName + ".");
        /// <summary>Null when the service answers; here it never does, so the time of the failed ping comes back.</summary>
        public DateTime? PingLicenseService() => DateTime.UtcNow;

        /// <summary>Transport encoding for service queries; this stand-in holds no key.</summary>
        public string EncryptString(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? ""));
        public string DecryptString(string s) => Encoding.UTF8.GetString(Convert.FromBase64String(s ?? ""));
    }
}
