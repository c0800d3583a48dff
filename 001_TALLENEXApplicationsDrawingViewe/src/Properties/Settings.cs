/*
 * Read-only, application-scoped viewer settings reached through the shared Default instance. Each
 * property looks its value up by name in the base settings store and falls back to the declared
 * default when configuration gives none.
 */
using System.Configuration;
using System.Drawing;

namespace TALLENEX.Applications.DrawingViewer.Controls.Properties
{
    /// <summary>
    /// The viewer's settings with their defaults: colour printing off, colours shown, white
    /// background.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that reads from several threads are serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool PrintColour
        {
            // The indexer key must match the property name exactly. The cast expects the stored
            // value to be a bool.
            get { return (bool)this["PrintColour"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowColours
        {
            get { return (bool)this["ShowColours"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("White")]
        public Color BackgroundColour
        {
            // The default text "White" is converted to a Color when the setting loads.
            get { return (Color)this["BackgroundColour"]; }
        }
    }
}
