/*
 * Checks and activates a time-limited evaluation license built on the CryptoLicensing-based
 * InsightLicense type. Validate takes one of two paths, depending on whether a license code is
 * already stored. With none, it asks the license web service whether this serial may start a demo.
 * With one, it checks the signature, the evaluation flag and the status locally. Use gets a
 * license code from the web service on first use, then installs and saves the license and switches
 * the application to demo mode. Failures are shown in a LicenseFailureWindow.
 */
using Insight.UserInterface;
using LogicNP.CryptoLicensing;
using System;

namespace Insight.Licensing
{
    class DemoLicense : InsightLicense
    {
        internal override string Name
        {
            get { return "Demo License"; }
        }
        internal DemoLicense() : base() { }
        /// <summary>
        /// A call with no arguments binds to the parameterless constructor above, because C#
        /// prefers an overload that needs no defaulted parameters, so this one is reached only when
        /// at least one argument is given.
        /// </summary>
        internal DemoLicense(string validationKey = "<VALIDATION_KEY>", string serial = "") : base(validationKey, serial) { }
        internal DemoLicense(string licenseCode, string validationKey, string serial = "") : base(licenseCode, validationKey, serial) { }
        internal DemoLicense(LicenseStorageMode storageMode, string validationKey, string serial = "") : base(storageMode, validationKey, serial) { }

        /// <summary>
        /// Every failure is turned into an exception inside the try, so one catch can report it.
        /// Silent only suppresses the dialog, and the method still returns false.
        /// </summary>
        internal override bool Validate(bool silent = false)
        {
            bool success = false;
            try
            {
                // No stored license code means this demo has not been checked out yet, so only the
                // server can say whether the serial may start one.
                if (!HasBeenUsed())    // hasn't been used before
                {
                    try
                    {
                        // Serial and product are sent encrypted, and the reply is decrypted and
                        // desalted before comparison, so success needs the exact text Success. Any
                        // query or decoding error is rethrown with a prefix, which leaves success
                        // false.
                        var result = QueryWebService("CheckProductDemoLicense", new[] { "serialEncrypted", "productEncrypted" }, new[] { EncryptString(Serial), EncryptedProductString() });
                        success = Desalt(DecryptString(result)) == "Success";
                    }
                    catch (Exception ex) { throw new Exception("The license server query was not valid due to the following error : " + ex.Message); }

                    // Reached when the server answered, but not with Success.
                    if (!success) throw new Exception("The evaluation license is not valid.");
                }
                else //license has been used before
                {
                    // A stored code must both carry a valid signature and be an evaluation
                    // license, so a validly signed non-evaluation code fails here.
                    bool goodSig = ValidateSignature() && IsEvaluationLicense();

                    success = Status == LogicNP.CryptoLicensing.LicenseStatus.Valid && goodSig;

                    if (!success)
                    {
                        // Expiry gets its own message, so the dialog can tell an expired demo from
                        // any other invalid stored code.
                        if (Status == LogicNP.CryptoLicensing.LicenseStatus.Expired || Status == LogicNP.CryptoLicensing.LicenseStatus.EvaluationExpired)
                            throw new Exception("The demo license has expired.");
                        else
                            throw new Exception("The existing evaluation license is not valid.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (!silent)
                    new LicenseFailureWindow(ex).ShowDialog();
            }
            return success;
        }



        /// <summary>
        /// Asks the server to issue a demo code for this serial. A decoded reply of Failed counts
        /// as refusal and clears LicenseCode, while any other reply becomes the new LicenseCode.
        /// Query exceptions are not caught here and reach the catch in Use.
        /// </summary>
        private bool HandleFirstTimeUse()
        {
            bool success = false;
            var result = QueryWebService("UseProductDemoLicense", new[] { "serialEncrypted", "productEncrypted" }, new[] { EncryptString(Serial), EncryptedProductString() });
            string licCode = Desalt(DecryptString(result));
            success = licCode != "Failed";
            LicenseCode = success ? licCode : "";
            return success;
        }

        /// <summary>
        /// An empty or null LicenseCode is the only test used for an unused demo.
        /// </summary>
        private bool HasBeenUsed()
        {
            return !string.IsNullOrEmpty(LicenseCode);
        }



        /// <summary>
        /// Returns the failure instead of throwing it, so Use decides what to do; null means the
        /// license was installed and saved.
        /// </summary>
        private Exception TransferToMachineLocked()
        {
            Exception result = null;
            try
            {
                if (ValidateSignature() && IsEvaluationLicense())
                {
                    ClearCurrentApplicationLicenses();
                    // The serial is stored in custom info so that SetSerial can recover it later.
                    SetCustomInfo("Serial#", Serial);
                    Refresh();
                    InsightAppSetup.Singleton.ApplicationLicense = this;
                    DeleteDeactivationRecord();
                    // Usage days restart at zero for a newly installed demo, but only when the
                    // license limits usage days.
                    if (HasMaxUsageDays)
                        CurrentUsageDays = 0;
                    Save();
                }
                else
                {
                    throw new Exception("The evaluation license could not be created offline using the supplied license key.");
                }

            }
            catch (Exception ex) { result = ex; }
            return result;
        }

        /// <summary>
        /// Checkout is skipped when this object is already the application license, but demo mode
        /// and the notification are applied on every call.
        /// </summary>
        internal override bool Use(bool silent = false)
        {
            try
            {
                // This compares references, so a separate DemoLicense object for the same serial
                // goes through checkout again.
                if (InsightAppSetup.Singleton.ApplicationLicense != this)
                {
                    if (HasBeenUsed() == false)
                    {
                        // A code is requested only when none is stored yet. Its network errors
                        // also end in the catch below.
                        if (!HandleFirstTimeUse()) throw new Exception("The evaluation license could not be used.");
                    }
                    var ex = TransferToMachineLocked();
                    if (ex == null)
                        InsightAppSetup.Singleton.ApplicationLicense = this;
                    else throw ex;
                }
                InsightAppSetup.Singleton.AppMode = AppMode.Demo;
                InsightAppSetup.Singleton.NetworkLicenseInUse = null;
                InsightApp.NewPunchyNotificationWindow("Demo License", "Demo license " + Serial + " successfully checked out, " + RemainingUsageDays.ToString() + " days remaining.", 2, null, false);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a server error from HandleFirstTimeUse, shows the dialog
                // and returns false.
                new LicenseFailureWindow(ex).ShowDialog();
                return false;
            }
        }

        internal override void SetNotes()
        {
            Notes = RemainingUsageDays.ToString() + " days remaining";
        }

        /// <summary>
        /// Prefers the serial saved by TransferToMachineLocked and falls back to the license code
        /// itself.
        /// </summary>
        internal override void SetSerial()
        {
            string s;
            bool success = TryGetCustomInfo("Serial#", out s);
            Serial = success ? s : LicenseCode;
        }

    }
}
