/*
 * Keeps one process-wide SAPublicationSettings instance, set by Init and read by static type and
 * attribute lookups; the private constructor stops the class itself from being instantiated.
 */
using Ascon.Pilot.SDK;
using RecognizeInterface;
using CommonPlugin;
using System.Windows.Forms;
using LogicPlugin;
using System.Runtime.ExceptionServices;


namespace PilotIcePlugin
{
    public class GlobalPublication
    {
        public static SAPublicationSettings settings
        {
            get;
            protected set;
        }

        static public void Init(SAPublicationSettings _settings)
        {
            settings = _settings;
        }

        private GlobalPublication()
        {
        }
    }
}
