/*
 * Serializable velocity units; milesPerHour is 0, so it is the default value.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum VelocityUnit { milesPerHour, metersPerSecond, centimetersPerSecond, millimetersPerSecond, inchesPerSecond, feetPerSecond }
}
