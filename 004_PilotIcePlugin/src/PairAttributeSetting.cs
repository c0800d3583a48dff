/*
 * Plain holder that pairs an attribute name with a setting string and has no logic.
 */
using Ascon.Pilot.SDK;
using System;

namespace PilotIcePlugin
{
    public class PairAttributeSetting
    {
        public String attribute;
        public String setting;
    }
}
