/*
 * Requests a license of a fixed type through the Pilot license manager and observes the answer.
 * Each value received is stored in HaveLicense and raises OnCaptureComplete. HaveLicense stays
 * false until a value arrives, and errors are shown in a message box.
 */
using System;
using System.Windows.Forms;
using Ascon.Pilot.SDK;

namespace PilotIcePlugin
{
    internal class PluginLicenseChecker : IObserver<bool>
    {
        private const int LICENSE_TYPE_ID = 611;

        private readonly ILicenseManager _licenseManager;

        public delegate void OnCapture();
        public event OnCapture OnCaptureComplete;

        public bool HaveLicense { get; private set; }

        public PluginLicenseChecker(ILicenseManager licenseManager)
        {
            HaveLicense = false;
            _licenseManager = licenseManager;
        }

        public void CaptureLicense()
        {
            // The checker subscribes itself as the observer, so results arrive through OnNext and
            // OnError.
            _licenseManager.Consume(LICENSE_TYPE_ID).Subscribe(this);
        }

        public void ReleaseLicense()
        {
            _licenseManager.Release(LICENSE_TYPE_ID);
        }

        /// <summary>
        /// Runs once per value pushed by the license manager, so HaveLicense holds the latest
        /// answer, and subscribers are notified each time.
        /// </summary>
        public void OnNext(bool value)
        {
            HaveLicense = value;
            if (OnCaptureComplete != null)
            {
                OnCaptureComplete();
            }
        }

        public void OnError(Exception error)
        {
            MessageBox.Show(error.Message);
        }

        public void OnCompleted()
        {
        }
    }
}
