/*
 * Plugin model of a subsection, with a name and a code initialised to empty and a type name read
 * from GlobalPublication.settings on each access.
 */
using System;
using System.Collections.Concurrent;
using Ascon.Pilot.SDK;
using CommonPlugin;

namespace PilotIcePlugin
{
    internal class PilotIceSubsection : PilotIceObject
    {
        public override string Type => GlobalPublication.settings.GetValue("Subsection", 0);

        public String Name { get; set; }
        public String Code { get; set; }

        public PilotIceSubsection()
        {
            Name = "";
            Code = "";
        }
    }
}
