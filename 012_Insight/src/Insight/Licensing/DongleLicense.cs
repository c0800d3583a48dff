/*
 * Licenses the application through an attached USB dongle, reached through the Keylok calls, and
 * keeps checking it while in use. Validate reads the dongle and runs lock, authorization, start
 * date, product and expiry checks, and after its catch it ends with Keylok.Terminate. Use takes a
 * named mutex derived from the serial, so that another process using the same name cannot check
 * the dongle out, then sets full functionality and starts a five-second timer. Each tick rechecks
 * presence, serial and validity. Any failure stops the timer, releases the mutex and drops the
 * application to viewing mode.
 */
using Insight.UserInterface;
using LogicNP.CryptoLicensing;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace Insight.Licensing
{
    class DongleLicense : InsightLicense
    {
        /// <summary>
        /// Counts successful ticks since the last Keylok.UpdateKeylok(true). At the 61st successful
        /// tick it updates and resets, which is about every 305 seconds at the 5-second interval.
        /// </summary>
        private int numTicks;
        private DispatcherTimer DongleCheckTimer;
        /// <summary>
        /// Each serial gets its own mutex name, so dongles with different serials don't block each
        /// other.
        /// </summary>
        private string MutexName
        {
            get
            {
                return "dongleLicense" + Serial;
            }
        }
        internal override string Name
        {
            get { return "Dongle License"; }
        }

        internal DongleLicense() : base() { }
        internal DongleLicense(string validationKey, string serial = "") : base(validationKey, serial) { }
        internal DongleLicense(string licenseCode, string validationKey, string serial = "") : base(licenseCode, validationKey, serial) { }
        internal DongleLicense(LicenseStorageMode storageMode, string validationKey, string serial = "") : base(storageMode, validationKey, serial) { }

        internal override bool Validate(bool silent = false)
        {
            bool result = false;
            try
            {
                if (Keylok.IsPresent())
                {
                    Keylok.UpdateKeylok(false);
                    Keylok.AuthorizeRead();

                    // The checks run in this order, and the first one that fails supplies the
                    // message.
                    if (Keylok.IsLocked()) throw new Exception("The USB Dongle has been locked.");
                    if (!Keylok.IsAuthorized()) throw new Exception("The USB Dongle has not been authorized by Bluefield Software.");
                    if (Keylok.HasStartDate() && Keylok.GetStartDate() > DateTime.Now) throw new Exception("The USB Dongle is not valid until " + Keylok.GetStartDate().ToShortDateString());
                    if (!Keylok.ThisProductAuthorized()) throw new Exception("The USB Dongle is not valid for " + InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct]);

                    // A perpetual dongle skips the expiry read entirely.
                    if (Keylok.IsPerpetual()) result = true;
                    else
                    {
                        System.Exception exc;
                        // CkExpDate reports failure through its out parameter, so the error is
                        // rethrown to reach the common catch.
                        DateTime expiryDate = Keylok.CkExpDate(out exc);
                        if (exc != null) throw exc;
                        if (expiryDate < DateTime.Now)
                            throw new Exception("The USB Dongle expired on " + expiryDate.ToShortDateString());
                        result = true;
                    }
                }
                else
                {
                    throw new Exception("The USB Dongle is no longer attached");
                }
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    LicenseFailureWindow window = new LicenseFailureWindow(ex);
                    window.ShowDialog();
                }
            }
            // Runs after the catch, so the dongle session ends whether validation passed or not.
            Keylok.Terminate();
            return result;
        }

        /// <summary>
        /// Only tests whether a mutex of this name exists, whether it was created by this process
        /// or another.
        /// </summary>
        internal bool MutexExists()
        {
            Mutex mutex;
            return Mutex.TryOpenExisting(MutexName, out mutex);
        }
        internal bool MutexExists(out Mutex mutex)
        {
            return Mutex.TryOpenExisting(MutexName, out mutex);
        }
        /// <summary>
        /// True when no mutex exists, or when it can be taken within 50 ms. A mutex that is taken
        /// is released at once, so this only probes. Because a Mutex is owned per thread and is
        /// re-entrant, the thread that already holds it also gets true. Any exception from the wait
        /// counts as unavailable.
        /// </summary>
        internal bool CanAcquireMutex()
        {
            Mutex mutex;
            if (MutexExists(out mutex))
            {
                bool success = false;
                try { success = mutex.WaitOne(50); }
                catch (Exception) { }
                if (success) mutex.ReleaseMutex();
                return success;
            }
            else return true;
        }
        /// <summary>
        /// Opens the serial's existing mutex or creates one. The constructor asks for initial
        /// ownership, which only takes effect when the name did not exist yet. Each created mutex
        /// is added to the static DongleMutex list, which keeps a reference to it.
        /// </summary>
        internal Mutex GetMutex(bool createNew = true)
        {
            Mutex mutex;
            if (!MutexExists(out mutex))
            {
                mutex = new Mutex(true, MutexName);
                DongleMutex.Add(mutex);
            }
            return mutex;
        }

        /// <summary>
        /// Takes ownership of the serial's mutex, waiting at most 50 ms. A failed wait means
        /// another holder keeps it, and the checkout is refused.
        /// </summary>
        internal override bool Use(bool silent = false)
        {
            try
            {
                var mutex = GetMutex();
                bool success = false;
                try
                {
                    success = mutex.WaitOne(50);
                }
                catch (AbandonedMutexException ex)
                {
                    // The wait that throws for an abandoned mutex already owns it, so the mutex is
                    // released and waited on again to get a plain success value.
                    if (ex.Mutex != null)
                    {
                        mutex = ex.Mutex;
                        mutex.ReleaseMutex();
                        success = mutex.WaitOne(50);
                    }
                }

                if (!success)
                    throw new Exception(string.Format("License checkout failed: license is already in use on this machine."));

                InsightAppSetup.Singleton.AppMode = AppMode.FullFunctionality;
                // Serial.Substring(0, 5) throws for a serial shorter than five characters, which
                // lands in the catch and fails the checkout.
                InsightApp.NewPunchyNotificationWindow("USB License", "USB Dongle license " + Serial.Substring(0, 5) + " successfully checked out.", 2, null, false);

                //initiate dongle checking
                StartDongleChecking();

                return true;
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    LicenseFailureWindow window = new LicenseFailureWindow(ex);
                    // Uses Show, not ShowDialog, so the caller is not blocked by the failure
                    // window.
                    window.Show();
                }
                return false;
            }
        }
        /// <summary>
        /// Builds the notes from the dongle only when it is attached; otherwise Notes keeps its
        /// previous value. For example, an expiry date that reads without error and is already past
        /// gives Expired on the date followed by UTC.
        /// </summary>
        internal override void SetNotes()
        {
            if (Keylok.IsPresent())
            {
                Notes = "";
                Keylok.AuthorizeRead();
                if (Keylok.HasStartDate() && Keylok.GetStartDate() > DateTime.UtcNow)
                    Notes = Notes + "Starts on " + Keylok.GetStartDate().ToString();
                else if (Keylok.IsPerpetual()) Notes += "Perpetual";
                else
                {
                    System.Exception exception;
                    var expDate = Keylok.CkExpDate(out exception);

                    if (exception == null)
                    {
                        if (DateTime.UtcNow < expDate)
                            Notes = Notes + (string.IsNullOrWhiteSpace(Notes) ? "Expires on " : ", expires on ") + expDate.ToString() + " UTC";
                        else
                            Notes = Notes + (string.IsNullOrWhiteSpace(Notes) ? "Expired on " : ", expired on ") + expDate.ToString() + " UTC";
                    }
                    else
                        Notes = Notes + ", " + exception.Message;
                }
            }
        }
        internal override void SetSerial()
        {
            // Reads the serial stored on the dongle when it is attached, and otherwise defers to
            // the base type.
            if (Keylok.IsPresent()) Serial = Keylok.ReadCustomSerialNo().ToString();
            else base.SetSerial();
        }
        /// <summary>
        /// The In Use state comes from CanAcquireMutex, so it reflects a holder on another thread
        /// or in another process.
        /// </summary>
        internal override void SetStatus()
        {
            //check whether the dongle is connected
            if (!Keylok.IsPresent())
                LicenseStatus = "Not Present";
            else if (CanAcquireMutex())
                LicenseStatus = "Attached, Available";
            else LicenseStatus = "Attached, In Use";
        }

        /// <summary>
        /// Each call creates a new timer. Ticks are raised every 5 seconds on the dispatcher of the
        /// thread that runs this method.
        /// </summary>
        internal void StartDongleChecking()
        {
            DongleCheckTimer = new DispatcherTimer();
            numTicks = 0;
            DongleCheckTimer.Tick += DongleCheckTimer_Tick;
            DongleCheckTimer.Interval = new TimeSpan(0, 0, 5);
            DongleCheckTimer.Start();
        }
        private void DongleCheckTimer_Tick(object sender, EventArgs e)
        {
            // Three failures are checked in order: the dongle is gone, a different serial is read,
            // or Validate fails. Validate runs non-silently, so its own failure window appears
            // before the viewing-mode notice.
            if (!Keylok.IsPresent())
            {
                HandleDisconnectedDongle();
                InsightApp.IssueInfo("The USB dongle has been disconnected.\n\n" + InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " will continue in Viewing Mode.", "Dongle Disconnection");
            }
            else
            {
                Keylok.AuthorizeRead();
                if (Keylok.ReadCustomSerialNo().ToString() != Serial)
                {
                    HandleDisconnectedDongle();
                    InsightApp.IssueInfo("A different USB Dongle has been detected.\n\n" + InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " will continue in Viewing Mode.", "Dongle Serial Discrepancy");
                }
                else if (!Validate())
                {
                    HandleDisconnectedDongle();
                    InsightApp.IssueInfo("The USB dongle is now invalid.\n\n" + InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + " will continue in Viewing Mode.", "Dongle Validation");
                }
                else
                {
                    numTicks++;
                    if (numTicks > 60)
                    {
                        Keylok.UpdateKeylok(true);
                        numTicks = 0;
                    }
                    // Ends the session opened by AuthorizeRead on the success path. Failure paths
                    // end theirs inside HandleDisconnectedDongle.
                    Keylok.Terminate();
                }
            }
        }
        /// <summary>
        /// Can be called more than once. The timer is stopped if one exists, and a ReleaseMutex
        /// that throws, as when this thread does not own the mutex, is swallowed.
        /// </summary>
        internal override void Release()
        {
            //cancel dongle checking
            if (DongleCheckTimer != null) DongleCheckTimer.Stop();
            try
            {
                Mutex m;
                if (MutexExists(out m)) m.ReleaseMutex();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Ends the dongle session, stops checking and releases the mutex, then switches to viewing
        /// mode. The caller shows the reason.
        /// </summary>
        private void HandleDisconnectedDongle()
        {
            Keylok.Terminate();
            Release();
            InsightAppSetup.Singleton.AppMode = AppMode.Viewing;
        }

        /// <summary>
        /// Static, so mutexes created by any DongleLicense instance stay referenced for the life of
        /// the process. Nothing in this class removes entries.
        /// </summary>
        private static List<Mutex> DongleMutex { get; set; } = new List<Mutex>();
    }
}
