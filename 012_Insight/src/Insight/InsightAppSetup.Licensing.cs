using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Insight.Licensing;
using LogicNP.CryptoLicensing;

namespace Insight
{
    public partial class InsightAppSetup
    {
        /// <summary>
        /// The licence the program runs under; null in Viewing mode.
        /// </summary>
        [Browsable(false), XmlIgnore]
        internal InsightLicense ApplicationLicense { get; set; }

        /// <summary>
        /// A licence checked out from a network licence server, if any.
        /// </summary>
        [Browsable(false), XmlIgnore]
        internal InsightLicense NetworkLicenseInUse { get; set; }

        /// <summary>
        /// Picks the mode the program starts in: full functionality with a valid USB dongle, demo
        /// with a valid evaluation licence among the user's serials, otherwise Viewing. The checks
        /// are silent; the licences' Use sets the mode.
        /// </summary>
        internal void HandleStartUpLicensing()
        {
            AppMode = AppMode.Viewing;
            ApplicationLicense = null;

            var dongle = new DongleLicense();
            if (dongle.Validate(true))
            {
                // The serial names the licence's mutex and is what the dongle recheck compares; it
                // is read from the dongle as the recheck reads it.
                Keylok.AuthorizeRead();
                dongle.SetSerial();
                Keylok.Terminate();
                if (dongle.Use(true))
                    return;
            }

            foreach (string serial in LicenseSerialsDatabase.UserLicenses.LicenseSerials.ToList())
            {
                var demo = new DemoLicense(serial: serial);
                if (demo.Validate(true) && demo.Use(true))
                    return;
            }
        }

        /// <summary>
        /// Sends a usage event to the licence service in the background, as Detect3D does for
        /// detector models: its name, the project's name, and the value followed by the data
        /// (name/value pairs) joined with commas. Failures are ignored.
        /// </summary>
        internal void RecordData(string eventName, string projectName, List<string> eventData, int value)
        {
            try
            {
                string data = string.Join(",", new[] { value.ToString() }.Concat(eventData));
                var worker = new BackgroundWorker();
                worker.DoWork += recordingWorker_DoWork;
                worker.RunWorkerAsync(new List<string>(3) { eventName, data, projectName ?? "" });
            }
            catch (Exception)
            {
            }
        }

        internal void RecordData(string eventName, int value = 0)
        {
            RecordData(eventName, Project.Current?.ProjectTitle, new List<string>(), value);
        }

        void recordingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var args = (List<string>)e.Argument;
                var cl = new CryptoLicense() { LicenseServiceURL = InsightLicense.licenseServiceURL };
                // As for RecordFOVUsage, the query is sent only when the ping returns null.
                if (cl.PingLicenseService() == null)
                {
                    cl.QueryWebService(
                        "RecordUsage",
                        new[] { "sessionIDEncrypted", "eventNameEncrypted", "eventDataEncrypted", "usernameEncrypted", "projectNameEncrypted" },
                        new[] { cl.EncryptString(SessionID.ToString()), cl.EncryptString(args[0]), cl.EncryptString(args[1]),
                            cl.EncryptString(Environment.UserName + " on " + Environment.MachineName), cl.EncryptString(args[2]) });
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
