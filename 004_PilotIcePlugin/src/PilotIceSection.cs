/*
 * Plugin model of a section with a name and a code, both initialised to empty. Its type name and
 * attribute names are looked up from GlobalPublication.settings on every access rather than being
 * fixed strings.
 */
using System;
using System.Collections.Concurrent;
using Ascon.Pilot.SDK;
using CommonPlugin;

namespace PilotIcePlugin
{
    internal class PilotIceSection : PilotIceObject
    {
        public String Name { get; set; }
        public String Code { get; set; }

        public PilotIceSection()
        {
            Name = "";
            Code = "";
        }

        /// <summary>
        /// Read from the settings each time, so a change in the settings changes the type used.
        /// </summary>
        public override string Type => GlobalPublication.settings.GetValue("Section", 0);

        /// <summary>
        /// Attribute names for sections, looked up from the settings with key and index.
        /// </summary>
        public class Attributes
        {
            /// <summary>
            /// Наименование
            /// </summary>
            public static string Name => GlobalPublication.settings.GetValue("Name", 2);

            /// <summary>
            /// Обозначение
            /// </summary>
            public static string Code => GlobalPublication.settings.GetValue("Code", 2);
        }
    }
}
