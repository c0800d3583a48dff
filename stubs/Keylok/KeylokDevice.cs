// Stand-in for the Keylok USB dongle's native driver API (a device). No dongle is attached on
// this machine: the presence check answers false and every read of the dongle fails.
using System;

namespace KeylokApi
{
    public static class KeylokDevice
    {
        /// <summary>Whether a dongle answers the driver's check: never here.</summary>
        public static bool Check() => false;
        /// <summary>Reads one word of the dongle's memory; with no dongle the read fails.</summary>
        public static int ReadWord(int address) => throw new InvalidOperationException("No Keylok dongle is attached.");
        /// <summary>Releases the driver; nothing is held.</summary>
        public static void Terminate() { }
    }
}
