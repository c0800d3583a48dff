using System;
using System.Configuration;
using System.Linq;
using LogicNP.CryptoLicensing;

namespace Insight.Licensing
{
    /// <summary>
    /// A licence of one of the products (DemoLicense, DongleLicense), checked through the licence
    /// service. Serial, Notes and LicenseStatus are what the licence windows show.
    /// </summary>
    abstract class InsightLicense : CryptoLicense
    {
        /// <summary>
        /// The licence service's address: the application setting "LicenseServiceURL", by default
        /// a service on this machine.
        /// </summary>
        internal static string licenseServiceURL = ConfigurationManager.AppSettings["LicenseServiceURL"] ?? "http://127.0.0.1/LicenseService/LicenseService.asmx";

        /// <summary>
        /// Separates a service reply from the salt the service adds after it.
        /// </summary>
        const char saltSeparator = '|';

        internal InsightLicense() : base() { LicenseServiceURL = licenseServiceURL; }
        internal InsightLicense(string validationKey, string serial) : base(validationKey) { LicenseServiceURL = licenseServiceURL; Serial = serial; }
        internal InsightLicense(string licenseCode, string validationKey, string serial) : base(licenseCode, validationKey) { LicenseServiceURL = licenseServiceURL; Serial = serial; }
        internal InsightLicense(LicenseStorageMode storageMode, string validationKey, string serial) : base(storageMode, validationKey) { LicenseServiceURL = licenseServiceURL; Serial = serial; }

        internal abstract string Name { get; }

        internal string Serial { get; set; } = "";

        internal string Notes { get; set; } = "";

        /// <summary>
        /// The licence's state in words, set by SetStatus.
        /// </summary>
        internal string LicenseStatus { get; set; } = "";

        internal abstract bool Validate(bool silent = false);

        internal abstract bool Use(bool silent = false);

        internal virtual void SetNotes() { }

        internal virtual void SetSerial() { }

        internal virtual void SetStatus()
        {
            LicenseStatus = Status.ToString();
        }

        /// <summary>
        /// Gives the licence back when the program stops using it; nothing is held here.
        /// </summary>
        internal virtual void Release() { }

        /// <summary>
        /// The running product's name, encrypted for a service query.
        /// </summary>
        protected string EncryptedProductString()
        {
            return EncryptString(InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct]);
        }

        /// <summary>
        /// A decrypted service reply without the salt that follows it.
        /// </summary>
        protected static string Desalt(string reply)
        {
            int i = reply.LastIndexOf(saltSeparator);
            return i < 0 ? reply : reply.Substring(0, i);
        }

        /// <summary>
        /// Pings the licence service; null when it answered, else the failure.
        /// </summary>
        internal static Exception TestLicenseServerConnection()
        {
            try
            {
                var license = new CryptoLicense() { LicenseServiceURL = licenseServiceURL };
                DateTime? failedAt = license.PingLicenseService();
                return failedAt == null ? null : new Exception("The license server at " + licenseServiceURL + " did not answer (" + failedAt.Value.ToString("u") + ").");
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
    }
}
